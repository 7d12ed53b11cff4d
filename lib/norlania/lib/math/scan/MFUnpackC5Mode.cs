/*
 * Lists two unpacking modes, whose explicit values start at one.
 */
namespace norlania.lib.math.scan
{
    public enum MFUnpackC5Mode
    {
        FULL_PHP = 1,
        SHORT_PHP = 2
    }
}

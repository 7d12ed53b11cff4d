/*
 * A callback type that takes no arguments and returns nothing.
 */
namespace melvania.sc.RalvivikBridge
{
    public delegate void EVScanImageUpdater();
}

/*
 * Bit flags choosing which termination checks apply; values can be combined.
 */
namespace norlania.lib.math.scan
{
    [System.Flags]
    public enum ScanTerminationOptions
    {
        NoTermination = 0,
        CheckTime = 0x1,
        CheckPanSpeed = 0x2
   }
}

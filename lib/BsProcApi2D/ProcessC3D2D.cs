using System;
using norlania.lib.math.scan;

namespace BsProcApi2D
{
    /// <summary>
    /// The 2D processing of a scan file reports its progress and the end of its preview picture
    /// to the model through these events.
    /// </summary>
    public static class ProcessC3D2D
    {
        public static event EventHandler OnProgress;
        public static event EVProcPreviewEnd OnProcPreviewEnd;
    }

    /// <summary>
    /// Progress of the 2D processing: Done percent, 0 to 100.
    /// </summary>
    public class EVProcProgressArgs : EventArgs
    {
        public int Done;
    }
}

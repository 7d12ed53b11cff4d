/*
 * Declares the run-level contract for a spherical scan. It extends IScanRun and IUpdater with
 * settable collaborators (info provider, camera, processing buffers, writer, progress handler) and
 * with run, close, stop-request and photo-file operations. It also declares a listener delegate
 * for image status events.
 */
using melvania.sc.HWCameras;
using melvania.sc.ScanLib;
using melvania.lib.Streaming;
using melvania.sc.ScanStreaming;
using melvania.lib.Gen;
using  melvania.lib.Interfaces;
using norlania.lib.math.scan;
using melvania.lib;
using norlania.lib.math;
using melvania.scanProc.ScanRTProcess;

namespace melvania.sc.RalvivikBridge
{
    public interface ISphericalScannerRun : IScanRun, IUpdater
    {
        ISphericalInfoProvider ScanInfo { get; set; }
        /// <summary>
        /// ScanData, Camera and TiltData have only setters, so callers can inject them but cannot
        /// read them back through this interface.
        /// </summary>
        SphericalScanData ScanData { set; }
        FBCameraHelper Camera { set; }
        GetPreview MScanImg { get; set; }
        IC7ProcBuffers ProcBuf { get; set; }
        bool SavePrecomputedStream { get; set; }
        bool IsMaint { get; set; }
        bool UseFastScan { get; set; }
        ScanWriterN ScanWriter { get; set; }
        IncrementEventHandler ScanProgress { get; set; }


        bool Run(SphericalScanData _spd);
        void FileClose();
        void SetStopRequest();
        string[] GetPhotoFiles();
        CollectedTiltData TiltData { set; }
    }
    public delegate void ScanImageListener(ScanImageStatusEventArgs e);
    


}

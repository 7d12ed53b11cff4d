using melvania.lib.Interfaces;
using melvania.sc.ScanLib;


namespace melvania.sc.RalvivikBridge
{
    /// <summary>
    /// Presents a top-level interface for the scanning on the scanner
    /// </summary>
    public interface IScanStarter
    {
        /// <summary>
        /// Run it for an initialization of scanner run
        /// </summary>
        /// <returns>True if it has initialized</returns>
        bool DeviceInit();

        /// <summary>
        /// Finishes the scanner loop
        /// </summary>
        void DeviceClose();

        /// <summary>
        ///  An identificator of a scanner
        /// </summary>
        string ScannerId { get; }

        /// <summary>
        /// State of a scanner
        /// </summary>
        ScannerState DeviceState { get; }

        /// <summary>
        ///  Run is a Scan to be completed
        /// </summary>
        /// <returns>True if the scan is successfull</returns>
        bool ScanStart();

        /// <summary>
        /// Just aborts the scanning with the reset
        /// </summary>
        void AbortScan();

        /// <summary>
        /// Returns a string reflecting the current state of scan-line localization errors
        /// </summary>
        string ErrListString { get; }

        /// <summary>
        /// Target file name for scanning
        /// </summary>
        string ScanFileName { get; set; }

        /// <summary>
        /// Raised as each scan phase is reached; ScanPhaseEvent tells which phase.
        /// </summary>
        event ScanListener ScanSectionCompleted;
        event ScannerStateListener ScannerStateChanged;
        /// <summary>
        /// Number of steps the progress reporting counts up to.
        /// </summary>
        int ProgressStepsNumber { get; }

        void ResetComplete();

        IOperationModeManager OperationModeManager { get; }

        /// <summary>
        /// Name of the scan configuration in use; HasConfiguration reports whether one is set.
        /// </summary>
        string Config { get; set; }
        bool HasConfiguration { get; }
    }

    public delegate void ScanListener(ScanPhaseEventArgs e);

    /// <summary>
    /// Phases reported through ScanSectionCompleted; Info carries messages that do not change the
    /// phase.
    /// </summary>
    public enum ScanPhaseEvent { ZCalibration, Work, StartScan, StartPhotography, EndScan, FailScan, Info }

    /// <summary>
    /// Failed is reported through ScannerStateChanged.
    /// </summary>
    public enum ScannerState { Off, Ready, Waiting, Failed }

    public delegate void ScannerStateListener(ScannerState s);
}

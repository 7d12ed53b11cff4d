/*
 * Declares a running scan: an updater that exposes its run state, thread, abort flag, errors,
 * overheat data and mode manager, and can stop streaming or abort.
 */
namespace melvania.sc.ScanLib
{
    #region Interface IScanRun
    public interface IScanRun : melvania.lib.Streaming.IUpdater
    {
        string ErrListString { get; }
        IOperationModeManager OperationModeManager { get; }
        bool Compressed { get; set; }
        int RawSectionSize { get; }
        string LogFileName { get; set; }
        OverheatInfo Overheat { get; set; }
        void StopStreaming();
        bool InRun { get; }
        System.Threading.Thread MyThread { get; }
        bool Aborted { get; }
        void AbortScan();
    }
    #endregion
}

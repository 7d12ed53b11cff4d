/*
 * Builds scan processing chains and runs them. BuildScanChain takes the ADC function block from
 * the module manager and prepares the operation mode for a scan to get a stream helper. It then
 * picks either a file source or a live extract-stop source and wraps that source in a fast-scan
 * segment bound to the given IScanRun. StreamingReceive builds such a chain with a default Updater
 * and runs it synchronously on the calling thread. Updater is a minimal IScanRun and IUpdater
 * whose members mostly return fixed values; it also holds a progress handler, a compressed flag
 * and overheat info.
 */
using System;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.lib.Streaming;
using melvania.sc.ScanStreaming;
using norlania.lib.math;
using norlania.lib.math.scan;

using melvania.lib.Gen;


using melvania.sc.HWCameras;



namespace melvania.sc.RalvivikBridge.SLSupport
{
    public class ScanUtil
    {
        public static void StreamingReceive(ScanRecordParams sparm)
        {

            ChainSegment ch = BuildScanChain(sparm, new Updater());
            ch.RunSync();

        }

        public static ChainSegment BuildScanChain(ScanRecordParams sparm, IScanRun scanner)
        {
            ChainSegment ch = null;

            try
            {

                // When the ADC entry is not an FBADCChainBuilder, fb and fbf are null and the
                // later calls on fbf throw into the catch below, so the method returns null.
                FBADCChainBuilder fb = ModuleManager.Instance.Fblocks[FBRole.ADC] as FBADCChainBuilder;

                IFilterBuilder fbf = fb as IFilterBuilder;

                StreamScanHelper sh = null;
                Scan.OpModes.PrepareForScan(out sh);
                ScanChainBase src;

                // A null or empty sFromFile selects the live source.
                if (!string.IsNullOrEmpty(sparm.sFromFile))
                {
                    src = new FileStreamChain(sparm.sFromFile);
                }
                else
                {
                    src = fbf.ScanExtractStopChain(0, sh);
                }

                ch = fbf.FastScanSegment(src, sparm, scanner);

            }
            catch (Exception ef)
            {
                // Errors are only traced, so callers receive null and have to check for it.
                LogWin.TraceError(ef);
            }
            return ch;

        }

    }

    /// <summary>
    /// Fixed-answer run object: it never reports running or aborted, Run returns true without doing
    /// anything, and AbortScan does nothing.
    /// </summary>
    public class Updater : IScanRun, IUpdater
    {


        protected IncrementEventHandler inc;
        protected OverheatInfo overheat;
        public bool comp = false;

        public Updater(IncrementEventHandler inc)
        {
            this.inc = inc;
        }


        public Updater()
        {
            this.inc = null;
        }

        #region IUpdater Members

        public string LogFileName
        {
            get
            {
                return null;
            }
            set
            {
            }
        }
        /// <summary>
        /// Hands the stored handler to the filter as its progress sink; the handler is null when
        /// the parameterless constructor was used.
        /// </summary>
        public void SetProgressHandler(IProgressUpdateFilter f)
        {
            f.Progress = inc;
        }
        #endregion

        #region IScanRun Members

        public bool Run(CalibrSect cse)
        {
            return true;
        }


        public void AbortScan()
        {
        }

        public string ErrListString
        {
            get
            {
                return "Can't happen";
            }
        }
        public IOperationModeManager OperationModeManager
        {
            get
            {
                return melvania.sc.RalvivikBridge.OperationModeManager.Instance;
            }
        }

        public bool Compressed
        {
            get
            {
                return comp;
            }
            set
            {
                comp = value;
            }
        }
        public int RawSectionSize
        {
            get
            {
                return 0;
            }
        }

        public OverheatInfo Overheat
        {
            get
            {
                return overheat;
            }
            set
            {
                overheat = value;
            }
        }

        public bool InRun
        {
            get
            {
                return false;
            }

        }
        public System.Threading.Thread MyThread
        {
            get
            {
                return null;
            }
        }
        public bool Aborted
        {
            get
            {
                return false;
            }

        }
        public void StopStreaming()
        {

        }
        #endregion
    }
}

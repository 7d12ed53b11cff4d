/*
 * Holds the shared state and helpers of a scan run: the scan file writer, the processing buffers,
 * the cancel flag and the chain segment of the section now streaming. Subclasses implement Run,
 * LaserScan, CloseShutter, AbortScan and AttachLogToScan. StreamingReceive builds and runs one
 * section's chain. StopStreaming and SetStopRequest interrupt a run. SavePostScanData writes
 * temperatures, firmware versions and the log into the scan file and then closes it.
 * ScanStarterMaint is a maintenance implementation that opens and closes shutters but whose Run
 * performs no scan.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

using melvania.lib.Interfaces;
using norlania.lib.math.scan;

using melvania.scanProc.ScanRTProcess;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;
using melvania.sc.HWCameras;
using melvania.sc.HWCore;
using melvania.lib.RelPRV;
using melvania.lib.HWEnv;

using melvania.lib.Gen;
using melvania.lib.Streaming;
using melvania.CorrLib;
using norlania.lib.system;
using norlania.lib.math;
using norlania.hwlib;

using melvania.lib.StreamFormats;
using Microsoft.Win32;
using melvania.lib;

namespace melvania.sc.RalvivikBridge
{
    public abstract class ScanStarterBase:ISphericalScannerRun, IScanRun, IUpdater
    {
        /// <summary>
        /// Progress callback handed to chain filters by SetProgressHandler.
        /// </summary>
        IncrementEventHandler _scanProgress;

        protected ScanWriterN _scanWriter;
        protected ISphericalInfoProvider scaninfo;

        protected bool m_Cancel;

        public int RawSectionSize
        {
            get { return cRawSectionSize; }
        }

        /// <summary>
        /// Chain of the section being streamed, recorded by OnBeforeScanSection and used by
        /// StopStreaming to reach the running filters.
        /// </summary>
        protected ChainSegment m_ch;
        protected long dataLen, calibLen = 512000; // For one CalibrSectSide - same as for scan
        protected int cRawSectionSize = 10245760; //10MB
        protected bool m_compressed = true;
        protected long calibTime = 15000000L; //15Sec calibration section time
        /// <summary>
        /// Default temperature limit reported by CrititalTemperature; no member of this class
        /// assigns it afterwards.
        /// </summary>
        protected double critical = 70.0;

        public bool Compressed
        {
            get { return m_compressed; }
            set { m_compressed = value; }
        }

        public bool IsMaint { get; set; }


        public string LogFileName
        {
            get { return m_LogFileName; }
            set { m_LogFileName = value; }
        }

        protected string m_LogFileName;


        protected ScanStarterBase()
        {
            // Created here so that ErrListString can read Count without a null check.
            errList = new ArrayList();
        }

        public event ScanListener ScanSectionCompleted;

        protected ArrayList errList;

        public double CrititalTemperature { get { return critical; } }
        protected bool _useFastScan;
        public bool UseFastScan
        {
            get { return _useFastScan; }
            set { _useFastScan = value; }
        }
        protected bool _savePrecomputedStream;
        public bool SavePrecomputedStream
        {
            get { return _savePrecomputedStream; }
            set { _savePrecomputedStream = value; }
        }

        GetPreview m_scanImg;

        public GetPreview MScanImg
        {
            get { return m_scanImg; }
            set { m_scanImg = value; }
        }

        protected IC7ProcBuffers _procBuf;

        public IC7ProcBuffers ProcBuf
        {
            get { return _procBuf; }
            set { _procBuf = value; }
        }


        protected OverheatInfo overheat;

        protected bool overh;
        /// <summary>
        /// set if the scan was aborted because of overheat
        /// still the data is saved
        /// </summary>
        public bool OverheatDetected
        {
            get { return overh; }
        }


        /// <summary>
        /// Returns the number of passes in the current scan configuration and gives its name
        /// through sn.
        /// </summary>
        protected int ExtractConfigurationInformation(out string sn)
        {
            IScanConfiguration currCfg = ScannerEnv.OpModes.GetCurrentCfg();

            var pp = currCfg.GetPasses();
            var passCount = pp.Length;

            sn = currCfg.GetName();

            return passCount;
        }

        public abstract Boolean Run(SphericalScanData _spd);

        protected Thread m_tread;

        /// <summary>
        /// True whenever a thread object is stored, without checking whether that thread is still
        /// alive.
        /// </summary>
        public bool InRun
        {
            get { return (m_tread != null); }
        }
        public Thread MyThread
        {
            get { return m_tread; }
        }

        public abstract void AbortScan();


        public bool Aborted { get { return m_Cancel; } }

        protected CollectedTiltData m_TiltData;

        public CollectedTiltData TiltData
        {
            set { m_TiltData = value; }
        }
        protected SphericalScanData m_scanData;

        /// <summary>
        /// Does nothing before the first section has been recorded. It routes the stop to the stop
        /// filter or fast-scan filter when the head chain has one; otherwise it signals the chain's
        /// StopEvent.
        /// </summary>
        public void StopStreaming()
        {
            if (m_ch == null) return;
            if (m_ch.HeadChain is ScanStopChain)
            {
                var stopChain = m_ch.HeadChain as ScanStopChain;
                stopChain.StopFilter.SetStopRequest();
            }
            else if (m_ch.HeadChain is FastScanChainSegment)
            {
                var fastChain = m_ch.HeadChain as FastScanChainSegment;
                fastChain.FastScanFilter.SetStopRequest();
            }
            else
            {
                m_ch.StopEvent.Set();
            }
        }

        public virtual SphericalScanData ScanData
        {
            set { m_scanData = value; }
        }

        public long DataLength
        {
            get { return dataLen; }
            set { dataLen = value; }
        }
        public long CalibLength
        {
            get { return calibLen; }
            set { calibLen = value; }
        }

        public ISphericalInfoProvider ScanInfo
        {
            get { return scaninfo; }
            set { scaninfo = value; }
        }
        public ScanWriterN ScanWriter
        {
            get { return _scanWriter; }
            set { _scanWriter = value; }
        }
        public virtual FBCameraHelper Camera { set { } }
        public virtual string[] GetPhotoFiles() { return null; }
        protected abstract void AttachLogToScan();

        protected abstract void CloseShutter(CalibrSect cse, TimeStamp st);

        public OverheatInfo Overheat { get { return overheat; } set { overheat = value; } }


        /// <summary>
        /// Closes only when a writer with an open record file exists, and it logs rather than
        /// rethrows any failure from Close.
        /// </summary>
        public void FileClose()
        {
            try
            {
                if (_scanWriter != null && _scanWriter.recfile != null)
                {
                    _scanWriter.Close();
                }
            }
            catch (Exception x)
            {
                LogWin.TraceError(x);
            }

        }
        /// <summary>
        /// Returns null for an empty list and otherwise joins the entries with "\n" and no trailing
        /// separator; for example, entries "a" and "b" give "a\nb".
        /// </summary>
        public string ErrListString
        {
            get
            {
                if (errList.Count == 0) return null;
                StringBuilder sb = new StringBuilder(4096);
                Boolean first = true;
                foreach (string s in errList)
                {
                    if (!first)
                        sb.Append("\n");
                    sb.Append(s);
                    first = false;
                }
                return sb.ToString();
            }
        }
        public IOperationModeManager OperationModeManager { get { return Scan.OpModes; } }

        public IOperationModeManager OpManager
        {
            get { return Scan.OpModes; }
        }
        protected ModuleManager modules { get { return Scan.Modules; } }

        /// <summary>
        /// Hands over the handler held at the moment of the call, so ScanProgress should be set
        /// before filters are wired.
        /// </summary>
        public void SetProgressHandler(IProgressUpdateFilter f)
        {
            f.Progress = _scanProgress;
        }

        public IncrementEventHandler ScanProgress { get { return _scanProgress; } set { _scanProgress = value; } }

        /// <summary>
        /// Records the new section's chain. If a cancel was requested before this section began, it
        /// stops the section at once, so a cancel that arrives between sections still halts the
        /// next one.
        /// </summary>
        public virtual void OnBeforeScanSection(ChainSegment _ch)
        {
            this.m_ch = _ch;
            if (m_Cancel)
                StopStreaming();
        }

        protected void RaiseEventScanSectionCompleted(ScanPhaseEventArgs sa)
        {
            if (ScanSectionCompleted != null)
                ScanSectionCompleted(sa);
        }
        /// <summary>
        /// The first array entry is the error count and the second is the message count. A non-zero
        /// error count is also written to the error log, and the normal log line gets a warning
        /// prefix.
        /// </summary>
        static public void PrintLVDSStat(IMCBspModule _cm)
        {
            if (_cm == null) return;


            int[] Arr = _cm.Get_LVDSstatistics();
            String msg = "LVDSstatistics: errcnt={0}, msgcnt={1};";

            if (Arr[0] > 0)
            {
                HWEnv.WriteErrorLine(" ---HW_WARNING--- " + msg, Arr[0], Arr[1]);
                msg = " ---HW_WARNING--- " + msg;
            }
            HWEnv.WriteLine(msg, Arr[0], Arr[1]);

            ScanStarterBase.PrintFIFODepthStatistics(_cm);
        }
        public virtual void PrintLVDS(IMCBspModule _cm)
        {
            PrintLVDSStat(_cm);
        }

        static public void PrintFIFODepthStatistics(IMCBspModule _cm)
        {
            int[] Arr = _cm.GetFIFODEPTHStatistics();
            // The pair (0xff, 0) is treated as not ready, and the statistics are left unzeroed so
            // they can be read later.
            if ((Arr[0] == 0xff) && (Arr[1] == 0))
            {
                HWEnv.WriteLine("FIFO statistics is not ready");
                return;
            }
            string msg = "FIFO Statistics: average={0}, max ={1};";
            HWEnv.WriteLine(msg, Arr[0], Arr[1]);

            // Cleared after printing, so each report covers the period since the previous
            // successful one.
            _cm.ZeroFIFODEPTHStatistics();
        }

        protected static double ElapsedSeconds(DateTime startTime)
        {
            return DateTime.Now.Subtract(startTime).TotalSeconds;
        }

        /// <summary>
        /// When bCall is set and a pan axis exists, it logs the DSP stall count before and after
        /// the section and the difference between them; for example, 3 before and 5 after reports 2
        /// stall events. d stays -1 otherwise, which skips the second reading. The chain is
        /// registered through OnBeforeScanSection only when bCall is set, and it runs only on real
        /// hardware or when emulation streams from a file.
        /// </summary>
        public void StreamingReceive(ScanRecordParams sparm, StreamScanHelper _Helper, Boolean bCall)
        {
            int d, d2;
            IAzimuthAxis paxis = null;

            d = -1;
            if (bCall)
            {
                paxis = ModuleManager.Instance.GetPanAxis();
                if (paxis != null)
                {
                    d = paxis.GetStallCount();
                }
                if (d != -1)
                {
                    HWEnv.Log.WriteLine("=== DSP Stall Count = {0}", d);
                }
            }
            // These dumps, repeated after the section, bracket it in the log.
            Cygnal.DumpAll();

            ModuleManager.Instance.m_TSManager.DumpAll(Env.log);


            ScanChainBuilderBase cb = new ScanChainBuilderBase(modules.GetCommunicationModule());
            ChainSegment ch1 = cb.BuildScanChain(sparm, this, _Helper);
            if (bCall)
            {
                OnBeforeScanSection(ch1);
            }
            if (!HWDebugging.EmulationMode || HWDebugging.UseFileForStreaming())
            {
                ch1.RunSync();
            }
            if (d != -1)
            {
                d2 = paxis.GetStallCount();
                HWEnv.Log.WriteLine("=== DSP Stall Count = {0}  Stall events during this section: {1}", d2, d2 - d);
            }

            Cygnal.DumpAll();
            ModuleManager.Instance.m_TSManager.DumpAll(Env.log);
        }


        /// <summary>
        /// Gives up early if the record file is already closed. Temperatures, firmware versions and
        /// the ADC board version are written only on real hardware with a ready USB device. The log
        /// is attached before the writer is closed, and any exception is reduced to a single log
        /// line.
        /// </summary>
        protected void SavePostScanData()
        {
            LogWin.Default.Log.WriteLine("Saving postScan data");
            try
            {

                if (_scanWriter.recfile.Closed())
                {
                    HWEnv.WriteErrorLine("Cannot Save Scan Data - Scan file is closed");
                    return;
                }

                double[] Thermo;
                FBADCChainBuilder fb = modules.GetADC() as FBADCChainBuilder;

                if (!HWDebugging.EmulationMode && USBDevice.Instance.Ready)
                {
                    if ((fb != null) && ((fb as ModuleFunctionalBlock).parent is LVDSModule))
                    {
                        LVDSModule lvdsModule = (fb as ModuleFunctionalBlock).parent as LVDSModule;
                        HWEnv.WriteLine(String.Format(" ADC board XILINX microcode version detected: v{0:D3}_{1:D3}\r", lvdsModule.MicroCodeVERh(), lvdsModule.MicroCodeVERl()));
                    }

                    Thermo = modules.m_TSManager.GetThermo();

                    SaveEmbVer();
                    _scanWriter.NoteThermo("T_AFTER", Thermo);
                }

                AttachLogToScan();
                _scanWriter.Close();
            }
            catch
            {
                LogWin.Default.LogEx.WriteLine("Failed to write PostScandata");
            }
        }

        public void SaveEmbVer()
        {
            FBCommunicationModule cm = modules.GetCommunicationModule();
            SaveVersions(_scanWriter.recfile, cm);
        }
        /// <summary>
        /// Writes the three firmware versions as comments in the record file, and writes nothing in
        /// emulation mode.
        /// </summary>
        private void SaveVersions(IRecFile _r, FBCommunicationModule cm)
        {
            if (HWDebugging.EmulationMode) return;
            _r.AddComment(String.Format("XILVER={0}", cm.XILVER));
            _r.AddComment(string.Format("DSPVER={0}", cm.DSPVER));
            _r.AddComment(String.Format("PGMVER={0}", cm.PGMVER));
        }

        protected virtual void RaiseEventOnStartScan()
        {
            RaiseEventScanSectionCompleted(
                new ScanPhaseEventArgs(ScanPhaseEvent.StartScan, "Scan started", m_scanData.ScanFileName));
        }


        protected virtual void OnEndScan()
        {
            RaiseEventScanSectionCompleted(
                new ScanPhaseEventArgs(ScanPhaseEvent.EndScan, "Scan finished", m_scanData.ScanFileName));
        }
        protected abstract void LaserScan();

        /// <summary>
        /// Splits the run into phases using the three timestamps and the current time; for example,
        /// start at 0 s, bscansec at 5 s, ascansec at 65 s and end at 70 s log 5, 60, 5 and 70
        /// seconds.
        /// </summary>
        protected static void LogPostScanData(DateTime bscansec, DateTime start, DateTime ascansec)
        {
            TextWriter log = LogWin.Default.Log;
            DateTime end = DateTime.Now;
            TimeSpan ts = new TimeSpan();
            ts = bscansec.Subtract(start);
            log.WriteLine("Before scan {0} sec", ts.TotalSeconds);
            ts = ascansec.Subtract(bscansec);
            log.WriteLine("Scan {0} sec", ts.TotalSeconds);
            ts = end.Subtract(ascansec);
            log.WriteLine("After scan {0} sec", ts.TotalSeconds);
            ts = end.Subtract(start);
            log.WriteLine("All scan {0} sec", ts.TotalSeconds);
        }

        /// <summary>
        /// Sets m_Cancel before cancelling the axes, so OnBeforeScanSection also stops any section
        /// that starts later; an axis that is not present is skipped.
        /// </summary>
        public virtual void SetStopRequest()
        {
            HWEnv.WriteLine("**STOP** ScanStarterBase SetStopRequest() start");
            m_Cancel = true;
            IAzimuthAxis panAxis = modules.GetPanAxis();
            if (panAxis != null)
            {
                panAxis.Cancel();
            }
            IMirrorAxis mirrorAxis = modules.GetMirrorAxis();
            if (mirrorAxis != null)
            {
                mirrorAxis.Cancel();
            }
            HWEnv.WriteLine("**STOP** ScanStarterBase SetStopRequest() end");
        }

    }


    /// <summary>
    /// Maintenance starter: Run performs no scan and returns false, while the shutter handling and
    /// abort logic are still provided.
    /// </summary>
    public class ScanStarterMaint : ScanStarterBase
    {

        public ScanStarterMaint()
        {

        }

        public override Boolean Run(SphericalScanData _spd)
        {


            return false;
        }


        /// <summary>
        /// Opens and waits on the laser shutter only when it is closed, and does the same for the
        /// receiver shutter only when one exists and is closed.
        /// </summary>
        protected override void LaserScan()
        {
            if (this.modules.GetLaserShutter().IsClosed)
            {
                var start = this.modules.GetLaserShutter().tsOpen();
                start.Wait();
            }
            if (this.modules.GetReceiverShutter() != null && this.modules.GetReceiverShutter().IsClosed)
                this.modules.GetReceiverShutter().tsOpen().Wait();

        }

        protected override void CloseShutter(CalibrSect cse, TimeStamp st)
        {
            // Uses the laser shutter when the calibration section asks for it or when no receiver
            // shutter exists; otherwise it uses the receiver shutter.
            var useLasershutterAndNoCamera = CalSecH.LaserShutter(cse) || this.modules.GetReceiverShutter() == null;
            var sType = this.modules.GetReceiverShutter() != null ? "Receiver" : "Laser";
            Env.WriteLine("Closing {0} shutter for calibration", sType);
            Env.WriteLine("Using " + (useLasershutterAndNoCamera ? "Laser" : "Receiver") + " Shutter for calibration section");
            var ts1 = useLasershutterAndNoCamera ? this.modules.GetLaserShutter().tsClose() : this.modules.GetReceiverShutter().tsClose();
            // The close timestamp is merged into st before waiting on it.
            st.Max(ts1);
            st.Wait();
        }

        /// <summary>
        /// Sets the cancel flag first. When called from the scan thread itself it returns at once,
        /// because waiting for its own end would never finish. From any other thread it stops
        /// streaming, waits in 200 ms steps until the scan thread ends, closes the shutter through
        /// laser safety or directly, and then raises FailScan. Every exception is swallowed.
        /// </summary>
        public override void AbortScan()
        {
            try
            {
                m_Cancel = true;

                if (Thread.CurrentThread == MyThread)
                {
                    return;
                }

                StopStreaming();
                while (MyThread != null && MyThread.IsAlive)
                {
                    Thread.CurrentThread.Join(200);
                }

                //cannot throw an exception here - we need to close the shutter always
                try
                {
                    if (this.modules.GetLaserSafety() != null)
                    {
                        this.modules.GetLaserSafety().OnAbortScan();
                    }
                    else
                    {
                        this.modules.GetLaserShutter().Close();
                    }
                }
                catch (Exception e)
                {
                    LogWin.TraceError(e);
                }

                RaiseEventScanSectionCompleted(new ScanPhaseEventArgs(ScanPhaseEvent.FailScan, "Scan Stopped", m_scanData.ScanFileName));
                LogWin.Default.LogEx.WriteLine("***Scan Stopped***");
            }
            catch { }
        }
        protected override void AttachLogToScan()
        {

        }
    }

    /// <summary>
    /// Plain tilt data holder passed in through TiltData.
    /// </summary>
    public class CollectedTiltData
    {
        public bool ForceFind;
        public double[] Data;

    }
}

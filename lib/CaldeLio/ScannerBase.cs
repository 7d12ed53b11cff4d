/*
 * Holds the scanner operations shared by all derived scanners: static log setup, loading ZENDENIX
 * parameter content, hardware initialisation on a background thread, and thin wrappers over the
 * scan modules for motion, fans, ID and state. Initialisation runs InitHardware, then
 * InitHardwareX, which starts a worker running _InitHardware. Both take the lock on the instance
 * and check m_HardwareInitDone, so initialisation is done at most once while it succeeds. ZENDENIX
 * content must be loaded through GetZendenix or LoadZendenixFromByteArray before initialisation,
 * or the worker returns early. The static writer m_tw is shared by every instance, and m_thread is
 * shared by initialisation, StopCurrentScan and IsIDLE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;

using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.sc.RalvivikBridge;
using melvania.sc.InitModules;
using melvania.sc.ScanLib;
using melvania.sc.ScanDeflection;
using melvania.sc.Deflection;

using HWCore = melvania.sc.HWCore;
using norlania.valsato.ispc;
using norlania.lib.log;
using norlania.lib.math.scan;
using melvania.sc.HWCore;
using System.Diagnostics;

namespace CaldeLio
{
    /// <summary>
    /// The ScannerBase contains the common operations of the Scanner API.
    /// Derived classes implement the abstract members.
    /// </summary>
    public abstract class ScannerBase : ICaldeLio.IScannerBase
    {
        #region abstract members
        protected const bool SavePrecomputedStream = false;
        /// <summary>
        /// When set, StopCurrentScan aborts this run instead of cancelling the pan and mirror axes
        /// one by one.
        /// </summary>
        protected ISphericalScannerRun m_ss = null;
        /// <summary>
        /// Worker thread started by InitHardwareX and cleared by Dispose and Disconnect; IsIDLE and
        /// StopCurrentScan read it to tell whether work is still running.
        /// </summary>
        protected Thread m_thread = null;
        protected bool m_inter = false;
        /// <summary>
        /// Set to true only after a successful initialisation, and read under the instance lock by
        /// both InitHardwareX and _InitHardware.
        /// </summary>
        protected bool m_HardwareInitDone = false;
        #endregion
        public abstract void SetZeroPosition();
        #region static Properties

        /// <summary>
        /// True only when the notifier reports Ready; if reading the state throws, the value stays
        /// Failed and the result is false.
        /// </summary>
        public static bool Powered
        {
            get
            {
                ScannerState setuped = ScannerState.Failed;
                try
                {
                    setuped = ScannerNotifier.DeviceState;
                }
                catch { }
                return (ScannerState.Ready == setuped);
            }
        }

        /// <summary>
        /// Returns the shared static writer, which is TextWriter.Null until one of the SetLog
        /// overloads replaces it.
        /// </summary>
        public static TextWriter LogWriter
        {
            get
            {
                return m_tw;
            }
        }
        public string LogFileName
        {
            get
            {
                return LogObject.GetLogName();
            }
        }
        public IGetLogData LogObject { get; set; }
        /// <summary>
        /// The getter reads only HWDebugging, while the setter writes both HWDebugging and
        /// USBDevice so the two flags stay in step.
        /// </summary>
        public static bool EmulationMode {
            get {
                return HWDebugging.EmulationMode;
            }
            set {
                HWDebugging.EmulationMode = value;
                USBDevice.EmulationMode = value;
            }
        }
        /// <summary>
        /// The getter reports only the CBUS trace flag; the setter also passes the value on to the
        /// deflection system when modules exist and that system implements IDeflectionSpherical.
        /// </summary>
        public virtual bool DetailedLog
        {
            get
            {
                return HWDebugging.Trace.CBUSTrace;
            }
            set
            {
                IDeflectionSpherical deflectionSpherical;
                if (Scan.Modules != null)
                {
                    deflectionSpherical =
                        Scan.Modules.DeflectionSystem() as IDeflectionSpherical;
                    if (deflectionSpherical != null)
                        deflectionSpherical.DetailedLog = value;
                }
                HWDebugging.Trace.CBUSTrace = value;
            }
        }
        /// <summary>
        /// Backing field for StopMirrorAfterScan, true by default.
        /// </summary>
        bool m_stopMirror = true;
        public virtual bool StopMirrorAfterScan
        {
            get
            {
                return m_stopMirror;
            }
            set {
                m_stopMirror = value;
            }
        }

        /// <summary>
        /// Returns -1 when reading the ID throws, or when the ID is null, "Unknown", not an
        /// integer, or zero. For example "42" gives 42, while "0" and "abc" both give -1.
        /// </summary>
        static int TryToGetIDFromScanner()
        {
            string id = null;
            try
            {
                id = ScannerLibBase.ScannerId;
            } catch {}
            int result;
            if (id != null && id != "Unknown")
            {
                try
                {
                    int idv = int.Parse(id);
                    result = idv == 0 ? -1 : idv;
                }
                catch { result = -1; }
            }
            else
            {
                return -1;
            }
            return result;
        }
        /// <summary>
        /// Only a positive numeric ID from the USB core is returned; zero, a negative value or an
        /// exception all give -1.
        /// </summary>
        public static int TryToGetId()
        {
            try
            {
                int id = HWCore.BYUSB0.ScannerIdN;
                if (id > 0)
                    return id;
            } catch {}
            return -1;
        }
        /// <summary>
        /// Returns false when SetPrvContent rejects the checksum, which is logged to LogWriter, or
        /// when it throws, which writes the message and stack trace to tw and flushes it. On
        /// success the given name, null by default, is recorded on the stored content if there is
        /// any.
        /// </summary>
        public static bool LoadZendenixFromByteArray(byte[] bxml,
            TextWriter tw, string _zendenixName = null)
        {
            try
            {
                if (ScannerEnv.SetPrvContent(bxml) == false)
                {
                    LogWriter.WriteLine("ZENDENIX Parameter File Checksum Mismatch");
                    return false;
                }
            }
            catch (System.Exception e)
            {
                tw.WriteLine("Error: " + e.Message + "\n" + e.StackTrace);
                tw.Flush();
                return false;
            }
            if (ScannerEnv.PrvContent != null)
            {
                ScannerEnv.PrvContent.ZENDENIXFileName = _zendenixName;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Hook with no body here; _InitHardware calls it after the library initialises and before
        /// PrepareForScan.
        /// </summary>
        public virtual void CreateCalculator()
        {
        }
        #region genericScannerAPI
        /// <summary>
        /// Always 0 in this base class.
        /// </summary>
        public virtual int GetDelayTimeLeft()
        {
            return 0;
        }

        /// <summary>
        /// Runs on the worker thread from InitHardwareX and holds the lock on this instance for the
        /// whole initialisation. A second worker waits here, then returns at once if the first one
        /// succeeded. The finally blocks always restore DetailedLog and report
        /// NotifyHWInitCompleted with the result, even on the early returns for a missing or
        /// mismatched ZENDENIX.
        /// </summary>
        protected void _InitHardware(object ob)
        {
            bool retval = false;
            // Saved before the lock is taken so the finally block can restore the caller's logging
            // setting after it is forced on.
            bool savelog = DetailedLog;
            try
            {
                Monitor.Enter(this);
                if (m_HardwareInitDone)
                    return;
                try
                {
                    try
                    {
                        DetailedLog = true;
                        if (ScannerEnv.ScannerParametersAvailable == false)
                        {
                            LogWriter.WriteLine("Scanner ZENDENIX file is not available");
                            return;
                        }
                        if (VerifyZendenixSequence() == false)
                        {
                            LogWriter.WriteLine("Scanner ZENDENIX Sequence Mismatch");
                            ScannerEnv.ResetPrv();
                            // m_HardwareInitDone stays false here, so a later InitHardware call
                            // can try again once a valid ZENDENIX is loaded.
                            return;
                        }
                        ScannerLibBase sb = new ScannerLibBase();
                        if (SPHNotificator.m_sphNotificator != null)
                            SPHNotificator.m_sphNotificator.NotifyHWInitStarted();
                        sb.InitParameters(new melvania.sc.Deflection.DeflectionModuleManagerBuilder());
                        // If Init returns false, retval and m_HardwareInitDone both stay false, so
                        // completion is reported as failed and a later call can try again.
                        if (ScannerLibBase.Init()) 
                        {
                            this.CreateCalculator();
                            Scan.OpModes.PrepareForScan();
                            m_HardwareInitDone = true;
                            retval = true;
                        }
                    }
                    catch (System.Exception e)
                    {
                        // The exception is logged and not rethrown, so the completion notification
                        // reports false.
                        LogWriter.WriteLine("Failed to Initialize Scanner: {0}", e);
                    }
                }
                finally
                {
                    DetailedLog = savelog;
                    if (SPHNotificator.m_sphNotificator != null)
                        SPHNotificator.m_sphNotificator.NotifyHWInitCompleted(retval);
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        static public bool VerifyZendenixSequence()
        {
            return ScannerEnv.VerifyZendenixSequence();
        }
        /// <summary>
        /// The file writer is wrapped in TextWriter.Synchronized so threads can share it. It
        /// replaces m_tw and becomes the target of LogWin.Default, HWEnv and Env.
        /// </summary>
        public static void SetLog(string fn)
        {
            m_tw = TextWriter.Synchronized(new StreamWriter(new EncryptedStream(fn, true)));
            LogWin.Default = new LogWin(m_tw);
            HWEnv.SetStream(m_tw);
            Env.SetStream(m_tw);
        }
        /// <summary>
        /// The caller supplies both writers; twex is passed only to LogWin, and everything else
        /// gets tw.
        /// </summary>
        public static void SetLog(TextWriter tw, TextWriter twex)
        {
            m_tw = tw;
            LogWin.Default = new LogWin(tw, twex);
            HWEnv.SetStream(tw);
            Env.SetStream(tw);
        }
        #endregion
        #region generalInit

        /// <summary>
        /// Only ScannerState.Ready counts as ready; every other state is reported as not ready.
        /// </summary>
        static protected void m_scanner_ScannerStateChanged(ScannerState s)
        {
            bool ready = s == ScannerState.Ready;
            if (SPHNotificator.m_sphNotificator != null)
                SPHNotificator.m_sphNotificator.NotifyStateChanged(ready);

        }
        /// <summary>
        /// Removing a new delegate for the same static method unsubscribes the handler, because
        /// delegate equality compares the method and target. The thread reference is dropped
        /// without joining, and the finalizer is suppressed because cleanup is done here.
        /// </summary>
        public void Dispose()
        {
            ScannerNotifier.ScannerStateChanged -= new ScannerStateListener(m_scanner_ScannerStateChanged);
            m_thread = null;
            OperationModeManager.Dispose();
            ScannerNotifier.Dispose();
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs only if Dispose was not called, and only unsubscribes the state handler.
        /// </summary>
        ~ScannerBase()
        {
            ScannerNotifier.ScannerStateChanged -= new ScannerStateListener(m_scanner_ScannerStateChanged);
        }
        /// <summary>
        /// One writer shared by every instance and by the static members.
        /// </summary>
        protected static TextWriter m_tw = TextWriter.Null;
        #endregion
        #region extensions
        /// <summary>
        /// Reports the power state only outside emulation mode and only when a notificator exists.
        /// </summary>
        public virtual void TryConnection()
        {
            if (SPHNotificator.m_sphNotificator != null && !HWDebugging.EmulationMode)
                SPHNotificator.m_sphNotificator.NotifyInstrumentConnected(ScannerBase.Powered);
        }
        /// <summary>
        /// In emulation mode the configured emulation ID is returned; otherwise TryToGetId gives
        /// the hardware ID or -1.
        /// </summary>
        public virtual int ScannerID()
        {
            if (HWDebugging.EmulationMode)
                return HWDebugging.EmulationScannerID;
            return ScannerBase.TryToGetId();
        }
        /// <summary>
        /// Copies the configuration keys into a new array in the order of the key collection; no
        /// configurations gives an empty array.
        /// </summary>
        public virtual string[] ScannerConfigs()
        {
            string[] results = new string[ScannerEnv.OpModes.Configs.Keys.Count];
            ScannerEnv.OpModes.Configs.Keys.CopyTo(results, 0);
            return results;
        }
        public virtual string DefaultScannerConfig()
        {
            return ScannerEnv.OpModes.GetDefaultConfig();
        }
        public virtual void InitHardware()
        {
            this.InitHardwareX();
        }
        public virtual bool GetZendenix(string xml)
        {
            // The content checked and stored is the UTF-8 encoding of the string, and no ZENDENIX name
            // is passed.
            byte[] bxml = System.Text.Encoding.UTF8.GetBytes(xml);
            // Errors go to the shared writer m_tw.
            return LoadZendenixFromByteArray(bxml, m_tw);
        }
        /// <summary>
        /// Returns at once once initialisation has succeeded; otherwise each call starts a new
        /// worker and replaces m_thread. It does not wait, so callers learn the result through
        /// NotifyHWInitCompleted. The lock here covers only the check and the thread start.
        /// </summary>
        public void InitHardwareX()
        {
            try
            {
                Monitor.Enter(this);
                if (m_HardwareInitDone)
                    return;
                m_thread = new Thread(this._InitHardware);
                m_thread.Start(new object[] { });
            } finally {
                Monitor.Exit(this);
        	}
        }
        /// <summary>
        /// Closes the device and drops the thread reference; m_HardwareInitDone is left as it is,
        /// so a later InitHardware call returns without initialising again.
        /// </summary>
        public virtual void Disconnect()
        {
            ScannerLibBase.DeviceClose();
            m_thread = null;
        }
        /// <summary>
        /// Returns false when there is no mirror axis, when mirror-down is disabled, or on any
        /// exception; otherwise returns the axis result.
        /// </summary>
        public virtual bool MirrorDown()
        {
            try
            {
                IMirrorAxis ma =
                    Scan.Modules.GetMirrorAxis();
                if (ma == null || ma.MirrorDownEnabled == false)
                {
                    return false;
                }
                return ma.MirrorDown();
            }
            catch { return false; }
        }
        /// <summary>
        /// Returns -500 when there is no pan axis or reading it throws; otherwise returns the
        /// position through the IMotorAxis view of the axis.
        /// </summary>
        public virtual double Position()
        {
            try
            {
                IAzimuthAxis panAxis = Scan.Modules.GetPanAxis();
                if (panAxis == null)
                {
                    return -500d;
                }
                return ((IMotorAxis)panAxis).GetPosition();
            }
            catch { return -500d; }
        }
        public bool ScanSound { get; set; }
        public bool ZeroMarkFound { get; set; }
        public bool ForceFindZero { get; set; }
        /// <summary>
        /// Passes the current ScanSound flag to the operation mode manager.
        /// </summary>
        public virtual void SoundOn()
        {
            OperationModeManager.Instance.SoundOn(ScanSound);
        }
        /// <summary>
        /// Returns null when no motor fan module exists; otherwise wraps the fan in a new FanState
        /// on each call.
        /// </summary>
        public virtual ICaldeLio.IHardwareComponentState GetMotorFan()
        {
            IFan _fan = OperationModeManager.Modules.GetMotorFan();
            if (_fan == null)
                return null;
            return new FanState(_fan);
        }
        /// <summary>
        /// Same as GetMotorFan, but for the optical fan.
        /// </summary>
        public virtual ICaldeLio.IHardwareComponentState GetOpticalFan()
        {
            IFan _fan = OperationModeManager.Modules.GetOpticalFan();
            if (_fan == null)
                return null;
            return new FanState(_fan);
        }
        public virtual bool IsUSBReady()
        {
            return USBDevice.Instance != null && USBDevice.Instance.Ready;
        }
        /// <summary>
        /// Stops the active run if there is one, otherwise cancels each axis. It then waits up to
        /// 60000 ms for the worker, aborts it if it is still alive, and forces a collection and
        /// finalizer pass. Any exception is traced and not thrown.
        /// </summary>
        public virtual void StopCurrentScan()
        {
            try
            {
                HWEnv.WriteLine("**STOP** ScannerBase StopCurrentScan() start");
                if (m_ss != null)
                {
                    m_ss.AbortScan();
                }
                else
                {
                    IMotorAxis ax = Scan.Modules.GetPanAxis();
                    if (ax != null)
                    {
                        ax.Cancel();
                    }

                    IMotorAxis ay = Scan.Modules.GetMirrorAxis();
                    if (ay != null)
                    {
                        ay.Cancel();
                    }
                }
                LogWin.Default.Log.WriteLine("**STOP** ScannerBase StopScan actions finished");
                if (m_thread != null && m_thread.IsAlive)
                {
                    if (m_thread != null && m_thread.IsAlive &&
                        m_thread.Join(60000) == false)
                    {
                        HWEnv.WriteLine("***StopCurrentScan Join timed out, aborting thread {0}", m_thread.Name);
                        m_thread.Abort();
                    }
                    
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                HWEnv.WriteLine("**STOP** ScannerBase StopCurrentScan() end");
            }
            catch (System.Exception e) { LogWin.TraceError(e); }
        }
        /// <summary>
        /// Idle means no worker was started, or the last one has finished.
        /// </summary>
        public virtual bool IsIDLE()
        {
            return m_thread == null || m_thread.IsAlive == false;
        }
        /// <summary>
        /// Reaches the mirror axis by casting the modules to ModuleManager, powers it down, then
        /// runs MirrorDown. A failed cast or a null axis throws before MirrorDown runs, and the
        /// exception is swallowed.
        /// </summary>
        public virtual void StopMirror()
        {
            try
            {
                IMotorAxis ax =
                    ((ModuleManager)(DeflectionModuleManager)(object)Scan.Modules).GetMirrorAxis();
                ax.PowerDown();
                MirrorDown();
            }
            catch { }
        }
        /// <summary>
        /// Each option flag is mapped on its own, and bits with no mapping are ignored. For example
        /// CALIBR_BEFORE | CALIBR_AFTER gives CalibrSect.BEFORE | CalibrSect.AFTER, and no flags
        /// gives NONE.
        /// </summary>
        public static CalibrSect ConvertCalibrOptions(ScanCalibrationOptions so)
        {
            // Starts from NONE so that options with no mapped flags convert to NONE.
            CalibrSect retval = CalibrSect.NONE;
            if ((so & ScanCalibrationOptions.CALIBR_ONCE) != 0)
            {
                retval |= CalibrSect.ONCE;
            }
            if ((so & ScanCalibrationOptions.CALIBR_BEFORE) != 0)
            {
                retval |= CalibrSect.BEFORE;
            }
            if ((so & ScanCalibrationOptions.CALIBR_AFTER) != 0)
            {
                retval |= CalibrSect.AFTER;
            }
            return retval;
        }
        #endregion
    }
}

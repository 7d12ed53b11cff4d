/*
 * Base for the scanner model. It keeps the instrument's status as SPCState flags behind
 * mSpcStateLock, and event handlers, connection attempts, scan stop and hardware init all change
 * those flags. Connecting goes from TryToConnectScanner to _TryToConnectScannerID, which opens the
 * USB device and checks its ID through GetScannerID. Emulation mode skips the hardware and takes
 * the ID from AutoConnectID or HWDebugging. InitializeNotificators wires the notificator's events
 * to the handlers here and to the abstract ones, and it must run before Dispose, which
 * dereferences m_SPHNotificator. Methods that touch media, connection or hardware init serialize
 * on lock(this).
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using CymeLia;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.sc.RalvivikBridge;
using norlania.lib.log;
using norlania.lib.math.scan;
using norlania.lib.system;
using norlania.valsato.ispc;
using CaldeLio;
using ICaldeLio;
using SysaVio;
using norlania.valsato.media;
using melvania.lib.HWEnv;
using melvania.sc.Deflection;
using JetBrains.Annotations;


using norlania.valsato.hwpanel;

using norlania.lib.math;
using norlania.valsato.model;


namespace norlania.valsato.model
{
    /// <summary>
    /// This class represent TorsaraModel
    /// </summary>
    public abstract class TorsaraModelBase
    {

        #region fields

        #region Logging

        /// <summary>
        /// The writers start as TextWriter.Null, so log calls made before real writers are assigned
        /// are discarded instead of throwing.
        /// </summary>
        public TextWriter logInf = TextWriter.Null;
        public TextWriter logX = TextWriter.Null;
        public TextWriter logError = TextWriter.Null;
        public IGetLogData logInfWrapper;
        public IGetLogData logXWrapper;
        public IGetLogData logErrorWrapper;

        #endregion

        /// <summary>
        /// Holds the last buffer given to SetZendenix, kept whether or not a scanner is connected.
        /// </summary>
        public byte[] m_bxml;
        /// <summary>
        /// Returned as is by GetPreferences.
        /// </summary>
        public byte[] m_PrefXml;
        protected int m_id = -1;
        public ISPCMedia media;
        public bool ActivateUSBNotifier = true;


        #region private&protected fields


        /// <summary>
        /// Set to the current local time text on each successful connect through
        /// TryToConnectScanner.
        /// </summary>
        protected string sessionID = String.Empty;

        /// <summary>
        /// One reporter per model, exposed through VersionReporter; TorsaraServerHelper.createHosts
        /// hosts it at "/TorsaraVersion".
        /// </summary>
        private readonly ITorsaraVersionReporter ms_VersionReporter = new TorsaraVersionReporter();




        /// <summary>
        /// Guards mSpcState. The getter and setter each take it only for themselves, so a
        /// read-modify-write such as State |= x holds it around the whole statement.
        /// </summary>
        protected readonly Object mSpcStateLock = new Object();

        #endregion

        public bool UseRegistryForZENDENIX;
        public SPHNotificator m_SPHNotificator;

        public bool Embedded;

        #endregion



        /// <summary>
        /// Gets a value indicating whether emulation mode.
        /// </summary>
        public static bool EmulationMode
        {
            // Read through to the static HWDebugging switch on every access, so it follows changes
            // made there.
            get { return HWDebugging.EmulationMode; }
        }

        /// <summary>
        /// Gets the emulation C3D file path.
        /// </summary>
        public string EmulationC3DFile { get { return HWDebugging.EmulationC3DFile; } }
        /// <summary>
        /// These abstract handlers are subscribed to the notificator in InitializeNotificators and
        /// unsubscribed in Dispose.
        /// </summary>
        protected abstract void m_scan_OnScanFinished(object ob, EventArgs args);
        protected abstract void m_scan_OnScanInterrupted(object ob, EventArgs args);
        protected abstract void m_scan_OnHWInited(object ob, EventArgs _args);
        public abstract void m_cameraStatusChanged(object _obj, EVCameraStatusArgs _arg);
        public string SPCDrive;

        /// <summary>
        /// ScannerBase object used to drive Torsara hardware via its
        /// own internal structures
        /// </summary>
        public ICaldeLio.IScannerBase scanner;

        /// <summary>
        /// Set by SetTiltMode; -1 switches tilt off in OperationModeManager, and any other value
        /// switches it on.
        /// </summary>
        protected int TiltMode;

        protected void LogError(string str)
        {
            if (logX != null) logX.WriteLine(str);
        }

        protected void LogInfo(string str)
        {
            if (logInf != null) logInf.WriteLine(str);
        }

        #region private properties


        /// <summary>
        /// Bit flags; read and write it only through State.
        /// </summary>
        private SPCState mSpcState;

        /// <summary>
        /// Monitor is reentrant, so a caller already holding mSpcStateLock, as in "lock
        /// (mSpcStateLock) State |= x", can run this getter and setter on the same thread without
        /// deadlock.
        /// </summary>
        protected SPCState State
        {
            get
            {
                bool lockTaken = false;
                SPCState res;

                try
                {
                    // The ref lockTaken overload makes sure the finally block exits only a lock
                    // that was really taken.
                    Monitor.Enter(mSpcStateLock, ref lockTaken);
                    res = mSpcState;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(mSpcStateLock);
                }
                return res;
            }

            set
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(mSpcStateLock, ref lockTaken);
                    mSpcState = value;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(mSpcStateLock);
                }
            }
        }

        #endregion
        #region public methods

        /// <summary>
        /// Returns a snapshot; the flags can change right after it is read.
        /// </summary>
        public SPCState GetState() { return State; }

        /// <summary>
        /// Returns true when a scanner is connected or becomes connected; any exception is logged
        /// to logX and gives false.
        /// </summary>
        public bool TryToConnectScanner(int _selectId)
        {
            // This is set before the lock, so the emulated ID is updated even when the call then
            // returns early.
            if (HWDebugging.EmulationMode) SysaVio.SDKEmulation.EmulationScannerID = _selectId;

            // Serializes with _TryToConnectScannerID, GetWorkFolder, GetC3DFolder and SetZendenix,
            // which lock the same object.
            lock (this)
            {    // if the scanner is already connected, just return true
                // A connected model never attempts a reconnect, even for a different _selectId.
                if (State.HasFlag(SPCState.Connected))
                    return true;
                try
                {
                   
                    // Stored before the attempt, so in emulation GetScannerID and VerifyConnection
                    // already return this ID.
                    AutoConnectID = _selectId;
                    if (_TryToConnectScannerID(_selectId))
                    {
                        sessionID = DateTime.Now.ToString();
                        lock (mSpcStateLock) State |= State & SPCState.Connected;

                        return true;
                    }
                    

                    return false;
                }
                catch (Exception _e)
                {
                    LogError(string.Format("Error in TryToConnectScanner {0}", _e));    
                }

                return false;
            }
        }

        public ITorsaraVersionReporter VersionReporter
        {
            get { return ms_VersionReporter; }
        }
        #endregion
        #region helper methods

        /// <summary>
        /// Checks the scanner connection.
        /// </summary>
        /// <returns>the Scanner ID</returns>
        protected int VerifyConnection()
        {
            // In emulation, AutoConnectID wins if positive, then HWDebugging.EmulationScannerID;
            // for example AutoConnectID 0 and an emulation ID of 5 give 5, and both at 0 give -1.
            if (HWDebugging.EmulationMode)
            {
                if (AutoConnectID > 0)
                    return AutoConnectID;
                if (HWDebugging.EmulationScannerID > 0)
                    return HWDebugging.EmulationScannerID;
                return -1;
            }

            // -1 is the failure value every caller checks for.
            if ((State & SPCState.Connected) == 0)
            {
                return -1;
            }
            else
            {
                int id = GetScannerID();
                // A connected scanner whose ID can no longer be read is marked NoConnection and
                // loses Connected, so later calls return -1 at the flag test without touching the
                // hardware.
                if (id == -1)
                {
                    LogInfo("Cannot read Scanner ID");
                    lock (mSpcStateLock) State |= SPCState.NoConnection;
                    lock (mSpcStateLock) State &= ~SPCState.Connected;
                    return -1;
                }
                return id;
            }
        }

        /// <summary>
        /// Any exception from media, including a NullReferenceException when media is not set,
        /// gives an empty string.
        /// </summary>
        public string GetWorkFolder()
        {
            lock (this)
            {
                try
                {
                    return media.GetWorkFolder();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Same fallback as GetWorkFolder: an empty string on any exception.
        /// </summary>
        public string GetC3DFolder()
        {
            lock (this)
            {
                try
                {
                    return media.GetC3DPath();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Does nothing when no scan is running; otherwise the stop runs on a new thread, so the
        /// caller is not blocked by StopCurrentScan. A later call replaces m_thread.
        /// </summary>
        public void Stop()
        {
            logX.WriteLine("**STOP** Model: Stop() called");
            if ((State & SPCState.Scanning) == 0)
                return;
            m_thread = new Thread(_stop) { Name = "ThreadStopScan" };
            m_thread.Start(new object());
        }

        /// <summary>
        /// Aborting is raised before StopCurrentScan and cleared in finally, even when
        /// StopCurrentScan throws. Only emulation clears Scanning here; otherwise this method
        /// leaves Scanning as it is.
        /// </summary>
        private void _stop(object _obj)
        {
            try
            {
                logX.WriteLine("**STOP** Model: _stop thread sarted");
                lock (mSpcStateLock) State |= SPCState.Aborting;
                scanner.StopCurrentScan();
                if(EmulationMode == true)
                    lock (mSpcStateLock) State &= ~SPCState.Scanning;
            }
            finally
            {
                if ((State & SPCState.Aborting) != 0) lock (mSpcStateLock) State &= ~SPCState.Aborting;
                lock (mSpcStateLock) State &= ~SPCState.Aborting;
                LogInfo("SPCState: Scan Aborted " );
                logX.WriteLine("**STOP** Model: _stop thread end");
            }
        }

        /// <summary>
        /// Reports fan status. If at least one fan 
        /// is running, returns true
        /// </summary>
        /// <returns></returns>
        public bool GetFanStatus()
        {
            // Without a scanner the fans count as off.
            if (scanner == null) return false;

            IHardwareComponentState motorFan = scanner.GetMotorFan();
            IHardwareComponentState opticalFan = scanner.GetOpticalFan();

            // Either fan that reports State true is enough, and a null component counts as off.
            if (motorFan != null && motorFan.State == true) return true;
            if (opticalFan != null && opticalFan.State == true) return true;
            return false;
        }

        /// <summary>
        /// Both fans get the same value; a missing scanner or a null fan component is skipped.
        /// </summary>
        public void SetFanStatus(bool val)
        {
            if (scanner == null) return ;

            IHardwareComponentState motorFan = scanner.GetMotorFan();
            IHardwareComponentState opticalFan = scanner.GetOpticalFan();

            if (motorFan != null) motorFan.State = val;
            if (opticalFan != null) opticalFan.State = val;
        }

        #endregion



        public bool AutoConnect
        {
            get
            {
                // An embedded model always auto-connects, whatever was stored through the setter.
                if (Embedded) return true;
                return m_AutoConnect;
            }
            set { m_AutoConnect = value; }
        }

        private bool m_AutoConnect = true;

        /// <summary>
        /// The function tries to look for the scanner and connect it
        /// return true, if it's successfull, false otherwise
        /// </summary>
        /// <returns></returns>
        private bool _TryToConnectScannerID(Int32 _SelectID)
        {
            lock (this)
            {

                // Emulation always succeeds and sets Connected without opening a device.
                if (HWDebugging.EmulationMode)
                {
                    LogInfo(string.Format("Connected to Scanner ID: {0}",_SelectID));
                    lock (mSpcStateLock) State |= SPCState.Connected;
                    return true;
                }

                if (State.HasFlag(SPCState.Connected))
                    return true;
                
                bool tryOpenScanner = USBDevice.OpenScanner(_SelectID); 
                if (!tryOpenScanner)
                    return false;
                Int32 connectedID = GetScannerID();
                if (connectedID == -1)
                    return false;
                // _SelectID 0 accepts whatever scanner answers. Otherwise the IDs must match:
                // selecting 12 while the device reports 7 logs the observed ID and returns false,
                // and Connected stays clear.
                if (_SelectID != 0 && connectedID != _SelectID)
                {
                    LogInfo(string.Format("Observing Scanner ID: {0}, waiting for {1} before connecting", 
                        connectedID, _SelectID));
                    return false;
                }
                LogInfo(string.Format("Connected to Scanner ID: {0}", connectedID));
                
                lock (mSpcStateLock) State |= SPCState.Connected;
                return true;
            }
        }


        /// <summary>
        /// Uses the same emulation order as VerifyConnection; on hardware, any exception from
        /// ScannerBase.TryToGetId is logged and turned into -1.
        /// </summary>
        public int GetScannerID()
        {
            if (HWDebugging.EmulationMode)
            {
                if (AutoConnectID > 0)
                    return AutoConnectID;
                if (HWDebugging.EmulationScannerID > 0)
                    return HWDebugging.EmulationScannerID;
                return -1;
            }
            try
            {
                return ScannerBase.TryToGetId();
            }
            catch (Exception _e)
            {
                LogInfo(string.Format("Cannot read Scanner ID {0}",_e));
                return -1;
            }


        }
        /// <summary>
        /// ThreadActive is a flag, not a counter, so nested starts and ends do not balance.
        /// </summary>
        protected void ThreadStarted()
        {
            lock (mSpcStateLock) State |= SPCState.ThreadActive;
        }

        protected void ThreadEnded()
        {
            lock (mSpcStateLock) State &= ~SPCState.ThreadActive;
        }
        private Thread m_thread;



        #region scanner events


        protected int AutoConnectID;
        /// <summary>
        /// Hardware init marks a worker thread as active before any scan starts.
        /// </summary>
        protected void m_scan_OnHWInit(object ob, EVHWInitArgs args)
        {
            LogInfo("Initializing");
            ThreadStarted();
        }

        /// <summary>
        /// Observing state change events
        /// </summary>
        /// <param name="ob"></param>
        /// <param name="_args"></param>
        protected void m_scan_OnStateChanged(object ob, EventArgs _args)
        {
            // The cast throws InvalidCastException unless the args are EVInstrumentConnectedArgs;
            // m_scan_ScannerStateChanged builds exactly that type.
            var args = (EVInstrumentConnectedArgs) _args;
            if (args.bConnected)
            {
                lock (mSpcStateLock) State |= SPCState.Connected;
            }
            else
            {
                lock (mSpcStateLock) State &= ~SPCState.Connected;
            }
        }

        protected void m_scan_ScannerStateChanged(ScannerState s)
        {
            // Only ScannerState.Ready counts as connected; every other state clears Connected.
            EVInstrumentConnectedArgs args = new EVInstrumentConnectedArgs(s == ScannerState.Ready);
            m_scan_OnStateChanged(null, args);
        }

        protected void sc_OnInstrumentConnected(object ob, EVInstrumentConnectedArgs args)
        {
            if (args.bConnected)
                {
                    lock (mSpcStateLock) State |= SPCState.Connected;
                    LogInfo("Connected");
                }
            else
                {
                    lock (mSpcStateLock) State &= ~SPCState.Connected;
                    LogInfo("Disconnect");
                }
        }

        /// <summary>
        /// ThreadActive is raised before Scanning, and Stop acts only once Scanning is set.
        /// </summary>
        protected void m_scan_OnScanStarted(object ob, EventArgs args)
        {
            ThreadStarted();
                
            lock (mSpcStateLock) State |= SPCState.Scanning;
            LogInfo("SPCState:Start scanning...");
        }

        #endregion
        #region methods to be replaced
        /// <summary>
        /// Without a scanner the result is an empty array, never null.
        /// </summary>
        public virtual string[] GetScannerConfigs()
        {
            if(scanner != null)
                return scanner.ScannerConfigs();
            return new string[0];
        }

        [NotNull]
        public virtual string GetScannerDefaultConfig()
        {
            // Returns an empty string without a scanner, which keeps the NotNull promise.
            if (scanner != null)
                return scanner.DefaultScannerConfig();
            return "";
        }

        public byte[] GetPreferences()
        {
            return m_PrefXml;
        }

        public void SetPreferences(byte[] _pref)
        {
        }

        public virtual void EraseTiltData()
        { }
        /// <summary>
        /// The base returns -1 as its value when no tilt reading is available.
        /// </summary>
        public virtual double GetTiltValue()
        {
            return -1;
        }
        #endregion

        /// <summary>
        /// For example, SetTiltMode(2) calls TiltOn(true) and SetTiltMode(-1) calls TiltOn(false);
        /// the value is stored before the call.
        /// </summary>
        public void SetTiltMode(int val)
        {
            TiltMode = val;
            OperationModeManager.Instance.TiltOn(TiltMode != -1);
        }


        public int GetTiltMode()
        {
            return TiltMode;
        }

        /// <summary>
        /// Creates a fresh notificator, publishes it in the static SPHNotificator.m_sphNotificator,
        /// and subscribes this model's handlers, including the static
        /// ScannerNotifier.ScannerStateChanged event.
        /// </summary>
        protected virtual void InitializeNotificators()
        {
            m_SPHNotificator = new SPHNotificator();
            SPHNotificator.m_sphNotificator = m_SPHNotificator;
            m_SPHNotificator.OnInstrumentConnected += sc_OnInstrumentConnected;
            m_SPHNotificator.OnScanFinished += m_scan_OnScanFinished;
            m_SPHNotificator.OnScanInterrupted += m_scan_OnScanInterrupted;
            m_SPHNotificator.OnScanStarted += m_scan_OnScanStarted;
            m_SPHNotificator.OnHWInit += m_scan_OnHWInit;
            
            m_SPHNotificator.OnHWInited += m_scan_OnHWInited;

            m_SPHNotificator.OnStateChanged += m_scan_OnStateChanged;
            m_SPHNotificator.OnPhotoSeriesDone += m_cameraStatusChanged;
            ScannerNotifier.ScannerStateChanged += m_scan_ScannerStateChanged;

        }

        public abstract bool InitHardware();

        /// <summary>
        /// Throws NullReferenceException if InitializeNotificators never ran. After scanner is
        /// cleared, the fan, config and log methods fall back to their no-scanner results.
        /// </summary>
        public virtual void Dispose()
        {
            m_SPHNotificator.OnInstrumentConnected -= sc_OnInstrumentConnected;
            m_SPHNotificator.OnScanFinished -= m_scan_OnScanFinished;
            m_SPHNotificator.OnScanInterrupted -= m_scan_OnScanInterrupted;
            m_SPHNotificator.OnScanStarted -= m_scan_OnScanStarted;
            m_SPHNotificator.OnHWInit -= m_scan_OnHWInit;
            m_SPHNotificator.OnHWInited -= m_scan_OnHWInited;

            m_SPHNotificator.OnStateChanged -= m_scan_OnStateChanged;
            m_SPHNotificator.OnPhotoSeriesDone -= m_cameraStatusChanged;

            scanner = null;
        }

        /// <summary>
        /// Ignored while no scanner object exists.
        /// </summary>
        public virtual void SetDetailedLog(bool detailedLog)
        {
            if (scanner != null)
                scanner.DetailedLog = detailedLog;
        }

        public bool SetZendenix(byte[] _bxml)
        {
            // The ZENDENIX data is stored even when no scanner is connected. The method then returns
            // false.
            m_bxml = _bxml;
            // The connection check comes before the lock, so the flags can change between this
            // test and InitHardware.
            if ((State & SPCState.Connected) == 0)
                return false;
            lock (this)
            {
                // HardwareInitInProgress makes sure only one init runs at a time; a call during an
                // init just stores the data and returns true.
                if (State.HasFlag(SPCState.HardwareInitInProgress) == false)
                {
                    // Clearing HardwareInitialized and HardwareError before raising
                    // HardwareInitInProgress means readers never see an old result together with a
                    // new init.
                    lock (mSpcStateLock) State &= ~SPCState.HardwareInitialized;
                    lock (mSpcStateLock) State &= ~SPCState.HardwareError;
                    lock (mSpcStateLock) State |= SPCState.HardwareInitInProgress;
                    bool inited = InitHardware();
                    // A false return clears the in-progress flag here. On true it is left set for
                    // the later init events to settle.
                    if (!inited)
                        lock (mSpcStateLock) State &= ~SPCState.HardwareInitInProgress;
                }

            }
            return true;
        }
    }
}

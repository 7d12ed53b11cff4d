/*
 * Mediates between a Windows Forms scanner control form (SPCFormManager) and an ISPCModel scanner
 * model. Most model calls run under _ModelLock, and the model's state flags are turned into dialog
 * updates. A polling entry point, UpdateViewState(FormLogs), first reconnects when needed and
 * reads state details. It then handles session changes and runs first-time parameter setup once
 * the hardware is initialized. After that it refreshes controls, the image, the scan name and the
 * parameters whenever their state or timestamps change. User actions (Scan, Preview, Stop, Park,
 * camera shots) push the GUI parameters to the model before commanding it, and most of them are
 * gated by ModelReady. Image data is fetched by a BmpDownloader on its own thread, guarded by
 * _BmpLock, and that download is stopped before each new scan or image.
 */
namespace SPCViews
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Windows.Forms;
    using JetBrains.Annotations;
    using melvania.lib.Interfaces;
    using norlania.lib.math.scan;
    using norlania.lib.log;
    using norlania.valsato.ispc;
    /// <summary>
    /// Holds the connection state shared by the polling path and the button handlers. currentState
    /// is the freshest state read from the model. savedState is the state the view was last updated
    /// for, and the readiness checks test savedState.
    /// </summary>
    public class ModelWrapper
    {
        /// <summary>
        /// The spc form manager
        /// </summary>
        [NotNull] public readonly SPCFormManager _spcFormManager;

        /// <summary>
        /// When non-null, CreateCalculator wraps this helper's calculator instead of asking the
        /// model for one. TryToConnect clears it before each connection attempt.
        /// </summary>
        public ICalculatorClientHelper calculatorHelper;

        /// <summary>
        /// Null means disconnected. It is set to null on power down, on an unreachable endpoint,
        /// and on some unrecognised GetState failures, and HasModel reads it under _ModelLock.
        /// </summary>
        private ISPCModel m_model;

        /// <summary>
        /// Proxy created by _Update and wrapped in ISPCMediaWrapper for logging. It is cleared when
        /// reconnecting and on power down.
        /// </summary>
        public ISPCMedia media;                                  //  Gets/Sets media

        /// <summary>
        /// Sent with every SetParams call so the model can tell which client wrote the parameters.
        /// </summary>
        public string ClientID;

        private ICaldeLio.IScannerCalculator calculator;

        /// <summary>
        /// GUI-side copy of parameters and preferences. It is also used as a lock object while
        /// parameters are copied into the GUI (InitializeClient and the poll's parameter re-read),
        /// so those two paths never interleave.
        /// </summary>
        [NotNull] public readonly GUIScanParameters m_scanData;         //  Scan Parameters set by GUI

        /// <summary>
        /// State the view was last refreshed for. The poll compares it with currentState to decide
        /// whether controls need updating, and ModelReady, ParkingPossible and ModelState read it,
        /// so they lag one poll behind the model.
        /// </summary>
        private SPCState savedState;

        /// <summary>
        /// Latest state from the model, set by the poll, GetState, TryToConnect and CallPowerDown.
        /// UpdateStatus renders it as the status text.
        /// </summary>
        private SPCState currentState;

        /// <summary>
        /// Recomputed by UpdateStatus from the Scanning or Processing flag. While it is true,
        /// UpdateControlsOnStateChange shows the busy dialog instead of the ready dialog.
        /// </summary>
        public bool m_scanStarted;

        private delegate void UpdateViewStateDel(FormLogs _FormLogs);

        /// <summary>
        /// Forces one full view refresh on the next poll even when the state is unchanged. User
        /// actions set it through UpdateViewState(true), and the poll clears it after refreshing
        /// the scan name, or when the controls report the scanner is off.
        /// </summary>
        private bool oneTimeUpadte = true;

        /// <summary>
        /// Session ID last reported by GetStateDetails. A different value fires SessionIDChanged
        /// and resets the cached image and parameter timestamps.
        /// </summary>
        private string SavedSessionID = "";            // used for version of Session ID Changed event

        /// <summary>
        /// Remaining scan start delay in seconds, filled by GetStateDetails. When it is greater
        /// than 0, UpdateStatus appends a countdown to the status text.
        /// </summary>
        private int m_scanDelay;                //  Scan Delay

        /// <summary>
        /// Filled by GetStateDetails and passed straight to SetStatus with the status text.
        /// </summary>
        private bool m_umount;

        /// <summary>
        /// Timestamp of the parameters this client last read or wrote. The poll re-reads the
        /// parameters whenever the model reports a different timestamp, and setting this to 0
        /// forces that re-read.
        /// </summary>
        public long savedParamsTicks;          //  Last updated TimeTag of params from Model

        /// <summary>
        /// Starts true and is replaced by the model's answer in the constructor and in
        /// TryToConnect.
        /// </summary>
        private bool m_IsEmbedded = true;


        #region lock Objects

        /// <summary>
        /// Guards the image download lifecycle: creating or terminating the BmpDownloader and
        /// resetting savedImageStartedTicks. The poll and TerminateDownload use TryEnter, so they
        /// skip their work rather than wait while another thread holds it.
        /// </summary>
        private object _BmpLock = new object();

        /// <summary>
        /// Serializes calls into the model and the read in HasModel. Monitor is reentrant, so a
        /// method holding it can still call HasModel or CreateCalculator on the same thread.
        /// </summary>
        private object _ModelLock = new object();

        #endregion



        /// <summary>
        /// Raised with the old and the new session ID, before SavedSessionID is overwritten.
        /// </summary>
        public event SessionIDChangedHandler SessionIDChanged;      // The SessionID Changed event

        /// <summary>
        /// Image timestamp of the bitmap currently being downloaded or shown. Setting it to 0 makes
        /// the next poll recreate the bitmap, which happens in ForceRefreshImage, on a session
        /// change and after a downloader error.
        /// </summary>
        private long savedImageStartedTicks;

        /// <summary>
        /// Taken from the model's parameters on each parameter re-read and passed back to
        /// ConvertPixelsToRegions when view rectangles are turned into scan regions.
        /// </summary>
        public string converterString;

        /// <summary>
        /// Message of the last unrecognised GetState failure. A repeat of the same message does not
        /// drop the model again, and a successful GetState resets it.
        /// </summary>
        private string m_LastExceptionMessage = "";

        /// <summary>
        /// Serializes TryToConnect with GetState, so a reconnect and a state query never overlap.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Last state returned by GetState. It is handed back unchanged during the first two
        /// failures before a failure is acted on.
        /// </summary>
        private SPCState m_lastState = SPCState.NoConnection;

        public readonly FormLogs m_FormLogs;

        /// <summary>
        /// Image width and height from GetImageSize, passed to the form when its bitmap is created.
        /// </summary>
        private int bmp_nx;

        private int bmp_ny;

        /// <summary>
        /// Battery info captured from GetStateDetails when a new session is detected.
        /// </summary>
        public BatteryInfo _savedBattery;

        /// <summary>
        /// The model passed in is stored first so HasModel can test it, then replaced by an
        /// SPCModelWrapperSync around it. With a null model the wrapper starts disconnected and
        /// IsEmbedded reports true.
        /// </summary>
        public ModelWrapper([NotNull] SPCFormManager spcFormManager, FormLogs formLogs, ISPCModel _model, bool _LocalServer)
        {
            _spcFormManager = spcFormManager;
            m_FormLogs = formLogs;
            Model = _model;
            if (HasModel)
            {
                Model = new SPCModelWrapperSync(_model, m_FormLogs); // With parallel Server (SecondaryServerThreads > 1)
                m_IsEmbedded = Model.IsEmbedded();
            }
            // GUIScanParameters receives this wrapper, so it is built only after Model is in
            // place.
            m_scanData = new GUIScanParameters(this);
            // Fixed for the wrapper's lifetime. When false, the poll's first-time setup creates a
            // calculator helper and a calculator.
            LocalServer = _LocalServer;
        }

        /// <summary>
        /// Counts GetState failures not yet acted on. Failures one and two return m_lastState. The
        /// third sees 2, resets the counter to 0 and classifies the exception.
        /// </summary>
        private int m_nErr;

        /// <summary>
        /// Zeroes the image timestamp under _BmpLock, blocking until any bitmap creation in
        /// progress has finished. The next poll then sees the model's image ticks differ and starts
        /// a new download.
        /// </summary>
        public void ForceRefreshImage()
        {
            bool lockTaken = false;
            Monitor.Enter(_BmpLock, ref lockTaken);
            savedImageStartedTicks = 0;
            if (lockTaken)
            {
                Monitor.Exit(_BmpLock);
            }
        }

        /// <summary>
        /// Reports embedded when there is no model at all; otherwise it returns the flag last read
        /// from the model.
        /// </summary>
        public bool IsEmbedded()
        {
            return !HasModel || m_IsEmbedded;
        }



        //*************************************************************

        private ISPCModel Model
        {
            get { return m_model; }
            set { m_model = value; }
        }

        /// <summary>
        /// Returns savedState, not currentState, so during a poll it still shows the state the view
        /// was last updated for.
        /// </summary>
        public SPCState ModelState
        {
            get
            {
                if (HasModel)
                    return savedState;
                return SPCState.NoConnection;
            }
        }

        /// <summary>
        /// Ready means Connected and HardwareInitialized are both set and none of Scanning,
        /// Aborting, ThreadActive, HardwareFatal or NoMediaError is set. For example,
        /// Connected|HardwareInitialized is ready, but adding Scanning makes it not ready.
        /// </summary>
        public bool ModelReady
        {
            get
            {
                if (Model == null)
                    return false;
                if (savedState == SPCState.NoConnection)
                    return false;
                if ((savedState & SPCState.Connected) != 0
                    && (savedState & SPCState.HardwareInitialized) != 0
                    && (savedState & SPCState.Scanning) == 0
                    && (savedState & SPCState.Aborting) == 0
                    && (savedState & SPCState.ThreadActive) == 0
                    && (savedState & SPCState.HardwareFatal) == 0
                    && !savedState.HasFlag(SPCState.NoMediaError)
                    )
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Same flag test as ModelReady except that Aborting and NoMediaError are ignored. It also
        /// needs the scan data to report a parking position.
        /// </summary>
        public bool ParkingPossible
        {
            get
            {
                if (!HasModel)
                    return false;
                if ((savedState & SPCState.Connected) != 0
                    && (savedState & SPCState.HardwareInitialized) != 0
                    && (savedState & SPCState.Scanning) == 0
                    && (savedState & SPCState.ThreadActive) == 0
                    && (savedState & SPCState.HardwareFatal) == 0
                    && m_scanData.ParkingPositionSpecified
                    )
                    return true;

                return false;
            }
        }

        public ICaldeLio.IScannerCalculator Calculator
        {
            get
            {
                return calculator;
            }
            set
            {
                calculator = value;
            }
        }



        /// <summary>
        /// False until the poll's first-time setup succeeds. A session change resets it so the
        /// parameters and preferences are loaded again from the new session.
        /// </summary>
        private bool ParametersInitialized;
        /// <summary>
        /// Called from GetScannerConstants while _ModelLock is already held, so it takes no lock of
        /// its own.
        /// </summary>
        private bool CameraAvailable()
        {
            return Model.CameraAvailable();
        }

        // Scanner Access Functions *****************************

        public bool GetFanStatus()
        {
            // Any exception is logged and reported as false (fan off), so the dialog code never
            // sees a model failure from here.
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_ModelLock, ref lockTaken);

                return Model.GetFanStatus();
            }
            catch (Exception _e)
            {
                m_FormLogs.LogError(string.Format("Exception in GetFanStatus {0}", _e.Message));
                return false;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_ModelLock);
            }

        }

        public void SetFanStatus(bool val)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_ModelLock, ref lockTaken);
                Model.SetFanStatus(val);

            }
            catch (Exception _e)
            {
                m_FormLogs.LogError(string.Format("Exception in SetFanStatus {0}", _e.Message));
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_ModelLock);
            }
            return;

        }

        /// <summary>
        /// All five values are read under one hold of _ModelLock, so no other call through this
        /// wrapper interleaves with them. It has no catch, so a failure reaches the caller after
        /// the lock is released.
        /// </summary>
        public ScannerConstants GetScannerConstants()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_ModelLock, ref lockTaken);
                return new ScannerConstants
                {
                    scannerID = Model.GetScannerID(),
                    ScannerConfigs = Model.GetScannerConfigs(),
                    DefaultScannerConfig = Model.GetScannerDefaultConfig(),
                    ParkingPositionSpecified = Model.ParkingPositionSpecified(),
                    CameraSupported = CameraAvailable()
                };
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_ModelLock);
            }
        }

        //*************************************************************
        // Update model and obtain polygons from view
        //*************************************************************

        public void UpdateModelPolygons()
        {
            // With no view rectangles the scan area is cleared. Otherwise each pixel rectangle
            // becomes an SPCRectangle and the model converts the set into scan regions using
            // converterString.
            System.Drawing.Rectangle[] rects = _spcFormManager.GetViewRectangles();
            if (rects == null || rects.Length == 0)
            {
                m_scanData.Area = null;
                return;
            }

            var list = Array.ConvertAll(rects, r => new SPCRectangle(r));
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_ModelLock, ref lockTaken);
                m_scanData.Area = Model.ConvertPixelsToRegions(list, converterString);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_ModelLock);
            }
        }

        //***************************************************************
        //  Wrapper for getting Scan File name and directory
        //*************************************************************
        public string GetScanName()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_ModelLock, ref lockTaken);
                return Model.GetScanFileName();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_ModelLock);
            }
        }

        public string GetScanDirectory()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_ModelLock, ref lockTaken);
                return Model.GetScanDirectory();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_ModelLock);
            }
        }

        public bool Unmount()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_ModelLock, ref lockTaken);
                return Model.Unmount();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_ModelLock);
            }
        }


        /// <summary>
        /// The name is stored locally before the model check, so the GUI copy changes even when
        /// disconnected. The finally requests a view refresh even if the model call throws, and the
        /// exception still reaches the caller.
        /// </summary>
        public void SetScanFileName(string fn)
        {
            m_scanData.ScanFileName = fn;
            if (!HasModel)
                return;
            try
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    Model.SetScanFileName(fn);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
            }
            finally
            {
                UpdateViewState(true);
            }
        }

        /// <summary>
        /// Unlike SetScanFileName, the refresh is requested only when the model call returned
        /// without an exception.
        /// </summary>
        public void SetScanDirectory(string _path)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_ModelLock, ref lockTaken);
                Model.SetScanDirectory(_path);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_ModelLock);
            }
            UpdateViewState(true);
        }

        /// <summary>
        /// Sends a file in blocks tagged by the third Transfer argument: 0 for the file name, 1 for
        /// a data block, 2 for the final block and 3 for the RIPEMD160 hash. A false from the model
        /// or any exception ends the transfer with false.
        /// </summary>
        public bool Transfer(string fn)
        {
            bool ok = true;
            BinaryReader br = null;

            try
            {
                // Send dest file name
                int BufSize = 8190;
                var rb = new byte[BufSize];
                string destName = Path.GetFileName(fn);
                // Each character is cast to a byte, keeping only its low 8 bits. A name longer
                // than the 8190-byte buffer throws, and the catch turns that into false.
                for (var i = 0; i < destName.Length; ++i)
                    rb[i] = (byte)destName[i];

                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    ok = Model.Transfer(rb, destName.Length, 0);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
                if (!ok)
                    return ok;

                // The file is read twice, once to hash it and once to send it. FileShare.ReadWrite
                // lets it be opened while another process is still writing it.
                var fs = System.IO.File.Open(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                var hash = RIPEMD160.Create();
                var bytes = hash.ComputeHash(fs);
                fs.Close();

                fs = System.IO.File.Open(fn, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                long fi = fs.Length;
                long prevPos = 0;
                br = new BinaryReader(fs);
                var lastBuffer = false;
                // Worked example for a 20000-byte file: 8190 bytes are sent with tag 1, another
                // 8190 with tag 1, then 3620 with tag 2. An empty file sends one zero-length block
                // tagged 2, because 0 already equals the length.
                do
                {
                    int n = br.Read(rb, 0, BufSize);
                    prevPos += n;
                    lastBuffer = (prevPos == fi);

                    lockTaken = false;
                    try
                    {
                        Monitor.Enter(_ModelLock, ref lockTaken);
                        ok = Model.Transfer(rb, n, lastBuffer ? 2 : 1);
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(_ModelLock);
                    }

                    if (!ok)
                        break;
                } while (!lastBuffer);

                // The hash goes out only after every block was accepted, so the receiver can check
                // the whole file.
                if (ok)
                {
                    lockTaken = false;
                    try
                    {
                        Monitor.Enter(_ModelLock, ref lockTaken);
                        ok = Model.Transfer(bytes, bytes.Length, 3);
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(_ModelLock);
                    }
                }
            }
            catch (Exception e)
            {
                m_FormLogs.LogError(string.Format("Exception in Transfer {0}", e.Message));
                ok = false;
            }

            // Closing the reader also closes the second file stream. This runs both after success
            // and after a caught exception.
            if (br != null)
                br.Close();
            return ok;
        }

        public string TransferedFileName()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_ModelLock, ref lockTaken);
                return Model.TransferedFileName();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_ModelLock);
            }
        }

        /// <summary>
        /// Any failure from the model is swallowed, and a view refresh is requested in every case.
        /// </summary>
        public void RegisterZendenixFile(string zendenixPath)
        {
            try
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    Model.RegisterZendenixFile(zendenixPath);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
            }
            catch { }
            UpdateViewState(true);
        }
        /// <summary>
        ///  Write GUIapplication parameters to GUIScanParameters class for sharing between dialogs
        /// </summary>
        public void SyncDownParams()
        {
            // Copies the GUI preferences into savedPrms only; nothing is sent to the model here.
            UpdatePreferences();
        }

        /// <summary>
        /// Send modified parameters back to the model.
        /// </summary>
        public void PushParametersToModel()
        {
            // The preferences are serialized before sending, so the model receives the GUI values
            // as they stand now.
            m_scanData.savedPrms.XmlPrefs = m_scanData.GetPreferences();
            SendParamsToModel();
        }

        /// <summary>
        /// The model hands back the new modification timestamp. It is stored in savedParamsTicks
        /// and in savedPrms, so the next poll does not mistake this client's own write for a remote
        /// change and re-read the parameters.
        /// </summary>
        private void SendParamsToModel()
        {
            // The Model decides whether to save the preferences in the registry only when the Client is closed or at CallPowerDown().
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_ModelLock, ref lockTaken);
                Model.SetParams(m_scanData.savedPrms, ClientID, out savedParamsTicks);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_ModelLock);
            }
            m_scanData.savedPrms.TimeStampLastModified = savedParamsTicks;
        }
        public bool noScannerConnected()
        {
            return currentState == SPCState.NoScannerConnected;
        }
        public bool noConnection()
        {
            return (currentState == SPCState.NoConnection);
        }
        /// <summary>
        /// True when a bit of mask is set now but was clear in the given earlier state. For
        /// example, saved Connected and current Connected|Scanning with mask Scanning gives true.
        /// </summary>
        public bool stateActivated(SPCState _savedState, SPCState mask)
        {
            return ((currentState & mask) != 0 && (_savedState & mask) == 0);
        }
        /// <summary>
        /// The reverse of stateActivated: a mask bit was set in the given earlier state and is
        /// clear now.
        /// </summary>
        public bool stateDeactivated(SPCState _savedState, SPCState mask)
        {
            return ((currentState & mask) == 0 && (_savedState & mask) != 0);
        }

        /// <summary>
        /// Only sets the forced-refresh flag; the refresh itself happens on the next poll.
        /// </summary>
        public void UpdateViewState(bool b)
        {
            oneTimeUpadte = b;
        }
        //*****************************************************************
        //  Preferences Updating
        //*****************************************************************

        public void SavePreferences(byte[] bytes, string fn)
        {
            // The preferences are sent with the parameters first, and only then is the model asked
            // to save them.
            PushPreferencesToModel(bytes);
            // The Model decides whether to save the preferences in the registry only when the Client is closed or at CallPowerDown().
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_ModelLock, ref lockTaken);
                Model.SaveCurrentPreferences();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_ModelLock);
            }
        }

        public void PushPreferencesToModel(byte[] bytes)
        {
            m_scanData.savedPrms.XmlPrefs = bytes;
            SendParamsToModel();
        }

        /// <summary>
        /// Local only: replaces the stored preference bytes without contacting the model.
        /// </summary>
        public void UpdatePreferences(byte[] bytes)
        {
            m_scanData.savedPrms.XmlPrefs = bytes;
        }

        public void UpdatePreferences()
        {
            UpdatePreferences(m_scanData.GetPreferences());
        }

        public void SavePreferences()
        {
            //if no model, there are no Parameters
            if (HasModel)
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    Model.SaveCurrentPreferences();
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
            }
        }
        /// <summary>
        /// Runs on the form's thread when reached from TryToConnect. Without a connected URL it
        /// does nothing. Without a model it shows the disconnected dialog and either the
        /// version-mismatch or the normal status. With a model it creates the media proxy.
        /// </summary>
        void _Update()
        {
            if (string.IsNullOrEmpty(ClientHelper.Connected_Url))
                return;
            if (!HasModel)
            {
                currentState = SPCState.NoConnection;
                savedState = currentState;
                _spcFormManager._UpdateDialogWhenNotConnected();
                if (ClientHelper.VersionMismatch)
                    UpdateStatusVersionMismatch();
                else
                    UpdateStatus();
            }
            else
            {
                media = ClientHelper.CreateMediaProxy();
                if (media != null)
                {
                    media = new ISPCMediaWrapper(media, m_FormLogs);
                }
            }
        }

        /// <summary>
        /// Reads m_model under _ModelLock, so a reader waits for any model call or model swap in
        /// progress.
        /// </summary>
        public bool HasModel
        {
            get
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    return !(m_model == null);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
            }
        }
        /// <summary>
        /// Runs under _lock, and only while there is no model. The calculator, media and calculator
        /// helper from any earlier connection are cleared before connecting.
        /// </summary>
        public void TryToConnect(FormLogs _FormLogs)
        {

            bool incitical = false;
            try
            {
                Monitor.Enter(_lock, ref incitical);
                if (!HasModel)
                {
                    m_scanData.SetCalculator(null);
                    Calculator = null;
                    media = null;
                    SPCFormManager.Inst.ModelWrapper.calculatorHelper = null;
                    ISPCModel modl = ClientHelper.ConnectModel(SPCFormManager.Inst.m_LocalLog);
                    if (modl != null)
                    {
                        bool lockTaken = false;
                        try
                        {
                            Monitor.Enter(_ModelLock, ref lockTaken);
                            // Model is swapped under both _ModelLock and lock(this), so the
                            // methods near the end that lock only this never see it change partway
                            // through a call.
                            lock (this)
                            {
                                Model = modl;
                            }
                            m_IsEmbedded = Model.IsEmbedded();
                            currentState = Model.GetState();
                        }
                        finally
                        {
                            if (lockTaken)
                                Monitor.Exit(_ModelLock);
                        }

                    }

                    // The dialog updates in _Update must run on the form's thread, so they are
                    // marshaled there when called from another thread.
                    if (InvokeRequired)
                        InFormfThread(_Update);
                    else
                        _Update();
                }
            }
            catch (Exception e)
            {

                // Any exception during connection leaves the wrapper marked NoConnection, with the
                // disconnected dialog and status shown.
                SPCFormManager.Inst.m_LocalLog.WriteLine("Exception {0}", e);
                currentState = SPCState.NoConnection;
                savedState = currentState;
                _spcFormManager._UpdateDialogWhenNotConnected();
                UpdateStatus();
                return;
            }
            finally
            {
                if (incitical)
                    Monitor.Exit(_lock);
            }

        }

        public void UpdateViewState(FormLogs _FormLogs)
        {
            _UpdateViewState(_FormLogs);
        }

        /// <summary>
        /// One poll step. Each early return leaves the rest of the work to the next poll. The
        /// locals are the out values of GetStateDetails.
        /// </summary>
        private void _UpdateViewState(FormLogs _FormLogs)
        {
            string str = "";
            long _savedLogPos = _spcFormManager.savedLogPos;
            int _nLines = 0;
            long paramTicks = 0; //  Model Status
            long lastScanLineTicks = 0;//  Transfer Status
            long bmpTicks = 0;

            long progress = 0;

            string fn = "";
            string sessionID = "";
            BatteryInfo _battery;

            // A version mismatch blocks every other update until it is cleared.
            if (ClientHelper.VersionMismatch)
            {
                UpdateStatusVersionMismatch();
                return;
            }
            if (!HasModel)
            {
                currentState = SPCState.NoConnection;
                savedState = currentState;
                _spcFormManager._UpdateDialogWhenNotConnected();
                UpdateStatus();
                return;
            }

            //  Get State
            try
            {
                // Passing the previous state lets GetState reconnect first when the last poll
                // ended as NoConnection.
                currentState = GetState(currentState);

                if (currentState == SPCState.NoConnection)
                {
                    savedState = currentState;
                    _spcFormManager._UpdateDialogWhenNotConnected();
                    UpdateStatus();
                    return;
                }
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    // A single model call returns the state together with the log text from the
                    // last log position, the parameter, scan-line and image timestamps, progress,
                    // file name, session ID, battery, scan delay and unmount flag.
                    currentState = Model.GetStateDetails(_spcFormManager.savedLogPos, out _savedLogPos, out str, out _nLines, out paramTicks, out lastScanLineTicks, out progress,
                                                    out bmpTicks, out fn, SavedSessionID, out sessionID, out _battery, out m_scanDelay, out m_umount);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
                // A new session resets the image and parameter timestamps to 0 and clears
                // ParametersInitialized, so later polls reload the image, parameters and
                // preferences from the new session.
                if (!sessionID.Equals(SavedSessionID))
                {
                    m_FormLogs.logInf.WriteLine("SessionID changed from {0} to {1}", SavedSessionID, sessionID);
                    if (SessionIDChanged != null)
                        SessionIDChanged.Invoke(SavedSessionID, sessionID);
                    SavedSessionID = sessionID;
                    savedImageStartedTicks = 0;
                    savedParamsTicks = 0;

                    ParametersInitialized = false;
                    _savedBattery = _battery;

                }
            }
            catch (Exception ex)
            {
                if (ex is System.TimeoutException)
                {
                    m_FormLogs.logInf.WriteLine("TimeoutException in GetParams {0}", ex.Message);
                    currentState = SPCState.ConnectionDelay;
                }
                if (ex is System.ServiceModel.EndpointNotFoundException)
                {
                    m_FormLogs.logInf.WriteLine("EndpointNotFoundException in GetParams {0}", ex.Message);
                    currentState = SPCState.NoConnection;
                    Model = null;
                }
                if (ex is System.ServiceModel.ServerTooBusyException)
                {
                    m_FormLogs.logInf.WriteLine("EndpointNotFoundException in GetParams {0}", ex.Message);
                    currentState = SPCState.ConnectionDelay;
                }
                _spcFormManager._UpdateDialogWhenNotConnected();
                UpdateStatus();
                return;
            }

            // ModelReady tests savedState, so this uses the readiness seen by the previous poll.
            // It recomputes the scan areas from the view before filling the ready dialog.
            if (ModelReady)
            {
                UpdateModelPolygons();
                bool _fan = GetFanStatus();
                _spcFormManager._UpdateDialogWhenReady(currentState, m_scanData.HasAreas, ParkingPossible, GetCameraStatus(), _battery, _fan);
            }
            // The GUI is cleaned up and the model dropped. The calling thread then sleeps for two
            // seconds before returning.
            if (currentState == SPCState.PowerDownInProgress)
            {
                _spcFormManager.PowerDown(false);   // Clean up the GUI
                Model = null;
                _spcFormManager._UpdateDialogWhenNotConnected();
                UpdateStatus();

                Thread.Sleep(2000);  // give time to the client to die.
                return;
            }
            UpdateStatus();
            _spcFormManager.UpdateLog(_savedLogPos, str, _nLines);
            // The Zendenix button is enabled only while connected and media is present.
            if (currentState.HasFlag(SPCState.Connected))
                _spcFormManager.UpdateZendenixButton(!currentState.HasFlag(SPCState.NoMediaError));

            // During hardware initialization a state change still updates the controls, which
            // shows the busy dialog, before the gate below stops the poll.
            if ((currentState & SPCState.HardwareInitInProgress) != 0 && savedState != currentState)
            {
                savedState = currentState;
                UpdateControlsOnStateChange(_battery);
            }
            // Nothing below runs until the hardware reports it is initialized.
            if ((currentState & SPCState.HardwareInitialized) == 0)
                return;








            //  Initialize Client : read params from model, set GUI, push params and prefs back


            if (!ParametersInitialized)
            {
                // First-time setup. With a remote server a calculator helper and a calculator are
                // created first; CreateCalculator re-enters _ModelLock, which Monitor allows on
                // the same thread.
                try
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(_ModelLock, ref lockTaken);
                        if (!LocalServer)
                        {
                            SPCFormManager.Inst.ModelWrapper.calculatorHelper = ClientHelper.CreateCalculatorHelper();
                            ICaldeLio.IScannerCalculator _calc = SPCFormManager.Inst.ModelWrapper.CreateCalculator();
                            m_scanData.SetCalculator(_calc);
                        }
                        m_scanData.savedPrms = Model.GetParams();
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(_ModelLock);
                    }
                }
                catch (Exception ex)
                {
                    m_FormLogs.logInf.WriteLine("Exception in GetParams {0}", ex.Message);
                    // ParametersInitialized stays false, so the next poll retries the whole setup.
                    return;
                }
                // If no client has initialized the model's parameters yet, the preferences come
                // from the model and the GUI is filled from them. The result is then pushed back
                // so the model stores the initialized flag and a new timestamp. Otherwise the
                // model's timestamp is adopted as is.
                if (!m_scanData.savedPrms.ParametersInitialized)
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(_ModelLock, ref lockTaken);
                        m_scanData.savedPrms.XmlPrefs = Model.GetPreferences();
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(_ModelLock);
                    }
                    m_scanData.savedPrms.ParametersInitialized = true;
                    InitializeClient(m_scanData.savedPrms);
                    PushParametersToModel();
                }
                else
                {
                    savedParamsTicks = m_scanData.savedPrms.TimeStampLastModified;
                    InitializeClient(m_scanData.savedPrms);
                }
                ParametersInitialized = true;
                // The rest of the refresh waits for the next poll, which then sees the parameters
                // already loaded.
                return;
            }

            // When UpdateControlsOnStateChange reports the scanner is not connected or not
            // initialized, the forced flag is cleared and image and parameter updates are skipped.
            bool updateView = (savedState != currentState || oneTimeUpadte);
            if (updateView) //  update View
            {
                savedState = currentState;

                if (!UpdateControlsOnStateChange(_battery))
                {
                    oneTimeUpadte = false;
                    return;
                }
            }





            //  Update image

            //  Display Image     

            bool taken = false;
            // A downloader error zeroes the timestamp so the comparison below starts a new
            // download.
            if (bmpDownloader != null && bmpDownloader.HasError)
            {
                savedImageStartedTicks = 0;
            }
            // A new image is started when the model's image timestamp changes. TryEnter keeps the
            // poll from blocking; if the lock is busy, the timestamp stays unchanged and a later
            // poll retries. CreateBMP's TerminateDownload re-enters _BmpLock on this thread.
            if (bmpTicks != savedImageStartedTicks)
            {
                bool lockTaken = false;

                lockTaken = Monitor.TryEnter(_BmpLock);

                try
                {
                    if (lockTaken)
                    {
                        var result = CreateBMP();

                        if (result)
                        {
                            savedImageStartedTicks = bmpTicks;
                            // Marks that a new image was started; this also forces a parameter
                            // re-read further down.
                            taken = true;
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_BmpLock);
                }
            }
            //  Display Azim position
            _spcFormManager.SetAzimuthPositionText(GetPanPosition().ToString());




            //  Display Scan name

            string xx = null;

            // Stops here if the model is gone since the checks above.
            if (!HasModel)
            {
                return;
            }
            try
            {
                // The scan name is read only while media is present, and only on a state change or
                // a forced refresh.
                if ((currentState & SPCState.NoMediaError) == 0)
                {
                    if (savedState != currentState || oneTimeUpadte)
                    {
                        xx = GetScanName();
                    }
                }

                if (oneTimeUpadte)
                {
                    oneTimeUpadte = false;
                }
            }
            catch (Exception ex)
            {
                _FormLogs.logInf.WriteLine("Exception in UpdateViewState"+ex.ToString());
            }
            // Only a name that differs from the GUI copy is propagated into savedPrms and the
            // form.
            if (xx != null && !string.Equals(m_scanData.ScanFileName, xx))
            {
                m_scanData.savedPrms.ScanFileName = xx;
                _spcFormManager.SyncUpScanFileName(xx);
            }

            // Parameters are re-read when the model's timestamp differs from the one this client
            // holds or a new image was started.
            updateView = (paramTicks != savedParamsTicks) || taken; //   Update parameters
            if (updateView)
            {
                //  Read Params from Model

                lock ((m_scanData))
                {
                    try
                    {
                        bool lockTaken = false;
                        TorsaraParams _params;
                        try
                        {
                            Monitor.Enter(_ModelLock, ref lockTaken);
                            _params = Model.GetParams();
                        }
                        finally
                        {
                            if (lockTaken)
                                Monitor.Exit(_ModelLock);
                        }


                        converterString = _params.ConverterString;
                        m_scanData.savedPrms = _params;
                        savedParamsTicks = _params.TimeStampLastModified;

                        m_scanData.doSyncDown = false;
                        m_scanData.SyncUpFromParamsAndPrefs(_params);
                        _spcFormManager.SyncUpParams();
                    
                    }
                    catch (Exception ex)
                    {
                        // On a timeout, savedState is set from a fresh query, which reconnects
                        // first because NoConnection is passed. Any other failure just ends the
                        // poll.
                        if (ex is TimeoutException)
                        {
                            savedState = GetState(SPCState.NoConnection);
                        }
                        return;
                    }
                    finally
                    {
                        m_scanData.doSyncDown = true;
                    }
                }
                // A fresh query of the model's state, taken after the parameters were synced.
                bool noMedia = GetState().HasFlag(SPCState.NoMediaError);
                if (noMedia) m_FormLogs.LogInfo(" NoMedia inSyncUp");
                if (!HasModel) { return; }
                // The scan name is read only when there is media.
                if (!noMedia)  //  Avoid Exception in GetScanName is there is no media 
                    m_scanData.ScanFileName = GetScanName();
            }
        }

        /// <summary>
        /// Performs the same load-or-initialize steps as the poll's first-time setup, but creates
        /// no calculator. Returns false when the parameters cannot be read.
        /// </summary>
        private bool InitializeParameters()
        {
            try
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    m_scanData.savedPrms = Model.GetParams();
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
            }
            catch (Exception ex)
            {
                m_FormLogs.logInf.WriteLine("Exception in GetParams {0}", ex.Message);
                return false;
            }
            if (!m_scanData.savedPrms.ParametersInitialized)
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    m_scanData.savedPrms.XmlPrefs = Model.GetPreferences();
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
                m_scanData.savedPrms.ParametersInitialized = true;
                InitializeClient(m_scanData.savedPrms);
                PushParametersToModel();
            }
            else
            {
                savedParamsTicks = m_scanData.savedPrms.TimeStampLastModified;
                InitializeClient(m_scanData.savedPrms);
            }
            return true;
        }

        //*****************************************************************
        /// <summary>
        /// Getting current Pan Position in azimuth
        /// </summary>
        /// <returns>double : Azimuth in radians</returns>
        private double GetPanPosition()
        {
            // Returns 0 when there is no model or the call throws; only timeouts are logged.
            try
            {
                if (HasModel)
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(_ModelLock, ref lockTaken);
                        return Model.GetPanPosition();
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(_ModelLock);
                    }
                }
            }
            catch (Exception eee)
            {
                if (eee is TimeoutException)
                {
                    m_FormLogs.logInf.WriteLine("TimeoutException in GetPanPosition {0}", eee.Message);

                }
            }
            return 0;
        }

        //  Model Access Functions *********************************

        SPCState GetState(SPCState _oldState)
        {

            // When the previous state was NoConnection, a new model is requested first; a null
            // result reports NoConnection without querying anything.
            if (_oldState == SPCState.NoConnection)
            {
                Model = ClientHelper.ConnectModel(m_FormLogs.logInf);
                if (Model == null)
                    return SPCState.NoConnection;


            }

            return GetState();
        }
        /// <summary>
        /// Under _lock, it asks the model for its state and remembers it. Each success also clears
        /// the last failure message.
        /// </summary>
        SPCState GetState()
        {
            bool incitical = false;
            try
            {
                Monitor.Enter(_lock, ref incitical);
                try
                {
                    if (Model == null)
                        return SPCState.NoConnection;
                    m_lastState = Model.GetState();
                    m_LastExceptionMessage = "";
                    return m_lastState;
                }
                catch (Exception ee)
                {
                    // Worked example: the first and second failures raise m_nErr to 1 and 2 and
                    // return the last good state. The third failure resets m_nErr to 0 and
                    // classifies the exception.
                    if (m_nErr < 2)
                    {
                        m_nErr++;
                        return m_lastState;
                    }
                    m_nErr = 0;
                    // A busy server and a timeout become ConnectionDelay and keep the model. An
                    // unreachable endpoint drops the model and reports NoConnection.
                    if (ee is System.ServiceModel.ServerTooBusyException)
                    {
                        m_FormLogs.logInf.WriteLine("ServerTooBusyException in GetState {0}", ee.Message);
                        currentState = SPCState.ConnectionDelay;
                    }

                    else if (ee is System.ServiceModel.EndpointNotFoundException)
                    {
                        Model = null;
                        currentState = SPCState.NoConnection;
                    }
                    else if (ee is TimeoutException)
                    {
                        m_FormLogs.logInf.WriteLine("TimeoutException in GetParams {0}", ee.Message);
                        currentState = SPCState.ConnectionDelay;
                    }
                    else if (!m_LastExceptionMessage.Equals(ee.Message))
                    {

                        //  if the model is dead, Get state returns no connection
                        m_FormLogs.logInf.WriteLine("Failed accessing model {0}", ee.Message);
                        m_LastExceptionMessage = ee.Message;
                        Model = null;
                        currentState = SPCState.NoConnection;
                    }
                    m_lastState = currentState;
                    return currentState;

                }
            }
            finally
            {
                if (incitical)
                    Monitor.Exit(_lock);
            }
        }
       
                       
        /// <summary>
        /// Stops any running download, then asks the model for the image size, the transfer start
        /// position and the byte size. On success the form bitmap is created and a named downloader
        /// thread is started. Returns false on failure, so the poll keeps the old timestamp and
        /// retries.
        /// </summary>
        private bool CreateBMP()
        {
            TerminateDownload();    // end download if any
            bool ok = false;
            int _transfPtr;
            int _bmp_size;
            try
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    ok = Model.GetImageSize(out bmp_nx, out bmp_ny, out _transfPtr, out _bmp_size);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
            }
            catch
            {
                bmpDownloader = null;
                return false;
            }

            if (ok)
            {
                _spcFormManager._CreateBmp(bmp_nx, bmp_ny);
                bmpDownloader = new BmpDownloader(_transfPtr, _bmp_size, bmp_ny, this);
                // Clears the termination event before the thread starts, so the new downloader
                // begins unsignalled.
                bmpDownloader.m_TerminateDownLoad.Reset();
                downloaderThread = new Thread(bmpDownloader.UpdateImagePtr);
                downloaderThread.Name = "ImageDownloaderThread";
                downloaderThread.Start();
            }
            else
            {
                bmpDownloader = null;
            }
            return ok;
        }

        private BmpDownloader bmpDownloader;
        Thread downloaderThread;

        /// <summary>
        /// Signals the downloader to stop, waits up to 3000 ms for its thread, and aborts the
        /// thread if it has not finished. If another thread holds _BmpLock, the download is left
        /// alone.
        /// </summary>
        private void TerminateDownload()
        {
            bool lockTaken = false;
            
            lockTaken = Monitor.TryEnter(_BmpLock);

            try
            {
                if (lockTaken)
                {
                    if (bmpDownloader != null)
                    {
                        bmpDownloader.m_TerminateDownLoad.Set();
                        if ((downloaderThread != null) && (!downloaderThread.Join(3000)))
                        {
                            downloaderThread.Abort();
                        }
                        bmpDownloader = null;
                    }
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_BmpLock);
            }
        }
        /// <summary>
        /// Under the m_scanData lock, doSyncDown is held false while the scanner details, the
        /// preferences, the controls and the camera controls are filled. Its earlier value is
        /// restored afterwards, even if a step throws. Always returns true.
        /// </summary>
        public bool InitializeClient(TorsaraParams _newParams)
        {
            lock (m_scanData)
            {
                var fl = m_scanData.doSyncDown;
                try
                {
                    m_scanData.doSyncDown = false;
                    m_scanData.FillScannerNonVolatileDetails();
                    m_scanData.SyncUpFromPreferences(_newParams);

                    _spcFormManager._InitializeControls(m_scanData);

                    _spcFormManager.InitCameraControls(GetCameraStatus(), m_scanData.m_CameraParams);
                    _spcFormManager.SyncUpParams();
                }
                finally
                {
                    m_scanData.doSyncDown = fl;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns false only when the scanner is not both connected and initialized. While
        /// initializing or scanning it shows the busy dialog. Otherwise it shows the ready dialog
        /// when ModelReady holds. Exceptions are swallowed and reported as true.
        /// </summary>
        public bool UpdateControlsOnStateChange(BatteryInfo bi)
        {
            try //  Update Controls
            {
                if (currentState.HasFlag(SPCState.HardwareInitInProgress))
                {

                    _spcFormManager._UpdateDialogWhenBusy();
                }

                if (!currentState.HasFlag(SPCState.Connected)
                    || !currentState.HasFlag(SPCState.HardwareInitialized))
                {
                    _spcFormManager._SetScannerStatusOff();

                    return false;
                }
                else if (m_scanStarted)
                {
                    _spcFormManager._UpdateDialogWhenBusy();
                    return true;
                }


                bool _fan = GetFanStatus();
                if (ModelReady)
                {
                    _spcFormManager._UpdateDialogWhenReady(currentState, m_scanData.HasAreas, ParkingPossible, GetCameraStatus(), bi, _fan);
                }
            }
            catch { }

            return true;
        }
        /// <summary>
        /// Runs the delegate synchronously on the form's thread, and does nothing once the form is
        /// disposed.
        /// </summary>
        private void InFormfThread(MethodInvoker fun)
        {
            if (_spcFormManager.IsDisposed) return;
            _spcFormManager.Invoke(new MethodInvoker(fun));
        }
        private bool InvokeRequired { get { return _spcFormManager.InvokeRequired; } }
        /// <summary>
        /// Re-invokes itself on the form's thread when needed. The status text is the state without
        /// the CameraActive flag, and it also sets m_scanStarted. With m_scanDelay 12 it appends ",
        /// Scan started with delay, remaining time 12 seconds".
        /// </summary>
        private void UpdateStatus()
        {
            if (InvokeRequired)
            {
                InFormfThread(UpdateStatus);
                return;
            }

            string _state = ((currentState & ~(SPCState.CameraActive)).ToString());
            m_scanStarted = ((currentState & SPCState.Scanning) != 0) || ((currentState & SPCState.Processing) != 0);

            bool flash = NeedErrorBlink(currentState);
            if (m_scanDelay > 0)
            {
                _state += string.Format(", Scan started with delay, remaining time {0} seconds", m_scanDelay);
            }
            _spcFormManager.SetStatus(_state, m_umount);
            _spcFormManager.SetStatusBlink(flash);

        }


        private void UpdateStatusVersionMismatch()
        {
            if (InvokeRequired)
            {
                InFormfThread(UpdateStatusVersionMismatch);
                return;
            }
            _spcFormManager.SetStatus("Interface Version Mismatch", false);
            _spcFormManager.SetStatusBlink(true);

        }


        /// <summary>
        /// Blinks for any hardware, media, space, write-protect, camera-failure or low-battery
        /// flag. It also blinks for CameraOff when a camera series is required before the scan and
        /// camera errors are not ignored.
        /// </summary>
        private bool NeedErrorBlink(SPCState _state)
        {

            return (_state & (SPCState.HardwareError | SPCState.HardwareFatal
                 | SPCState.NoMediaError | SPCState.NoZENDENIXFileError
                 | SPCState.NotSufficientSpace | SPCState.MediaIsWriteProtected
                 | SPCState.CameraFailed| SPCState.BatteryLow)) != 0
                 || (_state.HasFlag(SPCState.CameraOff)   // camera on but media does not allow 
                 && m_scanData.savedPrms != null 
                 && m_scanData.savedPrms.CameraOptions != null
                 && m_scanData.savedPrms.CameraOptions.MakeSeriesBeforeScan
                 && !m_scanData.savedPrms.SecondaryOptions.IgnoreCameraError);
        }
        public readonly bool LocalServer;
        /// <summary>
        /// The model is first told to create its calculator. Whether embedded or not, a non-null
        /// calculator helper supplies the calculator, wrapped for logging; otherwise the model's
        /// calculator is used. The result is also stored in Calculator.
        /// </summary>
        public ICaldeLio.IScannerCalculator CreateCalculator()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_ModelLock, ref lockTaken);
                Model.CreateCalculator();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_ModelLock);
            }
            if (IsEmbedded())
            {
                if (calculatorHelper != null)
                {
                    Calculator = new IScannerCalculatorWrapper(calculatorHelper.CreateCalculator(), m_FormLogs);
                }
                else
                {
                    lockTaken = false;
                    try
                    {
                        Monitor.Enter(_ModelLock, ref lockTaken);
                        Calculator = Model.GetCalculator();
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(_ModelLock);
                    }
                }
            }
            else
            {
                if (calculatorHelper != null)
                {
                    Calculator = new IScannerCalculatorWrapper(calculatorHelper.CreateCalculator(), m_FormLogs);
                }
                else
                {
                    lockTaken = false;
                    try
                    {
                        Monitor.Enter(_ModelLock, ref lockTaken);
                        Calculator = Model.GetCalculator();
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(_ModelLock);
                    }
                }

            }
            return Calculator;
        }
        /// <summary>
        /// Copies the configuration name into the current mode, clones it with colour pictures
        /// allowed, and stores the clone and the camera options in savedPrms. It then syncs the
        /// preferences, pushes everything and asks the model to save. Exceptions are logged, and
        /// the clone is returned, or null if cloning failed.
        /// </summary>
        public ScanModeParams SavePreferences2Server()
        {
            ScanModeParams modeCurr = null;
            try
            {
                m_scanData.CurrentModeSettings.ConfigurationName = m_scanData.Configuration;
                modeCurr = m_scanData.CurrentModeSettings.Clone();
                modeCurr.AllowToTakeColor = true;              // take color pictures from normal warming 
                m_scanData.savedPrms.ScanParams = modeCurr;

                m_scanData.savedPrms.CameraOptions = m_scanData.m_CameraParams;

                UpdatePreferences();
                PushParametersToModel();
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    Model.SaveCurrentPreferences();
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
            }
            catch (Exception e)
            {
                m_FormLogs.LogInfo("Exception in SavePreferences2Server" + e.ToString());
            }
            return modeCurr;
        }

        public void Scan()  //   Scan control button pressed
        {
            // The download stops and the parameters are saved before the readiness check, so they
            // are sent even when the scan cannot start.
            TerminateDownload();    // end download if any
            ScanModeParams modeCurr = SavePreferences2Server();
            if (ModelReady)
            {
                m_scanData.Area = null;
                _spcFormManager._UpdateDialogWhenBusy();

                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    Model.Scan(modeCurr);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
            }
            else
            {
                m_FormLogs.LogInfo(" Can not Start Scan - Scanner not Ready");
            }
        }

        public void SetTiltMode(int v)
        {
            if (ModelReady)
            {
                Model.SetTiltMode(v);
            }
            else
            {
                m_FormLogs.LogInfo("SetTiltMode - Scanner not Ready");
            }
        }

        /// <summary>
        /// Sends the GUI preferences to the model. It refuses to scan without a selected area, and
        /// scans only the view rectangles, converted into the clone's scan regions. The scan data's
        /// area is cleared after the scan command.
        /// </summary>
        public void ScanFromPreview()
        {
            TerminateDownload();    // end download if any
            SyncDownParams();
            if (ModelReady)
            {
                UpdateModelPolygons();
                if (!m_scanData.HasAreas)
                {
                    MessageBox.Show(_spcFormManager, "Scan area not selected");
                    return;
                }

                _spcFormManager._UpdateDialogWhenBusy();
                m_scanData.CurrentModeSettings.ConfigurationName = m_scanData.Configuration;

                ScanModeParams modeCurr = m_scanData.CurrentModeSettings.Clone();
                m_scanData.savedPrms.CameraOptions = m_scanData.m_CameraParams;
                modeCurr.AllowToTakeColor = true;              // take color pictures from normal warming 
                Rectangle[] ra = _spcFormManager.GetViewRectangles();
                SPCRectangle[] list = Array.ConvertAll(ra, r => new SPCRectangle(r));
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    modeCurr.ScanRegions = Model.ConvertPixelsToRegions(list, converterString);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
                PushParametersToModel();
                lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    Model.Scan(modeCurr);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
                m_scanData.Area = null;
                return;
            }
            else
            {
                m_FormLogs.LogInfo(" Can not Start Scan - Scanner not Ready");
            }

        }

        /// <summary>
        /// Scans with a clone of the preview configuration with colour pictures disabled, after
        /// pushing the current parameters.
        /// </summary>
        public void Preview()
        {
            TerminateDownload();    // end download if any
            SyncDownParams();
            if (ModelReady)
            {
                _spcFormManager._UpdateDialogWhenBusy();
                m_scanData.Area = null;
                ScanModeParams modeCurr = m_scanData.GetPreviewConfiguration().Clone();
                modeCurr.AllowToTakeColor = false;
                PushParametersToModel();
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    Model.Scan(modeCurr);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
            }
            else
            {
                m_FormLogs.LogInfo(" Can not Start Scan - Scanner not Ready");
            }
        }

        public void Stop()
        {
            TerminateDownload();    // end download if any
            // Stop is sent only while the last seen state has ThreadActive or Scanning set;
            // otherwise only the download is ended.
            if ((ModelState & SPCState.ThreadActive) != 0
                || (ModelState & SPCState.Scanning) != 0
                )
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    Model.Stop();
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
                UpdateViewState(true);
            }

        }

        /// <summary>
        /// Parks only when ready and the last seen state is not already Parking; a repeated request
        /// is logged.
        /// </summary>
        public void Park()
        {
            if (ModelReady)
            {
                if ((ModelState & SPCState.Parking) == 0)
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(_ModelLock, ref lockTaken);
                        Model.Park();
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(_ModelLock);
                    }
                    UpdateViewState(true);
                }
                else
                {
                    m_FormLogs.LogInfo("Already in Parking");
                }
            }

        }

        public void EraseTiltData()
        {
            if (ModelReady)
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    Model.EraseTiltData();
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
            }
        }

        public void RotateTo(double ang)
        {
            if (ModelReady)
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    Model.SetPanPosition(ang);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
                UpdateViewState(true);
            }
        }

        public void FindZero()
        {
            if (ModelReady)
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    Model.FindZero();
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
                UpdateViewState(true);
            }
        }

        public void SetZero()
        {
            if (ModelReady)
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_ModelLock, ref lockTaken);
                    Model.SetZero();
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_ModelLock);
                }
                UpdateViewState(true);
                // Clears the scan area after re-zeroing; the next ready poll rebuilds it from the
                // view rectangles.
                m_scanData.Area = null;
            }
        }

        /// <summary>
        /// The model is told to power down only when requested, and a failure there is only logged.
        /// The local state is cleared in every case: media, calculator, state set to
        /// NoScannerConnected, and the model dropped.
        /// </summary>
        public void CallPowerDown(bool _callmodel)    // called when client is closed
        {
            TerminateDownload();    // end download if any

            if (_callmodel)         // no connection to model can exist if there us not response to Hello

                try
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(_ModelLock, ref lockTaken);
                        Model.PowerDown();
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(_ModelLock);
                    }
                }
                catch (Exception e)
                {
                    m_FormLogs.LogInfo("Exception in PowerDown" + e.ToString());
                }
            media = null;
            calculator = null;
            m_scanData.SetCalculator(null);
            currentState = SPCState.NoScannerConnected;
            Model = null;
        }

        public void ManualShot() // button pressed
        {
            SyncDownParams();
            // Camera settings go into both the parameters and the stored preferences before the
            // push, so the model takes the shot with the GUI's settings.
            m_scanData.savedPrms.CameraOptions = m_scanData.m_CameraParams;
            m_scanData.PreferencesWrapper.SetCameraParamsPreferences(m_scanData.m_CameraParams);
            PushParametersToModel();
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_ModelLock, ref lockTaken);
                Model.ManualShot();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_ModelLock);
            }
        }

        public void MakeSeriesOfShots() // button pressed
        {
            SyncDownParams();
            m_scanData.savedPrms.CameraOptions = m_scanData.m_CameraParams;
            // Same preparation as ManualShot before asking the model for a series of shots.
            m_scanData.PreferencesWrapper.SetCameraParamsPreferences(m_scanData.m_CameraParams);
            PushParametersToModel();

            bool lockTaken = false;
            try
            {
                Monitor.Enter(_ModelLock, ref lockTaken);
                Model.MakeSeriesOfShots();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_ModelLock);
            }
        }

        private static string err_fmt = "Error in{0} :{1}";

        public CameraStatus GetCameraStatus()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_ModelLock, ref lockTaken);
                // Any failure is logged and reported as CAMERAOFF.
                return Model.GetCameraStatus();
            }
            catch (Exception e)
            {
                m_FormLogs.LogInfo(string.Format(err_fmt, "GetCameraStatus", e.Message));
                return CameraStatus.CAMERAOFF;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_ModelLock);
            }
        }
        public string GetWorkFolder()
        {

            // Called on the window's thread (Options, Update): it waits for the model calls only,
            // not for the timers that hold the instance while they hand work to that thread (Mono
            // pumps no messages while a lock is awaited).
            lock (_ModelLock)
            {
                try
                {
                    // Returns null when the model call fails; the failure is logged.
                    return Model.GetWorkFolder();


                }
                catch (Exception e)
                {
                    m_FormLogs.LogInfo(string.Format(err_fmt, "GetWorkFolder", e.Message));
                    return null;
                }
            }

        }
        public void GetImageCurrentNLines(out int nlines, out bool closed)
        {

            // Locks only this, the same lock TryToConnect takes when swapping the model. A failure
            // gives 0 lines and not closed.
            lock (this)
            {
                try
                {
                    Model.GetImageCurrentNLines(out nlines, out closed);
                }
                catch (Exception e)
                {
                    m_FormLogs.LogInfo(string.Format(err_fmt, "GetImageCurrentNLines", e.Message));
                    nlines = 0;
                    closed = false;
                }
            }
        }
        public void GetNCompressedRawScanLines(int idx1, int idx2, out double[] xpix, out byte[][] buf)
        {

            // A failure is logged and both out values are null.
            lock (this)
            {
                try
                {
                    Model.GetNCompressedRawScanLines(idx1, idx2, out xpix, out buf);
                }
                catch (Exception e)
                {
                    m_FormLogs.LogInfo(string.Format(err_fmt, "GetNCompressedRawScanLines", e.Message));
                    xpix = null; buf = null;
                }
            }
        }
        public CameraStatus UpdateCamera()
        {
            // A failure is logged and reported as CAMERAOFF.
            lock (this)
            {
                try
                {
                    return Model.UpdateCamera();
                }
                catch (Exception e)
                {
                    m_FormLogs.LogInfo(string.Format(err_fmt, "UpdateCamera", e.Message));
                    return CameraStatus.CAMERAOFF;
                }
            }
        }
        public short[] GetScanLine(int ptr)
        {

            // A failure is logged and returns null instead of a scan line.
            lock (this)
            {
                try
                {
                    return Model.GetScanLine(ptr);
                }
                catch (Exception e)
                {
                    m_FormLogs.LogInfo(string.Format(err_fmt, "GetScanLine", e.Message));
                    return null;
                }
            }
        }
    }
}

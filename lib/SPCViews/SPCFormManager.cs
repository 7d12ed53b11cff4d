/*
 * Drives the scanner client's main window: it turns the model's connection, busy, ready and
 * no-media states into enabled or disabled toolbar buttons and option controls, sends button
 * clicks on to ModelWrapper commands, and shows log text, progress, status, battery and 2D image
 * data. Most public update methods may be called from worker threads, so they re-invoke themselves
 * on the form's thread before touching controls. Initialize must run before anything else because
 * it calls InitializeComponent and hooks up the timers and handlers. OnLoad then starts two
 * System.Timers timers: one tries to connect every 2 s while there is no model, and one refreshes
 * the view every 1 s. Each tick takes a non-blocking Monitor lock on ModelWrapper and is skipped
 * when that lock is held.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using JetBrains.Annotations;

using melvania.lib.HWEnv;
using melvania.lib.RSParm;
using melvania.lib.Gen;
using ParamsHelper = norlania.valsato.registry.ParamsHelper;
using norlania.valsato.media;
using QuabeVel;
using norlania.valsato.ispc;
using norlania.valsato.gui;
using norlania.lib.guicontrols;
using melvania.lib.Interfaces;
using norlania.lib.wifi;
using norlania.lib.system;
using norlania.lib.log;
using norlania.hwlib.busoverhid;
using norlania.hwlib.bus;

using System.Threading;

namespace SPCViews
{
    public partial class SPCFormManager : Form
    {
        #region params
        /// <summary>
        /// When true, OnLoad switches to the Log tab once loading is done.
        /// </summary>
        public bool logSelect = false;
        /// <summary>
        /// Position tag of the last log chunk shown. _AppendLog ignores a chunk whose position
        /// equals it, so a repeated call with the same position adds nothing.
        /// </summary>
        public long savedLogPos = 0;
        /// <summary>
        /// Assigned a LocalFormWriter in the constructor.
        /// </summary>
        public System.IO.TextWriter m_LocalLog;
        public static SPCFormManager Inst = null;
        /// <summary>
        /// 2D image view. It is created only in Init2D during OnLoad, and the 2D, refresh and
        /// session-change methods dereference it, so they need Init2D to have succeeded first.
        /// </summary>
        BmpView.ucBmpView m_uc2d;

        /// <summary>
        /// Read once from application config, default false. In local mode it makes Save write
        /// preferences without a file dialog, and it takes part in the extra log write in
        /// _AppendLog.
        /// </summary>
        public static bool Embedded = AppConfig.GetBool("TorsaraServer.Embedded", false);
        /// <summary>
        /// Must be set by whoever creates the form before Initialize runs, since every error path
        /// here logs through m_FormLogs, which returns this field.
        /// </summary>
        [NotNull]
        public FormLogs _mFormLogs;

        /// <summary>
        /// Period of 2000 ms. No SynchronizingObject is set, so Elapsed fires on a thread-pool
        /// thread, not the UI thread.
        /// </summary>
        System.Timers.Timer timerConnect;
        /// <summary>
        /// Period of 1000 ms, also ticking on a thread-pool thread; it drives connection status,
        /// model view updates, status blinking and the HID check.
        /// </summary>
        System.Timers.Timer timerUpdateView;
        #endregion

        #region construction
        /// <summary>
        /// Remote mode sets up ClientHelper WiFi handling, shows the eject button and keeps the
        /// Connection tab. When false, Initialize removes that tab and forces the options' Local
        /// box on.
        /// </summary>
        public bool IsRemote = true;
        /// <summary>
        /// Read only in Initialize, so it must be set before that call to take effect.
        /// </summary>
        public bool PowerOffAllowed = true;
        public ModelWrapper _modelWrapper = null;
        /// <summary>
        /// Copied into the 2D view once in Init2D; later changes to this field do not reach the
        /// view.
        /// </summary>
        public bool RegionSelectDrag = false;
        /// <summary>
        /// Set through SetStatusBlink. While true, each view tick flips m_blinkstate so that the
        /// status label alternates between red and normal.
        /// </summary>
        bool m_blinkerror = false;
        /// <summary>
        /// Current blink phase. It keeps the blink going for one more tick after m_blinkerror
        /// clears, so the label always ends on the normal colour.
        /// </summary>
        bool m_blinkstate = false;
        /// <summary>
        /// Chooses in Initialize whether both the maximize and minimize boxes are shown.
        /// </summary>
        public bool RMaximizeBox = false;
        /// <summary>
        /// Created lazily on the first HID check and reused on later ticks.
        /// </summary>
        Hid m_hid;
        /// <summary>
        /// Passed with BE_MANAGER_PID to both HID lookups: the shutdown command and the periodic
        /// device check.
        /// </summary>
        const short VidBusScan = 8893;

        /// <summary>
        /// Captured in OnLoad as the thread that loaded the form.
        /// </summary>
        public Thread MainThread;
        private System.Windows.Forms.ToolStrip m_RefreshStrip;

        /// <summary>
        /// Only creates the log writer and the two timers. Controls stay null and the timers are
        /// not hooked until Initialize is called.
        /// </summary>
        public SPCFormManager()
        {
            m_LocalLog = new LocalFormWriter();
            timerConnect = new System.Timers.Timer(2000);
            timerUpdateView = new System.Timers.Timer(1000);
        }
        #endregion

        #region Sync
        public void SyncUpParams()
        {
            try
            {
                /// <summary>
                /// Makes Transfer of settings data from/to Options Form for calculations
                /// Called when changing parameters of calculations
                /// </summary>
                m_ucScanParameters.SyncUp();
                // Each of the three option controls syncs in turn. An exception from one skips the
                // rest and is only logged.
                m_ucOptions.SyncUp();
                m_ucCameraOptions.SyncUp();
            }
            catch (Exception ex)
            {
                m_FormLogs.LogInfo("Exception in SyncUP" + ex.ToString());
            }
        }

        /// <summary>
        /// Forwards the name to the scan-modes control; it does not marshal, so call it on the UI
        /// thread.
        /// </summary>
        public void SyncUpScanFileName(string _val)
        {
            this.m_ucScanParameters.m_ucScanModes.SyncUpScanFileName(_val);
        }
        #endregion

        #region GUI updates

        /// <summary>
        /// Marshals to the UI thread with a blocking Invoke and then re-enters itself with the same
        /// argument.
        /// </summary>
        public void UpdateAbortButton(bool on)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new FunBul(UpdateAbortButton), new object[] { on });
                return;
            }
            try
            {
                ButtonStop.Enabled = on;
            }
            catch (Exception e)
            {
                m_FormLogs.LogError(string.Format("Exception {0} while trying ButtonStop.Enabled", e));
            }
        }
        #endregion

        #region main form and open/close
        /// <summary>
        ///  Selects Log or 2D tab after processing new command
        /// </summary>
        public enum FormTabs
        {
            /// <summary>
            /// Only these two tabs can be chosen through SelectTab; other values fall through the
            /// switch and do nothing.
            /// </summary>
            Page2D,
            PageLog
        }
        public void SelectTab(FormTabs _tab)
        {
            switch (_tab)
            {
                case FormTabs.Page2D:
                    m_tabControl.SelectTab(m_tabPage2D);
                    break;
                case FormTabs.PageLog:
                    m_tabControl.SelectedTab = m_tabPageLog;
                    break;
            }
        }
        #endregion

        #region 2D methods
        /// <summary>
        /// Displays image data
        /// </summary>
        /// <param name="bmp">Image data to display</param>
        public void SetImageContent(short[,] bmp)
        {
            // Not marshaled; the caller must be on the UI thread or rely on the view's own
            // handling.
            m_uc2d.SetContent(bmp);
        }

        private delegate void BmpCreator(int _nx, int _ny);
        /// <summary>
        /// Marshals through the view's own handle instead of the form's, then builds the bitmap of
        /// _nx by _ny in the view.
        /// </summary>
        public void _CreateBmp(int _nx, int _ny)
        {
            if (m_uc2d.InvokeRequired)
            {
                m_uc2d.Invoke(new BmpCreator(_CreateBmp), _nx, _ny);
                return;
            }
            m_uc2d._CreateBmp(_nx, _ny);
        }

        /// <summary>
        /// Forwards one scan line to the view at index ptr without marshaling.
        /// </summary>
        public void SetScanLine(int ptr, short[] line)
        {
            m_uc2d.SetScanLine(ptr, line);
        }
        #endregion

        #region statusStrip
        /// <summary>
        /// ToolStripProgressBar.Value throws when val lies outside Minimum..Maximum, 0..100 by
        /// default, so callers must keep progress within that range.
        /// </summary>
        private void SetProgress(int val)
        {
            Action a = null;
            if (this.InvokeRequired)
            {
                if (a == null)
                    a = () => { m_ProgressBar.Value = val; };
                this.Invoke(a);
                return;
            }
            m_ProgressBar.Value = val;
        }

        /// <summary>
        /// Progress always updates. Log text is appended only while "Stop scroll" is unchecked;
        /// chunks that arrive while it is checked are not kept, because savedLogPos is not advanced
        /// for them.
        /// </summary>
        public void UpdateLog(long newPos, string log, int progress)
        {
            SetProgress(progress);
            if (!checkBoxLogPause.Checked)
                _AppendLog(newPos, log);
        }

        private delegate void _SB(string _stat, bool _umount);
        /// <summary>
        /// Writes "Status:" plus the text, so "ready" shows as "Status:ready". The eject drop-down
        /// is shown only in remote mode and is then enabled by _umount.
        /// </summary>
        public void SetStatus(string _stat, bool _umount)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new _SB(SetStatus), _stat, _umount);
                return;
            }
            m_toolStripStatusLabel.Text = "Status:" + _stat;
            m_toolEject.Visible = IsRemote;
            if (m_toolEject.Visible)
                m_toolEject.Enabled = _umount;
        }

        private delegate string _GS();
        /// <summary>
        /// Returns the label text with its "Status:" prefix, read on the UI thread through a
        /// blocking Invoke when needed.
        /// </summary>
        public string GetStatus()
        {
            if (this.InvokeRequired)
            {
                return (string)this.Invoke(new _GS(GetStatus));
            }
            return m_toolStripStatusLabel.Text;
        }

        /// <summary>
        /// Only stores the flag; the actual colour toggling happens in timerUpdateView_Tick about
        /// once a second.
        /// </summary>
        public void SetStatusBlink(bool _err)
        {
            m_blinkerror = _err;
        }

        public void _SetScannerStatusOff()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(_SetScannerStatusOff));
                return;
            }
            // Replaced by "<scannerID> is On" the next time _InitializeControls runs.
            m_ucScanParameters.ScannerTabScannerInfo.ScannerStatus = "is Off";
        }
        #endregion

        private delegate void _LL(string log);
        /// <summary>
        /// Appends the text as given, without a newline, to both the text box and the info log. Any
        /// exception, including one from a disposed form, is swallowed.
        /// </summary>
        public void LocalLog(string log)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new _LL(LocalLog), log);
                }
                else
                {
                    textBoxLog.Text += log;
                    m_FormLogs.logInf.Write(log);
                }
            }
            catch
            {
            }
        }
        private delegate void _AL(long newPos, string log);
        /// <summary>
        /// Marshals to the UI thread and acts only when newPos differs from savedLogPos. It splits
        /// on both '\r' and '\n', drops empty pieces and ends each piece with a newline, so
        /// "a\r\nb" becomes two lines, "a" and "b". It then moves the caret to the end and scrolls
        /// there.
        /// </summary>
        private void _AppendLog(long newPos, string log)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new _AL(_AppendLog), newPos, log);
                }
                else
                {
                    if (savedLogPos != newPos)
                    {
                        // multi-line edit control send '\r\n' instead of '\r' when user hits enter
                        // symptom initated by .WDL read (line by line vs buffer by buffer)
                        string[] strs = log.Split(Environment.NewLine.ToCharArray());
                        foreach (string s in strs)
                        {
                            if (s.Length == 0)
                                continue;
                            textBoxLog.Text += s;
                            textBoxLog.Text += Environment.NewLine;
                            // Each line also goes to the info log, but only when the shared
                            // environment reports embedded while this form's own Embedded flag is
                            // false.
                            if (ParamsHelper.SEnvironment.Embedded && !Embedded)
                                m_FormLogs.logInf.WriteLine(s);
                        }

                        // Recorded after appending, so a later call with the same position is
                        // ignored.
                        savedLogPos = newPos;
                        // Guards Select against a start index of -1 on an empty box.
                        if (textBoxLog.Text.Length > 0)
                        {
                            textBoxLog.Select(textBoxLog.Text.Length - 1, 0);
                            textBoxLog.ScrollToCaret();
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }
        #region Gui updates (status)

        /// <summary>
        /// Busy state: every command and option control is locked except Stop, so the running job
        /// can still be aborted.
        /// </summary>
        public void _UpdateDialogWhenBusy()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(_UpdateDialogWhenBusy));
                return;
            }
            ButtonScan.Enabled = false;
            ButtonPreview.Enabled = false;
            ButtonStop.Enabled = true;
            ButtonSelectArea.Enabled = false;
            m_ucScanParameters.m_ucScanModes.Enabled = false;
            m_ucScanParameters.ScanResolution.Enabled = false;
            m_ucScanParameters.m_ucScanModes.mg_ScanOutput.Enabled = false;
            m_ucScanParameters.ScanControlGB.Enabled = false;
            m_ucPanMotor.Enabled = false;
            m_ucCameraOptions.EnableCameraControls(false);
            m_ucOptions.EnableAll(false, false);
            this.m_ucBattery.Enabled = false;
            UpdateAbortButton(true);
            m_ucOptions.panelEmulate.Visible = false;
        }

        /// <summary>
        /// Executed when application is disconnected from client
        /// </summary>
        public void _UpdateDialogWhenNotConnected()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(_UpdateDialogWhenNotConnected));
                return;
            }
            // Disconnected state: everything is disabled, including Power Off and the fans box.
            // The emulate panel is shown only in local mode.
            ButtonScan.Enabled = false;
            ButtonPreview.Enabled = false;
            ButtonStop.Enabled = false;
            ButtonSelectArea.Enabled = false;
            m_ucOptions.m_cbFansOn.Enabled = false;
            ButtonPowerOff.Enabled = false;
            m_ucScanParameters.ScanResolution.Enabled = false;
            m_ucScanParameters.m_ucScanModes.mg_ScanOutput.Enabled = false;
            m_ucScanParameters.m_ucScanModes.mb_ModifyFileName.Enabled = false;
            m_ucScanParameters.ScanControlGB.Enabled = false;
            m_ucPanMotor.Enabled = false;
            m_ucCameraOptions.EnableCameraControls(false);
            m_ucOptions.EnableAll(false, false);
            this.m_ucBattery.Enabled = false;
            m_ucOptions.panelEmulate.Visible = !IsRemote;
        }

        /// <summary>
        /// Shared by UpdateAbortButton and _UpdateDialogWhenNoMedia for marshaling single-bool
        /// calls.
        /// </summary>
        private delegate void FunBul(bool on);

        /// <summary>
        /// No-media state: scanning is disabled, but Power Off and the azimuth motor stay usable,
        /// and Park follows _parking. The zendenix button is disabled after EnableAll so that it
        /// stays off.
        /// </summary>
        public void _UpdateDialogWhenNoMedia(bool _parking)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new FunBul(_UpdateDialogWhenNoMedia), _parking);
                return;
            }
            ButtonScan.Enabled = false;
            ButtonPreview.Enabled = false;
            ButtonStop.Enabled = false;
            ButtonSelectArea.Enabled = false;
            ButtonPowerOff.Enabled = true;
            m_ucScanParameters.ScanResolution.Enabled = false;
            m_ucScanParameters.m_ucScanModes.mg_ScanOutput.Enabled = false;
            m_ucScanParameters.m_ucScanModes.mb_ModifyFileName.Enabled = false;
            m_ucScanParameters.ScanControlGB.Enabled = false;
            m_ucOptions.EnableAll(false, true);
            m_ucOptions.ButtonUpdateZendenix.Enabled = false;
            m_ucPanMotor.Enabled = true;
            m_ucPanMotor.ButtonPark.Enabled = _parking;
        }
        private delegate void URB(bool _canUpdate);

        /// <summary>
        /// Called separately from the ready state so the zendenix button can be switched without a
        /// full dialog refresh.
        /// </summary>
        public void UpdateZendenixButton(bool _canUpdate)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new URB(UpdateZendenixButton), _canUpdate);
                return;
            }
            m_ucOptions.ButtonUpdateZendenix.Enabled = _canUpdate;
        }

        private delegate void _IC(GUIScanParameters _wrapper);
        /// <summary>
        /// Must run on the UI thread. Scan, options and camera controls are bound to the wrapper,
        /// and the status text comes from its scannerID. The battery control stays disabled until
        /// InitCameraControls or the ready state enables it.
        /// </summary>
        public void _InitializeControls(GUIScanParameters _wrapper)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new _IC(_InitializeControls), _wrapper);
                return;
            }
            m_ucScanParameters.Init(_wrapper);
            m_ucOptions.Init(this, _wrapper);
            m_ucCameraOptions.Init(this, _wrapper);
            m_ucScanParameters.ScannerTabScannerInfo.ScannerStatus = _wrapper.mConstants.scannerID + " is On";
            m_ucScanParameters.m_ucScanModes.ml_scannerCfg.Text = _wrapper.Configuration;
            m_ucCameraOptions.EnableCameraControls(true);
            m_ucOptions.EnableAll(false, false);
            m_ucBattery.Enabled = false;

        }
        private delegate void ICC(CameraStatus _cst, CameraParams _prm);
        /// <summary>
        /// Copies the make-series flag into the camera page and enables the battery control.
        /// </summary>
        public void InitCameraControls(CameraStatus _cst, CameraParams _prm)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ICC(InitCameraControls), _cst, _prm);
                return;
            }
            m_ucCameraOptions.m_cbMakeSeriesBeforeScan.Checked = _prm.MakeSeriesBeforeScan;
            this.m_ucBattery.Enabled = true;

        }
        private delegate void UDWR(SPCState spcState, bool _hasAreas, bool _enableParking, CameraStatus _cameraStatus, BatteryInfo bi, bool bFan);
        /// <summary>
        /// Derives ready from the Selected flag. With Selected set and areas present, Scan,
        /// Preview, Select Area, file-name editing and the zendenix button all turn off, while
        /// resolution, output, density and sector stay on. It reads _modelWrapper.m_scanData, so
        /// ModelWrapper must already be set.
        /// </summary>
        public void _UpdateDialogWhenReady(SPCState spcState, bool _hasAreas, bool _enableParking, CameraStatus _cameraStatus,BatteryInfo bi,bool bFan)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UDWR(_UpdateDialogWhenReady), spcState, _hasAreas, _enableParking, _cameraStatus, bi, bFan);
                return;
            }
            // Ready means the UseUnit flag is clear. Scan, Preview, Select Area, file-name edit
            // and the zendenix button all follow this flag, while the resolution and output controls
            // stay enabled either way.
            bool ready= (!spcState.HasFlag(SPCState.Selected));
            ButtonScan.Enabled = ready;
            ButtonPreview.Enabled = ready;
            ButtonStop.Enabled = false;
            ButtonPowerOff.Enabled = true;
            // Scanning selected areas needs both a ready state and at least one area.
            ButtonSelectArea.Enabled = _hasAreas && ready;
            m_ucScanParameters.ScanResolution.Enabled = true;
            m_ucScanParameters.m_ucScanModes.mg_ScanOutput.Enabled = true;
            m_ucScanParameters.ScanControlGB.Enabled = true;
            m_ucScanParameters.m_ucScanModes.mb_ModifyFileName.Enabled = ready;
            m_ucScanParameters.m_ucScanModes.mb_ModifyDensity.Enabled = true;
            m_ucScanParameters.m_ucScanModes.mb_ModifySector.Enabled = true;
            m_ucCameraOptions.EnableControls(_cameraStatus, true);
            m_ucBattery.Enabled = true;
            m_ucOptions.EnableAll(ready, true);
            // The fan state is passed into the options control after EnableAll, so the sync
            // applies to the controls just enabled.
            m_ucOptions._SyncUp(bFan);
            m_ucOptions.ButtonUpdateZendenix.Enabled = ready;
            m_ucPanMotor.Enabled = true;
            m_ucPanMotor.ButtonPark.Enabled = _enableParking;
            // The warning time is applied before UpdateBattery so the new info is judged against
            // the current threshold.
            m_ucBattery.SetWarningTime(_modelWrapper.m_scanData.savedPrms.BatteryWarningTime);
            UpdateBattery(bi);
            m_ucOptions.panelEmulate.Visible = false;
        }
        private delegate void USAB(SPCState _state, bool _hasAreas);
        /// <summary>
        /// Uses the same ready rule as the ready state, but touches only the Select Area button.
        /// </summary>
        internal void UpdateScanAreasButton(SPCState _state, bool _hasAreas)
        {
            if(this.InvokeRequired)
            {
                this.Invoke(new USAB(UpdateScanAreasButton), _state, _hasAreas);
                return;
            }
            bool ready = (!_state.HasFlag(SPCState.Selected));
            ButtonSelectArea.Enabled = _hasAreas && ready;

        }
        #endregion

        #region Close and ShutDown
        /// <summary>
        /// Disables the UI first so no command can start during shutdown, then tells the model to
        /// power down and exits. Application.Exit raises FormClosing, so the close handlers still
        /// run.
        /// </summary>
        public void PowerDown(bool _callmodel)
        {
            _UpdateDialogWhenNotConnected();
            this.ModelWrapper.CallPowerDown(_callmodel);
            Application.Exit();
        }
        #endregion ==================================================================================

        /// <summary>
        /// FormEx startup initialization
        /// </summary>
        public void Initialize()
        {
            try
            {
                // All designer controls are created here; every field used below is null until
                // this call.
                InitializeComponent();
                timerConnect.Elapsed += new System.Timers.ElapsedEventHandler(timerConnect_Tick);
                timerUpdateView.Elapsed += new System.Timers.ElapsedEventHandler(timerUpdateView_Tick);
                // When power off is not allowed the button is hidden and no click handler is
                // attached.
                if (PowerOffAllowed)
                {
                    ButtonPowerOff.Text = "ButtonPowerOff";
                    ButtonPowerOff.ToolTipText = "Power Off";
                    ButtonPowerOff.Click += new System.EventHandler(m_btnPowerOff_Click);
                }
                else
                {
                    ButtonPowerOff.Visible = false;
                    ButtonPowerOff.Enabled = false;
                }
                if (RMaximizeBox)
                    this.MaximizeBox = this.MinimizeBox = true;
                else
                    this.MaximizeBox = this.MinimizeBox = false;
                // These handlers are attached once here. The toolbar Scan, Preview, Select Area
                // and Stop handlers are attached in OnLoad instead.
                m_ucOptions.ButtonUpdateZendenix.Click += new System.EventHandler(ButtonUpdateZendenix_Click);
                m_ucOptions.ButtonSave.Click += new System.EventHandler(ButtonSave_Click);
                m_ucPanMotor.ButtonRotate.Click += new System.EventHandler(ButtonRotate_Click);
                m_ucPanMotor.ButtonFindZero.Click += new System.EventHandler(ButtonFindZero_Click);
                m_ucPanMotor.ButtonSetZero.Click += new System.EventHandler(ButtonSetZero_Click);
                m_ucPanMotor.ButtonPark.Click += new System.EventHandler(ButtonPark_Click);
                m_ucScanParameters.m_ucScanModes.mb_ModifyFileName.Click += ButtonModifyFileName_Click;
                // In local mode the Connections tab is removed and the Local box is forced on and
                // hidden. This makes zendenix files always come from the local drive.
                if (!IsRemote)
                {
                    // The "..." suffix signals that local saving opens a file dialog, unless
                    // Embedded is set.
                    m_ucOptions.ButtonSave.Text += "...";
                    m_tabControl.Controls.Remove(m_tabConnections);
                    m_ucOptions.CbLocal.Checked = true;
                    m_ucOptions.CbLocal.Visible = false;
                    m_ucOptions.ButtonShutDownDART.Click += new EventHandler(ButtonShutDownDART_Click);
                }
                // OnApply is a callback assignment, not an event, so it replaces any earlier
                // handler.
                m_ucBattery.OnApply = OnWarningTimeApply;
                m_ucOptions.m_btnEraseData.Click += m_btnEraseData_Click;
                // The form starts in the disconnected state until the model reports otherwise.
                _UpdateDialogWhenNotConnected();
            }

            catch (Exception ex)
            {
                // Any failure is logged but not rethrown, leaving the form partly initialised.
                m_FormLogs.logErr.WriteLine("Exception in Form Initialize {0}", ex);
            }
        }

        /// <summary>
        /// Read-only accessor over _mFormLogs; it returns null if the creator never set the field.
        /// </summary>
        public FormLogs m_FormLogs
        {
            get { return _mFormLogs; }
        }

        /// <summary>
        /// The setter subscribes to SessionIDChanged on the new value without unsubscribing from
        /// the old one. The value must not be null, because the subscription dereferences it.
        /// </summary>
        public ModelWrapper ModelWrapper
        {
            get { return _modelWrapper; }
            set { 
                _modelWrapper = value;
                _modelWrapper.SessionIDChanged += _modelWrapper_SessionIDChanged;
                }
        }

        /// <summary>
        /// Used by ClientHelper when joining a WiFi access point. SSIDs starting with "SCANNER" in
        /// any case get a pre-filled default. The dialog returns null on cancel, and that null is
        /// passed back to the caller.
        /// </summary>
        public string GetWiFiPassword(string ssid)
        {
            string password = "";
            if (ssid.ToUpper().StartsWith("SCANNER"))
                password = "<wifi-password>";
            string p = StringDialog.ShowDialog("Enter wpa password", "AP " + ssid, password, null);
            if (p == null)
                return null;
            return p;
        }

        protected override void OnLoad(EventArgs ea)
        {
            try
            {
                // Base OnLoad runs first so the Load event fires before the WiFi setup and timers
                // start.
                base.OnLoad(ea);
                MainThread = Thread.CurrentThread;
                // Routes ClientHelper output into the info log before any WiFi call is made.
                ClientHelper.Log = m_FormLogs.logInf;
                if (IsRemote)
                {
                    ClientHelper.SetPassDialog(GetWiFiPassword);
                    ClientHelper.SetWiFiLog(LocalLog);
                    ClientHelper.SyncUpWiFiSettings();
                    // When the "open autoconnect dialog" preference is set, the SSID editor opens
                    // at once with null sender and args.
                    if (ClientHelper.OAD)
                    {
                        m_btnSSID_Click(null,null);
                    }
                    // Fills the Connection tab's preference controls once; the live state is
                    // refreshed later by the view timer.
                    UpdateConnectionsView(true);
                }
                this.Location = new Point(0, 0);
                // The timers start only after the WiFi setup, so the first connect attempt sees
                // the loaded settings.
                timerConnect.Start();
                timerUpdateView.Start();
            }
            catch (System.Exception ex)
            {
                this.m_FormLogs.LogError("*****Fatal Error in OnLoad: " + ex);
                // A failure here is treated as fatal and the application exits.
                System.Windows.Forms.Application.Exit();
            }
            try
            {
                // Init2D has its own try block, so a 2D failure is logged while the form keeps
                // running without an image view.
                Init2D();
            }
            catch (Exception e)
            {
                m_FormLogs.LogError("Error in Init2D: " + e.Message);
            }
            if (logSelect)
                m_tabControl.SelectedTab = m_tabPageLog;

            // These handlers are attached after load. FormClosing already has the designer's
            // handler, which runs first and stops ClientHelper before WhenClosing saves.
            FormClosing += WhenClosing;
            ButtonStop.Click += StopClick;
            ButtonScan.Click += RegularScanClick;
            ButtonSelectArea.Click += NewAreaClick;
            ButtonPreview.Click += PreviewClick;
            // Stop stays disabled until a busy state enables it.
            ButtonStop.Enabled = false;
        }

        protected void RefreshClick(object sender, EventArgs ea)
        {
            // The click is ignored until a model wrapper is assigned.
            if (_modelWrapper != null)
            {
                _modelWrapper.ForceRefreshImage();
            }
        }

        /// <summary>
        /// Builds a one-button strip in the 2D container's top panel; its button asks the model to
        /// resend the image.
        /// </summary>
        private void AddRefreshStrip()
        {
            m_RefreshStrip = new System.Windows.Forms.ToolStrip();
            m_RefreshStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
            m_RefreshStrip.Dock = System.Windows.Forms.DockStyle.Top;
            m_RefreshStrip.Location = new System.Drawing.Point(0, 0);
            m_RefreshStrip.Name = "Refresh";
            m_RefreshStrip.TabIndex = 0;
            m_RefreshStrip.TabStop = false;
            this.toolStripContainer2D.TopToolStripPanel.Controls.Add(m_RefreshStrip);

            ToolStripButton refreshButton = new ToolStripButton();
            refreshButton.ToolTipText = "Refresh View";
            refreshButton.Image = Properties.Resources.RefreshView;
            refreshButton.Click += RefreshClick;
            m_RefreshStrip.Items.Add(refreshButton);
        }

        private void Init2D()
        {
            // The top panel is sized before the view is created, because the view receives that
            // panel in its constructor.
            this.toolStripContainer2D.TopToolStripPanel.Size = new System.Drawing.Size(1000, 100);
            m_uc2d = new BmpView.ucBmpView(this.toolStripContainer2D.TopToolStripPanel,32);
            // Added after the view is built, so the refresh strip shares the top panel with
            // whatever the view places there.
            AddRefreshStrip();
            m_uc2d.Visible = true;
            m_uc2d.Dock = DockStyle.Fill;
            m_uc2d.RegionSelectDrag = RegionSelectDrag;
            // Layout is suspended while the view is added, then resumed and performed once.
            m_panel2D.SuspendLayout();
            m_panel2D.Controls.Add(m_uc2d);
            m_panel2D.ResumeLayout();
            m_panel2D.PerformLayout();
        }

        public Rectangle[] GetViewRectangles()
        {
            // ArrayList.ToArray(Type) throws InvalidCastException if any stored point is not a
            // Rectangle.
            Rectangle[] rs = (Rectangle[])m_uc2d.MainView.Pts.ToArray(typeof(Rectangle));
            return rs;
        }
        private void ValsaToManager_FormClosing(object sender, FormClosingEventArgs e)
        {
            // In remote mode the WiFi client helper is stopped when the form closes.
            if (IsRemote)
                ClientHelper.Stop();
        }
        /// <summary>
        /// Disposes resourses used by form
        /// </summary>
        private void WhenClosing(object sender, FormClosingEventArgs ea)
        {
            try
            {
                // Closing always stops the timers and flushes logs. Preferences are saved in local
                // mode, or in remote mode only while a connection exists.
                m_FormLogs.logInf.WriteLine("Form is closing because: {0}", ea.CloseReason);
                DoOnClose();
                // Any exception is swallowed so that closing is never blocked.
                if (ModelWrapper != null)
                {
                    if (!IsRemote || !ModelWrapper.noConnection())
                        ModelWrapper.SavePreferences();
                }
            }
            catch (Exception) { }
        }

        private void DoOnClose()
        {
            try
            {
                // Stopping and unhooking both timers keeps pending ticks from touching disposed
                // controls. Dispose repeats these steps, and removing a handler that is already
                // gone does nothing.
                timerUpdateView.Stop();
                timerUpdateView.Elapsed -= new System.Timers.ElapsedEventHandler(timerUpdateView_Tick);
                timerConnect.Stop();
                timerConnect.Elapsed -= new System.Timers.ElapsedEventHandler(timerConnect_Tick);
            }
            catch { }
            finally
            {
                // The finally block makes sure the logs are flushed even if stopping a timer
                // throws.
                m_FormLogs.LogInfo("end of work");
                m_FormLogs.FlushLogErr();
                m_FormLogs.logInf.Flush();
            }
        }

        public void SetAzimuthPositionText(string _txt)
        {
            // Not marshaled; call on the UI thread.
            m_ucPanMotor.UserAngleLable.Text = _txt;
        }
        public void SyncUpScanParameters()
        {
            m_ucScanParameters.SyncUp();
        }

        #region Event Handlers
        /// <summary>
        /// Remote mode sends preferences to the server. Local embedded mode saves without asking.
        /// Otherwise the user picks a path, preferences are saved, and Defaults.xml from the
        /// application directory is copied there, overwriting any existing file.
        /// </summary>
        private void ButtonSave_Click(object sender, EventArgs e)
        {
            if (IsRemote)
            {
                try
                {
                    ModelWrapper.SavePreferences2Server();
                    m_FormLogs.logInf.WriteLine("Preferences saved");
                }
                catch (System.Exception ex)
                {
                    m_FormLogs.logErr.WriteLine("Exception in Save Options {0}", ex);
                }

            }
            else
            {
                try
                {
                    if (Embedded)
                    {
                        ModelWrapper.SavePreferences();
                        m_FormLogs.LogInfo("---Options Saved");
                        return;
                    }
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Title = "Choose file to save settings";
                    saveFileDialog.Filter = "Scan options files(*.xml)|*.xml";
                    saveFileDialog.FileName = "Settings.xml";
                    saveFileDialog.RestoreDirectory = true;
                    // Cancelling the dialog returns before anything is saved.
                    if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
                        return;
                    ModelWrapper.SavePreferences();
                    string defFilePath = System.IO.Path.Combine(ParamsHelper.SEnvironment.ApplicationDirectory, "Defaults.xml");
                    File.Copy(defFilePath, saveFileDialog.FileName, true);
                    m_FormLogs.LogInfo("---Options Saved");
                }
                catch (Exception ex)
                {
                    m_FormLogs.logErr.WriteLine("Exception in Save Options {0}", ex);
                }
            }
        }

        /// <summary>
        /// Called when Update Zendenix clicked, selects .zendenix file(local or remote) from client side
        /// Calls to the ModelWrapper.RegisterZendenixFile() method on trancient object with click.
        /// </summary>
        private void ButtonUpdateZendenix_Click(object sender, System.EventArgs e)
        {
            // The file is picked from the local drive when the server is local or the Local box is
            // checked. It is transferred only when the server is remote and Local is checked, and
            // then the server-side name is registered. With a remote server and Local unchecked,
            // the remote picker's name is registered directly.
            string fileName;
            //if true - this means GUI does not connected to emulator, 
            //so we can get zendenix file from local drive
            if (_modelWrapper.LocalServer || m_ucOptions.CbLocal.Checked)
            {
                fileName = FileSelectGUI.GetZendenixFileNameLocal(m_FormLogs, _modelWrapper, this);
            }
            else
            {
                fileName = FileSelectGUI.GetZendenixFileNameRemote(_modelWrapper, this);
            }
            // A null or empty name means the user cancelled, and nothing is registered.
            if (!string.IsNullOrEmpty(fileName))
            {
                if (!_modelWrapper.LocalServer && m_ucOptions.CbLocal.Checked)
                {
                    bool fl = _modelWrapper.Transfer(fileName);
                    if (!fl)
                    {
                        // A failed transfer stops here, so an untransferred local path is never
                        // registered on a remote server.
                        m_FormLogs.LogInfo("Zendenix transfer failed");
                        return;
                    }
                    m_FormLogs.LogInfo("Zendenix transfer finished");
                    fileName = _modelWrapper.TransferedFileName();
                }
                _modelWrapper.RegisterZendenixFile(fileName);
            }
        }

        /// <summary>
        /// Called when "Stop" button clicked
        /// </summary>
        public void StopClick(Object sender, EventArgs e)
        {
            m_FormLogs.LogInfo("---Button \"Stop\" Pressed");
            // Switches to the Log tab so the abort messages are visible.
            SelectTab(FormTabs.PageLog);
            ModelWrapper.Stop();
        }
        /// <summary>
        /// Called when "Scan" button clicked
        /// </summary>
        public void RegularScanClick(Object sender, EventArgs e)
        {
            m_FormLogs.LogInfo("---Button \"Scan\" Pressed");
            // The delay is logged only when it is positive and switched on; the model call is made
            // either way.
            if(_modelWrapper.m_scanData.m_ScanOptions.ScanDelay>0 && _modelWrapper.m_scanData.m_ScanOptions.ScanDelayOn)
                m_FormLogs.LogInfo(string.Format("Scan with delay {0} sec requested", _modelWrapper.m_scanData.m_ScanOptions.ScanDelay));
            // Enum.Parse is case-sensitive and throws ArgumentException unless the combo text
            // exactly names a TiltSearchMode member. It is not caught here.
            ModelWrapper.SetTiltMode((int)Enum.Parse(typeof(TiltSearchMode), m_ucOptions.m_comTilt.Text));
            SelectTab(FormTabs.Page2D);
            ModelWrapper.Scan();
        }

        /// <summary>
        /// Called when "Preview" button clicked
        /// </summary>
        private void PreviewClick(object sender, EventArgs e)
        {
            m_FormLogs.LogInfo("---Button \"Preview Scan\" Pressed");
            // Unlike Scan and Select Area, Preview does not push a tilt mode before starting.
            if (_modelWrapper.m_scanData.m_ScanOptions.ScanDelay > 0 && _modelWrapper.m_scanData.m_ScanOptions.ScanDelayOn)
                m_FormLogs.LogInfo(string.Format("Scan with delay {0} sec requested", _modelWrapper.m_scanData.m_ScanOptions.ScanDelay));
            SelectTab(FormTabs.Page2D);
            ModelWrapper.Preview();
        }

        /// <summary>
        /// Called when "Scan Selected Areas" button clicked
        /// </summary>
        private void NewAreaClick(object sender, EventArgs e)
        {
            m_FormLogs.LogInfo("---Button \"Scan Selected Areas\" Pressed");
            if (_modelWrapper.m_scanData.m_ScanOptions.ScanDelay > 0 && _modelWrapper.m_scanData.m_ScanOptions.ScanDelayOn)
                m_FormLogs.LogInfo(string.Format("Scan with delay {0} sec requested", _modelWrapper.m_scanData.m_ScanOptions.ScanDelay));
            // Selected-area scans push the same tilt mode as a regular scan before starting.
            ModelWrapper.SetTiltMode((int)Enum.Parse(typeof(TiltSearchMode), m_ucOptions.m_comTilt.Text));
            SelectTab(FormTabs.Page2D);
            ModelWrapper.ScanFromPreview();
        }

        void ButtonModifyFileName_Click(object sender, EventArgs e)
        {
            ModifyScanFileName();
        }

        void ModifyScanFileName()
        {
            try
            {
                // With no scan directory the edit does nothing. A null result from the picker
                // means cancel.
                string _sFile = _modelWrapper.GetScanName();
                string _defDir = _modelWrapper.GetScanDirectory();
                if (string.IsNullOrEmpty(_defDir))
                    return;
                string _nFile;
                if (_modelWrapper.LocalServer)
                {
                    _nFile = FileSelectGUI.ModifyC3DFileNameLocal(m_FormLogs, _defDir, _sFile, this);
                }
                else
                {
                    ISPCMedia _media = _modelWrapper.media;
                    _nFile = FileSelectGUI.ModifyC3DFileNameRemote(m_FormLogs, _defDir, _sFile, _media, this);
                }
                if (_nFile != null)
                {
                    _modelWrapper.m_scanData.PreferencesWrapper.ScanFileName = _nFile;
                    // Outside embedded mode the path is split: for example, D:\scans\s1 gives the
                    // directory D:\scans and the name s1, and then the preferences are pushed to
                    // the model. In embedded mode the full path is stored and only the file name
                    // is shown.
                    if (!_modelWrapper.IsEmbedded())
                    {
                        _modelWrapper.SetScanDirectory(Path.GetDirectoryName(_nFile));
                        _modelWrapper.SetScanFileName(Path.GetFileName(_nFile));
                        _modelWrapper.PushPreferencesToModel(_modelWrapper.m_scanData.GetPreferences());
                    }
                    else
                    {
                        _modelWrapper.SetScanFileName(_nFile);
                        m_ucScanParameters.m_ucScanModes.SyncUpScanFileName(Path.GetFileName(_modelWrapper.GetScanName()));
                    }
               }
            }
            catch (Exception e)
            {
                // Failures are logged at info level and the file name is left unchanged.
                m_FormLogs.LogInfo("Exception in ModifyScanFileName" + e.ToString());
            }
       }

        private void menuEject_Click(object sender, EventArgs e)
        {
            m_FormLogs.LogInfo("---Menu \"Eject\" Pressed");
            // Reached from the status strip's eject drop-down, which SetStatus enables only in
            // remote mode.
            _modelWrapper.Unmount();
        }
        private void OnWarningTimeApply()
        {
            // The double cast drops any fraction, so 12.7 becomes 12.0, before the options are
            // synced down.
            _modelWrapper.m_scanData.savedPrms.BatteryWarningTime = (double)(int)m_ucBattery.WarningTime.Value;
            _modelWrapper.m_scanData.SyncDownOptions();

        }
        /// <summary>
        /// Called when "Set User Azimuth Zero Angle" button clicked
        /// </summary>
        void ButtonSetZero_Click(object sender, EventArgs e)
        {
            m_FormLogs.LogInfo("---Button \"Set User Azimuth Zero Angle\" Pressed");
            ModelWrapper.SetZero();
        }

        /// <summary>
        /// Called when "Find Azimuth Index" button clicked
        /// </summary>
        void ButtonFindZero_Click(object sender, EventArgs e)
        {
            m_FormLogs.LogInfo("---Button \"Find Azimuth Index\" Pressed");
            ModelWrapper.FindZero();
        }

        /// <summary>
        /// Called when "Move Azimuth" button clicked
        /// to make sync with NUD value
        /// </summary>
        void ButtonRotate_Click(object sender, EventArgs e)
        {
            m_FormLogs.LogInfo("---Button \"Move Azimuth\" Pressed");
            // The rotate target is read from the angle box at click time and converted to double.
            ModelWrapper.RotateTo((double)m_ucPanMotor.RotAngNUD.Value);
        }

        /// <summary>
        /// Called when "Park" button clicked
        /// to park a rotator
        /// </summary>
        public void ButtonPark_Click(object sender, EventArgs e)
        {
            m_FormLogs.LogInfo("---Button \"Park\" Pressed");
            ModelWrapper.Park();
        }

        /// <summary>
        /// Called when "EraseData" button clicked
        /// </summary>
        void m_btnEraseData_Click(object sender, System.EventArgs e)
        {
            m_FormLogs.LogInfo("---Button \"EraseData\" Pressed");
            // No confirmation is asked; the erase starts as soon as the button is clicked.
            ModelWrapper.EraseTiltData();
        }

        /// <summary>
        /// Called when "TurnOff" button clicked
        /// </summary>
        void m_btnPowerOff_Click(object sender, EventArgs e)
        {
            // Only OK powers down; any other result just closes the dialog. The press is logged
            // only when it is confirmed.
            BigDialog messageBox = new BigDialog();
            messageBox.DialogMessage = "Are you sure you want to power off?";
            messageBox.DialogTitle = "Power Off";
            messageBox.StartPosition = FormStartPosition.CenterScreen;
            messageBox.Icon = this.Icon;
            DialogResult messageBoxResult = messageBox.ShowDialog(this);
            if (messageBoxResult == DialogResult.OK)
            {
                m_FormLogs.LogInfo("---Button \"Power Off\" Pressed");
                PowerDown(true);
            }

        }


        #endregion
        #region timers
        /// <summary>
        /// Runs on a pool thread. TryEnter does not wait, so the tick is skipped while another
        /// thread holds the wrapper.
        /// </summary>
        private void timerConnect_Tick(object sender, System.Timers.ElapsedEventArgs e) //Property Connected is checked
        {
            if (this.IsDisposed)
                return;
            if (Monitor.TryEnter(ModelWrapper)) // is thread blocked under this lock object
            {
                try
                {
                    // The timer is stopped while a connect attempt runs and restarted in finally,
                    // so a slow TryToConnect never overlaps the next tick.
                    timerConnect.Stop();
                    // A connect attempt is made only while no model exists and ClientHelper
                    // reports that a connection is possible. SetStatus marshals the message to the
                    // UI thread.
                    if (!ModelWrapper.HasModel && ClientHelper.IsConnectionPossible())
                    {
                        SetStatus("trying to connect to " + ClientHelper.AutoConnectSSID(), false);
                        ModelWrapper.TryToConnect(m_FormLogs);
                    }
                }
                catch (System.Exception ex)
                {
                    m_FormLogs.LogError("***Exception: " + ex);
                }
                finally
                {
                    Monitor.Exit(ModelWrapper);
                    timerConnect.Start();
                }
            }
        }

        /// <summary>
        /// With prefs true it loads the WiFi preference boxes and shows the first SSID marked Auto.
        /// hasAuto stays true only when no SSID is marked, and then the box is cleared. With prefs
        /// false it shows the live state, for example the state name followed by " to " and the
        /// SSID when connected.
        /// </summary>
        private void _UpdateConnectionsView(bool prefs)
        {
            if (prefs)
            {
                SSID[] ss = ClientHelper.SSIDS;
                cbReconnect.Checked = ClientHelper.RECONNECT;
                cbDisconnect.Checked = ClientHelper.DisconnectCurrent;
                cbOAD.Checked = ClientHelper.OAD;
                cbCheck.Checked = ClientHelper.CheckPing;
                bool hasAuto = true;
                foreach (SSID s in ss)
                {
                    if (s.Auto)
                    {
                        tbAuto.Text = s.Name;
                        hasAuto = false;
                        break;
                    }
                }
                if (hasAuto)
                    tbAuto.Text = "";
            }
            else
            {
                WIFI_STATE ws = ClientHelper.State;
                if (ws == WIFI_STATE.CONNECTED)
                    tbConnectedTo.Text = ws.ToString() + " to " + ClientHelper.ConnectedSSID;
                else
                    tbConnectedTo.Text = ws.ToString();
            }

        }
        private delegate void BoolDelegate(bool prefs);
        /// <summary>
        /// Marshals to the UI thread when needed. ObjectDisposedException is swallowed because the
        /// view timer can race with the form closing.
        /// </summary>
        private void UpdateConnectionsView(bool prefs)
        {
            try
            {
                if (!this.InvokeRequired)
                {
                    _UpdateConnectionsView(prefs);
                }
                else
                {
                    if(!IsDisposed)
                    this.Invoke(new BoolDelegate(_UpdateConnectionsView), prefs);
                }
            }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Runs on the UI thread because it is called from _UpdateDialogWhenReady after marshaling.
        /// The gauge fraction becomes a percent, for example 0.734 gives 73, and an unavailable
        /// battery shows 0.
        /// </summary>
        void UpdateBattery(BatteryInfo bi)
        {
            string s = "Not Available";
            if (bi.Available)
            {
                s = BatteryStatic.BatteryInfoToString(bi);
            }
            // A change in battery state is written to the error log so that it stands out.
            if (bi.Available && bi.BatteryStateChanged)
                m_FormLogs.LogError(s);
            if (bi.Available)
            {
                int val = (int)(100.0 * bi.Gauge);
                this.m_ucBattery.Gage.Value = val;
            }
            else
                this.m_ucBattery.Gage.Value = 0;
            // The info panel is refreshed only when the text has changed, which avoids redrawing
            // on every tick.
            if (s != m_ucBattery.TextEx())
                m_ucBattery.SetInfo(bi);

        }
        /// <summary>
        /// Opens the HID device and maps its product ID to a bus address, then sends BE_SHUTDOWN.
        /// If that returns a non-zero status it waits 10 ms and sends PUT_IN_SYS. Any exception is
        /// swallowed.
        /// </summary>
        void ButtonShutDownDART_Click(object sender, EventArgs e)
        {
            try
            {
                UBusOverHid h = new UBusOverHid();
                HID_PIDS pid = HID_PIDS.BE_MANAGER_PID;
                if (!h.Init(VidBusScan, pid))
                    return;
                Console.WriteLine("BE device observed");
                UBUS_A iAddr=UBUS_A.SELF;
                bool ok= PRODUCTID.PidToAddress(HID_PIDS.BE_MANAGER_PID, ref iAddr);
                if (!ok)
                    return;
                byte st = h.CmdSafe(iAddr, ABUS_CMD.SET_BYTE, HID_SIGNALS.BE_SHUTDOWN, 0);
                if (st != 0)
                {
                    System.Threading.Thread.Sleep(10);
                    st = h.CmdSafe(iAddr, ABUS_CMD.SET_BYTE, HID_SIGNALS.PUT_IN_SYS, 0);
                }
                Console.WriteLine("The internal PC is shutted down");
            }
            catch (System.Exception) { }
        }
        /// <summary>
        /// Called on every view tick in local mode. It hides the shutdown button while a scanner is
        /// connected; otherwise it shows and enables the button only when the HID device is found.
        /// </summary>
        void TestShutDownDARTEnadled()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new Action(TestShutDownDARTEnadled));
                    return;
                }
                if (!ModelWrapper.noScannerConnected())
                {
                    m_ucOptions.ButtonShutDownDART.Visible = false;
                    return;
                }
                if (m_hid == null)
                {
                    m_hid = new Hid();
                }
                HID_PIDS pid=HID_PIDS.BE_MANAGER_PID;
                bool ret = m_hid.FindTheHid(VidBusScan, pid);
                ret = m_hid.FindTheHid(VidBusScan, pid);
                 m_ucOptions.ButtonShutDownDART.Enabled =m_ucOptions.ButtonShutDownDART.Visible = ret;
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Follows the same lock-and-stop pattern as the connect tick. A return inside the try
        /// still runs finally, which releases the lock and restarts the timer.
        /// </summary>
        private void timerUpdateView_Tick(object sender, System.EventArgs e) //refresh data display
        {
            if (Monitor.TryEnter(ModelWrapper)) // is thread blocked under this lock object
            {
                try
                {
                    timerUpdateView.Stop();
                    if (this.IsDisposed)
                        return;
                    UpdateConnectionsView(false);                    
                    if (ModelWrapper != null) ModelWrapper.UpdateViewState(m_FormLogs);
                    // Keeps toggling while an error is flagged, and once more after it clears if
                    // the label is red, so the blink ends on the normal colour.
                    if (m_blinkerror || m_blinkstate)
                    {
                        m_blinkstate = !m_blinkstate;
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new Action(SetBlinkState));
                        }
                        else
                        {
                            SetBlinkState();
                        }
                    }
                    // The HID device check runs only in local mode and only once a model wrapper
                    // exists.
                    if (!IsRemote && ModelWrapper != null)
                        TestShutDownDARTEnadled();
                }
                catch (System.Exception ex)
                {
                    m_FormLogs.LogError("***Exception: " + ex);
                }
                finally
                {
                    Monitor.Exit(ModelWrapper);
                    timerUpdateView.Start();
                }
            }
        }

        void SetBlinkState()
        {
            // Must run on the UI thread; the tick marshals to it when needed.
            m_toolStripStatusLabel.BackColor = m_blinkstate ? Color.Red : SystemColors.Control;
        }
        #endregion

        #region MenuCall
        private void buttonExitToSystem_Click(object sender, EventArgs e)
        {
            m_FormLogs.LogTrace("ExitToSystemClick");
            // Application.Exit raises FormClosing, so the close handlers still save and flush.
            System.Windows.Forms.Application.Exit();
        }
        #endregion

        internal void PRefresh()
        {
            // Forwards to the 2D view without marshaling.
            m_uc2d.PRefresh();
        }
        #region Connection

        void m_btnSSID_Click(object sender, EventArgs e)
        {
            // Also called from OnLoad with null arguments. Only OK reloads the preference
            // controls; cancel leaves them unchanged.
            SSIDEditor f = new SSIDEditor(this.m_FormLogs.logInf);
            DialogResult rt = f.ShowDialog(this);
            if (rt == DialogResult.OK)
            {
                UpdateConnectionsView(true);
            }
        }
        #endregion
        void _modelWrapper_SessionIDChanged(string oldID, string newID)
        {
            // A new session clears the 2D image, so a stale picture from the previous session is
            // not shown.
            this.LocalLog("SessionIDChanged to: " + newID + Environment.NewLine);
            m_uc2d.Clear();
        }

        private void ejectSdCardMenuItem_Click(object sender, EventArgs e)
        {

        }

    }
}

/*
 * Builds the main form's runtime pieces: scanner-dependent tab pages, the log console and error
 * log, the maintenance menu, and the command-line handling that queues load and process commands.
 * PreInit reads m_LogUC and LogWin.Default, which InitLog creates, and it creates stMonitor, which
 * the tab builders use; so InitLog, PreInit and then InitScannerTypedControls are expected to run
 * in that order. InitScannerTypedControls builds the preview, options, scan, camera, battery and
 * configuration parts in an order where each step relies on fields set by the one before.
 * m_ScanPreferencesData is the shared preference object that the battery, preview, scan parameter
 * and configuration steps all read or write. The maintenance toggles keep their checked state in
 * the "Maint" preference section, keyed by menu text.
 */
#region Using directives

using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;

using melvania.lib.HWEnv;
using melvania.lib.Gen;
using melvania.lib.Streaming;
using melvania.lib.Layers;
using melvania.jsc.JSTools;
using melvania.lib.RelPRV;
using melvania.lib.Resources;
using melvania.lib.Winc;
using melvania.lib.MarkerControls;
using melvania.lib.Interfaces;

using melvania.lib.MaskView;

// Torsara additions
using melvania.lib.RSParm;
using melvania.jsc.WinConsole;
using melvania.sc.Deflection;
using melvania.CorrLib;

using melvania.SdkEx.Processing;

using melvania.SdkEx.GUI;

using melvania.scanProc.ScanRTProcess;


// Torsara Server
using melvania.sc.HWCore;
using melvania.sc.RalvivikBridge;


using melvania.sc.ScanLib;



using SysaVio;

#endregion

namespace RalvivikExpressLite
{
    public partial class SscanMain : System.Windows.Forms.Form, melvania.SdkEx.Processing.ISyncDown, melvania.SdkEx.Processing.IProcess, melvania.SdkEx.Processing.IShowCommonDialog
    {
        private void InitTabCamera()
        {
            // With no camera reported, the method leaves tabCamera and m_ucCamera untouched and
            // adds no page.
            CameraStatus camera_status = GetAndUpdateCameraStatus();
            if (camera_status == CameraStatus.NOCAMERA)
                return;
            // >>Camera
            tabCamera = new System.Windows.Forms.TabPage();
            // Location and size match the other tab pages built here (4,22 and 264x365), so every
            // page fills the same tab area.
            tabCamera.Location = new System.Drawing.Point(4, 22);
            tabCamera.Name = "tabCamera";
            tabCamera.Size = new System.Drawing.Size(264, 365);
            tabCamera.TabIndex = 10;
            tabCamera.Text = "Camera";

            // The camera control and the scan tab share one m_camHelper. m_scanTab is dereferenced
            // below, so InitScanTab must already have set it, and InitScannerTypedControls calls
            // InitScanTab first.
            m_ucCamera = new melvania.SdkEx.Processing.ucCamera();
            m_ucCamera.Dock = DockStyle.Fill;
            m_ucCamera.Init(m_camHelper);
            m_ucCamera.Scanner = m_scanner;
            m_scanTab.CamHelper = m_camHelper;
            tabCamera.Controls.Add(m_ucCamera);
            m_tab1.Controls.Add(tabCamera);
            // <<Camera
        }
        private void InitScanOptionsTab()
        {
            // Scan Options
            this.tabOptions = new System.Windows.Forms.TabPage();
            this.tabOptions.Location = new System.Drawing.Point(4, 22);
            this.tabOptions.Name = "tabOptions";
            this.tabOptions.Size = new System.Drawing.Size(264, 365);
            this.tabOptions.TabIndex = 8;
            this.tabOptions.Text = "Scan Options";
            this.m_tab1.Controls.Add(this.tabOptions);
            // m_ucOptions is created here and initialised later by InitScanTab through
            // m_ucOptions.Init, so this method must run before InitScanTab.
            m_ucOptions = new ucOptions();
            m_ucOptions.Dock = DockStyle.Fill;
            this.tabOptions.Controls.Add(m_ucOptions);
        }
        private void InitTabMainMarkers()
        {
            // MainMarkers
            tabMainMarkers = new System.Windows.Forms.TabPage();
            tabMainMarkers.Location = new System.Drawing.Point(4, 22);
            tabMainMarkers.Name = "tabMainMarkers";
            tabMainMarkers.Size = new System.Drawing.Size(264, 365);
            tabMainMarkers.TabIndex = 7;
            tabMainMarkers.Text = "Markers";
            m_tab1.Controls.Add(tabMainMarkers);
            // The markers control is bound to the views tab control, and its markers area is
            // visible only in maintenance mode.
            m_ucMainMarkers = new MainMarkersControl(m_ViewsTabCtrl);
             m_ucMainMarkers.MarkersArea.Visible = ASingleScan.IsMaint();
            m_ucMainMarkers.RegisterViewer();
            m_ucMainMarkers.Dock = DockStyle.Fill;
            tabMainMarkers.Controls.Add(m_ucMainMarkers);
        }
        private void OnWarningTimeApply()
        {
            // Called through the battery control's OnApply delegate. It copies the edited warning
            // time, a decimal, back into the shared preferences as a double.
            m_ScanPreferencesData.PowerWarnTime = (double)m_ucBattery.WarningTime.Value;
        }
        // Battery
        private void InitTabBattery()
        {
            // The page is added to m_tab1 before the control is placed on it, following the same
            // order as the other tab builders.
            tabBattery = new System.Windows.Forms.TabPage();
            tabBattery.Location = new System.Drawing.Point(4, 22);
            tabBattery.Name = "tabBattery";
            tabBattery.Size = new System.Drawing.Size(264, 365);
            tabBattery.TabIndex = 11;
            tabBattery.Text = "Battery";
            m_tab1.Controls.Add(tabBattery);
            m_ucBattery = new norlania.lib.guicontrols.BatteryControl();
            m_ucBattery.Dock = DockStyle.Fill;
            tabBattery.Controls.Add(m_ucBattery);
            // Seeds the control from preferences. Casting a NaN or out-of-range double to decimal
            // throws OverflowException.
            m_ucBattery.WarningTime.Value = (decimal)m_ScanPreferencesData.PowerWarnTime;
            m_ucBattery.OnApply = new norlania.lib.guicontrols.WarnTime(OnWarningTimeApply);
            // A Windows Forms timer, so ticks run on the UI thread every 5000 ms, which is 5
            // seconds.
            timerUpdateView = new Timer();
            timerUpdateView.Interval = 5000;
            timerUpdateView.Tick += new EventHandler(timerUpdateView_Tick);
            timerUpdateView.Start();
        }
        private void timerUpdateView_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while the tick runs and restarted at the end, so a slow
            // UpdateBattery cannot overlap with the next tick and the 5 s wait counts from the end
            // of each update.
            timerUpdateView.Stop();
            // Only while a scanner object exists and the scanner is powered; on each such tick the
            // test-parameters menu item is disabled again before the battery display is refreshed.
            if (m_scanner != null && ScannerSpherical.Powered)
            {
                m_miTestScParams.Enabled = false;
                UpdateBattery();
            }
            timerUpdateView.Start();
        }
        
        /// <summary>
        /// Each instance starts with the shared static on and off icons.
        /// </summary>
        private Icon m_cIcon_On  = s_cIcon_On;
        private Icon m_cIcon_Off = s_cIcon_Off;

        Params3D m_3DPars = new Params3D();
        double m_PreviewPPD = 8.0;
        FansState m_FansState = new FansState();
        /// <summary>
        /// Defaults to true and is overwritten in PreInit from the "AutoConnect" key of the
        /// "Processing" preference section.
        /// </summary>
        bool m_autoconnect = true;
        private void CreateTabPreview()
        {
            // Creates only an empty page. InitScanTab fills it, and only when tabPreview is
            // non-null, so this must run before InitScanTab.
            this.tabPreview = new System.Windows.Forms.TabPage();
            tabPreview.Location = new System.Drawing.Point(4, 22);
            tabPreview.Name = "tabMaint";
            tabPreview.Size = new System.Drawing.Size(264, 365);
            tabPreview.TabIndex = 7;
            tabPreview.Text = "Preview";
            m_tab1.Controls.Add(tabPreview);

        }
       
        /// <summary>
        /// Shared preference object that the battery, preview, scan parameter and configuration
        /// steps read and write.
        /// </summary>
        GUIScanParameters m_ScanPreferencesData = new GUIScanParameters();
        private DateTime m_TimeStart = DateTime.Now;
        private CameraParams m_CameraParams = new CameraParams();
        
        /// <summary>
        /// objs[0] must be a boxed bool. An empty array throws IndexOutOfRangeException and any
        /// other type throws InvalidCastException.
        /// </summary>
        private void InitScannerTypedControls(params object[] objs)
        {
            bool to_force_cfg = (bool)objs[0];
        
            // if scanner type is abstract then
            if (m_scanner.Name == "Abstract" || ScannerEnv.PrvContent == null)
            {
                // For an abstract scanner or when no provider content is loaded, only the scanner
                // flags are set. No tabs are built, and m_mai_call is not assigned on this path.
                SetFlagsScanner();
                return;
            }
            stMonitor.ScannerReady = ScannerSpherical.Powered;
            string scanner_type = ScannerEnv.PrvContent.ScannerIdentification().ScannerLabel;
            m_ucProcessingModes.ResolutionBtn.Enabled = true;
            SetFlagsProcessing();

            // The order of these calls matters. The preview page and m_ucOptions must exist before
            // InitScanTab fills and initialises them. m_scanTab must exist before InitTabCamera
            // and InitConfigControl use it, and the status text below writes to m_scanTab as well.
            if (ScannerSpherical.Powered || HWDebugging.EmulationMode)
            {
                CreateTabPreview();
                InitScanOptionsTab();
                InitScanTab();
                InitTabCamera();
                SetScanTabState();
                SetFlagsScanner();
                InitTabBattery();
                InitConfigControl(to_force_cfg);
                m_scanTab.ScannerStatus = scanner_type + " is On";

                // Density is initialised before the controls are refreshed from the shared
                // preferences.
                m_ScanPreferencesData.InitDensity();
                UpdateControlsBySPD(true, true);
            }
            else // empty system: here we don't have ScannerSpherical instances
            {
                // On this path InitScanTab did not run, so m_scanTab may still be null and is
                // checked first.
                if (m_scanTab != null)
                    m_scanTab.ScannerStatus = scanner_type + " is Off";
            }
            // Runs on both the powered and the unpowered path. m_ucMainMarkers must already exist,
            // which means InitTabMainMarkers has to run before this method.
            SyncUpParams();
            m_ucMainMarkers.m_mai_call = new MarkersAreaInfo(MarkersAreaInfoCall);
        }
        #region >>Init_Tools
        private void InitScanTab()
        {
            // Clearing first keeps repeated calls from stacking scan-parameter controls in the
            // panel. The monitor state is then set to not scanning, combined with SCST.
            scanSettings.Controls.Clear();
            stMonitor.State = ST.NOTSCANNING | SCST;

            // The preview control is rebuilt only when a preview page exists. The Init call at the
            // end of the method does not check this, so it needs a m_ucPreViewDens made here or by
            // an earlier call.
            if (tabPreview != null)
            {
                tabPreview.Controls.Clear();
                m_ucPreViewDens = new ucPreViewDens();
                m_ucPreViewDens.Dock = DockStyle.Fill;
                m_ucPreViewDens.NewArea.Click += new System.EventHandler(NewArea);
                m_ucPreViewDens.AreaFromLastScan.Click += new EventHandler(NewAreaFromLastScan);
                m_ucPreViewDens.SaveAreaFromLastScan.Click += new EventHandler(CopyAreaFromLastScan);
                tabPreview.Controls.Add(m_ucPreViewDens);
            }
            // Torsara Server
            if (IsTorsaraHS())
            {
                // >>Scan Parameters Torsara HS
                ucScanParameters uc_sp = new ucScanParameters();
                // When the scanner's pan is inverted, the pan control is switched to
                // counter-clockwise before anything else uses it.
                if (m_scanner.PanInverted)
                {
                    uc_sp.PanCtrl.SetCCW();
                }
                // m_scanTab becomes this control. Later steps read it for the camera helper, the
                // configuration button and the status text.
                m_scanTab = uc_sp;
                uc_sp.OutFileManager = m_OutFilenameManager;
                uc_sp.Dock = DockStyle.Fill;
                uc_sp.PanCtrl.OnRotate = new FVV(OnPanRotate);
                uc_sp.PanCtrl.OnRotateStop = new FVV(OnPanRotateStop);
                uc_sp.Location = new System.Drawing.Point(0, 0);
                uc_sp.Name = "ucScanParameters1";
                uc_sp.Size = new System.Drawing.Size(312, 1024);
                uc_sp.TabIndex = 47;
                scanSettings.Controls.Add(uc_sp);
                // Initialised with the scanner and shared preferences only after it has been
                // placed in the panel.
                uc_sp.Init(m_scanner, m_ScanPreferencesData);

                m_ucOptions.Init(m_FansState);
                m_ucFilters.HideTorsaraHSControls(false);

                // A new uc_sp is created on each call, so these handlers attach to a fresh control
                // and never accumulate on an old one.
                uc_sp.PanCtrl.ButtonFindZero.Click += new System.EventHandler(FindZero);
                uc_sp.PanCtrl.Park.Click += new EventHandler(ParkScanner);
                uc_sp.OnFileNameChange = SetExportFN;
                // <<Scan Parameters Torsara HS
            }

            m_ucPreViewDens.Init(m_ScanPreferencesData);
        }

        /// <summary>
        /// Holds the helper from the last completed InitConfigControl and is exposed through
        /// ConfigHelper. It is null until then.
        /// </summary>
        ChooseConfigHelper cchelper = null;

        /// <summary>
        /// Returns at once unless the scanner is powered or emulation is on. Otherwise it disposes
        /// any earlier configuration form, loads a helper from the provider content, picks a
        /// configuration name, wires the configuration button and, when the scanner is powered,
        /// applies the chosen configuration to the scanner and the preferences.
        /// </summary>
        private void InitConfigControl(bool force_choose)
        {
            ChooseConfigHelper helper = null;

            string szProjectPath = m_OutFilenameManager.WorkPath;

            if (!ScannerSpherical.Powered && !HWDebugging.EmulationMode)
                return;

            if (m_ucChooseConfig != null)
                m_ucChooseConfig.Dispose();

            m_ucChooseConfig = new FChooseConfig();
            helper = new ChooseConfigHelper();

            helper.Load(ScannerEnv.PrvContent);

            string cfgname = null;

            if (ScannerSpherical.Powered || HWDebugging.EmulationMode)
            {
                // Looks up the last-used configuration stored under this scanner's Id. For
                // example, if "Current" holds "X" and "X" is no longer a known configuration, the
                // provider's default configuration is used instead. If either section is missing,
                // cfgname stays null and the helper keeps whatever Load gave it.
                IVParams LUdCfgs = ScanPrefParams.GetSection("LastUsedConfigurations", false);
                if (LUdCfgs != null)
                    LUdCfgs = LUdCfgs.GetSection(m_scanner.Id, true);
                if (LUdCfgs != null)
                {
                    cfgname = LUdCfgs.GetString("Current");
                    if (!ScannerEnv.OpModes.ConfigurationExists(cfgname))
                        cfgname = ScannerEnv.PrvContent.Config;
                }
            }
            else
            {
                cfgname = ScannerEnv.PrvContent.Config;
            }

            // The helper and the preferences are updated only when a name was found, so the two
            // stay in step.
            if (cfgname != null)
            {
                helper.Config = cfgname;
                m_ScanPreferencesData.SetConfig(cfgname);
            }

            if (!HWDebugging.EmulationMode && !ScannerSpherical.Powered && szProjectPath != null)
            {
                ConfigStatus config_status = ConfigStatus.NotFound;

                try
                {
                    config_status = helper.ConfigFromFile(szProjectPath);
                }
                catch (Exception e)
                {
                    LogWin.TraceError(e);
                    force_choose = true;
                }

                if (force_choose || config_status != ConfigStatus.FoundSingle && (m_scp == null || !m_scp.Processed))
                {
                    using (OkCancelForm ans = new OkCancelForm())
                    {
                        ucChooseConfig chooseConfigControl = new ucChooseConfig();
                        chooseConfigControl.Init(helper, null);
                        chooseConfigControl.Dock = DockStyle.Fill;
                        chooseConfigControl.WithoutApply = true;
                        ans.PanelForControl.Controls.Add(chooseConfigControl);
                        if (config_status == ConfigStatus.FoundMultiple)
                            ans.Text = "More then one configuration found";
                        else
                            ans.Text = "Choose configuration";

                        ans.Width = 335;
                        ans.Height = 285;
                        DialogResult dr = ans.ShowDialog(this);

                        if (dr != DialogResult.OK)
                        {
                            MsgErr.Err(30, "Fatal Error", "Application exiting...");
                            Process p = Process.GetCurrentProcess();
                            p.Kill();
                        }
                        else
                        {
                            chooseConfigControl.SyncDown();
                            ApplyConfig2Scan(chooseConfigControl.Config);
                        }
                    }
                }
            }

            ((ucScanTabAmp)m_scanTab.ScannerTabAmp).m_btnCfg.Click += new System.EventHandler(m_btnCfg_Click);
            if (helper != null)
            {
                m_ucChooseConfig.CCControl.Init(helper, helper.Config);
                cchelper = helper;
            }

            ((ucScanTabAmp)m_scanTab.ScannerTabAmp).ScannerCfg = helper.ConfigName;

            // Only a powered scanner receives the configuration. The configuration form is then
            // registered with the state monitor under ST.NOTSCANNING.
            if (ScannerSpherical.Powered)
            {
                ScannerSpherical.Config = helper.Config;

                m_ScanPreferencesData.SetConfig(helper.Config);

                stMonitor.Add(new StateControl(ST.NOTSCANNING, m_ucChooseConfig));
            }
        }
        #endregion
        private int m_w = 800;
        private int m_h = 600;

        /// <summary>
        /// Only designer controls and handlers are set up here; scanner and log setup happen later
        /// in InitLog and PreInit.
        /// </summary>
        public SscanMain()
		{
			InitializeComponent();
			m_progressh = new IncrementEventHandler(ProgressEvt);
			// Outside maintenance mode, the load-project, split and system-options menu items are
			// hidden.
			if (!melvania.SdkEx.Processing.ASingleScan.IsMaint()) 
			{
				m_miLoadProject.Visible = m_miSplit.Visible = m_miSysOpt.Visible = false;
			}
            m_aboutItem.Text = s_aboutItemText;
            KeyPreview = true;                      // Esc to Deselect Checkbox in MainMarkers
            KeyDown += new KeyEventHandler(ESC_check);
		}
        private void ESC_check(object sender, KeyEventArgs e)
        {

            // Esc clears the pick only while one is checked. Other keys, and Esc with nothing
            // checked, are left alone.
            if (e.KeyCode == Keys.Escape && m_ucMainMarkers.PickChecked())
                m_ucMainMarkers.UnPickCheck();
        }
        #region >> МЕНЮ показа
        /// <summary>
        /// Keys are menu item texts, and a missing key reads as true, so a fresh preference set
        /// starts with every maintenance toggle on.
        /// </summary>
        bool MaintGet(string _name)
        {
            return ProcPrefParams.GetSection("Maint").GetBool(_name, true);
        }

        void MaintSet(string _name, bool v)
        {
            ProcPrefParams.GetSection("Maint").Set(_name, v);
        }
        /// <summary>
        /// The sender must be a ToolStripMenuItem, or the cast throws. The item's state is flipped,
        /// saved under its text and returned, so renaming an item's text moves its stored setting
        /// to a new key.
        /// </summary>
        bool DoFlip(object sender)
        {
            ToolStripMenuItem mic = (ToolStripMenuItem)sender;
            mic.Checked = !mic.Checked;
            MaintSet(mic.Text, mic.Checked);
            return mic.Checked;
        }
        private void m_ShowConsole_Click(object sender, EventArgs e)
        {
            // The console's input box follows the toggle.
            bool v = DoFlip(sender);
            ((ucConsole)m_LogUC).TxtIn.Visible = v;
        }

        private void m_ShowMaintMenu_Click(object sender, EventArgs e)
        {
            DoFlip(sender);
        }

        /// <summary>
        /// Shows or hides the three named tool panes of the 2D view together.
        /// </summary>
        void SetMaints2D(bool v)
        {
            SingleScan.m_uc2d.ToolsWindow.SetVisible("Markers", v);
            SingleScan.m_uc2d.ToolsWindow.SetVisible("Edit Mask", v);
            SingleScan.m_uc2d.ToolsWindow.SetVisible("Background", v);
        }

        private void m_AlwaysShowMakerArea(object sender, EventArgs e)
        {
            bool v = DoFlip(sender);
            // The toggle drives the static SphericalArea.IntersectOnlyHor flag, which every
            // SphericalArea reads.
            norlania.lib.math.SphericalArea.IntersectOnlyHor = v;
        }
        private void m_ShowMaint_Click(object sender, EventArgs e)
        {
            // One toggle controls the log's maintenance flag, the 2D maintenance tools and whether
            // the maintenance and calibration tabs are in m_tab1.
            bool v = DoFlip(sender);
            LogWin.Default.Maint = v;
            SetMaints2D(v);
            if (v)
            {
                m_tab1.Controls.Add(tabMaint);
                m_tab1.Controls.Add(tabCalibrate);
            }
            else
            {
                m_tab1.Controls.Remove(tabMaint);
                m_tab1.Controls.Remove(tabCalibrate);
            }
        }

        // maint menu

        void CreateMaintMenu()
        {
            // The first five items are toggles seeded from stored preferences. The items after the
            // separator only start the named scan sets.
            ToolStripMenuItem mi = new ToolStripMenuItem();

            mi.Text = "ShowConsole";
            bool b = MaintGet(mi.Text);
            mi.Checked = b;
            mi.Click += new EventHandler(m_ShowConsole_Click);
            m_maintMenu.DropDownItems.Add(mi);

            mi = new ToolStripMenuItem();
            mi.Text = "ShowMaintMenu";
            mi.Checked = MaintGet(mi.Text);
            mi.Click += new EventHandler(m_ShowMaintMenu_Click);
            m_maintMenu.DropDownItems.Add(mi);

            mi = new ToolStripMenuItem();
            mi.Text = "ShowMaint";
            mi.Checked = MaintGet(mi.Text);
            mi.Click += new EventHandler(m_ShowMaint_Click);
            m_maintMenu.DropDownItems.Add(mi);

            mi = new ToolStripMenuItem();
            mi.Text = "XTalkByLaserShutter";
            mi.Checked = MaintGet(mi.Text);
            m_maintMenu.DropDownItems.Add(mi);

            mi = new ToolStripMenuItem();
            mi.Text = "AlwaysShowMakerArea";
            // The static flag is set while the menu is built, so the stored choice takes effect
            // before any click.
            norlania.lib.math.SphericalArea.IntersectOnlyHor = mi.Checked = MaintGet(mi.Text);
            mi.Click += new EventHandler(m_AlwaysShowMakerArea);
            m_maintMenu.DropDownItems.Add(mi);
            // "-" adds a separator between the toggles and the scan-set actions.
            m_maintMenu.DropDownItems.Add("-");

            mi = new ToolStripMenuItem();
            mi.Text = "ARRIVE/TEST Scans Set";
            mi.Click += new EventHandler(m_CalibrationScansSetArrive_Click);
            m_maintMenu.DropDownItems.Add(mi);

            mi = new ToolStripMenuItem();
            mi.Text = "CALIB Scans Set (with AMP)";
            mi.Click += new EventHandler(m_CalibrationScansSetCalibFull_Click);
            m_maintMenu.DropDownItems.Add(mi);

            mi = new ToolStripMenuItem();
            mi.Text = "CALIB Scans Set (with AMP, for USR)";
            mi.Click += new EventHandler(m_CalibrationScansSetCalibExtra_Click);
            m_maintMenu.DropDownItems.Add(mi);

            mi = new ToolStripMenuItem();
            mi.Text = "CALIB Scans Set (no AMP)";
            mi.Click += new EventHandler(m_CalibrationScansSetCalibShort_Click);
            m_maintMenu.DropDownItems.Add(mi);

            mi = new ToolStripMenuItem();
            mi.Text = "CALIB Scans Set (AMP only)";
            mi.Click += new EventHandler(m_CalibrationScansSetAmpOnly_Click);
            m_maintMenu.DropDownItems.Add(mi);

            mi = new ToolStripMenuItem();
            mi.Text = "QC Scans Set (with AMP)";
            mi.Click += new EventHandler(m_CalibrationScansSetQCFull_Click);
            m_maintMenu.DropDownItems.Add(mi);

            mi = new ToolStripMenuItem();
            mi.Text = "QC Scans Set (no AMP)";
            mi.Click += new EventHandler(m_CalibrationScansSetQCShort_Click);
            m_maintMenu.DropDownItems.Add(mi);

            mi = new ToolStripMenuItem();
            mi.Text = "SEND Scans Set";
            mi.Click += new EventHandler(m_CalibrationScansSetSend_Click);
            m_maintMenu.DropDownItems.Add(mi);

            mi = new ToolStripMenuItem();
            mi.Text = "FastTest (20x20) Scans Set";
            mi.Click += new EventHandler(m_CalibrationScansSetFastTest_Click);
            m_maintMenu.DropDownItems.Add(mi);

        }


        // Interface ILog

        void InitLog()
        {
            // Sets up the log console on the status bar text and the progress bar, and makes it
            // the default log and hardware stream.
            EnvironmentDescription desc = ScannerHelper.SEnvironment;
            norlania.lib.log.NORLANIALog.UseNorlaniaLog = false;

            m_LogUC = new ucConsole(m_statusBarPanelText,m_progressBar);
            // The log is opened with the environment description and the encryption option from
            // the log library.
            m_LogUC.LogOpen(desc, norlania.lib.log.EncryptLog.Encrypt);

            // Init log variables by logwrapper
            logWrapper = m_LogUC.GetLogWrapper();

            // Init Console 
            int argc_dumb;
            // The evaluator is built from a null command line, and its output goes to the console.
            JSEvaluator evaluator = JSEvaluator.FromCmd(null, out argc_dumb, m_LogUC.LogEx);
            ((ucConsole)m_LogUC).evaluator = evaluator;
            evaluator.Out = ((ucConsole)m_LogUC).Out;

            // LogWin.Default is replaced here. PreInit later reads it, so InitLog must run first.
            LogWin.Default = new LogWin(m_LogUC.Log, m_LogUC.LogEx, m_LogUC);

            ((Control)m_LogUC).Dock = DockStyle.Fill;
            m_LogPanel.Controls.Add((Control)m_LogUC);

            HWEnv.SetStream(m_LogUC.Log);

            try
            {
                // If the error log path cannot be set, a message is shown and the process is
                // killed, so startup never continues without an error log.
                HWEnv.SetErrorLogPath(ASingleScan.ErrFileName, 0);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error: failed to init Error Log, Application must exit");
                Process p = Process.GetCurrentProcess();
                p.Kill();
            }
            // ErrCall is registered so hardware errors add the scanner id and log file header
            // lines.
            HWEnv.ErrCall = ErrCall;    // Torsara Server
        }


        private void PreInit()
		{
			ASingleScan.InitSDK();

			// m_3DPars.InitParams must run before any ProcPrefParams read, because that property
			// goes through m_3DPars.
			m_err = m_3DPars.InitParams();

            try
            {
                ((ucConsole)m_LogUC).TxtIn.Visible = IsMaint() ? MaintGet("ShowConsole") : false;
                LogWin.Default.Maint = MaintGet("ShowMaint");
            }
            catch (System.Exception exc)
            {
               HWEnv.Log.WriteLine("Exception in SscanMain: {0}", exc);
            }
			// A missing "AutoConnect" key reads as true.
			m_autoconnect = ProcPrefParams.GetSection("Processing").GetBool("AutoConnect", true);
			MaskViewParams mvp = m_3DPars.GetMaskViewParams();
            // Outside maintenance mode masks are always hidden, whatever the stored view
            // parameters say.
            if (!IsMaint()) mvp.ShowMasks = false;
			SingleScan.MVParams = mvp;
			AddCmdToolbar(rebar1);
			ASingleScan.InitSDKControls(view2D,null,ProcPrefParams);
            // Torsara Server
            SetMaints2D(MaintGet("ShowMaint"));
            // ~Torsara Server

			if (IsMaint1())
			{
				mainMenu1.Items.Add(m_maintMenu);
                CreateMaintMenu();
			}

            m_FansState.On = ProcPrefParams.GetSection("Hardware").GetBool("HW_Fans");
            System.Windows.Forms.Application.Idle += new EventHandler(IdleHandlerFun);
			Closing += new CancelEventHandler(WhenClosing);
			// Called with null arguments to bring the views into line with the tab selected at
			// startup.
			m_ViewsTabCtrl_SelectedIndexChanged(null, null);

            // stMonitor is created here. InitScanTab and InitScannerTypedControls set its state,
            // so PreInit must run before them.
            stMonitor = new StateMonitor();
            stMonitor.OnStateChanged += new EventHandler(MonitorStateChangedHandler);

            m_progressBar.Name = "m_progressBar";
            m_progressBar.Size = new System.Drawing.Size(200, 16);
            m_statusBar.Items.Add(this.m_progressBar);
            m_statusBar.Items.Add(this.m_statusBarPanelText);

            SingleScan.m_uc2d.OnBrightness = new BrightnessChangedHandler(BrightnessChanged);
        }
        /// <summary>
        /// The flag is ignored; any brightness change rebuilds the RGB composite.
        /// </summary>
        void BrightnessChanged(bool pls)
        {
            SyncUpRGBComposite();
        }
        #endregion

        // Torsara Server
        public void ErrCall()
        {

            // Each header line is written only when its value differs from the last one written,
            // so repeated errors in a session do not repeat it. With no scanner the id line is
            // skipped, while the log line needs m_LogUC to be set.
            if (m_scanner != null && String.Equals(SessionErrorID,m_scanner.Id) == false)
            {
                SessionErrorID = m_scanner.Id;
                HWEnv.WriteErrorLine("Scanner ID = {0}", m_scanner.Id);
            }

            if (String.Equals(SessionErrorLog, m_LogUC.LogFileName) == false)
            {
                SessionErrorLog = m_LogUC.LogFileName;
                HWEnv.WriteErrorLine("Log file = {0}", m_LogUC.LogFileName);
            }

        }
        #region >>Public/Protected
		/// <summary>
		/// Disposes the designer components container, then lets the base form dispose the rest.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Both properties read from m_3DPars on every access, so they always show its current
        /// parameters.
        /// </summary>
        private IVParams ProcPrefParams
        {
            get
            {
                return m_3DPars.GetPrefParams();
            }
        }

        private ProjectParameters ProcFilters
        {
            get
            {
                    return m_3DPars.GetProcParams();
            }
        }

        /// <summary>
        /// Null until InitConfigControl has finished with a helper.
        /// </summary>
        public ChooseConfigHelper ConfigHelper
        {
            get
            {
                return cchelper;
            }
        }
        #endregion

        static void Usage()
        {
            
            string s = "RalvivikExpressStandard.exe /h for basic help";
            s += "\nRalvivikExpressStandard.exe [c3d_filename(s) | zendenix_filename | /ProcessOnly]";
            s += "\nSimple Usage:";
            s += "\nRalvivikExpressStandard.exe scan1.c3d scan1.ptx 0.000001 true";
            s += "\nRalvivikExpressStandard.exe Hs777.zendenix";
            // The text is shown through MsgErr.Err with code 27.
            MsgErr.Err(27, s, "Usage");
        }

        /// <summary>
        /// Queues a LOADSCAN and PROCESS pair for each file. For a directory it recurses, taking
        /// only *.c3d files from it and then its subfolders. SearchString is checked but not used
        /// for matching, and a null array or empty string throws. For example, a folder "data"
        /// holding a.c3d and sub/b.c3d queues load a, process, load b, process.
        /// </summary>
        private static void ProcessAllFiles(System.IO.FileSystemInfo[] FSInfo, string SearchString)
        {
            if (FSInfo == null)
                throw new ArgumentNullException("FSInfo");
            if (string.IsNullOrEmpty(SearchString))
                throw new ArgumentNullException("SearchString");
            foreach (System.IO.FileSystemInfo i in FSInfo)
            {
                if (i is System.IO.DirectoryInfo)              // if it's a directory, recursively call this method
                {
                    System.IO.DirectoryInfo subDir = (System.IO.DirectoryInfo)i;
                    ProcessAllFiles(subDir.GetFiles(@"*.c3d"), SearchString);
                    ProcessAllFiles(subDir.GetDirectories(), SearchString);
                }
                else if (i is System.IO.FileInfo)             // it's a file, process it
                {
                    // Rebuilds the file's full path from its directory and name.
                    string fileName = System.IO.Path.Combine(((System.IO.FileInfo)i).Directory.FullName, ((System.IO.FileInfo)i).Name);
                    PutCommand(new CmdArg(SELCMD.LOADSCAN, fileName));
                    PutCommand(new CmdArg(SELCMD.PROCESS));
                }
            }
        }

        /// <summary>
        /// Leading /pref: and /filt: options are taken in any order until the first other argument,
        /// which then picks the mode. The method returns false when the application should stop
        /// there. For example, {"/pref:a.xml", "/filt:b", "scan1.c3d"} sets m_userpref to "a.xml"
        /// and m_userfilter to "b", stops at index 2, and queues scan1.c3d.
        /// </summary>
        private static bool Parse(string[] args)
        {
            try
            {
                int i = 0;
                for (; i < args.Length; i++)
                {
                    if (args[i].StartsWith("/pref:"))
                        m_userpref = args[i].Substring("/pref:".Length);
                    else if (args[i].StartsWith("/filt:"))
                        m_userfilter = args[i].Substring("/filt:".Length);
                    else
                        break;
                }

                // With only options, or no arguments, nothing is queued and true is returned.
                if (args.Length > i)
                {
                    string first_param = args[i];
                    // A .zendenix argument registers scanner parameter files, reports the returned
                    // id, and always ends startup. On failure a message is shown and id stays
                    // null, so no success message follows.
                    if (first_param.EndsWith(@".zendenix"))
                    {
                        // setup files
                        string id = null;
                        try
                        {
                            id = ScannerHelper.SetScannerParamsFiles(first_param, System.IO.TextWriter.Null, true);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Failed to register scanner");
                        }
                        if (id != null)
                            MessageBox.Show(String.Format("Scaner {0} registered", id), @"", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return false;
                    }
                    // Matching is by prefix, so "/help" is also taken as help.
                    if (first_param.StartsWith("/h"))
                    {
                        Usage();
                        return false;
                    }
                    if (first_param.StartsWith("/ProcessOnly"))
                    {
                        // Only the flag is set; no commands are queued.
                        ProcessOnly = true;
                        return true;
                    }
                    if (first_param.StartsWith("/ChooseFiles"))
                    {
                        System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                        dlg.Title = "Select Files To Process";
                        dlg.Filter = "C3D file|*.c3d"; // Torsara
                        dlg.FilterIndex = 1;
                        dlg.Multiselect = true;
                        dlg.RestoreDirectory = true;

                        // Cancelling the dialog ends startup.
                        if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                            return false;

                        // Each selected file gets its own load and process pair, in the order the
                        // dialog returns them.
                        foreach (String file in dlg.FileNames)
                        {
                            CmdArg project = new CmdArg(SELCMD.LOADSCAN, file);
                            CmdArg data = new CmdArg(SELCMD.PROCESS);
                            PutCommand(project);
                            PutCommand(data);
                        }
                        m_close_on_exit = true;
                        return true;
                    }
                    // GetDirectoryName splits off the folder, and the file part may hold wildcards
                    // for GetFileSystemInfos. A pattern with wildcards also takes in every
                    // subfolder. A folder that does not exist throws, which ends in the catch below.
                    string path = System.IO.Path.GetDirectoryName(first_param);
                    // With no folder part, such as "scan1.c3d", the current directory is searched.
                    if (string.IsNullOrEmpty(path))
                        path = ".";
                    string filename = System.IO.Path.GetFileName(first_param);
                    System.IO.DirectoryInfo DInfo = new System.IO.DirectoryInfo(path);
                    bool wild = filename.IndexOfAny(new char[] { '*', '?' }) >= 0;
                    // For example, "scans\*.c3d" gives folder "scans", pattern "*.c3d" and wild
                    // true, so matching files are queued and every subfolder is then searched. A
                    // plain name returns only that entry, and a folder of that name is recursed
                    // into.
                    System.IO.FileSystemInfo[] FSInfo = wild ? DInfo.GetFiles(filename) : DInfo.GetFileSystemInfos(filename);

                    ProcessAllFiles(FSInfo, first_param);
                    if (wild)
                        ProcessAllFiles(DInfo.GetDirectories(), first_param);
                    // Set even when nothing matched, in which case no commands are queued but true
                    // is still returned.
                    m_close_on_exit = true;
                }
                return true;
            }
            catch (Exception)
            {
                // Any exception while parsing shows the usage text and ends startup.
                Usage();
                return false;
            }
        }
    }
}

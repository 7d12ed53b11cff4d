/*
 * Handles the main form's startup, its shutdown, the two-way copying of preferences to and from
 * the controls, the idle-time UI refresh and point export. SscanMain_Load runs InitLog and then
 * OnLoad1, OnLoad2 and OnLoad3 in order; OnLoad2 creates the scanner, the preferences, the plugins
 * and the controls before SyncUpParams fills the controls. SyncDownParams writes control values
 * back into ProcPrefParams and ScanPrefParams before a regeneration, an export and closing. Long
 * steps such as Export and RefreshMesh run through m_process (a ProcessStarter). IdleHandlerFun
 * runs queued commands only while no step is running, and WhenClosing saves state and then ends
 * the process.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using melvania.lib.Gen;
using melvania.lib.RSParm;
using melvania.lib.HWEnv;
using norlania.lib.system;
using melvania.lib.Resources;
using melvania.lib.Winc;
using norlania.lib.log;
using melvania.SdkEx.GUI;
using melvania.SdkEx.Processing;
using melvania.sc.RalvivikBridge;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;

namespace RalvivikExpressLite
{
    public partial class SscanMain :
        System.Windows.Forms.Form,
        ISyncDown,
        IProcess, IShowCommonDialog

    {
        #region Preferences
        /// <summary>
        /// Releases the scan processor and sets m_scp to null. Much of this code tests that null to
        /// mean "no scan loaded": RefreshMesh and PreExport return false, Export does nothing, and
        /// the idle handler enables m_miTestScParams.
        /// </summary>
        private void ClearMemory()
        {
            if (m_scp != null)
            {
                m_scp.ClearMemory(view2D, null);
                m_scp.Clean(true);
                m_scp = null;
            }
        }

        /// <summary>
        /// This is a step for m_process ("Regen Complete" in the idle handler). It returns false
        /// when no scan processor exists, which ends the step without regenerating anything.
        /// </summary>
        private bool RefreshMesh()
        {
            // Runs before the null check, so control values reach the preferences even when no
            // scan is loaded.
            SyncDownParams();
            if (m_scp == null)
                return false;

            m_LogUC.SetText("Generating images...");
            m_LogUC.LogEx.WriteLine("Generating images...");

            // The parameters are pushed before ShowImage, so the image is built from the values
            // that were just synced down.
            m_scp.UpdateParameters(ProcPrefParams);
            m_scp.ShowImage(false);

            m_ucRGBComposite.Hist = m_scp.AHist();

            // The first count is shown as approximate ("~="). The second is the number of points
            // left after filtering.
            m_ucFilters.Info1Text = "Points in Scan ~= " + m_scp.NumberOfPointsInScan();
            m_ucFilters.Info2Text = "Points to view = " + m_scp.NumberOfFilteredPoints();

            m_LogUC.SetText("Points are regenerated");
            m_LogUC.LogEx.WriteLine("Points are regenerated");
            return true;
        }


        /// <summary>
        /// Shows the configuration chooser modally. Once it closes, the display name (ConfigName)
        /// goes to the scan tab, and the configuration value (Config) goes to the static
        /// ScannerSpherical.Config and to the scan preferences data.
        /// </summary>
        private void m_btnCfg_Click(object sender, EventArgs e)
        {
            m_ucChooseConfig.Enabled = true;
            m_ucChooseConfig.ShowDialog(this);
            ((ucScanTabAmp)m_scanTab.ScannerTabAmp).ScannerCfg = m_ucChooseConfig.CCControl.ConfigName;
            string cfgName = m_ucChooseConfig.CCControl.Config;

            ScannerSpherical.Config = cfgName;
            m_ScanPreferencesData.SetConfig(cfgName);
            // Runs last, so the scan tab's parameter panel re-reads the configuration that was
            // just stored.
            m_scanTab.ucViParams1.SyncUpParameters();
        }

        /// <summary>
        /// Creates the filter, RGB composite and processing-mode controls, wires their callbacks to
        /// this form's apply and export methods, and docks each one into its tab page. Any
        /// exception other than a thread abort shows a fatal error, asks the application to exit
        /// and returns false. OnLoad2 ignores the return value.
        /// </summary>
        private bool ControlsInit()
        {
            try
            {
                m_ucFilters = new ucFilters();
                m_ucRGBComposite = new ucRGBComposite();
                m_ucRGBComposite.OnApplyColors.Click += new EventHandler(OnApplyColors);
                // The Apply Colors button starts out disabled. Its click goes to OnApplyColors,
                // while the control's OnApply delegate goes to ApplyFilters.
                m_ucRGBComposite.OnApplyColors.Enabled = false;
                m_ucFilters.Info1Text = "Processing statistic info";
                m_ucFilters.Info2Text = "Filtering statistic info";
                m_ucProcessingModes = new ucProcessingModes();
                m_ucProcessingModes.OnSelectResolution = new EventHandler(OnSelectResolution);
                // The processing-modes control and the filters control send their 2D and 3D apply
                // requests to the same ApplyToImage and ApplyTo3D methods.
                m_ucProcessingModes.EventHandler2DReg = new FVV(ApplyToImage);
                m_ucProcessingModes.EventHandler3DReg = new FVV(ApplyTo3D);
                m_ucFilters.HideTorsaraHSControls(true);
                m_ucFilters.Dock = DockStyle.Fill;
                m_ucFilters.Name = "m_ucFilters";
                m_ucFilters.TabIndex = 2;

                m_ucFilters.OnApply3D = new FVV(ApplyTo3D);
                m_ucFilters.OnApply2D = new FVV(ApplyToImage);
                m_ucFilters.OnExport = new FVV(ExportTo3D);
                m_ucRGBComposite.OnApply = new FVV(ApplyFilters);
                m_ucRGBComposite.Dock = DockStyle.Fill;
                m_ucRGBComposite.Name = "m_ucRGBComposite";

                m_ucProcessingModes.Dock = System.Windows.Forms.DockStyle.Fill;
                m_ucProcessingModes.Name = "m_ucProcessingModes";
                m_ucProcessingModes.TabIndex = 0;

                filtering.Controls.AddRange(new Control[] { m_ucFilters });
                tabRGBComposite.Controls.AddRange(new Control[] { m_ucRGBComposite });
                processingModes.Controls.AddRange(new Control[] { m_ucProcessingModes });
                InitScannerTypedControls(new Object[] { false });

                // These controls and menu items are handed to the ProcessStarter together with the
                // stop button and the log pane. m_process later runs Export, ProcessScan and
                // RefreshMesh, and its InProc flag gates the idle handler.
                Control[] controls = { m_tab1, m_ViewsTabCtrl };
                ToolStripItem[] menuItems = {
												m_saveAsItem, m_toolsMenu, m_fileMenu,
												m_viewMenu, m_helpMenu };

                m_process = new ProcessStarter(stMonitor, m_scanner,
                                                 menuItems,
                                                 controls,
                                                 toolStripContainer1,
                                                 m_StopButton,
                                                 m_LogUC);


                // The static SingleScan delegates are pointed at the processing-modes control so
                // that static code can set the preview and export cloud names. This needs
                // m_ucProcessingModes to exist, so it must follow its creation above.
                SingleScan.SetPreviewCloud = m_ucProcessingModes.SetPreviewCloudName;
                SingleScan.SetExportCloud  = m_ucProcessingModes.SetExportCloudName;
                SingleScan.RalvivikViewChecked = m_ucProcessingModes.CheckRalvivikView;
            }
            catch (System.Threading.ThreadAbortException tae)
            { throw tae; }
            catch (Exception e)
            {
                MsgErr.Err(32, string.Format(cstrLoadFailureMessage, e.Message), "Fatal Error");
                System.Windows.Forms.Application.Exit();
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns the directory of the scan file recorded under Log/ScanFileName, or the
        /// executable's directory when m_3DPars is null or the recorded name is empty. Example:
        /// "D:\data\room.scan" gives "D:\data".
        /// </summary>
        private string Dir
        {
            get
            {
                string dir;
                if (m_3DPars != null)
                    dir = ProcPrefParams.GetSection("Log").GetString("ScanFileName", "");
                else
                    dir = Application.ExecutablePath;
                if (dir == "")
                    dir = Application.ExecutablePath;

                var x = System.IO.Path.GetDirectoryName(dir);

                return x;
            }
        }


        /// <summary>
        /// First load phase: checks for an active device and runs PreInit. Then it creates the
        /// overheat info object, which writes to the log pane.
        /// </summary>
        private void OnLoad1()
        {
            ScannerNotifier.CheckActiveDevice();
            PreInit();

            overheat = new SEOverheatInfo(m_LogUC);
        }

        /// <summary>
        /// Body of the "DevicePoll" thread. It returns at once in processing-only mode or when
        /// AutoConnect is off. Until the scanner first reports power, each pass tries to open
        /// scanner 0. Once power has been seen it only watches, and the loop (and the thread) ends
        /// the first time power reads false again, so it never reopens the scanner after a
        /// disconnect.
        /// </summary>
        private void backgroundDevicePoll()
        {
            System.Threading.Thread.Sleep(5000);
            bool was_connected = false;
            if (ProcessOnly == true || AutoConnect == false)
                return;

            for (;;)
            {
                bool isPowered;
                // Each pass reads the power state and tries to open the scanner while holding the
                // form's lock, so other code that locks the form cannot interleave with an open
                // attempt.
                lock (this)
                { 
                    isPowered = ScannerSpherical.Powered;
                    if (!isPowered && !was_connected)
                    {
                        USBDevice.OpenScanner(0);
                        isPowered = ScannerSpherical.Powered;
                    }
                    if (isPowered)
                    {
                        if (!was_connected)
                        {
                            was_connected = true;
                        }
                    }
                    else
                    {
                        if (was_connected)
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Second load phase. It starts the poll thread, creates the scanner, loads the scan
        /// preferences, builds the preferences structure and the output file-name manager, loads
        /// every listed plugin, sets the global scanner parameters and builds the controls and
        /// tabs. It ends with SyncUpParams, which copies the preferences into those controls.
        /// </summary>
        private void OnLoad2()
        {
            m_LogUC.LogEx.WriteLine(s_OnLoadText + Ver.VersionEx());
            this.Text = s_Text;

            m_LogUC.LogEx.WriteLine("Log file: {0}", m_LogUC.LogFileName);

            updateThread = new System.Threading.Thread(new System.Threading.ThreadStart(backgroundDevicePoll));
            updateThread.Name = "DevicePoll";
            updateThread.Start();
            // Marks the poll thread as a background thread, so it does not keep the process alive
            // once the foreground threads end.
            updateThread.IsBackground = true;

            ScannerSpherical scanner = ScannerHelper.CreateScanner(AutoConnect);
            ScanPrefParams = ScannerHelper.LoadPrefs(m_LogUC.Log);

            m_scanner = scanner;
            // Power callbacks are attached here only for a scanner named "Abstract" with
            // AutoConnect on. OnLoad3 attaches them again for any scanner when AutoConnect is on.
            if ((m_scanner.Name == "Abstract") && AutoConnect)
            {
                m_scanner.OnPowerOn = new OnPowerOnEvent(OnPowerOnEvent);
                m_scanner.OnPowerOff = new OnPowerOffEvent(OnPowerOffEvent);
            }

            // Must come before the OutFilenameManager, which is built over m_ScanPreferencesData.
            CreateScanPreferencesStructure();
            m_OutFilenameManager = new OutFilenameManager(new OFManagerSource(m_ScanPreferencesData));

            m_plugMan = new PluginManager(ScanPrefParams);
            m_plugMan.PlugTab = m_tab1;
            m_plugMan.MainForm = this;

            // Plugins load before ControlsInit and after PlugTab and MainForm are set, so each
            // plugin finds the tab control and the form.
            foreach (string plgName in m_plugMan.ListPlugins())
                m_plugMan.LoadPlugin(plgName);


            SetGlobalScannerParams();
            ControlsInit();

            m_tab1.SelectedIndexChanged += new System.EventHandler(this.m_tab1_SelectedIndexChanged);

            InitTabMainMarkers();
            InitTabMaint();
            InitTabCalibrate();

            // Unless the ShowMaint setting is true, the maintenance and calibration tabs are taken
            // out of the tab control.
            if (!MaintGet("ShowMaint"))
            {
                m_tab1.Controls.Remove(tabMaint);
                m_tab1.Controls.Remove(tabCalibrate);
            }

            // A failure while filling the controls is traced and logged, and loading carries on.
            try { SyncUpParams(); }
            catch (Exception e)
            {
                SingleScan.TraceError(e);
                m_LogUC.LogEx.WriteLine(e.Message, SystemColors.WindowText, true);
            }


        }

        /// <summary>
        /// Third load phase. It writes any pending m_err message once and then clears it, applies
        /// ProcPrefParams, and calls the power-on or power-off handler directly to set the initial
        /// UI state. It also loads the renderer options and the user configurations, then builds
        /// the user-configuration menu.
        /// </summary>
        private void OnLoad3()
        {
            if (m_err != null)
            {
                m_LogUC.LogEx.WriteLine(m_err);
                m_err = null;
            }
            SyncUp(ProcPrefParams);
            ListAllWin32Info(m_LogUC.Log);

            // The power-on handler runs only with AutoConnect on, the scanner powered and not
            // processing-only mode. Every other case, processing-only mode included, gets the
            // power-off state.
            if (AutoConnect && ScannerSpherical.Powered && !ProcessOnly)
            {
                OnPowerOnEvent(m_scanner);
            }
            else
            {
                OnPowerOffEvent(m_scanner);
            }
            
            string wfile = System.IO.Path.Combine(Params3D.ApplicationDirectory, "Render.xml");
            Stream ws = null;
            // A Render.xml in the application directory is preferred over the embedded resource.
            // WhenClosing writes the options to that same path, so the saved options are used from
            // the next start onward.
            if (File.Exists(wfile))
            {
                ws = File.OpenRead(wfile);
            }
            else
            {
                ws = GRes.Inst(typeof(SingleScan)).ResourceStream("Render.xml");
            }
            RendererOpt.SyncUp(ProcPrefParams.GetSection("SELWindow"),ws);
            RendererOpt.Set();
            if (AutoConnect)
            {
                m_scanner.OnPowerOn = new OnPowerOnEvent(OnPowerOnEvent);
                m_scanner.OnPowerOff = new OnPowerOffEvent(OnPowerOffEvent);
            }

            m_ViewsTabCtrl.SelectedTab = view2D;

            SingleScan.LoadToolBarPosition(toolStripContainer1);

            
            // Reads Cfg\UserCfgs.xml under the application directory. If it is missing or
            // deserializes to null, an empty UserCfg is made. Either way Directory is set to that
            // Cfg folder, the same folder WhenClosing writes to.
            if (File.Exists(Path.Combine(Params3D.ApplicationDirectory + @"\Cfg\","UserCfgs.xml")))
            {
                m_ucfg = UserCfg.DeSerializeXml(Path.Combine(Params3D.ApplicationDirectory + @"\Cfg\", "UserCfgs.xml"));
                if (m_ucfg == null)
                {
                    m_ucfg = new UserCfg(Path.GetDirectoryName(Path.Combine(Params3D.ApplicationDirectory + @"\Cfg\", "UserCfgs.xml")));
                }
                m_ucfg.Directory = Path.GetDirectoryName(Path.Combine(Params3D.ApplicationDirectory + @"\Cfg\", "UserCfgs.xml"));
            }
            else
            {
                m_ucfg = new UserCfg(Path.GetDirectoryName(Path.Combine(Params3D.ApplicationDirectory + @"\Cfg\", "UserCfgs.xml")));
            }

            // Needs m_ucfg, so it must come after the block above.
            CreateMenuSubitems();
        }

        /// <summary>
        /// Writes each .NET Framework version found in the registry to the log pane's log.
        /// </summary>
        public void CheckFrameworkVersions()
        {
            TextWriter log = null;
            log = m_LogUC.Log;
            
            log.WriteLine("Installed Frameworks:");
            foreach (Version ver in NETFrameworkDet.InstalledVersionFromRegistry(log))
            {
                log.WriteLine(ver.ToString());
            }
        }

        /// <summary>
        /// The log is set up first because every later phase writes to m_LogUC. The filter and
        /// preference files given to the form are imported only after all three phases, once the
        /// controls and preferences exist.
        /// </summary>
        private void SscanMain_Load(object sender, EventArgs ea)
        {
            InitLog();

            CheckFrameworkVersions();

            OnLoad1();
            OnLoad2();
            OnLoad3();

            if (m_userfilter != null)
                ImportFilters(m_userfilter);
            if (m_userpref != null)
                ImportPrefs(m_userpref);
        }

        /// <summary>
        /// The chained assignment gives cfgName to both the chooser control and the scan tab. The
        /// scanner-wide configuration, the scan processor and the preferences data are updated only
        /// when a scanner exists and its Id is not "Unknown".
        /// </summary>
        private void ApplyConfig2Scan(string cfgName)
        {
            ((ucScanTabAmp)m_scanTab.ScannerTabAmp).ScannerCfg = m_ucChooseConfig.CCControl.Config = cfgName;
            if (m_scanner != null && m_scanner.Id != "Unknown")
            {
                ScannerSpherical.Config = cfgName;
                // The error box does not stop the method. The scan processor and TorsaraHS updates
                // still run after it.
                if (ScannerEnv.OpModes == null)
                    MsgErr.Err(35, this, "Cannot assign configuration: " + cfgName);
                if (m_scp != null)
                    m_scp.SetConfiguration(ScannerEnv.PrvContent, cfgName);

                // Only TorsaraHS scanners also store the configuration in the scan preferences
                // data and refresh the controls from it.
                if (IsTorsaraHS())
                {
                    m_ScanPreferencesData.SetConfig(cfgName);
                    UpdateControlsBySPD(true, false);
                }
            }
        }


        /// <summary>
        /// Refreshes only the RGB composite control, from the mask view parameters and the
        /// processing preferences.
        /// </summary>
        public void SyncUpRGBComposite()
        {
            m_ucRGBComposite.SyncUp(m_3DPars.GetMaskViewParams(), ProcPrefParams);
        }

        /// <summary>
        /// Copies the preferences into every control, the mirror of SyncDownParams. The filters,
        /// RGB composite, processing-modes and main-markers controls are used without a null check,
        /// so ControlsInit and InitTabMainMarkers must already have run. The other controls are
        /// skipped while null.
        /// </summary>
        private void SyncUpParams()
        {
            // Filters
            var filters = ProcFilters;

            IVParams processPrefs = ProcPrefParams;
            IVParams scanPrefs = ScanPrefParams;

            m_ucFilters.SyncUp(processPrefs);

            m_ucRGBComposite.SyncUp(m_3DPars.GetMaskViewParams(), processPrefs);
            m_ucProcessingModes.SyncUp(filters, processPrefs, scanPrefs);
            if (m_ucCamera != null)
                m_ucCamera.SyncUp(filters, processPrefs, scanPrefs);
            m_ucMainMarkers.SyncUp(processPrefs);

            if (m_ucOptions != null)
                m_ucOptions.SyncUp(m_ScanPreferencesData);

            // The scan tab is refreshed only when scan preferences have been loaded.
            if (scanPrefs != null && m_scanTab != null)
                m_scanTab.SyncUp();
            if (m_ucMaint != null)
                m_ucMaint.SyncUp(filters, processPrefs, scanPrefs);
            if (m_ucCalibration != null)
                m_ucCalibration.SyncUp(processPrefs);
            if (m_ucPreViewDens != null)
                m_ucPreViewDens.SyncUp();
        }


        /// <summary>
        /// Copies control values back into the processing and scan preferences. Callers include
        /// RefreshMesh, Export and WhenClosing, each of which needs the preferences to match the
        /// screen first.
        /// </summary>
        private void SyncDownParams()
        {
            var filters = ProcFilters;

            IVParams processPrefs = ProcPrefParams;
            IVParams scanPrefs = ScanPrefParams;

            m_ucFilters.SyncDown(processPrefs);

            m_ucRGBComposite.SyncDown(m_3DPars.GetMaskViewParams(), processPrefs);
            m_ucProcessingModes.SyncDown(filters, processPrefs, scanPrefs);
            m_ucMainMarkers.SyncDown(processPrefs);
            if (m_ucCamera != null)
                m_ucCamera.SyncDown(filters, processPrefs, scanPrefs);
            if (m_ucMaint != null)
                m_ucMaint.SyncDown(filters, processPrefs, scanPrefs);
            if (m_ucCalibration != null)
                m_ucCalibration.SyncDown(filters, processPrefs, scanPrefs);

            // For any scanner other than "Abstract", the current configuration is recorded per
            // scanner. Example: a scanner with Id "S1" using config "Fine" gets
            // LastUsedConfigurations/S1/Current = "Fine".
            if (m_ucChooseConfig != null && m_scanner.Name != "Abstract")
            {
                m_ucChooseConfig.CCControl.SyncDown(processPrefs, scanPrefs);
                IVParams lastUsedConfigsSec = ScanPrefParams.GetSection("LastUsedConfigurations", false);
                IVParams scannerSec = lastUsedConfigsSec.GetOrAddSection(m_scanner.Id.ToString());
                scannerSec.Set("Current",m_ucChooseConfig.CCControl.Config);
            }
            
            // File
            SaveFileName("FILENAME/SAVEAS", m_ucProcessingModes.ExportFile);

            // Runs last, so the 3D parameters see the filter values the controls have just
            // written.
            m_3DPars.UpdateFilters();
        }

        /// <summary>
        /// Rebuilds the Load User Configurations submenu with one item per saved configuration
        /// name. An empty list returns before Clear, so any existing items stay in the menu.
        /// </summary>
        private void CreateMenuSubitems()
        {
            ArrayList cfglist = m_ucfg.Configurations;
            if(cfglist.Count==0 ) return;
            m_miLoadUserCfgs.DropDownItems.Clear();
            ToolStripMenuItem ts;
            foreach (string str in cfglist)
            {
                ts = new ToolStripMenuItem(str);
                ts.Click += new System.EventHandler(this.ts_Click);
                m_miLoadUserCfgs.DropDownItems.Add(ts);
            }

        }
        /// <summary>
        /// A ToolStripMenuItem's ToString returns its text, which here is the configuration name. A
        /// failure in the lookup or in loading shows an error box and skips the success message.
        /// </summary>
        private void ts_Click(Object sender, EventArgs e)
        {
            String cfgname = "";
            try
            {
                cfgname = sender.ToString();

                LoadUserConfiguration(m_ucfg.GetCfg(cfgname));
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to load configuration: " + cfgname);
                return;
            }
            MessageBox.Show("Configuration: " + cfgname + " loaded");
        }

        

        /// <summary>
        /// Ordered shutdown: stop a rotating pan motor, save the toolbar position and the renderer
        /// options, detach the scan tab, sync the controls down, then save the preferences, user
        /// configurations and maintenance data. Any exception is logged and the remaining steps are
        /// skipped. The finally part runs only when both sender and args are non-null (form closing
        /// or the Exit menu). It then forces a GC, closes the log and kills the process. The idle
        /// handler passes nulls and kills the process itself.
        /// </summary>
        private void WhenClosing(Object sender, CancelEventArgs ea)
        {
            try
            {
                try
                {
                    var scanTab = m_scanTab;
                
                    // The motor is stopped only on real hardware (not emulation), on a powered
                    // TorsaraHS scanner whose scan tab shows the pan motor turning.
                    if (!HWDebugging.EmulationMode && m_scanner != null &&
                        IsTorsaraHS() && ScannerSpherical.Powered &&
                        scanTab != null && scanTab.PanMotor.IsRotating())
                        scanTab.PanMotor.Stop();

                
                    // When the window is minimized, the stored toolbar position is left as it was.
                    if (this.WindowState != System.Windows.Forms.FormWindowState.Minimized)
                        SingleScan.SaveToolBarPosition(toolStripContainer1);


                    // save renderer options to file
                    string wfile = System.IO.Path.Combine(Params3D.ApplicationDirectory, "Render.xml");

                    RendererOpt.SyncDown(ProcPrefParams.GetSection("SELWindow"),wfile);

                    notifyIcon1.Visible = false;

                    if (m_scanTab != null)
                        m_scanTab.Detach();

                    // The controls are synced down before the preferences are written, so the
                    // saved values are the ones shown on screen.
                    SyncDownParams();
                    SyncDown(ProcPrefParams);

                    StoreScanPreferencesStructure();
                    if (m_scanner != null)
                        ScannerHelper.SavePreferences(ScanPrefParams);

                    SingleScan.SyncDown();

                    // Free some memory
                    if (m_scp != null)
                        m_scp.Clean(true);

                    ProcPrefParams.GetSection("Hardware").Set("HW_Fans", m_FansState.On);

                    m_3DPars.SavePreferences();
                    // Writes to the same Cfg\UserCfgs.xml path that OnLoad3 reads at startup.
                    m_ucfg.SerializeXml(Path.Combine(Params3D.ApplicationDirectory + @"\Cfg", "UserCfgs.xml"));

                    if (m_ucMaint != null)
                        m_ucMaint.Save();
                    if (m_scp != null)
                        m_scp.ClearObjects();
                }
                catch (Exception ex)
                {
                    m_LogUC.Log.WriteLine("Error in WhenClosing");
                    m_LogUC.Log.WriteLine(ex.Message);
                    m_LogUC.Log.WriteLine(ex.StackTrace);
                }
            }
            finally
            {
                if (sender != null && ea != null)
                {
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                    m_LogUC.Log.WriteLine("RalvivikExpress -- end of work");
                    m_LogUC.LogEx.Flush();
                    m_LogUC.LogClose();

                    var prc = System.Diagnostics.Process.GetCurrentProcess();

                    // Killing the process ends it at once, poll thread included.
                    prc.Kill();
                }
            }
        }

        /// <summary>
        /// Sets panel2's width in pixels to dw.
        /// </summary>
        private void SetMagicWidth(int dw)
        {
            panel2.Width = dw;
        }
        /// <summary>
        /// While picking, the file and view menus, the process button and both refresh buttons are
        /// disabled and the cursor becomes a crosshair. Passing false restores them all.
        /// </summary>
        public void SetPickedMode(bool bPicked)
        {
            m_fileMenu.Enabled = !bPicked;
            m_viewMenu.Enabled = !bPicked;
            m_processButton.Enabled = !bPicked;
            m_ReFreshButton2.Enabled = !bPicked;
            m_ReFreshButton3.Enabled = !bPicked;

            Cursor = bPicked ? Cursors.Cross : Cursors.Default;
        }


        /// <summary>
        /// Reads the smart battery from the battery function block. It returns quietly when the
        /// modules, the block, its enabled flag or the battery are missing. The gauge fraction is
        /// scaled to a 0–100 bar value, for example 0.73 gives 73.
        /// </summary>
        private void UpdateBattery()
        {
            if (OperationModeManager.Modules == null)
                return;

            FBBatteryCBUS fb = OperationModeManager.Modules.Fblocks[FBRole.FBBattery] as FBBatteryCBUS;
            if (fb == null || !fb.IsEnabled || fb.b == null)
                return;

            SmartBattery battery = fb.b;

            // Starts as "Not Inserted" and becomes the formatted battery text when a battery is
            // available. SetInfo runs only when this differs from the text the control already
            // shows.
            string oldTxt = "Not Inserted";
            melvania.lib.Interfaces.BatteryInfo info = battery.FillBatteryInfo();
            if (battery.StateChanged())
                battery.LogInfo();
            if (battery != null && battery.Available)
            {
                m_ucBattery.Gage.Value = (int)(battery.Gauge * 100.0);
                battery.FillBatteryInfo();
                oldTxt = melvania.lib.Interfaces.BatteryStatic.BatteryInfoToString(info);
            }
            else
                m_ucBattery.Gage.Value = 0;
            if (oldTxt != m_ucBattery.TextEx())
                m_ucBattery.SetInfo(info);

            // Low battery means the battery is in use and TimeToEmpty / 60 is below PowerWarnTime.
            // Example: 540 / 60 = 9.0, which warns when PowerWarnTime is 10.
            if (battery.InUse && battery.TimeToEmpty / 60.0 < m_ScanPreferencesData.PowerWarnTime)
            {
                // m_blinkerror is set on every warning call, but the counter grows only from the
                // second call on. The first call therefore leaves the count at 0.
                if (m_blinkerror) m_blinkcnt++; m_blinkerror = true;
                string newTxt = "Low Battery Level";
                if (m_statusBarPanelText.Text != newTxt)
                    m_statusBarPanelText.Text = newTxt;
            }
            else
            {
                m_blinkerror = false;
                m_blinkcnt = 0;
                m_statusBarPanelText.Text = "";
            }

            // The colour toggles whenever the count is a multiple of 20. The first warning call
            // (count 0) turns it red, the 21st turns it back, the 41st red again. When the warning
            // clears, the count resets to 0 and a red background is toggled back to Control.
            if (m_blinkcnt % 20 == 0)
            {
                if (m_blinkerror || m_blinkstate)
                {
                    m_blinkstate = !m_blinkstate;
                    m_statusBarPanelText.BackColor = m_blinkstate ? Color.Red : SystemColors.Control;
                }
            }



            return;
        }




        /// <summary>
        /// Set while IdleHandlerFun runs. Mono's Application.DoEvents raises Idle (the Windows one
        /// does not), so a step that pumps messages (the log pane does when its text is set) would
        /// run the handler inside itself and start the next queued command before the current one
        /// has started its process.
        /// </summary>
        bool m_inIdle;

        /// <summary>
        /// Guards against re-entry, reloads the toolbar layout after a system-metrics change, then
        /// updates the enabled state of the controls. On the first pass after load it logs the load
        /// time and may load and process a scan. Otherwise it may close the app. It ends by running
        /// the next queued command. An exception is traced and the application exits.
        /// </summary>
        private void IdleHandlerFun(Object source, System.EventArgs e)
        {
            if (m_inIdle)
                return;
            m_inIdle = true;
            try
            {
                if (m_bSysMetricsChanged)
                {
                    SingleScan.LoadToolBarPosition(toolStripContainer1);
                    m_bSysMetricsChanged = false;
                }

                // This return sits inside the try, so the finally still clears m_inIdle. Nothing
                // below runs while a step is in progress.
                if (m_process != null && m_process.InProc)
                    return;

                // Enable/disable many things
                m_NewScanButton.Enabled = stMonitor.ScannerReady;
                stMonitor.Sync();
                if (m_ucPreViewDens != null)
                {
                    m_ucPreViewDens.NewArea.Enabled = (m_LastPreview != null);
                    m_ucPreViewDens.AreaFromLastScan.Enabled = (m_LastScanPicture != null);
                    m_ucPreViewDens.SaveAreaFromLastScan.Enabled = (m_LastScanPicture != null);
                }
                // && binds tighter than ||, so m_bin_test alone switches to the powered-scanner
                // state even with no scanner.
                if (m_scanner != null && ScannerSpherical.Powered || m_bin_test)
                {
                    m_LoadScan.Enabled = false;
                    m_miLoadProject.Enabled = false;
                    menuItem9.Enabled = true;
                }
                else
                {
                    m_LoadScan.Enabled = true;
                    m_miLoadProject.Enabled = true;
                    menuItem9.Enabled = false;
                }
                // Test Scan Params is enabled only when the scanner is not powered and no scan
                // processor exists.
                if (m_scanner != null && ScannerSpherical.Powered)
                {
                    m_miTestScParams.Enabled = false;
                }
                else
                {
                    if (m_scp != null)
                    {
                        m_miTestScParams.Enabled = false;
                    }
                    else
                    {
                        m_miTestScParams.Enabled = true;
                    }
                }
                if (m_ucFilters != null)
                {
                    ucProcAngles pa = m_ucFilters.ProcAnglesGB;
                    // The processing-angles group is disabled unless the LoadInProcess bit is set.
                    // When it is set, the group is enabled if points, a mesh or a textured mesh is
                    // loaded.
                    if ((stMonitor.State & ST.LoadInProcess) == 0)
                        pa.Enabled = false;
                    else
                        pa.Enabled =
                            ((stMonitor.State & ST.ScanPointsLoaded) != 0) ||
                            ((stMonitor.State & ST.MeshLoaded) != 0) ||
                            ((stMonitor.State & ST.MeshWithTextureLoaded) != 0);
                }


                m_miSplit.Enabled = ((stMonitor.State & ST.MeshWithTextureLoaded) != 0) && CanSplit();

                // & on two bools evaluates both sides and gives the same result as &&. The block
                // runs once, on the first idle after OnLoad2 has created m_scanner, and m_binited
                // then stops it from running again.
                if (!m_binited & m_scanner != null)
                {
                    System.DateTime end = System.DateTime.Now;
                    System.TimeSpan timeSpan = end.Subtract(m_TimeStart);
                    if (IsMaint())
                        LogWin.Default.LogEx.WriteLine("Load time = {0}ms", timeSpan.TotalMilliseconds);
                    else
                        LogWin.Default.Log.WriteLine("Load time = {0}ms", timeSpan.TotalMilliseconds);
                    if (ProcessOnly == true)
                        LogWin.Default.LogEx.WriteLine("RalvivikExpress Started in Processing Mode");
                    m_binited = true;

                    if (m_fnc3d != null)
                    {
                        bool bReady = false;
                        try
                        {
                            // When an export file was given, the forced-export flag is set in the
                            // preferences and pushed to the controls. Otherwise the export file is
                            // taken from the processing-modes control.
                            bReady = _LoadScan(m_fnc3d, false);
                            if (m_file_to_export != null)
                            {
                                IVParams prefParams = ProcPrefParams;
                                prefParams["Filters/PF_ForceExport"] = true;
                                SyncUpParams();
                            }
                            else if (m_file_to_export == null)
                                m_file_to_export = m_ucProcessingModes.ExportFile;
                        }
                        catch (Exception ex1)
                        {
                            LogWin.TraceError(ex1);
                        }
                        // Only a successful load starts the chain: ProcessScan first, then
                        // RefreshMesh, each with its own completion message.
                        if (bReady)
                        {
                            m_process.StartProcess(
                                null, null,
                                ProcessScan, "Process Complete",
                                RefreshMesh, "Regen Complete");
                        }
                    }
                }
                else if (m_close_on_exit && m_outq.Count == 0)
                {
                    WhenClosing(null, null);

                    var prc = System.Diagnostics.Process.GetCurrentProcess();

                    prc.Kill();
                }
                // Queued commands are started only when no step is running, so they run one after
                // another.
                if (m_process != null && !m_process.InProc)
                    DoCmd();
            }
            catch (Exception ex)
            {
                LogWin.TraceErrorEx(ex);
                System.Windows.Forms.Application.Exit();
            }
            finally
            {
                m_inIdle = false;
            }
        }

        /// <summary>
        /// True only when Processing/GeneratePointsOrMesh is exactly "Points". A missing value or a
        /// different case counts as mesh.
        /// </summary>
        private bool bShowPoints()
        {
            IParams prcParams = ProcPrefParams.GetSection("Processing");
            return prcParams.GetString("GeneratePointsOrMesh") == "Points";
        }


        /// <summary>
        /// Sets m_file_to_export and m_format_to_export. Unless forced, an existing target folder
        /// with no file returns true without a dialog, and an existing file is deleted after a Yes.
        /// A No, a missing folder or bForse opens the Save dialog. A cancelled dialog returns
        /// false.
        /// </summary>
        private bool SetExportFileName(bool bForse)
        {
            m_file_to_export = m_ucProcessingModes.ExportFile;
            m_format_to_export = m_ucProcessingModes.ExportFormat;

            if (!bForse && Directory.Exists(Path.GetDirectoryName(m_file_to_export)))
            {
                if (!File.Exists(m_file_to_export))
                    return true;

                DialogResult res =
                    MsgErr.Err(
                        37, this,
                        "Export file " + m_file_to_export + " already exists.\n Do you want to replace it?",
                        "Warning",
                        MessageBoxButtons.YesNo);

                if (res == DialogResult.Yes)
                {
                    File.Delete(m_file_to_export);
                    return true;
                }
            }

            // With a remembered Save As name, its folder is joined to the scan's base name and the
            // export format. Example: "D:\out\old.ply", scan "room.scan" and format "e57" give
            // "D:\out\room.e57". This reads m_scp, so a scan must be loaded.
            string fn = GetFileName("FILENAME/SAVEAS");

            if (fn != null)
            {
                string dir = Path.GetDirectoryName(fn);
                fn = Path.GetFileNameWithoutExtension(m_scp.ScanFileName) + "." + m_format_to_export;

                fn = Path.Combine(dir, fn);
            }
            else
            {
                fn = Path.GetFileNameWithoutExtension(m_file_to_export);
            }


            SaveFileDialog dlgSave = new SaveFileDialog();
            dlgSave.AddExtension = true;
            dlgSave.Title = "Choose file to export in";
            dlgSave.Filter = m_ucProcessingModes.ExportString();
            string[] fltrs = dlgSave.Filter.Split('|');
            // The extension is replaced by the first filter's pattern. Example: "PLY|*.ply|..."
            // splits to "*.ply", and Substring(1) gives ".ply". FilterIndex is then chosen from
            // the filter string and the file name.
            string f = fltrs[1].Substring(1);
            fn = Path.ChangeExtension(fn, f);

            dlgSave.FileName = Path.GetFileName(fn);
            dlgSave.InitialDirectory = Path.GetDirectoryName(fn);
            dlgSave.CheckPathExists = true;
            dlgSave.OverwritePrompt = true;

            dlgSave.FilterIndex = m_ucProcessingModes.ExportStringIdx(dlgSave.Filter, dlgSave.FileName);
            dlgSave.RestoreDirectory = true;
            dlgSave.AddExtension = true;

            if (dlgSave.ShowDialog(this) != DialogResult.OK)
                return false;

            string file_to_save = dlgSave.FileName;
            SaveFileName("FILENAME/SAVEAS", file_to_save);

            // The format is the chosen extension without its dot: "scan.ply" gives "ply".
            m_format_to_export = Path.GetExtension(file_to_save).Substring(1);
            m_file_to_export = file_to_save;

            SetExportFN(file_to_save);

            return true;
        }

        /// <summary>
        /// Writes the path into the processing-modes control, from which SyncDownParams saves it as
        /// the Save As name.
        /// </summary>
        public void SetExportFN(string fn)
        {
            m_ucProcessingModes.ExportFile = fn;
        }



        /// <summary>
        /// An m_process step that frees memory and syncs and stores the preferences. It pushes them
        /// to the scan processor, sets the transform matrix (null when off) and the photo options,
        /// then saves the points. It returns true even when saving fails, which is only logged.
        /// With no scan it does nothing.
        /// </summary>
        private bool Export()
        {
            if (m_scp != null)
            {
                try
                {
                    m_LogUC.LogEx.WriteLine("Exporting to file {0}...", m_file_to_export);
                    m_scp.FreeMem();
                    SyncDownParams();

                    StoreScanPreferencesStructure();

                    m_scp.UpdateParameters(ProcPrefParams);
                    var tr_matr_on = m_ucProcessingModes.UseTrMatr;
                    string tm = tr_matr_on ? m_ucProcessingModes.TrMatr : null;
                    m_scp.SetExtMatr(tm);
                    m_scp.SetPhotos(m_ucProcessingModes.ApplyPhotos ? "onscanner" : "none",
                                    m_ucProcessingModes.CameraParams,
                                    m_ucProcessingModes.CameraImprovePosition, false,
                                    m_ucProcessingModes.CameraContrast,
                                    m_ucProcessingModes.CameraSaturation);
                    bool bExp = m_scp.SavePoints(m_file_to_export, m_format_to_export, m_ucProcessingModes.ExportFormatType, m_scale);
                    if (bExp)
                    {
                        m_LogUC.LogEx.WriteLine("Points exported to file {0}", m_file_to_export);
                    }
                    else
                    {
                        m_LogUC.LogEx.WriteLine("Export failed");
                    }
                    m_LogUC.SetText("Ready");
                }
                finally
                {
                    // The target is cleared even after a failure, so the next Save As asks for a
                    // file again.
                    m_file_to_export = null;
                    m_scp.FreeMem();
                }
            }
            return true;
        }


        /// <summary>
        /// Returns false with no scan, or when no target is set and the forced Save dialog is
        /// cancelled.
        /// </summary>
        private bool PreExport()
        {
            if (m_scp == null) return false;
            if (m_file_to_export == null && !SetExportFileName(true))
                return false;

            return true;
        }


        /// <summary>
        /// The target is cleared first, so PreExport always opens the Save dialog. Export then runs
        /// as the only step of the process.
        /// </summary>
        private void m_saveAsItem_Click(object obj, EventArgs ea)
        {
            m_file_to_export = null;
            if (!PreExport())
                return;

            m_process.StartProcess(
                null,
                null,
                null, null,
                Export, "Export Complete");
        }



        /// <summary>
        /// Shows the About box modally and disposes it after it closes.
        /// </summary>
        private void m_aboutItem_Click(object sender, EventArgs e)
        {
            melvania.lib.Resources.About frm_about = new melvania.lib.Resources.About(s_aboutCaption, s_Verstr);
            frm_about.LabelText = s_aboutText;
            frm_about.ShowDialog(this);
            frm_about.Dispose();
        }

        /// <summary>
        /// Stops any running step, then calls WhenClosing with non-null arguments, so its finally
        /// part logs, closes the log and kills the process.
        /// </summary>
        private void m_exitItem_Click(object sender, System.EventArgs e)
        {
            m_process.Stop();
            WhenClosing(this, new System.ComponentModel.CancelEventArgs());
        }
        #endregion
    }

} 

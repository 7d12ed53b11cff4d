/*
 * Backs the main form's menu and toolbar actions for saving the preview bitmap and distance map,
 * resetting and wiping stored settings, showing resolution, tracking window geometry, splitting
 * exported point files, running preview and full scans, and moving filter and preference files in
 * and out. Most heavy actions are handed to m_process.StartProcess as delegates, and the save
 * actions share the target path held in fnc3d. stMonitor pairs state flags with controls, and
 * MonitorStateChangedHandler reacts when that state changes. A preview scan stores m_LastPreview
 * and then calls PreviewByScan. Depending on the express view's result, PreviewByScan stops,
 * switches to preview mode, or runs DoScanFromPreview and optional auto-processing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using norlania.lib.math;
using norlania.lib.math.scan;
using norlania.lib.math.geom;

using System.Management;

using melvania.sc.RalvivikBridge;

//X1
using melvania.jsc.WinConsole;
using melvania.lib.Layers;
using melvania.lib.MaskView;
using melvania.lib.Interfaces;
using melvania.lib.RSParm;
using melvania.lib.HWEnv;
using melvania.lib.Winc;
using melvania.lib.Gen;
using melvania.sc.Deflection;
using melvania.sc.ScanLib;

using melvania.SdkEx.Processing;
using melvania.SdkEx.GUI;

using Params3D = melvania.SdkEx.Processing.Params3D;

using PrettyPrint = melvania.SdkEx.Processing.PrettyPrint;

using ScannerHelper = melvania.SdkEx.Processing.ScannerHelper;

using norlania.valsato.ispc;
using melvania.processing.markers;


namespace RalvivikExpressLite {
    public partial class SscanMain : Form , melvania.SdkEx.Processing.ISyncDown, IProcess, IShowCommonDialog {

        /// <summary>
        /// Writes the scan processor's background bitmap to fnc3d and picks the encoder from the
        /// extension. ".bmp", ".gif" and ".jpg" get their own formats, compared after ToLower.
        /// Anything else, such as "scan.tif" or "scan.jpeg", is saved as PNG. Returns false and
        /// clears fnc3d when there is no background or when saving throws. The bitmap is disposed
        /// on both the success and the error path.
        /// </summary>
        bool bmpsave_sc() {
            Bitmap img = m_scp.Background;
            if (img == null) {
                fnc3d = null;
                return false;
            }
            System.Drawing.Imaging.ImageFormat fmt;
            try {
                _ = ProcPrefParams;
                // Path.GetExtension keeps the leading dot, which is why every case label includes
                // it.
                string ext = Path.GetExtension(fnc3d).ToLower();
                switch (ext) {
                    case ".bmp":
                        fmt = System.Drawing.Imaging.ImageFormat.Bmp;
                        break;
                    case ".gif":
                        fmt = System.Drawing.Imaging.ImageFormat.Gif;
                        break;
                    case ".jpg":
                        fmt = System.Drawing.Imaging.ImageFormat.Jpeg;
                        break;
                    default:
                        fmt = System.Drawing.Imaging.ImageFormat.Png;
                        break;
                }

                img.Save(fnc3d, fmt);

                img.Dispose();
            } catch (Exception e) {
                img.Dispose();
                LogWin.TraceError(e);
                fnc3d = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs bmpsave first and writes the distance map to the same fnc3d path only when that
        /// succeeds, then clears fnc3d. An exception from either step is logged and returns false.
        /// A plain false from bmpsave still leads to a true return, with no map written.
        /// </summary>
        bool dmapsave() {
            try {
                if (bmpsave()) {
                    m_scp.SaveDistanceMap(fnc3d);
                    fnc3d = null;
                }
            } catch (Exception e) {
                LogWin.TraceError(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The name prompt in bmpname runs here on the UI thread. Only the save itself is queued,
        /// passed in StartProcess's fifth delegate slot. On an exception fnc3d is reset so the next
        /// save cannot pick up this path.
        /// </summary>
        void menu_save_bmp_Click(object sender, System.EventArgs ev) {
            try {
                if (bmpname()) {
                    m_process.StartProcess(null, null, null, null, bmpsave, null);
                }
            } catch (Exception e) {
                fnc3d = null;
                ((ILogWin)m_LogUC).LogEx.WriteLine("Error: " + e.Message);
            }
        }

        /// <summary>
        /// Same flow as the plain bitmap save, but it queues bmpsave_sc, which writes the
        /// processor's background image.
        /// </summary>
        void menu_save_bmp_sc_Click(object sender, System.EventArgs ev) {
            try {
                if (bmpname()) {
                    m_process.StartProcess(null, null, null, null, bmpsave_sc, null);
                }
            } catch (Exception e) {
                fnc3d = null;
                ((ILogWin)m_LogUC).LogEx.WriteLine("Error: " + e.Message);
            }
        }

        /// <summary>
        /// Same flow, queuing dmapsave. Its log prefix tells distance map failures apart from
        /// bitmap failures.
        /// </summary>
        void menu_save_dmap_Click(object sender, System.EventArgs ev) {
            try {
                if (bmpname()) {
                    m_process.StartProcess(null, null, null, null, dmapsave, null);
                }
            } catch (Exception e) {
                ((ILogWin)m_LogUC).LogEx.WriteLine("Distance map error: " + e.Message);
            }
        }

        /// <summary>
        /// The sender must be a ToolStripMenuItem or the cast throws. The check mark is flipped
        /// first, and panel2's visibility then follows the new check state.
        /// </summary>
        void OnShowHideWindow(object sender, EventArgs e) {
            ToolStripMenuItem menu = (ToolStripMenuItem)sender;
            menu.Checked = !menu.Checked;
            panel2.Visible = menu.Checked;
        }

        /// <summary>
        /// Processing preferences are reset to defaults in m_3DPars first. They are then pushed
        /// into the active scan processor, if any. SyncUpParams comes last so the controls show the
        /// reset values rather than the old ones.
        /// </summary>
        void m_miResetParameters_Click(object sender, EventArgs e) {
            m_3DPars.ResetPrefToDefault();
            if (m_scp != null) {
                m_scp.ResetPrefParams(ProcPrefParams);
            }
            SyncUpParams();
        }

        /// <summary>
        /// Deletes only the files directly inside dir; subdirectories are left alone. A missing
        /// directory is skipped silently. A file that cannot be deleted is logged and the loop goes
        /// on with the rest.
        /// </summary>
        void DeleteFilesInDir(string dir) {
            if (Directory.Exists(dir)) {
                string[] lst = Directory.GetFiles(dir);
                foreach (string s in lst) {
                    try {
                        File.Delete(s);
                    } catch (Exception) {
                        ((ILogWin)m_LogUC).Log.WriteLine("Failed to delete " + s);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is deleted unless the CleanForm dialog returns OK. Each ticked option clears one
        /// directory: C3D files clears Preferences.FilesDirectory, and Registry clears
        /// "DeviceRegistry " plus the version under the company directory. Log and Cfg clear
        /// subfolders of the application directory. Any exception is shown in a message box instead
        /// of propagating.
        /// </summary>
        void m_miCleanParameters_Click(object sender, EventArgs e) {
            try {
                using (CleanForm cf = new CleanForm()) {
                    if (cf.ShowDialog(this) != DialogResult.OK) {
                        return;
                    }
                    string baseDir = Preferences.ApplicationDirectory;
                    string baseDir1 = Preferences.CompanyDirectory;
                    // 3d, registry, log
                    string dirName = null;
                    // c3d
                    if (cf.C3DFiles) {
                        dirName = Preferences.FilesDirectory;
                        DeleteFilesInDir(dirName);
                    }
                    //Registry
                    if (cf.Registry) {
                        dirName = Path.Combine(baseDir1, "DeviceRegistry " + Preferences.Version);
                        DeleteFilesInDir(dirName);
                    }
                    //Log
                    if (cf.Log) {
                        dirName = Path.Combine(baseDir, "Log");
                        DeleteFilesInDir(dirName);
                    }
                    //Cfg
                    if (cf.Cfg) {
                        dirName = Path.Combine(baseDir, "Cfg");
                        DeleteFilesInDir(dirName);
                    }
                    // After clearing the top-level files of the application directory, the whole
                    // parameter chain is rebuilt in order. That means processing params, freshly
                    // loaded scan prefs, the preferences structure, scanner globals, the
                    // output-file manager, plug-ins and the scan tab. SyncUpParams then refreshes
                    // the GUI.
                    if (cf.SE) {
                        dirName = baseDir;
                        DeleteFilesInDir(baseDir);
                        m_3DPars.InitParams();
                        melvania.lib.RSParm.IVParams pars = ScannerHelper.LoadPrefs(((ILogWin)m_LogUC).Log);
                        ScanPrefParams = pars;

                        CreateScanPreferencesStructure();
                        SetGlobalScannerParams();
                        m_OutFilenameManager.Update( new OFManagerSource(m_ScanPreferencesData));
                        m_plugMan.Update(pars);
                        m_scanTab.ucViParams1.SetDefaultsForModes(m_ScanPreferencesData);
                        m_scanTab.ucViParams1.Init(m_ScanPreferencesData);
                        SyncUpParams();
                    }
                }
            } catch (Exception exc) {
                MessageBox.Show(this, exc.Message, "Error");
            }
        }

        /// <summary>
        /// Acts only for the Torsara HS family. On OK the step is stored in radians per point, so
        /// 10 PPD gives π/180/10 ≈ 0.001745. SetResolutionTBValue then rewrites the same key using
        /// the smallest of the three densities.
        /// </summary>
        public void OnSelectResolution(object ob, EventArgs ev) {
            if (IsTorsaraHS()) {
                IVParams ps = ProcPrefParams;
                m_ucFilters.ucProcAngles.SyncDown(ProcPrefParams);
                using (ViResolForm vrf = new ViResolForm(m_ScanPreferencesData)) {
                    if (vrf.ShowDialog(this) == DialogResult.OK) {
                        double dens = m_ScanPreferencesData.ImgDens;
                        ps["Make RSP/UV_ScenDXY"] = Math.PI / 180.0 / dens;
                        SetResolutionTBValue();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the resolution text box value. In PointPerDegree mode it shows the density, for
        /// example "10 PPD". Otherwise it shows the point spacing at CDist: CDist/1000 ×
        /// (π/180)/ImgDens, so CDist 10000 and ImgDens 10 give 10 × 0.01745 / 10 ≈ 0.01745. That
        /// value goes to PrettyPrint with the UseMetrics choice.
        /// </summary>
        public void SetResolutionTBValue() {
            ShowResolutionMode imgResMode = m_ScanPreferencesData.ImgResMode;

            string tbval;
            if (imgResMode == ShowResolutionMode.PointPerDegree) {
                tbval = String.Format("{0:F0} PPD", m_ScanPreferencesData.ImgDens);
            } else {
                double density = m_ScanPreferencesData.CDist / 1000.0 * Math.PI / 180.0 / m_ScanPreferencesData.ImgDens;
                tbval = PrettyPrint.Distance_mm2String(density, m_ScanPreferencesData.UseMetrics);
            }
            m_ucProcessingModes.ResolTBText = tbval;

            // The smallest density gives the largest angular step. With HDens 20, VDens 15 and
            // ImgDens 10, the minimum is 10, so the key gets π/180/10.
            double max_dens = Math.Min(Math.Min(m_ScanPreferencesData.HDens, m_ScanPreferencesData.VDens), m_ScanPreferencesData.ImgDens);

            ProcPrefParams["Make RSP/UV_ScenDXY"] = Math.PI / 180.0 / max_dens;
        }

        /// <summary>
        /// Appends scanner controls to stMonitor, each tied to the state flags that enable it. The
        /// scan-tab entries are added only when the tab exists. ScanOutput also stays enabled while
        /// scanning and after processing starts.
        /// </summary>
        public void SetFlagsScanner() {
            stMonitor.Add(new StateControl(ST.Scanning, m_miReReg, null));
            stMonitor.Add(new StateControl(ST.ProcessingEnabled, m_regularScanItem, m_regularScanButton));
            stMonitor.Add(new StateControl(ST.ProcessingEnabled, null, m_PreviewButton));

            if (m_scanTab != null) {
                // scan tab
                stMonitor.Add(new StateControl(ST.ProcessingEnabled, m_scanTab.ScannerTabAmp));
                stMonitor.Add(new StateControl(ST.ProcessingEnabled, m_scanTab.ScanRegion));
                stMonitor.Add(new StateControl(ST.ProcessingEnabled, m_scanTab.ScanSides));
                stMonitor.Add(new StateControl(ST.ProcessingEnabled, m_scanTab.ScanAzimuth));
                stMonitor.Add(new StateControl(ST.ProcessingEnabled, m_scanTab.ScanResolution));
                stMonitor.Add(new StateControl(ST.Scanning | ST.ProcessingEnabled | ST.ProcessingStarted, m_scanTab.ScanOutput));
            }
        }

        /// <summary>
        /// Reset drops every earlier registration, so anything added before this call is lost.
        /// SetFlagsScanner and SetScanTabState only append to the list.
        /// </summary>
        void SetFlagsProcessing() {
            stMonitor.Reset();
            stMonitor.Add(new StateControl(ST.Data, m_ucRGBComposite.OnApplyColors));
            stMonitor.Add(new StateControl(ST.Image, m_saveAsItem, m_saveButton));
            stMonitor.Add(new StateControl(ST.Image, m_miSaveBitmap, null));
            stMonitor.Add(new StateControl(ST.LastScan | ST.Image, m_processItem, m_processButton));
            stMonitor.Add(new StateControl(ST.Image, m_miSplit, null));
            stMonitor.Add(new StateControl(ST.Image, null, m_ReFreshButton2));
            stMonitor.Add(new StateControl(ST.Image, null, m_ReFreshButton3));
            stMonitor.Add(new StateControl(ST.Image, m_ucProcessingModes.Reg2D));
            stMonitor.Add(new StateControl(ST.Image, m_ucProcessingModes.Reg3D));
            stMonitor.Add(new StateControl(ST.DataAndLast, m_ucProcessingModes.ForceExportCB));
            stMonitor.Add(new StateControl(ST.DataAndLast, m_ucProcessingModes.ChangeFileExportBTN));
        }
        /// <summary>
        /// Dereferences m_scanTab without a null check, so the scan tab must already exist when
        /// this is called.
        /// </summary>
        void SetScanTabState() {
            stMonitor.Add(new StateControl(ST.ProcessingEnabled, m_scanTab.ScanOutput));
            stMonitor.Add(new StateControl(ST.ProcessingEnabled, m_scanTab.ScanResolution));
            stMonitor.Add(new StateControl(ST.ProcessingEnabled, m_scanTab.ScanControl));
            stMonitor.Add(new StateControl(ST.ProcessingEnabled, m_scanTab.mr_FullVolume));
            stMonitor.Add(new StateControl(ST.ProcessingEnabled, m_scanTab.mr_Sector_Scan));
            stMonitor.Add(new StateControl(ST.ProcessingEnabled, m_scanTab.m_CBPreview));
            stMonitor.Add(new StateControl(ST.ProcessingEnabled, m_scanTab.mb_Left));
            stMonitor.Add(new StateControl(ST.ProcessingEnabled, m_scanTab.mb_Right));
        }

        /// <summary>
        /// The Torsara HS family maps to Has30fps. Every other scanner maps to Idle.
        /// </summary>
        ST SCST => IsTorsaraHS() ? ST.Has30fps : ST.Idle;

        /// <summary>
        /// Both the parameter name and the new value are ignored; any change just recomputes the
        /// resolution text and step.
        /// </summary>
        void ResolutionChangedHandler(string p, object val) {
            SetResolutionTBValue();
        }

        /// <summary>
        /// Runs on the points control's thread. After a scan or image load it calls
        /// SingleScan.PointsInScan for the file shown in ProcAnglesGB. Otherwise, when processing
        /// is enabled, it caps the points control's maximum at 100. Returns true in every case.
        /// </summary>
        bool SafeSetNB() {
            StateMonitor ma = stMonitor;
            NumericUpDown NUD_PointsView = m_ucProcessingModes.PointsToView;
            if ((ma.State & ST.LastScan) != 0 || (ma.State & ST.Image) != 0) {
                SingleScan.PointsInScan(m_ucFilters.ProcAnglesGB.ScanFileName);
            } else if ((ma.State & ST.ProcessingEnabled) != 0) {
                NUD_PointsView.Maximum = 100;
            }
            return true;
        }

        /// <summary>
        /// The sender is expected to be the StateMonitor. The resolution is refreshed whenever a
        /// last scan or image is present. ProcessingEnabled takes priority over LastScan: it clears
        /// memory, and the scan file name and deflection params are copied only in the else branch.
        /// </summary>
        void MonitorStateChangedHandler(object ob, EventArgs v) {
            StateMonitor ma = ob as StateMonitor;
            if ((ma.State & ST.LastScan) != 0 || (ma.State & ST.Image) != 0) {
                SetResolutionTBValue();
            }
            if ((ma.State & ST.ProcessingEnabled) != 0) {
                ClearMemory();
            } else if ((ma.State & ST.LastScan) != 0) {
                // Prefers the processor's file name and falls back to the scanner's when no
                // processor exists.
                m_ucFilters.ProcAnglesGB.ScanFileName = m_scp!=null? m_scp.ScanFileName : m_scanner.ScanFileName;
                if (m_scp != null)
                    m_ucFilters.ProcAnglesGB.RayParams = m_scp.DeflectionParams;
            }
            NumericUpDown NUD_PointsView = m_ucProcessingModes.PointsToView;
            // State changes can arrive off the UI thread, so the control update is marshalled when
            // the control requires it.
            if (NUD_PointsView.InvokeRequired) {
                NUD_PointsView.Invoke(new Proc(SafeSetNB));
            } else {
                SafeSetNB();
            }
        }

        /// <summary>
        /// Stretches rebar1 across the full client width with a height of 0, inside a suspended
        /// layout pass.
        /// </summary>
        void SetLayout() {
            SuspendLayout();
            if (rebar1 != null) {
                Size size = ClientSize;
                int height = 0;
                rebar1.SetBounds(0, 0, size.Width, height, BoundsSpecified.All);
            }
            ResumeLayout(false);
        }

        /// <summary>
        /// Width, height and position are remembered only in the Normal and Maximized states.
        /// Minimizing therefore never overwrites the stored geometry with minimized values.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e) {
            FormWindowState ws = this.WindowState;
            if (ws == FormWindowState.Normal || ws == FormWindowState.Maximized) {
                m_w = this.Width;
                m_h = this.Height;

                m_t = this.Top;
                m_l = this.Left;
            }
            base.OnSizeChanged(e);
            SetLayout();
        }

        /// <summary>
        /// Applies the same rule as size changes: position is recorded only in the Normal or
        /// Maximized state.
        /// </summary>
        protected override void OnMove(EventArgs e) {
            FormWindowState ws = this.WindowState;
            if (ws == FormWindowState.Normal || ws == FormWindowState.Maximized) {
                m_t = this.Top;
                m_l = this.Left;
            }
            base.OnMove(e);
        }

        /// <summary>
        /// Exact, case-sensitive name comparison; either of the two names counts as the HS family.
        /// </summary>
        bool IsTorsaraHS() {
            return (m_scanner.Name == "VisiImage" || m_scanner.Name == "TorsaraHS");
        }
        bool IsTorsara() {
            return (m_scanner.Name == "Torsara");
        }

        /// <summary>
        /// The export file must exist and end in ".ptb" or ".pts", compared case-insensitively.
        /// </summary>
        bool CanSplit() {
            string fn = m_ucProcessingModes.ExportFileTBText;
            return File.Exists(fn) &&
              (fn.ToLower().EndsWith(".ptb") || fn.ToLower().EndsWith(".pts"));
        }

        // scan splitting
        void m_miSplit_Click(object sender, EventArgs e) {
            // The click is ignored silently when no splittable file exists. SplitScan is queued in
            // StartProcess's third delegate slot together with its completion message.
            if (!CanSplit()) {
                return;
            }
            m_process.StartProcess(null, null, SplitScan, "Spliting Complete", null, null);
        }
        void m_miSysOpt_Click(object sender, EventArgs e) {
            RendererOpt ropt = new RendererOpt();
            ropt.ShowDialog(this);
        }
        /// <summary>
        /// Asks for a chunk size in millions of points and an output prefix; a dialog value of 5
        /// becomes 5,000,000 points per piece. The pieces go into the input file's directory under
        /// that prefix. ".ptb" inputs use SplitPtb and anything else uses SplitPts. Cancelling
        /// returns false.
        /// </summary>
        bool SplitScan() {
            string fileName;
            int numPts;
            string inputFile = m_ucProcessingModes.ExportFileTBText;
            using (SpitFormDlg form = new SpitFormDlg()) {
                form.FileName = inputFile;
                string fn = Path.GetFileNameWithoutExtension(inputFile);
                form.Prefix = fn;
                if (form.ShowDialog(this) != DialogResult.OK) {
                    return false;
                }
                numPts = form.NumPts * 1000000;
                fileName = form.Prefix;
            }
            inputFile = m_ucProcessingModes.ExportFileTBText;

            string path = Path.GetDirectoryName(inputFile);
            string prefix = Path.Combine(path, fileName);
            if (inputFile.ToLower().EndsWith(".ptb")) {
                Split.SplitPtb(inputFile, prefix, numPts);
            } else {
                Split.SplitPts(inputFile, prefix, numPts);
            }
            return true;
        }

        /// <summary>
        /// Only sets a flag; the reaction to the system colour change happens wherever
        /// m_bSysMetricsChanged is read.
        /// </summary>
        protected override void OnSystemColorsChanged(EventArgs args) {
            base.OnSystemColorsChanged(args);
            m_bSysMetricsChanged = true;
        }

        /// <summary>
        /// Pushes the mask view params and processing prefs into the RGB composite control, then
        /// redraws. With no scan processor the single-scan preview is refreshed; otherwise the
        /// processor's image is.
        /// </summary>
        bool ApplyColors() {
            m_ucRGBComposite.SyncDown(m_3DPars.GetMaskViewParams(), ProcPrefParams);
            if (m_scp == null) {
                ASingleScan.UpdatePreView();
            } else {
                m_scp.UpdateImage();
            }
            return true;
        }
        /// <summary>
        /// Queues ApplyColors in the fifth delegate slot with the "Colors Updated" message.
        /// </summary>
        protected void OnApplyColors(object ob, EventArgs arg) {
            m_process.StartProcess(null, null, null, null, ApplyColors, "Colors Updated");
        }

        /// <summary>
        /// Runs the full scan chosen from the preview. The calibration option comes from the
        /// "Calibr" entry of ViPreferences, defaulting to "ALL", and Enum.Parse throws on unknown
        /// names; that lands in the catch and is logged. The finally block always runs, so the
        /// mirror is lowered unless it was stopped and the processing data is closed. On success a
        /// preview and a JPG copy are saved and AfterScanFunc runs.
        /// </summary>
        bool DoScanFromPreview() {
            bool bOk = false;
            try {
                m_ScanPreferencesData.ScanData.ScanFileName = m_scanner.ScanFileName;
                m_ScanPreferencesData.ScanData.CalibrationOptions = (CalibrSect)Enum.Parse(typeof(CalibrSect), ScanPrefParams.GetSection("ViPreferences").GetString("Calibr", "ALL"));
                ScannerHelper.SavePreferences(ScanPrefParams);
                m_procData = MakeProcData(false);
                m_scanner.SetPanReturnOptions(m_ScanPreferencesData.ReturnPan);

                if (m_needTiltSearch)
                    m_scanner.SetScanTilt();

                m_scanner.SavePrecomputedStream = m_ScanPreferencesData.SavePrecomputedStream;
                m_scanner.IsMaint = IsMaint1();

                UpdateCameraParamsFromGUI();
                m_ScanPreferencesData.ScanData.Configuration = ScannerSpherical.Config;

                bOk = m_scanner.Scan(m_ScanPreferencesData.ScanData, logWrapper, m_procData.GetProc(), false);

                m_scanTab.UpdateUserPanAngle();
            } catch (Exception e) {
                LogWin.TraceError(e);
            } finally {
                if (!m_scanner.m_stopMirror) {
                    MirrorDown();
                }
                if (m_procData != null) {
                    m_procData.Close();
                    SetBmpWindowReady(bOk);
                }
                // Assigning State replaces every earlier flag with exactly Has30fps and LastScan.
                if (bOk) {
                    StateMonitor ma = stMonitor;
                    ST ss = ST.Has30fps;
                    ss |= ST.LastScan;
                    ma.State = ss;
                    if (m_procData != null) {
                        m_LastScanPicture = m_procData.GetPreview().GetRSPadCS();
                        if (m_LastScanPicture != null) {
                            SavePreview(m_scanner.ScanFileName, m_LastScanPicture);

                            // save 3D as picture too
                            Bitmap map = m_procData.GetRuntimeBMP();
                            // Path.ChangeExtension swaps only the extension, so "scan.dat" becomes
                            // "scan.jpg" in the same folder.
                            map.Save(Path.ChangeExtension(m_scanner.ScanFileName, "jpg"));
                        }
                    }
                    AfterScanFunc(m_scanner.ScanFileName);
                }
                // Cleared in every outcome so later code sees no active processing data.
                m_procData = null;
            }
            return bOk;
        }

        /// <summary>
        /// Shows the express view for the given picture. PrvContent.Config is temporarily switched
        /// to its default name and restored afterwards. Cancel stops there. OK switches the scan
        /// tab to preview mode and rebuilds scan areas without scanning. Any other result also runs
        /// DoScanFromPreview, then processes and refreshes the mesh when AutoProcess is on. Always
        /// returns true.
        /// </summary>
        bool PreviewByScan(RSPadCS _PreviewPic) {
            m_scanner.ScanFileName = m_OutFilenameManager.WorkPath;
            m_ucPreViewDens.bDel();
            string cfg = ScannerEnv.PrvContent.Config;
            ScannerEnv.PrvContent.Config = ScannerEnv.PrvContent.DefaultConfigName;
            RSPadCS newPreviewPic = _PreviewPic;
            m_ucPreViewDens.newPreview(null, newPreviewPic);
            // The chosen angle windows are written straight into PreviewAngles through the out
            // parameter.
            DialogResult res = ASingleScan.ShowExpressView(newPreviewPic, m_3DPars.GetMaskViewParams(), out m_ScanPreferencesData.PreviewAngles);
            ScannerEnv.PrvContent.Config = cfg;

            // Runs before the Cancel check, so the GUI is refreshed even when the user cancels.
            SyncUpParams();
            if (res == DialogResult.Cancel) {
                return true;
            }

            m_scanTab.SetPreviewMode();
            InitScanAreasByPrefs();
            if (res == DialogResult.OK) {
                return true;
            }

            // we want to scan regardless of scanner type
            DoScanFromPreview();

            string st = "Scan is saved in file " + m_scanner.ScanFileName;
            LogWin.Default.LogEx.WriteLine(st);

            if (m_ucProcessingModes.AutoProcess) {
                if (ProcessScan()) {
                    RefreshMesh();
                }
            }
            return true;
        }

        /// <summary>
        /// Runs a preview scan to a file name derived from the work path. It returns false when
        /// there is no work path or the scan fails. Camera series capture is switched off for the
        /// preview and restored in finally. Exceptions are not caught here, so they reach the
        /// caller after the cleanup. On success the preview is kept, optionally processed and its
        /// file optionally deleted, then PreviewByScan shows it.
        /// </summary>
        bool Preview() {
            m_scanner.ScanFileName = m_OutFilenameManager.WorkPath;
            if (m_scanner.ScanFileName == null) {
                return false;
            }
            UpdatePreviewAreas();
            ScannerHelper.SavePreferences(ScanPrefParams);

            bool bOk = false;

            // set for preview scan

            m_ScanPreferencesData.ScanData.CalibrationOptions = (CalibrSect)m_ScanPreferencesData.CalibPreviewMask;

            if (m_ScanPreferencesData.StartPreviewFVanywhere) {
                // set azimuth zero
                SphericalAreas pra = m_ScanPreferencesData.PreviewData.Areas;
                double panMin, panMax;
                SphericalAreas.GetPanRange(pra.m_PanSegs, out panMin, out panMax);
                ucPanMotor panCtrl = m_scanTab.PanCtrl;
                // Only a pan range wider than 180 degrees, such as 0 to 360, resets the azimuth; a
                // range of exactly 180 does not.
                if (panMax - panMin > 180) {
                    panCtrl.SetGUIAzimuthZero();
                    m_ScanPreferencesData.PreviewData.m_ScanOptions |= ScanCalibrationOptions.RESET_PAN_TOZERO;
                }
            }
            bool bUseSeq = false;
            if (m_camHelper != null) {
                bUseSeq = m_camHelper.MakeSeriesBeforeScan;
                m_camHelper.MakeSeriesBeforeScan = false;
            }

            ProcessOnTheFly ret_map_proc = null;
            string preview_file_name = null;
            try {
                m_procData = MakeProcData(false);
                m_scanner.SavePrecomputedStream = m_ScanPreferencesData.SavePrecomputedStream;
                m_scanner.IsMaint = IsMaint1();
                SetNullCameraParams();
                preview_file_name = ScannerSpherical.PreviewFileName(m_scanner.ScanFileName);
                m_ScanPreferencesData.PreviewData.ScanFileName = preview_file_name;
                m_ScanPreferencesData.PreviewData.Configuration = ScannerEnv.PrvContent.DefaultConfigName;
                bOk = m_scanner.Scan(m_ScanPreferencesData.PreviewData, logWrapper, m_procData.GetProc(), true);

                m_scanTab.UpdateUserPanAngle();

                m_procData.Close();
                SetBmpWindowReady(bOk);
            } finally {
                if (m_camHelper != null) {
                    m_camHelper.MakeSeriesBeforeScan = bUseSeq;
                }

                // The processing data is kept in ret_map_proc before m_procData is cleared,
                // because its preview is still needed after a successful scan.
                ret_map_proc = m_procData;
                m_procData = null;
                if (!m_scanner.m_stopMirror) {
                    MirrorDown();
                }
            }
            if (!bOk) {
                return false;
            }
            m_LastPreview = ret_map_proc.GetPreview().GetRSPadCS();
            
            LogWin.Default.LogEx.WriteLine("Preview is in file " + preview_file_name);

            // When the export option is ticked, the preview data is processed with the preview's
            // own scan parameters file.
            if (m_ucPreViewDens.bExp()) {
                ASingleScan.ProcessScan(preview_file_name, ScannerEnv.PrvContent.ScanParametersFile);
                LogWin.Default.LogEx.WriteLine("Preview data saved");
            }

            // delete dat file
            try {
                // A failed deletion is only logged; the preview still goes on to the express view.
                if (m_ucPreViewDens.bDel() && File.Exists(preview_file_name)) {
                    File.Delete(preview_file_name);
                }
            } catch (Exception e) {
                LogWin.TraceError(e);
            }

            return PreviewByScan(m_LastPreview);
        }

        /// <summary>
        /// Reopens the express view with the last preview picture without scanning again.
        /// </summary>
        bool NewAreaProc() {
            return PreviewByScan(m_LastPreview);
        }

        /// <summary>
        /// Same as NewAreaProc, but based on the picture from the last full scan.
        /// </summary>
        bool NewAreaFromLastScanProc() {
            return PreviewByScan(m_LastScanPicture);
        }
        public void MarkersAreaInfoCall(Markers mrks, int da) {
            // An empty marker set leaves PreviewAngles and the scan tab unchanged.
            if (mrks.Count == 0) {
                return;
            }
            // Points are collected in the order of mrks.Names. da is the half-width of the angle
            // window placed around each marker.
            Point[] points = new Point[mrks.Count];
            int i = 0;
            foreach (string s in mrks.Names) {
                Marker p = mrks[s];
                points[i++] = p.Pt2D;
            }
            
            // context - RSPadCS
            RSPadCS rpc = ASingleScan.GetSingleScan().GetRSPadM();
            // Preview mode is switched on only when an angle set was produced.
            m_ScanPreferencesData.PreviewAngles = GetUnitsFromMarkers(points, rpc.CS, da);
            if (m_ScanPreferencesData.PreviewAngles != null) {
                m_scanTab.SetPreviewMode();
            }
        }

        /// <summary>
        /// Returns one window per marker as {x−r, x+r, y−r, y+r}. Each point is converted to UV
        /// units and divided by a fixed factor. The row is flipped as NY−1−Y before conversion, so
        /// with NY 1000 a marker at Y 0 uses row 999. The result is never null; an empty input
        /// gives an empty array.
        /// </summary>
        double[ ][ ] GetUnitsFromMarkers(Point[] mrk, ScanRect cs, double r) {
            double[ ][ ] angs = new double[ mrk.Length ][ ];
            double factor = 745654.0444444445;
            for ( int i = 0; i < mrk.Length; i++ ) {
                ScanRect.GetUVUnit( cs.ScanRectData, mrk[i].X, cs.GridRect.NY - 1 - mrk[i].Y, out int ux, out int uy );
                double x = ux / factor;
                double y = uy / factor;
                angs[ i ] = new double[ ] { x - r, x + r, y - r, y + r };
            }
            return angs;
        }

        /// <summary>
        /// Current GUI values are stored and synced down first so the preview scan uses them. The
        /// 2D view memory is cleared, then Preview is queued in the first delegate slot with its
        /// completion message.
        /// </summary>
        void OnPreview(object sender, EventArgs e) {
            StoreScanPreferencesStructure();
            SyncDownParams();
            ASingleScan.ClearMemory(view2D,null);
            m_process.StartProcess(Preview, "Scan Preview Complete", null, null, null, null);
        }


        void menuItem9_Click(object sender, EventArgs e) {
            melvania.sc.RalvivikBridge.Scan.OpModes.PrepareForScan();
        }

        void _ProgressEvt(params object[] i) {
            m_progressBar.Value = (int)i[0];
        }
        /// <summary>
        /// Clamps to 0..100, so 130 becomes 100 and −5 becomes 0. InvHelper.CallB then passes the
        /// value to _ProgressEvt, which casts it back to int for the progress bar.
        /// </summary>
        public void ProgressEvt(int i) {
            if (i > 100) {
                i = 100;
            } else if (i < 0) {
                i = 0;
            }
            InvHelper.CallB(this, _ProgressEvt, new object[] { i });
        }

        /// <summary>
        /// SyncDownParams runs first so the saved file reflects what the GUI shows. Any failure is
        /// reported as error 49 rather than thrown.
        /// </summary>
        void ExportFilters( string fn ) {
            try {
                // save under name
                SyncDownParams();
                m_3DPars.SaveProcParams( fn );
            } catch ( Exception ) {
                MsgErr.Err( 49, "Error saving the file" );
            }
        }

        /// <summary>
        /// Offers the last remembered name under "FILENAME/ExportFilters" and does nothing if the
        /// user cancels. The new name is stored before exporting, so it is remembered even when the
        /// export fails.
        /// </summary>
        void m_miExportFilters_Click( object sender, EventArgs e ) {
            string opfn1 = GetFileName( "FILENAME/ExportFilters" );
            string opfn2 = Shell.ChooseFileForSave("Choose file to export", "xml files (*.xml)|*.xml", opfn1);
            if ( opfn2 == null ) {
                return;
            }
            SaveFileName( "FILENAME/ExportFilters", opfn2 );
            ExportFilters( opfn2 );
        }

        /// <summary>
        /// A null name is ignored. The loaded project parameters update the masks, and SyncUpParams
        /// shows them. Failures are reported as error 50.
        /// </summary>
        void ImportFilters( string fn ) {
            if ( fn == null ) {
                return;
            }
            try {
                SysaVio.ProjectParameters ret = Params3D.LoadProcParams( fn );
                m_3DPars.UpdateMasks(ret);
                SyncUpParams();
            } catch ( Exception ) {
                MsgErr.Err( 50, "Error loading the file" );
            }
        }

        /// <summary>
        /// Shares the "FILENAME/ExportFilters" key with export, so import and export start from the
        /// same remembered file.
        /// </summary>
        void m_miImportFilters_Click( object sender, EventArgs e ) {
            string inf1 = GetFileName( "FILENAME/ExportFilters" );
            string inf2 = Shell.ChooseFile("Choose file to import", "xml files (*.xml)|*.xml", inf1);
            if ( inf2 == null ) {
                return;
            }
            SaveFileName( "FILENAME/ExportFilters", inf2 );
            ImportFilters( inf2 );
        }

        /// <summary>
        /// Loads only mask view params, pushes them into the RGB composite control and assigns
        /// SingleScan.MVParams. Failures are reported as error 51.
        /// </summary>
        void m_miImportMV_Click( object sender, EventArgs e ) {
            string msk1 = GetFileName( "FILENAME/ExportFilters" );
            string msk2 = Shell.ChooseFile("Choose file to import", "xml files (*.xml)|*.xml", msk1);
            if ( msk2 == null ) {
                return;
            }
            SaveFileName( "FILENAME/ExportFilters", msk2 );
            try {
                MaskViewParams vp = m_3DPars.LoadMaskViewParams( msk2 );
                m_ucRGBComposite.SyncUp( vp, ProcPrefParams );
                SingleScan.MVParams = vp;
            } catch ( Exception ) {
                MsgErr.Err( 51, "Error loading the file" );
            }
        }

        /// <summary>
        /// The dialog gets the load and create callbacks below. Menu subitems are rebuilt after it
        /// closes, whatever its result.
        /// </summary>
        void m_miCreateUserCfg_Click( object sender, EventArgs e ) {
            FUserCfg f = new FUserCfg( m_ucfg );
            f.LoadCfgCall = LoadUserConfiguration;
            f.CreateCfgCall = CreateUserConfiguration;
            f.ShowDialog( this );
            CreateMenuSubitems();
        }

        /// <summary>
        /// Expects at least two entries: index 0 is the filters file and index 1 the preferences
        /// file.
        /// </summary>
        void LoadUserConfiguration( string[ ] s ) {
            ImportFilters( s[ 0 ] );
            ImportPrefs( s[ 1 ] );
        }

        /// <summary>
        /// Uses the same layout as LoadUserConfiguration: GetCfg's first entry receives the filters
        /// and its second the preferences.
        /// </summary>
        void CreateUserConfiguration( string s ) {
            string[ ] fs = m_ucfg.GetCfg( s );
            ExportFilters( fs[ 0 ] );
            ExportPrefs( fs[ 1 ] );
        }

    }
}

/*
 * Runs the main form's scan workflow: startup with a single-instance check, starting and running a
 * scan, showing a live runtime image during the scan, loading scanner parameter files and
 * processing the finished scan. A toolbar click reaches RegularScan, which checks power, the
 * output name and the battery. It then passes Scan or DoScanFromPreview to m_process.StartProcess,
 * and with auto-processing it chains ProcessScan and RefreshMesh after it. Scan calls UserBaseChk
 * and MakeProcData, runs m_scanner.Scan, and on success calls AfterScanFunc, whose PreProcessScan
 * builds the m_scp object that ProcessScan computes on. InitParamFiles must succeed first, since
 * it creates m_scanner and loads ScanPrefParams, which nearly every other method reads. Fields
 * such as m_procData, m_showBmpWindow, m_scp and AbortInProgress are shared between the scan run
 * and the UI handlers.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using melvania.jsc;
using melvania.lib;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;
using melvania.lib.RSParm;
using melvania.lib.Winc;
using melvania.processing.mflib.helper;
using melvania.processing.mflib.readc3d;
using melvania.SdkEx.GUI;
using melvania.SdkEx.Processing;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.sc.RalvivikBridge;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;
using norlania.lib.math.scan;
//X2
//X3

namespace RalvivikExpressLite
{
    public partial class SscanMain : Form, ISyncDown, IProcess, IShowCommonDialog
    {

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        public static void SESMain(string[] args)
        {
            // Any exception during startup or inside Application.Run is reported through MsgErr
            // with code 28. The finally block closes the device only when a form exists and holds
            // a scanner.
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                ScannerHelper.SetSEnvironment(new EnvironmentDescriptionTorsaraDesktop());

                // A false result from Parse ends startup before any form is created, so the
                // finally block skips DeviceClose if Inst is still null.
                if (!Parse(args)) return;

                Process CurProc = Process.GetCurrentProcess();
                string procName = CurProc.ProcessName;  // Find this application's Process(name)
                // The result includes this process too. It is skipped below by comparing Ids, so
                // only another running copy with the same process name counts.
                Process[] proc = System.Diagnostics.Process.GetProcessesByName(procName);      // Get any Process(es) with same main function name

                if (proc != null)
                {
                    foreach (Process p in proc)
                    {
                        // The first other process found decides the outcome. Its window is brought
                        // forward, or a message is shown if it has no main window, and in both
                        // cases this process returns without creating a form.
                        if (p.Id != CurProc.Id)
                        {
                            IntPtr pToOtherWin = p.MainWindowHandle;

                            // If the other Process has a Window Handle, then activate that window and quit this Process
                            if (pToOtherWin.ToInt32() != 0)
                            {
                                SetForegroundWindow(pToOtherWin.ToInt32());
                                return;
                            }
                            else MessageBox.Show("Only one instance is allowed", "An other instance of RalvivikExpress is already running");
                            return;
                        }
                    }
                }

                Inst = new SscanMain();
                Application.Run(Inst);
            }
            catch (Exception exc)
            {
                MsgErr.Err(28, "Main loop Exception: " + exc.ToString());
            }
            finally
            {
                if (Inst != null && Inst.m_scanner != null)
                    ScannerLibBase.DeviceClose();
            }
        }

        /// <summary>
        /// Exceptions thrown while any window message is handled are logged here instead of leaving
        /// the message loop, so a failing handler does not end Application.Run.
        /// </summary>
        protected override void WndProc(ref Message msg)
        {
            try
            {
                base.WndProc(ref msg);
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
            }
        }

        /// <summary>
        /// Does nothing in emulation mode. If the pan axis has no zero index yet and ForceFindZero
        /// (default true) is set, it searches for the zero mark. It then copies the zero index into
        /// m_scanner.m_ZeroPanAngle, or -500 when none is known.
        /// </summary>
        void UserBaseChk()
        {
            if (HWDebugging.EmulationMode)
                return;

            IAzimuthAxis pan = melvania.sc.RalvivikBridge.Scan.Modules.GetPanAxis();
            bool force = ScanPrefParams.GetSection("ViPreferences").GetBool("ForceFindZero", true);
            if (!pan.GetZeroPanIndexFound())
            {
                if (force)
                {
                    m_LogUC.Log.WriteLine("Locating zero mark");
                    double index = pan.LocateZeroMarkFun(true);
                    // The search result doubles as a status: -500 or lower means the mark was not
                    // found, which matches the -500 value stored below for "no zero mark".
                    if (index <= -500)
                        HWEnv.WriteErrorLine("Failed to locate zero mark");
                }
            }
            if (m_scanner != null)
            {
                // Checked again after the search attempt, so an index found by LocateZeroMarkFun
                // just above is used in the same call.
                if (pan.GetZeroPanIndexFound())
                {
                    double index = pan.GetZeroPanIndex();
                    m_scanner.m_ZeroPanAngle = index;       // equal to zero mark angle
                }
                else
                    m_scanner.m_ZeroPanAngle = -500;        // Equal no zero mark angle
            }
        }

        /// <summary>
        /// Makes the new scan file the one to process, pushes its name into the filter angles group
        /// and the export name, re-enables the camera buttons and then builds a fresh m_scp through
        /// PreProcessScan.
        /// </summary>
        void AfterScanFunc(string fn)
        {
            fileNametoProcess = fn;
            m_ucFilters.ProcAnglesGB.ScanFileName = fileNametoProcess;
            m_ucFilters.ProcAnglesGB.SyncUp(ProcPrefParams);
            m_ucProcessingModes.ChangeExportName(fn);
            if (m_ucCamera != null)
                m_ucCamera.EnableButtons(true);
            PreProcessScan();
        }

        public void RegularScan()
        {
            m_LogUC.SetText("");

            // The power check is skipped in emulation mode and when streaming from a file, so
            // those modes can scan without hardware.
            if (!HWDebugging.EmulationMode && !HWDebugging.UseFileForStreaming() && !ScannerSpherical.Powered)
            {
                MsgErr.Err(31, "Scanner is OFF");
                return;
            }

            // Modify output file name before each scan
            if (!m_OutFilenameManager.GetFilename())
                return;

            // GUI values are pushed into the parameters and stored before the battery check, which
            // reads ScanTime from the same preferences data.
            SyncDownParams();
            StoreScanPreferencesStructure();

            // On battery worning
            FBBatteryCBUS bat = OperationModeManager.Modules.Fblocks[FBRole.FBBattery] as FBBatteryCBUS;
            if (bat != null && bat.IsEnabled)
            {
                SmartBattery bat_data = bat.b;
                // A prompt appears only while the battery is in use and its TimeToEmpty is below
                // ScanTime, for example 20 against 30. Answering Yes cancels, and No goes on with
                // the scan.
                if (bat_data.InUse && bat_data.TimeToEmpty < m_ScanPreferencesData.ScanTime)
                {
                    DialogResult r = MessageBox.Show("Battery operating time < ScanTime\n Cancel the scan?", "Warning",
                                      MessageBoxButtons.YesNo);
                    if (r == DialogResult.Yes)
                    {
                        return; // User abandoned scan
                    }
                }
            }
            // Initialize the scanner
            IMirrorAxis ma = melvania.sc.RalvivikBridge.Scan.Modules.GetMirrorAxis();
            IAzimuthAxis pa = melvania.sc.RalvivikBridge.Scan.Modules.GetPanAxis();

            ma.ResetCancel();
            pa.ResetCancel();
            // MirrorDown is skipped only when m_stopMirror is set and the mirror is already
            // moving; in every other case the mirror is sent down.
            if (!m_scanner.m_stopMirror || !ma.MovementInProgress())
                MirrorDown();       // In case they are(were) not down

            ClearMemory();

            // Initialize the scanner
            m_scanner.ScanFileName = m_OutFilenameManager.WorkPath;
            // A null WorkPath stops the scan here, after the axes were reset and the mirror may
            // already have been moved.
            if (m_scanner.ScanFileName == null)
                return;

            m_scanner.Overheat = overheat;

            // Check Zero Mark and reference
            UserBaseChk();

            // A scan from preview needs PreviewAngles. Without them, the user is told and nothing
            // is started.
            if (m_scanTab.bFromPreview() && m_ScanPreferencesData.PreviewAngles == null)
            {
                MessageBox.Show(this, "Preview area not selected", "Error");
                return;
            }


            string info = "Scan is saved in file " + m_scanner.ScanFileName;
            m_LogUC.Log.WriteLine("Start scanning to file: {0}, Configuration: {1}", m_scanner.ScanFileName, m_ucChooseConfig.CCControl.Config);
            m_LogUC.Log.WriteLine("Esimated scan size: {0}, time: {1}", m_scanTab.ucViParams1.DataSizeText, m_scanTab.ucViParams1.ScanTimeText);

            // The cast gives both branches of the conditional the same delegate type. Without it,
            // the two method groups have no common type.
            Proc proc = m_scanTab.bFromPreview() ? DoScanFromPreview : (Proc)Scan;

            if (!m_ucProcessingModes.AutoProcess)
                m_process.StartProcess(proc, info, null, null, null, null);
            else
            {
                // With forced export, an export file name must be set first. If SetExportFileName
                // returns false, the scan is not started.
                if ((bool)ProcPrefParams["Filters/PF_ForceExport"] && !SetExportFileName(false)) return;
                m_process.StartProcess(proc, info, ProcessScan, "Processing Complete", RefreshMesh, "Regen Complete");
            }
        }


        /// <summary>
        /// Refreshes the scan data from the preferences, then returns the current area list as an
        /// array of per-area double arrays.
        /// </summary>
        double[][] fGetAreas()
        {
            InitScanAreasByPrefs();
            SphericalAreas areas = m_ScanPreferencesData.ScanData.Areas;
            return areas.m_Areas.ToArray();
        }

        /// <summary>
        /// Runs as the process body started by RegularScan. It returns true only when
        /// m_scanner.Scan succeeds and the saving and post-scan steps after it raise no exception.
        /// OnScanEnd is called on both the normal path and the exception path.
        /// </summary>
        bool Scan()
        {
            bool ret = false;
            try
            {
                melvania.sc.RalvivikBridge.Scan.Modules.OnScanStart();

                UserBaseChk();

                // Set the calibration switches
                m_ScanPreferencesData.ScanData.CalibrationOptions =
                    (CalibrSect)Enum.Parse(typeof(CalibrSect), ScanPrefParams.GetSection("ViPreferences").GetString("Calibr", "ALL"));

                m_ScanPreferencesData.ScanData.ScanFileName = m_scanner.ScanFileName;

                InitScanAreasByPrefs();

                ScannerHelper.SavePreferences(ScanPrefParams);

                // Passing false means no cloud file, so m_shortcloud is null and PreProcessScan
                // later sets no preview cloud name.
                m_procData = MakeProcData(false);

                m_scanner.SetPanReturnOptions(m_ScanPreferencesData.ReturnPan);
                m_scanner.SavePrecomputedStream = m_ScanPreferencesData.SavePrecomputedStream;

                // Passing Maintenance flag to scanner
                m_scanner.IsMaint = IsMaint1();

                if (m_needTiltSearch)
                    m_scanner.SetScanTilt();


                UpdateCameraParamsFromGUI();

                // When the pan range of the scan segments spans more than 180 degrees, the scan is
                // told to reset pan to zero and the GUI azimuth zero is set. For example, 0 to 270
                // gives 270 > 180 and resets; 0 to 120 does not.
                if (m_ScanPreferencesData.StartFVanywhere)
                {
                    double start_angle, end_angle;
                    SphericalAreas areas_set = m_ScanPreferencesData.ScanData.Areas;
                    SphericalAreas.GetPanRange(areas_set.m_PanSegs, out start_angle, out end_angle);

                    ucPanMotor panmotor = m_scanTab.PanCtrl;
                    if (end_angle - start_angle > 180)
                    {
                        m_ScanPreferencesData.ScanData.m_ScanOptions |=
                            ScanCalibrationOptions.RESET_PAN_TOZERO;

                        panmotor.SetGUIAzimuthZero(); // set zero position
                    }
                }

                // V16.64-58: Copy Configuration from Preferences to the Scan Data. Preview code requires this.
                m_ScanPreferencesData.ScanData.Configuration = ScannerSpherical.Config;

                HWDebugging.ContinueScanAfterCameraError = m_ScanPreferencesData.IgnoreCameraError;
                // The on-the-fly processor built above receives the data during the scan, which
                // feeds the runtime image window through win_Refresh.
                ret = m_scanner.Scan(m_ScanPreferencesData.ScanData, logWrapper, m_procData.GetProc(), false);

                // Update User Pan Angle if OK
                if (!HWDebugging.EmulationMode && USBDevice.Instance.Ready)
                    m_scanTab.UpdateUserPanAngle();

                // Save Preview
                if (m_procData != null)
                {
                    // The processor is closed and the image window is updated or auto-closed
                    // whether or not the scan succeeded.
                    m_procData.Close();
                    SetBmpWindowReady(ret);
                }


                if (ret)
                {
                    if (m_procData != null)
                    {
                        // On success, the preview picture is kept for CopyAreaFromLastScan and
                        // written to an "_ev.ri" file. The runtime bitmap is saved as a .jpg next
                        // to the scan file.
                        m_LastScanPicture = m_procData.GetPreview().GetRSPadCS();
                        SavePreview(m_ScanPreferencesData.ScanData.ScanFileName, m_LastScanPicture);

                        // save bitmap
                        Bitmap bmp = m_procData.GetRuntimeBMP();
                        bmp.Save(Path.ChangeExtension(m_ScanPreferencesData.ScanData.ScanFileName, "jpg")); 
                    }

                    AfterScanFunc(m_ScanPreferencesData.ScanData.ScanFileName);
                }

                melvania.sc.RalvivikBridge.Scan.Modules.OnScanEnd();
            }
            catch (Exception ex)
            {
                melvania.sc.RalvivikBridge.Scan.Modules.OnScanEnd();
                // AbortInProgress is set by the Stop button, so exceptions caused by a user stop
                // are not traced or reported.
                if (!AbortInProgress)
                {
                    LogWin.TraceError(ex);
                    LogWin.Default.LogEx.WriteLine("Scan failed, error trace saved to log file");
                }
            }
            finally
            {
                // The mirror is lowered unless in emulation, m_stopMirror is set or the USB device
                // is not ready. m_procData is cleared so later win_Refresh calls stop pulling from
                // it, and the abort flag is reset for the next run.
                if (!HWDebugging.EmulationMode && !m_scanner.m_stopMirror && USBDevice.Instance.Ready)
                    MirrorDown();
                m_procData = null;
                AbortInProgress = false;
            }

            return ret;
        }

        /// <summary>
        /// The camera status decides which GUI reader fills m_CameraParams. NOCAMERA returns
        /// without touching ScanCameraParams, while any other status not listed assigns
        /// m_CameraParams unchanged.
        /// </summary>
        void UpdateCameraParamsFromGUI()
        {
            if (m_ucCamera != null && m_camHelper != null)
            {
                CameraStatus CameraState = m_camHelper.GetCameraStatus();

                switch (CameraState)
                {
                    case CameraStatus.OLYMPUS: m_ucCamera.GetOlympusCameraGUIParams(m_CameraParams); break;
                    case CameraStatus.DMM1313Camera: m_ucCamera.GetUSBCamGUICameraParams(m_CameraParams); break;
                    case CameraStatus.IDSCamera: m_ucCamera.GetUSBCamGUICameraParams(m_CameraParams); break;
                    case CameraStatus.NOCAMERA: return;
                }
                m_ScanPreferencesData.ScanData.ScanCameraParams = m_CameraParams;
            }
        }

        void SetNullCameraParams()
        {
            // Turns off the photo series before the scan and passes the params to the camera
            // helper only when one exists.
            m_CameraParams.MakeSeriesBeforeScan = false;
            if (m_camHelper != null)
                m_camHelper.SetCameraScanParams(m_CameraParams);
        }

        /// <summary>
        /// Loops until a camera is found or the user presses Cancel. With IgnoreCameraError set,
        /// the loop never runs, and the method returns whether or not a camera exists.
        /// </summary>
        void CheckCamera()
        {
            bool ignore_error = ScanPrefParams.GetSection("ViPreferences").GetBool("IgnoreCameraError", false);
            while (m_camHelper.CameraStatus == CameraStatus.NOCAMERA && !ignore_error)
            {
                DialogResult R = MessageBox.Show("No Camera Found", "No Camera Found",
                                        MessageBoxButtons.RetryCancel);
                if (R == DialogResult.Cancel)
                    return;
                m_camHelper.UpdateCameras();
            }

        }

        void SavePreview(string _fname, RSPadCS _pic)
        {
            // The name is the scan name without its extension plus "_ev.ri", for example
            // "scan01.xyz" becomes "scan01_ev.ri". FileMode.Create replaces any existing file.
            string ff = IO.GetFullNameWithoutExtension(_fname) + "_ev.ri";
            FileStream fs = new FileStream(ff, FileMode.Create, FileAccess.Write);
            BinaryWriter bw = new BinaryWriter(fs);
            _pic.Save(bw);
            fs.Close();
        }

        void InitScanAreasByPrefs()
        {
            m_ScanPreferencesData.UpdateScanData();
        }

        void UpdatePreviewAreas()
        {
            m_ScanPreferencesData.UpdatePreview();
        }


        /// <summary>
        /// Builds the on-the-fly processor for a scan and, when ShowRuntimeImage (default true) is
        /// set, a new runtime image window bound to its bitmap. Any earlier window is closed first.
        /// </summary>
        ProcessOnTheFly MakeProcData(bool _savecloud)
        {
            if (_savecloud)
                m_shortcloud = Path.Combine(Path.GetDirectoryName(m_scanner.ScanFileName), "$$cloud.ptb");
            else
                m_shortcloud = null;

            string cfgstr = ScannerSpherical.Config;
            ProcessOnTheFly procdata = new ProcessOnTheFly(cfgstr, m_shortcloud, 5000000, m_PreviewPPD, 100, 45);
            bool needbmp = ScanPrefParams.GetSection("ViPreferences").GetBool("ShowRuntimeImage", true);
            // NeedBMP is only set when the preview density is non-zero; otherwise the processor
            // keeps its own default.
            if (m_PreviewPPD != 0)
                procdata.NeedBMP = needbmp;

            if (m_showBmpWindow != null)
            {
                try
                {
                    m_showBmpWindow.DoClose();
                }
                catch { }
            }

            // Waits at most about half a second, in 100 ms steps, for win_FormClosed to clear the
            // field after DoClose. If it is still set, it is simply overwritten below when a new
            // window is needed.
            for (int i = 0; i < 5 && m_showBmpWindow != null; ++i)
                Thread.Sleep(100);

            if (needbmp)
            {
                ShowBmp win = new ShowBmp();
                win.Picture = procdata.GetRuntimeBMP();
                win.FormClosed += new FormClosedEventHandler(win_FormClosed);
                m_showBmpWindow = win;

                // The processor calls win_Refresh when new image data arrives, so the window is
                // repainted as the scan goes on.
                procdata.SetRefreshPictureNotifier = win_Refresh;
                // The runtime image window is shown by the main window's thread, which is free
                // while the scan runs on the process thread. (It had a message loop of its own on
                // another thread; Mono's X11 driver reads one event queue for the whole process,
                // and two window threads took each other's events and both stopped.)
                BeginInvoke(new MethodInvoker(win_Start));
            }



            return procdata;
        }

        /// <summary>
        /// Runs on the form's thread through BeginInvoke. The window may already have closed by
        /// then, hence the null check.
        /// </summary>
        void win_Start()
        {
            if (m_showBmpWindow != null)
                m_showBmpWindow.Show(this);
        }

        /// <summary>
        /// Fills the window's picture from m_procData if it is still empty. After Scan clears
        /// m_procData, only a repaint takes place.
        /// </summary>
        void win_Refresh()
        {
            if (m_showBmpWindow != null)
            {
                if (m_showBmpWindow.Picture == null && m_procData != null)
                    m_showBmpWindow.Picture = m_procData.GetRuntimeBMP();
                m_showBmpWindow.PRefresh();
            }
        }

        /// <summary>
        /// Clearing the field ends the wait loop in MakeProcData and makes every later window call
        /// skip the closed window.
        /// </summary>
        void win_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_showBmpWindow = null;
        }

        /// <summary>
        /// Closes the window when AutoCloseRuntimeImage is set; otherwise it stays open with
        /// "Ready" or "Failed" as its text.
        /// </summary>
        void SetBmpWindowReady(bool ok)
        {
            if (m_showBmpWindow != null)
            {
                if (m_ScanPreferencesData.AutoCloseRuntimeImage)
                {
                    m_showBmpWindow.DoClose();
                    m_showBmpWindow = null;
                }
                else
                    m_showBmpWindow.SetText(ok ? "Ready" : "Failed");
            }
        }

        void _ExitMsgBox(object[] s)
        {
            MessageBox.Show(this, (string)s[0], "Fatal Error");
            Process process = Process.GetCurrentProcess();
            // Kill ends the process at once, so finally blocks such as the device close in SESMain
            // do not run.
            process.Kill();
        }

        void ExitMsgBox(string s)
        {
            // From a worker thread, the message box is shown on the form's thread through
            // InvHelper.Call, and then the process is ended there.
            if (InvokeRequired)
            {
                InvHelper.Call(this, _ExitMsgBox, new object[] { s });
                return;
            }
            _ExitMsgBox(new object[] { s }); // No invoke required
        }

        /// <summary>
        /// Loads the parameter file, checks its checksum and loads the processing preferences into
        /// m_3DPars. If no processing parameters exist, for example because an exception came
        /// before they were set, it logs and reports the failure and returns null.
        /// </summary>
        RelPrvContent LoadParamsFiles(string sPRV, bool usec)
        {
            RelPrvContent prvContent = null;
            SysaVio.ProjectParameters ppar = null;
            try
            {
                prvContent = new RelPrvContent(sPRV, true);


                // A checksum mismatch is logged and then ends the whole process through
                // ExitMsgBox.
                if (!prvContent.CheckControlSum())
                {
                    m_LogUC.LogEx.WriteLine("Parameter File Checksum Mismatch. Please send the log file from this session to your support contact");
                    ExitMsgBox("Parameter File Checksum Mismatch.");
                }



                if (File.Exists(m_3DPars.ProcPreferencesFilePath))
                {
                    ppar = Params3D.LoadProcParams(m_3DPars.ProcPreferencesFilePath);
                }

                // A missing or unreadable processing preferences file falls back to default
                // project parameters rather than failing.
                if (ppar == null)
                    ppar = new SysaVio.ProjectParameters(); // Create default project parameters


                m_3DPars.SetProc(ppar);
                m_3DPars.UpdateFilters();
                m_3DPars.UpdateMasks(ppar);


            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
            }
            if (ppar == null)
            {
                m_LogUC.Log.WriteLine("Failed to initialize the scanner with file: {0}", sPRV);
                m_LogUC.Log.Flush();
                MsgErr.Err(34, "Failed to initialize the scanner with file: " + sPRV, "Error");
                return null; // No parameters
            }
            m_LogUC.Log.WriteLine("Zendenix file used: {0}", sPRV);
            m_LogUC.Log.WriteLine("Zendenix Creation Time UTC: {0}, Last Access Time UTC: {1}",
                                    System.IO.File.GetCreationTimeUtc(sPRV), System.IO.File.GetLastAccessTimeUtc(sPRV));

            // The scanner ID from the parameter file feeds the output file name manager, when one
            // exists.
            if (m_OutFilenameManager != null)
                m_OutFilenameManager.UpdateScanId(prvContent.ScannerID());

            return prvContent;
        }

        /// <summary>
        /// Sets up the scanner for an existing scan file. Parameters come either embedded in the
        /// scan (ZendenixFromC3d) or from a file found by the scan's scanner ID. It then creates
        /// the scanner, loads preferences and reads the scan header. Any exception returns false
        /// with the message logged.
        /// </summary>
        bool InitParamFiles(string fnfile, bool usecur, bool force_choose)
        {
            try
            {
                string scannerId = ASingleScan.GetScannerIdFromFile(fnfile); // scanner id tag from project

                IVParams prefpar = ProcPrefParams;
                bool zendenixFromC3d = prefpar.GetSection("Processing").GetBool("ZendenixFromC3d", false);

                string ZendenixFilePath = null;
                string messageBoxAddText = "doesn't contain camera's calibration parameters";
                if (zendenixFromC3d)
                {
                    string scan = fnfile;

                    string zendenix;
                    string shortname;
                    // In the embedded branch, missing camera calibration is only logged; setup
                    // goes on without enabling the camera controls.
                    zendenix = SingleScan.GetZendenixFromFile(scan, out shortname);
                    ScannerEnv.PrvContent = new RelPrvContent(RelPrvContent.FromString(zendenix).Content);
                    m_LogUC.LogEx.WriteLine("ZENDENIX file {0} loaded from: {1}", shortname, fnfile);

                    ZendenixFilePath = fnfile;

                    if (ScannerEnv.PrvContent.Content.Corrections.CameraSet == null)
                    {
                        m_LogUC.LogEx.WriteLine("ZENDENIX file " + messageBoxAddText);
                    }
                    else
                    {
                        m_ucProcessingModes.Path2rpr = ZendenixFilePath;
                        m_ucProcessingModes.CheckCameraControls();
                    }
                                   
                }
                else
                {
                    string fnstoppar = "";

                    string fn = GetParamFile(scannerId, m_LogUC.LogEx);
                    // No parameter file for this scanner ID stops setup before any scanner is
                    // created.
                    if (fn == null)
                        return false;

                    ZendenixFilePath = fn;

                    if (SingleScan.CheckCameraParamsInZENDENIX(ZendenixFilePath))
                    {
                        m_ucProcessingModes.Path2rpr = ZendenixFilePath;
                        m_ucProcessingModes.CheckCameraControls();
                    }
                    else
                    {
                        fnstoppar = messageBoxAddText;
                    }

                    ScannerEnv.PrvContent = LoadParamsFiles(fn, usecur);
                    if (ScannerEnv.PrvContent == null)
                        return false;

                    // The missing-camera text is appended to the format string, so the log line
                    // gains it only when the file lacks camera parameters.
                    m_LogUC.LogEx.WriteLine("ZENDENIX file: {0}" + fnstoppar, fn);
                    m_LogUC.Log.WriteLine("ZENDENIX Creation Time UTC: {0}, Last Access Time UTC: {1}",
                            System.IO.File.GetCreationTimeUtc(fn), System.IO.File.GetLastAccessTimeUtc(fn));
                }
               



                // To set scanner we need PrvContent
                ScannerEnv.OpModes = new OperationModeManager();
                ScannerSpherical scanner = ScannerHelper.CreateScanner(AutoConnect);
                // Preferences are reloaded here, and the preferences structure is rebuilt from
                // them before the scanner is used.
                ScanPrefParams = ScannerHelper.LoadPrefs(m_LogUC.Log);
                CreateScanPreferencesStructure();

                if (scanner != null)
                {
                    m_scanner = scanner; /// Scanner created, assign
                    SetGlobalScannerParams();
                }
                else
                {
                    MsgErr.Err(29, m_LogUC.Log, "Failed to initialize the scanner with file: " + ZendenixFilePath);
                    return false;
                }

                m_OutFilenameManager.Update(new OFManagerSource(m_ScanPreferencesData));
                m_plugMan.Update(ScanPrefParams);

                // An "Abstract" scanner with AutoConnect means the device is not on yet. Power
                // events are hooked and false is returned, so the header read and control setup
                // below do not run.
                if (m_scanner.Name == "Abstract" && AutoConnect)
                {
                    m_scanner.OnPowerOn = OnPowerOnEvent;
                    m_scanner.OnPowerOff = OnPowerOffEvent;
                    return false; // Waiting for the scanner to turn on
                }

                ScanParams sc_pars = MFHelper.ReadScanHeader(fnfile);

                m_ScanPreferencesData.ScanFileName = fnfile;
                ScanPrefParams.GetSection("Log").Set("ScanFileName", fnfile);

                string CfgName = sc_pars.ConfigName;
                m_ScanPreferencesData.SetConfig(CfgName);
                // The density comes from the header's horizontal and vertical points-per-degree,
                // so the controls show the loaded scan's settings.
                m_ScanPreferencesData.SetDensity(sc_pars.GetHRes().PPD, sc_pars.GetVRes().PPD);
                m_ucFilters.ProcAnglesGB.ScanFileName = fnfile;

                // The scanner-type controls are built on the form's thread through InvHelper.Call.
                InvHelper.Call(this, InitScannerTypedControls, new object[] { force_choose });

                m_process.Scanner = m_scanner;

                if (AutoConnect)
                {
                    m_scanner.OnPowerOn = OnPowerOnEvent;
                    m_scanner.OnPowerOff = OnPowerOffEvent;
                }

                m_LogUC.LogEx.WriteLine("Scan is loaded from file {0}", fnfile);
                return true;
            }
            catch (Exception e)
            {
                m_LogUC.LogEx.WriteLine("Error: " + e.Message);
                return false;
            }
        }

        public void SetGlobalScannerParams()
        {

            // Does nothing until parameter file content has been loaded, since SetScanner depends
            // on it.
            if (ScannerEnv.PrvContent == null)
                return;


            m_ScanPreferencesData.SetScanner();
        }

        /// <summary>
        /// Each flag selects one control group to refresh from the preferences data; a null control
        /// is skipped.
        /// </summary>
        void UpdateControlsBySPD(bool qmain, bool qprev)
        {
            if (qmain && m_scanTab != null && m_scanTab.ucViParams1 != null)
                m_scanTab.ucViParams1.SyncUpParameters();

            if (qprev && m_ucPreViewDens != null)
                m_ucPreViewDens.SyncUp();
        }

        /// <summary>
        /// Replaces m_scp with a new scan processor for fileNametoProcess. The old one is cleaned
        /// first and its project directory is reused. It returns true in every case shown.
        /// </summary>
        private bool PreProcessScan()
        {
            SyncDownParams();
            string fn = fileNametoProcess;

            string projectDirectory = null;
            if (m_scp != null)
            {
                projectDirectory = m_scp.ProjectDirectory;
                m_scp.Clean(true);
            }

            m_scp = ASingleScan.Create(fn, projectDirectory, ProcFilters, ProcPrefParams, m_3DPars.GetMaskViewParams());

            m_ucFilters.Info1Text = "Processing statistic info";
            m_ucFilters.Info2Text = "Filtering statistic info";

            // Marks the monitor state as a loaded file, which differs from the virgin state set by
            // NewScan.
            stMonitor.State = ST.file | SCST;
            m_LogUC.SetText("Scan is ready for processing");

            UpdateMaintPanes();
            if (m_shortcloud != null)
                m_ucProcessingModes.SetPreviewCloudName(m_shortcloud, false);

            return true;
        }

        void UpdateMaintPanes()
        {
            if (m_ucMaint != null)
                m_ucMaint.UpdateProjectTree(m_scp);
            if (m_ucCalibration != null)
                m_ucCalibration.UpdateProject(m_scp);
        }

        /// <summary>
        /// Builds m_scp if needed, then applies the transform matrix, photo settings and parameters
        /// before computing. Compute runs only when the angle step succeeds, and the statistics are
        /// updated only on success.
        /// </summary>
        bool ProcessScan()
        {
            if (m_scp == null)
            {
                if (!PreProcessScan()) return false;
            }

            bool useTrMatr = m_ucProcessingModes.UseTrMatr;
            string extMatr = useTrMatr ? m_ucProcessingModes.TrMatr : null;
            m_scp.SetExtMatr(extMatr);

            // Photos are taken from the scanner ("onscanner") when ApplyPhotos is set; otherwise
            // "none" turns them off.
            string camPar = m_ucProcessingModes.ApplyPhotos ? "onscanner" : "none";
            m_scp.SetPhotos(camPar, m_ucProcessingModes.CameraParams, m_ucProcessingModes.CameraImprovePosition, 
                            true, m_ucProcessingModes.CameraContrast, m_ucProcessingModes.CameraSaturation);

            if (m_ucProcessingModes.ApplyPhotos)
            {
                // Logs the explicit camera parameter file, or the parameter file path in Path2rpr
                // when none is given.
                m_LogUC.LogEx.WriteLine("Camera params loaded from file {0}", string.IsNullOrEmpty(m_ucProcessingModes.CameraParams) ? m_ucProcessingModes.Path2rpr : m_ucProcessingModes.CameraParams);
            }
            m_LogUC.LogEx.WriteLine("Processing scan {0}...", m_scp.ScanFileName);

            m_scp.UpdateParameters(ProcPrefParams);

            m_LogUC.SetText("Processing scan...");
            bool ret = m_scp.AskOrSetAngles(true);

            if (ret)
                ret = m_scp.Compute(m_LogUC, true, true);

            m_LogUC.SetText("Ready");
            UpdateMaintPanes();

            if (ret)
            {
                m_ucFilters.Info1Text = "Points in Scan ~= " + m_scp.NumberOfPointsInScan();
                m_ucRGBComposite.Hist = m_scp.AHist();
            }
            UpdateMaintPanes();

            return ret;
        }

        /// <summary>
        /// Compares the sender with each toolbar button in turn and runs the first match.
        /// Exceptions from any handler are traced and logged rather than thrown to the caller.
        /// </summary>
        public void m_toolbar_ButtonClick(object sender, EventArgs e)
        {
            try
            {
                if (m_processButton == sender)
                {
                    m_LogUC.Log.WriteLine("processButton pressed");
                    m_processItem_Click(null, null);
                }
                else if (m_regularScanButton == sender)
                {
                    m_LogUC.Log.WriteLine("RegularScanButton pressed");
                    RegularScan();
                }
                else if (sender == m_saveButton)
                {
                    m_LogUC.Log.WriteLine("SaveButton pressed");
                    m_saveAsItem_Click(null, null);
                }
                else if (sender == m_ReFreshButton2)
                {
                    m_LogUC.Log.WriteLine("ReFreshButton2 pressed");
                    ApplyToImage();
                }
                else if (sender == m_ReFreshButton3)
                {
                    m_LogUC.Log.WriteLine("ReFreshButton3 pressed");
                    ApplyTo3D();
                }
                else if (sender == m_StopButton)
                {
                    // The abort flag is set before stopping, so the exception the stopped scan may
                    // throw is not reported as a failure in Scan.
                    AbortInProgress = true;
                    m_LogUC.Log.WriteLine("******* Stop pressed ********");
                    ucScanParameters sctab = m_scanTab;
                    // The pan motor is stopped directly only on a powered TorsaraHS with a
                    // rotating motor, before the running process is stopped.
                    if (IsTorsaraHS() && ScannerSpherical.Powered && sctab != null)
                    {
                        if (sctab.PanMotor.IsRotating())
                            sctab.PanMotor.Stop();
                    }
                    m_process.Stop();
                }
                else if (sender == m_NewScanButton)
                {
                    m_LogUC.Log.WriteLine("NewScanButton pressed");
                    NewScan();
                    m_LogUC.Log.WriteLine("NewScanButton end");
                }
                else if (sender == m_PreviewButton)
                {
                    m_LogUC.Log.WriteLine("PreviewButton pressed");
                    ScanPreview();
                }
            }
            catch (Exception exc)
            {
                ASingleScan.TraceError(exc);
                m_LogUC.LogEx.WriteLine(exc.Message, SystemColors.WindowText, true);
            }

        }

        void ScanPreview()
        {
            SyncDownParams();
            StoreScanPreferencesStructure();
            // Preview, new area and the area-from-last-scan actions all sync and store the
            // parameters first, then start one process step with no follow-up step.
            m_process.StartProcess(Preview, "Scan Preview Complete", null, null, null, null);
        }

        void NewArea(Object ob, EventArgs args)
        {
            SyncDownParams();
            StoreScanPreferencesStructure();
            m_process.StartProcess(NewAreaProc, "New Area Complete", null, null, null, null);
        }

        void NewAreaFromLastScan(Object ob, EventArgs args)
        {
            SyncDownParams();
            StoreScanPreferencesStructure();
            m_process.StartProcess(NewAreaFromLastScanProc, "New Area Complete", null, null, null, null);
        }
        void CopyAreaFromLastScan(Object ob, EventArgs args)
        {
            // Reuses the last scan's picture as the preview source. This does nothing until a scan
            // has succeeded in this session.
            if (m_LastScanPicture != null)
                m_LastPreview = m_LastScanPicture;
        }

        /// <summary>
        /// Resets the form for a new scan: virgin state, a new output file name, a refreshed scan
        /// tab and markers, and disabled camera buttons.
        /// </summary>
        void NewScan()
        {
            stMonitor.State = ST.virgin | SCST;

            SyncDownParams();
            StoreScanPreferencesStructure();

            m_OutFilenameManager.WorkPath = m_OutFilenameManager.NewFilename();

            if (m_scanTab != null)
            {
                m_scanTab.SyncUp();

                if (IsTorsaraHS() && ScannerSpherical.Powered)
                {
                    // On a powered TorsaraHS, the pan control reads the current angle so the new
                    // scan starts from the actual position.
                    m_scanTab.PanCtrl.SetCurAngle();
                }
            }

            m_ucMainMarkers.NewScan();

            if (m_ucCamera != null)
                m_ucCamera.EnableButtons(false);

            // Dropping m_scp makes a later ProcessScan call PreProcessScan again, using whatever
            // fileNametoProcess holds then.
            m_scp = null;
        }
    }
}

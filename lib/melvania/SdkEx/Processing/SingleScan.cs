/*
 * Wraps one scan file for a processing session. The constructor picks or creates a project folder,
 * opens a SphericalProcHelper on the scan, selects the scan's configuration and reads its settings
 * from the preferences. Each build queues tasks on that helper (a picture, a preview cloud, an
 * export cloud or a mesh) and runs them with MakeTasks. The resulting pad becomes m_rspad, which
 * the 2D view, the histogram, the marker and the user-mask code read afterwards. Filter and angle
 * settings are copied from preference sections and from the named masks of the shared
 * MaskViewParams before each build. The 2D view, the mask parameters, the shown content and the
 * toolbar layout file are static, so InitSDKControls must run before any instance is made, and
 * view updates are sent to the view's thread with Invoke.
 */
namespace melvania.SdkEx.Processing
{
	using System;
	using System.Reflection;
	using System.Collections;
	using System.Diagnostics;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Threading;
	using System.Windows.Forms;

	using melvania.lib.Gen;	
	using norlania.lib.math;
	using norlania.lib.math.geom;
	using norlania.lib.math.io;
	using melvania.lib.RSParm;
	using norlania.lib.log;
	using norlania.lib.system;

	using b_xml = melvania.lib.Gen.XmlClassHelper;
	using melvania.processing;
	using melvania.processing.mflib;
	using melvania.processing.mflib.common;
	using melvania.processing.mflib.readc3d;
	using melvania.processing.mflib.helper;
	using norlania.lib.math.scan;

	using melvania.c3d2ptx;
    using melvania.sc.RalvivikBridge;
    using norlania.valsato.ispc;
    using melvania.lib.Interfaces;
    using melvania.lib.RelPRV;
    using melvania.lib.Layers;
	using melvania.CorrLib;
	using IPC = norlania.valsato.ispc;
    using melvania.lib.RSPShow;
    using melvania.rs.DxMesh;
    using melvania.lib.Winc;
    using melvania.lib.MaskView;
    using melvania.processing.markers;
    using melvania.processing.camera;
    using melvania.sc.registry;
    using System.Xml;
    using SysaVio;

    /// <summary>
    /// Keeps per-scan state in instance fields and view-wide state in static fields, so every
    /// instance shares the statics. Each constructor overwrites m_mvpars and clears m_uvs.
    /// </summary>
    public class SingleScan : ISingleScan
	{
        /// <summary>
        /// Forwards to the processing helper, and does nothing once Clean has dropped it.
        /// </summary>
        public void Abort()
        {
            if (m_projhlp != null)
            {
                m_projhlp.Abort();
            }
        }

        /// <summary>
        /// Files ending in "c3d" have their configuration read from the scan itself; any other name
        /// is loaded as a stored configuration text. A null configuration text gives false.
        /// </summary>
        public static bool CheckCameraParamsInZENDENIX(string zendenixName)
        {
            string fn;
            // For a name ending in c3d, the output file name from GetZendenixFromFile is not used.
            // The check only needs the configuration text.
            string zendenix = zendenixName.EndsWith("c3d") ? GetZendenixFromFile(zendenixName, out fn) : Crunch.Load(zendenixName, "<?xml");
            return zendenix != null && zendenix.Contains("<corr:CameraSet>"); //fast check. if config doesn't contain CameraSet - there`s no images
        }

        /// <summary>
        /// Wraps MFHelper's read so that any exception is logged and becomes a null result with
        /// rprfn set to an empty string. On success, both values come from MFHelper.
        /// </summary>
        public static string GetZendenixFromFile(string sfn, out string rprfn)
        {
            try
            {
                string zendenix = null;
                zendenix = MFHelper.GetZendenixFromFile(sfn, out rprfn);
                return zendenix;
            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
            }
            rprfn = "";
            return null;
        }

        public void ClearObjects()
        {
        }
        /// <summary>
        /// m_dxy starts from "Make RSP/UV_ScenDXY" in the constructor and is replaced after each
        /// successful build or ShowImage rebuild, so it matches the resolution of the current pad.
        /// </summary>
        public double Resolution
        {
            get
            {
                return m_dxy;
            }
        }

        /// <summary>
        /// A value set here lasts only until the next UpdateRest, which reloads it from
        /// "Processing/StartAngle". Builds, SavePoints and UpdateParameters all call UpdateRest.
        /// PanTo behaves the same way with "Processing/EndAngle".
        /// </summary>
        public double PanFrom
        {
            get { return m_panFrom; }
            set { m_panFrom = value; }
        }

        public double PanTo
        {
            get { return m_panTo; }
            set { m_panTo = value; }
        }

        /// <summary>
        /// The 3D cap limits the preview cloud in _Compute. The 2D cap limits exported meshes in
        /// MakeMesh and the export cloud in SetExportParams.
        /// </summary>
        private const int MaxNVisible3DPoints = 10000000;
        private const int MaxNVisible2DPoints = 50000000;
        private c3d2ptx.SphericalProcHelper m_projhlp = null;
        /// <summary>
        /// Holds DCorr. It is still the field default of 0 when the constructor passes it to the
        /// helper, and the DCorr setter forwards later changes.
        /// </summary>
        double m_dcorr;
        /// <summary>
        /// Set by SetPhotos. It is compared case-insensitively with "none" in NeedCamera, and with
        /// "onscanner", "istar" and "fisheye" in SetExportParams and _Compute.
        /// </summary>
        string m_photomode = "none";
        bool m_saveunpaintedpoints = true;
        private double m_saturation = 1.0;
        public static string LastLogFn = null;
        double m_panFrom;
        double m_panTo;
        double m_Bottom;
        double m_Top;
        int m_DirMask;
        /// <summary>
        /// Percentages read from PF_Points and PF_PointsExport and divided by 100 before use, so
        /// the default of 10 becomes a fraction of 0.1.
        /// </summary>
        double m_PercentShow;
        double m_PercentExport;
        string m_scanfn;
        string m_pts;
        /// <summary>
        /// Set only by InitSDKControls. The constructor dereferences it, so that call must come
        /// first.
        /// </summary>
        public static uc2DView m_uc2d;
        static ProjectParameters m_ProcParams;
        static IVParams m_PrefParams;
        static string m_ToolStripPanelFile;
        /// <summary>
        /// Static, so it holds the project directory of the most recently constructed scan, and
        /// Clean of any instance deletes that folder.
        /// </summary>
        static string m_sprj;
        string m_cameraparams;
        bool m_recalibpos;
        double m_contrast;
        bool m_iscomputed;
        double m_dxy;
        IDeflectionInfo m_def;
        RSPadCS m_rspad;
        RayInfoEx m_rays;
        /// <summary>
        /// The content shown in the 2D view. _ShowImage creates it, and the constructor and
        /// ClearMemoryS set it back to null. bUseUVSColor treats null as "no layer colors".
        /// </summary>
        static UVRSPShow m_uvs;
        BitMask m_ExportMask;
        /// <summary>
        /// Mask names looked up in m_mvpars by GetMask. UpdateFilters and ParametersToLog read
        /// fields of the result without a null check, so each of these masks must exist in the mask
        /// parameters.
        /// </summary>
        private const string cstExportMask = "Export Mask";

        private const string cstSmallAreas = "Small Areas";

        private const string cstIncidenceAngle = "Incidence Angle";

        private const string cstIntensityMax = "Intensity Max";

        private const string cstIntensityMin = "Intensity Min";

        private const string cstDistanceHigh = "Distance High";

        private const string cstDistanceLow = "Distance Low";

        private const string cstContradictoryData = "Contradictory Data";

        private const string cstContradictoryPass = "Contradictory Passes";

        private const string cstGaps = "Gaps";

        /// <summary>
        /// Never changes, and is only written to the parameter log.
        /// </summary>
        private const bool m_bSectorMode = false;

        /// <summary>
        /// Hooks set by the host. SetPreviewCloud receives the preview cloud path after each build,
        /// SetExportCloud receives each saved export file, and RalvivikViewChecked decides whether
        /// a preview cloud is built. _Compute and SavePoints call them without null checks.
        /// </summary>
        public static Action<string,bool> SetPreviewCloud;

        public static Action<string> SetExportCloud;

        public static Func<bool> RalvivikViewChecked;

        public static MaskViewParams MVParams
        {
            get { return m_mvpars; }
            set { m_mvpars = value; }
        }

        static MaskViewParams m_mvpars = null;

        /// <summary>
        /// Signature of ClearControl, so ClearMemoryS can run it on the control's thread with
        /// Invoke.
        /// </summary>
        private delegate void KCC(Control cc);

        /// <summary>
        /// The order of steps matters. The project folder must exist before the helper is opened in
        /// it, the helper's scan header supplies the configuration name, and the deflection info is
        /// read only after ScannerEnv.PrvContent.Config is settled.
        /// </summary>
        public SingleScan(string fname, string dirname, ProjectParameters ProcParams,
            IVParams PrefParams, MaskViewParams mvpars)
		{
			m_mvpars = mvpars;
			m_PrefParams=PrefParams;
			m_ProcParams=ProcParams;
			m_uvs = null;
			// init nstance variables
			m_iscomputed = false;
			// Throws if InitSDKControls has not yet set the static view.
			m_uc2d.OnContextMenu = new ViewContextMenuHandler(ContextMenu);
			m_scanfn=fname;
			if (dirname==null)
			{
				DateTime dt = DateTime.Now; 
				// With no directory given, a sibling folder named after the scan plus the current
				// time is used, with ':' and then '/' replaced by '.'. A scan at C:\d\s1.c3d
				// therefore gets C:\d\s1_<date time>, where the time parts are joined by dots.
				// (Only the time is changed: a '/' of the folder is a separator on Linux.)
				dirname = Path.Combine(Path.GetDirectoryName(fname),Path.GetFileNameWithoutExtension(fname)+"_"+dt.ToString().Replace(':','.').Replace('/','.'));
			}
			// A given directory that already exists is used as it is, without being emptied.
			if (!Directory.Exists(dirname))
			{
				Directory.CreateDirectory(dirname);
			}

            m_sprj=dirname;
			m_projhlp = new SphericalProcHelper(m_scanfn,ScannerEnv.PrvContent.ScanParametersFile, m_sprj);
            
            string c3dconfig = m_projhlp.m_ScanHeader.ConfigName;
            // When the scan names a configuration that the environment does not list, the current
            // ScannerEnv configuration stays in effect and only a log line is written.
            if (!new ArrayList(ScannerEnv.PrvContent.Configs).Contains(c3dconfig))
            {
                LogWin.Default.LogEx.WriteLine("Can't find configuration {0}, use default {1}", c3dconfig, ScannerEnv.PrvContent.Config);
            }
            else
            {
                ScannerEnv.PrvContent.Config = c3dconfig;
            }

			m_def=ScannerEnv.PrvContent.GetDeflectionInfo(ScannerEnv.PrvContent.Config);
			
			m_projhlp.SetDCorr(m_dcorr);

			string ScannerId=ScannerEnv.PrvContent.ScannerIdentification().ScannerId;
			LogWin.Default.Log.WriteLine("Project directory: {0}",dirname);
			// The preference value must be stored as a double, or the unboxing cast throws.
			m_dxy = (double)PrefParams["Make RSP/UV_ScenDXY"];
			UpdateRest(PrefParams);

            m_rays = MFHelper.ReadConfig(ScannerEnv.PrvContent, c3dconfig);
		}

		/// <summary>
		/// Copies the pan range, the elevation limits, the trim type and the point percentages from
		/// a preference set into fields, which SetAngles, SetExportParams and the cloud tasks read
		/// later. Elevations are shifted by 90, so a LowFrontAngle of -45 gives m_Bottom 45 and a
		/// HighFrontAngle of 60 gives m_Top 150.
		/// </summary>
		private void UpdateRest(IVParams SecPrefPars)
		{
			// panorama settings
			IParams fcp = SecPrefPars.GetSection("Filters");
			m_panFrom=(double)SecPrefPars["Processing/StartAngle"];
			m_panTo=(double)SecPrefPars["Processing/EndAngle"];

			m_Bottom = (double)SecPrefPars["Processing/LowFrontAngle"]+90.0;
			m_Top = (double)SecPrefPars["Processing/HighFrontAngle"]+90.0;
			// The trim type selects a direction mask: 1 for front, 2 for back and 3 for both. Any
			// other value leaves m_DirMask unchanged.
			switch (SecPrefPars["Processing/TrimType"] as string)
			{
				case "Base": m_DirMask=3; break;
				case "Front": m_DirMask=1; break;
				case "Back": m_DirMask=2; break;
			}
			// Each percentage falls back to 10 when its key is absent.
			m_PercentShow=fcp.GetInt("PF_Points",10);
			m_PercentExport=fcp.GetInt("PF_PointsExport",10);
		}
		
		#region Common resources

		/// <summary>
		/// Runs on the view's thread and shows the current m_uvs.
		/// </summary>
		private void SetContent(uc2DView uc2d)
		{
			uc2d.SetContent(m_uvs);
		}

		private void SyncUp2D(uc2DView uc2d)
		{
			uc2d.SyncUp(m_mvpars);
		}

		#endregion Common resources

		/// <summary>
		/// Estimates the count instead of reading it: 0.11 times the file size in bytes, truncated.
		/// A 100,000,000 byte file gives 11,000,000, and a missing file gives 0.
		/// </summary>
		public static UInt64 PointsInScan(string fn)
		{
			if (!File.Exists(fn)) { return 0; }
			FileInfo fi = new FileInfo(fn);
			UInt64 filelen = (UInt64)fi.Length;
			UInt64 pts = (UInt64)(filelen * 0.11);
			return pts;
		}

        /// <summary>
        /// Picks the image format from the target's extension, ignoring case. .bmp, .gif and .jpg
        /// map to their formats, and anything else, such as .tif or .jpeg, is written as PNG. Null
        /// arguments and exceptions during the save give false, and the exceptions are logged.
        /// </summary>
        private bool bmpsave(string fnc3d, Bitmap bmp)
        {
            if (bmp == null || fnc3d == null)
                return false;
            try
            {
                ImageFormat fmt;
                switch (Path.GetExtension(fnc3d).ToLower())
                {
                    case ".bmp": fmt = ImageFormat.Bmp; break;
                    case ".gif": fmt = ImageFormat.Gif; break;
                    case ".jpg": fmt = ImageFormat.Jpeg; break;
                    default: fmt = ImageFormat.Png; break;
                }
                bmp.Save(fnc3d, fmt);
            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a new full picture on every call, which Amp_picture and SaveDistanceMap rely on.
        /// The step is 0.017453292519943295 divided by m_dxy, capped at 20. An m_dxy of 0.002 gives
        /// about 8.73, and 0.0005 gives 20 instead of about 34.9.
        /// </summary>
        public RSPadM GetRsPSPH()
        {
            bool corr = (bool)m_PrefParams["Processing/CorrectAByZ"];
            double step = Math.Min(20.0, 0.017453292519943295 / m_dxy);
            return m_projhlp.BuildFullImage(step, corr);
        }

        /// <summary>
        /// Writes the "A" layer as an image to fname. Only if that save succeeds, it also writes
        /// the "D" layer alone, on the same grid and in binary form, to the same name with the
        /// extension changed to dmap, so scan.png pairs with scan.dmap. A null name does nothing.
        /// </summary>
        public void SaveDistanceMap(string fname)
        {
            if (fname == null)
                return;
            RSPadM rsp = GetRsPSPH();
            Mem amp = rsp.GetBedArray("A");
            using (Bitmap bm = RGBComposite.MakeBitmap(amp, ""))
            {
                if (bmpsave(fname, bm))
                {
                    RSPadM dmap = new RSPadM(rsp.Grid);
                    dmap.AddBedA("D", rsp.GetBedArray("D"));
                    using (FileStream fs = new FileStream(Path.ChangeExtension(fname, "dmap"), FileMode.Create))
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        dmap.Save(bw);
                    }
                }
            }
        }

        public int[] AHist()
        {
            return AHist("A");
        }

        /// <summary>
        /// Builds a 256-bin histogram of the named layer of the current pad. Values are clamped to
        /// 0..20000 and binned as v*256/20001, truncated, so 10000 lands in bin 127 and 20000 or
        /// more in bin 255. The result is null when there is no pad or no such layer, and a layer
        /// that is not a MemS makes the cast throw.
        /// </summary>
        public int[] AHist(string sname)
        {
            // GetRSPadM() returns null before the first build, which the null check below handles.
            RSPadM rsp = m_rspad == null ? null : GetRSPadM().RSP;
            if (rsp == null)
                return null;
            MemS mem = (MemS)rsp.GetBedArray(sname);
            if (mem == null)
                return null;
            int[] hist = new int[256];
            for (int i = 0; i < mem.NX; i++)
            {
                for (int j = 0; j < mem.NY; j++)
                {
                    int v = mem[i, j];
                    if (v > 20000) v = 20000;
                    if (v < 0) v = 0;
                    hist[(int)(v * 256 / 20001.0)]++;
                }
            }
            return hist;
        }

        /// <summary>
        /// Null until InitSDKControls has set the view.
        /// </summary>
        public static melvania.lib.MaskView.MaskView MaskView
        {
            get
            {
                if (m_uc2d == null)
                    return null;
                return m_uc2d.View;
            }
        }

        /// <summary>
        /// Keeps one log file per session. The cached name is reused while that file exists;
        /// otherwise a new time-stamped name is made and cached.
        /// </summary>
        public static string LogFileName
        {
            get
            {
                LastLogFn = _LogFileName("log", LastLogFn);
                return LastLogFn;
            }
        }

        /// <summary>
        /// Creates the application directory and its Log subfolder on every read, so the folder of
        /// the returned path exists. The file itself is not created here.
        /// </summary>
        public static string ErrorLogFileName
        {
            get
            {
                string dir = Preferences.ApplicationDirectory;
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                dir = Path.Combine(dir, "Log");
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                return Path.Combine(dir, "Error.elog");
            }
        }

        /// <summary>
        /// The new name is the current date and time with ':' and '/' replaced by '.', plus the
        /// given extension, inside the Log folder under the application directory.
        /// </summary>
        private static string _LogFileName(string _ext, string _last)
        {
            if (File.Exists(_last))
                return _last;
            string dir = Preferences.ApplicationDirectory;
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            dir = Path.Combine(dir, "Log");
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            string name = DateTime.Now.ToString().Replace(':', '.') + "." + _ext;
            name = name.Replace('/', '.');
            return Path.Combine(dir, name);
        }

        public static ProjectParameters GetProcParams(ScannerIdentification si)
        {
            return new ProjectParameters();
        }

        public static void TraceError(Exception e)
        {
            LogWin.TraceErrorEx(e);
        }

        /// <summary>
        /// Closes the helper and then deletes the whole project directory recursively; errors
        /// during the delete are ignored. The directory is deleted only when bDel is true.
        /// </summary>
        public void Clean(bool bDel)
        {
            // Once the helper is dropped, a second call finds none and deletes nothing, whatever
            // bDel is.
            if (m_projhlp != null)
            {
                try
                {
                    m_projhlp.Close();
                }
                catch (Exception e)
                {
                    LogWin.TraceErrorEx(e);
                }
                // Comes from the static m_sprj, so this is the folder of the most recently
                // constructed scan.
                string dir = ProjectDirectory;
                m_projhlp = null;
                m_rays = null;
                m_rspad = null;
                try
                {
                    if (bDel && Directory.Exists(dir))
                        Directory.Delete(dir, true);
                }
                catch
                {
                }
            }
            m_projhlp = null;
        }

        /// <summary>
        /// Forces a full collection and waits for finalizers. Builds, memory clearing and ShowImage
        /// use it.
        /// </summary>
        public void FreeMem()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Registers three parameter descriptions that are embedded as resources of this assembly.
        /// </summary>
        public static void InitSDK()
        {
            GRes res = GRes.Inst(typeof(SingleScan));
            PDescr.Register(res.ResourceStream("PrefSEL.PDescr.xml"));
            PDescr.Register(res.ResourceStream("Mesh.PDescr.xml"));
            PDescr.RegisterFromResource(typeof(SingleScan).Assembly, "SCPreferences.PDescr.XML");
        }

        /// <summary>
        /// Must run before any SingleScan is constructed, because it sets the static m_uc2d that
        /// the constructor uses. Any exception here is shown in a message box instead of
        /// propagating.
        /// </summary>
        public static void InitSDKControls(Control view2D, Control view3D, IVParams PrefParams)
        {
            try
            {
                Preferences.Prefs = (RootVParams)PrefParams;
                ToolStripContainer tsc = CtrlFinder.FindChildControl(view2D.TopLevelControl, typeof(ToolStripContainer)) as ToolStripContainer;
                ToolStripPanel top = tsc.TopToolStripPanel;
                object o = CtrlFinder.GetChildControlEx(view2D, typeof(uc2DView), top, true, true, ASingleScan.IsMaint());
                m_uc2d = o as uc2DView;
                if (m_uc2d.MarkersControl != null)
                {
                    m_uc2d.MarkersControl.AutoNextNumber = true;
                }
                IParams sec = PrefParams.GetSection("2DTabWindow");
                int width = (int)sec["WindowWidth"];
                // The width is set between two FlipState calls, so the tools window ends in its
                // earlier state but with the new width.
                m_uc2d.ToolsWindow.FlipState();
                m_uc2d.ToolsWindow.Width = width;
                m_uc2d.ToolsWindow.FlipState();
                m_uc2d.HideMasks(true);
                sec = PrefParams.GetSection("FMaskViewToolWindow");
                width = (int)sec["WindowWidth"];
                FMaskView.ToolWinWidth = width;
                // Only the first button with that tooltip is renamed.
                foreach (ToolStripButton btn in m_uc2d.View.PaintBar.Items)
                {
                    if (btn.ToolTipText == "Scanner to Point")
                    {
                        btn.ToolTipText = "Compute Gane";
                        break;
                    }
                }
                ucMarkers2d mc = m_uc2d.MarkersControl;
                Markers markers = Markers.Default;
                if (mc != null)
                {
                    mc.Markers = markers;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Overwrites the layout file with the embedded Rebar.xml and applies it. The file path
        /// comes from m_ToolStripPanelFile, which LoadToolBarPosition sets before calling this.
        /// </summary>
        public static void ToolBarPositionFromResource(ToolStripContainer rb)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                Stream s = GRes.Inst(typeof(SingleScan)).ResourceStream("Rebar.xml");
                doc.Load(s);
                doc.Save(m_ToolStripPanelFile);
                LoadToolBarPosition(rb);
            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
            }
        }

        /// <summary>
        /// Restores toolbar positions from Rebar.xml in the application directory, in the format
        /// that SaveInPanel writes. When the file is missing, the embedded layout is written there
        /// first and then loaded.
        /// </summary>
        public static void LoadToolBarPosition(ToolStripContainer rb)
        {
            try
            {
                m_ToolStripPanelFile = Path.Combine(Params3D.ApplicationDirectory, "Rebar.xml");
                if (!File.Exists(m_ToolStripPanelFile))
                {
                    ToolBarPositionFromResource(rb);
                    return;
                }
                try
                {
                    try
                    {
                        // Layout is suspended while strips move between panels and resumed in the
                        // finally block, so each panel is laid out once.
                        rb.ContentPanel.SuspendLayout();
                        rb.TopToolStripPanel.SuspendLayout();
                        rb.BottomToolStripPanel.SuspendLayout();
                        rb.LeftToolStripPanel.SuspendLayout();
                        rb.RightToolStripPanel.SuspendLayout();
                        rb.SuspendLayout();
                        // Only strips that start in the top panel are candidates. They are taken
                        // out and then placed as the file says.
                        ArrayList strips = new ArrayList();
                        foreach (ToolStrip ts in rb.TopToolStripPanel.Controls)
                        {
                            strips.Add(ts);
                        }
                        rb.TopToolStripPanel.Controls.Clear();

                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(m_ToolStripPanelFile);
                        foreach (XmlNode pnode in doc.DocumentElement)
                        {
                            XmlElement panel = pnode as XmlElement;
                            if (panel == null) continue;
                            foreach (XmlNode tnode in panel)
                            {
                                XmlElement tel = tnode as XmlElement;
                                if (tel == null) continue;
                                string name = tel.GetAttribute("Name");
                                ToolStrip strip = null;
                                foreach (Control c in strips)
                                {
                                    if (c.Name == name)
                                    {
                                        strip = c as ToolStrip;
                                        break;
                                    }
                                }
                                // A strip is removed from the candidates once it is placed, so a
                                // name repeated in the file affects only its first entry, and
                                // unknown names are skipped.
                                if (strip == null) continue;
                                strips.Remove(strip);
                                // GetAttribute returns an empty string for a missing attribute, so
                                // int.Parse throws and the catch below falls back to the embedded
                                // layout.
                                int w = int.Parse(tel.GetAttribute("Width"));
                                int h = int.Parse(tel.GetAttribute("Height"));
                                int x = int.Parse(tel.GetAttribute("X"));
                                int y = int.Parse(tel.GetAttribute("Y"));
                                strip.Size = new Size(w, h);
                                strip.Location = new Point(x, y);
                                switch (panel.Name)
                                {
                                    case "Top": rb.TopToolStripPanel.Controls.Add(strip); break;
                                    case "Bottom": rb.BottomToolStripPanel.Controls.Add(strip); break;
                                    case "Left": rb.LeftToolStripPanel.Controls.Add(strip); break;
                                    case "Right": rb.RightToolStripPanel.Controls.Add(strip); break;
                                }
                            }
                        }
                        // Strips that the file does not mention go back to the top panel, so none
                        // of them is lost.
                        foreach (Control c in strips)
                        {
                            rb.TopToolStripPanel.Controls.Add(c);
                        }
                    }
                    catch (Exception e)
                    {
                        LogWin.TraceError(e);
                        // Replaces the layout file with the embedded one and loads that instead.
                        ToolBarPositionFromResource(rb);
                    }
                }
                finally
                {
                    // Each panel is resumed without layout and then laid out explicitly, so the
                    // positions set above are applied in one pass.
                    rb.ContentPanel.ResumeLayout(false);
                    rb.TopToolStripPanel.ResumeLayout(false);
                    rb.TopToolStripPanel.PerformLayout();
                    rb.BottomToolStripPanel.ResumeLayout(false);
                    rb.BottomToolStripPanel.PerformLayout();
                    rb.LeftToolStripPanel.ResumeLayout(false);
                    rb.LeftToolStripPanel.PerformLayout();
                    rb.RightToolStripPanel.ResumeLayout(false);
                    rb.RightToolStripPanel.PerformLayout();
                    rb.ResumeLayout(false);
                    rb.PerformLayout();
                }
            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
            }
        }

        /// <summary>
        /// Writes one element per panel, named by its Dock value, which gives Top, Bottom, Left and
        /// Right as LoadToolBarPosition expects. Each ToolStrip child element holds Width, Height,
        /// X, Y and Name attributes, and controls that are not ToolStrips are skipped.
        /// </summary>
        private static void SaveInPanel(ToolStripPanel t, XmlElement docEl)
        {
            XmlElement panel = docEl.OwnerDocument.CreateElement(t.Dock.ToString());
            docEl.AppendChild(panel);
            foreach (Control c in t.Controls)
            {
                if (!(c is ToolStrip)) continue;
                XmlElement el = docEl.OwnerDocument.CreateElement("ToolStrip");
                Size sz = c.Size;
                Point loc = c.Location;
                el.SetAttribute("Width", sz.Width.ToString());
                el.SetAttribute("Height", sz.Height.ToString());
                el.SetAttribute("X", loc.X.ToString());
                el.SetAttribute("Y", loc.Y.ToString());
                el.SetAttribute("Name", c.Name);
                panel.AppendChild(el);
            }
        }

        /// <summary>
        /// Writes to the path that LoadToolBarPosition set. On failure, the file is deleted so the
        /// next load falls back to the embedded layout.
        /// </summary>
        public static void SaveToolBarPosition(ToolStripContainer rb)
        {
            if (!Directory.Exists(Params3D.ApplicationDirectory))
            {
                Directory.CreateDirectory(Params3D.ApplicationDirectory);
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement("Panels"));
                XmlElement root = doc.DocumentElement;
                SaveInPanel(rb.TopToolStripPanel, root);
                SaveInPanel(rb.BottomToolStripPanel, root);
                SaveInPanel(rb.LeftToolStripPanel, root);
                SaveInPanel(rb.RightToolStripPanel, root);
                doc.Save(m_ToolStripPanelFile);
            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
                if (File.Exists(m_ToolStripPanelFile))
                {
                    try
                    {
                        File.Delete(m_ToolStripPanelFile);
                    }
                    catch (Exception ex)
                    {
                        LogWin.TraceError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Each read gives a new instance.
        /// </summary>
        public static ProjectParameters ProcDflt
        {
            get { return new ProjectParameters(); }
        }

        /// <summary>
        /// Each read parses the embedded PrefDflt.xml into a new preference tree, so changes to one
        /// result do not affect another.
        /// </summary>
        public static IVParams PrefDflt
        {
            get
            {
                RootVParams prefs = new RootVParams();
                XmlDocument doc = new XmlDocument();
                Stream s = GRes.Inst(typeof(SingleScan)).ResourceStream("PrefDflt.xml");
                doc.Load(s);
                prefs.FromXml(doc.DocumentElement);
                return prefs;
            }
        }

        /// <summary>
        /// Each read loads the embedded MaskEdit.xml into a new mask parameter object.
        /// </summary>
        public static MaskViewParams MasksDflt
        {
            get
            {
                Stream s = GRes.Inst(typeof(SingleScan)).ResourceStream("MaskEdit.xml");
                return (MaskViewParams)b_xml.LoadXML(s, uc2DView.GetParType());
            }
        }
		
		public string ScanFileName 
		{
			get { return m_scanfn; }
		}

		public ProjectParameters GetProcParams()
		{
			return m_ProcParams;
		}

		public IVParams GetPrefParams()
		{
			return m_PrefParams;
		}

		/// <summary>
		/// Tries the identification stored in the file first. A null or empty result triggers
		/// parsing of the configuration text, and if there is no configuration text either, that
		/// null or empty value is returned.
		/// </summary>
		public static string GetScannerIdFromFile(string sFileName)
		{
            string r = MFHelper.GetScannerIdFromFile(sFileName);

            if (r == null || r == string.Empty)
            {
                string zendenix = MFHelper.GetZendenixFromFile(sFileName);
                if (zendenix != null)
                {
                    RelPrvContent prv = RelPrvContent.FromString(zendenix);
                    r = prv.ScannerIdentification().ScannerId;
                }
            }

            return r;
		}

		public bool SetConfiguration(IPrvContentS ScanParams,string cfg)
		{
			return true;
		}

		/// <summary>
		/// Mode 1 clears the 2D view, mode 3 forces a collection, and mode 4 does both. Any other
		/// mode, or no current scan, does neither. The memory summary is printed in every case.
		/// </summary>
		public static void MemoryInfo(TextWriter output, int mode)
		{
			SingleScan scan = ASingleScan.GetSingleScan();
			if (scan != null)
			{
				switch(mode)
				{
					case 1: 
						scan.ClearMemory(m_uc2d != null ? m_uc2d.Parent:null, null);
						break;
					case 3: 
						scan.FreeMem();
						break;
					case 4:
						{
							scan.ClearMemory(m_uc2d != null ? m_uc2d.Parent:null, null);
							scan.FreeMem();
							break;
						}
				}
			}
			ShowSummary(output);
		}

		private static void ShowSummary(TextWriter tw)
		{
			string[] s1s = MemInfo.Summary();
			foreach (string s in s1s)
			{
				tw.WriteLine(s);
			}
		}

		/// <summary>
		/// Packs the pan and elevation limits into the array the helper expects. Base (3) gives 8
		/// values: from, to, bottom, min(top, 179.999), from, to, max(-top, -179.999), -bottom.
		/// Front gives the first four. Back gives from, to, max(-top, -179.999), -bottom, because
		/// ofs is 0. With m_Bottom 45 and m_Top 150, the back pair is -150 and -45.
		/// </summary>
		private void SetAngles()
		{
			int maxi;

			if (m_DirMask==3) maxi = 8; else maxi = 4;
			double[] angles = new double[maxi];

			int ofs=m_DirMask==2 ? 0:4;
			angles[0]=m_panFrom;
			angles[1]=m_panTo;
			if (m_DirMask!=2)
			{
				angles[2]=m_Bottom;
				angles[3]= Math.Min(m_Top, 180.0-0.001);
			}
			if (m_DirMask!=1)
			{
				angles[ofs+2]=Math.Max(-m_Top, -180.0+0.001);
				angles[ofs+3]=-m_Bottom;
			}
			if (m_DirMask==3)
			{
				angles[4]=m_panFrom;
				angles[5]=m_panTo;
			}
			m_projhlp.SetAngles(angles);
		}

        /// <summary>
        /// Searches the shared mask parameters in order for a matching NAME and returns the first
        /// match, or null when none matches.
        /// </summary>
        private static MaskViewParamsMasksMask GetMask(string name)
        {
            foreach (MaskViewParamsMasksMask m in m_mvpars.Masks.Mask)
            {
                if (m.NAME == name)
                    return m;
            }
            return null;
        }

		/// <summary>
		/// Each filter is on only when both its own mask and the "Export Mask" have UseIn3D set, so
		/// turning off the export mask's 3D use disables every filter but keeps its value. Area,
		/// angle and gap come from DValue; intensity and distance limits come from Value, truncated
		/// to int. The filters are stored in parm and handed to the helper.
		/// </summary>
		private void UpdateFilters(ProjectParameters parm)
		{
			MaskViewParamsMasksMask gm = GetMask(cstExportMask);
			bool c3d = gm.UseIn3D;
			MaskViewParamsMasksMask fm;

			fm = GetMask(cstSmallAreas);
			parm.Filters.MinArea = fm.DValue;
			parm.Filters.UseMinArea = fm.UseIn3D & c3d;

			fm = GetMask(cstIntensityMax);
			parm.Filters.AMax = (int)fm.Value;
			parm.Filters.UseAMax = fm.UseIn3D & c3d;

			fm = GetMask(cstIntensityMin);
			parm.Filters.AMin = (int)fm.Value;
			parm.Filters.UseAMin = fm.UseIn3D & c3d;

			fm = GetMask(cstDistanceHigh);
			parm.Filters.DMax = (int)fm.Value;
			parm.Filters.UseDMax = fm.UseIn3D & c3d;

			fm = GetMask(cstDistanceLow);
			parm.Filters.DMin = (int)fm.Value;
			parm.Filters.UseDMin = fm.UseIn3D & c3d;

			fm = GetMask(cstIncidenceAngle);
			parm.Filters.IncidenceAngle = fm.DValue;
			parm.Filters.UseIncAngle = fm.UseIn3D & c3d;

			fm = GetMask(cstGaps);
			parm.Filters.GapWidth = fm.DValue;
			parm.Filters.UseGaps = fm.UseIn3D & c3d;

			fm = GetMask(cstContradictoryData);
			parm.Filters.UseCtrData = fm.UseIn3D & c3d;

			fm = GetMask(cstContradictoryPass);
			parm.Filters.UseContrAmp = fm.UseIn3D & c3d;

			m_projhlp.Filters = parm.Filters;
		}

		/// <summary>
		/// With express view on, it shows a coarse picture in a modal mask editor and hands the
		/// drawn "Mask" layer to the helper; with it off, only SetAngles runs. False means stop:
		/// either the dialog was cancelled or only a JPEG of the express view was wanted.
		/// </summary>
		public bool AskOrSetAngles(bool AskAngles)
		{
			if (ShowEv())
			{
                // ShowMarkers and ShowChangeBG are changed for the dialog and restored in the
                // finally block, whichever way the method leaves.
                bool markerv = m_mvpars.ShowMarkers;
                m_mvpars.ShowMarkers = false;
                bool showbg = m_mvpars.Backgrounds.ShowChangeBG;
                m_mvpars.Backgrounds.ShowChangeBG = ASingleScan.IsMaint();

				try
				{

				IVParams psh = m_PrefParams.GetSection("Processing");
                // Uses the same +90 shift as UpdateRest, so the default of -45 gives 45.
                double ph = (psh.GetDouble("EVLowFrontAngle", -45.0) + 90.0);
                RSPadCS rcs = this.m_projhlp.GetExpressView(ph);

                string save_layer = m_mvpars.Masks.ActiveMaskLayer;
                m_mvpars.Masks.ActiveMaskLayer = "Mask";

                IMaskViewContent evcont = new UVRSPShow(rcs, m_mvpars);
                FMaskView frm = new FMaskView(m_mvpars);
                // In export-only mode, the express view's "A" layer is written as a JPEG named
                // after the helper's scan name (scan.c3d becomes scan.jpg), and the method returns
                // without showing the dialog.
                if (OnlyExportEv())
                {
                    IVal2Color c2c = UVRSPShow.GetMEDTPars(((UVRSPShow)evcont).GetBackground("A")).GetColorConvertor();
                    string fn = m_projhlp.ScanName;
                    string ffn = Path.ChangeExtension(fn, "jpg");
                    using (Bitmap bm = Bitlib.RSPadM2Bitmap(rcs.RSP, "A", c2c))
                    {
                        bm.Save(ffn, ImageFormat.Jpeg);
                    }
                    LogWin.Default.LogEx.WriteLine(ffn + " saved.");
                    return false;
                }
                evcont.uvScale = 1.341104507446289e-06;

                frm.SetContent(evcont);

                bool ok = frm.ShowDialog() == DialogResult.OK;
                // Restored before the dialog result is checked, so a cancel also restores the
                // layer name.
                m_mvpars.Masks.ActiveMaskLayer = save_layer;
                if (!ok)
                {
                    return false;
                }

                // Only the drawn layer is handed over, on a new pad that shares the grid and
                // coordinates of the express view.
                RSPadCS mskrcs = GetSingleLayer(rcs, "Mask", "Mask");
                this.m_projhlp.SetExpressMask(mskrcs);

				}finally
				{

					m_mvpars.ShowMarkers = markerv;
                    m_mvpars.Backgrounds.ShowChangeBG = showbg;
				}
			}
			else
			{
				SetAngles();
			}
			return true;
		}

		/// <summary>
		/// Builds a new pad on the grid of rcs that holds only the bit layer mn, under the name
		/// _newName. The coordinate system and the point lookup are taken from rcs.
		/// </summary>
		RSPadCS GetSingleLayer(RSPadCS rcs, string mn, string _newName)
		{
            RSPadM rsp = new RSPadM(rcs.RSP.Grid);
			rsp.AddBedB(_newName, rcs.RSP.GetBedBitMask(mn));
			RSPadCS newrcs = new RSPadCS(rsp, rcs.CS, new FGetPoint(rcs.GetPoint));
			return newrcs;
		}

		/// <summary>
		/// Needs a helper and a built pad. The helper's user mask is set only when "User Mask" has
		/// 3D use and the pad has a "bUserMask" layer; otherwise it is cleared. UpdateBuildParams
		/// calls this before every build and export.
		/// </summary>
		public void SetUserMask()
		{
            if (m_projhlp == null || m_rspad == null)
                return;
			MaskViewParamsMasksMask mvm = GetMask("User Mask");
			bool useinc3d = mvm.UseIn3D;
			BitMask m = m_rspad.RSP.GetBedBitMask("bUserMask");
			if (useinc3d && m!=null)
			{
				RSPadCS mskrcs = GetSingleLayer(m_rspad, "bUserMask", "Mask");
				m_projhlp.SetUserMask(mskrcs);
			}
			else
			{
				m_projhlp.SetUserMask(null);
			}
		}

		bool ShowEv()
		{
			IVParams psh = GetPrefParams().GetSection("Processing");
			return psh.GetBool("ShowExpressView");
		}

		bool OnlyExportEv()
		{
			IVParams psh = GetPrefParams().GetSection("Processing");
			return psh.GetBool("OnlyExportExpressView", false);
		}

		public bool Compute(ILogWin log, bool g2d, bool g3d)
		{
			try
			{
				return _Compute(log);
			}
            catch (ThreadAbortException )
			{
                m_projhlp.Abort();
					GC.Collect();
					GC.WaitForPendingFinalizers();
			}
			return false;
		}

        /// <summary>
        /// The step is 0.017453292519943295 divided by m_dxy and by the subsampling ratio, so m_dxy
        /// 0.001 with a ratio of 2 gives about 8.73. Exports allow up to 50,000,000 visible points;
        /// other meshes allow 2,000,000.
        /// </summary>
        private void MakeMesh(string fn, double scale, bool ex)
        {
            int smpl = (int)m_PrefParams["Filters/PF_SubsamplingRatio"];
            int visiblemax = ex ? MaxNVisible2DPoints : 2000000;

            m_projhlp.MakeMesh(fn, scale, 0.017453292519943295 / m_dxy / smpl, visiblemax);
        }

		/// <summary>
		/// Only the exact string "Points" selects points. Any other value makes SavePoints build a
		/// mesh.
		/// </summary>
		private bool bExportPoints()
		{
			string sexport = m_PrefParams["Processing/ExportPointsOrMesh"] as string;
            return (sexport == "Points");
		}

        /// <summary>
        /// Angles and percentages are read first, then filters from the masks, then the helper
        /// parameters, then the user mask. Before the first build m_rspad is null, so SetUserMask
        /// returns without touching the helper's user mask.
        /// </summary>
        private void UpdateBuildParams()
        {
            UpdateRest(m_PrefParams);
            UpdateFilters(m_ProcParams);
            m_projhlp.SetParm(m_ProcParams.Filters, m_ProcParams.CentralDistance,
                m_ProcParams.SmoothLF);

            SetUserMask();
        }

        /// <summary>
        /// Returns the percentage when NormBrightness is on and -1 when it is off. For example, on
        /// with 2.5 gives 2.5.
        /// </summary>
        private double GetAutoBright()
        {
            bool auto = (bool)m_PrefParams.GetBool("Processing/NormBrightness", false);
            double per = (double)m_PrefParams.GetDouble("Processing/NormBrightnessPercent", 0.0);
            return (auto == true) ? per : -1;
        }

		/// <summary>
		/// Returns false when the build fails, and the "Build done" log line is then missing.
		/// </summary>
		public bool _Compute(ILogWin log)
		{
			if (m_ProcParams == null) Console.WriteLine("Warning: no FilterParams found");
			bool ret = true;
			
			try
			{
                // Settings are refreshed and earlier tasks dropped before new tasks are queued.
                UpdateBuildParams();
				m_projhlp.ClearTasks();

				// Set before the tasks run; a failed build clears it again.
				m_iscomputed = true;
				// Export settings are applied with the camera cleared. For on-scanner photos, the
				// camera is set again just below, after this reset.
				SetExportParams(false);

                int scale = (int)m_PrefParams["Processing/ExportScale"];
				string ofn = m_PrefParams["FILENAME/SAVEAS/C3DFileName"] as string;
                double dxy = (double)m_PrefParams["Make RSP/UV_ScenDXY"];
                // The preview cloud always goes to cloud.ptb in the project folder and is
                // overwritten by each build.
                m_pts = m_sprj + "/cloud.ptb";
                IRPoint2Color clr = null;
                MFBuildPicturePack p = null;
                bool usecolors = bUseUVSColor();

                // The picture task's Result is valid only after MakeTasks below has run.
                p = m_projhlp.AddPictureTask(null, null, false, 0.017453292519943295 / dxy);
                FGetColor clrpnt = null;
                // On-scanner photos color the cloud, so layer colors are turned off for this
                // build.
                if (NeedCamera() && m_photomode.ToLower() == "onscanner")
                {
                    m_projhlp.SetCameraParams(m_photomode, m_cameraparams, IO.GetFullNameWithoutExtension(ScanFileName) + "_img", false, false, true, false, m_contrast, m_saturation, null);
                    usecolors = false;
                }
                if (usecolors)
                {
                    // Layer colors use the content already shown and the pad of the previous
                    // build, because CreatePaintRSPAD reads the current m_rspad before it is
                    // replaced.
                    clr = CreatePaintRSPAD();
                    if (clr != null)
                    {
                        clrpnt = new FGetColor(clr.GetColor);
                    }
                }

                // RalvivikViewChecked and SetPreviewCloud are static hooks and must be assigned
                // before a build, or a null call throws into the catch.
                bool inview = RalvivikViewChecked();
                if (inview)
                {
                    // The preview keeps the PF_Points share of points (10 gives 0.1), up to
                    // MaxNVisible3DPoints.
                    m_projhlp.AddCloudTask(m_pts, "ptb", "um", clrpnt, m_PercentShow / 100.0, MaxNVisible3DPoints);
                }

				ParametersToLog();
				ShowSummary(LogWin.Default.Log);
				// Runs every queued task: the picture, the optional preview cloud and, for
				// on-scanner photos, the camera work.
				m_projhlp.MakeTasks();

				// m_dxy is updated only after the tasks succeed, so ShowImage sees the same
				// resolution and does not rebuild.
				m_rspad = p.Result;
				m_dxy = dxy;
				// Called even when no preview cloud was queued in this build.
				SetPreviewCloud(m_pts, true);

                //export cloud according to autosave properties which region(s) should be stored
                bool fex = m_PrefParams.GetSection("Filters").GetBool("PF_ForceExport");
                if (fex)
                {
                    // With a preview built and format ptb, cloud.ptb is copied to the save-as
                    // name. Any other format, or no preview, goes through SavePoints with mode 1
                    // for points or 2 for a mesh, which refreshes the settings and clears the task
                    // list again.
                    string enft = m_PrefParams["Processing/ExportFormat"] as string;
                    if (inview && enft == "ptb")
                        //the preview cloud is already saved as ptb, so we only copy it to the
                        //real place where we want it to be
						{
							File.Copy(m_pts, ofn, true);
						}
                    else 
                        SavePoints(ofn, enft, bExportPoints() ? 1 : 2, scale);
                }
			}
			catch (Exception e)
			{
                LogWin.Default.LogEx.WriteLine("Build failed");
                LogWin.TraceErrorEx(e);
				m_iscomputed = false;
				ret = false;
			}
			finally
			{
                if (ret)
                    LogWin.Default.LogEx.WriteLine("Build done");
			}

			// Collection and the summary run after success and after failure.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			ShowSummary(LogWin.Default.Log);
			return ret;
		}

		/// <summary>
		/// Builds a point painter from the current pad, the "Scene Properties" color settings, the
		/// ray deflector and the "User Mask". The shown content is passed only when layer colors
		/// are on.
		/// </summary>
		APaintRSPad CreatePaintRSPAD()
		{
			IVParams psh = m_PrefParams.GetSection("Scene Properties");
			RSPadCS rcs = GetRSPadM();
			IRayDeflector rd = m_rays.Deflector;

			return new APaintRSPad(rcs, new ConvertColor(psh), rd, bUseUVSColor() ? m_uvs : null, GetMask("User Mask"));
		}

        public object GetPrimaryProject
        {
            get
            {
                return m_projhlp.GetMFHelper;
            }
        }

        public SphericalProcHelper GetProcHelper
        {
            get
            {
                return m_projhlp;
            }
        }

        /// <summary>
        /// Also resets m_pts to this path, which NumberOfFilteredPoints counts.
        /// </summary>
        public string GetCloudName()
        {
            return m_pts = m_sprj + "/cloud.ptb";
        }

        public void SetRSPad(RSPadCS rsp)
        {
            m_rspad = rsp;
        }

        /// <summary>
        /// The orientation comes from ZUp (inverted), UseAbsPan and UseTilt. With an external
        /// matrix loaded by SetExtMatr, the helper's matrix is multiplied by it on the right. The
        /// ExportScale preference is returned through scale.
        /// </summary>
        public double[,] GetMatrix(out int scale)
        {
            scale = (int)m_PrefParams["Processing/ExportScale"];
            bool zup = (bool)m_PrefParams["Processing/ZUp"];
            bool pan = (bool)m_PrefParams["Processing/UseAbsPan"];
            bool tilt = (bool)m_PrefParams["Processing/UseTilt"];
            int orient = CloudOrientation.GetOrientation(!zup, pan, tilt, false);
            double[,] rt = m_projhlp.GetMatrix(orient);
            if (m_extmatr != null)
            {
                Matr clm = new Matr(rt);
                Matr extm = new Matr(m_extmatr);
                clm *= extm;
                rt = clm.ToDouble();
            }
            return rt;
        }

        /// <summary>
        /// A null, empty or missing file clears the external matrix. Otherwise the loaded matrix is
        /// kept for GetMatrix and SetCPT.
        /// </summary>
        public void SetExtMatr(string ftr)
        {
            if (ftr == null || ftr == "" || !File.Exists(ftr))
            {
                m_extmatr = null;
                return;
            }
            Matr tr = Matr.LoadMatr(ftr);
            m_extmatr = tr.ToDouble();
        }

        /// <summary>
        /// Gives the helper the same orientation as GetMatrix, together with the external matrix,
        /// for cloud export.
        /// </summary>
        void SetCPT()
        {
            bool zup = (bool)m_PrefParams["Processing/ZUp"];
            bool pan = (bool)m_PrefParams["Processing/UseAbsPan"];
            bool tilt = (bool)m_PrefParams["Processing/UseTilt"];
            m_projhlp.SetCPT(CloudOrientation.GetOrientation(!zup, pan, tilt, false), m_extmatr);
        }

        /// <summary>
        /// Pushes the export settings to the helper: exorien is on when Aspect is non-zero, the
        /// export percentage is divided by 100, and the altitude (default 0) sets refraction. With
        /// _setCamera, the camera is set only when the folder "&lt;scan path without
        /// extension&gt;_img" exists or the configuration is an iStar image; otherwise the earlier
        /// camera settings stay. Without _setCamera, the camera is cleared.
        /// </summary>
        void SetExportParams(bool _setCamera)
        {
            bool onpnt = (bool)m_PrefParams["Processing/ExportPointsOnGrid"];
            bool exorien = (double)m_PrefParams["Processing/Aspect"] != 0;
            int subsmpl = (int)m_PrefParams["Filters/PF_SubsamplingRatio"];
            bool corr = (bool)m_PrefParams["Processing/CorrectAByZ"];
            double alt = (double)m_PrefParams.GetDouble("Processing/Altitude", 0.0);
            SetCPT();
            m_projhlp.SetCloudParams(exorien, subsmpl, onpnt, m_PercentExport / 100.0,
                corr, GetAutoBright(), int.MaxValue, MaxNVisible2DPoints);
            m_projhlp.SetDefaultRefraction(alt);
            
            if (_setCamera)
            {
                string dn = ScanFileName;
                dn = IO.GetFullNameWithoutExtension(dn) + "_img";
                if (Directory.Exists(dn) || CameraProcessing.IsIStarImage(m_cameraparams))
                    switch (m_photomode.ToLower())
                    {
                        case "onscanner":
                            m_projhlp.SetCameraParams(m_photomode, m_cameraparams, dn, false, m_recalibpos, false, m_saveunpaintedpoints, m_contrast, m_saturation, null);
                            break;
                        case "istar":
                        case "fisheye":
                            m_projhlp.SetCameraParams(m_photomode, m_cameraparams, dn, true, false, false, m_saveunpaintedpoints, m_contrast, m_saturation, null);
                            break;
                        default:
                            _setCamera = false;
                            break;
                    }
            }
            else
            {
                m_projhlp.SetCameraParams(null, null, null, false, false, true, false, 0d, 1d, null);
            }
        }

        /// <summary>
        /// SaveBTXv2 turns "btx" into "btxv2". The scale is formatted with no decimals, so 1000.0
        /// gives "1000" and 2.6 gives "3".
        /// </summary>
        void SetExportTask(string fname, string fmt, double scale, FGetColor apt, bool _setParams)
        {
            if (_setParams)
            {
                SetExportParams(NeedCamera());
            }
            bool save2 = (bool)m_PrefParams["Processing/SaveBTXv2"];
            if (save2 && fmt == "btx") fmt = "btxv2";
            m_projhlp.AddCloudTask(fname, fmt, scale.ToString("F0"), apt);
        }

		/// <summary>
		/// A scale of 0 takes ExportScale from the preferences. Mode 2 builds a mesh; any other
		/// mode clears the tasks and runs a single export cloud task, colored from layers only when
		/// those are enabled. The result is true in either case.
		/// </summary>
		public bool SavePoints(string fname, string fmt, int md, double scale)
		{
            UpdateBuildParams();
			
			if (scale==0)
				scale=(int)m_PrefParams["Processing/ExportScale"];
			if (md!=2)
			{
				m_projhlp.ClearTasks();
				IRPoint2Color rpclr = CreatePaintRSPAD();
				FGetColor clrpnt = rpclr == null || !bUseUVSColor() ? null : new FGetColor(rpclr.GetColor);
				SetExportTask(fname, fmt, scale, clrpnt, true);
				m_projhlp.MakeTasks();
			}
			else
			{
				MakeMesh(fname, scale, true);
			}
                SetExportCloud(fname);
			return true;
		}

		/// <summary>
		/// No camera configuration gives false. An iStar image configuration gives true even
		/// without an image folder. Otherwise, the image folder must exist and the mode must not be
		/// "none".
		/// </summary>
		bool NeedCamera()
		{ 
            if (m_cameraparams == null)
                return false;
            if (CameraProcessing.IsIStarImage(m_cameraparams))
                return true;
			string dn = ScanFileName;
			dn = IO.GetFullNameWithoutExtension(dn) + "_img";
			if (Directory.Exists(dn) && m_photomode.ToLower()!="none") //this depends if user want in general to use camera
				return true;
			return false;
		}


		#region UI
		/// <summary>
		/// Passes the shared mask parameters to the view's SyncDown, and does nothing before
		/// InitSDKControls.
		/// </summary>
		public static void SyncDown()
		{
			if (!(m_uc2d == null))
			{
				m_uc2d.SyncDown(m_mvpars, false);
			}
		}

		/// <summary>
		/// Runs _UpdateImage on the view's thread and returns its result. Returns false when there
		/// is no view or nothing is shown. UpdatePreView does the same from static context.
		/// </summary>
		public bool UpdateImage()
		{
			if (m_uc2d == null || m_uvs == null)
				return false;
			return (bool)m_uc2d.Invoke(new VCC(_UpdateImage));
		}

        public static bool UpdatePreView()
        {
            if (m_uc2d == null || m_uvs == null)
                return false;
            return (bool)m_uc2d.Invoke(new VCC(_UpdateImage));
        }

        public bool ShowImage(bool update)
        {
            LogWin.Default.Log.WriteLine("Start ShowImage");
            if (m_uc2d == null)
                return false;

            double dxynew = (double)m_PrefParams["Make RSP/UV_ScenDXY"];
            // When the resolution preference has changed since the last build, only the picture is
            // rebuilt, at the new step; for example, 0.001 gives about 17.45.
            if (m_dxy != dxynew)
            {
                m_dxy = dxynew;
                m_projhlp.ClearTasks();
                SetExportParams(false);
                MFBuildPicturePack p = m_projhlp.AddPictureTask(null, null, false, 0.017453292519943295 / dxynew);
                m_projhlp.MakeTasks();
                m_rspad = p.Result;
            }
            ParametersToLog();
            FreeMem();
            ShowSummary(LogWin.Default.Log);
            // GetRSPadM() returns null before any build, so r is null then.
            RSPadM r = m_rspad == null ? null : GetRSPadM().RSP;
            if (r == null)
                return false;

            // With update set, the mask filters are reapplied to the picture layers before
            // display.
            if (update)
            {
                UpdateFilters(m_ProcParams);

                MFHelper.UpdatePicture(r, m_ProcParams);
            }

            // _ShowImage touches view controls, so it runs on the view's thread, and Invoke waits
            // for its result.
            return (bool)m_uc2d.Invoke(new ShowImageCall(_ShowImage));

        }

        public void ClearMemory(Control c2, Control c3)
        {
            ClearMemoryS(c2, c3);
        }

        /// <summary>
        /// Looks up the 2D view inside c2 and clears it on c2's thread. m_uvs is dropped only when
        /// c2 is given.
        /// </summary>
        public static void ClearMemoryS(Control c2, Control c3)
        {
            if (c2 != null)
            {
                object o = c2.Invoke(new CtrlFinder.GCC(CtrlFinder.FindChildControl), c2, typeof(uc2DView));
                uc2DView uc2d = o as uc2DView;
                if (uc2d != null)
                {
                    c2.Invoke(new KCC(ClearControl), uc2d);
                }
                m_uvs = null;
            }

            // Only a thread with a message loop pumps: Mono's X11 driver has one event queue for
            // the process, and a worker thread pumping it takes the window thread's events.
            if (Application.MessageLoop)
                Application.DoEvents();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public void ResetPrefParams(IVParams newpars)
        {
        }

        /// <summary>
        /// Based on the file-size estimate. A scan whose rays have more than one pass is divided by
        /// 1.5, so 11,000,000 becomes 7,333,333.
        /// </summary>
        public ulong NumberOfPointsInScan()
        {
            ulong rv = 0;
            if (m_scanfn != null)
            {
                rv = PointsInScan(m_scanfn);
                if (m_rays != null && m_rays.NPasses() != 1)
                {
                    rv = (UInt64)(rv / 1.5);
                }
            }
            return rv;
        }

        /// <summary>
        /// Counts points in the preview cloud file. m_pts is null until a build or GetCloudName
        /// sets it.
        /// </summary>
        public int NumberOfFilteredPoints()
        {
            return melvania.DxExport.PtbExporter.NumPts(m_pts);
        }

        public bool IsTorsaraHS()
        {
            return true;
        }

        /// <summary>
        /// True from the start of a build and cleared again if the build fails.
        /// </summary>
        public bool Computed
        {
            get
            {
                return m_iscomputed;
            }
        }

        public bool Processed
        {
            get
            {
                return false;
            }
        }

        public string ProjectDirectory
        {
            get
            {
                return m_sprj;
            }
        }

        /// <summary>
        /// Returns the background image of the shown content, or null before InitSDKControls.
        /// </summary>
        public Bitmap Background
        {
            get
            {
                if (m_uc2d == null || m_uc2d.View == null)
                    return null;
                return IMaskViewContent.BackGround.GetImage();
            }
        }

        /// <summary>
        /// Returns the first background whose BedName matches, or null.
        /// </summary>
        MaskViewParamsBackgroundsBackground GetBackground(string s)
        {
            foreach (MaskViewParamsBackgroundsBackground g in m_mvpars.Backgrounds.Background)
            {
                if (g.BedName == s) return g;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the full picture on every read and colors its "A" layer with the settings of
        /// the "A" background. An out-of-memory failure is logged and then rethrown.
        /// </summary>
        public Bitmap Amp_picture
        {
            get
            {
                if (m_uc2d == null || m_uc2d.View == null)
                    return null;
                try
                {
                    RSPadM rsp = GetRsPSPH();
                    Mem bm = rsp.GetBedArray("A");
                    return UVRSPShow.MakeBitmap(bm, "A", GetBackground("A"));
                }
                catch (Exception e)
                {
                    if (e is System.OutOfMemoryException)
                    {
                        LogWin.Default.LogEx.WriteLine("OutOfMemoryException during BMP generation");
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns "#config &lt;name&gt;", followed by the helper's tilt line when it has one.
        /// </summary>
        public string[] MarkersHeader()
        {
            string ch = "#config " + m_projhlp.ConfName;
            string s = m_projhlp.TiltDataLine();
            if (s == null) return new string[] { ch };
            return new string[] { ch, s };
        }
        #endregion UI

        /// <summary>
        /// Merges sPre into the stored preferences, reads the angle fields from sPre itself, and
        /// recomputes the filters. Angles and percentages reach the helper only at the next build.
        /// </summary>
        public void UpdateParameters(IVParams sPre)
        {
            m_PrefParams.Update(sPre, false);
            UpdateRest(sPre);
            UpdateFilters(m_ProcParams);
        }

        /// <summary>
        /// Reads the named masks without null checks, so each must exist in the mask parameters.
        /// </summary>
        public void ParametersToLog()
        {
            TextWriter log = LogWin.Default.Log;
            log.WriteLine(" =========== Parameters =========");
            MaskViewParamsMasksMask m = GetMask(cstIntensityMax);
            log.WriteLine("AMax = {0} UseAmpMax3d = {1}", m.Value, m.UseIn3D);
            m = GetMask(cstIntensityMin);
            log.WriteLine("AMin = {0} UseAmpMin3d = {1}", m.Value, m.UseIn3D);
            m = GetMask(cstDistanceHigh);
            log.WriteLine("LMax = {0} UseZFilterMax3d = {1}", m.Value, m.UseIn3D);
            m = GetMask(cstDistanceLow);
            log.WriteLine("LMin = {0} UseZFilterMin3d = {1}", m.Value, m.UseIn3D);
            m = GetMask(cstIncidenceAngle);
            log.WriteLine("IncidenceAngle = {0:F2} UseIncidenceAngle = {1}", m.Value, m.UseIn3D);
            m = GetMask(cstContradictoryData);
            log.WriteLine("UseContrData3d = {0}", m.UseIn3D);
            m = GetMask(cstSmallAreas);
            log.WriteLine("SmallArea = {0} UseSmallArea = {1}", m.DValue, m.UseIn3D);
            log.WriteLine("RSP_Mode(Generate Z) = {0}", m_PrefParams["Make RSP/RSP_Mode"]);
            double dxy = (double)m_PrefParams["Make RSP/UV_ScenDXY"];
            log.WriteLine("UV_ScenDXY = {0}", dxy);
            log.WriteLine("SectorMode = {0}", m_bSectorMode);
            if (IsTorsaraHS())
            {
                log.WriteLine("PanFrom = {0} PanTo = {1} ElevationForward = {2} ElevationBackword = {3}",
                    PanFrom, PanTo, m_Bottom, m_Top);
                log.WriteLine("ExBaseAngle = {0}", m_PrefParams["Processing/ExBaseAngle"]);
                log.WriteLine("TrimType = {0}", m_PrefParams["Processing/TrimType"]);
                log.WriteLine("SectorMode = {0}", m_bSectorMode);
            }
            bool fex = m_PrefParams.GetSection("Filters").GetBool("PF_ForceExport");
            log.WriteLine("% visualize = {0} % export = {1}", m_PrefParams["Filters/PF_Points"], m_PrefParams["Filters/PF_PointsExport"]);
            log.WriteLine("Force Export = {0}", fex);
            log.WriteLine(" ================================");
        }

		#region Interface implementatation
		/// <summary>
		/// The setter forwards the new value to the helper while one exists.
		/// </summary>
		public double DCorr
		{
			get { return m_dcorr; }
			set 
			{ 
				m_dcorr = value;
				if (m_projhlp!=null) m_projhlp.SetDCorr(value);
			}

		}

		public void ApplyDCorr(ref VD3 pt)
		{
		}

		/// <summary>
		/// Static, so unnamed markers are numbered M$0, M$1 and so on across all instances, and the
		/// counter is never reset.
		/// </summary>
		private static int marknum = 0;

		/// <summary>
		/// Removes every marker with a name from mrk before adding, so incoming markers replace
		/// existing ones of the same name. Unnamed markers get a generated name.
		/// </summary>
		public void _SetMarkers(MarkerAA[] mrk)
		{
            Markers markers = Markers.Default;
            string[] ss = new string[mrk.Length];
            int k = 0;
			foreach (MarkerAA m in mrk)
			{
				ss[k++]=m.Name;
			}
			foreach (string s in ss)
			{
				markers.RemoveMarker(s);
			}
			
			foreach (MarkerAA m in mrk)
			{
                Marker nm = new Marker(m);
				string mnm = m.Name;
				if (mnm==null || mnm=="")
				{
					mnm = "M$"+marknum++;
					nm.Name = mnm;
				}
				markers.AddMarker(nm);
			}
		}

		/// <summary>
		/// Each grips tool in the view is selected exactly when its name is in s, and it is redrawn
		/// only if its selection changed.
		/// </summary>
		public void SelectMarkers(string[] s)
		{
			ArrayList gt = m_uc2d.View.Tools(typeof(GripsTool));
			foreach (GripsTool gts in gt)
			{
				bool found=false;
				foreach (string ms in s)
				{
					if (ms==gts.Name)
					{
						found=true;
						break;
					}
				}
				bool dif = gts.Selected!=found;
				gts.Selected=found;
				if (dif) gts.Invalidate(m_uc2d.View);
			}
		}

		/// <summary>
		/// A null names array means all markers. Names that are not found leave null entries. Needs
		/// a built pad, because the distance and grid come from m_rspad.
		/// </summary>
		public MarkerAA[] _GetMarkers(string[] names)
		{
            Markers markers = Markers.Default;
			string[] names0 = markers.Names;
			if (names==null) names=names0;
			int n = names.Length;
			int n0= names0.Length;
			MarkerAA[] m = new MarkerAA[n];
            ScanRect scanrect = m_rspad.CS;
			for (int j=0; j<n; j++)
			{
				string s = names[j];
				for (int i=0; i<n0; i++)
				{
					if (names0[i]!=s) continue;
                    Marker mt = markers[names0[i]];
					m[j] = new MarkerAA(mt.Name,  mt.Pt3D.X, mt.Pt3D.Y, mt.Pt3D.Z, mt.Type);
					int x,z,d;
					Point ppt = mt.Pt2D;
					// Flips the row: with NY 1000, a 2D Y of 10 gives z 989.
					x = ppt.X; z = scanrect.GridRect.NY - 1 - mt.Pt2D.Y;
					// The "D" layer must be a MemI, or the cast throws.
					d = ((MemI)m_rspad.RSP.GetBedArray("D"))[x, z];
					int detui;
					int detvi;
                    ScanRect.GetUVUnit(scanrect.ScanRectData, x, z, out detui, out detvi);
                    VD3 dv = new VD3((double)detui, (double)detvi, (double)d);
					m[j].PointSph = dv;
					break;
				}
			}
			return m;
		}


		#endregion Interface implementatation
		
		public IDeflectionInfo DeflectionParams
		{
			get
			{
				return m_def;
			}
		}

        /// <summary>
        /// Returns null before any build. Otherwise it adds a "UserMask" bit layer to the pad the
        /// first time, which changes the shared pad.
        /// </summary>
        public RSPadCS GetRSPadM()
        {
            if (m_rspad == null) return null;
            if (m_rspad.RSP.GetBedBitMask("UserMask") == null)
            {
                m_rspad.RSP.AddBedB("UserMask");
            }
            return m_rspad;
        }

		public RayInfoEx RayInfo
		{
			get
			{
				return m_rays;
			}
		}

		/// <summary>
		/// Needs shown content and the UseLayerColors preference, which defaults to false.
		/// </summary>
		bool bUseUVSColor()
		{
			IVParams psh = GetPrefParams().GetSection("Processing");
			bool b = m_uvs!=null && psh.GetBool("UseLayerColors", false);
			return b;
		}

        public static IMaskViewContent IMaskViewContent
        {
            get
            {
                return m_uvs;
            }
        }

        /// <summary>
        /// Runs on the view's thread. It makes new content from m_rspad, sets "bUserMask" as the
        /// active layer for both the content and the view, then refreshes colors and markers.
        /// Exceptions are logged and give false.
        /// </summary>
        bool _ShowImage()
        {
            LogWin.Default.Log.WriteLine("Start _ShowImage");
            
            try
            {
                m_uc2d.Invoke(new SUP(SyncUp2D), m_uc2d);
                SyncUp2D(m_uc2d);
                m_mvpars.Masks.ActiveMaskLayer = "bUserMask";
                m_uvs = new UVRSPShow(m_rspad, m_mvpars);
                m_uvs.uvScale = 1.341104507446289e-06;
                m_uvs.ProjPoint = (IProjPoint)RayInfo.Deflector;
                m_uc2d.View.ActiveLayer = m_mvpars.Masks.ActiveMaskLayer;
                m_uc2d.View.ActiveLayerVisible = true;
                SetContent(m_uc2d);
                m_uvs.UpdateColors();
                Markers.Default.UpdateViews();
                LogWin.Default.Log.WriteLine("Leave _ShowImage");
                return true;
            }
            catch (Exception ex)
            {
                LogWin.TraceErrorEx(ex);
                return false;
            }
        }

        /// <summary>
        /// Refreshes the shown content's colors and copies the active mask color and visibility to
        /// the view. When the view shows the active layer, the content's copy of that layer is set
        /// invisible. Exceptions are logged and give false.
        /// </summary>
        private static bool _UpdateImage()
        {
            try
            {
                m_uvs.UpdateColors();
                m_uc2d.View.ActiveColor = m_uvs.ActiveMaskColor;
                m_uc2d.View.ActiveLayerVisible = m_uvs.GetVisible(m_uvs.ActiveMaskName);
                if (m_uc2d.View.ActiveLayerVisible)
                {
                    m_uvs.SetVisible(m_uvs.ActiveMaskName, false);
                }
                m_uc2d.View.Invalidate(true);
                return true;
            }
            catch (Exception ex)
            {
                LogWin.TraceErrorEx(ex);
                return false;
            }
        }

        private delegate bool ShowImageCall();
		private delegate void SCO(uc2DView uc2d, UVRSPShow uvs);
		private delegate void SP();
		private delegate void SUP(uc2DView uc2d);
		private delegate bool VCC();

		/// <summary>
		/// True when no export mask is set; otherwise true only where the mask bit is clear.
		/// </summary>
		private bool IsGoodVert(int i, int j)
		{
			if (m_ExportMask == null) return true;
			return !m_ExportMask[i,j];
		}

		/// <summary>
		/// Returns Color.Empty when the dialog is not confirmed with OK.
		/// </summary>
		Color GetColor(Color c)
		{
			ColorDialog cd = new ColorDialog();
			cd.Color = c;
			cd.FullOpen = true;
			DialogResult r = cd.ShowDialog();
			if (r!=DialogResult.OK)
				return Color.Empty;
			return cd.Color;
		}

		/// <summary>
		/// Runs on the control's thread through Invoke, and ignores controls that are not a
		/// uc2DView.
		/// </summary>
		static void ClearControl(Control cc)
		{
			uc2DView uc2d = cc as uc2DView;
			if (uc2d!=null)
			{
				uc2d.Clear();
				uc2d.Invalidate(true);
			}
		}

        private MenuItem ContextMenu(Point pt)
        {
            return null;
        }

        void SetResolveSettings()
        {
        }


		public void EditSettings()
		{
		}

		/// <summary>
		/// Only stores the camera settings. NeedCamera, SetExportParams and _Compute read them at
		/// the next build or export.
		/// </summary>
		public void SetPhotos(string _mode, string _config, bool _recalibr, bool _saveunpainted, 
			double _contrast, double _saturation)
		{
			m_cameraparams = _config;
			m_photomode = _mode;
			m_recalibpos = _recalibr;
			m_saveunpaintedpoints = _saveunpainted;
			m_contrast = _contrast;
			m_saturation = _saturation;
		}

        public void SaveCameraPosition(string fn)
        {
            m_projhlp.SaveCameraPosition(fn);
        }

        /// <summary>
        /// The external matrix set by SetExtMatr, or null. GetMatrix and SetCPT use it.
        /// </summary>
        double[,] m_extmatr = null;
    }
}

/*
 * Controls a spherical scanner whose head turns in azimuth, with a mirror axis, optional cameras
 * and a battery. Scans, moves, parking, zero-mark searches and photo shots each run on their own
 * thread, and their results come back as events on SPHNotificator.m_sphNotificator rather than as
 * return values. LaunchScanPolygon turns scan-mode settings into a SphericalScanData; _LaunchScan
 * then counts down any start delay, finds the zero mark if needed, builds the scan starter m_ss
 * and an optional real-time preview, and runs the scan. The members m_ss, m_ppf, m_ScanImage,
 * m_imgHandler, m_scanLine and m_Cancel are shared between the public calls and those worker
 * threads. Photo and camera calls need m_ss from a launched scan. The preview line getters need
 * GetImageSize to allocate m_scanLine first.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Drawing;
using System.IO;

using ICaldeLio;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.scan;
using norlania.lib.system;
using melvania.sc.ScanLib;
using melvania.sc.HWCameras;
using melvania.sc.RalvivikBridge;
using melvania.lib.Interfaces;
using melvania.lib.Streaming;
using melvania.lib.Gen;
using melvania.scanProc.ScanRTProcess;
using melvania.sc.InitModules;
using melvania.sc.Deflection;
using melvania.sc.ScanDeflection;
using SysaVio;
using melvania.lib.HWEnv;

namespace CaldeLio
{
    /// <summary>
    /// Exposed to COM. Implements both the general scanner interface and the spherical one on top
    /// of ScannerBase.
    /// </summary>
    [ComVisible(true)]
    public class SPHScanner : ScannerBase, IScanner, IScannerSpherical
    {
        /// <summary>
        /// Built on first use by CreateCalculator and kept from then on. GetCalculator reconfigures
        /// this same instance on every call.
        /// </summary>
        protected IScannerCalculator m_Calc;
        /// <summary>
        /// Looked up lazily from the module's function-block table by GetCameraStatus or
        /// CreateCalculator. The photo-series callback is registered at the moment the helper is
        /// first found.
        /// </summary>
        protected FBCameraHelper m_CameraHelper;
        /// <summary>
        /// The same object is handed to every scan starter, so EraseTiltData and
        /// ForceTiltForNextScan change what the next scan sees.
        /// </summary>
        protected CollectedTiltData m_TiltData = new CollectedTiltData();
        /// <summary>
        /// Set only after _LocateZeroMark passes its cancel check, and reset in its finally block
        /// whether the search succeeds or fails.
        /// </summary>
        public bool AzimuthIndexSearchInProgress = false;
        /// <summary>
        /// Set by StopCurrentScan. Cleared by LocateZeroMark and at the start of _LaunchScan.
        /// Polled during the start delay and around the zero-mark search.
        /// </summary>
        protected bool m_Cancel = false;
        protected bool m_needReInitCamera = true;

        /// <summary>
        /// Returns null when modules are not loaded or the battery block is missing or disabled.
        /// Otherwise it returns the block's battery object.
        /// </summary>
        public melvania.sc.ScanLib.ISmartBattery Battery
        {
            get
            {
                if (Scan.Modules == null) return null;
                var bat = (FBBatteryCBUS)Scan.Modules.Fblocks[FBRole.FBBattery];
                if (bat != null && bat.IsEnabled) return bat.b;
                return null;
            }
        }

        /// <summary>
        /// Clears m_HardwareInitDone before calling InitHardwareX, so that call sees the hardware
        /// as not yet initialized.
        /// </summary>
        public void ReInitHardwareX()
        {
           m_HardwareInitDone = false;
           InitHardwareX();
        }

        /// <summary>
        /// Any status other than NOCAMERA counts as available. The call also resolves
        /// m_CameraHelper as a side effect.
        /// </summary>
        public bool CameraAvailable()
        {
            return (GetCameraStatus() != CameraStatus.NOCAMERA);
        }

        /// <summary>
        /// A fresh camera search runs only when the current status is not NOCAMERA. A NOCAMERA
        /// result returns at once, with no search and no log lines.
        /// </summary>
        public melvania.lib.Interfaces.CameraStatus GetAndUpdateCameraStatus()
        {
            TextWriter strLog = LogWin.Default.LogEx;            
            CameraStatus cst= GetCameraStatus();
            if (cst != CameraStatus.NOCAMERA)
            {
                strLog.WriteLine("Camera search started");
                m_CameraHelper.UpdateCameras();
                cst = m_CameraHelper.CameraStatus;
                switch (cst)
                {
                    case melvania.lib.Interfaces.CameraStatus.NOCAMERA:
                        strLog.WriteLine("Camera was not found");
                        break;
                    default:
                        strLog.WriteLine("Camera found: {0}", cst);
                        break;
                }
            }
            return cst;
        }

        /// <summary>
        /// If the function block is absent this returns NOCAMERA and leaves m_CameraHelper null, so
        /// the next call tries the lookup again.
        /// </summary>
        public melvania.lib.Interfaces.CameraStatus GetCameraStatus()
        {
            if (m_CameraHelper == null)
            {
                m_CameraHelper = (FBCameraHelper)Scan.Modules.Fblocks[FBRole.FBCameraHelper];
                if (m_CameraHelper == null)
                    return CameraStatus.NOCAMERA;
                m_CameraHelper.SetCallBack(SPHNotificator.m_sphNotificator.NotifyPhotoSeriesDone);
            }
            return m_CameraHelper.CameraStatus;            
        }

        #region IScanner implementation
        /// <summary>
        /// Throws when scanner parameters are unavailable. Otherwise it makes sure the calculator
        /// exists and resets its configuration from a new ScanModeParams plus the optional
        /// configuration name.
        /// </summary>
        [JetBrains.Annotations.NotNull]
        public IScannerCalculator GetCalculator([JetBrains.Annotations.CanBeNull] string _cfg = null)
        {
            if(!ScannerEnv.ScannerParametersAvailable)
              throw new Exception("Can not create calculator - scannerdata not available");
            CreateCalculator();
            ScanModeParams sp = new ScanModeParams();
            m_Calc.SetConfiguration(sp, _cfg);
            return m_Calc;
        }

        /// <summary>
        /// Creates the calculator for spherical scans if it does not exist yet.
        /// </summary>   
        [JetBrains.Annotations.NotNull]
        public override void CreateCalculator()
        {
            // Only the first call builds the calculator. If the camera helper appears only later,
            // HAngle and NCam on the existing calculator are not filled in.
            if (m_Calc == null)
            {
                m_Calc = new CalculatorSpherical();
                if (m_CameraHelper == null)
                {
                    m_CameraHelper = (FBCameraHelper)Scan.Modules.Fblocks[FBRole.FBCameraHelper];
                    if (m_CameraHelper != null)
                        m_CameraHelper.SetCallBack(SPHNotificator.m_sphNotificator.NotifyPhotoSeriesDone);
                }
                if (m_CameraHelper != null)
                {
                    IHWCamera camDesc = m_CameraHelper.GetCamera();
                    ((CalculatorSpherical)m_Calc).HAngle = camDesc.HAngle;
                    // One camera is assumed unless the camera is a camera set. For example, a set
                    // reporting three names gives NCam = 3.
                    int n = 1;
                    var cameraset = camDesc as ICameraSet;
                    if (cameraset != null)
                        n = cameraset.GetCameraNames().Count;
                    ((CalculatorSpherical)m_Calc).NCam = n;
                }
            }
        }

        /// <summary>
        /// Returns false when there is no mirror axis, when mirror-down is disabled, or when any
        /// exception is thrown. Otherwise it returns the axis result.
        /// </summary>
        public override bool MirrorDown()
        {
            try
            {
                IMirrorAxis axis = Scan.Modules.GetMirrorAxis();
                if (axis == null || !axis.MirrorDownEnabled) return false;

                return axis.MirrorDown();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns at once. The position is boxed in an object array because the thread start takes
        /// a single object, and the outcome arrives through NotifyOnPanMoved.
        /// </summary>
        public void MoveToPosition(double pos)
        {
            m_thread = new Thread(_MoveToPosition);
            m_thread.Start(new object[] { pos });
        }

        /// <summary>
        /// Gets or sets the positioning accuracy in degrees.
        /// </summary>
        /// <value>
        /// Accuracy
        /// </value>
        public double AzimuthPositioningAccuracy
        {
            get
            {
                var Deflection = GetDeflection();
                return Deflection.AzimuthPositioningAccuracy;
            }
            set
            {
                var Deflection = GetDeflection();
                Deflection.AzimuthPositioningAccuracy = value;
            }
        }

        /// <summary>
        /// Moves azimuth to preset parking position, if such is specified
        /// </summary>
        public void ParkAzimuth()
        {
            // Runs _ParkAzimuth on a new thread, which replaces m_thread. Success or failure is
            // reported through NotifyParkingComplete.
            m_thread = new Thread(_ParkAzimuth);
            m_thread.Start();
        }

        private static IAzimuthAxis GetPanAxis()
        {
            return GetDeflection().PanAxis;
        }

        /// <summary>
        /// Casts the module's deflection system to the spherical interface that GetPanAxis and the
        /// accuracy property rely on.
        /// </summary>
        private static IDeflectionSpherical GetDeflection()
        {
            return (IDeflectionSpherical)Scan.Modules.DeflectionSystem();
        }

        // parking routunes
        public void _ParkAzimuth()
        {
            // With no parking position set, the result is reported as not parked and the axis is
            // never moved.
            if (!ParkingPositionSpecified())
            {
                if (SPHNotificator.m_sphNotificator != null)
                    SPHNotificator.m_sphNotificator.NotifyParkingComplete(false);
                return;
            }

            IAzimuthAxis panAxis = GetPanAxis();
            bool parked = false;
            try
            {
                panAxis.ParkScanner();
                parked = true;
            }
            catch (Exception exc)
            {
                HWEnv.WriteErrorLine("Exception in _ParkAzimuth {0}", exc);
            }
            finally
            {
                // The finally block means a notification goes out whether or not ParkScanner
                // threw, with parked true only if it returned normally.
                if (SPHNotificator.m_sphNotificator != null)
                    SPHNotificator.m_sphNotificator.NotifyParkingComplete(parked);
            }
        }

        public void SetAbsPanZero()
        {
        }

        /// <summary>
        /// m_Cancel is cleared before the thread starts, so an earlier stop does not abort this
        /// search. The qret flag is passed on to LocateZeroMarkFun.
        /// </summary>
        public void LocateZeroMark(bool qret)
        {
            m_Cancel = false;
            m_thread = new Thread(_LocateZeroMark);
            m_thread.Start(qret);
        }

        /// <summary>
        /// Runs on the caller's thread and does not clear m_Cancel. A pending stop therefore makes
        /// it report an error without searching.
        /// </summary>
        public void LocateZeroMarkSync(bool qret)
        {
            _LocateZeroMark(qret);
        }

        public bool ParkingPositionSpecified()
        {
            // Returns false when no pan axis is configured.
            IAzimuthAxis panAxis = Scan.Modules.GetPanAxis();
            if (panAxis == null)
                return false;

            return panAxis.GetParkingPositionSpecified();
        }

        public double ParkingPosition()
        {
            return Scan.Modules.GetPanAxis().GetParkingPosition();
        }

        public void EraseTiltData()
        {
            // Only the stored data is dropped. The ForceFind flag keeps its value.
            m_TiltData.Data = null;
        }

        public void ForceTiltForNextScan()
        {
            m_TiltData.ForceFind = true;
        }

        public double[] GetTiltData()
        {
            return m_TiltData.Data;
        }

         public void MeasurePaperTarget(double aSearchAzimuth, double aSearchElevation, double aSearchDistance, double aDistTolerance)
         {
            throw new NotImplementedException("MeasurePaperTarget");
         }

        public void MeasureSphere(double aSearchAzimuth, double aSearchElevation, double aSearchDistance, double aDistTolerance)
        {
            throw new NotImplementedException("MeasureSphere");
        }

        public void DisableCameraShots()
        {
            // Does nothing without a camera. Otherwise it stops the automatic photo series before
            // the next scan; LaunchScanPolygon relies on this.
            if (!CameraAvailable()) return;
            m_CameraHelper.MakeSeriesBeforeScan = false;
            
        }

        public void SetCameraParams(CameraParams _cp)
        {
            // Needs both a started scan (m_ss) and a resolved camera helper, otherwise it throws.
            if (m_ss == null || m_CameraHelper == null)
                throw new Exception("SetCameraParams is possible only after scan");

            m_CameraHelper.SetCameraScanParams(_cp);
        }

        public void ManualShot()
        {
            // Same precondition as SetCameraParams. The shot itself runs on a new thread, and its
            // errors are only logged.
            if (m_ss == null || m_CameraHelper == null)
                throw new Exception("Shots are possible only after scan");

            m_thread = new Thread(_ManualShot);
            m_thread.Start();
        }

        public override void StopCurrentScan()
        {
            HWEnv.WriteLine("**STOP** StopCurrentScan() start");
            // m_Cancel is set before anything else so the delay loop and the zero-mark search in
            // _LaunchScan see the stop as soon as possible.
            m_Cancel = true;
            if (m_CameraHelper != null && m_CameraHelper.IsSeriesRunning)
                m_CameraHelper.SetStopRequest();
            base.StopCurrentScan();
            HWEnv.WriteLine("**STOP** StopCurrentScan() end");
        }

        public void MakeSeriesOfShots()
        {
            if (m_ss == null || m_CameraHelper == null)
                throw new Exception("Shots are possible only after scan");

               // Runs on a thread named CameraSeries. Exceptions from the series are logged and
               // not reported.
               m_thread = new Thread(_MakeManualSeriesOfShots);            
               m_thread.Name = "CameraSeries";
               m_thread.Start();
        }

        public int GetPhotosNumber()
        {
            // Returns 0 when no scan has been started or the starter has no photo list.
            if (m_ss == null) return 0;
            string[] lst = m_ss.GetPhotoFiles();
            if (lst != null) return lst.Length;
            return 0;
        }

        public byte[] GetPhoto(int idx)
        {
            if (m_ss == null) return null;
            string[] lst = m_ss.GetPhotoFiles();
            // Returns null for a missing scan, a missing list, an index out of range, a missing
            // file or any read error. For example, with three photos, idx 3 returns null.
            if (lst == null || idx < 0 || idx >= lst.Length) return null;
            string fn = lst[idx];
            if (!File.Exists(fn)) return null;
            try
            {
                FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.Read);
                int sz = (int)fs.Length;
                byte[] buffer = new byte[sz];
                fs.Read(buffer, 0, sz);
                fs.Close();
                return buffer;

            } catch                
            {
                return null;
            }
        }


        #endregion

        #region mix-in clones from SArchMapper
        /// <summary>
        /// Returns immediately after starting _LaunchScan on a thread named ThreadLaunchScan.
        /// Progress, completion and failure come back only as notifier events.
        /// </summary>
        public void LaunchScanPolygon(SphericalScanData spd)
        {
            m_thread = new Thread(_LaunchScan);
            m_thread.Name = "ThreadLaunchScan";
            m_thread.Start(new object[] { spd });
        }

        /// <summary>
        /// Camera series before the scan are turned off for polygon scans. The region densities are
        /// corrected by the calculator and then copied into spd as HDens and VDens.
        /// </summary>
        public void LaunchScanPolygon(ScanModeParams _cont, ScanCalibrationOptions so, string scanPath)
        {
            DisableCameraShots();

            // The configuration is looked up by name, and its data (including PointsRate) comes
            // with the SphericalScanData built from it.
            ConfigModeParams cmp = ScannerEnv.OpModes.GetConfigParams(_cont.ConfigurationName);
            SphericalScanData spd = new SphericalScanData(cmp);
            spd.HDens = _cont.HDens;
            spd.Configuration = _cont.ConfigurationName;
            spd.VDens = _cont.VDens;
            spd.m_ScanOptions = so;
            spd.StopMirrorAfterScan = this.StopMirrorAfterScan;
            spd.ScanFileName = scanPath;

            ScanRegion srout;
            // Fills in the raw region rectangles, a bounding region used as preview data, and a
            // Front/Back preview mask in one pass.
            double[][] res = ToUnits(ZPolygon.FromArray(_cont.ScanRegions), out srout, out spd.m_Mask);
            spd.Areas.Init(res);
            spd.PreviewData = srout;
            spd.RTImageResolution = 4;
    
            // Above a points rate of 0.3, Unix builds clear both the CREATE_2D_IMAGE and ForceRTImage options, which
            // removes the real-time preview for high-rate modes.
            if (spd.ConfigData.PointsRate > 0.3)
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    spd.m_ScanOptions &= ~(ScanCalibrationOptions.CREATE_2D_IMAGE | ScanCalibrationOptions.ForceRTImage); // disable RTImage
                    HWEnv.WriteLine("***Disabling RTImage for HP Mode");
                }                
            }
            spd.UseRTImageResolution = true;
            // Calibration options are derived only after the platform-specific masking, so they
            // reflect any cleared preview flags.
            spd.CalibrationOptions = ConvertCalibrOptions(spd.m_ScanOptions);
            // The local variable receives the same calculator instance that is held in the m_Calc
            // field.
            var m_Calc = GetCalculator();
            // The densities are corrected in place through ref, which is why they are copied into
            // spd a second time below.
            m_Calc.CorrectAndSetDensity(ref _cont);
            spd.HDens = _cont.HDens;
            spd.VDens = _cont.VDens;

            // The polygon is rebuilt here only to log its region count and sector.
            var zp = ZPolygon.FromArray(_cont.ScanRegions);
            HWEnv.WriteLine(string.Format("Areas {0} Sector {1}", zp.NRegions, zp.Sector()));

            HWEnv.WriteLine(string.Format("Configuration {0:F0}x{1:F0} [{2}] ", _cont.HDens, _cont.VDens, _cont.ConfigurationName));
            HWEnv.WriteLine(string.Format("File {0}", scanPath));

            LaunchScanPolygon(spd);
        }

        public void StopPanMove()
        {
             // Cancels only when the pan axis reports that it is rotating. Otherwise nothing
             // happens.
             CancelPanMove();
        }
        #endregion

        #region Interface on image
        /// <summary>
        /// Set by _LaunchScan to the real-time preview and cleared by NewScan.
        /// </summary>
        private ISrvPreviewV2 m_imgHandler;
        /// <summary>
        /// Reused row buffer. It is allocated or resized only by GetImageSize, and the other line
        /// getters return nothing useful until then.
        /// </summary>
        private short[] m_scanLine;

        public ISrvPreviewV2 ImageHandler  // current image
        {
            get { return m_imgHandler; }
            set { m_imgHandler = value; }
        }

        public void NewScan()
        {
            // Drops the preview, closes the real-time processor and forgets m_ss. After this,
            // photo calls throw or return 0 until another scan is launched.
            ClearImgHandler(); 
            m_ScanImage = null;
            if (m_ppf != null)
            {
                m_ppf.Close();
                m_ppf = null;
            }
            m_ss = null;
        }

        private void ClearImgHandler()
        {
            m_imgHandler = null;
            m_scanLine = null;
        }

        /// <summary>
        /// ptr must lie in 0..nx-1. For example, with nx = 1000, ptr 999 works and 1000 returns
        /// null. The shared buffer is returned, so the next call overwrites it.
        /// </summary>
        public short[] GetScanLine(int ptr)
        {
            int nx, ny, idxF, idxB;
            ImageHandler.GetSize(out nx, out ny, out idxF, out idxB);
            if (m_scanLine == null || ptr < 0 || ptr >= nx) return null;
            if (!ImageHandler.GetScanLine(ptr, m_scanLine))
                return null;
            return m_scanLine;
        }

        /// <summary>
        /// With no handler, the outputs are 0, 0, -1, -1 and the result is false. The buffer is
        /// reallocated only when the height changes; for example, NY going from 500 to 800 gives a
        /// new 800-element buffer, and a second call at 800 keeps it.
        /// </summary>
        public bool GetImageSize(out int NX, out int NY, out int idxF, out int idxB)
        {
            NX = NY = 0;
            idxF = idxB = -1;
            if (ImageHandler == null) return false;
            bool ret = ImageHandler.GetSize(out NX, out NY, out idxF, out idxB);
            if (ret)
            {
                if (m_scanLine == null || m_scanLine.Length != NY)
                    m_scanLine = new short[NY];
            }
            return ret;
        }

        public string GetImageScanRect()
        {
            if (ImageHandler == null) return null;
            return ImageHandler.GetScanRect();
        }

        public bool GetImageCurrentIdx(out int ptrF, out int ptrB)
        {
            ptrF = ptrB = 0;
            // Returns false, with both indexes 0, until GetImageSize has allocated the row buffer.
            if (ImageHandler == null || m_scanLine == null) return false;
            return ImageHandler.GetCurrentIdxs(out ptrF, out ptrB);
        }

        public void GetImageCurrentNLines(out int nlines, out bool closed)
        {
            // Without a preview or row buffer, this reports zero lines and a closed image.
            nlines = 0;
            closed = true;
            if (ImageHandler == null || m_scanLine == null) return;
            ImageHandler.GetImageCurrentNLines(out nlines, out closed);
        }

        public void GetRawScanLine(int idx, out double xpix, out short[] buf)
        {
            xpix = 0;
            buf = null;
            // buf is either null or the shared row buffer, which the next line call overwrites.
            if (m_scanLine == null) return;
            if (ImageHandler.GetRawScanLine(idx, m_scanLine, out xpix))
                buf = m_scanLine;
        }
        #endregion

        /// <summary>
        /// The launch thread counts the delay down while GetDelayTimeLeft may read it from another
        /// thread, so both accessors lock.
        /// </summary>
        object scan_delay_lock = new object();
        int start_scan_delay;
        int ScanDelay
        {
            get { int ret; lock (scan_delay_lock) { ret = start_scan_delay; } return ret; }
            set { lock (scan_delay_lock) { start_scan_delay = value; } }
        }


        /// <summary>
        /// Remaining start delay in one-second steps, as counted down by _LaunchScan. It is 0
        /// outside the delay.
        /// </summary>
        public override int GetDelayTimeLeft() { return ScanDelay; }
        /// <summary>
        /// Real-time processor for a scan. It exists only when the scan options include
        /// CREATE_2D_IMAGE.
        /// </summary>
        ProcessOnTheFly m_ppf = null;
        public GetPreview m_ScanImage;
        
        #region implementations

        public static void CreateDummyScanner(bool _act)
        {
            // In emulation mode the SDK emulation ID and C3D file are copied into HWDebugging and
            // logged before the notifiers are set up.
            if (HWDebugging.EmulationMode)
            {
                HWDebugging.EmulationScannerID = SDKEmulation.EmulationScannerID;
                HWDebugging.EmulationC3DFile = SDKEmulation.EmulationC3DFile;
                HWEnv.Log.WriteLine("Creating scanner in EmulationMode with ID {0} C3D {1}", HWDebugging.EmulationScannerID, HWDebugging.EmulationC3DFile);
            }
            InitializeNotifiers(_act);
         }

        public static void InitializeNotifiers(bool _act)
        {
            // Either emulation flag enables test mode, and test mode forces
            // HWDebugging.EmulationMode to true so that later hardware code sees it.
            bool isTest = HWDebugging.EmulationMode || SDKEmulation.EmulationMode;
            if (isTest)
            {
                HWDebugging.EmulationMode = true;
                HWDebugging.EmulationScannerID = SDKEmulation.EmulationScannerID;
                HWDebugging.EmulationC3DFile = SDKEmulation.EmulationC3DFile;
                HWEnv.Log.WriteLine("Creating scanner in EmulationMode with ID {0} C3D {1}", HWDebugging.EmulationScannerID, HWDebugging.EmulationC3DFile);
            }

            Scan.Log = m_tw;

            // The library is initialized before the notifier. Parameters are loaded last, and only
            // when scanner parameters are available.
            ScannerLibBase ScannerLib = new ScannerLibBase();
            ScannerLibBase.InitScannerLib();
            ScannerNotifier.InitNotifier(_act);
            if (ScannerEnv.ScannerParametersAvailable)
                ScannerLib.InitParameters(new DeflectionModuleManagerBuilder());
        }

        /// <summary>
        /// With no regions, this returns an empty array, Mask 0, and a bounding region with Left at
        /// Int32.MaxValue, Right at Int32.MinValue, Top 0 and Bottom 180.
        /// </summary>
        public static double[][] ToUnits(ZPolygon aPolygon, out ScanRegion _srout,out PreviewMask Mask)
        {
            int n = aPolygon.NRegions;
            // The horizontal start values are the extreme integers, and the vertical ones start
            // inverted (top 0, bottom 180), so the first region always replaces them.
            double srleft = Int32.MaxValue;
            double srright = Int32.MinValue;
            double sttop = 0;
            double stbot = 180;
            Mask = 0;
            double[][] r = new double[n][];
            for (int i = 0; i < n; i++)
            {
                ScanRegion _sr = aPolygon[i];

                if (_sr.Left < srleft) srleft = _sr.Left;
                if (_sr.Right > srright) srright = _sr.Right;

                // When the sum is negative, the region is mirrored by negating it. Below 360 it is
                // used as given. At 360 or above it is reflected as 360 minus the value. A
                // mirrored region marks Back; a direct one marks Front.
                var sum = _sr.Bottom + _sr.Top;
                if (sum < 0)
                {
                    // For example, Bottom -100 and Top -20 give a sum of -120, so the band becomes
                    // 20 to 100 and Back is set.
                    stbot = Math.Min(stbot, -_sr.Top);
                    sttop = Math.Max(sttop, -_sr.Bottom);
                    Mask |= PreviewMask.Back;
                }
                else
                    if (sum < 360)
                    {
                        stbot = Math.Min(stbot, _sr.Bottom);
                        sttop = Math.Max(sttop, _sr.Top);
                        Mask |= PreviewMask.Front;
                    }
                    else
                    {
                        // For example, Bottom 200 and Top 300 give a sum of 500, so the band
                        // becomes 60 to 160 and Back is set.
                        stbot = Math.Min(stbot, 360 - _sr.Top);
                        sttop = Math.Max(sttop, 360 - _sr.Bottom);
                        Mask |= PreviewMask.Back;
                    }


                // The returned rectangles keep the raw values. Only the bounding region and the
                // mask use the mirrored form.
                r[i] = new double[] {_sr.Left, _sr.Right, _sr.Bottom, _sr.Top };
            }

            // The combined band is clamped to 0..180. For example, a top of 200 becomes 180.
            sttop = Math.Min(sttop, 180.0);
            stbot = Math.Max(stbot, 0.0);

            var sr = new ScanRegion();
            sr.Top = sttop;
            sr.Bottom = stbot;
            sr.Left = srleft;
            sr.Right = srright;
            _srout = sr;

            return r;
        }

        private void CancelPanMove()
        {
            IAzimuthAxis panAxis = GetPanAxis();
            // Cancels only an active rotation, so calling this while the axis is idle does
            // nothing.
            if (panAxis.IsRotating())
                panAxis.Cancel();
        }

        private void _MoveToPosition(object ob)
        {
            // Unpacks the position that MoveToPosition boxed in an object array.
            object[] pr = (object[])ob;
            double pos = (double)pr[0];

            _MoveToPosition(pos);
        }

        private void _MoveToPosition(double fpos)
        {
            // Stays at -500.0 if anything throws before the position is read back, and that value
            // is still sent to NotifyOnPanMoved.
            double cpos = -500.0;
            try
            {
                // The target is passed through RFraction with 360, then the axis is powered up
                // before the move.
                fpos = norlania.lib.math.MyMath.RFraction(fpos, 360.0);
                IDeflectionSpherical Deflection = GetDeflection();
                IAzimuthAxis panAxis = GetPanAxis();
                panAxis.PowerUp();

                Deflection.MovePanTo(fpos);
                // The reported value is the position read back from the axis after the move, not
                // the requested target.
                cpos = panAxis.GetPosition();                
            }
            catch (Exception exc)
            {
                HWEnv.WriteErrorLine("Execption in _MoveToPosition {0}", exc);
            }
            finally
            {
                if (SPHNotificator.m_sphNotificator != null)
                    SPHNotificator.m_sphNotificator.NotifyOnPanMoved(cpos);
            }
        }

        private void _LocateZeroMark(object _qret)
        {
            // In emulation mode this returns without sending any notification.
            if(HWDebugging.EmulationMode)
               return;
            bool error = false;
            IAzimuthAxis panAxis = null;
            double azimuthIndexPosition = -500.0;
            try
            {
                // A stop issued before the search begins is reported as an error with position
                // -500.0.
                if (m_Cancel)
                {
                    error = true;
                    return;
                }
               m_Cancel = false;
               AzimuthIndexSearchInProgress = true;

               var qret= (bool)_qret;
               panAxis = GetPanAxis();
               azimuthIndexPosition = panAxis.LocateZeroMarkFun(qret);
               
               // -500.0 from LocateZeroMarkFun is treated as a failed search, just like a stop
               // issued during it.
               if (m_Cancel || azimuthIndexPosition == -500.0)
               {
                   error = true;
                   return;
               }

               var Deflection = Scan.Modules.DeflectionSystem();
               if(Deflection!=null)
                  Deflection.MEncoderData.ZeroPanIndex = (int)(azimuthIndexPosition * 745654.0444444445);

            }
            catch (Exception exc)
            {
                // The axis is stopped only if it was obtained before the exception.
                if (panAxis != null)
                    panAxis.Stop();
                m_tw.WriteLine("Exception in _LocateZeroMark {0} Trace {1}", exc.Message, exc.StackTrace);
                azimuthIndexPosition = -500.0;
                error = true;
            }
            finally
            {
                // Always runs, so the progress flag is cleared and the result is reported on every
                // path except the emulation return.
                AzimuthIndexSearchInProgress = false;
                if (SPHNotificator.m_sphNotificator != null)
                    SPHNotificator.m_sphNotificator.NotifyZeroMarkFound(azimuthIndexPosition,error);
            }
        }
        private void SetAnglesInfo(ScanSphericalStarter ss, bool useAbsoluteAngle)
        {
            IAzimuthAxis panAxis = GetPanAxis();

            double zeroPanIndex = panAxis.GetZeroPanIndex();
            // Nothing is written when the axis reports -500.0 or less. Otherwise the value is
            // formatted with three decimals, or 0 is written when absolute angles are in use; for
            // example, 12.34567 becomes 12.346.
            if (zeroPanIndex > -500.0)
            {
                string zeroPanIndexString = useAbsoluteAngle ? InvDouble.toString(0.0, "f3") : InvDouble.toString(zeroPanIndex, "f3");
                ss.ScanWriter.AddParam("ZeroPanIndex", zeroPanIndexString);
            }
        }

        /// <summary>
        /// Worker for LaunchScanPolygon. It clears encoder index errors, counts down the delay,
        /// runs the zero-mark search if required, builds the starter and preview, and runs the
        /// scan. The finally block reports interruption or saves the preview, closes the file and
        /// checks index errors.
        /// </summary>
        private void _LaunchScan(object ob)
        {
            m_tw.WriteLine("_LaunchScan start");

            IAzimuthAxis panAxis = GetPanAxis();

            panAxis.Encoder.ClrIndexError();
            IMotorAxis mirrorAxis = (IMotorAxis)Scan.Modules.GetMirrorAxis();
            mirrorAxis.Encoder.ClrIndexError();

            m_inter = false;

            m_Cancel = false;

            // This check comes before the try block, so a bad argument only writes to the error
            // log and sends no notifier event.
            if (!(ob is object[]) || ((object[])ob).Length == 0)
            {
                HWEnv.ErrorLog.WriteLine("No Spherical Scan data in _LaunchScan");
                return;
            }

            SphericalScanData sphereScanData = ((object[])ob)[0] as SphericalScanData;
            
            ScanDelay = sphereScanData.ScanDelay;

            if (ScanDelay > 0)
            {
                // Counts down once per second. For example, a delay of 5 takes about five sleeps;
                // a stop or clearing ScanDelayOn ends it early, and it is reset to 0 afterwards.
                while (!m_Cancel && sphereScanData.ScanDelayOn && ScanDelay > 0)
                {
                    Thread.Sleep(1000);
                    --ScanDelay;
                }
            }
            ScanDelay = 0;
            if(sphereScanData.ScanDelayOn && sphereScanData.ScanDelay > 0)
                sphereScanData.LogInf.WriteLine("Scan delay passed, starting scan");
            try
            {

                // A stop requested during the delay is turned into an exception, so it takes the
                // catch path and sends a FailScan event.
                if (m_Cancel)
                    throw new Exception("Scan aborted");

                SoundOn();

                // Runs the search synchronously on this thread. That search sends its own
                // NotifyZeroMarkFound event.
                if (!ZeroMarkFound && ForceFindZero)
                {
                    _LocateZeroMark(true);
                    m_tw.WriteLine("_LocateZeroMark finished");
                }
                // Catches a stop issued during the zero-mark search and reports it as a FailScan
                // with the scan file name.
                if (m_Cancel)
                {
                    ss_ScanSectionCompleted(new ScanPhaseEventArgs(ScanPhaseEvent.FailScan, "Scan Stopped",
                        sphereScanData.ScanFileName));
                    return;
                }

                if (sphereScanData == null)
                {
                    string s0 = String.Format("Invalid argument in _LaunchScan {0}", ((object[])ob)[0].GetType());
                    m_tw.WriteLine(s0);
                    ss_ScanSectionCompleted(new ScanPhaseEventArgs(ScanPhaseEvent.FailScan, s0, "unknown"));
                    return;
                }

                // The output file is opened before the starter is built, and the starter takes it
                // over. UseFastScan is always forced on.
                IRecFile rf = ScanWriterN.OpenDiskC3DFile(sphereScanData.ScanFileName);
                m_ss = ScanSphericalStarter.GetScanStarter(sphereScanData, rf, LogObject);
                m_ss.SavePrecomputedStream = sphereScanData.SavePrecomputedStream;
                m_ss.UseFastScan = true;
      
                m_ss.TiltData = m_TiltData;
                ScanSphericalStarter ss = m_ss as ScanSphericalStarter;
                // The pan zero index is refreshed before SetAnglesInfo writes it into the scan
                // file.
                GetDeflection().UpdatePanZeroIndex();

                // Real-time processing and the preview image are created only when the CREATE_2D_IMAGE option
                // is set. Without it m_ppf stays null, and so does any preview.
                if (!sphereScanData.m_ScanOptions.HasFlag(ScanCalibrationOptions.CREATE_2D_IMAGE))
                {
                    m_ppf = null;
                }
                else
                {
                    m_ppf = new ProcessOnTheFly(sphereScanData, null, 0, 100.0, 45.0);
                    m_ss.ProcBuf = m_ppf.GetProc();
                    // Inside this branch CREATE_2D_IMAGE is already set, so the preview is
                    // requested whenever the processor exists.
                    if (sphereScanData.m_ScanOptions.HasFlag(ScanCalibrationOptions.ForceRTImage) || sphereScanData.m_ScanOptions.HasFlag(ScanCalibrationOptions.CREATE_2D_IMAGE))
                    {
                        m_ScanImage = m_ppf.GetPreview();
                        ImageHandler = m_ScanImage;
                        if (m_ScanImage != null)
                        {
                            // Preview refreshes and status changes are forwarded to the notifier
                            // through imageUpdated and imageStatusChanged.
                            m_ScanImage.SetRefreshPictureNotifier = imageUpdated;
                            m_ScanImage.SetImageStatusNotifier = imageStatusChanged;
                        }
                        HWEnv.WriteLine("***Initiating RTImage");
                    }
                }
                ss.LogFileName = LogFileName;

                // Absolute azimuth is used only when it is requested and the precomputed stream is
                // also being saved.
                SetAnglesInfo(ss, sphereScanData.UseAbsoluteAzimuth && sphereScanData.SavePrecomputedStream);

                // Listeners are attached before Run so the StartScan, EndScan and FailScan events
                // reach ss_ScanSectionCompleted.
                ss.ScanSectionCompleted += new ScanListener(ss_ScanSectionCompleted);
                ss.ScanProgress = new IncrementEventHandler(ss_ScanProgress);
                ss.StopMirrorAfterScan = sphereScanData.StopMirrorAfterScan;

                melvania.sc.RalvivikBridge.Scan.Modules.OnScanStart();

                ss.Run(sphereScanData);
                // OnScanEnd is called here after Run returns, and also in the catch block, so
                // modules see the end on both paths.
                melvania.sc.RalvivikBridge.Scan.Modules.OnScanEnd();

            }
            catch (Exception exc)
            {
                m_tw.WriteLine("Exception in _LaunchScan");
                melvania.sc.RalvivikBridge.Scan.Modules.OnScanEnd();
                LogWin.TraceError(exc);
                m_tw.WriteLine(exc.Message);
                // The FailScan event sets m_inter, which makes the finally block report an
                // interrupted scan.
                ss_ScanSectionCompleted(new ScanPhaseEventArgs(ScanPhaseEvent.FailScan, exc.Message, sphereScanData.ScanFileName));

                if (m_ss != null)
                {
                    ScanWriterN sw = m_ss.ScanWriter;
                    if (sw != null)
                    {
                        try
                        {
                            // Closing errors are only logged. The writer is then set to null so
                            // the finally block does not close it again.
                            sw.Close();
                        }
                        catch (Exception inex)
                        {
                            m_tw.WriteLine("Failed to close scan file: {0}", inex.Message);
                        }
                    }
                    m_ss.ScanWriter = null;
                }


            }
            finally
            {
                m_tw.WriteLine("_LaunchScan end");
                m_tw.Flush();
                // A scan counts as interrupted if a FailScan event set m_inter, if no
                // starter was built, or if the starter reports Aborted. The preview bitmap is
                // saved only when none of these hold.
                if (m_inter || m_ss == null || m_ss.Aborted)
                {
                    if (SPHNotificator.m_sphNotificator != null)
                    {
                        SPHNotificator.m_sphNotificator.NotifyScanInterrupted();
                        // m_inter is reset only when a notifier exists to receive the
                        // interruption.
                        m_inter = false;
                    }
                }
                else
                {
                    if (m_ScanImage != null)
                    {
                        var bm = m_ScanImage.GetBMP();
                        if (bm != null)
                        {
                            m_tw.WriteLine("Saving bitmap size = {0}", bm.Size.ToString());

                            // The bitmap is saved next to the scan file under the same name with a
                            // jpg extension. For example, scan01.c3d gives scan01.jpg.
                            string filename = Path.ChangeExtension(sphereScanData.ScanFileName, "jpg");
                            try
                            {
                                using (var fs = File.Open(filename, FileMode.Create))
                                {
                                    bm.Save(fs, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    fs.Flush();
                                }
                                m_tw.WriteLine("Bitmap saved to {0}", filename);
                            }
                            catch (Exception bmex)
                            {
                                m_tw.WriteLine("Failed to save bitmap: {0}", bmex.Message);
                            }
                        }
                        else { m_tw.WriteLine("Null bitmap"); }
                    }
                }

                // On the success path the writer is closed here. Setting it to null keeps the
                // catch block and this block from closing it twice.
                if(m_ss!=null)
                {
                   var w = m_ss.ScanWriter;
                   if(w!=null)
                     w.Close();

                   m_ss.ScanWriter = null;
                }

                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    string cmdoutput = "";
                    // On Unix the sync command is run so the written scan data is flushed to disk.
                    // Any output it prints is logged.
                    RunApplication.StartCommand("sync", "", ref cmdoutput);

                    if (cmdoutput != "")
                    {
                        m_tw.WriteLine(cmdoutput);
                    }
                    m_tw.WriteLine("sync command done");
                }

                // Index errors were cleared at the start, so this check covers only the scan just
                // run.
                panAxis.Encoder.CheckIndexError("pan");
                mirrorAxis.Encoder.CheckIndexError("mirror");
            }
        }

        private void _ManualShot()
        {
            try
            {
                // Does nothing when m_ss is not a ScanSphericalStarter. Exceptions are only
                // logged.
                var ss = m_ss as ScanSphericalStarter;
                if (ss != null)
                    ss.MakeSinglePhoto();
            }
            catch (Exception exc)
            {
                m_tw.WriteLine(exc.Message);
            }
        }

        private void _MakeManualSeriesOfShots()
        {
            try
            {
                // Same pattern as _ManualShot, but it requests the extra photo series instead of a
                // single shot.
                var ss = m_ss as ScanSphericalStarter;
                if (ss != null)
                    ss.MakeExtraPhotosSeries();
            }
            catch (Exception exc)
            {
                m_tw.WriteLine(exc.Message);
            }
        }

        private void imageUpdated()
        {
            if (SPHNotificator.m_sphNotificator != null)
                SPHNotificator.m_sphNotificator.NotifyImageUpdated();
        }

        private void imageStatusChanged()
        {
            if (SPHNotificator.m_sphNotificator != null)
                SPHNotificator.m_sphNotificator.NotifyImageStatus();
        }

        private void ss_ScanProgress(int done)
        {
            if (SPHNotificator.m_sphNotificator != null)
                SPHNotificator.m_sphNotificator.NotifyScanProgress(done);
        }


        /// <summary>
        /// Turns starter phase events into notifier calls. On EndScan the processor is closed so
        /// the preview is final before it is fetched, the express view is saved and the preview
        /// sent only when RSPad data exists, and NotifyScanFinished is always sent. m_inter is set
        /// on FailScan even when no notifier exists, because _LaunchScan's finally block depends on
        /// it.
        /// </summary>
        protected void ss_ScanSectionCompleted(ScanPhaseEventArgs e)
        {

            if (SPHNotificator.m_sphNotificator != null)
            {
                switch (e.phaseEvt)
                {
                    case ScanPhaseEvent.StartScan:
                        SPHNotificator.m_sphNotificator.NotifyScanStarted();
                        break;
                    case ScanPhaseEvent.EndScan:
                        // to lock previews
                        if (m_ppf != null)
                        {
                            m_ppf.Close();
                            m_ScanImage = m_ppf.GetPreview();
                        }
                        if (m_ScanImage != null)
                        {
                            var bm = m_ScanImage.GetBMP();
                            var sr = m_ScanImage.ToScanRect();
                            var rsp = m_ScanImage.GetRSPadCS();
                            if (rsp != null)
                            {
                                SaveExpressView(m_ScanImage.GetRSPadCS(), e.scanname);
                                SPHNotificator.m_sphNotificator.NotifyProcPreviewEnd(bm, sr);
                            }
                        }
                        SPHNotificator.m_sphNotificator.NotifyScanFinished();
                        break;
                    case ScanPhaseEvent.FailScan:
                        if (m_ppf != null) m_ppf.Close();
                        break;
                }
            }


            if (e.phaseEvt == ScanPhaseEvent.FailScan)
            {
                m_inter = true;
            }
        }
        #endregion

        private void SaveExpressView(RSPadCS _rsp, string _scanname)
        {
            // The file name is the scan name passed through GetFullNameWithoutExtension with
            // _ev.ri appended. An existing file is overwritten.
            string fname = norlania.lib.math.io.IO.GetFullNameWithoutExtension(_scanname) + "_ev.ri";
          
            FileStream fs = new FileStream(fname, FileMode.Create, FileAccess.Write);
            BinaryWriter bwr = new BinaryWriter(fs);
            _rsp.Save(bwr);
            fs.Close();
        }

        public override void SetZeroPosition()
        {
            // Delegates to the pan axis, which sets its zero position.
            IAzimuthAxis panAxis = GetPanAxis();
            panAxis.SetZeroPositionEx();
        }
    }
}

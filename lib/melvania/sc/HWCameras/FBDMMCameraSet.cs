/*
 * Runs a group of USB cameras for scanning. It picks the camera VID/PID type, detects the cameras,
 * takes shots with power-cycle retries, and collects a text line and a file path for each saved
 * image. The usual order is: construct the set (or call CreateAndCheck), run InitHw or
 * CheckHardwarePresence to fill m_cams, then PrepareCameraForScan to set the folder, then the
 * MakeScanShot or MakeStreamShot overloads, then FinishSeries to hand back both lists. The static
 * Instance always refers to the most recently built set, and building a new set releases the
 * previous one's cameras. m_timesleep is the shared idle deadline: successful scans push it
 * forward and OnTimer compares against it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing.Imaging;

using melvania.sc.ScanLib;
using melvania.lib.Gen;
using norlania.lib.math;
using melvania.sc.video;
using norlania.lib.system;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;

using JetBrains.Annotations;

namespace melvania.sc.HWCameras
{
    public class FBDMMCameraSet : FBCameraBase, ICameraSet
    {
        const int TSleep = 120;

        /// <summary>
        /// TimeSleep is passed to TimeSpan.FromSeconds, so both the per-shot camera deadline and
        /// the idle deadline in m_timesleep lie 120 seconds ahead.
        /// </summary>
        const int TimeSleep = TSleep;                                       // time to wait timeout

        /// <summary>
        /// WaitCamera polls once per second, so this count gives a wait of at most about 10
        /// seconds.
        /// </summary>
        const int TimeWaitAfterTurnOn = 10;

        /// <summary>
        /// Read from the "Camera.Attempts" config key with a default of 10; it bounds the retry
        /// loops of both MakeScanShot overloads.
        /// </summary>
        int NAttempts = AppConfig.GetInt("Camera.Attempts", 10);

        /// <summary>
        /// Set by the constructor from the first camera's Type, or directly by CreateAndCheck;
        /// InitHw passes it to UsbCamera for detection, and its runtime type decides between the
        /// DMM and IDS status.
        /// </summary>
        public melvania.lib.Interfaces.CameraVidPid  DmmVid_Pid;

        #region Fields
        /// <summary>
        /// Stays null when the constructor gets an empty array or when one of the other
        /// constructors is used; DirAngle then reports 0.
        /// </summary>
        USBCameraData[] m_camsData;

        /// <summary>
        /// Only ConnectEveryShot is read here, by MakeScanShot(int, string) and FinishSeries;
        /// SetParameters replaces the whole object.
        /// </summary>
        CameraParams m_cPars = new CameraParams();

        /// <summary>
        /// Passed to MakeShot/GetFrame only by the index-based shot methods; the angle-based ones
        /// always pass false.
        /// </summary>
        public bool SaveAllFrames { get; set; }         // Save each internal frame

        /// <summary>
        /// Each entry has the form "seconds:angle:file name:camera name:", built the same way by
        /// every shot method.
        /// </summary>
        List<string> m_shots;
        /// <summary>
        /// Stays null until PrepareCameraForScan runs, and every shot method checks it first.
        /// </summary>
        string m_folder;
        string m_name;
        /// <summary>
        /// One counter is shared by all cameras and incremented each time a file name is built,
        /// even when that shot then fails.
        /// </summary>
        int m_nshot;
        bool m_connected;
        DateTime m_timeshot, m_timesleep;
        /// <summary>
        /// InitHw sets m_timeshot twice this span ahead, that is 10 seconds.
        /// </summary>
        TimeSpan updateDelay = new TimeSpan(0, 0, 5);
        #endregion

        #region Static
        /// <summary>
        /// Replaced in CleanInstance, which every constructor calls first.
        /// </summary>
        public static FBDMMCameraSet Instance = null;
        #endregion

        #region ICameraSet properties
        public void SetParams(double _twait, bool _connectEveryScan, bool _adjustEveryScan, int _optBrightness)
        {

        }
        #endregion

        /// <summary>
        /// The flag is only read between failed attempts in MakeScanShot(double), and
        /// PrepareCameraForScan clears it.
        /// </summary>
        public override void SetStopRequest()
        {
            m_StopRequest = true;
        }

        #region Members
        /// <summary>
        /// Filled by InitHw, UpdateCameraStatus or the list constructor. Most members index or
        /// iterate it without a null check, so detection must run before they are used.
        /// </summary>
        public List<IDMMCamera> m_cams;
        List<string> m_files;

        private bool m_StopRequest = false;     // stop scan
        #endregion

        /// <summary>
        /// Calls Exit on every IDS video device in the previous set, drops that set's list and
        /// forces a collection, then registers this object as Instance.
        /// </summary>
        private void CleanInstance()
        {
            if (Instance != null)
            {
                if (Instance.m_cams != null)
                    foreach (IDMMCamera cam in Instance.m_cams)
                        if (cam is IDSVideoDevice)
                            ((IDSVideoDevice)cam).Exit();
                Instance.m_cams = null;
                Instance = null;
                GC.Collect();
            }
            Instance = this;
        }

        /// <summary>
        /// An empty array only logs and returns, leaving m_camsData and DmmVid_Pid null. An unknown
        /// first Type throws ApplicationException, and a differing second Type is only logged.
        /// </summary>
        public FBDMMCameraSet(USBCameraData[]  _camsData)
        {
            CleanInstance();

            m_name = "DMMCameraSet";
            int n = _camsData.Length;
            if (n == 0)
            {
                LogWin.Default.LogEx.WriteLine("Empty Camera Data for FBDMMCameraSet");
                return;
            }
            else
                m_camsData = _camsData;
            // For example "DMM 1213" and the empty type both map to DMMCameraVidPid(1), "DMM 133"
            // maps to the default DMMCameraVidPid, and "vid_1409&pid_1585" maps to
            // IDSCameraVidPid.
            switch (m_camsData[0].Type)
            {
                case "DMM 133":
                    DmmVid_Pid = new DMMCameraVidPid();
                    break;
                case "vid_058f&pid_d501":
                    DmmVid_Pid = new DMMCameraVidPid(2);
                    break;
                case "DMM 1213":
                    DmmVid_Pid = new DMMCameraVidPid(1);
                    break;
                case "":
                    DmmVid_Pid = new DMMCameraVidPid(1);
                    break;
                case "vid_1409&pid_1585":
                    DmmVid_Pid = new IDSCameraVidPid();
                    break;

                default:
                    HWEnv.WriteErrorLine("Wrong Camera type in DMM133Set {0}; Should be DMM 133 or DMM 1213 or vid_058f&pid_d501", m_camsData[0].Type);
                    throw new ApplicationException("Wrong Camera type in DMM133Set");
            }
            if (n>1 && m_camsData[0].Type != m_camsData[1].Type)
            {
                HWEnv.WriteErrorLine(" Camera types mismatch {0} {1}", m_camsData[0].Type, m_camsData[1].Type);
            }

            // With two cameras the smaller angle wins, e.g. 60 and 55 give 55; with three or more,
            // HAngle is left unchanged.
            if (n == 1)   HAngle = m_camsData[0].HAngle;
            if (n == 2)   HAngle = Math.Min(m_camsData[0].HAngle, m_camsData[1].HAngle);
        }

        /// <summary>
        /// Takes a ready camera list and marks it connected without running detection; the status
        /// and DmmVid_Pid stay unset.
        /// </summary>
        FBDMMCameraSet(List<IDMMCamera> _camList)
        {
            CleanInstance();
            m_cams = _camList;
            m_connected = true;
        }

        /// <summary>
        /// Used by CreateAndCheck, which sets DmmVid_Pid before calling InitHw.
        /// </summary>
        FBDMMCameraSet()
        {
            CleanInstance();
        }

        /// <summary>
        /// Disconnects all cameras once the idle deadline has passed while connected. m_connected
        /// is not cleared here, so every later call past the deadline disconnects again.
        /// </summary>
        void OnTimer(Object state)
        {
            if (m_connected)
            {
                if (DateTime.Now > m_timesleep)
                {
                    LogWin.Default.LogEx.WriteLine("Timeout: Turn Cameras Off");
                    UsbCamera.DisconnectCameras();
                }
            }
        }

        /// <summary>
        /// Calling again with the same folder keeps the lists and the numbering, so later shots
        /// append; a new folder starts empty lists and numbers from 1. The stop request is always
        /// cleared.
        /// </summary>
        public override void PrepareCameraForScan(string _folder)
        {
            m_StopRequest = false;
            if (m_folder != _folder)
            {
                m_folder = _folder;
                m_shots = new List<string>();
                m_files = new List<string>();
                m_nshot = 1;
            }
        }

        public override bool CheckCameraOn()
        {
            // Returns false without touching hardware when detection has not filled the list.
            if (m_cams == null) return false;
            return UsbCamera.ForceCameraOn();
        }

        public bool StartVideoStream()
        {
            bool result = true;
            foreach (IDMMCamera cam in m_cams)
            {
                // Uses &= rather than &&, so every camera is started even after one fails; the
                // result is true only if all succeed.
                result &= cam.StartVideoStream();

            }
            return result;
        }

        public void StopVideoStream()
        {
            foreach (IDMMCamera cam in m_cams)
            {
                cam.StopVideoStream();
            }
        }

        /// <summary>
        /// Makes one GetFrame attempt with no retry and no directory creation, and records the
        /// given angle rather than the pan axis position. A failed attempt still uses up a shot
        /// number.
        /// </summary>
        public bool MakeStreamShot(double _angle, IDMMCamera cam)
        {
            if (m_folder == null)
            {
                LogWin.Default.LogEx.WriteLine("Attempt to take image without regular scan");
                return false;
            }
            string fn = Path.Combine(m_folder, String.Format("imgCam{0}_{1:D3}.jpg", cam.Name, m_nshot++));

            // Ticks count 100 ns units, so dividing by 10,000,000 gives whole seconds, the first
            // field of the shot line.
            long tsec = DateTime.Now.Ticks / 10000000;

            DateTime dt = DateTime.Now + TimeSpan.FromSeconds(TimeSleep);   // time for camera timeout
            bool x = cam.GetFrame(fn, ImageFormat.Jpeg, dt, false);
            if (x)
            {
                // For example, tsec 63800000000, angle 12.5 and camera "A" with shot 4 give
                // "63800000000:12.500:imgCamA_004.jpg:A:".
                string str = String.Format("{0}:{1:F3}:{2}:{3}:", tsec, _angle, Path.GetFileName(fn), cam.Name);
                m_shots.Add(str);
                m_files.Add(fn);
                LogWin.Default.LogEx.WriteLine("Image saved (1)to {0}", fn);
            }
            else
            {
                LogWin.Default.LogEx.WriteLine("****Failed to obtain image from camera {0}", cam.Name);
                return false;
            }
            return true;
        }

        public override void CameraOff()
        {
            UsbCamera.DisconnectCameras();
        }

        /// <summary>
        /// Returns as soon as IsOn reports true, otherwise sleeps one second between polls. The
        /// callers ignore the result.
        /// </summary>
        bool WaitCamera(LinuxVideoDevice l)
        {
            
            for (int i = 0; i < TimeWaitAfterTurnOn; i++)
            {
                if (l.IsOn())
                {
                    Console.WriteLine("WaitCamera returns true");
                    return true;
                }
                System.Threading.Thread.Sleep(1000);

            }
            Console.WriteLine("WaitCamera returns false");
            return false;
        }

        /// <summary>
        /// Shoots the cameras in list order, and each camera gets up to NAttempts tries with a
        /// power cycle between failures. A camera that fails every try returns false at once, so
        /// later cameras are not shot while earlier cameras' entries stay in the lists.
        /// </summary>
        public override bool MakeScanShot(double _angle)
        {
            // Unlike the other shot methods, this one throws rather than returning false when no
            // folder is set.
            if (m_folder == null)
                throw new Exception("Attempt to take image without regular scan");
            if (!Directory.Exists(m_folder))
                Directory.CreateDirectory(m_folder);

            IAzimuthAxis paxis = ModuleManager.Instance.GetPanAxis();       // get Pan axis
            string fn;
            long tsec;
            bool b;
            int i;
            double angl, delta;
            foreach (IDMMCamera cam in m_cams)
            {
                // With cameras "A" and "B" and m_nshot at 1, this gives imgCamA_001.jpg and then
                // imgCamB_002.jpg.
                fn = Path.Combine(m_folder, String.Format("imgCam{0}_{1:D3}.jpg", cam.Name, m_nshot++));
                tsec = DateTime.Now.Ticks / 10000000;               // time in sec

                DateTime dt = DateTime.Now + TimeSpan.FromSeconds(TimeSleep);   // time for camera timeout

                b = false;

                // After a success, i equals the number of failed tries before it; after exhaustion
                // it equals NAttempts. Both log messages rely on this.
                for (i = 0; i < NAttempts; i++)
                {
                    b = MakeCameraShot(_angle, cam, fn);
                    if (b) break;
                    else
                    {
                        if (m_StopRequest)
                        {
                            LogWin.Default.LogEx.WriteLine(
                                "****Failed to obtain image from camera {0} using {1} attempts as stop requested",
                                cam.Name, i);
                            return false;
                        }
                        LogWin.Default.LogEx.WriteLine("Shot fails, reinit camera");

                        CameraOff(cam.CameraIndex);
                        CameraOn(cam.CameraIndex);

                        // On Unix the camera must be a LinuxVideoDevice; this waits for it to
                        // report on before the next try.
                        if (Environment.OSVersion.Platform == PlatformID.Unix)
                            WaitCamera((LinuxVideoDevice)cam);
                    }
                }
                if (b)
                {
                    // The pan position is read after the shot finishes and is recorded in place of
                    // _angle; delta is measured minus requested, e.g. 30.0125 - 30 = 0.0125.
                    angl = paxis.GetPosition();
                    delta = angl - _angle;
                    LogWin.Default.Log.WriteLine("{0} delta angle = {1:F4} deg", cam.Name, delta);
                    string str = String.Format("{0}:{1:F3}:{2}:{3}:", tsec, angl, Path.GetFileName(fn), cam.Name);
                    m_shots.Add(str);
                    m_files.Add(fn);
                    if (i != 0)
                        LogWin.Default.LogEx.WriteLine("Attempts {0}", i);
                }
                else
                {
                    LogWin.Default.LogEx.WriteLine("****Failed to obtain image from camera {0} using {1} attempts", cam.Name, i);
                    return false;
                }
            }

            // The idle deadline is only pushed forward when every camera succeeded.
            m_timesleep = DateTime.Now + TimeSpan.FromSeconds(TimeSleep);// restart sleep counting

            return true;
        }

        /// <summary>
        /// On Unix waits for the device before shooting. Any exception is logged and turned into
        /// false, so the caller's retry loop continues.
        /// </summary>
        private bool MakeCameraShot(double _angle, IDMMCamera cam, string fn)
        {
            bool result = true;
            long tsec = DateTime.Now.Ticks / 10000000;
            DateTime dt = DateTime.Now + TimeSpan.FromSeconds(TimeSleep);   // time for camera timeout
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    WaitCamera((LinuxVideoDevice)cam);
                bool x = cam.MakeShot(fn, ImageFormat.Jpeg, dt, false);
                if (x)
                {
                    LogWin.Default.LogEx.WriteLine("Image saved to {0}", fn);
                }
                else
                {
                    LogWin.Default.LogEx.WriteLine("****Failed to obtain image from camera {0}", cam.Name);
                    result = false;
                }
            }
            catch (Exception ex)
            {
                HWEnv.WriteLine("Exception in MakeShot {0}", ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Indexes m_cams directly, so an index outside the list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int GetNFrame(int ind)
        {
            var cam = m_cams[ind];
            return cam.NFrame;
        }

        public void SetNFrame(int ind, int NF)
        {
            var cam = m_cams[ind];
            cam.NFrame = NF;
        }


        // ReSharper disable once CyclomaticComplexity
        /// <summary>
        /// Make scan shot from the specified camera
        /// </summary>
        public bool MakeScanShot(int ind, string fn)
        {
            IDMMCamera cam = null;
            bool b = false;
            try
            {
                if (m_folder == null)
                {
                    LogWin.Default.LogEx.WriteLine("Attempt to take image without regular scan");
                    return false;
                }

                long tsec;

                m_timesleep = DateTime.Now + TimeSpan.FromSeconds(TimeSleep);   // reset timeout

                cam = m_cams[ind];
                // Powers the camera on before the first try; the finally block powers it off again
                // when ConnectEveryShot is set, whether the shot succeeded or not.
                CameraOn(cam.CameraIndex);
                tsec = DateTime.Now.Ticks / 10000000;                           // time in sec

                int i;

                for (i = 0; i < NAttempts; i++)
                {
                    b = cam.MakeShot(fn, ImageFormat.Jpeg, m_timesleep, SaveAllFrames);
                    if (b)
                        break;

                    LogWin.Default.LogEx.WriteLine("Shot fails, reinit camera");
                    CameraOff(cam.CameraIndex);
                    CameraOn(cam.CameraIndex);

                    // Off Unix, a fixed one-second pause follows each power cycle instead of
                    // polling the device.
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                        WaitCamera((LinuxVideoDevice)cam);
                    else
                        System.Threading.Thread.Sleep(1000);
                }
                double angl;
                if (b)
                {
                    // No axis is read here, so the recorded angle is always 0.
                    angl = 0;
                    string str = String.Format("{0}:{1:F3}:{2}:{3}:", tsec, angl, Path.GetFileName(fn), cam.Name);
                    m_shots.Add(str);
                    m_files.Add(fn);
                    if (i != 0)
                        LogWin.Default.LogEx.WriteLine("Attempts {0}", i);
                }
                else
                {
                    LogWin.Default.LogEx.WriteLine("****Failed too obtain image from camera {0} using {1} attempts", cam.Name, i);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; the method then returns b as it stood when the
                // exception was thrown.
                LogWin.Default.LogEx.WriteLine("MakeShot error:{0} {1}", ex.Message, ex.StackTrace);
            }
            finally
            {
                // ReSharper disable once RedundantCheckBeforeAssignment
                if (cam != null && m_cPars.ConnectEveryShot)
                    CameraOff(cam.CameraIndex);
            }

            return b;
        }

        /// <summary>
        /// Grabs one frame from an already running stream, with no power control, no retry and no
        /// log on failure; the recorded angle is 0.
        /// </summary>
        public bool MakeStreamShot(int ind, string fn)
        {
            if (m_folder == null)
            {
                LogWin.Default.LogEx.WriteLine("Attempt to take image without regular scan");
                return false;
            }

            m_timesleep = DateTime.Now + TimeSpan.FromSeconds(TimeSleep);   // reset timeout

            var cam = m_cams[ind];

            long tsec = DateTime.Now.Ticks / 10000000;                           // time in sec

            bool b = cam.GetFrame(fn, ImageFormat.Jpeg, m_timesleep, SaveAllFrames);

            if (b)
            {
                double angl = 0;
                string str = String.Format("{0}:{1:F3}:{2}:{3}:", tsec, angl, Path.GetFileName(fn), cam.Name);
                m_shots.Add(str);
                m_files.Add(fn);
            }

            return b;
        }

        /// <summary>
        /// Hands out the same list objects rather than copies, so shots made later into the same
        /// folder keep appending to lists the caller already holds.
        /// </summary>
        public override List<string> FinishSeries(out List<string> _filesOout)
        {
            _filesOout = m_files;
            if (m_cPars.ConnectEveryShot)
                UsbCamera.DisconnectCameras();
            return m_shots;
        }

        public List<string> GetCameraNames()
        {
            // Names come in list order, matching the indexes used by GetCamera and the index-based
            // shot methods.
            return m_cams.ConvertAll(x => x.Name);
        }

        public override string name()
        {
            return m_name;
        }
        /// <summary>
        /// Set only after a non-empty detection; InitHw then returns at once, while a failed
        /// detection leaves it false so the next call tries again.
        /// </summary>
        bool m_Initialized = false;
        /// <summary>
        /// Any non-empty list is reported as DMM1313Camera, which replaces the IDSCamera status
        /// InitHw may have set.
        /// </summary>
        public override bool CheckHardwarePresence()
        {
            InitializeHardware();
            if (m_cams == null || m_cams.Count == 0)
                m_cameraStatus = CameraStatus.NOCAMERA;
            else
                m_cameraStatus = CameraStatus.DMM1313Camera;
            return !(m_cams == null || m_cams.Count == 0);
        }

        public override void InitializeHardware()
        {
            InitHw(true);
        }

        string m_Name0 = null, m_Name1 = null;
        /// <summary>
        /// With use_internal false or in emulation mode, lists every camera matching DmmVid_Pid;
        /// otherwise looks up up to two device names and builds the list from them. A DMM set with
        /// fewer than two cameras is only logged.
        /// </summary>
        public void InitHw(bool use_internal)
        {
            if (m_Initialized) return;
            List<IDMMCamera> list = new List<IDMMCamera>();
            UsbCamera.InitSwitch();
            // Resetting the names lets UpdateCameraStatus see null when the name lookup did not
            // run or did not complete.
            m_Name0 = m_Name1 = null;
            try
            {
                UsbCamera.ConnectCameras();
                if (!use_internal || HWDebugging.EmulationMode)
                {
                    Console.WriteLine("use_internal");
                    list = UsbCamera.GetUnfilteredCameras(DmmVid_Pid) as List<IDMMCamera>;
                }
                else
                {
                    Console.WriteLine("DmmCamerasMonikers");
                    UsbCamera.DmmCamerasMonikers(DmmVid_Pid, out m_Name0, out m_Name1);
                    list = UsbCamera.FillList(m_Name0, m_Name1);
                }
                Console.WriteLine("Found {0} cameras", list.Count);
                if (list == null || list.Count == 0)
                {
                    HWEnv.WriteErrorLine("******DMMCamera not detected");
                    m_connected = false;
                    m_Initialized = false;
                    m_cameraStatus = CameraStatus.NOCAMERA;
                    m_cams = list;
                    return;
                }
                // The status names the camera type: DMM for the DMM VID/PID type, IDS for any
                // other.
                m_cameraStatus = ((DmmVid_Pid is DMMCameraVidPid)) ? CameraStatus.DMM1313Camera : CameraStatus.IDSCamera;
                if (m_cameraStatus == CameraStatus.DMM1313Camera && list.Count < 2)
                {
                    HWEnv.WriteErrorLine("******DMMCamera wrong camera count (should be 2) {0}", list.Count);
                }
                m_Initialized = true;
            }
            catch (Exception ex)
            {
                LogWin.Default.LogEx.WriteLine("DMM Cameras not found");
                
                HWEnv.WriteErrorLine("******DMMCamera exception during DMMCamera init {0}", ex.Message);

                // Falls through after an exception to the code below, which stores whatever list
                // was assigned before the exception was thrown.
                InitInEmulationMode = true;
            }
            m_cams = list;
            if (m_cams == null || m_cams.Count == 0)
                InitInEmulationMode = true;

            if (UsbCamera.Verbose) LogWin.Default.LogEx.WriteLine("Found {0} cameras", m_cams.Count);
            else LogWin.Default.Log.WriteLine("Found {0} cameras", m_cams.Count);


            Console.WriteLine("Found {0} cameras", m_cams.Count);
            foreach (IDMMCamera item in m_cams)
            {
                // Every camera takes the set's HAngle, which the array constructor derives from
                // the camera data.
                item.HAngle = (HAngle);
            }
            m_connected = true;

            // Starts the 120 second idle deadline and sets m_timeshot 10 seconds ahead.
            m_timesleep = DateTime.Now + TimeSpan.FromSeconds(TimeSleep);
            m_timeshot = DateTime.Now + TimeSpan.FromSeconds(updateDelay.TotalSeconds * 2);
        }

        public override double DirAngle
        {
            get
            {
                // Direction always comes from the first camera's data, 0 for a set made without
                // camera data, and the setter ignores values.
                return m_camsData == null ? 0 : m_camsData[0].DirAngle;
            }
            set
            {
            }
        }

        public override string Id
        {
            get
            {
                return name();
            }
        }

        /// <summary>
        /// Always returns the new set, even when no camera was found, so callers have to check
        /// GetCameraStatus or CameraAvailable.
        /// </summary>
        public static ICameraSet CreateAndCheck(bool use_internal, CameraVidPid tp)
        {
            FBDMMCameraSet fb = new FBDMMCameraSet();
            fb.DmmVid_Pid = tp;
            fb.InitHw(use_internal);
            return fb;
        }

        [NotNull]
        private static readonly object _lock = new object();
        private CameraStatus m_cameraStatus;
        /// <summary>
        /// A DMM or IDS status is returned without touching hardware. With no stored names in
        /// emulation mode, detection is retried; otherwise cameras are forced on and the list is
        /// rebuilt from the stored names, and any non-empty result counts as DMM1313Camera.
        /// </summary>
        public override CameraStatus UpdateCameraStatus()
        {
            lock (_lock)
            {
                if (m_cameraStatus == CameraStatus.DMM1313Camera || m_cameraStatus == CameraStatus.IDSCamera) return m_cameraStatus;

                if (m_Name0 == null && HWDebugging.EmulationMode)
                {
                    InitHw(true); // did not manage to initialize, try again
                    return m_cameraStatus;
                }
                CheckCameraOn();
                m_cams = UsbCamera.FillList(m_Name0, m_Name1);
                if (m_cams.Count > 0)
                    return (m_cameraStatus = CameraStatus.DMM1313Camera);
                else
                    return (m_cameraStatus = CameraStatus.NOCAMERA);
            }
        }
        /// <summary>
        /// ind is a camera's CameraIndex, passed straight on to the USB switch control.
        /// </summary>
        public void CameraOn(int ind)
        {
            UsbCamera.CameraOn(ind);
        }
        public void CameraOff(int ind)
        {
            UsbCamera.CameraOff(ind);
        }

        #region Status properties
        public override CameraStatus GetCameraStatus()
        {
            return m_cameraStatus;
        }

        /// <summary>
        /// True for every status other than NOCAMERA.
        /// </summary>
        public bool CameraAvailable
        {
            get
            {
                return !(m_cameraStatus == CameraStatus.NOCAMERA);
            }
        }

        #endregion

        /// <summary>
        /// Pushes the parameters to every camera now; ConnectEveryShot takes effect at the next
        /// index-based scan shot or FinishSeries.
        /// </summary>
        public override void SetParameters(CameraParams _cPars)
        {
            m_cPars = _cPars;
            foreach (IDMMCamera cam in m_cams)
            {
                cam.SetParams(_cPars);
            }
        }

        public IDMMCamera GetCamera(int num)
        {
            // An index at or past the end returns null, while a negative index still throws from
            // the list indexer.
            if (m_cams.Count <= num) return null;
            return m_cams[num];
        }
        public int NumCameras { get { return m_cams.Count; } }
    }
}

/*
 * Wraps one uEye camera behind the program's camera interfaces. Initialize opens the device
 * numbered by the path string, allocates image memory and hooks the frame event, after which
 * exposure, white balance and resolution can be read or set through m_camera. Frames are taken two
 * ways: GetStillImage starts capture if needed and blocks on ShotReady for one frame, while
 * GetImageFromStream polls a stream already opened by StartVideoStream until requestedToStop turns
 * true. MakeShot and GetFrame build on those two, applying the configured rotation and writing the
 * bitmap to a file. currentFrame, nFrame and requestedToStop are shared by these paths, and sync
 * guards their resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using uEye.Types;
using System.Drawing.Imaging;
using System.Drawing;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;
using melvania.sc;
using System.Windows.Forms;

namespace melvania.sc.video
{
    public partial class IDSVideoDevice : DMMNFrame, IDMMCamera, ICameraVidPid, INFrame
    {
        /// <summary>
        /// Set only by Initialize; most methods below dereference it without a null check, so they
        /// need a successful Initialize first.
        /// </summary>
        protected uEye.Camera m_camera;

        /// <summary>
        /// Asks the uEye library for the connected cameras and copies each entry into a new list;
        /// being static, it needs no open camera.
        /// </summary>
        public static List<CameraInformation> CameraInfoList()
        {
            List<CameraInformation> cil = new List<CameraInformation>();
            CameraInformation[] cameraList;
            uEye.Info.Camera.GetCameraList(out cameraList);
            foreach (var ci in cameraList)
            {
                cil.Add(ci);
            }
            return cil;
        }

        /// <summary>
        /// Shuts the camera down if one was created; any exception from Exit is discarded, so this
        /// method never throws.
        /// </summary>
        public void Exit()
        {
            try
            {
                if (m_camera != null)
                    m_camera.Exit();
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Same enumeration as CameraInfoList, reduced to each camera's DeviceID converted to text.
        /// </summary>
        public static List<string> CameraDeviceIDList()
        {
            List<string> cil = new List<string>();
            CameraInformation[] cameraList;
            uEye.Info.Camera.GetCameraList(out cameraList);
            foreach (var ci in cameraList)
            {
                cil.Add(ci.DeviceID.ToString());
            }
            return cil;
        }

        /// <summary>
        /// Vid and Pid pass straight through to m_vid_pid, which starts as an IDSCameraVidPid.
        /// </summary>
        public int Vid { get { return m_vid_pid.Vid; } set { m_vid_pid.Vid = value; } }
        public int Pid { get { return m_vid_pid.Pid; } set { m_vid_pid.Pid = value; } }

        public string VidPid
        {
            get
            {
                return m_vid_pid.VidPid;
            }
        }

        /// <summary>
        /// The index given to Initialize, also used to build Name.
        /// </summary>
        public int CameraIndex { get { return m_num; } }

        CameraVidPid m_vid_pid = new IDSCameraVidPid();

        CameraParams m_params = new CameraParams();

        public IDSVideoDevice()
        {
        }

        /// <summary>
        /// Finalizer closes the camera if Initialize created one; unlike Exit it does not catch
        /// exceptions.
        /// </summary>
        ~IDSVideoDevice()
        {
            if (m_camera != null)
                m_camera.Exit();
        }

        // object used to synchronize access to the 'currentFrame'
        private object sync = new object();

        private void InitVidPid()
        {
        }

        /// <summary>
        /// Opens the camera whose number is in _path, allocates its image memory, then subscribes
        /// videoSource_NewFrame to frame events; each failing step logs and returns false, and
        /// m_num is set only after both library calls succeed. A null or empty path is still stored
        /// in path but returns false at once, and a non-numeric path makes int.Parse throw, which
        /// the catch logs and turns into false.
        /// </summary>
        public bool Initialize(string _path, int _num)
        {
            try
            {

                path = _path;
                if (!string.IsNullOrEmpty(_path))
                {
                    m_camera = new uEye.Camera();
                    // The parsed number is OR-ed with the constant 32768 before being passed to
                    // Init.
                    uEye.Defines.Status statusRet = m_camera.Init(32768 | int.Parse(_path));
                    if (statusRet != uEye.Defines.Status.SUCCESS)
                    {
                        HWEnv.Log.WriteLine("Initialize IDS camera Error ");
                        return false;
                    }
                    statusRet = m_camera.Memory.Allocate();
                    if (statusRet != uEye.Defines.Status.SUCCESS)
                    {
                        HWEnv.Log.WriteLine("Memory.Allocate IDS camera Error ");
                        return false;
                    }

                    m_num = _num;
                    // Subscribed last, so frame events are hooked only on a camera whose memory
                    // allocation succeeded.
                    m_camera.EventFrame += videoSource_NewFrame;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                HWEnv.Log.WriteLine("WindowsVideoDevice Initialize Error:");
                HWEnv.Log.WriteLine(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes one frame through GetStillImage, applies m_params.RotateFlip in place, replaces
        /// any existing file at _fname and saves in _fmt. m_SaveFrames and m_fn are set before the
        /// grab begins; a null frame or any exception is logged and yields false.
        /// </summary>
        public bool MakeShot(string _fname,
            System.Drawing.Imaging.ImageFormat _fmt,
            DateTime _timeoutTime, bool _saveFrames = false)
        {
            try
            {
                m_SaveFrames = _saveFrames;
                m_fn = _fname;
                // get image
                Bitmap b = GetStillImage(_timeoutTime, _saveFrames);
                if (b == null)
                {
                    HWEnv.Log.WriteLine("**** Null image in MakeShot");
                    return false;
                }
                b.RotateFlip(m_params.RotateFlip);
                HWEnv.Log.WriteLine("Saving Image to {0}", _fname);
                // delete file
                if (System.IO.File.Exists(_fname))
                    System.IO.File.Delete(_fname);
                // save
                b.Save(_fname, _fmt);
                return true;
            }
            catch (Exception ex)
            {
                HWEnv.WriteLine("Exception in MakeShot {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the exposure range and current value as doubles and truncates each to int, so 33.9
        /// becomes 33; the returned mode depends on whether the software auto shutter is enabled.
        /// </summary>
        public CameraMode GetExposure(out int _min, out int _max, out int _val)
        {
            _min = 0; _max = 0; _val = 0;
            uEye.Types.Range<double> retRange;
            m_camera.Timing.Exposure.GetRange(out retRange);
            _min = (int)retRange.Minimum;
            _max = (int)retRange.Maximum;
            double retExposure;
            m_camera.Timing.Exposure.Get(out retExposure);
            _val = (int)retExposure;

            bool enable;
            m_camera.AutoFeatures.Software.Shutter.GetEnable(out enable);

            if (!enable)
            {
                return CameraMode.Manual;
            }
            else
            {
                return CameraMode.Auto;
            }
        }



        /// <summary>
        /// Writes the exposure value first, then turns the software auto shutter on only for
        /// CameraMode.Auto; it returns false at the first non-SUCCESS status, so a failed exposure
        /// write leaves the auto setting untouched.
        /// </summary>
        public bool SetExposure(int _val, CameraMode _manual)
        {
            var ret = m_camera.Timing.Exposure.Set(_val);
            if (ret != uEye.Defines.Status.SUCCESS)
                return false;
            ret = m_camera.AutoFeatures.Software.Shutter.SetEnable(_manual == CameraMode.Auto);
            if (ret != uEye.Defines.Status.SUCCESS)
                return false;
            return true;
        }

        /// <summary>
        /// R, G, B and RGB pack three channels into one int as 0xRRGGBB. Example: RGB(10, 20, 30) =
        /// 30 + (20 &lt;&lt; 8) + (10 &lt;&lt; 16) = 660510, and R, G and B recover 10, 20 and 30.
        /// G and B isolate their byte by shifting it to the top and back down.
        /// </summary>
        public static int R(int _v) { return _v >> 16; }
        public static int G(int _v) { return (_v << 16) >> 24; }
        public static int B(int _v) { return (_v << 24) >> 24; }
        public static int RGB(int r, int g, int b) { int c = b; c += (g << 8); c += (r << 16); return c; }


        /// <summary>
        /// Reports a fixed 0 to 100 range and packs the current red, green and blue hardware gains
        /// into _val with RGB; the mode reflects whether software auto white balance is enabled.
        /// </summary>
        public CameraModeWhiteBalance GetWhiteBalance(out int _min, out int _max, out int _val)
        {
            _min = 0;
            _max = 100;
            _val = 0;

            int r;
            m_camera.Gain.Hardware.Scaled.GetRed(out r);
            int g;
            m_camera.Gain.Hardware.Scaled.GetGreen(out g);
            int b;
            m_camera.Gain.Hardware.Scaled.GetBlue(out b);
            _val = RGB(r, g, b);

            bool autoEnabled;
            m_camera.AutoFeatures.Software.WhiteBalance.GetEnable(out autoEnabled);

            if (!autoEnabled)
            {
                return CameraModeWhiteBalance.Manual;
            }
            else
            {
                return CameraModeWhiteBalance.Auto;
            }
        }

        /// <summary>
        /// Takes a value packed as RGB does, and a negative _val returns true without touching the
        /// camera. Otherwise auto white balance is switched on only for Auto, then the gains are
        /// written red, green, blue, stopping with false at the first failure. The gains are
        /// written even when auto is enabled.
        /// </summary>
        public bool SetWhiteBalance(int _val, CameraModeWhiteBalance _manual)
        {
            if (_val < 0) return true;
            var ret = m_camera.AutoFeatures.Software.WhiteBalance.SetEnable(_manual == CameraModeWhiteBalance.Auto);

            int r = R(_val);
            int g = G(_val);
            int b = B(_val);
            
            // Checks the SetEnable status from above; the channel split in between does not touch
            // the camera.
            if (ret != uEye.Defines.Status.SUCCESS)
                return false;
            ret = m_camera.Gain.Hardware.Scaled.SetRed(r);
            if (ret != uEye.Defines.Status.SUCCESS)
                return false;
            ret = m_camera.Gain.Hardware.Scaled.SetGreen(g);
            if (ret != uEye.Defines.Status.SUCCESS)
                return false;
            ret = m_camera.Gain.Hardware.Scaled.SetBlue(b);
            if (ret != uEye.Defines.Status.SUCCESS)
                return false;
            return true;
        }

        /// <summary>
        /// Lists the width and height of every image format the camera reports, in the library's
        /// order, keeping duplicates.
        /// </summary>
        public List<System.Drawing.Size> GetResolutions()
        {
            List<System.Drawing.Size> list = new List<System.Drawing.Size>();

            uEye.Types.ImageFormatInfo[] retList;
            m_camera.Size.ImageFormat.GetList(out retList);
            int ret = retList.Count();
            
            for (int i = 0; i < ret; i++)
            {
                list.Add(new System.Drawing.Size(retList[i].Size.Width, retList[i].Size.Height ));
            }
            return list;
        }

        public void SetResolution(Size sz)
        {
        }

        /// <summary>
        /// Volatile so that a reader sees a frame stored from another thread.
        /// </summary>
        volatile Bitmap currentFrame;
        string lastMessage = "";

        /// <summary>
        /// Waited on by GetStillImage, which resets it when done; as an AutoResetEvent it releases
        /// one waiter per signal.
        /// </summary>
        readonly System.Threading.AutoResetEvent ShotReady = new System.Threading.AutoResetEvent(false);
        /// <summary>
        /// True while capture is running; StartVideoStream, StopVideoStream and GetStillImage keep
        /// it in step with Acquisition.Capture and Stop.
        /// </summary>
        volatile bool m_IsVideoStreamStarted = false;


        /// <summary>
        /// Gets the still image.
        /// </summary>
        /// <param name="_timeoutTime">The _timeout time.</param>
        /// <returns></returns>
        public Bitmap GetStillImage(DateTime _timeoutTime, bool _saveFrames = false)
        {
            // Resets the shared frame counters under sync before waiting, so each request starts
            // from zero.
            lock (sync)
            {
                requestedToStop = false;
                nFrame = 0;
            }
            Bitmap retFrame = null;
            bool startedHere = false;
            try
            {
                // A single shot starts acquisition only if it is not already running. The finally
                // block below stops it only if it was started here, so a stream started earlier
                // by StartVideoStream keeps running.
                if (!m_IsVideoStreamStarted)
                {
                    // continuous
                    m_camera.Acquisition.Capture();

                    // start the video source
                    m_IsVideoStreamStarted = true;
                    startedHere = true;
                }
                // The wait is a fixed 120 seconds, and on timeout the method returns null.
                if (ShotReady.WaitOne(TimeSpan.FromSeconds(120)))
                {
                    retFrame = currentFrame;
                }
                else
                {
                    retFrame = null;
                    // timeout !
                }
            }
            finally
            {
                // Resets the event on every path, including timeout and exceptions. Clears the
                // started flag and stops capture only if capture was started by this call.
                ShotReady.Reset();
                if (startedHere)
                {
                    m_IsVideoStreamStarted = false;
                    m_camera.Acquisition.Stop();
                }
            }
            return retFrame;
        }

        /// <summary>
        /// Reads one frame from a stream already started by StartVideoStream and returns null at
        /// once if none is running. It clears currentFrame and the counters under sync, then loops
        /// every 100 ms, pumping Windows messages, until requestedToStop becomes true, and returns
        /// currentFrame.
        /// </summary>
        public Bitmap GetImageFromStream(DateTime _timeoutTime, bool _saveFrames = false)
        {
            if (!m_IsVideoStreamStarted)
                return null;

            lock (sync)
            {
                requestedToStop = false;
                nFrame = 0;
                currentFrame = null;
            }

            while (true)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
                if (requestedToStop == false)
                {
                    // Gives up 20 seconds before _timeoutTime: with _timeoutTime 60 s ahead, null
                    // comes back after about 40 s, and a _timeoutTime less than 20 s ahead returns
                    // null after the first 100 ms sleep.
                    if (DateTime.Now > _timeoutTime - TimeSpan.FromSeconds(20))
                    {
                        requestedToStop = false;
                        return null;
                    }
                    continue;
                }
                break;
            }
            // Cleared again so the flag is false for the next caller.
            requestedToStop = false;
            return currentFrame;
        }

        public string Name
        {
            get { return "IDS{" + m_num.ToString() + "}"; }
        }

        /// <summary>
        /// Stops acquisition directly without changing m_IsVideoStreamStarted.
        /// </summary>
        public void Close()
        {
            m_camera.Acquisition.Stop();
        }

        public void SetParams(bool _connectEveryScan, bool _adjustEveryShot, int _optBrightness)
        {
        }

        /// <summary>
        /// Stores the parameters, then applies frame count, resolution, exposure and white balance
        /// in that order. The bool results of the setters are not returned, and a negative
        /// WhiteBalanceTemperature leaves white balance as it is.
        /// </summary>
        public void SetParams(CameraParams _params)
        {
            m_params = _params;
            this.NFrame = _params.NFrame;
            this.SetResolution(_params.Resolution);
            SetExposure(m_params.Exposure, m_params.ExposureMode);
            SetWhiteBalance(m_params.WhiteBalanceTemperature, m_params.WhiteBalanceMode);

        }

        public double HAngle { get; set; }

        /// <summary>
        /// Starts the video stream.
        /// </summary>
        /// <returns></returns>
        public bool StartVideoStream()
        {
            // Starts continuous capture only when it is not already running, so repeated calls do
            // nothing further; the method always reports true.
            if (!m_IsVideoStreamStarted)
            {
                // continuous
                m_camera.Acquisition.Capture();

                // start the video source
                m_IsVideoStreamStarted = true;
            }
            return true;
        }

        /// <summary>
        /// Stops the video stream.
        /// </summary>
        public void StopVideoStream()
        {
            // Stops only a running capture; calling it while stopped has no effect.
            if (m_IsVideoStreamStarted)
            {
                m_camera.Acquisition.Stop();

                m_IsVideoStreamStarted = false;
            }
        }


        /// <summary>
        /// Determines whether [is video stream started].
        /// </summary>
        /// <returns></returns>
        public bool IsVideoStreamStarted()
        {
            return m_IsVideoStreamStarted;
        }

        /// <summary>
        /// Gets the frame.
        /// </summary>
        /// <param name="_fname">The _fname.</param>
        /// <param name="_fmt">The _fmt.</param>
        /// <param name="_timeoutTime">The _timeout time.</param>
        /// <param name="_saveFrames">if set to <c>true</c> [_save frames].</param>
        /// <returns></returns>
        public bool GetFrame(string _fname, ImageFormat _fmt, DateTime _timeoutTime, bool _saveFrames = false)
        {
            // Grabs one frame through GetImageFromStream, so a stream must already be running,
            // then rotates and saves it like MakeShot but without deleting an existing file first.
            try
            {
                m_SaveFrames = _saveFrames;
                m_fn = _fname;
                // get image
                Bitmap b = GetImageFromStream(_timeoutTime, _saveFrames);
                if (b == null)
                {
                    HWEnv.Log.WriteLine("**** Null image in MakeShot");
                    return false;
                }
                b.RotateFlip(m_params.RotateFlip);
                HWEnv.Log.WriteLine("Saving Image to {0}", _fname);
                // save
                b.Save(_fname, _fmt);
                b = null;
                // After saving, whatever bitmap currentFrame holds now is disposed and cleared, so
                // the next stream read starts without it.
                if (currentFrame != null)
                {
                    currentFrame.Dispose();
                    currentFrame = null;
                }
                return true;
            }
            catch (Exception ex)
            {
                HWEnv.WriteLine("Exception in MakeShot {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// GetImageFromStream's polling loop ends once this is true, and both grab methods reset it
        /// to false.
        /// </summary>
        private volatile bool requestedToStop = false;
        private string path;
        private int m_num;
        /// <summary>
        /// Frame counter reset to zero at the start of each grab.
        /// </summary>
        private volatile int nFrame = 0;
        private bool m_SaveFrames = false;
        private string m_fn;
        private int m_skippedShots;

        /// <summary>
        /// Delegate type for a frame handler that may replace the bitmap through its ref parameter.
        /// </summary>
        private delegate void NewFrameHandler(object sender, ref Bitmap image);
    }
}

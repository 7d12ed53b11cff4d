/*
 * Wraps a DirectShow capture device from AForge as a camera that returns single frames. Initialize
 * parses the vendor and product ids from the device path, checks that the path is among the
 * enumerated devices, and calls Init, which fills the resolution maps and subscribes the frame,
 * error and finish handlers; the device is unusable before that. Frames arrive on the capture
 * thread in videoSource_NewFrame, which counts them under the sync lock and, on reaching NFrame
 * (taken from SetParams), clones the frame into currentFrame, sets requestedToStop and signals
 * ShotReady. GetStillImage and GetImageFromStream reset that shared state, then wait for the
 * handler, and MakeShot and GetFrame rotate and save what they get.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Video;
using AForge.Video.DirectShow;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;


namespace melvania.sc.video
{
  public class WindowsVideoDevice 
    : DMMNFrame
    , IDMMCamera
    , ICameraVidPid
    , INFrame
  {
    #region private data
    /// <summary>
    /// Set by StartVideoStream and GetStillImage; cleared by StopVideoStream and by the finally
    /// block of GetStillImage. GetImageFromStream refuses to run while it is false.
    /// </summary>
    private volatile bool m_IsVideoStreamStarted = false;
    private CameraVidPid m_vid_pid = new DMMCameraVidPid(1);
    /// <summary>
    /// Replaced whole by SetParams; SyncDownParams pushes its values to the device, and its
    /// RotateFlip is applied before each save.
    /// </summary>
    private CameraParams m_params = new CameraParams();
    private string m_name = "";
    /// <summary>
    /// Assigned only in Init; every property, start and stop call goes through it, so it is null
    /// until Init has run.
    /// </summary>
    private VideoCaptureDevice videoDevice;
    protected VideoCapabilities[] videoCapabilities;
    protected VideoCapabilities[] snapshotCapabilities;
    /// <summary>
    /// Written on the capture thread under sync and read by the waiting caller after ShotReady or
    /// requestedToStop signals it.
    /// </summary>
    private volatile Bitmap currentFrame = null;
    /// <summary>
    /// Set by the error and finish handlers and cleared by each accepted frame.
    /// </summary>
    private string lastMessage = null;
    /// <summary>
    /// Gate for the frame handler: while true, incoming frames are only counted as skipped.
    /// </summary>
    private volatile bool requestedToStop;
    private String path;
    /// <summary>
    /// Serializes the frame handlers with the state resets in GetStillImage and GetImageFromStream.
    /// </summary>
    private object sync = new object();
    /// <summary>
    /// Set by Initialize; Init() and DeviceInstancePath read it.
    /// </summary>
    private VideoCaptureDevice m_Capture = null;
    private int m_num = 0; // WindowsVideoDevice number in configuration file

    // Resolution to property map
    Dictionary<Size, VideoCapabilities> VideoResList = new Dictionary<Size, VideoCapabilities>();
    /// <summary>
    /// Keyed by FrameSize; the map lets SetResolution turn a size back into the capability object
    /// the device needs.
    /// </summary>
    Dictionary<Size, VideoCapabilities> SnapShotResList = new Dictionary<Size, VideoCapabilities>();
    // Key for resolution map 
    Size m_resKey = new Size(2592, 1944);

    private delegate void NewFrameHandler(object sender, ref Bitmap image);

    /// <summary>
    /// Counts accepted frames since the last reset; the frame whose count equals NFrame is the one
    /// kept.
    /// </summary>
    volatile int nFrame = 0; // count of captured frames
    /// <summary>
    /// Used with m_fn by the frame handler to save each intermediate frame as a numbered JPEG next
    /// to m_fn.
    /// </summary>
    private bool m_SaveFrames = false;
    private string m_fn;

    // For Shot
    int nShot = 0; // count of captured frames
    /// <summary>
    /// Auto-reset, so one Set releases one WaitOne; GetStillImage also resets it before and after
    /// waiting.
    /// </summary>
    readonly AutoResetEvent ShotReady = new AutoResetEvent(false);
    /// <summary>
    /// Frames that arrive while requestedToStop is true; an accepted frame sets it back to 0.
    /// </summary>
    private int m_skippedShots = 0;
    #endregion

    #region public members
    /// <summary>
    /// Vid and Pid read and write m_vid_pid; InitVidPid fills them from the device path.
    /// </summary>
    public int Vid
    {
      get
      {
        return m_vid_pid.Vid;
      }

      set
      {
        m_vid_pid.Vid = value;
      }
    }
    public int Pid
    {
      get
      {
        return m_vid_pid.Pid;
      }

      set
      {
        m_vid_pid.Pid = value;
      }
    }
    public string VidPid
    {
      get
      {
          return m_vid_pid.VidPid;
      }
    }

    /// <summary>
    /// The number passed to Initialize; Name also uses it.
    /// </summary>
    public int CameraIndex
    {
      get
      {
        return m_num;
      }
    }

    #endregion

    /// <summary>
    /// Caches both capability arrays and maps each frame size to its capability. Dictionary.Add
    /// throws on a repeated size, so a device listing one size twice, or a second call on the same
    /// instance, ends in an exception.
    /// </summary>
    private void EnumeratedSupportedFrameSizes(VideoCaptureDevice videoDevice)
    {

      videoCapabilities = videoDevice.VideoCapabilities;
      snapshotCapabilities = videoDevice.SnapshotCapabilities;

      foreach (var result in videoCapabilities)
      {
        VideoResList.Add(result.FrameSize, result);
      }
      foreach (var result in snapshotCapabilities)
      {
        SnapShotResList.Add(result.FrameSize, result);
      }
    }


    /// <summary>
    /// The maps must be filled before SetResolution, because it looks sizes up in VideoResList.
    /// When the default key is not offered, SetResolution moves m_resKey to the widest size, and
    /// the next assignment reads that updated key.
    /// </summary>
    private void Init(VideoCaptureDevice _videoDevice)
    {
      videoDevice = _videoDevice;
      EnumeratedSupportedFrameSizes(_videoDevice);

      videoCapabilities = videoDevice.VideoCapabilities;
      snapshotCapabilities = videoDevice.SnapshotCapabilities;

      SetResolution(m_resKey); // default max video resolution

      videoDevice.VideoResolution = VideoResList[m_resKey];
      videoDevice.NewFrame += new NewFrameEventHandler(videoSource_NewFrame);
      videoDevice.VideoSourceError += new VideoSourceErrorEventHandler(videoSource_VideoSourceError);
      videoDevice.PlayingFinished += new PlayingFinishedEventHandler(videoSource_PlayingFinished);
    }

    /// <summary>
    /// Returns the text between the last two '#' in the capture source. For "a#b#c#d", p2 is 5, p1
    /// is 3, and the result is "c". With only one '#', p1 is -1, so everything before it is
    /// returned.
    /// </summary>
    public string DeviceInstancePath
    {
      get
      {
        string src = m_Capture.Source;
        int p2 = src.LastIndexOf('#');
        int p1 = src.LastIndexOf('#', p2 - 1);
        string instance = src.Substring(p1 + 1, p2 - p1 - 1);
        return instance;
      }
    }

    /// <summary>
    /// Leaves the device unset; Initialize must succeed before any other member is used.
    /// </summary>
    public WindowsVideoDevice()
    {
    }

    ~WindowsVideoDevice()
    {
    }

    /// <summary>
    /// Takes the vendor id from just after "vid_" up to one character before "pid_", and the
    /// product id from after "pid_" up to the next '&amp;'. For "…vid_1a2b&amp;pid_3c4d&amp;mi_00",
    /// that gives "1a2b" and "3c4d". The search is case-sensitive, so uppercase markers are
    /// rejected.
    /// </summary>
    private void InitVidPid()
    {
      int p1 = path.IndexOf("vid_");
      if (p1 < 0)
      {
        throw new Exception("wrong camera path:" + path);
      }
      int p2 = path.IndexOf("pid_");
      if (p2 < 0)
      {
        throw new Exception("wrong camera path:" + path);
      }
      int p3 = path.IndexOf("&", p2);
      if (p3 < 0)
      {
        throw new Exception("wrong camera path:" + path);
      }
      string v1 = path.Substring(p1 + 4, p2 - p1 - 5);
      string v2 = path.Substring(p2 + 4, p3 - p2 - 4);
      // Parsed as hexadecimal, so any non-hex character in the values makes int.Parse throw;
      // Initialize catches that and returns false.
      m_vid_pid.Vid = int.Parse(v1, System.Globalization.NumberStyles.HexNumber);
      m_vid_pid.Pid = int.Parse(v2, System.Globalization.NumberStyles.HexNumber);
    }

    /// <summary>
    /// Uses the capture device stored by Initialize.
    /// </summary>
    internal void Init()
    {
      Init(m_Capture);
    }

    /// <summary>
    /// Sets up from a given device directly; path and m_Capture stay unset on this route.
    /// </summary>
    internal WindowsVideoDevice(VideoCaptureDevice _videoDevice)
    {
      Init(_videoDevice);
    }

    #region Capabilities as Properies
    /// <summary>
    /// Frame sizes in the device's order, including repeats.
    /// </summary>
    internal Size[] VideoCapabilities
    {
      get
      {
        Size[] szA = new Size[videoCapabilities.Length];
        for (int ii= 0; ii<szA.Length; ++ii)
        {
          szA[ii] = videoCapabilities[ii].FrameSize;
        }
        return szA;
      }
    }

    /// <summary>
    /// Keeps the first capability with the greatest width and ignores height. For 1920x1080 and
    /// 2592x1944 it returns the latter. With no capabilities it returns Size.Empty.
    /// </summary>
    internal Size MaxVideoSize
    {
      get
      {
        Size m_sz = Size.Empty;
        for (int ii= 0; ii<videoCapabilities.Length; ++ii)
        {
          Size sz1  = videoCapabilities[ii].FrameSize;
          if (m_sz.Width < sz1.Width)
          {
            m_sz = sz1;
          }
        }
        return m_sz;
      }
    }
    /// <summary>
    /// Same as VideoCapabilities, but over the snapshot capabilities.
    /// </summary>
    internal Size[] ShotCapabilities
    {
      get
      {
        Size[] szA = new Size[snapshotCapabilities.Length];
        for (int ii= 0; ii<szA.Length; ++ii)
        {
          szA[ii] = snapshotCapabilities[ii].FrameSize;
        }
        return szA;
      }
    }

    /// <summary>
    /// Same widest-first rule as MaxVideoSize, over the snapshot capabilities.
    /// </summary>
    internal Size MaxShotSize
    {
      get
      {
        Size m_sz = Size.Empty;
        for (int ii= 0; ii<snapshotCapabilities.Length; ++ii)
        {
          Size sz1  = snapshotCapabilities[ii].FrameSize;
          if (m_sz.Width < sz1.Width)
          {
            m_sz = sz1;
          }
        }
        return m_sz;
      }
    }

    #endregion

    // New frame received by the WindowsVideoDevice
    private void videoSource_NewFrame(object sender, NewFrameEventArgs eventArgs)
    {
      // Runs on the capture thread; the lock keeps a reset in GetStillImage from interleaving with
      // the count below.
      lock (sync)
      {
        if (!requestedToStop) // run while not requested to stop actual VideoDevice
        {
          m_skippedShots = 0; // reset skipped shots counter  
          lastMessage = null;
          nFrame++;
          // With NFrame 3, frames 1 and 2 take the else branch (saved only if m_SaveFrames), and
          // frame 3 is kept.
          if (nFrame == NFrame)
          {
            requestedToStop = true;
            // The event's bitmap belongs to the video source, so a clone is kept for the waiting
            // caller.
            currentFrame = (Bitmap)eventArgs.Frame.Clone();
            ShotReady.Set(); // required DMM-1313-Shots are ready
          }
          else
          {
            if (m_SaveFrames)
            {
              Bitmap LastFrame = (Bitmap)eventArgs.Frame.Clone();
              string dir = System.IO.Path.GetDirectoryName(m_fn);
              string fn = System.IO.Path.GetFileNameWithoutExtension(m_fn); // initial base name
              // With m_fn "C:\img\shot.png" and nFrame 2, this writes "C:\img\shot_2.jpg", always
              // as JPEG whatever format the caller asked for.
              string fpath = System.IO.Path.Combine(dir, fn + "_" + nFrame + ".jpg");
              LastFrame.Save(fpath, ImageFormat.Jpeg);
              LastFrame.Dispose();
            }
          }
        }
        else
        {
          m_skippedShots++;
        }
      }
    }

    // Error in video data stream
    private void videoSource_VideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs)
    {
      // Kept until the next accepted frame clears it.
      lastMessage = eventArgs.Description;
    }

    // Video source finished working - for some reason
    private void videoSource_PlayingFinished(object sender, ReasonToFinishPlaying reason)
    {
      // Turns each finish reason into a log-style message; unknown values get the default text.
      switch (reason)
      {
        case ReasonToFinishPlaying.EndOfStreamReached:
          lastMessage = "Video has finished";
          break;
        case ReasonToFinishPlaying.StoppedByUser:
          lastMessage = "*** Video was stopped";
          break;
        case ReasonToFinishPlaying.DeviceLost:
          lastMessage = "***** Video device was unplugged";
          break;
        case ReasonToFinishPlaying.VideoSourceError:
          lastMessage = "***** Video has finished because of error in video source";
          break;
        default:
          lastMessage = "***** Video has finished for unknown reason";
          break;
      }
    }

    /// <summary>
    /// Under sync, stores a clone of the snapshot frame in currentFrame and sets requestedToStop,
    /// so the video handler drops later frames.
    /// </summary>
    void videoDevice_SnapshotFrame(object sender, NewFrameEventArgs eventArgs)
    {
      lock (sync)
      {
        if (++nShot >= 1)
        {
          requestedToStop = true;
          currentFrame = (Bitmap)eventArgs.Frame.Clone();
        }
        else
        {
          videoDevice.SimulateTrigger();
        }
      }
    }

    #region CTC Interfaces
    #region IVideoDevice Members
    /// <summary>
    /// Returns false for a null or empty path and for any exception, which is logged; returns true
    /// only after Init completes.
    /// </summary>
    public bool Initialize(string _path, int _num)
    {
      try
      {
        path = _path;
        melvania.lib.Gen.LogWin.Default.Log.WriteLine("Initialize  WindowsVideoDevice for path:{0}", _path);
        if (!string.IsNullOrEmpty(_path))
        {
          // Run first, so a path without the vid, pid and '&' markers fails before devices are
          // enumerated.
          InitVidPid();

          VideoDeviceInfo devInfo = new VideoDeviceInfo();
          var paths = devInfo.GetPaths();
          // Only a path that appears exactly in the enumerated list is accepted.
          if (!paths.Contains(_path))
            throw new Exception("wrong path: " + _path);
          m_Capture = devInfo.GetCaptureDevice(_path);
          m_name = devInfo.GetName(_path);
          m_num = _num;
          Init();
        }
        else
        {
          return false;
        }
      }
      catch (Exception ex)
      {
        melvania.lib.Gen.LogWin.Default.LogEx.WriteLine("***** Exception: WindowsVideoDevice Initialize Error:");
        HWEnv.Log.WriteLine(ex.Message);
        HWEnv.Log.WriteLine(ex.StackTrace);
        return false;
      }
      return true;
    }
    /// take single shot from videoDevice and save it with filename  _fname and specified format
    public bool MakeShot(string _fname, ImageFormat _fmt, DateTime _timeoutTime, bool _saveFrames = false)
    {
      // Any exception, including one from saving, is logged and turns into false.
      try
      {
        m_SaveFrames = _saveFrames;
        m_fn = _fname; // if same as path -> overwrite

        // Blocks until the configured frame arrives or 120 seconds pass, and stops the device
        // either way.
        Bitmap bitmap = GetStillImage(_timeoutTime, _saveFrames); // get still image from camera DMM-1313

        if (bitmap == null)
        {
          HWEnv.Log.WriteLine("**** Null image in MakeShot");
          return false;
        }

        // depends on mounting of camera - vertical or horisontal
        bitmap.RotateFlip(m_params.RotateFlip);

        HWEnv.Log.WriteLine("Saving Image to {0}", _fname);
        // An existing file is removed before the new image is written.
        if (System.IO.File.Exists(_fname)) System.IO.File.Delete(_fname);       
        bitmap.Save(_fname, _fmt);
        return true;
      }
      catch (Exception ex)
      {
        HWEnv.WriteLine("**** Exception in MakeShot {0}", ex);
        return false;
      }
    }

    /// <summary>
    /// Queries the range and then the current value, each retried up to 10 times at 100 ms
    /// intervals, so each part takes at most about one second. If every attempt fails, the outputs
    /// keep what the last call wrote. The returned mode is cast from the flags reported by the last
    /// attempt.
    /// </summary>
    public CameraMode GetExposure(out int _min, out int _max, out int _val)
    {
      _min = 0; _max = 0; _val = 0;
      int _sp, _def;
      CameraControlFlags ctl = 0;
      bool res = false;
      for (int i = 0; i < 10 && !res; i++)
      {
        res = videoDevice.GetCameraPropertyRange(CameraControlProperty.Exposure, out _min, out _max, out _sp, out _def, out ctl);
        if (!res) Thread.Sleep(100);
      }
      res = false;
      for (int i = 0; i < 10 && !res; i++)
      {
        res = videoDevice.GetCameraProperty(CameraControlProperty.Exposure, out _val, out ctl);
        if (!res) Thread.Sleep(100);
      }
      return (CameraMode)ctl;
    }

    /// <summary>
    /// Retries up to 10 times at 100 ms intervals and returns false only when every attempt failed.
    /// </summary>
    public bool SetExposure(int _val, CameraMode _manual)
    {
      CameraControlFlags ctl = (CameraControlFlags)_manual;
      bool ret = false;
      for (int i = 0; i < 10 && !ret; i++)
      {
        ret = videoDevice.SetCameraProperty(CameraControlProperty.Exposure, _val, ctl);
        if (!ret) Thread.Sleep(100);
      }
      return ret;
    }

    /// <summary>
    /// Uses the same retry pattern as GetExposure. Only flags exactly equal to Manual report
    /// Manual; any other value, including 0 when every read failed, reports Auto.
    /// </summary>
    public CameraModeWhiteBalance GetWhiteBalance(out int _min, out int _max, out int _val)
    {
      _min = 0; _max = 0; _val = 0;
      int _sp, _def;
      VideoProcAmpFlags ctl = 0;
      bool res = false;
      for (int i = 0; i < 10 && !res; i++)
      {
        res = videoDevice.GetVideoPropertyRange(VideoProcAmpProperty.WhiteBalance, out _min, out _max, out _sp, out _def, out ctl);
        if (!res) Thread.Sleep(100);
      }
      res = false;
      for (int i = 0; i < 10 && !res; i++)
      {
        res = videoDevice.GetVideoProperty(VideoProcAmpProperty.WhiteBalance, out _val, out ctl);
        if (!res) Thread.Sleep(100);
      }
      if (ctl == VideoProcAmpFlags.Manual)
      {
        return CameraModeWhiteBalance.Manual;
      }
      else
      {
        return CameraModeWhiteBalance.Auto;
      }
    }
    /// <summary>
    /// Any mode other than Auto is sent as Manual, with the same ten-attempt retry.
    /// </summary>
    public bool SetWhiteBalance(int _val, CameraModeWhiteBalance _manual)
    {
      VideoProcAmpFlags ctl = (_manual == CameraModeWhiteBalance.Auto) ? VideoProcAmpFlags.Auto : VideoProcAmpFlags.Manual;
      bool ret = false;
      for (int i = 0; i < 10 && !ret; i++)
      {
        ret = videoDevice.SetVideoProperty(VideoProcAmpProperty.WhiteBalance, _val, ctl);
        if (!ret) Thread.Sleep(100);
      }
      return ret;
    }

    #endregion
    #region More : implements IVideoDevice

    /// <summary>
    /// Copies the video map's keys in the dictionary's enumeration order.
    /// </summary>
    public List<Size> GetResolutions()
    {
      List<Size> szList = new List<Size>();
      foreach (Size sz in VideoResList.Keys)
      {
        szList.Add(sz);
      }
      return szList;
    }

    /// <summary>
    /// An unsupported size falls back to the widest one. For example, asking for 800x600 on a
    /// device offering 640x480 and 1920x1080 selects 1920x1080.
    /// </summary>
    public void SetResolution(Size sz)
    {
      if (!VideoResList.ContainsKey(sz)) // default
        sz = MaxVideoSize;
      m_resKey = sz;
      videoDevice.VideoResolution = VideoResList[m_resKey];
      // The snapshot resolution is set only when the chosen video size is also a snapshot size.
      if (snapshotCapabilities != null && snapshotCapabilities.Length != 0 && SnapShotResList.ContainsKey(m_resKey)) videoDevice.SnapshotResolution = SnapShotResList[m_resKey];
    }
    #endregion
    #endregion

    #region Videodevice interface implementation

    /// <summary>
    /// WaitForStop blocks until the capture thread has ended.
    /// </summary>
    private void StopVideoDevice()
    {
      videoDevice.SignalToStop();
      videoDevice.WaitForStop();
    }

    #endregion

    #region public interface
    public Bitmap GetStillImage(DateTime _timeoutTime, bool _saveFrames = false)
    {
      try
      {
        // Clears the previous capture state before the device can deliver frames again.
        lock (sync)
        {
          requestedToStop = false;
          nFrame = 0;
          ShotReady.Reset();
        }

        //Continue with not started stream (it's used in main environment)
        if (!m_IsVideoStreamStarted)
        {
          // Parameters go down before Start so the first frames already use them.
          SyncDownParams();
          videoDevice.Start();
          m_IsVideoStreamStarted = true;
        }

        // The wait is a fixed 120 seconds; on timeout, null is returned.
        if (ShotReady.WaitOne(TimeSpan.FromSeconds(120)))
        {
          return currentFrame;
        }
        else
        {
          return null;
        }
      }
      finally
      {
        // Always runs, so the device is stopped and the started flag cleared after every still
        // image, including a stream started earlier by StartVideoStream.
        ShotReady.Reset();
        m_IsVideoStreamStarted = false;
        videoDevice.SignalToStop();
        videoDevice.WaitForStop();
      }
    }

    /// <summary>
    /// Get image while video device is beeing streamed
    /// </summary>
    /// <param name="_timeoutTime"></param>
    /// <param name="_saveFrames"></param>
    /// <returns></returns>
    public Bitmap GetImageFromStream(DateTime _timeoutTime, bool _saveFrames = false)
    {
      // Needs a stream already running from StartVideoStream or GetStillImage.
      if (!m_IsVideoStreamStarted)
      {
        return null;
      }

      lock (sync)
      {
        requestedToStop = false;
        nFrame = 0;
        currentFrame = null;
      }

      // Pumps Windows Forms messages every 100 ms until the frame handler sets requestedToStop at
      // NFrame.
      while (true)
      {
        System.Windows.Forms.Application.DoEvents();
        Thread.Sleep(100);
        if (requestedToStop)
        {
            break;
        }
        // Gives up 20 seconds before the deadline. With a deadline 60 seconds away, polling ends
        // after about 40 seconds; a deadline closer than 20 seconds returns null after the first
        // sleep.
        if (DateTime.Now > _timeoutTime - TimeSpan.FromSeconds(20))
        {
             requestedToStop = true;
             return null;
        }
      }
      // The stream keeps running, but later frames are skipped until the next reset.
      requestedToStop = true;
      return currentFrame;
    }

    #region Implements IDMMCamera

    public string Name
    {
      get
      {
        // The doubled braces are literal braces, so camera number 2 gives a name ending in "{2}".
        return string.Format("DMM-1313{{{0}}}", m_num);
      }
    }

    public void Close()
    {
      StopVideoDevice();
    }

    /// <summary>
    /// This overload does nothing.
    /// </summary>
    public void SetParams(bool _connectEveryScan, bool _adjustEveryShot, int _optBrightness)
    {
    }

    private void SyncDownParams()
    {
      // Order is resolution, exposure, then white balance. The set results are not checked.
      SetResolution(m_params.Resolution);
      SetExposure(m_params.Exposure, m_params.ExposureMode);
      SetWhiteBalance(m_params.WhiteBalanceTemperature, m_params.WhiteBalanceMode);
    }
    public void SetParams(CameraParams _params)
    {
      m_params = _params;
      // Copies the frame count, which decides which frame the handler keeps.
      NFrame = _params.NFrame;
    }

    #endregion Implements IDMMCamera

    #endregion

    // Implements as it described in task TT-6716: [CIT_SP-7 Camera Features]  
    #region TT-6716

    /// <summary>
    /// Gets or sets horizontal angle from moment inclinometer
    /// </summary>
    public double HAngle
    {
      get;
      set;
    }

    /// <summary>
    /// Starts video stream output if it is not running yet
    /// </summary>
    /// <returns></returns>
    public bool StartVideoStream()
    {
      // Starts without pushing parameters down, and returns true whether or not it started
      // anything.
      if (!m_IsVideoStreamStarted)
      {
        videoDevice.Start();
        m_IsVideoStreamStarted = true;
      }
      return true;

    }

    /// <summary>
    /// Signals the running Video Stream to stop
    /// </summary>
    public void StopVideoStream()
    {
      if (m_IsVideoStreamStarted)
      {
        // Only signals the stop and does not wait for the capture thread.
        videoDevice.SignalToStop();
        m_IsVideoStreamStarted = false;
      }
    }

    /// <summary>
    /// Returns true if Video Stream is running
    /// </summary>
    public bool IsVideoStreamStarted()
    {
        return m_IsVideoStreamStarted;
    }

    /// <summary>
    /// Gets frame from Video  Stream, create pictures on selected directory
    /// </summary>
    /// <param name="_fname"></param>
    /// <param name="_fmt"></param>
    /// <param name="_timeoutTime"></param>
    /// <param name="_saveFrames"></param>
    /// <returns></returns>
    public bool GetFrame(string _fname, ImageFormat _fmt, DateTime _timeoutTime, bool _saveFrames = false)
    {
      // Any exception is logged and turns into false.
      try
      {
        m_SaveFrames = _saveFrames;
        m_fn = _fname; // if same as path -> overwrite

        Bitmap bitmap = GetImageFromStream(_timeoutTime, _saveFrames); // get still image from camera DMM-1313        

        if (bitmap == null)
        {
          HWEnv.Log.WriteLine("**** Null image in MakeShot");
          return false;
        }
        bitmap.RotateFlip(m_params.RotateFlip);
        // depends on mounting of camera - vertical or horisontal
        HWEnv.Log.WriteLine("Saving Image to {0}", _fname);
        // Unlike MakeShot, this does not delete an existing file first.
        bitmap.Save(_fname, _fmt);
        bitmap = null;
        // bitmap is the same object as currentFrame, so disposing it here frees the saved image;
        // callers cannot reuse it.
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

    #endregion TT-6716
  }
}

/*
 * Drives a USB camera on Linux through libv4l2. Initialize finds the /dev/video node whose
 * resolved sysfs device link contains the given USB port path, and IsOn only checks that this node
 * still exists. MakeShot opens the node once and keeps the descriptor in m_fd until Close. It then
 * queries the capture format, reads NFrame frames into one buffer of the reported image size, and
 * saves the last frame as JPEG. Streaming only opens or closes the device. Of the settings calls,
 * only SetParams(CameraParams) takes effect, by setting NFrame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;

namespace melvania.sc.video
{
    /// <summary>
    /// A USB camera on Linux through libv4l2: found by its USB port path under
    /// /sys/class/video4linux, a shot is one frame read in the device's current format (YUYV) and
    /// saved through YuvImage.
    /// </summary>
    public class LinuxVideoDevice : DMMNFrame, IDMMCamera
    {
        const string SysVideo = "/sys/class/video4linux";
        /// <summary>
        /// Read-write open flag, as the Linux fcntl headers define it.
        /// </summary>
        const int O_RDWR = 2;
        const uint VIDIOC_G_FMT = 0xC0CC5604;
        const int V4L2_BUF_TYPE_VIDEO_CAPTURE = 1;

        [DllImport("libv4l2.so.0")]
        static extern int v4l2_open(string file, int oflag);
        [DllImport("libv4l2.so.0")]
        public static extern int v4l2_close(IntPtr fd);
        [DllImport("libv4l2.so.0")]
        static extern int v4l2_ioctl(int fd, uint request, ref v4l2_format arg);
        /// <summary>
        /// The ssize_t result maps to IntPtr so that a negative error return survives; it is
        /// widened to long where it is tested.
        /// </summary>
        [DllImport("libv4l2.so.0")]
        static extern IntPtr v4l2_read(int fd, byte[] buffer, IntPtr n);

        string m_path;
        string m_dev;
        int m_num;
        /// <summary>
        /// -1 means closed; Open and Close both test for m_fd &gt;= 0.
        /// </summary>
        int m_fd = -1;
        CameraVidPid m_vid_pid = new DMMCameraVidPid();
        bool m_stream;

        /// <summary>
        /// Vendor id (4 hex digits) of the USB device behind a video node such as "video0".
        /// </summary>
        public static string getVID(string name)
        {
            return ReadUsbId(name, "idVendor");
        }

        public static string getPID(string name)
        {
            return ReadUsbId(name, "idProduct");
        }

        static string ReadUsbId(string name, string file)
        {
            try
            {
                // The node's device link leads into sysfs, and its parent directory is read for
                // the id file. Any failure, such as a missing node or file, gives an empty string.
                return File.ReadAllText(Path.Combine(SysVideo, name, "device", "..", file)).Trim();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public int Vid { get { return m_vid_pid.Vid; } set { m_vid_pid.Vid = value; } }
        public int Pid { get { return m_vid_pid.Pid; } set { m_vid_pid.Pid = value; } }
        public string VidPid { get { return m_vid_pid.VidPid; } }

        /// <summary>
        /// For example, m_num 1 and m_dev "/dev/video0" give "V4L{1}/dev/video0".
        /// </summary>
        public string Name { get { return "V4L{" + m_num + "}" + m_dev; } }

        public double HAngle { get; set; }

        /// <summary>
        /// _path is the USB port part of the video node's link, as UsbCamera.LinuxPathes gives it.
        /// </summary>
        public bool Initialize(string _path, int _num)
        {
            m_path = _path;
            m_num = _num;
            // If no node matches, m_dev stays null, so IsOn returns false and Open is never
            // reached by a caller that checks Initialize.
            m_dev = FindNode(_path);
            if (m_dev == null)
            {
                HWEnv.WriteErrorLine("No video node for {0}", _path);
                return false;
            }
            return true;
        }

        static string FindNode(string usbPath)
        {
            if (!Directory.Exists(SysVideo))
                return null;
            // The first node whose resolved path contains usbPath wins, in the order
            // GetDirectories returns them.
            foreach (string node in Directory.GetDirectories(SysVideo))
            {
                string devPath = ResolveLink(Path.Combine(node, "device"));
                if (devPath != null && devPath.Contains(usbPath))
                    return "/dev/" + Path.GetFileName(node);
            }
            return null;
        }

        static string ResolveLink(string p)
        {
            try
            {
                // readlink -f runs as a separate process and prints the fully resolved path. If
                // the process cannot be started, null is returned and the node is skipped.
                var psi = new System.Diagnostics.ProcessStartInfo("readlink", "-f " + p) { RedirectStandardOutput = true, UseShellExecute = false };
                using (var pr = System.Diagnostics.Process.Start(psi))
                {
                    string s = pr.StandardOutput.ReadToEnd().Trim();
                    pr.WaitForExit();
                    return s;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The camera is on when its video node is there.
        /// </summary>
        public bool IsOn()
        {
            return m_dev != null && File.Exists(m_dev);
        }

        bool Open()
        {
            // Repeated calls reuse the open descriptor.
            if (m_fd >= 0)
                return true;
            m_fd = v4l2_open(m_dev, O_RDWR);
            return m_fd >= 0;
        }

        public void Close()
        {
            if (m_fd >= 0)
                v4l2_close((IntPtr)m_fd);
            m_fd = -1;
        }

        public bool MakeShot(string _fname, ImageFormat _fmt, DateTime _timeoutTime, bool _saveFrames = false)
        {
            try
            {
                if (!Open())
                    return false;
                // The buffer type must be set before the ioctl, because the driver fills in pix
                // for that type.
                var fmt = new v4l2_format { type = V4L2_BUF_TYPE_VIDEO_CAPTURE };
                if (v4l2_ioctl(m_fd, VIDIOC_G_FMT, ref fmt) < 0)
                    return false;
                byte[] buf = new byte[fmt.pix.sizeimage];
                // The first frames after opening may be dark; the NFrame-th one is kept.
                for (int i = 0; i < Math.Max(1, NFrame); i++)
                {
                    // A read that returns 0 or an error fails the shot. The deadline is checked
                    // after each read, so a frame that arrives late also fails it.
                    if ((long)v4l2_read(m_fd, buf, (IntPtr)buf.Length) <= 0 || DateTime.Now > _timeoutTime)
                        return false;
                }
                // The driver's line pitch is passed along with the width and height.
                YuvImage.SaveAsJpeg(_fname, buf, fmt.pix.width, fmt.pix.height, fmt.pix.bytesperline);
                return true;
            }
            catch (Exception ex)
            {
                // The descriptor stays open after both failed and successful shots; only Close or
                // StopVideoStream releases it.
                HWEnv.WriteLine("Exception in MakeShot {0}", ex.Message);
                return false;
            }
        }

        public bool GetFrame(string _fname, ImageFormat _fmt, DateTime _timeoutTime, bool _saveFrames = false)
        {
            return MakeShot(_fname, _fmt, _timeoutTime, _saveFrames);
        }

        public bool StartVideoStream()
        {
            // The flag only records whether the device opened; no frames are read here.
            m_stream = Open();
            return m_stream;
        }

        public void StopVideoStream()
        {
            m_stream = false;
            Close();
        }

        public bool IsVideoStreamStarted()
        {
            return m_stream;
        }

        // Exposure, white balance and resolution stay as the device has them.
        public CameraMode GetExposure(out int _min, out int _max, out int _val)
        {
            _min = _max = _val = 0;
            return CameraMode.Auto;
        }

        public bool SetExposure(int _val, CameraMode _manual)
        {
            return false;
        }

        public CameraModeWhiteBalance GetWhiteBalance(out int _min, out int _max, out int _val)
        {
            _min = _max = _val = 0;
            return CameraModeWhiteBalance.Auto;
        }

        public bool SetWhiteBalance(int _val, CameraModeWhiteBalance _manual)
        {
            return false;
        }

        public int CameraIndex { get { return m_num; } }

        public List<Size> GetResolutions()
        {
            return new List<Size>();
        }

        public void SetResolution(Size sz)
        {
        }

        public void SetParams(bool _connectEveryScan, bool _adjustEveryShot, int _optBrightness)
        {
        }

        public void SetParams(CameraParams _params)
        {
            // NFrame comes from DMMNFrame and is the only setting this class keeps.
            NFrame = _params.NFrame;
        }
    }
}

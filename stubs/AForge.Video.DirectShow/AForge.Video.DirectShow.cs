// Stand-in for the AForge.Video.DirectShow library (camera listing and capture on Windows, used by
// 023 VideoDeviceInfo and WindowsVideoDevice). Only the members the project calls. There is no
// DirectShow here: the list of video input devices is empty, and a capture device opened by moniker
// offers no capabilities, delivers no frame and reports every property query as failed.
using System;
using System.Collections.Generic;
using System.Drawing;
using AForge.Video;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public string Name { get; private set; }
        public string MonikerString { get; private set; }
    }

    public class FilterInfoCollection : List<FilterInfo>
    {
        /// <summary>
        /// Unlike AForge, which lists the system's filters of the given category, this stub always
        /// leaves the collection empty, whatever the category.
        /// </summary>
        public FilterInfoCollection(Guid category) { }
    }

    public class VideoCapabilities
    {
        public Size FrameSize { get; private set; }
    }

    public enum CameraControlProperty { Exposure = 4 }

    [Flags]
    public enum CameraControlFlags { None = 0, Auto = 1, Manual = 2 }

    public enum VideoProcAmpProperty { WhiteBalance = 7 }

    [Flags]
    public enum VideoProcAmpFlags { None = 0, Auto = 1, Manual = 2 }

    public class VideoCaptureDevice
    {
        public VideoCaptureDevice(string deviceMoniker) { Source = deviceMoniker; }

        public string Source { get; set; }
        public VideoCapabilities[] VideoCapabilities { get { return new VideoCapabilities[0]; } }
        public VideoCapabilities[] SnapshotCapabilities { get { return new VideoCapabilities[0]; } }
        public VideoCapabilities VideoResolution { get; set; }
        public VideoCapabilities SnapshotResolution { get; set; }

        public event NewFrameEventHandler NewFrame;
        public event VideoSourceErrorEventHandler VideoSourceError;
        public event PlayingFinishedEventHandler PlayingFinished;

        /// <summary>
        /// This stub starts nothing, so NewFrame is never raised; in AForge, Start begins capture
        /// on a background thread.
        /// </summary>
        public void Start() { }

        public void SignalToStop() { }
        public void WaitForStop() { }
        public void SimulateTrigger() { }

        public bool GetCameraPropertyRange(CameraControlProperty property, out int minValue, out int maxValue, out int stepSize, out int defaultValue, out CameraControlFlags controlFlags)
        {
            minValue = maxValue = stepSize = defaultValue = 0;
            controlFlags = CameraControlFlags.None;
            return false;
        }

        public bool GetCameraProperty(CameraControlProperty property, out int value, out CameraControlFlags controlFlags)
        {
            value = 0;
            controlFlags = CameraControlFlags.None;
            return false;
        }

        public bool SetCameraProperty(CameraControlProperty property, int value, CameraControlFlags controlFlags) { return false; }

        public bool GetVideoPropertyRange(VideoProcAmpProperty property, out int minValue, out int maxValue, out int stepSize, out int defaultValue, out VideoProcAmpFlags controlFlags)
        {
            minValue = maxValue = stepSize = defaultValue = 0;
            controlFlags = VideoProcAmpFlags.None;
            return false;
        }

        public bool GetVideoProperty(VideoProcAmpProperty property, out int value, out VideoProcAmpFlags controlFlags)
        {
            value = 0;
            controlFlags = VideoProcAmpFlags.None;
            return false;
        }

        public bool SetVideoProperty(VideoProcAmpProperty property, int value, VideoProcAmpFlags controlFlags) { return false; }
    }
}

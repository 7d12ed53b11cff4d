/*
 * Lists DirectShow video input devices once, when constructed, and answers queries against that
 * snapshot by moniker string, which serves as the device path. The name lookup, the name and path
 * lists and Count all read the same collection. Create and GetCaptureDevice check a path against
 * it before building a capture device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using melvania.lib.Interfaces;

namespace melvania.sc.video
{
    using melvania.lib;
    using AForge.Video.DirectShow;

    public class VideoDeviceInfo : DMMNFrame, IVideoDeviceInfo
    {
        private FilterInfoCollection videoDevices;

        public VideoDeviceInfo()
        {
            videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
        }

        /// <summary>
        /// Exact string match; returns null when no device has this moniker.
        /// </summary>
        public string GetName(string path)
        {
            foreach (FilterInfo cInfo in videoDevices)
            {
                if (cInfo.MonikerString == path)
                    return cInfo.Name;
            }
            return null;
        }

        /// <summary>
        /// Names and paths come out in the same order, so index i of each list describes one
        /// device.
        /// </summary>
        public List<String> GetNames()
        {
            List<String> names = new List<string>();
            foreach (FilterInfo cInfo in videoDevices)
            {
                names.Add(cInfo.Name);
            }
            return names;
        }

        public List<string> GetPaths()
        {
            List<String> names = new List<string>();
            foreach (FilterInfo cInfo in videoDevices)
            {
                names.Add(cInfo.MonikerString);
            }
            return names;
        }

        public IDMMCamera Create(string path)
        {
            // Unknown paths throw instead of being passed to VideoCaptureDevice.
            if (GetPaths().Contains(path))
            {
                return new WindowsVideoDevice(new VideoCaptureDevice(path));
            }
            else
                throw new Exception("Invalid device path");
        }

        public VideoCaptureDevice GetCaptureDevice(string path)
        {
            if (GetPaths().Contains(path))
                return new VideoCaptureDevice(path);
            else
                throw new Exception("Invalid device path");
        }


        public int Count
        {
            get { return videoDevices.Count; }
        }
    }
}

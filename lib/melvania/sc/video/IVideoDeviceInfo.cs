/*
 * Declares a camera catalogue keyed by device path, giving names, paths, a count, and per-path
 * camera or DirectShow capture objects.
 */
using System.Collections.Generic;
using AForge.Video.DirectShow;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;

namespace melvania.sc.video
{
    public interface IVideoDeviceInfo
    {
        List<string> GetNames();
        List<string> GetPaths();

        IDMMCamera Create(string path);
        string GetName(string path);
        VideoCaptureDevice GetCaptureDevice(string path);
        int Count { get; }
    }
}

/*
 * Mirrors V4L2 structures as sequential structs whose field order and inline fixed arrays set the
 * byte layout shared with native memory, plus VideoCapInfo, a managed holder for a capability
 * query.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using AForge.Video;
using AForge.Video.DirectShow;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;

namespace melvania.sc.video
{
    /// <summary>
    /// Managed copy of a VideoCapability query: text fields in place of its byte arrays, and Cap
    /// for its capabilities bitmask.
    /// </summary>
    public class VideoCapInfo
    {
        public string Driver;
        public string Card;
        public string BusInfo;
        public V4L2_CAP Cap;
    }

    public enum v4l2_frmsizetypes
    {
        V4L2_FRMSIZE_TYPE_DISCRETE = 1,
        V4L2_FRMSIZE_TYPE_CONTINUOUS = 2,
        V4L2_FRMSIZE_TYPE_STEPWISE = 3
    }

    /// <summary>
    /// Totals 104 bytes: 16 + 32 + 32 for the text arrays, 8 for version and capabilities, and 16
    /// reserved.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public unsafe struct VideoCapability
    {
        public fixed byte driver[16];
        public fixed byte card[32];
        public fixed byte bus_info[32];
        public uint version;
        public uint capabilities;
        public fixed uint reserved[4];
    }

    internal struct v4l2_control
    {
        public uint id;
        public int value;
    }

    /// <summary>
    /// Totals 68 bytes: 8 for id and type, 32 for name, 16 for the range and default, 4 for flags,
    /// and 8 reserved.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public unsafe struct v4l2_queryctrl
    {
        public uint id;
        public uint type;
        public fixed byte name[32];
        public int minimum;
        public int maximum;
        public int step;
        public int default_value;
        public uint flags;
        public fixed uint reserved[2];
    }

    /// <summary>
    /// Totals 64 bytes, with description starting at byte offset 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public unsafe struct v4l2_fmtdesc
    {
        public uint index;
        public uint type;
        public uint flags;
        public fixed byte description[32];
        public uint pixelformat;
        public fixed uint reserved[4];
    }

    public struct v4l2_rect
    {
        public int left;
        public int top;
        public int width;
        public int height;
        /// <summary>
        /// A 640 by 480 rectangle at the origin prints as "L: 0, T: 0, W: 640, H: 480".
        /// </summary>
        public override string ToString()
        {
            return string.Format("L: {0}, T: {1}, W: {2}, H: {3}", left, top, width, height);
        }
    }

    public struct v4l2_crop
    {
        public int type;
        public v4l2_rect c;
    }

    public struct v4l2_cropcap
    {
        public int type;
        public v4l2_rect bounds;
        public v4l2_rect defrect;
        public v4l2_fract pixelaspect;
    }
}

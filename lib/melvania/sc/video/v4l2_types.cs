using System;
using System.Runtime.InteropServices;

namespace melvania.sc.video
{
    // based on http://v4l2spec.bytesex.org/spec-single

    public enum V4L2_CAP : uint
    {
        /// <summary>
        /// Bit flags; test each one with a bitwise AND against the capabilities field, since
        /// several are usually set together.
        /// </summary>
        VIDEO_CAPTURE = 0x00000001,
        VIDEO_OUTPUT = 0x00000002,
        VIDEO_OVERLAY = 0x00000004,
        VBI_CAPTURE = 0x00000010,
        VBI_OUTPUT = 0x00000020,
        SLICED_VBI_CAPTURE = 0x00000040,
        SLICED_VBI_OUTPUT = 0x00000080,
        RDS_CAPTURE = 0x00000100,
        VIDEO_OUTPUT_OVERLAY = 0x00000200,
        HW_FREQ_SEEK = 0x00000400,
        RDS_OUTPUT = 0x00000800,
        VIDEO_CAPTURE_MPLANE = 0x00001000,
        VIDEO_OUTPUT_MPLANE = 0x00002000,
        TUNER = 0x00010000,
        AUDIO = 0x00020000,
        RADIO = 0x00040000,
        MODULATOR = 0x00080000,
        READWRITE = 0x01000000,
        ASYNCIO = 0x02000000,
        STREAMING = 0x04000000,

    }

    /// <summary>
    /// Eight 32-bit fields in native order; bytesperline is the row stride and sizeimage the buffer
    /// size in bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct v4l2_pix_format
    {
        public int width;
        public int height;
        public int pixelformat;
        public int field;
        public int bytesperline;
        public int sizeimage;
        public int colorspace;
        public int priv;
    };

    /// <summary>
    /// rest pads the native format union to its full size; making it smaller would let the driver
    /// write past the end of the managed struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct v4l2_format
    {
        public int type;
        public v4l2_pix_format pix;
        public fixed byte rest[168];
    }

    /// <summary>
    /// Stepwise structure. Defines the min, max and step size for width and height.
    /// Used as part of the v4l2_frmsizeenum structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct v4l2_frmsize_stepwise
    {
        /// <summary>
        /// Minimum frame width [pixel].
        /// </summary>
        public UInt32 min_width;

        /// <summary>
        /// Maximum frame width (inclusive) [pixel].
        /// </summary>
        public UInt32 max_width;

        /// <summary>
        /// Frame width step size [pixel].
        /// </summary>
        public UInt32 step_width;

        /// <summary>
        /// Minimum frame height [pixel lines].
        /// </summary>
        public UInt32 min_height;

        /// <summary>
        /// Maximum frame height (inclusive) [pixel lines].
        /// </summary>
        public UInt32 max_height;

        /// <summary>
        /// Frame height step size [pixel lines].
        /// </summary>
        public UInt32 step_height;
    };

    /// <summary>
    /// Used when the size type is DISCRETE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct v4l2_frmsize_discrete
    {
        /// <summary>
        /// Frame width [pixels].
        /// </summary>
        public UInt32 width;

        /// <summary>
        /// Frame height [pixels].
        /// </summary>
        public UInt32 height;
    };

    /// <summary>
    /// A frame interval as a fraction of a second: 1/30 means 30 frames per second.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct v4l2_fract
    {
        public UInt32 numerator;
        public UInt32 denominator;
    }

    /// <summary>
    /// Stepwise structure. Defines the min, max and step size for the discrete
    /// frame intervals (frame rates).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct v4l2_frmival_stepwise
    {
        /// <summary>
        /// Minimum frame interval [s].
        /// </summary>
        public v4l2_fract min;

        /// <summary>
        /// Maximum frame interval [s] (inclusive).
        /// </summary>
        public v4l2_fract max;

        /// <summary>
        /// Frame interval step size [s].
        /// </summary>
        public v4l2_fract step;
    };

    /// <summary>
    /// Set index, pixel_format, width and height before the query; type tells how to read the field
    /// that follows it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public unsafe struct v4l2_frmivalenum
    {
        public uint index;
        public uint pixel_format;
        public uint width;
        public uint height;
        public uint type;
        public v4l2_frmival_stepwise stepwise;
        public fixed uint reserved[2];
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public unsafe struct v4l2_frmsizeenum
    {
        public uint index;
        public uint pixel_format;
        public uint type;
        /// <summary>
        /// When type is DISCRETE, min_width holds the width and max_width holds the height, since
        /// both union members start at the same offset.
        /// </summary>
        public v4l2_frmsize_stepwise stepwise;
        private fixed uint reserved[2];
    }
}

/*
 * Declares structs laid out for native interop and enums that name integer command codes. Fixed
 * inline buffers keep every field inside the struct, so each struct can be copied to or from
 * unmanaged memory as one block. Nothing in this file calls a native library, and ModelName is the
 * only member with logic.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using uEye;
using uEye.Types;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Forms;

namespace melvania.sc.video
{
    #region additions

    /// <summary>
    /// Sequential layout with fixed inline arrays keeps the fields in declared order as one
    /// contiguous block, and the reserved arrays hold the later fields at their offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct UEYE_CAMERA_INFO
    {
        public UInt32 dwCameraID;
        public UInt32 dwDeviceID;
        public UInt32 dwSensorID;
        public UInt32 dwInUse;
        public unsafe fixed byte SerNo[16];
        public unsafe fixed byte Model[16];
        public UInt32 dwStatus;
        public unsafe fixed UInt32 dwReserved[2];
        public unsafe fixed byte FullModelName[32];
        public unsafe fixed UInt32 dwReserved2[5];
        /// <summary>
        /// Copies all 32 bytes of FullModelName, widening each byte to a char, so the result is
        /// always 32 characters long and keeps any zero bytes after the name as '\0' characters.
        /// </summary>
        public string ModelName
        {
            get
            {
                unsafe
                {
                    string s = "";
                    // The inline buffer has to be pinned with fixed before a pointer into it can
                    // be read.
                    fixed (byte* p = FullModelName)
                    {
                        for (int i = 0; i < 32; ++i)
                            s += (char)(p[i]);
                        return s;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A count followed by a raw inline byte buffer; no member here decodes its entries.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public unsafe struct UEYE_CAMERA_LIST
    {
        public uint dwCount;                     // number of available cameras
        public fixed Byte uci[352];
    }


    /// <summary>
    /// Its pointer fields mean instances are built and read in unsafe code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct IMAGE_FILE_PARAMS
    {
        public byte* pwchFileName;                    // Filename (Unicode!)
        public UInt32 nFileType;                      // File type to use
        public UInt32 nQuality;                       // Compression: 0 = High comp., 100 = no comp.
        public byte** ppcImageMem;                    // Image mem ptr's
        public UInt32* pnImageID;                     // Associated Image mem IDs
        public fixed byte reserved[32];        // reserved
    }
       
    /// <summary>
    /// Explicit values are what a call receives when the enum is cast to int, so they must stay as
    /// written.
    /// </summary>
    internal enum IMAGE_FORMAT_CMD : int
    {
        IMGFRMT_CMD_GET_NUM_ENTRIES = 1,
        IMGFRMT_CMD_GET_LIST = 2,
        IMGFRMT_CMD_SET_FORMAT = 3,
        IMGFRMT_CMD_GET_ARBITRARY_AOI_SUPPORTED = 4,
        IMGFRMT_CMD_GET_FORMAT_INFO = 5
    }
    internal enum IMAGE_FILE_CMD : int
    {
        IS_IMAGE_FILE_CMD_LOAD = 1,
        IS_IMAGE_FILE_CMD_SAVE = 2
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct IS_SIZE_2D
    {
        public Int32 s32Width;
        public Int32 s32Height;
    }

    /// <summary>
    /// Has no StructLayout attribute, but C# structs default to sequential layout, so field order
    /// still sets memory order.
    /// </summary>
    public struct SENSORINFO
    {
        public UInt16 SensorID;
        public unsafe fixed byte strSensorName[32];
        public byte nColorMode;
        public UInt32 nMaxWidth;
        public UInt32 nMaxHeight;
        public int bMasterGain;
        public int bRGain;
        public int bGGain;
        public int bBGain;
        public int bGlobShutter;
        public UInt16 wPixelSize;
        public byte nUpperLeftBayerPixel;
        public unsafe fixed byte Reserved[13];
    }

    /// <summary>
    /// Each value is a distinct bit (0x0001, 0x0002, 0x0010, 0x0020, 0x0100, 0x0200), so values can
    /// be combined with |.
    /// </summary>
    enum CAPTUREMODE : int
    {
        CAPTMODE_FREERUN = 0x0001,
        CAPTMODE_SINGLE = 0x0002,
        CAPTMODE_TRIGGER_SOFT_SINGLE = 0x0010,
        CAPTMODE_TRIGGER_SOFT_CONTINUOUS = 0x0020,
        CAPTMODE_TRIGGER_HW_SINGLE = 0x0100,        
        CAPTMODE_TRIGGER_HW_CONTINUOUS = 0x0200
    }

    /// <summary>
    /// Grouped by feature: plain exposure queries 1 to 7, fine increment 8 to 11, set exposure 12,
    /// long exposure 13 to 18 and dual exposure ratio 19 to 22.
    /// </summary>
    enum EXPOSURE_CMD : int
    {
        IS_EXPOSURE_CMD_GET_CAPS = 1,
        IS_EXPOSURE_CMD_GET_EXPOSURE_DEFAULT = 2,
        IS_EXPOSURE_CMD_GET_EXPOSURE_RANGE_MIN = 3,
        IS_EXPOSURE_CMD_GET_EXPOSURE_RANGE_MAX = 4,
        IS_EXPOSURE_CMD_GET_EXPOSURE_RANGE_INC = 5,
        IS_EXPOSURE_CMD_GET_EXPOSURE_RANGE = 6,
        IS_EXPOSURE_CMD_GET_EXPOSURE = 7,

        IS_EXPOSURE_CMD_GET_FINE_INCREMENT_RANGE_MIN = 8,
        IS_EXPOSURE_CMD_GET_FINE_INCREMENT_RANGE_MAX = 9,
        IS_EXPOSURE_CMD_GET_FINE_INCREMENT_RANGE_INC = 10,
        IS_EXPOSURE_CMD_GET_FINE_INCREMENT_RANGE = 11,

        IS_EXPOSURE_CMD_SET_EXPOSURE = 12,

        IS_EXPOSURE_CMD_GET_LONG_EXPOSURE_RANGE_MIN = 13,
        IS_EXPOSURE_CMD_GET_LONG_EXPOSURE_RANGE_MAX = 14,
        IS_EXPOSURE_CMD_GET_LONG_EXPOSURE_RANGE_INC = 15,
        IS_EXPOSURE_CMD_GET_LONG_EXPOSURE_RANGE = 16,
        IS_EXPOSURE_CMD_GET_LONG_EXPOSURE_ENABLE = 17,
        IS_EXPOSURE_CMD_SET_LONG_EXPOSURE_ENABLE = 18,

        IS_EXPOSURE_CMD_GET_DUAL_EXPOSURE_RATIO_DEFAULT = 19,
        IS_EXPOSURE_CMD_GET_DUAL_EXPOSURE_RATIO_RANGE = 20,
        IS_EXPOSURE_CMD_GET_DUAL_EXPOSURE_RATIO = 21,
        IS_EXPOSURE_CMD_SET_DUAL_EXPOSURE_RATIO = 22

    }

    #endregion
}

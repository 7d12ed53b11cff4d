using System;
using System.Runtime.InteropServices;

namespace melvania.lib.Winc
{
  /// <summary>
  /// GDI calls (gdi32) of the DIB graphics buffer and of the XOR rubber-band tools. Handles are
  /// passed as int, as the callers hold them.
  /// </summary>
  public class NativeMethods
  {
    public const int Nullint        = 0;
    public const int SRCCOPY        = 0x00CC0020;
    /// <summary>
    /// The value GetObjectType returns for a device context.
    /// </summary>
    public const int OBJ_DC         = 3;
    public const int BI_RGB         = 0;
    public const int BI_BITFIELDS   = 3;
    public const int DIB_RGB_COLORS = 0;
    public const int PS_SOLID       = 0;

    [StructLayout(LayoutKind.Sequential)]
    public struct BITMAPINFOHEADER
    {
      public int   biSize;
      public int   biWidth;
      public int   biHeight;
      public short biPlanes;
      public short biBitCount;
      public int   biCompression;
      public int   biSizeImage;
      public int   biXPelsPerMeter;
      public int   biYPelsPerMeter;
      public int   biClrUsed;
      public int   biClrImportant;
    }

    /// <summary>
    /// BITMAPINFO with the header fields laid out flat and room for a 256-entry colour table.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BITMAPINFO_FLAT
    {
      /// <summary>
      /// The header fields must keep this order and width. biSize takes the header size (40 bytes),
      /// not the size of this whole struct.
      /// </summary>
      public int   bmiHeader_biSize;
      public int   bmiHeader_biWidth;
      /// <summary>
      /// A positive height makes a bottom-up DIB and a negative one a top-down DIB.
      /// </summary>
      public int   bmiHeader_biHeight;
      public short bmiHeader_biPlanes;
      public short bmiHeader_biBitCount;
      public int   bmiHeader_biCompression;
      public int   bmiHeader_biSizeImage;
      public int   bmiHeader_biXPelsPerMeter;
      public int   bmiHeader_biYPelsPerMeter;
      public int   bmiHeader_biClrUsed;
      public int   bmiHeader_biClrImportant;
      /// <summary>
      /// 256 colour-table entries of 4 bytes each (RGBQUAD). With BI_BITFIELDS the first three
      /// DWORDs hold the red, green and blue masks instead.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
      public byte[] bmiColors;
    }

    /// <summary>
    /// A GDI colour, 0x00BBGGRR.
    /// </summary>
    public struct COLORREF
    {
      public uint ColorDWORD;

      public COLORREF(System.Drawing.Color c)
      {
        // Alpha is dropped and red goes in the low byte, e.g. R=255, G=128, B=0 gives 0x000080FF.
        ColorDWORD = (uint)c.R | ((uint)c.G << 8) | ((uint)c.B << 16);
      }
    }

    /// <summary>
    /// Blue comes first here, the reverse of PALETTEENTRY and COLORREF.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RGBQUAD
    {
      public byte rgbBlue;
      public byte rgbGreen;
      public byte rgbRed;
      public byte rgbReserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PALETTEENTRY
    {
      public byte peRed;
      public byte peGreen;
      public byte peBlue;
      public byte peFlags;
    }

    [DllImport("gdi32.dll")]
    public static extern bool BitBlt(int hdcDest, int nXDest, int nYDest, int nWidth, int nHeight,
                                     int hdcSrc, int nXSrc, int nYSrc, int dwRop);
    [DllImport("gdi32.dll")]
    public static extern int SelectObject(int hdc, int hgdiobj);
    [DllImport("gdi32.dll")]
    public static extern bool DeleteDC(int hdc);
    [DllImport("gdi32.dll")]
    public static extern bool DeleteObject(int hObject);
    [DllImport("gdi32.dll")]
    public static extern int CreateCompatibleDC(int hdc);
    [DllImport("gdi32.dll")]
    public static extern int CreateCompatibleBitmap(int hdc, int nWidth, int nHeight);
    [DllImport("gdi32.dll")]
    public static extern int GetObjectType(int h);
    /// <summary>
    /// Returns 0 on failure. SetLastError lets Marshal.GetLastWin32Error report why.
    /// </summary>
    [DllImport("gdi32.dll", SetLastError = true)]
    public static extern int CreateDIBSection(int hdc, ref BITMAPINFO_FLAT bmi, int iUsage,
                                              ref int ppvBits, int hSection, int dwOffset);
    [DllImport("gdi32.dll")]
    public static extern int GetDIBits(int hdc, int hbm, int uStartScan, int cScanLines,
                                       int lpvBits, ref BITMAPINFO_FLAT bmi, int uUsage);
    /// <summary>
    /// lppe must hold at least nEntries * 4 bytes, one PALETTEENTRY per entry.
    /// </summary>
    [DllImport("gdi32.dll")]
    public static extern int GetSystemPaletteEntries(int hdc, int iStartIndex, int nEntries, byte[] lppe);
    [DllImport("gdi32.dll")]
    public static extern int GetPaletteEntries(int hpal, int iStartIndex, int nEntries, byte[] lppe);
    [DllImport("gdi32.dll")]
    public static extern int CreatePen(int fnPenStyle, int nWidth, int crColor);
    /// <summary>
    /// Takes COLORREF.ColorDWORD without a cast.
    /// </summary>
    [DllImport("gdi32.dll")]
    public static extern int CreatePen(int fnPenStyle, int nWidth, uint crColor);
    [DllImport("gdi32.dll")]
    public static extern int SetROP2(int hdc, int fnDrawMode);
    [DllImport("gdi32.dll")]
    public static extern bool MoveToEx(int hdc, int X, int Y, int lpPoint);
    [DllImport("gdi32.dll")]
    public static extern bool LineTo(int hdc, int nXEnd, int nYEnd);
  }
}

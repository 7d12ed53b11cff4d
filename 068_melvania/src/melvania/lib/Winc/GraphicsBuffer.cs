/*
 * Provides a reusable off-screen drawing buffer. Callers ask RequestBuffer for a Graphics of a
 * given size, draw into it, call PaintBuffer to copy it onto a destination Graphics, and call
 * Dispose to free it. DibGraphicsBuffer builds a device-independent bitmap in the destination's
 * pixel format, selects it into a memory device context and wraps that context in a Graphics. The
 * native objects are rebuilt only when the requested size changes, so repeated paints at one size
 * reuse one set of handles.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace melvania.lib.Winc {
    /// <summary>
    /// A bitmap buffer for screen repainting.
    /// </summary>
    public abstract class GraphicsBuffer
    {
        /// <summary>
        /// Request the right buffer.
        /// </summary>
        /// <param name="dest">Target drawing surface.</param>
        /// <param name="width">Desired buffer width.</param>
        /// <param name="height">Desired buffer height.</param>
        /// <returns>A suitable buffer. The content is garbage.</returns>
        public abstract Graphics RequestBuffer(Graphics dest, int width, int height);

        /// <summary>
        /// Fast paint the current buffer.
        /// </summary>
        /// <param name="dest">Target drawing surface.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the buffer.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the buffer.</param>
        public abstract void PaintBuffer(Graphics dest, int x, int y);

        /// <summary>
        /// Releases the native or managed resources behind the buffer; a later RequestBuffer builds
        /// them again.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Always returns the GDI DIB implementation; BitmapGraphicsBuffer is not chosen here.
        /// </summary>
        public static GraphicsBuffer CreateOptimal()
        {
            return new DibGraphicsBuffer();
        }
    }

    public class DibGraphicsBuffer : GraphicsBuffer
    {
        /// <summary>
        /// GDI handles held as ints: the DIB section, the memory DC it is selected into, and the
        /// bitmap that DC held before, which must be put back before the DC is deleted.
        /// </summary>
        private int dib = 0;
        private int compatDC;
        private int oldBitmap;
        private int bufferWidth, bufferHeight;
        private Graphics buffer;

        public override Graphics RequestBuffer(Graphics dest, int width, int height)
        {
            return CreateBuffer(dest, width, height);
        }
        
        /// <summary>
        /// Blits from the memory DC's origin using the size of the last RequestBuffer, so
        /// RequestBuffer must have run first; SRCCOPY copies source pixels unchanged.
        /// </summary>
        public override void PaintBuffer(Graphics dest, int x, int y)
        {
            int SRCCOPY = 0x00CC0020;
            // GetHdc locks the Graphics, so the finally block releases it even if BitBlt throws.
            int hdc = (int)dest.GetHdc();
            try {
                NativeMethods.BitBlt(hdc, x, y, bufferWidth, bufferHeight, compatDC, 0, 0, SRCCOPY);
            } finally {
                dest.ReleaseHdc((IntPtr)hdc);
            }
        }

        public override void Dispose() {
            CleanNative();
        }

        /// <summary>
        /// Order matters: the Graphics wrapping compatDC goes first, the old bitmap is reselected
        /// so the DIB is no longer held by the DC, then the DC and finally the DIB are deleted.
        /// Each handle is zeroed, so a second call does nothing.
        /// </summary>
        private void CleanNative() {
            if(buffer != null) {
                buffer.Dispose();
                buffer = null;
            }
            if(oldBitmap != 0) {
                NativeMethods.SelectObject(compatDC, oldBitmap);
                oldBitmap = 0;
            }
            if(compatDC != 0) {
                NativeMethods.DeleteDC(compatDC);
                compatDC = 0;
            }
            if(dib != 0) {
                NativeMethods.DeleteObject(dib);
                dib = 0;
            }
        }

        /// <summary>
        /// Same width and height as the live buffer returns it unchanged, contents included; any
        /// other size discards everything and starts over.
        /// </summary>
        private Graphics CreateBuffer(Graphics compat, int width, int height) {
            if(width == bufferWidth && height == bufferHeight && buffer != null) {
                return buffer;
            }

            // clean up existing resources
            CleanNative();

            // create new DIB
            IntPtr hdc = compat.GetHdc();
            // The HDC is released before the DIB is selected and wrapped, so the caller's Graphics
            // is usable again straight away.
            try {
                int NullInt = NativeMethods.Nullint;
                dib = CreateCompatibleDIB(hdc.ToInt32(), NativeMethods.Nullint, width, height, ref NullInt);
                compatDC = NativeMethods.CreateCompatibleDC(hdc.ToInt32());
            } finally {
                compat.ReleaseHdc(hdc);
            }
            // The DC's original bitmap is kept so CleanNative can restore it.
            oldBitmap = NativeMethods.SelectObject(compatDC, dib);
            buffer = Graphics.FromHdc((System.IntPtr)compatDC);
            bufferWidth = width;
            bufferHeight = height;
            return buffer;
        }

        /// <summary>
        /// Returns a DIB section handle in the pixel format of hdc, or Nullint when bFillBitmapInfo
        /// reports failure; ppvBits receives the pointer to the pixel bits.
        /// </summary>
        private int CreateCompatibleDIB(int hdc, int hpal, int ulWidth, int ulHeight, ref int ppvBits) {
            int Null = NativeMethods.Nullint;
            if(hdc == Null) {
                throw new ArgumentNullException("hdc");
            }

            int hbm = NativeMethods.Nullint;
            NativeMethods.BITMAPINFO_FLAT bmi = new NativeMethods.BITMAPINFO_FLAT();

            // Only a plain device context is accepted; memory DCs and other object types throw.
            if(NativeMethods.GetObjectType(hdc) != NativeMethods.OBJ_DC) {
                throw new ArgumentException("hdc", "HDC must be screen DC!");
            }

            if(bFillBitmapInfo(hdc, hpal, ref bmi)) {
                // set desired width and height
                bmi.bmiHeader_biWidth = ulWidth;
                bmi.bmiHeader_biHeight = ulHeight;

                #region // update image size
                // With BI_RGB the size may be left 0 for GDI to compute; bitfield formats get an
                // explicit size, for example 100 x 50 at 16 bits gives 10000 bytes and at 32 bits
                // gives 20000.
                if(bmi.bmiHeader_biCompression == NativeMethods.BI_RGB) {
                    bmi.bmiHeader_biSizeImage = 0;
                } else if(bmi.bmiHeader_biBitCount == 16) {
                    bmi.bmiHeader_biSizeImage = ulWidth * ulHeight * 2;
                } else if(bmi.bmiHeader_biBitCount == 32) {
                    bmi.bmiHeader_biSizeImage = ulWidth * ulHeight * 4;
                } else {
                    bmi.bmiHeader_biSizeImage = 0;
                }
                bmi.bmiHeader_biClrUsed = 0;
                bmi.bmiHeader_biClrImportant = 0;
                #endregion

                // A null result throws a Win32Exception carrying the last Win32 error code.
                hbm = NativeMethods.CreateDIBSection(hdc, ref bmi, 0, ref ppvBits, Null, 0);
                if(hbm == Null) {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            return hbm;
        }

        /// <summary>
        /// Fills pbmi with the device's native bitmap format by querying a 1x1 compatible bitmap,
        /// which is always deleted in the finally block.
        /// </summary>
        private bool bFillBitmapInfo(int hdc, int hpal, ref NativeMethods.BITMAPINFO_FLAT pbmi) {
            int Null = NativeMethods.Nullint;
            int hbmTemp = Null;
            bool bRet = false;

            try {
                hbmTemp = NativeMethods.CreateCompatibleBitmap(hdc, 1, 1);
                if(hbmTemp == Null) {
                    throw new Exception("failed to create bitmap for query");
                }

                pbmi.bmiHeader_biSize = Marshal.SizeOf(typeof(NativeMethods.BITMAPINFOHEADER));
                // 1024 bytes holds 256 four-byte RGBQUAD entries, the largest color table an 8-bit
                // format needs.
                pbmi.bmiColors = new byte[1024];

                // With zero scan lines and no bits buffer, GetDIBits only fills in the header.
                NativeMethods.GetDIBits(hdc, hbmTemp, 0, 0, NativeMethods.Nullint, ref pbmi, 0);

                // Palette formats need a color table; bitfield formats need a second GetDIBits
                // call to fetch the channel masks into bmiColors; other formats need nothing
                // further.
                if(pbmi.bmiHeader_biBitCount <= 8) {
                    bRet = bFillColorTable(hdc, hpal, ref pbmi);
                } else if(pbmi.bmiHeader_biCompression == NativeMethods.BI_BITFIELDS) {
                    NativeMethods.GetDIBits(hdc, hbmTemp, 0, pbmi.bmiHeader_biHeight, NativeMethods.Nullint, ref pbmi, 0);
                    bRet = true;
                } else {
                    bRet = true;
                }
            } finally {
                if(hbmTemp != Null) {
                    NativeMethods.DeleteObject(hbmTemp);
                    hbmTemp = Null;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Copies up to 256 palette colors into pbmi's color table, reading from hpal or, when hpal
        /// is Nullint, from the system palette of hdc.
        /// </summary>
        unsafe private bool bFillColorTable(int hdc, int hpal, ref NativeMethods.BITMAPINFO_FLAT pbmi) {
            bool bRet = false;
            byte[] paletteEntryBytes;
            // Room for the largest palette of 256 entries, whatever the actual bit depth.
            int entryBytes32 = sizeof(NativeMethods.PALETTEENTRY) * 256;
            paletteEntryBytes = new byte[entryBytes32];

            fixed(byte* byteptrColor = & pbmi.bmiColors[0]) {
                NativeMethods.RGBQUAD* rgb = (NativeMethods.RGBQUAD*)byteptrColor;
                fixed(byte* byteptr = & paletteEntryBytes[0]) {
                    NativeMethods.PALETTEENTRY* palentry = (NativeMethods.PALETTEENTRY*)byteptr;

                    // Colors follow from bit depth, for example 4 bits gives 16 and 8 bits gives
                    // 256.
                    int nColors = 1 << pbmi.bmiHeader_biBitCount;
                    if(nColors <= 256) {
                        int nret;
                        if(hpal == NativeMethods.Nullint) {
                            nret = NativeMethods.GetSystemPaletteEntries(hdc, 0, nColors, paletteEntryBytes);
                        } else {
                            nret = NativeMethods.GetPaletteEntries(hpal, 0, nColors, paletteEntryBytes);
                        }

                        // A zero count from the palette call means failure; the table is left
                        // unfilled and false is returned.
                        if(nret != 0) {
                            for(int index = 0; index < nColors; index++) {
                                rgb[index].rgbRed = palentry[index].peRed;
                                rgb[index].rgbGreen = palentry[index].peGreen;
                                rgb[index].rgbBlue = palentry[index].peBlue;
                                rgb[index].rgbReserved = 0;
                            }
                            bRet = true;
                        }
                    }
                }
            }
            return bRet;
        }
    }
}

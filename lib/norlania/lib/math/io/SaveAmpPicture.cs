/*
 * Renders a two-dimensional amplitude grid as a 24-bit grayscale bitmap and writes it out as an
 * image file. ConvertToBMP does the pixel conversion, and SaveToFile chains it with SaveBitmap,
 * which picks the image format from a name. The two RI converters load an RSPadCS from a file,
 * pass its "A" bed array through ConvertToBMP, and hand back scan-rectangle context with the
 * image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using norlania.lib.math.io;
using norlania.lib.math.geom;
using Int_32 = System.Int32;

namespace norlania.lib.math.io {
    public class SaveAmpPicture
    {

        public static void SaveToFile(MemS Amp, double scale, string OutName, string OutFormat)
        {
            Bitmap bmp = ConvertToBMP(Amp, scale);
            SaveBitmap(bmp, OutName, OutFormat);
            bmp.Dispose();
        }

        public static void SaveBitmap(Bitmap bmp, string OutName, string OutFormat)
        {
            // Format names match case-insensitively, and an unknown name falls back to PNG; the
            // bitmap is disposed after saving, so callers can't use it afterwards.
            int k = System.Array.IndexOf(new string[] { "png", "bmp", "gif", "jpg", "jpeg", "tif", "tiff" }, OutFormat.ToLower());
            if (k < 0) k = 0;
            System.Drawing.Imaging.ImageFormat fmt = (new System.Drawing.Imaging.ImageFormat[] { 
                System.Drawing.Imaging.ImageFormat.Png,
                System.Drawing.Imaging.ImageFormat.Bmp,
                System.Drawing.Imaging.ImageFormat.Gif,
                System.Drawing.Imaging.ImageFormat.Jpeg,
                System.Drawing.Imaging.ImageFormat.Jpeg,
                System.Drawing.Imaging.ImageFormat.Tiff,
                System.Drawing.Imaging.ImageFormat.Tiff
            })[k];

            bmp.Save(OutName, fmt);
            bmp.Dispose();
        }


        public static unsafe Bitmap ConvertToBMP(MemS Amp, double AmpScale)
        {
            int nx = Amp.NX, ny = Amp.NY;
            Bitmap bmp = new Bitmap(nx, ny, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            BitmapData bmd = bmp.LockBits(new Rectangle(0, 0, nx, ny), ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            IntPtr pScan0 = bmd.Scan0;
            // Gray level is sqrt (amp * 255 * 255 / (20000 * AmpScale)), rounded, capped at 255,
            // with negative amplitudes giving 0. With AmpScale 1, an amplitude of 20000 gives 255
            // and 5000 gives 128.
            double sf_conv = ((1.0 / AmpScale) * 255 * 255 / 20000.0);
            for (int i_y = 0; i_y < ny; i_y++) {
                // Each row starts at Scan0 plus i_y * Stride, which covers row padding; image row
                // i_y reads Amp row ny - 1 - i_y, so Amp's y = 0 ends up at the bottom of the
                // image.
                byte *pb0 = (byte *)(void*)pScan0 + i_y * bmd.Stride;
                for (int i_x = 0; i_x < nx; i_x++) {
                    int qq = Amp[i_x, ny - 1 - i_y];
                    qq = Math.Min(255,(int)(Math.Sqrt( Math.Max(0,qq) * sf_conv)+0.5)); 
                    byte bb = (byte)qq;
                    *(pb0 + 3 * i_x) = bb;
                    *(pb0 + 3 * i_x + 1) = bb;
                    *(pb0 + 3 * i_x + 2) = bb;
                }
            }
            bmp.UnlockBits(bmd);
            return bmp;
        }


        /// <summary>
        /// Any exception yields null; _context is set before the conversion, so it can be non-null
        /// even when null is returned.
        /// </summary>
        public static Bitmap ConvertRItoBitmap(string _ri, out string _context) {
            _context = null;
            try {
                FileStream _fs = new FileStream (_ri, FileMode.Open, FileAccess.Read);
                BinaryReader _br = new BinaryReader (_fs);
                RSPadCS _rspCS = new RSPadCS ();
                bool bRes = _rspCS.LoadIn (_br);
                _fs.Close ();
                if (! bRes)
                    return null;
                _context = _rspCS.CS.ScanRectData.SaveToString ();
                return ConvertToBMP ((MemS) _rspCS.RSP.GetBedArray ("A"), 0.1);
            }
            catch {}
            return null;
        }

        /// <summary>
        /// Same load, but converted at scale 1.0 and written as JPEG; exceptions are swallowed, and
        /// a load that returns false leaves _context null.
        /// </summary>
        public static void ConvertRItoJpeg (string _ri, string _jpg, out Int_32 [] _context) {
            _context = null;
            try {
                FileStream _fs = new FileStream (_ri, FileMode.Open, FileAccess.Read);
                BinaryReader _br = new BinaryReader (_fs);
                RSPadCS _rspCS = new RSPadCS ();
                bool bRes = _rspCS.LoadIn (_br);
                _fs.Close ();
                if (! bRes)
                    return;
                _context = _rspCS.CS.ScanRectData.ToArray ();
                Bitmap _bt = ConvertToBMP ((MemS) _rspCS.RSP.GetBedArray ("A"), 1.0);
                _bt.Save (_jpg, System.Drawing.Imaging.ImageFormat.Jpeg);
                _bt.Dispose ();
            }
            catch {}
        }

    }
}

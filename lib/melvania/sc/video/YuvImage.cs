using System.Drawing;

namespace melvania.sc.video
{
    public partial class YuvImage
    {
        public static void SaveAsGrayJpeg(string fn, byte[] data, int width, int height, int bpl)
        {
            // Data is read as one byte per pixel at index row * bpl + col, so it must hold at
            // least (height - 1) * bpl + width bytes.
            Bitmap im = new Bitmap(width, height);

            for (int row = 0; row < height; ++row)
            {
                for (int col = 0; col < width; ++col)
                {
                    int v = data[row * bpl + col];
                    im.SetPixel(col, row, Color.FromArgb(v, v, v));
                }
            }

            im.Save(fn, System.Drawing.Imaging.ImageFormat.Jpeg);
        }

        public static void SaveAsJpeg(string fn, byte[] data, int width, int height, int bpl)
        {
            Bitmap im = ToRgbBitmap(data, width, height, bpl);
            im.Save(fn, System.Drawing.Imaging.ImageFormat.Jpeg);
        }

        /// <summary>
        /// YUYV (4:2:2, two pixels in four bytes Y0 U Y1 V) to RGB; bpl is the byte length of a
        /// row.
        /// </summary>
        public static Bitmap ToRgbBitmap(byte[] data, int width, int height, int bpl)
        {
            Bitmap im = new Bitmap(width, height);
            for (int row = 0; row < height; ++row)
            {
                for (int col = 0; col < width; ++col)
                {
                    int p = row * bpl + (col >> 1) * 4;
                    int c = data[p + ((col & 1) << 1)] - 16;
                    int d = data[p + 1] - 128;
                    int e = data[p + 3] - 128;
                    im.SetPixel(col, row, Color.FromArgb(Clip(298 * c + 409 * e), Clip(298 * c - 100 * d - 208 * e), Clip(298 * c + 516 * d)));
                }
            }
            return im;
        }

        /// <summary>
        /// Turns a value scaled by 256 into a rounded byte: 76800 (300 * 256) gives 300, clamped to
        /// 255; -512 gives -2, clamped to 0.
        /// </summary>
        public static byte Clip(int v)
        {
            v = (v + 128) >> 8;
            if (v > 255)
                v = 255;
            else if (v < 0)
                v = 0;

            return (byte)v;
        }
    }
}

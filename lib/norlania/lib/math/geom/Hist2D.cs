/*
 * Counts 2D samples in a fixed grid of bins and saves the grid as a grayscale bitmap, one pixel
 * per bin. Save also folds each column's counts by the period mod and marks in red the phase
 * GetAvg finds. Each column's phase is the starting guess for the next column.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace norlania.lib.math.geom {
    public class Hist2D {
        private int m_NX;
        private int m_NY;
        private double m_x0;
        private double m_y0;
        private double m_dx;
        private double m_dy;
        private int[,] m_hist;

        public Hist2D(double x0, double y0, double dx, double dy, int nx, int ny) {
            m_NX = nx;
            m_NY = ny;
            m_x0 = x0;
            m_y0 = y0;
            m_dx = dx;
            m_dy = dy;
            m_hist = new int[m_NX, m_NY];
        }

        public void AddItem(double x, double y) {
            // The cast truncates toward zero, so values just below x0 or y0 still land in bin 0;
            // other samples outside the grid are dropped.
            int ix = (int)((x - m_x0) / m_dx);
            int iy = (int)((y - m_y0) / m_dy);
            if (ix >= 0 && ix < m_NX && iy >= 0 && iy < m_NY) {
                m_hist[ix, iy]++;
            }
        }

        public void Save(string fn, double mod) {
            var bmp = new Bitmap(m_NX, m_NY, PixelFormat.Format24bppRgb);
            // Converts the period to bins and rounds it to an even number: mod 10 with dy 0.5
            // gives 20. A result of zero turns folding off by using the full height.
            int ntst = (int)Math.Round(mod / m_dy / 2.0) * 2;
            if (ntst == 0) {
                ntst = m_NY;
            }
            int r0 = m_NY / 2;
            int[] stat = new int[ntst];
            // Columns are processed right to left, and r0 starts at mid-height.
            for (int ix = m_NX; --ix >= 0; ) {
                for (int i = 0; i < ntst; i++) {
                    stat[i] = 0;
                }
                for (int iy = 0; iy < m_NY; iy++) {
                    int v = m_hist[ix, iy];
                    var c = Color.White;
                    if (v > 0) {
                        // More hits draw darker: 1 hit gives 176, 144 or more give black, and
                        // empty bins stay white.
                        int _v = Math.Max(0, 192 - (int)(Math.Sqrt(v) * 16));
                        c = Color.FromArgb(_v, _v, _v);
                    }
                    // Flips rows so that bin 0 is drawn at the bottom.
                    bmp.SetPixel(ix, m_NY - 1 - iy, c);
                    stat[iy % ntst] += m_hist[ix, iy];
                }
                r0 = GetAvg(stat, ntst, r0);
                if (r0 >= 0 && r0 < m_NY) {
                    bmp.SetPixel(ix, m_NY - 1 - r0, Color.Red);
                }
            }
            bmp.Save(fn, ImageFormat.Bmp);
            bmp.Dispose();
        }

        /// <summary>
        /// Slides a half-period window around the folded counts to find the heaviest half, or the
        /// complement of the lightest half, and starts at its middle. It then moves the centre four
        /// times by the count-weighted mean of the offsets from MyMath.RFraction. A column with no
        /// counts keeps _r0.
        /// </summary>
        private int GetAvg(int[] _stat, int _ls, int _r0) {
            int ls2 = _ls / 2;
            int tt = 0;
            for (int i = 0; i < ls2; i++) {
                tt += _stat[i];
            }
            int ex = tt, mn = tt, mx = tt;
            int im = 0, ix = 0;
            for (int i = 0; i < ls2; i++) {
                tt += _stat[i + ls2] - _stat[i];
                if (tt > mx) {
                    mx = tt;
                    ix = i + 1;
                }
                if (tt < mn) {
                    mn = tt;
                    im = i + 1;
                }
            }
            ex += tt;
            if (ex == 0) {
                return _r0;
            }
            // The counts outside the lightest window form the opposite half, which starts ls2 bins
            // later.
            mn = ex - mn;
            if (mn > mx) {
                ix = im + ls2;
            }
            int center = (ix + ls2 / 2) % _ls;
            for (int iter = 0; iter < 4; iter++) {
                double sum = 0;
                for (int i = 0; i < _ls; i++) {
                    int j = (int)MyMath.RFraction(i - center, _ls);
                    sum += j * _stat[i];
                }
                center = (center + (int)(sum / ex) + _ls) % _ls;
            }
            return (int)MyMath.RFraction(center, _r0, _ls);
        }
    }
}

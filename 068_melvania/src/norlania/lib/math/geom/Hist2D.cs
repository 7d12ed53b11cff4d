/*
 * Counts 2D samples into an nx-by-ny grid of bins and saves the grid as a grayscale bitmap, darker
 * for fuller bins, with y pointing up. Save works through the columns from right to left. For each
 * column it folds the counts modulo a period of ls bins, and GetAvg, seeded with the previous
 * column's result, finds the phase where they cluster, which is marked in red.
 */
using System;
using System.IO.Compression;
using System.Drawing;

namespace norlania.lib.math.geom {
	public class Hist2D {
		int m_NX;
		int m_NY;
		double m_x0;
		double m_y0;
		double m_dx;
		double m_dy;
		int[,] m_hist;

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
			int ix = (int)((x - m_x0) / m_dx);
			int iy = (int)((y - m_y0) / m_dy);
			// Casting truncates toward zero, so samples up to one bin below x0 or y0 still land in
			// bin 0.
			if (ix < 0 || ix >= m_NX || iy < 0 || iy >= m_NY) return;
			m_hist[ix, iy]++;
		}
		public void Save(string fn, double mod) {
			var bmp = new Bitmap(m_NX, m_NY, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			// The period is rounded to an even bin count so it halves cleanly: mod 10 with dy 0.5
			// gives 20, and a zero result uses the whole column.
			var ls = (int)Math.Round(mod / m_dy / 2)*2;
			if (ls == 0) ls = m_NY;
			var thresh = m_NY/2;
			var stat = new int[ls];
			for (int x = m_NX; --x>=0;) {
				for (int i = 0; i < ls; i++) stat[i] = 0;
				for (int i = 0; i < m_NY; i++) {
					var v = m_hist[x, i];
					var c = Color.White;
					if (v > 0) {
						// Gray falls from 0xC0 by 16 per square root of the count: 1 gives 0xB0,
						// and 144 or more gives black.
						var c1 = Math.Max(0, 0xc0 - (int)(Math.Sqrt(v) * 16));
						c = Color.FromArgb(c1, c1, c1);
					}
					bmp.SetPixel(x, m_NY-1-i, c);
					stat[i % ls]+=v;
				}
				thresh = GetAvg(stat, ls, thresh);
				if (thresh >= 0 && thresh < m_NY) bmp.SetPixel(x, m_NY - 1 - thresh, Color.Red);

			}
			bmp.Save(fn, System.Drawing.Imaging.ImageFormat.Bmp);
			bmp.Dispose();
		}
		private int GetAvg(int[] _stat, int _ls, int _r0) {
			var half = _ls/2;
			var val = 0;
			int i;
			for (i = 0; i < half; i++) val += _stat[i];
			var ss0 = val;
			var ss = val;
			var st = val;
			var mins = 0;
			var maxs = 0;
			// Slides a half-period window to find the densest half, and also checks the complement
			// of the emptiest window; four passes then shift iii by the count-weighted mean of the
			// RFraction offsets.
			for (i = 0; i < half; i++) {
				val += _stat[i + half] - _stat[i];
				if (val > ss) {
					ss = val;
					maxs = i + 1;
				}
				if (val < ss0) {
					ss0 = val;
					mins = i + 1;
				}
			}
			st += val;
			if (st == 0) return _r0;
			ss0 = st-ss0;
			if (ss0 > ss) maxs = mins + half;
			var iii = (maxs + half/2) % _ls;
			for (int k = 0; k < 4; k++) {
				var s1 = 0.0;
				for (int j = 0; j < _ls; j++) {
					var jj = (int)MyMath.RFraction(j-iii, _ls);
					s1 += jj * _stat[j];
				}
				iii = (iii+(int)(s1/st)+_ls) % _ls;
			}
			return (int)MyMath.RFraction(iii, _r0, _ls);
		}
	}
}

/*
 * Turns per-coil amplitude lines into a preview picture. SetScanParams finds the bounds of the
 * scan areas and splits phases into a front half below 180 and a back half above 180, which is
 * folded as 360 minus phase. It then picks a resolution and sizes the picture. StartCoil converts
 * the coil's pan into a pixel column. AddLine fills short gaps, extracts raw front and back lines
 * and draws vertical lines for every column up to the current one. Columns are mirrored as
 * m_wx-1-column, and the back image is shifted right by m_x1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using melvania.lib.HWEnv;
using norlania.lib.math.geom;
using norlania.lib.math;
using melvania.lib.Gen;

namespace melvania.scanProc.ScanRTProcess
{
	// Image processor
	public class SaveScanPics : IProcPicPoints
	{
		IPointPicture m_pic1;

		int m_step;
		int m_hsparse;
		int m_curpx=-1, m_lastpx=-1;
		double m_fcurpx;
		int m_x0, m_y0;
		int m_wx, m_wy;
		int m_x1;
		int m_SY;
		bool m_qf, m_qb;

		const int Gap = 8;
		int maxgap = Gap;

		public SaveScanPics(IPointPicture _pic1) 
		{
			m_pic1 = _pic1;
		}

		public void SetScanParams(double _hdens, double _vdens, double[][] _areas)
		{
			// Find zone area
			double minx=double.MaxValue, maxx=double.MinValue;
			double miny=double.MaxValue, maxy=double.MinValue;
			m_qf = m_qb = false;
			// Rows are [minx, maxx, minphase, maxphase]. A negative start is moved up by 360 and a
			// wrapped range is extended. For example, phases -30..30 become 330..390, which counts
			// only as back and folds to -30..30 before miny is clamped to 45.
			foreach(double[] area in _areas)
			{
				minx = Math.Min(area[0], minx);
				maxx = Math.Max(area[1], maxx);
				double minph = area[2], maxph = area[3];
				if (minph < 0)
				{
					minph += 360;
					maxph += 360;
				}
				if (maxph < minph)
					maxph += 360;
				if (minph < 180) //F
				{
					miny = Math.Min(miny, minph);
					maxy = Math.Max(maxy, maxph);
					m_qf = true;
				}
				if (maxph > 180) // B
				{
					miny = Math.Min(miny, 360 - maxph);
					maxy = Math.Max(maxy, 360 - minph);
					m_qb = true;
				}
			}
			miny = Math.Max(45, miny);
			maxy = Math.Min(180, maxy);
			// Find maximal image size
			{
				int wwx, wwy;
				double reso;
				if (m_pic1.IsResolutionDefined)
					reso = m_pic1.Resolution;
				else
				{
					m_pic1.GetMaxSize(out wwx, out wwy);
					reso = FindResolution(maxx - minx, maxy - miny, 
						m_qf && m_qb, wwx, wwy);
				}
				// Mirror counts per pixel row, using the same constant that GetDesiredDensity
				// inverts.
				m_step = norlania.lib.math.MyMath.IRound(745654.0444444445 / (reso));
				// Coils per pixel column, at least 1.
				m_hsparse = Math.Max(1, (int)(_hdens / reso));

				m_x0 = MyMath.IRound(minx * reso);
				m_wx = MyMath.IRound(maxx * reso) - m_x0;
				// The back image starts after the front width plus Gap, or at 0 when there is no
				// front.
				m_x1 = m_qf ? m_wx + Gap : 0;

				m_y0 = MyMath.IRound(miny * reso);
				m_wy = MyMath.IRound(maxy * reso) - m_y0;
				m_SY = MyMath.IRound(360 * reso);

				{
					int iCX0 = m_qb && m_qf ? 2 * m_wx + Gap : m_wx;
					m_pic1.SetSize(iCX0, m_wy, m_wx, MyMath.IRound(reso*360),
						m_x0, m_y0, m_x1, m_qf, m_qb);

					/* Preallocate pull of lines */
					lrawlinespool = new List<short[]>();
					// Pool of 1.5 times the width in lines; rawlinespoolptr only advances, so each
					// pool line is handed out once.
					for (int ii = 0; ii < m_wx*3/2; ii++)
						lrawlinespool.Add(new short[m_wy]);
					rawlinespoolptr = 0;
				}
			}
		}

		List<short[]> lrawlinespool;
		int rawlinespoolptr;

		private double FindResolution(double sx, double sy, bool qfb, int wx, int wy)
		{
			// With both halves, the width is split in two after Gap; 1000 pixels gives 496 per
			// half.
			if (qfb) 
				wx = (wx - Gap)/2;
			return Math.Min(wx / sx, wy / sy);
		}			

		public void GetDesiredDensity(out int _hsparse, out double _vdens)
		{
			_hsparse = m_hsparse;
			_vdens = 745654.0444444445 / m_step;
		}

		public void StartCoil(int _ncoil, int _pan)
		{
			m_lastpx = m_curpx;
			m_fcurpx = (double)_pan / m_step - m_x0;
			m_curpx = MyMath.Round(m_fcurpx);
			// If there is no previous column, or it is more than maxgap+1 behind, only the current
			// column gets drawn.
			if (m_lastpx < 0 || m_lastpx < m_curpx - maxgap - 1)
			{
				m_lastpx = m_curpx - 1;
			}
			if (m_lastpx >= 0) 
			{
				int idxx = m_wx - 1 - Math.Max(m_lastpx, 0);
				m_pic1.NewCoil(idxx, idxx + m_x1);
			}
		}
		
		public void EndCoil()
		{
		}

		int m_npts_arrive;
		int m_npts_nzero_arr;
		int m_npts_len_fline;
		int m_npts_out_ncoil;

		public void AddLine(int startidx, int[] arr, int npts, int _npass)
		{
			m_npts_arrive += npts;
			// Columns outside the image or not past the last drawn one are ignored. A negative
			// start wraps by a full turn m_SY.
			if (m_curpx < 0 || m_curpx >= m_wx || m_curpx <= m_lastpx)
				return;
			if (startidx < 0)
				startidx += m_SY;
			// Filter ampls
			int lastidx = -1;
			for (int j=0; j < npts; j++) 
			{
				if (arr[j] != 0)
				{
					m_npts_nzero_arr++;
					// Runs of up to maxgap zeros between amplitudes take the following value, so
					// [5,0,0,7] becomes [5,7,7,7].
					if (lastidx >= 0 && lastidx < j && lastidx >= j-maxgap)
						for (; lastidx < j; )
							arr[lastidx++] = arr[j];
					lastidx = j + 1;
				}
			}
			// Prepare lines
			int min1=0, max1=0, min2=0, max2=0, y0=0, YZ = 0;
			short[] arrimn = null, arrimx = null;
			// --- front
			if (m_qf && startidx < m_SY/2)
			{
				y0 = startidx - m_y0;
				min1 = Math.Max(y0, 0);
				max1 = Math.Max(0, Math.Min(y0 + npts, m_wy)); 
				if (max1 > min1 && m_fcurpx >= 0 && m_fcurpx <= m_wx-1) 
				{
					m_npts_len_fline += max1-min1;
					arrimn = ExtractLine(arr, min1-y0, max1-min1, min1, 1);
					m_pic1.AddRawLine(m_wx - 1 - m_fcurpx, arrimn);
				}
			}
			// --- back
			YZ = m_SY - m_y0;
			int y1 = 0;
			if (m_qb && startidx + npts > m_SY/2)
			{
				// Back rows are counted negatively from YZ and written flipped through ddir -1.
				y1 = startidx - YZ;
				min2 = Math.Min(0, Math.Max(y1, -m_wy));
				max2 = Math.Min(y1 + npts, -1);
				if (max2 > min2 && m_fcurpx >= 0 && m_fcurpx <= m_wx-1) 
				{
					m_npts_len_fline += max2-min2;
					arrimx = ExtractLine(arr, min2-y1, max2-min2, -min2-1, -1);
					m_pic1.AddRawLine(m_wx - 1 - m_fcurpx + m_x1, arrimx);
				}
			}
			// draw lines
			for (int idx = Math.Max(0, m_lastpx + 1); idx <= m_curpx; idx++) 
			{
				m_npts_out_ncoil++;
				if (max1 > min1)
					m_pic1.AddVLine(arr, min1-y0, max1-min1, m_wx - 1 - idx, min1, 1, _npass);
				if (max2 > min2)
					m_pic1.AddVLine(arr, min2-y1, max2-min2, m_wx - 1 - idx + m_x1, -min2-1, -1, _npass);
			}
		}

		private short[] ExtractLine(int[] arr, int sidx, int len, int didx, int ddir)
		{
			short[] ret;
			if (rawlinespoolptr < lrawlinespool.Count)
				ret = lrawlinespool[rawlinespoolptr++];
			else
				ret = new short[m_wy];
			for (int j = 0; j < len; j++)
				ret[didx + j * ddir] = (short)(((arr[j+sidx]-1) >> 16)+1);
			return ret;
		}

		public void Close()
		{
			LogWin.Default.Log.WriteLine("SavePics: Arrive={0}, NZArr={1}, LenFLine={2}, OutNCoil={3}",
				m_npts_arrive, m_npts_nzero_arr, m_npts_len_fline, m_npts_out_ncoil);
			m_pic1.Close();
		}

	}

}

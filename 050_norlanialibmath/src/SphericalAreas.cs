/*
 * Keeps a set of angular areas, each row {pan start, pan end, vertical start, vertical end} in
 * degrees, and derives merged pan coverage from them. Init sends the input through SplitVert so no
 * row crosses vertical 0 or ±180. ImproveArray then shifts pan ranges by whole turns to pick the
 * most compact wrap point, and the rows are sorted by pan start and swept into m_PanSegs. The
 * static helpers then work on those two lists for ranges, bordered segments and an area total, and
 * Parse and ToString convert rows to and from a separator-joined string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace norlania.lib.math {
	public class SphericalAreas {
		public List<double[]> m_Areas;		// list of {a0,a1,b0,b1} lines
		public List<double[]> m_PanSegs;		// list of {a0,a1} lines

		public SphericalAreas() {
		}

		public SphericalAreas(double[][] _areas) {
			Init(_areas);
		}

		public void Init(double[][] _areas) {
			// SplitVert builds new row arrays, so the in-place shifts made by ImproveArray never
			// touch the caller's input.
			m_Areas = SplitVert(_areas, false);
			ImproveArray(m_Areas);
			m_Areas.Sort((a, b) => a[0].CompareTo(b[0]));

			m_PanSegs = new List<double[]>();
			double s0 = 0, s1 = 0;
			bool first = false;
			// Rows are sorted by pan start, so one sweep merges them and a segment ends only on a
			// strict gap: [0,30],[20,50],[60,90] give [0,50] and [60,90], while touching
			// [0,30],[30,40] merge.
			foreach (double[] ln in m_Areas) {
				double a = ln[0], b = ln[1];
				if (!first) { s0 = a; s1 = b; first = true; }
				else {
					if (a > s1) { m_PanSegs.Add(new double[] { s0, s1 }); s0 = a; }
					s1 = Math.Max(s1, b);
				}
			}
			if (first) m_PanSegs.Add(new double[] { s0, s1 });
		}

		// Split 4 line into 2 lines if line includes cross vertical
		public static List<double[]> SplitVert(double[][] _areas, bool qpos) {
			List<double[]> list = new List<double[]>();
			foreach (double[] line in _areas) {
				// a0: pan start
				double a0 = line[0];
				double a1 = Math.Max(line[1], MyMath.Fraction(line[1], a0, 360));
				double b0 = line[2], b1 = line[3];

				// make [-180:180]
				double adj = (Math.Round(b0 / 360)) * 360;
				b0 -= adj; b1 -= adj;

				if (b0 < 0 && b1 > 0) {
					// split one at zero
					addArea(list, a0, a1, b0, 0,qpos);
					b0 = 0;
				}

				// Example: 90..270 is cut into 90..180, and the remainder becomes -180..-90.
				if (b1 > 180) {
					// split one at +180
					addArea(list, a0, a1, b0, 180,qpos);
					b0 = -180; b1 -= 360;
				}

				addArea(list, a0, a1, b0, Math.Min(b1, 180),qpos);
			}

			if (list.Count == 0) return list;
			return list;
		}

		private static void addArea(List<double[]> res,double a0,double a1,double a2,double a3,bool qpos) {
			// With qpos a piece whose midpoint lies below zero moves up a full turn, so -45..0
			// becomes 315..360; pieces 0.01 degrees wide or narrower are dropped.
			double dif = qpos && (a2+a3<0) ? 360 : 0;
			if (a3 - a2 > 0.01) res.Add(new double[] { a0, a1, a2+dif, a3+dif });
		}

		/// <summary>
		/// Tries each row's pan start as the wrap origin, working on a copy. Every pan range is
		/// shifted into [start, start+360), overlaps are merged and the covered length is summed.
		/// The smallest total wins; totals within 0.1 count as ties and go to the smaller sum of
		/// gaps measured through MyMath.RFraction. Only the winning origin is applied to the rows
		/// in place, and an empty list changes nothing.
		/// </summary>
		private static void ImproveArray(List<double[]> _Areas) {
			double bestval = double.MaxValue,beststart = 0,bestsum=bestval; 

			foreach (double[] tline in _Areas) {
				double start = tline[0];

				List<double[]> pl = new List<double[]>();
				foreach (double[] line in _Areas) {
						double dif = Math.Floor((line[0] - start) / 360) * 360;
						pl.Add(new double[] { line[0] - dif, line[1] - dif, line[2], line[3] });
				}
				pl.Sort((a, b) => a[0].CompareTo(b[0]));

				{
				double start1 = pl[0][0];
				double end1 = start1;
				double sum = 0,sumnear=0;

				foreach (double[] line in pl) {
						double s = line[0];
						double e = line[1];
						if (s > end1) {
							sum += end1 - start1;
							sumnear += Math.Abs(MyMath.RFraction(s - end1, 360));
							start1 = s; end1 = e;
						} else 
							end1 = Math.Max(e, end1);
				}
				sum += end1 - start1;
				if ((sum < bestval-0.1 || sum < bestval+0.1 && sumnear<bestsum)) { beststart = start; bestval = sum; bestsum = sumnear; }
				}
			}
			double sum2 = beststart + bestval + bestsum;
			// If the origin plus both scores exceeds seven turns, the origin is lowered by whole
			// turns until the sum is at most that bound.
			if (sum2 > 360 * 7) beststart -= Math.Ceiling((sum2 - 360 * 7) / 360) * 360;
			foreach (double[] i in _Areas) {
					double dif = Math.Floor((i[0] - beststart) / 360) * 360;
					i[0] -= dif; i[1] -= dif;
			}
		}

		public SphericalAreas(double _hmin, double _hmax) {
			Init(_hmin, _hmax);
		}

		public void Init(double _hmin, double _hmax) {
			Init(_hmin, _hmax, 0, 179.999, 3);
		}

		public void Init(double _hmin, double _hmax, int _mask) {
			Init(_hmin, _hmax, 0, 179.999, _mask);
		}

		public SphericalAreas(double _hmin, double _hmax, double _vmin, double _vmax, int _mask) {
			Init(_hmin, _hmax, _vmin, _vmax,_mask);
		}

		public void Init(double _hmin, double _hmax, double _vmin, double _vmax,int _mask) {
			const int MASK_ALL = 3;
			// Bit 1 keeps the given vertical range and bit 2 adds its mirror -vmax..-vmin. With
			// both bits set the mirror is the second row; otherwise the single row holds whichever
			// bit is set.
			_mask &= MASK_ALL;
			int cols = _mask == MASK_ALL ? 2 : 1;
			double[][] arr = new double[cols][];
			if ((_mask & SphericalAreas.MIRROR_FRONT) != 0)
				arr[0] = new double[] { _hmin, _hmax, _vmin, _vmax };
			if ((_mask & SphericalAreas.MIRROR_BACK) != 0)
				arr[cols - 1] = new double[] { _hmin, _hmax, -_vmax, -_vmin };

			Init(arr);
		}

		public const int MIRROR_FRONT = 1;
		public const int MIRROR_BACK = 2;

		/// <summary>
		/// Returns bits equal to MIRROR_FRONT and MIRROR_BACK: 1 when some row's vertical bounds
		/// sum to 0..360, and 2 when some sum falls outside that range. An empty list leaves the
		/// outputs at 180 and 0 and returns 0.
		/// </summary>
		public static int GetMirrorRange(List<double[]> mAreas, out double _bottom, out double _top) {
			_bottom = 180;
			_top = 0;
			ulong re = 0;

			foreach (double[] line in mAreas) {
				double _bottom1, _top1;
				_bottom1 = GetBottom(line);
				_top1 = GetTop(line);
				_bottom = Math.Min(_bottom, _bottom1);
				_top = Math.Max(_top, _top1);
				double t = line[2] + line[3];
				re |= (ulong)(t < 0 || t > 360 ? 2 : 1);
			}
			return (int)re;
		}

		/// <summary>
		/// Expects segments sorted by start, as Init produces them, and takes the first start and
		/// the last end.
		/// </summary>
		public static void GetPanRange(List<double[]> mPanSegs,out double _start,out double _end) {
			if (mPanSegs.Count == 0) { _start = _end = 0; return; }
			_start = mPanSegs[0][0];
			_end = mPanSegs.Last()[1];
		}

		/// <summary>
		/// Widens every segment by _hborder, except the start of the first one, and merges
		/// neighbours whose gap is at most _limgap; a positive gap that gets merged sets
		/// _glueWarning. Example: [0,30],[50,80] with border 5 and limit 15 give ms1 35 and a next
		/// start of 45, so the result is one segment [0,85] plus a warning.
		/// </summary>
		public static List<double[]> GetPanSegments(List<double[]> mPanSegs,double _hborder,double _limgap,out bool _glueWarning) {
			List<double[]> res = new List<double[]>();

			bool first = false;
			_glueWarning = false;
			double ms0 = 0, ms1 = 0;
			foreach (double[] x in mPanSegs) {
				if (!first) { ms0 = x[0]; ms1 = x[1] + _hborder; first = true; } else {
					double a = x[0] - _hborder;
					if (a > ms1 + _limgap) { res.Add(new double[] { ms0, ms1 }); ms0 = a; }
					else if (a > ms1) _glueWarning = true;
					ms1 = x[1] + _hborder;
				}
			}
			if (first) res.Add(new double[] { ms0, ms1 });

			return res;
		}

		public static double GetTotalPanAngle(List<double[]> mPanSegs) {
			double tot = 0;
			foreach (double[] ln in mPanSegs) {
				tot += ln[1] - ln[0];
			}
			return tot;
		}

		/// <summary>
		/// Both vertical bounds are reduced by MyMath.RFraction with period 360 and the smaller
		/// magnitude is kept; GetTop keeps the larger.
		/// </summary>
		private static double GetBottom(double[] x) {
			double _bottom1, _bottom2;
			_bottom1 = MyMath.RFraction(x[2], 360);
			_bottom2 = MyMath.RFraction(x[3], 360);
			return Math.Min(Math.Abs(_bottom1), Math.Abs(_bottom2));
		}

		private static double GetTop(double[] x) {
			double _top1, _top2;
			_top1 = MyMath.RFraction(x[2], 360);
			_top2 = MyMath.RFraction(x[3], 360);
			return Math.Max(Math.Abs(_top1), Math.Abs(_top2));
		}

		/// <summary>
		/// Adds a band of height 2·_markerlimit over the whole pan coverage. Each row then adds its
		/// vertical span, widened by _vborder and clipped to _markerlimit..180, times its pan
		/// width. Example: coverage 90 with marker limit 10 gives 1800, and a row 0..90 whose
		/// bottom and top come out as 30 and 60, with border 5, adds (65-25)·90 = 3600.
		/// </summary>
		public static double GetTotalArea(SphericalAreas mAreas, double _vborder, double _markerlimit) {
			// compute total area
			double area = GetTotalPanAngle(mAreas.m_PanSegs) * 2 * _markerlimit;

			foreach (double[] ln in mAreas.m_Areas) {
				double bot = Math.Max(_markerlimit, GetBottom(ln) - _vborder);
				double top = Math.Min(180.0, GetTop(ln) + _vborder);
				area += Math.Max(0, top - bot) * (ln[1] - ln[0]);
			}
			return area;
		}

		// ----------------------------------------------------------------------

		public IEnumerable<double[]> ScanRectangles() {
			// Returns the live list, not a copy; GetRectangles copies only the outer array, so its
			// rows are the same arrays.
			return m_Areas;
		}

		public double[][] GetRectangles() {
			return m_Areas.ToArray();
		}

		public static string ToString(IEnumerable<double[]> _areas, string _form) {
			string re = "";
			// Flattens every row into one ';'-joined run of numbers, which Parse reads back as
			// groups of four.
			foreach (double[] i in _areas) foreach (double d in i) re += ";" + InvDouble.toString(d, _form);
			return re == "" ? re : re.Substring(1);
		}

		public static double[][] Parse(string _str) {
			// Any ':' turns every ':' into ';'; when there is neither ':' nor ';', commas act as
			// separators.
			if (_str.Contains(':')) _str = _str.Replace(':', ';');
			else if (!_str.Contains(';')) _str = _str.Replace(',', ';');
			string[] sa = _str.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			double[] da = Array.ConvertAll(sa, InvDouble.Parse);
			// Example: "0,90" gives the row {0,90,45,315}, whose vertical range SplitVert later
			// cuts into 45..180 and -180..-45.
			if (sa.Length == 2) {
				// defaults for hor:ver areas
				double[] d1 = new double[] { da[0], da[1], 45, 315 };
				return new double[][] { d1 };
			}
			// Numbers after the last full group of four are ignored.
			int n = sa.Length / 4;
			double[][] arr1 = new double[n][];
			for (int i = 0; i < n; i++) arr1[i] = new double[] { da[4 * i], da[4 * i + 1], da[4 * i + 2], da[4 * i + 3] };
			return arr1;
		}
	}
}

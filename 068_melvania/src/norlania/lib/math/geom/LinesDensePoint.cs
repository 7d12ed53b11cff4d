/*
 * Finds a point near which many weighted 3D lines pass. A first pass doubles R until the
 * overlapping near-miss intervals along some line reach a weight of 10, or all pairs overlap, and
 * takes the middle of the best overlap. A second pass re-centres the point on the lines within R
 * and shrinks R toward their spread until the in-range weight stops falling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norlania.lib.math.io;
using norlania.lib.math.geom;
using System.Numerics;

namespace norlania.lib.math.geom {
	public class LinesDensePoint {
		public static VD3 GetLinesIntersection(List<Tuple<VD6, double>> lines, double R) {
			int nl = lines.Count;
			var bestPt = new VD3();
			var kmax = -1.0;
			for (; ; R *= 2) {
				kmax = -1;
				var full = true;
				for (var i = 0; i < nl; i++) {
					var ch1 = new List<Tuple<double, double>>();
					for (var j = 0; j < nl; j++) {
						if (i == j) continue;
						double d0, d1;
						if (!GetIntSegment(lines[i].Item1, lines[j].Item1, R, out d0, out d1)) {
							if (lines[i].Item1.Dir.VecMul(lines[j].Item1.Dir).Length2() > 0) full = false;
							continue;
						}
						// Each interval opens with +w at d0 and closes with -w at d1, so sorting
						// and a running sum give the overlapping weight at each position.
						var w = lines[i].Item2 * lines[j].Item2;
						ch1.Add(new Tuple<double, double>(d0, w));
						ch1.Add(new Tuple<double, double>(d1, -w));
					}
					ch1.Sort((x, y) => x.Item1.CompareTo(y.Item1));
					if (ch1.Take(ch1.Count / 2).Any(e => e.Item2 < 0)) full = false;
					// rexposition
					var ssum = 0.0;
					var dsum = 0.0;
					foreach (var e in ch1) {
						ssum += e.Item2;
						if (e.Item2 > 0) dsum = e.Item1;
						else {
							if (ssum > kmax) {
								bestPt = lines[i].Item1.Apply((dsum + e.Item1) / 2);
								kmax = ssum;
							}
						}
					}
				}
				// The loop also ends once every non-parallel pair overlaps on every line, as kmax cannot grow further.
				if (kmax >= 10 || full) break;
			}
			Console.WriteLine("nl={0}, kmax={1}, R={2}", nl, kmax, R);
			var w1 = double.MaxValue;
			var fl = false;
			for (; ; ) {
				var mtr = new SQMatr(3);
				var st = new double[4];
				var w0 = 0.0;
				var R2 = 0.0;
				for (var i = 0; i < nl; i++) {
					var ln = lines[i].Item1;
					var d = ln.Point - bestPt;
					var t = ln.Dir.CMul(d);
					// nr is the perpendicular from bestPt to the line, which assumes Dir has unit
					// length.
					var nr = d - ln.Dir * t;
					var dst = nr.Length();
					if (dst > R) continue;
					nr /= dst;
					st[0] = nr.X; st[1] = nr.Y; st[2] = nr.Z; st[3] = dst;
					double s = lines[i].Item2;
					mtr.AddLine(st, s);
					R2 += dst * dst * s;
					w0 += s;
				}
				if (w0 == 0) R *= 1.1;
				else {
					mtr.GetBest(st);
					bestPt += new VD3(st[0], st[1], st[2]);
					// Stops once the in-range weight fails to fall below the best so far on two
					// passes in a row.
					if (w0 >= w1) {
						if (fl) break;
						fl = true;
					} else {
						fl = false;
						w1 = w0;
					}
					// Caps R at 1.5 times the weighted RMS distance: R2/w0 of 4 caps R at 3.
					R = Math.Min(R, 1.5 * Math.Sqrt(R2 / w0));
					Console.WriteLine("R={0}, nl={1}, pt={2}", R, w1, bestPt);
				}
			}
			return bestPt;
		}
		//   |[ln1.Dir, ln2.Dir], ln1.Point-ln2.Point|/|[ln1.Dir, ln2.Dir]|
		private static double DistLines(VD6 ln1, VD6 ln2) {
			var p = ln1.Point - ln2.Point;
			var nr = ln1.Dir.VecMul(ln2.Dir);
			return Math.Abs(nr.CMul(p)) / nr.Length();
		}
		/*
		 L1:	P1+t*d1
		 L2:	P2+s*d2
		(P1-P2+sd2-t*d1)^2 = d1^2
		t^2 + t*2(*(P1-P2)*d2)*s - 2t*P1*d1 - s*2*P2*d2 + (P1-P2+sd2)^2 = R^2 ;
		(dt d1^2)^2 = ( 2(s*P2*d1-P1*d1-s*(P1-P2)*d2)) ^2,
		(P1-P2+sd2-t*d1)^2 < R^2
		*/
		private static bool GetIntSegment(VD6 _line, VD6 _other, double _R, out double _d0, out double _d1) {
			// Solves |b + t·a|² < R² for t, where b + t·a is the perpendicular from the point at t
			// on _line to _other; parallel unit directions give a = 0 and no interval.
			var b = _other.Point - _line.Point;
			var s = _other.Dir.CMul(b);
			var c = _line.Dir.CMul(_other.Dir);
			b -= _other.Dir * s;
			var a = _other.Dir * c - _line.Dir;
			double a2 = a.Length2(), ab = a.CMul(b);
			double c2 = b.Length2() - _R * _R;
			var d = ab * ab - a2 * c2;
			if (d <= 0) {
				_d0 = _d1 = 0;
				return false;
			}
			d = Math.Sqrt(d);
			_d0 = (-ab - d) / a2;
			_d1 = (-ab + d) / a2;
			return true;
		}
	}
}

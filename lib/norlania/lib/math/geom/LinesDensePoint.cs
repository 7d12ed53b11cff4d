/*
 * Estimates the point where a set of weighted 3D lines come closest together. A coarse search
 * first scans, on each line, the parameter intervals lying within R of each other line and keeps
 * the midpoint where the swept weight peaks, doubling R until enough weight agrees or all
 * intervals overlap. A weighted least-squares loop then steps that point toward nearby lines,
 * shrinking R to their distance spread, until progress stalls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace norlania.lib.math.geom {
    public class LinesDensePoint {
        /// <summary>
        /// Each tuple pairs a line with its weight; R is only the starting radius, since both
        /// phases change it.
        /// </summary>
        public static VD3 GetLinesIntersection(List<Tuple<VD6, double>> lines, double R) {
            int nl = lines.Count;
            VD3 res = new VD3();
            double kmax = -1;
            while (true) {
                kmax = -1;
                bool full = true;
                for (int i0 = 0; i0 < nl; i0++) {
                    var lsi = new List<Tuple<double, double>>();
                    for (int i1 = 0; i1 < nl; i1++) {
                        if (i1 == i0) {
                            continue;
                        }
                        double _d0, _d1;
                        // No interval means the pair never comes within R; for non-parallel lines
                        // a larger R would reach it, so the pass is not full.
                        if (!GetIntSegment(lines[i0].Item1, lines[i1].Item1, R, out _d0, out _d1)) {
                            if (lines[i0].Item1.Dir.VecMul(lines[i1].Item1.Dir).Length2() > 0) {
                                full = false;
                            }
                            continue;
                        }
                        // Each interval adds a start mark +k and an end mark -k, where k is the
                        // product of the two weights.
                        double k = lines[i0].Item2 * lines[i1].Item2;
                        lsi.Add(new Tuple<double, double>(_d0, k));
                        lsi.Add(new Tuple<double, double>(_d1, -k));
                    }
                    lsi.Sort((x, y) => x.Item1.CompareTo(y.Item1));
                    // If all starts sort before all ends, the intervals share a common stretch; an
                    // end in the first half means some pair does not overlap.
                    if (lsi.Take(lsi.Count / 2).Any(x => x.Item2 < 0)) {
                        full = false;
                    }
                    double k2 = 0;
                    double p1 = 0;
                    // p1 holds the latest start; at each end, the weight still open after
                    // subtracting it is compared with kmax, and the midpoint of p1 and this end on
                    // line i0 becomes the candidate.
                    foreach (Tuple<double, double> lp in lsi) {
                        k2 += lp.Item2;
                        if (lp.Item2 > 0) {
                            p1 = lp.Item1;
                        } else if (k2 > kmax) {
                            res = lines[i0].Item1.Apply((p1 + lp.Item1) / 2);
                            kmax = k2;
                        }
                    }
                }
                // Once all intervals of every non-parallel pair overlap on each line, kmax cannot grow further.
                if (kmax >= 10 || full) {
                    break;
                }
                // Doubling R widens every interval, so more of them overlap on the next pass.
                R *= 2;
            }
            Console.WriteLine("nl={0}, kmax={1}, R={2}", nl, kmax, R);
            double diserr = Double.MaxValue;
            bool repeatrec = false;
            while (true) {
                var matr = new SQMatr(3);
                double[] v = new double[4];
                double tw = 0, en = 0;
                for (int i0 = 0; i0 < nl; i0++) {
                    // dist is the perpendicular from res to line i0, found by removing the
                    // along-line part t of d.
                    var d = lines[i0].Item1.Point - res;
                    var di = lines[i0].Item1.Dir;
                    double t = di.CMul(d);
                    var dist = d - lines[i0].Item1.Dir * t;
                    double dLen = dist.Length();
                    // Lines farther than R are ignored, so R acts as an outlier cutoff.
                    if (dLen > R) {
                        continue;
                    }
                    // Each row pairs the unit direction toward a line with its distance; GetBest
                    // fills the first three entries of v with the step added to res.
                    dist /= dLen;
                    v[0] = dist.X;
                    v[1] = dist.Y;
                    v[2] = dist.Z;
                    v[3] = dLen;
                    double w = lines[i0].Item2;
                    matr.AddLine(v, w);
                    en += dLen * dLen * w;
                    tw += w;
                }
                // No line lies within R, so R grows by 10% and the system is rebuilt.
                if (tw == 0) {
                    R *= 1.1;
                    continue;
                }

                if (!matr.GetBest(v)) {
                    break;
                }
                res += new VD3(v[0], v[1], v[2]);

                // diserr keeps the lowest tw so far; two passes in a row without a lower tw end
                // the loop.
                if (tw >= diserr) {
                    if (repeatrec) {
                        break;
                    }
                    repeatrec = true;
                } else {
                    repeatrec = false;
                    diserr = tw;
                }
                // R becomes at most 1.5 times the weighted RMS distance: en=8, tw=2 gives RMS 2
                // and R at most 3.
                R = Math.Min(R, 1.5 * Math.Sqrt(en / tw));
                Console.WriteLine("R={0}, nl={1}, pt={2}", R, diserr, res);
            }
            return res;
        }

        /// <summary>
        /// Projects the offset between the two lines' points onto their common normal.
        /// </summary>
        private static double DistLines(VD6 ln1, VD6 ln2) {
            var d = ln1.Point - ln2.Point;
            var n = ln1.Dir.VecMul(ln2.Dir);
            return Math.Abs(n.CMul(d)) / n.Length();
        }
        
        /// <summary>
        /// With unit directions, dist + s*d2 is the offset from _line at parameter s to its nearest
        /// point on _other, so |dist + s*d2| = _R gives a s^2 + 2b s + c = 0. Example: _line the x
        /// axis, _other along y through (0,0,1), _R=2: a=1, b=0, c=-3, roots ±√3.
        /// </summary>
        private static bool GetIntSegment(VD6 _line, VD6 _other, double _R, out double _d0, out double _d1) {
            var dist = _other.Point - _line.Point;
            double l0 = _other.Dir.CMul(dist);
            double cosa = _line.Dir.CMul(_other.Dir);
            dist -= _other.Dir * l0;
            var d2 = _other.Dir * cosa - _line.Dir;
            double a = d2.Length2();
            double b = d2.CMul(dist);
            double c = dist.Length2() - _R * _R;
            double d = b * b - a * c;
            // Parallel lines give a=b=0, so they land here along with pairs that never come within
            // _R.
            if (d <= 0) {
                _d0 = _d1 = 0;
                return false;
            }
            d = Math.Sqrt(d);
            _d0 = (-b - d) / a;
            _d1 = (-b + d) / a;
            return true;
        }
    }
}

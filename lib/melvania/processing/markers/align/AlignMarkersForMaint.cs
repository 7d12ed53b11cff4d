/*
 * Estimates a common range shift and a rigid transform that aligns markers detected in a scan with
 * known base marker positions. For each detected marker an average distance is read from the bed
 * arrays; then AlignSorted is used when _bref gives the detected markers' names in row order, and
 * AlignUnsorted otherwise, trying each candidate name set in _msets. When _WL is non-zero,
 * distances are taken modulo _WL, pairs of markers yield shift candidates through FindDShift and
 * FindDShift1, and GetDShift takes the tightest cluster of candidates as the shift. The shifted
 * distances become 3D points through the ray deflector and are matched to base points to get the
 * transform and its error; the rounded shift is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norlania.lib.math.geom;
using melvania.lib.Interfaces;
using norlania.lib.math;
using melvania.lib.Gen;

namespace melvania.processing.markers.align
{
    public class AlignMarkersForMaint
    {
        public static int AlignToMarkers(RSPadCS _rsp, int[,] _mrks, string[] _bref, int _WL,IRayDeflector _defl,
               MarkerAA []_mbase,string[][]_msets,out Matr _mtrans, out double _cerr)
        {
            // Each row of _mrks is one detected marker with two scan coordinates in columns 0 and
            // 1; row i keeps index i in every later array.
            int nm = _mrks.GetLength(0);
            LogWin.Default.Log.WriteLine("AlignToMarkers nmr={0}", nm);
            MemS bdA = (MemS)_rsp.RSP.GetBedArray("A");
            MemI bdD = (MemI)_rsp.RSP.GetBedArray("D");
            int[] mdist = new int[nm];
            for (int i = 0; i < nm; i++)
            {
                int m = _mrks[i, 0];
                int s = _mrks[i, 1];
                int p, f;
                _rsp.CS.GetXYUnit(m, s, out p, out f);
                // AveDist reads bed arrays A and D around the marker's unit position (p, f) to
                // give its distance mdist[i].
                mdist[i] = AlignRectMarkers.AveDist(bdA, bdD, p, f, _WL);
                LogWin.Default.Log.WriteLine("Marker u={0}, v={1}: dist={2}", m, s, mdist[i]);
            }
            LogWin.Default.Log.Flush();
            if (_bref == null)    // do not know which marker is which
            {
                return AlignUnsorted(_defl, _mrks, mdist, _WL, _mbase,_msets,out _mtrans, out _cerr);
            }
            else
            {
                return AlignSorted(_defl, _mrks, mdist, _bref, _WL, _mbase, out _mtrans, out _cerr);
            }
        }
        private static int AlignSorted(IRayDeflector _defl, int[,] _mrks, int[] _dist, string[] _bref, 
               int _WL, MarkerAA[] _base, out Matr _mtrans, out double _cerr)
        {
            int nm = _mrks.GetLength(0);
            LogWin.Default.Log.WriteLine("AlignSorted, N _base={0}, N _bref={1}, found nm={2}",_base.Length,_bref.Length, nm);
            for (int i = 0; i < _bref.Length; i++)
            {
                LogWin.Default.Log.WriteLine("Marker Name={0}",_bref[i]);
            }
            LogWin.Default.Log.Flush();
            Dictionary<string, MarkerAA> hbase = new Dictionary<string, MarkerAA>();
            foreach (MarkerAA b in _base) hbase.Add(b.Name, b); // possible bug - multiple markers with the same name

            double best = 0;
            if (_WL != 0)  // first select wl by distances
            {
                // Each pair (j < i) adds at most two candidates, so nm*(nm-1) slots, twice the
                // number of pairs, always suffice.
                int nd = (nm * (nm - 1));
                double[] rd = new double[nd];
                int ir = 0;
                for (int i = 1; i < nm; i++)
                {
                    MarkerAA base2 = hbase[_bref[i]];
                    for (int j = 0; j < i; j++)
                    {
                        MarkerAA base1 = hbase[_bref[j]];
                        if (base2.Name == base1.Name) continue;
                        double dist_base = base2.Point3D.Dist(base1.Point3D); // distance between two marker
                        FindDShift(_mrks[i, 0], _mrks[i, 1], _dist[i], _mrks[j, 0], _mrks[j, 1], _dist[j], dist_base, _defl, _WL, rd, ref ir);
                    }
                }
                double width;
                // best is the average of the nm most tightly packed candidates; width is the
                // spread GetDShift reports for them.
                GetDShift(rd, ir, nm, out best, out width);
                LogWin.Default.LogMaint.WriteLine("AlignSorted: ddptr={0}, width={1:F0}", ir, width);
            }
            List<VD3> base3 = new List<VD3>();  // all base markers
            List<VD3> reflex3 = new List<VD3>(); // corresponding observed points
            for (int i = 0; i < nm; i++)
            {
                // The distance is shifted and wrapped back into (0, _WL]: with _WL=1000 and
                // best=300, 800 becomes 1100 and then 100; with best=-300, 200 becomes -100 and
                // then 900. With _WL=0, best stays 0 and the distance is used unchanged.
                double disti = best + _dist[i];
                if (_WL != 0 && disti > _WL) disti -= _WL;
                else if (_WL != 0 && disti <= 0) disti += _WL;
                // Column 1 is passed before column 0, the same order GetDDist uses.
                reflex3.Add(_defl.GetPointByFS(_mrks[i, 1], _mrks[i, 0], disti));
                base3.Add(hbase[_bref[i]].Point3D);
            }
            // base3[i] and reflex3[i] are paired by index, since _bref[i] names detected marker i.
            _mtrans = MarkersAlign.DoAlign(base3.ToArray(), reflex3.ToArray(), true, out _cerr);
            return MyMath.IRound(best);
        }
        private static int AlignUnsorted(IRayDeflector _defl, int[,] _mrks, int[] _dist, int _WL,MarkerAA [] _mbase,string [][]_msets,out Matr _mtrans, out double _cerr)
        {
            int nm = _mrks.GetLength(0);
            Dictionary<string, MarkerAA> hbase = new Dictionary<string, MarkerAA>();
            foreach (MarkerAA b in _mbase) hbase.Add(b.Name, b); // possible bug - multiple markers with the same name

            // ndmax is the number of marker pairs; each base pair is compared with each detected
            // pair and may add up to two values, hence 2*ndmax*ndmax slots, e.g. 6 pairs and 72
            // slots for nm=4.
            int ndmax = nm * (nm - 1) / 2;
            double[] diffs = new double[2 * ndmax * ndmax];
            int ix = 0;
            string[] good = null;
            double best = Double.MaxValue;
            double best_d=0;
            // ix is reset for each candidate set, so only that set's values are sorted.
            foreach (string[] ss in _msets)
            {
                // Sets naming a different number of markers than were detected are skipped.
                if (ss.Length != nm) continue;
                ix = 0;
                for(int i=1;i<nm;i++)
                {
                    MarkerAA base2 = hbase[ss[i]];
                    for (int j = 0; j < i; j++)
                    {
                        MarkerAA base1 = hbase[ss[j]];
                        if (base2.Name == base1.Name) continue;
                        double dist_base = base2.Point3D.Dist(base1.Point3D); // distance between two marker
                        for (int i1 = 1; i1 < nm; i1++)
                        {
                            for (int j1 = 0; j1 < i1; j1++)
                            {
                                if (_WL == 0)
                                {
                                    // Without a wrap length the candidate is the observed pair
                                    // distance minus the base pair distance, one value per
                                    // comparison.
                                    diffs[ix++] = GetDDist(_mrks[i1, 0], _mrks[i1, 1], _dist[i1], _mrks[j1, 0], _mrks[j1, 1], _dist[j1], _defl) - dist_base;
                                }
                                else
                                {
                                    FindDShift(_mrks[i1, 0], _mrks[i1, 1], _dist[i1], _mrks[j1, 0], _mrks[j1, 1], _dist[j1], dist_base, _defl, _WL, diffs, ref ix);
                                }
                            }
                        }
                    }
                }
                double d,w;
                // The cluster size is half the number of pairs, e.g. 3 for nm=4 with 6 pairs.
                GetDShift(diffs, ix, ndmax / 2, out d, out w);
                // The set whose tightest half of values has the smallest spread wins; if no set
                // has nm names, good stays null and no transform is found.
                if (w < best)
                {
                    best = w;
                    best_d = d;
                    good = ss;
                }
            }
            if (good == null) { _mtrans = null; _cerr = 0; return 0; }
            // Without a wrap length no shift is applied, whatever d the winning set produced.
            if (_WL == 0) best_d = 0;
            MarkerAA[] fmarkers = new MarkerAA[nm]; // find points in scanning coordinates
            for (int i = 0; i < nm; i++)
            {
                double disti = best_d + _dist[i];
                if (_WL != 0 && disti > _WL) disti -= _WL;
                else if (_WL != 0 && disti <= 0) disti += _WL;
                VD3 pt = _defl.GetPointByFS(_mrks[i, 1], _mrks[i, 0], disti);
                // Detected points get placeholder names $0, $1 and so on; bmarkers takes the
                // winning set's base markers in that set's name order.
                fmarkers[i] = new MarkerAA("$" + i, pt.X, pt.Y, pt.Z, MarkerType.Rectangular);
            }
            MarkerAA[] bmarkers = new MarkerAA[nm];
            for (int i = 0; i < nm; i++) bmarkers[i] = hbase[good[i]];
            Constell3DReport report;
            double maxdist = 100000;
            MarkerAA[,] dummy1;
            _mtrans  = Constellations3D.FindBestTrans(bmarkers, fmarkers, maxdist,0,true, true,out report,out dummy1, false, false);
            _cerr = report.SDErr3D;
            return MyMath.IRound(best_d);
        }
        /// <summary>
        /// Finds the _K sorted values packed most tightly and averages them. The first _len entries
        /// of _arr are sorted in place, so the caller's buffer is reordered, and the first window
        /// with the smallest span wins ties. _width is what GetAverageAndSigma returns through its
        /// out parameter for that window.
        /// </summary>
        internal static void GetDShift(double[] _arr, int _len,int _K,out double _val,out double _width)
        {
            // finding minimum width interval containing _K measurements ( 1/2 of all)
            Array.Sort(_arr, 0, _len);
            double best = Double.MaxValue;
            int ib = -1;
            _K--;
            // Example: sorted 1,2,3,10,11 with _K=3 (2 after the decrement) gives spans 3-1=2,
            // 10-2=8 and 11-3=8, so ib=2, the window is 1,2,3 and _val is 2.
            for (int i = _K; i < _len; i++)
            {
                double di = _arr[i] - _arr[i - _K];
                if (di < best)
                {
                    best = di;
                    ib = i;
                }
            }
            _val = MyMath.GetAverageAndSigma(_arr, ib - _K, _K + 1, out _width);
        }
        // Find equal distances for two cobstructed points
        private static void FindDShift(int _p1, int _m1, int _d1,int _p2,int _m2,int _d2,double _dist,IRayDeflector _defl,int _WL, double[] _resbuf, ref int _resptr)
        {
            // A negative difference is made non-negative by adding _WL once: with _WL=1000,
            // _d1=100 and _d2=900, -800 becomes 200.
            double deltad = _d1 - _d2;
            if (deltad < 0) deltad += _WL;
            // First case: both points lie in the same wrap, with point 1 deltad beyond point 2.
            // valt is the common extra range that puts them _dist apart, kept only while point 1
            // stays below _WL.
            double valt = FindDShift1(_p1, _m1, deltad, _p2, _m2, 0,_dist,_defl);
            if (valt > 0 && valt < _WL - deltad)
            {
                double err1 = valt - _d2;
                // The shift relative to the measured _d2 is reduced modulo _WL to near zero: with
                // _WL=1000, both 1300 and -700 become 300.
                _resbuf[_resptr++] = err1 - _WL*Math.Round(err1/_WL);
            }
            // Second case: point 2 has wrapped and sits _WL - deltad beyond point 1; it is
            // accepted only if valt < deltad, and the shift is measured against _d1.
            valt = FindDShift1(_p1, _m1, 0, _p2, _m2, _WL - deltad, _dist,_defl);
            if (valt > 0 && valt<deltad)
            {
                double err1 = valt - _d1;
                _resbuf[_resptr++] = err1 - _WL * Math.Round(err1 / _WL);
            }
        }
        // all distances are different
        private static double FindDShift1(int _p1, int _m1, double _d1, int _p2, int _m2, double _d2, double _dist,IRayDeflector _defl)
        {   // distance between printed points
            int nabs = 1000000;
            // Returns 0 when both coordinate differences are below 1000000 (rays too close in
            // angle); a result of 0 is rejected by the caller's > 0 test.
            if (MyMath.IAbs(_p1 - _p2) < nabs && MyMath.IAbs(_m1 - _m2) < nabs) return 0;
            double d0 = Math.Abs(_d1 - _d2);  // time difference for the unshifted prisms
            double d0f = 0;
            // A range difference already larger than _dist is treated as unsolvable.
            if (d0 > _dist) return 0;  // cannot constract
            double d1f = 0;
            double dd = GetDDist(_p1, _m1, _d1, _p2, _m2, _d2,_defl);
            // find estimate for d1f: find 2 points to make interpolation
            do
            {
                d0 = dd;
                d0f = d1f;
                d1f += _dist / 4;
                dd = GetDDist(_p1, _m1, _d1 + d1f, _p2, _m2, _d2 + d1f, _defl);
            } while (dd < _dist);
            // interpolation loop
            double fact = (d1f - d0f) / (dd - d0);  // the initial guess
            do
            {
                double d1prog = d1f + (_dist - dd) * fact;
                d0 = dd;
                d0f = d1f;
                d1f = d1prog;
                dd = GetDDist(_p1, _m1, _d1 + d1f, _p2, _m2, _d2 + d1f, _defl);
            } while (Math.Abs(d1f - d0f) > 10);  // 10 nsec
            return d1f;
        }
        private static double GetDDist(int _p1,int _m1,double _d1, int _p2, int _m2, double _d2, IRayDeflector _defl)
        {
            // Scan coordinates are passed as (_m, _p), matching the column 1, column 0 order used
            // by the align methods.
            VD3 p1 = _defl.GetPointByFS(MyMath.IRound(_m1), MyMath.IRound(_p1), _d1);
            VD3 p2 = _defl.GetPointByFS(MyMath.IRound(_m2), MyMath.IRound(_p2), _d2);
            return p1.Dist(p2);
        }
    }
}

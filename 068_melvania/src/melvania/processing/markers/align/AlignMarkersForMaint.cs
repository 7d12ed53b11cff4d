/*
 * Fits a transform between markers found in a scan and known marker positions. When _WL is
 * nonzero, each found marker's measured value is treated as cyclic with period _WL and a common
 * shift is estimated. AlignToMarkers reads a value per found marker from the bed arrays. It then
 * either follows a given name order (AlignSorted) or tries each candidate name set
 * (AlignUnsorted). Both compare measured pairwise 3D distances with the known ones through
 * FindDShift or GetDDist, and GetDShift picks the tightest cluster of the resulting values. Each
 * value is then unwrapped by that shift and mapped to 3D with GetPointByFS before the transform is
 * fitted. The rounded shift is returned.
 */
using System;
using System.Collections.Generic;
using melvania.lib.Interfaces;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Gen;

namespace melvania.processing.markers.align
{
    public class AlignMarkersForMaint
    {
        /// <summary>
        /// Each row of _mrks holds a found marker's (u, v). _bref, when given, names the known
        /// marker for each row. When it is null, the candidate name sets in _msets are searched
        /// instead.
        /// </summary>
        public static int AlignToMarkers(RSPadCS _rsp, int[,] _mrks, string[] _bref, int _WL,
                IRayDeflector _defl, MarkerAA[] _mbase, string[][] _msets, out Matr _mtrans, out double _cerr)
        {
            int nm = _mrks.GetLength(0);
            LogWin.Default.Log.WriteLine("AlignToMarkers nmr={0}", nm);
            MemS sptr = (MemS)_rsp.RSP.GetBedArray("A");
            MemI dptr = (MemI)_rsp.RSP.GetBedArray("D");
            int[] _dist = new int[nm];
            for (int i = 0; i < nm; i++)
            {
                int u = _mrks[i, 0];
                int v = _mrks[i, 1];
                int p, m;
                // Converts (u, v) to the p and m units used by the bed arrays. AveDist then
                // averages over window _WL at that spot.
                _rsp.CS.GetXYUnit(u, v, out p, out m);
                _dist[i] = AlignRectMarkers.AveDist(sptr, dptr, p, m, _WL);
                LogWin.Default.Log.WriteLine("Marker u={0}, v={1}: dist={2}", u, v, _dist[i]);
            }
            LogWin.Default.Log.Flush();
            if (_bref == null)
                return AlignUnsorted(_defl, _mrks, _dist, _WL, _mbase, _msets, out _mtrans, out _cerr);
            else
                return AlignSorted(_defl, _mrks, _dist, _bref, _WL, _mbase, out _mtrans, out _cerr);
        }

        /// <summary>
        /// _bref[i] must name a marker in _base for every found marker i, or the dictionary lookup
        /// throws KeyNotFoundException. Duplicate names in _base make Add throw ArgumentException.
        /// </summary>
        static int AlignSorted(IRayDeflector _defl, int[,] _mrks, int[] _dist, string[] _bref,
            int _WL, MarkerAA[] _base, out Matr _mtrans, out double _cerr)
        {
            int nm = _mrks.GetLength(0);
            LogWin.Default.Log.WriteLine("AlignSorted, N _base={0}, N _bref={1}, found nm={2}", _base.Length, _bref.Length, nm);
            for (int i = 0; i < _bref.Length; i++)
                LogWin.Default.Log.WriteLine("Marker Name={0}", _bref[i]);
            LogWin.Default.Log.Flush();
            Dictionary<string, MarkerAA> _hash = new Dictionary<string, MarkerAA>();
            foreach (MarkerAA m in _base)
                _hash.Add(m.Name, m);
            double upsh = 0;
            if (_WL != 0)
            {
                // FindDShift writes at most two candidates per unordered pair, so nm*(nm-1) slots
                // are enough. For example, nm = 4 gives 6 pairs and 12 slots.
                int lenarr = nm * (nm - 1);
                double[] _arr = new double[lenarr];
                int ptr = 0;
                for (int i = 1; i < nm; i++)
                {
                    MarkerAA A1 = _hash[_bref[i]];
                    for (int j = 0; j < i; j++)
                    {
                        MarkerAA A2 = _hash[_bref[j]];
                        if (A1.Name == A2.Name)
                            continue;
                        VD3 pt1 = A1.Point3D;
                        double dist = pt1.Dist(A2.Point3D);
                        FindDShift(_mrks[i, 0], _mrks[i, 1], _dist[i], _mrks[j, 0], _mrks[j, 1], _dist[j], dist, _defl, _WL, _arr, ref ptr);
                    }
                }
                double width;
                // Chooses the nm closest candidate shifts. Their mean becomes upsh and their
                // spread becomes width.
                GetDShift(_arr, ptr, nm, out upsh, out width);
                LogWin.Default.LogMaint.WriteLine("AlignSorted: ddptr={0}, width={1:F0}", ptr, width);
            }
            List<VD3> mrk_list = new List<VD3>();
            List<VD3> rays_list = new List<VD3>();
            for (int i = 0; i < nm; i++)
            {
                // Applies the shift and wraps the result once into (0, _WL]. With _WL = 360 and
                // upsh = 50, a value of 340 gives 390, which wraps to 30. With upsh = -50, a value
                // of 20 gives -30, which wraps to 330.
                double aps = upsh + _dist[i];
                if (_WL != 0 && aps > _WL)
                    aps -= _WL;
                else if (_WL != 0 && aps <= 0)
                    aps += _WL;
                // Column 1 (v) is passed before column 0 (u), the same argument order GetDDist
                // uses.
                mrk_list.Add(_defl.GetPointByFS(_mrks[i, 1], _mrks[i, 0], aps));
                rays_list.Add(_hash[_bref[i]].Point3D);
            }
            // Both lists are filled in the same index order, so found marker i is paired with
            // known marker _bref[i].
            _mtrans = MarkersAlign.DoAlign(rays_list.ToArray(), mrk_list.ToArray(), true, out _cerr);
            return MyMath.IRound(upsh);
        }

        /// <summary>
        /// Each entry of _msets is a candidate list of known names, one per found marker in order.
        /// Sets whose length differs from nm are skipped. The set whose candidate values cluster
        /// most tightly is kept. When no set fits, _mtrans is null, _cerr is 0 and 0 is returned.
        /// </summary>
        static int AlignUnsorted(IRayDeflector _defl, int[,] _mrks, int[] _dist, int _WL, 
                                MarkerAA[] _mbase, string[][] _msets,
                                out Matr _mtrans, out double _cerr)
        {
            int nm = _mrks.GetLength(0);
            Dictionary<string, MarkerAA> _hash = new Dictionary<string, MarkerAA>();
            foreach (MarkerAA m in _mbase)
                _hash.Add(m.Name, m);
            int narr = nm * (nm - 1) / 2;
            // Every known pair is compared with every measured pair, with up to two candidates
            // each. For example, nm = 4 gives narr = 6 and 6*6*2 = 72 slots.
            double[] _arr = new double[narr * narr * 2];
            int ptr = 0;
            // find best set
            string[] bseti = null;
            double wmin = double.MaxValue;
            double upsh = 0.0;
            foreach (string[] _set in _msets)
            {
                if (_set.Length != nm)
                    continue;
                // ptr is reset so each set's candidates overwrite those of the previous set.
                ptr = 0;
                for (int i = 1; i < nm; i++)
                {
                    MarkerAA A1 = _hash[_set[i]];
                    for (int j = 0; j < i; j++)
                    {
                        MarkerAA A2 = _hash[_set[j]];
                        if (A1.Name == A2.Name)
                            continue;
                        VD3 pt1 = A1.Point3D;
                        double dist = pt1.Dist(A2.Point3D);
                        for (int l = 1; l < nm; l++)
                        {
                            for (int m = 0; m < l; m++)
                            {
                                if (_WL == 0)
                                    _arr[ptr++] = GetDDist(_mrks[l, 0], _mrks[l, 1], _dist[l], _mrks[m, 0], _mrks[m, 1], _dist[m], _defl) - dist;
                                else
                                    FindDShift(_mrks[l, 0], _mrks[l, 1], _dist[l], _mrks[m, 0], _mrks[m, 1], _dist[m], dist, _defl, _WL, _arr, ref ptr);
                            }
                        }
                    }
                }
                double width;
                double upshift;
                // The window size is narr/2; for nm = 4 that is 3. A narrower spread means the set
                // agrees better with the measured geometry.
                GetDShift(_arr, ptr, narr / 2, out upshift, out width);
                if (width < wmin)
                {
                    wmin = width;
                    upsh = upshift;
                    bseti = _set;
                }
            }
            // No set has one name per found marker: no transform.
            if (bseti == null)
            {
                _mtrans = null;
                _cerr = 0;
                return 0;
            }
            // When _WL is 0, upshift is an average distance difference, not a shift, so it is
            // discarded before the values are unwrapped.
            if (_WL == 0)
                upsh = 0;
            MarkerAA[] vpts = new MarkerAA[nm];
            for (int i = 0; i < nm; i++)
            {
                double aps = upsh + _dist[i];
                if (_WL != 0 && aps > _WL)
                    aps -= _WL;
                else if (_WL != 0 && aps <= 0)
                    aps += _WL;
                VD3 mrk = _defl.GetPointByFS(_mrks[i, 1], _mrks[i, 0], aps);
                // The "$" + i names only tag the points by index. Matching relies on vpts[i] and
                // mview[i] sharing index i.
                vpts[i] = new MarkerAA("$" + i, mrk.X, mrk.Y, mrk.Z, MarkerType.Rectangular);
            }
            MarkerAA[] mview = new MarkerAA[nm];
            for (int i = 0; i < nm; i++)
                mview[i] = _hash[bseti[i]];
            double maxerr = 100000;
                Constell3DReport rep;
                MarkerAA[,] corrset;
                // The 3D standard error from the report becomes _cerr.
                _mtrans = Constellations3D.FindBestTrans(mview, vpts, maxerr, 0.0, true, true, out rep, out corrset);
                _cerr = rep.SDErr3D;
            return MyMath.IRound(upsh);
        }

        /// <summary>
        /// Sorts the first _len values of the caller's buffer in place. It then slides a window of
        /// _K consecutive values and keeps the window with the smallest max minus min. Its average
        /// goes to _val and GetAverageAndSigma's second output to _width. For example, [1, 2, 2.1,
        /// 2.2, 9] with _K = 3 gives window widths 1.1, 0.2 and 6.9, so it picks 2, 2.1, 2.2 and
        /// _val = 2.1.
        /// </summary>
        internal static void GetDShift(double[] _arr, int _len, int _K, out double _val, out double _width)
        {
            Array.Sort(_arr, 0, _len);
            double minwid = double.MaxValue;
            int imin = -1;
            // The count becomes an offset, so the window is _arr[i-_K] through _arr[i].
            _K--;
            for (int i = _K; i < _len; i++)
            {
                double wid = _arr[i] - _arr[i - _K];
                if (wid < minwid)
                {
                    minwid = wid;
                    imin = i;
                }
            }
             _val = MyMath.GetAverageAndSigma(_arr, imin - _K, _K + 1, out _width);
        }

        /// <summary>
        /// Tries two placements of the pair within one period. d12 is d1 - d2 taken into [0, _WL);
        /// with _WL = 360, d1 = 100 and d2 = 300 it is 160. In the first placement marker 1 starts
        /// at d12 and marker 2 at 0. The result is kept only if 0 &lt; res &lt; _WL - d12, so
        /// neither value passes the period end. The second placement starts marker 2 at _WL - d12
        /// and needs 0 &lt; res &lt; d12.
        /// </summary>
        static void FindDShift(int _p1, int _m1, int _d1, int _p2, int _m2, int _d2, double _dist,
                        IRayDeflector _defl, int _WL, double[] _resbuf, ref int _resptr)
        {
            double d12 = _d1 - _d2;
            if (d12 < 0.0)
                d12 += _WL;
            double res = FindDShift1(_p1, _m1, d12, _p2, _m2, 0, _dist, _defl);
            if (res > 0.0 && res < _WL - d12)
            {
                double aa = res - _d2;
                // Reduces the shift to the nearest equivalent around zero. With _WL = 360 and aa =
                // 300, Math.Round(0.833) is 1, giving -60.
                _resbuf[_resptr++] = aa - _WL * Math.Round(aa / _WL);
            }
            res = FindDShift1(_p1, _m1, 0, _p2, _m2, _WL - d12, _dist, _defl);
            if (res > 0.0 && res < d12)
            {
                double aa = res - _d1;
                _resbuf[_resptr++] = aa - _WL * Math.Round(aa / _WL);
            }
        }

        /// <summary>
        /// Searches for a common offset u, added to both values, at which the distance between the
        /// two deflected points equals _dist. It first steps u by _dist/4 until the distance
        /// reaches _dist, then refines with secant steps until a step is no larger than 10. A
        /// return of 0.0 is rejected by FindDShift, which only accepts results above 0.
        /// </summary>
        static double FindDShift1(int _p1, int _m1, double _d1, int _p2, int _m2, double _d2, double _dist,
                    IRayDeflector _defl // deflector object
                    )
        {
            int big = 1000000;
            if (MyMath.IAbs(_p1 - _p2)<big && MyMath.IAbs(_m1 - _m2)<big)
                return 0;
            double du1 = Math.Abs(_d1 - _d2);
            double du0 = 0.0;
            // If the two values already differ by more than the target distance, 0.0 is returned,
            // which the caller discards.
            if (du1 > _dist)
                return 0.0;
            double u2 = 0.0;
            double du2 = GetDDist(_p1, _m1, _d1, _p2, _m2, _d2, _defl);
            do
            {
                du1 = du2;
                du0 = u2;
                u2 += _dist / 4.0;
                du2 = GetDDist(_p1, _m1, _d1 + u2, _p2, _m2, _d2 + u2, _defl);
            }
            while (du2 < _dist);
            // The inverse slope of distance with respect to u over the last step, used by the
            // secant updates below.
            double xp = (u2 - du0) / (du2 - du1);
            do
            {
                double u3 = u2 + (_dist - du2) * xp;
                du1 = du2;
                du0 = u2;
                u2 = u3;
                du2 = GetDDist(_p1, _m1, _d1 + u2, _p2, _m2, _d2 + u2, _defl);
            }
            while (Math.Abs(u2 - du0) > 10);
            return u2;
        }

        /// <summary>
        /// The Euclidean distance between the two points from GetPointByFS. As in the callers, m is
        /// passed before p.
        /// </summary>
        static double GetDDist(int _p1, int _m1, double _d1, int _p2, int _m2, double _d2,
                        IRayDeflector _defl)
        {
            VD3 pt01 = _defl.GetPointByFS(MyMath.IRound(_m1), MyMath.IRound(_p1), _d1);
            VD3 pt02 = _defl.GetPointByFS(MyMath.IRound(_m2), MyMath.IRound(_p2), _d2);
            double _dist = pt01.Dist(pt02);
            return _dist;
        }
    }
}

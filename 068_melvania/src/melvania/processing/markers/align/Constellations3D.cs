/*
 * Matches a base marker set against a data marker set and reports how well the distances between
 * matched markers agree. Data markers are split by whether their name contains '^'. Each group is
 * matched on its own against all base markers through Corr3D, by pairwise distances, by directions
 * or by nearest position. The two index lists are then merged back into indices of the full data
 * list. The base set may be rescaled by a detected unit factor before the statistics are computed.
 * FindBestTrans hands the matched point pairs to MarkersAlign to compute a transform.
 */
using System;
using System.Linq;

namespace melvania.processing.markers.align
{
    using norlania.lib.math.geom;
    //--------------------------------------------------------------------------------
    public class Constellations3D
    {
        /// <summary>
        /// Maps a group-local index back to the full list. It returns the position of the idx-th
        /// marker whose name lacks '^' (fw true) or contains it (fw false), or -1 if the group is
        /// shorter. For example, names A, B^, C with idx=1 and fw=true give 2.
        /// </summary>
        int IDX(System.Collections.Generic.List<MarkerAA> _M, int idx, bool fw)
        {
            int c = -1;
            for (int i = 0; i < _M.Count; i++)
            {
                int ii = _M[i].Name.IndexOf('^');
                if (fw && ii < 0) c++;
                else if (!fw && ii >= 0) c++;

                if (c == idx) return i;
            }
            return -1;
        }
        /// <summary>
        /// Stacks the pairs of the group without '^' before those of the '^' group. Column 0 stays
        /// a base index. Column 1 is translated through IDX because each group was matched against
        /// a filtered copy of _M2. A null input contributes no rows.
        /// </summary>
        int[,] ConstructAllPairs(int[,] pairs0, int[,] pairs1, System.Collections.Generic.List<MarkerAA> _M)
        {
            int n = 0;
            int x0 = 0;
            int x1 = 0;
            if (pairs0 != null) x0 += pairs0.GetLength(0);
            if (pairs1 != null) x1 += pairs1.GetLength(0);
            n = x0 + x1;
            int[,] pairs = new int[n, 2];
            for (int i = 0; i < x0; i++)
            {
                pairs[i, 0] = pairs0[i, 0];
                pairs[i, 1] = IDX(_M, pairs0[i, 1], true);
            }
            for (int i = x0; i < n; i++)
            {
                pairs[i, 0] = pairs1[i - x0, 0];
                pairs[i, 1] = IDX(_M, pairs1[i - x0, 1], false);
            }
            return pairs;
        }

        /// <summary>
        /// Returns (base, data) marker pairs, or null with a null report when neither group yields
        /// a pair.
        /// </summary>
        MarkerAA[,] FindCorr(
              System.Collections.Generic.List<MarkerAA> _M1
            , System.Collections.Generic.List<MarkerAA> _M2
            , double _lim
            , double _vlim
            , bool _useAngles
            , bool _usePos
            , bool _setUnits
            , out Constell3DReport _report
            )
        {
            double cf = 10000000; // to get more accurate integers
            // With _useAngles every point is rescaled to length cf, so only its direction matters;
            // the distance limit is scaled by the same cf further down.
            var clb = new Converter<MarkerAA, VD3>(
                a => _useAngles ? a.Point3D * (cf / a.Point3D.Length()) : a.Point3D
            );
            System.Collections.Generic.List<VD3> P1 = _M1.ConvertAll(clb);
            System.Collections.Generic.List<VD3> P2 = _M2.ConvertAll(clb);
            System.Collections.Generic.List<VD3> PP2 = null; // current set of realigned
            double unitCf = 1;
            double unitCf1 = 1; // unit factor of the group without '^'
            int[,] cr = null;
            int[,] cr2 = null;
            int[,] cr1 = null;
            // Filtered copies of _M2, rebuilt in each pass.
            System.Collections.Generic.List<MarkerAA> _M2natures = _M2.ToList();
            System.Collections.Generic.List<MarkerAA> _M2outs = _M2.ToList();

            // Pass 0 matches against the data markers without '^', pass 1 against those with it.
            // P1 is the same full base set in both passes.
            for (int c = 0; c < 2; c++)
            {
                if (c == 0)
                {
                    _M2natures = _M2.ToList();
                    _M2natures.RemoveAll(x => x.Name.IndexOf('^') >= 0);
                    PP2 = _M2natures.ConvertAll(clb);
                }
                else
                {
                    _M2outs = _M2.ToList();
                    _M2outs.RemoveAll(x => x.Name.IndexOf('^') < 0);
                    PP2 = _M2outs.ConvertAll(clb);
                }

                if (_useAngles)
                { // detection of equivalent rotations
                    //NOTE: units do not affect angular constellations
                    cr = Corr3D.GetCorr(P1, PP2, _lim * cf, _vlim, true, out unitCf);
                }
                else
                    cr = _usePos
                    ? Corr3D.Get3DByPos(P1, PP2, _lim)
                    : Corr3D.GetCorr(P1, PP2, _lim, _vlim, _setUnits, out unitCf);
                // Only the pass 0 factor is saved separately. The pass 1 factor stays in unitCf
                // and is used only if pass 0 matched nothing. Get3DByPos never changes unitCf, and
                // the angle branch asks GetCorr for no unit search.
                if (c == 0) { cr1 = cr; unitCf1 = unitCf; } else cr2 = cr;
            }
            if (cr1 != null && cr1.Length > 0) unitCf = unitCf1;
            // A group with no match adds no pairs; with no pairs at all the result is null.
            cr = ConstructAllPairs(cr1, cr2, _M2);
            if (cr.GetLength(0) == 0) cr = null;
            if (!_useAngles)
            { // fix units in _M1, P1
                // Applies the unit factor found for the group of names without '^', or for the
                // '^' group when only that one matched.
                P1 = P1.ConvertAll(a => a * unitCf);
                // ConvertAll builds new lists, so the caller's list object is left as it was. Only
                // the local references used for the statistics and the returned pairs see the
                // factor.
                _M1 = _M1.ConvertAll(x => x * unitCf);
            }
            // evaluate stat
            if (cr == null)
            {
                _report = null;
                return null;
            }

            int m = cr.GetLength(0);
            double dmin = double.MaxValue;
            double dmax = double.MinValue;
            double s1 = 0;
            double s2 = 0;
            double ss = 0;
            MarkerAA[,] mi = new MarkerAA[m, 2];
            for (int a2 = 0; a2 < m; a2++)
            { // all pairs
                int i1 = cr[a2, 0];
                int i2 = cr[a2, 1];
                // Column 0 takes the marker from the rescaled local _M1, and column 1 takes it
                // from the full _M2.
                mi[a2, 0] = _M1[i1];
                mi[a2, 1] = _M2[i2];
                // For every two matched pairs, compares the distance between their base points
                // (d1) with the distance between their data points (d2). dd = d2 - d1 feeds the
                // minimum, the maximum and the squared sum, while d1 and d2 are also summed
                // separately.
                for (int b2 = 0; b2 < a2; b2++)
                {
                    VD3 e1 = P1[cr[b2, 0]];
                    // P2 is built from the full data list, which is why column 1 indices were
                    // translated back from group-local ones.
                    VD3 e2 = P2[cr[b2, 1]];
                    VD3 c1 = P1[i1];
                    double d1 = c1.Dist(e1);
                    VD3 c2 = P2[i2];
                    double d2 = c2.Dist(e2);
                    double dd = d2 - d1;
                    dmin = Math.Min(dmin, dd);
                    dmax = Math.Max(dmax, dd);
                    s1 += dd * dd;
                    s2 += d1;
                    ss += d2;
                }
            }
            // np counts the unordered pairs visited by the inner loop; for example, m=4 matches
            // give 6 comparisons.
            int np = m * (m - 1) / 2;
            _report = new Constell3DReport(); // stat, based on angles
            _report.NPairs = m;
            _report.DMin = dmin;
            _report.DMax = dmax;
            // DAvg is the mean of dd, DSqr its root mean square, and Scale the ratio of summed
            // data distances to summed base distances. For example, base distances 100 and 200
            // against data distances 101 and 202 give DAvg 1.5 and Scale 303/300 = 1.01.
            _report.DAvg = (ss - s2) / np;
            _report.DSqr = Math.Sqrt(s1 / np);
            _report.Scale = ss / s2;
            _report.Units = unitCf;


            return mi;
        }
        /// <summary>
        /// The array and list overloads differ only in wrapping the inputs in lists, and each call
        /// uses a fresh instance.
        /// </summary>
        static public MarkerAA[,] FindCorrespondence(
              MarkerAA[] _base
            , MarkerAA[] _dat
            , double _lim
            , double _vlim
            , bool _useAngles
            , bool _usePos
            , bool _setUnits
            , out Constell3DReport _report
            )
        {
            Constellations3D cs = new Constellations3D();
            return cs.FindCorr(
                new System.Collections.Generic.List<MarkerAA>(_base)
                , new System.Collections.Generic.List<MarkerAA>(_dat)
                , _lim, _vlim, _useAngles, _usePos, _setUnits, out _report
                );
        }
        static public MarkerAA[,] FindCorrespondence(
              System.Collections.Generic.List<MarkerAA> _base
            , System.Collections.Generic.List<MarkerAA> _dat
            , double _lim
            , double _vlim
            , bool _useAngles
            , bool _usePos
            , bool _setUnits
            , out Constell3DReport _report
            )
        {
            Constellations3D cs = new Constellations3D();
            return cs.FindCorr(_base, _dat, _lim, _vlim, _useAngles, _usePos, _setUnits, out _report);
        }
        /// <summary>
        /// Overloads without _vlim pass 0, which in Corr3D.GetCorres turns off the
        /// vertical-displacement check.
        /// </summary>
        static public MarkerAA[,] FindCorrespondence(
              MarkerAA[] _base
            , MarkerAA[] _dat
            , double _lim
            , bool _useAngles
            , bool _usePos
            , bool _setUnits
            , out Constell3DReport _report
            )
        {
            Constellations3D cs = new Constellations3D();
            return cs.FindCorr(new System.Collections.Generic.List<MarkerAA>(_base)
                , new System.Collections.Generic.List<MarkerAA>(_dat), _lim, 0, _useAngles, _usePos, _setUnits, out _report
                );
        }
        static public MarkerAA[,] FindCorrespondence(
              System.Collections.Generic.List<MarkerAA> _base
            , System.Collections.Generic.List<MarkerAA> _dat
            , double _lim
            , bool _useAngles
            , bool _usePos
            , bool _setUnits
            , out Constell3DReport _report
            )
        {
            Constellations3D cs = new Constellations3D();
            return cs.FindCorr(_base, _dat, _lim, 0, _useAngles, _usePos, _setUnits, out _report);
        }
        static public Matr FindBestTrans(
              MarkerAA[] _base, MarkerAA[] _dat
            , double _lim, double _vlim
            , bool _useDist
            , bool _setUnits
            , out Constell3DReport _report
            , out MarkerAA[,] _corr
            )
        {
            return FindBestTrans(new System.Collections.Generic.List<MarkerAA>(_base)
                , new System.Collections.Generic.List<MarkerAA>(_dat)
                , _lim, _vlim, _useDist, _setUnits, out _report, out _corr);
        }
        /// <summary>
        /// Always matches by pairwise distances, with no angles and no positions. It returns null,
        /// with _corr also null, when nothing matches.
        /// </summary>
        static public Matr FindBestTrans(
              System.Collections.Generic.List<MarkerAA> _base, System.Collections.Generic.List<MarkerAA> _dat
            , double _lim, double _vlim
            , bool _useDist
            , bool _setUnits
            , out Constell3DReport _report
            , out MarkerAA[,] _corr
            )
        {
            Constellations3D cs = new Constellations3D();
            _corr = cs.FindCorr(_base, _dat, _lim, _vlim, false, false, _setUnits, out _report);
            if (_corr == null) return null;
            // Base points come from the possibly rescaled markers in column 0 and data points from
            // column 1, kept in matched order.
            var BPts = new System.Collections.Generic.List<VD3>();
            var DPts = new System.Collections.Generic.List<VD3>();
            for (int i = 0; i < _corr.GetLength(0); i++)
            {
                BPts.Add(_corr[i, 0].Point3D);
                DPts.Add(_corr[i, 1].Point3D);
            }
            // The report is non-null here because FindCorr returns pairs only together with a
            // report. DoAlign writes its resulting deviation into SDErr3D.
            return MarkersAlign.DoAlign(BPts.ToArray(), DPts.ToArray(), _useDist, out _report.SDErr3D);
        }
    }
} // bs.processing.markers.align

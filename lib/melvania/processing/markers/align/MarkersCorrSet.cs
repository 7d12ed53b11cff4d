/*
 * Keeps a set of marker correspondences, each pairing a base marker, its expected ("given")
 * position and the marker actually found, with a status that later steps read and change. One of
 * the Init methods first builds the set by filling Markers and NMarkers. The matching methods then
 * attach found markers, compute a relative distance and grade the status against qual_max, and the
 * reading methods return or count entries by status. The two side entries of one marker are linked
 * only by a "^^" name suffix. Two static helpers search for the best point permutation by pairwise
 * distances and fit a transform with residuals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib;
using melvania.lib.Interfaces;
using melvania.lib.Gen;

namespace melvania.processing.markers.align
{
    /// <summary>
    /// One correspondence. MFound stays null until a matching method fills it, and AddSuff,
    /// SetDist, SetBadNormals and GetFoundMarkers all read it.
    /// </summary>
    public class MarkerCorr
    {
        public MarkerAA MBase;
        public MarkerAA MGiven;
        public MarkerAA MFound;

        public double dist;
        public STATUS status;

        /// <summary>
        /// Stores the found-to-given distance relative to the given point's distance from the
        /// origin, as the square root of the ratio of the two Dist2 values. A found-to-given Dist2
        /// of 1 and a given-to-origin Dist2 of 25 give sqrt(1/25) = 0.2. MFound and MGiven must
        /// both be set.
        /// </summary>
        public void SetDist()
        {
            dist = Math.Sqrt(MFound.Point3D.Dist2(MGiven.Point3D) / MGiven.Point3D.Dist2(VD3.Zero));
        }

        /// <summary>
        /// Builds a new correspondence from new MarkerAA objects made from the three markers. suff
        /// is appended to the base name always, and to the given and found names only when they are
        /// not null. dist and status carry over unchanged, and MFound must be non-null.
        /// </summary>
        internal MarkerCorr AddSuff(string suff)
        {
            MarkerCorr mc = new MarkerCorr();
            mc.MBase = new MarkerAA(MBase);
            mc.MBase.Name += suff;
            mc.MGiven = new MarkerAA(MGiven);
            if (MGiven.Name != null)
                mc.MGiven.Name += suff;

            mc.MFound = new MarkerAA(MFound);
            if (MFound.Name != null)
                mc.MFound.Name += suff;

            mc.dist = dist;
            mc.status = status;
            return mc;
        }

        /// <summary>
        /// Order matters here. SetBadNormals tests statuses at or above STATUS_FARDIST and
        /// GetFoundMarkers those at or above STATUS_BADNORMAL, so inserting or moving members
        /// changes which entries those methods touch.
        /// </summary>
        public enum STATUS { STATUS_NOTFOUND, STATUS_REJECTED, STATUS_LOWDIST, STATUS_BADNORMAL, STATUS_FARDIST, STATUS_HIDIST, STATUS_ACCEPTED };
    }



    /// <summary>
    /// То, чего координатометр осознанно ЖЕЛАЕТ увидеть
    /// </summary>
    public partial class MarkersCorrSet
    {
        /// <summary>
        /// Transform from base coordinates to the given positions. InitByBase applies it, and the
        /// other Init methods set it to identity.
        /// </summary>
        public Matr Trans;
        public melvania.lib.Interfaces.IRayDeflector Defl;
        /// <summary>
        /// Set here only by InitByDual, to 1.
        /// </summary>
        public double ddmax;
        /// <summary>
        /// Found markers with qual strictly above this become STATUS_REJECTED; a qual equal to it
        /// passes.
        /// </summary>
        public double qual_max;


        /// <summary>
        /// NMarkers must equal Markers.Length. Every method that replaces Markers resets it, and
        /// several loops read NMarkers rather than the array length.
        /// </summary>
        public MarkerCorr[] Markers;
        public int NMarkers;

        /// <param name="astart">Начальный индекс для ПГС</param>
        /// <param name="alen">Длина ПГС</param>
        public void InitByBase(MarkerAA[] pts, melvania.lib.Interfaces.IRayDeflector defl, Matr trans, double qmax, int astart, uint alen, bool filterOutTop = false)
        {
            // Applies trans to each base point. With a deflector and a non-empty range, it keeps
            // only points whose back-calculated Y on either side lies in [astart, astart+alen). A
            // point can give zero, one or two entries, and the second carries a "^^" suffix on
            // both MBase and MGiven.
            Trans = trans;
            Defl = defl;
            // Holds pts.Length only while looping; it is reset to the number of kept entries at
            // the end.
            NMarkers = pts.Length;
            var nlist = new List<MarkerCorr>();
            qual_max = qmax;

            for (int i = 0; i < NMarkers; i++)
            {
                VD3 bin = pts[i].Point3D, bxx = trans.Apply(ref bin);
                // Drops points closer than 100000 to the origin after the transform. It also drops
                // points whose Z exceeds 0.866 of their length, that is a direction within about
                // 30 degrees of +Z, since cos 30° ≈ 0.866.
                if (filterOutTop)
                {
                    if (bxx.Length() < 100000)
                    {
                        LogWin.Default.LogMaint.WriteLine("bxx.Length()<MinDist");
                        continue;

                    }
                    if (bxx.Z > 0.866 * bxx.Length())
                    {
                        LogWin.Default.LogMaint.WriteLine("bxx.Z > MaxCos * bxx.Length()");
                        continue;
                    }
                }

                MarkerCorr mc = new MarkerCorr();
                mc.MBase = new MarkerAA(pts[i]);
                mc.MGiven = new MarkerAA(pts[i]);
                mc.MGiven.Point3D = bxx;
                mc.status = MarkerCorr.STATUS.STATUS_ACCEPTED;
                // Without a deflector or with an empty range, the marker is added untested.
                bool ok = defl == null || alen == 0;
                if (defl != null && alen > 0)
                {
                    double beta, ome, phi;
                    MyMath.ToSphere(bxx.X, bxx.Y, bxx.Z, out beta, out ome, out phi);
                    double Y1, Z1, S1, Y2, Z2, S2;
                    // BackCalc runs for both sides (true and false). Each call returns whether
                    // that side has a solution and gives its Y, Z and S, which form the spherical
                    // point.
                    var sec1 = defl.BackCalc(true, ome, phi, beta, out Y1, out Z1, out S1);
                    var sec2 = defl.BackCalc(false, ome, phi, beta, out Y2, out Z2, out S2);
                    // Y passes through MyMath.Fraction with astart and 256·1024·1024 before the
                    // range test below.
                    if (sec1) Y1 = MyMath.Fraction(Y1, astart, 256 * 1024 * 1024.0);
                    if (sec2) Y2 = MyMath.Fraction(Y2, astart, 256 * 1024 * 1024.0);

                    // The unsigned cast checks astart <= round(Y1) < astart+alen in one test. With
                    // astart 1000 and alen 500, Y1 = 1200 gives 200 and is accepted, while Y1 =
                    // 990 gives -10, which wraps to 4294967286 and fails.
                    if (sec1 && (uint)(MyMath.IRound(Y1) - astart) < alen)
                    {
                        VD3 spg = new VD3(Y1, Z1, S1);
                        mc.MGiven.PointSph = spg;
                        // An entry whose spherical point is close to one already listed is not
                        // kept.
                        ok = !MarkerInList(nlist, spg);
                    }
                    // If the first side was kept, it is committed and a fresh entry is started for
                    // the second side. Otherwise the same entry is reused, so a point seen only on
                    // the second side keeps its plain name, and a first-side duplicate is
                    // overwritten by the second side.
                    if (sec2 && (uint)(MyMath.IRound(Y2) - astart) < alen)
                    {
                        if (ok)
                        {
                            nlist.Add(mc);
                            mc = new MarkerCorr();
                            mc.MBase = new MarkerAA(pts[i]);
                            mc.MGiven = new MarkerAA(pts[i]);
                            mc.MGiven.Point3D = bxx;
                            // The shared "^^" suffix is what GetConjugate uses to pair the two
                            // sides.
                            mc.MGiven.Name = mc.MBase.Name += "^^";
                        }

                        VD3 spg = new VD3(Y2, Z2, S2);
                        mc.MGiven.PointSph = spg;
                        mc.status = MarkerCorr.STATUS.STATUS_ACCEPTED;
                        ok = !MarkerInList(nlist, spg);
                    }
                    if (!ok)
                        mc.status = MarkerCorr.STATUS.STATUS_NOTFOUND;
                }

                if (ok)
                    nlist.Add(mc);
            }

            // The final count can be smaller or larger than pts.Length.
            Markers = nlist.ToArray();
            NMarkers = Markers.Length;
        }
        /// <summary>
        /// Returns the MGiven objects themselves in entry order, so changes to them change the set.
        /// </summary>
        public MarkerAA[] GetGivenMarkers()
        {
            MarkerAA[] r = new MarkerAA[NMarkers];
            for (int k = 0; k < NMarkers; k++)
                r[k] = Markers[k].MGiven;
            return r;
        }
        /// <summary>
        /// Linear scan that is true when any listed entry's PointSph lies within rmax of _spg in X
        /// and Y, with the differences rounded before squaring. rmax is 16777216/45 ≈ 372827, so dy
        /// = 300000 and dz = 200000 give 1.3e11 &lt; 1.39e11 and count as already listed.
        /// </summary>
        static bool MarkerInList(List<MarkerCorr> _mlist, VD3 _spg)
        {
            double rmax = 256 * 65536 / 45.0;
            var _rmax2 = rmax * rmax;
            foreach (var mc in _mlist)
            {
                var spl = mc.MGiven.PointSph;
                double dy = MyMath.IRound(spl.X - _spg.X);
                double dz = MyMath.IRound(spl.Y - _spg.Y);
                if (dy * dy + dz * dz < _rmax2)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds entries from front-side markers, each paired with a back-side or base marker that
        /// Find3DPt finds within 50000. Trans becomes identity, and qual_max is left as it was.
        /// </summary>
        public void InitByDoubleSet(List<MarkerAA> _base, List<MarkerAA> _front, List<MarkerAA> _back, melvania.lib.Interfaces.IRayDeflector _defl)
        {
            Trans = Matr.Identity;
            Defl = _defl;

            var nlist = new List<MarkerCorr>(); // сырое множество соответствий

            int cnt = 1;
            foreach (var mf in _front)
            {
                var fpt = mf.Point3D;
                var bi = Find3DPt(fpt, _back, 50000);
                var bbx = _base == null ? -1 : Find3DPt(fpt, _base, 50000);
                // Without _base, a front marker needs a back match. With _base, it needs a base
                // match, and the back match is ignored.
                if ((bi < 0 || _base != null) && bbx < 0)
                    continue;
                VD3 middle;

                // Without a base point, the base position is the midpoint of front and back: front
                // (0,0,0) and back (1000,0,0) give (500,0,0).
                if (bbx < 0)
                    middle = (fpt + _back[bi].Point3D) * 0.5;
                else
                    middle = _base[bbx].Point3D;


                // Names run M1, M2 and so on over kept markers only, so skipped front markers
                // leave no gaps.
                var sName = "M" + (cnt++);
                var M = new MarkerCorr();
                var spgb = GetSpt(middle, _defl, true);
                var spgf = GetSpt(fpt, _defl, true);

                M.MBase = new MarkerAA(sName, MarkerType.Unknown, middle, spgb);
                M.MGiven = new MarkerAA(sName, MarkerType.Unknown, fpt, spgf);
                M.status = MarkerCorr.STATUS.STATUS_ACCEPTED;
                nlist.Add(M);
            }
            Markers = nlist.ToArray();
            NMarkers = Markers.Length;
        }

        /// <summary>
        /// Добавляет к established MarkersCorrSet другой MarkersCorrSet
        /// </summary>       
        public void AppendBy(MarkersCorrSet mset1, string suff)
        {
            // Own entries stay the same objects, while mset1's entries are copied with suff
            // through AddSuff, which needs each of them to have MFound set. Trans, Defl and the
            // thresholds are not changed.
            int n0 = NMarkers;
            int n1 = mset1.NMarkers;
            NMarkers = n0 + n1;
            MarkerCorr[] ms = new MarkerCorr[NMarkers];
            for (int i = 0; i < n0; i++)
                ms[i] = Markers[i];
            for (int i = 0; i < n1; i++)
                ms[n0 + i] = mset1.Markers[i].AddSuff(suff);
            Markers = ms;
        }


        public void FindBestCorr(MarkerAA[] mrk, bool LimitNorm)
        {
            // Entries already STATUS_NOTFOUND start as visited, so they cannot be matched. The
            // rest get their given direction as a unit vector.
            bool[] visited = new bool[NMarkers];
            var gmk = new VD3[NMarkers];
            for (int i = 0; i < NMarkers; i++)
                if (Markers[i].status == MarkerCorr.STATUS.STATUS_NOTFOUND)
                    visited[i] = true;
                else
                {
                    gmk[i] = Markers[i].MGiven.Point3D.Normalize();
                    visited[i] = false;
                }

            // Sorts the caller's array in place by ascending qual, so better markers choose first:
            // qual 0.3, 0.1, 0.2 becomes 0.1, 0.2, 0.3.
            var nfound = mrk.Length;
            for (int i = 0; i < nfound; i++)
            {
                var mk = mrk[i];
                for (int j = i + 1; j < nfound; j++)
                    if (mrk[j].qual < mk.qual)
                    {
                        var tm = mrk[j]; mrk[j] = mk; mk = tm;
                    }
                mrk[i] = mk;
            }

            // Greedy matching: each found marker in turn takes the nearest unvisited entry by
            // squared distance between unit directions, that is by angle. At most min(NMarkers,
            // nfound) found markers are used, and an earlier pick is never revisited.
            for (int i = 0; i < NMarkers && i < nfound; i++)
            {
                var mk0 = mrk[i].Point3D;
                var mk = mk0.Normalize();
                var dist = double.MaxValue;
                var imin = -1;
                for (int j = 0; j < NMarkers; j++)
                {
                    if (visited[j])
                        continue;
                    var dst = gmk[j].Dist2(mk);
                    if (dst < dist)
                    {
                        dist = dst;
                        imin = j;
                    }
                }
                // No free entry is left, so the remaining found markers stay unassigned.
                if (imin < 0)
                    break;
                var mc = Markers[imin];
                // MFound is the caller's object itself, not a new MarkerAA.
                mc.MFound = mrk[i];
                if (LimitNorm) // снимок плоский, допуск по углу поворота - полкадра
                {
                    var cad = mrk[i].NormAngle;
                    if (cad > Math.PI / 3)
                    {
                        mc.status = MarkerCorr.STATUS.STATUS_BADNORMAL;
                    }
                }
                // The status is not reset to accepted here. A matched entry keeps its previous
                // status unless the normal or quality test changes it, and REJECTED overrides
                // BADNORMAL.
                mc.SetDist();
                if (mrk[i].qual > qual_max)
                    mc.status = MarkerCorr.STATUS.STATUS_REJECTED;

                visited[imin] = true;
            }
            // Entries left unmatched are marked not found.
            for (int i = 0; i < NMarkers; i++)
            {
                if (!visited[i])
                {
                    // Unmatched entries get qual 1e3 as a not-found mark; a placeholder found
                    // marker is made when none exists yet.
                    if (this.Markers[i].MFound == null)
                        this.Markers[i].MFound = new MarkerAA(this.Markers[i].MBase.Name, 0, 0, 0, MarkerType.Nomarker);
                    this.Markers[i].MFound.qual = 1e3;
                    this.Markers[i].status = MarkerCorr.STATUS.STATUS_NOTFOUND;
                }
            }
        }

        /// <summary>
        /// Counts only STATUS_ACCEPTED entries; every other status is excluded.
        /// </summary>
        public int NGoodMarkers()
        {
            int nb = 0;
            foreach (var mc in Markers)
                if (mc.status == MarkerCorr.STATUS.STATUS_ACCEPTED)
                    nb++;
            return nb;
        }

        /// <summary>
        /// Puts every STATUS_FARDIST entry back to STATUS_ACCEPTED; no entry leaves the array.
        /// </summary>
        public void RemoveFarDist()
        {
            foreach (var mc in Markers)
                if (mc.status == MarkerCorr.STATUS.STATUS_FARDIST)
                    mc.status = MarkerCorr.STATUS.STATUS_ACCEPTED;
        }

        /// <summary>
        /// Tests only STATUS_FARDIST, STATUS_HIDIST and STATUS_ACCEPTED entries, so their MFound
        /// must be set. Angles above π/3 become STATUS_BADNORMAL.
        /// </summary>
        public void SetBadNormals()
        {
            foreach (var mc in Markers)
                if (mc.status >= MarkerCorr.STATUS.STATUS_FARDIST)
                    if (mc.MFound.NormAngle > Math.PI / 3)
                        mc.status = MarkerCorr.STATUS.STATUS_BADNORMAL;
        }
        
        /// <summary>
        /// Matches by name: each entry takes the first found marker whose Name equals its
        /// MBase.Name. A missing name gets a Nomarker placeholder and STATUS_NOTFOUND. A matched
        /// entry gets a new MarkerAA, a distance and a status set fresh from qual alone, replacing
        /// any earlier status.
        /// </summary>
        public void SetFoundMarkersByNames(MarkerAA[] mrk)
        {
            for (int i = 0; i < Markers.Length; i++)
            {
                string nam = Markers[i].MBase.Name;
                int j = -1;
                for (int k = 0; k < mrk.Length; k++)
                    if (nam == mrk[k].Name)
                    {
                        j = k;
                        break;
                    }
                if (j < 0)
                {
                    Markers[i].MFound = new MarkerAA(nam, 0, 0, 0, MarkerType.Nomarker);
                    Markers[i].status = MarkerCorr.STATUS.STATUS_NOTFOUND;
                    continue;
                }
                Markers[i].MFound = new MarkerAA(mrk[j]);
                Markers[i].SetDist();
                if (mrk[j].qual > qual_max)
                    Markers[i].status = MarkerCorr.STATUS.STATUS_REJECTED;
                else
                    Markers[i].status = MarkerCorr.STATUS.STATUS_ACCEPTED;
            }
        }

        /// <summary>
        /// Matches by position, so entry i takes mrk[i]. Nomarker entries become not found without
        /// a distance. For Rectangular markers, qual above qual_max rejects and qual exactly 0
        /// means not found, while other types keep the status they had.
        /// </summary>
        public void SetFoundMarkers(norlania.lib.math.geom.MarkerAA[] mrk)
        {
            // A length mismatch is logged; markers past the end of a shorter mrk are not found.
            if (mrk.Length != Markers.Length)
                LogWin.Default.LogEx.WriteLine("Error! Wrong length in MarkersCorrSet.SetFoundMarkers");
            for (int i = 0; i < Markers.Length && i < mrk.Length; i++)
            {
                Markers[i].MFound = new MarkerAA(mrk[i]);
                if (mrk[i].Type == MarkerType.Nomarker)
                    Markers[i].status = MarkerCorr.STATUS.STATUS_NOTFOUND;
                else
                {
                    Markers[i].SetDist();
                    if (mrk[i].Type == MarkerType.Rectangular)
                    {
                        if (mrk[i].qual > qual_max)
                            Markers[i].status = MarkerCorr.STATUS.STATUS_REJECTED;
                        else if (mrk[i].qual == 0)
                            Markers[i].status = MarkerCorr.STATUS.STATUS_NOTFOUND;
                    }
                }
            }
            // Extra elements of a longer mrk are ignored.
            for (int i = mrk.Length; i < Markers.Length; i++)
            {
                Markers[i].MFound = new MarkerAA(Markers[i].MBase.Name, 0, 0, 0, MarkerType.Nomarker);
                Markers[i].status = MarkerCorr.STATUS.STATUS_NOTFOUND;
            }
        }
        /// <summary>
        /// Returns the found markers of entries with status STATUS_BADNORMAL or above, renaming
        /// each MFound to its base name as a side effect. MFound must be set for those entries.
        /// </summary>
        public norlania.lib.math.geom.MarkerAA[] GetFoundMarkers()
        {
            System.Collections.ArrayList alm = new System.Collections.ArrayList();
            for (int i = 0; i < Markers.Length; i++)
                if (Markers[i].status >= MarkerCorr.STATUS.STATUS_BADNORMAL)
                {
                    Markers[i].MFound.Name = Markers[i].MBase.Name;
                    alm.Add(Markers[i].MFound);
                }
            return (MarkerAA[])alm.ToArray(typeof(MarkerAA));
        }

        /// <summary>
        /// Tries every permutation of nmrk points by depth-first search. It scores each by summing
        /// squared differences between pbase pairwise distances and pmrk pairwise distances under
        /// the permutation, and returns the smallest score. perm receives the best permutation and
        /// dx its signed sum of differences. Cost grows as nmrk!·nmrk², e.g. 24 permutations for 4
        /// points.
        /// </summary>
        public static double GetPerm(int nmrk, VD3[] pbase, VD3[] pmrk, int[] perm, out double dx)
        {
            double[,] difb = new double[nmrk, nmrk];
            double[,] difg = new double[nmrk, nmrk];
            for (int i = 0; i < nmrk; i++)
                for (int j = i + 1; j < nmrk; j++)
                {
                    difb[i, j] = difb[j, i] = MyMath.pyth(pbase[i].X - pbase[j].X, pbase[i].Y - pbase[j].Y, pbase[i].Z - pbase[j].Z);
                    difg[i, j] = difg[j, i] = MyMath.pyth(pmrk[i].X - pmrk[j].X, pmrk[i].Y - pmrk[j].Y, pmrk[i].Z - pmrk[j].Z);
                }
            int[] iperm = new int[nmrk];
            double dis = double.MaxValue;
            dx = 0;
            int d = 0;
            // iperm[d] is the candidate at depth d, and -1 means the next increment tries index 0.
            iperm[d] = -1;
            while (true)
            {
                iperm[d]++;
                // All indices have been tried at this depth, so the search backs up one level and
                // stops once depth 0 is exhausted.
                if (iperm[d] == nmrk)
                {
                    d--;
                    if (d < 0) break;
                    continue;
                }
                bool exists = false;
                // Skips indices already used at shallower depths, so only true permutations reach
                // full depth.
                for (int i = 0; i < d; i++)
                    if (iperm[i] == iperm[d])
                    {
                        exists = true;
                        break;
                    }
                if (!exists)
                {
                    d++;
                    // A full permutation is scored, then the search steps back so the last
                    // position tries its next value. Strict < keeps the first of equally good
                    // permutations in search order.
                    if (d >= nmrk)
                    {
                        // With nmrk = 1 there are no pairs, so the score is 0 and perm[0] = 0.
                        double dq = 0;
                        double dx0 = 0;
                        for (int i = 1; i < nmrk; i++)
                            for (int j = 0; j < i; j++)
                            {
                                dq += MyMath.sqr(difb[i, j] - difg[iperm[i], iperm[j]]);
                                dx0 += difb[i, j] - difg[iperm[i], iperm[j]];
                            }
                        if (dq < dis)
                        {
                            dis = dq;
                            dx = dx0;
                            for (int i = 0; i < nmrk; i++)
                                perm[i] = iperm[i];
                        }
                        d--;
                    }
                    else iperm[d] = -1;
                }
            }
            return dis;
        }

        /// <summary>
        /// Reorders pts0 by perm so that pts2[i] corresponds to pts[i], fits a transform with
        /// MarkersAlign.DoAlign, and measures residuals after applying it to pts2. DMax is the
        /// square root of the largest Dist2 and DAvg the root mean square, so Dist2 values 1 and 9
        /// give DMax 3 and DAvg sqrt(5) ≈ 2.24. perm needs at least pts.Length entries.
        /// </summary>
        public static Matr FindTrans(VD3[] pts0, VD3[] pts, int[] perm, out double DMax, out double DAvg)
        {
            int np = pts.Length;
            VD3[] pts2 = new VD3[np];
            for (int i = 0; i < np; i++)
                pts2[i] = pts0[perm[i]];
            Matr trans = MarkersAlign.DoAlign(pts, pts2, true);
            double dmx2 = 0, sdd = 0;
            for (int i = 0; i < np; i++)
            {
                VD3 ptr = trans.Apply(ref pts2[i]);
                double dd = ptr.Dist2(pts[i]);
                dmx2 = Math.Max(dmx2, dd); sdd += dd;
            }
            DMax = Math.Sqrt(dmx2); DAvg = Math.Sqrt(sdd / np);
            return trans;
        }

        /// <summary>
        /// Converts each accepted entry's found spherical X and Y, rounded, to unit coordinates
        /// through ucs.GetXYUnit, and adds a Marker with that Pt2D. A later accepted entry with the
        /// same base name is logged and skipped, so the first one wins.
        /// </summary>
        public static Markers GetMarkersByMarkersCorrSet(MarkersCorrSet mset, ScanRect ucs)
        {
            Markers mrk = new Markers();
            int n = mset.NMarkers;
            MarkerCorr[] mar = mset.Markers;
            for (int i = 0; i < n; i++)
                if (mar[i].status == MarkerCorr.STATUS.STATUS_ACCEPTED)
                {
                    int dx, dy;
                    var mcSpt = mar[i].MFound.PointSph;

                    ucs.GetXYUnit(MyMath.IRound(mcSpt.X), MyMath.IRound(mcSpt.Y), out dx, out dy);
                    if (mrk[mar[i].MBase.Name] != null)
                        LogWin.Default.LogEx.WriteLine("*** Duplicated Name: {0}", mar[i].MBase.Name);
                    else
                    {
                        Marker mk = new Marker(mar[i].MFound);
                        mk.Pt2D = new Point(dx, dy);
                        mrk.AddMarker(mk);
                    }
                }
            return mrk;
        }

        /// <summary>
        /// Задать положение базовых точек в двойных координатах
        /// как среднее для прямого и обратного накладывания
        /// </summary>
        public void SetBaseByDual()
        {
            // Assumes entries come in pairs at i and i+1, as InitByDual builds them. Both base
            // points become the midpoint of the two given points, e.g. (0,0,0) and (2,0,0) give
            // (1,0,0). An odd NMarkers makes the last pair read past the array.
            for (int i = 0; i < NMarkers; i += 2)
            {
                var p = (Markers[i].MGiven.Point3D + Markers[i + 1].MGiven.Point3D) * 0.5;

                Markers[i].MBase.Point3D = Markers[i + 1].MBase.Point3D = p;
            }
        }

        /// <summary>
        /// Builds two entries for each row of mcomb whose two cells are both set, the second named
        /// after the first plus "^^", and skips rows with a null cell. MGiven starts equal to
        /// MBase, and ddmax and qual_max are fixed here.
        /// </summary>
        public void InitByDual(MarkerAA[,] mcomb, melvania.lib.Interfaces.IRayDeflector defl)
        {
            Trans = Matr.Identity;
            Defl = defl;
            ddmax = 1;
            qual_max = 0.4;

            int kp = 0;
            int nnull = mcomb.GetLength(0);
            for (int k = 0; k < nnull; k++)
                if (mcomb[k, 0] != null && mcomb[k, 1] != null)
                    kp += 2;

            NMarkers = kp;
            Markers = new MarkerCorr[kp];

            kp = 0;
            for (int k = 0; k < nnull; k++)
                if (mcomb[k, 0] != null && mcomb[k, 1] != null)
                {
                    // Renames the caller's mcomb[k,1] before it is copied, so the change shows in
                    // the caller's array.
                    mcomb[k, 1].Name = mcomb[k, 0].Name + "^^";
                    var mc = new MarkerCorr();
                    mc.MBase = new MarkerAA(mcomb[k, 0]);
                    mc.MGiven = new MarkerAA(mcomb[k, 0]);
                    mc.status = MarkerCorr.STATUS.STATUS_ACCEPTED;
                    Markers[kp++] = mc;

                    mc = new MarkerCorr();
                    mc.MBase = new MarkerAA(mcomb[k, 1]);
                    mc.MGiven = new MarkerAA(mcomb[k, 1]);
                    mc.status = MarkerCorr.STATUS.STATUS_ACCEPTED;
                    Markers[kp++] = mc;
                }
        }

        /// <summary>
        /// Finds the partner by the "^^" naming rule. "A" looks for "A^^" and sets bFirst true,
        /// while "A^^" looks for "A" with bFirst false. The search is linear and returns null when
        /// no partner exists.
        /// </summary>
        public MarkerCorr GetConjugate(MarkerCorr mc, out bool bFirst)
        {
            string st = mc.MBase.Name;
            bFirst = true;
            if (st.EndsWith("^^"))
            {
                st = st.Remove(st.Length - 2);
                bFirst = false;
            }
            else
                st += "^^";
            for (int i = 0; i < NMarkers; i++)
                if (Markers[i].MBase.Name == st)
                    return Markers[i];
            return null;
        }

        /// <summary>
        /// Handles each pair once, from its unsuffixed member. It sets the given and base points of
        /// both entries to the midpoint of their found points, so both MFound values must be set.
        /// </summary>
        public void SetFalseBase()
        {
            bool dual;
            foreach (var mc in Markers)
            {
                var mcJ = GetConjugate(mc, out dual);
                if (mcJ != null)
                    if (dual)
                    {
                        var pt1 = mc.MFound.Point3D;
                        var pt2 = mcJ.MFound.Point3D;
                        VD3 midLij = (pt1 + pt2) * 0.5;
                        mc.MGiven.Point3D = midLij;
                        mcJ.MGiven.Point3D = midLij;
                        mc.MBase.Point3D = midLij;
                        mcJ.MBase.Point3D = midLij;
                    }
            }
        }
    }

}

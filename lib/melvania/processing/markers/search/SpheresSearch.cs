/*
 * Searches a grid of measured 3D points for spherical surfaces and returns them as spherical
 * MarkerAA results, sorted by ascending mqual. Search scans each interior cell that is a local
 * minimum of the raster distance, keeping a sliding buffer of up to 300 point columns. For each
 * such cell, GetNormAvg and GetTop estimate the surface point nearest along the cell's ray, and
 * LinearStat gathers per-point curvature values over a growing elliptical window to get a first
 * radius. Candidates are fitted by _findSphere (free radius) or _findFixedSphere (when RMin equals
 * RMax), checked for local shape by SphereStat, and merged into a bounded list by CorrectList. The
 * private helpers read the buffer, sizes and limits that Search sets first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Gen;

namespace melvania.processing.markers.search
{
    /// <summary>
    /// Search resets every per-run field at its start, so one instance can be reused for another
    /// raster.
    /// </summary>
    public class SpheresSearch
    {
        /// <summary>
        /// RMin and RMax bound the accepted radius: candidates must stay within RMin/2 to 2*RMax,
        /// the first fit clamps to RMin..RMax, and RMin == RMax switches to fixed-radius fitting.
        /// </summary>
        public double        RMin      = 15000.0;
        public double        RMax      = 250000.0;
        /// <summary>
        /// When true, the RMin/RMax/dispersion/QLim acceptance test is skipped and qual is weighted
        /// by distance from the raster center.
        /// </summary>
        public bool UseCenter = true;
        /// <summary>
        /// Upper limit for mqual, applied only when UseCenter is false.
        /// </summary>
        public double        QLim      = 0.05;

        private int          NX;
        private int          NY;
        private double       HStep;
        private double       VStep;

        private IAmpDistRaster Arr;

        /// <summary>
        /// Ring of buffered columns: Lines[i] holds raster column idx0 + i, with a zero VD3 in each
        /// unset cell.
        /// </summary>
        private VD3[][]      Lines;
        private int          MaxNLines = 300;
        /// <summary>
        /// idx0 is the first buffered column and idx1 is one past the last, so idx1 - idx0 always
        /// equals Lines.Length.
        /// </summary>
        private int          idx0;
        private int          idx1;

        /// <summary>
        /// Unsorted candidates; only the first lreslen entries are live, and NMax is the capacity.
        /// </summary>
        private SphMarker[]  lres;

        private int          lreslen;
        private int          NMax;

        public MarkerAA[] Search(IAmpDistRaster _dat, int _nmax)
        {
            // Divisor that turns innerQual/rsphere into the same scale as axCoeff when mqual is
            // formed.
            double m_mqualCoefficient = 0.4;

            NX = _dat.NX;
            NY = _dat.NY;
            HStep = _dat.HStep;
            VStep = _dat.VStep;

            Arr = _dat;

            NMax = _nmax;
            lres = new SphMarker[NMax];

            lreslen = 0;

            //Initializing bounded buffer
            Lines = new VD3[Math.Min(NX, MaxNLines)][];
            // The buffer starts at column 0; the arrays must exist before SetLine, which writes
            // into Lines[x - idx0].
            idx0 = 0;
            idx1 = Lines.Length;
            for (int x = 0; x < Lines.Length; x++)
            {
                Lines[x] = new VD3[NY];
                SetLine(x);
            }

            // Border columns and rows are skipped because each tested cell needs all four
            // neighbours.
            for (int x = 1; x < NX - 1; x++)
            {
                LogWin.SetProgressAndStatus(x, NX, "Marker Search");

                // Once x is 150 columns past idx0, the buffer shifts by one column per step,
                // keeping about 150 columns on each side of x until the last raster column is
                // loaded.
                if (x >= idx0 + MaxNLines / 2 && idx1 < NX)
                {
                    RotateBuf();
                }

                for (int y = 1; y < NY - 1; y++)
                {
                    if (Arr.qset(x - 1, y) && Arr.qset(x + 1, y) && Arr.qset(x, y) && Arr.qset(x, y - 1) && Arr.qset(x, y + 1))
                    {
                        int minDist = Arr.Dist(x, y);
                        // Only local minima of Dist go on; ties pass, so a flat minimum can yield
                        // several cells, which the duplicate check below thins out.
                        if (minDist <= Arr.Dist(x - 1, y) && minDist <= Arr.Dist(x + 1, y) && minDist <= Arr.Dist(x, y - 1) && minDist <= Arr.Dist(x, y + 1))
                        {
                            // Horizontal cell size scaled by the sine of the cell's Mirr angle,
                            // used to turn a length into a column count.
                            double sinAngle = HStep * Math.Abs(MyMath.SinFromUnits(Arr.Mirr(x, y)));

                            double cosLimit = 0.5;
                            double limRadius = RMin * cosLimit;

                            // hR and vR become window half-widths in columns and rows for the
                            // expected radius, shrinking as the cell's distance grows.
                            double minRadius = limRadius / minDist * 4.272282972352698e+07;
                            double hR = minRadius / sinAngle;
                            double vR = minRadius / VStep;

                            // Enlarges a too-small window: with hR = 1 and vR = 2, coeff =
                            // min(0.667, 0.571) = 0.571, so hR becomes 1.75 and vR 3.5, giving a
                            // minimum of at least 1.5 and a maximum of at least 3.5.
                            double coeff = Math.Min(
                                            Math.Min(hR, vR) / 1.5,
                                            Math.Max(hR, vR) / 3.5
                                            );

                            if (coeff < 1.0)
                            {
                                hR /= coeff;
                                vR /= coeff;
                                limRadius /= coeff;
                            }

                            // If enlarging pushed the radius past twice RMax, the cell cannot give
                            // an accepted sphere.
                            if (limRadius > 2 * RMax)
                            {
                                continue;
                            }

                            //Remove calculation duplicates.
                            int judgeAngle   = Arr.Mirr(x, y);
                            int panAngle     = Arr.Pan(x, y);

                            // The test below is (dx/hR)² + (dy/vR)² ≤ 1 multiplied through by
                            // hR²vR², so the ellipse has integer bounds ihcoeff and ivcoeff.
                            int ihcoeff = (int)hR;
                            int ivcoeff = (int)vR;
                            double cfcoeff = hR * hR * vR * vR;

                            bool fl = true;

                            // The cell is dropped if any set cell in its ellipse has a strictly
                            // smaller Dist; columns outside the buffer are not checked.
                            for (int x1 = Math.Max(idx0, x - ihcoeff); fl && x1 <= x + ihcoeff && x1 < idx1; x1++)
                            {
                                for (int y1 = Math.Max(y - ivcoeff, 0); y1 <= y + ivcoeff && y1 < NY; y1++)
                                {
                                    if (Arr.qset(x1, y1))
                                    {
                                        if (MyMath.sqr((x1 - x) * vR) + MyMath.sqr((y1 - y) * hR) <= cfcoeff)
                                            if (Arr.Dist(x1, y1) < minDist)
                                            {
                                                // The break leaves only the y loop; fl in the x-loop
                                                // condition stops the outer one.
                                                fl = false;
                                                break;
                                            }
                                    }
                                }
                            }

                            if (fl == false)
                                continue;

                            // Replaces the cell's point with the estimated nearest surface point
                            // on its ray; minDist becomes that point's length for the rest of this
                            // cell.
                            VD3 aCenter = GetNormAvg(x - idx0, y);
                            minDist = (int)aCenter.Length();

                            LinearStat lst = new LinearStat(aCenter);
                            // Accepts curvature values for radii from 0.5*RMin up to 2*RMax
                            // (LinearStat further relaxes the lower bound).
                            lst.SetRad(0.5 * RMin, 2.0 * RMax);

                            // Inner bound of the ring scanned in the next pass; zero first, so the
                            // first pass covers the full ellipse.
                            double iLimRadius = 0.0;

                            double rsphere = 0;         //ожидаемый радиус вписанной сферы

                            double interdisp = 0;
                            double inter_qual = 0;
                            double radMed = 0;
                            int nptlim   = 0;
                            int nihcoeff = 0;
                            int nivcoeff = 0;
                            double ncfcoeff = 0;
                            int npoints = 0;

                            // Each pass widens the window to the latest radius estimate, adds only
                            // the newly covered ring to lst, and re-estimates the radius, until it
                            // stops growing by more than 10% or leaves range.
                            while (true)
                            {
                                minRadius = limRadius / minDist * 4.272282972352698e+07;
                                double rh = minRadius / sinAngle;
                                double rv = minRadius / VStep;
                                nihcoeff = (int)rh;
                                nivcoeff = (int)rv;
                                // Uses the new half-widths times the first ones, so the ellipse
                                // scales with the new radius in the same metric as the duplicate
                                // check.
                                ncfcoeff = rh * hR * rv * vR;
                                for (int x1 = Math.Max(idx0, x - nihcoeff); x1 <= x + nihcoeff && x1 < idx1; x1++)
                                {
                                    for (int y1 = Math.Max(y - nivcoeff, 0); y1 <= y + nivcoeff && y1 < NY; y1++)
                                    {
                                        if (Arr.qset(x1, y1))
                                        {
                                            double dist2 = MyMath.sqr((x1 - x) * vR) + MyMath.sqr((y1 - y) * hR);
                                            // dist2 > iLimRadius skips cells already added by an
                                            // earlier pass.
                                            if (dist2 <= ncfcoeff && dist2 > iLimRadius)
                                            {
                                                npoints++;
                                                lst.AddPoint(Lines[x1 - idx0][y1]);
                                            }
                                        }
                                    }
                                }

                                // npoints counts every set cell scanned so far, accepted by
                                // LinearStat or not.
                                if (npoints < 6)
                                    break;

                                // With 20 cells, nptlim = min(10, 9) = 9; with 8 cells, min(4, 6)
                                // = 4.
                                nptlim = Math.Min(npoints / 2, npoints / 4 + 4);

                                if (lst.NPoints < nptlim)
                                    break;

                                // radMed is a median curvature value V; since V = 1/(2r), rsphere
                                // inverts it.
                                radMed = lst.GetRadMed(nptlim, out interdisp);
                                rsphere = 1.0 / (2.0 * radMed);

                                inter_qual = interdisp / radMed;
                                if (rsphere <= limRadius * 1.1 || rsphere > 2 * RMax)
                                    break;
                                // The next pass uses the larger radius and starts outside the area
                                // already scanned.
                                limRadius = rsphere;
                                iLimRadius = ncfcoeff;
                            }   //while(true)

                            // rsphere stays 0 when the loop exited before any estimate, so such
                            // cells are rejected here too.
                            if (rsphere < RMin * 0.5 || rsphere > 2 * RMax || inter_qual > 0.4)
                                continue;

                            double origRsphere = rsphere;
                            // origRsphere keeps the unclamped estimate only for the log line.
                            rsphere = Math.Min(RMax, Math.Max(RMin, rsphere));

                            // Moves from the surface point outward along its ray by one radius,
                            // e.g. minDist 1000 and rsphere 20 put C at 1.02 times aCenter.
                            VD3 C = aCenter * (1 + rsphere / minDist);
                            I_findSphere fsphere;
                            if (RMin == RMax)
                                fsphere = new _findFixedSphere(rsphere, C);
                            else
                                fsphere = new _findSphere(C);

                            // Feeds only points within rsphere of aCenter whose curvature lies
                            // within 2*interdisp of radMed.
                            lst.FillSphere(fsphere, rsphere, radMed, interdisp);

                            bool fres = fsphere.GetSphere(out C, out rsphere, out interdisp);

                            LogWin.Default.Log.WriteLine("C={0}, R={1}, Disp={2}, RMin={3}, RMax={4}", C.Length(), rsphere, interdisp, RMin, RMax);

                            // The fitted RMS surface deviation must be at most 1/16 of the radius.
                            if (fres && interdisp <= rsphere / 16 && rsphere >= RMin / 2 && rsphere <= 2 * RMax)
                            {

                                double axCoeff     = 0;
                                double innerQual   = 0;
                                int npt = 0;

                                // stage counts the steps passed in the current iteration; it is
                                // reset each time, so it ends at 4 only if both iterations ran
                                // fully.
                                int stage = 0;
                                for (int iter = 0; iter < 2; iter++)
                                {
                                    stage = 0;
                                    if (RMin == RMax)
                                        fsphere = new _findFixedSphere(RMin, C);
                                    else
                                        fsphere = new _findSphere(C);

                                    // Each iteration refits from all LinearStat points near the
                                    // latest sphere, not from the previous inliers.
                                    List<VD3> cur_pt = lst.FillSphere(fsphere, C, rsphere, interdisp);
                                    if (cur_pt.Count < nptlim) break;

                                    stage++;

                                    bool fres2 = fsphere.GetSphere(out C, out rsphere, out interdisp);
                                    if (rsphere < RMin / 2 || rsphere > 2 * RMax || !fres2)
                                        break;

                                    stage++;

                                    SphereStat sst = new SphereStat(C, rsphere, interdisp);
                                    foreach (VD3 cpt in cur_pt)
                                        sst.AddPoint(cpt);

                                    // Replaces cur_pt with the inliers of SphereStat's quadratic
                                    // fit, which are then refitted.
                                    sst.Calculate(out axCoeff, out innerQual, out cur_pt);

                                    npt = cur_pt.Count;
                                    if (npt < nptlim)
                                        break;

                                    stage++;

                                    if (RMin == RMax)
                                        fsphere = new _findFixedSphere(RMin, C);
                                    else
                                        fsphere = new _findSphere(C);
                                    foreach (VD3 cpt1 in cur_pt)
                                        fsphere.AddPoint(cpt1);
                                    fres2 = fsphere.GetSphere(out C, out rsphere, out interdisp);

                                    if (rsphere < RMin / 2 || rsphere > 2 * RMax || !fres2)
                                        break;

                                    stage++;
                                }   //For(iter)


                                // Compares the final inlier count with the total scanned cells;
                                // the factor 4 scales it, e.g. 30 inliers of 120 cells gives 1.0.
                                double spart = (npt * 4.0) / npoints;
                                // powratio is only logged; it is zero when rsphere or spart is
                                // zero to avoid dividing by zero.
                                double powratio = rsphere == 0.0 || spart == 0.0 ? 0.0 : (interdisp / rsphere) / Math.Sqrt(spart);

                                // Lower mqual is better: CorrectList keeps the lower value and the
                                // results are sorted ascending.
                                double mqual = Math.Max(innerQual / rsphere / m_mqualCoefficient, axCoeff);

                                string s = string.Format
                                    (
                                    "Sphere candidate found({13}): x: {0} y: {1} rv: {2} pan: {3:F3} mirr: {4:F3} Rad0: {5:F0} errcf0: {6:F6} npp: {7} spart: {8:F3} R: {9:F0} disp: {10:F0} err1: {14:F6} axdiff: {11:F6} disp2: {12:F3} disp2/R: {15:F6} disp2/R/DispCf: {16:F6}",
                                    x, y, ivcoeff,
                                    panAngle / 745654.0444444445,
                                    judgeAngle / 745654.0444444445,
                                    origRsphere, inter_qual, npt, spart, rsphere,
                                    interdisp, axCoeff, innerQual, stage, powratio, innerQual / rsphere, innerQual / rsphere / m_mqualCoefficient
                                    );
                                LogWin.Default.Log.WriteLine(s);

                                // A candidate is recorded only after both refinement iterations
                                // completed.
                                if (stage == 4)
                                {
                                    if (UseCenter || (rsphere >= RMin * 0.5 && rsphere < RMax * 1.1 && interdisp < rsphere / 16 && mqual < QLim))
                                    {
                                        double qual = 1;
                                        if (UseCenter)
                                            qual = (double)Math.Max(Math.Abs(2 * x - NX), Math.Abs(2 * y - NY)) / Math.Max(NX, NY) + 0.2;
                                        qual *= mqual;

                                        // SphCtr stores the cell's Pan and Mirr values and the
                                        // surface distance rather than a point.
                                        SphMarker msph = new SphMarker() 
                                        { 
                                            Ctr = C, R = rsphere, 
                                            qual = qual, 
                                            mqual = mqual, 
                                            disp = interdisp, 
                                            npt = npt,
                                            SphCtr = new VD3((double)panAngle, (double)judgeAngle, minDist),
                                            axcoeff = axCoeff,
                                            x = x,
                                            y = y,
                                            spart = spart
                                        };

                                        CorrectList(msph);
                                    }
                                }
                            }
                        }
                    }   //if(q(x))
                }
            }

            // The result qual is the shape quality mqual, not the center-weighted qual used for
            // merging.
            MarkerAA[] resm = new MarkerAA[lreslen];

            for (int i = 0; i < lreslen; i++)
            {
                SphMarker s = lres[i];

                LogWin.Default.Log.WriteLine("Marker: {7} {8} C: {0} R: {1:F0} npt: {2} part: {6:F3} disp: {3:F0} axcf: {4:F6} qual: {5:F6}",
                    s.Ctr, s.R, s.npt, s.disp, s.axcoeff, s.mqual, s.spart, s.x, s.y);

                resm[i] = new MarkerAA("", s.Ctr.X, s.Ctr.Y, s.Ctr.Z, MarkerType.Spherical)
                {
                    qual = s.mqual, 
                    PointSph = s.SphCtr, 
                    p1 = s.R, 
                    px = s.x, 
                    py = s.y
                };
            }

            // Sorted ascending, so the lowest mqual comes first.
            Array.Sort(resm, (x, y) => x.qual.CompareTo(y.qual));

            if (lreslen > 0)
                LogWin.Default.Log.WriteLine("Result:");

            for (int i = 0; i < lreslen; i++)
                LogWin.Default.Log.WriteLine("Marker: C={0}, R={1:F0}, mqual={2:F6}", resm[i].Point3D, resm[i].p1, resm[i].qual);

            ((IProgress)LogWin.Default).SetProgress(0);
            ((IProgress)LogWin.Default).SetText("Ready");
            return resm;
        }   //Search

        /// <summary>
        /// Returns dir times the estimated depth of the sphere surface along the center cell's ray,
        /// or the cell's own point when fewer than five neighbours qualify.
        /// </summary>
        private VD3 GetNormAvg(int center_x, int center_y)
        {
            VD3 center = Lines[center_x][center_y];
            VD3 dir = center.Normalize();

            var list = new List<VD2>();
            int k;

            //(2.2)
            for (k = 0; center_x + k < idx1 - idx0; k++)
                if (!TestDist(Lines[center_x + k][center_y], dir, list))
                    break;

            // The right walk starts at k = 0 to include the center cell itself; the other three
            // directions start at 1 to avoid adding it twice.
            for (k = 1; center_x - k >= 0; k++)
                if (!TestDist(Lines[center_x - k][center_y], dir, list))
                    break;

            for (k = 1; center_y + k < NY; k++ )
                if (!TestDist(Lines[center_x][center_y + k], dir, list))
                    break;

            for (k = 1; center_y - k >= 0; k++)
                if (!TestDist(Lines[center_x][center_y - k], dir, list))
                    break;

            // GetTop needs enough points for its pairwise center estimates.
            if (list.Count < 5)
                return center;

            double R = GetTop(list);

            return dir * R;
        }

        /// <summary>
        /// Each point is (a, ρ²): depth along the ray and squared distance from it. For a sphere
        /// centered at depth c with radius r, (a - c)² + ρ² = r², which GetTop solves robustly for
        /// c - r.
        /// </summary>
        private double GetTop(List<VD2> points)      //(2.3)?
        {
            int count = points.Count;

            // One slot per point pair; the array is reused later for per-point values, which fits
            // because count ≥ 5 gives at least 10 slots.
            double[] sorted = new double[count * (count - 1) / 2];
            int sind = 0;

            for (int i = 0; i < count; i++)
                for (int j = i + 1; j < count; j++)
                {
                    double q = points[i].X - points[j].X;
                    // Pairs of almost equal depth are skipped because the division by q below
                    // would be unstable.
                    if (Math.Abs(q) < RMin / 100)
                        continue;
                    // Equating (a - c)² + ρ² for two points gives c = (ai + aj)/2 + (ρi² -
                    // ρj²)/(2(ai - aj)).
                    double flk = points[i].X + points[j].X + (points[i].Y - points[j].Y) / q;
                    flk /= 2d;
                    sorted[sind++] = flk;
                }

            Array.Sort<double>(sorted, 0, sind);

            int middle = sind / 2;
            // Half-window size for the densest cluster: 100 estimates give max(10, 10)/2 = 5, i.e.
            // spans of 10 sorted values.
            int m      = Math.Max((int)Math.Sqrt(sind), sind / 10) / 2;
            double diff = sorted[middle + m] - sorted[middle - m];

            // Slides the window and keeps the position where the 2m-wide span is narrowest, taking
            // that value as the center depth R0.
            for(int i = m; i < sind - m; i++)
            {
                double nd = sorted[i + m] - sorted[i - m];
                if(nd < diff)
                {
                    middle = i;
                    diff = nd;
                }
            }            

            double R0 = sorted[middle];
            // With a fixed radius, accepted radii range from 0.7 to 1.4 times it; otherwise RMin
            // to RMax.
            double Rmin = RMin == RMax ? RMin * 0.7 : RMin;
            double Rmax = RMin == RMax ? RMin * 1.4 : RMax;

            sind = 0;

            for (int i = 0; i < count; i++)
            {
                // Squared radius implied by each point for center depth R0; only values in the
                // accepted radius range are kept.
                double d2 = MyMath.sqr(R0 - points[i].X) + points[i].Y;
                if(d2 >= Rmin * Rmin && d2 <= Rmax * Rmax)
                    sorted[sind++] = d2;
            }

            // Falls back to the depth of the first collected point.
            if (sind < 5)
                return points[0].X;

            Array.Sort(sorted, 0, sind);

            // Center depth minus the median radius gives the depth of the near surface point.
            return R0 - Math.Sqrt(sorted[sind / 2]);
        }

        /// <summary>
        /// Collects (depth along dir, squared distance from the ray) for one point and returns
        /// false once the point lies farther from the ray than the minimum radius, ending that
        /// walk.
        /// </summary>
        private bool TestDist(VD3 pt, VD3 dir, List<VD2> list)
        {
            double cm = pt.CMul(dir);
            // Zero projection, as for the zero VD3 stored in unset cells, is skipped without
            // ending the walk.
            if (cm == 0)
                return true;

            double dist2 = (dir * cm).Dist2(pt);

            // Fixed-radius searches allow 0.7*RMin, matching GetTop's lower bound.
            double Rmin = RMin == RMax ? RMin * 0.7 : RMin;
            double Rtest = Rmin * Rmin;

            if (dist2 > Rtest)
                return false;

            list.Add(new VD2(cm, dist2));

            return true;
        }

        /// <summary>
        /// Advances the buffer by one column: arrays shift left, the freed first array is reused
        /// for the new last column, and the bounds move before SetLine so it writes at index
        /// Lines.Length - 1.
        /// </summary>
        private void RotateBuf()
        {
            int arlen = Lines.Length;

            //Rotate buffer
            VD3[] buf0 = Lines[0];
            for (int i = 1; i < arlen; i++)
                Lines[i - 1] = Lines[i];

            Lines[arlen - 1] = buf0;

            idx0++;
            idx1++;

            SetLine(idx1 - 1);
        }

        /// <summary>
        /// Loads raster column x into its buffer slot; the caller must have set idx0 so that x -
        /// idx0 is in range.
        /// </summary>
        private void SetLine(int x)
        {
            for (int y = 0; y < NY; y++)
            {
                if (Arr.qset(x, y))
                    Lines[x - idx0][y] = Arr.Point(x, y);
                else
                    Lines[x - idx0][y] = new VD3();
            }
        }

        /// <summary>
        /// Merges a candidate: a nearby existing marker (centers closer than the larger radius and
        /// columns less than 16 apart) with lower qual rejects it; otherwise all such markers are
        /// removed. When the list is full, the candidate replaces the entry with the largest qual,
        /// if that is larger than its own.
        /// </summary>
        private void CorrectList(SphMarker mbest)
        {
            for (int i = 0; i < lreslen; i++)
            {
                SphMarker mf = lres[i];

                double dist = mf.Ctr.Dist(mbest.Ctr);
                if (dist < Math.Max(mf.R, mbest.R) && Math.Abs(mf.x - mbest.x) < 16)
                {
                    if (mbest.qual > mf.qual)
                        return;

                    // Swap-removal: the last entry moves into slot i, and i-- makes the loop test
                    // it too.
                    lres[i] = lres[--lreslen];
                    i--;
                }
            }

            if (lreslen == NMax)
            {
                int imax = -1;
                double maxqq = mbest.qual;
                for (int i = 0; i < lreslen; i++)
                {
                    double dtqq = lres[i].qual;
                    if (dtqq > maxqq)
                    {
                        maxqq = dtqq;
                        imax = i;
                    }
                }

                // If no stored entry has a larger qual, the candidate is dropped.
                if (imax >= 0)
                    lres[imax] = mbest;
            }
            else
                lres[lreslen++] = mbest;
        }
    }

    class SphMarker
    {
        internal VD3 Ctr;
        internal VD3 SphCtr;
        internal double R;
        internal double disp;
        internal int npt;

        internal int x;
        internal int y;

        internal double spart;
        internal double qual;
        internal double mqual;
        internal double axcoeff;
    }

    /// <summary>
    /// A LinearStat point with L, its squared distance from the reference point, and V, its
    /// curvature value; ToString shows sqrt(L) and the radius 1/(2V).
    /// </summary>
    internal struct VD5                   //for use in Stats
    {
        internal VD3 pt;

        internal double L;
        internal double V;

        public override string ToString()
        {
            return String.Format("( {0:F0} {1:F0} {2:F0} ) L: {3:F0} R: {4:F0}", pt.X, pt.Y, pt.Z, Math.Sqrt(L), 1 / (2 * V));
        }
    }

    /// <summary>
    /// Around a reference surface point, turns each nearby point into the curvature of the sphere
    /// touching the reference point with its center along the reference ray, then picks a
    /// consistent cluster of these values.
    /// </summary>
    class LinearStat
    {
        private        List<VD5> Points;

        private        VD3 CPt;
        private        VD3 Dir;

        private        double umin;
        private        double umax;

        private        int rj_umin;
        private        int rj_umax;
        private        int rj_angle;

        internal LinearStat(VD3 pt)
        {
            Points  = new List<VD5> ();
            CPt     = pt;
            Dir     = pt.Normalize();
        }

        internal int NPoints
        {
            get { return Points.Count; }
        }

        /// <summary>
        /// Converts radius limits into curvature limits through V = 1/(2r), so rmax gives umin and
        /// rmin gives umax.
        /// </summary>
        internal void SetRad(double rmin, double rmax)
        {
            umin = 1.0 / (2.0 * rmax);
            umax = 1.0 / (2.0 * rmin);
        }

        internal void  AddPoint(VD3 pt)
        {
            VD3 dif = pt - CPt;
            double L = dif.Length2();
            if(L == 0.0)
            {
                rj_angle++;
                return;
            }

            // For a sphere of radius r touching CPt with its center along Dir, every point on it
            // satisfies (dif·Dir)/|dif|² = 1/(2r).
            double V = dif.CMul(Dir) / L;

            // Only curvature below umin/2 is rejected, admitting radii up to twice the rmax passed
            // to SetRad.
            if(V < umin / 2)
            {
                rj_umin++;
                return;
            }
            if(V > umax) 
            {
                rj_umax++;
                return;
            }
            // V²L equals the squared cosine between dif and Dir; points whose offset is within 60
            // degrees of the ray are rejected as poorly conditioned.
            if(V*V*L > 0.25)
            {
                rj_angle++;
                return;
            }

            Points.Add(new VD5() { pt = pt, L = L, V = V });
        }

        /// <summary>
        /// Sorts by V, picks the run of npt points with the smallest ratio between its last and
        /// first values, and returns that run's median; disp is half the gap from the median to the
        /// run's largest value.
        /// </summary>
        internal double GetRadMed(int npt, out double disp)
        {
            Points.Sort((x, y) => x.V.CompareTo(y.V));

            int olen = Points.Count;
            int cind = 0;

            if(npt < olen)
            {
                double minobsh = Double.MaxValue;
                // Compares runs of npt + 1 sorted values; with npt ≥ Count, all points form the
                // run.
                for(int i = 0; i < olen - npt; i++)
                {
                    double rab = Points[i + npt].V / Points[i].V;
                    if(rab < minobsh)
                    {
                        minobsh = rab;
                        cind    = i;
                    }
                }

                olen = npt;
            }


            // Median index: with cind = 2 and olen = 4, c1 = 3, med averages V[3] and V[4], and
            // disp = (V[5] - V[3]) / 2.
            int c1 = cind + (olen - 1) / 2;
            double med = 0;
            disp = 0;

            // On an index error the failure is logged and med stays 0, which the caller then turns
            // into an infinite radius.
            try
            {
                med = olen % 2 == 0 ? (Points[c1 + 1].V + Points[c1].V) / 2 : Points[c1].V;
                disp = (Points[cind + olen - 1].V - Points[c1].V) / 2;
            }
            catch (Exception ex)
            {
                LogWin.Default.LogEx.WriteLine("*****Exception {0}", ex);
                LogWin.Default.LogEx.WriteLine("Points.Count {0} c {1} c1 {2} l {3}", Points.Count, cind, c1, olen);
            }

            return med;
        }

        /// <summary>
        /// Adds points within Rlim of the reference point whose curvature is within 2*disp of vmed.
        /// </summary>
        internal void FillSphere(I_findSphere sph, double Rlim, double vmed, double disp)
        {
            Rlim *= Rlim;
            foreach(VD5 vl in Points)
            {
                double pm = Math.Abs(vl.V - vmed);
                if(vl.L < Rlim && pm < 2.0 * disp)
                    sph.AddPoint(vl.pt);
            }
        }

        internal List<VD3> FillSphere(I_findSphere sph, VD3 ctr, double R, double disp)
        {
            // scenter is the sphere's point nearest the origin on the ray through ctr; points must
            // lie within R of it and within 3*disp of the sphere surface.
            VD3 scenter = ctr * (1.0 - R / ctr.Length());
            List<VD3> res = new List<VD3>();
            foreach(VD5 vl in Points)
            {
                VD3 rp = vl.pt;
                if(scenter.Dist(rp) < R && Math.Abs(ctr.Dist(rp) - R) < 3.0 * disp)
                {
                    sph.AddPoint(rp);
                    res.Add(rp);
                }
            }   //foreach(vl)

            return res;
        }
    }

    /// <summary>
    /// Checks how much a set of points near a fitted sphere departs from it: it fits a quadratic in
    /// two tangent coordinates to the radial residuals, rejects outliers and reports anisotropy and
    /// residual spread.
    /// </summary>
    class SphereStat
    {
        private VD3 C;
        private double R;
        private double DR;
        private SQMatr M;
        private double[] L;
        private double[] LL;
        private Matr mr;

        private List<VD3> ptlist;

        internal SphereStat(VD3 ctr, double rad, double disp)
        {
            C = ctr;
            R = rad;
            DR = disp;
            L = new double[7];

            // Builds mr from the unit vector along C, a unit vector perpendicular to it in the XY
            // plane, their cross product and C itself.
            VD3 c = C.Normalize();
            VD3 a;
            VD3 temp = new VD3(-C.Y, C.X, 0);
            a = temp.Normalize();
            VD3 b = c.VecMul(a);

            mr = Matr.FromArray12(new double[] { c.X, c.Y, c.Z, a.X, a.Y, a.Z, b.X, b.Y, b.Z, ctr.X, ctr.Y, ctr.Z });

            ptlist = new List<VD3>();
        }

        /// <summary>
        /// Keeps only points within 3*DR of the sphere surface.
        /// </summary>
        internal void AddPoint(VD3 pt)
        {
            if (Math.Abs(pt.Dist(C) - R) < 3d * DR)
                ptlist.Add(pt);
        }

        private void AddPointToMatrix(VD3 pt)
        {
            SetL(pt);
            M.AddLine(L, 1d);
        }

        /// <summary>
        /// Fills L with the terms y², 2yz, z², y, z, 1 of the point's two tangent coordinates and
        /// the negated radial residual; once LL is solved, it returns the residual left after the
        /// fitted quadratic.
        /// </summary>
        private double SetL(VD3 pt)
        {
            VD3 rt = mr.ApplyInv(ref pt);

            L[0] = rt.Y * rt.Y;
            L[1] = 2d * rt.Y * rt.Z;
            L[2] = rt.Z * rt.Z;

            L[3] = rt.Y;
            L[4] = rt.Z;

            L[5] = 1d;

            double Rres = R - C.Dist(pt);
            L[6] = - Rres;

            if(LL != null)
                for(int i = 0; i < 6; i++)
                    Rres += L[i] * LL[i];

            return Rres;
        }

        internal void GetStat(out double cdiff)
        {
            M.GetBest(L);
            cdiff = MyMath.pyth(L[0] - L[2], L[1]) * R;
        }

        /// <summary>
        /// Two-pass fit: solve, measure the RMS residual, refit with points under three times that
        /// RMS, then report the inliers, their RMS residual and the anisotropy.
        /// </summary>
        internal void  Calculate(out double axdiff, out double statdisp, out List<VD3> lptt)
        {
            M = new SQMatr(6);

            foreach(VD3 pt in ptlist)
                AddPointToMatrix(pt);

            LL = new double[6];

            M.GetBest(LL);

            double avg = 0;
            foreach (VD3 pt in ptlist)
                avg += MyMath.sqr(SetL(pt));
            // avg is the RMS of the first fit's residuals and serves as the outlier scale for both
            // later filters.
            avg = Math.Sqrt(avg / ptlist.Count);

            M = new SQMatr(6);
            
            foreach(VD3 pt in ptlist)
            {
                double lt = SetL(pt);
                if (Math.Abs(lt) < 3 * avg)
                    AddPointToMatrix(pt);
            }

            M.GetBest(LL);

            statdisp = 0;
            lptt = new List<VD3> ();
            foreach(VD3 pt in ptlist)
            {
                double cm = SetL(pt);
                if (Math.Abs(cm) < 3 * avg)
                {
                    statdisp += cm * cm;
                    lptt.Add(pt);
                }
            }

            // Zero when the y² and z² coefficients match and there is no yz term, i.e. when the
            // fitted bulge is rotationally symmetric.
            axdiff = MyMath.pyth(LL[0] - LL[2], LL[1]) * R;

            int ncnt = lptt.Count;
            if (ncnt != 0)
                statdisp = Math.Sqrt(statdisp / ncnt);
        }
    }

    //Search sphere with minimal distance between its center and other points
    class _findSphere : I_findSphere
    {
        SQMatr M;
        double[] line;
        List<VD3> pts;

        VD3 cpt;

        /// <summary>
        /// Fits center and radius by linear least squares in coordinates relative to _cpt, so the
        /// solved center is shifted back by cpt in GetSphere.
        /// </summary>
        internal _findSphere(VD3 _cpt)
        {
            M = new SQMatr(4);
            line = new double[5];
            pts = new List<VD3> ();
            cpt = _cpt;
        }

        #region I_findSphere Members

        public int NPoints
        {
            get
            {
                return pts.Count;
            }
        }

        //Add point at center coordinate system
        //C + 2*(X,Y,Z) + |(X,Y,Z)|^2= F(X,Y,Z)
        //(1, 2x, 2y, 2z, x^2 + y^2 + z^2) * a = f(pt)
        //x, y, z, c = 2x, 2y, 2z, x^2+y^2+z^2
        public void AddPoint(VD3 pt)
        {
            // Stored points are relative to cpt, matching the solved center until it is shifted
            // back.
            pt -= cpt;

            line[0] = 1;
            line[1] = 2 * pt.X;
            line[2] = 2 * pt.Y;
            line[3] = 2 * pt.Z;
            line[4] = pt.X * pt.X + pt.Y * pt.Y + pt.Z * pt.Z;
            M.AddLine(line, 1d);

            pts.Add (pt);
        }

        /// <summary>
        /// Solves the normal equations; line[0] holds R² - |C|² and line[1..3] the relative center;
        /// disp is the RMS distance of the points from the fitted surface.
        /// </summary>
        public bool GetSphere (out VD3 C, out double R, out double disp)
        {
            bool res = M.GetBest(line);
            C = new VD3(); R = disp = 0;
            if(!res)
                return false;

            // A * cx = b  line: cx   x   c       y   z   b    
            //c = 2cx  x = 2cy  2x cy   y^2 xy    yz  xz  yb
            //d = 2cz  y = 2cz  2y cz   xy  x^2   xz  yz  zb
            //2d = a  z = a     2z ca   yz  xz    z^2 x^2 xd
            //0 = b   b = -x^2-y^2-z^2
            //intersection - A*cx=(0,0,0,1)
            // a    c    f 
            // 1   0d    cx      2x
            //0d   1d    cy      2y
            //0d  0d     cz      2z
            // 0   0     y^2    x^2+y^2+z^2

            C = new VD3(line[1], line[2], line[3]);
            // From |p|² = 2p·C + (R² - |C|²), the radius squared is line[0] plus |C|².
            double rlim = line[0] + (line[1] * line[1] + line[2] * line[2] + line[3] * line[3]);
            R = Math.Sqrt(rlim);

            double d = 0;
            int cnt = 0;
            foreach (VD3 pt in pts)
            {
                d += MyMath.sqr(Math.Sqrt(pt.Dist2(C)) - R);
                cnt++;
            }
            disp = Math.Sqrt(d / cnt);
            C = C + cpt;

            return true;
        }

        #endregion
    }

    //Search sphere with minimal distance between input center and other points
    class _findFixedSphere:I_findSphere
    {
        double RT;
        VD3  CT;

        SQMatr M;
        double[] line;
        List<VD3> pts;

        /// <summary>
        /// Fits only the center for the fixed radius r, linearising each point's distance around
        /// the initial center c.
        /// </summary>
        internal _findFixedSphere(double r, VD3 c)
        {
            RT = r;
            CT = c;
            M = new SQMatr(3);
            line = new double[4];
            pts = new List<VD3>();
        }

        #region I_findSphere Members

        public int NPoints
        {
            get
            {
                return pts.Count;
            }
        }

        /// <summary>
        /// Uses u = (CT - pt)/|CT - pt| as the unchanged direction to the center, so |C - pt| ≈
        /// u·(C - pt) = RT gives the linear row u·C = RT + u·pt.
        /// </summary>
        public void AddPoint(VD3 pt)
        {
            double R = Math.Sqrt(pt.Dist2(CT));

            //k = (Xc - X) / sqrt ( (Xc - X)^2 + (Yc - Y)^2 + (Zc - Z)^2 )
            double k = (CT.X - pt.X) / R;
            line[0] = k;

            //m = (Yc - Y) / sqrt ( (Xc - X)^2 + (Yc - Y)^2 + (Zc - Z)^2 )
            double m = (CT.Y - pt.Y) / R;
            line[1] = m;

            //n = (Zc - Z) / sqrt ( (Xc - X)^2 + (Yc - Y)^2 + (Zc - Z)^2 )
            double n = (CT.Z - pt.Z) / R;
            line[2] = n;

            //r = rk*sphere.X + rm*sphere.Y +rn*sphere.Z + 
            //  + (X*(Xc - X) + Y*(Yc - Y) + Z*(Zc - Z)) / sqrt ( (Xc - X)^2 + (Yc - Y)^2 + (Zc - Z)^2 )
            double z = RT + (pt.X * (CT.X - pt.X) + pt.Y * (CT.Y - pt.Y) + pt.Z * (CT.Z - pt.Z)) / R;
            line[3] = z;

            M.AddLine(line, 1d);
            pts.Add(pt);
        }

        /// <summary>
        /// The three solved values are the absolute center; R stays RT and disp is the RMS radial
        /// deviation of the added points.
        /// </summary>
        public bool GetSphere(out VD3 C, out double R, out double disp)
        {
            bool res = M.GetBest(line);
            C = new VD3(); R = disp = 0;
            if(!res)
                return false;
            
            R = RT;
            C = new VD3(line[0], line[1], line[2]);

            double d = 0;
            int cnt = 0;
            foreach(VD3 pt in pts)
            {
                d += MyMath.sqr(Math.Sqrt(pt.Dist2(C)) - R);
                cnt++;
            }
            disp = Math.Sqrt(d / cnt);

            return true;
        }

        #endregion
    }
}

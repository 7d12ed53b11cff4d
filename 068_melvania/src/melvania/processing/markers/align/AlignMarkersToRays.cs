/*
 * Finds a transform that places scanned markers onto observed rays, each ray being an origin and a
 * direction. The Align overloads turn their inputs into VD6 rays and pass them to the main Align.
 * That method filters the scanned markers, pairs markers with rays through
 * ConstellationSpherical.GetCorr, and meets each paired ray with a sphere of the marker's radius
 * around the mean ray origin. DoSmartAlign fits an initial transform from those points, and
 * ImproveTrans then refines it in five passes. Each pass matches rays to transformed markers
 * within an angular limit, lowers that limit, and solves a linear least-squares system for a small
 * rotation and translation. AlignPairs runs the same refinement with fixed index pairing, starting
 * from the identity.
 */
using System;
using System.Collections.Generic;
using melvania.lib.Gen;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.processing.markers.search;
namespace melvania.processing.markers.align
{
	public class AlignMarkersToRays
	{
	    /// <summary>
	    /// Every direction in rays becomes a ray starting at ctr.
	    /// </summary>
	    public static Matr Align(VD3[] rays, List<MarkerAA> mrksFromScan, VD3 ctr, double maxerr, double maxangerr, out int lcorr)
	    {
            List<VD6> rays6 = new List<VD6>();
            foreach(VD3 ray in rays)
                rays6.Add(new VD6(ctr, ray));
            return Align(rays6, mrksFromScan, maxerr, maxangerr, out lcorr);
	    }

        public static Matr Align(MarkerInPic[] mrks, GridRect grect, List<MarkerAA> mrksFromScan, VD3 ctr, double maxerr, double maxangerr, out int lcorr)
	    {
	        double DefRadius = 1.0;
            // The image markers become 3D points with radius 1. Each point is then used as the
            // direction of a ray from ctr.
            List<MarkerAA> raysAA = SearchMarkersInImage.GetPoints(mrks, grect, DefRadius);
	        List<VD6> rays6 = raysAA.ConvertAll(delegate(MarkerAA x) { return new VD6(ctr, x.Point3D); });
	        return Align(rays6, mrksFromScan, maxerr, maxangerr, out lcorr);
	    }

        public static Matr Align(List<VD6> rays, List<MarkerAA> mrksFromScan, 
                                double maxerr, double maxangerr, out int lcorr)
        {
            VD3 avg_orig = AvgOrig(rays);
            LogWin.Default.LogEx.WriteLine("in pic:{0}, in scan:{1}, ctr={2}", rays.Count, mrksFromScan.Count, avg_orig);
            List<VD3> _mrks = new List<VD3>();
            foreach (MarkerAA mrk in mrksFromScan)
            {
                VD3 pt = mrk.Point3D;
                // Z over length is the cosine of the angle from the +Z axis. Markers are kept only
                // when it is below 0.87, an angle above about 29.5 degrees. A zero-length point
                // gives NaN, which fails the test and is dropped.
                double lxy = pt.Z / pt.Length();
                if (lxy < 0.87)
                    _mrks.Add(pt);
            }
            List<VD3> rds = rays.ConvertAll(delegate(VD6 x) { return x.Dir; });
            // Each row of pairs holds (index into _mrks, index into rays).
            int[,] pairs = ConstellationSpherical.GetCorr(_mrks, rds, 20, maxerr, maxangerr);
            List<VD3> ppmrks = new List<VD3>();
            List<VD3> pprays = new List<VD3>();
            for (int i = 0; i < pairs.GetLength(0); i++)
            {
                VD3 ppm = _mrks[pairs[i, 0]];
                double len = ppm.Length();
                // Turns the ray into a 3D point at the marker's distance from the mean origin, so
                // the initial fit has point-to-point pairs.
                VD3 pr = ClosestPoint(rays[pairs[i, 1]], len, avg_orig);
                ppmrks.Add(ppm);
                pprays.Add(pr);
            }
            double lerr;
            // A null result ends the alignment with lcorr set to 0.
            Matr trans = MarkersAlign.DoSmartAlign(pprays.ToArray(), ppmrks.ToArray(), true, out lcorr, out lerr);
            if (trans == null)
            {
                LogWin.Default.LogEx.WriteLine("Can't align");
                lcorr = 0;
                return null;
            }
            LogWin.Default.LogEx.WriteLine("maxerr={0},NPairs={1},LCorr={2}", lerr, pairs.GetLength(0), lcorr);
            // limit starts at maxerr, and ImproveTrans can only lower it.
            double limit = maxerr;
            // Runs five fixed refinement passes. Any pass with fewer than three matches makes the
            // whole alignment return null.
            for (int iter = 0; iter < 5; iter++)
            {
                trans.Print(LogWin.Default.LogEx);
                trans = ImproveTrans(trans, rays, _mrks, false, ref limit);
                if (trans == null)
                    return null;
            }
            return trans;
        }

        /// <summary>
        /// The mean of all ray origins.
        /// </summary>
        static VD3 AvgOrig(List<VD6> rays)
        {
            VD3 ctr_all = VD3.Zero;
            foreach (VD6 ray in rays)
                ctr_all += ray.Point;
            VD3 ctr = ctr_all * (1.0 / rays.Count);
            return ctr;
        }

        /// <summary>
        /// Moves each marker along the line from ctr so it lies at distance R from ctr, keeping its
        /// name. A marker exactly at ctr would divide by zero.
        /// </summary>
        static List<MarkerAA> NormalizeMrkList(List<MarkerAA> mrksFromScan, double R, VD3 ctr)
        {
            List<MarkerAA> norms = new List<MarkerAA>();
            foreach (MarkerAA mrk in mrksFromScan) 
            {
                VD3 pt = mrk.Point3D - ctr;
                double ln = R / pt.Length();
                pt = pt * ln + ctr;
                norms.Add(new MarkerAA(mrk.Name, pt.X, pt.Y, pt.Z, MarkerType.Rectangular));
            }
            return norms;
        }
        
        /// <summary>
        /// The points are named "$" + index so they can be told apart by index.
        /// </summary>
        static List<MarkerAA> NormalizeRaysList(List<VD6> rays, double R, VD3 ctr)
        {
            List<MarkerAA> norms = new List<MarkerAA>();
            int index = rays.Count;
            for( int i=0; i<index; i++)
            {
                VD3 pt = ClosestPoint(rays[i], R, ctr);
                string name = String.Concat("$", i);
                norms.Add(new MarkerAA(name, pt.X, pt.Y, pt.Z, MarkerType.Rectangular));
            }
            return norms;
        }

        /// <summary>
        /// Solves |p0 + t*dir| = R for t, treating dir as unit length because the t² coefficient is
        /// taken as 1. It takes the larger root, where the ray leaves the sphere. For example, p0 =
        /// 0 and R = 5 give a2 = 0, a0 = -25, d2 = 25 and t = 5. A ray that misses the sphere
        /// returns a default VD3, not a point relative to ctr.
        /// </summary>
        static VD3 ClosestPoint(VD6 ray, double R, VD3 ctr)
        {
            VD3 p0 = ray.Point - ctr;
            VD3 dir = ray.Dir;
            double a2 = p0.CMul(dir);
            double a0 = p0.Length2() - R * R;
            double d2 = a2 * a2 - a0;
            if (d2 < 0.0)
                return new VD3();
            d2 = -a2 + Math.Sqrt(d2);
            return ray.Point + dir * d2;
        }

        static double AvgDist(List<MarkerAA> _mrks, VD3 _ctr)
        {
            double _dist = 0.0;
            int cnt = 0;
            foreach(MarkerAA mrk in _mrks)
            {
                _dist += mrk.Point3D.Dist(_ctr);
                cnt++;
            }
            // An empty list gives 0/0, which is NaN.
            return _dist / (double) cnt;
        }
        
	    /// <summary>
	    /// Makes two passes over the rays using the same matching rule. The first pass gathers
	    /// angular errors to shrink limit; the second builds the least-squares system. When pairs
	    /// is true, ray i is matched with marker i. Otherwise each ray takes the transformed marker
	    /// with the smallest angular error. Returns null if fewer than three rays match in either
	    /// pass.
	    /// </summary>
	    static Matr ImproveTrans(Matr trans, List<VD6> rays, List<VD3> mrks, bool pairs, ref double limit)
        {
            // transform markers using current transformation
            List<VD3> _marks_src = mrks.ConvertAll(trans.Apply1);
            // get error statistics
            double s2 = 0, s22 = 0;
            int N2 = 0;
            List<double> errs = new List<double>();
            for (int i = 0; i < rays.Count; i++)
            {
                VD6 ray = rays[i];
                double d;
                VD3 ort;
                double erang;
                VD3 mp;
                if (pairs)
                {
                    mp = _marks_src[i];
                    d = DistToRay(mp, ray, limit, out ort, out erang);
                }
                else
                {
                    d = GetBestPoint(ray, _marks_src, limit, out mp, out ort, out erang);
                }
                if (d >= 0.0)
                {
                    s2 += d * d;
                    s22 += erang * erang;
                    N2++;
                    errs.Add(erang);
                }
            }
            if (N2 < 3)
                return null;
            // recalculate best iteration limit
            errs.Sort();
            // New limit = min(limit, max(2.5 × median error, 0.005)), so it never grows. For
            // example, a median of 0.01 with limit 0.05 gives 0.025, and a median of 0.001 is held
            // at 0.005.
            limit = Math.Min(limit, Math.Max(errs[N2 / 2] * 2.5, 0.005));
            // prepare quadric form
            SQMatr sq = new SQMatr(6);
            double[] lin = new double[7];
            int N = 0;
            for (int i = 0; i < rays.Count; i++)
            {
                VD6 ray = rays[i];
                double d;
                VD3 ort, mp;
                double erang;
                if (pairs)
                {
                    mp = _marks_src[i];
                    d = DistToRay(mp, ray, limit, out ort, out erang);
                }
                else
                {
                    d = GetBestPoint(ray, _marks_src, limit, out mp, out ort, out erang);
                }
                if (d >= 0.0)
                {
                    // Adds two rows per match. The row along ort asks the point to move by -d
                    // toward the ray. The row along Dir × ort asks for no sideways motion, so both
                    // directions perpendicular to the ray are constrained.
                    VD3 ort1 = ray.Dir.VecMul(ort);
                    SetLine(lin, mp, ort, -d);
                    sq.AddLine(lin, 1.0);
                    SetLine(lin, mp, ort1, 0.0);
                    sq.AddLine(lin, 1.0);
                    ++N;
                }
            }
            if (N < 3)
                return null;
            sq.GetBest(lin);
            // The solved rotation terms are halved and used as the quaternion's vector part with
            // scalar 1, the small-angle form.
            Matr rot = Matr.FromQuaternion(lin[3] / 2.0, lin[4] / 2.0, lin[5] / 2.0, 1.0);
            rot.AddDisplacement(new VD3(lin[0], lin[1], lin[2]));
            // The correction is composed onto the current transform, so each pass refines the
            // previous one.
            trans = trans * rot;
            return trans;
        }

        /// <summary>
        /// rays[i] is paired with mrks[i]. maxerr is a value parameter, so the ref updates inside
        /// do not reach the caller. Returns null when any pass has fewer than three pairs within
        /// the limit.
        /// </summary>
        public static Matr AlignPairs(List<VD6> rays, List<VD3> mrks, double maxerr)
        {
            Matr mtrans = Matr.Identity;
            for (int iter = 0; iter < 5; iter++)
            {
                mtrans = ImproveTrans(mtrans, rays, mrks, true, ref maxerr);
                if (mtrans == null)
                    return null;
             }
         return mtrans;
        }

        /// <summary>
        /// Keeps the point whose angular error is smallest and strictly below limit. Returns -1
        /// when no point qualifies, which callers treat as no match.
        /// </summary>
        static double GetBestPoint(VD6 ray, List<VD3> pts, double limit, 
                            out VD3 bestpt, out VD3 ort, out double abest)
        {
            ort = bestpt = ort = new VD3();
            abest = limit;
            double bestdist = -1;
            for (int i = 0; i < pts.Count; i++)
            {
                VD3 ort1;
                double erang;
                double dist = DistToRay(pts[i], ray, limit, out ort1, out erang);
                if (dist < 0.0)
                    continue;
                if (erang >= abest)
                    continue;
                abest = erang;
                bestdist = dist;
                bestpt = pts[i];
                ort = ort1;
            }
            return bestdist;
        }

        /// <summary>
        /// xint is the projection of the point onto Dir, treated as unit length. Points at or
        /// behind the ray origin give -1. rint is the perpendicular distance, and the point is
        /// rejected when rint/xint &gt; limit, so limit acts as the tangent of a cone. For a ray
        /// along +Z from the origin and the point (3, 0, 4): xint = 4, rint = 3 and aerr = 0.75.
        /// ort is the unit vector from the ray to the point.
        /// </summary>
        public static double DistToRay(VD3 pt, VD6 ray, double limit, out VD3 ort, out double aerr)
        {
            ort = new VD3();
            aerr = -1.0;
            VD3 pr = pt - ray.Point;
            double xint = ray.Dir.CMul(pr);
            if (xint <= 0.0)
                return -1.0;
            pr -= ray.Dir * xint;
            double rint = pr.Length();
            if (rint > xint * limit)
                return -1.0;
            ort = pr * (1.0 / rint);
            aerr = rint / xint;
            return rint;
        }

        /// <summary>
        /// Fills one row: dir as the translation coefficients, then dir × pt as the rotation
        /// coefficients, then the target value scpr.
        /// </summary>
        static void SetLine(double[] L, VD3 pt, VD3 dir, double scpr)
        {
            double nx = dir.X, ny = dir.Y, nz = dir.Z;
            L[0] = nx;
            L[1] = ny;
            L[2] = nz;
            L[3] = pt.Z * ny - pt.Y * nz;
            L[4] = pt.X * nz - pt.Z * nx;
            L[5] = pt.Y * nx - pt.X * ny;
            L[6] = scpr;
        }
    }
}

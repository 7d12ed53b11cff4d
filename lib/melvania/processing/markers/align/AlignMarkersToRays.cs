/*
 * Finds a transform that carries scan marker positions onto observed rays, each ray being an
 * origin and a direction. Align builds the rays, takes their mean origin as a centre, drops scan
 * markers near the +Z axis, and gets marker-ray index pairs from ConstellationSpherical.GetCorr.
 * Each matched ray is cut with a sphere about the centre whose radius is the marker's distance
 * from the coordinate origin, and DoSmartAlign fits an initial transform to these point pairs.
 * ImproveTrans then refines it in five rounds: it matches rays to transformed markers by angular
 * error, tightens the angular limit, and solves a six-unknown linear system for a small rotation
 * and translation. AlignPairs runs the same refinement on fixed ray-marker pairs, starting from
 * the identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.processing.markers.search;
using melvania.lib.Gen;
using melvania.processing.markers;


namespace melvania.processing.markers.align
{
    public class AlignMarkersToRays
    {
        static Converter<VD6, VD3> at;
        public static Matr Align(VD3[]rays,List<MarkerAA> mrksFromScan,VD3 ctr,double maxerr,double maxangerr,out int lcorr)
        {
            List<VD6> lrays = new List<VD6>();
            // Every ray starts at ctr; each entry of rays serves as a direction.
            foreach (VD3 ray in rays) lrays.Add(new VD6(ctr,ray));
            return Align(lrays, mrksFromScan, maxerr, maxangerr,out lcorr);
        }

        public static Matr Align(MarkerInPic[] mrks, GridRect grect,
                        List<MarkerAA> mrksFromScan, VD3 ctr, double maxerr, double maxangerr, out int lcorr)
        {
            List<MarkerAA> mm = SearchMarkersInImage.GetPoints(mrks, grect, 1);
            // Rays run from ctr, with each image marker's Point3D used as the ray direction as it
            // stands.
            List<VD6> rays = mm.ConvertAll<VD6>(delegate(MarkerAA x) { return new VD6(ctr, x.Point3D); });
            return Align(rays, mrksFromScan, maxerr, maxangerr, out lcorr);
        }
        public static Matr Align(List<VD6> rays,List<MarkerAA> mrksFromScan,double maxerr,double maxangerr, out int lcorr)
        {
            VD3 ctr = AvgOrig(rays);   // the single point, may be calculated more robust way
            LogWin.Default.LogEx.WriteLine("in pic:{0}, in scan:{1}, ctr={2}", rays.Count, mrksFromScan.Count, ctr);
            List<VD3> mrksv = new List<VD3>();
            foreach (MarkerAA m in mrksFromScan)
            {
                VD3 v = m.Point3D;
                // cos is the cosine of the angle to the +Z axis, so cos < 0.87 keeps markers more
                // than about 30 degrees from it; a marker at the origin gives NaN and is dropped.
                double cos = v.Z / v.Length();  // threshold for angle with the vertical axis
                if (cos < 0.87) mrksv.Add(v);        // horisontal - may not be used because of accuracy issues
            }
            List<VD3> raysv = rays.ConvertAll<VD3>(delegate(VD6 x) { return x.Dir; });
            // Each row of cr pairs an index into mrksv (column 0) with an index into rays and
            // raysv (column 1), which share order.
            int [,]cr= ConstellationSpherical.GetCorr(mrksv, raysv, 20, maxerr, maxangerr);

            List<VD3> mline = new List<VD3>();
            List<VD3> rline = new List<VD3>();
            for (int i = 0; i < cr.GetLength(0); i++)
            {
                VD3 mrk = mrksv[cr[i, 0]];
                // R is measured from the coordinate origin, while the ray is cut with a sphere
                // about ctr.
                double R = mrk.Length();
                VD3 pt = ClosestPoint(rays[cr[i, 1]], R, ctr);
                mline.Add(mrk);
                rline.Add(pt);
            }

            double err1;
            // The initial fit uses only the correspondence points; lcorr is set here and is not
            // changed by the refinement.
            Matr mtrans0 = MarkersAlign.DoSmartAlign(rline.ToArray(), mline.ToArray(), true, out lcorr,out err1);
            if (mtrans0 == null)
            {
                LogWin.Default.LogEx.WriteLine("Can't align");
                lcorr = 0;
                return null;
            }

            LogWin.Default.LogEx.WriteLine("maxerr={0},NPairs={1},LCorr={2}", err1, cr.GetLength(0), lcorr);
            double limit = maxerr;
            // Five refinement rounds, each of which may shrink limit; the first failed round ends
            // the alignment with null.
            for (int i = 0; i < 5; i++)
            {
                mtrans0.Print(LogWin.Default.LogEx);
                mtrans0 = ImproveTrans(mtrans0, rays, mrksv, false,ref limit);
                if (mtrans0 == null) return null;
            }
            return mtrans0;
        }

        private static VD3 AvgOrig(List<VD6> rays)
        {
            VD3 ret = VD3.Zero;
            foreach (VD6 ray in rays) ret += ray.Point;
            return ret * (1.0 / rays.Count);
        }
        static List<MarkerAA> NormalizeMrkList(List<MarkerAA> mrksFromScan,double R,VD3 ctr)
        {
            List<MarkerAA> ret = new List<MarkerAA>();
            foreach (MarkerAA mrk in mrksFromScan)
            {
                VD3 v = mrk.Point3D-ctr;
                double k = R / v.Length();
                v = v * k + ctr;
                ret.Add(new MarkerAA(mrk.Name, v.X, v.Y, v.Z, MarkerType.Rectangular));
            }
            return ret;
        }
        static List<MarkerAA> NormalizeRaysList(List<VD6> rays, double R,VD3 ctr)
        {
            List<MarkerAA> ret = new List<MarkerAA>();
            int ngoodpt = rays.Count;
            for (int i = 0; i < ngoodpt; i++)
            {
                VD3 v = ClosestPoint(rays[i],R,ctr);
                string nm = "$" + i;
                ret.Add(new MarkerAA(nm, v.X, v.Y, v.Z, MarkerType.Rectangular));
            }
            return ret;
        }
        /// <summary>
        /// Solves |r0 + D n| = R for D, which holds for a unit Dir, and takes the larger root, the
        /// forward crossing when the ray origin is inside the sphere. Example: ctr and ray origin
        /// at 0, n=(0,0,1) and R=5 give cpr=0, r2=-25, D=5 and the point (0,0,5).
        /// </summary>
        static VD3 ClosestPoint(VD6 ray,double R, VD3 ctr)
        {   // point crossing ray with the target sphere
            VD3 r0 = ray.Point-ctr;
            VD3 n=ray.Dir;

            double cpr=r0.CMul(n);
            double r2=r0.Length2()-R*R;
            double D = cpr * cpr - r2;
            // When the ray misses the sphere, a default VD3 is returned.
            if (D < 0) return new VD3();
            D = -cpr + Math.Sqrt(D);
            return ray.Point + n * D;
        }
        static double AvgDist(List<MarkerAA> _mrks,VD3 _ctr)
        {
            double ret = 0;
            int ncnt = 0;
            foreach (MarkerAA m in _mrks)
            {
                ret += m.Point3D.Dist(_ctr);
                ncnt++;
            }
            // An empty list gives 0/0, which is NaN for doubles.
            return ret / ncnt;
        }
        static Matr ImproveTrans(Matr trans, List<VD6> rays, List<VD3> mrks, bool pairs,ref double limit)
        {   // rays, scanned
            // Markers are moved by the current transform, so all matching below happens in the
            // rays' frame.
            List<VD3> pts = mrks.ConvertAll<VD3>(trans.Apply1);
            double disterr = 0;
            double deverr = 0;
            int ngood = 0;
            List<double> devs = new List<double>();
            for (int i = 0; i < rays.Count; i++)
            {
                VD6 ray = rays[i];
                // In pairs mode marker i belongs to ray i, so pts needs at least rays.Count
                // entries; otherwise each ray takes the transformed marker closest to it in angle.
                if (pairs)
                {
                    VD3 pt = pts[i];
                    VD3 ort;
                    double aerr;
                    double dist = AlignMarkersToRays.DistToRay(pt, ray, limit, out ort, out aerr);
                    if (dist < 0)
                    {
                        continue;
                    }
                    disterr += dist*dist;
                    deverr += aerr * aerr;
                    ngood++;
                    devs.Add(aerr);
                }
                else
                {
                    VD3 bestpt,ort;
                    double aerr;
                    double dist = GetBestPoint(ray, pts,limit, out bestpt,out ort,out aerr);
                    if (dist < 0) continue;
                    disterr += dist*dist;
                    deverr += aerr * aerr;
                    ngood++;
                    devs.Add(aerr);
                }
            }
            // With fewer than three accepted rays the refinement gives up.
            if (ngood < 3)
            {


                return null;
            }
            devs.Sort();
            // The new limit is 2.5 times the median angular error, at least 0.005, and never above
            // the old one: a median of 0.004 gives 0.01, so a limit of 0.02 drops to 0.01.
            limit = Math.Min(limit, Math.Max(devs[ngood / 2] * 2.5, .005));
            SQMatr ls76 = new SQMatr(6);
            double[] eq76 = new double[7];
            int ngood1 = 0;
            // The second pass matches again with the tightened limit, so rays accepted above may
            // now be rejected.
            for (int i = 0; i < rays.Count; i++)
            {
                VD6 ray = rays[i];
                double dist;
                VD3 pt;
                VD3 ort;
                double aerr;
                if (pairs)
                {
                    dist = AlignMarkersToRays.DistToRay(pts[i], ray, limit, out ort, out aerr);
                    pt = pts[i];
                }
                else
                {
                    dist = GetBestPoint(ray, pts,limit, out pt,out ort,out aerr);
                }
                if (dist < 0) continue;

                // Each ray gives two equations: along ort, the point should move by -dist, which
                // puts it on the ray; along ta = Dir × ort, perpendicular to both, it should not
                // move.
                VD3 ta = ray.Dir.VecMul(ort);
                SetLine(eq76, pt, ort, -dist);
                ls76.AddLine(eq76,1);  // distancce
                SetLine(eq76, pt, ta, 0);
                ls76.AddLine(eq76, 1);  // the direction
                ngood1++;
            }
            if (ngood1 < 3)
            {
                return null;
            }
            ls76.GetBest(eq76);
            // Unknowns 0-2 are the translation and 3-5 the rotation; halving the rotation parts
            // and using 1 as the scalar part gives a quaternion for a small rotation.
            Matr dtrans = Matr.FromQuaternion(eq76[3] / 2, eq76[4] / 2, eq76[5] / 2, 1);
            dtrans.AddDisplacement(new VD3(eq76[0], eq76[1], eq76[2]));
            trans *= dtrans;
            return trans;
        }
        public static Matr AlignPairs(List<VD6> rays, List<VD3> mrks, double maxerr)
        {   // pairs: correspondent rays and marker
            // Starting from the identity; maxerr is a value parameter, so the limit tightened by
            // ImproveTrans does not reach the caller.
            Matr trans = Matr.Identity;
            for (int i = 0; i < 5; i++)
            {
                trans = ImproveTrans(trans, rays, mrks, true, ref maxerr);
                if (trans == null) return null;
            }
            return trans;
        }
        private static double GetBestPoint(VD6 ray, List<VD3> pts,double limit,out VD3 bestpt,out VD3 ort,out double abest)
        {
            double best = -1;
            bestpt=ort = new VD3();
            // abest starts at limit, so a point is taken only when its angular error is strictly
            // below limit; if none qualifies, -1 is returned and bestpt and ort stay default.
            abest = limit;
            for (int i = 0; i < pts.Count; i++)
            {
                VD3 orti;
                double aerri;
                double disti = DistToRay(pts[i], ray, limit,out orti,out aerri);
                if (disti < 0) continue;
                if (aerri < abest)
                {
                    abest = aerri;
                    best = disti;
                    bestpt = pts[i];
                    ort = orti;
                }
            }
            return best;
        }
        public static double DistToRay(VD3 pt, VD6 ray, double limit,out VD3 ort,out double aerr)
        {   // distance between single point and the ray; limit is relative to the distance to ray
            ort = new VD3();
            aerr = -1;
            VD3 rp = pt - ray.Point;
            // cpr is the distance along the ray, with Dir taken as unit; points at or behind the
            // ray origin are rejected.
            double cpr = ray.Dir.CMul(rp);
            if (cpr <= 0) return -1;
            rp -= ray.Dir * cpr;
            double L = rp.Length();
            // L/cpr is the tangent of the angle between the ray and the point: a point 10 along
            // and 1 aside gives 0.1, accepted when limit is at least 0.1.
            if (L > cpr * limit) return -1;
            ort = rp * (1 / L);  // unit direction from ray to point
            aerr = L / cpr; // angle error
            return L;
        }
        /// <summary>
        /// L[0..2] is dir and L[3..5] is the cross product dir × pt, the coefficients of a small
        /// translation and a small rotation in pt's movement along dir; L[6] is the right-hand
        /// side.
        /// </summary>
        private static void SetLine(double[]L, VD3 pt, VD3 dir, double scpr)
        {
            double x = dir.X;
            double y = dir.Y;
            double z = dir.Z;
            L[0] = x; L[1] = y; L[2] = z;
            L[3] = pt.Z * y - pt.Y * z;
            L[4] = pt.X * z - pt.Z * x;
            L[5] = pt.Y * x - pt.X * y;
            L[6] = scpr;
        }
    }
}

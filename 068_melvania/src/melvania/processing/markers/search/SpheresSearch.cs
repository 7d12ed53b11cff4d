using System;
using System.Collections.Generic;
using System.Linq;

using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.geo;
using norlania.lib.geo.map.proj;
using melvania.lib;
using melvania.lib.Gen;
using melvania.processing.tex;

namespace melvania.processing.markers.search
{
    public class SpheresSearch
    {
        public double RMin = 15000;
        public double RMax = 250000;
        public bool UseCenter=true;
        public double QLim = 0.05;
        private int MaxNLines = 300;
        private int NX;
        private int NY;
        private double HStep;
        private double VStep;
        private IAmpDistRaster Arr;
        VD3[][] Lines;
        private int idx0;
        private int idx1;
        public MarkerAA[] Search(IAmpDistRaster _dat, int _nmax)
        {
            double axcflim = 0.4;
            NX = _dat.NX;
            NY = _dat.NY;
            HStep = _dat.HStep;
            VStep = _dat.VStep;
            Arr = _dat;
            NMax = _nmax;
            lres = new SphMarker[NMax];
            lreslen = 0;
           
            Lines = new VD3[Math.Min(NX, MaxNLines)][];
            idx0 = 0;
            idx1 = Lines.Length;
            for (int x = 0; x < Lines.Length; x++)
            {
                Lines[x] = new VD3[NY];
                SetLine(x);
            }
            int mnx = NX - 1,
                mny = NY - 1;
            for (int i = 1; i < mnx; i++)
            {
                LogWin.SetProgressAndStatus(i, NX, "Marker Search");
                if (i >= idx0 + MaxNLines / 2 && idx1 < NX) RotateBuf();
                for (int j = 1; j < mny; j++)
                    if (Arr.qset(i - 1, j) && Arr.qset(i + 1, j) && Arr.qset(i, j) && Arr.qset(i, j - 1) && Arr.qset(i, j + 1))
                    {
                        int p = Arr.Dist(i, j);
                        if (p <= Arr.Dist(i - 1, j) && p <= Arr.Dist(i + 1, j) && p <= Arr.Dist(i, j - 1) && p <= Arr.Dist(i, j + 1))
                        {
                            double hstp = HStep * Math.Abs(MyMath.SinFromUnits(Arr.Mirr(i, j)));
                            double th = 0.5;
                            double r = RMin * th;
                            double t = r / p * 42722829.72352698;
                            double rx = t / hstp;
                            double ry = t / VStep;
                            double sc = Math.Min(Math.Min(rx, ry) / 1.5, Math.Max(rx, ry) / 3.5);
                            if (sc < 1)
                            {
                                rx /= sc;
                                ry /= sc;
                                r /= sc;
                            }
                            if (r > 2 * RMax) continue;
                            int mh = Arr.Mirr(i, j);
                            int pn = Arr.Pan(i, j);
                            int imx = (int)rx,
                                jmx = (int)ry;
                            double q = rx * rx * ry * ry;
                            bool tdone = true;
                            for (int io = Math.Max(idx0, i - imx); tdone && io <= i + imx && io < idx1; io++)
                            {
                                for (int jo = Math.Max(j - jmx, 0); jo <= j + jmx && jo < NY; jo++)
                                    if (Arr.qset(io, jo))
                                    {
                                        double u = MyMath.sqr((io - i) * ry) + MyMath.sqr((jo - j) * rx);
                                        if (u <= q)
                                            if (Arr.Dist(io, jo) < p)
                                            {
                                                tdone = false;
                                                break;
                                            }
                                    }
                            }
                            if (tdone)
                            {
                                VD3 normavg = GetNormAvg(i - idx0, j);
                                p = (int)normavg.Length();
                                LinearStat lstat = new LinearStat(normavg);
                                lstat.SetRad(RMin / 2, 2 * RMax);
                                double rmloc = 0;

                                double disploc = 0,
                                    disp = 0;
                                double axCf = 0;
                                double med = 0;

                                int np = 0,
                                    nps = 0;
                                do
                                {
                                    t = r / p * 42722829.72352698;
                                    double rx1 = t / hstp;
                                    double ry1 = t / VStep;
                                    imx = (int)rx1;
                                    jmx = (int)ry1;
                                    q = rx1 * rx * ry1 * ry; // major*minor axis^2
                                    for (int io = Math.Max(idx0, i - imx); io <= i + imx && io < idx1; io++)
                                    {
                                        for (int jo = Math.Max(j - jmx, 0); jo <= j + jmx && jo < NY; jo++)
                                        {
                                            if (!Arr.qset(io, jo)) continue;
                                            double u = MyMath.sqr((io - i) * ry) + MyMath.sqr((jo - j) * rx);
                                            if (u > q) continue;
                                            if (u <= rmloc) continue;
                                            np++;
                                            lstat.AddPoint(Lines[io - idx0][jo]);
                                        }
                                    }
                                    if (np < 6) break;
                                    nps = Math.Min(np / 2, np / 4 + 4);
                                    if (lstat.NPoints < nps) break;
                                    med = lstat.GetRadMed(nps, out disploc);
                                    disp = 1.0 / (2 * med); ;
                                    axCf = disploc / med;
                                    if (disp <= r * 1.1 || disp > 2 * RMax) break;
                                    r = disp;
                                    rmloc = q;
                                } while (true);
                                if (disp < RMin / 2) continue;
                                if (disp > 2 * RMax) continue;
                                if (axCf > axcflim) continue;
                                double _r = disp;
                                disp = Math.Min(RMax, Math.Max(RMin, disp));
                                VD3 C = normavg * (1 + disp / p);
                                I_findSphere findsph;
                                if (RMin != RMax) findsph = new _findSphere(C);
                                else findsph = new _findFixedSphere(disp, C);
                                lstat.FillSphere(findsph, disp, med, disploc);
                                bool tres = findsph.GetSphere(out C,out disp,out disploc);
                                LogWin.Default.Log.WriteLine("C={0}, R={1}, Disp={2}, RMin={3}, RMax={4}", C.Length(), disp, disploc, RMin, RMax);
                                if (tres && disploc <= disp / 16 && disp >= RMin / 2 && disp <= 2 * RMax)
                                {
                                    double axcoeff = 0, disp2 = 0;
                                    int sph_npt = 0;
                                    int phase = 0;
                                    for (int kk = 0; kk < 2; kk++)
                                    {
                                        phase = 0;
                                        if (RMin != RMax) findsph = new _findSphere(C);
                                        else findsph = new _findFixedSphere(RMin, C);
                                        List<VD3> ptlist = lstat.FillSphere(findsph, C, disp, disploc);
                                        if (ptlist.Count < nps) break;
                                        phase++;
                                        bool thl = findsph.GetSphere(out C, out disp, out disploc);
                                        if (disp < RMin / 2 || disp > 2 * RMax || !thl) break;
                                        phase++;
                                        SphereStat sl = new SphereStat(C, disp, disploc);
                                        foreach (VD3 pt in ptlist) sl.AddPoint(pt);
                                        sl.Calculate(out axcoeff, out disp2, out ptlist);
                                        sph_npt = ptlist.Count;
                                        if (sph_npt < nps) break;
                                        phase++;
                                        if (RMin != RMax) findsph = new _findSphere(C);
                                        else findsph = new _findFixedSphere(RMin, C);
                                        foreach (VD3 pt in ptlist) findsph.AddPoint(pt);
                                        thl = findsph.GetSphere(out C, out disp, out disploc);
                                        if (disp < RMin / 2 || disp > 2 * RMax || !thl) break;
                                        phase++;
                                    }
                                    double spart = sph_npt *4.0 / np;
                                    double sisp = disp != 0 && spart != 0 ? disploc / disp / Math.Sqrt(spart) : 0;
                                    double mqual = Math.Max((disp2 / disp) / axcflim, axcoeff);
                                    LogWin.Default.Log.WriteLine("Sphere candidate found({13}): x: {0} y: {1} rv: {2} pan: {3:F3} mirr: {4:F3} Rad0: {5:F0} errcf0: {6:F6} npp: {7} spart: {8:F3} R: {9:F0} disp: {10:F0} err1: {14:F6} axdiff: {11:F6} disp2: {12:F3} disp2/R: {15:F6} disp2/R/DispCf: {16:F6}", i, j, jmx, pn / 745654.0444444445, mh / 745654.0444444445, _r, axCf, sph_npt, spart, disp, disploc, axcoeff, disp2, phase,sisp, disp2/disp, disp2 / disp/axcflim);
                                    if (phase == 4)
                                    if (UseCenter || disp >= RMin * 0.5 && disp < RMax * 1.1 && disploc < disp/16 && mqual < QLim)
                                    {
                                        double tqual = 1;
                                        if (UseCenter) tqual = (double)Math.Max(Math.Abs(2 * i - NX), Math.Abs(2 * j - NY)) / (double)Math.Max(NX, NY) + 0.2;
                                        tqual *= mqual;
                                        SphMarker mbest = new SphMarker() { Ctr = C, R = disp, qual = tqual, mqual=mqual, 
                                          disp = disploc, npt = sph_npt, SphCtr = new VD3(pn, mh, p), axcoeff= axcoeff, x = i, y=j, spart=spart  };
                                        CorrectList(mbest);
                                    }
                                }
                            }
                        }
                    }
            }
            MarkerAA[] res = new MarkerAA[lreslen];
            for (int i = 0; i < lreslen; i++)
            {
                SphMarker sm = lres[i];
                LogWin.Default.Log.WriteLine("Marker: {7} {8} C: {0} R: {1:F0} npt: {2} part: {6:F3} disp: {3:F0} axcf: {4:F6} qual: {5:F6}", sm.Ctr, sm.R, sm.npt, sm.disp, sm.axcoeff, sm.mqual, sm.spart, sm.x, sm.y);
                res[i] = new MarkerAA("", sm.Ctr.X, sm.Ctr.Y, sm.Ctr.Z, MarkerType.Spherical) {
                    qual = sm.mqual, 
                    PointSph = sm.SphCtr, 
                    p1 = sm.R,
                    px=sm.x,
                    py=sm.y,
                };
            }
            Array.Sort<MarkerAA>(res, delegate(MarkerAA x, MarkerAA y) { return x.qual.CompareTo(y.qual); });
            if (lreslen>0) LogWin.Default.Log.WriteLine("Result:");
            for (int i = 0; i < lreslen; i++)
                LogWin.Default.Log.WriteLine("Marker: C={0}, R={1:F0}, mqual={2:F6}", res[i].Point3D, res[i].p1, res[i].qual);
            LogWin.Default.SetProgress(0);
            LogWin.Default.SetText("Ready");
            return res;
        }
        private VD3 GetNormAvg(int a, int b)
        {
            VD3 pt = Lines[a][b];
            VD3 dir = pt.Normalize();
            List<VD2> points = new List<VD2>();
            int i;
            for (i = 0; a + i < idx1 - idx0; i++)
                if (!TestDist(Lines[a + i][b], dir, points)) break;
            for (i = 1; a - i >= 0; i++)
                if (!TestDist(Lines[a - i][b], dir, points)) break;
            for (i = 1; b + i < NY; i++)
                if (!TestDist(Lines[a][b + i], dir, points)) break;
            for (i = 1; b - i >= 0; i++)
                if (!TestDist(Lines[a][b - i], dir, points)) break;
            if (points.Count < 5) return pt;
            double cf = GetTop(points);
            return dir * cf;
        }
        private double GetTop(List<VD2> points)
        {
            int n = points.Count;
            double[] x = new double[n * (n - 1) / 2];
            int k = 0;
            for (int i = 0; i < n; i++)
            {
                int j = i + 1;
                for (; j < n; j++)
                {
                    double dx = points[i].X - points[j].X;
                    if (Math.Abs(dx) < RMin / 100) continue;
                    double r = points[i].X + points[j].X + (points[i].Y - points[j].Y) / dx;
                    x[k++] = r / 2;
                }
            }
            Array.Sort(x, 0, k);
            int i0 = k / 2;
            int i1 = Math.Max((int)Math.Sqrt(k), k / 10) / 2;
            double d = x[i0 + i1] - x[i0 - i1];
            for (int ii = i1; ii < k - i1; ii++)
            {
                double dd = x[ii + i1] - x[ii - i1];
                if (dd < d)
                {
                    i0 = ii;
                    d = dd;
                }
            }
            double cf = x[i0];
            // 2'nd iteration
            double rmin = RMin == RMax ? RMin * 0.7:RMin;
            double rmax = RMin == RMax ? RMin * 1.4:RMax;
            k = 0;
            for (int i = 0; i < n; i++)
            {
                double r = MyMath.sqr(cf - points[i].X) + points[i].Y;
                if (r >= rmin * rmin && r <= rmax * rmax)
                    x[k++] = r;
            }
            if (k < 5) return points[0].X;
            Array.Sort(x, 0, k);
            return cf - Math.Sqrt(x[k / 2]);
        }
        private bool TestDist(VD3 pt, VD3 dir, List<VD2> list)
        {
            double s = pt.CMul(dir);
            if (s == 0) return true;
            VD3 d = dir * s;
            double dist = d.Dist2(pt);
            double rmin = RMin == RMax ? RMin * 0.7:RMin;
            double rmin2 = rmin * rmin;
            if (dist > rmin2) return false;
            list.Add(new VD2(s, dist));
            return true;
        }
        private void RotateBuf()
        {
            int n = Lines.Length;
            VD3[] p = Lines[0];
            for (int i = 1; i < n; i++)
                Lines[i - 1] = Lines[i];
            Lines[n - 1] = p;
            idx0++;
            idx1++;
            SetLine(idx1 - 1);
        }
        private void SetLine(int x)
        {
            for (int j = 0; j < NY; j++)
                if (Arr.qset(x, j))
                    Lines[x - idx0][j] = Arr.Point(x, j);
                else Lines[x - idx0][j] = new VD3();
        }
        SphMarker[] lres;
        int lreslen;
        int NMax;
        private void CorrectList(SphMarker mbest)
        {
            for (int i = 0; i < lreslen; i++)
            {
                SphMarker s = lres[i];
                double dist = s.Ctr.Dist(mbest.Ctr);
                if (dist < Math.Max(s.R, mbest.R))
                {
                    if (Math.Abs(s.x - mbest.x) < 16)
                    {
                        if (mbest.qual > s.qual) return;
                        lres[i] = lres[(lreslen = lreslen - 1)];
                        i--;
                    }
                }
            }
            // insert sphere
            if (lreslen == NMax)
            {
                int imax = -1;
                double maxw = mbest.qual;
                for (int i = 0; i < lreslen; i++)
                {
                    double u = lres[i].qual;
                    if (u > maxw)
                    {
                        maxw = u;
                        imax = i;
                    }
                }
                if (imax < 0)
                {
                    return;
                }
                lres[imax] = mbest;
                return;
            }
            lres[lreslen++] = mbest;
        }
    }
    class SphMarker
    {
        internal VD3 Ctr;
        internal VD3 SphCtr;
        internal int x, y;
        internal double R;
        internal double disp;
        internal int npt;
        internal double spart;
        internal double qual;
        internal double mqual;
        internal double axcoeff;
    }
    struct VD5
    {
        internal VD3 pt;
        internal double L;
        internal double V;
        public override string ToString()
        {
            return string.Format("( {0:F0} {1:F0} {2:F0} ) L: {3:F0} R: {4:F0}", pt.X, pt.Y, pt.Z, Math.Sqrt(L), 1.0 / (2 * V));
        }
    }
    class LinearStat
    {
        List<VD5> Points;
        VD3 CPt;
        VD3 Dir;
        double umin, umax;
        int rj_umin,rj_umax,rj_angle;
        internal LinearStat(VD3 pt)
        {
            Points = new List<VD5>();
            CPt = pt;
            Dir = pt.Normalize();
        }
        internal int NPoints { get { return Points.Count; } }
        internal void SetRad(double rmin, double rmax)
        {
            umin = 1.0 / (2 * rmax);
            umax = 1.0 / (2 * rmin);
        }
        internal void AddPoint(VD3 pt)
        {
            VD3 d = pt - CPt;
            double l = d.Length2();
            if (l == 0) { rj_angle++; return; }
            double u2 = d.CMul(Dir) / l;
            if (u2 < umin/2) { rj_umin++; return; }
            if (u2 > umax) { rj_umax++; return; }
            if (u2 * u2 * l > 0.25) { rj_angle++; return; }
            Points.Add(new VD5() { pt = pt, L = l, V = u2 });
        }
        internal double GetRadMed(int npt, out double disp)
        {
            Points.Sort((x, y) => x.V.CompareTo(y.V));
            int n1 = Points.Count;
            int i0 = 0;
            if (npt < n1)
            {
                double _dmin = double.MaxValue;
                for (int i = 0; i < n1 - npt; i++)
                {
                    double _d = Points[i + npt].V / Points[i].V; // select consecutive values with minimal difference
                    if (_d < _dmin)
                    {
                        _dmin = _d;
                        i0 = i;
                    }
                }
                n1 = npt;
            }
            int ic1 = i0+ (n1 - 1) / 2;
            double med = 0;
            disp = 0;
            try
            {
                med = (n1 % 2 == 0) ? (Points[ic1 + 1].V + Points[ic1].V) / 2 : Points[ic1].V;
                disp = (Points[i0 + n1 - 1].V - Points[ic1].V) / 2;
            }
            catch(Exception x)
            {
                LogWin.Default.LogEx.WriteLine("*****Exception {0}", x);
                LogWin.Default.LogEx.WriteLine("Points.Count {0} c {1} c1 {2} l {3}", Points.Count, i0, ic1, n1);
            }
            return med;
        }
        internal void FillSphere(I_findSphere sph, double Rlim, double vmed, double disp)
        {
            Rlim *= Rlim;
            foreach (VD5 pt in Points)
            {
                double sd = Math.Abs(pt.V - vmed);
                if (pt.L < Rlim && sd< 2*disp) sph.AddPoint(pt.pt);
            }
        }
        internal List<VD3> FillSphere(I_findSphere sph, VD3 ctr, double R, double disp)
        {
            VD3 vd_ctr = ctr * (1 - R / ctr.Length());
            List<VD3> ptlist = new List<VD3>();
            foreach (VD5 pt in Points)
            {
                VD3 p = pt.pt;
                if (vd_ctr.Dist(p) < R&& Math.Abs(ctr.Dist(p)-R)<3*disp)
                {
                    sph.AddPoint(p);
                    ptlist.Add(p);
                }
            }
            return ptlist;
        }
    }
    class SphereStat
    {
        private VD3 C;
        private double R;
        private double DR;
        SQMatr M;
        double[] L;
        double[] LL;
        Matr mr;
        List<VD3> ptlist;

        internal SphereStat(VD3 ctr, double rad, double disp)
        {
            C = ctr;
            R = rad;
            DR = disp;
            L = new double[7];
            var u = C.Normalize();
            VD3 v = new VD3(-C.Y, C.X, 0);
            VD3 w = v.Normalize();
            VD3 t = u.VecMul(w);
            mr = Matr.FromArray12(new double[] { u.X, u.Y, u.Z, w.X, w.Y, w.Z, t.X, t.Y, t.Z, ctr.X, ctr.Y, ctr.Z });
            ptlist = new List<VD3>();
        }
        internal void AddPoint(VD3 pt)
        {
            if (Math.Abs(pt.Dist(C) - R) < 3 * DR) // candidate points
                ptlist.Add(pt);
        }
        private void AddPointToMatrix(VD3 pt)
        {
            SetL(pt);
            M.AddLine(L, 1);
        }
        private double SetL(VD3 pt)
        {
            VD3 r = mr.ApplyInv(ref pt);
            L[0] = r.Y * r.Y;
            L[1] = 2 * r.Y * r.Z;
            L[2] = r.Z * r.Z;
            L[3] = r.Y;
            L[4] = r.Z;
            L[5] = 1;
            double s = R - C.Dist(pt);
            L[6] = -s;
            if (LL != null)
            {
                for (int i = 0; i < 6; i++)
                    s += L[i] * LL[i];
            }
            return s;
        }
        internal void GetStat(out double cdiff)
        {
            bool res = M.GetBest(L);
            cdiff = MyMath.pyth(L[0] - L[2], L[1]) * R;
        }
        internal void Calculate(out double axdiff, out double statdisp, out List<VD3> lptt)
        {
            M = new SQMatr(6);
            foreach (VD3 pt in ptlist)
                AddPointToMatrix(pt);
            LL = new double[6];
            bool res = M.GetBest(LL);
            double smax=0;
            foreach (VD3 pt in ptlist) smax +=MyMath.sqr(SetL(pt));
            smax = Math.Sqrt(smax / ptlist.Count);
            M = new SQMatr(6);
            foreach (VD3 pt in ptlist)
            {
                double s = SetL(pt);
                if (Math.Abs(s) < 3 * smax)
                    AddPointToMatrix(pt);
            }
            res = M.GetBest(LL);
            statdisp = 0;
            lptt = new List<VD3>();
            foreach (VD3 pt in ptlist)
            {
                double s = SetL(pt);
                if (Math.Abs(s) < 3 * smax) // double-sided narrowing
                {
                    statdisp += s * s;
                    lptt.Add(pt);
                }
            }
            axdiff = MyMath.pyth(LL[0] - LL[2], LL[1]) * R;
            int z = lptt.Count;
            if (z != 0) statdisp = Math.Sqrt(statdisp / z);
        }
    }
    class _findSphere : I_findSphere
    {
        SQMatr M;
        VD3 cpt;
        List<VD3> pts;
        double[] line;
        internal _findSphere(VD3 _cpt)
        {
            M = new SQMatr(4);
            line = new double[5];
            pts = new List<VD3>();
            cpt = _cpt;
        }
        public int NPoints {get{return pts.Count;} }
        public void AddPoint(VD3 pt)
        {
            pt -= cpt;
            line[0] = 1;
            line[1] = 2 * pt.X;
            line[2] = 2 * pt.Y;
            line[3] = 2 * pt.Z;
            line[4] = pt.X * pt.X + pt.Y * pt.Y + pt.Z * pt.Z;
            M.AddLine(line, 1);
            pts.Add(pt);
        }
        public bool GetSphere(out VD3 C, out double R, out double disp)
        {
            bool m = M.GetBest(line);
            C = new VD3();
            R = disp = 0;
            if (!m) return false;
            C = new VD3(line[1], line[2], line[3]);
            double u = line[0] + (line[1] * line[1] + line[2] * line[2] + line[3] * line[3]);
            R = Math.Sqrt(u);
            double dsp = 0;
            int n = 0;
            foreach (VD3 spt in pts)
            {
                dsp += MyMath.sqr(Math.Sqrt(spt.Dist2(C)) - R);
                n++;
            }
            disp = Math.Sqrt(dsp / n);
            C = C + cpt;
            return true;
        }
    }
    class _findFixedSphere : I_findSphere
    {
        double RT;
        VD3 CT;
        SQMatr M;
        List<VD3> pts;
        double[] line;
        internal _findFixedSphere(double r, VD3 c)
        {
            RT = r;
            CT = c;
            M = new SQMatr(3);
            line = new double[4];
            pts = new List<VD3>();
        }
        public int NPoints { get { return pts.Count; } }
        public void AddPoint(VD3 pt) // C - M
        {
            double d = Math.Sqrt(pt.Dist2(CT));
            line[0] = (CT.X - pt.X) / d;
            line[1] = (CT.Y - pt.Y) / d;
            line[2] = (CT.Z - pt.Z) / d;
            line[3] = RT + (pt.X * (CT.X - pt.X) + pt.Y * (CT.Y - pt.Y) + pt.Z * (CT.Z - pt.Z)) / d;
            M.AddLine(line, 1);
            pts.Add(pt);
        }
        public bool GetSphere(out VD3 C, out double R, out double disp)
        {
            bool m = M.GetBest(line);
            C = new VD3();
            R = disp = 0;
            if (!m) return false;
            R = RT;
            C = new VD3(line[0], line[1], line[2]);
            double dsp = 0;
            int n = 0;
            foreach (VD3 spt in pts)
            {
                dsp += MyMath.sqr(Math.Sqrt(spt.Dist2(C))- R);
                n++;
            }
            disp = Math.Sqrt(dsp / n);
            return true;
        }
    }
}

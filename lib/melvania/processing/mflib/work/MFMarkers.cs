/*
 * MFMarkers gathers resolved point lines and, on close, passes them to the marker search chosen by
 * MFMarkerInfo.Mode. MFCheckWithCloud reads a binary point file through PTBFileRead and compares
 * each transformed point with the distance grid of an RSPadM. Each CheckCloud call fits one small
 * rotation and shift and adds it into Matr, so a later call starts from the earlier correction.
 * PTBFileRead parses a 28-byte header followed by 12-byte point records.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Drawing;
using System.Drawing.Imaging;

using melvania.lib.Interfaces;
using melvania.CorrLib;

using norlania.lib.math;
using norlania.lib.math.geom;

using melvania.lib.Gen;

using melvania.processing.mflib.common;
using melvania.processing.markers;
using melvania.processing.markers.search;

namespace melvania.processing.mflib.work {

public class MFMarkerInfo {
    public string Name;
    public MarkerType Mode;
    public int a0, a1, a2, a3;
    public double R;
    public bool ExactRad;
    public MFMarkersOptions Opt;

    public MFMarkerInfo(string _n, MarkerType _mode, SphericalArea ang, double _R, bool _exact, MFMarkersOptions _opt) {
        Name = _n; Mode = _mode;
        // The area bounds are kept in the order left, right, bottom, top.
        a0 = ang.Left.Units; a1 = ang.Right.Units; a2 = ang.Bottom.Units; a3 = ang.Top.Units;
        R = _R;
        ExactRad = _exact;
        Opt = _opt;
    }
}

public class MFMarkers : MFProcessResolvedPoints {
    /// <summary>
    /// Each entry holds one stored line. The line parameters are taken from the first line only.
    /// </summary>
    List<MFResolvedPoint[]> arr;
    int an0, npts;
    double dx;
    int nline;

    public MarkerAA[] Res;
    public MarkerDrawing MInfo;

    IRayDeflector corr;

    MFMarkerInfo m_info;
    double m_hres, m_vres;

    bool m_saveRSP;
    public Bitmap BmpMrk, BmpMrkSealed;

    public MFMarkers(RayInfoEx conf, SphericalResolution hres, SphericalResolution vres, MFMarkerInfo info, bool saveRSP) {
        arr = new List<MFResolvedPoint[]>();
        nline = 0;
        corr = conf.Deflector;

        m_info = info;
        m_hres = hres.UnitsPerPoint;
        m_vres = vres.UnitsPerPoint;

        m_saveRSP = saveRSP;

        BmpMrk = BmpMrkSealed = null;
    }

#region IMFProcessResolvedPoints Members

    public override void Process(MFResolvedPtsLine pts) {
        // Once IsComplete is set, any further lines are ignored.
        if(IsComplete)
            return;

        // Every later line is also read as exactly npts points.
        if(nline == 0) {
            an0 = pts.X0;
            dx = pts.DX;
            npts = pts.LPts;
        }

        MFResolvedPoint[] buf = new MFResolvedPoint[npts];
        for(int i = 0; i < npts; i++)
            buf[i] = pts.Points[i];

        arr.Add(buf);

        nline++;
    }

    public override void Abort() {
    }

    /// <summary>
    /// Searches the collected lines for the marker of the requested type: circles through
    /// CheckMarkers4, spheres through CheckMarkers5; other types give no candidates.
    /// </summary>
    public override void DoClose() {
        // With no lines, Res stays null. A mode other than Circular or Spherical also leaves Res
        // untouched.
        if(nline == 0)
            return;
        if(m_info.Mode == MarkerType.Circular) {
            Res = new CheckMarkers4(arr, nline, npts, corr, m_info).FindBestMarkers();
        } else if(m_info.Mode == MarkerType.Spherical) {
            Res = new CheckMarkers5(arr, nline, npts, corr, m_hres, m_vres, m_info).FindBestMarkers();
        }
    }

#endregion

}

public class MFCheckWithCloud {
    public RSPadM RSP;
    string FileName;
    /// <summary>
    /// Points are row vectors multiplied by Matr, with the translation held in row 3. Matr starts
    /// as the identity.
    /// </summary>
    public double[,] Matr;
    public double CShift;
    IRayDeflector Defl;

	public MFCheckWithCloud(RSPadM rsp, string pts, IRayDeflector _defl) {
        RSP = rsp;
        FileName = pts;
        Defl = _defl;

        Matr = new double[4, 4];
        for(int i = 0; i < 4; i++)
            for(int j = 0; j < 4; j++)
                Matr[i, j] = (i == j) ? 1.0 : 0.0;

        CShift = 0.0;
    }

    public void CheckCloud(double dlim) {
        PTBFileRead pr = new PTBFileRead(FileName);

        VD3 p; p = new VD3();

        MemI D = (MemI)RSP.GetBedArray("D");
        if(!RSP.HasBed("Result"))
            RSP.AddBedI("Result");
        MemI R = (MemI)RSP.GetBedArray("Result");
        // The Result bed is cleared on every call, so it only holds the residuals of this pass.
        int rnx = R.NX, rny = R.NY;
        for(int i = 0; i < rnx; i++)
            for(int j = 0; j < rny; j++)
                R[i, j] = 0;

        VD3 hr;
        hr = new VD3();

        GridRect g = RSP.Grid;

        SQMatr sq = new SQMatr(6);

        double[] sol = new double[7];

        while(pr.GetPoint(ref p)) {

            if(Matr == null) {
                hr = p;
            } else {
                hr.X = (p.X * Matr[0, 0] + p.Y * Matr[1, 0] + p.Z * Matr[2, 0] + Matr[3, 0]);
                hr.Y = (p.X * Matr[0, 1] + p.Y * Matr[1, 1] + p.Z * Matr[2, 1] + Matr[3, 1]);
                hr.Z = (p.X * Matr[0, 2] + p.Y * Matr[1, 2] + p.Z * Matr[2, 2] + Matr[3, 2]);
            }

            VD3 pt;

            ((IProjPoint)Defl).ToProj(ref hr, out pt);

            double dmir = MyMath.RFraction(pt.X * Const.UNITS_PER_RADIAN, Const.UNITS_PER_CIRCLE);
            double dpan = pt.Y * Const.UNITS_PER_RADIAN + 67108864.0;

            // These are fractional grid coordinates. They must stay below the count minus one so
            // that the +1 neighbours exist.
            double nx = (dmir - g.X0) / g.DX;
            double ny = (dpan - g.Y0) / g.DY;

            if(nx >= 0 && nx < rnx - 1 && ny >= 0 && ny < rny - 1) {
                int ix = (int)nx, iy = (int)ny;

                int a = D[ix, iy], b = D[ix, iy + 1], c = D[ix + 1, iy], d = D[ix + 1, iy + 1];

                // A zero distance marks a cell with no measurement, so all four corners must be
                // present.
                if(a != 0 && b != 0 && c != 0 && d != 0) {
                    nx -= ix; ny -= iy;

                    // ver is the bilinear interpolation of the distance. aver and adet are its
                    // slopes along x and y. Example: nx = 0.5, ny = 0 give ver = (a + c) / 2.
                    double ver = (1.0 - nx) * ((1.0 - ny) * a + ny * b) + nx * ((1.0 - ny) * c + ny * d);
                    double aver = (1.0 - ny) * (c - a) + ny * (d - b);
                    double adet = (1 - nx) * (b - a) + nx * (d - c);

                    // The slopes are turned into per-radian terms scaled by the distance, with
                    // cos(pt.Y) used horizontally. pyt normalises them, so den is the distance
                    // error along that direction.
                    double vl = ver * Math.Cos(pt.Y) * (g.DX / Const.UNITS_PER_RADIAN);
                    double vv = ver * (g.DY / Const.UNITS_PER_RADIAN);
                    double pyt = MyMath.pyth(1.0, aver / vl, adet / vv);

                    double den = (pt.Z - ver) / pyt;
                    double adif = Math.Abs(den);

                    if(adif <= dlim) {
                        int pd = MyMath.IAbs(R[ix, iy]);
                        // R keeps the rounded residual of the best point per cell, and a point is
                        // used only if it is no worse than the stored one.
                        if(pd == 0 || adif <= pd) {
                            R[ix, iy] = MyMath.Round(den);

                            VD3 hs = new VD3(hr.X / ver, hr.Y / ver, hr.Z / ver);

                            double pt5 = MyMath.pyth(hr.Y, hr.X);
                            VD3 v1 = new VD3(-hr.Y / pt5, hr.X / pt5, 0.0);
                            VD3 v2 = new VD3(-hr.X * hr.Z / ver / pt5, -hr.Y * hr.Z / ver / pt5, pt5 / ver);

                            double lm = (hs.X - v1.X * aver / vl - v2.X * adet / vv) / pyt; // производные по lambda
                            double fi = (hs.Y - v1.Y * aver / vl - v2.Y * adet / vv) / pyt;
                            double om = (hs.Z - v1.Z * aver / vl - v2.Z * adet / vv) / pyt;

                            // sol[0..2] are the rotation coefficients from the cross product of hr
                            // and (lm, fi, om). sol[3..5] are the shift and sol[6] is -den.
                            sol[0] = fi * hr.Z - om * hr.Y;
                            sol[1] = om * hr.X - lm * hr.Z;
                            sol[2] = lm * hr.Y - fi * hr.X;
                            sol[3] = lm;
                            sol[4] = fi;
                            sol[5] = om;
                            sol[6] = -den;

                            // The weight falls linearly with the error. Example: dlim = 50 and
                            // adif = 10 give 0.8.
                            sq.AddLine(sol, 1.0 - adif / dlim);
                        }
                    }
                }
            }
        }

        sq.GetBest(sol);

        LogWin.Default.Log.WriteLine("rotate: {0:F3} {1:F3} {2:F3}", sol[0] * 1000, sol[1] * 1000, sol[2] * 1000);
        LogWin.Default.Log.WriteLine("shift: {0:F0} {1:F0} {2:F0}", sol[3], sol[4], sol[5]);

        // The rotation is added as a small-angle skew-symmetric update of the upper 3x3 block, and
        // the shift is added to row 3.
        Matr[1, 0] += sol[2]; Matr[2, 0] -= sol[1]; Matr[3, 0] += sol[3];
        Matr[0, 1] -= sol[2]; Matr[2, 1] += sol[0]; Matr[3, 1] += sol[4];
        Matr[0, 2] += sol[1]; Matr[1, 2] -= sol[0]; Matr[3, 2] += sol[5];

        pr.Close();

        LogWin.Default.Log.WriteLine("m_21={0:F3},m_31={1:F3},m_32={2:F3},m_41={3:F0},m_42={4:F0},m_43={5:F0}",
            Matr[1, 0] * 1000, Matr[2, 0] * 1000, Matr[2, 1] * 1000, Matr[3, 0], Matr[3, 1], Matr[3, 2]);
    }
}

public class PTBFileRead {
    string m_FileName;
    BinaryReader m_br;
    double OutUnit;
    int ptbformat;

    public int NPoints;
    public int CurPt;

    byte[] buf;

    public PTBFileRead(string fn) {
        m_FileName = fn;

		// The header is seven Int32 values. The top byte of the first is the format, and the low
		// 24 bits with fields 1, 2 and 5 must match fixed values.
		m_br = new BinaryReader(new FileStream(fn, FileMode.Open, FileAccess.Read)); 

        int[] recbuf = new int[7];
        for(int i = 0; i < 7; i++)
            recbuf[i] = m_br.ReadInt32();

        ptbformat = recbuf[0] >> 24;
        recbuf[0] &= 0x00FFFFFF;

        if(recbuf[0] != 0x425450 || recbuf[1] != 0 || recbuf[2] != 8 || recbuf[5] != 1)
            throw new Exception("PTB header corrupted");

        // Field 4 multiplies every coordinate and field 3 is the point count.
        OutUnit = recbuf[4];

        NPoints = recbuf[3];

        buf = new byte[12];
        CurPt = 0;
    }

    public void Seek(int npt) {
        // The 28-byte header is followed by 12 bytes per point. Example: npt = 10 gives offset
        // 148.
        long prt = npt * 12L + 28L;

        m_br.BaseStream.Seek(prt, SeekOrigin.Begin);
        CurPt = npt;
    }

    public bool GetPoint(ref VD3 res) {
        // Reading stops at NPoints, whatever remains in the stream.
        if(CurPt == NPoints)
            return false;

        m_br.Read(buf, 0, 12);

        // Each coordinate is a little-endian 24-bit signed value whose top byte is sign-extended
        // through sbyte. Example: FF FF FF gives -1. Bytes 9 to 11 are skipped.
        int ix = buf[0] + (buf[1] << 8) + ((sbyte)buf[2] << 16); 
        int iy = buf[3] + (buf[4] << 8) + ((sbyte)buf[5] << 16); 
        int iz = buf[6] + (buf[7] << 8) + ((sbyte)buf[8] << 16);

        res.X = ix * OutUnit; res.Y = iy * OutUnit; res.Z = iz * OutUnit;

        CurPt++;

        return true;
    }

    public void Close() {
        m_br.Close();
        m_br = null;
    }
}

}

/*
 * Builds a list of spherical areas and stores their common bounding box through Init, which every
 * constructor calls before FindCS reads the bound fields. The areas come from the parts of a bit
 * mask, from pixel rectangles scaled by zoom, or directly from the caller. FindCS lays out one
 * raster with up to two column ranges side by side and places each area in it as a SubPicture. An
 * area whose vertical midpoint is non-negative goes to the first range. Any other area is flipped
 * vertically and goes to the second range.
 */
using System;
using System.Collections.Generic;

using norlania.lib.math;
using norlania.lib.math.geom;

using melvania.lib.Interfaces;

using melvania.processing.mflib.common;

namespace melvania.processing.mflib.project {
public class ScanAreas {
    /// <summary>
    /// The number of empty columns put between the two column ranges, but only when both ranges
    /// have columns.
    /// </summary>
    const int GAP = 8;
    const double ANG_FULL = 268435456.0;
    public int NAreas;
    public SphericalArea[] Angles;
    /// <summary>
    /// These are filled from BoundBox entries 0 to 5: the left and right of the first range, the
    /// left and right of the second, the bottom and the top.
    /// </summary>
    public int asupport, atop, al0, ar0, al1, ar1;
    public bool q0, q1;

    public ScanAreas(SphericalArea[] angles) {
        Init(angles);
    }

    private void Init(SphericalArea[] angles) {
        NAreas = angles.Length;
        int[] b = SphericalArea.BoundBox(angles);
        Angles = angles;
        al0 = b[0];
        ar0 = b[1];
        al1 = b[2];
        ar1 = b[3];
        asupport = b[4];
        atop = b[5];
        // A range whose left and right bounds are equal counts as absent, and FindCS then gives it
        // zero columns.
        q0 = al0 != ar0;
        q1 = al1 != ar1;
    }

    public static SphericalArea[] MaskToSphericalAngles(BitMask bm, ScanRect usc) {
        int parts;
        MemI map;
        map = bm.SplitMap(out parts);
        List<SphericalArea> arr = new List<SphericalArea>();
        if(parts == 0) { //full picture
            _AddAreas(arr, usc, 0, bm.NX, 0, bm.NY);
        } else {
            // SplitMap labels the parts from 1 to parts, and each label's bounding box becomes one
            // area.
            for(int i = 1; i <= parts; i++) {
                int[] a = BitMask.BoundBox(map, i);
                _AddAreas(arr, usc, a[0], a[1], a[2], a[3]);
            }
        }
        return arr.ToArray();
    }

    public ScanAreas(norlania.lib.math.geom.BitMask bm, ScanRect usc) {
        Init(MaskToSphericalAngles(bm, usc));
    }

    public ScanAreas(int[] points, ScanRect ucs, double zoom, bool qdown) {
        // Each rectangle takes four ints, x0, x1, y0, y1, with inclusive ends, and trailing ints
        // past a multiple of four are ignored. Adding 1 makes the upper ends exclusive before
        // scaling. Example: x0 = 10, x1 = 19, zoom = 2 gives 5 and 10.
        int n = points.Length / 4;
        int[][] b = new int[n][];

        for(int i = 0; i < n; i++) {
            int x0 = MyMath.IRound(points[4 * i + 0] / zoom);
            int x1 = MyMath.IRound((points[4 * i + 1] + 1) / zoom);
            int y0 = MyMath.IRound(points[4 * i + 2] / zoom);
            int y1 = MyMath.IRound((points[4 * i + 3] + 1) / zoom);
            b[i] = new int[] { x0, x1, y0, y1 };
        }

        List<SphericalArea> arr = new List<SphericalArea>();

        _AddAreasFromDegs(arr, ScanRect.RegionsToDegrees(ucs.ScanRectData, b, qdown));

        Init(arr.ToArray());
    }

    static private void _AddAreas(List<SphericalArea> arr, ScanRect sc, int bb0, int bb1, int bb2, int bb3) {
        // A box with zero width or height adds no area.
        if(bb0 == bb1 || bb2 == bb3)
            return;
        int[][] bb = new int[][] { new int[] { bb0, bb1, bb2, bb3 } };
        _AddAreasFromDegs(arr, ScanRect.RegionsToDegrees(sc.ScanRectData, bb, false));
    }

    static private void _AddAreasFromDegs(List<SphericalArea> arr, double[][] degs) {
        foreach(double[] a in degs) {
            arr.Add(SphericalArea.FromDegs(a[0], a[1], a[2], a[3]));
        }
    }

 	internal static ScanRect FindCS(SphericalArea[] areas, double dx, IRayDeflector defl, out SubPicture[] spic) {
        return FindCS(areas, dx, dx, defl, out spic);
    }

 	internal static ScanRect FindCS(SphericalArea[] areas, double dx, double dy, IRayDeflector defl, out SubPicture[] spic) {
        ScanAreas sa = new ScanAreas(areas);
        return sa.FindCS(dx, dy, defl, out spic);
    }

 	public ScanRect FindCS(SphericalResolution dx, IRayDeflector defl) {
        SubPicture[] spic;
        double r = dx.UnitsPerPoint;
        return FindCS(r, r, defl, out spic);
 	}

 	internal ScanRect FindCS(double dx, double dy, IRayDeflector defl, out SubPicture[] spic) {
        bool qinv = defl.IsPanInverted();

        int nxl = 0, nxr = 0;
        int nx1 = 0;
        int nyb = asupport;
        int axl = 0, axr = 0;
        // The span is read as unsigned, so a negative difference becomes a large count rather than
        // a negative one. The +1 counts both ends. Example: atop - nyb = 1000 and dy = 100 give
        // nyt = 11.
        int nyt = MyMath.IRound((uint)(atop - nyb) / dy) + 1;
        if(q0) {
            axl = al0;
            nxl = MyMath.IRound((uint)(ar0 - axl) / dx) + 1;
        }
        if(q1) {
            axr = al1;
            nxr = MyMath.IRound((uint)(ar1 - axr) / dx) + 1;
        }

        int nx2 = nxl + nxr;

        // When both ranges have columns, nx1 is where the second range begins. Example: nxl = 100
        // and nxr = 50 give nx2 = 158 and nx1 = 108. Otherwise nx1 stays 0.
        if(nxl != 0 && nxr != 0) {
            nx2 += GAP;
            nx1 = nx2 - nxr;
        }

        int dnxr = MyMath.IRound(ANG_FULL / dx);
        int dnyt = MyMath.IRound(ANG_FULL / dy);
        int ax0 = MyMath.IRound(axl / dx);
        int ax1 = MyMath.IRound(axr / dx);
        int ay0 = MyMath.IRound(nyb / dy);

        int nnxl = axl, nnxr = axr;
        // With the pan inverted, each range origin becomes the negated far end of that range.
        // Example: axl = 1000, nxl = 11, dx = 10 give nnxl = -1100.
        if(qinv) {
            nnxl = -axl - MyMath.IRound((nxl - 1) * dx);
            nnxr = -axr - MyMath.IRound((nxr - 1) * dx);
        }

        ScanRect usc = new ScanRect();
        ScanRect.SetIntParams(usc.ScanRectData, nx2, nyt, nxl, nxr, nx1, dnxr, dnyt, ax0, ax1, ay0, qinv ? -1 : 1);

        spic = new SubPicture[NAreas];

        for(int i = 0; i < NAreas; i++) {
            SubPicture sp = new SubPicture();

            int nd, na, nb, nt;
            nb = Angles[i].Bottom.Units;
            nt = Angles[i].Top.Units;
            na = Angles[i].Left.Units;
            nd = Angles[i].Right.Units;

            if(qinv) {
                // The bounds are negated and swapped so that left stays below right in the
                // mirrored coordinates.
                na = -Angles[i].Right.Units;
                nd = -Angles[i].Left.Units;
            }

            // Adding half the unsigned span to nb keeps the sum from overflowing. Example: nb =
            // -100, nt = 300 give 100, which selects the first branch.
            int nsrc = nb + (int)((uint)(nt - nb) >> 1);

            if(nsrc >= 0) { // CCD8 scan
                if(na < nnxl)
                    na = nnxl;
                if(nd < nnxl)
                    nd = nnxl;
                if(nb < 0)
                    nb = 0;
                if(nt < 0)
                    nt = Int32.MaxValue;

                // Columns count from the range origin and rows from nyb. The GridRect origin is
                // snapped to whole steps.
                int ix0 = MyMath.IRound((uint)(na - nnxl) / dx);
                int ix1 = MyMath.IRound((uint)(nd - nnxl) / dx) - ix0;
                int iy0 = MyMath.IRound((nb - nyb) / dy);
                int iy1 = MyMath.IRound((nt - nyb) / dy) - iy0;
                sp.Part = new GridRect(nnxl + ix0 * dx, dx, ix1, nyb + iy0 * dy, dy, iy1);

                sp.RevDir = false;

                sp.X0 = ix0;
                sp.Y0 = iy0;

            } else { //CCD9 scan
                if(na < nnxr)
                    na = nnxr;
                if(nd < nnxr)
                    nd = nnxr;

                // The lower-half area is flipped so that its rows count upward from nyb. Example:
                // nb = -300, nt = -100 become 100 and 300.
                int buf = -nb; nb = -nt; nt = buf;

                if(nb < 0)
                    nb = 0;
                if(nt < 0)
                    nt = Int32.MaxValue;

                int ix0 = MyMath.IRound((uint)(na - nnxr) / dx);
                int ix1 = MyMath.IRound((uint)(nd - nnxr) / dx) - ix0;
                int iy0 = MyMath.IRound((nb - nyb) / dy);
                int iy1 = MyMath.IRound((nt - nyb) / dy) - iy0;
                sp.Part = new GridRect(nnxr + ix0 * dx, dx, ix1, nyb + iy0 * dy, dy, iy1);

                sp.RevDir = true;

                // In the combined raster, the columns of the second range start at nx1.
                sp.X0 = ix0 + nx1;
                sp.Y0 = iy0;
            }

            sp.InvPan = defl.IsPanInverted();
            spic[i] = sp;
        }

        return usc;
    }

    internal static int FindBottom(SphericalArea[] Angles) {
        // Entry 4 is the same bound that Init stores in asupport.
        return (SphericalArea.BoundBox(Angles)[4]);
    }

}

}

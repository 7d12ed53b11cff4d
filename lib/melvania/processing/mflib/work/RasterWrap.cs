/*
 * Two IAmpDistRaster views share the same accessors. One reads a jagged array of resolved points,
 * each carrying its own angles. The other reads the D and A beds of an RSPad and works out the
 * angles from cell indices through the scan rectangle. Both build a 3D point through the supplied
 * converter, which takes mirror, pan and distance in that order.
 */
using System;

using melvania.lib.Interfaces;
using melvania.CorrLib;

using norlania.lib.math;
using norlania.lib.math.geom;

using melvania.processing.mflib.common;
using melvania.processing.markers;
using melvania.processing.markers.search;

namespace melvania.processing.mflib.work {
public class AmpDistRasterByList : IAmpDistRaster {
    MFResolvedPoint[][] Arr;
    Func<int, int, double, VD3> Cvt;

    public bool RawPoints { get { return true; } }
    public int NX { get; private set; }
    public int NY { get; private set; }
    public double HStep { get; private set; }
    public double VStep { get; private set; }

    internal AmpDistRasterByList(MFResolvedPoint[][] _arr, double hstep, double vstep, Func<int,int,double,VD3> _cvt) {
        Arr = _arr;
        Cvt = _cvt;

        NX = Arr.Length;
        // NY comes from the first line, so every line must have at least that length. An empty
        // outer array throws here.
        NY = Arr[0].Length;
        HStep = hstep;
        VStep = vstep;
    }

	public bool qset(int x, int y) {
        return Arr[x][y].PointSet();
    }

	public int Mirr(int x, int y) {
        return Arr[x][y].AX;
    }

	public int Pan(int x, int y) {
        return Arr[x][y].AY;
    }

	public int Amp(int x, int y) {
        return Arr[x][y].Amp;
    }

	public int Dist(int x, int y) {
        return Arr[x][y].Dist;
    }

	public VD3 Point(int x, int y) {
        MFResolvedPoint[] pl = Arr[x];
        // The converter takes AX as the mirror and AY as the pan, the same as Mirr and Pan.
        return Cvt(pl[y].AX, pl[y].AY, pl[y].Dist);
    }

    public bool GetInfo(int x, int y, out int pan, out int mirr, out int amp, out int dist) {
        MFResolvedPoint[] pl = Arr[x];
        pan = pl[y].AY;
        mirr = pl[y].AX;
        amp = pl[y].Amp;
        dist = pl[y].Dist;
        return pl[y].PointSet();
    }
}

public class AmpDistRasterByRSPad : IAmpDistRaster {
    RSPadCS m_rsp;

    Func<int, int, double, VD3> Cvt;
    MemI m_dist;
    MemS m_amp;
    ScanRect m_rect;

	public bool RawPoints { get { return false; } }
    public int NX { get; private set; }
    public int NY { get; private set; }
    public double HStep { get; private set; }
    public double VStep { get; private set; }

    internal AmpDistRasterByRSPad(RSPadCS _rsp, Func<int, int, double, VD3> _cvt) {
        m_rsp = _rsp;
        Cvt = _cvt;

        m_rect = m_rsp.CS;
        GridRect g = m_rect.GridRect;

        NX = g.NX;
        NY = g.NY;
        HStep = g.DX;
        VStep = g.DY;

        // Distances are read from bed D and amplitudes from bed A.
        m_dist = (MemI)m_rsp.RSP.GetBedArray("D");
        m_amp = (MemS)m_rsp.RSP.GetBedArray("A");
    }

	public bool qset(int x, int y) {
        // This set test treats any nonzero distance as set, the same as GetInfo.
        return m_dist[x, y] != 0;
    }

	public int Mirr(int x, int y) {
        int pan, mirr;
        // The angles are worked out from x and y on every call rather than stored. GetInfo gets
        // both in a single call.
        ScanRect.GetUVUnit(m_rect.ScanRectData, x, y, out pan, out mirr);
        return mirr;
    }

	public int Pan(int x, int y) {
        int pan, mirr;
        ScanRect.GetUVUnit(m_rect.ScanRectData, x, y, out pan, out mirr);
        return pan;
    }

	public int Amp(int x, int y) {
        return m_amp[x, y];
    }

	public int Dist(int x, int y) {
        return m_dist[x, y];
    }

	public VD3 Point(int x, int y) {
        int pan, mirr;
        ScanRect.GetUVUnit(m_rect.ScanRectData, x, y, out pan, out mirr);
        return Cvt(mirr, pan, m_dist[x, y]);
    }

    public bool GetInfo(int x, int y, out int pan, out int mirr, out int amp, out int dist) {
        ScanRect.GetUVUnit(m_rect.ScanRectData, x, y, out pan, out mirr);
        amp = m_amp[x, y];
        dist = m_dist[x, y];
        // A zero distance marks the cell as unset.
        return dist != 0;
    }
}

}

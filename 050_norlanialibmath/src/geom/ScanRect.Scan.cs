using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Math = System.Math;

namespace norlania.lib.math.geom
{
/// <summary>
/// Scan rectangle descriptor
/// </summary>
public class ScanRect
{
    #region Utilities
    public override string ToString()
    {
        return _scanRectData.ToString();
    }
    #endregion
    /// <param name="gr">grid rectangle for scan</param>
    /// <returns></returns>
    public static ScanRect FromSpherical(GridRect gr) { 
        // Builds a descriptor whose grid units are radians: a full circle of 2*PI is split into SX
        // = 2*PI/DX cells.
        return FromGridRect(gr,2.0*Math.PI);    
    }

    /// <summary>
    /// Create descriptor from grid rectangle in abstract units, scaled to scale parameter
    /// </summary>
    /// <param name="gr"></param>
    /// <param name="scale"></param>
    /// <returns></returns>
    public static ScanRect FromGridRect(GridRect gr,double scale) { 
        // SX and SY are cells per full circle, so a grid step DX of 2*PI/3600 gives SX = 3600. A
        // zero DX or DY gives an infinite scale.
        double unitScale = scale/gr.DX;    
        double dy = scale/gr.DY;    
        ScanRect sr = new ScanRect();
        sr.ScanRectData.X0 = MyMath.IRound(gr.X0/gr.DX);
        sr.ScanRectData.Y0 = MyMath.IRound(gr.Y0/gr.DY);
        sr.ScanRectData.NX = sr.ScanRectData.NX0 = gr.NX;
        // Only a front sector is built here, so the rear sector is empty (NX1 = 0) and starts at
        // column 0.
        sr.ScanRectData.NX1 = sr.ScanRectData.XH1 = 0;
        sr.ScanRectData.NY = gr.NY;
        sr.ScanRectData.SX = MyMath.IRound(unitScale);
        sr.ScanRectData.SY = MyMath.IRound(dy);
        sr.ScanRectData.Dir = 1;
        return sr;
    }
    /// <summary>
    /// Get grid rect from scan rect, in abstract units scaled to scale
    /// </summary>
    /// <param name="scanRectData"></param>
    /// <param name="scale"></param>
    /// <returns></returns>
    public static GridRect GetGridRect(ScanRectData scanRectData, double scale)
    {
        // Inverse of FromGridRect: the step per cell is the circle scale divided by cells per
        // circle, and the origin is X0 cells times that step.
        double unitScale = scale / scanRectData.SX;
        double dy = scale / scanRectData.SY;
        return new GridRect(scanRectData.X0 * unitScale, unitScale, scanRectData.NX,
            scanRectData.Y0 * dy, dy, scanRectData.NY);
    }

    #region ScanRect as geometric rectangle

    /// <summary>
    /// Scan image rectangle, grid units
    /// </summary>
    public GridRect GridRect
    {
        // 2.684354560E8 is Const.UNITS_PER_CIRCLE (2^28), so this grid is in angular units.
        get { return GetGridRect(ScanRectData, 2.684354560E8); }
    }

    /// <summary>
    /// Scan rectangle parameters
    /// </summary>
    public ScanRectData ScanRectData
    {
        get { return _scanRectData; }
    }

    /// <summary>
    /// obsolete
    /// </summary>
    /// <param name="scanRectData"></param>
    /// <param name="up"></param>
    /// <param name="um"></param>
    /// <param name="xr"></param>
    /// <param name="yr"></param>
    /// <returns></returns>
    public static bool GetXYDeg(ScanRectData scanRectData, double up, double um, out int xr, out int yr)
    {
        // coords relative to the scan zero point
        double x, y;
        bool b = GetXYFDeg(scanRectData, up, um, out x, out y);
        xr = MyMath.Round(x);
        yr = MyMath.Round(y);
        return b;
    }

    public bool GetXYUnit(int up, int um, out int xr, out int yr)
    {
        // coords relative to the scan zero point
        double x, y;
        bool b = GetXYFUnit(ScanRectData, up, um, out x, out y);
        xr = MyMath.Round(x);
        yr = MyMath.Round(y);
        return b;
    }

    /// <summary>
    /// Get image coordinates from angular units.
    /// Negative vertical units belong to the rear sector
    /// </summary>
    /// <param name="scanRectData"></param>
    /// <param name="up">horizontal units</param>
    /// <param name="um">vertical units</param>
    /// <param name="xr"></param>
    /// <param name="yr"></param>
    /// <returns>false if the point is outside the scan</returns>
    public static bool GetXYFUnit(ScanRectData scanRectData, int up, int um, out double xr, out double yr)
    {
        // Units are converted to cell indices: with SX = 3600, one circle of 2^28 units maps to
        // 3600 cells.
        double x = up / 2.684354560E8 * scanRectData.SX;
        double y = um / 2.684354560E8 * scanRectData.SY;
        int nx = scanRectData.NX0;
        xr = yr = 0.0;
        double dx;
        // A non-negative vertical value addresses the front sector. A negative one addresses the
        // rear sector, whose vertical sign is flipped back before use.
        if (um >= 0)
        {
            if (scanRectData.NX0 == 0)
                return false;
            // Dir = -1 mirrors the horizontal axis, so X0 is stored as the negated right edge (see
            // SetIntParams).
            dx = x * scanRectData.Dir - scanRectData.X0;
        }
        else
        {
            if (scanRectData.NX1 == 0)
                return false;
            nx = scanRectData.NX1;
            y = -y;
            // Rear-sector columns follow the front ones in the image, starting at column XH1.
            xr = scanRectData.XH1;
            dx = x * scanRectData.Dir - scanRectData.X1;
        }
        // A point is accepted only if it rounds to a column in [0, nx). The left bound is strict
        // at -0.5, while the row test below allows -0.5 itself.
        if (dx <= -0.5 || dx >= nx - 0.5)
            return false;
        yr = y - scanRectData.Y0;
        if (yr < -0.5 || yr >= scanRectData.NY - 0.5)
            return false;
        xr += dx;
        return true;
    }

    /// <summary>
    /// Get image coordinates from angles in degrees
    /// </summary>
    /// <param name="scanRectData"></param>
    /// <param name="up"></param>
    /// <param name="um"></param>
    /// <param name="xr"></param>
    /// <param name="yr"></param>
    /// <returns></returns>
    public static bool GetXYFDeg(ScanRectData scanRectData, double up, double um, out double xr, out double yr)
    {
        // Degrees are rounded to whole angular units before conversion, so sub-unit precision is
        // lost.
        double u = up * Const.UNITS_PER_DEGREE;
        double v = um * Const.UNITS_PER_DEGREE;
        return GetXYFUnit(scanRectData, MyMath.IRound(u), MyMath.IRound(v), out xr, out yr);
    }

    /// <summary>
    /// Get array of horiz. boundary units
    /// (0,1) - front sector,
    /// (2,3) - rear sector
    /// </summary>
    /// <param name="scanRectData"></param>
    /// <returns></returns>
    public static int[] GetHorUnits(ScanRectData scanRectData)
    {
        int[] res = new int[4];
        // us is the number of angular units per cell. Sectors with zero width are left as 0 in the
        // result.
        double us = 2.684354560E8 / scanRectData.SX;
        if (scanRectData.Dir > 0)
        {
            if (scanRectData.NX0 != 0)
            {
                res[0] = MyMath.IRound(scanRectData.X0 * us);
                res[1] = MyMath.IRound((scanRectData.X0 + scanRectData.NX0) * us);
            }
            if (scanRectData.NX1 != 0)
            {
                res[2] = MyMath.IRound(scanRectData.X1 * us);
                res[3] = MyMath.IRound((scanRectData.X1 + scanRectData.NX1) * us);
            }
        }
        else
        {
            if (scanRectData.NX0 != 0)
            {
            // For Dir < 0 the stored X0 is mirrored, so the bounds are negated and swapped to keep
            // res[0] <= res[1].
            res[0] = -MyMath.IRound((scanRectData.X0 + scanRectData.NX0) * us);
            res[1] = -MyMath.IRound(scanRectData.X0 * us);
            }
            if (scanRectData.NX1 != 0)
            {
            res[2] = -MyMath.IRound((scanRectData.X1 + scanRectData.NX1) * us);
            res[3] = -MyMath.IRound(scanRectData.X1 * us);
            }
        }
        return res;
    }
    /// <summary>
    /// Get array of Vert. boundary units
    /// </summary>
    /// <param name="scanRectData"></param>
    /// <returns></returns>
    public static int[] GetVertUnits(ScanRectData scanRectData)
    {
        // dvert is the number of angular units per row, taken from the vertical resolution SY.
        double dvert = 2.684354560E8 / scanRectData.SY;
        return new[] { MyMath.IRound(scanRectData.Y0 * dvert), MyMath.IRound((scanRectData.Y0 + scanRectData.NY) * dvert) };
    }

    /// <summary>
    /// currently, Y units are negative for rear(second) part
    /// (because Y units are grid row indexes)
    /// </summary>
    /// <param name="scanRectData"></param>
    /// <param name="ix"></param>
    /// <param name="iy"></param>
    /// <param name="u"></param>
    /// <param name="v"></param>
    public static void GetUVUnit(ScanRectData scanRectData, double ix , double iy , out int u, out int v)
    {
        // Columns from XH1 on belong to the rear sector, but only when a rear sector exists.
        bool xh = scanRectData.NX1 != 0 && ix >= scanRectData.XH1;
        v = MyMath.IRound((scanRectData.Y0 + iy) * 2.684354560E8 / scanRectData.SY);
        if (xh)
        {
            ix -= scanRectData.XH1;
            u = MyMath.IRound((scanRectData.X1 + ix) * 2.684354560E8 / scanRectData.SX) * scanRectData.Dir;
            // Rear-sector results carry a negative vertical value, matching the sign rule in
            // GetXYFUnit.
            v = -v;
        }
        else
            u = MyMath.IRound((scanRectData.X0 + ix) * 2.684354560E8 / scanRectData.SX) * scanRectData.Dir;
    }
    /// <summary>
    /// Each row of the input holds a pixel (x, y) and becomes (u, v) in degrees.
    /// </summary>
    public static double[,] ConvertPointsToCoords(ScanRectData scanRectData, int[,] _pts)
    {
        int n = _pts.GetLength(0);
        double[,] res = new double[n, 2];
        for (int i = 0; i < n; i++)
            GetUVDeg(scanRectData, _pts[i, 0], _pts[i, 1], out res[i, 0], out  res[i, 1]);
        return res;
    }
      public static int[,] ConvertPointsToUnits(ScanRectData scanRectData,int[,] _pts)
      {
          int n = _pts.GetLength(0);
          int[,] res = new int[n, 2];
          for (int i = 0; i < n; i++)
              GetUVUnit(scanRectData, _pts[i, 0], _pts[i, 1], out res[i, 0], out  res[i, 1]);
          return res;
      }
    public static void GetUVDeg(ScanRectData scanRectData, double ix , double iy , out double u, out double v)
    {
        bool xh = scanRectData.NX1 != 0 && ix >= scanRectData.XH1;
        v = (scanRectData.Y0 + iy) * 360.0 / scanRectData.SY;
        if (xh)
        {
            ix -= scanRectData.XH1;
            u = (scanRectData.X1 + ix) * 360.0 / scanRectData.SX * scanRectData.Dir;
            v = -v;
        }
        else
        {
            u = (scanRectData.X0 + ix) * 360.0 / scanRectData.SX * scanRectData.Dir;
        }
    }
    /// <summary>
    /// Convert regions arphlets in pixels to ray arcs in degrees
    /// Each element of regions contains arranged arphlets of
    /// (minX,maxX,minY,maxY). MinY is the most close to toward
    /// Y axis. When scanDesign is Qydown - TRUE, MinY and MaxY 
    /// changed due to coordinates of rear sector are oppised to
    /// front sector
    /// </summary>
    /// <param name="scanRectData"></param>
    /// <param name="pixels"></param>
    /// <param name="qydown"></param>
    /// <returns></returns>
    public static double[][] RegionsToDegrees(ScanRectData scanRectData, int[][] pixels,bool qydown)
    {
        List<double[]> L = new List<double[]>();
        foreach (int[] item in pixels)
        {
            int minX = item[0];
            int maxX = item[1];
            int minY = item[2];
            int maxY = item[3];
            if (qydown)
            {
                // With qydown the rows are counted from the other edge, so the min and max rows
                // are mirrored and swapped.
                minY = scanRectData.NY - 1 - item[3];
                maxY = scanRectData.NY - 1 - item[2];
            }
            // A region may span both sectors. Each part is clipped to its own sector and emitted
            // as a separate arc.
            if (minX < scanRectData.NX0) // Front sector
            {
                double ulmin, vdn;
                    GetUVDeg(scanRectData, minX, minY, out ulmin, out vdn);
                double urmax, vup;
                    GetUVDeg(scanRectData, Math.Min(maxX, scanRectData.NX0 - 1), maxY, out urmax, out vup);
                // A mirrored direction reverses the horizontal order, so the bounds are swapped to
                // keep the min first.
                if (scanRectData.Dir < 0)
                {
                    double z = ulmin;
                    ulmin = urmax;
                    urmax = z;
                }
                L.Add(new[] { ulmin, urmax, vdn, vup });                                                    
            }
            if (maxX > scanRectData.XH1 && scanRectData.NX1 != 0)// Rear sector
            {
                double ulmin, vdn;
                    GetUVDeg(scanRectData, Math.Max(minX, scanRectData.XH1), minY, out ulmin, out vdn);
                double urmax, vup;
                    GetUVDeg(scanRectData, Math.Min(maxX, scanRectData.NX - 1), maxY, out urmax, out vup);
                if (scanRectData.Dir < 0)
                {
                    double z = ulmin;
                    ulmin = urmax;
                    urmax = z;
                }
                // Rear vertical values are negated by GetUVDeg, so the up and down values are
                // stored in swapped order here.
                L.Add(new[] { ulmin, urmax, vup, vdn });
            }
        }
        return L.ToArray();
    }

    /// <summary>
    /// Get horizontal units boundaries of each sector from NX0,NX1,XH1,SX and X0
    /// Get vertical boundaries from NY
    /// </summary>
    /// <param name="scanRectData"></param>
    /// <param name="nx"></param>
    /// <param name="ny"></param>
    /// <param name="nx0"></param>
    /// <param name="nx1"></param>
    /// <param name="xh"></param>
    /// <param name="sx"></param>
    /// <param name="sy"></param>
    /// <param name="x0"></param>
    /// <param name="x1"></param>
    /// <param name="y0"></param>
    /// <param name="dir"></param>
    public static void SetIntParams(ScanRectData scanRectData, int nx, int ny,
                                       int nx0, int nx1, int xh, 
                                       int sx, int sy, int x0, int x1, int y0, int dir)
    {
        scanRectData.SX = sx;
        scanRectData.SY = sy;
        scanRectData.Dir = dir;
        scanRectData.NX = nx;
        scanRectData.NY = ny;
        scanRectData.NX0 = nx0;
        scanRectData.NX1 = nx1;
        scanRectData.XH1 = xh;
        // For Dir < 0 the origin is stored as the negated index of the last column. For example,
        // x0 = 10 and nx0 = 5 give X0 = -14.
        scanRectData.X0 = scanRectData.Dir > 0 ? x0 : -(x0 + nx0 - 1);    // scan of rear sector is scanned to left
        scanRectData.X1 = scanRectData.Dir > 0 ? x1 : -(x1 + nx1 - 1);    // scan of rear sector is scanned to left
        scanRectData.Y0 = y0;
    }
    public static void SetDegParams(ScanRectData scanRectData, int nx, int ny, int nx0, int nx1, int xh,
                                       double x0, double x1, double y0, double dx, double dy, int dir)
    {
        // dx and dy are cell sizes in degrees, so SX is cells per 360 degrees. For example, dx =
        // 0.1 gives SX = 3600.
        scanRectData.SX = MyMath.IRound(360.0 / dx);
        scanRectData.SY = MyMath.IRound(360.0 / dy);
        scanRectData.NX = nx;
        scanRectData.NY = ny;
        scanRectData.NX0 = nx0;
        scanRectData.NX1 = nx1;
        scanRectData.XH1 = xh;
        scanRectData.X0 = MyMath.IRound(x0 / dx);
        scanRectData.X1 = MyMath.IRound(x1 / dx);
        scanRectData.Y0 = MyMath.IRound(y0 / dy);
        scanRectData.Dir = dir;
        if (dir < 0)
        {
            // This is the same mirroring as in SetIntParams, applied after rounding to cells.
            scanRectData.X0 = -scanRectData.X0 - scanRectData.NX0 + 1;
            scanRectData.X1 = -scanRectData.X1 - scanRectData.NX1 + 1;
        }
    }
    /// <summary>
    /// allows to change vertical size cuttin FoV till specified limits
    /// </summary>
    /// <param name="scanRectData"></param>
    /// <param name="ymin"></param>
    /// <param name="ymax"></param>
    public static void VertBoundUnits(ScanRectData scanRectData, int ymin, int ymax)
    {
        // ymin = 0 first extends the range down to row 0, so rows below Y0 become part of the
        // clipping range.
        if (ymin == 0)
        {
            scanRectData.NY += scanRectData.Y0;
            scanRectData.Y0 = 0;
        }
        int ytop = MyMath.IRound(ymin / 2.684354560E8 * scanRectData.SY);
        int ybot = MyMath.IRound(ymax / 2.684354560E8 * scanRectData.SY);
        int vmin = Math.Max(scanRectData.Y0, ytop);  // bottom
        int vmax = Math.Min(scanRectData.Y0 + scanRectData.NY, ybot);    // top
        // A clip leaving 2 rows or fewer is ignored, and the rectangle keeps its previous bounds.
        if (vmax - vmin <= 2)
            return;
        scanRectData.NY = vmax - vmin; scanRectData.Y0 = vmin;
    }
    /// <summary>
    /// Returns boundaries of scan sectors
    /// 0 - part 0 from
    /// 1 - part 0 to
    /// 2 - part 1 from
    /// 3 - part 1 to
    /// 4 - minimum vertical
    /// 5 - maximum vertical
    /// </summary>
    /// <param name="scanRectData"></param>
    /// <returns></returns>
    public static int[] GetRectPixels(ScanRectData scanRectData)
    {
        var res = new int[6];
        res[0] = 0;
        res[1] = scanRectData.NX0;
        res[2] = scanRectData.XH1;
        res[3] = scanRectData.XH1 + scanRectData.NX1;
        res[4] = 0;
        res[5] = scanRectData.NY;
        return res;
    }
    /// <summary>
    /// Convert Y jacob's units to image Y coordinate
    /// </summary>
    /// <param name="scanRectData"></param>
    /// <param name="y"></param>
    /// <param name="qfront">always true</param>
    /// <returns></returns>
    public static int YtoJUnits(ScanRectData scanRectData, int y, out bool qfront)
    {
        // qfront is never set to false, even for negative input.
        qfront = true;
        if (y < 0)
        {
            y = -y; qfront = true;
        }
        return MyMath.Round((y - scanRectData.Y0) / 2.684354560E8 * scanRectData.SY);
    }

    /// <summary>
    /// Read object from string
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static ScanRect LoadFromString(string str)
    {
        string[] toks = str.Split(new char[] { ',' });
        // The input needs at least 11 comma-separated integers in field order. A short or
        // unparsable string yields null.
        if (toks.Length < 11) return null;
        try
        {
            // The object initializer fills the existing readonly ScanRectData instance in place.
            // The getter only returns it, so no new instance is assigned.
            return new ScanRect()
            {
                ScanRectData =
                {
                    NX = int.Parse(toks[0]), NY = int.Parse(toks[1]), NX0 = int.Parse(toks[2]), NX1 = int.Parse(toks[3]),
                    XH1 = int.Parse(toks[4]),
                    SX = int.Parse(toks[5]), SY = int.Parse(toks[6]), X0 = int.Parse(toks[7]), X1 = int.Parse(toks[8]),
                    Y0 = int.Parse(toks[9]), Dir = int.Parse(toks[10])
                }
            };
        }
        catch{}
        return null;
    }
    public void Save(BinaryWriter bw)  
    {
        ScanRectData.Save(bw);
    }

    public bool LoadIn(BinaryReader br)  
    {
        return ScanRectData.LoadIn(br);
    }
#endregion 

    private readonly ScanRectData _scanRectData = new ScanRectData();
}

}

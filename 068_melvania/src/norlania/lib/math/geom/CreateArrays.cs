/*
 * Builds five per-cell rasters from a grid's amplitude and distance arrays: copies of both, an
 * inclination byte from the relative distance gradient, the weighted area of each cell's connected
 * region, and a capped distance to the nearest gap. Do runs Init, InitAmpDist, InitAngle and
 * InitAreas in that order on a fresh instance, because the later steps read what Init sets.
 * InitAreas sweeps columns through a ring of NLines buffers and labels regions with a
 * reference-counted union-find.
 */
using System;

namespace norlania.lib.math.geom
{
  public class FiveArrays
  {
    public int NX, NY;
    public short[] Amp;
    public int[] Dist;
    public byte[] IncAngle;
    public byte[] AreaSize;
    public byte[] GapDist;
    internal FiveArrays(int _nx, int _ny)
    {
      NX = _nx;
      NY = _ny;
      int f1 = _nx * _ny;
      Amp = new short[f1];
      Dist = new int[f1];
      IncAngle = new byte[f1];
      AreaSize = new byte[f1];
      GapDist = new byte[f1];
    }
  }

  /// <summary>
  /// Формирует 5 массивов: amp,dist,angle,region,gap
  /// </summary>
  public class Create5Arrays
  {
    int MaxJump = 2000000;
    int NLines = 16;

    MemS m_Amp;
    MemI m_Dist;
    double m_dx, m_dy;
    double[] m_Sin;
    int m_NX, m_NY;
    FiveArrays m_res;

    int m_sx, m_sy;
    /// <summary>
    /// A non-negative m_mmap entry links a label to its parent, and a root links to itself. A
    /// negative entry is a free-list link stored as -(next+2), with -1 ending the list. m_mapcount
    /// counts the window cells and child labels that use a label, and m_mw holds each root's summed
    /// weight.
    /// </summary>
    int[] m_mmap;
    int[] m_mapcount;
    double[] m_mw;
    int m_mfree;
    int[][] m_mapbuf;
    byte[][] m_gapbufs;


    public static FiveArrays Do(RSPadCS _rsp, bool _longJumps)
    {
      var x = new Create5Arrays();
      return x.Work(_rsp, _longJumps);
    }

    FiveArrays Work(RSPadCS _rsp, bool _longJumps)
    {
      MaxJump = _longJumps ? 2000000 : 100000;
      Init(_rsp);
      InitAmpDist();
      InitAngle();
      InitAreas();
      return m_res;
    }

    void Init(RSPadCS _rsp)
    {
      m_Amp = (MemS)_rsp.RSP.GetBedArray("A");
      m_Dist = (MemI)_rsp.RSP.GetBedArray("D");

      GridRect gr = _rsp.CS.GridRect;
      m_dy = gr.DY / Const.UNITS_PER_RADIAN;
      m_dx = gr.DX / Const.UNITS_PER_RADIAN;
      int y0 = (int)gr.Y0;
      int sy = (int)gr.DY;
      m_NX = gr.NX;
      m_NY = gr.NY;

      // The larger grid step costs 255/NLines = 15 and the other is scaled by the ratio, at least
      // 1: with m_dx = 2*m_dy, m_sx = 15 and m_sy = Math.Round(7.5) = 8.
      if (m_dx > m_dy)
      {
        m_sx = (byte)(255 / NLines);
        m_sy = (byte) Math.Round(m_sx*m_dy/m_dx);
        if (m_sy == 0)
          m_sy = 1;
      }
      else
      {
        m_sy = (byte)(255 / NLines);
        m_sx = (byte) Math.Round(m_sy*m_dx/m_dy);
        if (m_sx == 0)
          m_sx = 1;
      }
      // предварительная обработка
      m_Sin = new double[m_NY];
      // Row weight for areas and for x gradients, floored at 0.001 so InitAngle never divides by
      // zero.
      for (int j = 0; j < m_NY; j++)
        m_Sin[j] = Math.Max(0.001, Math.Abs(MyMath.Sin32(y0 + j * sy << 4)));
      m_res = new FiveArrays(m_NX, m_NY);
    }

    void InitAmpDist()
    {
      int p = 0;
      for (int i = 0; i < m_NX; i++)
      {
        for (int j = 0; j < m_NY; j++)
        {
          m_res.Amp[p] = m_Amp[i, j];
          m_res.Dist[p] = m_Dist[i, j];
          p++;
        }
      }
    }

    /// <summary>
    /// A missing or zero neighbour is replaced by dd and lowers its count. Two neighbours give a
    /// central difference over two steps, one gives a one-sided difference, and none gives 0.
    /// </summary>
    void InitAngle()
    {
      for (int i = 0; i < m_NX; i++)
      {
        for (int j = 0; j < m_NY; j++)
        {
          int dd = m_Dist[i, j];
          if (dd != 0)
          {
            int dev1 = 0, dev2 = 0;
            int ww = 2;
            if (i > 0)
              dev2 = m_Dist[i - 1, j];
            if (i < m_NX - 1)
              dev1 = m_Dist[i + 1, j];
            int hh = 2;
            int hev1 = 0, hev2 = 0;
            if (j > 0)
              hev2 = m_Dist[i, j - 1];
            if (j < m_NY - 1)
              hev1 = m_Dist[i, j + 1];
            if (dev1 == 0)
            {
              dev1 = dd;
              ww--;
            }
            if (dev2 == 0)
            {
              dev2 = dd;
              ww--;
            }
            if (hev1 == 0)
            {
              hev1 = dd;
              hh--;
            }
            if (hev2 == 0)
            {
              hev2 = dd;
              hh--;
            }
            // Example: dd = 1000, left 990 and right 1010 give 20 / (2*1000*m_dx*m_Sin[j]) = 0.01
            // / (m_dx*m_Sin[j]).
            double dx = ww == 0 ? 0 : Math.Abs(dev1 - dev2) / (ww * dd * m_dx * m_Sin[j]);
            double dy = hh == 0 ? 0 : Math.Abs(hev1 - hev2) / (hh * dd * m_dy);
            double dphase = MyMath.pyth(dx, dy);
            m_res.IncAngle[i * m_NY + j] = (byte)MyMath.Round((1 - 4 * MyMath.GetPhase(dphase, 1)) * 180);
          }
        }
      }
    }

    /// <summary>
    /// Each cell joins its upper and left neighbours when they have nonzero distance differing by
    /// less than MaxJump; otherwise SetGap marks the edge. A column's outputs are written when it
    /// leaves the ring, so its area covers cells up to NLines-1 columns further on.
    /// </summary>
    void InitAreas()
    {
      // initialize variables
      m_mapbuf = new int[NLines][];
      m_gapbufs = new byte[NLines][];
      for (int i = 0; i < NLines; i++)
      {
        m_mapbuf[i] = new int[m_NY];
        m_gapbufs[i] = new byte[m_NY];
      }
      InitMMap(m_NY);
      int lastx = m_NX;
      for (int x = 0; x < lastx; x++)
      {
        // initialize gap buffers
        int k = 0;
        for (; k < m_NY; k++)
          m_gapbufs[0][k] = (byte)(x == 0 ? 255 : Math.Min(255, m_gapbufs[1][k] + m_sx));
        for (int y = 0; y < m_NY; y++)
        {
          int dist = m_Dist[x, y];
          if (dist == 0)
          {
            m_mapbuf[0][y] = -1;
            m_gapbufs[0][y] = 0;
          }
          else
          {
            int n = -1;
            if (y > 0)
            {
              // possible connection to up
              if (m_Dist[x, y - 1] != 0 && Math.Abs(m_Dist[x, y - 1] - dist) < MaxJump)
                n = m_mapbuf[0][y - 1];
              else
                SetGap(m_Amp[x, y - 1], m_Amp[x, y], ref m_gapbufs[0][y - 1],
                  ref m_gapbufs[0][y], m_sy);
            }
            if (x > 0)
            {
              // possible connection to left
              if (m_Dist[x - 1, y] != 0 && Math.Abs(m_Dist[x - 1, y] - dist) < MaxJump)
              {
                if (n >= 0)
                  n = JoinMap(n, m_mapbuf[1][y]);
                else
                  n = m_mapbuf[1][y];
              }
              else
                SetGap(m_Amp[x - 1, y], m_Amp[x, y], ref m_gapbufs[1][y], 
                  ref m_gapbufs[0][y], m_sx);
            }
            // A cell with no connected neighbour opens a new label. Every cell adds a reference to
            // its label and adds its row weight to the root.
            if (n < 0)
              n = GetFreeMap();
            m_mapbuf[0][y] = n;
            m_mapcount[n]++;
            m_mw[GetMMap(n)] += m_Sin[y];
          }
        }
        const int p0 = 1;
        if (x > 0)
          ImproveGapLine(p0, x);

        // calculate region area & gap value up to NLines lines back
        if (x >= NLines - 1)
        {
          // One of m_sx and m_sy is always 15, so sxx is 7; a gap of 255 gives 36, which is capped
          // at 31.
          int sxx = Math.Max(m_sx, m_sy) / 2;
          int xc = x - NLines + 1;
          for (int y = 0; y < m_NY; y++)
          {
            int n = m_mapbuf[NLines - 1][y];
            if (n >= 0)
            {
              int area = MyMath.Round(m_mw[GetMMap(n)]);
              m_res.AreaSize[xc * m_NY + y] = (byte)Math.Min(area, 255);
              if (--m_mapcount[n] == 0)
                ReturnMapToFree(n);
              m_res.GapDist[xc * m_NY + y] = (byte)Math.Min(m_gapbufs[NLines - 1][y] / sxx, 31);
            }
          }
        }
        // shift buffers
        int[] nn = m_mapbuf[NLines - 1];
        byte[] pp = m_gapbufs[NLines - 1];
        for (int i = NLines; --i > 0; )
        {
          m_mapbuf[i] = m_mapbuf[i - 1];
          m_gapbufs[i] = m_gapbufs[i - 1];
        }
        m_mapbuf[0] = nn;
        m_gapbufs[0] = pp;
      }
      const int p1 = 1;
      ImproveGapLine(p1, m_NX);
      // Writes the columns still in the ring, column NX-p at index p, which is every column when
      // NX < NLines. Here the doubled gap is divided by the full step 15, so 255 gives 34, capped
      // at 31.
      for (int p = 1; p < NLines && p <= m_NX; p++)
      {
        int sxx = Math.Max(m_sx, m_sy);
        int xc = m_NX - p;
        for (int y = 0; y < m_NY; y++)
        {
          int n = m_mapbuf[p][y];
          if (n >= 0)
          {
            int area = MyMath.Round(m_mw[GetMMap(n)]);
            m_res.AreaSize[xc * m_NY + y] = (byte)Math.Min(area, 255);
            m_res.GapDist[xc * m_NY + y] = (byte)Math.Min(2 * m_gapbufs[p][y] / sxx, 31);
          }
        }
      }
    }

    /// <summary>
    /// Chamfer-style relaxation of column p0. The forward pass lowers each cell via the row above
    /// (+m_sy) and the older column (+m_sx). The backward pass lowers it via the row below, then
    /// pushes it into older columns at m_sx per column, stopping at the first column it does not
    /// improve.
    /// </summary>
    void ImproveGapLine(int p0, int a)
    {
      // frontal pass
      int i = 0;
      for (; i < m_NY; i++)
      {
        int v = m_gapbufs[p0][i];
        if (i > 0)
          v = Math.Min(v, m_gapbufs[p0][i - 1] + m_sy);
        if (p0 < a)
          v = Math.Min(v, m_gapbufs[p0 + 1][i] + m_sx);
        m_gapbufs[p0][i] = (byte)v;
      }
      // rear pass
      int j = m_NY;
      while (--j >= 0)
      {
        int v = j == m_NY - 1 ? 255 : m_gapbufs[p0][j + 1] + m_sy;
        if (m_gapbufs[p0][j] > v)
          m_gapbufs[p0][j] = (byte)v;
        else
          v = m_gapbufs[p0][j];
        for (int p = p0 + 1; p < NLines && p <= a; p++)
        {
          v += m_sx;
          if (m_gapbufs[p][j] <= v)
            break;
          m_gapbufs[p][j] = (byte)v;
        }
      }
    }

    /// <summary>
    /// The lower-amplitude cell becomes a gap source with 0 (on a tie, gap2 does). The other cell
    /// is cut to at most (step+1)/2, for example 8 for step 15.
    /// </summary>
    void SetGap(
      short am1, short am2, ref byte gap1, ref byte gap2, int step)
    {
      if (am1 < am2)
      {
        gap1 = 0;
        gap2 = (byte)Math.Min(gap2, (step + 1) / 2);
      }
      else
      {
        gap2 = 0;
        gap1 = (byte)Math.Min(gap1, (step + 1) / 2);
      }
    }

    /// <summary>
    /// Формирует репрезентер карты разделения фигур
    /// </summary>
    /// <performance>fast</performance>
    /// <param name="size">размер исходной карты</param>
    void InitMMap(int size)
    {
      // initialize by a free list of links
      m_mmap = new int[size];
      m_mapcount = new int[size];
      m_mw = new double[size];
      m_mfree = 0;
      // Chains every label into the free list: for size 4, m_mmap becomes [-3, -4, -5, -1] with
      // head 0.
      for (int i = 1; i < size; i++)
        m_mmap[i - 1] = -i - 2;
      m_mmap[size - 1] = -1;
    }

    /// <summary>
    /// Pops the free-list head, first growing all three arrays by half (16 to 24) when the list is
    /// empty. From [-3, -4, -5, -1] it returns 0, and the head becomes -2 - (-3) = 1.
    /// </summary>
    int GetFreeMap()
    {
      if (m_mfree < 0)
      {
        // expand the repr.map buffers
        int n = m_mmap.Length;
        int y = n * 3 / 2;
        Array.Resize(ref m_mmap, y);
        Array.Resize(ref m_mw, y);
        Array.Resize(ref m_mapcount, y);
        for (int i = n; i < y - 1; i++)
          m_mmap[i] = -i - 1 - 2;
        m_mmap[y - 1] = -1;
        m_mfree = n;
      }
      int res = m_mfree;
      m_mfree = m_mmap[res];
      if (m_mfree >= 0)
        throw new Exception("Allocated item in free list");
      m_mfree = -2 - m_mfree;
      m_mapcount[res] = 0;
      m_mw[res] = 0;
      m_mmap[res] = res; // self-linked means "representative element"
      return res;
    }

    /// <summary>
    /// Drops the reference ar held on its parent, which can free the parent in turn, then pushes ar
    /// onto the free list with the old head stored as -2 - head.
    /// </summary>
    void ReturnMapToFree(int ar)
    {
      int m = m_mmap[ar];
      if (m != ar)
      {
        // not representative, decrement count and remove recursively
        if (--m_mapcount[m] == 0) ReturnMapToFree(m);
      }
      m_mmap[ar] = -2 - m_mfree;
      m_mfree = ar;
    }

    int GetMMap(int ar)
    {
      // find representative
      int m = m_mmap[ar];
      if (m == ar)
        return ar;
      int ar1 = GetMMap(m);
      /* path compression: the way is done. Now we may attach
      everything in the way directly to the representer.
      if we don't do this, the algorithm is exponential. */
      SetMap(m, ar1);
      return ar1;
    }

    int JoinMap(int ar, int ar1)
    {
      ar = GetMMap(ar);
      ar1 = GetMMap(ar1);
      if (ar == ar1)
        return ar; // same region
      // join them, the picture as a whole:
      // the old rep's link becomes the new rep, both count become equal
      /* note that the whole operation is delayed.
       * the same technique is recursively applied to join
       * the subsequent repr.elements. */
      SetMap(ar1, ar);
      m_mw[ar] += m_mw[ar1];
      m_mw[ar1] = 0;
      return ar;
    }

    /// <summary>
    /// The old parent loses a reference and is freed when its count reaches zero, and the new
    /// parent gains one; self-links of roots are never counted.
    /// </summary>
    void SetMap(int idx, int newval)
    {
      int oval = m_mmap[idx];
      if (oval == newval)
        return;
      if (oval != idx)
      {
        // old item not representative, decrement count and remove recursively
        if (--m_mapcount[oval] == 0)
          ReturnMapToFree(oval);
      }
      if (newval != idx)
        m_mapcount[newval]++;
      m_mmap[idx] = newval;
    }
  }
}

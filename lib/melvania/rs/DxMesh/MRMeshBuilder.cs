/*
 * Turns a masked height raster into a triangle mesh. MakeFace classifies every raster cell by
 * which triangles its valid corners and accepted edges allow, erases small connected patches and
 * merges runs of full cells into larger square blocks, level by level. It then marks the vertices
 * those faces use and the blocks that must be fanned. CalcPart numbers the vertices inside a
 * window, writes triangles into Fcs, fills Pts and VMap, and computes normals for the window's
 * border vertices. BuildMesh runs this once over the whole grid, while BuildSepMesh tiles the grid
 * and passes each part to SepMeshSaver.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using melvania.lib.Gen;

using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Interfaces;
using Microsoft.DirectX.Direct3D;

using melvania.DxExport;
using melvania.processing.markers;
using melvania.dx.DxMeshProvider;

using MelreVio;

namespace melvania.rs.DxMesh
{
  // Create mesh from array of heights & raster marks
  public class MRMeshBuilder : IMeshBuilder
  {
    public BitMask VMask = null; // Region bit-map
    /// <summary>
    /// Heights indexed [i,j]; they also decide which diagonal splits a cell, the one with the
    /// smaller height difference winning.
    /// </summary>
    public MemI Z = null; // Raster
    public MemS Amp = null; // Amplitude raster (for texture)

    // Geometric params
    public GridRect GR = null;
    public Matr CT = null;
    public IProjPoint IPP = null;

    /// <summary>
    /// Optional; it receives the block origin, the new size and the old size, and a false result
    /// keeps that block from being merged.
    /// </summary>
    public MRCheckFace CheckFunc = null; // Remove snakes
    /// <summary>
    /// Must be set before building: each pair of adjacent valid pixels is passed to it, and a false
    /// result drops that edge from the mesh.
    /// </summary>
    public MRCheckFace CheckEdge = null; // Filter linear triangulation

    private int m_minsize = 10; // Ignore faces with pixels count less than this
    private BitMask VertMask = null; // Points, used as vertices;
    private BitMask BrkFaceMask = null; // Face center, used to divide faces
    private int m_cf; // Array diminishing coef
    private int m_maxdep; // Max levels of sub-division
    private int NX = 0;
    private int NY = 0;
    private BitMask BigMask = null;

    /// <summary>
    /// Per-cell code: 0 empty, 1 to 4 one triangle, 5 a full quad, and 6 and up the cells of a
    /// merged block, one code per merge level.
    /// </summary>
    private MemB Faces = null;

    /// <summary>
    /// Code and block size of the top merge level reached in MakeFace; CalcPart starts its passes
    /// from them.
    /// </summary>
    private int FCMax = 2; // Max face code value
    private int FSMax = 1; // Max uncutted face size


    /// <summary>
    /// A value of 1 or less turns off RemoveSmall; a larger value also sets the size of its search
    /// stack.
    /// </summary>
    public int Small
    {
      get { return m_minsize; }
      set { m_minsize = value; }
    }

    public int NV = 0; // Vertices count

    public int NF = 0; // Face count
    public int NN = 0; // Normal count
    /// <summary>
    /// Sized to hold 2*(vertices+fan centres) triangles; only the first NF entries are filled.
    /// </summary>
    public MemIF Fcs = null; // Uncompacted faces - array of triangles


    /// <summary>
    /// Axis steps around a point, with the first repeated so that GetNorm can pair the last
    /// direction with the first.
    /// </summary>
    static int[,] dirs = { { 1, 0 }, { 0, 1 }, { -1, 0 }, { 0, -1 }, { 1, 0 } };

    public MemFPT Pts = null; // Points
    /// <summary>
    /// Pairs of vertex index and packed normal, NN pairs in all.
    /// </summary>
    public MemI Norms = null; // Normal for every vertex
    /// <summary>
    /// Global raster index (j*NX+i) of each vertex in the current part.
    /// </summary>
    public MemI VMap = null; // Point->Node map

    /// <summary>
    /// Maps window coordinates to a vertex index, or to -1 for pixels that are not vertices.
    /// </summary>
    private MemI VertMap = null; // VMask->Vertex map, for current part

    public MRMeshBuilder()
    {
    }

    /// <summary>
    /// Cell corners are (i,j), (i,j+1), (i+1,j) and (i+1,j+1); dir 0 to 3 points to the neighbour
    /// at i+1, j+1, i-1 and j-1. Two cells connect only when both faces cover the side they share.
    /// Codes 5 and up cover every side, while each triangle code lacks two sides: codes 1 and 3
    /// lack the i+1 side, so dir 0 rejects them here and rejects codes 2 and 4 in the neighbour.
    /// </summary>
    private bool IsConnected(int qthis, int qnext, int dir)
    {
      if (qthis == 0 || qnext == 0) return false;
      switch(dir)
      {
        case 0:
          return qthis != 1 && qthis != 3 && qnext != 2 && qnext != 4;
        case 1:
          return qthis != 1 && qthis != 2 && qnext != 3 && qnext != 4;
        case 2:
          return qthis != 2 && qthis != 4 && qnext != 1 && qnext != 3;
        case 3:
          return qthis != 3 && qthis != 4 && qnext != 1 && qnext != 2;
      }
      return false;
    }

    /// <summary>
    /// Erases each connected patch that holds at most m_minsize face cells and returns how many
    /// triangles were removed. BFMask marks cells known to belong to a larger patch, and CMask
    /// marks the cells of the patch being searched; cell indices are packed as i*NY1+j. The search
    /// is capped at m_minsize cells, so one more connected cell, or contact with a BFMask cell,
    /// ends it and keeps the whole patch.
    /// </summary>
    private int RemoveSmall()
    {
      int NX1 = NX - 1, NY1 = NY - 1;
      int[] stk = new int[m_minsize];
      BitMask BFMask = new BitMask(NX1, NY1),
        CMask = new BitMask(NX1, NY1);
      int res = 0;

      for (int i = 0; i < NX1; i++)
        for (int j = 0; j < NY1; j++)
        {
          int q = Faces[i, j];
          if (Faces[i, j] == 0 || BFMask[i, j])
            continue;
          bool boo = false;
          // A cell joined to a patch already proved large is large too, so no search is needed.
          if (i > 0 && BFMask[i - 1, j] && IsConnected(q, Faces[i - 1, j], 2))
            boo = true;
          else if (j > 0 && BFMask[i, j - 1] && IsConnected(q, Faces[i, j - 1], 3))
            boo = true;
          else if (i < NX1 - 1 && BFMask[i + 1, j] && IsConnected(q, Faces[i + 1, j], 0))
            boo = true;
          else if (j < NY1 - 1 && BFMask[i, j + 1] && IsConnected(q, Faces[i, j + 1], 1))
            boo = true;
          if (boo)
          {
            BFMask.SetBit(i, j);
            continue;
          }
          int q0 = i * NY1 + j;
          stk[0] = q0;
          CMask.SetBit(i, j);
          int sz = 1;
          boo = false;
          for (int sp = 0; sp < sz; sp++)
          {
            int q1 = stk[sp];
            int i1 = q1 / NY1, j1 = q1 % NY1;
            int q11 = Faces[i1, j1];
            if (i1 > 0 && !CMask[i1 - 1, j1] && IsConnected(q11, Faces[i1 - 1, j1], 2))
            {
              if (BFMask[i1 - 1, j1] || sz == m_minsize)
              {
                boo = true;
              }
              else
              {
                CMask.SetBit(i1 - 1, j1);
                stk[sz++] = q1 - NY1;
              }
            }
            if (i1 < NX1 - 1 && !CMask[i1 + 1, j1] && IsConnected(q11, Faces[i1 + 1, j1], 0))
            {
              if (BFMask[i1 + 1, j1] || sz == m_minsize)
              {
                boo = true;
              }
              else
              {
                CMask.SetBit(i1 + 1, j1);
                stk[sz++] = q1 + NY1;
              }
            }
            if (j1 > 0 && !CMask[i1, j1 - 1] && IsConnected(q11, Faces[i1, j1 - 1], 3))
            {
              if (BFMask[i1, j1 - 1] || sz == m_minsize)
              {
                boo = true;
              }
              else
              {
                CMask.SetBit(i1, j1 - 1);
                stk[sz++] = q1 - 1;
              }
            }
            if (j1 < NY1 - 1 && !CMask[i1, j1 + 1] && IsConnected(q11, Faces[i1, j1 + 1], 1))
            {
              if (BFMask[i1, j1 + 1] || sz == m_minsize)
              {
                boo = true;
              }
              else
              {
                CMask.SetBit(i1, j1 + 1);
                stk[sz++] = q1 + 1;
              }
            }
            if (boo)
              break;
          }
          // Cells of a large patch are marked so later searches stop early. Cells of a small patch
          // are zeroed, where (code+3)/4 counts 1 triangle for codes 1 to 4 and 2 triangles for
          // code 5. CMask is cleared for the next search.
          for (int sp = 0; sp < sz; sp++)
          {
            int q1 = stk[sp];
            int i1 = q1 / NY1, j1 = q1 % NY1;
            if (boo)
              BFMask.SetBit(i1, j1);
            else
            {
              res += (Faces[i1, j1] + 3) / 4;
              Faces[i1, j1] = 0;
            }
            CMask.ClearBit(i1, j1);
          }
        }
      return res;
    }

    // Calculate BigMask - clone of VMask with skipped bits False
    private void MakeBigMask()
    {
      // BigMask has double resolution: position (2i,2j) copies pixel (i,j), and the odd position
      // between two valid neighbours is set only when CheckEdge accepts that edge. Cell-centre
      // positions stay false.
      BigMask = new BitMask(2 * NX, 2 * NY);
      for (int i = 0; i < NX; i++)
        for (int j = 0; j < NY; j++)
        {
          bool qij = VMask[i, j];
          BigMask[2 * i, 2 * j] = qij;
          if (!qij) continue;
          if (i > 0 && VMask[i - 1, j] && CheckEdge(i - 1, j, i, j))
            BigMask.SetBit(2 * i - 1, 2 * j);
          if (j > 0 && VMask[i, j - 1] && CheckEdge(i, j - 1, i, j))
            BigMask.SetBit(2 * i, 2 * j - 1);
        }
    }

    /// <summary>
    /// Builds Faces, VertMask and BrkFaceMask from VMask, Z and the check delegates; NX, NY, m_cf
    /// and m_maxdep must be set first.
    /// </summary>
    private void MakeFace()
    {
      MakeBigMask();

      Faces = new MemB(NX - 1, NY - 1);

      int cnt = 0;
      for (int i = 1; i < NX; i++)
        for (int j = 1; j < NY; j++)
        {
          // With corners A=(i-1,j-1), B=(i-1,j), C=(i,j-1) and D=(i,j), bits 1, 2, 4 and 8 stand
          // for triangles ABC, ACD, ABD and BCD. Each missing corner or edge keeps only the bits
          // of triangles that avoid it; a missing edge BD, for example, keeps 1 and 2, giving 3.
          int res = 15;
          if (!BigMask[2 * i - 2, 2 * j - 2]) res &= 8;
          if (!BigMask[2 * i - 2, 2 * j - 1]) res &= 10;
          if (!BigMask[2 * i - 2, 2 * j]) res &= 2;
          if (!BigMask[2 * i - 1, 2 * j - 2]) res &= 12;
          if (!BigMask[2 * i - 1, 2 * j]) res &= 3;
          if (!BigMask[2 * i, 2 * j - 2]) res &= 4;
          if (!BigMask[2 * i, 2 * j - 1]) res &= 5;
          if (!BigMask[2 * i, 2 * j]) res &= 1;
          bool diag = false;
          // In these cases two candidate triangles share a side but use different diagonals. The
          // triangle on the diagonal with the smaller height difference is chosen, and diag true
          // means AD. Every value the masks can produce has a case below.
          if (res == 3 || res == 12 || res == 10 || res == 5)
          {
            double d1 = Math.Abs(Z[i - 1, j - 1] - Z[i, j]);
            double d2 = Math.Abs(Z[i - 1, j] - Z[i, j - 1]);
            diag = d1 < d2;
          }

          int q = 0;
          switch (res)
          {
            case 0: q = 0; break;
            case 1: q = 1; break;
            case 2: q = 2; break;
            case 3: q = diag ? 2 : 1; break;
            case 4: q = 3; break;
            case 5: q = diag ? 3 : 1; break;
            case 8: q = 4; break;
            case 10: q = diag ? 2 : 4; break;
            case 12: q = diag ? 3 : 4; break;
            case 15: q = 5; break;
          }
          Faces[i - 1, j - 1] = (byte)q;
          // (q+3)/4 counts the triangles: 0 for empty, 1 for codes 1 to 4, 2 for q=5.
          cnt += (q + 3) / 4;
        }
      // BigMask is needed only for this classification and is released here.
      BigMask = null;
      LogWin.Default.Log.WriteLine("Initial number of faces: {0}", cnt);

      if (m_minsize > 1)
      {
        int dcnt = RemoveSmall();
        LogWin.Default.Log.WriteLine("Filtered out: {0}", dcnt);
        cnt -= dcnt;
      }


      // Divide faces in quadrodes starting with max size cf
      int fcMax = 5;
      int fsMax = 1;
      // Each level tries blocks m_cf times larger than the last: with m_cf=2 and maxdep 3, sizes
      // 2, 4 and 8 get codes 6, 7 and 8. A block is promoted only when all its sub-blocks carry
      // the previous level's code and the sub-blocks bordering it, away from the grid edge, carry
      // at least that code.
      if (m_cf > 1)
      {
        for (int level = 0; level < m_maxdep; level++)
        {
          int fsize = fsMax * m_cf;
          int ccnt = 0;
          for (int i = 0; i < NX - fsize; i += fsize)
            for (int j = 0; j < NY - fsize; j += fsize)
            {
              int i1, j1;
              bool fits = true;
              for (i1 = 0; i1 < fsize && fits; i1 += fsMax)
                for (j1 = 0; j1 < fsize && fits; j1 += fsMax)
                  if (Faces[i + i1, j + j1] != fcMax)
                    fits = false;
              // Check borders - face codes
              for (j1 = 0; j1 < fsize && fits; j1 += fsMax)
                if (i > 0 && Math.Max((int)Faces[i - fsMax, j + j1], 2) < fcMax ||
                  j > 0 && Math.Max((int)Faces[i + j1, j - fsMax], 2) < fcMax ||
                  i < NX - fsize - 1 && Math.Max((int)Faces[i + fsize, j + j1], 2) < fcMax ||
                  j < NY - fsize - 1 && Math.Max((int)Faces[i + j1, j + fsize], 2) < fcMax)
                  fits = false;
              if (fits && (CheckFunc == null || CheckFunc(i, j, fsize, fsMax)))
              {
                for (i1 = 0; i1 < fsize; i1++)
                  for (j1 = 0; j1 < fsize; j1++)
                    Faces[i + i1, j + j1] = (byte)(fcMax + 1);
                ccnt++;
              }
            }
          // The loop stops at the first level where nothing merges, so FCMax and FSMax describe
          // the largest blocks present.
          if (ccnt == 0)
            break;
          fcMax++;
          fsMax = fsize;
        }
      }
      FCMax = fcMax; FSMax = fsMax;

      // Walks the levels from the largest down. A block with the current code marks its four
      // corners as vertices. A merged block touching a lower code at its edge is flagged in
      // BrkFaceMask, so CalcPart fans it around its centre and picks up the border vertices of
      // smaller neighbours.
      VertMask = new BitMask(NX, NY);
      BrkFaceMask = new BitMask(NX, NY);
      while (fsMax > 0)
      {
        for (int i = 0; i < NX - fsMax; i += fsMax)
          for (int j = 0; j < NY - fsMax; j += fsMax)
            if (Faces[i, j] == fcMax)
            {
              VertMask[i, j] = VertMask[i, j + fsMax] =
                VertMask[i + fsMax, j] = VertMask[i + fsMax, j + fsMax] = true;
              if (fcMax > 5)
              {
                bool fBrkFace = false;
                if (i > 0 && Faces[i - 1, j] < fcMax) fBrkFace = true;
                if (i < NX - fsMax - 1 && Faces[i + fsMax, j] < fcMax) fBrkFace = true;
                if (j > 0 && Faces[i, j - 1] < fcMax) fBrkFace = true;
                if (j < NY - fsMax - 1 && Faces[i, j + fsMax] < fcMax) fBrkFace = true;
                if (fBrkFace)
                  BrkFaceMask[i, j] = true;
              }
            }
        fsMax /= m_cf;
        fcMax--;
        // With m_cf of 1, fsMax would never shrink, so only one pass is made.
        if (m_cf <= 1)
          break;
      }
      // Single-triangle cells add the three corners their triangle uses; code 4 (BCD), for
      // example, skips the (i,j) corner.
      for (int i = 0; i < NX - 1; i++)
        for (int j = 0; j < NY - 1; j++)
        {
          byte q = Faces[i, j];
          if (q == 0 || q > 5 || q == 5) continue;
          if (q != 4) VertMask[i, j] = true;
          if (q != 2) VertMask[i, j + 1] = true;
          if (q != 3) VertMask[i + 1, j] = true;
          if (q != 1) VertMask[i + 1, j + 1] = true;
        }
    }

    /// <summary>
    /// Steps from (i,j) by (di,dj), skipping non-vertex pixels when vm is set, and returns the
    /// point of the first pixel reached. Returns false if it leaves the grid or reaches a pixel
    /// outside VMask first.
    /// </summary>
    public bool GetFPT(int i, int j, int di, int dj, bool vm, out FPoint res)
    {
      res = new FPoint();
      do
      {
        i += di; j += dj;
        if (i < 0 || i >= NX || j < 0 || j >= NY || !VMask[i, j])
          return false;
      }
      while (vm && !VertMask[i, j]);
      res.FromUVZ(Z, GR, i, j, CT, IPP);
      return true;
    }

    /// <summary>
    /// Sums the cross products of the vectors to neighbouring points in consecutive directions
    /// around the point. Pairs with a missing neighbour are skipped, the sum is not normalised, and
    /// it stays zero when no pair is usable.
    /// </summary>
    public void GetNorm(int i, int j, bool useVM, out double x, out double y, out double z)
    {
      FPoint p = new FPoint();
      p.FromUVZ(Z, GR, i, j, CT, IPP);
      x = y = z = 0.0;
      FPoint fp0, fp1;
      bool v0 = GetFPT(i, j, dirs[0, 0], dirs[0, 1], useVM, out fp0);
      for (int dir = 1; dir < 5; dir++)
      {
        bool v1 = GetFPT(i, j, dirs[dir, 0], dirs[dir, 1], useVM, out fp1);
        if (v0 && v1)
        {
          x += (fp0.Y - p.Y) * (fp1.Z - p.Z) - (fp1.Y - p.Y) * (fp0.Z - p.Z);
          y += (fp0.Z - p.Z) * (fp1.X - p.X) - (fp1.Z - p.Z) * (fp0.X - p.X);
          z += (fp0.X - p.X) * (fp1.Y - p.Y) - (fp1.X - p.X) * (fp0.Y - p.Y);
        }
        v0 = v1;
        fp0 = fp1;
      }
    }

    public ConstructInfo MeshInfoHandler()
    {
      return new ConstructInfo(CI);
    }

    /// <summary>
    /// Hands out the results and then calls Close, so a later call yields nulls.
    /// </summary>
    public void CI(out MemFPT fp, out MemIF F, out MemI vm)
    {
      fp = Pts; F = Fcs; vm = VMap;
      Close();
    }

    /// <summary>
    /// Does nothing when VMask is null; otherwise meshes the whole grid as a single part.
    /// </summary>
    public void BuildMesh(int cf, int maxdep)
    {
      m_cf = cf; m_maxdep = maxdep;
      if (VMask == null)
        return;
      NX = VMask.NX; NY = VMask.NY;
      MakeFace();

      VertMap = new MemI(NX, NY);
      CalcPart(0, NX, 0, NY);
    }

    /// <summary>
    /// Logs the sizes and returns the exception for the caller to throw.
    /// </summary>
    private Exception OverflowError(int nf, int node0, int scut, int lv)
    {
      LogWin.Default.Log.WriteLine("Error!!! nf={0}, lv0={1}, nbr={2}, lv={3}", nf, node0, scut, lv);
      LogWin.Default.Log.Flush();
      return new System.Exception("Memory overflow in MakeMesh");
    }

    /// <summary>
    /// Works on the window that starts at (x0,y0), clipped to the grid. VertMap and the per-vertex
    /// loops use window coordinates, while Faces, Z and the masks use global ones. Blocks are
    /// stepped through in window coordinates, so x0 and y0 must be multiples of the largest block
    /// size for the steps to land on block origins.
    /// </summary>
    public void CalcPart(int x0, int nx, int y0, int ny)
    {
      GC.Collect();
      GC.WaitForPendingFinalizers();

      int fcMax = FCMax, fsMax=FSMax;
      nx = Math.Min(nx, NX - x0);
      ny = Math.Min(ny, NY - y0);

      int scut = 0, lv = 0, lv0 = 0;
      // Vertices are numbered i-major from 0. lv0 counts those on the window border, which are the
      // only vertices given normals below.
      for (int i = 0; i < nx; i++)
        for (int j = 0; j < ny; j++)
          if (VertMask[i + x0, j + y0])
          {
            VertMap[i, j] = lv++;
            if (i == 0 || i == nx - 1 || j == 0 || j == ny - 1)
              lv0++;
          }
          else
            VertMap[i, j] = -1;
          
      for (int i = 0; i < nx - 1; i++)
        for (int j = 0; j < ny - 1; j++)
          if (BrkFaceMask[i + x0, j + y0])
            scut++;

      // Capacity estimate of two triangles per vertex and per fan centre; each write checks it and
      // throws OverflowError when it is full.
      int nf = 2 * (lv + scut);
      int node0 = lv;

      Fcs = new MemIF(nf);
      int n=0;
      fcMax = FCMax;
      fsMax = FSMax;
      IntFace f = new IntFace();

      while (fsMax > 0)
      {
        int nt = 0, ns = 0;
        for (int i = 0; i < nx - fsMax; i += fsMax)
          for (int j = 0; j < ny - fsMax; j += fsMax)
          {
            int fc = Faces[i + x0, j + y0];
            // Besides blocks of the current code, the fsMax=1 pass (fcMax 5) also takes the
            // single-triangle cells 1 to 4.
            if (fc != fcMax && (fc == 0 || fc > 4 || fcMax != 5))
              continue;
            if (BrkFaceMask[i + x0, j + y0])
            {
              nt++;
              // The new centre vertex takes the next index and is stored in VertMap, so the final
              // loop below gives it a position from Z.
              int node = VertMap[i + fsMax / 2, j + fsMax / 2] = lv++;
              int head = node;
              // prev starts at the block's (i,j) corner. The four loops walk the border from there
              // to (i,j+fsMax), on to the far corner, to (i+fsMax,j) and back, adding a triangle
              // from the centre to each vertex met; the last triangle closes the fan at the
              // starting corner.
              int prev = VertMap[i, j];
              // View:   i >
              //      ---+---
              //      j v|
              //       Face is part of mesh and type is fcMax
              // Divide face into a fan of triangles around its center
              // VertMap contain points of mesh areas
              for (int ii = 1; ii <= fsMax; ii++)
              {
                int pt = VertMap[i, j + ii];
                if (pt >= 0)
                {
                  if (n == nf)
                    throw OverflowError(nf, node0, scut, lv);
                  f.Set(head, prev, pt); Fcs[n++] = f;
                  prev = pt;
                }
              }
              for (int ii = 1; ii <= fsMax; ii++)
              {
                int pt = VertMap[i + ii, j + fsMax];
                if (pt >= 0)
                {
                  if (n == nf)
                    throw OverflowError(nf, node0, scut, lv);
                  f.Set(head, prev, pt); Fcs[n++] = f;
                  prev = pt;
                }
              }
              for (int ii = fsMax; --ii >= 0;)
              {
                int pt = VertMap[i + fsMax, j + ii];
                if (pt >= 0)
                {
                  if (n == nf)
                    throw OverflowError(nf, node0, scut, lv);
                  f.Set(head, prev, pt); Fcs[n++] = f;
                  prev = pt;
                }
              }
              for (int ii = fsMax; --ii >= 0; )
              {
                int pt = VertMap[i + ii, j];
                if (pt >= 0)
                {
                  if (n == nf)
                    throw OverflowError(nf, node0, scut, lv);
                  f.Set(head, prev, pt); Fcs[n++] = f;
                  prev = pt;
                }
              }
            }
            else
            {
              int p00 = VertMap[i, j], p10 = VertMap[i, j + fsMax];
              int p11 = VertMap[i + fsMax, j + fsMax], p01 = VertMap[i + fsMax, j];
              // Full quads and unflagged blocks become two triangles split along the diagonal with
              // the smaller height difference; the test n > nf-2 reserves room for both.
              if (fc >= 5)
              {
                if ( n > nf-2 )
                  throw OverflowError(nf, node0, scut, lv);
                ns++;
                int d1 = Math.Abs(Z[i + x0, j + y0] - Z[i + x0 + fsMax, j + y0 + fsMax]);
                int d2 = Math.Abs(Z[i + x0 + fsMax, j + y0] - Z[i + x0, j + y0 + fsMax]);
                if (d1 < d2)
                {
                  f.Set(p00, p10, p11); Fcs[n++] = f;
                  f.Set(p11, p01, p00); Fcs[n++] = f;
                }
                else
                {
                  f.Set(p00, p10, p01); Fcs[n++] = f;
                  f.Set(p11, p01, p10); Fcs[n++] = f;
                }
              }
              else if (fc > 0)
              {
                if (n == nf)
                  throw OverflowError(nf, node0, scut, lv);
                nt++;
                // The corners map as p00=A, p10=B, p01=C and p11=D, matching the triangle bits
                // chosen in MakeFace.
                switch (fc)
                {
                  case 1: f.Set(p00, p10, p01); break;
                  case 2: f.Set(p00, p11, p01); break;
                  case 3: f.Set(p00, p10, p11); break;
                  case 4: f.Set(p10, p11, p01); break;
                }
                Fcs[n++] = f;
              }
            }
          }
        // Logs the block size, the window origin, the split quads (R) and the single triangles or
        // fans (S).
        LogWin.Default.Log.WriteLine("{0}[{3},{4}]: R={1}, S={2}; ", fsMax, ns, nt, x0,y0);
        fsMax /= m_cf;
        fcMax--;
        if (m_cf <= 1)
          break;
      }
      LogWin.Default.Log.WriteLine("");
      NF = n;
      NV = lv;
      LogWin.Default.Log.WriteLine("Result: {0} Faces", NF);
      LogWin.Default.Log.Flush();
      Pts = new MemFPT(lv);
      VMap = new MemI(lv);
      for (int i = 0; i < nx; i++)
        for (int j = 0; j < ny; j++)
        {
          int p = VertMap[i, j];
          if (p < 0)
            continue;
          FPoint fp = new FPoint();
          fp.FromUVZ(Z, GR, i + x0, j + y0, CT, IPP);
          Pts[p] = fp;
          // Example: with NX=100, global pixel (3,2) maps to 203.
          VMap[p] = ((j + y0) * NX) + i + x0;
        }
      // Normals

      Norms = new MemI(2 * lv0);
      int k = 0;
      for (int i = 0; i < nx; i++)
      {
        // Border columns take every row, while inner columns step from the first row straight to
        // the last. Math.Max keeps the step at least 1 when ny is 1.
        int di = (i == 0 || i == nx - 1) ? 1 : Math.Max(ny - 1, 1);
        for (int j = 0; j < ny; j += di)
        {
          int p = VertMap[i, j];
          if (p < 0)
            continue;
          double nx0, ny0, nz0;
          GetNorm(i + x0, j + y0, true, out nx0, out ny0, out nz0);
          Norms[2 * k] = p; //node index
          Norms[2 * k + 1] = NormalItem.CvtNormal(nx0, ny0, nz0);
          k++;
        }
      }
      // Only vertices counted in lv0 are visited; the check guards Norms, which is sized 2*lv0.
      if (k > lv0)
      {
        LogWin.Default.Log.WriteLine("Error!!! LP={0},NN={1}", lv0, k);
        LogWin.Default.Log.Flush();
        throw new System.Exception("Memory overflow in MakeMesh");
      }
      NN = k;
    }
    /// <summary>
    /// Writes the normal image first, which reads only VMask, Z and the geometry, then classifies
    /// faces once for the whole grid and saves the grid as square parts.
    /// </summary>
    public void BuildSepMesh(int cf, int maxdep, int maxsize, string fn)
    {
      m_cf = cf; m_maxdep = maxdep;
      if (VMask == null)
        return;
      NX = VMask.NX; NY = VMask.NY;
      SaveNormals(fn + ".nrm");
      MakeFace();
      SepMeshSaver builder = new SepMeshSaver(fn);

      // sstep is maxsize rounded down to a multiple of cf^maxdep, so every part starts on a block
      // boundary: cf=2, maxdep=3 and maxsize=100 give mult 8 and sstep 96.
      int mult = (int)Math.Pow(cf, maxdep);
      int sstep = maxsize - maxsize % mult;
      VertMap = new MemI(sstep+1, sstep+1);
      // Parts are sstep+1 pixels wide, so neighbouring parts share their border row of vertices.
      // With NX=200 and sstep 96, np=3 and parts start at 0, 96 and 192, the last one 8 wide.
      int np = (NX - 1) / sstep + 1, mq = (NY - 1) / sstep + 1;
      for (int p = 0; p < np; p++)
        for (int q = 0; q < mq; q++)
        {
          int x0 = p * sstep, y0 = q * sstep;
          int w = Math.Min(NX - x0, sstep + 1), h = Math.Min(NY - y0, sstep + 1);
          CalcPart(x0, w, y0, h);
          int[] pars = new int[8];
          // pars 0 to 3 give the part's extent as a fraction of the grid, scaled by 2^30; pars 4
          // to 7 give its grid coordinates in 16.16 fixed point.
          pars[0] = (int)(p * sstep / (double)(NX - 1) * 0x40000000);
          pars[1] = (int)((p * sstep + w - 1) / (double)(NX - 1) * 0x40000000);
          pars[2] = (int)(q * sstep / (double)(NY - 1) * 0x40000000);
          pars[3] = (int)((q * sstep + h - 1) / (double)(NY - 1) * 0x40000000);

          double xx0 = GR.XGrid.IToD(x0), xx1 = GR.XGrid.IToD(x0 + w - 1);
          double yy0 = GR.YGrid.IToD(y0), yy1 = GR.YGrid.IToD(y0 + h - 1);
          pars[4] = (int)(xx0*65536); pars[5] = (int)(xx1*65536);
          pars[6] = (int)(yy0*65536); pars[7] = (int)(yy1*65536);
          int texture = builder.AddTexturePart(4739155, 0, pars, 8);
          builder.AddMeshPart(NV, Pts, NF, Fcs, texture, NN, Norms);
        }
      builder.Close();
	  }
    /// <summary>
    /// Writes one pixel per raster point: grey outside VMask, otherwise a colour derived from the
    /// normal. Rows are flipped so that j=0 lands on the bottom image row.
    /// </summary>
    public void SaveNormals(string fn)
    {
      using (Bitmap bm = new Bitmap(NX, NY, PixelFormat.Format24bppRgb))
      {
        for (int j = 0; j < NY; j++)
          for (int i = 0; i < NX; i++)
          {
            Color clr = Color.FromArgb(128, 128, 128);
            if (VMask[i, j])
            {
              double nx, ny, nz;
              GetNorm(i, j, false, out nx, out ny, out nz);
              clr = NormalItem.Normal2Color(nx, ny, nz);
            }
            bm.SetPixel(i, NY - 1 - j, clr);
          }

        bm.Save(fn, ImageFormat.Bmp);
      }
    }

    /// <summary>
    /// Drops every raster and result array, then forces a collection; the geometry and delegate
    /// fields are kept.
    /// </summary>
    public void Close()
    {
      VMask = null;
      Z = null; Amp = null;

      VertMask = null; BrkFaceMask = null;
      BigMask = null; Faces = null; Fcs = null;
      Pts = null; Norms = null;
      VMap = null; VertMap = null;

      GC.Collect();
      GC.WaitForPendingFinalizers();
    }
  }


}

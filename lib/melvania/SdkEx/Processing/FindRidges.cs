/*
 * Detects ridge lines on an integer height grid by means of its smoothed discrete Laplacian. Find
 * computes the Laplacian and marks the 4-connected areas where its magnitude stays below a limit.
 * It rebuilds heights outward from those areas by local plane fits, then skeletonizes the strongly
 * positive and strongly negative Laplacian separately into chains. All results are stored as
 * layers of a copied pad, and chains can be turned into 3D polylines for the caller. Grids are
 * flat arrays indexed x*NY + y, a zero height means no data, and the size fields are set only in
 * Find, so the private helpers rely on Find having run first.
 */
using System;
using System.Collections;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.DxExport;
using melvania.lib.RSParm;

namespace melvania.SdkEx.Processing {
  /// <summary>
  /// Ridges find
  /// </summary>
  public class FindRidges {
    private ScanRect ipp;
    /// <summary>
    /// Callback turning a grid cell and a value into a 3D point; ReadChains feeds it the expanded
    /// height of the cell.
    /// </summary>
    private FGetPoint fpp;
    private RSPadM rsp;
    /// <summary>
    /// Height grid; a zero cell is treated as no data by every calculation here.
    /// </summary>
    private MemI Z;
    /// <summary>
    /// Lapl is the smoothed Laplacian of Z, Grad the smoothed half root-mean-square central
    /// difference, exz the heights expanded from the smooth area; all are rebuilt on each call of
    /// Find.
    /// </summary>
    private MemF Lapl, Grad, exz;
    /// <summary>
    /// Grid size, copied from Z at the start of Find.
    /// </summary>
    private int NX, NY;

    public FindRidges(RSPadM _rsp, ScanRect _ipp, FGetPoint _getpt) {
      rsp = _rsp;
      ipp = _ipp;
      fpp = _getpt;
      // Falls back to the D layer when there is no Z layer; if both are missing Z stays null and
      // Find returns null.
      Z = (MemI)rsp.GetBedArray("Z");
      if (Z == null)
        Z = (MemI)rsp.GetBedArray("D");
    }

    /// <summary>
    /// Collects the flat cell indices of all chains into one NX by NY mask; a duplicate index just
    /// sets the same bit again.
    /// </summary>
    private BitMask makeBitMask(int[][] ch, int NX, int NY) {
      BitMask mask = new BitMask(NX, NY);
      foreach (int[] cc in ch)
        foreach (int p in cc)
          mask.SetBit(p);
      return mask;
    }

    /// <summary>
    /// Find ridges and extend to whole area
    /// </summary>
    /// <param name="pts">to pass ridges to export.
    /// If param "FR_UseInternal" is true recognize also internal ridges, otherwise only outer ridges (boundary ones)</param>
    /// <returns>copy of the pad with the laplacian, expanded Z and detected ridge masks added</returns>
    public RSPadM Find(IParams par, NewSegment pts) {
      if (Z == null)
        return null;

      NX = Z.NX;
      NY = Z.NY;
      // FR_Smooth is the Gaussian sigma in cells, e.g. 1 gives a kernel reaching 4 cells each way.
      FillLapl(par.GetDouble("FR_Smooth", 1));
      RSPadM rspres = new RSPadM(rsp);
      BitMask exportMask = rspres.GetBedBitMask("ExportMask");
      rspres.AddBedA("Lapl", Lapl);
      double LaplLimit = par.GetDouble("FR_LaplLimit", 100);
      int MinTail = par.GetInt("FR_MinTail", 20);
      int MinSegment = par.GetInt("FR_MinSegment", 20);
      // Cells with |Lapl| under the limit form the smooth area; its pieces of fewer than 10 cells
      // are dropped before heights are expanded from it.
      BitMask smt = GetSmooth(LaplLimit, 10);
      exz = ExpandZ(smt);
      rspres.AddBedA("ExZ", exz);
      rspres.AddBedB("smt", smt);

      // The same buffer holds first the positive and then the negated negative Laplacian beyond
      // the limit, each fully rewritten before skeletonizing, so weaker cells become zero.
      MemF mp = new MemF(NX, NY);
      for (int i = 0; i < NX * NY; i++)
        mp[i] = Lapl[i] > LaplLimit ? Lapl[i] : 0;
      Skeleton sk = new Skeleton(null);
      sk.SetField(mp);
      var ch = sk.BuildChains(MinTail, MinSegment);
      BitMask rb = makeBitMask(ch, NX, NY);
      rspres.AddBedB("SPos", rb);

      for (int i = 0; i < NX * NY; i++)
        mp[i] = Lapl[i] < -LaplLimit ? -Lapl[i] : 0;
      sk = new Skeleton(null);
      sk.SetField(mp);
      var ch1 = sk.BuildChains(MinTail, MinSegment);
      rb = makeBitMask(ch1, NX, NY);
      rspres.AddBedB("SNeg", rb);

      // Read ridges
      if (pts != null) {
        // Negative-curvature chains are always exported; cells of the pad's export mask, when it
        // has one, are skipped.
        ReadChains(ch1, par, pts, exportMask);
        if (par.GetBool("FR_UseInternal", false))
          ReadChains(ch, par, pts, exportMask);
      }
      return rspres;
    }

    /// <summary>
    /// Get points from chains and pass to Lineup
    /// </summary>
    /// <param name="ch1">chains to find from (result of function BuildChains of Skeleton class)</param>
    /// <param name="par">parameters with the limits of the accepted values</param>
    /// <param name="pts">where to pass found chains</param>
    /// <param name="_ex">exclude mask. Points in this mask are skipped.</param>
    private void ReadChains(int[][] ch1, IParams par, NewSegment pts, BitMask _ex) {
      // Range limits on the absolute expanded height; they are read as integers.
      double LMin = par.GetInt("FR_LMin", 0);
      double LMax = par.GetInt("FR_LMax", 20000000);
      ArrayList line = new ArrayList();
      VD3 lp = new VD3(0, 0, 0);
      // Squared distance, so a chain is split only where consecutive points lie more than 1e5
      // apart.
      double MaxSqDist = 1e10;
      for (int k = 0; k < ch1.Length; k++) {
        foreach (int j in ch1[k]) {
          // Chains hold flat indices x*NY + y, e.g. with NY = 100 index 1234 is cell (12, 34).
          int kx = j / NY;
          int ky = j % NY;
          if (_ex != null && _ex[kx, ky])
            continue;
          if (Z[kx, ky] == 0)
            continue;
          double ez = Math.Abs(exz[kx, ky]);
          // Zero means no expanded height, so such cells are skipped even when LMin is 0.
          if (ez == 0 || ez < LMin || ez > LMax)
            continue;
          VD3 fp = fpp(kx, ky, exz[kx, ky]);
          if (line.Count == 0)
            lp = fp;
          else {
            double dst = lp.Dist2(fp);
            // On a jump the current run is closed: its last point is removed, a single remaining
            // point is discarded, otherwise the run is passed on, and the new point then starts
            // the next run.
            if (dst > MaxSqDist) {
              line.RemoveAt(line.Count - 1);
              if (line.Count == 1)
                line.Clear();
              else {
                // The same list object is cleared right after the call, so a receiver must copy
                // what it keeps.
                pts(line);
                line.Clear();
              }
            }
            lp = fp;
          }
          line.Add(fp);
        }
        // Each chain ends its own run; runs of one point are never passed.
        if (line.Count > 1)
          pts(line);
        line.Clear();
      }
    }

    /// <summary>
    /// Separable Gaussian smoothing in place, along x for each row and then along y, that ignores
    /// zero cells: each nonzero cell becomes the mean of the nonzero cells in its window, with
    /// weights renormalized to those present, and zero cells stay zero so no-data gaps do not bleed
    /// into the data.
    /// </summary>
    private void Smooth(MemF R, double s) {
      // Half width of the kernel, e.g. s = 1.5 gives n = 5 and 11 weights.
      int n = (int)(s * 3) + 1;
      double[] p = new double[n * 2 + 1];
      // Each line is written to this buffer and copied back afterwards, so a pass reads only
      // unsmoothed values of that line.
      double[] mrt = new double[Math.Max(NX, NY)];
      for (int i = -n; i <= n; i++) {
        double it = i / s;
        p[i + n] = Math.Exp(-it * it / 2);
      }
      for (int j = 0; j < NY; j++) {
        for (int i = 0; i < NX; i++)
          if (R[j + i * NY] != 0) {
            double sm = 0, ss = 0;
            // The window includes the center cell, which is nonzero here, so ss is positive and
            // the division is defined.
            for (int ik = -n; ik < n; ik++) {
              int ix = i + ik;
              if (ix < 0 || ix >= NX)
                continue;
              double val = R[j + ix * NY];
              if (val == 0)
                continue;
              sm += p[ik + n] * val;
              ss += p[ik + n];
            }
            mrt[i] = sm / ss;
          }
          else
            mrt[i] = 0;
        for (int ix = 0; ix < NX; ix++)
          R[j + ix * NY] = (float)mrt[ix];
      }
      for (int i = 0; i < NX; i++) {
        for (int j = 0; j < NY; j++)
          if (R[i * NY + j] != 0) {
            double sm = 0, ss = 0;
            for (int jk = -n; jk < n; jk++) {
              int jx = j + jk;
              if (jx < 0 || jx >= NY)
                continue;
              double val = R[i * NY + jx];
              if (val == 0)
                continue;
              sm += p[jk + n] * val;
              ss += p[jk + n];
            }
            mrt[j] = sm / ss;
          }
          else
            mrt[j] = 0;
        for (int jx = 0; jx < NY; jx++)
          R[i * NY + jx] = (float)mrt[jx];
      }
    }

    /// <summary>
    /// Per cell, the central second differences along x and along y are averaged over the axes
    /// whose two neighbors both have data; e.g. x neighbors 10 and 14 around 11 with no y pair give
    /// Lapl 2 and Grad sqrt(16)/2 = 2. Cells without data or without any full neighbor pair get 0,
    /// then both grids are smoothed with sigma rs.
    /// </summary>
    private void FillLapl(double rs) {
      Lapl = new norlania.lib.math.MemF(NX, NY);
      Grad = new norlania.lib.math.MemF(NX, NY);
      for (int i = 0; i < NX; i++) {
        for (int j = 0; j < NY; j++) {
          double mx = Z[i, j];
          if (mx == 0)
            continue;
          int ans = 0;
          double lp = 0;
          double gr = 0;
          if (i > 0 && i < NX - 1) {
            int mv1 = Z[i - 1, j];
            int mv2 = Z[i + 1, j];
            if (mv1 != 0 && mv2 != 0) {
              lp = mv1 + mv2 - 2 * mx;
              gr = MyMath.sqr((double)(mv2 - mv1));
              ans = 1;
            }
          }
          if (j > 0 && j < NY - 1) {
            int mv1 = Z[i, j - 1];
            int mv2 = Z[i, j + 1];
            if (mv1 != 0 && mv2 != 0) {
              lp += mv1 + mv2 - 2 * mx;
              gr += MyMath.sqr((double)(mv2 - mv1));
              ans++;
            }
          }
          if (ans == 0) {
            Lapl[i, j] = 0;
            Grad[i, j] = 0;
          }
          else {
            Lapl[i, j] = (float)(lp / ans);
            Grad[i, j] = (float)(Math.Sqrt(gr / ans) / 2);
          }
        }
      }
      Smooth(Lapl, rs);
      Smooth(Grad, rs);
    }

    /// <summary>
    /// Marks cells with |Lapl| below dlim, flood fills each 4-connected region of them with a
    /// queue, and clears regions of fewer than SMin cells. No-data cells have Lapl 0, so for a
    /// positive limit they count as smooth.
    /// </summary>
    private BitMask GetSmooth(double dlim, int SMin) {
      BitMask mg = new BitMask(NX, NY);
      BitMask areaStop = new BitMask(NX, NY);
      for (int i = 0; i < NX; i++)
        for (int j = 0; j < NY; j++) {
          mg[i, j] = Math.Abs(Lapl[i, j]) < dlim;
          // areaStop starts as the complement so the fill never enters non-smooth cells; it then
          // doubles as the visited flag.
          areaStop[i, j] = !mg[i, j];
        }
      // Queue of flat indices; a cell is enqueued at most once overall, so NX*NY entries suffice,
      // and each region restarts at the front.
      MemI mp = new MemI(NX * NY);
      for (int j = 0; j < NX * NY; j++)
        if (!areaStop[j]) {
          areaStop[j] = true;
          mp[0] = j;
          int tl = 0;
          int hd = 1;
          while (tl < hd) {
            int curr = mp[tl++];
            int bb = curr / NY;
            int cc = curr % NY;
            if (bb > 0 && !areaStop[curr - NY]) {
              areaStop[curr - NY] = true;
              mp[hd++] = curr - NY;
            }
            if (bb < NX - 1 && !areaStop[curr + NY]) {
              areaStop[curr + NY] = true;
              mp[hd++] = curr + NY;
            }
            if (cc > 0 && !areaStop[curr - 1]) {
              areaStop[curr - 1] = true;
              mp[hd++] = curr - 1;
            }
            if (cc < NY - 1 && !areaStop[curr + 1]) {
              areaStop[curr + 1] = true;
              mp[hd++] = curr + 1;
            }
          }
          // hd is the region's cell count, since everything enqueued for it is still in mp[0..hd).
          if (hd < SMin) {
            tl = 0;
            while (tl < hd) {
              mg[mp[tl++]] = false;
            }
          }
        }
      return mg;
    }

    /// <summary>
    /// Find zeros of laplacian
    /// </summary>
    private BitMask FindZeros(double dlim, double rad) {
      // Marks, for each neighbor pair along x and along y whose Laplacian signs differ, the cell
      // of smaller magnitude, zero counting as non-negative. It then keeps only marks that have
      // both a value above dlim and one below -dlim strictly within radius rad, so weak sign flips
      // are dropped.
      norlania.lib.math.geom.BitMask bm = new BitMask(NX, NY);

      for (int i = 1; i < NX; i++) {
        for (int j = 0; j < NY; j++) {
          double v1 = Lapl[i - 1, j];
          double v2 = Lapl[i, j];
          bool s1 = v1 < 0;
          bool s2 = v2 < 0;
          if (s1 != s2) {
            if (Math.Abs(v1) < Math.Abs(v2))
              bm.SetBit(i - 1, j);
            else
              bm.SetBit(i, j);
          }
        }
      }

      for (int j = 0; j < NX; j++)
        for (int i = 1; i < NY; i++) {
          double v1 = Lapl[j, i - 1];
          double v2 = Lapl[j, i];
          bool s1 = v1 < 0;
          bool s2 = v2 < 0;
          if (s1 != s2) {
            if (Math.Abs(v1) < Math.Abs(v2))
              bm.SetBit(j, i - 1);
            else
              bm.SetBit(j, i);
          }
        }

      int jmp = (int)rad;
      double R2 = rad * rad;
      for (int i = 0; i < NX; i++) {
        for (int j = 0; j < NY; j++) {
          if (!bm[i, j])
            continue;
          bool m0 = false, m1 = false;
          // The outer loop stops once both signs are seen; the inner break leaves only the current
          // column.
          for (int ui = i - jmp; ui <= i + jmp && !(m0 && m1); ui++) {
            if (ui < 0 || ui >= NX)
              continue;
            for (int uj = j - jmp; uj <= j + jmp; uj++) {
              if (uj < 0 || uj >= NY)
                continue;
              if (MyMath.sqr((double)(j - uj)) + MyMath.sqr((double)(i - ui)) >= R2)
                continue;
              if (Lapl[ui, uj] > dlim)
                m1 = true;
              if (Lapl[ui, uj] < -dlim)
                m0 = true;
              if (m0 && m1)
                break;
            }
          }
          if (!(m0 && m1))
            bm.ClearBit(i, j);
        }
      }
      return bm;
    }

    #region Expand z
    /// <summary>
    /// Keeps Z on the smooth mask and grows heights outward. Cells just outside the mask are fitted
    /// first from all known neighbors. A breadth-first spread then reaches unmasked neighbors whose
    /// Laplacian sign equals that of the cell they are reached from, each fitted from known
    /// neighbors of that sign. Cells never reached, or whose fit fails, stay 0.
    /// </summary>
    private MemF ExpandZ(BitMask mg) {
      MemF res = new MemF(NX, NY);
      BitMask bd = new BitMask(NX, NY);
      for (int i = 0; i < NX * NY; i++)
        if (mg[i])
          res[i] = Z[i];
        else
          res[i] = 0;
      MemI mem = new MemI(NX * NY);
      int bot = 0, cursor = 0;
      for (int i = 0; i < NX * NY; i++)
        if (IsAtBound(i, mg))
          if (FillZ(res, i, 0)) {
            mem[bot++] = i;
            // bd marks filled cells so none is fitted twice; a failed cell stays unmarked and can
            // be tried again from another neighbor.
            bd.SetBit(i);
          }
      while (cursor < bot) {
        int curr = mem[cursor++];
        int sg = Math.Sign(Lapl[curr]);
        int bb = curr / NY;
        int cc = curr % NY;
        if (bb > 0 && !mg[curr - NY] && !bd[curr - NY] && sg == Math.Sign(Lapl[curr - NY]))
          if (FillZ(res, curr - NY, sg)) {
            mem[bot++] = curr - NY;
            bd.SetBit(curr - NY);
          }
        if (bb < NX - 1 && !mg[curr + NY] && !bd[curr + NY] && sg == Math.Sign(Lapl[curr + NY]))
          if (FillZ(res, curr + NY, sg)) {
            mem[bot++] = curr + NY;
            bd.SetBit(curr + NY);
          }
        if (cc > 0 && !mg[curr - 1] && !bd[curr - 1] && sg == Math.Sign(Lapl[curr - 1]))
          if (FillZ(res, curr - 1, sg)) {
            mem[bot++] = curr - 1;
            bd.SetBit(curr - 1);
          }
        if (cc < NY - 1 && !mg[curr + 1] && !bd[curr + 1] && sg == Math.Sign(Lapl[curr + 1]))
          if (FillZ(res, curr + 1, sg)) {
            mem[bot++] = curr + 1;
            bd.SetBit(curr + 1);
          }
      }

      return res;
    }
    /// <summary>
    /// Least-squares plane z = a*k + b*m + c through the nonzero neighbors within two cells, the
    /// four corners of the 5 by 5 window excluded; c is the height at the cell. The sums form the
    /// normal equations with matrix [[s0,s1,s02],[s1,s3,s01],[s02,s01,cnt]], dt is its determinant,
    /// and c follows by Cramer's rule. A sign of +1 or -1 admits only neighbors whose Laplacian is
    /// not of the opposite sign.
    /// </summary>
    private bool FillZ(MemF res, int i, int sgn) {
      int bb = i / NY;
      int cc = i % NY;
      double s0 = 0, s1 = 0, s2 = 0, s3 = 0, s12 = 0, s02 = 0, s01 = 0, sz = 0, cnt = 0;
      double x2, y2;
      double xy;
      double z;
      for (int k = -2; k <= 2; k++)
        if (bb + k >= 0 && bb + k < NX)
          for (int m = -2; m <= 2; m++)
            if (cc + m >= 0 && cc + m < NY && Math.Abs(k) + Math.Abs(m) < 4) {
              int p = i + k * NY + m;
              if (res[p] == 0)
                continue;
              if (sgn > 0 && (Lapl[p] < 0))
                continue;
              if (sgn < 0 && (Lapl[p] > 0))
                continue;
              x2 = k * k;
              y2 = m * m;
              xy = k * m;
              z = res[p];

              s0 += x2;
              s1 += xy;
              s2 += k * z;
              s3 += y2;
              s12 += m * z;
              s02 += k;
              s01 += m;
              sz += z;
              cnt++;
            }
      double dt = (s0 * s3 - s1 * s1) * cnt + 2 * s1 * s02 * s01 - s02 * s02 * s3 - s01 * s01 * s0;
      // Singular when there are fewer than three usable neighbors or all of them lie on one line;
      // the cell is then left unfilled.
      if (dt == 0)
        return false;
      res[i] = (float)(((s0 * s3 - s1 * s1) * sz + (s1 * s02 - s0 * s01) * s12 + (s1 * s01 - s3 * s02) * s2) / dt);
      return true;
    }
    /// <summary>
    /// Clears every set bit of vk that has a set bit of vz strictly within radius rad.
    /// </summary>
    private void ClearVic(BitMask vk, BitMask vz, double rad) {
      int jmp = (int)rad;
      double R2 = rad * rad;
      for (int i = 0; i < NX; i++) {
        for (int j = 0; j < NY; j++) {
          if (!vk[i, j])
            continue;
          for (int ui = i - jmp; ui <= i + jmp; ui++) {
            if (ui < 0 || ui >= NX)
              continue;
            for (int uj = j - jmp; uj <= j + jmp; uj++) {
              if (uj < 0 || uj >= NY)
                continue;
              if (MyMath.sqr((double)(j - uj)) + MyMath.sqr((double)(i - ui)) >= R2)
                continue;
              if (vz[ui, uj])
                vk.ClearBit(i, j);
            }
          }
        }
      }

    }
    /// <summary>
    /// True for a cell outside mg that has a 4-neighbor inside it.
    /// </summary>
    private bool IsAtBound(int i, BitMask mg) {
      int bb = i / NY;
      int cc = i % NY;
      if (mg[i])
        return false;
      if (bb > 0 && mg[i - NY])
        return true;
      if (cc > 0 && mg[i - 1])
        return true;
      if (bb < NX - 1 && mg[i + NY])
        return true;
      if (cc < NY - 1 && mg[i + 1])
        return true;
      return false;
    }
    #endregion

    /// <summary>
    /// Splits the excluded planes and edges into areas and logs their count
    /// </summary>
    /// <returns>always null</returns>
    public RSPadM CheckPlanes(IParams par) {
      // Returns null on every path; the only output is the logged number of areas that SplitArea
      // yields for the union of the APlanes and AEdges layers of the Exclude pad.
      System.IO.TextWriter lg = melvania.lib.Gen.LogWin.Default.Log;
      RSPadM bp = null;
      if (!par.Has("Exclude"))
        return null;
      bp = (RSPadM)par.Get("Exclude");
      BitMask planes = bp.GetBedBitMask("APlanes");
      BitMask mask = bp.GetBedBitMask("AEdges");
      if (planes == null || mask == null)
        return null;
      mask = new BitMask(mask);
      mask.AllOr(planes);
      BitMask[] rms = mask.SplitArea();
      lg.WriteLine("{0} areas found", rms.Length);
      foreach (BitMask bb in rms) {
        BitMask cc = new BitMask(bb);
        cc.AllAnd(planes);
      }
      return null;
    }
  }
}

/*
 * Matches two sets of markers, given as 3D directions or as points in the complex plane, and
 * returns pairs of marker indices. Directions are first taken to the plane by stereographic
 * projection. GetSignature then records, for each marker, its nearest neighbours as seen after a
 * sphere rotation that moves that marker to the origin. TryAlign alternates two steps on one
 * MrkSetCorrespondence, whose Ref1, Ref2 and Weight1 arrays both steps read. ExpandCorr greedily
 * adds one-to-one pairs, scored by CmpCplxSets comparing neighbour sets. TestCorr drops pairs
 * whose triangles disagree in shape. The loop stops once a round no longer raises the pair count.
 */
using System;
using System.Collections.Generic;
using norlania.lib.math.geom;
using System.Numerics;
using complex = System.Numerics.Complex;
using VD3 = norlania.lib.math.geom.VD3;

namespace melvania.processing.markers.align
{

  public class ConstellationSpherical
  {
    /// <summary>
    /// The 3D set is projected with zup true, while P2 is used as already projected. VLim of
    /// Double.MaxValue makes the radial factor practically 1.
    /// </summary>
    public static int[,] GetCorr(List<VD3> P1, List<complex> P2, int NClose, double RLim)
    {
      var ssign = GetSignature(NClose, P1, true);
      var simg = GetSignature(NClose, P2);
      int[,] corr = getCorr(ssign, simg, RLim, Double.MaxValue);
      return corr;
    }

    /// <summary>
    /// Flattens the correspondence into an N×2 array: column 0 holds the index in the first set and
    /// column 1 the index in the second. Both callers pass usepos false, so TestCorr also keeps
    /// only the heaviest triangle component.
    /// </summary>
    private static int[,] getCorr(List<SphMrkSignature> SignMrk,
      List<SphMrkSignature> ImgMrk,
      double RLim,
      double VLim
      )
    {
      var mcorr = TryAlign(SignMrk, ImgMrk, RLim, false, VLim);
      int N = mcorr.CorrList.Count;
      int[,] res = new int[N, 2];
      for (int i = 0; i < N; i++)
      {
        res[i, 0] = mcorr.CorrList[i].a;
        res[i, 1] = mcorr.CorrList[i].b;
      }
      return res;
    }

    public static int[,] GetCorr(List<VD3> P1, List<VD3> P2, int NClose, double RLim, double VLim)
    {
      var ssign = GetSignature(NClose, P1, true);
      var simg = GetSignature(NClose, P2, true);
      int[,] corr = getCorr(ssign, simg, RLim, VLim);
      return corr;
    }

    /// <summary>
    /// Each round extends the current pairs and then prunes them. Iteration stops when the
    /// surviving count does not grow or is zero, so the result is the pairs left after the last
    /// prune.
    /// </summary>
    public static MrkSetCorrespondence TryAlign(List<SphMrkSignature> sbase, List<SphMrkSignature> simg, double lim, bool usepos, double vlim
      )
    {
      int N1 = sbase.Count;
      int N2 = simg.Count;
      // Radius for TestPos: an offset of 0.2 or more between signature origins gives weight 0.
      double plim = 0.2;
      var corr = new MrkSetCorrespondence(new List<SIID>(), N1, N2);
      int prevcnt = 0;
      for (;;)
      {
        ConstellationSpherical.ExpandCorr(sbase, simg, corr, usepos, lim, plim, vlim);
        int icur = ConstellationSpherical.TestCorr(sbase, simg, corr, lim, !usepos);
        if (icur <= prevcnt || icur == 0)
          break;
        prevcnt = icur;
      }
      corr.Print();
      return corr;
    }

    /// <summary>
    /// Linear falloff. For example, |pt| = 0.1 with lim = 0.2 gives 0.5, and anything at or beyond
    /// lim gives 0.
    /// </summary>
    static double TestPos(complex pt, double lim)
    {
      return Math.Max(1 - pt.Magnitude / lim, 0);
    }

    /// <summary>
    /// With r = tan of half the polar angle (see GetCplx), (r1−r2)/(1+r1·r2) is the tangent of the
    /// difference of those half-angles. The weight falls quadratically to 0 when |v| reaches vlim.
    /// </summary>
    static double TestRad(complex x1, complex x2, double vlim)
    {
      double r1 = x1.Magnitude;
      double r2 = x2.Magnitude;
      double v = (r1 - r2) / (1 + r1 * r2);
      return Math.Max(0, 1 - v * v / vlim / vlim);
    }

    private static void ExpandCorr(List<SphMrkSignature> sbase, List<SphMrkSignature> simg, MrkSetCorrespondence corr, bool usepos, double lim, double plim, double vlim)
    {
      int vb = sbase.Count;
      int vi = simg.Count;
      double[,] wsets = new double[vb, vi];
      int[] ref1 = corr.Ref1;
      int[] ref2 = corr.Ref2;
      // Tells CmpCplxSets how a pair stands: 1 if x is already matched to y, −1 if either is
      // matched elsewhere, and 0 if both are free.
      Func<int, int, int> IdxFunc = (int x, int y) =>
      {
        if (ref1[x] >= 0 || ref2[y] >= 0)
          if (ref1[x] == y)
            return 1;
          else
            return -1;
        return 0;
      };
      // Stays null when neither position nor radius is tested, so CmpSets then applies no per-pair
      // distance factor.
      Func<int, int, double> DistanceFunc = null;
      if (usepos || vlim != 0)
        DistanceFunc = (int x, int y) =>
        {
          double w = 1;
          if (usepos)
            w = ConstellationSpherical.TestPos(sbase[x].Orig - simg[y].Orig, plim);
          if (vlim != 0)
            w *= ConstellationSpherical.TestRad(sbase[x].Orig, simg[y].Orig, vlim);
          return w;
        };
      CmpCplxSets cmp = new CmpCplxSets(lim, 1.5, IdxFunc, DistanceFunc);
      // Scores only pairs that are both free or already matched to each other, and leaves all
      // others at 0 so they can never be chosen. Later factors are skipped once w is 0.
      for (int i = 0; i < vb; i++)
        for (int j = 0; j < vi; j++)
          if ((ref1[i] < 0 && ref2[j] < 0) || ref1[i] == j)
          {
            double w = 1;
            if (usepos)
              w = ConstellationSpherical.TestPos(sbase[i].Orig - simg[j].Orig, plim);
            if (w != 0 && vlim != 0)
              w *= ConstellationSpherical.TestRad(sbase[i].Orig, simg[j].Orig, vlim);
            if (w != 0)
              w *= cmp.CmpSets(sbase[i], simg[j]);
            wsets[i, j] = w;
          }
      // Greedy one-to-one assignment: take the highest positive free pair, add it, and repeat. The
      // loop ends only because corr.Add marks n1 and n2 in the ref1/ref2 arrays read above. The
      // weights in wsets are not recomputed after each addition.
      for (;;)
      {
        double maxw = 0;
        int n1 = -1;
        int n2 = -1;
        for (int i = 0; i < vb; i++)
          if (ref1[i] < 0)
            for (int j = 0; j < vi; j++)
              if (ref2[j] < 0)
                if (wsets[i, j] > maxw)
                {
                  maxw = wsets[i, j];
                  n1 = i;
                  n2 = j;
                }
        if (n1 < 0)
          break;
        corr.Add(n1, n2, maxw);
        // Every matched base marker gets its weight reset from wsets, including pairs kept from
        // earlier rounds.
        for (int i = 0; i < vb; i++)
          if (ref1[i] >= 0)
            corr.SetWeight(i, wsets[i, ref1[i]]);
      }
      corr.SyncWeights();
    }

    /// <summary>
    /// Scores how closely two triangles agree. The LB ratio must lie within [2/3, 1.5], and the
    /// squared deviation of the V ratio from 1 must not exceed lim². For example, lb = 1.2 with l =
    /// 0 gives min(0.3, 0.8) = 0.3; the peak is 0.5 at lb = 1.
    /// </summary>
    internal static double TrgDist(SphTriangle x1, SphTriangle x2, double lim)
    {
      double lb = x2.LB / x1.LB;
      if (lb < 2.0 / 3 || lb > 1.5)
        return 0;
      double l = Abs2(x2.V / x1.V - 1);
      if (l > lim * lim)
        return 0;
      return (1 - l / (lim * lim)) * Math.Min(1.5 - lb, 1.5 * lb - 1);
    }

    /// <summary>
    /// Classifies every image triangle whose three markers are all matched by comparing it with the
    /// base triangle on the matched markers. It then kills base markers until no live mismatched
    /// triangle remains and returns the number of pairs left.
    /// </summary>
    private static int TestCorr(List<SphMrkSignature> sbase, List<SphMrkSignature> simg, MrkSetCorrespondence corr, double lim, bool setcomp)
    {
      int vi = sbase.Count;
      int img = simg.Count;
      int[] ref2 = corr.Ref2;
      double[] Weight1 = corr.Weight1;
      bool[] kill = new bool[vi];
      List<SphTriangle> trlist = new List<SphTriangle>();
      List<SphTriangle> KillTrlist = new List<SphTriangle>();
      for (int i = 0; i < img; i++)
        simg[i].EnumerateTriangles(i, (SphTriangle x) =>
        {
          // x.A, x.B and x.C are image indices, and ref2 turns them into base indices. The base
          // triangle oth is what gets stored, so kill is indexed by base marker.
          int n1 = ref2[x.A];
          int n2 = ref2[x.B];
          int n3 = ref2[x.C];
          if (n1 >= 0 && n2 >= 0 && n3 >= 0)
          {
            SphTriangle oth;
            if (sbase[n1].FindTriangle(n1, n2, n3, out oth))
            {
              double trd = TrgDist(x, oth, lim);
              if (trd == 0)
                KillTrlist.Add(oth);
              else
                trlist.Add(oth);
            }
          }
        });
      int[] mi = new int[vi];
      int[] ma = new int[vi];
      // mi counts live mismatched triangles per marker and ma counts live matching ones. A killed
      // marker removes all its triangles from both counts, so every pass kills a new marker and
      // the loop ends within vi passes.
      for (;;)
      {
        bool kill_exist = false;
        for (int i = 0; i < vi; i++)
          mi[i] = ma[i] = 0;
        foreach (SphTriangle tr in KillTrlist)
          if (!kill[tr.A] && !kill[tr.B] && !kill[tr.C])
          {
            mi[tr.A]++;
            mi[tr.B]++;
            mi[tr.C]++;
            kill_exist = true;
          }
        if (!kill_exist)
          break;
        foreach (SphTriangle tr in trlist)
          if (!kill[tr.A] && !kill[tr.B] && !kill[tr.C])
          {
            ma[tr.A]++;
            ma[tr.B]++;
            ma[tr.C]++;
          }
        int sel = 0;
        double minw = 0;
        double maxr = 0;
        // A marker that has mismatches and no matching triangle is killed at once. Otherwise the
        // worst mi/ma ratio is chosen, with ties going to the lower Weight1. The first candidate
        // always wins because maxr starts at 0.
        for (int i = 0; i < vi; i++)
          if (mi[i] != 0)
          {
            if (ma[i] == 0)
            {
              sel = i;
              break;
            }
            var r = (double)mi[i] / ma[i];
            if (r > maxr || (r == maxr && Weight1[i] < minw))
            {
              maxr = r;
              minw = Weight1[i];
              sel = i;
            }
          }
        kill[sel] = true;
      }

      if (setcomp)
        SelectBestComponent(trlist, kill, Weight1);

      corr.KillCorrs(kill);
      return corr.CorrList.Count;
    }

    /// <summary>
    /// Labels triangles without killed vertices by connected component, where a link is a shared
    /// edge. It then keeps only the vertices of the component with the largest summed Weight1 and
    /// marks every other vertex killed. With no live triangle, every vertex ends up killed.
    /// </summary>
    private static void SelectBestComponent(List<SphTriangle> trlist, bool[] Kill1, double[] Weight1)
    {
      int vert = Kill1.Length;
      int ntriang = trlist.Count;
      int[] clist = new int[ntriang];
      for (int i = 0; i < ntriang; i++)
      {
        var tr = trlist[i];
        if (Kill1[tr.A] || Kill1[tr.B] || Kill1[tr.C])
          clist[i] = -1;
      }
      // Label 0 means live but unlabelled and −1 means excluded, so component labels start at 1.
      int nco = 1;
      for (int i = 0; i < ntriang; i++)
        if (clist[i] >= 0)
        {
          int col = clist[i];
          if (col == 0)
            clist[i] = col = nco++;
          for (int j = i + 1; j < ntriang; j++)
            if (clist[j] >= 0 && clist[j] != col && HaveCommonEdge(trlist[i], trlist[j]))
            {
              if (clist[j] == 0)
                clist[j] = col;
              else
              {
                // j already belongs to another component that touches col, so that whole component
                // is relabelled to col.
                int c1 = clist[j];
                for (int k = 0; k < ntriang; k++)
                {
                  if (clist[k] == c1)
                    clist[k] = col;
                }
              }
            }
        }
      double maxw = 0;
      bool[] wkill = new bool[vert];
      for (int i = 0; i < ntriang; i++)
        if (clist[i] > 0)
        {
          int col = clist[i];
          var nv = new bool[vert];
          for (int j = i; j < ntriang; j++)
            if (clist[j] == col)
            {
              var tr = trlist[j];
              nv[tr.A] = nv[tr.B] = nv[tr.C] = true;
            }
          double sw = 0;
          for (int j = 0; j < vert; j++)
            if (nv[j])
              sw += Weight1[j];
          if (sw > maxw)
          {
            maxw = sw;
            wkill = nv;
          }
          // Resetting this component's labels to 0 keeps the outer loop from scoring it again.
          for (int j = 0; j < ntriang; j++)
            if (clist[j] == col)
              clist[j] = 0;
        }
      for (int i = 0; i < vert; i++)
        Kill1[i] = !wkill[i];
    }

    /// <summary>
    /// Counts the vertices of tr1 found in tr2. Two or more shared vertices means the triangles
    /// share an edge.
    /// </summary>
    private static bool HaveCommonEdge(SphTriangle tr1, SphTriangle tr2)
    {
      int cnt = 0;
      if (tr1.A == tr2.A || tr1.A == tr2.B || tr1.A == tr2.C)
        ++cnt;
      if (tr1.B == tr2.A || tr1.B == tr2.B || tr1.B == tr2.C)
        ++cnt;
      if (tr1.C == tr2.A || tr1.C == tr2.B || tr1.C == tr2.C)
        ++cnt;
      return cnt >= 2;
    }

    /// <summary>
    /// Stereographic projection of the direction pt, giving a modulus of tan of half its angle from
    /// the pole that maps to 0. With zup, +Z maps to 0, the projection is taken from −Z, and the
    /// X/Y parts are swapped; a point on −Z gives a zero divisor. Otherwise −Z maps to 0. For
    /// example, (1,0,0) with zup gives i.
    /// </summary>
    public static complex GetCplx(VD3 pt, bool zup)
    {
      if (zup)
      {
        var rho = pt.Z + pt.Length();
        return new complex(pt.Y / rho, pt.X / rho);
      }
      else
      {
        var rho = pt.Length() - pt.Z;
        return new complex(pt.X / rho, pt.Y / rho);
      }
    }

    /// <summary>
    /// Squared modulus, which avoids the square root for comparisons.
    /// </summary>
    internal static double Abs2(complex z)
    {
      return z.Real * z.Real + z.Imaginary * z.Imaginary;
    }

    public static List<SphMrkSignature> GetSignature(int NMax, List<complex> cpt)
    {
      var res = new List<SphMrkSignature>();
      int n = cpt.Count;
      int[] lidx = new int[n];
      for (int i = 0; i < n; i++)
        lidx[i] = i;
      for (int i = 0; i < n; i++)
      {
        var p = cpt[i];
        var pc = complex.Conjugate(p);
        // The map z → (z−p)/(1+conj(p)·z) is a rotation of the Riemann sphere taking p to 0.
        // Neighbour distances and angles are therefore measured in a frame centred on the marker.
        var rp = cpt.ConvertAll((complex x) => (x - p) / (1 + x * pc));
        // lidx is only reordered, so reusing it from the previous marker is fine. After sorting,
        // slot 0 holds a point at p itself, which is why the neighbours start at j+1. If another
        // point coincides with p, either one may take slot 0.
        Array.Sort<int>(lidx, (x, y) => (Abs2(rp[x])).CompareTo(Abs2(rp[y])));
        // With fewer than NMax+1 points the signature holds all the others; a single point gives
        // an empty signature.
        int N = Math.Min(n - 1, NMax);
        var pt = new complex[N];
        var idx = new int[N];
        for (int j = 0; j < N; j++)
        {
          pt[j] = rp[lidx[j + 1]];
          idx[j] = lidx[j + 1];
        }
        var sg = new SphMrkSignature()
        {
          Orig = p,
          Idx = idx,
          Refs = pt,
          N = N,
        };
        sg.SetMask();
        res.Add(sg);
      }
      return res;
    }

    public static List<SphMrkSignature> GetSignature(int NMax, List<VD3> cvpts, bool zup)
    {
      var cpt = cvpts.ConvertAll((VD3 x) => GetCplx(x, zup));
      return GetSignature(NMax, cpt);
    }

  }

  /// <summary>
  /// Scores how well two neighbour signatures agree under one common complex ratio, honouring pairs
  /// already fixed by the caller's index function.
  /// </summary>
  class CmpCplxSets
  {
    complex[] m_matr;
    complex[] m_sumset;
    double[] m_nset;
    bool[] m_fcorr1;
    bool[] m_fcorr2;
    int m_NAng;
    double m_dlim;
    double m_rlim;
    Func<int, int, int> m_corridx;
    Func<int, int, double> m_distidx;

    internal CmpCplxSets(double dlim, double rlim, Func<int, int, int> _corridx, Func<int, int, double> _distidx)
    {
      // Both limits are stored squared. The 20-entry flag arrays grow in CmpSets when a signature
      // is longer.
      m_dlim = dlim * dlim;
      m_rlim = rlim * rlim;
      m_NAng = (int)(4 * Math.PI / dlim);
      m_sumset = new complex[m_NAng];
      m_nset = new double[m_NAng];
      m_matr = new complex[20 * 20];
      m_fcorr1 = new bool[20];
      m_fcorr2 = new bool[20];
      m_corridx = _corridx;
      m_distidx = _distidx;
    }

    internal double CmpSets(SphMrkSignature sig1, SphMrkSignature sig2)
    {
      var p1 = sig1.Refs;
      var p2 = sig2.Refs;
      var const1 = sig1.Idx;
      var const2 = sig2.Idx;
      int vert1 = p1.Length;
      int vert2 = p2.Length;
      complex mid;
      // GetDist supplies mid and a count. A zero count rejects the pair outright.
      int nvert = sig1.GetDist(sig2, out mid);
      if (nvert == 0)
        return 0;
      complex circP = 0;
      complex accP = 0;
      int circN = 0, accN = 0;
      for (int i = 0; i < vert1; i++)
        for (int j = 0; j < vert2; j++)
        {
          // Fixed pairs (n > 0) always contribute their ratio. Free pairs contribute only when
          // p·mid lies within 0.2 of 1 (0.04 = 0.2²), and conflicting pairs are skipped.
          var n = m_corridx(const1[i], const2[j]);
          if (n >= 0)
          {
            var p = p1[i] / p2[j];
            if (n > 0)
            {
              accP += p;
              ++accN;
            }
            else
            {
              var cpxr = p * mid - 1;
              if (cpxr.Real * cpxr.Real + cpxr.Imaginary * cpxr.Imaginary < 0.04)
              {
                circP += p;
                ++circN;
              }
            }
          }
        }
      if (circN + accN == 0)
        return 0;
      // The new mid averages p1/p2 ratios, preferring fixed pairs. The second pass therefore tests
      // p2/p1·mid against 1, the inverse of the first pass.
      mid = (accN == 0) ? circP / circN : accP / accN;
      if (vert1 > m_fcorr1.Length)
        m_fcorr1 = new bool[vert1 * 5 / 4];
      if (vert2 > m_fcorr2.Length)
        m_fcorr2 = new bool[vert2 * 5 / 4];
      for (int i = 0; i < vert1; i++)
        m_fcorr1[i] = false;
      for (int i = 0; i < vert2; i++)
        m_fcorr2[i] = false;
      List<SIID> slist = new List<SIID>();
      for (int i = 0; i < vert1; i++)
        for (int j = 0; j < vert2; j++)
        {
          var con = m_corridx(const1[i], const2[j]);
          if (con >= 0)
          {
            var test = p2[j] / p1[i] * mid - 1;
            // Each candidate scores 1 − |test|²/dlim², so |test| = dlim/2 gives 0.75. The score is
            // then multiplied by the optional distance factor, and only positive scores are kept.
            double vst = 1 - (test.Real * test.Real + test.Imaginary * test.Imaginary) / m_dlim;
            if (m_distidx != null)
              vst *= m_distidx(const1[i], const2[j]);
            if (vst > 0)
              slist.Add(new SIID() { a = i, b = j, v = vst });
          }
        }
      // Greedy one-to-one matching by descending score. The result is the sum of the accepted
      // scores, with at most min(vert1, vert2) terms.
      slist.Sort((x, y) => (y.v).CompareTo(x.v));
      double sum = 0;
      foreach (var t in slist)
        if (!m_fcorr1[t.a] && !m_fcorr2[t.b])
        {
          sum += t.v;
          m_fcorr1[t.a] = m_fcorr2[t.b] = true;
        }
      return sum;
    }
  }
}

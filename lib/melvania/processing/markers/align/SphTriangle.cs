/*
 * Builds coarse angle-and-scale signatures of a marker's neighbours and compares them. SetMask
 * packs Refs into 24 log-magnitude rows of 32 angle bits, and GetDist slides another signature's
 * mask over this one to find the best overlap. UnpackShift turns that offset into a complex
 * scale-and-rotation factor, and EnumerateTriangles or FindTriangle express neighbour pairs as
 * ratios. MrkSetCorrespondence keeps pairs between two indexed sets, with index maps both ways and
 * weights keyed by the first set.
 */
using System;
using System.Numerics;
using System.Collections.Generic;
using System.Linq;
using norlania.lib.math;

namespace melvania.processing.markers.align
{
  //describes a triangle with verteces A, B, C with basic ID=A
  //the baseline between B and C: V=B/C
  //B/A - equal to 1
  //The baseline is divided by lb
  public class SphTriangle
  {
    public int A;
    public int B;
    public int C;
    /// <summary>
    /// Ratio Refs[C]/Refs[B] as built by EnumerateTriangles and FindTriangle; LB holds |Refs[B]|.
    /// </summary>
    public Complex V;
    public double LB;
    public override string ToString()
    {
      return String.Format("({0},{1},{2})", A, B, C);
    }
  }
  //class containing amplitude-only signature
  public class SphMrkSignature
  {
    // Min value of Log(amp) to be used
    private const double MagMin = -16;
    private const int NMag = 24;
    internal Complex Orig; //original point
    internal int N;
    internal int[] Idx;
    internal Complex[] Refs;
    internal uint[] Mask; //bit mask representing Refs
    /// <summary>
    /// Each reference is binned by its complex log: the angle bin is floor(phase*16/π) wrapped into
    /// 0..31, and the row is floor(4*log2|c| + 16), so one row spans a quarter octave. The bin and
    /// the bin below it are set in the row and the row above, which gives tolerance; rows outside
    /// 0..23 clamp and set only the edge row. Example: c = 1 sets bits 0 and 31 in rows 16 and 17.
    /// </summary>
    internal void SetMask()
    {
      Mask = new uint[NMag];
      double mag_m = 4 / Math.Log(2); //conversion from log baseset to absolute amplitude
      foreach (var c in Refs)
      {
        var cc = Complex.Log(c);  //ln(cc)
        var arg = ((int)Math.Floor((cc.Imaginary / Math.PI) * 16)) & 31;
        var mag = (int)Math.Floor(cc.Real * mag_m - MagMin);
        uint val = (1u << arg) + (1u << ((arg - 1) & 31));
        if (mag < 0) Mask[0] |= val;
        else if (mag >= 23) Mask[23] |= val;
        else { Mask[mag] |= val; Mask[mag + 1] |= val; }
      }
    }
    /// <summary>
    /// Yields N*(N-1) ordered pairs, each with V = Refs[j]/Refs[i] and LB = |Refs[i]|.
    /// </summary>
    internal void EnumerateTriangles(int id, Action<SphTriangle> proc)
    {
      for (int i = 0; i < N; i++)
      {
        double lb = Refs[i].Magnitude;
        for (int j = 0; j < N; j++)
        {
          if (i == j) continue;
          var V = Refs[j] / Refs[i];
          proc(new SphTriangle() { A = id, B = Idx[i], C = Idx[j], V = V, LB = lb });
        }
      }
    }
    /// <param name="mcoeff">normalized division</param>
    internal int GetDist(SphMrkSignature arg, out Complex mcoeff)
    {
      // Tries row offsets -2..2 and all 32 rotations and keeps the first shift with the highest
      // count of shared bits, because the comparison is strict. cnt starts at -1, so some shift is
      // always kept.
      int bshift = 0; int cnt=-1;
      for (int childs = -2; childs <= 2; childs++)
      {
        for (int s = 0; s < 32; s++)
        {
          int cur_cnt = 0;
          for (int id = Math.Max(0, childs); id < NMag && id < NMag + childs; id++)
          {
            uint m1 = Mask[id], m2 = arg.Mask[id - childs];
            cur_cnt += nbit(m1 & (m2 >> s));
            // This ORs in the wrapped-around part of the rotation. It is skipped at s = 0 because
            // C# masks a uint shift count to 5 bits, so << 32 would be << 0 and count every bit
            // twice.
            if (s > 0) cur_cnt += nbit(m1 & (m2 << (32 - s)));
          }
          if (cur_cnt > cnt) { cnt = cur_cnt; bshift = childs * 32 + s; }
        }
      }
      mcoeff= UnpackShift(bshift);
      return cnt;
    }
    internal static Complex UnpackShift(int _mshift)
    {
      // Example: offset -1 with rotation 5 packs to -27; & 31 gives 5, and the arithmetic >> 5
      // gives -1. The factor is then angle 5π/16 and magnitude 2^(1/4).
      int s = _mshift & 31;
      int b = _mshift >> 5;
      double arg = s * Math.PI / 16;
      double mag = Math.Pow(2, -b / 4.0);
      return new Complex(mag * Math.Cos(arg), mag * Math.Sin(arg));
    }
    /// <summary>
    /// Bit count done with parallel partial sums; the &amp; 0xFF at the end suffices because the
    /// most it can return is 32.
    /// </summary>
    private static int nbit(uint a)
    {
      a = (a & 0x55555555u) + ((a >> 1) & 0x55555555);
      a = (a & 0x33333333u) + ((a >> 2) & 0x33333333);
      a = (a & 0x0f0f0f0fu) + ((a >> 4) & 0x0f0f0f0f);
      a = a + (a >> 8);
      return (int)((int)a + (((int)a) >> 16)) & 0xFF;
    }
    /// <summary>
    /// Matches EnumerateTriangles for the first positions of b and c in Idx, and returns false with
    /// w null if either is absent.
    /// </summary>
    internal bool FindTriangle(int a, int b, int c, out SphTriangle w)
    {
      w = null;
      int ia = Array.IndexOf(Idx, b);
      int ic = Array.IndexOf(Idx, c);
      if (ia < 0 || ic < 0) return false;
      w = new SphTriangle()
      {
        A = a,
        B = b,
        C = c,
        V = Refs[ic] / Refs[ia],
        LB = Refs[ia].Magnitude
      };
      return true; ;
    }
  }
  /// <summary>
  /// Class containing correspondence results between two sets of coords
  /// </summary>
  public class MrkSetCorrespondence
  {
    //Number of coords in sets
    internal int N1, N2;
    //internal corr lists
    internal int[] Ref1, Ref2;
    internal double[] Weight1;
    //List of correspondence indexes
    public List<SIID> CorrList;
    public Boolean EmptyCorr() { return CorrList == null || !CorrList.Any(); }
    public MrkSetCorrespondence(List<SIID> _corr, int _N1, int _N2)
    {
      N1 = _N1; N2 = _N2;
      Ref1 = new int[N1];
      Ref2 = new int[N2];
      Weight1 = new double[N1];
      CorrList = _corr;
      for (int i = 0; i < N1; i++) Ref1[i] = -1;
      for (int i = 0; i < N2; i++) Ref2[i] = -1;
      // Later pairs overwrite earlier map entries for the same index, and an index at or past N1
      // or N2 throws. CorrList is the caller's list, so Add appends to it.
      foreach (var p in CorrList)
      {
        Ref1[p.a] = p.b;
        Ref2[p.b] = p.a;
        Weight1[p.a] = p.v;
      }
    }
    internal void Add(int ind1, int ind2, double weight)
    {
      Ref1[ind1] = ind2;
      Ref2[ind2] = ind1;
      Weight1[ind1] = weight;
      CorrList.Add(new SIID() { a = ind1, b = ind2, v = weight });
    }
    internal void SetWeight(int ind, double weight)
    {
      Weight1[ind] = weight;
    }
    internal void SyncWeights()
    {
      // ConvertAll builds a new list, so the list is no longer shared with the constructor's
      // caller.
      CorrList = CorrList.ConvertAll(pt => new SIID() { a = pt.a, b = pt.b, v = Weight1[pt.a] });
    }
    /// <summary>
    /// Drops pairs whose first index is flagged and resets both map entries to -1; Weight1 keeps
    /// its old values.
    /// </summary>
    internal void KillCorrs(Boolean[] Kill1)
    {
      var newlist = new List<SIID>();
      foreach (var p in CorrList)
      {
        if (Kill1[p.a]) Ref1[p.a] = Ref2[p.b] = -1;
        else newlist.Add(p);
      }
      CorrList = newlist;
    }
    internal void Print()
    {
      Console.WriteLine("Corr: Count: {0}", CorrList.Count);
    }
  }
}

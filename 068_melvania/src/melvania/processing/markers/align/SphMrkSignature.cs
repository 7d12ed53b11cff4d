/*
 * Builds a fingerprint from a set of complex reference values (Refs) and compares two such
 * fingerprints. SetMask must run before GetDist: it bins each value by log-magnitude (rows) and
 * angle (bits) into Mask, and GetDist slides one mask over the other to find the best magnitude
 * and phase shift. EnumerateTriangles and FindTriangle turn pairs of values into SphTriangle
 * records whose V is the ratio of two of them, so V does not change when both are rotated and
 * scaled together. MrkSetCorrespondence keeps a one-to-one index map between two sets, with a
 * weight per pair.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Numerics;
using System.Linq;
using norlania.lib.math.geom;
using melvania.lib.Interfaces;

namespace melvania.processing.markers.align
{
    public class SphTriangle
    {
        /// <summary>
        /// A is the caller's id; B and C are the Idx labels of the two references used, V is the C
        /// reference divided by the B reference, and LB is the magnitude of the B reference.
        /// </summary>
        public int A, B, C;
        public Complex V;
        public double LB;
        public override string ToString()
        {
            return string.Format("({0},{1},{2})", A, B, C);
        }
    }
    public class SphMrkSignature
    {
        /// <summary>
        /// Rows of Mask are quarter-octave magnitude bins; MagMin puts |c| = 1 in row 16, and
        /// values below 2^-4 or from 2^1.75 up are clamped into the end rows.
        /// </summary>
        const double MagMin = -16;
        const int NMag = 24;
        internal Complex Orig;
        internal int N;
        internal int[] Idx;
        internal Complex[] Refs;
        internal uint[] Mask;
        /// <summary>
        /// Each reference sets two adjacent angle bits (w and w-1, wrapping) in two adjacent rows
        /// (mag and mag+1), so a value near a bin edge still overlaps its neighbour's cells; the
        /// end rows get one row only. Example: c = 1 gives Log = 0, w = 0, mag = 16, so bits 0 and
        /// 31 are set in rows 16 and 17.
        /// </summary>
        internal void SetMask() // make a magnitude-angle descriptor
        {
            Mask = new uint[NMag];
            double iln2 = 4 / Math.Log(2);
            foreach(Complex c in Refs)
            {
                Complex lc = Complex.Log(c);
                // The angle in (-π, π] becomes one of 32 bins of π/16; & 31 wraps negative bins,
                // e.g. arg = -π/32 gives floor(-0.5) = -1, which is bin 31.
                int w = (int)Math.Floor(lc.Imaginary / Math.PI * 16) & 31;
                int mag = (int)Math.Floor(lc.Real * iln2 - MagMin);
                uint bits = (1u << w) + (1u << ((w - 1) & 31));
                if (mag < 0) Mask[0] |= bits;
                else if(mag >= NMag-1) Mask[NMag-1] |= bits;
                else
                {
                    Mask[mag] |= bits;
                    Mask[mag + 1] |= bits;
                }
            }
        }
        /// <summary>
        /// Emits N·(N−1) triangles, one for every ordered pair of distinct references; only the
        /// first N entries of Refs and Idx are read.
        /// </summary>
        internal void EnumerateTriangles(int id, Action<SphTriangle> proc)
        {
            for(int j=0; j<N; ++j)
            {
                double lb = Refs[j].Magnitude;
                for(int k=0; k<N; ++k)
                    if(j!=k)
                {
                    Complex vk = Refs[k] / Refs[j];

                    proc(new SphTriangle() { A=id, B=Idx[j], C=Idx[k], V=vk, LB=lb});
                }
            }
        }
        /// <summary>
        /// Returns the largest count of shared mask bits over 5 magnitude shifts (−2..2 rows) and
        /// 32 circular phase shifts. Since _arg's bit w+phshift lines up with this bit w and _arg's
        /// row i−magshift with this row i, mcoeff approximates the ratio of _arg's references to
        /// this one's. Ties keep the first shift tried; match_count starts at −1 so even a zero
        /// overlap yields a shift.
        /// </summary>
        internal int GetDist(SphMrkSignature _arg, out Complex mcoeff)
        {
            int mshift = 0;
            int match_count = -1;
            for (int magshift = -2; magshift <= 2; ++magshift)
            {
                // don't bother shifting synchronously with Pi/16; gives nothing!

                for (int phshift = 0; phshift < 32; ++phshift)
                {
                    int ccount = 0;
                    // The bounds keep i − magshift inside 0..NMag−1; e.g. magshift = −2 compares
                    // this rows 0..21 with _arg rows 2..23.
                    for (int i = Math.Max(0, magshift); i < NMag && i < NMag + magshift; ++i)
                    {
                        uint mask = this.Mask[i];
                        uint fmask = _arg.Mask[i - magshift];
                        ccount += nbit(mask & (fmask >> phshift));
                        // The two shifts together rotate fmask right by phshift; the left shift is
                        // skipped at 0 because C# masks a uint shift count to 5 bits, so << 32
                        // would act as << 0 and count every bit twice.
                        if(phshift != 0)
                            ccount += nbit(mask & (fmask << 32-phshift));
                    }
                    if(ccount > match_count)
                    {
                        match_count = ccount;
                        mshift = magshift * 32 + phshift;
                    }
                }
            }
            mcoeff = UnpackShift(mshift);
            return match_count;
        }
        /// <summary>
        /// The low five bits give the phase step of π/16, and the arithmetic right shift gives the
        /// signed row step, each row being a factor 2^(1/4). Negative packs split correctly:
        /// magshift −1 and phshift 3 pack to −29, and −29 &amp; 31 = 3, −29 &gt;&gt; 5 = −1, giving
        /// magnitude 2^(1/4) at angle 3π/16.
        /// </summary>
        internal static Complex UnpackShift(int _mshift)
        {
            int phshift = _mshift & 31;
            double arg = (phshift * Math.PI / 16);
            int magshift = _mshift >> 5;
            double mag = Math.Pow(2, -magshift / 4.0);
            return new Complex(mag * Math.Cos(arg), mag * Math.Sin(arg));
        }
        /// <summary>
        /// Parallel population count: bit pairs, nibbles and bytes are summed in place, then the
        /// byte sums are folded; the total is at most 32, so &amp; 0xff keeps it whole.
        /// </summary>
        static int nbit(uint a) // just count bits set
        {            
             a = (a & 0x55555555u) + ((a >> 1) & 0x55555555u);
             a = (a & 0x33333333u) + ((a >> 2) & 0x33333333u);
             a = (a & 0x0F0F0F0Fu) + ((a >> 4) & 0x0F0F0F0Fu);
             a = a + (a >> 8);
             return ((int)a + (int)(a >> 16)) & 0xff;
        }
        /// <summary>
        /// Builds the triangle EnumerateTriangles would give for labels b and c, found by searching
        /// the whole Idx array; returns false with w null if either label is absent.
        /// </summary>
        internal bool FindTriangle(int a, int b, int c, out SphTriangle w)
        {
            w = null;
            int i = Array.IndexOf(Idx, b);
            int j = Array.IndexOf(Idx, c);
            if (i < 0 || j < 0)
                return false;

            w = new SphTriangle() { A = a, B = b, C = c,
                V = Refs[j] / Refs[i], LB = Refs[i].Magnitude };
            return true;
        }
    }
    /// <summary>
    /// Ref1 and Ref2 are inverse index arrays with −1 for unmatched, Weight1 holds the weight by
    /// set-1 index, and CorrList holds the same pairs as SIID values (a, b, v).
    /// </summary>
    public class MrkSetCorrespondence
    {
        internal int N1, N2;
        internal int[] Ref1, Ref2;
        internal double[] Weight1;
        public List<SIID> CorrList;
        public MrkSetCorrespondence(List<SIID> _corr, int _N1, int _N2)
        {
            N1 = _N1;
            N2 = _N2;
            Ref1 = new int[N1];
            Ref2 = new int[N2];
            Weight1 = new double[N1];
            // The list is kept by reference, so Add also appends to the caller's list until
            // SyncWeights or KillCorrs replace it with a new one. A repeated a or b in the input
            // overwrites the earlier map entry.
            CorrList = _corr;
            for (int i = 0; i < N1; ++i)
                Ref1[i] = -1;
            for (int i = 0; i < N2; ++i)
                Ref2[i] = -1;
            foreach (SIID c in CorrList)
            {
                Ref1[c.a] = c.b;
                Ref2[c.b] = c.a;
                Weight1[c.a] = c.v;
            }
        }
        internal void Add(int ind1, int ind2, double weight)
        {
            // Requires both indices to be unmatched and the weight still zero; the check runs in
            // debug builds only.
            Debug.Assert(Ref1[ind1] == -1 && Ref2[ind2] == -1 && Weight1[ind1]==0);
            Ref1[ind1] = ind2;
            Ref2[ind2] = ind1;
            Weight1[ind1] = weight;
            CorrList.Add(new SIID { a = ind1, b = ind2, v = weight });
        }
        internal void SetWeight(int ind, double weight)
        {
            Debug.Assert(Ref1[ind] >= 0);
            // Only Weight1 changes; the v values in CorrList stay as they were until SyncWeights
            // rebuilds the list.
            Weight1[ind] = weight;
        }
        internal void SyncWeights()
        {
            new List<SIID>();
            CorrList = CorrList.ConvertAll<SIID>(
                pt=>new SIID { a = pt.a, b = pt.b, v = Weight1[pt.a] });
        }
        /// <summary>
        /// Kill1 is indexed by set-1 index; killed pairs are unmapped in both directions and left
        /// out of the new list.
        /// </summary>
        internal void KillCorrs(bool[] Kill1)
        {
            List<SIID> NewC = new List<SIID>();
            foreach(SIID c in CorrList)
                if(Kill1[c.a])
                    Ref1[c.a] = Ref2[c.b] = -1;
                else NewC.Add(c);
            CorrList = NewC;
        }
        internal void Print()
        {
            Console.WriteLine("Corr: Count: {0}", CorrList.Count);
        }
    }
}

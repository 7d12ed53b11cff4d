/*
 * Matches two 3D point sets by comparing their internal geometry rather than their absolute
 * positions. GetMrkLen1 turns each set into point pairs sorted by length. GetCorres links
 * candidate point matches whose pairs have similar length (and, optionally, similar elevation)
 * with weighted edges. GetCorr greedily grows groups of mutually linked matches from that graph
 * and keeps the best-scoring group. Get3DByPos is a separate matcher that pairs points by nearest
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norlania.lib.math.geom;

namespace melvania.processing.markers.align
{
	public class Corr3D
	{
		/// <summary>
		/// Unless _setUnit is true, _P1 is also tried scaled by each factor. A scaled result
		/// replaces the current one only if it has strictly more rows (Length counts both columns),
		/// so ties keep the earlier result. _unitCf reports the factor used, or 1.0 if none was.
		/// </summary>
		public static int[,] GetCorr ( List<VD3> _P1, List<VD3> _P2, double _dlim, double _vlim, bool _setUnit, out double _unitCf )
		{
			_unitCf = 1.0;
			int[,] ret = GetCorr ( _P1, _P2, _dlim, _vlim );
			if (_setUnit) {
				return ret;
			}
			double[] units = new double[]{ 1000.0, 25400.0, 304800.0, 1000000.0 };
			foreach (double cf in units) {
				List<VD3> P1 = _P1.ConvertAll<VD3>( (VD3 a) => { return a*cf; } );
				int[,] corr = GetCorr ( P1, _P2, _dlim, _vlim );
				if (corr != null) {
					if (ret == null || (corr.Length > ret.Length)) {
						ret = corr;
						_unitCf = cf;
                    }
				}
			}
			return ret;
		}
		/// <summary>
		/// Graph nodes are candidate matches, numbered id = i*n2 + j for _P1[i] with _P2[j].
		/// Returns null when no node has positive weight, which includes either set having fewer
		/// than two points.
		/// </summary>
		public static int[,] GetCorr ( List<VD3> _P1, List<VD3> _P2, double _dlim, double _vlim )
		{
			int n1 = _P1.Count;
			int n2 = _P2.Count;

			int[,] corr = null;

			SIID[] FT1 = GetMrkLen1 ( _P1 );
			SIID[] FT2 = GetMrkLen1 ( _P2 );

			SIID[] D = GetCorres ( FT1, FT2, _dlim, _vlim, n2 );
			int n1n2 = n1 * n2;

			int nPairs = D.Length;

			// pointer[ii]..pointer[ii+1] bounds node ii's edges in D, which requires D to be
			// sorted by b. metric0 holds each node's total edge weight, and maxLen, the largest
			// degree, bounds how many nodes a group can hold.
			int[] pointer = new int[n1n2+1];
			double[] metric0 = new double[n1n2];
			int startIndex = 0;
			int maxLen = 0;
			int ii = 0;
			for (; ii < n1n2; ii++ ) {
				pointer [ii] = startIndex;
				double dd = 0.0;
				while ((startIndex < nPairs) && (D[startIndex].b == ii)) {
					dd += D [startIndex++].v;
				}
				metric0 [ii] = dd;
				maxLen = Math.Max ( maxLen, startIndex-pointer[ii] );
			}
			pointer [n1n2] = nPairs;

			bool[] inDomain = new bool[n1n2];
			bool[] newInDomain = new bool[n1n2];
			bool[] in0 = new bool[n1n2];

			for (ii = 0; ii < n1n2; ii++) {
				inDomain [ii] = true;
			}

			int[] domain = new int[maxLen+1];
			int[] NEWdomain = new int[maxLen];

			double bestMetric = 0.0;

			// Each round seeds a group at the available node with the highest remaining weight,
			// grows it, scores it and retires it. Rounds stop when no available node has positive
			// weight. in0 marks members, newInDomain marks members plus live candidates, and
			// inDomain marks nodes not yet retired.
			for ( ; ; ) {
				int kk=0;
				for (; kk<n1n2; kk++) {
					newInDomain [kk] = in0 [kk] = false;
				}
				double max = 0.0;
				int maxPairIdx = -1;
				for (kk=0; kk<n1n2; kk++) {
					if ((inDomain [kk]) && (metric0 [kk] > max)) {
						max = metric0 [kk];
						maxPairIdx = kk;
					}
				}
				if (maxPairIdx < 0)
					break;
				int domainSize = 1;

				domain[0] = maxPairIdx;
				newInDomain[maxPairIdx] = in0[maxPairIdx] = true;
				
				int ik;
				// Pass 0 takes the seed's still-available neighbours. Pass 1 readmits retired
				// neighbours only if they are linked to every current member (nr == domainSize).
				for (ik = 0; ik < 2; ik++) {
					int nNewDomain = 0;
					int iip = pointer [maxPairIdx];
					for (; iip<pointer[maxPairIdx+1]; iip++ ) {
						int ij = D [iip].a;
					    bool B = inDomain[ij];

						if (ik != 0) {
							if (!B) {
								int nr = 0;
								int ijp = pointer [ij];
								for (; ijp<pointer[ij+1]; ijp++) {
									if (in0 [D [ijp].a])
										nr++;
								}
								if (nr == domainSize) B = true;
							} else 
								B = false;
						}
						if (B) {
							NEWdomain [nNewDomain++] = ij;
							newInDomain [ij] = true;
						}
					}

					// Adds the candidate with the most edge weight toward members and live
					// candidates, then drops candidates not linked to it, so members end up
					// pairwise linked. No edge joins two matches that share a point, so the
					// resulting rows map one-to-one.
					for(;;) {
						max = 0.0;
						int h1=-1;
						kk=0;
						for (; kk<nNewDomain; kk ++) {
							double dd = 0.0;
							int jj = NEWdomain [kk];

							if (!in0[jj]) {
								int ip = pointer [jj], iim = pointer[jj+1];
								for (; ip < iim; ip++ ) {
									if (newInDomain [D [ip].a])
										dd += D [ip].v;
								}
								if (dd > max) {
									max = dd;
									h1 = jj;
								}
							}
						}
						if (h1 < 0) break;
						in0 [h1] = true;
						domain [domainSize++] = h1;
						int NewNNewDomain = 0;
						kk = 0;
						for (; kk < nNewDomain; kk++) {
							int jj = NEWdomain [kk];
							bool ok = in0[jj];
							if (!ok) {
								int ip = pointer [jj], iim = pointer[jj+1];
								for (; ip < iim; ip++ ) {
									if (D[ip].a == h1) {
										ok = true;
										break;
									}
								}
							}
							if (ok) {
								NEWdomain [NewNNewDomain++] = jj;
							} else {
								newInDomain [jj] = false;
							}
						}
						nNewDomain = NewNNewDomain;
					}
				}
				double A = 0.0;
				int k = 0;
				for ( ; k < domainSize; k++ ) {
					kk = domain [k];
					int jj = pointer [kk];
					int j = pointer [kk+1] ;
					for (; jj < j; jj++ ) {
						if (in0[D[jj].a]) {
							A += D [jj].v;
						}
					}
				}
				// Because of >=, a later group with an equal score replaces the earlier one. With
				// n2 = 5, id 13 decodes to row (2, 3).
				if (A >= bestMetric) {
					int ij;
					corr = new int[domainSize,2];
					for (ij = 0; ij < domainSize; ij ++) {
						int id = domain [ij];
						corr [ij, 0] = id / n2;
						corr [ij, 1] = id % n2;
					}
					bestMetric = A; 
				}
				// Subtracting the retired group's edges from their neighbours' weights steers
				// later seeds away from that group.
				for (k = 0; k < domainSize; k ++) {
					int jj = domain [k];
					in0 [jj] = inDomain [jj] = newInDomain [jj] = false;
					int jp = pointer [jj], jm = pointer[jj+1];
					for (; jp < jm; jp++ ) {
						metric0 [D [jp].a] -= D [jp].v;
					}
				}
			}
			Console.WriteLine ( "nmrk={0}", corr!=null?corr.GetLength(0):0 );
			return corr;
		}
		/// <summary>
		/// Both arrays are sorted by length, so the window start n only moves forward. The weight
		/// falls from 1 at equal lengths toward 0 at dlim apart; for example, lengths 100 and 103
		/// with dlim 10 give 0.7. A nonzero vlim also requires close absolute elevations and scales
		/// the weight the same way.
		/// </summary>
		static SIID[] GetCorres ( SIID[] FT1, SIID[] FT2, double dlim, double vlim, int N2 )
		{
			List<SIID> D = new List<SIID> ();
			int n = 0;
			int n1 = FT1.Length, n2 = FT2.Length;
			try {
			for (int i=0; i<n1; i++) {
				double v1 = FT1[i].v;
				double v2 = v1 - dlim;
				double IDHi1 = Math.Abs ( FT1[i].dh );
				int a = FT1 [i].a, b = FT1 [i].b;
				for (; ( n < n2 ) && ( FT2 [n].v <= v2 ); n++)
					;
				
				// Later FT1 pairs are no shorter, so none of them can match either.
				if (n == n2)
					break;
				for (int j=n; j<n2; j++) {
					double v = FT2 [j].v - v1;
					if (v >= dlim) break;
					v = 1-Math.Abs (v)/dlim;
					if (vlim != 0) {
						double vi = Math.Abs ( Math.Abs(FT2[j].dh) - IDHi1 );
						if (vi > vlim) 
							continue;
						v *= 1 - vi/vlim;
					}
					int a1 = FT2 [j].a, b1 = FT2 [j].b;

					// One length match supports two matchings, a↔a1 with b↔b1 and a↔b1 with b↔a1,
					// and each is stored in both directions. With N2 = 5, a=0, b=2, a1=1, b1=3,
					// this links nodes 1 and 13, and nodes 3 and 11.
					D.Add ( new SIID( a*N2+a1, b*N2+b1, v, 0 ) );
					D.Add ( new SIID( a*N2+b1, b*N2+a1, v, 0 ) );
					D.Add ( new SIID( b*N2+a1, a*N2+b1, v, 0 ) );
					D.Add ( new SIID( b*N2+b1, a*N2+a1, v, 0 ) );
				}
			}
			} catch ( Exception ex ) {
				melvania.lib.Gen.Env.WriteLine ( ex.Message );
				melvania.lib.Gen.Env.WriteLine ( ex.StackTrace );
			}
			D.Sort ( (SIID a,SIID b) => {
				return a.b.CompareTo ( b.b );
			});
			return D.ToArray();
		}
		/// <summary>
		/// Returns all n(n-1)/2 point pairs as (j, i, distance, elevation) with j &lt; i, sorted by
		/// distance. The elevation is asin of the Z difference over the distance.
		/// </summary>
		static SIID[] GetMrkLen1 ( List<VD3> M )
		{
			int n1 = M.Count;
			int i, j;
			int n2 = n1 * (n1-1) / 2;
			SIID[] FT = new SIID[n2];

			int ii = 0;
			for (i=1; i<n1; i++) {
				for (j=0; j<i; j++) {
					VD3 z1 = M [j];
					double r = M[i].Dist ( z1 );
					double dh = Math.Asin ( ( M[i].Z - z1.Z ) / r );
					FT[ii++] = new SIID ( j, i, r, dh );
				}
			}
			
			Array.Sort ( FT, (SIID a, SIID b) => { return a.v.CompareTo ( b.v ); } );
			return FT;
		}

		/// <summary>
		/// Each round pairs the closest unused points within _lim, using squared distances, and
		/// retires both. Returns a zero-row array, not null, if nothing matches.
		/// </summary>
		public static int[,] Get3DByPos ( List<VD3> P1, List<VD3> P2, double _lim )
		{
			List<int[]> _ret = new List<int[]> ();
			int _n1 = P1.Count, _n2 = P2.Count;
			bool[] _used1 = new bool[_n1], _used2= new bool[_n2];
			for (;; ) {
				int _i = -1, _j = -1;
				double _dMin = _lim * _lim;
				for ( int i=0; i<_n1; i++ ) {
					if (!_used1[i]) {
						for ( int j=0; j<_n2; j++ ) {
							if (!_used2[j]) {
								VD3 _z = P1[i];
								double _d2 = _z.Dist2 ( P2[j] );
								if (_d2 < _dMin) {
									_dMin = _d2;
									_i = i;
									_j = j;
	}
							}
						}
					}
				}
				if (_i < 0)
					break;
				_ret.Add ( new int[]{ _i, _j } );
				_used1[_i] = _used2[_j] = true;
			}
			int ni = _ret.Count ();
			int[,] res = new int[ni, 2];
			for (int _i=0; _i<ni; _i++) {
				res[_i,0] = _ret[_i][0];
				res[_i,1] = _ret[_i][1];
			}

			return res;
		}
	}
	/// <summary>
	/// GetMrkLen1 fills a, b, v and dh with point indices, distance and elevation. GetCorres fills
	/// them with two match ids and an edge weight.
	/// </summary>
	public struct SIID
	{
		public int a, b;
		public double v;
		public double dh;
		public SIID ( int _a, int _b, double _v, double _dh )
		{
			a = _a;
			b = _b;
			v = _v;
			dh = _dh;
		}
		public override string ToString()
		{
			return String.Format ( "a={0}, b={1}, v={2}", a, b, v, dh );
		}
	}
}

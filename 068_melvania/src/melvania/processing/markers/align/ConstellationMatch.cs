using System;
using norlania.lib.math.geom;
using norlania.lib.math;

namespace melvania.processing.markers.align
{
	/// <summary>
	/// Finds a 2D shift between two integer point sets by voting pairwise differences into a coarse
	/// 128x128 grid.
	/// </summary>
	public class Constellations2D
	{
		/// <summary>
		/// Cells are 2^25 units wide; differences wrap modulo M * 2^25 through the unsigned shift
		/// and the % M.
		/// </summary>
		private const int M = 128;          // M * 2^25 - maximal baseline length, in LTTracker 38 * 2^25
		private const int SH = 25;          // displacement (extent) of signal from original points

		public static Constellations2DResult FindCorrespondence ( int[,] _base, int[,] _mrk )
		{
			Constellations2D cm1 = new Constellations2D ();
			// Tried both as given and with marker X mirrored; the result with the smaller Qual
			// (tighter fit) is kept.
			Constellations2DResult r1 = cm1.FindCorr ( _base, _mrk, false );
			Constellations2DResult r2 = cm1.FindCorr ( _base, _mrk, true );
			if ( r1.Qual < r2.Qual )
				return r1;
			else
				return r2;
		}

		private Constellations2DResult FindCorr ( int[,] _base, int[,] _mrk, bool qinv )
		{
			m_base = _base;            m_mrk = _mrk;
			m_NX = _base.GetLength ( 0 );   m_NY = _mrk.GetLength ( 0 );
			m_sign = qinv ? -1 : 1;
			m_stat = new double[M, M, 3];
			AddPoints ();
			GetBestShift ();
			SIID[] sids = GetPairShifts ();
			Constellations2DResult _res = CollectBestPairs ( sids );
			return _res;
		}

		#region private: AddPoints, GetBestShift, GetPairShifts, CollectBestPairs
		private int m_NX, m_NY;
		private double[,,] m_stat;
		private int[,] m_base;
		private int[,] m_mrk;
		private int m_sign, m_dx, m_dy;

		private void AddPoints ()
		{
			for ( int ib = 0; ib < m_NX; ib++ )
			{
				int xb = m_base[ib, 0];
				int yb = m_base[ib, 1];
				// Weight depends on base Y through a sine (the cosine of the elevation); only points
				// at the poles, where X says nothing, add no votes.
				double wb = Math.Abs ( Math.Sin ( yb / 42722829.72352698 ) );
				for ( int im = 0; im < m_NY; im++ )
				{
					int xm = m_mrk[im, 0] * m_sign - xb;
					int ym = m_mrk[im, 1] - yb;
					// The unsigned shift turns negative differences into large cells, which the
					// modulo then wraps.
					int x0 = (int)((uint)xm >> SH);
					int y0 = (int)((uint)ym >> SH);
					// Each vote lands in a 2x2 cell block so a peak that straddles a cell border
					// still collects it.
					for ( int jx = 0; jx < 2; jx++ )
						for ( int jy = 0; jy < 2; jy++ )
						{
							int ix = (x0 + jx) % M;
							int iy = (y0 + jy) % M;
							m_stat[ix, iy, 0] += wb;
							m_stat[ix, iy, 1] += wb * (xm - (ix << SH));
							m_stat[ix, iy, 2] += wb * (ym - (iy << SH));
						}
				}
			}
		}

		private void GetBestShift ()
		{
			int ix = 0, iy = 0;
			double wmax = m_stat[0, 0, 0];
			for ( int i1 = 0; i1 < M; i1++ )
				for ( int i2 = 0; i2 < M; i2++ )
				{
					double a = m_stat[i1, i2, 0];
					if ( a > wmax )
					{
						wmax = a;
						ix = i1;
						iy = i2;
					}
				}
			// The peak cell corner plus the weighted mean offset inside it gives the shift.
			m_dx = (ix << SH) + (int)(m_stat[ix, iy, 1] / wmax);
			m_dy = (iy << SH) + (int)(m_stat[ix, iy, 2] / wmax);
		}

		private SIID[] GetPairShifts ()
		{
			SIID[] sids = new SIID[m_NX * m_NY];
			int n = 0;
			for ( int ib = 0; ib < m_NX; ib++ )
				for ( int im = 0; im < m_NY; im++ )
				{
					double dx = m_mrk[im, 0] * m_sign - m_base[ib, 0] - m_dx;
					double dy = m_mrk[im, 1] - m_base[ib, 1] - m_dy;
					sids[n].a = ib;
					sids[n].b = im;
					sids[n].v = dx * dx + dy * dy;
					n++;
				}
			// This is the same array, so sorting _sids also sorts the returned sids.
			SIID[] _sids = sids;
			Array.Sort ( _sids, delegate ( SIID a, SIID b ) { return a.v.CompareTo ( b.v ); } );
			return sids;
		}

		private Constellations2DResult CollectBestPairs ( SIID[] arr )
		{
			bool[] qb = new bool[m_NX];
			bool[] qm = new bool[m_NY];
			int LSOLO = Math.Min ( m_NX, m_NY );
			int n = 0; // number of markers
			// Greedy one-to-one matching from the closest pairs; exactly min(NX, NY) pairs are
			// taken.
			for ( int i = 0; n < LSOLO; i++ )
				if ( !qb[arr[i].a] && !qm[arr[i].b] )
				{
					arr[n] = arr[i];
					qb[arr[n].a] = qm[arr[n].b] = true;
					n++;
				}
			// The distance cutoff is twice the squared residual of the pair at rank LSOLO/6; pairs
			// below it are kept, and so are pairs of zero residual. With fewer than 6 points
			// this is rank 0.
			n = LSOLO / 6; // we use approx. 1/6 th of best pairs through CLLSQS
			double maxlen = 2 * arr[n].v;
			for ( ; n < LSOLO; n++ )
				if ( arr[n].v >= maxlen && arr[n].v > 0 )
					break;
			int[,] ap = new int[n, 2];
			double cdx = 0.0, cdy = 0.0;
			int ib, im;
			for ( int i = 0; i < n; i++ )
			{
				ib = arr[i].a;
				im = arr[i].b;
				ap[i, 0] = ib;
				ap[i, 1] = im;
				cdx += m_mrk[im, 0] * m_sign - m_base[ib, 0] - m_dx;
				cdy += m_mrk[im, 1] - m_base[ib, 1] - m_dy;
			}
			Constellations2DResult res = new Constellations2DResult ();
			res.NPairs = n;
			res.Pairs = ap;
			// Refines the shift by the mean residual of the kept pairs.
			res.DX = m_dx + (int)(cdx / n);
			res.DY = m_dy + (int)(cdy / n);
			res.QInv = m_sign < 0;
			res.Qual = Math.Sqrt ( maxlen ) / 207.1261234567901;
			return res;
		}
		#endregion
	}

	public class Constellations2DResult
	{
		public int DX, DY;
		public bool QInv;
		public int NPairs;
		public int[,] Pairs;
		public double Qual;
	}
}

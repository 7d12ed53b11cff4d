/*
 * Fills a grid of per-point beds, one column per scan line, from resolved point callbacks. The
 * first nskip lines are dropped, then columns are filled from the left or, when dir is set, from
 * the right, until ptr leaves the grid. Each SetPoint also adds to a byte histogram of amplitude
 * against error per frequency. The built grid is returned by CloseRes.
 */
using System;
using norlania.lib.math.geom;
using norlania.lib.math;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.resolve
{
	public class MFBuildTBProc : ITBProc
	{
		public RSPadM rsp;
		private MemF m_AX, m_AY;
		private MemI m_D;
		private MemI[] m_E;
		private MemS[] m_A, m_Ph;
		private MemS m_FE0, m_FE1;
		private MemF m_VA;
		private BitMask m_Set, m_Contr;

		private int NX, NY;
		private int nfr;
		private int ptr;
		private int nskip;
		private bool dir;
		private int[] m_flen;

		byte[, , ] m_MapE;

		/// <summary>
		/// angs holds x start, x end, y start, y end; NX and NY are the spans divided by the
		/// resolutions, truncated, e.g. span 8192 with hres 16 gives NX=512.
		/// </summary>
		public MFBuildTBProc( int[] angs, double hres, double vres, int _nfr, bool _dir, int _nskip, int[] _flen )
		{
			//	PARAMS
			uint angX = (uint)(angs[1] - angs[0]);
			uint angY = (uint)(angs[3] - angs[2]);
			dir = _dir;
			nfr = _nfr;
			nskip = _nskip;
			//	SETUP
			NX = (int)(angX / hres);
			NY = (int)(angY / vres);

			// When filling right to left the x origin is the negated end angle.
			double cX0 = (dir ? -angs[1] : angs[0]) / 8192.0;
			double cY0 = angs[2] / 8192.0;//center of lower pixel
			double fX  = hres / 8192.0;
			double fY = vres / 8192.0;

			rsp = new RSPadM( new GridRect( cX0, fX, NX, cY0, fY, NY ) );

			ptr = dir ? NX - 1 : 0;
			m_A = new MemS[nfr];
			m_Ph = new MemS[nfr];
			m_E = new MemI[nfr];
			m_AX = rsp.AddBedF( "AX" );
			m_AY = rsp.AddBedF( "AY" );
			for( int i = 0; i < nfr; i++ )
			{
				m_A[i] = rsp.AddBedS( "A" + i );
				m_Ph[i] = rsp.AddBedS( "Ph" + i );
				m_E[i] = rsp.AddBedI( "E" + i );
			}
			m_FE0 = rsp.AddBedS( "FE0" );
			m_FE1 = rsp.AddBedS( "FE1" );
			m_D = rsp.AddBedI( "D" );
			m_VA = rsp.AddBedF( "VA" );
			m_Set = rsp.AddBedB( "bSet" );
			m_Contr = rsp.AddBedB( "bContr" );

			// Counts indexed by frequency, amplitude bin and error bin, each bin in 0..999.
			m_MapE = new Byte[nfr,1000,1000];

			m_flen = _flen;

		}

		public void SetPointInfo( int n, int ax, int ay, int dist, int flag )
		{
			// Points are dropped while lines are skipped, for rows past NY, and once all columns
			// are filled.
			if( nskip > 0 || n >= NY )
				return;
			if( ptr < 0 )
				return;
			m_AX[ptr, n] = (float)(ax / 8192.0);
			m_AY[ptr, n] = (float)(ay / 8192.0);
			m_D[ptr, n] = dist;
			if( (((PTFlags)flag)&PTFlags.PT_Set) != 0 )
				m_Set.SetBit( ptr, n );
			if( (((PTFlags)flag)&PTFlags.PT_Contr) != 0 )
				m_Contr.SetBit( ptr, n );
		}


		public void SetPoint( int n, int _nfr, int am, int ph, int err )
		{
			if( nskip > 0 || n >= NY )
				return;
			if( ptr < 0 )
				return;
			// Only the upper 16 bits of amplitude and phase are stored.
			m_A[_nfr][ptr, n] = (short)(am >> 16);
			m_Ph[_nfr][ptr, n] = (short)(ph >> 16);
			m_E[_nfr][ptr, n] = err;
			// The first two frequencies use a different error scale from the rest.
			if( _nfr < 2 )
				err /= 2000;
			else
				err /= 10;
			// Flipped so error 0 lands in bin 500; the amplitude bin is a square root of the
			// scaled amplitude, e.g. am=1310720 gives bin 31.
			err = 500 - err;
			am = (int)Math.Sqrt( am / 1310.72 );
			if( (err >= 0) && (err < 1000) && (am >= 0) && (am < 1000) )
			{
				// Counts stop at 255 so the byte does not wrap.
				if( m_MapE[_nfr, am, err] != 255 )
					m_MapE[_nfr, am, err]++;
			}

			// On the last frequency, VA is its amplitude relative to the largest of the earlier
			// ones; zero maximum leaves VA unset.
			if( _nfr == nfr-1 )
			{
				double amax = 0;
				for( int i = 0; i < _nfr; i++ )
					amax = Math.Max( amax, m_A[i][ptr, n] );
				if( amax != 0 )
					m_VA[ptr, n] = (float)(m_A[_nfr][ptr, n] / amax );
			}
		}

		public void SetFErr( int n, double err0, double err1 ) // FlatField errors
		{
			if( nskip > 0 || n >= NY )
				return;
			if( ptr < 0 )
				return;
			m_FE0[ptr, n] = (short)(err0 * 20000);
			m_FE1[ptr, n] = (short)(err1 * 20000);
		}

		public bool WantLine()
		{
			return nskip == 0 && ptr >= 0;
		}

		public bool CloseLine()
		{
			// Skipped lines count down without moving the column pointer.
			if( nskip > 0 )
			{
				nskip--;
				return true;
			}
			if( ptr < 0 )
				return false;
			if( dir )
				ptr--;
			else
			{
				ptr++;
				// Forward filling marks the end with -1; backward filling reaches -1 by
				// decrementing past column 0.
				if( ptr == NX )
					ptr = -1;
			}

			return ptr >= 0;
		}

		public void Close( int mainfreq )
		{
			CloseRes( mainfreq );
		}

		/// <summary>
		/// Close discards this result; the grid stays reachable through the public rsp field.
		/// </summary>
		public RSPadM CloseRes( int mainfreq )
		{
			return rsp;
		}

		public void Abort( int m_mainfr )
		{
		}
	}
}

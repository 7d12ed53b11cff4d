/*
 * Finds which markers of a base set correspond to which data markers and reports how well their
 * mutual distances agree. FindCorr turns markers into points, optionally into directions on a
 * fixed-radius sphere. It matches the base set separately against data markers whose names lack
 * '^' and those containing it, then maps the sublist indices back through IDX and
 * ConstructAllPairs. Finally it gathers distance statistics into a Constell3DReport.
 * FindCorrespondence only wraps FindCorr, while FindBestTrans also hands the matched points to
 * MarkersAlign.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using melvania.lib.Gen;
using norlania.lib.math.geom;


namespace melvania.processing.markers.align
{
	public class Constellations3D
	{
		/// <summary>
		/// Returns the position in _M of the idx-th (counting from 0) marker without '^' when fw is
		/// true, or with '^' when fw is false. Returns -1 if there are too few. For example, names
		/// A, B^, C with fw true and idx 1 give 2.
		/// </summary>
		int IDX(List<MarkerAA> _M, int idx, bool fw)
		{
			int k = -1;
			for (int i = 0; i < _M.Count; i++)
			{
				int j = _M[i].Name.IndexOf('^');
				if (fw && j < 0)
				{
					k++;
				}
				else if (!fw && j >= 0)
				{
					k++;
				}
				if (k == idx) return i;
			}
			return -1;
		}
		/// <summary>
		/// Joins the results of both passes. Column 0 already indexes _M1, and column 1 is remapped
		/// from a sublist index to an _M2 index. A null input contributes no rows; no rows at all give null.
		/// </summary>
		int[,] ConstructAllPairs(int[,] pairs0, int[,] pairs1, List<MarkerAA> _M)
		{
			int nPairs = 0;
			int nPairs0 = 0;
			int nPairs1 = 0;
			if (pairs0 != null) nPairs0 += pairs0.GetLength(0);
			if (pairs1 != null) nPairs1 += pairs1.GetLength(0);
			nPairs = nPairs0 + nPairs1;
			if (nPairs == 0) return null;
			int[,] ret = new int[nPairs, 2];
			int i = 0;
			for ( ; i < nPairs0; i++)
			{
				ret[i, 0] = pairs0[i, 0] ;
				ret[i, 1] = IDX(_M, pairs0[i, 1], true) ;
			}
			for (i = nPairs0; i < nPairs; i++)
			{
				ret[i, 0] =pairs1[i - nPairs0, 0];
				ret[i, 1] = IDX(_M, pairs1[i - nPairs0, 1], false);
			}
			return ret;
		}
		MarkerAA[,] FindCorr ( List<MarkerAA> _M1, List<MarkerAA> _M2, double _lim, double _vlim, bool _useAngles, bool _usePos, bool _setUnits, out Constell3DReport _report )
		{
			// With _useAngles, each point becomes its direction scaled to length 1e7, so only
			// bearings from the origin count. _lim is multiplied by the same 1e7 below.
			Converter<MarkerAA,VD3> TO = delegate ( MarkerAA a ) {
				if ( !_useAngles ) {
					return a.Point3D;
				}
				const double dr = 1.0e7;
				return a.Point3D * ( dr / a.Point3D.Length() );
			};
			List<VD3> P1 = _M1.ConvertAll<VD3> ( TO );
			List<VD3> P2 = _M2.ConvertAll<VD3> ( TO );
			List<VD3> _P2 = null;
			double unitCf = 1.0;

			int[,] pairs = null; 
			int[,] pairs0 = null, pairs1 = null;

			List<MarkerAA> M2 = _M2.ToList();
			List<MarkerAA> M2c = _M2.ToList();
			// Both passes match all of P1, and each pass's column 1 indexes its own sublist.
			for (int ik = 0; ik < 2; ik++)
			{
				if (ik == 0 ) {
					M2 = _M2.ToList();
					M2.RemoveAll ( (MarkerAA x) => x.Name.IndexOf ( '^' ) >= 0 );
					_P2 = M2.ConvertAll<VD3> ( TO );
				} else {
					M2c = _M2.ToList();
					M2c.RemoveAll ( ( MarkerAA x ) => x.Name.IndexOf ( '^' ) < 0 );
					_P2 = M2c.ConvertAll<VD3> ( TO );
				}
				double cf = 1.0;
				if (_useAngles)
				{
					// Passing true skips the unit search, so cf stays 1.0 in angle mode.
					pairs = Corr3D.GetCorr ( P1,  _P2, _lim * 1e7, _vlim, true, out cf );
				}
				else
				{
					// Position pairing has no unit search, so with _usePos cf stays 1.0.
					pairs = _usePos?Corr3D.Get3DByPos ( P1, _P2, _lim ):Corr3D.GetCorr ( P1,  _P2, _lim, _vlim, _setUnits, out cf );
				}
				// The unit factor is the one of the pass that matched, the first pass's when both did.
				if (pairs != null && pairs.Length > 0 && (pairs0 == null || pairs0.Length == 0)) unitCf = cf;
				if (ik == 0)
				{
					pairs0 = pairs;
				}
				else
				{
					pairs1 = pairs;
				}
			}
			pairs = ConstructAllPairs(pairs0, pairs1, _M2);
			// Base points and markers take the chosen factor here, so the statistics below compare
			// distances on a common scale.
			if (!_useAngles)
			{
				P1 = P1.ConvertAll<VD3> ( ( VD3 a ) => { return a * unitCf; } );
				_M1 = _M1.ConvertAll<MarkerAA> ( ( MarkerAA x ) => x * unitCf );
			}
			if ( pairs == null ) {
				_report = null;
				return null;
			}
			int nPairs = pairs.GetLength ( 0 );
			double dMin = double.MaxValue;
			double dMax = double.MinValue;
			double nsum = 0.0;
			double sum1 = 0.0;
			double sum2 = 0.0;
			MarkerAA[,] ret = new MarkerAA[nPairs,2];
			// For every two rows, d1 is the base-side distance and d2 the data-side distance, and
			// d = d2 - d1 feeds the min, max, mean and RMS. Scale is total data length over total
			// base length. For example, 100 vs 101 gives d = 1 and a Scale of 1.01.
			for ( int i=0; i<nPairs; i++ ) {
				int p1 = pairs[i,0], p2 = pairs[i,1];
				ret[i,0] = _M1[p1];
				ret[i,1] = _M2[p2];
				for ( int j=0; j<i; j++ ) {
					VD3 z1 = P1[pairs[j,0]];
					VD3 z2 = P2[pairs[j,1]];
					double d1 = P1[p1].Dist ( z1 );
					double d2 = P2[p2].Dist ( z2 );
					double d = d2 - d1;
					dMin = Math.Min ( dMin, d );
					dMax = Math.Max ( dMax, d );
					nsum += d*d;
					sum1 += d1;
					sum2 += d2;
				}
			}
			// With a single row n is 0, so DMin and DMax keep their starting extremes and DAvg,
			// DSqr and Scale come out as NaN from 0/0.
			int n = nPairs*(nPairs-1)/2;
			_report = new Constell3DReport ();
			_report.NPairs = nPairs;
			_report.DMin = dMin;
			_report.DMax = dMax;
			_report.DAvg = (sum2-sum1) / n;
			_report.DSqr = Math.Sqrt ( nsum / n );
			_report.Scale = sum2 / sum1;
			_report.Units = unitCf;
			return ret;
		}
		public static MarkerAA[,] FindCorrespondence ( MarkerAA[] _base, MarkerAA[] _dat, double _lim, double _vlim, bool _useAngles, bool _usePos, bool _setUnits, out Constell3DReport _report )
		{
			Constellations3D cc = new Constellations3D ();
			return cc.FindCorr ( new List<MarkerAA>(_base), new List<MarkerAA>(_dat), _lim, _vlim, _useAngles, _usePos, _setUnits, out _report );
		}
		public static MarkerAA[,] FindCorrespondence ( List<MarkerAA> _base, List<MarkerAA> _dat, double _lim, double _vlim, bool _useAngles, bool _usePos, bool _setUnits, out Constell3DReport _report )
		{
			Constellations3D cc = new Constellations3D ();
			return cc.FindCorr ( _base, _dat, _lim, _vlim, _useAngles, _usePos, _setUnits, out _report );
		}
		/// <summary>
		/// Overloads without _vlim pass 0, which turns off the elevation test in GetCorres.
		/// </summary>
		public static MarkerAA[,] FindCorrespondence ( MarkerAA[] _base, MarkerAA[] _dat, double _lim, bool _useAngles, bool _usePos, bool _setUnits, out Constell3DReport _report )
		{
			Constellations3D cc = new Constellations3D ();
			return cc.FindCorr ( new List<MarkerAA>(_base), new List<MarkerAA>(_dat), _lim, 0.0, _useAngles, _usePos, _setUnits, out _report );
		}
		public static MarkerAA[,] FindCorrespondence ( List<MarkerAA> _base, List<MarkerAA> _dat, double _lim, bool _useAngles, bool _usePos, bool _setUnits, out Constell3DReport _report )
		{
			Constellations3D cc = new Constellations3D ();
			return cc.FindCorr ( _base, _dat, _lim, 0.0, _useAngles, _usePos, _setUnits, out _report );
		}
		public static Matr FindBestTrans ( MarkerAA[] _base, MarkerAA[] _dat, double _lim, double _vlim, bool _useDist, bool _setUnits, out Constell3DReport _report, out MarkerAA[,] _corr, bool useSph = false, bool fixedOrigin=false )
		{
			return FindBestTrans ( new List<MarkerAA>(_base), new List<MarkerAA>(_dat), _lim, _vlim, _useDist, _setUnits, out _report, out _corr, useSph, fixedOrigin );
		}
		/// <summary>
		/// Matches by GetCorr without angles, then passes the matched base and data points to
		/// MarkersAlign; useSph selects DoAlignUseOnlySph. The residual goes into _report.SDErr3D,
		/// and _report is non-null whenever _corr is.
		/// </summary>
		public static Matr FindBestTrans ( List<MarkerAA> _base, List<MarkerAA> _dat, double _lim, double _vlim, bool _useDist, bool _setUnits, out Constell3DReport _report, out MarkerAA[,] _corr, bool useSph = false, bool fixedOrigin=false )
		{
			Constellations3D cc = new Constellations3D ();
			_corr = cc.FindCorr ( _base, _dat, _lim, _vlim, false, false, _setUnits, out _report );
			if ( _corr == null ) {
				return null;
			}
			List<VD3> _01 = new List<VD3>();
			List<VD3> _02 = new List<VD3>();
			for ( int i=0; i<_corr.GetLength(0); i++ ) {
				_01.Add ( _corr[i,0].Point3D );
				_02.Add ( _corr[i,1].Point3D );
			}
			Matr mm = useSph?MarkersAlign.DoAlignUseOnlySph ( _01.ToArray(), _02.ToArray(), _useDist, fixedOrigin, out _report.SDErr3D ):MarkersAlign.DoAlign ( _01.ToArray(), _02.ToArray(), _useDist, Matr.Identity, fixedOrigin, out _report.SDErr3D );
			return mm;
		}
		/// <summary>
		/// Like the overload above, but honours _usePos and calls the DoAlign overload without
		/// origin options.
		/// </summary>
		public static Matr FindBestTrans ( List<MarkerAA> _base, List<MarkerAA> _dat, double _lim, double _vlim, bool _useDist, bool _usePos, bool _setUnits, out Constell3DReport _report, out MarkerAA[,] _corr )
		{
			Constellations3D cc = new Constellations3D ();
			_corr = cc.FindCorr ( _base, _dat, _lim, _vlim, false, _usePos, _setUnits, out _report );
			if ( _corr == null ) {
				return null;
			}
			List<VD3> _01 = new List<VD3>();
			List<VD3> _02 = new List<VD3>();
			for ( int i=0; i<_corr.GetLength(0); i++ ) {
				_01.Add ( _corr[i,0].Point3D );
				_02.Add ( _corr[i,1].Point3D );
			}
			return MarkersAlign.DoAlign ( _01.ToArray(), _02.ToArray(), _useDist, out _report.SDErr3D );
		}
	}

	/// <summary>
	/// FindCorr fills every field except SDErr3D, which FindBestTrans sets. Units is the factor
	/// applied to the base set, cast to int for the name lookup.
	/// </summary>
	public class Constell3DReport
	{
		public int NPairs;
		public double DMin;
		public double DMax;
		public double DAvg;
		public double DSqr;
		public double SDErr3D;
		public double Scale;
		public double Units;

		public void Print ( TextWriter _tw )
		{
			_tw.WriteLine ( "{0} pairs found. Units: {1}", NPairs, DistUnits.GetShortName((int)Units,"unknown","mcm"));
			_tw.WriteLine ( "Dist diff: min={0:F0}, max={1:F0}, avg={2:F0}, sderr={3:F0}, scale=1+({4:G6})", DMin, DMax, DAvg, DSqr, Scale-1 );
		}
		public String[] ToStringArray()
		{
			// Distances are divided by 1000 before being shown with the mm label.
			return new String[]{
				"Markers Alignment statistics:",
				"Base Units: "+DistUnits.GetShortName((int)Units,"unknown","mcm"),
				"Number of pairs: "+NPairs,
				String.Format("Minimal displacement: {0:F3} mm", DMin/1000),
				String.Format("Maximal displacement: {0:F3} mm", DMax/1000),
				String.Format("Average displacement: {0:F3} mm", DAvg/1000),
				String.Format("Initial Standard deviation: {0:F3} mm", DSqr/1000),
				String.Format("Final Standard deviation: {0:F3} mm", SDErr3D/1000)
			};
		}
	}
}

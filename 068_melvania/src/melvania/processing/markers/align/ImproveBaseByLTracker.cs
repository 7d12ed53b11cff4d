/*
 * Reads an old marker base and tracker-measured markers, matches them through
 * Constellations3D.FindBestTrans, and then runs 20 least-squares passes. Each pass refines a rigid
 * correction of the tracker transform and a small set of radial and angular distortion terms
 * applied to old points. The static fields carry this state between steps: MTrans holds the
 * tracker transform and is updated by CorrectTrans, Corr holds the distortion terms read by
 * ApplyCorr, and MCorr holds matched pairs (column 0 old, column 1 tracker). Process must run
 * first; it then writes a residual CSV and two updated marker files.
 */
using System;
using System.IO;
using System.Collections.Generic;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.markers.align
{
	public class ImproveBaseByLTracker
	{
		/// <summary>
		/// Distortion terms summed over all passes: 0 and 1 shift theta by sin(th) and sin(2th), 2
		/// shifts phi by sin(2th), and 3 and 4 are radial offsets blended between r=0 and r=dstep.
		/// Only the first NSeg+3 slots are ever added to.
		/// </summary>
		private static double[] Corr;
		private static MarkerAA[,] MCorr;
		private static Matr MTrans;
		private static List<MarkerAA> OldBase;
		private static List<MarkerAA> LTBase;
		/// <summary>
		/// LMatr is the number of unknowns per least-squares row, and each row has one more slot
		/// for the right-hand side. Slots 0..2 are angular terms, slots 3..NSeg+2 are radial terms,
		/// then three translations and three small rotations follow from NSeg+3.
		/// </summary>
		private static int LMatr = 11, NSeg = 2;
		/// <summary>
		/// Radius at which the radial correction has moved fully from Corr[3] to Corr[4]; at r =
		/// 5e6 each weighs 0.5.
		/// </summary>
		private static double dstep = 1e7;

		public static void Process ( string _fOldBase, string _fLTData, string _foutname, out double[] _err )
		{
			bool mt;
			OldBase = melvania.processing.markers.io.MarkerIO.ReadMarkerFile ( _fOldBase, "mrk", 0, out mt );
			LTBase = melvania.processing.markers.io.MarkerIO.ReadMarkerFile ( _fLTData, "txt", 0, out mt );
			Constell3DReport repo;

			MTrans = Constellations3D.FindBestTrans ( LTBase.ToArray (), OldBase.ToArray (), 50000.0, 0, false, mt, out repo, out MCorr );
			if ( MTrans == null )
			{
				Console.WriteLine ( "Can't align markers" );
				_err = null;
				return;
			}
			// From here on, MTrans.Apply1 is applied to tracker points (MCorr column 1) to bring
			// them next to old points.
			MTrans = MTrans.Inverse ();
			int n = MCorr.GetLength ( 0 );
			Console.WriteLine ( "{0} markers in free matching detected", n );
			Corr = new double[LMatr + 1];

			// Fixed 20 passes with no convergence test. Each pass solves for increments, folds the
			// rigid part into MTrans and adds the distortion part to Corr, so the next pass
			// linearises around the updated state.
			for ( int nit = 0; nit < 20; nit++ )
			{ //============optimize params
				SQMatr wmat = new SQMatr ( LMatr ); // all markers are used thrice (for X,Y and Z)
				double[] lx = new double[LMatr + 1];
				double[] ly = new double[LMatr + 1];
				double[] lz = new double[LMatr + 1];
				for ( int i = 0; i < n; i++ )
				{
					VD3 pt2 = MTrans.Apply1 ( MCorr[i, 1].Point3D );
					VD3 pt1 = ApplyCorr ( MCorr[i, 0].Point3D );
					double r2 = MyMath.pyth ( pt2.X, pt2.Y );
					double r = MyMath.pyth ( pt2.Z, r2 );
					double th = Math.Atan2 ( r2, -pt2.Z );

					// Each coordinate row gets -1 for its own translation and the cross-product
					// coefficients of a small rotation. Slots not set here stay zero for every
					// marker.
					lx[3 + NSeg] = -1;    lx[7 + NSeg] = pt2.Z;     lx[8 + NSeg] = -pt2.Y;  // M11, M21, M31
					ly[4 + NSeg] = -1;    ly[6 + NSeg] = -pt2.Z;    ly[8 + NSeg] = pt2.X;   // M12, M22, M32
					lz[5 + NSeg] = -1;    lz[6 + NSeg] = pt2.Y;     lz[7 + NSeg] = -pt2.X;  // M13, M23, M33
					// The radial term acts along the point's unit vector and is split by dd. At
					// r=0 it falls entirely on slot 3, and at r=dstep entirely on slot 4.
					double dd = r / dstep;                          // r-cor formula
					lx[3] = (1 - dd) * pt2.X / r;        lx[4] = dd * pt2.X / r; //s_r scale or extension
					ly[3] = (1 - dd) * pt2.Y / r;        ly[4] = dd * pt2.Y / r;
					lz[3] = (1 - dd) * pt2.Z / r;        lz[4] = dd * pt2.Z / r;

					double sn_1 = Math.Sin ( th );
					double sn_2 = Math.Sin ( 2 * th );
					double rth = pt2.X * Math.Tan ( Math.PI / 2 - th ); // r Theta - 1st order projection
					double rphi = pt2.Y * Math.Tan ( Math.PI / 2 - th ); // r phi - 1st order projection
					double z_r = r * sn_1;
					lx[0] = rth * sn_1;       ly[0] = rphi * sn_1;      lz[0] = z_r * sn_1; //th_1
					lx[1] = rth * sn_2;       ly[1] = rphi * sn_2;      lz[1] = z_r * sn_2; //th_2
					// The phi term turns the point about Z, so lz[2] stays zero.
					lx[2] = -pt2.Y * sn_2;      ly[2] = pt2.X * sn_2;       //phi_2

					// Right-hand side: the transformed tracker point minus the corrected old
					// point.
					lx[LMatr] = pt2.X - pt1.X;  ly[LMatr] = pt2.Y - pt1.Y;  lz[LMatr] = pt2.Z - pt1.Z;

					wmat.AddLine ( lx, 1.0 );
					wmat.AddLine ( ly, 1.0 );
					wmat.AddLine ( lz, 1.0 );
				}
				// Weak rows (weight 0.01) ask the radial increments in slots 3 and 4 to be zero.
				// This keeps them small when the markers barely constrain them.
				for ( int i = 0; i < NSeg; i++ )
				{
					double[] lb = new double[LMatr + 1];
					lb[3 + i] = 1;
					wmat.AddLine ( lb, 0.01 );
				}
				// The solution overwrites lx. When printed, the angular and rotation slots are
				// scaled by a constant factor.
				wmat.GetBest ( lx );
				for ( int i = 0; i < LMatr; i++ )
					Console.Write ( "{0:F3} ", i < 3 || i >= NSeg + 6 ? lx[i] * 206264.80624709636 : lx[i] );
				Console.WriteLine ();

				CorrectTrans ( lx );
				for ( int i = 0; i < NSeg + 3; i++ )
					Corr[i] += lx[i];
			} // nit   
			Console.Write ( "Result corr:" );
			for ( int i = 0; i < LMatr; i++ )
				Console.Write ( " {0:F3}", i < 3 || i >= NSeg + 6 ? Corr[i] * 206264.80624709636 : Corr[i] );
			Console.WriteLine ();

			SaveCSV ( _foutname + ".csv", out _err );
			UpdateMrk ( _fOldBase, _foutname + "_strict.mrk", true );
			UpdateMrk ( _fOldBase, _foutname + "_weak.mrk", false );
		}

		/// <summary>
		/// Copies the old marker file line by line. Lines with fewer than 6 fields, or starting
		/// with '#' or a space, pass through unchanged. Other lines keep fields 0..2 and 6 onward,
		/// and get new coordinates in fields 3..5.
		/// </summary>
		private static void UpdateMrk ( string _old, string _new, bool _qstrict )
		{
			StreamReader _sr = new StreamReader ( _old );
			StreamWriter _sw = new StreamWriter ( _new );
			_sw.NewLine = "\r\n";
			do
			{
				string line = _sr.ReadLine ();
				if ( line == null )
					break;
				string[] words = line.Split ( new char[] { ' ', '\t' } );
				if ( words.Length < 6 || line[0] == '#' || line[0] == ' ' )
					_sw.WriteLine ( line );
				else
				{
					VD3 _pt = new VD3 ();
					bool _qfound = false;
					// Strict mode gives matched markers their transformed tracker position.
					// Unmatched markers, and all markers in weak mode, take the
					// distortion-corrected old position.
					if ( _qstrict )
					{
						int i = FindCorrPt ( words[0], 0 );
						if ( i >= 0 )
						{
							_pt = MTrans.Apply1 ( MCorr[i, 1].Point3D );
							_qfound = true;
						}
					}
					if ( !_qfound )
						foreach ( MarkerAA m in OldBase )
							if ( m.Name == words[0] )
							{
								_pt = ApplyCorr ( m.Point3D );
								break;
							}
					string sout = string.Format ( "{0}\t{1}\t{2}\t{3:F0}\t{4:F0}\t{5:F0}", words[0], words[1], words[2],
										   _pt.X, _pt.Y, _pt.Z );
					for ( int i = 6; i < words.Length; i++ )
						sout += "\t" + words[i];
					_sw.WriteLine ( sout );
				}
			} while ( true );
			// Tracker markers without a match are appended with a "$$" name prefix and fixed
			// filler fields.
			foreach ( MarkerAA m in LTBase )
				if ( FindCorrPt ( m.Name, 1 ) < 0 )
				{
					VD3 _pt = MTrans.Apply1 ( m.Point3D );
					string sout = string.Format ( "$${0}\tRectangular\t-65536\t{1:F0}\t{2:F0}\t{3:F0}\t0\t0\t0\t0\t0\t0\t0", m.Name,
										   _pt.X, _pt.Y, _pt.Z );
					_sw.WriteLine ( sout );
				}
			_sr.Close ();
			_sw.Close ();
		}

		/// <summary>
		/// Linear search by name in MCorr column ind (0 old, 1 tracker); returns the first match or
		/// -1.
		/// </summary>
		private static int FindCorrPt ( string name, int ind )
		{
			for ( int i = 0; i < MCorr.GetLength ( 0 ); i++ )
				if ( name == MCorr[i, ind].Name )
					return i;
			return -1;
		}

		private static void SaveCSV ( string _fn, out double[] _err )
		{
			// _err[0] and _err[1] are the RMS and the maximum distance between the transformed
			// tracker point and the corrected old point. _err[2] and _err[3] are the same for the
			// old point against its corrected position.
			_err = new double[] { 0, 0, 0, 0 };
			int n = 0;
			StreamWriter _sw = new StreamWriter ( _fn );
			_sw.NewLine = "\r\n";
			_sw.WriteLine ( "Name,Old_X,Old_Y,Old_Z,New_X,New_Y,New_Z,LT_X,LT_Y,LT_Z,dist(OLd..New),dist(LT..New)" );
			for ( int i = 0; i < MCorr.GetLength ( 0 ); i++ )
			{
				string name = MCorr[i, 0].Name;
				VD3 pt0 = MCorr[i, 0].Point3D;
				VD3 pt1 = ApplyCorr ( pt0 );
				VD3 pt2 = MTrans.Apply1 ( MCorr[i, 1].Point3D );
				double d1 = pt0.Dist ( pt1 );
				double d2 = pt2.Dist ( pt1 );
				_sw.WriteLine ( "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}", name, pt0.X, pt0.Y, pt0.Z,
								pt1.X, pt1.Y, pt1.Z, pt2.X, pt2.Y, pt2.Z, d1, d2 );
				_err[0] += d2 * d2;
				_err[1] = Math.Max ( _err[1], d2 );
				_err[2] += d1 * d1;
				_err[3] = Math.Max ( _err[3], d1 );
				n++;
			}
			_err[0] = Math.Sqrt ( _err[0] / n );
			_err[2] = Math.Sqrt ( _err[2] / n );
			// Old markers without a tracker match get empty tracker columns and do not enter _err.
			foreach ( MarkerAA m in OldBase )   // write markers not found by LT Tracker
			{
				bool _qin = false;
				for ( int i = 0; i < MCorr.GetLength ( 0 ); i++ )
					if ( m.Name == MCorr[i, 0].Name )
					{
						_qin = true;
						break;
					}
				if ( !_qin )
				{
					VD3 pt0 = m.Point3D;
					VD3 pt1 = ApplyCorr ( pt0 );
					double d1 = pt0.Dist ( pt1 );
					_sw.WriteLine ( "{0},{1},{2},{3},{4},{5},{6},,,,{7},", m.Name, pt0.X, pt0.Y, pt0.Z,
									pt1.X, pt1.Y, pt1.Z, d1 );
				}
			}
			_sw.Close ();
		}

		private static void CorrectTrans ( double[] lnx )
		{
			// 4x4 update with the translation increments in row 3 and an antisymmetric small
			// rotation above it. Gram-Schmidt over columns 0..2 then makes the rotation rows
			// orthonormal before it multiplies MTrans on the right.
			double[,] dRE = new double[,] { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } };
			dRE[3, 0] = lnx[NSeg + 3];
			dRE[3, 1] = lnx[NSeg + 4];
			dRE[3, 2] = lnx[NSeg + 5];
			dRE[2, 1] = lnx[NSeg + 6];
			dRE[0, 2] = lnx[NSeg + 7];
			dRE[1, 0] = lnx[NSeg + 8];
			dRE[1, 2] = -dRE[2, 1];
			dRE[2, 0] = -dRE[0, 2];
			dRE[0, 1] = -dRE[1, 0];
			for ( int i = 0; i < 3; i++ )
			{
				double d = MyMath.pyth ( dRE[i, 0], dRE[i, 1], dRE[i, 2] );
				dRE[i, 0] /= d;
				dRE[i, 1] /= d;
				dRE[i, 2] /= d;
				for ( int j = i + 1; j < 3; j++ )
				{
					d = dRE[i, 0] * dRE[j, 0] + dRE[i, 1] * dRE[j, 1] + dRE[i, 2] * dRE[j, 2];
					dRE[j, 0] -= d * dRE[i, 0];
					dRE[j, 1] -= d * dRE[i, 1];
					dRE[j, 2] -= d * dRE[i, 2];
				}
			}
			MTrans *= new Matr ( dRE );
		}

		/// <summary>
		/// Converts to spherical coordinates with th measured from the -Z axis, adds the Corr terms
		/// and converts back. Example: for (0,0,-1e7), th=0, so both sine terms vanish, _r=1, and
		/// only r changes, by Corr[4].
		/// </summary>
		private static VD3 ApplyCorr ( VD3 pt1 )
		{
			double r2 = MyMath.pyth ( pt1.X, pt1.Y );
			double r = MyMath.pyth ( pt1.Z, r2 );
			double th = Math.Atan2 ( r2, -pt1.Z );
			double phi = Math.Atan2 ( pt1.Y, pt1.X );
			double _r = r / dstep;
			r += Corr[3] * (1 - _r) + Corr[4] * _r;
			double sn_1 = Math.Sin ( th );
			double sn_2 = Math.Sin ( 2 * th );
			th += Corr[0] * sn_1 + Corr[1] * sn_2;
			phi += Corr[2] * sn_2;
			return new VD3 ( Math.Sin ( th ) * Math.Cos ( phi ) * r, Math.Sin ( th ) * Math.Sin ( phi ) * r, -Math.Cos ( th ) * r );
		}
	}
}

/*
 * Turns two raw tilt channels into a unit vertical vector. MFTiltStatPrim holds each channel's X/Y
 * readings and gives them as amplitude and phase; MFTiltStat scales each by a coefficient and
 * angle into a per-channel normal, averages the two, and drops inclinations over TILT_LIMIT.
 * Correct recalibrates coefficients and angles from a known vector, and the Print methods report
 * in arc seconds.
 */
using System;
using System.IO;
using System.Linq;
using melvania.lib.Gen;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.CorrLib;
using melvania.processing.mflib.common;
using melvania.processing.mflib.work;
using norlania.lib.math.scan;

namespace melvania.processing.mflib.readc3d
{
	public class MFTiltStatPrim
	{
		public double C0, X0, Y0, S0;
		public double C1, X1, Y1, S1;
		public double CTemp;

		public void Print( TextWriter _tw, double k0, double k1 )
		{
			// 206264.806... is arc seconds per radian; dividing by the channel coefficient makes
			// the printed values arc seconds.
			k0 = 206264.80624709636 / k0;
			k1 = 206264.80624709636 / k1;
			_tw.WriteLine( "    Tilt0 info (arc sec): C0={0:F2}, X0={1:F2}, Y0={2:F2}, S0={3:F2}", C0 * k0, X0 * k0, Y0 * k0, S0 * k0 );
			_tw.WriteLine( "    Tilt1 info (arc sec): C1={0:F2}, X1={1:F2}, Y1={2:F2}, S1={3:F2}", C1 * k1, X1 * k1, Y1 * k1, S1 * k1 );
			_tw.WriteLine( "    CTemp={0:F2}", CTemp  );
		}

		public void GetAPh( int id, out double am, out double ph )
		{
			if( id == 0 )
			{
				// Phase is measured from the Y axis toward X; amplitude is the X/Y vector length.
				ph = Math.Atan2( X0, Y0 );
				am = MyMath.pyth( X0, Y0 );
			}
			else
			{
				ph = Math.Atan2( X1, Y1 );
				am = MyMath.pyth( X1, Y1 );
			}
		}
	}

	public class MFTiltStat
	{
		public const double TILT_LIMIT = 15;
		public MFTiltStatPrim SPrim;
		public double TCf0, TCf1;
		public double TAng0, TAng1;
		public double TDel;
		public VD3 V0, V1, V;
		public double HVDens = 600.0;

		/// <summary>
		/// A zero density is ignored; otherwise the delay term changes, so the stored vectors are
		/// rebuilt.
		/// </summary>
		public void SetDens( double dens )
		{
			if( dens != 0 )
			{
				HVDens = dens;
				SetVert( true, TCf0, TCf1 );
			}
		}

		public double GetTDel( double dens )
		{
			// TDel / (360*dens) is in degrees, then converted to radians; e.g. TDel=360, dens=600
			// gives 1/600 degree.
			return TDel / (360*dens) * Math.PI / 180;
		}

		public MFTiltStat( MFTiltStatPrim _ppr, double _tcf0, double _tcf1, double _ta0, double _ta1, double tdel )
		{
			TCf0 = _tcf0;
			TCf1 = _tcf1;
			TAng0 = _ta0;
			TAng1 = _ta1;
			TDel = tdel;
			SPrim = _ppr;
			SetVert( true, TCf0, TCf1 );
		}

		private VD3 SetVert( bool fix, double cf0, double cf1 )
		{
			double dt = TDel / (360 * HVDens) * Math.PI / 180;
			double am;
			double ph;
			SPrim.GetAPh( 0, out am, out ph );
			// k is the horizontal length of the channel normal, clamped to [-1, 1] so Sqrt(1 -
			// k*k) stays real.
			double k = am / cf0;
			k = Math.Min( 1, Math.Max( -1, k ) );
			double angl = TAng0 - ph - dt;
			VD3 vv0 =new VD3();
			VD3 vv1 = new VD3();
			vv0.X = -Math.Sin( angl ) * k;
			vv0.Y = Math.Cos( angl ) * k;
			vv0.Z = Math.Sqrt( 1 - k*k );
			SPrim.GetAPh( 1, out am, out ph );
			k = am / cf1;
			angl = TAng1 - ph - dt;
			k = Math.Min( 1, Math.Max( -1, k ) );
			vv1.X = -Math.Sin( angl ) * k;
			vv1.Y = Math.Cos( angl ) * k;
			vv1.Z = Math.Sqrt( 1 - k*k );
			// The two per-channel normals are averaged and renormalized.
			VD3 v = ((vv0 + vv1) * 0.5).Normalize();
			// Z below cos(15 deg), about 0.966, means the inclination exceeds TILT_LIMIT, so
			// straight up is used instead.
			if( v.Z < Math.Cos( TILT_LIMIT * Math.PI / 180 ) )
			{
				LogWin.Default.LogEx.WriteLine( "Too large inclination angle {0:F2} deg ignored", Math.Acos( v.Z ) * 180 / Math.PI );
				v = new VD3( 0, 0, 1 );
			}
			// Only the fix=true path stores results; GetVert passes false to evaluate other
			// coefficients without changing state.
			if( fix )
			{
				this.V = v;
				this.V0 = vv0;
				this.V1 = vv1;
			}
			return v;
		}

		public void Correct( ref VD3 pt )
		{
			double ur, vr;
			double Ph;

			Ph = Math.Atan2( -pt.X, pt.Y );

			ur = pt.X;
			vr = pt.Y; 
			double rho = MyMath.pyth( ur, vr );
			double Rho;
			double Ph1;
			SPrim.GetAPh( 0, out Rho, out Ph1 );



			// Chosen so SetVert reproduces pt: k becomes rho and angl becomes Ph - dt, so with
			// dt=0 the normal's X/Y equal pt's (unless clamped). A purely vertical pt gives rho=0.
			TCf0 = Rho / rho;
			TAng0 = Ph1 + Ph;
			SPrim.GetAPh( 1, out Rho, out Ph1 );


			TCf1 = Rho / rho;
			TAng1 = Ph1 + Ph;
			SetVert( true, TCf0, TCf1 );

		}

		public VD3 GetVert( double cf0, double cf1 )
		{
			return SetVert( false, cf0, cf1 );
		}

		public void Print( TextWriter _tw )
		{
			double k = 206264.80624709636;
			SPrim.Print( _tw, TCf0, TCf1 );
			_tw.WriteLine( "    CoeffX=\"{0:F3}\" CoeffY=\"{1:F3}\" AngleX=\"{2:F0}\" AngleY=\"{3:F0}\"",
				TCf0 / k, TCf1 / k, k * TAng0, k * TAng1 );
			_tw.WriteLine( "    Normal by Tilt0 (arcsec): TX0={0:F2}, TY0={1:F2}", V0.X * k, V0.Y * k );
			_tw.WriteLine( "    Normal by Tilt1 (arcsec): TX1={0:F2}, TY1={1:F2}", V1.X * k, V1.Y * k );
		}

		public double[] GetRawTilt()
		{
			// Order: channel 0 C, X, Y, then channel 1 C, X, Y.
			return new double[] { SPrim.C0, SPrim.X0, SPrim.Y0, SPrim.C1, SPrim.X1, SPrim.Y1 };
		}

	}

}

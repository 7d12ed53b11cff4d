/*
 * Maps encoder angles plus a distance to 3D points for a ray that a turning mirror deflects and a
 * pan rotation about Z then turns, and it can also map points back to angles. Calibration comes
 * either from geometric mirror and ray parameters or from a 25-coefficient Fourier model, with
 * optional pan harmonics and interpolated pan and mirror correction tables. InitAngles samples the
 * mirror ray into VRay, and GetRawRay interpolates that table and applies the pan rotation. VRay
 * must therefore be allocated and rebuilt after calibration changes, which Copy, Close, Improve
 * and Correct do. Angles are in units where 0x10000000 is a full circle. GeomRepr exports the
 * calibration as 22 figures, and SphericalRICorr carries increments for Correct.
 */
using System;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Interfaces;
using melvania.lib.Gen;

namespace melvania.CorrLib
{
	public class SphericalRayDeflector :  
					IRayDeflector, IProjPoint, ISphericalRayDeflectorSetter, IRayDeflectorSetter
	{
		public int		NPanPulses = 2368000;	// Число импульсов датчика на оборот
		public int		NMirrorPulses = 180000;	// "-"-"-"-"-"-"-"-"-"-"-"-"- зеркала
		
		public double	MirrorAxisAngle = 0.0;	// Азимут оси поворота зеркал
		public double	MirrorAxisShift = 0.0;	// Расстояние до оси вращения
		public double	MirrorAngle = 0.0;	// Уголь между осью вращения и зеркалом измерителя
		public double	MirrorPos = 0.0;	// Отклонение здеркала от плоскости
		public double	RayDirX = 0.0;		// Углы отклонения исходного луча, в секундах
		public double	RayDirY = 0.0;
		public double	RayShiftX = 0.0;	// Смещение луча
		public double	RayShiftY = 0.0;
		public double	MirrorPrec=0.0;	// Вращение зеркала вокруг своей оси (нормали)
		public double	PanEncoderCoeff;	// Коэфициент для ошибки замеров датчика

		public bool		PanInverted=false;		// Вращение вправо дает уменьшение угла
		public bool		MirrorInverted=false;		// Вращение вправо дает уменьшение угла

		public int		[]MarkerAngles;			// Углы измерения датчиком

		/// <summary>
		/// These tables hold values in angle units over LMirrCorr/LPanCorr segments of a full
		/// circle, plus one closing entry equal to the first. That closing entry lets the
		/// interpolation read index i+1 in the last segment.
		/// </summary>
		public int		[]MirrCorr;
		public int		[]PanCorr;
		public int		LMirrCorr;
		public int		LPanCorr;

		/// <summary>
		/// Fourier is five rows of five coefficients, row r starting at index 5r: constant, cos a,
		/// sin a, cos 2a and sin 2a of the mirror angle. FourierPan is two groups of four pan
		/// harmonics.
		/// </summary>
		private const int	FOURIER_LENGTH = 5;
		private const double	m_DAngErr = 1048576.0;
		public double	[]Fourier;
		public double	[]FourierPan;

		/// <summary>
		/// Scratch space for the five rows that the private GetRay evaluates; each call overwrites
		/// it.
		/// </summary>
		private	double[]	ppbuf = new double[FOURIER_LENGTH];	// переменная для вычислений

		/// <summary>
		/// The table is 65537 rows by 6 columns: start X, Y, Z, then direction X, Y, Z. The
		/// constructors leave it null, so Copy or Close must allocate it before any ray query.
		/// </summary>
		private	double		[,]VRay;

		/// <summary>
		/// SetGeometry derives this working geometry from the public parameters, in the frame
		/// before the pan rotation.
		/// </summary>
		VD3					RStart,RDir;		// исходный луч
		VD3					AxPt, AxDir;		// Ось поворота зеркала
		VD3					MirPt, MirVec;		// зеркало в нулевом положении

		VD3					Up;

		private bool m_haveUPZ =false;

		public SphericalRayDeflector()
		{
		}

		public	SphericalRayDeflector( ISphericalCorrData prv ) :this()
		{
			prv.PushInformation(this);
		}

		/// <summary>
		/// m_ax offsets the fast (mirror) angle, while m_ay and m_zpan offset the slow (pan) angle.
		/// </summary>
		int		m_ax, m_ay, m_zpan;

		public	int		AX
		{
			get { return m_ax; }
			set { m_ax = value; }
		}

		public	int		UPZ
		{
			get { return m_ay; }
			// Setting UPZ clears ZPan, and setting ZPan clears UPZ, so at most one pan offset is
			// nonzero. Either setter turns on the pan table correction.
			set 
			{ 
				m_ay = value;
				m_haveUPZ = true;
				m_zpan = 0;
			}
		}

		public	int		ZPan
		{
			get { return m_zpan; }
			set 
			{ 
				m_zpan = value;
				m_haveUPZ = true;
				m_ay = 0;
			}
		}

		public	bool	HaveUPZ
		{
			get { return m_haveUPZ; }
			set {  m_haveUPZ=value; }
		}

		AngleThermoCorr	m_ang_therm = null;

		public string	ZendenixCorStr()
		{
			return m_ang_therm==null ? null : m_ang_therm.ZendenixCorStr();
		}
		/// <summary>
		/// Arrays and the thermal correction are cloned, and the ray table is rebuilt, so the copy
		/// works at once and changes to it leave this instance alone.
		/// </summary>
		public SphericalRayDeflector Copy()
		{
			SphericalRayDeflector	ret = new SphericalRayDeflector();
			ret.m_ax =  m_ax;
			ret.m_ay =  m_ay;
			ret.m_zpan =  m_zpan;
			if ( MarkerAngles!=null )
				ret.MarkerAngles = (int[])MarkerAngles.Clone();

			ret.MirrorAngle = MirrorAngle;
			ret.MirrorAxisAngle = MirrorAxisAngle;
			ret.MirrorAxisShift = MirrorAxisShift;
			ret.MirrorPos = MirrorPos;
			ret.PanEncoderCoeff = PanEncoderCoeff;
			ret.PanInverted = PanInverted;
			ret.MirrorInverted = MirrorInverted;
			ret.RayDirX = RayDirX;
			ret.RayDirY = RayDirY;
			ret.RayShiftX = RayShiftX;
			ret.RayShiftY = RayShiftY;
			ret.MirrorPrec = MirrorPrec;
			ret.Fourier = (Fourier==null) ? null : (double[])Fourier.Clone();
			ret.FourierPan = (FourierPan==null) ? null : (double[])FourierPan.Clone();
			ret.MirrCorr = (MirrCorr==null) ? null : (int[])MirrCorr.Clone();
			ret.PanCorr = (PanCorr==null) ? null : (int[])PanCorr.Clone();
			ret.LMirrCorr = LMirrCorr;
			ret.LPanCorr = LPanCorr;
			ret.m_haveUPZ = m_haveUPZ;
			ret.VRay = new double[0x10000+1, 6];
			ret.InitAngles();
			if ( m_ang_therm!=null )
				ret.m_ang_therm = m_ang_therm.Copy();
			return ret;
		}

		public	bool	EnableBeta
		{
			get { return m_ang_therm!= null && m_ang_therm.EnableBeta; }
		}

		public	double	BetaAxAy( ref int ax, ref int ay, double t )
		{
			return m_ang_therm==null ? 0 : m_ang_therm.BetaAxAy( ref ax, ref ay, t );
		}

		/// <summary>
		/// Samples the mirror ray at 65536 evenly spaced angles (index i is angle i&lt;&lt;12
		/// units); entry 65536 repeats entry 0, so the table must be reallocated with 0x10000+1
		/// rows before this runs.
		/// </summary>
		public void InitAngles()
		{
			SetGeometry();

			for( int i=0; i<0x10000; i++ )
			{
				VD3	st, dir;
				GetRay( i<<12, out st, out dir );
				VRay[i,0] = st.X;
				VRay[i,1] = st.Y;
				VRay[i,2] = st.Z;
				VRay[i,3] = dir.X;
				VRay[i,4] = dir.Y;
				VRay[i,5] = dir.Z;
			}
			// The closing row lets GetRawRay interpolate beyond row 65535 without wrapping the row
			// index.
			for( int j=0; j<6; j++ )
				VRay[0x10000,j] = VRay[0,j];
		}

		private void SetGeometry()
		{
			// CS converts arcseconds to radians; the mirror and ray angle parameters are all held
			// in arcseconds.
			double CS = Const.RADIANS_PER_CIRCLE / Const.ARCSEC_PER_CIRCLE;

			AxPt.Y = AxPt.Z = 0;
			AxPt.X = MirrorAxisShift;

			AxDir.X = 0;
			AxDir.Y = Math.Cos( MirrorAxisAngle * CS );
			AxDir.Z = Math.Sin( MirrorAxisAngle * CS );

			// With every parameter zero, the normal is (0, -0.707, -0.707). Mirror reflection of
			// +Y about that normal gives -Z, which matches the Fourier branch's zero-coefficient
			// ray at angle 0.
			double	ANG	= (MirrorAxisAngle + MirrorAngle) * CS - Math.PI / 4;

			MirPt.X = 0;
			MirPt.Y = MirrorPos;
			MirPt.Z = MirrorPos * Math.Tan( MirrorAxisAngle * CS );

			MirVec.X = 0;
			MirVec.Y = Math.Sin( ANG );
			MirVec.Z = -Math.Cos( ANG );

			RStart.X = RayShiftX;
			RStart.Y = 0;
			RStart.Z = RayShiftY;

			// Small arcsecond tilts become X and Z components beside a unit Y, and the vector is
			// then divided by MyMath.pyth of those three components.
			RDir.X = RayDirX * CS;
			RDir.Y = 1;
			RDir.Z = RayDirY * CS;
			RDir /= MyMath.pyth( 1, RDir.X, RDir.Z );

			Up.X = Up.Y = 0;
			Up.Z = 1;
		}

		private void GetRay( int ax, out VD3 pt, out VD3 vc )
		{
			double	cAx = MyMath.CosFromUnits( ax );
			double	sAx = MyMath.SinFromUnits( ax );

			if( Fourier != null )
			{
				for( int i=0; i<FOURIER_LENGTH; i++ )
				{
					// Each row is evaluated as c0 + c1·cos a + c2·sin a + c3·cos 2a + c4·sin 2a,
					// with the double-angle terms built from cAx and sAx.
					ppbuf[i] = Fourier[i*FOURIER_LENGTH] +
							cAx * Fourier[i*FOURIER_LENGTH+1] +
							sAx * Fourier[i*FOURIER_LENGTH+2] +
							(cAx*cAx-sAx*sAx) * Fourier[i*FOURIER_LENGTH+3] +
							2.0*cAx*sAx*Fourier[i*FOURIER_LENGTH+4];
				}

				double	CS = Const.RADIANS_PER_CIRCLE / Const.ARCSEC_PER_CIRCLE;
				// Rows 0 and 1 are small angular deviations in arcseconds; rows 2 to 4 are offsets
				// of the start point.
				double	y = ppbuf[1] * CS;
				double	z = ppbuf[0] * CS;

				double	SZ	= -1;
				double	k = Math.Sqrt( 1 + y*y + z*z );
				// This is (y, z, -1) turned by the mirror angle, and dividing by k keeps it unit
				// length. With y = z = 0, angle 0 gives (0, 0, -1) and a quarter turn gives (-1,
				// 0, 0).
				vc = new VD3( (y*cAx + SZ*sAx)/k, z/k, (SZ*cAx - y*sAx)/k );
				pt = new VD3( ppbuf[3]*cAx - ppbuf[4]*sAx, ppbuf[2], -ppbuf[4]*cAx - ppbuf[3]*sAx );

				return;
			}

			// The sine is negated so the mirror turns the other way, and the X and Y of the result
			// are negated at the end.
			if( MirrorInverted )
				sAx = -sAx;

			VD3		RVec, RAxPt, RAxDir;
			RVec = VD3Math.RotateVector( MirVec, AxDir, cAx, sAx );
			RAxPt = VD3Math.RotatePoint( MirPt, AxDir, AxPt, cAx, sAx );	// вращать можно только AxDir,RVec и MirPt

			vc = VD3Math.ReflectVector( RDir, RVec );
			pt = VD3Math.ReflectPoint( RStart, RVec, RAxPt );

			// MirrorPrec is in arcseconds (π/648000 rad each) and is weighted by cos of the mirror
			// angle, which gives a twist about Z; PS is the cosine of that twist. For example,
			// 3600 at angle 0 gives dang ≈ 0.01745.
			double	dang = MirrorPrec * Math.PI / 648000.0 * cAx;
			double	PS	= Math.Sqrt(1-dang*dang);

			vc = VD3Math.RotateVector( vc, Up, PS, dang );
			pt = VD3Math.RotateVector( pt, Up, PS, dang );

			if( MirrorInverted )
			{
				vc.X = -vc.X;
				vc.Y = -vc.Y;

				pt.X = -pt.X;
				pt.Y = -pt.Y;
			}
		}

		// Дополнительные функции

		public	bool	HasAngleThermoCorr()
		{
			return m_ang_therm!=null;
		}
		/// <summary>
		/// This replaces any earlier thermal correction. While it is null, EnableBeta, BetaAxAy and
		/// ZendenixCorStr return false, 0 and null.
		/// </summary>
		public void SetAngleThermoCorr( double alpha, double beta0, double beta1, double beta2, double beta3, double t0, bool enabled, bool Fourier, double gammax, double gammay )
		{
			m_ang_therm = new AngleThermoCorr( alpha, beta0, beta1, beta2, beta3, t0, enabled, Fourier, gammax, gammay );
		}

#region static
		public void GetRawPoint( int ax, int ay, double D, out VD3 res )
		{
			VD3		st, dir;

			GetRawRay( ax, ay, out st, out dir );
			res.X = st.X + D*dir.X;
			res.Y = st.Y + D*dir.Y;
			res.Z = st.Z + D*dir.Z;
		}

		public void GetRawRay( int ax, int ay, out VD3 pt, out VD3 vc )
		{
			int		oay = ay;

			// Only the low 28 bits, one full circle, are used. ry (the top 16 bits) picks the row,
			// and ci (0..4095) weights toward row ry+1. For example, 0x1800 gives ry 1 and ci
			// 2048, halfway between rows 1 and 2.
			int		ray = ax & 0x0FFFFFFF;		// 'ray' - столько же (приближенные указание)
			int		ry = ray >> 12;				// ray >>12
			int		ci = ray & 0x0FFF;			// ray % (1<<12)
			double	x = (VRay[ry,3]*((1<<12)-ci) + VRay[ry+1,3]*ci)/4096;
			double	y = (VRay[ry,4]*((1<<12)-ci) + VRay[ry+1,4]*ci)/4096;
			double	z = (VRay[ry,5]*((1<<12)-ci) + VRay[ry+1,5]*ci)/4096;

			// This branch uses the unscaled oay measured from the pan zero m_ay+m_zpan. DX tilts
			// Y, and DY tilts X and Z according to the mirror angle.
			if ( FourierPan!=null )
			{
				double CS = Const.RADIANS_PER_CIRCLE / Const.ARCSEC_PER_CIRCLE;
				double	CX = MyMath.CosFromUnits( oay-m_ay-m_zpan );
				double	SX = MyMath.SinFromUnits( oay-m_ay-m_zpan );
				double	DX = (CX*FourierPan[0] + SX*FourierPan[1]
					 + (2*CX*CX-1)*FourierPan[2] + 2*CX*SX*FourierPan[3])*CS;
				double	DY	= (CX*FourierPan[4] + SX*FourierPan[5]
							 + (2*CX*CX-1)*FourierPan[6] + 2*CX*SX*FourierPan[7])*CS;
				double	CY = MyMath.CosFromUnits( ray );
				double	SY = MyMath.SinFromUnits( ray );
				x += DY*CY;
				y += DX;
				z += -DY*SY;
			}

			// The pan reading is divided by PanEncoderCoeff before the rotation, so a coefficient
			// of 1 leaves it unchanged.
			ay = (int)(long)(ay / PanEncoderCoeff);	//For using linear corrections

			if( PanInverted )
				ay = -ay;

			// Rotates about Z by the pan angle: at ay 0 (cc 1, ss 0), a table vector (x, y, z)
			// becomes (y, -x, z). The start point below gets the same rotation.
			double	cc = MyMath.CosFromUnits(ay);
			double	ss = -MyMath.SinFromUnits(ay);
			vc = new VD3( x*ss + y*cc, -x*cc + y*ss, z );
			x = (VRay[ry,0]*((1<<12)-ci) + VRay[ry+1,0]*ci)/(1<<12);
			y = (VRay[ry,1]*((1<<12)-ci) + VRay[ry+1,1]*ci)/(1<<12);
			z = (VRay[ry,2]*((1<<12)-ci) + VRay[ry+1,2]*ci)/(1<<12);
			pt = new VD3( x*ss + y*cc, -x*cc + y*ss, z );
		}

		public	void	ToProj( ref VD3 pt, out VD3 proj )
		{
			proj = pt.ToSpherical();
		}

		public	void	FromProj( ref VD3 proj, out VD3 pt )
		{
			pt = proj.FromSpherical();
		}

		public	IRayDeflector Primary()
		{
			return this;
		}

		public	bool	GoodPoint( ref VD3 pt )
		{
			// A point is rejected only when both X and Z are exactly zero.
			return pt.X!=0 || pt.Z!=0;
		}

		/// <summary>
		/// The table corrections come first (the pan one only once a pan zero is set), then the
		/// m_ax and m_ay offsets. Only the fast angle passes through ExpandAngleSign.
		/// </summary>
		public	void	ToAngRI( int ax, int ay, out int aF, out int aS )
		{
			if( MirrCorr != null )
				ax += MirrorCorrection( ax );
			if( m_haveUPZ )
				ay += PanCorrection( ay - m_zpan );

			aF = Const.ExpandAngleSign( ax + m_ax );
			aS = ay + m_ay;
		}
		public	bool	RadOnY { get {return false;} }

		public	double	GetRad( int da, double zdis )
		{
			return Math.Abs( MyMath.SinFromUnits(da) );
		}
		public	void	SetRMax( double[] BB, double rmax )
		{
		}

		public	VD3		GetPointByFS( int aFast, int aSlow, double d )
		{
			VD3 ret;
			GetRawPoint( aFast, aSlow, d, out ret );
			return ret;
		}

		public int PanCorrection(int pa)
		{
			if (PanCorr == null || LPanCorr==0)
				return 0;

			// The angle becomes a position in table segments, and the result interpolates between
			// nodes i and i+1, truncated toward zero. For example, LPanCorr 20 with 0.33 of a
			// circle gives x 6.6, so the result is 0.6·PanCorr[7] + 0.4·PanCorr[6].
			double x = SphericalAngle.UnitsToDouble01( pa )*LPanCorr;
			int i = (int)x;
			x -= i;
			return (int)(x * PanCorr[i+1] + (1-x) * PanCorr[i]);
		}

		public int MirrorCorrection(int pa)
		{
			if (MirrCorr == null || LMirrCorr==0)
				return 0;

			double x = SphericalAngle.UnitsToDouble01( pa ) * LMirrCorr;
			int i = (int)x;
			x -= i;
			return (int)(x * MirrCorr[i + 1] + (1 - x) * MirrCorr[i]);
		}

		/// <summary>
		/// Solves both mirror branches, wraps each slow angle near _medPan over a full circle, and
		/// keeps the branch nearer to _medPan; on a tie the second branch is kept. The result is
		/// (slow angle, fast angle, distance), or a zero vector when neither branch solves.
		/// </summary>
		public	VD3	BackCalc1( VD3 _pt, int _medPan )
		{
			double	_pass, _mirr, _rad;
			MyMath.ToSphere( _pt.X, _pt.Y, _pt.Z, out _rad, out _mirr, out _pass );
			double	ppass, pmirr, pz, npass, nmirr, nz;
			bool	bp, bn;
			bp = BackCalc( true, _mirr, _pass, _rad, out ppass, out pmirr, out pz );
			bn = BackCalc( false, _mirr, _pass, _rad, out npass, out nmirr, out nz );

			if( bp )
				ppass = MyMath.RFraction( ppass, _medPan, 0x10000000 );
			if( bn )
				npass = MyMath.RFraction( npass, _medPan, 0x10000000 );

			if( bp && bn )
			{
				if( MyMath.IAbs(MyMath.IRound(ppass)-_medPan) <
					MyMath.IAbs(MyMath.IRound(npass)-_medPan) )
					bn = false;
				else
					bp = false;
			}
			
			if( bp )
				return new VD3( ppass, pmirr, pz );
			if( bn )
				return new VD3( npass, nmirr, nz );
			return new VD3();
		}

		/// <summary>
		/// Finds the fast angle am, slow angle ap and range _d whose raw point lies at spherical
		/// angles (u, v) and distance z; pass selects one of the two mirror solutions. It fails for
		/// z below 10000 or when no start guess exists.
		/// </summary>
		public bool BackCalc( bool pass, double u, double v, double z,
								out double ap, out double am, out double _d )
		{
			ap = am = _d = 0;
			VD3		real;
			double	SHIFT=0x08000000;

					// Проверка на возможность сделать я отражения
			if( z<10000 )
				return false;

			// Мгновенное решение по экватору
			int		mirr_eq;
			double	u_p, v_p, _d_p, d, cur_d;
			// The distance of the target from the pole is compared with that of the ray at mirror
			// angle SHIFT (half a circle) or at 0. If the target is nearer, the method fails;
			// otherwise sqrt(d²-u_p²) radians becomes a mirror offset at 0x08000000/π units per
			// radian.
			if( v>0 )
			{
				d = Math.PI/2 - v;
				GetRawPoint( (int)SHIFT, 0, z, out real );
				cur_d = MyMath.pyth( real.X, real.Y );
				u_p = Math.PI/2 - Math.Atan2( real.Z, cur_d );

				if( d<u_p )
					return false;
				u_p = Math.Sqrt( d*d-u_p*u_p );
				if( pass )
					mirr_eq = MyMath.IRound( SHIFT-u_p*(0x08000000/Math.PI) );
				else
					mirr_eq = MyMath.IRound( -SHIFT+u_p*(0x08000000/Math.PI) );
			}
			else
			{
				_d_p = v + Math.PI/2;
				GetRawPoint( 0, 0, z, out real );
				cur_d = MyMath.pyth( real.X, real.Y );
				v_p = Math.PI/2 + Math.Atan2( real.Z, cur_d );

				if( _d_p<v_p )
					return false;
				v_p = Math.Sqrt( _d_p*_d_p-v_p*v_p );
				if( pass )
					mirr_eq = MyMath.IRound( v_p*(0x08000000/Math.PI) );
				else
					mirr_eq = MyMath.IRound( -(v_p*(0x08000000/Math.PI)) );
			}

			// Итерации
			double	d0 = z;
			// The second branch starts the slow angle half a circle away, and PanInverted flips
			// its sign.
			int		pas = MyMath.IRound( u * (0x08000000/Math.PI) );
			if ( !pass )
				pas += MyMath.IRound( SHIFT );
			if( PanInverted )
				pas = -pas;

			double		dpas;
			double		dpan;
			int			i=0;
			int			ipas=0, ipan=0;
			double		cpan, tpan, xz;
			
			while(true)
			{
				GetRawPoint( mirr_eq, pas, d0, out real );
				cpan = MyMath.pyth(real.X,real.Y);
				xz = MyMath.pyth( cpan, real.Z );
				// Each pass shifts d0 by the range error and turns the elevation and azimuth
				// errors into unit steps that are subtracted from the angles. The azimuth error is
				// wrapped over 2π, and the sign of the elevation step depends on the branch.
				d0 += (z-xz);
				tpan = Math.Atan2( real.Z, cpan );
				dpan = tpan - v;
				dpas = MyMath.RFraction( Math.Atan2( real.X, real.Y ) - u, 2*Math.PI );

				ipan = (int)(( pass ? dpan : -dpan ) * (0x08000000/Math.PI));
				ipas = (int)((PanInverted ? -dpas : dpas) * (0x08000000/Math.PI));

				mirr_eq -= ipan;
				pas -= ipas;

				// The loop stops once both steps are under 3000 units (about 14.5 arcseconds) or
				// after the check at i = 20, so it makes at most 21 evaluations.
				int	cd = 3000;
				if( (ipan < cd && ipan > -cd && ipas < cd && ipas > -cd) || (i>=20) )
					break;
				i++;
			}

			_d = d0;
			ap = pas;
			am = mirr_eq;

			// One last evaluation adjusts the distance so that the point's length matches z.
			ap = MyMath.IRound(ap);
			GetRawPoint( mirr_eq, pas, _d, out real );
			_d += z - real.Length();

			return true;
		}

		/// <summary>
		/// Unlike ToAngRI, m_ay is not added when no pan zero is set.
		/// </summary>
		public int CorrectAY( int ay )
		{
			if( !m_haveUPZ )
				return ay;
			return ay + PanCorrection(ay-m_zpan) + m_ay;
		}
		/// <summary>
		/// Returns a copy switched to the Fourier model, zeroing the geometric parameters if it had
		/// no coefficients. It then shifts coefficients so that Fourier[11]+Fourier[17] and
		/// Fourier[12]-Fourier[16]+Fourier[22] become zero. For example, 4 and 2 give q 3, leaving
		/// 1 and -1.
		/// </summary>
		public	SphericalRayDeflector Improve()
		{
			SphericalRayDeflector	inst = Copy();
			if( inst.Fourier == null )
			{
				inst.Fourier = new double[25];
				inst.MirrorAngle = inst.MirrorAxisAngle = 0;
				inst.RayDirX = inst.RayDirY = 0;
				inst.MirrorPos = inst.MirrorPrec = 0;
				inst.RayShiftX = inst.RayShiftY = 0;
				inst.MirrorAxisShift = 0;
			}
			double	q;
			q = (inst.Fourier[2*FOURIER_LENGTH+1]+inst.Fourier[3*FOURIER_LENGTH+2])/2;
			inst.Fourier[2*FOURIER_LENGTH+1] -= q;
			inst.Fourier[3*FOURIER_LENGTH+2] -= q;
			q = (inst.Fourier[2*FOURIER_LENGTH+2]-inst.Fourier[3*FOURIER_LENGTH+1]+inst.Fourier[4*FOURIER_LENGTH+2])/3;
			inst.Fourier[2*FOURIER_LENGTH+2] -= q;
			inst.Fourier[4*FOURIER_LENGTH+2] -= q;
			inst.Fourier[3*FOURIER_LENGTH+1] += q;
			inst.InitAngles();
			return inst;
		}

		/// <summary>
		/// Returns a copy with corr added: the Fourier increments if corr has them, otherwise the
		/// geometric ones, plus the DPan harmonics on the pan table. The copy's ray table is then
		/// rebuilt.
		/// </summary>
		public	SphericalRayDeflector Correct( SphericalRICorr corr )
		{
			SphericalRayDeflector	inst = Copy();
			inst.AX += MyMath.IRound(corr.AX);
			inst.PanEncoderCoeff += corr.PanCorr;

			if( corr.Fourier != null )
			{
				if( inst.Fourier == null )
				{
					inst.Fourier = new double[25];
				}
				for( int i=0; i<25 && i<corr.Fourier.Length; i++ )
					inst.Fourier[i] += corr.Fourier[i];

				if( corr.FourierPan != null )
				{
					if( inst.FourierPan == null)
					{
						inst.FourierPan = new double[8];
					}
					// corr's pan harmonics are referred to the pan zero, so they are rotated by
					// m_ay+m_zpan (first harmonics) or by twice that (second harmonics), both for
					// the DX group 0..3 and for the DY group 4..7.
					double	CX = MyMath.CosFromUnits(m_ay+m_zpan);
					double	SX = MyMath.SinFromUnits(m_ay+m_zpan);
					double	CX2 = MyMath.CosFromUnits(2*(m_ay+m_zpan));
					double	SX2 = MyMath.SinFromUnits(2*(m_ay+m_zpan));
					for(int i=0; i<8; i+=4)
					{
						inst.FourierPan[i+0] += corr.FourierPan[i+0]*CX + corr.FourierPan[i+1]*SX;
						inst.FourierPan[i+1] += corr.FourierPan[i+1]*CX - corr.FourierPan[i+0]*SX;
						inst.FourierPan[i+2] += corr.FourierPan[i+2]*CX2+ corr.FourierPan[i+3]*SX2;
						inst.FourierPan[i+3] += corr.FourierPan[i+3]*CX2- corr.FourierPan[i+2]*SX2;
					}
				}
			}
			else
			{
				inst.MirrorAngle += corr.MA;
				inst.MirrorAxisAngle += corr.MAA;
				inst.RayDirX += corr.RDX;
				inst.RayDirY += corr.RDY;

				inst.MirrorPos += corr.MirrorPos;
				inst.MirrorPrec += corr.MirrorPrec;
				inst.RayShiftX += corr.RSX;
				inst.RayShiftY += corr.RSY;
				inst.MirrorAxisShift += corr.MAS;
			}

			if( corr.DPan != null )
			{
				bool	have = false;
				foreach( double x in corr.DPan )
					if( x != 0 )
						have = true;

				if( have )
				{
					// When no table exists, one with 20 segments and 21 zero entries is created.
					if( inst.LPanCorr == 0 )
					{
						inst.LPanCorr = 20;
						inst.PanCorr = new int[inst.LPanCorr+1];
						for( int i=0; i<=inst.LPanCorr; i++ )
							inst.PanCorr[i] = 0;
					}

					LogWin.Default.LogMaint.WriteLine("Correct DPan: res.m_ay={0}, res.m_zpan={1}", inst.m_ay, inst.m_zpan );
					for( int i=0; i<=inst.LPanCorr; i++ )
					{
						double	x = 0;
						// Node LPanCorr falls a full turn after node 0, so the closing entry gets
						// the same increment as the first. Each DPan pair is the cos and sin
						// coefficient, in arcseconds, of harmonic j+1.
						double	ph = (i / (double)inst.LPanCorr + (inst.m_ay+inst.m_zpan) / (2.0*0x08000000)) * 2*Math.PI;
						for( int j=0; j<corr.DPan.Length/2; j++ )
							x += (corr.DPan[2*j]*Math.Cos( ph*(j+1) ) + 
								corr.DPan[2*j+1]*Math.Sin( ph*(j+1) ))
							* Const.UNITS_PER_ARCSEC;
						inst.PanCorr[i] += MyMath.Round(x);
					}
				}
			}

			inst.InitAngles();
			return inst;
		}

		/// <summary>
		/// Allocates and rebuilds the ray table; it must run after the setters, since the
		/// constructors leave VRay null.
		/// </summary>
		public void Close()
		{
			VRay = new double[0x10000+1, 6];
			InitAngles();
		}
#endregion

#region ISphericalRayDeflectorSetter Members

		public void SetAX(double val)
		{
			// Arcseconds are converted to angle units and rounded, then passed through
			// ExpandAngleSign.
			m_ax = Const.ExpandAngleSign( MyMath.IRound(val*Const.UNITS_PER_ARCSEC) );
		}

		public void SetEncoderCoeff(double val)
		{
			PanEncoderCoeff = val;
		}

		public void SetMarkerAngles( int[] val )
		{
			MarkerAngles = (int[])val.Clone();
		}

		public void SetFourier(double[] four)
		{
			if( four == null )
			{
				Fourier = null;
				return;
			}
			Fourier = (double[])four.Clone();
		}

		public void SetFourierPan(double[] four)
		{
			if( four == null )
			{
				FourierPan = null;
				return;
			}
			FourierPan = (double[])four.Clone();
		}

		public	void	SetMirror(double maa, double mas, double ma, double mp, double rdx, double rdy, double rsx, double rsy, double mpr)
		{
			MirrorAngle = ma;
			MirrorAxisAngle = maa;
			MirrorAxisShift = mas;
			MirrorPos = mp;
			RayDirX = rdx;
			RayDirY = rdy;
			RayShiftX = rsx;
			RayShiftY = rsy;
			MirrorPrec = mpr;
		}

		public void SetPanInverted(bool val, bool mval)
		{
			PanInverted = val;
			MirrorInverted = mval;
		}
		public	void	SetMirrCorrTable( int lv, int[] v )
		{
			// Takes the first lv arcsecond values of v and closes the table with a copy of entry
			// 0, so the last segment interpolates back to the start.
			MirrCorr = new int[lv+1];
			for( int i=0; i<lv; i++ )
				MirrCorr[i] = MyMath.IRound( v[i]*Const.UNITS_PER_ARCSEC );
			MirrCorr[lv] = MirrCorr[0];
			LMirrCorr = lv;
		}
		public	void	SetPanCorrTable( int lv, int[] v )
		{
			PanCorr = new int[lv+1];
			for( int i=0; i<lv; i++ )
				PanCorr[i] = MyMath.IRound( v[i]*Const.UNITS_PER_ARCSEC );
			PanCorr[lv] = PanCorr[0];
			LPanCorr = lv;
		}

		public void SetNPulses(int _npPan, int _npMirr)
		{
			NPanPulses = _npPan;
			NMirrorPulses = _npMirr;
		}

		#endregion

		#region ISphericalRayDeflectorGetter Members

		/// <summary>
		/// Get AX in seconds
		/// </summary>
		public double GetAX()
		{
			return m_ax/Const.UNITS_PER_ARCSEC;
		}

		public bool HavePanZero()
		{
			return false;
		}

		/// <summary>
		/// Get AY in seconds
		/// </summary>
		public double GetAY()
		{
			return 0;
		}

		/// <summary>
		/// Get Mirror Corrections table in newsec
		/// </summary>
		/// <returns></returns>
		public int[] GetMirrCorrTable()
		{
			if (LMirrCorr == 0 || MirrCorr==null)
				return null;
			// The closing entry is dropped and values go back to arcseconds, so a set followed by
			// a get returns the input up to rounding.
			int[] res = new int[LMirrCorr];
			for (int i = 0; i < LMirrCorr; i++)
				res[i] = MyMath.IRound(MirrCorr[i] / Const.UNITS_PER_ARCSEC);
			return res;
		}
		/// <summary>
		/// Get panoramic Corrections table in newsec
		/// </summary>
		/// <returns></returns>
		public int[] GetPanCorrTable()
		{
			if (LPanCorr == 0 || PanCorr==null)
				return null;
			int[] res = new int[LPanCorr];
			for (int i = 0; i < LPanCorr; i++)
				res[i] = MyMath.IRound(PanCorr[i] / Const.UNITS_PER_ARCSEC);
			return res;
		}
		/// <summary>
		/// Get marker angles table
		/// </summary>
		/// <returns></returns>
		public int[] GetMarkerAngles()
		{
			return MarkerAngles;
		}
		public bool IsPanInverted()
		{
			return PanInverted;
		}
		public bool IsMirrorInverted()
		{
			return MirrorInverted;
		}
		#endregion

		#region IRayDeflector Members

		public double VAspect()
		{
			return 1;
		}

		public double HAspect()
		{
			return 1;
		}

		/// <summary>
		/// Обеспечивает нормальное преобразование из угловых координат в прямоугольные
		/// </summary>
		public void GetRay(int x, int y, out VD3 pt, out VD3 vc)
		{
			// Here the tables are indexed by y - m_zpan - m_ay and x - m_ax, and no offsets are
			// added afterwards.
			if( m_haveUPZ )
				y += PanCorrection(y-m_zpan - m_ay);
			if( MirrCorr!=null )
				x += MirrorCorrection(x-m_ax);
			GetRawRay( x, y, out pt, out vc );
		}
		public GeomRepr GetGeomParameters()
		{
			return new GeomRepr(Fourier, PanCorr, LPanCorr, m_ax);
		}
		#endregion
	}

	/// <summary>
	/// Класс содержит 22 числа, характеризующие ГТЗ в СК ИСЗ
	/// </summary>
	public class GeomRepr
	{
		public const int LArr = 22;
		public const int NLinear = 6;
		public double[]			Arr;

		public GeomRepr()
		{
			Arr = new double[LArr];
		}
		public GeomRepr(double[] _FP, int[] _PanCorr, int _lPanCorr, int _ax)
		{
			// Arcseconds per angle unit with 0x10000000 units to a circle, about 0.00483.
			const double	UNITS_TO_SEC	= 360.0 * 3600.0 / 0x10000000;

			Arr = new double[LArr];
			if (_FP != null)
			{
				// Coefficient 5r+h is row r, harmonic h; for example, index 16 is row 3's cos
				// term. Arr[5] stays 0 until SetMarkerPos is called.
				Arr[0] = _FP[16] - _FP[22];
				Arr[1] = -_FP[17];
				Arr[2] = -_FP[22];
				Arr[3] = -_FP[10];
				Arr[4] = _FP[20];
				Arr[5] = 0;
				Arr[6] = _FP[5] + _ax * UNITS_TO_SEC;
				Arr[7] = _FP[6];
				Arr[8] = -_FP[7];
				Arr[9] = _FP[7] + _FP[1];
				Arr[10] = _FP[0];

				Arr[17] = _FP[8];
				Arr[18] = _FP[9];
				Arr[19] = _FP[3];
				Arr[20] = _FP[4];
				Arr[21] = Arr[8] - Arr[9];
			}
			if (_PanCorr != null)
			{
				// Discrete Fourier analysis of the first LPanCorr nodes: harmonics 1 to 3 fill
				// Arr[11..16] as cos/sin pairs, scaled by 2/L and converted from units to
				// arcseconds.
				double	dv = 2 * Math.PI / _lPanCorr;
				double	k = UNITS_TO_SEC*2/_lPanCorr;
				for (int j=0; j<_lPanCorr; j++)
					for (int i=1; i<=3; i++)
					{
						Arr[9+2*i] += _PanCorr[j] * Math.Cos(j*i*dv)*k;
						Arr[10+2*i] += _PanCorr[j] * Math.Sin(j*i*dv)*k;
					}
			}
		}

		public void AddZPh(double _zph)
		{
			Arr[4] += _zph;
		}

		public void SetMarkerPos(double _mpos)
		{
			// MarkerPos is derived from the current BirdBath, so AddZPh has to come first when
			// both are used.
			Arr[5] = Arr[4] + _mpos;
		}

		/// <summary>
		/// Each entry is this instance's value minus _arg's value, which needs LArr entries in
		/// both.
		/// </summary>
		public GeomRepr Diff(GeomRepr _arg)
		{
			GeomRepr	ret = new GeomRepr();
			for (int i=0; i<LArr; i++)
				ret.Arr[i] = Arr[i] - _arg.Arr[i];
			return ret;
		}

		public string GetText(string sep)
		{
			string	res = "";
			string	cs = "";
			foreach (double e in Arr)
			{
				// Each figure has two decimals, in Arr order, which matches Names.
				res += cs + InvDouble.toString(e,"F2");
				cs = sep;
			}
			return res;
		}

		/// <summary>
		/// Column titles in Arr order, for use with GetText output.
		/// </summary>
		public static string[]	Names = new string[]
		{
		"BeamOffsetN", "BeamOffsetZ", "TransitOffset", "MirrorOffset", "BirdBath", "MarkerPos",
		"VerticalIndexOffset", "BeamTiltN", "BeamTiltZ", "TransitTilt", "2*MirrorTilt",
		"HEncX1", "HEncY1", "HEncX2", "HEncY2", "HEncX3", "HEncY3", "VEncX2", "VEncY2",
		"dH(cos(2*V))", "dH(sin(2*V))", "BeamVsPanZ"
		};

		public static string GetNames(string sep)
		{
			string	res = "";
			string	cs = "";
			foreach (string s in Names)
			{
				res += cs + s;
				cs = sep;
			}
			return res;
		}

		public double BeamOffsetN { get { return Arr[0]; } }			//0
		public double BeamOffsetZ { get { return Arr[1]; } }			//1
		public double TransitOffset { get { return Arr[2]; } }			//2
		public double MirrorOffset { get { return Arr[3]; } }			//3
		public double BirdBath { get { return Arr[4]; } }				//4
		public double MarkerPos { get { return Arr[5]; } }				//5
		public double VerticalIndexOffset { get { return Arr[6]; } }	//6
		public double BeamTiltN { get { return Arr[7]; } }				//7
		public double BeamTiltZ { get { return Arr[8]; } }				//8
		public double TransitTilt { get { return Arr[9]; } }			//9
		public double MirrorTilt { get { return Arr[10]; } }			//10
		public double HEncX1 { get { return Arr[11]; } }				//11
		public double HEncY1 { get { return Arr[12]; } }				//12
		public double HEncX2 { get { return Arr[13]; } }				//13
		public double HEncY2 { get { return Arr[14]; } }				//14
		public double HEncX3 { get { return Arr[15]; } }				//15
		public double HEncY3 { get { return Arr[16]; } }				//16
		public double VEncX2 { get { return Arr[17]; } }				//17
		public double VEncY2 { get { return Arr[18]; } }				//18
		public double Contr1 { get { return Arr[19]; } }				//19
		public double Contr2 { get { return Arr[20]; } }				//20
	}

	/// <summary>
	/// Increments read by SphericalRayDeflector.Correct. DPan starts as three zero cos/sin harmonic
	/// pairs, which Correct skips.
	/// </summary>
	public class	SphericalRICorr
	{
		public double	AX;
		public double	R;
		public double	MA, MAA, RDX, RDY;
		public double	PanCorr;
		public double	MirrorPos, MirrorPrec, RSX, RSY, MAS;
		public double	[]Fourier;
		public double	[]FourierPan;
		public DistDistCorrStruct	DDCorr;

		public	double	[]DPan;

		public SphericalRICorr()
		{
			DPan = new double[6];
		}
	}

}

/*
 * Models a scanner whose fast axis turns a mirror and whose slow axis pans the deflected ray,
 * turning encoder angles (a full turn is 2^28 units) into a ray origin, a direction and points
 * along the ray. InitAngles samples one mirror turn into the VRay table, using the Fourier model
 * when present and otherwise the mirror geometry from SetGeometry. GetRawRay interpolates that
 * table and rotates the result by the pan angle. Only Copy and Close allocate VRay, so one of them
 * must run before any ray query. Correct and Improve return rebuilt copies, and BackCalc iterates
 * GetRawPoint to invert the mapping.
 */
using System;
using melvania.CorrLib;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.CorrLib
{
	public class SphericalRayDeflector : melvania.lib.Interfaces.IRayDeflector, melvania.lib.Interfaces.IProjPoint, melvania.lib.Interfaces.ISphericalRayDeflectorSetter, melvania.lib.Interfaces.IRayDeflectorSetter
	{

		public double MirrorAxisAngle, MirrorAxisShift, MirrorAngle, MirrorPos, RayDirX, RayDirY, RayShiftX, RayShiftY, MirrorPrec, PanEncoderCoeff;
		public int NPanPulses = 2368000, NMirrorPulses = 180000;
		public bool PanInverted, MirrorInverted;
		public int[] MarkerAngles, MirrCorr, PanCorr;
		public int LMirrCorr, LPanCorr;
		public double[] Fourier, FourierPan;
		/// <summary>
		/// Holds 65537 rows of origin xyz and direction xyz, one per 4096-unit mirror step. The
		/// last row repeats row 0 so that interpolation in the final step can read row x+1.
		/// </summary>
		private double[,] VRay;
		private VD3 RStart, RDir, AxPt, AxDir, MirPt, MirVec, Up;
		private bool m_haveUPZ;
		/// <summary>
		/// Scratch space for the five parameters GetRay evaluates from Fourier, overwritten on
		/// every call.
		/// </summary>
		private double[] ppbuf = new double[FOURIER_LENGTH];
		/// <summary>
		/// Fourier is read as five groups of five coefficients, which is why 25-element arrays are
		/// created below.
		/// </summary>
		private const int FOURIER_LENGTH = 5;
		private const double m_DAngErr = 0x100000;
		/// <summary>
		/// Units per arcsecond: 2^28 units over 1296000 arcseconds, about 207.13.
		/// </summary>
		private const double SecToUnits = 0x10000000 / 1296000.0;
		public SphericalRayDeflector()
		{
		}
		public SphericalRayDeflector(ISphericalCorrData prv)
			: this()
		{
			// The provider fills the parameters through the setter interface; VRay is still
			// unallocated afterwards.
			prv.PushInformation(this);
		}
		private int m_ax, m_ay, m_zpan;
		public int AX
		{ get { return m_ax; } set { m_ax = value; } }
		/// <summary>
		/// UPZ and ZPan exclude each other: setting one zeroes the other, and setting either one
		/// turns on the pan correction table.
		/// </summary>
		public int UPZ
		{
			get
			{
				return m_ay;
			}
			set
			{
				m_ay = value;
				m_haveUPZ = true;
				m_zpan = 0;
			}
		}
		public int ZPan
		{
			get { return m_zpan; }
			set 
			{ 
				m_zpan = value; 
				m_haveUPZ = true;
				m_ay = 0;
			}
		}
		public bool HaveUPZ { get { return m_haveUPZ; } set { m_haveUPZ = value; } }
		/// <summary>
		/// Clones every array and builds a fresh VRay from the copied parameters. NPanPulses and
		/// NMirrorPulses keep their defaults in the copy.
		/// </summary>
		public SphericalRayDeflector Copy()
		{
			SphericalRayDeflector res = new SphericalRayDeflector();
			res.m_ax = m_ax;
			res.m_ay = m_ay;
			res.m_zpan = m_zpan;
			if (MarkerAngles != null)
				res.MarkerAngles = (int[])MarkerAngles.Clone();
			res.MirrorAngle = MirrorAngle;
			res.MirrorAxisAngle = MirrorAxisAngle;
			res.MirrorAxisShift = MirrorAxisShift;
			res.MirrorPos = MirrorPos;
			res.PanEncoderCoeff = PanEncoderCoeff;
			res.PanInverted = PanInverted;
			res.MirrorInverted = MirrorInverted;
			res.RayDirX = RayDirX;
			res.RayDirY = RayDirY;
			res.RayShiftX = RayShiftX;
			res.RayShiftY = RayShiftY;
			res.MirrorPrec = MirrorPrec;
			res.Fourier = Fourier == null ? null : (double[])Fourier.Clone();
			res.FourierPan = FourierPan == null ? null : (double[])FourierPan.Clone();
			res.MirrCorr = MirrCorr == null ? null : (int[])MirrCorr.Clone();
			res.PanCorr = PanCorr == null ? null : (int[])PanCorr.Clone();
			res.LMirrCorr = LMirrCorr;
			res.LPanCorr = LPanCorr;
			res.m_haveUPZ = m_haveUPZ;
			res.VRay = new double[65536 + 1, 6];
			res.InitAngles();
			return res;
		}
		public void InitAngles()
		{
			SetGeometry();
			// i << 12 covers the full 2^28-unit turn in 65536 steps of 4096 units.
			for (int i = 0; i < 65536; i++)
			{
				VD3 Pos, Dir;
				GetRay(i << 12, out Pos, out Dir);
				VRay[i, 0] = Pos.X;
				VRay[i, 1] = Pos.Y;
				VRay[i, 2] = Pos.Z;
				VRay[i, 3] = Dir.X;
				VRay[i, 4] = Dir.Y;
				VRay[i, 5] = Dir.Z;
			}
			for (int k = 0; k < 6; k++)
				VRay[65536, k] = VRay[0, k];
		}
		private void SetGeometry()
		{
			// The parameters are in arcseconds, and SndToRad converts them to radians. The mirror
			// normal starts 45 degrees off, offset by the mirror and mirror-axis angles.
			double SndToRad = Math.PI / 180 / 3600;
			AxPt.Y = AxPt.Z = 0;
			AxPt.X = MirrorAxisShift;
			AxDir.X = 0;
			AxDir.Y = Math.Cos(MirrorAxisAngle * SndToRad);
			AxDir.Z = Math.Sin(MirrorAxisAngle * SndToRad);

			double MAngle = (MirrorAxisAngle + MirrorAngle) * SndToRad - Math.PI / 4;
			MirPt.X = 0;
			MirPt.Y = MirrorPos;
			MirPt.Z = MirrorPos * Math.Tan(MirrorAxisAngle * SndToRad);
			MirVec.X = 0; MirVec.Y = Math.Sin(MAngle); MirVec.Z = -Math.Cos(MAngle);

			RStart.X = RayShiftX; RStart.Y = 0; RStart.Z = RayShiftY;
			// The small direction angles become X and Z components against Y = 1, and the vector
			// is then scaled to unit length.
			RDir.X = RayDirX * SndToRad; RDir.Y = 1; RDir.Z = RayDirY * SndToRad;
			RDir /= MyMath.pyth(1.0, RDir.X, RDir.Z);
			Up.X = Up.Y = 0; Up.Z = 1;
		}
		private void GetRay(int ax, out VD3 pt, out VD3 vc)
		{
			double Cs = MyMath.CosFromUnits(ax);
			double Sn = MyMath.SinFromUnits(ax);
			if (Fourier != null)
			{
				// Each parameter is c0 + c1·cos a + c2·sin a + c3·cos 2a + c4·sin 2a, using
				// cos²−sin² = cos 2a and 2·cos·sin = sin 2a, with coefficients Fourier[5i..5i+4].
				for (int i = 0; i < FOURIER_LENGTH; i++)
					ppbuf[i] = Fourier[FOURIER_LENGTH * i + 0] +
						Cs * Fourier[FOURIER_LENGTH * i + 1] +
						Sn * Fourier[FOURIER_LENGTH * i + 2] +
						(Cs * Cs - Sn * Sn) * Fourier[FOURIER_LENGTH * i + 3] +
						2 * Cs * Sn * Fourier[FOURIER_LENGTH * i + 4];
				double SndToRad = Math.PI / 180 / 3600;
				// Parameters 0 and 1 are small angles in arcseconds. With both zero, the direction
				// is (−sin a, 0, −cos a), so a = 0 points along −Z; D scales the direction to unit
				// length.
				double Obl = ppbuf[1] * SndToRad, Asim = -1, Gam = ppbuf[0] * SndToRad;
				double D = Math.Sqrt(1 + Obl * Obl + Gam * Gam);
				vc = new VD3(
					(Obl * Cs + Asim * Sn) / D,
					Gam / D,
					(Asim * Cs - Obl * Sn) / D);
				// Parameter 2 is a fixed Y offset, and parameters 3 and 4 form an origin offset
				// that turns with the mirror in the XZ plane.
				pt = new VD3(
					ppbuf[3] * Cs - ppbuf[4] * Sn,
					ppbuf[2],
					-ppbuf[4] * Cs - ppbuf[3] * Sn);
				return;
			}
			// In geometry mode, this sign flip turns the mirror the other way, and the X/Y flip at
			// the end mirrors the result.
			if (MirrorInverted)
				Sn = -Sn;
			VD3 mv = VD3Math.RotateVector(MirVec, AxDir, Cs, Sn);
			VD3 mpt = VD3Math.RotatePoint(MirPt, AxDir, AxPt, Cs, Sn);
			vc = VD3Math.ReflectVector(RDir, mv);
			pt = VD3Math.ReflectPoint(RStart, mv, mpt);
			// MirrorPrec, converted from arcseconds by π/648000, turns the result about Z by an
			// angle that follows cos a. uc serves as the sine and lc as the matching cosine.
			double uc = MirrorPrec * Math.PI / 648000 * Cs;
			double lc = Math.Sqrt(1 - uc * uc);
			vc = VD3Math.RotateVector(vc, Up, lc, uc);
			pt = VD3Math.RotateVector(pt, Up, lc, uc);
			if (MirrorInverted)
			{
				vc.X = -vc.X;
				vc.Y = -vc.Y;
				pt.X = -pt.X;
				pt.Y = -pt.Y;
			}
		}

		public void GetRawPoint(int ax, int ay, double D, out VD3 res)
		{
			VD3 rpt, rvc;
			GetRawRay(ax, ay, out rpt, out rvc);
			res.X = rpt.X + D * rvc.X;
			res.Y = rpt.Y + D * rvc.Y;
			res.Z = rpt.Z + D * rvc.Z;
		}
		public void GetRawRay(int ax, int ay, out VD3 pt, out VD3 vc)
		{
			int PAY = ay;
			// Masking to 28 bits wraps any ax into one turn. The top 16 bits pick the table row,
			// and the low 12 bits weight the blend toward the next row; for example, 0x1800 gives
			// row 1 with dist 2048, an even mix of rows 1 and 2.
			int AX = ax & 0xfffffff;
			int x = AX >> 12;
			int dist = AX & 0xfff;
			double x0 = (VRay[x, 3] * (4096 - dist) + VRay[x + 1, 3] * dist) / 0x1000;
			double y0 = (VRay[x, 4] * (4096 - dist) + VRay[x + 1, 4] * dist) / 0x1000;
			double z0 = (VRay[x, 5] * (4096 - dist) + VRay[x + 1, 5] * dist) / 0x1000;
			if (FourierPan != null)
			{
				// hAngle is one arcsecond in radians. The pan-dependent corrections use the raw
				// pan reading minus both zero offsets. da shifts the Y component and dh tilts the
				// direction within XZ following the mirror angle; only the direction gets them,
				// not the origin.
				double hAngle = 4.84813681109536E-06;
				double csa = MyMath.CosFromUnits(PAY - m_ay - m_zpan);
				double sna = MyMath.SinFromUnits(PAY - m_ay - m_zpan);
				double da = (
					csa * FourierPan[0] +
					sna * FourierPan[1] +
					(2 * csa * csa - 1) * FourierPan[2] +
					2 * csa * sna * FourierPan[3]) * hAngle;
				double dh = (
					csa * FourierPan[4] +
					sna * FourierPan[5] +
					(2 * csa * csa - 1) * FourierPan[6] +
					2 * csa * sna * FourierPan[7]) * hAngle;
				double csx = MyMath.CosFromUnits(AX);
				double snx = MyMath.SinFromUnits(AX);
				x0 += dh * csx;
				y0 += da;
				z0 += -dh * snx;
			}
			// Scales the encoder reading into angle units; the long cast truncates toward zero.
			PAY = (int)(long)(PAY / PanEncoderCoeff);
			if (PanInverted)
				PAY = -PAY;
			double cs = MyMath.CosFromUnits(PAY);
			double sn = MyMath.SinFromUnits(PAY);
			// Rotates by the pan angle about Z; at pan 0 this maps (x, y, z) to (y, −x, z).
			vc = new VD3(
				-x0 * sn + y0 * cs,
				-x0 * cs - y0 * sn,
				z0);
			x0 = (VRay[x, 0] * (4096 - dist) + VRay[x + 1, 0] * dist) / 0x1000;
			y0 = (VRay[x, 1] * (4096 - dist) + VRay[x + 1, 1] * dist) / 0x1000;
			z0 = (VRay[x, 2] * (4096 - dist) + VRay[x + 1, 2] * dist) / 0x1000;
			pt = new VD3(
				-x0 * sn + y0 * cs,
				-x0 * cs - y0 * sn,
				z0);
		}
		#region ISphericalRayDeflectorSetter Members

		public void SetAX(double val)
		{
			m_ax = Const.ExpandAngleSign(MyMath.IRound((val * SecToUnits)));
		}

		public void SetEncoderCoeff(double val)
		{
			PanEncoderCoeff = val;
		}

		public void SetMarkerAngles(int[] val)
		{
			MarkerAngles = (int[])val.Clone();
		}
		#region public void SetFourier(double[] four)
		public void SetFourier(double[] four)
		{
			if (four == null)
			{
				Fourier = null;
				return;
			}
			Fourier = (double[])four.Clone();
		}
		#endregion
		public void SetFourierPan(double[] four)
		{
			if (four == null)
			{
				FourierPan = null;
				return;
			}
			FourierPan = (double[])four.Clone();
		}
		public void SetMirror(double maa, double mas, double ma, double mp, double rdx, double rdy, double rsx, double rsy, double mpr)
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

		public void SetMirrCorrTable(int lv, int[] v)
		{ //v[*] in sec
			// Entries arrive in arcseconds and are stored in units. Slot lv repeats slot 0 so that
			// interpolation in the last interval wraps to the start, and v must hold at least lv
			// entries.
			MirrCorr = new int[lv + 1];
			for (int i = 0; i < lv; i++)
				MirrCorr[i] = MyMath.IRound(v[i] * SecToUnits);
			MirrCorr[lv] = MirrCorr[0];
			LMirrCorr = lv;
		}

		public void SetPanCorrTable(int lv, int[] v)
		{ //v[*] in sec
			PanCorr = new int[lv + 1];
			for (int i = 0; i < lv; i++)
				PanCorr[i] = MyMath.IRound(v[i] * SecToUnits);
			PanCorr[lv] = PanCorr[0];
			LPanCorr = lv;
		}
		public void SetNPulses(int _npPan, int _npMirr)
		{
			NPanPulses = _npPan;
			NMirrorPulses = _npMirr;
		}
		#endregion


		#region ISphericalRayDeflector Members

		public double GetAX()
		{
			return m_ax / SecToUnits;
		}

		public bool HavePanZero()
		{
			return false;
		}

		public double GetAY()
		{
			return 0;
		}
		public int[] GetMirrCorrTable()
		{
			if (LMirrCorr == 0 || MirrCorr == null)
				return null;
			// Returns the lv entries in arcseconds without the wrap slot, or null when no table is
			// set.
			int[] res = new int[LMirrCorr];
			for (int i = 0; i < LMirrCorr; i++)
				res[i] = MyMath.IRound(MirrCorr[i] / SecToUnits);
			return res;
		}
		public int[] GetPanCorrTable()
		{
			if (LPanCorr == 0 || PanCorr == null)
				return null;
			int[] res = new int[LPanCorr];
			for (int i = 0; i < LPanCorr; i++)
				res[i] = MyMath.IRound(PanCorr[i] / SecToUnits);
			return res;
		}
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
		public double VAspect()
		{
			return 1;
		}

		public double HAspect()
		{
			return 1;
		}
		public void ToAngRI(int ax, int ay, out int aF, out int aS)
		{
			// Works on raw encoder angles: corrections are looked up at the raw values (pan minus
			// ZPan), and the zero offsets are added afterwards. GetRay below instead receives
			// angles that already include m_ax and m_ay and subtracts them before the lookup.
			if (MirrCorr != null)
				ax += MirrorCorrection(ax);
			if (m_haveUPZ)
				ay += PanCorrection(ay - m_zpan);
			aF = Const.ExpandAngleSign(ax + m_ax);
			aS = ay + m_ay;
		}

		#region ISphericalRayDeflector Members


		public void GetRay(int x, int y, out VD3 pt, out VD3 vc)
		{
			if (m_haveUPZ)
				y += PanCorrection(y - m_zpan - m_ay);
			if (MirrCorr != null)
				x += MirrorCorrection(x - m_ax);
			GetRawRay(x, y, out pt, out vc);
		}

		#endregion
		public bool RadOnY { get { return false; } }
		public double GetRad(int da, double zdis)
		{
			return Math.Abs(MyMath.SinFromUnits(da));
		}

		public void SetRMax(double[] BB, double rmax)
		{
		}


		public GeomRepr GetGeomParameters()
		{
			// When Fourier is null, GeomRepr leaves its model slots at zero.
			return new GeomRepr(Fourier, PanCorr, LPanCorr, m_ax);

		}
		#endregion
		#region IProjPoint Members

		public void ToProj(ref VD3 pt, out VD3 proj)
		{
			proj = pt.ToSpherical();
		}

		public void FromProj(ref VD3 proj, out VD3 pt)
		{
			pt = proj.FromSpherical();
		}

		#endregion

		#region IRayDeflector Members

		public melvania.lib.Interfaces.IRayDeflector Primary()
		{
			return this;
		}

		#endregion

		public VD3 GetPointByFS(int aFast, int aSlow, double d)
		{
			VD3 pt;
			GetRawPoint(aFast, aSlow, d, out pt);
			return pt;
		}

		public bool GoodPoint(ref VD3 pt)
		{
			// A point with zero X and Z fails this test, which includes the all-zero vector that
			// BackCalc1 returns when neither pass solves.
			return (pt.X != 0 || pt.Z != 0);
		}
		public int PanCorrection(int pa)
		{
			if (PanCorr == null || LPanCorr == 0)
				return 0;
			// Interpolates linearly between entries ifac and ifac+1, relying on the wrap slot at
			// the end. For example, with LPanCorr 20 and a turn fraction of 0.525, fac is 10.5 and
			// the result averages entries 10 and 11; the int cast truncates toward zero.
			double fac = SphericalAngle.UnitsToDouble01(pa) * LPanCorr;
			int ifac = (int)fac;
			fac -= ifac;
			return (int)(fac * PanCorr[ifac + 1] + (1 - fac) * PanCorr[ifac]);
		}
		public int MirrorCorrection(int pa)
		{
			if (MirrCorr == null || LMirrCorr == 0)
				return 0;
			double fac = SphericalAngle.UnitsToDouble01(pa) * LMirrCorr;
			int ifac = (int)fac;
			fac -= ifac;
			return (int)(fac * MirrCorr[ifac + 1] + (1 - fac) * MirrCorr[ifac]);
		}
		public VD3 BackCalc1(VD3 _pt, int _medPan)
		{
			double u, v, z;
			// ToSphere's outputs are passed on reordered: BackCalc gets the second as u, the third
			// as v and the first as z.
			MyMath.ToSphere(_pt.X, _pt.Y, _pt.Z, out u, out v, out z);
			double ap, am, _d;
			// Tries both mirror half-turns and wraps each solved pan angle near _medPan. When both
			// solve, the one whose pan is closer to _medPan is kept, with ties going to the second
			// pass. The result is (pan, mirror, distance).
			bool ppass = BackCalc(true, v, z, u, out ap, out am, out _d);
			if (ppass)
				ap = MyMath.RFraction(ap, _medPan, 0x10000000);
			double mp, mm, _md;
			bool mpass = BackCalc(false, v, z, u, out mp, out mm, out _md);
			if (mpass)
				mp = MyMath.RFraction(mp, _medPan, 0x10000000);
			if (ppass && mpass)
				if (MyMath.IAbs(MyMath.IRound(ap) - _medPan) < MyMath.IAbs(MyMath.IRound(mp) - _medPan))
					mpass = false;
				else
					ppass = false;
			if (ppass)
				return new VD3(ap, am, _d);
			if (mpass)
				return new VD3(mp, mm, _md);
			return default(VD3);
		}
		public bool BackCalc(bool pass, double u, double v, double z, out double ap, out double am, out double _d)
		{
			ap = am = _d = 0;
			// neDiaphr180 is 2^27, half a turn in units.
			const double neDiaphr180 = 128 * 0x100000;
			const double RadToUnits = 0x10000000 / (2 * Math.PI);
			// Targets nearer than 10000 are rejected.
			if (z < 10000) return false;
			int d = 0;

			// Sets the starting mirror angle. l1 is the target's angle from the zenith (v > 0,
			// compared with the ray at half a turn) or from the nadir (v ≤ 0, compared with the
			// ray at mirror 0). If the ray cannot reach the target, the pass fails; otherwise
			// sqrt(l1²−l²) sets the offset, with its sign chosen by pass.
			if (v > 0)
			{
				double l1 = (Math.PI / 2) - v;
				VD3 pt;
				GetRawPoint((int)neDiaphr180, 0, z, out pt);
				double xy = MyMath.pyth(pt.X, pt.Y);
				double l = Math.PI / 2 - Math.Atan2(pt.Z, xy);
				if (l1 < l) return (false);
				l = Math.Sqrt(l1 * l1 - l * l);
				if (pass) d = MyMath.IRound(neDiaphr180 - l * RadToUnits);
				else
					d = MyMath.IRound(-neDiaphr180 + l * RadToUnits);
			}
			else
			{
				double l2 = v + Math.PI / 2;
				VD3 pt;
				GetRawPoint(0, 0, z, out pt);
				double xy = MyMath.pyth(pt.X, pt.Y);
				double l = Math.PI / 2 + Math.Atan2(pt.Z, xy);
				if (l2 < l) return (false);
				l = Math.Sqrt(l2 * l2 - l * l);
				if (pass) d = MyMath.IRound(l * RadToUnits);
				else
					d = MyMath.IRound(-(l * RadToUnits));
			}
			double d0 = z;
			int mm = MyMath.IRound(u * RadToUnits); ;
			if (!pass) mm += MyMath.IRound(neDiaphr180);
			if (PanInverted) mm = -mm;
			double vv = 0, mu = 0;
			int i = 0;
			int qq = 0, qu;
			// Each round corrects the range by the distance error and subtracts the elevation and
			// azimuth errors, in units, from mirror and pan. It stops when both steps are under
			// 3000 units (about 14.5 arcseconds) or after 21 rounds.
			do
			{
				VD3 pt;
				GetRawPoint(d, mm, d0, out pt);
				double xy = MyMath.pyth(pt.X, pt.Y);
				double x = MyMath.pyth(xy, pt.Z);
				d0 += z - x;
				double v1 = Math.Atan2(pt.Z, xy);
				vv = v1 - v;
				double mu1 = Math.Atan2(pt.X, pt.Y);
				mu = MyMath.RFraction(mu1 - u, Math.PI * 2);
				qq = (int)((pass ? vv : -vv) * RadToUnits);
				qu = (int)((PanInverted ? -mu : mu) * RadToUnits);
				d -= qq;
				mm -= qu;

				if ((qq < 3000 && qq > -3000 && qu < 3000 && qu > -3000) || i >= 20)
				{
					break;
				}
				++i;
			} while (true);
			_d = d0;
			ap = mm;
			am = d;
			ap = MyMath.IRound(ap);
			VD3 v31;
			GetRawPoint(d, mm, _d, out v31);
			// Takes one more range step from the final point's distance error.
			_d = _d + (z - v31.Length());
			return true;
		}
		public int CorrectAY(int ay)
		{
			// Applies the same slow-axis correction as ToAngRI.
			if (!m_haveUPZ) return ay;
			else return ay + PanCorrection(ay - m_zpan) + m_ay;
		}
		public SphericalRayDeflector Improve()
		{
			SphericalRayDeflector res = Copy();
			// Without a Fourier model, a zero 25-coefficient model replaces the geometry, and the
			// geometry parameters are zeroed.
			if (res.Fourier == null)
			{
				res.Fourier = new double[25];
				res.MirrorAngle = res.MirrorAxisAngle = res.RayDirX = res.RayDirY = 0;
				res.MirrorPos = res.MirrorPrec = res.RayShiftX = res.RayShiftY = res.MirrorAxisShift = 0;
			}
			// Fourier[11] and [17] keep their difference but get a zero sum, so 4 and 2 become 1
			// and −1. [12] − [16] + [22] is then driven to zero, so 3, 0, 3 become 1, 2, 1;
			// InitAngles rebuilds the table from the changed model.
			double med = (res.Fourier[11] + res.Fourier[17]) / 2;
			res.Fourier[11] -= med;
			res.Fourier[17] -= med;
			med = (res.Fourier[12] - res.Fourier[16] + res.Fourier[22]) / 3;
			res.Fourier[12] -= med;
			res.Fourier[22] -= med;
			res.Fourier[16] += med;
			res.InitAngles();
			return res;
		}

		public SphericalRayDeflector Correct(SphericalRICorr corr)
		{
			SphericalRayDeflector res = Copy();
			res.AX += MyMath.IRound(corr.AX);
			res.PanEncoderCoeff += corr.PanCorr;
			// Fourier increments apply only when the correction carries them, and FourierPan is
			// considered only in this branch; otherwise the geometry parameters are incremented.
			if (corr.Fourier != null)
			{
				if (res.Fourier == null)
					res.Fourier = new double[25];
				for (int i = 0; i < 25 && i < corr.Fourier.Length; i++)
					res.Fourier[i] += corr.Fourier[i];
				if (corr.FourierPan != null)
				{
					if (res.FourierPan == null)
						res.FourierPan = new double[8];
					// Pan increments are given relative to the current pan zero, so each pair is
					// rotated by that angle for first harmonics and by twice it for second
					// harmonics, in both the da group (0–3) and the dh group (4–7).
					double C = MyMath.CosFromUnits(m_ay + m_zpan);
					double S = MyMath.SinFromUnits(m_ay + m_zpan);
					double C2 = MyMath.CosFromUnits(2 * (m_ay + m_zpan));
					double S2 = MyMath.SinFromUnits(2 * (m_ay + m_zpan));
					for (int i = 0; i < 8; i += 4)
					{
						res.FourierPan[i] += corr.FourierPan[i] * C + corr.FourierPan[i + 1] * S;
						res.FourierPan[i + 1] += corr.FourierPan[i + 1] * C - corr.FourierPan[i] * S;
						res.FourierPan[i + 2] += corr.FourierPan[i + 2] * C2 + corr.FourierPan[i + 3] * S2;
						res.FourierPan[i + 3] += corr.FourierPan[i + 3] * C2 - corr.FourierPan[i + 2] * S2;
					}
				}
			}
			else
			{
				res.MirrorAngle += corr.MA;
				res.MirrorAxisAngle += corr.MAA;
				res.RayDirX += corr.RDX;
				res.RayDirY += corr.RDY;
				res.MirrorPos += corr.MirrorPos;
				res.MirrorPrec += corr.MirrorPrec;
				res.RayShiftX += corr.RSX;
				res.RayShiftY += corr.RSY;
				res.MirrorAxisShift += corr.MAS;
			}
			if (corr.DPan != null)
			{
				// An all-zero DPan leaves the pan table untouched.
				bool ff = false;
				foreach (double x in corr.DPan)
					if (x != 0)
						ff = true;
				if (ff)
				{
					// Without a pan table, a zeroed 20-interval table with its wrap slot is
					// created.
					if (res.LPanCorr == 0)
					{
						res.LPanCorr = 20;
						res.PanCorr = new int[res.LPanCorr + 1];
						for (int i = 0; i <= res.LPanCorr; i++)
							res.PanCorr[i] = 0;
					}
					melvania.lib.Gen.LogWin.Default.LogMaint.WriteLine(
						"Correct DPan: res.m_ay={0}, res.m_zpan={1}",
						res.m_ay, res.m_zpan);
					for (int i = 0; i <= res.LPanCorr; i++)
					{
						double s = 0;
						// Node i sits at fraction i/L of a turn plus the pan zero, so L 20, i 5
						// and zero offsets give π/2. DPan pairs are cosine/sine coefficients of
						// harmonics 1, 2, … in arcseconds, converted to units. The wrap slot gets
						// the same value as node 0.
						double pan0 = (double)i / res.LPanCorr + (res.m_ay + res.m_zpan) / (double)0x10000000;
						pan0 *= 2 * Math.PI;
						for (int j = 0; j < corr.DPan.Length / 2; j++)
						{
							s += (corr.DPan[2 * j] * Math.Cos(pan0 * (j + 1)) +
								corr.DPan[2 * j + 1] * Math.Sin(pan0 * (j + 1))) *
								SecToUnits;
						}
						res.PanCorr[i] += MyMath.Round(s);
					}
				}
			}
			res.InitAngles();
			return res;
		}
		public void Close()
		{
			// Allocates and fills VRay; an instance made by a constructor needs this before any
			// ray query.
			VRay = new double[65536 + 1, 6];
			InitAngles();
		}
	}
}

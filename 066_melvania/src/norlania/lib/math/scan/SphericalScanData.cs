/*
 * Holds the settings of one spherical scan and derives from them the allowed density ranges,
 * speeds, data sizes, durations and camera stop angles. The point rate ties vertical density to
 * vertical speed, and horizontal density depends on both speeds. Every density check therefore
 * clamps the vertical value first and computes the horizontal limits from the result. Instance
 * members read the config in m_crd and the densities in m_dens, while the ...Static twins read the
 * same values from a ScanModeParams. Both share the static speed bounds in m_gsd and the margins
 * and timings in m_sep, and GetBestAngles turns area rectangles into an ordered list of camera pan
 * angles through FindAngles and ImproveAngles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using melvania.lib.ppc;
using bs.nsh;
using melvania.lib.Interfaces;
using melvania.lib;
using JetBrains.Annotations;

namespace norlania.lib.math.scan
{
	public class SphericalScanData
	{
		/// <summary>
		/// Defaults to TextWriter.Null, which discards writes, so LogInf can be written to before a
		/// caller assigns a real writer.
		/// </summary>
		private TextWriter m_inf = TextWriter.Null;
		public int ScanDelay
		{
			get { return m_del; }
			set { m_del = value; }
		}
		public bool ScanDelayOn { get { return m_delOn; } set { m_delOn = value; } }
		public TextWriter LogInf { get { return m_inf; } set { m_inf = value; } }
		public string Configuration { get; set; }
		public PanCheckOptions CheckPan { get; set; }
		
		/// <summary>
		/// Slack allowed on either side of every density limit: a value that passes a limit by up
		/// to 0.01 is accepted and left unclamped.
		/// </summary>
		private const double DensityTolerance = 0.01;

		private ConfigRelatedData m_crd;
		private int m_del;
		private bool m_delOn;

		public PreviewMask m_Mask;
		public ScanDensity m_dens;
		public SphericalAreas m_areas;
		public ScanCalibrationOptions m_ScanOptions;

		public string ScanFileName
		{ get; set; }

		public SphericalAreas Areas { get { return m_areas; } set { m_areas = value; } }
		public bool UseRTImageResolution;
		public int RTImageResolution = 8;
		public int RTImageX;
		public int RTImageY;

		private uint m_Decimation = 1;
		public uint DecimationFactor { get { return m_Decimation; } set { m_Decimation = value; } }

		public bool IsPreviewScan;

		/// <summary>
		/// Static, so the speed bounds used by all density limits are shared by every instance, and
		/// assigning ScannerData changes them for all.
		/// </summary>
		static GlobalScannerData m_gsd = new GlobalScannerData();
		public static GlobalScannerData ScannerData
		{
			get
			{
				return m_gsd;
			}
			set
			{
				m_gsd = value;
			}
		}

		/// <summary>
		/// Static like m_gsd; Extra hands out this one shared object, so editing margins or timings
		/// through any instance affects all instances and the static helpers.
		/// </summary>
		static ScanExtraParameters m_sep = new ScanExtraParameters();

		public ConfigRelatedData ConfigData
		{
			get
			{
				return m_crd;
			}
			set
			{
				m_crd = value;
			}
		}

		public ScanExtraParameters Extra { get { return m_sep; } }

		public CalibrSect CalibrationOptions { get; set; }

		/// <summary>
		/// m_crd must exist before ConfigData.SetData runs, because ConfigData returns that field.
		/// </summary>
		public SphericalScanData(ConfigModeParams par)
		{
			m_crd = new ConfigRelatedData();
			ConfigData.SetData(par);
			m_dens = new ScanDensity();
			m_areas = new SphericalAreas();
			PreviewData = new ScanRegion();
			CheckPan = PanCheckOptions.CheckPan;
		}

		public SphericalScanData()
		{
			m_dens = new ScanDensity();
			m_crd = new ConfigRelatedData();
			m_areas = new SphericalAreas();
			PreviewData = new ScanRegion();
			CheckPan = PanCheckOptions.CheckPan;
		}
		
		/// <summary>
		/// Vertical density is the per-degree point rate divided by vertical speed, so the slowest
		/// speed gives the upper bound. Example: PointsRate 1 gives 1e6/360 ≈ 2777.8, and with
		/// MinVSpeed 10 the upper bound is about 277.8.
		/// </summary>
		public void GetVDensLimits(out double VDmin, out double VDmax)
		{
			double MaxDataRate = m_crd.PointsRate * 1e6 / 360;
			VDmax = MaxDataRate / m_gsd.MinVSpeed;
			VDmin = MaxDataRate / m_gsd.MaxVSpeed;
		}

		public static void GetVDensLimitsStatic(double pointsRate, out double VDmin, out double VDmax)
		{
			double MaxDataRate = pointsRate * 1e6 / 360;
			VDmax = MaxDataRate / m_gsd.MinVSpeed;
			VDmin = MaxDataRate / m_gsd.MaxVSpeed;
		}

		/// <summary>
		/// PointsRate·1e6/360/VDens is the vertical speed, and dividing it by 360 and by a
		/// horizontal speed gives horizontal density. The limits therefore depend on VDens, which
		/// has to be settled first.
		/// </summary>
		public static void GetHDensLimitsStatic(ScanModeParams _ssd, out double HDmin, out double HDmax)
		{
			// _ssd.VDens in points/deg
			double MaxDataRate = _ssd.ConfigData.PointsRate * 1e6 / 360 / _ssd.VDens / 360;
			HDmax = MaxDataRate / m_gsd.MinHSpeed;
			HDmin = MaxDataRate / m_gsd.MaxHSpeed;
		}
		/// <summary>
		/// Same formula as the static version but with the vertical density passed in, so
		/// CorrectDensity can supply a value it has just clamped.
		/// </summary>
		public void GetHDensLimits(double _vdens, out double HDmin, out double HDmax)
		{
			double MaxDataRate = m_crd.PointsRate * 1e6 / 360 / _vdens / 360;
			HDmax = MaxDataRate / m_gsd.MinHSpeed;
			HDmin = MaxDataRate / m_gsd.MaxHSpeed;
		}

		/// <summary>
		/// For one density D on both axes, the vertical bound is MaxDataRate/VSpeed and the
		/// horizontal one solves D = MaxDataRate/(360·D·HSpeed), i.e. D =
		/// sqrt(MaxDataRate/360/HSpeed). The result is the overlap of both ranges, and false means
		/// no single density fits both.
		/// </summary>
		public bool GetEqDensLimits(out double DMin, out double DMax)
		{
			// equal densities
            double MaxDataRate = m_crd.PointsRate * 1e6 / 360; // points/sec/deg
            double VmaxhVmin = MaxDataRate / 360;
			DMin = Math.Max(MaxDataRate / m_gsd.MaxVSpeed, Math.Sqrt(VmaxhVmin / m_gsd.MaxHSpeed));
			DMax = Math.Min(MaxDataRate / m_gsd.MinVSpeed, Math.Sqrt(VmaxhVmin / m_gsd.MinHSpeed));
			return DMin <= DMax;
		}

		public bool CheckDens()
		{
			CheckDensityError errcode;
			return CheckDensityLimits(m_dens.HDens, m_dens.VDens, out errcode);
		}
		/// <summary>
		/// Stops at the first failing bound and checks vertical before horizontal, because the
		/// horizontal limits are computed from vdens. errcode stays NoError only when true is
		/// returned.
		/// </summary>
		public bool CheckDensityLimits(double hdens, double vdens, out CheckDensityError errcode)
		{
			errcode = CheckDensityError.NoError;
			double m1, m2;
			GetVDensLimits(out m1, out m2);
			if (vdens < m1 - DensityTolerance)
				errcode = CheckDensityError.LowVDensity;
			else if (vdens > m2 + DensityTolerance)
				errcode = CheckDensityError.HighVDensity;
			else
			{
				GetHDensLimits(vdens, out m1, out m2);
				if (hdens < m1 - DensityTolerance)
					errcode = CheckDensityError.LowHDensity;
				else if (hdens > m2 + DensityTolerance)
					errcode = CheckDensityError.HighHDensity;
				else return true;
			}
			return false;
		}

		/// <summary>
		/// Same checks as CheckDensityLimits, with the point rate and both densities read from
		/// _ssd.
		/// </summary>
		public static bool CheckDensityLimitsStatic(ScanModeParams _ssd, out CheckDensityError errcode)
		{
			errcode = CheckDensityError.NoError;
			double m1, m2;
			GetVDensLimitsStatic(_ssd.ConfigData.PointsRate, out m1, out m2);
			if (_ssd.VDens < m1 - DensityTolerance)
				errcode = CheckDensityError.LowVDensity;
			else if (_ssd.VDens > m2 + DensityTolerance)
				errcode = CheckDensityError.HighVDensity;
			else
			{
				GetHDensLimitsStatic(_ssd, out m1, out m2);
				if (_ssd.HDens < m1 - DensityTolerance)
					errcode = CheckDensityError.LowHDensity;
				else if (_ssd.HDens > m2 + DensityTolerance)
					errcode = CheckDensityError.HighHDensity;
				else return true;
			}
			return false;
		}

		public void CorrectDens(bool qeq=false)
		{
			CorrectDensity(qeq, m_dens.HDens, m_dens.VDens, out m_dens.HDens, out m_dens.VDens);
		}

		/// <summary>
		/// With eqres set and a non-empty equal range, hres is clamped into that range and copied
		/// to vres, and a correction is also reported when the inputs differed by more than the
		/// tolerance. Otherwise, including when eqres is set but no equal density exists, each axis
		/// is clamped separately.
		/// </summary>
		public bool CorrectDensity(bool eqres, double hres, double vres,
								   out double newhres, out double newvres)
		{
			bool corr = false;
			newhres = hres;
			newvres = vres;

			double m1;
			double m2;

			if (eqres && GetEqDensLimits(out m1, out m2))
			{
				if (Math.Abs(vres - hres) > DensityTolerance)
					corr = true;
				// The clamp call sits before || so it runs even when corr is already true; in the
				// reverse order the short-circuit would skip it.
				corr = UpdateDensToLimit(m1, m2, ref newhres) || corr;
				newvres = newhres;
				return corr;
			}

			GetVDensLimits(out m1, out m2);
			corr = UpdateDensToLimit(m1, m2, ref newvres);
			// Horizontal limits come from the already clamped vertical value, not from the
			// original vres.
			GetHDensLimits(newvres, out m1, out m2);
			return UpdateDensToLimit(m1, m2, ref newhres) || corr;
		}

		/// <summary>
		/// Moves val to a or b only when it lies outside [a,b] by more than DensityTolerance;
		/// values within the slack are kept as they are.
		/// </summary>
		bool UpdateDensToLimit(double a, double b, ref double val)
		{
			if (val < a - DensityTolerance)
			{
				val = a;
				return true;
			}
			if (val > b + DensityTolerance)
			{
				val = b;
				return true;
			}
			return false;
		}
		public static bool GetEqDensLimitsStatic(double pointsRate, out double DMin, out double DMax)
		{
			double MaxDataRate = pointsRate * 1e6 / 360;  // points/sec/deg
			double VmaxhVmin = MaxDataRate / 360; // V_max * V_min
			DMin = Math.Max(MaxDataRate / m_gsd.MaxVSpeed, Math.Sqrt(VmaxhVmin / m_gsd.MaxHSpeed));
			DMax = Math.Min(MaxDataRate / m_gsd.MinVSpeed, Math.Sqrt(VmaxhVmin / m_gsd.MinHSpeed));
			return DMin <= DMax;
		}

		/// <summary>
		/// The vertical value is clamped before the horizontal limits are read. Those limits are
		/// read from _ssd, so the corrected VDens is stored there first.
		/// </summary>
		public static bool CorrectDensityStatic([NotNull] ref ScanModeParams _ssd)
		{
			// hres, vres - points per degree
			double hres = _ssd.HDens;
			double vres = _ssd.VDens;

			double newhres = hres;
			double newvres = vres;
		
			bool corr = false;

			double m1;
			double m2;

			GetVDensLimitsStatic(_ssd.ConfigData.PointsRate, out m1, out m2);
			corr = UpdateDensToLimitStatic(m1, m2, ref newvres);
			if (corr)
				_ssd.VDens = newvres;
			GetHDensLimitsStatic(_ssd, out m1, out m2);
			// corr keeps the vertical result, so both values are written back when only the
			// vertical one moved; when nothing moved, _ssd is left untouched.
			corr = UpdateDensToLimitStatic( m1, m2, ref newhres) || corr;
			if (corr)
			{
				_ssd.HDens = newhres;
				_ssd.VDens = newvres;
			}
			return corr;
		}

		public static bool UpdateDensToLimitStatic(double a, double b, ref double val)
		{
			if (val < a - DensityTolerance)
			{
				val = a;
				return true;
			}
			if (val > b + DensityTolerance)
			{
				val = b;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Turns the speeds stored by this instance's VSpeed and HSpeed setters into densities on
		/// _ssd, then clears this instance's SpeedSet, so a second call does nothing until a speed
		/// is set again.
		/// </summary>
		public void UpdateDensBySpeedStatic(ref ScanModeParams _ssd)
		{
			if (m_dens.SpeedSet)
			{
				_ssd.VDens = _ssd.ConfigData.PointsRate * 1e6 / 360 / m_dens.VSpeedSet;
				_ssd.HDens = m_dens.VSpeedSet / 360 / m_dens.HSpeedSet;
				m_dens.SpeedSet = false;
			}
		}

		/// <summary>
		/// Assigning either density clamps both at once through CorrectDens. The stored value can
		/// differ from the one assigned, and assigning VDens can also move HDens.
		/// </summary>
		public double HDens
		{
			get
			{
				return m_dens.HDens;
			}
			set
			{
				m_dens.HDens = value;
				CorrectDens();
			}
		}

		public double VDens
		{
			get
			{
				return m_dens.VDens;
			}
			set
			{
				m_dens.VDens = value;
				CorrectDens();
			}
		}

		public double ImgDens
		{
			get
			{
				return m_dens.ImgDens;
			}
			set
			{
				m_dens.ImgDens = value;
			}
		}

		public double HSpeed
		{
			get
			{
                // Inverse of HDens = VSpeed/360/HSpeed, using the current vertical speed.
                return VSpeed / 360 / m_dens.HDens;
			}
			set
			{
				// HDens is derived from VSpeedSet, the last value given to the VSpeed setter
				// rather than the current VSpeed, so VSpeed should be assigned first. Neither
				// speed setter clamps the densities.
				m_dens.SpeedSet = true;
				m_dens.HSpeedSet = value;
				m_dens.HDens = m_dens.VSpeedSet / 360 / value; 
			}
		}
		public static double GetHSpeed(ScanModeParams _cont)
		{
			return GetVSpeed(_cont) / 360 / _cont.HDens;
		}

		public static double GetVSpeed(ScanModeParams _cont)
		{
			return _cont.ConfigData.PointsRate * 1e6 / 360 / _cont.VDens;
		}

		public double VSpeed
		{
			get
			{
				// Example: PointsRate 1 and VDens 27.78 give 1e6/360/27.78 ≈ 100.
				return m_crd.PointsRate * 1e6 / 360 / m_dens.VDens;
			}
			set
			{
				m_dens.SpeedSet = true;
				m_dens.VSpeedSet = value;
				m_dens.VDens = m_crd.PointsRate * 1e6 / 360 / value;
			}
		}
		/// <summary>
		/// Recomputes both densities from the stored speeds with the point rate at call time, then
		/// clears SpeedSet; nothing is clamped here.
		/// </summary>
		public void UpdateDensBySpeed()
		{
			if (m_dens.SpeedSet)
			{
				m_dens.VDens = m_crd.PointsRate * 1e6 / 360 / m_dens.VSpeedSet;
				m_dens.HDens = m_dens.VSpeedSet / 360 / m_dens.HSpeedSet;
				m_dens.SpeedSet = false;
			}
		}
		/// <summary>
		/// Bytes per degree of pan: each degree holds HDens columns of 360·VDens points.
		/// </summary>
		public double RawStreamSizePerDeg
		{
			get
			{
				// density in points per area degree
				return m_dens.HDens * m_dens.VDens * 360 * m_crd.BytesPerPoint;
			}
		}
		
		public static double GetRawStreamSizePerDeg(ScanModeParams _cont)
		{
			// density in points per area degree
			return _cont.HDens * _cont.VDens * 360 * _cont.ConfigData.BytesPerPoint;
		}
		
		/// <summary>
		/// Equals HDens·VDens·TotalArea·BytesPerPoint, the point count NPoints uses times the bytes
		/// per point, then scaled by the compression coefficient and the number of passes.
		/// </summary>
		public double CprFileSize
		{
			get
			{
				return RawStreamSizePerDeg * TotalArea(m_areas) / 360 * m_crd.CompressCf * m_crd.NPass;
			}
		}
		public static double GetCprFileSize(ScanModeParams _cont, SphericalAreas _areas)
		{
			return GetRawStreamSizePerDeg(_cont) * TotalArea(_areas) / 360 * _cont.ConfigData.CompressCf * _cont.ConfigData.NPass;
		}

		public static double TotalPanSegments(List<double[]> _PanSegs)
		{
			return SphericalAreas.GetTotalPanAngle(_PanSegs);
		}

		public static double TotalArea(SphericalAreas _areas)
		{
			return SphericalAreas.GetTotalArea(_areas, m_sep.DMirrMargin, m_sep.MarkerHalfAngle);
		}

		/// <summary>
		/// The m_sep margin and minimum gap are multiplied by HSpeed·360 before the pan segments
		/// are built, and the tilt flag from GetPanSegments is discarded.
		/// </summary>
		public List<double[]> PanSegments
		{
			get
			{
				double hs = HSpeed * 360;
				bool f_tilt;
				return SphericalAreas.GetPanSegments(m_areas.m_PanSegs, hs * m_sep.DPanMargin, hs * m_sep.DPanMinGap, out f_tilt);
			}
		}
		public static List<double[]> GetPanSegments(ScanModeParams _cont, SphericalAreas _areas)
		{
			double hs = GetHSpeed(_cont) * 360;
			bool f_tilt;
			return SphericalAreas.GetPanSegments(_areas.m_PanSegs, hs * m_sep.DPanMargin, hs * m_sep.DPanMinGap, out f_tilt);
		}

		public static double FOVSector(List<double[]> mPanSegs)
		{
			double p0, p1;
			SphericalAreas.GetPanRange(mPanSegs, out p0, out p1);
			return p1 - p0;
		}

		/// <summary>
		/// Per pass, the total pan angle is divided by HSpeed·360, then a fixed time is added for
		/// each built segment and one for the pass itself; the sum is multiplied by NPass.
		/// </summary>
		public double Time
		{
			get
			{
				return (TotalPanSegments(m_areas.m_PanSegs) / 360 / HSpeed +
						PanSegments.Count * m_sep.TimePerSegment + m_sep.TimePerPass) * NPass;
			}
		}
		public static double GetTime(ScanModeParams _cont, SphericalAreas _areas, double _HAngle, int _NCam)
		{
			double tim = (TotalPanSegments(_areas.m_PanSegs) / 360 / GetHSpeed(_cont) +
						GetPanSegments(_cont, _areas).Count * m_sep.TimePerSegment + m_sep.TimePerPass) * _cont.ConfigData.NPass;

			// Camera series add time at each stop angle: stabilisation plus 0.5 per frame for each
			// of _NCam cameras, plus a fixed overhead. Example: NFrame 8 and 2 cameras give (2 +
			// 4)·2 + 4 = 16 per angle, so 5 angles add 80.
			if (_cont.ScanCameraParameters != null && _cont.ScanCameraParameters.MakeSeriesBeforeScan)
			{
				var bestangles = GetBestAngles(0, 0, _areas.GetRectangles(),0, _cont.ScanCameraParameters.ForceHorizontalStep ? _cont.ScanCameraParameters.HorizontalStep : _HAngle);
				const double timestabilisation = 2.0;
				const double sigle_frame_time = 0.5;
				const double timeoverhead = 4;
				var oneSerieTime = timestabilisation + sigle_frame_time * _cont.ScanCameraParameters.NFrame;
				var timeFrames = bestangles.Count * (oneSerieTime * _NCam + timeoverhead);

				tim += timeFrames;
			}
			return tim;
		}

		/// <summary>
		/// A rectangle's pan range is moved by 180 when the midpoint of its third and fourth values
		/// lies outside [0,180), then shifted by DirAngle and wrapped so it starts in [0,360).
		/// Example: {350, 370, 200, 220} has midpoint 210, so add is 180, then 180 − 360 = −180,
		/// giving {170, 190}. At least one rectangle is needed, since FindAngles reads the first
		/// segment.
		/// </summary>
		public static List<double> GetBestAngles(double pancurrent, double pantarget, double[][] areas, double DirAngle, double hstep)
		{
			var l = new List<double[]>();
			foreach (var ar in areas)
			{
				var sect = (ar[2] + ar[3])/2;
				double add = (sect >= 0 && sect < 180)? 0:180;
				
				add -= DirAngle;
				add -= Math.Floor((ar[0] + add) / 360) * 360;
				l.Add(new[] { ar[0] + add, ar[1] + add });
			}
			var p = FindAngles(l, hstep);
			var ret = (List<double>) ImproveAngles(p, pancurrent, pantarget).ConvertAll(
        			x => x - 360 * Math.Floor(x / 360));
			return ret;
		}

		/// <summary>
		/// When the angles span 180 or more, the list is rotated to begin at the first angle at or
		/// after StartPan + 1, moved into the list's range, and the angles passed over are appended
		/// 360 higher. Example: {10, 100, 200, 300} with StartPan 150 becomes {200, 300, 370, 460}.
		/// The list is then reversed if starting at its first angle costs more than 5 degrees over
		/// starting at its last.
		/// </summary>
		static List<double> ImproveAngles(List<double> angles, double StartPan, double EndPan)
		{
			int a = angles.Count;
			if ((angles[a - 1] - angles[0]) >= 180)
			{
				// looking if splitted at 180
				var s = StartPan + 1;
				if (s <= angles[a - 1] - 360) s += 360;
				if (s > angles[0] + 360) s -= 360;
				int i = angles.FindIndex(x => x >= s);
				if (i < 0) i = a;
				var l = new List<double>();
				for (int j = 0; j < a; j++)
					l.Add(angles[(j + i) % a] + (j < i ? 360 : 0));
				angles = l;
			}

			double dlt1 = hdist(angles[0] - StartPan) + hdist(angles[a - 1] - EndPan);
			double dlt2 = hdist(angles[0] - EndPan) + hdist(angles[a - 1] - StartPan);
			if (dlt1 > dlt2 + 5)
				angles.Reverse();
			return angles;
		}
		/// <summary>
		/// Distance from a to the nearest multiple of 360, e.g. 350 gives 10 and −190 gives 170.
		/// </summary>
		private static double hdist(double a) { return Math.Abs(a - Math.Round(a / 360) * 360); }

		//--- ---Возвращает список углов панорамирования, внутри которых производить растр при прямом сканировани
		//---  Segments должен полностью укладываться на 360 градусов, корректировка стыков производится после
		static List<double> FindAngles(List<double[]> Segments, double hstep)
		{
			// Sorting by start lets one pass track prev, the furthest end so far, and measure each
			// gap as the next start minus prev; overlapping segments give negative gaps.
			Segments.Sort((a, b) => a[0].CompareTo(b[0]));
			int segsCount = Segments.Count;
			double v = -1;
			double prev = Segments[0][1];
			int id = 0;
			for (int i = 1; i < segsCount; i++)
			{
				double d = (Segments[i][0] - prev);
				prev = Math.Max(prev, Segments[i][1]);
				if (d > v)
				{
					v = d;
					id = i;
				}
			}
			// Gap across the 0/360 seam, from the furthest end to the first start plus 360.
			double last = Segments[0][0] + 360 - prev;
			if (last > v) { v = last; id = 0; }

			// Наиболбшая дырка между сегментами: с id по 0, потом с 0 по id-1

			double sinc = 0;
			List<double> l = new List<double>();
			// No positive gap means the segments cover the whole circle, so ceil(360/hstep) evenly
			// spaced angles starting at 0 are returned.
			if (v <= 0)
			{
				int n = (int)Math.Ceiling(360 / hstep);
				for (int i = 0; i < n; i++)
					l.Add(360.0 / n * i + sinc);

			}
			else
			{
				double ptf1 = Segments[id][0];
				double ptf2 = Segments[id][1];

				// Segments passed after wrapping are shifted by 360. One that starts before the
				// end of the steps needed for the current group is merged into it; otherwise the
				// group emits n1 angles at the centres of equal parts. Example: group [0,50] with
				// hstep 30 gives n1 = 2 and angles 12.5 and 37.5. A zero-width group emits no
				// angles.
				for (int i = 1; i < segsCount; i++)
				{
					double sxk = 0;
					int jj = id + i;
					if (jj >= segsCount) { jj -= segsCount; sxk = 360; }
					double ptk1 = Segments[jj][0] + sxk;
					double ptk2 = Segments[jj][1] + sxk;
					int n1 = (int)Math.Ceiling((ptf2 - ptf1) / hstep);
					double ptk_new = ptf1 + (double)n1 * hstep;
					if (ptk1 < ptk_new)
						ptf2 = Math.Max(ptf2, ptk2);
					else
					{
						double d = (ptf2 - ptf1) / n1;
						for (int j = 0; j < n1; j++)
							l.Add(ptf1 + (j + 0.5) * d + sinc);
						ptf1 = ptk1; ptf2 = ptk2;
					}
				}
				// The last open group is emitted after the loop.
				int n = (int)Math.Ceiling((ptf2 - ptf1) / hstep);
				double dd = (ptf2 - ptf1) / n;
				for (int j = 0; j < n; j++) l.Add(ptf1 + (j + 0.5) * dd + sinc);
			}
			return l;
		}

		public static int GetPictureBounds(SphericalAreas _ma, double _hs, bool qmarg,
									out double p0, out double p1, out double m0, out double m1)
		{
			// The pan margin is capped at 1 and widens the pan range on both sides; the return
			// value is GetMirrorRange's result.
			double pmarg = qmarg ? Math.Min(1, _hs * 360 * m_sep.DPanMargin) : 0;
			SphericalAreas.GetPanRange(_ma.m_PanSegs, out p0, out p1);
			p0 -= pmarg;
			p1 += pmarg;
			return SphericalAreas.GetMirrorRange(_ma.m_Areas, out m0, out m1);
		}
		/// <summary>
		/// The product is truncated to long, like the counts below.
		/// </summary>
		public long DataLength { get { return (long)(TotalPanSegments(m_areas.m_PanSegs) * RawStreamSizePerDeg); } }
		public double BytesPerSec { get { return m_crd.BytesPerPoint * m_crd.PointsRate * 1e6; } }
		/// <summary>
		/// VPoints, NCoil and NPoints read the scan passed as _sd, not this instance.
		/// </summary>
		public int VPoints(SphericalScanData _sd) { return (int)(360 * _sd.VDens); }
		public int NCoil(SphericalScanData _sd) { return (int)(TotalPanSegments(_sd.m_areas.m_PanSegs) * _sd.HDens); }
		public long NPoints(SphericalScanData _sd) { return (long)(TotalArea(_sd.m_areas) * _sd.HDens * _sd.VDens); }
		public static long NPointsStatic(SphericalAreas _areas, ScanModeParams _cont)
		{
			double a = TotalArea(_areas);
			return (long)(a * _cont.HDens * _cont.VDens);
		}

		/// <summary>
		/// Not a best solution. Have to move them to a complex.
		/// </summary>
		public ScanRegion PreviewData { get; set; }
		public bool SavePrecomputedStream { get; set; }
		public bool UseAbsoluteAzimuth { get; set; }
		public bool UseFastScan { get; set; }
		public bool StopMirrorAfterScan { get; set; }
		public CameraParams ScanCameraParams { get; set; }

		public int NPass { get { return m_crd.NPass; } }
	}
}

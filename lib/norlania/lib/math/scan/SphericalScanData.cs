using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Serialization;
using System.IO;
using melvania.lib.Interfaces;
using JetBrains.Annotations;

namespace norlania.lib.math.scan
{
	/// <summary>
	/// Класс для задания параметров сканирования.
	/// Мат. функции не зависят от того, как высчитываются
	// параметры и вычисляются на основе параметров,
	/// поэтому сам класс от них независим
	/// </summary>
    public class SphericalScanData
	{
		private const double DensityTolerance = 0.01;	// Погрешность при проверке лимитов плотности
        private static GlobalScannerData m_gsd = new GlobalScannerData();
        private static ScanExtraParameters m_sep = new ScanExtraParameters();
        public static GlobalScannerData ScannerData { get { return m_gsd; } set { m_gsd = value; } }

        //		**** Критерии контроля плотности. ******
        // Для вертикальной плотности
        //Vd_min=30/1.6/V_max[град].
        //Vd_max=30/1.6/V_min[град].
        // Для горизонтальной плотности
        //Hd_min=30/1.6/180/H_max[град] = Vd_min[штук на градус]/180/H_max[град/cек].
        //Hd_max=30/1.6/180/H_min[град] = Vd_max[штук на градус]/180/H_min[град/cек].
        private ConfigRelatedData m_crd;	// Параметры сканера
        public ConfigRelatedData ConfigData { get { return m_crd; } set { m_crd = value; } }
        private int m_del;          // Задержка перед запуском сканирования, сек
        private bool m_delOn;       // Флаг задержки перед запуском сканирования
        public int ScanDelay { get { return m_del; } set { m_del = value; } }
        public bool ScanDelayOn { get { return m_delOn; } set { m_delOn = value; } }

        private TextWriter m_inf = TextWriter.Null;
        public TextWriter LogInf { get { return m_inf; } set { m_inf = value; } }

        public string Configuration { get; set; }
        public PanCheckOptions CheckPan { get; set; }
        public string ScanFileName { get; set; }
        public SphericalAreas m_areas;          // Регион сканирования на сфере
        public SphericalAreas Areas { get { return m_areas; } set { m_areas = value; }}
        public ScanDensity m_dens;              // Плотности

        public CalibrSect CalibrationOptions { get; set; }
        public ScanCalibrationOptions m_ScanOptions;
        public ScanRegion PreviewData { get; set; }

        public bool SavePrecomputedStream { get; set; }

		/// <summary>
		/// Получить граничные значения для вертикальной плотности
        /// </summary>		
		public void GetVDensLimits(out double VDmin, out double VDmax)
		{
            // Points per degree of mirror rotation per second; dividing by a speed in deg/s gives
            // points per degree. The slowest speed gives the highest density.
            double a = (m_crd.PointsRate*1e6) / 360;
            VDmax = a/ m_gsd.MinVSpeed;
            VDmin = a / m_gsd.MaxVSpeed;
        }

        public static void GetVDensLimitsStatic(double pointsRate, out double VDmin, out double VDmax)
        {
            double a = (pointsRate * 1e6) / 360;
            VDmax = a / m_gsd.MinVSpeed;
            VDmin = a / m_gsd.MaxVSpeed;
        }

        /// <summary>
		/// Получить граничные значения для горизонтальной плотности
		/// </summary>
		public static void GetHDensLimitsStatic(ScanModeParams _ssd, out double HDmin, out double HDmax)
		{
            // Horizontal limits scale with 1/VDens. Example: PointsRate 1, VDens 100 gives a =
            // 1e6/360/100/360 ≈ 0.0772, so HDmax = 0.0772 / MinHSpeed.
            double a = (_ssd.ConfigData.PointsRate * 1e6) / 360 / _ssd.VDens / 360;
            HDmax = a / m_gsd.MinHSpeed;
            HDmin = a / m_gsd.MaxHSpeed;
        }

		/// <summary>
		/// Получить граничные значения для горизонтальной плотности
		/// </summary>
		public void GetHDensLimits(double _vdens, out double HDmin, out double HDmax)
		{
            double a = (m_crd.PointsRate*1e6) / 360 / _vdens / 360;
            HDmax = a / m_gsd.MinHSpeed;
            HDmin = a / m_gsd.MaxHSpeed;
        }

		/// <summary>
		/// Получить граничные значения для одинаковых по модулю горизонт. и вертик. плотностей
		/// </summary>
		/// <returns>true если плотности в этом случае можно прменять одновременно, false - если нет</returns>
		public bool GetEqDensLimits(out double DMin, out double DMax)
		{
            // Equal H and V densities D need D in the vertical window and D² = b/HSpeed in the
            // horizontal window, hence the square roots.
            double a = (m_crd.PointsRate * 1e6) / 360;
            double b = a / 360;
            DMin = Math.Max(a / m_gsd.MaxVSpeed, Math.Sqrt(b / m_gsd.MaxHSpeed));
            DMax = Math.Min(a / m_gsd.MinVSpeed, Math.Sqrt(b / m_gsd.MinHSpeed));
            // False when the speed limits leave no common density; the limits are then unusable.
            return (DMin <= DMax);
        }
		// ф-ии не модифицируют внутренние переменные. Идея в том, чтобы использовать их в особенности, для параметров
		// опрашиваемых с устройства а не установленных в config.xml
		// Возвращает true если плотности в пределах допустимого значени
		public bool CheckDens()
		{
			CheckDensityError d;
			return CheckDensityLimits(m_dens.HDens, m_dens.VDens, out d);
		}

		/// <summary>
		/// Проверка валидности плотностей по умолчанию
		/// </summary>
		public bool CheckDensityLimits(double hdens, double vdens, out CheckDensityError errcode)
		{
			errcode = CheckDensityError.NoError;
			double hmin, hmax;
			double vmin, vmax;
			GetVDensLimits(out vmin, out vmax);
			if (vdens < vmin - DensityTolerance)
				errcode = CheckDensityError.LowVDensity;
			else if (vdens > vmax + DensityTolerance)
				errcode = CheckDensityError.HighVDensity;
			else
			{
				GetHDensLimits(vdens, out hmin, out hmax);
				if (hdens < hmin - DensityTolerance)
					errcode = CheckDensityError.LowHDensity;
				else if (hdens > hmax + DensityTolerance)
					errcode = CheckDensityError.HighHDensity;
				else return true;
			}
			return false;
		}

		/// <summary>
		/// Проверка валидности плотностей
		/// </summary>
		public static bool CheckDensityLimitsStatic(ScanModeParams _ssd, out CheckDensityError errcode)
		{
			errcode = CheckDensityError.NoError;
			double hmin, hmax;
			double vmin, vmax;
			GetVDensLimitsStatic(_ssd.ConfigData.PointsRate, out vmin, out vmax);
			if(_ssd.VDens < vmin - DensityTolerance)
				errcode = CheckDensityError.LowVDensity;
			else if(_ssd.VDens > vmax + DensityTolerance)
				errcode = CheckDensityError.HighVDensity;
			else
			{
				GetHDensLimitsStatic(_ssd, out hmin, out hmax);
                if (_ssd.HDens < hmin - DensityTolerance)
					errcode = CheckDensityError.LowHDensity;
                else if (_ssd.HDens > hmax + DensityTolerance)
					errcode = CheckDensityError.HighHDensity;
				else return true;
			}
			return false;
		}

		/// <summary>
		/// Применить корректировку плотностей (блокировка превышения лимитов сканера)
		/// </summary>
		public void CorrectDens(bool qeq = false)
		{
		    CorrectDensity(qeq, m_dens.HDens, m_dens.VDens, out m_dens.HDens, out m_dens.VDens);
		}

        /// <summary>
        /// Corrects to scanner limits. Equal mode is used only when the equal-density window is
        /// non-empty; otherwise it falls through to independent clamping even if eqres was asked
        /// for.
        /// </summary>
        public bool CorrectDensity(bool eqres, double hres, double vres, out double newhres, out double newvres)
		{
			bool sdcorr = false;
            newhres = hres;
            newvres = vres;
			double hlim_low, hlim_hi;
			if(eqres && GetEqDensLimits(out hlim_low, out hlim_hi))
			{
				// A correction is reported when the two densities differ, because both outputs are
				// forced to the same value below.
				if(Math.Abs(vres-hres)>DensityTolerance) sdcorr = true;
				sdcorr = UpdateDensToLimit(hlim_low, hlim_hi, ref newhres) || sdcorr;
                newvres = newhres;
                return sdcorr;
			}
			// Неодинаковым плотностям - обновляем до ограничений.
			// Сначала вертикальную плотность, чтобы потом обновить горизонтальную
			GetVDensLimits(out hlim_low, out hlim_hi);
            sdcorr = UpdateDensToLimit(hlim_low, hlim_hi, ref newvres);
			GetHDensLimits(newvres, out hlim_low, out hlim_hi);
            // Returns true when either density was moved.
            if (!UpdateDensToLimit(hlim_low, hlim_hi, ref newhres)) return sdcorr;
			return true;
		}

		/// <summary>
		/// Clamps val into [a, b] with the shared tolerance, so a value within 0.01 outside a limit
		/// is left untouched; returns true only when val was actually moved.
		/// </summary>
		private bool UpdateDensToLimit(double a, double b, ref double val)
		{
			if(val < a - DensityTolerance) { val = a; return true; }
			else if(val > b + DensityTolerance) { val = b; return true; }
			return false;
		}

		/// <summary>
		/// Получить граничные значения для одинаковых по модулю горизонтальной и вертикальной плотностей
		/// </summary>
		/// <returns>true если плотности в этом случае можно прменять одновременно, false - если нет</returns>
		public static bool GetEqDensLimitsStatic(
            double pointsRate,
            out double DMin, out double DMax)
		{
            double a = (pointsRate * 1e6) / 360;
			double b = a/360;
			DMin = Math.Max(a/m_gsd.MaxVSpeed, Math.Sqrt(b/m_gsd.MaxHSpeed));
			DMax = Math.Min(a/m_gsd.MinVSpeed, Math.Sqrt(b/m_gsd.MinHSpeed));
			return (DMin<=DMax);
		}

        /// <summary>
		/// Попробовать применить корректировку плотностей (блокировка превышения лимитов сканера).
        /// В случае несоответствия загрузить новые установки в объект
		/// </summary>
            public static bool CorrectDensityStatic([NotNull] ref ScanModeParams _ssd)
		{
            double hd = _ssd.HDens;
            double vd = _ssd.VDens;
            double hres = hd;
            double vres = vd;
			bool sdcorr = false;
			double hlim_low, hlim_hi;
            GetVDensLimitsStatic(_ssd.ConfigData.PointsRate, out hlim_low, out hlim_hi);
            sdcorr = UpdateDensToLimitStatic(hlim_low, hlim_hi, ref vres);
            if (sdcorr)
                _ssd.VDens = vres;
			
			GetHDensLimitsStatic(_ssd, out hlim_low, out hlim_hi);
			sdcorr = UpdateDensToLimitStatic(hlim_low, hlim_hi, ref hres) || sdcorr;

            if (sdcorr)
            {
                _ssd.HDens = hres ;
                _ssd.VDens = vres;
            }
            return sdcorr;
		}


        public static bool UpdateDensToLimitStatic(double a, double b, ref double val)
        {
            if (val < a - DensityTolerance) { val = a; return true; }
            else if (val > b + DensityTolerance) { val = b; return true; }
            return false;
        }

		/// <summary>
		/// Обновить плотности из скорости, если такая задана через атрибут
		/// </summary>
		public void UpdateDensBySpeedStatic(ref ScanModeParams _ssd)
		{
			// One-shot conversion of stored speeds into densities; the flag is cleared so later
			// calls keep the densities.
			if(m_dens.SpeedSet)	// Определяем плотности по скорости
			{
                _ssd.VDens = (_ssd.ConfigData.PointsRate * 1e6) / 360 / m_dens.VSpeedSet;
                // HDens follows from VSpeed/360/HSpeed, the inverse of the HSpeed getter.
                _ssd.HDens = m_dens.VSpeedSet / 360 / m_dens.HSpeedSet;
				m_dens.SpeedSet = false;
			}
		}

		//----------------------------------------------------------------------
		/// <summary>
		///  Горизонтальная плотность, точек на объект
		/// </summary>
        public double HDens
        {
            // Горизонтальная разрешенная плотность
            get { return m_dens.HDens; }
            // Every set re-clamps both densities with independent limits, so the stored value may
            // differ from the one assigned.
            set { m_dens.HDens = value; CorrectDens(); }
        }

		/// <summary>
		///  Вертикальная плотность, точек на объект
		/// </summary>
        public double VDens
        {
            get { return m_dens.VDens; }
            set { m_dens.VDens = value; CorrectDens(); }
        }

		/// <summary>
		///  Плотность на мониторе камеры, точек на объект
		/// </summary>
        public double ImgDens
        {
            get { return m_dens.ImgDens; }
            set { m_dens.ImgDens = value; }
        }

        /// <summary>
        /// Горизонтальная скорость, градусов в секунду
        /// </summary>
        public double HSpeed
        {
            get { return VSpeed / 360 / m_dens.HDens; }
            // Uses the last speed set for VSpeed, not the current one; VSpeed must be set before
            // HSpeed for a consistent result. Zero gives an infinite density.
            set { m_dens.SpeedSet = true; m_dens.HSpeedSet = value; m_dens.HDens = m_dens.VSpeedSet / 360 / value; }
        }
        public static double GetHSpeed(ScanModeParams _cont)
        {
            return GetVSpeed(_cont) / 360 / _cont.HDens;
        }

        /// <summary>
        /// Вертикальная скорость, градусов в секунду
        /// </summary>
        public double VSpeed
        {
            // Zero VDens gives an infinite speed.
            get { return (m_crd.PointsRate * 1e6) / 360 / m_dens.VDens; }
            set { m_dens.SpeedSet = true; m_dens.VSpeedSet = value; m_dens.VDens = (m_crd.PointsRate * 1e6)/360/value; }
        }
        public static double GetVSpeed(ScanModeParams _cont)
        {
            return (_cont.ConfigData.PointsRate * 1e6) / 360 / _cont.VDens;
        }
        /// <summary>
		/// Обновить плотности из скорости, если такая задана через атрибут
		/// </summary>
		public void UpdateDensBySpeed()
        {
            if (m_dens.SpeedSet)	// Определяем плотности по скорости
            {
                m_dens.VDens = (m_crd.PointsRate * 1e6) / 360 / m_dens.VSpeedSet;
                m_dens.HDens = m_dens.VSpeedSet / 360/ m_dens.HSpeedSet;
                m_dens.SpeedSet = false;
            }
        }

        public double RawStreamSizePerDeg
        {
            // Bytes for one degree of pan: HDens columns per degree, each with 360·VDens points.
            get { return (m_dens.HDens * m_dens.VDens * 360 * m_crd.BytesPerPoint); }
        }
        public static double GetRawStreamSizePerDeg(ScanModeParams _cont)
        {
            return (_cont.HDens * _cont.VDens * 360 * _cont.ConfigData.BytesPerPoint);
        }

        /// <summary>
        /// Размер выходного файла в байтах (с учетом компрессии и числа проходов)
        /// </summary>
        public double CprFileSize
        {
            // Scale area (deg²) by 1/360 to match the per-degree stream, then apply compression
            // and the number of passes.
            get { return RawStreamSizePerDeg * TotalArea(m_areas) / 360.0 * m_crd.CompressCf * m_crd.NPass; }
        }
        public static double GetCprFileSize(ScanModeParams _cont, SphericalAreas _areas)
        {
            return GetRawStreamSizePerDeg(_cont) * TotalArea(_areas) / 360.0 * _cont.ConfigData.CompressCf * _cont.ConfigData.NPass;
        }


        public static double TotalPanSegments(List<double[]> _PanSegs)
        {
            return SphericalAreas.GetTotalPanAngle(_PanSegs);
        }
        /// <summary>
        /// Возвращает площадь сектора сферы, в котором осущ. сканирование (в град^2)
        /// </summary>
        public static double TotalArea(SphericalAreas _areas)
        {
            return SphericalAreas.GetTotalArea(_areas, m_sep.DMirrMargin, m_sep.MarkerHalfAngle);
        }



        public List<double[]> PanSegments
        {
            get
            {
                // Seconds needed to pan one degree is 1/HSpeed; 360·HSpeed is what is passed as
                // the base for the margin and minimum gap.
                double pantime = HSpeed * 360;
                // Output flag not used here.
                bool q;     // not parameter!
                return SphericalAreas.GetPanSegments(m_areas.m_PanSegs, pantime * m_sep.DPanMargin,
                    pantime * m_sep.DPanMinGap, out q);
            }
        }
        public static List<double[]> GetPanSegments(ScanModeParams _cont, SphericalAreas _areas)
        {
            double pantime = GetHSpeed(_cont) * 360;
            bool q;     // not parameter!
            return SphericalAreas.GetPanSegments(_areas.m_PanSegs, pantime * m_sep.DPanMargin,
                pantime * m_sep.DPanMinGap, out q);
        }

        public static double FOVSector(List<double[]> mPanSegs)
        {
            double s, e;
            SphericalAreas.GetPanRange(mPanSegs, out s, out e);
            return e - s;
        }
        /// <summary>
        /// Полное время сканирования
        /// </summary>
        public double Time
        {
            get
            {
                // Pan time plus a fixed cost per segment and per pass, all repeated for each pass.
                return (TotalPanSegments(m_areas.m_PanSegs) / 360.0 / HSpeed +		// Общее время сканирования по азимуту
                        PanSegments.Count * m_sep.TimePerSegment + 	// Время, ушедшее на сегментацию сканов
                        m_sep.TimePerPass) * NPass;			// Время подготовки к одному проходу
            }
        }

        public double GetTime(double _HAngle, int _NCam)
        {
            double t = Time;
            // The camera series time is added only when a photo series is taken before the scan.
            if (ScanCameraParams != null && ScanCameraParams.MakeSeriesBeforeScan)
            {
                var mbestangles = GetBestAngles(0, 0, Areas.GetRectangles(), 0, ScanCameraParams.ForceHorizontalStep ? ScanCameraParams.HorizontalStep : _HAngle);
                double tPan = 0.5;      // set and autofocus time
                double tFrame = 2.0;    //  time for 1 frame
                double tstep = 4.0;     // time of rotation
                double tExtra = 0;
                int Nexposures = 1;
                if (ScanCameraParams.CameraHDR)
                {
                    // With HDR each shot is repeated per listed exposure; empty entries from stray
                    // commas are not counted.
                    Nexposures = ScanCameraParams.CameraHDRExposures.Split(new char[] {','},StringSplitOptions.RemoveEmptyEntries).Length;
                    tExtra = 2;
                }
                // Example: 4 angles, NFrame 8, one camera, no HDR gives 4·((2+0.5·8)·1·1+4) = 40
                // s.
                double tCamera = mbestangles.Count*((tFrame + tPan*ScanCameraParams.NFrame)*_NCam*Nexposures + tstep + tExtra*_NCam); 
                t += tCamera;
            }
            return t;
        }
        public static double GetTime(ScanModeParams _cont, SphericalAreas _areas, double _HAngle, int _NCam)
        {
            double t = (TotalPanSegments(_areas.m_PanSegs) / 360 / GetHSpeed(_cont) +		// Общее время сканирования по азимуту
                        GetPanSegments(_cont, _areas).Count * m_sep.TimePerSegment + 	// Время, ушедшее на сегментацию сканов
                        m_sep.TimePerPass) * _cont.ConfigData.NPass;				        // Время подготовки к одному проходу
            if (_cont.ScanCameraParameters != null && _cont.ScanCameraParameters.MakeSeriesBeforeScan)
            {
                var mbestangles = GetBestAngles(0, 0, _areas.GetRectangles(), 0, _cont.ScanCameraParameters.ForceHorizontalStep ? _cont.ScanCameraParameters.HorizontalStep : _HAngle);
                double tPan = 0.5;      // set and autofocus time
                double tFrame = 2.0;    // time for 1 frame
                double tstep = 4.0;     // time of rotation
                double tExtra = 0;
                int Nexposures = 1;
                if (_cont.ScanCameraParameters.CameraHDR)
                {
                    Nexposures = _cont.ScanCameraParameters.CameraHDRExposures.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length;
                    tExtra = 2;
                }
                double tCamera = mbestangles.Count * ((tFrame + tPan * _cont.ScanCameraParameters.NFrame) * _NCam * Nexposures + tstep + tExtra * _NCam);
                t += tCamera;
            }
            return t;
        }

        /// <summary>
        /// Each area's mid-azimuth picks a 0 or 180 shift, and the start is normalised into [0,
        /// 360) before the shot angles are found; results are returned in [0, 360).
        /// </summary>
        static List<double> GetBestAngles(double pancurrent, double pantarget, double[][] areas, double DirAngle, double hstep)
        {
            List<double[]> vareas = new List<double[]>();
            foreach (double[] ar in areas)
            {
                double par = (ar[2] + ar[3]) / 2;
                double fsh = (par >= 0 && par < 180) ? 0 : 180;
                fsh -= DirAngle;
                fsh -= Math.Floor((ar[0] + fsh) / 360) * 360;
                vareas.Add(new double[2] { ar[0] + fsh, ar[1] + fsh });
            }
            var angles = FindAngles(vareas, hstep);
            var iangles = ImproveAngles(angles, pancurrent, pantarget);
            return iangles.ConvertAll<double>(delegate(double x) { return x - 360 * Math.Floor(x / 360); });
        }

        /// <summary>
        /// improve list of angles
        /// 1) make the last angle greater than first angle
        /// 2) reverse directing if needed
        /// </summary>
        /// <param name="angles"></param>
        /// <param name="StartPan"></param>
        /// <param name="EndPan"></param>
        /// <returns></returns>
        static List<double> ImproveAngles(List<double> angles, double StartPan, double EndPan)
        {
            int N = angles.Count;
            // The list spans at least half a turn, so it is rotated to start at the first angle
            // past StartPan+1, with wrapped entries raised by 360 to keep the list increasing.
            if (angles[N - 1] - angles[0] >= 180)
            {	// arrange order: the first is the closest to StartPan
                double s = StartPan + 1;
                if (s <= angles[N - 1] - 360) s += 360;
                if (s > angles[0] + 360) s -= 360;
                int ads = angles.FindIndex(delegate(double x) { return x >= s; });
                if (ads < 0) ads = N;
                List<double> p = new List<double>();
                for (int i = 0; i < N; i++)
                    p.Add(angles[(i + ads) % N] + (i < ads ? 360 : 0));
                angles = p;
            }
            double l1 = hdist(angles[0] - StartPan) + hdist(angles[N - 1] - EndPan);
            double l2 = hdist(angles[0] - EndPan) + hdist(angles[N - 1] - StartPan);
            // Reversed only when it saves more than 5 degrees of travel in total.
            if (l1 > l2 + 5) angles.Reverse();

            return angles;
        }

        /// <summary>
        /// Distance to the nearest multiple of 360; example: a = 350 gives 10.
        /// </summary>
        static double hdist(double a)
        {
            return Math.Abs(a - Math.Round(a / 360) * 360);
        }

        /// <summary>
        /// find "optimal" angles according to given segment list
        /// 1) find the range of segments, possibly more then one turn.
        /// 2) for each segment add as many angles as it is required by step hstep, but not less then 1.
        /// 3) first angle is 0 derived (no need)
        /// </summary>
        static List<double> FindAngles(List<double[]> Segments, double hstep)
        {
            // Sorts the caller's list in place.
            Segments.Sort(delegate(double[] a, double[] b) { return a[0].CompareTo(b[0]); });
            int N = Segments.Count;
            // The largest gap between covered ranges, including the wrap-around gap, is where the
            // shot sequence starts and ends.
            double max_gap = -1;
            double rN = Segments[0][1];
            int im = 0;
            for (int i = 1; i < N; i++)
            {
                double gap = Segments[i][0] - rN;
                rN = Math.Max(rN, Segments[i][1]);
                if (gap > max_gap)
                {
                    max_gap = gap;
                    im = i;
                }
            }
            double gapzero = Segments[0][0] + 360 - rN;
            if (gapzero > max_gap)
            {
                max_gap = gapzero;
                im = 0;
            }
            double chN = 0;

            List<double> angles = new List<double>();
            // No gap: the full circle is split evenly into ceil(360/hstep) shots.
            if (max_gap <= 0)
            {
                int cN = (int)Math.Ceiling(360 / hstep);
                for (int i = 0; i < cN; i++)
                    angles.Add(360.0 / cN * i + chN);
            }
            else
            {
                double first = Segments[im][0];
                double last = Segments[im][1];
                for (int j = 1; j < N; j++)
                {
                    double shift = 0;
                    int in1 = im + j;
                    if (in1 >= N)
                    {
                        in1 -= N;
                        shift = 360;
                    }
                    double first_in1 = Segments[in1][0] + shift;
                    double last_in1 = Segments[in1][1] + shift;

                    // Segments that start before the current group's stepped end are merged into
                    // it; otherwise the group gets its ca shots centred in equal parts.
                    int ca = (int)Math.Ceiling((last - first) / hstep);
                    double nl = first + ca * hstep;
                    if (first_in1 < nl)
                        last = Math.Max(last, last_in1);
                    else
                    {
                        double g = (last - first) / ca;
                        for (int c = 0; c < ca; c++)
                            angles.Add(first + (c + 0.5) * g + chN);

                        first = first_in1;
                        last = last_in1;
                    }
                }
                // A zero-width final group gives fi = 0 and 0/0 for fig; the loop then adds no
                // shots.
                int fi = (int)Math.Ceiling((last - first) / hstep);
                double fig = (last - first) / fi;
                for (int c = 0; c < fi; c++)
                    angles.Add(first + (c + 0.5) * fig + chN);
            }
            return angles;
        }


        /// <summary>
        /// Диапозоны, в котором необходимо провести изображения
        /// </summary>
        /// <param name="p0">Азимут начала</param>
        /// <param name="p1">Азимут конца</param>
        /// <param name="m0">Зенит начала</param>
        /// <param name="m1">Зенит конца</param>
        /// <returns>Сколько зарегистрированных зоны</returns>
        public static int GetPictureBounds(SphericalAreas _ma, double _hs, bool qmarg, out double p0, out double p1, out double m0, out double m1)
        {
            // The margin is limited to 1 degree.
            double panmargin = qmarg ? Math.Min(1, _hs * 360 * m_sep.DPanMargin) : 0;
            SphericalAreas.GetPanRange(_ma.m_PanSegs, out p0, out p1);
            p0 = p0 - panmargin;
            p1 = p1 + panmargin;
            return SphericalAreas.GetMirrorRange(_ma.m_Areas, out m0, out m1);
        }

        /// <summary>
        /// Размер записываемых данных в байтах
        /// </summary>
        public long DataLength
        {
            get { return (long)(TotalPanSegments(m_areas.m_PanSegs) * RawStreamSizePerDeg); }
        }

        /// <summary>
		/// Загрузка данных в секунду, максимальный битрейт, при котором работает сканирование (байт/сек)
		/// </summary>
		public double BytesPerSec
        {
            get { return m_crd.BytesPerPoint * m_crd.PointsRate * 1e6; }
        }

        public int VPoints(SphericalScanData _sd)
        {
            return (int)(360 * _sd.VDens);
        }

        public int NCoil(SphericalScanData _sd)
        {
            return (int)(TotalPanSegments(_sd.m_areas.m_PanSegs) * _sd.HDens);
        }

        public long NPoints(SphericalScanData _sd)
        {
            // Truncated to a whole count.
            return (long)(TotalArea(_sd.m_areas) * _sd.HDens * _sd.VDens);
        }

        public static long NPointsStatic(SphericalAreas _areas, ScanModeParams _cont)
        {
            double tr = TotalArea(_areas);
            return (long)(tr * _cont.HDens * _cont.VDens);
        }

        public int NPass
        {
            get { return m_crd.NPass; }
        }

        public uint DecimationFactor { get { return m_Decimation; } set { m_Decimation = value; } }

        private uint m_Decimation = 1;
        public int RTImageResolution = 8;
        public bool UseRTImageResolution;
        public int RTImageX, RTImageY;

        public ScanExtraParameters Extra { get { return m_sep; } }
        public PreviewMask m_Mask;


        public bool IsPreviewScan;

		/// <summary>
		/// Config data is set before any density call, since all limits read PointsRate from it.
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

        public bool UseAbsoluteAzimuth { get; set; }

        public bool UseFastScan { get; set; }

        /// <summary>
        /// If false then after sctanning the position of optical centers of rotation are left the same
        /// the next scan will start without CloseScanner(), OpenScanner() procedures
        /// </summary>
        public bool StopMirrorAfterScan { get; set; }

        public melvania.lib.Interfaces.CameraParams ScanCameraParams { get; set; }
    }


}

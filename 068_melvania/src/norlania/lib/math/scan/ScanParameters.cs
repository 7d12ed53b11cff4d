namespace norlania.lib.math.scan
{
    public class ConfigRelatedData
    {
        public string ConfigName = "StandardConfig_1pass_HQ";   // config name in PRV for parameter determination
        public int NPass = 1;               // количество проходов
        public double PointsRate = 0.208;   // Мгц
        public double BytesPerPoint = 21; // Байт точки
        /// <summary>
        /// Compression factor, e.g. 21 bytes per point at 0.208 MHz over 1.4 is about 3.1 MB/s.
        /// </summary>
        public double CompressCf = 1.4;
        public void SetData(ConfigModeParams _prm)
        {
            ConfigName = _prm.configName;
            NPass = _prm.NPass;
            PointsRate = _prm.PointsRate;
            CompressCf = _prm.CompressCf;
            BytesPerPoint = _prm.BytesPerPoint;
        }

    }
    public class ScanExtraParameters
    {
        #region scan parameters FIXED
        public double MarkerHalfAngle = 20;      // градусов
        // защитные промежутки для отстройки
        public double DPanMargin = 1;            // mm
        public double DPanMinGap = 10;           // mm
        public double DMirrMargin = 3;           // mm
        public double TimePerSegment = 14;     // Время на сращивание сегментов (мс)
        public double TimePerPass = 10;      // Время на смену направления (мс)
        #endregion

    }
    public class ScanDensity
    {
        #region scan speed/density
        /// <summary>
        /// Selects which pair is used: the speed fields when true, the density fields when false.
        /// </summary>
        public bool SpeedSet;        // true - set by speed, false - set by step
        public double HDens = 30;    // dots (cells) per mm
        public double VDens = 30;    // dots (cells) per mm
        public double ImgDens = 30;  // dots (pixels) per mm
        public double VSpeedSet = 20;
        public double HSpeedSet = 2e-3;
        #endregion

    }
    public class ScanRegion
    {
        public double Left;
        public double Right;
        public double Bottom;
        public double Top;
        public ScanRegion()
        {
        }
        // ReSharper disable once InconsistentNaming
        public ScanRegion(double _left, double _right, double _bottom, double _top)
        {
            Left = _left;
            Right = _right;
            Bottom = _bottom;
            Top = _top;
        }
    }
}

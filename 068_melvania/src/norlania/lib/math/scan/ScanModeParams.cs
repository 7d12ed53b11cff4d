namespace norlania.lib.math.scan
{
    using System.Runtime.Serialization;
    using melvania.lib.Interfaces;
    using JetBrains.Annotations;

    [DataContract]
    // ReSharper disable once InconsistentNaming
    public class ScanModeParams
    {
        [DataMember] public bool IsPreview { get; set; }
        /// <summary>Имя режима для пользователя</summary>
        [DataMember] public string UserModeName { get; set; }
        /// <summary>Название для разработчиков</summary>
        [DataMember] public string UserModeKey { get; set; }
        [DataMember] public double HDens { get; set; }
        [DataMember] public double VDens { get; set; }
        [DataMember] public ConfigModeParams ConfigData { get; set; }
        [DataMember] public string ConfigurationName { get; set; } // это из OpModes.OpMode[].ConfigurationName
        [DataMember] public bool SavePrecomputedStream { get; set; }
        /// <summary>
        /// 0 - LeftX
        /// 1 - RightX
        /// 2 - TopY
        /// 3 - BottomY
        /// </summary>
        private double[] m_ScanRegion;

        [DataMember]
        public double[] ScanRegions {
            get => m_ScanRegion;
            set => m_ScanRegion = value;
        }

        [DataMember]
        public bool AllowToTakeColor { get; set; } = false;

        [DataMember]
        public CameraParams ScanCameraParameters { get; set; } //параметры камеры для сканирования с цветом.

        /// <summary>
        /// Обезопашивает клонирование параметров режима для регистрации из-за инвалидации этих полей. ReSharper 2021-04-09
        /// </summary>
        /// <param name="_curScan"></param>
        /// <param name="_in"></param>
        /// <returns></returns>
        [NotNull]
        public static ScanModeParams CloneScanModeParams([NotNull] ScanModeParams _curScan, [NotNull] ScanModeParams _in)
        {
            // The new object starts from the current scan when given, otherwise from the input;
            // only density, preview flag and name come from _in.
            var _sti = _curScan != null ? _curScan.Clone() : _in.Clone();
            _sti.HDens = _in.HDens;
            _sti.VDens = _in.VDens;
            _sti.IsPreview = _in.IsPreview;
            _sti.UserModeName = _in.UserModeName;

            return _sti;
        }
        /// <summary>
        /// Глубокое клонирование параметров сканирования. ReSharper 2021-04-09.
        /// </summary>
        /// <returns></returns>
        [NotNull]
        public ScanModeParams Clone()
        {
            // MemberwiseClone shares reference fields, so the region array and camera parameters
            // are copied separately below.
            var _smp = (ScanModeParams)this.MemberwiseClone();
            if (ScanRegions != null) _smp.ScanRegions = (double[])this.ScanRegions.Clone();
            // ConfigData stays shared between the copy and the source.
            _smp.ConfigData = ConfigData;
            if (ScanCameraParameters != null) _smp.ScanCameraParameters = ScanCameraParameters.Clone();

            return _smp;
        }
    }
}

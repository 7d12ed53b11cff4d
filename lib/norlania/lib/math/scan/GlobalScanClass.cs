/*
 * Holds plain data for scanning: default limits, densities, margins, configuration figures and
 * region bounds. It also holds ScanModeParams, a data-contract type describing one scan mode.
 * ScanModeParams can copy itself with its own region array and a cloned camera object while
 * sharing its configuration data. CloneScanModeParams builds a new mode from an existing one,
 * taking a few values from a request.
 */
namespace norlania.lib.math.scan
{
    using System.Runtime.Serialization;

    public class GlobalScannerData
    {
        public double FCrystal = 250.0;
        public double MaxHSpeed = 0.07;
        public double MaxVSpeed = 30.0;
        public double MinHSpeed = 1E-05;
        public double MinVSpeed = 6.7;
        public string ScannerId = "0";
        public const double TEncoderMax = 500.0;
        public const double TEncoderMin = 50.0;
    }

    [DataContract]
    public class ScanModeParams
    {
        public ScanModeParams Clone()
        {
            // MemberwiseClone copies every field shallowly; the steps below then give the copy its
            // own region array and the result of Clone() on the camera parameters.
            ScanModeParams target = (ScanModeParams)base.MemberwiseClone();
            if (this.ScanRegions != null)
            {
                target.ScanRegions = (double[])this.ScanRegions.Clone();
            }
            // ConfigData stays a reference shared with the source object.
            target.ConfigData = this.ConfigData;
            if (this.ScanCameraParameters != null)
            {
                target.ScanCameraParameters = this.ScanCameraParameters.Clone();
            }
            return target;
        }

        [DataMember]
        public bool AllowToTakeColor { get; set; }

        [DataMember]
        public ConfigModeParams ConfigData { get; set; }

        [DataMember]
        public string ConfigurationName { get; set; }

        [DataMember]
        public double HDens { get; set; }

        [DataMember]
        public bool IsPreview { get; set; }

        [DataMember]
        public melvania.lib.Interfaces.CameraParams ScanCameraParameters { get; set; }

        [DataMember]
        public bool SavePrecomputedStream { get; set; }

        [DataMember]
        public double VDens { get; set; }

        [DataMember]
        public string UserModeName { get; set; }

        /// <summary>
        /// _in must not be null. If _curScan is given, it supplies every value except the four
        /// copied from _in; for example, a current mode with HDens 30 and a request with HDens 60
        /// yields a copy of the current mode with HDens 60.
        /// </summary>
        public static ScanModeParams CloneScanModeParams(ScanModeParams _curScan, ScanModeParams _in)
        {
            ScanModeParams params3;
            if (_curScan != null)
            {
                params3 = _curScan.Clone();
            }
            else
            {
                params3 = _in.Clone();
            }
            params3.HDens = _in.HDens;
            params3.VDens = _in.VDens;
            params3.IsPreview = _in.IsPreview;
            params3.UserModeName = _in.UserModeName;
            return params3;
        }
        [DataMember]
        public double[] ScanRegions
        {
            get
            {
                return this.m_ScanRegion;
            }
            set
            {
                this.m_ScanRegion = value;
            }
        }

        [DataMember]
        public string UserModeKey { get; set; }
        /// <summary>
        /// m_ScanRegion backs ScanRegions; the data-contract attribute is on the property, so
        /// serialization goes through it.
        /// </summary>
        private double[] m_ScanRegion;
    }

    public class ConfigRelatedData
    {
        public double BytesPerPoint = 21.0;
        public double CompressCf = 1.4;
        public string ConfigName = "StandardConfig_1pass_HQ";
        public int NPass = 1;
        public double PointsRate = 0.208;

        public void SetData(ConfigModeParams _prm)
        {
            // Copies five values from the given configuration, overwriting the defaults above;
            // _prm must not be null.
            this.ConfigName = _prm.configName;
            this.NPass = _prm.NPass;
            this.PointsRate = _prm.PointsRate;
            this.CompressCf = _prm.CompressCf;
            this.BytesPerPoint = _prm.BytesPerPoint;
        }
    }

    public class ScanExtraParameters
    {
        public double DMirrMargin = 3.0;
        public double DPanMargin = 1.0;
        public double DPanMinGap = 10.0;
        public double MarkerHalfAngle = 20.0;
        public double TimePerPass = 10.0;
        public double TimePerSegment = 14.0;
    }

    public class ScanDensity
    {
        public double HDens = 30.0;
        public double HSpeedSet = 0.002;
        public double ImgDens = 30.0;
        public bool SpeedSet;
        public double VDens = 30.0;
        public double VSpeedSet = 20.0;
    }

    public class ScanRegion
    {
        public double Bottom;
        public double Left;
        public double Right;
        public double Top;

        public ScanRegion()
        {
        }

        /// <summary>
        /// Arguments come in left, right, bottom, top order, which differs from the field order.
        /// </summary>
        public ScanRegion(double _left, double _right, double _bottom, double _top)
        {
            this.Left = _left;
            this.Right = _right;
            this.Bottom = _bottom;
            this.Top = _top;
        }
    }
}

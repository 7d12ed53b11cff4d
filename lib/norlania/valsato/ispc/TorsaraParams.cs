/*
 * Serializable bundle of everything one scan needs: file name, converter string, scan mode,
 * scanner options, camera options, battery warning time and raw XML preferences. DeepCopy produces
 * an instance whose nested option objects and byte array are not shared with the source.
 * CreateDefaultParams builds the standard starting set.
 */
using System.Runtime.Serialization;
using norlania.lib.math.scan;
using melvania.lib.Interfaces;
using JetBrains.Annotations;

namespace norlania.valsato.ispc
{
    [DataContract]
    public class TorsaraParams : ITorsaraParams, IParamsScan
    {
        public TorsaraParams() { }

        [DataMember]
        public long TimeStampLastModified { get; set; }

        [DataMember]
        public bool ParametersInitialized { get; set; }

        [DataMember]
        public string ScanFileName { get; set; }

        [DataMember]
        public string ConverterString { get; set; }

        [DataMember]
        public ScanModeParams ScanParams { get; set; } // Calibration and scan settings

        [DataMember]
        public ScanOptions SecondaryOptions { get; set; }// Scanner settings

        [DataMember]
        public CameraParams CameraOptions { get; set; }// Camera settings

        [DataMember]
        public double BatteryWarningTime { get; set; }

        [DataMember]
        public byte[] XmlPrefs { get; set; }

        /// <summary>
        /// MemberwiseClone copies the value members and the references. The nested objects are then
        /// replaced with their own Clone results, so changes to the copy do not reach the original.
        /// Null members stay null, and since strings are immutable, sharing their references is
        /// enough.
        /// </summary>
        public TorsaraParams DeepCopy()
        {
            var result = (TorsaraParams)MemberwiseClone();

            if (ScanFileName != null)
                result.ScanFileName = (string)ScanFileName.Clone();
            if (SecondaryOptions != null)
                result.SecondaryOptions = SecondaryOptions.Clone();
            if (ScanParams != null)
                result.ScanParams = ScanParams.Clone();
            if (CameraOptions != null)
                result.CameraOptions = CameraOptions.Clone();
            // Cloning a byte array gives a separate buffer with the same bytes.
            if (XmlPrefs != null)
                result.XmlPrefs = (byte[])XmlPrefs.Clone();

            result.ConverterString = ConverterString;

            return result;
        }

        /// <summary>
        /// Returns default parameters for a scan.
        /// </summary>
        /// <returns></returns>
        [NotNull]
        public static TorsaraParams CreateDefaultParams()
        {
            // Members not set here keep their defaults: BatteryWarningTime 0,
            // ParametersInitialized false, TimeStampLastModified 0, and ConverterString and
            // XmlPrefs null. Scan regions cover the full volume, with 30.0 for both densities.
            var result = new TorsaraParams
            {
                ScanFileName = "scan.c3d",
                ScanParams = new ScanModeParams
                {
                    HDens = 30.0,
                    VDens = 30.0,
                    ConfigurationName = "StandardConfiguration_1pass_HQ",
                    ScanRegions = ZPolygon.FromFullVolume().ToArray(),
                    IsPreview = false,
                    UserModeKey = "Normal",
                    UserModeName = "Normal",
                    SavePrecomputedStream = false,

                },
                SecondaryOptions = new ScanOptions
                {
                    DeletePreview = true,
                    DetailedLog = false,
                    FansOn = true,
                    ForceFindZero = false,
                    MirrorDown = false,
                    PanCur = false,
                    CalibrationType = "ONCE",
                    PreviewCalibrationType = "",
                    PreviewAutoExport = true,
                    PanRet = true,
                    InsertDate = true,
                },
                CameraOptions = new CameraParams
                {
                    TWait = 3,
                    MakeSeriesBeforeScan = false,
                }
            };
            return result;
        }
    }
}

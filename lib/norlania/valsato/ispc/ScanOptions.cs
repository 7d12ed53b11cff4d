/*
 * Serializable set of scanner and preview switches carried inside TorsaraParams; two small
 * interfaces each expose a subset of the same properties.
 */
using System.Runtime.Serialization;

namespace norlania.valsato.ispc
{
    [DataContract]
    /// <summary>
    /// Model Parameters etc.
    /// </summary>
    public class ScanOptions : IScanOptions, IParamsModelBase, IPreviewParameters
    {
        [DataMember]
        public bool DetailedLog { get; set; }
        [DataMember]
        public bool SoundOn { get; set; }
        [DataMember]
        public int ScanDelay { get; set; }
        [DataMember]
        public bool ScanDelayOn { get; set; }
        [DataMember]
        public bool FansOn { get; set; }
        [DataMember]
        public bool MirrorDown { get; set; }
        [DataMember]
        public bool IgnoreCameraError { get; set; }
        [DataMember]
        public bool PanRet { get; set; }
        [DataMember]
        public bool PanCur { get; set; }
        [DataMember]
        public bool ForceFindZero { get; set; }

        [DataMember]
        public string CalibrationType { get; set; }
        [DataMember]
        public string PreviewCalibrationType { get; set; }
        [DataMember]
        public bool PreviewAutoExport { get; set; }
        [DataMember]
        public bool DeletePreview { get; set; }
        [DataMember]
        public bool InsertDate { get; set; }

        /// <summary>
        /// The shallow copy is independent of the source because every member is a bool, an int or
        /// an immutable string.
        /// </summary>
        public ScanOptions Clone()
        {
            return (ScanOptions)MemberwiseClone();
        }
    }

    /// <summary>
    /// Subset of the ScanOptions flags for logging, sound, mirror and camera-error handling;
    /// ScanOptions implements it through its own properties.
    /// </summary>
    public interface IParamsModelBase
    {
        bool DetailedLog { get; set; }
        bool SoundOn { get; set; }
        bool MirrorDown { get; set; }
        bool IgnoreCameraError { get; set; }
    }

    /// <summary>
    /// Only the preview export and deletion flags.
    /// </summary>
    public interface IPreviewParameters
    {
        bool PreviewAutoExport { get; set; }
        bool DeletePreview { get; set; }
    }
}

using System;
using System.Management;
using System.Xml;
using System.Xml.Serialization;
namespace melvania.lib.RelPRVClasses
{






    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class EncoderCorrTableType  {
        
        private int nPointsField;
        
        private string[] textField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NPoints {
            get {
                return this.nPointsField;
            }
            set {
                this.nPointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute(DataType="integer")]
        public string[] Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class ReflectiveMarkerType  {
        
        private string reflectiveMarker_AmplitudeField;
        
        private double reflectiveMarker_DistanceField;
        
        private string reflectiveMarker_PositionField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string ReflectiveMarker_Amplitude {
            get {
                return this.reflectiveMarker_AmplitudeField;
            }
            set {
                this.reflectiveMarker_AmplitudeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double ReflectiveMarker_Distance {
            get {
                return this.reflectiveMarker_DistanceField;
            }
            set {
                this.reflectiveMarker_DistanceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string ReflectiveMarker_Position {
            get {
                return this.reflectiveMarker_PositionField;
            }
            set {
                this.reflectiveMarker_PositionField = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="C.MirrorType", Namespace="corr")]
    public class CMirrorType  {
        
        private double sAXField;
        
        private bool sAXFieldSpecified;
        
        private double sRayDirXField;
        
        private bool sRayDirXFieldSpecified;
        
        private double sRayDirYField;
        
        private bool sRayDirYFieldSpecified;
        
        private double sMirrorAngleField;
        
        private bool sMirrorAngleFieldSpecified;
        
        private double sMirrorAxisAngleField;
        
        private bool sMirrorAxisAngleFieldSpecified;
        
        private double sMirrorPrecField;
        
        private bool sMirrorPrecFieldSpecified;
        
        private string sMarkerAnglesField;
        
        private double aXRField;
        
        private bool aXRFieldSpecified;
        
        private double rayDirXField;
        
        private bool rayDirXFieldSpecified;
        
        private double rayDirYField;
        
        private bool rayDirYFieldSpecified;
        
        private double mirrorAngleField;
        
        private bool mirrorAngleFieldSpecified;
        
        private double mirrorAxisAngleField;
        
        private bool mirrorAxisAngleFieldSpecified;
        
        private string markerAnglesField;
        
        private double mirrorAxisShiftField;
        
        private int rayShiftXField;
        
        private int rayShiftYField;
        
        private int mirrorPosField;
        
        public CMirrorType() {
            this.mirrorAxisShiftField = 0;
            this.rayShiftXField = 0;
            this.rayShiftYField = 0;
            this.mirrorPosField = 0;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double SAX {
            get {
                return this.sAXField;
            }
            set {
                this.sAXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SAXSpecified {
            get {
                return this.sAXFieldSpecified;
            }
            set {
                this.sAXFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double SRayDirX {
            get {
                return this.sRayDirXField;
            }
            set {
                this.sRayDirXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SRayDirXSpecified {
            get {
                return this.sRayDirXFieldSpecified;
            }
            set {
                this.sRayDirXFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double SRayDirY {
            get {
                return this.sRayDirYField;
            }
            set {
                this.sRayDirYField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SRayDirYSpecified {
            get {
                return this.sRayDirYFieldSpecified;
            }
            set {
                this.sRayDirYFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double SMirrorAngle {
            get {
                return this.sMirrorAngleField;
            }
            set {
                this.sMirrorAngleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SMirrorAngleSpecified {
            get {
                return this.sMirrorAngleFieldSpecified;
            }
            set {
                this.sMirrorAngleFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double SMirrorAxisAngle {
            get {
                return this.sMirrorAxisAngleField;
            }
            set {
                this.sMirrorAxisAngleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SMirrorAxisAngleSpecified {
            get {
                return this.sMirrorAxisAngleFieldSpecified;
            }
            set {
                this.sMirrorAxisAngleFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double SMirrorPrec {
            get {
                return this.sMirrorPrecField;
            }
            set {
                this.sMirrorPrecField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SMirrorPrecSpecified {
            get {
                return this.sMirrorPrecFieldSpecified;
            }
            set {
                this.sMirrorPrecFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SMarkerAngles {
            get {
                return this.sMarkerAnglesField;
            }
            set {
                this.sMarkerAnglesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double AXR {
            get {
                return this.aXRField;
            }
            set {
                this.aXRField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AXRSpecified {
            get {
                return this.aXRFieldSpecified;
            }
            set {
                this.aXRFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double RayDirX {
            get {
                return this.rayDirXField;
            }
            set {
                this.rayDirXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RayDirXSpecified {
            get {
                return this.rayDirXFieldSpecified;
            }
            set {
                this.rayDirXFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double RayDirY {
            get {
                return this.rayDirYField;
            }
            set {
                this.rayDirYField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RayDirYSpecified {
            get {
                return this.rayDirYFieldSpecified;
            }
            set {
                this.rayDirYFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MirrorAngle {
            get {
                return this.mirrorAngleField;
            }
            set {
                this.mirrorAngleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MirrorAngleSpecified {
            get {
                return this.mirrorAngleFieldSpecified;
            }
            set {
                this.mirrorAngleFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MirrorAxisAngle {
            get {
                return this.mirrorAxisAngleField;
            }
            set {
                this.mirrorAxisAngleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MirrorAxisAngleSpecified {
            get {
                return this.mirrorAxisAngleFieldSpecified;
            }
            set {
                this.mirrorAxisAngleFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MarkerAngles {
            get {
                return this.markerAnglesField;
            }
            set {
                this.markerAnglesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0D)]
        public double MirrorAxisShift {
            get {
                return this.mirrorAxisShiftField;
            }
            set {
                this.mirrorAxisShiftField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int RayShiftX {
            get {
                return this.rayShiftXField;
            }
            set {
                this.rayShiftXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int RayShiftY {
            get {
                return this.rayShiftYField;
            }
            set {
                this.rayShiftYField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int MirrorPos {
            get {
                return this.mirrorPosField;
            }
            set {
                this.mirrorPosField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class SphericalDeflectionSystemType  {
        
        private CMirrorType cMirrorField;
        
        private ReflectiveMarkerType reflectiveMarkerField;
        
        private string fourierField;
        
        private string fourierPanField;
        
        private EncoderCorrTableType mirrorEncoderCorrTableField;
        
        private EncoderCorrTableType panEncoderCorrTableField;
        
        private OpticsType opticsField;
        
        private double panEncoderCoeffField;
        
        private bool panInvertedField;
        
        private bool mirrorInvertedField;
        
        private int panXorFlagField;
        
        private int mirrorXorFlagField;
        
        public SphericalDeflectionSystemType() {
            this.mirrorInvertedField = false;
            this.panXorFlagField = 0;
            this.mirrorXorFlagField = 0;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("C.Mirror")]
        public CMirrorType CMirror {
            get {
                return this.cMirrorField;
            }
            set {
                this.cMirrorField = value;
            }
        }
        
        /// <remarks/>
        public ReflectiveMarkerType ReflectiveMarker {
            get {
                return this.reflectiveMarkerField;
            }
            set {
                this.reflectiveMarkerField = value;
            }
        }
        
        /// <remarks/>
        public string Fourier {
            get {
                return this.fourierField;
            }
            set {
                this.fourierField = value;
            }
        }
        
        /// <remarks/>
        public string FourierPan {
            get {
                return this.fourierPanField;
            }
            set {
                this.fourierPanField = value;
            }
        }
        
        /// <remarks/>
        public EncoderCorrTableType MirrorEncoderCorrTable {
            get {
                return this.mirrorEncoderCorrTableField;
            }
            set {
                this.mirrorEncoderCorrTableField = value;
            }
        }
        
        /// <remarks/>
        public EncoderCorrTableType PanEncoderCorrTable {
            get {
                return this.panEncoderCorrTableField;
            }
            set {
                this.panEncoderCorrTableField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public OpticsType Optics {
            get {
                return this.opticsField;
            }
            set {
                this.opticsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double PanEncoderCoeff {
            get {
                return this.panEncoderCoeffField;
            }
            set {
                this.panEncoderCoeffField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PanInverted {
            get {
                return this.panInvertedField;
            }
            set {
                this.panInvertedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool MirrorInverted {
            get {
                return this.mirrorInvertedField;
            }
            set {
                this.mirrorInvertedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int PanXorFlag {
            get {
                return this.panXorFlagField;
            }
            set {
                this.panXorFlagField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int MirrorXorFlag {
            get {
                return this.mirrorXorFlagField;
            }
            set {
                this.mirrorXorFlagField = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="C.ExtraFreqInfoType", Namespace="corr")]
    public class CExtraFreqInfoType  {
        
        private double maxXTalkField;
        
        private int xorFlagField;
        
        private string freqTypeKeyField;
        
        private string opModeKeyField;
        
        public CExtraFreqInfoType() {
            this.maxXTalkField = 50;
            this.xorFlagField = 0;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(50D)]
        public double MaxXTalk {
            get {
                return this.maxXTalkField;
            }
            set {
                this.maxXTalkField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int XorFlag {
            get {
                return this.xorFlagField;
            }
            set {
                this.xorFlagField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="C.PhaseInfoType", Namespace="corr")]
    public class CPhaseInfoType  {
        
        private int phZField;
        
        private string freqTypeKeyField;
        
        private string opModeKeyField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PhZ {
            get {
                return this.phZField;
            }
            set {
                this.phZField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="C.OptXTalkType", Namespace="corr")]
    public class COptXTalkType  {
        
        private double optXTXField;
        
        private bool optXTXFieldSpecified;
        
        private double optXTYField;
        
        private bool optXTYFieldSpecified;
        
        private double backXTXField;
        
        private double backXTYField;
        
        private string freqTypeKeyField;
        
        private string opModeKeyField;
        
        public COptXTalkType() {
            this.backXTXField = 0;
            this.backXTYField = 0;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double OptXTX {
            get {
                return this.optXTXField;
            }
            set {
                this.optXTXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OptXTXSpecified {
            get {
                return this.optXTXFieldSpecified;
            }
            set {
                this.optXTXFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double OptXTY {
            get {
                return this.optXTYField;
            }
            set {
                this.optXTYField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OptXTYSpecified {
            get {
                return this.optXTYFieldSpecified;
            }
            set {
                this.optXTYFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0D)]
        public double BackXTX {
            get {
                return this.backXTXField;
            }
            set {
                this.backXTXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0D)]
        public double BackXTY {
            get {
                return this.backXTYField;
            }
            set {
                this.backXTYField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="C.MarkerDataType", Namespace="corr")]
    public class CMarkerDataType  {
        
        private double[] markerDataField;
        
        private double[] rMCorrAField;
        
        private double[] rMCorrTRCField;
        
        private string freqTypeKeyField;
        
        private string opModeKeyField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] MarkerData {
            get {
                return this.markerDataField;
            }
            set {
                this.markerDataField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] RMCorrA {
            get {
                return this.rMCorrAField;
            }
            set {
                this.rMCorrAField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] RMCorrTRC {
            get {
                return this.rMCorrTRCField;
            }
            set {
                this.rMCorrTRCField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="C.LTempReceiverType", Namespace="corr")]
    public class CLTempReceiverType  {
        
        private double[] lTempReceiverField;
        
        private string freqTypeKeyField;
        
        private string opModeKeyField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] LTempReceiver {
            get {
                return this.lTempReceiverField;
            }
            set {
                this.lTempReceiverField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
    }

}

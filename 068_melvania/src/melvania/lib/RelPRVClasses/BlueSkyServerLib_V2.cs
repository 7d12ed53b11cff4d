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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBOlympusCameraType  {
        
        private string typeField;
        
        private string nameField;
        
        private double hAngleField;
        
        private double dirAngleField;
        
        public FBOlympusCameraType() {
            this.dirAngleField = 0;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HAngle {
            get {
                return this.hAngleField;
            }
            set {
                this.hAngleField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0D)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double DirAngle {
            get {
                return this.dirAngleField;
            }
            set {
                this.dirAngleField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBTmlActivatorType  {
        
        private bool enabledField;
        
        private bool enabledFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnabledSpecified {
            get {
                return this.enabledFieldSpecified;
            }
            set {
                this.enabledFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBFreqType  {
        
        private bool enabledField;
        
        private bool enabledFieldSpecified;
        
        private double dfField;
        
        private bool dfFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnabledSpecified {
            get {
                return this.enabledFieldSpecified;
            }
            set {
                this.enabledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double DF {
            get {
                return this.dfField;
            }
            set {
                this.dfField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DFSpecified {
            get {
                return this.dfFieldSpecified;
            }
            set {
                this.dfFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class HVParametersType  {
        
        private double hV_AField;
        
        private double hV_BField;
        
        private double hV_T0Field;
        
        private int hV_V0Field;
        
        private string opModeKeyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HV_A {
            get {
                return this.hV_AField;
            }
            set {
                this.hV_AField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HV_B {
            get {
                return this.hV_BField;
            }
            set {
                this.hV_BField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HV_T0 {
            get {
                return this.hV_T0Field;
            }
            set {
                this.hV_T0Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int HV_V0 {
            get {
                return this.hV_V0Field;
            }
            set {
                this.hV_V0Field = value;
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class HVCorrectionPCType  {
        
        private HVParametersType[] parametersField;
        
        private bool enabledField;
        
        private bool enabledFieldSpecified;
        
        private bool autoField;
        
        private bool autoFieldSpecified;
        
        private bool hasAutoModeField;
        
        private bool hasAutoModeFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Parameters")]
        public HVParametersType[] Parameters {
            get {
                return this.parametersField;
            }
            set {
                this.parametersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnabledSpecified {
            get {
                return this.enabledFieldSpecified;
            }
            set {
                this.enabledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Auto {
            get {
                return this.autoField;
            }
            set {
                this.autoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoSpecified {
            get {
                return this.autoFieldSpecified;
            }
            set {
                this.autoFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HasAutoMode {
            get {
                return this.hasAutoModeField;
            }
            set {
                this.hasAutoModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasAutoModeSpecified {
            get {
                return this.hasAutoModeFieldSpecified;
            }
            set {
                this.hasAutoModeFieldSpecified = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class CBUSModuleType  {
        
        private ProcessorsType processorsField;
        
        private ModuleNameType nAMEField;
        
        private SynthTypes fS_TypeField;
        
        private bool fS_TypeFieldSpecified;
        
        private string mODULE_DESCRField;
        
        private string mODULE_IDField;
        
        private int hWModifyNField;
        
        private bool hWModifyNFieldSpecified;
        
        private int mODULE_SNField;
        
        private bool mODULE_SNFieldSpecified;
        
        private int mODULE_VERField;
        
        private bool mODULE_VERFieldSpecified;
        
        private MODULE_STRUCTURE_Type mODULE_STRUCTUREField;
        
        private bool mODULE_STRUCTUREFieldSpecified;
        
        private MODULE_PROTOCOL_Type mODULE_PROTOCOLField;
        
        private bool mODULE_PROTOCOLFieldSpecified;
        
        /// <remarks/>
        public ProcessorsType Processors {
            get {
                return this.processorsField;
            }
            set {
                this.processorsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ModuleNameType NAME {
            get {
                return this.nAMEField;
            }
            set {
                this.nAMEField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SynthTypes FS_Type {
            get {
                return this.fS_TypeField;
            }
            set {
                this.fS_TypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FS_TypeSpecified {
            get {
                return this.fS_TypeFieldSpecified;
            }
            set {
                this.fS_TypeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MODULE_DESCR {
            get {
                return this.mODULE_DESCRField;
            }
            set {
                this.mODULE_DESCRField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MODULE_ID {
            get {
                return this.mODULE_IDField;
            }
            set {
                this.mODULE_IDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int HWModifyN {
            get {
                return this.hWModifyNField;
            }
            set {
                this.hWModifyNField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HWModifyNSpecified {
            get {
                return this.hWModifyNFieldSpecified;
            }
            set {
                this.hWModifyNFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MODULE_SN {
            get {
                return this.mODULE_SNField;
            }
            set {
                this.mODULE_SNField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MODULE_SNSpecified {
            get {
                return this.mODULE_SNFieldSpecified;
            }
            set {
                this.mODULE_SNFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MODULE_VER {
            get {
                return this.mODULE_VERField;
            }
            set {
                this.mODULE_VERField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MODULE_VERSpecified {
            get {
                return this.mODULE_VERFieldSpecified;
            }
            set {
                this.mODULE_VERFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public MODULE_STRUCTURE_Type MODULE_STRUCTURE {
            get {
                return this.mODULE_STRUCTUREField;
            }
            set {
                this.mODULE_STRUCTUREField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MODULE_STRUCTURESpecified {
            get {
                return this.mODULE_STRUCTUREFieldSpecified;
            }
            set {
                this.mODULE_STRUCTUREFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public MODULE_PROTOCOL_Type MODULE_PROTOCOL {
            get {
                return this.mODULE_PROTOCOLField;
            }
            set {
                this.mODULE_PROTOCOLField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MODULE_PROTOCOLSpecified {
            get {
                return this.mODULE_PROTOCOLFieldSpecified;
            }
            set {
                this.mODULE_PROTOCOLFieldSpecified = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class CameraType  {
        
        private object itemField;
        
        private ItemChoiceType itemElementNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FBOlympusHWSwitchBt22", typeof(FBOlympusCameraType))]
        [System.Xml.Serialization.XmlElementAttribute("FBBlueFox3CameraSet", typeof(FBBlueFox3CameraSetType))]
        [System.Xml.Serialization.XmlElementAttribute("FBDMMCameraSet", typeof(FBDMMCameraSetType))]
        [System.Xml.Serialization.XmlElementAttribute("FbOlympusHwSwitch", typeof(FBOlympusCameraType))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class CameraParamsType  {
        
        private double[] positionField;
        
        private double[] parametersField;
        
        private string idField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] Position {
            get {
                return this.positionField;
            }
            set {
                this.positionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] Parameters {
            get {
                return this.parametersField;
            }
            set {
                this.parametersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class TiltSensorType  {
        
        private double coeffXField;
        
        private double coeffYField;
        
        private double angleXField;
        
        private double angleYField;
        
        private double delayField;
        
        private string tCorrField;
        
        public TiltSensorType() {
            this.delayField = 0;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double CoeffX {
            get {
                return this.coeffXField;
            }
            set {
                this.coeffXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double CoeffY {
            get {
                return this.coeffYField;
            }
            set {
                this.coeffYField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double AngleX {
            get {
                return this.angleXField;
            }
            set {
                this.angleXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double AngleY {
            get {
                return this.angleYField;
            }
            set {
                this.angleYField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0D)]
        public double Delay {
            get {
                return this.delayField;
            }
            set {
                this.delayField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TCorr {
            get {
                return this.tCorrField;
            }
            set {
                this.tCorrField = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class DelayInfoType  {
        
        private double absDelayField;
        
        private double coeffDelayField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double AbsDelay {
            get {
                return this.absDelayField;
            }
            set {
                this.absDelayField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double CoeffDelay {
            get {
                return this.coeffDelayField;
            }
            set {
                this.coeffDelayField = value;
            }
        }
    }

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

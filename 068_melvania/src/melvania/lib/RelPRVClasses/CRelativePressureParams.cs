namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="C.LTempLaserType", Namespace="corr")]
    public class CLTempLaserType {
        
        private double[] lTempLaserField;
        
        private string freqTypeKeyField;
        
        private string opModeKeyField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] LTempLaser {
            get {
                return this.lTempLaserField;
            }
            set {
                this.lTempLaserField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="C.LTempBoardType", Namespace="corr")]
    public class CLTempBoardType {
        
        private double[] lTempBoardField;
        
        private string freqTypeKeyField;
        
        private string opModeKeyField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] LTempBoard {
            get {
                return this.lTempBoardField;
            }
            set {
                this.lTempBoardField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="C.GainType", Namespace="corr")]
    public class CGainType {
        
        private int correctionField;
        
        private bool correctionFieldSpecified;
        
        private double valueField;
        
        private string freqTypeKeyField;
        
        private string opModeKeyField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Correction {
            get {
                return this.correctionField;
            }
            set {
                this.correctionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CorrectionSpecified {
            get {
                return this.correctionFieldSpecified;
            }
            set {
                this.correctionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="C.DistDistType", Namespace="corr")]
    public class CDistDistType {
        
        private string freqTypeKeyField;
        
        private string opModeKeyField;

        private int dCorrStartField;
        
        private int dCorrStepField;
        
        private string[] textField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DCorrStart {
            get {
                return this.dCorrStartField;
            }
            set {
                this.dCorrStartField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DCorrStep {
            get {
                return this.dCorrStepField;
            }
            set {
                this.dCorrStepField = value;
            }
        }
        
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class DistDistGroupType {
        
        private CDistDistType[] cDistDistField;
        
        private CDistAmplVarType[] cDistDistVarField;
        
        [System.Xml.Serialization.XmlElementAttribute("C.DistDist")]
        public CDistDistType[] CDistDist {
            get {
                return this.cDistDistField;
            }
            set {
                this.cDistDistField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("C.DistDistVar")]
        public CDistAmplVarType[] CDistDistVar {
            get {
                return this.cDistDistVarField;
            }
            set {
                this.cDistDistVarField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="C.DistAmplVarType", Namespace="corr")]
    public class CDistAmplVarType {
        
        private string freqTypeKeyField;
        
        private string opModeKeyField;
        
        private string[] textField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="C.DistAngleType", Namespace="corr")]
    public class CDistAngleType {
        
        private int anCorrStartField;
        
        private bool anCorrStartFieldSpecified;
        
        private int anCorrStepField;
        
        private bool anCorrStepFieldSpecified;
        
        private int anCorrWidthField;
        
        private bool anCorrWidthFieldSpecified;
        
        private string freqTypeKeyField;
        
        private string[] textField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AnCorrStart {
            get {
                return this.anCorrStartField;
            }
            set {
                this.anCorrStartField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AnCorrStartSpecified {
            get {
                return this.anCorrStartFieldSpecified;
            }
            set {
                this.anCorrStartFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AnCorrStep {
            get {
                return this.anCorrStepField;
            }
            set {
                this.anCorrStepField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AnCorrStepSpecified {
            get {
                return this.anCorrStepFieldSpecified;
            }
            set {
                this.anCorrStepFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AnCorrWidth {
            get {
                return this.anCorrWidthField;
            }
            set {
                this.anCorrWidthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AnCorrWidthSpecified {
            get {
                return this.anCorrWidthFieldSpecified;
            }
            set {
                this.anCorrWidthFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="C.DistAmplType", Namespace="corr")]
    public class CDistAmplType {
        
        private string freqTypeKeyField;
        
        private string opModeKeyField;
        
        private int aCorrStepField;
        
        private string[] textField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ACorrStep {
            get {
                return this.aCorrStepField;
            }
            set {
                this.aCorrStepField = value;
            }
        }
        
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class DistAmplGroupType {
        
        private CDistAmplType[] cDistAmplField;
        
        private CDistAmplVarType[] cDistAmplVarField;
        
        [System.Xml.Serialization.XmlElementAttribute("C.DistAmpl")]
        public CDistAmplType[] CDistAmpl {
            get {
                return this.cDistAmplField;
            }
            set {
                this.cDistAmplField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("C.DistAmplVar")]
        public CDistAmplVarType[] CDistAmplVar {
            get {
                return this.cDistAmplVarField;
            }
            set {
                this.cDistAmplVarField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ResolveAmbiguityConfType {
        
        private string confKeyField;
        
        private double minFreqField;
        
        private bool minFreqFieldSpecified;
        
        private string weightField;
        
        private double maxDistanceField;

        private string noiseCorrectionField;
        
        public ResolveAmbiguityConfType() {
            this.maxDistanceField = 2E+09;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ConfKey {
            get {
                return this.confKeyField;
            }
            set {
                this.confKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MinFreq {
            get {
                return this.minFreqField;
            }
            set {
                this.minFreqField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinFreqSpecified {
            get {
                return this.minFreqFieldSpecified;
            }
            set {
                this.minFreqFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Weight {
            get {
                return this.weightField;
            }
            set {
                this.weightField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(2E+09)]
        public double MaxDistance {
            get {
                return this.maxDistanceField;
            }
            set {
                this.maxDistanceField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NoiseCorrection {
            get {
                return this.noiseCorrectionField;
            }
            set {
                this.noiseCorrectionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ResolveAmbiguityType {
        
        private string ambTypeKeyField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AmbTypeKey {
            get {
                return this.ambTypeKeyField;
            }
            set {
                this.ambTypeKeyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ResolveAmbiguityGroupType {
        
        private ResolveAmbiguityType[] resolveAmbiguityField;
        
        private ResolveAmbiguityConfType[] resolveAmbiguityConfField;
        
        [System.Xml.Serialization.XmlElementAttribute("ResolveAmbiguity")]
        public ResolveAmbiguityType[] ResolveAmbiguity {
            get {
                return this.resolveAmbiguityField;
            }
            set {
                this.resolveAmbiguityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ResolveAmbiguityConf")]
        public ResolveAmbiguityConfType[] ResolveAmbiguityConf {
            get {
                return this.resolveAmbiguityConfField;
            }
            set {
                this.resolveAmbiguityConfField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class OpModeType {
        
        private string opModeKeyField;
        
        private string nameField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FrequencyType {
        
        private string freqTypeKeyField;
        
        private string opModeKeyField;
        
        private double valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FrequencyGroupType {
        
        private FrequencyType[] frequencyField;
        
        private string orderField;
        
        [System.Xml.Serialization.XmlElementAttribute("Frequency")]
        public FrequencyType[] Frequency {
            get {
                return this.frequencyField;
            }
            set {
                this.frequencyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Order {
            get {
                return this.orderField;
            }
            set {
                this.orderField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class OperationModesType {
        
        private FrequencyGroupType frequencyGroupField;
        
        private OpModeType[] opModesField;
        
        private ResolveAmbiguityGroupType resolveAmbiguityGroupField;
        
        public FrequencyGroupType FrequencyGroup {
            get {
                return this.frequencyGroupField;
            }
            set {
                this.frequencyGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("OpMode", IsNullable=false)]
        public OpModeType[] OpModes {
            get {
                return this.opModesField;
            }
            set {
                this.opModesField = value;
            }
        }
        
        public ResolveAmbiguityGroupType ResolveAmbiguityGroup {
            get {
                return this.resolveAmbiguityGroupField;
            }
            set {
                this.resolveAmbiguityGroupField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ConfigurationType {
        
        private string confKeyField;
        
        private string nameField;
        
        private string opModeKeyField;
        
        private int passesField;
        
        private string ambTypeKeyField;
        
        private bool forProcessingOnlyField;
        
        private bool forProcessingOnlyFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ConfKey {
            get {
                return this.confKeyField;
            }
            set {
                this.confKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Passes {
            get {
                return this.passesField;
            }
            set {
                this.passesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AmbTypeKey {
            get {
                return this.ambTypeKeyField;
            }
            set {
                this.ambTypeKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ForProcessingOnly {
            get {
                return this.forProcessingOnlyField;
            }
            set {
                this.forProcessingOnlyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ForProcessingOnlySpecified {
            get {
                return this.forProcessingOnlyFieldSpecified;
            }
            set {
                this.forProcessingOnlyFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ConfigurationGroupType {
        
        private ConfigurationType[] configurationField;
        
        private string nameField;
        
        [System.Xml.Serialization.XmlElementAttribute("Configuration")]
        public ConfigurationType[] Configuration {
            get {
                return this.configurationField;
            }
            set {
                this.configurationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ConfigurationsType {
        
        private ConfigurationGroupType[] configurationGroupField;

        private string defaultField;
        
        [System.Xml.Serialization.XmlElementAttribute("ConfigurationGroup")]
        public ConfigurationGroupType[] ConfigurationGroup {
            get {
                return this.configurationGroupField;
            }
            set {
                this.configurationGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="corr")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="corr", IsNullable=false)]
    public class Corrections {
        
        private string[] ampCorrectionGroupField;
        
        private DistAmplGroupType cDistAmplGroupField;
        
        private CDistAngleType[] cDistAngleGroupField;
        
        private DistDistGroupType cDistDistGroupField;
        
        private CGainType[] cGainGroupField;
        
        private CLTempBoardType[] cLTempBoardGroupField;
        
        private CLTempLaserType[] cLTempLaserGroupField;
        
        private CLTempReceiverType[] cLTempReceiverGroupField;
        
        private CMarkerDataType[] cMarkerDataGroupField;
        
        private COptXTalkType[] cOptXTalkGroupField;
        
        private CPhaseInfoType[] cPhaseInfoGroupField;
        
        private CExtraFreqInfoType[] cExtraFreqInfoGroupField;
        
        private SphericalDeflectionSystemType[] sphericalDeflectionSystemGroupField;
        
        private DelayInfoType delayInfoField;
        
        private TiltSensorType tiltSensorField;
        
        private CameraParamsType[] cameraSetField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("AmpCorrection", IsNullable=false)]
        public string[] AmpCorrectionGroup {
            get {
                return this.ampCorrectionGroupField;
            }
            set {
                this.ampCorrectionGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("C.DistAmplGroup")]
        public DistAmplGroupType CDistAmplGroup {
            get {
                return this.cDistAmplGroupField;
            }
            set {
                this.cDistAmplGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("C.DistAngle", IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute("C.DistAngleGroup")]
        public CDistAngleType[] CDistAngleGroup {
            get {
                return this.cDistAngleGroupField;
            }
            set {
                this.cDistAngleGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("C.DistDistGroup")]
        public DistDistGroupType CDistDistGroup {
            get {
                return this.cDistDistGroupField;
            }
            set {
                this.cDistDistGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("C.Gain", IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute("C.GainGroup")]
        public CGainType[] CGainGroup {
            get {
                return this.cGainGroupField;
            }
            set {
                this.cGainGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("C.LTempBoard", IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute("C.LTempBoardGroup")]
        public CLTempBoardType[] CLTempBoardGroup {
            get {
                return this.cLTempBoardGroupField;
            }
            set {
                this.cLTempBoardGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("C.LTempLaser", IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute("C.LTempLaserGroup")]
        public CLTempLaserType[] CLTempLaserGroup {
            get {
                return this.cLTempLaserGroupField;
            }
            set {
                this.cLTempLaserGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("C.LTempReceiver", IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute("C.LTempReceiverGroup")]
        public CLTempReceiverType[] CLTempReceiverGroup {
            get {
                return this.cLTempReceiverGroupField;
            }
            set {
                this.cLTempReceiverGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("C.MarkerData", IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute("C.MarkerDataGroup")]
        public CMarkerDataType[] CMarkerDataGroup {
            get {
                return this.cMarkerDataGroupField;
            }
            set {
                this.cMarkerDataGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("C.OptXT", IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute("C.OptXTalkGroup")]
        public COptXTalkType[] COptXTalkGroup {
            get {
                return this.cOptXTalkGroupField;
            }
            set {
                this.cOptXTalkGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("C.PhaseInfo", IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute("C.PhaseInfoGroup")]
        public CPhaseInfoType[] CPhaseInfoGroup {
            get {
                return this.cPhaseInfoGroupField;
            }
            set {
                this.cPhaseInfoGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("C.FreqInfo", IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute("C.ExtraFreqInfoGroup")]
        public CExtraFreqInfoType[] CExtraFreqInfoGroup {
            get {
                return this.cExtraFreqInfoGroupField;
            }
            set {
                this.cExtraFreqInfoGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("SphericalDeflectionSystem", IsNullable=false)]
        public SphericalDeflectionSystemType[] SphericalDeflectionSystemGroup {
            get {
                return this.sphericalDeflectionSystemGroupField;
            }
            set {
                this.sphericalDeflectionSystemGroupField = value;
            }
        }
        
        public DelayInfoType DelayInfo {
            get {
                return this.delayInfoField;
            }
            set {
                this.delayInfoField = value;
            }
        }
        
        public TiltSensorType TiltSensor {
            get {
                return this.tiltSensorField;
            }
            set {
                this.tiltSensorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Camera", IsNullable=false)]
        public CameraParamsType[] CameraSet {
            get {
                return this.cameraSetField;
            }
            set {
                this.cameraSetField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="hwc")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="hwc", IsNullable=false)]
    public class FunctionalConfiguration {
        
        private HVCorrectionPCType hVCorrectionPCField;
        
        private FBFreqType fBFreqField;
        
        private FBTmlActivatorType fBTmlActivatorField;
        
        private CameraType cameraField;
        
        private FunctionalBlockType itemField;
        
        public HVCorrectionPCType HVCorrectionPC {
            get {
                return this.hVCorrectionPCField;
            }
            set {
                this.hVCorrectionPCField = value;
            }
        }
        
        public FBFreqType FBFreq {
            get {
                return this.fBFreqField;
            }
            set {
                this.fBFreqField = value;
            }
        }
        
        public FBTmlActivatorType FBTmlActivator {
            get {
                return this.fBTmlActivatorField;
            }
            set {
                this.fBTmlActivatorField = value;
            }
        }
        
        public CameraType Camera {
            get {
                return this.cameraField;
            }
            set {
                this.cameraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FBSphericalDeflection")]
        public FunctionalBlockType Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="hwc")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="hwc", IsNullable=false)]
    public class HardwareConfiguration {
        
        private CBUSModuleType[] cBUS_ConfigurationField;
        
        private DeflectionSystemType deflectionSystemField;
        
        private CommunicationModuleType itemField;
        
        private BA8XType item1Field;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("CBUSModule", IsNullable=false)]
        public CBUSModuleType[] CBUS_Configuration {
            get {
                return this.cBUS_ConfigurationField;
            }
            set {
                this.cBUS_ConfigurationField = value;
            }
        }
        
        public DeflectionSystemType DeflectionSystem {
            get {
                return this.deflectionSystemField;
            }
            set {
                this.deflectionSystemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BY73", typeof(BY73Type))]
        [System.Xml.Serialization.XmlElementAttribute("BY73C", typeof(BY73CType))]
        [System.Xml.Serialization.XmlElementAttribute("BY76A", typeof(BY76Type))]
        [System.Xml.Serialization.XmlElementAttribute("BY73H", typeof(BY73HType))]
        [System.Xml.Serialization.XmlElementAttribute("BY74A", typeof(BY74AType))]
        [System.Xml.Serialization.XmlElementAttribute("BY73B", typeof(BY73BType))]
        public CommunicationModuleType Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BA83", typeof(BA83Type))]
        [System.Xml.Serialization.XmlElementAttribute("BA88", typeof(BA88Type))]
        public BA8XType Item1 {
            get {
                return this.item1Field;
            }
            set {
                this.item1Field = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="hwc")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="hwc", IsNullable=false)]
    public class HardwareSettings {
        
        private CBUS_ParameterType[] cBUS_SettingsField;
        
        private CommonParametersType[] commonParametersField;
        
        private ConvDeviceType[] convDeviceField;
        
        private HFDeviceType[] hFDeviceField;
        
        private LFDeviceType[] lFDeviceField;
        
        private ConvDeviceBR18Type[] convDeviceBR18Field;
        
        private HeterodyneDeviceBR18Type[] heterodyneDeviceBR18Field;
        
        private BitGenDeviceBR18Type[] bitGenDeviceBR18Field;
        
        private int fOCAL_DISTANCEField;
        
        private bool fOCAL_DISTANCEFieldSpecified;
        
        private UsageType usageField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("CBUSParameter", IsNullable=false)]
        public CBUS_ParameterType[] CBUS_Settings {
            get {
                return this.cBUS_SettingsField;
            }
            set {
                this.cBUS_SettingsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CommonParameters")]
        public CommonParametersType[] CommonParameters {
            get {
                return this.commonParametersField;
            }
            set {
                this.commonParametersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ConvDevice")]
        public ConvDeviceType[] ConvDevice {
            get {
                return this.convDeviceField;
            }
            set {
                this.convDeviceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("HFDevice")]
        public HFDeviceType[] HFDevice {
            get {
                return this.hFDeviceField;
            }
            set {
                this.hFDeviceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LFDevice")]
        public LFDeviceType[] LFDevice {
            get {
                return this.lFDeviceField;
            }
            set {
                this.lFDeviceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ConvDeviceBR18")]
        public ConvDeviceBR18Type[] ConvDeviceBR18 {
            get {
                return this.convDeviceBR18Field;
            }
            set {
                this.convDeviceBR18Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("HeterodyneDeviceBR18")]
        public HeterodyneDeviceBR18Type[] HeterodyneDeviceBR18 {
            get {
                return this.heterodyneDeviceBR18Field;
            }
            set {
                this.heterodyneDeviceBR18Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BitGenDeviceBR18")]
        public BitGenDeviceBR18Type[] BitGenDeviceBR18 {
            get {
                return this.bitGenDeviceBR18Field;
            }
            set {
                this.bitGenDeviceBR18Field = value;
            }
        }
        
        public int FOCAL_DISTANCE {
            get {
                return this.fOCAL_DISTANCEField;
            }
            set {
                this.fOCAL_DISTANCEField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FOCAL_DISTANCESpecified {
            get {
                return this.fOCAL_DISTANCEFieldSpecified;
            }
            set {
                this.fOCAL_DISTANCEFieldSpecified = value;
            }
        }
        
        public UsageType Usage {
            get {
                return this.usageField;
            }
            set {
                this.usageField = value;
            }
        }
    }
}

namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY73CType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY73Type))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY73HType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY73BType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY76Type))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY74AType))]
    public partial class CommunicationModuleType {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class BY76Type : CommunicationModuleType {
        
        private ADCType[] aDCMapField;
        
        private XILINX_ConfigurationType xILINX_ConfigurationField;
        
        private BY73Version boardVerField;
        
        private bool cargoField;
        
        private bool cargoFieldSpecified;
        
        private int maintCodeField;
        
        private bool maintCodeFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ADC", IsNullable=false)]
        public ADCType[] ADCMap {
            get {
                return this.aDCMapField;
            }
            set {
                this.aDCMapField = value;
            }
        }
        
        /// <remarks/>
        public XILINX_ConfigurationType XILINX_Configuration {
            get {
                return this.xILINX_ConfigurationField;
            }
            set {
                this.xILINX_ConfigurationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public BY73Version BoardVer {
            get {
                return this.boardVerField;
            }
            set {
                this.boardVerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Cargo {
            get {
                return this.cargoField;
            }
            set {
                this.cargoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CargoSpecified {
            get {
                return this.cargoFieldSpecified;
            }
            set {
                this.cargoFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaintCode {
            get {
                return this.maintCodeField;
            }
            set {
                this.maintCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaintCodeSpecified {
            get {
                return this.maintCodeFieldSpecified;
            }
            set {
                this.maintCodeFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class BY74AType : CommunicationModuleType {
        
        private ADCType[] aDCMapField;
        
        private XILINX_ConfigurationType xILINX_ConfigurationField;
        
        private BY73Version boardVerField;
        
        private bool cargoField;
        
        private bool cargoFieldSpecified;
        
        private int maintCodeField;
        
        private bool maintCodeFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ADC", IsNullable=false)]
        public ADCType[] ADCMap {
            get {
                return this.aDCMapField;
            }
            set {
                this.aDCMapField = value;
            }
        }
        
        /// <remarks/>
        public XILINX_ConfigurationType XILINX_Configuration {
            get {
                return this.xILINX_ConfigurationField;
            }
            set {
                this.xILINX_ConfigurationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public BY73Version BoardVer {
            get {
                return this.boardVerField;
            }
            set {
                this.boardVerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Cargo {
            get {
                return this.cargoField;
            }
            set {
                this.cargoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CargoSpecified {
            get {
                return this.cargoFieldSpecified;
            }
            set {
                this.cargoFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaintCode {
            get {
                return this.maintCodeField;
            }
            set {
                this.maintCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaintCodeSpecified {
            get {
                return this.maintCodeFieldSpecified;
            }
            set {
                this.maintCodeFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class BY73CType : CommunicationModuleType {
        
        private ADCType[] aDCMapField;
        
        private XILINX_ConfigurationType xILINX_ConfigurationField;
        
        private BY73Version boardVerField;
        
        private bool cargoField;
        
        private bool cargoFieldSpecified;
        
        private int maintCodeField;
        
        private bool maintCodeFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ADC", IsNullable=false)]
        public ADCType[] ADCMap {
            get {
                return this.aDCMapField;
            }
            set {
                this.aDCMapField = value;
            }
        }
        
        /// <remarks/>
        public XILINX_ConfigurationType XILINX_Configuration {
            get {
                return this.xILINX_ConfigurationField;
            }
            set {
                this.xILINX_ConfigurationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public BY73Version BoardVer {
            get {
                return this.boardVerField;
            }
            set {
                this.boardVerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Cargo {
            get {
                return this.cargoField;
            }
            set {
                this.cargoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CargoSpecified {
            get {
                return this.cargoFieldSpecified;
            }
            set {
                this.cargoFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaintCode {
            get {
                return this.maintCodeField;
            }
            set {
                this.maintCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaintCodeSpecified {
            get {
                return this.maintCodeFieldSpecified;
            }
            set {
                this.maintCodeFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class BY73Type : CommunicationModuleType {
        
        private ADCType[] aDCMapField;
        
        private XILINX_ConfigurationType xILINX_ConfigurationField;
        
        private BY73Version boardVerField;
        
        private bool cargoField;
        
        private bool cargoFieldSpecified;
        
        private int maintCodeField;
        
        private bool maintCodeFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ADC", IsNullable=false)]
        public ADCType[] ADCMap {
            get {
                return this.aDCMapField;
            }
            set {
                this.aDCMapField = value;
            }
        }
        
        /// <remarks/>
        public XILINX_ConfigurationType XILINX_Configuration {
            get {
                return this.xILINX_ConfigurationField;
            }
            set {
                this.xILINX_ConfigurationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public BY73Version BoardVer {
            get {
                return this.boardVerField;
            }
            set {
                this.boardVerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Cargo {
            get {
                return this.cargoField;
            }
            set {
                this.cargoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CargoSpecified {
            get {
                return this.cargoFieldSpecified;
            }
            set {
                this.cargoFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaintCode {
            get {
                return this.maintCodeField;
            }
            set {
                this.maintCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaintCodeSpecified {
            get {
                return this.maintCodeFieldSpecified;
            }
            set {
                this.maintCodeFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class BY73HType : CommunicationModuleType {
        
        private ADCType[] aDCMapField;
        
        private XILINX_ConfigurationType xILINX_ConfigurationField;
        
        private BY73Version boardVerField;
        
        private bool cargoField;
        
        private bool cargoFieldSpecified;
        
        private int maintCodeField;
        
        private bool maintCodeFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ADC", IsNullable=false)]
        public ADCType[] ADCMap {
            get {
                return this.aDCMapField;
            }
            set {
                this.aDCMapField = value;
            }
        }
        
        /// <remarks/>
        public XILINX_ConfigurationType XILINX_Configuration {
            get {
                return this.xILINX_ConfigurationField;
            }
            set {
                this.xILINX_ConfigurationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public BY73Version BoardVer {
            get {
                return this.boardVerField;
            }
            set {
                this.boardVerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Cargo {
            get {
                return this.cargoField;
            }
            set {
                this.cargoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CargoSpecified {
            get {
                return this.cargoFieldSpecified;
            }
            set {
                this.cargoFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaintCode {
            get {
                return this.maintCodeField;
            }
            set {
                this.maintCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaintCodeSpecified {
            get {
                return this.maintCodeFieldSpecified;
            }
            set {
                this.maintCodeFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class BY73BType : CommunicationModuleType {
        
        private ADCType[] aDCMapField;
        
        private XILINX_ConfigurationType xILINX_ConfigurationField;
        
        private BY73Version boardVerField;
        
        private bool cargoField;
        
        private bool cargoFieldSpecified;
        
        private int maintCodeField;
        
        private bool maintCodeFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ADC", IsNullable=false)]
        public ADCType[] ADCMap {
            get {
                return this.aDCMapField;
            }
            set {
                this.aDCMapField = value;
            }
        }
        
        /// <remarks/>
        public XILINX_ConfigurationType XILINX_Configuration {
            get {
                return this.xILINX_ConfigurationField;
            }
            set {
                this.xILINX_ConfigurationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public BY73Version BoardVer {
            get {
                return this.boardVerField;
            }
            set {
                this.boardVerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Cargo {
            get {
                return this.cargoField;
            }
            set {
                this.cargoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CargoSpecified {
            get {
                return this.cargoFieldSpecified;
            }
            set {
                this.cargoFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaintCode {
            get {
                return this.maintCodeField;
            }
            set {
                this.maintCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaintCodeSpecified {
            get {
                return this.maintCodeFieldSpecified;
            }
            set {
                this.maintCodeFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class SupportType {
        
        private int supportStartField;
        
        private bool supportStartFieldSpecified;
        
        private int supportEndField;
        
        private bool supportEndFieldSpecified;
        
        private bool encHaveSupportField;
        
        private bool encHaveSupportFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SupportStart {
            get {
                return this.supportStartField;
            }
            set {
                this.supportStartField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SupportStartSpecified {
            get {
                return this.supportStartFieldSpecified;
            }
            set {
                this.supportStartFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SupportEnd {
            get {
                return this.supportEndField;
            }
            set {
                this.supportEndField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SupportEndSpecified {
            get {
                return this.supportEndFieldSpecified;
            }
            set {
                this.supportEndFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EncHaveSupport {
            get {
                return this.encHaveSupportField;
            }
            set {
                this.encHaveSupportField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EncHaveSupportSpecified {
            get {
                return this.encHaveSupportFieldSpecified;
            }
            set {
                this.encHaveSupportFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class DspMotorGlobalSetupType {
        
        private double oVCField;
        
        private bool oVCFieldSpecified;
        
        private double uNDV12Field;
        
        private bool uNDV12FieldSpecified;
        
        private double uNDV20Field;
        
        private bool uNDV20FieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double OVC {
            get {
                return this.oVCField;
            }
            set {
                this.oVCField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OVCSpecified {
            get {
                return this.oVCFieldSpecified;
            }
            set {
                this.oVCFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double UNDV12 {
            get {
                return this.uNDV12Field;
            }
            set {
                this.uNDV12Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UNDV12Specified {
            get {
                return this.uNDV12FieldSpecified;
            }
            set {
                this.uNDV12FieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double UNDV20 {
            get {
                return this.uNDV20Field;
            }
            set {
                this.uNDV20Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UNDV20Specified {
            get {
                return this.uNDV20FieldSpecified;
            }
            set {
                this.uNDV20FieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class DspMotorsType {
        
        private DspMotorGlobalSetupType fBDspControllerField;
        
        private DspMotorMirrorType dspMotorMirrorField;

        private DspMotorAzimuthType dspMotorAzimuthField;

        /// <remarks/>
        public DspMotorGlobalSetupType FBDspController {
            get {
                return this.fBDspControllerField;
            }
            set {
                this.fBDspControllerField = value;
            }
        }
        
        /// <remarks/>
        public DspMotorMirrorType DspMotorMirror {
            get {
                return this.dspMotorMirrorField;
            }
            set {
                this.dspMotorMirrorField = value;
            }
        }

        /// <remarks/>
        public DspMotorAzimuthType DspMotorAzimuth {
            get {
                return this.dspMotorAzimuthField;
            }
            set {
                this.dspMotorAzimuthField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TmlMotor_0Type))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TmlMotor_1Type))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DspMotorMirrorType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DspMotorAzimuthType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PassiveAxisType))]
    public abstract partial class DeflectionAxis_x_Type {
        
        private bool enabledField;
        
        private bool enabledFieldSpecified;
        
        private int hWModifyNField;
        
        private bool hWModifyNFieldSpecified;
        
        private string mODULE_DESCRField;
        
        private AxisRole roleField;
        
        private bool roleFieldSpecified;
        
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
        public AxisRole Role {
            get {
                return this.roleField;
            }
            set {
                this.roleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RoleSpecified {
            get {
                return this.roleFieldSpecified;
            }
            set {
                this.roleFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class DspMotorMirrorType : DeflectionAxis_x_Type {
        
        private DspMotorMirrorParametersType dspMotorMirrorParametersField;
        
        /// <remarks/>
        public DspMotorMirrorParametersType DspMotorMirrorParameters {
            get {
                return this.dspMotorMirrorParametersField;
            }
            set {
                this.dspMotorMirrorParametersField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DspMotorMirrorParametersType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DspMotorAzimuthParametersType))]
    public partial class DspMotorAxisParametersType {
        
        private DspMotorAxisSetupType dspMotorSetupField;
        
        private int encoderCountField;
        
        private bool encoderCountFieldSpecified;
        
        private double encoderDividerField;
        
        private bool encoderDividerFieldSpecified;
        
        private double accelerationField;
        
        private bool accelerationFieldSpecified;
        
        private bool secondaryEncoderEnabledField;
        
        private int xilDividerField;
        
        private double maxSpeedField;
        
        private bool maxSpeedFieldSpecified;
        
        private double minSpeedField;
        
        private bool minSpeedFieldSpecified;
        
        private double parkingPositionField;
        
        private bool parkingPositionFieldSpecified;
        
        private int hallEmulationOffsetField;
        
        private bool hallEmulationOffsetFieldSpecified;
        
        private int hallEmulationCodeField;
        
        private bool hallEmulationCodeFieldSpecified;
        
        private double targetingSpeedField;
        
        private bool targetingSpeedFieldSpecified;
        
        private int phaseOffsetField;
        
        private int hallMapField;
        
        private bool hallSensorPresentField;
        
        /// <remarks/>
        public DspMotorAxisParametersType() {
            this.secondaryEncoderEnabledField = false;
            this.xilDividerField = 0;
            this.phaseOffsetField = -1;
            this.hallMapField = 0;
            this.hallSensorPresentField = false;
        }
        
        /// <remarks/>
        public DspMotorAxisSetupType DspMotorSetup {
            get {
                return this.dspMotorSetupField;
            }
            set {
                this.dspMotorSetupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int EncoderCount {
            get {
                return this.encoderCountField;
            }
            set {
                this.encoderCountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EncoderCountSpecified {
            get {
                return this.encoderCountFieldSpecified;
            }
            set {
                this.encoderCountFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double EncoderDivider {
            get {
                return this.encoderDividerField;
            }
            set {
                this.encoderDividerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EncoderDividerSpecified {
            get {
                return this.encoderDividerFieldSpecified;
            }
            set {
                this.encoderDividerFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double Acceleration {
            get {
                return this.accelerationField;
            }
            set {
                this.accelerationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AccelerationSpecified {
            get {
                return this.accelerationFieldSpecified;
            }
            set {
                this.accelerationFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SecondaryEncoderEnabled {
            get {
                return this.secondaryEncoderEnabledField;
            }
            set {
                this.secondaryEncoderEnabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int XilDivider {
            get {
                return this.xilDividerField;
            }
            set {
                this.xilDividerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MaxSpeed {
            get {
                return this.maxSpeedField;
            }
            set {
                this.maxSpeedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxSpeedSpecified {
            get {
                return this.maxSpeedFieldSpecified;
            }
            set {
                this.maxSpeedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MinSpeed {
            get {
                return this.minSpeedField;
            }
            set {
                this.minSpeedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinSpeedSpecified {
            get {
                return this.minSpeedFieldSpecified;
            }
            set {
                this.minSpeedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double ParkingPosition {
            get {
                return this.parkingPositionField;
            }
            set {
                this.parkingPositionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ParkingPositionSpecified {
            get {
                return this.parkingPositionFieldSpecified;
            }
            set {
                this.parkingPositionFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int HallEmulationOffset {
            get {
                return this.hallEmulationOffsetField;
            }
            set {
                this.hallEmulationOffsetField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HallEmulationOffsetSpecified {
            get {
                return this.hallEmulationOffsetFieldSpecified;
            }
            set {
                this.hallEmulationOffsetFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int HallEmulationCode {
            get {
                return this.hallEmulationCodeField;
            }
            set {
                this.hallEmulationCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HallEmulationCodeSpecified {
            get {
                return this.hallEmulationCodeFieldSpecified;
            }
            set {
                this.hallEmulationCodeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double TargetingSpeed {
            get {
                return this.targetingSpeedField;
            }
            set {
                this.targetingSpeedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TargetingSpeedSpecified {
            get {
                return this.targetingSpeedFieldSpecified;
            }
            set {
                this.targetingSpeedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int PhaseOffset {
            get {
                return this.phaseOffsetField;
            }
            set {
                this.phaseOffsetField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int HallMap {
            get {
                return this.hallMapField;
            }
            set {
                this.hallMapField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HallSensorPresent {
            get {
                return this.hallSensorPresentField;
            }
            set {
                this.hallSensorPresentField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class DspMotorMirrorParametersType : DspMotorAxisParametersType {
        
        private bool chkMirrorZeroField;
        
        private bool chkMirrorZeroFieldSpecified;
        
        private bool mirrorDownField;
        
        private bool mirrorDownFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ChkMirrorZero {
            get {
                return this.chkMirrorZeroField;
            }
            set {
                this.chkMirrorZeroField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ChkMirrorZeroSpecified {
            get {
                return this.chkMirrorZeroFieldSpecified;
            }
            set {
                this.chkMirrorZeroFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MirrorDown {
            get {
                return this.mirrorDownField;
            }
            set {
                this.mirrorDownField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MirrorDownSpecified {
            get {
                return this.mirrorDownFieldSpecified;
            }
            set {
                this.mirrorDownFieldSpecified = value;
            }
        }
    }
}

namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BA83Type))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BA88Type))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class BA8XType {
        
        private BA83Version boardVerField;
        
        private double fcrystalField;
        
        private int maxConvolutionLengthField;
        
        private bool maxConvolutionLengthFieldSpecified;
        
        private double maxConvolutionRatePerClockField;
        
        private bool maxConvolutionRatePerClockFieldSpecified;
        
        private int maxRefDividerField;
        
        private bool maxRefDividerFieldSpecified;
        
        private int minRefDividerField;
        
        private bool minRefDividerFieldSpecified;
        
        private string xilConvField;
        
        private string xilDumpField;
        
        private string convolutionModeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public BA83Version BoardVer {
            get {
                return this.boardVerField;
            }
            set {
                this.boardVerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double Fcrystal {
            get {
                return this.fcrystalField;
            }
            set {
                this.fcrystalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxConvolutionLength {
            get {
                return this.maxConvolutionLengthField;
            }
            set {
                this.maxConvolutionLengthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxConvolutionLengthSpecified {
            get {
                return this.maxConvolutionLengthFieldSpecified;
            }
            set {
                this.maxConvolutionLengthFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MaxConvolutionRatePerClock {
            get {
                return this.maxConvolutionRatePerClockField;
            }
            set {
                this.maxConvolutionRatePerClockField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxConvolutionRatePerClockSpecified {
            get {
                return this.maxConvolutionRatePerClockFieldSpecified;
            }
            set {
                this.maxConvolutionRatePerClockFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxRefDivider {
            get {
                return this.maxRefDividerField;
            }
            set {
                this.maxRefDividerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxRefDividerSpecified {
            get {
                return this.maxRefDividerFieldSpecified;
            }
            set {
                this.maxRefDividerFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MinRefDivider {
            get {
                return this.minRefDividerField;
            }
            set {
                this.minRefDividerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinRefDividerSpecified {
            get {
                return this.minRefDividerFieldSpecified;
            }
            set {
                this.minRefDividerFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string XilConv {
            get {
                return this.xilConvField;
            }
            set {
                this.xilConvField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string XilDump {
            get {
                return this.xilDumpField;
            }
            set {
                this.xilDumpField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ConvolutionMode {
            get {
                return this.convolutionModeField;
            }
            set {
                this.convolutionModeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class BA88Type : BA8XType {
    }
    
    /// <remarks/>

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class BA83Type : BA8XType {
    }
    
    /// <remarks/>

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class XILINX_ConfigurationType {
        
        private bool microStepsSupportedField;
        
        private bool microStepsSupportedFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MicroStepsSupported {
            get {
                return this.microStepsSupportedField;
            }
            set {
                this.microStepsSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MicroStepsSupportedSpecified {
            get {
                return this.microStepsSupportedFieldSpecified;
            }
            set {
                this.microStepsSupportedFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class ADCType {
        
        private string nameField;
        
        private int valueField;
        
        private bool valueFieldSpecified;
        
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
        public int Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValueSpecified {
            get {
                return this.valueFieldSpecified;
            }
            set {
                this.valueFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY76Type))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY74AType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY73HType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY73Type))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY73BType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY73CType))]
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
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DspMotorMirrorType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TmlMotor_0Type))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TmlMotor_1Type))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PassiveAxisType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DspMotorAzimuthType))]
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
}

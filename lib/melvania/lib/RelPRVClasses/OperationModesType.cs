namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class OperationModesType {
        
        private FrequencyGroupType frequencyGroupField;
        
        private OpModeType[] opModesField;
        
        private ResolveAmbiguityGroupType resolveAmbiguityGroupField;
        
        /// <remarks/>
        public FrequencyGroupType FrequencyGroup {
            get {
                return this.frequencyGroupField;
            }
            set {
                this.frequencyGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("OpMode", IsNullable=false)]
        public OpModeType[] OpModes {
            get {
                return this.opModesField;
            }
            set {
                this.opModesField = value;
            }
        }
        
        /// <remarks/>
        public ResolveAmbiguityGroupType ResolveAmbiguityGroup {
            get {
                return this.resolveAmbiguityGroupField;
            }
            set {
                this.resolveAmbiguityGroupField = value;
            }
        }
    }
}

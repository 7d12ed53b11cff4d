namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ResolveAmbiguityGroupType {
        
        private ResolveAmbiguityType[] resolveAmbiguityField;
        
        private ResolveAmbiguityConfType[] resolveAmbiguityConfField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ResolveAmbiguity")]
        public ResolveAmbiguityType[] ResolveAmbiguity {
            get {
                return this.resolveAmbiguityField;
            }
            set {
                this.resolveAmbiguityField = value;
            }
        }
        
        /// <remarks/>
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
}

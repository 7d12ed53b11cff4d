namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public partial class DistAmplGroupType {
        
        private CDistAmplType[] cDistAmplField;
        
        private CDistAmplVarType[] cDistAmplVarField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("C.DistAmpl")]
        public CDistAmplType[] CDistAmpl {
            get {
                return this.cDistAmplField;
            }
            set {
                this.cDistAmplField = value;
            }
        }
        
        /// <remarks/>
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
}

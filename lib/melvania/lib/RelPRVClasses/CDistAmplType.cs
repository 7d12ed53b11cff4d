namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="C.DistAmplType", Namespace="corr")]
    public partial class CDistAmplType {
        
        private string freqTypeKeyField;
        
        private string opModeKeyField;
        
        private int aCorrStepField;
        
        private string[] textField;
        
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ACorrStep {
            get {
                return this.aCorrStepField;
            }
            set {
                this.aCorrStepField = value;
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
}

namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="C.DistAngleType", Namespace="corr")]
    public partial class CDistAngleType {
        
        private int anCorrStartField;
        
        private bool anCorrStartFieldSpecified;
        
        private int anCorrStepField;
        
        private bool anCorrStepFieldSpecified;
        
        private int anCorrWidthField;
        
        private bool anCorrWidthFieldSpecified;
        
        private string freqTypeKeyField;
        
        private string[] textField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AnCorrStart {
            get {
                return this.anCorrStartField;
            }
            set {
                this.anCorrStartField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AnCorrStartSpecified {
            get {
                return this.anCorrStartFieldSpecified;
            }
            set {
                this.anCorrStartFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AnCorrStep {
            get {
                return this.anCorrStepField;
            }
            set {
                this.anCorrStepField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AnCorrStepSpecified {
            get {
                return this.anCorrStepFieldSpecified;
            }
            set {
                this.anCorrStepFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AnCorrWidth {
            get {
                return this.anCorrWidthField;
            }
            set {
                this.anCorrWidthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AnCorrWidthSpecified {
            get {
                return this.anCorrWidthFieldSpecified;
            }
            set {
                this.anCorrWidthFieldSpecified = value;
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

namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="hwc")]
    [System.Xml.Serialization.XmlRootAttribute("ScannerIdentification", Namespace="hwc", IsNullable=false)]
    public partial class ScannerIdentification {
        
        private DeflectionSystemIdentificationType deflectionSystemField;
        
        private bool deflectionSystemFieldSpecified;
        
        private ProcessingClassType processingClassField;
        
        private bool processingClassFieldSpecified;
        
        private string scannerIdField;
        
        private string scannerLabelField;
        
        private int scannerRepairSeqField;
        
        private bool scannerRepairSeqFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DeflectionSystemIdentificationType DeflectionSystem {
            get {
                return this.deflectionSystemField;
            }
            set {
                this.deflectionSystemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DeflectionSystemSpecified {
            get {
                return this.deflectionSystemFieldSpecified;
            }
            set {
                this.deflectionSystemFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ProcessingClassType ProcessingClass {
            get {
                return this.processingClassField;
            }
            set {
                this.processingClassField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProcessingClassSpecified {
            get {
                return this.processingClassFieldSpecified;
            }
            set {
                this.processingClassFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ScannerId {
            get {
                return this.scannerIdField;
            }
            set {
                this.scannerIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ScannerLabel {
            get {
                return this.scannerLabelField;
            }
            set {
                this.scannerLabelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ScannerRepairSeq {
            get {
                return this.scannerRepairSeqField;
            }
            set {
                this.scannerRepairSeqField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ScannerRepairSeqSpecified {
            get {
                return this.scannerRepairSeqFieldSpecified;
            }
            set {
                this.scannerRepairSeqFieldSpecified = value;
            }
        }
    }
}

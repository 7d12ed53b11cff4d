namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ConfigurationType {
        
        private string confKeyField;
        
        private string nameField;
        
        private string opModeKeyField;
        
        private int passesField;
        
        private string ambTypeKeyField;
        
        private bool forProcessingOnlyField;
        
        private bool forProcessingOnlyFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ConfKey {
            get {
                return this.confKeyField;
            }
            set {
                this.confKeyField = value;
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
        public int Passes {
            get {
                return this.passesField;
            }
            set {
                this.passesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AmbTypeKey {
            get {
                return this.ambTypeKeyField;
            }
            set {
                this.ambTypeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ForProcessingOnly {
            get {
                return this.forProcessingOnlyField;
            }
            set {
                this.forProcessingOnlyField = value;
            }
        }
        
        /// <remarks/>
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
}

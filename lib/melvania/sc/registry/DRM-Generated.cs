namespace melvania.sc.registry {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:dorleno.com:ralvivikControl")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="urn:dorleno.com:ralvivikControl", IsNullable=false)]
    public class ConfigRegistry {
        private ScannerType[] scannersField;
        private EyeFiCardType[] eyeFiCardsField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Scanner", IsNullable=false)]
        public ScannerType[] Scanners {
            get {
                return this.scannersField;
            }
            set {
                this.scannersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("EyeFiCard", IsNullable=false)]
        public EyeFiCardType[] EyeFiCards {
            get {
                return this.eyeFiCardsField;
            }
            set {
                this.eyeFiCardsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:dorleno.com:ralvivikControl")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(NamedUniqueEntityType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ScannerType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EyeFiCardType))]
    public class UniqueEntityType {
        
        private string guidField;
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="ID")]
        public string guid {
            get {
                return this.guidField;
            }
            set {
                this.guidField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:dorleno.com:ralvivikControl")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ScannerType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EyeFiCardType))]
    public class NamedUniqueEntityType : UniqueEntityType {
        
        private string nameField;
        
        private string typeField;
        
        private string idField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:dorleno.com:ralvivikControl")]
    public class ScannerType : NamedUniqueEntityType {
        
        private RsFileType scannerBaseConfigField;
        
        private ScannerTypeScannerModeConfig[] scannerModeConfigField;
        
        public RsFileType ScannerBaseConfig {
            get {
                return this.scannerBaseConfigField;
            }
            set {
                this.scannerBaseConfigField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ScannerModeConfig")]
        public ScannerTypeScannerModeConfig[] ScannerModeConfig {
            get {
                return this.scannerModeConfigField;
            }
            set {
                this.scannerModeConfigField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:dorleno.com:ralvivikControl")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RsFileType))]
    public class FileType {
        
        private string fileField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string file {
            get {
                return this.fileField;
            }
            set {
                this.fileField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:dorleno.com:ralvivikControl")]
    public class RsFileType : FileType {
        
        private string psField;
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string ps {
            get {
                return this.psField;
            }
            set {
                this.psField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:dorleno.com:ralvivikControl")]
    public class EyeFiCardType : NamedUniqueEntityType {
        
        private string cardTypeField;
        
        private string macaddrField;

        private string uploadKeyField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CardType {
            get {
                return this.cardTypeField;
            }
            set {
                this.cardTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string macaddr {
            get {
                return this.macaddrField;
            }
            set {
                this.macaddrField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string uploadKey {
            get {
                return this.uploadKeyField;
            }
            set {
                this.uploadKeyField = value;
            }
        }

    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:dorleno.com:ralvivikControl")]
    public class ScannerTypeScannerModeConfig {
        
        private string commentField;
        
        private FileType scannerModeSettingsField;
        
        private FileType scannerModeCalibrationField;
        
        private string modeField;
        
        private string rsField;
        
        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }
        
        public FileType ScannerModeSettings {
            get {
                return this.scannerModeSettingsField;
            }
            set {
                this.scannerModeSettingsField = value;
            }
        }
        
        public FileType ScannerModeCalibration {
            get {
                return this.scannerModeCalibrationField;
            }
            set {
                this.scannerModeCalibrationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string mode {
            get {
                return this.modeField;
            }
            set {
                this.modeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string rs {
            get {
                return this.rsField;
            }
            set {
                this.rsField = value;
            }
        }
    }
}

namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="hwc")]
    [System.Xml.Serialization.XmlRootAttribute("HardwareConfiguration", Namespace="hwc", IsNullable=false)]
    public partial class HardwareConfiguration {
        
        private CBUSModuleType[] cBUS_ConfigurationField;
        
        private DeflectionSystemType deflectionSystemField;
        
        private CommunicationModuleType itemField;
        
        private BA8XType item1Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("CBUSModule", IsNullable=false)]
        public CBUSModuleType[] CBUS_Configuration {
            get {
                return this.cBUS_ConfigurationField;
            }
            set {
                this.cBUS_ConfigurationField = value;
            }
        }
        
        /// <remarks/>
        public DeflectionSystemType DeflectionSystem {
            get {
                return this.deflectionSystemField;
            }
            set {
                this.deflectionSystemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BY73B", typeof(BY73BType))]
        [System.Xml.Serialization.XmlElementAttribute("BY73H", typeof(BY73HType))]
        [System.Xml.Serialization.XmlElementAttribute("BY76A", typeof(BY76Type))]
        [System.Xml.Serialization.XmlElementAttribute("BY73", typeof(BY73Type))]
        [System.Xml.Serialization.XmlElementAttribute("BY73C", typeof(BY73CType))]
        [System.Xml.Serialization.XmlElementAttribute("BY74A", typeof(BY74AType))]
        public CommunicationModuleType Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BA83", typeof(BA83Type))]
        [System.Xml.Serialization.XmlElementAttribute("BA88", typeof(BA88Type))]
        public BA8XType Item1 {
            get {
                return this.item1Field;
            }
            set {
                this.item1Field = value;
            }
        }
    }
}

namespace melvania.lib.RelPRVClasses
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class PassiveAxisType : DeflectionAxis_x_Type {
        
        private PassiveAxisParametersType passiveAxis_1_ParametersField;
        
        public PassiveAxisParametersType PassiveAxis_1_Parameters {
            get {
                return this.passiveAxis_1_ParametersField;
            }
            set {
                this.passiveAxis_1_ParametersField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class PassiveAxisParametersType {
        
        private int encoderCountField;
        
        private bool encoderCountFieldSpecified;
        
        private double encoderDividerField;
        
        private bool encoderDividerFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int EncoderCount {
            get {
                return this.encoderCountField;
            }
            set {
                this.encoderCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EncoderCountSpecified {
            get {
                return this.encoderCountFieldSpecified;
            }
            set {
                this.encoderCountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double EncoderDivider {
            get {
                return this.encoderDividerField;
            }
            set {
                this.encoderDividerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EncoderDividerSpecified {
            get {
                return this.encoderDividerFieldSpecified;
            }
            set {
                this.encoderDividerFieldSpecified = value;
            }
        }
    }
}

namespace melvania.lib.RelPRVClasses
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "hwc")]
    public class DeflectionSystemType
    {

        private object itemField;

        private SupportType supportField;

        [System.Xml.Serialization.XmlElementAttribute("DspMotors", typeof(DspMotorsType))]
        [System.Xml.Serialization.XmlElementAttribute("OEMDeflectionA", typeof(OEMDeflectionTypeA))]
        [System.Xml.Serialization.XmlElementAttribute("TmlMotors", typeof(TmlMotorsType))]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }

        public SupportType Support
        {
            get
            {
                return this.supportField;
            }
            set
            {
                this.supportField = value;
            }
        }
    }
}

namespace melvania.lib.RelPRVClasses
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "hwc")]
    public class OutputDividerType
    {
        private int divKField;

        private double lowFrequencyLimitField;

        private double highFrequencyLimitField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DivK
        {
            get
            {
                return this.divKField;
            }
            set
            {
                this.divKField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double LowFrequencyLimit
        {
            get
            {
                return this.lowFrequencyLimitField;
            }
            set
            {
                this.lowFrequencyLimitField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HighFrequencyLimit
        {
            get
            {
                return this.highFrequencyLimitField;
            }
            set
            {
                this.highFrequencyLimitField = value;
            }
        }
    }
}

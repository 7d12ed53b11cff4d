namespace melvania.lib.RelPRVClasses
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "hwc")]
    public class FilterRangeType
    {
        private string nameField;

        private double lowFrequencyField;

        private bool lowFrequencyFieldSpecified;

        private double highFrequencyField;

        private bool highFrequencyFieldSpecified;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double LowFrequency
        {
            get
            {
                return this.lowFrequencyField;
            }
            set
            {
                this.lowFrequencyField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LowFrequencySpecified
        {
            get
            {
                return this.lowFrequencyFieldSpecified;
            }
            set
            {
                this.lowFrequencyFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HighFrequency
        {
            get
            {
                return this.highFrequencyField;
            }
            set
            {
                this.highFrequencyField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HighFrequencySpecified
        {
            get
            {
                return this.highFrequencyFieldSpecified;
            }
            set
            {
                this.highFrequencyFieldSpecified = value;
            }
        }
    }
}

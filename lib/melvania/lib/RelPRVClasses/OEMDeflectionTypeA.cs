namespace melvania.lib.RelPRVClasses
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "hwc")]
    public class OEMDeflectionTypeA
    {
        private TmlMotor_0Type tmlMotor_0Field;

        private PassiveAxisType passiveAxis_1Field;

        public TmlMotor_0Type TmlMotor_0
        {
            get
            {
                return this.tmlMotor_0Field;
            }
            set
            {
                this.tmlMotor_0Field = value;
            }
        }

        public PassiveAxisType PassiveAxis_1
        {
            get
            {
                return this.passiveAxis_1Field;
            }
            set
            {
                this.passiveAxis_1Field = value;
            }
        }
    }
}

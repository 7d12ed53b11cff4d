namespace melvania.lib.RelPRVClasses
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "hwc")]
    public class TmlMotorsType
    {

        private TmlMotor_0Type tmlMotor_0Field;

        private TmlMotor_1Type tmlMotor_1Field;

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

        public TmlMotor_1Type TmlMotor_1
        {
            get
            {
                return this.tmlMotor_1Field;
            }
            set
            {
                this.tmlMotor_1Field = value;
            }
        }
    }
}

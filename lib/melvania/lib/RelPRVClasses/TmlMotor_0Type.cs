namespace melvania.lib.RelPRVClasses
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "hwc")]
    public class TmlMotor_0Type : DeflectionAxis_x_Type
    {

        private TmlMotor_ParametersType tmlMotor_0_ParametersField;

        public TmlMotor_ParametersType TmlMotor_0_Parameters
        {
            get
            {
                return this.tmlMotor_0_ParametersField;
            }
            set
            {
                this.tmlMotor_0_ParametersField = value;
            }
        }
    }
}

namespace melvania.lib.RelPRVClasses
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "hwc")]
    public class TmlMotor_ParametersType : TmlMotorParametersType
    {

        private bool chkMirrorZeroField;

        private bool chkMirrorZeroFieldSpecified;

        private bool mirrorDownField;

        private bool mirrorDownFieldSpecified;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ChkMirrorZero
        {
            get
            {
                return this.chkMirrorZeroField;
            }
            set
            {
                this.chkMirrorZeroField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ChkMirrorZeroSpecified
        {
            get
            {
                return this.chkMirrorZeroFieldSpecified;
            }
            set
            {
                this.chkMirrorZeroFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MirrorDown
        {
            get
            {
                return this.mirrorDownField;
            }
            set
            {
                this.mirrorDownField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MirrorDownSpecified
        {
            get
            {
                return this.mirrorDownFieldSpecified;
            }
            set
            {
                this.mirrorDownFieldSpecified = value;
            }
        }
    }
}

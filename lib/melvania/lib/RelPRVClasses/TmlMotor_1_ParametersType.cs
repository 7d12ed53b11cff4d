namespace melvania.lib.RelPRVClasses
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "hwc")]
    public class TmlMotor_1_ParametersType : TmlMotorParametersType
    {

        private TmlSetupType tmlSetupField;

        private TmlSetupType tmlSetupPosField;

        private TmlSetupType tmlSetupWorkField;

        private int gearBoxField;

        private bool gearBoxFieldSpecified;

        private int forbiddenSectorField;

        private bool forbiddenSectorFieldSpecified;

        private double returnSpeedField;

        private bool returnSpeedFieldSpecified;

        private int rotationAccuracyField;

        private bool rotationAccuracyFieldSpecified;

        private double timeCorrField;

        private bool timeCorrFieldSpecified;

        private bool completePassField;

        private bool completePassFieldSpecified;

        private double velocityFactorField;

        private int inputAxisEncoderCountField;

        private bool inputAxisEncoderCountFieldSpecified;

        public TmlMotor_1_ParametersType()
        {
            this.velocityFactorField = 1D;
        }

        public TmlSetupType TmlSetup
        {
            get
            {
                return this.tmlSetupField;
            }
            set
            {
                this.tmlSetupField = value;
            }
        }

        public TmlSetupType TmlSetupPos
        {
            get
            {
                return this.tmlSetupPosField;
            }
            set
            {
                this.tmlSetupPosField = value;
            }
        }

        public TmlSetupType TmlSetupWork
        {
            get
            {
                return this.tmlSetupWorkField;
            }
            set
            {
                this.tmlSetupWorkField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int GearBox
        {
            get
            {
                return this.gearBoxField;
            }
            set
            {
                this.gearBoxField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GearBoxSpecified
        {
            get
            {
                return this.gearBoxFieldSpecified;
            }
            set
            {
                this.gearBoxFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ForbiddenSector
        {
            get
            {
                return this.forbiddenSectorField;
            }
            set
            {
                this.forbiddenSectorField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ForbiddenSectorSpecified
        {
            get
            {
                return this.forbiddenSectorFieldSpecified;
            }
            set
            {
                this.forbiddenSectorFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double ReturnSpeed
        {
            get
            {
                return this.returnSpeedField;
            }
            set
            {
                this.returnSpeedField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReturnSpeedSpecified
        {
            get
            {
                return this.returnSpeedFieldSpecified;
            }
            set
            {
                this.returnSpeedFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RotationAccuracy
        {
            get
            {
                return this.rotationAccuracyField;
            }
            set
            {
                this.rotationAccuracyField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RotationAccuracySpecified
        {
            get
            {
                return this.rotationAccuracyFieldSpecified;
            }
            set
            {
                this.rotationAccuracyFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double TimeCorr
        {
            get
            {
                return this.timeCorrField;
            }
            set
            {
                this.timeCorrField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeCorrSpecified
        {
            get
            {
                return this.timeCorrFieldSpecified;
            }
            set
            {
                this.timeCorrFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CompletePass
        {
            get
            {
                return this.completePassField;
            }
            set
            {
                this.completePassField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CompletePassSpecified
        {
            get
            {
                return this.completePassFieldSpecified;
            }
            set
            {
                this.completePassFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1D)]
        public double VelocityFactor
        {
            get
            {
                return this.velocityFactorField;
            }
            set
            {
                this.velocityFactorField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int InputAxisEncoderCount
        {
            get
            {
                return this.inputAxisEncoderCountField;
            }
            set
            {
                this.inputAxisEncoderCountField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InputAxisEncoderCountSpecified
        {
            get
            {
                return this.inputAxisEncoderCountFieldSpecified;
            }
            set
            {
                this.inputAxisEncoderCountFieldSpecified = value;
            }
        }
    }
}

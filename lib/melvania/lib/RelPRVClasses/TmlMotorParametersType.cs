namespace melvania.lib.RelPRVClasses
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TmlMotor_1_ParametersType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TmlMotor_ParametersType))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "hwc")]
    public class TmlMotorParametersType
    {

        private double accelerationField;

        private bool accelerationFieldSpecified;

        private int encoderCountField;

        private bool encoderCountFieldSpecified;

        private double encoderDividerField;

        private bool encoderDividerFieldSpecified;

        private bool secondaryEncoderEnabledField;

        private int xilDividerField;

        private double maxSpeedField;

        private bool maxSpeedFieldSpecified;

        private double minSpeedField;

        private bool minSpeedFieldSpecified;

        private int resetTimeField;

        private bool resetTimeFieldSpecified;

        private int tmlAxisField;

        private bool tmlAxisFieldSpecified;

        private int tmlPortField;

        private bool tmlPortFieldSpecified;

        private double parkingPositionField;

        private bool parkingPositionFieldSpecified;

        private bool useMotionStatusField;

        private bool useMotionStatusFieldSpecified;

        private TmlTransportType tmlTransportField;

        private bool tmlTransportFieldSpecified;

        private bool hallEmulationPresentField;

        private int hallEmulationOffsetField;

        private bool hallEmulationOffsetFieldSpecified;

        private int hallEmulationCodeField;

        private bool hallEmulationCodeFieldSpecified;

        private double targetingSpeedField;

        private bool targetingSpeedFieldSpecified;

        public TmlMotorParametersType()
        {
            this.secondaryEncoderEnabledField = false;
            this.xilDividerField = 0;
            this.hallEmulationPresentField = false;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double Acceleration
        {
            get
            {
                return this.accelerationField;
            }
            set
            {
                this.accelerationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AccelerationSpecified
        {
            get
            {
                return this.accelerationFieldSpecified;
            }
            set
            {
                this.accelerationFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int EncoderCount
        {
            get
            {
                return this.encoderCountField;
            }
            set
            {
                this.encoderCountField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EncoderCountSpecified
        {
            get
            {
                return this.encoderCountFieldSpecified;
            }
            set
            {
                this.encoderCountFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double EncoderDivider
        {
            get
            {
                return this.encoderDividerField;
            }
            set
            {
                this.encoderDividerField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EncoderDividerSpecified
        {
            get
            {
                return this.encoderDividerFieldSpecified;
            }
            set
            {
                this.encoderDividerFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SecondaryEncoderEnabled
        {
            get
            {
                return this.secondaryEncoderEnabledField;
            }
            set
            {
                this.secondaryEncoderEnabledField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int XilDivider
        {
            get
            {
                return this.xilDividerField;
            }
            set
            {
                this.xilDividerField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MaxSpeed
        {
            get
            {
                return this.maxSpeedField;
            }
            set
            {
                this.maxSpeedField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxSpeedSpecified
        {
            get
            {
                return this.maxSpeedFieldSpecified;
            }
            set
            {
                this.maxSpeedFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MinSpeed
        {
            get
            {
                return this.minSpeedField;
            }
            set
            {
                this.minSpeedField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinSpeedSpecified
        {
            get
            {
                return this.minSpeedFieldSpecified;
            }
            set
            {
                this.minSpeedFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ResetTime
        {
            get
            {
                return this.resetTimeField;
            }
            set
            {
                this.resetTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ResetTimeSpecified
        {
            get
            {
                return this.resetTimeFieldSpecified;
            }
            set
            {
                this.resetTimeFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TmlAxis
        {
            get
            {
                return this.tmlAxisField;
            }
            set
            {
                this.tmlAxisField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TmlAxisSpecified
        {
            get
            {
                return this.tmlAxisFieldSpecified;
            }
            set
            {
                this.tmlAxisFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TmlPort
        {
            get
            {
                return this.tmlPortField;
            }
            set
            {
                this.tmlPortField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TmlPortSpecified
        {
            get
            {
                return this.tmlPortFieldSpecified;
            }
            set
            {
                this.tmlPortFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double ParkingPosition
        {
            get
            {
                return this.parkingPositionField;
            }
            set
            {
                this.parkingPositionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ParkingPositionSpecified
        {
            get
            {
                return this.parkingPositionFieldSpecified;
            }
            set
            {
                this.parkingPositionFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool UseMotionStatus
        {
            get
            {
                return this.useMotionStatusField;
            }
            set
            {
                this.useMotionStatusField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseMotionStatusSpecified
        {
            get
            {
                return this.useMotionStatusFieldSpecified;
            }
            set
            {
                this.useMotionStatusFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TmlTransportType TmlTransport
        {
            get
            {
                return this.tmlTransportField;
            }
            set
            {
                this.tmlTransportField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TmlTransportSpecified
        {
            get
            {
                return this.tmlTransportFieldSpecified;
            }
            set
            {
                this.tmlTransportFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HallEmulationPresent
        {
            get
            {
                return this.hallEmulationPresentField;
            }
            set
            {
                this.hallEmulationPresentField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int HallEmulationOffset
        {
            get
            {
                return this.hallEmulationOffsetField;
            }
            set
            {
                this.hallEmulationOffsetField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HallEmulationOffsetSpecified
        {
            get
            {
                return this.hallEmulationOffsetFieldSpecified;
            }
            set
            {
                this.hallEmulationOffsetFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int HallEmulationCode
        {
            get
            {
                return this.hallEmulationCodeField;
            }
            set
            {
                this.hallEmulationCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HallEmulationCodeSpecified
        {
            get
            {
                return this.hallEmulationCodeFieldSpecified;
            }
            set
            {
                this.hallEmulationCodeFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double TargetingSpeed
        {
            get
            {
                return this.targetingSpeedField;
            }
            set
            {
                this.targetingSpeedField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TargetingSpeedSpecified
        {
            get
            {
                return this.targetingSpeedFieldSpecified;
            }
            set
            {
                this.targetingSpeedFieldSpecified = value;
            }
        }
    }
}

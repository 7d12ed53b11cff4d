using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace melvania.lib.RelPRVClasses
{
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(Namespace = "hwc")]
    [XmlInclude(typeof(DspMotorMirrorParametersType))]
    [GeneratedCode("xsd", "4.0.30319.1")]
    [DebuggerStepThrough]
    [XmlInclude(typeof(DspMotorAzimuthParametersType))]
    public class DspMotorAxisParametersType
    {
        private DspMotorAxisSetupType dspMotorSetupField;
        private int encoderCountField;
        private bool encoderCountFieldSpecified;
        private double encoderDividerField;
        private bool encoderDividerFieldSpecified;
        private double accelerationField;
        private bool accelerationFieldSpecified;
        private bool secondaryEncoderEnabledField;
        private int xilDividerField;
        private double maxSpeedField;
        private bool maxSpeedFieldSpecified;
        private double minSpeedField;
        private bool minSpeedFieldSpecified;
        private double parkingPositionField;
        private bool parkingPositionFieldSpecified;
        private int hallEmulationOffsetField;
        private bool hallEmulationOffsetFieldSpecified;
        private int hallEmulationCodeField;
        private bool hallEmulationCodeFieldSpecified;
        private double targetingSpeedField;
        private bool targetingSpeedFieldSpecified;
        private int phaseOffsetField;
        private int hallMapField;
        private bool hallSensorPresentField;

        public DspMotorAxisParametersType()
        {
            secondaryEncoderEnabledField = false;
            xilDividerField = 0;
            phaseOffsetField = -1;
            hallMapField = 0;
            hallSensorPresentField = false;
        }

        public DspMotorAxisSetupType DspMotorSetup
        {
            get { return dspMotorSetupField; }
            set { dspMotorSetupField = value; }
        }

        [XmlAttribute]
        public int EncoderCount
        {
            get { return encoderCountField; }
            set { encoderCountField = value; }
        }

        [XmlIgnore]
        public bool EncoderCountSpecified
        {
            get { return encoderCountFieldSpecified; }
            set { encoderCountFieldSpecified = value; }
        }

        [XmlAttribute]
        public double EncoderDivider
        {
            get { return encoderDividerField; }
            set { encoderDividerField = value; }
        }

        [XmlIgnore]
        public bool EncoderDividerSpecified
        {
            get { return encoderDividerFieldSpecified; }
            set { encoderDividerFieldSpecified = value; }
        }

        [XmlAttribute]
        public double Acceleration
        {
            get { return accelerationField; }
            set { accelerationField = value; }
        }

        [XmlIgnore]
        public bool AccelerationSpecified
        {
            get { return accelerationFieldSpecified; }
            set { accelerationFieldSpecified = value; }
        }

        [DefaultValue(false)]
        [XmlAttribute]
        public bool SecondaryEncoderEnabled
        {
            get { return secondaryEncoderEnabledField; }
            set { secondaryEncoderEnabledField = value; }
        }

        [XmlAttribute]
        [DefaultValue(0)]
        public int XilDivider
        {
            get { return xilDividerField; }
            set { xilDividerField = value; }
        }

        [XmlAttribute]
        public double MaxSpeed
        {
            get { return maxSpeedField; }
            set { maxSpeedField = value; }
        }

        [XmlIgnore]
        public bool MaxSpeedSpecified
        {
            get { return maxSpeedFieldSpecified; }
            set { maxSpeedFieldSpecified = value; }
        }

        [XmlAttribute]
        public double MinSpeed
        {
            get { return minSpeedField; }
            set { minSpeedField = value; }
        }

        [XmlIgnore]
        public bool MinSpeedSpecified
        {
            get { return minSpeedFieldSpecified; }
            set { minSpeedFieldSpecified = value; }
        }

        [XmlAttribute]
        public double ParkingPosition
        {
            get { return parkingPositionField; }
            set { parkingPositionField = value; }
        }

        [XmlIgnore]
        public bool ParkingPositionSpecified
        {
            get { return parkingPositionFieldSpecified; }
            set { parkingPositionFieldSpecified = value; }
        }

        [XmlAttribute]
        public int HallEmulationOffset
        {
            get { return hallEmulationOffsetField; }
            set { hallEmulationOffsetField = value; }
        }

        [XmlIgnore]
        public bool HallEmulationOffsetSpecified
        {
            get { return hallEmulationOffsetFieldSpecified; }
            set { hallEmulationOffsetFieldSpecified = value; }
        }

        [XmlAttribute]
        public int HallEmulationCode
        {
            get { return hallEmulationCodeField; }
            set { hallEmulationCodeField = value; }
        }

        [XmlIgnore]
        public bool HallEmulationCodeSpecified
        {
            get { return hallEmulationCodeFieldSpecified; }
            set { hallEmulationCodeFieldSpecified = value; }
        }

        [XmlAttribute]
        public double TargetingSpeed
        {
            get { return targetingSpeedField; }
            set { targetingSpeedField = value; }
        }

        [XmlIgnore]
        public bool TargetingSpeedSpecified
        {
            get { return targetingSpeedFieldSpecified; }
            set { targetingSpeedFieldSpecified = value; }
        }

        [DefaultValue(-1)]
        [XmlAttribute]
        public int PhaseOffset
        {
            get { return phaseOffsetField; }
            set { phaseOffsetField = value; }
        }

        [XmlAttribute]
        [DefaultValue(0)]
        public int HallMap
        {
            get { return hallMapField; }
            set { hallMapField = value; }
        }

        [DefaultValue(false)]
        [XmlAttribute]
        public bool HallSensorPresent
        {
            get { return hallSensorPresentField; }
            set { hallSensorPresentField = value; }
        }
    }

    [Serializable]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [GeneratedCode("xsd", "4.0.30319.1")]
    [XmlType(Namespace = "hwc")]
    public class DspMotorMirrorParametersType : DspMotorAxisParametersType
    {
        private bool chkMirrorZeroField;
        private bool chkMirrorZeroFieldSpecified;
        private bool mirrorDownField;
        private bool mirrorDownFieldSpecified;

        [XmlAttribute]
        public bool ChkMirrorZero
        {
            get { return chkMirrorZeroField; }
            set { chkMirrorZeroField = value; }
        }

        [XmlIgnore]
        public bool ChkMirrorZeroSpecified
        {
            get { return chkMirrorZeroFieldSpecified; }
            set { chkMirrorZeroFieldSpecified = value; }
        }

        [XmlAttribute]
        public bool MirrorDown
        {
            get { return mirrorDownField; }
            set { mirrorDownField = value; }
        }

        [XmlIgnore]
        public bool MirrorDownSpecified
        {
            get { return mirrorDownFieldSpecified; }
            set { mirrorDownFieldSpecified = value; }
        }

        public DspMotorMirrorParametersType()
        {
        }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.1")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "hwc")]
    public class DspMotorAxisSetupType
    {
        private int pOLESField;
        private bool pOLESFieldSpecified;
        private int rOTVELField;
        private bool rOTVELFieldSpecified;
        private int fORCEField;
        private bool fORCEFieldSpecified;
        private int sFORCEField;
        private bool sFORCEFieldSpecified;
        private double tIMEOUTField;
        private bool tIMEOUTFieldSpecified;
        private int kVELField;
        private bool kVELFieldSpecified;
        private int kANGField;
        private bool kANGFieldSpecified;
        private double vDMAXField;
        private bool vDMAXFieldSpecified;
        private int fDECField;
        private bool fDECFieldSpecified;
        private int mFDECField;
        private bool mFDECFieldSpecified;
        private int aFLAGSField;
        private bool aFLAGSFieldSpecified;
        private double vELTOLField;
        private bool vELTOLFieldSpecified;
        private double vELZEROField;
        private bool vELZEROFieldSpecified;
        private double pOSTOLField;
        private bool pOSTOLFieldSpecified;
        private int mAXSTEPSField;
        private bool mAXSTEPSFieldSpecified;
        private double vMAXField;
        private bool vMAXFieldSpecified;
        private double vLIMField;
        private bool vLIMFieldSpecified;
        private double oVCField;
        private bool oVCFieldSpecified;
        private double cURLIMField;
        private bool cURLIMFieldSpecified;
        private int kINTField;
        private bool kINTFieldSpecified;
        private double hALLCORField;
        private bool hALLCORFieldSpecified;
        private int fLIMITField;
        private bool fLIMITFieldSpecified;
        private int iNDTOLField;
        private bool iNDTOLFieldSpecified;
        private int vELMAXField;
        private bool vELMAXFieldSpecified;
        private int wVELField;
        private bool wVELFieldSpecified;
        private double kEEPTIMEField;
        private bool kEEPTIMEFieldSpecified;
        private int kACCField;
        private bool kACCFieldSpecified;

        [XmlAttribute]
        public int POLES
        {
            get { return pOLESField; }
            set { pOLESField = value; }
        }

        [XmlIgnore]
        public bool POLESSpecified
        {
            get { return pOLESFieldSpecified; }
            set { pOLESFieldSpecified = value; }
        }

        [XmlAttribute]
        public int ROTVEL
        {
            get { return rOTVELField; }
            set { rOTVELField = value; }
        }

        [XmlIgnore]
        public bool ROTVELSpecified
        {
            get { return rOTVELFieldSpecified; }
            set { rOTVELFieldSpecified = value; }
        }

        [XmlAttribute]
        public int FORCE
        {
            get { return fORCEField; }
            set { fORCEField = value; }
        }

        [XmlIgnore]
        public bool FORCESpecified
        {
            get { return fORCEFieldSpecified; }
            set { fORCEFieldSpecified = value; }
        }

        [XmlAttribute]
        public int SFORCE
        {
            get { return sFORCEField; }
            set { sFORCEField = value; }
        }

        [XmlIgnore]
        public bool SFORCESpecified
        {
            get { return sFORCEFieldSpecified; }
            set { sFORCEFieldSpecified = value; }
        }

        [XmlAttribute]
        public double TIMEOUT
        {
            get { return tIMEOUTField; }
            set { tIMEOUTField = value; }
        }

        [XmlIgnore]
        public bool TIMEOUTSpecified
        {
            get { return tIMEOUTFieldSpecified; }
            set { tIMEOUTFieldSpecified = value; }
        }

        [XmlAttribute]
        public int KVEL
        {
            get { return kVELField; }
            set { kVELField = value; }
        }

        [XmlIgnore]
        public bool KVELSpecified
        {
            get { return kVELFieldSpecified; }
            set { kVELFieldSpecified = value; }
        }

        [XmlAttribute]
        public int KANG
        {
            get { return kANGField; }
            set { kANGField = value; }
        }

        [XmlIgnore]
        public bool KANGSpecified
        {
            get { return kANGFieldSpecified; }
            set { kANGFieldSpecified = value; }
        }

        [XmlAttribute]
        public double VDMAX
        {
            get { return vDMAXField; }
            set { vDMAXField = value; }
        }

        [XmlIgnore]
        public bool VDMAXSpecified
        {
            get { return vDMAXFieldSpecified; }
            set { vDMAXFieldSpecified = value; }
        }

        [XmlAttribute]
        public int FDEC
        {
            get { return fDECField; }
            set { fDECField = value; }
        }

        [XmlIgnore]
        public bool FDECSpecified
        {
            get { return fDECFieldSpecified; }
            set { fDECFieldSpecified = value; }
        }

        [XmlAttribute]
        public int MFDEC
        {
            get { return mFDECField; }
            set { mFDECField = value; }
        }

        [XmlIgnore]
        public bool MFDECSpecified
        {
            get { return mFDECFieldSpecified; }
            set { mFDECFieldSpecified = value; }
        }

        [XmlAttribute]
        public int AFLAGS
        {
            get { return aFLAGSField; }
            set { aFLAGSField = value; }
        }

        [XmlIgnore]
        public bool AFLAGSSpecified
        {
            get { return aFLAGSFieldSpecified; }
            set { aFLAGSFieldSpecified = value; }
        }

        [XmlAttribute]
        public double VELTOL
        {
            get { return vELTOLField; }
            set { vELTOLField = value; }
        }

        [XmlIgnore]
        public bool VELTOLSpecified
        {
            get { return vELTOLFieldSpecified; }
            set { vELTOLFieldSpecified = value; }
        }

        [XmlAttribute]
        public double VELZERO
        {
            get { return vELZEROField; }
            set { vELZEROField = value; }
        }

        [XmlIgnore]
        public bool VELZEROSpecified
        {
            get { return vELZEROFieldSpecified; }
            set { vELZEROFieldSpecified = value; }
        }

        [XmlAttribute]
        public double POSTOL
        {
            get { return pOSTOLField; }
            set { pOSTOLField = value; }
        }

        [XmlIgnore]
        public bool POSTOLSpecified
        {
            get { return pOSTOLFieldSpecified; }
            set { pOSTOLFieldSpecified = value; }
        }

        [XmlAttribute]
        public int MAXSTEPS
        {
            get { return mAXSTEPSField; }
            set { mAXSTEPSField = value; }
        }

        [XmlIgnore]
        public bool MAXSTEPSSpecified
        {
            get { return mAXSTEPSFieldSpecified; }
            set { mAXSTEPSFieldSpecified = value; }
        }

        [XmlAttribute]
        public double VMAX
        {
            get { return vMAXField; }
            set { vMAXField = value; }
        }

        [XmlIgnore]
        public bool VMAXSpecified
        {
            get { return vMAXFieldSpecified; }
            set { vMAXFieldSpecified = value; }
        }

        [XmlAttribute]
        public double VLIM
        {
            get { return vLIMField; }
            set { vLIMField = value; }
        }

        [XmlIgnore]
        public bool VLIMSpecified
        {
            get { return vLIMFieldSpecified; }
            set { vLIMFieldSpecified = value; }
        }

        [XmlAttribute]
        public double OVC
        {
            get { return oVCField; }
            set { oVCField = value; }
        }

        [XmlIgnore]
        public bool OVCSpecified
        {
            get { return oVCFieldSpecified; }
            set { oVCFieldSpecified = value; }
        }

        [XmlAttribute]
        public double CURLIM
        {
            get { return cURLIMField; }
            set { cURLIMField = value; }
        }

        [XmlIgnore]
        public bool CURLIMSpecified
        {
            get { return cURLIMFieldSpecified; }
            set { cURLIMFieldSpecified = value; }
        }

        [XmlAttribute]
        public int KINT
        {
            get { return kINTField; }
            set { kINTField = value; }
        }

        [XmlIgnore]
        public bool KINTSpecified
        {
            get { return kINTFieldSpecified; }
            set { kINTFieldSpecified = value; }
        }

        [XmlAttribute]
        public double HALLCOR
        {
            get { return hALLCORField; }
            set { hALLCORField = value; }
        }

        [XmlIgnore]
        public bool HALLCORSpecified
        {
            get { return hALLCORFieldSpecified; }
            set { hALLCORFieldSpecified = value; }
        }

        [XmlAttribute]
        public int FLIMIT
        {
            get { return fLIMITField; }
            set { fLIMITField = value; }
        }

        [XmlIgnore]
        public bool FLIMITSpecified
        {
            get { return fLIMITFieldSpecified; }
            set { fLIMITFieldSpecified = value; }
        }

        [XmlAttribute]
        public int INDTOL
        {
            get { return iNDTOLField; }
            set { iNDTOLField = value; }
        }

        [XmlIgnore]
        public bool INDTOLSpecified
        {
            get { return iNDTOLFieldSpecified; }
            set { iNDTOLFieldSpecified = value; }
        }

        [XmlAttribute]
        public int VELMAX
        {
            get { return vELMAXField; }
            set { vELMAXField = value; }
        }

        [XmlIgnore]
        public bool VELMAXSpecified
        {
            get { return vELMAXFieldSpecified; }
            set { vELMAXFieldSpecified = value; }
        }

        [XmlAttribute]
        public int WVEL
        {
            get { return wVELField; }
            set { wVELField = value; }
        }

        [XmlIgnore]
        public bool WVELSpecified
        {
            get { return wVELFieldSpecified; }
            set { wVELFieldSpecified = value; }
        }

        [XmlAttribute]
        public double KEEPTIME
        {
            get { return kEEPTIMEField; }
            set { kEEPTIMEField = value; }
        }

        [XmlIgnore]
        public bool KEEPTIMESpecified
        {
            get { return kEEPTIMEFieldSpecified; }
            set { kEEPTIMEFieldSpecified = value; }
        }

        [XmlAttribute]
        public int KACC
        {
            get { return kACCField; }
            set { kACCField = value; }
        }

        [XmlIgnore]
        public bool KACCSpecified
        {
            get { return kACCFieldSpecified; }
            set { kACCFieldSpecified = value; }
        }

        public DspMotorAxisSetupType()
        {
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "hwc")]
    [GeneratedCode("xsd", "4.0.30319.1")]
    public class DspMotorAzimuthParametersType : DspMotorAxisParametersType
    {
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

        public DspMotorAzimuthParametersType()
        {
            velocityFactorField = 1D;
        }

        [XmlAttribute]
        public int GearBox
        {
            get { return gearBoxField; }
            set { gearBoxField = value; }
        }

        [XmlIgnore]
        public bool GearBoxSpecified
        {
            get { return gearBoxFieldSpecified; }
            set { gearBoxFieldSpecified = value; }
        }

        [XmlAttribute]
        public int ForbiddenSector
        {
            get { return forbiddenSectorField; }
            set { forbiddenSectorField = value; }
        }

        [XmlIgnore]
        public bool ForbiddenSectorSpecified
        {
            get { return forbiddenSectorFieldSpecified; }
            set { forbiddenSectorFieldSpecified = value; }
        }

        [XmlAttribute]
        public double ReturnSpeed
        {
            get { return returnSpeedField; }
            set { returnSpeedField = value; }
        }

        [XmlIgnore]
        public bool ReturnSpeedSpecified
        {
            get { return returnSpeedFieldSpecified; }
            set { returnSpeedFieldSpecified = value; }
        }

        [XmlAttribute]
        public int RotationAccuracy
        {
            get { return rotationAccuracyField; }
            set { rotationAccuracyField = value; }
        }

        [XmlIgnore]
        public bool RotationAccuracySpecified
        {
            get { return rotationAccuracyFieldSpecified; }
            set { rotationAccuracyFieldSpecified = value; }
        }

        [XmlAttribute]
        public double TimeCorr
        {
            get { return timeCorrField; }
            set { timeCorrField = value; }
        }

        [XmlIgnore]
        public bool TimeCorrSpecified
        {
            get { return timeCorrFieldSpecified; }
            set { timeCorrFieldSpecified = value; }
        }

        [XmlAttribute]
        public bool CompletePass
        {
            get { return completePassField; }
            set { completePassField = value; }
        }

        [XmlIgnore]
        public bool CompletePassSpecified
        {
            get { return completePassFieldSpecified; }
            set { completePassFieldSpecified = value; }
        }

        [DefaultValue(1D)]
        [XmlAttribute]
        public double VelocityFactor
        {
            get { return velocityFactorField; }
            set { velocityFactorField = value; }
        }

        [XmlAttribute]
        public int InputAxisEncoderCount
        {
            get { return inputAxisEncoderCountField; }
            set { inputAxisEncoderCountField = value; }
        }

        [XmlIgnore]
        public bool InputAxisEncoderCountSpecified
        {
            get { return inputAxisEncoderCountFieldSpecified; }
            set { inputAxisEncoderCountFieldSpecified = value; }
        }
    }

    [Serializable]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "hwc")]
    [GeneratedCode("xsd", "4.0.30319.1")]
    public class PassiveAxisType : DeflectionAxis_x_Type
    {
        private PassiveAxisParametersType passiveAxis_1_ParametersField;

        public PassiveAxisParametersType PassiveAxis_1_Parameters
        {
            get { return passiveAxis_1_ParametersField; }
            set { passiveAxis_1_ParametersField = value; }
        }

        public PassiveAxisType()
        {
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "hwc")]
    [GeneratedCode("xsd", "4.0.30319.1")]
    public class PassiveAxisParametersType
    {
        private int encoderCountField;
        private bool encoderCountFieldSpecified;
        private double encoderDividerField;
        private bool encoderDividerFieldSpecified;

        [XmlAttribute]
        public int EncoderCount
        {
            get { return encoderCountField; }
            set { encoderCountField = value; }
        }

        [XmlIgnore]
        public bool EncoderCountSpecified
        {
            get { return encoderCountFieldSpecified; }
            set { encoderCountFieldSpecified = value; }
        }

        [XmlAttribute]
        public double EncoderDivider
        {
            get { return encoderDividerField; }
            set { encoderDividerField = value; }
        }

        [XmlIgnore]
        public bool EncoderDividerSpecified
        {
            get { return encoderDividerFieldSpecified; }
            set { encoderDividerFieldSpecified = value; }
        }

        public PassiveAxisParametersType()
        {
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [GeneratedCode("xsd", "4.0.30319.1")]
    [XmlType(Namespace = "hwc")]
    [DesignerCategory("code")]
    public class DspMotorAzimuthType : DeflectionAxis_x_Type
    {
        private DspMotorAzimuthParametersType dspMotorAzimuthParametersField;

        public DspMotorAzimuthParametersType DspMotorAzimuthParameters
        {
            get { return dspMotorAzimuthParametersField; }
            set { dspMotorAzimuthParametersField = value; }
        }

        public DspMotorAzimuthType()
        {
        }
    }

    [Serializable]
    [DesignerCategory("code")]
    [GeneratedCode("xsd", "4.0.30319.1")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "hwc")]
    public class TmlMotor_1Type : DeflectionAxis_x_Type
    {
        private TmlMotor_1_ParametersType tmlMotor_1_ParametersField;

        public TmlMotor_1_ParametersType TmlMotor_1_Parameters
        {
            get { return tmlMotor_1_ParametersField; }
            set { tmlMotor_1_ParametersField = value; }
        }

        public TmlMotor_1Type()
        {
        }
    }
}

// Classes of the parameter file (.zendenix) that the files beside this one use and that are
// not in the tree: written from their users (RelPrvContent, ZENDENIXMerge, the station
// descriptions, zendenix.verify), with only the members those use.
namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;

    /// <summary>
    /// One operation recorded in the history of a parameter file, or in the Operations list of a correction file.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    public class HistoryItemType {
        
        private string operatorIDField;
        
        private string operationEpisodeIDField;
        
        private string operationDateTimeField;
        
        private string operationParametersField;
        
        private string softwareVersionField;
        
        private string workPlaceField;
        
        private string zENDENIXDeviceIDField;
        
        private int zENDENIXSeqNumberField;
        
        private string includingDateTimeField;
        
        private string includingOperatorIDField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OperatorID {
            get {
                return this.operatorIDField;
            }
            set {
                this.operatorIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OperationEpisodeID {
            get {
                return this.operationEpisodeIDField;
            }
            set {
                this.operationEpisodeIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OperationDateTime {
            get {
                return this.operationDateTimeField;
            }
            set {
                this.operationDateTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OperationParameters {
            get {
                return this.operationParametersField;
            }
            set {
                this.operationParametersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SoftwareVersion {
            get {
                return this.softwareVersionField;
            }
            set {
                this.softwareVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WorkPlace {
            get {
                return this.workPlaceField;
            }
            set {
                this.workPlaceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ZENDENIXDeviceID {
            get {
                return this.zENDENIXDeviceIDField;
            }
            set {
                this.zENDENIXDeviceIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ZENDENIXSeqNumber {
            get {
                return this.zENDENIXSeqNumberField;
            }
            set {
                this.zENDENIXSeqNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IncludingDateTime {
            get {
                return this.includingDateTimeField;
            }
            set {
                this.includingDateTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IncludingOperatorID {
            get {
                return this.includingOperatorIDField;
            }
            set {
                this.includingOperatorIDField = value;
            }
        }
    }
    
    /// <summary>
    /// Version, maintenance flag and optional expiration date of the parameter file itself.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    public class ParameterFileIdentificationType {
        
        private ExpirationDateType expirationDateField;
        
        private bool maintModeField;
        
        private int zENDENIXVersionField;
        
        /// <remarks/>
        public ExpirationDateType ExpirationDate {
            get {
                return this.expirationDateField;
            }
            set {
                this.expirationDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MaintMode {
            get {
                return this.maintModeField;
            }
            set {
                this.maintModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ZENDENIXVersion {
            get {
                return this.zENDENIXVersionField;
            }
            set {
                this.zENDENIXVersionField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    public class ExpirationDateType {
        
        private int yearField;
        
        private int monthField;
        
        private int dayField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Year {
            get {
                return this.yearField;
            }
            set {
                this.yearField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Month {
            get {
                return this.monthField;
            }
            set {
                this.monthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Day {
            get {
                return this.dayField;
            }
            set {
                this.dayField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class UsageType {
        
        private bool cBUS_LaserSafetyField;
        
        private bool cBUS_LaserSafetyFieldSpecified;
        
        private double max_CrosstalkField;
        
        private bool max_CrosstalkFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CBUS_LaserSafety {
            get {
                return this.cBUS_LaserSafetyField;
            }
            set {
                this.cBUS_LaserSafetyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CBUS_LaserSafetySpecified {
            get {
                return this.cBUS_LaserSafetyFieldSpecified;
            }
            set {
                this.cBUS_LaserSafetyFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double Max_Crosstalk {
            get {
                return this.max_CrosstalkField;
            }
            set {
                this.max_CrosstalkField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Max_CrosstalkSpecified {
            get {
                return this.max_CrosstalkFieldSpecified;
            }
            set {
                this.max_CrosstalkFieldSpecified = value;
            }
        }
    }
    
    /// <summary>
    /// Frequency synthesizer and window settings of one or more operation modes.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class CommonParametersType {
        
        private string opModeKeyField;
        
        private int fSyntDividerField;
        
        private int refDividerAField;
        
        private int windowLengthField;
        
        private int windowLength2Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FSyntDivider {
            get {
                return this.fSyntDividerField;
            }
            set {
                this.fSyntDividerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RefDividerA {
            get {
                return this.refDividerAField;
            }
            set {
                this.refDividerAField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int WindowLength {
            get {
                return this.windowLengthField;
            }
            set {
                this.windowLengthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int WindowLength2 {
            get {
                return this.windowLength2Field;
            }
            set {
                this.windowLength2Field = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class ConvDeviceType {
        
        private ConvDevice_ParametersType[] convDevice_ParametersField;
        
        private int iDField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ConvDevice_Parameters")]
        public ConvDevice_ParametersType[] ConvDevice_Parameters {
            get {
                return this.convDevice_ParametersField;
            }
            set {
                this.convDevice_ParametersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ID {
            get {
                return this.iDField;
            }
            set {
                this.iDField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class ConvDevice_ParametersType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private bool activeField;
        
        private int nPeriodsField;
        
        private int aDC0Field;
        
        private int aDC1Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Active {
            get {
                return this.activeField;
            }
            set {
                this.activeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NPeriods {
            get {
                return this.nPeriodsField;
            }
            set {
                this.nPeriodsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ADC0 {
            get {
                return this.aDC0Field;
            }
            set {
                this.aDC0Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ADC1 {
            get {
                return this.aDC1Field;
            }
            set {
                this.aDC1Field = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class HFDeviceType {
        
        private HFDevice_ParametersType[] hFDevice_ParametersField;
        
        private string roleSField;
        
        private string roleHField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HFDevice_Parameters")]
        public HFDevice_ParametersType[] HFDevice_Parameters {
            get {
                return this.hFDevice_ParametersField;
            }
            set {
                this.hFDevice_ParametersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RoleS {
            get {
                return this.roleSField;
            }
            set {
                this.roleSField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RoleH {
            get {
                return this.roleHField;
            }
            set {
                this.roleHField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class HFDevice_ParametersType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private bool activeField;
        
        private int multiplierSField;
        
        private int multiplierHField;
        
        private int divKField;
        
        private bool divKFieldSpecified;
        
        private string oscField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Active {
            get {
                return this.activeField;
            }
            set {
                this.activeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MultiplierS {
            get {
                return this.multiplierSField;
            }
            set {
                this.multiplierSField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MultiplierH {
            get {
                return this.multiplierHField;
            }
            set {
                this.multiplierHField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DivK {
            get {
                return this.divKField;
            }
            set {
                this.divKField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DivKSpecified {
            get {
                return this.divKFieldSpecified;
            }
            set {
                this.divKFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Osc {
            get {
                return this.oscField;
            }
            set {
                this.oscField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class LFDeviceType {
        
        private LFDevice_ParametersType[] lFDevice_ParametersField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LFDevice_Parameters")]
        public LFDevice_ParametersType[] LFDevice_Parameters {
            get {
                return this.lFDevice_ParametersField;
            }
            set {
                this.lFDevice_ParametersField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class LFDevice_ParametersType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private int refDividerBField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RefDividerB {
            get {
                return this.refDividerBField;
            }
            set {
                this.refDividerBField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class ConvDeviceBR18Type {
        
        private ConvDeviceBR18_ParametersType[] convDevice_ParametersField;
        
        private int iDField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ConvDevice_Parameters")]
        public ConvDeviceBR18_ParametersType[] ConvDevice_Parameters {
            get {
                return this.convDevice_ParametersField;
            }
            set {
                this.convDevice_ParametersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ID {
            get {
                return this.iDField;
            }
            set {
                this.iDField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class ConvDeviceBR18_ParametersType {
        
        private string opModeKeyField;
        
        private int nPeriodsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NPeriods {
            get {
                return this.nPeriodsField;
            }
            set {
                this.nPeriodsField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class HeterodyneDeviceBR18Type {
        
        private HeterodyneDeviceBR18_ParametersType[] heterodyneDevice_ParametersField;
        
        private int iDField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HeterodyneDevice_Parameters")]
        public HeterodyneDeviceBR18_ParametersType[] HeterodyneDevice_Parameters {
            get {
                return this.heterodyneDevice_ParametersField;
            }
            set {
                this.heterodyneDevice_ParametersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ID {
            get {
                return this.iDField;
            }
            set {
                this.iDField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class HeterodyneDeviceBR18_ParametersType {
        
        private string opModeKeyField;
        
        private int multiplierField;
        
        private int divKField;
        
        private bool divKFieldSpecified;
        
        private string oscField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Multiplier {
            get {
                return this.multiplierField;
            }
            set {
                this.multiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DivK {
            get {
                return this.divKField;
            }
            set {
                this.divKField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DivKSpecified {
            get {
                return this.divKFieldSpecified;
            }
            set {
                this.divKFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Osc {
            get {
                return this.oscField;
            }
            set {
                this.oscField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class BitGenDeviceBR18Type {
        
        private BitGenDeviceBR18_ParametersType[] bitGenDeviceBR18_ParametersField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BitGenDeviceBR18_Parameters")]
        public BitGenDeviceBR18_ParametersType[] BitGenDeviceBR18_Parameters {
            get {
                return this.bitGenDeviceBR18_ParametersField;
            }
            set {
                this.bitGenDeviceBR18_ParametersField = value;
            }
        }
    }
    
    /// <summary>
    /// NPeriods and Coeffs are lists of numbers separated by blanks or commas.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class BitGenDeviceBR18_ParametersType {
        
        private string opModeKeyField;
        
        private string genTypeField;
        
        private int rateCoeffField;
        
        private int lSequenceField;
        
        private string nPeriodsField;
        
        private string coeffsField;
        
        private string sequenceField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GenType {
            get {
                return this.genTypeField;
            }
            set {
                this.genTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RateCoeff {
            get {
                return this.rateCoeffField;
            }
            set {
                this.rateCoeffField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int LSequence {
            get {
                return this.lSequenceField;
            }
            set {
                this.lSequenceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NPeriods {
            get {
                return this.nPeriodsField;
            }
            set {
                this.nPeriodsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Coeffs {
            get {
                return this.coeffsField;
            }
            set {
                this.coeffsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Sequence {
            get {
                return this.sequenceField;
            }
            set {
                this.sequenceField = value;
            }
        }
    }
    
    /// <summary>
    /// Value of one C-BUS parameter for the operation modes in OpModeKey (separated by ';'); A, B, T0, V0 and the flags describe its temperature correction.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class CBUS_ParameterType {
        
        private string nameField;
        
        private string valueField;
        
        private string opModeKeyField;
        
        private double aField;
        
        private bool aFieldSpecified;
        
        private double bField;
        
        private bool bFieldSpecified;
        
        private double t0Field;
        
        private bool t0FieldSpecified;
        
        private double v0Field;
        
        private bool v0FieldSpecified;
        
        private bool tCorrEnabledField;
        
        private bool tCorrEnabledFieldSpecified;
        
        private bool autoField;
        
        private bool hasAutoModeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double A {
            get {
                return this.aField;
            }
            set {
                this.aField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ASpecified {
            get {
                return this.aFieldSpecified;
            }
            set {
                this.aFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double B {
            get {
                return this.bField;
            }
            set {
                this.bField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BSpecified {
            get {
                return this.bFieldSpecified;
            }
            set {
                this.bFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double T0 {
            get {
                return this.t0Field;
            }
            set {
                this.t0Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool T0Specified {
            get {
                return this.t0FieldSpecified;
            }
            set {
                this.t0FieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double V0 {
            get {
                return this.v0Field;
            }
            set {
                this.v0Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool V0Specified {
            get {
                return this.v0FieldSpecified;
            }
            set {
                this.v0FieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool TCorrEnabled {
            get {
                return this.tCorrEnabledField;
            }
            set {
                this.tCorrEnabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TCorrEnabledSpecified {
            get {
                return this.tCorrEnabledFieldSpecified;
            }
            set {
                this.tCorrEnabledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Auto {
            get {
                return this.autoField;
            }
            set {
                this.autoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HasAutoMode {
            get {
                return this.hasAutoModeField;
            }
            set {
                this.hasAutoModeField = value;
            }
        }
    }
    
    /// <summary>
    /// Common part of every station of a C-BUS module.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class CBUSStationType {
        
        private bool enabledField;
        
        private int dIAGField;
        
        private CBUS_ID_Type cBUS_IDField;
        
        private bool cBUS_IDFieldSpecified;
        
        private MODULE_ADDR_Type mODULE_ADDRField;
        
        private bool mODULE_ADDRFieldSpecified;
        
        private int fIRMWARE_VERField;
        
        private bool fIRMWARE_VERFieldSpecified;
        
        private int fIRMWARE_CSMField;
        
        private bool fIRMWARE_CSMFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DIAG {
            get {
                return this.dIAGField;
            }
            set {
                this.dIAGField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public CBUS_ID_Type CBUS_ID {
            get {
                return this.cBUS_IDField;
            }
            set {
                this.cBUS_IDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CBUS_IDSpecified {
            get {
                return this.cBUS_IDFieldSpecified;
            }
            set {
                this.cBUS_IDFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public MODULE_ADDR_Type MODULE_ADDR {
            get {
                return this.mODULE_ADDRField;
            }
            set {
                this.mODULE_ADDRField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MODULE_ADDRSpecified {
            get {
                return this.mODULE_ADDRFieldSpecified;
            }
            set {
                this.mODULE_ADDRFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FIRMWARE_VER {
            get {
                return this.fIRMWARE_VERField;
            }
            set {
                this.fIRMWARE_VERField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FIRMWARE_VERSpecified {
            get {
                return this.fIRMWARE_VERFieldSpecified;
            }
            set {
                this.fIRMWARE_VERFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FIRMWARE_CSM {
            get {
                return this.fIRMWARE_CSMField;
            }
            set {
                this.fIRMWARE_CSMField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FIRMWARE_CSMSpecified {
            get {
                return this.fIRMWARE_CSMFieldSpecified;
            }
            set {
                this.fIRMWARE_CSMFieldSpecified = value;
            }
        }
    }
    
    /// <summary>
    /// The stations of one C-BUS module, one member per station.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class ProcessorsType {
        
        private LSFTYType lSFTYField;
        
        /// <remarks/>
        public LSFTYType LSFTY {
            get {
                return this.lSFTYField;
            }
            set {
                this.lSFTYField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class S3DLxType : CBUSStationType {
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class S3DOType : CBUSStationType {
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class S3DEType : CBUSStationType {
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class S3DFType : CBUSStationType {
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class CPU1Type : CBUSStationType {
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class PWRType : CBUSStationType {
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class PWRBW64Type : CBUSStationType {
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class ADCCBUSType : CBUSStationType {
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class TSTType : CBUSStationType {
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class INCLINOMETERType : CBUSStationType {
    }
    
    /// <summary>
    /// Laser safety station.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class LSFTYType : CBUSStationType {
        
        private ADC10_ParametersType[] aDC10_ParametersField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ADC10_Parameters")]
        public ADC10_ParametersType[] ADC10_Parameters {
            get {
                return this.aDC10_ParametersField;
            }
            set {
                this.aDC10_ParametersField = value;
            }
        }
    }
    
    /// <summary>
    /// Frequency synthesizer station with its oscillators and modulation filter ranges.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class SYNTHESIZERType : CBUSStationType {
        
        private OscillatorType[] oscillatorsField;
        
        private FilterRangeType[] modulationFilterField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Oscillator", IsNullable=false)]
        public OscillatorType[] Oscillators {
            get {
                return this.oscillatorsField;
            }
            set {
                this.oscillatorsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ModulationFilter")]
        public FilterRangeType[] ModulationFilter {
            get {
                return this.modulationFilterField;
            }
            set {
                this.modulationFilterField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class OscillatorType {
        
        private OutputDividerType[] outputDividerField;
        
        private OscIDType oscIDField;
        
        private OscActivityType oscActivityField;
        
        private OscRoleType oscRoleField;
        
        private int dividerMaxField;
        
        private int dividerMinField;
        
        private int multiplierMaxField;
        
        private int multiplierMinField;
        
        private double referenceHighField;
        
        private double referenceLowField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OutputDivider")]
        public OutputDividerType[] OutputDivider {
            get {
                return this.outputDividerField;
            }
            set {
                this.outputDividerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public OscIDType OscID {
            get {
                return this.oscIDField;
            }
            set {
                this.oscIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public OscActivityType OscActivity {
            get {
                return this.oscActivityField;
            }
            set {
                this.oscActivityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public OscRoleType OscRole {
            get {
                return this.oscRoleField;
            }
            set {
                this.oscRoleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DividerMax {
            get {
                return this.dividerMaxField;
            }
            set {
                this.dividerMaxField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DividerMin {
            get {
                return this.dividerMinField;
            }
            set {
                this.dividerMinField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MultiplierMax {
            get {
                return this.multiplierMaxField;
            }
            set {
                this.multiplierMaxField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MultiplierMin {
            get {
                return this.multiplierMinField;
            }
            set {
                this.multiplierMinField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double ReferenceHigh {
            get {
                return this.referenceHighField;
            }
            set {
                this.referenceHighField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double ReferenceLow {
            get {
                return this.referenceLowField;
            }
            set {
                this.referenceLowField = value;
            }
        }
    }
    
    /// <summary>
    /// Scaling A, B of one ADC10 channel.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class ADC10_ParametersType {
        
        private int channelField;
        
        private double aField;
        
        private double bField;
        
        private string unitsField;
        
        private string descrField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Channel {
            get {
                return this.channelField;
            }
            set {
                this.channelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double A {
            get {
                return this.aField;
            }
            set {
                this.aField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double B {
            get {
                return this.bField;
            }
            set {
                this.bField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Units {
            get {
                return this.unitsField;
            }
            set {
                this.unitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Descr {
            get {
                return this.descrField;
            }
            set {
                this.descrField = value;
            }
        }
    }
    
    /// <summary>
    /// Scaling A, B for one AD0 gain value.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class AD0GN_ParametersType {
        
        private int valueField;
        
        private double aField;
        
        private double bField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double A {
            get {
                return this.aField;
            }
            set {
                this.aField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double B {
            get {
                return this.bField;
            }
            set {
                this.bField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class CBUSParameterDefinitionType {
        
        private string nameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
    
    /// <summary>
    /// One temperature sensor of a station.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class TSENSORType {
        
        private int iNDEXField;
        
        private string dS_EEPROMField;
        
        private TSRole roleField;
        
        private bool enabledField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int INDEX {
            get {
                return this.iNDEXField;
            }
            set {
                this.iNDEXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DS_EEPROM {
            get {
                return this.dS_EEPROMField;
            }
            set {
                this.dS_EEPROMField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TSRole Role {
            get {
                return this.roleField;
            }
            set {
                this.roleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FunctionalBlockType {
        
        private FBRole roleField;
        
        private bool enabledField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public FBRole Role {
            get {
                return this.roleField;
            }
            set {
                this.roleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBFanType {
        
        private FanRole roleField;
        
        private bool enabledField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public FanRole Role {
            get {
                return this.roleField;
            }
            set {
                this.roleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBCBUSDataStreamType {
        
        private PacketId packetIdField;
        
        private StreamRole roleField;
        
        private bool enabledField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PacketId PacketId {
            get {
                return this.packetIdField;
            }
            set {
                this.packetIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public StreamRole Role {
            get {
                return this.roleField;
            }
            set {
                this.roleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBAudioIndicatorType {
        
        private bool enabledField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBBatteryType {
        
        private bool enabledField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBBlueFox3CameraSetType {
        
        private FBBlueFox3CameraType[] cameraField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Camera")]
        public FBBlueFox3CameraType[] Camera {
            get {
                return this.cameraField;
            }
            set {
                this.cameraField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBBlueFox3CameraType {
        
        private string typeField;
        
        private string nameField;
        
        private string selectKeyField;
        
        private double hAngleField;
        
        private double dirAngleField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SelectKey {
            get {
                return this.selectKeyField;
            }
            set {
                this.selectKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HAngle {
            get {
                return this.hAngleField;
            }
            set {
                this.hAngleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double DirAngle {
            get {
                return this.dirAngleField;
            }
            set {
                this.dirAngleField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBDMMCameraSetType {
        
        private FBDMMCameraType[] dMMCameraField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DMMCamera")]
        public FBDMMCameraType[] DMMCamera {
            get {
                return this.dMMCameraField;
            }
            set {
                this.dMMCameraField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBDMMCameraType {
        
        private string typeField;
        
        private string nameField;
        
        private string selectKeyField;
        
        private double hAngleField;
        
        private double dirAngleField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SelectKey {
            get {
                return this.selectKeyField;
            }
            set {
                this.selectKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HAngle {
            get {
                return this.hAngleField;
            }
            set {
                this.hAngleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double DirAngle {
            get {
                return this.dirAngleField;
            }
            set {
                this.dirAngleField = value;
            }
        }
    }
}

// Classes of the parameter file (.zendenix) that the files beside this one use and that are
// not in the tree: written from their users (RelPrvContent, ZENDENIXMerge, the station
// descriptions, zendenix.verify), with only the members those use.
namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;

    /// <summary>
    /// One operation recorded in the history of a parameter file, or in the Operations list of a correction file.
    /// </summary>
    [XmlType(Namespace="")]
    public class HistoryItemType {
        /// <summary>
        /// Every attribute of a history item is text except ZENDENIXSeqNumber, so the serializer
        /// neither checks nor converts dates and times; ordering items by date needs the strings
        /// parsed first.
        /// </summary>
        [XmlAttribute]
        public string OperatorID { get; set; }
        [XmlAttribute]
        public string OperationEpisodeID { get; set; }
        [XmlAttribute]
        public string OperationDateTime { get; set; }
        [XmlAttribute]
        public string OperationParameters { get; set; }
        [XmlAttribute]
        public string SoftwareVersion { get; set; }
        [XmlAttribute]
        public string WorkPlace { get; set; }
        [XmlAttribute]
        public string ZENDENIXDeviceID { get; set; }
        /// <summary>
        /// An int attribute without a Specified flag: it is always written, and an item read
        /// without it gets 0.
        /// </summary>
        [XmlAttribute]
        public int ZENDENIXSeqNumber { get; set; }
        /// <summary>
        /// Like OperationDateTime, this is plain text, and an absent attribute reads as null.
        /// </summary>
        [XmlAttribute]
        public string IncludingDateTime { get; set; }
        [XmlAttribute]
        public string IncludingOperatorID { get; set; }
    }

    /// <summary>
    /// Version, maintenance flag and optional expiration date of the parameter file itself.
    /// </summary>
    [XmlType(Namespace="")]
    public class ParameterFileIdentificationType {
        /// <summary>
        /// This is an element, not an attribute. A file without ExpirationDate leaves it null, and
        /// a null value is left out on writing, so callers must test for null before reading Year,
        /// Month or Day.
        /// </summary>
        public ExpirationDateType ExpirationDate { get; set; }
        /// <summary>
        /// Bool and int attributes without Specified flags are always written; read from a file
        /// that lacks them, they come back as false and 0.
        /// </summary>
        [XmlAttribute]
        public bool MaintMode { get; set; }
        [XmlAttribute]
        public int ZENDENIXVersion { get; set; }
    }

    [XmlType(Namespace="")]
    public class ExpirationDateType {
        /// <summary>
        /// Each date part is its own int attribute. A missing part reads as 0, which the DateTime
        /// constructor rejects with ArgumentOutOfRangeException, so a date built from these should
        /// be checked first.
        /// </summary>
        [XmlAttribute]
        public int Year { get; set; }
        [XmlAttribute]
        public int Month { get; set; }
        [XmlAttribute]
        public int Day { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class UsageType {
        /// <summary>
        /// The Specified pairs make both attributes optional. A false flag means the file did not
        /// carry the value, which a false or 0.0 value alone cannot show.
        /// </summary>
        [XmlAttribute]
        public bool CBUS_LaserSafety { get; set; }
        [XmlIgnore]
        public bool CBUS_LaserSafetySpecified { get; set; }
        [XmlAttribute]
        public double Max_Crosstalk { get; set; }
        [XmlIgnore]
        public bool Max_CrosstalkSpecified { get; set; }
    }

    /// <summary>
    /// Frequency synthesizer and window settings of one or more operation modes.
    /// </summary>
    [XmlType(Namespace="hwc")]
    public class CommonParametersType {
        [XmlAttribute]
        public string OpModeKey { get; set; }
        /// <summary>
        /// The divider and window values are ints with no Specified flags: a missing one reads as 0
        /// and is then written back as 0.
        /// </summary>
        [XmlAttribute]
        public int FSyntDivider { get; set; }
        [XmlAttribute]
        public int RefDividerA { get; set; }
        [XmlAttribute]
        public int WindowLength { get; set; }
        [XmlAttribute]
        public int WindowLength2 { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class ConvDeviceType {
        /// <summary>
        /// ConvDevice_Parameters rows repeat directly under the device element without a wrapper;
        /// with no rows, the array is null.
        /// </summary>
        [XmlElement("ConvDevice_Parameters")]
        public ConvDevice_ParametersType[] ConvDevice_Parameters { get; set; }
        [XmlAttribute]
        public int ID { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class ConvDevice_ParametersType {
        [XmlAttribute]
        public string OpModeKey { get; set; }
        [XmlAttribute]
        public string FreqTypeKey { get; set; }
        [XmlAttribute]
        public bool Active { get; set; }
        [XmlAttribute]
        public int NPeriods { get; set; }
        [XmlAttribute]
        public int ADC0 { get; set; }
        [XmlAttribute]
        public int ADC1 { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class HFDeviceType {
        [XmlElement("HFDevice_Parameters")]
        public HFDevice_ParametersType[] HFDevice_Parameters { get; set; }
        [XmlAttribute]
        public string RoleS { get; set; }
        [XmlAttribute]
        public string RoleH { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class HFDevice_ParametersType {
        [XmlAttribute]
        public string OpModeKey { get; set; }
        [XmlAttribute]
        public string FreqTypeKey { get; set; }
        [XmlAttribute]
        public bool Active { get; set; }
        [XmlAttribute]
        public int MultiplierS { get; set; }
        [XmlAttribute]
        public int MultiplierH { get; set; }
        [XmlAttribute]
        public int DivK { get; set; }
        /// <summary>
        /// DivK is written only while DivKSpecified is true; on reading, a false flag with DivK 0
        /// means the file had no DivK.
        /// </summary>
        [XmlIgnore]
        public bool DivKSpecified { get; set; }
        [XmlAttribute]
        public string Osc { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class LFDeviceType {
        [XmlElement("LFDevice_Parameters")]
        public LFDevice_ParametersType[] LFDevice_Parameters { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class LFDevice_ParametersType {
        [XmlAttribute]
        public string OpModeKey { get; set; }
        [XmlAttribute]
        public string FreqTypeKey { get; set; }
        [XmlAttribute]
        public int RefDividerB { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class ConvDeviceBR18Type {
        /// <summary>
        /// The member and element are named ConvDevice_Parameters, as in ConvDeviceType, but here
        /// they hold ConvDeviceBR18_ParametersType. The same element name therefore yields a
        /// different class depending on which parent type reads it.
        /// </summary>
        [XmlElement("ConvDevice_Parameters")]
        public ConvDeviceBR18_ParametersType[] ConvDevice_Parameters { get; set; }
        [XmlAttribute]
        public int ID { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class ConvDeviceBR18_ParametersType {
        [XmlAttribute]
        public string OpModeKey { get; set; }
        /// <summary>
        /// NPeriods is a single int here, while in BitGenDeviceBR18_ParametersType the same
        /// attribute name is a text list.
        /// </summary>
        [XmlAttribute]
        public int NPeriods { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class HeterodyneDeviceBR18Type {
        [XmlElement("HeterodyneDevice_Parameters")]
        public HeterodyneDeviceBR18_ParametersType[] HeterodyneDevice_Parameters { get; set; }
        [XmlAttribute]
        public int ID { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class HeterodyneDeviceBR18_ParametersType {
        [XmlAttribute]
        public string OpModeKey { get; set; }
        [XmlAttribute]
        public int Multiplier { get; set; }
        [XmlAttribute]
        public int DivK { get; set; }
        /// <summary>
        /// Same DivK and Specified pairing as in HFDevice_ParametersType.
        /// </summary>
        [XmlIgnore]
        public bool DivKSpecified { get; set; }
        [XmlAttribute]
        public string Osc { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class BitGenDeviceBR18Type {
        [XmlElement("BitGenDeviceBR18_Parameters")]
        public BitGenDeviceBR18_ParametersType[] BitGenDeviceBR18_Parameters { get; set; }
    }

    /// <summary>
    /// NPeriods and Coeffs are lists of numbers separated by blanks or commas.
    /// </summary>
    [XmlType(Namespace="hwc")]
    public class BitGenDeviceBR18_ParametersType {
        [XmlAttribute]
        public string OpModeKey { get; set; }
        [XmlAttribute]
        public string GenType { get; set; }
        [XmlAttribute]
        public int RateCoeff { get; set; }
        [XmlAttribute]
        public int LSequence { get; set; }
        /// <summary>
        /// Kept as one string: the serializer does not split it, so the reader must, and writing
        /// back keeps whatever text the string holds.
        /// </summary>
        [XmlAttribute]
        public string NPeriods { get; set; }
        [XmlAttribute]
        public string Coeffs { get; set; }
        [XmlAttribute]
        public string Sequence { get; set; }
    }

    /// <summary>
    /// Value of one C-BUS parameter for the operation modes in OpModeKey (separated by ';'); A, B, T0, V0 and the flags describe its temperature correction.
    /// </summary>
    [XmlType(Namespace="hwc")]
    public class CBUS_ParameterType {
        [XmlAttribute]
        public string Name { get; set; }
        /// <summary>
        /// Value is text whatever the parameter's type; converting it is left to the code that
        /// knows the parameter by Name.
        /// </summary>
        [XmlAttribute]
        public string Value { get; set; }
        /// <summary>
        /// Several keys share one string, e.g. "K1;K2": splitting on ';' gives K1 and K2, and the
        /// same Value then applies to both.
        /// </summary>
        [XmlAttribute]
        public string OpModeKey { get; set; }
        [XmlAttribute]
        public double A { get; set; }
        /// <summary>
        /// A, B, T0, V0 and TCorrEnabled each have their own Specified flag, so any subset can be
        /// absent; a false flag, not a 0.0 value, marks a missing coefficient.
        /// </summary>
        [XmlIgnore]
        public bool ASpecified { get; set; }
        [XmlAttribute]
        public double B { get; set; }
        [XmlIgnore]
        public bool BSpecified { get; set; }
        [XmlAttribute]
        public double T0 { get; set; }
        [XmlIgnore]
        public bool T0Specified { get; set; }
        [XmlAttribute]
        public double V0 { get; set; }
        [XmlIgnore]
        public bool V0Specified { get; set; }
        [XmlAttribute]
        public bool TCorrEnabled { get; set; }
        [XmlIgnore]
        public bool TCorrEnabledSpecified { get; set; }
        /// <summary>
        /// Auto and HasAutoMode have no Specified flag: both are always written and read as false
        /// when absent.
        /// </summary>
        [XmlAttribute]
        public bool Auto { get; set; }
        [XmlAttribute]
        public bool HasAutoMode { get; set; }
    }

    /// <summary>
    /// Common part of every station of a C-BUS module.
    /// </summary>
    [XmlType(Namespace="hwc")]
    public class CBUSStationType {
        [XmlAttribute]
        public bool Enabled { get; set; }
        [XmlAttribute]
        public int DIAG { get; set; }
        /// <summary>
        /// An enum attribute: the serializer writes the enum's XML name, and text matching none of
        /// those names makes Deserialize throw InvalidOperationException.
        /// </summary>
        [XmlAttribute]
        public CBUS_ID_Type CBUS_ID { get; set; }
        [XmlIgnore]
        public bool CBUS_IDSpecified { get; set; }
        [XmlAttribute]
        public MODULE_ADDR_Type MODULE_ADDR { get; set; }
        [XmlIgnore]
        public bool MODULE_ADDRSpecified { get; set; }
        [XmlAttribute]
        public int FIRMWARE_VER { get; set; }
        [XmlIgnore]
        public bool FIRMWARE_VERSpecified { get; set; }
        [XmlAttribute]
        public int FIRMWARE_CSM { get; set; }
        [XmlIgnore]
        public bool FIRMWARE_CSMSpecified { get; set; }
        /// <summary>
        /// TSENSOR elements repeat without a wrapper; a station without sensors has a null array.
        /// </summary>
        [XmlElement("TSENSOR")]
        public TSENSORType[] TSENSOR { get; set; }
    }

    /// <summary>
    /// The stations of one C-BUS module, one member per station.
    /// </summary>
    [XmlType(Namespace="hwc")]
    public class ProcessorsType {
        /// <summary>
        /// Each station element is named after its member and typed by the member's class: CPU0 and
        /// CPU1 both read as CPU1Type, S3DL0 and S3DL1 as SYNTHESIZERType, and S3DC1 as S3DFType. A
        /// station missing from the file stays null.
        /// </summary>
        public LSFTYType LSFTY { get; set; }
        public CPU1Type CPU0 { get; set; }
        public CPU1Type CPU1 { get; set; }
        public PWRType PWR { get; set; }
        public S3DFType S3DC1 { get; set; }
        public SYNTHESIZERType S3DL0 { get; set; }
        public SYNTHESIZERType S3DL1 { get; set; }
    }

    /// <summary>
    /// Adds nothing to CBUSStationType: such a station reads and writes only the common attributes
    /// and TSENSOR elements.
    /// </summary>
    [XmlType(Namespace="hwc")]
    public class S3DLxType : CBUSStationType {
    }

    [XmlType(Namespace="hwc")]
    public class S3DOType : CBUSStationType {
    }

    [XmlType(Namespace="hwc")]
    public class S3DEType : CBUSStationType {
    }

    [XmlType(Namespace="hwc")]
    public class S3DFType : CBUSStationType {
    }

    /// <summary>
    /// FBShutter is a child element, null when the file has none.
    /// </summary>
    [XmlType(Namespace="hwc")]
    public class CPU1Type : CBUSStationType {
        public FunctionalBlockType FBShutter { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class PWRType : CBUSStationType {
        /// <summary>
        /// The functional blocks are single optional child elements, each null when absent, while
        /// ADC10_Parameters may repeat.
        /// </summary>
        public FBFanType FBFan { get; set; }
        public FBBatteryType FBBattery { get; set; }
        public FBAudioIndicatorType FBAudioIndicator { get; set; }
        [XmlElement("ADC10_Parameters")]
        public ADC10_ParametersType[] ADC10_Parameters { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class PWRBW64Type : CBUSStationType {
    }

    [XmlType(Namespace="hwc")]
    public class ADCCBUSType : CBUSStationType {
    }

    [XmlType(Namespace="hwc")]
    public class TSTType : CBUSStationType {
    }

    [XmlType(Namespace="hwc")]
    public class INCLINOMETERType : CBUSStationType {
    }

    /// <summary>
    /// Laser safety station.
    /// </summary>
    [XmlType(Namespace="hwc")]
    public class LSFTYType : CBUSStationType {
        /// <summary>
        /// ADC10_Parameters elements repeat without a wrapper, and each row names its own Channel.
        /// </summary>
        [XmlElement("ADC10_Parameters")]
        public ADC10_ParametersType[] ADC10_Parameters { get; set; }
    }

    /// <summary>
    /// Frequency synthesizer station with its oscillators and modulation filter ranges.
    /// </summary>
    [XmlType(Namespace="hwc")]
    public class SYNTHESIZERType : CBUSStationType {
        /// <summary>
        /// XmlArrayItem wraps the list, writing one Oscillators element that contains one
        /// Oscillator element per entry. ModulationFilter below instead repeats bare
        /// ModulationFilter elements with no wrapper.
        /// </summary>
        [XmlArrayItem("Oscillator", IsNullable=false)]
        public OscillatorType[] Oscillators { get; set; }
        [XmlElement("ModulationFilter")]
        public FilterRangeType[] ModulationFilter { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class OscillatorType {
        [XmlElement("OutputDivider")]
        public OutputDividerType[] OutputDivider { get; set; }
        /// <summary>
        /// OscID, OscActivity and OscRole are enum attributes and follow the same rule as CBUS_ID:
        /// unknown text fails the whole read.
        /// </summary>
        [XmlAttribute]
        public OscIDType OscID { get; set; }
        [XmlAttribute]
        public OscActivityType OscActivity { get; set; }
        [XmlAttribute]
        public OscRoleType OscRole { get; set; }
        /// <summary>
        /// The Min and Max pairs are plain ints with no Specified flags; nothing here checks that a
        /// minimum stays below its maximum.
        /// </summary>
        [XmlAttribute]
        public int DividerMax { get; set; }
        [XmlAttribute]
        public int DividerMin { get; set; }
        [XmlAttribute]
        public int MultiplierMax { get; set; }
        [XmlAttribute]
        public int MultiplierMin { get; set; }
        /// <summary>
        /// Doubles are read and written in the serializer's culture-invariant number format, so the
        /// file must use a decimal point, never a comma.
        /// </summary>
        [XmlAttribute]
        public double ReferenceHigh { get; set; }
        [XmlAttribute]
        public double ReferenceLow { get; set; }
    }

    /// <summary>
    /// Scaling A, B of one ADC10 channel.
    /// </summary>
    [XmlType(Namespace="hwc")]
    public class ADC10_ParametersType {
        /// <summary>
        /// Channel is a plain int key; nothing here prevents two rows with the same channel.
        /// </summary>
        [XmlAttribute]
        public int Channel { get; set; }
        [XmlAttribute]
        public double A { get; set; }
        [XmlAttribute]
        public double B { get; set; }
        [XmlAttribute]
        public string Units { get; set; }
        [XmlAttribute]
        public string Descr { get; set; }
    }

    /// <summary>
    /// Scaling A, B for one AD0 gain value.
    /// </summary>
    [XmlType(Namespace="hwc")]
    public class AD0GN_ParametersType {
        [XmlAttribute]
        public int Value { get; set; }
        [XmlAttribute]
        public double A { get; set; }
        [XmlAttribute]
        public double B { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class CBUSParameterDefinitionType {
        [XmlAttribute]
        public string Name { get; set; }
    }

    /// <summary>
    /// One temperature sensor of a station.
    /// </summary>
    [XmlType(Namespace="hwc")]
    public class TSENSORType {
        /// <summary>
        /// DS_EEPROM is kept as text and is not parsed, while INDEX is an int read as is.
        /// </summary>
        [XmlAttribute]
        public int INDEX { get; set; }
        [XmlAttribute]
        public string DS_EEPROM { get; set; }
        /// <summary>
        /// Role is an enum attribute, subject to the same rule as CBUS_ID.
        /// </summary>
        [XmlAttribute]
        public TSRole Role { get; set; }
        [XmlAttribute]
        public bool Enabled { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class FunctionalBlockType {
        [XmlAttribute]
        public FBRole Role { get; set; }
        [XmlAttribute]
        public bool Enabled { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class FBFanType {
        [XmlAttribute]
        public FanRole Role { get; set; }
        [XmlAttribute]
        public bool Enabled { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class FBCBUSDataStreamType {
        /// <summary>
        /// The property has the same name as its enum type PacketId, which C# allows; the compiler
        /// resolves the name to the property or the type from context.
        /// </summary>
        [XmlAttribute]
        public PacketId PacketId { get; set; }
        [XmlAttribute]
        public StreamRole Role { get; set; }
        [XmlAttribute]
        public bool Enabled { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class FBAudioIndicatorType {
        [XmlAttribute]
        public bool Enabled { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class FBBatteryType {
        [XmlAttribute]
        public bool Enabled { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class FBBlueFox3CameraSetType {
        /// <summary>
        /// Camera elements repeat without a wrapper; FBDMMCameraSetType uses the same layout under
        /// the element name DMMCamera.
        /// </summary>
        [XmlElement("Camera")]
        public FBBlueFox3CameraType[] Camera { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class FBBlueFox3CameraType {
        /// <summary>
        /// Same five attributes as FBDMMCameraType; only the element name that holds them differs.
        /// </summary>
        [XmlAttribute]
        public string Type { get; set; }
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string SelectKey { get; set; }
        /// <summary>
        /// The angles are doubles with no Specified flag, so both are always written, and a missing
        /// one reads as 0.0.
        /// </summary>
        [XmlAttribute]
        public double HAngle { get; set; }
        [XmlAttribute]
        public double DirAngle { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class FBDMMCameraSetType {
        [XmlElement("DMMCamera")]
        public FBDMMCameraType[] DMMCamera { get; set; }
    }

    [XmlType(Namespace="hwc")]
    public class FBDMMCameraType {
        [XmlAttribute]
        public string Type { get; set; }
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string SelectKey { get; set; }
        [XmlAttribute]
        public double HAngle { get; set; }
        [XmlAttribute]
        public double DirAngle { get; set; }
    }
}

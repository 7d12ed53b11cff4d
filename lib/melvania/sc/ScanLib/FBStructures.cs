/*
 * Declares the shared vocabulary of the scanner's functional blocks: role, order, state, stream
 * packet and flag enumerations, and the interfaces that lasers, shutters, frequency drivers,
 * hardware parameters, temperature sensors and mode managers implement. The frequency-state
 * interfaces form a family in which each variant adds channels or indexed access.
 * IFFreq.SetFrequencies accepts any IFState, and IFFreq.FillFreqState builds an IFStateLH from a
 * configuration. Hardware parameters keep a cached value apart from the module value until Sync
 * copies it over.
 */
using System;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;
using melvania.lib.Streaming;
using melvania.sc.HWCore;
using melvania.sc.ScanStreaming;

namespace melvania.sc.ScanLib
{
    #region Enumerations
    /// <summary>
    /// Identifies functions of various FBBlocks in the instrument software
    /// </summary>
    public enum FBRole
    {
        /// <summary>
        /// Values run from 0 to 60 with no gaps, so every int in that range casts to a named role.
        /// NullRole is also the default of an unset FBRole field, since a C# enum defaults to 0.
        /// </summary>
        NullRole = 0
        , Laser = 1
        , Signal = 2
        , Heterodyne = 3
        , Freq = 4
        , HV = 5
        , HV_Correction = 6
        , IFGainSignal = 7
        , LaserShutter = 8
        , ReceiverShutter = 9
        , ReceiverTemperatureSensor = 10
        , LaserTemperatureSensor = 11
        , RFTemperatureSensor = 12
        , FBTSensorsManager = 13
        , MainGenerator = 14
        , MirrorAxis = 15
        , PanAxis = 16
        , DeflectionSystem = 17
        , MotorX = 18
        , MotorY = 19
        , ADC = 20
        , Signal1 = 21
        , Heterodyne1 = 22
        , IFGainSignal1 = 23
        , LowFreq = 24
        , RFAttenuator = 25
        , Conv = 26
        , Conv1 = 27
        , DirectModulation = 28
        , ADCLoader = 29
        , ADCTest = 30
        , ChainScanNoDeflection = 31
        , ChainScanSpherical = 32
        , ChainDump = 33
        , ChainSequentialTest = 34
        , Communication = 35
        , LaserSafety = 36
        , IFGainLowReceived = 37
        , IFGainLowModulation = 38
        , ModulationControl = 39
        , LoopBack = 40
        , MotorFan = 41
        , OpticalFan = 42
        , Power = 43
        , AudioIndicator = 44
        , Inclinometer = 45
        , Inclinometer1 = 46
        , PowerData = 47
        , RFData = 48
        , ReceiverData = 49
        , LaserData = 50
        , CrossModuleData = 51
        , ADCModuleData = 52
        , FBBA87Download = 53
        , FBTmlActivator = 54
        , FBLaserAggregate = 55
        , DspController = 56
        , FBCameraHelper = 57
        , FBBattery = 58
        , FBOptAmp = 59
        , Thermal = 60
    }

    /// <summary>
    /// This is the only value IFSynth.GetFSynthType can name.
    /// </summary>
    public enum FSynthType
    {
        Si4133 = 0
    }

    /// <summary>
    /// The implicit values are FilterAuto 0, FilterLow 1, FilterHigh 2, FilterFixed 3 and
    /// PhaseAmplitude 4, so adding a member before PhaseAmplitude would shift its number.
    /// </summary>
    public enum ModulationFilterMode
    {
        FilterAuto = 0,
        FilterLow,
        FilterHigh,
        FilterFixed,
        PhaseAmplitude
    }

    public enum FSynthRole
    {
        Signal = 0,
        Heterodyne = 1
    }

    /// <summary>
    /// IFFreq.GetFreqDriverType returns this value.
    /// </summary>
    public enum FreqDriverType
    {
        BAZCOMM = 0,
        BASi4133 = 1,
        BATEST = 2,
        BT38 = 3
    }

    /// <summary>
    /// These are plain ordering keys, not flags. Most are spaced by 10, with 25, 45 and 75 placed
    /// between them. ArbitraryInitOrder, at 1000, is larger than every other value.
    /// </summary>
    public enum FBOrder
    {
        LaserShutter		    = 10,
        Laser			        = 20,
        LaserSafety		        = 25,
        Power			        = 30,
        PowerActivator		    = 40,
        DspController		    = 45,
        PanAxis			        = 50,
        MirrorAxis		        = 60,
        FBFreq			        = 70,
        FTBSensorsManager       = 75,
        HV_Correction		    = 80,
        FBSphericalDeflection   = 90,

        ArbitraryInitOrder      = 1000
    }

    /// <summary>
    /// The underlying type is uint: XBOpen 0, XBClose 1, XBUnknown 2.
    /// </summary>
    public enum ShutterState : uint
    {
        XBOpen = 0, XBClose, XBUnknown
    }

    /// <summary>
    /// Ids are explicit and sparse (3, 9, 10 and others are unused). Casting an unused number still
    /// succeeds, but gives a value with no name, for which Enum.IsDefined is false.
    /// </summary>
    public enum StreamPacketId
    {
        Inclinometer = 1,
        Inclinometer1 = 2,
        LaserData_BL20 = 4,
        LaserData_BL96 = 5,
        LaserData_BL97 = 6,
        LaserData_BL81 = 7,
        LaserData_BLxx = 8,
        ReceiverData_BPxx = 11,
        PowerData_BW61 = 14,
        PowerData_BW62 = 15,
        PowerData_BW63 = 16,
        PowerData_BW64 = 17,
        CrossModuleData_BX59 = 20,
        CrossModuleData_BX58 = 21,
        RFData_BR19 = 26,
        ADCModuleData_BA87 = 30
    }

    /// <summary>
    /// default(Verbosity) is 0, which matches neither member.
    /// </summary>
    public enum Verbosity : uint
    {
        VerbosityMin = 1,
        VerbosityMax = 2
    }
    #endregion

    #region Interfaces specific to instances of CBUS based devices
	#region Interface HiVoltageCorrector
    /// <summary>
    /// ComputeCorrectedVoltage turns a double t into an int, matching the int Voltage of
    /// IHVMaintenance. ApplyVoltageCorrection comes with and without an explicit t, and both forms
    /// return a TimeStamp.
    /// </summary>
    public interface HiVoltageCorrector
	{
		int ComputeCorrectedVoltage(double t);
        TimeStamp ApplyVoltageCorrection();
		TimeStamp ApplyVoltageCorrection( double t );
		double    GetHVTemperature();
		string State {get;}
		double TCurrent {get;}
	}
 	#endregion // Interface HiVoltageCorrector

	#region Interface IOpticalAmplifier 
	/// <summary>
	/// Besides the scan hooks, this exposes one input read and one output set, both in double.
	/// </summary>
	public interface IOpticalAmplifier
    {
        void OnScanStart();
        void OnScanEnd();
        double GetOptInp();
        void SetOptOut(double p);
        void LogInfo();
    }

    /// <summary>
    /// Unlike BatteryTransport, ReadReg returns a string. WPRM reports success as a bool.
    /// </summary>
    public interface OptAmpTransport
    {
        string ReadReg(int n);
        bool WPRM(int n, int v);
        bool Ok { get; }
    }
 	#endregion // Interface IOpticalAmplifier 

	#region Interface IErrorHandlingInteface 
	/// <summary>
	/// The three overloads narrow down step by step: with an address and an exception, with an
	/// exception only, or with neither.
	/// </summary>
	public interface IErrorHandlingInteface 
	{
		void NotifyError(string error, Exception e, ErrorLevel scp, ErrorLocation loc, int addr);
		void NotifyError(string error, Exception e, ErrorLevel scp, ErrorLocation loc);
		void NotifyError(string error, ErrorLevel scp, ErrorLocation loc);
	}

    /// <summary>
    /// Identifies the level and critical of error and
    /// location of error source in software/instrument hardware
    /// </summary>
 	#region Enumerations used by Interface IErrorHandlingInteface
	[Flags]
    public enum ErrorLevel
    {
        /// <summary>
        /// The values are single bits, so levels can be combined; Severe | Error is 3. No member is
        /// 0, so a default value has no name.
        /// </summary>
        Severe = 0x01, // an error can catastrophically affect PRV stabile operations 
        Error = 0x02, // use error
        Warning = 0x04 // wrong user's actoin
    }

    /// <summary>
    /// The bits run from 0x01 to 0x10; Hardware | Processing gives 0x06.
    /// </summary>
    [Flags]
    public enum ErrorLocation
    {
        ParameterFile = 0x01, // error introduced by parameter file modification/substitution
        Hardware = 0x02, // hardware problem of some type (incorrect chip memory content, ...)
        Processing = 0x04, // error because of incorrect software logic
        Preferences = 0x08,
        Other = 0x10 // error from another location not yet defined by this enum
    }
 	#endregion // Enumerations used by IErrorHandlingInteface

 	#endregion // Interface IErrorHandlingInteface 

	#region Interface IShutter
    /// <summary>
    /// IsOpen and IsClosed are separate properties rather than one negation, so an implementation
    /// may report neither. The Wait forms, CloseNoCheck and the ts methods are distinct entry
    /// points.
    /// </summary>
    public interface IShutter   
    {
        bool Open();
        bool Close();
        bool CloseNoCheck();
        bool OpenWait();
        bool CloseWait();
        TimeStamp tsOpen();
        TimeStamp tsClose();
        bool IsOpen { get; }
        bool IsClosed { get; }
        bool IsEnabled { get; }
    }
 	#endregion // Interface IShutter

	#region Interface IModuleManager 
	public interface IModuleManager
	{
		void Add( ModuleBase m );
        FBCommunicationModule GetCommunicationModule();
}
 	#endregion // Interface IModuleManager 

	#region Interface IFBasicLaser
    /// <summary>
    /// These are bit flags that ILaser.GetFlags returns combined, with a separate out error flag.
    /// </summary>
    [Flags]
    public enum LaserFlags
    {
        F_ENBL = 0x01
        , F_LENBL = 0x02
        , F_ERR = 0x04
        , F_TRIG = 0x08
    }

    /// <summary>
    /// There are six bits; all set gives 0x3F.
    /// </summary>
    [Flags]
    public enum SafetyFlags
    {
        F_LALARM = 0x01
        , F_LSFTY = 0x02
        , F_LENB = 0x04
        , F_DET = 0x08
        , F_MOTOR = 0x10
        , F_CSMOK = 0x20
    }

    /// <summary>
    /// The underlying type is uint: XBOn 0, XBOff 1, XBUnknown 2.
    /// </summary>
    public enum LaserStatus : uint
    {
        XBOn = 0, XBOff, XBUnknown
    }

    public interface ILaserAggregate
    {
        bool LaserOnPowerOn();
        bool LaserScan();
        bool LaserCalibrate();
        void LaserScanCheck();
        bool LaserReset();
        bool LaserIdle();
        bool LaserCheckInvisible();
        bool CheckLaserSafetyFlags();
    }

    /// <summary>
    /// On has an overload with a bLong switch. IsOn and IsOff are separate, as in IShutter.
    /// </summary>
    public interface ILaser
    {
        bool On();
        bool On( bool bLong );
        bool Off();
        bool IsOn { get; }
        bool IsOff { get; }
        int GetTrig();
        LaserFlags GetFlags( out bool err );
        int Max_Q_L { get; }
    }
 	#endregion
	#region Interface IFState
    /// <summary>
    /// Common type of the frequency states of one scan pass; the frequency drivers cast it to
    /// the state class they program.
    /// </summary>
    public interface IFState : IFreqStateSetter
    {
    }
	#endregion // Interface IFState
	#region Interface IFStateLL
    /// <summary>
    /// Low-frequency channels A and B each have an active flag, a settable generator flag and
    /// conversion parameters. GetFrequencies returns both values at once. Listing IFreqStateSetter
    /// again, although IFState already inherits it, has no effect in C#.
    /// </summary>
    public interface IFStateLL : IFState, IFreqStateSetterLL, IFreqStateSetter
    {
        double MainFrequency { get; }
        int WindowLength { get; }
        int RefDividerA { get; }
        int RefDividerB { get; }
        bool LFA_Active { get; }
        bool LFB_Active { get; }
        bool GeneratorA_Active { get; set; }
        bool GeneratorB_Active { get; set; }
        IConvParameters LAConv { get; }
        IConvParameters LBConv { get; }
    
        bool TestConsistency(bool CheckDiv);
        void GetFrequencies(out double FLowA, out double FLowB);
        double GetLA_Freq();
        double GetLB_Freq();
    }
	#endregion // Interface IFStateLL
	#region Interface IFStateLH
    /// <summary>
    /// Only the two GenerationEnabled flags are settable here. Frequencies are read through
    /// getters, and SetHFreq is the only setter.
    /// </summary>
    public interface IFStateLH : IFState, IFreqStateSetterH, IFreqStateSetter
    {
        double MainFrequency { get; }
        int WindowLength { get; }
        int FSyntS { get; } //Signal
        int FSyntH { get; }
        int FSyntR { get; }
        int RefDividerA { get; }
        int RefDividerB { get; }
        bool LFActive { get; }
        bool HFActive { get; }
        bool HFGenerationEnabled { get; set; }
        bool LFGenerationEnabled { get; set; }
        IConvParameters HConv { get; }
        IConvParameters LConv { get; }

        bool TestConsistency(bool CheckDiv);
        void GetFrequencies(out double FLow, out double FHigh);
        double GetHFreq();
        double GetLFreq();
        double GetDF();
        void SetHFreq(double f);
    }
	#endregion // Interface IFStateLH

    #region Interface IFStateLH_Ex

    /// <summary>
    /// GetConv(id) takes the place of the fixed HConv and LConv properties of IFStateLH. GetHFreqEx
    /// is added.
    /// </summary>
    public interface IFStateLH_Ex : IFState, IFreqStateSetterH_Ex, IFreqStateSetter
    {
        double MainFrequency { get; }
        int WindowLength { get; }
        int FSyntS { get; } //Signal
        int FSyntH { get; }
        int FSyntR { get; }
        int RefDividerA { get; }
        int RefDividerB { get; }
        bool LFActive { get; }
        bool HFActive { get; }
        bool HFGenerationEnabled { get; set; }
        bool LFGenerationEnabled { get; set; }
        IConvParameters GetConv(int id);

        bool TestConsistency(bool CheckDiv);
        void GetFrequencies(out double FLow, out double FHigh);
        double GetHFreq();
        double GetLFreq();
        double GetDF();
        double GetHFreqEx();
        void SetHFreq(double f);
    }


    /// <summary>
    /// This adds a second high-frequency channel with a settable FSyntK0 and a byte table.
    /// GetHFreq1 is offered both as a return value and as an out parameter.
    /// </summary>
    public interface IFStateLHH_Ex : IFStateLH_Ex, IFState, IFreqStateSetterHH_Ex, IFreqStateSetterH_Ex, IFreqStateSetter
    {
        int FSyntK0 { get; set; }
        bool HF1Active { get; }

        double GetHFreq1();
        void GetHFreq1(out double FHigh1);
        double GetDF1();
        void SetHFreq1(double f);
        byte[] BitTbl { get; }
    }

    #endregion

    #region Interface IFStateLHH

    /// <summary>
    /// It extends IFStateLH, so HConv1 sits next to the inherited HConv and LConv.
    /// </summary>
    public interface IFStateLHH : IFStateLH, IFState, IFreqStateSetterHH, IFreqStateSetterH, IFreqStateSetter
    {
        int FSyntK0 { get; set; }
        bool HF1Active { get; }
        IConvParameters HConv1 { get; }

        double GetHFreq1();
        void GetHFreq1(out double FHigh1);
        double GetDF1();
        void SetHFreq1(double f);
    }
	#endregion // Interface IFStateLHH
	#region Interface IFStateBR18
	/// <summary>
	/// This does not derive from IFState, so it cannot be passed to IFFreq.SetFrequencies.
	/// Synthesizers, conversions and frequencies are indexed by number, and FreqsId lists the ids.
	/// </summary>
	public interface IFStateBR18 : IFreqStateSetterBR18, IFreqStateSetter
	{
		double MainFrequency { get; }
        int WindowLength { get; }
        int RefDividerA { get; }
        SyntParameters Synt ( int n );
        IConvParameters Conv ( int n );

        int BitSeqCoeff { get; }
        int BitSeqLength { get; }
        byte[] BitSeqTable { get; }

        bool TestConsistency(bool CheckDiv);
		double[] GetFrequencies();
		double GetFreq(int n);
		double GetDF(int n);
		int[] FreqsId();
		
	}
	#endregion // Interface IFStateBR18

	#region Interface IFBCommunicationBlock
    /// <summary>
    /// Marks the functional block that wraps the scanner's communication module.
    /// </summary>
    public interface IFBCommunicationBlock
    {
    }
	#endregion // Interface IFBCommunicationBlock

	#region Interface IFFreq
 	public interface IFFreq : IFunctionalBlock
	{
		double Freq { get; }
		double LFreq { get; }
		double DF { get; }  
		/// <summary>
		/// The default for force is stored at each call site, so changing it affects callers only
		/// once they are rebuilt.
		/// </summary>
		IConvParameters[] SetFrequencies ( IFState fs, bool force = false );
        FreqDriverType GetFreqDriverType();
        /// <summary>
        /// This always yields the LH variant, whatever the driver type.
        /// </summary>
        IFStateLH FillFreqState ( IPrvConfiguration cfg, int ip );
		void RestoreFrequency();
	}
	#endregion // Interface IFFreq



	#region Interface IOperationModeManager
	/// <summary>
	/// Work is arranged in NPasses passes selected by index. SetFreqWait adds the settling delay
	/// that SetFreq omits, and StartSignalGeneration returns the conversion parameters it used.
	/// </summary>
	public interface IOperationModeManager
	{
		string GetDefaultConfig() ;
		bool HasConfiguration { get; }
		bool HasFreq { get; }
		bool SetConfigurationX( string xConfig );
		string GetConfigurationX();
		void SetFreq( int idx );
		void SetFreqWait(int idx); // Set freq & delay (if needed) to ensures DAC is set and settled
        int  NPasses { get; }
        void PrepareForScan();
        void SetPass( int idx );
        TimeStamp PrepareForScanStart();
        void SetPassIdx(int idx); // XML based switching ...
       StreamScanHelper Helper { get; }
       IEncoderData GetEncoderData();
       
       IConvParameters[] StartSignalGeneration( int _idx ); 
	}
	#endregion // Interface IOperationModeManager

    #region Interface IFilterBuilder
    /// <summary>
    /// Opearte modulation chain modifications specific for the instrument.
    /// </summary>
    public interface IFilterBuilder
    {
        /// <summary>
        /// The two overloads return different types: ScanChain for an in-memory length, and
        /// ScanChainBase for file-to-file extraction.
        /// </summary>
        ScanChain ScanExtractStopChain(ulong len, StreamScanHelper _h);
        ScanChainBase ScanExtractStopChain(string sFromFile, string sToFile, ulong len, StreamScanHelper _h );
        ChainSegment FastScanSegment(IFilterChain head, ScanRecordParams sparm, IScanRun scanner);
    }
    #endregion

    #region Interface IRFAttenuator
    /// <summary>
    /// Attenuation and IF gain below are both exchanged as raw integer codes.
    /// </summary>
    public interface IRFAttenuator
    {
        void SetAttenuationCode( int code );
        int  GetAttenuationCode();
    }
    #endregion // Interface IRFAttenuator
    #region Interface IIFGain
    public interface IIFGain
    {
        void SetGainCode(int code); 
        int GetGainCode(); 
    }
    #endregion // Interface IIFGain
    #region Interface ITemperature
    /// <summary>
    /// This adds a blocking ResultWait, a readiness flag, a reading time and Disable, the
    /// counterpart of the inherited Enable.
    /// </summary>
    public interface ITemperature : ThermoSensorInterface
    {
        double ResultWait();
        DateTime TimeStamp { get; }
        bool IsResultReady { get; }
        void Disable();
    }
    #endregion // Interface ITemperature

	#region Interface IFSynth
	public interface IFSynth
	{
		bool SetMulti( int M );
		int Divider { set; get; }
		FSynthType GetFSynthType(); // Type - see enumeration FSynthType
        /// <summary>
        /// Because the parameter is typed object, passing another type is not caught at compile
        /// time.
        /// </summary>
        void SetFSynthState( object c ); // class IConvParameters expected
	}
	#endregion // Interface IFSynth

    #region Interface IHardwareParameter
    public interface IHardwareParameter
    {
         /// <summary>
        /// Parameter name which identifies it 
        /// within the module in the scanner software
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Value from cache in parameter module
        /// </summary>
        int SValue{get; set; }
        /// <summary>
        /// SValue has a setter but HValue does not, so through this interface the module value
        /// changes only via Sync.
        /// </summary>
        bool HasSValue { get; }
        /// <summary>
        /// Value from real parameter module via ICBUSParameter
        /// </summary>
        int HValue { get; }
        bool HasHValue { get; }
        bool IsSynchronized { get; }
        void Sync(); // copy cache to module

        /// <summary>
        /// Returns a string describing the host module and host parameter name
        /// </summary>
        string FullName { get; }

        void Reset(); // cache.Value = 0...

        bool EmulationMode { get; set; }
    }
    #endregion // Interface IHardwareParameter

    #region Interface IHParameterSet
    /// <summary>
    /// Parameters are addressed by string id.
    /// </summary>
    public interface IHParameterSet
    {
        void AddHParameter(IHardwareParameter cp);
        bool SetHParameter(string _id, int _val);
        int GetHParameter(string _id);
        IHardwareParameter HParameterItem(string name);
        void ListHParameters();
        TimeStamp PrepareForScan();
        void ResetAll();
        void SyncHParameter(string _id);
    }
    #endregion // Interface IHParameterSet

    #region Interface IFunctionalBlock
    public interface IFunctionalBlock
    {
        /// <summary>
        /// FBlockEnabled is settable, while IsEnabled is read-only and refreshed by CheckEnabled.
        /// AddHParameter has an overload taking a local name.
        /// </summary>
        bool FBlockEnabled { get; set; }
        string Id { get; }
        bool FBHardwarePresent { get; set; }
        bool IsEnabled { get; }
        string GetInfo();
        void InitializeHardware();
        string name();
        string InterfaceVersion();
        void InitializeSoftwareParameters();
        bool CheckHardwarePresence();
        TimeStamp PrepareForScan();
        void AddHParameter(IHardwareParameter cp);
        void AddHParameter(IHardwareParameter cp, string local);
        bool SetHParameter(string _id, int _val);
        int GetHParameter(string _id);
        IHardwareParameter CBUSItem(string name);
        void ListHParameters();
        void CheckEnabled();
        void OnScanStart();
        void OnScanEnd();
    }
    #endregion // Interface IFunctionalBlock

    /// <summary>
    /// A single on/off State, both readable and settable.
    /// </summary>
    public interface IFan
    {
        bool State { get; set; }
    }

    #region Interface IHVMaintenance
    public interface IHVMaintenance
    {
        /// <summary>
        /// High voltage as a number
        /// </summary>
        int Voltage { get; set; }
        /// <summary>
        /// A switch for the correction, separate from the Voltage value.
        /// </summary>
        bool CorrectionEnabled { get; set; }
        
    }
    #endregion // Interface IHVMaintenance
    #endregion
}

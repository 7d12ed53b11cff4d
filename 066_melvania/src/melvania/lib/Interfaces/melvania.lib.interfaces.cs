// File: melvania.lib.Interfaces.cs
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.Serialization;
using norlania.lib;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.ndt.ralvivik.client;

namespace melvania.lib.Interfaces
{
    public delegate void GeneralHandler();

    public delegate void GeneralStringHandler(string _s);

    /// <summary>
    /// Values are not in ascending order; FAN0 and FAN1 come last with 20 and 21. Add new members
    /// by explicit value and check for duplicates, because the compiler accepts two names with one
    /// value.
    /// </summary>
    public enum CBUS_A
    {
        /// <remarks/>
        ADC = 2,

        /// <remarks/>
        S3DB0 = 3,

        /// <remarks/>
        S3DB1 = 12,

        /// <remarks/>
        S3DE = 15,

        /// <remarks/>
        S3DP = 18,

        /// <remarks/>
        S3DI = 48,

        /// <remarks/>
        S3DN = 51,

        /// <remarks/>
        S3DL2 = 57,

        /// <remarks/>
        S3DL0 = 60,

        /// <remarks/>
        S3DL1 = 63,

        /// <remarks/>
        S3DL3 = 66,

        /// <remarks/>
        S3DC2 = 69,

        /// <remarks/>
        TST0 = 75,

        /// <remarks/>
        TST1 = 78,

        /// <remarks/>
        BV0 = 79,

        /// <remarks/>
        BV1 = 80,

        /// <remarks/>
        BV2 = 81,

        /// <remarks/>
        BT2 = 82,

        /// <remarks/>
        TILT = 91,

        /// <remarks/>
        S3DC = 192,

        /// <remarks/>
        S3DO0 = 195,

        /// <remarks/>
        S3DO1 = 204,

        /// <remarks/>
        S3DC1 = 207,

        /// <remarks/>
        S3DQ0 = 240,

        /// <remarks/>
        S3DQ = 243,

        /// <remarks/>
        PWR = 247,

        /// <remarks/>
        LSFTY = 249,

        /// <remarks/>
        S3DW = 252,

        /// <remarks/>
        FAN0 = 20,

        /// <remarks/>
        FAN1 = 21,

        /// <summary>
        /// 256 lies outside 0..255, the range every other member falls in, so it cannot equal any
        /// listed address.
        /// </summary>
        UNKNOWN = 256,
    }

    /// <summary>
    /// The digit in a name does not match its value: C4 is 3 and C7 is 5. Casting from int uses the
    /// consecutive values 0..5.
    /// </summary>
    public enum CONVMODE
    {
        A0 = 0,
        C1 = 1,
        C2 = 2,
        C4 = 3,
        C5 = 4,
        C7 = 5,
    }


    /// <summary>
    /// Because Manual is 0, HasFlag(Manual) is true for every value; test Manual with == instead.
    /// </summary>
    [Flags]
    public enum CameraModeWhiteBalance
    {
        Manual = 0,
        Auto = 1,
    }

    /// <summary>
    /// None is 0, so HasFlag(None) is always true; Auto and Manual are separate bits and can be
    /// combined as 3.
    /// </summary>
    [Flags]
    public enum CameraMode
    {
        None = 0,
        Auto = 1,
        Manual = 2,
    }

    /// <summary>
    /// Camera1Port takes the implicit value 1. The values fit the byte port argument of
    /// ICameraSwitch.
    /// </summary>
    public enum CameraSetPorts
    {
        Camera0Port = 0,
        Camera1Port,
    }

    public enum CameraStatus
    {
        NOCAMERA = 0,
        CAMERAOFF = 1,
        OLYMPUS = 2,
        MVISION = 3,
        DMM1313Camera = 4,
        IDSCamera = 5
    }

    public enum MODULE_ID
    {
        Contr_0 = 1,

        Contr_1 = 2,

        Fsynth_0_s = 10,

        Fsynth_0_h = 11,

        Fsynth_1_s = 12,

        Fsynth_1_h = 13,

        Fsynth_2_s = 14,

        Fsynth_2_h = 15,

        Fsynth_3_s = 16,

        Fsynth_3_h = 17,

        HF_Amp_0 = 20,

        HV_0 = 30,

        HV_1 = 31,

        IF_Amp_0 = 40,

        Laser_0 = 50,

        Laser_1 = 51,

        Laser_2 = 52,

        Laser_3 = 53,

        Laser_4 = 54,

        Laser_5 = 55,

        Receiver_0 = 60,

        Receiver_1 = 61,

        Receiver_2 = 62,

        Receiver_1B = 63,

        RF_Module_0 = 70,

        RF_Module_1 = 71,

        RF_Module_2 = 72,

        RF_Module_3 = 73,

        RF_Module_BR16 = 74,

        RF_Module_BR15 = 75,

        RF_Module_BR17 = 76,

        Temp_0 = 80,

        Temp_1 = 81,

        Temp_2 = 82,

        Board_0 = 90,

        BX61 = 91,

        BT36 = 92,

        BT38 = 93,

        BW58 = 94,

        RF_Module_BR18 = 95,

        BK02 = 96,

        RF_Module_BR19 = 97,

        Receiver_BP07 = 98,

        BW61 = 99,

        BW62 = 100,

        BA87CBUS = 101, // Controller

        BW58B = 102, // RF Module

        BW63 = 103, // RF Module

        BW64 = 104, // RF Module

        BX59C = 105,

        BT43 = 106,
    }

    /// <summary>
    /// Members are unnumbered, so Unknown is 0 and becomes the default value of an uninitialised
    /// field.
    /// </summary>
    public enum MotorState
    {
        Unknown,
        Blocked,
        Off,
        On,
        Run,
        Acc,
        Dec,
        Error
    }

    public enum OscID
    {
        /// <remarks/>
        Osc0 = 0,

        /// <remarks/>
        Osc1,
    }

    public enum OscRole
    {
        /// <remarks/>
        Signal,

        /// <remarks/>
        Heterodyne,
    }


    [Flags]
    public enum PanCheckOptions
    {
        /// <remarks/>
        CheckPan = 0,

        /// <remarks/>
        NoCheckPan = 1,

        /// <remarks/>
        ZeroPan = 2,

        /// <remarks/>
        FalsePan = 3,

        /// <summary>
        /// Mask 0x03 keeps the low two bits, where CheckPan, NoCheckPan, ZeroPan and FalsePan are
        /// mutually exclusive values rather than separate bits. Compare (options &amp; PanMask)
        /// against one of them; for example, FalsePan | FalseMirror is 7, and 7 &amp; PanMask gives
        /// 3, which is FalsePan.
        /// </summary>
        PanMask = ZeroPan | FalsePan, // 0x003

        /// <remarks/>
        ///<summary>
        ///для рассчета положения отклоняющего элемента для каждого ЗИ
        ///при сканировании на проход при неприсоединенных приводах
        ///</summary>
        FalseMirror = 0x04,
    }


    /// <summary>
    /// None is 0, so an unset ScannerType reads as None.
    /// </summary>
    public enum ScannerType
    {
        None = 0,
        Spherical = 1,
        Spiral = 2,
    }

    public enum ThermoSensorConnectionType
    {
        Single,
        Dual,
        Multiple,
    }

    // DS18S20 16h 10h

    // DS18B20 28h 40h
    public enum ThermoType
    {
        DS18S20 = 0x10,
        DS18B20 = 0x28,
        CYGNAL = 1,
    }

    public enum TmlTransportType
    {
        RS232,
        Emb,

        MCBsp
    }


    /// <summary>
    /// ok reports whether the returned Color is meaningful; the Color is still always returned.
    /// </summary>
    public delegate Color FGetColor(VD3 pt, out bool ok);

    public delegate Color FGetColorUV(VD3 pt, out List<Point4D<int>> photoUVInfo, out bool ok);

    /// <summary>
    /// Every out parameter must be assigned before returning, even when the method returns false;
    /// callers should ignore them in that case.
    /// </summary>
    public delegate bool FGetUV(VD3/*IN*/ pt, out int camID, out int imgID, out int u, out int v);


    #region ralvivik contol interface

    /// <summary>
    /// Описание модуля.
    /// </summary>
    public interface IModuleDescription
    {
        /// <summary>
        /// Имя модуля.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Уникальный идентификатор модуля в системе.
        /// </summary>
        int SerialNumber { get; }

        /// <summary>
        /// Тип модуля.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Описание.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Версия модуля.
        /// </summary>
        int Version { get; }
    }


    public interface IBA83ModuleDescription : IModuleDescription
    {
        #region <required attr.>
        /// <remarks/>
        string BoardVer { get; }

        /// <remarks/>
        string XilConv {get; }

        /// <remarks/>
        string XilDump { get; }

        /// <remarks/>
        double Fcrystal { get; }

        /// <remarks/>
        CONVMODE ConvMode { get; }
        #endregion
    }


    public interface IBY73ModuleDescription : IModuleDescription
    {
        #region <required attr.>
        /// <remarks/>
        string BoardVer { get; }

        /// <remarks/>
        int MaintCode { get; }
        #endregion
    }


    public interface ICBUSModuleDescription : IModuleDescription
    {
        #region <required sub nodes>
        /// <remarks/>
        IProcessorDescr ProcessorDescr { get; }
        #endregion
    }


    public interface IDeflectionModuleDescription : IModuleDescription
    {
        /// <remarks/>
        string Role { get; }

        /// <remarks/>
        bool Enabled { get; }
 
        IDeflectionParameters DeflectionParameters { get; }

        IEncoderParameters EncoderParameters {get; }
    }


    public interface IDeflectionScan
    {
        void PowerDown();

        void StopMotorsWait();

        void PowerUp();

        void SpeedUp(ISphericalInfoProvider scaninfo);

        void AzimuthSpeedUp(ISphericalInfoProvider scaninfo);

        bool DetailedLog { get; set; }

        void AbortScan();

        IMirrorAxis MirrorAxis { get; }

        IEncoderData MEncoderData { get; }
    }


    public interface IDeflectionModuleManager
    {
        IMirrorAxis GetMirrorAxis();

        IAzimuthAxis GetPanAxis();
    }


    /// <summary>
    /// UseIndexMarkCapture and bMirrorDown are also declared in ITmlMirrorParameters. A class
    /// implementing both interfaces satisfies both with one public property.
    /// </summary>
    public interface IDspMirrorParameters : IDspParameters, ISphericalParameters, IDeflectionParameters, IEncoderParameters
    {
        #region optional param
        /// <remarks/>
        bool UseIndexMarkCapture { get; }

        /// <remarks/>
        bool bMirrorDown { get; }
        #endregion
    }


    /// <summary>
    /// ReturnSpeed, TimeCorr, GearBox and the other optional members repeat those in
    /// ITmlPanParameters. One public member on a class serves both interfaces.
    /// </summary>
    public interface IDspPanParameters : IDspParameters, ISphericalParameters, IDeflectionParameters, IEncoderParameters
    {
        #region optional attr.
        /// <remarks/>
        double ReturnSpeed { get; }
 
        /// <remarks/>
        int InputAxisEncoderCount { get; }

        /// <remarks/>
        bool InputAxisEncoderCountSpecified { get; }
 
        /// <remarks/>
        double TimeCorr { get; }
 
        /// <remarks/>
        bool CompletePass { get; }
 
        /// <remarks/>
        int RotationAccuracy { get; }
 
        /// <remarks/>
        double VelocityFactor { get; }
 
        /// <remarks/>
        int GearBox { get; }
        #endregion
    }


    /// <summary>
    /// IDspParameters inherits ISphericalParameters, which already brings in IDeflectionParameters
    /// and IEncoderParameters. Listing them again changes nothing.
    /// </summary>
    public interface IDspParameters : ISphericalParameters, IDeflectionParameters, IEncoderParameters
    {
        #region hw param.
        /// <remarks/>
 
        int DebugMode { get; }
 
        /// <remarks/>
        int XilDivider { get; }
 
        /// <remarks/>
        double Acceleration { get; }
 
        /// <remarks/>
        double TargetingSpeed { get; }

        /// <remarks/>
        bool UseMotionStatus { get; }

        /// <remarks/>
        bool SecondaryEncoderEnabled { get; }

        /// <remarks/>
        int HallEmulationOffset { get; }

        /// <remarks/>
        int HallEmulationCode { get; }

        /// <remarks/>
        bool HallEmulationCodePresent { get; }

        /// <remarks/>
        double ParkingPosition { get; }

        /// <remarks/>
        bool ParkingPositionSpecified { get; }

        /// <remarks/>
        int PhaseOffset { get; }

        /// <remarks/>
        bool HallSensorPresent { get; }

        /// <remarks/>
        int HallMap { get; }

        /// <remarks/>
        Dictionary<string, object> MotorSetup { get; }
        #endregion
    }


    public interface IEncoderData
    {
        /// <remarks/>
        double AXR { get; set; }
 
        /// <remarks/>
        int[] MarkerAngles { get; set; }

        /// <remarks/>
        int EncMirror { get; set; }

        /// <remarks/>
        int EncPan { get; set; }

        /// <remarks/>
        int SupportStart { get; set; }

        /// <remarks/>
        int SupportEnd { get; set; }

        /// <remarks/>
        bool EncHaveSupport { get; set; }

        /// <remarks/>
        int ZeroPanIndex { get; set; }
    }

    public interface IEncoderParameters
    {
        int EncoderCount { get; }
        double EncoderDivider { get; }
    }


    public interface ISphericalInfoProvider
    {
        double StartAngle { get; }
  
        double MirrorSpeed { get; }
 
        double PanSpeed { get; }
 
        double Sector { get; }

        bool ChkZero { get; }

        long DataLength { get; set; }

        double Time0 { get; }

        double VRes { get; }

        double HRes { get; }

        PanCheckOptions CheckPan { get; }

        bool UseAbsoluteAzimuth { get; }

    }

    public interface ISphericalParameters : IDeflectionParameters, IEncoderParameters
    {
        double MinSpeed { get; }
        double MaxSpeed { get; }
    }


    public interface ITmlMirrorParameters : ITmlParameters, ISphericalParameters, IDeflectionParameters, IEncoderParameters
    {
        #region optional param
        /// <remarks/>
        bool UseIndexMarkCapture { get; }
 
        /// <remarks/>
        bool bMirrorDown { get; }
        #endregion
    }


    public interface ITmlPanParameters : ITmlParameters, ISphericalParameters, IDeflectionParameters, IEncoderParameters
    {
        #region set tml
        /// <remarks/>
        Hashtable TmlSetup { get; }
 
        /// <remarks/>
        Hashtable TmlSetupPos { get; }
 
        /// <remarks/>
        Hashtable TmlSetupWork { get; }
        #endregion
 
        #region optional param
        /// <remarks/>
        double ReturnSpeed { get; }
 
        /// <remarks/>
        int InputAxisEncoderCount { get; }
 
        /// <remarks/>
        bool InputAxisEncoderCountSpecified { get; }
 
        /// <remarks/>
        double TimeCorr { get; }
 
        /// <remarks/>
        bool CompletePass { get; }
 
        /// <remarks/>
        int RotationAccuracy { get; }
 
        /// <remarks/>
        double VelocityFactor { get; }
 
        /// <remarks/>
        int GearBox { get; }
 
        /// <remarks/>
        double TargetingSpeed { get; }
        #endregion
    }


    public interface ITmlParameters : ISphericalParameters, IDeflectionParameters, IEncoderParameters
    {
        #region hw param
        /// <remarks/>
        int TmlTransport { get; }
 
        /// <remarks/>
        int TmlPort { get; }
 
        /// <remarks/>
        int DebugMode { get; }
 
        /// <remarks/>
        int TmlAxis { get; }
 
        /// <remarks/>
        int XilDivider { get; }
 
        /// <remarks/>
        double Acceleration { get; }
 
        /// <remarks/>
        int ResetTime { get; }

        /// <remarks/>
        bool UseMotionStatus { get; }

        /// <remarks/>
        bool SecondaryEncoderEnabled { get; }

        /// <remarks/>
        bool HallEmulationPresent { get; }

        /// <remarks/>
        int HallEmulationOffset { get; }

        /// <remarks/>
        int HallEmulationCode { get; }

        /// <remarks/>
        bool HallEmulationCodePresent { get; }

        /// <remarks/>
        double ParkingPosition { get; }

        /// <remarks/>
        bool ParkingPositionSpecified { get; }
        #endregion
    }

    #endregion

    #region ralvivik control iface. Absract.

    public interface IMotorAxis
    {
        #region states and cond.
        double GetMinimumSpeed();
        double GetMaximumSpeed();
        double GetActualSpeedRps();
        double GetPosition();
        MotorState GetState();
        void MoveRelative(double rpos, double rps, double _acc);
        bool MovementInProgress();
        void PowerDown();
        void PowerUp();
        void ResetCancel();
        void Stop();
        void StopWait();
        void EmergencyStop();
        /// <summary>
        /// IAzimuthAxis inherits this; the pan parameter interfaces expose a separate ReturnSpeed
        /// property.
        /// </summary>
        double GetReturnSpeed();
        double GetTargetingSpeed();
        bool FindAxisIndex(bool force);

        bool IsRotating();
        
        string Name { get; }

        bool DetailedLog { get; set; }

        void Reset();

        IEncoder Encoder { get; }

        int EncCircle { get; }

        double AccelerationRps { get; }

        double Acceleration { get; }

        void Cancel();

        bool FindIndexOnInit { get; set; }

        void MotorCancel();

        void MotorResetCancel();

        double stopSpeedLimit { get; }

        /// <summary>
        /// Returns bool, unlike IDeflectionScan.SpeedUp; check the result instead of assuming the
        /// axis reached speed.
        /// </summary>
        bool SpeedUp(double rps, double acc);

        #endregion

        int GetStallCount();
    }

    public interface IAzimuthAxis : IMotorAxis // ralvivik
    {
        double GetTimeEstimate(double lseg, double speed);
 
        bool TryToCompletePass(int timeout);
 
        double GetZeroPanIndex();
 
        IEncoder AzimuthOutputEncoder { get; }
 
        IEncoder AzimuthInputEncoder { get; }
 
        int InputEncCircle { get; }
        
        double LocateZeroMarkFun(bool bret);
        
        void SetZeroPositionEx();
        
        bool GetZeroPanIndexFound();

        bool MovePanTo(double ang);

        bool ParkScanner();
        
        string AbsPositionString { get; }
 
        void StartAzimuthRelative(double relAngle, double speed, double _acc);
 
        double AzimuthPositioningAccuracy { get; set; }

        #region not deflection or pan
        double LocateZeroMark();

        void SetZeroPosition(double _pos);
        
        double GetParkingPosition();

        bool GetParkingPositionSpecified();

        bool WaitAxisReady();
        #endregion

    }

    public interface IMirrorAxis : IMotorAxis
    {
        bool MirrorDownEnabled { get; }
 
        bool MirrorDown();
        
        /// <summary>
        /// Overloads the two-argument SpeedUp inherited from IMotorAxis, so an implementer must
        /// provide both.
        /// </summary>
        bool SpeedUp(double rps);
    }

    public interface IEncoder
    {
        /// <summary>
        /// Positions are uint. Differences between two readings wrap modulo 2^32 under unchecked
        /// arithmetic, so a counter rollover still gives the right small delta.
        /// </summary>
        uint CurrentPosition { get; } // value of the encoder
        uint CurrentPosition2 { get; } // value of the absolute encoder
        void Reset();
        uint CountsPerRevolution { get; }
        void InitializeHardware();
        void ZeroCounter();
        void ZeroCounter2();
        string Name { get; }

        #region trivial
        double TmlCircle { get; }
        int EncCircle { get; }
        void CheckIndexError(string ax);
        void ClrIndexError();
        int NRevol();
        int Ecnt();
        bool HasSecondEncoderReadhead { get; }
        double GetPosition(); // circles from 0 to 1

        double GetPosition2(); // circles from 0 to 1
        #endregion
        uint ZeroCnt();
        void SetIDXH(bool x);
        uint MROT();
        bool HardwareIndexEnabled { get; }
        ulong[] DiagRead();
        void DiagClear();
    }
    #endregion
}

namespace melvania.lib.Interfaces
{
    public interface IOscillator
    {
        OscID ID { get; }

        int DividerMax { get; }
        int DividerMin { get; }
        int MultiplierMax { get; }
        int MultiplierMin { get; }

        double ReferenceHigh { get; }

        double ReferenceLow { get; }

        Activity Activity { get; }

        OscRole Role { get; }

        IOutputDivider[] GetOutputDividers();
    }

    public interface IOutputDivider
    {
        int DivK { get; }

        double HighFrequencyLimit { get; }

        double LowFrequencyLimit { get; }
    }

    public interface IFilterRange
    {
        double FreqHigh { get; }

        double FreqLow { get; }
    }

    public interface IFSynthStationDescriptionEx : IFSynthStationDescription
    {
        IOscillator[] GetOscillators();
        IFilterRange[] GetFilterRanges();
    }

    public interface IRayInfoExSetter
	{
		void SetOpModes(string[] oms);
		void SetFreqSet(string freqset);
		void SetNFreq(int npasses, int nfreqs);
		void SetAmbResolveMinFreq(double val);
		void SetAmbResolveWeight(int[] wght);
		IRayCorrSetter MakeFreqSetter(int/*IN*/ nf, string passfreqname);
		ISphericalRayDeflectorSetter MakeSphericalDeflectorSetter();
		IFixedRayDeflectorSetter MakeFixedDeflectorSetter();
        void SetTiltData(double CfX, double CfY, double AnX, double AnY, double Delay, double[] TCorr);
        void SetDelays(double _abs, double _cf);
        void AddCamera(string id, double[] position, double[] parameters);
        void SetConvParams(int _ww, int _ww2, double _qfr);
        void SetCentralDistance(double val);
        void SetMaxDistance(double val);
        void Close();
        void SetNoiseCorrection(double[] coeffs);
    }

    public interface ISphericalRayDeflectorSetter : IRayDeflectorSetter
	{
	}
	public interface IFixedRayDeflectorSetter : IRayDeflectorSetter
	{
		void Close();
	}
    public interface IPrismaticRayDeflectorSetter : IRayDeflectorSetter
    {
        void SetMirror(double ax, double ay,
            int nFaces, double rad,
            double rayshift, double rayvshift,
            double rayangle, double rayvangle,
            double axisshift, double axisangle);

        void SetMirrCorrTable(int lt, int[] arr); // in asm angles.
        void SetPanCorrTable(int lt, int[] arr); // in tml angles.
        void SetPanInverted(bool val);
        void SetFaceAngles(int[] ang);
        void SetMarkerAngles(int[] ang);
        void Close();
	}

    public interface IRayCorrSetter
    {
        void SetFreqIdx(string idx);
        void SetFreq(double val);
        void SetZPhase(int val);
        void SetLTempLaser(double[] val);
        void SetLTempReceiver(double[] val);
        void SetLTempBoard(double[] val);
        void SetLTempRM(double[] val);
        void SetACorr(int step, int[] val);
        void SetACorrVar(int[] atbl);
        void SetOptXT(double x, double y, double bx, double by);
        void SetDCorr(int start, int step, int[] val);
        void SetDACorr(double[] val);
        void SetMarkerData(double[] val);
        void SetRMCorrA(double[] val);
        void SetRMCorrTRC(double[] val);
        void SetRMCorrTL(double[] val);
        void SetMaxXTalk(double val);
        void Close();
    }



	public interface IRayDeflector : IProjPoint
	{
		/// <summary>
		/// Inputs and outputs are integer angles; the conversion works in integer units.
		/// </summary>
		void ToAngRI(/*IN*/int ax, /*IN*/int ay, /*OUT*/out int aF, /*OUT*/out int aS);
		bool BackCalc(bool pass, double u, double v, double z, out double ap, out double am, out double _d);
        VD3 BackCalc1(VD3 _pt, int _medPan);
        VD3 GetPointByFS(int aF, int aS, double d);
        bool IsPanInverted();
        bool IsMirrorInverted();
        double VAspect();
        double HAspect();
        int[] GetMarkerAngles();
        double GetAX();
        /// <summary>
        /// Returns the same interface type. A deflector may return itself, so callers walking
        /// Primary() should stop when the result repeats.
        /// </summary>
        IRayDeflector Primary();
	}
}

namespace melvania.lib.Interfaces
{
	public interface IFreqStateSetterLL : IFreqStateSetter
	{
		void SetLowFreqAParams(int RDA, bool active);
		void SetLowFreqBParams(int RDB, bool active);
		void SetLFAConvParams(int ID, int WindowLength, int NPeriods, int ADC);
		void SetLFBConvParams(int ID, int WindowLength, int NPeriods, int ADC);
	}
	public interface IFreqStateSetterH : IFreqStateSetter
	{
		void SetSynthParams(int MS, int MH, int MR);
		void SetSynthDivider(int RDA);
		void SetLowFreqParams(int RDB, bool active);
		void SetLFConvParams(int ID, int WindowLength, int NPeriods, int ADC);
		void SetHFConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1);
	}
	/// <summary>
	/// Declares members with the same names as IFreqStateSetterH but does not inherit from it; an
	/// implementation of one does not satisfy the other.
	/// </summary>
	public interface IFreqStateSetterH_Ex : IFreqStateSetter
	{
		void SetSynthParams(/*IN*/int MS, /*IN*/int MH, /*IN*/int MR);
		void SetSynthDivider(int RDA);
		void SetLowFreqParams(int RDB, bool active);
		void SetConvParams(/*IN*/int _ID, /*IN*/int _WindowLength, /*IN*/int _NPeriods, /*IN*/int _ADC0, /*IN*/int _ADC1);
	}

	/// <summary>
	/// Adds five-argument overloads that sit beside the three-argument SetSynthParams and
	/// four-argument SetHFConvParams inherited from IFreqStateSetterH; both sets must be
	/// implemented.
	/// </summary>
	public interface IFreqStateSetterHH : IFreqStateSetterH
	{
        void SetSynthParams(/*IN*/int fn, /*IN*/int _MS, /*IN*/int _MH, /*IN*/int _MR, /*IN*/int _MK);
		void SetHFConvParams(/*IN*/int nf, /*IN*/int _ID, /*IN*/int _WindowLength, /*IN*/int _NPeriods, /*IN*/int _ADC0, /*IN*/int _ADC1);
		void SetHF1ConvParams(/*IN*/int _ID, /*IN*/int _WindowLength, /*IN*/int _NPeriods, /*IN*/int _ADC0, /*IN*/int _ADC1);
	}

    /// <summary>
    /// Derives from IFreqStateSetterH_Ex, not IFreqStateSetterHH, so it has no SetHF1ConvParams.
    /// </summary>
    public interface IFreqStateSetterHH_Ex : IFreqStateSetterH_Ex
    {
        void SetSynthParams(/*IN*/int fn, /*IN*/int _MS, /*IN*/int _MH, /*IN*/int _MR, /*IN*/int _MK);
        void SetLowFreqBitSeq(/*IN*/int LSeq, /*IN*/int NFreq, /*IN*/string GenType, /*IN*/int[] NPeriods, /*IN*/double[] Coeffs, /*IN*/string BitSeq);
    }


	public interface IFreqStateSetterBR18 : IFreqStateSetter
	{
	    void SetCommonData(double MainFreq, int RDA, int WindowLength);
	    void SetConvParams(int ID, int NPeriods);
	    void SetHeterodyneParams(int ID, int M, int R, int K, int Osc);
	    void SetBitGenParams(int RateCoeff, int LSeq, int NFreq, string GenType, int[] NPeriods, double[] Coeffs, string BitSeq);
	}

}

namespace melvania.lib.Interfaces
{
	/// <summary>
	/// Name, Version and Enabled are also declared, with identical signatures, in
	/// IModuleDescription and IFBDescription; a class implementing several of these interfaces
	/// shares one member.
	/// </summary>
	public interface IStationDescription : IParamsDescription
	{
  		int Diag { get; }
		#region <required attr.>
		/// <remarks/>
		string Name { get; }

		/// <remarks/>
		CBUS_ID ID { get; }

		/// <remarks/>
		CBUS_A ADDR { get; }

		/// <remarks/>
		int Version { get; }

		/// <remarks/>
		int FIRMWARE_CSM { get; }

		/// <remarks/>
		bool Enabled { get; }
		#endregion

		/// <remarks/>
		IFBDescription GetFBDescription(string name);

		/// <remarks/>
		object OptionalParameters();

		/// <remarks/>
		Hashtable ADC10Parameters();

        List<TSensorDescr> EnumerateTSensors();
	}

	public interface IParamsDescription
	{
		Hashtable OpModes(string param_name);
	}

	public interface IProcessorDescr
	{
		Hashtable StationsDescriptions { get; }
 
		IStationDescription GetStation(string name);
	}

	public interface IFBDescription
	{
		#region <required attr.>
		/// <remarks/>
		string Role { get; }

		/// <remarks/>
		bool Enabled { get; }
		#endregion
	}

	public interface IFBCBUSDataStreamDescription : IFBDescription
	{
		#region <required attr.>
		/// <remarks/>
		string PacketId { get; }
		#endregion
	}
}

namespace melvania.lib.Interfaces
{
	public interface IProjPoint
	{
		/// <summary>
		/// ref avoids copying the VD3 argument, but an implementation may also write to it.
		/// </summary>
		void ToProj(ref VD3/*IN*/ pt, /*OUT*/out VD3 res);
		void FromProj(ref VD3/*IN*/ prj, /*OUT*/out VD3 pt);
        /// <summary>
        /// Takes pt by ref, so an implementation may change the caller's point.
        /// </summary>
        bool GoodPoint(ref VD3 pt);
	}
}

namespace melvania.lib.Interfaces
{
	public interface ITSensorDescription : IFBDescription
	{
		#region opt node
		/// <remarks/>
		string DS_EEPROM { get; }
		#endregion

		#region opt attr.
		/// <remarks/>
		string Idx { get; }
		#endregion
	}
}

namespace melvania.lib.Interfaces
{
    public interface INFrame
    {
        int NFrame { get; set; }
    }

    public interface ICameraSwitch
    {
        bool Init();
        /// <summary>
        /// Takes the on state as a byte. SetPortStateOn and SetPortStateOff cover the same
        /// operation with a fixed state.
        /// </summary>
        void SetPortState(byte _port, byte _on);
        void Reset();
        bool Open();
        void Close();
        string FMID { get; }
        int MHR { get; }
        int FSID { get; }
        int FirmwareVersion { get; }
        int CPU { get; }
        int SN { get; }
        bool Ready { get; }

        bool CheckHardwarePresense();
        void InitializeHardware();
        bool Ping();
        bool RST();
        void SetPortStateOff(byte _port);
        void SetPortStateOn(byte _port);
        bool GetPortState(byte _port);
    }

    public interface ICameraHelper : INFrame
    {
        bool MakeSeriesBeforeScan { get; set; }

        int OptimalBrightness { get; set; }

        bool ConnectEveryShot { get; set; }

        bool AdjustEveryShot { get; set; }

        double TWait { get; set; }

        double HAngle { get; set; }

        int DefaultHAngle { get; }

        void CallBack(int msg);

        void SetCallBack(System.Action<int> _act);

        bool IsSeriesRunning { get; }

        void SetStopRequest();

        void NewScan(string _scanname);

        bool ScanPhotoRequested { get; }

        CameraStatus UpdateCameras();

        CameraStatus CameraStatus { get; }

        /// <summary>
        /// Returns one list and also fills files through the out parameter; both are assigned on
        /// every return.
        /// </summary>
        List<string> MakeSeries(double pantarget, double[][] areas, out List<string> files);

        IHWCamera GetCamera();

        List<string> MakeSingleShot(out List<string> files); // при полном сканировании в конце делает один снимок

        void SetCameraScanParams(CameraParams _params);
    }

    /// <summary>
    /// DataContractSerializer reads DataMember only on the members of a concrete class or struct,
    /// so implementing classes must carry their own attributes.
    /// </summary>
    public interface ICameraParams // ключи конфигурации
    {
        [DataMember]
        bool MakeSeriesBeforeScan { get; set; }

        /// <summary>
        /// An int here; ICameraHelper.TWait is a double, so copying between them truncates
        /// fractions.
        /// </summary>
        [DataMember]
        int TWait {get; set;}

        [DataMember]
        int OptimalBrightness {get; set;}

        [DataMember]
        int HorizontalStep {get; set;}

        [DataMember]
        bool ForceHorizontalStep {get; set;}

        [DataMember]
        bool ConnectEveryShot {get; set;}

        [DataMember]
        bool AdjustEveryShot {get; set;}

        [DataMember]
        RotateFlipType RotateFlip {get; set;}
    }

    public interface ICameraVidPid  // ключи выбора
    {
        int Vid {get; set;}

        int Pid {get; set;}

        string VidPid { get; }
    }

    public interface IDMMCamera : ICameraVidPid, INFrame // сами камеры
    {
        CameraMode GetExposure(out int _min, out int _max, out int _val);

        bool SetExposure(int _val, CameraMode _manual);

        List<System.Drawing.Size> GetResolutions();
         
        void SetResolution(System.Drawing.Size sz);

        /// <summary>
        /// Optional-parameter defaults are taken from the declaration the caller compiles against.
        /// Calls through this interface always pass false, whatever default an implementing class
        /// declares.
        /// </summary>
        bool MakeShot(string _fname, System.Drawing.Imaging.ImageFormat _fmt, DateTime _timeoutTime, bool _saveFrames = false);

        string Name { get; }

        void Close();

        void SetParams(bool _connectEveryScan, bool _adjustEveryShot, int _optBrightness);

        void SetParams(CameraParams _params);

        double HAngle { get; set; }

        bool StartVideoStream();

        void StopVideoStream();

        bool IsVideoStreamStarted();

        /// <summary>
        /// Same rule as MakeShot: the false default comes from this interface when called through
        /// it.
        /// </summary>
        bool GetFrame(string _fname, System.Drawing.Imaging.ImageFormat _fmt, DateTime _timeoutTime, bool _saveFrames = false);

        bool Initialize(string _path, int _num); // если возвращено false, значит пора закрывать сессию

        int CameraIndex { get; }

        CameraModeWhiteBalance GetWhiteBalance(out int _min, out int _max, out int _val);

        bool SetWhiteBalance(int _val, CameraModeWhiteBalance _manual);
    }

    public interface IUSBCameraData
    {
        string Type { get; }

        string Name { get; }

        string SelectKey { get; }
        
        double HAngle { get; }

        double DirAngle { get; }
    }

    public interface IHWCamera // wrapper, прячущий в себя все сложности реализации помимо указанных, которые nslib тоже должен использовать
    {
        void PrepareCameraForScan(string _folder);
        bool CheckCameraOn();
        void CameraOff();
        bool MakeScanShot(double _angle);
        void Disconnect();
        CameraStatus UpdateCameraStatus();
        CameraStatus GetCameraStatus();
        double HAngle { get; set; }
        double DirAngle { get; set; }

        Action<int> CallBack { set; }
        void SetParameters(CameraParams _cPars);

        void SetStopRequest();

        List<string> FinishSeries(out List<string> _files);
    }
}

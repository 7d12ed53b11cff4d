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

namespace melvania.lib.Interfaces
{
    /// <summary>
    /// Callback type for notifications that carry no data: any method with no parameters that
    /// returns void can be assigned to it.
    /// </summary>
    public delegate void GeneralHandler();

    /// <summary>
    /// Callback type for notifications that carry one string and return nothing.
    /// </summary>
    public delegate void GeneralStringHandler(string _s);

    /// <summary>
    /// Bus addresses of stations. The values are neither sorted nor contiguous: FAN0 = 20 and FAN1
    /// = 21 are declared last, and the numbers between members jump. Code must therefore convert by
    /// name or by value, never by position. Every member except UNKNOWN is also listed in
    /// CbusTranslation.All, which NameToAdr and IntToAdr search. A member added here but not there
    /// makes both lookups throw for it.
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
        /// 256 lies just past the byte range that holds every other address here (the highest is
        /// S3DW = 252). It is absent from CbusTranslation.All, so NameToAdr("UNKNOWN") and
        /// IntToAdr(256) both throw.
        /// </summary>
        UNKNOWN = 256,
    }

    /// <summary>
    /// Members are numbered 0 to 8 in declaration order, and the digits in the names do not match
    /// the values. For example, C4 is 3 and C7 is 5. A stored number must be cast to the enum, not
    /// derived from a member name.
    /// </summary>
    public enum CONVMODE
    {
        A0 = 0,
        C1 = 1,
        C2 = 2,
        C4 = 3,
        C5 = 4,
        C7 = 5,
        MULTSAMP = 6,
        PTHSYNC = 7,
        PWIDERES = 8,
    }


    /// <summary>
    /// Although the enum is marked Flags, Manual is 0. As a result, HasFlag(Manual) and (x &amp;
    /// Manual) == Manual are true for every value, so test for Manual with x == Manual.
    /// </summary>
    [Flags]
    public enum CameraModeWhiteBalance
    {
        Manual = 0,
        Auto = 1,
    }

    /// <summary>
    /// Auto and Manual are separate bits, so Auto | Manual = 3 is a valid combined value. None is
    /// 0, so HasFlag(None) is true for every value; test for None by equality.
    /// </summary>
    [Flags]
    public enum CameraMode
    {
        None = 0,
        Auto = 1,
        Manual = 2,
    }

    /// <summary>
    /// Camera1Port gets 1 implicitly from the member before it.
    /// </summary>
    public enum CameraSetPorts
    {
        Camera0Port = 0,
        Camera1Port,
    }

    /// <summary>
    /// Members run from 0 to 7 with no gaps, so an unset field or default(CameraStatus) reads as
    /// NOCAMERA.
    /// </summary>
    public enum CameraStatus
    {
        NOCAMERA = 0,
        CAMERAOFF = 1,
        OLYMPUS = 2,
        MVISION = 3,
        DMM1313Camera = 4,
        IDSCamera = 5,
        OutOfRange = 6,
        On = 7
    }

    /// <summary>
    /// Identifiers are grouped in blocks of tens by kind, with gaps between blocks, so incrementing
    /// a value does not step through valid members. From 90 upward the entries are numbered one
    /// after another whatever their kind.
    /// </summary>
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
    /// Values are implicit, 0 to 7 in declaration order, so Unknown is the default. Inserting a
    /// member shifts every later value, which matters wherever states are stored or compared as
    /// numbers.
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

    /// <summary>
    /// Osc1 takes the value 1 implicitly.
    /// </summary>
    public enum OscID
    {
        /// <remarks/>
        Osc0 = 0,

        /// <remarks/>
        Osc1,
    }

    /// <summary>
    /// Signal is 0, so an unset OscRole reads as Signal.
    /// </summary>
    public enum OscRole
    {
        /// <remarks/>
        Signal,

        /// <remarks/>
        Heterodyne,
    }


    /// <summary>
    /// The low two bits hold one of four pan-check choices (0 to 3) rather than independent flags.
    /// FalsePan = 3 equals NoCheckPan | ZeroPan, so HasFlag(ZeroPan) is also true for FalsePan.
    /// Extract the choice with x &amp; PanMask and compare it for equality. FalseMirror = 4 lies
    /// above the mask and combines freely: FalsePan | FalseMirror = 7, and 7 &amp; PanMask = 3,
    /// which is FalsePan.
    /// </summary>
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
        /// The result is 3, the same value as FalsePan, covering both low bits.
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
    /// None is 0, so an unset scanner type reads as None.
    /// </summary>
    public enum ScannerType
    {
        None = 0,
        Spherical = 1,
        Spiral = 2,
    }

    /// <summary>
    /// Values are implicit: Single 0, Dual 1, Multiple 2.
    /// </summary>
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
        /// <summary>
        /// The two chip members carry the hex codes given in the comment above the enum, so a code
        /// read from a sensor can be cast directly. CYGNAL = 1 stands outside that pair. Casting
        /// any other code yields an unnamed value rather than an exception.
        /// </summary>
        DS18S20 = 0x10,
        DS18B20 = 0x28,
        CYGNAL = 1,
    }

    /// <summary>
    /// Values are implicit: RS232 0, Emb 1, MCBsp 2.
    /// </summary>
    public enum TmlTransportType
    {
        RS232,
        Emb,

        MCBsp
    }


    /// <summary>
    /// Colour lookup for a 3D point. The out flag ok tells the caller whether the returned Color
    /// can be used, so check it first.
    /// </summary>
    public delegate Color FGetColor(VD3 pt, out bool ok);

    /// <summary>
    /// Same lookup as FGetColor, but it also returns, through photoUVInfo, a list of four-integer
    /// points.
    /// </summary>
    public delegate Color FGetColorUV(VD3 pt, out List<Point4D<int>> photoUVInfo, out bool ok);

    /// <summary>
    /// Maps a point to a camera id, an image id and pixel coordinates u and v. The bool result
    /// reports whether all four outputs were found.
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


    /// <summary>
    /// Adds board version strings, Fcrystal and the CONVMODE in use to the common module
    /// description.
    /// </summary>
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


    /// <summary>
    /// Adds a board version string and an integer MaintCode to the common module description.
    /// </summary>
    public interface IBY73ModuleDescription : IModuleDescription
    {
        #region <required attr.>
        /// <remarks/>
        string BoardVer { get; }

        /// <remarks/>
        int MaintCode { get; }
        #endregion
    }


    /// <summary>
    /// The ProcessorDescr node leads to the bus stations: StationsDescriptions holds them in a
    /// Hashtable, and GetStation looks one up by name.
    /// </summary>
    public interface ICBUSModuleDescription : IModuleDescription
    {
        #region <required sub nodes>
        /// <remarks/>
        IProcessorDescr ProcessorDescr { get; }
        #endregion
    }


    /// <summary>
    /// Besides the common description, exposes a role, an enabled flag and two parameter sets.
    /// Because IDeflectionParameters itself extends IEncoderParameters, the DeflectionParameters
    /// object also exposes EncoderCount and EncoderDivider.
    /// </summary>
    public interface IDeflectionModuleDescription : IModuleDescription
    {
        /// <remarks/>
        string Role { get; }

        /// <remarks/>
        bool Enabled { get; }
 
        IDeflectionParameters DeflectionParameters { get; }

        IEncoderParameters EncoderParameters {get; }
    }


    /// <summary>
    /// Scan-level control of the deflection unit. SpeedUp and AzimuthSpeedUp read the scan
    /// description (angles, speeds, resolutions, pan checks) from an ISphericalInfoProvider.
    /// MirrorAxis and MEncoderData expose the mirror axis and the encoder record the scan works
    /// with.
    /// </summary>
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


    /// <summary>
    /// Hands out the two motor axes: GetMirrorAxis returns the mirror axis as IMirrorAxis, and
    /// GetPanAxis returns the pan axis as IAzimuthAxis.
    /// </summary>
    public interface IDeflectionModuleManager
    {
        IMirrorAxis GetMirrorAxis();

        IAzimuthAxis GetPanAxis();
    }


    /// <summary>
    /// Adds two mirror-only options to the DSP hardware settings. The spherical, deflection and
    /// encoder interfaces are already reached through IDspParameters, so naming them again here
    /// adds no members.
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
    /// Pan-axis counterpart of IDspMirrorParameters. InputAxisEncoderCountSpecified tells whether
    /// InputAxisEncoderCount was given, following the XmlSerializer "Specified" pattern, so read
    /// the count only when the flag is true.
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
    /// Hardware settings shared by DSP-driven axes. Some values come paired with a presence flag,
    /// such as ParkingPosition with ParkingPositionSpecified and HallEmulationCode with
    /// HallEmulationCodePresent; read the value only when its flag is true. MotorSetup is an open
    /// map from names to untyped values.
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


    /// <summary>
    /// Encoder readings and marker data reachable through IDeflectionScan.MEncoderData. Every
    /// member has a setter, so any holder of the reference can change values that other holders
    /// read.
    /// </summary>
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

    /// <summary>
    /// Root of the axis parameter interfaces: EncoderCount is an int and EncoderDivider a double.
    /// Every deflection, spherical, DSP and TML parameter interface inherits both.
    /// </summary>
    public interface IEncoderParameters
    {
        int EncoderCount { get; }
        double EncoderDivider { get; }
    }


    /// <summary>
    /// Description of one spherical scan passed to SpeedUp and AzimuthSpeedUp. DataLength is the
    /// only settable member. CheckPan carries a PanCheckOptions value, whose choice sits in the
    /// bits covered by PanMask.
    /// </summary>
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

    /// <summary>
    /// Adds the MinSpeed and MaxSpeed limits on top of the deflection and encoder parameters.
    /// </summary>
    public interface ISphericalParameters : IDeflectionParameters, IEncoderParameters
    {
        double MinSpeed { get; }
        double MaxSpeed { get; }
    }


    /// <summary>
    /// TML counterpart of IDspMirrorParameters with the same two options. A class implementing both
    /// interfaces can satisfy both UseIndexMarkCapture declarations with one public property.
    /// </summary>
    public interface ITmlMirrorParameters : ITmlParameters, ISphericalParameters, IDeflectionParameters, IEncoderParameters
    {
        #region optional param
        /// <remarks/>
        bool UseIndexMarkCapture { get; }
 
        /// <remarks/>
        bool bMirrorDown { get; }
        #endregion
    }


    /// <summary>
    /// The three setup tables are untyped Hashtables, so callers must cast each key and value. The
    /// optional pan values mirror IDspPanParameters, including the
    /// InputAxisEncoderCount/InputAxisEncoderCountSpecified pair.
    /// </summary>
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


    /// <summary>
    /// TML drive settings. Transport, port and axis are plain ints. ParkingPosition and
    /// HallEmulationCode are paired with presence flags, as in IDspParameters.
    /// </summary>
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

    /// <summary>
    /// Contract for every motor axis, covering state queries, motion commands and encoder access.
    /// IAzimuthAxis and IMirrorAxis extend it, so a member added here must be implemented by every
    /// axis class.
    /// </summary>
    public interface IMotorAxis
    {
        #region states and cond.
        double GetMinimumSpeed();
        double GetMaximumSpeed();
        double GetActualSpeedRps();
        double GetPosition();
        MotorState GetState();
        /// <summary>
        /// Starts a move by a relative amount at the given speed and acceleration. Since it returns
        /// nothing, MovementInProgress and GetState are this interface's ways to follow the move.
        /// </summary>
        void MoveRelative(double rpos, double rps, double _acc);
        bool MovementInProgress();
        void PowerDown();
        void PowerUp();
        void ResetCancel();
        void Stop();
        void StopWait();
        void EmergencyStop();
        double GetReturnSpeed();
        double GetTargetingSpeed();
        /// <summary>
        /// Returns a bool result. The force argument is passed straight through to the
        /// implementation.
        /// </summary>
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
        /// Takes a speed and an acceleration and returns a bool. IMirrorAxis adds an overload
        /// without acceleration.
        /// </summary>
        bool SpeedUp(double rps, double acc);

        #endregion

        int GetStallCount();
    }

    /// <summary>
    /// Pan axis: adds zero-mark location, parking, targeted moves and two encoders.
    /// AzimuthOutputEncoder and AzimuthInputEncoder are separate, and InputEncCircle belongs to the
    /// input side.
    /// </summary>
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

        /// <summary>
        /// Returns a bool rather than throwing, so callers must check it to learn whether the move
        /// was accepted.
        /// </summary>
        bool MovePanTo(double ang);

        bool ParkScanner();
        
        string AbsPositionString { get; }
 
        /// <summary>
        /// Same argument order as MoveRelative (relative amount, speed, acceleration), but it
        /// returns nothing.
        /// </summary>
        void StartAzimuthRelative(double relAngle, double speed, double _acc);
 
        double AzimuthPositioningAccuracy { get; set; }

        #region not deflection or pan
        double LocateZeroMark();

        void SetZeroPosition(double _pos);
        
        double GetParkingPosition();

        /// <summary>
        /// Presence flag for GetParkingPosition; read the position only when this returns true.
        /// </summary>
        bool GetParkingPositionSpecified();

        bool WaitAxisReady();
        #endregion

    }

    /// <summary>
    /// SpeedUp(double rps) overloads the inherited SpeedUp(double, double), so implementers must
    /// supply both.
    /// </summary>
    public interface IMirrorAxis : IMotorAxis
    {
        bool MirrorDownEnabled { get; }
 
        bool MirrorDown();
        
        bool SpeedUp(double rps);
    }

    /// <summary>
    /// Counter interface for an axis encoder. Raw counts come back as uint from CurrentPosition and
    /// CurrentPosition2, while EncCircle is an int, so conversions between them need explicit
    /// casts. ZeroCounter and ZeroCounter2 are separate per counter.
    /// </summary>
    public interface IEncoder
    {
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
        /// <summary>
        /// Returns an array of ulong values; DiagClear is its counterpart for clearing them.
        /// </summary>
        ulong[] DiagRead();
        void DiagClear();
    }
    #endregion
}

namespace melvania.lib.Interfaces
{
    /// <summary>
    /// Oscillator limits: minimum and maximum for the divider and the multiplier, high and low
    /// reference values, Activity (exclusive or concurrent use), Role, and its output dividers.
    /// </summary>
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

    /// <summary>
    /// One output divider: DivK together with the frequency window it covers.
    /// </summary>
    public interface IOutputDivider
    {
        int DivK { get; }

        double HighFrequencyLimit { get; }

        double LowFrequencyLimit { get; }
    }

    /// <summary>
    /// Frequency window of one filter, from FreqLow to FreqHigh.
    /// </summary>
    public interface IFilterRange
    {
        double FreqHigh { get; }

        double FreqLow { get; }
    }

    /// <summary>
    /// Extends the synthesizer station description with its oscillator and filter-range arrays.
    /// </summary>
    public interface IFSynthStationDescriptionEx : IFSynthStationDescription
    {
        IOscillator[] GetOscillators();
        IFilterRange[] GetFilterRanges();
    }

    /// <summary>
    /// Collects ray computation parameters. Per-frequency and deflector settings go through
    /// sub-setters returned by MakeFreqSetter and the two Make...DeflectorSetter methods; each
    /// sub-setter and this builder have their own Close.
    /// </summary>
    public interface IRayInfoExSetter
	{
		void SetOpModes(string[] oms);
		void SetFreqSet(string freqset);
		void SetNFreq(int npasses, int nfreqs);
		void SetAmbResolveMinFreq(double val);
		void SetAmbResolveWeight(int[] wght);
		/// <summary>
		/// nf is the frequency index passed in, and passfreqname a name for that pass frequency.
		/// The returned IRayCorrSetter receives the corrections for that frequency.
		/// </summary>
		IRayCorrSetter MakeFreqSetter(int/*IN*/ nf, string passfreqname);
		ISphericalRayDeflectorSetter MakeSphericalDeflectorSetter();
		IFixedRayDeflectorSetter MakeFixedDeflectorSetter();
        /// <summary>
        /// Takes four scalar tilt coefficients, a delay and an array of corrections.
        /// </summary>
        void SetTiltData(double CfX, double CfY, double AnX, double AnY, double Delay, double[] TCorr);
        void SetDelays(double _abs, double _cf);
        void AddCamera(string id, double[] position, double[] parameters);
        void SetConvParams(int _ww, int _ww2, double _qfr);
        void SetCentralDistance(double val);
        void SetMaxDistance(double val);
        void Close();
        void SetNoiseCorrection(double[] coeffs);
    }

    /// <summary>
    /// Setter for spherical deflector parameters. The trailing comments give the units of the
    /// arguments, which differ between counts, radians and degrees.
    /// </summary>
    public interface ISphericalRayDeflectorSetter : IRayDeflectorSetter
	{
        void SetAX(double val); // Threshold

        void SetMirror(double maa, double mas, double ma,  // counts
                        double mp,                         // rad
                        double rdx, double rdy, double rsx, double rsy, double mpr);
        void SetMarkerAngles(int[] val); // markers count
        void SetEncoderCoeff(double val); // virtual count per 2pi
        void SetPanInverted(bool val, bool mval);

        void SetMirrCorrTable(int lt, int[] arr); // deg -> MirrEncoderCounts
        void SetPanCorrTable(int lt, int[] arr);  // deg -> PanEncoderCounts

        void SetFourier(double[] four);           // unit == deg, not Virtual!!!
        void SetFourierPan(double[] four);             // unit == deg, not Virtual!!!

        void SetNPulses(int _panNP, int _mirrNP);

        /// <summary>
        /// Sets thermal angle correction coefficients together with the reference value t0. The
        /// enabled and Fourier flags are passed as two separate bools.
        /// </summary>
        void SetAngleThermoCorr(double alpha, double beta0, double beta1, double beta2, double beta3, double t0, bool enabled, bool Fourier, double gammax, double gammay);

        void Close();
	}
	/// <summary>
	/// Fixed deflector setter: it only has Close.
	/// </summary>
	public interface IFixedRayDeflectorSetter : IRayDeflectorSetter
	{
		void Close();
	}
    /// <summary>
    /// Setter for a prismatic mirror: geometry scalars, face count nFaces, and face and marker
    /// angle arrays. SetPanInverted here takes one flag, whereas the spherical setter takes two.
    /// </summary>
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

    /// <summary>
    /// Per-frequency correction setter obtained from IRayInfoExSetter.MakeFreqSetter. It takes
    /// scalar frequency data, temperature coefficient arrays and correction tables, then Close.
    /// </summary>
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



	/// <summary>
	/// Converts between scanner angles and points. ToAngRI maps integer angles ax, ay to aF, aS,
	/// and GetPointByFS maps them back with a distance. BackCalc returns false when it cannot
	/// produce the out angles and distance. Primary returns an IRayDeflector.
	/// </summary>
	public interface IRayDeflector : IProjPoint
	{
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
        IRayDeflector Primary();
	}
}

namespace melvania.lib.Interfaces
{
	/// <summary>
	/// Frequency-state setter with two low-frequency channels, A and B, each with its own divider,
	/// active flag and conversion parameters.
	/// </summary>
	public interface IFreqStateSetterLL : IFreqStateSetter
	{
		void SetLowFreqAParams(int RDA, bool active);
		void SetLowFreqBParams(int RDB, bool active);
		void SetLFAConvParams(int ID, int WindowLength, int NPeriods, int ADC);
		void SetLFBConvParams(int ID, int WindowLength, int NPeriods, int ADC);
	}
	/// <summary>
	/// Frequency-state setter with synthesizer multipliers and a divider, one low-frequency
	/// channel, and separate low-frequency and high-frequency conversion parameters.
	/// </summary>
	public interface IFreqStateSetterH : IFreqStateSetter
	{
		void SetSynthParams(int MS, int MH, int MR);
		void SetSynthDivider(int RDA);
		void SetLowFreqParams(int RDB, bool active);
		void SetLFConvParams(int ID, int WindowLength, int NPeriods, int ADC);
		void SetHFConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1);
	}
	/// <summary>
	/// Like IFreqStateSetterH, but a single SetConvParams carries two ADC arguments in place of the
	/// separate LF and HF calls.
	/// </summary>
	public interface IFreqStateSetterH_Ex : IFreqStateSetter
	{
		void SetSynthParams(/*IN*/int MS, /*IN*/int MH, /*IN*/int MR);
		void SetSynthDivider(int RDA);
		void SetLowFreqParams(int RDB, bool active);
		void SetConvParams(/*IN*/int _ID, /*IN*/int _WindowLength, /*IN*/int _NPeriods, /*IN*/int _ADC0, /*IN*/int _ADC1);
	}

	/// <summary>
	/// Adds overloads that take a frequency number fn or nf ahead of the IFreqStateSetterH
	/// arguments. Implementers must provide both the inherited and the new signatures.
	/// </summary>
	public interface IFreqStateSetterHH : IFreqStateSetterH
	{
        void SetSynthParams(/*IN*/int fn, /*IN*/int _MS, /*IN*/int _MH, /*IN*/int _MR, /*IN*/int _MK);
		void SetHFConvParams(/*IN*/int nf, /*IN*/int _ID, /*IN*/int _WindowLength, /*IN*/int _NPeriods, /*IN*/int _ADC0, /*IN*/int _ADC1);
		void SetHF1ConvParams(/*IN*/int _ID, /*IN*/int _WindowLength, /*IN*/int _NPeriods, /*IN*/int _ADC0, /*IN*/int _ADC1);
	}

    /// <summary>
    /// Adds a SetSynthParams overload that takes a frequency number, and a low-frequency bit
    /// sequence with per-frequency period and coefficient arrays.
    /// </summary>
    public interface IFreqStateSetterHH_Ex : IFreqStateSetterH_Ex
    {
        void SetSynthParams(/*IN*/int fn, /*IN*/int _MS, /*IN*/int _MH, /*IN*/int _MR, /*IN*/int _MK);
        void SetLowFreqBitSeq(/*IN*/int LSeq, /*IN*/int NFreq, /*IN*/string GenType, /*IN*/int[] NPeriods, /*IN*/double[] Coeffs, /*IN*/string BitSeq);
    }


	/// <summary>
	/// Frequency-state setter with common data, per-ID conversion and heterodyne parameters, and
	/// bit-generator settings.
	/// </summary>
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
	/// Description of one bus station: identity, CBUS_ID type, CBUS_A address, version, firmware
	/// checksum and enabled flag. It also provides access to its function blocks, optional
	/// parameters, ADC10 parameters and temperature sensors.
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

        /// <summary>
        /// Returns the station's temperature sensors as TSensorDescr entries, each holding a role
        /// and an index.
        /// </summary>
        List<TSensorDescr> EnumerateTSensors();
	}

	/// <summary>
	/// OpModes returns an untyped Hashtable for the given parameter name, so callers must cast the
	/// entries.
	/// </summary>
	public interface IParamsDescription
	{
		Hashtable OpModes(string param_name);
	}

	/// <summary>
	/// StationsDescriptions exposes all stations as a Hashtable, and GetStation fetches one station
	/// by name.
	/// </summary>
	public interface IProcessorDescr
	{
		Hashtable StationsDescriptions { get; }
 
		IStationDescription GetStation(string name);
	}

	/// <summary>
	/// Base of the function-block descriptions: a role string and an enabled flag.
	/// </summary>
	public interface IFBDescription
	{
		#region <required attr.>
		/// <remarks/>
		string Role { get; }

		/// <remarks/>
		bool Enabled { get; }
		#endregion
	}

	/// <summary>
	/// Adds the packet id of a bus data stream.
	/// </summary>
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
	/// <summary>
	/// Both points are passed by ref, so callers must pass assignable variables, not properties or
	/// expression results.
	/// </summary>
	public interface IProjPoint
	{
		void ToProj(ref VD3/*IN*/ pt, /*OUT*/out VD3 res);
		void FromProj(ref VD3/*IN*/ prj, /*OUT*/out VD3 pt);
        bool GoodPoint(ref VD3 pt);
	}
}

namespace melvania.lib.Interfaces
{
	/// <summary>
	/// Adds an optional EEPROM string and an optional index string.
	/// </summary>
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
    /// <summary>
    /// Frame counter shared by the camera interfaces that extend it.
    /// </summary>
    public interface INFrame
    {
        int NFrame { get; set; }
    }

    /// <summary>
    /// Power switch for camera ports. SetPortState takes the on state as a byte, while
    /// SetPortStateOn and SetPortStateOff take only the port. It also exposes identity fields and
    /// readiness.
    /// </summary>
    public interface ICameraSwitch
    {
        bool Init();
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

    /// <summary>
    /// Camera coordination: shot settings, a callback hook taking an int message, series control
    /// with a stop request, and camera status.
    /// </summary>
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
        /// Returns one list and also fills the out list files, so callers receive two lists.
        /// </summary>
        List<string> MakeSeries(double pantarget, double[][] areas, out List<string> files);

        IHWCamera GetCamera();

        List<string> MakeSingleShot(out List<string> files); // при полном сканировании в конце делает один снимок

        void SetCameraScanParams(CameraParams _params);
    }

    /// <summary>
    /// The DataMember attributes mark each setting for data-contract serialization.
    /// </summary>
    public interface ICameraParams // ключи конфигурации
    {
        [DataMember]
        bool MakeSeriesBeforeScan { get; set; }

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

    /// <summary>
    /// Supported resolutions as a settable list of Size.
    /// </summary>
    public interface ICameraCapabilities
    {
        List<Size> Resolutions { get; set; }
    }

    /// <summary>
    /// Vid and Pid can be set, while VidPid is read-only.
    /// </summary>
    public interface ICameraVidPid  // ключи выбора
    {
        int Vid {get; set;}

        int Pid {get; set;}

        string VidPid { get; }
    }

    /// <summary>
    /// USB camera driver. Exposure and white balance are read as min, max and current value through
    /// out parameters, with the mode as the result, and set by value and mode with a bool result.
    /// </summary>
    public interface IDMMCamera : ICameraVidPid, INFrame // сами камеры
    {
        CameraMode GetExposure(out int _min, out int _max, out int _val);

        bool SetExposure(int _val, CameraMode _manual);

        List<System.Drawing.Size> GetResolutions();
         
        void SetResolution(System.Drawing.Size sz);

        /// <summary>
        /// _timeoutTime is a DateTime, so it is an absolute deadline rather than a duration. The
        /// default for _saveFrames applies only when the call is made through this interface type.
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

        bool GetFrame(string _fname, System.Drawing.Imaging.ImageFormat _fmt, DateTime _timeoutTime, bool _saveFrames = false);

        bool Initialize(string _path, int _num); // если возвращено false, значит пора закрывать сессию

        int CameraIndex { get; }

        CameraModeWhiteBalance GetWhiteBalance(out int _min, out int _max, out int _val);

        bool SetWhiteBalance(int _val, CameraModeWhiteBalance _manual);
    }

    /// <summary>
    /// Read-only camera entry: type, name, selection key and two angles. USBCameraData copies it.
    /// </summary>
    public interface IUSBCameraData
    {
        string Type { get; }

        string Name { get; }

        string SelectKey { get; }
        
        double HAngle { get; }

        double DirAngle { get; }
    }

    /// <summary>
    /// Camera wrapper: scan preparation, shots at a given angle, status, and finishing a series,
    /// which returns a list and an out list of files.
    /// </summary>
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

namespace melvania.lib.Interfaces
{
    /// <summary>
    /// Station type identifiers. Types up to 255 use plain values, including EXTID = 250 and CLDR =
    /// 255. Later types use 256 + n, which places them above every byte value, so they cannot be
    /// stored in a single byte.
    /// </summary>
    public enum CBUS_ID : int
    { // station id
        Unknown = 0,
        S3DBv20 = 1,
        S3DEv40 = 2,
        S3DEv41 = 3,
        S3DIv21 = 4,
        S3DLv54 = 5,
        S3DLv61 = 6,
        S3DNv30 = 7,
        S3DLv70 = 8,
        S3DOv20 = 9,
        S3DLv75 = 10,
        S3DQv61 = 13,
        S3DRv25 = 14,
        S3DWv20 = 21,
        S3DCv40 = 24,
        S3DOv30 = 29,
        S3DCv41 = 30,
        S3DCv42 = 31,
        S3DQv62 = 33,
        S3DCv43 = 34,
        S3DLv77 = 36,
        S3DLv80 = 37,
        S3DCv80 = 38,   // Enhanced Synth Control
        S3DHv41x12 = 39,
        
        // HV Pan board
        S3DEv50 = 40,   // modular version (HV at ext. board)

        S3DP_0 = 50,   // HV Pan
        S3DP_1 = 51,   

        //Laser
        S3DLv85_0 = 52,
        S3DLv85_1 = 53,
        S3DLv85_2 = 54,

        //Optical unit
        S3DQv70_0 = 55,
        S3DQv70_1 = 56,

        S3DPv48_0 = 57, // HV Mirr
        S3DPv48_1 = 58,

        S3DPv50_0 = 59, // HV Pan add RF input for spectrometer
        S3DPv50_1 = 60,

        //BP05 - HV Scanner, on-board HV generation
        BP05_1 = 61,
        BX05 = 62,

        MHZ210_0 = 63,
        MHZ210_1 = 64,

        // BW55 - BV05B (Board for Laser in Measurement box, single channel)
        BW55 = 65,
        LSFTY = 66,

        // BP05 HV - Mirror Scanner with HV generation instead of external HV supply
        BP05_HV = 67,

        // BW56 - BM03 (13-ch measuring box) Board
        BW56 = 68,

        // BL92 - BM03 Laser Board
        BL92_1 = 69,

        // BR16 - BM03 RF Board
        BR16_0 = 70,
        BR16_1 = 71,

        // BR15 - BM03 Spectroscope RF Board
        BR15_0 = 72,
        BR15_1 = 73,

        // BT36 - Temperature board (plugged to all BT36 supported boxes) 
        BT36 = 74,
        // BT38 - Temperature board v2 (DS2482 1-Wire, 4-ch)
        BT38 = 75,

        // BW57 - BM03 power module
        BW57 = 76,

        // BX62 for BX61C
        BX62 = 77,

        // BR17 BM03 HV RF Generator
        BR17_0 = 78,
        BR17_1 = 79,
        BR17_2 = 80,

        //BW58 - PBC MADC Generator for BX61
        BW58 = 81,

        // BV in Measurement Box
        BV30 = 82,

        // BP06 - AWG Multiscan Solid-state Laser driver board (B04-board)
        BP06_1 = 83,

        // BR18 - BM04 HV RF Generator board
        BR18_0 = 84,
        BR18_1 = 85,
        BR18_2 = 86,

        // BP06B - AWG Multiscan Solid-state Laser driver board (B05-board)
        BP06B_1 = 87,
        BP06B_0 = 88,

        // BL93 - Enhanced Laser board
        BL93_0 = 89,
        BL93_1 = 90,

        // BL92B - Modified Laser board, Pol3pPrism special
        BL92B_1 = 91,

        // BR17B - Extended RF generator, Pol3pPrism special
        BR17B_2 = 92,

        // BP05B - Extended V/O control, Pol3pPrism special
        BP05B_1 = 93,

        // BL93D - Mixed Laser board, Pol3pPrism special
        BL93D_1 = 94,

        // BX62B - measurement box demonstration model
        BX62B = 95,

        // BL93 - Enhanced Laser board
        BL93G_1 = 96,

        // BL93 - Enhanced Laser board
        BL93C_1 = 97,

        // BL93 - Enhanced Laser board
        BL93E_1 = 98,

        // BL93 - Enhanced Laser board
        BL93F_1 = 99,

        // BL93 - Enhanced Laser board
        BL93H_1 = 100,

        // BX62C - measurement box special
        BX62C = 101,

        // BW58B - MADC for BX61C_Z measurement box
        BW58B = 102,

        // BL95 - Extended Laser board
        BL95_0 = 103,

        // BL95G
        BL95G_1 = 104,

        // BL95H
        BL95H_1 = 105,

        // BL92H board
        BL92H_1 = 106,

        // BX61C_Z
        BX61C = 107,

        // BL94H board
        BL94H_1 = 108,

        // BT3804A
        BT3804 = 109,

        BM01 = 110,

        BK01 = 111,

        BM01T = 112,

        BW61 = 113,

        BX63C = 114,

        BK02 = 115,

        BX63B = 116,

        BX65C = 117,

        BX65B = 118,

        BX66C = 121,

        BX66B = 122,

        // BA87 - CBUS module
        BA87 = 126,

        // BR19 - BM05 HV RF Generator board
        BR19_0 = 127,
        BR19_1 = 128,
        BR19_2 = 129,

        // BP07 - BM05 enhanced V/O control
        BP07A = 130,
        BP07B = 131,

        // BT43E - BM05 temperature control port expander
        BT43E = 132,

        // BW62 - BX59C 12-ch Measuring Box board
        BW62 = 133,

        // BX59C - BX59C 12-ch Measuring Box
        BX59C = 134,
        BX59B = 135,

        // BM02 - control board for BX59C Measuring Box
        BM02 = 136,

        // BW63 - control BX58C Measuring Box
        BW63 = 137,

        // BL96 - BX58C 4-ch solid state Laser driver
        BL96 = 138,

        // BV03A - BX59C 3-ch laser V/O control
        BV03A = 139,

        // BL97 - BX58C 5-ch laser profile modulator
        BL97 = 140,

        //BL20 - BX58C RF Frequency generation card
        BL20 = 141,

        // BX58C - 6-ch Measuring Box
        BX58C = 142,
        BX58B = 143,

        // BW64 - BX58C measuring box board
        BW64 = 144,

        // BR20 - BM05 HV RF Generator board for 150-200 MHz
        BR20_0 = 145,
        BR20_1 = 146,
        BR20_2 = 147,

        // BL81 - BILDR_SubD9
        BL81 = 201,

        // Expansion box BX04K
        EXP = 202,

        BX57C = 203,
        BX57B = 204,

        BX58E = 205,
        BX58D = 206,

        BP11 = 207,

        BL80 = 208,
        
        BL40 = 209,
        BX40B = 210,
        BX40C = 211,

        BL82 = 212,

        BX57E = 213,
        BX57D = 214,
        BP11B = 215,
        BP11C = 216,
        BV06A = 217,
        BV07A = 218,

        BP12A = 219,
        BP12B = 220,
        BX41B = 221,
        BX41C = 222,
        BX41D = 223,
        BX41E = 224,
        BT48A = 225,
        BT49A = 226,

        BP14A = 227,
        BT43A = 228,

        // extended id
        EXTID = 250,
        CLDR = 255,

        /// <summary>
        /// 256 + 769 = 1025. The extended run continues one by one to 1040 (256 + 784), and a
        /// second run starts at 1056 (256 + 800).
        /// </summary>
        BX41T0 = 256 + 769,

        BT49T = 256 + 770,
        BP15A = 256 + 771,
        BP16A = 256 + 772,
        BP16B = 256 + 773,
        BI10A = 256 + 774,
        BT50A = 256 + 775,

        BT51A = 256 + 776,
        BL40B = 256 + 777,

        BP14B = 256 + 778,
        BP15B = 256 + 779,
        BL82B = 256 + 780,

        BP12C = 256 + 781,
        BP12D = 256 + 782,
        
        BL97B = 256 + 783,

        BP07C = 256 + 784,
        /// <summary>
        /// Boxes and stations the module builders check for (cross modules, photodiode and receiver
        /// boards, BX boxes); their numbers are not given in the sources, they follow the extended
        /// identifiers from 256 + 800.
        /// </summary>
        BX55A = 256 + 800,
        BX55B = 256 + 801,
        BX55C = 256 + 802,
        BX61 = 256 + 803,
        BX61B = 256 + 804,
        BX76 = 256 + 805,
        CC4X = 256 + 806,
        CC4X1 = 256 + 807,
        CC4X2 = 256 + 808,
        CC63 = 256 + 809,
        CC64 = 256 + 810,
        CC6X = 256 + 811,
        CC6Y = 256 + 812,
        CC8X = 256 + 813,
        CC90 = 256 + 814,
        CC95 = 256 + 815,
        CC9X = 256 + 816,
        CC9Y = 256 + 817,
        CY9G = 256 + 818,
        CY9R = 256 + 819,
        CrossModule2 = 256 + 820,
        MpsAPD24 = 256 + 821,
        MpsAPD24B = 256 + 822,
        MpsBPCx6_1 = 256 + 823,
        MpsBPSx6_1 = 256 + 824,
        MpsBiasBPCx6_1 = 256 + 825,
        PD14 = 256 + 826,
        PD14A = 256 + 827,
        PD14W = 256 + 828,
        PD14b = 256 + 829,
        PD15G = 256 + 830,
        PD15R = 256 + 831,
        PD18A = 256 + 832,
        PD1B = 256 + 833,
        PD1X = 256 + 834,
        PD1X8 = 256 + 835,
        PD1XX = 256 + 836,
        PD20X = 256 + 837,
        PD9X = 256 + 838,
        S1CG = 256 + 839,
        S1CR = 256 + 840,

        /// <summary>
        /// Int32.MaxValue, above every other member, so it never collides with a real id.
        /// </summary>
        Invalid = Int32.MaxValue

    }

    /// <summary>
    /// Exclusive is 0, so an unset Activity reads as Exclusive.
    /// </summary>
    public enum Activity : int
    {
        Exclusive = 0,
        Concurrent = 1
    }

    /// <summary>
    /// Values are implicit in declaration order, from E_V = 0 to Q_C = 27, then LaserPhotodiode_I =
    /// 28 up to prmLoopback3sh = 38. Inserting a member shifts every later number.
    /// </summary>
    public enum CBUSParams : int
    {
        E_V,
        E_C,
        L0_A,
        L0_P0,
        L0_P1,
        L1_A,
        L1_P0,
        L1_P1,
        Q_P,
        Q_K,
        P1_A,
        Generic,
        L2_A,
        L3_A,
        L0_B,
        L0_R,
        L1_B,
        A_0,
        C_A0,
        C_A1,
        C_A2,
        C_A3,
        Q_L,
        Q_M,
        Q_S,
        Q_D,
        Q_W,
        Q_C,
        /// <summary>
        /// Parameters the module builders register with no counterpart above (photodiode DAC,
        /// laser heads, modulation enables, IF amplifiers, loopback switches).
        /// </summary>
        LaserPhotodiode_I,
        QHat2_U,
        QHat3_U,
        prmEnMod0sh,
        prmEnMod1sh,
        prmAMP1LF,
        prmAMPLFsh,
        prmLoopback0sh,
        prmLoopback1sh,
        prmLoopback2sh,
        prmLoopback3sh
    }
}

namespace melvania.lib.Interfaces
{
    /// <summary>
    /// Only Close is shared; every setter variant above inherits it.
    /// </summary>
    public interface IFreqStateSetter
    {
        void Close();
    }
}

namespace melvania.lib.Interfaces
{
    // universal parameters for deflection unit
    // it used while tml_ctrl_driver loads Pan or Mirror settings
    public interface IDeflectionParameters : IEncoderParameters
    {
        // empty
    }

    /// <summary>
    /// Marks a station as a frequency synthesizer board (fsyH, fsyLL, fsyHH); its implementers
    /// (FSynthStationDescription) add no members of their own.
    /// </summary>
    public interface IFSynthStationDescription : IStationDescription
    {
        // empty
    }

    /// <summary>
    /// Has no members and only groups the deflector setters. IRayInfoExSetter returns its spherical
    /// and fixed subtypes.
    /// </summary>
    public interface IRayDeflectorSetter
    {
        // empty
    }
}

namespace melvania.lib.Interfaces
{
    /// <summary>
    /// One temperature sensor of a station, as returned by IStationDescription.EnumerateTSensors.
    /// </summary>
    public class TSensorDescr
    {
        /// <summary>
        /// Leaves Role and Index at their default values.
        /// </summary>
        public TSensorDescr()
        { ;}
        public melvania.sc.ScanLib.TSensor Role { get; set; }
        public Int32 Index { get; set; }
    };
}

namespace melvania.lib.Interfaces
{
    /// <summary>
    /// Settable copy of an IUSBCameraData whose values can be changed after construction.
    /// </summary>
    public class USBCameraData : IUSBCameraData
    {
        /// <summary>
        /// Copies all five values from _in. A null _in throws NullReferenceException on the first
        /// read. The strings are shared, while the doubles are copied.
        /// </summary>
        public USBCameraData(IUSBCameraData _in)
        {
            Type = _in.Type;
            Name = _in.Name;
            SelectKey = _in.SelectKey;
            HAngle = _in.HAngle;
            DirAngle = _in.DirAngle;
        }

        #region IUSBCameraData Members

        public String Type { get; set; }

        public String Name { get; set; }

        public String SelectKey { get; set; }

        public Double HAngle { get; set; }

        public Double DirAngle { get; set; }

        #endregion
    }
}

namespace melvania.lib.Interfaces
{
    /// <summary>
    /// One ADC10 entry: two double coefficients, a channel, a unit string and a description, all
    /// public mutable fields.
    /// </summary>
    public class ADC10_Parameter
    {

        /// <summary>
        /// Stores the five arguments unchanged, with no checks.
        /// </summary>
        public ADC10_Parameter(double _A, double _B, int _Channel, string _Units, string _Descr)
        {
            A = _A;
            B = _B;
            Channel = _Channel;
            Units = _Units;
            Descr = _Descr;
        }

        public double A;
        public double B;
        public int Channel;
        public string Units;
        public string Descr;
    }

    /// <summary>
    /// Converts between bus addresses and their names or integer values by searching All.
    /// </summary>
    public class CbusTranslation
    {
        /// <summary>
        /// Holds the 30 CBUS_A members other than UNKNOWN, in an order that differs from the
        /// declaration. Names and values are distinct, so the order does not change lookup results.
        /// It is a public mutable field, and both lookups read whatever it holds at the time of the
        /// call.
        /// </summary>
        public static CBUS_A[] All = new CBUS_A[] {
            CBUS_A.ADC,
            CBUS_A.S3DB0,
            CBUS_A.S3DB1,
            CBUS_A.S3DE,
            CBUS_A.S3DP,
            CBUS_A.S3DI,
            CBUS_A.S3DN,
            CBUS_A.S3DL0,
            CBUS_A.S3DL1,
            CBUS_A.TST0,
            CBUS_A.TST1,
            CBUS_A.BV0,
            CBUS_A.BV1,
            CBUS_A.BV2,
            CBUS_A.BT2,
            CBUS_A.S3DC,
            CBUS_A.S3DO0,
            CBUS_A.S3DO1,
            CBUS_A.S3DC1,
            CBUS_A.S3DQ0,
            CBUS_A.S3DQ,
            CBUS_A.PWR,
            CBUS_A.LSFTY,
            CBUS_A.S3DW,
            CBUS_A.S3DL2,
            CBUS_A.S3DL3,
            CBUS_A.S3DC2,
            CBUS_A.TILT,
            CBUS_A.FAN0,
            CBUS_A.FAN1
        };

        /// <summary>
        /// Returns the enum member name; for example, S3DE gives "S3DE". A value that matches no
        /// member gives its digits instead.
        /// </summary>
        public static String AdrToName(CBUS_A a)
        {
            return a.ToString();
        }
        
        /// <summary>
        /// Scans All linearly with case-sensitive ordinal comparison. "S3DE" returns 15, while
        /// "s3de", null and "UNKNOWN" all reach the throw.
        /// </summary>
        public static CBUS_A NameToAdr(String nm)
        {
            foreach (CBUS_A a in All)
                if (nm == AdrToName(a))
                    return a;
            throw new System.ApplicationException(String.Format("Unknown CBUS name: {0}", nm));
        }

        /// <summary>
        /// Same linear scan by numeric value: 15 returns S3DE, while 256 (UNKNOWN) or any unlisted
        /// number throws ApplicationException.
        /// </summary>
        public static CBUS_A IntToAdr(int nm)
        {
            foreach (CBUS_A a in All)
                if (nm == (int)a)
                    return a;
            throw new System.ApplicationException(String.Format("Unknown CBUS name: {0}", nm));
        }
    }
}

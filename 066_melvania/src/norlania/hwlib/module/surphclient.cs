namespace norlania.hwlib.module {
    public interface IStation {
        bool Open();
        bool Ping();
        bool RST();
        int FSID { get; }
        int FirmwareVersion { get; }
        int SN { get; }
        int CPU { get; }
    }

    public interface IStationMaint {
        bool WriteFirmware(byte[] f);
    }
}

namespace norlania.hwlib.modulebb {

    using norlania.hwlib.module;

    public interface IModuleBB22: norlania.hwlib.module.IModule {
        bool GetBtnState(ref bool B1, ref bool B2, ref bool B3);
        bool SetBtnState(bool B1, bool B2, bool B3);

        void ClearLedState(byte led);
        void LedSet(byte led, byte p1, byte p2);

        void LedSoftIsOn(bool on);
        void LedSoftOff();
        void LedConnectionOn(bool on);
        void LedScannerOn(bool on);
        void LedScanning(bool on);
        void LedScanningEnabled(bool on);
        void LedProcessing(bool on);
        void LedErrorEnabled(bool on);
        void LedBtnScanning(bool on);
        void LedBtnParking(bool on);

        void WiFiPowerUp();
        void WiFiPowerDown();

        void ScannerPowerUp();
        void ScannerPowerDown();

        void Reset();
    }

    /// <summary>
    /// The TestInvoke attribute marks the members that can be called from a test harness.
    /// ClearLedState and Ready do not carry it.
    /// </summary>
    public interface IModuleBBLedsButtons {

        [TestInvoke(Description="Get buttons states")]
        void GetButtonsState(out bool bpower, out bool bscan, out bool babort, out bool bpark);

        [TestInvoke(Description="Get power switch state")]
        bool GetPowerSwitchState();
    
        [TestInvoke(Description="Get scan switch state")]
        bool GetScanSwitchState();
        [TestInvoke(Description="Set scan switch state")]
        void SetScanSwitchState(bool state);
    
        [TestInvoke(Description="Get abort switch state")]
        bool GetAbortSwitchState();
        [TestInvoke(Description="Set abort switch state")]
        void SetAbortSwitchState(bool state);
    
        [TestInvoke(Description="Get park switch state")]
        bool GetParkSwitchState();
        [TestInvoke(Description="Set park switch state")]
        void SetParkSwitchState(bool state);

        void ClearLedState(byte led);

        [TestInvoke(Description="Set LED state")]
        void LedSet(byte led, byte p1, byte p2);

        [TestInvoke(Description="Beep")]
        void Beep();

        bool Ready { get; }
    }

    public interface IModuleBBPower {
        bool Ready { get; }

        void PowerUp();
        void PowerDown();
        void Reset();
        void SystemPowerDown();
    }

    /// <summary>
    /// The numbers here are shared with PNM_BG, PNM_BY and HID_SIGNALS; for example SYPWR and
    /// F_SYSPWR are both 17, and ESW1 is 27 everywhere. Changing a value in one enum and not the
    /// others breaks that correspondence.
    /// </summary>
    public enum PNM_BB {
	    EVTN  = 15,
	    WiFi  = 16,
	    SYPWR = 17,
	    SCPWR = 18,
	    USBM  = 19,
	    OVER  = 20,
	    CPUGO = 21,
	    BEEP  = 22,
	    SDCARD=23,
	    CPUON = 24,
	    CPUOK = 25,
    	ESW0 = 26,
    	ESW1 = 27,
    	ESW2 = 28,
    	ESW3 = 29,
        IGNORE = 30, 
	    LinkOK= 31,
	    SDINS = 32,
	    BT    = 33
    }

    /// <summary>
    /// These must keep the same numbers as the same-named members of PNM_BB and PNM_BY.
    /// </summary>
    public enum PNM_BG {
	    ESW1 = 27,
    	ESW2 = 28,
        BT1  = 37,
        BT2  = 38,
    }

    /// <summary>
    /// LinkBEOK uses 31, the same number as PNM_BB.LinkOK and HID_SIGNALS.F_LINKOK.
    /// </summary>
    public enum PNM_BY {
	    SYPWR = 17,
	    SCPWR = 18,
	    USBM  = 19,
	    OVER  = 20,
	    CPUGO = 21,
    	ESW0  = 26,
    	ESW1  = 27,
    	ESW2  = 28,
	    LinkBEOK = 31,
        BT0   = 36,
        BT1   = 37,
        BT2   = 38,
    }

    /// <summary>
    /// The values go up in steps of 2 within each run. PRM12 to PRM15 jump to 64 to 70, and PRM16
    /// to PRM31 start again at 0. Because the numbers are not in declaration order, casting between
    /// an index and a member needs a lookup, not arithmetic.
    /// </summary>
    public enum UBUSEE {
        PRM0  = 32,
        PRM1  = 34,
        PRM2  = 36,
        PRM3  = 38,
        PRM4  = 40,
        PRM5  = 42,
        PRM6  = 44,
        PRM7  = 46,
        PRM8  = 48,
        PRM9  = 50,
        PRM10 = 52,
        PRM11 = 54,
        PRM12 = 64,
        PRM13 = 66,
        PRM14 = 68,
        PRM15 = 70,
        PRM16 =  0,
        PRM17 =  2,	
        PRM18 =  4,
        PRM19 =  6,
        PRM20 =  8,
        PRM21 = 10,
        PRM22 = 12,
        PRM23 = 14,
        PRM24 = 16,
        PRM25 = 18,
        PRM26 = 20,
        PRM27 = 22,
        PRM28 = 24,
        PRM29 = 26,
        PRM30 = 28,
        PRM31 = 30,
        SN    = 56,
    }

}

namespace norlania.hwlib.modulebc {

    using norlania.hwlib.module;

    public interface IModuleBC10 {
        [TestInvoke(Description="Set USB port connection")]
        void SetScannerUSBPortConnection(bool connection);
    }
}


namespace norlania.hwlib.unit {

    public interface IUBeep {
        void Beep();
    }

    public interface IUButton {
        bool GetPressed();
        void SetPressed(bool state);
        bool Pressed { get; set; }
    }

    public interface IULedBlinking {
        void SetLedState(int on, int off);
    }

    public interface IUSwitch {
        void On();
        void Off();
    }
}

namespace norlania.lib.math.geom {

	public delegate VD3 FGetPoint(int aFast, int aSlow, double dist);

    public enum MarkerType {
        Nomarker = 0,
        Unknown = 1,
        Rectangular = 3,
        Circular = 4,
        Spherical = 5
    }

    /// <summary>
    /// The values are reused: HEAD and NOCOLOR are both 0. Enum.ToString and Enum.GetName on 0
    /// return only one of the two names, so compare these by number rather than by name.
    /// </summary>
    public enum MeshFileTags {
     HEAD         = 0,
     TRG_POINTS   = 1,
     TRG_FACES    = 2,
     NOCOLOR      = 0,
     COLOR4       = 4,
     COLOR8       = 5,
     COLOR12      = 6,
     COLOR24      = 7
    }
}

namespace norlania.lib.math.io {

	public interface IReadBTX {
		bool	 UseSections {set;}
		bool	 ApplyMatrix {set;}
		bool	 ApplyUnits {set;}
		int		 GapWidth{set;}
		int		 ReadMode{set;}

	
		bool	 HaveRGB{get;}
		int		 NColumns{get;}
		int		 MaxHSect{get;}
		int		 NSections{get;}

		int		 YMin{get;}
		int		 YMax{get;}
		double	 DX{get;}
		double	 DY{get;}
		long	 NPoints{get;}
		double[,] Matr{get;}
		int	 	 Units{get;}
		int	 NSegments{get;}
	
		bool StartNewSection(out int startcolumn, out int ystart, out int ncolumns, out int height);
		bool ReadNextSegment(out int[] buffer);
		bool ReadNextSegmentFloat(out BTXPoint[] buffer);
		bool ReadNextSegment(out int[] buffer, out int column, out int ystart, out int length);
		bool ReadNextSegmentFloat(out BTXPoint[] buffer, out int column, out int ystart, out int length);
		bool Seek(int column);
		void Reset();
		void Close();
	}

	/// <summary>
	/// These fields are internal, so this struct is only visible inside its own assembly.
	/// </summary>
	internal struct SectPtr {
		internal long Offset; 
		internal int StartCoil; 
		internal int NCoils; 
		internal int LCoil; 
		internal int DCoil; 
	}
}

namespace norlania.lib.wifi {

    /// <summary>
    /// No member is 0, so default(WIFI_STATE) matches no named state.
    /// </summary>
    public enum WIFI_STATE { 
        CONNECTED = 1, 
        VISIBLE = 2, 
        UNDEFINED = 3 };

    public delegate void LogWrite(string txt);
}

namespace norlania.valsato.gui {

    public delegate bool ValidateFun(System.Object sender);
}

namespace norlania.valsato.ispc {

    using System;
    using System.Collections.Generic;
    using melvania.lib.Interfaces;
    using norlania.lib.math.scan;
    using norlania.lib.system;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.IO;
    using JetBrains.Annotations;

    public enum DriveFormat {
        UNKNOWN = 0,
        FAT16 = 1,
        FAT32 = 2,
        NTFS = 3,
        EXT4 = 4,
        MSDOS = 5,
        FUSE = 6
    }

    public interface ICalculatorClientHelper {
        ICaldeLio.IScannerCalculator CreateCalculator();
    }

    public interface IGetLogData {
        string GetLogData(long pos, out long newPos);
        string GetLogName();
        void CloseLogFile();
        System.IO.FileStream GetLogReader();
        bool TimeToClose(int _time);
        bool IsLogOpen();
    }

    public interface IParamsModelBase {
        bool DetailedLog { get; set; }
        bool SoundOn { get; set; }
        bool MirrorDown { get; set; }
        bool IgnoreCameraError { get; set; }
    }

    public interface IParamsScan {
        ScanModeParams ScanParams { get; set; }
        ScanOptions SecondaryOptions { get; set; }
        CameraParams CameraOptions { get; set; }
        [DataMember]
        Double BatteryWarningTime { get; set; }
    }

    public interface IPreviewParameters {
        bool PreviewAutoExport { get; set; }
        bool DeletePreview { get; set; }
    }

    #region SPCEngineer 
#pragma warning disable 1591
    /// <summary>
    /// This contract shares TryToConnectScanner and GetState with ITorsaraModel, so an
    /// implementation of both must give the two the same behaviour.
    /// </summary>
    [ServiceContract]
    public interface ISPCEngineer {
        [OperationContract]
        bool TryToConnectScanner(int id);
        [OperationContract]
        SPCState GetState();
        [OperationContract]
        void IgnoreDspMotorInitError(bool f);
        [OperationContract]
        void DspMirrorFindIndexOnInit(bool f);
        [OperationContract]
        void DspAzimuthFindIndexOnInit(bool f);
        [OperationContract]
        Double GetDspControllerPower12V();
        [OperationContract]
        Double GetDspControllerPower20V();
        [OperationContract]
        Double GetDspControllerCurrent();
    }
#pragma warning restore 1591
    #endregion SPCEngineer

    #region SPCMaint 
    public interface ISPCMaint {
        void SetAutoStart(bool autoStart);
        bool GetAutoStart();
    }
    #endregion SPCMaint

    #region SPCMedia
    /// <summary>
    /// Members without OperationContract, such as GetLogFolder, CheckDisk, the TextWriter
    /// properties and Environment, are not part of the remote contract.
    /// </summary>
    [ServiceContract]
    public interface ISPCMedia {
        [OperationContract]
        bool IsMediaReady();
        [OperationContract]
        void CheckMediaState();
        [OperationContract]
        bool IsMediaRemovable();
        [OperationContract]
        bool IsMediaPresent();
        [OperationContract]
        long GetFreeSpace();
        [OperationContract]
        byte[] GetContentBytes(string path);
        [OperationContract]
        string GetContentString(string path);
        [OperationContract]
        bool DeleteFile(string path);
        [OperationContract]
        string[] GetFilesList(string path, string mask);
        [OperationContract]
        string GetScanDrive(string path);
        [OperationContract]
        string GetRemovableDrive();
        [OperationContract]
        long GetTotalSize();
        [OperationContract]
        string GetWorkFolder();
        string GetLogFolder();
        string GetLogFolderX(string _drive);
        string GetConnectionInfoString();
        [OperationContract]
        void SetApplicationFolder(string _path);
        void CheckDisk();
        bool ForceCheckDisk { get; set; }
        /// <summary>
        /// The NotNull annotation tells callers and analyzers that the returned path is never null.
        /// </summary>
        [NotNull]
        string SetC3DPath(string _path);
        string GetC3DPath();
        bool IsMediaWriteProtected();
        void SetMediaConnectionState(bool _connected);
        IEnvironmentDescription Environment { get; }
        TextWriter LogInf { get; set; }
        TextWriter LogX { get; set; }
        void FlushVolume();
        void DismountAll();
        [OperationContract]
        DriveFormat GetDriveFormat();
    }
    #endregion SPCMedia

    #region SPCModelInterface
    /// <summary>
    /// Only the members marked OperationContract are exposed by the service. The others, such as
    /// GetCalculator, ConvertPixelsToAngles and GeneratePreviewPixtureContext, can only be called
    /// in-process.
    /// </summary>
    [ServiceContract]
    public interface ISPCModel : ITorsaraModel {
        ITorsaraVersionReporter VersionReporter { get; }
        [OperationContract]
        void CreateCalculator();
        ICaldeLio.IScannerCalculator GetCalculator();
        [OperationContract]
        bool SavePreferences(byte[] _prefs, string fn);
        [OperationContract]
        bool SaveCurrentPreferences();
        [OperationContract]
        void PowerDown();
        [OperationContract]
        void ShutDown();
        [OperationContract]
        string GetScanFileName();
        [OperationContract]
        void SetScanFileName(string fileName);
        [OperationContract]
        double[] ConvertPixelsToRegions(SPCRectangle[] inr, string pixConverter);
        double[] ConvertPixelsToAngles(int[] points, string pixConverter);
        int[] ConvertAnglesToPixels(double[] points, string pixConverter);
        /// <summary>
        /// The optional width of 185.0 applies only to callers compiled against this signature.
        /// Like any C# default argument, it is baked into the call site.
        /// </summary>
        string GeneratePreviewPixtureContext(int NX, int NY, double width = 185.0);
        [OperationContract]
        void NewScan();
        [OperationContract]
        bool Scan(ScanModeParams _scanPars);
        [OperationContract]
        byte[] GetPreview(out string converterString);
        [OperationContract]
        string GetPreviewContext();
        [OperationContract]
        string GetPreviewAsString();
        [OperationContract]
        string GetScanDirectory();
        [OperationContract]
        bool SetScanDirectory(string _dir);
        /// <summary>
        /// The outcome of one call comes back through ten out parameters plus the return value, so
        /// adding or reordering parameters changes the operation's message shape for every client.
        /// </summary>
        [OperationContract]
        SPCState GetStateDetails(long pos, out long newPos, out string logData, out int progress,
            out long paramsTicks,
            out long imageTicks,
            out long imageStartedTicks,
            out long imageUpdateTicks,
            out string _id,
            string oldSessionID,
            out string _sessionID,
            out BatteryInfo _bi,
            out int _scanDelay,
            out bool _umount
        );
        [OperationContract]
        bool Unmount();
        [OperationContract]
        string GetScannerDefaultConfig();
        [OperationContract]
        byte[] GetPreferences();
        [OperationContract]
        void SetPreferences(byte[] _pref);
        [OperationContract]
        int GetProgress();
        [OperationContract]
        bool Transfer(byte[] data, int len, int status);
        [OperationContract]
        string TransferedFileName();
        [OperationContract]
        bool RegisterZendenixFile(string path);
        [OperationContract]
        void SetParams(TorsaraParams torsaraParams, string _id, out long savedTimeStamp);
        [OperationContract]
        TorsaraParams GetParams();
        [OperationContract]
        void SetPanPosition(double ang);
        [OperationContract]
        void Park();
        [OperationContract]
        bool ParkingPositionSpecified();
        [OperationContract]
        void FindZero();
        [OperationContract]
        bool IsEmbedded();
        [OperationContract]
        bool GetImageSize(out int NX, out int NY, out int idxF, out int idxB);
        [OperationContract]
        string GetImageScanRect();
        [OperationContract]
        bool GetImageCurrentIdx(out int ptrF, out int ptrB);
        [OperationContract]
        short[] GetScanLine(int ptr);
        [OperationContract]
        void GetImageCurrentNLines(out int nlines, out bool closed);
        [OperationContract]
        void GetRawScanLine(int idx, out double xpix, out short[] buf);
        [OperationContract]
        void GetCompressedRawScanLine(int idx, out double xpix, out byte[] buf);
        [OperationContract]
        void GetNCompressedRawScanLines(int idx1, int idx2, out double[] xpix, out byte[][] buf);
        [OperationContract]
        void ManualShot();
        [OperationContract]
        void MakeSeriesOfShots();
        [OperationContract]
        int GetPhotosNumber();
        [OperationContract]
        byte[] GetPhoto(int idx);
        [OperationContract]
        void EraseTiltData();
        [OperationContract]
        Double GetTiltValue();
        [OperationContract]
        void SetTiltMode(int val);
        [OperationContract]
        int GetTiltMode();
        [OperationContract]
        CameraStatus UpdateCamera();
        [OperationContract]
        CameraStatus GetCameraStatus();
        [OperationContract]
        bool CameraAvailable();
        [OperationContract]
        void WriteToLog(string clientID, string _msg, LogType _log);
        [OperationContract]
        void BeepOnce(int ms);
        [OperationContract]
        void BeepStart(int mson, int msoff);
        [OperationContract]
        void BeepStop();
    }
    #endregion SPCModelInterface

    #region ParamsProvider
    public interface ISPCParamsProvider {
        bool Load(out byte[] _spref);
        bool Save();
    }
    #endregion ParamsProvider

    #region ProcessZendenix
    public interface ISPCZendenixProvider {
        bool SetZENDENIX(string strScannerId, string strZendenixPath);
        string GetZENDENIX(string strScannerId, out string _short);
    }
    #endregion ProcessZendenix

    #region ScanOptions
    public interface IScanOptions : IParamsModelBase {
        bool PanRet { get; set; }
        bool ForceFindZero { get; set; }
        string CalibrationType { get; set; }
        string PreviewCalibrationType { get; set;}
    }
    #endregion ScanOptions

    #region Service Contract
    [ServiceContract]
    public interface ITorsaraCommandService {
        [OperationContract]
        bool ProcessCommandString(string _strCmd, out string _msg);
    }
    #endregion Service Contract

    #region TorsaraModelInterface
    [ServiceContract]
    public interface ITorsaraModel {
        [OperationContract]
        bool TryToConnectScanner(int _id);
        [OperationContract]
        SPCState GetState();
        [OperationContract]
        string GetWorkFolder();
        [OperationContract]
        void SetWorkFolder(string _path);
        [OperationContract]
        int GetScannerID();
        [OperationContract]
        string[] GetScannerConfigs();
        [OperationContract]
        bool SetZendenix(byte[] _bxml);
        [OperationContract]
        double GetPanPosition();
        [OperationContract]
        void SetZero();
        [OperationContract]
        bool ScanFromPreset();
        [OperationContract]
        void Stop();
        [OperationContract]
        bool GetFanStatus();
        [OperationContract]
        void SetFanStatus(bool val);
    }
    #endregion TorsaraModelInterface

    #region TorsaraParams
    public interface ITorsaraParams : IParamsScan {
        long TimeStampLastModified { get; set; }
        string ScanFileName { get; set; }
        string ConverterString { get; set; }
    }
    #endregion TorsaraParams

    #region VersionReporter 
    [ServiceContract]
    public interface ITorsaraVersionReporter {
        [OperationContract]
        int InterfaceVersion();
    }

    #endregion VersionReporter

    #region Definitions
    public enum LogType {
        UserLog = 1,
        XLog = 2,
        ELog = 3
    }

    /// <summary>
    /// Bits 0 to 14 and 16 to 29 are in use. NoScannerConnected is zero, so test it with equality:
    /// HasFlag(NoScannerConnected) and "state &amp; NoScannerConnected" hold for every value. A
    /// state can carry several flags at once, for example Connected | HardwareInitialized |
    /// Scanning is 0x19.
    /// </summary>
    [Flags]
    public enum SPCState {
        /// <summary>
        /// Zero is also default(SPCState), so a state that was never assigned reads as
        /// NoScannerConnected.
        /// </summary>
        NoScannerConnected = 0,
        Connected = (0x1 << 0),
        HardwareError = (0x1 << 1),
        HardwareFatal = (0x1 << 2),
        HardwareInitialized = (0x1 << 3),
        Scanning = (0x1 << 4),
        Scanned = (0x1 << 5),
        Processing = (0x1 << 6),
        Processed = (0x1 << 7),
        Previewing = (0x1 << 8),
        Previewed = (0x1 << 9),
        Parking = (0x1 << 10),
        ThreadActive = (0x1 << 11),
        NoMediaError = (0x1 << 12),
        Aborting = (0x1 << 13),
        Selected = (0x1 << 14),
        NoZENDENIXFileError = (0x1 << 16),
        PowerDownInProgress = (0x1 << 17),
        HardwareInitInProgress = (0x1 << 18),
        NoConnection = (0x1 << 19),
        CameraActive = (0x1 << 20),
        CameraOn = (0x1 << 21),
        TakingImage = (0x1 << 22),
        NotSufficientSpace = (0x1 << 23),
        MediaIsWriteProtected = (0x1 << 24),
        CameraOff = (0x1 << 25),
        ConnectionDelay = (0x1 << 26),
        CameraFailed = (0x1 << 27),
        CameraBlank = (0x1 << 28),
        BatteryLow = (0x1 << 29)
    }

    public struct ScannerConstants {
        public int scannerID;
        public string[] ScannerConfigs;
        public string DefaultScannerConfig;
        public bool ParkingPositionSpecified;
        public bool CameraSupported;
    }

    public enum ShowResolutionMode {
        PPI = 0,
        PointPerDegree = 1,
        PointSep_mm = 2
    }

    /// <summary>
    /// This is a const, so its value is copied into every assembly that reads it at compile time.
    /// Changing it has no effect on those assemblies until they are rebuilt. The reporter's
    /// InterfaceVersion operation gives the value at run time.
    /// </summary>
    public static class TorsaraInterfaceVersionStatic {
        public const int InterfaceVersion = 17;
    }

    /// <summary>
    /// Off is -1, so default(TiltSearchMode) is NeverSearch (0), not Off.
    /// </summary>
    public enum TiltSearchMode {
        Off = -1,
        NeverSearch = 0,
        SearchOnce = 1,
        SearchEveryScan = 2,
    }
    #endregion Defintions
}

namespace norlania.valsato.registry {
    public interface IScannerConfigName {
        int ScannerID { get; }
        string Configuration { get; set; }
    }
    
}


namespace zendenix.verify {

#pragma warning disable 1591
	/// <summary>
	/// The values run from 0 to 3 in declaration order.
	/// </summary>
	public enum ZENDENIXClassTypes {
		CommunicationOnly  = 0,
		RangeUnit          = 1,
		DeflectionOnly     = 2,
		CompleteScanner    = 3
	}

	public enum numtype {
		ANY = 0,
		NONZERO    = 1, 
		NEGATIVE   = 2, 
		NONPOSIIVE = 3, 
		NONNEGATIVE= 4, 
		POSITIVE   = 5
	}

	// Reporting codes
	public enum eventcode {
		INFO,
		WARNING,
		MINOR_ERROR,
		ERROR,
		SEVERE,
		FATAL
	}
#pragma warning restore 1591
}

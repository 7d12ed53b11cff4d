/*
 * Exposes typed scanner, preview, camera and display settings over one hierarchical parameter
 * store, and converts between that store and the option objects the scan code uses. Each property
 * reads or writes a slash-separated key in m_ivpar on every access, with no cached copy, so a
 * setter's change is what SavePreferencesToBytes serialises next. Per-mode values live under
 * ScanParameters/Mode/<modeKey>, and the selected mode's name sits in the UserMode entry of that
 * same section. ParamsFromPreferences gathers the current mode, scan regions, secondary options
 * and camera options into one TorsaraParams, and the Set and Save methods push such objects back
 * field by field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using melvania.lib.Interfaces;
using melvania.lib.RSParm;
using norlania.lib.math.scan;
using norlania.valsato.ispc;
using JetBrains.Annotations;

namespace norlania.valsato.registry
{
	public class PreferencesWrapper
	{
		/// <summary>
		/// Backing store for every setting. All reads and writes go through it, so wrappers built
		/// over the same IVParams instance see each other's changes.
		/// </summary>
		[NotNull]
		private readonly IVParams m_ivpar;

		/// <summary>
		/// Receives the messages written by the catch blocks of the option load and save methods.
		/// </summary>
		private TextWriter LogErr;

		/// <summary>
		/// Values stored under Camera/CameraSDType; CameraType passes SDTYPE_NONE as its default.
		/// </summary>
		public const int SDTYPE_NONE = 0, SDTYPE_EYEFI = 1;

		public PreferencesWrapper([NotNull] IVParams mIvpar, TextWriter _logErr)
		{
			LogErr = _logErr;
			m_ivpar = mIvpar;
		}

		/// <summary>
		/// Loads the store through ParamsHelper.LoadPrefs and returns the raw bytes it read through
		/// _body, so a caller can keep them alongside the wrapper.
		/// </summary>
		public static PreferencesWrapper CreatePreferenceWrapper(TextWriter _logErr, out byte[] _body)
		{
			var iv_params = ParamsHelper.LoadPrefs(_logErr, out _body);
			return new PreferencesWrapper(iv_params, _logErr);
		}

		public byte[] SavePreferencesToBytes()
		{
			return ParamsHelper.SavePreferencesToBytes(m_ivpar);
		}

		public bool UseMetrics
		{
			// True only when the stored text is exactly "mm"; "inches" or any other string reads
			// as false. The setter only ever writes one of those two words.
			get { return m_ivpar.GetString("ScanParameters/DistanceUnits", "mm") == "mm"; }
			set { m_ivpar["ScanParameters/DistanceUnits"] = value ? "mm" : "inches"; }	
		}
		public int HDensityShowStyle
		{
			get {return m_ivpar.GetInt("ScanParameters/HDensityShowStyle", 1); }
			set {m_ivpar["ScanParameters/HDensityShowStyle"] = value ; }
		}
		public int VDensityShowStyle
		{
			get { return m_ivpar.GetInt("ScanParameters/VDensityShowStyle", 1); }
			set { m_ivpar["ScanParameters/VDensityShowStyle"] = value; }
		}
		public double CentralDistance
		{
			// Used as the divisor in GetDensCoeff, so a stored zero makes that coefficient an
			// infinite double.
			get {return m_ivpar.GetDouble("ScanParameters/CentralDistance", 1E7); }
			set {m_ivpar["ScanParameters/CentralDistance"] = value; }
		}

		/// <summary>
		/// Copies the four display values into a new object. Later edits to that object reach the
		/// store only through SetClientDisplaySettings.
		/// </summary>
		public ClientDisplaySettings GetClientDisplaySettings()
		{
			return new ClientDisplaySettings
			{
				CentralDistance = CentralDistance,
				UseMetrics = UseMetrics,
				HDensityShowStyle = HDensityShowStyle,
				VDensityShowStyle = VDensityShowStyle
			};
		}

		public void SetClientDisplaySettings(ClientDisplaySettings _settings)
		{
			CentralDistance = _settings.CentralDistance;
			UseMetrics = _settings.UseMetrics;
			HDensityShowStyle = _settings.HDensityShowStyle;
			VDensityShowStyle = _settings.VDensityShowStyle;
		}

		public string UserMode
		{
			// Name of the selected mode, kept as the UserMode entry inside the ScanParameters/Mode
			// section next to the per-mode subsections. "Normal" is the default passed to the
			// store.
			get { return m_ivpar.GetSection("ScanParameters/Mode").GetString("UserMode", "Normal"); }
			set { m_ivpar.GetSection("ScanParameters/Mode")["UserMode"] = value; }
		}
		public bool FullVolume
		{
			// When true, GetRegionFromPreference ignores the six sector settings below.
			get {return m_ivpar.GetBool("ScanParameters/FullVolume"); }
			set {m_ivpar["ScanParameters/FullVolume"] = value; }
		}
		public double PanLeftAngle
		{
			get { return m_ivpar.GetDouble("ScanParameters/Left", 0.0); }
			set { m_ivpar["ScanParameters/Left"] = value; }
		}
		public double PanRightAngle
		{
			get { return m_ivpar.GetDouble("ScanParameters/Right", 185.0); }
			set { m_ivpar["ScanParameters/Right"] = value; }
		}
		public double MirrorBottomAngle
		{
			get { return m_ivpar.GetDouble("ScanParameters/Bottom", 45); }
			set { m_ivpar["ScanParameters/Bottom"] = value; }
		}
		public double MirrorTopAngle
		{
			get { return m_ivpar.GetDouble("ScanParameters/Top", 180); }
			set { m_ivpar["ScanParameters/Top"] = value; }
		}
		public bool ScanFrontSector
		{
			get { return m_ivpar.GetBool("ScanParameters/Front", true); }
			set { m_ivpar["ScanParameters/Front"] = value; }
		}
		public bool ScanBackSector
		{
			get { return m_ivpar.GetBool("ScanParameters/Back", true); }
			set { m_ivpar["ScanParameters/Back"] = value; }
		}

		/// <summary>
		/// Preview counterparts of the scan region keys, kept under PreviewParameters.
		/// GetRegionFromPreference reads only the ScanParameters ones.
		/// </summary>
		public bool PreviewFullVolume
		{
			get { return m_ivpar.GetBool("PreviewParameters/FullVolume", true); }
			set { m_ivpar["PreviewParameters/FullVolume"] = value; }
		}

		public double PreviewPanLeftAngle
		{
			get { return m_ivpar.GetDouble("PreviewParameters/Left", 0.0); }
			set { m_ivpar["PreviewParameters/Left"] = value; }
		}
		public double PreviewPanRightAngle
		{
			get { return m_ivpar.GetDouble("PreviewParameters/Right", 185.0); }
			set { m_ivpar["PreviewParameters/Right"] = value; }
		}
		public double PreviewMirrorBottomAngle
		{
			get { return m_ivpar.GetDouble("PreviewParameters/Bottom", 45); }
			set { m_ivpar["PreviewParameters/Bottom"] = value; }
		}
		public double PreviewMirrorTopAngle
		{
			get { return m_ivpar.GetDouble("PreviewParameters/Top", 180); }
			set { m_ivpar["PreviewParameters/Top"] = value; }
		}
		public bool PreviewFrontSector
		{
			get { return m_ivpar.GetBool("PreviewParameters/Front", true); }
			set { m_ivpar["PreviewParameters/Front"] = value; }
		}
		public bool PreviewBackSector
		{
			get { return m_ivpar.GetBool("PreviewParameters/Back", true); }
			set { m_ivpar["PreviewParameters/Back"] = value; }
		}

		public bool ForceFindZero
		{
			get { return m_ivpar.GetBool("ScanParameters/ForceFindZero", true); }
			set { m_ivpar["ScanParameters/ForceFindZero"] = value; }
		}
		public bool PanCur
		{
			get { return m_ivpar.GetBool("ScanParameters/PanCur", false); }
			set { m_ivpar["ScanParameters/PanCur"] = value; }
		}
		public bool MirrorDown
		{
			get { return m_ivpar.GetBool("ScanParameters/MirrorDown", true); }
			set { m_ivpar["ScanParameters/MirrorDown"] = value; }
		}
		public bool InsertDate
		{
			get { return m_ivpar.GetBool("ScanParameters/InsertDate", true); }
			set { m_ivpar["ScanParameters/InsertDate"] = value; }
		}
		public bool IgnoreCameraError
		{
			get { return m_ivpar.GetBool("ScanParameters/IgnoreCameraError", true); }
			set { m_ivpar["ScanParameters/IgnoreCameraError"] = value; }
		}
		public bool SoundOn
		{
			get { return m_ivpar.GetBool("ScanParameters/SoundOn", false); }
			set { m_ivpar["ScanParameters/SoundOn"] = value; }
		}
		public int ScanDelay
		{
			get { return m_ivpar.GetInt("ScanParameters/ScanDelay", 0); }
			set { m_ivpar["ScanParameters/ScanDelay"] = value; ; }
		}
		public bool ScanDelayOn
		{
			get { return m_ivpar.GetBool("ScanParameters/ScanDelayOn", false); }
			set { m_ivpar["ScanParameters/ScanDelayOn"] = value; }
		}
		public bool PanRet
		{
			get { return m_ivpar.GetBool("ScanParameters/PanRet", true); }
			set { m_ivpar["ScanParameters/PanRet"] = value; }
		}
		public bool DetailedLog
		{
			get { return m_ivpar.GetBool("ScanParameters/DetailedLog", false); }
			set { m_ivpar["ScanParameters/DetailedLog"] = value; }
		}
		/// <summary>
		/// Unlike the surrounding flags, these two live under the Preview section rather than
		/// ScanParameters.
		/// </summary>
		public bool DeletePreview
		{
			get { return m_ivpar.GetBool("Preview/DeletePreview", true); }
			set { m_ivpar["Preview/DeletePreview"] = value; }
		}
		public bool PreviewAutoExport
		{
			get { return m_ivpar.GetBool("Preview/AutoExport", false); }
			set { m_ivpar["Preview/AutoExport"] = value; }
		}
	
		public bool CameraMakeShotsBeforeScan
		{
			get { return m_ivpar.GetBool("Camera/MakeShots", false); }
			set { m_ivpar["Camera/MakeShots"] = value; }
		}
		public int CameraAngularStep
		{
			get { return m_ivpar.GetInt("Camera/CameraAngularStep", 40); }
			set { m_ivpar["Camera/CameraAngularStep"] = value; }
		}
		public int CameraWaitTime
		{
			get { return m_ivpar.GetInt("Camera/CameraPause", 3); }
			set { m_ivpar["Camera/CameraPause"] = value; }
		}
		public double BatteryWarningTime
		{
			get { return m_ivpar.GetDouble("Battery/WarningTime", 2); }
			set { m_ivpar["Battery/WarningTime"] = value; }
		}
		public int CameraOptimalBrightness
		{
			get { return m_ivpar.GetInt("Camera/OptimalBrightness", 90); }
			set { m_ivpar["Camera/OptimalBrightness"] = value; }
		}
		public int CameraNFrame
		{
			get { return m_ivpar.GetInt("Camera/NFrame", 8); }
			set { m_ivpar["Camera/NFrame"] = value; }
		}
		public bool CameraAdjustEveryShot
		{
			get { return m_ivpar.GetBool("Camera/AdjustEveryShot", true); }
			set { m_ivpar["Camera/AdjustEveryShot"] = value; }
		}
		public bool CameraConnectEveryShot
		{
			get { return m_ivpar.GetBool("Camera/ConnectEveryShot", true); }
			set { m_ivpar["Camera/ConnectEveryShot"] = value; }
		}
		public bool CameraForceHAngle
		{
			get { return m_ivpar.GetBool("Camera/ForceHAngle", false); }
			set { m_ivpar["Camera/ForceHAngle"] = value; }
		}
		public int CameraType
		{
			get { return m_ivpar.GetInt("Camera/CameraSDType", SDTYPE_NONE); }
			set { m_ivpar["Camera/CameraSDType"] = value; }
		}
		public string CameraPhotoFolder
		{
			get { return m_ivpar.GetString("Camera/CameraFolder", ""); }
			set { m_ivpar["Camera/CameraFolder"] = value; }
		}
		public string ScanFileName
		{
			get { return m_ivpar.GetString("Scan/FileName", "scan.c3d"); }
			set { m_ivpar["Scan/FileName"] = value; }
		}
		public string Units
		{
			// Derived from UseMetrics rather than stored, so it is always either "mm" or "inches".
			get { return UseMetrics ? "mm" : "inches"; }
		}

		/// <summary>
		/// Reads ScanParameters/Mode/&lt;modeKey&gt;/VDens through two nested GetSection calls with
		/// no null check between them.
		/// </summary>
		public double GetVerticalDensity(string _modeKey)
		{
			return m_ivpar.GetSection("ScanParameters/Mode").GetSection(_modeKey).GetDouble("VDens");
		}

		public void SetVerticalDensity(string _modeKey, double _val)
		{
			m_ivpar.GetSection("ScanParameters/Mode").GetSection(_modeKey)["VDens"] = _val;
		}

		public double GetHorizontalDensity(string _modeKey)
		{
			var p = m_ivpar.GetSection("ScanParameters/Mode");
			if(p != null)
				p = p.GetSection(_modeKey);
			return p.GetDouble("HDens");
		}

		public void SetHorizontalDensity(string _modeKey, double _val)
		{
			m_ivpar.GetSection("ScanParameters/Mode").GetSection(_modeKey)["HDens"] = _val;
		}

		public string GetUserModeName(string _modeKey)
		{
			return m_ivpar.GetSection("ScanParameters/Mode").GetSection(_modeKey).GetString("UserModeName");
		}

		public bool GetPrecomputedMode(string _modeKey)
		{
			return m_ivpar.GetSection("ScanParameters/Mode").GetSection(_modeKey).GetBool("SavePrecomputedStream", false);
		}

		public void SetUserModeName(string _modeKey, string _val)
		{
			m_ivpar.GetSection("ScanParameters/Mode").GetSection(_modeKey)["UserModeName"] = _val;
		}

		/// <summary>
		/// Decided from the key text alone: an ordinal, case-sensitive comparison with "Preview",
		/// so "preview" yields false.
		/// </summary>
		public bool GetIsPreview(string _modeKey)
		{
			var ret = string.Equals( _modeKey , "Preview");
			if(ret)
				return ret;
			return false;
		}

		/// <summary>
		/// Returns _default as given; ParamsFromPreferences uses the result as the configuration
		/// name.
		/// </summary>
		[CanBeNull]
		public string GetConfigurationName([NotNull] string _modeKey, [NotNull]string _default)
		{
			var d = _default;
			return d;
		}

		public void SetIsPreview(string _modeKey, bool _val)
		{
			m_ivpar.GetSection("ScanParameters/Mode").GetSection(_modeKey)["IsPreview"] = _val;
		}

		public void SetConfigurationName(string _modeKey, string _val)
		{
		}

		/// <summary>
		/// Applies a coefficient only to the two point-spacing display modes and returns 1.0 for
		/// all others. The coefficient shrinks as CentralDistance grows: with the default of 1E7,
		/// 9.144e6 / (2 * PI * 1E7) is about 0.1455.
		/// </summary>
		public double GetDensCoeff(ShowResolutionMode _mode)
		{
			if(_mode == ShowResolutionMode.PointDist_deg || _mode == ShowResolutionMode.PointSep_mm)
				return 9.144e6 / (2 * Math.PI * CentralDistance);
			return 1.0;
		}

		[NotNull]
		public TorsaraParams ParamsFromPreferences(ScannerConstants _const)
		{
			var umk = UserMode;
			var ret = new TorsaraParams();
			// GetPrefConfigByScannerID can add a Scanners/<id> section with a CurCfg entry to the
			// store, so calling this method may change what a later SavePreferencesToBytes writes.
			var defCfg = GetPrefConfigByScannerID(_const);
			var scm = FillUserModeFromPreference(umk);
			scm.ConfigurationName = GetConfigurationName(umk, defCfg);
			ret.ScanParams = scm;
			// Regions are not stored per mode. They come from the shared ScanParameters angles and
			// sector flags.
			ret.ScanParams.ScanRegions = GetRegionFromPreference();
			ret.SecondaryOptions = LoadScanOptionsPreferences();
			ret.CameraOptions = LoadCameraParamsPreferences();
			ret.BatteryWarningTime = BatteryWarningTime;
			return ret;
		}

		/// <summary>
		/// Keys whose section is missing are skipped. A key listed twice makes Dictionary.Add throw
		/// ArgumentException after the first copy has been added.
		/// </summary>
		public Dictionary<string, ScanModeParams> InitUserModesFromPreferences(string[] UserModeKeys)
		{
			var ret = new Dictionary<string, ScanModeParams>();
			for(var i = 0; i < UserModeKeys.Length; i++)
			{
				var mode = FillUserModeFromPreference(UserModeKeys[i]);
				if(mode != null)
				ret.Add(UserModeKeys[i], mode);
			}
			return ret;
		}

		/// <summary>
		/// Returns null when the store has no ScanParameters/Mode/Preview section.
		/// </summary>
		public ScanModeParams InitPreviewModeFromPreferences()
		{
			var mode = FillUserModeFromPreference("Preview");
			return mode;
		}

		public void SaveUserModesToPreferences(Dictionary<string, ScanModeParams> _userModes)
		{
			foreach(var umk in _userModes.Keys)
				SaveUserModeToPreference(umk, _userModes[umk]);
		}

		public void SavePreviewModeToPreferences(ScanModeParams _prev)
		{
			SaveUserModeToPreference("Preview", _prev);
		}

		/// <summary>
		/// Returns null when either the Mode section or the key's subsection is null; the getters
		/// called afterwards repeat that lookup themselves. IsPreview is derived from the key name
		/// through GetIsPreview.
		/// </summary>
		public ScanModeParams FillUserModeFromPreference([NotNull] string _modeKey)
		{
			var cont = new ScanModeParams();
			cont.UserModeKey = _modeKey;
			var p = m_ivpar.GetSection("ScanParameters/Mode");
			if(p!=null)
				p = p.GetSection(_modeKey);
			if(p == null)
				return null;
			cont.HDens = GetHorizontalDensity(_modeKey);
			cont.VDens = GetVerticalDensity(_modeKey);
			cont.IsPreview = GetIsPreview(_modeKey);
			cont.UserModeName = GetUserModeName(_modeKey);
			cont.SavePrecomputedStream = GetPrecomputedMode(_modeKey); 
			return cont;	
		}
		
		/// <summary>
		/// Builds the same fields as FillUserModeFromPreference for the currently selected
		/// UserMode. It also adds the shared scan regions and a configuration name taken from the
		/// scanner's default config, not from the stored CurCfg.
		/// </summary>
		public ScanModeParams FillFromPreference(ScannerConstants _const)
		{
			var cont = new ScanModeParams();
			cont.UserModeKey = UserMode;
			var p = m_ivpar.GetSection("ScanParameters/Mode");
			if(p!=null)
				p = p.GetSection(UserMode);
			if(p == null)
				return null;
			cont.HDens = GetHorizontalDensity(UserMode);
			cont.VDens = GetVerticalDensity(UserMode);
			cont.IsPreview = GetIsPreview(UserMode);
			cont.UserModeName = GetUserModeName(UserMode);
			cont.SavePrecomputedStream = GetPrecomputedMode(UserMode);
			cont.ScanRegions = GetRegionFromPreference();
			cont.ConfigurationName = GetConfigurationName(UserMode, _const.DefaultScannerConfig);
			return cont;	
		}

		/// <summary>
		/// Writes the mode's densities, IsPreview flag and display name into its subsection. The
		/// subsection is reached through the same nested GetSection chain as the getters.
		/// </summary>
		public void SaveUserModeToPreference([NotNull] string _modeKey, ScanModeParams _cont)
		{
			SetHorizontalDensity(_modeKey, _cont.HDens);
			SetVerticalDensity(_modeKey, _cont.VDens);
			SetIsPreview(_modeKey, _cont.IsPreview);
			SetUserModeName(_modeKey, _cont.UserModeName);
			SetConfigurationName(_modeKey, _cont.ConfigurationName); 
		}

		[NotNull]
		public void SetSecondaryOptions(ScanOptions _options)
		{
			// Each setter writes immediately. If one throws, the options before it stay written,
			// the rest keep their old values, and the error is only logged.
			try
			{
			ForceFindZero = _options.ForceFindZero;
			DetailedLog = _options.DetailedLog;
			SoundOn = _options.SoundOn;
			ScanDelay = _options.ScanDelay;
			ScanDelayOn = _options.ScanDelayOn;
				MirrorDown = _options.MirrorDown;
			IgnoreCameraError = _options.IgnoreCameraError;
			PanRet = _options.PanRet;
			DeletePreview = _options.DeletePreview;
			PreviewAutoExport = _options.PreviewAutoExport;
			PanCur = _options.PanCur;
			InsertDate = _options.InsertDate;
			}
			catch(Exception e)
			{
				LogErr.WriteLine("Error saving SetSecondaryOptions {0}", e.Message);
			}
		}

		[NotNull]
		public ScanOptions LoadScanOptionsPreferences()
		{
			// Created before the try block, so a failure part way through still returns an object.
			// It holds the values read so far and ScanOptions' own defaults for the rest.
			var _options = new ScanOptions();
			try
{
			_options.ForceFindZero = ForceFindZero;
			_options.DetailedLog = DetailedLog;
			_options.ScanDelay = ScanDelay;
			_options.ScanDelayOn = ScanDelayOn;
			_options.SoundOn = SoundOn;
			_options.MirrorDown = MirrorDown;
			_options.IgnoreCameraError = IgnoreCameraError;
			_options.PanRet = PanRet;
			_options.DeletePreview = DeletePreview;
			_options.PreviewAutoExport = PreviewAutoExport;
			_options.PanCur = PanCur;
			_options.InsertDate = InsertDate;
				}
			catch(Exception e)
			{
				LogErr.WriteLine("Error in LoadScanOptionsPreferences {0}", e.Message);
			}

			return _options;
		}

		[NotNull] 
		public CameraParams LoadCameraParamsPreferences()
		{
			// As with the scan options, a failure part way through still returns this object with
			// only the fields read before the exception filled in.
			var _options = new CameraParams();
			try
			{
			_options.MakeSeriesBeforeScan = CameraMakeShotsBeforeScan;
			_options.TWait = CameraWaitTime;
			_options.AdjustEveryShot = CameraAdjustEveryShot;
			_options.ConnectEveryShot = CameraConnectEveryShot;
			_options.ForceHorizontalStep = CameraForceHAngle;
			_options.HorizontalStep = CameraAngularStep;
			_options.OptimalBrightness = CameraOptimalBrightness;
			_options.NFrame = CameraNFrame;
		}
			catch(Exception e)
			{
				LogErr.WriteLine("Error in LoadCameraParamsPreferences {0}", e.Message);
			}

			return _options;
		}

		[NotNull]
		public CameraParams SaveCameraParamsPreferences(CameraParams _options)
		{
			try
			{
			CameraMakeShotsBeforeScan = _options.MakeSeriesBeforeScan;
			CameraForceHAngle = _options.ForceHorizontalStep;
			CameraAngularStep = _options.HorizontalStep;
			CameraNFrame = _options.NFrame;
		}
			catch(Exception e)
			{
				LogErr.WriteLine("Error in LoadCameraParamsPreferences {0}", e.Message);
			}

			return _options;
		}

		/// <summary>
		/// Writes all eight camera fields that LoadCameraParamsPreferences reads, so the two
		/// methods round-trip.
		/// </summary>
		public void SetCameraParamsPreferences(CameraParams _options)
		{
			try
			{
			CameraMakeShotsBeforeScan = _options.MakeSeriesBeforeScan;
			CameraWaitTime = _options.TWait;
			CameraAdjustEveryShot = _options.AdjustEveryShot;
			CameraConnectEveryShot = _options.ConnectEveryShot;
			CameraForceHAngle = _options.ForceHorizontalStep;
			CameraAngularStep = _options.HorizontalStep;
			CameraOptimalBrightness = _options.OptimalBrightness;
			CameraNFrame = _options.NFrame;
		}
			catch(Exception e)
			{
				LogErr.WriteLine("Error in  SetCameraParamsPreferences {0}", e.Message);
			}
		}

		 /// <summary>
		 /// Stores value as Scanners/&lt;_id&gt;/CurCfg and does nothing if either section lookup
		 /// yields null. GetPrefConfigByScannerID reads this entry back.
		 /// </summary>
		 public void SaveConfigByScannerID(string value, int _id)
		 {
		 	 var p = m_ivpar.GetSection("Scanners", true);
		 	 if (p == null)
		 	 	return;
			 var scanner = p.GetSection(_id.ToString(), true);
			 if (scanner == null)
			 	return;
			 scanner.Set("CurCfg", value);
		 }

		 [NotNull]
		 public string GetPrefConfigByScannerID(ScannerConstants _const)
		 {
		 	var cfgs = _const.ScannerConfigs;
		 	int scannerID = _const.scannerID;
		 	string defcfg = _const.DefaultScannerConfig;

		 	 if ((cfgs == null) || (cfgs.Length == 0))
		 	 	return "";
		 	 var p = m_ivpar.GetSection("Scanners", true); 
		 	 if (p == null) 
		 	 	return defcfg;
		 	 var scanner = p.GetSection(scannerID.ToString(), true);
		 	 if (scanner == null)
		 	 {
		 	 	scanner = p.GetOrAddSection(scannerID.ToString());
		 	 	scanner.Set("CurCfg", defcfg);
		 	 }
		 	 var s = scanner.GetString("CurCfg");
		 	 if(!string.IsNullOrEmpty(s))
		 	 	return s;
		 	 return defcfg;
		 }

		/// <summary>
		/// With FullVolume the whole-volume polygon is used. Otherwise a sector polygon is built
		/// from the pan left/right angles, the mirror bottom/top angles and the front/back flags,
		/// whose defaults are 0, 185, 45, 180, true and true. The polygon is flattened with ToArray
		/// into the form ScanModeParams.ScanRegions takes.
		/// </summary>
		public double[] GetRegionFromPreference()
		{
			if(FullVolume)
				return ZPolygon.FromFullVolume().ToArray();
			return ZPolygon.From2DSector(PanLeftAngle, PanRightAngle, MirrorBottomAngle, MirrorTopAngle, ScanFrontSector, ScanBackSector).ToArray();
		}
	}
}

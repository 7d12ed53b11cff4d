/*
 * Wraps a hierarchical parameter tree of scanner preferences in typed properties, each mapped to
 * one slash-separated key with its own default for when the key is absent. Setters write straight
 * into the same tree, and SavePreferencesToBytes hands that tree to ParamsHelper for
 * serialization. Grouped loaders and savers sit on top of the properties: display settings,
 * per-mode scan settings under ScanParameters/Mode/<key>, secondary scan options, camera options
 * and per-scanner configuration names under Scanners/<id>. ParamsFromPreferences combines these
 * into one TorsaraParams for the active mode. The option and camera loaders and savers log
 * exceptions through the error writer and swallow them.
 */
using System;
using System.IO;
using norlania.lib.math.scan;
using melvania.lib.RSParm;
using melvania.lib.Interfaces;
using norlania.valsato.ispc;
using JetBrains.Annotations;

namespace norlania.valsato.registry
{
	/// <summary>
	/// Typed view over the stored preferences. Each property reads its key with a fallback default
	/// when the key is absent, and writes the value straight back into the same tree.
	/// </summary>
	public class PreferencesWrapper
	{
		/// <summary>
		/// Nothing is read here; values are fetched lazily on each property access. The error
		/// writer is used only by the catch blocks of the option and camera loaders and savers.
		/// </summary>
		public PreferencesWrapper([NotNull] IVParams mIvpar, TextWriter _logErr)
		{
			LogErr = _logErr;
			m_ivpar = mIvpar;
		}

		/// <summary>
		/// _body receives the raw bytes produced by ParamsHelper.LoadPrefs alongside the parsed
		/// preferences.
		/// </summary>
		public static PreferencesWrapper CreatePreferenceWrapper(TextWriter _logErr,
																 out byte[] _body)
		{
			// The out argument is passed straight through, so the caller gets whatever bytes
			// LoadPrefs produced alongside the wrapped tree.
			VParams iv000Preferences = ParamsHelper.LoadPrefs(_logErr, out _body);
			return new PreferencesWrapper(iv000Preferences, _logErr);
		}

		public byte[] SavePreferencesToBytes()
		{
			// Every setter assigns through m_ivpar's indexer, so the tree passed here includes all
			// values written through this wrapper since it was built.
			return ParamsHelper.SavePreferencesToBytes(m_ivpar);
		}

		/// <summary>
		/// Every property and section lookup goes through this one tree, and it is readonly, so the
		/// wrapper stays bound to the tree it was built with.
		/// </summary>
		[NotNull] private readonly IVParams m_ivpar;
		private TextWriter LogErr;

		public bool UseMetrics
		{
			get
			{
				// Only the exact string "mm" counts as metric. Any other stored value reads as
				// false, and the setter only ever writes "mm" or "inches".
				return m_ivpar.GetString("ScanParameters/DistanceUnits", "mm") == "mm";
			}
			set
			{
				m_ivpar["ScanParameters/DistanceUnits"] = value ? "mm" : "inches";
			}
		}

		/// <summary>
		/// Values for Camera/CameraSDType; SDTYPE_NONE is what CameraType returns when that key is
		/// absent.
		/// </summary>
		public const int SDTYPE_NONE   = 0;
		public const int SDTYPE_EYEFI  = 1;

		/// <summary>
		/// Holds a ShowResolutionMode as an int and defaults to PointSep_mm; the stored int can be
		/// cast back to ShowResolutionMode for GetDensCoeff.
		/// </summary>
		public int HDensityShowStyle
		{
			get
			{
				return m_ivpar.GetInt("ScanParameters/HDensityShowStyle",
									  (int)ShowResolutionMode.PointSep_mm);
			}
			set
			{
				m_ivpar["ScanParameters/HDensityShowStyle"] = value;
			}
		}

		/// <summary>
		/// Kept under its own key so the horizontal and vertical display styles can differ; both
		/// share the PointSep_mm default.
		/// </summary>
		public int VDensityShowStyle
		{
			get
			{
				return m_ivpar.GetInt("ScanParameters/VDensityShowStyle",
									  (int)ShowResolutionMode.PointSep_mm);
			}
			set
			{
				m_ivpar["ScanParameters/VDensityShowStyle"] = value;
			}
		}


		public double CentralDistance
		{
			get
			{
				// The default of 1e7 feeds GetDensCoeff. With it, the angular coefficient is about
				// 0.1455.
				return m_ivpar.GetDouble("ScanParameters/CentralDistance", 1e7);
			}
			set
			{
				m_ivpar["ScanParameters/CentralDistance"] = value;
			}
		}


		/// <summary>
		/// Each of the four reads applies its property's default, so on a tree without these keys
		/// the result is CentralDistance 1e7, metric units and PointSep_mm for both styles.
		/// </summary>
		public ClientDisplaySettings GetClientDisplaySettings()
		{
			ClientDisplaySettings res = new ClientDisplaySettings();
			res.CentralDistance = CentralDistance;
			res.UseMetrics = UseMetrics;
			res.HDensityShowStyle = HDensityShowStyle;
			res.VDensityShowStyle = VDensityShowStyle;
			return res;
		}

		/// <summary>
		/// Writes four keys; UseMetrics lands in the tree as the string mm or inches rather than as
		/// a bool.
		/// </summary>
		public void SetClientDisplaySettings(ClientDisplaySettings _settings)
		{
			CentralDistance = _settings.CentralDistance;
			UseMetrics = _settings.UseMetrics;
			HDensityShowStyle = _settings.HDensityShowStyle;
			VDensityShowStyle = _settings.VDensityShowStyle;
		}


		public string UserMode
		{
			get
			{
				// The active mode key chooses which subsection under ScanParameters/Mode supplies
				// densities and names.
				return m_ivpar.GetSection("ScanParameters/Mode")?.GetString("UserMode", "Normal") ?? "Normal";
			}
			set
			{
				// The value is stored directly in the ScanParameters/Mode section, next to the
				// per-mode subsections that the density and name accessors read.
				m_ivpar.GetSection("ScanParameters/Mode")["UserMode"] = value;
			}
		}

		/// <summary>
		/// GetRegionFromPreference reads this flag to choose between the full volume and the sector
		/// built from the angle and sector keys below.
		/// </summary>
		public bool FullVolume
		{
			get
			{
				return m_ivpar.GetBool("ScanParameters/FullVolume");
			}
			set
			{
				m_ivpar["ScanParameters/FullVolume"] = value;
			}
		}

		/// <summary>
		/// The four ScanParameters angles default to Left 0, Right 185, Bottom 45 and Top 180 when
		/// their keys are absent.
		/// </summary>
		public double PanLeftAngle
		{
			get
			{
				return m_ivpar.GetDouble("ScanParameters/Left", 0);
			}
			set
			{
				m_ivpar["ScanParameters/Left"] = value;
			}
		}

		public double PanRightAngle
		{
			get
			{
				return m_ivpar.GetDouble("ScanParameters/Right", 185);
			}
			set
			{
				m_ivpar["ScanParameters/Right"] = value;
			}
		}

		public double MirrorBottomAngle
		{
			get
			{
				return m_ivpar.GetDouble("ScanParameters/Bottom", 45);
			}
			set
			{
				m_ivpar["ScanParameters/Bottom"] = value;
			}
		}

		public double MirrorTopAngle
		{
			get
			{
				return m_ivpar.GetDouble("ScanParameters/Top", 180);
			}
			set
			{
				m_ivpar["ScanParameters/Top"] = value;
			}
		}

		/// <summary>
		/// Both sector flags default to true, so an empty tree describes a sector with front and
		/// back enabled.
		/// </summary>
		public bool ScanFrontSector
		{
			get
			{
				return m_ivpar.GetBool("ScanParameters/Front", true);
			}
			set
			{
				m_ivpar["ScanParameters/Front"] = value;
			}
		}

		public bool ScanBackSector
		{
			get
			{
				return m_ivpar.GetBool("ScanParameters/Back", true);
			}
			set
			{
				m_ivpar["ScanParameters/Back"] = value;
			}
		}


		/// <summary>
		/// The PreviewParameters group repeats the ScanParameters region keys with the same angle
		/// and sector defaults, and here FullVolume defaults to true.
		/// </summary>
		public bool PreviewFullVolume
		{
			get
			{
				return m_ivpar.GetBool("PreviewParameters/FullVolume", true);
			}
			set
			{
				m_ivpar["PreviewParameters/FullVolume"] = value;
			}
		}

		public double PreviewPanLeftAngle
		{
			get
			{
				return m_ivpar.GetDouble("PreviewParameters/Left", 0);
			}
			set
			{
				m_ivpar["PreviewParameters/Left"] = value;
			}
		}

		public double PreviewPanRightAngle
		{
			get
			{
				return m_ivpar.GetDouble("PreviewParameters/Right", 185);
			}
			set
			{
				m_ivpar["PreviewParameters/Right"] = value;
			}
		}

		public double PreviewMirrorBottomAngle
		{
			get
			{
				return m_ivpar.GetDouble("PreviewParameters/Bottom", 45);
			}
			set
			{
				m_ivpar["PreviewParameters/Bottom"] = value;
			}
		}

		public double PreviewMirrorTopAngle
		{
			get
			{
				return m_ivpar.GetDouble("PreviewParameters/Top", 180);
			}
			set
			{
				m_ivpar["PreviewParameters/Top"] = value;
			}
		}

		public bool PreviewFrontSector
		{
			get
			{
				return m_ivpar.GetBool("PreviewParameters/Front", true);
			}
			set
			{
				m_ivpar["PreviewParameters/Front"] = value;
			}
		}

		public bool PreviewBackSector
		{
			get
			{
				return m_ivpar.GetBool("PreviewParameters/Back", true);
			}
			set
			{
				m_ivpar["PreviewParameters/Back"] = value;
			}
		}

		/// <summary>
		/// This flag and the following ScanParameters flags through DetailedLog, plus the two
		/// Preview keys, are the twelve values that SetSecondaryOptions writes and
		/// LoadScanOptionsPreferences reads.
		/// </summary>
		public bool ForceFindZero
		{
			get
			{
				return m_ivpar.GetBool("ScanParameters/ForceFindZero", true);
			}
			set
			{
				m_ivpar["ScanParameters/ForceFindZero"] = value;
			}
		}

		public bool PanCur
		{
			get
			{
				return m_ivpar.GetBool("ScanParameters/PanCur", false);
			}
			set
			{
				m_ivpar["ScanParameters/PanCur"] = value;
			}
		}

		public bool MirrorDown
		{
			get
			{
				return m_ivpar.GetBool("ScanParameters/MirrorDown", true);
			}
			set
			{
				m_ivpar["ScanParameters/MirrorDown"] = value;
			}
		}
		public bool InsertDate
		{
			get
			{
				return m_ivpar.GetBool("ScanParameters/InsertDate", true);
			}
			set
			{
				m_ivpar["ScanParameters/InsertDate"] = value;
			}
		}
		public bool IgnoreCameraError
		{
			get
			{
				return m_ivpar.GetBool("ScanParameters/IgnoreCameraError", true);
			}
			set
			{
				m_ivpar["ScanParameters/IgnoreCameraError"] = value;
			}
		}

		public bool SoundOn
		{
			get
			{
				return m_ivpar.GetBool("ScanParameters/SoundOn", false);
			}
			set
			{
				m_ivpar["ScanParameters/SoundOn"] = value;
			}
		}
		
		/// <summary>
		/// ScanDelay and ScanDelayOn are separate keys, so turning the switch off leaves the stored
		/// delay value unchanged.
		/// </summary>
		public int ScanDelay
		{
			get
			{
				return m_ivpar.GetInt("ScanParameters/ScanDelay", 0);
			}
			set
			{
				m_ivpar["ScanParameters/ScanDelay"] = value;
			}
		}
		
		public bool ScanDelayOn
		{
			get
			{
				return m_ivpar.GetBool("ScanParameters/ScanDelayOn", false);
			}
			set
			{
				m_ivpar["ScanParameters/ScanDelayOn"] = value;
			}
		}

		public bool PanRet
		{
			get
			{
				return m_ivpar.GetBool("ScanParameters/PanRet", true);
			}
			set
			{
				m_ivpar["ScanParameters/PanRet"] = value;
			}
		}

		public bool DetailedLog
		{
			get
			{
				return m_ivpar.GetBool("ScanParameters/DetailedLog", false);
			}
			set
			{
				m_ivpar["ScanParameters/DetailedLog"] = value;
			}
		}


		/// <summary>
		/// Stored under the Preview section, which is distinct from PreviewParameters, where the
		/// preview region lives.
		/// </summary>
		public bool DeletePreview
		{
			get
			{
				return m_ivpar.GetBool("Preview/DeletePreview",true);
			}
			set
			{
				m_ivpar["Preview/DeletePreview"] = value;
			}
		}
		public bool PreviewAutoExport
		{
			get
			{
				return m_ivpar.GetBool("Preview/AutoExport", false);
			}
			set
			{
				m_ivpar["Preview/AutoExport"] = value;
			}
		}
		
		//camera
		public bool CameraMakeShotsBeforeScan
		{
			get
			{
				return m_ivpar.GetBool("Camera/MakeShots", false);
			}
			set
			{
				m_ivpar["Camera/MakeShots"] = value;
			}
		}

		public int CameraAngularStep
		{
			get
			{
				return m_ivpar.GetInt("Camera/CameraAngularStep", 40);
			}
			set
			{
				m_ivpar["Camera/CameraAngularStep"] = value;
			}
		}

		/// <summary>
		/// The key is CameraPause. LoadCameraParamsPreferences copies it into TWait, and only
		/// SetCameraParamsPreferences writes it back.
		/// </summary>
		public int CameraWaitTime
		{
			get
			{
				return m_ivpar.GetInt("Camera/CameraPause", 3);
			}
			set
			{
				m_ivpar["Camera/CameraPause"] = value;
			}
		}
		
		/// <summary>
		/// Lives in its own Battery section; ParamsFromPreferences copies it into
		/// TorsaraParams.BatteryWarningTime.
		/// </summary>
		public double BatteryWarningTime
		{
			get
			{
				return m_ivpar.GetDouble("Battery/WarningTime", 2.0);
			}
			set
			{
				m_ivpar["Battery/WarningTime"] = value;
			}
		}

		public int CameraOptimalBrightness
		{
			get
			{
				return m_ivpar.GetInt("Camera/OptimalBrightness", 90);
			}
			set
			{
				m_ivpar["Camera/OptimalBrightness"] = value;
			}
		}

		public int CameraNFrame
		{
			get
			{
				return m_ivpar.GetInt("Camera/NFrame", 8);
			}
			set
			{
				m_ivpar["Camera/NFrame"] = value;
			}
		}

		public bool CameraAdjustEveryShot
		{
			get
			{
				return m_ivpar.GetBool("Camera/AdjustEveryShot", true);
			}
			set
			{
				m_ivpar["Camera/AdjustEveryShot"] = value;
			}
		}

		public bool CameraConnectEveryShot
		{
			get
			{
				return m_ivpar.GetBool("Camera/ConnectEveryShot", true);
			}
			set
			{
				m_ivpar["Camera/ConnectEveryShot"] = value;
			}
		}


		public bool CameraForceHAngle
		{
			get
			{
				return m_ivpar.GetBool("Camera/ForceHAngle", false);
			}
			set
			{
				m_ivpar["Camera/ForceHAngle"] = value;
			}
		}

		/// <summary>
		/// Neither the camera loader nor the camera savers copy this key or CameraPhotoFolder, so
		/// they are read and written only through these two properties.
		/// </summary>
		public int CameraType
		{
			get
			{
				return m_ivpar.GetInt("Camera/CameraSDType", PreferencesWrapper.SDTYPE_NONE );
			}
			set
			{
				m_ivpar["Camera/CameraSDType"] = value;
			}
		}
		public string CameraPhotoFolder
		{
			get
			{
				return m_ivpar.GetString("Camera/CameraFolder", "");
			}
			set
			{
				m_ivpar["Camera/CameraFolder"] = value;
			}
		}


		public string ScanFileName
		{
			get
			{
				return m_ivpar.GetString("Scan/FileName","scan.c3d");
			}
			set
			{
				m_ivpar["Scan/FileName"] = value;
			}
		}

		/// <summary>
		/// Derived from UseMetrics, so any stored unit string other than mm reads as inches.
		/// </summary>
		public string Units => UseMetrics ? "mm" : "inches";

		public double GetVerticalDensity(string _modeKey)
		{
			// Reads ScanParameters/Mode/<key>/VDens through two chained lookups with no null
			// check; FillUserModeFromPreference confirms that both sections exist before calling
			// this.
			return m_ivpar.GetSection("ScanParameters/Mode").GetSection(_modeKey).GetDouble("VDens");

		}

		public void SetVerticalDensity(string _modeKey, double _val)
		{
			 // Writes VDens into the same subsection that GetVerticalDensity reads, so the next
			 // Get for this key returns the value set here.
			 m_ivpar.GetSection("ScanParameters/Mode").GetSection(_modeKey)["VDens"] = _val;
		}

		public double GetHorizontalDensity(string _modeKey)
		{
			return m_ivpar.GetSection("ScanParameters/Mode").GetSection(_modeKey).GetDouble("HDens");
		}

		public void SetHorizontalDensity(string _modeKey, double _val)
		{
			m_ivpar.GetSection("ScanParameters/Mode").GetSection(_modeKey)["HDens"] = _val;
		}
		
		public string GetUserModeName(string _modeKey)
		{
			// The mode's display name, read without an explicit default.
			return m_ivpar.GetSection("ScanParameters/Mode").GetSection(_modeKey).GetString("UserModeName");
		}
		
		
		public bool GetPrecomputedMode(string _modeKey)
		{
			// Defaults to false when the mode subsection has no SavePrecomputedStream key.
			return m_ivpar.GetSection("ScanParameters/Mode").GetSection(_modeKey).GetBool("SavePrecomputedStream", false);
		}

		public void SetUserModeName(string _modeKey, string _val)
		{
			m_ivpar.GetSection("ScanParameters/Mode").GetSection(_modeKey)["UserModeName"] = _val;
		}

		public bool GetIsPreview(string _modeKey)
		{
			// string.Equals compares ordinally and case-sensitively, so only the exact key Preview
			// gives true; preview or a null key gives false.
			bool ret = string.Equals(_modeKey, "Preview");
			if(ret)
				return ret;
			return false;
		}

		[CanBeNull]
		public string GetConfigurationName([NotNull] string _modeKey, [NotNull] string _default)
		{
			string ret = _default;
			return ret;
		}
		
		
		public void SetIsPreview(string _modeKey, bool _val)
		{
			 // Stores the flag under the mode's IsPreview key.
			 m_ivpar.GetSection("ScanParameters/Mode").GetSection(_modeKey)["IsPreview"] = _val;
		}
		public void SetConfigurationName(string _modeKey, string _val)
		{
		}
		
		public double GetDensCoeff(ShowResolutionMode _mode)
		{
			if(_mode == ShowResolutionMode.PPI || _mode == ShowResolutionMode.PointSep_mm)
			{
				// The coefficient depends only on CentralDistance. For example, with
				// CentralDistance = 1e7 it is 9.144e6 / (2π·1e7) ≈ 0.1455. A CentralDistance of
				// zero gives infinity. All other modes use 1.
				return 9.144e6 / (2 * Math.PI * CentralDistance);
			}
			return 1;
		}

		/// <summary>
		/// Builds the full scan parameter set from the current preferences. FillUserModeFromPreference
		/// returns null when the active mode has no stored section; a set holding only the mode key
		/// stands in for it then.
		/// </summary>
		[NotNull]
		public TorsaraParams ParamsFromPreferences(ScannerConstants _const)
		{
			// UserMode is read once, so the mode fill and the configuration name both refer to the
			// same mode key.
			string m_mode = UserMode;
			TorsaraParams par = new TorsaraParams();
			// This call can create the per-scanner section and write its default CurCfg into the
			// preferences as a side effect.
			string configname = GetPrefConfigByScannerID(_const);
			// When the mode section is missing, HDens, VDens and the other mode fields keep the
			// ScanModeParams defaults, but the rest of TorsaraParams is still filled.
			ScanModeParams cont = FillUserModeFromPreference(m_mode) ?? new ScanModeParams { UserModeKey = m_mode };
			// configname is the scanner's stored CurCfg, or DefaultScannerConfig when none is
			// stored, or an empty string when the scanner lists no configurations.
			cont.ConfigurationName = GetConfigurationName(m_mode, configname);
			par.ScanParams = cont;
			// Assigned after the mode fields, so the region always comes from the current
			// FullVolume, angle and sector keys.
			par.ScanParams.ScanRegions = GetRegionFromPreference();
			par.SecondaryOptions = LoadScanOptionsPreferences();
			par.CameraOptions = LoadCameraParamsPreferences();
			par.BatteryWarningTime = BatteryWarningTime;
			return par;
		}

		
		/// <summary>
		/// Modes with no stored section are left out of the result. A key repeated in UserModeKeys
		/// makes Dictionary.Add throw ArgumentException.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, ScanModeParams> InitUserModesFromPreferences(string[] UserModeKeys)
		{
			System.Collections.Generic.Dictionary<string, ScanModeParams> cont = new System.Collections.Generic.Dictionary<string, ScanModeParams>();
			for(int i = 0; i < UserModeKeys.Length; i++)
			{
				ScanModeParams tmp = FillUserModeFromPreference(UserModeKeys[i]);
				if(tmp != null)
				{
					cont.Add(UserModeKeys[i], tmp);
				}
			}
			return cont;
		}

		public ScanModeParams InitPreviewModeFromPreferences()
		{
			// Returns null when ScanParameters/Mode has no Preview subsection, so callers must
			// handle a missing preview mode.
			ScanModeParams ret = FillUserModeFromPreference("Preview");
			return ret;
		}

		public void SaveUserModesToPreferences(System.Collections.Generic.Dictionary<string, ScanModeParams> _userModes)
		{
			// Each entry is written to the subsection named by its dictionary key; the UserModeKey
			// inside the value is not used for this.
			foreach(var p in _userModes.Keys)
			{
				SaveUserModeToPreference(p, _userModes[p]);
			}
		}
		public void SavePreviewModeToPreferences(ScanModeParams _prev)
		{
			// Uses the same Preview key that InitPreviewModeFromPreferences reads and that
			// GetIsPreview recognizes.
			SaveUserModeToPreference("Preview", _prev);
		}
		
		
		/// <summary>
		/// Returns null when either ScanParameters/Mode or the mode's own subsection is missing.
		/// Callers must check for null before use.
		/// </summary>
		public ScanModeParams FillUserModeFromPreference( [NotNull] string _modeKey)
		{
			// The object is built before the section check but discarded when either section is
			// missing.
			ScanModeParams p = new ScanModeParams();
			p.UserModeKey = _modeKey;
			var section = m_ivpar.GetSection("ScanParameters/Mode");
			if(section != null)
				section = section.GetSection(_modeKey);
			
			if(section == null)
				return null;
			
			// These getters repeat the same two-level lookup, and the null check above ensures
			// that the section they reach exists.
			p.HDens = GetHorizontalDensity(_modeKey);
			p.VDens = GetVerticalDensity(_modeKey);
			p.IsPreview = GetIsPreview(_modeKey);
			p.UserModeName = GetUserModeName(_modeKey);
			p.SavePrecomputedStream = GetPrecomputedMode(_modeKey);
			return p;
		}
		
		/// <summary>
		/// Same as FillUserModeFromPreference for the active UserMode, but it also fills
		/// ScanRegions and the configuration name. It returns null under the same conditions.
		/// </summary>
		public ScanModeParams FillFromPreference(ScannerConstants _const)
		{
			ScanModeParams p = new ScanModeParams();
			p.UserModeKey = UserMode;
			var section = m_ivpar.GetSection("ScanParameters/Mode");
			if(section != null)
				section = section.GetSection(UserMode);
			
			if(section == null)
				return null;
			
			p.HDens = GetHorizontalDensity(UserMode);
			p.VDens = GetVerticalDensity(UserMode);
			p.IsPreview = GetIsPreview(UserMode);
			p.UserModeName = GetUserModeName(UserMode);
			p.SavePrecomputedStream = GetPrecomputedMode(UserMode);
			p.ScanRegions=GetRegionFromPreference();
			// Unlike ParamsFromPreferences, the default here is the scanner's
			// DefaultScannerConfig, not the stored per-scanner CurCfg.
			p.ConfigurationName = GetConfigurationName(UserMode, _const.DefaultScannerConfig);
			return p;
		}
		public void SaveUserModeToPreference([NotNull] string _modeKey, ScanModeParams _cont)
		{
			// HDens, VDens, IsPreview and UserModeName are written in that order with no exception
			// handling, so a failing write leaves the earlier ones stored.
			SetHorizontalDensity(_modeKey, _cont.HDens);
			SetVerticalDensity(_modeKey, _cont.VDens);
			SetIsPreview(_modeKey, _cont.IsPreview);
			SetUserModeName(_modeKey, _cont.UserModeName);
			SetConfigurationName(_modeKey,_cont.ConfigurationName);
		}
		
		/// <summary>
		/// Any exception is logged and swallowed. Properties assigned before the failing one stay
		/// written, so the stored options can end up partly updated.
		/// </summary>
		[NotNull]
		public void SetSecondaryOptions(ScanOptions _options)
		{
			try
			{
				// These twelve assignments match the twelve reads in LoadScanOptionsPreferences,
				// so saving and then loading returns every field.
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

		/// <summary>
		/// On an exception the remaining fields keep the ScanOptions defaults. The result is never
		/// null.
		/// </summary>
		[NotNull]
		public ScanOptions LoadScanOptionsPreferences()
		{
			ScanOptions ret = new ScanOptions();
			try
			{
				// The reads run in a different order from the writes in SetSecondaryOptions; the
				// order only decides which fields are filled when a read throws.
				ret.ForceFindZero = ForceFindZero;
				ret.DetailedLog = DetailedLog;

				ret.ScanDelay = ScanDelay;
				ret.ScanDelayOn = ScanDelayOn;

				ret.SoundOn = SoundOn;


				ret.MirrorDown = MirrorDown;
				ret.IgnoreCameraError = IgnoreCameraError;

				ret.PanRet = PanRet;

				ret.DeletePreview = DeletePreview;
				ret.PreviewAutoExport = PreviewAutoExport;
				ret.PanCur = PanCur;
				ret.InsertDate = InsertDate;
			}
			catch(Exception e)
			{
				LogErr.WriteLine("Error in LoadScanOptionsPreferences {0}", e.Message);
			}
			return ret;
		}


		[NotNull]
		public CameraParams LoadCameraParamsPreferences()
		{
			// The eight fields read here are the ones SetCameraParamsPreferences writes, in the
			// same order.
			CameraParams ret = new CameraParams();
			try
			{
				ret.MakeSeriesBeforeScan = CameraMakeShotsBeforeScan;
				ret.TWait = CameraWaitTime;
				ret.AdjustEveryShot = CameraAdjustEveryShot;
				ret.ConnectEveryShot = CameraConnectEveryShot;
				ret.ForceHorizontalStep = CameraForceHAngle;
				ret.HorizontalStep = CameraAngularStep;
				ret.OptimalBrightness = CameraOptimalBrightness;
				ret.NFrame = CameraNFrame;
				
			}
			catch(Exception e)
			{
				LogErr.WriteLine("Error in LoadCameraParamsPreferences {0}", e.Message);
			}

			return ret;
		}

		/// <summary>
		/// Writes only four of the camera fields and returns the same object it was given.
		/// SetCameraParamsPreferences writes the full set.
		/// </summary>
		[NotNull]
		public CameraParams SaveCameraParamsPreferences(CameraParams _options)
		{
			try
			{
				// TWait, AdjustEveryShot, ConnectEveryShot and OptimalBrightness are not written
				// here, so their previously stored values stay in the tree.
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
		/// Per-scanner sections are keyed by the id formatted with "G", for example 42 becomes
		/// "42". GetPrefConfigByScannerID reads the same key.
		/// </summary>
		public void SaveConfigByScannerID(string value, int _id)
		{
			// If either section lookup returns null, the method returns silently with nothing
			// written and no error logged.
			IVParams scr_root_sec = m_ivpar.GetSection("Scanners", true);
			if(scr_root_sec == null)
				return;
			IVParams scr_sec = scr_root_sec.GetSection(_id.ToString("G"), true);
			if(scr_sec == null)
				return;
			// The value is stored as given. GetPrefConfigByScannerID returns it while the scanner
			// lists any configurations and the value is non-empty; otherwise DefaultScannerConfig
			// is used.
			scr_sec.Set("CurCfg", value);
		}

		[NotNull]
		public string GetPrefConfigByScannerID(ScannerConstants _const)
		{
			string[] cfgs = _const.ScannerConfigs;
			int id = _const.scannerID;
			string default_cfg = _const.DefaultScannerConfig;
			// With no known configurations the result is "", not default_cfg.
			if(cfgs == null || cfgs.Length == 0)
				return "";
			IVParams scr_root_sec = m_ivpar.GetSection("Scanners", true);
			if(scr_root_sec == null)
				return default_cfg;
			// For example, with configurations listed, id 7 and default A: on a tree with no
			// Scanners/7 data the call returns A, and after SaveConfigByScannerID("B", 7) it
			// returns B.
			IVParams scr_sec = scr_root_sec.GetSection(id.ToString("G"), true);
			// A missing section is added and seeded with default_cfg, so a later call finds it.
			if(scr_sec == null)
			{
				scr_sec = scr_root_sec.GetOrAddSection(id.ToString("G"));
				scr_sec.Set("CurCfg", default_cfg);
			}
			// A stored empty CurCfg also falls back to default_cfg.
			string cfgname = scr_sec.GetString("CurCfg");
			if(!string.IsNullOrEmpty(cfgname))
				return cfgname;
			return default_cfg;
		}

		/// <summary>
		/// The region is built as a ZPolygon and flattened to a double array. Only the
		/// ScanParameters keys are used; the PreviewParameters keys are never read here.
		/// </summary>
		public double[] GetRegionFromPreference()
		{
			// FullVolume takes precedence over the stored pan and mirror angles and the sector
			// flags, none of which are read in that case.
			if(FullVolume)
			{
				return ZPolygon.FromFullVolume().ToArray();
			}
			// Arguments go in left, right, bottom, top order, followed by the front and back
			// flags.
			return ZPolygon.From2DSector(
										 PanLeftAngle, PanRightAngle,
										 MirrorBottomAngle, MirrorTopAngle,
										 ScanFrontSector, ScanBackSector).ToArray();
		}
	}
}

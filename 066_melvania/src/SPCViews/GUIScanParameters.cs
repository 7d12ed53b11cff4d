/*
 * Holds the scan settings edited in the GUI: named user modes, a preview mode, main and preview
 * regions, options and camera parameters. It moves them between a PreferencesWrapper, a shared
 * TorsaraParams object and the model. FillScannerNonVolatileDetails fetches scanner constants and
 * a calculator, then SyncUpFromPreferences or SyncUpFromParamsAndPrefs parse the preference bytes
 * and rebuild the modes; most other members need the wrapper and savedPrms those calls set. Edits
 * flow back through the SyncDown and UpdateRegions methods, which write preferences, send the
 * serialized bytes and push parameters to the model. CompareParameters reports as flags which
 * parts of two parameter sets differ.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using melvania.lib;
using melvania.lib.Interfaces;
using norlania.lib;
using norlania.lib.math;
using norlania.lib.math.scan;
using norlania.valsato.ispc;
using norlania.valsato.registry;
using JetBrains.Annotations;
using ICaldeLio;

namespace SPCViews
{
  public class GUIScanParameters
  {
    /// <summary>
    /// Working copy of the selected user mode, rebuilt from m_UserModes by the CurrentUserMode
    /// setter, InitUserModesFromPreferences and ResetModeSettings; null until one of them runs.
    /// </summary>
    private ScanModeParams m_CurrentModeSettings;
    public string m_CurrentUserMode;     // current mode key: "Low", "Normal", etc
    private ScanModeParams m_PreviewModeSettings;
    private RegionsGUISelection m_RegionsGUI = new RegionsGUISelection();
    private RegionsGUISelection m_RegionsPreviewGUI = new RegionsGUISelection();

    /// <summary>
    /// Gates the write-back in both UpdateRegions overloads, UpdateRegionsPreview and
    /// SyncDownOptions; when false those methods change only local state and touch neither
    /// savedPrms, preferences nor the model.
    /// </summary>
    public bool doSyncDown = true;
    /// <summary>
    /// When non-null, GetSectorLine and GenerateScanSettingsText show "Preview Areas" instead of
    /// describing RegionsD.
    /// </summary>
    public double[] m_zpolygons;
    /// <summary>
    /// Optional; when null, settings texts carry only the sector and configuration and density
    /// updates are skipped. GetScanEstimations and SetConfiguration reset it to null when its
    /// endpoint cannot be reached.
    /// </summary>
    public IScannerCalculator m_Calculator = null;

    public ScanOptions m_ScanOptions;
    public CameraParams m_CameraParams;
    private PreferencesWrapper _preferencesWrapper;

    public ClientDisplaySettings DisplaySettings;
    public ModelWrapper _modelWrapper;
    private string _selectedConfigurationName = "";
    /// <summary>
    /// Shared parameter object handed in by the SyncUp methods; many members write into it without
    /// a null check, so they throw before a SyncUp call.
    /// </summary>
    public TorsaraParams savedPrms;

    [NotNull]
    public Dictionary<string, ScanModeParams> m_UserModes = new Dictionary<string, ScanModeParams>();

    [NotNull]
    public readonly string[] UserModeKeys = new[]
    {
      "Custom",
      "Low",
      "Normal"
    };

    public string CurrentUserMode
    {
      get { return m_CurrentUserMode; }
      // The setter stores the key first; once modes are loaded, the dictionary lookup throws
      // KeyNotFoundException for a key not in m_UserModes.
      set
      {
        m_CurrentUserMode = value;
        if (m_UserModes.Count != 0) {
          CurrentModeSettings = ScanModeParams.CloneScanModeParams(
            CurrentModeSettings, m_UserModes[m_CurrentUserMode]);
        }
      }
    }

    public bool ParkingPositionSpecified
    {
      get { return mConstants.ParkingPositionSpecified; }
    }

    public string Configuration
    {
      get { return _selectedConfigurationName; }
      // Each assignment also writes the name into the preferences for mConstants.scannerID, so the
      // wrapper must exist before this setter runs.
      set
      {
        _selectedConfigurationName = value;
        PreferencesWrapper.SaveConfigByScannerID(value, mConstants.scannerID);
      }
    }

    /// <summary>
    /// Placeholder constants with scannerID -1 until FillScannerNonVolatileDetails replaces them
    /// with the model's values.
    /// </summary>
    public ScannerConstants mConstants = new ScannerConstants()
    {
      scannerID = -1,
      ScannerConfigs = null,
      DefaultScannerConfig = "",
      ParkingPositionSpecified = false,
      CameraSupported = false
    };

    public void UpdateRegions(double[] _regs)
    {
      // Array Equals compares references, so any different array instance counts as a change even
      // with equal values; the same array instance is ignored.
      if (RegionsD == null || !RegionsD.Equals(_regs)) {
        RegionsD = _regs;
        CurrentModeSettings.ScanRegions = _regs;
        if (doSyncDown) {
          savedPrms.ScanParams = CurrentModeSettings;
          UpdatePreferences();
          PushParametersToModel();
        }
      }
    }

    public void UpdateRegionsPreview(double[] _regs)
    {
      // Unlike UpdateRegions this leaves PreviewModeSettings and savedPrms untouched; the preview
      // regions reach preferences only through SyncDownPreviewRegion.
      if (RegionsPreview == null || !RegionsPreview.Equals(_regs)) {
        RegionsPreview = _regs;
        if (doSyncDown) {
          UpdatePreferences();
          PushParametersToModel();
        }
      }
    }

    public string ScanFileName
    {
      // Returns "" while no TorsaraParams has been set, and the setter then drops the value.
      get {
        if (savedPrms == null)
          return "";
        return savedPrms.ScanFileName;
      }
      set {
        if (savedPrms != null)
          savedPrms.ScanFileName = value;
      }
    }

    #region Common

    public double[] RegionsD
    {
      get { return m_RegionsD; }
      set { m_RegionsD = value; }
    }

    /// <summary>
    /// Starts as an empty array rather than null, so the null test in UpdateRegions matters only
    /// after null is assigned.
    /// </summary>
    private double[] m_RegionsD = new double[0];

    #endregion Common

    #region Preview

    public double[] RegionsPreview
    {
      get { return m_RegionsPreview; }
      set { m_RegionsPreview = value; }
    }

    private double[] m_RegionsPreview = new double[0];

    public ScanModeParams PreviewModeSettings
    {
      get { return m_PreviewModeSettings; }
      set { m_PreviewModeSettings = value; }
    }

    #endregion Preview

    public ScanModeParams CurrentModeSettings
    {
      get {
        {
          return m_CurrentModeSettings;
        }
      }
      set { m_CurrentModeSettings = value; }
    }

    public RegionsGUISelection RegionsGui
    {
      get {
        return m_RegionsGUI;
      }
      set {
        m_RegionsGUI = value;
      }
    }
    public RegionsGUISelection RegionsPreviewGui
    {
      get {
        return m_RegionsPreviewGUI;
      }
      set {
        m_RegionsPreviewGUI = value;
      }
    }


    /// <summary>
    /// Only the model wrapper and fresh camera parameters are set here; preferences, savedPrms and
    /// the mode settings stay null until a SyncUp call.
    /// </summary>
    public GUIScanParameters(ModelWrapper _wrapper)
    {
      _modelWrapper = _wrapper;
      m_CameraParams = new CameraParams();
    }
    /// <summary>
    /// Full load: reads configuration, user modes, file name, options, camera, regions and display
    /// settings from the preference bytes. The first exception is logged with its message and the
    /// remaining steps are skipped, leaving earlier assignments in place.
    /// </summary>
    private void LoadPreferenceFromXML([CanBeNull] Byte[] _bytes, TextWriter _logErr)
    {
      string savedCfg = null;
      // A configuration already carried by savedPrms wins over the one stored per scanner in the
      // preferences.
      if (savedPrms != null && savedPrms.ScanParams != null)
        savedCfg = savedPrms.ScanParams.ConfigurationName;

      try {
        melvania.lib.RSParm.VParams prf = ParamsHelper.LoadPrefsFromByteArray(_modelWrapper.m_FormLogs.logErr, _bytes);
        // Must precede the Configuration setter below, which writes through this wrapper.
        _preferencesWrapper = new PreferencesWrapper(prf, _logErr);
        if (!string.IsNullOrEmpty(savedCfg)) {
          Configuration = savedCfg;
        } else {
          Configuration = PreferencesWrapper.GetPrefConfigByScannerID(mConstants);
        }

        // With a calculator, the mode rebuild may resolve a different configuration name, which
        // replaces the one just chosen.
        if (m_Calculator != null)
        {
          Configuration = InitUserModesFromPreferences(savedCfg);
        }

        PreferencesWrapper.SaveConfigByScannerID(Configuration, mConstants.scannerID);
        ScanFileName = PreferencesWrapper.ScanFileName;
        // An embedded model gets no scan directory from the file name.
        if (!_modelWrapper.IsEmbedded()) {
          _modelWrapper.SetScanDirectory(Path.GetDirectoryName(ScanFileName));
        }
        m_ScanOptions = PreferencesWrapper.LoadScanOptionsPreferences();
        m_CameraParams = PreferencesWrapper.LoadCameraParamsPreferences();

        m_RegionsD = PreferencesWrapper.GetRegionFromPreference();

        DisplaySettings = PreferencesWrapper.GetClientDisplaySettings();

        // Fills the GUI selections from the stored angles; the preview selection is filled again
        // by GetPreviewParametersFromPreferences when a calculator is present.
        GetScanRegion();
        GetPreviewRegion();
        // Throws when savedPrms is null; the catch below logs it.
        savedPrms.BatteryWarningTime = PreferencesWrapper.BatteryWarningTime;
      } catch (Exception exc) {
        _logErr.WriteLine("Error in LoadPreferences {0}", exc.Message);
      }
    }

    private void GetScanRegion()
    {
      RegionsGui.m_FullVolume = PreferencesWrapper.FullVolume;
      RegionsGui.m_HFrom = (decimal)PreferencesWrapper.PanLeftAngle;
      RegionsGui.m_HTo = (decimal)PreferencesWrapper.PanRightAngle;
      RegionsGui.m_VLow = (decimal)PreferencesWrapper.MirrorBottomAngle;
      RegionsGui.m_VHigh = (decimal)PreferencesWrapper.MirrorTopAngle;
      RegionsGui.m_Vertical = RegionsGUISelection.VerticalFromFrontBack(PreferencesWrapper.ScanFrontSector, PreferencesWrapper.ScanBackSector);
    }

    private void GetPreviewRegion()
    {
      RegionsPreviewGui.m_FullVolume = PreferencesWrapper.PreviewFullVolume;
      RegionsPreviewGui.m_HFrom = (decimal)PreferencesWrapper.PreviewPanLeftAngle;
      RegionsPreviewGui.m_HTo = (decimal)PreferencesWrapper.PreviewPanRightAngle;
      RegionsPreviewGui.m_VLow = (decimal)PreferencesWrapper.PreviewMirrorBottomAngle;
      RegionsPreviewGui.m_VHigh = (decimal)PreferencesWrapper.PreviewMirrorTopAngle;
      RegionsPreviewGui.m_Vertical = RegionsGUISelection.VerticalFromFrontBack(PreferencesWrapper.PreviewFrontSector, PreferencesWrapper.PreviewBackSector);
    }

    /// <summary>
    /// Secondary load: only configuration, user modes and display settings come from the
    /// preferences; SyncUpFromParamsAndPrefs then takes regions, options and file name from
    /// savedPrms through PushUpSettings.
    /// </summary>
    private void LoadPreferenceFromXMLAndParams([CanBeNull] Byte[] _bytes, TextWriter _logErr)
    {
      string savedCfg = null;
      if (savedPrms != null && savedPrms.ScanParams != null)
        savedCfg = savedPrms.ScanParams.ConfigurationName;

      // Without a configuration name in savedPrms nothing is loaded and the existing state is
      // kept.
      if (string.IsNullOrEmpty(savedCfg)) {
        _logErr.WriteLine("Zero ScanParams on secondary init");
        return;
      }

      try {
        melvania.lib.RSParm.VParams prf = ParamsHelper.LoadPrefsFromByteArray(_modelWrapper.m_FormLogs.logErr, _bytes);
        _preferencesWrapper = new PreferencesWrapper(prf, _logErr);

        Configuration = savedCfg;
        // If modes are already loaded and the stored key is missing, the setter throws and the
        // catch ends the load here.
        CurrentUserMode = _preferencesWrapper.UserMode;

        if (m_Calculator != null)
        {
          Configuration = InitUserModesFromPreferences(savedCfg);
        }

        PreferencesWrapper.SaveConfigByScannerID(Configuration, mConstants.scannerID);
        // Re-applies the stored mode after the rebuild, but only when the key exists, so an
        // unknown key keeps the mode chosen during the rebuild.
        if (!string.IsNullOrEmpty(_preferencesWrapper.UserMode) && m_UserModes.ContainsKey(_preferencesWrapper.UserMode))
          CurrentUserMode = _preferencesWrapper.UserMode;
        DisplaySettings = PreferencesWrapper.GetClientDisplaySettings();
        savedPrms.BatteryWarningTime = PreferencesWrapper.BatteryWarningTime;
      } catch (Exception exc) {
        _logErr.WriteLine("Error in LoadPreferences {0}", exc.Message);
      }
    }

    /// <summary>
    /// Rebuilds all user modes from preferences, each with the preference regions and a resolved
    /// configuration, selects the current mode and the preview mode, and returns the configuration
    /// name resolved for the last key.
    /// </summary>
    public string InitUserModesFromPreferences(string _paramCfg)
    {
      m_CurrentUserMode = PreferencesWrapper.UserMode;

      // Every mode receives this same array instance as its ScanRegions.
      double[] regs = PreferencesWrapper.GetRegionFromPreference();

      var currentConfig = PreferencesWrapper.GetPrefConfigByScannerID(mConstants);
      Dictionary<string, ScanModeParams> loadedModes = PreferencesWrapper.InitUserModesFromPreferences(UserModeKeys);

      m_UserModes = new Dictionary<string, ScanModeParams>();
      for (int i = 0; i < UserModeKeys.Length; i++)
      {
        ScanModeParams val;
        // A missing dictionary or key gets defaults of 30 by 30 density under the current
        // configuration.
        if (loadedModes == null || !loadedModes.TryGetValue(UserModeKeys[i], out val))
        {
          val = new ScanModeParams(){HDens = 30, VDens = 30, IsPreview = false,
            UserModeKey = UserModeKeys[i], ConfigurationName = currentConfig, SavePrecomputedStream = false};
        }

        val = CheckConfiguration(_paramCfg, val, currentConfig);
        // The resolved name becomes the fallback for the next key; with keys Custom, Low, Normal,
        // a Custom mode with no configuration name resolves to _paramCfg or the scanner's
        // configuration, and that result then feeds Low.
        currentConfig = val.ConfigurationName;

        val.ScanRegions = regs;
        m_UserModes.Add(UserModeKeys[i], val);
      }

      // "Preview" is not a user mode key, so it and an empty key fall back to "Normal"; any other
      // unknown key throws at the lookup below.
      if (string.IsNullOrEmpty(CurrentUserMode) || m_CurrentUserMode.Equals("Preview"))
      {
        m_CurrentUserMode = "Normal";
      }

      CurrentModeSettings = ScanModeParams.CloneScanModeParams(CurrentModeSettings, m_UserModes[m_CurrentUserMode]);

      GetPreviewParametersFromPreferences(_paramCfg, currentConfig);
      return currentConfig;
    }

    /// <summary>
    /// Loads the preview mode, or defaults of 4 by 25 density, resolves its configuration, and
    /// rebuilds RegionsPreviewGui from the preview angles so its regions become the preview mode's
    /// ScanRegions.
    /// </summary>
    private void GetPreviewParametersFromPreferences(string _paramCfg, string _curCfg)
    {
      PreviewModeSettings = PreferencesWrapper.InitPreviewModeFromPreferences();
      if (PreviewModeSettings == null) {
        PreviewModeSettings = new ScanModeParams(){HDens = 4, VDens = 25, IsPreview = true, UserModeKey = "Preview",
          ConfigurationName = _curCfg, UserModeName = "Preview", SavePrecomputedStream = false};
      }
      PreviewModeSettings = CheckConfiguration(_paramCfg, PreviewModeSettings, _curCfg);

      RegionsPreviewGui = new RegionsGUISelection();
      RegionsPreviewGui.m_FullVolume = PreferencesWrapper.PreviewFullVolume;
      RegionsPreviewGui.m_HFrom = (decimal)PreferencesWrapper.PreviewPanLeftAngle;
      RegionsPreviewGui.m_HTo = (decimal)PreferencesWrapper.PreviewPanRightAngle;
      RegionsPreviewGui.m_VLow = (decimal)PreferencesWrapper.PreviewMirrorBottomAngle;
      RegionsPreviewGui.m_VHigh = (decimal)PreferencesWrapper.PreviewMirrorTopAngle;
      RegionsPreviewGui.m_Vertical = RegionsGUISelection.VerticalFromFrontBack(PreferencesWrapper.PreviewFrontSector, PreferencesWrapper.PreviewBackSector);
      RegionsPreview = RegionsPreviewGui.GetRegions();

      PreviewModeSettings.ScanRegions = RegionsPreview;
    }

    private ScanModeParams CheckConfiguration(string _paramCfg, ScanModeParams _cont, string _curCfg)
    {
      // Only a null name triggers the fallback; an empty name is passed to SetConfiguration as is.
      if (_cont.ConfigurationName == null) {
        if (!string.IsNullOrEmpty(_paramCfg)) {
          _cont.ConfigurationName = _paramCfg;
        } else {
          _cont.ConfigurationName = _curCfg;
        }
      }
      _cont = SetConfiguration(_cont, _cont.ConfigurationName);
      return _cont;
    }

    /// <summary>
    /// With preview areas set, the preset Sector text stops GenerateSettingsText from describing
    /// the region.
    /// </summary>
    public SettingsTexts GenerateScanSettingsText(
      RegionsGUISelection _reg, ScanModeParams _cont)
    {
      SettingsTexts settingsTexts = new SettingsTexts();
      if (m_zpolygons != null) {
        settingsTexts.Sector = "Preview Areas";
      }
      return GenerateSettingsText(_reg, _cont, settingsTexts);
    }

    /// <summary>
    /// Fills Sector if still empty, then, when a calculator exists, Time and Size from its
    /// estimates; on a failed estimate those two stay unset.
    /// </summary>
    public SettingsTexts GenerateSettingsText(
      RegionsGUISelection _reg, ScanModeParams _cont, SettingsTexts _texts = null)
    {
      if (_texts == null) {
        _texts = new SettingsTexts();
      }
      if (string.IsNullOrEmpty(_texts.Sector)) {
        _texts.Sector = SectorDescriptionString(_reg);
      }
      double cloudSize = 0;
      if (m_Calculator == null)
        return _texts;

      // Overwrites the regions of the caller's mode object with the ones from _reg before
      // estimating.
      _cont.ScanRegions = _reg.GetRegions();
      double time;

      bool ok = GetScanEstimations(_cont, out time, ref cloudSize);
      if (ok) {
        _texts.Time = QuabeVel.PrettyPrint.TimeSec2String(time);
        // Size is shown as 1 plus the estimate in MiB: 2,097,152 bytes gives "3.00 Mb".
        _texts.Size = string.Format("{0:F2} Mb", 1 + (cloudSize / (1024.0 * 1024.0)));
      }

      return _texts;
    }

    /// <summary>
    /// Returns true only when the calculator answered; time is 0 and size keeps its input value
    /// otherwise.
    /// </summary>
    bool GetScanEstimations(ScanModeParams _cont, out double time, ref double size) {
      time = 0;
      if (m_Calculator != null)
      {
        try
        {
          long memory;
          m_Calculator.GetScanEstimations(ref _cont, out time, out memory, out size);
          return true;
        }
        catch (Exception exc)
        {
          // A missing WCF endpoint disables the calculator for all later calls; other exceptions
          // only make this call return false.
          if (exc is System.ServiceModel.EndpointNotFoundException)
            m_Calculator = null;
        }
      }
      
      return false;
    }

    /// <summary>
    /// Asks the calculator to adapt the mode to the named configuration; without a calculator or on
    /// any exception the mode is returned unchanged.
    /// </summary>
    ScanModeParams SetConfiguration(ScanModeParams _cont, String _cfgName) {
      if (m_Calculator != null)
      {
        try
        {
          _cont = m_Calculator.SetConfiguration(_cont, _cfgName);
          return _cont;
        }
        catch (Exception exc)
        {
          if (exc is System.ServiceModel.EndpointNotFoundException)
            m_Calculator = null;
        }
      }

      return _cont;
    }

    /// <summary>
    /// Formats the horizontal range and the vertical range shifted by -90: HFrom 0, HTo 90, VLow
    /// 30, VHigh 150 with both sectors gives "[0º..90º] x [-60º..60º], Both". Any vertical value
    /// other than Both or Front reads "Back".
    /// </summary>
    private string SectorDescriptionString(RegionsGUISelection _reg)
    {
      bool _fv = _reg.m_FullVolume;
      var v1 = _reg.m_VLow;
      var v2 = _reg.m_VHigh;

      string sct;
      if (_fv) {
        sct = "Full volume";
      } else {
        string sVert = "";
        if (_reg.m_Vertical == VerticalAngles.Both) {
          sVert = "Both";
        } else if (_reg.m_Vertical == VerticalAngles.Front) {
          sVert = "Front";
        } else {
          sVert = "Back";
        }
        sct = string.Format("[{0}{2}..{1}{2}] x [{3}{2}..{4}{2}], {5}", _reg.m_HFrom, _reg.m_HTo, 'º', v1 - 90, v2 - 90, sVert);
      }
      return sct;
    }

    /// <summary>
    /// Stores _mode under _modeName and in savedPrms, while the main regions are written onto
    /// CurrentModeSettings rather than onto _mode.
    /// </summary>
    public void SyncDownModeSettings(string _modeName, ScanModeParams _mode)
    {
      CurrentModeSettings.ScanRegions = m_RegionsD;
      m_UserModes[_modeName] = _mode;
      savedPrms.ScanParams = _mode;
    }

    public void SyncDownPreviewModeSettings()
    {
      PreviewModeSettings.ScanRegions = m_RegionsPreview;

      PreferencesWrapper.SavePreviewModeToPreferences(m_PreviewModeSettings);
    }

    public void SavePreviewModeToPreferences(ScanModeParams _prev)
    {
      PreferencesWrapper.SavePreviewModeToPreferences(_prev);
    }

    /// <summary>
    /// Order matters: all preference writes happen before UpdatePreferences and before the XmlPrefs
    /// snapshot, so both carry the final values, and parameters are pushed to the model last.
    /// </summary>
    public void SyncDownOptions()
    {
      if (doSyncDown) {
        bool fv = RegionsGui.m_FullVolume;
        _modelWrapper._spcFormManager.m_ucScanParameters.m_ucScanModes.ml_FOVSector.Text = GetSectorLine(fv);

        savedPrms.SecondaryOptions = m_ScanOptions;

        CurrentModeSettings.ConfigurationName = Configuration;

        SyncDownRegion();

        PreferencesWrapper.SaveCameraParamsPreferences(m_CameraParams);
        // Copies the battery time from the model's own scan data, not from this object's
        // savedPrms.
        PreferencesWrapper.BatteryWarningTime = _modelWrapper.m_scanData.savedPrms.BatteryWarningTime;

        SyncDownPreviewRegion();
        PreferencesWrapper.SaveUserModesToPreferences(m_UserModes);

        PreferencesWrapper.SetSecondaryOptions(m_ScanOptions);
        PreferencesWrapper.SetCameraParamsPreferences(m_CameraParams);

        savedPrms.SecondaryOptions = m_ScanOptions;
        savedPrms.CameraOptions = m_CameraParams;
        savedPrms.ScanParams = CurrentModeSettings;
        UpdatePreferences();
        savedPrms.XmlPrefs = PreferencesWrapper.SavePreferencesToBytes();

        PushParametersToModel();
      }
    }
    
    /// <summary>
    /// Writes the main region to preferences as full-volume flag, pan and mirror angles and
    /// front/back sectors, then puts RegionsD on the current mode and on savedPrms.ScanParams,
    /// which must be non-null.
    /// </summary>
    public void SyncDownRegion() {
        // main
        bool _fv = RegionsGui.m_FullVolume;
        PreferencesWrapper.FullVolume = _fv;

        if (!_fv) {
          bool Front, Back;
          double[] a = ZPolygon.ToSector(RegionsD, out Front, out Back);
          // ToSector returns null for a region that is no plain sector; the stored angles then
          // stay as they were while the front and back flags are still written.
          if (a != null) {
            PreferencesWrapper.PanRightAngle = a[1];
            PreferencesWrapper.PanLeftAngle = a[0];
            PreferencesWrapper.MirrorBottomAngle = a[2];
            PreferencesWrapper.MirrorTopAngle = a[3];
          }
          PreferencesWrapper.ScanFrontSector = Front;
          PreferencesWrapper.ScanBackSector = Back;
        }
        CurrentModeSettings.ScanRegions = RegionsD;
        savedPrms.ScanParams.ScanRegions = RegionsD;
    }

    /// <summary>
    /// Preview counterpart of SyncDownRegion; it writes the Preview* preference values and updates
    /// only PreviewModeSettings.
    /// </summary>
    public void SyncDownPreviewRegion() {
      // preview
      bool _fv = RegionsPreviewGui.m_FullVolume;
      PreferencesWrapper.PreviewFullVolume = _fv;

      if (!_fv) {
        bool Front, Back;
        double[] a = ZPolygon.ToSector(RegionsPreview, out Front, out Back);
        if (a != null) {
          PreferencesWrapper.PreviewPanRightAngle = a[1];
          PreferencesWrapper.PreviewPanLeftAngle = a[0];
          PreferencesWrapper.PreviewMirrorBottomAngle = a[2];
          PreferencesWrapper.PreviewMirrorTopAngle = a[3];
        }
        PreferencesWrapper.PreviewFrontSector = Front;
        PreferencesWrapper.PreviewBackSector = Back;
      }

      PreviewModeSettings.ScanRegions = RegionsPreview;
    }

    public ScanModeParams GetPreviewConfiguration() {
      return PreviewModeSettings;
    }

    public void PushUserMode() {
      PreferencesWrapper.UserMode = CurrentUserMode;
    }

    /// <summary>
    /// Unlike UpdatePreferences, this goes through the model's save call, passing null as its
    /// second argument.
    /// </summary>
    public void SavePreferences() {
      Byte[] by = PreferencesWrapper.SavePreferencesToBytes();
      _modelWrapper.SavePreferences(by, null);
    }

    private void _PushPreferencesToModel()
    {
      try {
        Byte[] by = PreferencesWrapper.SavePreferencesToBytes();
        _modelWrapper.PushPreferencesToModel(by);
      } catch (Exception exc) {
        _modelWrapper.m_FormLogs.logErr.WriteLine("Exception in _PushPreferencesToModel {0}", exc.Message);
      }
    }

    /// <summary>
    /// Called on the form manager's main thread, the push runs on a new thread and this returns
    /// without waiting; from any other thread it runs inline. Failures are logged, not thrown.
    /// </summary>
    public void PushPreferencesToModel()
    {
      if (_modelWrapper._spcFormManager.MainThread == Thread.CurrentThread) {
        Thread t = new Thread(_PushPreferencesToModel);
        t.Start();
      } else {
        _PushPreferencesToModel();
      }
    }

    public void PushParametersToModel()
    {
      if (_modelWrapper._spcFormManager.MainThread == Thread.CurrentThread) {
        Thread t = new Thread(_PushParametersToModel);
        t.Start();
      } else {
        _PushParametersToModel();
      }
    }

    /// <summary>
    /// Errors are logged to the form logs; none reach the caller.
    /// </summary>
    public void _PushParametersToModel()
    {
      try {
        _modelWrapper.PushParametersToModel();
      } catch (Exception exc) {
        _modelWrapper.m_FormLogs.logErr.WriteLine("Exception in _PushPreferencesToModel {0}", exc.Message);
      }
    }

    /// <summary>
    /// Serializes the current preferences and hands the bytes to the model synchronously;
    /// exceptions propagate to the caller.
    /// </summary>
    public void UpdatePreferences()
    {
      Byte[] by = PreferencesWrapper.SavePreferencesToBytes();
      _modelWrapper.UpdatePreferences(by);
    }

    public Byte[] GetPreferences()
    {
      return PreferencesWrapper.SavePreferencesToBytes();
    }

    /// <summary>
    /// Null until a load has created the wrapper; members reading it before then throw
    /// NullReferenceException.
    /// </summary>
    public PreferencesWrapper PreferencesWrapper
    {
      get { return _preferencesWrapper; }
    }
    /// <summary>
    /// Builds RegionsD from edge values typed into the GUI and writes the corrected edges back
    /// through the ref parameters. _control picks which edge gives way when two edges cross.
    /// </summary>
    public void UpdateRegions(int _control, ref double _left, ref double _right, bool _fv, ref double _btm, ref double _top, bool _front = true, bool _back=true)
    {
      // swap edges if the region disappears
      if (_right <= _left) {
        // With left 100 and right 80, _control 1 moves left to 79; any other value moves right to
        // 101.
        if (_control == 1) {
          _left = _right - 1;
        } else {
          _right = _left + 1;
        }
      }

      if (_top <= _btm) {
        // Same rule vertically: _control 3 moves the bottom to one below the top, any other value
        // moves the top to one above the bottom.
        if (_control == 3) {
          _btm = _top - 1;
        } else {
          _top = _btm + 1;
        }
      }

      // Vertical angles are clamped to 0..180; horizontal ones are not.
      _top = Math.Max(0.0, Math.Min(180.0, _top));
      _btm = Math.Max(0.0, Math.Min(180.0, _btm));

      // Full volume uses only the vertical limits; the horizontal edges and the front/back flags
      // are ignored.
      if (_fv)
        RegionsD = ZPolygon.FromFullVolume(_btm, _top).ToArray();
      else
        RegionsD = ZPolygon.From2DSector(_left, _right, _btm, _top, _front, _back).ToArray();
      CurrentModeSettings.ScanRegions = RegionsD;
      if (doSyncDown) {
        savedPrms.ScanParams = CurrentModeSettings;
        UpdatePreferences();
        PushParametersToModel();
      }
    }

    public void ResetModeSettings()
    {
      // Throws KeyNotFoundException when modes are not loaded or the current key is missing.
      CurrentModeSettings = ScanModeParams.CloneScanModeParams(CurrentModeSettings, m_UserModes[m_CurrentUserMode]);
    }

    internal void GetDensityData(string mode, out double hd, out double vd, out string name)
    {
      // Any failure, such as a key not in m_UserModes, yields 24 by 24 density with the key itself
      // as name.
      try {
        var pmp = m_UserModes[mode];
        hd = pmp.HDens;
        vd = pmp.VDens;
        name = pmp.UserModeName;
      } catch {
        hd = vd = 24;
        name = mode;
      }
    }
    internal void GetPreviewDensityData(out double hd, out double vd, out string name)
    {
      // A null preview mode throws here and falls back to 7 by 24 density.
      try {
        var pmp = m_PreviewModeSettings;
        hd = pmp.HDens;
        vd = pmp.VDens;
        name = "Preview";
      } catch {
        hd = 7;
        vd = 24;
        name = "Preview";
      }
    }

    public IScannerCalculator GetCalculator()
    {
      return m_Calculator;
    }
    public void SetCalculator(IScannerCalculator _calc)
    {
      m_Calculator = _calc;
    }

    public bool HasAreas { get {
      return !(m_zpolygons == null);
    }}
    public double[] Area { set {
      m_zpolygons = value;
    }}

    /// <summary>
    /// Re-applies the current configuration through the calculator so the densities it returns
    /// replace both the current mode and savedPrms.ScanParams.
    /// </summary>
    internal void UpdateHVDens()
    {
      if (m_Calculator == null)
        return;
      ScanModeParams cont = CurrentModeSettings;
      cont = SetConfiguration(cont, cont.ConfigurationName);
      CurrentModeSettings = cont;
      savedPrms.ScanParams = cont;
    }

    /// <summary>
    /// The _fv argument, not RegionsD, decides whether "Full volume" is returned. A sector reads
    /// "Both" with front and back, "Front" with front only, and "Back" whenever front is false; a
    /// region ToSector cannot express reads "Irregular".
    /// </summary>
    internal string GetSectorLine(bool _fv)
    {
      if (m_zpolygons != null) {
        return "Preview Areas";
      }

      double btm, top;
      bool fv = ZPolygon.IsFullVolume(RegionsD, out btm, out top);
      if (_fv) {
        return "Full volume";
      } else {
        bool front, back;
        var reg = ZPolygon.ToSector(RegionsD, out front, out back);
        if (reg != null)
          return string.Format("[{0}{2}..{1}{2}] x [{3}{2}..{4}{2}], {5}",
              reg[0], reg[1], 'º', reg[2] - 90, reg[3] - 90, front ? (back ? "Both" : "Front") : "Back");
        else
          return "Irregular";
      }
    }

    internal string GetPreviewSectorLine(bool _fv)
    {
      return RegionsPreviewGui.GetSectorLine(_fv);
    }

    /// <summary>
    /// Single-bit flags combined by CompareParameters; Invalid marks a set it could not compare.
    /// </summary>
    [Flags]
    public enum ParamsChanges
    {
      None = 0,
      ScanFileName = 1,
      Region = 2,
      Density = 4,
      ScanMode = 8,
      Secondary = 16,
      Invalid = 4096
    };

    /// <summary>
    /// Does nothing without a model; creates a calculator only if none is set, so one supplied
    /// through SetCalculator is kept.
    /// </summary>
    public void FillScannerNonVolatileDetails()
    {
      try {
        if (!_modelWrapper.HasModel)
          return;
        mConstants = _modelWrapper.GetScannerConstants();
        if (m_Calculator == null) {
          m_Calculator = _modelWrapper.CreateCalculator();
        }
      } catch (Exception exc) {
        _modelWrapper.m_FormLogs.logErr.WriteLine("Exception in FillScannerdetails {0}", exc.Message);
      }
    }
    /// <summary>
    /// Full load from the preference bytes in _params, then copies the loaded state back into
    /// _params through PushDownSettings.
    /// </summary>
    public void SyncUpFromPreferences(TorsaraParams _params)
    {
      try {
        savedPrms = _params;
        LoadPreferenceFromXML(_params.XmlPrefs, _modelWrapper.m_FormLogs.logErr);
        PushDownSettings();
      } catch (Exception exc) {
        _modelWrapper.m_FormLogs.logErr.WriteLine("Exception in SyncUpFromPreferences {0}", exc.Message);
      }
    }

    /// <summary>
    /// Loads only configuration and modes from the preferences, then takes regions, options, camera
    /// and file name from _params through PushUpSettings.
    /// </summary>
    public void SyncUpFromParamsAndPrefs(TorsaraParams _params)
    {
      try {
        savedPrms = _params;
        LoadPreferenceFromXMLAndParams(_params.XmlPrefs, _modelWrapper.m_FormLogs.logErr);
        PushUpSettings();
      } catch (Exception exc) {
        _modelWrapper.m_FormLogs.logErr.WriteLine("Exception in SyncUpFromPreferences {0}", exc.Message);
      }
    }

    private void PushDownSettings()
    {
      savedPrms.SecondaryOptions = m_ScanOptions;
      savedPrms.CameraOptions = m_CameraParams;
      // The regions are written into the old ScanParams object before it is replaced by
      // CurrentModeSettings.
      if (savedPrms.ScanParams != null)
        savedPrms.ScanParams.ScanRegions = RegionsD;
      savedPrms.ScanParams = CurrentModeSettings;
      savedPrms.ScanFileName = ScanFileName;
    }
    private void PushUpSettings()
    {
      m_ScanOptions = savedPrms.SecondaryOptions;
      m_CameraParams = savedPrms.CameraOptions;
      // Throws when savedPrms.ScanParams is null; the SyncUp caller logs it.
      RegionsD = savedPrms.ScanParams.ScanRegions;
      CurrentModeSettings = savedPrms.ScanParams;
      ScanFileName = savedPrms.ScanFileName;
    }

    /// <summary>
    /// Any null ScanParams or region array returns Invalid alone. Otherwise flags are combined:
    /// differing regions and file names give Region | ScanFileName, value 3.
    /// </summary>
    public static ParamsChanges CompareParameters([NotNull] TorsaraParams _p1, [NotNull] TorsaraParams _p2)
    {
      ParamsChanges result = ParamsChanges.None;

      if (_p1.ScanParams == null || _p2.ScanParams == null)
        return ParamsChanges.Invalid;
      if (_p1.ScanParams.ScanRegions == null || _p2.ScanParams.ScanRegions == null)
        return ParamsChanges.Invalid;

      // SequenceEqual compares the region arrays element by element, unlike the reference
      // comparison in UpdateRegions.
      if (!_p1.ScanParams.ScanRegions.SequenceEqual(_p2.ScanParams.ScanRegions))
        result |= ParamsChanges.Region;
      if (!EqualTo(_p1.ScanParams, _p2.ScanParams))
        result |= ParamsChanges.ScanMode;
      if (!EqualTo(_p1.SecondaryOptions, _p2.SecondaryOptions))
        result |= ParamsChanges.Secondary;
      // Two null file names count as equal; exactly one null counts as a change.
      if (_p1.ScanFileName != null) {
        if (!_p1.ScanFileName.Equals(_p2.ScanFileName))
          result |= ParamsChanges.ScanFileName;
      } else if (_p2.ScanFileName != null) {
        result |= ParamsChanges.ScanFileName;
      }

      return result;
    }

    /// <summary>
    /// Compares the public properties of the static type TI, not of the runtime type, with Equals;
    /// two nulls match, one null differs. For instance properties obj1 and obj2 must be non-null,
    /// since GetValue on a null target throws.
    /// </summary>
    public static bool EqualTo<TI>(TI obj1, TI obj2)
    {
      Type t = typeof(TI);
      var props = t.GetProperties();
      foreach (var prop in props) {
        var objVal = prop.GetValue(obj1, null);
        var objToVal = prop.GetValue(obj2, null);
        if (null == objVal || null == objToVal)
        {
          if (objToVal == objVal)
            continue;
          return false;
        }
        if (!prop.PropertyType.IsByRef && !objVal.Equals(objToVal))
          return false;
      }
      return true;
    }
  }
}

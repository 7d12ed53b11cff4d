/*
 * Holds the scan setup behind the scan-parameters GUI: the selected configuration, per-user-mode
 * and preview scan parameters, scan and preview regions, secondary options and camera parameters.
 * Values flow up from a TorsaraParams object, whose XML preferences are parsed into a
 * PreferencesWrapper and copied into fields, and flow back down through the SyncDown and Update
 * methods. Those methods write the preferences, refresh savedPrms, serialise the preferences to
 * bytes and push everything to the model, on a new thread when called from the form's main thread.
 * An optional IScannerCalculator resolves configurations and estimates scan time and size; an
 * EndpointNotFoundException sets it to null, so later calls skip it. A SyncUp method must run
 * first, since it sets savedPrms and creates the preferences wrapper that many other members
 * dereference.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.ServiceModel;
using ICaldeLio;
using JetBrains.Annotations;
using melvania.lib.RSParm;
using norlania.lib.math.scan;
using norlania.valsato.ispc;
using melvania.lib.Interfaces;
using QuabeVel;
using norlania.valsato.registry;

namespace SPCViews
{
    public class GUIScanParameters
    {
        /// <summary>
        /// Region selection for the main scan (full volume flag, pan and mirror angle bounds,
        /// hemisphere); RegionsPreviewGui holds the same for the preview scan.
        /// </summary>
        private RegionsGUISelection m_RegionsGUI = new RegionsGUISelection();
        private RegionsGUISelection m_RegionsPreviewGUI = new RegionsGUISelection();
        /// <summary>
        /// When false, SyncDownOptions does nothing, and the region update methods only store
        /// values locally without touching savedPrms or the model.
        /// </summary>
        public bool doSyncDown = true;
        private string _selectedConfigurationName = "";

        /// <summary>
        /// Placeholder constants with scanner ID -1 until FillScannerNonVolatileDetails replaces
        /// them with values from the model.
        /// </summary>
        public ScannerConstants mConstants = new ScannerConstants { scannerID = -1, ScannerConfigs = null, DefaultScannerConfig = "", ParkingPositionSpecified = false, CameraSupported = false };

        public string m_CurrentUserMode;

        /// <summary>
        /// Keyed by UserModeKeys and rebuilt by InitUserModesFromPreferences; the CurrentUserMode
        /// setter only applies a mode once this dictionary is non-empty.
        /// </summary>
        [NotNull]
        public Dictionary<string, ScanModeParams> m_UserModes = new Dictionary<string, ScanModeParams>();

        /// <summary>
        /// Order matters: InitUserModesFromPreferences walks these keys in turn, and the
        /// configuration resolved for one key becomes the fallback for the next.
        /// </summary>
        [NotNull]
        public readonly string[] UserModeKeys = new[] { "Custom", "Low", "Normal" };

        /// <summary>
        /// Start as empty arrays rather than null; the UpdateRegions methods replace them
        /// wholesale.
        /// </summary>
        private double[] m_RegionsD = new double[0];
        private double[] m_RegionsPreview = new double[0];

        private ScanModeParams m_CurrentModeSettings;

        private ScanModeParams m_PreviewModeSettings;

        /// <summary>
        /// Set through Area; when non-null, the sector texts read "Preview Areas" instead of
        /// describing a region.
        /// </summary>
        public double[] m_zpolygons;
        public IScannerCalculator m_Calculator;
        public ScanOptions m_ScanOptions;
        public CameraParams m_CameraParams;
        PreferencesWrapper _preferencesWrapper;
        public ClientDisplaySettings DisplaySettings;

        public ModelWrapper _modelWrapper;

        /// <summary>
        /// Parameter object shared with the model; assigned by the SyncUp methods and rewritten by
        /// most sync-down paths, which dereference it without a null check.
        /// </summary>
        public TorsaraParams savedPrms;

        /// <summary>
        /// Only stores the wrapper and a default CameraParams; PreferencesWrapper stays null until
        /// a SyncUp call loads preferences, so Configuration and the sync methods fail before then.
        /// </summary>
        public GUIScanParameters(ModelWrapper _wrapper)
        {
            _modelWrapper = _wrapper;
            m_CameraParams = new CameraParams();
        }

        /// <summary>
        /// Full load: picks the configuration, optionally rebuilds user modes through the
        /// calculator, then reads file name, options, camera, regions and display settings from the
        /// preferences. Any exception is logged and swallowed, so the fields loaded before the
        /// failing step keep their new values and the rest keep their old ones.
        /// </summary>
        private void LoadPreferenceFromXML(byte[] _bytes, TextWriter _logErr)
        {
            string prefCfg = null;
            // Read before the preferences are parsed so that a configuration already in savedPrms
            // wins over the one stored per scanner ID.
            if (savedPrms != null && savedPrms.ScanParams != null) prefCfg = savedPrms.ScanParams.ConfigurationName;
            try
            {
                VParams _loaded = ParamsHelper.LoadPrefsFromByteArray(_modelWrapper.m_FormLogs.logErr, _bytes);
                _preferencesWrapper = new PreferencesWrapper(_loaded, _logErr);
                // The Configuration setter writes into PreferencesWrapper, so the wrapper must be
                // built on the line above first.
                if (!string.IsNullOrEmpty(prefCfg)) { Configuration = prefCfg; }
                else
                {
                    Configuration = PreferencesWrapper.GetPrefConfigByScannerID(mConstants);
                }

                if (m_Calculator != null)
                {
                    // With a calculator, the name resolved while building user modes replaces the
                    // one chosen above.
                    Configuration = InitUserModesFromPreferences(prefCfg);
                }
                PreferencesWrapper.SaveConfigByScannerID(Configuration, mConstants.scannerID);

                ScanFileName = PreferencesWrapper.ScanFileName;
                // The scan directory follows the folder of the stored scan file name, except when
                // the model wrapper reports it is embedded.
                if (!_modelWrapper.IsEmbedded()) _modelWrapper.SetScanDirectory(Path.GetDirectoryName(ScanFileName));

                m_ScanOptions = PreferencesWrapper.LoadScanOptionsPreferences();
                m_CameraParams = PreferencesWrapper.LoadCameraParamsPreferences();
                m_RegionsD = PreferencesWrapper.GetRegionFromPreference();
                DisplaySettings = PreferencesWrapper.GetClientDisplaySettings();
                // Fill the GUI selectors from the stored angles; m_RegionsD was loaded separately
                // from the stored region array, so the two are not derived from each other here.
                GetScanRegion();
                GetPreviewRegion();

                savedPrms.BatteryWarningTime = PreferencesWrapper.BatteryWarningTime;
            }
            catch (Exception er)
            {
                _logErr.WriteLine("Error in LoadPreferences {0}", er.Message);
            }
        }

        /// <summary>
        /// Converts the stored double angles to decimal for the selector, and merges the front and
        /// back flags into one vertical choice.
        /// </summary>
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
        /// Secondary load: requires savedPrms to already name a configuration, and otherwise logs
        /// and returns without touching the preferences. Unlike LoadPreferenceFromXML, it reads no
        /// file name, options, camera or regions; those come from savedPrms through PushUpSettings.
        /// </summary>
        private void LoadPreferenceFromXMLAndParams(byte[] _bytes, TextWriter _logErr)
        {
            string prefCfg = null;
            if (savedPrms != null && savedPrms.ScanParams != null) prefCfg = savedPrms.ScanParams.ConfigurationName;
            if (string.IsNullOrEmpty(prefCfg))
            {
                _logErr.WriteLine("Zero ScanParams on secondary init");
                return;
            }
            try
            {
                VParams _loaded = ParamsHelper.LoadPrefsFromByteArray(_modelWrapper.m_FormLogs.logErr, _bytes);
                _preferencesWrapper = new PreferencesWrapper(_loaded, _logErr);
                Configuration = prefCfg;
                // Setting the mode before the rebuild applies it against any user modes already
                // loaded.
                CurrentUserMode = _preferencesWrapper.UserMode;
                if (m_Calculator != null)
                {
                    Configuration = InitUserModesFromPreferences(prefCfg);
                }
                PreferencesWrapper.SaveConfigByScannerID(Configuration, mConstants.scannerID);
                // Applied again after the optional rebuild so CurrentModeSettings comes from
                // whatever m_UserModes holds now; without a calculator the rebuild is skipped and
                // the old dictionary is used.
                CurrentUserMode = _preferencesWrapper.UserMode;
                DisplaySettings = PreferencesWrapper.GetClientDisplaySettings();

                savedPrms.BatteryWarningTime = PreferencesWrapper.BatteryWarningTime;
            }
            catch (Exception er)
            {
                _logErr.WriteLine("Error in LoadPreferences {0}", er.Message);
            }
        }

        /// <summary>
        /// Rebuilds m_UserModes from the stored modes, filling gaps with defaults, resolving each
        /// mode's configuration, then selects the current mode and rebuilds the preview settings.
        /// Returns the last configuration name resolved, which the preview also uses.
        /// </summary>
        public string InitUserModesFromPreferences([CanBeNull] string _paramCfg)
        {
            CurrentUserMode = PreferencesWrapper.UserMode;
            var regions = PreferencesWrapper.GetRegionFromPreference();
            var cs1 = PreferencesWrapper.GetPrefConfigByScannerID(mConstants);
            var userModes1 = PreferencesWrapper.InitUserModesFromPreferences(UserModeKeys);
            m_UserModes = new Dictionary<string, ScanModeParams>();
            for (int i = 0; i < UserModeKeys.Length; i++)
            {
                ScanModeParams cont;
                if (userModes1 == null || !userModes1.TryGetValue(UserModeKeys[i], out cont))
                {
                    // Default for a mode missing from preferences: 30 by 30 densities with the
                    // configuration found by scanner ID.
                    cont = new ScanModeParams { HDens = 30, VDens = 30, IsPreview = false, UserModeKey = UserModeKeys[i], ConfigurationName = cs1, SavePrecomputedStream = false };
                }
                cont = CheckConfiguration(_paramCfg, cont, cs1);
                // The resolved name carries forward: if "Custom" resolves to configuration X, X
                // becomes the fallback passed for "Low", and so on.
                cs1 = cont.ConfigurationName;
                // Every mode gets the same region array instance, so changing its elements through
                // one mode affects all of them.
                cont.ScanRegions = regions;
                m_UserModes.Add(UserModeKeys[i], cont);
            }

            // There is no "Preview" entry in m_UserModes, so both an empty mode and "Preview" fall
            // back to "Normal".
            if (string.IsNullOrEmpty(CurrentUserMode) || m_CurrentUserMode.Equals("Preview"))
            {
                m_CurrentUserMode = "Normal";
            }

            CurrentModeSettings = ScanModeParams.CloneScanModeParams(CurrentModeSettings, m_UserModes[m_CurrentUserMode]);

            GetPreviewParametersFromPreferences(_paramCfg, cs1);
            return cs1;
        }

        /// <summary>
        /// Loads preview parameters, defaulting to 4 by 25 densities, then rebuilds the preview
        /// selector from the stored preview angles and derives RegionsPreview from it, unlike the
        /// main modes, which take the stored region array directly.
        /// </summary>
        private void GetPreviewParametersFromPreferences(string _paramCfg, string _curCfg)
        {
            PreviewModeSettings = PreferencesWrapper.InitPreviewModeFromPreferences();
            if (PreviewModeSettings == null)
            {
                PreviewModeSettings = new ScanModeParams
                {
                    HDens = 4,
                    VDens = 25,
                    IsPreview = true,
                    UserModeKey = "Preview",
                    ConfigurationName = _curCfg,
                    UserModeName = "Preview",
                    SavePrecomputedStream = false,
                };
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

        /// <summary>
        /// Only a null configuration name is filled in: a non-empty _paramCfg is preferred over
        /// _curCfg, and an empty string is kept as it is. The result then goes through the
        /// calculator.
        /// </summary>
        private ScanModeParams CheckConfiguration(string _paramCfg, ScanModeParams _cont, string _curCfg)
        {
            if (_cont.ConfigurationName == null)
            {
                if (!string.IsNullOrEmpty(_paramCfg))
                {
                    _cont.ConfigurationName = _paramCfg;
                }
                else
                {
                    _cont.ConfigurationName = _curCfg;
                }
            }
            _cont = SetConfiguration(_cont, _cont.ConfigurationName);
            return _cont;
        }

        /// <summary>
        /// Presetting the sector text makes GenerateSettingsText keep "Preview Areas" instead of
        /// describing _reg.
        /// </summary>
        public SettingsTexts GenerateScanSettingsText(RegionsGUISelection _reg, ScanModeParams _cont)
        {
            var stx = new SettingsTexts();
            if (m_zpolygons != null)
            {
                stx.Sector = "Preview Areas";
            }
            return GenerateSettingsText(_reg, _cont, stx);
        }

        /// <summary>
        /// The sector is always filled in when empty; time and size are filled only when a
        /// calculator exists and the estimate succeeds, otherwise they keep their previous values.
        /// _cont.ScanRegions is overwritten with the regions of _reg as a side effect.
        /// </summary>
        public SettingsTexts GenerateSettingsText([NotNull] RegionsGUISelection _reg, [NotNull] ScanModeParams _cont, [CanBeNull] SettingsTexts _texts = null)
        {
            if (_texts == null)
            {
                _texts = new SettingsTexts();
            }

            if (String.IsNullOrEmpty(_texts.Sector))
            {
                _texts.Sector = SectorDescriptionString(_reg);
            }

            double time = 0;
            double sizelog = 0;
            if (m_Calculator == null) return _texts;

            _cont.ScanRegions = _reg.GetRegions();
            bool gotEstimations = GetScanEstimations(_cont, out time, ref sizelog);

            if (gotEstimations)
            {
                _texts.Time = QuabeVel.PrettyPrint.TimeSec2String(time);
                // Converts bytes to MiB and adds one: 5,242,880 bytes gives 5 + 1, shown as "6.00
                // Mb"; the decimal separator follows the current culture.
                _texts.Size = String.Format("{0:F2} Mb", ((sizelog / 1048576.0) + 1));
            }
            return _texts;
        }

        /// <summary>
        /// Returns true only when the calculator call completes. Any exception yields false with
        /// time left at 0 and size unchanged; an EndpointNotFoundException also drops the
        /// calculator for every later call.
        /// </summary>
        private bool GetScanEstimations(ScanModeParams _cont, out double time, ref double size)
        {
            time = 0;
            if (m_Calculator != null)
            {
                try
                {
                    long dummySize;
                    // The ref applies to the local parameter only, so a replacement object from
                    // the calculator does not reach the caller's reference.
                    m_Calculator.GetScanEstimations(ref _cont, out time, out dummySize, out size);
                    return true;
                }
                catch (Exception e)
                {
                    if (e is EndpointNotFoundException)
                        m_Calculator = null;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the calculator's adjusted parameters, or the input unchanged when there is no
        /// calculator or the call throws.
        /// </summary>
        private ScanModeParams SetConfiguration([NotNull] ScanModeParams _cont, [NotNull] string _cfgName)
        {
            
            if (m_Calculator != null)
            {
                try
                {
                    _cont = m_Calculator.SetConfiguration(_cont, _cfgName);
                    return _cont;
                }
                catch (Exception e)
                {
                    if (e is EndpointNotFoundException)
                        m_Calculator = null;
                }
            }
            return _cont;
        }

        /// <summary>
        /// Example: HFrom -30, HTo 30, VLow 60, VHigh 120, FrontAndBack gives "[-30º..30º] x
        /// [-30º..30º], Both". Vertical bounds are shifted down by 90, and any vertical value other
        /// than FrontAndBack or Front reads "Back".
        /// </summary>
        private string SectorDescriptionString(RegionsGUISelection _reg)
        {
            string horiz;
            decimal VLow, VHigh;
            bool full = _reg.m_FullVolume; VLow = _reg.m_VLow; VHigh = _reg.m_VHigh;
            if (full)
                horiz = "Full volume";
            else
            {
                string hemis = "";
                if (_reg.m_Vertical == VerticalAngles.FrontAndBack) hemis = "Both";
                else if (_reg.m_Vertical == VerticalAngles.Front) hemis = "Front";
                else hemis = "Back";
                horiz = String.Format("[{0}{2}..{1}{2}] x [{3}{2}..{4}{2}], {5}", _reg.m_HFrom, _reg.m_HTo, '\u00BA', VLow - 90, VHigh - 90, hemis);
            }
            return horiz;
        }

        /// <summary>
        /// Stores _mode under _modeName, adding the key if missing, and makes it
        /// savedPrms.ScanParams; nothing is written to preferences or pushed to the model here.
        /// </summary>
        public void SyncDownModeSettings(string _modeName, ScanModeParams _mode)
        {
            CurrentModeSettings.ScanRegions = m_RegionsD;

            m_UserModes[_modeName] = _mode;
            savedPrms.ScanParams = _mode;
        }

        /// <summary>
        /// Writes the preview settings, with the current preview regions, into the preferences
        /// wrapper only; they are serialised by a later save or update.
        /// </summary>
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
        /// Main write-back path: updates the sector label, writes regions, camera, battery time,
        /// user modes and options into the preferences, refreshes savedPrms, sends the serialised
        /// preferences to the model, keeps the same bytes in savedPrms.XmlPrefs, and pushes the
        /// parameters.
        /// </summary>
        public void SyncDownOptions()
        {
            if (doSyncDown)
            {
                bool fullv = RegionsGui.m_FullVolume;

                _modelWrapper._spcFormManager.m_ucScanParameters.m_ucScanModes.ml_FOVSector.Text = GetSectorLine(fullv);
                savedPrms.SecondaryOptions = m_ScanOptions;
                CurrentModeSettings.ConfigurationName = Configuration;

                SyncDownRegion();
                PreferencesWrapper.SaveCameraParamsPreferences(m_CameraParams);
                // Battery time is taken from the model wrapper's scan data rather than from this
                // object's savedPrms.
                PreferencesWrapper.BatteryWarningTime = _modelWrapper.m_scanData.savedPrms.BatteryWarningTime;
                SyncDownPreviewRegion();

                PreferencesWrapper.SaveUserModesToPreferences(m_UserModes);
                PreferencesWrapper.SetSecondaryOptions(m_ScanOptions);
                PreferencesWrapper.SetCameraParamsPreferences(m_CameraParams);

                savedPrms.SecondaryOptions = m_ScanOptions;
                savedPrms.CameraOptions = m_CameraParams;
                // Assigned after SyncDownRegion so the parameters sent carry the current regions.
                savedPrms.ScanParams = CurrentModeSettings;
                UpdatePreferences();
                // Serialised after every preference write above, so the stored bytes include them.
                savedPrms.XmlPrefs = PreferencesWrapper.SavePreferencesToBytes();
                PushParametersToModel();
            }
        }



        /// <summary>
        /// When not full volume, converts the region polygon back to sector angles; if ToSector
        /// returns null, the stored angles keep their old values while the front and back flags are
        /// still overwritten. Requires savedPrms.ScanParams to be non-null.
        /// </summary>
        public void SyncDownRegion()
        {
            bool fullv = RegionsGui.m_FullVolume;
            PreferencesWrapper.FullVolume = fullv;
            if (!fullv)
            {
                bool isfront, isback;
                var sector = ZPolygon.ToSector(RegionsD, out isfront, out isback);
                if (sector != null)
                {
                    // Sector layout, also used by GetSectorLine: [0] pan left, [1] pan right, [2]
                    // mirror bottom, [3] mirror top.
                    PreferencesWrapper.PanRightAngle = sector[1];
                    PreferencesWrapper.PanLeftAngle = sector[0];
                    PreferencesWrapper.MirrorBottomAngle = sector[2];
                    PreferencesWrapper.MirrorTopAngle = sector[3];
                }
                PreferencesWrapper.ScanFrontSector = isfront;
                PreferencesWrapper.ScanBackSector = isback;
            }
            CurrentModeSettings.ScanRegions = RegionsD;
            savedPrms.ScanParams.ScanRegions = RegionsD;
        }

        /// <summary>
        /// Preview counterpart of SyncDownRegion; it leaves savedPrms untouched.
        /// </summary>
        public void SyncDownPreviewRegion()
        {
            bool fullv = RegionsPreviewGui.m_FullVolume;
            PreferencesWrapper.PreviewFullVolume = fullv;
            if (!fullv)
            {
                bool isfront, isback;
                var sector = ZPolygon.ToSector(RegionsPreview, out isfront, out isback);
                if (sector != null)
                {
                    PreferencesWrapper.PreviewPanRightAngle = sector[1];
                    PreferencesWrapper.PreviewPanLeftAngle = sector[0];
                    PreferencesWrapper.PreviewMirrorBottomAngle = sector[2];
                    PreferencesWrapper.PreviewMirrorTopAngle = sector[3];
                }
                PreferencesWrapper.PreviewFrontSector = isfront;
                PreferencesWrapper.PreviewBackSector = isback;
            }
            PreviewModeSettings.ScanRegions = RegionsPreview;
        }

        public ScanModeParams GetPreviewConfiguration()
        {
            return PreviewModeSettings;
        }

        /// <summary>
        /// Only updates the wrapper; the mode is persisted by a later serialisation.
        /// </summary>
        public void PushUserMode()
        {
            PreferencesWrapper.UserMode = CurrentUserMode;
        }

        public void SavePreferences()
        {
            var prefbytes = PreferencesWrapper.SavePreferencesToBytes();
            _modelWrapper.SavePreferences(prefbytes, null);
        }

        private void _PushPreferencesToModel()
        {
            try
            {
                var prefbytes = PreferencesWrapper.SavePreferencesToBytes();
                _modelWrapper.PushPreferencesToModel(prefbytes);

            }
            catch (Exception er)
            {
                _modelWrapper.m_FormLogs.logErr.WriteLine("Exception in _PushPreferencesToModel {0}", er.Message);
            }
        }

        /// <summary>
        /// On the form's main thread the push runs on a new, unjoined thread, so this returns
        /// before the model call finishes; on any other thread it runs inline. Errors are only
        /// logged.
        /// </summary>
        public void PushPreferencesToModel()
        {
            if (_modelWrapper._spcFormManager.MainThread == Thread.CurrentThread)
            {
                var task = new Thread(_PushPreferencesToModel);
                task.Start();
            }
            else
            {
                _PushPreferencesToModel();
            }
        }

        /// <summary>
        /// Same threading rule as PushPreferencesToModel, applied to the parameter push.
        /// </summary>
        public void PushParametersToModel()
        {
            if (_modelWrapper._spcFormManager.MainThread == Thread.CurrentThread)
            {
                var task = new Thread(_PushParametersToModel);
                task.Start();
            }
            else
            {
                _PushParametersToModel();
            }
        }

        public void _PushParametersToModel()
        {
            try
            {
                _modelWrapper.PushParametersToModel();
            }
            catch (Exception er)
            {
                _modelWrapper.m_FormLogs.logErr.WriteLine("Exception in _PushPreferencesToModel {0}", er.Message);
            }
        }

        /// <summary>
        /// Runs synchronously on the calling thread, unlike the Push methods.
        /// </summary>
        public void UpdatePreferences()
        {
            byte[] prefbytes = PreferencesWrapper.SavePreferencesToBytes();
            _modelWrapper.UpdatePreferences(prefbytes);
        }

        public byte[] GetPreferences()
        {
            return PreferencesWrapper.SavePreferencesToBytes();
        }

        /// <summary>
        /// Array Equals compares references, so only the same array instance returns early; a new
        /// array with equal contents still counts as a change. Requires CurrentModeSettings to be
        /// set.
        /// </summary>
        public void UpdateRegions(double[] _regs)
        {
            if (m_RegionsD != null && m_RegionsD.Equals(_regs))
            {
                return;
            }
            m_RegionsD = _regs;
            m_CurrentModeSettings.ScanRegions = _regs;
            if (doSyncDown)
            {
                savedPrms.ScanParams = m_CurrentModeSettings;
                UpdatePreferences();
                PushParametersToModel();
            }
        }

        /// <summary>
        /// Stores the array only; PreviewModeSettings picks it up later in SyncDownPreviewRegion or
        /// SyncDownPreviewModeSettings.
        /// </summary>
        public void UpdateRegionsPreview(double[] _regs)
        {
            if (m_RegionsPreview != null && m_RegionsPreview.Equals(_regs))
            {
                return;
            }
            m_RegionsPreview = _regs;
            if (doSyncDown)
            {
                UpdatePreferences();
                PushParametersToModel();
            }
        }

        /// <summary>
        /// _control names the edited bound to adjust when bounds cross: 1 moves left, otherwise
        /// right moves; 3 moves bottom, otherwise top moves. Example: left 40, right 30, _control 1
        /// gives left 29; another value gives right 41. Only the vertical bounds are clamped, to
        /// 0..180, after ordering, so bottom 180 and top 170 become 180 and 180. The adjusted
        /// values are written back through ref.
        /// </summary>
        public void UpdateRegions(int _control, ref double _left, ref double _right, bool _fv, ref double _btm, ref double _top, bool _front = true, bool _back = true)
        {
            // sanitize values
            if (_right <= _left)
            {
                if (_control == 1)
                    _left = _right - 1;
                else
                    _right = _left + 1;
            }
            if (_top <= _btm)
            {
                if (_control == 3)
                    _btm = _top - 1;
                else
                    _top = _btm + 1;
            }
            _top = Math.Max(0, Math.Min(180, _top));
            _btm = Math.Max(0, Math.Min(180, _btm));
            if (_fv)
                RegionsD = ZPolygon.FromFullVolume(_btm, _top).ToArray();
            else
                RegionsD = ZPolygon.From2DSector(_left, _right, _btm, _top, _front, _back).ToArray();
            m_CurrentModeSettings.ScanRegions = RegionsD;
            if (doSyncDown)
            {
                savedPrms.ScanParams = m_CurrentModeSettings;
                UpdatePreferences();
                PushParametersToModel();
            }
        }

        public string CurrentUserMode
        {
            get { return m_CurrentUserMode; }
            // The mode is only cloned once user modes exist, so setting it during early init just
            // stores the key. After that "Preview" falls back to "Normal" and any other unknown key
            // throws KeyNotFoundException.
            set { m_CurrentUserMode = value; if(m_UserModes.Count != 0) { if ("Preview".Equals(m_CurrentUserMode)) m_CurrentUserMode = "Normal"; CurrentModeSettings = ScanModeParams.CloneScanModeParams(CurrentModeSettings, m_UserModes[m_CurrentUserMode]); } }
        }
        public bool ParkingPositionSpecified { get { return mConstants.ParkingPositionSpecified; } }
        public string ScanFileName
        {
            // Before savedPrms is assigned the getter returns "" and the setter does nothing.
            get { if (savedPrms == null) return ""; return savedPrms.ScanFileName; }
            set { if (savedPrms != null) savedPrms.ScanFileName = value; }
        }
        public double[] RegionsD { get { return m_RegionsD; } set { m_RegionsD = value; } }
        public double[] RegionsPreview { get { return m_RegionsPreview; } set { m_RegionsPreview = value; } }
        public ScanModeParams PreviewModeSettings { get { return m_PreviewModeSettings; } set { m_PreviewModeSettings = value; } }
        public ScanModeParams CurrentModeSettings { get { return m_CurrentModeSettings; } set { m_CurrentModeSettings = value; } }
        public RegionsGUISelection RegionsGui { get { return m_RegionsGUI; } set { m_RegionsGUI = value; } }
        public RegionsGUISelection RegionsPreviewGui { get { return m_RegionsPreviewGUI; } set { m_RegionsPreviewGUI = value; } }
        /// <summary>
        /// Reapplies the stored entry for the current mode; throws if that key is not in
        /// m_UserModes.
        /// </summary>
        public void ResetModeSettings()
        {
            CurrentModeSettings = ScanModeParams.CloneScanModeParams(CurrentModeSettings, m_UserModes[m_CurrentUserMode]);
        }
        /// <summary>
        /// An unknown mode, or any other failure, yields 24 by 24 with the mode key as the name.
        /// </summary>
        internal void GetDensityData(string mode, out double hd, out double vd, out string name)
        {
            try
            {
                var scanParam = m_UserModes[mode];
                hd = scanParam.HDens;
                vd = scanParam.VDens;
                name = scanParam.UserModeName;
            }
            catch
            {
                hd = vd = 24;
                name = mode;
            }
        }

        /// <summary>
        /// A null preview setting falls into the catch and yields 7 by 24.
        /// </summary>
        internal void GetPreviewDensityData(out double hd, out double vd, out string name)
        {
            try
            {
                var scanParam = m_PreviewModeSettings;
                hd = scanParam.HDens;
                vd = scanParam.VDens;
                name = "Preview";
            }
            catch
            {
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

        /// <summary>
        /// Write-only; a non-null value switches the sector texts to "Preview Areas" and makes
        /// HasAreas true.
        /// </summary>
        public double[] Area { set { m_zpolygons = value; } }
        public bool HasAreas { get { return !(m_zpolygons == null); } }
        public PreferencesWrapper PreferencesWrapper
        {
            get { return _preferencesWrapper; }
        }
        /// <summary>
        /// The setter also saves the name under the scanner ID, so it needs the preferences wrapper
        /// to exist.
        /// </summary>
        public string Configuration { get { return _selectedConfigurationName; }
            set
            {
                _selectedConfigurationName = value;
                PreferencesWrapper.SaveConfigByScannerID(value, mConstants.scannerID);
            } }

        /// <summary>
        /// Passes the current settings back through the calculator for their configuration and
        /// stores the result as both the current settings and savedPrms.ScanParams; without a
        /// calculator nothing changes.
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
        /// Priority: areas first, then full volume, then a plain sector, else "Irregular". Example:
        /// sector [-45, 45, 30, 150], front only, gives "[-45º..45º] x [-60º..60º], Front".
        /// </summary>
        internal string GetSectorLine(bool _fv)
        {
            if (m_zpolygons != null)
            {
                return "Preview Areas";
            }
            double HAngle, VAngle;
            ZPolygon.IsFullVolume(RegionsD, out HAngle, out VAngle);
            if (_fv)
                return "Full volume";
            else
            {
                bool Front, Back;
                var test = ZPolygon.ToSector(RegionsD, out Front, out Back);
                if (test != null)
                {
                    return String.Format(@"[{0}{2}..{1}{2}] x [{3}{2}..{4}{2}], {5}",
                        test[0], test[1], '\u00BA', test[2] - 90, test[3] - 90, Front ? (Back ? "Both" : "Front") : "Back");
                }
            }
            return "Irregular";
        }

        internal string GetPreviewSectorLine(bool _fv)
        {
            return RegionsPreviewGui.GetSectorLine(_fv);
        }

        /// <summary>
        /// Does nothing without a model; otherwise refreshes the constants and creates a calculator
        /// only when none is set, keeping an existing one.
        /// </summary>
        public void FillScannerNonVolatileDetails()
        {
            try
            {
                if (!_modelWrapper.HasModel)
                    return;
                mConstants = _modelWrapper.GetScannerConstants();
                if (m_Calculator == null)
                {
                    m_Calculator = _modelWrapper.CreateCalculator();
                }
            }
            catch (Exception er)
            {
                _modelWrapper.m_FormLogs.logErr.WriteLine("Exception in FillScannerdetails {0}", er.Message);
            }
        }

        /// <summary>
        /// Full load from the XML preferences, then copies the loaded state into _params.
        /// </summary>
        public void SyncUpFromPreferences(TorsaraParams _params)
        {
            try
            {
                savedPrms = _params;
                LoadPreferenceFromXML(_params.XmlPrefs, _modelWrapper.m_FormLogs.logErr);
                PushDownSettings();
            }
            catch (Exception er)
            {
                _modelWrapper.m_FormLogs.logErr.WriteLine("Exception in SyncUpFromPreferences {0}", er.Message);
            }
        }

        /// <summary>
        /// Loads user modes from the XML, but takes regions, options, camera and file name from
        /// _params itself. If _params has no ScanParams, the load returns early and PushUpSettings
        /// throws on that access, which the catch logs.
        /// </summary>
        public void SyncUpFromParamsAndPrefs(TorsaraParams _params)
        {
            try
            {
                savedPrms = _params;
                LoadPreferenceFromXMLAndParams(_params.XmlPrefs, _modelWrapper.m_FormLogs.logErr);
                PushUpSettings();
            }
            catch (Exception er)
            {
                _modelWrapper.m_FormLogs.logErr.WriteLine("Exception in SyncUpFromPreferences {0}", er.Message);
            }
        }

        private void PushDownSettings()
        {
            savedPrms.SecondaryOptions = m_ScanOptions;
            savedPrms.CameraOptions = m_CameraParams;
            // The regions go into the old ScanParams object before it is replaced by
            // CurrentModeSettings on the next line.
            if (savedPrms.ScanParams != null) savedPrms.ScanParams.ScanRegions = RegionsD;
            savedPrms.ScanParams = CurrentModeSettings;
            savedPrms.ScanFileName = ScanFileName;
        }

        private void PushUpSettings()
        {
            m_ScanOptions = savedPrms.SecondaryOptions;
            m_CameraParams = savedPrms.CameraOptions;
            RegionsD = savedPrms.ScanParams.ScanRegions;
            CurrentModeSettings = savedPrms.ScanParams;
            ScanFileName = savedPrms.ScanFileName;
        }

        [Flags]
        public enum ParamsChanges
        {
            None = 0x00,
            ScanFileName = 0x01,
            Region = 0x02,
            Density = 0x04,
            ScanMode = 0x08,
            Secondary = 0x10,
            Invalid = 0x1000,
        }

        /// <summary>
        /// Returns Invalid alone when either side lacks ScanParams or regions; otherwise ORs a flag
        /// for each differing group. Regions are compared element by element; a null file name
        /// matches only another null, and non-null names are compared by ordinal Equals.
        /// </summary>
        public static ParamsChanges CompareParameters([NotNull] TorsaraParams _p1, [NotNull] TorsaraParams _p2)
        {
            ParamsChanges ch = ParamsChanges.None;
            if (_p1.ScanParams == null || _p2.ScanParams == null) { return ParamsChanges.Invalid; }
            if (_p1.ScanParams.ScanRegions == null || _p2.ScanParams.ScanRegions == null) { return ParamsChanges.Invalid; }
            if (!_p1.ScanParams.ScanRegions.SequenceEqual(_p2.ScanParams.ScanRegions)) { ch |= ParamsChanges.Region; }
            if (!EqualTo(_p1.ScanParams, _p2.ScanParams)) { ch |= ParamsChanges.ScanMode; }
            if (!EqualTo(_p1.SecondaryOptions, _p2.SecondaryOptions)) { ch |= ParamsChanges.Secondary; }
            if (_p1.ScanFileName == null)
            {
                if (_p2.ScanFileName != null)
                {
                    ch |= ParamsChanges.ScanFileName;
                }
            }
            else
            {
                if (!_p1.ScanFileName.Equals(_p2.ScanFileName))
                {
                    ch |= ParamsChanges.ScanFileName;
                }
            }
            return ch;
        }

        /// <summary>
        /// Compares every public property of the static type TI by Equals, so array-valued
        /// properties match only when both hold the same instance. Two nulls match, one null fails,
        /// and both objects must be non-null themselves.
        /// </summary>
        public static bool EqualTo<TI>(TI obj1, TI obj2)
        {
            Type type = typeof(TI);
            System.Reflection.PropertyInfo[] properties = type.GetProperties();
            foreach (var property in properties)
            {
                object object1Value = property.GetValue(obj1, null);
                object object2Value = property.GetValue(obj2, null);
                if (object1Value == null || object2Value == null)
                {
                    if (object2Value == object1Value)
                    {
                        continue;
                    }
                    return false;
                }
                if (!property.PropertyType.IsByRef && !object1Value.Equals(object2Value))
                {
                    return false;
                }
            }
            return true;
        }
    }
}

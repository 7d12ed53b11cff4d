/*
 * Loads, merges, syncs and saves three preference sets that live in static fields shared by every
 * instance: mask-view settings, GUI preferences and processing (project) parameters. InitParams
 * starts from the SingleScan defaults, then overlays the stored files from a per-version folder
 * under the user's application data. It checks stored versions first, and a mismatch deletes the
 * stored processing preferences. UpdateMasks copies filter values from processing parameters into
 * named masks, and UpdateFilters copies them back. SavePreferences runs UpdateFilters before
 * writing all three files, so saved processing parameters match the masks.
 */
namespace melvania.SdkEx.Processing {
    using melvania.lib.Gen;
    using melvania.lib.RSParm;
    using melvania.lib.Winc;
    using System;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;

    public class Params3D
    {
        /// <summary>
        /// Shared by all instances; replaced by InitParams, ResetPrefToDefault, SetProc and the
        /// processing file load, and changed in place by UpdateFilters and UpdateRest.
        /// </summary>
        private static SysaVio.ProjectParameters m_ProcPars;
        private static RootVParams m_PrefPars;
        private static melvania.lib.MaskView.MaskViewParams m_MaskPars;
        private static string m_MVFilename = "MaskViewPrefs.xml";
        private static string m_GUIPrefFilename = "GuiPrefs.xml";
        private static string m_CompanyName = "Torsara";
        private const string cstExportMask = "Export Mask";
        private const string cstSmallAreas = "Small Areas";
        private const string cstIncidenceAngle = "Incidence Angle";
        private const string cstIntensityMax = "Intensity Max";
        private const string cstIntensityMin = "Intensity Min";
        private const string cstDistanceHigh = "Distance High";
        private const string cstDistanceLow = "Distance Low";
        private const string cstContradictoryPass = "Contradictory Passes";
        private const string cstContradictoryData = "Contradictory Data";

        /// <summary>
        /// File.Delete does not throw when the file is absent. Reading ApplicationDirectory may
        /// create the folder first.
        /// </summary>
        private static void ClearAllProcPrefs() {
            File.Delete(Path.Combine(ApplicationDirectory, "ProcPrefs.xml"));
        }

        private string ProcFilename { get {
                return "ProcPrefs.xml";
            }
        }

        public static string CompanyDirectory { get {
            // The folder name comes from the process environment variable "CompanyName", or is
            // m_CompanyName when the variable is not set.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Environment.GetEnvironmentVariable("CompanyName", EnvironmentVariableTarget.Process) ?? m_CompanyName);
            // Reading this property creates the folder as a side effect, so every path property
            // below ensures its directories exist.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        } }

        public static string ApplicationDirectory { get {
            // Preferences are kept per executable and per version. For example, an executable
            // named Viewer at version 3.07 uses "<company folder>\Viewer 3.07", so a new version
            // starts without old files.
            string path = Path.Combine(CompanyDirectory, AppName);
            path = path + " " + Version;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        } }

        /// <summary>
        /// Takes the executable's file name without its extension, so renaming the executable
        /// changes the folder.
        /// </summary>
        private static string AppName { get {
            return Path.GetFileNameWithoutExtension(Application.ExecutablePath);
        } }

        public static string FullVersion { get {
                string executablePath = Application.ExecutablePath;
                System.Diagnostics.FileVersionInfo versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(executablePath);
                return versionInfo.FileVersion;
            }
        }

        private static string Version { get {
            string fullVersion = FullVersion;
            string[] versionParts = fullVersion.Split(new char[] { '.' });
            fullVersion = versionParts[0] + "." + (int.Parse(versionParts[1]) / 100d).ToString("f2").Substring(2);
            return fullVersion;
        } }

        private static string GUIPreferencesFilePath { get {
            return Path.Combine(ApplicationDirectory, m_GUIPrefFilename);
        } }

        public string ProcPreferencesFilePath { get {
            return Path.Combine(ApplicationDirectory, this.ProcFilename);
        } }

        private static string MVFilePath { get {
            return Path.Combine(ApplicationDirectory, m_MVFilename);
        } }

        /// <summary>
        /// Matches mask names exactly (ordinal, case-sensitive) and returns the first match, or
        /// null when no mask has that name.
        /// </summary>
        private melvania.lib.MaskView.MaskViewParamsMasksMask GetMask(string name) {
            foreach (melvania.lib.MaskView.MaskViewParamsMasksMask mask in m_MaskPars.Masks.Mask) {
                if (mask.NAME == name) {
                    return mask;
                }
            }
            return null;
        }

        /// <summary>
        /// Pushes filter settings from fp into the shared masks. Each lookup result is dereferenced
        /// at once, so a missing mask name throws NullReferenceException partway through, leaving
        /// earlier masks already changed. Export Mask is always switched on here, which is what
        /// UpdateFilters later ANDs every other flag with.
        /// </summary>
        public void UpdateMasks(SysaVio.ProjectParameters fp) {
            SysaVio.ProjectFiltersParameters filters = fp.Filters;
            melvania.lib.MaskView.MaskViewParamsMasksMask exportMask = this.GetMask("Export Mask");
            exportMask.UseIn3D = true;
            melvania.lib.MaskView.MaskViewParamsMasksMask smallAreasMask = this.GetMask("Small Areas");
            // Small Areas, Incidence Angle and Gaps store their threshold in DValue, while the
            // intensity and distance masks use Value. The contradictory masks carry only a flag.
            smallAreasMask.DValue = filters.MinArea;
            smallAreasMask.UseIn3D = filters.UseMinArea;
            melvania.lib.MaskView.MaskViewParamsMasksMask intensityMaxMask = this.GetMask("Intensity Max");
            intensityMaxMask.Value = filters.AMax;
            intensityMaxMask.UseIn3D = filters.UseAMax;
            melvania.lib.MaskView.MaskViewParamsMasksMask intensityMinMask = this.GetMask("Intensity Min");
            intensityMinMask.Value = filters.AMin;
            intensityMinMask.UseIn3D = filters.UseAMin;
            melvania.lib.MaskView.MaskViewParamsMasksMask distanceHighMask = this.GetMask("Distance High");
            distanceHighMask.Value = filters.DMax;
            distanceHighMask.UseIn3D = filters.UseDMax;
            melvania.lib.MaskView.MaskViewParamsMasksMask distanceLowMask = this.GetMask("Distance Low");
            distanceLowMask.Value = filters.DMin;
            distanceLowMask.UseIn3D = filters.UseDMin;
            melvania.lib.MaskView.MaskViewParamsMasksMask incidenceAngleMask = this.GetMask("Incidence Angle");
            incidenceAngleMask.DValue = filters.IncidenceAngle;
            incidenceAngleMask.UseIn3D = filters.UseIncAngle;
            melvania.lib.MaskView.MaskViewParamsMasksMask gapsMask = this.GetMask("Gaps");
            gapsMask.DValue = filters.GapWidth;
            gapsMask.UseIn3D = filters.UseGaps;
            melvania.lib.MaskView.MaskViewParamsMasksMask contradictoryDataMask = this.GetMask("Contradictory Data");
            contradictoryDataMask.UseIn3D = filters.UseCtrData;
            melvania.lib.MaskView.MaskViewParamsMasksMask contradictoryPassesMask = this.GetMask("Contradictory Passes");
            contradictoryPassesMask.UseIn3D = filters.UseContrAmp;
            // fp's filter values go only to the masks here. The shared processing parameters
            // receive them when UpdateFilters runs.
            this.UpdateRest(fp);
        }

        private void UpdateRest(SysaVio.ProjectParameters fp) {
            // Copies onto the shared processing parameters, not onto fp.
            m_ProcPars.SaveResolvedPoints = fp.SaveResolvedPoints;
        }

        /// <summary>
        /// Reverse of UpdateMasks: writes mask thresholds into the shared processing filters. Each
        /// enable flag is the mask's own UseIn3D ANDed with the Export Mask flag. For example, with
        /// Small Areas on and Export Mask off, MinArea is still copied but UseMinArea becomes
        /// false. Missing mask names throw NullReferenceException.
        /// </summary>
        public void UpdateFilters() {
            bool useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask exportMask = this.GetMask("Export Mask");
            useIn3D = exportMask.UseIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask smallAreasMask = this.GetMask("Small Areas");
            m_ProcPars.Filters.MinArea = smallAreasMask.DValue;
            m_ProcPars.Filters.UseMinArea = smallAreasMask.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask intensityMaxMask = this.GetMask("Intensity Max");
            m_ProcPars.Filters.AMax = intensityMaxMask.Value;
            m_ProcPars.Filters.UseAMax = intensityMaxMask.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask intensityMinMask = this.GetMask("Intensity Min");
            m_ProcPars.Filters.AMin = intensityMinMask.Value;
            m_ProcPars.Filters.UseAMin = intensityMinMask.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask distanceHighMask = this.GetMask("Distance High");
            m_ProcPars.Filters.DMax = distanceHighMask.Value;
            m_ProcPars.Filters.UseDMax = distanceHighMask.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask distanceLowMask = this.GetMask("Distance Low");
            m_ProcPars.Filters.DMin = distanceLowMask.Value;
            m_ProcPars.Filters.UseDMin = distanceLowMask.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask incidenceAngleMask = this.GetMask("Incidence Angle");
            m_ProcPars.Filters.IncidenceAngle = incidenceAngleMask.DValue;
            m_ProcPars.Filters.UseIncAngle = incidenceAngleMask.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask gapsMask = this.GetMask("Gaps");
            m_ProcPars.Filters.GapWidth = gapsMask.DValue;
            m_ProcPars.Filters.UseGaps = gapsMask.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask contradictoryDataMask = this.GetMask("Contradictory Data");
            m_ProcPars.Filters.UseCtrData = contradictoryDataMask.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask contradictoryPassesMask = this.GetMask("Contradictory Passes");
            m_ProcPars.Filters.UseContrAmp = contradictoryPassesMask.UseIn3D && useIn3D;
        }

        /// <summary>
        /// Returns null on success, the old-version warning when stored GUI preferences were
        /// rejected, or an exception message if something outside the inner handlers fails. The
        /// steps must run in this order: defaults, then the mask file, then the GUI file, then
        /// processing prefs are either deleted or loaded, and UpdateFilters runs last. A failure
        /// partway leaves the statics partly loaded.
        /// </summary>
        public string InitParams() {
            try {
                string warning = null;
                string oldVersionWarning = "Warning: old version preferences file ignored";
                m_MaskPars = SingleScan.MasksDflt;
                m_ProcPars = SingleScan.ProcDflt;
                m_PrefPars = (RootVParams) SingleScan.PrefDflt;
                // Stays true unless a GUI preferences file with a matching version is read. With
                // no GUI file at all, the stored processing preferences are therefore deleted as
                // well.
                bool clearProcPrefs = true;
                string defaultVersion = m_PrefPars["Version/PrefParamsVersion"] as string;
                // A failure to open the file is not caught here and ends InitParams through the
                // outer handler.
                if (File.Exists(MVFilePath)) {
                    Stream stream = File.OpenRead(MVFilePath);
                    melvania.lib.MaskView.MaskViewParams maskParams = null;
                    try {
                        maskParams = (melvania.lib.MaskView.MaskViewParams) XmlClassHelper.LoadXML(stream, melvania.lib.MaskView.uc2DView.GetParType());
                    } catch (Exception e) {
                        // A corrupt mask file is only logged.
                        LogWin.TraceError(e);
                    }
                    stream.Close();
                    // A loaded mask set replaces the defaults only when its major version equals
                    // the default's. Otherwise the defaults stay and no warning is returned.
                    if ((((maskParams != null) && (maskParams.Version != null)) && (maskParams.Version.Major == m_MaskPars.Version.Major))) {
                        m_MaskPars = maskParams;
                    }
                }
                try {
                    if (File.Exists(GUIPreferencesFilePath)) {
                        XmlDocument document = new XmlDocument();
                        RootVParams prPars = new RootVParams();
                        document.Load(GUIPreferencesFilePath);
                        prPars.FromXml(document.DocumentElement);
                        if (prPars.GetSection("Version", true) != null) {
                            string storedVersion = prPars["Version/PrefParamsVersion"] as string;
                            // GUI preferences are accepted only when their PrefParamsVersion
                            // string equals the default's. Any mismatch, or a missing Version
                            // section, leaves clearProcPrefs set, so the stored processing preferences are
                            // deleted too.
                            if (defaultVersion == storedVersion) {
                                clearProcPrefs = false;
                                // Adds the stored values onto the default preference set rather
                                // than replacing it, so sections missing from the file keep their
                                // defaults.
                                m_PrefPars.Add(prPars);
                                m_PrefPars.GetSection("Filters");
                            } else {
                                warning = oldVersionWarning;
                            }
                        } else {
                            warning = oldVersionWarning;
                        }
                    }
                } catch (Exception ex) {
                    // The error is only logged. The GUI defaults stay in place and warning is not
                    // set.
                    LogWin.Default.Log.Write(ex.Message);
                }
                // Runs before the load below, so a rejected GUI file means the processing file is
                // gone and the defaults from SingleScan.ProcDflt remain.
                if (clearProcPrefs) {
                    ClearAllProcPrefs();
                }
                try {
                    if (File.Exists(this.ProcPreferencesFilePath)) {
                        SysaVio.ProjectParameters procParams = null;
                        try {
                            procParams = melvania.processing.mflib.helper.MFFiltersParametersHelper.ReadFromFile(this.ProcPreferencesFilePath);
                        } catch (Exception ex) {
                            LogWin.TraceError(ex);
                        }
                        // An unreadable processing file is logged and leaves the defaults in
                        // place.
                        if (procParams != null) {
                            m_ProcPars = procParams;
                        }
                    }
                } catch (Exception ex) {
                    LogWin.Default.Log.Write(ex.Message);
                }
                // Makes the processing filter flags agree with the masks just loaded. The mask
                // settings therefore override the filter values read from the processing file.
                this.UpdateFilters();
                return warning;
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        public static SysaVio.ProjectParameters ProcParams { get {
            return m_ProcPars;
        } }

        public static IVParams PrefParams { get {
            return m_PrefPars;
        } }

        public static melvania.lib.MaskView.MaskViewParams MaskViewParams { get {
            return m_MaskPars;
        } }

        public SysaVio.ProjectParameters GetProcParams() {
            return m_ProcPars;
        }

        public IVParams GetPrefParams() {
            return m_PrefPars;
        }

        public melvania.lib.MaskView.MaskViewParams GetMaskViewParams() {
            return m_MaskPars;
        }

        /// <summary>
        /// Restores the GUI and processing defaults and publishes the GUI set through
        /// Preferences.Prefs. Mask-view settings are left unchanged.
        /// </summary>
        public void ResetPrefToDefault() {
            m_PrefPars = (RootVParams) SingleScan.PrefDflt;
            m_ProcPars = SingleScan.ProcDflt;
            Preferences.Prefs = m_PrefPars;
        }

        /// <summary>
        /// Replaces the shared reference for every instance, with no copy or validation.
        /// </summary>
        public void SetPrefs(RootVParams PrefPars) {
            m_PrefPars = PrefPars;
        }

        public void SetProc(SysaVio.ProjectParameters ProcPars) {
            m_ProcPars = ProcPars;
        }

        /// <summary>
        /// UpdateFilters must come first so the processing file written last reflects the current
        /// masks.
        /// </summary>
        public void SavePreferences() {
            this.UpdateFilters();
            this.SaveGUIParams();
            this.SaveMaskViewParams();
            this.SaveProcParams();
        }

        public void SaveMaskViewParams() {
            this.SaveMaskViewParams(MVFilePath);
        }

        public void SaveMaskViewParams(string fn) {
            XmlClassHelper.XMLSave(m_MaskPars, typeof(melvania.lib.MaskView.MaskViewParams), fn);
        }

        public void SaveProcParams() {
            this.SaveProcParams(this.ProcPreferencesFilePath);
        }

        public void SaveProcParams(string fn) {
            melvania.processing.mflib.helper.MFFiltersParametersHelper.SaveToFile(m_ProcPars, fn);
        }

        public void SaveGUIParams() {
            m_PrefPars.Save(GUIPreferencesFilePath);
        }

        public void SaveGUIParams(string fn) {
            m_PrefPars.Save(fn);
        }

        /// <summary>
        /// Returns null after logging when the file cannot be read. Unlike InitParams, it does not
        /// touch the shared processing parameters.
        /// </summary>
        public static SysaVio.ProjectParameters LoadProcParams(string fn) {
            Stream stream = null;
            SysaVio.ProjectParameters parameters = null;
            try {
                parameters = melvania.processing.mflib.helper.MFFiltersParametersHelper.ReadFromFile(fn);
            } catch (Exception e) {
                LogWin.TraceError(e);
                if (stream != null) {
                    stream.Close();
                }
            }
            return parameters;
        }

        /// <summary>
        /// Returns null on failure. The stream is closed whether or not loading succeeds.
        /// </summary>
        public melvania.lib.MaskView.MaskViewParams LoadMaskViewParams(string fn) {
            Stream stream = null;
            melvania.lib.MaskView.MaskViewParams maskParams = null;
            try {
                // Loads without the major-version check InitParams applies, and does not store the
                // result in the shared mask settings.
                stream = File.OpenRead(fn);
                maskParams = (melvania.lib.MaskView.MaskViewParams) XmlClassHelper.LoadXML(stream, typeof(melvania.lib.MaskView.MaskViewParams));
            } catch (Exception e) {
                LogWin.TraceError(e);
            } finally {
                if (stream != null) {
                    stream.Close();
                }
            }
            return maskParams;
        }
    }
}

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

        private static void ClearAllProcPrefs() {
            string applicationDirectory = ApplicationDirectory;
            File.Delete(Path.Combine(applicationDirectory, "ProcPrefs.xml"));
        }

        private string ProcFilename { get {
                return "ProcPrefs.xml";
            }
        }

        public static string CompanyDirectory { get {
            // The folder name comes from the process environment variable "CompanyName", or is
            // m_CompanyName when the variable is not set.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Environment.GetEnvironmentVariable("CompanyName", EnvironmentVariableTarget.Process) ?? m_CompanyName);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        } }

        public static string ApplicationDirectory { get {
            string path = Path.Combine(CompanyDirectory, AppName);
            // The version is appended to the folder name, so a new major or minor version starts
            // from an empty folder and never reads the preferences of an older one.
            path = path + " " + Version;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        } }

        private static string AppName { get {
            return Path.GetFileNameWithoutExtension(Application.ExecutablePath);
        } }

        public static string FullVersion { get {
                string executablePath = Application.ExecutablePath;
                System.Diagnostics.FileVersionInfo versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(executablePath);
                string fileVersion = versionInfo.FileVersion;
                return fileVersion;
            }
        }

        private static string Version { get {
            string fullVersion = FullVersion;
            string[] strArray = fullVersion.Split(new char[] { '.' });
            fullVersion = strArray[0] + "." + (int.Parse(strArray[1]) / 100d).ToString("f2").Substring(2);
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

        private melvania.lib.MaskView.MaskViewParamsMasksMask GetMask(string name) {
            // Returns the first mask whose NAME matches exactly, or null when none does. The
            // callers dereference the result directly, so every name they ask for must exist in
            // m_MaskPars.
            foreach (melvania.lib.MaskView.MaskViewParamsMasksMask mask in m_MaskPars.Masks.Mask) {
                if (mask.NAME == name) {
                    return mask;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the filter values into the masks, the opposite direction to UpdateFilters.
        /// "Export Mask" is always switched on here, because the filters have no switch of their
        /// own for it.
        /// </summary>
        public void UpdateMasks(SysaVio.ProjectParameters fp) {
            SysaVio.ProjectFiltersParameters filters = fp.Filters;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask = this.GetMask("Export Mask");
            mask.UseIn3D = true;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask2 = this.GetMask("Small Areas");
            mask2.DValue = filters.MinArea;
            mask2.UseIn3D = filters.UseMinArea;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask6 = this.GetMask("Intensity Max");
            mask6.Value = filters.AMax;
            mask6.UseIn3D = filters.UseAMax;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask5 = this.GetMask("Intensity Min");
            mask5.Value = filters.AMin;
            mask5.UseIn3D = filters.UseAMin;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask4 = this.GetMask("Distance High");
            mask4.Value = filters.DMax;
            mask4.UseIn3D = filters.UseDMax;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask3 = this.GetMask("Distance Low");
            mask3.Value = filters.DMin;
            mask3.UseIn3D = filters.UseDMin;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask10 = this.GetMask("Incidence Angle");
            mask10.DValue = filters.IncidenceAngle;
            mask10.UseIn3D = filters.UseIncAngle;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask9 = this.GetMask("Gaps");
            mask9.DValue = filters.GapWidth;
            mask9.UseIn3D = filters.UseGaps;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask8 = this.GetMask("Contradictory Data");
            mask8.UseIn3D = filters.UseCtrData;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask7 = this.GetMask("Contradictory Passes");
            mask7.UseIn3D = filters.UseContrAmp;
            this.UpdateRest(fp);
        }

        private void UpdateRest(SysaVio.ProjectParameters fp) {
            m_ProcPars.SaveResolvedPoints = fp.SaveResolvedPoints;
        }

        /// <summary>
        /// Each filter is enabled only if its own mask is used in 3D and "Export Mask" is also used
        /// in 3D. Turning off the export mask disables every filter while keeping their values.
        /// </summary>
        public void UpdateFilters() {
            bool useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask = this.GetMask("Export Mask");
            useIn3D = mask.UseIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask2 = this.GetMask("Small Areas");
            m_ProcPars.Filters.MinArea = mask2.DValue;
            // The Small Areas, Incidence Angle and Gaps masks carry their threshold in DValue. The
            // intensity and distance masks use Value instead.
            m_ProcPars.Filters.UseMinArea = mask2.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask6 = this.GetMask("Intensity Max");
            m_ProcPars.Filters.AMax = mask6.Value;
            m_ProcPars.Filters.UseAMax = mask6.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask5 = this.GetMask("Intensity Min");
            m_ProcPars.Filters.AMin = mask5.Value;
            m_ProcPars.Filters.UseAMin = mask5.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask4 = this.GetMask("Distance High");
            m_ProcPars.Filters.DMax = mask4.Value;
            m_ProcPars.Filters.UseDMax = mask4.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask3 = this.GetMask("Distance Low");
            m_ProcPars.Filters.DMin = mask3.Value;
            m_ProcPars.Filters.UseDMin = mask3.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask10 = this.GetMask("Incidence Angle");
            m_ProcPars.Filters.IncidenceAngle = mask10.DValue;
            m_ProcPars.Filters.UseIncAngle = mask10.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask9 = this.GetMask("Gaps");
            m_ProcPars.Filters.GapWidth = mask9.DValue;
            m_ProcPars.Filters.UseGaps = mask9.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask8 = this.GetMask("Contradictory Data");
            // The two contradictory masks carry only an on/off switch and no threshold.
            m_ProcPars.Filters.UseCtrData = mask8.UseIn3D && useIn3D;
            melvania.lib.MaskView.MaskViewParamsMasksMask mask7 = this.GetMask("Contradictory Passes");
            m_ProcPars.Filters.UseContrAmp = mask7.UseIn3D && useIn3D;
        }

        /// <summary>
        /// Returns null on success, a warning text when old GUI preferences were ignored, or an
        /// exception message. It never throws. The defaults are assigned first, so a failed load
        /// still leaves usable parameters.
        /// </summary>
        public string InitParams() {
            try {
                string text = null;
                string str2 = "Warning: old version preferences file ignored";
                m_MaskPars = SingleScan.MasksDflt;
                m_ProcPars = SingleScan.ProcDflt;
                m_PrefPars = (RootVParams) SingleScan.PrefDflt;
                bool flag = true;
                string str3 = ((Params) m_PrefPars)["Version/PrefParamsVersion"] as string;
                if (File.Exists(MVFilePath)) {
                    Stream stream = File.OpenRead(MVFilePath);
                    melvania.lib.MaskView.MaskViewParams params2 = null;
                    try {
                        params2 = (melvania.lib.MaskView.MaskViewParams) XmlClassHelper.LoadXML(stream, melvania.lib.MaskView.uc2DView.GetParType());
                    } catch (Exception e) {
                        // A corrupt mask file is only logged.
                        LogWin.TraceError(e);
                    }
                    stream.Close();
                    // Stored mask settings replace the defaults only when they load and carry a
                    // Version whose Major equals the default's. Otherwise the defaults are kept
                    // without a warning.
                    if ((((params2 != null) && (params2.Version != null)) && (params2.Version.Major == m_MaskPars.Version.Major))) {
                        m_MaskPars = params2;
                    }
                }
                try {
                    if (File.Exists(GUIPreferencesFilePath)) {
                        XmlDocument document = new XmlDocument();
                        RootVParams prPars = new RootVParams();
                        document.Load(GUIPreferencesFilePath);
                        ((VParams) prPars).FromXml(document.DocumentElement);
                        if (((VParams) prPars).GetSection("Version", true) != null) {
                            string str4 = ((Params) prPars)["Version/PrefParamsVersion"] as string;
                            // GUI preferences are accepted only when their PrefParamsVersion
                            // string equals the default's. Any mismatch, or a missing Version
                            // section, leaves flag set, so the stored processing preferences are
                            // deleted too.
                            if (str3 == str4) {
                                flag = false;
                                ((Params) m_PrefPars).Add((IParams) prPars);
                                ((VParams) m_PrefPars).GetSection("Filters");
                            } else {
                                text = str2;
                            }
                        } else {
                            text = str2;
                        }
                    }
                } catch (Exception exception2) {
                    // The error is only logged. The GUI defaults stay in place and text is not
                    // set.
                    LogWin.Default.Log.Write(exception2.Message);
                }
                // This runs before the processing file is read, so a rejected or missing GUI
                // preferences file also discards ProcPrefs.xml and the processing defaults stay in
                // effect.
                if (flag) {
                    ClearAllProcPrefs();
                }
                try {
                    if (File.Exists(this.ProcPreferencesFilePath)) {
                        SysaVio.ProjectParameters procParams = null;
                        try {
                            // If the file exists but cannot be read, the processing defaults are
                            // kept.
                            procParams = melvania.processing.mflib.helper.MFFiltersParametersHelper.ReadFromFile(this.ProcPreferencesFilePath);
                        } catch (Exception exception3) {
                            LogWin.TraceError(exception3);
                        }
                        if (procParams != null) {
                            m_ProcPars = procParams;
                        }
                    }
                } catch (Exception exception4) {
                    LogWin.Default.Log.Write(exception4.Message);
                }
                // The filters loaded from file are overwritten here with the mask values, so the
                // mask settings win over the saved processing filters.
                this.UpdateFilters();
                return text;
            } catch (Exception exception1) {
                return exception1.Message;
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

        public void ResetPrefToDefault() {
            m_PrefPars = (RootVParams) SingleScan.PrefDflt;
            // The mask settings are not reset, so the next UpdateFilters call puts the current
            // mask values back into the processing defaults.
            m_ProcPars = SingleScan.ProcDflt;
            Preferences.Prefs = m_PrefPars;
        }

        public void SetPrefs(RootVParams PrefPars) {
            m_PrefPars = PrefPars;
        }

        public void SetProc(SysaVio.ProjectParameters ProcPars) {
            m_ProcPars = ProcPars;
        }

        public void SavePreferences() {
            // The filters are updated from the masks first, so the processing file written below
            // matches the mask file.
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
            ((Params) m_PrefPars).Save(GUIPreferencesFilePath);
        }

        public void SaveGUIParams(string fn) {
            ((Params) m_PrefPars).Save(fn);
        }

        /// <summary>
        /// Returns null when the file cannot be read. The error is logged rather than thrown.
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
            melvania.lib.MaskView.MaskViewParams params2 = null;
            try {
                stream = File.OpenRead(fn);
                params2 = (melvania.lib.MaskView.MaskViewParams) XmlClassHelper.LoadXML(stream, typeof(melvania.lib.MaskView.MaskViewParams));
            } catch (Exception e) {
                LogWin.TraceError(e);
            } finally {
                if (stream != null) {
                    stream.Close();
                }
            }
            return params2;
        }
    }
}

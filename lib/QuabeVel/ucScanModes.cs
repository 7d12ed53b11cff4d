/*
 * Shows the scan and preview settings held in a shared GUIScanParameters object and lets the user
 * change them through modal dialogs. Init stores that object and renders it; every later change
 * follows one path: a handler opens a dialog, writes the accepted values into m_scanData, pushes
 * them to the model, then calls SyncUpParameters to redraw labels and radio buttons from the data.
 * Redrawing sets radio buttons and the delay check box, which raises their change handlers, which
 * call the sync again; the m_InSync flag breaks that loop. Init must run before any handler, since
 * they all dereference m_scanData. Calls from other threads are marshalled onto the UI thread
 * through Invoke.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using norlania.valsato.ispc;

using SPCViews;
using norlania.lib.math.scan;


namespace QuabeVel
{
    public partial class ucScanModes : UserControl
    {

        Container components;
        /// <summary>
        /// Created in Init, so the config button only works after Init has run.
        /// </summary>
        FChooseConfig m_ucChooseConfig;
        GUIScanParameters m_scanData;
        /// <summary>
        /// Reentrancy guard: true while a full or preview sync is rendering, so change handlers
        /// raised by that rendering return early instead of starting a nested sync.
        /// </summary>
        Boolean m_InSync = false;
        /// <summary>
        /// Raised before the density and sector dialogs open, after the resolution parameters for
        /// the density dialog have been gathered.
        /// </summary>
        public EventHandler OnModify;
        /// <summary>
        /// A fresh selection is made for each sector dialog; the dialog fills it, and
        /// UpdateRegionsFromControls or UpdatePreviewSector reads it after OK.
        /// </summary>
        private RegionsGUISelection m_RegionsSel;


        /// <summary>
        /// Turns displayed time text back into whole seconds, choosing the format by substring. "80
        /// sec" splits to "80" and gives 80; "2m, 30s" splits on "m,", "s" and spaces to "2","30"
        /// and gives 2*60+30 = 150; otherwise "1h, 20m" splits to "1","20" and gives 3600+1200 =
        /// 4800. A parse failure or a missing part returns 0.
        /// </summary>
        int _ScanTime(string _pt)
        {
            try
            {
                string[] ss = null;
                // IndexOf > 0 means a match at position 0 does not count, so text starting with
                // the marker falls to the next branch.
                if (_pt.IndexOf("sec") > 0)
                {
                    ss = _pt.Split(new string[] { "sec", " " }, StringSplitOptions.RemoveEmptyEntries);
                    return (int)double.Parse(ss[0]);
                }
                else if (_pt.IndexOf("s") > 0)
                {
                    ss = _pt.Split(new string[] { "m,", "s", " " }, StringSplitOptions.RemoveEmptyEntries);
                    return (int)(double.Parse(ss[0]) * 60 + double.Parse(ss[1]));
                }
                else
                {
                    ss = _pt.Split(new string[] { "h,", "m", " " }, StringSplitOptions.RemoveEmptyEntries);
                    return (int)(double.Parse(ss[0]) * 3600 + double.Parse(ss[1]) * 60);
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// The value comes from the label text, so it reflects the last sync, not the current data.
        /// </summary>
        public int ScanTime()
        {
            return _ScanTime(ml_scanTime.Text);
        }

        public int PreviewTime()
        {
            return _ScanTime(ml_PreviewTime.Text);
        }

        /// <summary>
        /// Last mode picked by a radio button; RestoreLastMode puts it back into the data.
        /// </summary>
        string LastUserMode = "Normal";
        Boolean m_first = true;

        public ucScanModes()
        {
            InitializeComponent();
            SetToolTipFun();
        }

        void SetToolTipFun()
        {
            ToolTip tp = new ToolTip();
        }

        /// <summary>
        /// Setting Checked raises m_cbDelay_CheckedChanged only when the value differs; during a
        /// sync that handler writes the same value back and its nested sync returns at the m_InSync
        /// guard.
        /// </summary>
        void UpdateDelayInfo()
        {
            m_lbDelay.Text = string.Format("{0} seconds", m_scanData.m_ScanOptions.ScanDelay);
            m_cbDelay.Checked = m_scanData.m_ScanOptions.ScanDelayOn;
        }

        /// <summary>
        /// On OK the new delay is written to the saved parameters, the preferences wrapper and the
        /// live options so all three copies agree, then preferences are pushed, the view resynced,
        /// and parameters pushed when doSyncDown is set. Cancel changes nothing.
        /// </summary>
        private void mb_Delay_Click(object sender, EventArgs e)
        {
            ScanDelayDialog dlgDelay = new ScanDelayDialog(m_scanData.m_ScanOptions.ScanDelay);
            DialogResult res = dlgDelay.ShowDialog(Form.ActiveForm);
            if (res == System.Windows.Forms.DialogResult.OK)
            {
                m_scanData.savedPrms.SecondaryOptions.ScanDelay = dlgDelay.Value;
                m_scanData.PreferencesWrapper.ScanDelay = dlgDelay.Value;
                m_scanData.m_ScanOptions.ScanDelay = dlgDelay.Value;

                m_scanData.PushPreferencesToModel();

                SyncUpParameters();
                if (m_scanData.doSyncDown)
                {
                    m_scanData.UpdatePreferences();
                    m_scanData.PushParametersToModel();
                }
            }
        }

        /// <summary>
        /// Same three-copy update as the delay button, for the on/off flag; it also runs when a
        /// sync sets the box from the data.
        /// </summary>
        private void m_cbDelay_CheckedChanged(object sender, EventArgs e)
        {

            m_scanData.savedPrms.SecondaryOptions.ScanDelayOn = m_cbDelay.Checked;
            m_scanData.PreferencesWrapper.ScanDelayOn = m_cbDelay.Checked;
            m_scanData.m_ScanOptions.ScanDelayOn = m_cbDelay.Checked;

            m_scanData.PushPreferencesToModel();

            SyncUpParameters();
            if (m_scanData.doSyncDown)
            {
                m_scanData.UpdatePreferences();
                m_scanData.PushParametersToModel();
            }
        }

        /// <summary>
        /// The data must be stored before SyncUpParameters, because the sync returns at once while
        /// m_scanData is null. The config dialog is built here and shares the same data object.
        /// </summary>
        public void Init(GUIScanParameters _data)
        {
            m_scanData = _data;
            SyncUpParameters();
            m_ucChooseConfig = new FChooseConfig();
            m_ucChooseConfig.CCControl.Init(m_scanData);
        }

        /// <summary>
        /// Invoke blocks until the sync has run on the UI thread, so callers on other threads see
        /// the updated view on return.
        /// </summary>
        public void SyncUpParameters()
        {
            if (this.InvokeRequired)
                this.Invoke(new MethodInvoker(_SyncUpScanSettings));
            else
                _SyncUpScanSettings();
        }

        /// <summary>
        /// Full render of the data into the control. The radio buttons are set first; their
        /// handlers run UpdateHVDens and set the mode, but their nested sync stops at the guard.
        /// Regions, preview region and mode settings are then synced down and the user mode pushed.
        /// Any exception is swallowed, and the finally block always clears the guard so later syncs
        /// still run.
        /// </summary>
        public void _SyncUpScanSettings()
        {
            if (m_InSync)
                return;

            if (m_scanData == null)
                return;

            try
            {
                m_InSync = true;

                ml_outputFn.Text = m_scanData.ScanFileName;    // Output file name
                UserModeViewSyncUP();                 // radio buttons for quality and density
                m_scanData.SyncDownRegion();
                m_scanData.SyncDownPreviewRegion();
                m_scanData.SyncDownModeSettings(m_scanData.m_CurrentUserMode, m_scanData.CurrentModeSettings);
                m_scanData.PushUserMode();

                if (m_scanData.doSyncDown)
                {
                    m_scanData.UpdatePreferences();
                    m_scanData.PushParametersToModel();
                    m_scanData.PreferencesWrapper.SaveUserModesToPreferences(m_scanData.m_UserModes);
                }
                // With no user modes the density and settings texts are not rendered; the finally
                // block still clears the guard.
                if (m_scanData.m_UserModes.Count == 0)
                    return;

                UpdateScanDensityText();    // Displayed values of the Scan Density for each user mode.
                UpdatePreviewDensityText();

                // Displayed values of the Scan Volume, mode settings
                UpdateScanSettingsText();
                UpdatePreviewSettingsText();
                UpdateDelayInfo();
            }
            catch
            {
            }
            finally
            {
                m_InSync = false;
            }
        }

        /// <summary>
        /// Time and size strings come from GenerateScanSettingsText; the camera line is set here
        /// from the camera parameters.
        /// </summary>
        public void UpdateScanSettingsText()
        {
            SettingsTexts mode = m_scanData.GenerateScanSettingsText(m_scanData.RegionsGui, m_scanData.CurrentModeSettings);
            ml_FOVSector.Text = mode.Sector;
            ml_scanTime.Text = mode.Time;
            ml_dataSize.Text = mode.Size;
            ml_Camera.Text = GetCameraUse();
        }

        public void UpdatePreviewSettingsText()
        {
            // Builds the preview texts from the preview regions and preview mode settings, passing
            // null as the third argument.
            SettingsTexts mode = m_scanData.GenerateSettingsText(m_scanData.RegionsPreviewGui, m_scanData.PreviewModeSettings, null);
            ml_PreviewSector.Text = mode.Sector;
            ml_PreviewTime.Text = mode.Time;
            ml_PreviewSize.Text = mode.Size;
        }
        /// <summary>
        /// Lighter sync for preview changes: file name, radio buttons and preview texts only.
        /// Unlike the full sync it has no catch, so exceptions reach the caller, though the guard
        /// is still reset.
        /// </summary>
        public void _SyncUpPreviewettings()
        {
            if (m_InSync)
                return;

            if (m_scanData == null)
                return;

            try
            {
                m_InSync = true;

                ml_outputFn.Text = m_scanData.ScanFileName;    // Output file name
                UserModeViewSyncUP();                 // radio buttons for quality and density

                if (m_scanData.doSyncDown)
                {
                    m_scanData.UpdatePreferences();
                    m_scanData.PushParametersToModel();
                }

                UpdatePreviewDensityText();
                UpdatePreviewSettingsText();
            }
            finally
            {
                m_InSync = false;
            }
        }

        /// <summary>
        /// Key i of UserModeKeys is shown on the i-th radio button and label, in the order Custom,
        /// Low, Normal. F0 rounds, so densities 24.4 and 24.6 show as "24 LPD x 25 PPD".
        /// </summary>
        void UpdateScanDensityText()     // Displayed values of the Scan Density for each user mode.
        {
            RadioButton[] rbs = { m_rbCust, m_rbLow, m_rbHigh };
            Label[] labels = { m_labelCust, m_labelLow, m_labelHigh };
            string[] keys = m_scanData.UserModeKeys;
            for (int i = 0; i < keys.Length; i++)
            {
                double hd, vd;
                string name;
                m_scanData.GetDensityData(keys[i], out hd, out vd, out name);
                rbs[i].Text = name + ":";
                labels[i].Text = String.Format("{0:F0} LPD x {1:F0} PPD", hd, vd);
            }
        }
        /// <summary>
        /// The name returned for the preview mode is not displayed.
        /// </summary>
        void UpdatePreviewDensityText()     // Displayed values of the Preview Density.
        {
            double hd, vd;
            string name;
            m_scanData.GetPreviewDensityData(out hd, out vd, out name);
            ml_PreviewDensity.Text = String.Format("{0:F0} LPD x {1:F0} PPD", hd, vd);
        }

        string GetCameraUse()
        {
            // Only MakeSeriesBeforeScan decides which of the two strings is shown.
            bool UseVis = m_scanData.m_CameraParams.MakeSeriesBeforeScan;
            if (!UseVis)
                return "Don't Use Camera";
            return "Use Camera";
        }

        /// <summary>
        /// Reapplies the remembered mode and runs a full sync.
        /// </summary>
        public void RestoreLastMode()
        {
            m_scanData.CurrentUserMode = LastUserMode;
            ModesSyncUpDown(false);
        }



        /// <summary>
        /// CheckedChanged fires for both the button being cleared and the one being set; only the
        /// newly checked one acts, so one click gives one mode change and one sync.
        /// </summary>
        private void m_rbCust_CheckedChanged(object sender, EventArgs e)
        {
            if (m_rbCust.Checked)
            {
                m_scanData.CurrentUserMode = LastUserMode = "Custom";
                ModesSyncUpDown(false);
            }
        }

        private void m_rbHigh_CheckedChanged(object sender, EventArgs e)
        {
            if (m_rbHigh.Checked)
            {
                m_scanData.CurrentUserMode = LastUserMode = "Normal";
                ModesSyncUpDown(false);
            }
        }

        private void m_rbLow_CheckedChanged(object sender, EventArgs e)
        {
            if (m_rbLow.Checked)
            {
                m_scanData.CurrentUserMode = LastUserMode = "Low";
                ModesSyncUpDown(false);
            }
        }

        /// <summary>
        /// Any mode other than "Custom" or "Low" checks the Normal button. Checking a button clears
        /// the others in its group and raises their handlers.
        /// </summary>
        void UserModeViewSyncUP()
        {
            if (m_scanData == null)
                return;
            switch (m_scanData.CurrentUserMode)
            {
                case "Custom":
                    m_rbCust.Checked = true;
                    return;
                case "Low":
                    m_rbLow.Checked = true;
                    return;
                default:
                    m_rbHigh.Checked = true;
                    return;
            }
        }

        /// <summary>
        /// UpdateHVDens always runs; the full sync runs only when insync is false, which every
        /// shown caller passes.
        /// </summary>
        void ModesSyncUpDown(Boolean insync)
        {
            m_scanData.UpdateHVDens();
            if (!insync)
            {
                if (this.InvokeRequired)
                    this.Invoke(new MethodInvoker(_SyncUpScanSettings));
                else
                    _SyncUpScanSettings();
            }
        }
        void PreviewSyncUpDown(Boolean insync)
        {
            if (!insync)
                _SyncUpPreviewettings();
        }



        /// <summary>
        /// Collects current scan settings and display options for the density dialog.
        /// CentralDistance is divided by 1000, so 2500 becomes 2.5.
        /// </summary>
        public ResolutionParameters GetResolutionParameters()
        {
            ResolutionParameters res = new ResolutionParameters();

            res.RegionsD = m_scanData.RegionsD;
            // Like the preview variant, mode is a clone, so the current settings change only on OK.
            res.mode = m_scanData.CurrentModeSettings.Clone();

            res.CentralDistance = m_scanData.DisplaySettings.CentralDistance / 1000.0;
            res.UseMetrics = m_scanData.DisplaySettings.UseMetrics;

            res.HDensityShowStyle = (ShowResolutionMode)m_scanData.DisplaySettings.HDensityShowStyle;
            res.VDensityShowStyle = (ShowResolutionMode)m_scanData.DisplaySettings.VDensityShowStyle;
            res.hcf = m_scanData.DisplaySettings.GetDensCoeff(res.HDensityShowStyle);
            res.vcf = m_scanData.DisplaySettings.GetDensCoeff(res.VDensityShowStyle);

            res.HDensityCoeff = m_scanData.DisplaySettings.GetHDensCoeff();
            res.VDensCoeff = m_scanData.DisplaySettings.GetVDensCoeff();

            return res;
        }

        /// <summary>
        /// The cloned preview settings get the preview regions assigned to ScanRegions, so the
        /// dialog works on the preview area and the stored preview settings stay unchanged until
        /// OK.
        /// </summary>
        public ResolutionParameters GetPreviewResolutionParameters()
        {
            ResolutionParameters res = new ResolutionParameters();

            res.mode = m_scanData.PreviewModeSettings.Clone();
            res.RegionsD = m_scanData.RegionsPreview;
            res.mode.ScanRegions = m_scanData.RegionsPreview;

            res.CentralDistance = m_scanData.DisplaySettings.CentralDistance / 1000.0;
            res.UseMetrics = m_scanData.DisplaySettings.UseMetrics;

            res.HDensityShowStyle = (ShowResolutionMode)m_scanData.DisplaySettings.HDensityShowStyle;
            res.VDensityShowStyle = (ShowResolutionMode)m_scanData.DisplaySettings.VDensityShowStyle;
            res.hcf = m_scanData.DisplaySettings.GetDensCoeff(res.HDensityShowStyle);
            res.vcf = m_scanData.DisplaySettings.GetDensCoeff(res.VDensityShowStyle);

            res.HDensityCoeff = m_scanData.DisplaySettings.GetHDensCoeff();
            res.VDensCoeff = m_scanData.DisplaySettings.GetVDensCoeff();

            return res;
        }


        /// <summary>
        /// The dialog edits res.mode; on OK it is cloned separately into the saved and current
        /// settings, so the two never share an instance. The preview mode is also saved to
        /// preferences here before pushing preferences and resyncing.
        /// </summary>
        private void buttonModifyDensity_Click(object sender, EventArgs e)
        {
            ResolutionParameters res = GetResolutionParameters();
            if (OnModify != null)
                OnModify(this, new EventArgs());
            var dlgScanDensity = new ScanDensityDialog(res, m_scanData.GetCalculator());
            dlgScanDensity.InitializeFields(m_scanData.RegionsGui);
            System.Windows.Forms.DialogResult result = dlgScanDensity.ShowDialog(Form.ActiveForm);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                m_scanData.savedPrms.ScanParams = res.mode.Clone();
                m_scanData.CurrentModeSettings = res.mode.Clone();

                m_scanData.SyncDownModeSettings(m_scanData.m_CurrentUserMode, m_scanData.CurrentModeSettings);
                m_scanData.SavePreviewModeToPreferences(m_scanData.PreviewModeSettings);
                m_scanData.PushPreferencesToModel();
                SyncUpParameters();
                if (m_scanData.doSyncDown)
                {
                    m_scanData.UpdatePreferences();
                    m_scanData.PushParametersToModel();
                }
            }
        }

        /// <summary>
        /// Preview changes only refresh the preview labels and preferences; no parameters are
        /// pushed to the model.
        /// </summary>
        private void buttonModifyPreviewDensity_Click(object sender, EventArgs e)
        {
            ResolutionParameters res = GetPreviewResolutionParameters();
            if (OnModify != null)
                OnModify(this, new EventArgs());
            var dlgScanDensity = new ScanDensityDialog(res, m_scanData.GetCalculator());
            dlgScanDensity.InitializeFields(m_scanData.RegionsPreviewGui);
            System.Windows.Forms.DialogResult result = dlgScanDensity.ShowDialog(Form.ActiveForm);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                m_scanData.PreviewModeSettings = res.mode.Clone();
                UpdatePreviewDensityText();
                UpdatePreviewSettingsText();
                m_scanData.SavePreviewModeToPreferences(m_scanData.PreviewModeSettings);
            }
        }

        /// <summary>
        /// Converts a region array into dialog fields. The defaults 0 to 185 with front and back
        /// both true are kept for a full volume or when ToSector returns null; in both cases btm
        /// and top come from IsFullVolume. A non-null result holds from, to, bottom and top in that
        /// order.
        /// </summary>
        SectorData GetSectorData(double[] _region)
        {
            double from = 0;
            double to = 185;
            Boolean front = true;
            Boolean back = true;

            double top;
            double btm;
            Boolean fv = ZPolygon.IsFullVolume(_region, out btm, out top);
            if (!fv)
            {
                double[] d = ZPolygon.ToSector(_region, out front, out back);
                if (d != null)
                {
                    from = d[0];
                    to = d[1];
                    btm = d[2];
                    top = d[3];
                }
            }
            SectorData s = new SectorData
            {
                fv = fv,
                from = from,
                to = to,
                btm = btm,
                top = top,
                front = front,
                back = back
            };
            return s;
        }


        /// <summary>
        /// Plain field set passed to ScanSectorDialog.InitializeFields.
        /// </summary>
        public class SectorData
        {
            public double top;
            public double btm;
            public Boolean front;
            public Boolean back;
            public double from;
            public double to;
            public Boolean fv;
        }

       
        /// <summary>
        /// The current settings' regions are first reset to the saved ones, so the dialog starts
        /// from the last saved sector. OK applies the new selection and syncs; cancel calls
        /// ResetModeSettings.
        /// </summary>
        private void buttonModifySector_Click(object sender, EventArgs e)
        {
            if (OnModify != null)
                OnModify(this, new EventArgs());
            var dlgScanSector = new ScanSectorDialog();
            m_RegionsSel = new RegionsGUISelection();

            double[] regions = m_scanData.savedPrms.ScanParams.ScanRegions;
            m_scanData.CurrentModeSettings.ScanRegions = regions;
            SectorData d = GetSectorData(regions);
            dlgScanSector.InitializeFields(d, m_RegionsSel);

            System.Windows.Forms.DialogResult result = dlgScanSector.ShowDialog(Form.ActiveForm);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                UpdateRegionsFromControls();
                m_scanData.SyncDownModeSettings(m_scanData.m_CurrentUserMode, m_scanData.CurrentModeSettings);
                SyncUpParameters();
                if (m_scanData.doSyncDown)
                {
                    m_scanData.UpdatePreferences();
                    m_scanData.PushParametersToModel();
                }
            }
            else
            {
                m_scanData.ResetModeSettings();
            }
        }

        /// <summary>
        /// Starts from the preview regions; OK stores the new preview sector, saves the preview
        /// mode and resyncs, while cancel calls ResetModeSettings.
        /// </summary>
        private void buttonModifyPreviewSector_Click(object sender, EventArgs e)
        {
            if (OnModify != null)
                OnModify(this, new EventArgs());
            var dlgScanSector = new ScanSectorDialog();
            m_RegionsSel = new RegionsGUISelection();

            SectorData d = GetSectorData(m_scanData.RegionsPreview);
            dlgScanSector.InitializeFields(d, m_RegionsSel);

            System.Windows.Forms.DialogResult result = dlgScanSector.ShowDialog(Form.ActiveForm);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                UpdatePreviewSector();
                m_scanData.SavePreviewModeToPreferences(m_scanData.PreviewModeSettings);

                SyncUpParameters();
            }
            else
            {
                m_scanData.ResetModeSettings();
            }
        }

        /// <summary>
        /// Unless force is set, a selection equal to the current one is ignored, so an unchanged
        /// dialog does not rewrite the regions.
        /// </summary>
        public void UpdateRegionsFromControls(bool force = false)
        {
            if (!force)
                if (m_RegionsSel.Equals(m_scanData.RegionsGui))
                    return;
            m_scanData.RegionsGui = m_RegionsSel;
            double[] regions = m_scanData.RegionsGui.GetRegions();
            m_scanData.UpdateRegions(regions);
        }

        /// <summary>
        /// Always applies the selection, with no equality check.
        /// </summary>
        public void UpdatePreviewSector()
        {
            m_scanData.RegionsPreviewGui = m_RegionsSel;
            double[] regions = m_scanData.RegionsPreviewGui.GetRegions();
            m_scanData.UpdateRegionsPreview(regions);
        }

        /// <summary>
        /// The modal dialog is offset 5 pixels from this control's Location, which is relative to
        /// its parent. After it closes, the configuration is read back whatever the dialog result,
        /// and the calculator returns new current settings for that configuration name.
        /// </summary>
        private void m_btnCfg_Click(object sender, EventArgs e)
        {
            m_ucChooseConfig.Enabled = true;
            Point loc = this.Location;
            loc.X += 5;
            loc.Y += 5;
            m_ucChooseConfig.Loc = loc;
            m_ucChooseConfig.ShowDialog(this);
            ml_scannerCfg.Text = m_scanData.Configuration;
            m_scanData.CurrentModeSettings.ConfigurationName = m_scanData.Configuration;
            m_scanData.Configuration = m_scanData.Configuration;
            m_scanData.CurrentModeSettings = m_scanData.GetCalculator().SetConfiguration(m_scanData.CurrentModeSettings, m_scanData.CurrentModeSettings.ConfigurationName);
            SyncUp();
        }

        public void SyncUp()
        {
            if (this.InvokeRequired)
                this.Invoke(new MethodInvoker(_SyncUp));
            else
                _SyncUp();
        }

        /// <summary>
        /// m_first is cleared on the first call; each call then does a normal full sync.
        /// </summary>
        public void _SyncUp()
        {
            if (m_scanData == null)
                return;

            if (m_first)
            { m_first = false; }

            SyncUpParameters();
        }

        void ScanFileName()
        {
            ml_outputFn.Text = m_val;
        }

        string m_val;
        /// <summary>
        /// The value goes through a field because MethodInvoker takes no arguments. Invoke is used
        /// even on the UI thread, so the label needs a created handle; a non-string val makes the
        /// cast throw.
        /// </summary>
        public void ScanFileName_Changed(string name, object val)
        {
            m_val = (string)val;
            ml_outputFn.Invoke(new MethodInvoker(ScanFileName));
        }

        void _SyncUpScanFileName()
        {
            ml_outputFn.Text = m_val1;
        }

        string m_val1;
        /// <summary>
        /// Uses its own field, separate from ScanFileName_Changed, so the two paths do not
        /// overwrite each other's pending value.
        /// </summary>
        public void SyncUpScanFileName(string val)
        {
            m_val1 = val;
            if (this.InvokeRequired)
                ml_outputFn.Invoke(new MethodInvoker(_SyncUpScanFileName));
            else
                _SyncUpScanFileName();
        }
    }
}

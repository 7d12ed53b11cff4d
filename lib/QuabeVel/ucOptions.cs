/*
 * Binds the scan-option check boxes to the shared scan-parameter object in both directions, and
 * must be set up with Init before any sync. SyncUp reads the fan status, then copies the options
 * into the boxes on the UI thread while doSyncDown is cleared, so the boxes' CheckedChanged
 * handlers do not write half-set values back. SyncDown copies the boxes into the options under the
 * same lock and then calls SyncDownOptions. The emulation box and ID text box write the emulated
 * scanner ID into a static hardware-debugging setting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Color = System.Drawing.Color;

namespace QuabeVel
{
    public partial class ucOptions : System.Windows.Forms.UserControl
    {

        SPCViews.SPCFormManager model;

        SPCViews.GUIScanParameters m_scanData;

        public ucOptions()
        {
            InitializeComponent();
        }

        public void Init(SPCViews.SPCFormManager _formManager, SPCViews.GUIScanParameters _scanData)
        {
            model = _formManager;
            m_scanData = _scanData;
            // The combo is filled with the TiltSearchMode enum names and the second one is
            // selected, so the enum needs at least two members or Items[1] throws
            // ArgumentOutOfRangeException.
            m_comTilt.Items.AddRange(Enum.GetNames(typeof(norlania.valsato.ispc.TiltSearchMode)));
            m_comTilt.Text = m_comTilt.Items[1].ToString();
        }

        public void _SyncUp(bool fanStatus)
        {
            bool oldMode = m_scanData.doSyncDown;
            try
            {
                // Setting Checked below fires SyncDownOn_Changed for each box that changes; with
                // the flag cleared those calls do nothing, and the finally block restores the flag
                // even if a setter throws.
                m_scanData.doSyncDown = false;

                this.m_checkBoxForce.Checked = m_scanData.m_ScanOptions.ForceFindZero;
                this.m_checkBoxFrCur.Checked = m_scanData.m_ScanOptions.PanCur;
                this.m_cbMirrorDown.Checked = m_scanData.m_ScanOptions.MirrorDown;
                this.m_cbSound.Checked = m_scanData.m_ScanOptions.SoundOn;
                this.m_cbReturn.Checked = m_scanData.m_ScanOptions.PanRet;
                this.m_detailedLog.Checked = m_scanData.m_ScanOptions.DetailedLog;
                this.m_checkBoxDelete.Checked = m_scanData.m_ScanOptions.DeletePreview;
                this.m_checkBoxExport.Checked = m_scanData.m_ScanOptions.PreviewAutoExport;
                this.m_cbIgnoreCameraError.Checked = m_scanData.m_ScanOptions.IgnoreCameraError;
                this.m_checkBoxDate.Checked = m_scanData.m_ScanOptions.InsertDate;

                // The fan box is not guarded by doSyncDown: if fanStatus differs from the box,
                // m_cbFansOn_CheckedChanged runs and writes the status to the hardware again.
                this.m_cbFansOn.Checked = fanStatus;

            }
            finally
            {
                m_scanData.doSyncDown = oldMode;
            }
        }

        public void SyncUp()
        {
            // The lock stays held while Invoke waits for the UI thread, so reading the options and
            // setting the boxes happen as one step with no SyncDown writing in between.
            lock (m_scanData)
            {

                bool fanStatus;
                SPCViews.ModelWrapper modelWrapper = model.ModelWrapper;
                fanStatus = false;
                // If the fan status cannot be read, the box keeps its current state.
                try
                {
                    fanStatus = modelWrapper.GetFanStatus();
                }
                catch (Exception)
                {
                    fanStatus = m_cbFansOn.Checked;
                }

                if (InvokeRequired)
                {
                    // Invoke blocks until _SyncUp has finished on the UI thread, which keeps the
                    // lock held for the whole copy.
                    this.Invoke(new FunBul(_SyncUp), new object[] { fanStatus });
                }
                else {
                    _SyncUp(fanStatus);
                }
            }
        }

        /// <summary>
        /// Holds the text box's colour from before it was turned red for an unparsable ID, so a
        /// later valid ID can restore it.
        /// </summary>
        private Color IDColor = DefaultForeColor;

        private delegate void FunBul(bool on);

        /// <summary>
        /// Marshals itself to the UI thread. The update button needs both flags: with
        /// _mediaAvailable false and _enable true it stays disabled while the other controls are
        /// enabled.
        /// </summary>
        public void EnableAll(bool _mediaAvailable, bool _enable)
        {
            if (InvokeRequired)
            {
                Invoke(new EA(EnableAll), new object[] { _mediaAvailable, _enable });
                return;
            }
            this.m_checkBoxForce.Enabled = _enable;
            this.m_checkBoxFrCur.Enabled = _enable;

            this.m_cbMirrorDown.Enabled = _enable;
            this.m_cbSound.Enabled = _enable;
            this.m_cbReturn.Enabled = _enable;

            this.m_detailedLog.Enabled = _enable;

            this.m_checkBoxDelete.Enabled = _enable;
            this.m_checkBoxExport.Enabled = _enable;

            this.m_btnUpdate.Enabled = _mediaAvailable && _enable;

            this.m_btnSaveOptions.Enabled = _enable;

            this.m_cbFansOn.Enabled = _enable;
            this.m_cbIgnoreCameraError.Enabled = _enable;

            m_btnEraseData.Enabled = m_comTilt.Enabled = _enable;
        }

        private delegate void EA(bool _mediaAvailable, bool _enable);
        private delegate void _SD();

        public void SyncDown()
        {
            if (InvokeRequired)
            {
                this.Invoke(new _SD(SyncDown));
                return;
            }
            bool oldMode;
            // The thread that holds the lock may be waiting for this one in Invoke, so the UI
            // thread does not wait for it; that sync-up sets the boxes again.
            if (!Monitor.TryEnter(m_scanData))
                return;
            try
            {
                oldMode = m_scanData.doSyncDown;
                // Cleared so the writes below cannot start another sync, and restored before the
                // lock is released.
                m_scanData.doSyncDown = false;
                m_scanData.m_ScanOptions.ForceFindZero = this.m_checkBoxForce.Checked;
                m_scanData.m_ScanOptions.PanCur = this.m_checkBoxFrCur.Checked;
                m_scanData.m_ScanOptions.MirrorDown = this.m_cbMirrorDown.Checked;
                m_scanData.m_ScanOptions.SoundOn = this.m_cbSound.Checked;
                m_scanData.m_ScanOptions.PanRet = this.m_cbReturn.Checked;
                m_scanData.m_ScanOptions.DetailedLog = this.m_detailedLog.Checked;
                m_scanData.m_ScanOptions.DeletePreview = this.m_checkBoxDelete.Checked;
                m_scanData.m_ScanOptions.PreviewAutoExport = this.m_checkBoxExport.Checked;
                m_scanData.m_ScanOptions.IgnoreCameraError = this.m_cbIgnoreCameraError.Checked;
                m_scanData.m_ScanOptions.InsertDate = this.m_checkBoxDate.Checked;
                m_scanData.doSyncDown = oldMode;
            }
            finally
            {
                Monitor.Exit(m_scanData);
            }
            // Runs only when the lock was taken and after it has been released, so the options are
            // passed on once per successful copy.
            m_scanData.SyncDownOptions();
        }

        public Button ButtonUpdateZendenix
        {
            get { return m_btnUpdate; }
        }

        public Button ButtonSave
        {
            get { return m_btnSaveOptions; }
        }
        public Button ButtonShutDownDART
        {
            get { return m_btnShutDown; }
        }

        public CheckBox CbLocal
        {
            get { return m_cbLocal; }
        }

        private void SyncDownOn_Changed(object sender, EventArgs e)
        {
            // Handlers can fire before Init has stored m_scanData, so a null check comes before
            // the flag is read.
            if (m_scanData != null && m_scanData.doSyncDown) SyncDown();
        }

        private void m_cbFansOn_CheckedChanged(object sender, EventArgs e)
        {
            if (m_cbFansOn == null)
                return;

            SPCViews.ModelWrapper wrapper = model.ModelWrapper;

            // Reading the status back makes the box show the hardware's state. If the user checks
            // the box but the hardware reports false, the box is set to false, this handler runs
            // once more, sets false, reads false and stops because Checked no longer changes.
            wrapper.SetFanStatus(m_cbFansOn.Checked);
            m_cbFansOn.Checked = wrapper.GetFanStatus();
        }

        private void n_cbEmulation_CheckedChanged(object sender, EventArgs e)
        {
            // The mode follows the box even when the ID text does not parse; in that case the
            // previous ID is kept and the text turns red.
            melvania.lib.HWEnv.HWDebugging.EmulationMode = n_cbEmulation.Checked;
            if (this.n_cbEmulation.Checked)
            {
                int scanner;

                bool res = Int32.TryParse(m_tbEmuID.Text, out scanner);
                if (res)
                {
                    melvania.lib.HWEnv.HWDebugging.EmulationScannerID = scanner;
                    m_tbEmuID.ForeColor = IDColor;
                }
                else
                {
                    IDColor = m_tbEmuID.ForeColor;
                    m_tbEmuID.ForeColor = Color.Red;
                }
            }
        }

        private void m_tbEmuID_TextChanged(object sender, EventArgs e)
        {
            int scanner;

            // Text edits update the ID even while emulation is off; text that does not parse is
            // ignored here and leaves the colour unchanged.
            bool res = Int32.TryParse(m_tbEmuID.Text, out scanner);
            if (res)
            {
                melvania.lib.HWEnv.HWDebugging.EmulationScannerID = scanner;
            }
        }

    }
}

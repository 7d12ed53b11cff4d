/*
 * A user control that edits the CameraParams held in a GUIScanParameters object. Init or SyncUp
 * fills the controls from those parameters with m_changeGoingOn set, so the text-box handlers keep
 * the stored values instead of reparsing. Each control's handler writes its value back. The
 * use-camera, connect-every-image and frame-count handlers also call UseCameraChanged, which asks
 * the form manager and scan data to resynchronise. EnableControls and EnableCameraControls enable
 * or disable the controls according to the camera state.
 */
using melvania.lib.Interfaces;
using System;
using System.Windows.Forms;
using SPCViews;


namespace QuabeVel
{
	public partial class ucCameraOptions : UserControl
	{
	    private SPCFormManager m_FormManager;
	    private GUIScanParameters m_scanData;
	    private bool m_changeGoingOn = false;
	    /// <summary>
	    /// Set while UseCameraChanged runs the sync calls, so a nested call on the same thread
	    /// skips them.
	    /// </summary>
	    private bool m_cameraCBchanging = false;
        
        private object _lock = new object();
		public ucCameraOptions()
		{
			InitializeComponent();
		    // All camera controls start disabled until EnableControls or EnableCameraControls is
		    // called.
		    EnableCameraControls(false);
		}

        public void Init(SPCFormManager _formManager, GUIScanParameters _scanData)
        {
            m_FormManager = _formManager;
            m_scanData = _scanData;
            // The handlers dereference m_scanData and m_FormManager, so Init must run before the
            // user can change a control.
            _syncup();
        }

        void _syncup()
        {
            m_changeGoingOn = true;
            CameraParams pars = m_scanData.m_CameraParams;
            if (pars != null)
            {
                m_tbTWait.Text = pars.TWait.ToString();
                m_cbMakeSeriesBeforeScan.Checked = pars.MakeSeriesBeforeScan;
                m_cbAdjustEveryShot.Checked = pars.AdjustEveryShot;
                m_cbConnectEveryShot.Checked = pars.ConnectEveryShot;
                // The check-box handlers are not guarded by m_changeGoingOn, so setting Checked
                // here writes the same value back and may run UseCameraChanged.
                m_cbForceHAngle.Checked = pars.ForceHorizontalStep;
                m_tbBrightness.Text = pars.OptimalBrightness.ToString();
                m_tbHAngle.Text = pars.HorizontalStep.ToString();
                // NumericUpDown throws if NFrame is outside 1 to 100, because the designer sets
                // minimum 1 and leaves the default maximum.
                m_udNFrame.Value = pars.NFrame;
            }
            m_changeGoingOn = false;
        }
        public void SyncUp()
        {
            // Re-invokes itself on the UI thread when called from another thread.
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(this.SyncUp));
                return;
            }
            // The saved options become the current parameter object before the controls are
            // refreshed from it.
            m_scanData.m_CameraParams = m_scanData.savedPrms.CameraOptions;
            _syncup();
        }

        public void EnableControls(CameraStatus _cameraStatus, bool _enable)
        {
            bool isOlympus = _cameraStatus == CameraStatus.OLYMPUS;
            bool isBuiltIn = _cameraStatus == CameraStatus.DMM1313Camera;

            bool HasCamera = isOlympus || isBuiltIn;
            // The update button needs both a camera status other than NOCAMERA and _enable.
            m_btnUpdateCameras.Enabled = _cameraStatus == CameraStatus.NOCAMERA ? false :  _enable;

            
            // When _enable is false these controls keep their current state. When it is true they
            // follow HasCamera, and the use-camera check is cleared if there is no camera.
            if (_enable)
            {
                m_cbMakeSeriesBeforeScan.Checked &= HasCamera;
                m_cbMakeSeriesBeforeScan.Enabled = HasCamera;   
                m_cbForceHAngle.Enabled = HasCamera;
                m_tbHAngle.Enabled = HasCamera;
                m_btnMakeSeries.Enabled = HasCamera;
                m_btnShot.Enabled = HasCamera;
                m_cbMakeSeriesBeforeScan.Enabled = HasCamera;
            }

            if(isBuiltIn)
            {
                m_cbMakeSeriesBeforeScan.Text = "Use Built-in Camera to Take Photos";
                // The frame-count controls are made visible for the built-in camera; other
                // statuses leave their visibility unchanged.
                m_udNFrame.Visible = label2.Visible = true;
            }
            
            m_udNFrame.Enabled = HasCamera;
            // The Olympus group is shown only for an Olympus camera and enabled only if _enable is
            // also true; the MVision group is not touched here.
            m_grpOlympus.Enabled = isOlympus ? _enable : false;
            m_grpOlympus.Visible = isOlympus;
        }

        public void EnableCameraControls(bool state)
        {
            m_udNFrame.Enabled = state;
            m_btnUpdateCameras.Enabled = state;
            m_cbMakeSeriesBeforeScan.Enabled = state;
            m_cbForceHAngle.Enabled = state;
            m_tbHAngle.Enabled = state;
            m_btnMakeSeries.Enabled = m_btnShot.Enabled = state;
            m_grpMVision.Enabled = state;
            m_grpOlympus.Enabled = state;
        }

        private void m_tbTWait_TextChanged(object sender, EventArgs e)
        {
            m_scanData.m_CameraParams.TWait = CheckAndCorrect(m_tbTWait, m_scanData.m_CameraParams.TWait);
        }
       

        /// <summary>
        /// Returns the number typed in _textbox, or _oldValue when the text is not an int or the
        /// control is setting the text itself. On a bad entry the text is put back with
        /// m_changeGoingOn set, so the TextChanged raised by that reset returns at once. Example:
        /// with 3 stored, typing "3x" reverts the box to "3" and returns 3; an emptied box also
        /// reverts.
        /// </summary>
        private int CheckAndCorrect(TextBox _textbox, int _oldValue)
        {
            if (m_changeGoingOn)
                return _oldValue;
            int value;
            if (Int32.TryParse(_textbox.Text, out value))
                return value;
            m_changeGoingOn = true;
            _textbox.Text = _oldValue.ToString();
            m_changeGoingOn = false;
            return _oldValue;
        }

        

        private void m_btnShot_Click(object sender, EventArgs e)
        {
            m_FormManager.ModelWrapper.ManualShot();
        }

        private void m_btnShotSeries_Click(object sender, EventArgs e)
        {
            m_FormManager.ModelWrapper.MakeSeriesOfShots();
        }

        private void m_cbMakeSeriesBeforeScan_CheckedChanged(object sender, EventArgs e)
        {
            UseCameraChanged(m_cbMakeSeriesBeforeScan.Checked);
        }

        public void UseCameraChanged(bool _checked)
        {
            // Monitor locks are re-entrant, so a nested call from the same thread gets in here and
            // is stopped only by m_cameraCBchanging.
            lock (_lock)
            {
                m_scanData.m_CameraParams.MakeSeriesBeforeScan = _checked;
                if (!m_cameraCBchanging)
                {
                    m_cameraCBchanging = true;
                    m_FormManager.SyncUpScanParameters();
                    m_scanData.SyncDownOptions();
                    m_cameraCBchanging = false;
                }
            }
        }

        private void m_tbBrightness_TextChanged(object sender, EventArgs e)
        {
            m_scanData.m_CameraParams.OptimalBrightness = CheckAndCorrect(m_tbBrightness, m_scanData.m_CameraParams.OptimalBrightness);
        }

        private void m_tbHAngle_TextChanged(object sender, EventArgs e)
        {
            m_scanData.m_CameraParams.HorizontalStep = CheckAndCorrect(m_tbHAngle, m_scanData.m_CameraParams.HorizontalStep);
        }

        private void m_cbConnectEveryShot_CheckedChanged(object sender, EventArgs e)
        {
            m_scanData.m_CameraParams.ConnectEveryShot = m_cbConnectEveryShot.Checked;
            // Passing the current use-camera state only serves to trigger resynchronisation of the
            // new value.
            UseCameraChanged(m_cbMakeSeriesBeforeScan.Checked);
        }

        

        private void m_cbAdjustEveryShot_CheckedChanged(object sender, EventArgs e)
        {
            m_scanData.m_CameraParams.AdjustEveryShot = m_cbAdjustEveryShot.Checked;
        }

        private void m_cbForceHAngle_CheckedChanged(object sender, EventArgs e)
        {
            m_scanData.m_CameraParams.ForceHorizontalStep = m_cbForceHAngle.Checked;
        }

        private void m_btnUpdateCameras_Click(object sender, EventArgs e)
        {
            m_FormManager.ModelWrapper.UpdateCamera();
            // The controls are re-enabled to match the camera status reported after the update.
            EnableControls(m_FormManager.ModelWrapper.GetCameraStatus(),true);
        }

        private void m_udNFrame_ValueChanged(object sender, EventArgs e)
        {
            // Unlike the adjust and force-angle handlers, this change is also resynchronised
            // through UseCameraChanged.
            m_scanData.m_CameraParams.NFrame = (int)m_udNFrame.Value;
            UseCameraChanged(m_cbMakeSeriesBeforeScan.Checked);
        }
	}
}

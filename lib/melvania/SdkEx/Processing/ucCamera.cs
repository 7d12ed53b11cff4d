/*
 * A settings panel that shows camera options, copies them to and from the "Camera" preferences
 * section, and fills CameraParams for a scan. Init stores the camera helper, and every later
 * enable or visibility decision reads its CameraStatus, so call Init before the GetXxxParams
 * methods. SyncUp loads stored values into the controls and SyncDown writes them back. The photo
 * buttons push the frame count into the camera function block and then ask the scanner set through
 * Scanner to take photos. Enabling depends on the camera status together with the flag from
 * EnableButtons.
 */
using System;
using System.Windows.Forms;


using melvania.lib.Gen;
using melvania.lib.RSParm;
using SysaVio;

using melvania.sc.ScanLib;
using melvania.sc.RalvivikBridge;

using melvania.lib.Interfaces;
using melvania.sc.HWCameras;

namespace melvania.SdkEx.Processing
{
	/// <summary>
	/// Camera settings control.
	/// </summary>
	public class ucCamera : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown m_udPause;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox m_cbAutoTake;
		private System.Windows.Forms.Button m_MakeSeries;
		private System.Windows.Forms.Button m_btnMakeSingleShot;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox m_cbConnectEveryShot;
		private System.Windows.Forms.CheckBox m_cbAdjustEveryShot;
		private System.Windows.Forms.NumericUpDown m_udBrightness;
		private System.Windows.Forms.CheckBox m_cbHAngle;
		private System.Windows.Forms.NumericUpDown m_udHAngle;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button m_btnUpdateCameras;
		private System.Windows.Forms.GroupBox m_grpOlympus;
		private System.Windows.Forms.GroupBox m_grpDMMCamera;

		/// <summary>
		/// Set by Init and read for the camera status, the default angle and UpdateCameras. It
		/// stays null until Init, which _CheckCameraControl treats as no camera.
		/// </summary>
		private ICameraHelper	m_helper		 = null;
		private NumericUpDown m_udNFrame;
		private Label label2;
		/// <summary>
		/// Set by EnableButtons and ANDed with camera readiness to enable the photo buttons.
		/// </summary>
		private bool			m_extraShotEnabled = false;
		/// <summary>
		/// Set through the Scanner property. While it is null, both photo buttons only log the
		/// click.
		/// </summary>
		private ScannerSpherical m_scanner = null;

		/// <summary>
		/// Disposes the designer container only on an explicit Dispose, not from a finalizer.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_cbAutoTake = new System.Windows.Forms.CheckBox();
			this.label4 = new System.Windows.Forms.Label();
			this.m_udPause = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.m_MakeSeries = new System.Windows.Forms.Button();
			this.m_btnMakeSingleShot = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.m_cbConnectEveryShot = new System.Windows.Forms.CheckBox();
			this.m_cbAdjustEveryShot = new System.Windows.Forms.CheckBox();
			this.m_udBrightness = new System.Windows.Forms.NumericUpDown();
			this.m_cbHAngle = new System.Windows.Forms.CheckBox();
			this.m_udHAngle = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.m_btnUpdateCameras = new System.Windows.Forms.Button();
			this.m_grpOlympus = new System.Windows.Forms.GroupBox();
			this.m_grpDMMCamera = new System.Windows.Forms.GroupBox();
			this.m_udNFrame = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.m_udPause)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udBrightness)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udHAngle)).BeginInit();
			this.m_grpOlympus.SuspendLayout();
			this.m_grpDMMCamera.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_udNFrame)).BeginInit();
			this.SuspendLayout();
			// 
			// m_cbAutoTake
			// 
			this.m_cbAutoTake.AutoSize = true;
			this.m_cbAutoTake.Location = new System.Drawing.Point(21, 64);
			this.m_cbAutoTake.Name = "m_cbAutoTake";
			this.m_cbAutoTake.Size = new System.Drawing.Size(201, 17);
			this.m_cbAutoTake.TabIndex = 7;
			this.m_cbAutoTake.Text = "Use External Camera to Take Photos";
			this.m_cbAutoTake.UseVisualStyleBackColor = true;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(217, 16);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(24, 13);
			this.label4.TabIndex = 6;
			this.label4.Text = "sec";
			// 
			// m_udPause
			// 
			this.m_udPause.Location = new System.Drawing.Point(173, 14);
			this.m_udPause.Name = "m_udPause";
			this.m_udPause.Size = new System.Drawing.Size(38, 20);
			this.m_udPause.TabIndex = 5;
			this.m_udPause.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(7, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(95, 13);
			this.label3.TabIndex = 4;
			this.label3.Text = "Pause after Photo:";
			// 
			// m_MakeSeries
			// 
			this.m_MakeSeries.Location = new System.Drawing.Point(24, 269);
			this.m_MakeSeries.Name = "m_MakeSeries";
			this.m_MakeSeries.Size = new System.Drawing.Size(114, 23);
			this.m_MakeSeries.TabIndex = 8;
			this.m_MakeSeries.Text = "Make Series";
			this.m_MakeSeries.UseVisualStyleBackColor = true;
			this.m_MakeSeries.Visible = false;
			this.m_MakeSeries.Click += new System.EventHandler(this.m_MakeSeries_Click);
			// 
			// m_btnMakeSingleShot
			// 
			this.m_btnMakeSingleShot.Location = new System.Drawing.Point(156, 269);
			this.m_btnMakeSingleShot.Name = "m_btnMakeSingleShot";
			this.m_btnMakeSingleShot.Size = new System.Drawing.Size(114, 23);
			this.m_btnMakeSingleShot.TabIndex = 8;
			this.m_btnMakeSingleShot.Text = "Make Single Photo";
			this.m_btnMakeSingleShot.UseVisualStyleBackColor = true;
			this.m_btnMakeSingleShot.Visible = false;
			this.m_btnMakeSingleShot.Click += new System.EventHandler(this.m_MakeSingleShot_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(7, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(102, 13);
			this.label1.TabIndex = 9;
			this.label1.Text = "Average Brightness:";
			// 
			// m_cbConnectEveryShot
			// 
			this.m_cbConnectEveryShot.AutoSize = true;
			this.m_cbConnectEveryShot.Location = new System.Drawing.Point(10, 42);
			this.m_cbConnectEveryShot.Name = "m_cbConnectEveryShot";
			this.m_cbConnectEveryShot.Size = new System.Drawing.Size(141, 17);
			this.m_cbConnectEveryShot.TabIndex = 11;
			this.m_cbConnectEveryShot.Text = "Connect on every image";
			this.m_cbConnectEveryShot.UseVisualStyleBackColor = true;
			// 
			// m_cbAdjustEveryShot
			// 
			this.m_cbAdjustEveryShot.AutoSize = true;
			this.m_cbAdjustEveryShot.Checked = true;
			this.m_cbAdjustEveryShot.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_cbAdjustEveryShot.Location = new System.Drawing.Point(10, 64);
			this.m_cbAdjustEveryShot.Name = "m_cbAdjustEveryShot";
			this.m_cbAdjustEveryShot.Size = new System.Drawing.Size(115, 17);
			this.m_cbAdjustEveryShot.TabIndex = 12;
			this.m_cbAdjustEveryShot.Text = "Adjust every image";
			this.m_cbAdjustEveryShot.UseVisualStyleBackColor = true;
			// 
			// m_udBrightness
			// 
			this.m_udBrightness.Location = new System.Drawing.Point(159, 14);
			this.m_udBrightness.Maximum = new decimal(new int[] {
            240,
            0,
            0,
            0});
			this.m_udBrightness.Minimum = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this.m_udBrightness.Name = "m_udBrightness";
			this.m_udBrightness.Size = new System.Drawing.Size(52, 20);
			this.m_udBrightness.TabIndex = 13;
			this.m_udBrightness.Value = new decimal(new int[] {
            90,
            0,
            0,
            0});
			// 
			// m_cbHAngle
			// 
			this.m_cbHAngle.AutoSize = true;
			this.m_cbHAngle.Location = new System.Drawing.Point(21, 87);
			this.m_cbHAngle.Name = "m_cbHAngle";
			this.m_cbHAngle.Size = new System.Drawing.Size(131, 17);
			this.m_cbHAngle.TabIndex = 15;
			this.m_cbHAngle.Text = "Force Horizontal Step:";
			this.m_cbHAngle.UseVisualStyleBackColor = true;
			// 
			// m_udHAngle
			// 
			this.m_udHAngle.Location = new System.Drawing.Point(182, 85);
			this.m_udHAngle.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
			this.m_udHAngle.Name = "m_udHAngle";
			this.m_udHAngle.Size = new System.Drawing.Size(48, 20);
			this.m_udHAngle.TabIndex = 16;
			this.m_udHAngle.Value = new decimal(new int[] {
            40,
            0,
            0,
            0});
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(236, 88);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(25, 13);
			this.label5.TabIndex = 17;
			this.label5.Text = "deg";
			// 
			// m_btnUpdateCameras
			// 
			this.m_btnUpdateCameras.Location = new System.Drawing.Point(19, 17);
			this.m_btnUpdateCameras.Name = "m_btnUpdateCameras";
			this.m_btnUpdateCameras.Size = new System.Drawing.Size(114, 23);
			this.m_btnUpdateCameras.TabIndex = 8;
			this.m_btnUpdateCameras.Text = "Update Cameras";
			this.m_btnUpdateCameras.UseVisualStyleBackColor = true;
			this.m_btnUpdateCameras.Click += new System.EventHandler(this.m_UpdateCameras_Click);
			// 
			// m_grpOlympus
			// 
			this.m_grpOlympus.Controls.Add(this.label3);
			this.m_grpOlympus.Controls.Add(this.m_udPause);
			this.m_grpOlympus.Controls.Add(this.label4);
			this.m_grpOlympus.Location = new System.Drawing.Point(19, 111);
			this.m_grpOlympus.Name = "m_grpOlympus";
			this.m_grpOlympus.Size = new System.Drawing.Size(260, 43);
			this.m_grpOlympus.TabIndex = 18;
			this.m_grpOlympus.TabStop = false;
			this.m_grpOlympus.Text = "Olympus";
			// 
			// m_grpDMMCamera
			// 
			this.m_grpDMMCamera.Controls.Add(this.label1);
			this.m_grpDMMCamera.Controls.Add(this.m_udBrightness);
			this.m_grpDMMCamera.Controls.Add(this.m_cbConnectEveryShot);
			this.m_grpDMMCamera.Controls.Add(this.m_cbAdjustEveryShot);
			this.m_grpDMMCamera.Location = new System.Drawing.Point(19, 161);
			this.m_grpDMMCamera.Name = "m_grpDMMCamera";
			this.m_grpDMMCamera.Size = new System.Drawing.Size(260, 93);
			this.m_grpDMMCamera.TabIndex = 19;
			this.m_grpDMMCamera.TabStop = false;
			this.m_grpDMMCamera.Text = "Built in Camera";
			// 
			// m_udNFrame
			// 
			this.m_udNFrame.Location = new System.Drawing.Point(210, 22);
			this.m_udNFrame.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.m_udNFrame.Name = "m_udNFrame";
			this.m_udNFrame.Size = new System.Drawing.Size(60, 20);
			this.m_udNFrame.TabIndex = 46;
			this.m_udNFrame.Value = new decimal(new int[] {
            8,
            0,
            0,
            0});
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(153, 22);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(47, 13);
			this.label2.TabIndex = 45;
			this.label2.Text = "NFrame:";
			// 
			// ucCamera
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_udNFrame);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.m_grpDMMCamera);
			this.Controls.Add(this.m_grpOlympus);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.m_udHAngle);
			this.Controls.Add(this.m_cbHAngle);
			this.Controls.Add(this.m_btnMakeSingleShot);
			this.Controls.Add(this.m_btnUpdateCameras);
			this.Controls.Add(this.m_MakeSeries);
			this.Controls.Add(this.m_cbAutoTake);
			this.Name = "ucCamera";
			this.Size = new System.Drawing.Size(320, 500);
			((System.ComponentModel.ISupportInitialize)(this.m_udPause)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udBrightness)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udHAngle)).EndInit();
			this.m_grpOlympus.ResumeLayout(false);
			this.m_grpOlympus.PerformLayout();
			this.m_grpDMMCamera.ResumeLayout(false);
			this.m_grpDMMCamera.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_udNFrame)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public ucCamera()
		{
			// Only builds the controls. The status-dependent enabling happens later in Init.
			InitializeComponent();
		}

		/// <summary>
		/// Stores the helper and immediately refreshes the controls from its current status.
		/// </summary>
		public void Init(ICameraHelper _helper)
		{
			m_helper = _helper;

			CheckCameraControl();
		}

		/// <summary>
		/// Write-only, so the panel can trigger photos but never exposes the scanner.
		/// </summary>
		public ScannerSpherical Scanner
		{
			set
			{
				m_scanner = value;
			}
		}

		#region Sync

		/// <summary>
		/// Sync up GUI with given params
		/// </summary>
		/// <param name="sProcPars">ProcessingParameters</param>
		/// <param name="sPrefPars">Preference Parameters</param>
		/// <param name="sScanPars">Scanning Parameters</param>
		public void SyncUp(ProjectParameters sProcPars, IVParams sPrefPars, IVParams sScanPars)
		{
			// Only the preferences section is read here. The processing and scanning parameters
			// are not touched.
			IVParams s = sPrefPars.GetSection("Camera");
			// Without a "Camera" section the controls keep their current values.
			if(s == null) { return; }

			m_cbAutoTake.Checked		= s.GetBool("MakeShots", false);
			// Pause and NFrame keep the default Maximum of 100, and NFrame has Minimum 1, so
			// stored values beyond these ranges also throw.
			m_udPause.Value				= s.GetInt("CameraPause", 3);
			m_cbAdjustEveryShot.Checked = s.GetBool("AdjustEveryShot", true);
			m_cbConnectEveryShot.Checked = s.GetBool("ConnectEveryShot", false);
			m_cbHAngle.Checked			= s.GetBool("ForceHAngle", false);

			// NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so
			// a stored brightness outside 20..240 fails here. The fallback 120 differs from the
			// designer's 90.
			m_udBrightness.Value		= s.GetInt("OptimalBrightness", 120);
			// The designer range is 0..360, so a stored step above 360 throws here.
			m_udHAngle.Value			= s.GetInt("CameraAngularStep", 40);
			m_udNFrame.Value			= s.GetInt("NFrame",8);
		}

		/// <summary>
		/// Sync down from GUI to params
		/// </summary>
		/// <param name="sProcPars">ProcessingParameters</param>
		/// <param name="sPrefPars">Preference Parameters</param>
		/// <param name="sScanPars">Scanning Parameters</param>
		public void SyncDown(ProjectParameters sProcPars, IVParams sPrefPars, IVParams sScanPars)
		{
			IVParams s = sPrefPars.GetSection("Camera");
			// Without a "Camera" section nothing is written, so edits made in the panel are not
			// stored.
			if(s == null) { return; }
			
			s.Set("MakeShots",			m_cbAutoTake.Checked);
			// The decimal is truncated to int. With the default DecimalPlaces of 0 the value is
			// already whole.
			s.Set("CameraPause",		(int)m_udPause.Value);
			s.Set("AdjustEveryShot",	m_cbAdjustEveryShot.Checked);
			s.Set("ConnectEveryShot",	m_cbConnectEveryShot.Checked);
			s.Set("ForceHAngle",		m_cbHAngle.Checked);
			s.Set("CameraAngularStep",	(int)m_udHAngle.Value);
			s.Set("OptimalBrightness",	(int)m_udBrightness.Value);
			s.Set("NFrame",				(int)m_udNFrame.Value);
	}

		#endregion

		/// <summary>
		/// Gets params from GUI
		/// </summary>
		/// <param name="_param">CameraParam to fill</param>
		public void GetUSBCamGUICameraParams(CameraParams _param)
		{
			// When the step is not forced, the helper's default is used, so Init must have been
			// called first or m_helper is null here.
			_param.HorizontalStep		 = m_cbHAngle.Checked ? (int) m_udHAngle.Value : m_helper.DefaultHAngle;
			// Records whether the step came from the user or from the helper. For example, when
			// the box is checked with 40 the step is 40; when it is unchecked the step is
			// DefaultHAngle.
			_param.ForceHorizontalStep	 = m_cbHAngle.Checked;
			// A series before the scan is requested only if the camera is neither in error nor
			// disconnected. The Olympus variant does not check the status.
			_param.MakeSeriesBeforeScan = m_cbAutoTake.Checked &&
										  m_helper.CameraStatus != CameraStatus.OutOfRange &&
										  m_helper.CameraStatus != CameraStatus.NOCAMERA;
			_param.AdjustEveryShot		 = m_cbAdjustEveryShot.Checked;
			_param.ConnectEveryShot		 = m_cbConnectEveryShot.Checked;
			_param.OptimalBrightness	 = (int) m_udBrightness.Value;
			_param.NFrame				 = (int) m_udNFrame.Value;
		}

		/// <summary>
		/// Fills only the step, the pause and the series flag. Brightness, frame count and per-shot
		/// options are left as they are in _param.
		/// </summary>
		public void GetOlympusCameraGUIParams(CameraParams _param)
		{
			_param.HorizontalStep		 = m_cbHAngle.Checked ? (int) m_udHAngle.Value : m_helper.DefaultHAngle;
			_param.ForceHorizontalStep	 = m_cbHAngle.Checked;
			// The pause in seconds from the Olympus group becomes the wait time.
			_param.TWait				 = (int) m_udPause.Value;
			_param.MakeSeriesBeforeScan = m_cbAutoTake.Checked;
		}

		/// <summary>
		/// Called from outside to allow or block extra photos, then re-applied to the buttons right
		/// away.
		/// </summary>
		public void EnableButtons(bool enabled)
		{
			m_extraShotEnabled = enabled;
			CheckCameraControl();
		}

		/// <summary>
		/// Safe to call from any thread because it routes the work to the UI thread.
		/// </summary>
		private void CheckCameraControl()
		{
			// Control properties must be changed on the thread that created the control, so calls
			// from other threads are marshalled here.
			if (this.InvokeRequired == true)
			{
				// Invoke blocks until the UI thread has run the update.
				this.Invoke(new MethodInvoker(_CheckCameraControl));
				return;
			}

			_CheckCameraControl();
		}

		/// <summary>
		/// Derives every enabled and visible state from one status read. For example, OLYMPUS gives
		/// cameraSet true and shows the Olympus group, while NOCAMERA disables the auto-take and
		/// angle options and both photo buttons.
		/// </summary>
		private void _CheckCameraControl()
		{
			// A null helper counts as disconnected, so before Init the camera options stay
			// disabled.
			CameraStatus st = m_helper == null ? CameraStatus.NOCAMERA : m_helper.CameraStatus;
			bool isOlympus = st == CameraStatus.OLYMPUS;
			// Both DMM1313Camera and IDSCamera count as the built-in camera.
			bool isFBBuiltIn = st == CameraStatus.DMM1313Camera || st == CameraStatus.IDSCamera;

			if (isFBBuiltIn)
			{
				m_MakeSeries.Visible = m_btnMakeSingleShot.Visible = m_udNFrame.Visible = label2.Visible = true;
				m_grpDMMCamera.Enabled = m_grpDMMCamera.Visible = true;
				m_cbAutoTake.Text = "Use Built-in Camera to Take Photos";
			}
			else
			{
				m_cbAutoTake.Text = "Use External Camera to Take Photos";
			}

			// True for the built-in camera or an Olympus, false for any other status.
			bool cameraSet	 = isFBBuiltIn ? true : isOlympus;

			m_cbAutoTake.Enabled = cameraSet;

			// The Olympus group is shown only for that status and hidden for every other one.
			m_grpOlympus.Enabled = isOlympus;
			m_grpOlympus.Visible = isOlympus;
			
			m_cbHAngle.Enabled   = cameraSet;
			m_udHAngle.Enabled   = cameraSet;

			// Extra photos need both the flag from EnableButtons and a ready camera.
			m_btnMakeSingleShot.Enabled		= m_extraShotEnabled && cameraSet;
			m_MakeSeries.Enabled			= m_extraShotEnabled && cameraSet;
		}

		/// <summary>
		/// Unchecks auto-take so a later GetXxxParams call requests no series.
		/// </summary>
		public void TurnOff()
		{
			// Only the check box changes. Preferences keep the old value until SyncDown.
			m_cbAutoTake.Checked = false;
		}

		/// <summary>
		/// Takes a series of extra photos with the current frame count.
		/// </summary>
		private void m_MakeSeries_Click(object sender, System.EventArgs e)
		{
			LogWin.Default.Log.WriteLine("MakeSeries Button pressed");
			if (m_scanner != null)
			{
				// The helper is looked up by role in the scan modules. The cast throws if a block
				// of another type is registered under that role.
				FBCameraHelper helper = (FBCameraHelper) Scan.Modules.Fblocks[FBRole.FBCameraHelper];
				// The frame count is pushed into the camera block and synced down before the
				// series, so the current NFrame is used.
				helper.GetCameraScanParams().NFrame = (int) m_udNFrame.Value;
				helper.SyncDownParameters();
				// Runs only after the parameters are synced down, so the scanner sees the new
				// NFrame.
				m_scanner.MakeExtraPhotosSeries();
			}
		}

		/// <summary>
		/// Same order as the series button, but asks for one photo.
		/// </summary>
		private void m_MakeSingleShot_Click(object sender, System.EventArgs e)
		{
			LogWin.Default.Log.WriteLine("MakeSingleShot Button pressed");
			if (m_scanner != null)
			{
				FBCameraHelper helper = (FBCameraHelper) Scan.Modules.Fblocks[FBRole.FBCameraHelper];
				helper.GetCameraScanParams().NFrame = (int) m_udNFrame.Value;
				helper.SyncDownParameters();
				m_scanner.MakeSinglePhoto();
			}
		}

		/// <summary>
		/// Re-detects the cameras through the helper. Without Init it does nothing.
		/// </summary>
		private void m_UpdateCameras_Click(object sender, EventArgs e)
		{
			if (m_helper != null)
			{
				m_helper.UpdateCameras();
				// Refreshes the controls because the camera status may have changed.
				CheckCameraControl();
			}
		}
	} // End of class
} // End of namespace bs.SdkEx.Processing

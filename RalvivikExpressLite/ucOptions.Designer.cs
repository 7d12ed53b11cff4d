namespace RalvivikExpressLite {
	public partial class ucOptions : System.Windows.Forms.UserControl 
    {
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {

			this.m_panelDock = new System.Windows.Forms.Panel();
			this.m_cbPrecomputedStream = new System.Windows.Forms.CheckBox();
			this.groupBox_series = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.m_time = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.m_buttonScan = new System.Windows.Forms.Button();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.m_cBProgr = new System.Windows.Forms.CheckBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.m_cbTilt = new System.Windows.Forms.CheckBox();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.m_checkBoxDate = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_cbAutoCloseBMP = new System.Windows.Forms.CheckBox();
			this.m_cbShowRTBmp = new System.Windows.Forms.CheckBox();
			this.m_cbReturn = new System.Windows.Forms.CheckBox();
			this.m_rbNoneS = new System.Windows.Forms.RadioButton();
			this.m_rbBAS = new System.Windows.Forms.RadioButton();
			this.m_btnMirrorDown = new System.Windows.Forms.Button();
			this.m_rbBeforeS = new System.Windows.Forms.RadioButton();
			this.m_cbMirrorDown = new System.Windows.Forms.CheckBox();
			this.mb_UseProc = new System.Windows.Forms.CheckBox();
			this.m_checkBoxFrCur = new System.Windows.Forms.CheckBox();
			this.m_checkBoxForce = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.m_checkBoxPrFC = new System.Windows.Forms.CheckBox();
			this.m_rbNone = new System.Windows.Forms.RadioButton();
			this.m_rbBA = new System.Windows.Forms.RadioButton();
			this.m_rbBefore = new System.Windows.Forms.RadioButton();
			this.m_groupFans = new System.Windows.Forms.GroupBox();
			this.m_fansButton = new System.Windows.Forms.Button();
			this.m_lbFansState = new System.Windows.Forms.Label();
			this.m_DetailedLog = new System.Windows.Forms.CheckBox();
			this.m_cbIgnoreCameraError = new System.Windows.Forms.CheckBox();
			this.m_panelDock.SuspendLayout();
			this.groupBox_series.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_time)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			this.groupBox6.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.m_groupFans.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_panelDock
			// 
			this.m_panelDock.AutoScroll = true;
			this.m_panelDock.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.m_panelDock.Controls.Add(this.m_cbPrecomputedStream);
			this.m_panelDock.Controls.Add(this.groupBox_series);
			this.m_panelDock.Controls.Add(this.groupBox6);
			this.m_panelDock.Controls.Add(this.groupBox4);
			this.m_panelDock.Controls.Add(this.groupBox5);
			this.m_panelDock.Controls.Add(this.groupBox3);
			this.m_panelDock.Controls.Add(this.groupBox1);
			this.m_panelDock.Controls.Add(this.groupBox2);
			this.m_panelDock.Controls.Add(this.m_groupFans);
			this.m_panelDock.Controls.Add(this.m_DetailedLog);
			this.m_panelDock.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_panelDock.Location = new System.Drawing.Point(0, 8);
			this.m_panelDock.Name = "m_panelDock";
			this.m_panelDock.Size = new System.Drawing.Size(397, 767);
			this.m_panelDock.TabIndex = 27;
			// 
			// m_cbPrecomputedStream
			// 
			this.m_cbPrecomputedStream.AutoSize = true;
			this.m_cbPrecomputedStream.Location = new System.Drawing.Point(12, 740);
			this.m_cbPrecomputedStream.Name = "m_cbPrecomputedStream";
			this.m_cbPrecomputedStream.Size = new System.Drawing.Size(172, 17);
			this.m_cbPrecomputedStream.TabIndex = 37;
			this.m_cbPrecomputedStream.Text = "Generate Precomputed Stream";
			this.m_cbPrecomputedStream.UseVisualStyleBackColor = true;
			this.m_cbPrecomputedStream.CheckedChanged += new System.EventHandler(this.m_cbPrecomputedStream_CheckedChanged);
			// 
			// groupBox_series
			// 
			this.groupBox_series.Controls.Add(this.label2);
			this.groupBox_series.Controls.Add(this.m_time);
			this.groupBox_series.Controls.Add(this.label1);
			this.groupBox_series.Controls.Add(this.m_buttonScan);
			this.groupBox_series.Controls.Add(this.numericUpDown1);
			this.groupBox_series.Location = new System.Drawing.Point(3, 652);
			this.groupBox_series.Name = "groupBox_series";
			this.groupBox_series.Size = new System.Drawing.Size(379, 82);
			this.groupBox_series.TabIndex = 36;
			this.groupBox_series.TabStop = false;
			this.groupBox_series.Text = "Scan Series";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(130, 25);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(92, 13);
			this.label2.TabIndex = 45;
			this.label2.Text = "Interval in minutes";
			// 
			// m_time
			// 
			this.m_time.Location = new System.Drawing.Point(133, 47);
			this.m_time.Name = "m_time";
			this.m_time.Size = new System.Drawing.Size(86, 20);
			this.m_time.TabIndex = 44;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 25);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(89, 13);
			this.label1.TabIndex = 43;
			this.label1.Text = "Number of Scans";
			// 
			// m_buttonScan
			// 
			this.m_buttonScan.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.m_buttonScan.Location = new System.Drawing.Point(262, 32);
			this.m_buttonScan.Name = "m_buttonScan";
			this.m_buttonScan.Size = new System.Drawing.Size(111, 24);
			this.m_buttonScan.TabIndex = 42;
			this.m_buttonScan.Text = "Scan";
			// 
			// numericUpDown1
			// 
			this.numericUpDown1.Location = new System.Drawing.Point(9, 47);
			this.numericUpDown1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Size = new System.Drawing.Size(86, 20);
			this.numericUpDown1.TabIndex = 0;
			this.numericUpDown1.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.m_cBProgr);
			this.groupBox6.Location = new System.Drawing.Point(3, 599);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(175, 45);
			this.groupBox6.TabIndex = 35;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "Scan Progress";
			// 
			// m_cBProgr
			// 
			this.m_cBProgr.AutoSize = true;
			this.m_cBProgr.Checked = true;
			this.m_cBProgr.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_cBProgr.Location = new System.Drawing.Point(6, 19);
			this.m_cBProgr.Name = "m_cBProgr";
			this.m_cBProgr.Size = new System.Drawing.Size(59, 17);
			this.m_cBProgr.TabIndex = 38;
			this.m_cBProgr.Text = "On/Off";
			this.m_cBProgr.UseVisualStyleBackColor = true;
			this.m_cBProgr.CheckedChanged += new System.EventHandler(this.m_cBProgr_CheckedChanged);
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.m_cbTilt);
			this.groupBox4.Location = new System.Drawing.Point(184, 547);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(175, 46);
			this.groupBox4.TabIndex = 34;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Tilt";
			// 
			// m_cbTilt
			// 
			this.m_cbTilt.AutoSize = true;
			this.m_cbTilt.Checked = true;
			this.m_cbTilt.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_cbTilt.Location = new System.Drawing.Point(6, 19);
			this.m_cbTilt.Name = "m_cbTilt";
			this.m_cbTilt.Size = new System.Drawing.Size(76, 17);
			this.m_cbTilt.TabIndex = 38;
			this.m_cbTilt.Text = "Tilt On/Off";
			this.m_cbTilt.UseVisualStyleBackColor = true;
			this.m_cbTilt.CheckedChanged += new System.EventHandler(this.m_cbTilt_CheckedChanged);
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.checkBox1);
			this.groupBox5.Location = new System.Drawing.Point(3, 528);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(175, 46);
			this.groupBox5.TabIndex = 33;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Sound";
			// 
			// checkBox1
			// 
			this.checkBox1.AutoSize = true;
			this.checkBox1.Location = new System.Drawing.Point(6, 19);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(89, 17);
			this.checkBox1.TabIndex = 38;
			this.checkBox1.Text = "Audio On/Off";
			this.checkBox1.UseVisualStyleBackColor = true;
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.m_checkBoxDate);
			this.groupBox3.Location = new System.Drawing.Point(3, 423);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(379, 46);
			this.groupBox3.TabIndex = 31;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "C3d file name generation";
			// 
			// m_checkBoxDate
			// 
			this.m_checkBoxDate.AutoSize = true;
			this.m_checkBoxDate.Location = new System.Drawing.Point(9, 19);
			this.m_checkBoxDate.Name = "m_checkBoxDate";
			this.m_checkBoxDate.Size = new System.Drawing.Size(153, 17);
			this.m_checkBoxDate.TabIndex = 38;
			this.m_checkBoxDate.Text = "Insert date in c3d file name";
			this.m_checkBoxDate.UseVisualStyleBackColor = true;
			this.m_checkBoxDate.CheckedChanged += new System.EventHandler(this.m_checkBoxDate_CheckedChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.m_cbIgnoreCameraError);
			this.groupBox1.Controls.Add(this.m_cbAutoCloseBMP);
			this.groupBox1.Controls.Add(this.m_cbShowRTBmp);
			this.groupBox1.Controls.Add(this.m_cbReturn);
			this.groupBox1.Controls.Add(this.m_rbNoneS);
			this.groupBox1.Controls.Add(this.m_rbBAS);
			this.groupBox1.Controls.Add(this.m_btnMirrorDown);
			this.groupBox1.Controls.Add(this.m_rbBeforeS);
			this.groupBox1.Controls.Add(this.m_cbMirrorDown);
			this.groupBox1.Controls.Add(this.mb_UseProc);
			this.groupBox1.Controls.Add(this.m_checkBoxFrCur);
			this.groupBox1.Controls.Add(this.m_checkBoxForce);
			this.groupBox1.Location = new System.Drawing.Point(3, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(379, 283);
			this.groupBox1.TabIndex = 27;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Scan Options";
			// 
			// m_cbAutoCloseBMP
			// 
			this.m_cbAutoCloseBMP.AutoSize = true;
			this.m_cbAutoCloseBMP.Location = new System.Drawing.Point(9, 129);
			this.m_cbAutoCloseBMP.Name = "m_cbAutoCloseBMP";
			this.m_cbAutoCloseBMP.Size = new System.Drawing.Size(228, 17);
			this.m_cbAutoCloseBMP.TabIndex = 42;
			this.m_cbAutoCloseBMP.Text = "Automatically close Runtime image window";
			this.m_cbAutoCloseBMP.UseVisualStyleBackColor = true;
			this.m_cbAutoCloseBMP.CheckedChanged += new System.EventHandler(this.m_cbAutoCloseBMP_CheckedChanged);
			// 
			// m_cbShowRTBmp
			// 
			this.m_cbShowRTBmp.AutoSize = true;
			this.m_cbShowRTBmp.Checked = true;
			this.m_cbShowRTBmp.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_cbShowRTBmp.Location = new System.Drawing.Point(9, 106);
			this.m_cbShowRTBmp.Name = "m_cbShowRTBmp";
			this.m_cbShowRTBmp.Size = new System.Drawing.Size(180, 17);
			this.m_cbShowRTBmp.TabIndex = 42;
			this.m_cbShowRTBmp.Text = "Show Rintime image during scan";
			this.m_cbShowRTBmp.UseVisualStyleBackColor = true;
			this.m_cbShowRTBmp.CheckedChanged += new System.EventHandler(this.m_cbShowRTBmp_CheckedChanged);
			// 
			// m_cbReturn
			// 
			this.m_cbReturn.AutoSize = true;
			this.m_cbReturn.Checked = true;
			this.m_cbReturn.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_cbReturn.Location = new System.Drawing.Point(9, 83);
			this.m_cbReturn.Name = "m_cbReturn";
			this.m_cbReturn.Size = new System.Drawing.Size(269, 17);
			this.m_cbReturn.TabIndex = 42;
			this.m_cbReturn.Text = "Return to Original Azimuth Position After Each Scan";
			this.m_cbReturn.UseVisualStyleBackColor = true;
			this.m_cbReturn.CheckedChanged += new System.EventHandler(this.m_cbReturn_CheckedChanged);
			// 
			// m_rbNoneS
			// 
			this.m_rbNoneS.AutoSize = true;
			this.m_rbNoneS.Location = new System.Drawing.Point(9, 221);
			this.m_rbNoneS.Name = "m_rbNoneS";
			this.m_rbNoneS.Size = new System.Drawing.Size(169, 17);
			this.m_rbNoneS.TabIndex = 2;
			this.m_rbNoneS.Text = "No Calibration Section in Scan";
			this.m_rbNoneS.UseVisualStyleBackColor = true;
			this.m_rbNoneS.CheckedChanged += new System.EventHandler(this.m_rbCalibSect_CheckedChanged);
			// 
			// m_rbBAS
			// 
			this.m_rbBAS.AutoSize = true;
			this.m_rbBAS.Checked = true;
			this.m_rbBAS.Location = new System.Drawing.Point(9, 198);
			this.m_rbBAS.Name = "m_rbBAS";
			this.m_rbBAS.Size = new System.Drawing.Size(221, 17);
			this.m_rbBAS.TabIndex = 1;
			this.m_rbBAS.TabStop = true;
			this.m_rbBAS.Text = "Calibration Section Before and After Scan";
			this.m_rbBAS.UseVisualStyleBackColor = true;
			this.m_rbBAS.CheckedChanged += new System.EventHandler(this.m_rbCalibSect_CheckedChanged);
			// 
			// m_btnMirrorDown
			// 
			this.m_btnMirrorDown.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.m_btnMirrorDown.Location = new System.Drawing.Point(6, 251);
			this.m_btnMirrorDown.Name = "m_btnMirrorDown";
			this.m_btnMirrorDown.Size = new System.Drawing.Size(111, 24);
			this.m_btnMirrorDown.TabIndex = 41;
			this.m_btnMirrorDown.Text = "Mirror Down";
			this.m_btnMirrorDown.Click += new System.EventHandler(this.m_btnMirrorDown_Click);
			// 
			// m_rbBeforeS
			// 
			this.m_rbBeforeS.AutoSize = true;
			this.m_rbBeforeS.Location = new System.Drawing.Point(9, 175);
			this.m_rbBeforeS.Name = "m_rbBeforeS";
			this.m_rbBeforeS.Size = new System.Drawing.Size(175, 17);
			this.m_rbBeforeS.TabIndex = 0;
			this.m_rbBeforeS.Text = "Calibration Section Before Scan";
			this.m_rbBeforeS.UseVisualStyleBackColor = true;
			this.m_rbBeforeS.CheckedChanged += new System.EventHandler(this.m_rbCalibSect_CheckedChanged);
			// 
			// m_cbMirrorDown
			// 
			this.m_cbMirrorDown.AutoSize = true;
			this.m_cbMirrorDown.Location = new System.Drawing.Point(9, 60);
			this.m_cbMirrorDown.Name = "m_cbMirrorDown";
			this.m_cbMirrorDown.Size = new System.Drawing.Size(166, 17);
			this.m_cbMirrorDown.TabIndex = 40;
			this.m_cbMirrorDown.Text = "Put Mirror to the Park Position";
			this.m_cbMirrorDown.UseVisualStyleBackColor = true;
			this.m_cbMirrorDown.CheckedChanged += new System.EventHandler(this.m_cbMirrorDown_CheckedChanged);
			// 
			// mb_UseProc
			// 
			this.mb_UseProc.Location = new System.Drawing.Point(152, 252);
			this.mb_UseProc.Name = "mb_UseProc";
			this.mb_UseProc.Size = new System.Drawing.Size(94, 24);
			this.mb_UseProc.TabIndex = 39;
			this.mb_UseProc.Text = "Use Filters";
			this.mb_UseProc.UseVisualStyleBackColor = true;
			this.mb_UseProc.CheckedChanged += new System.EventHandler(this.mb_UseProc_CheckedChanged);
			// 
			// m_checkBoxFrCur
			// 
			this.m_checkBoxFrCur.AutoSize = true;
			this.m_checkBoxFrCur.Location = new System.Drawing.Point(9, 37);
			this.m_checkBoxFrCur.Name = "m_checkBoxFrCur";
			this.m_checkBoxFrCur.Size = new System.Drawing.Size(245, 17);
			this.m_checkBoxFrCur.TabIndex = 36;
			this.m_checkBoxFrCur.Text = "Start a Full Volume Scan From Current Position";
			this.m_checkBoxFrCur.UseVisualStyleBackColor = true;
			this.m_checkBoxFrCur.CheckedChanged += new System.EventHandler(this.m_checkBoxFrCur_CheckedChanged);
			// 
			// m_checkBoxForce
			// 
			this.m_checkBoxForce.AutoSize = true;
			this.m_checkBoxForce.Checked = true;
			this.m_checkBoxForce.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_checkBoxForce.Location = new System.Drawing.Point(9, 14);
			this.m_checkBoxForce.Name = "m_checkBoxForce";
			this.m_checkBoxForce.Size = new System.Drawing.Size(241, 17);
			this.m_checkBoxForce.TabIndex = 21;
			this.m_checkBoxForce.Text = "Find Azimuth Reference Before the First Scan";
			this.m_checkBoxForce.UseVisualStyleBackColor = true;
			this.m_checkBoxForce.CheckedChanged += new System.EventHandler(this.m_checkBoxForce_CheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.m_checkBoxPrFC);
			this.groupBox2.Controls.Add(this.m_rbNone);
			this.groupBox2.Controls.Add(this.m_rbBA);
			this.groupBox2.Controls.Add(this.m_rbBefore);
			this.groupBox2.Location = new System.Drawing.Point(3, 292);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(379, 144);
			this.groupBox2.TabIndex = 30;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Preview Scan Options";
			// 
			// m_checkBoxPrFC
			// 
			this.m_checkBoxPrFC.AutoSize = true;
			this.m_checkBoxPrFC.Location = new System.Drawing.Point(9, 109);
			this.m_checkBoxPrFC.Name = "m_checkBoxPrFC";
			this.m_checkBoxPrFC.Size = new System.Drawing.Size(286, 17);
			this.m_checkBoxPrFC.TabIndex = 37;
			this.m_checkBoxPrFC.Text = "Start a Full Volume Preview Scan From Current Position";
			this.m_checkBoxPrFC.UseVisualStyleBackColor = true;
			this.m_checkBoxPrFC.CheckedChanged += new System.EventHandler(this.m_checkBoxPrFC_CheckedChanged);
			// 
			// m_rbNone
			// 
			this.m_rbNone.AutoSize = true;
			this.m_rbNone.Location = new System.Drawing.Point(9, 70);
			this.m_rbNone.Name = "m_rbNone";
			this.m_rbNone.Size = new System.Drawing.Size(210, 17);
			this.m_rbNone.TabIndex = 2;
			this.m_rbNone.Text = "No Calibration Section in Preview Scan";
			this.m_rbNone.UseVisualStyleBackColor = true;
			this.m_rbNone.CheckedChanged += new System.EventHandler(this.m_rbPreviewSect_CheckedChanged);
			// 
			// m_rbBA
			// 
			this.m_rbBA.AutoSize = true;
			this.m_rbBA.Location = new System.Drawing.Point(9, 44);
			this.m_rbBA.Name = "m_rbBA";
			this.m_rbBA.Size = new System.Drawing.Size(262, 17);
			this.m_rbBA.TabIndex = 1;
			this.m_rbBA.Text = "Calibration Section Before and After Preview Scan";
			this.m_rbBA.UseVisualStyleBackColor = true;
			this.m_rbBA.CheckedChanged += new System.EventHandler(this.m_rbPreviewSect_CheckedChanged);
			// 
			// m_rbBefore
			// 
			this.m_rbBefore.AutoSize = true;
			this.m_rbBefore.Checked = true;
			this.m_rbBefore.Location = new System.Drawing.Point(9, 18);
			this.m_rbBefore.Name = "m_rbBefore";
			this.m_rbBefore.Size = new System.Drawing.Size(216, 17);
			this.m_rbBefore.TabIndex = 0;
			this.m_rbBefore.TabStop = true;
			this.m_rbBefore.Text = "Calibration Section Before Preview Scan";
			this.m_rbBefore.UseVisualStyleBackColor = true;
			this.m_rbBefore.CheckedChanged += new System.EventHandler(this.m_rbPreviewSect_CheckedChanged);
			// 
			// m_groupFans
			// 
			this.m_groupFans.Controls.Add(this.m_fansButton);
			this.m_groupFans.Controls.Add(this.m_lbFansState);
			this.m_groupFans.Location = new System.Drawing.Point(3, 494);
			this.m_groupFans.Name = "m_groupFans";
			this.m_groupFans.Size = new System.Drawing.Size(198, 47);
			this.m_groupFans.TabIndex = 29;
			this.m_groupFans.TabStop = false;
			this.m_groupFans.Text = "Fans";
			// 
			// m_fansButton
			// 
			this.m_fansButton.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.m_fansButton.Location = new System.Drawing.Point(93, 15);
			this.m_fansButton.Name = "m_fansButton";
			this.m_fansButton.Size = new System.Drawing.Size(88, 24);
			this.m_fansButton.TabIndex = 37;
			this.m_fansButton.Text = "Modify ...";
			this.m_fansButton.Click += new System.EventHandler(this.m_fansButton_Click);
			// 
			// m_lbFansState
			// 
			this.m_lbFansState.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.m_lbFansState.ForeColor = System.Drawing.SystemColors.Highlight;
			this.m_lbFansState.Location = new System.Drawing.Point(6, 18);
			this.m_lbFansState.Name = "m_lbFansState";
			this.m_lbFansState.Size = new System.Drawing.Size(72, 21);
			this.m_lbFansState.TabIndex = 32;
			this.m_lbFansState.Text = "On";
			// 
			// m_DetailedLog
			// 
			this.m_DetailedLog.Location = new System.Drawing.Point(215, 508);
			this.m_DetailedLog.Name = "m_DetailedLog";
			this.m_DetailedLog.Size = new System.Drawing.Size(167, 24);
			this.m_DetailedLog.TabIndex = 28;
			this.m_DetailedLog.Text = "Detailed Log";
			this.m_DetailedLog.CheckedChanged += new System.EventHandler(this.m_DetailedLog_CheckedChanged);
			// 
			// m_cbIgnoreCameraError
			// 
			this.m_cbIgnoreCameraError.AutoSize = true;
			this.m_cbIgnoreCameraError.Location = new System.Drawing.Point(9, 152);
			this.m_cbIgnoreCameraError.Name = "m_cbIgnoreCameraError";
			this.m_cbIgnoreCameraError.Size = new System.Drawing.Size(125, 17);
			this.m_cbIgnoreCameraError.TabIndex = 43;
			this.m_cbIgnoreCameraError.Text = "Ignore Camera Errors";
			this.m_cbIgnoreCameraError.UseVisualStyleBackColor = true;
			this.m_cbIgnoreCameraError.CheckedChanged += new System.EventHandler(this.m_cbIgnoreCameraError_CheckedChanged);
			// 
			// ucOptions
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.m_panelDock);
			this.Name = "ucOptions";
			this.Padding = new System.Windows.Forms.Padding(0, 8, 0, 8);
			this.Size = new System.Drawing.Size(397, 783);
			this.m_panelDock.ResumeLayout(false);
			this.m_panelDock.PerformLayout();
			this.groupBox_series.ResumeLayout(false);
			this.groupBox_series.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_time)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			this.groupBox6.ResumeLayout(false);
			this.groupBox6.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.m_groupFans.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private System.Windows.Forms.Panel		m_panelDock;
		private System.Windows.Forms.GroupBox	groupBox1;
		private System.Windows.Forms.CheckBox	m_cbReturn;
		private System.Windows.Forms.Button		m_btnMirrorDown;
		private System.Windows.Forms.CheckBox	m_cbMirrorDown;
		private System.Windows.Forms.CheckBox	mb_UseProc;
		private System.Windows.Forms.CheckBox	m_checkBoxFrCur;
		public	System.Windows.Forms.CheckBox	m_checkBoxForce;
		private System.Windows.Forms.GroupBox	groupBox2;
		private System.Windows.Forms.CheckBox	m_checkBoxPrFC;
		private System.Windows.Forms.RadioButton m_rbNone;
		private System.Windows.Forms.RadioButton m_rbBA;
		private System.Windows.Forms.RadioButton m_rbBefore;
		private System.Windows.Forms.GroupBox	m_groupFans;
		private System.Windows.Forms.Button		m_fansButton;
		private System.Windows.Forms.Label		m_lbFansState;
		private System.Windows.Forms.CheckBox	m_DetailedLog;
		private System.Windows.Forms.GroupBox	groupBox3;
		private System.Windows.Forms.CheckBox	m_checkBoxDate;
		private System.Windows.Forms.GroupBox	groupBox5;
		private System.Windows.Forms.CheckBox	checkBox1;
		private System.Windows.Forms.RadioButton m_rbNoneS;
		private System.Windows.Forms.RadioButton m_rbBAS;
		private System.Windows.Forms.RadioButton m_rbBeforeS;
		private System.Windows.Forms.GroupBox	groupBox4;
		private System.Windows.Forms.CheckBox	m_cbTilt;
		private System.Windows.Forms.GroupBox	groupBox6;
		private System.Windows.Forms.CheckBox	m_cBProgr;
		private System.Windows.Forms.GroupBox groupBox_series;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown m_time;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button m_buttonScan;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.CheckBox m_cbPrecomputedStream;
		private System.Windows.Forms.CheckBox m_cbAutoCloseBMP;
		private System.Windows.Forms.CheckBox m_cbShowRTBmp;
		private System.Windows.Forms.CheckBox m_cbIgnoreCameraError;
	}
}

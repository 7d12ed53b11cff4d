namespace QuabeVel
{
    partial class ucCameraOptions
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button2 = new System.Windows.Forms.Button();
            this.m_btnShot = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.m_tbTWait = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.m_cbMakeSeriesBeforeScan = new System.Windows.Forms.CheckBox();
            this.m_btnMakeSeries = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_cbConnectEveryShot = new System.Windows.Forms.CheckBox();
            this.m_cbAdjustEveryShot = new System.Windows.Forms.CheckBox();
            this.m_cbForceHAngle = new System.Windows.Forms.CheckBox();
            this.m_tbBrightness = new System.Windows.Forms.TextBox();
            this.m_tbHAngle = new System.Windows.Forms.TextBox();
            this.m_grpOlympus = new System.Windows.Forms.GroupBox();
            this.m_grpMVision = new System.Windows.Forms.GroupBox();
            this.m_btnUpdateCameras = new System.Windows.Forms.Button();
            this.m_udNFrame = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.m_grpOlympus.SuspendLayout();
            this.m_grpMVision.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_udNFrame)).BeginInit();
            this.SuspendLayout();
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(1495, 377);
            this.button2.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(104, 61);
            this.button2.TabIndex = 18;
            this.button2.Text = "...";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // m_btnShot
            // 
            this.m_btnShot.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_btnShot.Location = new System.Drawing.Point(268, 62);
            this.m_btnShot.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.m_btnShot.Name = "m_btnShot";
            this.m_btnShot.Size = new System.Drawing.Size(204, 50);
            this.m_btnShot.TabIndex = 16;
            this.m_btnShot.Text = "Make Single Photo";
            this.m_btnShot.UseVisualStyleBackColor = true;
            this.m_btnShot.Click += new System.EventHandler(this.m_btnShot_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(286, 29);
            this.label7.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(46, 25);
            this.label7.TabIndex = 29;
            this.label7.Text = "sec";
            // 
            // m_tbTWait
            // 
            this.m_tbTWait.Location = new System.Drawing.Point(233, 26);
            this.m_tbTWait.Margin = new System.Windows.Forms.Padding(2);
            this.m_tbTWait.Name = "m_tbTWait";
            this.m_tbTWait.Size = new System.Drawing.Size(47, 33);
            this.m_tbTWait.TabIndex = 28;
            this.m_tbTWait.Text = "3";
            this.m_tbTWait.TextChanged += new System.EventHandler(this.m_tbTWait_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(4, 29);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(171, 25);
            this.label3.TabIndex = 22;
            this.label3.Text = "Wait After Photo";
            // 
            // m_cbMakeSeriesBeforeScan
            // 
            this.m_cbMakeSeriesBeforeScan.AutoSize = true;
            this.m_cbMakeSeriesBeforeScan.Location = new System.Drawing.Point(35, 15);
            this.m_cbMakeSeriesBeforeScan.Margin = new System.Windows.Forms.Padding(2);
            this.m_cbMakeSeriesBeforeScan.Name = "m_cbMakeSeriesBeforeScan";
            this.m_cbMakeSeriesBeforeScan.Size = new System.Drawing.Size(236, 29);
            this.m_cbMakeSeriesBeforeScan.TabIndex = 20;
            this.m_cbMakeSeriesBeforeScan.Text = "Use External Camera";
            this.m_cbMakeSeriesBeforeScan.UseVisualStyleBackColor = true;
            this.m_cbMakeSeriesBeforeScan.CheckedChanged += new System.EventHandler(this.m_cbMakeSeriesBeforeScan_CheckedChanged);
            // 
            // m_btnMakeSeries
            // 
            this.m_btnMakeSeries.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_btnMakeSeries.Location = new System.Drawing.Point(502, 62);
            this.m_btnMakeSeries.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.m_btnMakeSeries.Name = "m_btnMakeSeries";
            this.m_btnMakeSeries.Size = new System.Drawing.Size(215, 50);
            this.m_btnMakeSeries.TabIndex = 16;
            this.m_btnMakeSeries.Text = "Make Series";
            this.m_btnMakeSeries.UseVisualStyleBackColor = true;
            this.m_btnMakeSeries.Click += new System.EventHandler(this.m_btnShotSeries_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(200, 25);
            this.label1.TabIndex = 30;
            this.label1.Text = "Average Brightness";
            // 
            // m_cbConnectEveryShot
            // 
            this.m_cbConnectEveryShot.AutoSize = true;
            this.m_cbConnectEveryShot.Location = new System.Drawing.Point(502, 15);
            this.m_cbConnectEveryShot.Name = "m_cbConnectEveryShot";
            this.m_cbConnectEveryShot.Size = new System.Drawing.Size(269, 29);
            this.m_cbConnectEveryShot.TabIndex = 32;
            this.m_cbConnectEveryShot.Text = "Connect on Every Image";
            this.m_cbConnectEveryShot.UseVisualStyleBackColor = true;
            this.m_cbConnectEveryShot.CheckedChanged += new System.EventHandler(this.m_cbConnectEveryShot_CheckedChanged);
            // 
            // m_cbAdjustEveryShot
            // 
            this.m_cbAdjustEveryShot.AutoSize = true;
            this.m_cbAdjustEveryShot.Location = new System.Drawing.Point(11, 65);
            this.m_cbAdjustEveryShot.Name = "m_cbAdjustEveryShot";
            this.m_cbAdjustEveryShot.Size = new System.Drawing.Size(336, 29);
            this.m_cbAdjustEveryShot.TabIndex = 33;
            this.m_cbAdjustEveryShot.Text = "Adjust Parameters Every Image";
            this.m_cbAdjustEveryShot.UseVisualStyleBackColor = true;
            this.m_cbAdjustEveryShot.CheckedChanged += new System.EventHandler(this.m_cbAdjustEveryShot_CheckedChanged);
            // 
            // m_cbForceHAngle
            // 
            this.m_cbForceHAngle.AutoSize = true;
            this.m_cbForceHAngle.Location = new System.Drawing.Point(35, 125);
            this.m_cbForceHAngle.Name = "m_cbForceHAngle";
            this.m_cbForceHAngle.Size = new System.Drawing.Size(256, 29);
            this.m_cbForceHAngle.TabIndex = 34;
            this.m_cbForceHAngle.Text = "Force Horizontal Angle:";
            this.m_cbForceHAngle.UseVisualStyleBackColor = true;
            this.m_cbForceHAngle.CheckedChanged += new System.EventHandler(this.m_cbForceHAngle_CheckedChanged);
            // 
            // m_tbBrightness
            // 
            this.m_tbBrightness.Location = new System.Drawing.Point(233, 26);
            this.m_tbBrightness.Name = "m_tbBrightness";
            this.m_tbBrightness.Size = new System.Drawing.Size(55, 33);
            this.m_tbBrightness.TabIndex = 35;
            this.m_tbBrightness.Text = "120";
            this.m_tbBrightness.TextChanged += new System.EventHandler(this.m_tbBrightness_TextChanged);
            // 
            // m_tbHAngle
            // 
            this.m_tbHAngle.Location = new System.Drawing.Point(297, 122);
            this.m_tbHAngle.Name = "m_tbHAngle";
            this.m_tbHAngle.Size = new System.Drawing.Size(67, 33);
            this.m_tbHAngle.TabIndex = 37;
            this.m_tbHAngle.Text = "40";
            this.m_tbHAngle.TextChanged += new System.EventHandler(this.m_tbHAngle_TextChanged);
            // 
            // m_grpOlympus
            // 
            this.m_grpOlympus.Controls.Add(this.label3);
            this.m_grpOlympus.Controls.Add(this.m_tbTWait);
            this.m_grpOlympus.Controls.Add(this.label7);
            this.m_grpOlympus.Enabled = false;
            this.m_grpOlympus.Location = new System.Drawing.Point(35, 160);
            this.m_grpOlympus.Name = "m_grpOlympus";
            this.m_grpOlympus.Size = new System.Drawing.Size(374, 115);
            this.m_grpOlympus.TabIndex = 38;
            this.m_grpOlympus.TabStop = false;
            this.m_grpOlympus.Text = "Olympus";
            this.m_grpOlympus.Visible = false;
            // 
            // m_grpMVision
            // 
            this.m_grpMVision.Controls.Add(this.label1);
            this.m_grpMVision.Controls.Add(this.m_tbBrightness);
            this.m_grpMVision.Controls.Add(this.m_cbAdjustEveryShot);
            this.m_grpMVision.Enabled = false;
            this.m_grpMVision.Location = new System.Drawing.Point(429, 160);
            this.m_grpMVision.Name = "m_grpMVision";
            this.m_grpMVision.Size = new System.Drawing.Size(374, 115);
            this.m_grpMVision.TabIndex = 39;
            this.m_grpMVision.TabStop = false;
            this.m_grpMVision.Text = "MVision";
            this.m_grpMVision.Visible = false;
            // 
            // m_btnUpdateCameras
            // 
            this.m_btnUpdateCameras.Location = new System.Drawing.Point(35, 62);
            this.m_btnUpdateCameras.Name = "m_btnUpdateCameras";
            this.m_btnUpdateCameras.Size = new System.Drawing.Size(206, 50);
            this.m_btnUpdateCameras.TabIndex = 40;
            this.m_btnUpdateCameras.Text = "Update Cameras";
            this.m_btnUpdateCameras.UseVisualStyleBackColor = true;
            this.m_btnUpdateCameras.Click += new System.EventHandler(this.m_btnUpdateCameras_Click);
            // 
            // m_udNFrame
            // 
            this.m_udNFrame.Location = new System.Drawing.Point(634, 121);
            this.m_udNFrame.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_udNFrame.Name = "m_udNFrame";
            this.m_udNFrame.Size = new System.Drawing.Size(60, 33);
            this.m_udNFrame.TabIndex = 44;
            this.m_udNFrame.Value = new decimal(new int[] {
            8,
            0,
            0,
            0});
            this.m_udNFrame.ValueChanged += new System.EventHandler(this.m_udNFrame_ValueChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(520, 125);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(96, 25);
            this.label2.TabIndex = 43;
            this.label2.Text = "NFrame:";
            // 
            // ucCameraOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(13F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_udNFrame);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_cbConnectEveryShot);
            this.Controls.Add(this.m_btnUpdateCameras);
            this.Controls.Add(this.m_grpMVision);
            this.Controls.Add(this.m_grpOlympus);
            this.Controls.Add(this.m_tbHAngle);
            this.Controls.Add(this.m_cbForceHAngle);
            this.Controls.Add(this.m_cbMakeSeriesBeforeScan);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.m_btnMakeSeries);
            this.Controls.Add(this.m_btnShot);
            this.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.Name = "ucCameraOptions";
            this.Size = new System.Drawing.Size(813, 370);
            this.m_grpOlympus.ResumeLayout(false);
            this.m_grpOlympus.PerformLayout();
            this.m_grpMVision.ResumeLayout(false);
            this.m_grpMVision.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_udNFrame)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button m_btnShot;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox m_tbTWait;
        private System.Windows.Forms.Label label3;
        public System.Windows.Forms.CheckBox m_cbMakeSeriesBeforeScan;
        private System.Windows.Forms.Button m_btnMakeSeries;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox m_cbConnectEveryShot;
        private System.Windows.Forms.CheckBox m_cbAdjustEveryShot;
        private System.Windows.Forms.CheckBox m_cbForceHAngle;
        private System.Windows.Forms.TextBox m_tbBrightness;
        private System.Windows.Forms.TextBox m_tbHAngle;
        private System.Windows.Forms.GroupBox m_grpOlympus;
        private System.Windows.Forms.GroupBox m_grpMVision;
        private System.Windows.Forms.Button m_btnUpdateCameras;
        private System.Windows.Forms.NumericUpDown m_udNFrame;
        private System.Windows.Forms.Label label2;
    }
}

namespace QuabeVel
{
    partial class ucOptions
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.m_panelDock = new System.Windows.Forms.Panel();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.m_btnEraseData = new System.Windows.Forms.Button();
            this.m_comTilt = new System.Windows.Forms.ComboBox();
            this.m_btnShutDown = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.m_cbLocal = new System.Windows.Forms.CheckBox();
            this.m_btnUpdate = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_cbReturn = new System.Windows.Forms.CheckBox();
            this.m_cbIgnoreCameraError = new System.Windows.Forms.CheckBox();
            this.m_cbMirrorDown = new System.Windows.Forms.CheckBox();
            this.m_checkBoxFrCur = new System.Windows.Forms.CheckBox();
            this.m_checkBoxForce = new System.Windows.Forms.CheckBox();
            this.panelEmulate = new System.Windows.Forms.Panel();
            this.m_tbEmuID = new System.Windows.Forms.TextBox();
            this.n_cbEmulation = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_detailedLog = new System.Windows.Forms.CheckBox();
            this.m_checkBoxExport = new System.Windows.Forms.CheckBox();
            this.m_checkBoxDate = new System.Windows.Forms.CheckBox();
            this.m_cbFansOn = new System.Windows.Forms.CheckBox();
            this.m_checkBoxDelete = new System.Windows.Forms.CheckBox();
            this.m_cbSound = new System.Windows.Forms.CheckBox();
            this.m_btnSaveOptions = new System.Windows.Forms.Button();
            this.m_panelDock.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panelEmulate.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_panelDock
            // 
            this.m_panelDock.AutoScroll = true;
            this.m_panelDock.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_panelDock.Controls.Add(this.groupBox6);
            this.m_panelDock.Controls.Add(this.m_btnShutDown);
            this.m_panelDock.Controls.Add(this.tableLayoutPanel1);
            this.m_panelDock.Controls.Add(this.m_btnSaveOptions);
            this.m_panelDock.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_panelDock.Location = new System.Drawing.Point(0, 8);
            this.m_panelDock.Name = "m_panelDock";
            this.m_panelDock.Size = new System.Drawing.Size(1230, 670);
            this.m_panelDock.TabIndex = 27;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.m_btnEraseData);
            this.groupBox6.Controls.Add(this.m_comTilt);
            this.groupBox6.Font = new System.Drawing.Font("Arial Narrow", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.groupBox6.Location = new System.Drawing.Point(6, 406);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(438, 109);
            this.groupBox6.TabIndex = 44;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Tilt Options";
            // 
            // m_btnEraseData
            // 
            this.m_btnEraseData.Font = new System.Drawing.Font("Arial Narrow", 17.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_btnEraseData.Location = new System.Drawing.Point(271, 38);
            this.m_btnEraseData.Margin = new System.Windows.Forms.Padding(5);
            this.m_btnEraseData.Name = "m_btnEraseData";
            this.m_btnEraseData.Size = new System.Drawing.Size(138, 39);
            this.m_btnEraseData.TabIndex = 46;
            this.m_btnEraseData.Text = "Erase Data";
            this.m_btnEraseData.UseVisualStyleBackColor = true;
            // 
            // m_comTilt
            // 
            this.m_comTilt.FormattingEnabled = true;
            this.m_comTilt.Location = new System.Drawing.Point(6, 43);
            this.m_comTilt.Name = "m_comTilt";
            this.m_comTilt.Size = new System.Drawing.Size(225, 34);
            this.m_comTilt.TabIndex = 44;
            // 
            // m_btnShutDown
            // 
            this.m_btnShutDown.Enabled = false;
            this.m_btnShutDown.Font = new System.Drawing.Font("Arial Narrow", 25.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_btnShutDown.Location = new System.Drawing.Point(727, 420);
            this.m_btnShutDown.Name = "m_btnShutDown";
            this.m_btnShutDown.Size = new System.Drawing.Size(349, 63);
            this.m_btnShutDown.TabIndex = 43;
            this.m_btnShutDown.Text = "Shut Down Internal PC";
            this.m_btnShutDown.Visible = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 1150F));
            this.tableLayoutPanel1.Controls.Add(this.groupBox3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.groupBox1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panelEmulate, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 230F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1150, 397);
            this.tableLayoutPanel1.TabIndex = 42;
            // 
            // groupBox3
            // 
            this.groupBox3.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.groupBox3.AutoSize = true;
            this.groupBox3.Controls.Add(this.m_cbLocal);
            this.groupBox3.Controls.Add(this.m_btnUpdate);
            this.groupBox3.Location = new System.Drawing.Point(3, 274);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(443, 79);
            this.groupBox3.TabIndex = 46;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = " ";
            // 
            // m_cbLocal
            // 
            this.m_cbLocal.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_cbLocal.Location = new System.Drawing.Point(270, 21);
            this.m_cbLocal.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.m_cbLocal.Name = "m_cbLocal";
            this.m_cbLocal.Size = new System.Drawing.Size(167, 38);
            this.m_cbLocal.TabIndex = 40;
            this.m_cbLocal.Text = "Zendenix Local";
            this.m_cbLocal.UseVisualStyleBackColor = true;
            // 
            // m_btnUpdate
            // 
            this.m_btnUpdate.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_btnUpdate.Location = new System.Drawing.Point(33, 21);
            this.m_btnUpdate.Name = "m_btnUpdate";
            this.m_btnUpdate.Size = new System.Drawing.Size(209, 39);
            this.m_btnUpdate.TabIndex = 37;
            this.m_btnUpdate.Text = "Update ZENDENIX ...";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_cbReturn);
            this.groupBox1.Controls.Add(this.m_cbIgnoreCameraError);
            this.groupBox1.Controls.Add(this.m_cbMirrorDown);
            this.groupBox1.Controls.Add(this.m_checkBoxFrCur);
            this.groupBox1.Controls.Add(this.m_checkBoxForce);
            this.groupBox1.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(452, 224);
            this.groupBox1.TabIndex = 27;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Scan Options";
            // 
            // m_cbReturn
            // 
            this.m_cbReturn.AutoSize = true;
            this.m_cbReturn.Checked = true;
            this.m_cbReturn.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_cbReturn.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_cbReturn.Location = new System.Drawing.Point(12, 128);
            this.m_cbReturn.Name = "m_cbReturn";
            this.m_cbReturn.Size = new System.Drawing.Size(390, 29);
            this.m_cbReturn.TabIndex = 42;
            this.m_cbReturn.Text = "Return to Original Position After Scan";
            this.m_cbReturn.UseVisualStyleBackColor = true;
            this.m_cbReturn.CheckedChanged += new System.EventHandler(this.SyncDownOn_Changed);
            // 
            // m_cbIgnoreCameraError
            // 
            this.m_cbIgnoreCameraError.AutoSize = true;
            this.m_cbIgnoreCameraError.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_cbIgnoreCameraError.Location = new System.Drawing.Point(12, 160);
            this.m_cbIgnoreCameraError.Name = "m_cbIgnoreCameraError";
            this.m_cbIgnoreCameraError.Size = new System.Drawing.Size(241, 29);
            this.m_cbIgnoreCameraError.TabIndex = 40;
            this.m_cbIgnoreCameraError.Text = "Ignore Camera Errors";
            this.m_cbIgnoreCameraError.UseVisualStyleBackColor = true;
            this.m_cbIgnoreCameraError.CheckedChanged += new System.EventHandler(this.SyncDownOn_Changed);
            // 
            // m_cbMirrorDown
            // 
            this.m_cbMirrorDown.AutoSize = true;
            this.m_cbMirrorDown.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_cbMirrorDown.Location = new System.Drawing.Point(12, 96);
            this.m_cbMirrorDown.Name = "m_cbMirrorDown";
            this.m_cbMirrorDown.Size = new System.Drawing.Size(312, 29);
            this.m_cbMirrorDown.TabIndex = 40;
            this.m_cbMirrorDown.Text = "Mirror Down After Each Scan";
            this.m_cbMirrorDown.UseVisualStyleBackColor = true;
            this.m_cbMirrorDown.CheckedChanged += new System.EventHandler(this.SyncDownOn_Changed);
            // 
            // m_checkBoxFrCur
            // 
            this.m_checkBoxFrCur.AutoSize = true;
            this.m_checkBoxFrCur.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_checkBoxFrCur.Location = new System.Drawing.Point(12, 64);
            this.m_checkBoxFrCur.Name = "m_checkBoxFrCur";
            this.m_checkBoxFrCur.Size = new System.Drawing.Size(414, 29);
            this.m_checkBoxFrCur.TabIndex = 36;
            this.m_checkBoxFrCur.Text = "Full Volume Scan From Current Position";
            this.m_checkBoxFrCur.UseVisualStyleBackColor = true;
            this.m_checkBoxFrCur.CheckedChanged += new System.EventHandler(this.SyncDownOn_Changed);
            // 
            // m_checkBoxForce
            // 
            this.m_checkBoxForce.AutoSize = true;
            this.m_checkBoxForce.Checked = true;
            this.m_checkBoxForce.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_checkBoxForce.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_checkBoxForce.Location = new System.Drawing.Point(12, 32);
            this.m_checkBoxForce.Name = "m_checkBoxForce";
            this.m_checkBoxForce.Size = new System.Drawing.Size(405, 29);
            this.m_checkBoxForce.TabIndex = 21;
            this.m_checkBoxForce.Text = "Find Azimuth Ref Before the First Scan";
            this.m_checkBoxForce.UseVisualStyleBackColor = true;
            this.m_checkBoxForce.CheckedChanged += new System.EventHandler(this.SyncDownOn_Changed);
            // 
            // panelEmulate
            // 
            this.panelEmulate.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.panelEmulate.Controls.Add(this.m_tbEmuID);
            this.panelEmulate.Controls.Add(this.n_cbEmulation);
            this.panelEmulate.Controls.Add(this.label1);
            this.panelEmulate.Location = new System.Drawing.Point(461, 265);
            this.panelEmulate.Name = "panelEmulate";
            this.panelEmulate.Size = new System.Drawing.Size(405, 97);
            this.panelEmulate.TabIndex = 48;
            this.panelEmulate.Visible = false;
            // 
            // m_tbEmuID
            // 
            this.m_tbEmuID.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_tbEmuID.Location = new System.Drawing.Point(263, 47);
            this.m_tbEmuID.Name = "m_tbEmuID";
            this.m_tbEmuID.Size = new System.Drawing.Size(123, 33);
            this.m_tbEmuID.TabIndex = 41;
            this.m_tbEmuID.Text = "1001";
            this.m_tbEmuID.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.m_tbEmuID.TextChanged += new System.EventHandler(this.m_tbEmuID_TextChanged);
            // 
            // n_cbEmulation
            // 
            this.n_cbEmulation.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.n_cbEmulation.Location = new System.Drawing.Point(10, 14);
            this.n_cbEmulation.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.n_cbEmulation.Name = "n_cbEmulation";
            this.n_cbEmulation.Size = new System.Drawing.Size(213, 38);
            this.n_cbEmulation.TabIndex = 40;
            this.n_cbEmulation.Text = "Emulate Scanner";
            this.n_cbEmulation.UseVisualStyleBackColor = true;
            this.n_cbEmulation.CheckedChanged += new System.EventHandler(this.n_cbEmulation_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Location = new System.Drawing.Point(32, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(215, 25);
            this.label1.TabIndex = 42;
            this.label1.Text = "Emulated Scanner ID";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_detailedLog);
            this.panel1.Controls.Add(this.m_checkBoxExport);
            this.panel1.Controls.Add(this.m_checkBoxDate);
            this.panel1.Controls.Add(this.m_cbFansOn);
            this.panel1.Controls.Add(this.m_checkBoxDelete);
            this.panel1.Controls.Add(this.m_cbSound);
            this.panel1.Location = new System.Drawing.Point(461, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(417, 199);
            this.panel1.TabIndex = 47;
            // 
            // m_detailedLog
            // 
            this.m_detailedLog.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_detailedLog.Location = new System.Drawing.Point(10, 91);
            this.m_detailedLog.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.m_detailedLog.Name = "m_detailedLog";
            this.m_detailedLog.Size = new System.Drawing.Size(167, 39);
            this.m_detailedLog.TabIndex = 47;
            this.m_detailedLog.Text = "Detailed Log";
            this.m_detailedLog.CheckedChanged += new System.EventHandler(this.SyncDownOn_Changed);
            // 
            // m_checkBoxExport
            // 
            this.m_checkBoxExport.AutoSize = true;
            this.m_checkBoxExport.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_checkBoxExport.Location = new System.Drawing.Point(8, 166);
            this.m_checkBoxExport.Name = "m_checkBoxExport";
            this.m_checkBoxExport.Size = new System.Drawing.Size(302, 29);
            this.m_checkBoxExport.TabIndex = 39;
            this.m_checkBoxExport.Text = "Auto Export Preview Bitmap";
            this.m_checkBoxExport.UseVisualStyleBackColor = true;
            this.m_checkBoxExport.CheckedChanged += new System.EventHandler(this.SyncDownOn_Changed);
            // 
            // m_checkBoxDate
            // 
            this.m_checkBoxDate.AutoSize = true;
            this.m_checkBoxDate.Checked = true;
            this.m_checkBoxDate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_checkBoxDate.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_checkBoxDate.Location = new System.Drawing.Point(8, 3);
            this.m_checkBoxDate.Name = "m_checkBoxDate";
            this.m_checkBoxDate.Size = new System.Drawing.Size(288, 29);
            this.m_checkBoxDate.TabIndex = 38;
            this.m_checkBoxDate.Text = "Insert date in c3d file name";
            this.m_checkBoxDate.UseVisualStyleBackColor = true;
            this.m_checkBoxDate.CheckedChanged += new System.EventHandler(this.SyncDownOn_Changed);
            // 
            // m_cbFansOn
            // 
            this.m_cbFansOn.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_cbFansOn.Location = new System.Drawing.Point(8, 57);
            this.m_cbFansOn.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.m_cbFansOn.Name = "m_cbFansOn";
            this.m_cbFansOn.Size = new System.Drawing.Size(162, 39);
            this.m_cbFansOn.TabIndex = 42;
            this.m_cbFansOn.Text = "Fans On";
            this.m_cbFansOn.CheckedChanged += new System.EventHandler(this.m_cbFansOn_CheckedChanged);
            // 
            // m_checkBoxDelete
            // 
            this.m_checkBoxDelete.AutoSize = true;
            this.m_checkBoxDelete.Checked = true;
            this.m_checkBoxDelete.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_checkBoxDelete.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_checkBoxDelete.Location = new System.Drawing.Point(8, 130);
            this.m_checkBoxDelete.Name = "m_checkBoxDelete";
            this.m_checkBoxDelete.Size = new System.Drawing.Size(378, 29);
            this.m_checkBoxDelete.TabIndex = 38;
            this.m_checkBoxDelete.Text = "Delete Preview Scan After Selection";
            this.m_checkBoxDelete.UseVisualStyleBackColor = true;
            this.m_checkBoxDelete.CheckedChanged += new System.EventHandler(this.SyncDownOn_Changed);
            // 
            // m_cbSound
            // 
            this.m_cbSound.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_cbSound.Location = new System.Drawing.Point(7, 28);
            this.m_cbSound.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.m_cbSound.Name = "m_cbSound";
            this.m_cbSound.Size = new System.Drawing.Size(167, 39);
            this.m_cbSound.TabIndex = 42;
            this.m_cbSound.Text = "SoundOn On";
            this.m_cbSound.CheckedChanged += new System.EventHandler(this.SyncDownOn_Changed);
            // 
            // m_btnSaveOptions
            // 
            this.m_btnSaveOptions.Font = new System.Drawing.Font("Arial Narrow", 25.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_btnSaveOptions.Location = new System.Drawing.Point(464, 420);
            this.m_btnSaveOptions.Name = "m_btnSaveOptions";
            this.m_btnSaveOptions.Size = new System.Drawing.Size(248, 63);
            this.m_btnSaveOptions.TabIndex = 37;
            this.m_btnSaveOptions.Text = "Save Options";
            // 
            // ucOptions
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.m_panelDock);
            this.Name = "ucOptions";
            this.Padding = new System.Windows.Forms.Padding(0, 8, 0, 8);
            this.Size = new System.Drawing.Size(1230, 686);
            this.m_panelDock.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panelEmulate.ResumeLayout(false);
            this.panelEmulate.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel m_panelDock;
        private System.Windows.Forms.CheckBox m_checkBoxExport;
        private System.Windows.Forms.CheckBox m_checkBoxDelete;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.CheckBox m_cbLocal;
        private System.Windows.Forms.Button m_btnUpdate;
        private System.Windows.Forms.CheckBox m_cbSound;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox m_cbReturn;
        private System.Windows.Forms.CheckBox m_cbIgnoreCameraError;
        private System.Windows.Forms.CheckBox m_cbMirrorDown;
        private System.Windows.Forms.CheckBox m_checkBoxFrCur;
        public System.Windows.Forms.CheckBox m_checkBoxForce;
        private System.Windows.Forms.CheckBox m_detailedLog;
        private System.Windows.Forms.CheckBox m_checkBoxDate;
        private System.Windows.Forms.Button m_btnSaveOptions;
        private System.Windows.Forms.TextBox m_tbEmuID;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox n_cbEmulation;
        private System.Windows.Forms.GroupBox groupBox3;
        public System.Windows.Forms.CheckBox m_cbFansOn;
        private System.Windows.Forms.Panel panel1;
        public System.Windows.Forms.Panel panelEmulate;
        private System.Windows.Forms.Button m_btnShutDown;
        private System.Windows.Forms.GroupBox groupBox6;
        public System.Windows.Forms.Button m_btnEraseData;
        public System.Windows.Forms.ComboBox m_comTilt;
    }
}

namespace melvania.SdkEx.Processing
{
    partial class ucMaintCheckMarkersDlg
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.m_tbFileName = new System.Windows.Forms.TextBox();
            this.m_bOpenFile = new System.Windows.Forms.Button();
            this.m_cbFindNewMarkers = new System.Windows.Forms.CheckBox();
            this.m_bOk = new System.Windows.Forms.Button();
            this.m_bCancel = new System.Windows.Forms.Button();
            this.m_udQualityLimit = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.m_cbSavePointCloud = new System.Windows.Forms.CheckBox();
            this.m_cbFindTrans = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_udQualityLimit)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Base File:";
            // 
            // m_tbFileName
            // 
            this.m_tbFileName.Location = new System.Drawing.Point(76, 20);
            this.m_tbFileName.Name = "m_tbFileName";
            this.m_tbFileName.Size = new System.Drawing.Size(140, 20);
            this.m_tbFileName.TabIndex = 3;
            this.m_tbFileName.TextChanged += new System.EventHandler(this.mFNTextChanged);
            // 
            // m_bOpenFile
            // 
            this.m_bOpenFile.Location = new System.Drawing.Point(235, 19);
            this.m_bOpenFile.Name = "m_bOpenFile";
            this.m_bOpenFile.Size = new System.Drawing.Size(36, 20);
            this.m_bOpenFile.TabIndex = 4;
            this.m_bOpenFile.Text = "...";
            this.m_bOpenFile.UseVisualStyleBackColor = true;
            this.m_bOpenFile.Click += new System.EventHandler(this.m_bOpenFile_Click);
            // 
            // m_cbFindNewMarkers
            // 
            this.m_cbFindNewMarkers.AutoSize = true;
            this.m_cbFindNewMarkers.Location = new System.Drawing.Point(20, 132);
            this.m_cbFindNewMarkers.Name = "m_cbFindNewMarkers";
            this.m_cbFindNewMarkers.Size = new System.Drawing.Size(150, 17);
            this.m_cbFindNewMarkers.TabIndex = 5;
            this.m_cbFindNewMarkers.Text = "Add New Markers to Base";
            this.m_cbFindNewMarkers.UseVisualStyleBackColor = true;
            // 
            // m_bOk
            // 
            this.m_bOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_bOk.Enabled = false;
            this.m_bOk.Location = new System.Drawing.Point(50, 164);
            this.m_bOk.Name = "m_bOk";
            this.m_bOk.Size = new System.Drawing.Size(78, 28);
            this.m_bOk.TabIndex = 6;
            this.m_bOk.Text = "OK";
            this.m_bOk.UseVisualStyleBackColor = true;
            // 
            // m_bCancel
            // 
            this.m_bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_bCancel.Location = new System.Drawing.Point(168, 165);
            this.m_bCancel.Name = "m_bCancel";
            this.m_bCancel.Size = new System.Drawing.Size(72, 27);
            this.m_bCancel.TabIndex = 7;
            this.m_bCancel.Text = "Cancel";
            this.m_bCancel.UseVisualStyleBackColor = true;
            // 
            // m_udQualityLimit
            // 
            this.m_udQualityLimit.DecimalPlaces = 3;
            this.m_udQualityLimit.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.m_udQualityLimit.Location = new System.Drawing.Point(89, 77);
            this.m_udQualityLimit.Name = "m_udQualityLimit";
            this.m_udQualityLimit.Size = new System.Drawing.Size(60, 20);
            this.m_udQualityLimit.TabIndex = 10;
            this.m_udQualityLimit.Value = new decimal(new int[] {
            4,
            0,
            0,
            65536});
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 79);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(66, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "Quality Limit:";
            // 
            // m_cbSavePointCloud
            // 
            this.m_cbSavePointCloud.AutoSize = true;
            this.m_cbSavePointCloud.Location = new System.Drawing.Point(20, 109);
            this.m_cbSavePointCloud.Name = "m_cbSavePointCloud";
            this.m_cbSavePointCloud.Size = new System.Drawing.Size(108, 17);
            this.m_cbSavePointCloud.TabIndex = 5;
            this.m_cbSavePointCloud.Text = "Save Point Cloud";
            this.m_cbSavePointCloud.UseVisualStyleBackColor = true;
            // 
            // m_cbFindTrans
            // 
            this.m_cbFindTrans.AutoSize = true;
            this.m_cbFindTrans.Checked = true;
            this.m_cbFindTrans.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_cbFindTrans.Location = new System.Drawing.Point(20, 46);
            this.m_cbFindTrans.Name = "m_cbFindTrans";
            this.m_cbFindTrans.Size = new System.Drawing.Size(143, 17);
            this.m_cbFindTrans.TabIndex = 5;
            this.m_cbFindTrans.Text = "Find Best Transformation";
            this.m_cbFindTrans.UseVisualStyleBackColor = true;
            // 
            // ucMaintCheckMarkersDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_bCancel;
            this.ClientSize = new System.Drawing.Size(275, 206);
            this.ControlBox = false;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_udQualityLimit);
            this.Controls.Add(this.m_bCancel);
            this.Controls.Add(this.m_bOk);
            this.Controls.Add(this.m_cbFindTrans);
            this.Controls.Add(this.m_cbSavePointCloud);
            this.Controls.Add(this.m_cbFindNewMarkers);
            this.Controls.Add(this.m_bOpenFile);
            this.Controls.Add(this.m_tbFileName);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ucMaintCheckMarkersDlg";
            this.Text = "Check Markers Quality";
            ((System.ComponentModel.ISupportInitialize)(this.m_udQualityLimit)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_tbFileName;
        private System.Windows.Forms.Button m_bOpenFile;
        private System.Windows.Forms.CheckBox m_cbFindNewMarkers;
        private System.Windows.Forms.Button m_bOk;
        private System.Windows.Forms.Button m_bCancel;
        private System.Windows.Forms.NumericUpDown m_udQualityLimit;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox m_cbSavePointCloud;
        private System.Windows.Forms.CheckBox m_cbFindTrans;
    }
}

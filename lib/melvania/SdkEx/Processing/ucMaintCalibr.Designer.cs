namespace melvania.SdkEx.Processing
{
    partial class ucMaintCalibr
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
            this.m_Line1 = new System.Windows.Forms.Label();
            this.m_Line2 = new System.Windows.Forms.Label();
            this.m_Line3 = new System.Windows.Forms.Label();
            this.m_bOk = new System.Windows.Forms.Button();
            this.m_bSkip = new System.Windows.Forms.Button();
            this.m_bCancel = new System.Windows.Forms.Button();
            this.m_bRepeat = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_Line1
            // 
            this.m_Line1.AutoSize = true;
            this.m_Line1.Location = new System.Drawing.Point(24, 18);
            this.m_Line1.Name = "m_Line1";
            this.m_Line1.Size = new System.Drawing.Size(38, 13);
            this.m_Line1.TabIndex = 0;
            this.m_Line1.Text = "Step 1";
            // 
            // m_Line2
            // 
            this.m_Line2.AutoSize = true;
            this.m_Line2.Location = new System.Drawing.Point(25, 46);
            this.m_Line2.Name = "m_Line2";
            this.m_Line2.Size = new System.Drawing.Size(119, 13);
            this.m_Line2.TabIndex = 1;
            this.m_Line2.Text = "Finding AX (preliminary) ";
            // 
            // m_Line3
            // 
            this.m_Line3.AutoSize = true;
            this.m_Line3.Location = new System.Drawing.Point(25, 72);
            this.m_Line3.Name = "m_Line3";
            this.m_Line3.Size = new System.Drawing.Size(124, 13);
            this.m_Line3.TabIndex = 2;
            this.m_Line3.Text = "Place marker near zenith";
            // 
            // m_bOk
            // 
            this.m_bOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_bOk.Location = new System.Drawing.Point(111, 177);
            this.m_bOk.Name = "m_bOk";
            this.m_bOk.Size = new System.Drawing.Size(122, 28);
            this.m_bOk.TabIndex = 3;
            this.m_bOk.Text = "Ok";
            this.m_bOk.UseVisualStyleBackColor = true;
            // 
            // m_bSkip
            // 
            this.m_bSkip.DialogResult = System.Windows.Forms.DialogResult.Ignore;
            this.m_bSkip.Location = new System.Drawing.Point(111, 143);
            this.m_bSkip.Name = "m_bSkip";
            this.m_bSkip.Size = new System.Drawing.Size(122, 28);
            this.m_bSkip.TabIndex = 4;
            this.m_bSkip.Text = "Skip";
            this.m_bSkip.UseVisualStyleBackColor = true;
            // 
            // m_bCancel
            // 
            this.m_bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_bCancel.Location = new System.Drawing.Point(28, 177);
            this.m_bCancel.Name = "m_bCancel";
            this.m_bCancel.Size = new System.Drawing.Size(57, 30);
            this.m_bCancel.TabIndex = 5;
            this.m_bCancel.Text = "Cancel";
            this.m_bCancel.UseVisualStyleBackColor = true;
            // 
            // m_bRepeat
            // 
            this.m_bRepeat.DialogResult = System.Windows.Forms.DialogResult.Retry;
            this.m_bRepeat.Location = new System.Drawing.Point(28, 144);
            this.m_bRepeat.Name = "m_bRepeat";
            this.m_bRepeat.Size = new System.Drawing.Size(53, 27);
            this.m_bRepeat.TabIndex = 7;
            this.m_bRepeat.Text = "Repeat";
            this.m_bRepeat.UseVisualStyleBackColor = true;
            // 
            // ucMaintCalibr
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(262, 219);
            this.Controls.Add(this.m_bRepeat);
            this.Controls.Add(this.m_bCancel);
            this.Controls.Add(this.m_bSkip);
            this.Controls.Add(this.m_bOk);
            this.Controls.Add(this.m_Line3);
            this.Controls.Add(this.m_Line2);
            this.Controls.Add(this.m_Line1);
            this.Name = "ucMaintCalibr";
            this.Text = "Calibration";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label m_Line1;
        private System.Windows.Forms.Label m_Line2;
        private System.Windows.Forms.Label m_Line3;
        private System.Windows.Forms.Button m_bOk;
        private System.Windows.Forms.Button m_bSkip;
        private System.Windows.Forms.Button m_bCancel;
        private System.Windows.Forms.Button m_bRepeat;
    }
}

/*
 * A user control for choosing when tilt is checked, with modes 0 (Never), 1 (Next Scan) and 2
 * (Every Scan). It also shows the current tilt value and exposes an Erase Data button. SetValue
 * pushes the value and mode in, and every radio change reports the selected mode through
 * NotifyUpdateMode. CheckNextScan answers whether the next scan should check tilt and turns a
 * one-shot Next Scan choice back to Never.
 */
using QuabeVel;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace QuabeVel
{
    public class ucTilt : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton m_rbTiltNever;
        private System.Windows.Forms.RadioButton m_rbTiltNextScan;
        private System.Windows.Forms.RadioButton m_rbTiltEveryScan;
        private System.Windows.Forms.Button m_btnEraseData;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label m_lblValue;

        public ucTilt()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The control attaches no Click handler of its own, so the owner wires the erase action
        /// through this property.
        /// </summary>
        public Button ButtonEraseData
        {
            get { return m_btnEraseData; }
        }

        /// <summary>
        /// should we check tilt on the next scan
        /// </summary>
        /// <returns></returns>
        public bool CheckNextScan()
        {
            if (this.m_rbTiltNever.Checked)
            {
                return false;   // no tilt testing
            }
            else if (this.m_rbTiltEveryScan.Checked)
            {
                return true;    // yes
            }
            else
            {
                // Next Scan is one-shot: after this, the following call returns false. Setting
                // Checked also raises CheckedChanged, so NotifyUpdateMode, if set, receives 0.
                this.m_rbTiltNever.Checked = true;
                return true;    // should check tilt on the next scan
            }
        }

        /// <summary>
        /// set dialog values
        /// </summary>
        /// <param name="val">the current tilt value</param>
        /// <param name="mode">tilt mode</param>
        public void SetValue(double val, int mode)
        {
            // current value
            if (val < 0)
            {
                // A negative value is treated as having no reading.
                this.m_lblValue.Text = "Unknown";
            }
            else
            {
                // Four decimals are shown, so 1.5 displays as "1.5000 deg".
                this.m_lblValue.Text = val.ToString("F4") + " deg";
            }
            // Any mode other than 0, 1 or 2 leaves the current selection unchanged.
            if (mode == 0)
            { 
                this.m_rbTiltNever.Checked = true;
            }
            else if(mode == 1)
            {
                this.m_rbTiltNextScan.Checked = true;
            }
            else if(mode == 2)
            {
                this.m_rbTiltEveryScan.Checked = true;
            }
        }

        /// <summary>
        /// Receives the mode number, 0, 1 or 2, whenever the radio selection changes, including
        /// changes made by SetValue or CheckNextScan.
        /// </summary>
        public Action<int> NotifyUpdateMode;

        /// <summary>
        /// All three radio buttons share this handler. One selection change raises CheckedChanged
        /// on both the old and the new button, so the owner can get more than one call for one
        /// change. Any state other than Never or Next Scan is reported as 2.
        /// </summary>
        private void m_rbTiltNever_CheckedChanged(object sender, EventArgs e)
        {
            if (NotifyUpdateMode != null) {
                if(m_rbTiltNever.Checked)
                    NotifyUpdateMode(0);
                else if(m_rbTiltNextScan.Checked)
                    NotifyUpdateMode(1);
                else
                    NotifyUpdateMode(2);
            }
        }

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

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.m_rbTiltNever = new System.Windows.Forms.RadioButton();
            this.m_rbTiltNextScan = new System.Windows.Forms.RadioButton();
            this.m_rbTiltEveryScan = new System.Windows.Forms.RadioButton();
            this.m_btnEraseData = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.m_lblValue = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label1.Location = new System.Drawing.Point(41, 91);
            this.label1.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(91, 26);
            this.label1.TabIndex = 0;
            this.label1.Text = "Search:";
            // 
            // m_rbTiltNever
            // 
            this.m_rbTiltNever.AutoSize = true;
            this.m_rbTiltNever.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_rbTiltNever.Location = new System.Drawing.Point(37, 132);
            this.m_rbTiltNever.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.m_rbTiltNever.Name = "m_rbTiltNever";
            this.m_rbTiltNever.Size = new System.Drawing.Size(95, 30);
            this.m_rbTiltNever.TabIndex = 1;
            this.m_rbTiltNever.TabStop = true;
            this.m_rbTiltNever.Text = "Never";
            this.m_rbTiltNever.UseVisualStyleBackColor = true;
            this.m_rbTiltNever.CheckedChanged += new System.EventHandler(this.m_rbTiltNever_CheckedChanged);
            // 
            // m_rbTiltNextScan
            // 
            this.m_rbTiltNextScan.AutoSize = true;
            this.m_rbTiltNextScan.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_rbTiltNextScan.Location = new System.Drawing.Point(37, 181);
            this.m_rbTiltNextScan.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.m_rbTiltNextScan.Name = "m_rbTiltNextScan";
            this.m_rbTiltNextScan.Size = new System.Drawing.Size(138, 30);
            this.m_rbTiltNextScan.TabIndex = 2;
            this.m_rbTiltNextScan.TabStop = true;
            this.m_rbTiltNextScan.Text = "Next Scan";
            this.m_rbTiltNextScan.UseVisualStyleBackColor = true;
            this.m_rbTiltNextScan.CheckedChanged += new System.EventHandler(this.m_rbTiltNever_CheckedChanged);
            // 
            // m_rbTiltEveryScan
            // 
            this.m_rbTiltEveryScan.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_rbTiltEveryScan.Location = new System.Drawing.Point(37, 219);
            this.m_rbTiltEveryScan.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.m_rbTiltEveryScan.Name = "m_rbTiltEveryScan";
            this.m_rbTiltEveryScan.Size = new System.Drawing.Size(242, 47);
            this.m_rbTiltEveryScan.TabIndex = 3;
            this.m_rbTiltEveryScan.TabStop = true;
            this.m_rbTiltEveryScan.Text = "Every Scan";
            this.m_rbTiltEveryScan.UseVisualStyleBackColor = true;
            this.m_rbTiltEveryScan.CheckedChanged += new System.EventHandler(this.m_rbTiltNever_CheckedChanged);
            // 
            // m_btnEraseData
            // 
            this.m_btnEraseData.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_btnEraseData.Location = new System.Drawing.Point(250, 202);
            this.m_btnEraseData.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.m_btnEraseData.Name = "m_btnEraseData";
            this.m_btnEraseData.Size = new System.Drawing.Size(242, 64);
            this.m_btnEraseData.TabIndex = 4;
            this.m_btnEraseData.Text = "Erase Data";
            this.m_btnEraseData.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label2.Location = new System.Drawing.Point(52, 47);
            this.label2.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(155, 26);
            this.label2.TabIndex = 5;
            this.label2.Text = "Current Value:";
            // 
            // m_lblValue
            // 
            this.m_lblValue.AutoSize = true;
            this.m_lblValue.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_lblValue.Location = new System.Drawing.Point(245, 47);
            this.m_lblValue.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.m_lblValue.Name = "m_lblValue";
            this.m_lblValue.Size = new System.Drawing.Size(104, 26);
            this.m_lblValue.TabIndex = 6;
            this.m_lblValue.Text = "Unknown";
            // 
            // ucTilt
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(13F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_lblValue);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_btnEraseData);
            this.Controls.Add(this.m_rbTiltEveryScan);
            this.Controls.Add(this.m_rbTiltNextScan);
            this.Controls.Add(this.m_rbTiltNever);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.Name = "ucTilt";
            this.Size = new System.Drawing.Size(1625, 939);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

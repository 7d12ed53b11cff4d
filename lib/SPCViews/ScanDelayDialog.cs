/*
 * A modal dialog that edits a scan delay in whole seconds with a ucFloatBar. OK and Cancel close
 * it through their DialogResult values, and the caller reads Value afterwards.
 */
using QuabeVel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SPCViews
{
    public class ScanDelayDialog : Form
    {
        private System.ComponentModel.IContainer components = null;
        private QuabeVel.ucFloatBar ucFloatBar1;
        private System.Windows.Forms.Button m_btnOk;
        private System.Windows.Forms.Button m_btnCancel;

        /// <summary>
        /// This constructor skips the range and step setup of the other one.
        /// </summary>
        public ScanDelayDialog()
        {
            InitializeComponent();

        }

        public ScanDelayDialog(int delay)
        {
            InitializeComponent();
            // The range is 0 to 300 seconds, and the spin step below is 10 seconds.
            ucFloatBar1.SetRange(0, 300);
            ucFloatBar1.m_valueBox1.Increment = 10; // incr. by 10 sec
            ucFloatBar1.Value = delay;
        }


        public int Value
        {
            get
            { 
                // The cast drops any fraction, so 12.7 is returned as 12.
                return (int)ucFloatBar1.Value; 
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.ucFloatBar1 = new QuabeVel.ucFloatBar();
            this.m_btnOk = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ucFloatBar1
            // 
            this.ucFloatBar1.Font = new System.Drawing.Font("Microsoft Sans Serif", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.ucFloatBar1.Location = new System.Drawing.Point(-2, 0);
            this.ucFloatBar1.Name = "ucFloatBar1";
            this.ucFloatBar1.Size = new System.Drawing.Size(385, 154);
            this.ucFloatBar1.TabIndex = 0;
            this.ucFloatBar1.Value = 0D;
            // 
            // m_btnOk
            // 
            this.m_btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOk.Location = new System.Drawing.Point(69, 160);
            this.m_btnOk.Name = "m_btnOk";
            this.m_btnOk.Size = new System.Drawing.Size(98, 44);
            this.m_btnOk.TabIndex = 1;
            this.m_btnOk.Text = "OK";
            this.m_btnOk.UseVisualStyleBackColor = true;
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(223, 160);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(98, 44);
            this.m_btnCancel.TabIndex = 2;
            this.m_btnCancel.Text = "Cancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            // 
            // ScanDelayDialog
            // 
            this.AcceptButton = this.m_btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(387, 216);
            this.ControlBox = false;
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOk);
            this.Controls.Add(this.ucFloatBar1);
            this.Name = "ScanDelayDialog";
            this.Text = "Set Scan Delay in seconds";
            this.ResumeLayout(false);

        }

        #endregion
    }
}

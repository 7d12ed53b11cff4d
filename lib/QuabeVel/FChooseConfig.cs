/*
 * A fixed dialog with no control box that fills itself with a ucChooseConfig control and exposes
 * it through CCControl. It moves to the caller-set Loc when loaded, and refuses to close with any
 * result except Cancel while the chosen Config contains "Unavailable".
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuabeVel
{
    public class FChooseConfig : Form
    {
        private System.ComponentModel.IContainer components = null;
        private ucChooseConfig ucChooseConfig1;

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
            this.ucChooseConfig1 = new QuabeVel.ucChooseConfig();
            this.SuspendLayout();
            // 
            // ucChooseConfig1
            // 
            this.ucChooseConfig1.Config = "";
            this.ucChooseConfig1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucChooseConfig1.Font = new System.Drawing.Font("Microsoft Sans Serif", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.ucChooseConfig1.Location = new System.Drawing.Point(0, 0);
            this.ucChooseConfig1.Name = "ucChooseConfig1";
            this.ucChooseConfig1.Size = new System.Drawing.Size(572, 211);
            this.ucChooseConfig1.TabIndex = 0;
            // 
            // FChooseConfig
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(572, 211);
            this.ControlBox = false;
            this.Controls.Add(this.ucChooseConfig1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FChooseConfig";
            this.Text = "Choose scanner configuration";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FChooseConfig_FormClosing);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Read only in OnLoad, so set it before showing the form.
        /// </summary>
        public Point Loc = Point.Empty;
        public FChooseConfig()
        {
            InitializeComponent();
        }

        public ucChooseConfig CCControl
        {
            get { return this.ucChooseConfig1; }
        }

        protected override void OnLoad(EventArgs ea)
        {
            base.OnLoad(ea);
            // Runs after base.OnLoad, so Loc is applied once the Load handlers have run.
            Location = Loc;
        }

        private void FChooseConfig_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.Cancel)
                    return;
            // Any match, for example a Config containing "Unavailable" with result OK, shows the
            // error and cancels the close so the user can choose again.
            if (CCControl.Config.IndexOf("Unavailable") >= 0)
            {
                MessageBox.Show(this, "Configuration is unavailable on embedded computer - please scan via USB for this configuration","Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Cancel = true;
            }
        }
    }
}

/*
 * Shows an always-on-top window whose whole client area is a progress bar, and whose control box
 * is hidden. Callers drive it only through the explicit IProgress and IProgress1 members, which
 * forward the maximum, the value, increments and the caption to the bar and the form title.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using melvania.lib.Gen;

namespace melvania.lib.Winc
{
	public class ProgressWnd : System.Windows.Forms.Form, IProgress1, IProgress
	{
		private System.Windows.Forms.ProgressBar progressBar1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ProgressWnd()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// progressBar1
			// 
			this.progressBar1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(376, 21);
			this.progressBar1.TabIndex = 0;
			// 
			// ProgressWnd
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(376, 21);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.progressBar1});
			this.MinimizeBox = false;
			this.Name = "ProgressWnd";
			this.Text = "Progress...";
			this.TopMost = true;
			this.ResumeLayout(false);

		}
		#endregion

        #region IProgress Members

        /// <summary>
        /// These are explicit interface members, so a caller must hold the window as IProgress or
        /// IProgress1 to reach them.
        /// </summary>
        int IProgress.ProgressMax { 
            get { return this.progressBar1.Maximum;}
            set { this.progressBar1.Maximum = value; }

        }

        void IProgress.SetProgress(int val)
        {
            // ProgressBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so
            // ProgressMax must be set first.
            progressBar1.Value = val;
        }
        #endregion

        #region IProgress Members

        void IProgress.SetText(string str) {
            this.Text = str;
        }

        #endregion

        #region IProgress1 Members

        void IProgress1.Increment(int val) {
            // ProgressBar.Increment clamps the result to Minimum..Maximum instead of throwing,
            // unlike SetProgress.
            this.progressBar1.Increment(val);
        }

        int IProgress1.Progress {
            get { return this.progressBar1.Value; }
        }

        #endregion
    }
}

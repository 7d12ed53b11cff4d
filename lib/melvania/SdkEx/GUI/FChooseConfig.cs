/*
 * Hosts a ucChooseConfig control that fills a fixed, non-resizable dialog with no control box.
 * Callers reach the control through CCControl, and its Changed flag is cleared each time the form
 * loads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace melvania.SdkEx.GUI
{
	public class FChooseConfig : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private melvania.SdkEx.GUI.ucChooseConfig ucChooseConfig1;
		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if(components != null) components.Dispose();
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.ucChooseConfig1 = new melvania.SdkEx.GUI.ucChooseConfig();
			this.SuspendLayout();
			//
			// ucChooseConfig1
			//
			this.ucChooseConfig1.Changed = false;
			this.ucChooseConfig1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ucChooseConfig1.Location = new System.Drawing.Point(0, 0);
			this.ucChooseConfig1.Name = "ucChooseConfig1";
			this.ucChooseConfig1.Size = new System.Drawing.Size(371, 207);
			this.ucChooseConfig1.TabIndex = 0;
			this.ucChooseConfig1.WithoutApply = false;
			//
			// FChooseConfig
			//
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(371, 207);
			this.ControlBox = false;
			this.Controls.Add(this.ucChooseConfig1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FChooseConfig";
			this.Text = "Choose scanner configuration";
			this.ResumeLayout(false);
		}
		public FChooseConfig()
          {
			InitializeComponent();
		}
		public melvania.SdkEx.GUI.ucChooseConfig CCControl
		{
			get
			{
				return this.ucChooseConfig1;
			}
		}
		protected override void OnLoad(System.EventArgs ea)
		{
			base.OnLoad(ea);
			// Cleared after base.OnLoad, so any Changed set by Load handlers is discarded.
			this.CCControl.Changed = false;
		}
	}
}

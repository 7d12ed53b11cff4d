/*
 * Shows a block of text in a label that fills a fixed-size dialog, with an OK button and a "Show
 * Info in Log Window" checkbox in a docked bottom panel. The caller sets Info before showing the
 * dialog and reads ShowInLogP after it closes. The control box is hidden, so OK, which is also the
 * accept button for Enter and returns DialogResult.OK, is the way out.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using melvania.lib.Gen;

namespace melvania.dx.DxControl
{
	/// <summary>
	/// Summary description for StringInfoDlg.
	/// </summary>
	public class StringInfoDlg : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label m_label;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.CheckBox m_chb;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public StringInfoDlg()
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
				if(components != null)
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
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_chb = new System.Windows.Forms.CheckBox();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_label = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.m_chb);
            this.panel1.Controls.Add(this.m_btnOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 498);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(414, 48);
            this.panel1.TabIndex = 0;
            // 
            // m_chb
            // 
            this.m_chb.Location = new System.Drawing.Point(8, 12);
            this.m_chb.Name = "m_chb";
            this.m_chb.Size = new System.Drawing.Size(152, 24);
            this.m_chb.TabIndex = 1;
            this.m_chb.Text = "Show Info in Log Window";
            // 
            // m_btnOK
            // 
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Location = new System.Drawing.Point(184, 13);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.TabIndex = 0;
            this.m_btnOK.Text = "OK";
            // 
            // m_label
            // 
            this.m_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_label.Name = "m_label";
            this.m_label.Size = new System.Drawing.Size(414, 498);
            this.m_label.TabIndex = 1;
            // 
            // StringInfoDlg
            // 
            this.AcceptButton = this.m_btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(414, 546);
            this.ControlBox = false;
            this.Controls.Add(this.m_label);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Name = "StringInfoDlg";
            this.Text = "StringInfoDlg";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
		}
		#endregion


	/// <summary>
	/// Reads and writes the label's text directly, so the value shown is the value returned.
	/// </summary>
	public string Info
	{
		get
		{
			return m_label.Text;
		}
		set
		{
			m_label.Text = value;
		}
	}


	/// <summary>
	/// Returns the checkbox state, which the user can change only while the dialog is open.
	/// </summary>
	public bool ShowInLogP()
	{
		return m_chb.Checked;
	}
	}
}

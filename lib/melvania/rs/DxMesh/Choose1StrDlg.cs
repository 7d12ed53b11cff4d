/*
 * Shows a list of strings in a sizable tool window and lets the user pick one, closing through the
 * DialogResult set on the OK or Cancel button. A caller fills the list with SetStrings, may
 * relabel OK through OkButtonName, shows the form and then reads the pick with GetStr. SetState
 * runs after construction, after each fill and on every selection change, so OK stays disabled
 * while the list box text is empty.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace melvania.rs.DxMesh
{
    public class Choose1StrDlg : System.Windows.Forms.Form
    {
		private System.Windows.Forms.Button m_btnOk;
		private System.Windows.Forms.ListBox m_lbStrings;
		private System.Windows.Forms.Button m_btnCancel;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.Splitter splitter1;
		private System.ComponentModel.Container components = null;

        public Choose1StrDlg()
        {
            InitializeComponent();
            DialogResult = DialogResult.None;
            SetState();
        }

		public void SetStrings(ArrayList a)
		{
			// ToArray(typeof(string)) throws if any element is not a string, so the list must hold
			// strings only.
			SetStrings((string[]) a.ToArray(typeof(string)));
		}

		public void SetStrings(string[] strs)
		{
			m_lbStrings.Items.Clear();
			m_lbStrings.Items.AddRange(strs);
			SetState();
		}

		public string GetStr()
		{
			return m_lbStrings.Text;
		}


		public string OkButtonName
		{
			get
			{
				return m_btnOk.Text;
			}
			set
			{
				m_btnOk.Text = value;
			}
		}

		private void SetState()
		{
			m_btnCancel.Enabled = true;

			string Num = m_lbStrings.Text;

			if (Num == null || Num.Length == 0)
			{
				m_btnOk.Enabled = false;
				return;
			}

			m_btnOk.Enabled = true;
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
			this.m_lbStrings = new System.Windows.Forms.ListBox();
			this.m_btnOk = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_lbStrings
			// 
			this.m_lbStrings.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_lbStrings.HorizontalScrollbar = true;
			this.m_lbStrings.Name = "m_lbStrings";
			this.m_lbStrings.Size = new System.Drawing.Size(200, 199);
			this.m_lbStrings.TabIndex = 0;
			this.m_lbStrings.SelectedIndexChanged += new System.EventHandler(this.m_lbStrings_SelectedIndexChanged);
			// 
			// m_btnOk
			// 
			this.m_btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOk.Enabled = false;
			this.m_btnOk.Location = new System.Drawing.Point(17, 4);
			this.m_btnOk.Name = "m_btnOk";
			this.m_btnOk.Size = new System.Drawing.Size(75, 28);
			this.m_btnOk.TabIndex = 1;
			this.m_btnOk.Text = "OK";
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(109, 4);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(75, 28);
			this.m_btnCancel.TabIndex = 2;
			this.m_btnCancel.Text = "Cancel";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.m_btnOk);
			this.panel1.Controls.Add(this.m_btnCancel);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.DockPadding.Left = 12;
			this.panel1.DockPadding.Right = 12;
			this.panel1.DockPadding.Top = 12;
			this.panel1.Location = new System.Drawing.Point(0, 204);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(200, 32);
			this.panel1.TabIndex = 3;
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 236);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(200, 12);
			this.statusBar1.TabIndex = 5;
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter1.Location = new System.Drawing.Point(0, 200);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(200, 4);
			this.splitter1.TabIndex = 6;
			this.splitter1.TabStop = false;
			this.splitter1.Visible = false;
			// 
			// Choose1StrDlg
			// 
			this.AcceptButton = this.m_btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(200, 248);
			this.Controls.Add(this.m_lbStrings);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.statusBar1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimumSize = new System.Drawing.Size(100, 60);
			this.Name = "Choose1StrDlg";
			this.ShowInTaskbar = false;
			this.Text = "Choose One";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void m_lbStrings_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			SetState();
		}
    }
}

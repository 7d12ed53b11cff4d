/*
 * Lets the user build a composite from layer names, using a list of available layers and a result
 * list. Result entries have the form "name  OP" with a two-space separator, and the last entry
 * carries no operator. Set moves the first layer into the empty result list; each operator button
 * appends its operator to the current last entry, then moves the selected layer across. Button
 * states are recomputed on every Application.Idle, and Result is filled only when OK is clicked.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace melvania.lib.Layers
{
	/// <summary>
	/// Summary description for ucEdtComposite.
	/// </summary>
	public class ucEdtComposite : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ListBox m_listBOXFrom;
		private System.Windows.Forms.ListBox m_listBOXTo;
		private System.Windows.Forms.Button m_AND_BTN;
		private System.Windows.Forms.Button m_OR_BTN;
		private System.Windows.Forms.Button m_XOR_BTN;
		private System.Windows.Forms.Button m_SUB_BTN;
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button m_SetBtn;
		private System.Windows.Forms.Button m_RemBtn;
		private System.Windows.Forms.Button m_Cancel_BTN;
		private System.Windows.Forms.Button m_OK_BTN;
		/// <summary>
		/// Copy of the result list made by the OK handler; null until OK is clicked.
		/// </summary>
		private string[]		m_res;

		public ucEdtComposite()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			Application.Idle += new EventHandler(IdleHandler);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Application.Idle is static and would keep this control referenced; a new
				// delegate for the same method and target removes the one added in the
				// constructor.
				Application.Idle -= new EventHandler(IdleHandler);
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.m_listBOXFrom = new System.Windows.Forms.ListBox();
			this.m_listBOXTo = new System.Windows.Forms.ListBox();
			this.m_AND_BTN = new System.Windows.Forms.Button();
			this.m_OR_BTN = new System.Windows.Forms.Button();
			this.m_XOR_BTN = new System.Windows.Forms.Button();
			this.m_SUB_BTN = new System.Windows.Forms.Button();
			this.m_OK_BTN = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.m_SetBtn = new System.Windows.Forms.Button();
			this.m_RemBtn = new System.Windows.Forms.Button();
			this.m_Cancel_BTN = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_listBOXFrom
			// 
			this.m_listBOXFrom.DrawMode = System.Windows.Forms.DrawMode.Normal;
			this.m_listBOXFrom.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.m_listBOXFrom.ItemHeight = 18;
			this.m_listBOXFrom.Location = new System.Drawing.Point(8, 40);
			this.m_listBOXFrom.Name = "m_listBOXFrom";
			this.m_listBOXFrom.Size = new System.Drawing.Size(232, 130);
			this.m_listBOXFrom.TabIndex = 0;
			// 
			// m_listBOXTo
			// 
			this.m_listBOXTo.DrawMode = System.Windows.Forms.DrawMode.Normal;
			this.m_listBOXTo.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.m_listBOXTo.ItemHeight = 18;
			this.m_listBOXTo.Location = new System.Drawing.Point(8, 256);
			this.m_listBOXTo.Name = "m_listBOXTo";
			this.m_listBOXTo.Size = new System.Drawing.Size(232, 112);
			this.m_listBOXTo.TabIndex = 1;
			// 
			// m_AND_BTN
			// 
			this.m_AND_BTN.Location = new System.Drawing.Point(8, 192);
			this.m_AND_BTN.Name = "m_AND_BTN";
			this.m_AND_BTN.Size = new System.Drawing.Size(56, 23);
			this.m_AND_BTN.TabIndex = 3;
			this.m_AND_BTN.Text = "AND";
			this.m_AND_BTN.Click += new System.EventHandler(this.m_AND_BTN_Click);
			// 
			// m_OR_BTN
			// 
			this.m_OR_BTN.Location = new System.Drawing.Point(69, 192);
			this.m_OR_BTN.Name = "m_OR_BTN";
			this.m_OR_BTN.Size = new System.Drawing.Size(56, 23);
			this.m_OR_BTN.TabIndex = 4;
			this.m_OR_BTN.Text = "OR";
			this.m_OR_BTN.Click += new System.EventHandler(this.m_OR_BTN_Click);
			// 
			// m_XOR_BTN
			// 
			this.m_XOR_BTN.Location = new System.Drawing.Point(130, 192);
			this.m_XOR_BTN.Name = "m_XOR_BTN";
			this.m_XOR_BTN.Size = new System.Drawing.Size(56, 23);
			this.m_XOR_BTN.TabIndex = 5;
			this.m_XOR_BTN.Text = "XOR";
			this.m_XOR_BTN.Click += new System.EventHandler(this.m_XOR_BTN_Click);

			// 
			// m_SUB_BTN
			// 
			this.m_SUB_BTN.Location = new System.Drawing.Point(191, 192);
			this.m_SUB_BTN.Name = "m_SUB_BTN";
			this.m_SUB_BTN.Size = new System.Drawing.Size(56, 23);
			this.m_SUB_BTN.TabIndex = 6;
			this.m_SUB_BTN.Text = "SUB";
			this.m_SUB_BTN.Click += new System.EventHandler(this.m_SUB_BTN_Click);
			// 
			// m_OK_BTN
			// 
			this.m_OK_BTN.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_OK_BTN.Location = new System.Drawing.Point(16, 408);
			this.m_OK_BTN.Name = "m_OK_BTN";
			this.m_OK_BTN.TabIndex = 7;
			this.m_OK_BTN.Text = "OK";
			this.m_OK_BTN.Click += new System.EventHandler(this.m_OK_BTN_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(72, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(104, 23);
			this.label1.TabIndex = 8;
			this.label1.Text = "Layers";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// m_SetBtn
			// 
			this.m_SetBtn.Location = new System.Drawing.Point(96, 224);
			this.m_SetBtn.Name = "m_SetBtn";
			this.m_SetBtn.Size = new System.Drawing.Size(56, 23);
			this.m_SetBtn.TabIndex = 9;
			this.m_SetBtn.Text = "Set";
			this.m_SetBtn.Click += new System.EventHandler(this.m_SetBtn_Click);
			// 
			// m_RemBtn
			// 
			this.m_RemBtn.Location = new System.Drawing.Point(88, 376);
			this.m_RemBtn.Name = "m_RemBtn";
			this.m_RemBtn.Size = new System.Drawing.Size(72, 23);
			this.m_RemBtn.TabIndex = 10;
			this.m_RemBtn.Text = "Remove";
			this.m_RemBtn.Click += new System.EventHandler(this.m_RemBtn_Click);
			// 
			// m_Cancel_BTN
			// 
			this.m_Cancel_BTN.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_Cancel_BTN.Location = new System.Drawing.Point(152, 408);
			this.m_Cancel_BTN.Name = "m_Cancel_BTN";
			this.m_Cancel_BTN.TabIndex = 11;
			this.m_Cancel_BTN.Text = "Cancel";
			// 
			// ucEdtComposite
			// 
			this.Controls.Add(this.m_Cancel_BTN);
			this.Controls.Add(this.m_RemBtn);
			this.Controls.Add(this.m_SetBtn);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.m_OK_BTN);
			this.Controls.Add(this.m_SUB_BTN);
			this.Controls.Add(this.m_XOR_BTN);
			this.Controls.Add(this.m_OR_BTN);
			this.Controls.Add(this.m_AND_BTN);
			this.Controls.Add(this.m_listBOXTo);
			this.Controls.Add(this.m_listBOXFrom);
			this.Name = "ucEdtComposite";
			this.Size = new System.Drawing.Size(248, 448);
			this.ResumeLayout(false);

		}
		/// <summary>
		/// to fills the result list and from the available list, the reverse of the other
		/// overload's argument order.
		/// </summary>
		public	void SetContent(string [] to, ArrayList from)
		{
			foreach(string x in from)
				m_listBOXFrom.Items.Add(x);
			foreach(string x in to)
				m_listBOXTo.Items.Add(x);
		}
		/// <summary>
		/// Each result entry is the layer's name, followed by the operation at the same index when
		/// one exists.
		/// </summary>
		public	void SetContent(ArrayList from, LayerComposite lc)
		{
			foreach(string x in from)
				m_listBOXFrom.Items.Add(x);
			for(int i=0;i<lc.Layers.Count;i++)
			{
				string s = ((ILayer)lc.Layers[i]).Name;
				if(lc.Operations.Count > i)
				{
					LayerOperation lo = (LayerOperation)lc.Operations[i];
					s += "  " + lo.ToString();
				}
				m_listBOXTo.Items.Add(s);
			}
		}
		protected void IdleHandler(object ob, EventArgs ev)
		{
			try
			{
				string				sel=null;
				try{sel = m_listBOXFrom.Text;}
				catch(Exception){}
				// Set is allowed only for the first layer, operators only once a first layer
				// exists; both need a selection in the available list.
				m_SetBtn.Enabled = sel != "" && sel != null &&
					m_listBOXTo.Items.Count == 0;
				m_AND_BTN.Enabled = m_OR_BTN.Enabled = m_SUB_BTN.Enabled =
					m_XOR_BTN.Enabled = sel != "" && sel != null && 
					!m_SetBtn.Enabled;
				try{sel = m_listBOXTo.Text;}
				catch(Exception){sel = null;}
				m_RemBtn.Enabled = sel != "" && sel != null;
				m_OK_BTN.Enabled = m_listBOXTo.Items.Count != 0;
			}
			catch(Exception){}
		}

		private void m_AND_BTN_Click(object sender, System.EventArgs e)
		{
			string s = m_listBOXTo.Items[m_listBOXTo.Items.Count-1] as string;
			s += "  AND";
			m_listBOXTo.Items[m_listBOXTo.Items.Count-1] = s;
			m_listBOXTo.Items.Add(m_listBOXFrom.Text);
			m_listBOXFrom.Items.Remove(m_listBOXFrom.Text);
		}

		private void m_OR_BTN_Click(object sender, System.EventArgs e)
		{
			string s = m_listBOXTo.Items[m_listBOXTo.Items.Count-1] as string;
			s += "  OR";
			m_listBOXTo.Items[m_listBOXTo.Items.Count-1] = s;
			m_listBOXTo.Items.Add(m_listBOXFrom.Text);
			m_listBOXFrom.Items.Remove(m_listBOXFrom.Text);
		}

		private void m_XOR_BTN_Click(object sender, System.EventArgs e)
		{
			string s = m_listBOXTo.Items[m_listBOXTo.Items.Count-1] as string;
			s += "  XOR";
			m_listBOXTo.Items[m_listBOXTo.Items.Count-1] = s;
			m_listBOXTo.Items.Add(m_listBOXFrom.Text);
			m_listBOXFrom.Items.Remove(m_listBOXFrom.Text);
		}

		private void m_SUB_BTN_Click(object sender, System.EventArgs e)
		{
			string s = m_listBOXTo.Items[m_listBOXTo.Items.Count-1] as string;
			s += "  SUB";
			m_listBOXTo.Items[m_listBOXTo.Items.Count-1] = s;
			m_listBOXTo.Items.Add(m_listBOXFrom.Text);
			m_listBOXFrom.Items.Remove(m_listBOXFrom.Text);
		}

		private void m_SetBtn_Click(object sender, System.EventArgs e)
		{
			m_listBOXTo.Items.Add(m_listBOXFrom.Text);
			m_listBOXFrom.Items.Remove(m_listBOXFrom.Text);
		}

		/// <summary>
		/// Removes the selected entry, strips its last "  OP" suffix and returns the name to the
		/// available list. If the removed entry was the last one, the new last entry loses its
		/// operator. Example: A  AND, B  OR, C; removing C leaves A  AND, B.
		/// </summary>
		private void m_RemBtn_Click(object sender, System.EventArgs e)
		{
			int		si = m_listBOXTo.SelectedIndex;
			string	sr = (string)m_listBOXTo.Items[si];
			m_listBOXTo.Items.RemoveAt(si);
			int		l = sr.LastIndexOf("  ");
			if ( l > 0)
				sr = sr.Substring(0, l);
			m_listBOXFrom.Items.Add(sr);
			if (si != 0 && si == m_listBOXTo.Items.Count)
			{
				sr = (string)m_listBOXTo.Items[si-1];
				l = sr.LastIndexOf("  ");
				sr = sr.Substring(0, l);
				m_listBOXTo.Items[si-1] = sr;
			}
		}
		public	string[]	Result {get{return m_res;}}

		private void m_OK_BTN_Click(object sender, System.EventArgs e)
		{
			m_res = new string[m_listBOXTo.Items.Count];
			for(int i=0;i<m_listBOXTo.Items.Count;i++)
			{
				string	s = m_listBOXTo.Items[i] as string;
				m_res[i] = s;
			}
		}

	}
}

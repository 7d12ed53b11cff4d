/*
 * A control for building an ordered chain of layers joined by operations, shown as strings such as
 * "A  AND", where the last entry has no operator. Layers move from the upper list to the lower one
 * through Set or an operation button. Remove moves them back. An Application.Idle handler enables
 * each button from the current selections and list counts. OK copies the lower list into Result.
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
	public class ucEdtComposite : UserControl
	{
		private ListBox m_listBOXFrom;
		private ListBox m_listBOXTo;
		private Button m_AND_BTN;
		private Button m_OR_BTN;
		private Button m_XOR_BTN;
		private Button m_SUB_BTN;
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.Container components = null;
		private Button m_SetBtn;
		private Button m_RemBtn;
		private Button m_Cancel_BTN;
		private Button m_OK_BTN;
		/// <summary>
		/// Stays null until OK is clicked.
		/// </summary>
		private string[] m_res;

		public ucEdtComposite()
		{
			InitializeComponent();
			Application.Idle += new EventHandler( IdleHandler );
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// A fresh delegate removes the earlier one because delegates compare by target and
				// method. Otherwise the static Idle event would keep calling into a disposed
				// control.
				Application.Idle -= new EventHandler( IdleHandler );
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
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
		#endregion

		public void SetContent(string[] to, ArrayList from)
		{
			// Items are appended without clearing, so a second call duplicates entries.
			foreach(String f in from)
				m_listBOXFrom.Items.Add(f);
			foreach(String t in to)
				m_listBOXTo.Items.Add(t);
		}

		public void SetContent(ArrayList from, LayerComposite lc)
		{
			foreach(string f in from)
				m_listBOXFrom.Items.Add(f);

			// Layers A and B with one operation give "A  <operation text>" and "B". Layers beyond
			// the operation count get no suffix.
			for(int i = 0; i < lc.Layers.Count; ++i)
			{
				string sl = ((ILayer)lc.Layers[i]).Name;
				if(lc.Operations.Count > i) 
					sl += "  " + ((LayerOperation)lc.Operations[i]).ToString();
				m_listBOXTo.Items.Add(sl);
			}
		}

		protected void IdleHandler( object ob, EventArgs ev )
		{
			try
			{
				string selLayer = null;
				try
				{
					selLayer = m_listBOXFrom.Text;
				}
				catch(System.Exception)
				{
				}
				// Set is enabled only for the first layer. The operation buttons need a source
				// selection and a non-empty lower list.
				m_SetBtn.Enabled = (selLayer != "" && selLayer != null && m_listBOXTo.Items.Count == 0);
				m_AND_BTN.Enabled = m_OR_BTN.Enabled = m_SUB_BTN.Enabled = m_XOR_BTN.Enabled =
					(selLayer != "" && selLayer != null && !m_SetBtn.Enabled);
				try
				{
					selLayer = m_listBOXTo.Text;
				}
				catch(System.Exception)
				{
					selLayer = null;
				}
				m_RemBtn.Enabled = (selLayer != "" && selLayer != null);
				m_OK_BTN.Enabled = !(m_listBOXTo.Items.Count == 0);
			}
			catch(System.Exception)
			{
			}
		}

		/// <summary>
		/// With ["A"] below and B selected above, the lower list becomes ["A  AND", "B"]. The idle
		/// handler guarantees a last item exists.
		/// </summary>
		private void m_AND_BTN_Click(object sender, System.EventArgs e)
		{
			string s = m_listBOXTo.Items[m_listBOXTo.Items.Count-1] as string;
			s += "  AND";
			m_listBOXTo.Items[m_listBOXTo.Items.Count-1] = s;
			m_listBOXTo.Items.Add(m_listBOXFrom.Text);
			// Removing by text drops the first entry that equals the selected text.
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

		private void m_RemBtn_Click(object sender, System.EventArgs e)
		{
			// The cut at the last double space removes the operator suffix. For example, "A  AND"
			// returns to the upper list as "A".
			int i = m_listBOXTo.SelectedIndex;
			string s = (String)m_listBOXTo.Items[i];
			m_listBOXTo.Items.RemoveAt(i);
			int iS = s.LastIndexOf("  ");
			if(iS > 0) s = s.Substring(0, iS);
			m_listBOXFrom.Items.Add(s);
			// Removing the final entry leaves its predecessor last, so that entry's operator is
			// stripped too. For example, removing "B" from ["A  AND", "B"] leaves ["A"].
			if(i != 0 && i == m_listBOXTo.Items.Count)
			{
				s = (String)m_listBOXTo.Items[i-1];
				iS = s.LastIndexOf("  ");
				s = s.Substring(0, iS);
				m_listBOXTo.Items[i-1] = s;
			}
		}

		public string[] Result
		{
			get { return m_res; }
		}

		private void m_OK_BTN_Click(object sender, System.EventArgs e)
		{
			// Entries keep their operator suffixes, so callers must split on the two-space
			// separator.
			m_res =new string[m_listBOXTo.Items.Count];
			for(int i = 0; i < m_listBOXTo.Items.Count; ++i)
			{
				string s = m_listBOXTo.Items[i] as string;
				m_res[i] = s;
			}
		}
	}
}

/*
 * Hosts one docked DataGridView that edits a two-level Hashtable. SetContent lays out outer keys
 * as read-only first-column rows and inner keys as editable columns, and GetContent rebuilds the
 * same shape from the cells as strings. RowWidth and ColumnHeight report the summed column widths
 * and row heights, with 10 when there is nothing to sum.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace melvania.lib.Winc
{

	public class ucDataGrid : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;

		private DataGridView m_dataGridView;

		public ucDataGrid()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// After SetContent with three value columns, for example, the sum is 160 + 3 × 140 = 580.
		/// </summary>
		public int RowWidth()
		{
			if (m_dataGridView.Columns.Count < 1)
				return 10;
			int sum = 0;
			foreach (DataGridViewColumn dxc in m_dataGridView.Columns)
				sum += dxc.Width;
			return sum;
		}

		public DataGridView DataGrid 
		{ 
			get
			{
				return m_dataGridView;
			}
		}
		public int ColumnHeight()
		{
			if (m_dataGridView.Rows.Count < 1)
				return 10;
			int sum = 0;
			foreach (DataGridViewRow dxc in m_dataGridView.Rows)
				sum += dxc.Height;
			return sum;
		}

		/// <summary>
		/// Expects the layout SetContent builds: with no columns the array length is -1 and the
		/// allocation throws, and a null cell value throws at ToString. Column 0 becomes the outer
		/// key and every other cell is stored under its header text.
		/// </summary>
		public Hashtable GetContent()
		{
			Hashtable ret = new Hashtable();
			string [] cols = new string[m_dataGridView.Columns.Count-1];
			foreach (DataGridViewColumn dxc in m_dataGridView.Columns)
			{
				if (dxc.Index != 0)
					cols[dxc.Index-1] = dxc.HeaderText;
			}

			foreach (DataGridViewRow dxr in m_dataGridView.Rows)
			{
				Hashtable hash = new Hashtable();
				foreach (DataGridViewTextBoxCell cell in dxr.Cells)
				{
					if (cell.ColumnIndex == 0)
					{
						ret[cell.Value.ToString()] = hash;
					}
					else
					{
						hash[cols[cell.ColumnIndex-1]] = cell.Value.ToString();
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Requires data to be non-empty, since the enumerator's first entry is read without
		/// checking MoveNext. Columns come from that entry's keys only, so keys present only in
		/// other entries are dropped, and keys an entry lacks are shown as "0".
		/// </summary>
		public void SetContent(string row_col, Hashtable data)
		{
			m_dataGridView.Columns.Clear();
			m_dataGridView.Rows.Clear();

			DataGridViewTextBoxColumn col;
			col = new DataGridViewTextBoxColumn();
			m_dataGridView.Columns.Add(col);
			col.Name = col.HeaderText = row_col;
			col.ReadOnly = true;
			col.Width = 160;

			IDictionaryEnumerator fit = data.GetEnumerator();
			fit.Reset();
			fit.MoveNext();
			DictionaryEntry de = (DictionaryEntry) fit.Current;
			Hashtable hsh = (Hashtable)de.Value;
			string[] sHead = new string[hsh.Keys.Count];

			int i = 0;
			foreach (string s in hsh.Keys)
			{
				col = new DataGridViewTextBoxColumn();
				sHead[i++] = s;
				col.HeaderText = s;
				col.Name = s;
				col.ReadOnly = false;
				col.Width = 140;
				m_dataGridView.Columns.Add(col);
			}

			foreach (DictionaryEntry dex in data)
			{
				string row = (string)dex.Key;
				DataGridViewRow r = new DataGridViewRow();
				DataGridViewCell cell = new DataGridViewTextBoxCell();
				cell.Value = row;
				// Cells go in at index 0 and then at i+1 in header order, so each cell lines up
				// with the column of the same index.
				r.Cells.Insert(0, cell);
				r.ReadOnly = false;
				for (i=0; i < sHead.Length; i++)
				{
					bool na = false;
					foreach (DictionaryEntry dex2 in (Hashtable)dex.Value)
					{
						string c = (string) dex2.Key;
						// incase they come back of order ???
						if (sHead[i] == c)
						{
							cell = new DataGridViewTextBoxCell();
							cell.Value = dex2.Value;
							cell.ReadOnly = false;
							r.Cells.Insert(i+1, cell);
							na = true;
							break;;
						}
					}
					if (!na)
					{
						cell = new DataGridViewTextBoxCell();
						cell.Value = "0";
						r.Cells.Insert(i+1, cell);
					}
				} // for each
				m_dataGridView.Rows.Add(r);
			}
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

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.m_dataGridView = new System.Windows.Forms.DataGridView();
			((System.ComponentModel.ISupportInitialize)(this.m_dataGridView)).BeginInit();
			this.SuspendLayout();
			// 
			// m_dataGridView
			// 
			this.m_dataGridView.AllowUserToAddRows = false;
			this.m_dataGridView.AllowUserToDeleteRows = false;
			this.m_dataGridView.AllowUserToResizeRows = false;
			this.m_dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.m_dataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Sunken;
			this.m_dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.m_dataGridView.Location = new System.Drawing.Point(0, 0);
			this.m_dataGridView.Margin = new System.Windows.Forms.Padding(0);
			this.m_dataGridView.MultiSelect = false;
			this.m_dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_dataGridView.Name = "m_dataGridView";
			this.m_dataGridView.ReadOnly = false;
			this.m_dataGridView.RowHeadersVisible = false;
			this.m_dataGridView.RowTemplate.Height = 20;
			this.m_dataGridView.RowTemplate.ReadOnly = false;
			this.m_dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this.m_dataGridView.Size = new System.Drawing.Size(445, 390);
			this.m_dataGridView.StandardTab = true;
			this.m_dataGridView.TabIndex = 0;
			// 
			// ucDataGrid
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_dataGridView);
			this.Name = "ucDataGrid";
			((System.ComponentModel.ISupportInitialize)(this.m_dataGridView)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion


	}
}

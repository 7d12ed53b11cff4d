/*
 * Wraps a DataGridView that fills the control and converts between it and a two-level Hashtable:
 * the outer key names a row, and the inner Hashtable maps a column header to that row's value.
 * SetContent rebuilds all columns and rows from such a table and puts the row keys in a read-only
 * first column. GetContent reads the grid back into the same shape, turning every value into a
 * string. RowWidth and ColumnHeight give the sum of the column widths and the sum of the row
 * heights.
 */
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace melvania.lib.Winc
{
    public class ucDataGrid : UserControl
    {
        public ucDataGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns 10 for a grid with no columns rather than 0. After SetContent with three data
        /// columns the result is 160 + 3 × 140 = 580.
        /// </summary>
        public int RowWidth()
        {
            if (m_dataGridView.Columns.Count < 1)
                return 10;
            int w = 0;
            foreach (DataGridViewColumn col in m_dataGridView.Columns)
            {
                w += col.Width;
            }
            return w;
        }

        public DataGridView DataGrid
        {
            get { return m_dataGridView; }
        }
        /// <summary>
        /// Same rule as RowWidth but for rows: 10 when there are none, otherwise the sum of each
        /// row's own Height.
        /// </summary>
        public int ColumnHeight()
        {
            if (m_dataGridView.Rows.Count < 1)
                return 10;
            int h = 0;
            foreach (DataGridViewRow row in m_dataGridView.Rows)
                h += row.Height;
            return h;
        }

        public Hashtable GetContent()
        {
            Hashtable ht = new Hashtable();
            // heads[i] holds the header of grid column i + 1, because column 0 carries the row
            // keys and not data.
            string[] heads = new string[m_dataGridView.Columns.Count - 1];
            foreach (DataGridViewColumn col in m_dataGridView.Columns)
            {
                if (col.Index != 0)
                {
                    heads[col.Index - 1] = col.HeaderText;
                }
            }
            foreach (DataGridViewRow row in m_dataGridView.Rows)
            {
                Hashtable ht2 = new Hashtable();
                foreach (DataGridViewTextBoxCell cell in row.Cells)
                {
                    // The first cell's text becomes the outer key and the row's inner table is
                    // stored under it; a later row with the same key replaces the earlier one.
                    if (cell.ColumnIndex == 0)
                        ht[cell.Value.ToString()] = ht2;
                    else
                        ht2[heads[cell.ColumnIndex - 1]] = cell.Value.ToString();
                }
            }
            return ht;
        }


        public void SetContent(string row_col, Hashtable data)
        {
            // Columns and rows are both cleared first, so each call replaces the whole grid.
            m_dataGridView.Columns.Clear();
            m_dataGridView.Rows.Clear();

            //Add Head Column
            DataGridViewColumn col;
            col = new DataGridViewTextBoxColumn();
            col.Name = col.HeaderText = row_col;
            col.ReadOnly = true;
            col.Width = 160;
            m_dataGridView.Columns.Add(col);
            //Add Other Column

            IDictionaryEnumerator ide = data.GetEnumerator();
            // Reset followed by MoveNext puts the enumerator on the first entry. The data columns
            // come from that entry's inner table alone, in its key enumeration order.
            ide.Reset();
            ide.MoveNext();
            Hashtable ht = (Hashtable)((DictionaryEntry)ide.Current).Value;
            string[] cols = new string[ht.Keys.Count];
            int i = 0;
            // Keys that appear only in other rows' inner tables get no column and do not show in
            // the grid.
            foreach (string key in ht.Keys)
            {
                col = new DataGridViewTextBoxColumn();
                cols[i++] = key;
                col.HeaderText = key;
                col.Name = key;
                col.ReadOnly = false;
                col.Width = 140;
                m_dataGridView.Columns.Add(col);
            }

            //Add Row
            foreach (DictionaryEntry d in data)
            {
                string k = (string)d.Key;
                DataGridViewRow row = new DataGridViewRow();
                DataGridViewCell c = new DataGridViewTextBoxCell();
                c.Value = k;
                row.Cells.Insert(0, c);
                row.ReadOnly = false;
                // Each row gets exactly one cell per data column, inserted at i + 1 so that cell
                // order matches column order. For example, with columns x and y, the row B = {x:3}
                // becomes B | 3 | "0".
                for (i = 0; i < cols.Length; i++)
                {
                    bool b = false;
                    foreach (DictionaryEntry d2 in (Hashtable)d.Value)
                    {
                        string col_name = (string)d2.Key;
                        if (cols[i] == col_name)
                        {
                            c = new DataGridViewTextBoxCell();
                            c.Value = d2.Value;
                            c.ReadOnly = false;
                            row.Cells.Insert(i + 1, c);
                            b = true;
                            break;
                        }
                    }
                    // A column that this row's inner table lacks is filled with the text "0"
                    // instead of being left empty.
                    if (!b)
                    {
                        c = new DataGridViewTextBoxCell();
                        c.Value = "0";
                        row.Cells.Insert(i + 1, c);
                    }

                }
                m_dataGridView.Rows.Add(row);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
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

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView m_dataGridView;
    }
}

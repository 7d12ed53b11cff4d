/*
 * Wraps a DataGridView that edits a two-level table. SetContent turns a Hashtable of row keys,
 * each mapped to a Hashtable of column name to value, into a read-only key column plus one
 * editable column per name. GetContent reads the grid back into the same shape with string values.
 * RowWidth and ColumnHeight add up column widths and row heights, for callers that size the
 * control to its content.
 */
namespace melvania.lib.Winc
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class ucDataGrid : UserControl
    {
        private IContainer components;
        private DataGridView m_dataGridView;

        public ucDataGrid()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Sums every column width; for example, the key column at 160 plus one data column at 140
        /// gives 300. Returns 10 when there are no columns.
        /// </summary>
        public int RowWidth()
        {
            if (this.m_dataGridView.Columns.Count < 1)
            {
                return 10;
            }

            int num = 0;
            foreach (DataGridViewColumn column in this.m_dataGridView.Columns)
            {
                num += column.Width;
            }

            return num;
        }

        public DataGridView DataGrid
        {
            get
            {
                return this.m_dataGridView;
            }
        }

        /// <summary>
        /// Sums every row height, 20 each from the row template unless changed; returns 10 when
        /// there are no rows.
        /// </summary>
        public int ColumnHeight()
        {
            if (this.m_dataGridView.Rows.Count < 1)
            {
                return 10;
            }

            int num = 0;
            foreach (DataGridViewRow row in (IEnumerable)this.m_dataGridView.Rows)
            {
                num += row.Height;
            }

            return num;
        }

        public Hashtable GetContent()
        {
            Hashtable hashtable = new Hashtable();
            // Holds the headers of every column except the key column, indexed by column index
            // minus one; the grid needs at least one column for this array size to be valid.
            string[] strArray = new string[this.m_dataGridView.Columns.Count - 1];
            foreach (DataGridViewColumn column in this.m_dataGridView.Columns)
            {
                if (column.Index != 0)
                {
                    strArray[column.Index - 1] = column.HeaderText;
                }
            }

            foreach (DataGridViewRow row in (IEnumerable)this.m_dataGridView.Rows)
            {
                Hashtable hashtable2 = new Hashtable();
                foreach (DataGridViewTextBoxCell cell in row.Cells)
                {
                    if (cell.ColumnIndex == 0)
                    {
                        // Column 0 holds the row key. The inner table is filed under it before the
                        // row's other cells fill it, and when a key repeats, the later row wins.
                        hashtable[cell.Value.ToString()] = hashtable2;
                    }
                    else
                    {
                        // Values are stored as strings, whatever the cell held.
                        hashtable2[strArray[cell.ColumnIndex - 1]] = cell.Value.ToString();
                    }
                }
            }

            return hashtable;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_dataGridView = new DataGridView();
            ((ISupportInitialize)this.m_dataGridView).BeginInit();
            base.SuspendLayout();
            this.m_dataGridView.AllowUserToAddRows = false;
            this.m_dataGridView.AllowUserToDeleteRows = false;
            this.m_dataGridView.AllowUserToResizeRows = false;
            this.m_dataGridView.BackgroundColor = SystemColors.Window;
            this.m_dataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Sunken;
            this.m_dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_dataGridView.Location = new Point(0, 0);
            this.m_dataGridView.Margin = new Padding(0);
            this.m_dataGridView.MultiSelect = false;
            this.m_dataGridView.Dock = DockStyle.Fill;
            this.m_dataGridView.Name = "m_dataGridView";
            this.m_dataGridView.ReadOnly = false;
            this.m_dataGridView.RowHeadersVisible = false;
            this.m_dataGridView.RowTemplate.Height = 20;
            this.m_dataGridView.RowTemplate.ReadOnly = false;
            this.m_dataGridView.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.m_dataGridView.Size = new Size(0x1bd, 390);
            this.m_dataGridView.StandardTab = true;
            this.m_dataGridView.TabIndex = 0;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.m_dataGridView);
            base.Name = "ucDataGrid";
            ((ISupportInitialize)this.m_dataGridView).EndInit();
            base.ResumeLayout(false);
        }

        public void SetContent(string row_col, Hashtable data)
        {
            // Clears the grid first, so each call replaces the whole content.
            this.m_dataGridView.Columns.Clear();
            this.m_dataGridView.Rows.Clear();
            DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
            column.Name = column.HeaderText = row_col;
            column.ReadOnly = true;
            column.Width = 160;
            this.m_dataGridView.Columns.Add(column);
            // Column names come only from the first entry in the data's enumeration order, so data
            // must hold at least one entry; keys that appear only in other inner tables are not
            // shown.
            IEnumerator enumerator = data.GetEnumerator();
            enumerator.Reset();
            enumerator.MoveNext();
            DictionaryEntry entry = (DictionaryEntry)enumerator.Current;
            Hashtable hashtable = (Hashtable)entry.Value;
            string[] strArray = new string[hashtable.Keys.Count];
            int num = 0;
            foreach (string text in hashtable.Keys)
            {
                column = new DataGridViewTextBoxColumn();
                strArray[num++] = text;
                column.HeaderText = text;
                column.Name = text;
                column.ReadOnly = false;
                column.Width = 140;
                this.m_dataGridView.Columns.Add(column);
            }

            foreach (DictionaryEntry entry2 in data)
            {
                string key = (string)entry2.Key;
                DataGridViewRow row = new DataGridViewRow();
                DataGridViewCell cell = new DataGridViewTextBoxCell();
                cell.Value = key;
                row.Cells.Insert(0, cell);
                row.ReadOnly = false;
                // Fills the cells in column order: each name is looked up in this row's inner
                // table by a linear scan, and the cell index num + 1 skips the key cell.
                for (num = 0; num < strArray.Length; num++)
                {
                    bool flag = false;
                    foreach (DictionaryEntry entry3 in (Hashtable)entry2.Value)
                    {
                        string str2 = (string)entry3.Key;
                        if (strArray[num] == str2)
                        {
                            cell = new DataGridViewTextBoxCell();
                            cell.Value = entry3.Value;
                            cell.ReadOnly = false;
                            row.Cells.Insert(num + 1, cell);
                            flag = true;
                            break;
                        }
                    }

                    // A name missing from this row's inner table gets the text 0, so every row has
                    // one cell per column.
                    if (!flag)
                    {
                        cell = new DataGridViewTextBoxCell();
                        cell.Value = "0";
                        row.Cells.Insert(num + 1, cell);
                    }
                }

                this.m_dataGridView.Rows.Add(row);
            }
        }
    }
}

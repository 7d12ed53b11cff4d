/*
 * Lets the operator browse files on a media object, delete them, or pick one whose name is
 * returned to the caller. Callers set files, FDirectory, Mask and Caption, then call SelectFile,
 * which fills the grid through updateView and shows the form modally. fileNames and the grid rows
 * share one index, which the cell-click handler relies on for both selection and deletion. Once
 * the form is shown, a timer polls the media's readiness and rebuilds the list when it changes.
 * The returned name comes from the text box, filled by a Select click or typed under a character
 * filter.
 */
namespace SPCViews
{
    using norlania.lib.math.scan;
    using norlania.valsato.ispc;
    using QuabeVel;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    /// <summary>
    /// Lists files matching Mask in FDirectory on the media, lets the operator delete or pick one,
    /// and returns the chosen or typed name.
    /// </summary>
    public class SPCFormSelectFile : Form
    {
        private IContainer components;
        private DataGridView dataGridView1;
        private Panel panel1;
        public ISPCMedia files;
        public string Mask;
        public string FDirectory;
        public string Caption;
        /// <summary>
        /// Bare file names, one per grid row at the same index; replaced on every updateView.
        /// </summary>
        private List<string> fileNames;
        /// <summary>
        /// Media readiness as last seen; each timer tick compares against it.
        /// </summary>
        private bool savedState;
        private TableLayoutPanel tableLayoutPanel1;
        private Button buttonCancel;
        private TextBox textBoxSelected;
        private Button button1;
        /// <summary>
        /// Ticks every 1000 ms once started in the Shown handler.
        /// </summary>
        private Timer timerMedia;
        private DataGridViewButtonColumn columnDelete;
        private DataGridViewTextBoxColumn columnFileName;
        private DataGridViewTextBoxColumn columnSize;
        private DataGridViewButtonColumn columnSelect;

        public SPCFormSelectFile()
        {
            this.InitializeComponent();
        }

        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            int columnIndex = e.ColumnIndex;
            int rowIndex = e.RowIndex;
            string fileName;
            // Header clicks give row -1; rows outside fileNames are ignored.
            if ((rowIndex >= 0) && (rowIndex < this.fileNames.Count))
            {
                fileName = this.fileNames[rowIndex];
            }
            else
            {
                return;
            }
            // Column 3 is the Select button column and column 0 the Delete column, following the
            // AddRange order in InitializeComponent.
            if (columnIndex == 3)
            {
                // Only fills the box; the dialog still needs OK to return the name.
                this.textBoxSelected.Text = fileName;
            }
            if (columnIndex == 0)
            {
                // Deletes on the media first, then removes the row and list entry at the same
                // index so fileNames stays aligned with grid rows.
                this.files.DeleteFile(System.IO.Path.Combine(this.FDirectory, fileName));
                this.dataGridView1.Rows.RemoveAt(rowIndex);
                this.fileNames.RemoveAt(rowIndex);
            }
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
            this.components = new System.ComponentModel.Container();
            DataGridViewCellStyle style = new DataGridViewCellStyle();
            this.dataGridView1 = new DataGridView();
            this.panel1 = new Panel();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.textBoxSelected = new TextBox();
            this.buttonCancel = new Button();
            this.button1 = new Button();
            this.timerMedia = new Timer(this.components);
            this.columnDelete = new DataGridViewButtonColumn();
            this.columnFileName = new DataGridViewTextBoxColumn();
            this.columnSize = new DataGridViewTextBoxColumn();
            this.columnSelect = new DataGridViewButtonColumn();
            ((ISupportInitialize) this.dataGridView1).BeginInit();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            base.SuspendLayout();
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] { this.columnDelete, this.columnFileName, this.columnSize, this.columnSelect });
            this.dataGridView1.Dock = DockStyle.Fill;
            this.dataGridView1.Location = new Point(0, 0x42);
            this.dataGridView1.Margin = new Padding(7, 8, 7, 8);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowTemplate.Height = 40;
            this.dataGridView1.Size = new Size(0x373, 0x1d4);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.CellClick += new DataGridViewCellEventHandler(this.dataGridView1_CellClick);
            this.panel1.Controls.Add(this.tableLayoutPanel1);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Margin = new Padding(7, 8, 7, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(0x373, 0x42);
            this.panel1.TabIndex = 1;
            this.tableLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 15f));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70f));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 15f));
            this.tableLayoutPanel1.Controls.Add(this.textBoxSelected, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonCancel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.button1, 2, 0);
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel1.Size = new Size(0x373, 0x42);
            this.tableLayoutPanel1.TabIndex = 0;
            this.textBoxSelected.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxSelected.Location = new Point(0x87, 0x16);
            this.textBoxSelected.Name = "textBoxSelected";
            this.textBoxSelected.Size = new Size(0x264, 0x29);
            this.textBoxSelected.TabIndex = 1;
            this.textBoxSelected.KeyPress += new KeyPressEventHandler(this.textBoxSelected_KeyPress);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Dock = DockStyle.Fill;
            this.buttonCancel.Location = new Point(3, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(0x7e, 0x3c);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.button1.DialogResult = DialogResult.OK;
            this.button1.Dock = DockStyle.Fill;
            this.button1.Location = new Point(0x2f1, 3);
            this.button1.Name = "button1";
            this.button1.Size = new Size(0x7f, 0x3c);
            this.button1.TabIndex = 2;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            this.timerMedia.Interval = 0x3e8;
            this.timerMedia.Tick += new EventHandler(this.timerMedia_Tick);
            this.columnDelete.HeaderText = "Delete";
            this.columnDelete.Name = "columnDelete";
            this.columnDelete.ReadOnly = true;
            this.columnFileName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.columnFileName.HeaderText = "File name";
            this.columnFileName.Name = "columnFileName";
            this.columnFileName.ReadOnly = true;
            style.Alignment = DataGridViewContentAlignment.MiddleRight;
            this.columnSize.DefaultCellStyle = style;
            this.columnSize.HeaderText = "Size";
            this.columnSize.Name = "columnSize";
            this.columnSize.ReadOnly = true;
            this.columnSelect.HeaderText = "Select";
            this.columnSelect.Name = "columnSelect";
            this.columnSelect.ReadOnly = true;
            base.AutoScaleDimensions = new SizeF(14f, 33f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x373, 0x216);
            base.Controls.Add(this.dataGridView1);
            base.Controls.Add(this.panel1);
            base.Font = new Font("Arial Narrow", 21.75f, FontStyle.Regular, GraphicsUnit.Point, 0xcc);
            base.Margin = new Padding(7, 8, 7, 8);
            base.Name = "SPCFormSelectFile";
            this.Text = "SPCFormSelectFile";
            base.Shown += new EventHandler(this.SPCFormSelectFile_Shown);
            ((ISupportInitialize) this.dataGridView1).EndInit();
            this.panel1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            base.ResumeLayout(false);
        }

        private void SPCFormSelectFile_Shown(object sender, EventArgs e)
        {
            // Polling starts only once the form is visible; by then SelectFile has filled the grid
            // and sampled savedState.
            this.timerMedia.Start();
        }

        public string SelectFile(Form parent, string fileName)
        {
            this.dataGridView1.ColumnCount = 4;
            // Only the column names are cleared; header text stays, and the click handler works by
            // index, not by name.
            this.dataGridView1.Columns[0].Name = "";
            this.dataGridView1.Columns[1].Name = "";
            this.Text = this.Caption;
            // A preset name is returned unchanged if the operator just presses OK.
            this.textBoxSelected.Text = fileName;
            this.updateView();
            // Sampled after the first fill so the timer refreshes only when readiness changes.
            this.savedState = this.files.IsMediaReady();
            // OK with an empty box returns null, the same as Cancel.
            if ((this.ShowDialog(parent) == DialogResult.OK) && (this.textBoxSelected.Text != ""))
            {
                return this.textBoxSelected.Text;
            }
            return null;
        }

        private void timerMedia_Tick(object sender, EventArgs e)
        {
            try
            {
                // Errors are swallowed so the timer keeps polling.
                if (this.files.IsMediaReady() != this.savedState)
                {
                    this.updateView();
                    // Reads readiness again after the rebuild, so the stored state matches the
                    // moment the refresh finished.
                    this.savedState = this.files.IsMediaReady();
                }
            }
            catch
            {
            }
        }

        private void textBoxSelected_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Characters below '!' (space, Backspace, other control keys) pass; the rest must be a
            // letter, digit, '_', '-', '.' or '@'.
            if (e.KeyChar >= '!')
            {
                char keyChar = e.KeyChar;
                string input = keyChar.ToString();
                // Tests the single typed character: for example 'a', '7' or '@' match and pass,
                // while '/', '*' or a non-ASCII letter set Handled and are dropped.
                bool success = Regex.Match(input, @"[a-zA-Z]|_|-|\.|@|[0-9]").Success;
                e.Handled = !success;
            }
        }

        private void updateView()
        {
            // Rows are cleared before the check, so with a '?' directory the grid ends empty,
            // matching the empty fileNames.
            this.dataGridView1.Rows.Clear();
            // FDirectory must be non-empty; a leading '?' shows an empty list.
            if (this.FDirectory[0] == '?')
            {
                this.fileNames = new List<string>();
            }
            else
            {
                this.fileNames = new List<string>(this.files.GetFilesList(this.FDirectory, this.Mask));
                // Keeps bare names, e.g. "scans\a.dat" becomes "a.dat", so deletes rebuild the
                // path from FDirectory.
                this.fileNames = Enumerable.ToList<string>(Enumerable.Select<string, string>(this.fileNames, delegate (string x) {
                    return System.IO.Path.GetFileName(x);
                }));
                foreach (string str in this.fileNames)
                {
                    try
                    {
                        string fileName = System.IO.Path.GetFileName(str);
                        // Cells follow the column order: Delete button text, the name, an empty
                        // Size cell, Select button text.
                        this.dataGridView1.Rows.Add(new string[] { "Delete", fileName, "", "Select" });
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}

/*
 * A Windows Forms dialog that collects settings for angle extraction: a percentage range ("% From"
 * to "% To"), a step, a pass number, two save flags and an output file path. Each public property
 * reads or writes its control directly, so values are only meaningful after the dialog has been
 * shown. The Ok and Cancel buttons carry DialogResult values, so either one closes a modally shown
 * dialog with that result.
 */
using System.Windows.Forms;
using System.Drawing;
using System;

namespace melvania.SdkEx.Processing
{
    
    public class ExtractAnglesDlg : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown m_nudPanFrom;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown m_nudPanTo;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown m_nudPass;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox m_tbOutput;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.CheckBox m_cbSaveSignals;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown m_udStep;
        private System.Windows.Forms.CheckBox m_cbSaveBase;
    
        /// <summary>
        /// The null check matters because InitializeComponent never assigns components.
        /// </summary>
        protected override void Dispose(bool disposing)
            {
            if (disposing && components != null)
                {
                components.Dispose();
                }
            base.Dispose(disposing);
            }
        
         private void InitializeComponent()
        {
            label1 = new System.Windows.Forms.Label();
            m_nudPanFrom = new System.Windows.Forms.NumericUpDown();
            label2 = new System.Windows.Forms.Label();
            m_nudPanTo = new System.Windows.Forms.NumericUpDown();
            label3 = new System.Windows.Forms.Label();
            m_nudPass = new System.Windows.Forms.NumericUpDown();
            label4 = new System.Windows.Forms.Label();
            m_tbOutput = new System.Windows.Forms.TextBox();
            button1 = new System.Windows.Forms.Button();
            button2 = new System.Windows.Forms.Button();
            button3 = new System.Windows.Forms.Button();
            m_cbSaveSignals = new System.Windows.Forms.CheckBox();
            label5 = new System.Windows.Forms.Label();
            m_udStep = new System.Windows.Forms.NumericUpDown();
            m_cbSaveBase = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(m_nudPanFrom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(m_nudPanTo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(m_nudPass)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(m_udStep)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(22, 37);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(41, 13);
            label1.TabIndex = 0;
            label1.Text = "% From";
            // 
            // m_nudPanFrom
            // 
            m_nudPanFrom.DecimalPlaces = 2;
            m_nudPanFrom.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            m_nudPanFrom.Location = new System.Drawing.Point(96, 35);
            m_nudPanFrom.Name = "m_nudPanFrom";
            m_nudPanFrom.Size = new System.Drawing.Size(120, 20);
            m_nudPanFrom.TabIndex = 1;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(22, 63);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(31, 13);
            label2.TabIndex = 2;
            label2.Text = "% To";
            // 
            // m_nudPanTo
            // 
            m_nudPanTo.DecimalPlaces = 2;
            m_nudPanTo.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            m_nudPanTo.Location = new System.Drawing.Point(96, 61);
            m_nudPanTo.Name = "m_nudPanTo";
            m_nudPanTo.Size = new System.Drawing.Size(120, 20);
            m_nudPanTo.TabIndex = 3;
            m_nudPanTo.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(22, 115);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(30, 13);
            label3.TabIndex = 4;
            label3.Text = "Pass";
            // 
            // m_nudPass
            // 
            m_nudPass.Location = new System.Drawing.Point(96, 113);
            m_nudPass.Name = "m_nudPass";
            m_nudPass.Size = new System.Drawing.Size(120, 20);
            m_nudPass.TabIndex = 5;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(27, 199);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(39, 13);
            label4.TabIndex = 6;
            label4.Text = "Output";
            // 
            // m_tbOutput
            // 
            m_tbOutput.Location = new System.Drawing.Point(81, 196);
            m_tbOutput.Name = "m_tbOutput";
            m_tbOutput.Size = new System.Drawing.Size(120, 20);
            m_tbOutput.TabIndex = 7;
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(207, 193);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(28, 23);
            button1.TabIndex = 8;
            button1.Text = "...";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new System.EventHandler(button1_Click);
            // 
            // button2
            // 
            button2.DialogResult = System.Windows.Forms.DialogResult.OK;
            button2.Location = new System.Drawing.Point(48, 235);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(75, 23);
            button2.TabIndex = 9;
            button2.Text = "Ok";
            button2.UseVisualStyleBackColor = true;
            // 
            // button3
            // 
            button3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            button3.Location = new System.Drawing.Point(146, 235);
            button3.Name = "button3";
            button3.Size = new System.Drawing.Size(75, 23);
            button3.TabIndex = 10;
            button3.Text = "Cancel";
            button3.UseVisualStyleBackColor = true;
            // 
            // m_cbSaveSignals
            // 
            m_cbSaveSignals.AutoSize = true;
            m_cbSaveSignals.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            m_cbSaveSignals.Location = new System.Drawing.Point(25, 157);
            m_cbSaveSignals.Name = "m_cbSaveSignals";
            m_cbSaveSignals.Size = new System.Drawing.Size(88, 17);
            m_cbSaveSignals.TabIndex = 11;
            m_cbSaveSignals.Text = "Save Signals";
            m_cbSaveSignals.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(22, 89);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(29, 13);
            label5.TabIndex = 2;
            label5.Text = "Step";
            // 
            // m_udStep
            // 
            m_udStep.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            m_udStep.Location = new System.Drawing.Point(96, 87);
            m_udStep.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            m_udStep.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            m_udStep.Name = "m_udStep";
            m_udStep.Size = new System.Drawing.Size(120, 20);
            m_udStep.TabIndex = 3;
            m_udStep.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            // 
            // m_cbSaveBase
            // 
            m_cbSaveBase.AutoSize = true;
            m_cbSaveBase.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            m_cbSaveBase.Location = new System.Drawing.Point(138, 157);
            m_cbSaveBase.Name = "m_cbSaveBase";
            m_cbSaveBase.Size = new System.Drawing.Size(78, 17);
            m_cbSaveBase.TabIndex = 11;
            m_cbSaveBase.Text = "Save Base";
            m_cbSaveBase.UseVisualStyleBackColor = true;
            // 
            // ExtractAnglesDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(257, 285);
            this.Controls.Add(m_cbSaveBase);
            this.Controls.Add(m_cbSaveSignals);
            this.Controls.Add(button3);
            this.Controls.Add(button2);
            this.Controls.Add(button1);
            this.Controls.Add(m_tbOutput);
            this.Controls.Add(label4);
            this.Controls.Add(m_nudPass);
            this.Controls.Add(label3);
            this.Controls.Add(m_udStep);
            this.Controls.Add(label5);
            this.Controls.Add(m_nudPanTo);
            this.Controls.Add(label2);
            this.Controls.Add(m_nudPanFrom);
            this.Controls.Add(label1);
            this.Name = "ExtractAnglesDlg";
            this.Text = "Extract Angles";
            ((System.ComponentModel.ISupportInitialize)(m_nudPanFrom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(m_nudPanTo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(m_nudPass)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(m_udStep)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// NumericUpDown throws ArgumentOutOfRangeException for values outside its range. This
        /// control keeps the default range of 0 to 100, so setting 150 throws. A NaN value fails in
        /// the decimal cast.
        /// </summary>
        public double PanFrom
        {
            get { return (double)m_nudPanFrom.Value; }
            set { m_nudPanFrom.Value = (decimal)value; }
        }

        public double PanTo
        {
            get { return (double)m_nudPanTo.Value; }
            set { m_nudPanTo.Value = (decimal)value; }
        }

        /// <summary>
        /// The range is the default 0 to 100 with no decimals, so the int cast loses nothing.
        /// </summary>
        public int Pass
        {
            get { return (int)m_nudPass.Value; }
            set { m_nudPass.Value = value; }
        }

        /// <summary>
        /// The range is 1 to 1,000,000 and starts at 1000. The arrows move in steps of 10, so from
        /// the minimum they go 1, 11, 21.
        /// </summary>
        public int Step
        {
            get { return (int)m_udStep.Value; }
            set { m_udStep.Value = value; }
        }

        /// <summary>
        /// This is the raw text box content and may be empty or typed by hand. Nothing here checks
        /// it.
        /// </summary>
        public string FileName
        {
            get { return m_tbOutput.Text; }
            set { m_tbOutput.Text = value; }
        }

        public bool SaveBase
        {
            get { return m_cbSaveBase.Checked; }
            set { m_cbSaveBase.Checked = value; }
        }

        public bool SaveSignals
        {
            get { return m_cbSaveSignals.Checked; }
            set { m_cbSaveSignals.Checked = value; }
        }

        public ExtractAnglesDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If the user cancels the save dialog, the current path is left unchanged.
        /// RestoreDirectory puts the working directory back after the dialog closes.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlgFile = new SaveFileDialog();

            dlgFile.Filter = "CRT file|*.crtt";
            dlgFile.FilterIndex = 1;
            dlgFile.RestoreDirectory = true;

            if (dlgFile.ShowDialog() != DialogResult.OK)
                return;

            m_tbOutput.Text = dlgFile.FileName;
        }

    }
}

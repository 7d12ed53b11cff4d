/*
 * Shows the scanner configuration currently in use in a read-only box and offers the wrapper's
 * configuration names in a drop-down list. Init fills the list from the wrapper's constants and
 * seeds both boxes. SyncDown then copies the chosen name to the read-only box and writes it back
 * to the wrapper, either from OK or, with m_without_apply set, on every selection change. The
 * wrapper is shared state: SyncDown assigns its Configuration and then mirrors that value into
 * CurrentModeSettings, so both hold the same name afterwards.
 */
namespace QuabeVel
{
    using norlania.lib.math;
    using norlania.lib.math.scan;
    using SPCViews;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Lets the operator see the active scanner configuration and pick another from the wrapper's
    /// list.
    /// </summary>
    public class ucChooseConfig : UserControl
    {
        private ComboBox m_ComboCfg;
        private TextBox m_tbCfgCurr;
        private System.ComponentModel.Container components;
        private GroupBox groupBox1;
        private Label label1;
        private Label label2;
        private bool m_without_apply;
        private Button button2;
        private Button m_btnOK;
        /// <summary>
        /// Null until Init runs; SyncDown checks for this before writing anything back.
        /// </summary>
        private GUIScanParameters m_Wrapper;
        private Panel panel1;

        public ucChooseConfig()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each call appends the whole list again, so call it once per instance before use.
        /// </summary>
        public void Init(GUIScanParameters _wrapper)
        {
            this.m_Wrapper = _wrapper;
            ScanModeParams paramsObject = new ScanModeParams();
            // Each name is passed to the calculator's SetConfiguration with the same
            // ScanModeParams object before it is added to the list.
            foreach (string configName in this.m_Wrapper.mConstants.ScannerConfigs)
            {
                double pointsRate = this.m_Wrapper.GetCalculator().SetConfiguration(paramsObject, configName).ConfigData.PointsRate;
                this.m_ComboCfg.Items.Add(configName);
            }
            // Both boxes start at the wrapper's current configuration; the drop-down list selects
            // it only if it is among the items.
            this.m_tbCfgCurr.Text = this.m_ComboCfg.Text = this.m_Wrapper.Configuration;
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
            this.groupBox1 = new GroupBox();
            this.panel1 = new Panel();
            this.m_btnOK = new Button();
            this.button2 = new Button();
            this.m_tbCfgCurr = new TextBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.m_ComboCfg = new ComboBox();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            base.SuspendLayout();
            this.groupBox1.Controls.Add(this.panel1);
            this.groupBox1.Controls.Add(this.m_tbCfgCurr);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.m_ComboCfg);
            this.groupBox1.Dock = DockStyle.Fill;
            this.groupBox1.Location = new Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(0x1a7, 190);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Choose Configuration";
            this.panel1.Controls.Add(this.m_btnOK);
            this.panel1.Controls.Add(this.button2);
            this.panel1.Location = new Point(0x1c, 0x8a);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(0x16e, 0x2e);
            this.panel1.TabIndex = 11;
            this.m_btnOK.DialogResult = DialogResult.OK;
            this.m_btnOK.Location = new Point(0x36, 5);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new Size(0x61, 0x24);
            this.m_btnOK.TabIndex = 9;
            this.m_btnOK.Text = "OK";
            this.m_btnOK.Click += new EventHandler(this.m_btnOK_Click);
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.Location = new Point(0xda, 5);
            this.button2.Name = "button2";
            this.button2.Size = new Size(0x61, 0x24);
            this.button2.TabIndex = 10;
            this.button2.Text = "Cancel";
            this.m_tbCfgCurr.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_tbCfgCurr.Location = new Point(0x77, 0x22);
            this.m_tbCfgCurr.Name = "m_tbCfgCurr";
            this.m_tbCfgCurr.ReadOnly = true;
            this.m_tbCfgCurr.Size = new Size(0x12a, 0x20);
            this.m_tbCfgCurr.TabIndex = 6;
            this.label2.Location = new Point(11, 0x4b);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x66, 0x1f);
            this.label2.TabIndex = 4;
            this.label2.Text = "Configs:";
            this.label1.Location = new Point(11, 0x22);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x66, 40);
            this.label1.TabIndex = 2;
            this.label1.Text = "Current Configuration:";
            this.m_ComboCfg.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_ComboCfg.DropDownStyle = ComboBoxStyle.DropDownList;
            this.m_ComboCfg.Location = new Point(0x77, 0x48);
            this.m_ComboCfg.Name = "m_ComboCfg";
            this.m_ComboCfg.Size = new Size(0x12a, 0x22);
            this.m_ComboCfg.TabIndex = 0;
            this.m_ComboCfg.SelectedIndexChanged += new EventHandler(this.m_ComboCfg_SelectedIndexChanged);
            base.Controls.Add(this.groupBox1);
            base.Font = new Font("Microsoft Sans Serif", 22f, FontStyle.Regular, GraphicsUnit.Pixel, 0xcc);
            base.Name = "ucChooseConfig";
            base.Size = new Size(0x1a7, 190);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel1.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        private void m_ComboCfg_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Unless m_without_apply is set, a new pick takes effect only on OK.
            if (this.m_without_apply)
            {
                this.SyncDown();
            }
        }

        private void m_btnOK_Click(object sender, EventArgs e)
        {
            // OK always applies the shown pick, even when the selection never changed.
            this.SyncDown();
        }

        public void SyncDown()
        {
            // The read-only box is updated even for names the wrapper then refuses, or when Init
            // has not run.
            this.m_tbCfgCurr.Text = this.m_ComboCfg.Text;
            // Names containing "Unavailable" appear as current but are never pushed to the
            // wrapper; before Init nothing is applied.
            if ((this.m_Wrapper != null) && (this.m_ComboCfg.Text.IndexOf("Unavailable") < 0))
            {
                this.m_Wrapper.Configuration = this.m_ComboCfg.Text;
                // Reads back Configuration rather than the combo text, so the mode settings get
                // whatever the wrapper holds after the assignment.
                this.m_Wrapper.CurrentModeSettings.ConfigurationName = this.m_Wrapper.Configuration;
            }
        }

        /// <summary>
        /// Setting Config changes only the drop-down; the read-only box and wrapper follow only
        /// when SyncDown runs, either directly or through a selection change while m_without_apply
        /// is set.
        /// </summary>
        public string Config
        {
            get
            {
                return this.m_ComboCfg.Text;
            }
            set
            {
                this.m_ComboCfg.Text = value;
            }
        }
    }
}

using System;
using System.Windows.Forms;
using System.Drawing;

namespace melvania.lib.MaskView
{
    public class ucBackGroundS : UserControl, IReDrawBackground
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private String m_layer = null;
        private melvania.lib.Layers.IMaskViewContent m_amp = null;
        public ReDrawBackgroundHandler OnReDrawBackground = null;
        public bool UseNegative = false;
        public BgProperty m_expr = null;

        void SetToolTip()
        {
            ToolTip t = new ToolTip();
            t.SetToolTip(this.m_btn_mns, "Brightness -");
            t.SetToolTip(this.m_btn_pls, "Brightness +");
        }

        public ucBackGroundS()
        {
            InitializeComponent();
            SetToolTip();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.m_prGrid = new System.Windows.Forms.PropertyGrid();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_btn_mns = new System.Windows.Forms.Button();
            this.m_btn_pls = new System.Windows.Forms.Button();
            this.ColorsApplyBtn = new System.Windows.Forms.Button();
            this.SaturateCB = new System.Windows.Forms.CheckBox();
            this.PeriodicRB = new System.Windows.Forms.RadioButton();
            this.BaseRB = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.MinValueUD = new System.Windows.Forms.NumericUpDown();
            this.MaxValueUD = new System.Windows.Forms.NumericUpDown();
            this.DistStepUD = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MinValueUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MaxValueUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DistStepUD)).BeginInit();
            this.SuspendLayout();
            this.m_prGrid.HelpVisible = false;
            this.m_prGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.m_prGrid.Location = new System.Drawing.Point(8, 232);
            this.m_prGrid.Name = "m_prGrid";
            this.m_prGrid.Size = new System.Drawing.Size(282, 115);
            this.m_prGrid.TabIndex = 5;
            this.m_prGrid.ToolbarVisible = false;
            this.groupBox1.Controls.Add(this.m_prGrid);
            this.groupBox1.Controls.Add(this.m_btn_mns);
            this.groupBox1.Controls.Add(this.m_btn_pls);
            this.groupBox1.Controls.Add(this.ColorsApplyBtn);
            this.groupBox1.Controls.Add(this.SaturateCB);
            this.groupBox1.Controls.Add(this.PeriodicRB);
            this.groupBox1.Controls.Add(this.BaseRB);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.MinValueUD);
            this.groupBox1.Controls.Add(this.MaxValueUD);
            this.groupBox1.Controls.Add(this.DistStepUD);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(296, 413);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Color scheme";
            this.m_btn_mns.BackgroundImage = global::melvania.lib.MaskView.Properties.Resources.brightminus;
            this.m_btn_mns.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_btn_mns.Location = new System.Drawing.Point(142, 186);
            this.m_btn_mns.Name = "m_btn_mns";
            this.m_btn_mns.Size = new System.Drawing.Size(40, 40);
            this.m_btn_mns.TabIndex = 11;
            this.m_btn_mns.UseVisualStyleBackColor = true;
            this.m_btn_mns.Click += new System.EventHandler(this.m_btn_mns_Click);
            this.m_btn_pls.BackgroundImage = global::melvania.lib.MaskView.Properties.Resources.brightplus;
            this.m_btn_pls.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_btn_pls.Location = new System.Drawing.Point(197, 186);
            this.m_btn_pls.Name = "m_btn_pls";
            this.m_btn_pls.Size = new System.Drawing.Size(40, 40);
            this.m_btn_pls.TabIndex = 10;
            this.m_btn_pls.UseVisualStyleBackColor = true;
            this.m_btn_pls.Click += new System.EventHandler(this.m_btn_pls_Click);
            this.ColorsApplyBtn.Location = new System.Drawing.Point(93, 353);
            this.ColorsApplyBtn.Name = "ColorsApplyBtn";
            this.ColorsApplyBtn.Size = new System.Drawing.Size(128, 42);
            this.ColorsApplyBtn.TabIndex = 9;
            this.ColorsApplyBtn.Text = "Apply";
            this.ColorsApplyBtn.Click += new System.EventHandler(this.ColorsApplyBtn_Click);
            this.SaturateCB.Location = new System.Drawing.Point(8, 182);
            this.SaturateCB.Name = "SaturateCB";
            this.SaturateCB.Size = new System.Drawing.Size(128, 24);
            this.SaturateCB.TabIndex = 8;
            this.SaturateCB.Text = "Saturate";
            // 
            // PeriodicRB
            // 
            this.PeriodicRB.Location = new System.Drawing.Point(142, 151);
            this.PeriodicRB.Name = "PeriodicRB";
            this.PeriodicRB.Size = new System.Drawing.Size(116, 24);
            this.PeriodicRB.TabIndex = 7;
            this.PeriodicRB.Text = "Periodic";
            // 
            // BaseRB
            // 
            this.BaseRB.Location = new System.Drawing.Point(8, 152);
            this.BaseRB.Name = "BaseRB";
            this.BaseRB.Size = new System.Drawing.Size(97, 24);
            this.BaseRB.TabIndex = 6;
            this.BaseRB.Text = "Base";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(154, 114);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(126, 23);
            this.label4.TabIndex = 5;
            this.label4.Text = "Min value";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(153, 74);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(127, 23);
            this.label3.TabIndex = 4;
            this.label3.Text = "Max value";
            this.label3.Click += new System.EventHandler(this.label3_Click);
            // 
            // MinValueUD
            // 
            this.MinValueUD.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.MinValueUD.Location = new System.Drawing.Point(8, 112);
            this.MinValueUD.Maximum = new decimal(new int[] {
            -294967296,
            0,
            0,
            0});
            this.MinValueUD.Minimum = new decimal(new int[] {
            -294967296,
            0,
            0,
            -2147483648});
            this.MinValueUD.Name = "MinValueUD";
            this.MinValueUD.Size = new System.Drawing.Size(128, 33);
            this.MinValueUD.TabIndex = 3;
            // 
            // MaxValueUD
            // 
            this.MaxValueUD.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.MaxValueUD.Location = new System.Drawing.Point(8, 72);
            this.MaxValueUD.Maximum = new decimal(new int[] {
            -294967296,
            0,
            0,
            0});
            this.MaxValueUD.Minimum = new decimal(new int[] {
            -294967296,
            0,
            0,
            -2147483648});
            this.MaxValueUD.Name = "MaxValueUD";
            this.MaxValueUD.Size = new System.Drawing.Size(128, 33);
            this.MaxValueUD.TabIndex = 2;
            // 
            // DistStepUD
            // 
            this.DistStepUD.DecimalPlaces = 2;
            this.DistStepUD.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.DistStepUD.Location = new System.Drawing.Point(8, 32);
            this.DistStepUD.Maximum = new decimal(new int[] {
            -294967296,
            0,
            0,
            0});
            this.DistStepUD.Name = "DistStepUD";
            this.DistStepUD.Size = new System.Drawing.Size(128, 33);
            this.DistStepUD.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(153, 34);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(127, 23);
            this.label2.TabIndex = 0;
            this.label2.Text = "Step";
            // 
            // ucBackGroundS
            // 
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.Name = "ucBackGroundS";
            this.Size = new System.Drawing.Size(312, 433);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.MinValueUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MaxValueUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DistStepUD)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private GroupBox groupBox1;
        private Button ColorsApplyBtn;
        public CheckBox SaturateCB;
        public RadioButton PeriodicRB;
        public RadioButton BaseRB;
        private Label label4;
        private Label label3;
        public NumericUpDown MinValueUD;
        public NumericUpDown MaxValueUD;
        public NumericUpDown DistStepUD;
        private Label label2;
        public PropertyGrid m_prGrid;

        public string GetActiveLayer()
        {
            return m_layer;
        }

        public string SetActiveLayer(string sl)
        {
            m_layer = sl;
            return sl;
        }

        public void SetContent(melvania.lib.Layers.IMaskViewContent amp)
        {
            if (m_amp != null)
            {
                m_amp = amp;
                return;
            }
            m_amp = amp;
            var a = amp.BackGrounds;
        }

        private MaskViewParams m_pars = null;

        public virtual MaskViewParamsBackgroundsBackground GetBg(String name)
        {
            foreach (var b in m_pars.Backgrounds.Background)
            {
                if (name == b.BedName)
                {
                    return b;
                }
            }
            return null;
        }
        public virtual MaskViewParamsMasksMask GetMsk(String name)
        {
            foreach (var m in m_pars.Masks.Mask)
            {
                if (name == m.BedName)
                {
                    return m;
                }
            }
            return null;
        }

        public virtual melvania.lib.Layers.MEDTParams Params
        {
            get
            {
                return GetPars();
            }
            set
            {
                MaskParams.Params.SetParams(m_layer, value);
                SetPars(value);
            }
        }

        public virtual void ReDrawBackground() // Redraw the entire plane according with new color scheme rules
        {
            try
            {
                var p = GetPars();

                MaskParams.Params.SetParams(m_layer, p);

                m_amp.SetColor(m_layer, p.GetColorConvertor());

                if (OnReDrawBackground != null)
                {
                    OnReDrawBackground(m_layer, p);
                }
            }
            catch (Exception pex)
            {
                melvania.lib.Gen.LogWin.Default.Log.WriteLine("ReDrawBackground error:" + pex.Message);
                melvania.lib.Gen.LogWin.Default.Log.WriteLine(pex.StackTrace);
            }
        }

        private void ColorsApplyBtn_Click(object sender, EventArgs e)
        {
            if (m_layer == null || m_layer == "")
            {
                return;
            }

            if (m_pars != null)
            {
                this.SyncDown(m_pars);
            }
            ReDrawBackground();
        }

        public void SyncUp(MaskViewParams pars)
        {
            m_pars = pars;
            m_layer = pars.Backgrounds.BgLayer;
            m_expr = new BgProperty(this,m_layer);
            SetActiveLayer(m_layer);

            foreach (var bbg in pars.Backgrounds.Background)
            {
                if (bbg.BedName == this.m_layer)
                {
                    MinValueUD.Value = (decimal)bbg.MinValue;
                    MaxValueUD.Value = (decimal)bbg.MaxValue;
                    DistStepUD.Value = (decimal)bbg.Step;
                    SaturateCB.Checked = bbg.Saturate;
                    PeriodicRB.Checked = bbg.Periodic;
                    BaseRB.Checked = !bbg.Periodic;
                    break;
                }
            }


            this.m_prGrid.SelectedObject = this.m_expr;
            this.m_prGrid.Invalidate(true);
            this.m_prGrid.Update();
        }

        public void SyncDown(MaskViewParams pars)
        {
            if (m_layer == null || m_layer == "")
            {
                return;
            }
            SetActiveLayer(m_layer);

            MaskViewParamsBackgroundsBackground bbg = null;
            foreach (var bg in pars.Backgrounds.Background)
            {
                if (bg.BedName == this.m_layer)
                {
                    bg.MinValue = (double)MinValueUD.Value;
                    bg.MaxValue = (double)MaxValueUD.Value;
                    bg.Step = (double)DistStepUD.Value;
                    bg.Saturate = SaturateCB.Checked;
                    bg.Periodic = PeriodicRB.Checked;
                    bbg = bg;
                    break;
                }
            }
            if (bbg == null)
            {
                return;
            }
            m_expr.SyncDown(bbg);
        }

        private melvania.lib.Layers.MEDTParams GetPars()
        {
            melvania.lib.Layers.MEDTParams ret = new melvania.lib.Layers.MEDTParams();
            ret.MaxValue = (double)this.MaxValueUD.Value;
            ret.MinValue = (double)this.MinValueUD.Value;
            ret.DistStep = (double)this.DistStepUD.Value;
            ret.saturate = this.SaturateCB.Checked;
            ret.period = this.PeriodicRB.Checked;
            ret.MinColor = this.m_expr.MinColor;
            ret.MaxColor = this.m_expr.MaxColor;
            if (m_amp != null)
            {
                ret.UseNegative = this.m_amp.UseNegative;
            }
            return ret;
        }

        public void SetPars(melvania.lib.Layers.MEDTParams pars)
        {
            this.MinValueUD.Value = (decimal)pars.MinValue;
            this.MaxValueUD.Value = (decimal)pars.MaxValue;
            this.DistStepUD.Value = (decimal)pars.DistStep;
            this.m_expr.MaxColor = pars.MaxColor;
            this.m_expr.MinColor = pars.MinColor;
            this.SaturateCB.Checked = pars.saturate;
            this.PeriodicRB.Checked = pars.period;

            this.m_prGrid.Invalidate(true);
            this.m_prGrid.Update();
        }

        private Button m_btn_pls;
        private Button m_btn_mns;

       

        private void m_btn_pls_Click(object sender, EventArgs e)
        {
            if (m_layer == null || m_layer == "")
            {
                return;
            }

            if (m_pars != null)
            {
                if (this.MaxValueUD.Value >= 600)
                {
                    this.MaxValueUD.Value -= 500;
                }
                else if (this.MaxValueUD.Value > 100)
                {
                    this.MaxValueUD.Value = 100;
                }
                else
                {
                    return;
                }
                this.SyncDown(m_pars);
            }
            ReDrawBackground();
            SetToolTip();
        }

        private void m_btn_mns_Click(object sender, EventArgs e)
        {
            if (m_layer == null || m_layer == "")
            {
                return;
            }

            if (m_pars != null)
            {
                if (this.MaxValueUD.Value <= 15000)
                {
                    this.MaxValueUD.Value += 500;
                }
                else if (this.MaxValueUD.Value < 20000)
                {
                    this.MaxValueUD.Value = 20000;
                }
                else
                {
                    return;
                }
                this.SyncDown(m_pars);
            }
            ReDrawBackground();
            SetToolTip();
        }

        private void label3_Click(object sender, EventArgs e)
        {

        }
    }
}

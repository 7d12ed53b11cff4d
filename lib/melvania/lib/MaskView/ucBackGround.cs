/*
 * A WinForms user control that edits how one background layer of a mask view is colored (step, max
 * and min value, saturate and periodic mode) and picks which layer is the background and which is
 * the second background. SyncUp copies a MaskViewParams into the controls and creates the
 * BgProperty object shown in the property grid. The Apply, Set as BG and brightness buttons first
 * call SyncDown to write the controls back into those params. They then call ReDrawBackground,
 * which builds an MEDTParams from the controls, stores it for the layer, hands its color converter
 * to the content and raises OnReDrawBackground. SetContent and SyncUp must both have run before a
 * redraw, because GetPars reads m_amp and m_expr; until then a redraw only logs the exception.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using melvania.lib.Gen;
using melvania.lib.Layers;
using melvania.lib.Winc;



namespace melvania.lib.MaskView
    {
    /// <summary>
    /// Summary description for ucBackGround.
    /// </summary>
    public class ucBackGround : System.Windows.Forms.UserControl, IReDrawBackground
        {
        public PropertyGrid m_prGrid;
        public GroupBox groupBox2;
        private Button BackgroundApplyBtn;

        public ComboBox LayerCB;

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
        /// <summary>
        /// Bed name of the layer being edited; null or empty makes every button handler return
        /// early.
        /// </summary>
        string m_layer;
        IMaskViewContent m_amp;
        public bool UseNegative;
        /// <summary>
        /// Property-grid object that holds the min and max colors; it is created only in SyncUp,
        /// and GetPars, SetPars and SyncDown dereference it.
        /// </summary>
        public BgProperty m_expr;
        private GroupBox groupBox5;
        private Button m_BtnSet2nd;
        private CheckBox m_Show2ndChb;
        private Button Save;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;

        /// <summary>
        /// Raised at the end of each successful ReDrawBackground with the layer name and the
        /// parameters just applied.
        /// </summary>
        public ReDrawBackgroundHandler OnReDrawBackground = null;

        // new for mpials code
        MaskViewParams m_pars;

        /// <summary>
        /// Builds a new ToolTip and attaches the brightness texts to the two image buttons; the
        /// brightness handlers call it again after each click.
        /// </summary>
        private void SetToolTip()
        {
            // Create the ToolTip and associate with the Form container.
            ToolTip toolTip1 = new ToolTip();

            // Set up the ToolTip text for the buttons.
            toolTip1.SetToolTip(this.m_btn_mns, "Brightness -");
           toolTip1.SetToolTip(this.m_btn_pls, "Brightness +");
        }

        public ucBackGround()
            {
            InitializeComponent();

            SetToolTip();
            } // ucBackGround

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
            {
            if( disposing && ( components != null ) )
                {
                components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucBackGround));
            this.m_prGrid = new System.Windows.Forms.PropertyGrid();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.Save = new System.Windows.Forms.Button();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.m_BtnSet2nd = new System.Windows.Forms.Button();
            this.m_Show2ndChb = new System.Windows.Forms.CheckBox();
            this.BackgroundApplyBtn = new System.Windows.Forms.Button();
            this.LayerCB = new System.Windows.Forms.ComboBox();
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
            this.groupBox2.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MinValueUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MaxValueUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DistStepUD)).BeginInit();
            this.SuspendLayout();
            // 
            // m_prGrid
            // 
            this.m_prGrid.HelpVisible = false;
            this.m_prGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.m_prGrid.Location = new System.Drawing.Point(3, 397);
            this.m_prGrid.Name = "m_prGrid";
            this.m_prGrid.Size = new System.Drawing.Size(188, 88);
            this.m_prGrid.TabIndex = 5;
            this.m_prGrid.ToolbarVisible = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.Save);
            this.groupBox2.Controls.Add(this.groupBox5);
            this.groupBox2.Controls.Add(this.BackgroundApplyBtn);
            this.groupBox2.Controls.Add(this.LayerCB);
            this.groupBox2.Location = new System.Drawing.Point(4, 240);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(188, 151);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Background image";
            // 
            // Save
            // 
            this.Save.Location = new System.Drawing.Point(43, 113);
            this.Save.Name = "Save";
            this.Save.Size = new System.Drawing.Size(80, 23);
            this.Save.TabIndex = 4;
            this.Save.Text = "Save...";
            this.Save.Click += new System.EventHandler(this.Save_Click);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.m_BtnSet2nd);
            this.groupBox5.Controls.Add(this.m_Show2ndChb);
            this.groupBox5.Location = new System.Drawing.Point(88, 24);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(94, 83);
            this.groupBox5.TabIndex = 3;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "2-nd Bg";
            // 
            // m_BtnSet2nd
            // 
            this.m_BtnSet2nd.Location = new System.Drawing.Point(3, 48);
            this.m_BtnSet2nd.Name = "m_BtnSet2nd";
            this.m_BtnSet2nd.Size = new System.Drawing.Size(86, 23);
            this.m_BtnSet2nd.TabIndex = 1;
            this.m_BtnSet2nd.Text = "Set as 2-nd";
            this.m_BtnSet2nd.Click += new System.EventHandler(this.m_BtnSet2nd_Click);
            // 
            // m_Show2ndChb
            // 
            this.m_Show2ndChb.Location = new System.Drawing.Point(9, 17);
            this.m_Show2ndChb.Name = "m_Show2ndChb";
            this.m_Show2ndChb.Size = new System.Drawing.Size(66, 24);
            this.m_Show2ndChb.TabIndex = 0;
            this.m_Show2ndChb.Text = "Show";
            this.m_Show2ndChb.CheckedChanged += new System.EventHandler(this.m_Show2ndChb_CheckedChanged);
            // 
            // BackgroundApplyBtn
            // 
            this.BackgroundApplyBtn.Location = new System.Drawing.Point(6, 72);
            this.BackgroundApplyBtn.Name = "BackgroundApplyBtn";
            this.BackgroundApplyBtn.Size = new System.Drawing.Size(80, 23);
            this.BackgroundApplyBtn.TabIndex = 1;
            this.BackgroundApplyBtn.Text = "Set as BG";
            this.BackgroundApplyBtn.Click += new System.EventHandler(this.BackgroundApplyBtn_Click);
            // 
            // LayerCB
            // 
            this.LayerCB.Location = new System.Drawing.Point(8, 32);
            this.LayerCB.Name = "LayerCB";
            this.LayerCB.Size = new System.Drawing.Size(68, 21);
            this.LayerCB.TabIndex = 0;
            // 
            // groupBox1
            // 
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
            this.groupBox1.Size = new System.Drawing.Size(184, 224);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Color scheme";
            // 
            // m_btn_mns
            // 
            this.m_btn_mns.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_btn_mns.Image = ((System.Drawing.Image)(resources.GetObject("m_btn_mns.Image")));
            this.m_btn_mns.Location = new System.Drawing.Point(110, 142);
            this.m_btn_mns.Name = "m_btn_mns";
            this.m_btn_mns.Size = new System.Drawing.Size(20, 20);
            this.m_btn_mns.TabIndex = 11;
            this.m_btn_mns.UseVisualStyleBackColor = true;
            this.m_btn_mns.Click += new System.EventHandler(this.m_btn_mns_Click);
            // 
            // m_btn_pls
            // 
            this.m_btn_pls.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_btn_pls.Image = ((System.Drawing.Image)(resources.GetObject("m_btn_pls.Image")));
            this.m_btn_pls.Location = new System.Drawing.Point(140, 142);
            this.m_btn_pls.Name = "m_btn_pls";
            this.m_btn_pls.Size = new System.Drawing.Size(20, 20);
            this.m_btn_pls.TabIndex = 10;
            this.m_btn_pls.UseVisualStyleBackColor = true;
            this.m_btn_pls.Click += new System.EventHandler(this.m_btn_pls_Click);
            // 
            // ColorsApplyBtn
            // 
            this.ColorsApplyBtn.Location = new System.Drawing.Point(20, 184);
            this.ColorsApplyBtn.Name = "ColorsApplyBtn";
            this.ColorsApplyBtn.Size = new System.Drawing.Size(128, 23);
            this.ColorsApplyBtn.TabIndex = 9;
            this.ColorsApplyBtn.Text = "Apply";
            this.ColorsApplyBtn.Click += new System.EventHandler(this.ColorsApplyBtn_Click);
            // 
            // SaturateCB
            // 
            this.SaturateCB.Location = new System.Drawing.Point(8, 142);
            this.SaturateCB.Name = "SaturateCB";
            this.SaturateCB.Size = new System.Drawing.Size(96, 24);
            this.SaturateCB.TabIndex = 8;
            this.SaturateCB.Text = "Saturate";
            // 
            // PeriodicRB
            // 
            this.PeriodicRB.Location = new System.Drawing.Point(88, 112);
            this.PeriodicRB.Name = "PeriodicRB";
            this.PeriodicRB.Size = new System.Drawing.Size(88, 24);
            this.PeriodicRB.TabIndex = 7;
            this.PeriodicRB.Text = "Periodic";
            // 
            // BaseRB
            // 
            this.BaseRB.Location = new System.Drawing.Point(8, 112);
            this.BaseRB.Name = "BaseRB";
            this.BaseRB.Size = new System.Drawing.Size(56, 24);
            this.BaseRB.TabIndex = 6;
            this.BaseRB.Text = "Base";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(104, 80);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(72, 23);
            this.label4.TabIndex = 5;
            this.label4.Text = "Min value";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(104, 48);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 23);
            this.label3.TabIndex = 4;
            this.label3.Text = "Max value";
            // 
            // MinValueUD
            // 
            this.MinValueUD.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.MinValueUD.Location = new System.Drawing.Point(8, 80);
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
            this.MinValueUD.Size = new System.Drawing.Size(88, 20);
            this.MinValueUD.TabIndex = 3;
            // 
            // MaxValueUD
            // 
            this.MaxValueUD.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.MaxValueUD.Location = new System.Drawing.Point(8, 48);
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
            this.MaxValueUD.Size = new System.Drawing.Size(88, 20);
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
            this.DistStepUD.Location = new System.Drawing.Point(8, 16);
            this.DistStepUD.Maximum = new decimal(new int[] {
            -294967296,
            0,
            0,
            0});
            this.DistStepUD.Name = "DistStepUD";
            this.DistStepUD.Size = new System.Drawing.Size(88, 20);
            this.DistStepUD.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(104, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 23);
            this.label2.TabIndex = 0;
            this.label2.Text = "Step";
            // 
            // ucBackGround
            // 
            this.Controls.Add(this.m_prGrid);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "ucBackGround";
            this.Size = new System.Drawing.Size(208, 494);
            this.groupBox2.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.MinValueUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MaxValueUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DistStepUD)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        public string GetActiveLayer()
            {
            return m_layer;
            } // GetActiveLayer

        /// <summary>
        /// Stores the name and shows it in the combo box's text, returning the same string.
        /// </summary>
        public string SetActiveLayer( string sl )
            {
            m_layer = sl;
            LayerCB.Text = m_layer;

            return sl;
            } // SetActiveLayer

        /// <summary>
        /// Set content to control to manipulate.
        /// </summary>
        /// <param name="amp">Content.</param>
        public void SetContent( IMaskViewContent amp )
            {
            // Only the first call fills the layer list from amp.BackGrounds; later calls swap the
            // content but leave the list as it was.
            if( m_amp != null )
                {
                m_amp = amp;
                return;
                }
            m_amp = amp;

            string[] names = amp.BackGrounds;
            LayerCB.Items.AddRange( names );

            LayerCB.Text = m_layer;
            } // SetContent

        /// <summary>
        /// Get (old parameters) background by name.
        /// </summary>
        /// <param name="name">Bed name.</param>
        /// <returns>Background parameters.</returns>
        public virtual MaskViewParamsBackgroundsBackground GetBg( string name )
            {
            // Linear search returning the first background whose BedName matches, or null if none
            // does; m_pars must already be set by SyncUp.
            foreach( MaskViewParamsBackgroundsBackground bg in m_pars.Backgrounds.Background )
                if( name == bg.BedName )
                    return bg;
            return null;
            } // GetBg

        /// <summary>
        /// Get (old parameters) mask by name.
        /// </summary>
        /// <param name="name">Bed name.</param>
        /// <returns>Mask parameters.</returns>
        public virtual MaskViewParamsMasksMask GetMsk( string name )
            {
            // Same search over the masks; returns the first match or null.
            foreach( MaskViewParamsMasksMask msk in m_pars.Masks.Mask )
                if( name == msk.BedName )
                    return msk;
            return null;
            } // GetMsk

        public virtual MEDTParams Params
            {
            get
                {
                // Builds a fresh MEDTParams from the current control values each time.
                return GetPars();
                }
            set
                {
                // Stores the value for the current layer first, then loads it into the controls.
                MaskParams.Params.SetParams( m_layer, value );
                SetPars( value );
                }
            }

        /// <summary>
        /// Recalculate back and show it.
        /// </summary>
        public virtual void ReDrawBackground()
            {
            try
                {
                // The params come from the controls, not from m_pars, so callers that edited
                // m_pars must have reloaded the controls first.
                MEDTParams pars = GetPars();

                MaskParams.Params.SetParams( m_layer, pars );
                m_amp.SetColor( m_layer, pars.GetColorConvertor() );

                if( OnReDrawBackground != null )
                    OnReDrawBackground.Invoke( m_layer, pars );
                }
            catch( Exception ee )
                {
                // Any failure, such as content or BgProperty not yet set, is logged and swallowed,
                // so callers never see it.
                LogWin.Default.Log.WriteLine( "ReDrawBackground error:" + ee.Message );
                LogWin.Default.Log.WriteLine( ee.StackTrace );
                }

            return;
            } // ReDrawBackground

        /// <summary>
        /// Apply C/S button hander.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void ColorsApplyBtn_Click( object sender, System.EventArgs e )
            {
            //No Layer specified return
            if( m_layer == null || m_layer == "" ) return;

            // Saves the edits into the shared params before redrawing, so both stay in step.
            if( m_pars != null )
                SyncDown( m_pars );
            
            ReDrawBackground();
            } // ColorsApplyBtn_Click

        /// <summary>
        /// Set as BG button handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void BackgroundApplyBtn_Click( object sender, System.EventArgs e )
            {
            //No Layer specified return
            string newlayer = LayerCB.SelectedItem as string;
            // Checks the current layer, and that a new one is picked from the list.
            if( m_layer == null || m_layer == "" || newlayer == null )
                return;

            // SyncDown runs before m_layer changes so the edits are stored under the old layer.
            // The new layer is then drawn with the values still in the controls, since nothing
            // reloads them from m_pars.
            if( m_pars != null )
                SyncDown( m_pars );

            m_layer = newlayer;
            ReDrawBackground();
            } // BackgroundApplyBtn_Click

        #region New for mpials code

        /// <summary>
        /// Syncronize parameters information with external. For new mpials code.
        /// </summary>
        /// <param name="pars">Parameters.</param>
        public void SyncUp( MaskViewParams pars )
            {
            m_pars = pars;
            // Takes the edited layer and the second background name from the params.
            m_layer = pars.Backgrounds.BgLayer;
            m_2ndbg = pars.Backgrounds.BgLayer2;

            m_expr = new BgProperty( this, m_layer );
            SetActiveLayer( m_layer );

            // Fills the value controls from the first background entry whose BedName matches the
            // layer; if none matches, the controls keep their previous values.
            foreach( MaskViewParamsBackgroundsBackground bg in pars.Backgrounds.Background )
                if( bg.BedName == m_layer )
                    {
                    this.MinValueUD.Value = (decimal)bg.MinValue;
                    this.MaxValueUD.Value = (decimal)bg.MaxValue;
                    this.DistStepUD.Value = (decimal)bg.Step;
                    this.SaturateCB.Checked = bg.Saturate;
                    this.PeriodicRB.Checked = bg.Periodic;
                    // Both radio buttons are set explicitly so exactly one reflects the stored
                    // Periodic flag.
                    this.BaseRB.Checked     = !bg.Periodic;
                    break;
                    }
            m_prGrid.SelectedObject = m_expr;
            m_prGrid.Invalidate( true );
            m_prGrid.Update();

            // Setting Checked raises CheckedChanged only when the value changes, and that handler
            // redraws the background.
            this.m_Show2ndChb.Checked = pars.Backgrounds.BgLayer2Show;
            } // SyncUp

        /// <summary>
        /// Overwrite parameters with two segment UCs parameters.
        /// </summary>
        /// <param name="pars">Parameters.</param>
        public void SyncDown( MaskViewParams pars )
            {
            // With no layer chosen nothing is written, not even the second-background settings.
            if( m_layer == null || m_layer == "" )
                return;

            SetActiveLayer( m_layer );

            // The second background name and its show flag are written even when no background
            // entry matches the layer.
            pars.Backgrounds.BgLayer2 = m_2ndbg;
            pars.Backgrounds.BgLayer2Show = this.m_Show2ndChb.Checked;

            MaskViewParamsBackgroundsBackground bgpar = null;
            foreach( MaskViewParamsBackgroundsBackground bg in pars.Backgrounds.Background )
                if( bg.BedName == m_layer )
                    {
                    bg.MinValue = (double)this.MinValueUD.Value;
                    bg.MaxValue = (double)this.MaxValueUD.Value;
                    bg.Step     = (double)this.DistStepUD.Value;
                    bg.Saturate = this.SaturateCB.Checked;
                    bg.Periodic = this.PeriodicRB.Checked;
                    bgpar       = bg;
                    break;
                    }
            // Without a matching entry, the colors held by m_expr are not written back.
            if( bgpar == null )
                return;

            m_expr.SyncDown( bgpar );
            } // SyncDown

        /// <summary>
        /// Get parameters information from control.
        /// </summary>
        /// <returns>Parameters information.</returns>
        MEDTParams GetPars()
        {
            MEDTParams pars = new MEDTParams();
            pars.MaxValue = (double)MaxValueUD.Value;
            pars.MinValue = (double)MinValueUD.Value;
            pars.DistStep = (double)DistStepUD.Value;
            pars.saturate = SaturateCB.Checked;
            pars.period = PeriodicRB.Checked;
            pars.MinColor = m_expr.MinColor;
            pars.MaxColor = m_expr.MaxColor;
            // UseNegative comes from the content, not from the public field of the same name, so
            // m_amp must be set.
            pars.UseNegative = m_amp.UseNegative;
            return pars;
            } // GetPars

        public void SetPars( MEDTParams pars )
            {
            // Decimal casts throw if a value lies outside the control's range; the exception
            // escapes to the caller.
            MinValueUD.Value = (decimal)pars.MinValue;
            MaxValueUD.Value = (decimal)pars.MaxValue;
            DistStepUD.Value = (decimal)pars.DistStep;

            m_expr.MaxColor = pars.MaxColor;
            m_expr.MinColor = pars.MinColor;

            SaturateCB.Checked = pars.saturate;
            // Only PeriodicRB is set; checking it clears BaseRB through radio-button grouping, but
            // clearing it does not check BaseRB.
            PeriodicRB.Checked = pars.period;
            m_prGrid.Invalidate( true );
            m_prGrid.Update();
            } // SetPars

        #endregion

        #region 2 bg handling

        /// <summary>
        /// Name of the second background layer; empty until set by SyncUp or the Set as 2-nd
        /// button.
        /// </summary>
        private string m_2ndbg = "";
        private Button m_btn_pls;
        private Button m_btn_mns;

        private void m_Show2ndChb_CheckedChanged(object sender, EventArgs e)
            {
            // The Set as 2-nd button is usable only while the second background is shown; the show
            // flag reaches m_pars only on the next SyncDown.
            if( m_Show2ndChb.Checked )
                m_BtnSet2nd.Enabled = true;
            else
                m_BtnSet2nd.Enabled = false;
            ReDrawBackground();
            }

        public Boolean Show2Bg
            {
            get
                {
                return m_Show2ndChb.Checked;
                }
            }

        public string Bg2
            {
            get
                {
                return m_2ndbg;
                }
            }

        private void m_BtnSet2nd_Click(object sender, EventArgs e)
            {
            // Takes the combo box's text, so a typed name is accepted even if it is not in the
            // list.
            this.m_2ndbg = LayerCB.Text;
            ReDrawBackground();
            }

        #endregion

        #region Save
        private void Save_Click(object sender, EventArgs e)
            {
            bmpsave();
            }
        // Choose BMP file name
        private string bmpname()
            {
            return Shell.ChooseFileForSave(
                "Choose Bitmap file",
                "Bitmap files (*.bmp)|*.bmp|W3C Portable Network Graphics (*.png)|*.png|Joint Photographic Experts Group (.jpg)|*.jpg",
                null );
            }
        // Save background image to file
        private bool bmpsave()
            {
            // The bitmap is disposed here after both a successful and a failed save.
            Bitmap a = m_amp.BackGround.GetImage();
            if( a == null ) return false;

            try
                {
                string name = bmpname();
                string ext = System.IO.Path.GetExtension( name ).ToLower();
                // PNG is the default for any extension other than .bmp or .jpg; for example,
                // "x.jpeg" is written as PNG. ToLower lets "X.BMP" select BMP.
                ImageFormat imf = ImageFormat.Png;
                switch( ext )
                    {
                    case ".bmp":
                        imf = ImageFormat.Bmp;
                        break;
                    case ".jpg":
                        imf = ImageFormat.Jpeg;
                        break;
                    }
                a.Save( name, imf );
                a.Dispose();
                }
            catch( Exception e )
                {
                // Any exception while choosing the name or saving is logged, and the method
                // reports false.
                if( a != null )
                    a.Dispose();
                LogWin.TraceError( e );
                return false;
                }

            return true;
            }
        #endregion

        private void m_btn_pls_Click(object sender, EventArgs e)
            {
            //No Layer specified return
            if( ( m_layer == null ) || ( m_layer == "" ) ) return;

            // When m_pars is null the value is left unchanged and the background is simply
            // redrawn.
            if ( m_pars != null )
                {
                // Lowering the max value brightens the image: 650 becomes 150, and 550 is clamped
                // to 100. At 100 or below the handler returns without redrawing.
                if (MaxValueUD.Value >= new decimal( 600 ) )
                    {
                    MaxValueUD.Value -= new decimal( 500 );                    
                    }
                else
                    {
                    if( MaxValueUD.Value > new decimal( 100 ) )
                        {
                        MaxValueUD.Value = new decimal( 100 );
                        }
                    else
                        {
                        return;
                        }
                    }
                SyncDown( m_pars );
                }

            ReDrawBackground();

            SetToolTip();
            } // m_btn_pls_Click

        private void m_btn_mns_Click(object sender, EventArgs e)
            {
            //No Layer specified return
            if( ( m_layer == null ) || ( m_layer == "" ) ) return;

            if( m_pars != null )
                {
                // Raising the max value darkens the image: 15000 becomes 15500, and 15600 is
                // clamped to 20000. At 20000 or above the handler returns without redrawing.
                if( MaxValueUD.Value <= new decimal( 15000 ) )
                    {
                    MaxValueUD.Value += new decimal( 500 );                    
                    }
                else
                    {
                    if( MaxValueUD.Value < new decimal( 20000 ) )
                        {
                        MaxValueUD.Value = new decimal( 20000 );
                        }
                    else
                        {
                        return;
                        }
                    }
                SyncDown( m_pars );
                }

            ReDrawBackground();

            SetToolTip();
            } // m_btn_mns_Click
        } // ucBackGround
    } // melvania.lib.MaskView

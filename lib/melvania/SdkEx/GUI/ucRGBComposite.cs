/*
 * Edits how an RGB composite is layered: a background list and a mask list, where each row carries
 * a visibility rank and 0 means hidden. Backgrounds use ranks up to the number of backgrounds, and
 * masks start just above them. SyncUp stores the parameter objects and has InvHelper run _SyncUp,
 * which rebuilds both lists, restores column widths from the "RGBComposite/BG" and
 * "RGBComposite/FG" settings sections, and clears ranks that fail a consistency check. Context
 * menus, double-clicks and the Up/Down buttons change ranks by swapping with whichever row already
 * holds the target rank. ExportFilters writes widths and row values back through SyncDown and
 * returns the stored parameters, so SyncUp must have run first.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using melvania.lib.Gen;
using melvania.lib.RSParm;
using melvania.lib.MaskView;
using melvania.lib.Winc;
using norlania.lib.math;

namespace melvania.SdkEx.GUI
{
    /// <summary>
    /// Summary description for ucRGBComposite.
    /// </summary>
    public class ucRGBComposite : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Histogram handed to the BrightnessHist dialog; while it is null the "Show hist" menu
        /// entry stays disabled.
        /// </summary>
        public int[] Hist;

        System.Windows.Forms.Panel m_panelDock;
        private System.Windows.Forms.ListView m_lvBg;
        private System.Windows.Forms.ColumnHeader m_chName;
        private System.Windows.Forms.ColumnHeader m_chUnits;
        private System.Windows.Forms.ColumnHeader m_chVR;
        private System.Windows.Forms.ColumnHeader m_chColorMin;
        private System.Windows.Forms.ColumnHeader m_chColorMax;
        private System.Windows.Forms.ColumnHeader m_chValMin;
        private System.Windows.Forms.ColumnHeader m_chValMax;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ColumnHeader m_chStep;
        private System.Windows.Forms.ColumnHeader m_chPeriod;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.GroupBox m_CBAddMask;
        private System.Windows.Forms.Button m_BTNAddMask;
        private System.Windows.Forms.ComboBox m_CBMa;
        private System.Windows.Forms.ListView m_lvMa;
        private System.Windows.Forms.ContextMenu m_contextMenuMasks;
        private System.Windows.Forms.ContextMenu m_contextMenuBG;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.Button m_btnHide;
        private System.Windows.Forms.Button m_btnShow;
        private NumericUpDown m_wUpDw;
        private Label label1;
        /// <summary>
        /// Parameters last passed to SyncUp; ExportFilters and the Add button read it, so both need
        /// SyncUp to have run.
        /// </summary>
        private MaskViewParams m_pars;
        public Button OnApplyColors;
        private Button m_btnUpBg;
        private Button m_btnDownBG;
        private Button m_btnDownM;
        private Button m_btnUpM;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Settings object from SyncUp that holds the per-column widths; ExportFilters passes it
        /// back to SyncDown.
        /// </summary>
        IVParams m_ipars;

        /// <summary>
        /// Row under the cursor when the mask menu opened or the list was double-clicked; the menu
        /// handlers act on it and do nothing when it is not a MAListViewItem.
        /// </summary>
        ListViewItem m_viMa;
        /// <summary>
        /// Background row picked by contextMenu_PopupBG or a double-click; the background menu
        /// handlers return when it is null.
        /// </summary>
        BGListViewItem m_viBG;

        public ucRGBComposite()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // The weight caption and spinner are hidden, yet _SyncUp and _SyncDown still load and
            // store the mask weight through the spinner's value.
            label1.Visible = false;
            m_wUpDw.Visible = false;

            // With single selection, the Up/Down click handlers loop over at most one item;
            // HideSelection false keeps that row highlighted while focus moves to the buttons.
            m_lvMa.MultiSelect = false;
            m_lvBg.MultiSelect = false;
            m_lvBg.HideSelection = false;
            m_lvMa.HideSelection = false;

            // The menus are attached to the list views, so they can only be built after
            // InitializeComponent has created those lists.
            CreateMaskContextMenu();
            CreateBGContextMenu();

            // Application.Idle is a static event, so this subscription keeps the control
            // referenced until Dispose removes it.
            Application.Idle += new EventHandler(Application_Idle);
        }
        /// <summary>
        /// Runs whenever the message queue goes idle and enables each pair of Up/Down buttons only
        /// while its list has a selected row.
        /// </summary>
        void Application_Idle(object sender, EventArgs e)
        {
            m_btnUpBg.Enabled = m_btnDownBG.Enabled = m_lvBg.SelectedIndices.Count != 0;
            m_btnUpM.Enabled = m_btnDownM.Enabled = m_lvMa.SelectedIndices.Count != 0;
        }

        #region "Standard Controls:  Create / Resize "
        /// <summary>
        /// Builds the add-mask combo box and button in code and places them in the Masks group box;
        /// the button's click goes to m_BTNAddMask_Click.
        /// </summary>
        void AddStandardControls()
        {
            m_BTNAddMask = new Button();

            m_CBMa = new ComboBox( );
            m_CBMa.Location = new Point(138, 234);
            m_CBMa.Name = "m_CBMa";
            m_CBMa.Size = new Size(190, 21);
            m_CBMa.TabIndex = 4;

            m_BTNAddMask.Location = new Point(36, 234);
            m_BTNAddMask.Name = "m_BTNAddMask";
            m_BTNAddMask.TabIndex = 3;
            m_BTNAddMask.Text = "Add";
            m_BTNAddMask.Click += new EventHandler(m_BTNAddMask_Click);

            m_CBAddMask.Controls.Add( m_CBMa );
            m_CBAddMask.Controls.Add( m_BTNAddMask );
        }
        #endregion
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                // Detaching from the static Idle event stops it from calling Application_Idle on
                // buttons that have already been disposed.
                Application.Idle -= new EventHandler(Application_Idle);
                if(components != null)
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
            this.m_panelDock = new System.Windows.Forms.Panel();
            this.m_CBAddMask = new System.Windows.Forms.GroupBox();
            this.m_btnDownM = new System.Windows.Forms.Button();
            this.m_btnUpM = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_wUpDw = new System.Windows.Forms.NumericUpDown();
            this.m_btnShow = new System.Windows.Forms.Button();
            this.m_btnHide = new System.Windows.Forms.Button();
            this.m_lvMa = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader5 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader3 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader4 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader6 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_btnDownBG = new System.Windows.Forms.Button();
            this.m_btnUpBg = new System.Windows.Forms.Button();
            this.m_lvBg = new System.Windows.Forms.ListView();
            this.m_chName = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_chUnits = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_chVR = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_chColorMin = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_chColorMax = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_chValMin = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_chValMax = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_chStep = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_chPeriod = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_BTNAddMask = new System.Windows.Forms.Button();
            this.OnApplyColors = new System.Windows.Forms.Button();
            this.m_panelDock.SuspendLayout();
            this.m_CBAddMask.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_wUpDw)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_panelDock
            // 
            this.m_panelDock.AutoScroll = true;
            this.m_panelDock.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_panelDock.Controls.Add(this.OnApplyColors);
            this.m_panelDock.Controls.Add(this.m_CBAddMask);
            this.m_panelDock.Controls.Add(this.groupBox1);
            this.m_panelDock.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_panelDock.Location = new System.Drawing.Point(0, 8);
            this.m_panelDock.Name = "m_panelDock";
            this.m_panelDock.Size = new System.Drawing.Size(548, 554);
            this.m_panelDock.TabIndex = 0;
            // 
            // m_CBAddMask
            // 
            this.m_CBAddMask.Controls.Add(this.m_btnDownM);
            this.m_CBAddMask.Controls.Add(this.m_btnUpM);
            this.m_CBAddMask.Controls.Add(this.label1);
            this.m_CBAddMask.Controls.Add(this.m_wUpDw);
            this.m_CBAddMask.Controls.Add(this.m_btnShow);
            this.m_CBAddMask.Controls.Add(this.m_btnHide);
            this.m_CBAddMask.Controls.Add(this.m_lvMa);
            this.m_CBAddMask.Location = new System.Drawing.Point(3, 193);
            this.m_CBAddMask.Name = "m_CBAddMask";
            this.m_CBAddMask.Size = new System.Drawing.Size(538, 337);
            this.m_CBAddMask.TabIndex = 2;
            this.m_CBAddMask.TabStop = false;
            this.m_CBAddMask.Text = "Masks";
            // 
            // m_btnDownM
            // 
            this.m_btnDownM.Location = new System.Drawing.Point(68, 308);
            this.m_btnDownM.Name = "m_btnDownM";
            this.m_btnDownM.Size = new System.Drawing.Size(75, 23);
            this.m_btnDownM.TabIndex = 6;
            this.m_btnDownM.Text = "Down";
            this.m_btnDownM.Click += new System.EventHandler(this.m_btnDownM_Click);
            // 
            // m_btnUpM
            // 
            this.m_btnUpM.Location = new System.Drawing.Point(8, 308);
            this.m_btnUpM.Name = "m_btnUpM";
            this.m_btnUpM.Size = new System.Drawing.Size(54, 23);
            this.m_btnUpM.TabIndex = 5;
            this.m_btnUpM.Text = "Up";
            this.m_btnUpM.Click += new System.EventHandler(this.m_btnUpM_Click);
            // 
            // label1
            // 
            this.label1.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label1.Location = new System.Drawing.Point(385, 308);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(60, 23);
            this.label1.TabIndex = 4;
            this.label1.Text = "Weight";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_wUpDw
            // 
            this.m_wUpDw.DecimalPlaces = 2;
            this.m_wUpDw.Increment = new decimal(new int[] {
                                                               1,
                                                               0,
                                                               0,
                                                               65536});
            this.m_wUpDw.Location = new System.Drawing.Point(455, 308);
            this.m_wUpDw.Maximum = new decimal(new int[] {
                                                             10,
                                                             0,
                                                             0,
                                                             65536});
            this.m_wUpDw.Name = "m_wUpDw";
            this.m_wUpDw.Size = new System.Drawing.Size(70, 20);
            this.m_wUpDw.TabIndex = 3;
            this.m_wUpDw.Value = new decimal(new int[] {
                                                           5,
                                                           0,
                                                           0,
                                                           65536});
            // 
            // m_btnShow
            // 
            this.m_btnShow.Location = new System.Drawing.Point(261, 308);
            this.m_btnShow.Name = "m_btnShow";
            this.m_btnShow.Size = new System.Drawing.Size(99, 23);
            this.m_btnShow.TabIndex = 2;
            this.m_btnShow.Text = "Show All";
            this.m_btnShow.Click += new System.EventHandler(this.m_btnShow_Click);
            // 
            // m_btnHide
            // 
            this.m_btnHide.Location = new System.Drawing.Point(152, 308);
            this.m_btnHide.Name = "m_btnHide";
            this.m_btnHide.Size = new System.Drawing.Size(97, 23);
            this.m_btnHide.TabIndex = 1;
            this.m_btnHide.Text = "Hide All";
            this.m_btnHide.Click += new System.EventHandler(this.m_btnHide_Click);
            // 
            // m_lvMa
            // 
            this.m_lvMa.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                     this.columnHeader1,
                                                                                     this.columnHeader5,
                                                                                     this.columnHeader2,
                                                                                     this.columnHeader3,
                                                                                     this.columnHeader4,
                                                                                     this.columnHeader6});
            this.m_lvMa.GridLines = true;
            this.m_lvMa.Location = new System.Drawing.Point(8, 19);
            this.m_lvMa.Name = "m_lvMa";
            this.m_lvMa.Size = new System.Drawing.Size(521, 273);
            this.m_lvMa.TabIndex = 0;
            this.m_lvMa.UseCompatibleStateImageBehavior = false;
            this.m_lvMa.View = System.Windows.Forms.View.Details;
            this.m_lvMa.DoubleClick += new System.EventHandler(this.m_lvMa_DoubleClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 178;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Value";
            this.columnHeader5.Width = 64;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Units";
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Visibility Rank";
            this.columnHeader3.Width = 54;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Color";
            this.columnHeader4.Width = 70;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "Use In 3D";
            this.columnHeader6.Width = 75;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_btnDownBG);
            this.groupBox1.Controls.Add(this.m_btnUpBg);
            this.groupBox1.Controls.Add(this.m_lvBg);
            this.groupBox1.Location = new System.Drawing.Point(3, 41);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(538, 146);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Backgrounds";
            // 
            // m_btnDownBG
            // 
            this.m_btnDownBG.Location = new System.Drawing.Point(80, 117);
            this.m_btnDownBG.Name = "m_btnDownBG";
            this.m_btnDownBG.Size = new System.Drawing.Size(75, 23);
            this.m_btnDownBG.TabIndex = 2;
            this.m_btnDownBG.Text = "Down";
            this.m_btnDownBG.Click += new System.EventHandler(this.m_btnDownBG_Click);
            // 
            // m_btnUpBg
            // 
            this.m_btnUpBg.Location = new System.Drawing.Point(17, 117);
            this.m_btnUpBg.Name = "m_btnUpBg";
            this.m_btnUpBg.Size = new System.Drawing.Size(54, 23);
            this.m_btnUpBg.TabIndex = 1;
            this.m_btnUpBg.Text = "Up";
            this.m_btnUpBg.Click += new System.EventHandler(this.m_btnUpBg_Click);
            // 
            // m_lvBg
            // 
            this.m_lvBg.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_lvBg.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                     this.m_chName,
                                                                                     this.m_chUnits,
                                                                                     this.m_chVR,
                                                                                     this.m_chColorMin,
                                                                                     this.m_chColorMax,
                                                                                     this.m_chValMin,
                                                                                     this.m_chValMax,
                                                                                     this.m_chStep,
                                                                                     this.m_chPeriod});
            this.m_lvBg.GridLines = true;
            this.m_lvBg.Location = new System.Drawing.Point(8, 18);
            this.m_lvBg.Name = "m_lvBg";
            this.m_lvBg.Size = new System.Drawing.Size(521, 93);
            this.m_lvBg.TabIndex = 0;
            this.m_lvBg.UseCompatibleStateImageBehavior = false;
            this.m_lvBg.View = System.Windows.Forms.View.Details;
            this.m_lvBg.DoubleClick += new System.EventHandler(this.m_lvBg_DoubleClick);
            // 
            // m_chName
            // 
            this.m_chName.Text = "Name";
            // 
            // m_chUnits
            // 
            this.m_chUnits.Text = "Units";
            this.m_chUnits.Width = 46;
            // 
            // m_chVR
            // 
            this.m_chVR.Text = "Visibility Rank";
            this.m_chVR.Width = 99;
            // 
            // m_chColorMin
            // 
            this.m_chColorMin.Text = "Color Min";
            // 
            // m_chColorMax
            // 
            this.m_chColorMax.Text = "Color Max";
            // 
            // m_chValMin
            // 
            this.m_chValMin.Text = "Value Min";
            // 
            // m_chValMax
            // 
            this.m_chValMax.Text = "Value Max";
            this.m_chValMax.Width = 62;
            // 
            // m_chStep
            // 
            this.m_chStep.Text = "Step";
            this.m_chStep.Width = 58;
            // 
            // m_chPeriod
            // 
            this.m_chPeriod.Text = "Period";
            this.m_chPeriod.Width = 50;
            // 
            // m_BTNAddMask
            // 
            this.m_BTNAddMask.Location = new System.Drawing.Point(0, 0);
            this.m_BTNAddMask.Name = "m_BTNAddMask";
            this.m_BTNAddMask.Size = new System.Drawing.Size(75, 23);
            this.m_BTNAddMask.TabIndex = 0;
            // 
            // OnApplyColors
            // 
            this.OnApplyColors.Location = new System.Drawing.Point(185, 12);
            this.OnApplyColors.Name = "OnApplyColors";
            this.OnApplyColors.Size = new System.Drawing.Size(144, 23);
            this.OnApplyColors.TabIndex = 4;
            this.OnApplyColors.Text = "Apply Colors";
            // 
            // ucRGBComposite
            // 
            this.Controls.Add(this.m_panelDock);
            this.Name = "ucRGBComposite";
            this.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.Size = new System.Drawing.Size(548, 562);
            this.m_panelDock.ResumeLayout(false);
            this.m_CBAddMask.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_wUpDw)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Callback raised by m_BTNApply_Click when it is not null.
        /// </summary>
        public FVV OnApply;

        #region "BG Section ListView Initializing Utils"
        /// <summary>
        /// Wraps one background entry in a row through BGListViewItem.Create and appends it, so
        /// rows keep the order of pars.Backgrounds.Background.
        /// </summary>
        BGListViewItem AddBG( MaskViewParamsBackgroundsBackground ibg )
        {
            BGListViewItem o = BGListViewItem.Create( ibg );
            m_lvBg.Items.Add( o );

            return o;
        }

        /// <summary>
        /// Checks background ranks: each nonzero rank must be unique and not above the row count.
        /// With three rows, ranks 0, 2, 3 pass, while 1, 1, 0 or 4, 0, 0 fail. On any failure every
        /// nonzero rank is reset to 0 and that row refreshed, so all backgrounds become hidden
        /// instead of being partly repaired.
        /// </summary>
        void CorrectBgs()
        {
            int cnt = m_lvBg.Items.Count;
            ArrayList ppp = new ArrayList();
            bool bad = false;
            foreach ( BGListViewItem v in m_lvBg.Items )
            {
                int i = v.VisibilityRank;
                if( i == 0 ) continue;
                if( ppp.Contains( i ) || i > cnt ) { bad = true; break; }
                ppp.Add( i );
            }
            if ( ! bad ) return;

            foreach ( BGListViewItem v in m_lvBg.Items )
            {
                if ( v.VisibilityRank != 0 )
                {
                    v.VisibilityRank = 0;
                    v.SyncUp();
                }
            }
        }

        /// <summary>
        /// Same check for masks, but the bounds come from the background count: a nonzero rank must
        /// be unique, not below the background count and not above background count plus mask count
        /// plus one. With 2 backgrounds and 3 masks, ranks 2 through 6 pass; a rank of 1 or 7, or
        /// two masks both at 4, clears every mask rank to 0.
        /// </summary>
        void CorrectMasks()
        {
            int cnt = m_lvBg.Items.Count;
            ArrayList ppp = new ArrayList();
            bool bad = false;
            foreach ( MAListViewItem v in m_lvMa.Items )
            {
                int i = v.VRank;
                if( i == 0 ) continue;
                if( ppp.Contains( i ) || i < cnt || i > ( cnt + m_lvMa.Items.Count + 1) ) { bad = true; break; }
                ppp.Add( i );
            }
            if ( ! bad ) return;

            foreach ( MAListViewItem v in m_lvMa.Items )
            {
                if ( v.VRank != 0 )
                {
                    v.VRank = 0;
                    v.SyncUp();
                }
            }
        }
        #endregion
        #region "SyncUp / SyncDown"
        /// <summary>
        /// Copies the current rows and column widths into the objects given to SyncUp, then returns
        /// the same MaskViewParams instance SyncUp stored.
        /// </summary>
        public MaskViewParams ExportFilters()
        {
            SyncDown( m_pars, m_ipars );

            return m_pars;
        }
        /// <summary>
        /// The fields are set before the call, so ExportFilters and the Add button can reach the
        /// objects; InvHelper then runs _SyncUp with both as arguments.
        /// </summary>
        public void SyncUp ( MaskViewParams pars, IVParams ipars )
        {
            m_pars = pars;
            m_ipars = ipars;
            InvHelper.Call( this, new Thread2ThreadCall( _SyncUp ), new object[]{ pars, ipars } );
        }
        #endregion
        #region "BG Section ListView Access utils"
        /// <summary>
        /// Linear search for the first background row whose text equals _text; returns null when
        /// none matches.
        /// </summary>
        BGListViewItem GetItem(string _text)
        {
            foreach ( BGListViewItem i in m_lvBg.Items)
                if (i.Text == _text)
                    return i;
            return null;
        }
        #endregion

        /// <summary>
        /// Rebuilds the lists from scratch: old rows are cleared and one row is created per
        /// background and per mask, in parameter order. Backgrounds are loaded and checked before
        /// masks because CorrectMasks takes its bounds from the background row count.
        /// </summary>
        void _SyncUp(params object[] _vals)
        {
            MaskViewParams  pars    = _vals[0] as MaskViewParams;
            IVParams        ipars   = _vals[1] as IVParams;

            m_lvBg.Items.Clear();
            IVParams ivExtPropsBGs = ipars.GetSection( "RGBComposite/BG" );
            foreach ( MaskViewParamsBackgroundsBackground p in pars.Backgrounds.Background )
            {
                AddBG ( p );
            }

            // Each column's width is read from the subsection named by its header text, so
            // renaming a header changes where its width is stored and loaded.
            foreach ( ColumnHeader h in m_lvBg.Columns )
            {
                IVParams rParams = ivExtPropsBGs.GetSection( h.Text );
                h.Width = rParams.GetInt( "WindowWidth" );
            }
            
            CorrectBgs();


            m_lvMa.Items.Clear();
            // The spinner accepts 0 to 1.0 in steps of 0.1 (the designer's decimal arrays use
            // scale 1), and NumericUpDown throws if the stored weight lies outside that range.
            m_wUpDw.Value = pars.Masks.MasksWeight;
            foreach ( MaskViewParamsMasksMask p in pars.Masks.Mask )
            {
                m_lvMa.Items.Add( MAListViewItem.Create( p ) );
            }

            ivExtPropsBGs = ipars.GetSection( "RGBComposite/FG" );
            foreach ( ColumnHeader h in m_lvMa.Columns )
            {
                IVParams rParams = ivExtPropsBGs.GetSection( h.Text );
                h.Width = rParams.GetInt( "WindowWidth" );
            }

            CorrectMasks();

            m_ipars.GetSection( "Processing" );
        }

        /// <summary>
        /// Has InvHelper run _SyncDown; ip has to be an IVParams, since _SyncDown reads it through
        /// an as-cast.
        /// </summary>
        public void SyncDown ( MaskViewParams pars, IParams ip )
        {
            InvHelper.Call( this, new Thread2ThreadCall( _SyncDown ), new object[] { pars, ip } );
        }

        /// <summary>
        /// Reverse of _SyncUp: column widths go to the same per-header subsections, then each row
        /// updates the parameter entry whose NAME equals its text. A row with no matching name
        /// changes nothing, and with duplicate names only the first entry is updated because of the
        /// break.
        /// </summary>
        void _SyncDown(params object[] _vals)
        {
            MaskViewParams  pars    = _vals[0] as MaskViewParams;
            IVParams        ipars   = _vals[1] as IVParams;

            IVParams ivExtPropsBGs = ipars.GetSection( "RGBComposite/BG" );
            foreach ( ColumnHeader h in m_lvBg.Columns )
            {
                IVParams rParams = ivExtPropsBGs.GetSection( h.Text );
                rParams.Set( "WindowWidth", h.Width );
            }
            ivExtPropsBGs = ipars.GetSection( "RGBComposite/FG" );
            foreach ( ColumnHeader h in m_lvMa.Columns )
            {
                IVParams rParams = ivExtPropsBGs.GetSection( h.Text );
                rParams.Set( "WindowWidth", h.Width );
            }

            foreach ( BGListViewItem p1 in m_lvBg.Items )
            {
                foreach ( MaskViewParamsBackgroundsBackground p in pars.Backgrounds.Background )
                {
                    if ( p1.Text == p.NAME )
                    {
                        p1.SyncDown( p );
                        break;
                    }
                }
            }
        
            pars.Masks.MasksWeight = m_wUpDw.Value;
            foreach ( MAListViewItem p1 in m_lvMa.Items )
            {
                foreach ( MaskViewParamsMasksMask p in pars.Masks.Mask )
                {
                    if ( p1.Text == p.NAME )
                    {
                        p1.SyncDown( p );
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Positions matter: contextMenu_Popup enables entries by index 1 to 4, so Properties, Rank
        /// Up, Rank Down, Hide and Show must stay in this order. Show reuses OnRankUp, which brings
        /// a hidden mask in at the first mask rank.
        /// </summary>
        void CreateMaskContextMenu()
        {
            m_contextMenuMasks = new ContextMenu();
            MenuItem newItem = new MenuItem( "Properties...", new EventHandler( OnMaskProperties ) );
            m_contextMenuMasks.MenuItems.Add( newItem );
            newItem = new MenuItem( "Rank Up", new EventHandler( OnRankUp ) );
            m_contextMenuMasks.MenuItems.Add( newItem );
            newItem = new MenuItem( "Rank Down", new EventHandler( OnRankDown ) );
            m_contextMenuMasks.MenuItems.Add( newItem );
            newItem = new MenuItem( "Hide", new EventHandler( OnRank0 ) );
            m_contextMenuMasks.MenuItems.Add( newItem );
            newItem = new MenuItem( "Show", new EventHandler( OnRankUp ) );
            m_contextMenuMasks.MenuItems.Add( newItem );
            m_lvMa.ContextMenu = m_contextMenuMasks;
            m_contextMenuMasks.Popup += new EventHandler(contextMenu_Popup);
        }

        /// <summary>
        /// Same layout as the mask menu plus "Show hist" at index 5, and contextMenu_PopupBG also
        /// addresses entries by index. Show reuses OnRankUpB, which raises a rank-0 background to
        /// 1.
        /// </summary>
        void CreateBGContextMenu()
        {
            m_contextMenuBG = new ContextMenu();
            MenuItem newItem = new MenuItem( "Properties...", new EventHandler( OnBGProperties ) );
            m_contextMenuBG.MenuItems.Add( newItem );
            newItem = new MenuItem( "Rank Up", new EventHandler( OnRankUpB ) );
            m_contextMenuBG.MenuItems.Add( newItem );
            newItem = new MenuItem( "Rank Down", new EventHandler( OnRankDownB ) );
            m_contextMenuBG.MenuItems.Add( newItem );
            newItem = new MenuItem( "Hide", new EventHandler( OnRank0B ) );
            m_contextMenuBG.MenuItems.Add( newItem );
            newItem = new MenuItem( "Show", new EventHandler( OnRankUpB ) );
            m_contextMenuBG.MenuItems.Add( newItem );
            newItem = new MenuItem( "Show hist", new EventHandler( OnShowHist ) );
            m_contextMenuBG.MenuItems.Add( newItem );
            m_lvBg.ContextMenu = m_contextMenuBG;
            m_contextMenuBG.Popup += new EventHandler( contextMenu_PopupBG );
        }

        /// <summary>
        /// Enable rules for rank moves: a mask may rise while its rank is below the total row count
        /// and fall while it is visible, so with 2 backgrounds and 3 masks a mask at 5 cannot rise.
        /// A background may rise only while its rank is below the background count.
        /// </summary>
        bool bUpRankMask    ( MAListViewItem i ) { return i.VRank < ( m_lvBg.Items.Count + m_lvMa.Items.Count ); }
        bool bDownRankMask  ( MAListViewItem i ) { return i.VRank != 0;     }
        bool bUpRankBG      ( BGListViewItem i ) { return i.VisibilityRank < ( m_lvBg.Items.Count ); }
        bool bDownRankBG    ( BGListViewItem i ) { return i.VisibilityRank != 0;     }

        /// <summary>
        /// Hit-tests at x = 4 with the cursor's y, so a right-click anywhere along a row picks that
        /// row; a miss leaves m_viMa null and the handlers do nothing.
        /// </summary>
        void contextMenu_Popup(object sender, EventArgs ea)
        {
            Point point = m_lvMa.PointToClient(Control.MousePosition);
            m_viMa = m_lvMa.GetItemAt(4, point.Y);
            if( m_viMa is MAListViewItem == false ) return;
            MAListViewItem lvi = (MAListViewItem ) m_viMa;
            // Show is offered only for hidden masks and Hide only for visible ones.
            m_contextMenuMasks.MenuItems[4].Enabled = lvi.VRank == 0;
            m_contextMenuMasks.MenuItems[3].Enabled = lvi.VRank != 0;

            m_contextMenuMasks.MenuItems[2].Enabled = true;
            m_contextMenuMasks.MenuItems[1].Enabled = true;
            if ( !bDownRankMask( lvi ) )
                m_contextMenuMasks.MenuItems[2].Enabled = false;
            if ( !bUpRankMask( lvi ) )
                m_contextMenuMasks.MenuItems[1].Enabled = false;
        }

        /// <summary>
        /// Opens the FProperty dialog on the row itself with the mask name appended to its title;
        /// OK calls the row's SyncUp, any other result calls its SyncDown, and the using block
        /// disposes the dialog either way.
        /// </summary>
        void OnMaskProperties(object sender, EventArgs ev)
        {
            if( m_viMa is MAListViewItem == false ) return;
            MAListViewItem lvi = (MAListViewItem ) m_viMa;

            string text = lvi.Text;
            using (FProperty dlg = new FProperty())
            {
                dlg.Text += " " + text;
                dlg.EdtObject = lvi;
                dlg.Enlarge ( 55 );
                DialogResult res = dlg.ShowDialog( this );
                if (res != DialogResult.OK)
                    lvi.SyncDown();
                else
                    lvi.SyncUp ();
            }
        }

        /// <summary>
        /// Raises a mask's rank by one and swaps with the mask that already held the new rank. With
        /// 2 backgrounds, A at 3 and B at 4: A becomes 4, B is found at 4 and RankDown(B) sets it
        /// to 3, giving A 4 and B 3. A hidden mask instead enters at background count plus one.
        /// </summary>
        void RankUp( MAListViewItem lvi )
        {
            if ( lvi.VRank == 0 )
            {
                int newRank = m_lvBg.Items.Count + 1;
                bool swapToo = false;
                foreach ( MAListViewItem li in m_lvMa.Items)
                    if ( li.VRank == newRank ) { swapToo = true; break; }

                lvi.VRank = newRank;
            
                // When the entry slot is taken, every other visible mask moves up one instead of
                // swapping, which keeps ranks unique: with A hidden, B at 3 and C at 4, A takes 3
                // and B, C become 4, 5.
                if ( swapToo )
                {
                    foreach ( MAListViewItem li in m_lvMa.Items)
                    {
                        if ( li != lvi && ( li.VRank != 0 ) )
                            li.VRank++;
                        li.SyncUp();
                    }
                    return;
                }
            }
            else
                lvi.VRank++;

            lvi.SyncUp();
            // Only one partner is moved; RankDown puts it into the slot lvi just left, which is
            // empty, so the mutual recursion stops there.
            foreach ( MAListViewItem li in m_lvMa.Items)
                if ( li != lvi && li.VRank == lvi.VRank )
                {
                    RankDown ( li );
                    return;
                }
        }

        /// <summary>
        /// Lowers a mask's rank by one, but a mask at the lowest mask rank, background count plus
        /// one, becomes hidden instead of dropping into background ranks. With 2 backgrounds a mask
        /// at 3 goes to 0 with no swap; from 5 it goes to 4 and any mask at 4 is raised to 5
        /// through RankUp.
        /// </summary>
        void RankDown( MAListViewItem lvi )
        {
            if ( lvi.VRank == m_lvBg.Items.Count + 1 )
                lvi.VRank = 0;
            else
                lvi.VRank--;

            lvi.SyncUp();
            if ( lvi.VRank == 0 ) return;
            foreach ( MAListViewItem li in m_lvMa.Items)
                if ( li != lvi && li.VRank == lvi.VRank )
                {
                    RankUp ( li );
                    return;
                }
        }

        /// <summary>
        /// Background form of RankUp with no special hidden case: the rank is just incremented, and
        /// another background at the new rank is lowered by RankDownB. With A hidden and B at 1, A
        /// becomes 1 and B drops to 0.
        /// </summary>
        void RankUpB( BGListViewItem lvi )
        {
                lvi.VisibilityRank++;
                lvi.SyncUp();

            foreach ( BGListViewItem li in m_lvBg.Items)
                if ( li != lvi && li.VisibilityRank == lvi.VisibilityRank )
                {
                    RankDownB ( li );
                    return;
                }
        }

        /// <summary>
        /// Callers only reach this for a nonzero rank; reaching 0 hides the background and skips
        /// the swap, otherwise the background already at the new rank is raised by RankUpB.
        /// </summary>
        void RankDownB( BGListViewItem lvi )
        {
            lvi.VisibilityRank--;
            lvi.SyncUp();

            if ( lvi.VisibilityRank == 0 ) return;
            foreach ( BGListViewItem li in m_lvBg.Items)
                if ( li != lvi && li.VisibilityRank == lvi.VisibilityRank )
                {
                    RankUpB ( li );
                    return;
                }
        }
        /// <summary>
        /// Mask menu handlers act on the row found by contextMenu_Popup and return when it was not
        /// a mask row.
        /// </summary>
        void OnRankUp(object sender, EventArgs ev)
        {
            if( m_viMa is MAListViewItem == false ) return;
            MAListViewItem lvi = (MAListViewItem ) m_viMa;
            RankUp( lvi );
        }

        void OnRankDown(object sender, EventArgs ev)
        {
            if( m_viMa is MAListViewItem == false ) return;
            MAListViewItem lvi = (MAListViewItem ) m_viMa;
            RankDown( lvi );
        }

        /// <summary>
        /// Background menu handlers act on m_viBG and return when the popup found no background
        /// row.
        /// </summary>
        void OnRankUpB(object sender, EventArgs ev)
        {
            BGListViewItem lvi = m_viBG;
            if ( lvi == null ) return;
            RankUpB( lvi );
        }

        void OnRankDownB(object sender, EventArgs ev)
        {
            BGListViewItem lvi = m_viBG;

            if ( lvi == null ) return;
            RankDownB( lvi );
        }

        /// <summary>
        /// Only this mask's rank is zeroed; the others keep theirs, so visible ranks such as 3, 0,
        /// 5 can remain.
        /// </summary>
        void OnRank0(object sender, EventArgs ev)
        {
            if( m_viMa is MAListViewItem == false ) return;
            MAListViewItem lvi = (MAListViewItem ) m_viMa;
            lvi.VRank = 0;
            lvi.SyncUp();
        }

        void OnRank0B(object sender, EventArgs ev)
        {
            BGListViewItem lvi = m_viBG;

            if ( lvi == null ) return;
            lvi.VisibilityRank = 0;
            lvi.SyncUp();
        }

        /// <summary>
        /// Hands the shared Hist array and the row's value range, truncated to int, to
        /// BrightnessHist; only on OK are the chosen low and high values written back and the row
        /// refreshed.
        /// </summary>
        void OnShowHist(object sender, EventArgs ev)
        {
            BGListViewItem lvi = m_viBG;

            if ( lvi == null ) return;
            using (BrightnessHist dlg = new BrightnessHist())
            {
                dlg.Hist = Hist;
                dlg.HighVal = (int)lvi.MaxValue;
                dlg.LowVal = (int)lvi.MinValue;
                DialogResult res = dlg.ShowDialog( this );
                if (res == DialogResult.OK)
                {
                    lvi.MaxValue = dlg.HighVal;
                    lvi.MinValue = dlg.LowVal;
                    lvi.SyncUp();
                }
            }
        }
        /// <summary>
        /// Puts the row's name back at the top of the add combo box and selects it, removes the row
        /// and clears m_viMa; m_viMa must be set when this runs.
        /// </summary>
        void OnMaskRemove(object ov, EventArgs ev)
        {
            m_CBMa.Items.Insert( 0, m_viMa.Text );
            m_CBMa.SelectedIndex = 0;
            m_lvMa.Items.Remove(m_viMa);
            m_viMa = null;
        }

        /// <summary>
        /// Looks up the parameter entry whose NAME matches the combo selection, adds a row for it
        /// and removes the name from the combo so it cannot be added twice. Afterwards the first
        /// remaining name is selected, or the text is cleared when none is left.
        /// </summary>
        void m_BTNAddMask_Click(object sender, System.EventArgs e)
        {
            if ( m_CBMa.SelectedItem == null ) return;
            string name = m_CBMa.SelectedItem.ToString();
            foreach ( MaskViewParamsMasksMask p in m_pars.Masks.Mask )
            {
                if ( p.NAME == name )
                {
                    m_lvMa.Items.Add( MAListViewItem.Create( p ) );
                    m_CBMa.Items.Remove( m_CBMa.SelectedItem );
                    break;
                }
            }
            if ( m_CBMa.Items.Count != 0 )
                m_CBMa.SelectedIndex = 0;
            else
                m_CBMa.Text = "";
        }

        /// <summary>
        /// Same hit test as the mask menu; Show hist is enabled only when a histogram is set and
        /// the row's text is exactly "Intensity".
        /// </summary>
        void contextMenu_PopupBG(object sender, EventArgs ea)
        {
            Point point = m_lvBg.PointToClient(Control.MousePosition);
            int w = 4;
            ListViewItem lwi = m_lvBg.GetItemAt(w, point.Y);
            m_viBG = lwi as BGListViewItem;
            if ( m_viBG == null ) return;
            m_contextMenuBG.MenuItems[4].Enabled = m_viBG.VisibilityRank == 0;
            m_contextMenuBG.MenuItems[3].Enabled = m_viBG.VisibilityRank != 0;

            m_contextMenuBG.MenuItems[2].Enabled = true;
            m_contextMenuBG.MenuItems[1].Enabled = true;
            if ( !bDownRankBG( m_viBG ) )
                m_contextMenuBG.MenuItems[2].Enabled = false;
            if ( !bUpRankBG( m_viBG ) )
                m_contextMenuBG.MenuItems[1].Enabled = false;
            m_contextMenuBG.MenuItems[5].Enabled = Hist != null && m_viBG.Text == "Intensity";
        }
        /// <summary>
        /// Works like OnMaskProperties, except that the title is replaced rather than appended to
        /// and the dialog is shown without an owner.
        /// </summary>
        void OnBGProperties(object sender, EventArgs ev)
        {
            if ( m_viBG == null ) return;
            using (FProperty dlg = new FProperty())
            {
                dlg.Text = "Edit Background " + m_viBG.Text;
                dlg.EdtObject = m_viBG;
                dlg.Enlarge ( 80 );
                DialogResult res = dlg.ShowDialog();
                if (res != DialogResult.OK)
                    m_viBG.SyncDown();
                else
                    m_viBG.SyncUp();
            }
        }

        void m_BTNApply_Click(object sender, System.EventArgs e)
        {
            if ( OnApply != null )
                OnApply();
        }

        #region Event Handler
        /// <summary>
        /// Hit-tests at the real click point, opens the property dialog, then clears m_viMa so the
        /// field holds no row once the dialog has closed.
        /// </summary>
        private void m_lvMa_DoubleClick(object sender, System.EventArgs e)
        {
            if ( sender != m_lvMa ) return;
            ListView lv = m_lvMa;
            Point point = lv.PointToClient(Control.MousePosition);
            m_viMa = lv.GetItemAt(point.X, point.Y);
            if ( m_viMa == null ) return;
            OnMaskProperties( sender, e );
            m_viMa = null;
        }

        /// <summary>
        /// Same flow as the mask double-click, for background rows, clearing m_viBG afterwards.
        /// </summary>
        private void m_lvBg_DoubleClick(object sender, System.EventArgs e)
        {
            if ( sender != m_lvBg ) return;
            ListView lv = m_lvBg;
            Point point = lv.PointToClient(Control.MousePosition);
            m_viBG = lv.GetItemAt(point.X, point.Y) as BGListViewItem;
            if ( m_viBG == null ) return;
            OnBGProperties( sender, e );
            m_viBG = null;
        }

        #endregion
        /// <summary>
        /// Hides every mask by setting each rank to 0.
        /// </summary>
        void m_btnHide_Click(object sender, System.EventArgs e)
        {
            foreach ( MAListViewItem li in m_lvMa.Items)
            {
                li.VRank = 0;
                li.SyncUp();
            }
        }

        /// <summary>
        /// Gives masks consecutive ranks just above the backgrounds, in list order: with 2
        /// backgrounds and 3 masks they get 3, 4, 5. Earlier ranks are overwritten, so visible
        /// masks are renumbered as well.
        /// </summary>
        void m_btnShow_Click(object sender, System.EventArgs e)
        {
            int rank = m_lvBg.Items.Count;
            foreach ( MAListViewItem li in m_lvMa.Items)
            {
                li.VRank = ++rank;
                li.SyncUp();
            }
        }

        /// <summary>
        /// Stops at the first selected row whose rank cannot rise; with MultiSelect off there is at
        /// most one, and the extra SyncUp after RankUpB refreshes that row again.
        /// </summary>
        void m_btnUpBg_Click(object sender, System.EventArgs e)
        {
            foreach ( BGListViewItem lvi in m_lvBg.SelectedItems)
            {
                if ( !bUpRankBG( lvi ) ) return;

                RankUpB( lvi );
                lvi.SyncUp();
            }
        }

        void m_btnDownBG_Click(object sender, System.EventArgs e)
        {
            foreach ( BGListViewItem lvi in m_lvBg.SelectedItems)
            {
                if ( !bDownRankBG( lvi ) ) return;

                RankDownB( lvi );
                lvi.SyncUp();
            }
        }

        /// <summary>
        /// Same pattern for masks, guarded by bUpRankMask before RankUp.
        /// </summary>
        void m_btnUpM_Click(object sender, System.EventArgs e)
        {
            foreach ( MAListViewItem lvi in m_lvMa.SelectedItems)
            {
                if ( !bUpRankMask( lvi ) ) return;

                RankUp( lvi );
                lvi.SyncUp();
            }
        }

        /// <summary>
        /// Guarded by bDownRankMask, so a hidden mask is never lowered further.
        /// </summary>
        void m_btnDownM_Click(object sender, System.EventArgs e)
        {
            foreach ( MAListViewItem lvi in m_lvMa.SelectedItems)
            {
                if ( !bDownRankMask( lvi ) ) return;

                RankDown( lvi );
                lvi.SyncUp();
            }
        }
    }
}

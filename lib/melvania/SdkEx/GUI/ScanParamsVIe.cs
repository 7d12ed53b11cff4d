/*
 * A WinForms dialog that edits the horizontal and vertical densities held in a SphericalScanData
 * and shows figures derived from them: sector, scan time, file size, point and line counts, and
 * point spacing. InitializeFields must run before the dialog is shown, because it supplies the
 * scan data and the GUIScanParameters that every handler reads, then calls SyncUp. SyncUp sets the
 * density bars' ranges and values in display units and calls SyncUpInfo to refresh the readouts.
 * The bar handlers divide bar values by the unit coefficient and write them into m_scanData. The
 * shared in_change flag makes the handlers ignore changes the code makes itself, and the Units
 * button and the equal-grid box both rerun SyncUp.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using norlania.lib.math;
using melvania.SdkEx.Processing;
using melvania.lib.RSParm;
using norlania.lib.math.scan;

namespace melvania.SdkEx.GUI
    {
    /// <summary>
    /// After the user closes the dialog, the caller reads the edited density mode through ModeName
    /// and EqGrid.
    /// </summary>
    public class ScanParamsVIe : QuabeVel.GenericRalvivikDialog
        {
        #region Windows Form Designer generated code
        private System.Windows.Forms.Button mb_Options;
        private System.Windows.Forms.Button m_bOk;
        private System.Windows.Forms.Button cancelButton;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        #region User Interface
        private System.Windows.Forms.Label ml_NPts;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label m_lFOVSector;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label m_lDataSize;
        private System.Windows.Forms.Label m_lScanTime;
        private System.Windows.Forms.GroupBox mg_HRes;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label ml_VPoints;
        private System.Windows.Forms.Label ml_NCoils;
        /// <summary>
        /// Horizontal density bar; when the grid is equal it is the only visible bar and sets both
        /// densities.
        /// </summary>
        private sc.XSelection.ucFloatBar mu_HDens;
        private sc.XSelection.ucFloatBar mu_VDens;
        #endregion

        private System.ComponentModel.IContainer components = null;

        private GroupBox mg_VRes;
        #endregion
        private CheckBox m_eqGridCB;
        
        private Label ml_Name;
        private TextBox m_tBName;
        private Label label1;
        private Label ml_HSeparation;
        private Label label2;
        private Label ml_VSeparation;

        /// <summary>
        /// The bar handlers are attached after InitializeComponent, so the designer's Value = 0
        /// assignments fire no handler while m_Units and m_scanData are still unset.
        /// </summary>
        public ScanParamsVIe()
            {
            InitializeComponent();

            // Set number of digits required:
            mu_HDens.m_valueBox.DecimalPlaces = 2;
            mu_VDens.m_valueBox.DecimalPlaces = 2;

            mu_HDens.ValueChanged += new EventHandler( H_ValueChanged );
            mu_VDens.ValueChanged += new EventHandler( V_ValueChanged );
            }

        /// <summary>
        /// Always returns true. SyncUp clears in_change at its end, so the flag is already false
        /// before the final assignment below.
        /// </summary>
        public bool InitializeFields( SphericalScanData _scandat, GUIScanParameters _units, String _name )
            {
            in_change = true;

            // Copy the parameters
            m_scanData = _scandat;

            // Setup the unit conversions
            m_Units = _units;

            // Densities within 0.51 of each other count as an equal grid, so 10.0 and 10.4 open
            // with the box checked. Setting Checked here fires m_eqGridCB_CheckedChanged, which
            // only records m_eqgrid because in_change is set.
            m_eqGridCB.Checked = m_eqgrid = Math.Abs( _scandat.HDens - _scandat.VDens ) < 0.51;
            // Built before SyncUp, which reads it for the group captions.
            m_captionsHelper = new ParamsCaptionHelper( _units );

            m_tBName.Text = _name;

            SyncUp();

            in_change = false;
            return true;
            }

        /// <summary>
        /// Provides the unit captions for the group box titles; it is rebuilt whenever m_Units may
        /// have changed.
        /// </summary>
        ParamsCaptionHelper m_captionsHelper;

        #region Transaction Implementation
        /// <summary>
        /// The scan whose densities the handlers overwrite in internal units.
        /// </summary>
        SphericalScanData m_scanData;

        GUIScanParameters m_Units;

        /// <summary>
        /// Backs EqGrid and follows every change of m_eqGridCB, including changes made by code.
        /// </summary>
        bool m_eqgrid;

        #endregion Transaction Implementation

        // Construction/Destruction
        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
            {
            if ( disposing && components != null )
                {
                components.Dispose();
                }
            base.Dispose( disposing );
            }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
            {
            this.mb_Options = new System.Windows.Forms.Button();
            this.m_bOk = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.mu_HDens = new sc.XSelection.ucFloatBar();
            this.mu_VDens = new sc.XSelection.ucFloatBar();
            this.ml_NPts = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.m_lFOVSector = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.m_lDataSize = new System.Windows.Forms.Label();
            this.m_lScanTime = new System.Windows.Forms.Label();
            this.mg_HRes = new System.Windows.Forms.GroupBox();
            this.mg_VRes = new System.Windows.Forms.GroupBox();
            this.ml_VPoints = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.ml_NCoils = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.m_eqGridCB = new System.Windows.Forms.CheckBox();
            this.ml_Name = new System.Windows.Forms.Label();
            this.m_tBName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ml_HSeparation = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.ml_VSeparation = new System.Windows.Forms.Label();
            this.mg_HRes.SuspendLayout();
            this.mg_VRes.SuspendLayout();
            this.SuspendLayout();
            // 
            // mb_Options
            // 
            this.mb_Options.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.mb_Options.Location = new System.Drawing.Point( 248, 304 );
            this.mb_Options.Name = "mb_Options";
            this.mb_Options.Size = new System.Drawing.Size( 132, 28 );
            this.mb_Options.TabIndex = 10;
            this.mb_Options.Text = "Units...";
            this.mb_Options.Click += new System.EventHandler( this.mb_Options_Click );
            // 
            // m_bOk
            // 
            this.m_bOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_bOk.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_bOk.Location = new System.Drawing.Point( 80, 304 );
            this.m_bOk.Name = "m_bOk";
            this.m_bOk.Size = new System.Drawing.Size( 132, 28 );
            this.m_bOk.TabIndex = 9;
            this.m_bOk.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cancelButton.Location = new System.Drawing.Point( 408, 304 );
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size( 131, 28 );
            this.cancelButton.TabIndex = 11;
            this.cancelButton.Text = "Cancel";
            // 
            // mu_HDens
            // 
            this.mu_HDens.Location = new System.Drawing.Point( 8, 16 );
            this.mu_HDens.Name = "mu_HDens";
            this.mu_HDens.Size = new System.Drawing.Size( 300, 88 );
            this.mu_HDens.TabIndex = 12;
            this.mu_HDens.Value = 0;
            // 
            // mu_VDens
            // 
            this.mu_VDens.Location = new System.Drawing.Point( 8, 24 );
            this.mu_VDens.Name = "mu_VDens";
            this.mu_VDens.Size = new System.Drawing.Size( 300, 88 );
            this.mu_VDens.TabIndex = 13;
            this.mu_VDens.Value = 0;
            // 
            // ml_NPts
            // 
            this.ml_NPts.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ml_NPts.ForeColor = System.Drawing.SystemColors.Highlight;
            this.ml_NPts.Location = new System.Drawing.Point( 504, 138 );
            this.ml_NPts.Name = "ml_NPts";
            this.ml_NPts.Size = new System.Drawing.Size( 112, 21 );
            this.ml_NPts.TabIndex = 89;
            this.ml_NPts.Text = "nn";
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point( 328, 138 );
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size( 168, 21 );
            this.label9.TabIndex = 88;
            this.label9.Text = "Full Number of Points";
            // 
            // m_lFOVSector
            // 
            this.m_lFOVSector.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_lFOVSector.ForeColor = System.Drawing.SystemColors.Highlight;
            this.m_lFOVSector.Location = new System.Drawing.Point( 504, 16 );
            this.m_lFOVSector.Name = "m_lFOVSector";
            this.m_lFOVSector.Size = new System.Drawing.Size( 112, 20 );
            this.m_lFOVSector.TabIndex = 84;
            this.m_lFOVSector.Text = "nn(degree)";
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point( 328, 16 );
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size( 168, 20 );
            this.label13.TabIndex = 82;
            this.label13.Text = "Sector to scan";
            // 
            // label15
            // 
            this.label15.Location = new System.Drawing.Point( 328, 169 );
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size( 168, 21 );
            this.label15.TabIndex = 81;
            this.label15.Text = "Scan File Size (est)";
            // 
            // label17
            // 
            this.label17.Location = new System.Drawing.Point( 328, 46 );
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size( 168, 20 );
            this.label17.TabIndex = 80;
            this.label17.Text = "Scan Time";
            // 
            // m_lDataSize
            // 
            this.m_lDataSize.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_lDataSize.ForeColor = System.Drawing.SystemColors.Highlight;
            this.m_lDataSize.Location = new System.Drawing.Point( 504, 169 );
            this.m_lDataSize.Name = "m_lDataSize";
            this.m_lDataSize.Size = new System.Drawing.Size( 112, 21 );
            this.m_lDataSize.TabIndex = 79;
            this.m_lDataSize.Text = "nn Mb";
            // 
            // m_lScanTime
            // 
            this.m_lScanTime.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_lScanTime.ForeColor = System.Drawing.SystemColors.Highlight;
            this.m_lScanTime.Location = new System.Drawing.Point( 504, 46 );
            this.m_lScanTime.Name = "m_lScanTime";
            this.m_lScanTime.Size = new System.Drawing.Size( 112, 20 );
            this.m_lScanTime.TabIndex = 78;
            this.m_lScanTime.Text = "nn min";
            // 
            // mg_HRes
            // 
            this.mg_HRes.Controls.Add( this.mu_HDens );
            this.mg_HRes.Location = new System.Drawing.Point( 8, 8 );
            this.mg_HRes.Name = "mg_HRes";
            this.mg_HRes.Size = new System.Drawing.Size( 312, 112 );
            this.mg_HRes.TabIndex = 92;
            this.mg_HRes.TabStop = false;
            this.mg_HRes.Text = "Horizontal resolution(Lines per degree)";
            // 
            // mg_VRes
            // 
            this.mg_VRes.Controls.Add( this.mu_VDens );
            this.mg_VRes.Location = new System.Drawing.Point( 8, 136 );
            this.mg_VRes.Name = "mg_VRes";
            this.mg_VRes.Size = new System.Drawing.Size( 312, 120 );
            this.mg_VRes.TabIndex = 93;
            this.mg_VRes.TabStop = false;
            this.mg_VRes.Text = "Vertical resolution (Points per inch)";
            // 
            // ml_VPoints
            // 
            this.ml_VPoints.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ml_VPoints.ForeColor = System.Drawing.SystemColors.Highlight;
            this.ml_VPoints.Location = new System.Drawing.Point( 504, 107 );
            this.ml_VPoints.Name = "ml_VPoints";
            this.ml_VPoints.Size = new System.Drawing.Size( 112, 21 );
            this.ml_VPoints.TabIndex = 99;
            this.ml_VPoints.Text = "nn";
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label4.Location = new System.Drawing.Point( 328, 107 );
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size( 168, 21 );
            this.label4.TabIndex = 98;
            this.label4.Text = "Points per mirror revolution";
            // 
            // ml_NCoils
            // 
            this.ml_NCoils.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ml_NCoils.ForeColor = System.Drawing.SystemColors.Highlight;
            this.ml_NCoils.Location = new System.Drawing.Point( 504, 76 );
            this.ml_NCoils.Name = "ml_NCoils";
            this.ml_NCoils.Size = new System.Drawing.Size( 112, 21 );
            this.ml_NCoils.TabIndex = 101;
            this.ml_NCoils.Text = "nn";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point( 328, 76 );
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size( 168, 21 );
            this.label6.TabIndex = 100;
            this.label6.Text = "Number of Lines";
            // 
            // m_eqGridCB
            // 
            this.m_eqGridCB.Location = new System.Drawing.Point( 16, 272 );
            this.m_eqGridCB.Name = "m_eqGridCB";
            this.m_eqGridCB.Size = new System.Drawing.Size( 173, 24 );
            this.m_eqGridCB.TabIndex = 102;
            this.m_eqGridCB.Text = "Equal Grid Aspect Ratio";
            this.m_eqGridCB.CheckedChanged += new System.EventHandler( this.m_eqGridCB_CheckedChanged );
            // 
            // ml_Name
            // 
            this.ml_Name.Location = new System.Drawing.Point( 213, 271 );
            this.ml_Name.Name = "ml_Name";
            this.ml_Name.Size = new System.Drawing.Size( 150, 24 );
            this.ml_Name.TabIndex = 95;
            this.ml_Name.Text = "Density Mode Name";
            this.ml_Name.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_tBName
            // 
            this.m_tBName.Location = new System.Drawing.Point( 369, 272 );
            this.m_tBName.Name = "m_tBName";
            this.m_tBName.Size = new System.Drawing.Size( 245, 20 );
            this.m_tBName.TabIndex = 103;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point( 328, 200 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 168, 21 );
            this.label1.TabIndex = 105;
            this.label1.Text = "Hor. Points Separation";
            // 
            // ml_HSeparation
            // 
            this.ml_HSeparation.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ml_HSeparation.ForeColor = System.Drawing.SystemColors.Highlight;
            this.ml_HSeparation.Location = new System.Drawing.Point( 504, 200 );
            this.ml_HSeparation.Name = "ml_HSeparation";
            this.ml_HSeparation.Size = new System.Drawing.Size( 112, 21 );
            this.ml_HSeparation.TabIndex = 104;
            this.ml_HSeparation.Text = "nn mm";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point( 328, 231 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 168, 21 );
            this.label2.TabIndex = 107;
            this.label2.Text = "Vert. Points Separation";
            // 
            // ml_VSeparation
            // 
            this.ml_VSeparation.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ml_VSeparation.ForeColor = System.Drawing.SystemColors.Highlight;
            this.ml_VSeparation.Location = new System.Drawing.Point( 504, 231 );
            this.ml_VSeparation.Name = "ml_VSeparation";
            this.ml_VSeparation.Size = new System.Drawing.Size( 112, 21 );
            this.ml_VSeparation.TabIndex = 106;
            this.ml_VSeparation.Text = "nn mm";
            // 
            // ScanParamsVIe
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
            this.ClientSize = new System.Drawing.Size( 626, 359 );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.ml_VSeparation );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this.ml_HSeparation );
            this.Controls.Add( this.m_eqGridCB );
            this.Controls.Add( this.ml_NCoils );
            this.Controls.Add( this.m_tBName );
            this.Controls.Add( this.label6 );
            this.Controls.Add( this.ml_VPoints );
            this.Controls.Add( this.label4 );
            this.Controls.Add( this.ml_Name );
            this.Controls.Add( this.mg_VRes );
            this.Controls.Add( this.mg_HRes );
            this.Controls.Add( this.ml_NPts );
            this.Controls.Add( this.label9 );
            this.Controls.Add( this.m_lFOVSector );
            this.Controls.Add( this.label13 );
            this.Controls.Add( this.label15 );
            this.Controls.Add( this.label17 );
            this.Controls.Add( this.m_lDataSize );
            this.Controls.Add( this.m_lScanTime );
            this.Controls.Add( this.mb_Options );
            this.Controls.Add( this.m_bOk );
            this.Controls.Add( this.cancelButton );
            this.Name = "ScanParamsVIe";
            this.Text = "";
            this.Controls.SetChildIndex( this.cancelButton, 0 );
            this.Controls.SetChildIndex( this.m_bOk, 0 );
            this.Controls.SetChildIndex( this.mb_Options, 0 );
            this.Controls.SetChildIndex( this.m_lScanTime, 0 );
            this.Controls.SetChildIndex( this.m_lDataSize, 0 );
            this.Controls.SetChildIndex( this.label17, 0 );
            this.Controls.SetChildIndex( this.label15, 0 );
            this.Controls.SetChildIndex( this.label13, 0 );
            this.Controls.SetChildIndex( this.m_lFOVSector, 0 );
            this.Controls.SetChildIndex( this.label9, 0 );
            this.Controls.SetChildIndex( this.ml_NPts, 0 );
            this.Controls.SetChildIndex( this.mg_HRes, 0 );
            this.Controls.SetChildIndex( this.mg_VRes, 0 );
            this.Controls.SetChildIndex( this.ml_Name, 0 );
            this.Controls.SetChildIndex( this.label4, 0 );
            this.Controls.SetChildIndex( this.ml_VPoints, 0 );
            this.Controls.SetChildIndex( this.label6, 0 );
            this.Controls.SetChildIndex( this.m_tBName, 0 );
            this.Controls.SetChildIndex( this.ml_NCoils, 0 );
            this.Controls.SetChildIndex( this.m_eqGridCB, 0 );
            this.Controls.SetChildIndex( this.ml_HSeparation, 0 );
            this.Controls.SetChildIndex( this.label1, 0 );
            this.Controls.SetChildIndex( this.ml_VSeparation, 0 );
            this.Controls.SetChildIndex( this.label2, 0 );
            this.mg_HRes.ResumeLayout( false );
            this.mg_VRes.ResumeLayout( false );
            this.ResumeLayout( false );
            this.PerformLayout();

            }
        #endregion
        #endregion

        /// <summary>
        /// Returns the "Mode" subsection of the "ViPreferences" section of _c, creating "Mode" if
        /// it is absent.
        /// </summary>
        public static IVParams GetModeSection(IVParams _c)
            {
            // Get encapsulator section
            IVParams  sc = _c.GetSection("ViPreferences");

            return sc.GetOrAddSection("Mode");
            }

        /// <summary>
        /// Returns the section with the given name directly under Parameters, creating it if
        /// needed.
        /// </summary>
        public static IVParams GetModeSection(IVParams Parameters,String name)
            {
            return Parameters.GetOrAddSection(name);
            }

        /// <summary>
        /// Reapplies the current units and grid mode to the bars, which must happen after every
        /// change to m_Units or to the equal-grid box.
        /// </summary>
        void SyncUp()
            {
            // The caption is rebuilt each time so that a change of units shows up in the title.
            mg_HRes.Text = string.Format( "Horizontal Density({0})", m_captionsHelper.HCaption(m_Units.HResMode) );
            // Coefficients turn internal densities into display units: bars get value * coeff, and
            // m_scanData gets value / coeff.
            double pc = m_Units.GetDensCoeff( m_Units.HResMode );
            // This local is the vertical coefficient; pc is the horizontal one.
            double sc = m_Units.GetDensCoeff( m_Units.VResMode );

            in_change = true;

            double mind, maxd;
            // Bring up all parameters: 
            if ( !m_scanData.GetEqDensLimits( out mind, out maxd ) )
                m_eqGridCB.Checked = false;

            // If GetEqDensLimits reports no equal-grid range, the box has just been unchecked.
            // Because in_change is set, that only updates m_eqgrid, and the dialog falls through
            // to separate bars.
            if ( m_eqGridCB.Checked )
                {
                // The vertical group is hidden because the horizontal bar drives both densities.
                mg_VRes.Hide();

                mu_HDens.SetRange( mind * pc, maxd * pc );
                mu_HDens.Value = m_scanData.VDens * pc;
                // Both densities are taken back from the bar rather than from VDens, so the stored
                // values match what the bar shows after its range is set.
                m_scanData.HDens = m_scanData.VDens = mu_HDens.Value / pc;
                }
            else
                {
                mg_VRes.Show();

                mg_VRes.Text = string.Format( "Vertical Density({0})", m_captionsHelper.VCaption(m_Units.HResMode) );

                // The vertical range is set first because the horizontal limits below depend on
                // the current VDens.
                m_scanData.GetVDensLimits( out mind, out maxd );
                mu_VDens.SetRange( mind * sc, maxd * sc );
                mu_VDens.Value = m_scanData.VDens * sc;
                m_scanData.GetHDensLimits( m_scanData.VDens, out mind, out maxd );
                // Caps the upper horizontal limit at the larger of 300 and 100 times the lower
                // limit, e.g. mind 2 gives at most 300 and mind 5 gives at most 500, never above
                // the limit from GetHDensLimits.
                maxd = Math.Min( maxd, Math.Max( 300, mind * 100 ) );
                mu_HDens.SetRange( mind * pc, maxd * pc );
                mu_HDens.Value = m_scanData.HDens * pc;
                }
            // This clears in_change even when the caller had set it before calling SyncUp.
            in_change = false;

            // Get important data
            double start, end;
            SphericalAreas __Wnd = m_scanData.Areas ;
            SphericalAreas.GetPanRange( __Wnd.m_PanSegs, out start, out end );

            char dc = '\u00BA';  // degree char
            // Shows the start and end of the pan range, each followed by the degree sign.
            m_lFOVSector.Text = String.Format( "{0}{2} to {1}{2}", start, end, dc );

            SyncUpInfo();
            }

        /// <summary>
        /// Refreshes only the read-only labels from m_scanData; the bars are left as they are.
        /// </summary>
        void SyncUpInfo()
            {

            // Update information
            m_lDataSize.Text = String.Format( "{0:#0.0} Mb", m_scanData.CprFileSize / Math.Pow( 2, 20 ) + 1 );

            // For example, CprFileSize 3145728 gives 3145728 / 1048576 + 1 = 4, shown as "4.0 Mb".
            m_lScanTime.Text = PrettyPrint.TimeSec2String( m_scanData.Time );

            ml_VPoints.Text = m_scanData.VPoints( m_scanData ).ToString();

            ml_NCoils.Text = m_scanData.NCoil( m_scanData ).ToString();

            // For example, 2500000 points are shown as "2.50 M".
            ml_NPts.Text = ( m_scanData.NPoints( m_scanData ) / 1e6 ).ToString( "f2" ) + " M";

            // Arc length of one degree at CDist / 1000, e.g. CDist 1000 gives 0.01745. Dividing it
            // by a per-degree density gives the point spacing, so 10 per degree gives 0.001745.
            double _1d = m_Units.CDist / 1000.0 * Math.PI / 180;
            ml_HSeparation.Text = PrettyPrint.Distance_mm2String( _1d / m_scanData.HDens, m_Units.UseMetrics );
            ml_VSeparation.Text = PrettyPrint.Distance_mm2String( _1d / m_scanData.VDens, m_Units.UseMetrics );
            }

        /// <summary>
        /// Handles the horizontal bar; when the grid is equal it sets both densities.
        /// </summary>
        void H_ValueChanged(object sender,EventArgs e)
            {
            // Skips changes made while SyncUp or V_ValueChanged are setting ranges and values.
            if ( in_change )
                return;

            // New value in "current units"
            double pc = m_Units.GetDensCoeff( m_Units.HResMode );
            // The bar holds display units, and dividing by the coefficient gives the internal
            // density.
            double newv = mu_HDens.Value / pc;


            // With an equal grid the vertical density follows the horizontal one before
            // CorrectDens runs, so both sides are corrected together.
            if ( m_eqGridCB.Checked )
                m_scanData.VDens = newv;

            // Make data self-consistent
            m_scanData.HDens = newv;
            // Runs only after HDens (and VDens if linked) are assigned, so the correction sees the
            // final pair.
            m_scanData.CorrectDens( m_eqGridCB.Checked );

            // Only the readouts are refreshed here; any adjustment CorrectDens makes is not pushed
            // back into the bar.
            SyncUpInfo();
            }

        void V_ValueChanged(object sender,EventArgs e)
            {
            if ( in_change )
                return;

            // While this is true, any change that mu_HDens reports during the range update below
            // is ignored by H_ValueChanged.
            in_change = true;

            // New value in "current units"
            double pc = m_Units.GetDensCoeff( m_Units.HResMode );
            // pc is needed for the horizontal bar's new range, and vc converts the vertical bar's
            // value.
            double vc = m_Units.GetDensCoeff( m_Units.VResMode );
            double newv = mu_VDens.Value / vc;

            m_scanData.VDens = newv;

            // With an equal grid the horizontal bar's range and value are left unchanged.
            if ( !m_eqGridCB.Checked )
                {
                double minv, maxv;
                m_scanData.GetHDensLimits( newv, out minv, out maxv );
                // Same cap as in SyncUp but with a floor of 180: minv 1 gives at most 180, minv 3
                // gives at most 300.
                maxv = Math.Min( maxv, Math.Max( 180, minv * 100 ) );
                // HDens is reread from the bar after the range changes, so the stored value
                // matches what the bar now holds.
                mu_HDens.SetRange( minv * pc, maxv * pc );

                // save scan
                m_scanData.HDens = mu_HDens.Value / pc;
                }

            in_change = false;

            // The readouts are refreshed after in_change is cleared, using the new VDens and, for
            // separate bars, the new HDens.
            SyncUpInfo();
            }

        /// <summary>
        /// Opens CalcOptions on m_Units. Only on OK are the captions and bars rebuilt; on Cancel
        /// nothing is reapplied.
        /// </summary>
        private void mb_Options_Click(object sender,EventArgs e)
            {
            CalcOptions co = new CalcOptions();
            co.Init( m_Units, false );

            if ( co.ShowDialog( this ) == DialogResult.OK )
                {
                // recreate text
                m_captionsHelper = new ParamsCaptionHelper( m_Units );

                // Rebuilds captions and rescales both bars from the current m_Units coefficients.
                SyncUp();
                }
            }

        private void m_eqGridCB_CheckedChanged(object sender,EventArgs e)
            {
            // Recorded before the in_change check, so EqGrid follows the box even during
            // programmatic changes.
            m_eqgrid = m_eqGridCB.Checked;

            // If we're not yet initialized, we don't aware about UI situation.
            if ( in_change )
                return;
            // SyncUp also sets and clears in_change itself; the flag is cleared again here after
            // it returns.
            in_change = true;

            SyncUp();
            in_change = false;
            }

        /// <summary>
        /// While true, the bar handlers return at once and m_eqGridCB_CheckedChanged only records
        /// m_eqgrid.
        /// </summary>
        bool in_change;

        /// <summary>
        /// Reads the text box on each call, so it reflects the last edit even after the dialog
        /// closes.
        /// </summary>
        public String ModeName
            {
            get { return m_tBName.Text; }
            }

        /// <summary>
        /// Gives the last state of the equal-grid box, including an uncheck forced by SyncUp.
        /// </summary>
        public bool EqGrid
            {
            get { return m_eqgrid; }
            }

        }
    }

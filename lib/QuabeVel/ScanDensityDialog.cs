/*
 * Lets the user edit the horizontal and vertical scan densities of the scan mode held in a
 * resolution-parameters object, and shows the resulting estimates of scan time, point count, file
 * size and line counts. Setup takes two calls: the constructor binds the parameters and
 * calculator, then InitializeFields stores the regions selection, decides equal-grid mode and runs
 * SyncUp. SyncUp asks the calculator for the allowed ranges, fills the bars and labels, and
 * refreshes the estimates through SyncUpInfo. The change handlers write the bar values into the
 * mode, let the calculator correct them, write the corrected values back under the in_change
 * guard, and refresh the estimates.
 */
using System;
using System.ServiceModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using norlania.valsato.ispc;
using norlania.lib.math.scan;
using ICaldeLio;

namespace QuabeVel
{
    public class ScanDensityDialog : GenericRalvivikDialog
    {
        /// <summary>
        /// Built from the resolution parameters in the constructor; supplies the unit captions that
        /// SyncUp puts in the group titles.
        /// </summary>
        private ParamsCaptionHelper m_captionsHelper;
        /// <summary>
        /// Source of density ranges, density corrections and scan estimates; GetCurrentEstimations
        /// leaves its outputs at zero when this is null.
        /// </summary>
        private IScannerCalculator m_calculator;

        private Button mb_Options;
        private Button m_bOk;
        private Button cancelButton;
        private Label ml_NPts;
        private Label label9;
        private Label m_lFOVSector;
        private Label label13;
        private Label label15;
        private Label label17;
        private Label m_lDataSize;
        private Label m_lScanTime;
        private GroupBox mg_HRes;
        private Label label4;
        private Label label6;
        private Label ml_VPoints;
        private Label ml_NCoils;
        private ucFloatBar mu_HDens;
        private ucFloatBar mu_VDens;
        private System.ComponentModel.IContainer components = null;
        private GroupBox mg_VRes;
        private CheckBox m_eqGridCB;
        private Label ml_Name;
        private TextBox m_tBName;

        /// <summary>
        /// Densities recorded when InitializeFields runs.
        /// </summary>
        double m_svHDens, m_svVDens;
        Boolean m_svEqDens;
        /// <summary>
        /// Copied from the mode in InitializeFields; when set, turning equal grid on leaves the
        /// densities as they are.
        /// </summary>
        Boolean qPreview;
        /// <summary>
        /// Current equal-grid state: picks which ranges SyncUp requests and whether H_ValueChanged
        /// also sets the vertical density.
        /// </summary>
        Boolean m_EqDens;
        /// <summary>
        /// Holds the mode being edited; every handler writes its changes into this object's mode.
        /// </summary>
        SPCViews.ResolutionParameters m_resParams;
        /// <summary>
        /// Gives SyncUp the full-volume flag and the sector text; stays null until InitializeFields
        /// runs.
        /// </summary>
        SPCViews.RegionsGUISelection m_RegionsGUI;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;

        /// <summary>
        /// Builds only the controls; the parameters, calculator and caption helper stay unset.
        /// </summary>
        public ScanDensityDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call InitializeFields after this and before showing the dialog, because SyncUp needs the
        /// regions selection it stores.
        /// </summary>
        public ScanDensityDialog(SPCViews.ResolutionParameters pc, IScannerCalculator _calc)
        {
            InitializeComponent();
            m_resParams = pc;
            m_calculator = _calc;
            // The mode returned for its configuration replaces the caller's mode before the
            // caption helper is built from it.
            m_resParams.mode = m_calculator.SetConfiguration(m_resParams.mode, m_resParams.mode.ConfigurationName);
            m_captionsHelper = new ParamsCaptionHelper(m_resParams);
            // Both bars show whole numbers.
            mu_HDens.m_valueBox1.DecimalPlaces = 0;
            mu_VDens.m_valueBox1.DecimalPlaces = 0;
            // Subscribed after InitializeComponent, so the designer's initial Value assignments do
            // not reach the handlers.
            mu_HDens.ValueChanged += new EventHandler(H_ValueChanged);
            mu_VDens.ValueChanged += new EventHandler(V_ValueChanged);
        }

        /// <summary>
        /// Returns true whenever it completes.
        /// </summary>
        public Boolean InitializeFields(SPCViews.RegionsGUISelection _regGUI)
        {
            m_RegionsGUI = _regGUI;
            m_svHDens = m_resParams.mode.HDens;
            m_svVDens = m_resParams.mode.VDens;
            // Densities within 0.51 of each other count as equal: 10 and 10.5 start in equal-grid
            // mode, but 10 and 10.6 do not.
            m_EqDens = m_svEqDens = Math.Abs(m_svHDens - m_svVDens) <= 0.51;

            qPreview = m_resParams.mode.IsPreview;

            SyncUp();

            return true;
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Lays out the two density bars in a two-column table, with the info labels and name box
        /// below in panel1. OK and Cancel close the dialog through their DialogResult values.
        /// </summary>
        void InitializeComponent()
        {
            this.mb_Options = new System.Windows.Forms.Button();
            this.m_bOk = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.mu_HDens = new QuabeVel.ucFloatBar();
            this.mu_VDens = new QuabeVel.ucFloatBar();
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
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.mg_HRes.SuspendLayout();
            this.mg_VRes.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mb_Options
            // 
            this.mb_Options.Font = new System.Drawing.Font("Microsoft Sans Serif", 17.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.mb_Options.Location = new System.Drawing.Point(294, 248);
            this.mb_Options.Name = "mb_Options";
            this.mb_Options.Size = new System.Drawing.Size(132, 36);
            this.mb_Options.TabIndex = 10;
            this.mb_Options.Text = "Units...";
            this.mb_Options.Click += new System.EventHandler(this.mb_Options_Click);
            // 
            // m_bOk
            // 
            this.m_bOk.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.m_bOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_bOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 17.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_bOk.Location = new System.Drawing.Point(241, 514);
            this.m_bOk.Name = "m_bOk";
            this.m_bOk.Size = new System.Drawing.Size(132, 36);
            this.m_bOk.TabIndex = 9;
            this.m_bOk.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 17.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cancelButton.Location = new System.Drawing.Point(433, 514);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(131, 36);
            this.cancelButton.TabIndex = 11;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // mu_HDens
            // 
            this.mu_HDens.Font = new System.Drawing.Font("Microsoft Sans Serif", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.mu_HDens.Location = new System.Drawing.Point(6, 31);
            this.mu_HDens.Name = "mu_HDens";
            this.mu_HDens.Size = new System.Drawing.Size(397, 139);
            this.mu_HDens.TabIndex = 12;
            this.mu_HDens.Value = 0;
            // 
            // mu_VDens
            // 
            this.mu_VDens.Font = new System.Drawing.Font("Microsoft Sans Serif", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.mu_VDens.Location = new System.Drawing.Point(8, 24);
            this.mu_VDens.Name = "mu_VDens";
            this.mu_VDens.Size = new System.Drawing.Size(393, 146);
            this.mu_VDens.TabIndex = 13;
            this.mu_VDens.Value = 0;
            // 
            // ml_NPts
            // 
            this.ml_NPts.Font = new System.Drawing.Font("Microsoft Sans Serif", 17.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ml_NPts.ForeColor = System.Drawing.SystemColors.Highlight;
            this.ml_NPts.Location = new System.Drawing.Point(257, 128);
            this.ml_NPts.Name = "ml_NPts";
            this.ml_NPts.Size = new System.Drawing.Size(112, 24);
            this.ml_NPts.TabIndex = 89;
            this.ml_NPts.Text = "nn";
            this.ml_NPts.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(13, 128);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(222, 24);
            this.label9.TabIndex = 88;
            this.label9.Text = "Full Number of Points";
            // 
            // m_lFOVSector
            // 
            this.m_lFOVSector.Font = new System.Drawing.Font("Microsoft Sans Serif", 17.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_lFOVSector.ForeColor = System.Drawing.SystemColors.Highlight;
            this.m_lFOVSector.Location = new System.Drawing.Point(257, 0);
            this.m_lFOVSector.Name = "m_lFOVSector";
            this.m_lFOVSector.Size = new System.Drawing.Size(112, 24);
            this.m_lFOVSector.TabIndex = 84;
            this.m_lFOVSector.Text = "nn(degree)";
            this.m_lFOVSector.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(13, 0);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(168, 24);
            this.label13.TabIndex = 82;
            this.label13.Text = "Sector to scan";
            // 
            // label15
            // 
            this.label15.Location = new System.Drawing.Point(13, 160);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(168, 24);
            this.label15.TabIndex = 81;
            this.label15.Text = "Scan File Size (est)";
            // 
            // label17
            // 
            this.label17.Location = new System.Drawing.Point(13, 32);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(168, 24);
            this.label17.TabIndex = 80;
            this.label17.Text = "Scan Time";
            // 
            // m_lDataSize
            // 
            this.m_lDataSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 17.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_lDataSize.ForeColor = System.Drawing.SystemColors.Highlight;
            this.m_lDataSize.Location = new System.Drawing.Point(257, 160);
            this.m_lDataSize.Name = "m_lDataSize";
            this.m_lDataSize.Size = new System.Drawing.Size(112, 24);
            this.m_lDataSize.TabIndex = 79;
            this.m_lDataSize.Text = "nn Mb";
            this.m_lDataSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_lScanTime
            // 
            this.m_lScanTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 17.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_lScanTime.ForeColor = System.Drawing.SystemColors.Highlight;
            this.m_lScanTime.Location = new System.Drawing.Point(257, 32);
            this.m_lScanTime.Name = "m_lScanTime";
            this.m_lScanTime.Size = new System.Drawing.Size(112, 24);
            this.m_lScanTime.TabIndex = 78;
            this.m_lScanTime.Text = "nn min";
            this.m_lScanTime.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mg_HRes
            // 
            this.mg_HRes.Controls.Add(this.mu_HDens);
            this.mg_HRes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mg_HRes.Location = new System.Drawing.Point(3, 3);
            this.mg_HRes.Name = "mg_HRes";
            this.mg_HRes.Size = new System.Drawing.Size(404, 176);
            this.mg_HRes.TabIndex = 92;
            this.mg_HRes.TabStop = false;
            this.mg_HRes.Text = "Horizontal resolution(Lines per degree)";
            // 
            // mg_VRes
            // 
            this.mg_VRes.Controls.Add(this.mu_VDens);
            this.mg_VRes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mg_VRes.Location = new System.Drawing.Point(413, 3);
            this.mg_VRes.Name = "mg_VRes";
            this.mg_VRes.Size = new System.Drawing.Size(405, 176);
            this.mg_VRes.TabIndex = 93;
            this.mg_VRes.TabStop = false;
            this.mg_VRes.Text = "Vertical resolution (Points per inch)";
            // 
            // ml_VPoints
            // 
            this.ml_VPoints.Font = new System.Drawing.Font("Microsoft Sans Serif", 17.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ml_VPoints.ForeColor = System.Drawing.SystemColors.Highlight;
            this.ml_VPoints.Location = new System.Drawing.Point(257, 96);
            this.ml_VPoints.Name = "ml_VPoints";
            this.ml_VPoints.Size = new System.Drawing.Size(112, 24);
            this.ml_VPoints.TabIndex = 99;
            this.ml_VPoints.Text = "nn";
            this.ml_VPoints.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label4.Location = new System.Drawing.Point(13, 96);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(197, 24);
            this.label4.TabIndex = 98;
            this.label4.Text = "Points per mirror revolution";
            // 
            // ml_NCoils
            // 
            this.ml_NCoils.Font = new System.Drawing.Font("Microsoft Sans Serif", 17.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ml_NCoils.ForeColor = System.Drawing.SystemColors.Highlight;
            this.ml_NCoils.Location = new System.Drawing.Point(257, 64);
            this.ml_NCoils.Name = "ml_NCoils";
            this.ml_NCoils.Size = new System.Drawing.Size(112, 24);
            this.ml_NCoils.TabIndex = 101;
            this.ml_NCoils.Text = "nn";
            this.ml_NCoils.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(13, 64);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(197, 24);
            this.label6.TabIndex = 100;
            this.label6.Text = "Lines per Circle";
            // 
            // m_eqGridCB
            // 
            this.m_eqGridCB.Location = new System.Drawing.Point(7, 248);
            this.m_eqGridCB.Name = "m_eqGridCB";
            this.m_eqGridCB.Size = new System.Drawing.Size(281, 33);
            this.m_eqGridCB.TabIndex = 102;
            this.m_eqGridCB.Text = "Equal Grid Aspect Ratio";
            this.m_eqGridCB.CheckedChanged += new System.EventHandler(this.m_eqGridCB_CheckedChanged);
            // 
            // ml_Name
            // 
            this.ml_Name.Location = new System.Drawing.Point(13, 201);
            this.ml_Name.Name = "ml_Name";
            this.ml_Name.Size = new System.Drawing.Size(168, 24);
            this.ml_Name.TabIndex = 95;
            this.ml_Name.Text = "Density Mode Name";
            this.ml_Name.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_tBName
            // 
            this.m_tBName.Location = new System.Drawing.Point(199, 201);
            this.m_tBName.Name = "m_tBName";
            this.m_tBName.Size = new System.Drawing.Size(227, 32);
            this.m_tBName.TabIndex = 103;
            this.m_tBName.TextChanged += new System.EventHandler(this.m_tBName_TextChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.mg_HRes, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.mg_VRes, 1, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 12);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(821, 182);
            this.tableLayoutPanel1.TabIndex = 104;
            // 
            // panel1
            // 
            this.panel1.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.panel1.Controls.Add(this.label13);
            this.panel1.Controls.Add(this.m_lScanTime);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.m_lDataSize);
            this.panel1.Controls.Add(this.label17);
            this.panel1.Controls.Add(this.m_eqGridCB);
            this.panel1.Controls.Add(this.label15);
            this.panel1.Controls.Add(this.ml_NCoils);
            this.panel1.Controls.Add(this.m_lFOVSector);
            this.panel1.Controls.Add(this.m_tBName);
            this.panel1.Controls.Add(this.label9);
            this.panel1.Controls.Add(this.ml_NPts);
            this.panel1.Controls.Add(this.ml_VPoints);
            this.panel1.Controls.Add(this.mb_Options);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.ml_Name);
            this.panel1.Location = new System.Drawing.Point(163, 210);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(519, 292);
            this.panel1.TabIndex = 105;
            // 
            // ScanDensityDialog
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(845, 583);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.m_bOk);
            this.Controls.Add(this.cancelButton);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.Name = "ScanDensityDialog";
            this.Text = "";
            this.Controls.SetChildIndex(this.cancelButton, 0);
            this.Controls.SetChildIndex(this.m_bOk, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
            this.mg_HRes.ResumeLayout(false);
            this.mg_VRes.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Rebuilds the whole view from m_resParams.mode: captions, ranges, bar values, sector
        /// text, estimates, checkbox and name box. Runs at setup, after the Units dialog closes
        /// with OK, and after equal grid is toggled.
        /// </summary>
        void SyncUp()
        {
            ScanModeParams mode = m_resParams.mode;
            ShowResolutionMode hstyle = m_resParams.HDensityShowStyle;
            ShowResolutionMode vstyle = m_resParams.VDensityShowStyle;

            mg_HRes.Text = String.Format("Horizontal Density({0})", m_captionsHelper.HCaption(hstyle));
            // Multipliers from stored density to the units shown on the bars.
            double hcf = m_resParams.hcf;
            double vcf = m_resParams.vcf;
            Boolean done = false;
            // When the service reports busy, the whole block reruns after the 100 ms pause. It
            // keeps retrying for as long as the server stays busy, and any other exception
            // propagates.
            while (!done)
            {
                done = true;
                try
                {
                    // In equal-grid mode the horizontal bar drives both densities, so the vertical
                    // group is hidden.
                    if (m_EqDens)
                    {
                        double min = m_calculator.MinEqDens(m_resParams.mode);
                        double max = m_calculator.MaxEqDens(m_resParams.mode);
                        mg_VRes.Hide();
                        mu_HDens.SetRange(min * hcf, max * hcf);
                    }
                    else
                    {
                        mg_VRes.Text = String.Format("Vertical Density({0})", m_captionsHelper.VCaption(vstyle));
                        mu_VDens.SetRange(m_calculator.MinVertDens(m_resParams.mode) * vcf, m_calculator.MaxVertDens(m_resParams.mode) * vcf);
                        // Set after its range, so the value is checked against the new limits.
                        mu_VDens.Value = m_resParams.mode.VDens * vcf;
                        mg_VRes.Show();
                        double vdens = m_resParams.mode.VDens;
                        double min = m_calculator.MinHorDens(ref m_resParams.mode, vdens);
                        double max = m_calculator.MaxHorDens(ref m_resParams.mode, vdens);

                        // Caps the horizontal maximum at 180 or 100 times the minimum, whichever
                        // is larger. A minimum of 0.5 gives a cap of 180, and a minimum of 3 gives
                        // 300.
                        max = Math.Min(max, Math.Max(180, min * 100));
                        mu_HDens.SetRange(min * hcf, max * hcf);
                    }
                }
                catch (Exception ex)
                {
                    if (ex is ServerTooBusyException)
                    {
                        done = false;
                    }
                    else
                        throw;
                }
                // Runs on every pass, including the one that succeeds, so each SyncUp waits at
                // least 100 ms.
                Thread.Sleep(100);
            }
            // in_change is not set here, so if this assignment raises ValueChanged, H_ValueChanged
            // runs its correction and refresh.
            mu_HDens.Value = m_resParams.mode.HDens * hcf;
            bool fov = m_RegionsGUI.m_FullVolume;
            m_lFOVSector.Text = m_RegionsGUI.GetSectorLine(fov);
            SyncUpInfo();
            m_eqGridCB.Checked = m_EqDens;
            m_tBName.Text = m_resParams.mode.UserModeName;
            // Only non-preview modes can be renamed.
            m_tBName.Enabled = !m_resParams.mode.IsPreview;
        }

        internal void GetCurrentEstimations(out double time, out Int64 npts, out double size)
        {
            // All outputs stay zero when there is no calculator or the service is busy or times
            // out.
            ScanModeParams mode = m_resParams.mode;
            time = size = 0;
            npts = 0;

            if (m_calculator == null)
                return;
            mode.ScanRegions = m_resParams.RegionsD;
            try
            {
                m_calculator.GetScanEstimations(ref m_resParams.mode, out time, out npts, out size);
            }
            catch (Exception ex)
            {
                if (ex is ServerTooBusyException || ex is TimeoutException)
                    return;
                throw;
            }
        }

        /// <summary>
        /// Fetches the current estimates and passes them to the labels.
        /// </summary>
        void SyncUpInfo()
        {
            double time, size;
            Int64 npts;
            GetCurrentEstimations(out time, out npts, out size);
            UpdateEstimations(size, time,npts);
        }
         /// <summary>
         /// Binding depends only on parameter types and order. Invoke passes size, time and npts by
         /// position, so they reach UpdateEstimations' parameters in that order.
         /// </summary>
         delegate void SUI(double time,double size,Int64 npts);


        void UpdateEstimations(double size, double time, Int64 npts)
        {
            // The estimates may arrive from another thread, so label updates are marshalled to the
            // UI thread.
            if (InvokeRequired)
            {
                Invoke(new SUI(UpdateEstimations), size, time, npts);
                return;
            }
            // The value is converted from bytes and one is added: 2097152 bytes shows as "3.00
            // Mb".
            String sz = String.Format("{0:F2} Mb", size / 1024.0 / 1024.0 + 1);
            m_lDataSize.Text = sz;
            m_lScanTime.Text = PrettyPrint.TimeSec2String(time);
            // Lines per full circle equal 360 times the density, so an HDens of 2 shows 720.
            ml_NCoils.Text = ((360 * m_resParams.mode.HDens)).ToString("F0");
            ml_VPoints.Text = ((360 * m_resParams.mode.VDens)).ToString("F0");
            ml_NPts.Text = npts.ToString();
        }
        /// <summary>
        /// Raised while a handler writes values back into the bars, so the events those writes
        /// raise return at once.
        /// </summary>
        bool in_change = false;

        /// <summary>
        /// Empty: the button's DialogResult.Cancel already closes the dialog.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {

        }
        private void H_ValueChanged(object sender, EventArgs e)
        {
            // Setting the bar's Value raises ValueChanged again. This flag stops that event from
            // reprocessing the corrected value.
            if (in_change) return;

            double coeff = m_resParams.HDensityCoeff;
            // The bar shows display units, and dividing by the coefficient gives the stored
            // density.
            double hdens = mu_HDens.Value / coeff;
            // Example: a bar value of 720 with a coefficient of 360 gives a density of 2.
            if (m_EqDens)
            {
                // In equal-grid mode the vertical density follows the horizontal density.
                m_resParams.mode.VDens = hdens;
            }
            m_resParams.mode.HDens = hdens;
            // The calculator may adjust the densities, so the bar is reset from the corrected mode
            // rather than kept as typed.
            m_calculator.CorrectAndSetDensity(ref m_resParams.mode);

            in_change = true;
            mu_HDens.Value = m_resParams.mode.HDens * coeff;
            in_change = false;
            SyncUpInfo();
        }

        private void V_ValueChanged(object sender, EventArgs e)
        {
            if (in_change) return;

            // The guard covers the whole body, because resetting the horizontal range and value
            // would otherwise run H_ValueChanged.
            in_change = true;
            double hcoeff = m_resParams.HDensityCoeff;
            double vcoeff = m_resParams.VDensCoeff;

            m_resParams.mode.VDens = mu_VDens.Value / vcoeff;
            m_calculator.CorrectAndSetDensity(ref m_resParams.mode);
            // The horizontal limits depend on the vertical density, so they are requested again
            // after each vertical change.
            double min = m_calculator.MinHorDens(ref m_resParams.mode, m_resParams.mode.VDens);
            double max = m_calculator.MaxHorDens(ref m_resParams.mode, m_resParams.mode.VDens);
            // The same cap SyncUp applies, so both paths give the horizontal bar the same limit.
            max = Math.Min(max, Math.Max(180, min * 100));
            mu_HDens.SetRange(min * hcoeff, max * hcoeff);
            mu_HDens.Value = m_resParams.mode.HDens * hcoeff;
            // Shows the corrected vertical density, which may differ from what the user entered.
            mu_VDens.Value = m_resParams.mode.VDens * vcoeff;
            in_change = false;
            SyncUpInfo();
        }

        /// <summary>
        /// Opens the Units dialog on the same parameters; on OK, SyncUp redraws captions and values
        /// with the new units.
        /// </summary>
        private void mb_Options_Click(object sender, EventArgs e)
        {
            CalcOptions cdlg = new CalcOptions();
            cdlg.Init(m_resParams);
            cdlg.Loc = Location;
            if (cdlg.ShowDialog(this) == DialogResult.OK)
            {
                SyncUp();
            }
        }

        private void m_eqGridCB_CheckedChanged(object sender, EventArgs e)
        {
            Boolean b = m_eqGridCB.Checked;
            // SyncUp sets Checked to the current state, and this early return keeps that from
            // looping.
            if (b == m_EqDens)
                return;
            m_EqDens = b;
            // Preview modes keep their densities; otherwise turning equal grid on copies the
            // vertical density into the horizontal one.
            if (!qPreview)
            {
                if (b)
                {
                    m_resParams.mode.HDens = m_resParams.mode.VDens;
                }
            }
            // Shows or hides the vertical group and resets the ranges for the new state.
            SyncUp();
        }

        /// <summary>
        /// Each keystroke stores the name directly in the mode.
        /// </summary>
        private void m_tBName_TextChanged(object sender, EventArgs e)
        {
            m_resParams.mode.UserModeName = m_tBName.Text;
        }

    }
}

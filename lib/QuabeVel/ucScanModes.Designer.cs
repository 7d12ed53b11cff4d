namespace QuabeVel
{
    partial class ucScanModes
    {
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
            this.ml_FOVSector = new System.Windows.Forms.Label();
            this.mc_sector = new System.Windows.Forms.Label();
            this.ml_dataSize = new System.Windows.Forms.Label();
            this.mc_scanFileSize = new System.Windows.Forms.Label();
            this.ml_scanTime = new System.Windows.Forms.Label();
            this.mc_scanTime = new System.Windows.Forms.Label();
            this.mg_ScanSettings = new System.Windows.Forms.GroupBox();
            this.ml_Camera = new System.Windows.Forms.Label();
            this.mc_ScanDensity = new System.Windows.Forms.Label();
            this.mc_ScanMode = new System.Windows.Forms.Label();
            this.mg_Modes = new System.Windows.Forms.GroupBox();
            this.m_labelHigh = new System.Windows.Forms.Label();
            this.m_rbLow = new System.Windows.Forms.RadioButton();
            this.m_labelLow = new System.Windows.Forms.Label();
            this.m_labelCust = new System.Windows.Forms.Label();
            this.m_rbHigh = new System.Windows.Forms.RadioButton();
            this.m_rbCust = new System.Windows.Forms.RadioButton();
            this.mb_Config = new System.Windows.Forms.Button();
            this.ml_scannerCfg = new System.Windows.Forms.Label();
            this.mc_Config = new System.Windows.Forms.Label();
            this.mb_ModifySector = new System.Windows.Forms.Button();
            this.mb_ModifyDensity = new System.Windows.Forms.Button();
            this.mb_ModifyFileName = new System.Windows.Forms.Button();
            this.mg_ScanOutput = new System.Windows.Forms.GroupBox();
            this.ml_PreviewDensity = new System.Windows.Forms.Label();
            this.m_btnModifyPreviewDensity = new System.Windows.Forms.Button();
            this.mc_PreviewDensity = new System.Windows.Forms.Label();
            this.mg_PreviewSettings = new System.Windows.Forms.GroupBox();
            this.ml_PreviewSize = new System.Windows.Forms.Label();
            this.mc_PreviewTime = new System.Windows.Forms.Label();
            this.ml_PreviewTime = new System.Windows.Forms.Label();
            this.mc_PreviewSize = new System.Windows.Forms.Label();
            this.mc_PreviewSector = new System.Windows.Forms.Label();
            this.ml_PreviewSector = new System.Windows.Forms.Label();
            this.m_btnModifyPreviewSector = new System.Windows.Forms.Button();
            this.ml_outputFn = new System.Windows.Forms.Label();
            this.m_gbScanDelay = new System.Windows.Forms.GroupBox();
            this.m_lbDelay = new System.Windows.Forms.Label();
            this.m_cbDelay = new System.Windows.Forms.CheckBox();
            this.mb_Delay = new System.Windows.Forms.Button();
            this.mg_ScanSettings.SuspendLayout();
            this.mg_Modes.SuspendLayout();
            this.mg_PreviewSettings.SuspendLayout();
            this.m_gbScanDelay.SuspendLayout();
            this.SuspendLayout();
            // 
            // ml_FOVSector
            // 
            this.ml_FOVSector.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.ml_FOVSector.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(78)))), ((int)(((byte)(152)))));
            this.ml_FOVSector.Location = new System.Drawing.Point(115, 26);
            this.ml_FOVSector.Name = "ml_FOVSector";
            this.ml_FOVSector.Size = new System.Drawing.Size(401, 27);
            this.ml_FOVSector.TabIndex = 33;
            this.ml_FOVSector.Text = "Full volume";
            // 
            // mc_sector
            // 
            this.mc_sector.Font = new System.Drawing.Font("Arial", 17.25F, System.Drawing.FontStyle.Bold);
            this.mc_sector.Location = new System.Drawing.Point(19, 26);
            this.mc_sector.Name = "mc_sector";
            this.mc_sector.Size = new System.Drawing.Size(94, 27);
            this.mc_sector.TabIndex = 32;
            this.mc_sector.Text = "Sector";
            // 
            // ml_dataSize
            // 
            this.ml_dataSize.Font = new System.Drawing.Font("Arial", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ml_dataSize.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(78)))), ((int)(((byte)(152)))));
            this.ml_dataSize.Location = new System.Drawing.Point(389, 53);
            this.ml_dataSize.Name = "ml_dataSize";
            this.ml_dataSize.Size = new System.Drawing.Size(112, 25);
            this.ml_dataSize.TabIndex = 31;
            this.ml_dataSize.Text = "206K";
            // 
            // mc_scanFileSize
            // 
            this.mc_scanFileSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.mc_scanFileSize.Location = new System.Drawing.Point(243, 51);
            this.mc_scanFileSize.Name = "mc_scanFileSize";
            this.mc_scanFileSize.Size = new System.Drawing.Size(136, 27);
            this.mc_scanFileSize.TabIndex = 30;
            this.mc_scanFileSize.Text = "Size (MB, est)";
            // 
            // ml_scanTime
            // 
            this.ml_scanTime.Font = new System.Drawing.Font("Arial", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ml_scanTime.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(78)))), ((int)(((byte)(152)))));
            this.ml_scanTime.Location = new System.Drawing.Point(143, 54);
            this.ml_scanTime.Name = "ml_scanTime";
            this.ml_scanTime.Size = new System.Drawing.Size(94, 27);
            this.ml_scanTime.TabIndex = 29;
            this.ml_scanTime.Text = "80(sec)";
            // 
            // mc_scanTime
            // 
            this.mc_scanTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.mc_scanTime.Location = new System.Drawing.Point(19, 52);
            this.mc_scanTime.Name = "mc_scanTime";
            this.mc_scanTime.Size = new System.Drawing.Size(103, 25);
            this.mc_scanTime.TabIndex = 30;
            this.mc_scanTime.Text = "Time (Est)";
            // 
            // mg_ScanSettings
            // 
            this.mg_ScanSettings.Controls.Add(this.ml_dataSize);
            this.mg_ScanSettings.Controls.Add(this.mc_scanTime);
            this.mg_ScanSettings.Controls.Add(this.ml_Camera);
            this.mg_ScanSettings.Controls.Add(this.ml_scanTime);
            this.mg_ScanSettings.Controls.Add(this.mc_scanFileSize);
            this.mg_ScanSettings.Controls.Add(this.mc_sector);
            this.mg_ScanSettings.Controls.Add(this.ml_FOVSector);
            this.mg_ScanSettings.Font = new System.Drawing.Font("Arial", 17.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.mg_ScanSettings.Location = new System.Drawing.Point(4, 3);
            this.mg_ScanSettings.Name = "mg_ScanSettings";
            this.mg_ScanSettings.Size = new System.Drawing.Size(507, 114);
            this.mg_ScanSettings.TabIndex = 39;
            this.mg_ScanSettings.TabStop = false;
            this.mg_ScanSettings.Text = "Scan Settings";
            // 
            // ml_Camera
            // 
            this.ml_Camera.Font = new System.Drawing.Font("Arial", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ml_Camera.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(78)))), ((int)(((byte)(152)))));
            this.ml_Camera.Location = new System.Drawing.Point(20, 82);
            this.ml_Camera.Name = "ml_Camera";
            this.ml_Camera.Size = new System.Drawing.Size(209, 27);
            this.ml_Camera.TabIndex = 29;
            this.ml_Camera.Text = "No Camera";
            // 
            // mc_ScanDensity
            // 
            this.mc_ScanDensity.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.mc_ScanDensity.Location = new System.Drawing.Point(281, 0);
            this.mc_ScanDensity.Name = "mc_ScanDensity";
            this.mc_ScanDensity.Size = new System.Drawing.Size(179, 34);
            this.mc_ScanDensity.TabIndex = 40;
            this.mc_ScanDensity.Text = "Scan Density";
            this.mc_ScanDensity.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mc_ScanMode
            // 
            this.mc_ScanMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.mc_ScanMode.Location = new System.Drawing.Point(39, 0);
            this.mc_ScanMode.Name = "mc_ScanMode";
            this.mc_ScanMode.Size = new System.Drawing.Size(130, 34);
            this.mc_ScanMode.TabIndex = 40;
            this.mc_ScanMode.Text = "Scan Mode";
            this.mc_ScanMode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mg_Modes
            // 
            this.mg_Modes.Controls.Add(this.m_labelHigh);
            this.mg_Modes.Controls.Add(this.m_rbLow);
            this.mg_Modes.Controls.Add(this.mc_ScanMode);
            this.mg_Modes.Controls.Add(this.mc_ScanDensity);
            this.mg_Modes.Controls.Add(this.m_labelLow);
            this.mg_Modes.Controls.Add(this.m_labelCust);
            this.mg_Modes.Controls.Add(this.m_rbHigh);
            this.mg_Modes.Controls.Add(this.m_rbCust);
            this.mg_Modes.Location = new System.Drawing.Point(5, 112);
            this.mg_Modes.Name = "mg_Modes";
            this.mg_Modes.Size = new System.Drawing.Size(506, 138);
            this.mg_Modes.TabIndex = 45;
            this.mg_Modes.TabStop = false;
            // 
            // m_labelHigh
            // 
            this.m_labelHigh.Font = new System.Drawing.Font("Arial", 28F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_labelHigh.Location = new System.Drawing.Point(217, 68);
            this.m_labelHigh.Name = "m_labelHigh";
            this.m_labelHigh.Size = new System.Drawing.Size(283, 35);
            this.m_labelHigh.TabIndex = 43;
            this.m_labelHigh.Text = "40 LPD x 40 PPD";
            this.m_labelHigh.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_rbLow
            // 
            this.m_rbLow.Font = new System.Drawing.Font("Arial", 28F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_rbLow.Location = new System.Drawing.Point(23, 37);
            this.m_rbLow.Name = "m_rbLow";
            this.m_rbLow.Size = new System.Drawing.Size(177, 31);
            this.m_rbLow.TabIndex = 39;
            this.m_rbLow.Text = "Low:";
            this.m_rbLow.UseVisualStyleBackColor = true;
            this.m_rbLow.CheckedChanged += new System.EventHandler(this.m_rbLow_CheckedChanged);
            // 
            // m_labelLow
            // 
            this.m_labelLow.Font = new System.Drawing.Font("Arial", 28F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_labelLow.Location = new System.Drawing.Point(223, 33);
            this.m_labelLow.Name = "m_labelLow";
            this.m_labelLow.Size = new System.Drawing.Size(277, 35);
            this.m_labelLow.TabIndex = 42;
            this.m_labelLow.Text = "24 LPD x 24 PPD";
            this.m_labelLow.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_labelCust
            // 
            this.m_labelCust.Font = new System.Drawing.Font("Arial", 28F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_labelCust.Location = new System.Drawing.Point(211, 103);
            this.m_labelCust.Name = "m_labelCust";
            this.m_labelCust.Size = new System.Drawing.Size(289, 35);
            this.m_labelCust.TabIndex = 44;
            this.m_labelCust.Text = "30 LPD x 30 PPD";
            this.m_labelCust.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_rbHigh
            // 
            this.m_rbHigh.Font = new System.Drawing.Font("Arial", 28F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_rbHigh.Location = new System.Drawing.Point(23, 68);
            this.m_rbHigh.Name = "m_rbHigh";
            this.m_rbHigh.Size = new System.Drawing.Size(177, 35);
            this.m_rbHigh.TabIndex = 40;
            this.m_rbHigh.Text = "Normal:";
            this.m_rbHigh.UseVisualStyleBackColor = true;
            this.m_rbHigh.CheckedChanged += new System.EventHandler(this.m_rbHigh_CheckedChanged);
            // 
            // m_rbCust
            // 
            this.m_rbCust.Checked = true;
            this.m_rbCust.Font = new System.Drawing.Font("Arial", 28F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_rbCust.Location = new System.Drawing.Point(23, 103);
            this.m_rbCust.Name = "m_rbCust";
            this.m_rbCust.Size = new System.Drawing.Size(177, 35);
            this.m_rbCust.TabIndex = 41;
            this.m_rbCust.TabStop = true;
            this.m_rbCust.Text = "User:";
            this.m_rbCust.UseVisualStyleBackColor = true;
            this.m_rbCust.CheckedChanged += new System.EventHandler(this.m_rbCust_CheckedChanged);
            // 
            // mb_Config
            // 
            this.mb_Config.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mb_Config.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.mb_Config.Location = new System.Drawing.Point(533, 245);
            this.mb_Config.Name = "mb_Config";
            this.mb_Config.Size = new System.Drawing.Size(44, 42);
            this.mb_Config.TabIndex = 42;
            this.mb_Config.Text = "...";
            this.mb_Config.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.mb_Config.Click += new System.EventHandler(this.m_btnCfg_Click);
            // 
            // ml_scannerCfg
            // 
            this.ml_scannerCfg.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ml_scannerCfg.Font = new System.Drawing.Font("Arial", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.ml_scannerCfg.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(78)))), ((int)(((byte)(152)))));
            this.ml_scannerCfg.Location = new System.Drawing.Point(117, 253);
            this.ml_scannerCfg.Name = "ml_scannerCfg";
            this.ml_scannerCfg.Size = new System.Drawing.Size(403, 34);
            this.ml_scannerCfg.TabIndex = 41;
            this.ml_scannerCfg.Text = "?";
            this.ml_scannerCfg.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // mc_Config
            // 
            this.mc_Config.Font = new System.Drawing.Font("Arial", 17.25F, System.Drawing.FontStyle.Bold);
            this.mc_Config.Location = new System.Drawing.Point(34, 253);
            this.mc_Config.Name = "mc_Config";
            this.mc_Config.Size = new System.Drawing.Size(92, 34);
            this.mc_Config.TabIndex = 40;
            this.mc_Config.Text = "Config:";
            this.mc_Config.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mb_ModifySector
            // 
            this.mb_ModifySector.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mb_ModifySector.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.mb_ModifySector.Location = new System.Drawing.Point(536, 14);
            this.mb_ModifySector.Name = "mb_ModifySector";
            this.mb_ModifySector.Size = new System.Drawing.Size(44, 42);
            this.mb_ModifySector.TabIndex = 43;
            this.mb_ModifySector.Text = "...";
            this.mb_ModifySector.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.mb_ModifySector.Click += new System.EventHandler(this.buttonModifySector_Click);
            // 
            // mb_ModifyDensity
            // 
            this.mb_ModifyDensity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mb_ModifyDensity.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.mb_ModifyDensity.Location = new System.Drawing.Point(533, 112);
            this.mb_ModifyDensity.Name = "mb_ModifyDensity";
            this.mb_ModifyDensity.Size = new System.Drawing.Size(44, 42);
            this.mb_ModifyDensity.TabIndex = 43;
            this.mb_ModifyDensity.Text = "...";
            this.mb_ModifyDensity.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.mb_ModifyDensity.Click += new System.EventHandler(this.buttonModifyDensity_Click);
            // 
            // mb_ModifyFileName
            // 
            this.mb_ModifyFileName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mb_ModifyFileName.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.mb_ModifyFileName.Location = new System.Drawing.Point(533, 295);
            this.mb_ModifyFileName.Name = "mb_ModifyFileName";
            this.mb_ModifyFileName.Size = new System.Drawing.Size(44, 42);
            this.mb_ModifyFileName.TabIndex = 44;
            this.mb_ModifyFileName.Text = "...";
            this.mb_ModifyFileName.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // mg_ScanOutput
            // 
            this.mg_ScanOutput.Font = new System.Drawing.Font("Arial", 17.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.mg_ScanOutput.Location = new System.Drawing.Point(28, 290);
            this.mg_ScanOutput.Name = "mg_ScanOutput";
            this.mg_ScanOutput.Size = new System.Drawing.Size(177, 36);
            this.mg_ScanOutput.TabIndex = 45;
            this.mg_ScanOutput.TabStop = false;
            this.mg_ScanOutput.Text = "Scan Output";
            // 
            // ml_PreviewDensity
            // 
            this.ml_PreviewDensity.Font = new System.Drawing.Font("Arial", 28F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ml_PreviewDensity.Location = new System.Drawing.Point(239, 99);
            this.ml_PreviewDensity.Name = "ml_PreviewDensity";
            this.ml_PreviewDensity.Size = new System.Drawing.Size(240, 37);
            this.ml_PreviewDensity.TabIndex = 48;
            this.ml_PreviewDensity.Text = "2 LPD x 25 PPD";
            this.ml_PreviewDensity.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_btnModifyPreviewDensity
            // 
            this.m_btnModifyPreviewDensity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnModifyPreviewDensity.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_btnModifyPreviewDensity.Location = new System.Drawing.Point(533, 417);
            this.m_btnModifyPreviewDensity.Name = "m_btnModifyPreviewDensity";
            this.m_btnModifyPreviewDensity.Size = new System.Drawing.Size(44, 42);
            this.m_btnModifyPreviewDensity.TabIndex = 43;
            this.m_btnModifyPreviewDensity.Text = "...";
            this.m_btnModifyPreviewDensity.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.m_btnModifyPreviewDensity.Click += new System.EventHandler(this.buttonModifyPreviewDensity_Click);
            // 
            // mc_PreviewDensity
            // 
            this.mc_PreviewDensity.Font = new System.Drawing.Font("Arial", 17.25F, System.Drawing.FontStyle.Bold);
            this.mc_PreviewDensity.Location = new System.Drawing.Point(12, 102);
            this.mc_PreviewDensity.Name = "mc_PreviewDensity";
            this.mc_PreviewDensity.Size = new System.Drawing.Size(198, 34);
            this.mc_PreviewDensity.TabIndex = 40;
            this.mc_PreviewDensity.Text = "Preview Density";
            this.mc_PreviewDensity.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mg_PreviewSettings
            // 
            this.mg_PreviewSettings.Controls.Add(this.ml_PreviewSize);
            this.mg_PreviewSettings.Controls.Add(this.mc_PreviewTime);
            this.mg_PreviewSettings.Controls.Add(this.ml_PreviewTime);
            this.mg_PreviewSettings.Controls.Add(this.ml_PreviewDensity);
            this.mg_PreviewSettings.Controls.Add(this.mc_PreviewSize);
            this.mg_PreviewSettings.Controls.Add(this.mc_PreviewSector);
            this.mg_PreviewSettings.Controls.Add(this.ml_PreviewSector);
            this.mg_PreviewSettings.Controls.Add(this.mc_PreviewDensity);
            this.mg_PreviewSettings.Font = new System.Drawing.Font("Arial", 17.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.mg_PreviewSettings.Location = new System.Drawing.Point(11, 323);
            this.mg_PreviewSettings.Name = "mg_PreviewSettings";
            this.mg_PreviewSettings.Size = new System.Drawing.Size(507, 154);
            this.mg_PreviewSettings.TabIndex = 49;
            this.mg_PreviewSettings.TabStop = false;
            this.mg_PreviewSettings.Text = "Preview Settings";
            // 
            // ml_PreviewSize
            // 
            this.ml_PreviewSize.Font = new System.Drawing.Font("Arial", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ml_PreviewSize.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(78)))), ((int)(((byte)(152)))));
            this.ml_PreviewSize.Location = new System.Drawing.Point(382, 65);
            this.ml_PreviewSize.Name = "ml_PreviewSize";
            this.ml_PreviewSize.Size = new System.Drawing.Size(112, 25);
            this.ml_PreviewSize.TabIndex = 31;
            this.ml_PreviewSize.Text = "206K";
            // 
            // mc_PreviewTime
            // 
            this.mc_PreviewTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.mc_PreviewTime.Location = new System.Drawing.Point(12, 63);
            this.mc_PreviewTime.Name = "mc_PreviewTime";
            this.mc_PreviewTime.Size = new System.Drawing.Size(116, 25);
            this.mc_PreviewTime.TabIndex = 30;
            this.mc_PreviewTime.Text = "Time (Est)";
            // 
            // ml_PreviewTime
            // 
            this.ml_PreviewTime.Font = new System.Drawing.Font("Arial", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ml_PreviewTime.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(78)))), ((int)(((byte)(152)))));
            this.ml_PreviewTime.Location = new System.Drawing.Point(168, 65);
            this.ml_PreviewTime.Name = "ml_PreviewTime";
            this.ml_PreviewTime.Size = new System.Drawing.Size(62, 27);
            this.ml_PreviewTime.TabIndex = 29;
            this.ml_PreviewTime.Text = "80";
            // 
            // mc_PreviewSize
            // 
            this.mc_PreviewSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.mc_PreviewSize.Location = new System.Drawing.Point(236, 63);
            this.mc_PreviewSize.Name = "mc_PreviewSize";
            this.mc_PreviewSize.Size = new System.Drawing.Size(136, 27);
            this.mc_PreviewSize.TabIndex = 30;
            this.mc_PreviewSize.Text = "Size (MB, est)";
            // 
            // mc_PreviewSector
            // 
            this.mc_PreviewSector.Font = new System.Drawing.Font("Arial", 17.25F, System.Drawing.FontStyle.Bold);
            this.mc_PreviewSector.Location = new System.Drawing.Point(12, 29);
            this.mc_PreviewSector.Name = "mc_PreviewSector";
            this.mc_PreviewSector.Size = new System.Drawing.Size(89, 27);
            this.mc_PreviewSector.TabIndex = 32;
            this.mc_PreviewSector.Text = "Sector";
            // 
            // ml_PreviewSector
            // 
            this.ml_PreviewSector.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.ml_PreviewSector.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(78)))), ((int)(((byte)(152)))));
            this.ml_PreviewSector.Location = new System.Drawing.Point(107, 29);
            this.ml_PreviewSector.Name = "ml_PreviewSector";
            this.ml_PreviewSector.Size = new System.Drawing.Size(411, 27);
            this.ml_PreviewSector.TabIndex = 33;
            this.ml_PreviewSector.Text = "Full volume";
            // 
            // m_btnModifyPreviewSector
            // 
            this.m_btnModifyPreviewSector.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnModifyPreviewSector.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.m_btnModifyPreviewSector.Location = new System.Drawing.Point(533, 349);
            this.m_btnModifyPreviewSector.Name = "m_btnModifyPreviewSector";
            this.m_btnModifyPreviewSector.Size = new System.Drawing.Size(44, 42);
            this.m_btnModifyPreviewSector.TabIndex = 43;
            this.m_btnModifyPreviewSector.Text = "...";
            this.m_btnModifyPreviewSector.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.m_btnModifyPreviewSector.Click += new System.EventHandler(this.buttonModifyPreviewSector_Click);
            // 
            // ml_outputFn
            // 
            this.ml_outputFn.Location = new System.Drawing.Point(211, 295);
            this.ml_outputFn.Name = "ml_outputFn";
            this.ml_outputFn.Size = new System.Drawing.Size(309, 25);
            this.ml_outputFn.TabIndex = 47;
            this.ml_outputFn.Text = "Scan";
            // 
            // m_gbScanDelay
            // 
            this.m_gbScanDelay.Controls.Add(this.m_lbDelay);
            this.m_gbScanDelay.Controls.Add(this.m_cbDelay);
            this.m_gbScanDelay.Font = new System.Drawing.Font("Arial", 17.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_gbScanDelay.Location = new System.Drawing.Point(11, 484);
            this.m_gbScanDelay.MinimumSize = new System.Drawing.Size(0, 90);
            this.m_gbScanDelay.Name = "m_gbScanDelay";
            this.m_gbScanDelay.Size = new System.Drawing.Size(507, 90);
            this.m_gbScanDelay.TabIndex = 50;
            this.m_gbScanDelay.TabStop = false;
            this.m_gbScanDelay.Text = "Scan start delay";
            // 
            // m_lbDelay
            // 
            this.m_lbDelay.AutoSize = true;
            this.m_lbDelay.Location = new System.Drawing.Point(17, 37);
            this.m_lbDelay.Name = "m_lbDelay";
            this.m_lbDelay.Size = new System.Drawing.Size(138, 27);
            this.m_lbDelay.TabIndex = 45;
            this.m_lbDelay.Text = "  0 seconds";
            // 
            // m_cbDelay
            // 
            this.m_cbDelay.AutoSize = true;
            this.m_cbDelay.Location = new System.Drawing.Point(172, 37);
            this.m_cbDelay.Name = "m_cbDelay";
            this.m_cbDelay.Size = new System.Drawing.Size(64, 31);
            this.m_cbDelay.TabIndex = 44;
            this.m_cbDelay.Text = "On";
            this.m_cbDelay.UseVisualStyleBackColor = true;
            this.m_cbDelay.CheckedChanged += new System.EventHandler(this.m_cbDelay_CheckedChanged);
            // 
            // mb_Delay
            // 
            this.mb_Delay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mb_Delay.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.mb_Delay.Location = new System.Drawing.Point(533, 508);
            this.mb_Delay.Name = "mb_Delay";
            this.mb_Delay.Size = new System.Drawing.Size(44, 42);
            this.mb_Delay.TabIndex = 43;
            this.mb_Delay.Text = "...";
            this.mb_Delay.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.mb_Delay.Click += new System.EventHandler(this.mb_Delay_Click);
            // 
            // ucScanModes
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.m_gbScanDelay);
            this.Controls.Add(this.ml_outputFn);
            this.Controls.Add(this.mb_Delay);
            this.Controls.Add(this.mg_PreviewSettings);
            this.Controls.Add(this.mb_ModifyFileName);
            this.Controls.Add(this.mg_Modes);
            this.Controls.Add(this.mg_ScanOutput);
            this.Controls.Add(this.m_btnModifyPreviewDensity);
            this.Controls.Add(this.mb_ModifyDensity);
            this.Controls.Add(this.m_btnModifyPreviewSector);
            this.Controls.Add(this.mb_ModifySector);
            this.Controls.Add(this.mg_ScanSettings);
            this.Controls.Add(this.ml_scannerCfg);
            this.Controls.Add(this.mc_Config);
            this.Controls.Add(this.mb_Config);
            this.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.Name = "ucScanModes";
            this.Size = new System.Drawing.Size(580, 587);
            this.mg_ScanSettings.ResumeLayout(false);
            this.mg_Modes.ResumeLayout(false);
            this.mg_PreviewSettings.ResumeLayout(false);
            this.m_gbScanDelay.ResumeLayout(false);
            this.m_gbScanDelay.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label mc_sector;
        private System.Windows.Forms.Label mc_scanFileSize;
        private System.Windows.Forms.Label ml_Camera;
        private System.Windows.Forms.GroupBox mg_ScanSettings;
        public System.Windows.Forms.RadioButton m_rbCust;
        public System.Windows.Forms.RadioButton m_rbHigh;
        public System.Windows.Forms.RadioButton m_rbLow;
        public System.Windows.Forms.Label m_labelLow;
        public System.Windows.Forms.Label m_labelCust;
        public System.Windows.Forms.Label m_labelHigh;
        private System.Windows.Forms.GroupBox mg_Modes;
        private System.Windows.Forms.Label mc_ScanDensity;
        public System.Windows.Forms.Label ml_FOVSector;
        private System.Windows.Forms.Label mc_ScanMode;
        public System.Windows.Forms.Button mb_Config;
        public System.Windows.Forms.Label ml_dataSize;
        private System.Windows.Forms.Label mc_scanTime;
        public System.Windows.Forms.Label ml_scanTime;
        public System.Windows.Forms.Label ml_scannerCfg;
        private System.Windows.Forms.Label mc_Config;
        public System.Windows.Forms.Button mb_ModifySector;
        public System.Windows.Forms.Button mb_ModifyDensity;
        public System.Windows.Forms.Button mb_ModifyFileName;
        public System.Windows.Forms.GroupBox mg_ScanOutput;
        public System.Windows.Forms.Label ml_PreviewDensity;
        public System.Windows.Forms.Button m_btnModifyPreviewDensity;
        private System.Windows.Forms.Label mc_PreviewDensity;
        private System.Windows.Forms.GroupBox mg_PreviewSettings;
        private System.Windows.Forms.Label mc_PreviewSize;
        public System.Windows.Forms.Label ml_PreviewSize;
        private System.Windows.Forms.Label mc_PreviewTime;
        public System.Windows.Forms.Label ml_PreviewTime;
        private System.Windows.Forms.Label mc_PreviewSector;
        public System.Windows.Forms.Label ml_PreviewSector;
        public System.Windows.Forms.Button m_btnModifyPreviewSector;
        public System.Windows.Forms.Label ml_outputFn;
        private System.Windows.Forms.GroupBox m_gbScanDelay;
        private System.Windows.Forms.Label m_lbDelay;
        private System.Windows.Forms.CheckBox m_cbDelay;
        public System.Windows.Forms.Button mb_Delay;
    }
}

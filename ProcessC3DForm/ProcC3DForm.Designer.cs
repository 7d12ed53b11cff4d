namespace ProcessC3DForm {
	partial class ProcC3DForm {
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.m_lScanFolderName = new System.Windows.Forms.Label();
			this.m_lbFiles = new System.Windows.Forms.ListBox();
			this.m_btnChangeFolder = new System.Windows.Forms.Button();
			this.m_btnProcess = new System.Windows.Forms.Button();
			this.m_btnSelectAll = new System.Windows.Forms.Button();
			this.m_cbReProcess = new System.Windows.Forms.CheckBox();
			this.m_btnClose = new System.Windows.Forms.Button();
			this.m_btnSelectUnprocessed = new System.Windows.Forms.Button();
			this.tabPage4 = new System.Windows.Forms.TabPage();
			this.m_btnClearQueue = new System.Windows.Forms.Button();
			this.m_lbQueue = new System.Windows.Forms.ListBox();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.m_btnImportSettings = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.m_btnExportSettings = new System.Windows.Forms.Button();
			this.m_btnUpdateZENDENIX = new System.Windows.Forms.Button();
			this.m_cbZENDENIXFromScan = new System.Windows.Forms.CheckBox();
			this.m_cbDelTempFiles = new System.Windows.Forms.CheckBox();
			this.m_cbWaitForUser = new System.Windows.Forms.CheckBox();
			this.m_nudAltitude = new System.Windows.Forms.NumericUpDown();
			this.m_udLFSmooth = new System.Windows.Forms.NumericUpDown();
			this.label24 = new System.Windows.Forms.Label();
			this.m_udCDist = new System.Windows.Forms.NumericUpDown();
			this.label23 = new System.Windows.Forms.Label();
			this.m_udNKernels = new System.Windows.Forms.NumericUpDown();
			this.label16 = new System.Windows.Forms.Label();
			this.tabPage5 = new System.Windows.Forms.TabPage();
			this.m_udMaxDist = new System.Windows.Forms.NumericUpDown();
			this.m_udMinDist = new System.Windows.Forms.NumericUpDown();
			this.m_udGap = new System.Windows.Forms.NumericUpDown();
			this.m_udIncAngle = new System.Windows.Forms.NumericUpDown();
			this.m_udSmallAreas = new System.Windows.Forms.NumericUpDown();
			this.m_udMaxAmp = new System.Windows.Forms.NumericUpDown();
			this.m_udMinAmp = new System.Windows.Forms.NumericUpDown();
			this.m_cbUseMaxDist = new System.Windows.Forms.CheckBox();
			this.m_cbUseMinDist = new System.Windows.Forms.CheckBox();
			this.m_cbUseGap = new System.Windows.Forms.CheckBox();
			this.m_cbUseIncAngle = new System.Windows.Forms.CheckBox();
			this.m_cbUseMaxIntensity = new System.Windows.Forms.CheckBox();
			this.m_cbUseSmallAreas = new System.Windows.Forms.CheckBox();
			this.m_cbUseMinIntensity = new System.Windows.Forms.CheckBox();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.m_nudSSize = new System.Windows.Forms.NumericUpDown();
			this.label17 = new System.Windows.Forms.Label();
			this.label30 = new System.Windows.Forms.Label();
			this.m_nudMinDist = new System.Windows.Forms.NumericUpDown();
			this.label28 = new System.Windows.Forms.Label();
			this.m_nudMaxDist = new System.Windows.Forms.NumericUpDown();
			this.label26 = new System.Windows.Forms.Label();
			this.m_nudThreshold = new System.Windows.Forms.NumericUpDown();
			this.label25 = new System.Windows.Forms.Label();
			this.m_cbCircular = new System.Windows.Forms.CheckBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.m_cbUnmatched = new System.Windows.Forms.CheckBox();
			this.m_cbUseBaseEx = new System.Windows.Forms.CheckBox();
			this.m_btnAskBaseEx = new System.Windows.Forms.Button();
			this.m_tbBaseExName = new System.Windows.Forms.TextBox();
			this.m_cbUseOldTraFiles = new System.Windows.Forms.CheckBox();
			this.m_cbUseBase = new System.Windows.Forms.CheckBox();
			this.label4 = new System.Windows.Forms.Label();
			this.m_cmbBaseUnits = new System.Windows.Forms.ComboBox();
			this.m_btnAskBase = new System.Windows.Forms.Button();
			this.m_tbBaseName = new System.Windows.Forms.TextBox();
			this.label29 = new System.Windows.Forms.Label();
			this.label27 = new System.Windows.Forms.Label();
			this.label22 = new System.Windows.Forms.Label();
			this.m_cbSpherical = new System.Windows.Forms.CheckBox();
			this.label20 = new System.Windows.Forms.Label();
			this.m_cbRectangular = new System.Windows.Forms.CheckBox();
			this.m_nudSphQual = new System.Windows.Forms.NumericUpDown();
			this.m_nudRectQual = new System.Windows.Forms.NumericUpDown();
			this.m_udMaxRad = new System.Windows.Forms.NumericUpDown();
			this.label9 = new System.Windows.Forms.Label();
			this.m_cbSearchMarkers = new System.Windows.Forms.CheckBox();
			this.label15 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label21 = new System.Windows.Forms.Label();
			this.m_cmbMarkersFormat = new System.Windows.Forms.ComboBox();
			this.m_udMarkersMaxNumber = new System.Windows.Forms.NumericUpDown();
			this.label19 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.m_udMinRad = new System.Windows.Forms.NumericUpDown();
			this.m_btnPreAlign = new System.Windows.Forms.Button();
			this.m_btnPostAlign = new System.Windows.Forms.Button();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.m_cbUseSector = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.m_rbBoth = new System.Windows.Forms.RadioButton();
			this.m_rbBack = new System.Windows.Forms.RadioButton();
			this.m_rbFront = new System.Windows.Forms.RadioButton();
			this.m_udTop = new System.Windows.Forms.NumericUpDown();
			this.m_udRight = new System.Windows.Forms.NumericUpDown();
			this.m_udBottom = new System.Windows.Forms.NumericUpDown();
			this.m_udLeft = new System.Windows.Forms.NumericUpDown();
			this.label13 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.m_ExportPage = new System.Windows.Forms.TabPage();
			this.label18 = new System.Windows.Forms.Label();
			this.m_udNormAmpPercent = new System.Windows.Forms.NumericUpDown();
			this.m_cbNormAmp = new System.Windows.Forms.CheckBox();
			this.m_AdjAmp = new System.Windows.Forms.CheckBox();
			this.m_cbSphImage = new System.Windows.Forms.CheckBox();
			this.m_cmbImgFormat = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.m_cbSaveImage = new System.Windows.Forms.CheckBox();
			this.m_ud2DRes = new System.Windows.Forms.NumericUpDown();
			this.label7 = new System.Windows.Forms.Label();
			this.m_udDensity = new System.Windows.Forms.NumericUpDown();
			this.label6 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_rb2DGrid = new System.Windows.Forms.RadioButton();
			this.m_rb1DGrid = new System.Windows.Forms.RadioButton();
			this.m_rbNone = new System.Windows.Forms.RadioButton();
			this.m_cbUniformResol = new System.Windows.Forms.CheckBox();
			this.m_cbUseTraFiles = new System.Windows.Forms.CheckBox();
			this.m_cbAltCoord = new System.Windows.Forms.CheckBox();
			this.m_cbAbsPan = new System.Windows.Forms.CheckBox();
			this.m_cbUseTilt = new System.Windows.Forms.CheckBox();
			this.m_cbZUp = new System.Windows.Forms.CheckBox();
			this.m_cmbUnits = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.m_cmbOutFormat = new System.Windows.Forms.ComboBox();
			this.m_cbPointCloud = new System.Windows.Forms.CheckBox();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage6 = new System.Windows.Forms.TabPage();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.m_grBoxCamParams = new System.Windows.Forms.GroupBox();
			this.m_rdBtnFromXML = new System.Windows.Forms.RadioButton();
			this.m_rdBtnFromZENDENIX = new System.Windows.Forms.RadioButton();
			this.m_btnImportPhotos = new System.Windows.Forms.Button();
			this.m_udSaturation = new System.Windows.Forms.NumericUpDown();
			this.m_udContrast = new System.Windows.Forms.NumericUpDown();
			this.m_cbSaveDiffPics = new System.Windows.Forms.CheckBox();
			this.m_cbUseCamera = new System.Windows.Forms.CheckBox();
			this.m_cbImproveCameraPosition = new System.Windows.Forms.CheckBox();
			this.m_btnAskCameraConfig = new System.Windows.Forms.Button();
			this.m_tbCameraConfig = new System.Windows.Forms.TextBox();
			this.m_lblCam4 = new System.Windows.Forms.Label();
			this.m_lblCam3 = new System.Windows.Forms.Label();
			this.m_lblCam2 = new System.Windows.Forms.Label();
			this.m_lblCam1 = new System.Windows.Forms.Label();
			this.m_btnRefresh = new System.Windows.Forms.Button();
			this.m_monitorFolder = new System.Windows.Forms.CheckBox();
			this.m_btnCsv = new System.Windows.Forms.Button();
			this.m_cbHideWindow = new System.Windows.Forms.CheckBox();
			this.tabPage4.SuspendLayout();
			this.tabPage3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_nudAltitude)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udLFSmooth)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udCDist)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udNKernels)).BeginInit();
			this.tabPage5.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_udMaxDist)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udMinDist)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udGap)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udIncAngle)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udSmallAreas)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udMaxAmp)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udMinAmp)).BeginInit();
			this.tabPage1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_nudSSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_nudMinDist)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_nudMaxDist)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_nudThreshold)).BeginInit();
			this.groupBox4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_nudSphQual)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_nudRectQual)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udMaxRad)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udMarkersMaxNumber)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udMinRad)).BeginInit();
			this.tabPage2.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_udTop)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udRight)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udBottom)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udLeft)).BeginInit();
			this.m_ExportPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_udNormAmpPercent)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_ud2DRes)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udDensity)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabPage6.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.m_grBoxCamParams.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_udSaturation)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udContrast)).BeginInit();
			this.SuspendLayout();
			// 
			// m_lScanFolderName
			// 
			this.m_lScanFolderName.AutoSize = true;
			this.m_lScanFolderName.Location = new System.Drawing.Point(13, 13);
			this.m_lScanFolderName.Name = "m_lScanFolderName";
			this.m_lScanFolderName.Size = new System.Drawing.Size(0, 13);
			this.m_lScanFolderName.TabIndex = 0;
			// 
			// m_lbFiles
			// 
			this.m_lbFiles.FormattingEnabled = true;
			this.m_lbFiles.HorizontalScrollbar = true;
			this.m_lbFiles.Location = new System.Drawing.Point(12, 33);
			this.m_lbFiles.Margin = new System.Windows.Forms.Padding(4);
			this.m_lbFiles.Name = "m_lbFiles";
			this.m_lbFiles.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.m_lbFiles.Size = new System.Drawing.Size(407, 342);
			this.m_lbFiles.Sorted = true;
			this.m_lbFiles.TabIndex = 1;
			this.m_lbFiles.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listBox1_MouseDown);
			// 
			// m_btnChangeFolder
			// 
			this.m_btnChangeFolder.Location = new System.Drawing.Point(16, 387);
			this.m_btnChangeFolder.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnChangeFolder.Name = "m_btnChangeFolder";
			this.m_btnChangeFolder.Size = new System.Drawing.Size(90, 23);
			this.m_btnChangeFolder.TabIndex = 3;
			this.m_btnChangeFolder.Text = "Change Folder";
			this.m_btnChangeFolder.UseVisualStyleBackColor = true;
			this.m_btnChangeFolder.Click += new System.EventHandler(this.m_btnAddScans_Click);
			// 
			// m_btnProcess
			// 
			this.m_btnProcess.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.m_btnProcess.Location = new System.Drawing.Point(303, 416);
			this.m_btnProcess.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnProcess.Name = "m_btnProcess";
			this.m_btnProcess.Size = new System.Drawing.Size(82, 40);
			this.m_btnProcess.TabIndex = 6;
			this.m_btnProcess.Text = "Process";
			this.m_btnProcess.UseVisualStyleBackColor = true;
			this.m_btnProcess.Click += new System.EventHandler(this.m_btnProcess_Click);
			// 
			// m_btnSelectAll
			// 
			this.m_btnSelectAll.Location = new System.Drawing.Point(112, 387);
			this.m_btnSelectAll.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnSelectAll.Name = "m_btnSelectAll";
			this.m_btnSelectAll.Size = new System.Drawing.Size(69, 22);
			this.m_btnSelectAll.TabIndex = 6;
			this.m_btnSelectAll.Text = "Select All";
			this.m_btnSelectAll.UseVisualStyleBackColor = true;
			this.m_btnSelectAll.Click += new System.EventHandler(this.m_btnSelectAll_Click);
			// 
			// m_cbReProcess
			// 
			this.m_cbReProcess.AutoSize = true;
			this.m_cbReProcess.Location = new System.Drawing.Point(16, 419);
			this.m_cbReProcess.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbReProcess.Name = "m_cbReProcess";
			this.m_cbReProcess.Size = new System.Drawing.Size(140, 17);
			this.m_cbReProcess.TabIndex = 7;
			this.m_cbReProcess.Text = "Re-process ready scans";
			this.m_cbReProcess.UseVisualStyleBackColor = true;
			// 
			// m_btnClose
			// 
			this.m_btnClose.Location = new System.Drawing.Point(16, 477);
			this.m_btnClose.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnClose.Name = "m_btnClose";
			this.m_btnClose.Size = new System.Drawing.Size(82, 39);
			this.m_btnClose.TabIndex = 10;
			this.m_btnClose.Text = "Close";
			this.m_btnClose.UseVisualStyleBackColor = true;
			this.m_btnClose.Click += new System.EventHandler(this.m_btnClose_Click);
			// 
			// m_btnSelectUnprocessed
			// 
			this.m_btnSelectUnprocessed.Location = new System.Drawing.Point(187, 387);
			this.m_btnSelectUnprocessed.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnSelectUnprocessed.Name = "m_btnSelectUnprocessed";
			this.m_btnSelectUnprocessed.Size = new System.Drawing.Size(112, 22);
			this.m_btnSelectUnprocessed.TabIndex = 6;
			this.m_btnSelectUnprocessed.Text = "Select Unprocessed";
			this.m_btnSelectUnprocessed.UseVisualStyleBackColor = true;
			this.m_btnSelectUnprocessed.Click += new System.EventHandler(this.m_btnSelectUnprocessed_Click);
			// 
			// tabPage4
			// 
			this.tabPage4.Controls.Add(this.m_btnClearQueue);
			this.tabPage4.Controls.Add(this.m_lbQueue);
			this.tabPage4.Location = new System.Drawing.Point(4, 22);
			this.tabPage4.Margin = new System.Windows.Forms.Padding(4);
			this.tabPage4.Name = "tabPage4";
			this.tabPage4.Size = new System.Drawing.Size(335, 436);
			this.tabPage4.TabIndex = 4;
			this.tabPage4.Text = "Queue";
			this.tabPage4.UseVisualStyleBackColor = true;
			// 
			// m_btnClearQueue
			// 
			this.m_btnClearQueue.Location = new System.Drawing.Point(115, 271);
			this.m_btnClearQueue.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnClearQueue.Name = "m_btnClearQueue";
			this.m_btnClearQueue.Size = new System.Drawing.Size(75, 23);
			this.m_btnClearQueue.TabIndex = 2;
			this.m_btnClearQueue.Text = "Clear Queue";
			this.m_btnClearQueue.UseVisualStyleBackColor = true;
			this.m_btnClearQueue.Click += new System.EventHandler(this.m_btnClearQueue_Click);
			// 
			// m_lbQueue
			// 
			this.m_lbQueue.FormattingEnabled = true;
			this.m_lbQueue.HorizontalScrollbar = true;
			this.m_lbQueue.Location = new System.Drawing.Point(15, 14);
			this.m_lbQueue.Margin = new System.Windows.Forms.Padding(4);
			this.m_lbQueue.Name = "m_lbQueue";
			this.m_lbQueue.Size = new System.Drawing.Size(266, 251);
			this.m_lbQueue.TabIndex = 1;
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.m_btnImportSettings);
			this.tabPage3.Controls.Add(this.label1);
			this.tabPage3.Controls.Add(this.m_btnExportSettings);
			this.tabPage3.Controls.Add(this.m_btnUpdateZENDENIX);
			this.tabPage3.Controls.Add(this.m_cbZENDENIXFromScan);
			this.tabPage3.Controls.Add(this.m_cbDelTempFiles);
			this.tabPage3.Controls.Add(this.m_cbWaitForUser);
			this.tabPage3.Controls.Add(this.m_nudAltitude);
			this.tabPage3.Controls.Add(this.m_udLFSmooth);
			this.tabPage3.Controls.Add(this.label24);
			this.tabPage3.Controls.Add(this.m_udCDist);
			this.tabPage3.Controls.Add(this.label23);
			this.tabPage3.Controls.Add(this.m_udNKernels);
			this.tabPage3.Controls.Add(this.label16);
			this.tabPage3.Location = new System.Drawing.Point(4, 22);
			this.tabPage3.Margin = new System.Windows.Forms.Padding(4);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size(335, 436);
			this.tabPage3.TabIndex = 3;
			this.tabPage3.Text = "Other";
			this.tabPage3.UseVisualStyleBackColor = true;
			// 
			// m_btnImportSettings
			// 
			this.m_btnImportSettings.Location = new System.Drawing.Point(139, 277);
			this.m_btnImportSettings.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnImportSettings.Name = "m_btnImportSettings";
			this.m_btnImportSettings.Size = new System.Drawing.Size(102, 23);
			this.m_btnImportSettings.TabIndex = 38;
			this.m_btnImportSettings.Text = "Import Settings...";
			this.m_btnImportSettings.UseVisualStyleBackColor = true;
			this.m_btnImportSettings.Click += new System.EventHandler(this.m_btnImportSettings_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(16, 144);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(62, 13);
			this.label1.TabIndex = 37;
			this.label1.Text = "Altitude (m):";
			// 
			// m_btnExportSettings
			// 
			this.m_btnExportSettings.Location = new System.Drawing.Point(20, 277);
			this.m_btnExportSettings.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnExportSettings.Name = "m_btnExportSettings";
			this.m_btnExportSettings.Size = new System.Drawing.Size(102, 23);
			this.m_btnExportSettings.TabIndex = 36;
			this.m_btnExportSettings.Text = "Export Settings...";
			this.m_btnExportSettings.UseVisualStyleBackColor = true;
			this.m_btnExportSettings.Click += new System.EventHandler(this.m_btnExportSettings_Click);
			// 
			// m_btnUpdateZENDENIX
			// 
			this.m_btnUpdateZENDENIX.Location = new System.Drawing.Point(20, 40);
			this.m_btnUpdateZENDENIX.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnUpdateZENDENIX.Name = "m_btnUpdateZENDENIX";
			this.m_btnUpdateZENDENIX.Size = new System.Drawing.Size(102, 23);
			this.m_btnUpdateZENDENIX.TabIndex = 36;
			this.m_btnUpdateZENDENIX.Text = "Update ZENDENIX";
			this.m_btnUpdateZENDENIX.UseVisualStyleBackColor = true;
			this.m_btnUpdateZENDENIX.Click += new System.EventHandler(this.m_btnUpdateZENDENIX_Click);
			// 
			// m_cbZENDENIXFromScan
			// 
			this.m_cbZENDENIXFromScan.AutoSize = true;
			this.m_cbZENDENIXFromScan.Location = new System.Drawing.Point(19, 16);
			this.m_cbZENDENIXFromScan.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbZENDENIXFromScan.Name = "m_cbZENDENIXFromScan";
			this.m_cbZENDENIXFromScan.Size = new System.Drawing.Size(125, 17);
			this.m_cbZENDENIXFromScan.TabIndex = 35;
			this.m_cbZENDENIXFromScan.Text = "Use ZENDENIX From Scan";
			this.m_cbZENDENIXFromScan.UseVisualStyleBackColor = true;
			this.m_cbZENDENIXFromScan.CheckedChanged += new System.EventHandler(this.m_cbZENDENIXFromScan_CheckedChanged);
			// 
			// m_cbDelTempFiles
			// 
			this.m_cbDelTempFiles.AutoSize = true;
			this.m_cbDelTempFiles.Checked = true;
			this.m_cbDelTempFiles.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_cbDelTempFiles.Location = new System.Drawing.Point(19, 244);
			this.m_cbDelTempFiles.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbDelTempFiles.Name = "m_cbDelTempFiles";
			this.m_cbDelTempFiles.Size = new System.Drawing.Size(127, 17);
			this.m_cbDelTempFiles.TabIndex = 34;
			this.m_cbDelTempFiles.Text = "Delete temporary files";
			this.m_cbDelTempFiles.UseVisualStyleBackColor = true;
			// 
			// m_cbWaitForUser
			// 
			this.m_cbWaitForUser.AutoSize = true;
			this.m_cbWaitForUser.Location = new System.Drawing.Point(19, 221);
			this.m_cbWaitForUser.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbWaitForUser.Name = "m_cbWaitForUser";
			this.m_cbWaitForUser.Size = new System.Drawing.Size(88, 17);
			this.m_cbWaitForUser.TabIndex = 34;
			this.m_cbWaitForUser.Text = "Wait for User";
			this.m_cbWaitForUser.UseVisualStyleBackColor = true;
			// 
			// m_nudAltitude
			// 
			this.m_nudAltitude.Location = new System.Drawing.Point(120, 142);
			this.m_nudAltitude.Margin = new System.Windows.Forms.Padding(4);
			this.m_nudAltitude.Maximum = new decimal(new int[] { 20000, 0, 0, 0 });
			this.m_nudAltitude.Minimum = new decimal(new int[] { 1000, 0, 0, -2147483648 });
			this.m_nudAltitude.Name = "m_nudAltitude";
			this.m_nudAltitude.Size = new System.Drawing.Size(67, 20);
			this.m_nudAltitude.TabIndex = 31;
			// 
			// m_udLFSmooth
			// 
			this.m_udLFSmooth.Location = new System.Drawing.Point(139, 113);
			this.m_udLFSmooth.Margin = new System.Windows.Forms.Padding(4);
			this.m_udLFSmooth.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
			this.m_udLFSmooth.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.m_udLFSmooth.Name = "m_udLFSmooth";
			this.m_udLFSmooth.Size = new System.Drawing.Size(48, 20);
			this.m_udLFSmooth.TabIndex = 31;
			this.m_udLFSmooth.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// label24
			// 
			this.label24.AutoSize = true;
			this.label24.Location = new System.Drawing.Point(16, 115);
			this.label24.Name = "label24";
			this.label24.Size = new System.Drawing.Size(58, 13);
			this.label24.TabIndex = 30;
			this.label24.Text = "LFSmooth:";
			// 
			// m_udCDist
			// 
			this.m_udCDist.Location = new System.Drawing.Point(139, 87);
			this.m_udCDist.Margin = new System.Windows.Forms.Padding(4);
			this.m_udCDist.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.m_udCDist.Name = "m_udCDist";
			this.m_udCDist.Size = new System.Drawing.Size(48, 20);
			this.m_udCDist.TabIndex = 29;
			this.m_udCDist.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// label23
			// 
			this.label23.AutoSize = true;
			this.label23.Location = new System.Drawing.Point(16, 89);
			this.label23.Name = "label23";
			this.label23.Size = new System.Drawing.Size(105, 13);
			this.label23.TabIndex = 28;
			this.label23.Text = "Central Distance (m):";
			// 
			// m_udNKernels
			// 
			this.m_udNKernels.Location = new System.Drawing.Point(133, 192);
			this.m_udNKernels.Margin = new System.Windows.Forms.Padding(4);
			this.m_udNKernels.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.m_udNKernels.Name = "m_udNKernels";
			this.m_udNKernels.Size = new System.Drawing.Size(54, 20);
			this.m_udNKernels.TabIndex = 27;
			this.m_udNKernels.Value = new decimal(new int[] { 4, 0, 0, 0 });
			this.m_udNKernels.ValueChanged += new System.EventHandler(this.m_udNKernels_ValueChanged);
			// 
			// label16
			// 
			this.label16.AutoSize = true;
			this.label16.Location = new System.Drawing.Point(16, 194);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(111, 13);
			this.label16.TabIndex = 26;
			this.label16.Text = "Number of Processes:";
			// 
			// tabPage5
			// 
			this.tabPage5.Controls.Add(this.m_udMaxDist);
			this.tabPage5.Controls.Add(this.m_udMinDist);
			this.tabPage5.Controls.Add(this.m_udGap);
			this.tabPage5.Controls.Add(this.m_udIncAngle);
			this.tabPage5.Controls.Add(this.m_udSmallAreas);
			this.tabPage5.Controls.Add(this.m_udMaxAmp);
			this.tabPage5.Controls.Add(this.m_udMinAmp);
			this.tabPage5.Controls.Add(this.m_cbUseMaxDist);
			this.tabPage5.Controls.Add(this.m_cbUseMinDist);
			this.tabPage5.Controls.Add(this.m_cbUseGap);
			this.tabPage5.Controls.Add(this.m_cbUseIncAngle);
			this.tabPage5.Controls.Add(this.m_cbUseMaxIntensity);
			this.tabPage5.Controls.Add(this.m_cbUseSmallAreas);
			this.tabPage5.Controls.Add(this.m_cbUseMinIntensity);
			this.tabPage5.Location = new System.Drawing.Point(4, 22);
			this.tabPage5.Margin = new System.Windows.Forms.Padding(4);
			this.tabPage5.Name = "tabPage5";
			this.tabPage5.Size = new System.Drawing.Size(335, 436);
			this.tabPage5.TabIndex = 5;
			this.tabPage5.Text = "Filters";
			this.tabPage5.UseVisualStyleBackColor = true;
			// 
			// m_udMaxDist
			// 
			this.m_udMaxDist.DecimalPlaces = 2;
			this.m_udMaxDist.Location = new System.Drawing.Point(141, 154);
			this.m_udMaxDist.Margin = new System.Windows.Forms.Padding(4);
			this.m_udMaxDist.Maximum = new decimal(new int[] { 100000000, 0, 0, 0 });
			this.m_udMaxDist.Name = "m_udMaxDist";
			this.m_udMaxDist.Size = new System.Drawing.Size(76, 20);
			this.m_udMaxDist.TabIndex = 1;
			this.m_udMaxDist.Value = new decimal(new int[] { 150, 0, 0, 0 });
			// 
			// m_udMinDist
			// 
			this.m_udMinDist.DecimalPlaces = 2;
			this.m_udMinDist.Location = new System.Drawing.Point(141, 131);
			this.m_udMinDist.Margin = new System.Windows.Forms.Padding(4);
			this.m_udMinDist.Maximum = new decimal(new int[] { 100000000, 0, 0, 0 });
			this.m_udMinDist.Name = "m_udMinDist";
			this.m_udMinDist.Size = new System.Drawing.Size(76, 20);
			this.m_udMinDist.TabIndex = 1;
			// 
			// m_udGap
			// 
			this.m_udGap.DecimalPlaces = 2;
			this.m_udGap.Location = new System.Drawing.Point(141, 108);
			this.m_udGap.Margin = new System.Windows.Forms.Padding(4);
			this.m_udGap.Name = "m_udGap";
			this.m_udGap.Size = new System.Drawing.Size(76, 20);
			this.m_udGap.TabIndex = 1;
			this.m_udGap.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// m_udIncAngle
			// 
			this.m_udIncAngle.DecimalPlaces = 2;
			this.m_udIncAngle.Location = new System.Drawing.Point(141, 85);
			this.m_udIncAngle.Margin = new System.Windows.Forms.Padding(4);
			this.m_udIncAngle.Maximum = new decimal(new int[] { 90, 0, 0, 0 });
			this.m_udIncAngle.Name = "m_udIncAngle";
			this.m_udIncAngle.Size = new System.Drawing.Size(76, 20);
			this.m_udIncAngle.TabIndex = 1;
			this.m_udIncAngle.Value = new decimal(new int[] { 5, 0, 0, 0 });
			// 
			// m_udSmallAreas
			// 
			this.m_udSmallAreas.Location = new System.Drawing.Point(141, 62);
			this.m_udSmallAreas.Margin = new System.Windows.Forms.Padding(4);
			this.m_udSmallAreas.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
			this.m_udSmallAreas.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.m_udSmallAreas.Name = "m_udSmallAreas";
			this.m_udSmallAreas.Size = new System.Drawing.Size(76, 20);
			this.m_udSmallAreas.TabIndex = 1;
			this.m_udSmallAreas.Value = new decimal(new int[] { 20, 0, 0, 0 });
			// 
			// m_udMaxAmp
			// 
			this.m_udMaxAmp.Increment = new decimal(new int[] { 100, 0, 0, 0 });
			this.m_udMaxAmp.Location = new System.Drawing.Point(141, 39);
			this.m_udMaxAmp.Margin = new System.Windows.Forms.Padding(4);
			this.m_udMaxAmp.Maximum = new decimal(new int[] { 32000, 0, 0, 0 });
			this.m_udMaxAmp.Name = "m_udMaxAmp";
			this.m_udMaxAmp.Size = new System.Drawing.Size(76, 20);
			this.m_udMaxAmp.TabIndex = 1;
			this.m_udMaxAmp.Value = new decimal(new int[] { 20000, 0, 0, 0 });
			// 
			// m_udMinAmp
			// 
			this.m_udMinAmp.Increment = new decimal(new int[] { 100, 0, 0, 0 });
			this.m_udMinAmp.Location = new System.Drawing.Point(141, 15);
			this.m_udMinAmp.Margin = new System.Windows.Forms.Padding(4);
			this.m_udMinAmp.Maximum = new decimal(new int[] { 32000, 0, 0, 0 });
			this.m_udMinAmp.Name = "m_udMinAmp";
			this.m_udMinAmp.Size = new System.Drawing.Size(76, 20);
			this.m_udMinAmp.TabIndex = 1;
			this.m_udMinAmp.Value = new decimal(new int[] { 100, 0, 0, 0 });
			// 
			// m_cbUseMaxDist
			// 
			this.m_cbUseMaxDist.AutoSize = true;
			this.m_cbUseMaxDist.Location = new System.Drawing.Point(14, 155);
			this.m_cbUseMaxDist.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUseMaxDist.Name = "m_cbUseMaxDist";
			this.m_cbUseMaxDist.Size = new System.Drawing.Size(81, 17);
			this.m_cbUseMaxDist.TabIndex = 0;
			this.m_cbUseMaxDist.Text = "Max.Dist(m)";
			this.m_cbUseMaxDist.UseVisualStyleBackColor = true;
			// 
			// m_cbUseMinDist
			// 
			this.m_cbUseMinDist.AutoSize = true;
			this.m_cbUseMinDist.Location = new System.Drawing.Point(14, 132);
			this.m_cbUseMinDist.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUseMinDist.Name = "m_cbUseMinDist";
			this.m_cbUseMinDist.Size = new System.Drawing.Size(81, 17);
			this.m_cbUseMinDist.TabIndex = 0;
			this.m_cbUseMinDist.Text = "Min.Dist (m)";
			this.m_cbUseMinDist.UseVisualStyleBackColor = true;
			// 
			// m_cbUseGap
			// 
			this.m_cbUseGap.AutoSize = true;
			this.m_cbUseGap.Location = new System.Drawing.Point(14, 109);
			this.m_cbUseGap.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUseGap.Name = "m_cbUseGap";
			this.m_cbUseGap.Size = new System.Drawing.Size(71, 17);
			this.m_cbUseGap.TabIndex = 0;
			this.m_cbUseGap.Text = "Gap (min)";
			this.m_cbUseGap.UseVisualStyleBackColor = true;
			// 
			// m_cbUseIncAngle
			// 
			this.m_cbUseIncAngle.AutoSize = true;
			this.m_cbUseIncAngle.Location = new System.Drawing.Point(14, 86);
			this.m_cbUseIncAngle.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUseIncAngle.Name = "m_cbUseIncAngle";
			this.m_cbUseIncAngle.Size = new System.Drawing.Size(130, 17);
			this.m_cbUseIncAngle.TabIndex = 0;
			this.m_cbUseIncAngle.Text = "Incidence Angle (deg)";
			this.m_cbUseIncAngle.UseVisualStyleBackColor = true;
			// 
			// m_cbUseMaxIntensity
			// 
			this.m_cbUseMaxIntensity.AutoSize = true;
			this.m_cbUseMaxIntensity.Location = new System.Drawing.Point(14, 40);
			this.m_cbUseMaxIntensity.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUseMaxIntensity.Name = "m_cbUseMaxIntensity";
			this.m_cbUseMaxIntensity.Size = new System.Drawing.Size(88, 17);
			this.m_cbUseMaxIntensity.TabIndex = 0;
			this.m_cbUseMaxIntensity.Text = "Max.Intensity";
			this.m_cbUseMaxIntensity.UseVisualStyleBackColor = true;
			// 
			// m_cbUseSmallAreas
			// 
			this.m_cbUseSmallAreas.AutoSize = true;
			this.m_cbUseSmallAreas.Checked = true;
			this.m_cbUseSmallAreas.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_cbUseSmallAreas.Location = new System.Drawing.Point(14, 63);
			this.m_cbUseSmallAreas.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUseSmallAreas.Name = "m_cbUseSmallAreas";
			this.m_cbUseSmallAreas.Size = new System.Drawing.Size(117, 17);
			this.m_cbUseSmallAreas.TabIndex = 0;
			this.m_cbUseSmallAreas.Text = "Small areas (min^2)";
			this.m_cbUseSmallAreas.UseVisualStyleBackColor = true;
			// 
			// m_cbUseMinIntensity
			// 
			this.m_cbUseMinIntensity.AutoSize = true;
			this.m_cbUseMinIntensity.Checked = true;
			this.m_cbUseMinIntensity.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_cbUseMinIntensity.Location = new System.Drawing.Point(14, 16);
			this.m_cbUseMinIntensity.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUseMinIntensity.Name = "m_cbUseMinIntensity";
			this.m_cbUseMinIntensity.Size = new System.Drawing.Size(85, 17);
			this.m_cbUseMinIntensity.TabIndex = 0;
			this.m_cbUseMinIntensity.Text = "Min.Intensity";
			this.m_cbUseMinIntensity.UseVisualStyleBackColor = true;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.m_nudSSize);
			this.tabPage1.Controls.Add(this.label17);
			this.tabPage1.Controls.Add(this.label30);
			this.tabPage1.Controls.Add(this.m_nudMinDist);
			this.tabPage1.Controls.Add(this.label28);
			this.tabPage1.Controls.Add(this.m_nudMaxDist);
			this.tabPage1.Controls.Add(this.label26);
			this.tabPage1.Controls.Add(this.m_nudThreshold);
			this.tabPage1.Controls.Add(this.label25);
			this.tabPage1.Controls.Add(this.m_cbCircular);
			this.tabPage1.Controls.Add(this.groupBox4);
			this.tabPage1.Controls.Add(this.label29);
			this.tabPage1.Controls.Add(this.label27);
			this.tabPage1.Controls.Add(this.label22);
			this.tabPage1.Controls.Add(this.m_cbSpherical);
			this.tabPage1.Controls.Add(this.label20);
			this.tabPage1.Controls.Add(this.m_cbRectangular);
			this.tabPage1.Controls.Add(this.m_nudSphQual);
			this.tabPage1.Controls.Add(this.m_nudRectQual);
			this.tabPage1.Controls.Add(this.m_udMaxRad);
			this.tabPage1.Controls.Add(this.label9);
			this.tabPage1.Controls.Add(this.m_cbSearchMarkers);
			this.tabPage1.Controls.Add(this.label15);
			this.tabPage1.Controls.Add(this.label5);
			this.tabPage1.Controls.Add(this.label21);
			this.tabPage1.Controls.Add(this.m_cmbMarkersFormat);
			this.tabPage1.Controls.Add(this.m_udMarkersMaxNumber);
			this.tabPage1.Controls.Add(this.label19);
			this.tabPage1.Controls.Add(this.label14);
			this.tabPage1.Controls.Add(this.m_udMinRad);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Margin = new System.Windows.Forms.Padding(4);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(335, 436);
			this.tabPage1.TabIndex = 2;
			this.tabPage1.Text = "Markers";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// m_nudSSize
			// 
			this.m_nudSSize.DecimalPlaces = 1;
			this.m_nudSSize.Location = new System.Drawing.Point(207, 232);
			this.m_nudSSize.Maximum = new decimal(new int[] { 45, 0, 0, 0 });
			this.m_nudSSize.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
			this.m_nudSSize.Name = "m_nudSSize";
			this.m_nudSSize.Size = new System.Drawing.Size(75, 20);
			this.m_nudSSize.TabIndex = 46;
			this.m_nudSSize.Value = new decimal(new int[] { 300, 0, 0, 131072 });
			// 
			// label17
			// 
			this.label17.AutoSize = true;
			this.label17.Location = new System.Drawing.Point(66, 233);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(135, 13);
			this.label17.TabIndex = 47;
			this.label17.Text = "Area size for marker search";
			// 
			// label30
			// 
			this.label30.AutoSize = true;
			this.label30.Location = new System.Drawing.Point(288, 239);
			this.label30.Name = "label30";
			this.label30.Size = new System.Drawing.Size(25, 13);
			this.label30.TabIndex = 45;
			this.label30.Text = "deg";
			// 
			// m_nudMinDist
			// 
			this.m_nudMinDist.Location = new System.Drawing.Point(207, 209);
			this.m_nudMinDist.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
			this.m_nudMinDist.Name = "m_nudMinDist";
			this.m_nudMinDist.Size = new System.Drawing.Size(75, 20);
			this.m_nudMinDist.TabIndex = 43;
			// 
			// label28
			// 
			this.label28.AutoSize = true;
			this.label28.Location = new System.Drawing.Point(109, 210);
			this.label28.Name = "label28";
			this.label28.Size = new System.Drawing.Size(45, 13);
			this.label28.TabIndex = 44;
			this.label28.Text = "Min Dist";
			// 
			// m_nudMaxDist
			// 
			this.m_nudMaxDist.Location = new System.Drawing.Point(207, 186);
			this.m_nudMaxDist.Margin = new System.Windows.Forms.Padding(4);
			this.m_nudMaxDist.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
			this.m_nudMaxDist.Minimum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.m_nudMaxDist.Name = "m_nudMaxDist";
			this.m_nudMaxDist.Size = new System.Drawing.Size(75, 20);
			this.m_nudMaxDist.TabIndex = 41;
			this.m_nudMaxDist.Value = new decimal(new int[] { 100000, 0, 0, 0 });
			// 
			// label26
			// 
			this.label26.AutoSize = true;
			this.label26.Location = new System.Drawing.Point(109, 187);
			this.label26.Name = "label26";
			this.label26.Size = new System.Drawing.Size(48, 13);
			this.label26.TabIndex = 42;
			this.label26.Text = "Max Dist";
			// 
			// m_nudThreshold
			// 
			this.m_nudThreshold.Increment = new decimal(new int[] { 100, 0, 0, 0 });
			this.m_nudThreshold.Location = new System.Drawing.Point(207, 163);
			this.m_nudThreshold.Margin = new System.Windows.Forms.Padding(4);
			this.m_nudThreshold.Maximum = new decimal(new int[] { 20000, 0, 0, 0 });
			this.m_nudThreshold.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.m_nudThreshold.Name = "m_nudThreshold";
			this.m_nudThreshold.Size = new System.Drawing.Size(75, 20);
			this.m_nudThreshold.TabIndex = 39;
			this.m_nudThreshold.Value = new decimal(new int[] { 1000, 0, 0, 0 });
			// 
			// label25
			// 
			this.label25.AutoSize = true;
			this.label25.Location = new System.Drawing.Point(109, 164);
			this.label25.Name = "label25";
			this.label25.Size = new System.Drawing.Size(96, 13);
			this.label25.TabIndex = 40;
			this.label25.Text = "Circ.Qualthreshold.";
			// 
			// m_cbCircular
			// 
			this.m_cbCircular.AutoSize = true;
			this.m_cbCircular.Location = new System.Drawing.Point(12, 120);
			this.m_cbCircular.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbCircular.Name = "m_cbCircular";
			this.m_cbCircular.Size = new System.Drawing.Size(61, 17);
			this.m_cbCircular.TabIndex = 38;
			this.m_cbCircular.Text = "Circular";
			this.m_cbCircular.UseVisualStyleBackColor = true;
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.m_cbUnmatched);
			this.groupBox4.Controls.Add(this.m_cbUseBaseEx);
			this.groupBox4.Controls.Add(this.m_btnAskBaseEx);
			this.groupBox4.Controls.Add(this.m_tbBaseExName);
			this.groupBox4.Controls.Add(this.m_cbUseOldTraFiles);
			this.groupBox4.Controls.Add(this.m_cbUseBase);
			this.groupBox4.Controls.Add(this.label4);
			this.groupBox4.Controls.Add(this.m_cmbBaseUnits);
			this.groupBox4.Controls.Add(this.m_btnAskBase);
			this.groupBox4.Controls.Add(this.m_tbBaseName);
			this.groupBox4.Location = new System.Drawing.Point(12, 263);
			this.groupBox4.Margin = new System.Windows.Forms.Padding(4);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Padding = new System.Windows.Forms.Padding(4);
			this.groupBox4.Size = new System.Drawing.Size(308, 166);
			this.groupBox4.TabIndex = 37;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Cloud Export";
			// 
			// m_cbUnmatched
			// 
			this.m_cbUnmatched.AutoSize = true;
			this.m_cbUnmatched.Location = new System.Drawing.Point(9, 107);
			this.m_cbUnmatched.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUnmatched.Name = "m_cbUnmatched";
			this.m_cbUnmatched.Size = new System.Drawing.Size(223, 17);
			this.m_cbUnmatched.TabIndex = 41;
			this.m_cbUnmatched.Text = "Put unmatched markers information in csv";
			this.m_cbUnmatched.UseVisualStyleBackColor = true;
			// 
			// m_cbUseBaseEx
			// 
			this.m_cbUseBaseEx.AutoSize = true;
			this.m_cbUseBaseEx.Location = new System.Drawing.Point(9, 59);
			this.m_cbUseBaseEx.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUseBaseEx.Name = "m_cbUseBaseEx";
			this.m_cbUseBaseEx.Size = new System.Drawing.Size(117, 17);
			this.m_cbUseBaseEx.TabIndex = 38;
			this.m_cbUseBaseEx.Text = "Use optional  base:";
			this.m_cbUseBaseEx.UseVisualStyleBackColor = true;
			// 
			// m_btnAskBaseEx
			// 
			this.m_btnAskBaseEx.Location = new System.Drawing.Point(250, 55);
			this.m_btnAskBaseEx.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnAskBaseEx.Name = "m_btnAskBaseEx";
			this.m_btnAskBaseEx.Size = new System.Drawing.Size(35, 23);
			this.m_btnAskBaseEx.TabIndex = 40;
			this.m_btnAskBaseEx.Text = "...";
			this.m_btnAskBaseEx.UseVisualStyleBackColor = true;
			this.m_btnAskBaseEx.Click += new System.EventHandler(this.m_btnAskBaseEx_Click);
			// 
			// m_tbBaseExName
			// 
			this.m_tbBaseExName.Location = new System.Drawing.Point(127, 58);
			this.m_tbBaseExName.Margin = new System.Windows.Forms.Padding(4);
			this.m_tbBaseExName.Name = "m_tbBaseExName";
			this.m_tbBaseExName.Size = new System.Drawing.Size(116, 20);
			this.m_tbBaseExName.TabIndex = 39;
			// 
			// m_cbUseOldTraFiles
			// 
			this.m_cbUseOldTraFiles.AutoSize = true;
			this.m_cbUseOldTraFiles.Location = new System.Drawing.Point(9, 84);
			this.m_cbUseOldTraFiles.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUseOldTraFiles.Name = "m_cbUseOldTraFiles";
			this.m_cbUseOldTraFiles.Size = new System.Drawing.Size(199, 17);
			this.m_cbUseOldTraFiles.TabIndex = 37;
			this.m_cbUseOldTraFiles.Text = "Don't Delete old Transformation Files";
			this.m_cbUseOldTraFiles.UseVisualStyleBackColor = true;
			// 
			// m_cbUseBase
			// 
			this.m_cbUseBase.AutoSize = true;
			this.m_cbUseBase.Location = new System.Drawing.Point(9, 29);
			this.m_cbUseBase.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUseBase.Name = "m_cbUseBase";
			this.m_cbUseBase.Size = new System.Drawing.Size(92, 17);
			this.m_cbUseBase.TabIndex = 33;
			this.m_cbUseBase.Text = "Align by base:";
			this.m_cbUseBase.UseVisualStyleBackColor = true;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(9, 137);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(61, 13);
			this.label4.TabIndex = 36;
			this.label4.Text = "Base Units:";
			// 
			// m_cmbBaseUnits
			// 
			this.m_cmbBaseUnits.FormattingEnabled = true;
			this.m_cmbBaseUnits.Items.AddRange(new object[] {
			"auto",
			"µm",
			"um",
			"mm",
			"cm",
			"in",
			"ft",
			"m"});
			this.m_cmbBaseUnits.Location = new System.Drawing.Point(99, 134);
			this.m_cmbBaseUnits.Margin = new System.Windows.Forms.Padding(4);
			this.m_cmbBaseUnits.Name = "m_cmbBaseUnits";
			this.m_cmbBaseUnits.Size = new System.Drawing.Size(51, 21);
			this.m_cmbBaseUnits.TabIndex = 31;
			this.m_cmbBaseUnits.Text = "auto";
			// 
			// m_btnAskBase
			// 
			this.m_btnAskBase.Location = new System.Drawing.Point(250, 21);
			this.m_btnAskBase.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnAskBase.Name = "m_btnAskBase";
			this.m_btnAskBase.Size = new System.Drawing.Size(35, 23);
			this.m_btnAskBase.TabIndex = 35;
			this.m_btnAskBase.Text = "...";
			this.m_btnAskBase.UseVisualStyleBackColor = true;
			this.m_btnAskBase.Click += new System.EventHandler(this.m_btnAskBase_Click);
			// 
			// m_tbBaseName
			// 
			this.m_tbBaseName.Location = new System.Drawing.Point(127, 24);
			this.m_tbBaseName.Margin = new System.Windows.Forms.Padding(4);
			this.m_tbBaseName.Name = "m_tbBaseName";
			this.m_tbBaseName.Size = new System.Drawing.Size(116, 20);
			this.m_tbBaseName.TabIndex = 34;
			// 
			// label29
			// 
			this.label29.AutoSize = true;
			this.label29.Location = new System.Drawing.Point(288, 215);
			this.label29.Name = "label29";
			this.label29.Size = new System.Drawing.Size(23, 13);
			this.label29.TabIndex = 29;
			this.label29.Text = "mm";
			// 
			// label27
			// 
			this.label27.AutoSize = true;
			this.label27.Location = new System.Drawing.Point(288, 192);
			this.label27.Name = "label27";
			this.label27.Size = new System.Drawing.Size(23, 13);
			this.label27.TabIndex = 29;
			this.label27.Text = "mm";
			// 
			// label22
			// 
			this.label22.AutoSize = true;
			this.label22.Location = new System.Drawing.Point(288, 98);
			this.label22.Name = "label22";
			this.label22.Size = new System.Drawing.Size(23, 13);
			this.label22.TabIndex = 29;
			this.label22.Text = "mm";
			// 
			// m_cbSpherical
			// 
			this.m_cbSpherical.AutoSize = true;
			this.m_cbSpherical.Location = new System.Drawing.Point(12, 97);
			this.m_cbSpherical.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbSpherical.Name = "m_cbSpherical";
			this.m_cbSpherical.Size = new System.Drawing.Size(70, 17);
			this.m_cbSpherical.TabIndex = 30;
			this.m_cbSpherical.Text = "Spherical";
			this.m_cbSpherical.UseVisualStyleBackColor = true;
			this.m_cbSpherical.CheckedChanged += new System.EventHandler(this.m_rbRectMarkers_CheckedChanged);
			// 
			// label20
			// 
			this.label20.AutoSize = true;
			this.label20.Location = new System.Drawing.Point(288, 76);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(23, 13);
			this.label20.TabIndex = 29;
			this.label20.Text = "mm";
			// 
			// m_cbRectangular
			// 
			this.m_cbRectangular.AutoSize = true;
			this.m_cbRectangular.Checked = true;
			this.m_cbRectangular.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_cbRectangular.Location = new System.Drawing.Point(12, 75);
			this.m_cbRectangular.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbRectangular.Name = "m_cbRectangular";
			this.m_cbRectangular.Size = new System.Drawing.Size(84, 17);
			this.m_cbRectangular.TabIndex = 30;
			this.m_cbRectangular.Text = "Rectangular";
			this.m_cbRectangular.UseVisualStyleBackColor = true;
			// 
			// m_nudSphQual
			// 
			this.m_nudSphQual.DecimalPlaces = 3;
			this.m_nudSphQual.Location = new System.Drawing.Point(207, 140);
			this.m_nudSphQual.Margin = new System.Windows.Forms.Padding(4);
			this.m_nudSphQual.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.m_nudSphQual.Minimum = new decimal(new int[] { 1, 0, 0, 196608 });
			this.m_nudSphQual.Name = "m_nudSphQual";
			this.m_nudSphQual.Size = new System.Drawing.Size(75, 20);
			this.m_nudSphQual.TabIndex = 27;
			this.m_nudSphQual.Value = new decimal(new int[] { 1, 0, 0, 65536 });
			// 
			// m_nudRectQual
			// 
			this.m_nudRectQual.DecimalPlaces = 3;
			this.m_nudRectQual.Location = new System.Drawing.Point(207, 117);
			this.m_nudRectQual.Margin = new System.Windows.Forms.Padding(4);
			this.m_nudRectQual.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.m_nudRectQual.Minimum = new decimal(new int[] { 1, 0, 0, 196608 });
			this.m_nudRectQual.Name = "m_nudRectQual";
			this.m_nudRectQual.Size = new System.Drawing.Size(75, 20);
			this.m_nudRectQual.TabIndex = 27;
			this.m_nudRectQual.Value = new decimal(new int[] { 66, 0, 0, 131072 });
			// 
			// m_udMaxRad
			// 
			this.m_udMaxRad.DecimalPlaces = 3;
			this.m_udMaxRad.Location = new System.Drawing.Point(207, 94);
			this.m_udMaxRad.Margin = new System.Windows.Forms.Padding(4);
			this.m_udMaxRad.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.m_udMaxRad.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.m_udMaxRad.Name = "m_udMaxRad";
			this.m_udMaxRad.Size = new System.Drawing.Size(75, 20);
			this.m_udMaxRad.TabIndex = 27;
			this.m_udMaxRad.Value = new decimal(new int[] { 250, 0, 0, 0 });
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(153, 16);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(77, 13);
			this.label9.TabIndex = 20;
			this.label9.Text = "Output Format:";
			// 
			// m_cbSearchMarkers
			// 
			this.m_cbSearchMarkers.AutoSize = true;
			this.m_cbSearchMarkers.Location = new System.Drawing.Point(12, 15);
			this.m_cbSearchMarkers.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbSearchMarkers.Name = "m_cbSearchMarkers";
			this.m_cbSearchMarkers.Size = new System.Drawing.Size(101, 17);
			this.m_cbSearchMarkers.TabIndex = 19;
			this.m_cbSearchMarkers.Text = "Search Markers";
			this.m_cbSearchMarkers.UseVisualStyleBackColor = true;
			// 
			// label15
			// 
			this.label15.AutoSize = true;
			this.label15.Location = new System.Drawing.Point(109, 141);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(54, 13);
			this.label15.TabIndex = 28;
			this.label15.Text = "Sph.Qual.";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(109, 118);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(58, 13);
			this.label5.TabIndex = 28;
			this.label5.Text = "Rect.Qual.";
			// 
			// label21
			// 
			this.label21.AutoSize = true;
			this.label21.Location = new System.Drawing.Point(109, 95);
			this.label21.Name = "label21";
			this.label21.Size = new System.Drawing.Size(66, 13);
			this.label21.TabIndex = 28;
			this.label21.Text = "Max.Radius:";
			// 
			// m_cmbMarkersFormat
			// 
			this.m_cmbMarkersFormat.FormattingEnabled = true;
			this.m_cmbMarkersFormat.Items.AddRange(new object[] {
			"txt",
			"mrk",
			"xyz"});
			this.m_cmbMarkersFormat.Location = new System.Drawing.Point(236, 11);
			this.m_cmbMarkersFormat.Margin = new System.Windows.Forms.Padding(4);
			this.m_cmbMarkersFormat.Name = "m_cmbMarkersFormat";
			this.m_cmbMarkersFormat.Size = new System.Drawing.Size(46, 21);
			this.m_cmbMarkersFormat.TabIndex = 21;
			this.m_cmbMarkersFormat.Text = "txt";
			// 
			// m_udMarkersMaxNumber
			// 
			this.m_udMarkersMaxNumber.Location = new System.Drawing.Point(135, 41);
			this.m_udMarkersMaxNumber.Margin = new System.Windows.Forms.Padding(4);
			this.m_udMarkersMaxNumber.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.m_udMarkersMaxNumber.Minimum = new decimal(new int[] { 3, 0, 0, 0 });
			this.m_udMarkersMaxNumber.Name = "m_udMarkersMaxNumber";
			this.m_udMarkersMaxNumber.Size = new System.Drawing.Size(57, 20);
			this.m_udMarkersMaxNumber.TabIndex = 24;
			this.m_udMarkersMaxNumber.Value = new decimal(new int[] { 32, 0, 0, 0 });
			// 
			// label19
			// 
			this.label19.AutoSize = true;
			this.label19.Location = new System.Drawing.Point(109, 72);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(63, 13);
			this.label19.TabIndex = 28;
			this.label19.Text = "Min.Radius:";
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.Location = new System.Drawing.Point(9, 43);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(120, 13);
			this.label14.TabIndex = 23;
			this.label14.Text = "Max.Number of Markers";
			// 
			// m_udMinRad
			// 
			this.m_udMinRad.DecimalPlaces = 3;
			this.m_udMinRad.Location = new System.Drawing.Point(207, 71);
			this.m_udMinRad.Margin = new System.Windows.Forms.Padding(4);
			this.m_udMinRad.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.m_udMinRad.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.m_udMinRad.Name = "m_udMinRad";
			this.m_udMinRad.Size = new System.Drawing.Size(75, 20);
			this.m_udMinRad.TabIndex = 27;
			this.m_udMinRad.Value = new decimal(new int[] { 15, 0, 0, 0 });
			// 
			// m_btnPreAlign
			// 
			this.m_btnPreAlign.Location = new System.Drawing.Point(187, 415);
			this.m_btnPreAlign.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnPreAlign.Name = "m_btnPreAlign";
			this.m_btnPreAlign.Size = new System.Drawing.Size(97, 40);
			this.m_btnPreAlign.TabIndex = 38;
			this.m_btnPreAlign.Text = "Pre-Align Scans";
			this.m_btnPreAlign.UseVisualStyleBackColor = true;
			this.m_btnPreAlign.Click += new System.EventHandler(this.m_btnPreAlign_Click);
			// 
			// m_btnPostAlign
			// 
			this.m_btnPostAlign.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.m_btnPostAlign.Location = new System.Drawing.Point(187, 462);
			this.m_btnPostAlign.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnPostAlign.Name = "m_btnPostAlign";
			this.m_btnPostAlign.Size = new System.Drawing.Size(100, 39);
			this.m_btnPostAlign.TabIndex = 40;
			this.m_btnPostAlign.Text = "Export Aligned Clouds";
			this.m_btnPostAlign.UseVisualStyleBackColor = true;
			this.m_btnPostAlign.Click += new System.EventHandler(this.m_btnPostAlign_Click);
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.m_cbUseSector);
			this.tabPage2.Controls.Add(this.groupBox2);
			this.tabPage2.Controls.Add(this.m_udTop);
			this.tabPage2.Controls.Add(this.m_udRight);
			this.tabPage2.Controls.Add(this.m_udBottom);
			this.tabPage2.Controls.Add(this.m_udLeft);
			this.tabPage2.Controls.Add(this.label13);
			this.tabPage2.Controls.Add(this.label11);
			this.tabPage2.Controls.Add(this.label12);
			this.tabPage2.Controls.Add(this.label10);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Margin = new System.Windows.Forms.Padding(4);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(4);
			this.tabPage2.Size = new System.Drawing.Size(335, 436);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Sector";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// m_cbUseSector
			// 
			this.m_cbUseSector.AutoSize = true;
			this.m_cbUseSector.Location = new System.Drawing.Point(11, 16);
			this.m_cbUseSector.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUseSector.Name = "m_cbUseSector";
			this.m_cbUseSector.Size = new System.Drawing.Size(79, 17);
			this.m_cbUseSector.TabIndex = 23;
			this.m_cbUseSector.Text = "Use Sector";
			this.m_cbUseSector.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.m_rbBoth);
			this.groupBox2.Controls.Add(this.m_rbBack);
			this.groupBox2.Controls.Add(this.m_rbFront);
			this.groupBox2.Location = new System.Drawing.Point(176, 42);
			this.groupBox2.Margin = new System.Windows.Forms.Padding(4);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Padding = new System.Windows.Forms.Padding(4);
			this.groupBox2.Size = new System.Drawing.Size(75, 91);
			this.groupBox2.TabIndex = 6;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Side(s)";
			// 
			// m_rbBoth
			// 
			this.m_rbBoth.AutoSize = true;
			this.m_rbBoth.Checked = true;
			this.m_rbBoth.Location = new System.Drawing.Point(7, 65);
			this.m_rbBoth.Margin = new System.Windows.Forms.Padding(4);
			this.m_rbBoth.Name = "m_rbBoth";
			this.m_rbBoth.Size = new System.Drawing.Size(47, 17);
			this.m_rbBoth.TabIndex = 0;
			this.m_rbBoth.TabStop = true;
			this.m_rbBoth.Text = "Both";
			this.m_rbBoth.UseVisualStyleBackColor = true;
			// 
			// m_rbBack
			// 
			this.m_rbBack.AutoSize = true;
			this.m_rbBack.Location = new System.Drawing.Point(7, 43);
			this.m_rbBack.Margin = new System.Windows.Forms.Padding(4);
			this.m_rbBack.Name = "m_rbBack";
			this.m_rbBack.Size = new System.Drawing.Size(50, 17);
			this.m_rbBack.TabIndex = 0;
			this.m_rbBack.Text = "Back";
			this.m_rbBack.UseVisualStyleBackColor = true;
			// 
			// m_rbFront
			// 
			this.m_rbFront.AutoSize = true;
			this.m_rbFront.Location = new System.Drawing.Point(7, 20);
			this.m_rbFront.Margin = new System.Windows.Forms.Padding(4);
			this.m_rbFront.Name = "m_rbFront";
			this.m_rbFront.Size = new System.Drawing.Size(49, 17);
			this.m_rbFront.TabIndex = 0;
			this.m_rbFront.Text = "Front";
			this.m_rbFront.UseVisualStyleBackColor = true;
			// 
			// m_udTop
			// 
			this.m_udTop.DecimalPlaces = 2;
			this.m_udTop.Location = new System.Drawing.Point(94, 120);
			this.m_udTop.Margin = new System.Windows.Forms.Padding(4);
			this.m_udTop.Maximum = new decimal(new int[] { 180, 0, 0, 0 });
			this.m_udTop.Name = "m_udTop";
			this.m_udTop.Size = new System.Drawing.Size(63, 20);
			this.m_udTop.TabIndex = 5;
			this.m_udTop.Value = new decimal(new int[] { 180, 0, 0, 0 });
			// 
			// m_udRight
			// 
			this.m_udRight.DecimalPlaces = 2;
			this.m_udRight.Location = new System.Drawing.Point(94, 73);
			this.m_udRight.Margin = new System.Windows.Forms.Padding(4);
			this.m_udRight.Maximum = new decimal(new int[] { 720, 0, 0, 0 });
			this.m_udRight.Minimum = new decimal(new int[] { 360, 0, 0, -2147483648 });
			this.m_udRight.Name = "m_udRight";
			this.m_udRight.Size = new System.Drawing.Size(63, 20);
			this.m_udRight.TabIndex = 5;
			this.m_udRight.Value = new decimal(new int[] { 185, 0, 0, 0 });
			// 
			// m_udBottom
			// 
			this.m_udBottom.DecimalPlaces = 2;
			this.m_udBottom.Location = new System.Drawing.Point(94, 98);
			this.m_udBottom.Margin = new System.Windows.Forms.Padding(4);
			this.m_udBottom.Maximum = new decimal(new int[] { 180, 0, 0, 0 });
			this.m_udBottom.Name = "m_udBottom";
			this.m_udBottom.Size = new System.Drawing.Size(63, 20);
			this.m_udBottom.TabIndex = 5;
			this.m_udBottom.Value = new decimal(new int[] { 45, 0, 0, 0 });
			// 
			// m_udLeft
			// 
			this.m_udLeft.DecimalPlaces = 2;
			this.m_udLeft.Location = new System.Drawing.Point(94, 47);
			this.m_udLeft.Margin = new System.Windows.Forms.Padding(4);
			this.m_udLeft.Maximum = new decimal(new int[] { 360, 0, 0, 0 });
			this.m_udLeft.Minimum = new decimal(new int[] { 360, 0, 0, -2147483648 });
			this.m_udLeft.Name = "m_udLeft";
			this.m_udLeft.Size = new System.Drawing.Size(63, 20);
			this.m_udLeft.TabIndex = 5;
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(8, 120);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(65, 13);
			this.label13.TabIndex = 4;
			this.label13.Text = "Top (0-180):";
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(8, 75);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(29, 13);
			this.label11.TabIndex = 4;
			this.label11.Text = "End:";
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(8, 98);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(79, 13);
			this.label12.TabIndex = 4;
			this.label12.Text = "Bottom (0-180):";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(8, 49);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(32, 13);
			this.label10.TabIndex = 4;
			this.label10.Text = "Start:";
			// 
			// m_ExportPage
			// 
			this.m_ExportPage.Controls.Add(this.label18);
			this.m_ExportPage.Controls.Add(this.m_udNormAmpPercent);
			this.m_ExportPage.Controls.Add(this.m_cbNormAmp);
			this.m_ExportPage.Controls.Add(this.m_AdjAmp);
			this.m_ExportPage.Controls.Add(this.m_cbSphImage);
			this.m_ExportPage.Controls.Add(this.m_cmbImgFormat);
			this.m_ExportPage.Controls.Add(this.label8);
			this.m_ExportPage.Controls.Add(this.m_cbSaveImage);
			this.m_ExportPage.Controls.Add(this.m_ud2DRes);
			this.m_ExportPage.Controls.Add(this.label7);
			this.m_ExportPage.Controls.Add(this.m_udDensity);
			this.m_ExportPage.Controls.Add(this.label6);
			this.m_ExportPage.Controls.Add(this.groupBox1);
			this.m_ExportPage.Controls.Add(this.m_cbUniformResol);
			this.m_ExportPage.Controls.Add(this.m_cbUseTraFiles);
			this.m_ExportPage.Controls.Add(this.m_cbAltCoord);
			this.m_ExportPage.Controls.Add(this.m_cbAbsPan);
			this.m_ExportPage.Controls.Add(this.m_cbUseTilt);
			this.m_ExportPage.Controls.Add(this.m_cbZUp);
			this.m_ExportPage.Controls.Add(this.m_cmbUnits);
			this.m_ExportPage.Controls.Add(this.label3);
			this.m_ExportPage.Controls.Add(this.label2);
			this.m_ExportPage.Controls.Add(this.m_cmbOutFormat);
			this.m_ExportPage.Controls.Add(this.m_cbPointCloud);
			this.m_ExportPage.Location = new System.Drawing.Point(4, 22);
			this.m_ExportPage.Margin = new System.Windows.Forms.Padding(4);
			this.m_ExportPage.Name = "m_ExportPage";
			this.m_ExportPage.Padding = new System.Windows.Forms.Padding(4);
			this.m_ExportPage.Size = new System.Drawing.Size(335, 436);
			this.m_ExportPage.TabIndex = 0;
			this.m_ExportPage.Text = "Export";
			this.m_ExportPage.UseVisualStyleBackColor = true;
			// 
			// label18
			// 
			this.label18.AutoSize = true;
			this.label18.Location = new System.Drawing.Point(205, 272);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(15, 13);
			this.label18.TabIndex = 24;
			this.label18.Text = "%";
			// 
			// m_udNormAmpPercent
			// 
			this.m_udNormAmpPercent.DecimalPlaces = 1;
			this.m_udNormAmpPercent.Location = new System.Drawing.Point(147, 272);
			this.m_udNormAmpPercent.Margin = new System.Windows.Forms.Padding(4);
			this.m_udNormAmpPercent.Name = "m_udNormAmpPercent";
			this.m_udNormAmpPercent.Size = new System.Drawing.Size(51, 20);
			this.m_udNormAmpPercent.TabIndex = 23;
			// 
			// m_cbNormAmp
			// 
			this.m_cbNormAmp.AutoSize = true;
			this.m_cbNormAmp.Location = new System.Drawing.Point(19, 272);
			this.m_cbNormAmp.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbNormAmp.Name = "m_cbNormAmp";
			this.m_cbNormAmp.Size = new System.Drawing.Size(121, 17);
			this.m_cbNormAmp.TabIndex = 22;
			this.m_cbNormAmp.Text = "Adjust Brightness by";
			this.m_cbNormAmp.UseVisualStyleBackColor = true;
			// 
			// m_AdjAmp
			// 
			this.m_AdjAmp.AutoSize = true;
			this.m_AdjAmp.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.m_AdjAmp.Location = new System.Drawing.Point(137, 172);
			this.m_AdjAmp.Margin = new System.Windows.Forms.Padding(4);
			this.m_AdjAmp.Name = "m_AdjAmp";
			this.m_AdjAmp.Size = new System.Drawing.Size(97, 17);
			this.m_AdjAmp.TabIndex = 21;
			this.m_AdjAmp.Text = "Adjust Intensity";
			this.m_AdjAmp.UseVisualStyleBackColor = true;
			// 
			// m_cbSphImage
			// 
			this.m_cbSphImage.AutoSize = true;
			this.m_cbSphImage.Location = new System.Drawing.Point(19, 361);
			this.m_cbSphImage.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbSphImage.Name = "m_cbSphImage";
			this.m_cbSphImage.Size = new System.Drawing.Size(102, 17);
			this.m_cbSphImage.TabIndex = 20;
			this.m_cbSphImage.Text = "Spherical Image";
			this.m_cbSphImage.UseVisualStyleBackColor = true;
			// 
			// m_cmbImgFormat
			// 
			this.m_cmbImgFormat.FormattingEnabled = true;
			this.m_cmbImgFormat.Items.AddRange(new object[] {
			"jpg",
			"png",
			"bmp"});
			this.m_cmbImgFormat.Location = new System.Drawing.Point(197, 335);
			this.m_cmbImgFormat.Margin = new System.Windows.Forms.Padding(4);
			this.m_cmbImgFormat.Name = "m_cmbImgFormat";
			this.m_cmbImgFormat.Size = new System.Drawing.Size(69, 21);
			this.m_cmbImgFormat.TabIndex = 19;
			this.m_cmbImgFormat.Text = "jpg";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(131, 338);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(42, 13);
			this.label8.TabIndex = 18;
			this.label8.Text = "Format:";
			// 
			// m_cbSaveImage
			// 
			this.m_cbSaveImage.AutoSize = true;
			this.m_cbSaveImage.Location = new System.Drawing.Point(19, 338);
			this.m_cbSaveImage.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbSaveImage.Name = "m_cbSaveImage";
			this.m_cbSaveImage.Size = new System.Drawing.Size(83, 17);
			this.m_cbSaveImage.TabIndex = 17;
			this.m_cbSaveImage.Text = "Save Image";
			this.m_cbSaveImage.UseVisualStyleBackColor = true;
			// 
			// m_ud2DRes
			// 
			this.m_ud2DRes.DecimalPlaces = 1;
			this.m_ud2DRes.Location = new System.Drawing.Point(133, 309);
			this.m_ud2DRes.Margin = new System.Windows.Forms.Padding(4);
			this.m_ud2DRes.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.m_ud2DRes.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.m_ud2DRes.Name = "m_ud2DRes";
			this.m_ud2DRes.Size = new System.Drawing.Size(45, 20);
			this.m_ud2DRes.TabIndex = 16;
			this.m_ud2DRes.Value = new decimal(new int[] { 20, 0, 0, 0 });
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(16, 311);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(105, 13);
			this.label7.TabIndex = 15;
			this.label7.Text = "2D Resolution (PPD)";
			// 
			// m_udDensity
			// 
			this.m_udDensity.DecimalPlaces = 1;
			this.m_udDensity.Location = new System.Drawing.Point(223, 73);
			this.m_udDensity.Margin = new System.Windows.Forms.Padding(4);
			this.m_udDensity.Name = "m_udDensity";
			this.m_udDensity.Size = new System.Drawing.Size(52, 20);
			this.m_udDensity.TabIndex = 14;
			this.m_udDensity.Value = new decimal(new int[] { 100, 0, 0, 0 });
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(134, 75);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(59, 13);
			this.label6.TabIndex = 13;
			this.label6.Text = "Density (%)";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.m_rb2DGrid);
			this.groupBox1.Controls.Add(this.m_rb1DGrid);
			this.groupBox1.Controls.Add(this.m_rbNone);
			this.groupBox1.Location = new System.Drawing.Point(18, 172);
			this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
			this.groupBox1.Size = new System.Drawing.Size(109, 93);
			this.groupBox1.TabIndex = 8;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Points alignment";
			// 
			// m_rb2DGrid
			// 
			this.m_rb2DGrid.AutoSize = true;
			this.m_rb2DGrid.Enabled = false;
			this.m_rb2DGrid.Location = new System.Drawing.Point(7, 68);
			this.m_rb2DGrid.Margin = new System.Windows.Forms.Padding(4);
			this.m_rb2DGrid.Name = "m_rb2DGrid";
			this.m_rb2DGrid.Size = new System.Drawing.Size(61, 17);
			this.m_rb2DGrid.TabIndex = 2;
			this.m_rb2DGrid.TabStop = true;
			this.m_rb2DGrid.Text = "2D Grid";
			this.m_rb2DGrid.UseVisualStyleBackColor = true;
			// 
			// m_rb1DGrid
			// 
			this.m_rb1DGrid.AutoSize = true;
			this.m_rb1DGrid.Location = new System.Drawing.Point(7, 44);
			this.m_rb1DGrid.Margin = new System.Windows.Forms.Padding(4);
			this.m_rb1DGrid.Name = "m_rb1DGrid";
			this.m_rb1DGrid.Size = new System.Drawing.Size(61, 17);
			this.m_rb1DGrid.TabIndex = 1;
			this.m_rb1DGrid.TabStop = true;
			this.m_rb1DGrid.Text = "1D Grid";
			this.m_rb1DGrid.UseVisualStyleBackColor = true;
			// 
			// m_rbNone
			// 
			this.m_rbNone.AutoSize = true;
			this.m_rbNone.Checked = true;
			this.m_rbNone.Location = new System.Drawing.Point(7, 20);
			this.m_rbNone.Margin = new System.Windows.Forms.Padding(4);
			this.m_rbNone.Name = "m_rbNone";
			this.m_rbNone.Size = new System.Drawing.Size(51, 17);
			this.m_rbNone.TabIndex = 0;
			this.m_rbNone.TabStop = true;
			this.m_rbNone.Text = "None";
			this.m_rbNone.UseVisualStyleBackColor = true;
			// 
			// m_cbUniformResol
			// 
			this.m_cbUniformResol.AutoSize = true;
			this.m_cbUniformResol.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.m_cbUniformResol.Location = new System.Drawing.Point(133, 97);
			this.m_cbUniformResol.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUniformResol.Name = "m_cbUniformResol";
			this.m_cbUniformResol.Size = new System.Drawing.Size(115, 17);
			this.m_cbUniformResol.TabIndex = 7;
			this.m_cbUniformResol.Text = "Uniform Resolution";
			this.m_cbUniformResol.UseVisualStyleBackColor = true;
			// 
			// m_cbUseTraFiles
			// 
			this.m_cbUseTraFiles.AutoSize = true;
			this.m_cbUseTraFiles.Location = new System.Drawing.Point(19, 143);
			this.m_cbUseTraFiles.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUseTraFiles.Name = "m_cbUseTraFiles";
			this.m_cbUseTraFiles.Size = new System.Drawing.Size(142, 17);
			this.m_cbUseTraFiles.TabIndex = 7;
			this.m_cbUseTraFiles.Text = "Use Transformation Files";
			this.m_cbUseTraFiles.UseVisualStyleBackColor = true;
			// 
			// m_cbAltCoord
			// 
			this.m_cbAltCoord.AutoSize = true;
			this.m_cbAltCoord.Location = new System.Drawing.Point(19, 120);
			this.m_cbAltCoord.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbAltCoord.Name = "m_cbAltCoord";
			this.m_cbAltCoord.Size = new System.Drawing.Size(135, 17);
			this.m_cbAltCoord.TabIndex = 7;
			this.m_cbAltCoord.Text = "Alternative Coordinates";
			this.m_cbAltCoord.UseVisualStyleBackColor = true;
			// 
			// m_cbAbsPan
			// 
			this.m_cbAbsPan.AutoSize = true;
			this.m_cbAbsPan.Location = new System.Drawing.Point(19, 97);
			this.m_cbAbsPan.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbAbsPan.Name = "m_cbAbsPan";
			this.m_cbAbsPan.Size = new System.Drawing.Size(111, 17);
			this.m_cbAbsPan.TabIndex = 7;
			this.m_cbAbsPan.Text = "Use Absolute Pan";
			this.m_cbAbsPan.UseVisualStyleBackColor = true;
			// 
			// m_cbUseTilt
			// 
			this.m_cbUseTilt.AutoSize = true;
			this.m_cbUseTilt.Location = new System.Drawing.Point(19, 74);
			this.m_cbUseTilt.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUseTilt.Name = "m_cbUseTilt";
			this.m_cbUseTilt.Size = new System.Drawing.Size(62, 17);
			this.m_cbUseTilt.TabIndex = 6;
			this.m_cbUseTilt.Text = "Use Tilt";
			this.m_cbUseTilt.UseVisualStyleBackColor = true;
			// 
			// m_cbZUp
			// 
			this.m_cbZUp.AutoSize = true;
			this.m_cbZUp.Checked = true;
			this.m_cbZUp.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_cbZUp.Location = new System.Drawing.Point(19, 50);
			this.m_cbZUp.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbZUp.Name = "m_cbZUp";
			this.m_cbZUp.Size = new System.Drawing.Size(47, 17);
			this.m_cbZUp.TabIndex = 5;
			this.m_cbZUp.Text = "ZUp";
			this.m_cbZUp.UseVisualStyleBackColor = true;
			// 
			// m_cmbUnits
			// 
			this.m_cmbUnits.FormattingEnabled = true;
			this.m_cmbUnits.Items.AddRange(new object[] {
			"µm",
			"um",
			"mm",
			"cm",
			"in",
			"ft",
			"m"});
			this.m_cmbUnits.Location = new System.Drawing.Point(223, 48);
			this.m_cmbUnits.Margin = new System.Windows.Forms.Padding(4);
			this.m_cmbUnits.Name = "m_cmbUnits";
			this.m_cmbUnits.Size = new System.Drawing.Size(52, 21);
			this.m_cmbUnits.TabIndex = 4;
			this.m_cmbUnits.Text = "m";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(134, 51);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(34, 13);
			this.label3.TabIndex = 3;
			this.label3.Text = "Units:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(134, 23);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(42, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Format:";
			// 
			// m_cmbOutFormat
			// 
			this.m_cmbOutFormat.FormattingEnabled = true;
			this.m_cmbOutFormat.Items.AddRange(new object[] {
			"ptx",
			"xyz",
			"e57",
			"btx",
			"btxv2",
			"btxv6",
			"ptb",
			"mns",
			"pts",
			"xyzt",
			"xya",
			"dxf",
			"pld",
			"tzs",
			"spt",
			"gpd",
			"msh",
			"stl",
			"obj",
			"ply",
			"dxfm",
			"las",
			"laz"});
			this.m_cmbOutFormat.Location = new System.Drawing.Point(206, 21);
			this.m_cmbOutFormat.Margin = new System.Windows.Forms.Padding(4);
			this.m_cmbOutFormat.Name = "m_cmbOutFormat";
			this.m_cmbOutFormat.Size = new System.Drawing.Size(69, 21);
			this.m_cmbOutFormat.TabIndex = 1;
			this.m_cmbOutFormat.Text = "ptx";
			// 
			// m_cbPointCloud
			// 
			this.m_cbPointCloud.AutoSize = true;
			this.m_cbPointCloud.Checked = true;
			this.m_cbPointCloud.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_cbPointCloud.Location = new System.Drawing.Point(19, 23);
			this.m_cbPointCloud.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbPointCloud.Name = "m_cbPointCloud";
			this.m_cbPointCloud.Size = new System.Drawing.Size(108, 17);
			this.m_cbPointCloud.TabIndex = 0;
			this.m_cbPointCloud.Text = "Save Point Cloud";
			this.m_cbPointCloud.UseVisualStyleBackColor = true;
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.m_ExportPage);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage5);
			this.tabControl1.Controls.Add(this.tabPage6);
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Controls.Add(this.tabPage4);
			this.tabControl1.Location = new System.Drawing.Point(425, 33);
			this.tabControl1.Margin = new System.Windows.Forms.Padding(4);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(343, 462);
			this.tabControl1.TabIndex = 2;
			// 
			// tabPage6
			// 
			this.tabPage6.Controls.Add(this.groupBox3);
			this.tabPage6.Location = new System.Drawing.Point(4, 22);
			this.tabPage6.Margin = new System.Windows.Forms.Padding(4);
			this.tabPage6.Name = "tabPage6";
			this.tabPage6.Padding = new System.Windows.Forms.Padding(4);
			this.tabPage6.Size = new System.Drawing.Size(335, 436);
			this.tabPage6.TabIndex = 6;
			this.tabPage6.Text = "Color";
			this.tabPage6.UseVisualStyleBackColor = true;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.m_grBoxCamParams);
			this.groupBox3.Controls.Add(this.m_btnImportPhotos);
			this.groupBox3.Controls.Add(this.m_udSaturation);
			this.groupBox3.Controls.Add(this.m_udContrast);
			this.groupBox3.Controls.Add(this.m_cbSaveDiffPics);
			this.groupBox3.Controls.Add(this.m_cbUseCamera);
			this.groupBox3.Controls.Add(this.m_cbImproveCameraPosition);
			this.groupBox3.Controls.Add(this.m_btnAskCameraConfig);
			this.groupBox3.Controls.Add(this.m_tbCameraConfig);
			this.groupBox3.Controls.Add(this.m_lblCam4);
			this.groupBox3.Controls.Add(this.m_lblCam3);
			this.groupBox3.Controls.Add(this.m_lblCam2);
			this.groupBox3.Controls.Add(this.m_lblCam1);
			this.groupBox3.Location = new System.Drawing.Point(6, 6);
			this.groupBox3.Margin = new System.Windows.Forms.Padding(4);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Padding = new System.Windows.Forms.Padding(4);
			this.groupBox3.Size = new System.Drawing.Size(323, 296);
			this.groupBox3.TabIndex = 26;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Apply Images";
			// 
			// m_grBoxCamParams
			// 
			this.m_grBoxCamParams.Controls.Add(this.m_rdBtnFromXML);
			this.m_grBoxCamParams.Controls.Add(this.m_rdBtnFromZENDENIX);
			this.m_grBoxCamParams.Enabled = false;
			this.m_grBoxCamParams.Location = new System.Drawing.Point(8, 98);
			this.m_grBoxCamParams.Margin = new System.Windows.Forms.Padding(4);
			this.m_grBoxCamParams.Name = "m_grBoxCamParams";
			this.m_grBoxCamParams.Padding = new System.Windows.Forms.Padding(4);
			this.m_grBoxCamParams.Size = new System.Drawing.Size(277, 54);
			this.m_grBoxCamParams.TabIndex = 7;
			this.m_grBoxCamParams.TabStop = false;
			this.m_grBoxCamParams.Text = "Get Camera Calibration";
			// 
			// m_rdBtnFromXML
			// 
			this.m_rdBtnFromXML.AutoSize = true;
			this.m_rdBtnFromXML.Checked = true;
			this.m_rdBtnFromXML.Location = new System.Drawing.Point(20, 23);
			this.m_rdBtnFromXML.Margin = new System.Windows.Forms.Padding(4);
			this.m_rdBtnFromXML.Name = "m_rdBtnFromXML";
			this.m_rdBtnFromXML.Size = new System.Drawing.Size(113, 17);
			this.m_rdBtnFromXML.TabIndex = 1;
			this.m_rdBtnFromXML.TabStop = true;
			this.m_rdBtnFromXML.Text = "From Separate File";
			this.m_rdBtnFromXML.UseVisualStyleBackColor = true;
			this.m_rdBtnFromXML.CheckedChanged += new System.EventHandler(this.m_rdBtnFromXML_CheckedChanged);
			// 
			// m_rdBtnFromZENDENIX
			// 
			this.m_rdBtnFromZENDENIX.AutoSize = true;
			this.m_rdBtnFromZENDENIX.Location = new System.Drawing.Point(181, 23);
			this.m_rdBtnFromZENDENIX.Margin = new System.Windows.Forms.Padding(4);
			this.m_rdBtnFromZENDENIX.Name = "m_rdBtnFromZENDENIX";
			this.m_rdBtnFromZENDENIX.Size = new System.Drawing.Size(74, 17);
			this.m_rdBtnFromZENDENIX.TabIndex = 0;
			this.m_rdBtnFromZENDENIX.Text = "From ZENDENIX";
			this.m_rdBtnFromZENDENIX.UseVisualStyleBackColor = true;
			// 
			// m_btnImportPhotos
			// 
			this.m_btnImportPhotos.Location = new System.Drawing.Point(150, 17);
			this.m_btnImportPhotos.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnImportPhotos.Name = "m_btnImportPhotos";
			this.m_btnImportPhotos.Size = new System.Drawing.Size(136, 36);
			this.m_btnImportPhotos.TabIndex = 3;
			this.m_btnImportPhotos.Text = "Import Photos";
			this.m_btnImportPhotos.UseVisualStyleBackColor = true;
			this.m_btnImportPhotos.Click += new System.EventHandler(this.m_btnImportPhotos_Click);
			// 
			// m_udSaturation
			// 
			this.m_udSaturation.Enabled = false;
			this.m_udSaturation.Location = new System.Drawing.Point(97, 197);
			this.m_udSaturation.Margin = new System.Windows.Forms.Padding(2);
			this.m_udSaturation.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
			this.m_udSaturation.Name = "m_udSaturation";
			this.m_udSaturation.Size = new System.Drawing.Size(55, 20);
			this.m_udSaturation.TabIndex = 5;
			this.m_udSaturation.Value = new decimal(new int[] { 100, 0, 0, 0 });
			// 
			// m_udContrast
			// 
			this.m_udContrast.Enabled = false;
			this.m_udContrast.Location = new System.Drawing.Point(97, 165);
			this.m_udContrast.Margin = new System.Windows.Forms.Padding(2);
			this.m_udContrast.Minimum = new decimal(new int[] { 100, 0, 0, -2147483648 });
			this.m_udContrast.Name = "m_udContrast";
			this.m_udContrast.Size = new System.Drawing.Size(55, 20);
			this.m_udContrast.TabIndex = 5;
			// 
			// m_cbSaveDiffPics
			// 
			this.m_cbSaveDiffPics.AutoSize = true;
			this.m_cbSaveDiffPics.Enabled = false;
			this.m_cbSaveDiffPics.Location = new System.Drawing.Point(9, 237);
			this.m_cbSaveDiffPics.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbSaveDiffPics.Name = "m_cbSaveDiffPics";
			this.m_cbSaveDiffPics.Size = new System.Drawing.Size(144, 17);
			this.m_cbSaveDiffPics.TabIndex = 4;
			this.m_cbSaveDiffPics.Text = "Save Difference Pictures";
			this.m_cbSaveDiffPics.UseVisualStyleBackColor = true;
			// 
			// m_cbUseCamera
			// 
			this.m_cbUseCamera.AutoSize = true;
			this.m_cbUseCamera.Location = new System.Drawing.Point(6, 28);
			this.m_cbUseCamera.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbUseCamera.Name = "m_cbUseCamera";
			this.m_cbUseCamera.Size = new System.Drawing.Size(138, 17);
			this.m_cbUseCamera.TabIndex = 4;
			this.m_cbUseCamera.Text = "Apply Color from Photos";
			this.m_cbUseCamera.UseVisualStyleBackColor = true;
			this.m_cbUseCamera.CheckedChanged += new System.EventHandler(this.m_cbUseCamera_CheckedChanged);
			// 
			// m_cbImproveCameraPosition
			// 
			this.m_cbImproveCameraPosition.AutoSize = true;
			this.m_cbImproveCameraPosition.Enabled = false;
			this.m_cbImproveCameraPosition.Location = new System.Drawing.Point(9, 262);
			this.m_cbImproveCameraPosition.Margin = new System.Windows.Forms.Padding(4);
			this.m_cbImproveCameraPosition.Name = "m_cbImproveCameraPosition";
			this.m_cbImproveCameraPosition.Size = new System.Drawing.Size(218, 17);
			this.m_cbImproveCameraPosition.TabIndex = 4;
			this.m_cbImproveCameraPosition.Text = "Improve Camera Position for On Scanner";
			this.m_cbImproveCameraPosition.UseVisualStyleBackColor = true;
			// 
			// m_btnAskCameraConfig
			// 
			this.m_btnAskCameraConfig.Location = new System.Drawing.Point(6, 63);
			this.m_btnAskCameraConfig.Margin = new System.Windows.Forms.Padding(2);
			this.m_btnAskCameraConfig.Name = "m_btnAskCameraConfig";
			this.m_btnAskCameraConfig.Size = new System.Drawing.Size(22, 19);
			this.m_btnAskCameraConfig.TabIndex = 3;
			this.m_btnAskCameraConfig.Text = "...";
			this.m_btnAskCameraConfig.UseVisualStyleBackColor = true;
			this.m_btnAskCameraConfig.Click += new System.EventHandler(this.m_btnAskCameraConfig_Click);
			// 
			// m_tbCameraConfig
			// 
			this.m_tbCameraConfig.Enabled = false;
			this.m_tbCameraConfig.Location = new System.Drawing.Point(34, 64);
			this.m_tbCameraConfig.Margin = new System.Windows.Forms.Padding(4);
			this.m_tbCameraConfig.Name = "m_tbCameraConfig";
			this.m_tbCameraConfig.Size = new System.Drawing.Size(251, 20);
			this.m_tbCameraConfig.TabIndex = 2;
			this.m_tbCameraConfig.TextChanged += new System.EventHandler(this.m_CameraControls_Changed);
			// 
			// m_lblCam4
			// 
			this.m_lblCam4.AutoSize = true;
			this.m_lblCam4.Location = new System.Drawing.Point(157, 198);
			this.m_lblCam4.Name = "m_lblCam4";
			this.m_lblCam4.Size = new System.Drawing.Size(15, 13);
			this.m_lblCam4.TabIndex = 1;
			this.m_lblCam4.Text = "%";
			// 
			// m_lblCam3
			// 
			this.m_lblCam3.AutoSize = true;
			this.m_lblCam3.Location = new System.Drawing.Point(157, 167);
			this.m_lblCam3.Name = "m_lblCam3";
			this.m_lblCam3.Size = new System.Drawing.Size(15, 13);
			this.m_lblCam3.TabIndex = 1;
			this.m_lblCam3.Text = "%";
			// 
			// m_lblCam2
			// 
			this.m_lblCam2.AutoSize = true;
			this.m_lblCam2.Location = new System.Drawing.Point(7, 197);
			this.m_lblCam2.Name = "m_lblCam2";
			this.m_lblCam2.Size = new System.Drawing.Size(58, 13);
			this.m_lblCam2.TabIndex = 1;
			this.m_lblCam2.Text = "Saturation:";
			// 
			// m_lblCam1
			// 
			this.m_lblCam1.AutoSize = true;
			this.m_lblCam1.Location = new System.Drawing.Point(7, 165);
			this.m_lblCam1.Name = "m_lblCam1";
			this.m_lblCam1.Size = new System.Drawing.Size(81, 13);
			this.m_lblCam1.TabIndex = 1;
			this.m_lblCam1.Text = "Adjust Contrast:";
			// 
			// m_btnRefresh
			// 
			this.m_btnRefresh.Location = new System.Drawing.Point(303, 387);
			this.m_btnRefresh.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnRefresh.Name = "m_btnRefresh";
			this.m_btnRefresh.Size = new System.Drawing.Size(82, 23);
			this.m_btnRefresh.TabIndex = 11;
			this.m_btnRefresh.Text = "Refresh";
			this.m_btnRefresh.UseVisualStyleBackColor = true;
			this.m_btnRefresh.Click += new System.EventHandler(this.Refresh_Click);
			// 
			// m_monitorFolder
			// 
			this.m_monitorFolder.AutoSize = true;
			this.m_monitorFolder.Location = new System.Drawing.Point(16, 437);
			this.m_monitorFolder.Margin = new System.Windows.Forms.Padding(4);
			this.m_monitorFolder.Name = "m_monitorFolder";
			this.m_monitorFolder.Size = new System.Drawing.Size(90, 17);
			this.m_monitorFolder.TabIndex = 12;
			this.m_monitorFolder.Text = "Monitor folder";
			this.m_monitorFolder.UseVisualStyleBackColor = true;
			this.m_monitorFolder.CheckedChanged += new System.EventHandler(this.m_monitorFolder_CheckedChanged);
			// 
			// m_btnCsv
			// 
			this.m_btnCsv.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.m_btnCsv.Location = new System.Drawing.Point(303, 462);
			this.m_btnCsv.Margin = new System.Windows.Forms.Padding(4);
			this.m_btnCsv.Name = "m_btnCsv";
			this.m_btnCsv.Size = new System.Drawing.Size(82, 40);
			this.m_btnCsv.TabIndex = 41;
			this.m_btnCsv.Text = "Csv Statistic";
			this.m_btnCsv.UseVisualStyleBackColor = true;
			this.m_btnCsv.Click += new System.EventHandler(this.m_btnCsv_Click);
			// 
			// m_cbHideWindow
			// 
			this.m_cbHideWindow.AutoSize = true;
			this.m_cbHideWindow.Location = new System.Drawing.Point(16, 455);
			this.m_cbHideWindow.Name = "m_cbHideWindow";
			this.m_cbHideWindow.Size = new System.Drawing.Size(131, 17);
			this.m_cbHideWindow.TabIndex = 42;
			this.m_cbHideWindow.Text = "Hide Process Window";
			this.m_cbHideWindow.UseVisualStyleBackColor = true;
			// 
			// ProcC3DForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(780, 521);
			this.Controls.Add(this.m_cbHideWindow);
			this.Controls.Add(this.m_btnCsv);
			this.Controls.Add(this.m_btnPostAlign);
			this.Controls.Add(this.m_monitorFolder);
			this.Controls.Add(this.m_btnRefresh);
			this.Controls.Add(this.m_btnClose);
			this.Controls.Add(this.m_cbReProcess);
			this.Controls.Add(this.m_btnPreAlign);
			this.Controls.Add(this.m_btnSelectUnprocessed);
			this.Controls.Add(this.m_btnSelectAll);
			this.Controls.Add(this.m_btnProcess);
			this.Controls.Add(this.m_btnChangeFolder);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.m_lbFiles);
			this.Controls.Add(this.m_lScanFolderName);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "ProcC3DForm";
			this.Text = "Process C3D Shell";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ProcC3DForm_FormClosing);
			this.tabPage4.ResumeLayout(false);
			this.tabPage3.ResumeLayout(false);
			this.tabPage3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_nudAltitude)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udLFSmooth)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udCDist)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udNKernels)).EndInit();
			this.tabPage5.ResumeLayout(false);
			this.tabPage5.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_udMaxDist)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udMinDist)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udGap)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udIncAngle)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udSmallAreas)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udMaxAmp)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udMinAmp)).EndInit();
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_nudSSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_nudMinDist)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_nudMaxDist)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_nudThreshold)).EndInit();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_nudSphQual)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_nudRectQual)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udMaxRad)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udMarkersMaxNumber)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udMinRad)).EndInit();
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_udTop)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udRight)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udBottom)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udLeft)).EndInit();
			this.m_ExportPage.ResumeLayout(false);
			this.m_ExportPage.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_udNormAmpPercent)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_ud2DRes)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udDensity)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.tabPage6.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.m_grBoxCamParams.ResumeLayout(false);
			this.m_grBoxCamParams.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_udSaturation)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udContrast)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Label m_lScanFolderName;
		private System.Windows.Forms.ListBox m_lbFiles;
		private System.Windows.Forms.Button m_btnChangeFolder;
		private System.Windows.Forms.Button m_btnProcess;
		private System.Windows.Forms.Button m_btnSelectAll;
		private System.Windows.Forms.CheckBox m_cbReProcess;
		private System.Windows.Forms.Button m_btnClose;
		private System.Windows.Forms.Button m_btnSelectUnprocessed;
		private System.Windows.Forms.TabPage tabPage4;
		private System.Windows.Forms.Button m_btnClearQueue;
		private System.Windows.Forms.ListBox m_lbQueue;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.Button m_btnUpdateZENDENIX;
		private System.Windows.Forms.CheckBox m_cbZENDENIXFromScan;
		private System.Windows.Forms.CheckBox m_cbWaitForUser;
		private System.Windows.Forms.NumericUpDown m_udLFSmooth;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.NumericUpDown m_udCDist;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.NumericUpDown m_udNKernels;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.TabPage tabPage5;
		private System.Windows.Forms.NumericUpDown m_udMaxDist;
		private System.Windows.Forms.NumericUpDown m_udMinDist;
		private System.Windows.Forms.NumericUpDown m_udGap;
		private System.Windows.Forms.NumericUpDown m_udIncAngle;
		private System.Windows.Forms.NumericUpDown m_udSmallAreas;
		private System.Windows.Forms.NumericUpDown m_udMinAmp;
		private System.Windows.Forms.CheckBox m_cbUseMaxDist;
		private System.Windows.Forms.CheckBox m_cbUseMinDist;
		private System.Windows.Forms.CheckBox m_cbUseGap;
		private System.Windows.Forms.CheckBox m_cbUseIncAngle;
		private System.Windows.Forms.CheckBox m_cbUseSmallAreas;
		private System.Windows.Forms.CheckBox m_cbUseMinIntensity;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.NumericUpDown m_udMarkersMaxNumber;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.ComboBox m_cmbMarkersFormat;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.CheckBox m_cbSearchMarkers;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.CheckBox m_cbUseSector;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton m_rbBoth;
		private System.Windows.Forms.RadioButton m_rbBack;
		private System.Windows.Forms.RadioButton m_rbFront;
		private System.Windows.Forms.NumericUpDown m_udTop;
		private System.Windows.Forms.NumericUpDown m_udRight;
		private System.Windows.Forms.NumericUpDown m_udBottom;
		private System.Windows.Forms.NumericUpDown m_udLeft;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.TabPage m_ExportPage;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.NumericUpDown m_udNormAmpPercent;
		private System.Windows.Forms.CheckBox m_cbNormAmp;
		private System.Windows.Forms.CheckBox m_AdjAmp;
		private System.Windows.Forms.CheckBox m_cbSphImage;
		private System.Windows.Forms.ComboBox m_cmbImgFormat;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.CheckBox m_cbSaveImage;
		private System.Windows.Forms.NumericUpDown m_ud2DRes;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.NumericUpDown m_udDensity;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton m_rb2DGrid;
		private System.Windows.Forms.RadioButton m_rb1DGrid;
		private System.Windows.Forms.RadioButton m_rbNone;
		private System.Windows.Forms.CheckBox m_cbUniformResol;
		private System.Windows.Forms.CheckBox m_cbAbsPan;
		private System.Windows.Forms.CheckBox m_cbUseTilt;
		private System.Windows.Forms.CheckBox m_cbZUp;
		private System.Windows.Forms.ComboBox m_cmbUnits;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox m_cmbOutFormat;
		private System.Windows.Forms.CheckBox m_cbPointCloud;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown m_nudAltitude;
		private System.Windows.Forms.Button m_btnRefresh;
		private System.Windows.Forms.CheckBox m_monitorFolder;
		private System.Windows.Forms.NumericUpDown m_udMaxAmp;
		private System.Windows.Forms.CheckBox m_cbUseMaxIntensity;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.NumericUpDown m_udMaxRad;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.NumericUpDown m_udMinRad;
		private System.Windows.Forms.CheckBox m_cbSpherical;
		private System.Windows.Forms.CheckBox m_cbRectangular;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.CheckBox m_cbUseBase;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox m_cmbBaseUnits;
		private System.Windows.Forms.Button m_btnAskBase;
		private System.Windows.Forms.TextBox m_tbBaseName;
		private System.Windows.Forms.TabPage tabPage6;
		private System.Windows.Forms.Button m_btnPostAlign;
		private System.Windows.Forms.Button m_btnPreAlign;
		private System.Windows.Forms.CheckBox m_cbDelTempFiles;
		private System.Windows.Forms.CheckBox m_cbAltCoord;
		private System.Windows.Forms.CheckBox m_cbUseTraFiles;
		private System.Windows.Forms.CheckBox m_cbUseOldTraFiles;
		private System.Windows.Forms.NumericUpDown m_nudSphQual;
		private System.Windows.Forms.NumericUpDown m_nudRectQual;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown m_nudThreshold;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.CheckBox m_cbCircular;
		private System.Windows.Forms.CheckBox m_cbUnmatched;
		private System.Windows.Forms.CheckBox m_cbUseBaseEx;
		private System.Windows.Forms.Button m_btnAskBaseEx;
		private System.Windows.Forms.TextBox m_tbBaseExName;
		private System.Windows.Forms.Label label26;
		public System.Windows.Forms.NumericUpDown m_nudMaxDist;
		private System.Windows.Forms.Label label27;
		private System.Windows.Forms.Button m_btnCsv;
		private System.Windows.Forms.Button m_btnImportSettings;
		private System.Windows.Forms.Button m_btnExportSettings;
		public System.Windows.Forms.NumericUpDown m_nudMinDist;
		private System.Windows.Forms.Label label28;
		private System.Windows.Forms.Label label29;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox m_grBoxCamParams;
		private System.Windows.Forms.RadioButton m_rdBtnFromXML;
		private System.Windows.Forms.RadioButton m_rdBtnFromZENDENIX;
		private System.Windows.Forms.Button m_btnImportPhotos;
		private System.Windows.Forms.NumericUpDown m_udSaturation;
		private System.Windows.Forms.NumericUpDown m_udContrast;
		private System.Windows.Forms.CheckBox m_cbSaveDiffPics;
		private System.Windows.Forms.CheckBox m_cbUseCamera;
		private System.Windows.Forms.CheckBox m_cbImproveCameraPosition;
		private System.Windows.Forms.Button m_btnAskCameraConfig;
		private System.Windows.Forms.TextBox m_tbCameraConfig;
		private System.Windows.Forms.Label m_lblCam4;
		private System.Windows.Forms.Label m_lblCam3;
		private System.Windows.Forms.Label m_lblCam2;
		private System.Windows.Forms.Label m_lblCam1;
		public System.Windows.Forms.NumericUpDown m_nudSSize;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label30;
		private System.Windows.Forms.CheckBox m_cbHideWindow;
	}
}

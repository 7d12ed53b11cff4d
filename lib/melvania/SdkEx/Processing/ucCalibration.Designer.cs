namespace melvania.SdkEx.Processing
{
  partial class ucCalibration
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this.m_btnFullCalibr = new System.Windows.Forms.Button();
      this.m_btnCalibrZPh = new System.Windows.Forms.Button();
      this.m_btnCalibrDefl = new System.Windows.Forms.Button();
      this.m_btnCalibrAmpl = new System.Windows.Forms.Button();
      this.m_lblProc = new System.Windows.Forms.Label();
      this.m_btnCheckMarkerBase = new System.Windows.Forms.Button();
      this.m_tbFileName = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.m_btnAskMarkers = new System.Windows.Forms.Button();
      this.m_cbVarAmp = new System.Windows.Forms.CheckBox();
      this.m_cbFourier = new System.Windows.Forms.CheckBox();
      this.m_cbPanEncoder = new System.Windows.Forms.CheckBox();
      this.m_cbAskNewMarkers = new System.Windows.Forms.CheckBox();
      this.m_btnZPhaseByEtalon = new System.Windows.Forms.Button();
      this.label2 = new System.Windows.Forms.Label();
      this.m_nudEtLen = new System.Windows.Forms.NumericUpDown();
      this.m_lblTiltNFiles = new System.Windows.Forms.Label();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.m_cbTiltUseBase = new System.Windows.Forms.CheckBox();
      this.m_btnTiltCalibrate = new System.Windows.Forms.Button();
      this.m_btnTiltAdd = new System.Windows.Forms.Button();
      this.m_btnTiltReset = new System.Windows.Forms.Button();
      this.label3 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.m_tbOperator = new System.Windows.Forms.TextBox();
      this.m_tbWorkPlace = new System.Windows.Forms.TextBox();
      this.m_cbShuffleZENDENIX = new System.Windows.Forms.CheckBox();
      this.m_cbBigPlane = new System.Windows.Forms.CheckBox();
      this.m_cbDDist = new System.Windows.Forms.CheckBox();
      this.m_cbAutoCalibr = new System.Windows.Forms.CheckBox();
      this.m_cbUseDist = new System.Windows.Forms.CheckBox();
      this.m_cbAutoReg = new System.Windows.Forms.CheckBox();
      this.label5 = new System.Windows.Forms.Label();
      this.m_btnSetIncomplete = new System.Windows.Forms.Button();
      this.m_btnWait = new System.Windows.Forms.Button();
      this.m_btnReady = new System.Windows.Forms.Button();
      this.m_btnCalibrated = new System.Windows.Forms.Button();
      this.cb_LikeFast = new System.Windows.Forms.CheckBox();
      ((System.ComponentModel.ISupportInitialize)(this.m_nudEtLen)).BeginInit();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_btnFullCalibr
      // 
      this.m_btnFullCalibr.Location = new System.Drawing.Point(17, 101);
      this.m_btnFullCalibr.Name = "m_btnFullCalibr";
      this.m_btnFullCalibr.Size = new System.Drawing.Size(124, 34);
      this.m_btnFullCalibr.TabIndex = 0;
      this.m_btnFullCalibr.Text = "AX, Reflection Marker, Pan Direction";
      this.m_btnFullCalibr.UseVisualStyleBackColor = true;
      this.m_btnFullCalibr.Click += new System.EventHandler(this.btnFullCalibration_Click);
      // 
      // m_btnCalibrZPh
      // 
      this.m_btnCalibrZPh.Enabled = false;
      this.m_btnCalibrZPh.Location = new System.Drawing.Point(17, 141);
      this.m_btnCalibrZPh.Name = "m_btnCalibrZPh";
      this.m_btnCalibrZPh.Size = new System.Drawing.Size(124, 34);
      this.m_btnCalibrZPh.TabIndex = 0;
      this.m_btnCalibrZPh.Text = "Calibrate Zero Phase";
      this.m_btnCalibrZPh.UseVisualStyleBackColor = true;
      this.m_btnCalibrZPh.Click += new System.EventHandler(this.btnCalibrateZeroPhase_Click);
      // 
      // m_btnCalibrDefl
      // 
      this.m_btnCalibrDefl.Enabled = false;
      this.m_btnCalibrDefl.Location = new System.Drawing.Point(17, 183);
      this.m_btnCalibrDefl.Name = "m_btnCalibrDefl";
      this.m_btnCalibrDefl.Size = new System.Drawing.Size(124, 34);
      this.m_btnCalibrDefl.TabIndex = 0;
      this.m_btnCalibrDefl.Text = "Calibrate Deflection";
      this.m_btnCalibrDefl.UseVisualStyleBackColor = true;
      this.m_btnCalibrDefl.Click += new System.EventHandler(this.btnCalibrateDeflection_Click);
      // 
      // m_btnCalibrAmpl
      // 
      this.m_btnCalibrAmpl.Enabled = false;
      this.m_btnCalibrAmpl.Location = new System.Drawing.Point(17, 223);
      this.m_btnCalibrAmpl.Name = "m_btnCalibrAmpl";
      this.m_btnCalibrAmpl.Size = new System.Drawing.Size(124, 34);
      this.m_btnCalibrAmpl.TabIndex = 0;
      this.m_btnCalibrAmpl.Text = "Calibrate Amplitude";
      this.m_btnCalibrAmpl.UseVisualStyleBackColor = true;
      this.m_btnCalibrAmpl.Click += new System.EventHandler(this.btnAmplitudeDependency_Click);
      // 
      // m_lblProc
      // 
      this.m_lblProc.AutoSize = true;
      this.m_lblProc.Location = new System.Drawing.Point(147, 234);
      this.m_lblProc.Name = "m_lblProc";
      this.m_lblProc.Size = new System.Drawing.Size(132, 13);
      this.m_lblProc.TabIndex = 1;
      this.m_lblProc.Text = "(Process Scan to activate)";
      // 
      // m_btnCheckMarkerBase
      // 
      this.m_btnCheckMarkerBase.Enabled = false;
      this.m_btnCheckMarkerBase.Location = new System.Drawing.Point(17, 449);
      this.m_btnCheckMarkerBase.Name = "m_btnCheckMarkerBase";
      this.m_btnCheckMarkerBase.Size = new System.Drawing.Size(124, 34);
      this.m_btnCheckMarkerBase.TabIndex = 0;
      this.m_btnCheckMarkerBase.Text = "Check Marker Base";
      this.m_btnCheckMarkerBase.UseVisualStyleBackColor = true;
      this.m_btnCheckMarkerBase.Click += new System.EventHandler(this.btnCheckMarkers);
      // 
      // m_tbFileName
      // 
      this.m_tbFileName.Location = new System.Drawing.Point(71, 279);
      this.m_tbFileName.Name = "m_tbFileName";
      this.m_tbFileName.Size = new System.Drawing.Size(169, 20);
      this.m_tbFileName.TabIndex = 2;
      this.m_tbFileName.TextChanged += new System.EventHandler(this.FNChanged);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(17, 282);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(48, 13);
      this.label1.TabIndex = 3;
      this.label1.Text = "Markers:";
      // 
      // m_btnAskMarkers
      // 
      this.m_btnAskMarkers.Location = new System.Drawing.Point(246, 275);
      this.m_btnAskMarkers.Name = "m_btnAskMarkers";
      this.m_btnAskMarkers.Size = new System.Drawing.Size(33, 23);
      this.m_btnAskMarkers.TabIndex = 4;
      this.m_btnAskMarkers.Text = "...";
      this.m_btnAskMarkers.UseVisualStyleBackColor = true;
      this.m_btnAskMarkers.Click += new System.EventHandler(this.OpenFile_Click);
      // 
      // m_cbVarAmp
      // 
      this.m_cbVarAmp.AutoSize = true;
      this.m_cbVarAmp.Location = new System.Drawing.Point(150, 313);
      this.m_cbVarAmp.Name = "m_cbVarAmp";
      this.m_cbVarAmp.Size = new System.Drawing.Size(132, 17);
      this.m_cbVarAmp.TabIndex = 5;
      this.m_cbVarAmp.Text = "Variable Step AmpCorr";
      this.m_cbVarAmp.UseVisualStyleBackColor = true;
      // 
      // m_cbFourier
      // 
      this.m_cbFourier.AutoSize = true;
      this.m_cbFourier.Checked = true;
      this.m_cbFourier.CheckState = System.Windows.Forms.CheckState.Checked;
      this.m_cbFourier.Location = new System.Drawing.Point(150, 336);
      this.m_cbFourier.Name = "m_cbFourier";
      this.m_cbFourier.Size = new System.Drawing.Size(110, 17);
      this.m_cbFourier.TabIndex = 5;
      this.m_cbFourier.Text = "Fourier Calibration";
      this.m_cbFourier.UseVisualStyleBackColor = true;
      // 
      // m_cbPanEncoder
      // 
      this.m_cbPanEncoder.AutoSize = true;
      this.m_cbPanEncoder.Checked = true;
      this.m_cbPanEncoder.CheckState = System.Windows.Forms.CheckState.Checked;
      this.m_cbPanEncoder.Location = new System.Drawing.Point(150, 382);
      this.m_cbPanEncoder.Name = "m_cbPanEncoder";
      this.m_cbPanEncoder.Size = new System.Drawing.Size(132, 17);
      this.m_cbPanEncoder.TabIndex = 5;
      this.m_cbPanEncoder.Text = "Calibrate Pan Encoder";
      this.m_cbPanEncoder.UseVisualStyleBackColor = true;
      // 
      // m_cbAskNewMarkers
      // 
      this.m_cbAskNewMarkers.AutoSize = true;
      this.m_cbAskNewMarkers.Location = new System.Drawing.Point(153, 459);
      this.m_cbAskNewMarkers.Name = "m_cbAskNewMarkers";
      this.m_cbAskNewMarkers.Size = new System.Drawing.Size(110, 17);
      this.m_cbAskNewMarkers.TabIndex = 5;
      this.m_cbAskNewMarkers.Text = "Ask New Markers";
      this.m_cbAskNewMarkers.UseVisualStyleBackColor = true;
      // 
      // m_btnZPhaseByEtalon
      // 
      this.m_btnZPhaseByEtalon.Location = new System.Drawing.Point(14, 585);
      this.m_btnZPhaseByEtalon.Name = "m_btnZPhaseByEtalon";
      this.m_btnZPhaseByEtalon.Size = new System.Drawing.Size(124, 34);
      this.m_btnZPhaseByEtalon.TabIndex = 0;
      this.m_btnZPhaseByEtalon.Text = "Calibrate ZPhase by Ethalon";
      this.m_btnZPhaseByEtalon.UseVisualStyleBackColor = true;
      this.m_btnZPhaseByEtalon.Click += new System.EventHandler(this.btnCalibrateByEtalon_Click);
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(147, 585);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(68, 13);
      this.label2.TabIndex = 6;
      this.label2.Text = "Length (mm):";
      // 
      // m_nudEtLen
      // 
      this.m_nudEtLen.DecimalPlaces = 3;
      this.m_nudEtLen.Location = new System.Drawing.Point(145, 601);
      this.m_nudEtLen.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
      this.m_nudEtLen.Name = "m_nudEtLen";
      this.m_nudEtLen.Size = new System.Drawing.Size(92, 20);
      this.m_nudEtLen.TabIndex = 7;
      this.m_nudEtLen.Value = new decimal(new int[] {
            2000,
            0,
            0,
            0});
      // 
      // m_lblTiltNFiles
      // 
      this.m_lblTiltNFiles.AutoSize = true;
      this.m_lblTiltNFiles.Location = new System.Drawing.Point(7, 23);
      this.m_lblTiltNFiles.Name = "m_lblTiltNFiles";
      this.m_lblTiltNFiles.Size = new System.Drawing.Size(37, 13);
      this.m_lblTiltNFiles.TabIndex = 8;
      this.m_lblTiltNFiles.Text = "0 Files";
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.m_cbTiltUseBase);
      this.groupBox1.Controls.Add(this.m_btnTiltCalibrate);
      this.groupBox1.Controls.Add(this.m_btnTiltAdd);
      this.groupBox1.Controls.Add(this.m_btnTiltReset);
      this.groupBox1.Controls.Add(this.m_lblTiltNFiles);
      this.groupBox1.Location = new System.Drawing.Point(10, 494);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(268, 81);
      this.groupBox1.TabIndex = 9;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Calibrate Tilt";
      // 
      // m_cbTiltUseBase
      // 
      this.m_cbTiltUseBase.AutoSize = true;
      this.m_cbTiltUseBase.Location = new System.Drawing.Point(147, 22);
      this.m_cbTiltUseBase.Name = "m_cbTiltUseBase";
      this.m_cbTiltUseBase.Size = new System.Drawing.Size(110, 17);
      this.m_cbTiltUseBase.TabIndex = 12;
      this.m_cbTiltUseBase.Text = "Use Base Vertical";
      this.m_cbTiltUseBase.UseVisualStyleBackColor = true;
      // 
      // m_btnTiltCalibrate
      // 
      this.m_btnTiltCalibrate.Location = new System.Drawing.Point(147, 43);
      this.m_btnTiltCalibrate.Name = "m_btnTiltCalibrate";
      this.m_btnTiltCalibrate.Size = new System.Drawing.Size(64, 23);
      this.m_btnTiltCalibrate.TabIndex = 11;
      this.m_btnTiltCalibrate.Text = "Calibrate";
      this.m_btnTiltCalibrate.UseVisualStyleBackColor = true;
      this.m_btnTiltCalibrate.Click += new System.EventHandler(this.m_btnTiltCalibrate_Click);
      // 
      // m_btnTiltAdd
      // 
      this.m_btnTiltAdd.Location = new System.Drawing.Point(77, 43);
      this.m_btnTiltAdd.Name = "m_btnTiltAdd";
      this.m_btnTiltAdd.Size = new System.Drawing.Size(64, 23);
      this.m_btnTiltAdd.TabIndex = 10;
      this.m_btnTiltAdd.Text = "Add";
      this.m_btnTiltAdd.UseVisualStyleBackColor = true;
      this.m_btnTiltAdd.Click += new System.EventHandler(this.m_btnTiltAdd_Click);
      // 
      // m_btnTiltReset
      // 
      this.m_btnTiltReset.Location = new System.Drawing.Point(7, 43);
      this.m_btnTiltReset.Name = "m_btnTiltReset";
      this.m_btnTiltReset.Size = new System.Drawing.Size(64, 23);
      this.m_btnTiltReset.TabIndex = 9;
      this.m_btnTiltReset.Text = "Reset";
      this.m_btnTiltReset.UseVisualStyleBackColor = true;
      this.m_btnTiltReset.Click += new System.EventHandler(this.m_btnTiltReset_Click);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(14, 11);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(51, 13);
      this.label3.TabIndex = 10;
      this.label3.Text = "Operator:";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(14, 34);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(63, 13);
      this.label4.TabIndex = 10;
      this.label4.Text = "WorkPlace:";
      // 
      // m_tbOperator
      // 
      this.m_tbOperator.Location = new System.Drawing.Point(97, 8);
      this.m_tbOperator.Name = "m_tbOperator";
      this.m_tbOperator.Size = new System.Drawing.Size(69, 20);
      this.m_tbOperator.TabIndex = 11;
      this.m_tbOperator.Text = "Operator";
      // 
      // m_tbWorkPlace
      // 
      this.m_tbWorkPlace.Location = new System.Drawing.Point(97, 34);
      this.m_tbWorkPlace.Name = "m_tbWorkPlace";
      this.m_tbWorkPlace.Size = new System.Drawing.Size(69, 20);
      this.m_tbWorkPlace.TabIndex = 11;
      this.m_tbWorkPlace.Text = "Workplace";
      // 
      // m_cbShuffleZENDENIX
      // 
      this.m_cbShuffleZENDENIX.AutoSize = true;
      this.m_cbShuffleZENDENIX.Checked = true;
      this.m_cbShuffleZENDENIX.CheckState = System.Windows.Forms.CheckState.Checked;
      this.m_cbShuffleZENDENIX.Location = new System.Drawing.Point(198, 10);
      this.m_cbShuffleZENDENIX.Name = "m_cbShuffleZENDENIX";
      this.m_cbShuffleZENDENIX.Size = new System.Drawing.Size(86, 17);
      this.m_cbShuffleZENDENIX.TabIndex = 12;
      this.m_cbShuffleZENDENIX.Text = "Crunch ZENDENIX";
      this.m_cbShuffleZENDENIX.UseVisualStyleBackColor = true;
      // 
      // m_cbBigPlane
      // 
      this.m_cbBigPlane.AutoSize = true;
      this.m_cbBigPlane.Location = new System.Drawing.Point(20, 382);
      this.m_cbBigPlane.Name = "m_cbBigPlane";
      this.m_cbBigPlane.Size = new System.Drawing.Size(131, 17);
      this.m_cbBigPlane.TabIndex = 5;
      this.m_cbBigPlane.Text = " AmpCorr by Big Plane";
      this.m_cbBigPlane.UseVisualStyleBackColor = true;
      // 
      // m_cbDDist
      // 
      this.m_cbDDist.AutoSize = true;
      this.m_cbDDist.Checked = true;
      this.m_cbDDist.CheckState = System.Windows.Forms.CheckState.Checked;
      this.m_cbDDist.Location = new System.Drawing.Point(150, 359);
      this.m_cbDDist.Name = "m_cbDDist";
      this.m_cbDDist.Size = new System.Drawing.Size(112, 17);
      this.m_cbDDist.TabIndex = 5;
      this.m_cbDDist.Text = "Calibrate Dist(Dist)";
      this.m_cbDDist.UseVisualStyleBackColor = true;
      // 
      // m_cbAutoCalibr
      // 
      this.m_cbAutoCalibr.AutoSize = true;
      this.m_cbAutoCalibr.Checked = true;
      this.m_cbAutoCalibr.CheckState = System.Windows.Forms.CheckState.Checked;
      this.m_cbAutoCalibr.Location = new System.Drawing.Point(20, 313);
      this.m_cbAutoCalibr.Name = "m_cbAutoCalibr";
      this.m_cbAutoCalibr.Size = new System.Drawing.Size(97, 17);
      this.m_cbAutoCalibr.TabIndex = 5;
      this.m_cbAutoCalibr.Text = "AutoCalibration";
      this.m_cbAutoCalibr.UseVisualStyleBackColor = true;
      // 
      // m_cbUseDist
      // 
      this.m_cbUseDist.AutoSize = true;
      this.m_cbUseDist.Location = new System.Drawing.Point(20, 359);
      this.m_cbUseDist.Name = "m_cbUseDist";
      this.m_cbUseDist.Size = new System.Drawing.Size(108, 17);
      this.m_cbUseDist.TabIndex = 5;
      this.m_cbUseDist.Text = "Use Zero Phases";
      this.m_cbUseDist.UseVisualStyleBackColor = true;
      // 
      // m_cbAutoReg
      // 
      this.m_cbAutoReg.AutoSize = true;
      this.m_cbAutoReg.Checked = true;
      this.m_cbAutoReg.CheckState = System.Windows.Forms.CheckState.Checked;
      this.m_cbAutoReg.Location = new System.Drawing.Point(198, 30);
      this.m_cbAutoReg.Name = "m_cbAutoReg";
      this.m_cbAutoReg.Size = new System.Drawing.Size(86, 17);
      this.m_cbAutoReg.TabIndex = 12;
      this.m_cbAutoReg.Text = "Autreg. ZENDENIX";
      this.m_cbAutoReg.UseVisualStyleBackColor = true;
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(169, 104);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(59, 13);
      this.label5.TabIndex = 14;
      this.label5.Text = "Set Status:";
      // 
      // m_btnSetIncomplete
      // 
      this.m_btnSetIncomplete.Location = new System.Drawing.Point(172, 121);
      this.m_btnSetIncomplete.Name = "m_btnSetIncomplete";
      this.m_btnSetIncomplete.Size = new System.Drawing.Size(106, 20);
      this.m_btnSetIncomplete.TabIndex = 15;
      this.m_btnSetIncomplete.Text = "Incomplete";
      this.m_btnSetIncomplete.UseVisualStyleBackColor = true;
      this.m_btnSetIncomplete.Click += new System.EventHandler(this.m_btnSetIncomplete_Click);
      // 
      // m_btnWait
      // 
      this.m_btnWait.Location = new System.Drawing.Point(172, 141);
      this.m_btnWait.Name = "m_btnWait";
      this.m_btnWait.Size = new System.Drawing.Size(106, 20);
      this.m_btnWait.TabIndex = 15;
      this.m_btnWait.Text = "Wait for AmpCorr";
      this.m_btnWait.UseVisualStyleBackColor = true;
      this.m_btnWait.Click += new System.EventHandler(this.m_btnWait_Click);
      // 
      // m_btnReady
      // 
      this.m_btnReady.Location = new System.Drawing.Point(172, 161);
      this.m_btnReady.Name = "m_btnReady";
      this.m_btnReady.Size = new System.Drawing.Size(106, 20);
      this.m_btnReady.TabIndex = 15;
      this.m_btnReady.Text = "Ready For Auto";
      this.m_btnReady.UseVisualStyleBackColor = true;
      this.m_btnReady.Click += new System.EventHandler(this.m_btnReady_Click);
      // 
      // m_btnCalibrated
      // 
      this.m_btnCalibrated.Location = new System.Drawing.Point(172, 181);
      this.m_btnCalibrated.Name = "m_btnCalibrated";
      this.m_btnCalibrated.Size = new System.Drawing.Size(106, 20);
      this.m_btnCalibrated.TabIndex = 15;
      this.m_btnCalibrated.Text = "Calibrated";
      this.m_btnCalibrated.UseVisualStyleBackColor = true;
      this.m_btnCalibrated.Click += new System.EventHandler(this.m_btnCalibrated_Click);
      // 
      // cb_LikeFast
      // 
      this.cb_LikeFast.AutoSize = true;
      this.cb_LikeFast.Location = new System.Drawing.Point(150, 405);
      this.cb_LikeFast.Name = "cb_LikeFast";
      this.cb_LikeFast.Size = new System.Drawing.Size(114, 17);
      this.cb_LikeFast.TabIndex = 5;
      this.cb_LikeFast.Text = "No Linear and 2nd";
      this.cb_LikeFast.UseVisualStyleBackColor = true;
      // 
      // ucCalibration
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoScroll = true;
      this.Controls.Add(this.m_btnCalibrated);
      this.Controls.Add(this.m_btnReady);
      this.Controls.Add(this.m_btnWait);
      this.Controls.Add(this.m_btnSetIncomplete);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.m_cbAutoReg);
      this.Controls.Add(this.m_cbShuffleZENDENIX);
      this.Controls.Add(this.m_tbWorkPlace);
      this.Controls.Add(this.m_tbOperator);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.m_nudEtLen);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.cb_LikeFast);
      this.Controls.Add(this.m_cbUseDist);
      this.Controls.Add(this.m_cbDDist);
      this.Controls.Add(this.m_cbPanEncoder);
      this.Controls.Add(this.m_cbAutoCalibr);
      this.Controls.Add(this.m_cbFourier);
      this.Controls.Add(this.m_cbAskNewMarkers);
      this.Controls.Add(this.m_cbBigPlane);
      this.Controls.Add(this.m_cbVarAmp);
      this.Controls.Add(this.m_btnAskMarkers);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.m_tbFileName);
      this.Controls.Add(this.m_lblProc);
      this.Controls.Add(this.m_btnCalibrAmpl);
      this.Controls.Add(this.m_btnCheckMarkerBase);
      this.Controls.Add(this.m_btnZPhaseByEtalon);
      this.Controls.Add(this.m_btnCalibrDefl);
      this.Controls.Add(this.m_btnCalibrZPh);
      this.Controls.Add(this.m_btnFullCalibr);
      this.Name = "ucCalibration";
      this.Size = new System.Drawing.Size(295, 636);
      ((System.ComponentModel.ISupportInitialize)(this.m_nudEtLen)).EndInit();
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Button m_btnFullCalibr;
    private System.Windows.Forms.Button m_btnCalibrZPh;
    private System.Windows.Forms.Button m_btnCalibrDefl;
    private System.Windows.Forms.Button m_btnCalibrAmpl;
    private System.Windows.Forms.Label m_lblProc;
    private System.Windows.Forms.Button m_btnCheckMarkerBase;
    private System.Windows.Forms.TextBox m_tbFileName;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button m_btnAskMarkers;
    private System.Windows.Forms.CheckBox m_cbVarAmp;
    private System.Windows.Forms.CheckBox m_cbFourier;
    private System.Windows.Forms.CheckBox m_cbPanEncoder;
    private System.Windows.Forms.CheckBox m_cbAskNewMarkers;
    private System.Windows.Forms.Button m_btnZPhaseByEtalon;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.NumericUpDown m_nudEtLen;
    private System.Windows.Forms.Label m_lblTiltNFiles;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.CheckBox m_cbTiltUseBase;
    private System.Windows.Forms.Button m_btnTiltCalibrate;
    private System.Windows.Forms.Button m_btnTiltAdd;
    private System.Windows.Forms.Button m_btnTiltReset;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.TextBox m_tbOperator;
    private System.Windows.Forms.TextBox m_tbWorkPlace;
    private System.Windows.Forms.CheckBox m_cbShuffleZENDENIX;
    private System.Windows.Forms.CheckBox m_cbBigPlane;
    private System.Windows.Forms.CheckBox m_cbDDist;
    private System.Windows.Forms.CheckBox m_cbAutoCalibr;
    private System.Windows.Forms.CheckBox m_cbUseDist;
    private System.Windows.Forms.CheckBox m_cbAutoReg;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Button m_btnSetIncomplete;
    private System.Windows.Forms.Button m_btnWait;
    private System.Windows.Forms.Button m_btnReady;
    private System.Windows.Forms.Button m_btnCalibrated;
    private System.Windows.Forms.CheckBox cb_LikeFast;
  }
}

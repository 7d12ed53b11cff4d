using norlania.lib.guicontrols;
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SPCViews
{
    partial class SPCFormManager
    {
        private System.ComponentModel.IContainer components = null;

        private ToolStripContainer toolStripContainer1;
        private TabControl m_tabControl;
        private TabPage m_tabPageScan;
        private TabPage m_tabPageOptions;
        private TabPage m_tabPageLog;
        private TabPage m_tabPage2D;
        private QuabeVel.ucOptions m_ucOptions;
        public QuabeVel.ucScanTabControls m_ucScanParameters;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel m_toolStripStatusLabel;
        private Panel m_panel2D;
        private ToolStripContainer toolStripContainer2D;
        private TabPage m_tabPageMotor;
        private QuabeVel.ucPanMotor m_ucPanMotor;
        private System.Windows.Forms.ToolStrip mainToolStripTop;
        private System.Windows.Forms.ToolStripButton ButtonSelectArea;
        private System.Windows.Forms.ToolStripButton ButtonPreview;
        private System.Windows.Forms.ToolStripButton ButtonStop;
        private System.Windows.Forms.ToolStripButton ButtonPowerOff;
        private TextBox textBoxLog;
        private Panel panelLogCheck;
        private CheckBox checkBoxLogPause;
        private Button buttonExitToSystem;
        private GroupBox groupBoxStrrtup;
        private RadioButton radioButtonStartupManual;
        private RadioButton radioButtonStartupAuto;
        private TabPage m_tabCamera;
        private QuabeVel.ucCameraOptions m_ucCameraOptions;
        private ToolStripButton ButtonScan;
        private TabPage m_tabConnections;
        private ToolStripProgressBar m_ProgressBar;
        private Button m_btnSSID;
        private TextBox tbConnectedTo;
        private Label label5;
        private ToolStripDropDownButton m_toolEject;
        private ToolStripMenuItem menuEject;
        private CheckBox cbOAD;
        private CheckBox cbDisconnect;
        private CheckBox cbReconnect;
        private GroupBox groupBox2;
        private TextBox tbAuto;
        private Label label1;
        private TabPage m_tabBattery;
        private CheckBox cbCheck;
        private BatteryControl m_ucBattery;

        protected override void Dispose(bool disposing)
        {
            this.timerUpdateView.Stop();
            this.timerUpdateView.Elapsed -= new System.Timers.ElapsedEventHandler(this.timerUpdateView_Tick);
            this.timerConnect.Stop();
            this.timerConnect.Elapsed -= new System.Timers.ElapsedEventHandler(this.timerConnect_Tick);

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPCFormManager));
            this.groupBoxStrrtup = new System.Windows.Forms.GroupBox();
            this.radioButtonStartupManual = new System.Windows.Forms.RadioButton();
            this.radioButtonStartupAuto = new System.Windows.Forms.RadioButton();
            this.buttonExitToSystem = new System.Windows.Forms.Button();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.m_ProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.m_toolEject = new System.Windows.Forms.ToolStripDropDownButton();
            this.m_toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.m_tabPageScan = new System.Windows.Forms.TabPage();
            this.m_ucScanParameters = new QuabeVel.ucScanTabControls();
            this.m_tabPageOptions = new System.Windows.Forms.TabPage();
            this.m_ucOptions = new QuabeVel.ucOptions();
            this.m_tabPageLog = new System.Windows.Forms.TabPage();
            this.textBoxLog = new System.Windows.Forms.TextBox();
            this.panelLogCheck = new System.Windows.Forms.Panel();
            this.checkBoxLogPause = new System.Windows.Forms.CheckBox();
            this.m_tabPage2D = new System.Windows.Forms.TabPage();
            this.toolStripContainer2D = new System.Windows.Forms.ToolStripContainer();
            this.m_panel2D = new System.Windows.Forms.Panel();
            this.m_tabPageMotor = new System.Windows.Forms.TabPage();
            this.m_ucPanMotor = new QuabeVel.ucPanMotor();
            this.m_tabCamera = new System.Windows.Forms.TabPage();
            this.m_ucCameraOptions = new QuabeVel.ucCameraOptions();
            this.m_tabConnections = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cbCheck = new System.Windows.Forms.CheckBox();
            this.tbAuto = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbOAD = new System.Windows.Forms.CheckBox();
            this.cbDisconnect = new System.Windows.Forms.CheckBox();
            this.cbReconnect = new System.Windows.Forms.CheckBox();
            this.m_btnSSID = new System.Windows.Forms.Button();
            this.tbConnectedTo = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.m_tabBattery = new System.Windows.Forms.TabPage();
            this.m_ucBattery = new norlania.lib.guicontrols.BatteryControl();
            this.mainToolStripTop = new System.Windows.Forms.ToolStrip();
            this.ButtonPreview = new System.Windows.Forms.ToolStripButton();
            this.ButtonSelectArea = new System.Windows.Forms.ToolStripButton();
            this.ButtonScan = new System.Windows.Forms.ToolStripButton();
            this.ButtonStop = new System.Windows.Forms.ToolStripButton();
            this.ButtonPowerOff = new System.Windows.Forms.ToolStripButton();
            this.menuEject = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBoxStrrtup.SuspendLayout();
            this.toolStripContainer1.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.LeftToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.m_tabControl.SuspendLayout();
            this.m_tabPageScan.SuspendLayout();
            this.m_tabPageOptions.SuspendLayout();
            this.m_tabPageLog.SuspendLayout();
            this.panelLogCheck.SuspendLayout();
            this.m_tabPage2D.SuspendLayout();
            this.toolStripContainer2D.ContentPanel.SuspendLayout();
            this.toolStripContainer2D.SuspendLayout();
            this.m_tabPageMotor.SuspendLayout();
            this.m_tabCamera.SuspendLayout();
            this.m_tabConnections.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.m_tabBattery.SuspendLayout();
            this.mainToolStripTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxStrrtup
            // 
            this.groupBoxStrrtup.Controls.Add(this.radioButtonStartupManual);
            this.groupBoxStrrtup.Controls.Add(this.radioButtonStartupAuto);
            this.groupBoxStrrtup.Location = new System.Drawing.Point(22, 106);
            this.groupBoxStrrtup.Name = "groupBoxStrrtup";
            this.groupBoxStrrtup.Size = new System.Drawing.Size(302, 171);
            this.groupBoxStrrtup.TabIndex = 1;
            this.groupBoxStrrtup.TabStop = false;
            this.groupBoxStrrtup.Text = "Scanner PC startup options";
            // 
            // radioButtonStartupManual
            // 
            this.radioButtonStartupManual.AutoSize = true;
            this.radioButtonStartupManual.Location = new System.Drawing.Point(6, 67);
            this.radioButtonStartupManual.Name = "radioButtonStartupManual";
            this.radioButtonStartupManual.Size = new System.Drawing.Size(153, 17);
            this.radioButtonStartupManual.TabIndex = 0;
            this.radioButtonStartupManual.TabStop = true;
            this.radioButtonStartupManual.Text = "manual start via red button ";
            this.radioButtonStartupManual.UseVisualStyleBackColor = true;
            // 
            // radioButtonStartupAuto
            // 
            this.radioButtonStartupAuto.AutoSize = true;
            this.radioButtonStartupAuto.Location = new System.Drawing.Point(6, 32);
            this.radioButtonStartupAuto.Name = "radioButtonStartupAuto";
            this.radioButtonStartupAuto.Size = new System.Drawing.Size(159, 17);
            this.radioButtonStartupAuto.TabIndex = 0;
            this.radioButtonStartupAuto.TabStop = true;
            this.radioButtonStartupAuto.Text = "automatic start on power-up ";
            this.radioButtonStartupAuto.UseVisualStyleBackColor = true;
            // 
            // buttonExitToSystem
            // 
            this.buttonExitToSystem.Location = new System.Drawing.Point(22, 17);
            this.buttonExitToSystem.Name = "buttonExitToSystem";
            this.buttonExitToSystem.Size = new System.Drawing.Size(149, 64);
            this.buttonExitToSystem.TabIndex = 0;
            this.buttonExitToSystem.Text = "Exit to system";
            this.buttonExitToSystem.UseVisualStyleBackColor = true;
            this.buttonExitToSystem.Click += new System.EventHandler(this.buttonExitToSystem_Click);
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.BottomToolStripPanel
            // 
            this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.statusStrip1);
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.m_tabControl);
            this.toolStripContainer1.ContentPanel.Margin = new System.Windows.Forms.Padding(4);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(963, 645);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // toolStripContainer1.LeftToolStripPanel
            // 
            this.toolStripContainer1.LeftToolStripPanel.Controls.Add(this.mainToolStripTop);
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Margin = new System.Windows.Forms.Padding(4);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(1092, 701);
            this.toolStripContainer1.TabIndex = 0;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.statusStrip1.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_ProgressBar,
            this.m_toolEject,
            this.m_toolStripStatusLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 0);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            this.statusStrip1.ShowItemToolTips = true;
            this.statusStrip1.Size = new System.Drawing.Size(1092, 31);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // m_ProgressBar
            // 
            this.m_ProgressBar.Name = "m_ProgressBar";
            this.m_ProgressBar.Size = new System.Drawing.Size(100, 25);
            // 
            // m_toolEject
            // 
            this.m_toolEject.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolEject.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuEject});
            this.m_toolEject.Enabled = false;
            this.m_toolEject.Image = global::SPCViews.Properties.Resources.eject;
            this.m_toolEject.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolEject.Name = "m_toolEject";
            this.m_toolEject.Size = new System.Drawing.Size(33, 29);
            this.m_toolEject.Text = "Eject";
            this.m_toolEject.ToolTipText = "Eject removable mass storage";
            // 
            // m_toolStripStatusLabel
            // 
            this.m_toolStripStatusLabel.BackColor = System.Drawing.SystemColors.Control;
            this.m_toolStripStatusLabel.Name = "m_toolStripStatusLabel";
            this.m_toolStripStatusLabel.Size = new System.Drawing.Size(73, 26);
            this.m_toolStripStatusLabel.Text = "Status";
            this.m_toolStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_tabControl
            // 
            this.m_tabControl.Controls.Add(this.m_tabPageScan);
            this.m_tabControl.Controls.Add(this.m_tabPageOptions);
            this.m_tabControl.Controls.Add(this.m_tabPageLog);
            this.m_tabControl.Controls.Add(this.m_tabPage2D);
            this.m_tabControl.Controls.Add(this.m_tabPageMotor);
            this.m_tabControl.Controls.Add(this.m_tabCamera);
            this.m_tabControl.Controls.Add(this.m_tabConnections);
            this.m_tabControl.Controls.Add(this.m_tabBattery);
            this.m_tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tabControl.Font = new System.Drawing.Font("Arial", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_tabControl.ItemSize = new System.Drawing.Size(72, 50);
            this.m_tabControl.Location = new System.Drawing.Point(0, 0);
            this.m_tabControl.Margin = new System.Windows.Forms.Padding(4);
            this.m_tabControl.Multiline = true;
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            this.m_tabControl.Size = new System.Drawing.Size(963, 645);
            this.m_tabControl.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
            this.m_tabControl.TabIndex = 0;
            // 
            // m_tabPageScan
            // 
            this.m_tabPageScan.AutoScroll = true;
            this.m_tabPageScan.BackColor = System.Drawing.Color.Transparent;
            this.m_tabPageScan.Controls.Add(this.m_ucScanParameters);
            this.m_tabPageScan.Location = new System.Drawing.Point(4, 54);
            this.m_tabPageScan.Margin = new System.Windows.Forms.Padding(4);
            this.m_tabPageScan.Name = "m_tabPageScan";
            this.m_tabPageScan.Padding = new System.Windows.Forms.Padding(4);
            this.m_tabPageScan.Size = new System.Drawing.Size(955, 587);
            this.m_tabPageScan.TabIndex = 0;
            this.m_tabPageScan.Text = "Scan";
            this.m_tabPageScan.UseVisualStyleBackColor = true;
            // 
            // m_ucScanParameters
            // 
            this.m_ucScanParameters.AutoScroll = true;
            this.m_ucScanParameters.BackColor = System.Drawing.SystemColors.Control;
            this.m_ucScanParameters.Location = new System.Drawing.Point(4, 4);
            this.m_ucScanParameters.Margin = new System.Windows.Forms.Padding(4);
            this.m_ucScanParameters.MinimumSize = new System.Drawing.Size(946, 608);
            this.m_ucScanParameters.Name = "m_ucScanParameters";
            this.m_ucScanParameters.Padding = new System.Windows.Forms.Padding(5);
            this.m_ucScanParameters.Size = new System.Drawing.Size(946, 608);
            this.m_ucScanParameters.TabIndex = 0;
            // 
            // m_tabPageOptions
            // 
            this.m_tabPageOptions.AutoScroll = true;
            this.m_tabPageOptions.BackColor = System.Drawing.Color.Transparent;
            this.m_tabPageOptions.Controls.Add(this.m_ucOptions);
            this.m_tabPageOptions.Location = new System.Drawing.Point(4, 54);
            this.m_tabPageOptions.Margin = new System.Windows.Forms.Padding(4);
            this.m_tabPageOptions.Name = "m_tabPageOptions";
            this.m_tabPageOptions.Padding = new System.Windows.Forms.Padding(4);
            this.m_tabPageOptions.Size = new System.Drawing.Size(955, 587);
            this.m_tabPageOptions.TabIndex = 1;
            this.m_tabPageOptions.Text = "Options";
            this.m_tabPageOptions.UseVisualStyleBackColor = true;
            // 
            // m_ucOptions
            // 
            this.m_ucOptions.AutoScroll = true;
            this.m_ucOptions.BackColor = System.Drawing.SystemColors.Control;
            this.m_ucOptions.Location = new System.Drawing.Point(4, 4);
            this.m_ucOptions.Margin = new System.Windows.Forms.Padding(4);
            this.m_ucOptions.MinimumSize = new System.Drawing.Size(945, 607);
            this.m_ucOptions.Name = "m_ucOptions";
            this.m_ucOptions.Padding = new System.Windows.Forms.Padding(0, 10, 0, 10);
            this.m_ucOptions.Size = new System.Drawing.Size(945, 607);
            this.m_ucOptions.TabIndex = 0;
            // 
            // m_tabPageLog
            // 
            this.m_tabPageLog.AutoScroll = true;
            this.m_tabPageLog.BackColor = System.Drawing.Color.Transparent;
            this.m_tabPageLog.Controls.Add(this.textBoxLog);
            this.m_tabPageLog.Controls.Add(this.panelLogCheck);
            this.m_tabPageLog.Location = new System.Drawing.Point(4, 54);
            this.m_tabPageLog.Margin = new System.Windows.Forms.Padding(4);
            this.m_tabPageLog.Name = "m_tabPageLog";
            this.m_tabPageLog.Size = new System.Drawing.Size(955, 587);
            this.m_tabPageLog.TabIndex = 2;
            this.m_tabPageLog.Text = "Log";
            this.m_tabPageLog.UseVisualStyleBackColor = true;
            // 
            // textBoxLog
            // 
            this.textBoxLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxLog.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.textBoxLog.Location = new System.Drawing.Point(0, 0);
            this.textBoxLog.Multiline = true;
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.ReadOnly = true;
            this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxLog.Size = new System.Drawing.Size(955, 553);
            this.textBoxLog.TabIndex = 0;
            // 
            // panelLogCheck
            // 
            this.panelLogCheck.Controls.Add(this.checkBoxLogPause);
            this.panelLogCheck.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelLogCheck.Location = new System.Drawing.Point(0, 553);
            this.panelLogCheck.Name = "panelLogCheck";
            this.panelLogCheck.Size = new System.Drawing.Size(955, 34);
            this.panelLogCheck.TabIndex = 2;
            // 
            // checkBoxLogPause
            // 
            this.checkBoxLogPause.AutoSize = true;
            this.checkBoxLogPause.Location = new System.Drawing.Point(8, 3);
            this.checkBoxLogPause.Name = "checkBoxLogPause";
            this.checkBoxLogPause.Size = new System.Drawing.Size(162, 36);
            this.checkBoxLogPause.TabIndex = 1;
            this.checkBoxLogPause.Text = "Stop scroll";
            this.checkBoxLogPause.UseVisualStyleBackColor = true;
            // 
            // m_tabPage2D
            // 
            this.m_tabPage2D.AutoScroll = true;
            this.m_tabPage2D.BackColor = System.Drawing.Color.Transparent;
            this.m_tabPage2D.Controls.Add(this.toolStripContainer2D);
            this.m_tabPage2D.Location = new System.Drawing.Point(4, 54);
            this.m_tabPage2D.Margin = new System.Windows.Forms.Padding(4);
            this.m_tabPage2D.Name = "m_tabPage2D";
            this.m_tabPage2D.Size = new System.Drawing.Size(955, 587);
            this.m_tabPage2D.TabIndex = 3;
            this.m_tabPage2D.Text = "2D";
            this.m_tabPage2D.UseVisualStyleBackColor = true;
            // 
            // toolStripContainer2D
            // 
            // 
            // toolStripContainer2D.ContentPanel
            // 
            this.toolStripContainer2D.ContentPanel.Controls.Add(this.m_panel2D);
            this.toolStripContainer2D.ContentPanel.Margin = new System.Windows.Forms.Padding(4);
            this.toolStripContainer2D.ContentPanel.Size = new System.Drawing.Size(955, 562);
            this.toolStripContainer2D.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer2D.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer2D.Margin = new System.Windows.Forms.Padding(4);
            this.toolStripContainer2D.Name = "toolStripContainer2D";
            this.toolStripContainer2D.Size = new System.Drawing.Size(955, 587);
            this.toolStripContainer2D.TabIndex = 0;
            this.toolStripContainer2D.Text = "toolStripContainer2";
            // 
            // toolStripContainer2D.TopToolStripPanel
            // 
            this.toolStripContainer2D.TopToolStripPanel.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.toolStripContainer2D.TopToolStripPanel.MaximumSize = new System.Drawing.Size(1800, 100);
            // 
            // m_panel2D
            // 
            this.m_panel2D.BackColor = System.Drawing.SystemColors.Control;
            this.m_panel2D.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_panel2D.Location = new System.Drawing.Point(0, 0);
            this.m_panel2D.Margin = new System.Windows.Forms.Padding(4);
            this.m_panel2D.Name = "m_panel2D";
            this.m_panel2D.Size = new System.Drawing.Size(955, 562);
            this.m_panel2D.TabIndex = 0;
            // 
            // m_tabPageMotor
            // 
            this.m_tabPageMotor.AutoScroll = true;
            this.m_tabPageMotor.BackColor = System.Drawing.Color.Transparent;
            this.m_tabPageMotor.Controls.Add(this.m_ucPanMotor);
            this.m_tabPageMotor.Location = new System.Drawing.Point(4, 54);
            this.m_tabPageMotor.Name = "m_tabPageMotor";
            this.m_tabPageMotor.Padding = new System.Windows.Forms.Padding(4);
            this.m_tabPageMotor.Size = new System.Drawing.Size(955, 587);
            this.m_tabPageMotor.TabIndex = 4;
            this.m_tabPageMotor.Text = "Azimuth";
            this.m_tabPageMotor.UseVisualStyleBackColor = true;
            // 
            // m_ucPanMotor
            // 
            this.m_ucPanMotor.BackColor = System.Drawing.SystemColors.Control;
            this.m_ucPanMotor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_ucPanMotor.Location = new System.Drawing.Point(4, 4);
            this.m_ucPanMotor.Name = "m_ucPanMotor";
            this.m_ucPanMotor.OnSetZero = null;
            this.m_ucPanMotor.OnWorkAngleSet = null;
            this.m_ucPanMotor.Padding = new System.Windows.Forms.Padding(3);
            this.m_ucPanMotor.Size = new System.Drawing.Size(947, 579);
            this.m_ucPanMotor.TabIndex = 0;
            this.m_ucPanMotor.WorkAngle = 0D;
            this.m_ucPanMotor.ZeroKnown = false;
            this.m_ucPanMotor.ZeroPanIndex = -500D;
            // 
            // m_tabCamera
            // 
            this.m_tabCamera.AutoScroll = true;
            this.m_tabCamera.BackColor = System.Drawing.SystemColors.Control;
            this.m_tabCamera.Controls.Add(this.m_ucCameraOptions);
            this.m_tabCamera.Location = new System.Drawing.Point(4, 54);
            this.m_tabCamera.Name = "m_tabCamera";
            this.m_tabCamera.Padding = new System.Windows.Forms.Padding(3);
            this.m_tabCamera.Size = new System.Drawing.Size(955, 587);
            this.m_tabCamera.TabIndex = 6;
            this.m_tabCamera.Text = "Camera";
            // 
            // m_ucCameraOptions
            // 
            this.m_ucCameraOptions.BackColor = System.Drawing.Color.Transparent;
            this.m_ucCameraOptions.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_ucCameraOptions.Location = new System.Drawing.Point(0, 0);
            this.m_ucCameraOptions.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.m_ucCameraOptions.Name = "m_ucCameraOptions";
            this.m_ucCameraOptions.Size = new System.Drawing.Size(951, 612);
            this.m_ucCameraOptions.TabIndex = 0;
            // 
            // m_tabConnections
            // 
            this.m_tabConnections.AutoScroll = true;
            this.m_tabConnections.Controls.Add(this.groupBox2);
            this.m_tabConnections.Controls.Add(this.tbConnectedTo);
            this.m_tabConnections.Controls.Add(this.label5);
            this.m_tabConnections.Location = new System.Drawing.Point(4, 54);
            this.m_tabConnections.Name = "m_tabConnections";
            this.m_tabConnections.Size = new System.Drawing.Size(955, 587);
            this.m_tabConnections.TabIndex = 7;
            this.m_tabConnections.Text = "Connection";
            this.m_tabConnections.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.cbCheck);
            this.groupBox2.Controls.Add(this.tbAuto);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.cbOAD);
            this.groupBox2.Controls.Add(this.cbDisconnect);
            this.groupBox2.Controls.Add(this.cbReconnect);
            this.groupBox2.Controls.Add(this.m_btnSSID);
            this.groupBox2.Font = new System.Drawing.Font("Arial", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.groupBox2.Location = new System.Drawing.Point(19, 22);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(490, 442);
            this.groupBox2.TabIndex = 13;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Connection Options";
            // 
            // cbCheck
            // 
            this.cbCheck.AutoSize = true;
            this.cbCheck.Enabled = false;
            this.cbCheck.Font = new System.Drawing.Font("Arial", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbCheck.Location = new System.Drawing.Point(6, 308);
            this.cbCheck.Name = "cbCheck";
            this.cbCheck.Size = new System.Drawing.Size(348, 36);
            this.cbCheck.TabIndex = 18;
            this.cbCheck.Text = "Check connection by ping";
            this.cbCheck.UseVisualStyleBackColor = true;
            // 
            // tbAuto
            // 
            this.tbAuto.Font = new System.Drawing.Font("Arial", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tbAuto.Location = new System.Drawing.Point(63, 94);
            this.tbAuto.Name = "tbAuto";
            this.tbAuto.ReadOnly = true;
            this.tbAuto.Size = new System.Drawing.Size(292, 39);
            this.tbAuto.TabIndex = 17;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new System.Drawing.Point(70, 55);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(239, 32);
            this.label1.TabIndex = 16;
            this.label1.Text = "Autoconnect SSID";
            // 
            // cbOAD
            // 
            this.cbOAD.AutoSize = true;
            this.cbOAD.Enabled = false;
            this.cbOAD.Font = new System.Drawing.Font("Arial", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbOAD.Location = new System.Drawing.Point(6, 260);
            this.cbOAD.Name = "cbOAD";
            this.cbOAD.Size = new System.Drawing.Size(439, 36);
            this.cbOAD.TabIndex = 15;
            this.cbOAD.Text = "Open Autoconnect dialog on start";
            this.cbOAD.UseVisualStyleBackColor = true;
            // 
            // cbDisconnect
            // 
            this.cbDisconnect.AutoSize = true;
            this.cbDisconnect.Enabled = false;
            this.cbDisconnect.Font = new System.Drawing.Font("Arial", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbDisconnect.Location = new System.Drawing.Point(6, 212);
            this.cbDisconnect.Name = "cbDisconnect";
            this.cbDisconnect.Size = new System.Drawing.Size(482, 36);
            this.cbDisconnect.TabIndex = 14;
            this.cbDisconnect.Text = "Disconnect currently connected WiFi";
            this.cbDisconnect.UseVisualStyleBackColor = true;
            // 
            // cbReconnect
            // 
            this.cbReconnect.AutoSize = true;
            this.cbReconnect.Enabled = false;
            this.cbReconnect.Font = new System.Drawing.Font("Arial", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbReconnect.Location = new System.Drawing.Point(6, 164);
            this.cbReconnect.Name = "cbReconnect";
            this.cbReconnect.Size = new System.Drawing.Size(478, 36);
            this.cbReconnect.TabIndex = 13;
            this.cbReconnect.Text = "Reconnect on No Server Connection";
            this.cbReconnect.UseVisualStyleBackColor = true;
            // 
            // m_btnSSID
            // 
            this.m_btnSSID.Font = new System.Drawing.Font("Arial", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_btnSSID.Location = new System.Drawing.Point(63, 362);
            this.m_btnSSID.Name = "m_btnSSID";
            this.m_btnSSID.Size = new System.Drawing.Size(348, 55);
            this.m_btnSSID.TabIndex = 0;
            this.m_btnSSID.Text = "Change options...";
            this.m_btnSSID.UseVisualStyleBackColor = true;
            this.m_btnSSID.Click += new System.EventHandler(this.m_btnSSID_Click);
            // 
            // tbConnectedTo
            // 
            this.tbConnectedTo.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tbConnectedTo.Location = new System.Drawing.Point(515, 105);
            this.tbConnectedTo.Name = "tbConnectedTo";
            this.tbConnectedTo.ReadOnly = true;
            this.tbConnectedTo.Size = new System.Drawing.Size(348, 32);
            this.tbConnectedTo.TabIndex = 9;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Arial", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label5.Location = new System.Drawing.Point(541, 52);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(273, 32);
            this.label5.TabIndex = 8;
            this.label5.Text = "WiFi Manager Status";
            // 
            // m_tabBattery
            // 
            this.m_tabBattery.AutoScroll = true;
            this.m_tabBattery.Controls.Add(this.m_ucBattery);
            this.m_tabBattery.Location = new System.Drawing.Point(4, 54);
            this.m_tabBattery.Name = "m_tabBattery";
            this.m_tabBattery.Size = new System.Drawing.Size(955, 587);
            this.m_tabBattery.TabIndex = 8;
            this.m_tabBattery.Text = "Battery";
            this.m_tabBattery.UseVisualStyleBackColor = true;
            // 
            // m_ucBattery
            // 
            this.m_ucBattery.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ucBattery.Location = new System.Drawing.Point(0, 0);
            this.m_ucBattery.Margin = new System.Windows.Forms.Padding(27, 22, 27, 22);
            this.m_ucBattery.Name = "m_ucBattery";
            this.m_ucBattery.Size = new System.Drawing.Size(809, 605);
            this.m_ucBattery.TabIndex = 0;
            // 
            // mainToolStripTop
            // 
            this.mainToolStripTop.AllowMerge = false;
            this.mainToolStripTop.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.mainToolStripTop.Dock = System.Windows.Forms.DockStyle.None;
            this.mainToolStripTop.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.mainToolStripTop.ImageScalingSize = new System.Drawing.Size(48, 48);
            this.mainToolStripTop.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ButtonPreview,
            this.ButtonSelectArea,
            this.ButtonScan,
            this.ButtonStop,
            this.ButtonPowerOff});
            this.mainToolStripTop.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Table;
            this.mainToolStripTop.Location = new System.Drawing.Point(0, 0);
            this.mainToolStripTop.Name = "mainToolStripTop";
            this.mainToolStripTop.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.mainToolStripTop.Size = new System.Drawing.Size(129, 645);
            this.mainToolStripTop.Stretch = true;
            this.mainToolStripTop.TabIndex = 0;
            // 
            // ButtonPreview
            // 
            this.ButtonPreview.AutoSize = false;
            this.ButtonPreview.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.ButtonPreview.Image = ((System.Drawing.Image)(resources.GetObject("ButtonPreview.Image")));
            this.ButtonPreview.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.ButtonPreview.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ButtonPreview.Name = "ButtonPreview";
            this.ButtonPreview.Size = new System.Drawing.Size(128, 128);
            this.ButtonPreview.Text = "Park";
            this.ButtonPreview.ToolTipText = "Make a Preview Scan";
            // 
            // ButtonSelectArea
            // 
            this.ButtonSelectArea.AutoSize = false;
            this.ButtonSelectArea.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.ButtonSelectArea.Image = ((System.Drawing.Image)(resources.GetObject("ButtonSelectArea.Image")));
            this.ButtonSelectArea.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.ButtonSelectArea.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ButtonSelectArea.Name = "ButtonSelectArea";
            this.ButtonSelectArea.Size = new System.Drawing.Size(128, 128);
            this.ButtonSelectArea.Text = "ScanSelectedAreas";
            this.ButtonSelectArea.ToolTipText = "Scan Selected Area";
            // 
            // ButtonScan
            // 
            this.ButtonScan.AutoSize = false;
            this.ButtonScan.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.ButtonScan.Image = ((System.Drawing.Image)(resources.GetObject("ButtonScan.Image")));
            this.ButtonScan.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.ButtonScan.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ButtonScan.Name = "ButtonScan";
            this.ButtonScan.Size = new System.Drawing.Size(128, 128);
            this.ButtonScan.Text = "Scan";
            // 
            // ButtonStop
            // 
            this.ButtonStop.AutoSize = false;
            this.ButtonStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.ButtonStop.Image = ((System.Drawing.Image)(resources.GetObject("ButtonStop.Image")));
            this.ButtonStop.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.ButtonStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ButtonStop.Name = "ButtonStop";
            this.ButtonStop.Size = new System.Drawing.Size(128, 128);
            this.ButtonStop.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            this.ButtonStop.ToolTipText = "Stop Execution";
            // 
            // ButtonPowerOff
            // 
            this.ButtonPowerOff.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.ButtonPowerOff.AutoSize = false;
            this.ButtonPowerOff.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.ButtonPowerOff.Image = ((System.Drawing.Image)(resources.GetObject("ButtonPowerOff.Image")));
            this.ButtonPowerOff.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.ButtonPowerOff.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ButtonPowerOff.Name = "ButtonPowerOff";
            this.ButtonPowerOff.Size = new System.Drawing.Size(128, 128);
            // 
            // menuEject
            // 
            this.menuEject.Name = "ejectSdCardMenuItem";
            this.menuEject.Size = new System.Drawing.Size(209, 30);
            this.menuEject.Text = "Eject sd card";
            this.menuEject.Click += new System.EventHandler(this.menuEject_Click);
            // 
            // SPCFormManager
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(1092, 701);
            this.Controls.Add(this.toolStripContainer1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "SPCFormManager";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "RalvivikClient";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ValsaToManager_FormClosing);
            this.groupBoxStrrtup.ResumeLayout(false);
            this.groupBoxStrrtup.PerformLayout();
            this.toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.BottomToolStripPanel.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.LeftToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.LeftToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.m_tabControl.ResumeLayout(false);
            this.m_tabPageScan.ResumeLayout(false);
            this.m_tabPageOptions.ResumeLayout(false);
            this.m_tabPageLog.ResumeLayout(false);
            this.m_tabPageLog.PerformLayout();
            this.panelLogCheck.ResumeLayout(false);
            this.panelLogCheck.PerformLayout();
            this.m_tabPage2D.ResumeLayout(false);
            this.toolStripContainer2D.ContentPanel.ResumeLayout(false);
            this.toolStripContainer2D.ResumeLayout(false);
            this.toolStripContainer2D.PerformLayout();
            this.m_tabPageMotor.ResumeLayout(false);
            this.m_tabCamera.ResumeLayout(false);
            this.m_tabConnections.ResumeLayout(false);
            this.m_tabConnections.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.m_tabBattery.ResumeLayout(false);
            this.mainToolStripTop.ResumeLayout(false);
            this.mainToolStripTop.PerformLayout();
            this.ResumeLayout(false);

        }
     }
}

/*
 * Lays out the operator panel for scan setup and keeps it two-way bound to one shared
 * GUIScanParameters object. The constructor builds the designer layout and then adds a pan motor
 * control and an amplitude tab in code. Init stores the scanner and parameters, wires the pan
 * callbacks and the angle handlers, and initialises the resolution panel. Operator edits go
 * through guarded change handlers into m_params, which then recomputes its scan data and refreshes
 * ucViParams1. SyncUp runs the reverse path with the in_sync flag raised, and it needs both Init
 * and OutFileManager to be set first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using melvania.lib.Interfaces;
using melvania.lib.Gen;
using melvania.sc.RalvivikBridge;
using melvania.SdkEx.GUI;
using melvania.SdkEx.Processing;
using melvania.sc.Deflection;
using melvania.lib.Winc;
using System.IO;

namespace RalvivikExpressLite
{
  /// <summary>
  /// Operator panel for scan region, scan sides, azimuth, resolution and output name; edits go into
  /// the shared GUIScanParameters and SyncUp pushes them back into the controls.
  /// </summary>
  public class ucScanParameters : UserControl
  {
    ScannerSpherical m_scanner;
    /// <summary>
    /// Receives the displayed output path after each _SyncUp and after ScanFileName_Changed. It is
    /// checked for null before each call, so it can be left unassigned.
    /// </summary>
    public Action<string> OnFileNameChange;
    public ICameraHelper CamHelper;
    /// <summary>
    /// Set only by Init. Every change handler, SyncUp and RefreshData dereference it, so they all
    /// need Init to have run.
    /// </summary>
    GUIScanParameters m_params;
    /// <summary>
    /// Assigned through the OutFileManager property. It supplies WorkPath and WorkDirectory for the
    /// output-name box.
    /// </summary>
    OutFilenameManager m_outFileMgr;
    ucScanTabAmp m_ucScanTabAmp;


    /// <summary>
    /// The pan control and the amplitude tab are added between SuspendLayout and ResumeLayout, so
    /// the layout is computed once after both are in place.
    /// </summary>
    public ucScanParameters()
    {
      InitializeComponent();
      // The pan control is created here, outside InitializeComponent, and it must exist before
      // Init calls PanCtrl.Init on it.
      m_PanCtrl = new ucPanMotor();
      m_ucScanTabAmp = new ucScanTabAmp(); 
      this.panel2.SuspendLayout();
      this.groupPan.SuspendLayout();
      this.SuspendLayout();
      this.m_PanCtrl.Location = new System.Drawing.Point(20, 20);
      this.m_PanCtrl.TabIndex = 0;

      this.m_ucScanTabAmp.Name = "m_ucScanTabAmp";
      this.m_ucScanTabAmp.Location = new System.Drawing.Point(0,0);
      // Fill docking makes the tab take all of panel2, so the Location set above has no visible
      // effect.
      this.m_ucScanTabAmp.Dock = DockStyle.Fill; 
      this.m_ucScanTabAmp.TabIndex = 11;

      this.groupPan.Controls.Add(m_PanCtrl);
      this.panel2.Controls.Add(m_ucScanTabAmp); 
      
      this.panel2.ResumeLayout(false);
      this.groupPan.ResumeLayout(false);
      this.ResumeLayout(false);
      // Edits made inside the resolution panel are reported through its OnModify callback to
      // m_Sync.
      this.ucViParams1.OnModify = new EventHandler(m_Sync); 
      SetToolTipFun();      
    }

    /// <summary>
    /// Attaches the hover hint to the "..." button. It runs again after each file-name change.
    /// </summary>
    void SetToolTipFun()
    {
      ToolTip fToolTip = new ToolTip();
      fToolTip.SetToolTip(this.mb_ModifyFileName, "Change output filename");      
    }
    private void m_Sync(object sender, EventArgs e)
    {
    }

    public void Detach()
    {
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // components is null here and never assigned, so this branch is skipped and only
      // base.Dispose runs.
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
      this.m_scanRegion = new System.Windows.Forms.GroupBox();
      this.m_CBPreview = new System.Windows.Forms.RadioButton();
      this.mb_Right = new melvania.SdkEx.GUI.ucUpAndDown();
      this.label4 = new System.Windows.Forms.Label();
      this.mb_Left = new melvania.SdkEx.GUI.ucUpAndDown();
      this.label3 = new System.Windows.Forms.Label();
      this.mr_Sector_Scan = new System.Windows.Forms.RadioButton();
      this.mr_FullVolume = new System.Windows.Forms.RadioButton();
      this.groupPan = new System.Windows.Forms.GroupBox();
      this.m_scanOutputGroup = new System.Windows.Forms.GroupBox();
      this.m_btnName = new System.Windows.Forms.Button();
      this.mb_ModifyFileName = new System.Windows.Forms.Button();
      this.ml_outFileName = new System.Windows.Forms.TextBox();
      this.panel2 = new System.Windows.Forms.Panel();
      this.panel1 = new System.Windows.Forms.Panel();
      this.groupScanSides = new System.Windows.Forms.GroupBox();
      this.m_rbBothSides = new System.Windows.Forms.RadioButton();
      this.m_rbBackSide = new System.Windows.Forms.RadioButton();
      this.m_rbScanFront = new System.Windows.Forms.RadioButton();
      this.ucViParams1 = new melvania.SdkEx.GUI.ucViParams();
      this.checkBox1 = new System.Windows.Forms.CheckBox();
      this.m_scanRegion.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.mb_Right)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.mb_Left)).BeginInit();
      this.m_scanOutputGroup.SuspendLayout();
      this.panel1.SuspendLayout();
      this.groupScanSides.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_scanRegion
      // 
      this.m_scanRegion.Controls.Add(this.m_CBPreview);
      this.m_scanRegion.Controls.Add(this.mb_Right);
      this.m_scanRegion.Controls.Add(this.label4);
      this.m_scanRegion.Controls.Add(this.mb_Left);
      this.m_scanRegion.Controls.Add(this.label3);
      this.m_scanRegion.Controls.Add(this.mr_Sector_Scan);
      this.m_scanRegion.Controls.Add(this.mr_FullVolume);
      this.m_scanRegion.Location = new System.Drawing.Point(8, 77);
      this.m_scanRegion.Name = "m_scanRegion";
      this.m_scanRegion.Size = new System.Drawing.Size(319, 116);
      this.m_scanRegion.TabIndex = 0;
      this.m_scanRegion.TabStop = false;
      this.m_scanRegion.Text = "Scan Region";
      // 
      // m_CBPreview
      // 
      this.m_CBPreview.Location = new System.Drawing.Point(8, 86);
      this.m_CBPreview.Name = "m_CBPreview";
      this.m_CBPreview.Size = new System.Drawing.Size(224, 24);
      this.m_CBPreview.TabIndex = 33;
      this.m_CBPreview.Text = "Scan From Preview Selection";
      this.m_CBPreview.CheckedChanged += new System.EventHandler(this.mr_FullVolume_CheckedChanged);
      // 
      // mb_Right
      // 
      this.mb_Right.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.mb_Right.ForeColor = System.Drawing.SystemColors.Highlight;
      this.mb_Right.Location = new System.Drawing.Point(261, 57);
      this.mb_Right.Maximum = new decimal(new int[] {
            2520,
            0,
            0,
            0});
      this.mb_Right.Minimum = new decimal(new int[] {
            2519,
            0,
            0,
            -2147483648});
      this.mb_Right.Name = "mb_Right";
      this.mb_Right.Size = new System.Drawing.Size(50, 21);
      this.mb_Right.TabIndex = 24;
      this.mb_Right.Value = new decimal(new int[] {
            185,
            0,
            0,
            0});
      // 
      // label4
      // 
      this.label4.Location = new System.Drawing.Point(232, 62);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(66, 20);
      this.label4.TabIndex = 23;
      this.label4.Text = "To:";
      // 
      // mb_Left
      // 
      this.mb_Left.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.mb_Left.ForeColor = System.Drawing.SystemColors.Highlight;
      this.mb_Left.Location = new System.Drawing.Point(169, 58);
      this.mb_Left.Maximum = new decimal(new int[] {
            2519,
            0,
            0,
            0});
      this.mb_Left.Minimum = new decimal(new int[] {
            2520,
            0,
            0,
            -2147483648});
      this.mb_Left.Name = "mb_Left";
      this.mb_Left.Size = new System.Drawing.Size(41, 21);
      this.mb_Left.TabIndex = 22;
      // 
      // label3
      // 
      this.label3.Location = new System.Drawing.Point(120, 60);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(43, 20);
      this.label3.TabIndex = 21;
      this.label3.Text = "From:";
      // 
      // mr_Sector_Scan
      // 
      this.mr_Sector_Scan.Checked = true;
      this.mr_Sector_Scan.Location = new System.Drawing.Point(8, 56);
      this.mr_Sector_Scan.Name = "mr_Sector_Scan";
      this.mr_Sector_Scan.Size = new System.Drawing.Size(126, 24);
      this.mr_Sector_Scan.TabIndex = 20;
      this.mr_Sector_Scan.TabStop = true;
      this.mr_Sector_Scan.Text = "Sector scan:";
      this.mr_Sector_Scan.CheckedChanged += new System.EventHandler(this.mr_FullVolume_CheckedChanged);
      // 
      // mr_FullVolume
      // 
      this.mr_FullVolume.Location = new System.Drawing.Point(8, 24);
      this.mr_FullVolume.Name = "mr_FullVolume";
      this.mr_FullVolume.Size = new System.Drawing.Size(140, 24);
      this.mr_FullVolume.TabIndex = 19;
      this.mr_FullVolume.Text = "Full Volume";
      this.mr_FullVolume.CheckedChanged += new System.EventHandler(this.mr_FullVolume_CheckedChanged);
      // 
      // groupPan
      // 
      this.groupPan.Location = new System.Drawing.Point(8, 199);
      this.groupPan.Name = "groupPan";
      this.groupPan.Size = new System.Drawing.Size(375, 139);
      this.groupPan.TabIndex = 31;
      this.groupPan.TabStop = false;
      this.groupPan.Text = "Azimuth Positioning";
      // 
      // m_scanOutputGroup
      // 
      this.m_scanOutputGroup.Controls.Add(this.m_btnName);
      this.m_scanOutputGroup.Controls.Add(this.mb_ModifyFileName);
      this.m_scanOutputGroup.Controls.Add(this.ml_outFileName);
      this.m_scanOutputGroup.Location = new System.Drawing.Point(8, 531);
      this.m_scanOutputGroup.Name = "m_scanOutputGroup";
      this.m_scanOutputGroup.Size = new System.Drawing.Size(503, 62);
      this.m_scanOutputGroup.TabIndex = 10;
      this.m_scanOutputGroup.TabStop = false;
      this.m_scanOutputGroup.Text = "Output Filename:";
      // 
      // m_btnName
      // 
      this.m_btnName.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.m_btnName.Location = new System.Drawing.Point(421, 20);
      this.m_btnName.Name = "m_btnName";
      this.m_btnName.Size = new System.Drawing.Size(76, 30);
      this.m_btnName.TabIndex = 9;
      this.m_btnName.Text = "Name...";
      this.m_btnName.Click += new System.EventHandler(this.m_btnName_Click);
      // 
      // mb_ModifyFileName
      // 
      this.mb_ModifyFileName.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.mb_ModifyFileName.Location = new System.Drawing.Point(381, 20);
      this.mb_ModifyFileName.Name = "mb_ModifyFileName";
      this.mb_ModifyFileName.Size = new System.Drawing.Size(34, 30);
      this.mb_ModifyFileName.TabIndex = 7;
      this.mb_ModifyFileName.Text = "...";
      this.mb_ModifyFileName.Click += new System.EventHandler(this.mb_ModifyFileName_Click);
      // 
      // ml_outFileName
      // 
      this.ml_outFileName.Location = new System.Drawing.Point(8, 26);
      this.ml_outFileName.Name = "ml_outFileName";
      this.ml_outFileName.ReadOnly = true;
      this.ml_outFileName.Size = new System.Drawing.Size(367, 20);
      this.ml_outFileName.TabIndex = 8;
      // 
      // panel2
      // 
      this.panel2.Location = new System.Drawing.Point(8, 8);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(503, 63);
      this.panel2.TabIndex = 12;
      this.panel2.Paint += new System.Windows.Forms.PaintEventHandler(this.panel2_Paint);
      // 
      // panel1
      // 
      this.panel1.AutoScroll = true;
      this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.panel1.Controls.Add(this.groupScanSides);
      this.panel1.Controls.Add(this.panel2);
      this.panel1.Controls.Add(this.groupPan);
      this.panel1.Controls.Add(this.m_scanOutputGroup);
      this.panel1.Controls.Add(this.ucViParams1);
      this.panel1.Controls.Add(this.m_scanRegion);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel1.Location = new System.Drawing.Point(4, 8);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(528, 607);
      this.panel1.TabIndex = 0;
      this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
      // 
      // groupScanSides
      // 
      this.groupScanSides.Controls.Add(this.m_rbBothSides);
      this.groupScanSides.Controls.Add(this.m_rbBackSide);
      this.groupScanSides.Controls.Add(this.m_rbScanFront);
      this.groupScanSides.Location = new System.Drawing.Point(345, 77);
      this.groupScanSides.Name = "groupScanSides";
      this.groupScanSides.Size = new System.Drawing.Size(166, 116);
      this.groupScanSides.TabIndex = 32;
      this.groupScanSides.TabStop = false;
      this.groupScanSides.Text = "Scan Sides";
      // 
      // m_rbBothSides
      // 
      this.m_rbBothSides.AutoSize = true;
      this.m_rbBothSides.Checked = true;
      this.m_rbBothSides.Location = new System.Drawing.Point(7, 90);
      this.m_rbBothSides.Name = "m_rbBothSides";
      this.m_rbBothSides.Size = new System.Drawing.Size(47, 17);
      this.m_rbBothSides.TabIndex = 0;
      this.m_rbBothSides.TabStop = true;
      this.m_rbBothSides.Text = "Both";
      this.m_rbBothSides.UseVisualStyleBackColor = true;
      this.m_rbBothSides.CheckedChanged += new System.EventHandler(this.mr_FullVolume_CheckedChanged);
      // 
      // m_rbBackSide
      // 
      this.m_rbBackSide.AutoSize = true;
      this.m_rbBackSide.Location = new System.Drawing.Point(7, 60);
      this.m_rbBackSide.Name = "m_rbBackSide";
      this.m_rbBackSide.Size = new System.Drawing.Size(50, 17);
      this.m_rbBackSide.TabIndex = 0;
      this.m_rbBackSide.Text = "Back";
      this.m_rbBackSide.UseVisualStyleBackColor = true;
      this.m_rbBackSide.CheckedChanged += new System.EventHandler(this.mr_FullVolume_CheckedChanged);
      // 
      // m_rbScanFront
      // 
      this.m_rbScanFront.AutoSize = true;
      this.m_rbScanFront.Location = new System.Drawing.Point(7, 30);
      this.m_rbScanFront.Name = "m_rbScanFront";
      this.m_rbScanFront.Size = new System.Drawing.Size(49, 17);
      this.m_rbScanFront.TabIndex = 0;
      this.m_rbScanFront.Text = "Front";
      this.m_rbScanFront.UseVisualStyleBackColor = true;
      this.m_rbScanFront.CheckedChanged += new System.EventHandler(this.mr_FullVolume_CheckedChanged);
      // 
      // ucViParams1
      // 
      this.ucViParams1.Location = new System.Drawing.Point(3, 349);
      this.ucViParams1.Name = "ucViParams1";
      this.ucViParams1.Size = new System.Drawing.Size(518, 176);
      this.ucViParams1.TabIndex = 9;
      // 
      // checkBox1
      // 
      this.checkBox1.AutoSize = true;
      this.checkBox1.Location = new System.Drawing.Point(16, 87);
      this.checkBox1.Name = "checkBox1";
      this.checkBox1.Size = new System.Drawing.Size(75, 21);
      this.checkBox1.TabIndex = 1;
      this.checkBox1.Text = "Search";
      this.checkBox1.UseVisualStyleBackColor = true;
      // 
      // ucScanParameters
      // 
      this.Controls.Add(this.panel1);
      this.Name = "ucScanParameters";
      this.Padding = new System.Windows.Forms.Padding(4, 8, 4, 8);
      this.Size = new System.Drawing.Size(536, 623);
      this.m_scanRegion.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.mb_Right)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.mb_Left)).EndInit();
      this.m_scanOutputGroup.ResumeLayout(false);
      this.m_scanOutputGroup.PerformLayout();
      this.panel1.ResumeLayout(false);
      this.groupScanSides.ResumeLayout(false);
      this.groupScanSides.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.GroupBox m_scanRegion;
    /// <summary>
    /// Public so that callers outside the panel can read or set the preview-selection mode
    /// directly.
    /// </summary>
    public System.Windows.Forms.RadioButton m_CBPreview;
    private System.Windows.Forms.GroupBox groupPan;
    /// <summary>
    /// Decimal arrays whose last element is -2147483648 are negative, so this control ranges from
    /// -2519 to 2520. mb_Left ranges from -2520 to 2519.
    /// </summary>
    public melvania.SdkEx.GUI.ucUpAndDown mb_Right;
    private System.Windows.Forms.Label label4;
    public melvania.SdkEx.GUI.ucUpAndDown mb_Left;
    private System.Windows.Forms.Label label3;
    public System.Windows.Forms.RadioButton mr_Sector_Scan;
    public System.Windows.Forms.RadioButton mr_FullVolume;
    public melvania.SdkEx.GUI.ucViParams ucViParams1;
    private System.Windows.Forms.GroupBox m_scanOutputGroup;
    private System.Windows.Forms.Button mb_ModifyFileName;
    /// <summary>
    /// Read-only to the operator, so the text changes only through SyncUp, the Name dialog or the
    /// file-name handlers.
    /// </summary>
    private System.Windows.Forms.TextBox ml_outFileName;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Button m_btnName;
    private System.Windows.Forms.GroupBox groupScanSides;
    private System.Windows.Forms.RadioButton m_rbBothSides;
    private System.Windows.Forms.RadioButton m_rbBackSide;
    private System.Windows.Forms.RadioButton m_rbScanFront;
    private System.Windows.Forms.CheckBox checkBox1;
    private System.ComponentModel.Container components = null;


    ucPanMotor m_PanCtrl;



    /// <summary>
    /// Reloads the resolution panel from m_params after the parameters have changed elsewhere. It
    /// needs Init to have run.
    /// </summary>
    public void RefreshData()
    {
      ucViParams1.Init(m_params);
    }
    /// <summary>
    /// True only while _SyncUp is writing into the controls.
    /// </summary>
    bool in_sync;
    /// <summary>
    /// True while one of the change handlers is running, so that control changes made inside a
    /// handler do not start it again.
    /// </summary>
    bool m_bincallback;
    
    /// <summary>
    /// All value-change handlers are subscribed here, so m_params is set before any of them can
    /// run.
    /// </summary>
    public void Init(ScannerSpherical scanner, GUIScanParameters _params)
    {

      m_scanner = scanner;
      m_params = _params;
      // The callbacks are assigned before PanCtrl.Init, so they are already in place when the pan
      // control is set up with its axis.
      m_PanCtrl.OnSetZero = new OnSetZeroDelegate(OnPanSetZero);
      m_PanCtrl.OnWorkAngleSet = new OnWorkAngleSetDelegate(OnPanAngleSet);
      IAzimuthAxis axis = Scan.Modules.GetPanAxis(); 
      PanCtrl.Init(axis);       
      ucViParams1.Init(m_params);
      EventHandler eh = new EventHandler(mb_Right_ValueChanged);
      mb_Right.ValueChanged += eh; 
      mb_Right.LostFocus += eh;
      eh = new EventHandler(mb_Left_ValueChanged);
      mb_Left.ValueChanged += eh;
      mb_Left.LostFocus += eh;

      eh = new EventHandler(m_RotAngNUDPan_ValueChanged);
      PanCtrl.RotAngNUD.ValueChanged += eh;
      PanCtrl.RotAngNUD.LostFocus += eh;      

      // The Name... dialog button is shown only when SscanMain.IsMaint() is true, while the "..."
      // button stays visible.
      if (!SscanMain.IsMaint())
      {
        m_btnName.Visible = false; 
      }
    }
    public void UpdateUserPanAngle()
    {
      // May be called from a worker thread. The call is re-posted to the UI thread, and this pass
      // returns at once.
      if (this.InvokeRequired)
      {
        this.Invoke(new Action(UpdateUserPanAngle));
        return;
      }
      // F0 rounds to whole degrees. 12.6 shows as 13.
      PanCtrl.UserAngleLable.Text = m_params.UserAngle.ToString("F0");
      PanCtrl.UpdateAbs();
    }
    private void ucPanTargeting_Load(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Exposes the pan control's motor, which is available only once Init has given the pan control
    /// its axis.
    /// </summary>
    public IMotorAxis PanMotor
    {
      get
      {
        return this.PanCtrl.Motor;
      }
    }

    /// <summary>
    /// The pan control's callbacks only write UserAngle. The label is updated separately through
    /// UpdateUserPanAngle.
    /// </summary>
    void OnPanAngleSet(double newang)
    {
      m_params.UserAngle = newang;
    }
    void OnPanSetZero()
    {
      m_params.UserAngle = 0;
    }

    internal ucPanMotor PanCtrl
    {
      get
      {
        return m_PanCtrl;
      }
    }

   /// <summary>
   /// Pushes m_params into the controls by passing this control and _SyncUp to InvHelper.Call.
   /// </summary>
   public void SyncUp()
    {
     InvHelper.Call(this, _SyncUp);
     
   }
   public void _SyncUp(params object[] pars)
   {
     
     // Raised so that setting the controls below does not run their change handlers and write back
     // into m_params.
     in_sync = true; 
      mb_Left.Value = (decimal)m_params.LeftAngle;
      mb_Right.Value = (decimal)m_params.RightAngle;
      // The three region buttons share one group box. For any of the three known ScanMode values
      // exactly one of them ends up checked.
      mr_FullVolume.Checked = (m_params.ScanMode == ScanAreasMode.FullScan);
      mr_Sector_Scan.Checked=(m_params.ScanMode==ScanAreasMode.Sector);
      m_CBPreview.Checked = (m_params.ScanMode == ScanAreasMode.Preview); 


      // ScanMask 1, 2 and 3 map to front, back and both. Any other value leaves all three side
      // buttons unchecked.
      m_rbBackSide.Checked = (m_params.ScanMask == 2);
      m_rbScanFront.Checked = (m_params.ScanMask == 1);
      m_rbBothSides.Checked = (m_params.ScanMask == 3);
      // OutFileManager must be set before the first SyncUp, or this line throws.
      ml_outFileName.Text = m_outFileMgr.WorkPath;
      // The listener is told about the path on every sync, even when the path has not changed.
      if (OnFileNameChange != null)
      {
        OnFileNameChange(ml_outFileName.Text);
      }      
     in_sync = false;    
     if(m_first)
     {
       m_first = false;
     }
   }

   /// <summary>
   /// Reads the radio button itself, not m_params.ScanMode, so it reflects what the operator
   /// currently sees.
   /// </summary>
   public bool bFromPreview()
   {
     return m_CBPreview.Checked;
   }

   public void SetPreviewMode()
   {
     if (this.InvokeRequired)
     {
       // ml_outFileName lives on this control's thread, so invoking through it runs this method
       // again on the UI thread.
       ml_outFileName.Invoke(new MethodInvoker(SetPreviewMode));
       return;
     }
     // Setting Checked to a value it already has raises no CheckedChanged event. If the button was
     // already checked, the handler is called directly so the mode is still applied.
     bool newmode = this.m_CBPreview.Checked;
     m_CBPreview.Checked= true;
     if (newmode)
     {
       mr_FullVolume_CheckedChanged(null,null);
     }
   }
   /// <summary>
   /// Follows the same pattern as SetPreviewMode. The direct handler call covers the case where the
   /// sector button was already checked.
   /// </summary>
   public void SetSectorScanMode()
   {
     if (this.InvokeRequired)
     {
       ml_outFileName.Invoke(new MethodInvoker(SetSectorScanMode));
       return;
     }
     bool newmode = this.mr_Sector_Scan.Checked;
     mr_Sector_Scan.Checked= true;
     if (newmode)
     {
       mr_FullVolume_CheckedChanged(null, null);
     }
   }



   void SetFov()
   {
     // Only sector mode clamps. Left 30 and right 10 become left 30 and right 30.
     if (m_params.ScanMode == ScanAreasMode.Sector)
     {
       if (m_params.RightAngle < m_params.LeftAngle)
         m_params.RightAngle = m_params.LeftAngle;
     }
   }

   /// <summary>
   /// TargetingControl and ScanRegion return the same group box.
   /// </summary>
   public Control TargetingControl
   {
     get
     {
       return this.m_scanRegion;
     }
   }
   /// <summary>
   /// ScanControl and ScannerTabAmp return the same amplitude tab.
   /// </summary>
   public Control ScanControl
   {
     get
     {
        return this.m_ucScanTabAmp; 
     }
   }
   public Control ScanRegion
   {
     get
     {
       return this.m_scanRegion;
     }
   }
   public Control ScanSides
   {
     get
     {
       return this.groupScanSides;
     }
   }
   public Control ScanResolution
   {
     get
     {
       return this.ucViParams1;
     }
   }
   public Control ScanOutput
   {
     get
     {
       return  this.m_scanOutputGroup;
     }
   }
   public Control ScanAzimuth
   {
     get
     {
       return this.groupPan;
     }
   }
   
    private void mr_FullVolume_CheckedChanged(object sender, EventArgs e)
    {
      // One handler serves all five radio buttons. in_sync stops the controls that SyncUp sets
      // from writing back into m_params, and m_bincallback stops nested change events from running
      // it again.
      if (in_sync || m_bincallback) return;
      
      try
      {
        m_bincallback = true;
        // ScanMask is reset to 3 first, and only sector mode narrows it to 1 (front) or 2 (back).
        // Full volume and preview always scan both sides, whatever side button is checked.
        m_params.ScanMask = 3; //disable user setting
        // The checks run in a fixed order: full volume first, then preview, and sector otherwise.
        // For example, sector with Back checked gives ScanMode Sector and ScanMask 2, while full
        // volume with Back checked gives FullScan and ScanMask 3.
        if (this.mr_FullVolume.Checked)
        {
          m_params.ScanMode = ScanAreasMode.FullScan;
        }
        else
          if (m_CBPreview.Checked)
          {
            m_params.ScanMode = ScanAreasMode.Preview;
          }
          else
          {
            m_params.ScanMode = ScanAreasMode.Sector;
            if (m_rbScanFront.Checked)
            {
              m_params.ScanMask = 1;
            }
            else
              if (m_rbBackSide.Checked)
              {
                m_params.ScanMask = 2;
              }
          }
        // Runs before UpdateScanData so the derived scan data never sees a sector whose right edge
        // is below its left edge.
        SetFov();

        // The derived scan data is recomputed from the new mode and mask, and then the resolution
        // panel reloads the values it shows.
        m_params.UpdateScanData();
        this.ucViParams1.SyncUpParameters();
      }
      catch (Exception ex)
      {
        // The error is logged and not rethrown, so m_params may keep the part of the update made
        // before the failure.
        LogWin.TraceError(ex);
      }
      finally
      {
        m_bincallback = false; 
      }
    }

    void mb_Left_ValueChanged(object sender, EventArgs e)
    {
      if (in_sync || m_bincallback) return;

      try
      {
        m_bincallback = true;
        // LostFocus runs this handler too, so the value is committed again when the field loses
        // focus.
        m_params.LeftAngle = (double)this.mb_Left.Value;
        // With right 10 and new left 30, the right edge becomes 30 and the right control is moved
        // to match.
        if (m_params.RightAngle < m_params.LeftAngle)
        {
          m_params.RightAngle = m_params.LeftAngle;
          // Moving the right control raises its ValueChanged event. m_bincallback, still set here,
          // makes mb_Right_ValueChanged return without work.
          mb_Right.Value = (decimal)m_params.RightAngle;
        }
        m_params.UpdateScanData();
        this.ucViParams1.SyncUpParameters();
      }
      catch (Exception ex)
      {
        LogWin.TraceError(ex);
      }
      finally
      {
        m_bincallback = false; 
      }


    }

    void mb_Right_ValueChanged(object sender, EventArgs e)
    {
      if (in_sync || m_bincallback) return;
      try
      {
        m_bincallback = true;
        // The control's decimal value is stored as a double, and the range check is then done on
        // the stored values.
        m_params.RightAngle = (double)this.mb_Right.Value;
        // A right edge below the left edge is pushed back up. With left 40, typing 20 gives right
        // 40.
        if (m_params.RightAngle < m_params.LeftAngle)
        {
          m_params.RightAngle = m_params.LeftAngle;
          this.mb_Right.Value = (decimal)m_params.RightAngle;
        }
        m_params.UpdateScanData();
        this.ucViParams1.SyncUpParameters();
      }
      catch (Exception ex)
      {
        LogWin.TraceError(ex);
      }
      finally
      {
        m_bincallback = false; 
      }
    }

    void m_RotAngNUDPan_ValueChanged(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Carries the pending name into ScanFileName, because MethodInvoker cannot pass arguments.
    /// </summary>
    string m_val;

    private void mb_ModifyFileName_Click(object sender, EventArgs e)
    {
      // The manager chooses the new name, and the box is then filled from its WorkPath.
      m_outFileMgr.SetFilename();      
      m_val = m_outFileMgr.WorkPath;
      ScanFileName();
      SetToolTipFun(); 
    }
    void ScanFileName()
    {
      ml_outFileName.Text = m_val;
      // Only SelectionLength is set, and SelectionStart is left where it was.
      ml_outFileName.SelectionLength = ml_outFileName.Text.Length;
    }
    void ScanFileName_Changed(string name, object val)
    {
      // val must be a string. Any other type makes this cast throw InvalidCastException before the
      // box is touched.
      m_val = (string)val;
      // Invoke is synchronous, so the text read below already holds the new name.
      ml_outFileName.Invoke(new MethodInvoker(ScanFileName));
      if (OnFileNameChange != null)
      {
        OnFileNameChange(ml_outFileName.Text);
      }      
    }

    private void panel2_Paint(object sender, PaintEventArgs e)
    {

    }

    /// <summary>
    /// Get/Set OutputFileManager
    /// </summary>
    public OutFilenameManager OutFileManager
    {
      get
      {
        return m_outFileMgr;
      }
      set
      {
        m_outFileMgr = value;
      }
    }

    /// <summary>
    /// Write-only, and the value is passed straight on to the amplitude tab.
    /// </summary>
    public string ScannerStatus
    {
      set
      {
        m_ucScanTabAmp.ScannerStatus = value;
      }
     
    }
    public Control ScannerTabAmp
    {
      get
      {
        return m_ucScanTabAmp; 

      }
    }

    public void SetBothSides()
    {
      // This setter is not guarded by in_sync. Checking Both raises CheckedChanged, which rebuilds
      // ScanMode and ScanMask from the current buttons, but only when Both was not already
      // checked.
      this.m_rbBothSides.Checked = true;
      this.m_rbBackSide.Checked = this.m_rbScanFront.Checked = false;
    }
    private void panel1_Paint(object sender, PaintEventArgs e)
    {

    }
    bool m_first = true;
    /// <summary>
    /// Any exception here is swallowed without logging, while the change handlers log theirs
    /// through LogWin.
    /// </summary>
    private void m_btnName_Click(object sender, EventArgs e)
    {
      DialogResult dr = DialogResult.Cancel;
      try
      {
        // The dialog gets the manager and the current scan data. The chosen name is then read from
        // the static ScanNameDialog.ScanFileName after the dialog closes.
        ScanNameDialog dlg = new ScanNameDialog(m_outFileMgr, this.m_params.ScanData);
        dr = dlg.ShowDialog(this);
        // Cancel leaves both the text box and WorkPath unchanged.
        if (dr != DialogResult.OK)
          return;

        // Only the file name comes from the dialog; the directory always comes from the manager's
        // WorkDirectory.
        ml_outFileName.Text = Path.Combine(m_outFileMgr.WorkDirectory, ScanNameDialog.ScanFileName);
        ml_outFileName.SelectionLength = ml_outFileName.Text.Length;
        // WorkPath is updated last, so an exception while building the path leaves the manager's
        // old path in place.
        m_outFileMgr.WorkPath = ml_outFileName.Text;
      }
      catch
      {
      }
    }
  }
}

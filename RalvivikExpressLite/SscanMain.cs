/*
 * Main window of a scanner application: it builds the menus, a command toolbar, a left settings
 * panel and a right view area, and it reports the camera status. InitializeComponent lays out a
 * ToolStripContainer. The menu strip sits in the container's top panel and the status strip in its
 * bottom panel. The content panel holds a left panel and a right panel, with a splitter between
 * them. The left panel stacks the settings tab control above the log panel. The shared toolbar
 * click handler receives every toolbar button click. InitTabMaint and InitTabCalibrate append tabs
 * to the settings control at run time, and Maint must come before Calibration.
 * GetAndUpdateCameraStatus lazily caches a camera helper taken from ModuleManager.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.ComponentModel;
using System.Management;
using melvania.lib.Layers;
using melvania.lib.MaskView;
using System.Windows.Forms;
using melvania.sc.HWCore;
using melvania.sc.HWCameras;
using melvania.sc.ScanLib;
using melvania.SdkEx.GUI;
using melvania.SdkEx.Processing;
using norlania.lib.math;
using melvania.lib.Interfaces;
using melvania.lib.RSParm;
using melvania.lib.Resources;
using melvania.sc.RalvivikBridge;
using melvania.scanProc.ScanRTProcess;

namespace RalvivikExpressLite
{
	/// <summary>
	/// Summary description for SscanMain.
	/// </summary>   
	public partial class SscanMain : System.Windows.Forms.Form,
		ISyncDown,
		IProcess,
		IShowCommonDialog
	{
		#region fields
		/// <summary>
		/// Owns notifyIcon1 and both image lists, which are constructed with it, so disposing this
		/// container disposes them as well.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuStrip mainMenu1;
		private System.Windows.Forms.ToolStripMenuItem m_fileMenu;
		private System.Windows.Forms.ToolStripMenuItem m_saveAsItem;
		private System.Windows.Forms.ToolStripMenuItem m_miSaveBitmap;
		private System.Windows.Forms.ToolStripMenuItem menu_save_bmp_sc;
		private System.Windows.Forms.ToolStripMenuItem menu_save_bmp;
		private System.Windows.Forms.ToolStripMenuItem menu_save_dmap;
		private System.Windows.Forms.ToolStripSeparator menuItem3;
		private System.Windows.Forms.ToolStripMenuItem m_miResetParameters;
		private System.Windows.Forms.ToolStripMenuItem m_miCleanParameters;
		private System.Windows.Forms.ToolStripMenuItem m_miReReg;
		private System.Windows.Forms.ToolStripMenuItem m_miTestScParams;
		private System.Windows.Forms.ToolStripSeparator menuItem1;
		private System.Windows.Forms.ToolStripMenuItem m_miExport;
		private System.Windows.Forms.ToolStripMenuItem m_miExportFilters;
		private System.Windows.Forms.ToolStripMenuItem m_miImportFilters;
		private System.Windows.Forms.ToolStripMenuItem m_miExportPrefs;
		private System.Windows.Forms.ToolStripMenuItem m_miImportPrefs;
		private System.Windows.Forms.ToolStripMenuItem m_miCreateUserCfg;
		private System.Windows.Forms.ToolStripMenuItem m_miLoadUserCfgs;
		private System.Windows.Forms.ToolStripSeparator menuItem10;
		private System.Windows.Forms.ToolStripMenuItem m_LoadScan;
		private System.Windows.Forms.ToolStripMenuItem m_miLoadProject;
		private System.Windows.Forms.ToolStripSeparator menuItem2;
		private System.Windows.Forms.ToolStripMenuItem m_exitItem;
		private System.Windows.Forms.ToolStripMenuItem m_viewMenu;
		private System.Windows.Forms.ToolStripMenuItem m_view2DRangeItem;
		/// <summary>
		/// Starts checked. It shares OnShowHideWindow with m_miLogWin and m_miSettings, so that
		/// handler must tell the three items apart by sender.
		/// </summary>
		private System.Windows.Forms.ToolStripMenuItem m_miDialogs;
		private System.Windows.Forms.ToolStripSeparator menuItem4;
		private System.Windows.Forms.ToolStripMenuItem m_toolsMenu;
		/// <summary>
		/// Has a Click handler but starts with Visible set to false, so users cannot reach it until
		/// something shows it.
		/// </summary>
		private System.Windows.Forms.ToolStripMenuItem menuItem9;
		private System.Windows.Forms.ToolStripMenuItem m_regularScanItem;
		private System.Windows.Forms.ToolStripMenuItem m_processItem;
		private System.Windows.Forms.ToolStripSeparator menuItem5;
		private System.Windows.Forms.ToolStripMenuItem m_miSplit;
		private System.Windows.Forms.ToolStripMenuItem m_miSysOpt;
		private System.Windows.Forms.ToolStripMenuItem m_helpMenu;
		private System.Windows.Forms.ToolStripMenuItem m_aboutItem;
		private System.Windows.Forms.ToolStripMenuItem m_maintMenu;
		private System.Windows.Forms.ToolStripMenuItem m_miLogWin;
		private System.Windows.Forms.ToolStripMenuItem m_miSettings;
		/// <summary>
		/// ContentPanel receives panel1, then splitter1, then panel2. WinForms docks controls in
		/// reverse order of that collection, so panel2 takes the left 290 px first, this splitter
		/// docks beside it and panel1 fills the rest. Changing the Add order changes this layout.
		/// </summary>
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TabControl m_ViewsTabCtrl;
		private System.Windows.Forms.TabPage view2D;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel m_LogPanel;
		/// <summary>
		/// Inside panel2, m_tab1 and this splitter dock Top in reverse Add order, so the tabs take
		/// the top 391 px, this 7 px bar follows, and m_LogPanel fills what remains.
		/// </summary>
		private System.Windows.Forms.Splitter splitter2;
		/// <summary>
		/// Holds the four tabs added in InitializeComponent; InitTabMaint and InitTabCalibrate
		/// append more at run time.
		/// </summary>
		private System.Windows.Forms.TabControl m_tab1;
		private System.Windows.Forms.TabPage scanSettings;
		private System.Windows.Forms.TabPage filtering;
		private System.Windows.Forms.TabPage processingModes;
		private System.Windows.Forms.TabPage tabRGBComposite;
		/// <summary>
		/// tabMaint and tabCalibrate are created by InitTabMaint and InitTabCalibrate, not in
		/// InitializeComponent.
		/// </summary>
		private System.Windows.Forms.TabPage tabMaint;
		private System.Windows.Forms.TabPage tabCalibrate;
		private System.Windows.Forms.TabPage tabCamera;
		private System.Windows.Forms.TabPage tabOptions;
		private System.Windows.Forms.TabPage tabMainMarkers;
		private System.Windows.Forms.TabPage tabBattery;
		private System.Windows.Forms.TabPage tabPreview;
		private System.Windows.Forms.NotifyIcon notifyIcon1;
		private System.Windows.Forms.ToolStripContainer toolStripContainer1;
		/// <summary>
		/// This is not a separate control but the container's TopToolStripPanel, so the menu strip
		/// and any toolbar added here render above the content panel.
		/// </summary>
		private System.Windows.Forms.ToolStripPanel rebar1;
		private System.Windows.Forms.StatusStrip m_statusBar;
		/// <summary>
		/// Loaded from resources with six images, indexes 0 to 5, which the toolbar buttons select
		/// through ImageIndex.
		/// </summary>
		private System.Windows.Forms.ImageList imageListCmd;
		private System.Windows.Forms.ToolStripProgressBar m_progressBar;
		private System.Windows.Forms.ToolStripStatusLabel m_statusBarPanelText;
		private System.Windows.Forms.ImageList imageListIco;
		private ToolStrip m_toolbar;
		private ToolStripButton m_NewScanButton;
		private ToolStripButton m_regularScanButton;
		private ToolStripButton m_PreviewButton;
		private ToolStripButton m_saveButton;
		private ToolStripButton m_processButton;
		private ToolStripButton m_ReFreshButton2;
		private ToolStripButton m_ReFreshButton3;
		private ToolStripButton m_StopButton;
		private Timer timerUpdateView;

		private melvania.lib.Gen.ILogWinEx m_LogUC;
		private norlania.valsato.ispc.IGetLogData logWrapper;
		private ucProcessingModes m_ucProcessingModes;
		private ucFilters m_ucFilters;
		private ucRGBComposite m_ucRGBComposite;
		private FChooseConfig m_ucChooseConfig;
		private ucScanParameters m_scanTab;
		private ucOptions m_ucOptions;
		private ucPreViewDens m_ucPreViewDens;
		private melvania.SdkEx.Processing.ucCamera m_ucCamera;
		private ucMaint m_ucMaint;
		private ucCalibration m_ucCalibration;
		private MainMarkersControl m_ucMainMarkers;
		private norlania.lib.guicontrols.BatteryControl m_ucBattery;
		private ShowBmp m_showBmpWindow;
		private System.Threading.Thread updateThread;

		/// <summary>
		/// Static, so the whole process has a single slot; a second SscanMain would share and
		/// overwrite the same reference.
		/// </summary>
		public static SscanMain Inst;
		private ScannerSpherical m_scanner;
		private ISingleScan m_scp;
		private IVParams ScanPrefParams;
		private StateMonitor stMonitor;
		private ProcessStarter m_process;
		private OutFilenameManager m_OutFilenameManager;
		private PluginManager m_plugMan;
		private UserCfg m_ucfg;
		private FBCameraHelper m_camHelper;
		private SEOverheatInfo overheat;
		private melvania.lib.Streaming.IncrementEventHandler m_progressh;
		private ProcessOnTheFly m_procData;
		private norlania.lib.math.geom.RSPadCS m_LastScanPicture;
		private norlania.lib.math.geom.RSPadCS m_LastPreview;
		private string m_shortcloud;
		private string fileNametoProcess;
		private string fnc3d;
		private string m_err;
		private int m_t, m_l;
		private int m_DT;
		private int m_blinkcnt;
		private bool m_blinkstate, m_blinkerror;
		private bool m_bSysMetricsChanged;
		private bool m_inreload;
		private bool AbortInProgress;
		private bool m_scaner_switched_off;
		private bool m_needTiltSearch;
		private bool m_binited;
		private bool m_PowerOnInProgress;
		private bool m_bin_test;

		/// <summary>
		/// Both icons load once, in the type initializer, each through its own
		/// ComponentResourceManager. If a resource under these keys is not an Icon, the cast throws
		/// and the whole SscanMain type fails with a TypeInitializationException.
		/// </summary>
		private static readonly Icon s_cIcon_On = (Icon)new ComponentResourceManager(typeof(SscanMain)).GetObject("IconOn");
		private static readonly Icon s_cIcon_Off = (Icon)new ComponentResourceManager(typeof(SscanMain)).GetObject("IconOff");
		private const string s_Text = "RalvivikExpress Lite";
		private const string s_aboutItemText = "About Ralvivik Express Lite...";
		private const string s_aboutCaption = "About Ralvivik Express Lite";
		/// <summary>
		/// Evaluated once during type initialization, so VersionEx runs before any SscanMain is
		/// constructed, and any exception it throws surfaces as a TypeInitializationException.
		/// </summary>
		private static readonly string s_Verstr = "Version " + melvania.lib.Winc.Ver.VersionEx();
		private const string s_aboutText = "Scanning, processing and export of 3D laser scans.";
		private const string s_OnLoadText = "RalvivikExpress Lite, version ";
		/// <summary>
		/// Takes exactly one argument through string.Format; for example, formatting with "no
		/// device" gives "The program cannot start: no device".
		/// </summary>
		private const string cstrLoadFailureMessage = "The program cannot start: {0}";
		private const string cstrPrvOrHardwareError = "Errors in the scanner parameters or the hardware, see the log file {0}.";
		/// <summary>
		/// Verbatim string, so the backslashes stay literal; it is a relative key path that must be
		/// opened under a registry hive.
		/// </summary>
		private const string RegSubKey = @"SOFTWARE\melvania\RalvivikExpress";
		private const string USBDrvDesc = "Ralvivik Scanner";

		/// <summary>
		/// The window handle is declared as int, so callers convert the form's IntPtr handle before
		/// passing it. The call returns false when Windows refuses to change the foreground window.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(int hWnd);
		/// <summary>
		/// Writes the allowed and used registry quota to the two out parameters; when it returns
		/// false those values are not meaningful.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		private static extern bool GetSystemRegistryQuota(out int pdwQuotaAllowed, out int pdwQuotaUsed);
		#endregion

		#region InitializeComponent

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SscanMain));
			this.mainMenu1 = new System.Windows.Forms.MenuStrip();
			this.m_fileMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_saveAsItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miSaveBitmap = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_save_bmp_sc = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_save_bmp = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_save_dmap = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem3 = new System.Windows.Forms.ToolStripSeparator();
			this.m_miResetParameters = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miCleanParameters = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miReReg = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miTestScParams = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.m_miExport = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miExportFilters = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miImportFilters = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miExportPrefs = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miImportPrefs = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miCreateUserCfg = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miLoadUserCfgs = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem10 = new System.Windows.Forms.ToolStripSeparator();
			this.m_LoadScan = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miLoadProject = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem2 = new System.Windows.Forms.ToolStripSeparator();
			this.m_exitItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_viewMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_view2DRangeItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miDialogs = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem4 = new System.Windows.Forms.ToolStripSeparator();
			this.m_toolsMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem9 = new System.Windows.Forms.ToolStripMenuItem();
			this.m_regularScanItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_processItem = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem5 = new System.Windows.Forms.ToolStripSeparator();
			this.m_miSplit = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miSysOpt = new System.Windows.Forms.ToolStripMenuItem();
			this.m_helpMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_aboutItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_maintMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miLogWin = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miSettings = new System.Windows.Forms.ToolStripMenuItem();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel1 = new System.Windows.Forms.Panel();
			this.m_ViewsTabCtrl = new System.Windows.Forms.TabControl();
			this.view2D = new System.Windows.Forms.TabPage();
			this.panel2 = new System.Windows.Forms.Panel();
			this.m_LogPanel = new System.Windows.Forms.Panel();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.m_tab1 = new System.Windows.Forms.TabControl();
			this.scanSettings = new System.Windows.Forms.TabPage();
			this.filtering = new System.Windows.Forms.TabPage();
			this.processingModes = new System.Windows.Forms.TabPage();
			this.tabRGBComposite = new System.Windows.Forms.TabPage();
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
			this.rebar1 = toolStripContainer1.TopToolStripPanel;
			this.m_statusBar = new System.Windows.Forms.StatusStrip();
			this.imageListCmd = new System.Windows.Forms.ImageList(this.components);
			this.m_progressBar = new System.Windows.Forms.ToolStripProgressBar();
			this.m_statusBarPanelText = new System.Windows.Forms.ToolStripStatusLabel();
			this.imageListIco = new System.Windows.Forms.ImageList(this.components);
			this.mainMenu1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.m_ViewsTabCtrl.SuspendLayout();
			this.panel2.SuspendLayout();
			this.m_tab1.SuspendLayout();
			this.toolStripContainer1.BottomToolStripPanel.SuspendLayout();
			this.toolStripContainer1.ContentPanel.SuspendLayout();
			this.toolStripContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_fileMenu,
            this.m_viewMenu,
            this.m_toolsMenu,
            this.m_helpMenu});
			this.mainMenu1.Location = new System.Drawing.Point(0, 0);
			this.mainMenu1.Name = "mainMenu1";
			this.mainMenu1.Size = new System.Drawing.Size(200, 24);
			this.mainMenu1.TabIndex = 0;
			// 
			// m_fileMenu
			// 
			this.m_fileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_saveAsItem,
            this.m_miSaveBitmap,
            this.menuItem3,
            this.m_miResetParameters,
            this.m_miCleanParameters,
            this.m_miReReg,
            this.m_miTestScParams,
            this.menuItem1,
            this.m_miExport,
            this.m_miLoadUserCfgs,
            this.menuItem10,
            this.m_LoadScan,
            this.m_miLoadProject,
            this.menuItem2,
            this.m_exitItem});
			this.m_fileMenu.Name = "m_fileMenu";
			this.m_fileMenu.Size = new System.Drawing.Size(37, 20);
			this.m_fileMenu.Text = "File";
			// 
			// m_saveAsItem
			// 
			this.m_saveAsItem.Name = "m_saveAsItem";
			this.m_saveAsItem.Size = new System.Drawing.Size(258, 22);
			this.m_saveAsItem.Text = "Save as...";
			this.m_saveAsItem.Click += new System.EventHandler(this.m_saveAsItem_Click);
			// 
			// m_miSaveBitmap
			// 
			this.m_miSaveBitmap.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menu_save_bmp_sc,
            this.menu_save_bmp,
            this.menu_save_dmap});
			this.m_miSaveBitmap.Name = "m_miSaveBitmap";
			this.m_miSaveBitmap.Size = new System.Drawing.Size(258, 22);
			this.m_miSaveBitmap.Text = "Save Bitmap...";
			// 
			// menu_save_bmp_sc
			// 
			this.menu_save_bmp_sc.Name = "menu_save_bmp_sc";
			this.menu_save_bmp_sc.Size = new System.Drawing.Size(267, 22);
			this.menu_save_bmp_sc.Text = "Bitmap only(Scanner coordinates)...";
			this.menu_save_bmp_sc.Click += new System.EventHandler(this.menu_save_bmp_sc_Click);
			// 
			// menu_save_bmp
			// 
			this.menu_save_bmp.Name = "menu_save_bmp";
			this.menu_save_bmp.Size = new System.Drawing.Size(267, 22);
			this.menu_save_bmp.Text = "Bitmap only(spherical coordinates)...";
			this.menu_save_bmp.Click += new System.EventHandler(this.menu_save_bmp_Click);
			// 
			// menu_save_dmap
			// 
			this.menu_save_dmap.Name = "menu_save_dmap";
			this.menu_save_dmap.Size = new System.Drawing.Size(267, 22);
			this.menu_save_dmap.Text = "Bitmap and  Distance Map...";
			this.menu_save_dmap.Click += new System.EventHandler(this.menu_save_dmap_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Name = "menuItem3";
			this.menuItem3.Size = new System.Drawing.Size(255, 6);
			// 
			// m_miResetParameters
			// 
			this.m_miResetParameters.Name = "m_miResetParameters";
			this.m_miResetParameters.Size = new System.Drawing.Size(258, 22);
			this.m_miResetParameters.Text = "Reset user profile to factory default";
			this.m_miResetParameters.Click += new System.EventHandler(this.m_miResetParameters_Click);
			// 
			// m_miCleanParameters
			// 
			this.m_miCleanParameters.Name = "m_miCleanParameters";
			this.m_miCleanParameters.Size = new System.Drawing.Size(258, 22);
			this.m_miCleanParameters.Text = "Delete all preference settings...";
			this.m_miCleanParameters.Click += new System.EventHandler(this.m_miCleanParameters_Click);
			// 
			// m_miReReg
			// 
			this.m_miReReg.Name = "m_miReReg";
			this.m_miReReg.Size = new System.Drawing.Size(258, 22);
			this.m_miReReg.Text = "Update Scanner Parameters...";
			this.m_miReReg.Click += new System.EventHandler(this.m_miReReg_Click);
			// 
			// m_miTestScParams
			// 
			this.m_miTestScParams.Name = "m_miTestScParams";
			this.m_miTestScParams.Size = new System.Drawing.Size(258, 22);
			this.m_miTestScParams.Text = "Test Scanner Parameters...";
			this.m_miTestScParams.Click += new System.EventHandler(this.m_miTestScParams_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Name = "menuItem1";
			this.menuItem1.Size = new System.Drawing.Size(255, 6);
			// 
			// m_miExport
			// 
			this.m_miExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_miExportFilters,
            this.m_miImportFilters,
            this.m_miExportPrefs,
            this.m_miImportPrefs,
            this.m_miCreateUserCfg});
			this.m_miExport.Name = "m_miExport";
			this.m_miExport.Size = new System.Drawing.Size(258, 22);
			this.m_miExport.Text = "Export/Import";
			// 
			// m_miExportFilters
			// 
			this.m_miExportFilters.Name = "m_miExportFilters";
			this.m_miExportFilters.Size = new System.Drawing.Size(205, 22);
			this.m_miExportFilters.Text = "Export Filters...";
			this.m_miExportFilters.Click += new System.EventHandler(this.m_miExportFilters_Click);
			// 
			// m_miImportFilters
			// 
			this.m_miImportFilters.Name = "m_miImportFilters";
			this.m_miImportFilters.Size = new System.Drawing.Size(205, 22);
			this.m_miImportFilters.Text = "Import Filters...";
			this.m_miImportFilters.Click += new System.EventHandler(this.m_miImportFilters_Click);
			// 
			// m_miExportPrefs
			// 
			this.m_miExportPrefs.Name = "m_miExportPrefs";
			this.m_miExportPrefs.Size = new System.Drawing.Size(205, 22);
			this.m_miExportPrefs.Text = "Export Preferences...";
			this.m_miExportPrefs.Click += new System.EventHandler(this.m_miExportPrefs_Click);
			// 
			// m_miImportPrefs
			// 
			this.m_miImportPrefs.Name = "m_miImportPrefs";
			this.m_miImportPrefs.Size = new System.Drawing.Size(205, 22);
			this.m_miImportPrefs.Text = "Import Preferences...";
			this.m_miImportPrefs.Click += new System.EventHandler(this.m_miImportPrefs_Click);
			// 
			// m_miCreateUserCfg
			// 
			this.m_miCreateUserCfg.Name = "m_miCreateUserCfg";
			this.m_miCreateUserCfg.Size = new System.Drawing.Size(205, 22);
			this.m_miCreateUserCfg.Text = "Work with User Profiles...";
			this.m_miCreateUserCfg.Click += new System.EventHandler(this.m_miCreateUserCfg_Click);
			// 
			// m_miLoadUserCfgs
			// 
			this.m_miLoadUserCfgs.Name = "m_miLoadUserCfgs";
			this.m_miLoadUserCfgs.Size = new System.Drawing.Size(258, 22);
			this.m_miLoadUserCfgs.Text = "Load User Profile";
			this.m_miLoadUserCfgs.Paint += new System.Windows.Forms.PaintEventHandler(this.m_miLoadUserCfgs_Paint);
			// 
			// menuItem10
			// 
			this.menuItem10.Name = "menuItem10";
			this.menuItem10.Size = new System.Drawing.Size(255, 6);
			// 
			// m_LoadScan
			// 
			this.m_LoadScan.Name = "m_LoadScan";
			this.m_LoadScan.Size = new System.Drawing.Size(258, 22);
			this.m_LoadScan.Text = "Load Scan...";
			this.m_LoadScan.Click += new System.EventHandler(this.m_LoadScan_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Name = "menuItem2";
			this.menuItem2.Size = new System.Drawing.Size(255, 6);
			// 
			// m_exitItem
			// 
			this.m_exitItem.Name = "m_exitItem";
			this.m_exitItem.Size = new System.Drawing.Size(258, 22);
			this.m_exitItem.Text = "Exit";
			this.m_exitItem.Click += new System.EventHandler(this.m_exitItem_Click);
			// 
			// m_viewMenu
			// 
			this.m_viewMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_view2DRangeItem,
            this.m_miDialogs});
			this.m_viewMenu.Name = "m_viewMenu";
			this.m_viewMenu.Size = new System.Drawing.Size(44, 20);
			this.m_viewMenu.Text = "View";
			// 
			// m_view2DRangeItem
			// 
			this.m_view2DRangeItem.Name = "m_view2DRangeItem";
			this.m_view2DRangeItem.Size = new System.Drawing.Size(162, 22);
			this.m_view2DRangeItem.Text = "2D intensity data";
			this.m_view2DRangeItem.Click += new System.EventHandler(this.m_view2DRangeItem_Click);
			// 
			// m_miDialogs
			// 
			this.m_miDialogs.Checked = true;
			this.m_miDialogs.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_miDialogs.Name = "m_miDialogs";
			this.m_miDialogs.Size = new System.Drawing.Size(162, 22);
			this.m_miDialogs.Text = "Show Left Panel";
			this.m_miDialogs.Click += new System.EventHandler(this.OnShowHideWindow);
			// 
			// menuItem4
			// 
			this.menuItem4.Name = "menuItem4";
			this.menuItem4.Size = new System.Drawing.Size(159, 6);
			// 
			// m_toolsMenu
			// 
			this.m_toolsMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem9,
            this.m_regularScanItem,
            this.m_processItem,
            this.menuItem5,
            this.m_miSplit,
            this.m_miSysOpt});
			this.m_toolsMenu.Name = "m_toolsMenu";
			this.m_toolsMenu.Size = new System.Drawing.Size(48, 20);
			this.m_toolsMenu.Text = "Tools";
			// 
			// menuItem9
			// 
			this.menuItem9.Name = "menuItem9";
			this.menuItem9.Size = new System.Drawing.Size(168, 22);
			this.menuItem9.Text = "Reset Hardware";
			this.menuItem9.Visible = false;
			this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
			// 
			// m_regularScanItem
			// 
			this.m_regularScanItem.Name = "m_regularScanItem";
			this.m_regularScanItem.Size = new System.Drawing.Size(168, 22);
			this.m_regularScanItem.Text = "Regular Scan";
			this.m_regularScanItem.Click += new System.EventHandler(this.m_regularScanItem_Click);
			// 
			// m_processItem
			// 
			this.m_processItem.Name = "m_processItem";
			this.m_processItem.Size = new System.Drawing.Size(168, 22);
			this.m_processItem.Text = "Process";
			this.m_processItem.Click += new System.EventHandler(this.m_processItem_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Name = "menuItem5";
			this.menuItem5.Size = new System.Drawing.Size(165, 6);
			this.menuItem5.Visible = false;
			// 
			// m_miSplit
			// 
			this.m_miSplit.Name = "m_miSplit";
			this.m_miSplit.Size = new System.Drawing.Size(168, 22);
			this.m_miSplit.Text = "Split Output File...";
			this.m_miSplit.Click += new System.EventHandler(this.m_miSplit_Click);
			// 
			// m_miSysOpt
			// 
			this.m_miSysOpt.Name = "m_miSysOpt";
			this.m_miSysOpt.Size = new System.Drawing.Size(168, 22);
			this.m_miSysOpt.Text = "System Options...";
			this.m_miSysOpt.Click += new System.EventHandler(this.m_miSysOpt_Click);
			// 
			// m_helpMenu
			// 
			this.m_helpMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_aboutItem});
			this.m_helpMenu.Name = "m_helpMenu";
			this.m_helpMenu.Size = new System.Drawing.Size(44, 20);
			this.m_helpMenu.Text = "Help";
			// 
			// m_aboutItem
			// 
			this.m_aboutItem.Name = "m_aboutItem";
			this.m_aboutItem.Size = new System.Drawing.Size(213, 22);
			this.m_aboutItem.Text = "About Ralvivik Express Lite...";
			this.m_aboutItem.Click += new System.EventHandler(this.m_aboutItem_Click);
			// 
			// m_maintMenu
			// 
			this.m_maintMenu.Name = "m_maintMenu";
			this.m_maintMenu.Size = new System.Drawing.Size(32, 19);
			this.m_maintMenu.Text = "Maint";
			// 
			// m_miLogWin
			// 
			this.m_miLogWin.Name = "m_miLogWin";
			this.m_miLogWin.Size = new System.Drawing.Size(32, 19);
			this.m_miLogWin.Text = "Log";
			this.m_miLogWin.Click += new System.EventHandler(this.OnShowHideWindow);
			// 
			// m_miSettings
			// 
			this.m_miSettings.Name = "m_miSettings";
			this.m_miSettings.Size = new System.Drawing.Size(32, 19);
			this.m_miSettings.Text = "Settings";
			this.m_miSettings.Click += new System.EventHandler(this.OnShowHideWindow);
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(290, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 498);
			this.splitter1.TabIndex = 4;
			this.splitter1.TabStop = false;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.m_ViewsTabCtrl);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(293, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(499, 498);
			this.panel1.TabIndex = 6;
			// 
			// m_ViewsTabCtrl
			// 
			this.m_ViewsTabCtrl.Alignment = System.Windows.Forms.TabAlignment.Bottom;
			this.m_ViewsTabCtrl.Controls.Add(this.view2D);
			this.m_ViewsTabCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_ViewsTabCtrl.Location = new System.Drawing.Point(0, 0);
			this.m_ViewsTabCtrl.Name = "m_ViewsTabCtrl";
			this.m_ViewsTabCtrl.SelectedIndex = 0;
			this.m_ViewsTabCtrl.Size = new System.Drawing.Size(499, 498);
			this.m_ViewsTabCtrl.TabIndex = 2;
			this.m_ViewsTabCtrl.SelectedIndexChanged += new System.EventHandler(this.m_ViewsTabCtrl_SelectedIndexChanged);
			// 
			// view2D
			// 
			this.view2D.Location = new System.Drawing.Point(4, 4);
			this.view2D.Name = "view2D";
			this.view2D.Padding = new System.Windows.Forms.Padding(0, 0, 0, 1);
			this.view2D.Size = new System.Drawing.Size(491, 472);
			this.view2D.TabIndex = 0;
			this.view2D.Text = "2D intensity";
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.m_LogPanel);
			this.panel2.Controls.Add(this.splitter2);
			this.panel2.Controls.Add(this.m_tab1);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Padding = new System.Windows.Forms.Padding(4, 1, 4, 1);
			this.panel2.Size = new System.Drawing.Size(290, 498);
			this.panel2.TabIndex = 1;
			// 
			// m_LogPanel
			// 
			this.m_LogPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.m_LogPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_LogPanel.Location = new System.Drawing.Point(4, 399);
			this.m_LogPanel.Name = "m_LogPanel";
			this.m_LogPanel.Size = new System.Drawing.Size(282, 98);
			this.m_LogPanel.TabIndex = 2;
			// 
			// splitter2
			// 
			this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter2.Location = new System.Drawing.Point(4, 392);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(282, 7);
			this.splitter2.TabIndex = 1;
			this.splitter2.TabStop = false;
			// 
			// m_tab1
			// 
			this.m_tab1.Controls.Add(this.scanSettings);
			this.m_tab1.Controls.Add(this.filtering);
			this.m_tab1.Controls.Add(this.processingModes);
			this.m_tab1.Controls.Add(this.tabRGBComposite);
			this.m_tab1.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_tab1.Location = new System.Drawing.Point(4, 1);
			this.m_tab1.Name = "m_tab1";
			this.m_tab1.SelectedIndex = 0;
			this.m_tab1.Size = new System.Drawing.Size(282, 391);
			this.m_tab1.TabIndex = 0;
			// 
			// scanSettings
			// 
			this.scanSettings.Location = new System.Drawing.Point(4, 22);
			this.scanSettings.Name = "scanSettings";
			this.scanSettings.Size = new System.Drawing.Size(274, 365);
			this.scanSettings.TabIndex = 0;
			this.scanSettings.Text = "Scan";
			// 
			// filtering
			// 
			this.filtering.Location = new System.Drawing.Point(4, 22);
			this.filtering.Name = "filtering";
			this.filtering.Size = new System.Drawing.Size(274, 365);
			this.filtering.TabIndex = 2;
			this.filtering.Text = "Filtering";
			// 
			// processingModes
			// 
			this.processingModes.Location = new System.Drawing.Point(4, 22);
			this.processingModes.Name = "processingModes";
			this.processingModes.Size = new System.Drawing.Size(274, 365);
			this.processingModes.TabIndex = 3;
			this.processingModes.Text = "Processing Modes";
			// 
			// tabRGBComposite
			// 
			this.tabRGBComposite.Location = new System.Drawing.Point(4, 22);
			this.tabRGBComposite.Name = "tabRGBComposite";
			this.tabRGBComposite.Size = new System.Drawing.Size(274, 365);
			this.tabRGBComposite.TabIndex = 5;
			this.tabRGBComposite.Text = "Export Filters";
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
			this.notifyIcon1.Visible = true;
			// 
			// rebar1
			// 
			this.rebar1.Location = new System.Drawing.Point(0, 0);
			this.rebar1.Name = "rebar1";
			this.rebar1.Size = new System.Drawing.Size(792, 26);
			this.rebar1.TabIndex = 0;
			this.rebar1.TabStop = false;
			this.rebar1.Text = "rebar1";
			this.rebar1.Controls.Add(this.mainMenu1);
			// 
			// toolStripContainer1
			// 
			// 
			// toolStripContainer1.BottomToolStripPanel
			// 
			this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.m_statusBar);
			// 
			// toolStripContainer1.ContentPanel
			// 
			this.toolStripContainer1.ContentPanel.Controls.Add(this.panel1);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.splitter1);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.panel2);
			this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(792, 498);
			this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
			this.toolStripContainer1.Name = "toolStripContainer1";
			this.toolStripContainer1.Size = new System.Drawing.Size(792, 545);
			this.toolStripContainer1.TabIndex = 0;
			this.toolStripContainer1.Text = "toolStripContainer1";
			// 
			// m_statusBar
			// 
			this.m_statusBar.AutoSize = false;
			this.m_statusBar.Dock = System.Windows.Forms.DockStyle.None;
			this.m_statusBar.Location = new System.Drawing.Point(0, 0);
			this.m_statusBar.Name = "m_statusBar";
			this.m_statusBar.Size = new System.Drawing.Size(792, 22);
			this.m_statusBar.TabIndex = 0;
			// 
			// imageListCmd
			// 
			this.imageListCmd.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListCmd.ImageStream")));
			this.imageListCmd.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListCmd.Images.SetKeyName(0, "");
			this.imageListCmd.Images.SetKeyName(1, "");
			this.imageListCmd.Images.SetKeyName(2, "");
			this.imageListCmd.Images.SetKeyName(3, "");
			this.imageListCmd.Images.SetKeyName(4, "");
			this.imageListCmd.Images.SetKeyName(5, "");
			// 
			// m_progressBar
			// 
			this.m_progressBar.Name = "m_progressBar";
			this.m_progressBar.Size = new System.Drawing.Size(200, 16);
			// 
			// m_statusBarPanelText
			// 
			this.m_statusBarPanelText.Name = "m_statusBarPanelText";
			this.m_statusBarPanelText.Size = new System.Drawing.Size(560, 23);
			// 
			// imageListIco
			// 
			this.imageListIco.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListIco.ImageStream")));
			this.imageListIco.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListIco.Images.SetKeyName(0, "");
			this.imageListIco.Images.SetKeyName(1, "");
			// 
			// SscanMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(792, 545);
			this.Controls.Add(this.toolStripContainer1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "SscanMain";
			this.Text = "RalvivikExpress Standard";
			this.Load += new System.EventHandler(this.SscanMain_Load);
			this.mainMenu1.ResumeLayout(false);
			this.mainMenu1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.m_ViewsTabCtrl.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.m_tab1.ResumeLayout(false);
			this.toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
			this.toolStripContainer1.ContentPanel.ResumeLayout(false);
			this.toolStripContainer1.ResumeLayout(false);
			this.toolStripContainer1.PerformLayout();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Subscribed to m_miLoadUserCfgs.Paint in InitializeComponent and runs on every repaint of
		/// that item; deleting the method also requires deleting the subscription there, or the
		/// build fails.
		/// </summary>
		private void m_miLoadUserCfgs_Paint(object sender, PaintEventArgs e)
		{

		}
		
		#endregion

		#region properties

		/// <summary>
		/// Auto-connect is suppressed whenever the application runs in process-only mode,
		/// regardless of m_autoconnect.
		/// </summary>
		private bool AutoConnect
		{
			get
			{
				return m_autoconnect && !ProcessOnly;
			}
		}

		/// <summary>
		/// Returns the field as it stands, so it is null until m_OutFilenameManager is assigned; no
		/// manager is created here.
		/// </summary>
		public OutFilenameManager FileManager
		{
			get
			{
				return m_OutFilenameManager;
			}
		}
		
		#endregion

		#region toolbar init

		/// <summary>
		/// Builds the command toolbar and adds it to the given panel. All buttons share one click
		/// handler, so that handler must tell them apart by sender. New Scan, Process, both Regen
		/// buttons and Stop start disabled and are expected to be enabled by scan state later.
		/// </summary>
		public void AddCmdToolbar(ToolStripPanel bar)
		{
			try
			{
				// Assigned before anything else, so even if a later step throws, m_toolbar refers
				// to the strip that was attached to bar.
				m_toolbar = new ToolStrip();
				m_toolbar.Dock = DockStyle.Top;
				m_toolbar.ImageList = imageListCmd;
				m_toolbar.Location = new System.Drawing.Point(0, 0); 
				m_toolbar.Name = "Cmd";
				m_toolbar.TabIndex = 0;
				m_toolbar.TabStop = false;
				// The strip is attached before any buttons exist, so if a later step throws, the
				// caught exception leaves a partly filled toolbar on screen.
				bar.Controls.Add(m_toolbar);
			
				// One delegate instance serves all eight buttons; the separator gets none.
				EventHandler clickEvent = new EventHandler(this.m_toolbar_ButtonClick);
				// Index 5 is the last image in imageListCmd.
				m_NewScanButton = new ToolStripButton("New Scan");
				m_NewScanButton.ImageIndex = 5;
				m_NewScanButton.Click += clickEvent;
				m_NewScanButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				m_NewScanButton.ToolTipText = "New Scan";
				m_NewScanButton.Enabled = false;
				m_toolbar.Items.Add(m_NewScanButton);
				m_regularScanButton = new ToolStripButton("Scan");
				// Scan and Preview share image 1, and both Regen buttons share image 3; indexes
				// refer to imageListCmd, which holds six images (0 to 5).
				m_regularScanButton.ImageIndex = 1;
				m_regularScanButton.Click += clickEvent;
				m_regularScanButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				m_regularScanButton.ToolTipText = "Scan";
				m_toolbar.Items.Add(m_regularScanButton);
				m_PreviewButton = new ToolStripButton("Preview");
				m_PreviewButton.ImageIndex = 1;
				m_PreviewButton.Click += clickEvent;
				m_PreviewButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				m_PreviewButton.ToolTipText = "Preview";
				m_toolbar.Items.Add(m_PreviewButton);
				m_saveButton = new ToolStripButton("Export");
				m_saveButton.ImageIndex = 0;
				m_saveButton.Click += clickEvent;
				m_saveButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				m_saveButton.ToolTipText = "Export";
				m_toolbar.Items.Add(m_saveButton);
				m_processButton = new ToolStripButton("Process");
				m_processButton.ImageIndex = 2;
				m_processButton.Click += clickEvent;
				m_processButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				m_processButton.ToolTipText = "Process the scanned image";
				m_processButton.Enabled = false;
				m_toolbar.Items.Add(m_processButton);
				m_ReFreshButton2 = new ToolStripButton("Regen 2D");
				m_ReFreshButton2.ImageIndex = 3;
				m_ReFreshButton2.Click += clickEvent;
				m_ReFreshButton2.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				m_ReFreshButton2.ToolTipText = "Regenerate Image";
				m_ReFreshButton2.Enabled = false;
				m_toolbar.Items.Add(m_ReFreshButton2); 
				m_ReFreshButton3 = new ToolStripButton("Regen 3D");
				m_ReFreshButton3.ImageIndex = 3;
				m_ReFreshButton3.Click += clickEvent;
				m_ReFreshButton3.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				m_ReFreshButton3.ToolTipText = "Regenerate Points";
				m_ReFreshButton3.Enabled = false;
				m_toolbar.Items.Add(m_ReFreshButton3);
				// Kept only in a local variable, so later code can reach it only through
				// m_toolbar.Items.
				var stopSeparator = new ToolStripSeparator();
				m_toolbar.Items.Add(stopSeparator);
				// Stop is the last item on the strip, after the separator, and uses image 4.
				m_StopButton = new ToolStripButton("Stop");
				m_StopButton.ImageIndex = 4;
				m_StopButton.Click += clickEvent;
				m_StopButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				m_StopButton.ToolTipText = "Stop";
				m_StopButton.Enabled = false;
				m_toolbar.Items.Add(m_StopButton);
			}
			catch (Exception x)
			{
				// Failures are only traced, so callers cannot tell whether the toolbar was built
				// and some button fields may stay null.
				ASingleScan.TraceError(x);
			}
		}

		#endregion
		#region others
		/// <summary>
		/// Each call creates a new TabPage and ucMaint and appends the tab. A second call adds a
		/// duplicate tab and replaces m_ucMaint, and the earlier tab stays in m_tab1.
		/// </summary>
		private void InitTabMaint()
		{
			tabMaint = new System.Windows.Forms.TabPage();
			tabMaint.Location = new System.Drawing.Point(4, 22);
			tabMaint.Name = "tabMaint";
			tabMaint.Size = new System.Drawing.Size(264, 365);
			tabMaint.TabIndex = 6;
			tabMaint.Text = "Maint";
			m_ucMaint = new ucMaint();
			m_ucMaint.Dock = System.Windows.Forms.DockStyle.Fill;
			tabMaint.Controls.Add(m_ucMaint);
			// Tabs are appended after the four designer tabs; TabIndex does not reorder them,
			// insertion order does.
			m_tab1.Controls.Add(tabMaint);
		}
		#endregion
		#region Calibration
		/// <summary>
		/// Calling InitTabMaint and then this method gives the tab order Scan, Filtering,
		/// Processing Modes, Export Filters, Maint, Calibration, because tabs appear in the order
		/// they are added.
		/// </summary>
		private void InitTabCalibrate()
		{
			tabCalibrate = new System.Windows.Forms.TabPage();
			tabCalibrate.Location = new System.Drawing.Point(4, 22);
			tabCalibrate.Name = "tabCalibrate";
			tabCalibrate.Size = new System.Drawing.Size(264, 365);
			tabCalibrate.TabIndex = 9;
			tabCalibrate.Text = "Calibration";
			m_ucCalibration = new ucCalibration();
			m_ucCalibration.Dock = System.Windows.Forms.DockStyle.Fill;
			// m_ucMaint must already exist, so InitTabMaint has to run before this method.
			m_ucCalibration.SetMaintRef(m_ucMaint);
			tabCalibrate.Controls.Add(m_ucCalibration);
			m_tab1.Controls.Add(tabCalibrate);
		}
		#endregion

		/// <summary>
		/// Returns NOHW when no DigitalCamera block is registered; otherwise reports the cached
		/// helper's status. The lookup is retried on every call until a helper is found, so a
		/// camera block that registers later is still picked up.
		/// </summary>
		public CameraStatus GetAndUpdateCameraStatus()
		{
			// Only the helper reference is cached. Once it is non-null, the registry is not
			// queried again, so a helper registered later under the same role is not seen.
			if (m_camHelper == null)
			{
				// The cast is direct, so a DigitalCamera block that is not an FBCameraHelper
				// throws here instead of yielding null.
				m_camHelper = (FBCameraHelper)ModuleManager.Instance.Fblocks[FBRole.FBCameraHelper];
				// Returns CameraStatus.NOCAMERA on every call for which the registry gives null,
				// and leaves the cache empty so the next call looks again.
				if (m_camHelper == null)
					return CameraStatus.NOCAMERA;
			}

			// The status is read from the helper on each call, so it reflects the helper's current
			// state rather than a stored value.
			return m_camHelper.CameraStatus;
		}
	}
}

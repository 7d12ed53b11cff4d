/*
 * Hosts a 3D mesh viewer window. A DXControl fills the view panel, a MeshProvider registered in
 * its DXObjects holds the meshes, and a docked DxFormPropertyPages window holds string-keyed
 * pages. Toolbar clicks, menu items and mouse events drive the scene's fill mode, the current
 * target (camera, POV or grip), undo/redo over movable meshes and the property pages, and most
 * paths end by marking the scene changed so it redraws. Host code plugs in behaviour through
 * handler properties; the Application.Idle handler polls some of them to enable the OK and Save
 * buttons. Window bounds and the pages window width are saved to and restored from the "DxForm"
 * preference section.
 */
namespace melvania.rs.DxMesh
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using norlania.lib.math.geom;
	using melvania.dx.DxControl;
	using melvania.dx.DxProvider;
	using melvania.dx.DxMeshProvider;
	using melvania.DxExport;
	using melvania.lib;
	using melvania.lib.Interfaces;
	using melvania.lib.GUIInterfaces;
	using melvania.lib.Winc;
	using melvania.lib.Resources;
	using melvania.lib.RSParm;
	using melvania.lib.Gen;
	using melvania.dx.DxInterfaces;
	using Microsoft.DirectX; 

	//============================================================================================

	public class DxForm : System.Windows.Forms.Form, IMeshViewControl, 
		IProgress, IDXControl, ITargetProvider, ISyncParamsEx    
	{
		/// <summary>
		/// Takes no arguments; DxPickModeSelector invokes it after the current mode has been set.
		/// </summary>
		public delegate void OnChangeCurrentPickModeHandler();

		/// <summary>
		/// Drop-down menu for the pick button in which each item maps to a value kept in m_Items.
		/// At most one item is checked, and Current returns the value of the checked item.
		/// </summary>
		public class DxPickModeSelector : ContextMenu, IPickModeSelector
		{
			public DxPickModeSelector()
			{
			}

			public void AddMode(string text, object val)
			{
				// The MenuItem itself is the key, so adding the same text twice creates two
				// independent items.
				MenuItem it = new MenuItem(text, new System.EventHandler(OnClick));
				m_Items[it] = val;

				MenuItems.Add(it);

				// The first item added becomes current, so Current is non-null as soon as any mode
				// exists. This also fires the callback if one is already set; the constructor sets
				// it only after its first AddMode, so that initial selection does not push the
				// pick button.
				if(MenuItems.Count == 1)
				{
					SetCurrent(it);
				}
			}

			public object Current
			{
				get { return m_Current; }
			}

			private void OnClick(object sender, System.EventArgs e)
			{
				SetCurrent((MenuItem)sender);
			}

			/// <summary>
			/// Unchecks every item before checking the chosen one, which keeps exactly one item
			/// checked. The callback fires even when the already-current item is clicked again.
			/// </summary>
			private void SetCurrent(MenuItem item)
			{
				foreach(MenuItem it in MenuItems)
				{
					it.Checked = false;
				}
				
				item.Checked = true;

				m_Current = m_Items[item];

				if(m_OnChangeCurrentPickMode != null) m_OnChangeCurrentPickMode();
			}

			/// <summary>
			/// After Clear, Current stays null and no callback fires until the next AddMode
			/// auto-selects its item.
			/// </summary>
			public void Clear()
			{
				m_Items.Clear();
				MenuItems.Clear();
				m_Current = null;
			}

			public OnChangeCurrentPickModeHandler OnChangeCurrentPickMode
			{
				get { return m_OnChangeCurrentPickMode; }
				set { m_OnChangeCurrentPickMode = value; }
			}

			private Hashtable m_Items = new Hashtable();
			private object m_Current = null;
			private OnChangeCurrentPickModeHandler m_OnChangeCurrentPickMode = null;
		}

		private DxPickModeSelector m_PickModeSelector;
		private DxFormPropertyPages m_properties;

		public IPickModeSelector PickModeSelector { get {return m_PickModeSelector; } }

		
		#region Pages
		/// <summary>
		/// Asks the page stored under key to resync with SyncPage(false); a key with no page is
		/// ignored. MeshParamObj uses this with "PARAMS".
		/// </summary>
		private void RefreshPage(object key)
		{
			if(m_properties.Pages.ContainsKey(key))
				((IMeshViewPropertyPage)m_properties.Pages[key]).SyncPage(false);
		}
		#endregion

		#region Params

		private System.Drawing.Color m_fgColor1 = System.Drawing.Color.FromArgb(255, 200, 200, 130);
		private System.Drawing.Color m_fgColor2 = System.Drawing.Color.FromArgb(255, 100, 200, 200);
		private VD3 m_maxpt = VD3.Zero;

		private DXPAGES m_PagesToShow = (DXPAGES)127;

		private ColorObject m_colors = new ColorObject( Color.Black, Color.Green, Color.Black, Color.Red, true, false, 0.5, 10);
		private bool	m_TwoScenes = true;
		private IMeshParam				m_mp	= new MeshParamNF();

		#endregion

		#region Init
		/// <summary>
		/// Order matters here: InitializeComponent creates the toolbar buttons used below, Init
		/// needs m_dxCtrl to exist, and the property pages are created after Init and docked
		/// through the DXControl's DockingManager.
		/// </summary>
		public DxForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_PickModeSelector = new DxPickModeSelector();
			m_PickModeSelector.AddMode("Ask point", 1);
			m_pick.DropDownMenu = m_PickModeSelector;
			m_pick.Style = ToolBarButtonStyle.DropDownButton;
			// Assigned after AddMode so that the automatic first selection does not push the pick
			// button.
			m_PickModeSelector.OnChangeCurrentPickMode = new OnChangeCurrentPickModeHandler(OnPickModeChanged);

			m_TwoScenes = true;

			// m_actshowtype and m_acttag always hold the pushed button of their group;
			// SetActiveMode and SetActiveTag rely on this to unpush the previous button.
			m_actshowtype = m_solid;
			m_acttag = m_explore;

			m_solid.Pushed = true;
			m_acttag.Pushed = true;

			ToolsWindow tosc = new ToolsWindow();
			tosc.Dock = System.Windows.Forms.DockStyle.Left;
			m_dxCtrl = new DXControl(tosc, this);
			m_dxCtrl.BackColor = System.Drawing.SystemColors.ControlDark;
			m_dxCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
			m_dxCtrl.Name = "m_dxCtrl";
			m_dxCtrl.Size = new System.Drawing.Size(788, 506);
			m_dxCtrl.TabIndex = 0;
			m_panelForView.Controls.AddRange(new System.Windows.Forms.Control[] {m_dxCtrl, tosc});
			
			Init();

			m_properties = new DxFormPropertyPages(this);
			m_properties.Text = m_properties.Name = "Mesh";

			m_dxCtrl.DockingManager.AddToolWindow(m_properties);
		}

		

		#region ISyncParams Members

		/// <summary>
		/// Restores layout from the "DxForm" section: SplitPosition becomes the width of the
		/// property pages window, and the remaining keys give the form bounds. The pages then read
		/// their own settings. OnLoad calls this after base.OnLoad.
		/// </summary>
		public virtual void SyncUp(IVParams pars)
		{
			IParams pt = pars.GetSection("DxForm");		

			System.Drawing.Size sz = m_properties.Size;

			sz.Width = pt.GetInt("SplitPosition");

			m_properties.Size = sz;
			
			this.Width = pt.GetInt("WindowWidth");
			this.Height = pt.GetInt("WindowHeight");
			this.Top = pt.GetInt("WindowTop");
			this.Left = pt.GetInt("WindowLeft");
			
			m_properties.SyncUp(pars);
		}

		/// <summary>
		/// Mirror of SyncUp, writing the same keys. Dispose calls it, so closing the window stores
		/// its layout in Preferences.Prefs.
		/// </summary>
		public virtual void SyncDown(IVParams pars)
		{
			IParams pt = pars.GetSection("DxForm");		

			pt.Set("SplitPosition", m_properties.Size.Width);			

			pt.Set("WindowWidth", this.Width);
			pt.Set("WindowHeight", this.Height);
			pt.Set("WindowTop", this.Top);
			pt.Set("WindowLeft", this.Left);
			
			m_properties.SyncDown(pars);
		}

		#endregion

		/// <summary>
		/// Settings are saved before anything is disposed, because SyncDown reads m_properties and
		/// the form bounds. The Idle subscription is removed because Application.Idle is static and
		/// would otherwise keep calling IdleHandler on disposed controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				SyncDown(Preferences.Prefs);
				System.Windows.Forms.Application.Idle -= new System.EventHandler(IdleHandler);

				if(components != null)
				{
					components.Dispose();
				}
				m_dxCtrl.Dispose();
				m_prv = null;
			}
			base.Dispose( disposing );
		}

		#region On Close

		protected override void OnClosed(EventArgs ea)
		{
			base.OnClosed (ea);	
		}

		#endregion

		/// <summary>
		/// Choosing any mode from the drop-down also switches picking on.
		/// </summary>
		private void OnPickModeChanged()
		{
			m_pick.Pushed = true;
		}

		#endregion


		#region Windows Form Designer generated code
		/// <summary>
		/// The OK and Cancel buttons carry DialogResult values, so when the form is shown with
		/// ShowDialog they close it with that result. Save only raises m_btnSave_Click. All toolbar
		/// clicks go to toolBar1_ButtonClick.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DxForm));
			this.m_toolBar = new System.Windows.Forms.ToolBar();
			this.m_points = new System.Windows.Forms.ToolBarButton();
			this.m_wireframe = new System.Windows.Forms.ToolBarButton();
			this.m_solid = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton5 = new System.Windows.Forms.ToolBarButton();
			this.m_explore = new System.Windows.Forms.ToolBarButton();
			this.m_second = new System.Windows.Forms.ToolBarButton();
			this.m_vpoint = new System.Windows.Forms.ToolBarButton();
			this.m_arot = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton8 = new System.Windows.Forms.ToolBarButton();
			this.m_pick = new System.Windows.Forms.ToolBarButton();
			this.m_target = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.m_undo = new System.Windows.Forms.ToolBarButton();
			this.m_redo = new System.Windows.Forms.ToolBarButton();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.panelOC = new System.Windows.Forms.Panel();
			this.m_btnSave = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_panelView = new System.Windows.Forms.Panel();
			this.m_panelForView = new System.Windows.Forms.Panel();
			this.m_statusBar = new System.Windows.Forms.StatusBar();
			this.m_progressBar = new System.Windows.Forms.ProgressBar();
			this.m_statusBarPanL = new System.Windows.Forms.StatusBarPanel();
			this.m_mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.panelOC.SuspendLayout();
			this.m_panelView.SuspendLayout();
			this.m_statusBar.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_statusBarPanL)).BeginInit();
			this.SuspendLayout();
			// 
			// m_toolBar
			// 
			this.m_toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						 this.m_points,
																						 this.m_wireframe,
																						 this.m_solid,
																						 this.toolBarButton5,
																						 this.m_explore,
																						 this.m_second,
																						 this.m_vpoint,
																						 this.m_arot,
																						 this.toolBarButton8,
																						 this.m_pick,
																						 this.m_target,
																						 this.toolBarButton1,
																						 this.m_undo,
																						 this.m_redo});
			this.m_toolBar.ButtonSize = new System.Drawing.Size(18, 18);
			this.m_toolBar.DropDownArrows = true;
			this.m_toolBar.ImageList = this.imageList1;
			this.m_toolBar.Location = new System.Drawing.Point(0, 0);
			this.m_toolBar.Name = "m_toolBar";
			this.m_toolBar.ShowToolTips = true;
			this.m_toolBar.Size = new System.Drawing.Size(792, 36);
			this.m_toolBar.TabIndex = 1;
			this.m_toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// m_points
			// 
			this.m_points.ImageIndex = 3;
			this.m_points.ToolTipText = "Points";
			// 
			// m_wireframe
			// 
			this.m_wireframe.ImageIndex = 6;
			this.m_wireframe.ToolTipText = "Wireframe";
			// 
			// m_solid
			// 
			this.m_solid.ImageIndex = 5;
			this.m_solid.ToolTipText = "Solid";
			// 
			// toolBarButton5
			// 
			this.toolBarButton5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// m_explore
			// 
			this.m_explore.ImageIndex = 2;
			this.m_explore.ToolTipText = "Two meshes";
			// 
			// m_second
			// 
			this.m_second.ImageIndex = 4;
			this.m_second.ToolTipText = "Second mesh";
			// 
			// m_vpoint
			// 
			this.m_vpoint.ImageIndex = 8;
			this.m_vpoint.ToolTipText = "Change view point";
			// 
			// m_arot
			// 
			this.m_arot.ImageIndex = 7;
			this.m_arot.ToolTipText = "Auto rotate";
			// 
			// toolBarButton8
			// 
			this.toolBarButton8.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// m_pick
			// 
			this.m_pick.ImageIndex = 0;
			this.m_pick.ToolTipText = "Get Coordinate";
			// 
			// m_target
			// 
			this.m_target.ImageIndex = 10;
			this.m_target.ToolTipText = "Set Target Point";
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// m_undo
			// 
			this.m_undo.ImageIndex = 11;
			this.m_undo.ToolTipText = "Undo";
			// 
			// m_redo
			// 
			this.m_redo.ImageIndex = 12;
			this.m_redo.ToolTipText = "Redo";
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(24, 24);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panelOC
			// 
			this.panelOC.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelOC.Controls.Add(this.m_btnSave);
			this.panelOC.Controls.Add(this.m_btnCancel);
			this.panelOC.Controls.Add(this.m_btnOK);
			this.panelOC.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelOC.Location = new System.Drawing.Point(0, 455);
			this.panelOC.Name = "panelOC";
			this.panelOC.Size = new System.Drawing.Size(792, 40);
			this.panelOC.TabIndex = 3;
			// 
			// m_btnSave
			// 
			this.m_btnSave.Location = new System.Drawing.Point(350, 8);
			this.m_btnSave.Name = "m_btnSave";
			this.m_btnSave.Size = new System.Drawing.Size(48, 23);
			this.m_btnSave.TabIndex = 2;
			this.m_btnSave.Text = "Save";
			this.m_btnSave.Click += new System.EventHandler(this.m_btnSave_Click);
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(258, 8);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(48, 23);
			this.m_btnCancel.TabIndex = 1;
			this.m_btnCancel.Text = "Cancel";
			// 
			// m_btnOK
			// 
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(166, 8);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(48, 23);
			this.m_btnOK.TabIndex = 0;
			this.m_btnOK.Text = "OK";
			// 
			// m_panelView
			// 
			this.m_panelView.Controls.Add(this.m_panelForView);
			this.m_panelView.Controls.Add(this.panelOC);
			this.m_panelView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_panelView.Location = new System.Drawing.Point(0, 36);
			this.m_panelView.Name = "m_panelView";
			this.m_panelView.Size = new System.Drawing.Size(792, 495);
			this.m_panelView.TabIndex = 3;
			// 
			// m_panelForView
			// 
			this.m_panelForView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.m_panelForView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_panelForView.Location = new System.Drawing.Point(0, 0);
			this.m_panelForView.Name = "m_panelForView";
			this.m_panelForView.Size = new System.Drawing.Size(792, 455);
			this.m_panelForView.TabIndex = 0;
			// 
			// m_statusBar
			// 
			this.m_statusBar.Controls.Add(this.m_progressBar);
			this.m_statusBar.Location = new System.Drawing.Point(0, 531);
			this.m_statusBar.Name = "m_statusBar";
			this.m_statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																							this.m_statusBarPanL});
			this.m_statusBar.ShowPanels = true;
			this.m_statusBar.Size = new System.Drawing.Size(792, 22);
			this.m_statusBar.TabIndex = 4;
			// 
			// m_progressBar
			// 
			this.m_progressBar.Location = new System.Drawing.Point(250, 2);
			this.m_progressBar.Name = "m_progressBar";
			this.m_progressBar.Size = new System.Drawing.Size(300, 20);
			this.m_progressBar.TabIndex = 0;
			// 
			// m_statusBarPanL
			// 
			this.m_statusBarPanL.MinWidth = 100;
			this.m_statusBarPanL.Width = 250;
			// 
			// m_mainMenu
			// 
			this.m_mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItem1,
																					   this.menuItem4});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem2,
																					  this.menuItem3});
			this.menuItem1.Text = "&File";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 0;
			this.menuItem2.Text = "&Add Mesh...";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.Text = "Set Mesh...";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 1;
			this.menuItem4.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem5,
																					  this.menuItem6,
																					  this.menuItem7,
																					  this.menuItem9});
			this.menuItem4.Text = "&Options";
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 0;
			this.menuItem5.Text = "&Background color...";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 1;
			this.menuItem6.Text = "&First mesh color ...";
			this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 2;
			this.menuItem7.Text = "&Second mesh color ...";
			this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 3;
			this.menuItem9.Text = "Light ...";
			this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
			// 
			// DxForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(792, 553);
			this.Controls.Add(this.m_panelView);
			this.Controls.Add(this.m_toolBar);
			this.Controls.Add(this.m_statusBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.m_mainMenu;
			this.Name = "DxForm";
			this.Text = "DxForm";
			this.panelOC.ResumeLayout(false);
			this.m_panelView.ResumeLayout(false);
			this.m_statusBar.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_statusBarPanL)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Idle etc
		/// <summary>
		/// Runs whenever the message loop goes idle, and once directly from OnLoad with null
		/// arguments. OK is enabled by the host's OkBtnHandler verdict, or always when no handler
		/// is set. Every page gets OnIdle, and Save is enabled only while a SaveBtnHandler is set.
		/// </summary>
		private void IdleHandler(object sender, EventArgs arg)
		{
			if(m_OkBtnHandler != null)
			{
				m_btnOK.Enabled = m_OkBtnHandler(this);
			}
			else
			{
				m_btnOK.Enabled = true;
			}

			if(m_properties != null)
			{
				foreach (IMeshViewPropertyPage pp in m_properties.Pages.Values)
				{
					pp.OnIdle();
				}
			}
			m_btnSave.Enabled = m_SaveBtnHandler != null;
        
		}
		#endregion

		public DXControl m_dxCtrl;
		#region Controls

		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;


		private System.Windows.Forms.Panel m_panelView;
		private System.Windows.Forms.Panel panelOC;
		private System.Windows.Forms.Panel m_panelForView;
		private System.Windows.Forms.ToolBar m_toolBar;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton toolBarButton5;
		private System.Windows.Forms.ToolBarButton toolBarButton8;
		private ToolBarButton m_points;
		private ToolBarButton m_wireframe;
		private ToolBarButton m_solid;
		private ToolBarButton m_explore;
		private ToolBarButton m_second;
		private ToolBarButton m_pick;
		private ToolBarButton m_vpoint;
		private ToolBarButton m_arot;
		private ToolBarButton m_target;
		private ToolBarButton m_undo;
		private ToolBarButton m_redo;
		private ToolBarButton m_actshowtype;
		private ToolBarButton m_acttag;

		private System.Windows.Forms.MainMenu m_mainMenu;
		public System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem9;


		private System.Windows.Forms.Button		m_btnCancel;
		private System.Windows.Forms.Button		m_btnOK;
		private System.Windows.Forms.Button		m_btnSave;
		
		private System.Windows.Forms.StatusBar m_statusBar;

		private System.Windows.Forms.StatusBarPanel m_statusBarPanL;
		private System.Windows.Forms.ProgressBar m_progressBar;

		#endregion

		/// <summary>
		/// Gives the points, wireframe and solid buttons radio behaviour; clicking the active
		/// button again changes nothing.
		/// </summary>
		private void SetActiveMode(ToolBarButton btn)
		{
			if(m_actshowtype == btn) return;

			m_actshowtype.Pushed = false;

			m_actshowtype = btn;
			btn.Pushed = true;
		}

		/// <summary>
		/// Same radio behaviour for the explore, view-point and second-mesh buttons.
		/// </summary>
		private void SetActiveTag(ToolBarButton btn)
		{
			if(m_acttag == btn) return;

			m_acttag.Pushed = false;

			m_acttag = btn;
			btn.Pushed = true;
		}
		#region Toolbar button clicking

		/// <summary>
		/// Does nothing until the DXControl has a scene. The explore and view-point buttons both
		/// select the camera target, while the second-mesh button selects the POV. Pick and target
		/// are independent toggles, and separator buttons fall through. Every handled click ends
		/// with SetSceneChanged.
		/// </summary>
		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if(m_dxCtrl.Scene == null) return;

			if(e.Button == m_solid)
			{
				SetActiveMode(e.Button);
				m_dxCtrl.Scene.RenderFillMode = FillMode.SOLID;
			}
			else if(e.Button == m_wireframe)
			{
				SetActiveMode(e.Button);
				m_dxCtrl.Scene.RenderFillMode = FillMode.WIREFRAME;
			}
			else if(e.Button == m_points)
			{
				SetActiveMode(e.Button);
				m_dxCtrl.Scene.RenderFillMode = FillMode.POINT;
			}
			else if(e.Button == m_explore)
			{
				SetActiveTag(e.Button);
				ThisTarget = ETarget.TargetCamera;
			}
			else if(e.Button == m_vpoint)
			{
				SetActiveTag(e.Button);
				ThisTarget = ETarget.TargetCamera;
			}
			else if(e.Button == m_second)
			{
				SetActiveTag(e.Button);
				ThisTarget = ETarget.TargetPOV;
			}
			else if(e.Button == m_pick)
			{
				// PickMode reads this state; MouseEvt consumes the target toggle on the next left
				// click.
				m_pick.Pushed = !m_pick.Pushed;
			}
			else if(e.Button == m_target)
			{
				m_target.Pushed = !m_target.Pushed;
			}
			else if(e.Button == m_undo)
			{
				DoUndo(MeshProvider);
			}
			else if(e.Button == m_redo)
			{
				DoRedo(MeshProvider);
			}
			
			SetSceneChanged();
		}
        #endregion

		#region Init

		/// <summary>
		/// Called from the constructor, OnLoad and every SetMeshInfo, so it must be repeatable. The
		/// provider is created only once. Undo and redo are disabled on every call until the next
		/// mouse event re-evaluates them through UpdateUndoButtonsState.
		/// </summary>
		private void Init()
		{
			if(m_prv == null)
			{
				m_prv = new MeshProvider(this);
				m_dxCtrl.DXObjects.Add(m_prv);
			}
			AddHandlers();
			m_undo.Enabled = false;
			m_redo.Enabled = false;
		}

		/// <summary>
		/// Each handler is removed before it is added, so repeated Init calls do not stack
		/// duplicate subscriptions; removing a delegate that is not subscribed has no effect. Each
		/// call also resets the target to the camera.
		/// </summary>
		private void AddHandlers()
		{
			m_dxCtrl.MouseMove -= new MouseEventHandler(MouseEvt);
			m_dxCtrl.MouseUp -= new MouseEventHandler(MouseEvt);
			m_dxCtrl.MouseDown -= new MouseEventHandler(MouseEvt);
			System.Windows.Forms.Application.Idle -= new System.EventHandler(IdleHandler);

			m_dxCtrl.MouseMove += new MouseEventHandler(MouseEvt);
			m_dxCtrl.MouseUp += new MouseEventHandler(MouseEvt);
			m_dxCtrl.MouseDown += new MouseEventHandler(MouseEvt);
			System.Windows.Forms.Application.Idle += new System.EventHandler(IdleHandler);
			ThisTarget = ETarget.TargetCamera;
		}

		/// <summary>
		/// The keys are captured before ClearMeshs empties the provider, so the matching rows can
		/// still be removed from the mesh list afterwards.
		/// </summary>
		public virtual void ResetView()
		{
			string[] keys = MeshProvider.MeshKeys;
			MeshProvider.ClearMeshs();
			foreach(string key in keys)
			{
				m_properties.MLV.RemoveMesh(key);
			}
			SetSceneChanged();
		}

		/// <summary>
		/// Clears only the meshes' built instances; the mesh infos and list rows stay in place.
		/// </summary>
		public virtual void RegenAll()
		{
			MeshProvider.ClearMeshsInstances();
			SetSceneChanged();
		}

		/// <summary>
		/// Clears one mesh's built instance and does not mark the scene changed.
		/// </summary>
		public virtual void RegenMesh(string mName)
		{
			MI_WMColored mi = this.GetMeshInfo(mName);
			mi.OnClearInstance();
		}
		
		public virtual DXPAGES Pages
		{
			get	{ return m_PagesToShow;}
			set	
			{
				m_PagesToShow = value;
				m_properties.PagesToShow = value;
			}
		}

		#region Tool Objects

		public virtual ColorObject ColorSheme
		{
			get	{ return m_colors;}
			set	{ m_colors = value; }
		}


		/// <summary>
		/// Delegates to the "BOUNDBOX" page and returns false when the lookup yields null.
		/// </summary>
		public virtual bool CreateBoundBoxMesh(VD3 ptmin, VD3 ptmax, Color c)
		{
			BoundBoxPPage pp = (BoundBoxPPage)m_properties.Pages["BOUNDBOX"];
			if(pp == null) return false;

			return pp.CreateBoundBoxMesh(ptmin, ptmax, c);
		}

		/// <summary>
		/// Returns null when there is no "BOUNDBOX" page.
		/// </summary>
		public virtual MeshBndBox GetBoundBox()
		{
			BoundBoxPPage pp = (BoundBoxPPage)m_properties.Pages["BOUNDBOX"];
			if(pp != null)
			{
				return pp.BoundBox;
			}
			return null;
		}

		#endregion

		/// <summary>
		/// Same steps as the Add Mesh menu item: the mesh is fixed, visible, untransformed and
		/// drawn in the first colour.
		/// </summary>
		private void LoadMesh(string sFile)
		{
			MMI mi = new MMI(CreateMeshHandler, sFile, MeshStatus.Fixed, true, Matr.Identity, this.m_fgColor1);
			SetMeshInfo(mi);
		}

		/// <summary>
		/// Collects the first-column text of each selected row in the mesh list, which is the name
		/// that SetMeshInfoItem added.
		/// </summary>
		public virtual ArrayList SelectedMeshs
		{
			get
			{
				System.Windows.Forms.ListView.SelectedListViewItemCollection items = m_properties.MLV.ListView.SelectedItems;
				ArrayList names = new ArrayList();
				foreach(ListViewItem item in items)
				{
					names.Add(item.SubItems[0].Text);
				}
				return names;
			}
		}

		public virtual CreateMeshHandler FileMeshHandler
		{
			get	{ return this.CreateMeshHandler; }
		}

		public virtual IMLVControl ListView
		{
			get { return m_properties.MLV;}
		}

		public virtual bool PickMode
		{
			get { return m_pick.Pushed; }
			set { m_pick.Pushed = value; }
		}

		/// <summary>
		/// Passed into each MMI as its factory. The mesh is built under the MMI's key with whatever
		/// first colour is current at the time of the call.
		/// </summary>
		public BsMesh CreateMeshHandler(MMI mi)
		{
			BsMesh mesh =  MeshProvider.initMeshData(mi.Key, m_fgColor1);
			return mesh;
		}

		#endregion

		private void m_btnSave_Click(object sender, EventArgs e)
		{
			if(m_SaveBtnHandler != null)
				m_SaveBtnHandler(this);
		}

		private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			
		}

		/// <summary>
		/// The pages sync down, the align control resets to the provider, and the pages then sync
		/// up. After that come one idle pass for the button states, the host's OnLoadHandler and a
		/// full render. base.OnLoad raises the Load event, and the saved layout is restored last.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			Init();

			foreach (IMeshViewPropertyPage pp in m_properties.Pages.Values)
			{
				pp.SyncPage(false);
			}
			m_properties.AlignControl.ResetView(m_prv);

			foreach (IMeshViewPropertyPage pp in m_properties.Pages.Values)
			{
				pp.SyncPage(true);
			}

            IdleHandler(null, null);

			if(m_OnLoadHandler != null)
			{
				m_OnLoadHandler();
			}

			this.m_dxCtrl.Scene.FullRender();
			SetSceneChanged();
			base.OnLoad(e);
			((ISyncParamsEx)this).SyncUp(Preferences.Prefs);
		}

		public virtual IAlignControl AlignControl
		{
			get { return m_properties.AlignControl; }
		}

		#region Design management for solid paths

		/// <summary>
		/// Changes only the scene; the pushed fill-mode toolbar button is left as it is.
		/// </summary>
		public virtual void SetRenderMode(FillMode fm)
		{
			if(m_dxCtrl.Scene == null) return;
			m_dxCtrl.Scene.RenderFillMode = fm;
			SetSceneChanged();
		}

		public event OnTargetChangedEvent OnTargetChanged;

		private ETarget m_thisTarget;

		/// <summary>
		/// The setter raises OnTargetChanged on every assignment, including one that does not
		/// change the value.
		/// </summary>
		public ETarget ThisTarget
		{
			get { return m_thisTarget; }
			set
			{
				m_thisTarget = value;
				if(OnTargetChanged != null) OnTargetChanged(value);
			}
		}


		/// <summary>
		/// Handles every move, press and release on the DXControl. The self-assignment rebroadcasts
		/// the current target to listeners. In target mode a left event picks a point and is not
		/// passed on, and a successful pick ends target mode. A left event while a bounding-box
		/// grip is active switches to grip. Any other button state in grip mode, including a plain
		/// move with no button, returns to the POV or camera target, depending on the active tag,
		/// and clears the grip. A page that returns false stops the event from reaching the
		/// DXControl.
		/// </summary>
		private void MouseEvt(object sender, MouseEventArgs e)
		{
			ThisTarget = ThisTarget;
			if(m_target.Pushed && e.Button == MouseButtons.Left)
			{
				if(SetTargetPoint(e.X, e.Y))
				{
					m_target.Pushed = false;
				}
				return;
			}
			else if(e.Button == MouseButtons.Left)
			{
				if(GetBoundBox().GripType != GripType.none)
				{
					ThisTarget = ETarget.TargetGrip;
				}
			}
			else if(ThisTarget == ETarget.TargetGrip && e.Button != MouseButtons.Left)
			{
				ThisTarget = (m_acttag == m_second) ? ETarget.TargetPOV : ETarget.TargetCamera;
				GetBoundBox().GripType = GripType.none;
			}

			foreach (IMeshViewPropertyPage pp in m_properties.Pages.Values)
			{
				if(!pp.OnMouseEvt(e)) return;
			}

			m_dxCtrl.MouseEvt(e);
			UpdateUndoButtonsState(MeshProvider);
		}


		protected override void	OnActivated(EventArgs e)
		{
			SetSceneChanged();
			base.OnActivated (e);
		}

		/// <summary>
		/// Returns whether the screen point hit a mesh; on a miss MouseEvt leaves target mode on.
		/// On a hit the camera turns toward the point. The rotation angle comes from the dot
		/// product of the unit look direction and the unit direction to the point, clamped to
		/// [-1,1] so that rounding cannot push Acos to NaN, and the axis comes from their cross
		/// product.
		/// </summary>
		private bool SetTargetPoint(int x, int y)
		{
			string outKey = "";
			Vector3 point = new Vector3();
			float dd = 0;
			bool isPointOut = MeshProvider.GetPickPoint(x, y, true, ref point, ref outKey, ref dd);
			if(isPointOut)
			{
				Microsoft.DirectX.Vector3 eye = m_dxCtrl.Scene.Camera.CameraPosition;
				Microsoft.DirectX.Vector3 look = m_dxCtrl.Scene.Camera.PointToLookAt;
				Microsoft.DirectX.Vector3 dirLook = DXUtils.Minus(look, eye);
				Microsoft.DirectX.Vector3 dirPoint = DXUtils.Minus(point, eye);
				Microsoft.DirectX.Vector3 nl = Microsoft.DirectX.Vector3.Normalize(dirLook);
				Microsoft.DirectX.Vector3 np = Microsoft.DirectX.Vector3.Normalize(dirPoint);
				float startDist = DXUtils.Dist(nl, np);

				Microsoft.DirectX.Vector3 angle = Microsoft.DirectX.Vector3.Cross(nl, np);
				double rad = System.Math.Acos(System.Math.Max(-1f, System.Math.Min(1f, Microsoft.DirectX.Vector3.Dot(nl, np))));
				Microsoft.DirectX.Vector3 axis = Microsoft.DirectX.Vector3.Normalize(angle);
				Microsoft.DirectX.Matrix rotMatrix = Microsoft.DirectX.Matrix.RotationAxis(axis, (float)rad);
				angle = Microsoft.DirectX.Vector3.TransformCoordinate(nl, rotMatrix);
				// Checks the rotation direction. Rotating nl by +rad should bring it onto np; if
				// the rotated vector is not closer than before, the sign is reversed. Example: at
				// 90 degrees apart startDist is about 1.414, the right direction gives 0, and the
				// wrong direction lands opposite np at a distance of 2.
				if(DXUtils.Dist(nl, angle) >= startDist)
				{
					rotMatrix = Matrix.RotationAxis(axis, (float)-rad);
				}

				// Rotate the up vector.
				Microsoft.DirectX.Vector3 up = m_dxCtrl.Scene.Camera.UpVector;
				// The up vector turns by the same matrix so the camera's orientation follows the
				// new look direction.
				angle = Microsoft.DirectX.Vector3.TransformCoordinate(up, rotMatrix);
				m_dxCtrl.Scene.Camera.UpVector = angle;

				m_dxCtrl.Scene.Camera.PointToLookAt = point;
				// Minus half the current camera distance is passed to both ChangeDistance and
				// ZoomO.
				float dist = -m_dxCtrl.Scene.Camera.Distance/2;
				m_dxCtrl.Scene.Camera.ChangeDistance(false, dist);
				m_dxCtrl.Scene.Camera.ZoomO(dist, true);
				m_dxCtrl.SetSceneChanged();
			}
			return isPointOut;
		}

		#endregion				
		#region Colors control

		/// <summary>
		/// Returns null on cancel. CheckFileExists ensures that only an existing file is returned.
		/// </summary>
		private String FOpen()
		{
			System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
			dlg.Filter = "Mesh Files (*.msh)|*.msh|Direct X Mesh Files (*.x)|*.x|All Files (*.*)|*.*";
			dlg.FileName = "";
			dlg.DefaultExt = ".msh";
			dlg.CheckFileExists = true;
			dlg.CheckPathExists = true;
			DialogResult r = dlg.ShowDialog();
			if(r != DialogResult.OK) return null;
			return dlg.FileName;
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			String sFile = FOpen();
			if(sFile != null)
			{
				MMI mi = new MMI(CreateMeshHandler, sFile, MeshStatus.Fixed, true, Matr.Identity, this.m_fgColor1);
				SetMeshInfo(mi);
			}
		}

		/// <summary>
		/// Replaces the provider's meshes with the chosen file, instead of adding to them as Add
		/// Mesh does.
		/// </summary>
		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			String sFile = FOpen();
			if(sFile != null)
			{
				MeshProvider.ClearMeshs();
				MMI mi = new MMI(CreateMeshHandler, sFile, MeshStatus.Fixed, true, Matr.Identity, this.m_fgColor1);
				SetMeshInfo(mi);
			}
		}

		/// <summary>
		/// Returns Color.Empty on cancel, and callers test IsEmpty to detect it. The dialog opens
		/// on the current colour c.
		/// </summary>
		private System.Drawing.Color GetColor(System.Drawing.Color c)
		{
			ColorDialog dr = new ColorDialog();
			dr.Color = c;
			dr.FullOpen = true;
			DialogResult r = dr.ShowDialog();
			if(r != DialogResult.OK)
				return System.Drawing.Color.Empty;
			return	dr.Color;
		}
		
		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			Color c = GetColor(this.m_dxCtrl.BackColor);
			if(c.IsEmpty) return;

			this.m_dxCtrl.BackColor = c;
			m_dxCtrl.SetSceneChanged();
		}

		/// <summary>
		/// Applies the colour provider-wide through DXColor and keeps it for later
		/// CreateMeshHandler and LoadMesh calls.
		/// </summary>
		private void menuItem6_Click(object sender, System.EventArgs e)
		{
			if(m_dxCtrl.Scene == null) return;

			Color c = GetColor(this.m_fgColor1);
			if(c.IsEmpty) return;

			this.MeshProvider.DXColor = c;
			m_fgColor1 = c;
		}

		private void menuItem7_Click(object sender, System.EventArgs e)
		{
			if(m_dxCtrl.Scene == null) return;

			// m_fgColor2 only seeds this dialog and records the last choice.
			Color c = GetColor(this.m_fgColor2);
			if(c.IsEmpty) return;

			// The second mesh is the movable one; the provider's DXColor would recolour all.
			foreach(string key in MeshProvider.MeshKeys)
			{
				MI_WMColored mi = MeshProvider.GetMMI(key);
				if(mi.IsMovable)
				{
					mi.DxColor = c;
				}
			}
			m_dxCtrl.SetSceneChanged();
			m_fgColor2 = c;
		}

		/// <summary>
		/// Forwards the wheel to every page. base.OnMouseWheel is not called, so the form's own
		/// MouseWheel event is not raised.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			foreach (IMeshViewPropertyPage pp in m_properties.Pages.Values)
			{
				pp.OnMouseWheelEvt(e);
			}
		}			

		private void menuItem9_Click(object sender, System.EventArgs e)
		{
			if(m_dxCtrl.Scene == null) return;
			if(m_dxCtrl.Scene == null) return;
			// Modal dialog owned by this form that works on the DXControl directly.
			DxLight dlg = new DxLight(this.m_dxCtrl);
			dlg.ShowDialog(this);
		}
						
		#endregion

		#region IProgress Members

		public virtual int ProgressMax
		{
			get	{ return m_progressBar.Maximum;}
			set	{ m_progressBar.Maximum = value; }
		}

		/// <summary>
		/// p must lie within the bar's Minimum..Maximum range or ProgressBar throws. DoEvents lets
		/// the bar repaint during long work on the UI thread, which also means other input handlers
		/// can run before this returns.
		/// </summary>
		public virtual void SetProgress(int p)
		{
			m_progressBar.Value = p;
			System.Windows.Forms.Application.DoEvents();
		}

		/// <summary>
		/// Also pumps messages so the status text shows at once.
		/// </summary>
		public virtual void SetText(string s)
		{
			m_statusBarPanL.Text = s;
			System.Windows.Forms.Application.DoEvents();
		}
		#endregion


		#region Undo commands

		/// <summary>
		/// Only movable meshes count, and their flags are OR-ed together. For example, with movable
		/// A having undo and movable B having none, Undo is enabled.
		/// </summary>
		private void UpdateUndoButtonsState(MeshProvider prv)
		{
			bool hasUndo = false;
			bool hasRedo = false;
			foreach(string key in prv.MeshKeys)
			{
				MI_WMColored mi = prv.GetMMI(key);
				if(mi.IsMovable)
				{
					hasUndo |= mi.HasUndo();
					hasRedo |= mi.HasRedo();
				}
			}
			m_undo.Enabled = hasUndo;
			m_redo.Enabled = hasRedo;
		}

		/// <summary>
		/// Each movable mesh steps back once, so all movable meshes undo together. The toolbar
		/// handler then marks the scene changed.
		/// </summary>
		private void DoUndo(MeshProvider prv)
		{
			foreach(string key in prv.MeshKeys)
			{
				MI_WMColored mi = prv.GetMMI(key);
				if(mi.IsMovable)
				{
					mi.DoUndo();
				}
			}
			UpdateUndoButtonsState(prv);
		}

		private void DoRedo(MeshProvider prv)
		{
			foreach(string key in prv.MeshKeys)
			{
				MI_WMColored mi = prv.GetMMI(key);
				if(mi.IsMovable)
				{
					mi.DoRedo();
				}
			}
			UpdateUndoButtonsState(prv);
		}

		#endregion

		#region IMeshViewControl Members

		/// <summary>
		/// Before a scene exists, the new provider is only registered and bound to the mesh list.
		/// Once a scene exists, the old provider's meshes and rows are cleared through ResetView,
		/// and the old provider is swapped out of DXObjects before the new one is added.
		/// </summary>
		public virtual MeshProvider MeshProvider
		{
			get { return m_prv; }
			set 
			{
				if(m_dxCtrl.Scene == null)
				{
					m_prv = value;
					m_dxCtrl.DXObjects.Add(m_prv);
					this.m_properties.MLV.Init(m_prv);
					return;
				}
				ResetView();
				m_dxCtrl.DXObjects.Remove(m_prv);
				m_prv = value;
				m_dxCtrl.DXObjects.Add(m_prv);
				this.m_properties.MLV.Init(m_prv);
			}
		}

		private MeshProvider m_prv;

		/// <summary>
		/// Adds a row to the mesh list only; the provider is not touched.
		/// </summary>
		public virtual void SetMeshInfoItem(string name, bool show, bool movable)
		{
			m_properties.MLV.AddMesh(name, show, movable ? MeshStatus.Movable : MeshStatus.Fixed);
		}

		private BeforeCleareHandler m_BeforeCleareHandler;
		public virtual BeforeCleareHandler BeforeCleareHandler
		{
			get { return m_BeforeCleareHandler; }
			set { m_BeforeCleareHandler = value; }
		}

		private AutoAlignHandler m_AutoAlignHandler;
		public virtual AutoAlignHandler AutoAlignHandler
		{
			get { return m_AutoAlignHandler; }
			set { m_AutoAlignHandler = value; }
		}

		private AlignInfoHandler m_AlignInfoHandler;
		public virtual AlignInfoHandler AlignInfoHandler
		{
			get { return m_AlignInfoHandler; }
			set { m_AlignInfoHandler = value; }
		}

		private GeneralHandler m_OnLoadHandler;
		public virtual GeneralHandler OnLoadHandler
		{
			get { return m_OnLoadHandler; }
			set { m_OnLoadHandler = value; }
		}

		private MarkAreaHandler m_MarkAreaHandler;
		public virtual MarkAreaHandler MarkAreaHandler
		{
			get { return m_MarkAreaHandler; }
			set { m_MarkAreaHandler = value; }
		}

		private FillAreaHandler m_FillAreaHandler;
		public virtual FillAreaHandler FillAreaHandler
		{
			get { return m_FillAreaHandler; }
			set { m_FillAreaHandler = value; }
		}
		
		private AskPointHandler m_AskPointHandler;
		public virtual AskPointHandler AskPointHandler
		{
			get { return m_AskPointHandler; }
			set { m_AskPointHandler = value; }
		}
		
		private SwapMoveHandler m_SwapMoveHandler;
		public virtual SwapMoveHandler SwapMoveHandler
		{
			get { return m_SwapMoveHandler; }
			set { m_SwapMoveHandler = value; }
		}

		/// <summary>
		/// Queried on every idle pass to decide whether OK is enabled.
		/// </summary>
		private OkBtnHandler	m_OkBtnHandler;
		public virtual OkBtnHandler OkBtnHandler
		{
			get { return m_OkBtnHandler; }
			set { m_OkBtnHandler = value; }
		}

		/// <summary>
		/// Its presence alone enables Save; m_btnSave_Click invokes it.
		/// </summary>
		private SaveBtnHandler m_SaveBtnHandler;
		public virtual SaveBtnHandler SaveBtnHandler
		{
			get { return m_SaveBtnHandler; }
			set { m_SaveBtnHandler = value; }
		}

		public virtual bool TwoScenes
		{
			get { return m_TwoScenes; }
			set { m_TwoScenes = value; }
		}

		/// <summary>
		/// Returns null when no provider exists.
		/// </summary>
		public virtual MI_WMColored GetMeshInfo(string mName)
		{
			if(m_prv != null)
				return m_prv.GetMMI(mName);
			return null;
		}

		/// <summary>
		/// Init runs first so a provider exists. The list row is added before the provider receives
		/// the MMI, and the scene is then marked for redraw.
		/// </summary>
		public virtual void SetMeshInfo(MMI mi)
		{
			Init();
			if(m_dxCtrl == null) return;

			SetMeshInfoItem(mi.Key, mi.IsVisible, mi.IsMovable);
			MeshProvider.AddMMI(mi);
			
			m_dxCtrl.SetSceneChanged();			
		}

		public virtual Matr GetMeshTrans(string mName)
		{
			return MeshProvider.GetMeshTrans(mName);
		}

		public virtual void SetMeshTrans(string mName, Matr ct)
		{
			MeshProvider.SetMeshTrans(mName, ct);
		}

		/// <summary>
		/// Only stored here; nothing in this class reads it.
		/// </summary>
		private bool m_bCanChangeGroups = false;
		public virtual bool CanChangeGroups
		{
			get { return m_bCanChangeGroups; }
			set { m_bCanChangeGroups = value; }
		}

		/// <summary>
		/// Assigning a new object refreshes the "PARAMS" page so it shows the new values.
		/// </summary>
		public virtual IMeshParam MeshParamObj 
		{ 
			get	{ return m_mp;}
			set	{ m_mp = value; RefreshPage("PARAMS");}	
		}

		#endregion


		public virtual void SetSceneChanged()
		{
			m_dxCtrl.SetSceneChanged();
		}

		public EMode Mode
		{
			get { return m_dxCtrl.Mode; }
			set { m_dxCtrl.Mode = value; }
		}

		public virtual S3DirectX Scene
		{
			get { return m_dxCtrl.Scene; }
		}

		public ITargetProvider TargetProvider
		{
			get { return m_dxCtrl.TargetProvider; }
			set { m_dxCtrl.TargetProvider = value; }
		}

		public System.Collections.ArrayList DXObjects
		{
			get { return m_dxCtrl.DXObjects; }
		}
	}
}

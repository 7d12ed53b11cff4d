/*
 * Hosts a DirectX mesh viewer in a window with a toolbar, menus, OK/Cancel/Save buttons, a status
 * bar with a progress bar, and a DXControl filling the view panel. A MeshProvider is registered in
 * the control's DXObjects, and a "Mesh" property-pages tool window is docked beside it. Toolbar
 * clicks switch the fill mode, the camera, point-of-view or mesh target, pick and target-point
 * modes, and undo/redo across movable meshes. Mouse events go first to target-point picking, then
 * grip handling, then each property page (any page can stop them), and last to the DXControl.
 * Application.Idle keeps button states current, and window geometry is written to the "DxForm"
 * preferences section on dispose and read back at the end of OnLoad.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.DirectX;
using melvania.lib.RSParm;
using melvania.dx.DxControl;
using melvania.dx.DxInterfaces;
using melvania.dx.DxMeshProvider;
using melvania.dx.DxProvider;
using melvania.DxExport;

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// The form implements the viewer, progress and target interfaces itself, so callers attach
	/// their handlers (OK, Save, load, area marking and others) here and read state back through
	/// it.
	/// </summary>
	public class DxForm : System.Windows.Forms.Form, IMeshViewControl, melvania.lib.Gen.IProgress, IDXControl, ITargetProvider, ISyncParamsEx
	{
		private System.Windows.Forms.Panel m_panelView;
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panelOC;
		private System.Windows.Forms.ToolBarButton toolBarButton5;
		private System.Windows.Forms.ToolBarButton toolBarButton8;
		private System.Windows.Forms.ToolBarButton m_points;
		private System.Windows.Forms.ToolBarButton m_wireframe;
		private System.Windows.Forms.ToolBarButton m_solid;
		private System.Windows.Forms.ToolBarButton m_explore;
		private System.Windows.Forms.ToolBarButton m_second;
		private System.Windows.Forms.ToolBarButton m_pick;
		private System.Windows.Forms.ToolBarButton m_vpoint;
		private System.Windows.Forms.ToolBarButton m_arot;
		private System.Windows.Forms.ToolBarButton m_actshowtype;
		private System.Windows.Forms.ToolBarButton m_acttag;
		public System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.Button m_btnCancel;
		private System.Windows.Forms.Button m_btnOK;
		private System.Windows.Forms.StatusBar m_statusBar;
		private System.Windows.Forms.StatusBarPanel m_statusBarPanL;
		private System.Windows.Forms.ProgressBar m_progressBar;
		private System.Windows.Forms.Panel m_panelForView;
		private System.Windows.Forms.Button m_btnSave;
		/// <summary>
		/// Created in the constructor, not in InitializeComponent, so it is not in the components
		/// container and Dispose releases it separately.
		/// </summary>
		public DXControl m_dxCtrl;
		//--------------------------------------------------------------------------
		private Color	m_fgColor1	      = Color.FromArgb(255, 200, 200, 130);
		/// <summary>
		/// Colour last applied to movable meshes from the second-mesh colour menu. m_fgColor1 is
		/// the colour new meshes are built with.
		/// </summary>
		private Color	m_fgColor2		  = Color.FromArgb(255, 100, 200, 200);
		private norlania.lib.math.geom.VD3   m_maxpt		      = norlania.lib.math.geom.VD3.Zero;
		//--------------------------------------------------------------------------
		private DXPAGES     m_PagesToShow = DXPAGES.ALL;
		private ColorObject m_colors   =
				new ColorObject(System.Drawing.Color.Black,//Back
								System.Drawing.Color.Green,//AxisX
								System.Drawing.Color.Black,//AxisY
								System.Drawing.Color.Red,//AxisZ
								true,
								false,
								0.5,
								10);
		bool m_TwoScenes = true;
		//--------------------------------------------------------------------------
		DxMesh.DxForm.DxPickModeSelector m_PickModeSelector;
		public IPickModeSelector PickModeSelector
		{
			get { return m_PickModeSelector; }
		}
		public delegate void OnChangeCurrentPickModeHandler();
		/// <summary>
		/// Context menu used as the drop-down of the pick button. m_Items maps each MenuItem to its
		/// value, and SetCurrent keeps exactly one item checked.
		/// </summary>
		public class DxPickModeSelector : ContextMenu, IPickModeSelector
		{
			Hashtable m_Items = new Hashtable();
			object m_Current;
			OnChangeCurrentPickModeHandler m_OnChangeCurrentPickMode;

			/// <summary>
			/// The first mode added becomes current straight away, so Current is non-null once any
			/// mode exists. The callback fires only if it was already assigned.
			/// </summary>
			public void AddMode(string text, object val)
			{
				MenuItem item = new MenuItem(text, new EventHandler(OnClick));
				m_Items[item] = val;
				this.MenuItems.Add(item);
				if (this.MenuItems.Count == 1)
					SetCurrent(item);
			}
			public object Current
			{
				get { return m_Current;	}
			}
			void OnClick(object sender, EventArgs e)
			{
				SetCurrent((MenuItem)sender);
			}
			/// <summary>
			/// Unchecks every item before checking the chosen one, then looks up its value and
			/// notifies the listener last, so the listener sees the new Current.
			/// </summary>
			void SetCurrent(MenuItem item)
			{
				foreach (MenuItem i in this.MenuItems)
					i.Checked = false;
				item.Checked = true;
				m_Current = m_Items[item];
				if (m_OnChangeCurrentPickMode != null)
					m_OnChangeCurrentPickMode();
			}
			/// <summary>
			/// Does not raise the change callback. Current stays null until the next AddMode.
			/// </summary>
			public void Clear()
			{
				m_Items.Clear();
				this.MenuItems.Clear();
				m_Current = null;
			}
			public OnChangeCurrentPickModeHandler OnChangeCurrentPickMode
			{
				get { return m_OnChangeCurrentPickMode; }
				set { m_OnChangeCurrentPickMode = value; }
			}
		}
		/// <summary>
		/// InitializeComponent must run first because it creates m_pick and the other buttons used
		/// below. m_dxCtrl must exist before Init, which adds the provider to its DXObjects and
		/// subscribes to its mouse events.
		/// </summary>
		public DxForm()
		{
			InitializeComponent();

			m_PickModeSelector = new DxPickModeSelector();
			// Added before OnChangeCurrentPickMode is assigned, so selecting this first mode does
			// not push the pick button at start-up.
			m_PickModeSelector.AddMode("Ask point", 1);
			m_pick.DropDownMenu = m_PickModeSelector;
			m_pick.Style = ToolBarButtonStyle.DropDownButton;

			m_PickModeSelector.OnChangeCurrentPickMode
				= new OnChangeCurrentPickModeHandler(OnPickModeChanged);

			m_TwoScenes = true;

			// m_actshowtype and m_acttag hold the pushed button of each radio-like group. They
			// start as solid and "Two meshes", matching the Pushed flags below and the camera
			// target set by Init.
			m_actshowtype = m_solid;

			m_acttag = m_explore;

			m_solid.Pushed   = true;
			m_acttag.Pushed = true;

			melvania.lib.Winc.ToolsWindow toolbar = new melvania.lib.Winc.ToolsWindow();
			m_dxCtrl					= new DXControl( toolbar, this);
			m_dxCtrl.BackColor			= System.Drawing.SystemColors.ControlDark;
			m_dxCtrl.Dock				= System.Windows.Forms.DockStyle.Fill;
			m_dxCtrl.Name				= "m_dxCtrl";
			m_dxCtrl.Size				= new System.Drawing.Size(788, 506);
			m_dxCtrl.TabIndex			= 0;

			this.m_panelForView.Controls.AddRange(new System.Windows.Forms.Control[]{ m_dxCtrl} );

			Init();

			// The property pages are created after Init. IdleHandler still checks m_properties for
			// null before using it.
			m_properties = new DxFormPropertyPages(this);
			m_properties.Text	= m_properties.Name	= "Mesh";
			m_dxCtrl.DockingManager.AddToolWindow(m_properties);
		}
		//----------------------------------------------------------------------------
		public virtual void SyncUp(IVParams pars)
		{
			// SplitPosition is applied as the width of the property tool window. This runs at the
			// end of OnLoad, so the stored geometry replaces the designer sizes.
			IParams par = pars.GetSection("DxForm");
			Size size = m_properties.Size;
			size.Width = par.GetInt("SplitPosition");
			m_properties.Size = size;

			this.Width = par.GetInt("WindowWidth");
			this.Height = par.GetInt("WindowHeight");
			this.Top = par.GetInt("WindowTop");
			this.Left = par.GetInt("WindowLeft");

			m_properties.SyncUp(pars);

		}
		//----------------------------------------------------------------------------
		public virtual void SyncDown(IVParams pars)
		{
			// Writes the same keys that SyncUp reads, so one save and load round-trips the window
			// geometry and the pages' own settings.
			IParams par = pars.GetSection("DxForm");
			par.Set("SplitPosition", m_properties.Size.Width);
			par.Set("WindowWidth", this.Width);
			par.Set("WindowHeight", this.Height);
			par.Set("WindowTop", this.Top);
			par.Set("WindowLeft", this.Left);

			m_properties.SyncDown(pars);
		}
		//----------------------------------------------------------------------------
		protected override void Dispose( bool disposing )
		{
			// Application.Idle is static and keeps a reference to this form, so it is unsubscribed
			// before anything is torn down. Preferences are saved while m_properties and the
			// window size are still available.
			if( disposing )
			{
				Application.Idle -= new System.EventHandler(this.IdleHandler);
				SyncDown(melvania.lib.Winc.Preferences.Prefs);

				if (components != null) 
					components.Dispose();
				m_dxCtrl.Dispose();
				m_prv = null;
			}
			base.Dispose( disposing );
		}
		//----------------------------------------------------------------------------
		protected override void OnClosed(EventArgs ea)
		{
			base.OnClosed (ea);
		}
		//----------------------------------------------------------------------------
		void OnPickModeChanged()
		{
			// Choosing any entry from the pick drop-down also turns pick mode on, which PickMode
			// reports.
			m_pick.Pushed = true;
		}
		//----------------------------------------------------------------------------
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
		//----------------------------------------------------------------------------
		private void IdleHandler(object sender, EventArgs arg)
		{
			// With no OK handler, OK is always enabled. Save is enabled only while a Save handler
			// is assigned. OnLoad also calls this directly with null arguments.
			if (m_OkBtnHandler != null)
				m_btnOK.Enabled = m_OkBtnHandler(this);
			else
				m_btnOK.Enabled = true;

			if (m_properties!=null)
				foreach (IMeshViewPropertyPage page in m_properties.Pages.Values)
					page.OnIdle();

			m_btnSave.Enabled = (m_SaveBtnHandler != null);
		}
		//------------------------------------------
		void SetActiveMode(ToolBarButton btn)
		{
			// The buttons are plain toolbar buttons, so Pushed is managed here by hand. Clicking
			// the already active button returns early and leaves it pushed.
			if (m_actshowtype == btn) return;
			m_actshowtype.Pushed = false;
			m_actshowtype = btn;
			btn.Pushed = true;
		}
		void SetActiveTag(ToolBarButton btn)
		{
			if (m_acttag == btn) return;
			m_acttag.Pushed = false;
			m_acttag = btn;
			btn.Pushed = true;
		}
		//------------------------------------------
		#region IDxMeshForm Members

		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// With no scene every click is ignored. Otherwise each branch ends in a scene redraw.
			if (m_dxCtrl.Scene == null)
				return;
			if ( e.Button == m_solid )
			{
				SetActiveMode(e.Button);
				m_dxCtrl.Scene.RenderFillMode = FillMode.SOLID;
			}
			else if ( e.Button == m_wireframe )
			{
				SetActiveMode(e.Button);
				m_dxCtrl.Scene.RenderFillMode = FillMode.WIREFRAME;
			}
			else if ( e.Button == m_points )
			{
				SetActiveMode(e.Button);
				m_dxCtrl.Scene.RenderFillMode = FillMode.POINT;
			}
			else if ( e.Button == m_explore)
			{
				SetActiveTag(e.Button);
				// The "Two meshes" button moves the camera. "Second mesh" targets a mesh. MouseEvt
				// uses m_acttag to choose which of these to return to after a grip drag.
				ThisTarget = ETarget.TargetCamera;
			}
			else if ( e.Button == m_vpoint)
			{
				SetActiveTag(e.Button);
				ThisTarget = ETarget.TargetPOV;
			}
			else if ( e.Button == m_second)
			{
				SetActiveTag(e.Button);
				ThisTarget = ETarget.TargetMesh;
			}
			else if (e.Button == m_pick)
				m_pick.Pushed = !m_pick.Pushed;
			else if (e.Button == m_target)
				m_target.Pushed = !m_target.Pushed;
			else if (e.Button == m_undo)
				DoUndo(MeshProvider);
			else if (e.Button == m_redo)
				DoRedo(MeshProvider);
			SetSceneChanged();
		}
		//--------------------------------------------------------
		private void Init()
		{
			// The provider is created once and registered with the scene; repeated Init calls keep
			// it, and the mouse and idle handlers stay subscribed only once.
			if (m_prv == null)
			{
				m_prv = new melvania.dx.DxMeshProvider.MeshProvider(this);
				//Add handler to main dx window
				m_dxCtrl.DXObjects.Add(m_prv);
			}
			// Init runs from the constructor, OnLoad and every SetMeshInfo. Each time it resets
			// the undo buttons, which the next mouse event re-evaluates.
			AddHandlers();
			m_undo.Enabled = false;
			m_redo.Enabled = false;
		}
		/// <summary>
		/// Only movable meshes count. For example, with two movable meshes where just one has an
		/// undo entry, Undo is enabled and Redo is not.
		/// </summary>
		void UpdateUndoButtonsState(MeshProvider prv)
		{
			bool hasUndo = false;
			bool hasRedo = false;
			foreach (string key in prv.MeshKeys)
			{
				MI_WMColored mmi = prv.GetMMI(key);
				if (mmi.IsMovable)
				{
					hasUndo = hasUndo || mmi.HasUndo();
					hasRedo = hasRedo || mmi.HasRedo();
				}
			}
			m_undo.Enabled = hasUndo;
			m_redo.Enabled = hasRedo;
		}
		/// <summary>
		/// Undo is applied to every movable mesh at once, so movable meshes step back together.
		/// </summary>
		private void DoUndo(MeshProvider prv)
		{
			foreach (string key in prv.MeshKeys)
			{
				MI_WMColored mmi = prv.GetMMI(key);
				if (mmi.IsMovable)
					mmi.DoUndo();
			}
			UpdateUndoButtonsState(prv);
		}
		private void DoRedo(MeshProvider prv)
		{
			foreach (string key in prv.MeshKeys)
			{
				MI_WMColored mmi = prv.GetMMI(key);
				if (mmi.IsMovable)
					mmi.DoRedo();
			}
			UpdateUndoButtonsState(prv);
		}
		void AddHandlers()
		{
			m_dxCtrl.MouseMove -= new MouseEventHandler(MouseEvt);
			m_dxCtrl.MouseUp -= new MouseEventHandler(MouseEvt);
			m_dxCtrl.MouseDown -= new MouseEventHandler(MouseEvt);
			Application.Idle -= new System.EventHandler(this.IdleHandler);
			m_dxCtrl.MouseMove += new MouseEventHandler(MouseEvt);
			m_dxCtrl.MouseUp += new MouseEventHandler(MouseEvt);
			m_dxCtrl.MouseDown += new MouseEventHandler(MouseEvt);
			Application.Idle += new System.EventHandler(this.IdleHandler);
			// Each call resets the target to the camera and raises OnTargetChanged. The pushed tag
			// button is not changed here.
			ThisTarget = ETarget.TargetCamera;
		}

		/// <summary>
		/// Picks the mesh point under x,y. On a hit it turns the camera so the point becomes the
		/// look-at point, rotating the up vector by the same rotation, then halves the distance. It
		/// returns false on a miss, so target mode stays on.
		/// </summary>
		bool SetTargetPoint(int x, int y)
		{
			string tname = "";
			Vector3 p = new Vector3();
			float u=0;
			bool rslt = MeshProvider.GetPickPoint(x, y, true, ref p, ref tname, ref u);
			if (rslt)
			{
				Vector3 pos = m_dxCtrl.Scene.Camera.CameraPosition;
				Vector3 look = m_dxCtrl.Scene.Camera.PointToLookAt;

				Vector3 vDir = DXUtils.Minus(look, pos);
				Vector3 vDir1 = DXUtils.Minus(p, pos);
				Vector3 vDir_ = Vector3.Normalize(vDir);
				Vector3 vDir1_ = Vector3.Normalize(vDir1);
				// d0 is the gap between the old and new unit view directions. It is used below to
				// check that the rotation turns the view toward the picked point and not away from
				// it.
				float d0 = DXUtils.Dist(vDir_, vDir1_);

				Vector3 vAxis = Vector3.Cross(vDir_, vDir1_);
				// The dot product is clamped to [-1, 1] because rounding can push it slightly past
				// 1, and Acos would then return NaN.
				double angle = Math.Acos(Math.Max(-1f, Math.Min(1f, Vector3.Dot(vDir_, vDir1_))));

				// When the picked point lies exactly on the current line of sight the cross
				// product is zero and this axis cannot be normalised, so the up vector is kept.
				if (vAxis.LengthSq() > 0f)
				{
					Vector3 vAxis1 = Vector3.Normalize(vAxis);

					Matrix mRot = Matrix.RotationAxis(vAxis1, (float)angle);
					vAxis = Vector3.TransformCoordinate(vDir_, mRot);

					// If rotating the old direction does not bring it closer to the new one than
					// d0, the rotation went the wrong way, so the opposite angle is used.
					if (DXUtils.Dist(vDir_, vAxis) >= d0)
						mRot = Matrix.RotationAxis(vAxis1, (float)-angle);

					Vector3 vUp1 = m_dxCtrl.Scene.Camera.UpVector;
					vAxis = Vector3.TransformCoordinate(vUp1, mRot);
					m_dxCtrl.Scene.Camera.UpVector = vAxis;
				}

				m_dxCtrl.Scene.Camera.PointToLookAt = p;


				// For a camera distance of 10, dz is -5, and that value is passed to both the
				// distance change and the zoom.
				float dz = -m_dxCtrl.Scene.Camera.Distance / 2;
				m_dxCtrl.Scene.Camera.ChangeDistance(false, dz);
				m_dxCtrl.Scene.Camera.ZoomO(dz, true);

				m_dxCtrl.SetSceneChanged();
			}

			return rslt;
		}

		void MouseEvt(object sender, MouseEventArgs e)
		{
			// Assigning the current value raises OnTargetChanged on every mouse event, so
			// subscribers hear the target before the event is handled.
			ThisTarget = ThisTarget;

			// While target mode is on, every left-button event (down, up, or a move with the left
			// button held) goes only to SetTargetPoint. The first hit leaves target mode.
			if (m_target.Pushed
				&& e.Button == MouseButtons.Left)
			{
				if (SetTargetPoint(e.X, e.Y))
					m_target.Pushed = false;
				return;
			}
			if (e.Button == MouseButtons.Left)
			{
				if (GetBoundBox().GripType != GripType.GripNone)
					ThisTarget = ETarget.TargetGrip;
			}
			else
			if (ThisTarget == ETarget.TargetGrip
				&& e.Button != MouseButtons.Left)
			{
				// The first event without the left button ends a grip drag. The target returns to
				// the mesh if "Second mesh" is the pushed tag, and otherwise to the camera,
				// including when the view-point tag is pushed.
				ThisTarget = (m_acttag == m_second) ? ETarget.TargetMesh : ETarget.TargetCamera;
				GetBoundBox().GripType = GripType.GripNone;
			}
			// Pages see the event in table order. The first page that returns false consumes it,
			// which skips the DXControl and the undo-state refresh.
			foreach (IMeshViewPropertyPage p in m_properties.Pages.Values)
				if (!p.OnMouseEvt(e))
					return;
			m_dxCtrl.MouseEvt(e);
			UpdateUndoButtonsState(MeshProvider);
		}

		protected override void OnActivated(EventArgs e)
		{
			SetSceneChanged();
			base.OnActivated (e);
		}
		/// <summary>
		/// Returns null when the dialog is cancelled. Both mesh menus treat null as "do nothing".
		/// </summary>
		private string FOpen()
		{
			OpenFileDialog of = new OpenFileDialog();
			of.Filter = "Mesh Files (*.msh)|*.msh|Direct X Mesh Files (*.x)|*.x|All Files (*.*)|*.*" ;
			of.FileName = "";
			of.DefaultExt = ".msh";
			of.CheckFileExists = true;
			of.CheckPathExists = true;

			DialogResult result = of.ShowDialog();
			if( result != DialogResult.OK )
				return null;
			return of.FileName ;
		}

		/// <summary>
		/// Adds a mesh and keeps the existing ones. Set Mesh clears the provider first. Both create
		/// a fixed, visible mesh with an identity transform in the first colour.
		/// </summary>
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			string sFile = FOpen();
			if (sFile != null)
			{
				MMI mi = new MMI(
					new CreateMeshHandler(CreateMeshHandler),
					sFile,//filename
					melvania.lib.GUIInterfaces.MeshStatus.Fixed,//status
					true,//isvisible
					norlania.lib.math.geom.Matr.Identity,//transformation
					m_fgColor1);//diffuse color
				SetMeshInfo(mi);
			}
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			string sFile = FOpen();
			if (sFile != null)
			{
				// This clears only the provider's meshes. ResetView also removes the list-view
				// entries.
				MeshProvider.ClearMeshs();
				MMI mi = new MMI(
					new CreateMeshHandler(CreateMeshHandler),
					sFile,//filename
					melvania.lib.GUIInterfaces.MeshStatus.Fixed,//status
					true,//isvisible
					norlania.lib.math.geom.Matr.Identity, //transformation
					m_fgColor1);//diffuse color
				SetMeshInfo(mi);
			}
		}

		/// <summary>
		/// Returns Color.Empty on cancel, which callers test with IsEmpty. A chosen black is a real
		/// colour and is not empty.
		/// </summary>
		System.Drawing.Color GetColor(System.Drawing.Color c)
		{
			ColorDialog d = new ColorDialog();
			d.Color = c;
			d.FullOpen = true;
			DialogResult result = d.ShowDialog();
			if( result != DialogResult.OK )
				return Color.Empty;
			return d.Color ;
		}

		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			Color c =  GetColor(m_dxCtrl.BackColor);
			if (c.IsEmpty)
				return;
			m_dxCtrl.BackColor = c;
			m_dxCtrl.SetSceneChanged();
		}

		private void menuItem6_Click(object sender, System.EventArgs e)
		{

			if (m_dxCtrl.Scene == null)
				return;
			Color c =  GetColor(m_fgColor1);
			if (c.IsEmpty)
				return;
			// Recolours through the provider and stores the colour, which CreateMeshHandler then
			// uses for meshes created later.
			MeshProvider.DXColor = c;
			m_fgColor1 = c;
		}

		private void menuItem7_Click(object sender, System.EventArgs e)
		{
			if (m_dxCtrl.Scene == null)
				return;
			Color c =  GetColor(m_fgColor2);
			if (c.IsEmpty)
				return;
			// The second mesh is the movable one; the provider's DXColor would recolour all.
			foreach (string key in MeshProvider.MeshKeys)
			{
				MI_WMColored mmi = MeshProvider.GetMMI(key);
				if (mmi.IsMovable)
					mmi.DxColor = c;
			}
			m_dxCtrl.SetSceneChanged();
			m_fgColor2 = c;
		}

		#endregion

		#region IMeshViewGUI Members

		/// <summary>
		/// Every page receives the wheel event. The base handler is not called.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			foreach (IMeshViewPropertyPage p in m_properties.Pages.Values)
				p.OnMouseWheelEvt(e);
		}

		private void menuItem9_Click(object sender, System.EventArgs e)
		{
			if( m_dxCtrl.Scene == null )
				return;
			DxLight l = new DxLight(m_dxCtrl);
			l.ShowDialog(this);
		}

		public virtual int ProgressMax
		{
			get { return m_progressBar.Maximum; }
			set{ m_progressBar.Maximum = value; }
		}

		/// <summary>
		/// DoEvents lets the bar repaint during long work on the UI thread, and it also processes
		/// other pending input. The value must lie within the bar's range, or ProgressBar throws.
		/// </summary>
		public virtual void SetProgress(int p)
		{
			m_progressBar.Value = p;
			Application.DoEvents();
		}

		public virtual void SetText(string s)
		{
			m_statusBarPanL.Text = s;
			Application.DoEvents();
		}
		#endregion
		#region IMeshViewControl Members
		/// <summary>
		/// With no scene, the new provider is simply registered. With a scene, ResetView first
		/// clears the current provider's meshes and list entries before the swap. Both paths
		/// reinitialise the list view.
		/// </summary>
		public virtual MeshProvider MeshProvider
		{
			get{return m_prv;}
			set{
				if (m_dxCtrl.Scene == null)
				{
					m_prv = value;
					m_dxCtrl.DXObjects.Add(m_prv);
					m_properties.MLV.Init(m_prv);
				}
				else
				{
					ResetView();
					m_dxCtrl.DXObjects.Remove(m_prv);
					m_prv = value;
					m_dxCtrl.DXObjects.Add(m_prv);
					m_properties.MLV.Init(m_prv);
				}
			}
		}
		MeshProvider m_prv;
		/// <summary>
		/// The movable flag maps to MeshStatus.Movable. Otherwise the status is Fixed.
		/// </summary>
		public virtual void SetMeshInfoItem(string name, bool show, bool movable)
		{
			m_properties.MLV.AddMesh(
				name,
				show,
				movable? melvania.lib.GUIInterfaces.MeshStatus.Movable
					: melvania.lib.GUIInterfaces.MeshStatus.Fixed);
		}
		BeforeCleareHandler m_BeforeCleareHandler;
		public virtual BeforeCleareHandler BeforeCleareHandler
		{
			get {return m_BeforeCleareHandler; }
			set { m_BeforeCleareHandler = value; }
		}

		AutoAlignHandler m_AutoAlignHandler;
		public virtual AutoAlignHandler AutoAlignHandler
		{
			get {return m_AutoAlignHandler; }
			set { m_AutoAlignHandler = value; }
		}

		AlignInfoHandler m_AlignInfoHandler;
		public virtual AlignInfoHandler AlignInfoHandler
		{
			get { return m_AlignInfoHandler; }
			set { m_AlignInfoHandler = value; }
		}

		melvania.lib.Interfaces.GeneralHandler m_OnLoadHandler;
		public virtual melvania.lib.Interfaces.GeneralHandler OnLoadHandler
		{
			get { return m_OnLoadHandler; }
			set { m_OnLoadHandler = value; }
		}

		MarkAreaHandler m_MarkAreaHandler;
		public virtual MarkAreaHandler MarkAreaHandler
		{
			get {return m_MarkAreaHandler; }
			set { m_MarkAreaHandler = value; }
		}
		FillAreaHandler m_FillAreaHandler;
		public virtual FillAreaHandler FillAreaHandler
		{
			get {return m_FillAreaHandler; }
			set { m_FillAreaHandler = value; }
		}

		AskPointHandler m_AskPointHandler;
		public virtual AskPointHandler AskPointHandler
		{
			get { return m_AskPointHandler; }
			set { m_AskPointHandler = value; }
		}

		SwapMoveHandler m_SwapMoveHandler;
		public virtual SwapMoveHandler SwapMoveHandler
		{
			get { return m_SwapMoveHandler; }
			set { m_SwapMoveHandler = value; }
		}


		OkBtnHandler m_OkBtnHandler;
		public virtual OkBtnHandler OkBtnHandler
		{
			get { return m_OkBtnHandler; }
			set { m_OkBtnHandler = value; }
		}

		SaveBtnHandler m_SaveBtnHandler;
		public virtual SaveBtnHandler SaveBtnHandler
		{
			get { return m_SaveBtnHandler; }
			set { m_SaveBtnHandler = value; }
		}

		public virtual bool TwoScenes
		{
			get { return m_TwoScenes; }
			set {m_TwoScenes = value; }
		}

		bool m_bCanChangeGroups;
		/// <summary>
		/// Returns null when no provider is set.
		/// </summary>
		public virtual MI_WMColored GetMeshInfo(string mName)
		{
			if (m_prv!=null)
				return m_prv.GetMMI(mName);
			return null;
		}
		/// <summary>
		/// Init runs first so a provider exists. The list-view entry is added before the provider
		/// receives the mesh, and the scene is then redrawn.
		/// </summary>
		public virtual void SetMeshInfo(MMI mi)
		{
			Init();
			if (m_dxCtrl == null)
				return;

			SetMeshInfoItem(mi.Key, mi.IsVisible, mi.IsMovable);
			MeshProvider.AddMMI(mi);

			m_dxCtrl.SetSceneChanged();
		}

		public virtual norlania.lib.math.geom.Matr GetMeshTrans(string mName)
		{
			return MeshProvider.GetMeshTrans(mName);
		}

		public virtual void SetMeshTrans(string mName, norlania.lib.math.geom.Matr ct)
		{
			MeshProvider.SetMeshTrans(mName, ct);
		}

		public virtual bool CanChangeGroups
		{
			get{return m_bCanChangeGroups;}
			set{m_bCanChangeGroups = value;}
		}

		DxFormPropertyPages m_properties;

		private System.Windows.Forms.ToolBarButton m_target;
		private System.Windows.Forms.ToolBarButton m_undo;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton m_redo;
		private System.Windows.Forms.MainMenu m_mainMenu;

		IMeshParam m_mp = new MeshParamNF();

		public virtual IMeshParam MeshParamObj
		{
			get{return m_mp;}
			// Replacing the parameters resynchronises the "PARAMS" page when that page exists.
			set{m_mp = value ;RefreshPage("PARAMS");}
		}

		private void RefreshPage(object key)
		{
			if (m_properties.Pages.ContainsKey(key))
				((IMeshViewPropertyPage)m_properties.Pages[key]).SyncPage(false);
		}

		#endregion

		#region IDxMeshForm Members
		public virtual void SetSceneChanged()
		{
			m_dxCtrl.SetSceneChanged();
		}
		#endregion

		#region IDxMeshForm Members

		public melvania.dx.DxControl.EMode Mode
		{
			get{return m_dxCtrl.Mode;}
			set{m_dxCtrl.Mode = value;}
		}

		public melvania.dx.DxControl.ITargetProvider TargetProvider
		{
			get{return m_dxCtrl.TargetProvider;}
			set{m_dxCtrl.TargetProvider = value;}
		}

		#endregion

		#region IMeshViewControl Members

		public virtual void ResetView()
		{
			// MeshKeys is read before ClearMeshs so the same names can be removed from the list
			// view afterwards.
			string[] keys = MeshProvider.MeshKeys;
			MeshProvider.ClearMeshs();

			foreach (string k in keys)
				m_properties.MLV.RemoveMesh(k);
			SetSceneChanged();
		}

		/// <summary>
		/// Drops the provider's mesh instances but keeps the mesh entries, then redraws.
		/// </summary>
		public virtual void  RegenAll()
		{
			MeshProvider.ClearMeshsInstances();
			SetSceneChanged();
		}

		/// <summary>
		/// Clears one mesh's instance and does not request a redraw itself.
		/// </summary>
		public virtual void  RegenMesh(string mName)
		{
			MI_WMColored mmi = GetMeshInfo(mName);
			mmi.OnClearInstance();
		}
		public virtual S3DirectX Scene
		{
			get { return m_dxCtrl.Scene; }
		}
		public ArrayList DXObjects
		{
			get{return m_dxCtrl.DXObjects;}
		}
		public virtual DXPAGES Pages
		{
			get{	return m_PagesToShow;}
			set
			{
				m_PagesToShow = value;
				m_properties.PagesToShow = value;
			}
		}
		//--------------------------------------------------------------
		public virtual ColorObject ColorSheme
		{
			get {return m_colors;}
			set {m_colors = value;}
		}

		public virtual bool CreateBoundBoxMesh(
			norlania.lib.math.geom.VD3 ptmin, norlania.lib.math.geom.VD3 ptmax, Color c)
		{
			// A Hashtable returns null for a missing key, so without a "BOUNDBOX" page this
			// returns false.
			BoundBoxPPage bb = (BoundBoxPPage)m_properties.Pages[(object)"BOUNDBOX"];
			if (bb != null)
				return bb.CreateBoundBoxMesh(ptmin, ptmax, c);
			return false;
		}
		public virtual MeshBndBox GetBoundBox()
		{
			// Returns null when there is no "BOUNDBOX" page.
			BoundBoxPPage bb = (BoundBoxPPage)m_properties.Pages[(object)"BOUNDBOX"];
			if (bb != null)
				return bb.BoundBox;
			return null;
		}
		void LoadMesh(string sFile)
		{
			MMI mi = new MMI(
				new CreateMeshHandler(CreateMeshHandler),
				sFile,//filename
				melvania.lib.GUIInterfaces.MeshStatus.Fixed,//status
				true,//isvisible
				norlania.lib.math.geom.Matr.Identity,//transformation
				m_fgColor1);//diffuse color
			SetMeshInfo(mi);
		}
		#endregion

		/// <summary>
		/// Builds a new list of the first-column texts of the selected list-view rows on each read.
		/// </summary>
		public virtual ArrayList SelectedMeshs
		{
			get
			{
				ListView.SelectedListViewItemCollection items = m_properties.MLV.ListView.SelectedItems;
				ArrayList names = new ArrayList();

				foreach (ListViewItem i in items)
					names.Add(i.SubItems[0].Text);
				return names;
			}
		}
		#region IMeshViewControl Members

		/// <summary>
		/// Each read returns a new delegate to CreateMeshHandler.
		/// </summary>
		public virtual CreateMeshHandler FileMeshHandler
		{
			get { return new CreateMeshHandler(CreateMeshHandler); }
		}

		public virtual melvania.lib.GUIInterfaces.IMLVControl ListView
		{
			get { return m_properties.MLV; }
		}

		public virtual bool PickMode
		{
			get	{return m_pick.Pushed;}
			set	{m_pick.Pushed = value;}
		}
		#endregion

		#region IDxMeshForm Members
		/// <summary>
		/// Mesh data is built from the MMI key with the form's current first colour.
		/// </summary>
		public BsMesh CreateMeshHandler(MMI mi)
		{
			return MeshProvider.initMeshData(mi.Key, m_fgColor1);
		}

		private void m_btnSave_Click(object sender, System.EventArgs e)
		{
			if (m_SaveBtnHandler != null)
				m_SaveBtnHandler(this);
		}

		#endregion

		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		#region IMeshViewControl Members


		/// <summary>
		/// The pages sync with false, the align view resets against the provider, and the pages
		/// sync again with true. One idle pass then sets the buttons, and the load handler runs
		/// before the first full render. SyncUp comes after base.OnLoad, so stored geometry is
		/// applied last.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			Init();

			foreach (IMeshViewPropertyPage p in m_properties.Pages.Values)
				p.SyncPage(false);

			m_properties.AlignControl.ResetView(m_prv);

			foreach (IMeshViewPropertyPage p in m_properties.Pages.Values)
				p.SyncPage(true);

			IdleHandler(null, null);
			if (m_OnLoadHandler != null)
				m_OnLoadHandler();
			m_dxCtrl.Scene.FullRender();
			SetSceneChanged();
			base.OnLoad (e);
			SyncUp(melvania.lib.Winc.Preferences.Prefs);
		}

		#endregion

		public virtual IAlignControl AlignControl
		{
			get { return m_properties.AlignControl; }
		}

		#region IMeshViewControl Members


		public virtual void SetRenderMode(melvania.dx.DxControl.FillMode fm)
		{
			if( m_dxCtrl.Scene == null )
				return;
			m_dxCtrl.Scene.RenderFillMode = fm;
			SetSceneChanged();

		}

		#endregion

		#region IMeshViewControl Members

		private System.Windows.Forms.ToolBar m_toolBar;
		
		public event OnTargetChangedEvent OnTargetChanged;
		private ETarget m_thisTarget = ETarget.TargetCamera;
		/// <summary>
		/// The setter raises OnTargetChanged even when the value is unchanged, which MouseEvt
		/// relies on.
		/// </summary>
		public ETarget ThisTarget
		{
			get { return m_thisTarget; }
			set 
			{
				m_thisTarget = value;
				if (OnTargetChanged != null)
					OnTargetChanged(value);
			}
		}
		#endregion
	}
}

/*
 * Hosts a 3D viewer window that loads point clouds, meshes, line drawings and spherical images
 * into a DirectX control and lets the user inspect them. File paths from the menus, from drag and
 * drop, or from the sections of a scene file go through addfiles and AddMesh, which pick a loader
 * by file extension. AddMesh registers each loaded entry with one MeshProvider, shared for the
 * life of the form and drawn by the control; images go to AddJpeg instead. A bounding-box toolbar
 * builds a box around the drawn objects and refilters point clouds against it in addition,
 * intersection or no-filter mode. Colours, window placement and toolbar layout are written to and
 * read back from parameter sections and an XML file, and a status-bar progress bar reports
 * progress.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using melvania.lib.RSParm;
using Microsoft.DirectX;
using melvania.lib;
using melvania.DxExport;
using norlania.lib.math.geom;
using melvania.lib.Gen;
using melvania.lib.Winc;
using melvania.dx.DxControl;
using melvania.dx.DxProvider;
using melvania.dx.DxMeshProvider;
using Cmd=melvania.lib.RSParm.Command;
using melvania.io.File;
using melvania.lib.Resources;
using melvania.lib.GUIInterfaces;
using System.Drawing;


namespace melvania.rs.DxMesh
{
	
	
	/// <summary>
	/// Selects which file filter FOpen puts in the open dialog.
	/// </summary>
	internal enum Object3DType
	{
		Mesh,
		PointCloud,
		Image
	}
	
	
	/// <summary>
	/// Most interface members forward to the embedded DXControl in m_dxCtrl or store handler
	/// delegates that other code assigns. Many of them return fixed values or do nothing and are
	/// virtual, so a derived class can supply the behaviour.
	/// </summary>
	public class DxView : Form, IMeshViewControl, IDXControl, ITargetProvider, ISyncParamsEx, IProgress1, IProgress
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Panel m_panelForView;
		protected MenuStrip m_mainMenu;
		private ToolStripContainer toolStripContainer1;
		private ToolStripMenuItem menuItem12;
		private ToolStripMenuItem menuDXSettings;
		private ToolStripMenuItem menuTex;
		private ToolStripMenuItem menuAttach;
		private ToolStripMenuItem menuDetach;
		private ToolStripMenuItem menuItem13;
		private ToolStripMenuItem menuAttachNormMap;
		private ToolStripMenuItem menuDetachNormMap;
		private ToolStripMenuItem menuItemFGFixed;
		private ToolStripMenuItem menuItemFGMovable;
		private ToolStripMenuItem m_menuItemUseFGC;
		private ToolStripMenuItem m_menuItemMaterialColor;
		/// <summary>
		/// Point limit handed to the Ver3Enum and Ver3AEnum readers that AddMesh builds.
		/// </summary>
		private const double MAXNPOINTS = 20000000;
		/// <summary>
		/// Colour scheme exposed through ColorSheme, which can replace it as a whole.
		/// </summary>
		private melvania.dx.DxProvider.ColorObject m_colors = new melvania.dx.DxProvider.ColorObject(Color.Black, Color.Green, Color.Black,Color.Red, true, false, 0.5f, 10);
		private ImageList imageBBox;
		private ToolStripPanel reBar1;
		private ToolStrip toolBarEx1;
        private DXControl m_dxCtrl;
		private string imgname;
		private ToolStripMenuItem menuItem6;
		/// <summary>
		/// Unit scale for the file AddMesh is about to load. Zero means not chosen yet: addfiles
		/// resets it to 0 before each file and then sets it from the units dialog. A scene section
		/// can set it from its "scale" key, and AddMesh puts in a default for the extension when it
		/// is still 0.
		/// </summary>
		private float scale = 0;
		private System.Windows.Forms.Splitter m_split;
		private System.Windows.Forms.ToolStrip m_toolbarBBox;
		private System.Windows.Forms.ToolStripButton m_itemBBoxResize;
		private System.Windows.Forms.ToolStripButton m_itemBBoxIntersectionMode;
		private System.Windows.Forms.ToolStripButton m_itemBBoxAdditionMode;
		/// <summary>
		/// Built the first time the box is shown and added to the control's object list.
		/// clearobjects sets it back to null so the next show builds a fresh one.
		/// </summary>
		private MeshBndBox m_BBox = null;
		private BeforeCleareHandler m_BeforeCleareHandler = null;
		private AutoAlignHandler m_AutoAlignHandler = null;
		private AlignInfoHandler m_AlignInfoHandler = null;
		private melvania.lib.Interfaces.GeneralHandler m_OnLoadHandler = null;
		private FillAreaHandler m_FillAreaHandler =null;
		private MarkAreaHandler m_MarkAreaHandler =null;
		private AskPointHandler m_AskPointHandler =null;
		private SwapMoveHandler m_SwapMoveHandler =null;
		private OkBtnHandler m_OkBtnHandler =null;
		private SaveBtnHandler m_SaveBtnHandler =null;
		private bool m_bCanChangeGroups = false;
		/// <summary>
		/// Colour given to fixed entries and point clouds as they are created, and pushed to
		/// existing clouds by menuFGFixed_Click.
		/// </summary>
		private Color m_fgColorFixed = Color.FromArgb(200,200,130);
		private Color m_fgColorMaterial = Color.FromArgb(200,200,130);
		/// <summary>
		/// Only read by CreateMeshHandler, for entries whose IsMovable is set.
		/// </summary>
		private Color m_fgColorMovable = Color.FromArgb(100,200,200);
		/// <summary>
		/// Null until the first AddMesh call. Many handlers test for null and do nothing before any
		/// file is loaded.
		/// </summary>
		private MeshProvider m_prv = null;
		private melvania.dx.DxControl.ETarget m_thisTarget = melvania.dx.DxControl.ETarget.TargetCamera;	
		/// <summary>
		/// Filtering mode that the bounding-box refresh passes to each filtered point-cloud
		/// enumerator.
		/// </summary>
		private EBBoxSelectionMode m_BBoxMode = EBBoxSelectionMode.None;
		/// <summary>
		/// Last rebar size applied by DxView_Layout, so SetBounds is called only when the size
		/// changes.
		/// </summary>
		private int LastRebarH;
		private int LastRebarW;



		public MenuStrip MainMenu{get{return m_mainMenu;}}

		/// <summary>
		/// Returns Color.Empty whenever "Use Material color" is unchecked. The setter stores the
		/// colour whatever the check state is, so the stored colour comes back once the option is
		/// checked again.
		/// </summary>
		Color MaterialColor
		{
			get
			{
				if(!m_menuItemUseFGC.Checked) return Color.Empty;
				return m_fgColorMaterial;
			}
			set
			{
				m_fgColorMaterial = value;
			}
		}
		/// <summary>
		/// Lower-cases the path before taking the extension, so "Scan.JPG" gives ".jpg" and counts
		/// as an image. Only these four extensions match.
		/// </summary>
		public bool isimage(string s)
		{
			s = Path.GetExtension(s.ToLower());
			return s==".bmp" || s==".jpg" || s==".png" || s==".tga";
		}

		/// <summary>
		/// True as soon as any name passes isimage, and false for an empty array.
		/// </summary>
		public bool hasimage(string[] sa)
		{
			foreach(string s in sa) if(isimage(s)) return true;
			return false;
		}
		/// <summary>
		/// One static slot shared by all DxView instances; whatever assigns Instance decides which
		/// form it holds.
		/// </summary>
		static DxView m_instance = null;
		public static DxView Instance
		{
			get {return m_instance;}
			set {m_instance = value;}
		}

		public IPickModeSelector PickModeSelector
		{
			get { return null;}
		}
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

		System.Windows.Forms.ContextMenu menuHomeMode;
		System.Windows.Forms.MenuItem m_miNormal;
		System.Windows.Forms.MenuItem m_miSpherical;
		ToolStripProgressBar m_progressBar;
		private StatusStrip statusBar1;
		private ToolStripStatusLabel readyStatusStripPanel1;
		private ToolStripMenuItem menu_addmesh;
		private ToolStripMenuItem menu_addimage;
		private ToolStripMenuItem menu_setmesh;
		private ToolStripMenuItem menu_setimage;
		private ToolStripMenuItem menu_addpoints;
		private ToolStripMenuItem menu_setpoints;
		private ToolStripMenuItem menu_addObjects;
		private ToolStripMenuItem menu_setObjects;
		private ToolBarButton m_actshowtype;
		private ToolStripMenuItem menuItem1;
		private ToolStripMenuItem menuItem4;
		private ToolStripMenuItem menuItem5;
		private ToolStripMenuItem menuItem9;
		private ToolStripMenuItem menuItem10;
		private ToolStripMenuItem m_miAbout;
		private ToolStripMenuItem menuItem11;
		private ToolStripMenuItem m_miSaveCamDump;
		private ToolStripMenuItem m_miLoadCamDump;
		/// <summary>
		/// InitializeComponent must run first because every step below uses designer-created
		/// controls. The top panel of the tool strip container becomes reBar1, and the menu and
		/// main toolbar are moved into it. Later the DX control's toolbars and the bounding-box
		/// toolbar are appended to the same panel.
		/// </summary>
		public DxView()
		{
			InitializeComponent();
			reBar1 = toolStripContainer1.TopToolStripPanel;

			{
				reBar1.Controls.Add(m_mainMenu);
				reBar1.Controls.Add(toolBarEx1);

				reBar1.Location = new System.Drawing.Point(0, 0);
				reBar1.Name = "reBar1";
				reBar1.Size = new System.Drawing.Size(792, 24);
				reBar1.TabIndex = 0;
				reBar1.TabStop = false;
				reBar1.Text = "reBar1";
				
				toolBarEx1.ImageList = imageList1;
			}
			// The tool window is handed to the DXControl constructor and docked beside it on the
			// left.
			ToolsWindow toolwin = new ToolsWindow();
						
			toolwin.Dock = DockStyle.Left;
			m_split = new System.Windows.Forms.Splitter();
			m_split.Dock = System.Windows.Forms.DockStyle.Left;

			m_dxCtrl = new DXControl(toolwin, this,false);
			m_dxCtrl.BackColor = System.Drawing.SystemColors.ControlDark;
			m_dxCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
			m_dxCtrl.Name = "m_dxCtrl";
			m_dxCtrl.Size = new System.Drawing.Size(788, 506);
			m_dxCtrl.TabIndex = 0;
			m_dxCtrl.MouseUp += new System.Windows.Forms.MouseEventHandler(MouseEvt);
			m_dxCtrl.MouseDown += new System.Windows.Forms.MouseEventHandler(MouseEvt);
			m_dxCtrl.MouseMove += new System.Windows.Forms.MouseEventHandler(MouseEvt);

            // The three docked children share the view panel: tool window and splitter on the
            // left, and the DX control filling the rest.
            m_panelForView.SuspendLayout();
            m_panelForView.Controls.Add(m_split);
			m_panelForView.Controls.Add(toolwin);
			m_panelForView.Controls.Add(m_dxCtrl);
			m_panelForView.ResumeLayout();



			// Maps the control's display-mode buttons to the integers 0, 1 and 2 handed to
			// AddToHostToolbar together with the host toolbar.
			Hashtable modetable = new Hashtable();
			modetable.Add(melvania.dx.DxControl.DXControl.EToolbarButton.ESolid,(int)0);
			modetable.Add(melvania.dx.DxControl.DXControl.EToolbarButton.EWireframe,(int)1);
			modetable.Add(melvania.dx.DxControl.DXControl.EToolbarButton.EPoints,(int)2);

			// Starts in examine mode. clearobjects later sets Undef, and AddMesh switches back to
			// examine when something loads.
			m_dxCtrl.Mode=EMode.ModeExamine;
			this.SuspendLayout();			

			m_dxCtrl.AddToHostToolbar(toolBarEx1,modetable);
			m_dxCtrl.AddPositionsToolbar(reBar1);
			m_dxCtrl.AddMetricToolbar(reBar1);
			m_dxCtrl.AddBrightContrastToolbar(reBar1);
			m_dxCtrl.AddAxisToolbar(reBar1);
			m_dxCtrl.AddCentralToolbar(reBar1);
	
			AddBoundBoxToolbar(reBar1);

			this.ResumeLayout(true);

			this.DragEnter += new System.Windows.Forms.DragEventHandler(OnDragEnter);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(OnDragDrop);

			Application.Idle +=new EventHandler(IdleHandlerFun);
			// Saves the toolbar layout while the form closes.
			this.Closing += new System.ComponentModel.CancelEventHandler( this.WhenCloasing );

			// The progress bar is built here, not in the designer, and added before the "Ready..."
			// label so both sit on the status strip.
			m_progressBar = new ToolStripProgressBar();
			m_progressBar.Alignment = ToolStripItemAlignment.Right;
			m_progressBar.Name = "m_progressBar";
			m_progressBar.Size = new System.Drawing.Size(200, 16);
			statusBar1.Items.Add(m_progressBar);
			statusBar1.Items.Add(this.readyStatusStripPanel1);


			// Assigned with "=" rather than "+=", so this handler replaces any subscriber added
			// earlier. ThisTarget raises the event on every set.
			OnTargetChanged = new OnTargetChangedEvent(ProcessOnTargetChaged);

			toolwin.FlipState();
		}

		/// <summary>
		/// Keeps the resize button in step when something else moves the target away from the grip,
		/// so the button is never shown pressed while the camera is the target.
		/// </summary>
		void ProcessOnTargetChaged(ETarget newtarget)
		{
			if(newtarget != ETarget.TargetGrip) 
				m_itemBBoxResize.Checked = false;
		}


//======================
		public void AddBoundBoxToolbar(ToolStripPanel bar)
		{
			// Builds the bounding-box toolbar: show/hide, a separator, resize, "show outer", "show
			// inner" and refresh. The buttons use images 0 to 4 of imageBBox. The resize and the
			// two mode buttons are kept in fields because other handlers read or reset their
			// checked state.
			ToolStrip toolbar = new System.Windows.Forms.ToolStrip();
			toolbar.ImageList = imageBBox;
			toolbar.Location = new System.Drawing.Point(0, 0);
			toolbar.Name = "BoundBox";
			toolbar.TabIndex = 0;
			toolbar.TabStop = false;
			bar.Controls.Add(toolbar);

			ToolStripButton item = new ToolStripButton();
			item.ImageIndex=0;
			item.ToolTipText="Show/Hide Bounding Box";
			item.Checked = false;
			item.Click += new System.EventHandler(toolBar_OnBBoxShow);
			
			toolbar.Items.Add(item);

			toolbar.Items.Add(new ToolStripSeparator());

			m_itemBBoxResize = new ToolStripButton();
			m_itemBBoxResize.ImageIndex=4;
			m_itemBBoxResize.ToolTipText="Resize Bounding Box";
			m_itemBBoxResize.Checked = false;
			m_itemBBoxResize.Click += new System.EventHandler(toolBar_OnBBoxModeResize);
			
			toolbar.Items.Add(m_itemBBoxResize);
			
			m_itemBBoxAdditionMode = new ToolStripButton();
			m_itemBBoxAdditionMode.ImageIndex=1;
			m_itemBBoxAdditionMode.ToolTipText="Show outer";
			m_itemBBoxAdditionMode.Checked = false;
			m_itemBBoxAdditionMode.Click += new System.EventHandler(toolBar_OnBBoxSelectionModeChange);
			
			toolbar.Items.Add(m_itemBBoxAdditionMode);
			
			m_itemBBoxIntersectionMode = new ToolStripButton();
			m_itemBBoxIntersectionMode.ImageIndex=2;
			m_itemBBoxIntersectionMode.ToolTipText="Show inner";
			m_itemBBoxIntersectionMode.Checked = false;
			m_itemBBoxIntersectionMode.Click += new System.EventHandler(toolBar_OnBBoxSelectionModeChange);
			
			toolbar.Items.Add(m_itemBBoxIntersectionMode);


			item = new ToolStripButton();
			item.ImageIndex=3;
			item.ToolTipText="Refresh Bounding Box";
			item.Checked = false;
			item.Click += new System.EventHandler(toolBar_OnBBoxModeRefresh);
			
			toolbar.Items.Add(item);

			// Kept so the bounding-box strip can be reached after construction.
			m_toolbarBBox = toolbar;
		}
		/// <summary>
		/// The two mode buttons act like a radio pair that can also both be off. For example,
		/// clicking "show outer" sets Addition and unchecks "show inner"; clicking it again leaves
		/// both unchecked and the mode becomes None.
		/// </summary>
		private void toolBar_OnBBoxSelectionModeChange(object sender, System.EventArgs e)
		{
			if(sender == m_itemBBoxAdditionMode)
			{
				m_itemBBoxAdditionMode.Checked = !m_itemBBoxAdditionMode.Checked;

				if(m_itemBBoxAdditionMode.Checked)
				{
					m_BBoxMode = EBBoxSelectionMode.Addition;
					m_itemBBoxIntersectionMode.Checked = false;
				}
			}
			else if(sender == m_itemBBoxIntersectionMode)
			{
				m_itemBBoxIntersectionMode.Checked = !m_itemBBoxIntersectionMode.Checked;

				if(m_itemBBoxIntersectionMode.Checked)
				{
					m_BBoxMode = EBBoxSelectionMode.Intersection;
					m_itemBBoxAdditionMode.Checked = false;
				}
			}

			if(!m_itemBBoxIntersectionMode.Checked && !m_itemBBoxAdditionMode.Checked)
			{
				m_BBoxMode = EBBoxSelectionMode.None;
			}

			// Applies the new mode right away by refiltering every filtered cloud.
			toolBar_OnBBoxModeRefresh(null, null);
		}

		private void toolBar_OnBBoxModeRefresh(object sender, System.EventArgs e)
		{
			// Runs over every registered mesh key and refilters only point clouds whose enumerator
			// is the bounding-box filtering kind; meshes and plain clouds are left alone. Until a
			// file has been added there is no provider and nothing is refiltered.
			if(MeshProvider == null) return;

			string[] mKeys = MeshProvider.MeshKeys;

			foreach(string key in mKeys)
			{
				MI_WMColored mi = m_prv.GetMMI(key);

				PointCloud pc = mi.Instance as PointCloud;

				if(pc != null)
				{
					// Only enumerators that AddMesh wrapped in Ver3AEnumBBoxFiltered qualify;
					// meshes and PLD clouds have no such enumerator.
					Ver3AEnumBBoxFiltered enumerator = pc.VertexEnum as Ver3AEnumBBoxFiltered;

					if(enumerator != null)
					{
						// The enumerator is detached while it recomputes visibility and then
						// assigned again, so the cloud never holds it part-way through and
						// receives a fresh assignment afterwards.
						pc.VertexEnum = null;
						
						// Passes the cloud's own world matrix so the box is tested against the
						// cloud as it is placed. m_BBox is null if the box has never been shown.
						enumerator.RefreshVisibility(m_BBox, mi.WM, m_BBoxMode);

						pc.VertexEnum = enumerator;
					}
				}
			}

			m_dxCtrl.SetSceneChanged();
		}
		
		/// <summary>
		/// Toggles the box. Switching it on recomputes the box from the current bounds of every
		/// other object, so objects added since the last show are included.
		/// </summary>
		private void toolBar_OnBBoxShow(object sender, System.EventArgs e)
		{
			if(m_BBox == null)
			{
				m_BBox = new MeshBndBox();
				m_dxCtrl.DXObjects.Add(m_BBox);
			}

			ToolStripButton item = (ToolStripButton) sender; 
			item.Checked = !item.Checked;

			if(item.Checked)
			{
				bool b_areObjects = false;

				// Starts from the widest possible inverted range: float.MinValue is the most
				// negative float, so the first reported bounds replace both corners. For example,
				// X ranges [-2,5] and [1,9] give a box from -2 to 9 in X.
				VD3 ptmin = new VD3(float.MaxValue, float.MaxValue, float.MaxValue);
				VD3 ptmax = new VD3(float.MinValue, float.MinValue, float.MinValue);


				// first pass - only for BBox set up
				foreach(IDXObject ido in m_dxCtrl.DXObjects)
				{
					// Skips the box itself so its old extent never feeds into the new one.
					if(ido != m_BBox)
					{					
						VD3 pmin, pmax;
				
						if(ido.GetBounds(out pmin, out pmax))
						{
							if(ptmin.X > pmin.X)
								ptmin.X = pmin.X;
							if(ptmin.Y > pmin.Y)
								ptmin.Y = pmin.Y;
							if(ptmin.Z > pmin.Z)
								ptmin.Z = pmin.Z;

							if(ptmax.X < pmax.X)
								ptmax.X = pmax.X;
							if(ptmax.Y < pmax.Y)
								ptmax.Y = pmax.Y;
							if(ptmax.Z < pmax.Z)
								ptmax.Z = pmax.Z;

							b_areObjects = true;
						}
					}
				}
				// When no object reports bounds, the method returns before Visible is set and
				// before a redraw, so the box keeps its earlier visibility.
				if(!b_areObjects) return;

				// Red with alpha 64, drawn translucent over the objects.
				m_BBox.Init(ptmin, ptmax, Color.FromArgb(64,Color.Red)); 

			}

			m_BBox.Visible = item.Checked;

			m_dxCtrl.SetSceneChanged();
		}

		/// <summary>
		/// Switches the control's target between the box grip and the camera. The ThisTarget setter
		/// raises OnTargetChanged, which ProcessOnTargetChaged hears.
		/// </summary>
		private void toolBar_OnBBoxModeResize(object sender, System.EventArgs e)
		{
			ToolStripButton item = (ToolStripButton) sender; 
			item.Checked = !item.Checked;

			if(item.Checked)	ThisTarget = ETarget.TargetGrip;
			else ThisTarget = ETarget.TargetCamera;

			m_dxCtrl.SetSceneChanged();
		}


//======================

		protected void WhenCloasing( object ob, System.ComponentModel.CancelEventArgs ev )
		{
			try
			{
				SaveToolBarPosition(toolStripContainer1);
			}
			catch(Exception)
			{}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// m_dxCtrl is created in the constructor and not registered in components, so it is
			// disposed here explicitly.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				m_dxCtrl.Dispose();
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DxView));
			this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.readyStatusStripPanel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_panelForView = new System.Windows.Forms.Panel();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.menuHomeMode = new System.Windows.Forms.ContextMenu();
			this.m_miNormal = new System.Windows.Forms.MenuItem();
			this.m_miSpherical = new System.Windows.Forms.MenuItem();
			this.statusBar1 = new System.Windows.Forms.StatusStrip();
			this.m_mainMenu = new System.Windows.Forms.MenuStrip();
			this.menu_addObjects = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_addpoints = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_addmesh = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_addimage = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_setObjects = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_setpoints = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_setmesh = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_setimage = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem11 = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miSaveCamDump = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miLoadCamDump = new System.Windows.Forms.ToolStripMenuItem();
			this.menuTex = new System.Windows.Forms.ToolStripMenuItem();
			this.menuAttach = new System.Windows.Forms.ToolStripMenuItem();
			this.menuDetach = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem13 = new System.Windows.Forms.ToolStripMenuItem();
			this.menuAttachNormMap = new System.Windows.Forms.ToolStripMenuItem();
			this.menuDetachNormMap = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem4 = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem5 = new System.Windows.Forms.ToolStripMenuItem();
			this.m_menuItemUseFGC = new System.Windows.Forms.ToolStripMenuItem();
			this.m_menuItemMaterialColor = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemFGFixed = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem9 = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem12 = new System.Windows.Forms.ToolStripMenuItem();
			this.menuDXSettings = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem10 = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miAbout = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemFGMovable = new System.Windows.Forms.ToolStripMenuItem();
			this.toolBarEx1 = new System.Windows.Forms.ToolStrip();
			this.imageBBox = new System.Windows.Forms.ImageList(this.components);
			this.menuItem6 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripContainer1.ContentPanel.SuspendLayout();
			this.toolStripContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStripContainer1
			// 
			this.toolStripContainer1.ContentPanel.Controls.Add(this.m_panelForView);
			this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(792, 532);
			this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
			this.toolStripContainer1.Name = "toolStripContainer1";
			this.toolStripContainer1.Size = new System.Drawing.Size(792, 557);
			this.toolStripContainer1.TabIndex = 0;
			this.toolStripContainer1.Text = "toolStripContainer1";
			// 
			// m_panelForView
			// 
			this.m_panelForView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.m_panelForView.Location = new System.Drawing.Point(16, 32);
			this.m_panelForView.Name = "m_panelForView";
			this.m_panelForView.Size = new System.Drawing.Size(792, 493);
			this.m_panelForView.TabIndex = 1;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "");
			this.imageList1.Images.SetKeyName(1, "");
			this.imageList1.Images.SetKeyName(2, "");
			this.imageList1.Images.SetKeyName(3, "");
			this.imageList1.Images.SetKeyName(4, "");
			this.imageList1.Images.SetKeyName(5, "");
			// 
			// menuHomeMode
			// 
			this.menuHomeMode.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.m_miNormal,
            this.m_miSpherical});
			// 
			// m_miNormal
			// 
			this.m_miNormal.DefaultItem = true;
			this.m_miNormal.Index = 0;
			this.m_miNormal.Text = "Normal";
			this.m_miNormal.Click += new System.EventHandler(this.OnHomeModeMenu_Click);
			// 
			// m_miSpherical
			// 
			this.m_miSpherical.Index = 1;
			this.m_miSpherical.Text = "Spherical";
			this.m_miSpherical.Click += new System.EventHandler(this.OnHomeModeMenu_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 535);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(792, 22);
			this.statusBar1.TabIndex = 2;
			// 
			// readyStatusStripPanel1
			// 
			this.readyStatusStripPanel1.Name = "readyStatusStripPanel1";
			this.readyStatusStripPanel1.Size = new System.Drawing.Size(128, 17);
			this.readyStatusStripPanel1.Text = "Ready...";
			// 
			// m_mainMenu
			// 
			this.m_mainMenu.Name = "Menu";
			this.m_mainMenu.Dock = System.Windows.Forms.DockStyle.None;
			this.m_mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem1,
            this.menuItem4,
            this.menuItem10});
			// 
			// menuItem1
			// 
			this.menuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menu_addObjects,
            this.menu_setObjects,
            this.menuItem11,
            this.menuTex,
            this.menuItem13});
			this.menuItem1.Text = "&File";
			// 
			// menu_addObjects
			// 
			this.menu_addObjects.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menu_addpoints,
            this.menu_addmesh,
            this.menu_addimage});
			this.menu_addObjects.Name = "menu_addObjects";
			this.menu_addObjects.Size = new System.Drawing.Size(160, 22);
			this.menu_addObjects.Text = "Add 3D object";
			// 
			// menu_addpoints
			// 
			this.menu_addpoints.Name = "menu_addpoints";
			this.menu_addpoints.Size = new System.Drawing.Size(187, 22);
			this.menu_addpoints.Text = "Add Point Cloud...";
			this.menu_addpoints.Click += new System.EventHandler(this.menu_addpoints_Click);
			// 
			// menu_addmesh
			// 
			this.menu_addmesh.Name = "menu_addmesh";
			this.menu_addmesh.Size = new System.Drawing.Size(187, 22);
			this.menu_addmesh.Text = "&Add Mesh...";
			this.menu_addmesh.Click += new System.EventHandler(this.menu_addmesh_Click);
			// 
			// menu_addimage
			// 
			this.menu_addimage.Name = "menu_addimage";
			this.menu_addimage.Size = new System.Drawing.Size(187, 22);
			this.menu_addimage.Text = "&Add Image...";
			this.menu_addimage.Click += new System.EventHandler(this.menu_addimage_Click);
			// 
			// menu_setObjects
			// 
			this.menu_setObjects.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menu_setpoints,
            this.menu_setmesh,
            this.menu_setimage});
			this.menu_setObjects.Name = "menu_setObjects";
			this.menu_setObjects.Size = new System.Drawing.Size(160, 22);
			this.menu_setObjects.Text = "Set 3D object";
			// 
			// menu_setpoints
			// 
			this.menu_setpoints.Name = "menu_setpoints";
			this.menu_setpoints.Size = new System.Drawing.Size(181, 22);
			this.menu_setpoints.Text = "Set Point Cloud...";
			this.menu_setpoints.Click += new System.EventHandler(this.menu_setpoints_Click);
			// 
			// menu_setmesh
			// 
			this.menu_setmesh.Name = "menu_setmesh";
			this.menu_setmesh.Size = new System.Drawing.Size(181, 22);
			this.menu_setmesh.Text = "Set Mesh...";
			this.menu_setmesh.Click += new System.EventHandler(this.menu_setmesh_Click);
			// 
			// menu_setimage
			// 
			this.menu_setimage.Name = "menu_setimage";
			this.menu_setimage.Size = new System.Drawing.Size(181, 22);
			this.menu_setimage.Text = "Set Image...";
			this.menu_setimage.Click += new System.EventHandler(this.menu_setimage_Click);
			// 
			// menuItem11
			// 
			this.menuItem11.DropDownItems.AddRange(new System.Windows.Forms.ToolStripMenuItem[] {
            this.m_miSaveCamDump,
            this.m_miLoadCamDump});
			this.menuItem11.Text = "Camera Dump";
			this.menuItem11.DropDownOpening += new System.EventHandler(this.m_miCamDump_Popup);
			// 
			// m_miSaveCamDump
			// 
			this.m_miSaveCamDump.Text = "Save";
			this.m_miSaveCamDump.Click += new System.EventHandler(this.m_miSaveCamDump_Click);
			// 
			// m_miLoadCamDump
			// 
			this.m_miLoadCamDump.Text = "Load";
			this.m_miLoadCamDump.Click += new System.EventHandler(this.m_miLoadCamDump_Click);
			// 
			// menuTex
			// 
			this.menuTex.DropDownItems.AddRange(new System.Windows.Forms.ToolStripMenuItem[] {
            this.menuAttach,
            this.menuDetach});
			this.menuTex.Text = "Texture";
			// 
			// menuAttach
			// 
			this.menuAttach.Text = "Attach";
			this.menuAttach.Click += new System.EventHandler(this.menuAttachTex_Click);
			// 
			// menuDetach
			// 
			this.menuDetach.Text = "Detach";
			this.menuDetach.Click += new System.EventHandler(this.menuDetachTex_Click);
			// 
			// menuItem13
			// 
			this.menuItem13.DropDownItems.AddRange(new System.Windows.Forms.ToolStripMenuItem[] {
            this.menuAttachNormMap,
            this.menuDetachNormMap});
			this.menuItem13.Text = "Normal Map";
			// 
			// menuAttachNormMap
			// 
			this.menuAttachNormMap.Text = "Attach";
			this.menuAttachNormMap.Click += new System.EventHandler(this.menuAttachNormMap_Click);
			// 
			// menuDetachNormMap
			// 
			this.menuDetachNormMap.Text = "Detach";
			this.menuDetachNormMap.Click += new System.EventHandler(this.menuDetachNormMap_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.DropDownItems.AddRange(new System.Windows.Forms.ToolStripMenuItem[] {
            this.menuItem5,
            this.m_menuItemUseFGC,
            this.m_menuItemMaterialColor,
            this.menuItemFGFixed,
            this.menuItem9,
            this.menuItem12,
            this.menuDXSettings,
            this.menuItem6});
			this.menuItem4.Text = "&Options";
			// 
			// menuItem5
			// 
			this.menuItem5.Text = "&Background color...";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// m_menuItemUseFGC
			// 
			this.m_menuItemUseFGC.Checked = true;
			this.m_menuItemUseFGC.Text = "Use Material color";
			this.m_menuItemUseFGC.Click += new System.EventHandler(this.m_menuItemUseFGC_Click);
			// 
			// m_menuItemMaterialColor
			// 
			this.m_menuItemMaterialColor.Text = "Material Color...";
			this.m_menuItemMaterialColor.Click += new System.EventHandler(this.m_menuItemMaterialColor_Click);
			// 
			// menuItemFGFixed
			// 
			this.menuItemFGFixed.Text = "Object color ...";
			this.menuItemFGFixed.Click += new System.EventHandler(this.menuFGFixed_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Text = "Light ...";
			this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
			// 
			// menuItem12
			// 
			this.menuItem12.Text = "Point..";
			this.menuItem12.Click += new System.EventHandler(this.menuItem12_Click);
			// 
			// menuDXSettings
			// 
			this.menuDXSettings.Text = "DX Settings";
			this.menuDXSettings.Click += new System.EventHandler(this.menuDXSettings_Click);
			// 
			// menuItem10
			// 
			this.menuItem10.DropDownItems.AddRange(new System.Windows.Forms.ToolStripMenuItem[] {
            this.m_miAbout});
			this.menuItem10.Text = "&Help";
			// 
			// m_miAbout
			// 
			this.m_miAbout.Text = "&About RalvivikView";
			this.m_miAbout.Click += new System.EventHandler(this.m_miAbout_Click);
			// 
			// menuItemFGMovable
			// 
			this.menuItemFGMovable.Text = "";
			// 
			// toolBarEx1
			// 
			this.toolBarEx1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.toolBarEx1.Location = new System.Drawing.Point(9, 2);
			this.toolBarEx1.Name = "toolBarEx1";
			this.toolBarEx1.Size = new System.Drawing.Size(779, 20);
			this.toolBarEx1.TabIndex = 0;
			// 
			// imageBBox
			// 
			this.imageBBox.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageBBox.ImageStream")));
			this.imageBBox.TransparentColor = System.Drawing.Color.Transparent;
			this.imageBBox.Images.SetKeyName(0, "");
			this.imageBBox.Images.SetKeyName(1, "");
			this.imageBBox.Images.SetKeyName(2, "");
			this.imageBBox.Images.SetKeyName(3, "");
			this.imageBBox.Images.SetKeyName(4, "");
			// 
			// menuItem6
			// 
			this.menuItem6.Text = "System Options...";
			this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click_1);
			// 
			// DxView
			// 
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(792, 557);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.toolStripContainer1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DxView";
			this.Text = "DxView";
			this.Layout += new System.Windows.Forms.LayoutEventHandler(this.DxView_Layout);
			this.Load += new System.EventHandler(this.DxView_Load);
			this.toolStripContainer1.ContentPanel.ResumeLayout(false);
			this.toolStripContainer1.ResumeLayout(false);
			this.toolStripContainer1.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
		/// <summary>
		/// Forwards mouse up, down and move from the DX control back to the control's own handler.
		/// </summary>
		private void MouseEvt(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(m_dxCtrl !=null) m_dxCtrl.MouseEvt(e);
		}

		/// <summary>
		/// Reads 16 floats separated by single spaces, row by row from M11 to M44, the same order
		/// OnMeshExportClick writes. Each of the first fifteen must be followed by a space, or
		/// identity is returned; the last one takes the rest of the string. For example, "1 0 0 0 0
		/// 1 0 0 0 0 1 0 5 6 7 1" gives a translation of 5, 6, 7 in M41 to M43. A double space
		/// yields an empty token, and float.Parse then throws, which is logged before identity is
		/// returned. Parsing follows the current culture's number format.
		/// </summary>
		private Matrix ParseMatrix(string src)
		{
			Matrix res = Matrix.Identity;

			try
			{
				int pos1=0, pos2;

				pos2 = src.IndexOf(' ', pos1);		
				if(pos2 >= 0) res.M11 = float.Parse(src.Substring(pos1, pos2-pos1).Trim());
				else return Matrix.Identity;

				pos1 = pos2+1;
				pos2 = src.IndexOf(' ', pos1);
				if(pos2 >= 0) res.M12 = float.Parse(src.Substring(pos1, pos2-pos1).Trim());
				else return Matrix.Identity;
				
				pos1 = pos2+1;
				pos2 = src.IndexOf(' ', pos1);
				if(pos2 >= 0) res.M13 = float.Parse(src.Substring(pos1, pos2-pos1).Trim());
				else return Matrix.Identity;

				pos1 = pos2+1;
				pos2 = src.IndexOf(' ', pos1);
				if(pos2 >= 0) res.M14 = float.Parse(src.Substring(pos1, pos2-pos1).Trim());
				else return Matrix.Identity;

				pos1 = pos2+1;
				pos2 = src.IndexOf(' ', pos1);
				if(pos2 >= 0) res.M21 = float.Parse(src.Substring(pos1, pos2-pos1).Trim());
				else return Matrix.Identity;

				pos1 = pos2+1;
				pos2 = src.IndexOf(' ', pos1);
				if(pos2 >= 0) res.M22 = float.Parse(src.Substring(pos1, pos2-pos1).Trim());
				else return Matrix.Identity;

				pos1 = pos2+1;
				pos2 = src.IndexOf(' ', pos1);
				if(pos2 >= 0) res.M23 = float.Parse(src.Substring(pos1, pos2-pos1).Trim());
				else return Matrix.Identity;

				pos1 = pos2+1;
				pos2 = src.IndexOf(' ', pos1);
				if(pos2 >= 0) res.M24 = float.Parse(src.Substring(pos1, pos2-pos1).Trim());
				else return Matrix.Identity;

				pos1 = pos2+1;
				pos2 = src.IndexOf(' ', pos1);
				if(pos2 >= 0) res.M31 = float.Parse(src.Substring(pos1, pos2-pos1).Trim());
				else return Matrix.Identity;

				pos1 = pos2+1;
				pos2 = src.IndexOf(' ', pos1);
				if(pos2 >= 0) res.M32 = float.Parse(src.Substring(pos1, pos2-pos1).Trim());
				else return Matrix.Identity;

				pos1 = pos2+1;
				pos2 = src.IndexOf(' ', pos1);
				if(pos2 >= 0) res.M33 = float.Parse(src.Substring(pos1, pos2-pos1).Trim());
				else return Matrix.Identity;

				pos1 = pos2+1;
				pos2 = src.IndexOf(' ', pos1);
				if(pos2 >= 0) res.M34 = float.Parse(src.Substring(pos1, pos2-pos1).Trim());
				else return Matrix.Identity;

				pos1 = pos2+1;
				pos2 = src.IndexOf(' ', pos1);
				if(pos2 >= 0) res.M41 = float.Parse(src.Substring(pos1, pos2-pos1).Trim());
				else return Matrix.Identity;

				pos1 = pos2+1;
				pos2 = src.IndexOf(' ', pos1);
				if(pos2 >= 0) res.M42 = float.Parse(src.Substring(pos1, pos2-pos1).Trim());
				else return Matrix.Identity;

				pos1 = pos2+1;
				pos2 = src.IndexOf(' ', pos1);
				if(pos2 >= 0) res.M43 = float.Parse(src.Substring(pos1, pos2-pos1).Trim());
				else return Matrix.Identity;

				pos1 = pos2+1;
				res.M44 = float.Parse(src.Substring(pos1).Trim());
				return res;
			}
			catch(Exception e)
			{
				LogWin.TraceError(e);
			}

			return Matrix.Identity;
		}

		/// <summary>
		/// Needs vertex shader 1.1 or later. The image becomes an environment sphere, and the
		/// control switches to spherical mode. A load failure is logged and reported to the user;
		/// nothing is thrown to the caller.
		/// </summary>
		public void AddJpeg(string name)
		{
			if(m_dxCtrl.Scene.Renderer.DeviceCaps.VertexShaderVersion  >= new Version(1,1))
			{
				try
				{
					IDXObject o = new EnvSphere(name);
					m_dxCtrl.DXObjects.Add(o);

					m_dxCtrl.Mode=melvania.dx.DxControl.EMode.ModeSpherical;

					imgname = name;

				}
				catch(Exception ex)
				{
					LogWin.TraceError(ex);
					failopen(name);
				}
			}
			else
			{
				MessageBox.Show(this,"This video card has no vertex shaders support!","Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Returns false only after a load error has been shown to the user. The provider is
		/// created on first use, then removed and added again so it appears exactly once in the
		/// object list and sits at its end.
		/// </summary>
		public bool AddMesh(string fn, Matrix world)
		{
			try
			{
				if(m_prv == null)
					m_prv  = new MeshProvider(m_dxCtrl);
		
				m_dxCtrl.DXObjects.Remove(m_prv);
				m_dxCtrl.DXObjects.Add(m_prv);

				MI_WMColored mi = null;
				string nm = fn.ToLower();
				string fname = fn;
			
				// Compares names without case. When the path is already registered, the entry gets
				// a key from UniqKey while its Name stays the real path. CreateMeshHandler relies
				// on this when it rebuilds the path from the key.
				foreach(string key in MeshProvider.MeshKeys)
				{
					if(key.ToLower() == nm)
					{
						fname = MeshProvider.UniqKey(fn);
						break;
					}
				}

				// Lower-cased extension without its dot; for example "C:\data\Scan.PTB" gives
				// "ptb".
				string ext = Path.GetExtension(nm).TrimStart(new char[]{'.'});
switch(ext)
{
	// A scene file registers nothing itself. Each section holding both "WM" and "PtFilePath" loads
	// one point file through a recursive AddMesh call, with that section's matrix and scale.
	case "sc":
		ScenePreferences scenePref = new ScenePreferences(fn);
		scenePref.Load(); 
		IVParams pr = scenePref.Pre;
		string[] ss = pr.SubSections.AllSections;
		
		for(int s_i=0;s_i<ss.Length;s_i++)
		{
			string s = ss[s_i];

			IParams p = pr.GetSection(s);

			if(p.Has("WM") && p.Has("PtFilePath"))
			{
				string ptCloudPath = p.GetString("PtFilePath");
				// Only the file name is kept and looked up next to the scene file, so a scene
				// moved together with its point files still resolves. If the file is not there,
				// the user picks one.
				ptCloudPath = Path.GetFileName(ptCloudPath);
				ptCloudPath = Path.Combine(Path.GetDirectoryName(fn), ptCloudPath);
				if(!System.IO.File.Exists(ptCloudPath))
					ptCloudPath = FOpen(Object3DType.PointCloud);
				
				Matrix wm =ParseMatrix(p.GetString("WM"));

				// A missing "scale" key leaves 0, so the recursive call applies the default for
				// that file's extension.
				scale = (p.Has("scale"))? (float)p.GetDouble("scale") : 0;
				AddMesh(ptCloudPath, wm);
			}
		}

		break;

	case "pld":
					PointCloudPLD prov = new PointCloudPLD(fn);
					prov.Host = m_dxCtrl;
					mi = new DXObjectVisitorI(prov, fname,
						MeshStatus.Fixed, true, 
                        Matr.Identity, m_fgColorFixed);
		break;

	case "dxf":
	case "mns":
	case "ptb":
	case "pts":
	case "ptx":
	case "sptx":
	case "btx":
	case "btxv6":
    case "piff":
    case "vx":
	case "xya":
	case "xyz":
	case "xyzt":
		IVertexEnumerator vertexEnum;
		// dxf, xyz and xyzt default to a scale of 1. A dxf file becomes line objects added
		// straight to the control and returns before any provider entry is made, so it never shows
		// up in MeshKeys.
		if(ext == "dxf" || ext == "xyz" || ext=="xyzt")
		{
			if(scale == 0)
				scale = 1f;

			if(ext == "dxf")
			{
				gLines.FromDxfR12(m_dxCtrl, fn, scale);
				if(m_dxCtrl.Mode == EMode.Undef) m_dxCtrl.Mode=melvania.dx.DxControl.EMode.ModeExamine;
				m_dxCtrl.SetSceneChanged();

				return true;
			}
			else
				vertexEnum = new Ver3Enum(fn, scale, MAXNPOINTS);
		}
		else
		{
			// Other point formats default to 1 for ptb and to 1000 for the rest. For example, a
			// .pts file loaded with scale still 0 is read with 1000.
			if(scale == 0)
				scale = (ext=="ptb")? 1: 1000;

				vertexEnum = new Ver3AEnum(fn, scale, MAXNPOINTS);
		}

		// Every cloud from this branch is wrapped in the filtered enumerator, which is the type
		// toolBar_OnBBoxModeRefresh looks for.
		vertexEnum = new Ver3AEnumBBoxFiltered(vertexEnum);
		PointCloud cloud = new PointCloud();
		cloud.VertexEnum = vertexEnum;
		mi = new melvania.dx.DxMeshProvider.DXObjectVisitorI(cloud, fname,
			MeshStatus.Fixed, true, 
            Matr.Identity, m_fgColorFixed);

		break;
	// Meshes are not read here. The entry holds CreateMeshHandler and calls it when it needs the
	// mesh data.
	case "mesh":
	case "msh":
	case "x":
	case "stl":
		mi = new MMI(new CreateMeshHandler(this.CreateMeshHandler),
                fname, MeshStatus.Fixed, true,
                Matr.Identity, m_fgColorFixed);
		break;

	default:
		// Caught below, so an unsupported extension ends in the "Can't open file" message and a
		// false result.
		throw new Exception("Unknown extention");
}
				// Runs only for the branches that built an entry. Name gets the real path, which
				// may differ from the key, and the world matrix comes from the caller, either
				// identity or a scene section's WM.
				if (mi!=null)
				{
					
					mi.WM = world;
					mi.Name = fn;
	        
					mi.OnDxColorChanged += new OnDxColorChangedHandler(OnColorChanged);
		
					MeshProvider.AddMMI(mi);
					// Leaves undefined mode only, so a spherical or other mode that is already set
					// stays as it is.
					if(m_dxCtrl.Mode==melvania.dx.DxControl.EMode.Undef) m_dxCtrl.Mode=melvania.dx.DxControl.EMode.ModeExamine;
					m_dxCtrl.SetSceneChanged();
				}
			}
			catch(Exception ex)
			{
				failopen(fn+"\r\n"+ex.Message);
				return false;
			}

			return true;
		}
		/// <summary>
		/// Looks up the entry under the parent menu's text and writes its world matrix and file
		/// path into the "DxScene" section of a new .sc file. The matrix uses ParseMatrix's format,
		/// so case "sc" in AddMesh can load the file again.
		/// </summary>
		protected void OnMeshExportClick(object sender,EventArgs args)
		{
			MenuItem miSender = sender as MenuItem;			
			MenuItem miParent = (MenuItem)miSender.Parent;
			MI_WMColored mi = m_prv.GetMMI(miParent.Text);
			Matrix wm = mi.WM;
			string filename = mi.Name;

			string fName = Shell.ChooseFileForSave("Choose file","Scene files(*.sc)|*.sc",null);
			if(fName != null)
			{
				ScenePreferences scene = new ScenePreferences(fName);

				IVParams pr = scene.Pre;
				IParams prs = pr.GetSection("DxScene");

				prs.Set("WM", wm.M11+" "+wm.M12+" "+wm.M13+" "+wm.M14+" "+
							wm.M21+" "+wm.M22+" "+wm.M23+" "+wm.M24+" "+
							wm.M31+" "+wm.M32+" "+wm.M33+" "+wm.M34+" "+
							wm.M41+" "+wm.M42+" "+wm.M43+" "+wm.M44);

				prs.Set("PtFilePath", filename);
							
				scene.Save();
			}
		}
		protected void OnColorChanged(MI_WMColored mi)
		{
			m_dxCtrl.SetSceneChanged();
		}

		/// <summary>
		/// Treats the key as a file path. When no such file exists, it drops everything from the
		/// last underscore on, so "C:\m\part.stl_1" becomes "C:\m\part.stl". The mesh is coloured
		/// with the movable or the fixed colour according to the entry.
		/// </summary>
		public BsMesh CreateMeshHandler(MMI mi)
		{
			string key = mi.Key;

			if(!File.Exists(key))
			{
				int id = key.LastIndexOf("_");
				key = key.Substring(0, id);
			}

		    return MeshProvider.initMeshData(key, 
                mi.IsMovable ? m_fgColorMovable : m_fgColorFixed);
		}
		/// <summary>
		/// Moves the pushed state from the old active button to the new one; clicking the active
		/// button again changes nothing.
		/// </summary>
		private void SetActiveMode(ToolBarButton btn)
		{
			if(m_actshowtype !=btn)
			{
				m_actshowtype.Pushed = false;
				m_actshowtype = btn;
				btn.Pushed=true;
			}
		}

		/// <summary>
		/// Returns the chosen path, or null when the dialog is cancelled or the type has no filter.
		/// Every list gets "All Files" appended, and the default extension is .msh for all three
		/// types.
		/// </summary>
		private string FOpen(Object3DType tp)
		{
			OpenFileDialog fd = new OpenFileDialog();
			if(tp == Object3DType.PointCloud)
				fd.Filter ="Binary PTS (*.ptb)|*.ptb"+
                            "|Mensi text 3D (*.mns)|*.mns"+
                            "|XYZ Points (*.xyz)|*.xyz"+
                            "|XYZ RGB Points (*.xya)|*.xya"+
                            "|Treemetrics text files(*.xyzt)|*.xyzt"+
                            "|GeoMagic Points (*.vx)|*.vx"+
                            "|AutoCAD Polylines (*.dxf)|*.dxf"+
                            "|Cyra Points (*.pts)|*.pts"+
                            "|PTX file (*.ptx)|*.ptx"+
                            "|Separated PTX file (*.sptx)|*.sptx"+
                            "|Binary PTX file (*.btx)|*.btx"+
                            "|BTX file version 6 (*.btxv6)|*.btxv6"+
                            "|Polyworks image file (*.piff)|*.piff" +
                            "|LOD Points (*.pld)|*.pld" +
                            "|Scene files (*.sc)|*.sc";
			else if(tp == Object3DType.Image)
				fd.Filter ="Image files (*.bmp, *.jpg, *.png)|*.bmp; *.jpg; *.png";
			else if(tp == Object3DType.Mesh)
				fd.Filter = "Direct X Mesh Files (*.x)|*.x" +
						    "|Multi resolution Mesh Files (*.mesh)|*.mesh"+
							"|Mesh Files (*.msh)|*.msh" +
						    "|STL mesh (*.stl)|*.stl";
			else return null;
			 
			fd.Filter += "|All Files (*.*)|*.*";

			fd.DefaultExt= ".msh";
			fd.CheckFileExists=true;
			fd.CheckPathExists=true;
			DialogResult dr = fd.ShowDialog();
			if(dr!=DialogResult.OK) return null;

			return fd.FileName;
		}

		/// <summary>
		/// Parks the active camera far from all objects and every other camera above them. The last
		/// argument to Park is true when the mode is anything other than examine, for example
		/// spherical.
		/// </summary>
		public void DoInitCameras()
		{
			if(m_dxCtrl.Scene != null)
			{
				foreach(Camera cam in m_dxCtrl.Scene.Cameras)
					if(cam.Active) cam.Park(m_dxCtrl.DXObjects, ECameraPosition.PositionFar, (m_dxCtrl.Mode!=EMode.ModeExamine));
					else cam.Park(m_dxCtrl.DXObjects, ECameraPosition.PositionUp, false);
			}
			m_dxCtrl.SetSceneChanged();
		}

		/// <summary>
		/// The add commands keep the current scene; addfiles still clears it for images or when
		/// spherical mode is active.
		/// </summary>
		private void menu_addmesh_Click(object sender, System.EventArgs e)
		{
			string fname = FOpen(Object3DType.Mesh);
			if(fname == null) return;

			string[] fnames = new string[]{fname};
			addfiles(fnames);
		}
		private void menu_addpoints_Click(object sender, System.EventArgs e)
		{
			string fname = FOpen(Object3DType.PointCloud);
			if(fname == null) return;

			string[] fnames = new string[]{fname};
			addfiles(fnames);
		}
		private void menu_addimage_Click(object sender, System.EventArgs e)
		{
			string fname = FOpen(Object3DType.Image);
			if(fname == null) return;
			string[] fnames = new string[]{fname};
			addfiles(fnames);
		}

		/// <summary>
		/// The set commands clear the scene only after a file is chosen, so cancelling the dialog
		/// keeps the current objects.
		/// </summary>
		private void menu_setmesh_Click(object sender, System.EventArgs e)
		{
			string fname = FOpen(Object3DType.Mesh);
			if(fname != null)
			{
				clearobjects();
				string[] fnames = new string[]{fname};
				addfiles(fnames);
			}
		}
		private void menu_setpoints_Click(object sender, System.EventArgs e)
		{
			string fname = FOpen(Object3DType.PointCloud);
			if(fname != null)
			{
				clearobjects();

				string[] fnames = new string[]{fname};
				addfiles(fnames);
			}
		}
		private void menu_setimage_Click(object sender, System.EventArgs e)
		{
			string fname = FOpen(Object3DType.Image);

			if(fname != null)
			{
				clearobjects();
				string[] fnames = new string[]{fname};
				addfiles(fnames);
			}
		}
		/// <summary>
		/// Empties the provider first, then lets each object clean up through OnDelete before the
		/// list is cleared. The box, filter mode and target are reset as well. Undef mode makes the
		/// next addfiles park the cameras again.
		/// </summary>
		private void clearobjects()
		{
			if(MeshProvider!=null) MeshProvider.ClearMeshs();

			foreach(IDXObject o in m_dxCtrl.DXObjects) o.OnDelete();
			m_dxCtrl.DXObjects.Clear();

			m_BBox = null;
			m_BBoxMode = EBBoxSelectionMode.None;
			m_thisTarget = ETarget.TargetCamera;

			imgname = null;
			m_dxCtrl.Mode=melvania.dx.DxControl.EMode.Undef;
		}

		/// <summary>
		/// Loads a batch of files in order. Returns at once on an empty array.
		/// </summary>
		public void addfiles(string[] names)
		{
			if(names.Length<=0) return;

			// In spherical mode, or when any name is an image, the scene is cleared first, so an
			// image never joins other objects and files never join an image view.
			if(m_dxCtrl.Mode == EMode.ModeSpherical || hasimage(names)) 
				clearobjects();

			// Decided after the possible clear: true when the scene starts empty, so cameras are
			// parked once, after the whole batch has loaded.
			bool visitcams = (m_dxCtrl.Mode == EMode.Undef);

			Cursor savecursor = this.Cursor;
			
			try
			{
				foreach(string fname in names)
				{
					// Reset for each file so one file's units never carry over to the next.
					scale = 0;

					// Scene files take their scale from their sections, and images need none;
					// every other file gets the units dialog. The wait cursor appears only after
					// the dialog closes.
					if(Path.GetExtension(fname.ToLower()) != ".sc" && !isimage(fname))
					{
						UnitsDlg dlg = new UnitsDlg(fname);
						dlg.ShowDialog();
						Cursor = Cursors.WaitCursor;
						scale = UNITSHelper.GetUnitValue((UNITS)dlg.use_units, 0);
					}

					// The first image ends the loop, and any names after it are not loaded.
					if(isimage(fname)) 
					{
						AddJpeg(fname);
						break;	
					}

					AddMesh(fname, Matrix.Identity);
				}
				if(visitcams) DoInitCameras();
			}
			finally
			{
				// Restored in finally, so an exception from a loader cannot leave the wait cursor
				// showing.
				Cursor = savecursor;
			}
		}

		private void failopen(string name)
		{
			MessageBox.Show(this, String.Format( "Can't open file: {0}", name ),"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
		}

		/// <summary>
		/// Returns Color.Empty on cancel; every caller checks IsEmpty and then leaves its colour
		/// unchanged.
		/// </summary>
		private Color GetColor(Color c)
		{
			ColorDialog dlg = new ColorDialog();
			dlg.Color = c;
			dlg.FullOpen = true;


			DialogResult dr = dlg.ShowDialog();
			if(dr != DialogResult.OK)
			{
				return Color.Empty;
			}

			return dlg.Color;
		}

		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			Color c = GetColor(m_dxCtrl.BackColor);

			if(!c.IsEmpty)
			{
				m_dxCtrl.BackColor = c;
				m_dxCtrl.SetSceneChanged();
			}
		}

		/// <summary>
		/// The new colour is stored even without a scene, but it is pushed to the provider and to
		/// point clouds only when a scene exists. The loop walks an array copy of the object list
		/// and recolours only point clouds held directly in it.
		/// </summary>
		private void menuFGFixed_Click(object sender, System.EventArgs e)
		{
			Color c = GetColor(m_fgColorFixed);
			if(c.IsEmpty) return;

			m_fgColorFixed = c;
			if(m_dxCtrl.Scene == null) return;

			if(m_prv !=null)
				m_prv.DXColor = m_fgColorFixed;

            IDXObject[] objects = new IDXObject[DXObjects.Count];

            DXObjects.CopyTo(objects, 0);

            foreach (IDXObject o in objects)
            {
				PointCloud pc = o as PointCloud;
				if(pc != null) pc.DXColor = m_fgColorFixed;
			}

			m_dxCtrl.SetSceneChanged();
		}

		/// <summary>
		/// Affects only meshes that CreateMeshHandler builds afterwards.
		/// </summary>
		private void menuFGMovable_Click(object sender, System.EventArgs e)
		{
			Color c = GetColor(m_fgColorMovable);
			if(c.IsEmpty) return;

			m_fgColorMovable = c;
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
		}
		/// <summary>
		/// Accepts only file drops, shown as a copy.
		/// </summary>
		protected void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if(e.Data.GetDataPresent(DataFormats.FileDrop)) 
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}
		/// <summary>
		/// Unlike addfiles, a drop does not clear the scene or show the units dialog, and only
		/// ".jpg" goes to AddJpeg. Cameras are parked when no provider existed before the drop.
		/// </summary>
		protected void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			System.Array a = (System.Array)e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop);
			bool visitcams = (MeshProvider == null);
			foreach (string s in a)
			{
				if(s.ToLower().EndsWith(".jpg")) AddJpeg(s);
				else AddMesh(s, Matrix.Identity);
			}
			if(visitcams) DoInitCameras();
		}

		private void DxView_Load(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// The light dialog needs a live scene; without one the menu does nothing.
		/// </summary>
		private void menuItem9_Click(object sender, System.EventArgs e)
		{
			if(m_dxCtrl.Scene == null) return;

			DxLight dlg = new DxLight(m_dxCtrl);
			dlg.ShowDialog(this);
		}

		#region IMeshViewControl implementation
		#region IDXControlothers methods
		public S3DirectX Scene
		{
			get{ return m_dxCtrl.Scene;}
		}

		//=================
		// Interface IMeshViewControl
		//

		public virtual void SetMeshInfoItem(string name, bool show, bool movable)
		{
		}

		public virtual BeforeCleareHandler BeforeCleareHandler
		{
			get{ return m_BeforeCleareHandler;}
			set{ m_BeforeCleareHandler = value;}
		}

		public virtual AutoAlignHandler AutoAlignHandler
		{
			get{ return m_AutoAlignHandler;}
			set{ m_AutoAlignHandler = value;}
		}


		public virtual AlignInfoHandler AlignInfoHandler
		{
			get{ return m_AlignInfoHandler;}
			set{ m_AlignInfoHandler = value;}
		}

		public virtual melvania.lib.Interfaces.GeneralHandler OnLoadHandler
		{
			get{ return m_OnLoadHandler;}
			set{ m_OnLoadHandler = value;}
		}
		/// <summary>
		/// Order matters: the load handler runs first, then the toolbar layout is restored, a log
		/// window is set up, and the renderer options are read from the "DxView" preferences
		/// section and applied.
		/// </summary>
		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad(e);
			if(m_OnLoadHandler!=null) m_OnLoadHandler();

			LoadToolBarPosition(toolStripContainer1); 

            // Both log writers are TextWriter.Null, and the form is passed as the log window's
            // owner.
            LogWin.Default = new LogWin(TextWriter.Null, TextWriter.Null, this);

			melvania.lib.Winc.RendererOpt.SyncUp(((IParams)Preferences.Prefs.GetSection("DxView")));
		    melvania.lib.Winc.RendererOpt.Set();			
		}

		public virtual FillAreaHandler FillAreaHandler
		{
			get{ return m_FillAreaHandler;}
			set{ m_FillAreaHandler = value;}
		}
		public virtual MarkAreaHandler MarkAreaHandler
		{
			get{ return m_MarkAreaHandler;}
			set{ m_MarkAreaHandler = value;}
		}
		public virtual AskPointHandler AskPointHandler
		{
			get{ return m_AskPointHandler;}
			set{ m_AskPointHandler = value;}
		}
		public virtual SwapMoveHandler SwapMoveHandler
		{
			get{ return m_SwapMoveHandler;}
			set{ m_SwapMoveHandler = value;}
		}
		public virtual OkBtnHandler OkBtnHandler
		{
			get{ return m_OkBtnHandler;}
			set{ m_OkBtnHandler = value;}
		}

		public virtual SaveBtnHandler SaveBtnHandler
		{
			get{ return m_SaveBtnHandler;}
			set{ m_SaveBtnHandler = value;}
		}


		/// <summary>
		/// Null when no provider exists yet or the provider has no such entry.
		/// </summary>
		public virtual MI_WMColored GetMeshInfo(string mName)
		{
			if(MeshProvider!=null) return MeshProvider.GetMMI(mName);
			return null;
		}

		public virtual void SetMeshInfo(MMI mi)
		{
		}

		/// <summary>
		/// Uses the provider directly, so it needs AddMesh to have run at least once.
		/// </summary>
		public virtual Matr GetMeshTrans(string mName)
		{
			return MeshProvider.GetMeshTrans(mName);
		}

		public virtual void SetMeshTrans(string mName, Matr ct)
		{
			MeshProvider.SetMeshTrans(mName, ct);
		}

		public virtual bool CanChangeGroups
		{
			get{ return m_bCanChangeGroups;}
			set{ m_bCanChangeGroups = value;}
		}

		
		melvania.DxExport.IMeshParam m_mp = new MeshParamNF();
		public virtual IMeshParam MeshParamObj
		{
			get
            {
                return m_mp;
            }
			set
            {
                m_mp = value;
            }
		}


		public virtual void SetSceneChanged()
		{
			m_dxCtrl.SetSceneChanged();
		}

		public virtual void ResetView()
		{
		}

		public virtual void RegenAll()
		{
			// nothing todo
		}

		/// <summary>
		/// Asks the named entry to clear its instance.
		/// </summary>
		public virtual void RegenMesh(string mName)
		{
			// this must be overrided in derived classes
			MI_WMColored mmi = GetMeshInfo(mName);
			mmi.OnClearInstance();
		}

		public virtual DXPAGES Pages { get{return DXPAGES.ALL;} set{} }

		#endregion
		#region IPropertyPage Members
		public virtual ColorObject ColorSheme
		{
			set { m_colors = value;}
			get { return m_colors;}
		}
		#endregion
		public virtual bool CreateBoundBoxMesh(VD3 ptmin, VD3 ptmax, Color c)
		{
			return false;
		}

		public virtual MeshBndBox GetBoundBox()
		{
			return null;
		}


		/// <summary>
		/// Returns a new empty list on every call.
		/// </summary>
		public virtual System.Collections.ArrayList SelectedMeshs{get{return new System.Collections.ArrayList();}}

		/// <summary>
		/// Wraps CreateMeshHandler in a new delegate on every call.
		/// </summary>
		public virtual CreateMeshHandler FileMeshHandler{
			get
			{
				return new CreateMeshHandler(this.CreateMeshHandler);
			}
		}
		#endregion
		public virtual IMLVControl ListView
		{
			get { return null; }
		}
		/// <summary>
		/// The setter ignores its value; the provider only comes into being inside AddMesh.
		/// </summary>
		public virtual MeshProvider MeshProvider
		{
			get{ return m_prv; }
			set{}
		}

		private void m_miAbout_Click(object sender, System.EventArgs e)
		{
			using(melvania.lib.Resources.About ab = new About("RalvivikView"))
			{
				ab.ShowDialog();
			}
		}


		public virtual bool TwoScenes
		{
			get{return false;}
			set{}
		}

		public event OnTargetChangedEvent OnTargetChanged;

		/// <summary>
		/// The setter raises OnTargetChanged even when the value is unchanged.
		/// </summary>
		public ETarget ThisTarget
		{
			get
			{
				return m_thisTarget;
			}
			set
			{
				m_thisTarget = value;

				if(OnTargetChanged != null) 
					OnTargetChanged(value);
			}
		}

		void IdleHandlerFun(Object source, EventArgs e)
		{
		}

		public virtual bool PickMode
		{
			get { return false; } 
			set { }
		}

		public virtual melvania.dx.DxInterfaces.IAlignControl AlignControl{ get { return null;}}


		/// <summary>
		/// Gathers the provider's built instances that are drawable objects. Entries whose instance
		/// is not an IDXObject are left out, and the list is empty before any provider exists.
		/// </summary>
		System.Collections.ArrayList PrvDXObs()
		{
			System.Collections.ArrayList ar = new System.Collections.ArrayList();

			if(m_prv == null) return ar;

			foreach(string key in m_prv.MeshKeys)
			{
				MI_WMColored mi = m_prv.GetMMI(key);

                IDXObject o = mi.Instance as IDXObject;
                if (o != null)
                    ar.Add(o);
			}

			return ar;
		}

		public bool HasPts()
		{
			foreach(IDXObject o in PrvDXObs())
			{
				PointCloud pc = o as PointCloud;
				if(pc != null) return true;
			}
			return false;
		}
		/// <summary>
		/// Like HasPts, but true only when a cloud's enumerator reports HasA.
		/// </summary>
		public bool HasPtsWa()
		{
			foreach(IDXObject o in PrvDXObs())
			{
				PointCloud pc = o as PointCloud;
				if(pc !=null && pc.VertexEnum.HasA) return true;
			}
			return false;
		}

		#region presentation load/save section
		
		/// <summary>
		/// Window size and position are read without checks, so the section must hold those four
		/// keys. Colours are applied only when their key is present, and the DX control then reads
		/// its own settings from the same parameters.
		/// </summary>
		public virtual void SyncUp( IVParams pars )
		{
			IParams dxpars = pars.GetSection("DxView");

			//
			// Sync up part 
			//
			Width = dxpars.GetInt( "WindowWidth" );
			Height = dxpars.GetInt( "WindowHeight" );
			Top = dxpars.GetInt( "WindowTop" );
			Left = dxpars.GetInt( "WindowLeft" );

			// Colours are stored as ARGB integers, so FromArgb restores the alpha along with the
			// colour.
			if(dxpars.Has("FGDX1_Color"))
				m_fgColorFixed = Color.FromArgb(dxpars.GetInt( "FGDX1_Color" ));
			if(dxpars.Has("MATERIAL_Color"))
				m_fgColorMaterial = Color.FromArgb(dxpars.GetInt( "MATERIAL_Color" ));
			if(dxpars.Has("FGDX2_Color"))
				m_fgColorMovable = Color.FromArgb(dxpars.GetInt( "FGDX2_Color" ));
			if(dxpars.Has("BGDX_Color"))
				m_dxCtrl.BackColor = Color.FromArgb(dxpars.GetInt( "BGDX_Color" ));

			m_dxCtrl.SyncUp(pars);
		}

		/// <summary>
		/// Writes the same keys that SyncUp reads, along with the renderer options, then lets the
		/// DX control write its own.
		/// </summary>
		public virtual void SyncDown( IVParams pars )
		{
			IVParams dxpars = pars.GetSection("DxView");

			// Sync down part  
			dxpars.Set("WindowWidth", Width );
			dxpars.Set("WindowHeight", Height );
			dxpars.Set("WindowTop", Top);
			dxpars.Set("WindowLeft", Left);
			dxpars.Set("FGDX1_Color", m_fgColorFixed.ToArgb());
			dxpars.Set("FGDX2_Color", m_fgColorMovable.ToArgb());
			dxpars.Set("BGDX_Color", m_dxCtrl.BackColor.ToArgb());
			dxpars.Set("MATERIAL_Color", m_fgColorMaterial.ToArgb());


			RendererOpt.SyncDown(dxpars);

			m_dxCtrl.SyncDown(pars);
		}
		#endregion

		/// <summary>
		/// Makes the clicked item the only default. OnHomeClicked reads m_miNormal.DefaultItem, so
		/// choosing "Spherical" parks the camera with the spherical flag set.
		/// </summary>
		private void OnHomeModeMenu_Click(object sender, System.EventArgs e)
		{
			foreach(MenuItem mi in menuHomeMode.MenuItems) mi.DefaultItem = false;
			((MenuItem) sender).DefaultItem = true;
			
			OnHomeClicked();
		}

		private void OnHomeClicked()
		{
			m_dxCtrl.Scene.Camera.Park(m_dxCtrl.DXObjects,ECameraPosition.PositionFar,!m_miNormal.DefaultItem);
			m_dxCtrl.SetSceneChanged();
		}

		/// <summary>
		/// Writes the scene's camera state to the chosen XML file.
		/// </summary>
		private void m_miSaveCamDump_Click(object sender, System.EventArgs e)
		{

			string fName = melvania.lib.Winc.Shell.ChooseFileForSave("Choose file","XML files(*.xml)|*.xml",null);
			if(fName != null)
			{
				CameraPreferences camDump = new CameraPreferences(fName);
				m_dxCtrl.Scene.SyncDown(camDump.Pre);
				camDump.Save();
			}
		}

		/// <summary>
		/// After loading the camera state, the property pages are refreshed so they show the loaded
		/// values.
		/// </summary>
		private void m_miLoadCamDump_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog fileDialog = new OpenFileDialog();

			fileDialog.Filter ="XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
			fileDialog.FileName="";
			fileDialog.DefaultExt=".xml";
			fileDialog.CheckFileExists=true;
			fileDialog.CheckPathExists=true;
			
			if(fileDialog.ShowDialog()==DialogResult.OK)
			{
				CameraPreferences camDump = new CameraPreferences(fileDialog.FileName);
				camDump.Load();
				m_dxCtrl.Scene.SyncUp(camDump.Pre);
				m_dxCtrl.UpdatePropertyPages();
			}
		}

		/// <summary>
		/// Both camera-dump items are enabled only when the scene holds at least one object.
		/// </summary>
		private void m_miCamDump_Popup(object sender, System.EventArgs e)
		{
			m_miLoadCamDump.Enabled=m_miSaveCamDump.Enabled=DXObjects.Count > 0;
		}

		/// <summary>
		/// rHeight is always 0, so the rebar is set to zero height and the view panel covers the
		/// client area above the status bar. For example, a 792x557 client area with a 22-pixel
		/// status bar gives a 792x535 panel. The panel's bounds are set only when they differ.
		/// </summary>
		private void DxView_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			this.SuspendLayout();
			if(reBar1!=null && m_panelForView != null)
			{
				Size sz = this.ClientSize;

				int rHeight = 0;
				
				if(rHeight!=LastRebarH || sz.Width!=LastRebarW)
				{
					LastRebarH = rHeight;
					LastRebarW = sz.Width;
					reBar1.SetBounds(0,0,LastRebarW,LastRebarH, BoundsSpecified.All);				
				}

				Rectangle rBounds = m_panelForView.Bounds;
				Rectangle rView = new Rectangle(0, 0, sz.Width,sz.Height - (rHeight+statusBar1.Height));
				if(rBounds.Left!=rView.Left || rBounds.Right!=rView.Right || rBounds.Top!=rView.Top || rBounds.Bottom!=rView.Bottom) 
					m_panelForView.Bounds=rView;
			}
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Re-runs the layout on every resize.
		/// </summary>
		protected override void OnSizeChanged( System.EventArgs e )
		{
			base.OnSizeChanged(e);
			DxView_Layout(null, null);
		}

		public System.Collections.ArrayList DXObjects
		{
			get { return m_dxCtrl.DXObjects;}
		}

		#region ToolStrip3 AddBand/LoadToolBarPosition/SaveToolBarPosition
        /// <summary>
        /// Set by LoadToolBarPosition and used later by SaveToolBarPosition, so saving expects a
        /// load to have run first.
        /// </summary>
        private static string m_ToolStripPanelFile;
		/// <summary>
		/// Restores toolbar placement from Rebar.xml in the application directory. Every strip
		/// starts in the top panel. Strips named in the file get the saved size and location and go
		/// into the panel named by their parent element; any strip not named goes back to the top
		/// panel. When the file is missing, the embedded default copy is written out and the method
		/// calls itself to read it.
		/// </summary>
		public static void LoadToolBarPosition(ToolStripContainer rb)
		{	
			try
			{
				m_ToolStripPanelFile =
					System.IO.Path.Combine(
						Preferences.ApplicationDirectory, "Rebar.xml");

				if(System.IO.File.Exists(m_ToolStripPanelFile))
				{
					try
					{
						rb.ContentPanel.SuspendLayout();
						rb.TopToolStripPanel.SuspendLayout();
						rb.BottomToolStripPanel.SuspendLayout();
						rb.LeftToolStripPanel.SuspendLayout();
						rb.RightToolStripPanel.SuspendLayout();
						rb.SuspendLayout();
				
						ArrayList topStrips = new ArrayList();

						foreach(ToolStrip ts in rb.TopToolStripPanel.Controls)
							topStrips.Add(ts);
	
						// The top panel is emptied so the strips can be re-added in file order.
						rb.TopToolStripPanel.Controls.Clear();

						System.Xml.XmlDocument Doc = new System.Xml.XmlDocument();
						Doc.XmlResolver = null;
						Doc.Load(m_ToolStripPanelFile);
						System.Xml.XmlElement	docEl=Doc.DocumentElement;
	
						ToolStripContainer container = rb;
						ToolStripPanel top   = container.TopToolStripPanel;
						ToolStripPanel bottom = container.BottomToolStripPanel;
						ToolStripPanel left = container.LeftToolStripPanel;
						ToolStripPanel right = container.RightToolStripPanel;
						
						foreach(System.Xml.XmlNode node in docEl)
						{
							System.Xml.XmlElement element = node as System.Xml.XmlElement;		
							if(element != null)
							{
								foreach(System.Xml.XmlNode xn in element)
								{
									System.Xml.XmlElement toolStripEl = xn as System.Xml.XmlElement;
									if(toolStripEl != null)
									{
										string ctrlName;
										ctrlName=toolStripEl.GetAttribute("Name");
										ToolStrip tstrip = null;

										// Strips are matched by their Name, for example the
										// "BoundBox" toolbar.
										foreach(System.Windows.Forms.Control ctrl in topStrips)
										{	
											if(ctrl.Name==ctrlName)
											{
												tstrip = ctrl as ToolStrip;
												break;
											}
										}
	
										if(tstrip!=null)
										{
											topStrips.Remove(tstrip);
											int width,height,x,y;

											width=int.Parse(toolStripEl.GetAttribute("Width"));
											height=int.Parse(toolStripEl.GetAttribute("Height"));
											x=int.Parse(toolStripEl.GetAttribute("X"));
											y=int.Parse(toolStripEl.GetAttribute("Y"));
											
											tstrip.Size = new Size(width,height);
											tstrip.Location=new Point(x,y);
											
											// Parent element names are the Dock names that
											// SaveInPanel writes.
											switch(element.Name)
											{
												case "Top": top.Controls.Add(tstrip); break;
												case "Bottom": bottom.Controls.Add(tstrip); break;
												case "Left": left.Controls.Add(tstrip); break;
												case "Right": right.Controls.Add(tstrip); break;
											}
										}
									}
								}
							}
						}

						foreach(System.Windows.Forms.Control c in topStrips)
							rb.TopToolStripPanel.Controls.Add(c);
					}
					catch(Exception e1)
					{
						LogWin.TraceError(e1);
					}
					finally
					{
						// Layout resumes in finally, so a bad file still leaves the panels laid
						// out.
						rb.ContentPanel.ResumeLayout(false);					
						rb.TopToolStripPanel.ResumeLayout(false);
						rb.TopToolStripPanel.PerformLayout();
						rb.BottomToolStripPanel.ResumeLayout(false);
						rb.BottomToolStripPanel.PerformLayout();
						rb.LeftToolStripPanel.ResumeLayout(false);
						rb.LeftToolStripPanel.PerformLayout();
						rb.RightToolStripPanel.ResumeLayout(false);
						rb.RightToolStripPanel.PerformLayout();
						rb.ResumeLayout(false);
						rb.PerformLayout();
					}
				}
				else
				{
					// Once the default has been saved the file exists, so the recursive call takes
					// the branch above and stops.
					SectionedParams pr = new SectionedParams();
					System.Xml.XmlDocument Doc = new System.Xml.XmlDocument();
					Doc.XmlResolver = null;

					System.Type tp = typeof(DxView);
					System.IO.Stream str = GRes.Inst(tp).ResourceStream("Rebar.xml");
				
					Doc.Load(str);
					Doc.Save(m_ToolStripPanelFile);

					LoadToolBarPosition(rb);
				}
			}
			catch(Exception e)
			{
				LogWin.TraceError(e);
			}
			
		}

        /// <summary>
        /// Adds an element named after the panel's Dock, for example "Top", with one ToolStrip
        /// child per strip holding its size, location and name.
        /// </summary>
        private static void SaveInPanel(ToolStripPanel t, System.Xml.XmlElement docEl)
        {
            {
                string key = t.Dock.ToString();

                System.Xml.XmlElement el = docEl.OwnerDocument.CreateElement(key);
                docEl.AppendChild(el);

                foreach (Control rc in t.Controls)
                {
                    ToolStrip tsc = rc as ToolStrip;
                    if (tsc != null)
                    {
                        // make dump of band.
                        System.Xml.XmlElement bandEl = docEl.OwnerDocument.CreateElement("ToolStrip");
                        Size sz = rc.Size;
                        Point loc = rc.Location;
                        string ctrlName = rc.Name;

                        bandEl.SetAttribute("Width", sz.Width.ToString());
                        bandEl.SetAttribute("Height", sz.Height.ToString());
                        bandEl.SetAttribute("X", loc.X.ToString());
                        bandEl.SetAttribute("Y", loc.Y.ToString());
                        bandEl.SetAttribute("Name", ctrlName);

                        el.AppendChild(bandEl);
                    }
                }
            }
        }

		/// <summary>
		/// Writes a "Panels" root with the top, bottom, left and right panels in that order. The
		/// application directory is created first when missing. Errors are logged and not thrown.
		/// </summary>
		public static void SaveToolBarPosition(ToolStripContainer rb)
		{
			if(!System.IO.Directory.Exists(Preferences.ApplicationDirectory)) 
				System.IO.Directory.CreateDirectory(Preferences.ApplicationDirectory);

			try
			{
				System.Xml.XmlDocument Doc = new System.Xml.XmlDocument();
				System.Xml.XmlElement el = Doc.CreateElement("Panels");
				Doc.AppendChild(el);

				System.Xml.XmlElement	docEl=Doc.DocumentElement;
				
				ToolStripContainer container = rb;
				ToolStripPanel top   = container.TopToolStripPanel;
				
                SaveInPanel(container.TopToolStripPanel,docEl);
                SaveInPanel(container.BottomToolStripPanel, docEl);
                SaveInPanel(container.LeftToolStripPanel, docEl);
                SaveInPanel(container.RightToolStripPanel, docEl);
	
				Doc.Save(m_ToolStripPanelFile);
			}
			catch(Exception e)
			{
				LogWin.TraceError(e);
			}
			
		}

		#endregion

		private void menuItem12_Click(object sender, System.EventArgs e)
		{
			if(m_dxCtrl.Scene == null) return;

			DxPoint dlg = new DxPoint(m_dxCtrl);
			dlg.ShowDialog(this);
		}

		#region IProgress Members

        public virtual int ProgressMax
		{
			get
			{
				return m_progressBar.Maximum;
			}
			set
			{
				m_progressBar.Maximum = value;
			}
		}

		/// <summary>
		/// Clamps to the bar's range; with a maximum of 100, a value of 150 shows as 100. DoEvents
		/// lets the bar repaint while long work runs on the UI thread.
		/// </summary>
		public virtual void SetProgress(int val)
		{
			if(val > m_progressBar.Maximum) val = m_progressBar.Maximum;
			else if(val < m_progressBar.Minimum) val = m_progressBar.Minimum;

			m_progressBar.Value = val;

			Application.DoEvents();
		}

		public virtual void Increment(int val)
		{
			m_progressBar.Increment(val);
		}

        public virtual int Progress
		{
			get
			{
				return m_progressBar.Value;
			}
		}

		/// <summary>
		/// Locks on the form while it sets the status strip's text.
		/// </summary>
		public virtual void SetText(string txt)
		{
            lock (this)
            {
                statusBar1.Text = txt;
            }
		}

		#endregion

		/// <summary>
		/// Opens device selection, but only when a scene exists.
		/// </summary>
		private void menuDXSettings_Click(object sender, System.EventArgs e)
		{
			if(m_dxCtrl.Scene==null) return;

			m_dxCtrl.Scene.ProcessSelectNewDevice();
		}

		/// <summary>
		/// Attaches the chosen texture to the first entry that is an MMI, fixed and visible, then
		/// stops. Other entries keep their texture.
		/// </summary>
		private void menuAttachTex_Click(object sender, System.EventArgs e)
		{
			if(m_prv==null) return;

			OpenFileDialog fileDialog = new OpenFileDialog();

			fileDialog.Filter ="JPG Files (*.jpg)|*.jpg|All Files (*.*)|*.*";
			fileDialog.FileName="";
			fileDialog.DefaultExt=".jpg";
			fileDialog.CheckFileExists=true;
			fileDialog.CheckPathExists=true;
			
			if(fileDialog.ShowDialog()!=DialogResult.OK) return;

			foreach(string key in m_prv.MeshKeys)
			{
				MMI mi = m_prv.GetMMI(key) as MMI;
				if(mi != null && !mi.IsMovable && mi.IsVisible)
				{
					mi.TexFilename = fileDialog.FileName;
					m_dxCtrl.SetSceneChanged();
					return;
				}
			}
		}

		/// <summary>
		/// Removes the texture from the first fixed, visible MMI entry that has one, then stops.
		/// </summary>
		private void menuDetachTex_Click(object sender, System.EventArgs e)
		{
			if(m_prv==null) return;

			foreach(string key in m_prv.MeshKeys)
			{
				MMI mi = m_prv.GetMMI(key) as MMI;
				if(mi != null && !mi.IsMovable && mi.IsVisible && mi.TexFilename != "")
				{
					mi.TexFilename = "";
					m_dxCtrl.SetSceneChanged();
					return;
				}
			}
		}

		/// <summary>
		/// Same selection rule as texture attach, applied to the normal-map file.
		/// </summary>
		private void menuAttachNormMap_Click(object sender, System.EventArgs e)
		{
			if(m_prv==null) return;

			OpenFileDialog fileDialog = new OpenFileDialog();

			fileDialog.Filter ="BMP Files (*.bmp)|*.bmp|All Files (*.*)|*.*";
			fileDialog.FileName="";
			fileDialog.DefaultExt=".bmp";
			fileDialog.CheckFileExists=true;
			fileDialog.CheckPathExists=true;
			
			if(fileDialog.ShowDialog()!=DialogResult.OK) return;

			foreach(string key in m_prv.MeshKeys)
			{
				MMI mi = m_prv.GetMMI(key) as MMI;
				if(mi != null && !mi.IsMovable && mi.IsVisible)
				{
					mi.NormMapFilename = fileDialog.FileName;
					m_dxCtrl.SetSceneChanged();
					return;
				}
			}	
		}

		private void menuDetachNormMap_Click(object sender, System.EventArgs e)
		{
			if(m_prv==null) return;

			foreach(string key in m_prv.MeshKeys)
			{
				MMI mi = m_prv.GetMMI(key) as MMI;
				if(mi != null && !mi.IsMovable && mi.IsVisible && mi.NormMapFilename != "")
				{
					mi.NormMapFilename = "";
					m_dxCtrl.SetSceneChanged();
					return;
				}
			}	
		}


		/// <summary>
		/// The check state flips first, so MaterialColor already reflects the new setting when it
		/// goes to the provider. The state flips even when no scene exists.
		/// </summary>
		private void m_menuItemUseFGC_Click(object sender, System.EventArgs e)
		{
			m_menuItemUseFGC.Checked = !m_menuItemUseFGC.Checked;

			if(m_dxCtrl.Scene == null) return;

			if(m_prv !=null)
				m_prv.MaterialColor = MaterialColor;

			m_dxCtrl.SetSceneChanged();
		}

		/// <summary>
		/// The colour is stored even without a scene. The provider receives it only while "Use
		/// Material color" is checked; otherwise it receives Color.Empty.
		/// </summary>
		private void m_menuItemMaterialColor_Click(object sender, System.EventArgs e)
		{
			Color c = GetColor(m_fgColorMaterial);
			if(c.IsEmpty) return;

			m_fgColorMaterial = c;

			if(m_dxCtrl.Scene == null) return;

			if(m_prv !=null)
				m_prv.MaterialColor = MaterialColor;

			m_dxCtrl.SetSceneChanged();
		}

		private void menuItem6_Click(object sender, System.EventArgs e)
		{
			RendererOpt dlg = new RendererOpt();
			dlg.ShowDialog(this);
		}

		/// <summary>
		/// Wired to "System Options..." and opens the same renderer options dialog as
		/// menuItem6_Click.
		/// </summary>
		private void menuItem6_Click_1(object sender, System.EventArgs e)
		{
			RendererOpt dlg = new RendererOpt();
			dlg.ShowDialog(this);
		}
	}

}

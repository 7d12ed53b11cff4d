namespace melvania.rs.DxMesh
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using melvania.lib;
	using melvania.dx.DxControl;
	using melvania.dx.DxMeshProvider;
	using melvania.dx.DxProvider;
	using norlania.lib.math.geom;
	using melvania.DxExport;
	using Microsoft.DirectX;

	////////////////////////////// DxEditControl //////////////////////////////
	//	
	//	Control for editing 3D meshes
	//

	/////////////////////////////
	// Class DxEditControl declaration
	public class DxEditControl : 	Panel,
									melvania.dx.DxMeshProvider.IMeshViewControl, 
									melvania.dx.DxControl.IDXControl, 
									melvania.dx.DxControl.ITargetProvider,
									melvania.lib.RSParm.ISyncParamsEx,
									melvania.lib.Gen.IProgress1,
									melvania.lib.Gen.IProgress,
									melvania.DxExport.IVertexEnumerator,
									System.Collections.IEnumerator
	{
		#region "initialization"
		private const double MAXNPOINTS = 20E+06;
		#region "UI Member Variables"
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.StatusStrip statusBar1;
		private System.Windows.Forms.ToolBarButton m_actshowtype;
		protected System.Windows.Forms.MenuStrip m_mainMenu;
		private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem1;
		private System.Windows.Forms.ToolStripStatusLabel readyStatusStripPanel1;
		private System.Windows.Forms.ToolStripMenuItem menu_addmesh;
		private System.Windows.Forms.ToolStripMenuItem menu_setmesh;
		private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem4;
		private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem8;
		private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem9;
		private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem10;
		private System.Windows.Forms.ToolStripMenuItem m_miAbout;
		private System.Windows.Forms.ToolStripMenuItem m_miSave;
		private System.Windows.Forms.ToolStripMenuItem m_miSavepts;
		private System.Windows.Forms.ContextMenu menuHomeMode;
		private System.Windows.Forms.MenuItem m_miNormal;
		private System.Windows.Forms.MenuItem m_miSpherical;
		private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem11;
		private System.Windows.Forms.ToolStripMenuItem m_miSaveCamDump;
		private System.Windows.Forms.ToolStripMenuItem m_miLoadCamDump;
		private System.Windows.Forms.Panel m_panelForView;
		private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem12;
		private System.Windows.Forms.ToolStripMenuItem menuDXSettings;
		private System.Windows.Forms.ToolStripMenuItem menuTex;
		private System.Windows.Forms.ToolStripMenuItem menuAttach;
		private System.Windows.Forms.ToolStripMenuItem menuDetach;
		private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem13;
		private System.Windows.Forms.ToolStripMenuItem menuAttachNormMap;
		private System.Windows.Forms.ToolStripMenuItem menuDetachNormMap;
		private System.Windows.Forms.ToolStripProgressBar m_progressBar;
		private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemOpened;
		private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemFGFixed;
		private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemFGMovable;
		private System.Windows.Forms.ImageList imageBBox;
		private System.Windows.Forms.ToolStripMenuItem m_ToolStripMenuItemUseMC;
		private System.Windows.Forms.ToolStripMenuItem m_ToolStripMenuItemMaterialColor;
		private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemBGcolor;
		private System.Windows.Forms.ToolStripMenuItem menu_useunitsdlg;
		private System.Windows.Forms.ToolStripMenuItem menu_systemoptions;
		private System.Windows.Forms.ToolStripContainer toolStripContainer1;
		private System.Windows.Forms.ToolStripPanel reBar1;
		private System.Windows.Forms.ToolStrip toolBarEx1;

		private string imgname;
		private DxEditControl m_instance = null;
		private melvania.dx.DxControl.DXControl m_dxCtrl;
		private MeshBndBox m_BBox;
		private ETarget m_thisTarget;
		private Color m_fgColorFixed = Color.FromArgb(200,200,130);
		private Color m_fgColorMaterial = Color.FromArgb(200,200,130);
		private Color m_fgColorMovable = Color.FromArgb(100,200,200);
		private MeshProvider m_prv;
		private melvania.dx.DxProvider.ColorObject m_colors = new ColorObject(Color.Black, Color.Green, Color.Black, Color.Red, true, false, 50.0 / 100.0, 10.0);
		private System.Windows.Forms.ImageList imageDraw;
		private float scale = 1.0f;
		private System.Windows.Forms.Splitter m_split;
		private System.Windows.Forms.ToolStrip m_toolbarBBox;
		private System.Windows.Forms.ToolStripButton m_itemBBoxShow;
		private System.Windows.Forms.ToolStripButton m_itemBBoxResize;

		private System.Windows.Forms.ToolStripButton m_itemBBoxIntersectionMode;
		private System.Windows.Forms.ToolStripButton m_itemBBoxAdditionMode;
		private System.Windows.Forms.ToolStripButton m_itemBBoxRefresh;
		private BeforeCleareHandler m_BeforeCleareHandler=null;
		private AutoAlignHandler m_AutoAlignHandler=null;
		private AlignInfoHandler m_AlignInfoHandler=null;
		private GeneralHandler m_OnLoadHandler=null;
		private FillAreaHandler m_FillAreaHandler=null;
		private MarkAreaHandler m_MarkAreaHandler=null;
		private AskPointHandler m_AskPointHandler=null;
		private SwapMoveHandler m_SwapMoveHandler=null;
		private OkBtnHandler m_OkBtnHandler=null;
		private SaveBtnHandler m_SaveBtnHandler=null;
		private bool m_bCanChangeGroups = false;
		private OnTargetChangedEvent hs = null;

		private EBBoxSelectionMode m_BBoxMode = EBBoxSelectionMode.None;
		private Hashtable m_AssocColors = new Hashtable();

		private int LastRebarH = 0;
		private int LastRebarW = 0; 
		private string m_ToolStripPanelFile;
		private System.Windows.Forms.ToolStrip ts_subset;
		private ToolRect m_rect=null;
		public melvania.dx.DxControl.DXControl.CaptureLost CaptureLostHandler=null;
		bool b_inDraw=false;
		#endregion

		///////////////////
		// GetDxControl
		//
		public melvania.dx.DxControl.DXControl GetDxControl() 
		{ return m_dxCtrl; }

		///////////////////
		// ucMarkers3d
		//
		public melvania.dx.DxControl.ucMarkers3d Markers3D
		{ get { return m_dxCtrl.DockingManager.GetToolWindow("Markers") as melvania.dx.DxControl.ucMarkers3d; } }

		public DxEditControl Instance
		{
			get { return m_instance; }
			set { m_instance = value; }
		}

		public melvania.dx.DxMeshProvider.IPickModeSelector PickModeSelector
		{ get { return null; } }

		public melvania.dx.DxControl.EMode Mode
		{
			get { return m_dxCtrl.Mode; }
			set { m_dxCtrl.Mode = value; }
		}

		public melvania.dx.DxControl.ITargetProvider TargetProvider
		{
			get { return m_dxCtrl.TargetProvider; }
			set { m_dxCtrl.TargetProvider = value; }
		}

		/////////////////////////////
		// Class DxEditControl construction/destruction

		public DxEditControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// proper rebar containment/alignment
			this.reBar1 = this.toolStripContainer1.TopToolStripPanel;

			this.reBar1.Controls.Add(this.toolBarEx1);
			this.reBar1.Location = new System.Drawing.Point(0, 0);
			this.reBar1.Name = "reBar1";
			this.reBar1.Size = new System.Drawing.Size(792, 24);
			this.reBar1.TabIndex = 0;
			this.reBar1.TabStop = false;
			this.reBar1.Text = "reBar1";
			this.Controls.Add (m_mainMenu);

			melvania.lib.Winc.ToolsWindow toolspanel = new melvania.lib.Winc.ToolsWindow();
			toolspanel.Dock = DockStyle.Left;

			m_split = new Splitter();
			m_split.Dock = DockStyle.Left;

			m_dxCtrl = new melvania.dx.DxControl.DXControl (toolspanel, this);
			m_dxCtrl.BackColor = System.Drawing.SystemColors.ControlDark;
			m_dxCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
			m_dxCtrl.Name = "m_dxCtrl";
			m_dxCtrl.Size = new System.Drawing.Size(788, 506);
			m_dxCtrl.TabIndex = 0;
			m_dxCtrl.MouseUp    += new MouseEventHandler(MouseEvt);
			m_dxCtrl.MouseDown  += new MouseEventHandler(MouseEvt);
			m_dxCtrl.MouseMove  += new MouseEventHandler(MouseEvt);

			m_dxCtrl.OnLostCapture = new DXControl.CaptureLost (OnLostCapture);
			 
			m_panelForView.SuspendLayout();
			m_panelForView.Controls.Add(m_split);
			m_panelForView.Controls.Add(toolspanel);
			m_panelForView.Controls.Add(m_dxCtrl);
			m_panelForView.ResumeLayout();
			this.toolBarEx1.ImageList = this.imageList1;
			System.Collections.Hashtable imageIndex = new System.Collections.Hashtable();
			imageIndex.Add(melvania.dx.DxControl.DXControl.EToolbarButton.ESolid, 0);
			imageIndex.Add(melvania.dx.DxControl.DXControl.EToolbarButton.EWireframe, 1);
			imageIndex.Add(melvania.dx.DxControl.DXControl.EToolbarButton.EPoints, 2);
			SuspendLayout();
			m_dxCtrl.Mode = melvania.dx.DxControl.EMode.Undef;
			m_dxCtrl.AddToHostToolbar (toolBarEx1, imageIndex);
			m_dxCtrl.AddPositionsToolbar (reBar1);
			m_dxCtrl.AddMetricToolbar (reBar1);
			m_dxCtrl.AddBrightContrastToolbar (reBar1);
			m_dxCtrl.AddAxisToolbar (reBar1);
			m_dxCtrl.AddCentralToolbar (reBar1);
			AddBoundBoxToolbar (reBar1);
			AddBoxToolbar (reBar1);
			ResumeLayout();

			// DragAndDrop Support
			DragEnter += new DragEventHandler(OnDragEnter);
			DragDrop += new DragEventHandler(OnDragDrop);

			Application.Idle+=new EventHandler(IdleHandlerFun);

			m_progressBar = new ToolStripProgressBar();
			m_progressBar.Alignment = ToolStripItemAlignment.Right;
			m_progressBar.Name = "m_progressBar";
			m_progressBar.Size = new System.Drawing.Size(200, 16);
			statusBar1.Items.Add(m_progressBar);
			statusBar1.Items.Add(readyStatusStripPanel1);
			hs = new OnTargetChangedEvent(ProcessOnTargetChaged);
			toolspanel.FlipState();	
		}
		
		private void ProcessOnTargetChaged(melvania.dx.DxControl.ETarget newtarget)
		{
			if(newtarget != melvania.dx.DxControl.ETarget.TargetGrip)
				m_itemBBoxResize.Checked =false;
		}

		#region "Bound Box Toolbar"
		public void AddBoundBoxToolbar (System.Windows.Forms.ToolStripPanel bar)
		{
			System.Windows.Forms.ToolStrip ts = new ToolStrip();
			ts.ImageList = imageBBox;
			ts.Location = new System.Drawing.Point (0, 0);
			ts.Name = "BoundBox";
			ts.TabIndex = 0;
			ts.TabStop = false;

			bar.Controls.Add (ts);

			m_itemBBoxShow = new System.Windows.Forms.ToolStripButton();
			m_itemBBoxShow.ImageIndex = 0;
			m_itemBBoxShow.ToolTipText = "Show/Hide Bounding Box";
			m_itemBBoxShow.Click+= new System.EventHandler(toolBar_OnBBoxShow);
			ts.Items.Add(m_itemBBoxShow);

			ts.Items.Add(new ToolStripSeparator());

			m_itemBBoxResize = new System.Windows.Forms.ToolStripButton();
			m_itemBBoxResize.ImageIndex = 4;
			m_itemBBoxResize.ToolTipText = "Resize Bounding Box";
			m_itemBBoxResize.Click+= new System.EventHandler(toolBar_OnBBoxModeResize);
			ts.Items.Add(m_itemBBoxResize);

			m_itemBBoxAdditionMode = new System.Windows.Forms.ToolStripButton();
			m_itemBBoxAdditionMode.ImageIndex = 1;
			m_itemBBoxAdditionMode.ToolTipText = "Show outer";
			m_itemBBoxAdditionMode.Click+= new System.EventHandler(this.toolBar_OnBBoxSelectionModeChange);
			ts.Items.Add(m_itemBBoxAdditionMode);

			m_itemBBoxIntersectionMode = new System.Windows.Forms.ToolStripButton();
			m_itemBBoxIntersectionMode.ImageIndex = 2;
			m_itemBBoxIntersectionMode.ToolTipText = "Show inner";
			m_itemBBoxIntersectionMode.Click+= new System.EventHandler(this.toolBar_OnBBoxSelectionModeChange);		
			ts.Items.Add(m_itemBBoxIntersectionMode);

			m_itemBBoxRefresh = new System.Windows.Forms.ToolStripButton();
			m_itemBBoxRefresh.ImageIndex = 3;
			m_itemBBoxRefresh.ToolTipText = "Refresh Bounding Box";
			m_itemBBoxRefresh.Click+= new System.EventHandler(toolBar_OnBBoxModeRefresh);
			ts.Items.Add(m_itemBBoxRefresh);
			
			ResetBoundBoxToolbar();
			m_toolbarBBox = ts;
		}

		public void ResetBoundBoxToolbar()
		{
			m_itemBBoxShow.Checked = 
				m_itemBBoxResize.Checked = 
				m_itemBBoxAdditionMode.Checked = 
				m_itemBBoxIntersectionMode.Checked = 
				false;

			m_itemBBoxShow.Enabled = 
				m_itemBBoxResize.Enabled = 
				m_itemBBoxAdditionMode.Enabled = 
				m_itemBBoxIntersectionMode.Enabled = 
				m_itemBBoxRefresh.Enabled = false;
		}

		private void toolBar_OnBBoxSelectionModeChange(object sender, System.EventArgs e)
		{
			if((object)sender == (object)m_itemBBoxAdditionMode)
			{
				m_itemBBoxAdditionMode.Checked = !m_itemBBoxAdditionMode.Checked;
				if(m_itemBBoxAdditionMode.Checked)
				{
					m_BBoxMode = EBBoxSelectionMode.Addition;
					m_itemBBoxIntersectionMode.Checked = false;
				}
			}
			else if((object)sender == (object)m_itemBBoxIntersectionMode)
			{
				m_itemBBoxIntersectionMode.Checked = !m_itemBBoxIntersectionMode.Checked;
				if(m_itemBBoxIntersectionMode.Checked)
				{
					m_BBoxMode = EBBoxSelectionMode.Intersection;
					m_itemBBoxAdditionMode.Checked = false;
				}
			}

			if(!m_itemBBoxIntersectionMode.Checked && !m_itemBBoxAdditionMode.Checked)
				m_BBoxMode = EBBoxSelectionMode.None;

			toolBar_OnBBoxModeRefresh(null, null);
		}

		private void toolBar_OnBBoxModeRefresh(object sender, System.EventArgs e)
		{
			if(this.MeshProvider != null)
			{
				foreach(string key in this.MeshProvider.MeshKeys)
				{
					MI_WMColored mmi = m_prv.GetMMI(key);
					PointCloud pc = mmi.Instance as PointCloud;
					if(pc != null)
					{													
						Ver3AEnumBBoxFiltered ied = pc.VertexEnum as Ver3AEnumBBoxFiltered;
						if(ied != null)
						{
							pc.VertexEnum = null;
							ied.RefreshVisibility(m_BBox, mmi.WM, m_BBoxMode);
							pc.VertexEnum = ied;
						}
					}
				}

				m_dxCtrl.SetSceneChanged();
			}
		}

		private void toolBar_OnBBoxShow(object sender, System.EventArgs e)
		{
			if(m_BBox == null)
			{
				m_BBox = new MeshBndBox();
				m_dxCtrl.DXObjects.Add(m_BBox);
			}
			ToolStripButton cmd = (ToolStripButton)sender;
			cmd.Checked = !cmd.Checked;
			if(cmd.Checked)
			{
				bool bFirst = false;
				VD3 ptmin = new VD3(float.MaxValue, float.MaxValue, float.MaxValue);
				VD3 ptmax = new VD3(float.MinValue, float.MinValue, float.MinValue);
				foreach(melvania.dx.DxControl.IDXObject ob in m_dxCtrl.DXObjects)
					if(!ReferenceEquals(ob, m_BBox))
					{
						VD3 p0, p1;
						if(ob.GetBounds(out p0, out p1))
						{
							if(ptmin.X > p0.X) ptmin.X = p0.X;
							if(ptmax.X < p1.X) ptmax.X = p1.X;
							if(ptmin.Y > p0.Y) ptmin.Y = p0.Y;
							if(ptmax.Y < p1.Y) ptmax.Y = p1.Y;
							if(ptmin.Z > p0.Z) ptmin.Z = p0.Z;
							if(ptmax.Z < p1.Z) ptmax.Z = p1.Z;
							bFirst = true;
						}
					}
				if(!bFirst)
				{
					cmd.Checked = false;
					return;
				}
				m_itemBBoxResize.Enabled = 
					m_itemBBoxAdditionMode.Enabled = 
					m_itemBBoxIntersectionMode.Enabled = 
					m_itemBBoxRefresh.Enabled = true;

				m_BBox.Init(
					ptmin,
					ptmax,
					Color.FromArgb(64, Color.Red)); // color
			}

			m_BBox.Visible = cmd.Checked;
			if(!m_BBox.Visible && m_itemBBoxResize.Checked)
			{
				m_itemBBoxResize.Checked = false;
				this.ThisTarget = ETarget.TargetCamera;
			}
			m_dxCtrl.SetSceneChanged();
		}
		public System.Windows.Forms.MenuStrip MainMenu
		{
			get {return m_mainMenu;}
			set {m_mainMenu = value;}
		}

		private void toolBar_OnBBoxModeResize(object sender, System.EventArgs e)
		{
			ToolStripButton cmd = (ToolStripButton)sender;
			cmd.Checked = !cmd.Checked;
			if(cmd.Checked)
				this.ThisTarget = ETarget.TargetGrip;
			else this.ThisTarget = ETarget.TargetCamera;
			m_dxCtrl.SetSceneChanged();
		}
		public void WhenClosing(object o, System.ComponentModel.CancelEventArgs e)
		{
			SaveToolBarPosition(this.toolStripContainer1);
		}
		#endregion

		// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				m_dxCtrl.Dispose();
				Application.Idle-=new EventHandler(IdleHandlerFun);
			}
			base.Dispose( disposing );
		}
		#endregion
		#region "Component Designer generated code"
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DxEditControl));
			this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
			this.m_panelForView = new System.Windows.Forms.Panel();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.menuHomeMode = new System.Windows.Forms.ContextMenu();
			this.m_miNormal = new System.Windows.Forms.MenuItem();
			this.m_miSpherical = new System.Windows.Forms.MenuItem();
			this.statusBar1 = new System.Windows.Forms.StatusStrip();
			this.m_mainMenu = new System.Windows.Forms.MenuStrip();
			this.ToolStripMenuItemOpened = new System.Windows.Forms.ToolStripMenuItem();
			this.readyStatusStripPanel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_addmesh = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_setmesh = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miSave = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miSavepts = new System.Windows.Forms.ToolStripMenuItem();
			this.ToolStripMenuItem11 = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miSaveCamDump = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miLoadCamDump = new System.Windows.Forms.ToolStripMenuItem();
			this.menuTex = new System.Windows.Forms.ToolStripMenuItem();
			this.menuAttach = new System.Windows.Forms.ToolStripMenuItem();
			this.menuDetach = new System.Windows.Forms.ToolStripMenuItem();
			this.ToolStripMenuItem13 = new System.Windows.Forms.ToolStripMenuItem();
			this.menuAttachNormMap = new System.Windows.Forms.ToolStripMenuItem();
			this.menuDetachNormMap = new System.Windows.Forms.ToolStripMenuItem();
			this.ToolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
			this.ToolStripMenuItemBGcolor = new System.Windows.Forms.ToolStripMenuItem();
			this.m_ToolStripMenuItemUseMC = new System.Windows.Forms.ToolStripMenuItem();
			this.m_ToolStripMenuItemMaterialColor = new System.Windows.Forms.ToolStripMenuItem();
			this.ToolStripMenuItemFGFixed = new System.Windows.Forms.ToolStripMenuItem();
			this.ToolStripMenuItemFGMovable = new System.Windows.Forms.ToolStripMenuItem();
			this.ToolStripMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
			this.ToolStripMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
			this.ToolStripMenuItem12 = new System.Windows.Forms.ToolStripMenuItem();
			this.menuDXSettings = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_useunitsdlg = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_systemoptions = new System.Windows.Forms.ToolStripMenuItem();
			this.ToolStripMenuItem10 = new System.Windows.Forms.ToolStripMenuItem();
			this.m_miAbout = new System.Windows.Forms.ToolStripMenuItem();
			this.toolBarEx1 = new System.Windows.Forms.ToolStrip();
			this.imageBBox = new System.Windows.Forms.ImageList(this.components);
			this.imageDraw = new System.Windows.Forms.ImageList(this.components);
			this.toolStripContainer1.ContentPanel.SuspendLayout();
			this.toolStripContainer1.SuspendLayout();
			this.m_mainMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStripContainer1.ContentPanel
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
			// m_mainMenu
			// 
			this.m_mainMenu.Dock = System.Windows.Forms.DockStyle.None;
			this.m_mainMenu.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
			this.m_mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemOpened});
			this.m_mainMenu.Location = new System.Drawing.Point(0, 0);
			this.m_mainMenu.Name = "m_mainMenu";
			this.m_mainMenu.Size = new System.Drawing.Size(200, 24);
			this.m_mainMenu.TabIndex = 0;
			// 
			// ToolStripMenuItemOpened
			// 
			this.ToolStripMenuItemOpened.Name = "ToolStripMenuItemOpened";
			this.ToolStripMenuItemOpened.Size = new System.Drawing.Size(78, 20);
			this.ToolStripMenuItemOpened.Text = "Point Clouds";
			this.ToolStripMenuItemOpened.Visible = false;
			// 
			// readyStatusStripPanel1
			// 
			this.readyStatusStripPanel1.Name = "readyStatusStripPanel1";
			this.readyStatusStripPanel1.Size = new System.Drawing.Size(128, 17);
			this.readyStatusStripPanel1.Text = "Ready...";
			// 
			// ToolStripMenuItem1
			// 
			this.ToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menu_addmesh,
            this.menu_setmesh,
            this.m_miSave,
            this.m_miSavepts,
            this.ToolStripMenuItem11,
            this.menuTex,
            this.ToolStripMenuItem13});
			this.ToolStripMenuItem1.Name = "ToolStripMenuItem1";
			this.ToolStripMenuItem1.Size = new System.Drawing.Size(32, 19);
			this.ToolStripMenuItem1.Text = "&File";
			// 
			// menu_addmesh
			// 
			this.menu_addmesh.Name = "menu_addmesh";
			this.menu_addmesh.Size = new System.Drawing.Size(156, 22);
			this.menu_addmesh.Text = "&Add Mesh...";
			this.menu_addmesh.Click += new System.EventHandler(this.menu_addmesh_Click);
			// 
			// menu_setmesh
			// 
			this.menu_setmesh.Name = "menu_setmesh";
			this.menu_setmesh.Size = new System.Drawing.Size(156, 22);
			this.menu_setmesh.Text = "Set Mesh...";
			this.menu_setmesh.Click += new System.EventHandler(this.menu_setmesh_Click);
			// 
			// m_miSave
			// 
			this.m_miSave.Name = "m_miSave";
			this.m_miSave.Size = new System.Drawing.Size(156, 22);
			this.m_miSave.Text = "Save Mesh...";
			this.m_miSave.Click += new System.EventHandler(this.m_miSave_Click);
			// 
			// m_miSavepts
			// 
			this.m_miSavepts.Name = "m_miSavepts";
			this.m_miSavepts.Size = new System.Drawing.Size(156, 22);
			this.m_miSavepts.Text = "Save All Points...";
			this.m_miSavepts.Click += new System.EventHandler(this.m_miSavepts_Click);
			// 
			// ToolStripMenuItem11
			// 
			this.ToolStripMenuItem11.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_miSaveCamDump,
            this.m_miLoadCamDump});
			this.ToolStripMenuItem11.Name = "ToolStripMenuItem11";
			this.ToolStripMenuItem11.Size = new System.Drawing.Size(156, 22);
			this.ToolStripMenuItem11.Text = "Camera Dump";
			this.ToolStripMenuItem11.DropDownOpening += new System.EventHandler(this.m_miCamDump_Popup);
			// 
			// m_miSaveCamDump
			// 
			this.m_miSaveCamDump.Name = "m_miSaveCamDump";
			this.m_miSaveCamDump.Size = new System.Drawing.Size(98, 22);
			this.m_miSaveCamDump.Text = "Save";
			this.m_miSaveCamDump.Click += new System.EventHandler(this.m_miSaveCamDump_Click);
			// 
			// m_miLoadCamDump
			// 
			this.m_miLoadCamDump.Name = "m_miLoadCamDump";
			this.m_miLoadCamDump.Size = new System.Drawing.Size(98, 22);
			this.m_miLoadCamDump.Text = "Load";
			this.m_miLoadCamDump.Click += new System.EventHandler(this.m_miLoadCamDump_Click);
			// 
			// menuTex
			// 
			this.menuTex.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuAttach,
            this.menuDetach});
			this.menuTex.Name = "menuTex";
			this.menuTex.Size = new System.Drawing.Size(156, 22);
			this.menuTex.Text = "Texture";
			// 
			// menuAttach
			// 
			this.menuAttach.Name = "menuAttach";
			this.menuAttach.Size = new System.Drawing.Size(108, 22);
			this.menuAttach.Text = "Attach";
			this.menuAttach.Click += new System.EventHandler(this.menuAttachTex_Click);
			// 
			// menuDetach
			// 
			this.menuDetach.Name = "menuDetach";
			this.menuDetach.Size = new System.Drawing.Size(108, 22);
			this.menuDetach.Text = "Detach";
			this.menuDetach.Click += new System.EventHandler(this.menuDetachTex_Click);
			// 
			// ToolStripMenuItem13
			// 
			this.ToolStripMenuItem13.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuAttachNormMap,
            this.menuDetachNormMap});
			this.ToolStripMenuItem13.Name = "ToolStripMenuItem13";
			this.ToolStripMenuItem13.Size = new System.Drawing.Size(156, 22);
			this.ToolStripMenuItem13.Text = "Normal Map";
			// 
			// menuAttachNormMap
			// 
			this.menuAttachNormMap.Name = "menuAttachNormMap";
			this.menuAttachNormMap.Size = new System.Drawing.Size(108, 22);
			this.menuAttachNormMap.Text = "Attach";
			this.menuAttachNormMap.Click += new System.EventHandler(this.menuAttachNormMap_Click);
			// 
			// menuDetachNormMap
			// 
			this.menuDetachNormMap.Name = "menuDetachNormMap";
			this.menuDetachNormMap.Size = new System.Drawing.Size(108, 22);
			this.menuDetachNormMap.Text = "Detach";
			this.menuDetachNormMap.Click += new System.EventHandler(this.menuDetachNormMap_Click);
			// 
			// ToolStripMenuItem4
			// 
			this.ToolStripMenuItem4.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemBGcolor,
            this.m_ToolStripMenuItemUseMC,
            this.m_ToolStripMenuItemMaterialColor,
            this.ToolStripMenuItemFGFixed,
            this.ToolStripMenuItemFGMovable,
            this.ToolStripMenuItem8,
            this.ToolStripMenuItem9,
            this.ToolStripMenuItem12,
            this.menuDXSettings,
            this.menu_useunitsdlg,
            this.menu_systemoptions});
			this.ToolStripMenuItem4.Name = "ToolStripMenuItem4";
			this.ToolStripMenuItem4.Size = new System.Drawing.Size(32, 19);
			this.ToolStripMenuItem4.Text = "&Options";
			// 
			// ToolStripMenuItemBGcolor
			// 
			this.ToolStripMenuItemBGcolor.Name = "ToolStripMenuItemBGcolor";
			this.ToolStripMenuItemBGcolor.Size = new System.Drawing.Size(183, 22);
			this.ToolStripMenuItemBGcolor.Text = "&Background color...";
			this.ToolStripMenuItemBGcolor.Click += new System.EventHandler(this.ToolStripMenuItemBGcolor_Click);
			// 
			// m_ToolStripMenuItemUseMC
			// 
			this.m_ToolStripMenuItemUseMC.Checked = true;
			this.m_ToolStripMenuItemUseMC.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_ToolStripMenuItemUseMC.Name = "m_ToolStripMenuItemUseMC";
			this.m_ToolStripMenuItemUseMC.Size = new System.Drawing.Size(183, 22);
			this.m_ToolStripMenuItemUseMC.Text = "Use Material color";
			this.m_ToolStripMenuItemUseMC.Click += new System.EventHandler(this.m_ToolStripMenuItemUseMC_Click);
			// 
			// m_ToolStripMenuItemMaterialColor
			// 
			this.m_ToolStripMenuItemMaterialColor.Name = "m_ToolStripMenuItemMaterialColor";
			this.m_ToolStripMenuItemMaterialColor.Size = new System.Drawing.Size(183, 22);
			this.m_ToolStripMenuItemMaterialColor.Text = "Material Color...";
			this.m_ToolStripMenuItemMaterialColor.Click += new System.EventHandler(this.m_ToolStripMenuItemMaterialColor_Click);
			// 
			// ToolStripMenuItemFGFixed
			// 
			this.ToolStripMenuItemFGFixed.Name = "ToolStripMenuItemFGFixed";
			this.ToolStripMenuItemFGFixed.Size = new System.Drawing.Size(183, 22);
			this.ToolStripMenuItemFGFixed.Text = "&Fixed mesh color ...";
			this.ToolStripMenuItemFGFixed.Click += new System.EventHandler(this.menuFGFixed_Click);
			// 
			// ToolStripMenuItemFGMovable
			// 
			this.ToolStripMenuItemFGMovable.Name = "ToolStripMenuItemFGMovable";
			this.ToolStripMenuItemFGMovable.Size = new System.Drawing.Size(183, 22);
			this.ToolStripMenuItemFGMovable.Text = "&Movable mesh color ...";
			this.ToolStripMenuItemFGMovable.Click += new System.EventHandler(this.menuFGMovable_Click);
			// 
			// ToolStripMenuItem8
			// 
			this.ToolStripMenuItem8.Name = "ToolStripMenuItem8";
			this.ToolStripMenuItem8.Size = new System.Drawing.Size(183, 22);
			this.ToolStripMenuItem8.Text = "&Multiresolution mode";
			this.ToolStripMenuItem8.Click += new System.EventHandler(this.ToolStripMenuItem8_Click);
			// 
			// ToolStripMenuItem9
			// 
			this.ToolStripMenuItem9.Name = "ToolStripMenuItem9";
			this.ToolStripMenuItem9.Size = new System.Drawing.Size(183, 22);
			this.ToolStripMenuItem9.Text = "Light ...";
			this.ToolStripMenuItem9.Click += new System.EventHandler(this.ToolStripMenuItem9_Click);
			// 
			// ToolStripMenuItem12
			// 
			this.ToolStripMenuItem12.Name = "ToolStripMenuItem12";
			this.ToolStripMenuItem12.Size = new System.Drawing.Size(183, 22);
			this.ToolStripMenuItem12.Text = "Point..";
			this.ToolStripMenuItem12.Click += new System.EventHandler(this.ToolStripMenuItem12_Click);
			// 
			// menuDXSettings
			// 
			this.menuDXSettings.Name = "menuDXSettings";
			this.menuDXSettings.Size = new System.Drawing.Size(183, 22);
			this.menuDXSettings.Text = "DX Settings";
			this.menuDXSettings.Click += new System.EventHandler(this.menuDXSettings_Click);
			// 
			// menu_useunitsdlg
			// 
			this.menu_useunitsdlg.Checked = true;
			this.menu_useunitsdlg.CheckState = System.Windows.Forms.CheckState.Checked;
			this.menu_useunitsdlg.Name = "menu_useunitsdlg";
			this.menu_useunitsdlg.Size = new System.Drawing.Size(183, 22);
			this.menu_useunitsdlg.Text = "Use units conversion";
			this.menu_useunitsdlg.Click += new System.EventHandler(this.menu_useunitsdlg_Click);
			// 
			// menu_systemoptions
			// 
			this.menu_systemoptions.Name = "menu_systemoptions";
			this.menu_systemoptions.Size = new System.Drawing.Size(183, 22);
			this.menu_systemoptions.Text = "System Options...";
			this.menu_systemoptions.Click += new System.EventHandler(this.menu_systemoptions_Click);
			// 
			// ToolStripMenuItem10
			// 
			this.ToolStripMenuItem10.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_miAbout});
			this.ToolStripMenuItem10.Name = "ToolStripMenuItem10";
			this.ToolStripMenuItem10.Size = new System.Drawing.Size(32, 19);
			this.ToolStripMenuItem10.Text = "&Help";
			// 
			// m_miAbout
			// 
			this.m_miAbout.Name = "m_miAbout";
			this.m_miAbout.Size = new System.Drawing.Size(152, 22);
			this.m_miAbout.Text = "&About RalvivikEdit";
			this.m_miAbout.Click += new System.EventHandler(this.m_miAbout_Click);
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
			// imageDraw
			// 
			this.imageDraw.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageDraw.ImageStream")));
			this.imageDraw.TransparentColor = System.Drawing.Color.Transparent;
			this.imageDraw.Images.SetKeyName(0, "box.gif");
			// 
			// DxEditControl
			// 
			this.AllowDrop = true;
			this.Controls.Add(this.toolStripContainer1);
			this.Size = new System.Drawing.Size(792, 557);
			this.Text = "DxEditControl";
			this.Layout += new System.Windows.Forms.LayoutEventHandler(this.DxEditControl_Layout);
			this.toolStripContainer1.ContentPanel.ResumeLayout(false);
			this.toolStripContainer1.ResumeLayout(false);
			this.toolStripContainer1.PerformLayout();
			this.m_mainMenu.ResumeLayout(false);
			this.m_mainMenu.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region "Box Toolbar"
		public void AddBoxToolbar (System.Windows.Forms.ToolStripPanel bar)
		{
			ts_subset = new ToolStrip();
			ts_subset.Dock = DockStyle.Top;
			ts_subset.Location = new System.Drawing.Point (0, 0);
			ts_subset.ImageList = imageDraw;
			ts_subset.Name = "Draw";
			ts_subset.TabIndex = 0;
			ts_subset.TabStop = false;

			bar.Controls.Add (ts_subset);

			ToolStripButton btn = new ToolStripButton();
			btn.ImageIndex = 0;
			btn.ToolTipText = "Subset";
			btn.Click += new System.EventHandler(AddBoxHandler);
			ts_subset.Items.Add(btn);
		}

		public void AddBoxHandler(object ob, System.EventArgs ev)
		{
			ToolStripButton btn = (ToolStripButton)ob;
			btn.Checked = !btn.Checked;
			b_inDraw = btn.Checked;
			if(!b_inDraw)
				m_rect = null;
		}
		#endregion

		private void MouseEvt (object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(!b_inDraw && this.m_dxCtrl != null)
			{
				this.m_dxCtrl.MouseEvt (e);
				return;
			}
			
			if(e.Button == MouseButtons.Left)
			{
				if( m_rect == null)
				{
					m_rect = new ToolRect();
					m_rect.OnDragStart(m_dxCtrl, e);
					return;
				}
				m_rect.OnMouseMove(m_dxCtrl, e);
			}
		}

		#region "Matrix conversion"
		static private float getfloat (ref int i, string src)
		{
			int j = i+1;
			i = src.IndexOf (' ', j);
			if (i < 0)
				throw new Exception();
			return float.Parse (src.Substring (j, i-j).Trim());
		}

		static private Microsoft.DirectX.Matrix ParseMatrix (string src)
		{
			int i = -1;
			try
			{
				Microsoft.DirectX.Matrix res;
				res.M11 = getfloat (ref i, src);
				res.M12 = getfloat (ref i, src);
				res.M13 = getfloat (ref i, src);
				res.M14 = getfloat (ref i, src);
				res.M21 = getfloat (ref i, src);
				res.M22 = getfloat (ref i, src);
				res.M23 = getfloat (ref i, src);
				res.M24 = getfloat (ref i, src);
				res.M31 = getfloat (ref i, src);
				res.M32 = getfloat (ref i, src);
				res.M33 = getfloat (ref i, src);
				res.M34 = getfloat (ref i, src);
				res.M41 = getfloat (ref i, src);
				res.M42 = getfloat (ref i, src);
				res.M43 = getfloat (ref i, src);
				res.M44 = getfloat (ref i, src+" ");
				return res;
			}
			catch (Exception e)
			{
				melvania.lib.Gen.LogWin.TraceError (e);
				return Microsoft.DirectX.Matrix.Identity;
			}
		}
		#endregion

		public void setfiles (string[] names, bool bdxflines)
		{
			clearobjects();
			addfiles (names, bdxflines);
			if(names != null && names.Length != 0 && !(names[0].ToLower().EndsWith(".sc")))
				DoInitCameras();

			this.m_dxCtrl.Scene.Camera.ParkCenter(false);
		}

		public void addfiles (string[] names, bool bdxflines)
		{
			if (names.Length <= 0)
				return;

			bool reinitbound = (m_dxCtrl.Mode == melvania.dx.DxControl.EMode.Undef);

			Cursor oldc = this.Cursor;

			this.Cursor = Cursors.WaitCursor;
			try
			{
				foreach (string f1 in names)
				{
					scale = 1.0f;

					if(menu_useunitsdlg.Checked && Path.GetExtension(f1.ToLower()) != ".sc")
					{
						melvania.dx.DxControl.UnitsDlg units = new melvania.dx.DxControl.UnitsDlg (f1);
						units.ShowDialog();
						this.Cursor = Cursors.WaitCursor;
						scale = UNITSHelper.GetUnitValue((melvania.dx.DxControl.UNITS)units.use_units, 1);
					}
					else 
						reinitbound = false;

					AddMesh (f1, Microsoft.DirectX.Matrix.Identity, bdxflines);
				}
				UpdateMenu();

				if(reinitbound)
					DoInitCameras();

				m_dxCtrl.ForceUpdate();
				Application.DoEvents();
			}
			catch (Exception ee)
			{
				MessageBox.Show (this, ee.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				this.Cursor = oldc;
			}
		}

		private void failopen (string name)
		{
			MessageBox.Show (this, string.Format ("Can't open file: {0}", name), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public void AddJpeg (string name)
		{
			if(m_dxCtrl.Scene.Renderer.DeviceCaps.VertexShaderVersion >= new Version (1,1))
			{				
				try
				{
					melvania.dx.DxProvider.EnvSphere env = new melvania.dx.DxProvider.EnvSphere(name);
					m_dxCtrl.DXObjects.Add (env);
					m_dxCtrl.Mode = melvania.dx.DxControl.EMode.ModeSpherical;
					imgname = name;
				}
				catch (Exception)
				{
					failopen (name);
				}
			}
			else
				MessageBox.Show (this, "This video card has no vertex shaders support!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public bool AddMesh (string fn, Microsoft.DirectX.Matrix world, bool bdxflines)
		{
			try 
			{
				if(m_prv == null)
				{
					m_prv = new melvania.dx.DxMeshProvider.MeshProvider(m_dxCtrl);
					melvania.dx.DxControl.ucMarkers3d ctrl =  m_dxCtrl.DockingManager.GetToolWindow("Markers") as melvania.dx.DxControl.ucMarkers3d;
					ctrl.MergeHandler = new melvania.lib.Interfaces.GeneralStringHandler(this.MergeHandler);
				}

				m_dxCtrl.DXObjects.Remove (m_prv);
				m_dxCtrl.DXObjects.Add (m_prv);

				melvania.dx.DxMeshProvider.MI_WMColored DO = null;
				
				string lfn = fn.ToLower();
				string name = fn;
				foreach(string k in this.MeshProvider.MeshKeys)
					if(k.ToLower() == lfn)
					{
						// make an uniq name
						name = MeshProvider.UniqKey(name);
						break;
					}

				switch (Path.GetExtension(lfn).TrimStart(new char[]{'.'}))
				{
					case "sc":
					{
						ScenePreferences cp = new ScenePreferences (fn);
						cp.Load();
						var Pre = cp.Pre;
						string[] names = Pre.SubSections.AllSections;
						for (int i = 0; i < names.Length; i++)
						{
							string subSectName = names[i];
							var ps = Pre.GetSection(subSectName);
							if (ps.Has("WM") && ps.Has("PtFilePath"))
							{
								string meshfile = ps.GetString("PtFilePath");
								meshfile = Path.GetFileName(meshfile);
								meshfile = Path.Combine(Path.GetDirectoryName(fn), meshfile);
								if(!File.Exists(meshfile))
									meshfile = FOpen(false);
								var wm = ParseMatrix (ps.GetString("WM"));
								scale = ps.Has("scale") ? (float)ps.GetDouble("scale") : 0;
								AddMesh (meshfile, wm, bdxflines);
							}
							else if (ps.Name == "DxCamera")
							{
								this.m_dxCtrl.Scene.SyncUp (Pre);
								this.m_dxCtrl.UpdatePropertyPages();
							}
						}
					}
					break;
					case "pld":
						PointCloudPLD pcld = new PointCloudPLD(fn);
						pcld.Host = this.m_dxCtrl;
						DO = new DXObjectVisitorI (pcld, name, melvania.lib.GUIInterfaces.MeshStatus.Fixed, true, DXUtils.Matrix2CTrans (world), m_fgColorFixed);
						break;
					case "mesh":
					case "msh":
					case "x":
					case "stl":
						DO = new MMI (new CreateMeshHandler (this.CreateMeshHandler), name, melvania.lib.GUIInterfaces.MeshStatus.Fixed, true, Matr.Identity, m_fgColorFixed);
						break;
					default:
					{
						if(bdxflines && Path.GetExtension(lfn) == ".dxf")
						{
							gLines.FromDxfR12(m_dxCtrl, fn, scale);

							if(m_dxCtrl.Mode == melvania.dx.DxControl.EMode.Undef)
								m_dxCtrl.Mode = melvania.dx.DxControl.EMode.ModeExamine;
							m_dxCtrl.SetSceneChanged();
							return true;
						}
						//
						// The scale definition
						//
						if(scale == 0)
							scale = 1.0f;

						if (isimage (fn))
						{
							melvania.dx.DxProvider.EnvSphere envs = new melvania.dx.DxProvider.EnvSphere(fn);
							DO =  new DXObjectVisitorI (envs, name, melvania.lib.GUIInterfaces.MeshStatus.Fixed, true, DXUtils.Matrix2CTrans (world), m_fgColorFixed);
							m_dxCtrl.Mode = melvania.dx.DxControl.EMode.ModeSpherical;
						}
						else
						{
							IVertexEnumerator ied = melvania.DxExport.Ver3AEnum.CreateInstance(fn, PtbExporter.FormatFromFileName(fn), scale, MAXNPOINTS);

							DXCSettingsPage optp = null;
							if(m_dxCtrl.DockingManager != null)
							{
								optp = m_dxCtrl.DockingManager.GetToolWindow("Settings") as DXCSettingsPage;
								if(optp != null)
								{
									ied = new Vert3EnumP(ied, norlania.lib.math.InvDouble.Parse(optp.comboBoxPercent.Text));
									optp.PToSow =new melvania.dx.DxControl.PercentToShow(cs_PToSow);
								}

							}
							
							ied = new Ver3AEnumBBoxFiltered(ied);

							PointCloud pc = new PointCloud();
							
							pc.VertexEnum = ied;
							
							DO =  new DXObjectVisitorI (pc, name, melvania.lib.GUIInterfaces.MeshStatus.Fixed, true, DXUtils.Matrix2CTrans (world), m_fgColorFixed);
						}
					}
					break;
				}

				if(DO != null)
				{
					DO.WM = world;
					DO.Name = fn;
					DO.OnDxColorChanged += new OnDxColorChangedHandler(this.OnColorChanged);
					this.MeshProvider.AddMMI(DO);

					if(m_dxCtrl.Mode == EMode.Undef)
						m_dxCtrl.Mode = melvania.dx.DxControl.EMode.ModeExamine;
					m_dxCtrl.SetSceneChanged();
				}
			}
			catch (Exception e)
			{
				failopen (fn + "\r\n" + e.Message);
				return false;
			}
			return true;
		}

		public void cs_PToSow(double  v)
		{
			bool bset = false;
			foreach(melvania.dx.DxControl.IDXObject ob in this.m_dxCtrl.DXObjects)
				if(ob is MeshProvider)
				{
					melvania.dx.DxMeshProvider.MeshProvider prv = ob as melvania.dx.DxMeshProvider.MeshProvider;
					foreach(string key in prv.MeshKeys)
					{
						melvania.dx.DxMeshProvider.MI_WMColored mmi = prv.GetMMI(key);
						if(mmi is DXObjectVisitorI)
						{
							PointCloud pc = (mmi as DXObjectVisitorI).Instance as PointCloud;
							if(pc != null && pc.VertexEnum is Ver3AEnumBBoxFiltered)
							{
								Ver3AEnumBBoxFiltered ied = pc.VertexEnum as Ver3AEnumBBoxFiltered;
								if(ied.Iterator is melvania.DxExport.Vert3EnumP)
								{
									(ied.Iterator as melvania.DxExport.Vert3EnumP).Percent = v;
									ied.Init();
									pc.VertexEnum = ied;
									bset = true;
								}
							}
						}
					}
				}
			m_dxCtrl.Scene.SceneChanged = bset;
		}

		public bool AddMesh (IVertexEnumerator iv)
		{
			try 
			{
				if(m_prv == null)
				{
					m_prv = new melvania.dx.DxMeshProvider.MeshProvider(m_dxCtrl);
					melvania.dx.DxControl.ucMarkers3d ctrl =  m_dxCtrl.DockingManager.GetToolWindow("Markers") as melvania.dx.DxControl.ucMarkers3d;
					ctrl.MergeHandler = new melvania.lib.Interfaces.GeneralStringHandler(this.MergeHandler);
				}

				m_dxCtrl.DXObjects.Remove (m_prv);
				m_dxCtrl.DXObjects.Add (m_prv);

				melvania.dx.DxMeshProvider.MI_WMColored DO = null;

				string name = MeshProvider.UniqKey("");

				iv = new Ver3AEnumBBoxFiltered(iv);

				PointCloud pc = new PointCloud();
							
				pc.VertexEnum = iv;
							
				DO =  new DXObjectVisitorI (pc, name, melvania.lib.GUIInterfaces.MeshStatus.Fixed, true, DXUtils.Matrix2CTrans (Microsoft.DirectX.Matrix.Identity), m_fgColorFixed);
				if(DO != null)
				{
					DO.OnDxColorChanged += new OnDxColorChangedHandler(this.OnColorChanged);
					this.MeshProvider.AddMMI(DO);

					if(m_dxCtrl.Mode == EMode.Undef)
						m_dxCtrl.Mode = melvania.dx.DxControl.EMode.ModeExamine;
					m_dxCtrl.SetSceneChanged();
				}
			}
			catch (Exception e)
			{
				failopen ("dynamic\r\n" + e.Message);
				return false;
			}
			return true;
		}

		private void UpdateMenu()
		{
			string[] keys = (this.MeshProvider != null) ? this.MeshProvider.MeshKeys : null;
			if((keys == null || keys.Length <= 0) && this.imgname != null)
				keys = new string[]{this.imgname};

			this.ToolStripMenuItemOpened.DropDownItems.Clear();
			this.ToolStripMenuItemOpened.Visible = keys != null;

			menu_addmesh.Enabled = true;

			melvania.dx.DxControl.ucMarkers3d ctrl =  m_dxCtrl.DockingManager.GetToolWindow("Markers") as melvania.dx.DxControl.ucMarkers3d;
			ctrl.m_Clouds.Items.Clear();
			foreach(string key in keys)
			{
				ToolStripMenuItem item1 = new ToolStripMenuItem(key);

				this.ToolStripMenuItemOpened.DropDownItems.Add(item1);
				ctrl.m_Clouds.Items.Add(key);

				melvania.dx.DxMeshProvider.MI_WMColored mi = MeshProvider.GetMMI(key);
				IPointCloud pc =  mi.Instance as IPointCloud;

				ToolStripMenuItem item;
				if(pc != null)
				{ 
					item = new ToolStripMenuItem("Number of points = " + pc.VertexEnum.Count);
					item1.DropDownItems.Add(item);
				}

				item = new ToolStripMenuItem("Visible", null, new EventHandler(this.OnMeshVisibleClick));
				item.Checked = m_prv.GetMMI(key).IsVisible;
				item1.DropDownItems.Add(item);
				
				item = new ToolStripMenuItem("Movable", null, new EventHandler(this.OnMeshMovableClick));
				item.Checked = m_prv.GetMMI(key).IsMovable;
				item1.DropDownItems.Add(item);

				item = new ToolStripMenuItem("Color", null, new EventHandler(this.OnMeshColorClick));
				item1.DropDownItems.Add(item);

				item = new ToolStripMenuItem("Export position", null, new EventHandler(OnMeshExportClick));
				item1.DropDownItems.Add(item);

				item = new ToolStripMenuItem("Close", null, new EventHandler(this.OnMeshCloseClick));
				item1.DropDownItems.Add(item);
			}

			this.m_itemBBoxShow.Enabled = menu_addmesh.Enabled;
		}

		/*##########################################################################
				Misc
		##########################################################################*/
		
		protected void OnMeshVisibleClick (object sender, EventArgs args)
		{
			ToolStripMenuItem send = sender as ToolStripMenuItem;
			send.Checked = !send.Checked;

			ToolStripMenuItem parent = (ToolStripMenuItem)send.OwnerItem;
			m_prv.GetMMI(parent.Text).IsVisible = send.Checked;

			m_dxCtrl.SetSceneChanged();
		}

		protected void OnMeshColorClick (object sender, EventArgs args)
		{
			ToolStripMenuItem send = sender as ToolStripMenuItem;
			ToolStripMenuItem parent = (ToolStripMenuItem)send.OwnerItem;
			String key = parent.Text;
			Color c = m_AssocColors.ContainsKey(key) ? (Color)m_AssocColors[key] : m_fgColorFixed ;
			c = this.GetColor(c);
			if(!c.IsEmpty)
			{
				m_AssocColors[key] = c;
				m_prv.GetMMI(key).DxColor = c;
			}
		}

		protected void OnMeshCloseClick (object sender, EventArgs args)
		{
			ToolStripMenuItem send = sender as ToolStripMenuItem;

			ToolStripMenuItem parent = (ToolStripMenuItem)send.OwnerItem;			
			m_prv.UserMeshRemove(parent.Text);
			this.UpdateMenu();
		}
		
		protected void OnMeshExportClick (object sender, EventArgs args)
		{
			ToolStripMenuItem send = sender as ToolStripMenuItem;

			ToolStripMenuItem parent = (ToolStripMenuItem)send.OwnerItem;
			String key = parent.Text;
			var mi = m_prv.GetMMI(key);
			var wm = mi.WM;
			var meshPath = mi.Name;
			String fn = melvania.lib.Winc.Shell.ChooseFileForSave("Choose file", "Scene files(*.sc)|*.sc", (String)null);
			if (fn != null)
			{
				ScenePreferences cp = new ScenePreferences(fn);
				var Pre = cp.Pre;
				var pDxScene = Pre.GetSection("DxScene");
				pDxScene.Set("WM", wm.M11 + " " + wm.M12 + " " + wm.M13 + " " + wm.M14 + " "
				                 + wm.M21 + " " + wm.M22 + " " + wm.M23 + " " + wm.M24 + " "
				                 + wm.M31 + " " + wm.M32 + " " + wm.M33 + " " + wm.M34 + " "
				                 + wm.M41 + " " + wm.M42 + " " + wm.M43 + " " + wm.M44);
				pDxScene.Set("PtFilePath", meshPath);
				Pre.SubSections.NAdd("DxCamera", null);
				this.m_dxCtrl.Scene.SyncDown (Pre);
				cp.Save();
			}
		}

		protected void OnMeshMovableClick (object sender, EventArgs args)
		{
			ToolStripMenuItem send = sender as ToolStripMenuItem;

			ToolStripMenuItem parent = (ToolStripMenuItem)send.OwnerItem;
			send.Checked = !send.Checked;

			if(send.Checked)
			{
				foreach(String k in MeshProvider.MeshKeys)
				{
					melvania.dx.DxMeshProvider.MI_WMColored m = m_prv.GetMMI(k);
					if(k != parent.Text)
					{
						if(m.IsMovable)
						{						
								m.IsMovable = false;
							if(m_AssocColors.ContainsKey(k))
								m.DxColor = (Color)m_AssocColors[k];
							else
								m.DxColor = m_fgColorFixed;
						}	
					}
					else if(!m.IsMovable) 
					{
						m.IsMovable = true;
						m.DxColor = m_fgColorMovable;
					}
				}
				ThisTarget = ETarget.TargetMesh;
			}
			else
			{
				melvania.dx.DxMeshProvider.MI_WMColored m = m_prv.GetMMI(parent.Text);
				m.IsMovable = false;
				m.DxColor = m_fgColorFixed;
				ThisTarget = ETarget.TargetCamera;
			}
			m_dxCtrl.SetSceneChanged();
		}

		protected void OnColorChanged (melvania.dx.DxMeshProvider.MI_WMColored mi)
		{ 
			m_dxCtrl.SetSceneChanged();			
		}
		
		public melvania.dx.DxMeshProvider.BsMesh CreateMeshHandler (melvania.dx.DxMeshProvider.MMI mi)
		{
			string sfn = mi.Key;
			if(!File.Exists(sfn))
			{
				int nlen = sfn.LastIndexOf ("_");
				sfn = sfn.Substring (0, nlen);
			}

			return MeshProvider.initMeshData (sfn, mi.IsMovable ? m_fgColorMovable : m_fgColorFixed);
		}

		private void SetActiveMode (System.Windows.Forms.ToolBarButton btn)
		{
			if ((Object)m_actshowtype != (Object)btn)
			{
				m_actshowtype.Pushed = false;
				m_actshowtype = btn;
				btn.Pushed = true;
			}
		}
		
		private string FOpen(bool img)
		{
			System.Windows.Forms.OpenFileDialog openFileDialog1 = new OpenFileDialog();

			openFileDialog1.Filter = "Binary PTS (*.ptb)|*.ptb"
										+ "|Direct X Mesh Files (*.x)|*.x"
										+ "|Multi resolution Mesh Files (*.mesh)|*.mesh"
										+ "|Mensi text 3D (*.mns)|*.mns"
										+ "|XYZ Points (*.xyz)|*.xyz"
										+ "|XYZ RGB Points (*.xya)|*.xya"
										+ "|GeoMagic Points (*.vx)|*.vx"
										+ "|AutoCAD Polylines (*.dxf)|*.dxf"
										+ "|Mesh Files (*.msh)|*.msh"
										+ "|Cyra Points (*.pts)|*.pts"
										+ "|PTX file (*.ptx)|*.ptx"
										+ "|Separated PTX file (*.sptx)|*.sptx"
										+ "|Binary PTX file (*.btx)|*.btx"
										+ "|Polyworks image file (*.piff)|*.piff"
										+ "|LOD Points (*.pld)|*.pld"
										+ "|Scene files (*.sc)|*.sc";

			if(img)
				openFileDialog1.Filter += "|Image files (*.bmp, *.jpg, *.png, )|*.bmp; *.jpg; *.png";

			openFileDialog1.Filter += "|All Files (*.*)|*.*";

			openFileDialog1.DefaultExt = ".msh";
			openFileDialog1.CheckFileExists =true;
			openFileDialog1.CheckPathExists =true;

			System.Windows.Forms.DialogResult dlgRet = openFileDialog1.ShowDialog();
			if (System.Windows.Forms.DialogResult.OK != dlgRet)
				return null;
			return openFileDialog1.FileName;
		}

		public void DoInitCameras ()
		{
			if (m_dxCtrl.Scene != null)
			{
				foreach (melvania.dx.DxControl.Camera cam in m_dxCtrl.Scene.Cameras)
				{
					if (cam.Active)
						cam.Park (m_dxCtrl.DXObjects, melvania.dx.DxControl.ECameraPosition.PositionFar, m_dxCtrl.Mode != melvania.dx.DxControl.EMode.ModeExamine);
					else
						cam.Park (m_dxCtrl.DXObjects, melvania.dx.DxControl.ECameraPosition.PositionUp, false);
				}
			}
			m_dxCtrl.SetSceneChanged();
		}

		private void menu_addmesh_Click(object sender, System.EventArgs e)
		{
			string fn = this.FOpen(false);
			if(fn != null)
			{
				string[] sa = new string[]{fn};
				addfiles (sa, false);
			}
		}

		private void menu_setmesh_Click(object sender, System.EventArgs e)
		{
			string fn = this.FOpen(true);
			if(fn != null)
			{
				this.clearobjects();
				string[] sa = new string[]{fn};
				addfiles(sa, false);
			}
		}

		private void clearobjects()
		{
			if(this.MeshProvider != null)
				this.MeshProvider.ClearMeshs();

			foreach (melvania.dx.DxControl.IDXObject ob in m_dxCtrl.DXObjects)
				ob.OnDelete();

			ArrayList coll = new ArrayList (m_dxCtrl.DXObjects);
			foreach (object ob in coll)
			{
				if (ob is melvania.dx.DxControl.MarkerGrip) continue;
				m_dxCtrl.DXObjects.Remove (ob);
			}

			this.m_BBox = null;
			this.ResetBoundBoxToolbar();
			this.m_BBoxMode = EBBoxSelectionMode.None;

			this.m_thisTarget = ETarget.TargetCamera;
			this.imgname = null;
			m_dxCtrl.Mode = melvania.dx.DxControl.EMode.Undef; 
		}

		/*
				Colors
		*/

		Color GetColor (Color c)
		{
			ColorDialog dlgColor = new ColorDialog();
			dlgColor.Color = c;
			dlgColor.FullOpen = true;
			if (dlgColor.ShowDialog() != DialogResult.OK)
				return Color.Empty;
			return dlgColor.Color;
		}

		public void ToolStripMenuItemBGcolor_Click (object sender, System.EventArgs e)
		{
			Color c = GetColor(m_dxCtrl.BackColor);
			if (!c.IsEmpty)
			{
				m_dxCtrl.BackColor = c;
				m_dxCtrl.SetSceneChanged();
			}
		}

		public void menuFGFixed_Click (object sender, System.EventArgs e)
		{
			Color c = GetColor(m_fgColorFixed);
			if (!c.IsEmpty)
			{
				m_fgColorFixed = c;
				if (m_dxCtrl.Scene != null)	
					m_dxCtrl.SetSceneChanged();
			}
		}

		public void menuFGMovable_Click (object sender, System.EventArgs e)
		{
			Color c = GetColor(m_fgColorMovable);
			if (!c.IsEmpty)
				m_fgColorMovable = c;
		}

		public void m_ToolStripMenuItemUseMC_Click (object sender, System.EventArgs e)
		{
			m_ToolStripMenuItemUseMC.Checked = !m_ToolStripMenuItemUseMC.Checked;
			if (m_dxCtrl.Scene != null)
			{
				if (m_prv != null)
					((melvania.dx.DxControl.IDXObject)m_prv).MaterialColor = MaterialColor;
				m_dxCtrl.SetSceneChanged();
			}
		}

		public void m_ToolStripMenuItemMaterialColor_Click (object sender, System.EventArgs e)
		{
			Color c = GetColor(m_fgColorMaterial);
			if (!c.IsEmpty)
			{
				m_fgColorMaterial = c;
				if (m_dxCtrl.Scene != null)
				{
					if (m_prv != null)
						m_prv.MaterialColor = MaterialColor;
					m_dxCtrl.SetSceneChanged();
				}
			}
		}

		public void ToolStripMenuItem8_Click (object sender, System.EventArgs e)
		{
			ToolStripMenuItem8.Checked = !ToolStripMenuItem8.Checked;
			if (m_dxCtrl.Scene != null && MeshProvider != null)
			{
				Cursor oldc = this.Cursor;
				this.Cursor = Cursors.WaitCursor;
				if (ToolStripMenuItem8.Checked)
					MeshProvider.SetMultiRes();
				else
					MeshProvider.SetOneRes();
				this.Cursor = oldc;
			}
		}

		protected override void  OnMouseWheel(MouseEventArgs e)
		{
			double factor = e.Delta > 0 ? 2.0 : 0.5;	
			if (m_dxCtrl.Scene != null && ToolStripMenuItem8.Checked && MeshProvider != null)
				MeshProvider.ApplyProgressiveFactor(factor);
		}

		public bool HasPts()
		{
			foreach(melvania.dx.DxMeshProvider.MI_WMColored mi in PrvDXObs())
				if(mi.Instance is IPointCloud)
					return true;
			return false;
		}

		public bool HasPtsWa()
		{
			foreach(melvania.dx.DxMeshProvider.MI_WMColored mi in PrvDXObs())
				if(mi.Instance is IPointCloud && (mi.Instance as IPointCloud).VertexEnum.HasA)
					return true;
			return false;
		}

		public IPointCloud FirstPtsWa()
		{
			foreach(melvania.dx.DxMeshProvider.MI_WMColored mi in PrvDXObs())
				if(mi.Instance is IPointCloud && (mi.Instance as IPointCloud).VertexEnum.HasA)
					return (mi.Instance as IPointCloud );
			return null;
		}

		public melvania.dx.DxMeshProvider.MI_WMColored FirstPtsWaEx()
		{
			foreach(melvania.dx.DxMeshProvider.MI_WMColored mi in PrvDXObs())
				if(mi.Instance is IPointCloud && (mi.Instance as IPointCloud).VertexEnum.HasA)
					return mi;
			return null;
		}

		public void m_miSavepts_Click(object sender, System.EventArgs e)
		{
			if(!HasPts())
				return;
			try
			{
				PtsExportFormat format = PtsExportFormat.UNKNOWN;
				string fn = PtbExporter.ChooseOutputFile("", ref format);
				if(fn != null)
					PtbExporter.Export((IVertexEnumerator)this, fn);
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, ex.Message, "error");
			}
		}
		
		/*##########################################################################
				Drag & drop stuff
		##########################################################################*/

		public void OnDragEnter(object sender, DragEventArgs e)
		{
			// Is Data of the met format available?
			e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
		}

		protected void OnDragDrop(object sender, DragEventArgs e)
		{
			// Extract Data
			string[] sa = e.Data.GetData (DataFormats.FileDrop) as string[];
			if (sa != null)
			{
				if (sa.Length > 0)
				{
					this.addfiles(sa, false);

					System.Windows.Forms.TabPage tp = this.Parent as System.Windows.Forms.TabPage;
					if(tp != null)
						if(tp.Text == null || tp.Text == "")
							tp.Text = sa[0];

					DoInitCameras();
					m_dxCtrl.Scene.Camera.ParkCenter (false);
				}
			}
		}
		public void MergeHandler(string _sBase)
		{
			try
			{
				melvania.dx.DxControl.ucMarkers3d ctrl =  m_dxCtrl.DockingManager.GetToolWindow("Markers") as melvania.dx.DxControl.ucMarkers3d;
				System.Collections.Hashtable trans = melvania.DxExport.Trans.Transform.FindTrans(ctrl.Markers, _sBase);
				if(trans != null)
				{
					foreach(object viewer in this.Markers3D.Markers.Viewers)
					{
						if(viewer is melvania.dx.DxControl.ucMarkers3d)
						{
							melvania.dx.DxControl.ucMarkers3d _ctrl = viewer as melvania.dx.DxControl.ucMarkers3d;
							melvania.dx.DxControl.DXControl dx_ctrl = _ctrl.DX; 

							foreach(object o in dx_ctrl.DXObjects)
								if(o is MeshProvider)
								{
									MeshProvider prv12 = o as MeshProvider;
									foreach(string key in prv12.MeshKeys)
									{
										MI_WMColored mi = prv12.GetMMI(key);
										if(trans.ContainsKey(key))
										{
											Matr m = (Matr)trans[key];
											mi.WM =ToDX(m);
										}
									}
								}

							dx_ctrl.SetSceneChanged();
						}
					}
					MessageBox.Show("Done");
				}
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		public void LoadToolBarPosition()
		{
			LoadToolBarPosition(toolStripContainer1);
		}
		public void LoadToolBarPosition(System.Windows.Forms.ToolStripContainer rb)
		{
			try
			{
				m_ToolStripPanelFile = Path.Combine(melvania.lib.Winc.Preferences.ApplicationDirectory, "Rebar.xml");
				if(File.Exists(m_ToolStripPanelFile))
				{
					try
					{
						rb.ContentPanel.SuspendLayout();
						rb.TopToolStripPanel.SuspendLayout();
						rb.BottomToolStripPanel.SuspendLayout();
						rb.LeftToolStripPanel.SuspendLayout();
						rb.RightToolStripPanel.SuspendLayout();
						rb.SuspendLayout();

						ArrayList cs = new ArrayList();
						foreach(System.Windows.Forms.ToolStrip c in rb.TopToolStripPanel.Controls)
							cs.Add(c);

						rb.TopToolStripPanel.Controls.Clear();

						// load from cache
						System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
						doc.XmlResolver = null;
						doc.Load(this.m_ToolStripPanelFile);
						System.Xml.XmlElement docEl = doc.DocumentElement;
						System.Windows.Forms.ToolStripContainer container = rb;
						System.Windows.Forms.ToolStripPanel p1 = container.TopToolStripPanel;
						System.Windows.Forms.ToolStripPanel p2 = container.BottomToolStripPanel;
						System.Windows.Forms.ToolStripPanel p3 = container.LeftToolStripPanel;
						System.Windows.Forms.ToolStripPanel p4 = container.RightToolStripPanel;
				
						foreach (System.Xml.XmlNode panel in docEl)
						{
							System.Xml.XmlElement pelement = panel as System.Xml.XmlElement;
							if(pelement != null)
								foreach(System.Xml.XmlNode c in pelement)
								{
									System.Xml.XmlElement celement = c as System.Xml.XmlElement;

									if(celement != null)
									{
										string name = celement.GetAttribute("Name");
										System.Windows.Forms.ToolStrip toolstrip = null;
										foreach(System.Windows.Forms.Control c1 in cs)
											if(c1.Name == name)
											{
												toolstrip = c1 as System.Windows.Forms.ToolStrip;
												break;
											}
										if(toolstrip != null)
										{
											cs.Remove(toolstrip);
											int w = Int32.Parse(celement.GetAttribute("Width"));
											int h = Int32.Parse(celement.GetAttribute("Height"));
											int x = Int32.Parse(celement.GetAttribute("X"));
											int y = Int32.Parse(celement.GetAttribute("Y"));
											toolstrip.Size = new System.Drawing.Size(w, h);
											toolstrip.Location = new Point(x,y);

											switch(pelement.Name)
											{
												case "Top":
													p1.Controls.Add(toolstrip);
													break;
												case "Bottom":
													p2.Controls.Add(toolstrip);
													break;
												case "Left":
													p3.Controls.Add(toolstrip);
													break;
												case "Right":
													p4.Controls.Add(toolstrip);
													break;
											}
										}
									}
								}
						}
						//
						// resore some toolbars

						foreach(System.Windows.Forms.Control c in cs)
							rb.TopToolStripPanel.Controls.Add(c);
					}
					catch(Exception e)
					{
						melvania.lib.Gen.LogWin.TraceError(e);
					}
					finally
					{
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
					melvania.lib.RSParm.SectionedParams rdloc = new melvania.lib.RSParm.SectionedParams();
					System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
					doc.XmlResolver = null;
					System.IO.Stream source = melvania.lib.Gen.GRes.Inst(typeof(DxView)).ResourceStream("Rebar.xml");
					doc.Load(source);
					doc.Save(this.m_ToolStripPanelFile);

					LoadToolBarPosition(rb);
				}
			}
			catch(Exception e)
			{
				melvania.lib.Gen.LogWin.TraceError(e);
			}
		}
		private void SaveInPanel(System.Windows.Forms.ToolStripPanel t, System.Xml.XmlElement docEl)
		{
			string panel = t.Dock.ToString();				
			System.Xml.XmlElement xmlElement = docEl.OwnerDocument.CreateElement(panel);
			docEl.AppendChild(xmlElement);
			foreach (System.Windows.Forms.Control c in t.Controls)
			{
				System.Windows.Forms.ToolStrip toolstrip = c as System.Windows.Forms.ToolStrip;
				if(toolstrip != null)
				{
					System.Xml.XmlElement element = docEl.OwnerDocument.CreateElement("ToolStrip");
					System.Drawing.Size s = c.Size;
					Point loc = c.Location;
					string name = c.Name;
					element.SetAttribute("Width", s.Width.ToString());
					element.SetAttribute("Height", s.Height.ToString());
					element.SetAttribute("X", loc.X.ToString());
					element.SetAttribute("Y",  loc.Y.ToString());
					element.SetAttribute("Name", name);
					xmlElement.AppendChild(element);
				}
			}
		}

		public void SaveToolBarPosition(System.Windows.Forms.ToolStripContainer rb)
		{
			if(!Directory.Exists(melvania.lib.Winc.Preferences.ApplicationDirectory))
				Directory.CreateDirectory(melvania.lib.Winc.Preferences.ApplicationDirectory);
			try
			{
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				System.Xml.XmlElement root = doc.CreateElement("Panels");
				doc.AppendChild(root);

				System.Xml.XmlElement docEl = doc.DocumentElement;
				
				System.Windows.Forms.ToolStripContainer t = rb;
				this.SaveInPanel(t.TopToolStripPanel, docEl);
				this.SaveInPanel(t.BottomToolStripPanel, docEl);
				this.SaveInPanel(t.LeftToolStripPanel, docEl);
				this.SaveInPanel(t.RightToolStripPanel, docEl);

				doc.Save(this.m_ToolStripPanelFile);
			}
			catch(Exception e)
			{
				melvania.lib.Gen.LogWin.TraceError(e);
			}
		}

		public void ToolStripMenuItem9_Click(object sender, System.EventArgs e)
		{
			if(this.m_dxCtrl.Scene == null) return;
			melvania.dx.DxControl.DxLight light_form = new melvania.dx.DxControl.DxLight(this.m_dxCtrl);
			light_form.ShowDialog(this);
		}

		public void ToolStripMenuItem12_Click(object sender, System.EventArgs e)
		{
			if(this.m_dxCtrl.Scene == null) return;
			melvania.dx.DxControl.DxPoint point_form = new melvania.dx.DxControl.DxPoint(this.m_dxCtrl);
			point_form.ShowDialog(this);
		}
	
		public melvania.dx.DxControl.S3DirectX Scene
		{ get { return m_dxCtrl.Scene; } }

		#region "Edit methods / properties"

		public virtual void SetMeshInfoItem(string name, bool show, bool movable) {}
		
		public virtual melvania.dx.DxMeshProvider.BeforeCleareHandler BeforeCleareHandler
		{
			get { return m_BeforeCleareHandler; }
			set {m_BeforeCleareHandler = value;}
		}
		public virtual melvania.dx.DxMeshProvider.AutoAlignHandler AutoAlignHandler
		{
			get { return m_AutoAlignHandler; }
			set {m_AutoAlignHandler = value;}
		}
		public virtual melvania.dx.DxMeshProvider.AlignInfoHandler AlignInfoHandler
		{
			get { return m_AlignInfoHandler; }
			set {m_AlignInfoHandler = value;}
		}
		public virtual melvania.lib.Interfaces.GeneralHandler OnLoadHandler
		{
			get { return m_OnLoadHandler; }
			set {m_OnLoadHandler = value;}
		}

		protected override void OnHandleCreated (EventArgs e)
		{
			base.OnHandleCreated (e);

			if(m_OnLoadHandler != null)
				m_OnLoadHandler();
		}

		public virtual melvania.dx.DxMeshProvider.FillAreaHandler FillAreaHandler 
			{ 
				get { return m_FillAreaHandler; } 
				set { m_FillAreaHandler = value; }
			}
		public virtual melvania.dx.DxMeshProvider.MarkAreaHandler MarkAreaHandler 
			{ 
				get { return m_MarkAreaHandler; } 
				set { m_MarkAreaHandler = value; }
			}
		public virtual melvania.dx.DxMeshProvider.AskPointHandler AskPointHandler 
			{ 
				get { return m_AskPointHandler; } 
				set { m_AskPointHandler = value; }
			}
		public virtual melvania.dx.DxMeshProvider.SwapMoveHandler SwapMoveHandler 
			{ 
				get { return m_SwapMoveHandler; } 
				set { m_SwapMoveHandler = value; }
			}
		public virtual melvania.dx.DxMeshProvider.OkBtnHandler OkBtnHandler 
			{ 
				get { return m_OkBtnHandler; } 
				set { m_OkBtnHandler = value; }
			}
		public virtual melvania.dx.DxMeshProvider.SaveBtnHandler SaveBtnHandler 
			{ 
				get { return m_SaveBtnHandler; } 
				set { m_SaveBtnHandler = value; }
			}
		public virtual melvania.dx.DxMeshProvider.MI_WMColored GetMeshInfo(string mName) 
			{ 
				if(MeshProvider != null)
					return MeshProvider.GetMMI(mName);
				return null;
			}
		public virtual void SetMeshInfo(melvania.dx.DxMeshProvider.MMI mi) {}
		public virtual Matr GetMeshTrans(string mName) { return MeshProvider.GetMeshTrans(mName); }
		public virtual void SetMeshTrans(string mName, Matr ct) { MeshProvider.SetMeshTrans(mName, ct); }
		public virtual bool CanChangeGroups {get{return m_bCanChangeGroups;} set{m_bCanChangeGroups = value;}}
		private IMeshParam m_mp = new MeshParamNF();
		public virtual IMeshParam MeshParamObj {get{return m_mp;} set{m_mp = value;}}
		public virtual void SetSceneChanged() { m_dxCtrl.SetSceneChanged();	}
		public virtual void ResetView() {}
		public virtual void RegenAll() {}
		public virtual void RegenMesh(string mName) 
		{
			melvania.dx.DxMeshProvider.MI_WMColored mi = GetMeshInfo(mName);
			mi.OnClearInstance();
		}
		public virtual melvania.dx.DxMeshProvider.DXPAGES Pages {get{return DXPAGES.ALL;} set{}}
		public virtual ColorObject ColorSheme {get {return m_colors;} set {m_colors = value;}			}
		public virtual bool CreateBoundBoxMesh(VD3 ptmin, VD3 ptmax, Color c) { return false; }
		public virtual MeshBndBox GetBoundBox() { return null;}
		public virtual System.Collections.ArrayList SelectedMeshs
		{
			get
			{
				return new System.Collections.ArrayList();
			}
		}
		public virtual melvania.dx.DxMeshProvider.CreateMeshHandler FileMeshHandler 
			{ 
				get { return new melvania.dx.DxMeshProvider.CreateMeshHandler (CreateMeshHandler); }
			}
		public virtual melvania.lib.GUIInterfaces.IMLVControl ListView {get{return null;} }
		public virtual melvania.dx.DxMeshProvider.MeshProvider MeshProvider
		{
			get {return m_prv;}
			set{}
		}

		#endregion
  
		private void m_miAbout_Click (object sender, System.EventArgs e)
		{
			using (melvania.lib.Resources.About frmAbout = new melvania.lib.Resources.About ("RalvivikEdit"))
			{
				frmAbout.ShowDialog ();
			}
		}

		public virtual bool TwoScenes {get{return false;} set {}}
		// IDXControl

		public event OnTargetChangedEvent OnTargetChanged
		{
			add { this.hs += value; }
			remove { this.hs -= value; }
		}

		public melvania.dx.DxControl.ETarget ThisTarget
		{
			get { return m_thisTarget; }
			set
			{
				m_thisTarget = value;
				if(this.hs != null)
					this.hs(value);
			}
		}

		private void IdleHandlerFun(object source, EventArgs e)
		{
			this.ts_subset.Enabled = this.m_miSavepts.Enabled = this.HasPts();
			m_miSave.Enabled = this.MeshProvider != null && this.MeshProvider.Count > 0;
		}

		public void m_miSave_Click(object sender, System.EventArgs e)
		{
			string[] names = this.MeshProvider.MeshKeys;
			string chosenName = null;
			if(names.Length > 1)
			{
				using (Choose1StrDlg dlg = new Choose1StrDlg())
				{
					dlg.SetStrings(names);
					if(dlg.ShowDialog(this) != DialogResult.OK)
						return;
					chosenName = dlg.GetStr();
				}
			}
			else
				chosenName = names[0];

			string fn = melvania.lib.Winc.Shell.ChooseFileForSave("Choose file to export in", "RalvivikModeler files(*.msh)|*.msh|Open Inventor files(*.iv)|*.iv|AutoCAD files(*.dxf)|*.dxf|Obj files(*.obj)|*.obj|Stl files(*.stl)|*.stl|XYZ files(*.xyz)|*.xyz",null);

			if(fn == null) return;
			MeshType to = MeshType.IV;
			double exportFactor = 1000.0;
			switch(Path.GetExtension(fn).ToLower().TrimStart(new char[]{'.'}))
			{
				case "dxf":
					to = MeshType.DXF;
					break;
				case "obj":
					to = MeshType.OBJ;
					break;
				case "msh":
					exportFactor = 1;
					to = MeshType.PLAIN;
					break;
				case "stl":
					to = MeshType.STL;
					break;
				case "ply":
					to = MeshType.PLY;
					break;
				case "xyz":
					to = MeshType.XYZ;
					break;
			}

			MeshConverter.Save(chosenName, fn, to, exportFactor, false, (Matr)null);
		}

		public virtual bool PickMode {get{return false;}set{}}
		///////////////////////
		// IAlignControl
		public virtual melvania.dx.DxInterfaces.IAlignControl AlignControl
		{ get { return null; } }

		private ArrayList PrvDXObs()
		{
			ArrayList res = new ArrayList();
			if(m_prv != null)
				foreach(string k in m_prv.MeshKeys)
				{
					melvania.dx.DxMeshProvider.MI_WMColored OB = m_prv.GetMMI(k);
					IDXObject DXOB = OB.Instance as IDXObject;
					if(DXOB != null)
						res.Add(OB);
				}
			return res;
		}

		public virtual bool HasA
		{
			get
			{
				if(m_iv != null) return m_iv.HasA;

				foreach(melvania.dx.DxMeshProvider.MI_WMColored mi in PrvDXObs())
				{
					IPointCloud pc = mi.Instance as IPointCloud;
					if(pc != null)
						return pc.VertexEnum.HasA;
				}
				return false;
			}
		}

		public virtual bool HasRGB
		{
			get
			{
				if(m_iv != null) return m_iv.HasRGB;
				foreach(melvania.dx.DxMeshProvider.MI_WMColored mi in PrvDXObs())
				{
					IPointCloud pc = mi.Instance as IPointCloud;
					if(pc != null)
						return pc.VertexEnum.HasRGB;
				}
				return false;
			}
		}

		public int Count
		{
			get 
			{ 
				int n = 0;
				foreach(melvania.dx.DxMeshProvider.MI_WMColored mi in PrvDXObs())
				{
					IPointCloud pc = mi.Instance as IPointCloud;
					if(pc != null)
					n += pc.VertexEnum.Count;
				}
				return n;
			}
		}

		public int Segments { get { return 1; } }
		public bool IsFirst { get { return m_num == 0; } }

		private Microsoft.DirectX.Matrix ToDX(norlania.lib.math.geom.Matr _m)
		{
			Microsoft.DirectX.Matrix _DX = new Microsoft.DirectX.Matrix();
			double[,] dm = _m.ToDouble();
			
			_DX.M11 = (float)dm[0,0];
			_DX.M12 = (float)dm[0,1];
			_DX.M13 = (float)dm[0,2];
			_DX.M14 = (float)dm[0,3];

			_DX.M21 = (float)dm[1,0];
			_DX.M22 = (float)dm[1,1];
			_DX.M23 = (float)dm[1,2];
			_DX.M24 = (float)dm[1,3];

			_DX.M31 = (float)dm[2,0];
			_DX.M32 = (float)dm[2,1];
			_DX.M33 = (float)dm[2,2];
			_DX.M34 = (float)dm[2,3];

			_DX.M41 = (float)dm[3,0];
			_DX.M42 = (float)dm[3,1];
			_DX.M43 = (float)dm[3,2];
			_DX.M44 = (float)dm[3,3];

			return _DX;
		}

		public void addIterator(string skey, IVertexEnumerator iv, Microsoft.DirectX.Matrix _wm)
		{
			bool reinitbound = (m_dxCtrl.Mode == EMode.Undef);

			Cursor oldc = this.Cursor;
			try 
			{
				if(m_prv == null)
				{
					m_prv = new melvania.dx.DxMeshProvider.MeshProvider(m_dxCtrl);
					melvania.dx.DxControl.ucMarkers3d ctrl =  m_dxCtrl.DockingManager.GetToolWindow("Markers") as melvania.dx.DxControl.ucMarkers3d;
					ctrl.MergeHandler = new melvania.lib.Interfaces.GeneralStringHandler(this.MergeHandler);
				}

				m_dxCtrl.DXObjects.Remove (m_prv);
				m_dxCtrl.DXObjects.Add (m_prv);

				melvania.dx.DxMeshProvider.MI_WMColored DO = null;
				
				string name = skey;
				foreach(string k in this.MeshProvider.MeshKeys)
					if(k.ToLower() == skey.ToLower())
					{
						// make an uniq name
						name = MeshProvider.UniqKey(skey);
						break;
					}

				iv = new Vert3EnumP(iv, 100.0);
				iv = new Ver3AEnumBBoxFiltered(iv);

				PointCloud pc = new PointCloud();
							
				pc.VertexEnum = iv;
							
				DO =  new DXObjectVisitorI (pc, name, melvania.lib.GUIInterfaces.MeshStatus.Fixed, true, Matr.Identity, m_fgColorFixed);

				if(DO != null)
				{
					DO.WM = _wm;
					DO.Name = name;
					DO.OnDxColorChanged += new OnDxColorChangedHandler(this.OnColorChanged);
					this.MeshProvider.AddMMI(DO);

					if(m_dxCtrl.Mode == EMode.Undef)
						m_dxCtrl.Mode = melvania.dx.DxControl.EMode.ModeExamine;
					m_dxCtrl.SetSceneChanged();
				}
				
				UpdateMenu();
				if(reinitbound)
					DoInitCameras();
			}
			catch(Exception e)
			{
				melvania.lib.Gen.LogWin.TraceError(e);
			}
			finally
			{
				this.Cursor = oldc;
			}
		}

		public melvania.DxExport.Ver3AEnumFiltered GetFilteredIterator(Rectangle r, bool bClearIn)
		{
			melvania.dx.DxMeshProvider.MI_WMColored mi = FirstPtsWaEx();
			if(mi == null) return null;
			IPointCloud pc = mi.Instance as IPointCloud;
			if(pc == null) return null;

			melvania.dx.DxMeshProvider.CULLINFO ci = new melvania.dx.DxMeshProvider.CULLINFO(mi.WM, bClearIn);
			this.m_dxCtrl.Scene.BuildMatrices(m_dxCtrl.Scene.Renderer);
			if(r != Rectangle.Empty)
				ci.Update(m_dxCtrl.Scene.Renderer.Transform.View, m_dxCtrl.Scene.Renderer.Transform.Projection, r, m_dxCtrl.Width, m_dxCtrl.Height);
			else
				ci.Update(m_dxCtrl.Scene.Renderer.Transform.View, m_dxCtrl.Scene.Renderer.Transform.Projection);

			return new melvania.DxExport.Ver3AEnumFiltered(pc.VertexEnum, ci);
		}

		public Hashtable GetFilteredIterators(Rectangle r, bool bClearIn)
		{
			Hashtable res = new Hashtable();
			foreach(melvania.dx.DxMeshProvider.MI_WMColored mi in PrvDXObs())
			{
				IPointCloud pc = mi.Instance as IPointCloud;
				if(pc != null)
				{
					melvania.dx.DxMeshProvider.CULLINFO ci = new melvania.dx.DxMeshProvider.CULLINFO(mi.WM, bClearIn);
					this.m_dxCtrl.Scene.BuildMatrices(m_dxCtrl.Scene.Renderer);
					if(r != Rectangle.Empty)
						ci.Update(m_dxCtrl.Scene.Renderer.Transform.View, m_dxCtrl.Scene.Renderer.Transform.Projection, r, m_dxCtrl.Width, m_dxCtrl.Height);
					else
						ci.Update(m_dxCtrl.Scene.Renderer.Transform.View, m_dxCtrl.Scene.Renderer.Transform.Projection);

					if(pc.VertexEnum is Ver3AEnumBBoxFiltered)
					{
						Ver3AEnumBBoxFiltered bfenum = pc.VertexEnum as Ver3AEnumBBoxFiltered;
						if(bfenum.Iterator is Vert3EnumP)
						{
							(bfenum.Iterator as Vert3EnumP).Percent = 100;
							bfenum.Init();
						}
					}
					res.Add(new melvania.DxExport.Ver3AEnumFiltered(pc.VertexEnum, ci), mi.WM);
				}
			}
			return res;
		}

		public ToolRect RectTool { get { return m_rect; } }

		public void OnLostCapture()
		{
			if(m_rect != null)
			{
				m_rect.OnDragStop(m_dxCtrl);

				if(this.CaptureLostHandler != null)
				{
					this.CaptureLostHandler();
					foreach(object x in reBar1.Controls)
						if(x is ToolStrip)
						{
							ToolStrip c = x as ToolStrip;
							if(c.Name == "Draw")
							{
								(c.Items[0] as ToolStripButton).Checked = false;
								b_inDraw = false;
								break;
							}
						}
				}

				m_rect = null;
			}
		}

		public int GetCount(int s)
		{
			if(s>1) return -1;
			return Count;
		}

		public void Free() {}
		
		public int Length() {return Count;}

		private ArrayList m_ivs = new ArrayList();
		private ArrayList m_wms = new ArrayList();
		private IVertexEnumerator m_iv = null;
		private Matrix m_wm = Matrix.Identity;
		private int m_num = 0;

		public object Current
		{
			get 
			{
				object o = m_iv.Current;
				if(o.GetType() == typeof(FPoint))
				{
					FPoint o0 = (FPoint)o;
					Vector3 v = new Vector3(o0.X, o0.Y, o0.Z);
					Vector3 v1 = Vector3.TransformCoordinate(v, m_wm);
					o0.X = v1.X;
					o0.Y = v1.Y;
					o0.Z = v1.Z;
					return o0;
				}
				else
				{
					FPointA o0 = (FPointA)o;
					Vector3 v = new Vector3(o0.X, o0.Y, o0.Z);
					Vector3 v1 = Vector3.TransformCoordinate(v, m_wm);
					o0.X = v1.X;
					o0.Y = v1.Y;
					o0.Z = v1.Z;
					return o0;
				}
			} 
		}

		public void Reset()
		{
			m_num = -1;
			m_iv = null;
			m_ivs.Clear();
			m_wms.Clear();
			foreach(melvania.dx.DxMeshProvider.MI_WMColored mi in PrvDXObs())
			{
				IPointCloud pc = mi.Instance as IPointCloud;
				if(pc != null)
				{
					IVertexEnumerator iv = pc.VertexEnum;
					iv.Reset();
					m_ivs.Add(iv);
					m_wms.Add(mi.WM);
				}
			}
		}

		public bool MoveNext()
		{
			if(m_iv == null) 
				if(m_ivs.Count == 0) 
					return false;
				else
				{
					m_iv = (IVertexEnumerator)m_ivs[0];
					m_wm = (Matrix)m_wms[0];
					m_ivs.RemoveAt(0);
					m_wms.RemoveAt(0);
				}
			if(m_iv.MoveNext()) 
			{
				m_num++;
				return true;
			}
			else
			{
				if(m_ivs.Count != 0) 
				{
					m_iv = (IVertexEnumerator)m_ivs[0];
					m_wm = (Matrix)m_wms[0];
					m_ivs.RemoveAt(0);
					m_wms.RemoveAt(0);
					return MoveNext();
				}
				return false;
			}
		}

		#region IProgress Members

		public virtual int ProgressMax
		{
			get{ return m_progressBar.Maximum;}
			set{ m_progressBar.Maximum = value;}
		}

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
			get{ return m_progressBar.Value;}
		}


		#endregion

		#region IText Members

		public virtual void SetText(string txt)
		{
			readyStatusStripPanel1.Text = txt;
		}

		#endregion

		private void DxEditControl_Load(object sender, System.EventArgs e)
		{}

		public void menuDXSettings_Click(object sender, System.EventArgs e)
		{
			if(m_dxCtrl.Scene != null)
				m_dxCtrl.Scene.ProcessSelectNewDevice();
		}

		public void menuAttachTex_Click(object sender, System.EventArgs e)
		{
			if(m_prv == null) return;
			OpenFileDialog openFileDialog1 = new OpenFileDialog();

			openFileDialog1.Filter = "Image files (*.bmp, *.jpg, *.png)|*.bmp; *.jpg; *.png|All Files (*.*)|*.*";

			openFileDialog1.DefaultExt = ".jpg";
			openFileDialog1.CheckFileExists =true;
			openFileDialog1.CheckPathExists =true;

			if (System.Windows.Forms.DialogResult.OK != openFileDialog1.ShowDialog()) return;

			foreach(string k in m_prv.MeshKeys)
			{
				MMI DOb = m_prv.GetMMI(k) as MMI;
				if(DOb != null && !DOb.IsMovable && DOb.IsVisible)
				{
					DOb.TexFilename = openFileDialog1.FileName;
					m_dxCtrl.SetSceneChanged();
					return;
				}
			}
		}

		public void menuDetachTex_Click(object sender, System.EventArgs e)
		{
			if(m_prv == null) return;
			foreach(string k in m_prv.MeshKeys)
			{
				MMI DOb = m_prv.GetMMI(k) as MMI;
				if(DOb != null && !DOb.IsMovable && DOb.IsVisible && DOb.TexFilename != "")
				{
					DOb.TexFilename = "";
					m_dxCtrl.SetSceneChanged();
					return;
				}
			}
		}

		public void menuAttachNormMap_Click(object sender, System.EventArgs e)
		{
			if(m_prv == null) return;
			OpenFileDialog openFileDialog1 = new OpenFileDialog();

			openFileDialog1.Filter = "BMP Files (*.bmp)|*.bmp|All Files (*.*)|*.*";

			openFileDialog1.DefaultExt = ".bmp";
			openFileDialog1.CheckFileExists =true;
			openFileDialog1.CheckPathExists =true;

			if (System.Windows.Forms.DialogResult.OK != openFileDialog1.ShowDialog()) return;

			foreach(string k in m_prv.MeshKeys)
			{
				MMI DOb = m_prv.GetMMI(k) as MMI;
				if(DOb != null && !DOb.IsMovable && DOb.IsVisible)
				{
					DOb.NormMapFilename = openFileDialog1.FileName;
					m_dxCtrl.SetSceneChanged();
					return;
				}
			}
		}

		public void menuDetachNormMap_Click(object sender, System.EventArgs e)
		{
			if(m_prv == null) return;
			foreach(string k in m_prv.MeshKeys)
			{
				MMI DOb = m_prv.GetMMI(k) as MMI;
				if(DOb != null && !DOb.IsMovable && DOb.IsVisible && DOb.NormMapFilename != "")
				{
					DOb.NormMapFilename = "";
					m_dxCtrl.SetSceneChanged();
					return;
				}
			}
		}
		private Color MaterialColor 
		{
			get 
			{
				if(!m_ToolStripMenuItemUseMC.Checked) return Color.Empty;
				return m_fgColorMaterial;
			}
			set { m_fgColorMaterial = value; }
		}

		public bool isimage(string s)
		{
			s = Path.GetExtension(s.ToLower());
			return s == ".bmp" || s == ".jpg" || s == ".png";
		}

		public bool hasimage(string[] sa)
		{
			foreach(string s in sa)
				if(isimage(s)) return true;
			return false;
		}

		public void menu_useunitsdlg_Click(object sender, System.EventArgs e)
		{
			menu_useunitsdlg.Checked = !menu_useunitsdlg.Checked;
		}

		private void menu_systemoptions_Click(object sender, System.EventArgs e)
		{
			melvania.lib.Winc.RendererOpt frm = new melvania.lib.Winc.RendererOpt();
			frm.ShowDialog(this);
		}
		#region "ISyncParams Members"

		public virtual void SyncUp(melvania.lib.RSParm.IVParams pars)
		{
			melvania.lib.RSParm.IVParams lp = pars.GetSection("DxEdit");
			if(lp.Has("FGDX1_Color"))
				m_fgColorFixed = Color.FromArgb(lp.GetInt("FGDX1_Color"));
			if(lp.Has("FGDX2_Color"))
				m_fgColorMovable = Color.FromArgb(lp.GetInt("FGDX2_Color"));
			if(lp.Has("BGDX_Color"))
				m_dxCtrl.BackColor = Color.FromArgb(lp.GetInt("BGDX_Color"));
			if(lp.Has("MATERIAL_Color"))
				m_fgColorMaterial = Color.FromArgb(lp.GetInt("MATERIAL_Color"));
			if(lp.Has("Use_units_conversion"))
				menu_useunitsdlg.Checked = lp.GetBool("Use_units_conversion");
			m_dxCtrl.SyncUp(pars);
		}

		public virtual void SyncDown(melvania.lib.RSParm.IVParams pars)
		{		
			melvania.lib.RSParm.IVParams lp = pars.GetSection("DxEdit");
			lp.Set("FGDX1_Color", m_fgColorFixed.ToArgb());
			lp.Set("FGDX2_Color", m_fgColorMovable.ToArgb());
			lp.Set("BGDX_Color", m_dxCtrl.BackColor.ToArgb());
			lp.Set("MATERIAL_Color", m_fgColorMaterial.ToArgb());
			lp.Set("Use_units_conversion", menu_useunitsdlg.Checked);
			melvania.lib.Winc.RendererOpt.SyncDown(lp);
			m_dxCtrl.SyncDown(pars);
		}
		#endregion

		private void OnHomeModeMenu_Click(object sender, System.EventArgs e)
		{
			foreach (MenuItem mi in menuHomeMode.MenuItems)
				mi.DefaultItem = false;
			((MenuItem)sender).DefaultItem = true;
			OnHomeClicked();
		}

		private void OnHomeClicked()
		{
			m_dxCtrl.Scene.Camera.Park (m_dxCtrl.DXObjects, ECameraPosition.PositionFar, !this.m_miNormal.DefaultItem);
			m_dxCtrl.SetSceneChanged();
		}

		public void m_miSaveCamDump_Click(object sender, System.EventArgs e)
		{
			string fn = melvania.lib.Winc.Shell.ChooseFileForSave("Choose file", "XML files(*.xml)|*.xml", null);
			if (fn != null)
			{
				CameraPreferences cp = new CameraPreferences(fn);
				m_dxCtrl.Scene.SyncDown(cp.Pre);
				cp.Save();
			}
		}

		public void m_miLoadCamDump_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openFileDialog1 = new OpenFileDialog();

			openFileDialog1.Filter = "XML Files (*.xml)|*.xml"
				+ "|All Files (*.*)|*.*";

			openFileDialog1.DefaultExt = ".xml";
			openFileDialog1.CheckFileExists =true;
			openFileDialog1.CheckPathExists =true;

			DialogResult dlgRet = openFileDialog1.ShowDialog();
			if (DialogResult.OK == dlgRet)
			{
				CameraPreferences cp = new CameraPreferences(openFileDialog1.FileName);
				cp.Load();
				m_dxCtrl.Scene.SyncUp(cp.Pre);
				m_dxCtrl.UpdatePropertyPages();
			}
		}

		private void m_miCamDump_Popup(object sender, System.EventArgs e)
		{}

		private void DxEditControl_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			this.SuspendLayout();
			if (reBar1 != null && m_panelForView != null)
			{
				Size layoutClientSize = this.ClientSize;
				int rebarHeight = 0;
				if (rebarHeight != LastRebarH || layoutClientSize.Width != LastRebarW)
				{
					LastRebarH = rebarHeight;
					LastRebarW = layoutClientSize.Width;
					reBar1.SetBounds (0, 0, LastRebarW, LastRebarH, System.Windows.Forms.BoundsSpecified.All);
				}
				Rectangle rcClient = new Rectangle (0, rebarHeight, layoutClientSize.Width, layoutClientSize.Height - (rebarHeight + statusBar1.Height));
				if (m_panelForView.Bounds != rcClient)
					m_panelForView.Bounds = rcClient;
			}
			this.ResumeLayout (false);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged (e);
			this.DxEditControl_Layout (null, null);
		}

		public ArrayList DXObjects { get { return this.m_dxCtrl.DXObjects; } }
	}
}

/*
 * A Windows Forms panel that hosts a DirectX scene view (DXControl) with a tools window beside it.
 * Around the view it builds menus, toolbars and a status bar, and it loads point clouds, meshes,
 * images, DXF polylines and scene files into one lazily created MeshProvider. Files go through
 * addfiles, which calls AddMesh; AddMesh chooses a wrapper by file extension and registers it with
 * the provider, and UpdateMenu then rebuilds the per-mesh menus and the markers list. The
 * bounding-box toolbar pushes its box and mode into each Ver3AEnumBBoxFiltered enumerator. The
 * class is also one vertex enumerator over every loaded cloud: call Reset first, then MoveNext and
 * Current, which apply each cloud's world matrix. Colors, the units option and the toolbar layout
 * are persisted through SyncUp/SyncDown and an XML file in the application directory.
 */
using System;
using System.Collections;
using System.IO;
using System.ComponentModel;
using System.Xml;

using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using melvania.dx.DxControl;
using melvania.dx.DxProvider;
using melvania.dx.DxMeshProvider;
using melvania.lib.GUIInterfaces;
using melvania.lib.RSParm;
using melvania.lib.Gen;
using melvania.lib.Winc;
using melvania.lib.Interfaces;
using norlania.lib.math;
using norlania.lib.math.geom;

using melvania.lib.MarkerControls;
using melvania.lib.Resources;
using melvania.lib.Layers;

using melvania.dx.DxInterfaces;

using melvania.DxExport;

namespace melvania.rs.DxMesh
{
	public class DxEditControl : System.Windows.Forms.Panel, IMeshViewControl, IDXControl, ITargetProvider, ISyncParamsEx, IProgress1, IProgress, IVertexEnumerator, IEnumerator
	{
    /// <summary>
    /// Passed as the last argument to Ver3AEnum.CreateInstance for each point file that AddMesh
    /// opens.
    /// </summary>
    const double MAXNPOINTS = 20000000;

    DxEditControl m_instance;
    public DxEditControl Instance
    {
      get { return m_instance;  }
      set { m_instance = value; }
    }

    public IPickModeSelector PickModeSelector
    {
      get { return null; }
    }

    /// <summary>
    /// Three color fields serve different roles. m_fgColorFixed is the default color of each new
    /// mesh and the color a mesh gets back when it stops being movable. m_fgColorMovable marks the
    /// one mesh made movable through the menu. m_fgColorMaterial feeds MaterialColor. SyncDown and
    /// SyncUp store all three as ARGB integers.
    /// </summary>
    System.Drawing.Color m_fgColorFixed =
      System.Drawing.Color.FromArgb( 200, 200, 130 ); 
    System.Drawing.Color m_fgColorMaterial = 
      System.Drawing.Color.FromArgb( 200, 200, 130 ); 
    System.Drawing.Color m_fgColorMovable =
      System.Drawing.Color.FromArgb( 100, 200, 200 ); 

    /// <summary>
    /// Returns Color.Empty while "Use Material color" is unchecked, so the provider receives an
    /// empty color rather than the stored one. The setter stores the value whatever the check state
    /// is.
    /// </summary>
    private System.Drawing.Color MaterialColor
    {
        get {
          if (!m_ToolStripMenuItemUseMC.Checked)
            return System.Drawing.Color.Empty;
          else
            return m_fgColorMaterial;
        }
  
        set {
          m_fgColorMaterial = value;
        }
    }

    /// <summary>
    /// Lower-cases the name before taking the extension, so "SCAN.JPG" counts as an image. Only
    /// .bmp, .jpg and .png match, so ".jpeg" returns false.
    /// </summary>
    public bool isimage( string s )
    {
      s = Path.GetExtension( s.ToLower() );
      return s == ".bmp" || s == ".jpg" || s == ".png";
    }

    /// <summary>
    /// Returns true at the first image name. An empty array returns false.
    /// </summary>
    public bool hasimage( string[] sa )
    {
      foreach ( string a in sa )
        if ( isimage( a ) )
          return true;

      return false;
    }

    /// <summary>
    /// Mode and TargetProvider forward to m_dxCtrl, so they only work after the constructor has
    /// created the view.
    /// </summary>
    public EMode Mode
    {
      get { return m_dxCtrl.Mode;  }
      set { m_dxCtrl.Mode = value; }
    }

    public ITargetProvider TargetProvider
    {
      get { return m_dxCtrl.TargetProvider;  }
      set { m_dxCtrl.TargetProvider = value; }
    }

    ColorObject m_colors =
      new ColorObject( Color.Black, Color.Green, Color.Black, 
      Color.Red, true, false, 0.5, 10 );

    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.ImageList imageList1;
    private System.Windows.Forms.StatusStrip statusBar1;
    private System.Windows.Forms.ToolBarButton m_actshowtype;
	  protected System.Windows.Forms.MenuStrip m_mainMenu;

    ToolStripMenuItem ToolStripMenuItem1;
    private ToolStripStatusLabel readyStatusStripPanel1;
    private ToolStripMenuItem menu_addmesh;
    private ToolStripMenuItem menu_setmesh;
    private ToolStripMenuItem ToolStripMenuItem4;
    private ToolStripMenuItem ToolStripMenuItem8;
    private ToolStripMenuItem ToolStripMenuItem9;
    private ToolStripMenuItem ToolStripMenuItem10;
    private ToolStripMenuItem m_miAbout;
    private ToolStripMenuItem m_miSave;
    private ToolStripMenuItem m_miSavepts;

    private ContextMenu menuHomeMode;
    private MenuItem m_miNormal;
    private MenuItem m_miSpherical;

    private ToolStripMenuItem ToolStripMenuItem11;
    private ToolStripMenuItem m_miSaveCamDump;
    private ToolStripMenuItem m_miLoadCamDump;
    private Panel m_panelForView;
    private ToolStripMenuItem ToolStripMenuItem12;
    private ToolStripMenuItem menuDXSettings;
    private ToolStripMenuItem menuTex;
    private ToolStripMenuItem menuAttach;
    private ToolStripMenuItem menuDetach;
    private ToolStripMenuItem ToolStripMenuItem13;
    private ToolStripMenuItem menuAttachNormMap;
    private ToolStripMenuItem menuDetachNormMap;
    private ToolStripProgressBar m_progressBar;
    private ToolStripMenuItem ToolStripMenuItemOpened;
    private ToolStripMenuItem ToolStripMenuItemFGFixed;
    private ToolStripMenuItem ToolStripMenuItemFGMovable;
    private ImageList imageBBox;
    private ToolStripMenuItem m_ToolStripMenuItemUseMC;
    private ToolStripMenuItem m_ToolStripMenuItemMaterialColor;
    private ToolStripMenuItem ToolStripMenuItemBGcolor;
    private ToolStripMenuItem menu_useunitsdlg;
    private ToolStripMenuItem menu_systemoptions;

    private ToolStripContainer toolStripContainer1;
    private ToolStripPanel reBar1;
    private ToolStrip toolBarEx1;
    private ImageList imageDraw;

    /// <summary>
    /// The render view. The constructor creates it, and nearly every handler dereferences it
    /// without a null check.
    /// </summary>
    DXControl m_dxCtrl;

    /// <summary>
    /// Set by AddJpeg and cleared by clearobjects. UpdateMenu shows it as the only entry when the
    /// provider has no meshes.
    /// </summary>
    string imgname = null;
    /// <summary>
    /// Created by the first Show click and added to the view's object list. clearobjects sets it to
    /// null; because it is not a MarkerGrip, the same call also removes it from the view.
    /// </summary>
    MeshBndBox m_BBox;

    Splitter m_split;
    ToolStrip m_toolbarBBox;
    ToolStripButton m_itemBBoxShow;
    ToolStripButton m_itemBBoxResize;
    ToolStripButton m_itemBBoxIntersectionMode;
    ToolStripButton m_itemBBoxAdditionMode;
    ToolStripButton m_itemBBoxRefresh;
    /// <summary>
    /// None, Addition or Intersection. toolBar_OnBBoxSelectionModeChange keeps it in step with the
    /// two mode buttons, and the refresh passes it to each bounding-box-filtered cloud.
    /// </summary>
    EBBoxSelectionMode m_BBoxMode = EBBoxSelectionMode.None;

    /// <summary>
    /// Maps a mesh key to the color the user picked through that mesh's Color item. When another
    /// mesh takes over as movable, this mesh is recolored from here instead of falling back to the
    /// fixed default.
    /// </summary>
    Hashtable m_AssocColors = new Hashtable();

    /// <summary>
    /// Holds the last size given to reBar1 by the layout handler, so SetBounds runs only when the
    /// width has changed.
    /// </summary>
    int LastRebarH;
    int LastRebarW;
    /// <summary>
    /// Set only by LoadToolBarPosition. SaveToolBarPosition writes to this path, so the layout must
    /// be loaded before it can be saved.
    /// </summary>
    string m_ToolStripPanelFile;

    /// <summary>
    /// The setter raises OnTargetChanged on every assignment, even when the value is unchanged.
    /// clearobjects writes the field directly, so that reset raises no event.
    /// </summary>
    ETarget m_thisTarget = ETarget.TargetCamera;
    public ETarget ThisTarget
    {
      get { return m_thisTarget;  }
      set { 
        m_thisTarget = value;
        if ( OnTargetChanged != null )
          OnTargetChanged( value );
      }
    }

    public event OnTargetChangedEvent OnTargetChanged;
    
    /// <summary>
    /// Created by the first AddMesh or addIterator call, and exposed read-only through the
    /// MeshProvider property.
    /// </summary>
    MeshProvider m_prv;

    /// <summary>
    /// A per-file unit factor. addfiles sets it from the units dialog before each AddMesh call. The
    /// .sc branch overwrites it from each scene section (0 when absent), and the default branch
    /// then turns 0 into 1.
    /// </summary>
    float scale;

    /// <summary>
    /// Order matters here. The designer controls must exist before toolBarEx1 is moved into the top
    /// panel. m_dxCtrl must exist before the DXControl toolbars and the Mode setting use it. The
    /// image lists must exist before the bounding-box and subset toolbars are built.
    /// </summary>
    public DxEditControl()
		{
      InitializeComponent();

      // reBar1 is the container's top tool strip panel itself. Every toolbar added to it lands in
      // that panel, which is where LoadToolBarPosition gathers the strips before placing them.
      reBar1 = toolStripContainer1.TopToolStripPanel;
      reBar1.Controls.Add(toolBarEx1);
			reBar1.Location = new System.Drawing.Point(0, 0);
			reBar1.Name = "reBar1";
			reBar1.Size = new System.Drawing.Size(792, 24);
			reBar1.TabIndex = 0;
			reBar1.TabStop = false;
      reBar1.Text = "reBar1";

      // The main menu sits directly on this panel, outside the tool strip container, so the saved
      // toolbar layout does not include it.
      Controls.Add( m_mainMenu );

      // Settings window
      ToolsWindow page = new ToolsWindow();
      page.Dock = DockStyle.Left;
      m_split = new Splitter();
      m_split.Dock = DockStyle.Left;

      m_dxCtrl = new DXControl( page, this );
			m_dxCtrl.BackColor = System.Drawing.SystemColors.ControlDark;
      m_dxCtrl.Dock = DockStyle.Fill;
			m_dxCtrl.Name = "m_dxCtrl";
			m_dxCtrl.Size = new System.Drawing.Size(788, 506);
			m_dxCtrl.TabIndex = 0;

      // All three mouse events go to MouseEvt. It forwards them to the view, or feeds the
      // rectangle tool while subset drawing is on.
      m_dxCtrl.MouseUp += new MouseEventHandler(MouseEvt);
      m_dxCtrl.MouseDown += new MouseEventHandler(MouseEvt);
      m_dxCtrl.MouseMove += new MouseEventHandler(MouseEvt);
			// Called when the view loses mouse capture; this ends a rectangle drag.
			m_dxCtrl.OnLostCapture = new DXControl.CaptureLost( OnLostCapture );

      // The docking order matters: docking runs from the last control added to the first, so the
      // fill-docked view is added first and takes the room the left-docked page and splitter leave.
      m_panelForView.SuspendLayout();
      m_panelForView.Controls.Add( m_dxCtrl );
      m_panelForView.Controls.Add( m_split );
      m_panelForView.Controls.Add( page );
      m_panelForView.ResumeLayout();

      // Toolbar init
      toolBarEx1.ImageList = imageList1;
      
			// Maps each DXControl render-style button to an image index in imageList1, which was
			// set as toolBarEx1's image list just above.
			System.Collections.Hashtable map = new System.Collections.Hashtable();
      map.Add( DXControl.EToolbarButton.ESolid, 0);
      map.Add( DXControl.EToolbarButton.EWireframe, 1);
      map.Add( DXControl.EToolbarButton.EPoints, 2);

      this.SuspendLayout();
			// Undef means the scene is empty. addfiles and addIterator test for it to decide
			// whether to park the cameras after loading.
			m_dxCtrl.Mode = EMode.Undef;
      m_dxCtrl.AddToHostToolbar(toolBarEx1, map );
      m_dxCtrl.AddPositionsToolbar(reBar1);
      m_dxCtrl.AddMetricToolbar(reBar1);
      m_dxCtrl.AddBrightContrastToolbar(reBar1);
      m_dxCtrl.AddAxisToolbar(reBar1);
      m_dxCtrl.AddCentralToolbar(reBar1);

      // Both toolbars take images from the designer's image lists. AddBoxToolbar also creates
      // ts_subset, which IdleHandlerFun enables and disables.
      AddBoundBoxToolbar(reBar1);

			AddBoxToolbar(reBar1);
			this.ResumeLayout();

			this.DragEnter += new System.Windows.Forms.DragEventHandler(OnDragEnter);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(OnDragDrop);

      // Application.Idle is a static event, so Dispose removes this handler again. A new delegate
      // for the same target and method compares equal, so that removal works.
      Application.Idle += new EventHandler( IdleHandlerFun );

      // Status bar init
      m_progressBar = new ToolStripProgressBar();
      // The progress bar is added to the status strip before the Ready label. SetProgress and the
      // other IProgress members drive it.
      m_progressBar.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      m_progressBar.Name = "m_progressBar";
      m_progressBar.Size = new System.Drawing.Size(200, 16);
      statusBar1.Items.Add( m_progressBar );
      statusBar1.Items.Add( readyStatusStripPanel1 );

      // Makes any move away from the grip target uncheck the Resize button.
      OnTargetChanged += new OnTargetChangedEvent( ProcessOnTargetChaged );

      page.FlipState();
		}

    /// <summary>
    /// Any target other than the grip, such as the camera or a mesh, unchecks Resize. The button
    /// then never shows resizing while something else is being moved.
    /// </summary>
    private void ProcessOnTargetChaged( ETarget newtarget )
    {
      if ( newtarget != ETarget.TargetGrip )
        this.m_itemBBoxResize.Checked = false;
    }

    /// <summary>
    /// Image indexes refer to imageBBox: Show 0, Resize 4, Outer 1, Inner 2, Refresh 3. All five
    /// buttons start disabled. UpdateMenu enables Show, and a successful Show enables the other
    /// four.
    /// </summary>
    public void AddBoundBoxToolbar( System.Windows.Forms.ToolStripPanel bar )
    {
      System.Windows.Forms.ToolStrip ts = new System.Windows.Forms.ToolStrip();
			ts.ImageList = this.imageBBox;
			ts.Location = new System.Drawing.Point(0, 0);
      // LoadToolBarPosition matches saved entries by this Name, so renaming the strip drops its
      // saved position.
      ts.Name = "BoundBox";
      ts.TabIndex = 0;
      ts.TabStop = false;

			bar.Controls.Add(ts);

      m_itemBBoxShow = new ToolStripButton();
      m_itemBBoxShow.ImageIndex = 0;
      m_itemBBoxShow.ToolTipText = "Show/Hide Bounding Box";
      m_itemBBoxShow.Click += new System.EventHandler( this.toolBar_OnBBoxShow );

			ts.Items.Add(m_itemBBoxShow);

      ts.Items.Add(new ToolStripSeparator());

      m_itemBBoxResize = new ToolStripButton();
      m_itemBBoxResize.ImageIndex = 4;
      m_itemBBoxResize.ToolTipText = "Resize Bounding Box";
      m_itemBBoxResize.Click += new System.EventHandler( this.toolBar_OnBBoxModeResize );

			ts.Items.Add(m_itemBBoxResize);

      m_itemBBoxAdditionMode = new ToolStripButton();
      m_itemBBoxAdditionMode.ImageIndex = 1;
      m_itemBBoxAdditionMode.ToolTipText = "Show outer";
      m_itemBBoxAdditionMode.Click += new System.EventHandler( this.toolBar_OnBBoxSelectionModeChange );

			ts.Items.Add(m_itemBBoxAdditionMode);

      m_itemBBoxIntersectionMode = new ToolStripButton();
      m_itemBBoxIntersectionMode.ImageIndex = 2;
      m_itemBBoxIntersectionMode.ToolTipText = "Show inner";
      m_itemBBoxIntersectionMode.Click += new System.EventHandler( this.toolBar_OnBBoxSelectionModeChange );

			ts.Items.Add(m_itemBBoxIntersectionMode);

      m_itemBBoxRefresh = new ToolStripButton();
      m_itemBBoxRefresh.ImageIndex = 3;
      m_itemBBoxRefresh.ToolTipText = "Refresh Bounding Box";
      m_itemBBoxRefresh.Click += new System.EventHandler( this.toolBar_OnBBoxModeRefresh );

			ts.Items.Add(m_itemBBoxRefresh);

      ResetBoundBoxToolbar();

      m_toolbarBBox = ts;
    }

    /// <summary>
    /// Unchecks the four toggle buttons and disables all five, Show included. Refresh is a plain
    /// button, so it is only disabled.
    /// </summary>
    public void ResetBoundBoxToolbar()
    {
      m_itemBBoxShow.Checked = m_itemBBoxResize.Checked = 
        m_itemBBoxAdditionMode.Checked = m_itemBBoxIntersectionMode.Checked = false;

      m_itemBBoxShow.Enabled = m_itemBBoxResize.Enabled = 
        m_itemBBoxAdditionMode.Enabled = 
        m_itemBBoxIntersectionMode.Enabled = 
        m_itemBBoxRefresh.Enabled = false;
    }

    /// <summary>
    /// The two mode buttons behave as toggles that exclude each other but may both be off. For
    /// example, with Outer on, clicking Inner checks Inner, unchecks Outer and selects
    /// Intersection. Clicking Inner again leaves both off, which gives None. Every click ends with
    /// a refresh.
    /// </summary>
    private void toolBar_OnBBoxSelectionModeChange( object sender, System.EventArgs e )
    {
      if ( sender == m_itemBBoxAdditionMode )
      {
        m_itemBBoxAdditionMode.Checked = !m_itemBBoxAdditionMode.Checked;
        if ( m_itemBBoxAdditionMode.Checked == true )
        {
          m_BBoxMode = EBBoxSelectionMode.Addition;

          m_itemBBoxIntersectionMode.Checked = false;
        }
      }
      else if ( sender == m_itemBBoxIntersectionMode ) 
      {
        m_itemBBoxIntersectionMode.Checked = !m_itemBBoxIntersectionMode.Checked;
        if ( m_itemBBoxIntersectionMode.Checked == true )
        {
          m_BBoxMode = EBBoxSelectionMode.Intersection;

          m_itemBBoxAdditionMode.Checked = false;
        }
      }

      if ( m_itemBBoxIntersectionMode.Checked == false &&
        m_itemBBoxAdditionMode.Checked == false )
        m_BBoxMode = EBBoxSelectionMode.None;

      this.toolBar_OnBBoxModeRefresh( null, null );
    }

		/// <summary>
		/// For each provider key whose instance is a PointCloud fed by a Ver3AEnumBBoxFiltered,
		/// visibility is recomputed against the box in that mesh's world matrix and the current
		/// mode. Other instances are skipped.
		/// </summary>
		private void toolBar_OnBBoxModeRefresh(object sender, System.EventArgs e)
		{
      if ( MeshProvider != null )
      {
        foreach (string sKey in MeshProvider.MeshKeys)
				{
          MI_WMColored mm = m_prv.GetMMI( sKey );
          PointCloud pc = mm.Instance as PointCloud;
          if ( pc != null )
          {
            Ver3AEnumBBoxFiltered vf = pc.VertexEnum as Ver3AEnumBBoxFiltered;
            if ( vf != null )
            {
              // The enumerator is cleared and then set again through VertexEnum around
              // RefreshVisibility. cs_PToSow uses the same sequence after re-initialising an
              // enumerator.
              pc.VertexEnum = null;
              vf.RefreshVisibility( m_BBox, mm.WM, m_BBoxMode );
              pc.VertexEnum = vf;
            }
          }
        }

        m_dxCtrl.SetSceneChanged();
      }
		}

    /// <summary>
    /// The first click creates the box and adds it to the view. Checking the button sizes the box
    /// to the union of the bounds of every other object. If no object reports bounds, the button is
    /// unchecked again and the method returns before visibility is touched.
    /// </summary>
    private void toolBar_OnBBoxShow(object sender, System.EventArgs e)
    {
      if ( m_BBox == null )
      {
        m_BBox = new MeshBndBox();
        m_dxCtrl.DXObjects.Add( m_BBox );
      }

      ToolStripButton but = (ToolStripButton)sender;
      but.Checked = !but.Checked;
      if ( but.Checked == true )
      {
        bool bres = false;
        // Starts at the extreme float values so the first reported bounds replace them. For
        // example, objects spanning (0,0,0)-(1,2,3) and (-1,1,1)-(2,2,2) give the box
        // (-1,0,0)-(2,2,3).
        VD3 ptmin = new VD3( Single.MaxValue, Single.MaxValue, Single.MaxValue );
        VD3 ptmax = new VD3( Single.MinValue, Single.MinValue, Single.MinValue );

				foreach ( IDXObject ctrl in m_dxCtrl.DXObjects )
				{
          // Skips the box itself so an earlier box never widens its own extent.
          if ( ctrl != m_BBox && ctrl.GetBounds( out VD3 wptmin, out VD3 wptmax ) == true )
					{
							if ( ptmin.X > wptmin.X ) ptmin.X = wptmin.X;
							if ( ptmax.X < wptmax.X ) ptmax.X = wptmax.X;
							if ( ptmin.Y > wptmin.Y ) ptmin.Y = wptmin.Y;
							if ( ptmax.Y < wptmax.Y ) ptmax.Y = wptmax.Y;
							if ( ptmin.Z > wptmin.Z ) ptmin.Z = wptmin.Z;
							if ( ptmax.Z < wptmax.Z ) ptmax.Z = wptmax.Z;

							bres = true;
					}
				}

        if ( bres == false )
        {
          but.Checked = false;
          return;
        }

        m_itemBBoxResize.Enabled = m_itemBBoxAdditionMode.Enabled = m_itemBBoxIntersectionMode.Enabled = m_itemBBoxRefresh.Enabled = true;

        m_BBox.Init( ptmin, ptmax, Color.FromArgb( 64, Color.Red ) );
      }

      // Hiding the box while Resize is checked also ends resizing and gives the camera back
      // control through ThisTarget.
      m_BBox.Visible = but.Checked;
      if ( !m_BBox.Visible && m_itemBBoxResize.Checked )
			{
				m_itemBBoxResize.Checked = false;
        ThisTarget = ETarget.TargetCamera;
			}

      m_dxCtrl.SetSceneChanged();
    }

    public System.Windows.Forms.MenuStrip MainMenu
    {
      get { return m_mainMenu;  }
      set { m_mainMenu = value; }
    }

    /// <summary>
    /// Toggles the manipulation target between the box grip and the camera. Setting ThisTarget
    /// raises OnTargetChanged.
    /// </summary>
    private void toolBar_OnBBoxModeResize(object sender, System.EventArgs e)
    {
      ToolStripButton but = (ToolStripButton)sender;
      but.Checked = !but.Checked;

      if ( but.Checked == true )
      {
        ThisTarget = ETarget.TargetGrip;
      }
      else
      {
        ThisTarget = ETarget.TargetCamera;
      }

      m_dxCtrl.SetSceneChanged();
    }

    // sync API
    public void WhenClosing( object o, System.ComponentModel.CancelEventArgs e )
    {
      // Meant to be hooked to the host form's Closing event, so the toolbar layout is written when
      // the form closes.
      SaveToolBarPosition( toolStripContainer1 );
    }

    #region disposer
		/// <summary>
		/// Disposes the view and unhooks the static idle handler. Otherwise Application.Idle would
		/// keep this control alive and keep calling IdleHandlerFun after disposal.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();

				m_dxCtrl.Dispose();
				// Removing with a new delegate works because delegates for the same target and
				// method compare equal.
				Application.Idle -= new EventHandler( IdleHandlerFun );
			}
			base.Dispose( disposing );
		}
    #endregion

    #region
		/// <summary>
		/// Builds the designer controls. Of the top-level menu items created here, only the hidden
		/// Point Clouds item is placed on m_mainMenu in this method; the File, Options and Help
		/// items are built with their handlers but not added to it.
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
      // toolStripContainer1
      // 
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

    /// <summary>
    /// Outside subset drawing, every mouse event goes to the view. In drawing mode only left-button
    /// events count. The first one creates a ToolRect and starts the drag, and later ones, whatever
    /// their kind, go to OnMouseMove until OnLostCapture clears m_rect.
    /// </summary>
    private void MouseEvt( object sender, MouseEventArgs e )
    {
      if ( !b_inDraw && m_dxCtrl != null )
			{
				m_dxCtrl.MouseEvt( e );
			}
			else
			{
				if ( e.Button == MouseButtons.Left )
					if ( m_rect == null )
					{
						m_rect = new ToolRect();
						m_rect.OnDragStart( m_dxCtrl, e );
					}
					else
					{
						m_rect.OnMouseMove( m_dxCtrl, e );
					}
			}
    }

    // read from most primitive format
    private float getfloat( ref int i, string src )
    {
      // i holds the index of the previous separator. The value runs from i+1 to the next space,
      // and i is left on that space. For "1 2 ", calls starting at i=-1 return 1 and then 2. With
      // no further space it throws, and two spaces in a row give an empty substring that
      // Single.Parse rejects. Parsing uses the current culture.
      int beg = i+1;
      i = src.IndexOf(' ', beg);
      if (i < 0)
        throw new Exception();

      return Single.Parse( src.Substring(beg, i - beg).Trim() );
    }

    /// <summary>
    /// Reads 16 space-separated values in row order M11..M44, the order OnMeshExportClick writes
    /// them. Any parse failure is logged, and identity is returned in place of any partially read
    /// values.
    /// </summary>
    private Matrix ParseMatrix( string src )
    {
      Matrix r;
      int i = -1;
      try
      {
        r.M11 = getfloat(ref i, src);
        r.M12 = getfloat(ref i, src);
        r.M13 = getfloat(ref i, src);
        r.M14 = getfloat(ref i, src);

        r.M21 = getfloat(ref i, src);
        r.M22 = getfloat(ref i, src);
        r.M23 = getfloat(ref i, src);
        r.M24 = getfloat(ref i, src);

        r.M31 = getfloat(ref i, src);
        r.M32 = getfloat(ref i, src);
        r.M33 = getfloat(ref i, src);
        r.M34 = getfloat(ref i, src);

        r.M41 = getfloat(ref i, src);
        r.M42 = getfloat(ref i, src);
        r.M43 = getfloat(ref i, src);
        // The appended space lets the last value be read when the text ends right after it. Text
        // exported by OnMeshExportClick ends without a trailing space.
        r.M44 = getfloat(ref i, src+" ");

        return r;
      }
      catch (Exception err)
      {
        LogWin.TraceError( err );
      }

      return Matrix.Identity;
    }

    /// <summary>
    /// Replaces the scene with the given files. Cameras are parked afterwards unless the first file
    /// is a .sc scene, whose DxCamera section already sets the view. ParkCenter runs in both cases.
    /// </summary>
    public void setfiles( string[] names, bool bdxflines )
    {
      clearobjects();
      addfiles( names, bdxflines );

      // Checks only the first name, so a list that starts with a point file and also holds a .sc
      // still parks the cameras.
      if ( names != null && names.Length != 0 &&
        names[0].ToLower().EndsWith(".sc") == false )
        DoInitCameras();

      m_dxCtrl.Scene.Camera.ParkCenter( false );
    }

    /// <summary>
    /// An empty array returns at once. doinit starts true only when the scene is empty, and it is
    /// cleared whenever a file skips the units dialog: a .sc file, or any file while the option is
    /// off. Errors inside AddMesh are reported by AddMesh itself, so this catch covers the dialog
    /// and menu steps.
    /// </summary>
    public void addfiles( string[] names, bool bdxflines )
    {
      if ( names.Length <= 0 )
        return;

      // Read before any file is added, because AddMesh switches Mode away from Undef.
      bool doinit = (m_dxCtrl.Mode == EMode.Undef) ? true : false;
      Cursor oldcur = Cursor;
      this.Cursor = Cursors.WaitCursor;

      try
      {
        foreach (string name in names)
        {
          // Reset for each file, so a units choice never carries over to the next file.
          scale = 1;
          if ( menu_useunitsdlg.Checked && Path.GetExtension(name.ToLower()) != ".sc" )
					{
						UnitsDlg udlg = new UnitsDlg( name );
						udlg.ShowDialog();
						// The modal dialog restores the normal cursor, so the wait cursor is set
						// again.
						Cursor = Cursors.WaitCursor;

						scale = UNITSHelper.GetUnitValue( (UNITS)udlg.use_units, 1 );
					}
          else
            doinit = false;
          
          // Every file starts with an identity world matrix. Only scene-file entries get a stored
          // matrix, through the recursive call inside AddMesh.
          AddMesh( name, Matrix.Identity, bdxflines );
        }
        UpdateMenu();
        if ( doinit )
          DoInitCameras();

        m_dxCtrl.ForceUpdate();

        // Lets pending paint and layout messages run before the cursor is restored.
        Application.DoEvents();
      }
      catch (Exception err)
      {
        MessageBox.Show( this, err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
      }
      finally
      {
        Cursor = oldcur;
      }
    }

    private void failopen( string name )
    {
      MessageBox.Show( this, string.Format("Can't open file: {0}",name),
        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
    
    /// <summary>
    /// Requires vertex shader version 1.1 or higher. The sphere is added straight to the view
    /// rather than to the provider, and imgname is kept so UpdateMenu can still list it. Any
    /// constructor failure shows the can't-open message.
    /// </summary>
    public void AddJpeg( string name)
    {
      if (m_dxCtrl.Scene.Renderer.DeviceCaps.VertexShaderVersion >=
        new Version(1, 1))
      {
        IDXObject para;
        try
        {
          para = new EnvSphere( name );
          m_dxCtrl.DXObjects.Add( para );
          m_dxCtrl.Mode = EMode.ModeSpherical;

          imgname = name;
        }
        catch
        {
          failopen(name);
        }
      }
      else
      {
        MessageBox.Show( this,
          "This video card has no vertex shaders support!",
          "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Adds one file and returns false after showing a message if anything throws. It returns true
    /// even when nothing was added, as for a .sc file. The provider and the markers merge hook are
    /// set up on the first call. A name that matches an existing key, ignoring case, gets a new key
    /// from UniqKey.
    /// </summary>
    public bool AddMesh(string fn, Matrix world, bool bdxflines)
    {
      try
      {
			  if(m_prv == null)
			  {
				  m_prv = new MeshProvider(m_dxCtrl);
				  ucMarkers3d mp = m_dxCtrl.DockingManager.GetToolWindow("Markers") as ucMarkers3d;
				  mp.MergeHandler = new GeneralStringHandler( MergeHandler );
			  }

			  // Removing and re-adding keeps exactly one copy of the provider and moves it to the
			  // end of the view's object list. ArrayList.Remove does nothing when the item is
			  // absent.
			  m_dxCtrl.DXObjects.Remove( m_prv );
			  m_dxCtrl.DXObjects.Add( m_prv );

			  MI_WMColored instance = null;

        string sFNLow = fn.ToLower();
			  string finalKey = fn;
			
			  // For example, loading the same path twice gives the second copy a key from UniqKey,
			  // while instance.Name keeps the real path. CreateMeshHandler relies on this when it
			  // cuts such a key back at its last '_'.
			  foreach (string sMeshKey in MeshProvider.MeshKeys)
				  if ( sMeshKey.ToLower() == sFNLow )
				  {
					  finalKey = MeshProvider.UniqKey( fn );
					  break;
				  }

				string ext = Path.GetExtension( sFNLow );
				switch( ext.TrimStart( '.' ) )
				{
					// Each section holding both WM and PtFilePath names a point file. The file is
					// looked for by file name only, in the .sc file's own folder, and the user is
					// asked to pick it when it is not there. The file is then added through a
					// recursive call with the parsed matrix. A DxCamera section restores the
					// camera and refreshes the property pages.
					case "sc":
						ScenePreferences pref = new ScenePreferences( fn );
						pref.Load();
            IVParams pars = pref.Pre;
            foreach ( string sub in pars.SubSections.AllSections )
            {
              IParams p = pars.GetSection( sub );
              if ( p.Has( "WM" ) && p.Has( "PtFilePath" ) )
              {
                string ptfn = p.GetString( "PtFilePath" );
                // The stored directory is dropped, so a scene can be opened from a folder other
                // than the one it was written in.
                ptfn = Path.GetFileName( ptfn );
                ptfn = Path.Combine( Path.GetDirectoryName( fn ), ptfn );
                if ( !File.Exists( ptfn ) )
                {
                  ptfn = FOpen(false);
                }

                Matrix wm = ParseMatrix( p.GetString( "WM" ) );

                // A section without a scale sets 0, which the default branch of the recursive call
                // turns into 1. The value lands in the shared field that the recursive call reads.
                scale = p.Has("scale") ? (float)p.GetDouble("scale") : 0;

                AddMesh( ptfn, wm, bdxflines );
            }
						else if ( p.Name == "DxCamera" )
            {
              m_dxCtrl.Scene.SyncUp( pars );
              m_dxCtrl.UpdatePropertyPages();
            }
					}
						break;

					// LOD point files get their own loader bound to the view, with the world
					// matrix converted for the visitor wrapper.
					case "pld":
						PointCloudPLD pld = new PointCloudPLD( fn );
						pld.Host = m_dxCtrl;
						instance = new DXObjectVisitorI( pld, finalKey, MeshStatus.Fixed, true, DXUtils.Matrix2CTrans(world), m_fgColorFixed );
					break;

					// Mesh formats are loaded on demand through CreateMeshHandler using the key.
					// The identity transform passed here is then overridden by instance.WM = world
					// further down.
					case "mesh":
					case "msh":
					case "x":
					case "stl":
								instance = new MMI( new CreateMeshHandler(CreateMeshHandler),
						finalKey,
						MeshStatus.Fixed, true,
						Matr.Identity, m_fgColorFixed );
						//World allways identity!!!!!!!!!!!!!
					break;

					// DXF polylines are only taken when bdxflines is set. They go straight into
					// the view, scaled, and the method returns before provider registration, so
					// they get no menu entry. Other files become an environment sphere if they are
					// images, or a filtered point cloud otherwise.
					default:
            if ( bdxflines && ext.TrimStart('.') == "dxf" )
            {
              gLines.FromDxfR12( m_dxCtrl, fn, scale );
              if ( m_dxCtrl.Mode == EMode.Undef )
                m_dxCtrl.Mode = EMode.ModeExamine;

              m_dxCtrl.SetSceneChanged();

              return true;
            }

            // Turns a missing scene-file scale into 1 so points are not collapsed to the origin.
            if ( scale == 0 )
              scale = 1;

            if ( isimage(fn) )
            {
              EnvSphere para = new EnvSphere( fn );
              instance = new DXObjectVisitorI( para, finalKey,
                MeshStatus.Fixed, true, DXUtils.Matrix2CTrans(world),
                m_fgColorFixed );
              m_dxCtrl.Mode = EMode.ModeSpherical;
            }
            else
            {
              // The reader format is chosen from the file name, and the scale converts from the
              // units picked in addfiles.
              IVertexEnumerator iv =
                Ver3AEnum.CreateInstance( fn, PtbExporter.FormatFromFileName( fn ), scale, MAXNPOINTS );
              if ( m_dxCtrl.DockingManager != null )
              {
                DXCSettingsPage page = m_dxCtrl.DockingManager.GetToolWindow( "Settings" ) as DXCSettingsPage;
                if ( page != null )
                {
                  // The percent comes from the Settings page combo text. Assigning PToSow replaces
                  // any earlier callback, so one cs_PToSow handles every loaded cloud.
                  iv = new Vert3EnumP( iv, InvDouble.Parse( page.comboBoxPercent.Text ) );
                  page.PToSow = new PercentToShow( cs_PToSow );
                }
              }
              // The chain is file reader, then the optional percent filter, then the bounding-box
              // filter. cs_PToSow and GetFilteredIterators reach the percent filter as
              // vf.Iterator, so this order has to stay.
              iv = new Ver3AEnumBBoxFiltered( iv );

              PointCloud pc = new PointCloud();
              pc.VertexEnum = iv;

              instance = new DXObjectVisitorI( pc, finalKey,
                MeshStatus.Fixed, true,
                DXUtils.Matrix2CTrans( world ), m_fgColorFixed );
            }
          break;
        }

        // Registration applies to every non-DXF branch: the world matrix is set, the full path is
        // kept as Name, and color changes are hooked to trigger a redraw.
        if ( instance != null )
        {
          instance.WM = world;
          // Name keeps the file path even when the key was made unique; OnMeshExportClick writes
          // it as PtFilePath.
          instance.Name = fn;

          instance.OnDxColorChanged += new OnDxColorChangedHandler( OnColorChanged );

          MeshProvider.AddMMI( instance );
          if ( m_dxCtrl.Mode == EMode.Undef )
            m_dxCtrl.Mode = EMode.ModeExamine;

          m_dxCtrl.SetSceneChanged();
        }
      }
      catch (Exception err)
      {
        failopen(fn + "\r\n" + err.Message);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Called by the Settings page when its percent changes. v goes into each Vert3EnumP found
    /// under a bounding-box filter, and the filter is re-initialised and reassigned so the cloud
    /// picks up the new point set. Clouds added with AddMesh(iv) have no percent filter and are
    /// left alone.
    /// </summary>
    public void cs_PToSow( double v )
    {
      bool rebuilded = false;

      foreach ( IDXObject o in m_dxCtrl.DXObjects )
      {
        if ( o is MeshProvider )
        {
          MeshProvider mp = o as MeshProvider;
          foreach ( string key in mp.MeshKeys )
          {
            MI_WMColored m = mp.GetMMI( key );
            if ( m is DXObjectVisitorI )
            {
              PointCloud pc = (m as DXObjectVisitorI).Instance as PointCloud;
              if ( pc != null && pc.VertexEnum is Ver3AEnumBBoxFiltered )
              {
                Ver3AEnumBBoxFiltered vf = pc.VertexEnum as Ver3AEnumBBoxFiltered;
                if ( vf.Iterator is Vert3EnumP )
                {
                  (vf.Iterator as Vert3EnumP).Percent = v;
                  // Re-initialising the outer filter makes it read again from the percent
                  // enumerator it wraps.
                  vf.Init();

                  pc.VertexEnum = vf;

                  rebuilded = true;
                }
              }
            }
          }
        }
      }

		  // Assigned rather than set, so the flag is false when no cloud was rebuilt.
		  m_dxCtrl.Scene.SceneChanged = rebuilded;
    }

    /// <summary>
    /// Adds an in-memory point source as a fixed cloud with identity world. The cloud gets only the
    /// bounding-box filter, so cs_PToSow never changes it. This method does not call UpdateMenu.
    /// </summary>
    public bool AddMesh( IVertexEnumerator iv )
    {
			try
			{
				if(m_prv == null)
				{
					m_prv = new MeshProvider(m_dxCtrl);
					ucMarkers3d mp = m_dxCtrl.DockingManager.GetToolWindow("Markers") as ucMarkers3d;
					mp.MergeHandler = new GeneralStringHandler( MergeHandler );
				}

				m_dxCtrl.DXObjects.Remove( m_prv );
				m_dxCtrl.DXObjects.Add( m_prv );

				MI_WMColored instance = null;

        // UniqKey("") makes a key for a cloud that has no file name.
        string fn = MeshProvider.UniqKey( "" );

				iv = new Ver3AEnumBBoxFiltered( iv );

				PointCloud pc = new PointCloud();
        pc.VertexEnum = iv;

				instance = new DXObjectVisitorI( pc, fn, MeshStatus.Fixed, true, DXUtils.Matrix2CTrans( Matrix.Identity ), m_fgColorFixed );

        if ( instance != null )
        {
          instance.OnDxColorChanged += new OnDxColorChangedHandler( OnColorChanged );

          MeshProvider.AddMMI( instance );
          if ( m_dxCtrl.Mode == EMode.Undef )
						m_dxCtrl.Mode = EMode.ModeExamine;

          m_dxCtrl.SetSceneChanged();
        }
      }
      catch (Exception err)
      {
        failopen("dynamic\r\n" + err.Message);
        return false;
      }
      return true;
    }
		
    /// <summary>
    /// Rebuilds the Point Clouds submenu and the markers cloud list from the provider keys, or from
    /// imgname alone when there are none. Each entry gets a point count for point clouds, then
    /// Visible, Movable, Color, Export position and Close. Their handlers look the mesh up by the
    /// parent item's Text, so that text must stay equal to the provider key.
    /// </summary>
    private void UpdateMenu()
    {
      ToolStripMenuItem sm;

      // A null provider and an empty key list both fall back to imgname.
      string[] meshkeys = MeshProvider != null ? MeshProvider.MeshKeys : null;

      if ( meshkeys == null || meshkeys.Length <= 0 )
        if ( imgname != null )
          meshkeys = new string[1] { imgname };

      this.ToolStripMenuItemOpened.DropDownItems.Clear();
      this.ToolStripMenuItemOpened.Visible = ( meshkeys != null );

      this.menu_addmesh.Enabled = true;

      ucMarkers3d ump = m_dxCtrl.DockingManager.GetToolWindow("Markers") as ucMarkers3d;
	  	ump.m_Clouds.Items.Clear();

      foreach (string name in meshkeys)
      {
        ToolStripMenuItem smsub = new ToolStripMenuItem( name );

        this.ToolStripMenuItemOpened.DropDownItems.Add(smsub);

				ump.m_Clouds.Items.Add( name );

        MI_WMColored mm = MeshProvider.GetMMI( name );

				IPointCloud pc = mm.Instance as IPointCloud;
        if ( pc != null )
        {
          sm = new ToolStripMenuItem( "Number of points = " + pc.VertexEnum.Count );
          smsub.DropDownItems.Add( sm );
        }

        sm = new ToolStripMenuItem( "Visible", null,
          new System.EventHandler(OnMeshVisibleClick) );
				// The Visible and Movable check marks start from the mesh's current state, so a
				// rebuild after Close shows the true state.
				sm.Checked = m_prv.GetMMI(name).IsVisible;
        smsub.DropDownItems.Add( sm );

        sm = new ToolStripMenuItem( "Movable", null,
          new System.EventHandler(OnMeshMovableClick) );
				sm.Checked = m_prv.GetMMI(name).IsMovable;
        smsub.DropDownItems.Add( sm );

        sm = new ToolStripMenuItem( "Color", null,
          new System.EventHandler(OnMeshColorClick) );
        smsub.DropDownItems.Add( sm );

        sm = new ToolStripMenuItem( "Export position", null,
          new System.EventHandler(OnMeshExportClick) );
        smsub.DropDownItems.Add( sm );

        sm = new ToolStripMenuItem( "Close", null,
          new System.EventHandler(OnMeshCloseClick) );
        smsub.DropDownItems.Add( sm );
      }

      // menu_addmesh was just enabled, so each rebuild enables the Show box button.
      m_itemBBoxShow.Enabled = menu_addmesh.Enabled;
    }

    /// <summary>
    /// Flips the check and copies it to the mesh found by the parent item's text, then redraws.
    /// </summary>
    protected void OnMeshVisibleClick( object sender, EventArgs args )
    {
			ToolStripMenuItem si = sender as ToolStripMenuItem;
			si.Checked = !si.Checked;
			m_prv.GetMMI(((ToolStripMenuItem)si.OwnerItem).Text).IsVisible = si.Checked;
      m_dxCtrl.SetSceneChanged();
    }

    /// <summary>
    /// The dialog opens at the mesh's saved color, or the fixed default. Cancel returns Color.Empty
    /// and changes nothing. The choice is saved in m_AssocColors so the Movable handler can restore
    /// it, and the redraw comes through the OnDxColorChanged hook set in AddMesh.
    /// </summary>
    protected void OnMeshColorClick( object sender, EventArgs args )
    {
      ToolStripMenuItem si = sender as ToolStripMenuItem;
      string sKey = ((ToolStripMenuItem)si.OwnerItem).Text;

      System.Drawing.Color color = m_AssocColors.ContainsKey(sKey) ?
        (System.Drawing.Color)m_AssocColors[sKey] : m_fgColorFixed;

      color = GetColor( color );
      if ( color.IsEmpty == false)
      {
        m_AssocColors[sKey] = color;
        m_prv.GetMMI( sKey ).DxColor = color;
      }
    }

    /// <summary>
    /// Removes the mesh by key and rebuilds the menu, which also refreshes the markers list.
    /// </summary>
    protected void OnMeshCloseClick( object sender, EventArgs args )
    {
      ToolStripMenuItem si = sender as ToolStripMenuItem;
      MeshProvider.UserMeshRemove( ((ToolStripMenuItem)si.OwnerItem).Text );

      UpdateMenu();
    }

    /// <summary>
    /// Writes a one-mesh scene file that the .sc branch of AddMesh can read back: the world matrix,
    /// the mesh path and a DxCamera section filled from the current scene.
    /// </summary>
    protected void OnMeshExportClick( object sender, EventArgs args )
    {
      ToolStripMenuItem si = sender as ToolStripMenuItem;
      ToolStripMenuItem smi = (ToolStripMenuItem)si.OwnerItem;

      MI_WMColored mm = m_prv.GetMMI( smi.Text );
      Matrix wm = mm.WM;
      string name = mm.Name;

      string fn = Shell.ChooseFileForSave( "Choose file", "Scene files(*.sc)|*.sc", null );
      if (fn != null)
      {
        ScenePreferences pf = new ScenePreferences( fn );

        IVParams pars = pf.Pre;
        IParams p = pars.GetSection( "DxScene" );
        // Writes the 16 values in row order, separated by single spaces and culture-formatted like
        // ParseMatrix reads them. Identity becomes "1 0 0 0 0 1 0 0 0 0 1 0 0 0 0 1", with no
        // trailing space, which is why ParseMatrix appends one.
        p.Set("WM", wm.M11.ToString() + " " + wm.M12 + " " + wm.M13 + " " + wm.M14 + " " +
          wm.M21 + " " + wm.M22 + " " + wm.M23 + " " + wm.M24 + " " +
          wm.M31 + " " + wm.M32 + " " + wm.M33 + " " + wm.M34 + " " +
          wm.M41 + " " + wm.M42 + " " + wm.M43 + " " + wm.M44
          );
        p.Set("PtFilePath", name );
        
        pars.SubSections.NAdd("DxCamera", null );
        m_dxCtrl.Scene.SyncDown( pars );
        
        pf.Save();
      }
    }

    /// <summary>
    /// Allows at most one movable mesh. Checking mesh X makes every other movable mesh fixed again,
    /// colored with its saved color or the fixed default, gives X the movable color and hands the
    /// target to the mesh. Unchecking makes X fixed in the default color and hands control back to
    /// the camera.
    /// </summary>
    protected void OnMeshMovableClick( object sender, EventArgs args )
    {
      ToolStripMenuItem si = sender as ToolStripMenuItem;
      ToolStripMenuItem smi = (ToolStripMenuItem)si.OwnerItem;

      si.Checked = !si.Checked;

      // Only the mesh objects change here; the Movable check marks of other entries keep their old
      // state until UpdateMenu rebuilds them.
      if ( si.Checked == true )
      {
        foreach (string sKey in MeshProvider.MeshKeys)
        {
          MI_WMColored mm = m_prv.GetMMI( sKey );
          if (sKey != smi.Text)
          {
            if ( mm.IsMovable == true )
            {
              mm.IsMovable = false;

              if ( m_AssocColors.ContainsKey(sKey) )
                mm.DxColor = (Color)m_AssocColors[sKey];
							else
                mm.DxColor = m_fgColorFixed;
            }
          }
          else
          {
            if ( mm.IsMovable != true )
            {
              mm.IsMovable = true;
              mm.DxColor = m_fgColorMovable;
            }
          }
        }

				ThisTarget = ETarget.TargetMesh;
      }
      else
      {
        // Unchecking restores the fixed default even if the user picked a color for this mesh
        // earlier.
        MI_WMColored mm = m_prv.GetMMI( smi.Text );
        mm.IsMovable = false;
        mm.DxColor = m_fgColorFixed;

				ThisTarget = ETarget.TargetCamera;
      }

      m_dxCtrl.SetSceneChanged();
    }

    protected void OnColorChanged( MI_WMColored mi )
    {
      m_dxCtrl.SetSceneChanged();
    }

    /// <summary>
    /// Loads mesh data for an MMI from its key. The key is the file path, unless AddMesh made it
    /// unique; in that case no file has that name, and the part from the last '_' is cut off, so
    /// "C:\m\a.msh_1" becomes "C:\m\a.msh". The color depends on whether the mesh is movable.
    /// </summary>
    public BsMesh CreateMeshHandler(MMI mi)
    {
      string s = mi.Key;
      if ( !File.Exists( s ) )
      {
        int idx = s.LastIndexOf('_');
        s = s.Substring( 0, idx );
      }

      BsMesh mesh = MeshProvider.initMeshData( s, ((MI_WMColored)mi).IsMovable ? m_fgColorMovable : m_fgColorFixed );
      return mesh;
    }

    private void SetActiveMode(ToolBarButton btn)
    {
      if (m_actshowtype != btn)
      {
        m_actshowtype.Pushed = false;
        m_actshowtype = btn;
        m_actshowtype.Pushed = true;
      }
    }

    /// <summary>
    /// Image types are offered only when img is true, as Set Mesh does, and All Files is always
    /// last. Returns null on cancel.
    /// </summary>
    private string FOpen(bool img)
    {
      OpenFileDialog dlg = new OpenFileDialog();
      dlg.Filter = "Binary PTS (*.ptb)|*.ptb|Direct X Mesh Files (*.x)|*.x|Multi resolution Mesh Files (*.mesh)|*.mesh|Mensi text 3D (*.mns)|*.mns|XYZ Points (*.xyz)|*.xyz|XYZ RGB Points (*.xya)|*.xya|GeoMagic Points (*.vx)|*.vx|AutoCAD Polylines (*.dxf)|*.dxf|Mesh Files (*.msh)|*.msh|Cyra Points (*.pts)|*.pts|PTX file (*.ptx)|*.ptx|Separated PTX file (*.sptx)|*.sptx|Binary PTX file (*.btx)|*.btx|Polyworks image file (*.piff)|*.piff|LOD Points (*.pld)|*.pld|Scene files (*.sc)|*.sc";
      if (img)
        dlg.Filter += "|Image files (*.bmp, *.jpg, *.png, )|*.bmp; *.jpg; *.png";

      dlg.Filter += "|All Files (*.*)|*.*";
      dlg.DefaultExt=".msh";
      dlg.CheckFileExists = true;
      dlg.CheckPathExists = true;

      if ( dlg.ShowDialog() != DialogResult.OK )
        return null;

      return dlg.FileName;
    }

    /// <summary>
    /// The active camera parks at the far position. Its flag is true in every mode but examine, the
    /// same flag OnHomeClicked passes for the Spherical home mode. Other cameras park at the up
    /// position.
    /// </summary>
    public void DoInitCameras()
    {
      if (m_dxCtrl.Scene != null)
      {
        foreach ( Camera c in m_dxCtrl.Scene.Cameras )
        {
          // Parking takes the full object list, so it runs after the objects are added.
          if ( c.Active )
            c.Park( m_dxCtrl.DXObjects, ECameraPosition.PositionFar, m_dxCtrl.Mode != EMode.ModeExamine );
          else
            c.Park( m_dxCtrl.DXObjects, ECameraPosition.PositionUp, false );
        }
      }

      m_dxCtrl.SetSceneChanged();
    }

    /// <summary>
    /// Add keeps the current scene. Set Mesh below clears it first and also allows images.
    /// </summary>
    private void menu_addmesh_Click(object sender, System.EventArgs e)
    {
      string name = FOpen(false);
      if (name != null)
        addfiles(new string[]{name}, false);
    }

    private void menu_setmesh_Click(object sender, System.EventArgs e)
    {
      string name = FOpen(true);
      if (name != null)
      {
        clearobjects();
        addfiles(new string[]{name}, false);
      }
    }

    #region some aux stuff
    /// <summary>
    /// Empties the scene apart from marker grips. Provider meshes are cleared, and each object,
    /// grips included, is told it is deleted. Then the bounding-box state, the target and imgname
    /// are reset, and Mode returns to Undef so the next load parks the cameras again.
    /// </summary>
    private void clearobjects()
    {
			if(MeshProvider != null)
				MeshProvider.ClearMeshs();

      // OnDelete is called on every object, marker grips included, although grips stay in the list
      // below.
      foreach (IDXObject obj in m_dxCtrl.DXObjects)
				obj.OnDelete();
			
      // Iterates over a copy because removing from an ArrayList while enumerating it throws.
      ArrayList dxObs = new ArrayList(m_dxCtrl.DXObjects);
		  foreach (object obj in dxObs)
				if (!(obj is MarkerGrip))
        m_dxCtrl.DXObjects.Remove( obj );

      m_BBox = null;
      ResetBoundBoxToolbar();
      this.m_BBoxMode = EBBoxSelectionMode.None;

      // Written to the field directly, so no OnTargetChanged event is raised here.
      m_thisTarget = ETarget.TargetCamera;

      imgname = null;
      // m_prv is kept. The next AddMesh adds it back to the view and reuses it.
      m_dxCtrl.Mode = EMode.Undef; 
    }

    /// <summary>
    /// Returns Color.Empty on cancel, and every caller tests IsEmpty before applying the result.
    /// </summary>
    private Color GetColor(Color c)
    {
      ColorDialog d = new ColorDialog();
      d.Color = c;
      d.FullOpen = true;

      if (d.ShowDialog() != DialogResult.OK)
        return Color.Empty;

      return d.Color;
    }

    #region Menu handlers
    public void ToolStripMenuItemBGcolor_Click(object sender, System.EventArgs e)
    {
			Color c = GetColor( m_dxCtrl.BackColor );
      if (!c.IsEmpty)
      {
        m_dxCtrl.BackColor = c;

        m_dxCtrl.SetSceneChanged();
      }
    }

    /// <summary>
    /// Only meshes added or reverted to fixed later use the new color; meshes already shown keep
    /// theirs.
    /// </summary>
    public void menuFGFixed_Click(object sender, System.EventArgs e)
    {
      Color c = GetColor( m_fgColorFixed );
      if (!c.IsEmpty)
      {
        m_fgColorFixed = c;

        if (m_dxCtrl.Scene != null)
          m_dxCtrl.SetSceneChanged();
      }
    }

    /// <summary>
    /// Used the next time a mesh is made movable. Nothing is redrawn here.
    /// </summary>
    public void menuFGMovable_Click(object sender, System.EventArgs e)
    {
      Color c = GetColor( m_fgColorMovable );
      if (!c.IsEmpty)
      {
        m_fgColorMovable = c;
      }
    }

    /// <summary>
    /// Pushes MaterialColor to the provider, which is Color.Empty once unchecked, and redraws when
    /// a scene exists.
    /// </summary>
    public void m_ToolStripMenuItemUseMC_Click(object sender, System.EventArgs e)
  	{
      m_ToolStripMenuItemUseMC.Checked = !m_ToolStripMenuItemUseMC.Checked;

      if (m_dxCtrl.Scene != null)
      {
      	// The check state flips even without a scene or provider, so it still decides what
      	// MaterialColor returns later.
      	if ( m_prv != null )
        	((IDXObject)m_prv).MaterialColor = MaterialColor;

        m_dxCtrl.SetSceneChanged();
      }
    }

    public void m_ToolStripMenuItemMaterialColor_Click(object sender, System.EventArgs e)
    {
      Color c = GetColor( m_fgColorMaterial );
      if ( !c.IsEmpty )
      {
        m_fgColorMaterial = c;

        if (m_dxCtrl.Scene != null)
        {
          if ( m_prv != null )
            m_prv.MaterialColor = MaterialColor;

          m_dxCtrl.SetSceneChanged();
        }
      }
    }

    /// <summary>
    /// Switches the provider between multi-resolution and single resolution under a wait cursor.
    /// The check flips even when there is nothing to switch, and OnMouseWheel reads it.
    /// </summary>
    public void ToolStripMenuItem8_Click(object sender, EventArgs e)
    {
      ToolStripMenuItem8.Checked = !ToolStripMenuItem8.Checked;

      if (m_dxCtrl.Scene != null)
        if (MeshProvider != null)
        {
          Cursor oldcur = Cursor;
          Cursor = Cursors.WaitCursor;
          if (ToolStripMenuItem8.Checked)
            MeshProvider.SetMultiRes();
          else
            MeshProvider.SetOneRes();

          Cursor = oldcur;
        }
    }

    /// <summary>
    /// Works only in multi-resolution mode. A forward wheel step passes a factor of 2, and a
    /// backward step or a zero delta passes 0.5.
    /// </summary>
    protected override void OnMouseWheel(MouseEventArgs e)
    {
      double factor = ( e.Delta > 0 ) ? 2.0 : 0.5;

      if (m_dxCtrl.Scene != null && MeshProvider != null && ToolStripMenuItem8.Checked )
        MeshProvider.ApplyProgressiveFactor( factor );
    }

    #region DragDrop
    /// <summary>
    /// Only file drops are accepted, as a copy; anything else shows the no-drop cursor.
    /// </summary>
    public void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
    {
      // мы будем копировать данные
      e.Effect = ( e.Data.GetDataPresent( System.Windows.Forms.DataFormats.FileDrop ) ) ?
        System.Windows.Forms.DragDropEffects.Copy : System.Windows.Forms.DragDropEffects.None;
    }

    /// <summary>
    /// Dropped files are added without clearing the scene. Then the cameras are parked and centred.
    /// </summary>
    protected void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
    {
      string[] fns = e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop) as string[];
      if (fns != null && fns.Length > 0)
      {
        addfiles(fns, false);

        // When this control sits in a tab page with an empty title, the first dropped path becomes
        // the title.
        TabPage tp = this.Parent as TabPage;
        if (tp != null)
          if ( (tp.Text == null) || (tp.Text == "") )
            tp.Text = fns[0];

        // Parks the cameras even when addfiles already did so for an empty scene.
        DoInitCameras();
        m_dxCtrl.Scene.Camera.ParkCenter( false );
      }
    }
    #endregion

    private void DxEditControl_Load(object sender, System.EventArgs e)
    {
    }
    #endregion
    #endregion

    #region
    public void ToolStripMenuItem9_Click(object sender, System.EventArgs e)
    {
      if (m_dxCtrl.Scene == null)
        return;

      DxLight dlg = new DxLight(m_dxCtrl);
      dlg.ShowDialog(this);
    }

    public S3DirectX Scene { get { return m_dxCtrl.Scene; } }

    public virtual void SetMeshInfoItem(string name, bool show, bool movable)
    { }

    /// <summary>
    /// The host sets these callback properties. In this class only OnLoadHandler is called, from
    /// OnHandleCreated; the others are just stored and returned.
    /// </summary>
    BeforeCleareHandler m_BeforeCleareHandler;
    public virtual BeforeCleareHandler BeforeCleareHandler
    {
      get { return m_BeforeCleareHandler;  }
      set { m_BeforeCleareHandler = value; }
    }

    AutoAlignHandler m_AutoAlignHandler;
    public virtual AutoAlignHandler AutoAlignHandler
    {
      get { return m_AutoAlignHandler;  }
      set { m_AutoAlignHandler = value; }
    }

    AlignInfoHandler m_AlignInfoHandler;
    public virtual AlignInfoHandler AlignInfoHandler
    {
      get { return m_AlignInfoHandler;  }
      set { m_AlignInfoHandler = value; }
    }

    GeneralHandler m_OnLoadHandler;
    public virtual GeneralHandler OnLoadHandler
    {
      get { return m_OnLoadHandler;  }
      set { m_OnLoadHandler = value; }
    }

    /// <summary>
    /// Runs the load callback each time the window handle is created, after the base class has
    /// finished its handling.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);

      if ( m_OnLoadHandler != null )
        m_OnLoadHandler();
    }

    FillAreaHandler m_FillAreaHandler;
    public virtual FillAreaHandler FillAreaHandler
    {
      get { return m_FillAreaHandler;  }
      set { m_FillAreaHandler = value; }
    }

    MarkAreaHandler m_MarkAreaHandler;
    public virtual MarkAreaHandler MarkAreaHandler
    {
      get { return m_MarkAreaHandler;  }
      set { m_MarkAreaHandler = value; }
    }

    AskPointHandler m_AskPointHandler;
    public virtual AskPointHandler AskPointHandler
    {
      get { return m_AskPointHandler;  }
      set { m_AskPointHandler = value; }
    }

    SwapMoveHandler m_SwapMoveHandler;
    public virtual SwapMoveHandler SwapMoveHandler
    {
      get { return m_SwapMoveHandler;  }
      set { m_SwapMoveHandler = value; }
    }

    OkBtnHandler m_OkBtnHandler;
    public virtual OkBtnHandler OkBtnHandler
    {
      get { return m_OkBtnHandler;  }
      set { m_OkBtnHandler = value; }
    }

    SaveBtnHandler m_SaveBtnHandler;
    public virtual SaveBtnHandler SaveBtnHandler
    {
      get { return m_SaveBtnHandler;  }
      set { m_SaveBtnHandler = value; }
    }

    public virtual MI_WMColored GetMeshInfo(string mName)
    {
      if ( MeshProvider != null )
	      return MeshProvider.GetMMI(mName);

      return null;
    }

    public virtual void SetMeshInfo(MMI mi)
    { }

    public virtual Matr GetMeshTrans(string mName)
    {
      return MeshProvider.GetMeshTrans(mName);
    }

    public virtual void SetMeshTrans(string mName, Matr ct)
    {
		  MeshProvider.SetMeshTrans(mName, ct);
    }

    bool m_bCanChangeGroups;
    public virtual bool CanChangeGroups
    {
      get { return m_bCanChangeGroups; }
      set { m_bCanChangeGroups = value; }
    }

    IMeshParam m_mp = new MeshParamNF();
    public virtual IMeshParam MeshParamObj
    {
      get { return m_mp; }
      set { m_mp = value; }
    }

    public virtual void SetSceneChanged()
    {
      m_dxCtrl.SetSceneChanged();
    }

    public virtual void ResetView()
    {
    }

    public virtual void RegenAll()
    { }

    /// <summary>
    /// Asks the named mesh to drop its built instance through OnClearInstance.
    /// </summary>
    public virtual void RegenMesh( string mName )
    {
      MI_WMColored mi = GetMeshInfo( mName );
      mi.OnClearInstance();
    }

    public virtual DXPAGES Pages
    {
      get { return DXPAGES.ALL; }
      set { }
    }

    public virtual ColorObject ColorSheme
    {
      get { return m_colors; }
      set { m_colors = value; }
    }

    public virtual bool CreateBoundBoxMesh(VD3 ptmin, VD3 ptmax, System.Drawing.Color c)
    {
      return false;
    }

    public virtual MeshBndBox GetBoundBox()
    {
      return null;
    }

    /// <summary>
    /// Returns a new empty list on each call.
    /// </summary>
    public virtual ArrayList SelectedMeshs
    {
      get { return new ArrayList(); }
    }

    public virtual CreateMeshHandler FileMeshHandler
    {
      get { return new CreateMeshHandler(CreateMeshHandler); }
    }

    public virtual IMLVControl ListView
    {
      get { return null; }
    }

    /// <summary>
    /// The setter ignores its value; m_prv is only ever assigned by the lazy creation in the add
    /// methods.
    /// </summary>
    public virtual MeshProvider MeshProvider
    {
      get { return m_prv; }
      set { }
    }

    private void m_miAbout_Click(object sender, System.EventArgs e)
    {
      using ( About aboutdlg = new About("RalvivikEdit") )
			aboutdlg.ShowDialog();
    }

		public virtual bool TwoScenes
		{
      get { return false; }
      set { }
    }

    /// <summary>
    /// Runs on every idle message. Save All Points and the subset toolbar are enabled while any
    /// point cloud is loaded, and Save Mesh while the provider holds at least one entry.
    /// </summary>
    private void IdleHandlerFun(object source, EventArgs e)
		{
      ts_subset.Enabled = m_miSavepts.Enabled = HasPts();
      m_miSave.Enabled = ( MeshProvider != null && MeshProvider.Count > 0 );
    }

    /// <summary>
    /// Exports one provider entry through MeshConverter, passing its key as the source name. The
    /// user picks the entry when there is more than one.
    /// </summary>
    public void m_miSave_Click(object sender, System.EventArgs e)
    {
      string[] names = MeshProvider.MeshKeys;
      string name = null;
      // A single entry is taken without asking.
      if ( names.Length > 1 )
      {
        using ( Choose1StrDlg dlg = new Choose1StrDlg() )
        {
          dlg.SetStrings( names );
          if ( dlg.ShowDialog( this ) != DialogResult.OK )
            return;
          name = dlg.GetStr();
        }
      }
      else
      {
        name = names[0];
      }

      string newname = Shell.ChooseFileForSave( "Choose file to export in",
        "RalvivikModeler files(*.msh)|*.msh|Open Inventor files(*.iv)|*.iv|AutoCAD files(*.dxf)|*.dxf|" +
        "Obj files(*.obj)|*.obj|Stl files(*.stl)|*.stl|XYZ files(*.xyz)|*.xyz",
        null
      );

      if ( newname == null )
        return;

      // The format follows the typed extension, and unknown ones default to IV. Only .msh uses
      // scale 1; all others use 1000. So "a.obj" gives OBJ at 1000 and "a.msh" gives PLAIN at 1.
      // ".ply" is handled though the filter does not offer it.
      MeshType mt = MeshType.IV;
      string ext = Path.GetExtension( newname.ToLower() );
      double scale = 1000;
      switch( ext.TrimStart( '.' ) )
      {
        case "dxf":
          mt = MeshType.DXF;
          break;

        case "obj":
          mt = MeshType.OBJ;
          break;

        case "msh":
          scale = 1;
          mt = MeshType.PLAIN;
          break;

        case "stl":
          mt = MeshType.STL;
          break;

        case "ply":
          mt = MeshType.PLY;
          break;

        case "xyz":
          mt = MeshType.XYZ;
          break;
      }

      MeshConverter.Save( name, newname, mt, scale, false, null );
    }

    public virtual bool PickMode
    {
      get { return false; }
      set { }
    }

    public virtual IAlignControl AlignControl
    {
      get { return null; }
    }

    /// <summary>
    /// Collects the provider entries whose instance is an IDXObject, in key order. The point-cloud
    /// helpers and the enumerator members below all walk this list.
    /// </summary>
    private ArrayList PrvDXObs()
    {
      ArrayList res = new ArrayList();
      if ( m_prv != null )
      {
        foreach ( string key in m_prv.MeshKeys )
        {
          MI_WMColored mi = m_prv.GetMMI( key );
          IDXObject dxo = mi.Instance as IDXObject;
          if ( dxo != null )
          {
            res.Add( mi );
          }
        }
      }

      return res;
    }

    public bool HasPts()
    {
      foreach ( MI_WMColored mi in PrvDXObs() )
      {
        if ( mi.Instance is IPointCloud )
          return true;
      }
      return false;
    }

    /// <summary>
    /// HasPtsWa, FirstPtsWa and FirstPtsWaEx look only at clouds whose enumerator reports HasA, and
    /// the last two return the first match in key order.
    /// </summary>
    public bool HasPtsWa()
    {
      foreach ( MI_WMColored mi in PrvDXObs() )
      {
        IPointCloud ipc = mi.Instance as IPointCloud;
        if ( ipc != null && ipc.VertexEnum.HasA )
          return true;
      }
      return false;
    }

    public IPointCloud FirstPtsWa()
    {
      foreach ( MI_WMColored mi in PrvDXObs() )
      {
        IPointCloud ipc = mi.Instance as IPointCloud;
        if ( ipc != null && ipc.VertexEnum.HasA )
          return ipc;
      }
      return null;
    }

    public MI_WMColored FirstPtsWaEx()
    {
      foreach ( MI_WMColored mi in PrvDXObs() )
      {
        IPointCloud ipc = mi.Instance as IPointCloud;
        if ( ipc != null && ipc.VertexEnum.HasA )
          return mi;
      }
      return null;
    }

    /// <summary>
    /// Passes this control as the point source, so the exporter reads every cloud through Reset,
    /// MoveNext and Current with each cloud's world matrix applied.
    /// </summary>
    public void m_miSavepts_Click(object sender, System.EventArgs e)
    {
      if ( HasPts() == false )
        return;

      try
      {
        PtsExportFormat fmt = PtsExportFormat.UNKNOWN;
        string w = PtbExporter.ChooseOutputFile( "", ref fmt );
        if ( w != null )
          PtbExporter.Export( this, w );
      }
      catch (Exception err)
      {
        MessageBox.Show( this, err.Message, "error" );
      }
    }

    /// <summary>
    /// Reads the "DxEdit" section. Colors are stored as ARGB integers, and a missing key leaves the
    /// current value. The view then reads its own settings.
    /// </summary>
    public virtual void SyncUp( IVParams pars )
    {
      IVParams rp = pars.GetSection( "DxEdit" );

      if ( rp.Has( "FGDX1_Color" ) )
        m_fgColorFixed = Color.FromArgb( rp.GetInt("FGDX1_Color") );

      if ( rp.Has( "FGDX2_Color" ) )
        m_fgColorMovable = Color.FromArgb( rp.GetInt("FGDX2_Color") );

      if ( rp.Has( "BGDX_Color" ) )
        m_dxCtrl.BackColor = Color.FromArgb( rp.GetInt("BGDX_Color") );

      if ( rp.Has( "MATERIAL_Color" ) )
        m_fgColorMaterial = Color.FromArgb( rp.GetInt("MATERIAL_Color") );

      if ( rp.Has( "Use_units_conversion" ) )
        menu_useunitsdlg.Checked = rp.GetBool("Use_units_conversion");

      m_dxCtrl.SyncUp( pars );
    }

    /// <summary>
    /// Writes the same keys SyncUp reads, plus the renderer options, and then the view's own
    /// settings.
    /// </summary>
    public virtual void SyncDown( IVParams pars )
    {
      IVParams rp = pars.GetSection( "DxEdit" );

      rp.Set( "FGDX1_Color", m_fgColorFixed.ToArgb() );
      rp.Set( "FGDX2_Color", m_fgColorMovable.ToArgb() );
      rp.Set( "BGDX_Color", m_dxCtrl.BackColor.ToArgb() );
      rp.Set( "MATERIAL_Color", m_fgColorMaterial.ToArgb() );
      rp.Set( "Use_units_conversion",menu_useunitsdlg.Checked );

      RendererOpt.SyncDown( rp );
    
      m_dxCtrl.SyncDown( pars );
    }

    /// <summary>
    /// Makes the home-mode items act like radio items through DefaultItem, then homes the camera
    /// with the new choice.
    /// </summary>
    private void OnHomeModeMenu_Click(object sender, System.EventArgs e)
    {
      foreach ( MenuItem mi in menuHomeMode.MenuItems )
        mi.DefaultItem = false;

      ((MenuItem)sender).DefaultItem = true;
      OnHomeClicked();
    }

    /// <summary>
    /// Parks the active camera far away. The flag is true when the Spherical item is the default
    /// item.
    /// </summary>
    private void OnHomeClicked()
    {
      m_dxCtrl.Scene.Camera.Park( m_dxCtrl.DXObjects, ECameraPosition.PositionFar, m_miNormal.DefaultItem != true );
      m_dxCtrl.SetSceneChanged();
    }

    /// <summary>
    /// Writes only the scene's settings, which include the camera, to an XML file; loading reads
    /// them back and refreshes the property pages.
    /// </summary>
    public void m_miSaveCamDump_Click(object sender, System.EventArgs e)
    {
      string fn = Shell.ChooseFileForSave( "Choose file", "XML files(*.xml)|*.xml", null );
      if ( fn != null )
      {
        CameraPreferences pref = new CameraPreferences( fn );
        m_dxCtrl.Scene.SyncDown( pref.Pre );
        pref.Save();
      }
    }

    public void m_miLoadCamDump_Click(object sender, System.EventArgs e)
    {
      OpenFileDialog dlg = new OpenFileDialog();
      dlg.Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
      dlg.DefaultExt = ".xml";
      dlg.CheckFileExists = true;
      dlg.CheckPathExists = true;

      if ( dlg.ShowDialog() == DialogResult.OK )
      {
        CameraPreferences pref = new CameraPreferences( dlg.FileName );
        pref.Load();
        m_dxCtrl.Scene.SyncUp( pref.Pre );
        m_dxCtrl.UpdatePropertyPages();
      }
    }

    private void m_miCamDump_Popup(object sender, System.EventArgs e)
    {
    
    }

    /// <summary>
    /// newRebarHeight is always 0, so reBar1 is sized to zero height at full width and the view
    /// panel gets the whole client height minus the status bar. For example, a 792x557 client with
    /// a 22-pixel status bar gives the panel (0,0,792,535).
    /// </summary>
    private void DxEditControl_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
    {
      SuspendLayout();
      if ( reBar1 != null && this.m_panelForView != null )
      {
        Size sz = ClientSize;
        int newRebarHeight = 0;
        // Compares against the cached size so SetBounds and the panel bounds are applied only when
        // they change.
        if ( newRebarHeight != LastRebarH || sz.Width != LastRebarW )
        {
          LastRebarH = newRebarHeight;
          LastRebarW = sz.Width;
          reBar1.SetBounds(0, 0, LastRebarW, LastRebarH, BoundsSpecified.All);
        }

        // toolbars | main | status bar
        Rectangle bounds = new Rectangle(0, newRebarHeight, sz.Width, sz.Height - (newRebarHeight+statusBar1.Height) );
        if ( this.m_panelForView.Bounds != bounds )
          this.m_panelForView.Bounds = bounds;
      }
      ResumeLayout(false);
    }

    /// <summary>
    /// Reruns the manual layout on every resize.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged (e);

      DxEditControl_Layout(null, null);
    }
    #endregion

    public ArrayList DXObjects { get { return m_dxCtrl.DXObjects; } }

    public void LoadToolBarPosition()
    {
      LoadToolBarPosition( toolStripContainer1 );
    }

    /// <summary>
    /// Only strips currently in the top panel are moved. Each saved entry is matched by Name, sized
    /// and placed, then added to the panel named by its parent element ("Top", "Bottom", "Left" or
    /// "Right", as SaveInPanel writes them). Strips without a saved entry go back on top. Errors
    /// are logged, and layout is resumed in either case.
    /// </summary>
    public void LoadToolBarPosition( ToolStripContainer rb )
    {
      try
      {
        // When the file does not exist yet, the else branch below first creates it from the
        // embedded default layout.
        m_ToolStripPanelFile = Path.Combine( Preferences.ApplicationDirectory, "Rebar.xml" );
        if (File.Exists( m_ToolStripPanelFile ))
        {
          try
          {
            rb.ContentPanel.SuspendLayout();
            rb.TopToolStripPanel.SuspendLayout();
            rb.BottomToolStripPanel.SuspendLayout();
            rb.LeftToolStripPanel.SuspendLayout();
            rb.RightToolStripPanel.SuspendLayout();
            rb.SuspendLayout();

            // 1. fill array with controls
            ArrayList lst = new ArrayList();
            // The strips are copied to a list before the panel is cleared, because clearing would
            // leave nothing to match.
            foreach ( ToolStrip ts in rb.TopToolStripPanel.Controls )
              lst.Add( ts );
        
            // 2. Clear all controls
            rb.TopToolStripPanel.Controls.Clear();

            // 3. Load XML
            XmlDocument doc = new XmlDocument();
            // With no resolver, the loader fetches nothing the document points to outside itself.
            doc.XmlResolver = null;
            doc.Load( m_ToolStripPanelFile );

            XmlElement xmlDocEl = doc.DocumentElement;
            ToolStripContainer tsc = rb;
            ToolStripPanel rp = tsc.TopToolStripPanel;
            ToolStripPanel lp = tsc.BottomToolStripPanel;
            ToolStripPanel tp = tsc.LeftToolStripPanel;
            ToolStripPanel bp = tsc.RightToolStripPanel;
            // 4. get childs of top element and insert it sequentially in all
            foreach ( XmlNode xn in xmlDocEl )
            {
              XmlElement xe = xn as XmlElement;
              if ( xe != null )
              {
                foreach ( XmlNode xts in xe )
                {
                  XmlElement ets = xts as XmlElement;
                  if ( ets != null )
                  {
                    // now check what it is...
                    string name = ets.GetAttribute("Name");

                    // the idea is search for name in "lst" and place it in proper location
                    ToolStrip ctl = null;
                    foreach ( Control c in lst )
                      if ( c.Name == name )
                      {
                        ctl = c as ToolStrip;
                        break;
                      }
                
                    if ( ctl != null )
                    {
                      // remove it from lst
                      lst.Remove( ctl );

                      // A missing attribute reads as "", so int.Parse throws, and the whole load
                      // falls to the logging catch.
                      int width = int.Parse( ets.GetAttribute( "Width" ) );
                      int height = int.Parse( ets.GetAttribute( "Height" ) );
                      int locationx = int.Parse( ets.GetAttribute( "X" ) );
                      int locationy = int.Parse( ets.GetAttribute( "Y" ) );

                      ctl.Size = new Size( width, height );
                      ctl.Location = new Point( locationx, locationy );

                      // Elements named anything else are skipped, and their strip is not added
                      // back to any panel.
                      switch ( xe.Name )
                      {
                        case "Top": rp.Controls.Add( ctl ); break;
                        case "Bottom": lp.Controls.Add( ctl ); break;
                        case "Left": tp.Controls.Add( ctl ); break;
                        case "Right": bp.Controls.Add( ctl ); break;
                      }
                    }
                  }
                }
              }
            }

            // and finally add all "not-found" tools to top
            foreach ( Control ctl in lst )
              rb.TopToolStripPanel.Controls.Add( ctl );
          }
          catch ( Exception err )
          {
            LogWin.TraceError( err );
            // Just ignore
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
          SectionedParams dummy = new SectionedParams();

          XmlDocument doc = new XmlDocument();
          doc.XmlResolver = null;
          // Copies the embedded default layout into the application directory, then loads again.
          // The file now exists, so the recursion goes one level deep.
          Stream resEvents = GRes.Inst(typeof(DxView)).ResourceStream("Rebar.xml");
          doc.Load(resEvents);
          doc.Save( m_ToolStripPanelFile );

          LoadToolBarPosition( rb );
        }
      }
      catch (Exception ex )
      {
        LogWin.TraceError( ex );
      }
    }
    /// <summary>
    /// Writes one element per panel, named after its Dock value, with one ToolStrip child per strip
    /// holding size, location and name. LoadToolBarPosition reads exactly this shape.
    /// </summary>
    private void SaveInPanel(ToolStripPanel t, XmlElement docEl)
    {
      string s = t.Dock.ToString();
      XmlElement dynEl = docEl.OwnerDocument.CreateElement( s );
      docEl.AppendChild(dynEl);

      // 2. Save all controls
      foreach (Control c in t.Controls)
      {
        ToolStrip ts = c as ToolStrip;
        if ( ts != null )
        {
          XmlElement xe = docEl.OwnerDocument.CreateElement( "ToolStrip" );
          // c is description of this window
          Size sz = c.Size;
          Point pt = c.Location;

          string name = c.Name;

          xe.SetAttribute("Width", sz.Width.ToString() );
          xe.SetAttribute("Height", sz.Height.ToString() );
          xe.SetAttribute("X", pt.X.ToString() );
          xe.SetAttribute("Y", pt.Y.ToString() );
          xe.SetAttribute("Name", name );

          dynEl.AppendChild( xe );
        }
      }
    }
    /// <summary>
    /// Creates the application directory if needed, then writes a Panels root with the four panels.
    /// Failures are logged and not shown.
    /// </summary>
    public void SaveToolBarPosition( ToolStripContainer rb )
    {
      if ( !Directory.Exists(Preferences.ApplicationDirectory) )
        Directory.CreateDirectory( Preferences.ApplicationDirectory );

      try
      {
        XmlDocument doc = new XmlDocument();

        // 1. Instance with top element
        XmlElement panelsEl = doc.CreateElement( "Panels" );
        doc.AppendChild(panelsEl);

        XmlElement xmlDocEl = doc.DocumentElement;
        ToolStripContainer tsc = rb;
        ToolStripPanel rp = tsc.TopToolStripPanel;
        SaveInPanel(tsc.TopToolStripPanel, xmlDocEl);
        SaveInPanel(tsc.BottomToolStripPanel, xmlDocEl);
        SaveInPanel(tsc.LeftToolStripPanel, xmlDocEl);
        SaveInPanel(tsc.RightToolStripPanel, xmlDocEl);

        // Uses the path set by LoadToolBarPosition.
        doc.Save(this.m_ToolStripPanelFile);
      }
      catch (Exception ex)
      {
        LogWin.TraceError( ex );
      }
    }

    public void ToolStripMenuItem12_Click(object sender, System.EventArgs e)
    {
      if (m_dxCtrl.Scene == null)
        return;

      DxPoint dlg = new DxPoint(m_dxCtrl);
      dlg.ShowDialog(this);
    }

    #region IProgress4
    public virtual int ProgressMax
    {
      get { return m_progressBar.Maximum; }
      set { m_progressBar.Maximum = value; }
    }

    /// <summary>
    /// Clamps to the bar's range first, so with a maximum of 100 a value of 150 shows as 100 and -5
    /// shows as the minimum.
    /// </summary>
    public virtual void SetProgress(int val)
    {
      if ( val > m_progressBar.Maximum )
        val = m_progressBar.Maximum;
      else if ( val < m_progressBar.Minimum )
        val = m_progressBar.Minimum;

      m_progressBar.Value = val;
      // Pumps messages so the bar repaints while long work runs on the UI thread.
      Application.DoEvents();
    }

    public virtual void Increment(int val)
    {
      m_progressBar.Increment( val );
    }

    public virtual int Progress
    {
      get { return m_progressBar.Value; }
    }

		public virtual void SetText(string txt)
    {
      readyStatusStripPanel1.Text = txt;
    }
    #endregion

    public void menuDXSettings_Click(object sender, System.EventArgs e)
    {
      if ( this.m_dxCtrl.Scene != null ) this.m_dxCtrl.Scene.ProcessSelectNewDevice();
    }

    /// <summary>
    /// After the user picks an image, it goes to the first fixed, visible MMI in key order only,
    /// and the method returns. Cancel, or having no provider, changes nothing.
    /// </summary>
    public void menuAttachTex_Click(object sender, System.EventArgs e)
    {
      if ( this.m_prv != null )
      {
        OpenFileDialog dlg = new OpenFileDialog();
        dlg.Filter = "Image files (*.bmp, *.jpg, *.png)|*.bmp; *.jpg; *.png|All Files (*.*)|*.*";
        dlg.DefaultExt = ".jpg";
        dlg.CheckFileExists = true;
        dlg.CheckPathExists = true;

        if ( dlg.ShowDialog() == DialogResult.OK )
        {
          foreach ( string key in m_prv.MeshKeys )
          {
            MI_WMColored mi = m_prv.GetMMI( key );
            MMI mmi = mi as MMI;
            // Other entries are never reached, so with several fixed visible meshes only the first
            // gets the texture.
            if ( mmi != null && !mmi.IsMovable && mmi.IsVisible ) 
            {
              mmi.TexFilename = dlg.FileName;
              m_dxCtrl.SetSceneChanged();
              return;
            }
          }
        }
        else
          return;
      }
      return;
    }

    /// <summary>
    /// Clears the texture of the first fixed, visible MMI that has one, then stops.
    /// </summary>
    public void menuDetachTex_Click(object sender, System.EventArgs e)
    {
      if ( this.m_prv != null )
      {
        foreach ( string key in m_prv.MeshKeys )
        {
          MI_WMColored mi = m_prv.GetMMI( key );
          MMI mmi = mi as MMI;
          if ( mmi != null && !mmi.IsMovable && mmi.IsVisible && mmi.TexFilename != "" ) 
          {
            mmi.TexFilename = "";
            m_dxCtrl.SetSceneChanged();
            return;
          }
        }
      }
      return;
    }

    /// <summary>
    /// Same selection rule as the texture handlers, for normal maps; detach clears the first fixed,
    /// visible MMI that has one.
    /// </summary>
    public void menuAttachNormMap_Click(object sender, System.EventArgs e)
    {
      if ( this.m_prv != null )
      {
        OpenFileDialog dlg = new OpenFileDialog();
        dlg.Filter = "BMP Files (*.bmp)|*.bmp|All Files (*.*)|*.*";
        dlg.DefaultExt = ".bmp";
        dlg.CheckFileExists = true;
        dlg.CheckPathExists = true;

        if ( dlg.ShowDialog() == DialogResult.OK )
        {
          foreach ( string key in m_prv.MeshKeys )
          {
            MI_WMColored mi = m_prv.GetMMI( key );
            MMI mmi = mi as MMI;
            if ( mmi != null && !mmi.IsMovable && mmi.IsVisible ) 
            {
              mmi.NormMapFilename = dlg.FileName;
              m_dxCtrl.SetSceneChanged();
              return;
            }
          }
        }
        else
          return;
      }
      return;
    }

    public void menuDetachNormMap_Click(object sender, System.EventArgs e)
    {
      if ( this.m_prv != null )
      {
        foreach ( string key in m_prv.MeshKeys )
        {
          MI_WMColored mi = m_prv.GetMMI( key );
          MMI mmi = mi as MMI;
          if ( mmi != null && !mmi.IsMovable && mmi.IsVisible && mmi.NormMapFilename != "" ) 
          {
            mmi.NormMapFilename = "";
            m_dxCtrl.SetSceneChanged();
            return;
          }
        }
      }
      return;
    }

    /// <summary>
    /// Only files added afterwards are affected; addfiles reads this check.
    /// </summary>
    public void menu_useunitsdlg_Click(object sender, System.EventArgs e)
    {
      this.menu_useunitsdlg.Checked = !this.menu_useunitsdlg.Checked;
    }

    private void menu_systemoptions_Click(object sender, System.EventArgs e)
    {
      RendererOpt dlg = new RendererOpt();
      dlg.ShowDialog(this);
    }

    /// <summary>
    /// Copies a 4x4 matrix from [row,col] doubles into the DirectX fields Mrc, narrowing each value
    /// to float.
    /// </summary>
    private Matrix ToDX( norlania.lib.math.geom.Matr _m )
    {
      Matrix res = new Matrix();

      double [,]dif = _m.ToDouble();
      res.M11 = (float)dif[0,0];
      res.M12 = (float)dif[0,1];
      res.M13 = (float)dif[0,2];
      res.M14 = (float)dif[0,3];

      res.M21 = (float)dif[1,0];
      res.M22 = (float)dif[1,1];
      res.M23 = (float)dif[1,2];
      res.M24 = (float)dif[1,3];

      res.M31 = (float)dif[2,0];
      res.M32 = (float)dif[2,1];
      res.M33 = (float)dif[2,2];
      res.M34 = (float)dif[2,3];

      res.M41 = (float)dif[3,0];
      res.M42 = (float)dif[3,1];
      res.M43 = (float)dif[3,2];
      res.M44 = (float)dif[3,3];

      return res;
    }

	  /// <summary>
	  /// Computes transforms from the marker set relative to _sBase. They are applied to meshes
	  /// with matching keys in every markers viewer's view, not only this control's. Nothing is
	  /// shown when no transforms come back, and errors are shown in a message box.
	  /// </summary>
	  public void MergeHandler( string _sBase )
  	{
		  try
  		{
        ucMarkers3d mp = m_dxCtrl.DockingManager.GetToolWindow("Markers") as ucMarkers3d;
        // The result maps mesh keys to Matr transforms; keys that are not in it keep their world
        // matrix.
        Hashtable mts = melvania.DxExport.Trans.Transform.FindTrans( mp.Markers, _sBase );
		    if ( mts != null )
		    {
          // Apply transformation for all models in this scene
          ArrayList app = Markers3D.Markers.Viewers;
          // Each viewer redraws once after all its providers are updated.
          foreach ( object o in app )
            if ( o is ucMarkers3d )
            {
              ucMarkers3d mm = o as ucMarkers3d;
              DXControl dxc = mm.DX;
              foreach ( object oo in dxc.DXObjects )
                if ( oo is MeshProvider )
                {
                  MeshProvider mpp = oo as MeshProvider;
                  foreach ( string s in mpp.MeshKeys )
                  {
                    MI_WMColored mmi = mpp.GetMMI( s );
                    if ( mts.ContainsKey( s ) )
                    {
                      Matr m1 = (Matr)mts[s];
                      mmi.WM = ToDX( m1 );
                    }
                  }
                }

              dxc.SetSceneChanged();
            }
          MessageBox.Show( "Done" );
		    }
		  }
		  catch (System.Exception rm)
		  {
        MessageBox.Show(rm.Message);
		  }
  	}

    /// <summary>
    /// Builds a culling filter for the first cloud that has the A channel, with that cloud's world
    /// matrix. Current view and projection are used, and when a rectangle is given it is taken in
    /// view-control pixels. Returns null when no such cloud exists.
    /// </summary>
    public Ver3AEnumFiltered GetFilteredIterator( Rectangle r, bool bClearIn )
    {
      MI_WMColored mm = FirstPtsWaEx();
      if ( mm == null )
        return null;
      IPointCloud ipc = mm.Instance as IPointCloud;
      if ( ipc == null )
        return null;

      CULLINFO ci = new CULLINFO( mm.WM, bClearIn );
      // Matrices are rebuilt first so the cull data matches the current camera.
      m_dxCtrl.Scene.BuildMatrices( m_dxCtrl.Scene.Renderer );
      if ( r != Rectangle.Empty )
        ci.Update( m_dxCtrl.Scene.Renderer.Transform.View,
          m_dxCtrl.Scene.Renderer.Transform.Projection,
          r, m_dxCtrl.Width, m_dxCtrl.Height );
      else
        ci.Update( m_dxCtrl.Scene.Renderer.Transform.View,
          m_dxCtrl.Scene.Renderer.Transform.Projection );
      Ver3AEnumFiltered ve = new Ver3AEnumFiltered( ipc.VertexEnum, ci );
      return ve;
    }

    /// <summary>
    /// Returns a table mapping a culling enumerator for each loaded cloud to its world matrix.
    /// </summary>
    public Hashtable GetFilteredIterators( Rectangle r, bool bClearIn )
    {
      Hashtable res = new Hashtable();

      // Get all visualizing objects
      foreach ( MI_WMColored mmi in PrvDXObs() )
      {
        IPointCloud ipc = mmi.Instance as IPointCloud;
        if ( ipc == null )
          continue;
        CULLINFO ci = new CULLINFO( mmi.WM, bClearIn );

        // Check if visible
        m_dxCtrl.Scene.BuildMatrices( m_dxCtrl.Scene.Renderer );
        if ( r != Rectangle.Empty )
          ci.Update( m_dxCtrl.Scene.Renderer.Transform.View,
            m_dxCtrl.Scene.Renderer.Transform.Projection,
            r, m_dxCtrl.Width, m_dxCtrl.Height );
        else
          ci.Update( m_dxCtrl.Scene.Renderer.Transform.View,
            m_dxCtrl.Scene.Renderer.Transform.Projection );

        // инициализируемся для того чтобы старое (известное) удалилось, а
        // будет создано новое.
        if (ipc.VertexEnum is Ver3AEnumBBoxFiltered)
        {
          Ver3AEnumBBoxFiltered vf = ipc.VertexEnum as Ver3AEnumBBoxFiltered;
          // Setting the percent to 100 leaves the displayed cloud at full density after the call.
          if ( vf.Iterator is Vert3EnumP )
          {
            (vf.Iterator as Vert3EnumP).Percent = 100;
            vf.Init();
          }
        }

        Ver3AEnumFiltered ve = new Ver3AEnumFiltered( ipc.VertexEnum, ci );

        // The enumerator is the key, so each cloud gets its own entry even when two share a world
        // matrix.
        res.Add( ve, mmi.WM );
      }

      return res;
    }

    /// <summary>
    /// Adds an external point source under skey, made unique if it matches an existing key ignoring
    /// case, with world matrix _wm. Errors are logged, not shown. The menu is rebuilt, and the
    /// cameras are parked only when the scene was empty.
    /// </summary>
    public void addIterator( string skey, IVertexEnumerator iv, Matrix _wm)
    {
      // Here we are assuming only one "view-settings", I don't know
      // if it make sense (?) if we have more than one "views" of the
      // same scene in Markers57 (in fact the related window shoud not be open)
      bool doinit = (m_dxCtrl.Mode == EMode.Undef) ? true : false;
      Cursor oldcur = Cursor;
      try
      {
        if(m_prv == null)
        {
          m_prv = new MeshProvider(m_dxCtrl);
          ucMarkers3d mp = m_dxCtrl.DockingManager.GetToolWindow("Markers") as ucMarkers3d;
          mp.MergeHandler = new GeneralStringHandler( MergeHandler );
        }

        m_dxCtrl.DXObjects.Remove( m_prv );
        m_dxCtrl.DXObjects.Add( m_prv );

        MI_WMColored instance = null;

        // Unlike AddMesh, Name is set to the final key because there is no file path.
        string finalKey = skey;
			
        foreach (string sMeshKey in MeshProvider.MeshKeys)
          if ( sMeshKey.ToLower() == skey.ToLower() )
          {
            finalKey = MeshProvider.UniqKey( skey );
            break;
          }

        // A percent filter at 100 lets cs_PToSow change the density of this cloud later.
        iv = new Vert3EnumP( iv, 100 );
        iv = new Ver3AEnumBBoxFiltered( iv );

        PointCloud pc = new PointCloud();
        pc.VertexEnum = iv;

        instance = new DXObjectVisitorI( pc, finalKey,
          MeshStatus.Fixed, true,
          Matr.Identity, m_fgColorFixed );

        if ( instance != null )
        {
          instance.WM = _wm;
          instance.Name = finalKey;

          instance.OnDxColorChanged += new OnDxColorChangedHandler( OnColorChanged );

          MeshProvider.AddMMI( instance );
          if ( m_dxCtrl.Mode == EMode.Undef )
            m_dxCtrl.Mode = EMode.ModeExamine;

          m_dxCtrl.SetSceneChanged();
        }

        // Rebuilds the menu here, unlike AddMesh, whose callers do it after a batch.
        UpdateMenu();
        if ( doinit )
          DoInitCameras();
      }

      catch (Exception err)
      {
        LogWin.TraceError( err );
      }
      finally
      {
        Cursor = oldcur;
      }
    }

    public DXControl GetDxControl()
    { return m_dxCtrl; }

    /// <summary>
    /// Looks the tool window up on each access; the result is null when it is missing or of another
    /// type.
    /// </summary>
    public ucMarkers3d Markers3D
    {
      get { return m_dxCtrl.DockingManager.GetToolWindow("Markers") as ucMarkers3d; }
    }

    private System.Windows.Forms.ToolStrip ts_subset;

    /// <summary>
    /// Builds the one-button Subset strip that switches MouseEvt into rectangle drawing.
    /// </summary>
    public void AddBoxToolbar( System.Windows.Forms.ToolStripPanel bar )
    {
			ts_subset = new ToolStrip();
			ts_subset.Dock = System.Windows.Forms.DockStyle.Top;
			ts_subset.Location = new System.Drawing.Point(0, 0);
			ts_subset.ImageList = this.imageDraw;
			// OnLostCapture finds this strip by the name "Draw" to uncheck its button.
			ts_subset.Name = "Draw";
			ts_subset.TabIndex = 0;
			ts_subset.TabStop = false;

			bar.Controls.Add(ts_subset);

      ToolStripButton tb = new ToolStripButton();
			tb.ImageIndex = 0;
			tb.ToolTipText = "Subset";
      tb.Click += new System.EventHandler(AddBoxHandler);

			ts_subset.Items.Add(tb);
		}
		
    /// <summary>
    /// Toggles rectangle drawing.
    /// </summary>
    public void AddBoxHandler(object ob, System.EventArgs ev)
    {
			((ToolStripButton)ob).Checked = !((ToolStripButton)ob).Checked;
			b_inDraw = ((ToolStripButton)ob).Checked;

			// Turning drawing off drops an unfinished rectangle without calling OnDragStop.
			if ( !b_inDraw )
				m_rect = null;
    }

		private ToolRect m_rect;
		public ToolRect RectTool { get { return m_rect; } }
    /// <summary>
    /// Ends the current rectangle drag. When the host has set CaptureLostHandler, it is called, and
    /// then the Subset button is unchecked and drawing mode ends. Without that handler, drawing
    /// stays on, and the next left-button event starts a new rectangle because m_rect is cleared.
    /// </summary>
    public void OnLostCapture()
    {
			if( m_rect != null )
			{
				m_rect.OnDragStop( m_dxCtrl );

				if ( CaptureLostHandler != null )
        {
					CaptureLostHandler();
          // The button is found by strip name among reBar1's controls; a strip moved to another
          // panel by the saved layout is not searched.
          foreach (Control c in this.reBar1.Controls)
          {
            if (c is ToolStrip)
            {
              ToolStrip ls = c as ToolStrip;
              if ( ls.Name == "Draw" )
              {
                ((ToolStripButton)ls.Items[0]).Checked = false;
                this.b_inDraw = false;
                break;
              }
            }
          }
        }
				// Cleared in both branches, so each drag gets a fresh ToolRect.
				m_rect = null;
			}
    }

    /// <summary>
    /// True while the Subset button is checked; MouseEvt then sends mouse input to the rectangle
    /// tool instead of the view.
    /// </summary>
    private bool b_inDraw;
    /// <summary>
    /// Call back для передачи управления в Host''у конкретные действия.
    /// </summary>
    public DXControl.CaptureLost CaptureLostHandler;
    /// <summary>
    /// The number of points returned since Reset, starting at -1, so the first successful MoveNext
    /// sets it to 0 and IsFirst turns true.
    /// </summary>
    private int m_num;
    /// <summary>
    /// The enumerator of the cloud being walked. Null after Reset until MoveNext takes the first
    /// queued one.
    /// </summary>
    private IVertexEnumerator m_iv;

    #region IVertexEnumerator Members

    /// <summary>
    /// Sums the counts of every loaded cloud, whatever the enumeration position.
    /// </summary>
    public int Count
    {
      get
      {
        int k = 0;
        // Get all visualizing objects
        foreach ( MI_WMColored mmi in PrvDXObs() )
        {
          IPointCloud ipc = mmi.Instance as IPointCloud;
          if ( ipc == null )
            continue;
          k += ipc.VertexEnum.Count;
        }

        return k;
      }
    }

    /// <summary>
    /// Reports one segment. GetCount returns Count for 0 or 1 and -1 for any higher segment, so
    /// GetCount(2) is -1.
    /// </summary>
    public int Segments
    {
      get { return 1; }
    }

    public bool IsFirst
    {
      get
      {
        return m_num == 0;
      }
    }
    /// <summary>
    /// While walking, answers for the current cloud. Otherwise it answers for the first cloud in
    /// key order, so mixed clouds can give different answers at different times.
    /// </summary>
    public virtual bool HasA
    {
      get
      {
        if ( m_iv != null )
          return m_iv.HasA;

        foreach ( MI_WMColored mmi in PrvDXObs() )
        {
          IPointCloud ipc = mmi.Instance as IPointCloud;
          if ( ipc == null )
            continue;
          return ipc.VertexEnum.HasA;
        }
        return false;
      }
    }

    /// <summary>
    /// Parallel queues of the clouds still to walk and their world matrices, filled by Reset and
    /// consumed from the front by MoveNext. m_wm is the matrix of the current cloud.
    /// </summary>
    ArrayList m_ivs = new ArrayList();
    ArrayList m_wms = new ArrayList();
    Matrix m_wm = Matrix.Identity;
    public virtual bool HasRGB
    {
      get
      {
        if ( m_iv != null )
          return m_iv.HasRGB;

        foreach ( MI_WMColored mmi in PrvDXObs() )
        {
          IPointCloud ipc = mmi.Instance as IPointCloud;
          if ( ipc == null )
            continue;
          return ipc.VertexEnum.HasRGB;
        }
        return false;
      }
    }

    public int GetCount( int s )
    {
      if ( s > 1 )
        return -1;
      return Count;
    }

    public void Free()
    {
    }

    #endregion

    #region IEnumerator Members

    public int Length()
    {
      return Count;
    }

    /// <summary>
    /// Valid only after MoveNext returned true. The point's X, Y and Z are replaced by its world
    /// position from Vector3.TransformCoordinate with the current cloud's matrix.
    /// </summary>
    public object Current
    {
      get
      {
        object ret = m_iv.Current;
        if ( ret.GetType() == typeof( FPoint ) )
        {
          FPoint p = (FPoint)ret;
          Vector3 v1 = new Vector3( p.X, p.Y, p.Z );
          Vector3 v2 = Vector3.TransformCoordinate( v1, m_wm );
          p.X = v2.X; p.Y = v2.Y; p.Z = v2.Z;
          return p;
        }
        // Anything that is not an FPoint is cast to FPointA, so any other point type makes the
        // cast throw.
        FPointA p2 = (FPointA)ret;
        Vector3 v3 = new Vector3( p2.X, p2.Y, p2.Z );
        Vector3 v4 = Vector3.TransformCoordinate( v3, m_wm );
        p2.X = v4.X; p2.Y = v4.Y; p2.Z = v4.Z;
        return p2;
      }
    }

    /// <summary>
    /// Must run before the first MoveNext. It snapshots the current clouds, resets each enumerator
    /// and queues it with its world matrix; clouds added later are not seen until the next Reset.
    /// </summary>
    public void Reset()
    {
      m_num = -1;
      m_iv = null;
      m_ivs.Clear();
      m_wms.Clear();
      // Get all visualizing objects
      foreach ( MI_WMColored mmi in PrvDXObs() )
      {
        IPointCloud ipc = mmi.Instance as IPointCloud;
        if ( ipc == null )
          continue;
        IVertexEnumerator iv = ipc.VertexEnum;
        iv.Reset();
        m_ivs.Add( iv );
        m_wms.Add( mmi.WM );
      }
    }

    /// <summary>
    /// Walks the queued clouds one after another. For clouds A with 2 points, B with none and C
    /// with 1, calls return A's two points, skip the empty B, return C's point, then false, with
    /// m_num going 0, 1, 2.
    /// </summary>
    public bool MoveNext()
    {
      if ( m_iv == null )
        if ( m_ivs.Count != 0 )
        {
          m_iv = (IVertexEnumerator)m_ivs[0];
          m_wm = (Matrix)m_wms[0];
          m_ivs.RemoveAt( 0 );
          m_wms.RemoveAt( 0 );
        }
        else
          return false;

      if ( m_iv.MoveNext() )
      {
        ++m_num;
        return true;
      }

      // When the current cloud is exhausted, the next one is taken and MoveNext runs again, so
      // empty clouds are passed over.
      if ( m_ivs.Count != 0 )
      {
        m_iv = (IVertexEnumerator)m_ivs[0];
        m_wm = (Matrix)m_wms[0];
        m_ivs.RemoveAt( 0 );
        m_wms.RemoveAt( 0 );
        return MoveNext();
      }

      return false;
    }

    #endregion
  }
}

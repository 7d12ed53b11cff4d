/*
 * Hosts a DirectX view control next to a tools window, with a menu strip, toolbars and a status
 * strip that carries a progress bar, and loads meshes, point clouds, line drawings and images into
 * it. Files picked from the menus go through addfiles and then AddMesh or AddJpeg, and dropped
 * files go straight to those two methods. AddMesh chooses a loader by file extension and registers
 * the result with one MeshProvider, which is created on the first load and kept in the control's
 * DXObjects list. The bounding-box toolbar computes the union of the objects' bounds and
 * re-filters point-cloud visibility whenever its selection mode changes. Window geometry, colours
 * and renderer options are read and written through SyncUp and SyncDown. Toolbar placement is
 * saved to an XML file in the application directory when the form closes and restored in OnLoad.
 */
using System;
using System.Collections;

using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Xml;

using melvania.dx.DxInterfaces;
using melvania.dx.DxControl;
using melvania.lib.RSParm;
using melvania.DxExport;
using melvania.dx.DxProvider;
using Microsoft.DirectX;
using melvania.lib.GUIInterfaces;
using melvania.dx.DxMeshProvider;
using norlania.lib.math.geom;
using melvania.lib.Resources;
using melvania.lib.Winc;
using melvania.lib.Gen;
using melvania.lib.Interfaces;

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Окно просмотра сеток и облаков точек.
	/// </summary>
	public class DxView : Form, IMeshViewControl, IDXControl, ITargetProvider, ISyncParamsEx, IProgress1, IProgress
	{
		/// <summary>
		/// Static slot for a shared form instance; no code in this form assigns it, so it stays
		/// null until something uses the setter.
		/// </summary>
		public static DxView Instance { get { return m_instance; } set { m_instance = value; } }

		static DxView m_instance = null;

		#region Fields
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.StatusStrip statusBar1;
		private System.Windows.Forms.ToolStripStatusLabel readyStatusStripPanel1;
		private System.Windows.Forms.ToolStripProgressBar m_progressBar;
		private System.Windows.Forms.ToolBarButton m_actshowtype;
		private System.Windows.Forms.ToolStripMenuItem menuItem1;
		private System.Windows.Forms.ToolStripMenuItem menuItem2;
		private System.Windows.Forms.ToolStripMenuItem menuItem3;
		private System.Windows.Forms.ToolStripMenuItem menuItem4;
		private System.Windows.Forms.ToolStripMenuItem menuItem5;
		private System.Windows.Forms.ToolStripMenuItem menuItem9;
		private System.Windows.Forms.ToolStripMenuItem menuItem10;
		private System.Windows.Forms.ToolStripMenuItem m_miAbout;
		private System.Windows.Forms.ContextMenu menuHomeMode;
		private System.Windows.Forms.MenuItem m_miNormal;
		private System.Windows.Forms.MenuItem m_miSpherical;
		private System.Windows.Forms.ToolStripMenuItem menuItem11;
		private System.Windows.Forms.ToolStripMenuItem m_miSaveCamDump;
		private System.Windows.Forms.ToolStripMenuItem m_miLoadCamDump;
		private System.Windows.Forms.Panel m_panelForView;
		protected System.Windows.Forms.MenuStrip m_mainMenu;
		private System.Windows.Forms.ToolStripContainer toolStripContainer1;
		private System.Windows.Forms.ToolStripMenuItem menuItem12;
		private System.Windows.Forms.ToolStripMenuItem menuDXSettings;
		private System.Windows.Forms.ToolStripMenuItem menuTex;
		private System.Windows.Forms.ToolStripMenuItem menuAttach;
		private System.Windows.Forms.ToolStripMenuItem menuDetach;
		private System.Windows.Forms.ToolStripMenuItem menuItem13;
		private System.Windows.Forms.ToolStripMenuItem menuAttachNormMap;
		private System.Windows.Forms.ToolStripMenuItem menuDetachNormMap;
		private System.Windows.Forms.ToolStripMenuItem menuItemFGFixed;
		private System.Windows.Forms.ToolStripMenuItem menuItemFGMovable;
		private System.Windows.Forms.ToolStripMenuItem m_menuItemUseFGC;
		private System.Windows.Forms.ToolStripMenuItem m_menuItemMaterialColor;
		private System.Windows.Forms.ImageList imageBBox;
		private System.Windows.Forms.ToolStripPanel reBar1;
		private System.Windows.Forms.ToolStrip toolBarEx1;
		private DXControl m_dxCtrl;
		/// <summary>
		/// Path of the last image loaded by AddJpeg; clearobjects sets it back to null.
		/// </summary>
		private string imgname;
		private System.Windows.Forms.ToolStripMenuItem menuItem6;
		/// <summary>
		/// Unit scale for the file currently being loaded. addfiles and the .sc branch of AddMesh
		/// set it, and 0 tells AddMesh to pick a default for the format.
		/// </summary>
		private float scale;
		private Splitter m_split;
		private ToolStrip m_toolbarBBox;
		private ToolStripButton m_itemBBoxResize;
		private ToolStripButton m_itemBBoxIntersectionMode;
		private ToolStripButton m_itemBBoxAdditionMode;
		/// <summary>
		/// Created on the first click of the show button and added to DXObjects at that point;
		/// clearobjects drops the reference, so the next show builds a new box.
		/// </summary>
		private MeshBndBox m_BBox;
		private BeforeCleareHandler m_BeforeCleareHandler;
		private AutoAlignHandler m_AutoAlignHandler;
		private AlignInfoHandler m_AlignInfoHandler;
		private GeneralHandler m_OnLoadHandler;
		private FillAreaHandler m_FillAreaHandler;
		private MarkAreaHandler m_MarkAreaHandler;
		private AskPointHandler m_AskPointHandler;
		private SwapMoveHandler m_SwapMoveHandler;
		private OkBtnHandler m_OkBtnHandler;
		private SaveBtnHandler m_SaveBtnHandler;
		private bool m_bCanChangeGroups;
		/// <summary>
		/// Single provider for every loaded mesh and point cloud; it stays null until the first
		/// AddMesh call creates it.
		/// </summary>
		private MeshProvider m_prv;
		/// <summary>
		/// Current interaction target. ThisTarget writes this field and raises the event, but
		/// clearobjects writes the field directly.
		/// </summary>
		private ETarget m_thisTarget;
		/// <summary>
		/// Delegate chain behind the OnTargetChanged event; the constructor seeds it with this
		/// form's own handler.
		/// </summary>
		private OnTargetChangedEvent m_targetChanged;
		/// <summary>
		/// Width and height last given to reBar1 by DxView_Layout, kept so that SetBounds runs only
		/// when one of them changes.
		/// </summary>
		private int LastRebarH;
		private int LastRebarW;

		/// <summary>
		/// Colour scheme handed out and replaced through ColorSheme; nothing else in this form
		/// reads it.
		/// </summary>
		private melvania.dx.DxProvider.ColorObject m_colors = new melvania.dx.DxProvider.ColorObject( Color.Black, Color.Green, Color.Black, Color.Red, true, false, 0.5, 10.0 );
		/// <summary>
		/// Colour for fixed objects. AddMesh passes it to each new entry, CreateMeshHandler uses it
		/// for non-movable meshes, and SyncUp may overwrite it from saved preferences.
		/// </summary>
		private Color m_fgColorFixed = Color.FromArgb( 200, 200, 130 );
		/// <summary>
		/// Stored material colour. MaterialColor returns it only while "Use Material color" is
		/// checked.
		/// </summary>
		private Color m_fgColorMaterial = Color.FromArgb( 200, 200, 130 );
		/// <summary>
		/// Colour CreateMeshHandler uses for entries whose IsMovable is true.
		/// </summary>
		private Color m_fgColorMovable = Color.FromArgb( 100, 200, 200 );
		/// <summary>
		/// Filter mode from the two bounding-box toggle buttons; RefreshVisibility receives it, and
		/// clearobjects resets it to None.
		/// </summary>
		private EBBoxSelectionMode m_BBoxMode = EBBoxSelectionMode.None;
		private IMeshParam m_mp = new MeshParamNF();
		#endregion Fields

		#region Initialization and Dispose
		/// <summary>
		/// Passed as the third constructor argument to both point-file enumerators in AddMesh.
		/// </summary>
		const double MAXNPOINTS = 20000000;

		public MenuStrip MainMenu { get { return m_mainMenu; } }

		/// <summary>
		/// Lower-cases the name before taking its extension, so "Scan.JPG" gives ".jpg" and
		/// matches, while ".jpeg" does not. ".tga" is accepted here even though FOpen's image
		/// filter lists only bmp, jpg and png.
		/// </summary>
		public bool isimage( string s )
		{
			s = Path.GetExtension( s.ToLower() );
			return s == ".bmp" || s == ".jpg" || s == ".png" || s == ".tga";
		}

		/// <summary>
		/// Returns true as soon as one name is an image; an empty array gives false.
		/// </summary>
		public bool hasimage( string[] sa )
		{
			foreach( string a in sa )
			{
				if( isimage( a ) )
					return true;
			}
			return false;
		}

		/// <summary>
		/// Always null; this form supplies no pick-mode selector.
		/// </summary>
		public IPickModeSelector PickModeSelector { get { return null; } }

		public EMode Mode
		{
			get { return m_dxCtrl.Mode; }
			set { m_dxCtrl.Mode = value; }
		}

		public ITargetProvider TargetProvider
		{
			get { return m_dxCtrl.TargetProvider; }
			set { m_dxCtrl.TargetProvider = value; }
		}

		public DxView()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The container's top panel is used as the toolbar host. It must be assigned before
			// AddBoundBoxToolbar runs, and DxView_Layout checks it for null because layout events
			// can fire before this line.
			reBar1 = toolStripContainer1.TopToolStripPanel;
			
			reBar1.Controls.Add( m_mainMenu );
			reBar1.Controls.Add( toolBarEx1 );
			reBar1.Location = new System.Drawing.Point( 0, 0 );
			reBar1.Name = "reBar1";
			reBar1.Size = new System.Drawing.Size( 792, 24 );
			reBar1.TabIndex = 0;
			reBar1.TabStop = false;
			reBar1.Text = "reBar1";

			// The image list must be in place before the DX control adds its buttons, since those
			// buttons refer to images by index.
			toolBarEx1.ImageList = imageList1;

			//
			// DirectX section
			//
			ToolsWindow tw = new ToolsWindow();
			tw.Dock = System.Windows.Forms.DockStyle.Left;

			m_split = new Splitter();
			m_split.Dock = DockStyle.Left;

			// The control gets the tools window and this form, which implements the view, control
			// and target-provider interfaces the control works with.
			m_dxCtrl = new melvania.dx.DxControl.DXControl( tw, this, false );
			m_dxCtrl.BackColor = System.Drawing.SystemColors.ControlDark;
			m_dxCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
			m_dxCtrl.Name = "m_dxCtrl";
			m_dxCtrl.Size = new System.Drawing.Size( 788, 506 );
			m_dxCtrl.TabIndex = 0;
			// Down, up and move events all go to MouseEvt, which hands them back to the control's
			// own MouseEvt.
			m_dxCtrl.MouseUp += new System.Windows.Forms.MouseEventHandler( MouseEvt );
			m_dxCtrl.MouseDown += new System.Windows.Forms.MouseEventHandler( MouseEvt ); 
			m_dxCtrl.MouseMove += new System.Windows.Forms.MouseEventHandler( MouseEvt ); 

			//
			// panelForView
			//

			m_panelForView.SuspendLayout();

			// WinForms docks controls starting from the last one added. The tools window takes the
			// left edge first, the splitter docks beside it, and the DX control fills what is
			// left; adding them in another order changes that layout.
			m_panelForView.Controls.Add( m_dxCtrl );
			m_panelForView.Controls.Add( m_split );
			m_panelForView.Controls.Add( tw );

			m_panelForView.ResumeLayout();

			// Maps the control's solid, wireframe and points toolbar buttons to images 0, 1 and 2
			// of imageList1.
			Hashtable themap = new Hashtable();

			themap.Add( DXControl.EToolbarButton.ESolid, 0 );
			themap.Add( DXControl.EToolbarButton.EWireframe, 1 );
			themap.Add( DXControl.EToolbarButton.EPoints, 2 );

			m_dxCtrl.Mode = EMode.ModeExamine;

			// Layout is suspended while six control toolbars and the bounding-box toolbar are
			// added to reBar1, and it is resumed once afterwards.
			this.SuspendLayout();
			m_dxCtrl.AddToHostToolbar( toolBarEx1, themap );
			m_dxCtrl.AddPositionsToolbar( reBar1 );
			m_dxCtrl.AddMetricToolbar( reBar1 );
			m_dxCtrl.AddBrightContrastToolbar( reBar1 );
			m_dxCtrl.AddAxisToolbar( reBar1 );
			m_dxCtrl.AddCentralToolbar( reBar1 );
			this.AddBoundBoxToolbar( reBar1 );
			this.ResumeLayout( true );

			// These handlers take effect because InitializeComponent sets AllowDrop to true.
			this.DragEnter += new DragEventHandler( OnDragEnter );
			this.DragDrop += new DragEventHandler( OnDragDrop );

			Application.Idle += new EventHandler( this.IdleHandlerFun );

			// On closing, the current toolbar placement is written out by SaveToolBarPosition.
			Closing += new CancelEventHandler( this.WhenCloasing );

			//
			// Progress bar
			//
			m_progressBar = new ToolStripProgressBar();
			m_progressBar.Alignment = ToolStripItemAlignment.Right;
			m_progressBar.Name = "m_progressBar";
			m_progressBar.Size = new Size( 200, 16 );
			// The progress bar is added ahead of the existing "Ready..." label and is
			// right-aligned.
			statusBar1.Items.Add( m_progressBar );
			statusBar1.Items.Add( readyStatusStripPanel1 );

			//
			// Events
			//
			m_targetChanged = this.ProcessOnTargetChaged;

			tw.FlipState();
		}
		/// <summary>
		/// Unchecks the resize button whenever the target is set to anything other than the mesh,
		/// so the button follows target changes made elsewhere.
		/// </summary>
		private void ProcessOnTargetChaged( ETarget newtarget )
		{
			if( newtarget != ETarget.TargetMesh )
			{
				m_itemBBoxResize.Checked = false;
			}
		}

		/// <summary>
		/// Builds the strip named "BoundBox" with buttons for show, resize, outer, inner and
		/// refresh, using images 0, 4, 1, 2 and 3 of imageBBox. The resize and two mode buttons are
		/// kept in fields so other handlers can read and change their checked state.
		/// </summary>
		public void AddBoundBoxToolbar( ToolStripPanel bar )
		{
			// - 'BoundBox' Tools
			//
			ToolStrip tools = new ToolStrip();
			tools.ImageList = imageBBox;
			tools.Location = new System.Drawing.Point( 0, 0 );
			// LoadToolBarPosition and SaveInPanel match strips by this Name, so renaming it breaks
			// restoring a saved layout.
			tools.Name = "BoundBox";
			tools.TabIndex = 0;
			tools.TabStop = false;

			bar.Controls.Add( tools );

			ToolStripButton btnbbShow = new ToolStripButton();
			btnbbShow.ImageIndex = 0;
			btnbbShow.ToolTipText = "Show/Hide Bounding Box";
			btnbbShow.Checked = false;
			// The show button isn't stored in a field; toolBar_OnBBoxShow reaches it through its
			// sender.
			btnbbShow.Click += new System.EventHandler( toolBar_OnBBoxShow );

			tools.Items.Add( btnbbShow );

			tools.Items.Add( new ToolStripSeparator() );

			m_itemBBoxResize = new ToolStripButton();
			m_itemBBoxResize.ImageIndex = 4;
			m_itemBBoxResize.ToolTipText = "Resize Bounding Box";
			m_itemBBoxResize.Checked = false;
			m_itemBBoxResize.Click += new System.EventHandler( toolBar_OnBBoxModeResize );

			tools.Items.Add( m_itemBBoxResize );

			m_itemBBoxAdditionMode = new ToolStripButton();
			m_itemBBoxAdditionMode.ImageIndex = 1;
			m_itemBBoxAdditionMode.ToolTipText = "Show outer";
			m_itemBBoxAdditionMode.Checked = false;
			// Both mode buttons share one handler, which tells them apart by comparing the sender
			// with the fields.
			m_itemBBoxAdditionMode.Click += new System.EventHandler( toolBar_OnBBoxSelectionModeChange );

			tools.Items.Add( m_itemBBoxAdditionMode );

			m_itemBBoxIntersectionMode = new ToolStripButton();
			m_itemBBoxIntersectionMode.ImageIndex = 2;
			m_itemBBoxIntersectionMode.ToolTipText = "Show inner";
			m_itemBBoxIntersectionMode.Checked = false;
			m_itemBBoxIntersectionMode.Click += new System.EventHandler( toolBar_OnBBoxSelectionModeChange );

			tools.Items.Add( m_itemBBoxIntersectionMode );

			ToolStripButton btnbbRefresh = new ToolStripButton();
			btnbbRefresh.ImageIndex = 3;
			btnbbRefresh.ToolTipText = "Refresh Bounding Box";
			btnbbRefresh.Checked = false;
			btnbbRefresh.Click += new System.EventHandler( toolBar_OnBBoxModeRefresh );

			tools.Items.Add( btnbbRefresh );

			m_toolbarBBox = tools;

		}

		/// <summary>
		/// Makes the two mode buttons mutually exclusive and lets both be off. With addition
		/// checked, clicking inner sets Intersection and unchecks addition; clicking inner again
		/// leaves both off, so the mode falls back to None. Every click then re-applies the filter.
		/// </summary>
		private void toolBar_OnBBoxSelectionModeChange( object sender, System.EventArgs e )
		{
			if( sender == m_itemBBoxAdditionMode )
			{
				m_itemBBoxAdditionMode.Checked = !m_itemBBoxAdditionMode.Checked;
				if( true == m_itemBBoxAdditionMode.Checked )
				{
					m_BBoxMode = EBBoxSelectionMode.Addition;
					m_itemBBoxIntersectionMode.Checked = false;
				}
			}
			else if( sender == m_itemBBoxIntersectionMode )
			{
				m_itemBBoxIntersectionMode.Checked = !m_itemBBoxIntersectionMode.Checked;
				if( true == m_itemBBoxIntersectionMode.Checked )
				{
					m_BBoxMode = EBBoxSelectionMode.Intersection;
					m_itemBBoxAdditionMode.Checked = false;
				}
			}

			if( false == m_itemBBoxIntersectionMode.Checked && false == m_itemBBoxAdditionMode.Checked )
			{
				m_BBoxMode = EBBoxSelectionMode.None;
			}

			this.toolBar_OnBBoxModeRefresh( null, null );
		}

		/// <summary>
		/// For each provider entry whose instance is a PointCloud with a bounding-box filtered
		/// enumerator, recomputes visibility from m_BBox, the entry's WM and the current mode.
		/// Entries that are not point clouds, or whose enumerator is another kind, are left
		/// untouched. The scene is marked changed even when there is no provider.
		/// </summary>
		private void toolBar_OnBBoxModeRefresh( object sender, System.EventArgs e )
		{
			if( this.m_prv != null )
			{
				string[] keys = this.MeshProvider.MeshKeys;
				foreach( string key in keys )
				{
					MI_WMColored mi = m_prv.GetMMI( key );
					PointCloud DxPC = mi.Instance as PointCloud;
					if( DxPC != null )
					{
						Ver3AEnumBBoxFiltered vebbFiltered = DxPC.VertexEnum as Ver3AEnumBBoxFiltered;
						if( vebbFiltered != null )
						{
							// The enumerator is detached while RefreshVisibility runs and then
							// assigned again, so the cloud's VertexEnum setter runs after the
							// filter has changed.
							DxPC.VertexEnum = null;

							vebbFiltered.RefreshVisibility( this.m_BBox, mi.WM, m_BBoxMode );

							DxPC.VertexEnum = vebbFiltered;
						}
					}
				}
			}

			m_dxCtrl.SetSceneChanged();
		}


		private void toolBar_OnBBoxShow( object sender, System.EventArgs e )
		{
			// The box is created once and added to DXObjects; later clicks reuse the same object.
			if( m_BBox == null )
			{
				m_BBox = new MeshBndBox();
				m_dxCtrl.DXObjects.Add( m_BBox );
			}

			ToolStripButton btnSelected = (ToolStripButton)sender;
			btnSelected.Checked = !btnSelected.Checked;

			// When the box is turned on, it is sized to the union of the bounds of every other
			// object that reports bounds.
			if( true == btnSelected.Checked )
			{
				bool bCanShowBB = false;
				// Minimum starts at Single.MaxValue and maximum at Single.MinValue, the most
				// negative float, so the first reported bounds replace both. For (0,0,0)-(1,2,3)
				// and (-1,1,0)-(2,1,1) the result is (-1,0,0)-(2,2,3).
				VD3 ptMin = new VD3( Single.MaxValue, Single.MaxValue, Single.MaxValue );
				VD3 ptMax = new VD3( Single.MinValue, Single.MinValue, Single.MinValue );

				foreach( IDXObject obj in m_dxCtrl.DXObjects )
				{
					VD3 i, a;
					// The box itself is skipped, so its own previous extent never widens the new
					// one.
					if( ( obj != m_BBox ) && ( true == obj.GetBounds( out i, out a ) ) )
					{
						if( ptMin.X > i.X )
						{
							ptMin.X = i.X;
						}

						if( ptMin.Y > i.Y )
						{
							ptMin.Y = i.Y;
						}

						if( ptMin.Z > i.Z )
						{
							ptMin.Z = i.Z;
						}

						if( ptMax.X < a.X )
						{
							ptMax.X = a.X;
						}

						if( ptMax.Y < a.Y )
						{
							ptMax.Y = a.Y;
						}

						if( ptMax.Z < a.Z )
						{
							ptMax.Z = a.Z;
						}

						bCanShowBB = true;
					}
				}

				// If no object reports bounds, the method returns with the button checked but the
				// box's visibility and size unchanged.
				if( !bCanShowBB )
				{
					return;
				}

				// The box is drawn in red with alpha 64.
				m_BBox.Init( ptMin, ptMax, System.Drawing.Color.FromArgb( 64, System.Drawing.Color.Red ) );
			}

			m_BBox.Visible = btnSelected.Checked;
			m_dxCtrl.SetSceneChanged();
		}
		/// <summary>
		/// Toggles the target between mesh and camera through ThisTarget, which also raises the
		/// target-changed event.
		/// </summary>
		private void toolBar_OnBBoxModeResize( object sender, System.EventArgs e )
		{
			ToolStripButton btnSelected = (ToolStripButton)sender;
			btnSelected.Checked = !btnSelected.Checked;

			if( true == btnSelected.Checked )
			{
				ThisTarget = ETarget.TargetMesh;
			}
			else
			{
				ThisTarget = ETarget.TargetCamera;
			}

			// notify App (Draw)
			m_dxCtrl.SetSceneChanged();

			return;
		}

		/// <summary>
		/// Saving layout must not stop the form from closing, so any failure is discarded.
		/// </summary>
		protected void WhenCloasing( object ob, System.ComponentModel.CancelEventArgs ev )
		{
			try
			{
				SaveToolBarPosition( toolStripContainer1 );
			}
			catch( Exception ) { }
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
				// The DX control is disposed explicitly because it is not added to components.
				m_dxCtrl.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion Initialization and Dispose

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
			this.menuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem3 = new System.Windows.Forms.ToolStripMenuItem();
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
			this.m_mainMenu.Items.AddRange((System.Windows.Forms.ToolStripItem[])(new System.Windows.Forms.ToolStripMenuItem[] {
            this.menuItem1,
            this.menuItem4,
            this.menuItem10}));
			// 
			// menuItem1
			// 
			this.menuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripMenuItem[] {
            this.menuItem2,
            this.menuItem3,
            this.menuItem11,
            this.menuTex,
            this.menuItem13});
			this.menuItem1.Text = "&File";
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "&Add Mesh...";
			this.menuItem2.Click += new System.EventHandler(this.menu_addmesh_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "Set Mesh...";
			this.menuItem3.Click += new System.EventHandler(this.menu_setmesh_Click);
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

		#region Events
		/// <summary>
		/// Forwards mouse events to the DX control; the null check covers events that arrive before
		/// the constructor has created it.
		/// </summary>
		private void MouseEvt( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			if( this.m_dxCtrl != null )
			{
				m_dxCtrl.MouseEvt( e );
			}
		}

		#endregion
		#region File
		/// <summary>
		/// Reads 16 floats separated by single spaces, in the order M11, M12, …, M44, which is the
		/// order OnMeshExportClick writes them. Each of the first 15 values needs a following
		/// space, otherwise the identity matrix is returned. A double space produces an empty
		/// field, Single.Parse throws, and the error is logged before the identity is returned.
		/// Parsing uses the current culture, as does the float ToString call used for writing.
		/// </summary>
		private Matrix ParseMatrix( string src )
		{
			Matrix ret = Matrix.Identity;

			try
			{
				int c = 0;
				int cc = src.IndexOf( ' ', c );

				if( cc >= 0 )
				{
					ret.M11 = (Single.Parse( (src.Substring( c, cc - c )).Trim() ));
				}
				else
				{
					return Matrix.Identity;
				}

				c = cc + 1;
				cc = src.IndexOf( ' ', c );

				if( cc >= 0 )
				{
					ret.M12 = (Single.Parse( (src.Substring( c, cc - c )).Trim() ));
				}
				else
				{
					return Matrix.Identity;
				}

				c = cc + 1;
				cc = src.IndexOf( ' ', c );

				if( cc >= 0 )
				{
					ret.M13 = (Single.Parse( (src.Substring( c, cc - c )).Trim() ));
				}
				else
				{
					return Matrix.Identity;
				}

				c = cc + 1;
				cc = src.IndexOf( ' ', c );

				if( cc >= 0 )
				{
					ret.M14 = (Single.Parse( (src.Substring( c, cc - c )).Trim() ));
				}
				else
				{
					return Matrix.Identity;
				}

				c = cc + 1;
				cc = src.IndexOf( ' ', c );

				if( cc >= 0 )
				{
					ret.M21 = (Single.Parse( (src.Substring( c, cc - c )).Trim() ));
				}
				else
				{
					return Matrix.Identity;
				}

				c = cc + 1;
				cc = src.IndexOf( ' ', c );

				if( cc >= 0 )
				{
					ret.M22 = (Single.Parse( (src.Substring( c, cc - c )).Trim() ));
				}
				else
				{
					return Matrix.Identity;
				}

				c = cc + 1;
				cc = src.IndexOf( ' ', c );

				if( cc >= 0 )
				{
					ret.M23 = (Single.Parse( (src.Substring( c, cc - c )).Trim() ));
				}
				else
				{
					return Matrix.Identity;
				}

				c = cc + 1;
				cc = src.IndexOf( ' ', c );

				if( cc >= 0 )
				{
					ret.M24 = (Single.Parse( (src.Substring( c, cc - c )).Trim() ));
				}
				else
				{
					return Matrix.Identity;
				}

				c = cc + 1;
				cc = src.IndexOf( ' ', c );

				if( cc >= 0 )
				{
					ret.M31 = (Single.Parse( (src.Substring( c, cc - c )).Trim() ));
				}
				else
				{
					return Matrix.Identity;
				}

				c = cc + 1;
				cc = src.IndexOf( ' ', c );

				if( cc >= 0 )
				{
					ret.M32 = (Single.Parse( (src.Substring( c, cc - c )).Trim() ));
				}
				else
				{
					return Matrix.Identity;
				}

				c = cc + 1;
				cc = src.IndexOf( ' ', c );

				if( cc >= 0 )
				{
					ret.M33 = (Single.Parse( (src.Substring( c, cc - c )).Trim() ));
				}
				else
				{
					return Matrix.Identity;
				}

				c = cc + 1;
				cc = src.IndexOf( ' ', c );

				if( cc >= 0 )
				{
					ret.M34 = (Single.Parse( (src.Substring( c, cc - c )).Trim() ));
				}
				else
				{
					return Matrix.Identity;
				}

				c = cc + 1;
				cc = src.IndexOf( ' ', c );

				if( cc >= 0 )
				{
					ret.M41 = (Single.Parse( (src.Substring( c, cc - c )).Trim() ));
				}
				else
				{
					return Matrix.Identity;
				}

				c = cc + 1;
				cc = src.IndexOf( ' ', c );

				if( cc >= 0 )
				{
					ret.M42 = (Single.Parse( (src.Substring( c, cc - c )).Trim() ));
				}
				else
				{
					return Matrix.Identity;
				}

				c = cc + 1;
				cc = src.IndexOf( ' ', c );

				if( cc >= 0 )
				{
					ret.M43 = (Single.Parse( (src.Substring( c, cc - c )).Trim() ));
				}
				else
				{
					return Matrix.Identity;
				}

				c = cc + 1;
				// The last value is the rest of the string after trimming, so any trailing text
				// makes the parse fail. For example, "1 0 0 0 0 1 0 0 0 0 1 0 5 6 7 1" gives
				// M41=5, M42=6, M43=7 and M44=1.
				ret.M44 = (Single.Parse( (src.Substring( c )).Trim() ));

				return ret;
			}
			catch( Exception e )
			{
				LogWin.TraceError( e );
			}

			return Matrix.Identity;
		}


		#endregion

		#region Jpg Files
		/// <summary>
		/// Shows an image as an environment sphere. The device must report vertex shader version
		/// 1.1 or higher; otherwise only an error box appears. A load failure is logged and
		/// reported through failopen.
		/// </summary>
		public void AddJpeg( string name )
		{
			// veiw dialog
			if( Scene.Renderer.DeviceCaps.VertexShaderVersion >= new Version( 1, 1 ) )
			{
				try
				{
					EnvSphere env = new EnvSphere( name );
					m_dxCtrl.DXObjects.Add( env );
					m_dxCtrl.Mode = EMode.ModeExamine;

					imgname = name;
				}
				catch( Exception e )
				{
					LogWin.TraceError( e );
					failopen( name );
				}
			}
			else
			{
				MessageBox.Show( this, "This video card has no vertex shaders support!",
								 "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}

		#endregion

		#region Mesh Files
		public bool AddMesh( string fn, Matrix world )
		{
			try
			{
				// The provider is shared across calls and is created only on the first one.
				if( this.m_prv == null )
				{
					this.m_prv = new MeshProvider( this.m_dxCtrl );
				}

				// ArrayList.Remove removes only the first occurrence and does nothing if the item
				// is absent, so the provider ends up in DXObjects exactly once, at the end of the
				// list.
				this.m_dxCtrl.DXObjects.Remove( this.m_prv ); // for refreshing mesh correctly
				this.m_dxCtrl.DXObjects.Add( this.m_prv );

				MI_WMColored dxi = null;

				// If an existing key matches the path ignoring case, the entry gets a unique key
				// from UniqKey. Name is still set to the original path further down.
				string lfn = fn.ToLower();
				string rfn = fn;

				string[] keys = this.MeshProvider.MeshKeys;
				foreach( string key in keys )
				{
					if( key.ToLower() == lfn )
					{
						rfn = this.MeshProvider.UniqKey( fn );
						break;
					}
				}

				// The extension is lower-cased and stripped of its dot before the switch, so
				// "A.PTS" takes the "pts" branch.
				string ext = (Path.GetExtension( lfn )).TrimStart( '.' );
				switch( ext )
				{
					// A scene file adds nothing itself; dxi stays null and each section that has
					// both WM and PtFilePath is loaded by a recursive call.
					case "sc":
						ScenePreferences preferences = new ScenePreferences( fn );
						preferences.Load();

						foreach( string s in preferences.Pre.SubSections.AllSections )
						{
							IParams p = preferences.Pre.GetSection( s );
							if( p.Has( "WM" ) && ( p.Has( "PtFilePath" ) ) )
							{
								string name = p.GetString( "PtFilePath" );
								// Only the file name from the stored path is kept, and it is
								// looked up in the .sc file's directory. If it is not found, the
								// user is asked to pick the file.
								name = Path.GetFileName( name );
								name = Path.Combine( Path.GetDirectoryName( fn ), name );

								if( !File.Exists( name ) )
								{
									name = FOpen( false );
								}

								Matrix m = ParseMatrix( p.GetString( "WM" ) );
								// A section without "scale" sets 0, which lets the nested call
								// choose the format default.
								this.scale = (p.Has( "scale" )) ? (float)p.GetDouble( "scale" ) : 0.0f;
								this.AddMesh( name, m );
							}
						}
						break;
					// LOD clouds are attached to the DX control as host and registered with the
					// identity matrix, like the other formats.
					case "pld":
						PointCloudPLD pldpc = new PointCloudPLD( fn );
						pldpc.Host = this.m_dxCtrl;

						dxi = new DXObjectVisitorI( pldpc, rfn, MeshStatus.Fixed, true, norlania.lib.math.geom.Matr.Identity, m_fgColorFixed );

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
						{
							//
							// point files processing
							//
							IVertexEnumerator env = null;
							PointCloud dxopc = null;

							// With no scale chosen, dxf, xyz and xyzt default to 1. Other point
							// formats default to 1 for ptb and 1000 otherwise, so a .pts loaded
							// with scale 0 is multiplied by 1000.
							if( ext == "dxf" || ext == "xyz" || ext == "xyzt" )
							{
								if( scale == 0.0f )
									scale = 1.0f;

								if( ext == "dxf" )
								{
									// DXF polylines are handed to the control directly and get no
									// provider entry, so the common registration below is skipped
									// by returning here.
									gLines.FromDxfR12( this.m_dxCtrl, fn, scale );

									if( m_dxCtrl.Mode == EMode.Undef )
										m_dxCtrl.Mode = EMode.ModeExamine;

									this.m_dxCtrl.SetSceneChanged();
									return ( true );
								}
								else
								{
									env = new Ver3Enum( fn, scale, MAXNPOINTS );
								}
							}
							else
							{
								if( scale == 0.0f )
									scale = ( ext == "ptb" ) ? 1.0f : 1000.0f;

								env = new Ver3AEnum( fn, scale, MAXNPOINTS );
							}

							// Every point enumerator is wrapped in the bounding-box filter;
							// toolBar_OnBBoxModeRefresh finds clouds by this wrapper type.
							env = new Ver3AEnumBBoxFiltered( env );
							dxopc = new PointCloud();
							dxopc.VertexEnum = env;
							dxi = new DXObjectVisitorI( dxopc, rfn, MeshStatus.Fixed, true, norlania.lib.math.geom.Matr.Identity, m_fgColorFixed );
						}
						break;
					case "mesh":
					case "msh":
					case "x":
					case "stl":
						// load file into mesh
						dxi = new MMI( new CreateMeshHandler( this.CreateMeshHandler ), rfn, MeshStatus.Fixed, true, norlania.lib.math.geom.Matr.Identity, m_fgColorFixed );
						break;
					default:
						// The exception is caught below and shown through failopen, and the method
						// returns false.
						throw new Exception( "Unknown extention" );
				}

				// adding to mesh viewer
				if( dxi != null )
				{
					// The caller's matrix, the original path and a redraw-on-colour-change handler
					// are attached before the entry goes to the provider. The first successful
					// load moves the control out of Undef into examine mode.
					dxi.WM = world;
					dxi.Name = fn;
					dxi.OnDxColorChanged += new OnDxColorChangedHandler( this.OnColorChanged );
					this.MeshProvider.AddMMI( dxi );
					if( m_dxCtrl.Mode == EMode.Undef )
						m_dxCtrl.Mode = EMode.ModeExamine;
					this.m_dxCtrl.SetSceneChanged();
				}
			}
			catch( Exception e )
			{
				failopen( fn + "\r\n" + e.Message );
				return ( false );
			}

			return ( true );
		}

		/// <summary>
		/// Expects a MenuItem sender whose parent's Text is a provider key. Writes that entry's WM
		/// as 16 space-separated values in the layout ParseMatrix reads, plus its Name as
		/// PtFilePath, into the "DxScene" section of the chosen .sc file.
		/// </summary>
		protected void OnMeshExportClick( object sender, System.EventArgs args )
		{
			MenuItem mi = sender as MenuItem;
			MenuItem p = (MenuItem)mi.Parent;

			
			MI_WMColored mbase = m_prv.GetMMI( p.Text );
            Matrix WM = mbase.WM;
            string PtFilePath = mbase.Name;

            string filename = Shell.ChooseFileForSave("Choose file", "Scene files(*.sc)|*.sc", null);
            if (filename != null)
            {
                ScenePreferences scp = new ScenePreferences(filename);
                IVParams ppr = scp.Pre;
                IParams scdata = ppr.GetSection("DxScene");

                scdata.Set("WM", WM.M11.ToString() + " " + WM.M12.ToString() + " " + WM.M13.ToString() + " " + WM.M14.ToString() + " " +
                                    WM.M21.ToString() + " " + WM.M22.ToString() + " " + WM.M23.ToString() + " " + WM.M24.ToString() + " " +
                                    WM.M31.ToString() + " " + WM.M32.ToString() + " " + WM.M33.ToString() + " " + WM.M34.ToString() + " " +
                                    WM.M41.ToString() + " " + WM.M42.ToString() + " " + WM.M43.ToString() + " " + WM.M44.ToString());

                scdata.Set("PtFilePath", PtFilePath);
                scp.Save();
            }

		}

		protected void OnColorChanged( MI_WMColored mi )
		{
			m_dxCtrl.SetSceneChanged();
		}

		/// <summary>
		/// Loads the mesh for an MMI from its key. A key that is not an existing file loses
		/// everything from its last underscore, so "D:\m\part.x_2" becomes "D:\m\part.x". Movable
		/// entries get the movable colour and the rest get the fixed colour.
		/// </summary>
		public BsMesh CreateMeshHandler( MMI mi )
		{
			string key = mi.Key;

			if( !System.IO.File.Exists( key ) )
			{
				int ind_ = key.LastIndexOf( "_" );
				key = key.Substring( 0, ind_ );
			}

			BsMesh _mesh = MeshProvider.initMeshData( key, ((MI_WMColored)mi).IsMovable? this.m_fgColorMovable: this.m_fgColorFixed );
			return _mesh;
		}
		#endregion

		#region Toolbar Access
		/// <summary>
		/// Moves the pushed state from the current button to btn; does nothing when btn is already
		/// the active one.
		/// </summary>
		private void SetActiveMode( ToolBarButton btn )
		{
			if( m_actshowtype != btn )
			{
				m_actshowtype.Pushed = false;
				m_actshowtype = btn;
				btn.Pushed = true;
			}
		}

		#endregion Toolbar Access

		#region Files

		/// <summary>
		/// Returns the chosen path, or null when the dialog is cancelled. The image filter is added
		/// only when img is true, and "All Files" always comes last.
		/// </summary>
		private string FOpen( bool img )
		{
			OpenFileDialog fDlg = new OpenFileDialog();
            fDlg.Filter = "Binary PTS (*.ptb)|*.ptb" +
						   "|Direct X Mesh Files (*.x)|*.x" +
						   "|Multi resolution Mesh Files (*.mesh)|*.mesh" +
						   "|Mensi text 3D (*.mns)|*.mns" +
                          "|XYZ Points (*.xyz)|*.xyz" +
                           "|XYZ RGB Points (*.xya)|*.xya" +
                          "|Treemetrics text files(*.xyzt)|*.xyzt" +
                          "|GeoMagic Points (*.vx)|*.vx" +
						  "|AutoCAD Polylines (*.dxf)|*.dxf" +
						  "|Mesh Files (*.msh)|*.msh" +
						  "|STL mesh (*.stl)|*.stl" +
						  "|Cyra Points (*.pts)|*.pts" +
						  "|PTX file (*.ptx)|*.ptx" +
						  "|Separated PTX file (*.sptx)|*.sptx" +
						  "|Binary PTX file (*.btx)|*.btx" +
						  "|BTX file version 6 (*.btxv6)|*.btxv6" +
						  "|Polyworks image file (*.piff)|*.piff" +
						  "|LOD Points (*.pld)|*.pld" +
						  "|Scene files (*.sc)|*.sc";

			if( img == true )
				fDlg.Filter += "|Image files (*.bmp, *.jpg, *.png)|*.bmp; *.jpg; *.png";

			fDlg.Filter += "|All Files (*.*)|*.*";
			
			fDlg.DefaultExt = ".msh";
			fDlg.CheckFileExists = true;
			fDlg.CheckPathExists = true;

			DialogResult resDlg = fDlg.ShowDialog();

			if( resDlg != DialogResult.OK )
				return ( null );
			else
				return ( fDlg.FileName );
		}

		/// <summary>
		/// Parks every camera in the up position over all DX objects; active and inactive cameras
		/// are parked with the same arguments. The scene is marked changed even when there is no
		/// scene.
		/// </summary>
		public void DoInitCameras()
		{
			if( m_dxCtrl.Scene != null )
			{
				foreach( Camera cam in m_dxCtrl.Scene.Cameras )
				{
					if( cam.Active )
					{
						cam.Park( m_dxCtrl.DXObjects, ECameraPosition.PositionUp, false );
					}
					else
					{
						cam.Park( m_dxCtrl.DXObjects, ECameraPosition.PositionUp, false );
					}
				}
			}
			m_dxCtrl.SetSceneChanged();
		}

		private void menu_addmesh_Click( object sender, System.EventArgs e )
		{
			string fname = FOpen( false );
			if( fname != null )
				addfiles( new string[] { fname } );
		}

		/// <summary>
		/// Unlike Add Mesh, this always clears first and offers image files in the dialog.
		/// </summary>
		private void menu_setmesh_Click( object sender, System.EventArgs e )
		{
			string fname = FOpen( true );
			if( fname != null )
			{
				clearobjects();
				addfiles( new string[] { fname } );
			}
		}

		/// <summary>
		/// The provider clears its meshes, then each DX object gets OnDelete before the list is
		/// emptied. The box reference and mode are reset, and Mode becomes Undef, which makes the
		/// next load initialise cameras.
		/// </summary>
		private void clearobjects()
		{
			if( this.MeshProvider != null )
				this.MeshProvider.ClearMeshs();

			foreach( IDXObject dxo in m_dxCtrl.DXObjects )
				dxo.OnDelete();

			m_dxCtrl.DXObjects.Clear();

			m_BBox = null;
			m_BBoxMode = EBBoxSelectionMode.None;
			// This writes the field directly, so OnTargetChanged subscribers are not notified and
			// the resize button keeps its state.
			m_thisTarget = ETarget.TargetCamera;

			imgname = null;
			m_dxCtrl.Mode = EMode.Undef;
		}

		/// <summary>
		/// An empty array does nothing. The scene is cleared when the control is in examine mode,
		/// which AddMesh sets after any load, or when any name is an image. Cameras are initialised
		/// only if the mode was Undef after that step.
		/// </summary>
		public void addfiles( string[] names )
		{
			if( names.Length <= 0 )
				return;

			if( m_dxCtrl.Mode == EMode.ModeExamine || hasimage( names ) )
			{
				clearobjects();
			}

			bool initcam = m_dxCtrl.Mode == EMode.Undef;

			Cursor currentCursor = this.Cursor;

			try
			{
				foreach( string name in names )
				{
					// Scale is reset for each file. For non-.sc files it comes from the units
					// dialog; .sc files keep 0, so each of their sections decides its own scale.
					scale = 0;
					if( Path.GetExtension( name.ToLower() ) != ".sc" )
					{
                        melvania.dx.DxControl.UnitsDlg dlg = new melvania.dx.DxControl.UnitsDlg(name);
						dlg.ShowDialog();
						// The wait cursor is set only after the modal units dialog closes, and the
						// finally block restores the previous cursor.
						this.Cursor = Cursors.WaitCursor;
                        scale = melvania.dx.DxControl.UNITSHelper.GetUnitValue((UNITS)dlg.use_units, 0);
					}

					if( isimage( name ) )
					{
						AddJpeg( name );

						// The first image ends the loop; any names after it are not loaded.
						break;
					}
					else
					{
						AddMesh( name, Matrix.Identity ); // load mesh
					}
				}

				if( initcam ) // initcamera
					DoInitCameras();
			}
			finally

			{
				this.Cursor = currentCursor;
			}
		}

		#endregion Files
		#region Help
		//
		/**
		 * Failopen for file reader, displaying a message box if a load error occurs
		 */
		private void failopen( string name )
		{
			MessageBox.Show( this, string.Format( "Can't open file: {0}", name ),
							 "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
		}

		/**
		 * Shows a color dialog, returns the chosen color or Color.Empty when cancelled
		 */
		private Color GetColor( Color c )
		{
			ColorDialog cdlg = new ColorDialog();
			cdlg.Color = c;
			cdlg.FullOpen = true;
			DialogResult res = cdlg.ShowDialog();

			if( res != DialogResult.OK )
				return ( Color.Empty );
			else
				return ( cdlg.Color );
		}
		#endregion Help

		#region DXParams

		private void menuItem5_Click( object sender, System.EventArgs e )
		{
			// GetColor returns Color.Empty on cancel, so the background is changed only when a
			// colour was picked.
			Color c = GetColor( m_dxCtrl.BackColor );

			if( !c.IsEmpty )
			{
				m_dxCtrl.BackColor = c;
				m_dxCtrl.SetSceneChanged();
			}
		}

		private void menuFGFixed_Click( object sender, System.EventArgs e )
		{
			Color c = GetColor( m_fgColorFixed );

			if( c.IsEmpty )
			{
				return;
			}

			// The new colour is stored even without a scene, so later loads use it. With a scene
			// it is also pushed to the provider and to every PointCloud directly in DXObjects.
			this.m_fgColorFixed = c;

			if( this.Scene == null )
			{
				return;
			}

			if( this.m_prv != null )
			{
				m_prv.DXColor = m_fgColorFixed;
			}

			foreach( IDXObject dxo in DXObjects )
			{
				PointCloud dxopc = dxo as PointCloud;
				if( dxopc != null )
					(dxopc as DXObject).DXColor = m_fgColorFixed;
			}

			m_dxCtrl.SetSceneChanged();
		}

		/// <summary>
		/// Only stores the colour; it affects movable meshes the next time CreateMeshHandler builds
		/// one.
		/// </summary>
		private void menuFGMovable_Click( object sender, System.EventArgs e )
		{
			Color c = GetColor( this.m_fgColorMovable );

			if( false == c.IsEmpty )
			{
				m_fgColorMovable = c;
			}
		}

		#endregion DXParams

		#region Events

        /// <summary>
        /// The base method is not called, so the form's own MouseWheel event is never raised.
        /// </summary>
        protected override void OnMouseWheel( System.Windows.Forms.MouseEventArgs e )
        {
        }

		/// <summary>
		/// Offers a copy only when the drag carries file names.
		/// </summary>
		protected void OnDragEnter( object sender, System.Windows.Forms.DragEventArgs e )
		{
			if( e.Data.GetDataPresent( DataFormats.FileDrop ) )
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		protected void OnDragDrop( object sender, System.Windows.Forms.DragEventArgs e )
		{
			// Dropped files skip addfiles, so there is no units dialog and no clearing, and
			// AddMesh uses whatever value scale already holds. Only names ending in ".jpg" go to
			// AddJpeg.
			System.Array droppedFiles = e.Data.GetData( DataFormats.FileDrop ) as System.Array;
			// Cameras are initialised only when no provider existed before this drop.
			bool firstRun = (this.MeshProvider == null);
			foreach( string file in droppedFiles )
			{
				if( file.ToLower().EndsWith( ".jpg" ) )
				{
					AddJpeg( file );
				}
				else
				{
					AddMesh( file, Matrix.Identity ); // load mesh
				}
			}

			if( firstRun == true )
				DoInitCameras();
		}

		private void DxView_Load( object sender, System.EventArgs e )
		{
		}

		/// <summary>
		/// The light dialog works on the DX control and is shown only once a scene exists.
		/// </summary>
		private void menuItem9_Click( object sender, System.EventArgs e )
		{
			if( Scene == null )
			{
				return;
			}

			DxLight dlg = new DxLight( m_dxCtrl );
			dlg.ShowDialog( this );
		}



		#endregion Events


		#region IMeshViewControl Public Members
		public S3DirectX Scene { get { return m_dxCtrl.Scene; } }

		public virtual void SetMeshInfoItem( string name, bool show, bool movable )
		{}

		/// <summary>
		/// These handler properties only store delegates. Of them, only OnLoadHandler is ever
		/// invoked by this form, in OnLoad.
		/// </summary>
		public virtual BeforeCleareHandler BeforeCleareHandler
		{
			get
			{
				return m_BeforeCleareHandler;
			}
			set
			{
				m_BeforeCleareHandler = value;
			}
		}

		public virtual AutoAlignHandler AutoAlignHandler
		{
			get
			{
				return m_AutoAlignHandler;
			}
			set
			{
				m_AutoAlignHandler = value;
			}
		}

		public virtual AlignInfoHandler AlignInfoHandler
		{
			get
			{
				return m_AlignInfoHandler;
			}
			set
			{
				m_AlignInfoHandler = value;
			}
		}

		public virtual GeneralHandler OnLoadHandler
		{
			get
			{
				return m_OnLoadHandler;
			}
			set
			{
				m_OnLoadHandler = value;
			}
		}

		/// <summary>
		/// Runs the host's load handler, then restores the toolbar layout. This must come after the
		/// constructor has built every strip, since strips are matched by name. It then replaces
		/// the default log with one whose text writers are TextWriter.Null, and loads and applies
		/// renderer options from the "DxView" preferences section.
		/// </summary>
		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );
			if( this.m_OnLoadHandler != null )
			{
				this.m_OnLoadHandler();
			}

			LoadToolBarPosition( this.toolStripContainer1 );

			LogWin.Default = new LogWin( TextWriter.Null, TextWriter.Null, this );

			RendererOpt.SyncUp( ((VParams)melvania.lib.Winc.Preferences.Prefs).GetSection( "DxView" ) );

			RendererOpt.Set();
		}

		public virtual FillAreaHandler FillAreaHandler
		{
			get
			{
				return m_FillAreaHandler;
			}
			set
			{
				m_FillAreaHandler = value;
			}
		}

		public virtual MarkAreaHandler MarkAreaHandler
		{
			get
			{
				return m_MarkAreaHandler;
			}
			set
			{
				m_MarkAreaHandler = value;
			}
		}

		public virtual AskPointHandler AskPointHandler
		{
			get
			{
				return m_AskPointHandler;
			}
			set
			{
				m_AskPointHandler = value;
			}
		}

		public virtual SwapMoveHandler SwapMoveHandler
		{
			get
			{
				return m_SwapMoveHandler;
			}
			set
			{
				m_SwapMoveHandler = value;
			}
		}

		public virtual OkBtnHandler OkBtnHandler
		{
			get
			{
				return m_OkBtnHandler;
			}
			set
			{
				m_OkBtnHandler = value;
			}
		}

		public virtual SaveBtnHandler SaveBtnHandler
		{
			get
			{
				return m_SaveBtnHandler;
			}
			set
			{
				m_SaveBtnHandler = value;
			}
		}

		/// <summary>
		/// Returns null while no provider exists; otherwise the provider's entry for the name.
		/// </summary>
		public virtual MI_WMColored GetMeshInfo( string mName )
		{
			if( this.MeshProvider != null )
				return this.MeshProvider.GetMMI( mName );
			return null;
		}

		public virtual void SetMeshInfo( MMI mi )
		{
		}

		/// <summary>
		/// Both methods use MeshProvider without a null check, so they need at least one AddMesh
		/// call first.
		/// </summary>
		public virtual norlania.lib.math.geom.Matr GetMeshTrans( string mName )
		{
			return MeshProvider.GetMeshTrans( mName );
		}

		public virtual void SetMeshTrans( string mName, norlania.lib.math.geom.Matr ct )
		{
			this.MeshProvider.SetMeshTrans( mName, ct );
		}

		public virtual bool CanChangeGroups
		{
			get
			{
				return m_bCanChangeGroups;
			}
			set
			{
				m_bCanChangeGroups = value;
			}
		}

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
			this.m_dxCtrl.SetSceneChanged();
		}

		public virtual void ResetView()
		{
		}

		public virtual void RegenAll()
		{
		}

		/// <summary>
		/// Calls OnClearInstance on the named entry, which must exist since the lookup result is
		/// used without a check.
		/// </summary>
		public virtual void RegenMesh( string mName )
		{
			MI_WMColored mi = this.GetMeshInfo( mName );
			mi.OnClearInstance();
		}

		/// <summary>
		/// Always reports every page; the setter ignores its value.
		/// </summary>
		public virtual DXPAGES Pages
		{
			get
			{
				return DXPAGES.ALL;
			}
			set { }
		}

		public virtual melvania.dx.DxProvider.ColorObject ColorSheme
		{
			get
			{
				return m_colors;
			}
			set
			{
				m_colors = value;
			}
		}

		public virtual bool CreateBoundBoxMesh( norlania.lib.math.geom.VD3 ptmin, norlania.lib.math.geom.VD3 ptmax, System.Drawing.Color c )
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
		public virtual ArrayList SelectedMeshs
		{
			get
			{
				return new ArrayList();
			}
		}

		/// <summary>
		/// Creates a new delegate to CreateMeshHandler on each read.
		/// </summary>
		public virtual CreateMeshHandler FileMeshHandler
		{
			get
			{
				return new CreateMeshHandler( CreateMeshHandler );
			}
		}

		public virtual melvania.lib.GUIInterfaces.IMLVControl ListView { get { return null; } }

		/// <summary>
		/// The setter ignores its value; the provider is created only inside AddMesh.
		/// </summary>
		public virtual MeshProvider MeshProvider
		{
			get
			{
				return m_prv;
			}
			set
			{ }
		}

		private void m_miAbout_Click( object sender, EventArgs e )
		{
			using (About about = new About("RalvivikView"))
			{
				about.ShowDialog();
			}
		}

		public virtual bool TwoScenes
		{
			get { return false; }
			set { }
		}
		#endregion IMeshViewControl Public Members

		#region IDXControl Members

		/// <summary>
		/// Lock-free subscription. The current chain is read, a new chain is built with
		/// Delegate.Combine, and CompareExchange installs it only if the field still holds the
		/// chain that was read. If another thread changed it in between, the loop retries with the
		/// newer value. Remove works the same way with Delegate.Remove.
		/// </summary>
		public event OnTargetChangedEvent OnTargetChanged
		{
			add
			{
				OnTargetChangedEvent current = m_targetChanged;
				OnTargetChangedEvent previous;
				do
				{
					previous = current;
					OnTargetChangedEvent combined = (OnTargetChangedEvent)Delegate.Combine( previous, value );
					current = Interlocked.CompareExchange( ref m_targetChanged, combined, previous );
				} while( current != previous );
			}
			remove
			{
				OnTargetChangedEvent current = m_targetChanged;
				OnTargetChangedEvent previous;
				do
				{
					previous = current;
					OnTargetChangedEvent reduced = (OnTargetChangedEvent)Delegate.Remove( previous, value );
					current = Interlocked.CompareExchange( ref m_targetChanged, reduced, previous );
				} while( current != previous );
			}
		}

		/// <summary>
		/// Stores the value and then calls the whole chain synchronously with it, even when the
		/// value has not changed; ProcessOnTargetChaged runs first.
		/// </summary>
		public ETarget ThisTarget
		{
			get { return m_thisTarget; }
			set
			{
				m_thisTarget = value;

				if( this.m_targetChanged != null )
				{
					this.m_targetChanged( value );
				}
			}
		}

		private void IdleHandlerFun( Object source, EventArgs e )
		{
		}

		public virtual bool PickMode { get { return false; } set { } }

		public virtual IAlignControl AlignControl { get { return null; } }
		#endregion IDXControl Members

		/// <summary>
		/// Snapshot of the provider entries whose instance is an IDXObject; returns an empty list
		/// when there is no provider yet.
		/// </summary>
		private System.Collections.ArrayList PrvDXObs()
		{
			System.Collections.ArrayList al = new System.Collections.ArrayList();

			if( this.m_prv == null )
				return al;

			string[] keys = this.m_prv.MeshKeys;
			foreach( string key in keys )
			{
				MI_WMColored mi = this.m_prv.GetMMI( key );
				IDXObject dxo = mi.Instance as IDXObject;
				if( dxo != null )
					al.Add( dxo );
			}

			return al;
		}

		#region ISyncParams Members

		public bool HasPts()
		{
			foreach( IDXObject ido in this.PrvDXObs() )
			{
				PointCloud dxpc = ido as PointCloud;
				if( dxpc != null )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when any provider point cloud's enumerator reports HasA.
		/// </summary>
		public bool HasPtsWa()
		{
			foreach( IDXObject ido in this.PrvDXObs() )
			{
				PointCloud dxpc = ido as PointCloud;
				if( dxpc != null && dxpc.VertexEnum.HasA == true )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Window size and position are read unconditionally from the "DxView" section; colours are
		/// read only when their keys are present. Colours are stored as ARGB integers, so opaque
		/// (200,200,130) is -3618686. The control then syncs from the whole parameter set.
		/// </summary>
		public virtual void SyncUp( IVParams pars )
		{
			IParams sp = pars.GetSection( "DxView" );
			this.Width = sp.GetInt( "WindowWidth" );
			this.Height = sp.GetInt( "WindowHeight" );
			this.Top = sp.GetInt( "WindowTop" );
			this.Left = sp.GetInt( "WindowLeft" );

			if( sp.Has( "FGDX1_Color" ) )
				m_fgColorFixed = Color.FromArgb( sp.GetInt( "FGDX1_Color" ) );
            if( sp.Has( "MATERIAL_Color" ) )
                m_fgColorMaterial = Color.FromArgb( sp.GetInt( "MATERIAL_Color" ) );
            if( sp.Has( "FGDX2_Color" ) )
				m_fgColorMovable = System.Drawing.Color.FromArgb( sp.GetInt( "FGDX2_Color" ) );
			if( sp.Has( "BGDX_Color" ) )
				m_dxCtrl.BackColor = System.Drawing.Color.FromArgb( sp.GetInt( "BGDX_Color" ) );

			m_dxCtrl.SyncUp( pars );
		}

		/// <summary>
		/// Writes the same keys SyncUp reads, adds renderer options to the same section, and then
		/// lets the control write into the whole parameter set.
		/// </summary>
		public virtual void SyncDown( IVParams pars )
		{
			IVParams sp = pars.GetSection( "DxView" );
			sp.Set( "WindowWidth", this.Width );
			sp.Set( "WindowHeight", this.Height );
			sp.Set( "WindowTop", this.Top );
			sp.Set( "WindowLeft", this.Left );

			sp.Set( "FGDX1_Color", m_fgColorFixed.ToArgb() );
			sp.Set( "FGDX2_Color", m_fgColorMovable.ToArgb() );
			sp.Set( "BGDX_Color", m_dxCtrl.BackColor.ToArgb() );
            sp.Set("MATERIAL_Color", m_fgColorMaterial.ToArgb());

			RendererOpt.SyncDown( sp );

			m_dxCtrl.SyncDown( pars );
		}

		#endregion ISyncParams Members

		#region Home Mode

		/// <summary>
		/// Normal of Spherical mode home view
		/// </summary>
		private void OnHomeModeMenu_Click( object sender, System.EventArgs e )
		{
			// Keeps exactly one default item. OnHomeClicked reads it back, so choosing Spherical
			// passes true as the third Park argument.
			foreach( MenuItem mi in menuHomeMode.MenuItems )
			{
				mi.DefaultItem = false;
			}

			((MenuItem)sender).DefaultItem = true;

			OnHomeClicked();
		}

		/// <summary>
		/// Performs go to home function
		/// </summary>
		private void OnHomeClicked()
		{
			m_dxCtrl.Scene.Camera.Park( m_dxCtrl.DXObjects, ECameraPosition.PositionUp, !m_miNormal.DefaultItem );
			m_dxCtrl.SetSceneChanged();
		}

		#endregion Home Mode

		#region Camera dump

		/// <summary>
		/// Writes the scene's camera settings into an XML preferences file through the scene's
		/// SyncDown.
		/// </summary>
		private void m_miSaveCamDump_Click( object sender, System.EventArgs e )
		{
			string filename = melvania.lib.Winc.Shell.ChooseFileForSave( "Choose file", "XML files(*.xml)|*.xml", null );
			if( filename != null )
			{
				CameraPreferences cp = new CameraPreferences( filename );
				m_dxCtrl.Scene.SyncDown( cp.Pre );
				cp.Save();
			}
		}

		/// <summary>
		/// Loads camera settings into the scene and then refreshes the control's property pages so
		/// they show the loaded values.
		/// </summary>
		private void m_miLoadCamDump_Click( object sender, System.EventArgs e )
		{
			OpenFileDialog fDlg = new OpenFileDialog();
			fDlg.Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*";

			fDlg.FileName = "";
			fDlg.DefaultExt = ".xml";
			fDlg.CheckFileExists = true;
			fDlg.CheckPathExists = true;

			if( fDlg.ShowDialog() == DialogResult.OK )
			{
				CameraPreferences cp = new CameraPreferences( fDlg.FileName );

				cp.Load();

				m_dxCtrl.Scene.SyncUp( cp.Pre );

				this.m_dxCtrl.UpdatePropertyPages();
			}
		}

		/// <summary>
		/// Both dump items are enabled only while at least one DX object is loaded, which keeps
		/// them away from an empty scene.
		/// </summary>
		private void m_miCamDump_Popup( object sender, System.EventArgs e )
		{
			this.m_miLoadCamDump.Enabled = this.m_miSaveCamDump.Enabled = ( this.DXObjects.Count > 0 );
		}

		#endregion Camera dump

		#region Rebar Positioning

		private void DxView_Layout( object sender, System.Windows.Forms.LayoutEventArgs e )
		{
			this.SuspendLayout();

			if( this.reBar1 != null && this.m_panelForView != null )
			{
				Size sz = this.ClientSize;
                int newReBar1H = 0;

                // The toolbar host height is fixed at 0, so SetBounds runs only when the client
                // width changes.
                if (newReBar1H != this.LastRebarH || sz.Width != this.LastRebarW)
				{
                    this.LastRebarH = newReBar1H;
					this.LastRebarW = sz.Width;
					this.reBar1.SetBounds( 0, 0, LastRebarW, LastRebarH, System.Windows.Forms.BoundsSpecified.All );
				}

				Rectangle oldp = this.m_panelForView.Bounds;
                // The view panel spans the client area above the status strip; a 792x557 client
                // with a 22-pixel strip gives (0,0,792,535). Bounds are assigned only when they
                // differ, which avoids setting them again inside a layout pass.
                Rectangle newp = new Rectangle(0, newReBar1H, sz.Width, sz.Height - (newReBar1H + statusBar1.Height));

                if (oldp.Left != newp.Left || oldp.Right != newp.Right ||
                    oldp.Top != newp.Top || oldp.Bottom != newp.Bottom)
				{
					this.m_panelForView.Bounds = newp;
				}
			}

			this.ResumeLayout( false );
		}

		protected override void OnSizeChanged( EventArgs e )
		{
			base.OnSizeChanged( e );

			// Size changes run the same layout code directly.
			this.DxView_Layout( null, null );
		}

		#endregion Rebar Positioning

		#region DX Objects
		public ArrayList DXObjects { get { return m_dxCtrl.DXObjects; } }
		#endregion DX Objects

		#region Tool Strip Layout
		/// <summary>
		/// Set by LoadToolBarPosition and reused by SaveToolBarPosition, so the save path depends
		/// on a load having run first.
		/// </summary>
		static string m_ToolStripPanelFile = null;
		/// <summary>
		/// Takes every strip currently in the top panel and empties that panel. It then reads the
		/// XML, where each child of the root names a panel and holds elements with Name, Width,
		/// Height, X and Y. A matched strip gets that size and location, goes into that panel, and
		/// leaves the pending list, so it is placed at most once. Unknown names are ignored, and
		/// strips the file does not mention go back to the top panel.
		/// </summary>
		static public void LoadToolBarPosition( ToolStripContainer rb )
		{
			try
			{
				m_ToolStripPanelFile = System.IO.Path.Combine( melvania.lib.Winc.Preferences.ApplicationDirectory, "Rebar.xml" );

				if( System.IO.File.Exists( m_ToolStripPanelFile ) )
				{
					try
					{
						rb.ContentPanel.SuspendLayout();
						rb.TopToolStripPanel.SuspendLayout();
						rb.BottomToolStripPanel.SuspendLayout();
						rb.LeftToolStripPanel.SuspendLayout();
						rb.RightToolStripPanel.SuspendLayout();
						rb.SuspendLayout();
						ArrayList miExistingTools = new ArrayList();
						// collect all toolstrips in panel
						foreach( ToolStrip ts in rb.TopToolStripPanel.Controls )
						{
							miExistingTools.Add( ts );
						}
						rb.TopToolStripPanel.Controls.Clear();

						XmlDocument doc = new XmlDocument();
						// With no resolver, the document loader does not fetch external DTDs or
						// entities.
						doc.XmlResolver = null;
						doc.Load( m_ToolStripPanelFile );

						XmlElement docEl = doc.DocumentElement;

						ToolStripContainer mrb = rb;

						ToolStripPanel topPanel = mrb.TopToolStripPanel;
						ToolStripPanel bottomPanel = mrb.BottomToolStripPanel;
						ToolStripPanel LeftPanel = mrb.LeftToolStripPanel;
						ToolStripPanel RightPanel = mrb.RightToolStripPanel;

						// parsing for toolstrips
						foreach( XmlNode childNode in docEl )
						{
							XmlElement elementFromContainer = childNode as XmlElement;
							if( elementFromContainer != null )
							{
								// search for toolstrips
								foreach( XmlNode nd in elementFromContainer )
								{
									XmlElement elementWithData = nd as XmlElement;
									if( elementWithData != null )    // if has data attached
									{
										String ToolStripName = elementWithData.GetAttribute( "Name" );

										// serch for it in existing toolstrips
										ToolStrip foundToolStrip = null;
										foreach( Control potenTS in miExistingTools )
										{
											if( potenTS.Name == ToolStripName )
											{
												foundToolStrip = potenTS as ToolStrip;
												break;
											}
										}

										if( foundToolStrip != null )
										{
											miExistingTools.Remove( foundToolStrip );
											int W = Int32.Parse( elementWithData.GetAttribute( "Width" ) );
											int H = Int32.Parse( elementWithData.GetAttribute( "Height" ) );
											int X = Int32.Parse( elementWithData.GetAttribute( "X" ) );
											int Y = Int32.Parse( elementWithData.GetAttribute( "Y" ) );

											foundToolStrip.Size = new Size( W, H );
											foundToolStrip.Location = new Point( X, Y );

											switch( elementFromContainer.Name )
											{
												case "Top":
													topPanel.Controls.Add( foundToolStrip );
													break;

												case "Bottom":
													bottomPanel.Controls.Add( foundToolStrip );
													break;

												case "Left":
													LeftPanel.Controls.Add( foundToolStrip );
													break;

												case "Right":
													RightPanel.Controls.Add( foundToolStrip );
													break;
											}
										}
									}
								}
							}
						}

						// add toolstrips left
						foreach( Control ts in miExistingTools )
						{
							rb.TopToolStripPanel.Controls.Add( ts );
						}
					}
					catch( System.Exception ex )
					{
						LogWin.TraceError( ex );
					}
					finally
					{
						rb.ContentPanel.ResumeLayout( false );
						rb.TopToolStripPanel.ResumeLayout( false );
						rb.TopToolStripPanel.PerformLayout();
						rb.BottomToolStripPanel.ResumeLayout( false );
						rb.BottomToolStripPanel.PerformLayout();
						rb.LeftToolStripPanel.ResumeLayout( false );
						rb.LeftToolStripPanel.PerformLayout();
						rb.RightToolStripPanel.ResumeLayout( false );
						rb.RightToolStripPanel.PerformLayout();
						rb.ResumeLayout( false );
						rb.PerformLayout();
					}
				}
				else // reading default layoute from resource
				{
                    XmlDocument rebardoc = new XmlDocument();
                    rebardoc.XmlResolver = null;

                    // Load from resource
                    Stream rebarStream = GRes.Inst( typeof( DxView ) ).ResourceStream( "Rebar.xml" );
                    rebardoc.Load( rebarStream );

					rebardoc.Save( m_ToolStripPanelFile );
					LoadToolBarPosition( rb );
				}
			}
			catch( System.Exception e )
			{
				LogWin.TraceError( e );
			}
		}

		/// <summary>
		/// Creates one element named after the panel's Dock value (Top, Bottom, Left or Right), the
		/// same names LoadToolBarPosition switches on, and adds one ToolStrip element per strip
		/// with its size, location and name.
		/// </summary>
		static private void SaveInPanel( System.Windows.Forms.ToolStripPanel t, XmlElement docEl )
		{
			String panelName = t.Dock.ToString();

			XmlElement panel = docEl.OwnerDocument.CreateElement( panelName );
			docEl.AppendChild( panel );

			foreach( Control c in t.Controls )
			{
				ToolStrip ts = c as ToolStrip;
				if( ts != null )
				{
					XmlElement tb = docEl.OwnerDocument.CreateElement( "ToolStrip" );

					Size s = c.Size;
					Point l = c.Location;
					String Name = c.Name;

					tb.SetAttribute( "Width", s.Width.ToString() );
					tb.SetAttribute( "Height", s.Height.ToString() );
					tb.SetAttribute( "X", l.X.ToString() );
					tb.SetAttribute( "Y", l.Y.ToString() );
					tb.SetAttribute( "Name", Name );

					panel.AppendChild( tb );
				}
			}
		}

		/// <summary>
		/// Creates the application directory if needed, outside the try block, then writes a
		/// "Panels" root with all four panels to the file path set during loading. Write failures
		/// are logged.
		/// </summary>
		static public void SaveToolBarPosition( ToolStripContainer rb )
		{
			if( System.IO.Directory.Exists( melvania.lib.Winc.Preferences.ApplicationDirectory ) == false )
			{
				System.IO.Directory.CreateDirectory( melvania.lib.Winc.Preferences.ApplicationDirectory );
			}
			try
			{
				XmlDocument doc = new XmlDocument();

				XmlElement docEl = doc.CreateElement( "Panels" );
				doc.AppendChild( docEl );

				XmlElement docEl2 = doc.DocumentElement;

				ToolStripContainer mrb = rb;

				SaveInPanel( mrb.TopToolStripPanel, docEl2 );
				SaveInPanel( mrb.BottomToolStripPanel, docEl2 );
				SaveInPanel( mrb.LeftToolStripPanel, docEl2 );
				SaveInPanel( mrb.RightToolStripPanel, docEl2 );

				doc.Save( m_ToolStripPanelFile );
			}
			catch( System.Exception e )
			{
				LogWin.TraceError( e );
			}
		}

		#endregion Tool Strip Layout

		private void menuItem12_Click( object sender, System.EventArgs e )
		{
			if( Scene == null )
			{
				return;
			}

			DxPoint dlg = new DxPoint( m_dxCtrl );
			dlg.ShowDialog( this );
		}

		#region IProgress1 Members

		public virtual int ProgressMax { get { return this.m_progressBar.Maximum; } set { this.m_progressBar.Maximum = value; } }

		/// <summary>
		/// Clamps the value to the bar's range, so with a range of 0 to 100, 150 becomes 100 and -5
		/// becomes 0. Application.DoEvents then processes pending messages so the bar repaints
		/// while the UI thread is busy, and other handlers may run during that call.
		/// </summary>
		public virtual void SetProgress( int val )
		{
			if( val > this.m_progressBar.Maximum )
				val = this.m_progressBar.Maximum;
			else if( val < this.m_progressBar.Minimum )
				val = this.m_progressBar.Minimum;

			this.m_progressBar.Value = val;
			Application.DoEvents();
		}

		public virtual void Increment( int val ) { this.m_progressBar.Increment( val ); }

		public virtual int Progress { get { return this.m_progressBar.Value; } }
		#endregion

		#region IProgress Members

		/// <summary>
		/// The lock on the form instance lets one caller at a time set the status strip's Text.
		/// </summary>
		public virtual void SetText( string txt )
		{
			lock( this )
			{ 
				this.statusBar1.Text = txt;
			}
		}
		#endregion


		

		/// <summary>
		/// Device selection runs on the scene and is skipped while no scene exists.
		/// </summary>
		private void menuDXSettings_Click( object sender, EventArgs e )
		{
			if( this.Scene == null )
				return;

			this.Scene.ProcessSelectNewDevice();
		}

		/// <summary>
		/// Only the first provider entry that is an MMI, not movable and visible gets the chosen
		/// texture; the loop stops there.
		/// </summary>
		private void menuAttachTex_Click( object sender, EventArgs e )
		{
			if( this.m_prv != null )
			{
				OpenFileDialog fDlg = new OpenFileDialog();
				fDlg.Filter = "JPG Files (*.jpg)|*.jpg|All Files (*.*)|*.*";

				fDlg.FileName = "";
				fDlg.DefaultExt = ".jpg";
				fDlg.CheckFileExists = true;
				fDlg.CheckPathExists = true;

				if( fDlg.ShowDialog() == DialogResult.OK )
				{
					string[] keys = this.MeshProvider.MeshKeys;
					foreach( string key in keys )
					{
						MMI mi = this.m_prv.GetMMI( key ) as MMI;
						if( mi != null && mi.IsMovable == false && mi.IsVisible == true )
						{
							mi.TexFilename = fDlg.FileName;
							m_dxCtrl.SetSceneChanged();
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears the texture of the first fixed, visible MMI that has a non-empty texture name;
		/// other entries keep theirs.
		/// </summary>
		private void menuDetachTex_Click( object sender, EventArgs e )
		{
			if( this.m_prv != null )
			{
				string[] keys = this.MeshProvider.MeshKeys;
				foreach( string key in keys )
				{
					MMI mi = this.m_prv.GetMMI( key ) as MMI;
					if( mi != null && mi.IsMovable == false && mi.IsVisible == true && mi.TexFilename != "" )
					{
						mi.TexFilename = "";
						m_dxCtrl.SetSceneChanged();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Same rule as the texture items: one fixed, visible MMI at a time receives the normal map
		/// or loses it.
		/// </summary>
		private void menuAttachNormMap_Click( object sender, EventArgs e )
		{
			if( this.m_prv != null )
			{
				OpenFileDialog fDlg = new OpenFileDialog();
				fDlg.Filter = "BMP Files (*.bmp)|*.bmp|All Files (*.*)|*.*";

				fDlg.FileName = "";
				fDlg.DefaultExt = ".bmp";
				fDlg.CheckFileExists = true;
				fDlg.CheckPathExists = true;

				if( fDlg.ShowDialog() == DialogResult.OK )
				{
					string[] keys = this.MeshProvider.MeshKeys;
					foreach( string key in keys )
					{
						MMI mi = this.m_prv.GetMMI( key ) as MMI;
						if( mi != null && mi.IsMovable == false && mi.IsVisible == true )
						{
							mi.NormMapFilename = fDlg.FileName;
							m_dxCtrl.SetSceneChanged();
							break;
						}
					}
				}
			}
		}

		private void menuDetachNormMap_Click( object sender, EventArgs e )
		{
			if( this.m_prv != null )
			{
				string[] keys = this.MeshProvider.MeshKeys;
				foreach( string key in keys )
				{
					MMI mi = this.m_prv.GetMMI( key ) as MMI;
					if( mi != null && mi.IsMovable == false && mi.IsVisible == true && mi.NormMapFilename != "" )
					{
						mi.NormMapFilename = "";
						m_dxCtrl.SetSceneChanged();
						break;
					}
				}
			}
		}

		/// <summary>
		/// The check mark is toggled even without a scene. With a provider, MaterialColor is then
		/// pushed to it, which is Color.Empty while the item is unchecked.
		/// </summary>
		private void m_menuItemUseFGC_Click( object sender, EventArgs e )
		{
			m_menuItemUseFGC.Checked = !m_menuItemUseFGC.Checked;

			if( this.Scene == null )
			{
				return;
			}

			if( this.m_prv != null )
			{
                m_prv.MaterialColor = this.MaterialColor;
			}

			m_dxCtrl.SetSceneChanged();
		}

		/// <summary>
		/// A cancelled dialog changes nothing. Otherwise the colour is stored and, if a scene and
		/// provider exist, sent through MaterialColor, so it is sent only while "Use Material
		/// color" is checked.
		/// </summary>
		private void m_menuItemMaterialColor_Click( object sender, EventArgs e )
		{
			Color c = GetColor( m_fgColorMaterial );

			if( c.IsEmpty )
			{
				return;
			}

            m_fgColorMaterial = c;

			if( this.Scene == null )
			{
				return;
			}

			if( this.m_prv != null )
			{
                m_prv.MaterialColor = this.MaterialColor;
			}

			m_dxCtrl.SetSceneChanged();
		}

		/// <summary>
		/// Reading gives Color.Empty while the menu item is unchecked and the stored colour
		/// otherwise; writing always updates the stored colour regardless of the check mark.
		/// </summary>
		private Color MaterialColor
		{
			get
			{
				if( m_menuItemUseFGC.Checked == false )
					return Color.Empty;
				else
					return this.m_fgColorMaterial;
			}

			set
			{
                this.m_fgColorMaterial = value;
			}
		}

		private void menuItem6_Click( object sender, EventArgs e )
		{
			RendererOpt dlg = new RendererOpt();
			dlg.ShowDialog( this );
		}

		/// <summary>
		/// Opens the renderer options dialog modally; OnLoad applies those options from
		/// preferences, and SyncDown writes them back.
		/// </summary>
		private void menuItem6_Click_1( object sender, EventArgs e )
		{
			RendererOpt dlg = new RendererOpt();
			dlg.ShowDialog( this );
		}
	}
}

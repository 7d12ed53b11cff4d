/*
 * Hosts an MDI editor in which each child window holds one DxEditControl. Current() finds the
 * control in the active child, and most menu handlers simply forward to it, while the open
 * commands either add to the current window or create a new one through AddNewTab. SyncUp reads
 * window geometry, mesh colours and option flags from the "DxEdit" and "DxControl" preference
 * sections, and SyncDown writes them back when the form closes. Releasing a rectangle capture in a
 * tab calls OnLostCapture, which builds a new "Subset n" tab from the filtered points. ToPts
 * merges the point clouds of m_prv, moved by their world matrices, into one pts, vx, xya, xyz or
 * ptb file, and static helpers store toolbar layouts in Rebar.xml under the application directory.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using System.IO;

using melvania.lib.RSParm;
using melvania.lib.Winc;
using melvania.dx.DxControl;
using melvania.dx.DxMeshProvider;
using melvania.dx.DxProvider;
using IP=melvania.dx.DxInterfaces;
using norlania.dx.RenderParms;

using norlania.lib.math;
using norlania.lib.math.geom;
using Matrix=Microsoft.DirectX.Matrix;
using Vector3=Microsoft.DirectX.Vector3;
using System.Xml;
using melvania.lib.Resources;

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Main MDI window that hosts the 3D view windows
	/// </summary>
	public class DxEditMain : Form,  ISyncParamsEx, melvania.lib.Gen.IProgress1, melvania.lib.Gen.IProgress
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.StatusStrip statusBar1;
        /// <summary>
        /// The toolbar button currently shown pushed; SetActiveMode releases it before pushing a
        /// different one, so it must be non-null before that method runs.
        /// </summary>
        private ToolBarButton m_actshowtype;
        protected MenuStrip m_mainMenu;
        private ToolStripMenuItem ToolStripMenuItem1;
        private ToolStripStatusLabel readyStatusStripPanel1;
        private ToolStripMenuItem menu_newtab;
        private ToolStripMenuItem menu_addmesh;
        private ToolStripMenuItem menu_addimage;
        private ToolStripMenuItem menu_setmesh;
        private ToolStripMenuItem menu_setimage;
        private ToolStripMenuItem menu_addpoints;
        private ToolStripMenuItem menu_setpoints;
        private ToolStripMenuItem menu_addObjects;
        private ToolStripMenuItem menu_setObjects;
        private ToolStripMenuItem ToolStripMenuItem4;
        private ToolStripMenuItem ToolStripMenuItem8;
        private ToolStripMenuItem ToolStripMenuItem9;
        private ToolStripMenuItem ToolStripMenuItem10;
        private ToolStripMenuItem m_miAbout;
        private ToolStripMenuItem m_miSave;
        private ToolStripMenuItem m_miSavepts;
        private ContextMenu menuHomeMode;
        private ToolStripMenuItem ToolStripMenuItem11;
        private ToolStripMenuItem m_miSaveCamDump;
        private ToolStripMenuItem m_miLoadCamDump;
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
        /// <summary>
        /// Backing value for ThisTarget; it is changed only through the property, so that
        /// subscribers of OnTargetChanged are told.
        /// </summary>
        private ETarget m_thisTarget;
        /// <summary>
        /// Mesh provider read by PrvDXObs, the MeshProvider property and the per-mesh colour and
        /// export handlers; PrvDXObs treats null as having no objects.
        /// </summary>
        private MeshProvider m_prv;
        private ToolStripMenuItem tsMenuItemWindows;
        private ToolStripMenuItem toolStripMenuItemCascade;
        private ToolStripMenuItem toolStripMenuItemTileHorizontally;
        private ToolStripMenuItem toolStripMenuItemTileVertically;
        private ToolStripMenuItem toolStripMenuItemArrangeIcons;
        /// <summary>
        /// Backing delegate for OnTargetChanged; the accessors below replace it as a whole instead
        /// of mutating it.
        /// </summary>
        private OnTargetChangedEvent ho;
        /// <summary>
        /// Custom accessors that keep the subscriber list correct when handlers are added or
        /// removed from several threads at once, without taking a lock.
        /// </summary>
        public event OnTargetChangedEvent OnTargetChanged
        {
            add
            {
                OnTargetChangedEvent oi, nd, cur = ho;
                // Compare-and-swap loop: the combined delegate is stored only if ho still equals
                // the value it was built from; if another thread changed ho in between, the loop
                // retries with the newer value, so no subscription is lost.
                do {
                    oi=cur;
                    nd=(OnTargetChangedEvent)Delegate.Combine(oi, value);
                    cur=System.Threading.Interlocked.CompareExchange( ref ho, nd, oi );
                } while( (object)oi!=(object)cur);
            }
            remove
            {
                OnTargetChangedEvent oi, nd, cur = ho;
                // Same retry loop as add, using Delegate.Remove; removing a handler that was never
                // added leaves the list unchanged.
                do {
                    oi=cur;
                    nd=(OnTargetChangedEvent)Delegate.Remove( oi, value);
                    cur=System.Threading.Interlocked.CompareExchange( ref ho, nd, oi );
                } while( (object)oi!=(object)cur);
            }
        }
        /// <summary>
        /// Line-format flag forwarded by addfiles to each new tab; FOpen sets it from the filter
        /// index the user chose.
        /// </summary>
        private bool m_bdxflines = false;

	    /// <summary>
	    /// Shared instance exposed through Instance; the shown code only reads and writes it
	    /// through that property.
	    /// </summary>
	    private static DxEditMain m_instance=null;

        public static DxEditMain Instance 
        { 
            get { return m_instance;}
            set { m_instance = value;}
        }

        public melvania.dx.DxMeshProvider.IPickModeSelector PickModeSelector
        {
            get { return null; }
        }

        /// <summary>
        /// Returns Color.Empty while "Use Material color" is unchecked, so callers can test IsEmpty
        /// instead of reading the menu state; the stored colour is kept either way.
        /// </summary>
        private Color MaterialColor
        {
            get
            {
                if (!m_ToolStripMenuItemUseMC.Checked)
                    return Color.Empty;
                return m_fgColorMaterial;
            }
            set { m_fgColorMaterial = value; }
        }

        /// <summary>
        /// The path is lowercased before the extension is taken, so "Scan.JPG" gives ".jpg" and is
        /// accepted. "a.jpeg" and a name with no extension (empty string) are both rejected.
        /// </summary>
        public bool isimage(string s)
        {
            s = Path.GetExtension(s.ToLower());
            return s == ".bmp" || s == ".jpg" || s == ".png";
        }

        /// <summary>
        /// True as soon as one entry passes isimage; an empty array gives false.
        /// </summary>
        public bool hasimage(string[] sa)
        {
            foreach (string c in sa)
                if (isimage(c))
                    return true;
            return false;
        }

		#region WINDOW INITIALIZATION
		/// <summary>
		/// Builds the designer controls, then turns the form into the MDI container and wires the
		/// menu, status bar, drag and drop, idle and closing handlers.
		/// </summary>
		public DxEditMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		    IsMdiContainer = true;
            MainMenuStrip = m_mainMenu;
            // Makes the Windows menu list the open child windows automatically.
            m_mainMenu.MdiWindowListItem = tsMenuItemWindows;
            // The designer code creates the menu strip and status strip but does not add them to
            // Controls, so they are added here.
            this.Controls.Add(m_mainMenu);
            this.Controls.Add(statusBar1);

			this.DragEnter     += new System.Windows.Forms.DragEventHandler (this.OnDragEnter);
			this.DragDrop      += new System.Windows.Forms.DragEventHandler (this.OnDragDrop);
	        // Application.Idle is a static event, so this handler runs on every idle cycle of the
	        // message loop for as long as the application runs.
	        Application.Idle += new EventHandler(this.IdleHandlerFun);
	        Closing += new CancelEventHandler(WhenClosing);
		    // The progress bar is created here instead of in InitializeComponent and is inserted
		    // before the "Ready..." label, so it appears first in the status strip.
		    m_progressBar = new ToolStripProgressBar();
		    m_progressBar.Alignment = ToolStripItemAlignment.Right;
		    m_progressBar.Name = "m_progressBar";
		    m_progressBar.Size = new System.Drawing.Size(200, 16);
            statusBar1.Items.Add(m_progressBar);
		    statusBar1.Items.Add(readyStatusStripPanel1);
		}

        public   MenuStrip MainMenu
        {
            get { return m_mainMenu; }
        }

		/// <summary>
		/// Gives the active tab a chance to run its own closing logic before this form's settings
		/// are written to Preferences.Prefs.
		/// </summary>
		protected void WhenClosing(object o, CancelEventArgs e)
		{
            DxEditControl cdx = Current();
            if (cdx != null)
                cdx.WhenClosing(null, null);
		    // Persists window geometry, colours and options on every close, so the next SyncUp
		    // restores them.
		    SyncDown(Preferences.Prefs);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed components are released; the child forms are owned by the MDI
			// container.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{ 
			this.components = new System.ComponentModel.Container ();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DxEditMain));
            this.statusBar1 = new System.Windows.Forms.StatusStrip();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.menuHomeMode = new System.Windows.Forms.ContextMenu();
            this.m_mainMenu = new System.Windows.Forms.MenuStrip();
            this.ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_addObjects = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_addpoints = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_addmesh = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_addimage = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_setObjects = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_setpoints = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_setmesh = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_setimage = new System.Windows.Forms.ToolStripMenuItem();
            this.m_miSave = new System.Windows.Forms.ToolStripMenuItem();
            this.m_miSavepts = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem11 = new System.Windows.Forms.ToolStripMenuItem();
            this.m_miSaveCamDump = new System.Windows.Forms.ToolStripMenuItem();
            this.m_miLoadCamDump = new System.Windows.Forms.ToolStripMenuItem();
            this.menuTex = new System.Windows.Forms.ToolStripMenuItem();
            this.menuAttach = new System.Windows.Forms.ToolStripMenuItem();
            this.menuDetach = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_newtab = new System.Windows.Forms.ToolStripMenuItem();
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
            this.ToolStripMenuItemOpened = new System.Windows.Forms.ToolStripMenuItem();
            this.tsMenuItemWindows = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemCascade = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTileHorizontally = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTileVertically = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemArrangeIcons = new System.Windows.Forms.ToolStripMenuItem();
            this.readyStatusStripPanel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.ToolStripMenuItem13 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuAttachNormMap = new System.Windows.Forms.ToolStripMenuItem();
            this.menuDetachNormMap = new System.Windows.Forms.ToolStripMenuItem();
            this.imageBBox = new System.Windows.Forms.ImageList(this.components);
            this.m_mainMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusBar1
            // 
            this.statusBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.statusBar1.Location = new System.Drawing.Point(0, 0);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Size = new System.Drawing.Size(792, 22);
            this.statusBar1.TabIndex = 2;


 
  
  
            // 
			                                                  // imageList1
			                                                  // 
			                                                  this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject ("imageList1.ImageStream")));
			                                                  this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			                                                  this.imageList1.Images.SetKeyName(0, "");
			                                                  this.imageList1.Images.SetKeyName(1, "");
			                                                  this.imageList1.Images.SetKeyName(2, "");
			                                                  this.imageList1.Images.SetKeyName(3, "");
			                                                  this.imageList1.Images.SetKeyName(4, "");
			                                                  this.imageList1.Images.SetKeyName(5, "");
            // 
            // m_mainMenu
            // 
            this.m_mainMenu.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_mainMenu.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
            this.m_mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItem1,
            this.ToolStripMenuItem4,
            this.ToolStripMenuItem10,
            this.ToolStripMenuItemOpened,
            this.tsMenuItemWindows});
            this.m_mainMenu.Location = new System.Drawing.Point(0, 0);
            this.m_mainMenu.Name = "m_mainMenu";
            this.m_mainMenu.Size = new System.Drawing.Size(200, 24);
            this.m_mainMenu.TabIndex = 0;
            // 
            // ToolStripMenuItem1
            // 
            this.ToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menu_addObjects,
            this.menu_setObjects,
            this.m_miSave,
            this.m_miSavepts,
            this.ToolStripMenuItem11,
            this.menuTex,
            new System.Windows.Forms.ToolStripSeparator(),
            this.menu_newtab});
            this.ToolStripMenuItem1.Name = "ToolStripMenuItem1";
            this.ToolStripMenuItem1.Size = new System.Drawing.Size(37, 20);
            this.ToolStripMenuItem1.Text = "&File";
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
            // m_miSave
            // 
            this.m_miSave.Name = "m_miSave";
            this.m_miSave.Size = new System.Drawing.Size(160, 22);
            this.m_miSave.Text = "Save Mesh...";
            this.m_miSave.Click += new System.EventHandler(this.m_miSave_Click);
            // 
            // m_miSavepts
            // 
            this.m_miSavepts.Name = "m_miSavepts";
            this.m_miSavepts.Size = new System.Drawing.Size(160, 22);
            this.m_miSavepts.Text = "Save All Points...";
            this.m_miSavepts.Click += new System.EventHandler(this.m_miSavepts_Click);
            // 
            // ToolStripMenuItem11
            // 
            this.ToolStripMenuItem11.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_miSaveCamDump,
            this.m_miLoadCamDump});
            this.ToolStripMenuItem11.Name = "ToolStripMenuItem11";
            this.ToolStripMenuItem11.Size = new System.Drawing.Size(160, 22);
            this.ToolStripMenuItem11.Text = "Camera Dump";
            this.ToolStripMenuItem11.DropDownOpening += new System.EventHandler(this.m_miCamDump_Popup);
            // 
            // m_miSaveCamDump
            // 
            this.m_miSaveCamDump.Name = "m_miSaveCamDump";
            this.m_miSaveCamDump.Size = new System.Drawing.Size(100, 22);
            this.m_miSaveCamDump.Text = "Save";
            this.m_miSaveCamDump.Click += new System.EventHandler(this.m_miSaveCamDump_Click);
            // 
            // m_miLoadCamDump
            // 
            this.m_miLoadCamDump.Name = "m_miLoadCamDump";
            this.m_miLoadCamDump.Size = new System.Drawing.Size(100, 22);
            this.m_miLoadCamDump.Text = "Load";
            this.m_miLoadCamDump.Click += new System.EventHandler(this.m_miLoadCamDump_Click);
            // 
            // menuTex
            // 
            this.menuTex.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuAttach,
            this.menuDetach});
            this.menuTex.Name = "menuTex";
            this.menuTex.Size = new System.Drawing.Size(160, 22);
            this.menuTex.Text = "Texture";
            // 
            // menuAttach
            // 
            this.menuAttach.Name = "menuAttach";
            this.menuAttach.Size = new System.Drawing.Size(111, 22);
            this.menuAttach.Text = "Attach";
            this.menuAttach.Click += new System.EventHandler(this.menuAttachTex_Click);
            // 
            // menuDetach
            // 
            this.menuDetach.Name = "menuDetach";
            this.menuDetach.Size = new System.Drawing.Size(111, 22);
            this.menuDetach.Text = "Detach";
            this.menuDetach.Click += new System.EventHandler(this.menuDetachTex_Click);
            // 
            // menu_newtab
            // 
            this.menu_newtab.Name = "menu_newtab";
            this.menu_newtab.Size = new System.Drawing.Size(160, 22);
            this.menu_newtab.Text = "New Window";
            this.menu_newtab.Click += new System.EventHandler(this.menu_newtab_Click);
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
            this.ToolStripMenuItem4.Size = new System.Drawing.Size(61, 20);
            this.ToolStripMenuItem4.Text = "&Options";
            // 
            // ToolStripMenuItemBGcolor
            // 
            this.ToolStripMenuItemBGcolor.Name = "ToolStripMenuItemBGcolor";
            this.ToolStripMenuItemBGcolor.Size = new System.Drawing.Size(194, 22);
            this.ToolStripMenuItemBGcolor.Text = "&Background color...";
            this.ToolStripMenuItemBGcolor.Click += new System.EventHandler(this.ToolStripMenuItemBGcolor_Click);
            // 
            // m_ToolStripMenuItemUseMC
            // 
            this.m_ToolStripMenuItemUseMC.Checked = true;
            this.m_ToolStripMenuItemUseMC.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_ToolStripMenuItemUseMC.Name = "m_ToolStripMenuItemUseMC";
            this.m_ToolStripMenuItemUseMC.Size = new System.Drawing.Size(194, 22);
            this.m_ToolStripMenuItemUseMC.Text = "Use Material color";
            this.m_ToolStripMenuItemUseMC.Click += new System.EventHandler(this.m_ToolStripMenuItemUseMC_Click);
            // 
            // m_ToolStripMenuItemMaterialColor
            // 
            this.m_ToolStripMenuItemMaterialColor.Name = "m_ToolStripMenuItemMaterialColor";
            this.m_ToolStripMenuItemMaterialColor.Size = new System.Drawing.Size(194, 22);
            this.m_ToolStripMenuItemMaterialColor.Text = "Material Color...";
            this.m_ToolStripMenuItemMaterialColor.Click += new System.EventHandler(this.m_ToolStripMenuItemMaterialColor_Click);
            // 
            // ToolStripMenuItemFGFixed
            // 
            this.ToolStripMenuItemFGFixed.Name = "ToolStripMenuItemFGFixed";
            this.ToolStripMenuItemFGFixed.Size = new System.Drawing.Size(194, 22);
            this.ToolStripMenuItemFGFixed.Text = "&Fixed mesh color ...";
            this.ToolStripMenuItemFGFixed.Click += new System.EventHandler(this.menuFGFixed_Click);
            // 
            // ToolStripMenuItemFGMovable
            // 
            this.ToolStripMenuItemFGMovable.Name = "ToolStripMenuItemFGMovable";
            this.ToolStripMenuItemFGMovable.Size = new System.Drawing.Size(194, 22);
            this.ToolStripMenuItemFGMovable.Text = "&Movable mesh color ...";
            this.ToolStripMenuItemFGMovable.Click += new System.EventHandler(this.menuFGMovable_Click);
            // 
            // ToolStripMenuItem8
            // 
            this.ToolStripMenuItem8.Name = "ToolStripMenuItem8";
            this.ToolStripMenuItem8.Size = new System.Drawing.Size(194, 22);
            this.ToolStripMenuItem8.Text = "&Multiresolution mode";
            this.ToolStripMenuItem8.Click += new System.EventHandler(this.ToolStripMenuItem8_Click);
            // 
            // ToolStripMenuItem9
            // 
            this.ToolStripMenuItem9.Name = "ToolStripMenuItem9";
            this.ToolStripMenuItem9.Size = new System.Drawing.Size(194, 22);
            this.ToolStripMenuItem9.Text = "Light ...";
            this.ToolStripMenuItem9.Click += new System.EventHandler(this.ToolStripMenuItem9_Click);
            // 
            // ToolStripMenuItem12
            // 
            this.ToolStripMenuItem12.Name = "ToolStripMenuItem12";
            this.ToolStripMenuItem12.Size = new System.Drawing.Size(194, 22);
            this.ToolStripMenuItem12.Text = "Point..";
            this.ToolStripMenuItem12.Click += new System.EventHandler(this.ToolStripMenuItem12_Click);
            // 
            // menuDXSettings
            // 
            this.menuDXSettings.Name = "menuDXSettings";
            this.menuDXSettings.Size = new System.Drawing.Size(194, 22);
            this.menuDXSettings.Text = "DX Settings";
            this.menuDXSettings.Click += new System.EventHandler(this.menuDXSettings_Click);
            // 
            // menu_useunitsdlg
            // 
            this.menu_useunitsdlg.Checked = true;
            this.menu_useunitsdlg.CheckState = System.Windows.Forms.CheckState.Checked;
            this.menu_useunitsdlg.Name = "menu_useunitsdlg";
            this.menu_useunitsdlg.Size = new System.Drawing.Size(194, 22);
            this.menu_useunitsdlg.Text = "Use units conversion";
            this.menu_useunitsdlg.Click += new System.EventHandler(this.menu_useunitsdlg_Click);
            // 
            // menu_systemoptions
            // 
            this.menu_systemoptions.Name = "menu_systemoptions";
            this.menu_systemoptions.Size = new System.Drawing.Size(194, 22);
            this.menu_systemoptions.Text = "System Options...";
            this.menu_systemoptions.Click += new System.EventHandler(this.menu_systemoptions_Click);
            // 
            // ToolStripMenuItem10
            // 
            this.ToolStripMenuItem10.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_miAbout});
            this.ToolStripMenuItem10.Name = "ToolStripMenuItem10";
            this.ToolStripMenuItem10.Size = new System.Drawing.Size(44, 20);
            this.ToolStripMenuItem10.Text = "&Help";
            // 
            // m_miAbout
            // 
            this.m_miAbout.Name = "m_miAbout";
            this.m_miAbout.Size = new System.Drawing.Size(161, 22);
            this.m_miAbout.Text = "&About RalvivikEdit";
            this.m_miAbout.Click += new System.EventHandler(this.m_miAbout_Click);
            // 
            // ToolStripMenuItemOpened
            // 
            this.ToolStripMenuItemOpened.Name = "ToolStripMenuItemOpened";
            this.ToolStripMenuItemOpened.Size = new System.Drawing.Size(61, 20);
            this.ToolStripMenuItemOpened.Text = "Opened";
            this.ToolStripMenuItemOpened.Visible = false;
            // 
            // tsMenuItemWindows
            // 
            this.tsMenuItemWindows.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemCascade,
            this.toolStripMenuItemTileHorizontally,
            this.toolStripMenuItemTileVertically,
            this.toolStripMenuItemArrangeIcons});
            this.tsMenuItemWindows.Name = "tsMenuItemWindows";
            this.tsMenuItemWindows.Size = new System.Drawing.Size(68, 20);
            this.tsMenuItemWindows.Text = "&Windows";
            // 
            // toolStripMenuItemCascade
            // 
            this.toolStripMenuItemCascade.Name = "toolStripMenuItemCascade";
            this.toolStripMenuItemCascade.Size = new System.Drawing.Size(160, 22);
            this.toolStripMenuItemCascade.Text = "Cascade";
            this.toolStripMenuItemCascade.Click += new System.EventHandler(this.toolStripMenuItemCascade_Click);
            // 
            // toolStripMenuItemTileHorizontally
            // 
            this.toolStripMenuItemTileHorizontally.Name = "toolStripMenuItemTileHorizontally";
            this.toolStripMenuItemTileHorizontally.Size = new System.Drawing.Size(160, 22);
            this.toolStripMenuItemTileHorizontally.Text = "Tile Horizontally";
            this.toolStripMenuItemTileHorizontally.Click += new System.EventHandler(this.toolStripMenuItemTileHorizontally_Click);
            // 
            // toolStripMenuItemTileVertically
            // 
            this.toolStripMenuItemTileVertically.Name = "toolStripMenuItemTileVertically";
            this.toolStripMenuItemTileVertically.Size = new System.Drawing.Size(160, 22);
            this.toolStripMenuItemTileVertically.Text = "Tile Vertically";
            this.toolStripMenuItemTileVertically.Click += new System.EventHandler(this.toolStripMenuItemTileVertically_Click);
            // 
            // toolStripMenuItemArrangeIcons
            // 
            this.toolStripMenuItemArrangeIcons.Name = "toolStripMenuItemArrangeIcons";
            this.toolStripMenuItemArrangeIcons.Size = new System.Drawing.Size(160, 22);
            this.toolStripMenuItemArrangeIcons.Text = "Arrange Icons";
            this.toolStripMenuItemArrangeIcons.Click += new System.EventHandler(this.toolStripMenuItemArrangeIcons_Click);
            // 
            // readyStatusStripPanel1
            // 
            this.readyStatusStripPanel1.Name = "readyStatusStripPanel1";
            this.readyStatusStripPanel1.Size = new System.Drawing.Size(128, 17);
            this.readyStatusStripPanel1.Text = "Ready...";
            // 
            // ToolStripMenuItem13
            // 
            this.ToolStripMenuItem13.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuAttachNormMap,
            this.menuDetachNormMap});
            this.ToolStripMenuItem13.Name = "ToolStripMenuItem13";
            this.ToolStripMenuItem13.Size = new System.Drawing.Size(32, 19);
            this.ToolStripMenuItem13.Text = "Normal Map";
            // 
            // menuAttachNormMap
            // 
            this.menuAttachNormMap.Name = "menuAttachNormMap";
            this.menuAttachNormMap.Size = new System.Drawing.Size(111, 22);
            this.menuAttachNormMap.Text = "Attach";
            this.menuAttachNormMap.Click += new System.EventHandler(this.menuAttachNormMap_Click);
            // 
            // menuDetachNormMap
            // 
            this.menuDetachNormMap.Name = "menuDetachNormMap";
            this.menuDetachNormMap.Size = new System.Drawing.Size(111, 22);
            this.menuDetachNormMap.Text = "Detach";
            this.menuDetachNormMap.Click += new System.EventHandler(this.menuDetachNormMap_Click);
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
            // DxEditMain
            // 
            this.AllowDrop = true;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(792, 557);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DxEditMain";
            this.Text = "DxEditMain";
            this.Load += new System.EventHandler(this.DxEditMain_Load);
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.DxEditMain_Layout);
            this.m_mainMenu.ResumeLayout(false);
            this.m_mainMenu.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// The four Windows-menu handlers hand the matching MdiLayout value to LayoutMdi, which
        /// arranges the child tabs.
        /// </summary>
        void toolStripMenuItemArrangeIcons_Click(object sender, EventArgs e)
        {
            this.LayoutMdi(System.Windows.Forms.MdiLayout.ArrangeIcons);
        }

        void toolStripMenuItemTileHorizontally_Click(object sender, EventArgs e)
        {
            LayoutMdi(System.Windows.Forms.MdiLayout.TileHorizontal);
        }

        void toolStripMenuItemCascade_Click(object sender, EventArgs e)
        {
            LayoutMdi(System.Windows.Forms.MdiLayout.Cascade);
        }

        void toolStripMenuItemTileVertically_Click(object sender, EventArgs e)
        {
            LayoutMdi(System.Windows.Forms.MdiLayout.TileVertical);
        }

        #region Restore State
        /// <summary>
        /// Reads the number that starts just after position i and ends at the next space, then
        /// moves i onto that space. With "1.5 2" and i = -1, j is 0, the space is found at 3, "1.5"
        /// is parsed and i becomes 3. It throws when no further space exists.
        /// </summary>
        private float getfloat(ref int i ,string src)
        {
            int j = i+1;
            i = src.IndexOf(' ', j);
            if (i < 0)
                throw new Exception();
            return float.Parse(src.Substring(j, i-j).Trim());
        }
        /// <summary>
        /// Parses 16 space-separated floats in row order M11..M44, the same layout
        /// OnMeshExportClick writes for "WM".
        /// </summary>
        private Matrix ParseMatrix(string src)
        {
            // Starting at -1 makes the first getfloat call begin reading at index 0.
            int i=-1;
            try
            {
                Matrix m;
                m.M11 = getfloat(ref i, src);
                m.M12 = getfloat(ref i, src);
                m.M13 = getfloat(ref i, src);
                m.M14 = getfloat(ref i, src);
                m.M21 = getfloat(ref i, src);
                m.M22 = getfloat(ref i, src);
                m.M23 = getfloat(ref i, src);
                m.M24 = getfloat(ref i, src);
                m.M31 = getfloat(ref i, src);
                m.M32 = getfloat(ref i, src);
                m.M33 = getfloat(ref i, src);
                m.M34 = getfloat(ref i, src);
                m.M41 = getfloat(ref i, src);
                m.M42 = getfloat(ref i, src);
                m.M43 = getfloat(ref i, src);
                // getfloat needs a space after every number, so one is appended for the last
                // value, which the stored text does not end with.
                m.M44 = getfloat(ref i, src+" ");
                return m;
            }
            catch (Exception ex)
            {
                // Any malformed or short string, or a value float.Parse rejects, is logged and
                // gives the identity matrix instead of an exception.
                melvania.lib.Gen.LogWin.TraceError(ex);
                return Matrix.Identity;
            }
        }
        #endregion
		/// <summary>
		/// Opens every file in its own new tab titled with that file's path, passing the current
		/// m_bdxflines flag for all of them.
		/// </summary>
		public void addfiles(string[] names)
        {
            foreach (string fn in names)
            {
                DxEditControl dxc = AddNewTab(fn);
                dxc.addfiles(new string[] {fn}, m_bdxflines);
            }
		}
		/// <summary>
		/// Shows a modal error box naming the file that could not be opened.
		/// </summary>
		private void failopen(string name)
		{
			MessageBox.Show(this, string.Format("Can't open file: {0}", name), "Error",
				MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

        /// <summary>
        /// Handler for a per-mesh colour item: the parent menu item's text is the mesh key. The
        /// dialog starts from the colour last chosen for that key, or the fixed-mesh colour if none
        /// has been chosen.
        /// </summary>
        protected void OnMeshColorClick(object sender, System.EventArgs args)
        {
            ToolStripMenuItem tb = sender as ToolStripMenuItem;
            string s = ((ToolStripMenuItem)tb.OwnerItem).Text;
            Color clr = m_AssocColors.ContainsKey(s) ? (Color)m_AssocColors[s] : m_fgColorFixed;
            clr = GetColor(clr);
            // A cancelled dialog returns Color.Empty, which leaves both the remembered colour and
            // the mesh unchanged.
            if (!clr.IsEmpty)
            {
                m_AssocColors[s]=clr;
                // Stores the colour both in m_AssocColors, for the next time the dialog opens, and
                // on the mesh entry, which is what is drawn.
                MI_WMColored mmi=m_prv.GetMMI(s);
                mmi.DxColor = clr;
            }
        }

        /// <summary>
        /// Writes the selected mesh's world matrix and file name into a scene file, under section
        /// "DxScene" with keys "WM" and "PtFilePath".
        /// </summary>
        protected void OnMeshExportClick(object sender, System.EventArgs args)
        {
            ToolStripMenuItem tb = sender as ToolStripMenuItem;
            ToolStripMenuItem mu = (ToolStripMenuItem) tb.OwnerItem;
            MI_WMColored mmi = m_prv.GetMMI(mu.Text);
            Matrix m = mmi.WM;
            string pts = mmi.Name;
            // A cancelled save dialog returns null, and nothing is written.
            string fn = Shell.ChooseFileForSave("Choose file" ,
                                "Scene files(*.sc)|*.sc" , null);
            if (fn != null)
            {
                ScenePreferences scpre = new ScenePreferences(fn);
                IVParams ap = scpre.Pre;
                IParams rmesh = ap.GetSection("DxScene");
                // The 16 elements are joined with single spaces in row order, the format
                // ParseMatrix reads back.
                rmesh.Set("WM", m.M11.ToString()+" "+m.M12.ToString()+" "+m.M13.ToString()+" "+m.M14.ToString()+" "+
                    m.M21.ToString()+" "+m.M22.ToString()+" "+m.M23.ToString()+" "+m.M24.ToString()+" "+
                    m.M31.ToString()+" "+m.M32.ToString()+" "+m.M33.ToString()+" "+
                    m.M34.ToString()+" "+m.M41.ToString()+" "+m.M42.ToString()+" "+m.M43.ToString()+" "+
                    m.M44.ToString());
                rmesh.Set("PtFilePath" , pts);
                scpre.Save();
            }
        }

        /// <summary>
        /// Builds the mesh for an entry from its key, which is a file path. The mesh is coloured
        /// with the movable or the fixed colour depending on IsMovable.
        /// </summary>
        public BsMesh CreateMeshHandler(MMI mi)
        {
            string s = mi.Key;
            if (!File.Exists(s))
            {
                // When the key is not an existing file, everything from the last underscore on is
                // dropped, so "part.msh_2" loads "part.msh". A key with no underscore makes
                // Substring get -1 as its length, and it throws.
                int i = s.LastIndexOf("_");
                s = s.Substring(0, i);
            }
            return MeshProvider.initMeshData(s, mi.IsMovable?m_fgColorMovable:m_fgColorFixed);
        }

		/// <summary>
		/// Keeps exactly one pushed button: the old one is released and the new one pushed, and
		/// nothing happens if the same button is passed again.
		/// </summary>
		private void SetActiveMode(ToolBarButton btn)
		{
			if (m_actshowtype != btn)
			{
				m_actshowtype.Pushed = false;
				m_actshowtype = btn;
				btn.Pushed = true;
			}
		}
	    /// <summary>
	    /// Shows an open dialog filtered for images when _bim is true and for mesh, .x and .stl
	    /// files otherwise. It returns the chosen path, or null on cancel.
	    /// </summary>
	    private string FOpen(bool _bim)
	    {
            OpenFileDialog op = new OpenFileDialog();  
    	    if (_bim)
            {
                op.Filter = "Image files (*.bmp, *.jpg, *.png)|*.bmp; *.jpg; *.png";
                op.DefaultExt = ".jpg";
            }
            else
            {
                op.Filter = "Mesh Files (*.msh)|*.msh|Direct X files (*.x)|*.x|Stl files (*.stl)|*.stl";
                op.DefaultExt = ".msh";
            }
            // "All Files" is always the last filter, after the type-specific ones.
            op.Filter += "|All Files (*.*)|*.*";
            // The dialog itself rejects missing files and paths, so callers receive only paths
            // that existed when the dialog closed.
            op.CheckFileExists = true;
            op.CheckPathExists = true;
            DialogResult dr = op.ShowDialog();
            if (dr != DialogResult.OK)
                return null;
            // FilterIndex is 1-based and counts the entries of op.Filter in order; the comparison
            // result is kept in m_bdxflines for addfiles.
            m_bdxflines = op.FilterIndex == 11;
		    return op.FileName;
	    }
        #region ITwoScenes interface

	    /// <summary>
	    /// Status-bar label that Subset writes progress text into.
	    /// </summary>
	    ToolStripStatusLabel Status
	    {
	        get
	        {
                return readyStatusStripPanel1;
	        }
	    }

	    /// <summary>
	    /// Adds a mesh to the active tab, or creates a tab when there is none. An untitled active
	    /// window takes the file's path as its title, and a titled one keeps its title.
	    /// </summary>
	    private void menu_addmesh_Click(object sender, EventArgs e)
	    {
	        string fn = FOpen(false);
	        if (fn!=null)
            {
                readyStatusStripPanel1.Text = "Loading "+fn;
                DxEditControl dxc = Current();
                // Both checks are needed: Current() can be null while a child exists whose first
                // control is not a DxEditControl.
                if (dxc ==null || ActiveMdiChild==null)
                    dxc = AddNewTab(fn);
                else if ( string.IsNullOrEmpty(ActiveMdiChild.Text))
                    ActiveMdiChild.Text = fn;
                // addfiles adds the file next to what the tab already shows; compare setfiles in
                // the Set handlers.
                dxc.addfiles(new string[] {fn} , false);
                readyStatusStripPanel1.Text = "Ready...";
            }
	    }

	    /// <summary>
	    /// Same flow as menu_addmesh_Click, but the dialog is filtered for image files.
	    /// </summary>
	    private void menu_addimage_Click(object sender, EventArgs e)
	    {
	        string fn = FOpen(true);
	        if (fn!=null)
	        {
                readyStatusStripPanel1.Text = "Loading "+fn;
                DxEditControl dxc = Current();
                if (dxc ==null || ActiveMdiChild==null)
                    dxc = AddNewTab(fn);
                else if ( string.IsNullOrEmpty(ActiveMdiChild.Text))
                    ActiveMdiChild.Text = fn;
                dxc.addfiles(new string[] {fn} , false);
                readyStatusStripPanel1.Text = "Ready...";
	        }
	    }

        /// <summary>
        /// The point-file chooser returns the path and updates pft with the chosen format. Choosing
        /// DXFLINE is passed on to the tab as the line-format flag.
        /// </summary>
        private void menu_addpoints_Click(object sender, EventArgs e)
        {
            melvania.DxExport.PtsExportFormat pft = melvania.DxExport.PtsExportFormat.PTB;
            string fn = melvania.DxExport.PtbExporter.ChooseInputFile("" , ref pft);
            if (fn!=null)
            {
                readyStatusStripPanel1.Text = "Loading "+fn;
                DxEditControl dxc = Current();
                if (dxc ==null || ActiveMdiChild==null)
                    dxc = AddNewTab(fn);
                else if ( string.IsNullOrEmpty(ActiveMdiChild.Text))
                    ActiveMdiChild.Text = fn;
                dxc.addfiles(new string[] { fn } , melvania.DxExport.PtsExportFormat.DXFLINE == pft);
                readyStatusStripPanel1.Text = "Ready...";
            }
        }

	    /// <summary>
	    /// Opens an empty tab with no title; it inherits the docked panel width and markers of the
	    /// active tab, as AddNewTab describes.
	    /// </summary>
	    private void menu_newtab_Click(object sender, EventArgs e)
	    {
            AddNewTab("");
	    }

	    /// <summary>
	    /// Unlike the Add handlers, the Set handlers always retitle the active window with the new
	    /// path and call setfiles instead of addfiles.
	    /// </summary>
	    private void menu_setmesh_Click(object sender, EventArgs e)
	    {
	        string fn = FOpen(false);
	        if (fn!=null)
	        {
                readyStatusStripPanel1.Text = "Loading "+fn;
                DxEditControl dxc = Current();
                if (dxc ==null || ActiveMdiChild==null)
                    dxc = AddNewTab(fn);
                else
                    ActiveMdiChild.Text = fn;
                dxc.setfiles(new string[] {fn} , false);
                readyStatusStripPanel1.Text = "Ready...";
	        }
	    }

	    private void menu_setimage_Click(object sender, EventArgs e)
	    {
            string fn = FOpen(true);
            if (fn!=null)
            {
                readyStatusStripPanel1.Text = "Loading "+fn;
                DxEditControl dxc = Current();
                if (dxc ==null || ActiveMdiChild==null)
                    dxc = AddNewTab(fn);
                else
                    ActiveMdiChild.Text = fn;
                dxc.setfiles(new string[] {fn} , false);
                readyStatusStripPanel1.Text = "Ready...";
            }
	    }

        /// <summary>
        /// Point-cloud version of the Set handlers; the format chosen in the dialog decides the
        /// line-format flag, as in menu_addpoints_Click.
        /// </summary>
        private void menu_setpoints_Click(object sender, EventArgs e)
        {
            melvania.DxExport.PtsExportFormat pft= melvania.DxExport.PtsExportFormat.PTB;
            string fn = melvania.DxExport.PtbExporter.ChooseInputFile("" , ref pft);
            if (fn!=null)
            {
                readyStatusStripPanel1.Text = "Loading "+fn;
                DxEditControl dxc = Current();
                if (dxc ==null || ActiveMdiChild==null)
                    dxc = AddNewTab(fn);
                else
                    ActiveMdiChild.Text = fn;
                dxc.setfiles(new string[] {fn}, melvania.DxExport.PtsExportFormat.DXFLINE == pft);
                readyStatusStripPanel1.Text = "Ready...";
            }
        }

	    /// <summary>
	    /// Opens a full colour dialog preset to c; it returns Color.Empty on cancel, which the
	    /// callers check with IsEmpty.
	    /// </summary>
	    private Color GetColor(Color c)
	    {
	        ColorDialog dlg = new ColorDialog();
	        dlg.Color = c;
	        dlg.FullOpen = true;
            if (dlg.ShowDialog() != DialogResult.OK)
                return Color.Empty;
	        return dlg.Color;
	    }

        /// <summary>
        /// This and the similar menu handlers below only forward the click to the active tab's
        /// handler of the same name and do nothing when no tab is active.
        /// </summary>
        private void ToolStripMenuItemBGcolor_Click(object sender, EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.ToolStripMenuItemBGcolor_Click(sender, e);
        }

	    private void menuFGFixed_Click(object sender, EventArgs e)
	    {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.menuFGFixed_Click(sender, e);
	    }

	    private void menuFGMovable_Click(object sender, EventArgs e)
	    {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.menuFGMovable_Click(sender, e);
	    }

        #region LIGTH
        private void m_ToolStripMenuItemUseMC_Click(object sender, EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.m_ToolStripMenuItemUseMC_Click(sender, e);
        }

        private void m_ToolStripMenuItemMaterialColor_Click(object sender, EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.m_ToolStripMenuItemMaterialColor_Click(sender, e);
        }

	    #endregion
        private void ToolStripMenuItem8_Click(object sender, EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.ToolStripMenuItem8_Click(sender, e);
        }

		/// <summary>
		/// Empty override, so the base implementation never runs and the form raises no MouseWheel
		/// event; wheel input is left to the child controls.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
		}
        /// <summary>
        /// Accepts only file drops, as a copy; any other data shows the no-drop cursor.
        /// </summary>
        protected void OnDragEnter(object sender, DragEventArgs e)
        {
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ?
                DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>
        /// Opens each dropped file in its own tab, then initialises the cameras of the tab that is
        /// active afterwards and centres its view.
        /// </summary>
        protected void OnDragDrop(object sender, DragEventArgs e)
        {
            // Extract the data from the DataObject-Container into a string list
            string [] list = (string[]) e.Data.GetData(DataFormats.FileDrop);
            addfiles(list);
            DxEditControl cdx = Current();
            // Current() here returns the last tab created by addfiles, because each new child
            // becomes the active MDI child when it is shown.
            cdx.DoInitCameras();
            ((DXControl)(cdx.GetDxControl())).Scene.Camera.ParkCenter(false);
        }

	    private void DxEditMain_Load(object sender, EventArgs e)
	    {
        }

        private void ToolStripMenuItem9_Click(object sender, EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx!=null)
                cdx.ToolStripMenuItem9_Click(sender, e);
        }

        /// <summary>
        /// No-op here; the method is virtual so a derived form can add per-mesh info.
        /// </summary>
        public virtual void SetMeshInfoItem(string name, bool show, bool movable)
        {
        }

        /// <summary>
        /// Handler slots for the interface; this class only stores and returns them, except
        /// m_OnLoadHandler, which OnLoad invokes.
        /// </summary>
        BeforeCleareHandler m_BeforeCleareHandler;
        AutoAlignHandler m_AutoAlignHandler;
        AlignInfoHandler m_AlignInfoHandler;
        melvania.lib.Interfaces.GeneralHandler m_OnLoadHandler;
        FillAreaHandler m_FillAreaHandler;
        MarkAreaHandler m_MarkAreaHandler;
        AskPointHandler m_AskPointHandler;
        SwapMoveHandler m_SwapMoveHandler;
        OkBtnHandler m_OkBtnHandler;
        SaveBtnHandler m_SaveBtnHandler;

        public virtual BeforeCleareHandler BeforeCleareHandler
        {
            get{return m_BeforeCleareHandler;}
            set {m_BeforeCleareHandler = value;}
        }
        public virtual AutoAlignHandler AutoAlignHandler
        {
            get{return m_AutoAlignHandler;}
            set {m_AutoAlignHandler = value;}
        }
        public virtual AlignInfoHandler AlignInfoHandler
        {
            get{return m_AlignInfoHandler;}
            set {m_AlignInfoHandler = value;}
        }
        public virtual melvania.lib.Interfaces.GeneralHandler OnLoadHandler
        {
            get{return m_OnLoadHandler;}
            set { m_OnLoadHandler = value;}
        }

        /// <summary>
        /// Runs the injected load handler first, then installs a LogWin that gets this form as its
        /// progress target and null text writers, and finally loads and applies the renderer
        /// options from the "DxEdit" section.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if ( m_OnLoadHandler != null)
                m_OnLoadHandler();
            melvania.lib.Gen.LogWin.Default = new melvania.lib.Gen.LogWin(TextWriter.Null, TextWriter.Null, this);
            RendererOpt.SyncUp(Preferences.Prefs.GetSection("DxEdit"));
            RendererOpt.Set();
        }
        public virtual FillAreaHandler FillAreaHandler 
        {
            get{return m_FillAreaHandler;}
            set {m_FillAreaHandler = value;}
        }
        public virtual MarkAreaHandler MarkAreaHandler
        {
            get{return m_MarkAreaHandler;}
            set {m_MarkAreaHandler = value;}
        }
        public virtual AskPointHandler AskPointHandler
        {
            get { return m_AskPointHandler; }
            set { m_AskPointHandler= value; }
        }
        public virtual SwapMoveHandler SwapMoveHandler
        {
            get { return m_SwapMoveHandler; }
            set { m_SwapMoveHandler = value; }
        }
        public virtual OkBtnHandler OkBtnHandler
        {
            get{return m_OkBtnHandler;}
            set {m_OkBtnHandler = value;}
        }
        public virtual SaveBtnHandler SaveBtnHandler
        {
            get{return m_SaveBtnHandler;}
            set {m_SaveBtnHandler = value;}
        }

        /// <summary>
        /// Returns null when there is no mesh provider, instead of throwing.
        /// </summary>
        public virtual MI_WMColored GetMeshInfo(string mName)
        {

            return MeshProvider != null ? MeshProvider.GetMMI(mName) : null;
        }
        public virtual void SetMeshInfo(MMI mi)
        {
        }
        /// <summary>
        /// Forwards directly to MeshProvider, with no check for a missing provider.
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
            get{return m_bCanChangeGroups;}
            set {m_bCanChangeGroups = value;}
        }
        bool m_bCanChangeGroups;
        public virtual melvania.DxExport.IMeshParam MeshParamObj
        {
            get{return m_mp;}
            set {m_mp=value;}
        }

        public virtual void ResetView()
        {
        }
        public virtual void RegenAll()
        {
        }
        /// <summary>
        /// Clears the cached instance of the named entry through OnClearInstance. A name with no
        /// entry gives null from GetMeshInfo.
        /// </summary>
        public virtual void RegenMesh(string mName)
        {
            MI_WMColored mmi = GetMeshInfo(mName);
            mmi.OnClearInstance();
        }

        /// <summary>
        /// Always reports DXPAGES.ALL, and the setter ignores assignments.
        /// </summary>
        public virtual DXPAGES Pages
        {
            get{return DXPAGES.ALL;}
            set {}
        }

        /// <summary>
        /// Default colours; the fixed and material colours start equal. SyncUp replaces each one
        /// only when its key exists in the preferences.
        /// </summary>
        Color m_fgColorFixed = Color.FromArgb(200,200,130);
        Color m_fgColorMaterial = Color.FromArgb(200,200,130);
	    Color m_fgColorMovable = Color.FromArgb(100,200,200);

        ColorObject m_colors = new ColorObject(Color.Black, Color.Green, Color.Black, Color.Red,
            true , false , 0.5 , 10.0);

        /// <summary>
        /// Mesh key mapped to the last colour picked for it in OnMeshColorClick.
        /// </summary>
        Hashtable m_AssocColors = new Hashtable();

        public virtual ColorObject ColorSheme
        {
            get{return m_colors;}
            set {m_colors = value;}
        }
		/// <summary>
		/// These interface members have no behaviour here: no bounding box is created, none is
		/// returned, and SelectedMeshs is a new empty list on every read.
		/// </summary>
		public virtual bool CreateBoundBoxMesh(VD3 ptmin, VD3 ptmax, Color c)
		{
		    return false;
		}
		public virtual MeshBndBox GetBoundBox()
		{
            return null;
		}

        public virtual ArrayList SelectedMeshs
        {
            get { return new ArrayList();}
        }
        /// <summary>
        /// Each read builds a new delegate bound to CreateMeshHandler.
        /// </summary>
        public virtual CreateMeshHandler FileMeshHandler
        {
            get {return new CreateMeshHandler(this.CreateMeshHandler); }
        }
        public virtual melvania.lib.GUIInterfaces.IMLVControl ListView
        {
            get { return null; }
        }

        /**
         * The meah provider for this control.
         * */
        public virtual MeshProvider MeshProvider
        {
            get{return m_prv;}
            set {}
        }

        /// <summary>
        /// Default mesh parameter object exposed and replaceable through MeshParamObj.
        /// </summary>
        melvania.DxExport.IMeshParam m_mp = new MeshParamNF();

        /// <summary>
        /// Shows the About dialog modally and disposes it afterwards.
        /// </summary>
        private void m_miAbout_Click(object sender, System.EventArgs e)
        {
            using( About a = new About("RalvivikEdit"))
            {
                a.ShowDialog();
            }
        }
        public virtual bool TwoScenes
        {
            get{return false;}
            set {}
        }
        /// <summary>
        /// Setting the target raises OnTargetChanged with the new value even when it equals the old
        /// one. The delegate is read without the compare-and-swap used by the accessors.
        /// </summary>
        public ETarget ThisTarget
        {
            get {return m_thisTarget; }
            set 
            {
                m_thisTarget = value;
                if (ho!=null)
                    ho(value);
            }
        }
	    /// <summary>
	    /// Enables "Save All Points" only when the active tab has points and "Save Mesh" only when
	    /// its provider holds at least one mesh, checked on every idle cycle. With no active tab
	    /// the items keep their last state.
	    /// </summary>
	    private void IdleHandlerFun(Object source , EventArgs e)
	    {
            DxEditControl cdx = Current();
	        if (cdx == null)
	            return;
	        m_miSavepts.Enabled = cdx.HasPts();
            m_miSave.Enabled = cdx.MeshProvider != null && cdx.MeshProvider.Count > 0;
	    }
        private void m_miSave_Click(object sender, System.EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.m_miSave_Click(sender, e);
        }
        public virtual bool PickMode
        {
            get { return false; }
            set {}
        }
        public virtual IP.IAlignControl AlignControl
        {
            get{return null;}
        }

        #region Points

        /// <summary>
        /// Collects the provider entries whose live instance is an IDXObject, in MeshKeys order. It
        /// returns an empty list when there is no provider or when no instance has been created
        /// yet.
        /// </summary>
        ArrayList PrvDXObs()
        {
            ArrayList res = new ArrayList();
            if (m_prv != null)
            {
                foreach (string key in m_prv.MeshKeys)
                {
                    MI_WMColored mmi = m_prv.GetMMI(key);
                    IDXObject ido = mmi.Instance as IDXObject;
                    if (ido != null)
                        res.Add(mmi);
                }
            }
            return res;
        }

        /// <summary>
        /// True if any object collected by PrvDXObs is a point cloud.
        /// </summary>
        public bool HasPts()
        {
            ArrayList a = PrvDXObs();
            foreach (MI_WMColored mi in a)
                if (mi.Instance is IPointCloud)
                    return true;
            return false;
        }
        /// <summary>
        /// Like HasPts, but only point clouds whose vertices carry an attribute (HasA) count.
        /// </summary>
        public bool HasPtsWa()
        {
            ArrayList a = PrvDXObs();
            foreach (MI_WMColored mi in a)
                if (mi.Instance is IPointCloud)
                {
                    IPointCloud pc = (IPointCloud)mi.Instance;
                    if (pc.VertexEnum.HasA) return true;
                }
            return false;
        }

        /// <summary>
        /// Writes every point cloud into one file whose format comes from the extension of fn,
        /// after moving each point by its object's world matrix. ".pts" writes a count line and
        /// then coordinates scaled by 0.001; ".vx", ".xya" and ".xyz" write one vertex per line;
        /// any other extension writes a PTB file.
        /// </summary>
        public void ToPts(string fn)
        {
            // LogWin.Default's progress maximum is saved here, because the method switches it to
            // 100 and restores it in finally.
            int pm = melvania.lib.Gen.LogWin.Default.ProgressMax;
            int sz = 0;
            bool wa = false;
            StreamWriter sw = null;
            string db = Path.GetExtension(fn).ToLower();
            // The format key is the lowercased extension without its dot, so "Cloud.XYZ" gives
            // "xyz".
            string fmt = db.TrimStart(new char[] { '.' });

            Cursor cursor = Cursor;
            try
            {
                // First pass: counts the points to write, used for the pts header and for
                // progress.
                foreach (MI_WMColored ido in PrvDXObs())
                {
                    IPointCloud pc = ido.Instance as IPointCloud;
                    if (pc != null)
                    {
                        // wa is taken from each cloud while the count is still 0, so the first
                        // cloud with points fixes it. After that, only clouds with the same HasA
                        // value are counted.
                        if (sz == 0) wa = pc.VertexEnum.HasA;
                        if (wa == pc.VertexEnum.HasA)
                            sz += pc.VertexEnum.Count;
                    }
                }
                // With no counted points, nothing is created. The return still runs the finally
                // block, which resets the progress display.
                if (sz == 0)
                {
                    MessageBox.Show("No points");
                    return;
                }
                int com = 0;
                // Progress is reported every cm100 points, about 100 times in total. For example,
                // sz = 250 gives cm100 = 2, and sz = 50 gives 1, so progress is reported after
                // every point.
                int cm100 = Math.Max(1, sz/100);
                melvania.lib.Gen.LogWin.Default.ProgressMax = 100;
                switch (fmt)
                {
                    case "pts" :
                        melvania.lib.Gen.LogWin.Default.StartCompute();
                        // The file is overwritten, not appended, and the first line holds the
                        // point count from the first pass.
                        sw = new StreamWriter(fn, false);
                        sw.WriteLine(sz.ToString());
                        // Coordinates are multiplied by 0.001 after the world transform and
                        // written with six decimals.
                        float fac = (float)0.001;
                        foreach (MI_WMColored ido in PrvDXObs())
                        {
                            IPointCloud pc = ido.Instance as IPointCloud;
                            if (pc != null && wa == pc.VertexEnum.HasA)
                            {
                                melvania.DxExport.IVertexEnumerator ien = pc.VertexEnum;
                                ien.Reset();
                                Matrix m = ido.WM;
                                while (ien.MoveNext())
                                {
                                    melvania.DxExport.FPoint fp = wa ? ((melvania.DxExport.FPointA)ien.Current).Point : (melvania.DxExport.FPoint)ien.Current;
                                    Vector3 v  = new Vector3(fp.X, fp.Y, fp.Z);
                                    Vector3 w = Vector3.TransformCoordinate(v, m);
                                    fp.X = w.X;
                                    fp.Y = w.Y;
                                    fp.Z = w.Z;
                                    fp.NMul(fac);
                                    sw.Write(fp.X.ToString("F6"));
                                    sw.Write(' ');
                                    sw.Write(fp.Y.ToString("F6"));
                                    sw.Write(' ');
                                    sw.Write(fp.Z.ToString("F6"));
                                    if (wa)
                                    {
                                        // The attribute column takes the upper 16 bits of A as a
                                        // short, divides by 4.884, truncates, subtracts 2048 and
                                        // clamps to -2048..2047. For example, gp = 10000 gives
                                        // 2047.5, which truncates to 2047, minus 2048, so -1 is
                                        // written.
                                        short gp = (short)(((melvania.DxExport.FPointA)ien.Current).A >> 16);
                                        sw.Write(' ');
                                        short dif = (short)((short)(gp / 4.884)-2048);
                                        if (dif > 2047) dif = 2047;
                                        else if (dif < -2048) dif = -2048;
                                        sw.Write(dif.ToString());
                                    }
                                    sw.WriteLine("");
                                    if ((++com % cm100) == 0)
                                        melvania.lib.Gen.LogWin.SetProgressAndStatus(com, sz, "Read PTS");
                                }
                            }
                        }
                        break;
                    // vx and xya require attributes; xyz writes every point cloud, attributed or
                    // not.
                    case "vx" :
                    case "xya" :
                    case "xyz" :
                        bool vx = fmt == "vx";
                        // wa is recomputed from the format here, replacing the value from the
                        // first pass.
                        wa = vx || fmt == "xya";
                        melvania.lib.Gen.LogWin.Default.StartCompute();
                        sw = new StreamWriter(fn, false);
                        if (vx)
                        {
                            // vx output starts with two fixed comment header lines.
                            sw.WriteLine("# Geomagic Studio");
                            sw.WriteLine("# New Model");
                        }
                        foreach (MI_WMColored ido in PrvDXObs())
                        {
                            IPointCloud pc = ido.Instance as IPointCloud;
                            if (pc != null)
                            {
                                bool w = pc.VertexEnum.HasA;
                                // When attributes are required, clouds without them are skipped
                                // entirely.
                                if (wa && !w) continue;
                                melvania.DxExport.IVertexEnumerator ien = pc.VertexEnum;
                                ien.Reset();
                                Matrix m = ido.WM;
                                while (ien.MoveNext())
                                {
                                    if (wa)
                                    {
                                        melvania.DxExport.FPointA fp = (melvania.DxExport.FPointA)ien.Current;
                                        Vector3 v  = new Vector3(fp.X, fp.Y, fp.Z);
                                        Vector3 w1 = Vector3.TransformCoordinate(v, m);
                                        fp.X = w1.X;
                                        fp.Y = w1.Y;
                                        fp.Z = w1.Z;
                                        // When the point has no RGB, only the upper 16 bits of A
                                        // are kept before the vertex is written.
                                        if (!fp.HasRGB) fp.A >>= 16;
                                        if (vx) melvania.DxExport.PtbExporter.VXVertex(sw, ref fp);
                                        else melvania.DxExport.PtbExporter.XYZRGBVertex(sw, ref fp);
                                    }
                                    else
                                    {
                                        // In xyz mode, attributed points are reduced to their
                                        // coordinates through Point, so both kinds of cloud can be
                                        // written.
                                        melvania.DxExport.FPoint fp = w ? ((melvania.DxExport.FPointA)ien.Current).Point : (melvania.DxExport.FPoint)ien.Current;
                                        Vector3 v  = new Vector3(fp.X, fp.Y, fp.Z);
                                        Vector3 w1 = Vector3.TransformCoordinate(v, m);
                                        fp.X = w1.X;
                                        fp.Y = w1.Y;
                                        fp.Z = w1.Z;
                                        melvania.DxExport.PtbExporter.XYZVertex(sw, ref fp);
                                    }
                                    if ((++com % cm100) == 0)
                                        melvania.lib.Gen.LogWin.SetProgressAndStatus(com, sz, "Read XYZ");
                                }
                            }
                        }
                        break;
                    // Any unrecognised extension also falls through to PTB output. This branch
                    // writes only clouds that match wa from the first pass and reports no
                    // progress.
                    case "ptb" :
                    default:
                        norlania.lib.math.io.PTBFileSave ptb = new norlania.lib.math.io.PTBFileSave(fn, 100);
                        foreach (MI_WMColored ido in PrvDXObs())
                        {
                            IPointCloud pc = ido.Instance as IPointCloud;
                            if (pc != null && wa == pc.VertexEnum.HasA)
                            {
                                melvania.DxExport.IVertexEnumerator ien = pc.VertexEnum;
                                ien.Reset();
                                Matrix m = ido.WM;
                                while (ien.MoveNext())
                                {
                                    melvania.DxExport.FPoint fp = wa ? ((melvania.DxExport.FPointA)ien.Current).Point : (melvania.DxExport.FPoint)ien.Current;
                                    Vector3 v  = new Vector3(fp.X, fp.Y, fp.Z);
                                    Vector3 w = Vector3.TransformCoordinate(v, m);
                                    // When the clouds have no attribute, every point gets the
                                    // fixed value 8388608.
                                    ptb.AddPoint(w.X, w.Y, w.Z, wa ? ((melvania.DxExport.FPointA)ien.Current).A : 8388608);
                                }
                            }
                        }
                        ptb.Close();
                        break;
                }
            }
            finally
            {
                // Always runs, whether the method returns early or fails: it stops the progress
                // display, clears its text and value, restores the saved maximum and closes the
                // text writer if one was opened.
                Cursor = cursor;
                melvania.lib.Gen.LogWin.Default.StopCompute();
                melvania.lib.Gen.LogWin.Default.SetText("");
                melvania.lib.Gen.LogWin.Default.SetProgress(0);
                melvania.lib.Gen.LogWin.Default.ProgressMax = pm;
                if (sw != null) sw.Close();
            }
        }
        private void m_miSavepts_Click(object sender, System.EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx != null)
                cdx.m_miSavepts_Click(sender, e);
        }
        #endregion

        #region settings save
        /// <summary>
        /// Restores the main window from the "DxEdit" section. Negative geometry resets the bounds,
        /// a positive state maximises and a negative one minimises. Colours and the units flag
        /// change only when their keys exist.
        /// </summary>
        public virtual void SyncUp(IVParams pars)
        {
            IVParams sec = pars.GetSection("DxEdit");
            int ws = sec.GetInt("MainWindowState");
            Width = sec.GetInt("WindowWidth");
            Height = sec.GetInt("WindowHeight");
            Top = sec.GetInt("WindowTop");
            Left = sec.GetInt("WindowLeft");
            if (Width < 0 || Height < 0 || Top < 0 || Left < 0)
                Bounds = new Rectangle();
            if (ws > 0) WindowState = FormWindowState.Maximized;
            else if (ws < 0) WindowState = FormWindowState.Minimized;
            if (sec.Has("FGDX1_Color"))
                m_fgColorFixed = Color.FromArgb(sec.GetInt("FGDX1_Color"));
            if (sec.Has("FGDX2_Color"))
                m_fgColorMovable = Color.FromArgb(sec.GetInt("FGDX2_Color"));
            if (sec.Has("MATERIAL_Color"))
                m_fgColorMaterial = Color.FromArgb(sec.GetInt("MATERIAL_Color"));
            if (sec.Has("Use_units_conversion"))
                menu_useunitsdlg.Checked = sec.GetBool("Use_units_conversion");
        }

        /// <summary>
        /// Saves the active tab's settings first, then the main window, colours, units flag and
        /// renderer options under "DxEdit". When an MDI child is active, it also saves that child's
        /// geometry under "DxControl" and its docked panel width under the nested "3DTabWindow"
        /// section.
        /// </summary>
        public virtual void SyncDown(IVParams pars)
        {
            DxEditControl dxc = Current();
            if (dxc != null) dxc.SyncDown(pars);
            IVParams sec = pars.GetSection("DxEdit");
            // A minimised window is stored as state 0, so it reopens in normal size. isMin is then
            // reused to mean maximised, and in both cases RestoreBounds is stored instead of the
            // current size.
            bool isMin = WindowState == FormWindowState.Minimized;
            if (isMin)
                sec.Set("MainWindowState", 0);
            else
            {
                isMin = WindowState == FormWindowState.Maximized;
                sec.Set("MainWindowState", isMin ? 1 : 0);
            }
            sec.Set("WindowWidth", isMin ? RestoreBounds.Width : Width);
            sec.Set("WindowHeight", isMin ? RestoreBounds.Height : Height);
            sec.Set("WindowTop", isMin ? RestoreBounds.Top : Top);
            sec.Set("WindowLeft", isMin ? RestoreBounds.Left : Left);
            sec.Set("FGDX1_Color", m_fgColorFixed.ToArgb());
            sec.Set("FGDX2_Color", m_fgColorMovable.ToArgb());
            sec.Set("MATERIAL_Color", m_fgColorMaterial.ToArgb());
            sec.Set("Use_units_conversion", menu_useunitsdlg.Checked);
            RendererOpt.SyncDown(sec);
            // Everything after this point needs an active child; without one, only the "DxEdit"
            // values are written.
            if (ActiveMdiChild == null) return;
            Form tf = ActiveMdiChild;
            sec = pars.GetSection("DxControl");
            isMin = tf.WindowState == FormWindowState.Minimized;
            if (isMin)
                sec.Set("MainWindowState", 0);
            else
            {
                isMin = tf.WindowState == FormWindowState.Maximized;
                sec.Set("MainWindowState", isMin ? 1 : 0);
            }
            sec.Set("WindowWidth", isMin ? tf.RestoreBounds.Width : tf.Width);
            sec.Set("WindowHeight", isMin ? tf.RestoreBounds.Height : tf.Height);
            sec.Set("WindowTop", isMin ? tf.RestoreBounds.Top : tf.Top);
            sec.Set("WindowLeft", isMin ? tf.RestoreBounds.Left : tf.Left);
            // The panel width goes in a section nested inside "DxControl", where AddNewTab reads
            // it back for the first tab.
            sec = sec.GetSection("3DTabWindow");
            DXControl dxcontrol = dxc.GetDxControl();
            // restoreSize is read between two FlipState calls, the same sequence AddNewTab uses on
            // the previous tab before copying its width.
            dxcontrol.DockingManager.FlipState();
            sec.Set("WindowWidth", dxcontrol.DockingManager.restoreSize);
            dxcontrol.DockingManager.FlipState();
        }
        #endregion

        private void m_miSaveCamDump_Click(object sender, EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.m_miSaveCamDump_Click(sender, e);
        }

        private void m_miLoadCamDump_Click(object sender, EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.m_miLoadCamDump_Click(sender, e);
        }

        /// <summary>
        /// Enables the camera-dump Save and Load items only when the active tab has at least one DX
        /// object, checked each time the submenu opens.
        /// </summary>
        private void m_miCamDump_Popup(object sender, EventArgs e)
        {
            DxEditControl ax = Current();
            m_miLoadCamDump.Enabled = m_miSaveCamDump.Enabled = ax != null &&
                ax.DXObjects.Count > 0;
        }

        /// <summary>
        /// Only suspends and resumes layout without a forced pass; OnSizeChanged calls it after
        /// every resize.
        /// </summary>
        private void DxEditMain_Layout(object sender, LayoutEventArgs e)
        {
            SuspendLayout();
            ResumeLayout(false);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            DxEditMain_Layout(null, null);
        }

        /// <summary>
        /// Path of Rebar.xml. It is set only by LoadToolBarPosition, so SaveToolBarPosition depends
        /// on that having run first; otherwise its save fails and the exception is only traced.
        /// </summary>
        private static string m_ToolStripPanelFile;
        
        /// <summary>
        /// Restores toolbar positions from Rebar.xml. Toolbars named in the file are moved to the
        /// panel and position it gives, and the rest go back to the top panel. When the file is
        /// missing, the embedded default is copied to disk and the method calls itself once to load
        /// that copy.
        /// </summary>
        public static void LoadToolBarPosition(ToolStripContainer rb)
        {
            try
            {
                m_ToolStripPanelFile = Path.Combine(Preferences.ApplicationDirectory, "Rebar.xml");
                if (File.Exists(m_ToolStripPanelFile))
                {
                    // save current toolbars to the list
                    try
                    {
                        // Layout is suspended on the container and all five panels while toolbars
                        // move between panels, and finally resumes it, whether the load succeeds
                        // or not.
                        rb.ContentPanel.SuspendLayout();
                        rb.TopToolStripPanel.SuspendLayout();
                        rb.BottomToolStripPanel.SuspendLayout();
                        rb.LeftToolStripPanel.SuspendLayout();
                        rb.RightToolStripPanel.SuspendLayout();
                        rb.SuspendLayout();
                        ArrayList toolbars = new ArrayList();
                        // Every toolbar starts in the top panel. They are listed and removed
                        // there, so each one is placed exactly once: from the file or, failing
                        // that, back on top.
                        foreach (ToolStrip c in rb.TopToolStripPanel.Controls)
                            toolbars.Add(c);
                        rb.TopToolStripPanel.Controls.Clear();
                    
                        XmlDocument d = new XmlDocument();
                        d.XmlResolver = null;
                        d.Load(m_ToolStripPanelFile);
                        XmlElement el = d.DocumentElement;
                        ToolStripContainer m_Rebar = rb;
                        ToolStripPanel tp = m_Rebar.TopToolStripPanel;
                        ToolStripPanel bp = m_Rebar.BottomToolStripPanel;
                        ToolStripPanel lp = m_Rebar.LeftToolStripPanel;
                        ToolStripPanel rp = m_Rebar.RightToolStripPanel;

                        // The root's child elements are panels named Top, Bottom, Left or Right,
                        // the names SaveInPanel writes from ToolStripPanel.Dock. Each panel's
                        // children carry the Name, Width, Height, X and Y attributes.
                        foreach (XmlNode nel in el)
                        {
                            XmlElement wpEl = nel as XmlElement;
                            if (wpEl != null)
                            {
                                // enm the rebar list looking for tool strips
                                foreach (XmlNode xnd in wpEl)
                                {
                                    XmlElement xel = xnd as XmlElement;
                                    if (xel != null)
                                    {
                                        // Find names
                                        string tname = xel.GetAttribute("Name");
                                        ToolStrip ts = null;
                                        // Name matching takes the first listed toolbar with that
                                        // name. Matched toolbars leave the list, so a duplicate
                                        // entry in the file finds nothing the second time.
                                        foreach (Control c in toolbars)
                                            if (c.Name == tname) { ts = c as ToolStrip; break; }
                                        if (ts != null)
                                        {
                                            toolbars.Remove(ts);
                                            // A missing or non-numeric attribute makes int.Parse
                                            // throw; the inner catch logs it and toolbars not yet
                                            // placed are not returned to the top panel.
                                            int w1 = int.Parse(xel.GetAttribute("Width"));
                                            int h1 = int.Parse(xel.GetAttribute("Height"));
                                            int x1 = int.Parse(xel.GetAttribute("X"));
                                            int y1 = int.Parse(xel.GetAttribute("Y"));
                                            ts.Size = new Size(w1, h1);
                                            ts.Location = new Point(x1, y1);
                                            // A panel element with any other name sets the size
                                            // and location but adds the toolbar to no panel.
                                            switch (wpEl.Name)
                                            {
                                                case "Top" : tp.Controls.Add(ts); break;
                                                case "Bottom" : bp.Controls.Add(ts); break;
                                                case "Left" : lp.Controls.Add(ts); break;
                                                case "Right" : rp.Controls.Add(ts); break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        foreach (Control c in toolbars) rb.TopToolStripPanel.Controls.Add(c);
                    }
                    catch (Exception e)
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
                    return;
                }
                // Fallback when no file exists: the default layout is loaded from the "Rebar.xml"
                // resource and saved to the application directory.
                SectionedParams sp = new SectionedParams();
                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                Stream s = melvania.lib.Gen.GRes.Inst(typeof(DxView)).ResourceStream("Rebar.xml");
                xd.Load(s);
                xd.Save(m_ToolStripPanelFile);
                // The recursive call now finds the file and returns through the branch above. If
                // the save failed, the exception was already caught, so there is no second call.
                LoadToolBarPosition(rb);
            }
            catch (Exception e)
            {
                melvania.lib.Gen.LogWin.TraceError(e);
            }
        }
        /// <summary>
        /// Appends one element named after the panel's Dock value, holding a "ToolStrip" child with
        /// size, location and name for each toolbar in it.
        /// </summary>
        private static void SaveInPanel(ToolStripPanel t, XmlElement docEl)
        {
            string s = t.Dock.ToString();
            XmlElement el = docEl.OwnerDocument.CreateElement(s);
            docEl.AppendChild(el);
            foreach (Control i in t.Controls)
            {
                ToolStrip ts = i as ToolStrip;
                if (ts != null)
                {
                    XmlElement eii = docEl.OwnerDocument.CreateElement("ToolStrip");
                    Size sz = i.Size;
                    Point p = i.Location;
                    string name = i.Name;
                    eii.SetAttribute("Width", sz.Width.ToString());
                    eii.SetAttribute("Height", sz.Height.ToString());
                    eii.SetAttribute("X", p.X.ToString());
                    eii.SetAttribute("Y", p.Y.ToString());
                    eii.SetAttribute("Name", name);
                    el.AppendChild(eii);
                }
            }
        }

        /// <summary>
        /// Writes all four panels under a "Panels" root and creates the application directory first
        /// if needed; errors are traced, not thrown.
        /// </summary>
        public static void SaveToolBarPosition(ToolStripContainer rb)
        {
            if (!Directory.Exists(Preferences.ApplicationDirectory))
                Directory.CreateDirectory(Preferences.ApplicationDirectory);
            try
            {
                XmlDocument d = new XmlDocument();
                XmlElement v = d.CreateElement("Panels");
                d.AppendChild(v);
                XmlElement docEl = d.DocumentElement;
                ToolStripContainer m_Rebar = rb;
                ToolStripPanel r1 = m_Rebar.TopToolStripPanel;
                SaveInPanel(m_Rebar.TopToolStripPanel, docEl);
                SaveInPanel(m_Rebar.BottomToolStripPanel, docEl);
                SaveInPanel(m_Rebar.LeftToolStripPanel, docEl);
                SaveInPanel(m_Rebar.RightToolStripPanel, docEl);
                d.Save(m_ToolStripPanelFile);
            }
            catch (Exception e)
            {
                melvania.lib.Gen.LogWin.TraceError(e);
            }
        }
        private void ToolStripMenuItem12_Click(object sender, System.EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.ToolStripMenuItem12_Click(sender, e);
        }
        #region IProgress1
        /// <summary>
        /// Progress maximum read and written straight on the status-bar progress bar.
        /// </summary>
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
        /// Clamps the value into the bar's range before setting it, because ProgressBar.Value
        /// throws outside that range; with Maximum 100, a value of 130 shows 100. DoEvents lets the
        /// bar repaint during long work on the UI thread.
        /// </summary>
        public virtual void SetProgress(int val)
        {
            if (val > m_progressBar.Maximum)
                val = m_progressBar.Maximum;
            else if (val < m_progressBar.Minimum)
                val = m_progressBar.Minimum;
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
        /// Empty here, so SetProgressAndStatus's text is not shown by this class.
        /// </summary>
        public virtual void SetText(string txt)
        {
        }
        #endregion
        /// <summary>
        /// Last whole percentage shown; it lets SetProgressAndStatus skip repeats.
        /// </summary>
        private int m_lastval=0;
        /// <summary>
        /// Converts val of max into both a bar value and a percentage, and updates only when the
        /// percentage changes. For example, val = 250, max = 1000 and ProgressMax = 200 give pv =
        /// 50 and cv = 25; a later val of 252 still gives 25 and returns at once.
        /// </summary>
        public void SetProgressAndStatus(int val, int max , string txt)
        {
            int pv = (int)Math.Round((double)val / max * (ProgressMax));
            int cv = (int)Math.Round((double)val / max * 100);
            if (cv == m_lastval)
                return;
            SetText(String.Format("{0} ({1}%)", txt, cv));
            SetProgress(pv);
            m_lastval = cv;
        }

        private void menuDXSettings_Click(object sender, System.EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.menuDXSettings_Click(sender, e);
        }

        private void menuAttachTex_Click(object sender, EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.menuAttachTex_Click(sender, e);
        }
        private void menuDetachTex_Click(object sender, EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.menuDetachTex_Click(sender, e);
        }
        private void menuAttachNormMap_Click(object sender, EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.menuAttachNormMap_Click(sender, e);
        }
        private void menuDetachNormMap_Click(object sender, EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.menuDetachNormMap_Click(sender, e);
        }

        /// <summary>
        /// Forwards to the active tab, then toggles the check mark itself and saves the preferences
        /// at once, so the flag persists without closing the form.
        /// </summary>
        private void menu_useunitsdlg_Click(object sender, EventArgs e)
        {
            DxEditControl cdx = Current();
            if (cdx != null) cdx.menu_useunitsdlg_Click(sender, e);
            menu_useunitsdlg.Checked = !menu_useunitsdlg.Checked;
            SyncDown(Preferences.Prefs);
        }

        /// <summary>
        /// Opens the renderer options dialog modally, owned by this form.
        /// </summary>
        private void menu_systemoptions_Click(object sender, EventArgs e)
        {
            RendererOpt ropt = new RendererOpt();
            ropt.ShowDialog(this);
        }
        private Matrix ToDX(Matr _m)
        {
            Matrix m = new Matrix();
            double[,] da = _m.ToDouble();
            m.M11 = (float)da[0, 0];
            m.M12 = (float)da[0, 1];
            m.M13 = (float)da[0, 2];
            m.M14 = (float)da[0, 3];
            m.M21 = (float)da[1, 0];
            m.M22 = (float)da[1, 1];
            m.M23 = (float)da[1, 2];
            m.M24 = (float)da[1, 3];
            m.M31 = (float)da[2, 0];
            m.M32 = (float)da[2, 1];
            m.M33 = (float)da[2, 2];
            m.M34 = (float)da[2, 3];
            m.M41 = (float)da[3, 0];
            m.M42 = (float)da[3, 1];
            m.M43 = (float)da[3, 2];
            m.M44 = (float)da[3, 3];
            return m;
        }

        /// <summary>
        /// Creates an MDI child that holds a docked DxEditControl whose capture-lost callback is
        /// OnLostCapture. For the first tab, its geometry comes from the "DxControl" section; later
        /// tabs take the previous tab's markers and docked panel width. It returns the new control.
        /// </summary>
        private DxEditControl AddNewTab(string name)
        {
            // The active tab is captured before the new form is shown, because showing it makes
            // the new child the active one.
            DxEditControl dxc0 = Current();
            Form f = new Form();
            f.MdiParent = this;
            f.Text = name;
            DxEditControl dxc = new DxEditControl();
            dxc.CaptureLostHandler = OnLostCapture;
            dxc.Dock = System.Windows.Forms.DockStyle.Fill;
            f.Controls.Add(dxc);
            f.Show();
            IVParams sec = Preferences.Prefs.GetSection("DxControl");
            int wst;
            if (dxc0 == null)
            {
                // Defaults: state 1, which maximises, and -1 for every coordinate. A first run
                // with no saved values therefore resets the bounds and opens the tab maximised.
                wst = sec.GetInt("MainWindowState", 1);
                f.Width = sec.GetInt("WindowWidth", -1);
                f.Height = sec.GetInt("WindowHeight", -1);
                f.Top = sec.GetInt("WindowTop", -1);
                f.Left = sec.GetInt("WindowLeft", -1);
                if (f.Width < 0 || f.Height < 0 || f.Top < 0 || f.Left < 0)
                    f.Bounds = new Rectangle();
                if (wst > 0)
                    f.WindowState = FormWindowState.Maximized;
                else if (wst < 0)
                    f.WindowState = FormWindowState.Minimized;
            }
            // Lets the new form finish showing before the toolbar layout and the saved settings
            // are applied to its control.
            Application.DoEvents();
            dxc.LoadToolBarPosition();
            dxc.SyncUp(Preferences.Prefs);
            // 270 is replaced in both branches below: by the saved width for the first tab, or by
            // the previous tab's restoreSize.
            int sw = 270;
            if (dxc0 == null)
            {
                sec = sec.GetSection("3DTabWindow");
                sw = sec.GetInt("WindowWidth");
                // The first tab takes the shared default marker set, and later tabs share the same
                // marker object as the previous tab.
                dxc.Markers3D.Markers = melvania.processing.markers.Markers.Default;
            }
            else
            {
                DXControl dxc0c = dxc0.GetDxControl();
                dxc.Markers3D.Markers = dxc0.Markers3D.Markers;
                dxc0c.DockingManager.FlipState();
                dxc0c.DockingManager.FlipState();
                sw = dxc0c.DockingManager.restoreSize;
            }
            DXControl dxcontrol = dxc.GetDxControl();
            dxcontrol.DockingManager.restoreSize = sw;
            return dxc;
        }

        /// <summary>
        /// Counter for subset tab names; it is pre-incremented, so the first subset is "Subset 1".
        /// </summary>
        private int m_subsetNum=0;

        /// <summary>
        /// The DxEditControl of the active MDI child, taken as its first control; null when no
        /// child is active, the child is empty or that control is another type.
        /// </summary>
        private DxEditControl Current()
        {
            Form f = ActiveMdiChild;
            return f != null && f.Controls.Count > 0 ? f.Controls[0] as DxEditControl : null;
        }

        /// <summary>
        /// Opens a new tab showing only the points that the active tab's filter returns for
        /// rectangle r. Holding Ctrl inverts the selection. The new tab shares markers, camera and
        /// mode with the source tab.
        /// </summary>
        private void Subset(DxEditControl dxc, Rectangle r)
        {
            dxc.Cursor = Cursor = Cursors.WaitCursor;
            Status.Text = "Generating Subset view";
            // DoEvents makes the wait cursor and status text appear before the filtering, which
            // can take a while.
            Application.DoEvents();
            bool inv =
                (ModifierKeys & Keys.Control) != Keys.None;
            // The table maps each filtered vertex iterator to the world matrix of the object it
            // came from.
            Hashtable ht = dxc.GetFilteredIterators(r, inv);
            // Each piece is named after the tab plus a running index, so "Subset 3" holds "Subset
            // 30", "Subset 31" and so on.
            string f = String.Format("Subset {0}", ++m_subsetNum);
            DxEditControl cdx = AddNewTab(f);
            try
            {
                DXControl dxControl = cdx.GetDxControl();
                DXControl dxjControl = dxc.GetDxControl();
                cdx.Markers3D.Markers = dxc.Markers3D.Markers;
                melvania.dx.DxControl.DXCSettingsPage dcx = dxControl.DockingManager != null ? 
                    dxControl.DockingManager.GetToolWindow("Settings") as melvania.dx.DxControl.DXCSettingsPage : null;
                if (dcx != null)
                    dcx.PToSow = new PercentToShow(cdx.cs_PToSow);

                int pnum = 0;
                foreach (DictionaryEntry de in ht)
                {
                    melvania.DxExport.Ver3AEnumFiltered ian = (melvania.DxExport.Ver3AEnumFiltered)de.Key;
                    cdx.addIterator(String.Format("{0}{1}", f, pnum++), ian, (Matrix)de.Value);
                }
                // The camera is copied field by field, so the subset opens looking at the same
                // place as the source view.
                dxControl.Scene.Camera.CameraPosition = dxjControl.Scene.Camera.CameraPosition;
                dxControl.Scene.Camera.PointToLookAt = dxjControl.Scene.Camera.PointToLookAt;
                dxControl.Scene.Camera.UpVector = dxjControl.Scene.Camera.UpVector;
                dxControl.Scene.Camera.Angle = dxjControl.Scene.Camera.Angle;
                dxControl.Mode = dxjControl.Mode;
                dxControl.Scene.Camera.ParkCenter(false);
                dxControl.SetSceneChanged();
            }
            catch (Exception)
            {}
            finally
            {
                // Whatever happens in the try block, including exceptions the empty catch
                // swallows, the cursors of both tabs and of the form are reset and the status
                // returns to "Ready...".
                cdx.Cursor = dxc.Cursor = Cursor = Cursors.Default;
                Status.Text = "Ready...";
            }
        }

        /// <summary>
        /// Called by a tab when its rectangle capture ends; it makes a subset from the active tab's
        /// rectangle tool, and does nothing when no tab is active.
        /// </summary>
        public void OnLostCapture()
        {
            DxEditControl cdx = Current();
            if (cdx != null)
            {
                Rectangle r = cdx.RectTool.Rect;
                Subset(cdx, r);
            }
        }

        #endregion
    }
}

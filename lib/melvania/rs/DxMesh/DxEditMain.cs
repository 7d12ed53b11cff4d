/*
 * Hosts a multi-window 3D viewer whose main menu commands act on the tab that is active at the
 * time of the click. Current() finds that tab's DxEditControl, and most handlers forward the click
 * to it or do nothing when no tab is open. AddNewTab creates each child window, sizing it from the
 * "DxControl" preferences section or from the tab that was active before it. SyncUp and SyncDown
 * read and write window geometry, colors and options in the "DxEdit" section, and WhenClosing
 * calls SyncDown on exit. ToPts writes point clouds to disk with each cloud's world matrix
 * applied, and LoadToolBarPosition and SaveToolBarPosition keep toolbar layout in an XML file.
 */
namespace melvania.rs.DxMesh
{
	using System;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;
	using System.Collections;

	using melvania.lib.Gen;
    using melvania.lib.RSParm;
    using melvania.lib.Resources;
    using melvania.lib.Winc;

    using melvania.lib.MarkerControls;
    using melvania.DxExport;
	
	using melvania.dx.DxControl;
	using melvania.dx.DxMeshProvider;
    using melvania.dx.DxProvider;
    using melvania.dx.DxInterfaces;
    using Microsoft.DirectX;
    using System.Xml;
    
    public class DxEditMain : System.Windows.Forms.Form,ISyncParamsEx,melvania.lib.Gen.IProgress1,melvania.lib.Gen.IProgress
    {
        // Color settings
        private System.Drawing.Color m_fgColorFixed = System.Drawing.Color.FromArgb(200, 200, 130);
        /// <summary>
        /// Stored under "MATERIAL_Color". Read it through MaterialColor so that the "Use Material
        /// color" check state is respected.
        /// </summary>
        private System.Drawing.Color m_fgColorMaterial = System.Drawing.Color.FromArgb(200, 200, 130);
        /// <summary>
        /// Color for movable meshes, used by CreateMeshHandler and persisted under "FGDX2_Color".
        /// </summary>
        private System.Drawing.Color m_fgColorMovable = System.Drawing.Color.FromArgb(100, 200, 200);
        /// <summary>
        /// The getter returns Color.Empty while "Use Material color" is unchecked, so an empty
        /// color means no material color should be applied. The setter stores the value whatever
        /// the check state.
        /// </summary>
        private System.Drawing.Color MaterialColor
        {
            get
            {
                return (this.m_ToolStripMenuItemUseMC.Checked) ? m_fgColorMaterial : System.Drawing.Color.Empty;
            }
            set
            {
                this.m_fgColorMaterial = value;
            }
        }

        /// <summary>
        /// Default scheme handed out and replaced through the ColorSheme property.
        /// </summary>
        private ColorObject m_colors = new ColorObject(
            System.Drawing.Color.Black,
            System.Drawing.Color.Green,
            System.Drawing.Color.Black,
            System.Drawing.Color.Red,
            true, false, 0.5, 10.0);
        /// <summary>
        /// Maps a mesh name, taken from the Text of the parent menu item, to the Color chosen for
        /// it in OnMeshColorClick. Later dialogs for the same name start from this stored color.
        /// </summary>
        private System.Collections.Hashtable m_AssocColors=new Hashtable();
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.StatusStrip statusBar1;
		/// <summary>
		/// The toolbar button currently shown as pushed. SetActiveMode keeps exactly one button in
		/// that state by releasing this one before pushing the new one.
		/// </summary>
		private ToolBarButton m_actshowtype;
		protected MenuStrip m_mainMenu;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem1;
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
        /// Backing field for ThisTarget. Assign it through the property so that OnTargetChanged
        /// fires.
        /// </summary>
        private ETarget m_thisTarget;
        /// <summary>
        /// Mesh provider that PrvDXObs, OnMeshColorClick, OnMeshExportClick and the MeshProvider
        /// property read.
        /// </summary>
        private MeshProvider m_prv;
        private ToolStripMenuItem tsMenuItemWindows;
        private ToolStripMenuItem toolStripMenuItemCascade;
        private ToolStripMenuItem toolStripMenuItemTileHorizontally;
        private ToolStripMenuItem toolStripMenuItemTileVertically;
        private ToolStripMenuItem toolStripMenuItemArrangeIcons;
        /// <summary>
        /// Set by FOpen from the dialog's filter index, and passed as the second argument of
        /// DxEditControl.addfiles by addfiles(string[]).
        /// </summary>
        private bool m_bdxflines;

        /// <summary>
        /// Raised by the ThisTarget setter with the new value, including when that value equals the
        /// old one.
        /// </summary>
        public event OnTargetChangedEvent OnTargetChanged;

        /// <summary>
        /// Static slot behind Instance. This class only stores and returns whatever callers assign
        /// to it.
        /// </summary>
        private static DxEditMain m_instance = null;
        public static DxEditMain Instance
        {
            get { return (DxEditMain.m_instance); }
            set { DxEditMain.m_instance = value; }
        }
        /// <summary>
        /// Always null; this form supplies no pick mode selector.
        /// </summary>
        public IPickModeSelector PickModeSelector
        {
            get { return null; }
        }

        /// <summary>
        /// The path is lowercased before its extension is taken, so "C:\A\B.PNG" yields ".png" and
        /// returns true. Only .bmp, .jpg and .png count, so ".jpeg" returns false.
        /// </summary>
        public bool isimage(string s)
        {
            s = System.IO.Path.GetExtension(s.ToLower());
            return s == ".bmp" || s == ".jpg" || s == ".png";
        }
        /// <summary>
        /// Returns true at the first image name. An empty array returns false.
        /// </summary>
        public bool hasimage(string[] sa)
        {
            foreach (string s in sa)
                if (isimage(s))
                    return true;
            return false;
        }

		/// <summary>
		/// InitializeComponent must run first because every later line uses controls it creates.
		/// The menu and status strip are then added to Controls and the form is made an MDI
		/// container.
		/// </summary>
		public DxEditMain()
        {
            this.InitializeComponent();
			this.IsMdiContainer = true;
            this.MainMenuStrip = this.m_mainMenu;
            // Lets the Windows menu list the open child forms automatically below its arrange
            // commands.
            this.m_mainMenu.MdiWindowListItem = tsMenuItemWindows;
            this.Controls.Add(this.m_mainMenu);
			this.Controls.Add(this.statusBar1);

            // Drag and drop works only because InitializeComponent sets AllowDrop to true.
            this.DragEnter += new DragEventHandler(OnDragEnter);
            this.DragDrop += new DragEventHandler(OnDragDrop);
            
			
			// Runs IdleHandlerFun whenever the message queue empties, so the enabled state of the
			// save items follows the active tab.
			Application.Idle += new EventHandler( this.IdleHandlerFun );
			this.Closing += new System.ComponentModel.CancelEventHandler( this.WhenClosing );
            // The progress bar is built here rather than in InitializeComponent. Adding it before
            // readyStatusStripPanel1 fixes their order on the status strip, and both items are
            // right-aligned.
            this.m_progressBar = new ToolStripProgressBar();
            this.m_progressBar.Alignment = ToolStripItemAlignment.Right;
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new System.Drawing.Size(200, 16);
            this.statusBar1.Items.Add(this.m_progressBar);
            this.statusBar1.Items.Add(this.readyStatusStripPanel1);

		}

        /// <summary>
        /// Exposes the main menu strip to outside code.
        /// </summary>
        public  MenuStrip MainMenu
        {
            get { return (m_mainMenu); }
        }
		
		
		/// <summary>
		/// Lets only the active tab save its own state; the arguments are passed as null. SyncDown
		/// then writes the main window and that tab's geometry into the shared preferences.
		/// </summary>
		protected void WhenClosing( object o, System.ComponentModel.CancelEventArgs e )
        {
            // saving camera
            DxEditControl dxc = this.Current();
			if( dxc != null )
				dxc.WhenClosing(null,null);
            SyncDown(Preferences.Prefs);
        }
		
        /// <summary>
        /// Standard designer disposal of the components container, which owns both image lists.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
		
		/// <summary>
		/// Designer-built layout. It creates the File, Options, Help, hidden Opened and Windows
		/// menus, wires every item's Click to a handler in this class, and loads both image lists
		/// and the icon from the form's resources.
		/// </summary>
		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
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
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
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

        /// <summary>
        /// The four Windows menu handlers arrange the MDI children with the matching MdiLayout
        /// value.
        /// </summary>
        private void toolStripMenuItemArrangeIcons_Click(object sender, EventArgs e)
        {
            this.LayoutMdi(MdiLayout.ArrangeIcons);
        }
        private void toolStripMenuItemTileHorizontally_Click(object sender, EventArgs e)
        {
            this.LayoutMdi(MdiLayout.TileHorizontal);
        }
        private void toolStripMenuItemCascade_Click(object sender, EventArgs e)
        {
            this.LayoutMdi(MdiLayout.Cascade);
        }
        private void toolStripMenuItemTileVertically_Click(object sender, EventArgs e)
        {
            this.LayoutMdi(MdiLayout.TileVertical);
        }

        /// <summary>
        /// Parses the text from i+1 up to the next space and leaves i on that space, so repeated
        /// calls walk the string. Starting with i = -1 begins at index 0. For "1 2", the first call
        /// reads "1" and sets i to 1. The next call finds no further space and throws, which is why
        /// ParseMatrix appends a space before reading the last value. float.Parse uses the current
        /// culture.
        /// </summary>
        private float getfloat(ref int i,string src)
        {
            int start = i + 1;
            i = src.IndexOf(' ',start);
            if(i < 0)
                throw new System.Exception();
            return float.Parse(src.Substring(start,i - start).Trim());
        }
        
        /// <summary>
        /// Reads 16 space-separated floats in row order, M11 through M44, which is the order
        /// OnMeshExportClick writes for "WM". A missing value or a bad number is logged and the
        /// identity matrix is returned instead. Every field is assigned before the return, which
        /// the struct's definite-assignment rule requires.
        /// </summary>
        private Matrix ParseMatrix(string src)
        {
            Matrix m;
            int i = -1;

            try {
                m.M11 = getfloat(ref i,src);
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
                // The last value has no trailing separator, so a space is appended to give
                // getfloat one to stop at.
                m.M44 = getfloat(ref i, src+" ");
                return m;
            }
            catch (System.Exception ex)
            {
                melvania.lib.Gen.LogWin.TraceError(ex);
            }
            return Matrix.Identity;
        }

        /// <summary>
        /// Opens every name in a tab of its own, so three dropped files give three new tabs, each
        /// holding one file.
        /// </summary>
        public void addfiles(string[] names)
        {
            DxEditControl dxc;
            foreach (string name in names) {
               
                dxc = this.AddNewTab(name);
 				dxc.addfiles(new string[] { name },m_bdxflines);
            }
        }
		/// <summary>
		/// Shows a modal error box naming the file that could not be opened.
		/// </summary>
		private void failopen( string name )
        {
            MessageBox.Show(this,string.Format("Can't open file: {0}",name),"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
        }

        /// <summary>
        /// The sender must be a submenu item whose OwnerItem Text is a mesh name known to m_prv.
        /// Cancelling the dialog returns Color.Empty, which leaves both the stored color and the
        /// mesh unchanged.
        /// </summary>
        protected void OnMeshColorClick(object sender, System.EventArgs args)
        {
            ToolStripMenuItem mi = sender as ToolStripMenuItem;
            string name = ((ToolStripMenuItem)mi.OwnerItem).Text;
            // Starts from the color chosen last time for this name, or from the fixed-mesh color
            // when none has been chosen.
            System.Drawing.Color c = m_AssocColors.ContainsKey(name) ? (System.Drawing.Color)m_AssocColors[name] : m_fgColorFixed;
            c = GetColor(c);
            if (!c.IsEmpty)
            {
                m_AssocColors[name] = c;
                m_prv.GetMMI(name).DxColor = c;
            }
        }
        /// <summary>
        /// Writes the selected mesh's world matrix and its Name into the "DxScene" section of a new
        /// .sc scene file chosen by the user. The OwnerItem Text identifies the mesh, as in
        /// OnMeshColorClick.
        /// </summary>
        protected void OnMeshExportClick(object sender, System.EventArgs args)
        {
            ToolStripMenuItem mi = sender as ToolStripMenuItem;
            ToolStripMenuItem refr = (ToolStripMenuItem)mi.OwnerItem;
            MI_WMColored mi_w = m_prv.GetMMI(refr.Text);
            Matrix m = mi_w.WM;
            string path = mi_w.Name;

            // Null means the user cancelled, and then nothing is written.
            string dpath = melvania.lib.Winc.Shell.ChooseFileForSave("Choose file", "Scene files(*.sc)|*.sc", null);
            if (dpath != null)
            {
                ScenePreferences scp = new ScenePreferences(dpath);
                IVParams ss = scp.Pre.GetSection("DxScene");
                // Sixteen values in row order separated by single spaces, matching what
                // ParseMatrix expects. ToString uses the current culture, so the decimal separator
                // depends on the machine.
                ss.Set("WM", m.M11.ToString() + " " + m.M12.ToString() + " " + m.M13.ToString() + " " + m.M14.ToString()
                            + " " + m.M21.ToString() + " " + m.M22.ToString() + " " + m.M23.ToString() + " " + m.M24.ToString()
                            + " " + m.M31.ToString() + " " + m.M32.ToString() + " " + m.M33.ToString() + " " + m.M34.ToString()
                            + " " + m.M41.ToString() + " " + m.M42.ToString() + " " + m.M43.ToString() + " " + m.M44.ToString()
                            );
                ss.Set("PtFilePath", path);
                scp.Save();
            }
        }

        /// <summary>
        /// Turns a mesh key into a file path to load. When no file exists at the key, the text from
        /// the last underscore on is dropped, so "d:\m\part.msh_2" becomes "d:\m\part.msh". A key
        /// with no underscore makes LastIndexOf return -1, and Substring then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public BsMesh CreateMeshHandler(MMI mi)
        {
            string mn = ((MI_WMColored)mi).Key;
             
            if( !System.IO.File.Exists(mn) )
            {
                int j = mn.LastIndexOf("_");
                mn = mn.Substring(0, j);                
            }
                
            // Movable meshes are loaded with the movable color and all others with the fixed
            // color.
            BsMesh sm = MeshProvider.initMeshData(mn, ((MI_WMColored)mi).IsMovable ? m_fgColorMovable : m_fgColorFixed);
            return (sm);
        }
        /// <summary>
        /// Does nothing when btn is already the active button. Otherwise it releases the old button
        /// and pushes the new one.
        /// </summary>
        private void SetActiveMode(ToolBarButton btn)
        {
            if (m_actshowtype != btn)
            {
                m_actshowtype.Pushed = false;
                this.m_actshowtype = btn;
                btn.Pushed = true;
            }
        }

        /// <summary>
        /// Shows either the image filters or the mesh filters, each followed by "All Files". It
        /// returns null on cancel and the chosen path on OK. FilterIndex is 1-based, so m_bdxflines
        /// is true only when the 11th filter entry was picked.
        /// </summary>
        private string FOpen(bool _bim)
        {
            OpenFileDialog od = new OpenFileDialog();
            if (_bim)
            {
                od.Filter = "Image files (*.bmp, *.jpg, *.png)|*.bmp; *.jpg; *.png";
                od.DefaultExt = ".jpg";
            }
            else
            {
                od.Filter = "Mesh Files (*.msh)|*.msh|Direct X files (*.x)|*.x|Stl files (*.stl)|*.stl";
                od.DefaultExt = ".msh";
            }

            // Appended to both filter sets, so "All Files" is always the last entry.
            od.Filter += "|All Files (*.*)|*.*";
            od.CheckFileExists = true;
            od.CheckPathExists = true;
            DialogResult sdr = od.ShowDialog();
            if (sdr != DialogResult.OK) return null;
            // Updated only when the dialog returns OK. A cancelled dialog keeps the previous flag.
            m_bdxflines = od.FilterIndex == 11;
            return od.FileName;
        }
        private ToolStripStatusLabel Status
        {
            get
            {
                return readyStatusStripPanel1;
            }
        }
        /// <summary>
        /// The "Add" handlers put the file into the active tab, or into a new tab named after the
        /// file when no tab is open. An untitled active tab is renamed to the file.
        /// </summary>
        private void menu_addmesh_Click(object sender, System.EventArgs e)
        {
            string name = FOpen(false);
            if (name != null)
            {
                Status.Text = "Loading " + name;
                DxEditControl dxc = this.Current();
                // Current() is already null when there is no active child. The second test also
                // covers an active child whose first control is not a DxEditControl.
                if (dxc == null || this.ActiveMdiChild == null)
                {
                    dxc = AddNewTab(name);
                }
                else if (string.IsNullOrEmpty(ActiveMdiChild.Text))
                    ActiveMdiChild.Text = name;


                dxc.addfiles(new string[] { name },false);
                Status.Text = "Ready...";
            }
        }
        private void menu_addimage_Click(object sender, System.EventArgs e)
        {
            string name = FOpen(true);
            if (name != null)
            {
                Status.Text = "Loading " + name;
                
                DxEditControl dxc = this.Current();
                if (dxc == null || this.ActiveMdiChild == null)
                {
                    dxc = this.AddNewTab(name);
                }
                else if (string.IsNullOrEmpty(ActiveMdiChild.Text))
                    ActiveMdiChild.Text = name;
                dxc.addfiles(new string[] { name }, false);
                Status.Text = "Ready...";
            }
        }
        /// <summary>
        /// ChooseInputFile can change pef through the ref argument, and the chosen format decides
        /// the flag passed to addfiles.
        /// </summary>
        private void menu_addpoints_Click(object sender, System.EventArgs e)
        {
            melvania.DxExport.PtsExportFormat pef = melvania.DxExport.PtsExportFormat.PTB;
            // The dialog starts with PTB as the proposed format.
            string name = melvania.DxExport.PtbExporter.ChooseInputFile("",ref pef);
            if (name != null)
            {
                Status.Text = "Loading " + name;
                
                DxEditControl dxc = this.Current();
                if (dxc == null || this.ActiveMdiChild == null)
                {
                    dxc = this.AddNewTab(name);
                }
                else if (string.IsNullOrEmpty(ActiveMdiChild.Text))
                    ActiveMdiChild.Text = name;
                // True only when the user picked the DXFLINE format.
                dxc.addfiles(new string[] { name }, pef == PtsExportFormat.DXFLINE);
                Status.Text = "Ready...";
            }
        }
        /// <summary>
        /// Opens an empty, untitled tab with default preferences or with the settings copied from
        /// the active tab.
        /// </summary>
        private void menu_newtab_Click(object sender, System.EventArgs e)
        {
            this.AddNewTab("");
        }
        /// <summary>
        /// The "Set" handlers call setfiles rather than addfiles, and they always retitle the
        /// active child with the file name, even when it already had a title.
        /// </summary>
        private void menu_setmesh_Click(object sender, System.EventArgs e)
        {
            string name = FOpen(false);
            if (name != null)
            {
                Status.Text = "Loading " + name;
                
                DxEditControl dxc = this.Current();
                if (dxc == null || this.ActiveMdiChild == null)
                {
                    dxc = this.AddNewTab(name);
                }
                else
                    ActiveMdiChild.Text = name;
                // The mesh and image variants always pass false here, while the point variant
                // passes the format test.
                dxc.setfiles(new string[] { name }, false);
                Status.Text = "Ready...";
            }
        }
        private void menu_setimage_Click(object sender, System.EventArgs e)
        {
            string name = FOpen(true);
            if (name != null)
            {
                Status.Text = "Loading " + name;
                
                DxEditControl dxc = this.Current();
                if (dxc == null || this.ActiveMdiChild == null)
                {
                    dxc = this.AddNewTab(name);
                }
                else
                    ActiveMdiChild.Text = name;
                dxc.setfiles(new string[] { name }, false);
                Status.Text = "Ready...";
            }
        }
        private void menu_setpoints_Click(object sender, System.EventArgs e)
        {
            melvania.DxExport.PtsExportFormat pef = melvania.DxExport.PtsExportFormat.PTB;
            string name = melvania.DxExport.PtbExporter.ChooseInputFile("",ref pef);
            if (name != null)
            {
                Status.Text = "Loading " + name;
                
                DxEditControl dxc = this.Current();
                if (dxc == null || this.ActiveMdiChild == null)
                {
                    dxc = this.AddNewTab(name);
                }
                else
                    ActiveMdiChild.Text = name;
                dxc.setfiles(new string[] { name }, pef == PtsExportFormat.DXFLINE);
                Status.Text = "Ready...";
            }
        }

        /// <summary>
        /// Returns Color.Empty on cancel, so callers test IsEmpty before applying the result.
        /// </summary>
        private Color GetColor(Color c)
        {
            ColorDialog cd = new ColorDialog();
            cd.Color = c;
            cd.FullOpen = true;
            return cd.ShowDialog() != DialogResult.OK ? System.Drawing.Color.Empty : cd.Color;
        }
        
        /// <summary>
        /// Like the other Options handlers, this passes sender and args to the same-named handler
        /// of the active tab and does nothing when no tab is open.
        /// </summary>
        private void ToolStripMenuItemBGcolor_Click(object sender, System.EventArgs e)
        {
            DxEditControl dxc = this.Current();
            if (dxc != null)
            {
                dxc.ToolStripMenuItemBGcolor_Click(sender, e);
            } 
        }
        private void menuFGFixed_Click(object sender, System.EventArgs e)
        {
            DxEditControl dxc = this.Current();
            if (dxc != null)
            {
                dxc.menuFGFixed_Click(sender, e);
            }
        }
        private void menuFGMovable_Click(object sender, System.EventArgs e)
        {
            DxEditControl dxc = this.Current();
            if (dxc != null)
            {
                dxc.menuFGMovable_Click(sender, e);
            } 
        }

        private void m_ToolStripMenuItemUseMC_Click(object sender, EventArgs e)
        {
            DxEditControl dxc = this.Current();
            if (dxc != null)
            {
                dxc.m_ToolStripMenuItemUseMC_Click(sender, e);
            }
        }
        private void m_ToolStripMenuItemMaterialColor_Click(object sender, EventArgs e)
        {
            DxEditControl dxc = this.Current();
            if (dxc != null)
            {
                dxc.m_ToolStripMenuItemMaterialColor_Click(sender, e);
            }
        }
		
		private void ToolStripMenuItem8_Click(object sender, System.EventArgs e)
        {
            DxEditControl dxc = this.Current();
            if (dxc != null)
            {
                dxc.ToolStripMenuItem8_Click(sender, e);
            }
        }

        /// <summary>
        /// The base method is not called, so handlers attached to this form's MouseWheel event are
        /// never raised.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
        }

        // File drop support
        protected void OnDragEnter(object sender, DragEventArgs e)
        {
            // Only file lists get the Copy effect. Anything else is refused, so OnDragDrop
            // receives files only.
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        // File drop support
        protected void OnDragDrop(object sender, DragEventArgs e)
        {
            // Opens every dropped file in a new tab. It then initializes cameras and re-centres
            // the camera of the tab that is active after the last AddNewTab.
            string[] fileList = e.Data.GetData(DataFormats.FileDrop) as string[];
			addfiles(fileList);
            this.Current().DoInitCameras();
			this.Current().GetDxControl().Scene.Camera.ParkCenter(false);
        }
        /// <summary>
        /// Empty handler; OnLoad does the start-up work.
        /// </summary>
        private void DxEditMain_Load(object sender, System.EventArgs e)
        {

        }

        private void ToolStripMenuItem9_Click(object sender, System.EventArgs e)
        {
            DxEditControl dxc = this.Current();
            if (dxc != null)
            {
                dxc.ToolStripMenuItem9_Click(sender, e);
            }

        }
        /// <summary>
        /// Empty here; the call is accepted and ignored.
        /// </summary>
        public virtual void SetMeshInfoItem(string name, bool show, bool movable)
        {
        }

        #region DX Properties
        /// <summary>
        /// The handler properties in this region only store and return the delegate. Apart from
        /// OnLoadHandler, which OnLoad calls, this class never invokes them itself.
        /// </summary>
        public virtual melvania.dx.DxMeshProvider.BeforeCleareHandler BeforeCleareHandler
        {
            get { return m_BeforeCleareHandler; }
            set { m_BeforeCleareHandler = value; }
        }
        public virtual melvania.dx.DxMeshProvider.AutoAlignHandler AutoAlignHandler
        {
            get { return m_AutoAlignHandler; }
            set { m_AutoAlignHandler = value; }
        }

        public virtual melvania.dx.DxMeshProvider.AlignInfoHandler AlignInfoHandler
        {
            get { return m_AlignInfoHandler; }
            set { m_AlignInfoHandler = value; }
        }

        public virtual melvania.lib.Interfaces.GeneralHandler OnLoadHandler
        {
            get { return m_OnLoadHandler; }
            set { m_OnLoadHandler = value; }
        }
		
		/// <summary>
		/// base.OnLoad raises Load first, and then the optional OnLoadHandler runs.
		/// </summary>
		protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (m_OnLoadHandler != null )
                m_OnLoadHandler();
			
            // After this point log output goes nowhere and progress is reported to this form.
            // ToPts depends on this, because it casts LogWin.Default to IProgress. Logging done by
            // OnLoadHandler goes to whatever default logger existed before this line.
            melvania.lib.Gen.LogWin.Default = new LogWin(
                 System.IO.TextWriter.Null, System.IO.TextWriter.Null, this);
	
			// Renderer options are read from the same "DxEdit" section that SyncDown writes
			// through RendererOpt.SyncDown, and are then applied.
			RendererOpt.SyncUp(Preferences.Prefs.GetSection("DxEdit"));
			RendererOpt.Set();
        }
		
        private BeforeCleareHandler m_BeforeCleareHandler;
        private AutoAlignHandler m_AutoAlignHandler;
        private AlignInfoHandler m_AlignInfoHandler;
        private melvania.lib.Interfaces.GeneralHandler m_OnLoadHandler;

        public virtual FillAreaHandler FillAreaHandler
        {
            get { return m_FillAreaHandler; }
            set { m_FillAreaHandler = value; }
        }

        public virtual MarkAreaHandler MarkAreaHandler
        {
            get { return m_MarkAreaHandler; }
            set { m_MarkAreaHandler = value; }
        }

        public virtual AskPointHandler AskPointHandler
        {
            get { return m_AskPointHandler; }
            set { m_AskPointHandler = value; }
        }

        public virtual SwapMoveHandler SwapMoveHandler
        {
            get { return m_SwapMoveHandler; }
            set { m_SwapMoveHandler = value; }
        }

        public virtual OkBtnHandler OkBtnHandler
        {
            get { return m_OkBtnHandler; }
            set { m_OkBtnHandler = value; }
        }

        public virtual SaveBtnHandler SaveBtnHandler
        {
            get { return m_SaveBtnHandler; }
            set { m_SaveBtnHandler = value; }
        }

        private FillAreaHandler m_FillAreaHandler;
        private MarkAreaHandler m_MarkAreaHandler;
        private AskPointHandler m_AskPointHandler;
        private SwapMoveHandler m_SwapMoveHandler;
        private OkBtnHandler m_OkBtnHandler;
        private SaveBtnHandler m_SaveBtnHandler;

        /// <summary>
        /// Returns null when no provider is set, instead of throwing.
        /// </summary>
        public virtual MI_WMColored GetMeshInfo(string mName)
        {
            if (MeshProvider != null)
                return MeshProvider.GetMMI(mName);
            else return null;
        }
        public virtual void SetMeshInfo(MMI mi)
        {
        }
        /// <summary>
        /// GetMeshTrans and SetMeshTrans call MeshProvider directly, without the null test that
        /// GetMeshInfo makes.
        /// </summary>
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
            get { return m_bCanChangeGroups; }
            set { m_bCanChangeGroups = value; }
        }
        private bool m_bCanChangeGroups;
        public virtual IMeshParam MeshParamObj
        {
            get { return m_mp; }
            set { m_mp = value; }
        }
        /// <summary>
        /// Starts with a MeshParamNF instance, so MeshParamObj is non-null until someone assigns
        /// null.
        /// </summary>
        private IMeshParam m_mp = new MeshParamNF();
        public virtual void ResetView()
        {

        }
        public virtual void RegenAll()
        {
        }
        public virtual void RegenMesh(string mName)
        {
            MI_WMColored mi = this.GetMeshInfo(mName);
            mi.OnClearInstance();
        }
        /// <summary>
        /// Always ALL; assigned values are ignored.
        /// </summary>
        public virtual melvania.dx.DxMeshProvider.DXPAGES Pages
        {
            get { return DXPAGES.ALL; }
            set {}
        }
        public virtual ColorObject ColorSheme
        {
            get { return m_colors; }
            set { m_colors = value; }
        }
        public virtual bool CreateBoundBoxMesh(norlania.lib.math.geom.VD3 ptmin, norlania.lib.math.geom.VD3 ptmax, System.Drawing.Color c)
        {
            return false;
        }
        public virtual MeshBndBox GetBoundBox() { return null; }
        /// <summary>
        /// Returns a new empty list on every call, so changes callers make to it are not kept.
        /// </summary>
        public virtual System.Collections.ArrayList SelectedMeshs { get { return new System.Collections.ArrayList(); } }
        /// <summary>
        /// Each get wraps this form's CreateMeshHandler in a new delegate instance.
        /// </summary>
        public virtual CreateMeshHandler FileMeshHandler
        {
            get
            {
                return new CreateMeshHandler(this.CreateMeshHandler);
            }
        }
        public virtual melvania.lib.GUIInterfaces.IMLVControl ListView
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Returns m_prv; assignments are ignored.
        /// </summary>
        public virtual MeshProvider MeshProvider
        {
            get { return m_prv; }
            set { }
        }
		#region scenes management

		/// <summary>
		/// The setter raises OnTargetChanged on every assignment when at least one handler is
		/// attached.
		/// </summary>
		public ETarget ThisTarget
        {
			get { return m_thisTarget;}
            set 
            { 
                m_thisTarget = value;
                if (OnTargetChanged != null)
                    OnTargetChanged(value);
            }	
		}
		

        /// <summary>
        /// The using block disposes the dialog after it closes.
        /// </summary>
        private void m_miAbout_Click(object sender, System.EventArgs e)
        {
            using (About dlg = new About("RalvivikEdit"))
            {
                dlg.ShowDialog();
            }
        }
        public virtual bool TwoScenes
        {
            get
            {
                return false;
            }
            set
            {
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// With no active tab, both items keep their last state. Otherwise Save All Points is
        /// enabled only when the tab has points, and Save Mesh only when the tab's provider holds
        /// at least one mesh.
        /// </summary>
        private void IdleHandlerFun(object source, System.EventArgs e)
        {
            DxEditControl dxc = this.Current();
            if (dxc == null) return;
			m_miSavepts.Enabled = dxc.HasPts();
            m_miSave.Enabled = dxc.MeshProvider != null && dxc.MeshProvider.Count > 0;

        }
        public virtual bool PickMode
        {
            get
            {
                return false;
            }
            set
            {
            }
        }
        public virtual IAlignControl AlignControl
        {
            get { return null; }
        }
        private void m_miSave_Click(object sender, System.EventArgs e)
        {
            DxEditControl dxc = this.Current();
            if (dxc != null)
                dxc.m_miSave_Click(sender, e);          
        }
        /// <summary>
        /// Collects, in MeshKeys order, the entries of m_prv whose Instance implements IDXObject.
        /// Returns an empty list when there is no provider.
        /// </summary>
        private System.Collections.ArrayList PrvDXObs()
        {
            System.Collections.ArrayList ret = new System.Collections.ArrayList();
            if(m_prv!=null)
                foreach(string name in m_prv.MeshKeys)
                {
                    MI_WMColored mmi = m_prv.GetMMI(name);
                    if (mmi.Instance is IDXObject)
                        ret.Add(mmi);
                }
            return ret;
        }

        /// <summary>
        /// True when any collected object is a point cloud.
        /// </summary>
        public  bool HasPts()
        {
            foreach (MI_WMColored mmi in PrvDXObs())
                if (mmi.Instance is IPointCloud)
                    return true;

            return false;
        }
        /// <summary>
        /// True when any collected point cloud reports HasA on its vertex enumerator.
        /// </summary>
        public bool HasPtsWa()
        {
            foreach (MI_WMColored mmi in PrvDXObs())
            {
                IPointCloud spc = mmi.Instance as IPointCloud;
                if (spc != null && spc.VertexEnum.HasA)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Exports the point clouds of m_prv to fn, with the format chosen by extension. A first
        /// pass counts points and the chosen branch then writes each vertex after
        /// TransformCoordinate with the cloud's WM matrix. The finally block restores the cursor,
        /// the progress state and the old ProgressMax, and closes any writer, including when
        /// writing throws.
        /// </summary>
        public void ToPts(string fn)
        {
            // The current maximum is saved so the finally block can restore it after the method
            // forces 100.
            int max = ((IProgress)melvania.lib.Gen.LogWin.Default).ProgressMax;
            int num = 0;
            bool bwa = false;
            System.IO.StreamWriter s = null;
            string ext = System.IO.Path.GetExtension(fn).ToLower();
            string sfmt = ext.TrimStart('.');
            Cursor ocsr = this.Cursor;
            try
            {
                foreach (MI_WMColored mmi in PrvDXObs())
                {
                    IPointCloud spc = mmi.Instance as IPointCloud;
                    if (spc != null)
                    {
                        // The first cloud decides whether only clouds with an attribute or only
                        // clouds without one are counted. For example, cloud A with HasA and 100
                        // points followed by cloud B without it and 50 points gives bwa true and
                        // num 100, and B is also left out of the ptb and pts output.
                        if (num == 0)
                            bwa = spc.VertexEnum.HasA;
                        if (bwa == spc.VertexEnum.HasA)
                            num += spc.VertexEnum.Count;
                    }
                }

                // Nothing is written, and no file is created, when no point cloud qualifies.
                if (num == 0)
                    MessageBox.Show("No points");
                else
                {
                    int ii = 0;
                    // Progress is reported about once per percent of points. Max keeps the step at
                    // least 1, so the modulo below never divides by zero: num = 250 gives a step
                    // of 2, and num = 40 gives 1.
                    int n100 = System.Math.Max(1, num / 100);
                    ((IProgress)melvania.lib.Gen.LogWin.Default).ProgressMax = 100;
                    // The extension is lowercased and its dot removed, so ".PTS" selects "pts".
                    // Any unknown extension falls through to the ptb branch through default.
                    switch (sfmt)
                    {
                        case "ptb":
                        default:
                            // The PTB writer receives the output path and the value 100, and Close
                            // below finishes the file.
                            norlania.lib.math.io.PTBFileSave ps = new norlania.lib.math.io.PTBFileSave(fn, 100);
                            foreach (MI_WMColored mmi in PrvDXObs())
                            {
                                IPointCloud spc = mmi.Instance as IPointCloud;
                                if (spc != null && bwa == spc.VertexEnum.HasA)
                                {
                                    IVertexEnumerator ve = spc.VertexEnum;
                                    ve.Reset();
                                    Matrix m = mmi.WM;
                                    while (ve.MoveNext())
                                    {
                                        FPoint fp = bwa ? ((FPointA)ve.Current).Point : (FPoint)ve.Current;
                                        Microsoft.DirectX.Vector3 dv = new Microsoft.DirectX.Vector3(fp.X, fp.Y, fp.Z);
                                        Microsoft.DirectX.Vector3 dvr = Microsoft.DirectX.Vector3.TransformCoordinate(dv, m);
                                        // A cloud with attributes passes its own A value, and a
                                        // cloud without them passes the fixed constant.
                                        ps.AddPoint(dvr.X,dvr.Y,dvr.Z,bwa ? ((FPointA)ve.Current).A : 0x800000);
                                    }
                                }
                            }
                            ps.Close();
                            break;
                        // Writes the point count on the first line, then one line per point with X
                        // Y Z in F6 format through InvDouble, plus an extra integer for clouds
                        // with attributes.
                        case "pts":
                            melvania.lib.Gen.LogWin.Default.StartCompute();
                            s = new System.IO.StreamWriter(fn, false);
                            s.WriteLine(num.ToString());
                            // Scales every transformed coordinate by 0.001, so a transformed X of
                            // 1234.5 is written as 1.234500.
                            float wmm = 0.001f;
                            foreach (MI_WMColored mmi in PrvDXObs())
                            {
                                IPointCloud spc = mmi.Instance as IPointCloud;
                                if (spc != null && bwa == spc.VertexEnum.HasA)
                                {                                    
                                    IVertexEnumerator ve = spc.VertexEnum;
                                    ve.Reset();
                                    Matrix m = mmi.WM;
                                    while (ve.MoveNext())
                                    {
                                        FPoint fp = bwa ? ((FPointA)ve.Current).Point : (FPoint)ve.Current;
                                        Microsoft.DirectX.Vector3 dv = new Microsoft.DirectX.Vector3(fp.X, fp.Y, fp.Z);
                                        Microsoft.DirectX.Vector3 dvr = Microsoft.DirectX.Vector3.TransformCoordinate(dv, m);
                                        fp.X = dvr.X; fp.Y = dvr.Y; fp.Z = dvr.Z;
                                        fp.NMul(wmm);
                                        s.Write(norlania.lib.math.InvDouble.toString((double)(fp.X), "F6"));
                                        s.Write(' ');
                                        s.Write(norlania.lib.math.InvDouble.toString((double)(fp.Y), "F6"));
                                        s.Write(' ');
                                        s.Write(norlania.lib.math.InvDouble.toString((double)(fp.Z), "F6"));
                                        if (bwa)
                                        {
                                            FPointA bfp = (FPointA)ve.Current;
                                            // h is the upper 16 bits of A. z = (short)(h / 4.884)
                                            // - 2048, clamped to [-2048, 2047]. For h = 10000:
                                            // 10000 / 4.884 = 2047.5, which truncates to 2047, and
                                            // 2047 - 2048 = -1. For h = 32767 the result 4661 is
                                            // clamped to 2047.
                                            short h = (short)(bfp.A >> 16);
                                            s.Write(' ');
                                            short z = (short)((short)(h / 4.884) - 2048);
                                            if (z > 2047) z = 2047;
                                            else if (z < -2048) z = -2048;
                                            s.Write(z.ToString());
                                        }
                                        s.WriteLine("");
                                        // Updates progress every n100 points, using the total
                                        // counted in the first pass.
                                        if ((++ii % n100) == 0)
                                            melvania.lib.Gen.LogWin.SetProgressAndStatus(ii, num, "Read PTS");
                                    }
                                }
                            }
                            break;
                        // "vx" writes colored vertices after two header lines, and "xya" writes
                        // attribute vertices. Both export only clouds with attributes. "xyz"
                        // writes the plain position of every cloud, whatever bwa was before.
                        case "vx":
                        case "xyz":
                        case "xya":
                            
                            bool brgb = sfmt == "vx";
                            
                            // bwa is recomputed from the format here, replacing the value taken
                            // from the first cloud.
                            bwa = brgb || sfmt == "xya";

                            melvania.lib.Gen.LogWin.Default.StartCompute();
                            s = new System.IO.StreamWriter(fn, false);
                            if(brgb)
                            {
                                s.WriteLine("# Geomagic Studio");
                                s.WriteLine("# New Model");
                            }
                            foreach (MI_WMColored mmi in PrvDXObs())
                            {
                                IPointCloud spc = mmi.Instance as IPointCloud;
                                if (spc != null)
                                {
                                    bool bf = spc.VertexEnum.HasA;
                                    // Attribute formats skip clouds without attributes. Plain xyz
                                    // accepts every cloud.
                                    if (!bwa || bf)
                                    {
                                        IVertexEnumerator ve = spc.VertexEnum;
                                        ve.Reset();
                                        Matrix m = mmi.WM;
                                        while (ve.MoveNext())
                                        {
                                            if (bwa)
                                            {
                                                FPointA fpa = (FPointA)ve.Current;
                                                Microsoft.DirectX.Vector3 v = new Microsoft.DirectX.Vector3(fpa.X, fpa.Y, fpa.Z);
                                                Microsoft.DirectX.Vector3 vv = Microsoft.DirectX.Vector3.TransformCoordinate(v, m);
                                                fpa.X = vv.X; fpa.Y = vv.Y; fpa.Z = vv.Z;
                                                // When the point has no RGB flag, A is replaced by
                                                // its upper 16 bits before the writer sees it.
                                                if (!fpa.HasRGB) fpa.A >>= 16;
                                                if (brgb)
                                                    melvania.DxExport.PtbExporter.VXVertex(s, ref fpa);
                                                else melvania.DxExport.PtbExporter.XYZRGBVertex(s, ref fpa);
                                            }
                                            else
                                            {
                                                // A cloud that carries attributes still contributes
                                                // only its position in plain xyz.
                                                FPoint fp = bf ? ((FPointA)ve.Current).Point : (FPoint)ve.Current;
                                                Microsoft.DirectX.Vector3 v = new Microsoft.DirectX.Vector3(fp.X, fp.Y, fp.Z);
                                                Microsoft.DirectX.Vector3 vv = Microsoft.DirectX.Vector3.TransformCoordinate(v, m);
                                                fp.X = vv.X; fp.Y = vv.Y; fp.Z = vv.Z;

                                                melvania.DxExport.PtbExporter.XYZVertex(s, ref fp);
                                            }
                                            if ((++ii % n100) == 0)
                                                melvania.lib.Gen.LogWin.SetProgressAndStatus(ii, num, "Read XYZ");
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            finally
            {
                // Runs even when writing throws, so the cursor, progress text, bar value and
                // maximum are returned to their earlier state.
                this.Cursor = ocsr;
                melvania.lib.Gen.LogWin.Default.StopCompute();
                ((IProgress)melvania.lib.Gen.LogWin.Default).SetText("");
                ((IProgress)melvania.lib.Gen.LogWin.Default).SetProgress(0);
                ((IProgress)melvania.lib.Gen.LogWin.Default).ProgressMax = max;
                // Only the pts and xyz-family branches open a StreamWriter. The ptb branch closes
                // its own writer.
                if (s != null)
                    s.Close();
            }
        }

        private void m_miSavepts_Click(object sender, System.EventArgs e)
        {
			DxEditControl dxc = this.Current();
            if (dxc != null)
                dxc.m_miSavepts_Click(sender,e);
		}
              
        /// <summary>
        /// Reads the "DxEdit" section. MainWindowState &gt; 0 maximizes the window, &lt; 0
        /// minimizes it, and 0 leaves it normal. Colors and the units option change only when their
        /// keys exist, so missing keys keep the current values.
        /// </summary>
        public virtual void SyncUp(melvania.lib.RSParm.IVParams pars)
        {
        	IVParams s = pars.GetSection("DxEdit");
			
            int m = s.GetInt("MainWindowState");
            this.Width = s.GetInt("WindowWidth");
            this.Height = s.GetInt("WindowHeight");
            this.Top = s.GetInt("WindowTop");
            this.Left = s.GetInt("WindowLeft");
			// Any negative size or position resets Bounds to an empty rectangle rather than
			// placing the window off screen.
			if (this.Width < 0 || this.Height < 0 || this.Top < 0 || this.Left < 0)
            {
                this.Bounds = new System.Drawing.Rectangle();
            }
            if (m > 0)
            {
                this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            }
            else if (m < 0)
            {
                this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            }

			
			// Colors are stored as ARGB ints by SyncDown and rebuilt here with FromArgb.
			if (s.Has("FGDX1_Color"))
        		m_fgColorFixed = Color.FromArgb(s.GetInt("FGDX1_Color"));
        	if(s.Has("FGDX2_Color"))
        		m_fgColorMovable = Color.FromArgb(s.GetInt("FGDX2_Color"));
        	
            if (s.Has("MATERIAL_Color"))
                m_fgColorMaterial = Color.FromArgb(s.GetInt("MATERIAL_Color"));
            if (s.Has("Use_units_conversion"))
        	{
        		this.menu_useunitsdlg.Checked = s.GetBool("Use_units_conversion");
        	}
			
        }

        /// <summary>
        /// The active tab saves its own state first. Then the main window's geometry, colors, units
        /// option and renderer options go into "DxEdit", and the active child's geometry into
        /// "DxControl", where AddNewTab reads it for the first tab.
        /// </summary>
        public virtual void SyncDown(melvania.lib.RSParm.IVParams pars)
        {
        	DxEditControl dxc = this.Current();
            if (dxc != null)
                dxc.SyncDown(pars);
            IVParams s = pars.GetSection("DxEdit");
			
            // A minimized window is stored as state 0, but mx stays true, so its RestoreBounds
            // geometry is saved rather than its minimized size.
            bool mx = this.WindowState == System.Windows.Forms.FormWindowState.Minimized;
            if (mx) s.Set("MainWindowState", 0);
            else
            {
                mx = this.WindowState == System.Windows.Forms.FormWindowState.Maximized;
                s.Set("MainWindowState", mx ? 1 : 0);
            }
            // For a maximized or minimized window, RestoreBounds is saved so the next start
            // restores the normal size.
            s.Set("WindowWidth", mx ? this.RestoreBounds.Width : this.Width);
            s.Set("WindowHeight", mx ? this.RestoreBounds.Height : this.Height);
            s.Set("WindowTop", mx ? this.RestoreBounds.Top : this.Top);
            s.Set("WindowLeft", mx ? this.RestoreBounds.Left : this.Left);

            s.Set("FGDX1_Color",m_fgColorFixed.ToArgb());
            s.Set("FGDX2_Color", m_fgColorMovable.ToArgb());
            s.Set("MATERIAL_Color", m_fgColorMaterial.ToArgb());
        	s.Set("Use_units_conversion",this.menu_useunitsdlg.Checked);
        	
        	// Writes renderer options into this same section, from which OnLoad reads them back.
        	RendererOpt.SyncDown(s);
        	
        	// The child geometry is saved with the same state and RestoreBounds rules as the main
        	// window.
        	if(ActiveMdiChild != null)
        	{

                Form dxecmc = this.ActiveMdiChild;
	        	s = pars.GetSection("DxControl");
	        	mx = dxecmc.WindowState == System.Windows.Forms.FormWindowState.Minimized;
			    if (mx) s.Set("MainWindowState", 0);
			    else
			    {
			        mx = dxecmc.WindowState == System.Windows.Forms.FormWindowState.Maximized;
			        s.Set("MainWindowState", mx ? 1 : 0);
			    }
			    s.Set("WindowWidth", mx ? dxecmc.RestoreBounds.Width : dxecmc.Width);
			    s.Set("WindowHeight", mx ? dxecmc.RestoreBounds.Height : dxecmc.Height);
			    s.Set("WindowTop", mx ? dxecmc.RestoreBounds.Top : dxecmc.Top);
			    s.Set("WindowLeft", mx ? dxecmc.RestoreBounds.Left : dxecmc.Left);
			    
	        	// The docking width goes into the "3DTabWindow" subsection, which AddNewTab reads
	        	// for the first tab.
	        	s = s.GetSection("3DTabWindow");
	        	DXControl dxc1 = dxc.GetDxControl();
	        	// restoreSize is read between two FlipState calls, the same sequence AddNewTab
	        	// uses when it copies the width from an existing tab.
	        	dxc1.DockingManager.FlipState();
	        	s.Set("WindowWidth",dxc1.DockingManager.restoreSize);
	        	dxc1.DockingManager.FlipState();
        	}
        }

		private void m_miSaveCamDump_Click(object sender, System.EventArgs e)
		{
			DxEditControl dxc = this.Current();
            if (dxc != null)
                dxc.m_miSaveCamDump_Click(sender,e);
		}
		
		private void m_miLoadCamDump_Click(object sender, System.EventArgs e)
		{
			DxEditControl dxc = this.Current();
            if (dxc != null)
                dxc.m_miLoadCamDump_Click(sender,e);
		}
		/// <summary>
		/// Runs each time the Camera Dump submenu opens. Save and Load are enabled only when the
		/// active tab holds at least one DX object.
		/// </summary>
		private void m_miCamDump_Popup(object sender, System.EventArgs e)
		{
			DxEditControl dxc = this.Current();
			m_miLoadCamDump.Enabled = m_miSaveCamDump.Enabled = (dxc != null && dxc.DXObjects.Count > 0);
		}
		
		/// <summary>
		/// Suspends layout and resumes it without a layout pass. OnSizeChanged calls this on every
		/// resize with null arguments.
		/// </summary>
		private void DxEditMain_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			this.SuspendLayout();
			this.ResumeLayout(false);
		}
		
		/// <summary>
		/// The base call comes first, so SizeChanged handlers run before this form's layout step.
		/// </summary>
		protected override void OnSizeChanged(System.EventArgs e)
		{
			base.OnSizeChanged(e);
			this.DxEditMain_Layout(null,null);
		}
        /// <summary>
        /// Restores toolbar placement from Rebar.xml in the application directory. When the file
        /// exists, strips are taken off the top panel and placed by name into the panel named by
        /// each parent element. When it does not, the embedded default is saved to disk and the
        /// method calls itself once to load it. Either way it sets the static file path that
        /// SaveToolBarPosition needs.
        /// </summary>
        public static void LoadToolBarPosition(ToolStripContainer rb)
        {
            try
            {
                // SaveToolBarPosition writes to this static path, so it depends on this method
                // having run first.
                m_ToolStripPanelFile = System.IO.Path.Combine(melvania.lib.Winc.Preferences.ApplicationDirectory, "Rebar.xml");

                if (System.IO.File.Exists(m_ToolStripPanelFile))
                {
                    try
                    {
                        // Holds the strips not yet placed. Whatever is left at the end goes back
                        // to the top panel.
                        System.Collections.ArrayList _toRemove = new System.Collections.ArrayList();
                        // colect
                        rb.ContentPanel.SuspendLayout();
                        rb.TopToolStripPanel.SuspendLayout();
                        rb.BottomToolStripPanel.SuspendLayout();
                        rb.LeftToolStripPanel.SuspendLayout();
                        rb.RightToolStripPanel.SuspendLayout();
                        rb.SuspendLayout();

                        // The loop casts each top-panel control to ToolStrip, so any other control
                        // type there throws InvalidCastException.
                        foreach (System.Windows.Forms.ToolStrip ct in rb.TopToolStripPanel.Controls)
                            _toRemove.Add(ct);

                        // The top panel is emptied so that strips can be re-added in the order and
                        // positions the file gives.
                        rb.TopToolStripPanel.Controls.Clear();

                        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                        // With no resolver, the document loads without fetching external DTDs or
                        // entities.
                        doc.XmlResolver = null;
                        doc.Load(m_ToolStripPanelFile);

                        System.Xml.XmlElement rootel = doc.DocumentElement;
                        ToolStripContainer tsc = rb;
                        ToolStripPanel t = tsc.TopToolStripPanel;
                        ToolStripPanel b = tsc.BottomToolStripPanel;
                        ToolStripPanel l = tsc.LeftToolStripPanel;
                        ToolStripPanel r = tsc.RightToolStripPanel;
                        foreach (System.Xml.XmlNode n in rootel)
                        {
                            System.Xml.XmlElement el = n as System.Xml.XmlElement;

                            if (el == null) continue;
                            foreach (System.Xml.XmlNode _cn in el)
                            {
                                System.Xml.XmlElement tooln = _cn as System.Xml.XmlElement;
                                if (tooln == null) continue;

                                string name = tooln.GetAttribute("Name");

                                System.Windows.Forms.ToolStrip tool = null;

                                // Matching is by Control.Name against the file's Name attribute.
                                foreach (System.Windows.Forms.Control _ct in _toRemove)
                                    if (_ct.Name == name)
                                    {
                                        tool = _ct as System.Windows.Forms.ToolStrip;
                                        break;
                                    }

                                // Unknown names are skipped. A name listed twice is also skipped
                                // the second time, because its strip was already removed from the
                                // list.
                                if (tool == null) continue;


                                // Removing the strip here keeps it from also being re-added to the
                                // top panel at the end.
                                _toRemove.Remove(tool);



                                // GetAttribute returns "" for a missing attribute, so int.Parse
                                // throws FormatException and the catch below ends the whole load.
                                int w = int.Parse(tooln.GetAttribute("Width"));
                                int h = int.Parse(tooln.GetAttribute("Height"));

                                int x = int.Parse(tooln.GetAttribute("X"));
                                int y = int.Parse(tooln.GetAttribute("Y"));

                                tool.Size = new System.Drawing.Size(w, h);
                                tool.Location = new System.Drawing.Point(x, y);

                                // Element names match those SaveInPanel writes from
                                // DockStyle.ToString().
                                switch (el.Name)
                                {
                                    case "Top": t.Controls.Add(tool); break;
                                    case "Bottom": b.Controls.Add(tool); break;
                                    case "Left": l.Controls.Add(tool); break;
                                    case "Right": r.Controls.Add(tool); break;
                                }
                            }
                        }

                        // Strips that the file does not mention keep working and go back to the
                        // top panel.
                        foreach (System.Windows.Forms.Control _ct in _toRemove)
                            rb.TopToolStripPanel.Controls.Add(_ct);
                    }
                    catch (System.Exception ex)
                    {
                        melvania.lib.Gen.LogWin.TraceError(ex);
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

                    // Returning here skips the default-file path below.
                    return;
                }


                new SectionedParams();
                System.Xml.XmlDocument rdoc = new System.Xml.XmlDocument();
                rdoc.XmlResolver = null;
                // The built-in default layout is read from the resources that GRes keeps for the
                // DxView type.
                System.IO.Stream s = melvania.lib.Gen.GRes.Inst(typeof(DxView)).ResourceStream("Rebar.xml");
                rdoc.Load(s);
                rdoc.Save(m_ToolStripPanelFile);

                // Recurses once. The file now exists, so the first branch runs. If Save threw, the
                // outer catch logs the error and there is no recursion.
                LoadToolBarPosition(rb);
            }
            catch (System.Exception ex)
            {
                melvania.lib.Gen.LogWin.TraceError(ex);
            }
        }

        /// <summary>
        /// Appends one element named after the panel's Dock value (Top, Bottom, Left or Right),
        /// with a "ToolStrip" child for each strip. Each child holds Width, Height, X, Y and Name,
        /// the attributes LoadToolBarPosition parses. Controls that are not ToolStrips are skipped.
        /// </summary>
        private static void SaveInPanel(ToolStripPanel t, System.Xml.XmlElement docEl)
        {
            string _dk = t.Dock.ToString();
            System.Xml.XmlElement tdk = docEl.OwnerDocument.CreateElement(_dk);

            docEl.AppendChild(tdk);


            foreach (System.Windows.Forms.Control tsl in t.Controls)
            {
                System.Windows.Forms.ToolStrip ts = tsl as System.Windows.Forms.ToolStrip;
                if (ts == null) continue;
                
                System.Xml.XmlElement te = docEl.OwnerDocument.CreateElement("ToolStrip");

                System.Drawing.Point p = tsl.Location;
                System.Drawing.Size s = tsl.Size;
                string name = tsl.Name;
				
				
                te.SetAttribute("Width", s.Width.ToString());
                te.SetAttribute("Height", s.Height.ToString());

                te.SetAttribute("X", p.X.ToString());
                te.SetAttribute("Y", p.Y.ToString());
                te.SetAttribute("Name", name);

                tdk.AppendChild(te);
            }
        }


        /// <summary>
        /// Writes a "Panels" root with one child per panel, in the order top, bottom, left, right.
        /// Any failure, including a path still unset because LoadToolBarPosition never ran, is
        /// logged rather than thrown.
        /// </summary>
        public static void SaveToolBarPosition(ToolStripContainer rb)
        {
            // Creates the application directory so the save below does not fail for lack of it.
            if (!System.IO.Directory.Exists(Preferences.ApplicationDirectory))
                System.IO.Directory.CreateDirectory(Preferences.ApplicationDirectory);
			

            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                System.Xml.XmlElement _r = doc.CreateElement("Panels");
                doc.AppendChild(_r);

                System.Xml.XmlElement rootel = doc.DocumentElement;

                ToolStripContainer tsc = rb;
                ToolStripPanel t = tsc.TopToolStripPanel;
                SaveInPanel(tsc.TopToolStripPanel, rootel);
                SaveInPanel(tsc.BottomToolStripPanel, rootel);
                SaveInPanel(tsc.LeftToolStripPanel, rootel);
                SaveInPanel(tsc.RightToolStripPanel, rootel);

                doc.Save(m_ToolStripPanelFile);
            }
            catch (System.Exception ex)
            {
                melvania.lib.Gen.LogWin.TraceError(ex);
            }
        }

        /// <summary>
        /// Path shared by the two static toolbar methods. Only LoadToolBarPosition assigns it.
        /// </summary>
        private static string m_ToolStripPanelFile;

        private void ToolStripMenuItem12_Click(object sender, EventArgs e)
        {
            DxEditControl dxc = this.Current();
            if (dxc != null)
            {
                dxc.ToolStripMenuItem12_Click(sender, e);
            }
        }

        /// <summary>
        /// Progress interface members map directly onto the status-bar progress bar.
        /// </summary>
        public virtual int ProgressMax {
            get { return m_progressBar.Maximum; }
            set { m_progressBar.Maximum = value; }    
        }

        /// <summary>
        /// Clamps to the bar's range, so a value of 150 with Maximum 100 shows 100, instead of the
        /// exception the bar throws for out-of-range values.
        /// </summary>
        public virtual void SetProgress(int val) {
            if (val > m_progressBar.Maximum) val = m_progressBar.Maximum;
            else if (val < m_progressBar.Minimum) val = m_progressBar.Minimum;
            m_progressBar.Value = val;
            // Lets the bar repaint during long loops such as ToPts. It also runs other queued
            // messages, user input included, before returning.
            Application.DoEvents();
        }

        public virtual void Increment(int val) {
            m_progressBar.Increment(val);
        }

        public virtual int Progress {
            get { return m_progressBar.Value; }
        }

        /// <summary>
        /// Empty, so status text passed through SetText, such as the text from
        /// SetProgressAndStatus, is not shown by this form.
        /// </summary>
        public virtual void SetText(string txt) {
        }

		/// <summary>
		/// Last percentage shown. SetProgressAndStatus compares against it to skip calls that would
		/// show the same percentage again.
		/// </summary>
		private int m_lastval;
		/// <summary>
		/// com1 scales val/max to ProgressMax, and com2 is a whole percentage. For example, val
		/// 250, max 1000 and ProgressMax 100 give 25 and 25.
		/// </summary>
		public void SetProgressAndStatus(int val, int max, string txt) {
			int com1 = (int)System.Math.Round(((double)val/(double)max) * this.ProgressMax);
			int com2 = (int)System.Math.Round(((double)val/(double)max)*100);
			// Skipping unchanged percentages keeps the repaint and DoEvents in SetProgress to at
			// most about 101 calls per run. A new run that starts at the percentage where the last
			// one ended is also skipped until it changes.
			if (com2 == m_lastval)
				return;
			((IProgress)this).SetText(string.Format("{0} ({1}%)",txt,com2));
			((IProgress)this).SetProgress(com1);
			m_lastval = com2;
		}

        private void menuDXSettings_Click(object sender, EventArgs e)
        {
			DxEditControl dxc = this.Current();
            if (dxc != null)
                dxc.menuDXSettings_Click(sender, e);
        }

        private void menuAttachTex_Click(object sender, EventArgs e)
        {
			DxEditControl dxc = this.Current();
            if (dxc != null)
                dxc.menuAttachTex_Click(sender, e);
        }

        private void menuDetachTex_Click(object sender, EventArgs e)
        {
			DxEditControl dxc = this.Current();
            if (dxc != null)
                dxc.menuDetachTex_Click(sender, e);
        }

        private void menuAttachNormMap_Click(object sender, EventArgs e)
        {
			DxEditControl dxc = this.Current();
            if (dxc != null)
                dxc.menuAttachNormMap_Click(sender, e);
        }

        private void menuDetachNormMap_Click(object sender, EventArgs e)
        {
			DxEditControl dxc = this.Current();
            if (dxc != null)
                dxc.menuDetachNormMap_Click(sender, e);
        }

        /// <summary>
        /// The active tab handles the click first. The menu check is then flipped here by hand,
        /// because the item has no CheckOnClick.
        /// </summary>
        private void menu_useunitsdlg_Click(object sender, EventArgs e)
        {
			DxEditControl dxc = this.Current();
            if (dxc != null)
                dxc.menu_useunitsdlg_Click(sender, e);
            this.menu_useunitsdlg.Checked = !this.menu_useunitsdlg.Checked;
            // The new setting is saved at once instead of waiting for the window to close.
            this.SyncDown(Preferences.Prefs);
        }

        /// <summary>
        /// Opens the renderer options dialog modally, owned by this form.
        /// </summary>
        private void menu_systemoptions_Click(object sender, EventArgs e)
        {
            RendererOpt dlg = new RendererOpt();
            dlg.ShowDialog(this);
        }
		
		/// <summary>
		/// Copies a 4x4 double array element [r,c] into field M(r+1)(c+1), narrowing each value to
		/// float.
		/// </summary>
		private Matrix ToDX(norlania.lib.math.geom.Matr _m)
		{
			Matrix _dxm = new Matrix();
			double [,] mt = _m.ToDouble();
			_dxm.M11 = (float)mt[0,0];
			_dxm.M12 = (float)mt[0,1];
			_dxm.M13 = (float)mt[0,2];
			_dxm.M14 = (float)mt[0,3];
			_dxm.M21 = (float)mt[1,0];
			_dxm.M22 = (float)mt[1,1];
			_dxm.M23 = (float)mt[1,2];
			_dxm.M24 = (float)mt[1,3];
			_dxm.M31 = (float)mt[2,0];
			_dxm.M32 = (float)mt[2,1];
			_dxm.M33 = (float)mt[2,2];
			_dxm.M34 = (float)mt[2,3];
			_dxm.M41 = (float)mt[3,0];
			_dxm.M42 = (float)mt[3,1];
			_dxm.M43 = (float)mt[3,2];
			_dxm.M44 = (float)mt[3,3];	
			return _dxm;
        }
		
        /// <summary>
        /// Creates a child form that hosts a docked DxEditControl and returns that control. The
        /// previously active tab, captured before Show activates the new child, decides the setup.
        /// With none, geometry, markers and dock width come from preferences. With one, the markers
        /// and dock width are copied from it.
        /// </summary>
        private DxEditControl AddNewTab(string name)
        {
            // Must be read before childForm.Show(), because Show makes the new child the active
            // one.
            DxEditControl cc = this.Current();

            System.Windows.Forms.Form childForm = new System.Windows.Forms.Form();
            childForm.MdiParent = this;
            childForm.Text = name;

            DxEditControl ctrl = new DxEditControl();
            ctrl.CaptureLostHandler = new DXControl.CaptureLost(OnLostCapture);
            ctrl.Dock = System.Windows.Forms.DockStyle.Fill;
            childForm.Controls.Add(ctrl);
            childForm.Show();
            IVParams s = Preferences.Prefs.GetSection("DxControl");
            // Only the first tab takes its geometry from preferences. Later tabs keep the MDI
            // default placement.
            if (cc == null)
            {
                // Defaults to 1, so with no saved state the first tab opens maximized. The size
                // and position defaults of -1 cause the empty-rectangle reset below.
                int mx = s.GetInt("MainWindowState",1);
                childForm.Width = s.GetInt("WindowWidth",-1);
                childForm.Height = s.GetInt("WindowHeight",-1);
                childForm.Top = s.GetInt("WindowTop",-1);
                childForm.Left = s.GetInt("WindowLeft",-1);
			
				if (childForm.Width < 0 || childForm.Height < 0 || childForm.Top < 0 || childForm.Left < 0)
                {
                    childForm.Bounds = new System.Drawing.Rectangle();
                }
                if (mx > 0)
                {
                	childForm.WindowState = System.Windows.Forms.FormWindowState.Maximized;
                }
                else if (mx < 0)
                {
                    childForm.WindowState = System.Windows.Forms.FormWindowState.Minimized;
                }
            }
            // Processes pending messages so the new form is shown before its toolbars and
            // preferences are loaded.
            Application.DoEvents();
            ctrl.LoadToolBarPosition();
            ctrl.SyncUp(Preferences.Prefs);
            // Starting width for the docking panel. Both branches below replace it.
            int _okz = 270;
            if (cc == null)
            {
                // Reads the width SyncDown saved in the "3DTabWindow" subsection, and gives the
                // tab the shared default markers.
                s = s.GetSection("3DTabWindow");
                _okz = s.GetInt("WindowWidth");
                ((ucMarkersPage)ctrl.Markers3D).Markers = melvania.processing.markers.Markers.Default;
            }
            else
            {
                // The new tab shares the previous tab's markers object and takes its docking
                // width.
                DXControl odxctrl = cc.GetDxControl();
            	((ucMarkersPage)ctrl.Markers3D).Markers = ((ucMarkersPage)cc.Markers3D).Markers;
            	odxctrl.DockingManager.FlipState();
            	odxctrl.DockingManager.FlipState();
	        	_okz = odxctrl.DockingManager.restoreSize;
	        	
            }
            // Applies the chosen width to the new tab's docking manager.
            DXControl dxctrl = ctrl.GetDxControl();
            dxctrl.DockingManager.restoreSize = _okz;

            return ctrl;
        }

        /// <summary>
        /// Returns the first control of the active MDI child as a DxEditControl. It returns null
        /// when there is no active child, when the child has no controls, or when the first control
        /// has another type.
        /// </summary>
        private DxEditControl Current()
        {
            System.Windows.Forms.Form cf = this.ActiveMdiChild;
            if ((cf != null) && (cf.Controls.Count > 0))
                return cf.Controls[0] as DxEditControl;
            return null;
        }

	    /// <summary>
	    /// Numbers subset tabs in sequence, "Subset 1", "Subset 2" and so on, for the form's
	    /// lifetime.
	    /// </summary>
	    private int m_subsetNum = 0;

        /// <summary>
        /// Builds a new tab from the objects inside rectangle r of dxc. It copies the markers,
        /// settings flag, camera and mode so the view matches the source. Exceptions after the new
        /// tab is created are caught and ignored, and the finally block restores both cursors and
        /// the status text.
        /// </summary>
        private void Subset(DxEditControl dxc, System.Drawing.Rectangle r)
        {   
            dxc.Cursor = this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.Status.Text ="Generating Subset view";
            Application.DoEvents();
			// Whether Ctrl is held is passed to GetFilteredIterators, which selects the filtering
			// it applies.
			bool b = (Control.ModifierKeys  & (Keys.Control)) != 0;
            System.Collections.Hashtable tt = dxc.GetFilteredIterators(r,b);
            string str = "Subset ";

            // The counter is incremented before use, so the first subset is "Subset 1".
            string ss = str + (++m_subsetNum).ToString();
            DxEditControl dxnew = AddNewTab(ss);

            int i; try
            {
                DXControl cdx = dxnew.GetDxControl();
                DXControl odx = dxc.GetDxControl();
				
				((ucMarkersPage)dxnew.Markers3D).Markers = ((ucMarkersPage)dxc.Markers3D).Markers;
                // The settings page is updated only when a docking manager and a page named
                // "Settings" exist.
                if (cdx.DockingManager != null)
                {
                    DXCSettingsPage pg = cdx.DockingManager.GetToolWindow("Settings") as DXCSettingsPage;
                    if (pg != null) pg.PToSow = dxnew.cs_PToSow;
                }
                i = 0;
                // Each entry pairs a filtered iterator with its matrix. The index is appended to
                // the tab name, so the third subset's objects are named "Subset 30", "Subset 31"
                // and so on.
                foreach (System.Collections.DictionaryEntry dn in tt)
                {
                    Ver3AEnumFiltered f = (Ver3AEnumFiltered)dn.Key;
                    dxnew.addIterator(ss + (i++).ToString(), f, (Microsoft.DirectX.Matrix)dn.Value);
                }
                
                
                // Copying position, target, up vector and angle gives the new tab the same view as
                // the source.
                cdx.Scene.Camera.CameraPosition = odx.Scene.Camera.CameraPosition;
                cdx.Scene.Camera.PointToLookAt = odx.Scene.Camera.PointToLookAt;
                cdx.Scene.Camera.UpVector = odx.Scene.Camera.UpVector;
                cdx.Scene.Camera.Angle = odx.Scene.Camera.Angle;


                // Mode is copied before ParkCenter and the scene-changed flag are applied.
                cdx.Mode = odx.Mode;
                cdx.Scene.Camera.ParkCenter(false);
                cdx.SetSceneChanged();
                
            }
			catch(System.Exception)
			{
			}
			finally
			{
	            dxnew.Cursor = dxc.Cursor = this.Cursor = System.Windows.Forms.Cursors.Default;
	            this.Status.Text="Ready...";
			}
        }
		/// <summary>
		/// Installed as each tab's CaptureLostHandler by AddNewTab. It subsets the active tab using
		/// the rectangle its RectTool holds.
		/// </summary>
		public void OnLostCapture()
        {
            DxEditControl cc = Current();
            if (cc != null)
            {
                System.Drawing.Rectangle r = cc.RectTool.Rect;
        		this.Subset(cc, r);
            }
        }
    }    
}

/*
 * Hosts a zoomable mask editing view alongside a docked tools window of option pages: navigation
 * and zoom, background choice, options, mask editing and markers. A constructor decides which
 * pages exist, InitControls creates their controls, and InitView creates the main MaskView and
 * subscribes to its scroll and zoom-size events. SetContent then hands a picture and its masks to
 * the pages and to both views. A frame tool in the small overview stays matched to the main view
 * in both directions: dragging the frame scrolls the view (OnMove), and scrolling or zooming the
 * view moves and resizes the frame (OnScroll, OnZoomSizeChanged). SyncUp and SyncDown copy
 * settings between a MaskViewParams object and the pages, and BrightnessChanged edits those
 * settings and redraws the background.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.PropertyGridInternal;

using melvania.lib.Layers;
using melvania.lib.Interfaces;
using melvania.lib.Gen;
using melvania.lib.Winc;
using melvania.processing.markers;
using norlania.lib.math.geom;

namespace melvania.lib.MaskView
{
	public class uc2DView : UserControl
	{
		/// <summary>
		/// Raised at the end of BrightnessChanged after a step has been applied, with the same
		/// direction flag.
		/// </summary>
		public BrightnessChangedHandler OnBrightness;
		#region Main Window
		private ToolsWindow m_manager;
        private System.Windows.Forms.TabControl view2DOptions;
		private System.Windows.Forms.Panel m_panelMain;
		private System.Windows.Forms.Panel m_panelFor2D;
		private MaskView m_maskView;
        private IMaskViewContent m_mvc;
        private System.Windows.Forms.TabPage m_tabPageZoom;
        private System.Windows.Forms.TabPage m_tabPageEditMask;
        private System.Windows.Forms.TabPage m_tabPageBG;
		private System.Windows.Forms.TabPage m_tabPageBGS;
		private System.Windows.Forms.TabPage m_tabPageCo;
        private System.Windows.Forms.TabPage m_tabPageMarkers;
		private ucNavZoom m_ucNavZoom;
		private ucMasks m_ucMasks;
		private ucBackGround m_ucBackGround;
		private ucBackGroundS m_ucBackGroundS;
		private ucMeOptions m_ucMeOptions;
		private ucMarkers2d m_ucMarkers; 
		/// <summary>
		/// Name of the active background, captured in SetContent; SetAll and ClearByBackground read
		/// values from it and do nothing while it is null. OnReDrawBackground switches the
		/// content's ActiveBackGround but does not update this field.
		/// </summary>
		private string m_acbg;
		private System.Windows.Forms.TabPage m_tabPageOpts;
		private System.ComponentModel.IContainer components;
        private bool m_bAddOptions;
        /// <summary>
        /// Settings shared with the pages; set by the parameter constructor, Params, SyncUp, and
        /// read by OnToolsSettings and BrightnessChanged.
        /// </summary>
        private MaskViewParams m_MVPars;
        public ViewContextMenuHandler OnContextMenu;
		public CoordinatesValuesHandler CoordinatesValues;
		public BitMaskHandler OnApplyMasks;
        public static Type GetMyType() { return typeof(uc2DView); }
        public static Type GetParType() { return typeof(MaskViewParams); }
		public IMaskViewContent IMaskViewContent { get { return m_mvc; }}

        /// <summary>
        /// Drops the content and empties the view, the overview and the masks page; the navigation
        /// control is not null-checked because InitControls always creates it.
        /// </summary>
        public void Clear()
		{
            m_mvc = null;
			if (m_maskView != null)
			{
                m_maskView.Clear();
			}
			m_ucNavZoom.Clear();
			if (m_ucMasks != null)
				m_ucMasks.Clear();
		}
		/// <summary>
		/// Shows a picture and its masks: the background and mask pages take the content, the view
		/// and the overview show its background, and the overview's frame scrolls the view.
		/// </summary>
		public void SetContent(IMaskViewContent mvc)
		{
			m_mvc = mvc;
			m_acbg = mvc.ActiveBackGround;
			if (m_ucBackGround != null)
				m_ucBackGround.SetContent(mvc);
			if (m_ucBackGroundS != null)
				m_ucBackGroundS.SetContent(mvc);
			if (m_ucMasks != null)
				m_ucMasks.SetContent(View, mvc, m_MVPars);
			View.SetBackground(mvc.BackGround);
			// Removing before adding keeps a single ViewInfo subscription when SetContent is
			// called repeatedly.
			View.MouseMove -= new MouseEventHandler(ViewInfo);
			View.MouseMove += new MouseEventHandler(ViewInfo);
			PreView.SetBackground(mvc.BackGround);
			// Fits the longer image side to the overview width: a 180 pixel wide overview and a
			// 900 by 600 background give zoom 0.2.
			if (mvc.BackGround != null)
				PreView.Zoom = (double)PreView.Width / System.Math.Max(mvc.BackGround.NX, mvc.BackGround.NY);
			// The frame tool is created and wired only once; later calls reuse it, and
			// SetMoveCallback hooks its moves to OnMove.
			if (!(PreView.GetActiveTool() is FrameTool))
			{
				FrameTool fr = new FrameTool(Point.Empty, Size.Empty);
				fr.OnZoom(PreView, PreView.Zoom);
				PreView.AddTool("frame", fr);
				PreView.SetActiveTool(fr);
				SetMoveCallback();
			}
			// Sizes and places the frame for the view's current zoom and scroll position.
			OnZoomSizeChanged(View);
		}
		/// <summary>
		/// Without a masks page the view counts as read-only and writes are ignored.
		/// </summary>
		public bool Readonly
		{
			get 
			{ 
				if (m_ucMasks == null)
					return true;
				return m_ucMasks.Readonly; 
			}
			set 
			{ 
				if (m_ucMasks == null)
					return;
				m_ucMasks.Readonly = value;
			}
		}
		public void HideApplyMaskButton(bool bHid)
		{
			if (m_ucMasks == null)
				return;
			m_ucMasks.HideApplyMaskButton(bHid);
		}
		public void HideMasks(bool bHid)
		{
			if (m_ucMasks != null)
				m_ucMasks.HideMasks(bHid);
		}
		public ucNavZoom ZoomControl { get { return m_ucNavZoom; } }
		public ucMarkers2d MarkersControl { get { return m_ucMarkers; } }
		public ucMasks MasksControl { get { return m_ucMasks; } }
		public ucBackGround BackControl { get { return m_ucBackGround; } }
		public ucBackGroundS BackControlS { get { return m_ucBackGroundS; } }
		public ToolsWindow ToolsWindow { get { return m_manager;}}
		public int Zoom { get { return m_ucNavZoom.Zoom; } set { m_ucNavZoom.Zoom = value; } }
		public MaskView View { get { return m_maskView; } }
		public MaskView PreView { get { return m_ucNavZoom.PreView; } }
		#endregion

		#region (Re)Init controls
		/// <summary>
		/// Overload that leaves out the simple background page.
		/// </summary>
		private void InitControls(bool bAddBg, bool bAddEdt, bool bAddMarkers)
		{
            InitControls(bAddBg, bAddEdt, bAddMarkers, false);
        }
        /// <summary>
        /// Rebuilds the page controls: old controls are detached from their tab pages and new ones
        /// created for each flag set. The navigation control is always made, its zoom is set to 5
        /// before the main view exists, and InitView runs before OnZoom is subscribed, so that
        /// initial value is not passed to the view.
        /// </summary>
        private void InitControls(bool bAddBg, bool bAddEdt, bool bAddMarkers, bool bAddBgS)
        {
			if (m_ucNavZoom != null)
				m_tabPageZoom.Controls.Remove(m_ucNavZoom);
			if (m_ucMasks != null)
				m_tabPageEditMask.Controls.Remove(m_ucMasks);
			if (m_ucBackGround != null)
				m_tabPageBG.Controls.Remove(m_ucBackGround);
			if (m_ucBackGroundS != null)
				m_tabPageBGS.Controls.Remove(m_ucBackGroundS);
			if (m_ucMarkers != null)
			{
				// The markers page is emptied as a whole rather than by removing only the markers
				// control.
				m_tabPageMarkers.Controls.Clear();
			}
            m_ucNavZoom = new ucNavZoom();
            m_tabPageZoom.Controls.Add(m_ucNavZoom);
            // The edit flag creates both the masks page and the options page, and connects the
            // masks page's background fill and clear requests to SetAll and ClearByBackground.
            if (bAddEdt)
			{
				m_ucMasks = new ucMasks();
				m_ucMasks.Dock = DockStyle.Fill;
				m_tabPageEditMask.Controls.Add(m_ucMasks);
				m_ucMasks.OnClearByBackground=new ClearByBackgroundHandler(ClearByBackground);
				m_ucMasks.OnSetAll=new SetAllHandler(SetAll);

				m_ucMeOptions = new ucMeOptions();
				m_ucMeOptions.Dock = DockStyle.Fill;
				m_tabPageOpts.Controls.Add(m_ucMeOptions);
				m_ucMeOptions.OnToolsSettingsHandler = new GeneralHandler(OnToolsSettings);
			}
            if (bAddBg)
			{
				m_ucBackGround = new ucBackGround();
				m_ucBackGround.Dock = DockStyle.Fill;
				m_tabPageBG.Controls.Add(m_ucBackGround);
				m_ucBackGround.OnReDrawBackground=new ReDrawBackgroundHandler(OnReDrawBackground);
			}
            // The simple background page redraws through the same OnReDrawBackground handler as
            // the full one.
            if (bAddBgS)
            {
                m_ucBackGroundS = new ucBackGroundS();
                m_ucBackGroundS.Dock = DockStyle.Fill;
                m_tabPageBGS.Controls.Add(m_ucBackGroundS);
                m_ucBackGroundS.OnReDrawBackground = new ReDrawBackgroundHandler(OnReDrawBackground);
            }
            m_ucNavZoom.Zoom = 5;
            InitView();
			m_ucNavZoom.OnZoom += new ZoomHandler(OnZoom);
			m_ucNavZoom.Dock = DockStyle.Fill;
			if (bAddMarkers)
			{
				m_ucMarkers = new ucMarkers2d();
				m_ucMarkers.Dock = DockStyle.Fill;
				m_tabPageMarkers.Controls.Add(m_ucMarkers);
            }
        }
        #endregion

        /// <summary>
        /// Colour scale settings that BrightnessChanged fills from the matching background entry to
        /// build a colour converter.
        /// </summary>
        private MEDTParams m_pars=new MEDTParams();
        /// <summary>
        /// Tool size handed to the view as SzTools; only the parameter constructor replaces the
        /// default of 16.
        /// </summary>
        private int m_szTools=16;
        #region Constructors + builders
        /// <summary>
        /// The tab page supplies only its caption: the control gets that text as its Name and Text
        /// and is handed to the tools window.
        /// </summary>
        void AddPage(TabPage tp, Control ctrl)
        {
            ctrl.Name=ctrl.Text=tp.Text;
            m_manager.AddToolWindow(ctrl);
        }
        /// <summary>
        /// View-space point under the cursor when the context menu last opened, filled by
        /// CreateMenu.
        /// </summary>
        private Point m_menupt = Point.Empty;
        private ContextMenu m_menu = new ContextMenu();
        public uc2DView(ToolStripPanel reb, bool bAddToolbar, bool bAddOptions, bool bAddMaint)
        {
            FirstInit(reb, bAddToolbar, bAddOptions, bAddMaint);
            View.OnBrightness = new BrightnessChangedHandler(BrightnessChanged);
        }
        /// <summary>
        /// The maintenance flag alone turns on the background, masks and markers pages, while the
        /// edit controls are created when any of toolbar, options or maintenance is requested.
        /// </summary>
        void FirstInit(ToolStripPanel reb, bool bAddToolbar, bool bAddOptions, bool bAddMaint) 
        {
            m_bAddOptions = bAddOptions;
            InitializeComponent();
            m_manager = new ToolsWindow();
            m_manager.Dock = DockStyle.Right;
            // Argument order is background, edit, markers, so bAddMaint is passed as both the
            // background and markers flag.
            InitControls(bAddMaint, bAddToolbar || bAddOptions || bAddMaint, bAddMaint);
            if (bAddToolbar)
            {
                View.AddUndoToolbar(reb);
                View.AddPaintToolbar(reb);
            }
            if (reb != null)
			    View.AddZoomToolbar(reb);
            
            view2DOptions.Dock = System.Windows.Forms.DockStyle.Right;
            AddPage(m_tabPageZoom, m_ucNavZoom);
            if (bAddMaint)
            {
                AddPage(m_tabPageBG, m_ucBackGround);
            }
            if (bAddOptions)
            {
                AddPage(m_tabPageOpts, m_ucMeOptions);
            }
            if (bAddMaint)
            {
                AddPage(m_tabPageEditMask, m_ucMasks);
            }
			if (bAddMaint)
			{
                AddPage(m_tabPageMarkers, m_ucMarkers);
            }
            this.ContextMenu = m_menu;
            m_menu.Popup += new EventHandler(this.OnMenuPopupEventHandler);
            // The splitter is added before the tools window; WinForms docks later-added controls
            // first, so the tools window takes the right edge and the splitter sits to its left,
            // against the main panel.
            Splitter spl = new Splitter();
            spl.Dock = DockStyle.Right;
            this.Controls.Add(spl);
            this.Controls.Add(m_manager);
            m_manager.FlipState();
        }
        public MaskViewParams Params
        {
            get { return m_MVPars; }
            set { m_MVPars=value; }
        }
        public uc2DView(ToolStripPanel reb, MaskViewParams pars) 
        {
        }
        /// <summary>
        /// Builds the pages from the flags in the parameters instead of booleans and keeps those
        /// parameters for later syncing.
        /// </summary>
        public uc2DView(ToolStripPanel reb, MaskViewParams pars, int sz)  
        {
            m_szTools = sz;
            m_MVPars = pars;
            bool bAddToolbar = pars.ShowToolbar;
            bool bAddMaint = pars.ShowBackgrounds;
            bool bAddMaintS = pars.ShowBackgroundsSimple;
            m_bAddOptions = pars.ShowOptions;
            InitializeComponent();

			ushort splpos=pars.FMaskView.SplitPosition;
            m_manager = new ToolsWindow();
			m_manager.Dock = DockStyle.Right;
			// A saved split position is applied only when it is between 50 and 29999; otherwise
			// the tools window keeps its default width. SyncDown is what stores this value.
			if (splpos >= 50 && splpos < 30000)
				m_manager.Width = splpos;
			// Masks and options controls are created when any of toolbar, options or masks is
			// shown, though a masks page is added to the tools window only when ShowMasks is set.
			InitControls(bAddMaint, bAddToolbar || m_bAddOptions || pars.ShowMasks, pars.ShowMarkers, pars.ShowBackgroundsSimple);
            View.SzTools = m_szTools;
            if (bAddToolbar)
            {
                View.AddUndoToolbar(reb);
                View.AddPaintToolbar(reb);
            }
            if (reb != null)
			    View.AddZoomToolbar(reb);
            
            view2DOptions.Dock = System.Windows.Forms.DockStyle.Right;
            AddPage(m_tabPageZoom, m_ucNavZoom);
            if (bAddMaint)
            {
                AddPage(m_tabPageBG, m_ucBackGround);
            }
            if (bAddMaintS)
            {
                AddPage(m_tabPageBGS, m_ucBackGroundS);
            }
            if (m_bAddOptions)
            {
                AddPage(m_tabPageOpts, m_ucMeOptions);
            }
            if (pars.ShowMasks)
            {
                AddPage(m_tabPageEditMask, m_ucMasks);
            }
			if (pars.ShowMarkers)
			{
                AddPage(m_tabPageMarkers, m_ucMarkers);
            }
            this.ContextMenu = m_menu;
            m_menu.Popup += new EventHandler(this.OnMenuPopupEventHandler);
            Splitter spl = new Splitter();
            spl.Dock = DockStyle.Right;
            this.Controls.Add(spl);
            this.Controls.Add(m_manager);
            m_manager.FlipState();
            View.OnBrightness = new BrightnessChangedHandler(BrightnessChanged);
        }
        #endregion

        /// <summary>
        /// Converts the cursor to client coordinates, maps it to a view point kept in m_menupt, and
        /// rebuilds the menu from whatever OnContextMenu returns; with no handler, or a null item,
        /// the menu opens empty.
        /// </summary>
        private void CreateMenu()
        {
            Point pt = this.PointToClient(Cursor.Position);
            View.GetPoint(pt.X, pt.Y, out m_menupt);
            m_menu.MenuItems.Clear();
            View.GetActiveTool();
            MenuItem mi = OnContextMenu == null ? null : OnContextMenu(m_menupt);
            if (mi != null)
                m_menu.MenuItems.Add(mi);
        }
        #region EventHandlers
        /// <summary>
        /// Popup fires just before display, so the menu always reflects the current cursor
        /// position.
        /// </summary>
        protected void OnMenuPopupEventHandler(object sender, EventArgs e)
        {
            CreateMenu();
        }
        protected void OnContextMenuHandler(object sender, EventArgs e)
        {
        }
        #endregion
        #region Zoom
        /// <summary>
        /// Forwards zoom chosen on the navigation page to the main view.
        /// </summary>
        private void OnZoom(double v)
        {
            View.Zoom = v;
        }
        #endregion
        #region Init view
        /// <summary>
        /// Reuses an existing MaskView, resets its tool, colour, grid and zoom, and places it in
        /// the 2D panel. The scroll and zoom-size subscriptions keep the overview frame in step
        /// with the view.
        /// </summary>
        private void InitView()
        {
            if (m_maskView == null)
            {
                m_maskView = new MaskView();
            }
            m_maskView.ActiveLayer = null;
            // Fully transparent active colour.
            m_maskView.ActiveColor = Color.FromArgb(0, 0, 0, 0);
            m_maskView.AutoScroll = true;
            m_maskView.Dock = DockStyle.Fill;
            m_maskView.Edt = null;
            m_maskView.Grid = 0;
            m_maskView.GridColor = Color.FromArgb(128, 128, 128);
            m_maskView.Name = "View";
            m_maskView.TabIndex = 0;
            m_maskView.Zoom = 1.0;
            m_maskView.Visible = true;
            m_panelFor2D.Controls.Add(m_maskView);
            m_maskView._OnScroll += new ScrollHandler(OnScroll);
            View.OnZoomSizeChanged+=new ZoomSizeChangedHandler(OnZoomSizeChanged);
        }
        #endregion
        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
				components.Dispose();
            base.Dispose(disposing);
        }
        #endregion
        #region Component Designer generated code
        /// <summary>
        /// Builds the tab control and its pages; within this class only the main panel is added to
        /// the control, and the pages are used by AddPage for their captions.
        /// </summary>
        private void InitializeComponent()
        {
			this.view2DOptions = new System.Windows.Forms.TabControl();
			this.m_tabPageEditMask = new System.Windows.Forms.TabPage();
			this.m_tabPageOpts = new System.Windows.Forms.TabPage();
			this.m_tabPageBG = new System.Windows.Forms.TabPage();
			this.m_tabPageBGS = new System.Windows.Forms.TabPage();
			this.m_tabPageCo = new System.Windows.Forms.TabPage();
			this.m_tabPageMarkers = new System.Windows.Forms.TabPage();
			this.m_tabPageZoom = new System.Windows.Forms.TabPage();
			this.m_panelMain = new System.Windows.Forms.Panel();
			this.m_panelFor2D = new System.Windows.Forms.Panel();
			this.view2DOptions.SuspendLayout();
			this.m_panelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// view2DOptions
			// 
			this.view2DOptions.Controls.Add(this.m_tabPageEditMask);
			this.view2DOptions.Controls.Add(this.m_tabPageOpts);
			this.view2DOptions.Controls.Add(this.m_tabPageBG);
			this.view2DOptions.Controls.Add(this.m_tabPageBGS);
			this.view2DOptions.Controls.Add(this.m_tabPageCo);
			this.view2DOptions.Controls.Add(this.m_tabPageMarkers);
			this.view2DOptions.Dock = System.Windows.Forms.DockStyle.Right;
			this.view2DOptions.Location = new System.Drawing.Point(220, 0);
			this.view2DOptions.Name = "view2DOptions";
			this.view2DOptions.SelectedIndex = 0;
			this.view2DOptions.Size = new System.Drawing.Size(192, 540);
			this.view2DOptions.TabIndex = 1;
			// 
			// m_tabPageEditMask
			// 
			this.m_tabPageEditMask.Location = new System.Drawing.Point(4, 22);
			this.m_tabPageEditMask.Name = "m_tabPageEditMask";
			this.m_tabPageEditMask.Size = new System.Drawing.Size(184, 514);
			this.m_tabPageEditMask.TabIndex = 1;
			this.m_tabPageEditMask.Text = "Edit Mask";
			this.m_tabPageEditMask.Visible = false;
			// 
			// m_tabPageOpts
			// 
			this.m_tabPageOpts.Location = new System.Drawing.Point(4, 22);
			this.m_tabPageOpts.Name = "m_tabPageOpts";
			this.m_tabPageOpts.Size = new System.Drawing.Size(184, 514);
			this.m_tabPageOpts.TabIndex = 3;
			this.m_tabPageOpts.Text = "Options";
			// 
			// m_tabPageBG
			// 
			this.m_tabPageBG.Location = new System.Drawing.Point(4, 22);
			this.m_tabPageBG.Name = "m_tabPageBG";
			this.m_tabPageBG.Size = new System.Drawing.Size(184, 514);
			this.m_tabPageBG.TabIndex = 4;
			this.m_tabPageBG.Text = "Background";
			this.m_tabPageBG.Visible = false;
			// 
			// m_tabPageBGS
			// 
			this.m_tabPageBGS.Location = new System.Drawing.Point(4, 22);
			this.m_tabPageBGS.Name = "m_tabPageBG";
			this.m_tabPageBGS.Size = new System.Drawing.Size(184, 514);
			this.m_tabPageBGS.TabIndex = 4;
			this.m_tabPageBGS.Text = "Image";
			this.m_tabPageBGS.Visible = false;
			// 
			// m_tabPageCo
			// 
			this.m_tabPageCo.Location = new System.Drawing.Point(4, 22);
			this.m_tabPageCo.Name = "m_tabPageCo";
			this.m_tabPageCo.Size = new System.Drawing.Size(184, 514);
			this.m_tabPageCo.TabIndex = 5;
			this.m_tabPageCo.Text = "Composite Mask";
			// 
			// m_tabPageMarkers
			// 
			this.m_tabPageMarkers.Location = new System.Drawing.Point(4, 22);
			this.m_tabPageMarkers.Name = "m_tabPageMarkers";
			this.m_tabPageMarkers.Size = new System.Drawing.Size(184, 514);
			this.m_tabPageMarkers.TabIndex = 5;
			this.m_tabPageMarkers.Text = "Markers";
			// 
			// m_tabPageZoom
			// 
			this.m_tabPageZoom.Location = new System.Drawing.Point(4, 22);
			this.m_tabPageZoom.Name = "m_tabPageZoom";
			this.m_tabPageZoom.Size = new System.Drawing.Size(184, 514);
			this.m_tabPageZoom.TabIndex = 0;
			this.m_tabPageZoom.Text = "Navigate/Zoom";
			// 
			// m_panelMain
			// 
			this.m_panelMain.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.m_panelMain.Controls.Add(this.m_panelFor2D);
			this.m_panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_panelMain.Location = new System.Drawing.Point(0, 0);
			this.m_panelMain.Name = "m_panelMain";
			this.m_panelMain.Size = new System.Drawing.Size(416, 544);
			this.m_panelMain.TabIndex = 2;
			// 
			// m_panelFor2D
			// 
			this.m_panelFor2D.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_panelFor2D.Location = new System.Drawing.Point(0, 0);
			this.m_panelFor2D.Name = "m_panelFor2D";
			this.m_panelFor2D.Size = new System.Drawing.Size(412, 540);
			this.m_panelFor2D.TabIndex = 2;
			// 
			// uc2DView
			// 
			this.Controls.Add(this.m_panelMain);
			this.Name = "uc2DView";
			this.Size = new System.Drawing.Size(416, 544);
			this.view2DOptions.ResumeLayout(false);
			this.m_panelMain.ResumeLayout(false);
			this.ResumeLayout(false);

		}
        #endregion
        #region Masks and Stuff
        /// <summary>
        /// Reads and sets the layer through the background page; with no such page it reads as null
        /// and assignments are ignored.
        /// </summary>
        public string ActiveLayer
        {
            get 
            {
            	if (m_ucBackGround == null)
            		return null;
                return m_ucBackGround.GetActiveLayer();
            }
            set 
            { 
            	if (m_ucBackGround != null)
            		m_ucBackGround.SetActiveLayer(value);
            }
        }
        #endregion
		/// <summary>
		/// Reports the value under the mouse for the active layer, preferring the background page's
		/// choice over the content's. Outside the image or with no layer name the text is empty, so
		/// the display is cleared. The text goes to CoordinatesValues when set, otherwise to the
		/// default log window.
		/// </summary>
		public void ViewInfo(object ob, MouseEventArgs e)
		{
            if (m_mvc != null)
            {
                string info = "";
                Point pt;
                if (View.GetPoint(e.X, e.Y, out pt))
                {
                    string activegrid;
                    if (m_ucBackGround != null)
                        activegrid = m_ucBackGround.GetActiveLayer();
                    else
                        activegrid = m_mvc.ActiveBackGround;
                    if (activegrid != null && activegrid != "")
                    {
                        info = m_mvc.OnMoveInfo(View, pt, activegrid);
                    }
                }
                if (CoordinatesValues != null)
                {
                    CoordinatesValues(info);
                }
                else
                {
                    ((IProgress)LogWin.Default).SetText(info);
                }
            }
		}
        /// <summary>
        /// Only hooks a FrameTool that is currently active in the overview; other tools get no
        /// callback.
        /// </summary>
        public void SetMoveCallback()
        {
            FrameTool fr = PreView.GetActiveTool() as FrameTool;
            if (fr != null)
                fr.OnMoveFrameTool += new MoveFrameToolHandler(this.OnMove);
        }
        public TabPage CompositePage { get { return m_tabPageCo; }}
        /// <summary>
        /// Scales the frame's overview position to the view's scrollable size: frame X 20 in a 180
        /// pixel overview of an 1800 pixel wide view scrolls to X 200.
        /// </summary>
        private void OnMove(FrameTool fr)
        {
            Rectangle rect = fr.Rectangle;
            Point pt = rect.Location;
            pt.X = (int)System.Math.Round((double)(pt.X * View.AutoScrollMinSize.Width) / PreView.DrawSize.Width);
            pt.Y = (int)System.Math.Round((double)(pt.Y * View.AutoScrollMinSize.Height) / PreView.DrawSize.Height);
            // AutoScrollPosition is assigned positive offsets even though it reads back negative.
            View.AutoScrollPosition = pt;
        }
        /// <summary>
        /// Recomputes the frame after the view zoom or size changes. When the zoomed image fits the
        /// client area the frame covers the whole bitmap; otherwise it covers the visible part. A
        /// 1000 wide bitmap at zoom 2 in a 500 pixel client shows 250 bitmap pixels, which an
        /// overview zoom of 0.18 turns into a 45 pixel frame.
        /// </summary>
        public void OnZoomSizeChanged(Control ob)
        {
            FrameTool fr = PreView.GetActiveTool() as FrameTool;
            if (fr == null)
                return;
            // Invalidated before and after the change so both the old and the new frame areas
            // repaint.
            fr.Invalidate(PreView);
            MaskView view = (MaskView)ob;
            Rectangle rect = fr.Rectangle;
            int w, h, rw, rh;
            System.Drawing.Size s =View.BmpSize;
            w = (int)System.Math.Round(s.Width * view.Zoom);
            s = View.BmpSize;
            h = (int)System.Math.Round(s.Height * view.Zoom);
            rw = (w <= View.ClientSize.Width) ? View.BmpSize.Width : (int)(View.ClientSize.Width / view.Zoom);
            rh = (h <= View.ClientSize.Height) ? View.BmpSize.Height : (int)(View.ClientSize.Height / view.Zoom);
            {
                Point ap = view.AutoScrollPosition;
                // AutoScrollPosition reads negative, hence the negation: scroll -400 at view zoom
                // 2 and overview zoom 0.18 gives frame X 36.
                rect.X = (int)System.Math.Round(-ap.X * PreView.Zoom / view.Zoom);
                rect.Y = (int)System.Math.Round(-view.AutoScrollPosition.Y * PreView.Zoom / view.Zoom);
                rect.Width = (int)System.Math.Round(rw * PreView.Zoom);
                rect.Height = (int)System.Math.Round(rh * PreView.Zoom);
                fr.Rectangle = rect;
                fr.Invalidate(PreView);
                if (m_ucNavZoom != null)
                    m_ucNavZoom.Zoom = View.IZoom;
            }
        }
        /// <summary>
        /// Moves the frame when the view scrolls, scaling the negated offset by overview draw size
        /// over view scroll size; the frame size is unchanged.
        /// </summary>
        private void OnScroll(Control ob, Point pt)
        {
            FrameTool fr = PreView.GetActiveTool() as FrameTool;
            if (fr == null)
                return;
            Rectangle rect = fr.Rectangle;
            rect.X = (int)System.Math.Round((-pt.X * PreView.DrawSize.Width) / (double)View.AutoScrollMinSize.Width);
            rect.Y = (int)System.Math.Round((-pt.Y * PreView.DrawSize.Height) / (double)View.AutoScrollMinSize.Height);
            fr.Invalidate(PreView);
            fr.Rectangle = rect;
            fr.Invalidate(PreView);

        }
        public void OnMaskAdded(string snam)
        {
            m_ucMasks.OnMaskAdded(snam);
        }
        /// <summary>
        /// Fills the mask from the captured background: each bit is set where the value is nonzero
        /// and cleared where it is zero. Loops cover the mask's own NX by NY.
        /// </summary>
        public void SetAll(BitMask bm)
        {
            if (m_acbg == null)
                return;
            int x, y, p;
            for (x = 0; x < bm.NX; x++)
                for (y = 0; y < bm.NY; y++)
                {
                    p = bm.aIdx(x, y);
                    double v=m_mvc.GetValue(x, y, m_acbg);
                    if (v != 0)
                    {
                        bm[p] = true;
                    }
                    else
                        bm[p] = false;
                }
        }
        /// <summary>
        /// Clears set bits whose background value falls outside vMin to vMax inclusive: with 10 and
        /// 50, a value of 5 is cleared and 30 kept. Unset bits are never turned on.
        /// </summary>
        public void ClearByBackground(BitMask bm, int vMin, int vMax)
        {
            if (m_acbg == null)
                return;
            int x, y, p;
            for (x = 0; x < bm.NX; x++)
                for (y = 0; y < bm.NY; y++)
                {
                    p = bm.aIdx(x, y);
                    if (bm[p])
                    {
                        double v=m_mvc.GetValue(x, y, m_acbg);
                        if (vMin > v || v > vMax)
                        {
                            bm[p] = false;
                        }
                    }
                }
        }
        /// <summary>
        /// Adds the two bitmaps channel by channel and caps each at 255; 200 plus 100 red gives
        /// 255. The result is written opaque into the first bitmap, and the loop runs over the
        /// first bitmap's size.
        /// </summary>
        private void Combine2Bmp(Bitmap bmp, Bitmap bmp2)
        {
            int bw = bmp.Width;
            int bh = bmp.Height;
            for (int i = 0; i < bw; i++)
                for (int j = 0; j < bh; j++)
                {
                    System.Drawing.Color c1 = bmp.GetPixel(i, j);
                    System.Drawing.Color c2 = bmp2.GetPixel(i, j);
                    int r = c1.R + c2.R;
					if (r > 255)
						r = 255;
                    int g = c1.G + c2.G;
					if (g > 255)
						g = 255;
                    int b = c1.B + c2.B;
					if (b > 255)
						b = 255;
                    bmp.SetPixel(i, j, System.Drawing.Color.FromArgb(r, g, b));
                }

        }
		/// <summary>
		/// A non-null layer becomes the only visible active background and is shown in the view; a
		/// null layer only repaints with the current settings.
		/// </summary>
		public void OnReDrawBackground(string layer, MEDTParams pars)
		{
			if (layer != null)
			{
                m_mvc.SetVisible(m_mvc.ActiveBackGround, false);
				m_mvc.ActiveBackGround = layer;
                m_mvc.SetVisible(layer, true);
                View.SetBackground(m_mvc.BackGround);
            }
            View.Invalidate();
		}
        /// <summary>
        /// Returns twice the base-2 log of the scale that fits the background in the view, rounded:
        /// a 1000 by 500 image in a 500 by 500 client gives scale 0.5, log -1, result -2. Returns 0
        /// when content, background or a size is missing.
        /// </summary>
        private int ZoomCorrection()
        {
            if (m_mvc == null || m_mvc.BackGround == null || View == null)
                return 0;
            int w = m_mvc.BackGround.NX;
            int h = m_mvc.BackGround.NY;
            int vw = View.ClientSize.Width;
            int vh = View.ClientSize.Height;
            int rv = 0;
            if (w != 0 && h != 0 && vw != 0 && vh != 0)
            {
                double r = System.Math.Min((double)vw / w, (double)vh / h);
                rv = (int)System.Math.Round(System.Math.Log(r, 2)*2);
            }
            return rv;
        }
		#region SyncUp/Down
		/// <summary>
		/// Stores the parameters and marshals the page update to the UI thread when called from
		/// another thread.
		/// </summary>
		public virtual void SyncUp(MaskViewParams pars)
		{
			m_MVPars = pars;
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(_SyncUp));
            }
            else
                _SyncUp();
        }
        /// <summary>
        /// Pushes the stored parameters into each page that exists, then sets the navigation zoom
        /// correction from the current view and background sizes.
        /// </summary>
        public void _SyncUp() 
        {
			if (m_ucBackGround != null)
				m_ucBackGround.SyncUp(m_MVPars);
			if (m_ucBackGroundS != null)
				m_ucBackGroundS.SyncUp(m_MVPars);
			if (m_ucMeOptions != null)
				m_ucMeOptions.SyncUp(m_MVPars.Options);
			if (m_ucNavZoom != null)
				m_ucNavZoom.SyncUp(m_MVPars.NavZoom);
			if (m_ucMasks != null)
				m_ucMasks.SyncUp(m_MVPars);
            m_ucNavZoom.ZCorr = ZoomCorrection();
        }
		public void SyncDown(MaskViewParams pars)
        {
			SyncDown(pars, false);
		}
		/// <summary>
		/// Collects page settings into pars and stores the tab control width as the split position.
		/// The full background page writes back only when bWBack is true; the simple background
		/// page always does.
		/// </summary>
		public virtual void SyncDown(MaskViewParams pars, bool bWBack)
		{
			pars.FMaskView.SplitPosition=(ushort)view2DOptions.Width;
			if (m_ucBackGround != null)
			{
				if (bWBack)
					m_ucBackGround.SyncDown(pars);
			}
			if (m_ucBackGroundS != null)
				m_ucBackGroundS.SyncDown(pars);
			if (m_ucMeOptions != null)
				m_ucMeOptions.SyncDown(pars.Options);
			if (m_ucNavZoom != null)
				m_ucNavZoom.SyncDown(pars.NavZoom);
			if (m_ucMasks != null)
				m_ucMasks.SyncDown(pars);
		}
		#endregion
		#region SyncToolsSetup
		/// <summary>
		/// Applies the option page's pen and eraser sizes, circle mode and grid to the view; a grid
		/// size of 0 hides the grid.
		/// </summary>
		public void OnToolsSettings()
		{
			if (View == null)
				return;
			PenTool tl = (PenTool)View.GetTool("pen");
			if (tl != null)
			{
				tl.m_sz=Params.Options.PenSize; 
				tl.DrawCircle=Params.Options.DrawCircle;
			}
			tl = (PenTool)View.GetTool("erase");
			if (tl != null)
			{
				tl.m_sz=Params.Options.EraseSize; 
				tl.DrawCircle=Params.Options.DrawCircle;
			}
			if (Params.Options.ShowGrid)
				View.Grid=Params.Options.GridSize; 
			else
				View.Grid=0;
		}
		#endregion
		#region ZoomWindow
        /// <summary>
        /// Only a tool registered under the name that is a GripTool gets the action.
        /// </summary>
        public void SetGripHandler(string name, EventHandler h)
        {
            GripTool tl = View.GetTool(name) as GripTool;
            if (tl != null)
                tl.Action = h;
        }
        /// <summary>
        /// Keeps the checkbox that toggles box zoom and applies its state.
        /// </summary>
        private void m_ucNavZoom_OnWZoom(object v)
        {
            m_ZW = (CheckBox)v;
            PickClicked();
        }
        /// <summary>
        /// Tool active before box zoom started, restored when it is turned off.
        /// </summary>
        Tool m_lastTool = null;
        /// <summary>
        /// While the checkbox is on, the box tool under the name "__ZW__" is created once and made
        /// active after remembering the current tool; turning it off removes that tool and
        /// reactivates the remembered one.
        /// </summary>
        private void PickClicked()
        {
            if (m_maskView != null)
            {
                bool bw = m_ZW.Checked;
                if (bw)
                {
                    m_lastTool=m_maskView.GetActiveTool();
                    BoxTool btl = m_maskView.GetTool("__ZW__") as BoxTool;
                    if (btl == null)
                    {
                        btl = new BoxTool(false);
                        btl.OnDragEnd += new DragStopHandler(_tool_OnDragEnd);
                        btl.OnZoom(m_maskView, m_maskView.Zoom);
                        m_maskView.AddTool("__ZW__", btl);
                    }
                    m_maskView.SetActiveTool(btl);
                }
                else
                {
                    BoxTool btl = m_maskView.GetTool("__ZW__") as BoxTool;
                    if (btl != null) 
                        m_maskView.RemoveTool("__ZW__");
                    m_maskView.SetActiveTool(m_lastTool);
                }
            }
        }
        /// <summary>
        /// Zooms so the dragged box fills the parent: a 200 by 100 box in an 800 by 600 parent
        /// gives ratios 4 and 6, and the smaller, 4, is used so the whole box fits. Boxes under one
        /// pixel wide or high are ignored.
        /// </summary>
        private void _tool_OnDragEnd(MaskView obj, object tool)
        {
            Control p=obj.Parent;
            BoxTool btl = tool as BoxTool;
            Rectangle rc = btl.Rect;
            double z = obj.Zoom;
            int w = rc.Width;
            int h = rc.Height;
            if (w < 1 || h < 1)
                return;
            int ww = p.Width;
            int wh = p.Height;
            double kw = ((double)ww) / ((double)w);
            double kh = ((double)wh) / ((double)h);
            bool bw = (kw < kh);
            double kz = (bw) ? kw : kh;
            obj.Zoom = kz;
            // Lets pending messages run so the new zoom takes effect, and the zoom is read back
            // rather than reusing the computed value before scrolling to the box corner.
            Application.DoEvents();
			kz=obj.Zoom;
			obj.AutoScrollPosition=new Point((int)(rc.X * kz), (int)(rc.Y * kz));
        }
        #endregion
        /// <summary>
        /// Steps the colour scale maximum of the background entry named by BgLayer by 500.
        /// Decreasing stops at 600, then jumps to 100 and stops: 1200, 700, 200, 100. Increasing
        /// runs up to 15500, then jumps to 20000 and stops. At a limit nothing else happens.
        /// </summary>
        private void BrightnessChanged(bool pls)
        {
            if (View == null)
            {
                return;
            }
            if (View.Background == null)
            {
                return;
            }
            string nam = Params.Backgrounds.BgLayer;
            foreach (MaskViewParamsBackgroundsBackground bg in Params.Backgrounds.Background)
            {
                if (bg.BedName == nam)
                {
                    if (pls)
                    {
                        if (bg.MaxValue >= 600)
                            bg.MaxValue -= 500;
                        else if (bg.MaxValue > 100)
                            bg.MaxValue = 100;
                        else
                            break;
                    }
                    else
                    {
                        if (bg.MaxValue <= 15000)
                            bg.MaxValue += 500;
                        else if (bg.MaxValue < 20000)
                            bg.MaxValue = 20000;
                        else
                            break;
                    }
                    // Pushes the new value to the pages, then rebuilds the colour converter from
                    // the entry's range, colours, saturation and period and redraws the
                    // background.
                    SyncUp(Params);
                    m_pars.MaxValue = bg.MaxValue;
                    m_pars.MinValue = bg.MinValue;
                    m_pars.MinColor = Color.FromArgb(bg.MinColor);
                    m_pars.MaxColor = Color.FromArgb(bg.MaxColor);
                    m_pars.saturate = bg.Saturate;
                    m_pars.period = bg.Periodic;
                    m_mvc.SetColor(m_mvc.ActiveBackGround, m_pars.GetColorConvertor());
                    View.SetBackground(m_mvc.BackGround);
                    View.Invalidate();
                    if (OnBrightness != null)
                    {
                        OnBrightness(pls);
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Checkbox from the navigation page whose state PickClicked reads.
        /// </summary>
        private CheckBox m_ZW=null;
	}
}

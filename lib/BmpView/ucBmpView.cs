/*
 * Shows a two-dimensional grid of short intensity values as a zoomable bitmap, with a bird's-eye
 * navigator beside it. ucBmpView puts a MainBmpViewControl in its panel and hosts a ucNavZoom in a
 * tool window docked on the right. Content comes in through SetContent, or through _CreateBmp
 * followed by SetScanLine calls and PRefresh. It is turned into a bitmap by the brightness
 * corrector and shown in both views. Zoom steps from the navigator reach MainView.Zoom through
 * OnZoom, and the main view's scroll and zoom-size events move the bird's-eye frame. Dragging that
 * frame scrolls the main view back through OnMove.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using melvania.lib.Winc;

namespace BmpView
{
	public class ucBmpView : System.Windows.Forms.UserControl
	{
        public BrightnessChangedHandler OnBrightness = null;

		/// <summary>
		/// Tool window that holds the navigator page; it is created before InitControls so that
		/// AddPage has somewhere to put the navigator.
		/// </summary>
		private ToolsWindow m_manager = null;
		private System.Windows.Forms.TabControl view2DOptions;
		public static System.Type GetMyType() { return typeof(ucBmpView); }
		private System.Windows.Forms.Panel m_panelMain;
		private MainBmpViewControl m_bmpView = null;
		private System.Windows.Forms.Panel m_panelFor2D;
		private System.Windows.Forms.TabPage m_tabPageZoom;
		private ucNavZoom m_ucNavZoom = null;
		/// <summary>
		/// First index is the scan-line number passed to SetScanLine, second runs along the line;
		/// it stays null until SetContent, and ViewInfo does nothing while it is null.
		/// </summary>
		private short[,] m_IntensityMap = null;
		/// <summary>
		/// InitTools reads this flag when content is set, so it only affects which region tool is
		/// used if it is set before SetContent.
		/// </summary>
		public bool RegionSelectDrag { set { m_bmpView.RegionSelectDrag = value; } }
		/// <summary>
		/// Leaves m_IntensityMap alone; SetContent replaces the map straight after calling this.
		/// </summary>
		public void Clear()
		{
			m_ucNavZoom.Clear();
			MainView.Pts.Clear();
			MainView.m_Pixels = null;
		}
		public MainBmpViewControl MainView { get {return m_bmpView;} }
        public BirdsEyeViewBitmap BirdsEyeView { get { return m_ucNavZoom.m_BirdsEyeView; } }
		#region Init Window Handler Methods

		/// <summary>
		/// Navigator zoom is set to 5 before OnZoom is subscribed, so that first change only
		/// updates the label, and InitView then resets the main view to zoom 1.0.
		/// </summary>
		private void InitControls()
		{
			if (m_ucNavZoom != null)
                m_tabPageZoom.Controls.Remove(m_ucNavZoom);
			m_ucNavZoom = new ucNavZoom();
			m_tabPageZoom.Controls.Add(m_ucNavZoom);
            m_ucNavZoom.Zoom = 5;
			InitView();
			m_ucNavZoom.OnZoom += new BitmapZoomHandler(OnZoom);
			m_ucNavZoom.Dock = System.Windows.Forms.DockStyle.Fill;
		}

		/// <summary>
		/// The tab page supplies only its caption, which becomes the control's Name and Text before
		/// the control is handed to the tool window.
		/// </summary>
		private void AddPage(System.Windows.Forms.TabPage tp, System.Windows.Forms.Control ctrl)
		{
			ctrl.Name = ctrl.Text = tp.Text;
			m_manager.AddToolWindow(ctrl);
		}

		/// <summary>
		/// Same setup as the constructor, except it skips SzTools, the MouseUp and brightness
		/// hooks, and it accepts a null toolbar panel.
		/// </summary>
		private void FirstInit(ToolStripPanel reb)
		{
			InitializeComponent();
			m_manager = new ToolsWindow();
			m_manager.Width = 100;
			m_manager.Dock = DockStyle.Right;
			InitControls();
			
			view2DOptions.Dock = DockStyle.Right;
			if (reb!=null)
				MainView.AddZoomToolbar(reb);

			AddPage(m_tabPageZoom, m_ucNavZoom);
			this.ContextMenu = m_menu;
			m_menu.Popup += new EventHandler(OnMenuPopupEventHandler);

			Splitter splitter = new Splitter();
			splitter.Dock = DockStyle.Right;
			this.Controls.Add(splitter);
			this.Controls.Add(m_manager);
			m_manager.FlipState();
		}
		#endregion
		#region ContextMenu

		/// <summary>
		/// Toolbar size passed to MainView.SzTools; the constructor overwrites this default.
		/// </summary>
		private int m_szTools = 16;
		/// <summary>
		/// Filled by CreateMenu with the image point under the cursor when the menu opens.
		/// </summary>
		private Point m_menupt = Point.Empty;
		private ContextMenu m_menu = new ContextMenu();
		#endregion
		#region Constructor
		/// <summary>
		/// InitControls must run before any MainView use, because that is where the main view is
		/// created.
		/// </summary>
		public ucBmpView(ToolStripPanel reb, int sz)
		{
			m_szTools = sz;
			InitializeComponent();
			m_manager = new ToolsWindow();
			m_manager.Dock = DockStyle.Right;
			int w = 100;
			m_manager.Width = w;
			InitControls();
			MainView.SzTools = m_szTools;
			MainView.AddZoomToolbar(reb);
			MainView.MouseUp += new MouseEventHandler(View_MouseUp);
			view2DOptions.Dock = System.Windows.Forms.DockStyle.Right;


			AddPage(m_tabPageZoom, m_ucNavZoom);
			this.ContextMenu = m_menu;
			m_menu.Popup += new EventHandler(OnMenuPopupEventHandler);

			Splitter splitter = new Splitter();
			splitter.Dock = DockStyle.Right;
			this.Controls.Add(splitter);
			this.Controls.Add(m_manager);
			m_manager.FlipState();

            MainView.OnBrightness = new BrightnessChangedHandler(BrightnessChanged);
		}
		#endregion

		#region InitPanControl
		/// <summary>
		/// Only a RegionsTool takes points, given in the view's client coordinates; with any other
		/// active tool the click is ignored.
		/// </summary>
		private void View_MouseUp(object sender, MouseEventArgs e)
		{
			RegionsTool tool = MainView.GetActiveTool() as RegionsTool;
			if (tool == null) return;
			tool.AddPoint(MainView, new Point(e.X, e.Y));

		}
		#endregion
		#region ContextMenu
		/// <summary>
		/// Rebuilt on every popup; the only item appears when no tool is active and regions exist,
		/// for example three points give "Clear 3 regions", otherwise the menu is empty.
		/// </summary>
		private void CreateMenu()
		{

			Point pt = PointToClient(System.Windows.Forms.Cursor.Position);
			MainView.GetPoint(pt.X, pt.Y, out m_menupt);

			m_menu.MenuItems.Clear();
			if (MainView.GetActiveTool()== null && MainView.Pts.Count > 0)
			{
				string x = "Clear " + MainView.Pts.Count.ToString() + " regions";
				MenuItem click = new MenuItem(x, new System.EventHandler(this.OnContextMenuHandler));
				m_menu.MenuItems.Add(click);
			}

			
		}
		protected void OnMenuPopupEventHandler(object sender, EventArgs e)
		{
			CreateMenu();
		}
		/// <summary>
		/// Drops every region point and repaints so the outlines disappear.
		/// </summary>
		protected void OnContextMenuHandler(object sender, EventArgs e)
		{
			MainView.Pts.Clear();
			MainView.Invalidate();
		}
		#endregion

		public ViewContextMenuHandler OnContextMenu = null;
		public CoordinatesValuesHandler CoordinatesValues = null;

		private void OnZoom(double v)
		{
			MainView.Zoom = v;
		}

		/// <summary>
		/// Runs from InitControls and again on every SetContent, so it reuses an existing view
		/// instead of creating a new one, and always resets zoom to 1.0.
		/// </summary>
		private void InitView()
		{
			if (m_bmpView == null)
			{
				m_bmpView = new MainBmpViewControl();
			}
			m_bmpView.AutoScroll = true;

			m_bmpView.Dock = System.Windows.Forms.DockStyle.Fill;
			
			m_bmpView.Name = "MainView";
			m_bmpView.TabIndex = 0;

			m_bmpView.Zoom = 1.0;
			m_bmpView.Visible = true;
			m_bmpView.BackColor = System.Drawing.Color.Green;

			m_panelFor2D.Controls.Add(m_bmpView);
			
			MainView._OnScroll += new ScrollHandler(OnScroll);
			MainView.OnZoomSizeChanged += new ZoomSizeChangedHandler(OnZoomSizeChanged);
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.view2DOptions = new System.Windows.Forms.TabControl();
			this.m_tabPageZoom = new System.Windows.Forms.TabPage();
			this.m_panelMain = new System.Windows.Forms.Panel();
			this.m_panelFor2D = new System.Windows.Forms.Panel();
			this.view2DOptions.SuspendLayout();
			this.m_panelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// view2DOptions
			// 
			this.view2DOptions.Dock = System.Windows.Forms.DockStyle.Right;
			this.view2DOptions.Location = new System.Drawing.Point(220, 0);
			this.view2DOptions.Name = "view2DOptions";
			this.view2DOptions.SelectedIndex = 0;
			this.view2DOptions.Size = new System.Drawing.Size(192, 540);
			this.view2DOptions.TabIndex = 1;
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
		
		/// <summary>
		/// SetContent replaces this with a fresh GammaCorrector, so brightness steps do not carry
		/// over to new content.
		/// </summary>
		public IBrightnessCorrector m_BrightnessCorrector = null;
		
		/// <summary>
		/// Fills every cell with -1, so cells no scan line has written stay -1; for example 3 by 2
		/// gives six -1 cells. SetScanLine depends on the delegate created at the end.
		/// </summary>
		public void _CreateBmp(int _nx, int _ny)
		{
            short[,] maximgc = new short[_nx, _ny];
            for (int i = 0; i < _nx; i++)
                for (int j = 0; j < _ny; j++)
                    maximgc[i, j] = -1;
            SetContent(maximgc);
			_setScanLineDelegate = new SetScanLineDelegate(SetScanLineInUI);
		}

        delegate
		void SetScanLineDelegate(int ptr, short [] line);
		SetScanLineDelegate _setScanLineDelegate = null;
        
        /// <summary>
        /// Marshals to the UI thread with a synchronous Invoke, and any exception, such as a null
        /// map or a short line, is discarded. Nothing is repainted until PRefresh.
        /// </summary>
        public void SetScanLine(int ptr, short[] line)
		{
			try
			{
				if (InvokeRequired)
					Invoke(_setScanLineDelegate, new object [] {ptr, line});
				else
					SetScanLineInUI(ptr, line);
			}
			catch
			{
			}
		}
		/// <summary>
		/// Writes only samples greater than zero, so zero or negative values keep the previous
		/// cell; with _ny 3, the line {0,7,-3} sets only index 1. The line needs at least _ny
		/// entries.
		/// </summary>
		public void SetScanLineInUI(int ptr, short[] line)
		{
			int _nx = m_IntensityMap.GetLength(0);
			int _ny = m_IntensityMap.GetLength(1);
			if (line != null && ptr >= 0 && ptr < _nx)
			{
				for (int i = 0; i < _ny; i++)
				{
					if (line[i] > 0)
						m_IntensityMap[ptr, i] = line[i];
				}
			}
		}
		/// <summary>
		/// Rebuilds the view, navigator, bitmaps and tools for the new map. A null map stops after
		/// InitView, leaving an empty view.
		/// </summary>
		public void SetContent(short[,] mvc)
		{
			try
			{
				Rectangle rcFrm = Rectangle.Empty;

				// Read before Clear and the swap, because the old frame position can only be taken
				// from the old bird's-eye view.
				bool valid = (m_IntensityMap != null);
				if (valid)
					rcFrm = BirdsEyeView.GetCurrentRectangle();

				Clear();


				m_IntensityMap = mvc;
                m_BrightnessCorrector = new GammaCorrector();

                // InitView changes child controls, so a call from a worker thread is marshalled to
                // the UI thread.
                if (this.InvokeRequired)
                    Invoke (new System.Action (InitView));
                else
				    InitView();

				if (m_IntensityMap == null)
					return;
				
				// Replaces the bird's-eye control, so every BirdsEyeView access from here on
				// reaches the new instance.
				m_ucNavZoom.InitBirdsEyeView();

                System.Drawing.Bitmap bmp = MainView.BitmapFromIntensity (m_IntensityMap, m_BrightnessCorrector, true);
                if (bmp != null)
                {
                    MainView.SetBackground(bmp);
                    BirdsEyeView.InitBirdsEyeBitmap (bmp.Width, bmp.Height, MainView.ClientSize.Width, MainView.ClientSize.Height);
                }
				

				InitTools();
                if (bmp != null)
                    BirdsEyeView.SetBackground (bmp);
				BirdsEyeView.UpdateBitmap();
				BirdsEyeView.SetMoveCallback(new MoveFrameToolHandler(OnMove));
				MainView.MouseMove += new MouseEventHandler(ViewInfo);

                m_ucNavZoom.ZoomChanged();
                
				// Keeps the old frame's position but takes the new frame's size, so the user stays
				// at the same place after reloading.
				if (valid)
				{
					Rectangle rc = BirdsEyeView.GetCurrentRectangle();
					rcFrm.Width = rc.Width;
					rcFrm.Height = rc.Height;
					BirdsEyeView.SetCurrentRectangle(rcFrm);
				}
				OnToolsSettings();
				OnReDrawBackground();
			}
			catch
			{
				// The half-set content is dropped, so the next one starts afresh, and the caller
				// is told.
				m_IntensityMap = null;
				throw;
			}
		}
		/// <summary>
		/// Tools are registered by name, and the region tool is picked from RegionSelectDrag at
		/// this moment.
		/// </summary>
		private void InitTools()
		{
			BoxTool tool;
			tool = new ZoomWindowTool(false);
			MainView.AddTool("zoom window", tool);
			MainView.AddTool("scroll", new ScrollTool());
			if (!MainView.RegionSelectDrag)
                tool = new RegionsTool(false);
            else
                tool = new RegionsDragTool(false);
			MainView.AddTool ("regions", tool);
		}
		public void ViewInfo(object ob, MouseEventArgs e)
		{
			if (m_IntensityMap == null) return;

			string pointInfo = "";
			Point pt;
			MainView.GetPoint(e.X, e.Y, out pt);
			
			if (CoordinatesValues != null) CoordinatesValues(pointInfo);
		}
		/// <summary>
		/// Scales the frame's position from bird's-eye drawing size to the main view's scrollable
		/// size: x 50, draw width 200, scroll width 1600 gives 400.
		/// </summary>
		private void OnMove(FrameTool fr)
		{
			Rectangle rc = fr.Rectangle;
			Size cs = MainView.AutoScrollMinSize;
			Size bs = BirdsEyeView.DrawSize;
			int x = rc.Location.X;
			int y = rc.Location.Y;


			x = (int)System.Math.Round((x * (double)cs.Width)/bs.Width);
			y = (int)System.Math.Round((y * (double)cs.Height)/bs.Height);

			MainView.AutoScrollPosition = new Point(x, y);
		}
		/// <summary>
		/// Frame size is the visible part of the image times the bird's-eye zoom. Bitmap 1000 wide,
		/// zoom 2 and client 800 give 2000 &gt; 800, so 400 image pixels, and at bird's-eye zoom
		/// 0.2 that is 80. Scroll X -600 gives 600*0.2/2 = 60.
		/// </summary>
		public void OnZoomSizeChanged(Control ob)
		{
			FrameTool tool = BirdsEyeView.GetFrameTool();
			if (tool == null)
				return;
			tool.Invalidate(BirdsEyeView);
			BmpViewControl v = (BmpViewControl)ob;
			Rectangle rc = tool.Rectangle;

			int wnew = (int)System.Math.Round(MainView.BmpSize.Width*v.Zoom);
			int hnew = (int)System.Math.Round(MainView.BmpSize.Height*v.Zoom);
			int wn = (wnew <= MainView.ClientSize.Width) ? MainView.BmpSize.Width : (int)(MainView.ClientSize.Width/v.Zoom);
			int hn = (hnew <= MainView.ClientSize.Height)? MainView.BmpSize.Height: (int)(MainView.ClientSize.Height/v.Zoom);
			rc.X = (int) System.Math.Round(-(v.AutoScrollPosition.X)*BirdsEyeView.Zoom/v.Zoom);
			rc.Y = (int) System.Math.Round(-(v.AutoScrollPosition.Y)*BirdsEyeView.Zoom/v.Zoom);
			rc.Width = (int) System.Math.Round(wn * BirdsEyeView.Zoom);
			rc.Height = (int) System.Math.Round(hn * BirdsEyeView.Zoom);
			tool.Rectangle = rc;

			// Invalidating before and after the change erases the old frame and draws the new one.
			tool.Invalidate(BirdsEyeView);

			// The navigator re-raises OnZoom only when this value differs, and its setter's
			// equality check stops the round trip once both sides agree.
			if (m_ucNavZoom != null)
				m_ucNavZoom.Zoom = MainView.IZoom;
		}
		/// <summary>
		/// Inverse of OnMove; scroll positions read back negative, so pt.X -400 with draw width 200
		/// and scroll width 1600 gives frame x 50.
		/// </summary>
		private void OnScroll(Control ob, Point pt)
		{
			FrameTool tool = BirdsEyeView.GetFrameTool();
			if (tool == null)
				return;
			Rectangle rc = tool.Rectangle;
			rc.X = (int) System.Math.Round((-pt.X * BirdsEyeView.DrawSize.Width)/(double)MainView.AutoScrollMinSize.Width);
			rc.Y = (int) System.Math.Round((-pt.Y * 
				                BirdsEyeView.DrawSize.Height)/
				               (double)MainView.AutoScrollMinSize.Height);

			tool.Invalidate(BirdsEyeView);
			tool.Rectangle = rc;
			tool.Invalidate(BirdsEyeView);
		}
		public void OnReDrawBackground()
		{
			MainView.Invalidate();
		}
		/// <summary>
		/// Fits the dragged box into the parent using the smaller ratio: parent 800x600 and box
		/// 200x100 give 4 and 6, so zoom 4. Boxes under one pixel are ignored.
		/// </summary>
		private void _tool_OnDragEnd(BmpViewControl obj, object tool)
		{
			System.Windows.Forms.Control vc = obj.Parent;
			BoxTool btool =tool as BoxTool;
			Rectangle rc = btool.Rect;
			double wdth = rc.Width;
			double hght = rc.Height;

			if (wdth < 1 || hght < 1)
				return;
			int wzoom = vc.Width ; int hzoom = vc.Height;
			double rw = wdth ;
			double rx = wzoom/rw;
			double ry = hzoom/hght;
			bool xLsY = rx < ry;
			double Z =  xLsY?rx:ry;
			obj.Zoom = Z;
			// Lets the view apply the zoom; it is read back afterwards because the view may adjust
			// it before the scroll offset is scaled.
			Application.DoEvents();
			Z = obj.Zoom;
			obj.AutoScrollPosition = new Point((int)(rc.X * Z), (int)(rc.Y * Z));
		}


		public void OnToolsSettings()
		{
		}
		/// <summary>
		/// Nothing happens until a background exists. A true result from the corrector returns
		/// without rebuilding; only false regenerates the bitmaps.
		/// </summary>
		private void BrightnessChanged (bool pls)
		{
			// ATT: Regenerate Bitmaps
			if (MainView == null || MainView.Background == null) return;
			lock (this)
			{
				bool ok = m_BrightnessCorrector.BrighnessLevelAdjust (pls);
				if (ok) return;
                RegenerateBitmap();
			}
		}

        /// <summary>
        /// Rebuilds from the stored map with the current corrector; the bird's-eye view is updated
        /// only if it already has a background.
        /// </summary>
        void RegenerateBitmap()
        {
            System.Drawing.Bitmap bmp = MainView.BitmapFromIntensity(m_IntensityMap, m_BrightnessCorrector, false);
            MainView.SetBackground(bmp);
            MainView.Invalidate();

            if (BirdsEyeView != null && BirdsEyeView.Background != null)
            {
                BirdsEyeView.SetBackground(bmp);
                BirdsEyeView.Invalidate();
            }
        }
        public void _PRefresh()
        {
            RegenerateBitmap();
            MainView.PRefresh();
        }
        /// <summary>
        /// Uses an asynchronous BeginInvoke, unlike SetScanLine, so a worker thread can request a
        /// redraw after feeding lines without waiting for it.
        /// </summary>
        public void PRefresh()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new System.Action(_PRefresh));
                return;
            }
            _PRefresh();
        }
    }

	/// <summary>
	/// Holds an integer zoom step, which BmpViewControl.ZoomToDouble turns into the factor sent to
	/// subscribers.
	/// </summary>
	public class ucNavZoom : System.Windows.Forms.UserControl
	{
		private BitmapZoomHandler hv;
		public event BitmapZoomHandler OnZoom
		{
			add { hv += value; }
			remove { hv -= value; }
		}

		private int m_zoom = 1;
		public int Zoom
		{
			// The setter notifies only on change, while the buttons change m_zoom directly and
			// always notify.
			set { if (m_zoom != value) { m_zoom = value; ZoomChanged();      } }
			get { return m_zoom;                                                   }
		}

		#region Constructor
        public ucNavZoom()
		{
			InitializeComponent();
            InitBirdsEyeView();
		}
		private System.Windows.Forms.Label label1;
        public BirdsEyeViewBitmap m_BirdsEyeView = null;
        System.Windows.Forms.Button m_btnLT;
        System.Windows.Forms.Button m_btnGT;
        System.Windows.Forms.Label label2;
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Disposes the previous control, so references obtained earlier through
        /// ucBmpView.BirdsEyeView must be fetched again.
        /// </summary>
        public void InitBirdsEyeView()
        {
            if (m_BirdsEyeView != null)
            {
                this.Controls.Remove(m_BirdsEyeView);
                m_BirdsEyeView.Dispose();
            }

            m_BirdsEyeView = new BirdsEyeViewBitmap();
            m_BirdsEyeView.AutoScroll = true;
            m_BirdsEyeView.Location = new System.Drawing.Point(8, 8);
            m_BirdsEyeView.Name = "m_BirdsEyeView";
            m_BirdsEyeView.Size = new System.Drawing.Size(200, 200);
            m_BirdsEyeView.TabIndex = 3;

            this.Controls.Add(m_BirdsEyeView);
        }
		#endregion

		#region Dispose
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.m_btnGT = new System.Windows.Forms.Button();
			this.m_btnLT = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label1.Location = new System.Drawing.Point(3, 239);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(210, 23);
			this.label1.TabIndex = 4;
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(64, 224);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(96, 23);
			this.label2.TabIndex = 4;
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// m_btnGT
			// 
			this.m_btnGT.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnGT.BackgroundImage = global::norlania.valsato.resources.Images.zoomin_21x21;
			this.m_btnGT.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.m_btnGT.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.m_btnGT.Location = new System.Drawing.Point(165, 272);
			this.m_btnGT.Name = "m_btnGT";
			this.m_btnGT.Size = new System.Drawing.Size(48, 48);
			this.m_btnGT.TabIndex = 6;
			this.m_btnGT.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
			this.m_btnGT.Click += new System.EventHandler(this.m_btnGT_Click);
			// 
			// m_btnLT
			// 
			this.m_btnLT.BackgroundImage = global::norlania.valsato.resources.Images.zoomout_21x21;
			this.m_btnLT.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.m_btnLT.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.m_btnLT.Location = new System.Drawing.Point(3, 271);
			this.m_btnLT.Name = "m_btnLT";
			this.m_btnLT.Size = new System.Drawing.Size(48, 48);
			this.m_btnLT.TabIndex = 5;
			this.m_btnLT.Click += new System.EventHandler(this.m_btnLT_Click);
			// 
			// ucNavZoom
			// 
			this.Controls.Add(this.m_btnGT);
			this.Controls.Add(this.m_btnLT);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Name = "ucNavZoom";
			this.Size = new System.Drawing.Size(216, 323);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Notifies subscribers first, then shows the factor with two decimals, for example "Zoom =
		/// 1.50".
		/// </summary>
		public void ZoomChanged()
		{
			int val = m_zoom;
			double z =  BmpViewControl.ZoomToDouble(val);
			if (hv != null)
				hv(z);
			label1.Text = String.Format("Zoom = {0:0.00}", z);
		}
		public void Clear()
		{
			if (m_BirdsEyeView != null)
				m_BirdsEyeView.Clear();
		}

		#region ZoomButtons

		private void m_btnLT_Click(object sender, System.EventArgs e)
		{
			m_zoom--; ZoomChanged();
		}

		private void m_btnGT_Click(object sender, System.EventArgs e)
		{
			m_zoom++; ZoomChanged();
		}

		#endregion

	}
}

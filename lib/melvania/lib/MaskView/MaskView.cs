/*
 * Draws a bit mask over a zoomable background image and sends mouse input to one active tool at a
 * time, kept in m_tools under a lower-cased name. Mouse down, move, up and lost capture go to the
 * active tool as drag start, move and stop, so an inactive tool sees no input. Painting runs mask,
 * then grid, then tools, each limited to the image pixels inside the clip bounds at the current
 * scroll and zoom. Every mask read flips the row as NY-1-y, because picture row 0 is the top. Undo
 * works only after an EdtCmdQ has attached itself through CmdQ; until then CanUndo is false.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using melvania.lib.GUIInterfaces;
using melvania.lib.Layers;
using norlania.lib.math.geom;

namespace melvania.lib.MaskView
{
	/// <summary>
	/// The zoomable, scrollable picture of the mask editor: the background image (IRGB) with the
	/// edited mask (Edt) drawn over it in ActiveColor, a grid, and the tools (pen, erase, box, fill,
	/// lasso, grip, scroll, zoom window) that change the mask or mark points. Mask row 0 is
	/// the bottom of the picture. Zoom, scrolling and drawing come from BmpView.BmpViewControl.
	/// </summary>
	public class MaskView : BmpView.BmpViewControl, IUndo
	{
		public new event ScrollHandler _OnScroll;
		public new event ZoomSizeChangedHandler OnZoomSizeChanged;
		public new BrightnessChangedHandler OnBrightness;

		public string ActiveLayer;
		public bool ActiveLayerVisible = true;
		public Color ActiveColor;
		/// <summary>
		/// Indexed [x, row], where row 0 is the bottom of the picture; while it is null, nothing is
		/// drawn and GetColor returns Color.Empty.
		/// </summary>
		public BitMask Edt;
		public int Grid;
		public Color GridColor;
		public ToolStrip PaintBar;

		private Tool m_actTool;
		private ToolStrip m_toolbarZoom;
		private EdtCmdQ m_cmdQ;

		public MaskView()
		{
			// The base events are forwarded to the events declared here, which hide them; without
			// this, subscribers to MaskView's events would never be called.
			base._OnScroll += delegate(Control c, Point pt) { if (_OnScroll != null) _OnScroll(c, pt); };
			base.OnZoomSizeChanged += delegate(Control c) { if (OnZoomSizeChanged != null) OnZoomSizeChanged(c); };
			AddTool("pen", new PenTool(1, false));
			AddTool("erase", new PenTool(1, true));
			AddTool("box", new BoxTool());
			AddTool("fill", new FillTool());
			AddTool("lasso", new LassoTool(false));
			AddTool("scanner to point", new GripTool());
			AddTool("scroll", new ScrollTool());
			ZoomWindowTool zw = new ZoomWindowTool(false);
			zw.OnDragEnd += new DragStopHandler(ZoomToBox);
			AddTool("zoom window", zw);
		}

		public void SetBackground(IRGB rgb)
		{
			SetBackground(rgb == null ? null : rgb.GetImage());
			UpdateBitmap();
		}

		/// <summary>
		/// The mask value at an image point, shown in the active colour (empty where it is clear).
		/// </summary>
		public Color GetColor(int x, int y)
		{
			// y is a picture row counted from the top, so it is flipped into a mask row: with
			// NY=100, y=0 reads mask row 99.
			if (Edt == null || !Edt[x, Edt.NY - 1 - y])
				return Color.Empty;
			return ActiveColor;
		}

		#region Tools
		public void AddTool(string name, Tool t)
		{
			name = name.ToLower();
			// When a tool replaces the active one under the same name, the new tool becomes active
			// and the old one gets SetActive(false) first.
			bool act = m_tools.Contains(name) && m_actTool == m_tools[name];
			m_tools[name] = t;
			if (act)
				SetActiveTool(t);
			t.Invalidate(this);
		}

		public void RemoveTool(string name)
		{
			Tool t = GetTool(name);
			if (t == null)
				return;
			if (t == m_actTool)
				SetActiveTool(null);
			// The tool is removed only after it has been deactivated, so it can still restore the
			// cursor it replaced.
			m_tools.Remove(name.ToLower());
		}

		public Tool GetTool(string name)
		{
			// Names are lower-cased here as in AddTool, so a lookup ignores case.
			return name == null ? null : m_tools[name.ToLower()] as Tool;
		}

		/// <summary>
		/// The view's tools of a type (or derived from it).
		/// </summary>
		public ArrayList Tools(Type tp)
		{
			ArrayList res = new ArrayList();
			foreach (Tool t in m_tools.Values)
				if (tp.IsInstanceOfType(t))
					res.Add(t);
			return res;
		}

		public Tool GetActiveTool()
		{
			return m_actTool;
		}

		/// <summary>
		/// Makes the tool, given as itself or by name, the one the mouse works with; null leaves none.
		/// </summary>
		public void SetActiveTool(object tool)
		{
			string name = tool as string;
			// the paint bar's tool may be shown under another name
			if (name == "compute gane")
				name = "scanner to point";
			Tool t = name != null ? GetTool(name) : (Tool)tool;
			// The old tool is deactivated before the new one is activated. A tool such as BoxTool
			// saves the current cursor on activation, so this order lets it save the restored
			// cursor, not the previous tool's.
			if (m_actTool != null)
				m_actTool.SetActive(this, false);
			m_actTool = t;
			if (m_actTool != null)
				m_actTool.SetActive(this, true);
		}

		public override void Clear()
		{
			base.Clear();
			// Deactivating the tool before Edt is dropped gives back the cursor the tool had
			// replaced.
			SetActiveTool(null);
			Edt = null;
		}

		protected override void PoolToolsOnZoom()
		{
			foreach (Tool t in m_tools.Values)
				t.OnZoom(this, m_zoom);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (m_actTool != null)
				m_actTool.OnDragStart(this, e);
			Focus();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (m_actTool != null)
				m_actTool.OnMouseMove(this, e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (m_actTool != null)
				m_actTool.OnDragStop(this);
		}

		/// <summary>
		/// Losing capture ends a drag just as a mouse-up does. BoxTool ignores a second stop
		/// because it checks m_drag.
		/// </summary>
		public override void OnLostCapture()
		{
			if (m_actTool != null)
				m_actTool.OnDragStop(this);
		}

		/// <summary>
		/// The zoom window: the dragged box (image pixels) is zoomed to fill the view.
		/// </summary>
		private void ZoomToBox(MaskView obj, object tool)
		{
			Rectangle rc = ((BoxTool)tool).Rect;
			// A box with a zero or negative side is ignored, which also keeps the divisions below
			// away from zero.
			if (rc.Width < 1 || rc.Height < 1)
				return;
			// The box fills the view on its tighter axis: a 400x300 client and a 40x60 box give
			// min(10, 5), a zoom of 5.
			Zoom = Math.Min((double)ClientSize.Width / rc.Width, (double)ClientSize.Height / rc.Height);
			AutoScrollPosition = new Point((int)(rc.X * m_zoom), (int)(rc.Y * m_zoom));
		}
		#endregion

		#region Drawing
		/// <summary>
		/// The mask over the background, then the grid, then the tools that draw themselves.
		/// </summary>
		protected override void DrawTools(Graphics g)
		{
			DrawMask(g);
			DrawGrid(g);
			foreach (Tool t in m_tools.Values)
				if (t.bDraw())
					t.Draw(this, g);
		}

		private Rectangle VisibleImageRect(Graphics g)
		{
			RectangleF cb = g.ClipBounds;
			// AutoScrollPosition is negative when scrolled, so subtracting it adds the offset.
			// Floor and Ceiling round outward to include partly visible pixels: at zoom 4 with
			// scroll -100, a clip left of 0 gives x0 = 25.
			int x0 = Math.Max(0, (int)Math.Floor((cb.Left - AutoScrollPosition.X) / m_zoom));
			int y0 = Math.Max(0, (int)Math.Floor((cb.Top - AutoScrollPosition.Y) / m_zoom));
			int x1 = Math.Min(m_sz.Width, (int)Math.Ceiling((cb.Right - AutoScrollPosition.X) / m_zoom));
			int y1 = Math.Min(m_sz.Height, (int)Math.Ceiling((cb.Bottom - AutoScrollPosition.Y) / m_zoom));
			return new Rectangle(x0, y0, x1 - x0, y1 - y0);
		}

		private void DrawMask(Graphics g)
		{
			if (Edt == null || ActiveLayer == null || !ActiveLayerVisible)
				return;
			Rectangle r = VisibleImageRect(g);
			// The mask can differ in size from the image, so the drawn area is also limited to the
			// mask.
			r.Intersect(new Rectangle(0, 0, Edt.NX, Edt.NY));
			if (r.Width <= 0 || r.Height <= 0)
				return;
			// Only the visible pixels are built, and pixels left at 0 stay fully transparent in
			// ARGB.
			int[] px = new int[r.Width * r.Height];
			int c = ActiveColor.ToArgb();
			for (int y = 0; y < r.Height; y++)
				for (int x = 0; x < r.Width; x++)
					if (Edt[r.X + x, Edt.NY - 1 - (r.Y + y)])
						px[y * r.Width + x] = c;
			using (Bitmap bmp = new Bitmap(r.Width, r.Height, PixelFormat.Format32bppArgb))
			{
				BitmapData bd = bmp.LockBits(new Rectangle(0, 0, r.Width, r.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				for (int y = 0; y < r.Height; y++)
					Marshal.Copy(px, y * r.Width, bd.Scan0 + y * bd.Stride, r.Width);
				bmp.UnlockBits(bd);
				// Nearest neighbour with a half-pixel offset turns each mask pixel into a sharp
				// block lined up with the background pixels.
				g.InterpolationMode = InterpolationMode.NearestNeighbor;
				g.PixelOffsetMode = PixelOffsetMode.Half;
				// The left and top edges use Floor, as the grid lines do, so mask blocks and grid
				// lines line up.
				Rectangle dst = new Rectangle((int)Math.Floor(r.X * m_zoom) + AutoScrollPosition.X, (int)Math.Floor(r.Y * m_zoom) + AutoScrollPosition.Y,
					(int)Math.Round(r.Width * m_zoom), (int)Math.Round(r.Height * m_zoom));
				g.DrawImage(bmp, dst, 0, 0, r.Width, r.Height, GraphicsUnit.Pixel);
			}
		}

		private void DrawGrid(Graphics g)
		{
			if (Grid <= 0 || m_sz.IsEmpty)
				return;
			Rectangle r = VisibleImageRect(g);
			using (Pen pn = new Pen(GridColor))
			{
				// Starts at the multiple of Grid at or below the first visible column: with Grid
				// 10 and r.X 23, the first line is at 20.
				for (int x = r.X - r.X % Grid; x <= r.Right; x += Grid)
				{
					int sx = (int)Math.Floor(x * m_zoom) + AutoScrollPosition.X;
					g.DrawLine(pn, sx, AutoScrollPosition.Y, sx, AutoScrollPosition.Y + m_szzoom.Height);
				}
				for (int y = r.Y - r.Y % Grid; y <= r.Bottom; y += Grid)
				{
					int sy = (int)Math.Floor(y * m_zoom) + AutoScrollPosition.Y;
					g.DrawLine(pn, AutoScrollPosition.X, sy, AutoScrollPosition.X + m_szzoom.Width, sy);
				}
			}
		}
		#endregion

		#region Toolbars
		/// <summary>
		/// A strip of buttons on the panel; each button's lower-cased tooltip names its tool.
		/// </summary>
		private ToolStrip AddBar(ToolStripPanel bar, string name, params string[] tips)
		{
			ToolStrip ts = new ToolStrip();
			ts.Name = name;
			ts.ImageScalingSize = new Size(SzTools, SzTools);
			ts.TabStop = false;
			foreach (string tip in tips)
			{
				ToolStripButton item = new ToolStripButton(tip);
				item.ToolTipText = tip;
				ts.Items.Add(item);
			}
			bar.Controls.Add(ts);
			return ts;
		}

		public void AddPaintToolbar(ToolStripPanel bar)
		{
			// A lower-cased tooltip such as "scanner to point" is the name the constructor
			// registered, so toolBar_OnTool can look up the tool from it.
			PaintBar = AddBar(bar, "Paint", "Pen", "Erase", "Box", "Fill", "Lasso", "Scanner to Point");
			foreach (ToolStripButton b in PaintBar.Items)
				b.Click += new EventHandler(toolBar_OnTool);
		}

		public void AddUndoToolbar(ToolStripPanel bar)
		{
			ToolStrip ts = AddBar(bar, "Undo", "Undo", "Redo");
			ts.Items[0].Click += delegate { if (m_cmdQ != null) m_cmdQ.doUndo(); };
			ts.Items[1].Click += delegate { if (m_cmdQ != null) m_cmdQ.doRedo(); };
		}

		public void AddZoomToolbar(ToolStripPanel bar)
		{
			m_toolbarZoom = AddBar(bar, "Zoom", "Zoom In", "Zoom Out", "Scroll", "Zoom Window", "Brightness +", "Brightness -");
			// Zoom steps through the integer levels of IZoom, not a fixed factor.
			m_toolbarZoom.Items[0].Click += delegate { Zoom = ZoomToDouble(IZoom + 1); };
			m_toolbarZoom.Items[1].Click += delegate { Zoom = ZoomToDouble(IZoom - 1); };
			m_toolbarZoom.Items[2].Click += new EventHandler(toolBar_OnTool);
			m_toolbarZoom.Items[3].Click += new EventHandler(toolBar_OnTool);
			m_toolbarZoom.Items[4].Click += delegate { if (OnBrightness != null) OnBrightness(true); };
			m_toolbarZoom.Items[5].Click += delegate { if (OnBrightness != null) OnBrightness(false); };
		}

		/// <summary>
		/// A tool button selects its tool; clicking the checked one again leaves no tool active.
		/// </summary>
		private void toolBar_OnTool(object sender, EventArgs ea)
		{
			ToolStripButton b = (ToolStripButton)sender;
			// Checked is read before it is changed, so a click on the button that is already
			// checked leaves no tool active.
			bool v = b.Checked;
			SetActiveTool(v ? null : b.ToolTipText.ToLower());
			// Only the paint and zoom bars are unchecked; the undo bar's buttons are not touched.
			foreach (ToolStrip ts in new ToolStrip[] { PaintBar, m_toolbarZoom })
				if (ts != null)
					foreach (ToolStripItem it in ts.Items)
						if (it is ToolStripButton)
							((ToolStripButton)it).Checked = false;
			b.Checked = !v;
		}
		#endregion

		#region IUndo: the edit queue of the view (EdtCmdQ)
		internal EdtCmdQ CmdQ
		{
			// EdtCmdQ's constructor sets this, which attaches the queue to the view.
			set { m_cmdQ = value; }
		}

		public bool CanUndo
		{
			get { return m_cmdQ != null; }
		}

		public void addUndo(XUndo u)
		{
			// Only XUndoI items can be replayed against Edt, so any other XUndo is dropped.
			if (m_cmdQ != null && u is XUndoI)
				m_cmdQ.addCmd((XUndoI)u);
		}

		/// <summary>
		/// These do nothing, because EdtCmdQ keeps its own redo list and clears it on each new
		/// edit.
		/// </summary>
		public void addUndo(UBracket br) { }
		public void addRedo(XUndo u) { }
		public void addRedo(UBracket br) { }
		public void clearRedo() { }
		public void clearUndo() { }

		public void Init()
		{
			// Copies the current Edt as the undo base and clears both lists, so call it after Edt
			// is assigned.
			if (m_cmdQ != null)
				m_cmdQ.SetBmp();
		}

		public bool HasInfo()
		{
			return m_cmdQ != null && m_cmdQ.HasInfo();
		}
		#endregion
	}
}

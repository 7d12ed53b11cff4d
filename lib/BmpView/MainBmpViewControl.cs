/*
 * Extends the base image view with a zoom toolbar, a keyed set of tools and a list of rectangles
 * painted as red-outlined selections. The zoom buttons move the zoom one step along the integer
 * scale of ZoomToInt and ZoomToDouble. The brightness buttons raise OnBrightness. The tool buttons
 * pick a tool by their lowercased tooltip text, so that text must match the key the tool was added
 * under. At most one tool is active; it receives mouse down, mouse move and capture-loss events.
 * Changes to Pts set a flag that PtsChanged reports once.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Collections;

namespace BmpView
{
	public class MainBmpViewControl : BmpViewControl
	{
		/// <summary>
		/// Selection rectangles in bitmap coordinates; PaintSelections scales them by m_zoom and
		/// offsets them by the scroll position.
		/// </summary>
		public ArrayList Pts = new ArrayList();
		public bool RegionSelectDrag = false;
		protected Point m_pt1 = new Point(-1,-1);
		protected bool m_PtsChanged = false;
		
		/// <summary>
		/// Reads and clears the flag together, so each change is reported to only one call.
		/// </summary>
		public bool PtsChanged()
		{
			bool v = m_PtsChanged;
			m_PtsChanged = false;
			return v;
		}
		protected Tool	m_actTool = null;
		protected ToolStrip m_toolbarZoom;

		public MainBmpViewControl () : base ()
		{
		}
		/// <summary>
		/// Adds an eight-button strip to the given panel. The Scroll, zoom window and regions
		/// buttons select tools through their tooltip text, and the two brightness buttons are told
		/// apart by a trailing plus sign.
		/// </summary>
		public void AddZoomToolbar(ToolStripPanel bar)
		{
			m_toolbarZoom = new ToolStrip();
			m_toolbarZoom.ImageScalingSize = new System.Drawing.Size(SzTools, SzTools);
			m_toolbarZoom.Dock = DockStyle.Top;
			m_toolbarZoom.Location = new Point(0, 0);
			m_toolbarZoom.Name = "Zoom";
			m_toolbarZoom.TabIndex = 0;
			m_toolbarZoom.TabStop = false;
			bar.Controls.Add(m_toolbarZoom);
			Image img;
			ToolStripButton item;
			item = new ToolStripButton();
			item.ToolTipText = "Zoom In";
			img = norlania.valsato.resources.Images.zoomin_21x21;
			item.Image = img;
			item.Click += new EventHandler(toolBar_ZoomIn) ;
			m_toolbarZoom.Items.Add(item);
			item = new ToolStripButton();
			item.ToolTipText = "Zoom Out";
			img = norlania.valsato.resources.Images.zoomout_21x21;
			item.Image = img;
			item.Click += new EventHandler(toolBar_ZoomOut);
			m_toolbarZoom.Items.Add(item);
			item = new ToolStripButton();
			item.ToolTipText = "Scroll";
			img = norlania.valsato.resources.Images.lapaadobe_25x25;
			item.Image = img;
			item.Click += new EventHandler(toolBar_OnTool);
			m_toolbarZoom.Items.Add(item);
			item = new ToolStripButton();
			item.ToolTipText = "zoom window";
			img = norlania.valsato.resources.Images.zoomwindow_20x20;
			item.Image = img;
			item.Click += new EventHandler(toolBar_OnTool);
			m_toolbarZoom.Items.Add(item);
			item = new ToolStripButton();
			item.ToolTipText = "Brightness +";
			img = norlania.valsato.resources.Images.brightplus_16x16;
			item.Image = img;
			item.Click += new EventHandler(toolBar_OnBright) ;
			m_toolbarZoom.Items.Add(item);
			item = new ToolStripButton();
			item.ToolTipText = "Brightness -";
			img = norlania.valsato.resources.Images.brightminus_16x16;
			item.Image = img;
			item.Click += new EventHandler(toolBar_OnBright);
			m_toolbarZoom.Items.Add(item);
			item = new ToolStripButton();
			item.ToolTipText = "regions";
			img = norlania.valsato.resources.Images.brush_24x24;
			item.Image = img;
			item.Click += new EventHandler(toolBar_OnTool);
			m_toolbarZoom.Items.Add(item);
			item = new ToolStripButton();
			item.ToolTipText = "Remove last";
			img = norlania.valsato.resources.Images.stop_48x48;
			item.Image = img;
			item.Click += new EventHandler(_item_Click);
			m_toolbarZoom.Items.Add(item);
			// Room for every button: Mono sizes the strip from the images' own sizes, not the scaled
			// ones, and the last buttons fall into an overflow it does not open.
			m_toolbarZoom.MinimumSize = new Size(m_toolbarZoom.Items.Count * (SzTools + 8), 0);
		}

		/// <summary>
		/// Removes the most recently added rectangle; an empty list is left untouched and nothing
		/// is repainted.
		/// </summary>
		private void _item_Click(object sender, EventArgs e)
		{
			if (Pts.Count > 0)
			{
				this.Pts.RemoveAt(this.Pts.Count-1);
				m_PtsChanged = true;
				this.Invalidate();
			}
		}
		protected void toolBar_ZoomIn(object sender, EventArgs ea)
		{
			int z = ZoomToInt();
			z++;			
			Zoom = BmpViewControl.ZoomToDouble(z);
		}
		protected void toolBar_ZoomOut(object sender, EventArgs ea)
		{
			int z = ZoomToInt();
			z--;;
			Zoom = BmpViewControl.ZoomToDouble(z);
		}
		/// <summary>
		/// Clicking an unchecked button activates the tool named by its tooltip and checks only
		/// that button. Clicking the checked button clears the active tool and unchecks it.
		/// </summary>
		protected void toolBar_OnTool(object sender, EventArgs ea)
		{
			ToolStripButton b = sender as ToolStripButton;
			if (!b.Checked)
			{
				string name = b.ToolTipText.ToLower();
				SetActiveTool(name);
			}
			else
				SetActiveTool((string)null);
			SetActiveButton(b);
		}
		protected void toolBar_OnBright(object sender, EventArgs ea)
		{
			if (OnBrightness != null)
			{
				ToolStripButton b = sender as ToolStripButton;
				// Passes true for the button whose tooltip ends in a plus sign and false for the
				// other.
				OnBrightness(b.ToolTipText.EndsWith("+"));
			}
		}
		/// <summary>
		/// Also drops the active tool and every registered tool, so tools must be added again
		/// afterwards.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			m_actTool = null;
			m_tools.Clear();
		}

		/// <summary>
		/// The exact lowercase name compute gane is redirected to scanner to point before the
		/// lookup, which is case-insensitive. A null name clears the active tool.
		/// </summary>
		public void SetActiveTool(string name)
		{
		
			Tool t = null;
            if (name == "compute gane")
            {
                name = "scanner to point";
            }
            if (name != null)
			{
				t = m_tools[name.ToLower()] as Tool;
			}
			SetActiveTool(t);
		}
		/// <summary>
		/// Keys are lowercased. If the replaced tool was active, the new one is activated through
		/// SetActiveTool, so the old one is deactivated first.
		/// </summary>
		public void AddTool(string name, Tool t)
		{
			name = name.ToLower();
			bool actflag = false;
			if (m_tools.Contains(name))
			{
				Tool x = m_tools[name.ToLower()] as Tool;
				actflag = (m_actTool == x);
				m_tools.Remove(name);
			}
			m_tools.Add(name, t);
			if (actflag)
				SetActiveTool(t);
			t.Invalidate(this);
		}
		protected override void PaintSelections(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Pen p = new Pen (Color.Red);
			int x, y;
			// The marker is drawn when either coordinate differs from -1.
			if (m_pt1.X != -1 || m_pt1.Y != -1)
			{
				x = (int) Math.Floor((m_pt1.X * m_zoom) + AutoScrollPosition.X);
				y = (int) Math.Floor((m_pt1.Y * m_zoom) + AutoScrollPosition.Y);
				g.DrawEllipse(p, x-2, y-2, 3, 3);
			}
			int x1, x2, y1, y2, lx, ly, lw, lh;
			foreach(Rectangle r in Pts)
			{
				Point pt1 = r.Location;
				x1 = (int) Math.Floor((pt1.X * m_zoom) +AutoScrollPosition.X);
				y1 = (int) Math.Floor((pt1.Y * m_zoom) +AutoScrollPosition.Y);
				// Sizes round up. For example, at zoom 1.5 with no scroll, a rectangle at x=2 that
				// is 3 wide gives x1=3 and x2=3+5=8.
				x2 = x1 + (int)Math.Ceiling(r.Width * m_zoom);
				y2 = y1 + (int)Math.Ceiling(r.Height * m_zoom);
				// Normalizing the corners lets rectangles with a negative width or height still
				// draw correctly.
				lx = x1 < x2 ? x1 : x2;
				ly = y1 < y2 ? y1 : y2;
				lw = Math.Abs(x2 - x1);
				lh = Math.Abs(y2 - y1);
				g.FillRectangle(Brush, lx, ly, lw, lh);
				g.DrawRectangle(p, lx, ly, lw, lh);
				g.DrawEllipse(p, x1-2, y1-2, 3,3);
				g.DrawEllipse(p, x2-1, y2-1, 3, 3);
			}
		}

		
		/// <summary>
		/// Paints every registered tool whose bDraw returns true, whether it is active or not.
		/// </summary>
		protected override void DrawTools(Graphics g)
		{
			foreach(DictionaryEntry de in m_tools)
			{
				Tool t = de.Value as Tool;
				if (t.bDraw())
					t.Draw(this, g);
			}
		}

		public void AddRect(Rectangle _rect)
		{
			Pts.Add(_rect);
			this.m_PtsChanged = true;
			_rect.Inflate(3, 3);
			Invalidate();
		}
		/// <summary>
		/// Ends any drag in progress on the active tool when mouse capture is lost.
		/// </summary>
		public override void OnLostCapture()
		{
			if (m_actTool != null)
				m_actTool.OnDragStop(this);
		}
		[SuppressMessage ("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields"), SuppressMessage ("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId="System.Windows.Forms.Control.set_Text(System.String)"), SuppressMessage ("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", MessageId="System.OutOfMemoryException")]
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// The active tool sees the press after the base handling; focus is then taken so the
			// control receives keyboard input.
			base.OnMouseDown (e);
			if (m_actTool != null)
				m_actTool.OnDragStart(this, e);
			this.Focus();
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
			if (m_actTool != null)
				m_actTool.OnMouseMove(this, e);
		}
		/// <summary>
		/// Passes the new zoom factor to every registered tool, active or not.
		/// </summary>
		protected override void PoolToolsOnZoom()
		{
			foreach(DictionaryEntry de in m_tools)
			{
				Tool t = de.Value as Tool;
				t.OnZoom(this, m_zoom);
			}
		}

		/// <summary>
		/// Toggles b. When b becomes checked, every button on the strip is unchecked first, so at
		/// most one button shows as checked.
		/// </summary>
		protected void SetActiveButton(ToolStripButton b)
		{
			bool v = b.Checked;
			if (!v)
			{
				foreach (ToolStripButton bz in m_toolbarZoom.Items)
				{
					bz.Checked = false;
				}
			}
			b.Checked = !v;
		}
		public Tool GetActiveTool()
		{
			return m_actTool;
		}
		/// <summary>
		/// Deactivates the previous tool before activating the new one. Passing the current tool
		/// deactivates and then reactivates it, and passing null leaves no tool active.
		/// </summary>
		public void SetActiveTool(Tool t)
		{
			if (m_actTool != null)
				m_actTool.SetActive(this, false);

			m_actTool = t; 
			if (m_actTool != null)
				t.SetActive(this, true);
		}
	}
}

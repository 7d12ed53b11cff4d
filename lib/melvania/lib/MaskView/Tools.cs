/*
 * Provides mouse-driven editing tools for a mask view. The abstract Tool base holds the zoom, drag
 * and active flags, converts between scrolled, zoomed screen pixels and global image pixels, and
 * stamps filled circles or rectangles into a bit mask with rows flipped. Each subclass relies on
 * OnDragStart to set m_drag, so OnMouseMove and OnDragStop do nothing until a press has started a
 * drag. FrameTool drags a rectangle, CornerTool keeps up to four points, AnchorTool keeps point
 * pairs, and PenTool paints strokes into the view's edit mask and records an undo entry per
 * stroke.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

using melvania.lib.GUIInterfaces;

using norlania.lib.math.geom;

namespace melvania.lib.MaskView
{
	/// <summary>
	/// m_zoom is screen pixels per global pixel. m_drag is true while a drag gesture is running,
	/// and m_act is true while the tool is switched on through SetActive.
	/// </summary>
	public abstract class Tool
	{
		protected double m_zoom = 1;

		protected bool m_drag = false;
		protected bool m_act  = false;

		public abstract void OnMouseMove(MaskView obj, MouseEventArgs me);
		public abstract void OnDragStart(MaskView obj, MouseEventArgs me);
		public abstract void OnDragStop(MaskView obj);
		public abstract void OnZoom(MaskView obj, double zoom);

		public abstract void Invalidate(MaskView obj);
		public abstract void SetActive(MaskView obj, bool v);
		public abstract void Draw(MaskView obj, Graphics g);
		/// <summary>
		/// FrameTool overrides this to return true; the base answer is false.
		/// </summary>
		public virtual bool bDraw() { return false; }

		/// <summary>
		/// Removes the scroll offset, then divides by zoom and floors. At zoom 2 with
		/// AutoScrollPosition.X of -40, a screen x of 10 maps to (10+40)/2 = 25.
		/// </summary>
		public int XToGlobal( MaskView obj, int v)
		{
			v -= obj.AutoScrollPosition.X;
			return (int)Math.Floor(v/m_zoom);
		}
		public int YToGlobal( MaskView obj, int v)
		{
			v -= obj.AutoScrollPosition.Y;
			return (int)Math.Floor(v/m_zoom);
		}
		/// <summary>
		/// Inverse of XToGlobal: multiplies by zoom, floors, then adds the scroll offset, which is
		/// zero or negative. Global 25 at zoom 2 with offset -40 gives 50-40 = 10.
		/// </summary>
		public int XToScreen( MaskView obj, double v)
		{
			int w = (int)Math.Floor(v*m_zoom);
			return w + obj.AutoScrollPosition.X;
		}
		public int YToScreen( MaskView obj, double v)
		{
			int w = (int)Math.Floor(v*m_zoom);
			return w + obj.AutoScrollPosition.Y;
		}
		/// <summary>
		/// The corner goes through the flooring point conversion, while width and height are
		/// divided by zoom and rounded half to even. At zoom 2, a width of 5 becomes
		/// Math.Round(2.5) = 2.
		/// </summary>
		public Rectangle ToGlobal( MaskView obj, Rectangle re)
		{
			re.Location = ToGlobal(obj, re.Location);
			re.Width  = (int)Math.Round(re.Width/m_zoom);
			re.Height = (int)Math.Round(re.Height/m_zoom);
			return re;
		}
		public Rectangle ToScreen( MaskView obj, Rectangle re)
		{
			re.Location = ToScreen(obj, re.Location);
			re.Width  = (int)Math.Round(re.Width*m_zoom);
			re.Height = (int)Math.Round(re.Height*m_zoom);
			return re;
		}
		/// <summary>
		/// With a null view, the vector is only truncated to integers, with no zoom or scrolling
		/// applied.
		/// </summary>
		public Point ToScreen( MaskView obj, norlania.lib.math.geom.VD2 pt)
		{
			if( obj == null )
				return new Point((int)pt.X, (int)pt.Y);
			return new Point(XToScreen(obj, pt.X), YToScreen(obj, pt.Y));
		}
		public Point ToScreen( MaskView obj, Point pt)
		{
			pt.X = XToScreen( obj, pt.X);
			pt.Y = YToScreen( obj, pt.Y);
			return pt;
		}
		public Point ToGlobal( MaskView obj, Point pt)
		{
			pt.X = XToGlobal( obj, pt.X);
			pt.Y = YToGlobal( obj, pt.Y);
			return pt;
		}

		/// <summary>
		/// sz is a diameter halved to a radius r. For each column within r of x, the half-height
		/// sqrt(r²-dx²) gives the rows to set, and image row y is written to mask row NY-1-y.
		/// Pixels outside the mask are skipped. For example, sz 5 gives r 2; at column x+1 the
		/// half-height is (int)sqrt(3) = 1, so rows y-1 to y+1 are set.
		/// </summary>
		public static void FillCircle( BitMask bm, int x, int y, int sz, bool bSet)
		{
			int iy = bm.NY-1;
			sz /= 2;
			int hsq = sz*sz;
			for( int x1 = x+sz, x0 = x-sz; x0 <= x1; x0++)
			{
				if( x0 < 0 || x0 >= bm.NX)
					continue;
				int h = (int)Math.Sqrt(hsq-(x0-x)*(x0-x));
				int y1 = h+y;
				int y0 = -h+y;
				for( int y2 = y0; y2 <= y1; y2++)
				{
					if( y2 < 0 || y2 >= bm.NY)
						continue;
					bm[x0, iy-y2] = bSet;
				}
			}
		}
		/// <summary>
		/// Sets columns x to x+w-1 and rows y to y+h-1, clipped to the mask and flipped vertically
		/// like FillCircle. A zero or negative w or h sets nothing.
		/// </summary>
		public static void FillRectangle( BitMask bm, int x, int y, int w, int h, bool bSet)
		{
			int iy = bm.NY-1;
			int x1 = x+w;
			int y1 = y+h;
			for( int x0 = x; x0 < x1; x0++)
			{
				if( x0 < 0 || x0 >= bm.NX)
					continue;
				for( int y0 = y; y0 < y1; y0++)
				{
					if( y0 < 0 || y0 >= bm.NY)
						continue;
					bm[x0, iy-y0] = bSet;
				}
			}
		}

	}

	/// <summary>
	/// Keeps m_rec in global coordinates and lets the user drag it around the view. It is drawn as
	/// an outline with a center cross, and OnMoveFrameTool fires when a drag that actually started
	/// ends.
	/// </summary>
	public class FrameTool:Tool
	{
		public MoveFrameToolHandler OnMoveFrameTool;

		private Color m_c = Color.FromArgb(200, 255, 255, 255);

		private Rectangle m_rec;
		/// <summary>
		/// Holds the cursor saved while the pointer is over the frame; null means no cursor is
		/// saved.
		/// </summary>
		private Cursor m_sv = null;
		private Cursor m_cu = Cursors.NoMove2D;

		private Point  m_ptprev;


		public FrameTool(Point pt, Size sz)
		{
			m_rec = new Rectangle(pt, sz);
		}
		/// <summary>
		/// Scales the stored size by new zoom over old zoom, then records the new zoom. A width of
		/// 100 at zoom 1 becomes 200 at zoom 2.
		/// </summary>
		public override void OnZoom( MaskView obj, double zoom)
		{
			m_rec.Width  = (int) (m_rec.Width/m_zoom*zoom);
			m_rec.Height = (int) (m_rec.Height/m_zoom*zoom);
			m_zoom = zoom;
		}
		public override void OnDragStart(MaskView obj, MouseEventArgs me)
		{
			// A drag starts only when the press lands inside the frame's on-screen rectangle.
			// m_ptprev anchors the per-move deltas.
			if(m_act)
			{
				Rectangle re = ToScreen(obj, m_rec);
				if( false == m_act  || false == re.Contains(me.X, me.Y) )
					return;
				m_drag = true;
				m_ptprev = new Point( me.X, me.Y);
			}
		}
		public override void OnDragStop(MaskView obj)
		{
			if( m_drag && OnMoveFrameTool != null )
				OnMoveFrameTool(this);
			m_drag = false;
		}
		/// <summary>
		/// Shows the move cursor while the pointer is over the frame and restores the saved cursor
		/// when it leaves. While a drag is running the cursor is not restored, so a pointer that
		/// outruns the frame keeps moving it.
		/// </summary>
		public override void OnMouseMove(MaskView obj, MouseEventArgs me)
		{
			Rectangle re = ToScreen(obj, m_rec);
			if( re.Contains(me.X, me.Y) )
			{
				if( m_sv == null)
				{
					m_sv = obj.Cursor;
					obj.Cursor = m_cu;
				}
			}
			else if(!m_drag)
			{
				if( m_sv != null)
				{
					obj.Cursor = m_sv;
					m_sv = null;
				}
				return;
			}
			if( m_drag == false)
				return;
			int dx = me.X - m_ptprev.X;
			int dy = me.Y - m_ptprev.Y;
			m_ptprev = new Point( me.X, me.Y);

			// A step that would push the frame past the client area is dropped for that axis only,
			// so the frame slides along the edge. With a client width of 500, re.X 380, width 100
			// and dx 30, the right edge would reach 510 > 500, so dx becomes 0.
			if( re.X + re.Width + dx > obj.ClientSize.Width || re.X + dx < 0)
				dx = 0;
			if( re.Y + re.Height + dy > obj.ClientSize.Height || re.Y + dy < 0)
				dy = 0;
			if( dx == 0 && dy == 0 )
				return;
			
			// Invalidating both before and after the move repaints the old and the new outline.
			Invalidate(obj);
			// Screen deltas become global units by rounding half to even. At zoom 2, a 3-pixel
			// move gives Math.Round(1.5) = 2.
			m_rec.X += (int)Math.Round(dx/m_zoom);
			m_rec.Y += (int)Math.Round(dy/m_zoom);
			Invalidate(obj);
		}
		public override bool bDraw() { return true; }

		/// <summary>
		/// Invalidates one-pixel strips along the four edges instead of the whole area. The top and
		/// side strips are lengthened by one in the sign of the width or height so that the far
		/// corner pixel is covered. Areas around the center cross are invalidated last.
		/// </summary>
		public static void Invalidate(MaskView c, Rectangle rec)
		{
			int dy = 1;
			if( rec.Height < 0)
				dy = -1;
			int dx = 1;
			if( rec.Width < 0)
				dx = -1;
			Rectangle rf = new Rectangle(rec.X, rec.Y, rec.Width+dx, 1);
			c.Invalidate(rf);
			rf = new Rectangle(rec.X, rec.Y+rec.Height, rec.Width, 1);
			c.Invalidate(rf);
			rf = new Rectangle(rec.X+rec.Width, rec.Y, 1, rec.Height+dy);
			c.Invalidate(rf);
			rf = new Rectangle(rec.X, rec.Y, 1, rec.Height+dy);
			c.Invalidate(rf);
			int x = rec.Left + (rec.Right-rec.Left)/2;
			int y = rec.Top + (rec.Bottom-rec.Top)/2;
			rf = new Rectangle(x-5, y-1, x+5, y+1);
			c.Invalidate(rf);
			rf = new Rectangle(x-1, y-5, x+1, y+5);
			c.Invalidate(rf);
		}
		public override void Invalidate(MaskView c)
		{
			Invalidate(c, ToScreen(c, m_rec));
		}
		/// <summary>
		/// Outlines the frame in white at alpha 200 and draws a solid white cross, 10 pixels each
		/// way, at its center.
		/// </summary>
		public override void Draw(MaskView obj, Graphics gr)
		{
			Pen pn = new Pen(m_c, 1);
			Rectangle rec = ToScreen(obj, m_rec);

			gr.DrawRectangle( pn, rec);
			int x = rec.Left + (rec.Right-rec.Left)/2;
			int y = rec.Top + (rec.Bottom-rec.Top)/2;
			pn = new Pen(Color.White, 1);
			gr.DrawLine( pn, new Point(x-5, y), new Point(x+5, y));
			gr.DrawLine( pn, new Point(x, y-5), new Point(x, y+5));
		}
		/// <summary>
		/// Activating saves the current cursor without changing it; deactivating puts the saved
		/// cursor back if there is one.
		/// </summary>
		public override void SetActive( MaskView c, bool v)
		{
			if(!v)
			{
				if( m_sv != null )
					c.Cursor = m_sv;
			}
			else
				m_sv = c.Cursor;
			m_act = v;
		}

		public double Zoom
		{
			get { return m_zoom; }
		}
		public Rectangle Rectangle
		{
			get { return m_rec; }
			set { m_rec = value; }
		}
	}

	/// <summary>
	/// Keeps up to four distinct corner points, in global coordinates, in m_pts. A left drag adds
	/// the point where the button is released. A right drag removes the first stored point within
	/// m_rad+m_border of that spot. OnCornerFound and OnCornerClear report each change.
	/// </summary>
	public class CornerTool:Tool
	{
		public CornerFoundHandler OnCornerFound;
		public CornerClearHandler OnCornerClear;

		protected bool  m_erase;

		private Cursor m_sv = null;
		/// <summary>
		/// Loaded once from an embedded resource when the type is initialized, and shared by every
		/// instance.
		/// </summary>
		private static Cursor m_cur = new Cursor(typeof(CornerTool).Module.Assembly.GetManifestResourceStream("melvania.lib.MaskView.img.Corner.cur"));


		protected Point m_ptcur;
		protected int   m_rad = 1;
		protected int   m_border = 1;
		public ArrayList m_pts = new ArrayList();

		public CornerTool(int rad, int border):base()
		{
			m_rad = rad;
			m_border = border;
		}
		public override void OnDragStart(MaskView obj, MouseEventArgs me)
		{
			// Presses are ignored when there is no active layer or edit mask, and when they land
			// past the mask's right or bottom edge. Negative coordinates are not filtered here.
			if( m_act == false || obj.ActiveLayer == null)
				return;
			
			// make common point in global coordinates
			m_ptcur = ToGlobal( obj, new Point( me.X, me.Y));

			if( obj.Edt == null)
				return;
			if( m_ptcur.X >= obj.Edt.NX || m_ptcur.Y >= obj.Edt.NY)
				return;
			
			// erase point or start/stop drag
			m_drag = true;
			m_erase = me.Button == MouseButtons.Right;
		}
		/// <summary>
		/// Returns the index of the first point strictly closer than dist, or pts.Length if there
		/// is none. Squared distances avoid a square root: with dist 3, an offset of (2,2) matches
		/// because 8 &lt; 9, but (3,0) does not.
		/// </summary>
		protected int  FindPointToRemove( Point[] pts, Point pt, int dist)
		{
			int i;
			for( i = 0; i < pts.Length; i++)
			{
				Point pt1 = pt - (Size)pts[i];
				if( pt1.X*pt1.X + pt1.Y*pt1.Y < dist*dist)
					break;
			}
			return i;
		}
		/// <summary>
		/// All points but the last are loaded directly. The last is passed through OnDragStop as if
		/// it had just been dropped, so it is added, and OnCornerFound fired, only under the same
		/// rules as a drop. pts must hold at least one point, because the last element is read
		/// unconditionally.
		/// </summary>
		public void SetPoints( Point[] pts, MaskView obj)
		{
			m_pts.Clear();
			int i;
			for( i = 0; i < pts.Length-1; i++)
				m_pts.Add( pts[i]);
			m_ptcur = pts[i];
			m_drag = true;
			m_erase = false;
			OnDragStop( obj);
		}
		/// <summary>
		/// Index -1 tells the handler that every point was removed. The handler is called without a
		/// null check.
		/// </summary>
		public void ClearPoints( MaskView obj)
		{
			m_drag = false;
			m_pts.Clear();
			OnCornerClear( obj, this, -1);
		}
		public override void OnDragStop(MaskView obj)
		{
			if( m_drag )
			{
				// Adding needs fewer than four stored points and a point not already stored, so a
				// duplicate or a fifth corner is ignored. Erasing proceeds whatever the count.
				if( m_erase || (m_pts.Count < 4 && !m_pts.Contains(m_ptcur)))
				{
					if( m_erase)
					{   // remove point
						Point[] pts = (Point[]) m_pts.ToArray(typeof(Point));
						int i = FindPointToRemove( pts, m_ptcur, m_rad+m_border);
						if(  i < m_pts.Count )
						{
							m_pts.RemoveAt(i);
							OnCornerClear( obj, this, i);
						}
					}
					else
					{  //add point
						m_pts.Add(m_ptcur);
						OnCornerFound( obj, this);
					}
				}
			}
			m_drag = false;
		}
		/// <summary>
		/// Only tracks the global position, so that OnDragStop acts on the release point; nothing
		/// is drawn while moving.
		/// </summary>
		public override void OnMouseMove(MaskView obj, MouseEventArgs me)
		{
			if( m_act == false || m_drag == false)
				return;
			
			// move point
			Point pt = ToGlobal( obj, new Point(me.X, me.Y));
			if( pt != m_ptcur)
			{
				m_ptcur = pt;
			}
		}

		/// <summary>
		/// Repaints the whole view, because Draw paints nothing for this tool.
		/// </summary>
		public override void Invalidate(MaskView c)
		{
			c.Invalidate();
		}
		public override void Draw(MaskView obj, Graphics g)
		{
		}

		public override void SetActive( MaskView c, bool v)
		{
			if(!v)
			{
				if( m_sv != null )
					c.Cursor = m_sv;
				m_sv = null;
			}
			else
			{
				m_sv = c.Cursor;
				c.Cursor = m_cur;
			}
			m_act = v;
		}
		public override void OnZoom( MaskView obj, double zoom)
		{
			m_zoom = zoom;
		}
	}

	/// <summary>
	/// Keeps anchors as PointPair objects in m_pts; a pair may have one empty side until a later
	/// drop fills it. A left drop adds a point, and holding Ctrl at the press puts a new pair's
	/// point into Second instead of First. A right drop clears a side.
	/// </summary>
	public class AnchorTool:Tool
	{
		/// <summary>
		/// A coordinate of -1 marks an empty slot, and a slot counts as empty only when both X and
		/// Y are negative.
		/// </summary>
		public class PointPair
		{
			public Point First;
			public Point Second;

			public PointPair()
			{
				ClearFirst();
				ClearSecond();
			}
			public void ClearFirst()
			{
				First.X = -1;
				First.Y = -1;
			}
			public void ClearSecond()
			{
				Second.X = -1;
				Second.Y = -1;
			}
			public bool IsFirstEmpty
			{
				get { return First.X < 0 && First.Y < 0; }
			}
			public bool IsSecondEmpty
			{
				get { return Second.X < 0 && Second.Y < 0; }
			}
			/// <summary>
			/// Returns 1 if pt is strictly within dist of First, otherwise 2 if it is within dist
			/// of Second, otherwise 0. Empty slots are compared like any other point.
			/// </summary>
			public int Contains( Point pt, int dist)
			{
				Point pt1 = pt - (Size)First;
				if( pt1.X*pt1.X + pt1.Y*pt1.Y < dist*dist)
					return 1;
				pt1 = pt - (Size)Second;
				if( pt1.X*pt1.X + pt1.Y*pt1.Y < dist*dist)
					return 2;
				return 0;
			}
			public bool Contains( Point pt)
			{
				return First == pt || Second == pt;
			}
		}

		public event AnchorSetHandler   OnAnchorSet;
		public event AnchorClearHandler OnAnchorClear;

		private bool  m_erase;
		private bool  m_second;

		private Cursor m_sv = null;
		private static Cursor m_cur = new Cursor(typeof(CornerTool).Module.Assembly.GetManifestResourceStream("melvania.lib.MaskView.img.Corner.cur"));


		private Point m_ptcur;
		private int   m_rad = 1;
		private int   m_border = 1;
		public ArrayList m_pts = new ArrayList();

		public AnchorTool(int rad, int border):base()
		{
			m_rad = rad;
			m_border = border;
		}
		/// <summary>
		/// Unlike CornerTool, this does not require an active layer. The Ctrl state is captured at
		/// the press, not at the release.
		/// </summary>
		public override void OnDragStart(MaskView obj, MouseEventArgs me)
		{
			if( m_act == false)
				return;
			
			// make common point in global coordinates
			m_ptcur = ToGlobal( obj, new Point( me.X, me.Y));

			if( obj.Edt == null)
				return;
			if( m_ptcur.X >= obj.Edt.NX || m_ptcur.Y >= obj.Edt.NY)
				return;
			
			// erase point or start/stop drag
			m_drag = true;
			m_erase = me.Button == MouseButtons.Right;
			m_second = (Control.ModifierKeys & Keys.Control) == Keys.Control;
		}
		/// <summary>
		/// Returns the index of the first pair with a side within dist, setting first when that
		/// side is First; pts.Length means no match.
		/// </summary>
		private int  FindPair( PointPair[] pts, Point pt, int dist, out bool first)
		{
			int i;
			first = false;
			for( i = 0; i < pts.Length; i++)
			{
				int n = pts[i].Contains(pt, dist);
				if( n > 0 )
				{
					first = (n == 1);
					break;
				}
			}
			return i;
		}
		/// <summary>
		/// Exact-match search, used so that a drop onto a point already stored adds nothing.
		/// </summary>
		private int  FindPair( PointPair[] pts, Point pt)
		{
			int i;
			for( i = 0; i < pts.Length; i++)
			{
				if( pt == pts[i].First || pt == pts[i].Second)
					break;
			}
			return i;
		}
		public void ClearPoints( MaskView obj)
		{
			m_drag = false;
			m_pts.Clear();
			OnAnchorClear( obj, this);
		}
		/// <summary>
		/// Keeps the caller's list object itself, so later edits here change that same list.
		/// </summary>
		public void SetPoints( MaskView obj, ArrayList pnts)
		{
			m_pts = pnts;
			OnAnchorSet( obj, this);
		}
		public override void OnDragStop(MaskView obj)
		{
			// The array shares its PointPair objects with m_pts, so clearing a side through pts[i]
			// changes the stored pair.
			PointPair[] pts = (PointPair[]) m_pts.ToArray(typeof(PointPair));
			if( m_drag )
			{
				if(m_erase || FindPair( pts, m_ptcur) >= m_pts.Count)
				{
					// True when the last pair is incomplete. While such a pair exists, a drop
					// fills its empty side and an erase only looks at that pair.
					bool lastPair = pts.Length > 0 && (pts[pts.Length-1].IsFirstEmpty || pts[pts.Length-1].IsSecondEmpty);
					if( m_erase)
					{   // remove point
						if( lastPair)
						{
							if( 0 < pts[pts.Length-1].Contains(m_ptcur, m_rad+m_border))
							{
								// Removes the whole incomplete pair when the click is within reach
								// of either of its sides.
								m_pts.RemoveAt(pts.Length-1);
								OnAnchorClear( obj, this);
							}
						}
						else
						{
							bool first;
							int i = FindPair( pts, m_ptcur, m_rad+m_border, out first);
							if(  i < pts.Length )
							{
								// The pair is removed, one side is cleared, and the pair is
								// appended at the end. It becomes the incomplete last pair that
								// the next left drop fills.
								m_pts.RemoveAt(i);
								if( first)
									pts[i].ClearFirst();
								else
									pts[i].ClearSecond();
								m_pts.Add( pts[i]);
								OnAnchorClear( obj, this);
							}
						}
					}
					else
					{  //add point
						PointPair pair;
						if( lastPair)
						{
							// Fills First if it is empty, otherwise Second, then re-appends the
							// pair in the same last position.
							pair = pts[pts.Length-1];
							if( pair.IsFirstEmpty)
								pair.First = m_ptcur;
							else
								pair.Second = m_ptcur;
							m_pts.RemoveAt(pts.Length-1);
						}
						else
						{
							pair = new PointPair();
							if( m_second)
								pair.Second = m_ptcur;
							else
								pair.First = m_ptcur;
						}
						m_pts.Add(pair);
						OnAnchorSet( obj, this);
					}
				}
			}
			m_drag = false;
		}
		public override void OnMouseMove(MaskView obj, MouseEventArgs me)
		{
			if( m_act == false || m_drag == false)
				return;
			
			// move point
			Point pt = ToGlobal( obj, new Point(me.X, me.Y));
			if( pt != m_ptcur)
			{
				m_ptcur = pt;
			}
		}

		public override void Invalidate(MaskView c)
		{
			c.Invalidate();
		}
		public override void Draw(MaskView obj, Graphics g)
		{
		}

		public override void SetActive( MaskView c, bool v)
		{
			if(!v)
			{
				if( m_sv != null )
					c.Cursor = m_sv;
				m_sv = null;
			}
			else
			{
				m_sv = c.Cursor;
				c.Cursor = m_cur;
			}
			m_act = v;
		}
		public override void OnZoom( MaskView obj, double zoom)
		{
			m_zoom = zoom;
		}
	}
	/// <summary>
	/// Paints freehand strokes into the view's edit mask with a square or round brush m_sz pixels
	/// wide, setting bits or clearing them when erasing. The global points of each stroke are
	/// recorded and turned into an undo entry when the drag ends.
	/// </summary>
	public class PenTool:Tool
	{
		/// <summary>
		/// Shared by all pen tools and loaded by the first InitCursor call.
		/// </summary>
		private static Cursor m_curE = null;
		private static Cursor m_curP = null;
		private Cursor m_sv = null;

		private Color m_ce   = Color.Black;

		public int m_sz;
		private bool m_erase;
		private bool m_tmperase;
		private ArrayList m_pts = new ArrayList();

		private void InitCursor()
		{
			if( m_curE == null)
			{
				Assembly asmb = typeof(PenTool).Module.Assembly;
				m_curE = new Cursor(asmb.GetManifestResourceStream("melvania.lib.MaskView.img.Erase.cur"));
				m_curP = new Cursor(asmb.GetManifestResourceStream("melvania.lib.MaskView.img.Pen.cur"));
			}
		}

		public PenTool(int sz, bool erase, bool bcircle):base()
		{
			m_erase = erase;
			m_sz = sz;
			m_bcircle = bcircle;
			InitCursor();
		}
		public PenTool(int sz, bool erase):base()
		{
			m_erase = erase;
			m_sz = sz;
			InitCursor();
		}
		/// <summary>
		/// Bresenham line walk along the major axis, where m is the error term. It returns
		/// max(dx,1) points and stops one step short of pt2. From (0,0) to (3,1), m starts at -1
		/// and the result is (0,0), (1,0), (2,1).
		/// </summary>
		public static ArrayList LineBres(Point pt1, Point pt2)
		{
			int x, y;
			int dx,dy, incx, incy;
			bool swap = false;
			int tmp, m;

			x = pt1.X;
			y = pt1.Y;
			dx = Math.Abs(pt2.X - x);    
			dy = Math.Abs(pt2.Y - y);    
			incx = Math.Sign(pt2.X - x);     
			incy = Math.Sign(pt2.Y - y);     

			if(dy>dx){
				tmp=dx; 
				dx=dy; 
				dy=tmp;    /* exchange es */
				swap=true; 
			}
			m=2*dy-dx; 

			ArrayList pts = new ArrayList();
			for(int i=1;i<dx;i++) 
			{ /* führt dot(int x,int y) für jedes Bildschirmelement der Linie aus */
				pts.Add(new Point(x,y));
				while(m >= 0) 
				{
					if(swap) {
						x += incx;
					}
					else {
						y += incy;
					}
					m-=2*dx;
				}

				if(swap) {
					y += incy;
				}
				else {
					x += incx;
				}
				m+=2*dy;
			}
			pts.Add(new Point(x,y));
			return pts;
		}
		/// <summary>
		/// Converts the point to global coordinates, records it for undo, and stamps the brush into
		/// obj.Edt, setting bits unless the stroke erases. It then repaints only the brush-sized
		/// box around the point.
		/// </summary>
		void DrawPoint( MaskView obj, Point pt)
		{
			Point gpt = ToGlobal( obj, pt);
			m_pts.Add(gpt);

			if( m_bcircle)
				Tool.FillCircle(obj.Edt, gpt.X, gpt.Y, m_sz, !m_tmperase);
			else
				Tool.FillRectangle(obj.Edt, gpt.X-m_sz/2, gpt.Y-m_sz/2, m_sz, m_sz, !m_tmperase);

			Graphics gr = obj.CreateGraphics();
			Point pts  = ToScreen( obj, gpt);
			Rectangle rec = BoundBox( pts, pts);
			obj.Draw( gr, rec);
			gr.Dispose();
		}
		/// <summary>
		/// The right button inverts the tool's own mode for this stroke, so an erase tool pressed
		/// with the right button paints. The cursor changes only when the stroke mode differs from
		/// the tool's mode.
		/// </summary>
		public override void OnDragStart(MaskView obj, MouseEventArgs me)
		{
			if(m_act == false || obj.ActiveLayer == null)
				return;
			m_drag = true;

			m_pts.Clear();
			m_tmperase = false;
			if( me.Button == MouseButtons.Right)
                m_tmperase = true;

			if( m_erase)
				m_tmperase = !m_tmperase;
			if( m_tmperase != m_erase)
			{
				if( m_tmperase )
					obj.Cursor = m_curE;
				else
					obj.Cursor = m_curP;
			}
			DrawPoint( obj, new Point(me.X, me.Y));
		}
		private bool m_bcircle = false;
		public bool DrawCircle
		{
			get { return m_bcircle; }
			set { m_bcircle = value; }
		}
		
		/// <summary>
		/// Restores the cursor for the tool's own mode. The undo entry carries the names
		/// EdCmdAddLine and EdCmdInvLine, a new PenTool with this stroke's size, mode and brush
		/// shape, and the stroke's global points. The entry goes to the view when it can undo,
		/// otherwise to its top-level control directly or through IGetIUndo; if neither provides
		/// one, it is not stored.
		/// </summary>
		public override void OnDragStop(MaskView obj)
		{
			if(m_drag)
			{
				if( m_tmperase != m_erase )
				{
					if( m_tmperase )
						obj.Cursor = m_curP;
					else
						obj.Cursor = m_curE;
				}
				Point[] pts = (Point[]) m_pts.ToArray(typeof(Point));
				// Undo
                XUndoI ui = new XUndoI( typeof(PenTool), "EdCmdAddLine", "EdCmdInvLine", 
					new Object[] { obj, new PenTool(m_sz, m_tmperase, DrawCircle), pts });
				m_drag = false;
				if(obj.CanUndo)
					((IUndo)obj).addUndo(ui);
				else
				{
					Control c = obj.TopLevelControl;
					IUndo iub = c as IUndo;
					if(iub == null)
					{
						IGetIUndo gIUndo = c as IGetIUndo;
						if(gIUndo != null)
							iub = gIUndo.GetIUndo();
					}
					if( iub != null)
						iub.addUndo(ui);
				}
			}
		}
		/// <summary>
		/// Fills the gap between the last recorded point and the pointer by stepping along the line
		/// in screen space, skipping the first point because it was already drawn. m_pts is never
		/// empty here, since OnDragStart draws a point whenever it sets m_drag.
		/// </summary>
		public override void OnMouseMove(MaskView obj, MouseEventArgs me)
		{
			if(m_act == false || m_drag == false)
				return;
			
			Point pt = new Point( me.X, me.Y);
			Point pt1 = ToGlobal( obj, pt);
			Point pt0 = (Point) m_pts[m_pts.Count-1];
			if( pt1 != pt0 )
			{
				Point ps0 = ToScreen( obj, pt0);
				ArrayList pts = LineBres( ps0, new Point(me.X, me.Y));
				
				for( int i = 1; i < pts.Count; ++i)
				{
					Point p = (Point)pts[i];
					DrawPoint( obj, p);
				}
			}
		}
		public override void Invalidate(MaskView c)
		{
			c.Invalidate();
		}
		public override void Draw( MaskView obj, Graphics gr)
		{ }

		public override void SetActive( MaskView c, bool v)
		{
			if(!v)
			{
				if( m_sv != null )
					c.Cursor = m_sv;
			}
			else
			{
				m_sv = c.Cursor;
				if( m_erase)
					c.Cursor = m_curE;
				else
					c.Cursor = m_curP;
			}
			m_act = v;
		}
		public override void OnZoom( MaskView obj, double zoom)
		{
			m_zoom = zoom;
		}

		static private void Swap( ref int i1, ref int i2)
		{
			int t = i2;
			i2 = i1;
			i1 = t;
		}
		/// <summary>
		/// Orders two screen points into an inclusive box, grows it by the zoomed pen size on every
		/// side, and clamps the left and top to 0. Points (10,4) and (6,8) at size 2 give
		/// (6,4,5,5), inflated to (4,2,9,9).
		/// </summary>
		private Rectangle BoundBox( Point pt1, Point pt2)
		{
			int x1 = pt1.X, y1 = pt1.Y;
			int x2 = pt2.X, y2 = pt2.Y;
			if( x1 > x2 )
			{
				Swap( ref x1, ref x2);
			}
			if( y1 > y2 )
			{
				Swap( ref y1, ref y2);
			}
			Rectangle re = new Rectangle( x1, y1, x2 - x1 + 1, y2 - y1 +1);
			re.Inflate( PenSize(), PenSize());
			if( re.X < 0 ) re.X = 0;
			if( re.Y < 0 ) re.Y = 0;
			return re;
		}
		/// <summary>
		/// A single point invalidates its own box; otherwise the box around each consecutive pair
		/// of points is invalidated, covering every segment.
		/// </summary>
		public void Invalidate(MaskView c, Point[] pts)
		{
			if( pts.Length == 1)
			{
				Point pts1 = ToScreen( c, pts[0]);
				Rectangle re = BoundBox( pts1, pts1);
				c.Invalidate(re);
			}
			else
			{
				for( int i = 1; i < pts.Length; ++i)
				{
					Rectangle re = BoundBox( ToScreen( c, pts[i-1]), ToScreen( c, pts[i]));
					c.Invalidate(re);
				}
			}
		}
		/// <summary>
		/// Brush size in screen pixels, never below 1. Size 3 at zoom 0.25 rounds 0.75 up to 1.
		/// </summary>
		private int PenSize()
		{
			int sz = (int)Math.Round(m_sz*m_zoom);
			if( sz < 1) sz = 1;
			return sz;
		}
		/// <summary>
		/// Replays a recorded stroke into obj.Edt with the size, mode and shape stored in pt. Size
		/// 1 always uses the square brush.
		/// </summary>
		public static void EdCmdAddLine (BitMask g, MaskView obj, PenTool pt, Point[] pts) 
		{ 
			foreach( Point gpt in pts)
			{
				if( pt.m_sz == 1 || false == pt.DrawCircle)
					Tool.FillRectangle(obj.Edt, gpt.X-pt.m_sz/2, gpt.Y-pt.m_sz/2, pt.m_sz, pt.m_sz, !pt.m_erase);
				else
					Tool.FillCircle(obj.Edt, gpt.X, gpt.Y, pt.m_sz, !pt.m_erase);
			}
		}
		/// <summary>
		/// The PenTool stored in the undo entry starts at zoom 1, so it takes the view's current
		/// zoom before computing the repaint boxes.
		/// </summary>
		public static void EdCmdInvLine (MaskView obj, PenTool pt, Point[] pts)
		{
			pt.m_zoom = obj.Zoom;
			pt.Invalidate(obj, pts); 
		}
	}
}

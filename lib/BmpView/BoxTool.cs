/*
 * Mouse tools for a bitmap view control. BoxTool tracks a drag as a rectangle in image coordinates
 * and draws it as an XOR outline. ZoomWindowTool and RegionsDragTool act on the finished rectangle
 * in DragEnd. RegionsTool builds a rectangle from two separate points, and ScrollTool scrolls the
 * control by how far the cursor moved on screen. A drag runs OnDragStart (anchor m_rec, set
 * m_drag), then OnMouseMove (repaint old area, resize, redraw), then OnDragStop (make the size
 * positive, call DragEnd). SetActive saves the control's cursor and puts it back on deactivation.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using melvania.lib.Winc;

namespace BmpView
{
    public abstract class BoxTool : Tool
    {
        /// <summary>
        /// Passed to SetROP2 so the outline is XORed with the pixels under it instead of painted
        /// over them.
        /// </summary>
        private const int R2_XORPEN = 7;
        private Cursor m_cur = Cursors.Cross;
        private Cursor m_sv;
        /// <summary>
        /// Global (image) coordinates from ToGlobal; while dragging up or left, Width and Height
        /// are negative.
        /// </summary>
        protected Rectangle m_rec = new Rectangle();
        private bool m_undo = true;
        /// <summary>
        /// Guards against reentry, because Application.DoEvents in OnMouseMove can dispatch another
        /// mouse move while one is still being handled.
        /// </summary>
        private bool m_in;
        protected Color m_color;
        public BoxTool()
        {
        }

        public BoxTool(bool _undo)
        {
            m_undo = _undo;
        }

        public Rectangle Rect { get { return m_rec; } }

        public override void OnDragStop(BmpViewControl obj)
        {
            if (m_drag)
            {
                m_drag = false;

                // Makes the size positive by moving the origin. Example: anchor (50,40) with width
                // -30 becomes width 30 and X = 50 - 30 = 20. A zero-size rectangle is left as is,
                // and DragEnd still runs.
                if (m_rec.Width != 0 && m_rec.Height != 0)
                {
                    if (m_rec.Width < 0)
                    {
                        m_rec.Width = -m_rec.Width;
                        m_rec.X = m_rec.X - m_rec.Width;
                    }
                    if (m_rec.Height < 0)
                    {
                        m_rec.Height = -m_rec.Height;
                        m_rec.Y = m_rec.Y - m_rec.Height;
                    }
                }

                DragEnd(obj);
            }
        }

        public override void OnMouseMove(BmpViewControl obj, MouseEventArgs me)
        {
            if (m_in || !m_act || !m_drag)
                return;
            m_in = true;
            // Offset from the anchor, which becomes the new signed width and height.
            int x = ToGlobal(obj, new Point(me.X, me.Y)).X - m_rec.Location.X;
            int y = ToGlobal(obj, new Point(me.X, me.Y)).Y - m_rec.Location.Y;
            // If the pointer is level with the anchor on either axis, the rectangle keeps its
            // previous size.
            if (x != 0 && y != 0)
            {
                Invalidate(obj);
                // Lets the invalidated area repaint before the new outline is drawn. m_drag is
                // checked again because the pumped messages may have ended the drag.
                Application.DoEvents();
                if (m_drag)
                {
                    m_rec.Width = x;
                    m_rec.Height = y;
                    DrawDragRect(obj);
                }
            }
            m_in = false;
        }

        /// <summary>
        /// Activating stores the current cursor and shows the cross; deactivating restores the
        /// stored one if there is one.
        /// </summary>
        public override void SetActive(BmpViewControl c, bool v)
        {
            if (v == false)
            {
                if (m_sv != null)
                    c.Cursor = m_sv;
            }
            else
            {
                m_sv = c.Cursor;
                c.Cursor = m_cur;
            }
            m_act = v;
        }

        public override void OnZoom(BmpViewControl obj, double zoom)
        {
            m_zoom = zoom;
        }

        public override void Invalidate(BmpViewControl c)
        {
            FrameTool.Invalidate(c, ToScreen(c, m_rec));
        }

        public static UInt32 ToBGRA(Color c)
        {
            NativeMethods.COLORREF cr = new NativeMethods.COLORREF(c);
            return cr.ColorDWORD;
        }

        /// <summary>
        /// Draws the four edges through the raw HDC with a gray XOR pen. The old ROP mode and pen
        /// are selected back before the pen is deleted and the HDC released.
        /// </summary>
        private void DrawDragRect(BmpViewControl obj)
        {
            Graphics gc = obj.CreateGraphics();
            Rectangle rec = ToScreen(obj, m_rec);

            int hdc = gc.GetHdc().ToInt32();
            int pen = NativeMethods.CreatePen(0, 1, BoxTool.ToBGRA(Color.Gray));
            int oldPen = NativeMethods.SelectObject(hdc, pen);
            int oldRop = NativeMethods.SetROP2(hdc, R2_XORPEN);
            NativeMethods.MoveToEx(hdc, rec.Location.X, rec.Location.Y, 0);
            NativeMethods.LineTo(hdc, rec.Location.X + rec.Width, rec.Location.Y);
            NativeMethods.LineTo(hdc, rec.Location.X + rec.Width, rec.Location.Y + rec.Height);
            NativeMethods.LineTo(hdc, rec.Location.X, rec.Location.Y + rec.Height);
            NativeMethods.LineTo(hdc, rec.Location.X, rec.Location.Y);
            NativeMethods.SetROP2(hdc, oldRop);
            NativeMethods.SelectObject(hdc, oldPen);
            NativeMethods.DeleteObject(pen);
            gc.ReleaseHdc();
            gc.Dispose();
        }

    }


    public class ZoomWindowTool : BoxTool
    {
        public ZoomWindowTool(bool u)
            : base(false)
        {
        }

        public override void OnDragStart(BmpViewControl obj,
            MouseEventArgs me)
        {
            if (!m_act)
                return;
            m_drag = true;
            m_rec.Location = ToGlobal(obj, new Point(me.X, me.Y));
            m_rec.Width = 0;
            m_rec.Height = 0;
        }

        /// <summary>
        /// Zooms so the dragged box fills the parent, using the smaller ratio so both sides fit.
        /// Example: parent 800x600 and box 200x100 give rx 4 and ry 6, so zoom 4. After DoEvents,
        /// Zoom is read back so the scroll offset uses the value the control holds. The box origin
        /// is then scaled by it, e.g. X 25 at zoom 4 scrolls to 100.
        /// </summary>
        public override void DragEnd(BmpViewControl obj)
        {
            Control parent = obj.Parent;
            Rectangle r = Rect;

            double zoom = obj.Zoom;
            int width = r.Width;
            int height = r.Height;
            if (width > 0 && height > 0)
            {
                int parentWidth = parent.Width;
                int parentHeight = parent.Height;
                double rx = parentWidth / (double)width;
                double ry = parentHeight / (double)height;
                double newzoom = rx < ry ? rx : ry;
                obj.Zoom = newzoom;
                Application.DoEvents();
                newzoom = obj.Zoom;
                obj.AutoScrollPosition = new Point(
                    (int)(r.X * newzoom), (int)(r.Y * newzoom));
            }
        }
    }


    /// ////Regions/////////////////////////////
    public class RegionsTool : BoxTool
    {
        /// <summary>
        /// (-1,-1) means no first corner has been chosen yet.
        /// </summary>
        private Point m_pt1;
        public RegionsTool(bool u)
            : base(false)
        {
            m_pt1 = new Point(-1, -1);
        }

        /// <summary>
        /// The drag handlers do nothing, so this tool draws no rubber band; corners arrive through
        /// AddPoint instead.
        /// </summary>
        public override void OnDragStart(BmpViewControl obj,
              MouseEventArgs me)
        {
        }
        public override void OnDragStop(BmpViewControl obj)
        {
        }
        public override void OnMouseMove(BmpViewControl obj, MouseEventArgs me)
        {
        }

        /// <summary>
        /// The first call stores a corner if GetPoint accepts the point. The second builds a
        /// rectangle from both corners in any order. Example: corners (10,30) and (4,12) give left
        /// 4, top 12, width 6, height 18. If either dimension is zero, the first corner is kept and
        /// the next point is awaited.
        /// </summary>
        public void AddPoint(MainBmpViewControl obj, Point pt)
        {
            if (m_pt1.X == -1 && m_pt1.Y == -1)
            {
                if (obj.GetPoint(pt.X, pt.Y, out m_pt1))
                    obj.Invalidate();
                return;
            }
            Point pt2;
            if (!obj.GetPoint(pt.X, pt.Y, out pt2))
                return;

            int Width = Math.Abs(pt2.X - m_pt1.X);
            int Height = Math.Abs(pt2.Y - m_pt1.Y);
            if (Width == 0 || Height == 0)
                return;
            int l = (pt2.X < m_pt1.X) ? pt2.X : m_pt1.X;
            int t = (pt2.Y < m_pt1.Y) ? pt2.Y : m_pt1.Y;
            Rectangle rect = new Rectangle(l, t, Width, Height);

            m_pt1 = new Point(-1, -1);
            obj.AddRect(rect);
        }
    }

    /// ////RegionsDrag/////////////////////////////
    public class RegionsDragTool : BoxTool
    {
        public RegionsDragTool(bool u)
            : base(false)
        {
        }

        public override void OnDragStart(BmpViewControl obj,
            MouseEventArgs me)
        {
            if (!m_act)
                return;
            m_drag = true;
            m_rec.Location = ToGlobal(obj, new Point(me.X, me.Y));
            m_rec.Width = 0;
            m_rec.Height = 0;
        }

        public override void DragEnd(BmpViewControl obj)
        {
            Rectangle r = Rect;
            // Skips boxes one pixel or less on either side. OnDragStop has already made the size
            // positive.
            if (r.Width <= 1 || r.Height <= 1)
                return;
            Point pt1 = new Point(r.Left, r.Top);
            Point pt2 = new Point(r.Right, r.Bottom);

            int width = pt2.X - pt1.X;
            int height = pt2.Y - pt1.Y;
            Rectangle rect = new Rectangle(pt1, new Size(width, height));
            // Only a MainBmpViewControl takes regions; on other controls the box is dropped.
            MainBmpViewControl mainView = obj as MainBmpViewControl;
            if (mainView != null)
                mainView.AddRect(rect);
        }
    }

    /// ////ScrollTool/////////////////////////////
    public class ScrollTool : Tool
    {
        private Cursor m_sv;
        private Point m_pt = Point.Empty;
        /// <summary>
        /// The open-hand cursor shows while the tool is active, and the closed hand while dragging.
        /// </summary>
        private Cursor m_cu = new Cursor(
            new MemoryStream(norlania.valsato.resources.Images.cursor_hand));
        private Cursor m_cud = new Cursor(
            new MemoryStream(norlania.valsato.resources.Images.cursor_handdown));


        public ScrollTool()
        {
        }

        public override void OnZoom(BmpViewControl obj, double zoom)
        {
        }

        public override void OnDragStart(BmpViewControl obj,
            MouseEventArgs me)
        {
            if (!m_act)
                return;
            // Screen coordinates of the press, compared with the release point in OnDragStop.
            m_pt = Cursor.Position;
            obj.Cursor = m_cud;
        }

        public override void OnDragStop(BmpViewControl obj)
        {
            obj.Cursor = m_cu;

            // Scrolls by the opposite of the cursor's movement so the content follows the hand.
            // AutoScrollPosition reads back negative but is set with positive values, hence
            // Math.Abs. Example: scrolled to (100,50) and dragged 30 right and 10 down gives
            // (70,40).
            Point p2 = Cursor.Position;
            int x2 = p2.X - m_pt.X;
            int y2 = p2.Y - m_pt.Y;
            p2 = obj.AutoScrollPosition;
            p2 = new Point(Math.Abs(p2.X), Math.Abs(p2.Y));
            p2.X -= x2;
            p2.Y -= y2;
            obj.AutoScrollPosition = p2;
        }

        public override void OnMouseMove(BmpViewControl obj, MouseEventArgs me)
        {
        }

        public override bool bDraw()
        {
            return false;
        }

        public override void Invalidate(BmpViewControl c)
        {
        }

        /// <summary>
        /// Swaps in the open-hand cursor on activation and restores the saved cursor on
        /// deactivation.
        /// </summary>
        public override void SetActive(BmpViewControl c, bool v)
        {
            Point p0 = ToScreen(c, m_pt);
            Invalidate(c);
            if (v == true)
            {
                m_sv = c.Cursor;
                c.Cursor = m_cu;
            }
            else if (m_sv != null)
                c.Cursor = m_sv;
            m_act = v;
        }
    }
}

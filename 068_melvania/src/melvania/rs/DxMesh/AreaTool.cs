/*
 * Lets a user drag out a rectangle on a control and hands it to a mesh provider as a marking
 * region. AreaRectTool is driven by repeated OnMouse calls. A left-button event while idle records
 * the start corner, and later events resize the rectangle and draw its outline straight onto the
 * control through GDI. The first event without the left button ends the drag, passes the rectangle
 * to MarkMesh and flags the scene as changed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using melvania.lib.Winc;

namespace melvania.rs.DxMesh
{
    public abstract class AreaTool
    {
        protected Control m_ctr;
        private Cursor m_cur;
        protected Color m_color = Color.Red;

        public Cursor Cursor { get { return m_cur; } }
        public AreaTool(Control ctr)
        {
            m_ctr = ctr;
            Assembly assembly = typeof(DxForm).Module.Assembly;
            m_cur = new Cursor(assembly.GetManifestResourceStream(
                      "bs.rs.DxMesh.Cur.Pen.cur"));
        }

        /// <summary>
        /// Swaps red and blue and clears alpha, which gives the 0x00BBGGRR layout that GDI pens
        /// take; for example, Color.Red (255,0,0) becomes FromArgb(0,0,0,255), which is 255.
        /// </summary>
        public static int ToBGRA(Color c)
        {
            return Color.FromArgb(0, c.B, c.G, c.R).ToArgb();
        }

        /// <summary>
        /// マウスイベント
        /// </summary>
        /// <returns>領域作成完了判定</returns>
        public abstract bool OnMouse(MouseEventArgs me, melvania.dx.DxMeshProvider.IMeshViewControl meshctrl, melvania.dx.DxMeshProvider.AREA a);

    }

    public class AreaRectTool : AreaTool
    {
        bool m_drag;
        Rectangle m_rec=new Rectangle();
        bool m_in;

        /// <summary>
        /// A new Region is built from m_rec on each read.
        /// </summary>
        public Region Region { get { return new Region(m_rec); } }

        public AreaRectTool(Control ctr) : base(ctr) { }

        /// <summary>
        /// Returns true only for the event that ends a drag. A left-button event while dragging
        /// goes to the move branch, as does any non-left event while idle, which OnMouseMove then
        /// ignores.
        /// </summary>
        public override bool OnMouse(MouseEventArgs me, melvania.dx.DxMeshProvider.IMeshViewControl meshctrl, melvania.dx.DxMeshProvider.AREA a)
        {
            if (!m_drag && me.Button == System.Windows.Forms.MouseButtons.Left)
                OnDragStart(me);
            else if (m_drag && me.Button != System.Windows.Forms.MouseButtons.Left)
            {
                OnDragStop(m_ctr,meshctrl,a);
                return true;
            }
            else
                OnMouseMove(m_ctr, me);
            return false;
        }

        private void OnDragStart(MouseEventArgs me)
        {
            m_drag = true;
            m_rec.Location = new Point(me.X, me.Y);
            m_rec.Width = 0;
            m_rec.Height = 0;
        }

        private void OnDragStop(Control obj, melvania.dx.DxMeshProvider.IMeshViewControl meshctrl, melvania.dx.DxMeshProvider.AREA a)
        {
            if (m_drag)
            {
                m_drag = false;
                if (m_rec.Width != 0 && m_rec.Height != 0)
                {
                    // Dragging up or left leaves negative sizes; for example, start X 50 with
                    // width -30 becomes width 30 and X 20.
                    if (m_rec.Width < 0) { m_rec.Width = -m_rec.Width; m_rec.X -= m_rec.Width; }
                    if (m_rec.Height < 0) { m_rec.Height = -m_rec.Height; m_rec.Y -= m_rec.Height; }
                }

                meshctrl.MeshProvider.MarkMesh(Region,a,meshctrl.MarkAreaHandler);
                meshctrl.SetSceneChanged();

            }
        }

        private void OnMouseMove(Control obj, MouseEventArgs me)
        {
            // m_in blocks re-entry, because Application.DoEvents below can dispatch another mouse
            // event into this method before it returns.
            if (m_in || !m_drag) return;
            m_in = true;

            Point pos = new Point(me.X, me.Y);
            int width = pos.X - m_rec.Location.X;
            int height = pos.Y - m_rec.Location.Y;

            if (width == 0 || height == 0) { m_in = false; return; }

            // Repaints the old outline's area first, so only the new rectangle is left drawn.
            Invalidate(obj);
            Application.DoEvents();

            if (m_drag)
            {

                m_rec.Width = width;
                m_rec.Height = height;

                DrawRect(obj);
            }
            m_in = false;
        }

        private void DrawRect(Control obj)
        {
            using (Graphics g = obj.CreateGraphics())
            {
                Rectangle r = m_rec;
                // The pen, raster mode and selected object are set on the raw device context, and
                // each is restored in reverse order before the handle is released.
                int hdc = (int)g.GetHdc();
                int hpen = NativeMethods.CreatePen((int)0, 1, ToBGRA(m_color));
                int hOldPen = NativeMethods.SelectObject(hdc, hpen);
                int borp = NativeMethods.SetROP2(hdc, 7);
                
                NativeMethods.MoveToEx(hdc, r.Location.X, r.Location.Y, 0);
                NativeMethods.LineTo(hdc, r.Location.X+r.Width, r.Location.Y);
                NativeMethods.LineTo(hdc, r.Location.X + r.Width, r.Location.Y+r.Height);
                NativeMethods.LineTo(hdc, r.Location.X, r.Location.Y+r.Height);
                NativeMethods.LineTo(hdc, r.Location.X, r.Location.Y);

                NativeMethods.SetROP2(hdc, borp);
                NativeMethods.SelectObject(hdc, hOldPen);
                NativeMethods.DeleteObject(hpen);
                g.ReleaseHdc((IntPtr)hdc);
            }
        }

        private void Invalidate(Control c)
        {
            // Takes the min and max of the edges because m_rec may have a negative width or height
            // mid-drag.
            c.Invalidate(Rectangle.FromLTRB(Math.Min(m_rec.Left, m_rec.Right), Math.Min(m_rec.Top, m_rec.Bottom),
                Math.Max(m_rec.Left, m_rec.Right), Math.Max(m_rec.Top, m_rec.Bottom)));
        }
    }

}

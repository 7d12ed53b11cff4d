/*
 * Base class for mouse-driven tools on a DXControl. Derived tools handle drag start and stop,
 * mouse moves, zoom changes and painting. The base class converts between client coordinates and
 * zoom-independent global coordinates, using the control's AutoScrollPosition and the shared
 * m_zoom factor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace melvania.rs.DxMesh
{
    public abstract class Tool3D
    {
        /// <summary>
        /// Set while a drag is in progress; ToolRect uses it to ignore mouse moves and stops that
        /// come outside a drag.
        /// </summary>
        protected bool m_drag = false;
        protected bool m_act = false;


        public abstract void OnMouseMove(melvania.dx.DxControl.DXControl obj, MouseEventArgs me);
        public abstract void OnDragStart(melvania.dx.DxControl.DXControl obj, MouseEventArgs me);
        public abstract void OnDragStop(melvania.dx.DxControl.DXControl obj);
        public abstract void OnZoom(melvania.dx.DxControl.DXControl obj, double zoom);
        public abstract void Invalidate(melvania.dx.DxControl.DXControl obj);
        public abstract void Draw(melvania.dx.DxControl.DXControl obj, Graphics g);
        public virtual bool bDraw() { return false; }

        /// <summary>
        /// Screen pixels per global unit, where 1 means no scaling; derived tools update it in
        /// OnZoom. It must be nonzero because the ToGlobal methods divide by it.
        /// </summary>
        protected double m_zoom = 1;

        /// <summary>
        /// Removes the scroll offset and then divides by zoom. For example, AutoScrollPosition.X =
        /// -100 (scrolled right), zoom 2 and v = 50 give (50 + 100) / 2 = 75; XToScreen(75) returns
        /// 150 - 100 = 50.
        /// </summary>
        public int XToGlobal(melvania.dx.DxControl.DXControl obj, int v)
        {
            v -= obj.AutoScrollPosition.X;
            return (int)Math.Round((double)v / m_zoom); ;
        }
        public int XToScreen(melvania.dx.DxControl.DXControl obj, int v)
        {
            // Scales first and adds the scroll offset afterwards, the reverse order of XToGlobal,
            // so the two undo each other up to rounding.
            v = (int)(Math.Round((double)v * m_zoom));
            return v + obj.AutoScrollPosition.X;
        }
        public int YToGlobal(melvania.dx.DxControl.DXControl obj, int v)
        {
            v -= obj.AutoScrollPosition.Y;
            return (int)Math.Round((double)v / m_zoom);
        }
        public int YToScreen(melvania.dx.DxControl.DXControl obj, int v)
        {
            v = (int)(Math.Round((double)v * m_zoom));
            return v + obj.AutoScrollPosition.Y;
        }
        /// <summary>
        /// Only the location gets the scroll offset; width and height are relative sizes, so they
        /// are only divided by zoom.
        /// </summary>
        public Rectangle ToGlobal(melvania.dx.DxControl.DXControl obj, Rectangle re)
        {
            re.Location = ToGlobal(obj, re.Location);
            re.Width = (int)Math.Round(re.Width / m_zoom);
            re.Height = (int)Math.Round(re.Height / m_zoom);
            return re;
        }
        public Rectangle ToScreen(melvania.dx.DxControl.DXControl obj, Rectangle re)
        {
            re.Location = ToScreen(obj, re.Location);
            re.Width = (int)Math.Round(re.Width * m_zoom);
            re.Height = (int)Math.Round(re.Height * m_zoom);
            return re;
        }
        public Point ToScreen(melvania.dx.DxControl.DXControl obj, Point pt)
        {
            pt.X = XToScreen(obj, pt.X);
            pt.Y = YToScreen(obj, pt.Y);
            return pt;
        }
        public Point ToGlobal(melvania.dx.DxControl.DXControl obj, Point pt)
        {
            pt.X = XToGlobal(obj, pt.X);
            pt.Y = YToGlobal(obj, pt.Y);
            return pt;
        }
    }
}

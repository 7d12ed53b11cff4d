/*
 * Shows a bitmap scaled so that its longer side spans 200 pixels, with a draggable frame that
 * marks a sub-area. It builds on the base control's zoom and painting. InitBirdsEyeBitmap must run
 * before the rectangle, callback, zoom and drawing members, because they all use the frame tool it
 * creates. Mouse down, mouse move and capture loss are forwarded to that tool.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BmpView
{
    public class BirdsEyeViewBitmap : BmpViewControl
    {

        FrameTool m_frameTool;
        public BirdsEyeViewBitmap()
            : base() { }
       /// <summary>
       /// Example: nx=1000, ny=500, mx=400, my=300 gives zoom 0.2 and an 80×60 frame at the origin.
       /// mx and my are clamped first, so the frame is never larger than the full area. m_zoom is
       /// assigned directly, so call this before SetBackground, which derives the scaled size from
       /// m_zoom.
       /// </summary>
       public void InitBirdsEyeBitmap(int nx, int ny, int mx, int my)
        {
            mx = Math.Min(nx, mx);
            my = Math.Min(ny, my);
            int mk = Math.Max(nx, ny);
            m_zoom=200.0 / mk;

            m_frameTool = new FrameTool(new Point(0, 0), new Size((int)Math.Floor(mx * m_zoom), (int)Math.Floor(my * m_zoom)));
            m_frameTool.SetActive(this, true);    
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_frameTool != null) this.m_frameTool.OnMouseMove(this, e);
        }

        public override void OnLostCapture()
        {
            if (m_frameTool != null) m_frameTool.OnDragStop(this);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (m_frameTool != null) m_frameTool.OnDragStart(this, e);
            Focus();
        }

        public Rectangle GetCurrentRectangle()
        {
            return m_frameTool.Rectangle;
        }

        public void SetCurrentRectangle(System.Drawing.Rectangle oldrec)
        {
            m_frameTool.Rectangle = oldrec;
            // Raises the frame's move notification so subscribers see the new rectangle as if the
            // frame had been dragged there.
            m_frameTool.OnMoveFrameTool(m_frameTool);
        }

        public void SetMoveCallback(MoveFrameToolHandler _onmove)
        {
            m_frameTool.OnMoveFrameTool += _onmove;
        }

        protected override void PoolToolsOnZoom()
        {
            m_frameTool.OnZoom(this, m_zoom);
        }


        protected override void DrawTools(Graphics g)
        {
            m_frameTool.Draw(this, g);
        }

        public FrameTool GetFrameTool()
        {
            return m_frameTool;
        }


    }
}

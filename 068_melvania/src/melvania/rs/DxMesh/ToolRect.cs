/*
 * Rubber-band rectangle tool. OnDragStart anchors a zero-size rectangle at the press point and
 * captures the mouse. OnMouseMove resizes it to the cursor and redraws an inverted frame on the
 * screen. OnDragStop erases the frame and flips any negative width or height, so Rect ends with
 * its origin at the top-left corner. Rect stays in the control's client coordinates; Draw and
 * Invalidate do nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace melvania.rs.DxMesh
{
    public class ToolRect : Tool3D
    {
        Rectangle m_rec = new Rectangle();
        public Rectangle Rect { get { return m_rec; } }
        public ToolRect() : base() { }

        public override void OnDragStart(melvania.dx.DxControl.DXControl obj, MouseEventArgs me)
        {
            if (!m_drag)
            {
                m_drag = true;
                // The anchor is the press point in client coordinates, and it keeps zero size
                // until the first move.
                m_rec = new Rectangle(new Point(me.X, me.Y), new Size());
                // DrawReversibleFrame inverts pixels, so drawing the same frame twice erases it;
                // every draw here is matched by an erase in OnMouseMove or OnDragStop.
                DrawRect(obj);
                m_in = 0;
                obj.Capture = true;
            }
        }
        public override void OnDragStop(melvania.dx.DxControl.DXControl obj)
        {
            if (m_drag)
            {
                // Erases the last frame drawn before the rectangle is normalized.
                DrawRect(obj);
                // A zero-size rectangle is left as it is. Otherwise, for example, X = 100 with
                // Width = -30 becomes Width 30 and X 70.
                if (m_rec.Width != 0 && m_rec.Height != 0)
                {
                    if (m_rec.Width < 0)
                    {
                        m_rec.Width = -m_rec.Width;
                        m_rec.X -= m_rec.Width;
                    }
                    if (m_rec.Height < 0)
                    {
                        m_rec.Height = -m_rec.Height;
                        m_rec.Y -= m_rec.Height;
                    }
                }
                obj.Capture = false;
                m_drag = false;
            }
        }

        #region IDXTool Members

        /// <summary>
        /// Re-entrancy guard for OnMouseMove. Interlocked.Exchange returns the old value, so only a
        /// call that finds 0 goes on; calls that overlap are dropped.
        /// </summary>
        int m_in = 0;
        public override void OnMouseMove(melvania.dx.DxControl.DXControl obj, MouseEventArgs me)
        {
            if (m_drag && Interlocked.Exchange(ref m_in, 1) == 0)
            {
                Point pt = new Point(me.X, me.Y);

                // Moves outside the client area are ignored, so the rectangle keeps its last size
                // from inside the control.
                if (obj.ClientRectangle.Contains(pt))
                {
                    // Erases the old frame, resizes the rectangle, then draws the new frame,
                    // leaving exactly one frame visible.
                    DrawRect(obj);
                    m_rec.Width = pt.X - m_rec.Location.X;
                    m_rec.Height = pt.Y - m_rec.Location.Y;
                    DrawRect(obj);
                }

                Interlocked.Exchange(ref m_in, 0);
            }
        }

        public override void OnZoom(melvania.dx.DxControl.DXControl obj, double zoom)
        {
            m_zoom = zoom;
        }

        public override void Draw(melvania.dx.DxControl.DXControl obj, Graphics g)
        {
        }
        public override void Invalidate(melvania.dx.DxControl.DXControl c)
        {
        }

        #endregion
        private void DrawRect(melvania.dx.DxControl.DXControl obj)
        {
            // DrawReversibleFrame works in screen coordinates, so only the location is converted
            // with PointToScreen; during a drag the size may be negative.
            Rectangle rc = new Rectangle(obj.PointToScreen(m_rec.Location), m_rec.Size);
            ControlPaint.DrawReversibleFrame(rc, obj.BackColor, FrameStyle.Thick);
        }
        /// <summary>
        /// Holds a Rectangle value inside a class instance, which gives it reference semantics.
        /// </summary>
        public class ORect
        {
            public Rectangle m_R;
            public ORect(Rectangle rec)
            {
                m_R = rec;
            }
        }
    }
}

/*
 * Provides mouse tools for a DXControl view, with conversions between screen positions and global
 * coordinates that undo the scroll offset and then divide by the tool's zoom. ToolRect draws a
 * rubber-band selection. A drag start records the corner and captures the mouse, each move erases
 * and redraws an inverted frame, and a drag stop erases the frame and normalizes the rectangle
 * that Rect exposes.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using melvania.dx.DxControl;

namespace melvania.rs.DxMesh
{
	public abstract class Tool3D
	{
		protected double m_zoom = 1.0;
		protected bool m_drag = false, m_act = false;

		public abstract void OnMouseMove(DXControl obj, MouseEventArgs me);
		public abstract void OnDragStart(DXControl obj, MouseEventArgs me);
		public abstract void OnDragStop(DXControl obj);
		public abstract void OnZoom(DXControl obj, double zoom);
		public abstract void Invalidate(DXControl obj);

		public abstract void Draw(DXControl obj, Graphics g);

		public virtual bool bDraw()
		{
			return false;
		}

		/// <summary>
		/// AutoScrollPosition is negative when the view is scrolled, so subtracting it adds the
		/// offset. With zoom 2 and a scroll X of -100, screen 50 maps to (50+100)/2 = 75, and
		/// XToScreen maps 75 back to 50.
		/// </summary>
		public int XToGlobal(DXControl obj, int v)
		{
			v -= obj.AutoScrollPosition.X;

			return (int)Math.Round(v/m_zoom);
		}

		public int XToScreen(DXControl obj, int v)
		{
			v = (int)Math.Round(v*m_zoom);
			return v+obj.AutoScrollPosition.X;
		}

		public int YToGlobal(DXControl obj, int v)
		{
			v -= obj.AutoScrollPosition.Y;

			return (int)Math.Round(v/m_zoom);
		}

		public int YToScreen(DXControl obj, int v)
		{
			v = (int)Math.Round(v*m_zoom);
			return v+obj.AutoScrollPosition.Y;
		}

		public Rectangle ToGlobal(DXControl obj, Rectangle re)
		{
			re.Location = ToGlobal(obj, re.Location);
			re.Width = (int)Math.Round(re.Width/m_zoom);
			re.Height = (int)Math.Round(re.Height/m_zoom);

			return re;
		}

		public Rectangle ToScreen(DXControl obj, Rectangle re)
		{
			re.Location = ToScreen(obj, re.Location);
			re.Width = (int)Math.Round(re.Width*m_zoom);
			re.Height = (int)Math.Round(re.Height*m_zoom);

			return re;
		}

		public Point ToScreen(DXControl obj, Point pt)
		{
			pt.X = XToScreen(obj, pt.X);
			pt.Y = YToScreen(obj, pt.Y);

			return pt;
		}

		public Point ToGlobal(DXControl obj, Point pt)
		{
			pt.X = XToGlobal(obj, pt.X);
			pt.Y = YToGlobal(obj, pt.Y);

			return pt;
		}
	}


	public class ToolRect : Tool3D
	{
		public ToolRect()
		{
		}

		public Rectangle Rect
		{
			get
			{
				return m_rec;
			}
		}

		private int m_in = 0;

		Rectangle m_rec = new Rectangle();

		public override void OnDragStart(DXControl obj, MouseEventArgs me)
		{
			if (!m_drag)
			{
				m_drag = true;

				// The rectangle is kept in the client coordinates of the mouse event and is not
				// converted to global ones.
				m_rec = new Rectangle(new Point(me.X, me.Y), new Size());

				DrawRect(obj);

				m_in = 0;
				obj.Capture = true;
			}
		}

		public override void OnDragStop(DXControl obj)
		{
			if (m_drag)
			{
				DrawRect(obj);

				// A negative size from dragging up or left is flipped so that X and Y become the
				// top-left corner. When either side is zero, neither side is flipped.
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

		public override void OnMouseMove(DXControl obj, MouseEventArgs me)
		{
			// The Interlocked flag skips a move that arrives while another move is still
			// redrawing. Moves outside the client area leave the rectangle unchanged.
			if (m_drag && Interlocked.Exchange(ref m_in, 1) == 0)
			{
				Point pt = new Point(me.X, me.Y);

				Rectangle rec = obj.ClientRectangle;

				if (rec.Contains(pt))
				{
					DrawRect(obj);

					m_rec.Width = pt.X - m_rec.Location.X;
					m_rec.Height = pt.Y - m_rec.Location.Y;

					DrawRect(obj);
				}

				Interlocked.Exchange(ref m_in, 0);
			}
		}

		public override void OnZoom(DXControl obj, double zoom)
		{
			m_zoom = zoom;
		}

		public override void Draw(DXControl obj, Graphics g)
		{
		}

		public override void Invalidate(DXControl c)
		{
		}

		private void DrawRect(DXControl obj)
		{
			// DrawReversibleFrame takes screen coordinates and inverts pixels, so drawing the same
			// frame twice erases it. This is why every size change is bracketed by two calls.
			Rectangle rec = new Rectangle(obj.PointToScreen(m_rec.Location), m_rec.Size);

			ControlPaint.DrawReversibleFrame(rec, obj.BackColor, FrameStyle.Thick);
		}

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

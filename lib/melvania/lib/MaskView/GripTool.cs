/*
 * Marks one clicked point on a MaskView with a small crosshair and reports it through Action.
 * OnDragStart erases the old cross, stores the point in global coordinates, draws the new cross
 * and calls Action with the view's point as sender. Invalidate and Draw share m_sz, so the
 * repainted square covers the whole cross.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using melvania.lib.Winc;
using ModColor = System.Drawing.Color;
using ModCursor = System.Windows.Forms.Cursor;

namespace melvania.lib.MaskView
{
	public class GripTool : Tool
	{
		private ModCursor m_cu = new ModCursor(typeof(CornerTool).Module.Assembly.GetManifestResourceStream("melvania.lib.MaskView.img.Corner.cur"));

		private Point m_pt = Point.Empty;
		/// <summary>
		/// Half-length of the cross arms: with 4, each arm spans 9 pixels because LineTo stops
		/// short of its end point, matching Invalidate's 9x9 square.
		/// </summary>
		private int m_sz = 4;
		/// <summary>
		/// Only red, green and blue reach the pen; ToBGRA drops the alpha.
		/// </summary>
		private ModColor m_c = ModColor.FromArgb(200, 255, 255, 255);
		private ModCursor m_sv;
		public EventHandler Action;

		public GripTool()
		{
		}

		public override void OnZoom(MaskView obj, double zoom)
		{
			m_zoom = zoom;
		}

		public override void OnDragStart(MaskView obj, MouseEventArgs me)
		{
			if (!m_act)
			{
				return;
			}
			Invalidate(obj);
			m_pt = new Point(me.X, me.Y);
			m_pt = ToGlobal(obj, m_pt);
			Graphics graphics = obj.CreateGraphics();
			Draw(obj, graphics);
			graphics.Dispose();
			if (Action != null)
			{
				Point pt;
				obj.GetPoint(me.X, me.Y, out pt);
				Action(pt, null);
			}
		}

		public override void OnDragStop(MaskView obj)
		{
		}

		public override void OnMouseMove(MaskView obj, MouseEventArgs me)
		{
			if (m_act)
			{
				// Swaps the cursor once on the first move while active and restores it once the
				// tool is deactivated.
				if (m_sv == null)
				{
					m_sv = obj.Cursor;
					obj.Cursor = m_cu;
				}
			}
			else if (m_sv != null)
			{
				obj.Cursor = m_sv;
				m_sv = null;
			}
		}

		public override void Invalidate(MaskView c)
		{
			Point point = ToScreen(c, m_pt);
			c.Invalidate(new Rectangle(point.X - m_sz, point.Y - m_sz, m_sz * 2 + 1, m_sz * 2 + 1));
		}

		public override void Draw(MaskView obj, Graphics g)
		{
			if (!m_act)
			{
				return;
			}
			Point point = ToScreen(obj, m_pt);
			int hdc = (int)g.GetHdc();
			int hObject = NativeMethods.CreatePen(0, 1, BoxTool.ToBGRA(m_c));
			int oldPen = NativeMethods.SelectObject(hdc, hObject);
			int oldRop = NativeMethods.SetROP2(hdc, 7);
			NativeMethods.MoveToEx(hdc, point.X - m_sz, point.Y, 0);
			NativeMethods.LineTo(hdc, point.X + m_sz + 1, point.Y);
			NativeMethods.MoveToEx(hdc, point.X, point.Y - m_sz, 0);
			NativeMethods.LineTo(hdc, point.X, point.Y + m_sz + 1);
			NativeMethods.SetROP2(hdc, oldRop);
			NativeMethods.SelectObject(hdc, oldPen);
			NativeMethods.DeleteObject(hObject);
			g.ReleaseHdc();
		}

		public override void SetActive(MaskView c, bool v)
		{
			ToScreen(c, m_pt);
			Invalidate(c);
			if (v)
			{
				m_sv = c.Cursor;
				c.Cursor = m_cu;
			}
			else if (m_sv != null)
			{
				c.Cursor = m_sv;
			}
			m_act = v;
		}

		public double Zoom
		{
			get
			{
				return m_zoom;
			}
		}
	}
}

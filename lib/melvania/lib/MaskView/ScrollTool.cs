/*
 * Pans a scrollable MaskView by dragging. The screen cursor position is taken on press, and on
 * release the scroll position moves by the whole drag distance, with no scrolling in between.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ModCursor = System.Windows.Forms.Cursor;

namespace melvania.lib.MaskView
{
	public class ScrollTool : Tool
	{
		private ModCursor m_cu = new ModCursor(typeof(CornerTool).Module.Assembly.GetManifestResourceStream("melvania.lib.MaskView.img.Hand.cur"));

		private ModCursor m_cud = new ModCursor(typeof(CornerTool).Module.Assembly.GetManifestResourceStream("melvania.lib.MaskView.img.HandDown.cur"));

		private Point m_pt = Point.Empty;
		private ModCursor m_sv;

		public ScrollTool()
		{
		}

		public override void OnZoom(MaskView obj, double zoom)
		{
		}

		public override void OnDragStart(MaskView obj, MouseEventArgs me)
		{
			if (m_act)
			{
				m_pt = Cursor.Position;
				obj.Cursor = m_cud;
			}
		}

		public override void OnDragStop(MaskView obj)
		{
			obj.Cursor = m_cu;
			Point position = Cursor.Position;
			int dx = position.X - m_pt.X;
			int dy = position.Y - m_pt.Y;
			position = obj.AutoScrollPosition;
			// AutoScrollPosition reads back negative offsets but is set with positive ones; e.g.
			// at (-100,-50), a drag of 30 right and 10 down sets (70,40).
			position = new Point(System.Math.Abs(position.X), System.Math.Abs(position.Y));
			position.X -= dx;
			position.Y -= dy;
			obj.AutoScrollPosition = position;
		}

		public override void OnMouseMove(MaskView obj, MouseEventArgs me)
		{
		}

		public override bool bDraw()
		{
			return false;
		}

		public override void Invalidate(MaskView c)
		{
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

		public override void Draw(MaskView obj, Graphics g)
		{
		}
	}
}

/*
 * BoxTool's rubber band with undo turned off through base(false); the drag needs no active layer
 * and always uses opaque green.
 */
using System.Drawing;
using System.Windows.Forms;

namespace melvania.lib.MaskView
{
	public class ZoomWindowTool : BoxTool
	{
		public ZoomWindowTool(bool u)
			: base(false)
		{
		}

		public override void OnDragStart(MaskView obj, MouseEventArgs me)
		{
			if (m_act)
			{
				m_drag = true;
				m_color = Color.FromArgb(255, 0, 255, 0);
				m_rec.Location = ToGlobal(obj, new Point(me.X, me.Y));
				m_rec.Width = 0;
				m_rec.Height = 0;
			}
		}
	}
}

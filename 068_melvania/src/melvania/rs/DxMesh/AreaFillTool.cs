/*
 * Flood-fills a mesh area at the point where a left-button drag ends. OnMouse records the pointer
 * on every event, and a left press starts the drag. The first later event without the left button
 * calls FillMesh at the last recorded point, and the scene is marked changed only when FillMesh
 * reports success.
 */
using System.Drawing;
using melvania.dx.DxMeshProvider;

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// 填充区域工具
	/// </summary>
	public class AreaFillTool : AreaTool
	{
		private bool m_drag = false; // 调整区域开始标志
		private Point m_pt = new Point();

		public AreaFillTool(System.Windows.Forms.Control ctr) : base(ctr) { }

		public override bool OnMouse(System.Windows.Forms.MouseEventArgs me, IMeshViewControl meshctrl, AREA a)
		{
			m_pt.X = me.X;
			m_pt.Y = me.Y;
			if (!m_drag && me.Button == System.Windows.Forms.MouseButtons.Left)
				OnDragStart(me);
			else if (m_drag && me.Button != System.Windows.Forms.MouseButtons.Left)
			{
				OnDragStop(m_ctr, meshctrl, a);
				return true;
			}
			return false;
		}

		private void OnDragStart(System.Windows.Forms.MouseEventArgs me)
		{
			m_drag = true;
		}

		private void OnDragStop(System.Windows.Forms.Control obj, IMeshViewControl meshctrl, AREA a)
		{
			if (m_drag)
			{
				m_drag = false;
				if (meshctrl.MeshProvider.FillMesh(m_pt.X, m_pt.Y, a, meshctrl.FillAreaHandler))
					meshctrl.SetSceneChanged();
			}
		}
	}
}

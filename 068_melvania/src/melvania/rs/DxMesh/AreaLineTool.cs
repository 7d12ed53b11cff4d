/*
 * Turns the stroke collected by AreaRegionTool into a polyline: on release the points go to
 * DrawLine, with the constructor's flag passed as its fill argument, and the scene is always
 * marked changed.
 */
using melvania.dx.DxMeshProvider;

namespace melvania.rs.DxMesh
{
	public class AreaLineTool : AreaRegionTool
	{
		private bool m_filltriangle;
		public AreaLineTool(System.Windows.Forms.Control ctr, bool fill) : base(ctr)
		{
			m_filltriangle = fill;
		}

		protected override void OnDragStop(System.Windows.Forms.Control obj, IMeshViewControl meshctrl, AREA a)
		{
			if (m_drag)
			{
				m_drag = false;
				System.Drawing.Point[] pts = (System.Drawing.Point[])m_pts.ToArray(typeof(System.Drawing.Point));
				meshctrl.MeshProvider.DrawLine(pts, a, m_filltriangle, meshctrl.MarkAreaHandler);
				meshctrl.SetSceneChanged();
			}
		}
	}
}

using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using melvania.dx.DxMeshProvider;
using melvania.lib.Layers;

using melvania.lib.Winc;


namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Summary description for AreaLineTool.
	/// </summary>

public class AreaLineTool : AreaRegionTool
{
	private bool m_filltriangle;

	public AreaLineTool(Control ctr, bool fill) : base(ctr)
	{
		m_filltriangle = fill;
	}

	//Mark the current img and then delete it, if m_drag == true.
	//
	protected override void OnDragStop(Control obj, IMeshViewControl meshctrl, AREA a)
	{
		if(m_drag)
		{
		    m_drag = false;

			meshctrl.MeshProvider.DrawLine((Point[])m_pts.ToArray(typeof(Point)), a, m_filltriangle, meshctrl.MarkAreaHandler);
			meshctrl.SetSceneChanged();
		}
	}

} //class
}

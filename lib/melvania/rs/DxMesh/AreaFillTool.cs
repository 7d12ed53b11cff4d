/*
 * Flood-fill tool for the mesh view that records the mouse position on every event. A left-button
 * event starts a drag, and the first later event without the left button ends it. On that event
 * the mesh provider fills from the last recorded point, and the scene is flagged as changed only
 * if the fill succeeded.
 */
using System.Windows.Forms;
using System.Drawing;
using melvania.dx.DxMeshProvider;
using melvania.lib.Layers;


namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Summary description for AreaFillTool.
	/// </summary>
	/// 
public class AreaFillTool : AreaTool
{

	public AreaFillTool(Control ctr) : base(ctr) {}

	bool m_drag = false;
	Point m_pt = new Point();


	public override bool OnMouse(MouseEventArgs me, IMeshViewControl meshctrl, AREA a)
	{
		// Stored before the state checks, so the fill point is the position of the event that ends
		// the drag.
		m_pt.X = me.X; m_pt.Y = me.Y;
		if(!m_drag && me.Button == MouseButtons.Left)
			OnDragStart(me);
		else
			if(m_drag && me.Button != MouseButtons.Left)
			{
				OnDragStop(m_ctr, meshctrl, a);
				return true;
			}

	  return false;
	}

	private void OnDragStart(MouseEventArgs me)
	{
		m_drag = true;
	}

	//Mark the current img and then delete it, if m_drag == true.
	//
	private void OnDragStop(Control obj, IMeshViewControl meshctrl, AREA a)
	{
		if(m_drag)
		{
		    m_drag = false;

		    // FillMesh returning false leaves the scene unflagged, so nothing is redrawn for a
		    // failed fill.
		    if(meshctrl.MeshProvider.FillMesh(m_pt.X, m_pt.Y, a, meshctrl.FillAreaHandler))
				meshctrl.SetSceneChanged();
		}
	}
}
}

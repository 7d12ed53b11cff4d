using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using melvania.dx.DxMeshProvider;
using melvania.lib.Layers;

using melvania.lib.Winc;


namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Marks the mesh inside a freehand region drawn on the viewcontrol.
	/// </summary>
	/// 

public class AreaRegionTool : AreaTool
{
	/// <summary>
	/// SetROP2 mode that XORs the pen colour with the screen pixels, so the trace shows on any
	/// background.
	/// </summary>
	private const int R2_XORPEN = 7;

	public AreaRegionTool(Control ctr) : base(ctr) {}

	protected bool m_drag = false;
	protected ArrayList m_pts = new ArrayList();

	public Region Region
	{
		get
		{
			Region rgn;
			// With fewer than two points the getter returns an empty region.
			if(m_pts.Count > 1)
			{
				// Point type 0x00 starts the figure and 0x01 adds a line segment to each later
				// point, so 3 points give {0,1,1} and the Region fills the outline's interior.
				byte[] types = new byte[m_pts.Count];
				types[0] = 0x00;
				for(int i=1;i<types.Length;i++)
					types[i] = 0x01;

				GraphicsPath p = new GraphicsPath((Point[])m_pts.ToArray(typeof(Point)), types); 
				rgn = new Region(p);
			}
			else
				rgn = new Region(); //empty region
			
			return rgn;
		}
	}

	public override bool OnMouse(MouseEventArgs me, IMeshViewControl meshctrl, AREA a)
	{
		bool ret = false;

		// A left-button event while idle starts a new trace. The first non-left event while
		// dragging ends it and returns true.
		if(!m_drag && me.Button == MouseButtons.Left)
			OnDragStart(me);
		else
			if(m_drag && me.Button != MouseButtons.Left)
			{
				OnDragStop(m_ctr, meshctrl, a);
				ret = true; //done
			}
			else
				OnMouseMove(m_ctr, me);

	  return ret;
	}


	private void OnDragStart(MouseEventArgs me)
	{
		m_drag = true;
		m_pts.Clear();
		m_pts.Add(new Point(me.X, me.Y));
	}


	//Mark the current img and then delete it, if m_drag == true.
	//
	protected virtual void OnDragStop(Control obj, IMeshViewControl meshctrl, AREA a)
	{
		if(m_drag)
		{
		    m_drag = false;

			meshctrl.MeshProvider.MarkMesh(this.Region, a, meshctrl.MarkAreaHandler);
			meshctrl.SetSceneChanged();
		}
	}


	//Line will be drawn as soon as the left-mouse-button is still down and the cursor moves on the screen.
	//
	private void OnMouseMove(Control obj, MouseEventArgs me)
	{
		if(!m_drag) return;

		Point pt = new Point(me.X, me.Y);

		//Only add the point, if the previous one is a different one.
		if(m_pts.Count == 0 || (m_pts.LastIndexOf(pt) != m_pts.Count - 1))
			m_pts.Add(pt);

		// The old outline's area is repainted and DoEvents lets that paint run before the new XOR
		// line is drawn on top. Otherwise the pending paint would wipe the new line.
		Invalidate(obj); //paint the previous line --> FADED line

		Application.DoEvents(); //need it to see the faded lines

		// DoEvents may have dispatched a stop event, so m_drag is checked again.
		if(m_drag)
		{
			DrawRegion(obj);
			//wright after the invalidate-render into the client area.
		}
	}


	private void DrawRegion(Control obj)
	{
		if(m_pts.Count > 1)
		{
			Graphics gtmp = obj.CreateGraphics();
			Point[] pts = (Point[])m_pts.ToArray(typeof(Point));

			int dc = (int)gtmp.GetHdc();
			int hPen = NativeMethods.CreatePen(NativeMethods.PS_SOLID, 1, ToBGRA(m_color));
			int hOld = NativeMethods.SelectObject(dc, hPen);
		    int ROP = NativeMethods.SetROP2(dc, R2_XORPEN); 
			NativeMethods.MoveToEx(dc, pts[0].X, pts[0].Y, 0);
			for(int i=1;i<pts.Length;i++)
				NativeMethods.LineTo(dc, pts[i].X, pts[i].Y);
			// The old ROP mode and pen are restored before the pen is deleted, so the pen is no
			// longer selected into the DC when it is freed.
			NativeMethods.SetROP2(dc, ROP);
			NativeMethods.SelectObject(dc, hOld);
			NativeMethods.DeleteObject(hPen);
		
			gtmp.ReleaseHdc((IntPtr)dc);
			gtmp.Dispose();
		}
	}


	private void Invalidate(Control c)
	{
		c.Invalidate(this.Region);
	}
}


}

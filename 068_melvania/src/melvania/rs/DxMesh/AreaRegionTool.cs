/*
 * Lets the user draw a freehand outline with the left button held and, on release, marks the mesh
 * inside the enclosed region. OnMouse routes events: a left press clears and seeds m_pts, and
 * later events append points and redraw the outline. The first event without the left button ends
 * the drag and calls OnDragStop, which subclasses can override.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Drawing.Drawing2D;
using melvania.dx;
using melvania.dx.DxMeshProvider;
using melvania.lib.Winc;

namespace melvania.rs.DxMesh
{
	public class AreaRegionTool : AreaTool
	{
		private const int PS_SOLID = 0;
		private const int R2_XORPEN = 7;

		protected bool m_drag = false; // 调整区域开始标志

		protected ArrayList m_pts       = new ArrayList(); // 调整区域边界点

		public AreaRegionTool(System.Windows.Forms.Control ctr)
			: base(ctr) { }

		public Region Region
		{
			get
			{
				// Fewer than two points give new Region(), which in .NET is infinite, so
				// Invalidate then repaints the whole control.
				if (m_pts.Count > 1)
				{
					// The first point starts the figure and each later one adds a line segment;
					// Region fills the path as if it were closed back to the start.
					byte[] pb = new byte[m_pts.Count];
					pb[0] = (byte)PathPointType.Start;
					int i = 1;
					for (; i < pb.Length; ++i)
						pb[i] = (byte)PathPointType.Line;
					GraphicsPath p = new GraphicsPath((Point[])m_pts.ToArray(typeof(Point)), pb);
					return new Region(p);
				}
				return new Region();
			}
		}

		public override bool OnMouse(System.Windows.Forms.MouseEventArgs me, IMeshViewControl meshctrl, AREA a)
		{
			if (!m_drag && me.Button == System.Windows.Forms.MouseButtons.Left)
				OnDragStart(me);
			else if (m_drag && me.Button != System.Windows.Forms.MouseButtons.Left)
			{
				OnDragStop(m_ctr, meshctrl, a);
				return true;
			}
			else
				OnMouseMove(m_ctr, me);
			return false;
		}

		private void OnDragStart(System.Windows.Forms.MouseEventArgs me)
		{
			m_drag = true;
			m_pts.Clear();
			m_pts.Add(new Point(me.X, me.Y));
		}

		protected virtual void OnDragStop(System.Windows.Forms.Control obj, IMeshViewControl meshctrl, AREA a)
		{
			if (m_drag)
			{
				m_drag = false;
				meshctrl.MeshProvider.MarkMesh(Region, a, meshctrl.MarkAreaHandler);
				meshctrl.SetSceneChanged();
			}
		}

		private void OnMouseMove(System.Windows.Forms.Control obj, System.Windows.Forms.MouseEventArgs me)
		{
			if (!m_drag)
				return;
			Point pt = new Point(me.X, me.Y);
			// Skips a point equal to the last one, for example a second event at the same pixel.
			if (m_pts.Count == 0 || m_pts.LastIndexOf(pt) != m_pts.Count - 1)
				m_pts.Add(pt);
			Invalidate(obj);
			// DoEvents lets the invalidated area repaint, erasing the old outline, and may also
			// deliver the release that ends the drag, which is why m_drag is checked again before
			// drawing.
			System.Windows.Forms.Application.DoEvents();
			if (m_drag)
				DrawRegion(obj);
		}

		private void DrawRegion(System.Windows.Forms.Control obj)
		{
			if (m_pts.Count > 1)
			{
				System.Drawing.Graphics gs = obj.CreateGraphics();
				Point[] pts = (Point[])m_pts.ToArray(typeof(Point));
				int hdc = (int)gs.GetHdc();
				int pen = NativeMethods.CreatePen(PS_SOLID, 1, ToBGRA(m_color));
				int obp = NativeMethods.SelectObject(hdc, pen);
				int o2 = NativeMethods.SetROP2(hdc, R2_XORPEN);
				NativeMethods.MoveToEx(hdc, pts[0].X, pts[0].Y, 0);
				for (int i = 1; i < pts.Length; ++i)
					NativeMethods.LineTo(hdc, pts[i].X, pts[i].Y);
				NativeMethods.SetROP2(hdc, o2);
				NativeMethods.SelectObject(hdc, obp);
				NativeMethods.DeleteObject(pen);
				gs.ReleaseHdc((IntPtr)hdc);
				gs.Dispose();
			}
		}

		private void Invalidate(System.Windows.Forms.Control c)
		{
			c.Invalidate(Region);
		}
	}
}

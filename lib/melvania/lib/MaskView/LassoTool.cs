/*
 * Paints or erases a freehand polygon in the view's edited mask. During a drag, pointer positions
 * collect in m_pts in control coordinates and each new segment is drawn straight onto the screen.
 * On release they are converted to global coordinates, turned into a closed Region and filled scan
 * by scan. The whole view is then repainted and an undo record holding a snapshot of the mask is
 * registered.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using melvania.lib.GUIInterfaces;
using melvania.lib.Winc;
using norlania.lib.math.geom;
using ModColor = System.Drawing.Color;
using ModCursor = System.Windows.Forms.Cursor;

namespace melvania.lib.MaskView
{
	public class LassoTool : Tool
	{
		private static ModCursor m_curE = new ModCursor(typeof(PenTool).Module.Assembly.GetManifestResourceStream("melvania.lib.MaskView.img.Erase.cur"));
		private static ModCursor m_curP = new ModCursor(typeof(PenTool).Module.Assembly.GetManifestResourceStream("melvania.lib.MaskView.img.lasso.cur"));

		private ModCursor m_sv;
		private ModColor m_ce = ModColor.Black;
		private ArrayList m_pts = new ArrayList();
		/// <summary>
		/// m_erase is the tool's default mode; m_tmperase is the mode of the current drag.
		/// </summary>
		private bool m_erase;
		private bool m_tmperase;

		public LassoTool(bool erase)
		{
			m_erase = erase;
		}

		public override void OnDragStart(MaskView obj, MouseEventArgs me)
		{
			if (!m_act || obj.ActiveLayer == null)
			{
				return;
			}
			m_ce = ((me.Button == MouseButtons.Left) ? obj.ActiveColor : ModColor.FromArgb(255, 0, 0, 0));
			m_drag = true;
			m_pts.Clear();
			// The right button inverts the default, so in an erase tool the left button erases and
			// the right button paints.
			m_tmperase = (me.Button == MouseButtons.Right);
			if (m_erase)
			{
				m_tmperase = !m_tmperase;
			}
			// A temporary cursor shows only when the drag uses the opposite mode; OnDragStop swaps
			// it back.
			if (m_tmperase != m_erase)
			{
				obj.Cursor = (m_tmperase ? m_curE : m_curP);
			}
			m_pts.Add(new Point(me.X, me.Y));
		}

		private void FillRegion(BitMask msk, Region re)
		{
			RectangleF[] regionScans = re.GetRegionScans(new Matrix());
			foreach (RectangleF item in regionScans)
			{
				// Scan rectangles are truncated to whole cells, and each one sets cells when
				// painting or clears them when erasing.
				FillRectangle(msk, (int)item.X, (int)item.Y, (int)item.Width, (int)item.Height, !m_tmperase);
			}
		}

		public override void OnDragStop(MaskView obj)
		{
			if (m_drag)
			{
				m_drag = false;
				if (m_tmperase != m_erase)
				{
					obj.Cursor = (m_tmperase ? m_curP : m_curE);
				}
				// A single click leaves one point and fills nothing.
				if (m_pts.Count > 1)
				{
					PtsToGlobal(obj);
					FillRegion(obj.Edt, Region);
					// Repaints the whole view, since no bounds are tracked; the undo record
					// likewise carries Rectangle.Empty, so EdCmdInvBmpL repaints everything.
					obj.Invalidate();
					// Snapshot taken after the fill; EdCmdSetBmpL passes it to AllSame.
					BitMask sv = new BitMask(obj.Edt);
					object[] init_args = new object[4]
					{
						obj,
						this,
						sv,
						System.Drawing.Rectangle.Empty
					};
					XUndoI xUndoI = new XUndoI(typeof(LassoTool), "EdCmdSetBmpL", "EdCmdInvBmpL", init_args);
					if (obj.CanUndo)
					{
						obj.addUndo(xUndoI);
						return;
					}
					Control topLevelControl = obj.TopLevelControl;
					IUndo iUndo = topLevelControl as IUndo;
					if (iUndo == null)
					{
						IGetIUndo getIUndo = topLevelControl as IGetIUndo;
						if (getIUndo != null)
						{
							iUndo = getIUndo.GetIUndo();
						}
					}
					if (iUndo != null)
					{
						iUndo.addUndo(xUndoI);
					}
				}
			}
		}

		public override void OnMouseMove(MaskView obj, MouseEventArgs me)
		{
			if (m_act)
			{
				if (!m_drag)
				{
					return;
				}
				Point point = new Point(me.X, me.Y);
				// Skips a point equal to the last one, e.g. (5,5) after (5,5), so no zero-length
				// segment is added.
				if (m_pts.Count == 0 || m_pts.LastIndexOf(point) != m_pts.Count - 1)
				{
					m_pts.Add(point);
					DrawRegion(obj);
				}
			}
		}

		public Region Region
		{
			get
			{
				if (m_pts.Count > 1)
				{
					// Path point type 0 starts the figure and 1 draws a line; the last point
					// closes the figure (0x80), which the Region fills.
					byte[] pointTypes = new byte[m_pts.Count];
					pointTypes[0] = 0;
					for (int i = 1; i < pointTypes.Length; i++)
					{
						pointTypes[i] = 1;
					}
					pointTypes[pointTypes.Length - 1] |= 0x80;
					GraphicsPath path = new GraphicsPath((Point[])m_pts.ToArray(typeof(Point)), pointTypes);
					return new Region(path);
				}
				// With fewer than two points this is a parameterless Region, which GDI+ makes
				// infinite; OnDragStop never fills it.
				return new Region();
			}
		}

		private void PtsToGlobal(MaskView obj)
		{
			ArrayList arrayList = new ArrayList();
			foreach (Point pt in m_pts)
			{
				arrayList.Add(ToGlobal(obj, pt));
			}
			// Replaces the list, so the points stay global until the next OnDragStart clears it.
			m_pts = arrayList;
		}

		private void DrawRegion(Control obj)
		{
			if (m_pts.Count > 1)
			{
				Point[] pts = (Point[])m_pts.ToArray(typeof(Point));
				Graphics graphics = obj.CreateGraphics();
				int hdc = (int)graphics.GetHdc();
				ModColor activeColor = ((MaskView)obj).ActiveColor;
				// The same swapped-channel colour value that BoxTool.ToBGRA builds.
				int hObject = NativeMethods.CreatePen(0, 1, ModColor.FromArgb(0, activeColor.B, activeColor.G, activeColor.R).ToArgb());
				int oldPen = NativeMethods.SelectObject(hdc, hObject);
				int oldRop = NativeMethods.SetROP2(hdc, 7);
				// XOR drawing twice erases, so only the segment to the newest point is drawn; the
				// earlier ones are already on screen.
				NativeMethods.MoveToEx(hdc, pts[pts.Length - 2].X, pts[pts.Length - 2].Y, 0);
				NativeMethods.LineTo(hdc, pts[pts.Length - 1].X, pts[pts.Length - 1].Y);
				NativeMethods.SetROP2(hdc, oldRop);
				NativeMethods.SelectObject(hdc, oldPen);
				NativeMethods.DeleteObject(hObject);
				graphics.ReleaseHdc();
				graphics.Dispose();
			}
		}

		public override void Invalidate(MaskView c)
		{
			c.Invalidate();
		}

		public override void Draw(MaskView obj, Graphics g)
		{
		}

		public override void SetActive(MaskView c, bool v)
		{
			if (!v)
			{
				if (m_sv != null)
				{
					c.Cursor = m_sv;
				}
			}
			else
			{
				m_sv = c.Cursor;
				c.Cursor = (m_erase ? m_curE : m_curP);
			}
			m_act = v;
		}

		public override void OnZoom(MaskView obj, double zoom)
		{
			m_zoom = zoom;
		}

		public static void EdCmdInvBmpL(MaskView obj, LassoTool ft, BitMask bmp, Rectangle rec)
		{
			if (System.Drawing.Rectangle.Empty != rec)
			{
				Rectangle rect = ft.ToScreen(obj, rec);
				rect.Inflate(1, 1);
				obj.Invalidate(rect);
			}
			else
			{
				obj.Invalidate(invalidateChildren: true);
			}
		}

		public static void EdCmdSetBmpL(BitMask msk, MaskView obj, LassoTool ft, BitMask bmp, Rectangle rec)
		{
			msk.AllSame(bmp);
		}
	}
}

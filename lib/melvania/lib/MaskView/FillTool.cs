/*
 * Flood-fills the view's edited mask from a clicked cell: the left button sets the connected
 * region of clear cells, the right button clears the connected region of set cells. OnDragStart
 * maps the click to a mask cell, runs Fill or FillB, snapshots the result and registers an undo
 * record whose EdCmd methods restore the snapshot and repaint the changed bounds. Neighbours feeds
 * both fills the in-bounds edge neighbours of a cell.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using melvania.lib.GUIInterfaces;
using norlania.lib.math.geom;
using ModColor = System.Drawing.Color;
using ModCursor = System.Windows.Forms.Cursor;

namespace melvania.lib.MaskView
{
	public class FillTool : Tool
	{
		private ModCursor m_cur = new ModCursor(typeof(PenTool).Module.Assembly.GetManifestResourceStream("melvania.lib.MaskView.img.fill.cur"));
		private ModCursor m_sv;

		public FillTool()
		{
		}

		public override void OnMouseMove(MaskView obj, MouseEventArgs me)
		{
		}

		public override void OnDragStart(MaskView obj, MouseEventArgs me)
		{
			if (!m_act || obj.ActiveLayer == null)
			{
				return;
			}
			Point global = ToGlobal(obj, new Point(me.X, me.Y));
			// Clicks to the right of or below the mask do nothing.
			if (global.X >= obj.Edt.NX || global.Y >= obj.Edt.NY)
			{
				return;
			}
			// Mask rows run bottom-up: with NY=100, view row 0 becomes mask row 99.
			global.Y = obj.Edt.NY - global.Y - 1;
			// The wait cursor lasts only for the fill; afterwards this tool's cursor is set, not
			// the one saved in m_sv.
			obj.Cursor = Cursors.WaitCursor;
			Rectangle bre;
			bool filled = me.Button == MouseButtons.Right ? FillB(obj.Edt, global, out bre) : Fill(obj.Edt, global, out bre);
			obj.Cursor = m_cur;
			if (filled)
			{
				// Snapshot of the mask after the fill; EdCmdSetBmp passes it to AllSame.
				BitMask sv = new BitMask(obj.Edt);
				object[] init_args = new object[4]
				{
					obj,
					this,
					sv,
					bre
				};
				XUndoI xUndoI = new XUndoI(typeof(FillTool), "EdCmdSetBmp", "EdCmdInvBmp", init_args);
				EdCmdInvBmp(obj, this, sv, bre);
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

		public override void OnDragStop(MaskView obj)
		{
		}

		public override void OnZoom(MaskView obj, double zoom)
		{
			m_zoom = zoom;
		}

		public override void Invalidate(MaskView obj)
		{
		}

		public override void SetActive(MaskView obj, bool v)
		{
			if (!v)
			{
				if (m_sv != null)
				{
					obj.Cursor = m_sv;
				}
			}
			else
			{
				m_sv = obj.Cursor;
				obj.Cursor = m_cur;
			}
			m_act = v;
		}

		public override void Draw(MaskView obj, Graphics g)
		{
		}

		/// <summary>
		/// Writes the above, left, right and below cells that lie inside the mask into nb, in that
		/// order, and sets n to their count: 2 at a corner, 4 inside.
		/// </summary>
		private void Neighbours(BitMask bmp, Point[] nb, Point pt, out int n)
		{
			n = 0;
			int nX = bmp.NX;
			int nY = bmp.NY;
			int x = pt.X;
			int prevY = pt.Y - 1;
			int prevX = pt.X - 1;
			int y = pt.Y;
			int nextX = pt.X + 1;
			int y2 = pt.Y;
			int x2 = pt.X;
			int nextY = pt.Y + 1;
			if (x >= 0 && x < nX && prevY >= 0 && prevY < nY)
			{
				nb[n].X = x;
				nb[n++].Y = prevY;
			}
			if (prevX >= 0 && prevX < nX && y >= 0 && y < nY)
			{
				nb[n].X = prevX;
				nb[n++].Y = y;
			}
			if (nextX >= 0 && nextX < nX && y2 >= 0 && y2 < nY)
			{
				nb[n].X = nextX;
				nb[n++].Y = y2;
			}
			if (x2 >= 0 && x2 < nX && nextY >= 0 && nextY < nY)
			{
				nb[n].X = x2;
				nb[n++].Y = nextY;
			}
		}

		public bool Fill(BitMask bmp, Point pt, out Rectangle bre)
		{
			bre = Rectangle.Empty;
			// An already-set seed means there is nothing to fill; false tells OnDragStart to skip
			// the undo record.
			if (bmp[pt.X, pt.Y])
			{
				return false;
			}
			// Marks each cell before pushing it so no cell enters the explicit stack twice, which
			// bounds the loop by the number of cells filled.
			bmp[pt.X, pt.Y] = true;
			Stack stack = new Stack();
			stack.Push(pt);
			Point[] nb = new Point[4];
			int n;
			// The minimum starts at (NX, NY) and the maximum at zero so the first popped cell sets
			// both.
			Point ptMin = new Point(bmp.NX, bmp.NY);
			Point ptMax = Point.Empty;
			while (stack.Count != 0)
			{
				pt = (Point)stack.Pop();
				if (pt.X < ptMin.X)
				{
					ptMin.X = pt.X;
				}
				if (pt.Y < ptMin.Y)
				{
					ptMin.Y = pt.Y;
				}
				if (pt.X > ptMax.X)
				{
					ptMax.X = pt.X;
				}
				if (pt.Y > ptMax.Y)
				{
					ptMax.Y = pt.Y;
				}
				Neighbours(bmp, nb, pt, out n);
				for (int i = 0; i < n; i++)
				{
					if (!bmp[nb[i].X, nb[i].Y])
					{
						bmp[nb[i].X, nb[i].Y] = true;
						stack.Push(nb[i]);
					}
				}
			}
			// Converts the mask-space bounds back to view rows: rows 10 to 19 with NY=100 give
			// Height 10 and Y = 100-19-1 = 80.
			bre.Width = ptMax.X - ptMin.X + 1;
			bre.Height = ptMax.Y - ptMin.Y + 1;
			ptMin.Y = bmp.NY - ptMax.Y - 1;
			bre.Location = ptMin;
			return true;
		}

		public bool FillB(BitMask bmp, Point pt, out Rectangle bre)
		{
			bre = Rectangle.Empty;
			if (!bmp[pt.X, pt.Y])
			{
				return false;
			}
			bmp[pt.X, pt.Y] = false;
			Stack stack = new Stack();
			stack.Push(pt);
			Point[] nb = new Point[8];
			int n;
			Point ptMin = new Point(bmp.NX, bmp.NY);
			Point ptMax = Point.Empty;
			while (stack.Count != 0)
			{
				pt = (Point)stack.Pop();
				if (pt.X < ptMin.X)
				{
					ptMin.X = pt.X;
				}
				if (pt.Y < ptMin.Y)
				{
					ptMin.Y = pt.Y;
				}
				if (pt.X > ptMax.X)
				{
					ptMax.X = pt.X;
				}
				if (pt.Y > ptMax.Y)
				{
					ptMax.Y = pt.Y;
				}
				Neighbours(bmp, nb, pt, out n);
				for (int i = 0; i < n; i++)
				{
					if (bmp[nb[i].X, nb[i].Y])
					{
						bmp[nb[i].X, nb[i].Y] = false;
						stack.Push(nb[i]);
					}
				}
			}
			bre.Width = ptMax.X - ptMin.X + 1;
			bre.Height = ptMax.Y - ptMin.Y + 1;
			ptMin.Y = bmp.NY - ptMax.Y - 1;
			bre.Location = ptMin;
			return true;
		}

		public static void EdCmdSetBmp(BitMask ma, MaskView obj, FillTool ft, BitMask sv, Rectangle rec)
		{
			ma.AllSame(sv);
		}

		public static void EdCmdInvBmp(MaskView obj, FillTool ft, BitMask bmp, Rectangle rec)
		{
			// An empty rectangle repaints the whole view.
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
	}
}

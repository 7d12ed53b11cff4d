/*
 * Drags out a rectangle over a MaskView and, on release, fills that rectangle in the view's edited
 * mask, either setting or clearing it. OnDragStart anchors m_rec in global coordinates and
 * OnMouseMove repaints the old outline and draws the new one. OnDragStop normalises the box,
 * raises OnDragEnd and, when undo is on, applies the edit and registers an undo record naming the
 * static EdCmd methods, whose parameter lists must keep matching the argument array built there.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using melvania.lib.GUIInterfaces;
using melvania.lib.Gen;
using melvania.lib.Winc;
using norlania.lib.math.geom;
using ModColor = System.Drawing.Color;
using ModCursor = System.Windows.Forms.Cursor;

namespace melvania.lib.MaskView
{
	public class BoxTool : Tool
	{
		public class ORect
		{
			public Rectangle m_R;
			public ORect(Rectangle rec)
			{
				m_R = rec;
			}
		}

		private ModCursor m_cur = new ModCursor(typeof(PenTool).Module.Assembly.GetManifestResourceStream("melvania.lib.MaskView.img.Pen.cur"));
		protected Rectangle m_rec = new Rectangle();
		private ModCursor m_sv;
		protected ModColor m_color;
		private bool m_in = false;
		/// <summary>
		/// False skips both the fill and the undo record in OnDragStop; the OnDragEnd event still
		/// fires.
		/// </summary>
		private bool m_undo = true;
		public Rectangle Rect
		{
			get
			{
				return m_rec;
			}
		}

		public BoxTool()
		{
		}

		public BoxTool(bool _undo)
		{
			m_undo = _undo;
		}

		public event DragStopHandler OnDragEnd;

		public override void OnDragStart(MaskView obj, MouseEventArgs me)
		{
			if (m_act && obj.ActiveLayer != null)
			{
				m_drag = true;
				// The left button takes the active colour; any other button gives opaque black,
				// which EdCmdAddRect turns into clearing.
				m_color = ((me.Button != MouseButtons.Left) ? ModColor.FromArgb(255, 0, 0, 0) : obj.ActiveColor);
				m_rec.Location = ToGlobal(obj, new Point(me.X, me.Y));
				m_rec.Width = 0;
				m_rec.Height = 0;
			}
		}

		public override void OnDragStop(MaskView obj)
		{
			if (m_drag)
			{
				m_drag = false;
				// Flips a negative size so the origin is the top-left corner; e.g. X=20, Width=-5
				// becomes X=15, Width=5. A box with zero width or height is left as it is.
				if (m_rec.Width != 0 && m_rec.Height != 0)
				{
					if (m_rec.Width < 0)
					{
						m_rec.Width = -m_rec.Width;
						m_rec.X -= m_rec.Width;
					}
					if (m_rec.Height < 0)
					{
						m_rec.Height = -m_rec.Height;
						m_rec.Y -= m_rec.Height;
					}
				}
				DragStopHandler handler = OnDragEnd;
				if (handler != null)
				{
					handler(obj, this);
				}
				if (m_undo)
				{
					object[] init_args = new object[4]
					{
						obj,
						this,
						new ORect(m_rec),
						m_color
					};
					XUndoI xUndoI = new XUndoI(typeof(BoxTool), "EdCmdAddRect", "EdCmdInvRect", init_args);
					// The edit is applied here directly while the record is kept for undo;
					// init_args match the EdCmd parameters that follow the BitMask.
					EdCmdAddRect(obj.Edt, obj, this, new ORect(m_rec), m_color);
					EdCmdInvRect(obj, this, new ORect(m_rec), m_color);
					// Undo goes to the view if it can hold it, else to the top-level control or
					// the store it provides; with neither, the fill stays but cannot be undone.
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
			if (m_in || !m_act || !m_drag)
			{
				return;
			}
			m_in = true;
			Point point = ToGlobal(obj, new Point(me.X, me.Y));
			int dx = point.X - m_rec.Location.X;
			int dy = point.Y - m_rec.Location.Y;
			// Needs movement on both axes, so a purely horizontal or vertical move keeps the
			// previous box.
			if (dx != 0 && dy != 0)
			{
				Invalidate(obj);
				// Lets the invalidated area repaint before drawing; m_drag is checked again
				// because a button release handled in here can end the drag.
				Application.DoEvents();
				if (m_drag)
				{
					m_rec.Width = dx;
					m_rec.Height = dy;
					DrawRect(obj);
				}
			}
			m_in = false;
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
				c.Cursor = m_cur;
			}
			m_act = v;
		}

		public override void OnZoom(MaskView obj, double zoom)
		{
			m_zoom = zoom;
		}

		public override void Invalidate(MaskView c)
		{
			FrameTool.Invalidate(c, ToScreen(c, m_rec));
		}

		/// <summary>
		/// Builds a Win32 COLORREF-style value with blue and red swapped and zero alpha; R=10,
		/// G=20, B=30 gives 0x001E140A.
		/// </summary>
		public static int ToBGRA(ModColor c)
		{
			return ModColor.FromArgb(0, c.B, c.G, c.R).ToArgb();
		}

		private void DrawRect(MaskView obj)
		{
			Graphics graphics = obj.CreateGraphics();
			Rectangle screen = ToScreen(obj, m_rec);
			int hdc = (int)graphics.GetHdc();
			int hObject = NativeMethods.CreatePen(0, 1, ToBGRA(obj.ActiveColor));
			int oldPen = NativeMethods.SelectObject(hdc, hObject);
			int oldRop = NativeMethods.SetROP2(hdc, 7);
			NativeMethods.MoveToEx(hdc, screen.Location.X, screen.Location.Y, 0);
			NativeMethods.LineTo(hdc, screen.Location.X + screen.Width, screen.Location.Y);
			NativeMethods.LineTo(hdc, screen.Location.X + screen.Width, screen.Location.Y + screen.Height);
			NativeMethods.LineTo(hdc, screen.Location.X, screen.Location.Y + screen.Height);
			NativeMethods.LineTo(hdc, screen.Location.X, screen.Location.Y);
			NativeMethods.SetROP2(hdc, oldRop);
			NativeMethods.SelectObject(hdc, oldPen);
			NativeMethods.DeleteObject(hObject);
			graphics.ReleaseHdc();
			graphics.Dispose();
		}

		public static void EdCmdAddRect(BitMask bm, MaskView obj, BoxTool bt, ORect rec, ModColor col)
		{
			ModColor modColor = ModColor.FromArgb(255, 0, 0, 0);
			// Sets the cells for any colour but opaque black and clears them for black, including
			// an active colour that is opaque black.
			FillRectangle(bm, rec.m_R.X, rec.m_R.Y, rec.m_R.Width, rec.m_R.Height, col != modColor);
		}

		public static void EdCmdInvRect(MaskView obj, BoxTool bt, ORect rec, ModColor col)
		{
			Rectangle rect = bt.ToScreen(obj, rec.m_R);
			// Grows the area by one pixel each way so the outline's edge pixels are repainted too.
			rect.Inflate(1, 1);
			obj.Invalidate(rect);
		}
	}
}

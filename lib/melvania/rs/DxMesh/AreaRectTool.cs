/*
 * Rubber-band rectangle tool: a left press anchors one corner, and moves while dragging erase the
 * old outline and draw a new one. The first event without the left button ends the drag,
 * normalizes the rectangle and marks the mesh inside it. OnMouse returns true only on that
 * finishing event.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using melvania.dx.DxMeshProvider;
using melvania.lib.Layers;

using melvania.lib.Winc;


namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Draw a rectangle on the viewcontrol.
	/// </summary>

	public class AreaRectTool : AreaTool
	{
		/// <summary>
		/// Drawing mode handed to SetROP2 so the outline is XORed with the pixels under it.
		/// </summary>
		private const int R2_XORPEN = 7;

		public AreaRectTool(Control ctr) : base(ctr) {}

		bool m_drag = false;
		bool m_in = false;
		/// <summary>
		/// Width and height stay signed during a drag: anchor (100,100) and cursor (60,80) give
		/// width -40 and height -20.
		/// </summary>
		Rectangle m_rec = new Rectangle();
    
    
		public Region Region
		{
		    get {return new Region(m_rec);}
		}

		public override bool OnMouse(MouseEventArgs me, IMeshViewControl meshctrl, AREA a)
		{
			if(!m_drag && me.Button == MouseButtons.Left)
				OnDragStart(me);
			else
				if(m_drag && me.Button != MouseButtons.Left) 
				{
					OnDragStop(m_ctr, meshctrl, a);
					return true; //finished	
				}
				else
					OnMouseMove(m_ctr, me);
		  
		  return false;
		}

		private void OnDragStart(MouseEventArgs me)
		{
			m_drag = true;
			m_rec.Location = new Point(me.X, me.Y);
			m_rec.Width = 0; m_rec.Height = 0;
		}

		//Mark the current img and then delete it, if m_drag == true.
		//
		private void OnDragStop(Control obj, IMeshViewControl meshctrl, AREA a)
		{
			if(m_drag)
			{
			    m_drag = false;

			    // A rectangle with zero width or height is not normalized but is still passed to
			    // MarkMesh below.
			    if(m_rec.Width != 0 && m_rec.Height != 0)
			    {
				    if(m_rec.Width < 0) 
				    {
				      // Example: X 100 and width -40 become width 40 and X 60, the same area with
				      // a positive size.
				      m_rec.Width = -m_rec.Width;
					  m_rec.X -= m_rec.Width;
				    }
				    if(m_rec.Height < 0)
				    {
				      m_rec.Height = -m_rec.Height;
					  m_rec.Y -= m_rec.Height;
				    }
			    }

				meshctrl.MeshProvider.MarkMesh(this.Region, a, meshctrl.MarkAreaHandler);
				meshctrl.SetSceneChanged();
		    }
		}

		private void OnMouseMove(Control obj, MouseEventArgs me)
		{
			// m_in blocks re-entry, because DoEvents below can dispatch another mouse event into
			// this method.
			if(m_in || !m_drag) return;
			m_in = true;

			//will be updated, even if(bounds.Contains(mousepos) == false)
			Point pt = new Point(me.X, me.Y);

			//not drawing if only one pt
			int dx = pt.X - m_rec.Location.X;  
			int dy = pt.Y - m_rec.Location.Y;
			// If the cursor shares the anchor's row or column, the size is not updated and the
			// previous size stays.
			if(dx != 0 && dy != 0)
			{
				Invalidate(obj); //old --> erase
				
				// Lets the invalidated area repaint now, so the outline drawn next is not painted
				// over afterwards.
				Application.DoEvents(); //need it to see the faded lines

				if(m_drag)
				{
					m_rec.Width = dx;
					m_rec.Height = dy;
					DrawRect(obj); //new --> won't be erased
					//wright after the invalidate-render into the client area.
				}
			}

			m_in = false;
		}

		private void DrawRect(Control obj)
		{
			Graphics gtmp = obj.CreateGraphics();
			Rectangle r = m_rec;
			
			int dc = (int)gtmp.GetHdc();
			int hPen = NativeMethods.CreatePen(NativeMethods.PS_SOLID, 1, ToBGRA(m_color));
			// Pen and drawing mode are selected, then restored and the pen deleted, in reverse
			// order before the HDC is released.
			int hOld = NativeMethods.SelectObject(dc, hPen);
		    int ROP = NativeMethods.SetROP2(dc, R2_XORPEN); 
			NativeMethods.MoveToEx(dc, r.Location.X, r.Location.Y, 0);
			NativeMethods.LineTo(dc, r.Location.X + r.Width, r.Location.Y);
			NativeMethods.LineTo(dc, r.Location.X + r.Width, r.Location.Y + r.Height);
			NativeMethods.LineTo(dc, r.Location.X, r.Location.Y + r.Height);
			NativeMethods.LineTo(dc, r.Location.X, r.Location.Y);
			NativeMethods.SetROP2(dc, ROP);
			NativeMethods.SelectObject(dc, hOld);
			NativeMethods.DeleteObject(hPen);
			
			gtmp.ReleaseHdc((IntPtr)dc);
			gtmp.Dispose();
		}


		private void Invalidate(Control c)
		{
			// Min and max normalize the signed rectangle, since a negative size would give an
			// inverted invalidation area.
			Rectangle r = Rectangle.FromLTRB(Math.Min(m_rec.Left, m_rec.Right), Math.Min(m_rec.Top, m_rec.Bottom),
				Math.Max(m_rec.Left, m_rec.Right), Math.Max(m_rec.Top, m_rec.Bottom));
			c.Invalidate(r); //faded rectangle
		}
	}
}

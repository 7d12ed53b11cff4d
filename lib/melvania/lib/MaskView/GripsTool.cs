/*
 * Keeps an ordered list of grip points on a MaskView, each with its own visibility flag, and draws
 * them as circles joined by lines with a name label. A left-button drag ends by adding a point, a
 * right-button drag ends by removing one near the pointer, and in Pick mode it only raises
 * OnCornerFound. OnDragStart, OnMouseMove and OnDragStop share m_drag, m_erase and m_ptcur, so a
 * point is committed only when the drag stops. SetPoints replays that same path from code, and
 * Draw(Graphics) repeats the drawing in raw image coordinates without view mapping.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using melvania.lib.Gen;
using melvania.lib.Layers;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.processing.markers;
using Size = System.Drawing.Size;

namespace melvania.lib.MaskView
{
	public class GripsTool : Tool
	{
		private string m_name = "";
		private Color m_c = Color.FromArgb(200, 255, 255, 255);
		private static Cursor m_cur = new Cursor(typeof(CornerTool).Module.Assembly.GetManifestResourceStream("melvania.lib.MaskView.img.Corner.cur")); 
		protected int m_rad = 1, m_border = 1;
		public bool ShowLine = true;
		/// <summary>
		/// m_pts and m_vis are parallel lists, so every add or remove touches both to keep index i
		/// of each list referring to the same grip.
		/// </summary>
		protected ArrayList m_pts = new ArrayList();
		protected ArrayList m_vis = new ArrayList();
		public GripsFoundHandler OnCornerFound;
		public GripsClearHandler OnCornerClear;

		public string Name { get { return m_name; } }
		public Color Color { get { return m_c; } set { m_c = value; } }

		public bool RemoveAt(int idx)
		{
			if (idx < 0 || idx >= m_pts.Count)
				return false;

			m_pts.RemoveAt(idx);
			m_vis.RemoveAt(idx);
			// The view argument is null here because this overload receives no MaskView.
			if (OnCornerClear != null) OnCornerClear(null, this, idx);
			return true;
		}

		public void Add(Point pt)
		{
			m_pts.Add(new VD2(pt.X, pt.Y));
			m_vis.Add(true);		
		}

		public void AddF(VD2 pt)
		{
			m_pts.Add(pt);
			m_vis.Add(true);
		}

		public bool SetVisible(int idx, bool val)
		{
			if (idx < 0 || idx >= m_pts.Count)
				return false;

			m_vis[idx] = val;
			return true;
		}

		public VD2[] Points { get { return (VD2[]) m_pts.ToArray(typeof(VD2)); } }
		public VD2 this[int i] { get { return (VD2) m_pts[i]; } set { m_pts[i] = value; } }
		public int R { get { return m_rad; } set { m_rad = value; } }
		public int Length { get { return m_pts.Count; } }
		
		public bool Pick = false;
		public bool Selected = false;
		public static Color CSel = Color.LimeGreen;
		public GripsTool(int rad, int border, string name) { m_rad = rad; m_border = border; m_name = name; }

		public override bool bDraw() { return true; }
		
		private Cursor m_sv;
		protected bool m_erase = false;
		protected Point m_ptcur = Point.Empty;
		//----------------------------------------------------------------------------------
		public override void OnDragStart(MaskView obj, MouseEventArgs me)
		{
			if(!m_act) return;
			m_ptcur = ToGlobal(obj, new Point(me.X, me.Y));
			// A drag starts only when the press maps inside the editor's NX by NY extent; a
			// right-button press switches the drag to erase mode.
			if(obj.Edt != null) if(m_ptcur.X < obj.Edt.NX && m_ptcur.Y < obj.Edt.NY)
				{
					m_drag = true;
					m_erase = me.Button == MouseButtons.Right;
				}
		}
		/// <summary>
		/// Returns the index of the first point strictly closer than dist, or pts.Length if there
		/// is none, which callers test with a less-than check. With dist 4, a point offset by (2,
		/// 3) has squared distance 13 &lt; 16 and matches.
		/// </summary>
		protected int FindPointToRemove(VD2[] pts, Point pt, int dist)
		{
			int i;
			for(i = 0; i < pts.Length; i++)
			{
				double dx = pt.X - pts[i].X, dy = pt.Y - pts[i].Y;
				if(dx*dx+dy*dy < dist*dist)
					break;
			}
			return i;

		}
		public void SetPoints(Point[] pts, MaskView obj)
		{
			m_pts.Clear();
			m_vis.Clear();
			int i;
			// All entries but the last are added directly; the last one becomes the current point
			// and goes through OnDragStop as a finished left drag, so it is added and reported
			// like a click.
			for(i = 0; i < pts.Length-1; i++)
				Add(pts[i]);
			m_ptcur = pts[i];
			m_drag = true;
			m_erase = false; 
			OnDragStop(obj);
		}
		public void ClearPoints(MaskView obj)
		{
			m_drag = false;
			m_pts.Clear();
			m_vis.Clear();
			OnCornerClear(obj, this, -1);
		}
		public Point Current { get { return(m_ptcur); } }

		/// <summary>
		/// Returns the squared distance to the closest point, or double.MaxValue when the list is
		/// empty.
		/// </summary>
		public double MinDist2(Point ptx)
		{
			double mDist = double.MaxValue;
			for(int i = 0; i < m_pts.Count; i++)
			{
				VD2 pt = (VD2) m_pts[i];
				double dx = pt.X - ptx.X, dy = pt.Y - ptx.Y;
				double d2 = dx*dx + dy*dy;
				if(d2 < mDist) mDist = d2;
			}
			return mDist;
		}

		/// <summary>
		/// Returns -1 when there are no points; ties keep the lower index because the comparison is
		/// strict.
		/// </summary>
		public int Nearest(Point ptx)
		{
			double mDist = double.MaxValue;
			int i0 = -1;
			for(int i = 0; i < m_pts.Count; i++)
			{
				VD2 pt = (VD2) m_pts[i];
				double dx = pt.X - ptx.X, dy = pt.Y - ptx.Y;
				double d2 = dx*dx + dy*dy;
				if(d2 < mDist)
				{
					i0 = i;
					mDist = d2;
				}
			}
			return i0;
		}
		//----------------------------------------------------------------------------------
		public override void OnDragStop(MaskView obj)
		{
			if(m_drag)
			{
				if(m_erase || !m_pts.Contains(m_ptcur))
				{
					// Pick mode only reports the location and leaves the point list unchanged.
					if(Pick) OnCornerFound(obj, this);
					else if(m_erase)
					{
						VD2[] pts = (VD2[]) m_pts.ToArray(typeof(VD2));
						// The hit radius is the circle radius plus the border, so a click on the
						// drawn ring still counts.
						int rm = FindPointToRemove(pts, m_ptcur, m_rad+m_border);
						if(rm < m_pts.Count)
						{
							m_pts.RemoveAt(rm);
							m_vis.RemoveAt(rm);
							OnCornerClear(obj, this, rm);
						}
					}
					else
					{
						Add(m_ptcur);
						Invalidate(obj);
						OnCornerFound(obj, this);
					}
				}
			}
			m_drag = false;
		}
		//----------------------------------------------------------------------------------
		public override void OnMouseMove(MaskView obj, MouseEventArgs me)
		{
			if(!m_act || !m_drag) return;
			Point ptf = ToGlobal(obj, new Point(me.X, me.Y));
			if(ptf != m_ptcur) m_ptcur = ptf;
		}
		//----------------------------------------------------------------------------------
		public override void Invalidate(MaskView c)
		{
			c.Invalidate();
		}
		protected string NameToPrint()
		{
			// The text after the last '$' is kept; with no '$', LastIndexOf gives -1 and the whole
			// name is used. A trailing '$' yields an empty string, so the full name is used
			// instead. Longer names keep their last 10 characters, so "grp$abcdefghijkl" prints as
			// "cdefghijkl".
			string name = m_name.Substring(m_name.LastIndexOf('$')+1);
			if(name.Length ==0) name = m_name;
			if(name.Length <= 10) return name;
			return name.Substring(name.Length-10);	
		}
		//----------------------------------------------------------------------------------
		public override void Draw(MaskView obj, Graphics g)
		{
			if(m_pts.Count == 0) return;
			Color c = Selected? CSel : m_c;
			Pen pen = new Pen(c, 1);
			Point pp = Point.Empty;
			for(int i = 0; i < m_pts.Count; i++)
			{
				VD2 pt = (VD2) m_pts[i];

				Point pt1 = ToScreen(obj, pt);
				if(i == 0)
				{
					Font ft = new Font("Arial", 2 * m_rad);
					// The label sits beside the first point only, in a font sized to the circle
					// diameter.
					g.DrawString(NameToPrint(), ft, new SolidBrush(c), pt1.X + m_rad, pt1.Y - m_rad);
				}
				if((bool) m_vis[i])
					g.DrawArc(pen, pt1.X-m_rad, pt1.Y-m_rad, 2 * m_rad, 2 * m_rad, 0, 360);
				if(ShowLine)
				{
					// Point.Empty marks that no previous point exists yet, so the first point
					// opens the polyline without a segment.
					if(pp != Point.Empty) g.DrawLine(pen, pp.X, pp.Y, pt1.X, pt1.Y);
					pp = pt1;
				}
			}

			if(m_mdraw != null)
			{
				for(int i = 0; i < m_mdraw.GetLength(0); i++)
				{
					// Each MDraw row holds one segment as x1, y1, x2, y2; a segment is skipped if
					// either end is exactly (0, 0).
					VD2 pt1 = new VD2(m_mdraw[i, 0], m_mdraw[i, 1]), pt2 = new VD2(m_mdraw[i, 2], m_mdraw[i, 3]);
					if(pt1.X == 0 && pt1.Y == 0) continue;
					if(pt2.X == 0 && pt2.Y == 0) continue;
					Point f1 = ToScreen(obj, pt1), f2 = ToScreen(obj, pt2);
					g.DrawLine(pen, f1.X, f1.Y, f2.X, f2.Y);
				}
			}
		}
		//----------------------------------------------------------------------------------
		public override void SetActive(MaskView c, bool v)
		{
			if(!v)
			{
				// Restores the cursor saved at activation; m_sv is cleared so a second
				// deactivation changes nothing.
				if(m_sv != null) c.Cursor = m_sv;
				m_sv = null;
			}
			else
			{
				m_sv = c.Cursor;
				c.Cursor = m_cur;
			}
			m_act = v;
		}

		protected double[,] m_mdraw;

		public double[,] MDraw { get { return m_mdraw; } set { m_mdraw = value; } }

//---------------------------------------------------------------------
		public override void OnZoom(MaskView obj, double zoom)
		{
			m_zoom = zoom;
		}
		//----------------------------------------------------------------------------------
		public void Draw(Graphics g)
		{
			if(m_pts.Count == 0) return;
			Color c = Selected? CSel : m_c;
			Pen pen = new Pen(c, 1);
			Point pp = Point.Empty;
			for(int i = 0; i < m_pts.Count; i++)
			{
				VD2 pt = (VD2) m_pts[i];

				// This overload draws in point coordinates rounded to pixels and prints the full
				// name, for output that is not mapped through a view.
				Point pt1 = new Point(MyMath.Round(pt.X), MyMath.Round(pt.Y));
				if(i == 0)
				{
					Font ft = new Font("Arial", 2 * m_rad);
					g.DrawString(m_name, ft, new SolidBrush(c), pt1.X + m_rad, pt1.Y - m_rad);
				}
				if((bool) m_vis[i])
					g.DrawArc(pen, pt1.X-m_rad, pt1.Y-m_rad, 2 * m_rad, 2 * m_rad, 0, 360);
				if(ShowLine)
				{
					if(pp != Point.Empty) g.DrawLine(pen, pp.X, pp.Y, pt1.X, pt1.Y);
					pp = pt1;
				}
			}

			if(m_mdraw != null)
			{
				for(int i = 0; i < m_mdraw.GetLength(0); i++)
				{
					// Unlike the view overload, MDraw rows here are drawn without skipping
					// endpoints at (0, 0).
					Point f1 = new Point((int) Math.Round(m_mdraw[i, 0]), (int) Math.Round(m_mdraw[i, 1])), f2 = new Point((int) Math.Round(m_mdraw[i, 2]), (int) Math.Round(m_mdraw[i, 3]));
					g.DrawLine(pen, f1.X, f1.Y, f2.X, f2.Y);
				}
			}
		}
	}
}

/*
 * Hooks a mask view's mouse-down event so that each click writes, through the progress object, the
 * color and image point under the cursor, or "out" when GetPoint maps the click to no point. Two
 * static helpers draw a line or polyline straight onto a control, using a Graphics object that is
 * disposed right after drawing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using melvania.lib.GUIInterfaces;

namespace melvania.lib.MaskView
{
	/// <summary>
	/// Summary description for TestMaskView.
	/// </summary>
	public class TestMaskView
	{
		private MaskView m_mv;
		private melvania.lib.Gen.IProgress m_ip;

		public TestMaskView(MaskView mv, melvania.lib.Gen.IProgress ip)
		{
			m_mv = mv;
			m_ip = ip;
			m_mv.MouseDown+=new System.Windows.Forms.MouseEventHandler(OnMouseDown);
		}

		public void OnMouseDown(Object ob, MouseEventArgs args)
		{
			int x = args.X;
			int y = args.Y;
			Point pt;
			if(m_mv.GetPoint( x, y, out pt))
			{
				m_ip.SetText(m_mv.GetColor(pt.X, pt.Y) + " at: " + pt.X + "," + pt.Y);
			}
			else
			{
				m_ip.SetText("out");
			}
		}

		public static void DrawLine(Control c, Pen pn, Point p1, Point p2)
		{
			Graphics gr = c.CreateGraphics();
			gr.DrawLine(pn, p1, p2);
			gr.Dispose();
		}
		public static void DrawLines(Control c, Pen pn, Point[] pts)
		{
			Graphics gr = c.CreateGraphics();
			gr.DrawLines(pn, pts);
			gr.Dispose();
		}
	}
}

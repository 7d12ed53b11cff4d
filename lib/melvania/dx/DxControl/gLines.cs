/*
 * Collects EGrip points into polylines, tracks their bounding box, and draws each polyline as a
 * Direct3D line list. Points arrive through NewLine and AddPoint, or from FromDxfR12, which reads
 * a text file line by line and reacts to the LINE, POINT, POLYLINE and VERTEX tokens. Render
 * builds vertex buffers on the first visible render and reuses them after that. OnDelete disposes
 * the buffers, and CheckAlive drops grips that the control no longer holds.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using norlania.lib.math.geom;

namespace melvania.dx.DxControl
{
	public class gLines : DXObject
	{
		/// <summary>
		/// Each entry is one polyline, held as an ArrayList of EGrip.
		/// </summary>
		ArrayList	m_lines		= new ArrayList();

		/// <summary>
		/// The polyline that AddPoint appends to; it stays null until NewLine runs.
		/// </summary>
		ArrayList	m_cur;
		Color		glc			= Color.Red;
		bool		showline;
		/// <summary>
		/// These start at opposite extremes, so the first point sets both bounds; with no points,
		/// min stays above max.
		/// </summary>
		VD3			m_max		= new VD3(double.MinValue,double.MinValue,double.MinValue);
		VD3			m_min		= new VD3(double.MaxValue,double.MaxValue,double.MaxValue);

		/// <summary>
		/// A flat list of pairs: the primitive count as an int, then its VertexBuffer.
		/// </summary>
		ArrayList	m_DxVertexBuf;
		
		public void NewLine()
		{
			m_cur	= new ArrayList();
			m_lines.Add(m_cur);
		}
		public ArrayList Lines
		{ get{ return m_lines; } }

		/// <summary>
		/// Starts a line if none exists, then widens the bounds separately on each axis.
		/// </summary>
		public void AddPoint(EGrip eg)
		{
			if(m_cur == null)
				NewLine();
			m_cur.Add(eg);
			if(m_min.X > eg.Point.X)
				m_min.X	= eg.Point.X;
			if(m_min.Y > eg.Point.Y)
				m_min.Y	= eg.Point.Y;
			if(m_min.Z > eg.Point.Z)
				m_min.Z	= eg.Point.Z;

			if(m_max.X < eg.Point.X)
				m_max.X	= eg.Point.X;
			if(m_max.Y < eg.Point.Y)
				m_max.Y	= eg.Point.Y;
			if(m_max.Z < eg.Point.Z)
				m_max.Z	= eg.Point.Z;
		}

		public bool visible
		{	set{ showline = value; } }

		public override Color DXColor
		{	set { glc = value; } }

		public void CheckAlive(DXControl dx)
		{
			// Doomed grips are collected first, because removing them inside the foreach would
			// invalidate the enumerator.
			ArrayList	del = new ArrayList();
			foreach(ArrayList a in m_lines)
			{
				del.Clear();
				foreach(EGrip e in a)
					if(!CheckAlive(dx,e))
						del.Add(e);
				foreach(EGrip e in del)
					a.Remove(e);
			}
		}

		bool CheckAlive(DXControl dx,EGrip e)
		{
			// Matching is by reference against the control's EGrip objects.
			foreach(IDXObject ido in dx.DXObjects)
				if(ido is EGrip)
				{
					EGrip grip = ido as EGrip;
					if(grip == e)
						return true;
				}
			return false;
		}

		void DoRender (Device pID3DDevice)
		{
			if (null == m_DxVertexBuf)
				return;
			// Steps by two to read each count and buffer pair.
			for (int i=0;i<m_DxVertexBuf.Count;i+=2)
			{
				int buflen			= (int)m_DxVertexBuf[i];
				VertexBuffer buf	= (VertexBuffer)m_DxVertexBuf[i+1];
				if (buf.Disposed)
					continue;
				pID3DDevice.SetStreamSource (0, buf, 0);
				pID3DDevice.VertexFormat = CustomVertex.PositionColored.Format;
				pID3DDevice.DrawPrimitives(PrimitiveType.LineList,0,buflen);
			}
		}
		public override void OnDelete()
		{
			if(m_DxVertexBuf != null)
			{
				foreach(object obj in m_DxVertexBuf)
				{
					if(obj is VertexBuffer)
						((VertexBuffer)obj).Dispose ();
				}
				m_DxVertexBuf	= null;
			}
		}
		void CreateBuf(Device pID3DDevice)
		{
			// Each consecutive pair of points becomes one segment. For example, 4 points give
			// (4-1)*2 = 6 vertices and 3 lines; lines with fewer than two points are skipped.
			foreach(ArrayList lines in m_lines)
			{
				if(lines.Count <= 1)
					continue;
				if(null == m_DxVertexBuf)
					m_DxVertexBuf	= new ArrayList();
				int	vcnt = (lines.Count - 1)*2;
				VertexBuffer vb = new VertexBuffer (typeof (CustomVertex.PositionColored),
					vcnt,
					pID3DDevice, Usage.WriteOnly, 
					CustomVertex.PositionColored.Format, Pool.Default);
				CustomVertex.PositionColored[] data = (CustomVertex.PositionColored[]) vb.Lock (0, LockFlags.NoSystemLock);

				EGrip	last = (EGrip)lines[0];
				int cnt = 0;
				for(int i = 1;i < lines.Count;i ++)
				{
					data[cnt].X = last.PVec.X;
					data[cnt].Y = last.PVec.Y;
					data[cnt].Z = last.PVec.Z;
					// The colour is baked in here, so a later DXColor only affects buffers built
					// afterwards.
					data[cnt].Color = glc.ToArgb();

					last = (EGrip)lines[i];
					cnt ++;
					data[cnt].X = last.PVec.X;
					data[cnt].Y = last.PVec.Y;
					data[cnt].Z = last.PVec.Z;
					data[cnt].Color = glc.ToArgb();
					cnt ++;
				}
				vb.Unlock ();
				m_DxVertexBuf.Add(vcnt/2);
				m_DxVertexBuf.Add(vb);
			}
			
		}
		public override void Render(S3DirectX d3dDevice)
		{
			if(showline)
			{
				Device	pID3DDevice	= d3dDevice.Renderer;
				if(null == m_lines || m_lines.Count < 1)
					return ;
				// Buffers are built once, so points added afterwards are not drawn until OnDelete
				// clears them. If no line has two points, the list stays null and a build is tried
				// on every render.
				if(null == m_DxVertexBuf)
					CreateBuf(pID3DDevice);
				DoRender(pID3DDevice);
			}
		}

		/// <summary>
		/// Coordinates are multiplied by scale, and grips are named "$" plus a running count. LINE
		/// makes a new two-point polyline, POINT adds a lone grip straight to dx, and POLYLINE
		/// starts a line that the following VERTEX entries extend.
		/// </summary>
		public static void FromDxfR12(DXControl dx,string fn, double scale)
		{
			gLines	gl	= new gLines();
			// Set up a stream reader to read the file.
			StreamReader FileSR = new StreamReader(fn);

			int pointCnt = 0;
			string token = FileSR.ReadLine();
			while(token  != null)
			{
				switch(token)
				{
					case "LINE":
					{
						int cnt = 0;
						gl.NewLine();
						VD3 v		= new VD3();
						// Find X Axis
						do
						{
							token = FileSR.ReadLine();
						}while(token.Trim() != "10" && FileSR.ReadLine() != null);

						while(true)
						{
							token = FileSR.ReadLine();
							v.X = float.Parse(token)*(float)scale;
							// Skips the line between one coordinate value and the next.
							FileSR.ReadLine();
							token = FileSR.ReadLine();
							v.Y = float.Parse(token)*(float)scale;
							FileSR.ReadLine();
							token = FileSR.ReadLine();
							v.Z = float.Parse(token)*(float)scale;
							pointCnt ++;
							cnt ++;
							EGrip eg = new EGrip(20000, v, Color.Red, "$" + pointCnt.ToString());
							gl.AddPoint(eg);
							if(cnt == 2)
								break;
							// Skips one line so the second point is read from the lines after it.
							token = FileSR.ReadLine();
						}
						break;
					}
					case "POINT":
					{
						VD3 v		= new VD3();
						// Find X Axis
						do
						{
							token = FileSR.ReadLine();
							// A "1F" line before any line ending in "10" abandons the point.
							if(token == "1F")
								break;
						}while(!token.EndsWith("10"));
						if(token == "1F")
							break;
						
						token = FileSR.ReadLine();
						v.X = float.Parse(token)*(float)scale;
						// A scaled coordinate above 100000000 abandons the point.
						if(v.X > 100000000)
							break;
						FileSR.ReadLine();
						token = FileSR.ReadLine();
						v.Y = float.Parse(token)*(float)scale;
						if(v.Y > 100000000)
							break;
						FileSR.ReadLine();
						token = FileSR.ReadLine();
						v.Z = float.Parse(token)*(float)scale;
						if(v.Z > 100000000)
							break;
						pointCnt ++;
						EGrip eg = new EGrip(20000, v, Color.Red, "$" + pointCnt.ToString());
						dx.DXObjects.Add(eg);
						break;
					}

					case "POLYLINE":
					{
						gl.NewLine();
						break;
					}
					case "VERTEX":
					{
						VD3 v		= new VD3();
						// Find X Axis
						do
						{
							token = FileSR.ReadLine();
						}while(!token.EndsWith("10"));

						token = FileSR.ReadLine();
						v.X = float.Parse(token)*(float)scale;
						FileSR.ReadLine();
						token = FileSR.ReadLine();
						v.Y = float.Parse(token)*(float)scale;
						FileSR.ReadLine();
						token = FileSR.ReadLine();
						v.Z = float.Parse(token)*(float)scale;
						pointCnt ++;
						EGrip eg = new EGrip(20000, v, Color.Red, "$" + pointCnt.ToString());
						gl.AddPoint(eg);
						break;
					}
				}
				token = FileSR.ReadLine();
			}
			FileSR.Close();

			gl.visible	= true;
			// The layer is added even when the file held no lines.
			dx.DXObjects.Add(gl);
		}
	
		#region IDXObject Members

		/// <summary>
		/// Always reports success, even when it has no points or CheckAlive has removed some.
		/// </summary>
		public override bool GetBounds(out VD3 min, out VD3 max)
		{
			min = m_min;
			max = m_max;

			return true;
		}

		#endregion
	}
}

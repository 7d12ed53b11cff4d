using System;
using System.Collections.Generic;
using System.IO;
using norlania.lib.math;

namespace melvania.DxExport
{
	/// <summary>
	/// Reads the points of an .xyz/.xyzt text file, or the POINT entities of a .dxf (the polyline
	/// VERTEX entities for DXFLINE). Current is an FPoint: these files hold no amplitude. Points are
	/// divided by scale and taken back through matr as in Ver3AEnum; maxnpt caps the points read (0:
	/// no cap).
	/// </summary>
	public class Ver3Enum : IVertexEnumerator
	{
		private List<FPoint> m_pts = new List<FPoint>();
		private int m_num = -1;
		private double[,] m_inpMatr;
		private double m_inpScale;
		private double m_maxNPt;

		public Ver3Enum(string fn, double scale, double maxnpt)
			: this(fn, PtbExporter.FormatFromFileName(fn), null, scale, maxnpt)
		{
		}

		public Ver3Enum(string fn, PtsExportFormat fmt, double[,] matr, double scale, double maxnpt)
		{
			m_inpMatr = matr;
			m_inpScale = scale;
			m_maxNPt = maxnpt;
			if (fmt == PtsExportFormat.DXF || fmt == PtsExportFormat.DXFLINE)
				InitFromDXF(fn, fmt == PtsExportFormat.DXF ? "POINT" : "VERTEX");
			else
				InitFromXYZ(fn);
		}

		private bool Full { get { return m_maxNPt > 0 && m_pts.Count >= m_maxNPt; } }

		private void InitFromXYZ(string fn)
		{
			StreamReader sr = new StreamReader(fn);
			string str;
			while ((str = sr.ReadLine()) != null && !Full)
			{
				List<double> ld = InvDouble.StringToDoubleList(str, 3, ' ', '\t');
				if (ld.Count == 3)
					AddPoint(ld[0], ld[1], ld[2]);
			}
			sr.Close();
		}

		/// <summary>
		/// DXF is read as pairs of lines, a group code and its value: code 0 starts an entity, codes
		/// 10, 20 and 30 give its X, Y and Z.
		/// </summary>
		private void InitFromDXF(string fn, string entity)
		{
			StreamReader sr = new StreamReader(fn);
			string ent = null;
			double[] xyz = new double[3];
			string code;
			while ((code = sr.ReadLine()) != null && !Full)
			{
				string val = sr.ReadLine();
				if (val == null) break;
				switch (code.Trim())
				{
				case "0":
					if (ent == entity) AddPoint(xyz[0], xyz[1], xyz[2]);
					ent = val.Trim();
					xyz = new double[3];
					break;
				case "10": xyz[0] = InvDouble.Parse(val.Trim()); break;
				case "20": xyz[1] = InvDouble.Parse(val.Trim()); break;
				case "30": xyz[2] = InvDouble.Parse(val.Trim()); break;
				}
			}
			sr.Close();
		}

		private void AddPoint(double x, double y, double z)
		{
			x /= m_inpScale;
			y /= m_inpScale;
			z /= m_inpScale;
			if (m_inpMatr != null)
			{
				x -= m_inpMatr[3, 0];
				y -= m_inpMatr[3, 1];
				z -= m_inpMatr[3, 2];
				double nx = x * m_inpMatr[0, 0] + y * m_inpMatr[0, 1] + z * m_inpMatr[0, 2];
				double ny = x * m_inpMatr[1, 0] + y * m_inpMatr[1, 1] + z * m_inpMatr[1, 2];
				double nz = x * m_inpMatr[2, 0] + y * m_inpMatr[2, 1] + z * m_inpMatr[2, 2];
				x = nx;
				y = ny;
				z = nz;
			}
			m_pts.Add(new FPoint(x, y, z));
		}

		#region IVertexEnumerator Members

		public int Count { get { return m_pts.Count; } }
		public bool HasRGB { get { return false; } }
		public bool HasA { get { return false; } }
		public bool IsFirst { get { return m_num == 0; } }
		public int Segments { get { return 1; } }
		public int GetCount(int s) { return Count; }
		public void Free() { }

		#endregion

		#region IEnumerator Members

		public object Current { get { return m_pts[m_num]; } }

		public bool MoveNext()
		{
			m_num++;
			return m_num < m_pts.Count;
		}

		public void Reset() { m_num = -1; }

		#endregion
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using melvania.CorrLib;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.processing.mflib.common;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.work
{
	/// <summary>
	/// Joins the meshes of the parts of a subscene and, when the last part is done, hands them to
	/// an IMeshSave or writes them as a triangle mesh file (tag 0x248534D; chunks: 0 header with
	/// the vertex and face counts, 1 vertices as int µm, 2 faces, 5 one grey byte per vertex), the
	/// layout ReadMeshFile reads.
	/// </summary>
	public class MFCreateMesh
	{
		const int MSH_TRG = 0x248534D;

		IMeshSave m_ms;
		string m_fn;
		int m_nparts;
		List<VD3> m_v = new List<VD3>();
		List<byte> m_c = new List<byte>();
		List<int> m_f = new List<int>();

		public MFCreateMesh(IMeshSave ms)
		{
			m_ms = ms;
		}

		public MFCreateMesh(string fn)
		{
			m_fn = fn;
		}

		internal void AddCreator()
		{
			m_nparts++;
		}

		/// <summary>
		/// Vertices with their grey values and faces as vertex index triples of one part.
		/// </summary>
		internal void AddPart(List<VD3> v, List<byte> c, List<int> f)
		{
			int v0 = m_v.Count;
			m_v.AddRange(v);
			m_c.AddRange(c);
			foreach (int i in f)
				m_f.Add(i + v0);
			if (--m_nparts == 0)
				Save();
		}

		void Save()
		{
			int nv = m_v.Count, nf = m_f.Count / 3;
			LogWin.Default.Log.WriteLine("Mesh: {0} vertices, {1} faces", nv, nf);
			if (m_ms != null)
			{
				m_ms.ProcessHeader(nv, nf);
				for (int i = 0; i < nv; i++)
					m_ms.ProcessVertex((float)m_v[i].X, (float)m_v[i].Y, (float)m_v[i].Z, m_c[i], m_c[i], m_c[i]);
				for (int i = 0; i < nf; i++)
					m_ms.ProcessFace(m_f[3 * i], m_f[3 * i + 1], m_f[3 * i + 2]);
				if (m_ms.ColorAtTheEnd())
					for (int i = 0; i < nv; i++)
						m_ms.ProcessColor(m_c[i]);
				m_ms.Flush();
				return;
			}
			using (BinaryWriter bw = new BinaryWriter(new FileStream(m_fn, FileMode.Create)))
			{
				bw.Write(MSH_TRG);
				bw.Write(0); bw.Write(8); bw.Write(nv); bw.Write(nf);
				bw.Write(1); bw.Write(12 * nv);
				foreach (VD3 p in m_v)
				{
					bw.Write(MyMath.IRound(p.X));
					bw.Write(MyMath.IRound(p.Y));
					bw.Write(MyMath.IRound(p.Z));
				}
				bw.Write(2); bw.Write(12 * nf);
				foreach (int i in m_f)
					bw.Write(i);
				bw.Write(5); bw.Write(nv);
				bw.Write(m_c.ToArray());
			}
		}
	}

	/// <summary>
	/// Mesh of one area: the interpolated points fill a grid of the area at the given resolution,
	/// every grid cell whose corners hold points gives triangles.
	/// </summary>
	public class MFCreatePartMesh : MFCollectInterpolatedPoints
	{
		SphericalArea m_area;
		double m_res;
		bool m_qodd;
		IRayDeflector m_defl;
		MFCreateMesh m_mesh;
		int NX, NY;
		int[,] m_idx;
		List<VD3> m_v = new List<VD3>();
		List<byte> m_c = new List<byte>();

		public MFCreatePartMesh(SphericalArea area, double res, bool qodd, RayInfoEx conf)
		{
			m_area = area;
			m_res = res;
			m_qodd = qodd;
			m_defl = conf.Deflector;
			NX = (int)(((uint)(area.Right.Units - area.Left.Units)) / res) + 1;
			NY = (int)(((uint)(area.Top.Units - area.Bottom.Units)) / res) + 1;
			m_idx = new int[NX, NY];
			for (int i = 0; i < NX; i++)
				for (int j = 0; j < NY; j++)
					m_idx[i, j] = -1;
		}

		public void SetProcessor(MFCreateMesh mesh)
		{
			m_mesh = mesh;
			m_mesh.AddCreator();
		}

		public MFInterp2D CreateInterpolator(SphericalResolution hres, SphericalResolution vres)
		{
			return new MFInterp2D(m_area.Left.Units, m_area.Bottom.Units, m_res, m_res, NX, NY, m_qodd,
				hres.UnitsPerPoint * 4, vres.UnitsPerPoint * 4, true, this, null);
		}

		public override void PutADPoint(int ax, int ay, int ix, int iy, int flg, double am, double dis)
		{
			if (ix < 0 || ix >= NX || iy < 0 || iy >= NY || dis <= 0 || (flg & MFResolvedPoint.FilteredP) != 0)
				return;
			if (m_idx[ix, iy] < 0)
			{
				m_idx[ix, iy] = m_v.Count;
				m_v.Add(m_defl.GetPointByFS(ax, ay, dis));
				m_c.Add((byte)Math.Min(255, Math.Sqrt(Math.Max(am, 0) * 0.8192) / 128));
			}
		}

		public override void DoClose()
		{
			List<int> f = new List<int>();
			for (int i = 0; i + 1 < NX; i++)
				for (int j = 0; j + 1 < NY; j++)
				{
					int a = m_idx[i, j], b = m_idx[i + 1, j], c = m_idx[i, j + 1], d = m_idx[i + 1, j + 1];
					// A full cell gives two triangles, a cell with one corner missing gives one.
					if (a >= 0 && b >= 0 && c >= 0)
						f.AddRange(new int[] { a, b, c });
					if (b >= 0 && c >= 0 && d >= 0)
						f.AddRange(new int[] { b, d, c });
					else if (d >= 0 && (b < 0) != (c < 0) && a >= 0)
						f.AddRange(b >= 0 ? new int[] { a, b, d } : new int[] { a, d, c });
				}
			m_mesh.AddPart(m_v, m_c, f);
		}

		public override void Abort()
		{
		}
	}
}

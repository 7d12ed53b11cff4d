using System.Collections;

namespace melvania.rs.DxMesh
{
	/// <summary>A mesh under construction (MRMeshBuilder), as a mesh item hands it out.</summary>
	public interface IMeshBuilder
	{
	}

	/// <summary>A colouring of a mesh item's points (kept per ColorConverterType); ok is false for
	/// a point it has no colour of.</summary>
	public interface IRPoint2Color
	{
		System.Drawing.Color GetColor(norlania.lib.math.geom.VD3 point, out bool ok);
	}
}

namespace melvania.DxExport
{
	/// <summary>Points collected in memory (Add), shown like a point file (DxVertexForm.SetContent).</summary>
	public class PointCollector : IVertexEnumerator
	{
		private readonly ArrayList m_pts = new ArrayList();
		private int m_num = -1;

		public void Add(FPoint pt) { m_pts.Add(pt); }

		public int Count { get { return m_pts.Count; } }
		public bool HasRGB { get { return false; } }
		public bool HasA { get { return false; } }
		public bool IsFirst { get { return m_num == 0; } }
		public int Segments { get { return 1; } }
		public int GetCount(int s) { return Count; }
		public void Free() { m_pts.Clear(); }

		public object Current { get { return m_pts[m_num]; } }
		public bool MoveNext() { m_num++; return m_num < m_pts.Count; }
		public void Reset() { m_num = -1; }
	}
}

using System.Collections;

namespace melvania.DxExport
{
	/// <summary>
	/// Point source read by the exporters and views: Current is an FPointA when HasA or HasRGB is
	/// set, otherwise an FPoint.
	/// </summary>
	public interface IVertexEnumerator : IEnumerator
	{
		int Count { get; }
		bool HasRGB { get; }
		bool HasA { get; }
		bool IsFirst { get; }
		int Segments { get; }
		int GetCount(int s);
		void Free();
	}

	/// <summary>
	/// Point source read from a file (Ver3AEnum).
	/// </summary>
	public interface IVertexEnumeratorEx : IVertexEnumerator
	{
	}

	/// <summary>
	/// Area test of Ver3AEnumFiltered.
	/// </summary>
	public interface ITestPoint
	{
		bool PointInside(FPoint pt);
	}
}

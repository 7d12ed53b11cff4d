using norlania.lib.math.geom;

namespace melvania.lib.Gen
{
	/// <summary>
	/// Gives the packed colour of a point (PtbExporter.ExportWithRGB).
	/// </summary>
	public interface IPoint2ARGB
	{
		int GetARGB(ref VD3 pt);
	}
}

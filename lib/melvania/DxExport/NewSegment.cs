using System.Collections;

namespace melvania.DxExport
{
	/// <summary>
	/// Takes one line of points (VD3) found on a scan, e.g. a ridge, to export it.
	/// </summary>
	public delegate void NewSegment(ArrayList line);
}

namespace melvania.DxExport
{
	/// <summary>
	/// Point file formats. The first entries follow the order of PtbExporter's export filter list
	/// (then its btx list), since a dialog's FilterIndex-1 is cast to this type.
	/// </summary>
	public enum PtsExportFormat
	{
		PLD,
		PTB,
		XYZ,
		XYZRGB,
		XYZT,
		VX,
		GPD,
		MNS,
		PTS,
		SPT,
		DXF,
		PTX,
		BTX,
		BTXV2,
		PIF,
		DXFLINE,
		SC,
		UNKNOWN
	}

	/// <summary>
	/// Mesh file formats written by MeshConverter.Save; PLAIN is the native msh.
	/// </summary>
	public enum MeshType
	{
		IV,
		PLAIN,
		XYZ,
		XYZA,
		OBJ,
		DXF,
		STL,
		PLY
	}
}

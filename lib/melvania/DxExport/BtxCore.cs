/*
 * Declares shared constants: size limits of 64000 for general data and for meshes, and format
 * version codes 2, 3 and 5.
 */
using System.Drawing.Imaging;

using SIT = System.Drawing.Imaging;

namespace melvania.DxExport
{
	public sealed class MAXSZ {
		public const int MAX_SIZE = 64000;
		public const int MAX_MESH_SIZE = 64000;
	}

	public class BTXFormat
	{
		public		const	int		V2 = 2;
		public		const	int		V3_RGB = 3;
		public		const	int		V5_MATR = 5;
	}
}

/*
 * Shared constants: two size limits of 64000, and the BTX format codes that BTXFile takes from the
 * top byte of its header.
 */
using System.Windows.Forms;
using System.Drawing.Imaging;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;


// DX constant definitions

namespace melvania.DxExport {
	// constantst
	public sealed class MAXSZ {
		public const int MAX_SIZE = 64000;
		public const int MAX_MESH_SIZE = 64000;
	}
	public class BTXFormat {
		public const int V2 = 0x2;
		public const int V3_RGB = 0x3;
		public const int V5_MATR = 0x5;
	}
}

/*
 * Converts normal vectors to and from a packed 24-bit signed-byte form, and to and from a color
 * whose channels are offset by 128.
 */
namespace melvania.DxExport {
	using System.Drawing;
	using norlania.lib.math;

	public struct NormalItem {

		/// <summary>
		/// Each component is divided by pyth(x, y, z)/127 and stored as a two's-complement byte, x
		/// lowest. Example: if pyth gives 1 for (0, 0, -1), z becomes -127, which is stored as byte
		/// 129, so the result is 0x810000.
		/// </summary>
		public static int CvtNormal( double x, double y, double z ) {
			double zi = MyMath.pyth( x, y, z ) / (double)sbyte.MaxValue;
			if (zi == 0) {
				return 0;
			}
			int p0 = (byte)((sbyte)(x / zi));
			int p1 = (byte)((sbyte)(y / zi));
			int p2 = (byte)((sbyte)(z / zi));
			return (p2 << 16) + (p1 << 8) + p0;
		}

		public static Color Normal2Color( double x, double y, double z ) {
			double zi = MyMath.pyth( x, y, z ) / (double)sbyte.MaxValue;
			if (zi == 0) {
				return Color.FromArgb( 128, 128, 128 );
			}
			int p0 = (int)(x / zi) + 128;
			int p1 = (int)(y / zi) + 128;
			int p2 = (int)(z / zi) + 128;
			return Color.FromArgb( p0, p1, p2 );
		}

		/// <summary>
		/// Sign-extends each byte through sbyte, which reverses CvtNormal up to rounding.
		/// </summary>
		public static void GetNormal( int val, out double x, out double y, out double z ) {
			x = ((sbyte)(val & 0xFF)) / (double)sbyte.MaxValue;
			y = ((sbyte)((val >> 8) & 0xFF)) / (double)sbyte.MaxValue;
			z = ((sbyte)((val >> 16) & 0xFF)) / (double)sbyte.MaxValue;
		}
		public static void Normal2Color( Color val, out double x, out double y, out double z ) {
			x = (val.R - 128) / (double)sbyte.MaxValue;
			y = (val.G - 128) / (double)sbyte.MaxValue;
			z = (val.B - 128) / (double)sbyte.MaxValue;
		}
	}
}

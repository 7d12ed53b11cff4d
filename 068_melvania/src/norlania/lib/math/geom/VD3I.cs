/*
 * Pairs a VD3 point with a one-byte intensity.
 */
namespace norlania.lib.math.geom
{
	public struct VD3I {
		public VD3 Point;
		public byte Intensity;
		public VD3I(VD3 Point_, byte Intensity_) { Point = Point_; Intensity = Intensity_; }
	}
}

/*
 * Plain three-double X, Y, Z point with only a constructor.
 */
namespace norlania.lib.math.geom {
	public struct VPoint {
		public double X;
		public double Y;
		public double Z;

		public VPoint(double x, double y, double z) { X = x; Y = y; Z = z; }
	}
}

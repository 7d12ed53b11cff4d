/*
 * Generic X, Y and Z triple with only a constructor.
 */
namespace norlania.lib.math.geom
{
	public struct Point3D<T> {
		public T X;
		public T Y;
		public T Z;
		public Point3D(T x, T y, T z) { X = x; Y = y; Z=z; }
	}
}

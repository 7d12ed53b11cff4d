/*
 * Generic X and Y pair with only a constructor.
 */
namespace norlania.lib.math.geom
{
	public struct Point2D<T> {
		public T X;
		public T Y;
		public Point2D(T x, T y) { X = x; Y = y; }
	}
}

/*
 * Generic four-component value; Zero holds default(T) in each of X1 to X4.
 */
namespace norlania.lib.math.geom
{
	public struct Point4D<T> {
		public T X1;
		public T X2;
		public T X3;
		public T X4;
		public Point4D(T x1, T x2, T x3, T x4) { X1 = x1; X2 = x2; X3 = x3; X4 = x4; }
		public static readonly Point4D<T> Zero = new Point4D<T>(default(T), default(T), default(T), default(T));
	}
}

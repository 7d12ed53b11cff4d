/*
 * Line as a point plus direction; Apply(t) gives Point + t·Dir.
 */
namespace norlania.lib.math.geom
{
	public struct VD6 {
		public VD3 Point;
		public VD3 Dir;
		public VD6(VD3 pt, VD3 dir) { Point = pt; Dir = dir; }
		public VD3 Apply(double t) => new VD3(Point.X + t * Dir.X, Point.Y + t * Dir.Y, Point.Z + t * Dir.Z);
	}
}

/*
 * A line given by a start Point and a direction Dir: Apply(t) returns Point + t*Dir, so t = 0
 * gives Point.
 */
using System.Runtime.InteropServices;

namespace norlania.lib.math.geom {
	[StructLayoutAttribute(LayoutKind.Sequential)]
	public struct VD6 {
		public VD3 Point;
		public VD3 Dir;

		public VD6(VD3 pt, VD3 dir) {
			Point = pt;
			Dir = dir;
		}

		public VD3 Apply(double t) {
			return new VD3(Point.X + t * Dir.X, Point.Y + t * Dir.Y, Point.Z + t * Dir.Z);
		}
	}
}

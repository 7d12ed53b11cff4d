/*
 * Signed 16-bit grid: ElSize 2 gives segments of 2^21 elements when large, and GetInt sign-extends
 * each value.
 */
namespace norlania.lib.math {
	public class MemS : MemX<short> {
		public MemS(int _nx, int _ny) : base(_nx, _ny) {}
		public MemS(int _nx) : base(_nx) {}
		protected override int ElSize() {return sizeof(short);}
		public override int GetInt(int x, int y) {return (int)(this[x,y]);}
		protected override object Alloc(int n) {return new short[n]; }
	}
}

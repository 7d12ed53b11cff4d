/*
 * Unsigned 16-bit grid with segments of 2^21 elements when large. GetInt yields 0 to 65535 and is
 * never negative.
 */
namespace norlania.lib.math {
	public class MemUS : MemX<ushort> {
		public MemUS(int _nx, int _ny) : base(_nx, _ny) {}
		public MemUS(int _nx) : base(_nx) {}
		protected override int ElSize() {return sizeof(ushort);}
		public override int GetInt(int x, int y) {return (int)this[x,y];}
		protected override object Alloc(int n) {return new ushort[n]; }
	}
}

/*
 * Int grid: ElSize 4 gives segments of 2^20 elements at 16 MiB and above, and GetInt returns
 * stored values.
 */
namespace norlania.lib.math {
	public class MemI : MemX<int> {
		public MemI(int _nx, int _ny) : base(_nx, _ny) {}
		public MemI(int _nx) : base(_nx) {}
		protected override int ElSize() {return sizeof(int);}
		public override int GetInt(int x, int y) {return (int)(this[x,y]);}
		protected override object Alloc(int n) {return new int[n]; }
	}
}

/*
 * Byte grid: ElSize 1 gives segments of 2^22 elements once the grid reaches 16 MiB, and GetInt
 * widens each byte.
 */
namespace norlania.lib.math {
	public class MemB : MemX<byte> {
		public MemB(int _nx, int _ny) : base(_nx, _ny) {}
		public MemB(int _nx) : base(_nx) {}
		protected override int ElSize() {return sizeof(byte);}
		public override int GetInt(int x, int y) {return (int)(this[x,y]);}
		protected override object Alloc(int n) {return new byte[n]; }
	}
}

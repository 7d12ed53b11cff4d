/*
 * Float grid with segments of 2^20 elements when large. GetInt truncates toward zero, so -2.7
 * gives -2, while GetDouble widens exactly.
 */
namespace norlania.lib.math {
	public class MemF : MemX<float> {
		public MemF(int _nx, int _ny) : base(_nx, _ny) {}
		public MemF(int _nx) : base(_nx) {}
		protected override int ElSize() {return sizeof(float);}
		public override int GetInt(int x, int y) {return (int)this[x,y];}
		public override double GetDouble(int x, int y) {return this[x,y];}
		protected override object Alloc(int n) {return new float[n]; }
	}
}

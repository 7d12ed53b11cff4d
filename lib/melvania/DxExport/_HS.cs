/*
 * Two MemX specializations that give the base class the byte size of FPoint and FPointA and a way
 * to allocate an array of each; sizeof needs an unsafe context.
 */
using norlania.lib.math;

namespace melvania.DxExport
{
	public class MemFPT : MemX<FPoint> {

		public MemFPT(int _n)
			: base(_n)
		{
		}

		override protected unsafe int ElSize() {
			return sizeof(FPoint);
		}

		override protected object Alloc(int n) {
			return new FPoint[n];
		}

	}

	public class MemFPTA : MemX<FPointA> {

		public MemFPTA(int _n)
			: base(_n)
		{
		}

		override protected unsafe int ElSize() {
			return sizeof(FPointA);
		}

		override protected object Alloc(int n) {
			return new FPointA[n];
		}

	}

}

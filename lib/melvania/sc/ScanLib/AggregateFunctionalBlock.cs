/*
 * An abstract functional block whose only addition is an overridable, empty Init step.
 */
using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
	public abstract class AggregateFunctionalBlock : FunctionalBlock
	{
		public AggregateFunctionalBlock() {
		}

		public virtual void Init() {
		}
	}
}

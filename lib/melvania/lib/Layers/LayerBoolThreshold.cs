/*
 * A mask layer of threshold type whose bits can be set one at a time, with each write notifying
 * subscribers. It does not override IsEditable, so it still reports false.
 */
using System;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.lib.Layers {
	/// <summary>
	/// a threshold layer with SetB methods
	/// </summary>
	public class LayerBoolThreshold : LayerBool {
		private LayerEvent m_evt=new LayerEvent();
		public LayerBoolThreshold(BitMask bed, string name) : base(bed,name) {
			m_type=LayerSourceType.Threshold;
		}
		public void SetB(Int32 i, Int32 j, bool newval) {
			m_bitmask[i,j]=newval;
			m_evt.SignalEvent(this);
		}
		public override void Subscribe(LayerEventHandler eh) {
			m_evt.Value+=eh;
		}
		public override void UnSubscribe(LayerEventHandler eh) {
			m_evt.Value-=eh;
		}
	} // end class LayerBoolThreshold
}

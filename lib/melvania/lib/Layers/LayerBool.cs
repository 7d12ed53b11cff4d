using System;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.lib.Layers {
	/// <summary>
	/// a Boolean layer with GetB methods
	/// </summary>
	public class LayerBool : Layer {
		public LayerBool(BitMask mask, string name) : base(null,mask,name) {
			m_type=LayerSourceType.Mask;
		}
		protected LayerBool(string name) : base(name) {
			m_type=LayerSourceType.Mask;
		}
		public bool GetB(Int32 i, Int32 j) {
			return m_bitmask[i,j];
		}
	} // end class LayerBool
}

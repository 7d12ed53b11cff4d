using System;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.lib.Layers {
	/// <summary>
	/// an editable layer with SetB methods
	/// </summary>
	public class LayerBoolEditable : LayerBool {
		private LayerEvent m_evt=new LayerEvent();
		public LayerBoolEditable(BitMask bed, string name) : base(bed,name) {
			m_type=LayerSourceType.Editable;
		}
		/// <summary>
		/// Creates an empty mask of the given size; the type is set to Editable here.
		/// </summary>
		public LayerBoolEditable(string name, Int32 NX, Int32 NY) : base(name) {
			m_type=LayerSourceType.Editable;
			m_bitmask = new BitMask(NX,NY);
		}
		public void SetB(Int32 i, Int32 j, bool newval) {
			m_bitmask[i,j]=newval;
			// Every single change fires the event, so bulk edits through SetB update subscribers
			// once per pixel.
			m_evt.SignalEvent(this);
		}
		public void SetMask(System.Drawing.Bitmap bmp) {
			for (int i=0; i<this.NX; i++) {
				for (int j=0; j<this.NY; j++) {
					// The bitmap is read upside down so its top row becomes mask row NY-1; any
					// non-black pixel sets the bit, alpha ignored.
					System.Drawing.Color col=bmp.GetPixel(i,this.NY-j-1);
					m_bitmask[i,j]=(0!=col.R)|(0!=col.G)|(0!=col.B);
				}				
			}
			m_evt.SignalEvent(this);
		}
		public void SetMask(BitMask bmp) {
			for (int i=0; i<this.NX; i++) {
				for (int j=0; j<this.NY; j++) {
					m_bitmask[i,j]=bmp[i,j];
				}				
			}
			m_evt.SignalEvent(this);
		}
		public override void Subscribe(LayerEventHandler eh) {
			m_evt.Value+=eh;
		}
		public override void UnSubscribe(LayerEventHandler eh) {
			m_evt.Value-=eh;
		}
		public override bool IsEditable() { return true; }
	} // end class LayerBoolEditable
}

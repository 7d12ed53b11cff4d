/*
 * Builds one mask by folding a list of mask layers with a list of set operations, and recomputes
 * it only when a change flag is set. Editable source layers are subscribed at construction, so
 * their edits set the flag and trigger a rebuild.
 */
using System;
using System.Collections;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.lib.Layers {
	public class LayerComposite : LayerBool {
		ArrayList m_lstL;
		ArrayList m_lstO;
		public ArrayList Layers {
			get {
				return m_lstL;
			}
		}
		public ArrayList Operations {
			get {
				return m_lstO;
			}
		}

		public void Update(ArrayList lstL, ArrayList lstO) {
			m_lstL=lstL;
			m_lstO=lstO;
			this.m_changed=true;
			this.Update();
		}
		private bool m_changed=true;
		public LayerComposite(ArrayList lstL, ArrayList lstO, string name) : base(name) {
			m_type=LayerSourceType.Composite;
			m_lstL = new ArrayList();
			m_lstO = new ArrayList();
			foreach(LayerBool lb in lstL) { 
				m_lstL.Add(lb);
				if(lb is LayerBoolEditable)
					((LayerBoolEditable)lb).Subscribe(new LayerEventHandler(LayerHandler));
				continue;
			}
			foreach(LayerOperation theOper in lstO) { 
				m_lstO.Add(theOper);
			}
			this.Update();
		}
		protected void LayerHandler(ILayer o) {
			this.m_changed=true;
			this.Update();
		}
		/// <summary>
		/// Needs at least one layer and one operation for each extra layer, because operation i-1
		/// merges layer i. Layers A, B, C with operations OR, SUB give (A OR B) SUB C. Any other
		/// operation value leaves the mask unchanged.
		/// </summary>
		public void Update() {
			if(!this.m_changed) return;
			// create an empty one, with the size of the first                
			BitMask firstMask = ((ILayer)m_lstL[0]).BitMask;
			this.m_bitmask = new BitMask(firstMask);
			for(Int32 i=1;i<m_lstL.Count;i++) {
				LayerOperation lo=(LayerOperation)m_lstO[i-1];
				BitMask killMask = ((ILayer)m_lstL[i]).BitMask;
				switch(lo) {
					case(LayerOperation.AND):
						m_bitmask.AllAnd(killMask);
						break;
					case(LayerOperation.OR):
						m_bitmask.AllOr(killMask);
						break;
					case(LayerOperation.SUB):
						m_bitmask.AllSubtract(killMask);
						break;
					case(LayerOperation.XOR):
						m_bitmask.AllXor(killMask);
						break;
				} // end switch				
			}
			this.m_changed=false;
		}
	} // end class LayerComposite
}

/*
 * Defines the base for grid layers backed by a numeric array, a bit mask, or neither, plus a small
 * event holder that lets a layer notify its subscribers. A layer reports its size from the array
 * first, then from the mask, and 0 when it has neither. Subclasses set the source type after the
 * base constructor runs, and they may turn on editing and subscription.
 */
using System;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.lib.Layers {
	/// <summary>
	/// class for firing events on Layers
	/// </summary>
	public class LayerEvent {
		LayerEventHandler f;
		public LayerEvent() {}
		public event LayerEventHandler Value {
			add {
				LayerEventHandler fv=f;
				LayerEventHandler fc,fw;
				// Lock-free add: it rebuilds the combined delegate and retries until no other
				// thread has swapped the field in between, so a concurrent subscriber is not lost.
				// The remove accessor uses the same loop.
				do {
					fc=fv;
					fw=(LayerEventHandler)Delegate.Combine(fc,value);
					fv=System.Threading.Interlocked.CompareExchange(ref f,fw,fc);
				} while (fv!=fc);
			}
			remove {
				LayerEventHandler fv=f;
				LayerEventHandler fc,fw;
				do {
					fc=fv;
					fw=(LayerEventHandler)Delegate.Remove(fc,value);
					fv=System.Threading.Interlocked.CompareExchange(ref f,fw,fc);
				} while (fv!=fc);
			}
		}
		/// <summary>
		/// Calls every subscribed handler with the given layer, and does nothing when there are no
		/// subscribers.
		/// </summary>
		public void SignalEvent(ILayer val) {
			if (f!=null)
				f(val);
		}
	}
	/// <summary>
	/// abstract class for making layers
	/// </summary>
	public abstract class Layer : ILayer {
		string m_name;
		protected LayerSourceType m_type;
		protected Mem m_array;
		protected BitMask m_bitmask;

		protected Layer(Mem _array, BitMask _mask, string name) {
			m_name=name;
			m_array=_array;
			m_bitmask=_mask;
		}
		protected Layer(string name) {
			m_name=name;
			m_array=null;
			m_bitmask=null;
			m_type=LayerSourceType.Editable;
		}
		public LayerSourceType SourceType {
			get {
				return m_type;
			}
		}
		public virtual void Subscribe(LayerEventHandler eh) {}
		public virtual void UnSubscribe(LayerEventHandler eh) {}
		public virtual bool IsEditable() { return false; }
		public virtual Int32 NX {
			get {
				if (m_array==null) {
					if (m_bitmask==null)
						return 0;
					return m_bitmask.NX;
				} else
					return m_array.NX;
			}
		}
		public virtual Int32 NY {
			get {
				if (m_array==null) {
					if (m_bitmask==null)
						return 0;
					return m_bitmask.NY;
				} else
					return m_array.NY;
			}
		}
		public virtual LayerSourceType LayerType {
			get {
				return m_type;
			}
		}
		public virtual string Name {
			get {
				return m_name;
			}
		}
		public virtual Mem Array {
			get {
				return m_array;
			}
		}
		public virtual BitMask BitMask {
			get {
				return m_bitmask;
			}
		}
	}
}

/*
 * Wraps grid data as named layers: a base class holds either a numeric Mem array or a BitMask plus
 * a source-type tag, and subclasses add read or write access to the mask. Editable and threshold
 * masks raise a LayerEvent after each change. A composite mask subscribes to its editable inputs
 * and rebuilds itself by folding their masks together with one operation per pair. Grid size comes
 * from whichever source is present.
 */
namespace melvania.lib.Layers
{
	using norlania.lib.math;
	using norlania.lib.math.geom;
	using System.Collections;

	// this corresponds to layer whose source is a Mem object.
	// editing of objects is not allowed here. For this use LayerBoolEditable
	public abstract class Layer : ILayer
	{
		private string m_name;
		protected LayerSourceType m_type;
		protected Mem m_array;
		protected BitMask m_bitmask;

		/// <summary>
		/// Leaves m_type unset, so each derived constructor assigns it after this runs.
		/// </summary>
		protected Layer(Mem _array, BitMask _mask, string name)
		{
			m_name = name;
			m_array = _array;
			m_bitmask = _mask;
		}

		protected Layer(string name)
		{
			m_name = name;
			m_array = null;
			m_bitmask = null;
			m_type = LayerSourceType.Editable;
		}

		public LayerSourceType SourceType { get { return m_type; } }
		public virtual void Subscribe(LayerEventHandler eh) { }
		public virtual void UnSubscribe(LayerEventHandler eh) { }

		public virtual bool IsEditable() { return false; }
		public virtual int NX
		{
			get {
				// The array wins over the mask when both are set, and a layer with neither reports
				// 0, so loops bounded by NX and NY do nothing.
				if (m_array == null)
					if (m_bitmask == null)
						return 0;
					else
						return m_bitmask.NX;
				return m_array.NX;
			}
		}
		public virtual int NY
		{
			get {
				if (m_array == null)
					if (m_bitmask == null)
						return 0;
					else
						return m_bitmask.NY;
				return m_array.NY;
			}
		}
		public virtual LayerSourceType LayerType { get { return m_type; } }
		public virtual string Name { get { return m_name; } }
		public virtual Mem Array { get { return m_array; } }
		public virtual BitMask BitMask { get { return m_bitmask; } }
	}

	public class LayerBool: Layer
	{
		public LayerBool(BitMask mask, string name): base(null, mask, name) { m_type = LayerSourceType.Mask; }
		protected LayerBool(string name): base(name) { m_type = LayerSourceType.Mask; }

		public bool GetB(int i, int j) { return m_bitmask[i, j]; }
	}


	public class LayerBoolEditable : LayerBool
	{
		private LayerEvent m_evt = new LayerEvent();

		public LayerBoolEditable(BitMask bed, string name) :
			base(bed, name) { m_type = LayerSourceType.Editable; }

		public LayerBoolEditable(string name, int NX, int NY): base(name) {
			m_bitmask = new BitMask(NX, NY);
		}

		public void SetB(int i, int j, bool newval)
		{
			m_bitmask[i, j] = newval;
			m_evt.SignalEvent(this);
		}

		public void SetMask(System.Drawing.Bitmap bmp)
		{
			for (int i = 0; i < NX; i++)
				for (int j = 0; j < NY; j++) {
					// Bitmap rows run top down while mask row j counts from the bottom, so with NY
					// = 100 the cell j = 0 reads pixel row 99; the bitmap must be at least NX by
					// NY.
					System.Drawing.Color col = bmp.GetPixel(i, NY -j-1);
					// Any pixel that is not pure black sets the cell, and alpha is ignored.
					m_bitmask[i, j] = !(col.R == 0 && col.G == 0 && 0 == col.B);
				}
			// Signals once after the whole mask is written, unlike SetB, which signals for every
			// cell.
			m_evt.SignalEvent(this);
		}
		public void SetMask(BitMask bmp)
		{
			for (int i = 0; i < NX; i++)
				for (int j = 0; j < NY; j++) {
					m_bitmask[i, j] = bmp[i, j];
				}
			m_evt.SignalEvent(this);
		}
		public override void Subscribe(LayerEventHandler eh) { m_evt.Value += eh; }
		public override void UnSubscribe(LayerEventHandler eh) { m_evt.Value -= eh; }
		public override bool IsEditable() { return true; }
	}

	public class LayerBoolThreshold : LayerBool
	{
		private LayerEvent m_evt = new LayerEvent();

		public LayerBoolThreshold(BitMask bed, string name) :
			base(bed, name) { m_type = LayerSourceType.Threshold; }

		public void SetB(int i, int j, bool newval)
		{
			m_bitmask[i, j] = newval;
			m_evt.SignalEvent(this);
		}
		public override void Subscribe(LayerEventHandler eh) { m_evt.Value += eh; }
		public override void UnSubscribe(LayerEventHandler eh) { m_evt.Value -= eh; }
	}

	public class LayerComposite : LayerBool
	{
		private ArrayList m_lstL;
		private ArrayList m_lstO;

		public ArrayList Layers { get{return m_lstL;} }
		public ArrayList Operations { get { return m_lstO; } }

		public LayerComposite(ArrayList lstL, ArrayList lstO, string name) :
			base(name)
		{
			m_type = LayerSourceType.Composite;
			m_lstL = new ArrayList();
			m_lstO = new ArrayList();
			// The lists are copied, so later changes to the caller's lists don't affect this
			// layer. Only LayerBoolEditable inputs are subscribed, so edits to other inputs are
			// not picked up by this subscription.
			foreach (LayerBool l in lstL) {
				m_lstL.Add(l);
				if (l is LayerBoolEditable)
					(l as LayerBoolEditable).Subscribe(LayerHandler);
			}

			foreach (LayerOperation op in lstO)
				m_lstO.Add(op);
			Update();
		}

		public void Update(ArrayList lstL, ArrayList lstO)
		{
			// Stores the caller's lists themselves, not copies, and subscribes to none of the new
			// layers.
			m_lstL = lstL;
			m_lstO = lstO;
			m_changed = true;
			Update();
		}
		
		/// <summary>
		/// Starts true so the constructor's Update builds the mask. It is cleared at the end of
		/// each rebuild, so repeat calls return at once until an input changes.
		/// </summary>
		private bool m_changed = true;
		protected void LayerHandler(ILayer o)
		{
			m_changed = true;
			Update();
		}

		public void Update()
		{
			if (!m_changed)
				return;
			// Needs at least one layer and Count - 1 operations, because operation i - 1 joins
			// layer i onto the running result as a left fold: layers A, B, C with OR, SUB give (A
			// OR B) minus C. Each rebuild replaces m_bitmask with a new mask built from the first
			// layer's mask.
			BitMask bed1 = (m_lstL[0] as ILayer).BitMask;
			m_bitmask = new BitMask(bed1);
			for (int i = 1; i < m_lstL.Count; i++) {
				LayerOperation lo = (LayerOperation)m_lstO[i - 1];
				BitMask bed2 = (m_lstL[i] as ILayer).BitMask;
				// An operation matching none of these cases skips that layer.
				switch (lo) {
					case LayerOperation.AND:
						m_bitmask.AllAnd(bed2);
						break;
					case LayerOperation.OR:
						m_bitmask.AllOr(bed2);
						break;
					case LayerOperation.SUB:
						m_bitmask.AllSubtract(bed2);
						break;
					case LayerOperation.XOR:
						m_bitmask.AllXor(bed2);
						break;
				}
			}
			m_changed = false;
		}
	}

	public class LayerA : Layer
	{
		protected LayerA(string name): base(name) { m_type = LayerSourceType.Numeric; }
		public LayerA(Mem bed, string name): base(bed, null, name) { m_type = LayerSourceType.Numeric; }
	}

}

/*
 * Enables or disables menu items, toolbar buttons and controls according to a set of state flags.
 * StateMonitor holds the current ST value and a scanner-ready flag. Setting either can swap
 * Ready2Scan and NotReady2Scan, and a change marks the enabled values stale. Sync then applies
 * them to every registered StateControl, and does so again only after a change or Refresh.
 */
using System;
using System.Collections;
using System.Windows.Forms;
namespace melvania.SdkEx.Processing
{
	using System;
	using melvania;

	[System.ComponentModel.Browsable(true)  ]
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)  ]
	public class StateControl
	{
		// context state flags controling enabled property of control
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Mask")]
		public ST Mask;

		[System.ComponentModel.Browsable(true)]	
		[System.ComponentModel.Description("MenuItem")]
		public ToolStripItem mi;

		[System.ComponentModel.Browsable(true)] 
		[System.ComponentModel.Description("Toolbar button")]
		public ToolStripItem bt;
		public Control ctl;
	
		/// <summary>
		/// Leaves ctl null, so Sync updates only mi and bt, each if not null.
		/// </summary>
		public StateControl(ST mask, ToolStripItem _mi, ToolStripItem _bt)
		{
			Mask=mask;mi=_mi;bt=_bt;
		}
		/// <summary>
		/// Leaves mi and bt null, so Sync updates only ctl.
		/// </summary>
		public StateControl(ST mask, Control _ctl) {
			ctl=_ctl;
			Mask = mask;
		}
		public bool Enabled(ST st)
		{
			// True when the mask and the state share at least one bit, so a mask that includes
			// Ready2Scan is enabled whenever the state is Ready2Scan.
			return ((Mask & st) !=0);
		}
	};


	public class StateMonitor
	{
		Hashtable cmd = new System.Collections.Hashtable();
		ST st=ST.NN;
		private System.EventHandler c;
		ArrayList Controls;
		bool sync;
		bool sc_ready=false;

		public StateMonitor()
		{
			Controls = new ArrayList();
		}

		public event System.EventHandler OnStateChanged 
		{
			add 
			{
				System.EventHandler current = c;
				System.EventHandler onStateChanged;
				// Retries the combine until no other thread replaced c between the read and the
				// swap.
				do
				{
					onStateChanged = current;
					System.EventHandler newOnStateChanged = (System.EventHandler) System.Delegate.Combine(onStateChanged,value);
					current = System.Threading.Interlocked.CompareExchange(ref c,newOnStateChanged,onStateChanged);
				} while (current != onStateChanged);
			}
			remove
			{
				System.EventHandler current = c;
				System.EventHandler onStateChanged;
				do
				{
					onStateChanged = current;
					System.EventHandler newOnStateChanged = (System.EventHandler) System.Delegate.Remove(onStateChanged,value);
					current = System.Threading.Interlocked.CompareExchange(ref c,newOnStateChanged,onStateChanged);
				} while (current != onStateChanged);
			}
		}
		public void Reset() {Controls.Clear();}
		public void Add(StateControl sc) { Controls.Add(sc);	}

		public void AddRange(StateControl[] scl) { if (scl!=null) { Controls.AddRange(scl); } }
		
		/// <summary>
		/// Add and Reset leave sync unchanged, so call this to make the next Sync apply new
		/// controls.
		/// </summary>
		public void Refresh()  {sync=false;}
		public ST State
		{
			get  {return st;	}

			set 
			{
				ST prev_st=st;
				// A Ready2Scan request while the scanner is not ready is stored as NotReady2Scan.
				if ( ((value & ST.Ready2Scan)!=0 ) && !sc_ready)
				{
					st=ST.NotReady2Scan;
				}
				else
				{
					st=value;
				}
				if (prev_st!=st) 
				{
					sync=false;
				}
				// Raised on every set, even when the state did not change.
				if ( c!=null) { c(this,new System.EventArgs()); }
			}
		}

		public void Sync()
		{
			if (sync) {return;}
			foreach (StateControl sc in Controls)
			{
				bool ena=sc.Enabled(st);
				if (sc.mi!=null) { sc.mi.Enabled=ena;}
				if (sc.bt!=null) { sc.bt.Enabled=ena;}
				if (sc.ctl!=null) { sc.ctl.Enabled=ena;}
			}
			sync=true;
		}

		public bool ScannerReady
		{
			get {
				return sc_ready;
			}
			set {
				if (value!=sc_ready) { sync=false;}
				sc_ready = value;
				// Keeps the state in line with the scanner flag in both directions, without
				// raising OnStateChanged.
				if ((ST.Ready2Scan & st)!=0 && !sc_ready){
					st = ST.NotReady2Scan;
				} else if ((ST.NotReady2Scan & st)!=0 && sc_ready) {
					st = ST.Ready2Scan;
				}
			}
		}
	}
}

using System;
using System.Collections;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
	/// <summary>
	/// A container class for registers in the FPGA that are directly accessible by OP codes in the Microcode.
    /// Transport is not accessable.  Physical Registers are not accessible.  They are manipuated via .MCBsp..that is
    /// through the _SValue etc.  Hashtable class holds groups of registers.
	/// </summary>
	public abstract class MCBspRegisterSet : Hashtable
	{
        /// <summary>
        /// Derived sets assign the transport; it must be set before any register reads or writes.
        /// </summary>
        protected IMCBSPHelper m_RegistersTransport;
		/// <summary>
		/// Container of the FPGA registers.  Additionally this class provides high level functions for communicating with the
		/// FPGA.  Most notably it has a MCBsp.
		/// </summary>
		protected IMCBspModule parent;

		/// <summary>
		/// Identification for the module part generating registers.
		/// </summary>
		public string Name;
		
		public MCBspRegisterSet(IMCBspModule _parent, String _name)
		{
			Name = _name;
			parent = _parent;
		}
       
		public void Add(MCBspRegister cp)
		{
			Add(cp.Name, cp);
		}

		public TimeStamp Sync(string _id)
		{
			// An unknown id gives a null entry and a NullReferenceException on Sync.
			return ((MCBspRegister)this[_id]).Sync();
		}
		
		public MCBspRegister Item(String name)
		{
			return (MCBspRegister)this[name];
		}

		public virtual void ListAll() { ListAll(0); }
		public virtual void ListAll(int offset) { }

		public virtual TimeStamp PrepareForScan()
		{
			return Sync();
		}

		public virtual TimeStamp Sync()
		{
			// Hashtable enumeration order is unspecified, so registers are synced in no fixed
			// order.
			IEnumerator i = this.GetEnumerator();
			while (i.MoveNext())
			{
				DictionaryEntry kv = (DictionaryEntry)i.Current;
				((MCBspRegister)kv.Value).Sync();
			}
			// Always returns zero and ignores the delays returned by each register.
			return TimeStamp.Zero;
		}

		/// <summary>
		/// Reset register shadow values to force a hardware Refresh Return the driver to HValue=true state
		/// </summary>
		public void ResetAll()
		{
			IEnumerator i = this.GetEnumerator();
			while (i.MoveNext())
			{
				DictionaryEntry kv = (DictionaryEntry)i.Current;
				((MCBspRegister)kv.Value).Reset();
			}
		}

		/// <summary>
		/// Refresh Contents of all registers from hardware
		/// </summary>
		public void RefreshAll()
		{
			IEnumerator i = this.GetEnumerator();
			while (i.MoveNext())
			{
				DictionaryEntry kv = (DictionaryEntry)i.Current;
				((MCBspRegister)kv.Value).Refresh();
			}
		}

		/// <summary>
		/// Return true if in emulation mode
		/// </summary>
		public bool EmulationMode
		{
			get
			{
				return parent.EmulationMode;
			}

		}

		/// <summary>
		/// Return the name including the full path
		/// </summary>
		public string FullName
		{
			get
			{
				return parent.Name + "/" + Name;
			}
		}

   
		/// <summary>
		/// Direct communication
		/// </summary>
		public ushort ReadSPI(uint _offset)
		{
			return m_RegistersTransport.SpiRead(_offset);
		}

		public bool SpiWriteReadBack(uint _offset, ushort _v, ref ushort _readback)
		{
			return m_RegistersTransport.SpiWriteReadBack(_offset, _v, ref _readback);
		}

        public bool SpiWrite(uint _offset, uint _v)
        {
            // Only the low 16 bits of the value are sent.
            return m_RegistersTransport.SpiWrite(_offset, (ushort)_v);
        }

		public void SpiWriteNoCheck(uint addr, ushort data)
		{
            m_RegistersTransport.SpiWriteNoCheck(addr, data);
		}

		public bool SpiGroupWrite(uint addr, byte[] p, uint l)
		{
            return m_RegistersTransport.SpiGroupWrite(addr, p, l);
		}

		public bool SpiGroupWriteSwap(uint addr, byte[] p, uint l)
		{
            return m_RegistersTransport.SpiGroupWriteSwap(addr, p, l);
		}
		
	}
}

using melvania.lib.HWEnv;
using System;
using System.Collections;
using System.Diagnostics;

namespace melvania.sc.HWCore
{
	//Class holds information about bit literals that describe a CSR Field
	//This class differs from .NET CSR Fields.
	//In sensors the group of MCBsp CSRs are collections of read/write bits fields packed together
	//within the MCBsp register. They are only readable from one controller microcode version and are
	//otherwise write-only or read-write data.  Note that within the microcode and hardware design, there is
	//no special read command to the FPGA/IC, just a general read containing:
	//(address, foreignReadOnly, foreignWriteOnly, localReadonly, localWriteonly, maskOfActiveWriteBits,
	//and maskOFActivebitsThatAreAlsoReadable.

	/// <summary>
	/// CSR Field Master Class.  All CSR Fields have two registers.  A Master or "hardware" register and
	/// a permitted Write Mask controlling the valid bits for write.  The Mask is used to generate shadow
	/// registers to hold the write contents so that reads can return only the bits that are controlled by
	/// the write mask(the register enable bits).
	///
	/// </summary>
	public abstract class CSRFieldSet : Hashtable
	{
		/// <summary>
		/// Mask of bits in register that are valid for writing
		/// </summary>

		protected internal uint WriteMask;

		/// <summary>
		/// Mask of bits in register that are valid for reading
		/// </summary>

		protected internal uint ReadMask;

		/// <summary>
		/// Mask of bits in register available for write and read back
		/// </summary>

		protected internal uint SValueMask;

		/// <summary>
		/// Shadow Value of the register as written by the byte code.
		/// </summary>

		protected internal uint _SValue;

		/// <summary>
		/// Value obtained from the hardware
		/// </summary>

		protected internal uint _PValue;

		/// <summary>
		/// Mask of Read/Write bits
		/// </summary>

		protected internal uint ReadBackMask;

		/// <summary>
		///  0 or 0xffff
		/// </summary>
		private uint m_fullmask;

		protected internal bool HasWriteFields = false;
		protected internal bool HasReadFields = false;

		/// <summary>
		/// return true if shadow values and hardware are in correspondence
		/// </summary>
		/// 
		public abstract bool IsSynchronized { get; }

		/// <summary>
		/// return true if the shadow reg is Refreshed from the hardware. EEven if not synchronized this flag
		/// is cleared when Fields{ the shadow values} of the register are accessed.
		/// </summary>
		public abstract bool IsRefreshed { get; }

		/// <summary>
		///  mark register for refresh.
		/// </summary>
		public abstract void Reset();

		/// <summary>
		/// Hardware Value
		/// </summary>
		public abstract uint HValue { get; }

		/// <summary>
		/// Sends the shadow values to the hardware if needed
		/// </summary>
		public abstract TimeStamp Sync();

		/// <summary>
		/// Returns Timestamp indicating when the hardware was synced
		/// </summary>
		public abstract TimeStamp Refresh();

		/// <summary>
		/// HResult must be packaged for serialization, therefore it must be ushort.
		/// </summary>
		public abstract ushort HResult { get; }

		protected internal int BitLength = 16;

		public CSRFieldSet()
		{
			// Field initializers run before this constructor body, so BitLength is still 16 here
			// and m_fullmask is fixed at 0xffff at that point.
			if (BitLength == 16)
			{

				m_fullmask = 0xffff;
            }
            else
			{
				 m_fullmask = 0xffffffff;;
			}
		}
 
		internal void Add(CSRField cp)
		{
			// Hashtable.Add throws ArgumentException on a duplicate key, so field names must be
			// unique within one register.
			Add(cp.Name, cp);
			// Adding the field and merging its masks happen together; the overlap check compares
			// against masks from fields added earlier.
			VerifyMask(cp, true);
		}

		internal void AddOverlapOK(CSRField cp)
		{
			Add(cp.Name, cp);
			// Same as Add but without the overlap report, for fields that deliberately share bits
			// with an earlier field.
			VerifyMask(cp, false);
		}

		public virtual uint PValue { get { return _PValue; } }


		internal void ReportMissingSValues()
		{
			bool allpres = true;
			IDictionaryEnumerator i = GetEnumerator();
			while (i.MoveNext())
			{
				CSRField f = (CSRField)i.Value;
				// Read-only and no-access fields are never written, so a missing shadow value is only
				// reported for writable fields.
				if (f.Access == AccessMode.RO || f.Access == AccessMode.NONE)
				{
					continue;
				}

				bool pres = f.HasSValue;
				allpres = allpres && pres;
				if (!pres)
				{
					HWEnv.WriteLine("***CheckSValuesPresence " + FullName + "/" + i.Key);
				}
			}
			HWDebugging.DiagnosticMessage("***CheckSValuesPresence " + FullName);

		}
		/// <summary>
		/// returns the register shadow or target value of the field. If not all write fields are set, the missing ones are reported.
		/// </summary>
		protected uint SValue()
		{
			// SValueMask gains each field's mask once it is set, so any difference means some
			// write field was never set; the value is still returned.
			if (WriteMask != SValueMask)
			{
				ReportMissingSValues();
			}
			return _SValue;
		}

		/// <summary>
		/// returns read-write values in the shadow register
		/// </summary>
		protected uint RWSValue()
		{
			// Keeps only bits that are both written and read back; write-only and read-only bits
			// are dropped.
			return _SValue & ReadBackMask;
		}


		/// <summary>
		/// return 16 bit result expected after write
		/// </summary>
		protected abstract ushort ExpectedWriteResult();
		/// <summary>
		/// Emulated write result.
		/// </summary>
		protected abstract ushort EmulatedWriteResult();

		/// <summary>
		/// Report error string on verification failure
		/// </summary>
		protected virtual void VerifyWriteDiagnostics(ushort _expected, ushort _received)
		{
			HWDebugging.DiagnosticMessage(string.Format(
				"*****Write Result Mismatch in {0}; Expected 0x{1:X}, Received 0x{2:X}",
				FullName, _expected, _received));

			ListAll();
			HWDebugging.DiagnosticMessage(new StackTrace().ToString());
		}

		/// <summary>
		/// Verify that the expected write result is received
		/// </summary>
		protected abstract void VerifyWrite();

		internal void SetFieldSValue(CSRField _f)
		{
			uint save = _SValue;
			// Clear the field's bits, then insert the shifted value masked so an oversized value
			// cannot spill into neighbours. Example: offset 8, mask 0x7F00, value 0x1FF gives
			// (0x1FF << 8) & 0x7F00 = 0x7F00.
			_SValue &= ~_f.RegisterMask;
			uint newV = (_f._SValue << _f.offset) & _f.RegisterMask;
			_SValue |= newV;
			SValueMask |= _f.RegisterMask; //mark field as set at least once
			// Only an actual change clears the synchronized state, so setting the same value again
			// does not cause another hardware write.
			if (save != _SValue)
			{
				this.Reset();
			}
		}

		public virtual void ListAll()
		{
			IDictionaryEnumerator i = GetEnumerator();
			while (i.MoveNext())
			{
				CSRField f = (CSRField)i.Value;

				if (f.Access == AccessMode.RO || f.Access == AccessMode.RW)
				{
					String s = f.StringValue;
					HWEnv.Log.WriteLine("Field {0} = 0x{1:X}", f.Name, s);
				}
			}
		}

		/// <summary>
		/// Refreshes field from hardware and list the contents into the log file
		/// First dumps the complete register, then the individual fields that have read/write
		/// permissions.
		/// </summary>
		public void ReportRegister()
		{
			Refresh();
			HWEnv.Log.WriteLine("State of Register {0}", FullName);
			ListAll();
		}
		/// <summary>
		/// register name of register set from fieldset, can be null
		/// </summary>
		public abstract string FullName { get; }

		/// <summary>
		/// Check that a mask (write/read) identifier, assigns bits with the correct convention (no bits lost)
		/// </summary>
		protected void VerifyMask(CSRField _field, bool checkover)
		{
			// These checks only log; a bad or overlapping mask is still merged into the register
			// masks.
			if (_field.RegisterMask == 0)
			{
				HWDebugging.DiagnosticMessage("Null mask for CSRField  in register " + FullName + " Field: " + _field.Name);
			}

			// Example: offset 8 with length 9 ends at bit 17, which does not fit in 16 bits.
			if ((_field.Length + _field.offset > BitLength) || ((~m_fullmask & _field.RegisterMask) != 0))
			{
				HWDebugging.DiagnosticMessage(
					string.Format("***VerifyMask: {0}/{1} Mask does not fit in {2} bits for CSRField",
										FullName,
										_field.Name,
										BitLength));
			}


			if (_field.Access == AccessMode.RO || _field.Access == AccessMode.RW)
			{

				HasReadFields = true;
                if (checkover && (_field.RegisterMask & ReadMask) != 0)
				{
					HWDebugging.DiagnosticMessage(
						string.Format("***VerifyMask: {0}/{1} Conflicting Read Mask bits for CSRField",
											FullName,
											_field.Name));
				}
                ReadMask |= _field.RegisterMask;
			}

			if (_field.Access == AccessMode.RW || _field.Access == AccessMode.WO)
			{
				HasWriteFields = true;
                if (checkover && (_field.RegisterMask & WriteMask) != 0)
				{
					HWDebugging.DiagnosticMessage(
						string.Format("***VerifyMask: {0}/{1} Conflicting Write Mask bits for CSRField",
											FullName,
											_field.Name));
				}
				WriteMask |= _field.RegisterMask;
			}

			// Only RW bits enter ReadBackMask, which is what the write result is compared against.
			if (_field.Access == AccessMode.RW)
			{
				ReadBackMask |= _field.RegisterMask;
			}
		}
	}
}

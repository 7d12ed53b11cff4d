using melvania.lib.HWEnv;
namespace melvania.sc.HWCore
{
	/// <summary>
	/// Base class for logically grouped Bit Fields controlled by general read write to the FPGA .
	///
	/// This class differs from .NET CSR fields in that there is no control to read and write a
	/// register and one byte of the register must be masked.  In sensors, the MCBsp register are an arrangemenet
	/// of bits that control a variety of functions.<br/>
	/// An arrangement of bits is defiend by a mask and each individual bit is identified by a shift and length.<br/>
	/// For example masking of read/write bits permits the capability to leave "holes" in the register
	/// for FPGA development. That is there might be two bits in MCBsp microcode that are "don't care"
	/// but where at one time controlled a function.  Then we would not list those bits, but we also would not
	/// disturb their contents and the MCBsp microcode would not alter them.
	/// <br/>
	/// Finally, the mask controls the hardware read operations.  Some bits that can be written are not
	/// readable; in this case the bits would be part of the write mask, but not part of the read mask
	/// The register contents that are obtained via a read are subsequently masked by _ReadMask.  Yikes!!!<br/>
	/// Additionally, once write-only bits are no longer accessable, there is no way to determine that their
	/// value was changed between samples. Therefore, in sensors, the setup is scanned by the Matching Detector, then reloaded into the sensor, and be scanned again to be sure
	/// that the sensor has not changed state between the two scans.
	/// A non writeable register reading back with a partial mask.<br/>
	/// In the MCBspRegister the Read and Write masks  are generated in the constructor of the class
	/// and it is the user's responsibility to initialize the class properly.
	/// that returns the byte to the sensor to the program.<br/><br/>
	/// <code>
	/// Bit Example 1:
	/// Bits Element Name Exam  Value R/W Description
	/// 0-1   XY         X-Axis Y    Negative
	/// 2     XF         Fullpel X Set XY to Fullpel with Fractional bits=0
	/// 4     FA          Fractional relative to AngleRange [0-AngleRange)
	/// </code>
	/// </summary>

	public abstract class MCBspRegister : CSRFieldSet
	{
		protected bool	_EmulationMode;		// don't send messages to USB
		public string id;
		/// <summary>
		/// parent register set
		/// </summary>
		protected MCBspRegisterSet parent;
		/// <summary>
		/// index of register in MCBsp SPI groups
		/// </summary>
		protected ushort SPIOffset;		// SPI Offset
		/// <summary>
		/// indicates that 16-bit shadow value matches hardware value
		/// </summary>

		private bool _IsSynchronized;

		/// <summary>
		/// Verifies that local read fields match hardware readout
		/// </summary>

		private bool _IsRefreshed;

		/// <summary>
		/// Result of write is the 16 bits need masking then or'ed with output like 16 bits of CRC SPI XMT with 16 bits from
		/// mask like XMT in VCM_CSR.
		/// </summary>
		protected internal ushort _HResult;

		/// <summary>
		/// The register adds itself to the parent set by name before any derived constructor adds
		/// fields, so the name must be unique in that set.
		/// </summary>
		protected MCBspRegister(MCBspRegisterSet mm, string _id, uint _offset)
		{
			// The offset is truncated to 16 bits.
			SPIOffset = (ushort)_offset;
			parent = mm;
			id = _id;
			parent.Add(this);
		}

		protected MCBspRegister(MCBspRegisterSet mm, string _id, int _offset) : this(mm, _id, (uint)_offset) { }

		/// <summary>
		/// Name of register
		/// </summary>
		public string Name
		{
			get
			{
				return id.ToString();
			}
		}
        /// <summary>
        /// name of register with containing register set
        /// </summary>
        public override string FullName
        {
            get
            {
                return parent.FullName + "/" + Name;
            }
        }

		public int Address
		{
			get
			{
				return SPIOffset;
			}
		}
	
		/// <summary>
		/// indicates that 16-bit shadow value matches hardware value
		/// </summary>
		public override bool IsSynchronized
		{
			get
			{
				return _IsSynchronized;
			}
		}

		/// <summary>
		/// Verifies that local read fields match hardware readout
		/// </summary>
		public override bool IsRefreshed
		{
			get
			{
				return _IsRefreshed;
			}
		}

		public override void Reset()
		{
			_IsRefreshed = false;
			_IsSynchronized = false;
			if (HWDebugging.Trace.ResetTrace)
			{
				HWEnv.WriteLine("Reset in {0}, old state {1}", FullName, IsSynchronized);
			}
		}

		/// <summary>
		/// Get time estimate of register operations .
		/// Reimplement in derrived classes.
		/// </summary>
		public virtual TimeStamp GetDelay() { return TimeStamp.Zero; }

		/// <summary>
		/// If not synchronized, send shadow view to hardware.  This call may  forsce the contents of other shadow views
		/// to be sent too.  This call returns a flag indicating whether an operation has been performed.
		/// </summary>
		public override TimeStamp Sync()
		{
			// Only a Reset, for example from a changed field value, clears the flag; otherwise no
			// write is sent and zero delay is returned.
			if (IsSynchronized) return TimeStamp.Zero;
			_Sync();
			_IsSynchronized = true;
			return GetDelay();
		}

		/// <summary>
		/// Force the shadow state to be refreshed.  This will trigger an hardware read on those bits that
		/// are available.  This call may cause a forsed write to the hardware (i.e. Sync() ) to perform the read.
		/// </summary>
		public override TimeStamp Refresh()
		{
			// Refresh only reads; pending shadow changes stay for the next Sync.
			_Refresh();
			return GetDelay();
		}

		/// <summary>
		/// HResult must be packaged for serialization, therefore it must be ushort.
		/// </summary>
		public override ushort HResult
		{
			get
			{
				return _HResult;
			}
		}
		/// <summary>
		/// Internal working function, set up variables only, do not act.
		/// </summary>
		public virtual void _Sync()
		{
			if (!HasWriteFields)
			{
				if (HWDebugging.Trace.trace)
				{
					HWEnv.WriteLine("Sync for ReadOnly Register {0}", FullName);
				}

				return;
			}

			// The shadow value is cut to 16 bits before sending.
			ushort shadowValue = (ushort)SValue();

			if (HWDebugging.Trace.trace)
			{
				HWEnv.WriteLine("Sync in: {0} = {1:X4}", FullName, shadowValue);
			}

			bool rv = false;
			// Registers with read-write bits are written with read-back; registers with none are
			// written without any check.
			if (ReadBackMask != 0)
			{
				// In emulation the result is synthesized and the method returns before any
				// hardware access or verification.
				if (EmulationMode)
				{
					_HResult = EmulatedWriteResult();
					return;
				}

				rv = parent.SpiWriteReadBack(SPIOffset, shadowValue, ref _HResult);
				// A failed write is logged and then raised as McBspException.
				if (!rv)
				{
					string s =  string.Format("SpiWrite Returned failure in {0}", FullName);
					HWDebugging.DiagnosticMessage(s);
					throw new McBspException(s);
				}


				if (HWDebugging.Trace.CheckSPIOP)
				{
					VerifyWrite();
				}
			}
			else
			{
				rv = true;
				parent.SpiWriteNoCheck(SPIOffset, shadowValue);
			}
		}

		/// <summary>
		/// Calculate the 16-bit write value expected
		/// </summary>
		protected override ushort ExpectedWriteResult() { return (ushort)RWSValue(); }

		/// <summary>
		/// Calculate the 16-bit value that must be returned on a read if ReadingRegisters is on and not a full read back.
		/// This really says that we get the read over write bits off of FPGA and the rest of the register is emulated
		/// to be what writes left in the read only part of the register.
		/// </summary>
		protected override ushort EmulatedWriteResult() { return (ushort)(RWSValue() | ReadMask & ~ReadBackMask); }

		/// <summary>
		/// Verify that the expected write result is received
		/// </summary>
		protected override void VerifyWrite()
		{
			if (HWDebugging.Trace.CheckSPIOP)
			{
				ushort _expected = ExpectedWriteResult();
				// First check: the read-write bits must come back as written.
				ushort _expect16 = (ushort)(_expected & ReadBackMask);
				ushort _value16 = (ushort)(_HResult & ReadBackMask);
				bool err = false;
				if (_expect16 != _value16)
				{
					err = true;
				}

				// Second check: the expected value must not contain bits outside ReadMask.
				_expect16 = (ushort)(_expected & ~ReadMask);
				if (_expect16 != 0)
				{
					err = true;
				}
				if (err)
				{
					VerifyWriteDiagnostics(_expected, _value16);
				}
			}
		}

		/// <summary>
		/// Hardware register value
		/// </summary>
		public override uint HValue
		{
			get
			{
				// Every access reads the hardware and updates _PValue and the refreshed flag.
				ushort v = parent.ReadSPI(SPIOffset);
 
				_PValue = v;
				_IsRefreshed = true;
				return v;
			}
		}
		/// <summary>
		/// Internal working function of Register::Read()
		/// </summary>
		public virtual void _Refresh()
		{
			_PValue = parent.ReadSPI(SPIOffset); //sets P values for fields
			_IsRefreshed = true;
		}

		public override void ListAll()
		{
			HWEnv.Log.WriteLine("Register {0}/_HResult = 0x{1:X}, Sync={2}", Name, _HResult, _IsSynchronized);
			base.ListAll();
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
		/// Send packet to hardware as a group write at the register address.
		/// This doesn't really belong in this class but I am throwing it in anyway.
		/// </summary>
		public virtual bool SendPacket(byte[] p, uint l)
		{
			// The register is synced first so its own state reaches the hardware before the group
			// data.
			Sync();
			return parent.SpiGroupWrite((uint) Address, p, l);
		}


		/// <summary>
		/// Write using byte swapped headers. The word order 34 12 78 56 will be sent as 12 34 56 78.
		/// </summary>
		public virtual bool SendPacketSwap(byte[] p, uint l)
		{
			Sync();
			return parent.SpiGroupWriteSwap((uint)Address, p, l);
		}
	}
}

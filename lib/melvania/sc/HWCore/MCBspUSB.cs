/*
 * Carries register traffic to the device over USB through an EmbUSB. Addresses below 32 go through
 * two-byte transfers with request 0x22, and higher addresses through four-byte transfers with
 * request 0x24. Group writes are split into 512-byte chunks, and each chunk is a control write
 * sent after setting FLASHADDR. When the EmbUSB reports emulation mode, the public SPI calls
 * return at once with success or 0. A copy of the global emulation flag, taken at construction,
 * affects only the readback in SpiWriteReadBack.
 */
using System;               // for exception
using melvania.lib.HWEnv;
using System.Threading;


namespace melvania.sc.HWCore
{

	/// <summary>  
	/// Class for sending packets to EMB over USB
	///  This code sends a packet of PacketLength via that USB port.
	///  This class is a C-level SPI and EMB interface.  It only supports one embedded processor type
	/// </summary>
	public class MCBspUSB : IMCBSPHelper
	{
		/// <summary>
		/// This is the chunk size used by SpiGroupWrite. SpiGroupWrite0 rejects any longer length.
		/// </summary>
		private const uint MaxPacketLength = 512;
        
        internal EmbUSB m_Emb;
        
		private bool _EmulationMode;
		private int m_err_cnt;

        /// <summary>
        /// The IEMB must be an EmbUSB, because any other type makes the cast throw.
        /// </summary>
        public MCBspUSB(IEMB _emb)
        {
            m_Emb = (EmbUSB)_emb;

			_EmulationMode = HWDebugging.EmulationMode;
        }
      
		public void SpiWriteNoCheck(uint addr, ushort data)
		{
			if (m_Emb.EmulationMode) return;
			// ADCRegister addresses start at 32, so they always take the SPI path.
			if (addr < 32)
			{
				WriteXILRegister(addr, data);
			}
			else
			{
				WriteSPIRegister(addr, data);
			}


			if (HWDebugging.Trace.SPItrace)
			{
				HWEnv.WriteLine("MCBsp write to addr=0x{0:X} value=0x{1:X}", addr, data);

				Thread ID = Thread.CurrentThread;
				HWEnv.WriteLine("MCBsp thread {0} name {1}", ID.ManagedThreadId, ID.Name);

			}

			return;
		}

        public bool SpiWrite(uint addr, ushort data)
		{
			if (m_Emb.EmulationMode) return true;
			bool rv;
			if (addr < 32)
			{
				rv = WriteXILRegister(addr, data);
			}
			else
			{
				rv = WriteSPIRegister(addr, data);
			}

			// A failure is only logged here, and the caller decides from the false result.
			if (rv == false)
			{
				HWEnv.WriteLine("SpiWrite(0x{0:X} -- *FAILED*", addr);
			}
			else
			{
				if (HWDebugging.Trace.SPItrace)
				{
					HWEnv.WriteLine("MCBsp write to addr=0x{0:X} value=0x{1:X}", addr, data);
				}
			}
		
			return rv;
		}
		public ushort SpiRead(uint addr)
		{
			if (m_Emb.EmulationMode) return 0;

			int rv = 0;

			if (addr < 32)
			{
				rv = ReadXilRegister(addr);
			}
			else
			{
				rv = ReadSPIRegister(addr);
			}

			// A negative value marks a failed transfer. Only the first 10 failures are logged,
			// with a stack trace only for the first, and nothing resets the counter.
			if(rv < 0)
			{
				if (m_err_cnt < 10)
				{
					m_err_cnt++;
					HWEnv.WriteLine("SpiRead(0x{0:X} -- *FAILED*)",addr );
					if (m_err_cnt < 2 )
					{
						HWEnv.WriteLine("Stack Trace SpiRead : {0}",  new System.Diagnostics.StackTrace());
					} 
				}
			}
			else
			{
				if (HWDebugging.Trace.SPItrace)
					HWEnv.WriteLine("MCBsp read from addr={0:X} result={1:X}", addr, rv);
			}

			// A failure value of -1 becomes 0xFFFF here.
			return (ushort)rv;
		}

        /// <summary>
        /// _readback is filled only in global emulation, where data is echoed, or when CheckSPIOP
        /// is set. Otherwise the caller's value is left as it was.
        /// </summary>
        public bool SpiWriteReadBack(uint addr, ushort data, ref ushort _readback)
		{
			if (m_Emb.EmulationMode) return true;
			bool rv = true;

			rv = SpiWrite(addr, data);

			if (_EmulationMode)
			{
				_readback = data;
				rv = true;

			}
			else
			{
				if (HWDebugging.Trace.CheckSPIOP)
				{
					_readback = SpiRead(addr);
				}
			}
			return rv;
		}

		/// <summary>
		/// Sends groups over "final code" method tested in binder appc3vtunit1
		/// </summary>

		protected bool SpiGroupWrite0(uint addr, byte[] p, uint l)
		{
			if (m_Emb.EmulationMode) return true;
			if (l > MaxPacketLength) return false;

			uint c0 = 0;

			// For example, addr 0x28 gives 0x28|0x100 = 0x128 in the low half, so c0 = 0x53430128.
			c0 = 0x53430000u | ((addr | 0x100) & 0xffff);

			// This is set again for every chunk, before the control write that carries the data.
			m_Emb[EMB.FLASHADDR] = c0;
			bool rv = true;
			rv = m_Emb.USBAsync.USB.ControlWrite(0x20,  0, 0, l, p);

			return rv;
		}

        public bool SpiGroupWrite(uint addr, byte[] p, uint l)
        {
            if (m_Emb.EmulationMode) return true;
            // For example, l = 1200 is sent as chunks of 512, 512 and 176. The loop stops at the
            // first failed chunk, and l = 0 sends nothing and returns true.
            byte[] b = new byte[(int)MaxPacketLength];

            uint k = 0;
            bool rv = true;

            for (k = 0; rv && k < l;)
            {
                uint t = (uint)Math.Min(b.Length, l - k);
                // Zeroing before a short final chunk keeps bytes from the previous chunk out of
                // the buffer.
                if (t < b.Length)
                {
                    Array.Clear(b, 0, b.Length);
                }

                Buffer.BlockCopy(p, (int)k, b, 0, (int)t);

                rv = (rv && SpiGroupWrite0(addr, b, t));

                k += t;
            }
            return rv;
        }
		
		/// <summary>
		/// Sends groups over "final code" method tested in binder appc3vtunit1
		/// </summary>
		public bool SpiGroupWriteSwap(uint addr, byte[] p, uint l)
		{
			if (m_Emb.EmulationMode) return true;
			// The length is rounded up to even and bytes are swapped in pairs through i^1. For l =
			// 5, ll = 6: p[0] goes to b[1], p[1] to b[0], and p[4] to b[5], while b[4] stays 0.
			uint ll = (uint)((l + 1) & ~(uint)1);
			byte[] b = new byte[ll];
			for (int i = 0; i < l; i++)
			{
				b[i ^ 1] = p[i];
			}
			return SpiGroupWrite(addr, b, ll);
		}

	#region PrivateFunctions



        /// <summary>
        /// Only applies to devices that Microcode Xil Registers
        /// </summary>
        protected bool WriteXILRegister(uint addr, uint data)
        {
            if (m_Emb.EmulationMode) return true;

            byte[] bb = new byte[2];
            // The low byte is sent first, so data 0x1234 becomes {0x34, 0x12}.
            bb[0] = (byte)(data & 0xff);
            bb[1] = (byte)((data >> 0x8) & 0xff);

			bool rv = m_Emb.USBAsync.USB.ControlWrite(0x22,
						0,
						(int)(addr), 2, bb);

			return rv;
        }

		protected bool WriteSPIRegister(uint addr, uint data)
		{
			byte[] bb = new byte[4];
			// The SPI write is issued as a control read with the data in the value field and the
			// index set to the low 8 address bits plus 0x100. For addr 0x28 and data 0x1234 this
			// gives value 0x1234 and index 0x128, and the 4 returned bytes are discarded.
			bool rv = m_Emb.USBAsync.USB.ControlRead(0x24,(int)(data) & 0xffff,(int)( addr) & 0xff | 0x100, 4, bb);
			return rv;
		}


		//////////
		// Read register
		///////////
		protected int ReadXilRegister(uint addr)
		{
			if (m_Emb.EmulationMode) return 0 ;
			// A device that is not ready reads as 0 and never reaches the failure path.
			if (!USBDevice.Instance.Ready) return 0;//For repeat calls to getDevice

			byte[] bb = new byte[2];
			bool rv  = m_Emb.USBAsync.USB.ControlRead(0x22, 0,(int)(addr), 2, bb);
			uint u = bb[0];
			u &= 0xff;
			uint v = bb[1];
			v &= 0xff;
			// The bytes are assembled low-first, so {0x34, 0x12} gives 0x1234.
			int w = (int)(ushort)(u | (v << 8));
			if (rv)
			{
				return w;
			}
			else
			{
				return -1;
			}
		}
 
		protected int ReadSPIRegister(uint addr)
		{
			if (m_Emb.EmulationMode) return 0;

			byte[] bb = new byte[4];
			// This differs from WriteSPIRegister only in having value 0 and no 0x100 bit in the
			// index.
			bool rv = m_Emb.USBAsync.USB.ControlRead(0x24,  0, (int)(addr) & 0xff, 4, bb);
			uint u = bb[0];
			u &= 0xff;
			uint v = bb[1];
			v &= 0xff;
			int w = (int)(ushort)(u | (v << 8));
			if (rv)
			{
				return w;
			}
			else
			{
				return -1;
			}
		}
		public void DumpReg()
		{
			if (HWDebugging.Trace.DumpSPIRegisters)
			{
				HWEnv.WriteLine("Begin Contents of Hardware Registers");
				HWEnv.WriteLine("addr, data");
				// The dump covers 0 to 0x3F, so it walks both the XIL range (0–31) and the SPI
				// range (32–63).
				for (uint j = 0; j < 0x40; j++)
				{
					HWEnv.WriteLine("0x{0:X}, 0x{1:X}", j, SpiRead(j), j);
				}
				HWEnv.WriteLine("End Contents of Hardware Registers");
			}
		}
	#endregion
        public IEMB Emb
        {
            get
            {
                return m_Emb;
            }
            set
            {
                m_Emb = (EmbUSB)value;
            }
        }
    }
}

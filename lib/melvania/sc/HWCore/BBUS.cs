/*
 * Carries register reads and writes over a bus using two registers of an MCBsp module: BBUSA takes
 * the address and command, and BBUSD carries the data. These transfers are exposed through the
 * IMCBSPHelper Spi* methods. A command sets register number, read/write flag and command bits in
 * BBUSA and syncs them, then forcing a value into BBUSD.XMT starts the transfer. The caller then
 * polls BUSY up to maxRetry times and takes the answer from BBUSD.RCV. UpdateStatus refreshes the
 * shared ready, tout and pe flags that each step checks; errorMessage keeps the last failure and
 * m_ok the outcome of the last Spi call. Several IMCBSPHelper members throw NotSupportedException.
 */
using System;

using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    public class BBUS : IMCBSPHelper
    {
        /// <summary>
        /// Accessible register numbers run from 0x20 to 0x40, both ends inclusive, as IsAccessible
        /// checks.
        /// </summary>
        private const uint MAXREG = 0x40;
        private const uint MINREG = 0x20;

        /// <summary>
        /// Registers are 16 bits wide; SpiRead applies MASK to keep the low 16 bits of a result.
        /// </summary>
        private const uint BITS = 16;
        private const uint MASK = 0xFFFF;

        private IMCBspModule m_BY;
        private MCBspRegistersBase m_Registers;


        /// <summary>
        /// Outcome of the last Spi* read or write; while it is true, errorMessage reads as empty.
        /// </summary>
        private bool m_ok = true;

        private string m_ErrorMessage = "";
        /// <summary>
        /// The getter returns "" while ok is true, so a message stored during a call that still
        /// ended in success stays hidden. The setter stores the message and traces it when BBUS
        /// tracing is on.
        /// </summary>
        public string errorMessage
        {
            get
            {
                if (ok) return "";
                return m_ErrorMessage;
            }
            set
            {
                m_ErrorMessage = value;
                if (HWDebugging.Trace.BBUStrace)
                    HWEnv.WriteLine("BBUS error: {0}", m_ErrorMessage);
            }
        }

        /// <summary>
        /// Number of BUSY polls after a command before giving up; the polls run back to back with
        /// no delay between them.
        /// </summary>
        private int maxRetry = 100;

        public BBUS(IMCBspModule BY)
        {
            m_BY = BY;
            m_Registers = m_BY.Registers;
        }
        public bool ok => m_ok;

        /// <summary>
        /// Filled by UpdateStatus and read by callers right after it: ready means BUSY is clear,
        /// tout and pe mirror the TOUT and PE bits.
        /// </summary>
        private bool ready, tout, pe;

        public uint maxReg => MAXREG;

        public uint minReg => MINREG;


        public bool IsAccessible(uint addr)
        {
            return (addr >= minReg) && (addr <= maxReg);
        }

        public uint registerSize => BITS;

        public uint registerMask => MASK;

        /// <summary>
        /// Reading through this indexer returns 0 for any address and writing throws; bus transfers
        /// go through the Spi* methods.
        /// </summary>
        public uint this[uint addr]
        {
            get
            {
                uint result=0;
                return result;
            }

            set
            {
                throw new NotSupportedException();
            }
        }


        public bool traced
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public string GetAddressName(uint addr)
        {
            throw new NotSupportedException();
        }

        public void SetAddressName(uint addr, string name)
        {
            throw new NotSupportedException();
        }

        private bool BBUSrdy()
        {
            UpdateStatus();
            return ready;
        }

        /// <summary>
        /// Reads BUSY, TOUT and PE into the flags. When an error bit is set it stores a message:
        /// "(parity timeout)" when both are set, "(timeout)" when only tout is set, "(parity )"
        /// when only pe is set.
        /// </summary>
        private void UpdateStatus()
        {
            ready = m_Registers.BBUSA.BUSY.HValue == 0;
            tout = m_Registers.BBUSA.TOUT.PValue == 1;
            pe = m_Registers.BBUSA.PE.PValue == 1;
            if (pe || tout)
            {
                string msg = "(" + ((pe) ? "parity " : "") + ((tout) ? "timeout" : "") + ")";
                errorMessage = msg;
            }
        }

        private bool BBUSerr()
        {
            UpdateStatus();
            return pe || tout;
        }

        /// <summary>
        /// Starts a write only when the channel is idle: it loads register number a, write flag 1
        /// and command 1 into BBUSA and syncs, then forces d into BBUSD.XMT as a 16-bit value. It
        /// returns without waiting; BBUSwriteReg does the polling.
        /// </summary>
        private bool BBUSwrite(uint a, uint d)
        {
            if (!BBUSrdy())
            {
                errorMessage = "BBUSwrite --*ERROR*-- communication channel not ready before operation";
                return false;
            }
            m_Registers.BBUSA.REGNUM_W.SValue = a;
            m_Registers.BBUSA.RWflag_W.SValue = 1;
            m_Registers.BBUSA.CMD_W.SValue = 1;
            // The address and flags are synced to BBUSA before the data write that activates the
            // bus.
            m_Registers.BBUSA.Sync();
            //activate BBUS
            m_Registers.BBUSD.XMT.ForcedValue = (ushort)d;
            // fill the FIFO
            if (HWDebugging.Trace.BBUStrace)
                HWEnv.WriteLine("BBUS write to addr={0:X} result={1:X}", a, d);
            return true;
        }

        /// <summary>
        /// Same sequence as BBUSwrite but with read flag 0; a forced 0 in XMT starts the read, and
        /// the answer is later taken from BBUSD.RCV.
        /// </summary>
        private bool BBUSread(uint a)
        {
            if (!BBUSrdy())
            {
                errorMessage = "BBUSread --*ERROR*-- communication channel not ready before operation";
                return false;
            }
            m_Registers.BBUSA.REGNUM_W.SValue = a;
            m_Registers.BBUSA.RWflag_W.SValue = 0;
            m_Registers.BBUSA.CMD_W.SValue = 1;
            m_Registers.BBUSA.Sync();
            //activate BBUS
            m_Registers.BBUSD.XMT.ForcedValue = 0;
            // fill the FIFO

            if (HWDebugging.Trace.BBUStrace)
                HWEnv.WriteLine("BBUS read from addr=0x{0:X} ", a);
            return true;
        }

        /// <summary>
        /// Returns the received word from BBUSD.RCV. With updateStatus false it relies on the flags
        /// from the caller's last poll. It returns 0 when not ready or when a fresh status read
        /// shows parity or timeout, so a 0 alone does not tell success from failure.
        /// </summary>
        private uint BBUSrsp(bool updateStatus)
        {
            if (updateStatus)
                UpdateStatus();
            if (!ready)
            {
                errorMessage = "BBUSrsp --*ERROR*-- communication channel not ready before operation";
                return 0;
            }
            uint x = m_Registers.BBUSD.RCV.HValue;
            if (BBUSerr())
            {
                errorMessage = "BBUSrsp --*ERROR*-- communication error";
                x = 0;
            }
            if (HWDebugging.Trace.BBUStrace)
                HWEnv.WriteLine("BBUS response 0x{0:X} ", x);
            return x;
        }

        /// <summary>
        /// Writes data, polls until BUSY clears or maxRetry polls pass, then verifies that RCV
        /// equals data. For example, writing 0x1234 and receiving 0x1230 returns false with
        /// "readback data mismatch"; a busy or error status after polling gives "communication
        /// error".
        /// </summary>
        private bool BBUSwriteReg(uint addr, uint data)
        {
            bool result = BBUSwrite(addr, data);
            if (!result)
                return result;

            // Waiting till data is arrived to low level device
            for (int i = maxRetry; ((i > 0) && (!BBUSrdy())); i--)
            {
                /* idle */
            }

            // Data is arrived

            if (ready && !pe && !tout)
            {
                // Verification
                uint value = BBUSrsp(false);
                // value comes from BBUSrsp(false), which reuses the flags from the last poll
                // instead of reading status again before taking RCV.
                if (value != data)
                {
                    result = false;
                    errorMessage = "readback data mismatch";
                }
            }
            else
            {
                result = false;
                errorMessage = "communication error";
            }
            return result;
        }
        /// <summary>
        /// Public read: issues the read command, polls BUSY up to maxRetry times, then takes RCV.
        /// If the command could not start, data is left untouched. If it fails later, data is set
        /// to 0.
        /// </summary>
        public bool BBUSreadReg(uint addr, ref uint data)
        {
            uint result = 0;

            bool command = BBUSread(addr);
            if (!command)
                return false;

            // Waiting till data is arrived  to low level device
            for (int i = maxRetry; ((i > 0) && (!BBUSrdy())); i--)
            {
                /* idle */
            }
            // data is filled in BBUSD.RCV
            if (ready && !pe && !tout)
            {
                result = BBUSrsp(false);
            }
            else
            {
                command = false;
                errorMessage = "communication error";
            }

            data = result;
            return command;
        }

        /// <summary>
        /// Group write: same BBUSA setup as BBUSwrite but with command 0. BBUSD.SendPacket then
        /// sends l bytes of p and its result is returned. No BUSY wait or readback follows.
        /// </summary>
        private bool SendPacket(uint a, byte[] p, uint l)
        {
            if (!BBUSrdy())
            {
                errorMessage = "SendPacket --*ERROR*-- communication channel not ready on operation start";
                return false;
            }
            m_Registers.BBUSA.REGNUM_W.SValue = a;
            m_Registers.BBUSA.RWflag_W.SValue = 1;
            m_Registers.BBUSA.CMD_W.SValue = 0;
            m_Registers.BBUSA.Sync();
            if (HWDebugging.Trace.BBUStrace)
                HWEnv.WriteLine("BBUS SenPacket to addr={0:X} len={1:X}", a, l);
            return m_Registers.BBUSD.SendPacket(p, l);
        }

        /// <summary>
        /// Same setup as SendPacket, but the bytes go through BBUSD.SendPacketSwap.
        /// </summary>
        private bool SendPacketSwap(uint a, byte[] p, uint l)
        {
            if (!BBUSrdy())
            {
                errorMessage = "SendPacketSwap --*ERROR*-- communication channel not ready on operation start";
                return false;
            }

            m_Registers.BBUSA.REGNUM_W.SValue = a;
            m_Registers.BBUSA.RWflag_W.SValue = 1;
            m_Registers.BBUSA.CMD_W.SValue = 0;
            m_Registers.BBUSA.Sync();
            if (HWDebugging.Trace.BBUStrace)
                HWEnv.WriteLine("BBUS SenPacketSwap to addr={0:X} len={1:X}", a, l);
            return m_Registers.BBUSD.SendPacketSwap(p, l);
        }

        // This is one-time operation, No Synchronization, Non thread safe

        public ushort SpiRead(uint addr)
        {
            // m_ok records the read outcome; the returned value is 0 on failure, so ok is what
            // tells a failed read from a register holding 0.
            uint result = 0;
            m_ok = BBUSreadReg(addr, ref result);
            return (ushort)(result & MASK);
        }
        public bool SpiWrite(uint addr, ushort data)
        {
            // data widens to uint, so the readback check compares against the 16-bit value
            // written.
            m_ok = BBUSwriteReg(addr, data);
            return m_ok;
        }

        /// <summary>
        /// Same as SpiWrite, with the result kept only in m_ok for a later check of ok or
        /// errorMessage.
        /// </summary>
        public void SpiWriteNoCheck(uint addr, ushort data)
        {
            m_ok = SpiWrite(addr, data);
        }
        /// <summary>
        /// The write already verifies by readback; the register is then read once more into
        /// _readback. _readback changes only when both steps succeed.
        /// </summary>
        public bool SpiWriteReadBack(uint addr, ushort data, ref ushort _readback)
        {
            m_ok = BBUSwriteReg(addr, data);
            if (!m_ok)
                return m_ok;
            uint RB = 0;
            m_ok = BBUSreadReg(addr, ref RB);
            if (m_ok)
            {
                _readback = (ushort)RB;
            }
            else
            {
                errorMessage = "communication error: BBUS Write/ReadBack failed";
            }
            return m_ok;
        }
        /// <summary>
        /// Both group writes return the packet result directly and leave m_ok as it was, so ok
        /// still reflects the previous Spi call.
        /// </summary>
        public bool SpiGroupWrite(uint addr, byte[] p, uint l)
        {
            return SendPacket(addr, p, l);
        }
        public bool SpiGroupWriteSwap(uint addr, byte[] p, uint l)
        {
            return SendPacketSwap(addr, p, l);
        }

        public void DumpReg()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Emb comes from the wrapped module; assigning it throws.
        /// </summary>
        public IEMB Emb
        {
            get
            {
                return m_BY.Emb;
            }
            set
            {
                throw new NotSupportedException();
            }
        }
    }
}

/*
 * Drives a UART through MCBSP registers: bytes are written into the transmit field, and received
 * bytes are taken from the data register whenever its VALID flag is set. A 9th bit marks the first
 * byte of a frame. WriteMarked raises it for byte 0 only, and ReadMarked skips incoming bytes
 * until one arrives with that bit set, then reads the rest in order. Every wait polls in 10 ms
 * steps through Sleep, which waits on eCancel, so a Cancel from another thread turns the next wait
 * into an exception. Timeouts, parity errors and lost marks also end in FatalError, which logs and
 * throws ApplicationException.
 */
using System;
using System.Threading;
using melvania.sc.HWCore;
using melvania.lib.Gen;
using melvania.lib.HWEnv;

namespace melvania.sc.Deflection
{

    public class DspTransport
    {
        protected MCBspRegistersBase xilregs;
        protected RegisterUARTXCSR csr;
        protected RegisterUARTXDAT dat;


        private bool fDetailedLog;
        /// <summary>
        /// Both timeouts count 10 ms polling steps, not milliseconds. The defaults therefore allow
        /// roughly 100 ms for a received byte and roughly 1 s for the transmitter to drain.
        /// </summary>
        public int ReceiveTimeOut = 10;
        public int XmitTimeOut = 100;

        /// <summary>
        /// Being an AutoResetEvent, one Set aborts a single wait and is then consumed; ResetCancel
        /// discards a Cancel that no wait has consumed yet.
        /// </summary>
        public AutoResetEvent eCancel = new AutoResetEvent(false);

        public DspTransport(IMCBspModule mc)
        {
            xilregs = mc.Registers;
            csr = xilregs.UARTXCSR;
            dat = xilregs.UARTXDAT;
            // Zeroes WDIV, BREAK, BIT9XMT and DIV so the first transmitted byte goes out unmarked.
            dat.WDIV.SValue = 0;
            dat.BREAK.SValue = 0;
            dat.BIT9XMT.SValue = 0;
            dat.DIV.SValue = 0;
        }
 
        public bool DetailedLog
        {
            get
            {
                return fDetailedLog;
            }
            set
            {
                fDetailedLog = value;
            }
        }

        // any specific Xilinx version-dependent check may be done here
        public bool XilVersionCheck() 
        {
            return true;
        }

        public void Cancel()
        {
            eCancel.Set();
        }
        public void ResetCancel()
        {
            eCancel.Reset();
        }

        public void Sleep(int ms)
        {
            // WaitOne returns true only if Cancel was signalled within the interval; otherwise
            // this is a plain ms delay.
            bool cancelled = eCancel.WaitOne(ms, false);
            if (cancelled)
                FatalError("UARTX operation cancelled");
        }


        public void Set9BitMode(bool f)
        {
            // The register bit is inverted: BIT9OFF is written 0 to enable 9-bit mode and 1 to
            // disable it.
            csr.BIT9OFF.ForcedValue = f ? (ushort)0 : (ushort) 1;
        }


        public void WaitXmitEmpty()
        {
            for (int i=0; i<XmitTimeOut; i++)
            {
                if (csr.EMPTY.HValue != 0)
                    return;
                Sleep(10);
            }
            FatalError("UARTX Wait Xmit timeout");
        }

        /////  Write

        public void WriteMarked(byte[] a)
        {
            int n = a.Length;
            if (n == 0)
                return;

            // BIT9XMT is 1 only while the first byte is written, so exactly that byte carries the
            // mark that FindMark on the receiving side looks for.
            dat.BIT9XMT.SValue = 1;
            dat.XMT.ForcedValue = a[0];
            dat.BIT9XMT.SValue = 0;

            for (int i = 1; i < n; i++)
                dat.XMT.ForcedValue = a[i];
        }

        public void WriteByte(byte x)
        {
            dat.XMT.ForcedValue = x;
        }

        public void Write(byte[] a)
        {
            Write(a, a.Length);
        }

        public void Write(byte[] a, int len)
        {
            // len may be shorter than the buffer, in which case only that prefix is sent; len 0
            // sends nothing.
            if (len < 0)
                throw new ArgumentOutOfRangeException("len", "Invalid length");
            if (len > a.Length)
                throw new ArgumentException("Insufficient buffer size");

            for (int i = 0; i < len; i++)
                dat.XMT.ForcedValue = a[i];
        }

        ///// Read

        public void SetDivider(int divider)
        {
            // Accepts 0 through 0x3FFF; for example 16383 is written, 16384 throws. DIV is written
            // while WDIV is 1, and both are returned to 0 afterwards.
            if (divider < 0 || divider >= 0x4000) // 14 bits
                throw new ArgumentOutOfRangeException("divider", divider, "divider out of 14 bits range");
            dat.WDIV.SValue = 1;
            dat.DIV.ForcedValue = (ushort) divider;
            dat.DIV.SValue = 0;
            dat.WDIV.SValue = 0;
        }

        public bool TryReadOnce()
        {
            // Each call refreshes dat; GetByte and the PARERR and BIT9RCV checks read dat without
            // refreshing again, so they use the values captured here.
            dat.Refresh();
            return dat.VALID.PValue == 1;
        }

        public bool ReadOnce()
        {
            // A timeout returns false instead of throwing, but a valid byte flagged with a parity
            // error throws.
            for (int i = 0; i < ReceiveTimeOut; i++)
            {
                if (TryReadOnce())
                {
                    if (dat.PARERR.PValue == 1)
                        FatalError("UARTX parity error");
                    return true;
                }
                Sleep(10);
            }
            return false;
        }


        public byte GetByte()
        {
            return (byte)dat.RCV.PValue;
        }


        public void ClearReceiver()
        {
            // Reads until VALID is clear, with i counting the bytes discarded. More than 100
            // pending bytes ends in FatalError.
            for (int i = 0; i < 100; i++)
            {
                if (!TryReadOnce())
                {
                    if (fDetailedLog)
                        Env.WriteLine("UARTX receiver buffer cleared ({0} bytes read)", i);
                    return;
                }
            }
            FatalError("UARTX: failed to clear receiver buffer");
        }


        protected void FatalError(string msg)
        {
            HWEnv.WriteLine(msg);
            throw new ApplicationException(msg);
        }

        protected bool FindMark()
        {
            // At most 16 bytes are examined. Returning true leaves the marked byte in dat, which
            // ReadMarked then stores as a[0].
            for (int i = 0; i < 16; i++)
            {
                if (!ReadOnce())
                    return false;
                if (dat.BIT9RCV.PValue == 1)       // Mark byte found
                    return true;
            }
            return false;
        }


        public void ReadMarked(byte[] a, int len)
        {
            if (len <= 0)
                throw new ArgumentOutOfRangeException("len", "Invalid read length");
            if (a.Length < len)
                throw new ArgumentException("Insufficient buffer length");

            if (!FindMark())
                FatalError("UARTX failed to find mark");

            a[0] = GetByte();      // asume it came from FindMark()

            // Every later byte must arrive within ReceiveTimeOut polls; a gap throws and leaves a
            // partly filled.
            for (int i = 1; i < len; i++)
            {
                if (ReadOnce())
                    a[i] = GetByte();
                else
                    FatalError("UARTX: unexpected end of data");
            }
        }

        public void ReadMarked(byte[] a)
        {
            ReadMarked(a, a.Length);
        }

        public byte[] ReadMarked(int len)
        {
            if (len <= 0)
                throw new ArgumentException("Invalid read length");

            // The buffer is sized exactly len, so ReadMarked(a) reads one frame of that length.
            byte[] a = new byte[len];
            ReadMarked(a);
            return a;
        }
    } // end of class
}

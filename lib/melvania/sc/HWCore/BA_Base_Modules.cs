/*
 * Drives a family of ADC modules: it writes sine and cosine convolution tables and a low-frequency
 * bit sequence into module registers, checks each transfer against a checksum the hardware
 * reports, and, for modules on the BBUS transport, reloads the FPGA image and searches for a
 * working ADC clock phase. BA_CX_Module holds the shared table and bit-sequence logic.
 * SetLowBitSeq and SetLowDivider only store the sequence; SendBitSeq pushes it later from Activate
 * or PrepareForScan. The BBUS variant caches m_PhaseFound until LoadXilImage clears it. PMRESULTS
 * ranks phase measurements: it sorts them by shift, merges duplicates, gives each good point its
 * distance to the nearest boundary, and picks the best one.
 */
using System;
using System.Diagnostics;

using melvania.lib.HWEnv;
using StrCnv = System.Convert;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// Base for modules that load convolution tables through register set 0 of the convolution
    /// block and keep a low-frequency bit sequence that is sent to BitDAT on activation or scan.
    /// </summary>
    public abstract class BA_CX_Module : LVDSModule, IADC_BRA // BA83/85/87 BA86 etc
	{
        // BitSeq Length
        protected int m_BitSeqLength;
        // BitSeq
        protected byte[] m_BitSeq;

        protected BA_CX_Module(IMCBspModule m, BAVersion _ver, string _name) :
            base(m, _ver, _name)
        {

        }

        public BA83_CX_MAINCSR GetMainCSR()
        {
            // A direct cast, so it throws InvalidCastException if MAINCSR is not a
            // BA83_CX_MAINCSR.
            return (BA83_CX_MAINCSR) _RegistersCommon.MAINCSR;
        }
        // --------------------------------------------------
        public override bool InitConvolutionNodes()
		{
			bool rv = true;
            bool nodesFound = false;
            // Scans four node slots and skips empty ones. A failed node makes the result false but
            // does not stop the later nodes from being initialised.
            for (int i = 0; i < 4; i++)
			{
				ConvolutionNode node = m_ConvolutionNodes[i];
                if (null != node)
                {
                    nodesFound = true;
                    // InitNode is called before the && so that short-circuiting never skips a node
                    // after an earlier failure.
                    bool r = InitNode(i);
                    rv = rv && r;
                }
			}
            if (!nodesFound)
            {
                HWEnv.WriteLine("*** WARNING*** Empty ConvolutionNodes Array");
            }

			// release convolution registers
			Convolution.SENDCSR.SNDCSRENB.SetOn(); // if initiated from SENDCSR
			// LoadConvolutionTable forces CNVCSR[0] enable to 0 before each send, so it is
			// switched back on here only after all nodes have been written.
			Convolution.CNVCSR[0].CNVCSRENB.SetOn();
			return rv;
		}
        public override bool InitNode(int i)
        {
            ConvolutionNode node = m_ConvolutionNodes[i];
            // When table tracing is off, the current trace state is pushed and SPI/EMB tracing is
            // silenced for the load. PopTrace at the end restores it on every path, because
            // exceptions from the load are caught.
            bool NoTrace = false;
            if (!HWDebugging.Trace.TraceConvolutionTable)
            {
                HWDebugging.PushTrace();
                NoTrace = true;
                HWDebugging.Trace.SPItrace = false;
                HWDebugging.Trace.EMBtrace = false;
            }

            bool rv = false;
            // Two load attempts. An exception counts as a failed attempt, and each failure logs
            // its attempt index (0 or 1).
            for (int i2 = 0; i2 < 2; i2++)
            {
                try
                {
                    rv = LoadConvolutionTable(node);
                }
                catch
                {
                    rv = false;
                }
                if (rv)
                    break;

                HWEnv.WriteErrorLine("LoadConvolutionTable failed attempt{0}", i2);
            }
            // Readback verification runs only after a successful load and only when the trace flag
            // asks for it. A verify failure makes the node fail even though the load passed.
            if (rv && HWDebugging.Trace.VerifyConvolutionTable)
                rv = VerifyConvolutionTable(node);

            if (NoTrace)
                HWDebugging.PopTrace();

            return rv;
        }

        protected override void ResetNode(int i)
        {
            // Disables register set 0, clears its unit ID and table length, then writes the
            // disable again.
            BA_CX_ConvolutionRegisters c = _RegistersConvolution as BA_CX_ConvolutionRegisters;
            c.CNVCSR[0].CNVCSRENB.SetOff();

            c.CNVID[0].CNVID.SValue = 0x0;
            c.CNVCSR[0].CNVCSRLEN.SValue = 0;

            c.CNVCSR[0].CNVCSRENB.SetOff();
        }

        public BA_CX_ConvolutionRegisters Convolution
        {
            get
            {
                return (BA_CX_ConvolutionRegisters)_RegistersConvolution;
            }
        }
        public BA_CX_CommonRegisters Common
        {
            get
            {
                return (BA_CX_CommonRegisters)_RegistersCommon;
            }
        }
        // ---------------------------------------------------------------------------
        public override bool LoadConvolutionTable(ConvolutionNode _c)
        {
            // Writes the SIN table and then the COS table through CNVCSR[0]/CNVDATA[0]. Each
            // 16-bit sample is packed high byte first into a buffer padded to a multiple of 4
            // bytes. The method returns true only if the 8-bit checksum read back matches for both
            // halves.
            int windowLenght = (int)_c.WindowLength;
            // Valid unit numbers are 0..cMaxNode inclusive; anything else throws before any
            // register is touched.
            if (_c.m_CNVID < 0 || _c.m_CNVID > cMaxNode)
                throw new ArgumentOutOfRangeException("NodeNumber", _c.m_CNVID, "Convolution unit number out of range");

            // A node already marked loaded is skipped. m_loaded becomes true only when both
            // checksums matched, so a failed node is rewritten on the next call.
            if (_c.m_loaded)
            {
                return true;
            }

            // The logged ID is the unit number plus 0x80. That value appears only in log text.
            HWEnv.WriteLine("Writing convolution table to unit {0}(ID={1:X}) of length {2}. NPeriod={3}",
                            _c.m_CNVID, _c.m_CNVID + 0x80, windowLenght, _c.NPeriods);

            RegisterCNVCSR_BA_CX cnvReg = Convolution.CNVCSR[0];

            //! prepare buffer
            cnvReg.CNVCSRLEN.SValue = (uint)(windowLenght - 1);
            // The integer division rounds up to whole 4-byte words. Example: window 3 gives 6
            // bytes, (6+3)/4 = 2, so size is 8 and 2 zero bytes are left as padding.
            int size = windowLenght * 2;
            size = ((int)Math.Truncate((double)((size + 3) / 4))) * 4;
            byte[] buffer = new byte[size];
            System.Array.Clear(buffer, 0, buffer.Length);
            int checksum = 0;

            int index = 0;
            for (int i = 0; i < windowLenght; i++)
            {
                int byteOffset = 2 * i;
                uint d1 = (uint)i;
                int lowByte = _c.Sin[d1] & 0xFF;
                int highByte = (_c.Sin[d1] >> 8) & 0xFF;
                // The checksum adds the inverted XOR of each sample's two bytes, modulo 256.
                // Example: sample 0x1234 gives 0x34^0x12 = 0x26, inverted to 0xD9 (217).
                checksum += (~((lowByte ^ highByte))) & 255;
                checksum &= 255;
                buffer[byteOffset + 1] = (byte)lowByte;
                buffer[byteOffset] = (byte)highByte;
            }
            // An odd window leaves one padding word of zeros in the buffer. ~(0^0)&255 is 255, so
            // that word's contribution is added here to match what the hardware sums.
            if ((windowLenght % 2) != 0)
            {
                checksum += 255;
                checksum &= 255;
            }

            // The table selector is 2*unit for SIN and 2*unit+1 for COS. For example, unit 1 uses
            // tables 2 and 3.
            cnvReg.CNVCSRTABLE.SValue = _c.m_CNVID * 2;
            cnvReg.CNVCSRENB.ForcedValue = 0; // Disable convolution

            HWEnv.WriteLine("Writing SIN part of convolution table to unit {0}(ID={1:X}) of length {2}. NPeriod={3}",
                            _c.m_CNVID, 0x80 + _c.m_CNVID, size, _c.NPeriods);

            // Digital boards of type BY7XModuleBase get the byte-swapped send; all others get the
            // plain send.
            if(this.Digital is BY7XModuleBase)
                Convolution.CNVDATA[0].SendPacketSwap(buffer, (uint)size);
            else
                Convolution.CNVDATA[0].SendPacket(buffer, (uint)size);

            // The hardware checksum is read from CNVID[0].CSM, and only its low 8 bits are
            // compared.
            int t = (int)Convolution.CNVID[0].CSM.HValue;
            t &= 0xFF;
            bool f = (t == checksum);
            // A SIN failure is recorded but does not stop the COS write. The final result ANDs
            // both checks.
            _c.m_loaded = f;
            if (!f)
            {
                HWEnv.WriteLine("SIN Convolution Table write failed: checksum error. Expected {0} received {1}", checksum, t);
            }

            // then COS part
            checksum = 0;
            // The buffer is reused for COS and cleared so that the padding bytes are zero again.
            System.Array.Clear(buffer, 0, buffer.Length);
            for (int i = 0; i < windowLenght; i++)
            {
                int byteOffset = 2 * i;
                uint d2 = (uint)i;
                int lowByte = _c.Cos[d2] & 0xFF;
                int highByte = (_c.Cos[d2] >> 8) & 0xFF;
                checksum += (~((lowByte ^ highByte))) & 0xFF;
                checksum &= 0xFF;
                buffer[byteOffset + 1] = (byte)lowByte;
                buffer[byteOffset] = (byte)highByte;
            }
            if ((windowLenght % 2) != 0)
            {
                checksum += 255;
                checksum &= 255;
            }

            // LENGTH is written again before selecting the COS table, with the same window-1 value
            // as for SIN.
            cnvReg.CNVCSRLEN.SValue = (uint)(windowLenght - 1);

            cnvReg.CNVCSRTABLE.SValue = _c.m_CNVID * 2 + 1;
            cnvReg.CNVCSRENB.ForcedValue = 0; // Disable convolution

            HWEnv.WriteLine("Writing COS part of convolution table to unit {0}(ID={1:X}) of length {2}. NPeriod={3}",
                            _c.m_CNVID, 0x80 + _c.m_CNVID, size, _c.NPeriods);

            if (this.Digital is BY7XModuleBase)
                Convolution.CNVDATA[0].SendPacketSwap(buffer, (uint)size);
            else
                Convolution.CNVDATA[0].SendPacket(buffer, (uint)size);

            t = (int)Convolution.CNVID[0].CSM.HValue;
            t &= 0xFF;
            f = (t == checksum) && f;
            _c.m_loaded = f;
            if (!f)
            {
                HWEnv.WriteLine("COS Convolution Table write failed: checksum error");
            }
            return f;
        }
        // ---------------------------------------------
        public int GetLowDivider()
        {
            // LENGTH holds the bit count minus one. A disabled sequence (LENGTH 0) therefore reads
            // back as 1.
            return (int)Common.BitCSR.LENGTH.SValue + 1;
        }
        public void SetLowDivider(int n)
        {
            // Divisors of 1 or less disable the low-frequency output instead of building a
            // sequence.
            if (n <= 1)
            {
                DisableLowFreq();
                return;
            }
            // Builds an n-bit square wave whose first n/2 bits are 1 and the rest 0, LSB-first.
            // Example: n=10 gives 2 bytes, bits 0..4 set, so bte = {0x1F, 0x00}. For odd n=5, bits
            // 0..1 are set and three zero bits follow.
            int m = (n + 7) / 8;
            byte[] bte = new byte[m];
            for (int i = 0; i < m; i++)
            {
                bte[i] = 0x0;
            }
            int n2 = n / 2;
            for (int i2 = 0; i2 < n2; i2++)
            {
                bte[i2 / 8] |= (byte)(1 << (i2 % 8));
            }
            // This only stores the sequence; hardware receives it at the next Activate or
            // PrepareForScan.
            SetLowBitSeq(n,bte);
        }

        // n - Number of bits in BitSeq_ array
        private bool SendBitSeq1(int n, byte[] seq)
		{
			// A length of 1 or less, or no array, writes the disabled state and counts as a
			// success, so SendBitSeq does not retry it.
			if( n<=1 || seq == null)
			{
				Common.BitCSR.LENGTH.SValue = 0;
				Common.BitCSR.ENABLE.ForcedValue = 0;
				return true;
			}

			bool rv = true;

			// The array must hold at least n bits. The exception is not caught by SendBitSeq, so
			// it reaches the caller.
			if(8*seq.Length<n)
			{
				throw new ArgumentException("Invalid bit sequence data array");
			}

			// LENGTH and ENABLE are written before the data packet is sent.
			Common.BitCSR.LENGTH.SValue = (uint)(n-1);
			Common.BitCSR.ENABLE.ForcedValue = 0x1;

			// Pads the sequence to whole 32-bit words. Example: n=40 gives (40+31)/32 = 2 words,
			// so m = 8 bytes; (40+7)/8 = 5 bytes are copied and 3 stay zero.
			int m = (n + 31)/32;
			m = 4*m;
			byte[] bte = new byte[m];
			System.Array.Clear(bte, 0, bte.Length);

			System.Buffer.BlockCopy(seq,0,bte,0,((n+7)/8));

			// The expected checksum is the sum of the padded buffer read as little-endian 16-bit
			// words, modulo 65536. Example: bytes 0x1F,0x00 count as 0x001F.
			int chkSum = 0;
			int lm = m;
			int lm2 = lm/2;
			for ( int i = 0; i < lm2; i++ )
			{
				int d = bte[2*i];
				d &= 0xFF;
				int s = 0;
				if ( 2*i+1 < lm )
				{
					s = bte[2*i+1];
				}
				s &= 0xFF;
				int w = d | (s << 8);
				chkSum = chkSum + w;
			}
			chkSum &= 0xFFFF;
			
			// The hardware checksum accumulator is cleared before the packet so that R reflects
			// only this transfer.
			Common.BitCSM.W.ForcedValue = 0;
            // The swap choice here is the reverse of LoadConvolutionTable: BY7XModuleBase boards
            // get the plain send, all others the swapped one.
            if (this.Digital is BY7XModuleBase)
                rv = rv && Common.BitDAT.SendPacket(bte,(uint)m);
            else
                rv = rv && Common.BitDAT.SendPacketSwap(bte, (uint)m);

            int t = (int)Common.BitCSM.R.HValue;
			// In EmulationMode the checksum comparison is ignored and only the send result counts.
			if( chkSum != t && !EmulationMode)
			{
				rv = false;
			}
			return rv;
		}
		
		// ---------------------------------------------
		protected bool SendBitSeq(int n, byte[] seq)
		{
			// Up to 8 attempts. Each failure is logged with the tries left, from 8 down to 1, and
			// a final message follows if all fail. Exceptions are not caught.
			int tryCnt = 8;
			bool rv = false;
			while(tryCnt>0 && !rv)
			{
				rv = SendBitSeq1(n,seq);
				if(!rv)
				{
					HWEnv.WriteLine("BA83_C4-*WARNING*-error loading Bit Sequence. tryCnt={0}",tryCnt);
				}
				--tryCnt;
			}
			if(!rv)
			{
				HWEnv.WriteLine("BA83_C4-*FATAL*-failed to load Bit Sequence");
			}
			return rv;
		}
        // ---------------------------------------------
        public virtual void SetLowBitSeq(int n, byte[] seq)
		{
            // Clearing with n of 1 or less, or a null array, resets the stored fields and the
            // registers through DisableLowFreq.
            if (n <= 1 || seq == null)
            {
				m_BitSeqLength = 0;
				m_BitSeq = null;
				DisableLowFreq();
				return;
			}
			if(8*seq.Length < n)
			{
				throw new ArgumentException("Invalid bit sequence data array");
			}
			m_BitSeqLength = n;
			// The caller's array reference is kept, so changes made to it before the next
			// SendBitSeq are what gets sent.
			m_BitSeq = seq;
			// Registers are set now; the bit data itself goes out only through SendBitSeq.
			Common.BitCSR.LENGTH.SValue = (uint)n-1;
			Common.BitCSR.ENABLE.SetOn();
		}
		// ---------------------------------------------
		public void DisableLowFreq()
		{
			// Clearing the stored fields makes later SendBitSeq calls take the disabled path.
			Common.BitCSR.ENABLE.SetOff();
			Common.BitCSR.LENGTH.SValue = 0x0;
			m_BitSeqLength = 0;
			m_BitSeq = null;
		}
        // ---------------------------------------------
        public override double GetADCovf(int n)
        {
            // Out-of-range indexes at or above Length and missing counters both report 0. A
            // negative n still indexes the array and throws.
            if(n >= Common.ADCovf.Length)
                return 0;
            if (Common.ADCovf[n] == null)
                return 0;

            int cnt = (int)Common.ADCovf[n].CNT.HValue;
            // The overflow count is reported as a percentage of 65536. Example: 32768 counts give
            // 50.0.
            double p = 100.0 * cnt / 65536.0;
            return p;
        }
		// ---------------------------------------------
		public override TimeStamp PrepareForScan()
		{
            // The base preparation runs first. Outside emulation, the stored bit sequence is
            // resent and LVDS is enabled on the digital ADCCMD register.
            base.PrepareForScan();

			if(EmulationMode)
				return TimeStamp.Zero;
			SendBitSeq(m_BitSeqLength,m_BitSeq);
			Digital.Registers.ADCCMD.LVDSEnable.ForcedValue = 1;
			return TimeStamp.Zero;
		}
    }
	// ------------------------------------------

	public abstract class BA83_CX_Module : BA_CX_Module  // BA83
	{
        public BA83_CX_Module(IMCBspModule m, BAVersion _ver, string _name) :
            base(m,_ver,_name)
		{

		}
        public override void Activate()
        {
            // In emulation nothing is touched. Otherwise, after the base activation, the module is
            // configured, reset, the external output is pulsed 0 then 1, and the stored bit
            // sequence is sent.
            if (EmulationMode)
                return;
            base.Activate();

            GetMainCSR().CSL.SValue = 0x0;
            GetMainCSR().CHNLRANGE.SValue = 0xF;

            GetMainCSR().RESET.SValue = 0x1;

            Digital.Registers.ISOCSR.ExternalOutputEnable.ForcedValue = 0;
            Digital.Registers.ISOCSR.ExternalOutputEnable.ForcedValue = 1;

            SendBitSeq(m_BitSeqLength, m_BitSeq);
        }

		protected override void CreateConvolutionRegisters()
		{
			// Register set for the convolution block; LoadConvolutionTable and
			// VerifyConvolutionTable use only index 0 of its CNVCSR, CNVID and CNVDATA arrays.
			_RegistersConvolution = new BA_CX_ConvolutionRegisters(this,"BA_CX_ConvolutionRegisters",4);
		}
        protected override void CreateCommonRegisters()
        {
            _RegistersCommon = new BA_CX_CommonRegisters(this, "BA_CX_CommonRegisters");
        }
        public override bool VerifyConvolutionTable(ConvolutionNode _c)
        {
            // Reads both tables back by selecting them the same way LoadConvolutionTable does.
            // Each read of CNVDATA[0].HValue is compared with the next entry, for _c.Length
            // entries per table. Every mismatch is logged rather than stopping at the first one.
            int windowLenght = (int)_c.WindowLength;
            if (_c.m_CNVID < 0 || _c.m_CNVID > cMaxNode)
                throw new ArgumentOutOfRangeException("NodeNumber", _c.m_CNVID, "Convolution unit number out of range");

            HWEnv.WriteLine("Reading convolution table from unit {0}(ID={1:X}) of length {2}. NPeriod={3}",
                            _c.m_CNVID, 0x80 + _c.m_CNVID, windowLenght, _c.NPeriods);

            RegisterCNVCSR_BA_CX cnvReg = Convolution.CNVCSR[0];

            int size = windowLenght * 2;
            size = ((int)Math.Truncate((double)((size + 3) / 4))) * 4;

            ushort uis1;
            ushort uis2;
            bool result = true;

            //! SIN Table
            cnvReg.CNVCSRLEN.SValue = (uint)(windowLenght - 1);
            // SIN table selector, 2*unit, matching the load order.
            cnvReg.CNVCSRTABLE.SValue = _c.m_CNVID * 2;
            cnvReg.CNVCSRENB.ForcedValue = 0; // Disable convolution

            for (uint c = 0; c < _c.Length; c++)
            {
                uis1 = (ushort)Convolution.CNVDATA[0].HValue;
                uis2 = _c.Sin[c];
                if (uis1 != uis2)
                {
                    result = false;
                    HWEnv.WriteLine(" Convolution table (SIN) readback ERROR at {0} expected {1:X4} received {2:X4}", c, uis2, uis1);
                }
            }
            cnvReg.CNVCSRLEN.SValue = (uint)(windowLenght - 1);
            // COS table selector, 2*unit+1.
            cnvReg.CNVCSRTABLE.SValue = _c.m_CNVID * 2 + 1;
            cnvReg.CNVCSRENB.ForcedValue = 0; // Disable convolution

            //! COS Table
            for (uint c = 0; c < _c.Length; c++)
            {
                uis1 = (ushort)Convolution.CNVDATA[0].HValue;
                uis2 = _c.Cos[c];
                if (uis1 != uis2)
                {
                    result = false;
                    HWEnv.WriteLine(" Convolution table (COS) readback ERROR at {0} expected {1:X4} received {2:X4}", c, uis2, uis1);
                }
            }

            if (!result)
            {
                HWEnv.WriteLine("Convolution Readback failed");
            }
            return result;
        }

        public override string GetDumpModeMicrocodeName()
        {
            return "BA83_D0_v020_013.xil"; // Temporary solution
        }
    }
	// -----------------
	public class BA83_C5_Module : BA83_CX_Module  // BA83_C5
	{
        /// <summary>
        /// The public constructor supplies the fixed module name "Module_BA83_C5".
        /// </summary>
        public BA83_C5_Module (IMCBspModule m, BAVersion _ver) :
            this(m, _ver, "Module_BA83_C5")
		{
		}

        protected BA83_C5_Module(IMCBspModule m, BAVersion _ver, string _name) :
            base(m, _ver, _name)
        {

        }
		protected override void GetMicrocode()
		{
			BAVersion v = this.m_BoardVer;
            // Loads the named image through CommunicationModuleHelper.ReadCodeResource into
            // XilConv.
            XilConv = CommunicationModuleHelper.ReadCodeResource("BA83_C5_v036_009.xil");
        }
	}
    // -------------------------------------
    public abstract class BA_BBUS_Module : BA_CX_Module
    {
        /// <summary>
        /// Bounds both the image download retries in LoadXilImage and the activation attempts in
        /// Activate.
        /// </summary>
        private const int MaxPhaseAttempts = 0x8;
        /// <summary>
        /// Set through the write-only FbDownloadEnable property. Without it LoadXilImage always
        /// returns false.
        /// </summary>
        protected IBA87Download fbDownloadEnable;
        protected IMCBSPHelper RegistersBBUS;
        /// <summary>
        /// Caches a successful ADC phase search. It is cleared by LoadXilImage and by any exception
        /// during an Activate attempt.
        /// </summary>
        private bool m_PhaseFound ;

        public IBA87Download FbDownloadEnable
        {
            set
            {
                fbDownloadEnable = value;
            }
        }

        protected BA_BBUS_Module(IMCBspModule m, BAVersion _ver, string _name) :
            base(m, _ver, _name)
        {
        }
        public override IMCBSPHelper InitRegistersTransport()
        {
            // The BBUS transport is created on first use and reused afterwards.
            if (RegistersBBUS == null)
            {
                RegistersBBUS = new BBUS(Digital);
            }
            return RegistersBBUS;
        }

        public BA8X_Base_CommonRegisters CommonRegisters
        {
            get
            {
                // Direct cast; Activate and FindADCphase read adc_chips[0..1] and dnareg through
                // it.
                return (BA8X_Base_CommonRegisters)_RegistersCommon;
            }
        }
        protected override void CreateDumpRegisters()
        {
            _RegistersDump = new ADCDumpRegisters(this, "BA87_DumpRegisters");
            _RegistersDump.ListAll(32);
        }

        protected override void CreateConvolutionRegisters()
        {
            _RegistersConvolution = new BA_CX_ConvolutionRegisters(this, "BA87_C5_ConvolutionRegisters", 4);
            _RegistersConvolution.ListAll(32);
        }


        public override bool LoadXilImage(bool force)
        {
            // When CheckLoadXilImage fails, the method returns at once and leaves the phase and
            // calibration flags unchanged.
            bool rv = CheckLoadXilImage();
            if (!rv)
                return false;
            if (fbDownloadEnable != null)
            {
                // The image load is repeated up to 8 times, each time re-enabling the download
                // first, until a load does not throw. The method returns false if every try failed.
                rv = false;
                for (int i = 0; i < MaxPhaseAttempts; ++i)
                {
                    try
                    {
                        fbDownloadEnable.EnableBA87Download();
                        base.LoadXilImage(true);
                    }
                    catch (Exception e)
                    {
                        HWEnv.WriteLine("Exception in {0}.LoadXilImage() : {1}", GetType(), e);
                        continue;
                    }
                    rv = true;
                    break;
                }

            }
            else
            {
                HWEnv.WriteLine("Can't load Xil image: download enabler absent");
                rv = false;
            }
            // Reached after both success and failure. A fresh image invalidates the phase and LVDS
            // calibration, so the next Activate searches again.
            m_PhaseFound = false;
            LVDSCalibrated = false;

            return rv;
        }
        private bool FindADCphase()
        {
            // A cached success skips the search entirely, including the chip preparation steps.
            if (m_PhaseFound)
            {
                // phase was found before and it is supposed that nothing has changed
                return true;
            }

            bool rv = true;
            ADCPHASE phase = new ADCPHASE(this);
            m_PhaseFound = false;
            // Both ADC chips must enter phase-search mode. Because of &&, chip 1 is not prepared
            // if chip 0 fails.
            rv = rv && CommonRegisters.adc_chips[0].ADCphasePrep1();
            rv = rv && CommonRegisters.adc_chips[1].ADCphasePrep1();
            if (rv)
            {
                // A null best shift from the phase search counts as failure.
                DCM_PSHIFT res = phase.FindTheBest();
                if (res == null)
                    rv = false;
            }
            if (rv)
            {
                // Only after a phase is found are both chips returned to working mode.
                rv = rv && CommonRegisters.adc_chips[0].ADCworkPrep1();
                rv = rv && CommonRegisters.adc_chips[1].ADCworkPrep1();
            }
            m_PhaseFound = rv;
            return rv;
        }

        public override TimeStamp PrepareForScan()
        {
            // The base sends the bit sequence and enables LVDS, then the external output is pulsed
            // to restart the clock.
            base.PrepareForScan();
            ResetClock();
            return TimeStamp.Zero;
        }

        public void ResetClock()
        {
            HWEnv.WriteLine("ResetClock");
            // Writes 0 then 1, a falling then rising edge on the external output enable. StopClock
            // writes only the 0.
            Digital.Registers.ISOCSR.ExternalOutputEnable.ForcedValue = 0;
            Digital.Registers.ISOCSR.ExternalOutputEnable.ForcedValue = 1;
        }
        public void StopClock()
        {
            HWEnv.WriteLine("StopClock");
            Digital.Registers.ISOCSR.ExternalOutputEnable.ForcedValue = 0;
        }
        public override void Activate()
        {
            if (EmulationMode)
                return;
            // With a cached phase, a failed image check aborts activation silently instead of
            // retrying.
            if (m_PhaseFound)
            {
                if (!CheckLoadXilImage())
                {
                    return;
                }
            }

            int attempt = 0;
            // Each attempt resets, runs the base activation, logs the chip serial number, pulses
            // RESET, and searches the phase. FindADCphase returns at once if the phase is cached.
            for (attempt = 0; attempt < MaxPhaseAttempts; ++attempt)
            {
                HWEnv.WriteLine(string.Format(" Activating ADC attempt{0}", attempt));
                GetMainCSR().RESET.SValue = 0x01;
                base.Activate();

                try
                {
                    HWEnv.WriteLine(string.Format(" XILINX chip serial number: 0x{0:X16}", CommonRegisters.dnareg.ReadSN()));
                    GetMainCSR().RESET.ForcedValue = 0x01;
                    GetMainCSR().RESET.ForcedValue = 0x00;
                    if (FindADCphase())
                        break;
                }
                catch (Exception e)
                {
                    // Any exception discards the cached phase. McBspException is logged briefly;
                    // other exceptions are logged with their text.
                    m_PhaseFound = false;
                    if (e is McBspException)
                    {
                        HWEnv.WriteErrorLine("*** WARNING - McBspException in FindADCphase");
                    }
                    else
                    {
                        HWEnv.WriteErrorLine("*** WARNING - unexpected exception in FindADCphase {0}", e.ToString());
                    }
                }

                if (m_PhaseFound)
                    break;

                HWEnv.WriteErrorLine("*** WARNING - Phase not Found - repeat attempt");
                // After a failed attempt the registers are reset, and the image state is set to
                // None so the image is reloaded on the next attempt.
                ResetRegisters();
                xilState = LVDSModule.ImageState.None; //! force the XILINX to be reloaded next time
            }

            // Throws ApplicationException when no attempt found a phase; the bit sequence is then
            // never sent.
            if (!m_PhaseFound)
                throw new ApplicationException(string.Format("Failed to find ADC phase after {0} attempts", attempt + 1));

            // attempt is the index of the successful try, so it equals the number of failed tries
            // before it.
            if (attempt != 0)
                HWEnv.ErrorLog.WriteLine("*** WARNING - DCM Phase found after {0} attempts", attempt);

            Digital.Registers.ISOCSR.ExternalOutputEnable.ForcedValue = 0;
            Digital.Registers.ISOCSR.ExternalOutputEnable.ForcedValue = 1;

            SendBitSeq(m_BitSeqLength, m_BitSeq);
        }

        public override bool VerifyConvolutionTable(ConvolutionNode _c)
        {
            // These modules perform no readback, so InitNode's optional verification always
            // passes.
            return true;
        }
    }

    public abstract class BA87_CX_Module : BA_BBUS_Module
    {
        protected BA87_CX_Module(IMCBspModule m, BAVersion _ver, string _name) :
            base(m, _ver, _name)
        {
        }

        protected override void CreateCommonRegisters()
        {
            // Supplies the BA87_CX common register set that the Common and CommonRegisters
            // properties cast.
            _RegistersCommon = new BA87_CX_CommonRegisters(this, "BA87_CX_CommonRegisters");
            _RegistersCommon.ListAll(32);
        }
    }

    /// <summary>
    /// Four per-channel error counters for one phase point. Indexes outside 0..3 throw. total sums
    /// all four.
    /// </summary>
    public class ADCphaseErrCnt
    {
        protected int[] m_errcnt;

        public ADCphaseErrCnt()
        {
            m_errcnt = new int[4];
        }

        public int this[int n]
        {
            get
            {
                return m_errcnt[n];
            }
            set
            {
                m_errcnt[n] = value;
            }
        }

        public int total
        {
            get
            {
                int rv = 0;
                for (int i = 0; i < m_errcnt.Length; i++)
                {
                    rv += m_errcnt[i];
                }
                return rv;
            }
        }
    }

    /// <summary>
    /// One measured phase point: its shift, error counts and saturation flag, plus the quality
    /// fields that PMRESULTS.AssignQuality fills in.
    /// </summary>
    public class PMRESULT
    {
        public ADCphaseErrCnt errcnt;
        /// <summary>
        /// Distance in shiftS to the nearest boundary within the same shiftI group. It is set only
        /// for good points.
        /// </summary>
        public int dist;    // global dist
        public int errcntX; // used internally by PMRESULTS
        public bool saturation;
        public DCM_PSHIFT pshift;

        public PMRESULT(DCM_PSHIFT _pshift)
        {
            pshift = _pshift;
            errcnt = new ADCphaseErrCnt();
            dist = 0;
            errcntX = 0;
            saturation = false;
        }

        /// <summary>
        /// Orders points by shiftI, then shiftS. The result is negative when this point comes first
        /// and 0 for the same shift.
        /// </summary>
        public int CompareP(PMRESULT r)
        {
            int rv=0;
            if (pshift.shiftI != r.pshift.shiftI)
            {
                rv = this.pshift.shiftI - r.pshift.shiftI;
            }
            else
            {
                rv = this.pshift.shiftS - r.pshift.shiftS;
            }
            return rv;
        }
        /// <summary>
        /// Positive when this point is better: fewer total errors first, then larger dist, then
        /// smaller errcntX. Example: equal totals with dist 5 versus 2 gives +3.
        /// </summary>
        public int CompareQ(PMRESULT r)
        {
            int rv=0;
            if (this.errcnt.total != r.errcnt.total)
            {
                rv = r.errcnt.total - this.errcnt.total;
            }
            else if (this.dist != r.dist)
            {
                rv = this.dist - r.dist;
            }
            else if (this.errcntX != r.errcntX)
            {
                rv = r.errcntX - this.errcntX;
            }
            return rv;
        }
    }

    public class PMRESULTS
    {
        /// <summary>
        /// A point with a total error count above 2, or with saturation set, counts as bad.
        /// </summary>
        public const int ErrThreshold = 2;

        private const int maxLength = 2048;
        private PMRESULT[] m_measured;
        private int m_length;

        public PMRESULTS()
        {
            m_measured = new PMRESULT[maxLength];
        }

        public bool StoreMeasurement(ADCphaseErrCnt errcnt, bool saturation, DCM_PSHIFT phase)
        {
            // Accepts entries only while m_length is below maxLength-1, so at most 2047 are
            // stored. Further calls return false.
            bool rv = (m_length < (maxLength - 1));
            if (rv)
            {
                m_measured[m_length] = new PMRESULT(phase);
                // The caller's counter object is stored, not copied, so RemoveDuplicates can raise
                // its counts.
                m_measured[m_length].errcnt = errcnt;
                m_measured[m_length].saturation = saturation;
                m_length++;
            }
            return rv;
        }

        public void ProcessMeasurements()
        {
            // The order matters. Duplicates are found only as neighbours after sorting, and
            // AssignQuality walks sorted shiftI runs.
            Sort();
            RemoveDuplicates();
            AssignQuality();
        }
        public DCM_PSHIFT FindTheBest()
        {
            // Returns null when nothing was stored. It ranks whatever dist values are present, so
            // ProcessMeasurements must run first for them to be set.
            DCM_PSHIFT rv = null;

            if (m_length > 0)
            {
                int n = FindBestQuality();
                rv = m_measured[n].pshift;
            }

            return rv;
        }

        public void PrintMeasurements()
        {
            HWEnv.WriteLine("N :I:phase:S:err");
            for (int i = 0; i < m_length; i++)
            {
                PMRESULT ph = m_measured[i];
                HWEnv.WriteLine("{0,2}:{1,1}:{2,5}:{3,1}:{4,6}:{5,6}:{6,6}:{7,6}:{8,6}", i, ph.pshift.shiftI, ph.pshift.shiftS, (ph.saturation ? 1 : 0), ph.errcnt.total, ph.errcnt[0], ph.errcnt[1], ph.errcnt[2], ph.errcnt[3]);
            }
        }

        protected void Sort()
        {
            if (m_length > 0)
            {
                // qsort takes an inclusive range, hence m_length-1.
                qsort(0, m_length - 1);
            }
        }

        protected void RemoveDuplicates()
        {
            // Compacts the array in place. Each run of entries with the same shift becomes one
            // entry holding the per-channel maximum of the counts. Example: (0,5)[1,0,0,0] and
            // (0,5)[0,2,0,0] merge to [1,2,0,0]. Only the last entry's saturation flag survives.
            int n = 0;
            int i = 0;
            while ((n < m_length) && (i < m_length))
            {
                while ((i + 1 < m_length) && (m_measured[i + 1].CompareP(m_measured[i]) == 0))
                {
                    // SEARCH for maximum ERRCNT
                    for (int j = 0; j < 4; j++)
                    {
                        m_measured[i + 1].errcnt[j] = Math.Max(m_measured[i].errcnt[j], m_measured[i + 1].errcnt[j]);
                    }
                    ++i;
                    if (i + 1 >= m_length)
                        break;
                }
                m_measured[n] = m_measured[i];
                ++n;
                ++i;
            }
            m_length = n;
        }

        protected void AssignQuality()
        {
            // The forward pass measures each good point's shiftS distance from the last bad point,
            // or from the group start if there is none. The backward pass measures the distance to
            // the next bad point or the group end and keeps the smaller value. Example: a good
            // point at 3 between bad points at 0 and 10 gets dist 3. A good point that starts a
            // group gets 0.
            if (m_length <= 0)
                return;
            int i;
            PMRESULT n = m_measured[0];
            for(i=0; i < m_length ; ++i)
            {
                if (m_measured[i].errcnt.total > PMRESULTS.ErrThreshold || m_measured[i].saturation)
                {
                    // A bad point becomes the new left boundary; its own dist stays 0.
                    n = m_measured[i];
                }
                else if (m_measured[i].pshift.shiftI != n.pshift.shiftI)
                {
                    // A new shiftI group restarts the boundary, so distances never cross groups.
                    n = m_measured[i];
                }
                else
                {
                    // Distance from the begining
                    m_measured[i].dist = m_measured[i].pshift.shiftS - n.pshift.shiftS;
                    m_measured[i].errcntX = n.errcntX;
                }
            }

            PMRESULT m = m_measured[m_length - 1];
            for(i=m_length-1; i >= 0; --i)
            {
                if (m_measured[i].errcnt.total > PMRESULTS.ErrThreshold || m_measured[i].saturation)
                {
                    m = m_measured[i];
                }
                else if (m_measured[i].pshift.shiftI != m.pshift.shiftI)
                {
                    m = m_measured[i];
                }
                else
                {
                    // Distance to the end
                    int dmax = (m.pshift.shiftS - m_measured[i].pshift.shiftS);
                    if (m_measured[i].dist > dmax)
                    {
                        m_measured[i].dist = dmax;
                        m_measured[i].errcntX = m.errcntX;
                    }
                }
            }
        }

        protected int FindBestQuality()
        {
            // Keeps the first index with the strictly best quality, so on ties the lowest shift
            // (first in sorted order) wins.
            int rv = 0;
            if (m_length <= 0)
                return rv;
            PMRESULT n = m_measured[0];
            for (int i = 0; i < m_length; ++i)
            {
                if (m_measured[i].CompareQ(n) > 0)
                {
                    n = m_measured[i];
                    rv = i;
                }
            }

            return rv;
        }

        protected void qsort(int left, int right)
        {
            int i = left;
            int j = right;
            // Quicksort with a middle pivot by CompareP. The i<right and j>left checks keep the
            // scans inside the range, and both sides are sorted recursively.
            PMRESULT d = m_measured[(left + right) / 2];
            do
            {
                while ((m_measured[i].CompareP(d) < 0) && (i < right))
                {
                    ++i;
                }
                while ((d.CompareP(m_measured[j]) < 0) && (j > left))
                {
                    --j;
                }
                if (i <= j)
                {
                    PMRESULT w = m_measured[i];
                    m_measured[i] = m_measured[j];
                    m_measured[j] = w;
                    ++i;
                    --j;
                }
            }
            while (i <= j);
            if (left < j) qsort(left, j);
            if (i < right) qsort(i, right);
        }

    } // class PMRESULTS

} // namespace melvania.sc.HWCore

/*
 * Drives one axis of a serial motion controller through an ITmlTransport. It frames binary
 * commands, waits for a one-byte acknowledgement and reads back value responses. Setters and mode
 * commands fill the shared buffer b and go through MakeCmd, DoCmd and SendCmd. Getters send a
 * request through GetValue and decode the reply left in the shared buffer rb, so both buffers are
 * used under lock(this). Extended emulation skips transport traffic in Open, Sync, SendCmd and
 * GetValue, and the getters then return zero. Block makes locked commands and reads throw, while
 * the async path still sends.
 */
using System;
using System.Text;

using melvania.lib.Gen;
using melvania.lib.HWEnv;

namespace melvania.sc.Deflection
{
    /// <summary>
    /// Used by TmlController instances to make some multiple controller tasks
    /// more convenient.
    /// </summary>
    public class TmlSupport : ITmlController
    {
  #region Public Members

  #region Plain properties

        protected ITmlTransport ts;

        public ITmlTransport Ts { get { return ts; } set { ts = value; } }

        protected int tmlport;

        /// <summary>
        /// A port number of 99 or above switches on extended emulation, so this axis does no
        /// transport I/O in Open, SendCmd, Sync or GetValue.
        /// </summary>
        public int TmlPort { 
            get { return tmlport; }
            set { 
                tmlport = value;
                emx = tmlport >= 99;
            }
        }

        public int TmlAxis { get; set; }

        public string RoleName { get; set; }

        public string Id { get { return ts.Id; } }

        /// <summary>
        /// Applied only when writing CSPD and CACC.
        /// </summary>
        protected double m_VelocityFactor = 1.0;

        public double VelocityFactor {
            get { return m_VelocityFactor; }
            set { m_VelocityFactor = value; }
        }

        public int TmlHostAxis { get { return TmlAxis; } }

        protected bool em = false;
        protected bool emx = false;
        /// <summary>
        /// Also true whenever global hardware-debugging emulation is on, even if this axis flag is
        /// false.
        /// </summary>
        public bool EmulationMode { 
            get { return em || HWDebugging.EmulationMode; } 
            set { em = value; }
        }
        public bool EmulationModeEx { get { return emx || EmulationMode; } }

        #endregion

        #region Blocked

        public void Unblock() { blocked = false; }

        public void Block() { blocked = true; }

        protected bool blocked = false;

        public bool Blocked { get { return blocked; } }

        /// <summary>
        /// DoCmd and GetValue call this inside their lock. The unlocked async send path does not
        /// check the block.
        /// </summary>
        public void CheckBlocked()
        {
            if (blocked)
            {
                Env.WriteLine("[{0}]: blocked, operation cancelled", ts.Id);
                throw new LogWin.MotorCancelException(ts.Id);
            }
        }

        #endregion

        public TmlSupport() { }

        /// <summary>
        /// A failed sync after opening is only logged, and Open still returns normally.
        /// </summary>
        public void Open()
        {
            if (EmulationModeEx)
                return;

            ts.Open();

            if (!Sync())
                Env.WriteLine("TML controller communication failure :" + TmlAxis.ToString());
        }

        private bool fDetailedLog = false;

        /// <summary>
        /// Copies the flag onto the transport when one is already assigned. A transport assigned
        /// later does not receive it.
        /// </summary>
        public bool DetailedLog { 
            get { return fDetailedLog; } 
            set
            {
                fDetailedLog = value;
                if(ts != null) ts.DetailedLog = fDetailedLog; 
            } 
        }

        /// <summary>
        /// Collects hex digits, skips any other character and writes one byte per pair, so "4F 0a"
        /// writes 0x4F and then 0x0A. A trailing unpaired digit is never written.
        /// </summary>
        public void WriteHex(string s)
        {
            int nd = 0;
            int n = 0;

            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c >= '0' && c <= '9')
                    n += c - '0';
                else if (c >= 'a' && c <= 'f')
                    n += c - 'a' + 10;
                else if (c >= 'A' && c <= 'F')
                    n += c - 'A' + 10;
                else
                    continue;

                nd++;

                if (nd == 1)
                    n <<= 4;
                else if (nd == 2)
                {
                    ts.Write((byte)n);
                    n = 0;
                    nd = 0;
                }

            }
        }

        public void ReadAll()
        {
            while (ts.Read())
                Env.WriteLine("{0:X2} ", ts.Data);

            Env.WriteLine("--");
        }

        /// <summary>
        /// Splits an axis number into the two frame bytes: axis 0x23 gives HiAxis 0x02 and LoAxis
        /// 0x30. Bits above the lowest eight are dropped.
        /// </summary>
        public static byte HiAxis(int a) { return (byte)((a >> 4) & 0xF); }
        public static byte LoAxis(int a) { return (byte)((a & 0xF) << 4); }

        /// <summary>
        /// Outgoing frame: a length byte, two axis bytes, 2, 4 or 6 operand bytes and the checksum.
        /// Ten bytes fit the largest, six-operand frame.
        /// </summary>
        protected byte[] b = new byte[10];

        /// <summary>
        /// The operands must already be in b[3..] because the checksum covers them. For n = 2, b[0]
        /// is 4 and the checksum goes to b[5].
        /// </summary>
        protected void MakeCmd(int n)
        {
            if (n < 2 || n > 6 || n % 2 != 0)
                throw new ArgumentException("Invalid Tml command bytes number", "n");

            b[0] = (byte)(n + 2);
            b[1] = HiAxis(TmlAxis);
            b[2] = LoAxis(TmlAxis);
            b[n + 3] = CheckSumm(b);
        }

        /// <summary>
        /// Sums the length byte and the a[0] bytes after it, modulo 256. It is used both for
        /// outgoing frames and to verify replies.
        /// </summary>
        protected static byte CheckSumm(byte[] a)
        {
            if (a.Length < 1)
                throw new ArgumentException("Invalid Tml command buffer", "a");

            int nchecksum = a[0] + 1;
            int n = 0;

            for (int i = 0; i < nchecksum; i++)
                n += a[i];

            return (byte)(n & 0xFF);
        }

        /// <summary>
        /// Total frame size is the length byte, the a[0] counted bytes and the checksum, which is 6
        /// bytes for a two-operand command.
        /// </summary>
        protected int CmdLength()
        {
            return b[0] + 2;
        }

        /// <summary>
        /// Locks because the frame is built in the shared buffer. Monitor locks are reentrant, so
        /// the second lock in DoCmd does not deadlock.
        /// </summary>
        public void Cmd(string nm, byte op1, byte op2)
        {
            lock (this)
            {
                b[3] = op1;
                b[4] = op2;
                MakeCmd(2);
                DoCmd(nm);
            }
        }

        /// <summary>
        /// Takes no lock and skips the block check. Every caller in this class calls it inside its
        /// own lock.
        /// </summary>
        public void CmdAsync(string nm, byte op1, byte op2) 
        {
            b[3] = op1;
            b[4] = op2;
            MakeCmd(2);
            DoCmdAsync(nm);
        }

        public void Cmd(string nm, byte op1, byte op2, byte op3, byte op4)
        {
            lock (this)
            {
                b[3] = op1;
                b[4] = op2;
                b[5] = op3;
                b[6] = op4;
                MakeCmd(4);
                DoCmd(nm);
            }
        }

        public void Cmd(string nm, byte op1, byte op2, byte op3, byte op4, byte op5, byte op6)
        {
            lock (this)
            {
                b[3] = op1;
                b[4] = op2;
                b[5] = op3;
                b[6] = op4;
                b[7] = op5;
                b[8] = op6;
                MakeCmd(6);
                DoCmd(nm);
            }
        }

        public void CmdAsync(string nm, byte op1, byte op2, byte op3, byte op4, byte op5, byte op6)
        {
            b[3] = op1;
            b[4] = op2;
            b[5] = op3;
            b[6] = op4;
            b[7] = op5;
            b[8] = op6;
            MakeCmd(6);
            DoCmdAsync(nm);
        }

        /// <summary>
        /// Sends the fraction word and then the integer word, each high byte first. For example,
        /// 2.25 gives 40 00 00 02, and -1.5 floors to -2 with fraction 0x8000, giving 80 00 FF FE.
        /// The name is rewritten to include the value for logging.
        /// </summary>
        public void CmdFixed(string nm, byte op1, byte op2, double a)
        {
            int ip = (int)Math.Floor(a);
            int fp = (int)((a - ip) * 65536);

            nm = string.Format("{0} = {1}", nm, a);
            Cmd(nm, op1, op2, B1(fp), B0(fp), B1(ip), B0(ip));
        }

        public void CmdInt(string nm, byte op1, byte op2, int a)
        {
            nm = string.Format("{0} = {1}", nm, a);
            Cmd(nm, op1, op2, B1(a), B0(a));
        }

        /// <summary>
        /// The low 16-bit word goes first, so 0x12345678 is sent as 56 78 12 34.
        /// </summary>
        public void CmdLong(string nm, byte op1, byte op2, int a)
        {
            nm = string.Format("{0} = {1}", nm, a);
            Cmd(nm, op1, op2, B1(a), B0(a), B3(a), B2(a));
        }

        /// <summary>
        /// Only bit 8 of the address is merged into the opcode, so setters encode addresses up to
        /// 0x1FF. For example, 0x2A0 with 0x24 gives 0x25 and low byte 0xA0.
        /// </summary>
        public static byte HiAddr(int op, int p)
        {
            return (byte)(op | ((p >> 8) & 1));
        }

        public static byte LoAddr(int p)
        {
            return (byte)(p & 0xff);
        }

        public void SetInt(string nm, int p, int v)
        {
            CmdInt(nm, HiAddr(0x20, p), LoAddr(p), v);
        }

        public void SetLong(string nm, int p, int v)
        {
            CmdLong(nm, HiAddr(0x24, p), LoAddr(p), v);
        }

        public void SetFixed(string nm, int p, double v)
        {
            CmdFixed(nm, HiAddr(0x24, p), LoAddr(p), v);
        }

        /// <summary>
        /// Throws when the transport reports no byte, so reply parsing stops at the first missing
        /// byte.
        /// </summary>
        public byte Read()
        {
            if (!ts.Read()) throw new ApplicationException("Tml controller responce read failure");
            return ts.Data;
        }

        /// <summary>
        /// Reply buffer shared by GetValue and the typed getters. Its 14 bytes hold replies whose
        /// length byte is up to 12.
        /// </summary>
        public byte[] rb = new byte[14];

        public void ReadCmd(byte[] a)
        {
            byte n = Read(); // response length
            string s;

            // 13 is the byte Sync waits for, so here it means the stream is out of step with the
            // reply framing.
            if(n == 13) // sync word
            {
                s = string.Format("Sync lost on read for {0}", ts.Id);
                HWEnv.WriteErrorLine(s);
                throw new ApplicationException(s);
            }

            // Reads and discards the remaining body bytes plus the checksum so the next read
            // starts at a frame boundary.
            if (a.Length < n + 2)
            {
                n++;
                for (int i = 0; i < n; i++)
                    Read();

                s = string.Format("Length of Tml command to read ({0}) > buffer length ({1})", n + 1, a.Length);
                HWEnv.WriteErrorLine(s);
                throw new ApplicationException(s);
            }

            // Stores the length, after which n becomes the number of bytes still to read,
            // including the checksum. For length 10, bytes go to a[1..11] and a[11] is the
            // checksum.
            a[0] = n++;

            int i1 = 0;
            try
            {
                for (i1 = 0; i1 < n; i1++)
                    a[i1 + 1] = Read();
            }
            finally
            {
                // Runs even when a read throws, logging only the bytes received so far.
                DumpReceived(a, i1 + 1);
            }

            byte nc = CheckSumm(a);

            if (nc != a[n])
            {
                Env.WriteLine("Received Tml command checksumm mismatch: expected 0x{0:X}, got 0x{1:X}", nc, a[n]);
                throw new ApplicationException("Invalid received Tml command checksumm");
            }
        }

        public void DumpReceived(byte[] a, int n)
        {
            if (!fDetailedLog) return;

            StringBuilder sb = new StringBuilder();
            if(ts != null) sb.AppendFormat("[{0}] ", ts.Id);
            sb.Append("Received ");

            for (int i = 0; i < n; i++)
                sb.AppendFormat("{0:X2} ", a[i]);

            Env.WriteLine(sb.ToString());
        }

        /// <summary>
        /// Sends a read request for address p that names the host axis, then expects a reply whose
        /// length byte equals len. A bad reply is logged, the link is resynced and the request is
        /// repeated up to five times, after which the method throws. The result is left in rb for
        /// the caller to decode.
        /// </summary>
        public void GetValue(string nm, byte op1, byte op2, int p, int len) 
        {
            nm = nm + "?";
            int itry = 0;

            lock (this)
            {
                CheckBlocked();

                for (itry = 0; itry < 5; itry++)
                {
                    // A send failure is raised here, outside the try, and leaves the method
                    // without further attempts.
                    CmdAsync(nm, op1, op2, HiAxis(TmlHostAxis), (byte)(LoAxis(TmlHostAxis) + 1), B1(p), B0(p));

                    try
                    {
                        // In emulation the reply is never read and rb keeps its previous contents.
                        // The getters skip decoding in that case.
                        if (EmulationModeEx) return;
                        ReadCmd(rb);

                        if (rb[0] != len)
                        {
                            HWEnv.WriteErrorLine("Read Tml int value: invalid responce for channel {0}", ts.Id);
                            throw new ApplicationException("Read Tml int value: invalid responce");
                        }

                        return;
                    }
                    catch (Exception e)
                    {
                        HWEnv.WriteErrorLine("Tml read attempt {0}: {1} for {2}", itry, e.Message, ts.Id);
                        Sync();
                    }
                }
            }

            HWEnv.WriteErrorLine("TML value read failed for {0}", ts.Id);
            throw new ApplicationException("TML value read failed");
        }

        /// <summary>
        /// Decodes an unsigned 16-bit value from rb[9] (high) and rb[10] (low), so FF FE gives
        /// 65534, not -2.
        /// </summary>
        public int GetInt(string nm, int p)
        {
            GetValue(nm, 0xB0, 0x04, p, 10);
            int x = 0;
            if(!EmulationModeEx) x = MkInt(rb[9], rb[10]);
            if (fDetailedLog)
                Env.WriteLine("=> {0}", x);
            return x;
        }

        /// <summary>
        /// Reverses CmdLong's order: rb[11..12] hold the high word and rb[9..10] the low word.
        /// </summary>
        public int GetLong(string nm, int p)
        {
            GetValue(nm, 0xB0, 0x05, p, 12);
            int x = 0; 
            if(!EmulationModeEx) x = MkInt(rb[11], rb[12], rb[9], rb[10]);

            if (fDetailedLog)
                Env.WriteLine("=> {0}", x);

            return x;
        }

        /// <summary>
        /// The integer word in rb[11..12] is sign-extended from 16 bits, and the fraction word is
        /// divided by 65536. FF FE with 80 00 gives -2 + 0.5 = -1.5, matching CmdFixed.
        /// </summary>
        public double GetFixed(string nm, int p)
        {
            GetValue(nm, 0xB0, 0x05, p, 12);
            double x = 0;

            if(!EmulationModeEx)
            {
                var ifirst = MkInt(rb[11], rb[12]);
                if ((ifirst & 0x8000) != 0)
                    ifirst |= unchecked((int)0xFFFF0000);

                x = ifirst + MkInt(rb[9], rb[10]) / 65536.0;
            }

            if (fDetailedLog)
                Env.WriteLine("=> {0}", x);

            return x;
        }

        public string CmdDump(string nm) 
        {
            StringBuilder sb = new StringBuilder();
            if(ts != null) sb.AppendFormat("[{0}] ", ts.Id);
            sb.Append(nm);

            if (nm.Length > 0)
                sb.Append(" ");

            int n = CmdLength();

            for (int i = 0; i < n; i++)
                sb.AppendFormat("{0:X2} ", b[i]);

            return sb.ToString();
        }

        /// <summary>
        /// Tries up to four times: it clears the input, writes the frame and expects 0x4F. A
        /// timeout or any other byte triggers Sync before the next try. After the fourth failure it
        /// throws with a hex dump of the frame.
        /// </summary>
        public void SendCmd(string nm)
        {
            if (EmulationModeEx) return;

            int n = CmdLength();

            for(int cnt=1; cnt<=4; cnt++)
            {
                ts.Clear();

                for (int i = 0; i < n; i++)
                    ts.Write(b[i]);

                // Under global emulation the frame is written but no acknowledgement is awaited.
                if (HWDebugging.EmulationMode) return;

                bool res = ts.Read();

                if (!res)
                    Env.WriteLine("Attempt {0}: read timeout", cnt);
                else if (ts.Data == 0x4F) 
                    return;
                else
                    Env.WriteLine("Attempt {0}: answer: 0x{1:X2} != 0x4F", cnt, ts.Data);

                if(!Sync())
                    Env.WriteLine("TML Sync failed");
            }

            throw new ApplicationException(string.Format("Tml command failed: {0}", CmdDump(nm)));
        }

        public bool Sync()
        {
            return Sync(100);
        }

        /// <summary>
        /// Writes 255 and waits for a 13 in reply, repeating up to _count times, and returns false
        /// if none arrives. Extended emulation always reports success.
        /// </summary>
        public bool Sync(int _count)
        {
            if (EmulationModeEx) return true;

            for (int cnt = 0; cnt < _count; cnt++)
            {
                ts.Clear();
                ts.Write(255);

                if (ts.Read())
                    if (ts.Data == 13)
                    {
                        if (cnt > 15)
                            Env.WriteLine("Sync successful after more than {0} cycles", cnt);
                        return true;
                    }
            }

            return false;
        }

        /// <summary>
        /// Logs before locking. The block check inside the lock makes a blocked axis throw before
        /// anything is sent.
        /// </summary>
        public void DoCmd(string nm)
        {
            if (fDetailedLog)
                Env.WriteLine(CmdDump(nm));

            lock (this)
            {
                CheckBlocked();
                SendCmd(nm);
            }
        }

        /// <summary>
        /// Runs without the lock or the block check, which lets EmergencyStop send after blocking.
        /// </summary>
        public void DoCmdAsync(string nm)
        {
            if (fDetailedLog)
                Env.WriteLine(CmdDump(nm));

            SendCmd(nm);
        }

        public void Upd()
        {
            Cmd("Upd", 0x01, 0x08);
        }

        public void ModeSp1()
        {
            Cmd("ModeSp1", 0x59, 0x09, 0xBB, 0xC1, 0x83, 0x1);
        }

        public void ModePp1()
        {
            Cmd("ModePp1", 0x59, 0x09, 0xBD, 0xC1, 0x85, 0x01);
        }

        public void ModeTt()
        {
            Cmd("ModeTt", 0x59, 0x09, 0xB1, 0xC8, 0x81, 0x08);
        }

        public void Cpr()
        {
            Cmd("Cpr", 0x59, 0x09, 0xDF, 0xFF, 0x00, 0x00);
        }

        public void Tum0()
        {
            Cmd("Tum0", 0x59, 0x09, 0xBF, 0xFF, 0x00, 0x00);
        }

        public void Tum1()
        {
            Cmd("Tum1", 0x59, 0x09, 0xFF, 0xFF, 0x40, 0x00);
        }

        public void Stp()
        {
            Cmd("Stp", 0x01, 0xC4);
        }

        public void AxisOn()
        {
            Cmd("AxisOn", 0x01, 0x02);
        }

        public void AxisOff()
        {
            Cmd("AxisOff", 0x00, 0x02);
        }

        public void Reset()
        {
            Cmd("Reset", 0x04, 0x02);
        }

        public void FaultR()
        {
            Cmd("FaultR", 0x1C, 0x4);
        }

        /// <summary>
        /// The reset and the following Sync run under one lock, so no other locked command is
        /// framed between them.
        /// </summary>
        public void ResetSync()
        {
            lock (this)
            {
                CmdAsync("Reset", 0x04, 0x02);
                Sync();
            }
        }

        /// <summary>
        /// Blocking first makes later DoCmd and GetValue calls throw, while AxisOff still goes out
        /// through the async path that ignores the block.
        /// </summary>
        public void EmergencyStop()
        {
            Block();
            lock (this) CmdAsync("AxisOff", 0x00, 0x02);
        }

        #region Getters/setters

        /// <summary>
        /// The enum value is the controller address, and its name is used for logging. Values go
        /// through the 16-bit integer read and write.
        /// </summary>
        public int this[TmlParam p]
        {
            get { return GetInt(p.ToString(), (int)p); }
            set { SetInt(p.ToString(), (int)p, value); }
        }

        public int this[string nm]
        {
            get { return this[TmlSetup.ParamByName(nm, false)]; }
            set { this[TmlSetup.ParamByName(nm, false)] = value; }
        }

        /// <summary>
        /// Bit 13 (0x2000) of MSR is read as the axis-on flag.
        /// </summary>
        public bool IsAxisOn() { return (MSR & 0x2000) != 0; }

        /// <summary>
        /// Turns the axis off while the parameters are written and turns it back on only if it was
        /// on before. An exception from a write leaves the axis off.
        /// </summary>
        public void Setup(TmlSetup[] p)
        {
            if (p == null) return;

            bool axison = IsAxisOn();
            if (axison) AxisOff();

            foreach (TmlSetup s in p)
                this[s.par] = s.val;

            if (axison) AxisOn();
        }

        public double CSPD
        {
            get { return GetFixed("CSPD", 0x2A0); }
            // With VelocityFactor 2, assigning 1.5 sends 3.0.
            set { SetFixed("CSPD", 0x2A0, value * m_VelocityFactor); }
        }

        public double CACC
        {
            get { return GetFixed("CACC", 0x2A2); }
            set { SetFixed("CACC", 0x2A2, value * m_VelocityFactor);  }
        }

        public int CPOS
        {
            get { return GetLong("CPOS", 0x29E); }
            set { SetLong("CPOS", 0x29E, value); }
        }

        public int APOS { get { return GetLong("APOS", 0x228); } }

        public double ASPD { get { return GetFixed("ASPD", 0x22C); } }

        public int IA { get { return GetInt("IA", 0x239); } }

        public int IB { get { return GetInt("IB", 0x23A); } }

        public int IC { get { return GetInt("IC", 0x23C); } }

        public int IQ { get { return GetInt("IQ", 0x230); } }

        public int UAREF { get { return GetInt("UAREF", 0x236); } }

        public int UBREF { get { return GetInt("UBREF", 0x237); } }

        public int UCREF { get { return GetInt("UCREF", 0x238); } }

        public int UQREF { get { return GetInt("UQREF", 0x232); } }

        public int SPDERR { get { return GetInt("SPDERR", 0x22E); } }

        public int POSERR { get { return GetInt("POSERR", 0x22A); } }

        public int IMAXPROT { get { return GetInt("IMAXPROT", 0x297); } }

        public int THETA { get { return GetInt("THETA", 0x224); } }

        public int ELPOS { get { return GetInt("ELPOS", 0x221); } }

        public int CAPPOS { get { return GetLong("CAPPOS", 0x2BC); } }

        public int MSR { get { return GetInt("MSR", 0x308); } }

        public int MER { get { return GetInt("MER", 0x8FC); } }

        public int SRL { get { return GetInt("SRL", 0x90E); } }

        public int SRH { get { return GetInt("SRH", 0x90F); } }

        public int MCR { get { return GetInt("MCR", 0x309); } }

        public int PCR { get { return GetInt("PCR", 0x303); } set { SetInt("PCR", 0x303, value); } }

        public int REFTST { get { return GetInt("REFTST", 0x281); } set { SetInt("REFTST", 0x281, value); } }

        public int RINCTST { get { return GetInt("RINCTST", 0x280); } set { SetInt("RINCTST", 0x280, value); } }

        public int THTST { get { return GetInt("THTST", 0x282); } set { SetInt("THTST", 0x282, value); } }

        public int TINCTST { get { return GetInt("TINCTST", 0x283); } set { SetInt("TINCTST", 0x283, value); } }

        /// <summary>
        /// Each value logged here costs its own controller round trip, and the method returns at
        /// once unless detailed logging is on.
        /// </summary>
        public void LogState()
        {
            if (!fDetailedLog) return;

            Env.WriteLine("[{0}] MSR=0x{1:X}, PCR=0x{2:X}", ts.Id, MSR, PCR);
            Env.WriteLine("[{0}] APOS={1}, ASPD={2}, CPOS={3}, CSPD={4}, CACC={5}", ts.Id, APOS, ASPD, CPOS, CSPD, CACC);
        }

        #endregion

        #endregion

        #region static helpers

        public static byte B0(int x)
        {
            return (byte)(x & 0xff);
        }

        public static byte B1(int x)
        {
            return (byte)((x >> 8) & 0xff);
        }

        public static byte B2(int x)
        {
            return (byte)((x >> 16) & 0xff);
        }

        public static byte B3(int x)
        {
            return (byte)((x >> 24) & 0xff);
        }

        /// <summary>
        /// The two-byte form always gives 0 to 65535. The four-byte form is negative when b3 has
        /// its top bit set.
        /// </summary>
        public static int MkInt(byte b1, byte b0)
        {
            return (b1 << 8) + b0;
        }

        public static int MkInt(byte b3, byte b2, byte b1, byte b0)
        {
            return (b3 << 24) + (b2 << 16) + (b1 << 8) + b0;
        }

        #endregion
    }

}

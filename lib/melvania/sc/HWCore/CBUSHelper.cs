/*
 * Drives a CBUS device through the communication module's embedded controller. Each operation is
 * packed by CBUSCmd into one 32-bit word, written to EMB.CBUSXMT, and acknowledged by polling
 * EMB.CBUSRCV, with both the polling and the whole write retried. SendCmd is the only method here
 * that touches the controller, and it holds a lock on the module while it does. The CBUSop
 * overloads, the byte readers and RMEM build commands and pass them to SendCmd, while CBUSWrite22
 * chains four commands into one vector write. A zero status byte means success; the helpers turn
 * any other status into -1.
 */
using System;
using System.Threading;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;

namespace melvania.sc.HWCore
{
    public class CBUSHelper
    {
        /// <summary>
        /// Number of times one write polls EMB.CBUSRCV before the command is counted as TimeOut.
        /// </summary>
        public const int WaitRetries = 4;
        public int CBUSTimeOut;
        public int CBUSWait;
        ICommunicationModule Digital;
        protected TimeSpan waittime;
        protected TimeSpan waittime1;
        protected TimeSpan timeout;

        protected TimeStamp timer;

        public CBUSHelper(ICommunicationModule mm)
        {
            Digital = mm;
            CBUSWait = Digital.CBUSWait;
            CBUSTimeOut = Digital.CBUSTimeOut;
            // Ticks are 100 ns, so multiplying by 10000/1000 makes one unit worth 10 ticks (1 µs);
            // for example CBUSWait 50 gives waittime 1000 ticks (100 µs) and waittime1 500 ticks.
            waittime = new System.TimeSpan((long)(CBUSWait * 2.0 * 10000 / 1000));
            waittime1 = new System.TimeSpan((long)(CBUSWait * 1.0 * 10000 / 1000));
            timeout = new TimeSpan((long)(CBUSTimeOut * 10000L / 1000.0));

            // The timer is started and stopped around the retry loop in SendCmd, and its elapsed
            // time is printed when CBUSTrace is on.
            timer = new TimeStamp(timeout);
        }


        /// <summary>
        /// Read from the module on every access, so a change to the module's emulation flag takes
        /// effect on the next call.
        /// </summary>
        bool EmulationMode
        {
            get { return Digital.EmulationMode; }
        }


        /// <summary>
        /// Service routine to set up and perform an CBUS operation
        /// with automated retries.  A CBUS operation consists of
        /// a set of commands sent to the CBUS, followed by
        /// some number of attempts to retrieve a positive
        /// acknowledgemet of the command's completion.
        /// If the later  fails, the entire set of CBUS commands are
        /// repeated.
        /// </summary>
        /// <param name="cmd">The CBUSCmd and result</param>
        /// <returns>The low order 8 bits of the embedded controller's answer</returns>
        public int SendCmd(CBUSCmd cmd)
        {
            // Locking the shared module keeps one caller's write and its status polls from being
            // interleaved with another thread's traffic on the same controller.
            lock (Digital)
            {
                // When CBUS tracing is off, the current trace settings are pushed, SPI and EMB
                // tracing are silenced and readback checking is enabled; ptrace remembers to pop
                // them before returning.
                bool ptrace = false; //	push trace stack?
                if (!HWDebugging.Trace.CBUSTrace)
                {
                    HWDebugging.PushTrace();
                    ptrace = true;
                    HWDebugging.Trace.SPItrace = false;
                    HWDebugging.Trace.EMBtrace = false;
                    HWDebugging.Trace.CheckCBUSXMT = true;
                }
                // The code is recomputed on every call, so callers such as CBUSWrite22 can change
                // op or arguments on the same command and send it again.
                cmd.ComputeCode();
                // If this block is skipped, status and ans keep whatever they held before, and the
                // return value is derived from those.
                if (!EmulationMode && Digital.Emb.Ready)
                {
                    timer.Start();
                    int i;
                    for (i = 0; i < cmd.maxretries; i++)
                    {
                        // Every outer iteration rewrites the whole command word, so a failed
                        // acknowledgement causes the full command to be resent.
                        Digital.Emb[EMB.CBUSXMT] = cmd.code;
                        if (HWDebugging.Trace.CheckCBUSXMT)
                        {
                            // The readback comparison only logs a mismatch; the loop carries on to
                            // polling either way.
                            UInt32 check = Digital.Emb[EMB.CBUSXMT];
                            if (check != cmd.code)
                            {
                                HWEnv.WriteLine(" Error in SendCmd for {0} on retry {1}", cmd.ToString(), i);
                                HWDebugging.DiagnosticMessage(
                                    string.Format("CBUS error : EMB.CBUSXMT write failed; expected 0x{0:X}, received 0x{1:X}",
                                    cmd.code, check));
                            }
                        }
                        int j;
                        for (j = 0; j < WaitRetries; ++j)
                        {
                            cmd.ans = Digital.Emb[EMB.CBUSRCV];
                            // The status sits in bits 8-15 of the answer, with the data in bits
                            // 0-7; for example ans 0x0042 gives status 0 and data 0x42.
                            cmd.status = (CBUSStatus)((cmd.ans >> 8) & 0xFF);
                            // Error ends polling at once but not the outer loop, so the command is
                            // still resent; Busy waits 3 ms before the next poll, and any other
                            // non-zero status polls again without waiting.
                            if (cmd.status == CBUSStatus.Error)
                                break;
                            if (cmd.status == CBUSStatus.Busy)
                            {
                                Thread.Sleep(3);
                            }
                            else if ((int)cmd.status == 0)
                            {
                                cmd.resultstatus = CBUSStatus.Success;
                                break;
                            }
                        }
                        // j equals WaitRetries only when all four polls ran without a break, which
                        // marks the write as TimeOut.
                        cmd.waitRetries = j;
                        if (j == WaitRetries)
                            cmd.resultstatus = CBUSStatus.TimeOut;
                        // Only a zero status ends the resend loop early.
                        if ((int)cmd.status == 0)
                            break;
                    }
                    timer.Stop();
                    if (cmd.status == CBUSStatus.Error)
                        cmd.resultstatus = CBUSStatus.Error;
                    // i is the index of the successful write (0 for the first), or maxretries if
                    // no write succeeded.
                    cmd.commandRetries = i;
                   
                    // The failure report can be suppressed through IgnoreCBUSErrors; the -1 return
                    // is unaffected.
                    if ((int)cmd.status != 0 && HWDebugging.Trace.IgnoreCBUSErrors == false)
                    {
                        HWDebugging.DiagnosticMessage(
                            string.Format("CBUS SendCmd failed {0}", cmd.ToString()));
                    }
                }
                if (ptrace)
                    HWDebugging.PopTrace(); //restore on exit
                if (HWDebugging.Trace.CBUSTrace)
                    HWEnv.WriteLine("{0} elapsed {1}ms", cmd.ToString(), timer.ToStringmSec());
                if ((int)cmd.status != 0)
                {
                    return -1; //error overrides normal processing.
                }
                // On success only the low 8 bits of the answer are returned, so 0x0042 yields
                // 0x42.
                return swp1394((Int32)cmd.ans); //swap locally to 1394 side
            }
        }
        //Our str Format for 1394 is
        //	[cmdst]XX[op]
        //our str Format for USB is
        //	[op]XX[cmdst]
        Int32 swpUSB(Int32 kk)
        {
            // Moves bits 24-31 to bits 0-7 and bits 16-23 to bits 8-15; for example 0xABCD1234
            // gives 0xCDAB.
            Int32 digitalk = (kk >> 24) & 0xFF;
            Int32 ebitsk = (kk >> 8) & 0xFF00;
            return digitalk | ebitsk;
        }
        Int32 swp1394(Int32 kk)
        {
            return 0xFF & kk;
        }

        /// <summary>
        /// Perform a CBUS operation returning the low order 8 bits of the answer
        /// </summary>
        /// <param name="adr"> the device's cbus address</param>
        /// <param name="cmd">the command</param>
        /// <param name="arg">the command argument</param>
        /// <returns></returns>
        public Int32 CBUSop(int adr, int cmd, int arg)
        {
            // Splits a 16-bit argument into two bytes; for example arg 0x1234 sends arg0 0x34 and
            // arg1 0x12, with up to 4 writes.
            return CBUSop(adr, cmd, arg & 0xFF, (arg >> 8) & 0xFF, 4);
        }

        /// <summary>
        /// Perform a CBUS operation returning the low order 8 bits of the answer
        /// </summary>
        /// <param name="adr"></param>
        /// <param name="cmd"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        /// <returns></returns>
        public Int32 CBUSop(int adr, int cmd, int arg0, int arg1)
        {
            return CBUSop(adr, cmd, arg0, arg1, 4);
        }



        /// <summary>
        /// Perform a CBUS operation returning the low order 8 bits of the answer
        /// </summary>
        /// <param name="adr"></param>
        /// <param name="cmd"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        /// <param name="maxRetry"></param>
        /// <returns></returns>
        public Int32 CBUSop(int adr, int cmd, int arg0, int arg1, int maxRetry)
        {
            // In emulation the caller receives 0 without any command being built.
            if (EmulationMode)
                return 0;
            int tadr = (int)(adr & 0xFF);
            int tcmd = (int)(cmd & 0xFF);
            int targ0 = (int)(arg0 & 0xFF);
            int targ1 = (int)(arg1 & 0xFF);
            // Each field is cut to one byte before packing; the address is set after construction
            // because the constructor sets it to zero, which ComputeCode would report as a
            // diagnostic.
            CBUSCmd cbuscmd = new CBUSCmd("CBUS", (UInt16)tcmd, targ0, targ1);
            cbuscmd.adr = (UInt16)tadr;
            cbuscmd.maxretries = maxRetry;
            // The return value of SendCmd is not used; success and the low answer byte are read
            // back from the command object.
            SendCmd(cbuscmd);
            if ((int)cbuscmd.status != 0)
                return -1;
            Int32 ans = (int)cbuscmd.ans & 0xFF;
            return ans;
        }
        /// <summary>
        /// Perform a vector simultaneous write of 22 bits 
        /// The 24 bits are reverse ordered according to APUG 2001/54 (ECR 2190) 2/15/2001
        /// This version tests the write vector ops to avoid random magnet trips and similar errors
        /// </summary>
        /// <param name="C">A 24-bit integer.</param>
        /// <returns></returns>
        public bool CBUSWrite22(string name, UInt16 dev, int C)
        {
            if (EmulationMode)
                return true;
            // Only the low 22 bits of C are reversed and kept; bit 0 of C lands in bit 21 of kk,
            // and any higher bits are dropped.
            Int32 kk = ReverseBits(C, 22);
            UInt16 w0 = (UInt16)(kk & 0xFF);
            UInt16 w1 = (UInt16)((kk >> 8) & 0xFF);
            UInt16 w2 = (UInt16)((kk >> 16) & 0xFF);
            int attempt;
            bool ok = true;
            CBUSCmd cmd = null;

            // Each attempt restarts the whole sequence from w0, up to 16 times, because the four
            // steps only make sense as a complete set.
            for (attempt = 0; attempt < 16; attempt++)
            {
                // A fresh command per attempt resets arg1 to CMODE and op to WSIMM after an
                // earlier attempt changed them to AMODE or STB.
                cmd = new CBUSCmd(name, (UInt16)CBUS_CMD.WSIMM, 0, (int)CBUS_MODE.CMODE);
                cmd.adr = dev;
                // Each step gets a single write; recovery comes from restarting the sequence
                // rather than from resending one step.
                cmd.maxretries = 1;
                cmd.arg0 = w0;
                SendCmd(cmd);
                if ((int)cmd.status != 0)
                {
                    HWEnv.WriteLine("Vector Operation attempt {0} failed at {1}", attempt, "w0");
                    continue;
                }

                cmd.arg0 = w1;
                SendCmd(cmd);
                if ((int)cmd.status != 0)
                {
                    HWEnv.WriteLine("Vector Operation attempt {0} failed at {1}", attempt, "w1");
                    continue;
                }

                cmd.arg0 = w2;
                // The third byte goes with AMODE instead of CMODE, so it is sent differently from
                // the first two.
                cmd.arg1 = (UInt16)CBUS_MODE.AMODE; // sets auto load bit of CRM5
                SendCmd(cmd);
                if ((int)cmd.status != 0)
                {
                    HWEnv.WriteLine("Vector Operation attempt {0} failed at {1}", attempt, "w2");
                    continue;
                }

                cmd.arg0 = 0;
                cmd.arg1 = 0;
                // The same command object is reused with op changed to STB and both arguments
                // cleared, closing the sequence.
                cmd.op = (UInt16)CBUS_CMD.STB;
                SendCmd(cmd);
                if ((int)cmd.status == 0)
                {
                    break;
                }
                HWEnv.WriteLine("Vector Operation attempt {0} failed at {1}", attempt, "STB");
            }

            // After all 16 attempts fail, the last step's status is non-zero and an
            // ApplicationException is thrown, so this method never returns false.
            if ((int)cmd.status != 0 && !EmulationMode)
            {
                HWEnv.WriteLine("Vector Operation failed at ");
                throw (new System.ApplicationException(" CBUSWrite22 operation failed"));
            }
            else if (attempt > 1)
            {
                HWEnv.WriteLine(string.Format("Vector Operation succeded after {0} retries ", attempt - 1));
            }
            return ok;

        }
        /// <summary>
        /// Read some number of CBUS locations.
        /// </summary>
        /// <param name="k">The number of low order bytes</param>
        /// <returns></returns>
        private int CBUSrd8(int k, String name, UInt16 dev)
        {
            if (EmulationMode)
                return 0;
            // The RDVNC command carries k in arg1 and is followed by RDADC, whose answer byte is
            // the value returned.
            CBUSCmd c1 = new CBUSCmd(name, (UInt16)CBUS_CMD.RDVNC, 0, k);
            CBUSCmd c2 = new CBUSCmd(name, (UInt16)CBUS_CMD.RDADC, 0, 0);
            c1.adr = dev; c1.maxretries = 1;
            c2.adr = dev; c2.maxretries = 8;
            SendCmd(c1);
            // c2 is sent even when c1 failed; a failure of either one still yields -1.
            SendCmd(c2);

            if ((int)c1.status == 0 && (int)c2.status == 0)
            {
                return (int)c2.ans & 0xFF;
            }
            else
            {
                return -1;
            }
        }

        public Int32 CBUSRead18(String name, UInt16 dev)
        {
            if (EmulationMode)
                return 0;
            Int32 ok = CBUSrd8(2, name, dev);
            Int32 nh = CBUSrd8(8, name, dev);
            Int32 nl = CBUSrd8(8, name, dev);
            // Each part is either 0-255 or -1, so a negative part reliably marks an error.
            if (ok < 0 || nh < 0 || nl < 0) // perform CBUS error test using sign bit
                return -1;
            // Example: parts 0x02, 0x34 and 0x56 combine to 0x023456.
            Int32 n18 = (ok << 16) | (nh << 8) | nl;
            return n18;

        }


        public int RMEM(int adr, CBUS_CMD cmd, int a0, int a1, int l)
        {
            // A negative a0 is how an out-of-range EEPRMa result turns into -1 here.
            if (a0 < 0 || a1 < 0)
                return -1;
            bool ok = true;
            int value = 0x0;
            // Reads l consecutive locations a0, a0+1, and so on, stopping after the first failed
            // read; l of 0 returns 0.
            for (int _k = 0; ok && _k < l; _k++)
            {
                int save = CBUSop(adr, (int)cmd, a0 + _k, a1);
                if (save < 0)
                    ok = false;
                // Bytes are assembled little-endian; for example 0x34 at a0 and 0x12 at a0+1 give
                // 0x1234.
                value |= (save & 0xFF) << (8 * _k);
            }
            return (ok ? value : -1);
        }

        public Int32 RPRM(int adr, int n)
        {
            // The parameter number is mapped through EEPRMa to its address, and two bytes are read
            // from there.
            return RMEM(adr, CBUS_CMD.RPRM, EEPRMa(n), 0, 2);
        }

        public Int32 RDAT(int adr, int n)
        {
            return RMEM(adr, CBUS_CMD.RDAT, n, 0, 2);
        }

        /// <summary>
        /// Indexed by parameter number 0-31; slots 12 and 13 hold WD8 and WSTB instead of WPRM12
        /// and WPRM13.
        /// </summary>
        public static CBUS_CMD[] wprms = new CBUS_CMD[]
	{(CBUS_CMD.WPRM0), (CBUS_CMD.WPRM1), (CBUS_CMD.WPRM2),  (CBUS_CMD.WPRM3), (CBUS_CMD.WPRM4),
	 (CBUS_CMD.WPRM5), (CBUS_CMD.WPRM6), (CBUS_CMD.WPRM7), (CBUS_CMD.WPRM8), (CBUS_CMD.WPRM9), (CBUS_CMD.WPRM10), (CBUS_CMD.WPRM11), 
	 (CBUS_CMD.WD8), (CBUS_CMD.WSTB), (CBUS_CMD.WPRM14), (CBUS_CMD.WPRM15), (CBUS_CMD.WPRM16),(CBUS_CMD.WPRM17),(CBUS_CMD.WPRM18),(CBUS_CMD.WPRM19),(CBUS_CMD.WPRM20),(CBUS_CMD.WPRM21),(CBUS_CMD.WPRM22),(CBUS_CMD.WPRM23), (CBUS_CMD.WPRM24),(CBUS_CMD.WPRM25),(CBUS_CMD.WPRM26),(CBUS_CMD.WPRM27),(CBUS_CMD.WPRM28),(CBUS_CMD.WPRM29),(
	CBUS_CMD.WPRM30),(CBUS_CMD.WPRM31)};
        private Int32 EEPRMa(int n)
        {
            // The table is rebuilt on every call; slot 16 holds CBUS_EE.NOTFOUND rather than a PRM
            // entry.
            CBUS_EE[] eeprms = new CBUS_EE[32]
		{
			CBUS_EE.PRM0,
	        CBUS_EE.PRM1,
	        CBUS_EE.PRM2,
	        CBUS_EE.PRM3,
	        CBUS_EE.PRM4,
	        CBUS_EE.PRM5,
	        CBUS_EE.PRM6,
	        CBUS_EE.PRM7,
	        CBUS_EE.PRM8,
	        CBUS_EE.PRM9,
	        CBUS_EE.PRM10,
	        CBUS_EE.PRM11,
	        CBUS_EE.PRM12,
	        CBUS_EE.PRM13,
	        CBUS_EE.PRM14,
	        CBUS_EE.PRM15,
	        CBUS_EE.NOTFOUND,
	        CBUS_EE.PRM17,
	        CBUS_EE.PRM18,
	        CBUS_EE.PRM19,
	        CBUS_EE.PRM20,
	        CBUS_EE.PRM21,
	        CBUS_EE.PRM22,
	        CBUS_EE.PRM23,
	        CBUS_EE.PRM24,
	        CBUS_EE.PRM25,
	        CBUS_EE.PRM26,
	        CBUS_EE.PRM27,
	        CBUS_EE.PRM28,
	        CBUS_EE.PRM29,
	        CBUS_EE.PRM30,
	        CBUS_EE.PRM31,
		};
            // Any n outside 0-31 yields -1, which RMEM rejects before sending anything.
            return (n >= eeprms.Length || n < 0) ? -1 : (int)eeprms[n];
        }

        /// <summary>
        /// Reverse the right-most k bits of some integer
        /// </summary>
        /// <param name="d"></param>
        /// <param name="k"></param>
        /// <returns></returns>
        protected static int ReverseBits(int d, int k)
        {
            int r = 0;
            // Bit i moves to bit k-1-i; for example d 0b011 with k 3 gives 0b110, and bits at or
            // above k are ignored.
            for (int i = 0; i < k; i++)
            {
                int v = (d >> i) & 1;
                r |= (v) << (k - 1 - i);
            }
            return r;
        }
  
    }
}

/*
 * Lays out MCBSP registers as named bit fields over 16-bit words and adds helpers that read wide
 * counters through a selector. Many registers define a write-only and a read-only field over the
 * same bits, so one address carries both what is written and what is read back. Counter registers
 * share one pattern: writing a selector to CMD through ForcedValue picks which word CNT returns,
 * and the words are joined into 32- or 48-bit values. RegisterAROTH/AROTL and RegisterACNTH/ACNTL
 * implement IRegisterHigh and IRegisterLow so that Register24 can pair them, and RegisterT10MHZ
 * turns three counters into frequency correction ratios.
 */
using System;

namespace melvania.sc.HWCore
{
    //--------------------------------------------------------------------------
    public class RegisterBBUSA : MCBspRegister
    {
        /// <summary>
        /// The write side occupies bits 0 to 8 (register number in 0 to 6, read/write flag at 7,
        /// command at 8), all starting at 0; the status flags TOUT, PE and BUSY sit at read-only
        /// bits 13 to 15.
        /// </summary>
        public CSRFieldWO REGNUM_W;
        public CSRBitWO RWflag_W;
        public CSRBitWO CMD_W;
        public CSRBitRO TOUT;
        public CSRBitRO PE;
        public CSRBitRO BUSY;
        public RegisterBBUSA(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            REGNUM_W = new CSRFieldWO(this, "REGNUM_W", 0, 7);
            REGNUM_W.SValue = 0;
            RWflag_W = new CSRBitWO(this, "RWflag_W", 7);
            RWflag_W.SValue = 0;
            CMD_W = new CSRBitWO(this, "CMD_W", 8);
            CMD_W.SValue = 0;
            TOUT = new CSRBitRO(this, "TOUT", 13);
            PE = new CSRBitRO(this, "PE", 14);
            BUSY = new CSRBitRO(this, "BUSY", 15);
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterBBUSD : MCBspRegister
    {
        /// <summary>
        /// XMT and RCV both cover bits 0 to 15, so the one address is written through XMT and read
        /// through RCV.
        /// </summary>
        public CSRFieldWO XMT;
        public CSRFieldRO RCV;
        public RegisterBBUSD(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
        {
            XMT = new CSRFieldWO(this, "XMT", 0, 16);
            RCV = new CSRFieldRO(this, "RCV", 0, 16);
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterAROTH : MCBspRegister, IRegisterHigh
    {
        /// <summary>
        /// Bits 0 to 7 hold ROT when written and MROT when read, and bit 10 is IDXP when written
        /// and IDXT when read. The other fields fill 8 and 9 (Coeff), 11 (IDXG), 12 and 13 (ABpol,
        /// Zpol), and 14 and 15 (CLR, IDXH). Every writable field starts at 0.
        /// </summary>
        public CSRFieldWO ROT;
        public CSRFieldRO MROT;
        public CSRBit CLR;
        public CSRBit IDXH;
        public CSRBitWO IDXP;
        public CSRBitRO IDXT;
        public CSRBit IDXG;
        public CSRFieldRW Coeff;
        public CSRBit ABpol;
        public CSRBit Zpol;
        public RegisterAROTH(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
        {
            ROT = new CSRFieldWO(this, "ROT", 0, 8);
            MROT = new CSRFieldRO(this, "MROT", 0, 8);
            CLR = new CSRBit(this, "CLR", 14);
            IDXH = new CSRBit(this, "IDXH", 15);
            ROT.SValue = 0;
            CLR.SValue = 0;
            IDXH.SValue = 0;

            IDXP = new CSRBitWO(this, "IDXP", 10);
            IDXG = new CSRBit(this, "IDXG", 11);
            IDXT = new CSRBitRO(this, "IDXT", 10);
            IDXP.SValue = 0;
            IDXG.SValue = 0;

            Coeff = new CSRFieldRW(this, "Coeff", 8, 2);
            ABpol = new CSRBit(this, "ABpol", 12);
            Zpol = new CSRBit(this, "Zpol", 13);
            Coeff.SValue = 0;
            ABpol.SValue = 0;
            Zpol.SValue = 0;
        }
        /// <summary>
        /// Returns the value set into ROT, not the read-back MROT; _High8H below gives MROT.
        /// </summary>
        public Byte _High8
        {
            get { return (Byte)ROT.SValue; }
            set { ROT.SValue = value; }
        }
        public Byte _High8H
        {
            get { return (Byte)MROT.HValue; }
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterAROTL : MCBspRegister, IRegisterLow
    {
        public CSRFieldWO ROT;
        public CSRFieldRO MROT;
        public RegisterAROTL(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
        {
            ROT = new CSRFieldWO(this, "ROT", 0, 16);
            MROT = new CSRFieldRO(this, "MROT", 0, 16);
        }
        /// <summary>
        /// As in RegisterAROTH, _Low16 works on the written ROT field and _Low16H on the read-only
        /// MROT, both 16 bits wide.
        /// </summary>
        public UInt16 _Low16
        {
            get { return (UInt16)ROT.SValue; }
            set { ROT.SValue = value; }
        }
        public UInt16 _Low16H
        {
            get { return (UInt16)MROT.HValue; }
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterACNTL : MCBspRegister, IRegisterLow
    {
        public CSRFieldRO CNT;
        public RegisterACNTL(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
        {
            CNT = new CSRFieldRO(this, "CNT", 0, 16);
        }
        /// <summary>
        /// The getter reads CNT.HValue while the setter writes CNT.SValue, two different properties
        /// of the field. _Low16H is the same read as _Low16, so a Register24 built on this pair
        /// gives equal Value24 and HValue24.
        /// </summary>
        public UInt16 _Low16
        {
            get { return (UInt16)CNT.HValue; }
            set { CNT.SValue = value; }
        }
        public UInt16 _Low16H
        {
            get { return _Low16; }
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterACNTH : MCBspRegister, IRegisterHigh
    {
        public CSRFieldRO CNT;
        public CSRFieldRO TRN;
        public CSRFieldRO ECNT;
        public RegisterACNTH(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
        {
            // CNT takes bits 0 to 7 and is the only field that feeds _High8; TRN (8 to 11) and
            // ECNT (12 to 15) share the word but stay outside the 24-bit value.
            CNT = new CSRFieldRO(this, "CNT", 0, 8);
            TRN = new CSRFieldRO(this, "TRN", 8, 4);
            ECNT = new CSRFieldRO(this, "ECNT", 12, 4);
        }
        public Byte _High8
        {
            get { return (Byte)CNT.HValue; }
            set { CNT.SValue = value; }
        }
        public Byte _High8H
        {
            get { return _High8; }
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterASTRM : MCBspRegister
    {
        public CSRFieldRW ID;
        public CSRFieldRW TMIN;
        public CSRFieldRW TMAX;
        public RegisterASTRM(MCBspRegisterSet _r, string _name, int _offset, UInt32 _id)
            : base(_r, _name, _offset)
        {
            // ID takes bits 0 to 7 from the constructor argument; TMIN and TMAX fill 8 to 11 and
            // 12 to 15, starting at 0.
            ID = new CSRFieldRW(this, "ID", 0, 8);
            ID.SValue = _id;
            TMIN = new CSRFieldRW(this, "TMIN", 8, 4);
            TMIN.SValue = 0;
            TMAX = new CSRFieldRW(this, "TMAX", 12, 4);
            TMAX.SValue = 0;
        }
    }
    //--------------------------------------------------------------------------
    // Counter register: a command selects which 16 bit word is read back
    //--------------------------------------------------------------------------
    public abstract class RegisterXCNT : MCBspRegister
    {
        /// <summary>
        /// CNT and CMD both span bits 0 to 15: derived classes write a selector to CMD and then
        /// read CNT, and the selector decides which word comes back.
        /// </summary>
        public CSRFieldRO CNT;
        public CSRFieldWO CMD;
        public RegisterXCNT(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
        {
            CNT = new CSRFieldRO(this, "CNT", 0, 16);
            CMD = new CSRFieldWO(this, "CMD", 0, 16);
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterTIM48 : RegisterXCNT
    {
        public RegisterTIM48(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
        {
        }
        /// <summary>
        /// Selectors 0, 1 and 2 return the low, middle and high 16 bits, joined into 48. For
        /// example, words 0x1111, 0x2222 and 0x0003 give 0x000322221111. Each read follows its own
        /// selector write, so the order of steps matters.
        /// </summary>
        public UInt64 GetTIM48()
        {
            CMD.ForcedValue = 0;
            UInt64 t0 = CNT.HValue;
            CMD.ForcedValue = 1;
            UInt64 t1 = CNT.HValue;
            CMD.ForcedValue = 2;
            UInt64 t2 = CNT.HValue;
            UInt64 t = t0 | (t1 << 16) | (t2 << 32);
            return t;
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterPPSCNT : RegisterXCNT
    {
        public RegisterPPSCNT(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
        {
        }
        /// <summary>
        /// The timestamp is joined from selectors 0 to 2 in the same way as GetTIM48; selector 3
        /// then gives the count as a single 16-bit word.
        /// </summary>
        public void GetPPSCNT(out UInt64 cnt, out UInt64 timestamp)
        {
            CMD.ForcedValue = 0;
            UInt64 t0 = CNT.HValue;
            CMD.ForcedValue = 1;
            UInt64 t1 = CNT.HValue;
            CMD.ForcedValue = 2;
            UInt64 t2 = CNT.HValue;
            timestamp = t0 | (t1 << 16) | (t2 << 32);
            CMD.ForcedValue = 3;
            cnt = CNT.HValue;
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterT10MHZ : RegisterXCNT
    {
        public RegisterT10MHZ(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
        {
        }
        /// <summary>
        /// Reads three 32-bit counters in selector pairs (0/1 ADC, 2/3 reference, 4/5 CLK) and
        /// returns them together with two correction ratios. A zero reference returns ratios of 1.0
        /// before any division.
        /// </summary>
        public void GetT10MHZ(out UInt64 cnt10MHZ, out UInt64 cntADC, out UInt64 cntCLK, out double corrBA, out double corrBY)
        {
            bool dividerFound = true;
            double div10 = 10.0;
            double div12 = 12.0;
            double div16 = 16.0;
            double divider = div10;
            double nominalADC = 250.0;
            double nominalCLK = 77.76;

            CMD.ForcedValue = 0;
            UInt64 adcLow = CNT.HValue;
            CMD.ForcedValue = 1;
            UInt64 adcHigh = CNT.HValue;
            UInt64 adc = adcLow | (adcHigh << 16);
            cntADC = adc;

            CMD.ForcedValue = 2;
            UInt64 refLow = CNT.HValue;
            CMD.ForcedValue = 3;
            UInt64 refHigh = CNT.HValue;
            UInt64 reference = refLow | (refHigh << 16);
            cnt10MHZ = reference;

            CMD.ForcedValue = 4;
            UInt64 clkLow = CNT.HValue;
            CMD.ForcedValue = 5;
            UInt64 clkHigh = CNT.HValue;
            UInt64 clk = clkLow | (clkHigh << 16);
            cntCLK = clk;

            if (reference == 0)
            {
                corrBA = 1.0;
                corrBY = 1.0;
                return;
            }

            double adcCount = adc;
            double refCount = reference;
            double clkCount = clk;
            double clkBy10 = clkCount / refCount * div10;
            double clkBy12 = clkCount / refCount * div12;
            double clkBy16 = clkCount / refCount * div16;

            // The first divider among 10, 12 and 16 that puts CLK/reference×divider strictly
            // between 69.984 and 85.536 (77.76 ± 10%) is chosen. For example, a reference of
            // 1,000,000 and a CLK count of 7,776,000 give 7.776, so divider 10 yields 77.76.
            if (clkBy10 > nominalCLK * 0.9 && clkBy10 < nominalCLK * 1.1) divider = div10;
            else if (clkBy12 > nominalCLK * 0.9 && clkBy12 < nominalCLK * 1.1) divider = div12;
            else if (clkBy16 > nominalCLK * 0.9 && clkBy16 < nominalCLK * 1.1) divider = div16;
            else dividerFound = false;

            if (dividerFound)
            {
                // With the same reference and divider 10, an ADC count of 390,625 gives
                // 0.390625×64×10 = 250, a ratio of 1.0; a ratio outside 0.9 to 1.1 is replaced by
                // 1.0.
                double adcFreq = adcCount / refCount * 64.0 * divider;
                double ratioBA = adcFreq / nominalADC;
                if (ratioBA > 1.1 || ratioBA < 0.9) corrBA = 1.0;
                else corrBA = ratioBA;

                // clkFreq is computed the same way as the test that chose the divider, so in
                // practice ratioBY already lies within the band that test used.
                double clkFreq = clkCount / refCount * divider;
                double ratioBY = clkFreq / nominalCLK;
                if (ratioBY > 1.1 || ratioBY < 0.9) corrBY = 1.0;
                else corrBY = ratioBY;
                return;
            }
            // No divider fits, so both ratios fall back to 1.0.
            corrBA = 1.0;
            corrBY = 1.0;
        }
        public void Zero()
        {
            // Writing selector 7 is the whole operation; no word is read back.
            CMD.ForcedValue = 7;
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterANGDIAG : RegisterXCNT
    {
        public RegisterANGDIAG(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
        {
        }
        public void GetDiag(int num, out UInt64 cntNoise, out UInt64 cntTransitions)
        {
            UInt64 noise, transitions;
            // num 0 uses selectors 0 and 1, and any other num, negative included, uses 2 and 3;
            // each pair gives a noise count and then a transition count, each one 16-bit word.
            if (num == 0)
            {
                CMD.ForcedValue = 0;
                noise = CNT.HValue;
                CMD.ForcedValue = 1;
                transitions = CNT.HValue;
            }
            else
            {
                CMD.ForcedValue = 2;
                noise = CNT.HValue;
                CMD.ForcedValue = 3;
                transitions = CNT.HValue;
            }
            cntNoise = noise;
            cntTransitions = transitions;
        }
        public void Zero()
        {
            CMD.ForcedValue = 7;
        }
        public void SetFilters(int filter)
        {
            // Puts selector 6 in the low byte and the filter in bits 8 and up. Filter 3 gives
            // 0x0306, and the UInt16 cast drops any bits the shift pushes past bit 15.
            CMD.ForcedValue = (UInt16)(6 | (filter << 8));
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterLVDSSTAT:MCBspRegister
    {
        public CSRFieldRO MSGCNT;
        public CSRFieldRO ERRCNT;
        public RegisterLVDSSTAT(MCBspRegisterSet mm,string _name,int _offset):base(mm,_name,_offset)
        {
            // ERRCNT is the low byte (bits 0 to 7) and MSGCNT the high byte (bits 8 to 15) of one
            // read-only word.
            MSGCNT=new CSRFieldRO(this,"MSGCNT",8,8);
            ERRCNT=new CSRFieldRO(this,"ERRCNT",0,8);
        }
    }

    /// <summary>
    /// Holds a low/high pair by interface; the constructor sets nothing, so both fields are null
    /// until assigned.
    /// </summary>
    public class MCBspRegister24
    {
        public IRegisterLow m_Low;
        public IRegisterHigh m_High;
        public MCBspRegister24()
        {}
    }
            
    //--------------------------------------------------------------------------
    public class RegisterVERnum : MCBspRegister
    {
        protected CSRFieldRO RDATA;
        protected CSRFieldWO WDATA;
        public RegisterVERnum(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            RDATA = new CSRFieldRO(this, "RDATA", 0, 16);
            WDATA = new CSRFieldWO(this, "WDATA", 0, 16);
        }
        /// <summary>
        /// Each getter writes selector 0 before reading, so VerL and VerH are two separate hardware
        /// reads, taking the low and high byte of the word.
        /// </summary>
        public UInt32 VerL
        {
            get
            {
                WDATA.ForcedValue = 0x0000;
                return RDATA.HValue & 0xff;
            }
        }
        public UInt32 VerH
        {
            get
            {
                WDATA.ForcedValue = 0x0000;
                return (RDATA.HValue >> 8) & 0xff;
            }
        }
        //----------------------------------------------------------------------      
        public void PreLatch()
        {
            // Writes 0x6 and then 0x106, the same selector with bit 8 set on the second write; the
            // two writes keep that order.
            WDATA.ForcedValue = 0x6;
            WDATA.ForcedValue = 0x100 | 0x6;
        }
        //----------------------------------------------------------------------      
        public UInt64 GetTIMlatched()
        {
            // Selectors 3, 4 and 5 return the 16-bit words of a 48-bit value. Because the shifted
            // words don't overlap, adding them gives the same result as the OR used in GetTIM48.
            WDATA.ForcedValue = 3;
            UInt64 t0 = RDATA.HValue;
            WDATA.ForcedValue = 4;
            UInt64 t1 = RDATA.HValue;
            WDATA.ForcedValue = 5;
            UInt64 t2 = RDATA.HValue;
            UInt64 t = t0 + (t1 << 16) + (t2 << 32);
            return t;
        }
    }
}

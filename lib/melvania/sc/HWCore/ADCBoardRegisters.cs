using System;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    // Registers of the ADC/LVDS boards (BA83/BA87/BA88) that the board modules, ADCPHASE and the
    // dump helper drive. Field names and widths come from their users; bit positions are laid out
    // in order.

    //--------------------------------------------------------------------------
    // Main control register of an ADC board. Every other board register syncs it first.
    //--------------------------------------------------------------------------
    public class MAINCSRBase : ADCRegister
    {
        public CSRBit RESET;
        public CSRBit CSL;
        public CSRField EMU;
        public CSRField CHNLRANGE;

        public MAINCSRBase(ADCRegisters mm, UInt32 _offset) : base(mm, "MAINCSR", _offset)
        {
            RESET = new CSRBit(this, "RESET", 0);
            CSL = new CSRBit(this, "CSL", 1);
            EMU = new CSRField(this, "EMU", 2, 2);
            CHNLRANGE = new CSRField(this, "CHNLRANGE", 4, 4);
            Reload();
        }

        /// <summary>
        /// Puts the shadow values back to their power-up state (after a new image is loaded).
        /// </summary>
        public void Reload()
        {
            RESET.SValue = 0;
            CSL.SValue = 0;
            EMU.SValue = 0;
            CHNLRANGE.SValue = 0;
        }

        /// <summary>
        /// Written on its own: the base register sync would sync this register first.
        /// </summary>
        public override void _Sync()
        {
            if (!ParentSet.Active) HWDebugging.DiagnosticMessage(String.Format("Attempt to Synchronise {0} while parent register set is not active", FullName));
            if (EmulationMode)
            {
                _HResult = EmulatedWriteResult();
                return;
            }
            if (!parent.SpiWriteReadBack(SPIOffset, (UInt16)SValue(), ref _HResult))
                throw new McBspException(String.Format("SpiWrite Returned failure in {0}", FullName));
            if (HWDebugging.Trace.CheckSPIOP) VerifyWrite();
        }
    }
    //--------------------------------------------------------------------------
    // Reference clock divider: Ratio holds the divisor minus 2
    //--------------------------------------------------------------------------
    public class RefDivider : ADCRegister
    {
        public CSRField Ratio;
        public CSRBit CLKCSRENABLE;
        public RefDivider(ADCRegisters mm, string _name, int _offset) : base(mm, _name, (UInt32)_offset)
        {
            Ratio = new CSRField(this, "Ratio", 0, 8);
            Ratio.SValue = 0;
            CLKCSRENABLE = new CSRBit(this, "CLKCSRENABLE", 15);
            CLKCSRENABLE.SetOff();
        }
    }
    //--------------------------------------------------------------------------
    // Version word and latched timer of the ADC board, read the way RegisterVERnum reads the
    // digital board's: a selector written to WDATA, the word read from RDATA
    //--------------------------------------------------------------------------
    public class RegisterVERnumADC : ADCRegister
    {
        protected CSRFieldRO RDATA;
        protected CSRFieldWO WDATA;
        public RegisterVERnumADC(ADCRegisters mm, string _name, int _offset) : base(mm, _name, (UInt32)_offset)
        {
            RDATA = new CSRFieldRO(this, "RDATA", 0, 16);
            WDATA = new CSRFieldWO(this, "WDATA", 0, 16);
        }
        public UInt32 VerL { get { WDATA.ForcedValue = 0; return RDATA.HValue & 0xff; } }
        public UInt32 VerH { get { WDATA.ForcedValue = 0; return (RDATA.HValue >> 8) & 0xff; } }
        public void PreLatch()
        {
            WDATA.ForcedValue = 0x6;
            WDATA.ForcedValue = 0x100 | 0x6;
        }
        /// <summary>
        /// Ends the latch pulse PreLatch started: the timer is latched.
        /// </summary>
        public void DoLatch()
        {
            WDATA.ForcedValue = 0x6;
        }
        public UInt64 GetTIMlatched()
        {
            WDATA.ForcedValue = 3;
            UInt64 t0 = RDATA.HValue;
            WDATA.ForcedValue = 4;
            UInt64 t1 = RDATA.HValue;
            WDATA.ForcedValue = 5;
            UInt64 t2 = RDATA.HValue;
            return t0 + (t1 << 16) + (t2 << 32);
        }
    }
    //--------------------------------------------------------------------------
    // One setting of the ADC clock phase shifter: shiftV single steps in direction shiftD
    // (0 counts down, 1 counts up) with inversion shiftI; shiftS is the signed position reached.
    //--------------------------------------------------------------------------
    public class DCM_PSHIFT
    {
        public int shiftV;
        public int shiftI;
        public int shiftD;
        public int shiftS;
        public DCM_PSHIFT(int _v, int _inv, int _dir)
        {
            shiftV = _v;
            shiftI = _inv;
            shiftD = _dir;
            shiftS = (_dir == 0) ? -_v : _v;
        }
        public string txt()
        {
            return String.Format("{0}(I={1},D={2})", shiftS, shiftI, shiftD);
        }
    }
    //--------------------------------------------------------------------------
    // Clock manager phase shifter: reset/lock, step pulse, done/overflow and step counter
    //--------------------------------------------------------------------------
    public class DCM_PHASE : ADCRegister
    {
        public CSRFieldRO PHCNT;
        public CSRBitRO DONE;
        public CSRBitRO OVF;
        public CSRBitRO LOCK;
        public CSRBit INV;
        public CSRBit DIR;
        public CSRBit RST;
        public CSRBitWO PULSE;
        public DCM_PHASE(ADCRegisters mm, string _name, int _offset) : base(mm, _name, (UInt32)_offset)
        {
            PHCNT = new CSRFieldRO(this, "PHCNT", 0, 9);
            DONE = new CSRBitRO(this, "DONE", 9);
            OVF = new CSRBitRO(this, "OVF", 10);
            LOCK = new CSRBitRO(this, "LOCK", 11);
            INV = new CSRBit(this, "INV", 12);
            INV.SValue = 0;
            DIR = new CSRBit(this, "DIR", 13);
            DIR.SValue = 0;
            RST = new CSRBit(this, "RST", 14);
            RST.SValue = 0;
            PULSE = new CSRBitWO(this, "PULSE", 15);
            PULSE.SValue = 0;
        }
    }
    //--------------------------------------------------------------------------
    // Test pattern checker of one ADC channel: error count, busy, clear
    //--------------------------------------------------------------------------
    public class PTRNCHK : ADCRegister
    {
        public CSRFieldRO CNT;
        public CSRBitRO BSY;
        public CSRBitWO CLR;
        public PTRNCHK(ADCRegisters mm, string _name, int _offset) : base(mm, _name, (UInt32)_offset)
        {
            CNT = new CSRFieldRO(this, "CNT", 0, 15);
            BSY = new CSRBitRO(this, "BSY", 15);
            CLR = new CSRBitWO(this, "CLR", 15);
            CLR.SValue = 0;
        }
    }
    //--------------------------------------------------------------------------
    // Serial number (DNA) of the Xilinx chip, read as four 16-bit words, high word first
    //--------------------------------------------------------------------------
    public class DNAREG : ADCRegister
    {
        public CSRFieldRO DATA;
        public DNAREG(ADCRegisters mm, string _name, int _offset) : base(mm, _name, (UInt32)_offset)
        {
            DATA = new CSRFieldRO(this, "DATA", 0, 16);
        }
        public UInt64 ReadSN()
        {
            UInt64 sn = 0;
            for (int i = 0; i < 4; i++)
                sn = (sn << 16) | DATA.HValue;
            return sn;
        }
    }
    //--------------------------------------------------------------------------
    // Register set of the convolution image: send control and, per node, table data, CSR and ID
    //--------------------------------------------------------------------------
    public abstract class ADCConvolutionRegisters : ADCRegisters
    {
        public Boolean[] IsNodeActive;
        public RegisterSENDCSR SENDCSR;
        public RegisterCNVDATA[] CNVDATA;
        public RegisterCNVID[] CNVID;
        protected ADCConvolutionRegisters(LVDSModule _parent, string _name, int nconv) : base(_parent, _name)
        {
            InitRegisters(nconv);
        }
        protected abstract void InitRegisters(int nconv);
    }
    //--------------------------------------------------------------------------
    public class ADCConvolutionRegister : ADCRegister
    {
        public ADCConvolutionRegister(ADCRegisters mm, string _name, int _offset) : base(mm, _name, (UInt32)_offset) { }
    }
    //--------------------------------------------------------------------------
    public class RegisterSENDCSR : ADCConvolutionRegister
    {
        public CSRBit SNDCSRENB;
        public RegisterSENDCSR(ADCRegisters mm, string _name, int _offset) : base(mm, _name, _offset)
        {
            SNDCSRENB = new CSRBit(this, "SNDCSRENB", 15);
            SNDCSRENB.SetOff();
        }
    }
    //--------------------------------------------------------------------------
    // Table data port: a word written to Value resets the table pointer, packets fill the table
    //--------------------------------------------------------------------------
    public class RegisterCNVDATA : ADCConvolutionRegister
    {
        public CSRFieldRW DATA;
        public RegisterCNVDATA(ADCRegisters mm, string _name, int _offset) : base(mm, _name, _offset)
        {
            DATA = new CSRFieldRW(this, "DATA", 0, 16);
            DATA.SValue = 0;
        }
        public uint Value
        {
            get { return DATA.SValue; }
            set { DATA.ForcedValue = (UInt16)value; }
        }
    }
    //--------------------------------------------------------------------------
    // Node ID of the table transfer and the 8-bit checksum of what the board received
    //--------------------------------------------------------------------------
    public class RegisterCNVID : ADCConvolutionRegister
    {
        public CSRField CNVID;
        public CSRFieldRO CSM;
        public RegisterCNVID(ADCRegisters mm, string _name, int _offset) : base(mm, _name, _offset)
        {
            CNVID = new CSRField(this, "CNVID", 0, 8);
            CNVID.SValue = 0;
            CSM = new CSRFieldRO(this, "CSM", 8, 8);
        }
    }
    //--------------------------------------------------------------------------
    // Register set of the dump image
    //--------------------------------------------------------------------------
    public class ADCDumpRegisters : ADCRegisters
    {
        public RegisterDUMPCSR DUMPCSR;
        public ADCDumpRegisters(LVDSModule _parent, string _name) : base(_parent, _name)
        {
            DUMPCSR = new RegisterDUMPCSR(this, "DUMPCSR", 0x02);
        }
    }
    //--------------------------------------------------------------------------
    // Dump control: record id, decimation factor, send enable
    //--------------------------------------------------------------------------
    public class RegisterDUMPCSR : ADCRegister
    {
        public CSRField ID;
        public CSRField DECIMATOR;
        public CSRBit SNDCSRENB;
        public RegisterDUMPCSR(ADCRegisters mm, string _name, int _offset) : base(mm, _name, (UInt32)_offset)
        {
            ID = new CSRField(this, "ID", 0, 8);
            ID.SValue = 0;
            DECIMATOR = new CSRField(this, "DECIMATOR", 8, 7);
            DECIMATOR.SValue = 0;
            SNDCSRENB = new CSRBit(this, "SNDCSRENB", 15);
            SNDCSRENB.SetOff();
        }
    }
}

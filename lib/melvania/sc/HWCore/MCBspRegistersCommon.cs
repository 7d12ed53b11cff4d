using System;

namespace melvania.sc.HWCore
{
    // Registers of the MCBSP/SPI register file that MCBspRegistersBase creates and the modules
    // drive. Field names and widths come from their users; bit positions are laid out in order.

    //--------------------------------------------------------------------------
    public class XTESTRegister : MCBspRegister
    {
        public CSRFieldRW DATA;
        public XTESTRegister(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            DATA = new CSRFieldRW(this, "DATA", 0, 16);
            DATA.SValue = 0;
        }

        /// <summary>
        /// Writes the pattern and reads it back: the register echoes it once the Xilinx is loaded.
        /// </summary>
        public bool Test(ushort pattern)
        {
            DATA.ForcedValue = pattern;
            return DATA.HValue == pattern;
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterISOCSR : MCBspRegister
    {
        public CSRBit SDRAMinit;
        public CSRBit ExternalOutputEnable;
        public RegisterISOCSR(MCBspRegisterSet mm, int _offset)
            : base(mm, "ISOCSR", _offset)
        {
            SDRAMinit = new CSRBit(this, "SDRAMinit", 0);
            SDRAMinit.SValue = 0;
            ExternalOutputEnable = new CSRBit(this, "ExternalOutputEnable", 1);
            ExternalOutputEnable.SValue = 0;
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterSPICSR : MCBspRegister
    {
        public CSRBit TXENB;
        public RegisterSPICSR(MCBspRegisterSet mm, int _offset)
            : base(mm, "SPICSR", _offset)
        {
            TXENB = new CSRBit(this, "TXENB", 0);
            TXENB.SValue = 0;
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterDATCSR : MCBspRegister
    {
        public CSRBit ADC_Enable;
        public CSRBit CBUSD_Enable;
        public CSRBit Xtim_Enable;
        public CSRBit BW63_Enable;
        /// <summary>
        /// Stream enable of each encoder channel (ASTRM index).
        /// </summary>
        public CSRBit[] ANGX_Enable;
        public RegisterDATCSR(MCBspRegisterSet mm, int _offset)
            : base(mm, "DATCSR", _offset)
        {
            ADC_Enable = new CSRBit(this, "ADC_Enable", 0);
            ADC_Enable.SValue = 0;
            CBUSD_Enable = new CSRBit(this, "CBUSD_Enable", 1);
            CBUSD_Enable.SValue = 0;
            Xtim_Enable = new CSRBit(this, "Xtim_Enable", 2);
            Xtim_Enable.SValue = 0;
            BW63_Enable = new CSRBit(this, "BW63_Enable", 3);
            BW63_Enable.SValue = 0;
            ANGX_Enable = new CSRBit[5];
            for (int i = 0; i < ANGX_Enable.Length; i++)
            {
                ANGX_Enable[i] = new CSRBit(this, "ANGX_Enable" + i, 4 + i);
                ANGX_Enable[i].SValue = 0;
            }
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterFIFOCTR : MCBspRegister
    {
        public CSRBit ZERPTR;
        public CSRFieldRO FIFODEPTH;
        public RegisterFIFOCTR(MCBspRegisterSet mm, int _offset)
            : base(mm, "FIFOCTR", _offset)
        {
            ZERPTR = new CSRBit(this, "ZERPTR", 15);
            ZERPTR.SValue = 1;
            FIFODEPTH = new CSRFieldRO(this, "FIFODEPTH", 0, 15);
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterFIFODEPTH : MCBspRegister
    {
        public CSRFieldRO AVGDEPTH;
        public CSRFieldRO MAXDEPTH;
        public CSRBitWO STATRESET;
        public RegisterFIFODEPTH(MCBspRegisterSet mm, int _offset)
            : base(mm, "FIFODEPTH", _offset)
        {
            AVGDEPTH = new CSRFieldRO(this, "AVGDEPTH", 0, 8);
            MAXDEPTH = new CSRFieldRO(this, "MAXDEPTH", 8, 7);
            STATRESET = new CSRBitWO(this, "STATRESET", 15);
            STATRESET.SValue = 0;
        }
    }
    //--------------------------------------------------------------------------
    /// <summary>
    /// Write-only data port: a word written to Value, or a packet of bytes sent in one group.
    /// </summary>
    public class MCBspDataRegisterWO : MCBspRegister
    {
        public CSRFieldWO DATA;
        public MCBspDataRegisterWO(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            DATA = new CSRFieldWO(this, "DATA", 0, 16);
        }

        public uint Value
        {
            get { return DATA.SValue; }
            set { DATA.SValue = value; }
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterADCCMD : MCBspRegister
    {
        public CSRBitWO XIL_PROG;
        public CSRBit LoadEnable;
        public CSRBit LVDSEnable;
        public CSRFieldRW CCLK_Divider;
        public CSRBitWO PSINC;
        public CSRBitWO STATCLR;
        public CSRBit STATMD;
        public CSRBitRO DONE;
        public CSRBitRO DCMOK;
        public RegisterADCCMD(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            XIL_PROG = new CSRBitWO(this, "XIL_PROG", 0);
            XIL_PROG.SValue = 0;
            LoadEnable = new CSRBit(this, "LoadEnable", 1);
            LoadEnable.SValue = 0;
            LVDSEnable = new CSRBit(this, "LVDSEnable", 2);
            LVDSEnable.SValue = 0;
            CCLK_Divider = new CSRFieldRW(this, "CCLK_Divider", 3, 4);
            CCLK_Divider.SValue = 0;
            PSINC = new CSRBitWO(this, "PSINC", 7);
            PSINC.SValue = 0;
            STATCLR = new CSRBitWO(this, "STATCLR", 8);
            STATCLR.SValue = 0;
            STATMD = new CSRBit(this, "STATMD", 9);
            STATMD.SValue = 0;
            DONE = new CSRBitRO(this, "DONE", 14);
            DCMOK = new CSRBitRO(this, "DCMOK", 15);
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterUARTCSR : MCBspRegister
    {
        public CSRBitRO FULL;
        public CSRBitReset OVF;
        public RegisterUARTCSR(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            FULL = new CSRBitRO(this, "FULL", 0);
            OVF = new CSRBitReset(this, "OVF", 1);
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterUARTDAT : MCBspRegister
    {
        public CSRFieldWO XMT;
        public CSRFieldRO RCV;
        public CSRBitRO VALID;
        public RegisterUARTDAT(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            // XMT and RCV share the data bits, as in BBUSD.
            XMT = new CSRFieldWO(this, "XMT", 0, 8);
            RCV = new CSRFieldRO(this, "RCV", 0, 9);
            VALID = new CSRBitRO(this, "VALID", 15);
        }
    }
    //--------------------------------------------------------------------------
    /// <summary>
    /// Control of the 9-bit UART to the deflection DSP.
    /// </summary>
    public class RegisterUARTXCSR : MCBspRegister
    {
        public CSRBit BIT9OFF;
        public CSRBitRO EMPTY;
        public RegisterUARTXCSR(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            BIT9OFF = new CSRBit(this, "BIT9OFF", 0);
            BIT9OFF.SValue = 0;
            EMPTY = new CSRBitRO(this, "EMPTY", 1);
        }
    }
    //--------------------------------------------------------------------------
    /// <summary>
    /// Data of the 9-bit UART to the deflection DSP; with WDIV set the data bits load the baud
    /// divider.
    /// </summary>
    public class RegisterUARTXDAT : MCBspRegister
    {
        public CSRFieldWO XMT;
        public CSRFieldOverlappedWO DIV;
        public CSRBitWO BIT9XMT;
        public CSRBitWO WDIV;
        public CSRBitWO BREAK;
        public CSRFieldRO RCV;
        public CSRBitRO BIT9RCV;
        public CSRBitRO PARERR;
        public CSRBitRO VALID;
        public RegisterUARTXDAT(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            XMT = new CSRFieldWO(this, "XMT", 0, 8);
            DIV = new CSRFieldOverlappedWO(this, "DIV", 0, 8);
            BIT9XMT = new CSRBitWO(this, "BIT9XMT", 8);
            WDIV = new CSRBitWO(this, "WDIV", 9);
            BREAK = new CSRBitWO(this, "BREAK", 10);
            RCV = new CSRFieldRO(this, "RCV", 0, 8);
            BIT9RCV = new CSRBitRO(this, "BIT9RCV", 8);
            PARERR = new CSRBitRO(this, "PARERR", 14);
            VALID = new CSRBitRO(this, "VALID", 15);
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterCBUSCTR : MCBspRegister
    {
        public CSRFieldRW MODE;
        public CSRFieldRW PRESC;
        public CSRFieldRW DELAY;
        public RegisterCBUSCTR(MCBspRegisterSet mm, int _offset)
            : base(mm, "CBUSCTR", _offset)
        {
            MODE = new CSRFieldRW(this, "MODE", 0, 2);
            MODE.SValue = 0;
            PRESC = new CSRFieldRW(this, "PRESC", 2, 6);
            PRESC.SValue = 0;
            DELAY = new CSRFieldRW(this, "DELAY", 8, 8);
            DELAY.SValue = 0;
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterCBUSXDAT1 : MCBspRegister
    {
        public CSRFieldRW CBUS_ADR;
        public CSRFieldRW CBUS_CMD;
        public RegisterCBUSXDAT1(MCBspRegisterSet mm, int _offset)
            : base(mm, "CBUSXDAT1", _offset)
        {
            CBUS_ADR = new CSRFieldRW(this, "CBUS_ADR", 0, 8);
            CBUS_CMD = new CSRFieldRW(this, "CBUS_CMD", 8, 8);
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterCBUSXDAT2 : MCBspRegister
    {
        public CSRFieldRW CBUS_P0;
        public CSRFieldRW CBUS_P1;
        public RegisterCBUSXDAT2(MCBspRegisterSet mm, int _offset)
            : base(mm, "CBUSXDAT2", _offset)
        {
            CBUS_P0 = new CSRFieldRW(this, "CBUS_P0", 0, 8);
            CBUS_P1 = new CSRFieldRW(this, "CBUS_P1", 8, 8);
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterDBGTOOL : MCBspRegister
    {
        public CSRFieldRW V;
        public RegisterDBGTOOL(MCBspRegisterSet mm, int _offset)
            : base(mm, "DBGTOOL" + _offset, _offset)
        {
            V = new CSRFieldRW(this, "V", 0, 16);
            V.SValue = 0;
        }
    }
    //--------------------------------------------------------------------------
    public class RegisterDBGT0 : MCBspRegister
    {
        public CSRBit SW0;
        public CSRBit SW1;
        public RegisterDBGT0(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            SW0 = new CSRBit(this, "SW0", 0);
            SW0.SValue = 0;
            SW1 = new CSRBit(this, "SW1", 1);
            SW1.SValue = 0;
        }
    }
    //--------------------------------------------------------------------------
    /// <summary>
    /// Hall emulation shift of one encoder channel.
    /// </summary>
    public class RegisterHESHIFT : MCBspRegister
    {
        public CSRFieldRW OFFSET;
        public CSRFieldRW SSEL;
        public CSRBitWO CATCH;
        public CSRFieldRO HSEL;
        public RegisterHESHIFT(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            OFFSET = new CSRFieldRW(this, "OFFSET", 0, 10);
            OFFSET.SValue = 0;
            SSEL = new CSRFieldRW(this, "SSEL", 10, 2);
            SSEL.SValue = 0;
            CATCH = new CSRBitWO(this, "CATCH", 12);
            CATCH.SValue = 0;
            HSEL = new CSRFieldRO(this, "HSEL", 13, 3);
        }
    }
    //--------------------------------------------------------------------------
    /// <summary>
    /// Hall emulation step of one encoder channel: encoder counts per hall step and the forced
    /// hall phase.
    /// </summary>
    public class RegisterHESTEP : MCBspRegister
    {
        public enum HallPhase { H0 = 0, H1, H2, H3, H4, H5, H6, H7 }

        public CSRFieldRW ISTEP;
        public CSRFieldRW HALL;
        public CSRBit FORCE;
        public RegisterHESTEP(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            ISTEP = new CSRFieldRW(this, "ISTEP", 0, 12);
            ISTEP.SValue = 0;
            HALL = new CSRFieldRW(this, "HALL", 12, 3);
            HALL.SValue = 0;
            FORCE = new CSRBit(this, "FORCE", 15);
            FORCE.SValue = 0;
        }

        /// <summary>
        /// Encoder counts of one hall step: 6 hall steps per pole pair, SSEL selecting 1, 2, 4 or 8
        /// pole pairs. False when the result does not fit the field.
        /// </summary>
        public bool CalculateISTEP(uint countsPerRevolution, ushort ssel, out ushort istep)
        {
            uint steps = 6u << ssel;
            uint v = countsPerRevolution / steps;
            istep = (ushort)v;
            return v > 0 && v < (1u << 12);
        }
    }
}

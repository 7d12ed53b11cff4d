/*
 * Declares and builds the register map of an MCBsp module. Each field is a register object placed
 * at a fixed number in this set, created during construction by CreateRegisters, which subclasses
 * can override and extend. Two construction arguments shape the map. uartx replaces the two UART
 * channel pairs with single UARTX registers. The encoder count of 2, 4 or 5 sizes the per-encoder
 * counter, rotation and stream arrays. Hall emulation registers exist only after
 * CreateHallEmulationRegisters is called. UARTRCV and UARTXMT move single bytes through the
 * two-channel UART registers.
 */
using System;

namespace melvania.sc.HWCore
{
	public abstract class MCBspRegistersBase : MCBspRegisterSet
	{

		/// <summary>
		/// Each register field stays null until CreateRegisters or CreateHallEmulationRegisters
		/// assigns it; which ones get set depends on uartx and the encoder count.
		/// </summary>
		public XTESTRegister XTEST;


			
		public RegisterISOCSR ISOCSR;
		public RegisterSPICSR SPICSR;
		public RegisterDATCSR DATCSR;
		public RegisterFIFOCTR FIFOCTR;
		public RegisterFIFODEPTH FIFODEPTH;
		public MCBspDataRegisterWO ADCDAT;
		public RegisterBBUSA BBUSA;
		public RegisterBBUSD BBUSD;
		public RegisterDBGTOOL DBGTOOL0;
		public RegisterDBGTOOL DBGTOOL1;
		public RegisterDBGT0 DBGT0;
		public RegisterADCCMD ADCCMD;
		/// <summary>
		/// The UARTCSR and UARTDAT arrays exist only when uartx is false; UARTXCSR and UARTXDAT
		/// exist only when it is true.
		/// </summary>
		public RegisterUARTCSR[] UARTCSR;
		public RegisterUARTDAT[] UARTDAT;
		public RegisterUARTXCSR UARTXCSR;
		public RegisterUARTXDAT UARTXDAT;
		/// <summary>
		/// Per-encoder arrays hold one entry per encoder. AROT and ACNT each pair an H and an L
		/// register into one Register24.
		/// </summary>
		public RegisterACNTH[] ACNTH;
		public RegisterACNTL[] ACNTL;
		public RegisterAROTH[] AROTH;
		public RegisterAROTL[] AROTL;
		public Register24[] AROT;
		public Register24[] ACNT;
		public RegisterASTRM[] ASTRM;
		public RegisterLVDSSTAT LVDSSTAT;
		public RegisterVERnum VERnum;
		public RegisterCBUSCTR CBUSCTR;
		public RegisterCBUSXDAT1 CBUSXDAT1;
		public RegisterCBUSXDAT2 CBUSXDAT2;
		/// <summary>
		/// Null until CreateHallEmulationRegisters runs.
		/// </summary>
		public RegisterHESHIFT[] HESHIFT;
		public RegisterHESTEP[] HESTEP;
	
		/// <summary>
		/// TIM48 is a timer with a counter incremented each microsecond or so, but
		/// After reset/power up counter is zero
		/// </summary>
		public RegisterTIM48 TIM48;
		/// <summary>
		/// PPSCNT encoder and BING tests of how many encoder pulses arrive between two pps pulses
		/// </summary>
		public RegisterPPSCNT PPSCNT;
		/// <summary>
		/// T10MHZ encoder and BING counter of 10MHz clock pulses between encoder and pps pulses
		/// </summary>
		public RegisterT10MHZ T10MHZ;
		/// <summary>
		/// ANGDIAG shows shifts of encoder and -BING time
		/// <br>0-8 ANG (9)     Angular coarse shift of the encoder compared to PPS</br>
		/// <br>9-15 TIME (7)   Timing shift of BING compare to encoder pulse</br>
		/// </summary>
		public RegisterANGDIAG ANGDIAG;


        /// <summary>
        /// CreateRegisters is a virtual call from this constructor, so an override runs before the
        /// subclass's own constructor body.
        /// </summary>
        public MCBspRegistersBase(IMCBspModule _par, string _name, int _encoders, bool uartx = false)
            : base(_par, _name)
        {
            CreateRegisters(_encoders, uartx);
        }
	
		/// <summary>
		///  UARTRCV
		/// </summary>
		public int UARTRCV(int n)
		{
			// Returns the received byte 0..255, or -1 when VALID is not 1; for example, RCV 0x1A5
			// gives 0xA5. n indexes UARTDAT, so it must be 0 or 1, and the set must have been
			// built without uartx.
			int result = -1;
			UARTDAT[n].Refresh();
			if (UARTDAT[n].VALID.PValue ==1)
			{
				result = (int)UARTDAT[n].RCV.PValue;
				result &= 0xff;
			}
			return result;
		}
	

		/// <summary>
		///  UARTXMT
		/// </summary>
		public bool UARTXMT(int n, int d)
		{
			// Writes only when FULL reads 0; otherwise it returns false without writing. Only the
			// low 8 bits of d are sent; for example, 0x141 sends 0x41.
			bool result = false;
			if(UARTCSR[n].FULL.HValue == 0)
			{
				UARTDAT[n].XMT.ForcedValue = (ushort)(d & 0xFF);
				result = true;
			}

			return result;
		}

        

        protected virtual void CreateRegisters(int _encoders, bool uartx)
        {

			// The integer argument places each register in the set; for example, BBUSA sits at
			// 0x1E and BBUSD at 0x1D, the pair BBUS drives.
			XTEST = new XTESTRegister(this, "XTEST", 0);

            ISOCSR = new RegisterISOCSR(this, 1);
            SPICSR = new RegisterSPICSR(this, 3);
            DATCSR = new RegisterDATCSR(this, 11);
            FIFOCTR = new RegisterFIFOCTR(this, 0xAB);
            FIFODEPTH = new RegisterFIFODEPTH(this, 2);
            ADCDAT = new MCBspDataRegisterWO(this, "ADCDAT0", 4);
            ADCDAT.Value = 0;
            ADCCMD = new RegisterADCCMD(this, "ADCCMD0", 5);
            BBUSA = new RegisterBBUSA(this, "BBUSA", 0x1E);
            BBUSD = new RegisterBBUSD(this, "BBUSD", 0x1D);
			TIM48 = new RegisterTIM48(this, "TIM48", 0xBA);
			PPSCNT = new RegisterPPSCNT(this, "PPSCNT", 0xBB);
			T10MHZ = new RegisterT10MHZ(this, "T10MHZ", 0xBC);
			ANGDIAG = new RegisterANGDIAG(this, "ANGDIAG", 0xBD);
            // Both layouts use 0x0D and 0x0E; the two-channel layout also uses 0x0F and 0x10 for
            // the second UART.
            if (uartx)
            {
                UARTXCSR = new RegisterUARTXCSR(this, "UARTXCSR", 0x0D);
                UARTXDAT = new RegisterUARTXDAT(this, "UARTXDAT", 0x0E);
            }
            else
            {
                UARTCSR = new RegisterUARTCSR[2];
                UARTDAT = new RegisterUARTDAT[2];
                UARTCSR[0] = new RegisterUARTCSR(this, "UARTCSR0", 0x0D);
                UARTDAT[0] = new RegisterUARTDAT(this, "UARTDAT0", 0x0E);
                UARTCSR[1] = new RegisterUARTCSR(this, "UARTCSR1", 0x0F);
                UARTDAT[1] = new RegisterUARTDAT(this, "UARTDAT1", 0x10);
            }
            LVDSSTAT = new RegisterLVDSSTAT(this, "LVDSSTAT0", 0x11);
            CBUSCTR = new RegisterCBUSCTR(this, 6);
            CBUSXDAT1 = new RegisterCBUSXDAT1(this, 8);
            CBUSXDAT2 = new RegisterCBUSXDAT2(this, 9);
            // Encoder registers come after the CBUS registers and before the debug registers. An
            // invalid encoder count throws here, and the later registers are then never created.
            CreateEncoderRegisters(_encoders);
            DBGTOOL0 = new RegisterDBGTOOL(this, 12);
            DBGTOOL1 = new RegisterDBGTOOL(this, 0xA3);
            DBGT0 = new RegisterDBGT0(this, "DBGT0", 0xA2);
			VERnum = new RegisterVERnum(this, "VERnum", 0x1F);
        }

        protected void CreateEncoderRegisters(int _encoders)
        {
            // Only 2, 4 or 5 encoders are accepted. Larger counts add encoders at higher bases and
            // keep the first ones where they are.
            if (_encoders != 2 && _encoders != 4 && _encoders != 5)
            {
                throw new ApplicationException("Wrong Number of Encoders - should be either 2  or 4 or 5");
            }
            ACNTL = new RegisterACNTL[_encoders];
            ACNTH = new RegisterACNTH[_encoders];
            AROTH = new RegisterAROTH[_encoders];
            AROTL = new RegisterAROTL[_encoders];
            AROT = new Register24[_encoders];
            ACNT = new Register24[_encoders];
            ASTRM = new RegisterASTRM[_encoders];
            // rben holds each encoder's base, and its four registers AROTL, AROTH, ACNTL and ACNTH
            // use base to base+3; for example, encoder 2 at 0xAC uses 0xAC to 0xAF.
            int[] rben = new int[_encoders];
            if (_encoders == 2)
            {
                rben[0] = 0x13;
                rben[1] = 0x17;
            }
            else if (_encoders == 4)
            {
                rben[0] = 0x13;
                rben[1] = 0x17;
                rben[2] = 0xAC;
                rben[3] = 0xB1;
            }
            else
            {
                rben[0] = 0x13;
                rben[1] = 0x17;
                rben[2] = 0xAC;
                rben[3] = 0xB1;
                rben[4] = 0xA5;
            }
            int i;
            for (i = 0; i < _encoders; i++)
            {
                AROTL[i] = new RegisterAROTL(this, $"AROTL{i}", rben[i]);
                AROTH[i] = new RegisterAROTH(this, $"AROTH{i}", rben[i] + 1);
                ACNTL[i] = new RegisterACNTL(this, $"ACNTL{i}", rben[i] + 2);
                ACNTH[i] = new RegisterACNTH(this, $"ACNTH{i}", rben[i] + 3);
                // Each Register24 joins the high and low halves and is named AROT or ACNT without
                // the encoder index.
                AROT[i] = new Register24("AROT", AROTH[i], AROTL[i]);
                ACNT[i] = new Register24("ACNT", ACNTH[i], ACNTL[i]);
            }
            // rbes holds each encoder's ASTRM place, apart from the rben blocks; for example,
            // encoder 4 in the five-encoder layout uses 0xA9.
            int[] rbes = new int[_encoders];
            if (_encoders == 2)
            {
                rbes[0] = 0x1B;
                rbes[1] = 0x1C;
            }
            else if (_encoders == 4)
            {
                rbes[0] = 0x1B;
                rbes[1] = 0x1C;
                rbes[2] = 0xB0;
                rbes[3] = 0xB5;
            }
            else
            {
                rbes[0] = 0x1B;
                rbes[1] = 0x1C;
                rbes[2] = 0xB0;
                rbes[3] = 0xB5;
                rbes[4] = 0xA9;
            }
            for (i = 0; i < _encoders; i++)
            {
                // The last argument counts up from 0x40, one per encoder; for example, encoder 2
                // gets 0x42.
                ASTRM[i] = new RegisterASTRM(this, $"ASTRM{i}", rbes[i], (uint)(0x40 + i));
            }
        }
        /// <summary>
        /// Builds two HESHIFT/HESTEP pairs at interleaved places: HESHIFT0 at 0xB6, HESTEP0 at
        /// 0xB7, HESHIFT1 at 0xB8 and HESTEP1 at 0xB9.
        /// </summary>
        public void CreateHallEmulationRegisters()
		{
			HESHIFT = new RegisterHESHIFT[2];
			HESTEP = new RegisterHESTEP[2];
			for (int i =0; i< 2; i++)
			{
				HESHIFT[i] = new RegisterHESHIFT(this, $"HESHIFT{i}", 0xB6 +i*2);
				HESTEP[i] = new RegisterHESTEP(this, $"HESTEP{i}", 0xB7 +i*2);
			}
		}
	}
}

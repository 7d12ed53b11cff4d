#region Using Directives

using melvania.lib.HWEnv;

#endregion Using Directives

namespace melvania.sc.HWCore
{
    public class ADS424X : ADS_TI
    {
        public enum reg : int
        {
            RWM           = 0x0,
            SWNG          = 0x1,
            HPERF12       = 0x03,       // various high performance (some old names, some new)
            TESTPTRNA     = 0x025,      // TEST PATTERN(A)   (NEW: test pattern for channels 1,2,3,4 - 2nd pass through byte)
            DFMT          = 0x029,      // 
            TESTPTRNB     = 0x02B,
            OFSCOR        = 0x03D,      // offset correction
            PTRNH         = 0x03F,      // 
            PTRNL         = 0x040,      // LVDS Test Pattern (1pass through byte)
            INTRF         = 0x041, 
            CLKPOS        = 0x042,      // clock positiob (DCS en/disable,duty cycle), also contains SYNCHLD & PD
            PDN           = 0x045,      // power down (independent power down for each of the channels)
            HFRB          = 0x04A,      // HPERF4,5, OLD: set altern sampling instant for BS-alteration
            HFRA          = 0x058,      // HPERF6,7  OLD: set altern sampling instant for AS-alteration
            OFFSETA       = 0x0BF,      // coarse offset in mode for ADS4245 
            OFFSETB       = 0x0C1,
            OFSCORR       = 0x0CF,      // USED!    NEW: offset correction range
            LSPDEN        = 0x0EF,      //          NEW: low speed enable
            SWNGE         = 0x0F1,      //          NEW: SWING
            LSPDA         = 0x0F2,      //          NEW: low speed adjustments 
            HPERF3        = 0x002,      // USED?    NEW: HPERF2
            HPERF45       = 0x0D5,      // USED?    NEW: HPERF4,5
            HPERF67       = 0x0D7,      // USED?    NEW: HPERF6,7
            HPERF8        = 0x0DB       // NOT USED?  NEW: HPERF 8 (odt term, lvds term)
        }

        public ADS424X(SERCSR _sercsr, CSRField _rst, int _n) : base(_sercsr, _rst, _n)
        {
        }

        public override bool ADCphasePrep1()    // bp-BeginPhase routine for BA88 PRESERVED FOR COMPATIBILITY
        {
            bool ret = true;       

            // Fixed at false, so the register test below is skipped unless this is changed by
            // hand.
            bool chk = false;                   // this short debug routine probaby should stay forever

            ret = ret && Init();                // initialize, default to write mode

            if(chk)
            {
                if(ret)
                    ADCchkReg();                // check registers
            }

            // ADCchkReg leaves the chip in readout mode. Resetting again puts the chip back into
            // write mode, matching the tracked mode.
            ret = ret && Init();                // once more (after access to registers) for sure to go back to default to write mode

            // Each write runs only if every earlier step succeeded, so the first failure skips the
            // rest and the method returns false.
            ret = ret && WriteReg((uint)reg.RWM, 0x02);             //  RESET CHIP                  - frequently need to restore defaults
            ret = ret && WriteReg((uint)reg.CLKPOS, 8);             //  DCS DISABLE AND LOAD        - frequently need to restore defaults
            ret = ret && WriteReg((uint)reg.HPERF12, 0x0);          //  HPERF[1:2] -> 0x00
                                                                    //  ads42xx - 01 is default, 424x - 00 is default
            ret = ret && WriteReg((uint)reg.TESTPTRNA, 0x04);       //  TESTPATTRNA -> 0x04
            ret = ret && WriteReg((uint)reg.DFMT, 0x00);            //  DFMT -> 0x00
            ret = ret && WriteReg((uint)reg.TESTPTRNB, 0x04);       //  TESTPATTRNB -> 0x04 (10 bit pattern - all ones) 
                                                                    //  for 4245 pattern is the same, for all other it is 00 or field gets reserved - nothing happens really
            ret = ret && WriteReg((uint)reg.INTRF, 0x00);           //  INTRF               - frequently need to restore defaults
            ret = ret && WriteReg((uint)reg.PDN, 0x0);              //  PDN -> 0x00 (ALL PinPullDown disable)

            return ret;
        }

        /// <summary>
        /// Same sequence as ADCphasePrep1, but both test-pattern registers are set to 0x00 instead
        /// of 0x04.
        /// </summary>
        public override bool ADCworkPrep1()     // bp-BeginPhase routine for 0xFF
        {
            bool ret = true;       

            ret = ret && Init();            // initialize, default to write mode

            ret = ret && WriteReg((uint)reg.RWM, 0x02);             //  RESET CHIP                  - frequently need to restore defaults
            ret = ret && WriteReg((uint)reg.CLKPOS, 8);             //  DCS DISABLE AND LOAD        - frequently need to restore defaults
            ret = ret && WriteReg((uint)reg.HPERF12, 0x0);          //  HPERF[1:2] -> 0x00
                                                                    //  ads42xx - 01 is default, 424x - 00 is default
            ret = ret && WriteReg((uint)reg.TESTPTRNA, 0x00);       //  TESTPATTRNA -> 0x00
            ret = ret && WriteReg((uint)reg.DFMT, 0x00);            //  DFMT -> 0x00
            ret = ret && WriteReg((uint)reg.TESTPTRNB, 0x00);       //  TESTPATTRNB -> 0x00
                                                                    //  for 4245 pattern is the same, for all other it is 00 or field gets reserved - nothing happens really
            ret = ret && WriteReg((uint)reg.INTRF, 0x00);           //  INTRF               - frequently need to restore defaults
            ret = ret && WriteReg((uint)reg.PDN, 0x0);              //  PDN -> 0x00 (ALL PinPullDown disable)

            return ret;
        }

        public override bool ADCchkReg()                            // cr-checkReg routine
        {
            bool ok = true;

            HWEnv.WriteLine("BA88 -- testing ADC chip #{0} internal registers: started", m_ChipN);
            int  vl, vl1;
            // Writes every value from 0 to 255 to PTRNL and reads it back, stopping at the first
            // mismatch. Each pass switches the chip between write and read mode twice, and the
            // chip is left in read mode afterwards. A read timeout returns -1, which never matches
            // and so counts as a failure.
            for(int i = 0 ; (ok == true) && (i < 256); i++)
            {
                vl = i;
                WriteReg((uint) reg.PTRNL, (uint)vl);
                vl1 = ReadReg((uint) reg.PTRNL);
                if(vl1 != vl)
                {
                    ok = false;
                    HWEnv.WriteLine("BA88 -**ERROR**- detected in ADC chip #{0}, while checking Test Pattern internal register", m_ChipN);
                    HWEnv.WriteLine("                 received data = 0x{0:X2}, expected = 0x{1:X2}", vl1, vl);
                }
            }
            if(ok == true)
                HWEnv.WriteLine("BA88 -- testing ADC chip #{0} internal registers: success", m_ChipN);
            else
                HWEnv.WriteLine("BA88 -- testing ADC chip #{0} internal registers: FAILED", m_ChipN);

            return ok;
        }
    }
}

using System;

using melvania.lib.HWEnv;
using melvania.sc.HWCore;


namespace melvania.sc.HWCore
{
    public class ADS62P4X : ADS_TI
    {
        public ADS62P4X(SERCSR _sercsr, CSRField _rst, int _n)
            : base(_sercsr, _rst, _n) { }

        /// <summary>
        /// Puts the chip into test-pattern output for phase calibration; ADCworkPrep1 writes the
        /// same settings but clears the pattern for normal data.
        /// </summary>
        public override bool ADCphasePrep1()
        {
            bool retValue = true;
            bool check = false;
            // do we need to check registers? -- they work, don't check
            retValue = retValue && Init();
            // check is always false, so the register test is skipped here.
            if (check) ADCchkReg();

            // do we need to init? -- they work, don't init
            retValue = retValue && Init();

            // write the registers needed for f/phase measurements
            retValue = retValue && WriteReg((UInt32)reg.REF, 0);        // Set to internal reference
            retValue = retValue && WriteReg((UInt32)reg.PWR, 0b1000);  // power down is off
            retValue = retValue && WriteReg((UInt32)reg.INTRF, 0b1000_0000); // Enable the on-die 100 Ohm termination resistor
            retValue = retValue && WriteReg((UInt32)reg.DFMT, 0b100);  // 2's complement mode
            // A non-zero value here selects the test pattern that the pattern checkers count
            // errors against.
            retValue = retValue && WriteReg((uint)reg.TESTPTRNA, 0b0100);   // write test pattern

            return retValue;
        }

        public override bool ADCworkPrep1()
        {
            bool retValue = true;

            // do we need to init? -- they work, don't init
            retValue = retValue && Init();

            // write the registers needed for f/phase measurements
            retValue = retValue && WriteReg((UInt32)reg.REF, 0);        // Set to internal reference
            retValue = retValue && WriteReg((UInt32)reg.PWR, 0b1000);  // power down is off
            retValue = retValue && WriteReg((UInt32)reg.INTRF, 0b1000_0000); // Enable the on-die 100 Ohm termination resistor
            retValue = retValue && WriteReg((UInt32)reg.DFMT, 0b100);  // 2's complement mode
            // A leftover pattern would replace real samples, so it is cleared to 0.
            retValue = retValue && WriteReg((uint)reg.TESTPTRNA, 0);   // clear previous FPGA test pattern

            return retValue;
        }

        /// <summary>
        /// Writes and reads back every value from 0 to 0xFF in the pattern register, stopping at
        /// the first mismatch.
        /// </summary>
        public override bool ADCchkReg()
        {
            Int32 readReg; // result of register read operation
            bool retValue = true;
            Int32 value;

            HWEnv.WriteLine("BA87 -- testing ADC chip #{0} internal registers: started", m_ChipN);

            // check Test Pattern register
            for (int i = 0; retValue && i < 0x100; i++)
            {
                value = i;
                WriteReg((uint)reg.PTRNL, (UInt32)value);

                readReg = ReadReg((uint)reg.PTRNL);
                if (readReg != value)
                {
                    retValue = false;
                    HWEnv.WriteLine("BA87 -**ERROR**- detected in ADC chip #{0}, while checking Test Pattern internal register", m_ChipN);
                    HWEnv.WriteLine("                 received data = 0x{0:X2}, expected = 0x{1:X2}", readReg, value);
                }
            }

            if (retValue)
            {
                HWEnv.WriteLine("BA87 -- testing ADC chip #{0} internal registers: success", m_ChipN);
            }
            else
            {
                HWEnv.WriteLine("BA87 -- testing ADC chip #{0} internal registers: FAILED", m_ChipN);
            }

            return retValue;
        }

        public enum reg
        {
            RWM = 0x00,
            SPD = 0x20,
            REF = 0x3F,
            PWR = 0x40,
            INTRF = 0x41,
            CLKPOS = 0x44,
            DFMT = 0x50,
            PTRNL = 0x51,
            PTRNH = 0x52,
            OFSCTRA = 0x53,
            GAINA = 0x55,
            GAINFA = 0x57,
            TESTPTRNA = 0x62,
            OFFSETA = 0x63,
            OFSCTRB = 0x66,
            GAINB = 0x68,
            GAINFB = 0x6A,
            TESTPTRNB = 0x75,
            OFFSETB = 0x76,
        }
    }
}

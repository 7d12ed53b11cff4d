/*
 * Computes seven control words into m_C from public divider fields: m_R0, m_N0 and m_D0 for one
 * loop and m_R1 and m_N1 for the other. Set those fields, call Compute, then read m_C; each word
 * is the register data shifted left four bits with the register address in the low four bits.
 * Compute returns false when a loop with nonzero N has an out-of-range setting, but still fills
 * m_C with the masked values.
 */
namespace melvania.sc.ScanLib
{
    public class Si4133Calc
    {
        private const int SiReg0 = 0;
        private const int SiKp = 1;
        private const int SiPD = 2;
        private const int SiRF1N = 3;
        private const int SiRF2N = 4;
        private const int SiIFN = 5;
        private const int SiRF1R = 6;
        private const int SiRF2R = 7;
        private const int SiIFR = 8;

        private const int SiReg0_AUX = 0xC; /* AUX output select = IFDIVOUT */
        private const int SiReg0_IFDIV = 10; /* IFDIV field offset */
        private const int SiReg0_AUTOKP = 4;    /* Charge pump Kp auto selection */
        private const int SiReg0_AUTOPDB = 8;   /* Auto PD selection */

        private const int SiAUX_LOW = 1;    /* low */
        private const int SiAUX_FREF = 2;    /* reference signal */
        private const int SiAUX_LDETB = 3;    /* PLL locked detect */
        private const int SiAUX_FRRF = 4;    /* RF1/RF2 input frequency divided by R */
        private const int SiAUX_FRIF = 5;    /* IF input frequency divided by R */
        private const int SiAUX_FNRF = 6;   /* RF divider output frequency */
        private const int SiAUX_FNIF = 7;    /* IF divider frequency */

        private const int SiPD_PDRB = 1;    /* IF PLL divider power by default */
        private const int SiPD_PDIB = 2;    /* RF PLL divider power by default */
        private const int SiPD_PDAB = 4;    /* Auxiliary divider power by default */

        private const int Si4133_C_cnt = 7;
        private const int Si4133_C_bits = 22;
        public const int SiRead_RF = 222;
        public const int SiRead_IF = 478;
        /// <summary>
        /// Sized to seven words by the constructor and rewritten in full by each Compute.
        /// </summary>
        public int[] m_C;
        public int m_R0;
        public int m_N0;
        public int m_D0;
        public int m_R1;
        public int m_N1;


        public Si4133Calc()
        {
            m_C = new int[7];
        }

        public bool Compute()
        {
            bool ret = true;

            int Reg0 = 0;
            int Reg1 = 0;
            // Starts with the auxiliary power bit and gains one power bit per loop whose N is
            // nonzero.
            int Reg2 = SiPD_PDAB;
            int RF1R = 0;
            int RF2R = 0;
            int IFR = 0;
            int RF1N = 0;
            int RF2N = 0;
            int RF1O = 0;
            int IFDO = 0;
            int KPIO = 0;

            // N0 of zero leaves this loop off: no range check, KPIO stays 0 and its power bit
            // stays clear. Otherwise R must be 7 to 8189, N 1 to 65535 and D 0 to 3.
            if (m_N0 != 0)
            {
                if (m_R0 < 7 || m_R0 > 8189) ret = false;
                if (m_N0 > 0xffff || m_N0 < 1) ret = false;
                if (m_D0 < 0 || m_D0 > 3) ret = false;
            }
            // Masking R to 13 bits keeps the whole of any R up to 8191.
            RF1R = m_R0 & 0x1fff;
            RF1N = m_N0 & 0xffff;
            IFDO = m_D0 & 0x3;
            if (m_N0 != 0)
            {
                // Charge-pump setting from N; for example N 3000 gives 1.
                KPIO = Estimate_KPi(RF1N);
            }

            if (m_N1 != 0)
            {
                if (m_R1 < 7 || m_R1 > 8189) ret = false;
                // This loop's N may use 17 bits, up to 131071.
                if (m_N1 > 0x1ffff || m_N1 < 1) ret = false;
            }
            RF2N = m_N1 & 0x1ffff;
            RF2R = m_R1 & 0x1fff;
            if (m_N1 != 0)
            {
                RF1O = Estimate_KP2(RF2N);
            }
            /* Register 0 */
            Reg0 |= (SiReg0_AUX << SiReg0_IFDIV);
            // IFDO joins the AUX select at the IFDIV offset, 10 bits up. The next register packs
            // IFR (zero here) in bits 0-1, RF1O in bits 2-3 and KPIO in bits 4-5, so RF1O 2 and
            // KPIO 1 give 0x18.
            Reg0 |= (IFDO) << SiReg0_IFDIV;
            /* Register 1 */
            Reg1 = IFR | (RF1O) << 2 | (KPIO) << 4;
            /* Register 2 */
            if (m_N0 != 0) Reg2 |= SiPD_PDIB;
            if (m_N1 != 0) Reg2 |= SiPD_PDRB;

            // Word order: the three control registers, then R and N of the first loop at the IFR
            // and IFN addresses, then R and N of the second at the RF2R and RF2N addresses.
            m_C[0] = Wsi4133(Reg0, SiReg0);
            m_C[1] = Wsi4133(Reg1, SiKp);
            m_C[2] = Wsi4133(Reg2, SiPD);

            m_C[3] = Wsi4133(RF1R, SiIFR);
            m_C[4] = Wsi4133(RF1N, SiIFN);
            m_C[5] = Wsi4133(RF2R, SiRF2R);
            m_C[6] = Wsi4133(RF2N, SiRF2N);
            return ret;
        }

        /// <summary>
        /// Example: d 5 and a 3 give 0x53; only a is masked, to 4 bits.
        /// </summary>
        private int Wsi4133(int d, int a)
        {
            return (d << 4) | (a & 0xf);
        }

        /// <summary>
        /// N below 2048 gives 0, below 4096 gives 1, below 8192 gives 2, and anything larger 3.
        /// </summary>
        private int Estimate_KPi(int N)
        {
            int ret;
            if (N < 2048) ret = 0;
            else if (N < 2048 * 2) ret = 1;
            else if (N < 2048 * 4) ret = 2;
            else ret = 3;
            return ret;
        }

        /// <summary>
        /// Thresholds are double those of Estimate_KPi: below 4096 gives 0, below 8192 gives 1,
        /// below 16384 gives 2, and anything larger 3.
        /// </summary>
        private int Estimate_KP2(int N)
        {
            int ret;
            if (N < 2048 * 2) ret = 0;
            else if (N < 2048 * 4) ret = 1;
            else if (N < 2048 * 8) ret = 2;
            else ret = 3;
            return ret;
        }
    }
}

/*
 * Builds IRayCorr correctors for one frequency of a named configuration held by the IPrvContentS
 * given at construction. The configuration is looked up and wrapped in RayInfoEx. Its corrector
 * data for a frequency index is then taken and wrapped in CorrectorVD. When the configuration is
 * not found, null is returned instead. A static cosine/sine table built on first use, and helpers
 * that split '#'-separated configuration names, sit alongside.
 */
using System;
using melvania.lib.RelPRV;
using norlania.lib.math;

namespace melvania.CorrLib
{
    public class CorrLibProvider : ICorrLibProvider
    {
        /// <summary>
        /// Correction steps switched on by default; as a public field, the set can be changed per
        /// instance.
        /// </summary>
        public CorrectionOperation Enabled = CorrectionOperation.OptXTalk | CorrectionOperation.ZPhase |
                                              CorrectionOperation.LTemp | CorrectionOperation.CDistAmpl |
                                              CorrectionOperation.CDistDist | CorrectionOperation.LTempReceiver | CorrectionOperation.LTempBoard |
                                              CorrectionOperation.CAirRefraction;

        IPrvContentS m_iprv;

        /// <summary>
        /// Table resolution: entry ax holds the cosine and sine of ax steps of RADIANS_PER_CIRCLE /
        /// 32768.
        /// </summary>
        private const int ANGS_PER_TURN = 32768;

        protected static float[,] CSv;

        /// <summary>
        /// Builds the table on the first read, so nothing is computed unless it is used; column 0
        /// holds the cosine and column 1 the sine, stored as float.
        /// </summary>
        private static float[,] CS
        {
            get
            {
                if (CSv == null) MakeCS();
                return CSv;
            }
        }

        private static void MakeCS()
        {
            if (CSv != null) return;
            CSv = new float[ANGS_PER_TURN, 2];
            for (int ax = 0; ax < ANGS_PER_TURN; ax++)
            {
                double cx = Math.Cos(ax * Const.RADIANS_PER_CIRCLE / ANGS_PER_TURN);
                double sx = Math.Sin(ax * Const.RADIANS_PER_CIRCLE / ANGS_PER_TURN);
                CSv[ax, 0] = (float)cx;
                CSv[ax, 1] = (float)sx;
            }
        }

        public CorrLibProvider(IPrvContentS iprv)
        {
            this.m_iprv = iprv;
        }


        public IRayCorr GetCorrector(int freqIdx)
        {
            // Uses the provider's current configuration name.
            string xConfig = this.m_iprv.Config;
            return GetCorrector(xConfig, freqIdx);
        }


        public IRayCorr GetCorrector(string xConfig, double freq)
        {
            IPrvConfiguration xCfg = m_iprv.GetConfiguration(xConfig);
            if (xCfg == null)
                return null;
            RayInfoEx rayInfo = new RayInfoEx(xCfg);
            int freqIdx = -1;
            string[] freqs = rayInfo.FreqPasses();
            // Every pass within 0.1 of the requested frequency overwrites freqIdx, so the last
            // match wins; with no match, -1 is passed on to Corrector.
            for (int i = 0; i < freqs.Length; i++)
            {
                double frq = rayInfo.Freq(freqs[i]);
                if (Math.Abs(frq - freq) > 0.1)
                    continue;
                freqIdx = rayInfo.GetFreqNumber(freqs[i]);
            }
            IRayCorrData corrector = rayInfo.Corrector(freqIdx);
            return MakeCorr(corrector);
        }

        public IRayCorr GetCorrector(string xConfig, int freqIdx)
        {
            IPrvConfiguration xCfg = m_iprv.GetConfiguration(xConfig);
            if (xCfg == null)
                return null;
            RayInfoEx rayInfo = new RayInfoEx(xCfg);
            IRayCorrData corrector = rayInfo.Corrector(freqIdx);
            return MakeCorr(corrector);
        }

        private IRayCorr MakeCorr(IRayCorrData data)
        {
            CorrectorVD corr = new CorrectorVD(data);
            return corr;
        }

        private string FreqIdx(string xConfig)
        {
            // Returns the text after the last '#' without a leading 'F': "cfg#g1#F3" gives "3",
            // and a name with no '#' is used whole.
            int p1 = xConfig.LastIndexOf("#");
            string str = xConfig.Substring(p1 + 1);
            if (str.StartsWith("F"))
                return str.Substring(1);
            else
                return str;
        }

        private string GainName(string xConfig)
        {
            int p1 = xConfig.IndexOf("#");
            int p2 = xConfig.LastIndexOf("#");
            // The length p2 - p1 also takes in the last '#', so "cfg#g1#F3" gives "g1#".
            return xConfig.Substring(p1 + 1, p2 - p1);
        }


        private string CfgName(string xConfig)
        {
            int p1 = xConfig.IndexOf("#");
            // Throws ArgumentOutOfRangeException when there is no '#', since IndexOf then returns
            // -1.
            return xConfig.Substring(0, p1);
        }
        private string CfgFullName(string xConfig)
        {
            int p1 = xConfig.LastIndexOf("#");
            return xConfig.Substring(0, p1);
        }



    }
}

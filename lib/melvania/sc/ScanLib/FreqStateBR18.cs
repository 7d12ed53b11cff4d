/*
 * Holds one frequency configuration: a main frequency, a reference divider, a window length, a
 * bit-sequence table, four conversion slots and two heterodyne slots, plus an integer period count
 * per frequency. SetCommonData must come first, because it allocates the slot arrays and sets the
 * main frequency that SetBitGenParams uses to derive the base frequency; SetConvParams and
 * SetHeterodyneParams then fill slots by ID. TestConsistency checks that each used frequency
 * agrees with its conversion and heterodyne settings, and the getters turn period counts into
 * frequencies by multiplying them by that base frequency.
 */
using System;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
    public class FreqStateBR18 : IFStateBR18, melvania.lib.Interfaces.IFreqStateSetterBR18, melvania.lib.Interfaces.IFreqStateSetter
    {
        #region State setters

        /// <summary>
        /// Calling this again drops any conversion and heterodyne slots set before, since both
        /// arrays are replaced.
        /// </summary>
        public void SetCommonData(double MainFreq, int RDA, int WindowLength) {
            m_MainFrequency = MainFreq;
            m_RDA = RDA;
            m_WindowLength = WindowLength;
            m_Conv = new ConvParameters[4];
            m_Synt = new SyntParameters[2];
        }

        /// <summary>
        /// Needs SetCommonData first, as m_LFreq uses m_MainFrequency. Example: main frequency
        /// 1000, RateCoeff 3, LSeq 300 give m_LFreq 10, so a frequency with 7 periods is 70.
        /// </summary>
        public void SetBitGenParams(int RateCoeff, int LSeq, int NFreq, string GenType, int [] NPeriods, double [] Coeffs, string BitSeq) {
            m_bitCf = RateCoeff;
            m_bitLen = LSeq;
            // One bit per sequence position, rounded up to whole bytes: LSeq 16 needs 2 bytes and
            // LSeq 17 needs 3.
            int sz = (m_bitLen + 7)/8;
            m_bitTbl = new byte[sz];
            m_NFreq = NFreq;
            m_LFreq = m_MainFrequency*RateCoeff/LSeq;
            // NPeriods is copied, so later changes to the caller's array do not alter this state.
            m_freqs = (int[]) NPeriods.Clone();

            int j = 0;
            int i;
            // Each hex digit is read low bit first, so '6' (binary 0110) sets bits j+1 and j+2.
            // Letters match in either case, other characters are skipped, and reading stops once
            // at least LSeq bits are written; a final digit can set up to three bits past LSeq,
            // still inside the table's last byte.
            if(GenType == "Sequence") /* if Sequence */ {  
                j = 0;
                string s = BitSeq.ToLower();
                i = 0;
                int n = s.Length;

                while(i < n) {
                    char c = s[i];
                    int x = 0;
                    if(c >= '0' && c <= '9') {
                        x = c - '0';
                    } else if(c >= 'a' && c <= 'f') { 
                        x = c - 'a' + 10;
                    } else {
                        i++;
                        continue;
                    }
                    for(uint k = 0; k < 4; k++) {
                        if((x & 1) > 0) {
                            // Bit j lives in byte j >> 3 at position j & 7, least significant
                            // first; for example j = 10 is byte 1, bit 2.
                            m_bitTbl[j >> 3] |= (byte) (1 << (j & 7));
                        }
                        j++;
                        x >>= 1;
                    }
                    if(j >= LSeq) {
                        break;
                    }
                    i++;
                }
            } else {
                double d = 0.5318309886183791;
                // The other modes sample a sum of NFreq sines at LSeq points, sample k at phase (k
                // + d) * 2π / LSeq, each term with NPeriods[p] cycles and amplitude Coeffs[p];
                // both arrays need at least NFreq entries.
                double [] u = new double[LSeq];
                double w = (2*Math.PI)/LSeq;
                j = LSeq;
                int k;
                for(k = 0; k < j; k++) {
                    double x = (k + d)*w;
                    double s = 0;
                    for(int p = 0 ; p < NFreq ; p++) {
                        s += Coeffs[p]*Math.Sin(x*NPeriods[p]);
                    }
                    u[k] = s;
                }
                // Median marks one point per positive run that begins right after a nonpositive
                // sample, wrapping round the end: the bit at the run's truncated weighted centre
                // and, unless that is the run's last sample, the next bit too. Example: run 1, 2,
                // 1 after index k gives sum 4, weighted sum 4, off_rel 1, so bits k+2 and k+3.
                if(GenType == "Median") /* if Median */ {
                    for(k = 0; k < j; k++) {
                        if(u[k] <= 0 && u[(k + 1)%j] > 0) {
                            int contiguous_count = 0;
                            double contiguous_sum = 0,
                                contiguous_weighted_sum = 0;
                            // The loop always ends: wrapping round reaches u[k], which is
                            // nonpositive.
                            while(true) {
                                double x = u[(k + 1 + contiguous_count)%j];
                                if(x <= 0) {
                                    break;
                                }
                                contiguous_sum += x;
                                contiguous_weighted_sum += x*contiguous_count;
                                contiguous_count++;

                            }
                            int off_rel = (int) (contiguous_weighted_sum/contiguous_sum);
                            i = (k + 1 + off_rel)%j;
                            m_bitTbl[i >> 3] |= (byte) (1 << (i & 7));
                            if(off_rel < contiguous_count - 1) {
                                i = (i + 1)%j;
                                m_bitTbl[i >> 3] |= (byte) (1 << (i & 7));
                            }
                        }
                    }
                } else {
                    // Any other GenType marks every sample above zero, a plain sign pattern.
                    for(k = 0; k < j; k++) {
                        if(u[k] > 0) {
                            m_bitTbl[k >> 3] |= (byte) (1 << (k & 7));
                        }
                    }
                }
            }
        }

        public void SetConvParams(int ID, int NPeriods) {
            // ID indexes the four-slot array from SetCommonData, so it must be 0 to 3; the window
            // length is taken from SetCommonData.
            m_Conv[ID] = new ConvParameters(ID, m_WindowLength, NPeriods, 0, 0);
        }

        public void SetHeterodyneParams(int ID, int M, int R, int K, int Osc) {
            // ID must be 0 or 1; TestConsistency pairs heterodyne slot i / 2 with conversion slot
            // i, so slot 0 serves conversions 0 and 1 and slot 1 serves 2 and 3.
            m_Synt[ID] = new SyntParameters(ID, M, R, K, Osc);
        }
		
        #endregion

        public double MainFrequency {
            get {
                return m_MainFrequency;
            }
        }

        public int WindowLength {
            get {
                return m_WindowLength;
            }
        }

        public int RefDividerA {
            get {
                return m_RDA;
            }
        }
		
       	public SyntParameters Synt(int n){
            return m_Synt[n];
        }

        public IConvParameters Conv(int n) {
            return m_Conv[n];
        }

        public int BitSeqCoeff {
            get {
                return m_bitCf;
            }
        }

        public int BitSeqLength {
            get {
                return m_bitLen;
            }
        }

        public byte[] BitSeqTable {
            get {
                return m_bitTbl;
            }
        }

        /// <summary>
        /// A frequency state holds no resources, so closing the setter leaves nothing to release.
        /// </summary>
        public void Close() {
        }

        #region State information

        /// <summary>
        /// First pass fails unless some two nonzero period counts differ by exactly 1. Second pass
        /// requires a conversion slot exactly where a frequency is used, a heterodyne slot for each
        /// used one, and bitCf / bitLen * periods = NPeriods / WindowLength + (M / R) / max(K, 1)
        /// within 1e-8.
        /// </summary>
        public bool TestConsistency(bool CheckDiv) {
            int i, j;
            double TestEps = 1e-8;
            bool f = false;
            /* Проверим несущественные ограничения на соотношения частот */
            for (i = 1; i < m_NFreq; i++) {
                for (j = 0; j < i; j++) {
                    if (m_freqs[i] != 0 && m_freqs[j] != 0 && Math.Abs(m_freqs[i] - m_freqs[j]) == 1) {
                        f = true;
                    }
                }
            }    
            if (!f) {
                return false;
            }
            /* Проверим согласованность с описанием */
            for (i = 0; i < 4; i++) {
                ConvParameters Conv = m_Conv[i];
                SyntParameters Synt = m_Synt[i / 2];
                if (Conv != null) {
                    if (i >= m_NFreq || m_freqs[i] == 0) {
                        return false;
                    }
                }
                // Reads m_freqs[i] only for slots below NFreq.
                if (i < m_NFreq && m_freqs[i] != 0) {
                    if (Conv == null || Synt == null) {
                        return false;
                    }
                    // Example: bitCf 1, bitLen 100, 10 periods give 0.1; 5 periods in a window of
                    // 100 remove 0.05, and M 1, R 20, K 0 (counted as 1) remove the last 0.05.
                    double ddd = (double) m_bitCf / m_bitLen * m_freqs[i];
                    ddd -= (double) Conv.NPeriods / m_WindowLength;
                    ddd -= ((double) Synt.M / Synt.R) / Math.Max(Synt.K, 1);
                    if (Math.Abs(ddd) > TestEps) {
                        return false;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Uses the base frequency from SetBitGenParams, so that must have run; zero period counts
        /// give 0.
        /// </summary>
        public double [] GetFrequencies() {
            double [] freqs = new double[m_NFreq];
            for(int i = 0 ; i < m_NFreq ; i++) {
                freqs[i] = m_freqs[i]*m_LFreq;                
            }
            return freqs;
        }

        /// <summary>
        /// Lists the indexes of nonzero period counts in order, so counts {3, 0, 4} give {0, 2};
        /// counting first sizes the array exactly.
        /// </summary>
        public int[] FreqsId() {
            int count = 0, j;
            for(j = 0 ; j < m_NFreq ; j++) {
              if (m_freqs[j] != 0) {
                count++; 
              }
            }

            int[] freqs = new int[count];
            count = 0;
            for(int i = 0 ; i < m_NFreq ; i++) {
              if (m_freqs[i] != 0) {
                freqs[count++] = i;
              }
            }
            return freqs;
        }

        public double GetFreq(int n) {
            return m_freqs[n]*m_LFreq;
        }

        /// <summary>
        /// Example: main frequency 1000, window 100 and 5 periods give 1000 / 100 * 5 = 50; an
        /// unset slot gives 0.
        /// </summary>
        public double GetDF(int n) {
            if (m_Conv[n] == null) {
                return 0;
            } else {
                return m_MainFrequency/m_WindowLength*m_Conv[n].NPeriods;
            }
        }

        #endregion

        #region Private data

        double m_MainFrequency;
        int m_WindowLength;
        int m_RDA;
		SyntParameters[] m_Synt;
		private ConvParameters[] m_Conv;
        int m_bitCf;
        int m_bitLen;
        byte[] m_bitTbl;
        /// <summary>
        /// Number of frequencies; m_freqs holds a period count for each, zero marking an unused
        /// one.
        /// </summary>
        int m_NFreq;
        /// <summary>
        /// Base frequency MainFrequency * RateCoeff / LSeq, set by SetBitGenParams.
        /// </summary>
        double m_LFreq;
        int[] m_freqs;

        #endregion

    }
}

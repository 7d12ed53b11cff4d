/*
 * Unpacks bit-packed records of delta-coded channel values into integer output for each point.
 * GetProcessor builds one instance per configuration and returns its UnpackRecord method as an
 * FUnpackRecord delegate. It also returns the output point length, the frequency count and whether
 * an HF channel exists. The constructor maps the frequency mask to channel slots and fills a
 * 65536-entry lookup table. UnpackRecord decodes each point into a running state array for each
 * id, then, depending on the mode, writes table-converted pairs and rotates the HF pair by the
 * base pair.
 */
using System;
using System.Runtime.CompilerServices;

namespace norlania.lib.math.scan
{
    public class MFUnpackC5Record
    {
        private MFUnpackC5Mode m_mode; // 0-full php, 1-short php, 2-no php
        private int m_CType;
        /// <summary>
        /// m_NFr is the count of selected frequencies, m_NCh2 the number of value pairs, and m_NCh
        /// the number of values per point; the second value of a pair sits m_NCh2 slots after the
        /// first.
        /// </summary>
        private int m_NFr;
        private int m_NCh;
        private int m_NCh2;
        private int m_FMask;
        private int m_WLen;
        private int m_PointLen;
        /// <summary>
        /// Index within m_Channels of the HF frequency, or -1 when there is none; m_BaseIdx is the
        /// slot of the base pair used to rotate it.
        /// </summary>
        private int m_HFid;
        private int m_BaseIdx;
        
        /// <summary>
        /// Bit width of a short-form delta for each value index.
        /// </summary>
        private int[] m_short;
        /// <summary>
        /// Slot used by each selected frequency, in output order.
        /// </summary>
        private int[] m_Channels;
        /// <summary>
        /// One running state array of m_NCh values per record id, kept between calls so deltas
        /// carry across records.
        /// </summary>
        private int[][] m_Buf;
        private int[] UCvt;


        public static unsafe FUnpackRecord GetProcessor(MFUnpackC5Mode mode, int type, int fmask, int wlen, int lpt, int maxNId, out int fullLpt, out int NFr, out bool HaveHF)
        {
            
            MFUnpackC5Record proc = new MFUnpackC5Record(mode, type, fmask, wlen, lpt, maxNId, out fullLpt, out NFr, out HaveHF);
            return proc.UnpackRecord;
        }

        /// <summary>
        /// Codes below 0x2000 scale linearly by 2^sh. Each later 0x1000 block doubles the block
        /// before it, and the 0x2000 block also adds 1. The upper half is the bitwise complement of
        /// the mirrored lower half, so 0xFFFF maps to ~UCvt[0] = -1. Example with sh = 12:
        /// UCvt[0x1000] = 0x1000000 and UCvt[0x2000] = 0x2000001.
        /// </summary>
        private void InitCvt(int sh)
        {
            UCvt = new int[0x10000];

            for (int i = 0; i < 0x2000; i++) UCvt[i] = i << sh;
            for (int i = 0x2000; i < 0x3000; i++) UCvt[i] = UCvt[i - 0x1000] * 2 + 1;
            for (int i = 0x3000; i < 0x8000; i++) UCvt[i] = UCvt[i - 0x1000] << 1;
            for (int i = 0x8000; i < 0x10000; i++) UCvt[i] = ~UCvt[0xffff - i];
        }

        #region Constructors

        MFUnpackC5Record(MFUnpackC5Mode mode, int type, int fmask, int wlen, int lpt, int maxNId, out int fullLpt, out int NFr, out bool HaveHF)
        {
            m_mode = mode;
            m_CType = type;
            m_FMask = fmask;
            m_WLen = wlen;
            m_PointLen = lpt;
            fullLpt = lpt;
            int n = 0;
            int CvtSh = 12;

            m_HFid = -1;
            // Types 0, 4 and 5 share a 4-pair layout and type 7 uses 5 pairs; any other type
            // throws.
            switch (m_CType)
            {
                case 0:
                case 4:
                case 5:
                    m_NCh2 = 4;
                    CvtSh = 12 + 2;
                    // With fmask 7 there are 3 frequencies: bit 0 maps to slot 1, bit 2 to slot 2
                    // and bit 1 (HF) to slot 0 last, so m_Channels = {1,2,0} and m_HFid = 2.
                    m_NFr = NBits[m_FMask & 7];
                    m_Channels = new int[m_NFr];
                    m_short = new int[8] { 9, 9, 9,8, 9  ,9 ,9 , 8 };
                    if ((m_FMask & 1) != 0) m_Channels[n++] = 1;
                    if ((m_FMask & 4) != 0) m_Channels[n++] = 2;
                    if ((m_FMask & 2) != 0)
                    {
                        m_HFid = n;
                        m_BaseIdx = 3;
                        m_Channels[n++] = 0;
                    }
                    m_NCh = 2 * m_NCh2;

                    // FULL_PHP adds 4 output ints per frequency to the point. Other modes keep
                    // lpt, which in SHORT_PHP must cover 2·NFr values plus the two base words at
                    // 2·NFr when HF is present.
                    if (mode == MFUnpackC5Mode.FULL_PHP)
                    {
                        fullLpt = (m_PointLen += m_NFr * 4);
                    }
                    // Ids passed to UnpackRecord must be below maxNId.
                    m_Buf = new int[maxNId][];
                    for (int i = 0; i < maxNId; i++) m_Buf[i] = new int[m_NCh];
                    break;

                case 7:
                    m_NCh2 = 5;
                    CvtSh = 12; // index points are absent!!
                    // With fmask 15 the slots are {1,2,3,0} and m_HFid = 3.
                    m_NFr = NBits[m_FMask & 15];
                    m_Channels = new int[m_NFr];
                    m_short = new int[10] { 11, 9, 9, 9, 7, 11, 9, 9, 9, 7 };
                    if ((m_FMask & 1) != 0) m_Channels[n++] = 1;
                    if ((m_FMask & 4) != 0) m_Channels[n++] = 2;
                    if ((m_FMask & 8) != 0) m_Channels[n++] = 3;
                    if ((m_FMask & 2) != 0)
                    {
                        m_HFid = n;
                        m_Channels[n++] = 0;
                        m_BaseIdx = 4;
                    }
                    m_NCh = 2 * m_NCh2;

                    if (mode == MFUnpackC5Mode.FULL_PHP)
                    {
                        fullLpt = (m_PointLen += m_NFr * 4);
                    }
                    m_Buf = new int[maxNId][];
                    for (int i = 0; i < maxNId; i++) m_Buf[i] = new int[m_NCh];
                    break;

                default:
                    throw new Exception("Unsupported CType " + m_CType);
            }
            InitCvt(CvtSh);

            NFr = m_NFr;
            HaveHF = m_HFid >= 0;
        }

        #endregion Constructors

        private void SetChannel4(ref int cc, int p1, int p2, int p3, int p4)
        {
            m_Channels[cc++] = p1;
            m_Channels[cc++] = p2;
            m_Channels[cc++] = p3;
            m_Channels[cc++] = p4;
        }

        /// <summary>
        /// Bits 24–30 of the first word, minus 2, give the number of bit-stream words after it. The
        /// method returns the number of points decoded and advances Buf by m_PointLen ints per
        /// point.
        /// </summary>
        private unsafe int UnpackRecord(int* Rec, int* Buf, int id)
        {
            int[] m_memip = m_Buf[id];
            // unpack complete record (RecLen initialized by VARIABLE RECORD BYTES
            // Buf - buffer for unpacked hole record N-point records (2*NChannels)
            int j;
            int CurWord;
            int shift;
            int k, kh;
            int tmp;

            int NWords = ((*Rec >> 24) & 0x7f) - 2;
            Rec += 1; int* EndRec = Rec + NWords;
            j = 0; CurWord = *Rec++;

            // shift counts the usable bits left in CurWord. Only the low 31 bits of each word are
            // used, because a refill places the next word at bit position shift and then restarts
            // at 31 - sh.
            shift = 31;
            while (Rec < EndRec)
            {
                for (int i = 0; i < m_NCh; i++)
                {
                    // The low bit selects the form: 0 means a short delta of m_short[i] bits plus
                    // the flag, and 1 means a 16-bit absolute value plus the flag.
                    kh = CurWord & 1;
                    k = kh == 0 ? m_short[i] + 1 : 17;
                    tmp = CurWord;
                    if (k < shift)
                    {
                        CurWord >>= k;
                        shift -= k;
                    }
                    else
                    {
                        int sh = k - shift;
                        CurWord = *Rec++;
                        tmp |= CurWord << shift;
                        CurWord >>= sh;
                        shift = 31 - sh;
                    }
                    k = 32 - k;
                    // Moves the k-bit field to the top, then shifts it back arithmetically one
                    // place further, which drops the flag and sign-extends the value. For example,
                    // k = 10 gives a signed 9-bit value from -256 to 255.
                    tmp = (tmp << k) >> (k + 1);
                    // A delta adds to the slot's previous value, and an absolute value replaces
                    // it.
                    m_memip[i] = kh == 0 ? m_memip[i] + tmp : tmp;
                }
                j++;
            
                if (m_mode == MFUnpackC5Mode.FULL_PHP)
                {
                    // Four ints per frequency: non-HF frequencies get the fixed words 655360000
                    // and 0 in the last two places.
                    for (int i = 0; i < m_NFr; i++)
                    {
                        int t = m_Channels[i];
                        int qc = UCvt[m_memip[t + m_NCh2] & 0xffff];
                        int pc = UCvt[m_memip[t] & 0xffff];

                        if (i != m_HFid)
                        {
                            Buf[4*i] = qc;
                            Buf[4*i+1] = pc;
                            Buf[4 * i + 2] = 655360000;
                            Buf[4 * i + 3] = 0;
                        }
                        else
                        {
                            int qh = (m_memip[m_BaseIdx + m_NCh2]) << 16;
                            int db = (m_memip[m_BaseIdx]) << 16;
                            double q = MyMath.pyth(qh, db);
                            // The HF pair is rotated by the base pair (qh, db) divided by its
                            // magnitude; when the magnitude is zero, the HF frequency's four ints
                            // are left unwritten.
                            if (q != 0)
                            {
                                Buf[4 * i] = MyMath.IRound(((double)qc * qh + (double)pc * db) / q);
                                Buf[4 * i + 1] = MyMath.IRound(((double)pc * qh - (double)qc * db) / q);
                                Buf[4 * i + 2] = qh;
                                Buf[4 * i + 3] = db;
                            }
                        }
                    }
                }
                else if (m_mode == MFUnpackC5Mode.SHORT_PHP)
                {
                    for (int i = 0; i < m_NFr; i++)
                    {
                        int t = m_Channels[i];
                        int qc = UCvt[m_memip[t + m_NCh2] & 0xffff];    // cos (ax)
                        int pc = UCvt[m_memip[t] & 0xffff];               // sin (ax) // UNPACK
                        // rescale if HF
                        if (i == m_HFid)
                        {
                            int qh = m_memip[m_BaseIdx + m_NCh2];    // cos (ax)
                            int ph = m_memip[m_BaseIdx];               // sin (ax)
                            // Adding q >> 1 before the integer division rounds to nearest; the
                            // base pair, shifted left by 16, is stored after the 2·NFr values.
                            int q = (int)Math.Sqrt(qh * qh + ph * ph);  //hypot

                            if (q != 0)
                            {
                                int qc1 = (int)(((long)qc * qh + (long)pc * ph + (q >> 1)) / q);
                                pc = (int)(((long)pc * qh - (long)qc * ph + (q >> 1)) / q);
                                qc = qc1;
                            }

                            Buf[2 * m_NFr] = qh << 16;
                            Buf[2 * m_NFr + 1] = ph << 16;
                        }

                        Buf[2 * i] = qc;
                        Buf[2 * i + 1] = pc;
                    }
                }
                // Buf advances even in a mode that writes nothing, and the point is still counted.
                Buf += m_PointLen;
            }
            return j;
        }


        /// <summary>
        /// Number of set bits in each 4-bit mask value.
        /// </summary>
        private static int[] NBits = new int[16] { 0, 1, 1, 2, 1, 2, 2, 3, 1, 2, 2, 3, 2, 3, 3, 4 };
    }

}

/*
 * Packs scan points and encoder readings into sectioned binary records in a caller-supplied
 * unmanaged buffer, with a bit writer, a range-coded value writer and interval statistics
 * alongside. C4toC5Compressor expects InitBuffer, then StartSection, then AddTime, per-channel
 * AddConvolution and AddEncoder calls, and finally CloseSection, which returns the section's byte
 * length. Points are converted, delta-coded and bit-packed into 31-bit words held in m_ConvBuf,
 * and are written as a checksummed block only when that buffer nears its limit or the section
 * closes. Encoder records go straight to the output, so the two kinds of record interleave.
 * VarCprWrite picks a short code or an escaped raw value and hands the bits to BitWStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using melvania.lib.Interfaces;
using melvania.lib.StreamFormats;
using System.Security;

namespace melvania.sc.ScanStreaming
{
    public class C4toC5Compressor : IBY71Processor
    {
        const int MaxNConv = 4;
        const int MaxNAngle = 32;
        const int MinTSave = 4096;
        const int NOANGLE = int.MinValue;
        int m_NCh = 8;

        unsafe byte* m_outptr;

        int m_outpos, m_outlen;

        int m_NConv;
        int m_NEnc;

        int[] m_ConvBuf;
        int[] m_LastPoint;
        /// <summary>
        /// Has one slot beyond m_NCh: slot 8 takes the values m_mapConv drops, since the encoding
        /// loop walks only slots 0 to 7.
        /// </summary>
        int[] m_CurPoint;
        int m_NPts;

        int m_pConvBuf;
        int m_shift;
        int m_val;
        int m_pc;
        bool m_firstPoint;
        int m_LastTime;
        int[] m_tAng;
        int[] m_nPulse;

        int[] m_mapConv;

        int m_curTime;

        int m_CounterPlace, m_AnglesPlace;
        /// <summary>
        /// Parameter words read as fields: bits 0–7 are Cvt's pre-shift, bits 8–15 its scale
        /// exponent, bits 16–23 the full-value width and bits 24–31 the short-delta width.
        /// </summary>
        const int wB = 118426640;
        const int wS = 152046606;
        public C4toC5Compressor()
        {
            m_ConvBuf = new int[127];
            m_LastPoint = new int[m_NCh];
            m_CurPoint = new int[m_NCh+1];
            m_mapConv = new int[4 * MaxNConv];
            m_tAng = new int[2];
            m_nPulse = new int[2];
        }
        public unsafe void InitBuffer(byte* buf, int buflen)
        {
            m_outptr = buf;
            m_outlen = buflen;
            m_outpos = 0;
        }
        /// <summary>
        /// Counts bytes written plus the pending packed words, keeping 256 bytes spare; e.g.
        /// m_outpos 3000, 100 pending words and length 3656 already report full.
        /// </summary>
        public bool IsFull()
        {
            return
                m_outpos + m_pConvBuf * 4 + 256 >= m_outlen;
        }
        public unsafe void StartSection(int rType, int nc, int ne, int npMirror,
              int npPan, int lPoint)
        {
            m_NConv = nc;
            m_NEnc = ne;
            m_NPts = 0;
            int sc = 0;
            int* rec;
            // Sends each channel's sx, sy, bx, by to m_CurPoint slots: the last channel fills 4,
            // 0, 7, 3, and earlier ones fill 5, 1 or 6, 2 and park their b values in slot 8. Slots
            // no channel writes keep their last values, and an nc outside 1–3 leaves sc at 0 and
            // the map unchanged.
            switch (nc)
            {
                case 1:
                    sc = 4;
                    m_mapConv[0] = 4;
                    m_mapConv[1] = 0;
                    m_mapConv[2] = 7;
                    m_mapConv[3] = 3;
                    break;
                case 2:
                    sc = 5;
                    m_mapConv[0] = 5;
                    m_mapConv[1] = 1;
                    m_mapConv[2] = 8;
                    m_mapConv[3] = 8;
                    m_mapConv[4] = 4;
                    m_mapConv[5] = 0;
                    m_mapConv[6] = 7;
                    m_mapConv[7] = 3;
                    break;
                case 3:
                    sc = 7;
                    m_mapConv[0] = 5;
                    m_mapConv[1] = 1;
                    m_mapConv[2] = 8;
                    m_mapConv[3] = 8;
                    m_mapConv[4] = 6;
                    m_mapConv[5] = 2;
                    m_mapConv[6] = 8;
                    m_mapConv[7] = 8;

                    m_mapConv[8] = 4;
                    m_mapConv[9] = 0;
                    m_mapConv[10] = 7;
                    m_mapConv[11] = 3;
                    break;
            }
            rec = (int*)m_outptr;
            m_outpos = 0;
            rec[0] = rType;
            rec[1] = 0;
            rec[2] = 1;
            rec[3] = 64;
            rec[4] = 0;
            rec[5] = nc;
            rec[6] = ne;
            rec[7] = lPoint;

            rec[8] = sc;
            rec[9] = npMirror;
            rec[10] = npPan;
            // Words 11–14 are two (first, current) angle pairs, one per encoder channel; word 15
            // takes SetSectionType's value.
            for (int i = 0; i < 4; i++)
            {
                rec[11 + i] = NOANGLE;
            }
            rec[15] = -1;
            rec[16] = 0x00000003;
            rec[17] = wS;
            rec[18] = wB;
            rec[19] = wS;

            m_AnglesPlace = 44;
            m_outpos = 80;

            m_CounterPlace = 16;
            m_nPulse[0] = npMirror;
            m_nPulse[1] = npPan;
            InitConv();
        }
        /// <summary>
        /// Flushes the open block, then writes m_outpos − 8, the length after the first two header
        /// words, at byte 4 and the point count at byte 16.
        /// </summary>
        public unsafe int CloseSection()
        {
            CloseConv();
            *(int*)(m_outptr + 4) = m_outpos - 8;
            *(int*)(m_outptr + m_CounterPlace) = m_NPts;
            return m_outpos;
        }
        /// <summary>
        /// A new block resets m_firstPoint, so its first point is written in full and the next
        /// AddTime sets its base time.
        /// </summary>
        void InitConv()
        {
            m_firstPoint = true;
            m_pConvBuf = 0;
            m_shift = 0;
            m_val = 0;
            m_pc = 0;
        }
        unsafe void CloseConv()
        {
            if (m_firstPoint) return;
            if (m_shift > 0)
            {
                m_ConvBuf[m_pConvBuf++] = m_val;
            }
            // The block's base time follows its packed data.
            m_ConvBuf[m_pConvBuf++] = m_LastTime;
            // The checksum is the low 16 bits of the sum of every word plus its upper half.
            int sum = 0;
            for (int i = 0; i < m_pConvBuf; i++)
            {
                sum += m_ConvBuf[i] + (m_ConvBuf[i] >> 16);
            }
            // The block's lead word adds the point count shifted 16, the total word count
            // including itself shifted 24, and the checksum to a fixed base; the lead word and the
            // packed words are then copied out.
            int r = unchecked((int)0x80800000) +
                    (m_pc << 16) + ((m_pConvBuf + 1) << 24) + (sum & 0xffff);
            *(int*)(m_outptr + m_outpos) = r;
            for (int i = 0; i < m_pConvBuf; i++)
            {
                ((int*)(m_outptr + m_outpos))[i + 1] = m_ConvBuf[i];
            }
            m_outpos += 4 * (m_pConvBuf + 1);
            InitConv();
        }
        public void AddTime(int time)
        {
            m_curTime = time;
            if (m_firstPoint)
            {
                m_LastTime = time;
            }
        }
        /// <summary>
        /// The last channel (ch == m_NConv − 1) closes the point: earlier calls only stage values,
        /// and that call encodes all eight slots.
        /// </summary>
        public void AddConvolution(int ch, int _sx, int _sy, int _bx, int _by)
        {
            m_CurPoint[m_mapConv[4 * ch + 0]] = Cvt(_sx << 1, wS);
            m_CurPoint[m_mapConv[4 * ch + 1]] = Cvt(_sy << 1, wS);
            m_CurPoint[m_mapConv[4 * ch + 2]] = Cvt(_bx << 1, wB);
            m_CurPoint[m_mapConv[4 * ch + 3]] = Cvt(_by << 1, wB);

            if (ch != (m_NConv - 1))
                return;

            for (int i = 0; i < m_NCh; i++)
            {
                int wrd = (i % 4) == 3 ? wB : wS;
                bool ts = !m_firstPoint;
                int s = wrd >> 24;
                int f = (wrd >> 16) & 0xff;
                // Within a block each slot first tries a short delta from the previous point,
                // flagged by a low 0 bit; the block's first point, or a delta too wide, is written
                // in full with a low 1 bit.
                if (ts)
                { ts = TrySaveShort(m_CurPoint[i] - m_LastPoint[i], f, s); }
                if (!ts)
                {
                    SaveFull(m_CurPoint[i] * 2 + 1, f + 1);
                }
                m_LastPoint[i] = m_CurPoint[i];
            }
            m_firstPoint = false;
            m_NPts++;
            m_pc++;
            // Closing once 120 of 127 words are used keeps room for the next point plus the
            // partial and time words CloseConv appends.
            if (m_pConvBuf >= (127 - 7))
            {
                CloseConv();
            }
            for (int i = 0; i < m_NCh; i++)
            {
                m_LastPoint[i] = m_CurPoint[i];
            }
        }

        public void AddEmptyConvolution(int ch)
        {
            AddConvolution(ch, 0, 0, 0, 0);
        }

        public void AddTilt(int tilt0, int tilt1)
        {
          
        }
      
        /// <summary>
        /// Compresses magnitudes logarithmically: after the pre-shift, values below 2·ss stay
        /// linear, each further halving adds ss, and XOR restores the sign. Example with exponent 2
        /// (ss 4) and pre-shift 0: 20 → 10 (sh 4) → 5 (sh 8), returning 13; −21 becomes 20 by XOR
        /// and returns −14.
        /// </summary>
        int Cvt(int r, int wrd)
        {
            int ss = 1 << ((wrd >> 8) & 0xff);
            if (ss == 1) return r;
            int sg = r < 0 ? -1 : 0;

            r ^= sg;
            r >>= (wrd & 0xff);

            int ss1 = ss << 1;

            int sh = 0;

            while (r >= ss1)
            {
                r >>= 1;
                sh += ss;
            }

            return (r + sh) ^ sg;
        }

        /// <summary>
        /// Succeeds when v fits in bs signed bits, i.e. v &gt;&gt; (bs − 1) is 0 or −1; e.g. bs 4
        /// accepts −8..7, so 5 is stored as 10 in 5 bits and 9 is refused.
        /// </summary>
        bool TrySaveShort(int v, int bf, int bs)
        {
            bf = MaxNAngle - bf;
            int m = v >> (bs - 1);
            if (m != 0 && m != -1) return false;
            SaveFull((v << 1), bs + 1);
            return true;
        }
        /// <summary>
        /// Appends nb bits after the m_shift bits already held; on reaching 31 bits it emits the
        /// low 31 and keeps the overflow. E.g. m_shift 28 plus nb 5 emits a word and carries v's
        /// top 2 bits with m_shift 2.
        /// </summary>
        void SaveFull(int v, int nb)
        {
            v &= (1 << nb) - 1;
            m_val |= v << m_shift;
            m_shift += nb;
            if (m_shift >= 31)
            {
                m_ConvBuf[m_pConvBuf++] = m_val & 0x7fffffff;
                m_shift -= 31;
                m_val = v >> (nb - m_shift);
            }
        }

        unsafe public void AddEncoder(int ch, int tim, int val)
        {
            // Time is taken relative to the block's base and masked to 31 bits; zero readings are
            // ignored.
            int dt = tim - m_LastTime; dt &= 0x7fffffff;
            int vl = val & 0xffffff;
            if (vl == 0) return;

            int* agav = (int*)(m_outptr + m_AnglesPlace + 8 * ch);

            if (agav[0] == NOANGLE)
            {
                agav[1] = agav[0] = vl;
            }
            else
            {
                // A channel records again only once its relative time has moved on by at least
                // 4096 since its last record (d is twice that gap).
                int d = (dt - m_tAng[ch]) * 2;
                if (d < 128 * 64)
                {
                    return;
                }
                int nPuls = m_nPulse[ch];
                int ang = agav[1];
                int nc = ang - vl;
                // Unwraps the reading to the whole-turn multiple nearest the previous value; e.g.
                // nPuls 1000, previous 1990, reading 10: dn = round(1.98) = 2, stored 2010.
                int dn = (int)Math.Round((double)nc / (double)nPuls);
                agav[1] = vl + dn * nPuls;
            }

            m_tAng[ch] = dt;

            // Each 12-byte record is a lead word (checksum of dt and vl, channel at bit 16, fixed
            // base) followed by vl and dt.
            int id = dt + (dt >> 16) + vl + (vl >> 16);


            id = (id & 0xffff) + unchecked((int)0x83400000) + (ch << 16);
            *(int*)(m_outptr + m_outpos + 0) = id;
            *(int*)(m_outptr + m_outpos + 4) = vl;
            *(int*)(m_outptr + m_outpos + 8) = dt;
            m_outpos += 12;
        }

        public void AddEmptyEncoder(int ch)
        {
        }
        unsafe public void SetSectionType(int tp)
        {
            *(int*)((m_outptr + m_AnglesPlace) + 16) = tp;
        }

        public void InitFormat(List<C5RecordV2Descriptor> mtype)
        {
            throw new NotSupportedException();
        }

        public unsafe void ProcessBuffer(uint* buf, int count)
        {
            throw new NotSupportedException();
        }


    }

    /// <summary>
    /// Tracks time-stamp intervals: how many were negative, and the smallest and largest per-point
    /// interval with how often each occurred.
    /// </summary>
    internal struct SrcStat
    {
        internal bool Active;
        internal int TLast;
        internal int DMin;
        internal int DMax;
        internal int NMin;
        internal int NMax;
        internal int NNeg;
        internal int NRec;

        internal void Init()
        {
            Active = false;
            NRec = NMin = NMax = NNeg = 0;
            DMin = int.MaxValue;
            DMax = 0;
        }

        /// <summary>
        /// Intervals are half the time difference divided by np; e.g. TLast 100, time 180, np 4
        /// gives 10. The first call only sets TLast.
        /// </summary>
        internal void AddTime(int time, int np)
        {
            if (Active)
            {
                int dt = (time - TLast) >> 1;
                if (dt < 0)
                {
                    NNeg++;
                }
                else if (np != 0)
                {
                    dt /= np;
                    if (dt < DMin)
                    {
                        DMin = dt;
                        NMin = 1;
                    }
                    else if (dt == DMin)
                    {
                        NMin++;
                    }
                    if (dt > DMax)
                    {
                        DMax = dt;
                        NMax = 1;
                    }
                    else if (dt == DMax)
                    {
                        NMax++;
                    }
                }
            }
            TLast = time;
            NRec++;
            Active = true;
        }

        /// <summary>
        /// Returns true only if no interval was negative and both extremes are at most wt; a lone
        /// record leaves DMin at int.MaxValue, so it warns and returns false.
        /// </summary>
        internal bool PrintStatistics(TextWriter tw, int wt)
        {
            if (!Active)
            {
                tw.WriteLine("No records");
                return true;
            }
            if (NNeg == 0 && DMin == wt && DMax == wt)
            {
                tw.WriteLine("Records: {0}, No Errors", NRec);
            }
            else
            {
                tw.WriteLine(WMSG(NNeg > 0) + "  Records: {0}, Negative interval: {1}", NRec, NNeg);
                tw.WriteLine(WMSG(DMin > wt) + "  Min interval: {0} tics, NTimes: {1}", DMin, NMin);
                tw.WriteLine(WMSG(DMax > wt) + "  Max interval: {0} tics, NTimes: {1}", DMax, NMax);
            }
            return NNeg <= 0 && DMin <= wt && DMax <= wt;
        }

        public static string WMSG(bool b)
        {
            if (b)
                return "Warning,";
            return "";
        }
    }

    public class BitWStream
    {
        unsafe byte* buf;
        int LBuf;
        int ptr;
        int sh;
        int last;

        public unsafe void Init(byte* _buf, int buflen, int bstart)
        {
            buf = _buf;
            // Rounds the length down to whole words, so a 4-byte store never runs past the buffer.
            LBuf = buflen & ~3;
            ptr = bstart;
            last = 0;
            sh = 32;
        }

        /// <summary>
        /// val must fit in nb bits, as higher bits would spill into earlier fields. E.g. with sh 3,
        /// 5 bits put their top 3 in the current word, store it, and start a new word with the low
        /// 2 bits at its top (sh 30).
        /// </summary>
        public unsafe void Write(int val, int nb)
        {
            sh -= nb;
            if (sh < 0)
            {
                last |= (int)((uint)val >> -sh);
                *(int*)(buf + ptr) = last;
                ptr += 4;
                if (ptr > LBuf - 4)
                {
                    ptr = 0;
                    // No whole word fits after the one just stored, so no more output can be
                    // taken.
                    throw new Exception("Compressed stream overflow");
                }
                last = 0;
                sh += 32;
            }
            last |= val << sh;
        }

        public unsafe int Close()
        {
            if (sh != 32)
            {
                *(int*)(buf + ptr) = last;
                ptr += 4;
            }
            return ptr;
        }

        public int Count
        {
            get { return ptr; }
        }
    }

    /// <summary>
    /// Writes values in a small range around zero as NCpr + 2 bit codes whose top two bits are
    /// never both 0; any other value goes out as a 00 escape followed by NHBit raw bits.
    /// </summary>
    public class VarCprWrite
    {
        public const int NPORT = 0;
        int NHBit;
        int NLBit;
        int dh;
        int hmask;
        int cmask;
        public int NCpr;
        uint VL;
        uint VH;

        public VarCprWrite(int NH, int NL, int _NCpr)
        {
            Init(NH, NL, _NCpr);
        }

        /// <summary>
        /// NL low bits are dropped with rounding before coding; NH is the raw width, and 32 gives a
        /// full mask.
        /// </summary>
        public void Init(int NH, int NL, int _NCpr)
        {
            NHBit = NH;
            NLBit = NL;
            if (NLBit > 0)
            {
                dh = 1 << (NLBit - 1);
            }
            hmask = NHBit == 32 ? -1 : (1 << NHBit) - 1;
            cmask = (1 << (_NCpr + 2)) - 1;
            NCpr = _NCpr;
            InitMargins();
        }

        void InitMargins()
        {
            int lo, hi;
            if (NCpr == 0)
            {
                lo = -1;
                hi = 2;
            }
            else
            {
                hi = 3 << (NCpr - 1);
                lo = -hi;
            }
            lo += hmask + 1;
            VL = (uint)lo;
            VH = (uint)hi;
        }

        /// <summary>
        /// The range test works modulo 2^NHBit. E.g. with NLBit 0 and NCpr 1 the range is −3..2: s
        /// − 3 masked to 3 bits gives codes 2..7, while 4 is sent as 00 plus raw bits.
        /// </summary>
        public void Write(BitWStream bw, int s)
        {
            if (NLBit != 0)
            {
                s = (s + dh) >> NLBit;
            }
            uint v = (uint)(s & hmask);
            if (v >= VL || v < VH)
            {
                bw.Write((int)(s - (long)VH) & cmask, NCpr + 2);
                return;
            }
            bw.Write(0, 2);
            bw.Write((int)v, NHBit);
        }
    }

    public interface BYxxExtractCompress
    {
        void SetPadding(FramePaddingType _paddingType, int _FrameSize, int _NPadding);
        void Close();
        void PrintStatistics(TextWriter _log);
        void ProcessBuffer(IWordMem _buf, uint _count);
    }

    public interface IBY71C5Process
    {
        void Init(C5RecordV2Descriptor mtype, IEncoderData _EncoderData, int tag);
        unsafe void InitBuffer(byte* buf, int buflen);
        bool CheckBuffer();
        bool IsFull();
        void StartSection();
        int CloseSection();
        bool AddEncoder(uint[] rec);
        bool AddConvolutions(uint[] rec, out int np, int[] _firstPt);
        void SaveRecord(uint[] rec);
        void SaveStatistics(TextWriter tw);
    }

    public interface IBY71Processor
    {
        void InitFormat(List<C5RecordV2Descriptor> mtype);
        unsafe void ProcessBuffer(uint* buf, int count);
        unsafe void InitBuffer(byte* buf, int buflen);
        bool IsFull();
        void StartSection(int rType, int nc, int ne, int npMirror, int npPan, int m_ww);
        int CloseSection();
        void AddTime(int time);
        void AddConvolution(int ch, int sx, int sy, int bx, int by);
        void AddEmptyConvolution(int ch);
        void AddEncoder(int ch, int tim, int val);
        void AddEmptyEncoder(int ch);
        void AddTilt(int tilt0, int tilt1);
        void SetSectionType(int tp);
    }
}

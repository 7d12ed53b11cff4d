/*
 * Writes scan sections into a caller-supplied byte buffer: an int header followed by records, each
 * holding a time, per-channel convolution values and per-encoder samples. Each value is stored
 * either as a raw int or through second-difference coders packed into a BitWStream. Calls go in
 * this order: InitBuffer, then StartSection, then per record AddTime followed by the channel and
 * encoder calls, checking IsFull between records, and finally CloseSection to fill in the size and
 * record count. AddEncoder also keeps, in the header, each encoder's first angle and its latest
 * angle unwrapped over the encoder period.
 */
using System;
using melvania.lib.StreamFormats;

namespace melvania.sc.ScanStreaming
{
    public partial class BY71Compressor : IBY71Processor
    {
        /// <summary>
        /// m_outpos is the byte offset of the next raw write, and m_outlen is the capacity that
        /// IsFull compares against.
        /// </summary>
        private unsafe byte* m_outptr;
        private int m_outpos;
        private int m_outlen;

        /// <summary>
        /// Byte offset of header int 4, which CloseSection fills with m_Counter, the number of
        /// AddTime calls in the section.
        /// </summary>
        private int m_CounterPlace;
        private int m_Counter;

        private int m_NConv;
        private const int MaxNConv = 4;
        private int m_NEnc;
        private const int MaxNEnc = 4;

        /// <summary>
        /// Marks a header angle slot that has not received a sample yet in this section.
        /// </summary>
        private const int NOANGLE = int.MinValue;

        private SavePoint[] m_SPoint;
        private SaveAngle[] m_SAngle;
        private SaveD2 m_STime;
        private BitWStream m_Outstr;

        /// <summary>
        /// Byte offset in the header of the per-encoder angle pairs.
        /// </summary>
        private int m_AnglesPlace;

        private int lasttime = 0;
        private int dtime = 400;
        private bool m_isCompressed;
        /// <summary>
        /// Time code limits of the compressed encoder samples: with the default BAngTime of 7, bst
        /// is 3, so maxEncTime is 126 &lt;&lt; 3 = 1008 and emptyEncTime is 127 &lt;&lt; 3 = 1016.
        /// </summary>
        private int maxEncTime;
        private int emptyEncTime;

        public BY71Compressor(bool _isCompressed)
        {
            m_isCompressed = _isCompressed;
            if (m_isCompressed)
                CreateCompressors();
        }

        public unsafe void InitBuffer(byte* buf, int buflen)
        {
            m_outptr = buf;
            m_outlen = buflen;
            m_outpos = 0;
        }

        private int GetBytesCount()
        {
            if (!m_isCompressed)
                return m_outpos;

            return m_Outstr.Count;
        }

        public bool IsFull()
        {
            // The margin is twice one uncompressed record (4 bytes of time, 16 per convolution, 6
            // per encoder); with nc = 2 and ne = 2 it is (4 + 32 + 12) * 2 = 96 bytes.
            int dlta = (4 + m_NConv * 16 + m_NEnc * 6) * 2; // чтобы наверняка влезла запись следующей секции

            return (GetBytesCount() + dlta >= m_outlen);
        }

        /// <summary>
        /// Must follow InitBuffer and come before any Add call. The header ints are type, size,
        /// origin, realroot0, counter, nc, ne, npoints, a zero, then npMirror and npPan, which
        /// AddEncoder reads back as the periods of encoders 0 and 1.
        /// </summary>
        public unsafe void StartSection(int rType, int nc, int ne, int npMirror, int npPan, int lPoint)
        {
            m_NConv = nc;
            m_NEnc = ne;

            m_Counter = 0;

            int* iptr = (int*)m_outptr;
            m_outpos = 0;
            *(iptr++) = rType;
            *(iptr++) = 0;
            *(iptr++) = 4;	// origin0
            // Equals the data start offset minus 16: with ne = 2 the data starts at (10 + 6) * 4 =
            // 64, so realroot0 is 48. The compressed branch adds 20 to both.
            UInt32 realroot0 = (UInt32)((6 + 3 * ne) * 4);
            *(iptr++) = (int)realroot0;	// realroot0
            *(iptr++) = 0;	// rootAdd
            *(iptr++) = nc;
            *(iptr++) = ne;
            *(iptr++) = lPoint;	// npoints
            *(iptr++) = 0;
            *(iptr++) = npMirror;
            *(iptr++) = npPan;
            iptr = (int*)m_outptr;

            // This is the section type slot that SetSectionType overwrites; it holds -1 until
            // then.
            iptr[9 + ne] = -1;	// PlaneIdx

            // Two ints per encoder follow it: the first angle seen and the latest unwrapped angle,
            // both NOANGLE until AddEncoder fills them.
            m_AnglesPlace = (10 + ne) * 4;
            for (int i = 0; i < 2 * ne; i++)
                iptr[10 + ne + i] = NOANGLE;

            m_outpos = (10 + 3 * ne) * 4;
            m_CounterPlace = 16;

            if (m_isCompressed)
            {
                // Five ints of coder parameters are written at the data start; each packs one
                // coder's three parameters into the low byte, bits 8 to 15 and bits 16 and up.
                int bp = m_outpos / 4;
                int nsign = 0;
                m_STime.Init(31, 0, nsign);
                iptr[bp] = 31 + (nsign << 16);
                int bns = MFCprBits.BSignal;
                // With the default BSignal of 21, the signal coders are given 32 - 21 = 11 low
                // bits that SaveD2 drops with rounding.
                int bss = 32 - bns;
                int cns = MFCprBits.CSignal;
                int bnb = MFCprBits.BBase;
                int bsb = 32 - bnb;
                int cnb = MFCprBits.CBase;
                for (int i = 0; i < nc; i++)
                    m_SPoint[i].Init(bns, bss, cns, bnb, bsb, cnb);
                iptr[bp + 1] = (cns << 16) + (bss << 8) + bns;
                iptr[bp + 2] = (cnb << 16) + (bsb << 8) + bnb;

                int cnp = MFCprBits.CAngPulses;
                int bnt = MFCprBits.BAngTime;
                int bst = 10 - bnt;
                int cnt = MFCprBits.CAngTime;
                for (int i = 0; i < ne; i++)
                    m_SAngle[i].Init(bnt, bst, cnt, MFCprBits.BAngPulses, cnp);
                iptr[bp + 3] = bnt + (bst << 8) + (cnt << 16);
                iptr[bp + 4] = MFCprBits.BAngPulses + (cnp << 16);

                // Moves the data start past the five-int parameter block and keeps header int 3 in
                // step with it.
                m_outpos += 20;
                *(iptr + 3) += 20;

                // From here on, record data goes through the bit stream, which starts at the
                // updated offset.
                m_Outstr.Init(m_outptr, m_outlen, m_outpos);

                maxEncTime = ((1 << bnt) - 2) << bst;
                emptyEncTime = ((1 << bnt) - 1) << bst;
            }
        }

        /// <summary>
        /// Call once after the last record. In compressed mode the bit stream is flushed to get the
        /// final length. Example: a 64-byte header plus two raw 48-byte records returns 160 and
        /// stores a size of 152.
        /// </summary>
        public unsafe int CloseSection()
        {
            if (m_isCompressed)
            {
                m_outpos = m_Outstr.Close();
            }

            *((int*)m_outptr + 1) = m_outpos - 8; // размер записи обычно Root0 + RootAdd
            *(int*)(m_outptr + m_CounterPlace) = m_Counter;

            return m_outpos;
        }

        public unsafe void AddTime(int time)
        {
            // Each AddTime starts one record, so m_Counter ends as the record count.
            m_Counter++;

            if (m_isCompressed)
            {
                m_STime.Write(m_Outstr, time);
            }
            else
            {
                *(int*)(m_outptr + m_outpos) = time;
                m_outpos += 4;
            }

            if (lasttime != 0) dtime = (ushort)(time - lasttime);
            lasttime = time;
        }

        public unsafe void AddConvolution(int ch, int _sx, int _sy, int _bx, int _by)
        {
            // Inputs are doubled, and the signal is rotated into the frame of the base vector: sx
            // becomes its projection on the base direction and sy the perpendicular part, so its
            // length is kept. Example: base (0, 1) and signal (3, 4) double to (0, 2) and (6, 8);
            // bk is 2, so the signal becomes (8, -6).
            double by = _by * 2;
            double bx = _bx * 2;
            double sy = _sy * 2;
            double sx = _sx * 2;
            double bk, x;

            // The rotation is skipped when the base lies on the non-negative x axis, where it
            // would leave the signal unchanged; this includes a zero base.
            if (by != 0 || bx < 0)
            {
                bk = Math.Sqrt(bx * bx + by * by);
                if (bk != 0)
                {
                    x = (((sx * bx) + (sy * by)) / bk);
                    sy = (((sy * bx) - (sx * by)) / bk);
                    sx = x;
                }
            }
            // Clamping keeps the rotated doubles inside int range before the cast.
            double MaxD2 = 2147418112.0;
            int isx = (int)Math.Max(-MaxD2, Math.Min(MaxD2, sx));
            int isy = (int)Math.Max(-MaxD2, Math.Min(MaxD2, sy));

            // The base is stored doubled but not rotated.
            int ibx = _bx * 2;
            int iby = _by * 2;

            SavePoint spi = m_SPoint[ch];
            // Each of the four values has its own second-difference coder, so ch must be below
            // MaxNConv.
            if (m_isCompressed)
            {
                spi.CSX.Write(m_Outstr, isx);
                spi.CSY.Write(m_Outstr, isy);
                spi.CBX.Write(m_Outstr, ibx);
                spi.CBY.Write(m_Outstr, iby);
            }
            else
            {
                int* iptr = (int*)(m_outptr + m_outpos);
                *(iptr + 0) = isx;
                *(iptr + 1) = isy;
                *(iptr + 2) = ibx;
                *(iptr + 3) = iby;
                m_outpos += 16;
            }
        }

        /// <summary>
        /// Fills the channel's place in the record with zeros; in compressed mode the zeros also
        /// move that channel's coder history.
        /// </summary>
        public unsafe void AddEmptyConvolution(int ch)
        {
            SavePoint spi = m_SPoint[ch];
            if (m_isCompressed)
            {
                spi.CSX.Write(m_Outstr, 0);
                spi.CSY.Write(m_Outstr, 0);
                spi.CBX.Write(m_Outstr, 0);
                spi.CBY.Write(m_Outstr, 0);
            }
            else
            {
                int* iptr = (int*)(m_outptr + m_outpos);
                *(iptr + 0) = 0;
                *(iptr + 1) = 0;
                *(iptr + 2) = 0;
                *(iptr + 3) = 0;
                m_outpos += 16;
            }
        }

        public unsafe void AddEncoder(int ch, int tim, int val)
        {
            if (m_isCompressed)
            {
                // Clamping keeps real times below emptyEncTime, the code that AddEmptyEncoder
                // writes, so the two cannot collide.
                tim = Math.Max(0, Math.Min(maxEncTime, tim));
                m_SAngle[ch].CTime.Write(m_Outstr, tim);
                m_SAngle[ch].CPulse.Write(m_Outstr, val);
            }
            else
            {
                *(UInt16*)(m_outptr + m_outpos) = (UInt16)tim;
                m_outpos += 2;
                *(int*)(m_outptr + m_outpos) = val;
                m_outpos += 4;
            }
            // The header pair is updated in both modes; the raw val is already written, so only
            // the header keeps the unwrapped angle.
            int* cptr = (int*)(m_outptr + m_AnglesPlace) + 2 * ch;
            // The section's first sample seeds both the first and the latest angle, so its shift
            // below is zero.
            if (*cptr == NOANGLE)
            {
                *cptr = *(cptr + 1) = val;
            }
            // Header int 9+ch is used as a period; val is shifted by whole periods to the multiple
            // nearest the last stored angle, unwrapping rollover. With aa = 1000, last 1990 and
            // val 10, val becomes 2010. A zero aa divides by zero, and Math.Round turns the result
            // into NaN, which breaks the cast.
            int aa = ((int*)m_outptr)[9 + ch];
            val += (int)Math.Round((double)(*(cptr + 1) - val) / aa) * aa;
            *(cptr + 1) = val;
        }

        /// <summary>
        /// An empty sample writes only the reserved time and no value; in raw form that is a 16-bit
        /// -1 taking 2 bytes.
        /// </summary>
        public unsafe void AddEmptyEncoder(int ch)
        {
            if (m_isCompressed)
            {
                m_SAngle[ch].CTime.Write(m_Outstr, emptyEncTime);
            }
            else
            {
                *(short*)(m_outptr + m_outpos) = -1;
                m_outpos += 2;
            }
        }

        public void AddTilt(int tilt0, int tilt1)
        {
        }

        /// <summary>
        /// Writes the int just before the angle pairs, the slot StartSection set to -1, so it must
        /// be called after StartSection.
        /// </summary>
        public unsafe void SetSectionType(int tp)
        {
            *((int*)(m_outptr + m_AnglesPlace) - 1) = tp;
        }

        public void InitFormat(System.Collections.Generic.List<C5RecordV2Descriptor> mtype)
        {
            throw new NotSupportedException();
        }

        public unsafe void ProcessBuffer(uint* buf, int count)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Coders for the maximum channel and encoder counts are built once; StartSection later
        /// re-inits only the first nc and ne of them with the current MFCprBits values.
        /// </summary>
        private void CreateCompressors()
        {
            {
                int nsign = 0;
                m_STime = new SaveD2(31, 0, nsign);

                int bns = MFCprBits.BSignal;
                int bss = 32 - bns;
                int cns = MFCprBits.CSignal;
                int bnb = MFCprBits.BBase;
                int bsb = 32 - bnb;
                int cnb = MFCprBits.CBase;
                m_SPoint = new SavePoint[MaxNConv];
                for (int i = 0; i < MaxNConv; i++)
                    m_SPoint[i] = new SavePoint(bns, bss, cns, bnb, bsb, cnb);

                int cnp = MFCprBits.CAngPulses;
                int bnt = MFCprBits.BAngTime;
                int bst = 10 - bnt;
                int cnt = MFCprBits.CAngTime;
                m_SAngle = new SaveAngle[MaxNEnc];
                for (int i = 0; i < MaxNEnc; i++)
                    m_SAngle[i] = new SaveAngle(bnt, bst, cnt, MFCprBits.BAngPulses, cnp);

                m_Outstr = new BitWStream();
            }
        }
    }

    /// <summary>
    /// Coders for one convolution channel, two for the signal components and two for the base
    /// components, each keeping its own history.
    /// </summary>
    class SavePoint
    {
        internal SaveD2 CSX;
        internal SaveD2 CSY;
        internal SaveD2 CBX;
        internal SaveD2 CBY;

        internal SavePoint(int snb, int snl, int snc, int bnb, int bnl, int bnc)
        {
            CSX = new SaveD2(snb, snl, snc);
            CSY = new SaveD2(snb, snl, snc);
            CBX = new SaveD2(bnb, bnl, bnc);
            CBY = new SaveD2(bnb, bnl, bnc);
        }

        internal void Init(int snb, int snl, int snc, int bnb, int bnl, int bnc)
        {
            CSX.Init(snb, snl, snc);
            CSY.Init(snb, snl, snc);
            CBX.Init(bnb, bnl, bnc);
            CBY.Init(bnb, bnl, bnc);
        }
    }

    /// <summary>
    /// Coders for one encoder: the time goes straight to a VarCprWrite and the pulse value through
    /// a second-difference SaveD2.
    /// </summary>
    class SaveAngle
    {
        internal SaveD2 CPulse;
        internal VarCprWrite CTime;

        internal SaveAngle(int nhtime, int nltime, int nctime, int nbpulse, int ncpulse)
        {
            CPulse = new SaveD2(nbpulse, 0, ncpulse);
            CTime = new VarCprWrite(nhtime, nltime, nctime);
        }

        internal void Init(int nhtime, int nltime, int nctime, int nbpulse, int ncpulse)
        {
            CPulse.Init(nbpulse, 0, ncpulse);
            CTime.Init(nhtime, nltime, nctime);
        }
    }

    /// <summary>
    /// First-difference coder: it drops nl low bits with rounding and writes the change from the
    /// previous rounded value. Example with nl = 2: nss is 2, so an input of 7 becomes (7 + 2)
    /// &gt;&gt; 2 = 2.
    /// </summary>
    class SaveD1
    {
        private VarCprWrite m_sw;
        private int last;
        private int nb;
        private int nl;	// последние nl бит не сохр.
        private int nss; // округление nl - 1
        internal SaveD1(int _nb, int _nl, int _nc)
        {
            m_sw = new VarCprWrite(_nb, 0, _nc);
            nb = _nb;
            nl = _nl;
            nss = (1 << nl) >> 1;
        }

        internal void Write(BitWStream bw, int s)
        {
            s = (s + nss) >> nl;
            m_sw.Write(bw, s - last); last = s;
        }

        internal void Init(int _nb, int _nl, int _nc)
        {
            m_sw.Init(_nb, 0, _nc);
            nb = _nb;
            nl = _nl;
            nss = (1 << nl) >> 1;
            last = 0;
        }
    }

    /// <summary>
    /// Second-difference coder: after rounding off nl low bits it writes s - 2*last1 + last2, which
    /// stays zero while the input changes at a constant rate. Example with nl = 0: the inputs 10,
    /// 20, 30 are written as 10, 0, 0.
    /// </summary>
    class SaveD2
    {
        private VarCprWrite m_sw;
        private int last1;
        private int last2;
        private int nb;
        private int nl;	// последние nl бит не сохр.
        private int nss; // округление nl - 1
        public int CBits { get { return m_sw.NCpr; } }
        internal SaveD2(int _nb, int _nl, int _nc)
        {
            m_sw = new VarCprWrite(_nb, 0, _nc);
            nb = _nb;
            nl = _nl;
            nss = (1 << nl) >> 1;
        }

        internal void Init(int _nb, int _nl, int _nc)
        {
            m_sw.Init(_nb, 0, _nc);
            nb = _nb;
            nl = _nl;
            nss = (1 << nl) >> 1;
            // Clearing the history makes the first value of a section be written as itself.
            last1 = last2 = 0;
        }

        internal void Write(BitWStream bw, int s)
        {
            // Example with nl = 11: nss is 1024, so 3000 becomes (3000 + 1024) >> 11 = 1.
            s = (s + nss) >> nl;
            m_sw.Write(bw, s - 2 * last1 + last2);
            last2 = last1; last1 = s;
        }
    }

    /// <summary>
    /// Public mutable coder widths; StartSection reads them again on each call and writes them into
    /// the parameter block, so a change takes effect from the next section.
    /// </summary>
    public class MFCprBits
    {
        public static int BSignal = 21;
        public static int BBase = 16;
        public static int BAngTime = 7;
        public static int BAngPulses = 24;

        public static int CSignal = 12;
        public static int CBase = 5;
        public static int CAngTime = 0;
        public static int CAngPulses = 0;
    }
}

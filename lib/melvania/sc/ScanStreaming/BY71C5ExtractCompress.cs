/*
 * Parses a stream of 32-bit words into records and feeds the convolution records of one source
 * into a compressor, gated by mirror and pan encoder angles. A word with the sign bit set starts a
 * record; bits 24-30 give its length including the header, bits 0-15 an order number, and bits
 * 16-31 a code that routes it to encoder handling, convolution compression or plain pass-through.
 * While the angles are in the allowed area mask a compressor section is open; it closes when they
 * leave the mask or the compressor fills, and the filled buffer is traded through the swap
 * delegate for a fresh one. Init must precede ProcessBuffer, SetPadding must precede it for
 * EndOfFrameV2 framing, and Close flushes a section still open at the end.
 */
using melvania.sc.ScanStreaming;
using System;
using System.IO;
using System.Linq;
using System.Text;
using melvania.lib.StreamFormats;
using melvania.lib.Streaming;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;
using System.Collections;

namespace melvania.sc.ScanStreaming
{
    public class BY71C5ExtractCompress : BYxxExtractCompress
    {
        public BY71C5ExtractCompress()
        {
            // NJump and the two warning counters are static, so every instance shares them and
            // constructing a new extractor clears the totals of all earlier ones.
            for (int i = 0; i < NJump.Length; i++) NJump[i] = 0;
            EncoderWarnings = 0;
            ConvolutionWarnings = 0;
            NNotWritten = 0;
        }

        /// <summary>
        /// Returns the shared array itself, so callers see live counts: [0] repeated order number,
        /// [1] gap of 2 to 7, [2] 8 to 63, [3] 64 and more, [4] backwards.
        /// </summary>
        public static int[] Jumps
        {
            get
            {
                return NJump;
            }
        } // end Jumps
        static int[] NJump = new int[5];

        /// <summary>
        /// Has the sign bit set and a length field of 1, so it would parse as a header; ProcessBuf1
        /// counts it as a not-written word instead, and the padding check accepts it like zero.
        /// </summary>
        public const uint SpecialWord = 0x81FF0000;
        private const int LPBUF = 1024;

        private int m_ConvId;
        private int m_nfr;
        private uint m_fmask;
        private int m_maxnfr;
        private int m_WindowLength;
        private int m_mtype;
        protected uint m_RecId;
        /// <summary>
        /// Holds one record; 128 words suffice because the 7-bit length field allows at most 127
        /// words including the header.
        /// </summary>
        protected uint[] m_RecBuf;
        protected int m_RecPtr;
        private uint[] m_forPan;
        private int m_tag;
        private int m_npMirror;
        private int m_npPan;
        private bool m_HaveAngles;
        private BitArray[] m_Areas;
        private double[][] m_initareas;
        private ProcessByteArray m_swap;
        private PacketSample m_buffer;
        protected FramePaddingType m_PaddingType;
        protected int m_FrameSize;
        protected int m_NPaddingQuads;
        /// <summary>
        /// Position inside the current frame, kept between buffers so framing continues across
        /// packet boundaries.
        /// </summary>
        protected int m_PaddingPtr;
        /// <summary>
        /// Words still owed to the current record; nonzero after a call means the record continues
        /// in the next span or buffer.
        /// </summary>
        protected int m_Cntr;
        private int m_LastOrder;
        protected IBY71C5Process m_Compress;
        /// <summary>
        /// Last doubled time stamp per encoder, [0] mirror and [1] pan, zero meaning none yet;
        /// m_MaxNoEncoder keeps the longest gap in ticks.
        /// </summary>
        private int[] m_NoEncoder;
        private int[] m_MaxNoEncoder;
        protected CprLogErrUnsafe m_logerr;

        public int NInpRec;
        public int NInpBuf;
        public int NOutRec;
        public int NOutBuf;
        protected int NZeroes;
        protected int NLost;
        protected int NAlien;
        protected int NAlienEnc;
        protected int NBrokenRec;
        protected int NWrongPadding;
        protected int NSpoiledPadding;
        protected int NCorrectedPadding;
        private int NFilteredPoints;
        protected int NTilt;
        public static int NNotWritten;
        private SrcStat SStat;

        /// <summary>
        /// qRunSect is true while a compressor section is open, qCurStat holds the latest angle
        /// test, and qWasGood is set by any in-range test since the last convolution record.
        /// </summary>
        protected bool qRunSect;
        private bool qLastPanWritten;
        private bool qWasGood;
        private bool qWasTest;
        private bool qCurStat;
        private int m_lastNP;

        private double MaxFHBase;
        private double MaxFHSignal;
        public static double MaxXTalk = 300;
        public static double MinBase = 1000;
        public static double MinSignal = 200;

        public static int EncoderWarnings = 0;
        public static int ConvolutionWarnings = 0;

        #region Miscellaneous
        /// <summary>
        /// Static scratch that AddConvolutions fills and ProcConv reads for the amplitude estimate;
        /// shared by every instance.
        /// </summary>
        static int[] firstPt = new int[32];
        #endregion

        #region INITIALIZATION

        public virtual void Init(C5RecordV2Descriptor mtype,
            IEncoderData _EncoderData,
            double[][] areas, ProcessByteArray fswap, int tag,
            IBY71C5Process _process)
        {
            m_ConvId = mtype.getSourceID;
            m_mtype = mtype.RecordType;
            // m_FreqCf only scales the encoder-gap limits in PrintStatistics; record types above 5
            // use the other factor.
            if (m_mtype > 5) m_FreqCf = 3.2150205761316872;
            m_nfr = mtype.NFreq;
            m_maxnfr = mtype.MaxNFreq;
            m_fmask = mtype.m_FreqMask;
            m_WindowLength = (int)mtype.getTimeMarkerFactor;
            // Bit 15 plus the source ID, matched against code & 0x80FF: ID 0x52 gives 0x8052,
            // which selects header codes such as 0x8A52.
            m_RecId = (uint)(32768 + m_ConvId);
            if (_EncoderData != null)
            {
                m_HaveAngles = true;
                m_npMirror = _EncoderData.EncMirror;
                m_npPan = _EncoderData.EncPan;
                // Without areas m_Areas stays null and TestAngles treats every angle pair as in
                // range.
                if (areas != null && areas.Length != 0)
                {
                    // Clone copies only the outer array, so the rows stay shared with the caller;
                    // here they are only printed.
                    m_initareas = (double[][])areas.Clone();
                    m_Areas = EncoderData.GetAngularMaskBits(_EncoderData,
                        areas, LPBUF,
                        128, 192);
                } // end if 
            } // end if 

            m_swap = fswap;
            m_buffer = null;
            m_tag = tag;
            _process.Init(mtype, _EncoderData, tag);

            m_RecBuf = new uint[128];
            m_forPan = new uint[3];

            m_Compress = _process;
            qRunSect = false;
            m_Cntr = 0;
            NInpRec = NInpBuf = NOutBuf = NOutRec = 0;
            NZeroes = NLost = NAlien = NAlienEnc = NBrokenRec = 0;
            NWrongPadding = NSpoiledPadding = NCorrectedPadding = 0;
            NNotWritten = 0;
            NTilt = 0;
            NFilteredPoints = 0;
            AlienSrcMask = new BitArray(256);
            SStat = new SrcStat();
            SStat.Init();
            m_logerr = new CprLogErrUnsafe();
            m_NoEncoder = new int[2];
            m_MaxNoEncoder = new int[2];
        } // end Init

        /// <summary>
        /// Needed before processing EndOfFrameV2 input: each frame of _FrameSize words ends in
        /// _NPadding padding words.
        /// </summary>
        public void SetPadding(FramePaddingType _paddingType, int _FrameSize,
            int _NPadding)
        {
            m_PaddingType = _paddingType;
            m_FrameSize = _FrameSize;
            m_NPaddingQuads = _NPadding;
        } // end SetPadding

        #endregion

        /// <summary>
        /// Error positions are logged against this packet's words, and CloseBuf runs once after
        /// every record in the buffer has been walked.
        /// </summary>
        public virtual unsafe void ProcessBuffer(IWordMem _buf, uint _count)
        {
            NInpBuf++;
            uint* buf = (uint*)((PacketSample)_buf).GetIntPtrBuf();
            m_logerr.SetBuf(buf, (int)_count);

            if (m_PaddingType != FramePaddingType.EndOfFrameV2)
            {
                ProcessBuf1(buf, 0, (int)_count);
            }
            else
            {
                ProcessBuf2(buf, (int)_count);
            } // end if

            CloseBuf();
        } // end ProcessBuffer

        /// <summary>
        /// Passes data words to ProcessBuf1 frame by frame and skips padding. With frame 256,
        /// padding 4, m_PaddingPtr 0 and 300 words: 0-251 are parsed, 252-255 checked and skipped,
        /// 256-299 parsed, and m_PaddingPtr ends at 44 for the next buffer.
        /// </summary>
        private unsafe void ProcessBuf2(uint* buf, int _count)
        {
            int ptr = 0;
            while (true)
            {
                int _to_part = Math.Min(_count - ptr, m_FrameSize - m_NPaddingQuads - m_PaddingPtr);
                if (_to_part > 0)
                {
                    int _mid = ptr + _to_part;
                    // check padding 
                    int _pad_count = Math.Min(_count - _mid, m_NPaddingQuads);
                    bool bad_padding = false;
                    for (int i = 0; i < _pad_count; i++)
                    {
                        uint ww = buf[_mid + i];
                        if (ww != 0 && ww != SpecialWord)
                        {
                            // bad word
                            NSpoiledPadding++;
                            bad_padding = true;
                        } // end if 
                    } // end for
                    if (bad_padding)
                    {
                        // Each bad word counts in NSpoiledPadding and the block once in
                        // NWrongPadding, with one error mark at its first word.
                        NWrongPadding++;
                        SetErr(6, _mid);
                    } // end if 
                    // out abbreviated buffer
                    ProcessBuf1(buf, ptr, _mid);
                    ptr += _to_part;
                    m_PaddingPtr += _to_part;
                } // end if 
                if (ptr == _count) break;   // end of processing
                _to_part = Math.Min(_count - ptr, m_FrameSize - m_PaddingPtr);
                ptr += _to_part;
                m_PaddingPtr = (m_PaddingPtr + _to_part) % m_FrameSize;
            } // end while 
        } // end ProcessBuf2
        protected BitArray AlienSrcMask;

        /// <summary>
        /// Resumable parser: m_Cntr, m_RecBuf and m_RecPtr carry a partial record across calls, so
        /// records split by buffer ends or padding are rebuilt. A record is used only when it is
        /// complete and the next word is a header or the span ends.
        /// </summary>
        protected virtual unsafe void ProcessBuf1(uint* buf, int ptr, int _end)
        {
            while (ptr < _end)
            {
                if (m_Cntr == 0)
                {
                    // record starting
                    uint w = buf[ptr];
                    if ((int)w >= 0)
                    {
                        // = non-header atom
                        if (NInpRec > 0)
                        {
                            // Stray words count only once a record has been seen, so data before
                            // the first header passes silently.
                            if (w == 0)
                            {
                                NZeroes++;
                                SetErr(0, ptr);
                            }
                            else
                            {
                                NLost++;
                                SetErr(1, ptr);
                            } // end if
                        } // end if 
                        ptr++;
                        continue;
                    }
                    if (w == SpecialWord)
                    {
                        NNotWritten++;
                        SetErr(7, ptr);
                        ptr++;
                        continue;
                    } // end if 
                    // Header 0x85123456 gives length 5, so four more words are expected; length 0
                    // gives -1 and the header is skipped alone.
                    m_Cntr = (((int)w >> 24) & 0x7f) - 1;
                    ptr++;
                    if (m_Cntr < 0)
                    {
                        m_Cntr = 0;
                        continue;
                    } // end if 
                    m_RecBuf[0] = w;
                    m_RecPtr = 1;
                } // end if 

                // record continuing
                bool broken = false;
                while (m_Cntr > 0 && ptr < _end)
                {
                    uint w = buf[ptr];
                    // A header inside a record breaks it; ptr is not advanced, so that header
                    // starts the next record.
                    if ((int)w < 0)
                    {
                        NBrokenRec++;
                        SetErr(4, ptr);
                        m_Cntr = 0; // attempt to recover
                        broken = true;
                        break;
                    }
                    m_RecBuf[m_RecPtr++] = w;
                    ptr++;
                    m_Cntr--;
                } // end for
                if (broken) continue;

                if (m_Cntr > 0) break;

                // buffer has been read up to the next header - check is it there?
                if (ptr < _end && (int)buf[ptr] >= 0)
                {
                    // The word after the record is not a header, so its length field was wrong and
                    // the record is dropped without a count; at the end of a span no check is
                    // possible and the record is accepted.
                    m_Cntr = 0;     // no next header - forget the record
                    continue;
                }

                // entire record was successfully read up to the next header
                // now proceed with the data
                uint header = m_RecBuf[0];
                // TestJump checks the low 16-bit order number and also counts the record in
                // NInpRec.
                TestJump((int)(header & 0xFFFF), ptr);
                uint rescode = header >> 16;
                // Codes 0x8340 to 0x834F are encoder records: 0x8340 mirror, 0x8341 pan, 0x8342
                // and 0x8343 passed through, others counted as unknown encoders.
                if ((rescode & 0xFFF0) == 0x8340)
                {
                    // это запись энкодера - особая обработка энкодера
                    switch (rescode & 0xF)
                    {
                        case 0:
                            ProcMirror();
                            break;
                        case 1:
                            ProcPan();
                            break;
                        case 2:
                        case 3:
                            // мусор, можно выбкидывать, но проще вывалить в общий поток
                            if (qRunSect) m_Compress.SaveRecord(m_RecBuf);
                            break;
                        default:
                            // чужак-незнакомец
                            NAlienEnc++;
                            AlienSrcMask[(int)(rescode & 0xff)] = true;
                            if (qRunSect) m_Compress.SaveRecord(m_RecBuf);
                            break;
                    } // end switch
                    continue;   // за энкодерной секцией нет ничего
                } // end if 

                // нормальная секция - определяем, принимает ли участие в свертке
                if ((rescode & 0x80FF) == m_RecId)
                {
                    // запись свертки 
                    ProcConv(ptr);
                    continue;
                }

                // сюда дошли - не свертка и не энкодер
                if (qRunSect) m_Compress.SaveRecord(m_RecBuf);
                // Every record reaching here, unknown ones included, has already gone to an open
                // section; the code byte now only decides what is counted.
                if ((rescode & 0xF0) != 0x50)
                {
                    // чужак-незнакомец - в том числе не источник
                    NAlien++;
                    AlienSrcMask[(int)(rescode & 0xff)] = true;
                    continue;
                }

                // A 0x55 code whose second word has top byte exactly 1 is counted as a tilt
                // record.
                if ((rescode & 0xff) == 0x55 && (int)m_RecBuf[1] >> 24 == 1)
                {
                    NTilt++;
                    continue;
                }
                continue;
            } // end while 
        } // end ProcessBuf1 
        protected double m_FreqCf = 1;

        /// <summary>
        /// The order difference is taken as a 16-bit short, so 0xFFFF followed by 0 gives 1. Last
        /// 10, now 20 gives 10 and counts in NJump[2]; 10 again gives 0 and counts in NJump[0]. The
        /// first record has nothing to compare with.
        /// </summary>
        protected void TestJump(int ord, int ptr)
        {
            if (NInpRec != 0)
            {
                short delta = (short)(ord - m_LastOrder);
                if (delta != 1)
                {
                    SetErr(5, ptr);
                    if (delta < 0) NJump[4]++;
                    else if (delta == 0) NJump[0]++;
                    else if (delta >= 64) NJump[3]++;
                    else if (delta >= 8) NJump[2]++;
                    else NJump[1]++;
                }
            }
            m_LastOrder = ord;
            NInpRec++;
        } // end TestJump

        #region Encoder statistics
        private int xLastMirror;
        private int xLastPan;
        private int lastPan;

        /// <summary>
        /// Without encoder data the record is dropped, neither saved nor counted; otherwise it is
        /// kept only when the angle pair is in range.
        /// </summary>
        protected void ProcMirror()
        {
            if (!m_HaveAngles) return;
            // Stamps are doubled here and halved after subtracting: 1000 then 1500 give (3000 -
            // 2000) / 2 = 500 ticks.
            int _enc = (int)m_RecBuf[2] << 1;
            if (m_NoEncoder[0] != 0)
            {
                // had start
                m_MaxNoEncoder[0] = Math.Max(m_MaxNoEncoder[0], (_enc - m_NoEncoder[0]) / 2);
            }
            m_NoEncoder[0] = _enc;

            // Shift left then right by 8 sign-extends the low 24 bits; with m_npMirror 4096, 1024
            // maps to step 256 and -1024 to 768.
            int mirror = (int)m_RecBuf[1] << 8 >> 8;
            int RecEnc = (int)Math.Round(mirror / (double)m_npMirror * 1024) & 0x3ff;
            xLastMirror = RecEnc;

            // If this opens a section, a pan record is written first so the section starts with
            // both angles.
            TestAngles(true);
            if (qCurStat)
            {
                // refusing to save when mirror is in forbidden zone
                m_Compress.AddEncoder(m_RecBuf);
                NOutRec++;
            }
        } // end ProcMirror

        /// <summary>
        /// Same as ProcMirror for pan, and also stores lastPan and qLastPanWritten for the pan
        /// record TestAngles writes when a mirror record opens a section.
        /// </summary>
        protected void ProcPan()
        {
            if (!m_HaveAngles) return;
            int _enc = (int)m_RecBuf[2] << 1;
            if (m_NoEncoder[1] != 0)
            {
                // had start
                m_MaxNoEncoder[1] = Math.Max(m_MaxNoEncoder[1], (_enc - m_NoEncoder[1]) / 2);
            }
            m_NoEncoder[1] = _enc;

            int pan = (int)m_RecBuf[1] << 8 >> 8;
            double _pan_d = (double)pan / m_npPan;
            int RecEnc = (int)Math.Round(_pan_d * 1024) & 0x3ff;
            xLastPan = RecEnc;
            lastPan = pan;
            qLastPanWritten = true;

            TestAngles(false);
            if (qCurStat)
            {
                // refusing to save when pan is in forbidden zone
                m_Compress.AddEncoder(m_RecBuf);
                NOutRec++;
            }
        } // end ProcPan
        #endregion

        protected virtual void SetErr(int code, int ptr)
        {
            m_logerr.SetErr(code, ptr);
        }

        protected virtual void SaveLog(TextWriter _log)
        {
            m_logerr.SaveLog(_log);
        }

        protected virtual void CloseBuf()
        {
            m_logerr.CloseBuf();
        }

        #region Convolution processing

        /// <summary>
        /// Compresses a convolution record when the angles are in range now or were at an encoder
        /// record since the previous convolution record. Afterwards the section closes if the
        /// angles are out of range or the compressor is full. Any exception is logged, the record
        /// is lost and parsing goes on.
        /// </summary>
        protected void ProcConv(int ptr)
        {
            try
            {
                TestAngles(false);
                if (!qWasTest) qWasGood = qRunSect;
                if (qWasGood)
                {
                    int _np = 0;
                    bool ok = false;
                    try
                    {
                        ok = m_Compress.AddConvolutions(m_RecBuf, out _np, firstPt);
                    }
                    catch (Exception _exc)
                    {
                        HWEnv.ErrorLog.WriteLine("Exception in attempt to AddConolution {0}", _exc);
                    }
                    if (!ok)
                    {
                        NBrokenRec++;
                        // Marks the failed record every 16 words, starting m_RecPtr words back
                        // from ptr.
                        for (int _ptr = ptr - m_RecPtr; _ptr < ptr; _ptr += 16)
                            SetErr(4, _ptr);
                        m_lastNP = 0;
                    }
                    else
                    {
                        // статистика по совокупности записей
                        SStat.AddTime((int)m_RecBuf[m_RecPtr - 1] << 1, m_lastNP);
                        m_lastNP = _np;
                        // вычисляем амплитуду высокой гармоники задающего сигнала
                        // и базовую амплитуду
                        int _pb, _ps;
                        // Type 7 uses stride 4 and offset 5, others 3 and 4: for type 7 the signal
                        // comes from firstPt[0] and [5], the base from [4] and [9]. Each is a
                        // magnitude over 32768, so 3000 and 4000 give 5000 / 32768 = 0.153.
                        int _stride = (m_mtype == 7) ? 4 : 3;
                        int _fixer;
                        if (m_mtype == 7) _fixer = 5; else _fixer = 4;
                        _pb = 0;
                        _ps = _stride;
                        double _sig, _base;
                        _sig = Math.Sqrt((double)firstPt[_pb] * firstPt[_pb] + (double)firstPt[_pb + _fixer] * firstPt[_pb + _fixer]) / 32768.0;
                        _base = Math.Sqrt((double)firstPt[_ps] * firstPt[_ps] + (double)firstPt[_ps + _fixer] * firstPt[_ps + _fixer]) / 32768.0;

                        MaxFHBase = Math.Max(MaxFHBase, _base);
                        MaxFHSignal = Math.Max(MaxFHSignal, _sig);
                        NOutRec++;
                    } // end if record processed and counted

                } // end if was good condition
                qWasGood = qWasTest = false;
                // end of record processing, now continue

                if (qRunSect)
                {
                    // A zero-length section keeps its buffer; otherwise the filled buffer goes out
                    // through m_swap and a new one comes back.
                    if (!qCurStat || m_Compress.IsFull())
                    {
                        int _sect_length = m_Compress.CloseSection();
                        if (_sect_length > 0)
                            m_buffer = m_swap(m_buffer, _sect_length);
                        qRunSect = false;
                    } // end if not in range or section out of buffer space
                } // end if convolution writing
            }
            catch (Exception _exc)
            {

                HWEnv.ErrorLog.WriteLine("Exception in ProcConv {0}", _exc);
                HWEnv.ErrorLog.Flush();
            }
        } // end ProcConv

        /// <summary>
        /// Looks up the last quantized pan and mirror in m_Areas, row by pan and bit by mirror; a
        /// missing row means out of range, no mask means always in range. In range with no open
        /// section, it opens one and counts it in NOutBuf.
        /// </summary>
        private unsafe void TestAngles(bool forcePan)
        {
            qWasTest = true;
            if (m_Areas != null)
            {
                BitArray _bits = m_Areas[xLastPan];
                if (_bits == null) qCurStat = false;
                else qCurStat = _bits[xLastMirror];
            }
            else qCurStat = true;
            if (qCurStat)
            {
                qWasGood = true;
                if (!qRunSect)
                {
                    NOutBuf++;
                    if (m_buffer == null)
                    {
                        // открываем сразу первый буфер
                        // обычно он получается с разрывом
                        m_buffer = m_swap(m_buffer, 0);

                    } // end if
                    m_Compress.InitBuffer((byte*)m_buffer.GetIntPtrBuf(), m_buffer.SizeBytes);
                    m_Compress.StartSection();
                    qRunSect = true;
                    if (forcePan && qLastPanWritten)
                    {
                        // A pan header with length 3 and order 0, followed by the last 24-bit pan
                        // value and the current record's third word.
                        m_forPan[0] = 0x83410000;
                        m_forPan[1] = (uint)(lastPan & 0xFFFFFF);
                        m_forPan[2] = m_RecBuf[2];
                        m_Compress.AddEncoder(m_forPan);
                    } // end if 

                } // end if need to open

            } // end if in range
        } // end TestAngles

        /// <summary>
        /// Needed at end of stream: a section still open is closed and its buffer handed to m_swap
        /// even when empty.
        /// </summary>
        public void Close()
        {
            if (qRunSect)
            {
                int _slen = m_Compress.CloseSection();
                m_buffer = m_swap(m_buffer, _slen);
                qRunSect = false;
            } // end if 
        } // end Close
        #endregion

        public static string WMSG(bool b)
        {
            if (b) return "Warning,";
            else return "";
        }

        /// <summary>
        /// Each call also adds to the static ConvolutionWarnings and EncoderWarnings, so printing
        /// twice counts warnings twice.
        /// </summary>
        public void PrintStatistics(TextWriter _log)
        {
            _log.WriteLine(" Extract and Compress: Buffers:In/out {0}/{1}, Records In/Out: {2}/{3}",
                NInpBuf, NOutBuf, NInpRec, NOutRec);
            if (NFilteredPoints != 0)
            {
                _log.WriteLine("  Points Filtered Out: {0}", NFilteredPoints);
            } // end if 

            if (m_initareas != null)
            {
                string s = "";
                for (int i = 0; i <= m_initareas.GetUpperBound(0); i++)
                {
                    s += String.Format(" [{0:F4},{1:F4}]*[{2:F4},{3:F4}]",
                        m_initareas[i][0],
                        m_initareas[i][1],
                        m_initareas[i][2],
                        m_initareas[i][3]);
                } // end for
                _log.WriteLine("Initial areas:{0}", s);
            } // end if write initial angles

            if (NZeroes != 0) _log.WriteLine("  Misplaced Zeroes: {0}", NZeroes);

            if (NNotWritten != 0) _log.WriteLine(WMSG(NNotWritten > 0) + "  Not Written Words: {0}", NNotWritten);
            if (NLost != 0) _log.WriteLine(WMSG(NLost > 0) + "  Misplaced non-headers: {0}", NLost);
            if (NBrokenRec != 0) _log.WriteLine("  Broken Records: {0}", NBrokenRec);
            if (NAlien != 0 || NAlienEnc != 0)
            {
                string s = "";
                for (int i = 0; i < 0x100; i++)
                    if (AlienSrcMask[i])
                    {
                        if (s != "") s += ",";
                        s += i.ToString("X2");
                    } // end for 
                _log.WriteLine(WMSG(NAlien > 0) + "  Non-registered: Sources: {0}, Encoders: {1}, IDs: {2} ", NAlien, NAlienEnc, s);
            } // end if 
            if (NSpoiledPadding != 0 || NWrongPadding != 0 || NCorrectedPadding != 0)
            {
                _log.WriteLine("  Padding errors: {0} words, {1} blocks, {2} corrected blocks",
                    NSpoiledPadding, NWrongPadding, NCorrectedPadding);
            } // end if 
            int jsum = NJump[0] + NJump[1] + NJump[2] + NJump[3] + NJump[4];
            if (jsum > 0)
            {
                _log.WriteLine(WMSG(jsum>2)+
                    "  Errors in Recoder order numbers (0:2-7:8-63:64-32K:neg): {0}:{1}:{2}:{3}:{4}",
                    NJump[0], NJump[1], NJump[2], NJump[3], NJump[4]);
            } // end if 
            if (jsum > 2) ConvolutionWarnings++;
            _log.WriteLine("For Combined Records:");
            SStat.PrintStatistics(_log, m_WindowLength);
            for (int i = 0; i < 2; i++)
            {
                // Gap limits are 8000 ticks for the mirror and 64000 for pan, times m_FreqCf.
                double _bound = ((i == 0) ? 8000 : 64000) * m_FreqCf;
                bool _bad = m_MaxNoEncoder[i] > _bound;
                _log.WriteLine(WMSG(_bad) +
                    "For Encoder {0}: Maximal interval: {1} ticks", i, m_MaxNoEncoder[i]);
                if (_bad) EncoderWarnings++;
            } // end for

            SaveLog(_log);
            _log.WriteLine("Convolution statistics:");
            m_Compress.SaveStatistics(_log);
            _log.WriteLine("Tilt records: {0}", NTilt);
            _log.WriteLine("For FH: Max base={0:F0} un, Max signal={1:F2} un", MaxFHBase, MaxFHSignal);
            if (MaxFHBase < MinBase) _log.WriteLine("Warning, low base signal");
            // Tag 4 modulo 100, such as 104, selects the low-signal check; other tags check for
            // too much crosstalk.
            if (m_tag % 100 == 4) // input records only
            {
                if (MaxFHSignal < MinSignal) _log.WriteLine("Warning, low input signal");
            }
            else
                if (MaxFHSignal > MaxXTalk) _log.WriteLine("Warning, high crosstalk signal");
        } // end PrintStatistics
    }
}

/*
 * Runs the same record parsing as its base class, but over a managed copy of each packet, so every
 * word read during parsing is bounds-checked and a read past the copy throws and is logged.
 * ProcessBuffer copies the packet and then drives array versions of ProcessBuf2 and ProcessBuf1.
 * These repeat the base logic except for zero-length headers, while record handling in ProcConv,
 * ProcMirror, ProcPan and TestJump stays in the base class. Error marks go to a CprLogErrSafe that
 * Init creates, so Init has to run before the first buffer.
 */
using melvania.sc.ScanStreaming;
using System;
using System.IO;
using System.Linq;
using melvania.lib.StreamFormats;
using melvania.lib.Streaming;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanStreaming
{
    public class BY71C5ExtractCompressSafe : BY71C5ExtractCompress
    {
        /// <summary>
        /// Reused across calls and only ever grown.
        /// </summary>
        private uint[] ScanBuf;
        protected CprLogErrSafe m_logerrSafe;

        /// <summary>
        /// Does not call the base method, so the input buffer is counted here and the pointer-based
        /// parse is not used.
        /// </summary>
        public override unsafe void ProcessBuffer(IWordMem _buf, uint _count)
        {
            NInpBuf++;
            // Таким образом мы защищаемся от чтения за пределами буфера
            uint _SizeQuads = (uint)_buf.SizeBytes / 4;
            // Grown whenever a larger buffer arrives, so the copy always fits.
            if (ScanBuf == null || ScanBuf.Length < _SizeQuads) ScanBuf = new uint[_SizeQuads];
            uint* scanBufPtr = (uint*)((PacketSample)_buf).GetIntPtrBuf();
            for (uint w = 0; w < _SizeQuads; w++) ScanBuf[w] = *(scanBufPtr + w);
            // The error log is given the copy, so marks use the same offsets as in the packet.
            m_logerrSafe.SetBuf(ScanBuf, (int)_count);
            try
            {
                if (m_PaddingType != FramePaddingType.EndOfFrameV2)
                {
                    ProcessBuf1(ScanBuf, 0, (int)_count);
                }
                else
                {
                    ProcessBuf2(ScanBuf, (int)_count);
                } // end if

                CloseBuf();
            }
            catch (Exception _exc)
            {
                // An exception from the padding check in ProcessBuf2 ends up here and also skips
                // CloseBuf for this buffer.
                HWEnv.ErrorLog.WriteLine("Exception in ProcConv {0}", _exc);
                HWEnv.ErrorLog.Flush();
            } // end catch
        } // end ProcessBuffer

        /// <summary>
        /// Same framing as the base ProcessBuf2, repeated because that one is private and calls the
        /// pointer-based ProcessBuf1; this one calls the array overload.
        /// </summary>
        private void ProcessBuf2(uint[] buf, int _count)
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

        /// <summary>
        /// Base code such as ProcConv and TestJump calls SetErr virtually, so its marks land in
        /// m_logerrSafe too.
        /// </summary>
        protected override void SetErr(int code, int ptr)
        {
            m_logerrSafe.SetErr(code, ptr);
        }

        protected override void SaveLog(TextWriter _log)
        {
            m_logerrSafe.SaveLog(_log);
        }

        protected override void CloseBuf()
        {
            m_logerrSafe.CloseBuf();
        }

        /// <summary>
        /// m_logerrSafe is created after base.Init, and SetErr, SaveLog and CloseBuf here all use
        /// it, so Init must run before any buffer or statistics call.
        /// </summary>
        public override void Init(C5RecordV2Descriptor mtype, IEncoderData _EncoderData, double[][] areas, ProcessByteArray fswap, int tag, IBY71C5Process _process)
        {
            base.Init(mtype, _EncoderData, areas, fswap, tag, _process);
            m_logerrSafe = new CprLogErrSafe();
        }

        /// <summary>
        /// An overload, not an override, of the base ProcessBuf1. Reads are bounds-checked, and an
        /// exception ends this span with m_Cntr and the record buffer left as they were when it was
        /// thrown.
        /// </summary>
        protected void ProcessBuf1(uint[] buf, int ptr, int _end)
        {
            try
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
                        // Unlike the base parser, length 0 is clamped to 0 words left, so such a
                        // header is processed as a one-word record instead of being skipped.
                        m_Cntr = Math.Max((((int)w >> 24) & 0x7f) - 1, 0);
                        ptr++;
                        m_RecBuf[0] = w;
                        m_RecPtr = 1;
                    } // end if 

                    // record continuing
                    bool broken = false;
                    while (m_Cntr > 0 && ptr < _end)
                    {
                        uint w = buf[ptr];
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
                        m_Cntr = 0;     // no next header - forget the record
                        continue;
                    }

                    // entire record was successfully read up to the next header
                    // now proceed with the data
                    uint header = m_RecBuf[0];
                    TestJump((int)(header & 0xFFFF), ptr);
                    uint rescode = header >> 16;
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
                    if ((rescode & 0xF0) != 0x50)
                    {
                        // чужак-незнакомец - в том числе не источник
                        NAlien++;
                        AlienSrcMask[(int)(rescode & 0xff)] = true;
                        continue;
                    }

                    if ((rescode & 0xff) == 0x55 && (int)m_RecBuf[1] >> 24 == 1)
                    {
                        NTilt++;
                        continue;
                    }
                    continue;
                } // end while 
            }
            catch (Exception _exc)
            {
                // Logs and returns: the rest of this span is not parsed, and ProcessBuf2 carries
                // on with the next frame.
                HWEnv.ErrorLog.WriteLine("Exception in BY71C5ExtractCompressSafe {0}", _exc);
                HWEnv.ErrorLog.Flush();
            } // end cathe
        } // end ProcessBuf1 
    }
}

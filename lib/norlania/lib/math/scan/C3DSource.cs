/*
 * Reads a file made of sections and passes each wanted section to an IC7ProcBuffers processor,
 * reading the next section in the background while the current one is processed. Every section
 * starts with an 8-byte header that holds a tag and a byte length. Each read also fetches the
 * header that follows, so the next step can be chosen without another read. Tag-0 sections go to
 * IC3DProcComments. A change of tag starts a new ScanStatusData and asks the processor through
 * SetTag whether to read or skip that tag. ProcessNext drives reading, and Close or Abort must
 * follow to wait for any pending read.
 */
using System;
using System.IO;

namespace norlania.lib.math.scan
{
    public class C3DSource : IC7Source
    {
        /// <summary>
        /// A buffer holds one whole section plus the next 8-byte header, so sections are expected
        /// to stay within LBUF - 8 bytes.
        /// </summary>
        private const int LBUF = 4 * 1024 * 1024;  // must be even

        private IC7ProcBuffers m_proc;
        private IC3DProcComments m_proccomments;

        private FileStream m_fs;
        private string m_fname;
        /// <summary>
        /// File offset of the next byte to read.
        /// </summary>
        private long m_pos;
        private long m_len;
        /// <summary>
        /// File offset of the header of the section now being read, later passed to ProcBuffer.
        /// </summary>
        private long m_pos1;
        /// <summary>
        /// Set when no complete header follows the current section.
        /// </summary>
        private bool m_last;
        private IAsyncResult m_async;
        private bool m_started;
        private bool m_datastarted;
        /// <summary>
        /// The two buffers swap roles: m_buf1 holds the data being filled or processed, and m_ptr1
        /// is its filled length, whose last 8 bytes are the next header.
        /// </summary>
        byte[] m_buf1,m_buf2;
        private int m_ptr1, m_ptr2;
        private int m_len1;

        /// <summary>
        /// Tag of the current section and whether SetTag asked for sections with that tag.
        /// </summary>
        private int m_curtag;
        private bool m_wantcur;
        private bool m_paramInited;

        private ScanStatusData m_status;   // for mc data

        public C3DSource(string fn)
        {
            m_buf1 = new byte[LBUF];
            m_buf2 = new byte[LBUF];
            m_fname = fn;
        }

        /// <summary>
        /// Reads the first header into bytes 0..7 with m_ptr1 = 8, so Cvt at m_ptr1 - 8 finds it
        /// the same way it finds headers that trail a section; a file of 8 bytes or less yields
        /// false.
        /// </summary>
        private bool Start()
        {
            m_fs = new FileStream(m_fname, FileMode.Open, FileAccess.Read, FileShare.Read);
            m_len = m_fs.Length;
            m_pos = 0;
            if (m_len <= 8)
                return false;
            m_fs.Read(m_buf1, 0, 8);
            m_pos = 8;
            m_ptr1 = 8;
            m_last = false;
            m_curtag = 0;
            bool ret = StartRead();
            // StartRead left its pending read in m_buf2, and the swap makes that the m_buf1 that
            // ProcessNext waits on.
            if (ret) swapbuf();
            return ret;
        }

        /// <summary>
        /// Moves to the next section to process, handling comment sections and skipping tags that
        /// SetTag declined, then starts an asynchronous read; returns false at the end of the file
        /// or when StartData refuses.
        /// </summary>
        private unsafe bool StartRead()
        {
            if (m_last)
                return false;
            int tag, len;
            while (true)
            {
                Cvt(m_buf1, m_ptr1 - 8, out tag, out len);
                m_ptr2 = len;
                // If no full header fits after this section it is the last one and only its data
                // is read; otherwise the next header comes along. Example: m_pos 8, len 100, m_len
                // 200 gives 8+100+8 ≤ 200, so 108 bytes are read and the next header sits at
                // buffer bytes 100..107.
                if (m_pos + len + 8 > m_len)
                    m_last = true;
                else
                    m_ptr2 += 8;
                // A section that runs past the end of the file is cut to the bytes that remain.
                if (m_pos + len > m_len)
                    m_ptr2 = len = (int)(m_len - m_pos);
                // Comment sections are read synchronously; after the swap their trailing header is
                // at m_ptr1 - 8 for the next loop pass.
                if (tag == 0)
                {
                    m_fs.Read(m_buf2, 0, m_ptr2);
                    m_pos += m_ptr2;
                    swapbuf();
                    m_proccomments.ProcComments(m_buf1, 0,len);
                    if (m_last)
                        return false;
                    continue;
                }

                // On the first data section, peeks at its first 64 bytes so the stream parameters
                // reach the processor before any data, then seeks back so the section is read
                // whole. Byte offsets 20, 28 and 32 are the words 5, 7 and 8 that ProcSect reads.
                if (!m_datastarted)
                {
                    m_datastarted = true;
                    if (!m_proccomments .StartData())
                        return false;

                    m_fs.Read(m_buf2, 0, 64);
                    fixed (byte* pp = m_buf2)
                    {
                        int cbw = *(int*)(pp + 20);
                        int po= *(int*)(pp + 32);
                        int cm= *(int*)(pp + 28);
                        int mv = ReadModeValue((int*)pp, 16);

                        m_proc.SetStreamInfo(mv, cbw, po, cm);
                    }
                    m_fs.Seek(-64, SeekOrigin.Current);
                }

                // Example: tag 124 gives IsCalibr false (last digit 4) and PassNumber 2.
                if (m_curtag != tag)
                {
                    if (m_status != null)
                    {
                        bool warn;
                        m_status.PrintStatistics(Console.Out, out warn);
                    }

                    m_proc.SetScanStatistics(m_status = new ScanStatusData());

                    m_proccomments.SetAngleInfo(m_proc);

                    m_status.IsCalibr = !(tag % 10 == 4);
                    m_status.PassNumber = (tag % 100)/10;
                    m_curtag = tag;

                    m_wantcur = m_proc.SetTag(m_curtag, false);
                }
                if (m_wantcur)
                    break;

                if (m_last)
                    return false;
                // Skipping: move past the data and read only the next header, which after the swap
                // sits at m_ptr1 - 8 = 0.
                m_pos += len;
                m_fs.Seek(m_pos, SeekOrigin.Begin);
                m_fs.Read(m_buf2, 0, m_ptr2 = 8);
                m_pos += 8;
                swapbuf();
            }
            m_curtag = tag;
            m_pos1 = m_pos - 8;
            m_len1 = len;
            m_async = m_fs.BeginRead(m_buf2, 0, m_ptr2, null, null);
            m_pos += m_ptr2;
            return true;
        }

        /// <summary>
        /// Picks word 7 + 3 × word 4 of the section, so word 4 = 2 selects word 13. An index
        /// outside nwords throws, which keeps the read within the 64-byte peek or within the
        /// section.
        /// </summary>
        private static unsafe int ReadModeValue(int* pp, int nwords)
        {
            long idx = 7 + (long)pp[4] * 3;
            if (idx < 0 || idx >= nwords)
                throw new InvalidDataException("Invalid section header in " + "stream data");
            return pp[(int)idx];
        }

        /// <summary>
        /// Swaps references without copying; m_ptr1 takes the length of the buffer just filled.
        /// </summary>
        private void swapbuf()
        {
            byte[] tmp = m_buf1;
            m_buf1 = m_buf2;
            m_buf2 = tmp;
            m_ptr1 = m_ptr2;
        }

        /// <summary>
        /// Completes the pending BeginRead; this must run before m_buf1 is read or the stream is
        /// closed.
        /// </summary>
        private void WaitEnd()
        {
            if (m_async != null)
            {
                m_fs.EndRead(m_async);
                m_async = null;
            }
        }

        private unsafe void Cvt(byte[] _buf, int p, out int tag, out int len)
        {
            fixed (byte* px = _buf)
            {
                tag = *(int*)(px + p);
                len = *(int*)(px + p + 4);
            }
        }

        #region IC7Source Members

        public IC7ProcBuffers Proc
        {
            get
            {
                return m_proc;
            }
            set
            {
                m_proc = value;
            }
        }
        public IC3DProcComments ProcComments
        {
            get { return m_proccomments; }
            set { m_proccomments = value; }
        }
        /// <summary>
        /// Processes up to nsects sections; returns false when none remain or the first Start
        /// fails.
        /// </summary>
        public unsafe bool ProcessNext(int nsects)
        {
            bool more;
            if (!m_started)
            {
                more = Start();
                if (!more)
                    return false;
                m_started = true;
            }
            more = true;
            while (more && --nsects >= 0)
            {
                if (m_async == null)
                    return false;
                WaitEnd();

                int tag, len;
                // After the wait, m_buf1 holds the section with the next header at its end.
                Cvt(m_buf1, m_ptr1-8, out tag, out len);
                long pos = m_pos1;
                int len1 = m_len1;
                // When the tag is the same, StartRead goes straight to BeginRead into m_buf2
                // without touching m_buf1, so the next read overlaps ProcSect. pos and len1 are
                // taken first because StartRead overwrites m_pos1 and m_len1.
                if (tag == m_curtag && !m_last)
                {
                    more = StartRead();
                    fixed (byte* pbuf = m_buf1)
                    {
                        ProcSect(pos, pbuf, len1);
                    }
                    swapbuf();
                }
                else
                {
                    // For a new tag or the last section, the data is processed first, because
                    // StartRead may then do synchronous reads and swaps that replace m_buf1.
                    fixed (byte* pbuf = m_buf1)
                    {
                        ProcSect(pos, pbuf, len1);
                    }
                    if (!m_last)
                    {
                        StartRead();
                        swapbuf();
                    }
                }
            }
            return more;
        }

        /// <summary>
        /// Word 1 gives the payload offset counted from word 2: word 1 = 56 gives off 64, and
        /// ProcBuffer gets len - 64 bytes along with the header's file offset.
        /// </summary>
        private unsafe void ProcSect(long pos, byte* buf, int len)
        {
            int* pp = (int*)buf;
            // Reads the same parameter words as the peek in StartRead, but from the buffered
            // section and only once.
            if (!m_paramInited)
            {
                int cm = *(pp + 7);
                int po = *(pp + 8);
                int cbw = *(pp + 5);
                int mv = ReadModeValue(pp, len / 4);

                m_proc.SetStreamInfo(mv, cbw, po, cm);

                m_paramInited = true;
            }

            long loff = (long)*(pp + 1) + 8;
            if (loff < 0 || loff > len)
                throw new InvalidDataException("Invalid section header in " + "stream data");
            int off = (int)loff;
            m_proc.ProcBuffer(pos, (IntPtr)(buf + off), len - off);
        }

        public int GetCurPan() 
        {
            return m_proc.GetCurPan();
        }
        
        /// <summary>
        /// Prints statistics for the last tag, then closes the file and the processor; Abort does
        /// the same but skips the statistics and aborts the processor.
        /// </summary>
        public void Close()
        {
            WaitEnd();
            if (m_status != null)
            {
                bool warn;
                m_status.PrintStatistics(Console.Out, out warn);
            }
            if (m_fs != null)
            {
                m_fs.Close();
                m_proc.Close();
                m_fs = null;
            }
        }

        public void Abort()
        {
            WaitEnd();
            if (m_fs != null)
            {
                m_fs.Close();
                m_proc.Abort();
                m_fs = null;
            }
        }

        #endregion
    }

}

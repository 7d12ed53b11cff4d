/*
 * Reads a binary file of resolved point lines, in the layout MFSaveCloud writes, through a 1 MB
 * buffer and hands each decoded line to every added processor in turn. Process opens the file on
 * its first call, then loops: it refills the buffer when a header or a line body is not fully
 * buffered, decodes the header and points into one reused MFResolvedPtsLine, and calls each
 * processor. The loop stops when all processors report completion or when both buffer and file are
 * exhausted, and then EndProcess is called.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.resolve
{
    public class MFReadCloud : MFProcHead
    {
        /// <summary>
        /// Also bounds the point count per line: (1048576 - 24) / 20 gives at most 52427 points, so
        /// a header plus its body always fits after compaction.
        /// </summary>
        private const int LBUF = 1024 * 1024;
        string m_fn;
        MFProcessResolvedPoints[] m_proc;

        BinaryReader m_br;
        MFResolvedPtsLine m_pts;
        long m_filelength = 0;
        byte[] buf;            // memory
        /// <summary>
        /// Offset of the next unread byte; it never passes bfill.
        /// </summary>
        int bptr;               // block pointer
        int bfill;              // fill pointer

        public MFReadCloud(string _fn)
        {
            m_fn = _fn;
            m_proc = new MFProcessResolvedPoints[0];
        }

        /// <summary>
        /// The array grows by one per call, so processors receive lines in the order they were
        /// added.
        /// </summary>
        public void AddProcessor(MFProcessResolvedPoints _proc)
        {
            int n = m_proc.Length;
            MFProcessResolvedPoints[] newproc = new MFProcessResolvedPoints[n + 1];
            for (int i = 0; i < n; i++)
                newproc[i] = m_proc[i];
            newproc[n] = _proc;
            m_proc = newproc;
        }

        public bool GoodFile()
        {
            return File.Exists(m_fn);
        }

        public override unsafe void Process()
        {
            try
            {
                if (IsComplete)
                    return;
                if (m_proc == null)
                {
                    EndProcess(); 
                    return;
                }
                if (m_br == null)
                {
                    // The reader and buffer live in fields, so a later call continues from the
                    // current position rather than reopening.
                    m_br = new BinaryReader(new FileStream(m_fn, FileMode.Open, FileAccess.Read));
                    m_filelength = m_br.BaseStream.Length;
                    buf = new byte[LBUF];
                    bptr = bfill = 0;
                }
                do
                {
                    if (MFProcess.IsArrayComplete(m_proc))
                        break;

                    long pos = m_br.BaseStream.Position;

                    // The end of input is reached only when the buffer is drained and the stream
                    // is at its end.
                    if (bptr == bfill && pos >= m_filelength)
                        break;
                    // 24 bytes are needed for the header that the save writer emits.
                    if (bptr + 16 + 8 > bfill)
                        ReadBlock();
                    if (bptr + 16 + 8 > bfill)
                        throw new Exception("Truncated line header in ReadResolvedPoints");

                    // Pinning keeps the raw pointers valid; header ints sit at bytes 0, 4, 8 and
                    // 12, and DX is the double at bytes 16 to 23.
                    fixed (byte* vbuf = buf)
                    {
                        int* ptr = (int *)(vbuf+bptr);
                        int flag = *ptr;
                        int lpts = *(ptr + 1);
                        int freq_spec = *(ptr + 2);
                        int x0 = *(ptr + 3);
                        double dx = *(double*)(ptr + 4);
                        int npp = 5;
                        // The point count is bounded so one line always fits in the buffer after
                        // compaction.
                        if (lpts < 0 || lpts > (LBUF - 24) / (4 * npp))
                            throw new Exception("Invalid line length in ReadResolvedPoints");
                        // The same line object is refilled for every record, so processors must
                        // not keep it between calls.
                        if (m_pts == null)
                            m_pts = new MFResolvedPtsLine(lpts, x0, dx);
                        else
                            m_pts.Realloc(lpts, x0, dx);
                        MFResolvedPoint[] pts = m_pts.Points;

                        // The first header int (the byte size) is read but not used; records are
                        // walked by point count.
                        bptr += 24;

                        if (bptr + 4 * lpts * npp > bfill)
                            ReadBlock();
                        if (bptr + 4 * lpts * npp > bfill)
                            throw new Exception("Truncated line data in ReadResolvedPoints");
                        // ReadBlock may have moved the unread bytes to offset 0, so the pointer is
                        // rebuilt from the new bptr.
                        ptr = (int*)(vbuf + bptr);
                        for (int i = 0; i < lpts; i++)
                        {
                            if (ptr[i * npp + 3] < 0)
                                throw new Exception("Negative amplitude in ReadResolvedPoints");
                            // Each point record is five ints: flag, x, y, amplitude and distance.
                            pts[i].Flag = ptr[i * npp];
                            pts[i].AX = ptr[i * npp + 1];
                            pts[i].AY = ptr[i * npp + 2];
                            pts[i].Amp = ptr[i * npp + 3];
                            pts[i].Dist = ptr[i * npp + 4];
                        }

                        bptr += 4 * lpts * npp;

                        foreach (MFProcessResolvedPoints proc in m_proc)
                            proc.Process(m_pts);
                    }
                } while (!MFProcess.IsArrayComplete(m_proc));
            }
            catch (System.Threading.ThreadAbortException)
            {
                // On a thread abort the reader is closed and EndProcess is skipped; the runtime
                // rethrows the abort after this block.
                if (m_br != null)
                {
                    m_br.Close();
                    m_br = null;
                }
                return;
            }
            EndProcess();
        }

        public override void DoClose()
        {
            if (m_br != null)
            {
                m_br.Close();
                m_br = null;
            }
            // Every processor is ended here, whether or not the file was fully read.
            foreach (MFProcessResolvedPoints proc in m_proc)
                proc.EndProcess();
        }

        /// <summary>
        /// Unread bytes are moved to the front, then refilled up to the buffer size or to end of
        /// file; the return value of Read is ignored.
        /// </summary>
        void ReadBlock()
        {
            int i;
            // Compaction example: with bptr 1000 and bfill 1048576, 1047576 bytes move to the
            // front, leaving room for 1000 new bytes.
            for (i = bptr; i < bfill; i++)
                buf[i - bptr] = buf[i];
            bfill -= bptr;
            bptr = 0;
            long pos = m_br.BaseStream.Position;
            // The read length is the smaller of the bytes left in the file and the free space
            // after the kept bytes.
            int length = (int)Math.Min(m_filelength - pos, (long)(LBUF - bfill));
            m_br.Read(buf, bfill, length);
            bfill += length;
        }
    }
}

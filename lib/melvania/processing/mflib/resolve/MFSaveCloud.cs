/*
 * Writes each resolved line as a binary record to a file, buffering records in memory and writing
 * the buffer out when it would overflow and on close. The file is created on the first Process
 * call. DoClose writes the remainder and closes the file. Abort, which the finalizer also calls,
 * closes and deletes the file if the stream is still open.
 */
using System;
using System.IO;
using System.Diagnostics;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.resolve
{
    public class MFSaveCloud : MFProcessResolvedPoints
    {
        private const int LBUF = 1024*1024;
        /// <summary>
        /// Ints stored per point: flag, x, y, amplitude and distance.
        /// </summary>
        private const int np = 5;
        private string m_fn;
        private FileStream m_fs;
        TimeoutHandler m_timeout = new TimeoutHandler();

        byte[] buf1;            // memory  - asynchronously writed, file on write
        int bptr;

        public MFSaveCloud(string _fn)
        {
            m_fn = _fn;
        }

        ~MFSaveCloud()
        {
            try { Abort(); }
            catch(Exception){}
        }

        public override unsafe void Process(MFResolvedPtsLine line)
        {
            if (IsComplete)
                return;
            if (m_fs == null)
            {
                m_fs = new FileStream(m_fn, FileMode.Create, FileAccess.Write);
                buf1 = new byte[LBUF];
                bptr = 0;
            }
            int lpts = line.LPts;
            // The size estimate also covers 8 spare bytes; a single line larger than the buffer
            // makes the buffer grow to fit it.
            int nbytes = (4 + lpts * np) * 4 + 8;
            // Example: 100 points need 24 + 2000 = 2024 bytes. When they do not fit, the pending
            // records are written first, and the buffer is replaced by a larger one if a single
            // record exceeds it.
            if (nbytes + bptr > buf1.Length)
            {
                Flush();
                if (nbytes > buf1.Length)
                    buf1 = new byte[nbytes];
            }
            fixed(byte *vbuf = buf1)
            {
                int start = bptr;
                // Record header: total record length in bytes (patched after the points), point
                // count, 1, X0, and DX as a double, 24 bytes in all.
                int* lptr = (int *)(vbuf + bptr);
                *lptr = 0;
                *(lptr + 1) = line.LPts;        // N channels + spec
                *(lptr + 2) = 1;
                *(lptr + 3) = line.X0;
                *(double*)(lptr + 4) = line.DX;
                bptr += 24;
                int* pptr = (int*)(vbuf + bptr);

                MFResolvedPoint[] pts = line.Points;

                for (int i = 0; i < lpts; i++)
                {
                    // A negative amplitude throws after the header is written but before the
                    // record length is set.
                    if (pts[i].Amp < 0)
                        throw new Exception("Negative amplitude in SaveResolvedPoints");
                    pptr[i * np] = pts[i].Flag;     // Save No-Spc
                    pptr[i * np + 1] = pts[i].AX;
                    pptr[i * np + 2] = pts[i].AY;
                    pptr[i * np + 3] = pts[i].Amp;
                    pptr[i * np + 4] = pts[i].Dist;
                }

                bptr += lpts * np * 4;
                *lptr = bptr - start;
            }
        }

        public override void DoClose()
        {
            // m_fs is set to null afterwards, so a later finalizer Abort leaves the written file
            // in place.
            if (m_fs != null)
            {
                Flush();
                WaitEnd();
                m_fs.Close();
            }
            buf1 = null;
            m_fs = null;
        }

        void WaitEnd()
        {
        }

        void Flush()
        {
            // Writes the buffered records to the stream and resets the fill position.
            m_fs.Write(buf1, 0, bptr);
            bptr = 0;
        }

        public override void Abort()
        {
            if (m_fs != null)
            {
                // waiting routines
                WaitEnd();
                m_fs.Close();
                // Output that was aborted or never closed is removed from disk.
                if (File.Exists(m_fn))
                    File.Delete(m_fn);
            }
        }
    }
}

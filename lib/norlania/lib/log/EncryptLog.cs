/*
 * Writes bytes to a file XOR-masked with a byte sequence from a 64-bit linear congruential
 * generator, so masking the data again with the same sequence restores it. The file's first eight
 * bytes store the generator state that the masking continues from. Reopening an existing file
 * rebuilds the current state by stepping once per byte after that header, then appends. Write
 * masks bytes into an 8 KB buffer and hands full buffers to Flush, and only Close writes the last
 * partial buffer.
 */
using System;
using System.IO;

namespace norlania.lib.log
{
    public class EncryptLog
    {
        public static bool Encrypt = true;
    }
    public class EncryptedStream : Stream
    {
        /// <summary>
        /// Multiplier of the step state = state * MULT + 1, which wraps modulo 2^64 as ulong
        /// arithmetic.
        /// </summary>
        private const ulong MULT = 0x3243F6A8885A308DL; //Pi
        private const int LBUF = 8192;

        private ulong m_seed;           //seed initialized
        private FileStream m_fw;        //private output stream
        private byte[] m_buf;           //Output buffer
        /// <summary>
        /// Bytes in m_buf not yet written to m_fw; a new file starts at 8 because the header
        /// occupies the start of the buffer.
        /// </summary>
        private int m_ptr;              //Position in the output buffer

        private byte NextRand()   //Pseudo-random sequence generator
        {
            m_seed = m_seed * MULT + 1;
            return (byte)(m_seed >> 56);
        }
        
        public EncryptedStream(string fn, bool create)
        {
            try
            {
                m_buf = new byte[EncryptedStream.LBUF];
                // A missing file, or one too short to hold the 8-byte header, is created anew
                // instead of appended to.
                if (!create && (!File.Exists(fn) || new FileInfo(fn).Length < 8))
                    create = true;
                if (!create)
                {
                    // Open for read get seed from file, move file
                    FileStream f1 = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    f1.Read(m_buf, 0, 8);
                    unsafe
                    {
                        fixed (byte* p = m_buf) { m_seed = (ulong)(*(long*)p); }
                    }
                    // One step per data byte already stored: a 108-byte file gives 100 steps,
                    // leaving the state where the last write stopped.
                    for (long i = f1.Length; i > 8; i--)
                        NextRand();
                    f1.Close();
                    f1 = null;

                    m_fw = new FileStream(fn, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    m_ptr = 0;
                }
                else
                {
                    // Open for write register and write seed
                    m_fw = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                    // Ticks count 100-nanosecond units, so this value is in milliseconds; the ten
                    // steps below run before the state is stored as the header.
                    m_seed = (ulong)DateTime.UtcNow.Ticks / 10000;
                    for (int i = 0; i < 10; i++)
                        NextRand();
                    unsafe
                    {
                        fixed (byte* p = m_buf) { *(long*)p = (long)m_seed; }
                    }
                    // The header leaves with the first flush, ahead of the masked data.
                    m_ptr = 8;
                }
            }
            catch
            {
                try
                {
                    if (m_fw != null)
                        m_fw.Dispose();
                }
                catch { }
            }
        }

        ~EncryptedStream()
        {
            try
            {
                if (m_fw != null)
                {
                    m_fw.Close();
                }
                Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Flushes pending bytes before closing; the finalizer does not, so without Close whatever
        /// is still in m_buf stays unwritten.
        /// </summary>
        public override void Close()
        {
            try
            {
                if (m_fw != null)
                {
                    Flush();
                    m_fw.Close();
                }
                this.Dispose(true);
                
                System.GC.SuppressFinalize(this);
            }
            catch { }
        }

        public override bool CanRead
        {
            get { return false; }
        }
        public override bool CanSeek
        {
            get { return false; }
        }
        public override bool CanWrite
        {
            get { return true; }
        }

        public override void Flush()
        {
            try
            {
                if (m_ptr != 0)
                {
                    m_fw.Write(m_buf, 0, m_ptr);
                    m_fw.Flush();
                    m_ptr = 0;
                }
            }
            catch (Exception x)
            {
                // After a failed write the file is disposed and m_fw cleared, so Length and
                // Position then report 0; the exception still reaches the caller of Flush.
                try
                {
                    if (m_fw != null)
                        m_fw.Dispose();
                    m_fw = null;
                }
                catch { }
                throw x;
            }
        }

        public override long Length
        {
            get
            {
                try
                {
                    // Counts bytes handed to the file plus those still buffered, header included:
                    // a new file after 100 written bytes reports 108.
                    if (m_fw != null)
                        return m_fw.Position + m_ptr;
                }
                catch { }
                return 0L;
            }
        }

        public override long Position
        {
            get
            {
                try
                {
                    if (m_fw != null)
                        return m_fw.Position + m_ptr;
                }
                catch { }
                return 0L;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
           //encrypt data
            try
            {
                for (int i = 0; i < count; i++)
                {
                    // Each input byte uses exactly one generator step, which keeps the reopen
                    // count (file length minus 8) in line with what was written; exceptions from
                    // Flush are caught below and end the loop.
                    m_buf[m_ptr++] = (byte)(buffer[offset + i] ^ NextRand());

                    if (m_ptr == EncryptedStream.LBUF)
                    {
                        Flush();
                    }
                }
            }
            catch { }
        }

    }
}

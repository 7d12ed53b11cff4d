/*
 * Writes an append-only log file in which each payload byte is XORed with the top byte of a 64-bit
 * linear congruential generator, and the generator's starting state is stored unenciphered in the
 * first 8 bytes. Bytes collect in an 8 KB buffer that Flush and Close write out. Reopening an
 * existing file reads that header and steps the generator once per payload byte, so new bytes
 * continue the same keystream.
 */
using System;
using System.IO;

namespace norlania.lib.log
{
	public class EncryptedStream : System.IO.Stream
	{
		const ulong MULT = 3622009729038561421UL;
		const int LBUF = 8192;

		ulong m_seed;
		FileStream m_fw;
		byte[] m_buf;
		int m_ptr;

		/// <summary>
		/// Advances the generator state and returns its highest byte as the next keystream byte.
		/// </summary>
		byte NextRand()
		{
			m_seed = m_seed * MULT + 1;
			return (byte)(m_seed >> 56);
		}

		public EncryptedStream(string fn, bool create)
		{
			try
			{
				m_buf = new byte[LBUF];
				// A missing file, or one shorter than the 8-byte header, is started afresh.
				if (!create && (!File.Exists(fn) || new FileInfo(fn).Length < 8)) create = true;
				if (!create)
				{
					FileStream fr = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

					fr.Read(m_buf, 0, 8);
					unsafe
					{
						fixed (byte* ptr = m_buf)
						{
							// The header is read in native byte order, matching how it is written.
							m_seed = (ulong)*((long*)ptr);
						}
					}

					// For example, a 108-byte file holds 100 payload bytes, so the generator steps
					// 100 times.
					for (long l = fr.Length; l > 8; l--) NextRand();

					fr.Close(); fr = null;

					m_fw = new FileStream(fn, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);

					m_ptr = 0;
				}
				else
				{
					m_fw = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
	
					// seed initialization
					m_seed = (ulong)(DateTime.UtcNow.Ticks / 10000);
					// The state after these ten steps is the one stored in the header.
					for(int i = 0; i < 10; i++) NextRand();
						unsafe
						{
							fixed (byte* ptr = m_buf)
							{
								*((long*)ptr) = (long)m_seed;
							}
						}
					// The header stays in the buffer and reaches the file, unXORed, on the first
					// flush.
					m_ptr = 8;

				}
			}
			catch
			{
				try
				{
					if (m_fw != null) m_fw.Dispose();
				}
				catch { }
			}
		}

		~EncryptedStream()
		{
			try
			{
				if (m_fw != null) m_fw.Close();
				this.Dispose();
			}
			catch { }
		}

		public override void Close()
		{
			try
			{

				if (m_fw != null)
				{
					Flush();
					m_fw.Close();
				}
				base.Dispose(true);
				GC.SuppressFinalize(this);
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
			catch(Exception rexc)
			{
				try
				{
					if (m_fw != null) m_fw.Dispose();
					m_fw = null;
				}
				catch { }
				throw rexc;
			}
		}

		public override long Length
		{
			get
			{
				try
				{
					// Buffered bytes count too, so a new file with 3 unflushed bytes reports 11,
					// header included.
					if (m_fw != null) return m_fw.Position+(long)m_ptr;
				}
				catch { }
				return 0;
			}
		}
		public override long Position
		{
			get
			{
				try
				{
					if (m_fw != null) return m_fw.Position + (long)m_ptr;
				}
				catch { }
				return 0;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			try
			{
				for (int i = 0; i < count; i++)
				{
					// Each byte takes exactly one generator step, which keeps the keystream in
					// line with the file's byte count.
					m_buf[m_ptr++] = (byte)(buffer[offset + i] ^ NextRand());
					if (m_ptr == LBUF) 
						Flush();
	
				}
			}
			catch {}
		}
	}
}

/*
 * Writes a log file whose first 8 bytes hold a seed and whose remaining bytes are the caller's
 * data XORed with bytes generated from that seed. A new file gets the seed put into the buffer
 * ahead of any data. An existing file is reopened for append: its seed is read back and the
 * generator is stepped once per stored data byte, so new bytes continue the same sequence. Write
 * encrypts into an 8192-byte buffer that Flush or Close pushes to disk.
 */
using System;
using System.IO;

namespace norlania.lib.log
{
	//Поддержка создания и дописывания зашифрованного файла лога
	public class EncryptedStream : Stream
	{
		const ulong MULT = 3622009729038561421;
		const int LBUF = 8192;
		ulong m_seed;
		FileStream m_fw;
		byte[] m_buf;
		int m_ptr;
		//Генерация псевдослучайной последовательности байт
		byte NextRand()
		{
			// Each call advances the 64-bit state as state*MULT+1, wrapping modulo 2^64, and
			// returns its top 8 bits.
			m_seed = m_seed * MULT + 1;
			return (byte)(m_seed >> (64 - 8));
		}
		public EncryptedStream(string fn, bool create)
		{
			try
			{
				m_buf = new byte[LBUF];
				// A missing file, or one too short to hold the 8-byte seed, is recreated from
				// scratch and truncated.
				if (!create && (!File.Exists(fn) || new FileInfo(fn).Length < 8))
				{
					create = true;
				}
				if (!create)
				{
					//Открыть существующий - читаем 8 байт (seed), прокручиваем последовательность до конца файла и дописываем
					FileStream fr = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					fr.Read(m_buf, 0, 8);
					unsafe
					{
						fixed (byte* _p = &m_buf[0])
						{
							m_seed = (ulong)(*(long*)_p);
						}
					}
					// Steps once per data byte after the header. For example, a 108-byte file
					// steps 100 times, so the next byte written uses the 101st generated value.
					for (long cnt = fr.Length; cnt > 8; --cnt)
					{
						NextRand();
					}
					fr.Close();
					fr = null;
					m_fw = new FileStream(fn, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
					m_ptr = 0;
				}
				else
				{
					//Создать новый - устанавливаем seed, записываем его в файл и инициализируем шифрующую последовательность
					m_fw = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
					// The seed comes from the current UTC time in milliseconds. The value stored
					// after the 10 steps is the exact state that a later reopen restarts from.
					m_seed = (ulong)(DateTime.UtcNow.Ticks / 10000);
					for (int i = 0; i < 10; i++) NextRand();
					unsafe
					{
						fixed (byte* _p = &m_buf[0])
						{
							*(long*)_p = (long)m_seed;
						}
					}
					// The header sits in the buffer, so it reaches disk on the first Flush, ahead
					// of the encrypted data.
					m_ptr = 8;
				}
			}
			catch
			{
				try
				{
					if (m_fw != null)
					{
						m_fw.Dispose();
					}
				}
				catch
				{
				}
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
			catch
			{
			}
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

				Dispose(true);
				GC.SuppressFinalize(this);
			}
			catch
			{
			}
				
		}
		public override bool CanRead
		{
			get
			{
				return false;
			}
		}
		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}
		public override bool CanWrite
		{
			get
			{
				return true;
			}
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
			catch (Exception e)
			{
				try
				{
					if (m_fw != null)
					{
						m_fw.Dispose();
					}
					m_fw = null;
				}
				catch
				{
				}
				throw e;
			}
		}
		public override long Length
		{
			get
			{
				try
				{
					if (m_fw != null)
					{
						return m_fw.Position + m_ptr;
					}
				}
				catch
				{
				}
				return 0;
			}
		}
		public override long Position
		{
			get
			{
				try
				{
					if (m_fw != null)
					{
						return m_fw.Position + m_ptr;
					}
				}
				catch
				{
				}
				return 0;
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
			try
			{
				for (int i = 0; i < count; i++)
				{
					m_buf[m_ptr++] = (byte)(buffer[offset + i] ^ NextRand());
					if (m_ptr == LBUF) Flush();
				}
			}
			catch
			{
			}
		}
	}
}

/*
 * Reads 32-bit integers or raw bytes from a file at absolute offsets. It keeps its own count of
 * the stream position, so each read seeks only by the distance from where the last read ended.
 * Open must succeed before ReadBuf or Close, since both use the stream Open creates.
 */
using System;
using System.IO;
using melvania.lib.Gen;

namespace pts2pld
{
	class PDBFile
	{

		string m_fn;
		FileStream m_fs;

		int m_offset;

		public PDBFile(string fn)
		{
			m_fn = fn;
		}

		public bool qExists()
		{
			return File.Exists(m_fn);
		}

		public void Close()
		{
			m_fs.Close();
		}

		public bool Open()
		{
			if (!qExists()) {
				return false;
			}

			m_fs = new FileStream(m_fn, FileMode.Open);
			m_offset = 0;

			return true;
		}

		public bool ReadBuf(int offset, int[] buf, int len)
		{
			if (offset != m_offset) {
				// The seek is relative to the current position: with m_offset at 40 and offset at
				// 100, the stream moves forward 60 bytes.
				m_fs.Seek(offset - m_offset, SeekOrigin.Current);
				m_offset = offset;
			}

			BinaryReader br = new BinaryReader(m_fs);

			try {
				for (int i = 0; i < len; i++) {
					buf[i] = br.ReadInt32();
					m_offset += 4;
				}
			}
			catch (Exception ex) {
				LogWin.TraceError(ex);
				return false;
			}

			return true;

		}

		public bool ReadBuf(int offset, byte[] buf, int len)
		{
			if (offset != m_offset) {
				m_fs.Seek(offset - m_offset, SeekOrigin.Current);
				m_offset = offset;
			}

			int read = m_fs.Read(buf, 0, len);
			m_offset += read;

			return read == len;
		}

	}
}

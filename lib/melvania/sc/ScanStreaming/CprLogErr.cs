/*
 * Records stream errors from input buffers into a 1024-word fragment store and a 60-int log of
 * six-int entries, then prints them as hex dumps. SetErr opens an entry, or widens the open
 * segment when the new error lies within 16 words of the last one. CloseSeg, supplied by the
 * pointer and array subclasses, copies the widened segment into the store and splits out runs of
 * identical words. The call order is SetBuf, then SetErr as needed, then CloseBuf before the next
 * SetBuf.
 */
using System;
using System.Text;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanStreaming
{
	public abstract class CprLogErr
	{
		public const int ERR_EXTRAZERO = 0;
		public const int ERR_LOSTDATA = 1;
		public const int ERR_ALIENSOURCE = 2;
		public const int ERR_ALIENENCODER = 3;
		public const int ERR_BROKENRECORD = 4;
		public const int ERR_ORDERERROR = 5;
		public const int ERR_WRONGPADDING = 6;
		public const int ERR_NOTWRITTEN = 7;

		private static string[] ErrCodes = {"Extra Zero", "Lost Data", "Alien Source", "Alien Encoder", "Broken Record",
											"Order Error", "Wrong Padding", "Not Written Word"
										   };
		protected uint[] m_buf;		// saved errors fragments
		/// <summary>
		/// Each entry holds the code, buffer number and error offset, then the dumped segment's
		/// start, length and index in m_buf; CloseSeg fills the last three.
		/// </summary>
		protected int[] m_log;		// saved error attribites 
		protected int m_pbuf;		// next free address in m_buf
		protected int m_lbuf;		// length of m_buf	
		protected int m_plog;		// next free address in m_log
		protected int m_llog;		// length of m_log
		protected int m_nbuf;		// current input buffer number
		protected int m_cstart, m_cend; // current input error segment
		protected int m_linpbuf;	// current input buffer length
		protected bool m_full;		// set if no enyere left!

		protected abstract void CloseSeg();
		// close current segment and save a part of it in the log-file

		protected CprLogErr ()
		{
			m_lbuf = 1024; m_llog = 60;
			m_buf = new uint[m_lbuf];
			m_log = new int[m_llog];
			m_pbuf = m_plog = 0;
			// Starts at -1 so the first SetBuf numbers its buffer 0; an m_cstart of -1 means no
			// segment is open.
			m_nbuf = -1;
			m_cstart = -1;
		}

		public  string hex8 (int n)
		{
			// Zero-pads to eight hex digits: 0x1A gives 0000001A.
			string s = String.Format("0000000{0:X}", n);
			return s.Substring (s.Length - 8);
		}

		public void SaveLog (System.IO.TextWriter tw)
		{
			int nsaved = 0;
			bool isBroken = false;
			bool stop = false;

			// Output stops after ten lines in total, headers included. Within an entry, an
			// all-zero row that directly follows another all-zero row is left out, so a zero run
			// shows as one row.
			for (int p = 0; p < m_plog && !stop; p += 6) {
				tw.WriteLine ("{0}, nbuf={1}, offset={2}", ErrCodes[m_log[p]], m_log[p + 1], hex8 (m_log[p + 2]));
				nsaved++;
				isBroken |= m_log[p] == ERR_BROKENRECORD;
				int leng = m_log[p + 4];
				int dst = m_log[p + 5];
				int pos = m_log[p + 3];
				bool skip = false;
				for (int i = 0; i < leng; i += 8) {
					string line = hex8 (i + pos) + ":";
					bool iszero = true;
					for (int j = 0; j < 8 && j < leng - i; j++) {
						line += " " + hex8 ((int)m_buf[dst + i + j]);
						if (m_buf[dst + i + j] != 0) iszero = false;
					}
					if (!skip || !iszero) {
						tw.WriteLine (line);
						nsaved++;
						if (nsaved >= 10) {
							stop = true;
							break;
						}
					}
					skip = iszero;
				}
			}
			if (isBroken) HWEnv.ErrorLog.WriteLine (ErrCodes[ERR_BROKENRECORD] + " found");
		}

		public void SetErr (int code, int ptr)
		{
			if (m_full) return;
			if (m_cstart >= 0) {
				// An error within 16 words of the last one joins the open segment instead of
				// starting a new entry.
				if (ptr - m_cend <= 16) {
					m_cend = ptr;
					return;
				}
				CloseSeg ();
			}
			// Logging stops once fewer than 256 store words are free or m_plog reaches 54, which
			// allows at most nine entries; nothing in these classes clears m_full.
			m_full = m_pbuf >= m_lbuf - 256 || !(m_plog < m_llog - 6);
			if (m_full) return;
			m_cstart = m_cend = ptr;
			m_log[m_plog] = code;
			m_log[m_plog + 1] = m_nbuf;
			m_log[m_plog + 2] = ptr;
			m_plog += 6;
		}

	}

	public class CprLogErrUnsafe : CprLogErr
	{
		private unsafe uint* m_inpbuf;	// current input buffer

		public unsafe CprLogErrUnsafe ()
			: base()
		{
			m_inpbuf = null;
		}

		public unsafe void SetBuf (uint* b, int lb)
		{
			m_inpbuf = b;
			m_linpbuf = lb;
			m_nbuf++;
			// Drops any open segment without saving it, so CloseBuf must run first to keep it.
			m_cstart = -1;
		}

		public unsafe void CloseBuf ()
		{
			if (m_inpbuf != null && m_cstart >= 0) CloseSeg ();
		}

		protected override unsafe void CloseSeg ()
		{
			bool ok;
			int k, i, j;
			// Widens the segment to at least 8 words before the first error and 9 past the last,
			// clamped to the buffer and to the free store space. Errors at 20 only give start 12
			// and end 32.
			m_cstart = Math.Max ((m_cstart & ~8) - 8, 0);		// extend segment 
			m_cend = Math.Min ((m_cend | 7) + 9, m_linpbuf);
			int lseg = Math.Min (m_cend - m_cstart, m_lbuf - m_pbuf);

			while (true) {
				// find a repeated double-record
				ok = false;
				// Searches 8-word steps k for one where 16 consecutive words all equal that step's
				// first word.
				for (k = 0; k < lseg / 8 - 2; k++) {
					bool found = true;
					for (i = 0; i < 16; i++) {
						if (m_inpbuf[m_cstart + k * 8 + i] != m_inpbuf[m_cstart + k * 8]) {
							found = false;
							break;
						}
					}
					if (found) {
						ok = true;
						break;
					}
				}
				if (ok == false) break;
				// The current entry gets everything up to and including the first repeated block.
				// If the log has no room for another entry, the rest of the segment is dropped.
				int len = (k + 1) * 8;
				m_log[m_plog - 3] = m_cstart;
				m_log[m_plog - 2] = len;
				m_log[m_plog - 1] = m_pbuf;
				for (i = 0; i < len; i++) {
					m_buf[m_pbuf++] = m_inpbuf[i + m_cstart];
				}
				if (m_plog >= m_llog - 6) {		// no place for next header
					m_cstart = -1;		// skipp rest of error for log
					return;
				}
				// Skips each following step that is also a 16-word repeat, then opens a
				// continuation entry with the same code and buffer number, its offset moved by the
				// skipped length. In a 64-word segment whose words 16..47 are equal, 24 words are
				// kept and scanning resumes 40 words in.
				k++;
				for (; k < lseg / 8 - 2; k++) {
					bool found = true;
					for (i = 0; i < 16; i++) {
						if (m_inpbuf[m_cstart + k * 8 + i] != m_inpbuf[m_cstart + k * 8]) {
							found = false;
							break;
						}
					}
					if (found == false) break;
				}
				m_log[m_plog] = m_log[m_plog - 6];
				m_log[m_plog + 1] = m_log[m_plog - 5];
				m_log[m_plog + 2] = m_log[m_plog - 4] + k * 8;
				m_plog += 6;
				m_cstart += k * 8;
				lseg -= k * 8;
			}
			// Whatever remains after the last split is stored whole.
			m_log[m_plog - 3] = m_cstart;
			m_log[m_plog - 2] = lseg;
			m_log[m_plog - 1] = m_pbuf;
			for (j = 0; j < lseg; j++) {
				m_buf[m_pbuf++] = m_inpbuf[j + m_cstart];
			}
			m_cstart = -1;
		}

	}

	public class CprLogErrSafe : CprLogErr
	{
		private uint[] m_inpbuf;	// current input buffer

		public CprLogErrSafe () : base() {}

		public void CloseBuf ()
		{
			if (m_inpbuf != null && m_cstart >= 0) CloseSeg ();
		}

		public void SetBuf (uint[] b, int lb)
		{
			m_inpbuf = b;
			m_linpbuf = lb;
			m_nbuf++;
			m_cstart = -1;
		}

		/// <summary>
		/// Same splitting as the pointer-based CloseSeg, reading a managed array instead.
		/// </summary>
		protected override void CloseSeg ()
		{
			bool ok;
			int k, i, j;
			m_cstart = Math.Max ((m_cstart & ~8) - 8, 0);		// extend segment 
			m_cend = Math.Min ((m_cend | 7) + 9, m_linpbuf);
			int lseg = Math.Min (m_cend - m_cstart, m_lbuf - m_pbuf);

			while (true) {
				// find a repeated double-record
				ok = false;
				for (k = 0; k < lseg / 8 - 2; k++) {
					bool found = true;
					for (i = 0; i < 16; i++) {
						if (m_inpbuf[m_cstart + k * 8 + i] != m_inpbuf[m_cstart + k * 8]) {
							found = false;
							break;
						}
					}
					if (found) {
						ok = true;
						break;
					}
				}
				if (ok == false) break;
				int len = (k + 1) * 8;
				m_log[m_plog - 3] = m_cstart;
				m_log[m_plog - 2] = len;
				m_log[m_plog - 1] = m_pbuf;
				for (i = 0; i < len; i++) {
					m_buf[m_pbuf++] = m_inpbuf[i + m_cstart];
				}
				if (m_plog >= m_llog - 6) {		// no place for next header
					m_cstart = -1;		// skipp rest of error for log
					return;
				}
				k++;
				for (; k < lseg / 8 - 2; k++) {
					bool found = true;
					for (i = 0; i < 16; i++) {
						if (m_inpbuf[m_cstart + k * 8 + i] != m_inpbuf[m_cstart + k * 8]) {
							found = false;
							break;
						}
					}
					if (found == false) break;
				}
				m_log[m_plog] = m_log[m_plog - 6];
				m_log[m_plog + 1] = m_log[m_plog - 5];
				m_log[m_plog + 2] = m_log[m_plog - 4] + k * 8;
				m_plog += 6;
				m_cstart += k * 8;
				lseg -= k * 8;
			}
			m_log[m_plog - 3] = m_cstart;
			m_log[m_plog - 2] = lseg;
			m_log[m_plog - 1] = m_pbuf;
			for (j = 0; j < lseg; j++) {
				m_buf[m_pbuf++] = m_inpbuf[j + m_cstart];
			}
			m_cstart = -1;
		}

	}
}

/*
 * Writes compressed stream records into a caller-supplied byte buffer, grouped into sections.
 * StartSection writes an int header. AddEncoder and AddConvolutions check each record and append
 * it through SaveRecord. CloseSection then patches the section length and point count into that
 * header. Init must run first because it fills the record layout and per-channel code lengths the
 * other methods read, and InitBuffer must supply the buffer before a section starts. Encoder
 * angles live inside the header, so AddEncoder updates them in place, while short-code and bit
 * statistics accumulate across sections for SaveStatistics.
 */
using System;
using System.IO;
using melvania.lib;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.lib.StreamFormats;

namespace melvania.sc.ScanStreaming
{

	public unsafe class BY71C5Compress : IBY71C5Process
	{
		/// <summary>
		/// Marks a header angle slot that no encoder record has filled yet.
		/// </summary>
		const int NOANGLE = int.MinValue;

		private byte* m_outptr;
		private int m_outpos;
		private int m_outlen;

// recrd parameters
		private int m_NConv;
		private int m_NEnc;
		private int m_FMask;
		private int m_WindowLength;
		private int[] m_nPulse;
		private int m_NCh = 8;
		private int[] m_PackFormat;
		/// <summary>
		/// Per channel, the four bytes of its pack-format word, highest byte first. Indices 0 and 1
		/// are the code lengths chosen by indicator bit 0 and 1. Index 1 is also the first point's
		/// length, and indices 2 and 3 feed its conversion and shift.
		/// </summary>
		private int[,] m_lLen;
		private int m_mtype;
		private int m_tag;
// section parameters
		private int m_CounterPlace;
		private int m_AnglesPlace;
		private int m_NPts;
// statistics
		private int[] NShort;
		private int NTotal;
		private long NLBit;

		public BY71C5Compress () {}

		public void Init(C5RecordV2Descriptor mtype, IEncoderData _EncoderData, int tag)
		{
			m_mtype = mtype.RecordType;
			m_NConv = mtype.NFreq;
			m_NEnc = 2;
			m_FMask = (int)mtype.m_FreqMask;
			m_WindowLength = (int)mtype.getTimeMarkerFactor;
			m_nPulse = new int[] { _EncoderData.EncMirror, _EncoderData.EncPan };
			m_tag = tag;
			m_NCh = mtype.m_NCh;
			m_PackFormat = mtype.CprInfo;
			m_lLen = new int[m_NCh, 4];
			for (int i = 0; i < m_NCh; i++) {
				int len = m_PackFormat[mtype.ChType[i]];
				m_lLen[i, 0] = (len >> 24) & 255;
				m_lLen[i, 1] = (len >> 16) & 255;
				m_lLen[i, 2] = (len >> 8) & 255;
				m_lLen[i, 3] = len & 255;
			}
			NTotal = 0;
			NShort = new int[m_NCh];
		}

		public void InitBuffer (byte* buf, int buflen)
		{
			m_outptr = buf;
			if (m_outptr == null) throw new ApplicationException ("Null Buffer Pointer in InitBuffer");
			m_outlen = buflen;
			m_outpos = 0;
		}

		public bool IsFull ()
		{
			// True once fewer than 65536 bytes would remain past the write position; a
			// 1,000,000-byte buffer reports full at m_outpos 934464.
			return m_outpos + 65536 >= m_outlen;
		}

		public bool CheckBuffer ()
		{
			return m_outptr != null;
		}

		public void StartSection ()
		{
			m_NPts = 0;
			int* op = (int*)m_outptr;
			m_outpos = 0;
			op[0] = m_tag;
			op[1] = 0;  // length of section will be stored here later
			op[2] = 1;	// section version number
			op[3] = 16 * 4;	// header length
			op[4] = 0;	// no of points stored here later
			op[5] = m_NConv;
			op[6] = m_NEnc;
			op[7] = m_WindowLength;
			op[8] = m_FMask;
			for (int i = 0; i < m_NEnc; i++) {
				op[9 + i] = m_nPulse[i];	// encoder's pulse per cycle
				op[9 + m_NEnc + 2 * i] = NOANGLE;
				op[9 + m_NEnc + 2 * i + 1] = NOANGLE;
			}
			// With NEnc 2, the pulse counts take ints 9 and 10 and the first/last angle pairs take
			// ints 11 to 14. The record type then lands at int 15, followed by the pack-format
			// count and its words.
			int o = 9 + 3 * m_NEnc;
			op[o] = m_mtype;
			int len = m_PackFormat.Length;
			op[o + 1] = len;
			for (int i = 0; i < len; i++) {
				op[o + i + 2] = m_PackFormat[i];
			}
			int h = o + len + 2;
			// Byte offsets of the angle pairs and the point-count slot are kept for AddEncoder and
			// CloseSection. The header length is recomputed to exclude the first four ints, so a
			// 3-word pack format gives h 20, m_outpos 80 and a stored 64.
			m_AnglesPlace = (9 + m_NEnc) * 4;
			m_outpos = h * 4;
			m_CounterPlace = 4 * 4;
			op[3] = (h - 4) * 4; // length of header data
		}

		public int CloseSection ()
		{
			// Leaves the header untouched and returns 0 when no points were added. Otherwise the
			// stored length excludes the tag and length words, and the return value is the full
			// byte count to emit.
			if ((m_outptr == null) || (m_NPts == 0)) return 0;
			*(int*)(m_outptr + 4) = m_outpos - 8;
			*(int*)(m_outptr + m_CounterPlace) = m_NPts;
			return m_outpos;
		}

		public bool AddEncoder (uint[] rec)
		{
			if (m_outptr == null) throw new ApplicationException ("Null Buffer Pointer in AddConvolutions");
			uint ch_tag = rec[0];
			int ch = (int)(ch_tag >> 16) & 0xf;
			int tg = (int)(ch_tag >> 24) & 0x7f;
			if (tg != 0x03 || ch >= m_NEnc) return false;
			// Shifting left then right by 8 sign-extends the low 24 bits of the encoder word.
			int enc_count = (int)rec[1] << 8 >> 8;
			if (enc_count == 0) return false; // an auch bei overranges
			// Each encoder owns two ints: the first count seen in the section, and the latest
			// count unwrapped across revolutions.
			int* angptr = (int*)(m_outptr + m_AnglesPlace + 8 * ch);
			if (*angptr == NOANGLE) // first angle
			{
				*angptr = *(angptr + 1) = enc_count;
			}
			else
			{
				int ppc = m_nPulse[ch];
				// Picks the whole number of revolutions that puts the new count nearest the
				// previous unwrapped value. With 1000 pulses, previous 1990 and raw 5, the ratio
				// 1.985 rounds to 2 and 2005 is stored.
				int cnt = (int)Math.Round (((double)(*(angptr + 1) - enc_count)) / (double)ppc);
				*(angptr + 1) = enc_count + cnt * ppc;
			}
			SaveRecord (rec);
			return true;
		}

		public bool AddConvolutions (uint[] rec, out int _np, int[] _firstPt)
		{
			_np = 0;
			// Bits 24 to 30 of the first word give the record length in words; payload words carry
			// 31 bits each, so last is the payload bit capacity.
			int recl = ((int)rec[0] >> 24) & 0x7f;
			int i = 1, k = 0;
			uint np = 1;
			int last = (recl - 1) * 31;

			int lw = (int)rec[i++];
			for (int ch = 0; ch < m_NCh; ch++) {
				// Each channel's first point is a full-length field whose lowest bit is the
				// indicator. When it straddles two words, its high part comes from the next word.
				int l = m_lLen[ch, 1] + 1;
				int spr = lw;
				if (k + l <= 31) {
					lw = lw >> l;
					k += l;
					if (k == 31) {
						k = 0;
						lw = (int)rec[i++];
					}
				}
				else {
					lw = (int)rec[i++];
					spr |= lw << (31 - k);
					k += l - 31;
					lw >>= k;
				}
				l = 32 - l;
				// Sign-extends the field to its own width and shifts out the indicator bit.
				spr = spr << l >> l + 1;
				int spi = BY71C5StatProcess.Cvt(spr, (int)(m_lLen[ch, 1]), (int)(m_lLen[ch, 2])) << (int)(m_lLen[ch, 3]);
				// first point of the cycle 
				_firstPt[ch] = spi / 2;// store spectral intensity
			}
			// Steps back because the read-ahead above already moved past the word that holds bit
			// k.
			i--;
			while (i < recl - 2) {
				for (int ch = 0; ch < m_NCh; ch++) {
					// Later points are walked but not decoded: the indicator bit selects the short
					// (0) or long (1) code length, and short codes are counted per channel.
					uint spdif_ind = (rec[i] >> k) & 1;
					if (spdif_ind == 0) NShort[ch]++;
					k += m_lLen[ch, spdif_ind] + 1; // code length + 1 indicator bit
					if (k >= 31) {
						k -= 31;
						i++;
					}
				}
				np++;

				// Rejects the record once the walked bits pass the payload capacity.
				if ((i * 31 + k) > last) return false;
			}
			m_NPts += (int)np;	// statistics
			NTotal += (int)np;
			NLBit += (i - 1) * 31 + k;
				// Fill no. of points (degr. of compression) in the header
			rec[0] = (rec[0] & 0xFF80FFFFu) | (np << 16);
			_np = (int)np;
			if (_np == 0) return false;

			if (m_outptr == null) throw new ApplicationException("Null Buffer Pointer in AddConvolutions");

			SaveRecord (rec);
			return true;
		}

		public void SaveRecord (uint[] rec)
		{
			if (m_outptr == null) return;
			int recl = ((int)rec[0] >> 24) & 0x7f;
			// A record that would overrun the buffer is dropped without any error.
			if (m_outpos + 4 * recl > m_outlen) return;
			// store the checksum into low word
			uint cs = 0;
			// The checksum adds each payload word and its high half and keeps the low 16 bits in
			// the header word, overwriting the caller's rec[0].
			for (int j = 1; j < recl; j++) cs += rec[j] + (rec[j] >> 16);
			rec[0] = (rec[0] & 0xFFFF0000u) | (cs & 0xffffu);
			// transfer the record to the output buffer
			uint* op = (uint*)(m_outptr + m_outpos);
			if (op == null) throw new ApplicationException("Null Buffer Pointer in SaveRecord");
			for (int j = 0; j < recl; j++) *op++ = rec[j];
			// increment the output counter
			m_outpos += 4 * recl;
		}

		public void SaveStatistics (TextWriter tw)
		{
			double nr = NTotal;
			string res = "";
			for (int ch = 0; ch < m_NCh / 2; ch++) {
				// Pairs channel ch with ch + NCh/2 and averages their short-code rates: 30 and 50
				// short codes over 100 points give 40.00%.
				double chshort = (NShort[ch] + NShort[ch + m_NCh / 2]) / nr / 2.0 * 100.0;
				res += " " + String.Format ("{0:F2}%", chshort);
			}
			tw.WriteLine ("NPoints={0}, Bits per point={1:F3}, Short records:{2}",
				NTotal, (double)NLBit / nr, res);
		}
	}
}

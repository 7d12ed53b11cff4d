/*
 * Decodes compressed convolution records into point values and passes them, along with encoder
 * counts and tilt readings, to the IBY71Processor given to SetStatProcessor, which must be set
 * before any section or record call. Init derives each channel's code format and a map from record
 * channels to slots in m_OutPoint, four slots per frequency. Each decoded point set is then handed
 * out frequency by frequency. The buffer members do nothing here.
 */
using System.IO;
using melvania.lib;
using melvania.lib.Interfaces;
using melvania.lib.StreamFormats;

namespace melvania.sc.ScanStreaming
{
	internal class BY71C5StatProcess : IBY71C5Process
	{
		int m_NCh = 8;
		private IBY71Processor m_proc;
		private int m_NConv;
		private int m_FMask;
		private int m_WindowLength;
		private int[] m_ChFormat;
		private int[] m_ChMap;
		private int[] m_LastPoint;
		private int m_NFr;
		private int[] m_OutPoint;


		public BY71C5StatProcess () {}

		public void Init (C5RecordV2Descriptor mtype, IEncoderData _EncoderData, int tag)
		{
			m_NConv = mtype.MaxNFreq;
			m_FMask = (int)mtype.m_FreqMask;
			m_WindowLength = (int)mtype.getTimeMarkerFactor;
			m_NCh = mtype.m_NCh;
			m_NFr = mtype.NFreq;

			m_ChFormat = new int[m_NCh];
			for (int i = 0; i < m_NCh; i++) m_ChFormat[i] = mtype.CprInfo[mtype.ChType[i]];
			m_LastPoint = new int[m_NCh];
			m_OutPoint = new int[m_NFr * 4];
			// Even slots start at 65536*5000 and odd slots at 0; slots that no channel maps to
			// keep these values.
			for (int i = 0; i < m_NFr * 4; i += 2) {
				m_OutPoint[i] = 65536 * 5000;
				m_OutPoint[i + 1] = 0;
			}
			int l = -4;
			int nCurCh;
			// Each enabled frequency bit claims the next block of four slots (0, 4, 8...). A
			// disabled one yields -4, so every offset added to it stays negative and that channel
			// is skipped. With FMask 7 and type 5, A is 0, B is 4, CurVal is 8 and the map is
			// {9,1,5,11,8,0,4,10}.
			if ((m_FMask & 1) == 0) nCurCh = -4; else nCurCh = (l = l + 4);
			int nChA = nCurCh;
			if ((m_FMask & 4) == 0) nCurCh = -4; else nCurCh = (l = l + 4);
			int nChB = nCurCh;
			if (mtype.RecordType == 5)
			{
				if ((m_FMask & 2) == 0) nCurCh = -4; else nCurCh = (l = l + 4);
				int nCurVal = nCurCh;
				m_ChMap = new int[] {nCurVal + 1, nChA + 1, nChB + 1, nCurVal + 3, nCurVal, nChA,  
					nChB, nCurVal + 2};
			}
			else
			{
				if ((m_FMask & 8) == 0) nCurCh = -4; else nCurCh = (l = l + 4);
				int nD = nCurCh;
				if ((m_FMask & 2) == 0) nCurCh = -4; else nCurCh = (l = l + 4);
				int nCurVal = nCurCh;
				m_ChMap = new int[] {nCurVal + 1, nChA + 1, nChB + 1, nD + 1, nCurVal + 3, nCurVal,  
					nChA, nChB, nD, nCurVal + 2 };
			}
		}

		public unsafe void InitBuffer (byte* buf, int buflen) { }

		public bool CheckBuffer () { return true; }

		public bool IsFull() { return false; }

		public void StartSection()
		{
			m_proc.StartSection(0, m_NFr, 0, 0, 0, m_WindowLength);
		}

		public int CloseSection ()	{ return m_proc.CloseSection (); }

		public bool AddEncoder (uint[] rec)
		{
			uint ch_tag = rec[0];
			int ch = (int)(ch_tag >> 16) & 0xf;
			int tg = (int)(ch_tag >> 24) & 0x7f;
			if (tg != 0x03 || ch >= 4) return false;
			int enc_count = (int)rec[1] << 8 >> 8;
			if (enc_count == 0) return false; // an auch bei overranges
			m_proc.AddEncoder(ch, 0, enc_count);
			return true;
		}

		public void SaveRecord (uint[] rec)
		{
			uint ch_tag = rec[0] >> 16;	
			if ((ch_tag & 0xff) == 0x55 && rec[1]>>24 == 1) {
				// The addition binds before the shifts. Adding 2^23 and then sign-extending 24
				// bits turns offset-binary into signed: raw 0 becomes -8388608 and raw 0x800000
				// becomes 0.
				m_proc.AddTilt((int)rec[4] + 8388608 << 8 >> 8, (int)rec[6] + 8388608 << 8 >> 8);
			}	
		}

		public void SaveStatistics (TextWriter tw) { }

		public bool AddConvolutions(uint[] rec, out int _np, int[] _firstPt)
		{
			_np = 0;
			int recl = ((int)rec[0] >> 24) & 0x7f;

			// The record's last word is the time of its first point; each further point adds one
			// window length.
			int time = (int)rec[recl - 1];
			int i = 1, k = 0;

			int lw = (int)rec[i++];
			while (i < recl - 1) {
				for (int ch = 0; ch < m_NCh; ch++) {
					int chf = m_ChFormat[ch];
					// The field's lowest bit picks its length: 0 takes the top-byte length, 1
					// takes the full length from the next byte.
					int ti = lw & 1;
					int l = (((ti == 0) ? chf >> 24 : chf >> 16) & 255) + 1;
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
					spr = spr << l >> l + 1;
					// Differences accumulate into m_LastPoint, which persists across records,
					// while a full value replaces it.
					if (ti == 0) {
						m_LastPoint[ch] += spr;
					}
					else {
						m_LastPoint[ch] = spr;
					}
					int spi = Cvt(m_LastPoint[ch], (chf >> 16) & 255, (chf >> 8) & 255) << (chf & 255);
					if (m_ChMap[ch] >= 0) {
						m_OutPoint[m_ChMap[ch]] = spi / 2;// store spectral intensity
					}
					// first point of the cycle 
					if (_np == 0 && _firstPt != null) {
						_firstPt[ch] = spi / 2;// store spectral intensity
					}
				}
				m_proc.AddTime(time);
				for (int j = 0; j < m_NFr; j++) {
					m_proc.AddConvolution(j, m_OutPoint[4 * j], m_OutPoint[4 * j + 1], m_OutPoint[4 * j + 2], m_OutPoint[4 * j + 3]);
				}
				time += m_WindowLength;
				_np++; // count spectra
			}
			return true;
		}

		/// <summary>
		/// Sign-extends a to nb bits. When m is nonzero it also expands a compact float: magnitudes
		/// below 2^(m+1) pass through unchanged. Larger ones keep m mantissa bits under an implicit
		/// leading one, add a half step, and shift by the exponent. For nb 8, m 4 and a 53, r is 2
		/// and the mantissa is 21, so the result is 43&lt;&lt;1 = 86. Negatives go through one's
		/// complement via the xor with neg.
		/// </summary>
		static public int Cvt (int a, int nb, int m)
		{
			nb = 32 - nb;
			a = a << nb >> nb;
			if (m == 0) return a;
			int neg = a < 0 ? -1 : 0;
			a = a ^ neg;
			int r = (a >> m) - 1;
			if (r <= 0) return a ^ neg;
			m = 1 << m;
			a = m | (a & (m - 1));
			return ((2 * a + 1) << (r - 1)) ^ neg;
		}

		internal void SetStatProcessor (IBY71Processor _proc)
		{
			m_proc = _proc;
		}
	}
}

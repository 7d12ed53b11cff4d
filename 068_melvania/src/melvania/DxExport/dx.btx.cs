/*
 * Reads BTX files. The constructor checks a 64-word header and keeps the reader only for one of
 * three known codes. ReadMarkersFromBTX follows an offset stored in that header to a marker
 * section.
 */
using System;
using System.IO;
using norlania.lib.math.geom;

namespace melvania.DxExport {
	/// <summary>
	/// Summary description for BTXFile.
	/// </summary>
	public class BTXFile {
		private int[]	m_Header;
		private BinaryReader m_br;
		private int NSect { get {return(m_Header[1]); } }
		private int m_nsect;
		private int Format { get {return(m_fmt);}}
		private int m_fmt;
		public bool IsOpen { get { return(m_br != null); }}
		public BTXFile(string _fname) {
			m_br = new BinaryReader(new FileStream(_fname, FileMode.Open, FileAccess.Read)); 
			m_Header = new int[64];
			for(int i = 0; i < 64; i++) m_Header[i] = m_br.ReadInt32();
			int fmt = m_Header[0];
			switch(fmt) {
			case 0x2585442 :
			case 0x3585442 :
			case 0x5585442 :
				m_nsect = m_Header[1];
				// The top byte of the code is 2, 3 or 5, the values in BTXFormat; any other code
				// leaves IsOpen false.
				m_fmt   = fmt >> 24;
				break;
			default:
				m_br = null;
				m_Header = null;
				break;
			}
		}
		public static bool IsBTX(string _fn) {
			if(_fn == null) return(false);
			// A case-insensitive suffix test; no dot is required before 'btx'.
			_fn = _fn.ToLower();
			return(_fn.EndsWith("btx"));
		}

		public static System.Collections.Generic.List<MarkerAA> ReadMarkersFromBTX(string fn) {
			FileStream  Fs = new FileStream(fn, FileMode.Open, System.IO.FileAccess.Read);
			long fileSize = Fs.Length;
			using(BinaryReader Br = new BinaryReader(Fs)) {
				Fs.Seek(56, SeekOrigin.Begin);
				// Bytes 56-63 hold the section offset. The method returns null when that offset,
				// or the section's length word, points outside the file.
				long addr = Br.ReadInt64();
				if(addr <= 0 || addr >= fileSize - 4)
					return(null);
				Fs.Seek(addr, SeekOrigin.Begin);
				int lsec = Br.ReadInt32();
				if(lsec <= 0 || addr + lsec > fileSize) {
					return(null);
				}
				System.Collections.Generic.List<MarkerAA> mk = melvania.processing.markers.io.MarkerIO.ReadFileBin(Fs);
				return(mk);
			}
		}

	}
}

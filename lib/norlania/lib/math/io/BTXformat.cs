/*
 * Reads BTX point files one column at a time. OpenFile checks the tag in the low three bytes of
 * the first int and hands the open reader to ReadBTXv2 for versions 2, 3, 5 and 6. The constructor
 * reads the header and indexes every section that holds data. ReadNextSegment then streams one
 * column at a time from a large read buffer into a shared int array, and ReadNextSegmentFloat
 * turns that into BTXPoint values with the matrix and units applied. Columns are numbered across
 * sections with GapWidth empty columns between them, and Seek uses the same numbering.
 */
using System;
using System.IO;

namespace norlania.lib.math.io {
	public class BTXformat {
		public const int btxV = 0x585442;
		public const int btxV2 = 0x02585442;
		public const int btxV3 = 0x03585442;
		public const int btxV5 = 0x05585442;
		public const int btxV6 = 0x06585442;
	}

	public class ReadBTXHelper {

		public const int READBTX_AMP = 0;
		public const int READBTX_RGB = 1;
		public const int LBtxPoint = 6;

		public static IReadBTX OpenFile(string _fileName) {
			BinaryReader _br = null;
			try {
				_br = new BinaryReader(new FileStream(_fileName, FileMode.Open, FileAccess.Read));
				int i0 = _br.ReadInt32();
				if ((i0 & 0xffffff) != BTXformat.btxV)
					throw new Exception(string.Format("Wrong tag {0:X} in BTX", i0));
				int iver = (i0 >> 24);
				if (iver == 2 || iver == 3 || iver == 5 || iver == 6) return new ReadBTXv2(_br, iver);
				throw new Exception("Only BTX v2, 3, 5 or 6 are supported");
			} catch {
				// On any failure the reader is closed before rethrowing; on success it belongs to
				// the returned object until its Close.
				if (_br != null) _br.Close();
				throw;
			}
		}
	}

	public struct BTXPoint {
		public double X;
		public double Y;
		public double Z;
		public int Flags;
		public int Intensity;

		public bool Empty2D { get { return (Flags & 2) != 0; } }
		public bool Empty3D { get { return (Flags & 4) != 0; } }
	}

// version 2

	class ReadBTXv2 : IReadBTX {
		BinaryReader m_br;
		/// <summary>
		/// The default read buffer is 8 MiB; StartReadBTX enlarges it when one column would not
		/// fit.
		/// </summary>
		int m_buflen = 1024*1024*8;

		long m_FileLength;

		int m_version;
		int m_ncoils;
		int m_NAreas;

		/// <summary>
		/// m_cl0..m_cl1 is the range of columns held in m_buf, and m_curCoil is the next column to
		/// decode.
		/// </summary>
		int m_curArea, m_cl0, m_cl1, m_curCoil;

		SectPtr[] m_sects;

		byte[] m_buf;
		int[] m_pts;
		BTXPoint[] m_fpts;
		int m_lpt;


		public bool UseSections { private get; set; }

		public bool ApplyMatrix { private get; set; }

		public bool ApplyUnits { private get; set; }

		public int GapWidth { private get; set; }

		public int ReadMode { private get; set; }



// IReadBTX

		public bool HaveRGB { get; private set; }

		public int NSegments { get { return m_ncoils; } }

		/// <summary>
		/// Example: two sections of 100 and 50 columns with GapWidth 8 give 158.
		/// </summary>
		public int NColumns { get { return m_ncoils + (m_NAreas - 1) * GapWidth; } }

		public int NSections { get { return m_NAreas; } }

		public int MaxHSect { get; private set; }

		public int YMin { get; private set; }

		public int YMax { get; private set; }

		public double DX { get; private set; }

		public double DY { get; private set; }

		public long NPoints { get; private set; }

		public double[,] Matr { get; private set; }

		public int Units { get; private set; }

//------------------

		internal ReadBTXv2(BinaryReader _br,int _version) {
			UseSections = false;
			ApplyMatrix = true;
			ApplyUnits = true;
			GapWidth = 8;
			ReadMode = ReadBTXHelper.READBTX_AMP;

			m_br = _br;
			m_version = _version;

			// Record size in bytes; version 6 carries an extra colour int.
			if (m_version == 6) m_lpt = 20; else m_lpt = 16;

			m_FileLength = m_br.BaseStream.Length;
			m_buf = new byte[m_buflen];
			StartReadBTX();
		}

		unsafe private void StartReadBTX() {
			int i, n=64;
			int[] h0 = new int[n];
			// h0[0] stays unused because the tag was already read, so each index is its file
			// offset divided by 4 and the 16 matrix doubles start at byte 64.
			for (i = 1; i < n; i++) h0[i] = m_br.ReadInt32();

			Matr = new double[4, 4];
			m_NAreas = h0[1];
			if (m_NAreas < 0)
				throw new InvalidDataException(string.Format("Wrong number of sections {0} in BTX", m_NAreas));
			// The point count is read as an unsigned 32-bit value.
			NPoints = (uint)h0[2];
			Units =h0[3];
			DX = h0[4] / 745654.0444444445;
			DY = h0[5] / 745654.0444444445;
			if (Units == 20 || Units == 42) Units = 1000000;
			HaveRGB = m_version == 3 || m_version == 6;

			if (m_version != 2) fixed (int* ptr = h0) {
					double* ptr1 = (double*)((byte*)ptr + 64);
					for (i = 0; i < 16; i++) Matr[i / 4, i % 4] = ptr1[i];
				} else
				for (i = 0; i < 4; i++) Matr[i, i] = 1.0;

			m_sects = new SectPtr[m_NAreas];
			m_ncoils = 0;
			MaxHSect = 0;
			YMin = int.MaxValue;
			YMax = 0;
			int j2 = 0;
			for (int j = 0; j < m_NAreas; j++) {
				long pos = m_br.BaseStream.Position;
				n = 16;

				// Stops early if a section header would reach the end of the file.
				if (pos + n * 4 >= m_FileLength) break;
				for (i = 0; i < n; i++) h0[i] = m_br.ReadInt32();

				int ncoils = h0[6], lcoil = h0[7];
				// The lcoil bound keeps lcoil·m_lpt within int, which the buffer sizing and column
				// offsets rely on.
				if (ncoils < 0 || lcoil < 0 || lcoil > int.MaxValue / m_lpt)
					throw new InvalidDataException(string.Format("Wrong section size {0}x{1} in BTX", ncoils, lcoil));
				int yorigin = h0[9], ydelta = h0[5];
				// Rounded division: origin 250 with step 100 gives 3.
				yorigin = (yorigin + ydelta / 2) / ydelta;

				// Sections whose third header int is zero are skipped and take no column numbers,
				// but their data is still stepped over.
				if (h0[2] != 0) {
					m_sects[j2].Offset = pos + n*4;
					m_sects[j2].NCoils = ncoils;
					m_sects[j2].LCoil = lcoil;
					m_sects[j2].StartCoil = m_ncoils;
					m_sects[j2].DCoil = yorigin;
					j2++;
					MaxHSect = Math.Max(MaxHSect, lcoil);
					YMin = Math.Min(YMin, yorigin);
					YMax = Math.Max(YMax, yorigin+lcoil);
					m_ncoils += ncoils;
				}
				m_br.BaseStream.Seek(((long)m_lpt)*lcoil * ncoils, SeekOrigin.Current);
			}

			// From here on, m_NAreas counts only the kept sections.
			m_NAreas = j2;

			if (MaxHSect * m_lpt > m_buflen) {
				m_buflen = MaxHSect * m_lpt;
				m_buf = new byte[m_buflen];
			}

			m_pts = new int[MaxHSect * 6];
			m_fpts = new BTXPoint[MaxHSect];
			m_curArea = -1;
		}

		/// <summary>
		/// Moves to the next section without reading. Because m_curCoil and m_cl1 are both 0, the
		/// next ReadNextSegment fills the buffer. With UseSections set, ReadNextSegment returns
		/// false at the end of each section and this call opens the next one.
		/// </summary>
		public bool StartNewSection(out int startcolumn, out int ystart,out int ncolumns,out int height) {
            startcolumn = ystart = ncolumns = height = 0;
			if ((++m_curArea) == m_NAreas) return false;
			m_br.BaseStream.Seek(m_sects[m_curArea].Offset, SeekOrigin.Begin);
			m_cl0 = m_cl1 = m_curCoil = 0;
			startcolumn = m_sects[m_curArea].StartCoil +  GapWidth * m_curArea + m_curCoil;
			height = m_sects[m_curArea].LCoil;
			ystart = m_sects[m_curArea].DCoil;
			ncolumns = m_sects[m_curArea].NCoils;
			return true;
		}

		unsafe public bool ReadNextSegment(out int[] buffer, out int column, out int ystart, out int length) {
			buffer = null;
			column = ystart = length = 0;
			// Past a section's last column, reading moves on to the next section unless
			// UseSections is set.
			if (m_curArea < 0 || m_curCoil == m_sects[m_curArea].NCoils) {
				if (UseSections) return false;
				bool re = StartNextSection();
				if (!re) return false;
			}
			else if (m_curCoil == m_cl1) ReadNextBuffer();

			// The same array is returned on every call and overwritten by the next read. Each
			// point takes six ints: x, y, z, flags, intensity or colour, and a sixth slot not
			// written here.
			buffer = m_pts;
			column = m_sects[m_curArea].StartCoil + GapWidth * m_curArea + m_curCoil;
			length = m_sects[m_curArea].LCoil;
			ystart = m_sects[m_curArea].DCoil;
			int offset = (m_curCoil - m_cl0) * length*m_lpt;
			fixed (byte* ptr0 = m_buf) {
				int* ptr1 = (int*)(ptr0 + offset);
				for (int i = 0; i < length; i++) {
					int a = 6 * i;
					m_pts[a] = *ptr1;		m_pts[a+1] = ptr1[1];		m_pts[a+2] = ptr1[2];
					// The XOR flips the two lowest flag bits of the raw word. Outside version 3
					// the low 16 bits hold flags and the high 16 bits intensity; version 3 keeps
					// flags in the low byte and red, green and blue in the upper three bytes.
					int c = ptr1[3]^3;
					int fr=0,fg=0,fb=0;
					if (m_version != 3) {
						m_pts[a+3] = c & 65535; c >>= 16;
						if (m_version == 6) {
							fr = ((ptr1[4] >> 24) & 255);
							fg = ((ptr1[4] >> 16) & 255);
							fb = ((ptr1[4] >>  8) & 255);
						}
					}
					else { //BTX v3
						m_pts[a+3] = c & 255; 
						fr = ((c >> 24) & 255);
						fg = ((c >> 16) & 255);
						fb = ((c >>  8) & 255); 
					}
					if (ReadMode == ReadBTXHelper.READBTX_AMP) {
						if (m_version != 3) {
							// Inverts the sqrt(0.8192·a) mapping used by PTBFileSave, so 905 gives
							// 999786.
							m_pts[a+4] = (int)((c * c)/0.8192 + 0.5);
						}
						else { //BTX v3
							// Weighted sum of squared colour channels with weights 30, 59 and 11.
							m_pts[a+4] = (fr * fr * 30  + fg * fg * 59 + fb * fb*11) * 200;
						}
					}
					else if (m_version != 3 && m_version != 6) {
						// A gray level from the intensity, copied into three bytes.
						int gray = c >> 7; 
						m_pts[a+4] = (gray<<16)|(gray<<8)|gray;
					}
					else {
						double amp = m_version == 3 ? (fr * fr * 30  + fg * fg * 59 + fb * fb*11) * 200.0 : (double)((c * (double)c)/0.8192 + 0.5);
						double brightness = Math.Min (1.0 , amp/1.31072e9);
						int ib = (Math.Min(255,(int)(brightness*255.0)))&255;
						// Brightness goes in the top byte, with red, green and blue below it.
						m_pts[a+4] = ((ib<<24) | (fr<<16) | (fg << 8) | fb);
					}

					// A point at exactly 0,0,0 gets flag 4 (Empty3D), and a zero raw word clears
					// flag 2 (Empty2D).
					if ((*(ptr1) | *(ptr1+1) | *(ptr1+2)) == 0) m_pts[a+3] |= 4;
					if (ptr1[3] == 0) m_pts[a+3] &= ~2;
					ptr1+=m_lpt/4;
				}
			}
			m_curCoil++;
			return true;
		}

		public bool ReadNextSegmentFloat(out BTXPoint[] buffer, out int column, out int ystart,out int length) {
			buffer = null;
			int[] ibuf;
			bool re = ReadNextSegment(out ibuf, out column, out ystart, out length);
			if (!re) return false;
			buffer = m_fpts;
			for (int i = 0; i < length; i++) {
				int j = i*6;
				double x = ibuf[j];
				double y = ibuf[j+1];
				double z = ibuf[j+2];
				if ((ibuf[j+3] & 4) == 0) {
					// Row-vector transform (x,y,z,1)·Matr; points flagged empty keep their raw
					// values.
					if (ApplyMatrix) {
						double x1 = x * Matr[0,0] + y * Matr[1,0] + z * Matr[2,0] + Matr[3,0];
						double y1 = x * Matr[0,1] + y * Matr[1,1] + z * Matr[2,1] + Matr[3,1];
						double z1 = x * Matr[0,2] + y * Matr[1,2] + z * Matr[2,2] + Matr[3,2];
						x = x1; y = y1; z = z1;
					}

					if (ApplyUnits) { x /= Units; y /= Units; z /= Units; }
				}
				buffer[i].X = x;
				buffer[i].Y = y;
				buffer[i].Z = z;
				buffer[i].Flags = ibuf[j+3];
				buffer[i].Intensity = ibuf[j+4];
			}
			return re;
		}

		public bool ReadNextSegment(out int[] buffer) {
			int colnum, ybase, len;
			return ReadNextSegment(out buffer, out colnum, out ybase, out len);
		}

		public bool ReadNextSegmentFloat(out BTXPoint[] buffer) {
			int colnum, ybase, len;
			return ReadNextSegmentFloat(out buffer, out colnum, out ybase, out len);
		}

		private void ReadNextBuffer() {
			int lcoils = m_sects[m_curArea].LCoil;
			// Reads as many whole columns as fit: 8 MiB with 1000 points of 16 bytes each holds
			// 524 columns.
			int ncoils = Math.Min(m_sects[m_curArea].NCoils - m_cl1, m_buflen / (lcoils*m_lpt));
			m_cl0 = m_cl1;
			m_cl1 += ncoils;
			m_br.Read(m_buf, 0, lcoils * m_lpt * ncoils);
		}

		private bool StartNextSection() {
			if ((++m_curArea) == m_NAreas) return false;

			m_br.BaseStream.Seek(m_sects[m_curArea].Offset, SeekOrigin.Begin);
			m_cl1 = m_curCoil = 0;
			ReadNextBuffer();
			return true;
		}

		public bool Seek(int column) {
			if (column >= NColumns) return false;
			int a = -1, b = m_NAreas;
			// Binary search for the last section whose first column, StartCoil plus the gaps
			// before it, is at or below column.
			while (b - a > 1) {
				int c = (a + b) >> 1;
				if (column < m_sects[c].StartCoil + c * GapWidth) b = c; else a = c;
			}
			if (a < 0) return false;
			m_curArea = a;
			int len = m_sects[a].LCoil;
			int p = column - m_sects[a].StartCoil - a * GapWidth;
			// A column inside a gap or before the first section returns false.
			if (p < 0 || p >= m_sects[a].NCoils) return false;
			long fpos = m_sects[a].Offset + ((long)len) * p * m_lpt;

			m_br.BaseStream.Seek(fpos, SeekOrigin.Begin);
			// With m_cl1 set to p, ReadNextBuffer loads columns starting at p, so decoding resumes
			// at that column.
			m_cl1 = m_curCoil = p;
			ReadNextBuffer();
			return true;
		}

		public void Reset() {
			Seek(0);
		}

		public void Close() {
			if (m_br != null) m_br.Close();
			m_br = null;
		}
	}
}

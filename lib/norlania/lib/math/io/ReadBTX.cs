/*
 * Reads BTX scan files of version 2, 3 or 5 section by section and coil by coil. The constructor
 * reads the 256-byte header and the transform matrix. StartNewSect then moves to each following
 * section that has points, and ReadCoil returns that section's coils one at a time in one shared
 * array. CvPt maps raw coordinates through the matrix and units. GetYSegm scans every section and
 * then rewinds, so reading must restart with StartNewSect after it.
 */
using System;
using System.IO;
using norlania.lib.math.geom;

namespace norlania.lib.math.io {
	public class ReadBTX
	{
		public const int READBTX_AMP = 0;
		public const int READBTX_RGB = 1;
		/// <summary>
		/// Bytes per point record, also used as the 16-bit shift and as the matrix element count.
		/// </summary>
		const int m_lpt = 16;
		const int m_offAmp = 14;
		const int m_offRGB = 13;
		BinaryReader m_br;
		int m_version;
		int m_mode;
		int m_YBC;
		int m_DX;
		int m_DY;
		int m_left;
		int m_XB0, m_XE0, m_XB1, m_XE1;
		int m_YB, m_YE;
		int m_side;
		int m_NAreas;
		int m_NPts;
		int m_Units;
		double[,] m_matr;
		int m_buflen = 8 * 1024 * 1024;
		int m_npt,m_ncoil;
		int[,] m_pts;
		int m_amax;
		byte[] m_buf;
		long m_FileLength;

		long m_startPts;
		int m_curArea;
		int m_cl0, m_cl1;
		int m_CurCoil;
		public double[,] Matr {
			get { return m_matr; }
		}

		public int NCoils {
			get { return m_ncoil; }
		}
		public int LCoil {
			get { return m_npt; }
		}
		public int NPoints {
			get { return m_NPts; }
		}
		public int Units {
			get { return m_Units; }
		}
		public int StartFrontPan {
			get { return m_XB0; }
		}
		public int EndFrontPan {
			get { return m_XE0; }
		}
		public int StartBackPan {
			get { return m_XB1; }
		}
		public int EndBackPan {
			get { return m_XE1; }
		}
		public int BottomMirror {
			get { return m_YB; }
		}
		public int TopMirror {
			get { return m_YE; }
		}

		public ReadBTX(string fn, int _mode) {
			m_br = new BinaryReader(new FileStream(fn, FileMode.Open, FileAccess.Read));
			m_FileLength = m_br.BaseStream.Length;
			m_buf = new byte[m_buflen];
			m_mode = _mode;
			int tmp = m_br.ReadInt32();
			// The version sits in the top byte of the first int.
			m_version = tmp >> 24;
			if (m_version != 2 && m_version != 3 && m_version != 5) {
				throw new Exception("Only BTX v2,3 or 5 are supported");
			}
			StartReadV3();
		}

		public void SetMode(int _mode) {
			m_mode = _mode;
		}

		public bool HaveRGB {
			get { return m_version == 3; }
		}

		/// <summary>
		/// The header is 64 ints, and slot 0 was already read by the constructor.
		/// </summary>
		unsafe private void StartReadV3() {
			int HLW = 64;
			int[] tmp = new int[HLW];
			for (int i = 1; i < HLW; i++) {
				tmp[i] = m_br.ReadInt32();
			}
			m_startPts = m_br.BaseStream.Position;
			m_matr = new double[4, 4];
			m_NAreas = tmp[1];
			m_NPts = tmp[2];
			m_Units = tmp[3];
			// Header unit codes 20 and 42 are treated as 1000000.
			if (m_Units == 20 || m_Units == 42) {
				m_Units = 1000000;
			}

			m_DX = tmp[4];
			m_DY = tmp[5];
			m_XB0 = tmp[6];
			m_XE0 = tmp[7];
			m_XB1 = tmp[8];
			m_XE1 = tmp[9];
			m_YB = tmp[10];
			m_YE = tmp[11];
			// The high 16 bits of header int 13 give the amplitude maximum; 0 falls back to 32767.
			m_amax = tmp[m_offRGB] >> m_lpt;
			if (m_amax == 0) {
				m_amax = Int16.MaxValue;
			}
			if (m_version != 2) {
				fixed (int* fx = &tmp[0]) {
					// Sixteen doubles starting at byte 64 of the header fill the matrix row by
					// row.
					double* dfx = (double*)(fx + HLW / 4);
					for (int i = 0; i < m_lpt; i++) {
						m_matr[i / 4, i % 4] = dfx[i];
					}
				}
			} else {
				for (int i = 0; i < 4; i++) {
					m_matr[i, i] = 1;
				}
			}
			m_curArea = 0;
		}

		public bool StartNewSect() {
			long p0;
			int hlen;
			int[] tmp;
			do {
				if (m_curArea == m_NAreas) {
					return false;
				}
				// Skips the previous section's points, 16 bytes each, to reach the next 16-int
				// section header. After Restart the point count is zero, so the first header is
				// read at byte 256.
				p0 = m_startPts + (long)m_npt * m_ncoil * 16;
				hlen = m_lpt;
				if (p0 + hlen * 4 >= m_FileLength) {
					return false;
				}
				tmp = new int[hlen];
				m_br.BaseStream.Seek(p0, SeekOrigin.Begin);
				for (int i = 0; i < hlen; i++) {
					tmp[i] = m_br.ReadInt32();
				}
				m_side = tmp[3];
				m_DX = tmp[4];
				m_DY = tmp[5];
				m_ncoil = tmp[6];
				m_npt = tmp[7];
				m_left = tmp[8];
				m_YBC = tmp[9];
				m_startPts = m_br.BaseStream.Position;
				m_curArea++;
			} while (tmp[2] == 0);
			m_pts = new int[m_npt, 6];
			// Resetting m_cl1 forces ReadCoil to refill its buffer for the new section.
			m_cl0 = m_cl1 = m_CurCoil = 0;
			return true;
		}

		/// <summary>
		/// The top of a section is taken as its last row, YBC + (npt-1)*DY, whereas GetTopSect adds
		/// npt steps.
		/// </summary>
		public void GetYSegm(out int _MaxNY, out int _y0, out int _y1) {
			_MaxNY = _y1 = 0;
			_y0 = int.MaxValue;
			Restart();
			while (StartNewSect()) {
				int a1 = m_YBC + (m_npt - 1) * m_DY;
				_MaxNY = Math.Max(_MaxNY, m_npt);
				_y0 = Math.Min(_y0, m_YBC);
				_y1 = Math.Max(_y1, a1);
			}
			Restart();
		}

		public int GetLeftPan() {
			return m_left;
		}

		public int GetRightPan() {
			return m_left + m_DX * m_ncoil;
		}

		public int GetBottomSect() {
			return m_YBC;
		}

		public int Side() {
			return m_side;
		}

		public int GetTopSect() {
			return m_YBC + m_DY * m_npt;
		}

		public int GetYBC(out int _dy) {
			_dy = m_DY;
			return m_YBC;
		}

		public void Restart() {
			m_startPts = 256;
			m_npt = m_ncoil = 0;
			m_curArea = 0;
		}

		/// <summary>
		/// Returns the next coil of the current section, or null after the last coil. Each row
		/// holds three raw coordinates, then a value from the low bits of the fourth int, then an
		/// amplitude or packed RGB chosen by m_mode. Every call overwrites the same array.
		/// </summary>
		unsafe public int[,] ReadCoil() {
			if (m_CurCoil >= m_ncoil) {
				return null;
			}
			if (m_CurCoil >= m_cl1) {
				// A coil takes 16 bytes per point, and the buffer grows only when a single coil is
				// larger than it. Each read loads as many whole coils as fit: 8 MiB holds 524
				// coils of 1000 points.
				long need = (long)m_lpt * m_npt;
				if (need > m_buf.Length) {
					if (need > m_FileLength - m_startPts) {
						throw new InvalidDataException("BTX coil length exceeds file size");
					}
					m_buf = new byte[need];
				}
				int len = (int)need;
				int coils = m_buf.Length / len; // can read
				m_cl0 = m_CurCoil;
				m_cl1 = Math.Min(m_cl0 + coils, m_ncoil);

				long pos = m_startPts + ((long)len * m_cl0);
				m_br.BaseStream.Seek(pos, SeekOrigin.Begin);
				m_br.Read(m_buf, 0, (m_cl1 - m_cl0) * len);
			}
			fixed (byte* pb0 = &m_buf[0]) {
				int cp = (m_CurCoil - m_cl0) * (m_lpt * m_npt);
				for (int i = 0; i < m_npt; i++) {
					int* pf = (int*)(pb0 + cp);
					for (int j = 0; j < 3; j++) {
						m_pts[i, j] = pf[j];
					}
					int ii = 0, red = 0, green = 0, blue = 0;
					if (m_version != 3) {
						// Outside version 3, the low 16 bits go to column 3 and the high 16 bits
						// are the amplitude.
						m_pts[i, 3] = *(pf + 3) & 0xffff;
						ii = *(pf + 3) >> m_lpt;
					} else {
						// In version 3, the low byte goes to column 3, and red, green and blue
						// come from the top three bytes.
						m_pts[i, 3] = (*(pf + 3)) & 0xff;
						red = (*(pf + 3) >> 0x18) & 0xff;
						green = (*(pf + 3) >> m_lpt) & 0xff;
						blue = (*(pf + 3) >> 8) & 0xff;
					}
					if (m_mode == READBTX_AMP) {
						if (m_version != 3) {
							double k = Math.Min(1.0, (double)ii / (double)m_amax);
							// Squares the amplitude fraction and scales it by 20000*65536: half of
							// m_amax gives 327680000.
							m_pts[i, 4] = (int)(k * k * 20000 * 0x10000 + 0.5);
						} else {
							m_pts[i, 4] = ImgScene.GetAmpFromRGB(red, green, blue);
						}
					} else {
						if (m_version != 3) {
							// ii >> 7 is repeated into all three byte positions to make a gray
							// value.
							int vi = ii >> 7;
							m_pts[i, 4] = (vi << 16) + (vi << 8) + vi;
						} else {
							m_pts[i, 4] = red << m_lpt | green << 8 | blue;
						}

					}
					cp += m_lpt;
				}
			}
			m_CurCoil++;
			return m_pts;
		}

		/// <summary>
		/// Points at the origin are left as they are. Otherwise the row vector [x y z 1] is
		/// multiplied by the matrix, a step skipped for version 2, and the result is optionally
		/// divided by m_Units: 2500 with Units 1000 gives 2.5.
		/// </summary>
		public void CvPt(ref float px, ref float py, ref float pz, bool _applyUnits) {
			if (px == 0 && py == 0 && pz == 0) {
				return;
			}
			double x = px, y = py, z = pz;
			if (m_matr != null && m_version != 2) {
				x = px * m_matr[0, 0] + py * m_matr[1, 0] + pz * m_matr[2, 0] + m_matr[3, 0];
				y = px * m_matr[0, 1] + py * m_matr[1, 1] + pz * m_matr[2, 1] + m_matr[3, 1];
				z = px * m_matr[0, 2] + py * m_matr[1, 2] + pz * m_matr[2, 2] + m_matr[3, 2];
			}
			if (_applyUnits) {
				x /= m_Units;
				y /= m_Units;
				z /= m_Units;
			}
			px = (float)(x);
			py = (float)(y);
			pz = (float)(z);
		}

		public void Close() {
			m_br.Close();
			m_br = null;
		}
	}
}

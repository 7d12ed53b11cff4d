/*
 * Reads a binary BTX scan file of version 2, 3 or 5, where the version is the top byte of the
 * first int, one area at a time. Restart rewinds to byte 256. StartNewSect then seeks past the
 * previous area's point records to the next 16-int area header and loads its sizes, and the
 * getters expose that area's extent. CvPt maps raw coordinates through the stored matrix and
 * units.
 */
using System;

namespace norlania.lib.math.io {
	public partial class ReadBTX {
		public const int READBTX_AMP=0;
		public const int READBTX_RGB=1;
		const int m_lpt = 16;
		const int m_offAmp = 14;
		const int m_offRGB = 13;

		System.IO.BinaryReader m_br=null;
		int m_version;
		int m_mode;
		int m_YBC;
		int m_DX;
		int m_DY;
		int m_left;
		int m_XB0;
		int m_XE0;
		int m_XB1;
		int m_XE1;
		int m_YB;
		int m_YE;
		int m_side;
		int m_NAreas;
		int m_NPts;
		int m_Units;
		double[,] m_matr;
		int m_npt;
		int m_ncoil;
		int [,]m_pts;
		int m_amax;
		byte[] m_buf;
		int m_buflen=8*1024*1024;
		long m_FileLength;
		long m_startPts;
		int m_curArea;
		int m_cl0;
		int m_cl1;
		int m_CurCoil;
		public double[,] Matr { get { return m_matr; } }
		public int NCoils { get { return m_ncoil; } }
		public int LCoil { get { return m_npt; } }
		public int NPoints { get { return m_NPts; } }
		public int Units { get { return m_Units; } }
		public int StartFrontPan { get { return m_XB0; } }
		public int EndFrontPan { get { return m_XE0; } }
		public int StartBackPan { get { return m_XB1; } }
		public int EndBackPan { get { return m_XE1; } }
		public int BottomMirror { get { return m_YB; } }
		public int TopMirror { get { return m_YE; } }

		public ReadBTX(string fn, int _mode) {
			m_br = new System.IO.BinaryReader(new System.IO.FileStream(fn,
				System.IO.FileMode.Open, System.IO.FileAccess.Read));
			m_FileLength = m_br.BaseStream.Length;
			m_buf = new byte[m_buflen];
			m_mode = _mode;
			int x = m_br.ReadInt32();
			m_version = x >> 24;
			if (m_version != 2 && m_version !=3 && m_version != 5) throw new Exception("Only BTX v2,3 or 5 are supported");
			StartReadV3();
		}
		public void SetMode(int _mode) { m_mode = _mode; }
		public bool HaveRGB { get { return m_version == 3; } }
		public bool StartNewSect() {
			int[] ii;
			do {
				if (m_curArea == m_NAreas) return false;
				// The current area's point data is m_npt*m_ncoil records of 16 bytes each; the
				// long cast keeps large areas from overflowing int.
				var offs = m_startPts + ((long)m_npt*m_ncoil*m_lpt);
				var lx = m_lpt;
				// Returns false when the 64-byte header would reach the end of the file, or when
				// all m_NAreas areas have been read.
				if (offs+lx*4 >= m_FileLength) return false;
				ii = new int[lx];
				m_br.BaseStream.Seek(offs, System.IO.SeekOrigin.Begin);
				for (int i = 0; i < lx; i++) ii[i] = m_br.ReadInt32();
				m_side = ii[3];
				m_DX = ii[4];
				m_DY = ii[5];
				m_ncoil = ii[6];
				m_npt = ii[7];
				m_left = ii[8];
				m_YBC = ii[9];
				m_startPts = m_br.BaseStream.Position;
				m_curArea++;
			} while (ii[2] == 0);
			m_pts = new int[m_npt, 6];
			m_cl0 = m_cl1 = m_CurCoil = 0;
			return true;
		}
		public void GetYSegm(out int _MaxNY, out int _y0, out int _y1) {
			_MaxNY = _y1 = 0;
			_y0 = int.MaxValue;
			Restart();
			while(StartNewSect()) {
				// y1 is the last point's y, one DY short of GetTopSect: YBC 100, DY 5 and 10
				// points give 145 here and 150 there.
				var y1 = m_YBC+(m_npt-1)*m_DY;
				_MaxNY = Math.Max(_MaxNY, m_npt);
				_y0 = Math.Min(_y0, m_YBC);
				_y1 = Math.Max(_y1, y1);
			}
			// Rewinds again so the caller's next StartNewSect begins at the first area.
			Restart();
		}
		public int GetLeftPan() { return m_left; }
		public int GetRightPan() { return m_left+m_DX*m_ncoil; }
		public int GetBottomSect() { return m_YBC; }
		public int Side() { return m_side; }
		public int GetTopSect() { return m_YBC+m_DY*m_npt; }
		public int GetYBC(out int _dy) { _dy=m_DY; return m_YBC; }
		public void Restart() {
			m_startPts=256;
			m_npt=m_ncoil=0;
			m_curArea = 0;
		}

		public void CvPt(ref float px, ref float py, ref float pz, bool _applyUnits) {
			if (px == 0 && py == 0 && pz == 0) return;
			double x = px;
			double y = py;
			double z = pz;
			// Row-vector affine transform: rows 0 to 2 of m_matr are the linear part and row 3 the
			// offset; version 2 files skip it.
			if (m_matr != null && m_version != 2) {
				x = px*m_matr[0,0] + py*m_matr[1,0] + pz*m_matr[2,0] + m_matr[3,0];
				y = px*m_matr[0,1] + py*m_matr[1,1] + pz*m_matr[2,1] + m_matr[3,1];
				z = px*m_matr[0,2] + py*m_matr[1,2] + pz*m_matr[2,2] + m_matr[3,2];
			}
			if (_applyUnits) {
				x /= m_Units;
				y /= m_Units;
				z /= m_Units;
			}
			px = (float)x;
			py = (float)y;
			pz = (float)z;
		}

		public void Close() {
			m_br.Close();
			m_br = null;
		}
	}
}

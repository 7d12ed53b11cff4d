using System;
using System.IO;

namespace melvania.DxExport {
    /// <summary>
    /// Reads a scan file as NCoils coils of LCoil points, each stored as 12 bytes.
    /// </summary>
    public class ReadPIF {
        private FileStream m_br;
        int m_offData;
        int m_offColor;
        int m_npt;
        int m_ncoil;
        int m_npts;
        float m_IllValue;
        float m_scale;
        int m_color;
        byte[] m_buf;
        byte[] m_colbuf;
        int m_curpt;
        int m_ptr;
        int m_lbuf;

        public int NCoils { get { return m_ncoil; } }
        public int LCoil { get { return m_npt; } }
        public int NPoints { get { return m_npts; } }

        int m_bufpts = 512 * 1024;

        public ReadPIF(string fn, double scale) {
            m_br = new FileStream(fn, FileMode.Open, FileAccess.Read);
            m_buf = new byte[m_bufpts * 12];
            // Header fields come from fixed offsets in the first 512 bytes. Point data starts
            // right after them.
            m_br.Read(m_buf, 0, 512);
            unsafe {
                fixed (byte* p = m_buf) {
                    m_ncoil = *(int*)(p + 216);
                    m_npt = *(int*)(p + 212);
                    m_offData = 512;
                    // The color block offset is relative to the start of the point data.
                    m_offColor = m_offData + *(int*)(p + 220);
                    m_IllValue = *((float*)(p + 208));
                    m_color = *(int*)(p + 368);
                }
            }
            m_scale = (float)scale;
            m_colbuf = new byte[m_bufpts * m_color];
            {
            // Counts valid points in chunks of 512K. A point whose third value equals m_IllValue
            // is not counted.
            int N = m_ncoil * m_npt;
            m_npts = 0;
            while (N>0) {
                int nr = Math.Min(N,m_bufpts);
                N-=nr;
                m_br.Read(m_buf,0,nr*12);
                
                unsafe {
                    fixed (byte* p = m_buf) {
                        for (int i=0;i<nr;i++) {
                            if (*((float*)(((int*)p)+(i*3+2))) != m_IllValue) m_npts++;
                        }
                    }
                }
            }
            m_curpt = m_ptr = m_lbuf = 0;
        }
        }

        public void Close() {
            m_br.Close();
            m_br = null;
        }

    }
}

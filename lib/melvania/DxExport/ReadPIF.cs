/*
 * Reads a point file made of a 512-byte header, then three floats (x, y, z) per point for ncoil
 * coils of npt points each, then a color block of m_color bytes per point. Points whose z equals
 * the header's illegal value are skipped. The constructor counts the valid points in one pass;
 * ReadBuf then hands out valid points in batches and keeps its position between calls, and Close
 * releases the file.
 */
using System;
using System.IO;

namespace melvania.DxExport {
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

        /// <summary>
        /// Chunk size in points; each point takes 12 data bytes and m_color color bytes.
        /// </summary>
        int m_bufpts = 512 * 1024;

        public ReadPIF(string fn, double scale) {
            m_br = new FileStream(fn, FileMode.Open, FileAccess.Read);
            m_buf = new byte[m_bufpts * 12];
            // Header fields are read from fixed byte offsets: the illegal float value at 208,
            // points per coil at 212, coil count at 216, the color block's offset from the data
            // start at 220, and color bytes per point at 368.
            m_br.Read(m_buf, 0, 512);
            unsafe {
                fixed (byte* p = m_buf) {
                    m_ncoil = *(int*)(p + 216);
                    m_npt = *(int*)(p + 212);
                    m_offData = 512;
                    m_offColor = m_offData + *(int*)(p + 220);
                    m_IllValue = *((float*)(p + 208));
                    m_color = *(int*)(p + 368);
                }
            }
            m_scale = (float)scale;
            m_colbuf = new byte[m_bufpts * m_color];
            {
            int N = m_ncoil * m_npt;
            m_npts = 0;
            // This pass reads sequentially from byte 512, right after the header, and tests only
            // each point's z.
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

        /// <summary>
        /// Fills up to lbuf entries of pts and returns how many were filled; 0 means every point
        /// has been read. Points left over in the current chunk wait for the next call.
        /// </summary>
        public unsafe int ReadBuf(FPointA[] pts, int lbuf)
        {
            int ptr = 0;
            while (ptr < lbuf && m_curpt < m_ncoil * m_npt)
            {
                //SetBuffer
                if (m_ptr >= m_lbuf)
                {
                    // Reloads a chunk starting at point m_curpt, seeking separately into the
                    // coordinate block and the color block.
                    int l2read = Math.Min(m_ncoil * m_npt - m_curpt, m_bufpts);
                    m_br.Seek(m_offData + m_curpt * 12, SeekOrigin.Begin);
                    m_br.Read(m_buf, 0, l2read * 12);
                    m_br.Seek(m_offColor + m_curpt * m_color, SeekOrigin.Begin);
                    m_br.Read(m_colbuf, 0, l2read * m_color);
                    m_ptr = 0; m_lbuf = l2read;
                }
                
                fixed (byte* bp = m_buf)
                {
                    float* fp = (float*)bp;
                    while (m_ptr < m_lbuf)
                    {
                        // m is the point's index in the chunk. m_ptr has already been advanced, so
                        // m_ptr*3-3 through m_ptr*3-1 are point m's x, y and z.
                        int m = m_ptr++;
                        m_curpt++;
                        if (fp[m_ptr * 3 - 1] == m_IllValue) continue;

                        pts[ptr].X = fp[m_ptr * 3 - 3] * m_scale;
                        pts[ptr].Y = fp[m_ptr * 3 - 2] * m_scale;
                        pts[ptr].Z = fp[m_ptr * 3 - 1] * m_scale;
                        // One color byte is a grey value; otherwise the first three bytes are
                        // taken as red, green and blue. Example: grey 255 gives exactly 20000<<16.
                        if (m_color == 1)
                        {
                            double a = m_colbuf[m] / 255.0;
                            // Intensity is squared and then scaled to the range 0 to 20000<<16.
                            pts[ptr].A = (int)((double)(a * a) * 20000 * 65536);
                        }
                        else
                            pts[ptr].SetRGB(m_colbuf[m * m_color], m_colbuf[m * m_color + 1], m_colbuf[m * m_color + 2]);
                          
                        ptr++;
                        if (ptr == lbuf) return ptr;

                    }
                }
            }
            return ptr;
        }

        public void Close() {
            m_br.Close();
            m_br = null;
        }

    }
}

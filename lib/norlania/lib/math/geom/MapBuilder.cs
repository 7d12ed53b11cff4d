/*
 * Builds five per-pixel arrays for a grid. It copies amplitude and distance, derives an angle from
 * distance gradients, and in one column sweep labels connected regions of similar distance and
 * measures each pixel's distance to the nearest gap. Work calls Init first because the later steps
 * read the source arrays, sizes and row weights that Init sets. Output arrays are column-major,
 * with index x·NY + y.
 */
using System;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace norlania.lib.math.geom
{

    public class FiveArrays
    {
#pragma warning disable 169
#pragma warning disable 649
		public int NX,NY;
		public short[] Amp;
		public int[] Dist;
		public byte[] IncAngle;
		public byte[] AreaSize;
		public byte[] GapDist;
#pragma warning restore 649
#pragma warning restore 169
        internal FiveArrays(int _nx, int _ny)
        {
            NX = _nx; NY = _ny;
            int bytes = _nx * _ny;
            Amp = new short[bytes];
            Dist = new int[bytes];
            IncAngle = new byte[bytes];
            AreaSize = new byte[bytes];
            GapDist = new byte[bytes];
        }
    }
    public class Create5Arrays
    {
        MemS m_Amp;
        MemI m_Dist;
        /// <summary>
        /// Largest distance difference at which neighbouring pixels still join one region; Work
        /// sets it to 2,000,000 or 100,000.
        /// </summary>
        int MaxJump = 2000000;
        double m_dx, m_dy;
        /// <summary>
        /// Number of columns kept in m_mapbuf and m_gapbufs. Each column's results are written
        /// NLines-1 columns after it is read.
        /// </summary>
        int NLines = 16;
        double[] m_Sin;
        int m_NX, m_NY;
        FiveArrays m_res;
        int m_sx, m_sy;
        // area finding
        private int[] m_mmap;		// карта, индексированная слоем
        /// <summary>
        /// Counts the pixels in the window that carry the slot, plus the child slots that point to
        /// it; the slot is freed when the count reaches zero.
        /// </summary>
        private int[] m_mapcount;
        private double[] m_mw;		// области слоёв
        private int m_mfree;		// номер первого свободного элемента
        /// <summary>
        /// Index 0 is the column being read and index i is the column i steps back; the arrays
        /// rotate after each column.
        /// </summary>
        private int[][] m_mapbuf;
        private byte[][] m_gapbufs;
        /// <summary>
        /// make five arrays of result
        /// </summary>
        /// <param name="_rsp"></param>
        /// <param name="_longJumps"></param>
        /// <returns></returns>
        public static FiveArrays Do(RSPadCS _rsp, bool _longJumps)
        {
            Create5Arrays crr = new Create5Arrays();
            return crr.Work(_rsp, _longJumps);
        }

        FiveArrays Work(RSPadCS _rsp, bool _longJumps)
        {
            MaxJump = _longJumps ? 2000000 : 100000;
            Init(_rsp);
            InitAmpDist();
            InitAngle();
            InitAreas();
            return m_res;
        }


        private void Init(RSPadCS _rsp)
        {
            m_Amp = (MemS)_rsp.RSP.GetBedArray("A");
            m_Dist = (MemI)_rsp.RSP.GetBedArray("D");
            GridRect gr = _rsp.CS.GridRect;
            int y00 = (int)gr.Y0;
            int dyy = (int)gr.DY;
            m_dy = gr.DY / 42.72282972352698E6;
            m_dx = gr.DX / 42.72282972352698E6;
            m_NX = gr.NX;
            m_NY = gr.NY;

            // The coarser axis gets a step of 255/16 = 15 and the finer one a proportional step of
            // at least 1. For example, if m_dx = 2·m_dy, then m_sx = 15 and m_sy = Math.Round(7.5)
            // = 8.
            if (m_dx > m_dy)
            {
                m_sx = (byte)(255 / NLines);
                m_sy = (byte)Math.Round(m_sx * m_dy / m_dx);
                if (m_sy == 0) m_sy = 1;
            }
            else
            {
                m_sy = (byte)(255 / NLines);
                m_sx = (byte)Math.Round(m_sy * m_dx / m_dy);
                if (m_sx == 0) m_sx = 1;
            }
            m_Sin = new double[m_NY];
            // Row weight is |sin| of the row's vertical angle, whose 28-bit units are shifted left
            // by 4 before Sin32. The 0.001 floor keeps the divisions in InitAngle finite.
            for (int k = 0; k < m_NY; k++)
                m_Sin[k] = Math.Max(0.001,Math.Abs(MyMath.Sin32((y00 + k * dyy) << 4)));
            m_res = new FiveArrays(m_NX, m_NY);
        }
        private void InitAmpDist()
        {
            int dd = 0;
            for (int dx = 0; dx < m_NX; dx++)
                for (int dy = 0; dy < m_NY; dy++)
                {
                    m_res.Amp[dd] = m_Amp[dx, dy];
                    m_res.Dist[dd++] = m_Dist[dx, dy];
                }
        }
        private void InitAngle()
        {
            int offs_xp = 0, offs_xn = 0, offs_yp = 0, offs_yn = 0;
            int ndivx, ndivy;
            double k1, k2, k3;
            for (int dx = 0; dx < m_NX; dx++)
                for (int dy = 0; dy < m_NY; dy++)
                {
                    int D3 = 0;
                    if (m_Dist[dx, dy] != 0)
                    {
                        offs_yp = 0; offs_yn = 0; offs_xn = 0; offs_xp = 0;
                        D3 = m_Dist[dx, dy];
                        ndivx = 2; ndivy = 2;
                        if (dx < m_NX - 1)
                            offs_xp = m_Dist[dx + 1, dy];
                        if (dx > 0)
                            offs_xn = m_Dist[dx - 1, dy];
                        if (dy < m_NY - 1)
                            offs_yp = m_Dist[dx, dy + 1];
                        if (dy > 0)
                            offs_yn = m_Dist[dx, dy - 1];
                        // A neighbour off the grid or without a distance is replaced by the
                        // pixel's own distance and dropped from the divisor. A divisor of 2
                        // therefore gives a central difference, 1 a one-sided difference and 0 a
                        // zero slope.
                        if (offs_xp == 0)
                        {
                            offs_xp = D3;
                            ndivx--;
                        }
                        if (offs_xn == 0)
                        {
                            offs_xn = D3;
                            ndivx--;
                        }
                        if (offs_yp == 0)
                        {
                            offs_yp = D3;
                            ndivy--;
                        }
                        if (offs_yn == 0)
                        {
                            offs_yn = D3;
                            ndivy--;
                        }
                        // Slopes are relative: the distance change per cell is divided by the arc
                        // length, D3·m_dx·|sin| across columns and D3·m_dy along one. For example,
                        // neighbours 1010 and 990 around D3 = 1000 give k1 = 20 /
                        // (2000·m_dx·m_Sin[dy]).
                        k1 = ndivx == 0 ? 0 : Math.Abs(offs_xp - offs_xn) / (ndivx * D3 * m_dx * m_Sin[dy]);
                        k2 = ndivy == 0 ? 0 : (Math.Abs(offs_yp - offs_yn) / (ndivy * D3 * m_dy));
                        k3 = MyMath.pyth(k1, k2);
                        m_res.IncAngle[dx * m_NY + dy] = (byte)MyMath.Round((1.0 - 4.0 * MyMath.GetPhase(k3, 1.0)) * 180.0);
                    }
                }
        }
        /// <summary>
        /// Sweeps columns left to right. A pixel with a distance joins the regions of its upper and
        /// left neighbours when their distances differ by less than MaxJump, merging the two
        /// regions if both match, and adds its row weight to the region's total. Where a link
        /// fails, SetGap marks a gap. Because output lags by NLines-1 columns, AreaSize includes
        /// pixels up to that many columns to the right.
        /// </summary>
        private void InitAreas()
        {
            int dx, dy, ii, ix, iy, sdv, match, curmatch;
            m_mapbuf = new int[NLines][];
            m_gapbufs = new byte[NLines][];
            for (iy = 0; iy < NLines; iy++)
            {
                m_mapbuf[iy] = new int[m_NY];
                m_gapbufs[iy] = new byte[m_NY];
            }
            InitMMap(m_NY);
            for (dx = 0; dx < m_NX; dx++)
            {
                for (dy = 0; dy < m_NY; dy++)
                {
                    // Carries the previous column's gap distance one x step forward; the first
                    // column starts at 255, meaning no gap seen.
                    m_gapbufs[0][dy] = (byte)(dx == 0 ? 255 : Math.Min(255, m_gapbufs[1][dy] + m_sx));
                }
                for (dy = 0; dy < m_NY; dy++)
                {
                    int dd = m_Dist[dx, dy];
                    if (dd == 0)
                    {
                        m_mapbuf[0][dy] = -1;
                        m_gapbufs[0][dy] = 0;
                    }
                    else
                    {
                        match = -1;
                        if (dy > 0)
                        {
                            // A failed link to the upper neighbour, including one to a pixel
                            // without distance, places a gap between the two rows instead.
                            if (m_Dist[dx, dy - 1] != 0 && Math.Abs(m_Dist[dx, dy - 1] - dd) < MaxJump)
                                match = m_mapbuf[0][dy - 1];
                            else
                                SetGap(m_Amp[dx, dy - 1], m_Amp[dx, dy], ref m_gapbufs[0][dy - 1], ref m_gapbufs[0][dy], m_sy);
                        }
                        if (dx > 0)
                        {
                            if (m_Dist[dx - 1, dy] != 0 && Math.Abs(m_Dist[dx - 1, dy] - dd) < MaxJump)
                            {
                                if (match >= 0)
                                    match = JoinMap(match, m_mapbuf[1][dy]);
                                else
                                    match = m_mapbuf[1][dy];
                            }
                            else
                                SetGap(m_Amp[dx - 1, dy], m_Amp[dx, dy], ref m_gapbufs[1][dy], ref m_gapbufs[0][dy], m_sx);
                        }
                        if (match < 0)
                            match = GetFreeMap();
                        m_mapbuf[0][dy] = match;
                        // The pixel's reference goes to its own label, but its weight goes to the
                        // root, because the label may be a child slot.
                        m_mapcount[match]++;
                        m_mw[GetMMap(match)] += m_Sin[dy];
                    }
                }
                if(dx>0)
                    ImproveGapLine(1, dx);
                // Writes out the oldest window column, x = dx − NLines + 1, and releases each of
                // its pixel references.
                if (dx >= NLines-1)
                {
                    // With steps 15 and 8, sdv = 7, so a gap distance of 15 maps to 2 and one of
                    // 255 is capped at 31.
                    sdv = Math.Max(m_sx, m_sy) / 2;
                    ix = dx - NLines + 1;
                    // с правой стороны карты 
                    for (iy = 0; iy < m_NY; iy++)
                    {
                        match = m_mapbuf[NLines - 1][iy];
                        if (match >= 0)
                        {
                            curmatch = MyMath.Round(m_mw[GetMMap(match)]);
                            m_res.AreaSize[ix * m_NY + iy] = (byte)Math.Min(curmatch, 255);
                            if (--m_mapcount[match] == 0)
                              ReturnMapToFree(match);
                            m_res.GapDist[ix * m_NY + iy] = (byte)Math.Min(m_gapbufs[NLines - 1][iy] / sdv, 31);
                        }
                    }
                }
                // Rotates the buffers by reference; the oldest arrays become column 0 and are
                // fully overwritten for the next column.
                int[] mtmp = m_mapbuf[NLines - 1];
                byte[] gaptmp = m_gapbufs[NLines - 1];
                for (ii = NLines - 1; ii > 0; ii--)
                {
                    m_mapbuf[ii] = m_mapbuf[ii - 1];
                    m_gapbufs[ii] = m_gapbufs[ii - 1];
                }
                m_mapbuf[0] = mtmp;
                m_gapbufs[0] = gaptmp;
            }
            ImproveGapLine(1, m_NX);
            // выход за границы для оставшихся линий
            int maxs = Math.Max(m_sx, m_sy);
            // Writes the columns still in the window, from x = NX − 1 backwards. When NX < NLines,
            // the main loop wrote no columns and this loop writes all of them. Reference counts
            // are not released here.
            for (int iii = 1; iii < NLines && iii <= m_NX; iii++)
            {
                ix = m_NX - iii;
                for (dy = 0; dy < m_NY; dy++)
                {
                    int d1 = m_mapbuf[iii][dy];
                    if (d1 >= 0)
                    {
                        curmatch = MyMath.Round(m_mw[GetMMap(d1)]);
                        m_res.AreaSize[ix * m_NY + dy] = (byte)Math.Min(curmatch, 255);
                        m_res.GapDist[ix * m_NY + dy] = (byte)Math.Min(2*m_gapbufs[iii][dy] / maxs, 31);
                    }
                }
            }
        }


        // дорисовывает нужные линии на *0-ю. где нужно
        private void ImproveGapLine(int p0, int a)
        {
            // Relaxes the gap distances of column p0 in the manner of a chamfer distance
            // transform. A forward pass takes the minimum with the row above plus m_sy and the
            // older column plus m_sx. A backward pass uses the row below plus m_sy and pushes
            // values plus m_sx into older columns until one is already no larger. The test p0 < a
            // checks that the older column exists.
            int i0, i1, g;
            for (i0 = 0; i0 < m_NY; i0++)
            {
                g = m_gapbufs[p0][i0];
                if (i0 > 0)
                    g = Math.Min(g, m_gapbufs[p0][i0 - 1] + m_sy);
                if (p0 < a)
                    g = Math.Min(g, m_gapbufs[p0 + 1][i0] + m_sx);
                m_gapbufs[p0][i0] = (byte)g;
            }
            for (i0 = m_NY - 1; i0 >= 0; i0--)
            {
                // The last row starts at 255. Larger sums are never stored, because a value is
                // written only when it is smaller than the stored byte.
                g = i0 == m_NY - 1 ? 255 : m_gapbufs[p0][i0 + 1] + m_sy;
                if (m_gapbufs[p0][i0] > g)
                    m_gapbufs[p0][i0] = (byte)g;
                else
                    g = m_gapbufs[p0][i0];
                for (i1 = p0 + 1; i1 < NLines && i1 <= a; i1++)
                {
                    g += m_sx;
                    if (m_gapbufs[i1][i0] <= g)
                        break;
                    m_gapbufs[i1][i0] = (byte)g;
                }
            }
        }

        /// <summary>
        /// Amp1 and Amp2 are not equal. Adjust distance bytes
        /// </summary>
        /// <param name="am1"></param>
        /// <param name="am2"></param>
        /// <param name="gap1"></param>
        /// <param name="gap2"></param>
        void SetGap(short am1, short am2, ref byte gap1, ref byte gap2, int step)
        {
            // The pixel with the lower amplitude becomes a gap at distance 0, and with equal
            // amplitudes the second one does. The other pixel keeps the smaller of its value and
            // half a step, (step + 1) / 2; for example, step 15 gives 8.
            if (am1 < am2)
            {
                gap1 = 0;
                gap2 = (byte)Math.Min(gap2, (step + 1) / 2);
            }
            else
            {
                gap2 = 0;
                gap1 = (byte)Math.Min(gap1, (step + 1) / 2);
            }
        }
        void InitMMap(int size)
        {
            m_mmap = new int[size];
            m_mapcount = new int[size];
            m_mw = new double[size];
            m_mfree = 0;
            // Chains every slot into the free list; for size 3 the table is [-3, -4, -1], meaning
            // 0 → 1 → 2 → end.
            for (int i = 1; i < size; i++)
                m_mmap[i - 1] = -i - 2;
            m_mmap[size - 1] = -1;
        }
        /// <summary>
        /// Take element from free list
        /// </summary>
        /// <returns></returns>
        int GetFreeMap()
        {
            if (m_mfree < 0)
            {
                int size = m_mmap.Length;
                int newsize = size * 3 / 2;
                Array.Resize(ref m_mmap, newsize);
                Array.Resize(ref m_mw, newsize);
                Array.Resize(ref m_mapcount, newsize);
                for (int i = size; i < newsize - 1; i++)
                    m_mmap[i] = -(i + 1) - 2;
                m_mmap[newsize - 1] = -1;
                m_mfree = size;
            }

            int res = m_mfree;
            m_mfree = m_mmap[res];
            if (m_mfree >= 0)
                throw new Exception("Allocated item in free list");
            m_mfree = -2 - m_mfree;
            m_mapcount[res] = 0;
            m_mw[res] = 0;
            m_mmap[res] = res;
            return res;
        }

        /// <summary>
        /// Return element to free list
        /// </summary>
        /// <param name="ar"></param>
        void ReturnMapToFree(int ar)
        {
            int i = m_mmap[ar];
            if (i != ar)
            {  // подсократим ссылки
                if (--m_mapcount[i] == 0)
                    ReturnMapToFree(i);
            }
            m_mmap[ar] = -2 - m_mfree;
            m_mfree = ar;
        }

        /// <summary>
        /// get element index
        /// </summary>
        /// <param name="ar"></param>
        /// <returns></returns>
        int GetMMap(int ar)
        {
            // Finds the root recursively, and SetMap repoints each visited slot straight at it
            // while moving the reference counts.
            int i = m_mmap[ar];
            if (i == ar)
                return ar;
            int j = GetMMap(i);
            SetMap(i, j);
            return j;
        }

        /// <summary>
        /// Make connection betw.two map layers
        /// </summary>
        /// <param name="ar"></param>
        /// <param name="ar1"></param>
        /// <returns></returns>
        int JoinMap(int ar, int ar1)
        {
            ar = GetMMap(ar);
            ar1 = GetMMap(ar1);
            // если есть смысл что-то делать...
            if (ar == ar1)
                return ar;
            // Places the second root under the first and moves its accumulated weight there, so
            // m_mw is meaningful only at roots.
            SetMap(ar1, ar);
            m_mw[ar] += m_mw[ar1];
            m_mw[ar1] = 0;
            return ar;
        }
        void SetMap(int idx, int newval)
        {
            int i = m_mmap[idx];
            if (i == newval)
                return;
            if (i != idx)
                if (--m_mapcount[i] == 0)
                    ReturnMapToFree(i);
            if (newval != idx)
                m_mapcount[newval]++;
            m_mmap[idx] = newval;
        }
    }
}

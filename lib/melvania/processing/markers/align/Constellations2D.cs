/*
 * Finds the integer 2D shift that best maps marker points onto base points, with marker X used as
 * is or negated, and the point pairs that support that shift. FindCorr sets the shared fields,
 * then AddPoints, GetBestShift, GetPairShifts and CollectBestPairs must run in that order. Pair
 * differences vote into a wrapping grid of coarse cells, and the heaviest cell gives a first
 * shift. A greedy one-to-one pairing with a trimmed mean then refines it. FindCorrespondence runs
 * both signs and keeps the lower Qual.
 */
using System;
using System.Linq;

namespace melvania.processing.markers.align
{
    public class Constellations2D
    {
        /// <summary>
        /// M cells of 2^SH = 33554432 units span all 2^32 int differences exactly once, so the grid
        /// wraps.
        /// </summary>
        const int M = 128, SH = 25;

        int m_NX, m_NY;
        /// <summary>
        /// Per cell, slot 0 is the vote weight sum and slots 1 and 2 are the weighted X and Y
        /// offsets from the cell origin; every FindCorr call rebuilds it.
        /// </summary>
        double[,,] m_stat;
        int[,] m_base, m_mrk;
        int m_sign, m_dx, m_dy;
        static public Constellations2DResult FindCorrespondence(int[,] _base, int[,] _mrk)
        {
            Constellations2D c = new Constellations2D();
            Constellations2DResult dc1 = c.FindCorr(_base, _mrk, false);
            Constellations2DResult dc2 = c.FindCorr(_base, _mrk, true);
            // On equal Qual the negated-X result wins, because the comparison is strict.
            return dc1.Qual < dc2.Qual ? dc1 : dc2;
        }

        Constellations2DResult FindCorr(int[,] _base, int[,] _mrk, bool qinv)
        {
            m_base = _base;
            m_mrk = _mrk;
            m_NX = _base.GetLength(0);
            m_NY = _mrk.GetLength(0);
            m_sign = qinv ? -1 : 1;
            m_stat = new double[M, M, 3];
            AddPoints();
            GetBestShift();
            SIID[] DD = GetPairShifts();
            return CollectBestPairs(DD);
        }

        void AddPoints()
        {            
            for (int bi = 0; bi < m_NX; bi++)
            {
                int xbi = m_base[bi,0], ybi = m_base[bi,1];
                // Weight by the sine of Y (the cosine of the elevation): zero only at the poles,
                // where X says nothing; X itself is what is shifted, so it cannot weigh a vote.
                double dd = Math.Abs(Math.Sin(ybi /  42722829.72352698));
                for (int mi = 0; mi < m_NY; mi++)
                {
                    int dx = m_mrk[mi, 0] * m_sign - xbi;
                    int dy = m_mrk[mi, 1] - ybi;
                    // The unsigned shift puts negative differences in high cells: dx = -1 gives
                    // 0xFFFFFFFF >> 25 = 127.
                    int ix = (int)((uint)dx >> SH);
                    int iy = (int)((uint)dy >> SH);

                    // Put the corecponding cell and its neighbours
                    for (int ii = 0; ii < 2; ii++)
                        for (int jj = 0; jj < 2; jj++)
                        {
                            // Each pair votes into a 2 by 2 block of cells, so a shift near a cell
                            // edge still gathers in one cell; % M wraps 127 + 1 to 0.
                            int k1 = (ix + ii) % M, k2 = (iy + jj) % M;
                            m_stat[k1, k2, 0] += dd;
                            // For k1 >= 64 the origin k1 << SH overflows to a negative value (127
                            // << 25 = -33554432), which matches signed dx: dx = -1 in cell 127
                            // gives offset 33554431.
                            m_stat[k1, k2, 1] += dd * (dx - (k1 << SH));
                            m_stat[k1, k2, 2] += dd * (dy - (k2 << SH));
                        }
                }
            }
        }

        void GetBestShift()
        {
            int i1 = 0, i2 = 0;
            double wmax = m_stat[0, 0, 0];
            for (int j1 = 0; j1 < M; j1++)
                for (int j2 = 0; j2 < M; j2++)
                {
                    double w1 = m_stat[j1, j2, 0];
                    if (w1 > wmax)
                    {
                        wmax = w1;
                        i1 = j1;
                        i2 = j2;
                    }
                }
            // The shift is the cell origin plus the weighted mean offset; on equal weights the
            // first cell scanned was kept.
            m_dx = (i1 << SH) + (int)(m_stat[i1, i2, 1] / wmax);
            m_dy = (i2 << SH) + (int)(m_stat[i1, i2, 2] / wmax);
        }

        SIID[] GetPairShifts()
        {
            // Holds the squared residual of every base-marker pair after the coarse shift, sorted
            // ascending for the greedy pass.
            SIID[] DD = new SIID[m_NX * m_NY];
            int k = 0;
            for (int bi = 0; bi < m_NX; bi++)
            {
                for (int mi = 0; mi < m_NY; mi++)
                {
                    // distance between cor pairs
                    double dx = m_mrk[mi, 0] * m_sign - m_base[bi,0] - m_dx;
                    double dy = m_mrk[mi, 1] - m_base[bi, 1] - m_dy;
                    DD[k].a = bi; DD[k].b = mi; DD[k].v = dx * dx + dy * dy;
                    k++;
                }
            }
            Array.Sort(DD, (a, b) => a.v.CompareTo(b.v));
            return DD;
        }

        Constellations2DResult CollectBestPairs(SIID[] arr)
        {
            var b1 = new bool[m_NX];
            var b2 = new bool[m_NY];
            int n_Pairs_tst = Math.Min(m_NX,m_NY);
            
            int k1 = 0, k2 = 0;
            // A pair is accepted only if neither point is used yet and is compacted to the front
            // (k1 never passes k2), until min(NX, NY) pairs are taken.
            while (k1 < n_Pairs_tst)
            {
                if (!b1[arr[k2].a] && !b2[arr[k2].b])
                {
                    arr[k1] = arr[k2];
                    b1[arr[k1].a] = true;
                    b2[arr[k1].b] = true;
                    k1++;
                }
                k2++;
            }
            // At least the first sixth is kept, then kept pairs extend while the residual stays
            // below twice the one at index n/6 or is zero; with 12 pairs the bound is 2 *
            // arr[2].v.
            k1 = n_Pairs_tst / 6;
            double tv = 2 * arr[k1].v;
            while (k1 < n_Pairs_tst)
            {
                if (arr[k1].v >= tv && arr[k1].v > 0)
                    break;
                k1++;
            }
            var pr = new int[k1, 2];
            double sx = 0, sy = 0;
            for (int i1 = 0; i1 < k1; i1++)
            {
                int bi = arr[i1].a;
                int mi = arr[i1].b;
                pr[i1, 0] = bi; pr[i1, 1] = mi;
                sx += m_mrk[mi, 0] * m_sign - m_base[bi, 0] - m_dx;
                sy += m_mrk[mi, 1] - m_base[bi, 1] - m_dy;
            }

            // Lower Qual means a smaller residual at the one-sixth index.
            return new Constellations2DResult()
            {
                NPairs = k1,
                Pairs = pr,
                DX = m_dx + (int)(sx / k1),
                DY = m_dy + (int)(sy / k1),
                QInv = m_sign < 0,
                Qual = Math.Sqrt(tv) / 207.1261234567901,
            };
        }
    }

    /// <summary>
    /// Pairs rows are [base index, marker index]; QInv means marker X was negated.
    /// </summary>
    public class Constellations2DResult
    {
        public int DX, DY;
        public bool QInv;
        public int NPairs;
        public int[,] Pairs;
        public double Qual;
    }
}

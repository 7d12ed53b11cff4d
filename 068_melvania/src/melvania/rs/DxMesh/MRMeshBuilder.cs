/*
 * Builds a triangle mesh from a height grid whose usable points are set in VMask. MakeFace
 * classifies each grid cell as empty, one of four triangles or a full quad, drops small
 * unconnected patches, merges uniform quad areas into larger square blocks and marks which points
 * become vertices. CalcPart numbers those vertices inside a window, emits faces from the largest
 * blocks down, and fills Pts, Fcs, VMap and border normals. BuildMesh uses one window for the
 * whole grid; BuildSepMesh tiles the grid and passes each tile to SepMeshSaver. CheckEdge is
 * called without a null test, while a null CheckFunc accepts every block.
 */
using System;
using System.Linq;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.DxExport;
using norlania.lib.med;
using melvania.lib.Gen;

namespace melvania.rs.DxMesh
{
    public class MRMeshBuilder : IMeshBuilder
    {
        public BitMask VMask;
        public MemI Z;
        public MemS Amp;
        public GridRect GR;
        public Matr CT;
        public melvania.lib.Interfaces.IProjPoint IPP;
        /// <summary>
        /// RemoveSmall deletes patches of at most this many connected cells; 1 or less skips the
        /// filter.
        /// </summary>
        public int Small { get { return m_minsize; } set { m_minsize = value; } }

        public MRCheckFace CheckFunc, CheckEdge;

        int m_minsize = 10;
        /// <summary>
        /// Highest face code and its block size after merging, 5 and 1 when nothing merges;
        /// MakeFace writes them and CalcPart starts from them.
        /// </summary>
        int FCMax = 2, FSMax = 1;

        /// <summary>
        /// VertMask marks grid points that become vertices; BrkFaceMask marks origins of merged
        /// blocks that touch lower-coded cells and are fanned around a centre vertex.
        /// </summary>
        BitMask VertMask, BrkFaceMask;
        int m_cf;
        int m_maxdep;
        int NX, NY;
        BitMask BigMask;
        /// <summary>
        /// One code per cell, (NX-1) by (NY-1): 0 empty, 1 to 4 a triangle missing one corner, 5 a
        /// full quad, 6 or more every cell of a merged block of that level.
        /// </summary>
        MemB Faces;

        public int NV, NF, NN;
        public MemIF Fcs;
        public MemFPT Pts;
        public MemI Norms;
        public MemI VMap;
        /// <summary>
        /// Window-local point to vertex id, -1 where there is none.
        /// </summary>
        MemI VertMap;

        public MRMeshBuilder() { }

        /// <summary>
        /// True only when both cells are non-empty and both cover the whole shared edge; dir is the
        /// neighbour side: 0 for i+1, 1 for j+1, 2 for i-1, 3 for j-1. For dir 0, triangles 1 and 3
        /// lack a corner on this cell's i+1 side, and triangles 2 and 4 lack one on the neighbour's
        /// near side.
        /// </summary>
        bool IsConnected(int qthis, int qnext, int dir)
        {
            if (qthis == 0 || qnext == 0) return false;

            switch (dir)
            {
                case 0: if (qthis == 1 || qthis == 3 || qnext == 2 || qnext == 4) return false;
                    break;

                case 1: if (qthis == 1 || qthis == 2 || qnext == 3 || qnext == 4) return false;
                    break;

                case 2: if (qthis == 2 || qthis == 4 || qnext == 1 || qnext == 3) return false;
                    break;

                case 3: if (qthis == 3 || qthis == 4 || qnext == 1 || qnext == 2) return false;
                    break;

                default: return false;
            }
            return true;
        }
        /// <summary>
        /// Clears each connected patch of at most m_minsize cells and returns the triangles
        /// removed. mask holds cells known to be in a large enough patch, so a cell linked to a
        /// marked neighbour is kept at once; otherwise a bounded flood fill grows from it. Example,
        /// m_minsize = 10: an isolated 10-cell patch fills arr and is cleared, while an 11-cell
        /// patch meets an eleventh linked cell with arr full and is kept.
        /// </summary>
        int RemoveSmall()
        {
            int nx1 = NX - 1, ny1 = NY - 1;
            int[] arr = new int[m_minsize];
            BitMask mask = new BitMask(nx1, ny1);
            BitMask fmask = new BitMask(nx1, ny1);
            int nr = 0;
            for (int i = 0; i < nx1; i++)
                for (int j = 0; j < ny1; j++)
                {
                    int q = Faces[i, j];
                    if (Faces[i, j] != 0 && !mask[i, j])
                    {
                        bool ok = false;
                        if (i > 0 && mask[i - 1, j] && IsConnected(q, Faces[i - 1, j], 2)) ok = true;
                        else if (j > 0 && mask[i, j-1] && IsConnected(q, Faces[i, j-1], 3)) ok = true;
                        else if (i < nx1-1 && mask[i + 1, j] && IsConnected(q, Faces[i + 1, j], 0)) ok = true;
                        else if (j < ny1-1 && mask[i, j + 1] && IsConnected(q, Faces[i, j + 1], 1)) ok = true;

                        if (ok) mask.SetBit(i, j);
                        else
                        {
                            // Cells sit in arr as i * ny1 + j; fmask stops a cell from being
                            // queued twice in one flood.
                            int k = i * ny1 + j;
                            arr[0] = k;
                            fmask.SetBit(i, j);
                            int l = 1;
                            ok = false;
                            for (int kk = 0; kk < l; kk++)
                            {
                                int kn = arr[kk];
                                int ii = kn / ny1;
                                int jj = kn % ny1;
                                int qq = Faces[ii, jj];
                                // An already accepted linked neighbour, or any further linked cell
                                // once arr is full, proves the patch large enough.
                                if (ii > 0 && !fmask[ii - 1, jj] && IsConnected(qq, Faces[ii - 1, jj], 2))
                                    if (mask[ii - 1, jj] || l == m_minsize) ok = true;
                                    else { fmask.SetBit(ii - 1, jj); arr[l++] = kn - ny1; }

                                if (ii < nx1-1 && !fmask[ii + 1, jj] && IsConnected(qq, Faces[ii + 1, jj], 0))
                                    if (mask[ii + 1, jj] || l == m_minsize) ok = true;
                                    else { fmask.SetBit(ii + 1, jj); arr[l++] = kn + ny1; }

                                if (jj > 0 && !fmask[ii, jj - 1] && IsConnected(qq, Faces[ii, jj - 1], 3))
                                    if (mask[ii, jj - 1] || l == m_minsize) ok = true;
                                    else { fmask.SetBit(ii, jj - 1); arr[l++] = kn - 1; }

                                if (jj < ny1-1 && !fmask[ii, jj + 1] && IsConnected(qq, Faces[ii, jj + 1], 1))
                                    if (mask[ii, jj + 1] || l == m_minsize) ok = true;
                                    else { fmask.SetBit(ii, jj + 1); arr[l++] = kn + 1; }

                                if (ok) break;
                            }

                            // Accepted cells join mask, rejected ones are emptied, and fmask is
                            // cleared for the next flood.
                            for (int kk = 0; kk < l; kk++)
                            {
                                int k1 = arr[kk];
                                int i1 = k1 / ny1;
                                int j1 = k1 % ny1;
                                if (ok) mask.SetBit(i1, j1);
                                else { nr += (Faces[i1, j1] + 3) / 4; Faces[i1, j1] = 0; }
                                fmask.ClearBit(i1, j1);
                            }
                        }
                    }
                }
            return nr;
        }
        /// <summary>
        /// Steps +x, +y, -x, -y; the fifth row repeats the first so GetNorm closes the loop.
        /// </summary>
        static readonly int[,] dirs = { { 1, 0 }, { 0, 1 }, { -1, 0 }, { 0, -1 }, { 1, 0 } };

        /// <summary>
        /// Point (2i, 2j) copies VMask[i, j]; the odd position between two valid points along x or
        /// y is set when CheckEdge accepts that edge. Diagonal positions stay clear.
        /// </summary>
        void MakeBigMask()
        {
            BigMask = new BitMask(2 * NX, 2 * NY);
            for (int i = 0; i < NX; i++)
                for (int j = 0; j < NY; j++)
                {
                    bool b = VMask[i, j];
                    BigMask[2 * i, 2 * j] = b;
                    if (!b) continue;
                    if (i > 0 && VMask[i - 1, j] && CheckEdge(i - 1, j, i, j)) BigMask.SetBit(2 * i - 1, 2 * j);
                    if (j > 0 && VMask[i, j - 1] && CheckEdge(i, j - 1, i, j)) BigMask.SetBit(2 * i, 2 * j - 1);
                }
        }
        void MakeFace()
        {
            MakeBigMask();
            Faces = new MemB(NX - 1, NY - 1);
            int nf = 0;
            for (int i = 1; i < NX; i++)
                for (int j = 1; j < NY; j++)
                {
                    // Bits of k are the triangles of cell (i-1, j-1): 1 omits corner (i, j), 2
                    // omits (i-1, j), 4 omits (i, j-1), 8 omits (i-1, j-1). A missing point keeps
                    // only the triangle without it, and a missing edge keeps the two triangles
                    // lacking one of its ends. These masks can only leave 0, 1, 2, 3, 4, 5, 8, 10,
                    // 12 or 15.
                    int k = 15;
                    if (!BigMask[2 * i - 2, 2 * j - 2]) k &= 8;
                    if (!BigMask[2 * i - 2, 2 * j - 1]) k &= (2 | 8);
                    if (!BigMask[2 * i - 2, 2 * j]) k &= 2;
                    if (!BigMask[2 * i - 1, 2 * j - 2]) k &= (4 | 8);
                    if (!BigMask[2 * i - 1, 2 * j]) k &= (1 | 2);
                    if (!BigMask[2 * i, 2 * j - 2]) k &= 4;
                    if (!BigMask[2 * i, 2 * j - 1]) k &= (1 | 4);
                    if (!BigMask[2 * i, 2 * j]) k &= 1;
                    bool f = false;
                    switch (k)
                    {
                        // Where two triangles fit, f picks the one holding the diagonal with the
                        // smaller height difference: codes 2 and 3 hold (i-1, j-1)-(i, j), codes 1
                        // and 4 the other diagonal.
                        case 3: case 10: case 12: case 5:
                            {
                                double d0 = Math.Abs(Z[i - 1, j - 1] - Z[i, j]),
                                    d1 = Math.Abs(Z[i - 1, j] - Z[i, j - 1]);
                                f = d0 < d1;
                            }
                            break;
                    }
                    int qf = 0;
                    switch (k)
                    {
                        case 0: qf = 0; break;
                        case 1: qf = 1; break;
                        case 2: qf = 2; break;
                        case 3: qf = f ? 2 : 1; break;
                        case 4: qf = 3; break;
                        case 5: qf = f ? 3 : 1; break;

                        case 8: qf = 4; break;
                        case 10: qf = f ? 2 : 4; break;
                        case 12: qf = f ? 3 : 4; break;
                        case 15: qf = 5; break;
                    }
                    Faces[i - 1, j - 1] = (byte)qf;
                    // Same triangle count formula as in RemoveSmall.
                    nf = nf + (qf + 3) / 4;
                }
            BigMask = null;

            LogWin.Default.Log.WriteLine("Initial number of faces: {0}", nf);
            if (m_minsize > 1)
            {
                int k = RemoveSmall();
                LogWin.Default.Log.WriteLine("Filtered out: {0}", k);
                nf -= k;
            }

            // Each round, an aligned mf by mf square whose sub-blocks all have code lev becomes
            // one block of code lev + 1. Example, m_cf = 2: 2x2 quads become code 6, then 4x4
            // areas of code-6 blocks become code 7. Rounds end after m_maxdep or when none merges.
            int lev = 5;
            int fsize = 1;
            if (m_cf > 1)
                for (int qq = 0; qq < m_maxdep; qq++)
                {
                    int mf = fsize * m_cf; int lnr = 0;
                    for (int i = 0; i < NX - mf; i += mf)
                        for (int j = 0; j < NY - mf; j += mf)
                        {
                            for (int k = 0; k < mf; k += fsize)
                                for (int l = 0; l < mf; l += fsize)
                                    if (Faces[i + k, j + l] != lev) goto next;

                            // Any cell just outside a side with a code below lev blocks the merge,
                            // so a new block only borders cells at its input level or higher.
                            for (int k = 0; k < mf; k += fsize)
                                if ((i > 0 && Math.Max(Faces[i - fsize, j + k], 2) < lev) ||
                                    (j > 0 && Math.Max(Faces[i + k, j - fsize], 2) < lev) ||
                                    (i < NX - mf - 1 && Math.Max(Faces[i + mf, j + k], 2) < lev) ||
                                    (j < NY - mf - 1 && Math.Max(Faces[i + k, j + mf], 2) < lev)) goto next;

                            if (CheckFunc == null || CheckFunc(i, j, mf, fsize))
                            {
                                for (int k = 0; k < mf; k++)
                                    for (int l = 0; l < mf; l++) Faces[i + k, j + l] = (byte)(lev + 1);
                                lnr++;
                            }
                        next:;
                        }

                    if (lnr == 0) break;
                    lev++; fsize = mf;
                }

            FCMax = lev; FSMax = fsize;

            VertMask = new BitMask(NX, NY);
            BrkFaceMask = new BitMask(NX, NY);

            // From the top level down, each block of the current level marks its four corners. A
            // merged block whose first row or column touches a lower-coded cell is flagged in
            // BrkFaceMask. fsize reaches 0 after the 1x1 level.
            while (fsize > 0)
            {
                for (int i = 0; i < NX - fsize; i += fsize)
                    for (int j = 0; j < NY - fsize; j += fsize)
                        if (Faces[i, j] == lev)
                        {
                            VertMask[i, j] = true; VertMask[i, j + fsize] = true;
                            VertMask[i + fsize, j] = true; VertMask[i + fsize, j + fsize] = true;
                            if (lev > 5)
                            {
                                bool b = false;
                                if (i > 0 && Faces[i - 1, j] < lev) b = true;
                                if (i < NX - fsize - 1 && Faces[i + fsize, j] < lev) b = true;
                                if (j > 0 && Faces[i, j - 1] < lev) b = true;
                                if (j < NY - fsize - 1 && Faces[i, j + fsize] < lev) b = true;
                                if (b) BrkFaceMask[i, j] = true;
                            }
                        }

                fsize /= m_cf; lev--; if (m_cf <= 1) break;
            }
            for (int i = 0; i < NX - 1; i++)
                for (int j = 0; j < NY - 1; j++)
                {
                    byte q = Faces[i, j];
                    if (q <= 0 || q >= 5) continue;
                    if (q != 4) VertMask[i, j] = true;
                    if (q != 2) VertMask[i, j + 1] = true;
                    if (q != 3) VertMask[i + 1, j] = true;
                    if (q != 1) VertMask[i + 1, j + 1] = true;
                }
        }

        /// <summary>
        /// Steps from (i, j) by (di, dj) to the first vertex point (any point when vm is false) and
        /// projects it; returns false on leaving the grid or meeting a point not set in VMask.
        /// </summary>
        public bool GetFPT(int i, int j, int di, int dj, bool vm, out FPoint res)
        {
            res = new FPoint();
            do
            {
                i += di; j += dj;
                if (i < 0 || i >= NX || j < 0 || j >= NY || !VMask[i, j]) return false;
            } while (vm && !VertMask[i, j]);
            res.FromUVZ(Z, GR, i, j, CT, IPP);
            return true;
        }
        /// <summary>
        /// Sums (p1 - p0) x (p2 - p0) over each pair of consecutive directions, skipping pairs with
        /// a missing side; the result is not normalised. useVM needs VertMask to exist.
        /// </summary>
        public void GetNorm(int i, int j, bool useVM, out double x, out double y, out double z)
        {
            FPoint p0 = new FPoint();
            p0.FromUVZ(Z, GR, i, j, CT, IPP);
            x = y = z = 0;
            FPoint p1;
            bool f = GetFPT(i, j, dirs[0, 0], dirs[0, 1], useVM, out p1);
            for (int m = 1; m < 5; m++)
            {
                FPoint p2;
                bool f1 = GetFPT(i, j, dirs[m, 0], dirs[m, 1], useVM, out p2);
                if (f && f1)
                {
                    double dx1 = p1.X - p0.X, dy1 = p1.Y - p0.Y, dz1 = p1.Z - p0.Z;
                    double dx2 = p2.X - p0.X, dy2 = p2.Y - p0.Y, dz2 = p2.Z - p0.Z;
                    x += dy1 * dz2 - dz1 * dy2;
                    y += dz1 * dx2 - dx1 * dz2;
                    z += dx1 * dy2 - dy1 * dx2;
                }
                f = f1;
                p1 = p2;
            }
        }
        public ConstructInfo MeshInfoHandler()
        {
            return new ConstructInfo(CI);
        }
        /// <summary>
        /// Close only drops this builder's fields, so the arrays handed out stay with the caller.
        /// </summary>
        public void CI(out MemFPT fp, out MemIF F, out MemI vm)
        {
            fp = Pts;
            F = Fcs;
            vm = VMap;
            Close();
        }

        public void BuildMesh(int cf, int maxdep)
        {
            m_cf = cf;
            m_maxdep = maxdep;

            if (VMask == null) return;
            NX = VMask.NX; NY = VMask.NY;

            MakeFace();

            VertMap = new MemI(NX, NY);

            CalcPart(0, NX, 0, NY);
        }

        /// <summary>
        /// Builds the mesh for the window at (x0, y0), clipped to the grid. Faces is read at global
        /// coordinates and VertMap at window coordinates, so VertMap needs at least nx by ny
        /// entries. Vertices are numbered with i as the outer loop, faces are emitted from the top
        /// level down, then Pts, VMap and border normals are filled.
        /// </summary>
        public void CalcPart(int x0, int nx, int y0, int ny)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();

            int FC = FCMax;
            int FS = FSMax;

            nx = Math.Min(nx, NX - x0);
            ny = Math.Min(ny, NY - y0);

            int nbr = 0, lv0 = 0, lv = 0;
            for (int i = 0; i < nx; i++)
                for (int j = 0; j < ny; j++)
                {
                    bool k = VertMask[i + x0, j + y0];
                    if (k)
                    {
                        VertMap[i, j] = lv++;
                        if (i == 0 || i == nx - 1 || j == 0 || j == ny - 1) lv0++;
                    }
                    else VertMap[i, j] = -1;
                    if (i < nx - 1 && j < ny - 1 && BrkFaceMask[i + x0, j + y0]) nbr++;
                }
            // Face capacity is 2 * (vertices + broken blocks); any write past it jumps to bad and
            // throws.
            int nf = 2 * (lv + nbr);
            int lv1 = lv;

            Fcs = new MemIF(nf);
            int nff = 0;

            FC = FCMax; FS = FSMax;

            IntFace fc = new IntFace();
            while (FS > 0)
            {
                int lev = 0, nv = 0;
                for (int i = 0; i < nx - FS; i += FS)
                    for (int j = 0; j < ny - FS; j += FS)
                    {
                        int q = Faces[i + x0, j + y0];
                        // A block origin is handled when its code equals the current level, and in
                        // the level-5 pass also when it holds one triangle.
                        if (q != FC && (q <= 0 || q >= 5 || FC != 5)) continue;

                        if (BrkFaceMask[i + x0, j + y0])
                        {
                            nv++;
                            // The centre lies inside the block, so it has no vertex yet and takes
                            // the next free id.
                            int mc = VertMap[i + FS / 2, j + FS / 2] = lv++;
                            int m0 = mc;
                            int m = VertMap[i, j];
                            // Walks the border from (i, j) to (i, j + FS), (i + FS, j + FS), (i +
                            // FS, j) and back, skipping points without a vertex and fanning each
                            // consecutive pair with the centre. Example, FS = 2 with every border
                            // point present: eight triangles.
                            for (int k = 1; k <= FS; k++)
                            {
                                int mm = VertMap[i, j + k];
                                if (mm < 0) continue;
                                if (nff == nf) goto bad;
                                fc.Set(m0, m, mm);
                                Fcs[nff++] = fc;
                                m = mm;
                            }
                            for (int k = 1; k <= FS; k++)
                            {
                                int mm = VertMap[i + k, j + FS];
                                if (mm < 0) continue;
                                if (nff == nf) goto bad;
                                fc.Set(m0, m, mm);
                                Fcs[nff++] = fc;
                                m = mm;
                            }
                            int k1 = FS;
                            while (--k1 >= 0)
                            {
                                int mm = VertMap[i + FS, j + k1];
                                if (mm < 0) continue;
                                if (nff == nf) goto bad;
                                fc.Set(m0, m, mm);
                                Fcs[nff++] = fc;
                                m = mm;
                            }
                            k1 = FS;
                            while (--k1 >= 0)
                            {
                                int mm = VertMap[i + k1, j];
                                if (mm < 0) continue;
                                if (nff == nf) goto bad;
                                fc.Set(m0, m, mm);
                                Fcs[nff++] = fc;
                                m = mm;
                            }
                            continue;
                        }

                        int m1 = VertMap[i, j];
                        int m2 = VertMap[i, j + FS];
                        int m3 = VertMap[i + FS, j + FS];
                        int m4 = VertMap[i + FS, j];
                        // Quads and unbroken blocks split along the diagonal with the smaller
                        // height difference: m1-m3 if dz1 < dz2, else m2-m4.
                        if (q >= 5)
                        {
                            if (nff > nf - 2) goto bad;
                            lev++;
                            double dz1 = Math.Abs(Z[i + x0, j + y0] - Z[i + FS + x0, j + FS + y0]), dz2 = Math.Abs(Z[i + FS + x0, j + y0] - Z[i + x0, j + FS + y0]);
                            if (dz1 < dz2)
                            {
                                fc.Set(m1, m2, m3); Fcs[nff++] = fc;
                                fc.Set(m3, m4, m1); Fcs[nff++] = fc;
                            }
                            else
                            {
                                fc.Set(m1, m2, m4); Fcs[nff++] = fc;
                                fc.Set(m3, m4, m2); Fcs[nff++] = fc;
                            }
                        }
                        else if (q > 0)
                        {
                            if (nff == nf) goto bad;
                            nv++;
                            switch (q)
                            {
                                case 1: fc.Set(m1, m2, m4); break;
                                case 2: fc.Set(m1, m3, m4); break;
                                case 3: fc.Set(m1, m2, m3); break;
                                case 4: fc.Set(m2, m3, m4); break;
                            }
                            Fcs[nff++] = fc;
                        }
                    }
                LogWin.Default.Log.WriteLine("{0}[{3},{4}]: R={1}, S={2}; ", FS, lev, nv, x0, y0);
                FS /= m_cf;
                FC--;
                if (m_cf <= 1) break;
            }
            LogWin.Default.Log.WriteLine("");

            goto ok;
        bad:
            LogWin.Default.Log.WriteLine("Error!!! nf={0}, lv0={1}, nbr={2}, lv={3}",
                nf, lv1, nbr, lv);
            LogWin.Default.Log.Flush();
            throw new Exception("Memory overflow in MakeMesh");
        ok:
            NF = nff; NV = lv;
            LogWin.Default.Log.WriteLine("Result: {0} Faces", NF);
            LogWin.Default.Log.Flush();
            Pts = new MemFPT(lv);
            VMap = new MemI(lv);

            for (int i = 0; i < nx; i++)
                for (int j = 0; j < ny; j++)
                {
                    int k = VertMap[i, j];
                    if (k >= 0)
                    {
                        FPoint fp = new FPoint();
                        fp.FromUVZ(Z, GR, i + x0, j + y0, CT, IPP);
                        Pts[k] = fp;
                        // Global grid index; e.g. NX = 100, point (3, 2) gives 2 * 100 + 3 = 203.
                        VMap[k] = (j + y0) * NX + i + x0;
                    }
                }

            // Normals go only to window-border vertices, as (vertex id, packed normal) pairs,
            // hence 2 * lv0 slots.
            Norms = new MemI(2 * lv0);
            int nm = 0;
            for (int i = 0; i < nx; i++)
            {
                // The first and last i visit every j; elsewhere the step ny - 1 visits only j = 0
                // and j = ny - 1, and Max keeps it at least 1 when ny is 1.
                int j1 = (i == 0 || i == nx - 1) ? 1 : Math.Max(ny - 1, 1);
                for (int j = 0; j < ny; j += j1)
                {
                    int m = VertMap[i, j];
                    if (m >= 0)
                    {
                        double x, y, z;
                        GetNorm(i + x0, j + y0, true, out x, out y, out z);
                        Norms[2 * nm] = m;
                        Norms[2 * nm + 1] = NormalItem.CvtNormal(x, y, z);
                        nm++;
                    }
                }
            }

            if (nm > lv0) 
            {
                LogWin.Default.Log.WriteLine("Error!!! LP={0},NN={1}", lv0, nm);
                LogWin.Default.Log.Flush();
                throw new Exception("Memory overflow in MakeMesh");
            }
            NN = nm;
        }

        /// <summary>
        /// Saves a normal map, then meshes square tiles w + 1 points wide, so neighbouring tiles
        /// share their edge row and column.
        /// </summary>
        public void BuildSepMesh(int cf, int maxdep, int maxsize, string fn)
        {
            m_cf = cf;
            m_maxdep = maxdep;

            if (VMask == null) return;
            NX = VMask.NX; NY = VMask.NY;
            // Runs before MakeFace, so the normals ignore VertMask.
            SaveNormals(fn + ".nrm");
            MakeFace();
            SepMeshSaver msv = new SepMeshSaver(fn);
            // w rounds maxsize down to a multiple of cf^maxdep so tile origins lie on block
            // boundaries. Example: cf = 2, maxdep = 3 gives n = 8; maxsize = 100 gives w = 96.
            int n = (int)Math.Pow(cf, maxdep);
            int w = maxsize - maxsize % n;
            VertMap = new MemI(w + 1, w + 1);
            // E.g. NX = 200, w = 96: three tiles at 0, 96 and 192, the last 8 points wide.
            int nxx = (NX - 1) / w + 1, nyy = (NY - 1) / w + 1;
            for (int i = 0; i < nxx; i++)
                for (int j = 0; j < nyy; j++)
                {
                    int xx = i * w, yy = j * w;
                    int wx1 = Math.Min(NX - xx, w + 1);
                    int wy1 = Math.Min(NY - yy, w + 1);
                    CalcPart(xx, wx1, yy, wy1);
                    int[] ext = new int[8];
                    // ext[0..3] hold the tile's x and y range as grid fractions times 2^30;
                    // ext[4..7] hold the same range in grid coordinates as 16.16 fixed point.
                    ext[0] = (int)((double)(i * w) / (double)(NX - 1) * (65536 * 16384));
                    ext[1] = (int)((double)(i * w + wx1 - 1) / (double)(NX - 1) * (65536 * 16384));
                    ext[2] = (int)((double)(j * w) / (double)(NY - 1) * (65536 * 16384));
                    ext[3] = (int)((double)(j * w + wy1 - 1) / (double)(NY - 1) * (65536 * 16384));
                    double r1 = GR.XGrid.IToD(xx), r2 = GR.XGrid.IToD(xx + wx1 - 1),
                        v1 = GR.YGrid.IToD(yy), v2 = GR.YGrid.IToD(yy + wy1 - 1);
                    ext[4] = (int)(r1 * 65536);
                    ext[5] = (int)(r2 * 65536);
                    ext[6] = (int)(v1 * 65536);
                    ext[7] = (int)(v2 * 65536);
                    int ntx = msv.AddTexturePart(4739155, 0, ext, 8);
                    msv.AddMeshPart(NV, Pts, NF, Fcs, ntx, NN, Norms);
                }
            msv.Close();
        }
        /// <summary>
        /// One pixel per grid point: the colour of its normal over all valid neighbours, or mid
        /// grey where VMask is false.
        /// </summary>
        public void SaveNormals(string fn)
        {
            using (System.Drawing.Bitmap bm = new System.Drawing.Bitmap(NX, NY,
                System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                for (int i = 0; i < NY; i++)
                    for (int j = 0; j < NX; j++)
                    {
                        var cc = System.Drawing.Color.FromArgb(128, 128, 128);
                        if (VMask[j, i])
                        {
                            double x, y, z;
                            GetNorm(j, i, false, out x, out y, out z);
                            cc = NormalItem.Normal2Color(x, y, z);
                        }
                        // Rows are flipped so grid row 0 lands at the bottom of the image.
                        bm.SetPixel(j, NY - 1 - i,
                            cc);
                    }
                bm.Save(fn, System.Drawing.Imaging.ImageFormat.Bmp);
            }
        }
        /// <summary>
        /// Drops every array and forces a collection; another build needs VMask and Z set again.
        /// </summary>
        public void Close()
        {
            VMask = null; Z = null; Amp = null;
            VertMask = BrkFaceMask = BigMask = null;
            Faces = null; Fcs=null; Pts=null; Norms = null; VMap = null;
            VertMap = null;

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}

/*
 * Builds a point octree in two static node pools shared by every OctTree, then packs it into a
 * word buffer split into detail levels. AddPoint descends through GetSubCube cells, and each cube
 * keeps one point of its own, so every node carries a point. PackBits counts nodes per level and
 * sizes each level's region. It then streams points through one SmartPackOctree per level and
 * compacts the regions. InitArrays must run before any tree is built.
 */
using System;

using norlania.lib.math;
using norlania.lib.math.geom;

namespace pts2pld
{
    public class OctTree
    {
        // <=1<<30 for ver5 no limit for ver 6
        const int PT_LIM = (1 << 30);       // elements of Area.Tree

        private static int LPTS;         // длина массива вершин (октантов)
        private static int LCUBS;        // длина массива кубов октантов
        /// <summary>
        /// A Points row holds x, y, z and amplitude. A Cubes row holds eight child references in
        /// columns 0-7 and the cube's own point in columns 8-11. Free rows of either pool chain
        /// through column 0.
        /// </summary>
        private static int[,] Points;    // массив октантов
        private static int[,] Cubes;     // массив кубов октантов
        
        private static int FPt;          // номер первой свободной вершины в массиве
        private static int FCub;         // номер первого свободного куба в массиве

        public static int NPoints, NCubes;   // текущее число занятых вершин и кубов


        // Initialization of arrays
        public static void InitArrays(int npt, int ncb)
        {
            // Rebuilds both pools with free lists 0, 1, ..., -1, which drops every node of any
            // existing tree. npt and ncb must be at least 1 because the last row is indexed
            // directly.
            Points = new int[npt, 4];
            LPTS = npt;

            Cubes = new int[ncb, 12];
            LCUBS = ncb;

            FPt = 0;
            FCub = 0;

            for (int i = 0; i < npt - 1; i++)
                Points[i, 0] = i + 1;
            Points[npt - 1, 0] = -1;

            for (int i = 0; i < ncb - 1; i++)
                Cubes[i, 0] = i + 1;
            Cubes[ncb - 1, 0] = -1;

            NPoints = NCubes = 0;
        }

        // Destroy arrays
        public static void FreeArrays()
        {
            Points = null;
            Cubes = null;
        }

        // Construct

        // Выделить новый октант и вернуть его номер
        static int NewPoint()
        {
            // Pops the head of the free list, where -1 means the pool is full.
            int res = FPt;
            if (res < 0) throw new Exception("No space in OctTree.Points");
            NPoints++;
            FPt = Points[res, 0];
            return res;
        }

        // Выделить новый октант и вернуть его номер
        static int NewPoint(ref IntPt P)
        {
            int res = NewPoint();
            Points[res, 0] = P.X;
            Points[res, 1] = P.Y;
            Points[res, 2] = P.Z;
            Points[res, 3] = P.A;
            return res;
        }

        // Выделить новый куб октантов и вернуть его номер
        static int NewCube()
        {
            int res = FCub;
            if (res < 0) throw new Exception("No space in OctTree.Cubes");
            NCubes++;
            FCub = Cubes[res, 0];
            return res;
        }

        // Выделить новый куб октантов и вернуть его номер
        static int NewCube(ref IntPt P)
        {
            int res = NewCube();
            for (int i = 0; i < 8; i++)
                Cubes[res, i] = -1;
            Cubes[res, 8] = P.X;
            Cubes[res, 9] = P.Y;
            Cubes[res, 10] = P.Z;
            Cubes[res, 11] = P.A;
            return res;
        }

        // Destroy

        // Освободить октант
        static void FreePoint(int n)
        {
            // Pushes the row back onto the head of the free list, so the next allocation reuses
            // it.
            Points[n, 0] = FPt;
            FPt = n;
            NPoints--;
        }

        // Освободить куб октантов
        static void FreeCube(int n)
        {
            Cubes[n, 0] = FCub;
            FCub = n;
            NCubes--;
        }

        // Удаление дерева
        private static void _free(int k)
        {
            // A reference is -1 for empty, below PT_LIM for a Points row, or a Cubes row plus
            // PT_LIM. A cube's own point lives in its row, so only its children need freeing.
            if (k < 0) return;
            if (k < PT_LIM) { FreePoint(k); return; }

            k -= PT_LIM;
            for (int i = 0; i < 8; i++) _free(Cubes[k, i]);

            FreeCube(k);
        }

        private int PStart = -1;
        private int Scale;                  // m
        private int Size;                   // 2^m, множитель для сплющивания
        
        #region Состав упакованного октанта
        private static int SumBit;                        // бит в амплитуде (сумме)
        private static int PrioBit;                       // бит в бинарной инверсии приоритета
        // Левые          32-m*3-SumBit-1     для не единичного uMap
        //          и     32-m*3-SumBit-2     для   единичного uMap
        // Правые         SumBit
        // битов составляют карты октантов
        
        // Левый    m бит координаты x
        // Средний  m бит координаты y
        // Правый   m бит координаты z

        // Левый    SumBit   бит амплитуды
        // Правый   PrioBit       бит приоритета
        #endregion

        public OctTree(int scale, int ampbit, int priobit)
        {
            this.Scale = scale;
            this.Size = 1 << this.Scale; // 2^m - размер области расположения точек
            // SumBit is the total of amplitude and priority bits. Both fields are static, so the
            // last constructed tree sets them for all trees.
            SumBit = ampbit + priobit;
            PrioBit = priobit;
            // The pools are shared statics, so nodes are returned only through an explicit Free.
            GC.SuppressFinalize(this);
        }

        ~OctTree()
        {
            Free();
        }

        public void Free()
        {
            _free(PStart);
            PStart = -1;
        }
        
        public void AddPoint(int x, int y, int z, int a)
        {
            if ((uint)x >= Size || (uint)y >= Size || (uint)z >= Size)    // if x, y, z < 0 then x >= Size etc
                throw new Exception("Wrong Point");
            IntPt Pt = new IntPt(x, y, z, a);
            IntPt Cub = new IntPt(0, 0, 0, Size);
            // The root cell starts at the origin with edge Size, and PStart takes the possibly new
            // root reference.
            PStart = AddPtToCube(PStart, ref Pt, ref Cub);
        }

        // Add PX to Tree PC of Cube Cub
        static int AddPtToCube(int PC, ref IntPt PX, ref IntPt Cub)
        {
            int k, m;
            IntPt Px, Cb;

            // Returns the reference the caller must store in place of PC. An empty slot becomes a
            // point.
            if (PC < 0) return NewPoint(ref PX);

            if (PC < PT_LIM)
            {
                if (PX.X == Points[PC,0] && PX.Y == Points[PC,1] && PX.Z == Points[PC,2])
                    return PC;              // duplicate
                // A leaf that meets a different point turns into a cube that holds the new point
                // itself. The old point moves into the child cell it falls in, and the new point
                // goes no deeper.
                m = NewCube(ref PX);
                Px = new IntPt(Points[PC,0], Points[PC,1], Points[PC,2], Points[PC,3]);
                k = GetSubCube(ref Cub, ref Px, out Cb);
                Cubes[m, k] = PC;
                return m + PT_LIM;
            }

            m = PC - PT_LIM;
            // Only the cube's own point is compared here. A duplicate further down is caught when
            // the recursion reaches it.
            if (PX.X == Cubes[m,8] && PX.Y == Cubes[m,9] && PX.Z == Cubes[m,10])
                return PC;              // duplicate

            k = GetSubCube(ref Cub, ref PX, out Cb);
            Cubes[m, k] = AddPtToCube(Cubes[m, k], ref PX, ref Cb);
            return PC;
        }

        // Для разбиения кубика cub по точке по координатам x,y,z вычислить
        // из какого октанта в него попадает точка и определить cell - новые
        // координаты и размер кубика
        static int GetSubCube(ref IntPt Cub, ref IntPt Pt, out IntPt res)
        {
            // The child index is z*4 + y*2 + x for the upper halves. For example, cell (0,0,0,8)
            // and point (5,2,7) give sz = 4, k = 5 and child cell (4,0,4,4). A cell of edge 1
            // cannot be split.
            res = Cub;
            if(res.A == 1)
                throw new Exception("Attempt to split singular cube");
            int sz = res.A / 2;
            res.A = sz;
            int k = 0;

            if (Pt.Z >= Cub.Z + sz) { k += 4; res.Z += sz; }
            if (Pt.Y >= Cub.Y + sz) { k += 2; res.Y += sz; }
            if (Pt.X >= Cub.X + sz) { k += 1; res.X += sz; }

            return k;
        }

        // -----
        // Verification of resulting structure, redundant
        public void CheckStructure()
        {
            // Walks every cube recursively and derives child cells with CubeSplit. Points end the
            // recursion, and nothing is changed.
            IntPt Cub = new IntPt(0, 0, 0, 1 << Scale);
            _CheckStr(PStart, Scale, ref Cub);
        }

        // -----
        public void _CheckStr(int PC, int scale, ref IntPt cub)
        {
            if (PC < PT_LIM)
            {
                return;
            }
            int m = PC - PT_LIM;
            for (int i = 0; i < 8; i++)
                if (Cubes[m,i] >= 0)
                {
                    IntPt Cc = cub.CubeSplit(i);
                    _CheckStr(Cubes[m, i], scale - 1, ref Cc);
                }
        }

        #region Упаковка дерева в поток прямой паковкой октантов и определением смещений для каждого уровня

        // ----
        // Упаковать октанты дерева и определить смещения каждого уровня
        public int[] PackBits(int MaxLev, double cf, out int LRes, out int[] NPts, out int[] Offsets, out int[] BBox)
        {
            // 1. Prepare statistics
            CheckStructure();

            // Levels are indexed by min(remaining scale, MaxLev). Every node within the top Scale
            // - MaxLev + 1 bit levels therefore lands in level MaxLev, and deeper nodes fall into
            // lower levels. At this stage NPts counts leaves and Offsets counts cubes per level.
            NPts = new int[MaxLev + 1];
            Offsets = new int[MaxLev + 1];
            BBox = new int[6];
            BBox[0] = BBox[2] = BBox[4] = int.MaxValue;
            BBox[1] = BBox[3] = BBox[5] = int.MinValue;

            CollectPoints(PStart, Scale, MaxLev, NPts, Offsets, BBox);

            // 2. Evaluate size of smart echelons
            int NPstart = 0;
            int result = 0;

            int d, NP, NPS, LB;

            for (d = MaxLev; d >= 0; d--)
            {
                // NP becomes all stored points of level d, since each cube carries one point.
                // NPstart counts the cubes in levels above d.
                NP = NPts[d] + Offsets[d];
                NPts[d] = NP;
                NPS = NPstart + Offsets[d];     // delta - Offset of nodes

                // Upper bound in bits: each point costs a flag, SumBit amplitude bits and 3*Scale
                // coordinate bits. Node records add 9 bits each, allowing NPstart + 1 of them. For
                // example, Scale 10, SumBit 8, NP 3 and NPstart 0 give 39*3 + 9 = 126 bits, or 4
                // words.
                LB = (1 + SumBit + 3 * Scale) * NP + 9 * (NPstart + 1);

                // Levels are laid out from MaxLev down to 0, so Offsets[d] is the word where level
                // d starts.
                Offsets[d] = result;
                result += (LB + 31) / 32;
                NPstart = NPS;
            }

            // 3. pack
            LRes = result;
            int[] Buffer = new int[LRes];

            SmartPackOctree[] OBS = new SmartPackOctree[MaxLev + 1];
            // Each level may write from its own start up to the start of the level placed before
            // it, and level 0 writes up to LRes.
            for (int i = 0; i <= MaxLev; i++)
                OBS[i] = new SmartPackOctree(Buffer, Offsets[i],
                             i == 0 ? LRes : Offsets[i - 1], Scale, SumBit);

           
            // Preorder walk: a cube's own point goes to its level before its children, which
            // follow in child order 0..7.
            PackPoints(PStart, Scale, MaxLev, OBS);

            // Close 
            result = 0;
            int lb;
            for (d = MaxLev; d >= 0; d--)
            {
                int opos = Offsets[d];
                // Close returns an absolute word index, so subtracting the start gives the used
                // length. Each level is then slid down to sit contiguously, and Offsets and LRes
                // describe the compacted layout.
                OBS[d].Close(out lb);
                lb -= opos;
                if (opos != result)
                {   //  Compactify
                    for (int i = 0; i < lb; i++)
                        Buffer[i + result] = Buffer[i + opos];
                }
                Offsets[d] = result;
                result += lb;
            }
            LRes = result;

            return Buffer;
        }

        // -----
        // Collect statistics of points
        private static void CollectPoints(int Pt, int scale, int maxlev,
                            int[] NPts, int[] NCubs, int[] BBox)
        {
            // The bounding box covers every stored point, including the points held by cubes. BBox
            // holds min/max pairs for x, y and z.
            if (Pt < 0) return;
            int i, j;
            int d = Math.Min(scale, maxlev);
            if (Pt < PT_LIM)
            {
                NPts[d]++;
                BBox[0] = Math.Min(BBox[0], Points[Pt, 0]);
                BBox[1] = Math.Max(BBox[1], Points[Pt, 0]);
                BBox[2] = Math.Min(BBox[2], Points[Pt, 1]);
                BBox[3] = Math.Max(BBox[3], Points[Pt, 1]);
                BBox[4] = Math.Min(BBox[4], Points[Pt, 2]);
                BBox[5] = Math.Max(BBox[5], Points[Pt, 2]);
                return;
            }
    
            NCubs[d]++;
            i = Pt - PT_LIM;

            BBox[0] = Math.Min(BBox[0], Cubes[i, 8]);
            BBox[1] = Math.Max(BBox[1], Cubes[i, 8]);
            BBox[2] = Math.Min(BBox[2], Cubes[i, 9]);
            BBox[3] = Math.Max(BBox[3], Cubes[i, 9]);
            BBox[4] = Math.Min(BBox[4], Cubes[i, 10]);
            BBox[5] = Math.Max(BBox[5], Cubes[i, 10]);

            for (j = 0; j < 8; j++)
                CollectPoints(Cubes[i, j], scale - 1, maxlev, NPts, NCubs, BBox);
        }

        static int ipyth(int a, int b, int c)   // integer pyth
        {
            // Rounds the Euclidean length up to an integer.
            return (int)Math.Ceiling(Math.Sqrt(a * a + b * b + c * c));
        }

        private void PackPoints(int Pt, int scale, int maxlev, SmartPackOctree[] OBS)
        {
            int d;
            if (Pt < 0) return;
            d = Math.Min(scale, maxlev);

            if (Pt < PT_LIM)
            {
                OBS[d].AddPoint(Points[Pt, 0], Points[Pt, 1], Points[Pt, 2],
                    Points[Pt, 3]);
                return;
            }

            int c = Pt - PT_LIM;
            OBS[d].AddPoint(Cubes[c, 8], Cubes[c, 9], Cubes[c, 10], Cubes[c, 11]);
            for (int i = 0; i < 8; i++) if (Cubes[c, i] >= 0)
                    PackPoints(Cubes[c, i], scale - 1, maxlev, OBS);
        }

        #endregion
    }

    /// <summary>
    /// Writes one level's points as a bit trie. A node record is a 1 bit followed by an 8-bit child
    /// mask. A leaf record is a 0 bit, the low lev bits of x, y and z, then ampbit amplitude bits.
    /// Each point is held back until the next one arrives, because how far its path descends
    /// depends on where the two points diverge.
    /// </summary>
    public class SmartPackOctree
    {
        public OutBitStream obs;
        private int xl, yl, zl, al;
        /// <summary>
        /// stk[l] is the bit position of the open node record at bit level l. This lets its child
        /// mask be filled in after later bits are written.
        /// </summary>
        private long[] stk;
        private int lev;
        private bool isfirst;
        private int scale;
        private int ampbit;

        public SmartPackOctree(int[] buf, int start, int end, int _scale, int _ampbit)
        {
            obs = new OutBitStream(buf, start, end);
            scale = _scale;
            ampbit = _ampbit;
            isfirst = true;
            // The root record is written at once and covers bit level scale - 1.
            stk = new long[scale];
            lev = scale - 1;
            stk[lev] = obs.GetPos();
            obs.Put(1, 1);
            obs.Put(0, 8);
        }

        public void AddPoint(int x, int y, int z, int a)
        {
           
            if (!isfirst)
            {
                if (x == xl && y == yl && z == zl) return;
                int i, j;
                i = scale;
                // Finds the highest bit at or above lev where the new point differs from the held
                // one. If there is none, i ends at lev - 1.
                while ((--i) >= lev)
                {
                    if (((x ^ xl | y ^ yl | z ^ zl) & (1 << i)) != 0) break;
                }
                j = 1 << lev;
                for (; ; )
                {
                    int mk = 0;
                    if ((zl & j) != 0) mk += 4;
                    if ((yl & j) != 0) mk += 2;
                    if ((xl & j) != 0) mk += 1;

                    // Marks the held point's child in the open node. Child mk sets the bit 8 - mk
                    // places after the flag, so child 7 sits right after it and child 0 comes
                    // last.
                    obs.SetBit(stk[lev] + (8 - mk));
                    if (i >= lev) break;
                    // While the two points still agree, opens a new node record one bit level down
                    // on their shared path.
                    lev--;
                    j >>= 1;
                    stk[lev] = obs.GetPos();
                    obs.Put(1, 1);
                    obs.Put(0, 8);
                    if (((x ^ xl | y ^ yl | z ^ zl) & j) == 0)
                        i--;
                }
                // Writes the leaf record of the held point. lev then moves to the divergence
                // level, where the new point later sets its own child bit.
                obs.Put(0, 1);
                if (lev != 0)
                {
                    obs.Put(xl, lev);
                    obs.Put(yl, lev);
                    obs.Put(zl, lev);
                }
                obs.Put(al, ampbit);
                lev = i;
            }
            xl = x;
            yl = y;
            zl = z;
            al = a;
            isfirst = false;
        }

        public void Close(out int actlen)
        {
            // Writes out the held point as AddPoint would, without opening further node records.
            if (!isfirst)
            {
                int j = 1 << lev;
                int mk = 0;
                if ((zl & j) != 0) mk += 4;
                if ((yl & j) != 0) mk += 2;
                if ((xl & j) != 0) mk += 1;
                obs.SetBit(stk[lev] + (8 - mk));
                obs.Put(0, 1);
                if (lev != 0)
                {
                    obs.Put(xl, lev);
                    obs.Put(yl, lev);
                    obs.Put(zl, lev);
                }

                obs.Put(al, ampbit);
            }
            obs.Close(out actlen);
        }

        public int[] Buffer
        {
            get
            {
                return obs.Buffer;
            }
        }

    }

    /// <summary>
    /// A holds the amplitude for a point and the edge length for a cell.
    /// </summary>
    public struct IntPt
    {
        // Size==2^Scale
        public int X, Y, Z;  // Координаты точки.
        public int A;    // Значение функции в точке.

        public IntPt(int x, int y, int z, int a)
        {
            X = x;
            Y = y;
            Z = z;
            A = a;
        }

        // Is a point in cube specified by origin and size (x, y, z, size)
        public bool CubeContains(int x, int y, int z)
        {
            return (x >= this.X && x < this.X + this.A &&
                    y >= this.Y && y < this.Y + this.A &&
                    z >= this.Z && z < this.Z + this.A);
        }

        // compute kth subcube of input cubic cell
        public IntPt CubeSplit(int k)
        {
            // Uses the same child numbering as GetSubCube: bit 0 for x, bit 1 for y, bit 2 for z.
            IntPt res = this;
            res.A = res.A / 2;
            if ((k & 1) != 0) res.X += res.A;
            if ((k & 2) != 0) res.Y += res.A;
            if ((k & 4) != 0) res.Z += res.A;
            return res;
        }
    }

    /// <summary>
    /// Packs bits most significant first into consecutive ints from start. last holds the word
    /// being filled, and sh is the number of free bits left in it (32 when empty).
    /// </summary>
    public class OutBitStream
    {
        private int[] Buf;
        private int LBuf;
        private int ptr;
        private int sh;
        private int last;

        public int[] Buffer
        {
            get
            {
                return Buf;
            }
        }

        public OutBitStream(int[] buf, int start, int end)
        {
            Buf = buf;
            ptr = start;
            LBuf = end;
            last = 0;
            sh = 32;
        }

        public void PutInt(int w)
        {
            // Writes a whole word only while ptr is below the end index.
            if (ptr < LBuf) Buf[ptr++] = w;
        }

        public void Put(int w, int nb)
        {
            // w is cut to nb bits. The sh - nb != 32 guards keep a zero-width put from shifting by
            // 32, which C# would reduce to a shift by 0.
            w &= (1 << nb) - 1;
            if (nb < sh)
            {
                if (sh - nb != 32) last |= w << (sh - nb);
                sh -= nb;
            }
            else
            {
                // On word overflow, the top sh bits fill the current word, which is then stored,
                // and the remaining nb - sh bits start the next word. For example, with sh = 5,
                // nine one-bits put 31 in this word and 15 << 28 in the next, leaving sh = 28.
                last |= w >> (nb - sh);
                // Only the end of the array makes it grow, and then all of it is copied; OctSeq
                // takes the new array from Buffer.
                if (ptr == Buf.Length)
                {
                    int[] tb = new int[(int)(ptr * 1.2)];
                    for (int i = 0; i < ptr; i++) tb[i] = Buf[i];
                    Buf = tb;
                }
                Buf[ptr++] = last;
                last = 0;
                nb -= sh;
                w &= (1 << nb) - 1;
                sh = 32;
                if (sh - nb != 32) last |= w << (sh - nb);
                sh -= nb;
            }
        }

        public void Close(out int L)
        {
            // Pads the partial word with zeros so that it gets stored. L is an absolute index into
            // Buf.
            if (sh != 32)
                Put(0, sh);
            L = ptr;
        }

        public long GetPos()
        {
            // Gives the bit index from the buffer start, including the bits already in last.
            return (((long)ptr) * 32) + (32 - sh);
        }

        public void SetBit(long b)
        {
            // Bits in stored words are set in Buf, and bits in the word still being filled are set
            // in last.
            int i = (int)(b >> 5);
            int n = 31 - (int)(b & 31);
            if (i != ptr)
                Buf[i] |= (1 << n);
            else
                last |= (1 << n);
        }

    }
}

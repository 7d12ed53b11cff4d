/*
 * Orders 3D points along an interleaved-bit curve and packs them level by level. ShuffledPoint
 * splits each coordinate into three 10-bit groups and interleaves the x, y and z bits of each
 * group into one int, giving p0 (lowest bits) to p2 (highest). OctSeq collects points with an
 * amplitude and an area id. Sort then orders them by area, p2, p1 and p0 and indexes where each
 * area starts. PackBits, which needs Sort first, writes one area from the coarsest level to the
 * finest, thinning points by curve distance, and it uses each point in at most one level.
 */
using System;
using System.Linq;


using melvania.DxExport;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace pts2pld
{
    /// <summary>
    /// Holds coordinate bits 0-9 in p0, 10-19 in p1 and 20-29 in p2; higher bits are dropped.
    /// </summary>
    struct ShuffledPoint
    {
        public int p0;
        public int p1;
        public int p2;
        public short am;
        public short ar;

        public void Set(int x, int y, int z, short _am, short _ar)
        {
            am = _am; ar = _ar;
            p0 = p1 = p2 = 0;
            p0 = packbits(x, y, z);
            p1 = packbits(x >> 10, y >> 10, z >> 10);
            p2 = packbits(x >> 20, y >> 20, z >> 20);
        }

        /// <summary>
        /// Goes from bit 9 down to bit 0 and appends three bits each time, with x lowest; x=2, y=0,
        /// z=0 gives 8, and x=1, z=1 gives 5.
        /// </summary>
        public int packbits(int x, int y, int z)
        {
            int p = 0;
            int f = 1 << 10;
            for (int i = 0; i < 10; i++)
            {
                f >>= 1;
                p <<= 3;
                if ((x & f) != 0) p |= 1;
                if ((y & f) != 0) p |= 2;
                if ((z & f) != 0) p |= 4;
            }
            return p;
        }
        
        public void Get(out int x, out int y, out int z)
        {
            unpackbits(p0, out x, out y, out z);
            int xx, yy, zz;
            unpackbits(p1, out xx, out yy, out zz);
            x = x | (xx << 10);
            y = y | (yy << 10);
            z = z | (zz << 10); 
            
            unpackbits(p2, out xx, out yy, out zz);
            x = x | (xx << 20);
            y = y | (yy << 20);
            z = z | (zz << 20); 
        }

        /// <summary>
        /// Inverse of packbits: the lowest triple becomes bit 0 of each axis.
        /// </summary>
        private void unpackbits(int p, out int x, out int y, out int z)
        {
            x = y = z = 0;
            int f = 1;
            for (int i = 0; i < 10; i++)
            {
                if ((p & 1) != 0) x = x | f;
                if ((p & 2) != 0) y = y | f;
                if ((p & 4) != 0) z = z | f;
                p >>= 3;
                f <<= 1;
            }
        }

        /// <summary>
        /// Distance along the curve inside one p2/p1 block; points in different blocks give
        /// Int32.MaxValue, so they are never treated as close.
        /// </summary>
        public int Diff(ref ShuffledPoint pt)
        {
            if (p2 != pt.p2 || p1 != pt.p1) return Int32.MaxValue;
            return p0-pt.p0;          
        }
    }


    public class OctSeq
    {
        private ShuffledPoint[] pts;

        private int L;
        private int L0;
        private int ar0;

        /// <summary>
        /// Areas[a-ar0] is the first sorted index of area a, and the last entry is L, so area a
        /// covers [Areas[a-ar0], Areas[a-ar0+1]).
        /// </summary>
        private int[] Areas;

        private int Scale;
        private int Ampbit;

        public OctSeq(int _L0, int scale, int ampbit)
        {
            pts = new ShuffledPoint[_L0];
            L0 = _L0; L = 0;
            Scale = scale;
            Ampbit = ampbit;
        }

        public void Init() { L = 0; }

        /// <summary>
        /// Capacity grows by half when full, and existing points are copied across.
        /// </summary>
        public void Add(int x, int y, int z, short am, short ar)
        {
            if (L == L0)
            {
                L0 = (int)(L0 * 1.5);
                ShuffledPoint[] sp = new ShuffledPoint[L0];
                for (int i = 0; i < L; i++)
                    sp[i] = pts[i];
                pts = sp;
            }
            pts[L].Set(x, y, z, am, ar);
            L++;
        }

        /// <summary>
        /// Resort builds a sorted linked list through ind; walking it assigns ranks, the array is
        /// then permuted in place, and finally Areas is built.
        /// </summary>
        public void Sort()
        {
            int[] ind = new int[L];

            int i;
            for (i = 0; i < L; i++) ind[i] = -1;

            int s = Resort(ind, 0, L);
            int k = 0;
            // Replaces each link with a rank: for the list 2→0→1, ind becomes ind[2]=0, ind[0]=1,
            // ind[1]=2.
            while (s >= 0)
            {
                int si1 = ind[s];
                ind[s] = k++;
                s = si1;
            }
            
            // ind[i] is now where element i belongs. Each cycle is followed two moves per loop,
            // and placed slots are marked with ind[x]=x so no cycle is walked twice; the example
            // above ends with pts = old 2, old 0, old 1.
            for (i = 0; i < L; i++)
                if (ind[i] != i)
                {
                    ShuffledPoint t = new ShuffledPoint();
                    // loop allow swap twice
                    int j = ind[i];
                    ShuffledPoint t2 = pts[j];
                    pts[j] = pts[i];
                    int j2 = ind[j];
                    ind[j] = j;

                    while (true)
                    {
                        if (j2 == i)
                        {
                            pts[j2] = t2; ind[j2] = j2;
                            break;
                        }

                        t = pts[j2];
                        pts[j2] = t2;
                        j = ind[j2];
                        ind[j2] = j2;

                        if (j == i)
                        {   pts[j] = t; ind[j] = j;
                            break;
                        }
                        t2 = pts[j];
                        pts[j] = t;
                        j2 = ind[j];
                        ind[j] = j;
                    }
                }

            ind = null;
            // Area ids with no points take the index of the next present area, so their range is
            // empty: sorted ids 3, 3, 5 give Areas = {0, 2, 2, 3}, and area 4 is empty.
            ar0 = pts[0].ar;
            int narea = pts[L - 1].ar + 1 - ar0;
            Areas = new int[narea + 1];
            int ar = ar0 - 1;
            for (int j = 0; j < L; j++)
                if (pts[j].ar != ar)
                {
                    int ar1 = pts[j].ar;
                    while ((ar = ar + 1) <= ar1)
                        Areas[ar - ar0] = j;
                    ar--;
                }

            Areas[narea] = L;
        }

        /// <summary>
        /// Recursive merge sort over [a, e); it returns the head of a list linked through ind,
        /// ending in -1. Comparing by subtraction cannot overflow, because the codes are 30-bit
        /// non-negative values and the areas are shorts.
        /// </summary>
        private int Resort(int []ind, int a, int e)
        {
            if (e - a == 1) return a;
            int m = (a + e)/2;
            a = Resort(ind, a, m);
            m = Resort(ind, m, e);

            int start = 0;
            int ilast = -1;

            while (true)
            {
                int d = pts[m].ar - pts[a].ar;
                int dd = pts[m].p2- pts[a].p2;
                if (d > 0 || d == 0 && (dd>0 || dd==0 && 
                     (pts[m].p1 - pts[a].p1 > 0 || pts[m].p1 - pts[a].p1 == 0 &&
                     pts[m].p0 - pts[a].p0 > 0)))
                {
                    if (ilast < 0) start = a; else ind[ilast] = a;
                    ilast = a;
                    a = ind[a];
                    if (a < 0)
                    {
                        ind[ilast] = m;
                        break;
                    }
                }
                else
                {
                    if (ilast < 0) start = m; else ind[ilast] = m;
                    ilast = m;
                    m = ind[m];
                    if (m < 0)
                    {
                        ind[ilast] = a;
                        break;
                    }
                }
            }

            return start;
        }


        /// <summary>
        /// At level n a point is kept only if it lies at least cf^(3n) after the previous point
        /// kept at that level, or in another block. Kept points are marked ar=-1, so finer levels
        /// take only the rest, and a second call for the same area finds nothing. At level 0 the
        /// threshold is 1, so only points that repeat the previous code are left out.
        /// </summary>
        public int[] PackBits(int na, int MaxLev, double cf, out int LRes, out int[] NPts, out int[] Offsets, out int[] BBox)
        {
            // assume all points are presorted      

            int L1 = Areas[na - ar0];
            int L2 = Areas[na + 1 - ar0];

            NPts = new int[MaxLev + 1];
            Offsets = new int[MaxLev + 1];
            BBox = new int[6];
            BBox[0] = BBox[2] = BBox[4] = Int32.MaxValue;
            BBox[1] = BBox[3] = BBox[5] = Int32.MinValue;

            // Capacity is a guess of 8 ints per point; the array is taken back from pack.Buffer
            // after each level.
            int estL = 8 * (L2 - L1);
            int[] dat = new int[estL];
            int ptr = 0;

            Console.Write("AR[{0}]: ", na);
            // Shifts a 15-bit amplitude down to Ampbit bits; with Ampbit=8 the shift is 7, and
            // 32767 becomes 255.
            int shft = 15 - Ampbit;
            for (int n = MaxLev; n >= 0; n--)
            {
                // Levels go into dat coarsest first, and Offsets records where each one starts.
                Offsets[n] = ptr;
                // With cf=2 and n=3 the threshold is 2^9 = 512; it is capped at 2^30, which is
                // larger than any p0 difference.
                int norm = (int)Math.Min(Math.Pow(cf, 3 * n), 1073741824);
                SmartPackOctree pack = new SmartPackOctree(dat, ptr, estL, Scale, Ampbit);
                int prev = -1;
                int np = 0;
                for (int i = L1; i < L2; i++)
                    if (pts[i].ar >= 0)
                    {
                        double m;
                        if (prev >= 0 && (m = pts[i].Diff(ref pts[prev])) < norm)
                            continue;
                        
                        int x, y, z;
                        pts[i].Get(out x, out y, out z);
                        ModBBox(BBox, x, y, z);
                        pack.AddPoint(x, y, z, (int)(pts[i].am) >> shft);
                        pts[i].ar = -1;
                        prev = i;
                        np++;
                    }

                pack.Close(out ptr);
                dat = pack.Buffer;
                NPts[n] = np;
                Console.Write("{0} ", np);
            }
            Console.WriteLine("");
            LRes = ptr;
            return dat;
        }

        /// <summary>
        /// Layout is minX, maxX, minY, maxY, minZ, maxZ; if no point is added, the initial extreme
        /// values stay.
        /// </summary>
        private void ModBBox(int[] bb, int x, int y, int z)
        {
            bb[0] = Math.Min(x, bb[0]);
            bb[1] = Math.Max(x, bb[1]);
            bb[2] = Math.Min(y, bb[2]);
            bb[3] = Math.Max(y, bb[3]);
            bb[4] = Math.Min(z, bb[4]);
            bb[5] = Math.Max(z, bb[5]);
        }
    }
}

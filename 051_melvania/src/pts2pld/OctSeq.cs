/*
 * Collects points tagged with an area number, sorts them by area and then by their p2, p1 and p0
 * keys, and records where each area starts, so that PackBits can encode one area at a time into
 * several detail levels. Calls go in this order: Add (after Init, to reuse the buffer), then Sort
 * once, then PackBits for each area. PackBits sets ar to -1 on every point it emits, so a second
 * call for the same area emits nothing.
 */
using System;
using System.Linq;

namespace pts2pld {
    public class OctSeq {
        ShuffledPoint[] pts;
        int L;
        int L0, ar0;
        int[] Areas;
        int Scale;
        int Ampbit;
        /// <summary>
        /// _L0 is the starting capacity; Add grows the array when it fills.
        /// </summary>
        public OctSeq(int _L0,int scale,int ampbit) {
            pts = new ShuffledPoint[_L0];
            L0 = _L0; L = 0;
            Scale = scale;
            Ampbit = ampbit;
        }

        public void Init() {
            L = 0;
        }

        public void Add(int x,int y,int z,short am,short ar) {
            // When the array is full, capacity grows by half and the filled prefix is copied into
            // the new array.
            if (L==L0) {
                L0 = (int)(L0*1.5);
                ShuffledPoint[] pp = new ShuffledPoint[L0];
                for (int i=0;i<L;i++) pp[i] = pts[i];
                pts = pp;
            }
            pts[L].Set(x, y, z, am, ar);
            L++;
        }

        /// <summary>
        /// Needs at least one added point, since it reads pts[0] and pts[L-1].
        /// </summary>
        public void Sort() {
            int[] ind = new int[L];
            // Resort treats -1 as the end of each single-element list, so every slot must start at
            // -1.
            for (int i=0;i<L;i++) ind[i] = -1;

            // Resort returns the head of a linked list threaded through ind. This walk overwrites
            // ind[i] with the sorted position of point i.
            int prm = Resort(ind,0, L);
            int cnt = 0,tmp;
            while (prm>=0) {
                tmp = ind[prm];
                ind[prm] = cnt++;
                prm = tmp;
            }
            int j,k,m;
            ShuffledPoint pnt,tpt;
            // Applies that permutation in place by following its cycles. Each point moved into its
            // final slot gets ind set to its own index, so the outer loop skips it later.
            for (j=0;j<L;j++) 
            if (ind[j]!=j) {
                tpt = new ShuffledPoint();
                k = 0;
                prm = ind[j];
                pnt = pts[prm]; pts[prm] = pts[j];
                m = ind[prm];
                ind[prm] = prm;
                for (;;) {
                    if (m==j) {
                        pts[m] = pnt; ind[m] = m; break;
                    }
                    tpt = pts[m];
                    pts[m] = pnt;
                    k = ind[m];
                    ind[m] = m;
                    if (k==j) {
                        pts[k] = tpt;
                        ind[k] = k;
                        break;
                    }
                    pnt = pts[k]; pts[k] = tpt;
                    m = ind[k];
                    ind[k] = k;
                }
            }
            ind = null;
            // Areas[k] becomes the first index whose ar is at least ar0+k, and Areas[AL] = L, so
            // area na spans Areas[na-ar0] up to Areas[na+1-ar0]. Example: ar values 3, 3, 5 give
            // ar0 = 3 and Areas = {0, 2, 2, 3}, which leaves area 4 empty.
            ar0 = pts[0].ar;
            int AL = pts[L-1].ar+1-ar0;
            Areas = new int[AL+1];
            int acnt = ar0-1;
            for (j=0;j<L;j++) 
                if (pts[j].ar!=acnt) {
                    int nar = pts[j].ar;
                    while (++acnt<=nar) Areas[acnt-ar0]=j;
                    acnt--;
                }
            Areas[AL] = L;
        }

        /// <summary>
        /// Merge sort over [a, e). It returns the head index of a list linked through ind, ordered
        /// by ar, then p2, p1 and p0 ascending, with -1 ending each list.
        /// </summary>
        int Resort(int[] ind,int a,int e) {
            if (e-a==1) return a;
            int b = (a+e)/2;
            a = Resort(ind,a,b);
            b = Resort(ind,b,e);
            int beg = 0;
            int prev = -1;
            for (;;) {
                int d0 = pts[b].ar - pts[a].ar;
                int d1 = pts[b].p2 - pts[a].p2;
                int d2 = pts[b].p1 - pts[a].p1;
                int d3 = pts[b].p0 - pts[a].p0;
                // Takes from a only when b's key is strictly greater, so on equal keys b goes
                // first.
                if (d0>0 || d0==0 && 
                   (d1>0 || d1==0 && 
                   (d2>0 || d2==0 && d3>0))) {
                    if (prev<0) beg = a;
                    else ind[prev] = a;
                    prev = a; a = ind[a];
                    // Once a's list runs out, the rest of b's list is attached as it stands.
                    if (a<0) { ind[prev] = b; return beg; }
                }
                else {
                    if (prev<0) beg = b;
                    else ind[prev] = b;
                    prev = b; b = ind[b];
                    if (b<0) break;
                }
            }
            // Here b's list ran out, so the rest of a's list follows prev.
            ind[prev] = a;
            return beg;
        }

        /// <summary>
        /// Levels run from MaxLev down to 0, and a SmartPackOctree writes each one into res after
        /// the previous level. Offsets[i] is where level i starts, NPts[i] is its point count, LRes
        /// is the total length used, and BBox holds the min and max x, y and z of the emitted
        /// points.
        /// </summary>
        public int[] PackBits(int na,int MaxLev, double cf, out int LRes, out int[] NPts, out int[] Offsets, out int[] BBox) {
            int a0 = Areas[na-ar0];
            int a1 = Areas[na+1-ar0];
            NPts = new int[MaxLev+1];
            Offsets = new int[MaxLev+1];
            BBox = new int[6];

            BBox[0] = BBox[2] = BBox[4] = Int32.MaxValue;
            BBox[1] = BBox[3] = BBox[5] = Int32.MinValue;

            // The buffer starts at 8 ints per point in the area; rt.Buffer may replace it.
            int wsz = (a1-a0)*8;
            int[] res = new int[wsz];
            int beg = 0;
            Console.Write("AR[{0}]: ",na);
            // Keeps the top Ampbit bits of the 15-bit amplitude; for example, Ampbit 8 shifts
            // right by 7.
            int shamp = 15-Ampbit;
            for (int i=MaxLev;i>=0;i--) {
                Offsets[i] = beg;

                // The spacing threshold is cf^(3i), capped at 2^30. For example, cf = 2 and i = 3
                // give 512, and level 0 always gives 1.
                int D2 = (int)Math.Min(Math.Pow(cf,3*i),1.073741824e+9);
                SmartPackOctree rt = new SmartPackOctree(res,beg,wsz,Scale,Ampbit);
                int lastind = -1;
                int np = 0;
                for (int j=a0;j<a1;j++) 
                    if (pts[j].ar>=0) {
                        if (lastind>=0) {
                            double d2 = pts[j].Diff(ref pts[lastind]);
                            // A point closer than D2 (by Diff) to the last kept point in sort
                            // order is left for a finer level.
                            if (d2<D2) continue;
                        }
                        int x,y,z;
                        pts[j].Get(out x,out y, out z);

                        ModBBox(BBox,x,y,z);
                        rt.AddPoint(x,y,z,pts[j].am >> shamp);
                        pts[j].ar = -1;
                        lastind = j;
                        np++;
                    }
                rt.Close(out beg);
                res = rt.Buffer;
                NPts[i] = np;
                Console.Write("{0} ",np);
            }
            Console.WriteLine("");
            LRes = beg;
            return res;
        }

        void ModBBox(int[] bb, int x, int y, int z) {
            bb[0] = Math.Min(x,bb[0]);
            bb[1] = Math.Max(x,bb[1]);
            bb[2] = Math.Min(y,bb[2]);
            bb[3] = Math.Max(y,bb[3]);
            bb[4] = Math.Min(z,bb[4]);
            bb[5] = Math.Max(z,bb[5]);
        }


    }

}

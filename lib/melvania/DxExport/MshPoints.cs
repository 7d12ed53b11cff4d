/*
 * Loads every vertex of a mesh file into rows of x, y, z and an amplitude, then hands them out one
 * at a time as FPointA through the vertex-enumerator interface. The amplitude is 20000 for
 * uncolored parts; otherwise it is the vertex color's luminance relative to the luminance of the
 * file's NC color. When the file has several parts, the vertices are sorted by x, y, z and exact
 * duplicates are dropped. Scaling is applied only when Current builds a point.
 */
using norlania.lib.math;
using System;
using System.IO;

namespace melvania.DxExport
{
    public class MshPoints : IVertexEnumerator, System.Collections.IEnumerator
    {
        int[,] pts;
        int npts;
        int ptr;
        /// <summary>
        /// Luminance weights are 0.30 for red (bits 16 and up), 0.59 for green and 0.11 for blue,
        /// so 0xFFFFFF gives 255.
        /// </summary>
        static double RGBVal(int rgb) { return (rgb & 255) * 0.11 + ((rgb >> 8) & 255) * 0.59 + (rgb >> 16) * 0.30; }
		double m_scale = 1;
        public MshPoints(string fn) {
            Init(fn, 1);
        }

        public MshPoints(string fn, double scale) {
            Init(fn, scale);
        }
        
        private void Init(string fn, double scale) {
			m_scale = scale;
            using (FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs)) {
                MeshPart[] mps; int NC;
                ReadMeshFile.ReadMesh(br, out mps, out NC);
                br.Close(); fs.Close();
                // A zero NC counts as white, which makes MaxVal 255.
                if (NC == 0) NC = 0xFFFFFF;
				double MaxVal = RGBVal(NC);
                int nvert = 0;
                foreach (MeshPart mp in mps) nvert += mp.NV;
                pts = new int[nvert,4];
                int kp = 0;
                foreach (MeshPart mp in mps) {
                    for (int i = 0; i < mp.NV; i++) {
                        pts[kp, 0] = (int)mp.V[i].X; pts[kp, 1] = (int)mp.V[i].Y; pts[kp, 2] = (int)mp.V[i].Z;
                        // Example with MaxVal 255: vertex color 0x808080 gets 20000*128/255, about
                        // 10039.
                        pts[kp, 3] = (mp.VC == null) ? 20000 : (int)(20000 * RGBVal(mp.VC[i])/MaxVal);
                        kp++;
                    }
                }
                // A single part keeps its order and any duplicates.
                if (mps.Length > 1) kp = SortVert(pts,kp);
                npts = kp; ptr = -1;
            }
        }

        /// <summary>
        /// Bottom-up merge sort by x, then y, then z, followed by removal of rows with equal x, y,
        /// z; returns the number of rows kept. Each pass merges a run of offs rows with the run
        /// after it. The right run is copied to stor and the merge fills from the back, so no
        /// left-run row is overwritten before it is read. A right run never exceeds np/2 rows,
        /// which fits in stor.
        /// </summary>
        int SortVert(int[,] pts, int np) {
            if (np<=1) return np;
            int[,] stor = new int[np/2+1,4];
            for (int span=2;span<2*np;span*=2) {
                int offs = span / 2;
                for (int j=0;j<np;j+=span) {
                    int j1 = j+offs;
                    int j2 = j+span;
                    if (j1<np) {
                        j2 = Math.Min(j2,np);
                        int L = j2-j1;
                        for (int i1=0;i1<L;i1++) for (int i2=0;i2<4;i2++) stor[i1,i2] = pts[j1+i1,i2];
                        int i0 = offs-1;
                        int ip = L-1;
                        int jj = j2-1;
                        for (;;) {
                            // When the right run is used up, the left rows still pending are
                            // already in place.
                            if (ip<0) break;
                            // When the left run is used up, the remaining right rows are the
                            // smallest and go to the front.
                            if (i0<0) {
                                for (int i1=0;i1<=ip;i1++) for (int i2=0;i2<4;i2++) pts[j+i1,i2] = stor[i1,i2];
                                break;
                            }
                            if (pts[j+i0,0] < stor[ip,0] ||
                                (pts[j+i0,0] == stor[ip,0] && 
                                    (pts[j+i0,1] < stor[ip,1] ||
                                    (pts[j+i0,1] == stor[ip,1] && pts[j+i0,2] < stor[ip,2])))) {
                                for (int i2=0;i2<4;i2++) pts[jj,i2] = stor[ip,i2];
                                ip--;
                            } else {
                                for (int i2=0;i2<4;i2++) pts[jj,i2] = pts[j+i0,i2];
                                i0--;
                            }
                            jj--;
                        }
                    }
                }
            }
            // Keeps the first row of each run of equal coordinates and compacts the kept rows
            // toward the front.
            int k = 1;
            for (int j=1;j<np;j++) {
                if (pts[j,0] != pts[k-1,0] || pts[j,1] != pts[k-1,1] || pts[j,2] != pts[k-1,2]) {
                    if (j != k) {
                        for (int i2=0;i2<4;i2++) pts[k,i2] = pts[j,i2];
                    }
                    k++;
                }
            }
            return k;
        }

        #region IVertexEnumerator Members

        public int Count { get { return npts; } }
        public bool HasRGB { get { return false; } }
		public bool HasA { get { return true; } }
        public bool IsFirst { get { return ptr == 0; } }
        public int Segments { get { return 1; } }
        public void Free() { pts = null; }
		/// <summary>
		/// Only segment 0 exists; any higher segment reports -1.
		/// </summary>
		public int GetCount(int s) { if (s > 0) return -1; return Count; }

        #endregion

        #region IEnumerator Members

        public void Reset() { ptr = -1; }

        /// <summary>
        /// Returns null before the first MoveNext and after the end. The amplitude is shifted left
        /// 16, so 20000 becomes 20000&lt;&lt;16.
        /// </summary>
        public object Current { get { return (ptr<0 || ptr>=npts) ? null : 
            (object)new FPointA(pts[ptr,0]*m_scale, pts[ptr,1]*m_scale, pts[ptr,2]*m_scale,pts[ptr,3]<<16); } }
        
        public bool MoveNext() {
            ptr++;
            return ptr < npts;
        }

        #endregion
    }
}

/*
 * Turns files into point streams of FPointA values, each a point plus one int that holds either an
 * intensity or a flagged, packed RGB colour. ReadPIF fills caller arrays in batches from a block
 * of 12-byte XYZ float records and a separate colour block, skipping points whose Z equals the
 * illegal value. MshPoints reads every mesh part at once and copies the vertices into an integer
 * table with a brightness column. When there are several parts it sorts that table and removes
 * duplicates. It then acts as an enumerator whose Current builds scaled FPointA values, so
 * MoveNext has to run before Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;

using norlania.lib.math;
using norlania.lib.math.geom;

using System.Collections;

namespace melvania.DxExport
{
    public struct FPointA
    {
        public FPoint Point;
        /// <summary>
        /// Plain intensity, or, when the ColorFlag bit is set, an RGB colour packed as 0xRRGGBB in
        /// the low 24 bits.
        /// </summary>
        int m_A;

        public FPointA(double x, double y, double z, int a)
        {
            Point = new FPoint(x, y, z);
            m_A = a;
        }

        public float X { get { return Point.X; } set { Point.X = value; } }
        public float Y { get { return Point.Y; } set { Point.Y = value; } }
        public float Z { get { return Point.Z; } set { Point.Z = value; } }

        /// <summary>
        /// unchecked is needed because 0x80000000 exceeds int.MaxValue; the result is int.MinValue,
        /// so only the sign bit is set.
        /// </summary>
        public const int ColorFlag = unchecked((int)0x80000000);

        public int A
        {
            get
            {
                // Colour points are turned into a weighted brightness on the same scale as plain
                // intensities: white gives 255*1.0*20000*65536/256 = 1,305,600,000, which is just
                // under 20000<<16.
                if (HasRGB)
                    return (int)((0.3 * R + 0.59 * G + 0.11 * B) * 20000 * 65536 / 256.0); 
                   //0.3 0.59 0.11 - RGB 
                else
                    return m_A;
            }
            // Assigning A overwrites the whole packed word, so a colour point stops counting as a
            // colour unless the new value itself has the sign bit set.
            set { m_A = value; if (HasRGB) return; }
        }

        /// <summary>
        /// Raw packed word, with the flag bit included when a colour is set.
        /// </summary>
        public int RGB { get { return m_A; } }

        /// <summary>
        /// Builds the word byte by byte, then adds the flag; for example R=0x12, G=0x34, B=0x56
        /// gives 0x80123456.
        /// </summary>
        public void SetRGB(byte R, byte G, byte B)
        {
            m_A = R;
            m_A <<= 8;
            m_A |= G;
            m_A <<= 8;
            m_A |= B;
            m_A |= ColorFlag;
        }

        public bool HasRGB { get { return ((m_A & ColorFlag) != 0); } }

        /// <summary>
        /// The masks leave out the flag bit, so the sign of m_A never leaks into R, G or B.
        /// </summary>
        public byte R { get { return (byte)((m_A & 0xFF0000) >> 16); } }
        public byte G { get { return (byte)((m_A & 0x00FF00) >> 8); } }
        public byte B { get { return (byte)((m_A & 0x0000FF)); } }
    }

    public class ReadPIF
    {

        FileStream m_br;
        int m_offData;
        int m_offColor;
        int m_npt;
        int m_ncoil;
        int m_npts;
        float m_IllValue;
        float m_scale;
        /// <summary>
        /// Bytes per point in the colour block: 1 means a grey byte, and any other value is read as
        /// an R, G, B triple at that stride.
        /// </summary>
        int m_color;

        public int NCoils { get { return m_ncoil; } }
        public int LCoil { get { return m_npt; } }
        public int NPoints { get { return m_npts; } }


        /// <summary>
        /// Holds up to m_bufpts XYZ records of 12 bytes each; m_colbuf holds the colour bytes for
        /// the same points.
        /// </summary>
        byte[] m_buf;
        byte[] m_colbuf;
        int m_bufpts;

        /// <summary>
        /// m_curpt counts every point consumed from the file, skipped ones included; m_ptr is the
        /// next record in the buffer, and m_lbuf is the number of records loaded.
        /// </summary>
        int m_curpt, m_ptr, m_lbuf;

        /// <summary>
        /// Writes up to lbuf valid points into pts and returns how many it wrote. Position is kept
        /// between calls, so repeated calls go on where the last one stopped and return 0 once all
        /// m_ncoil*m_npt points are consumed.
        /// </summary>
        public unsafe int ReadBuf(FPointA[] pts, int lbuf)
        {
            int ptr = 0;
            while (ptr < lbuf && m_curpt < m_ncoil * m_npt)
            {
                //SetBuffer
                if (m_ptr >= m_lbuf)
                {
                    // Example: with 1000 points in total, m_curpt=900 and m_bufpts=256, only 100
                    // records are loaded.
                    int l2read = Math.Min(m_ncoil * m_npt - m_curpt, m_bufpts);
                    // Both blocks are sought from m_curpt, so each refill lines up on the point
                    // after the last one consumed, whatever the stream position was.
                    m_br.Seek(m_offData + m_curpt * 12, SeekOrigin.Begin);
                    m_br.Read(m_buf, 0, l2read * 12);
                    m_br.Seek(m_offColor + m_curpt * m_color, SeekOrigin.Begin);
                    m_br.Read(m_colbuf, 0, l2read * m_color);
                    m_ptr = 0; m_lbuf = l2read;
                }
                
                // Pins m_buf so its bytes can be read as floats, three per point.
                fixed (byte* bp = m_buf)
                {
                    float* fp = (float*)bp;
                    while (m_ptr < m_lbuf)
                    {
                        // m is the record index before the increment, so fp[m_ptr*3-3..-1] are
                        // floats m*3..m*3+2; for m=4 these are floats 12, 13 and 14.
                        int m = m_ptr++;
                        // Advanced even for skipped points, which keeps the next seek aligned.
                        m_curpt++;
                        // A Z equal to the illegal value marks a point with no data; it uses no
                        // slot in pts.
                        if (fp[m_ptr * 3 - 1] == m_IllValue) continue;

                        pts[ptr].X = fp[m_ptr * 3 - 3] * m_scale;
                        pts[ptr].Y = fp[m_ptr * 3 - 2] * m_scale;
                        pts[ptr].Z = fp[m_ptr * 3 - 1] * m_scale;
                        if (m_color == 1)
                        {
                            // A byte of 255 gives 20000*65536 = 1,310,720,000, which fits in int;
                            // a byte of 128 gives about 330 million.
                            double a = m_colbuf[m] / 255.0;
                            // Intensity is squared and then scaled to the range 0 to 20000<<16.
                            pts[ptr].A = (int)((double)(a * a) * 20000 * 65536);
                        }
                        else
                            pts[ptr].SetRGB(m_colbuf[m * m_color], m_colbuf[m * m_color + 1], m_colbuf[m * m_color + 2]);
                          
                        ptr++;
                        // Returning here leaves m_ptr in the middle of the buffer, so the next
                        // call goes on from it without reading again.
                        if (ptr == lbuf) return ptr;

                    }
                }
            }
            return ptr;
        }


        public void Close()
        {
            m_br.Close();
            m_br = null;
        }
    }


	public class MshPoints: IVertexEnumerator, IEnumerator
	{
		
		/// <summary>
		/// One row per vertex: x, y and z truncated to int, then an intensity where 20000 is full
		/// brightness.
		/// </summary>
		private int[,] pts;	
		private int npts;
		private int ptr;
		
		/// <summary>
		/// Applied only when Current builds a point; the stored table stays unscaled.
		/// </summary>
		private double m_scale = 1;

		public MshPoints(string fn)
		{
			Init(fn, 1f);
		}

		public MshPoints(string fn, double scale)
		{
			Init(fn, scale);
		}


		/// <summary>
		/// Weighted brightness of a 0xRRGGBB value; 0xFFFFFF gives 255*(0.11+0.59+0.3) = 255.
		/// </summary>
		private static double RGBVal(int rgb)
		{
			return ((rgb)&0xFF)*0.11 + ((rgb)>>8&0xFF)*0.59 + ((rgb)>>16)*0.3;
		}


		private void Init(string fn, double scale)
		{
			m_scale = scale;

			FileStream m_fp = new FileStream(fn, FileMode.Open, FileAccess.Read);

			BinaryReader m_br = new BinaryReader(m_fp);

			MeshPart[] mp;
			int c;
			ReadMeshFile.ReadMesh(m_br, out mp, out c);

			m_br.Close();
			m_fp.Close();

            // A zero reference colour is replaced by white, so nval is 255 in that case; a vertex
            // colour of 0x808080 then gives 20000*128/255, about 10039.
            if (c == 0) c = 0xFFFFFF;
            double nval = RGBVal(c);
			// A first pass totals the vertices so that the table is allocated once.
			int NV2 = 0;
			foreach (MeshPart pp in mp)
				NV2+=pp.NV;
			pts = new int[NV2, 4];

			int NV1 = 0;
			foreach (MeshPart pp in mp)
			{
				for (int i = 0; i<pp.NV; i++)
				{
					pts[NV1, 0] = (int)pp.V[i].X; pts[NV1, 1] = (int)pp.V[i].Y; 
					pts[NV1, 2] = (int)pp.V[i].Z;
                    // Parts without vertex colours get full intensity.
                    if (pp.VC == null)
                        pts[NV1, 3] = 20000;
                    else
                    {
                        pts[NV1, 3] = (int)(20000 * RGBVal(pp.VC[i]) / nval);
                    }
					NV1++;
				}
			}

			// With a single part the vertices stay in file order and duplicates are kept.
			if (mp.Length > 1) //sort to avoid overflow
				NV1 =SortVert(pts, NV1);

			npts = NV1;

			// -1 so that the first MoveNext lands on row 0.
			ptr = -1;
		}

        /// <summary>
        /// Bottom-up merge sort of the rows by x, then y, then z, followed by removal of repeated
        /// coordinates; returns the number of rows left. The intensity column plays no part in the
        /// comparison.
        /// </summary>
        private int SortVert(int[,] pts, int np)
        {
            if (np <= 1) return np;

            // The right run of any merge holds at most min(len/2, np-len/2) rows, which is never
            // more than np/2, so this buffer is large enough.
            int[,] buf = new int[np / 2 + 1, 4];
            int len, i, j, ich1, ich2, ib, l1, L2, k;

            // Runs of len/2 are merged in pairs, and len doubles until one run covers everything;
            // for np=5 the passes use len 2, 4 and 8.
            for (len = 2; len / 2 < np; len = len * 2)
            {
                int i1 = len / 2;
                for (ich1 = 0; ich1 < np; ich1 = ich1 + len)
                {
                    ich2 = ich1 + i1;
                    // With no right run, the lone left run is already sorted.
                    if (ich2 < np)
                    {
                        int ich3 = ich1 + len;
                        int np2 = Math.Min(ich3, np);
                        int n1 = np2 - ich2;

                        // The right run is copied out and the merge fills pts from the back, so
                        // left rows that are still unread are never overwritten.
                        for (ib = 0; ib < n1; ib++)
                            for (int m = 0; m < 4; m++)
                                buf[ib, m] = pts[ich2 + ib, m];

                        l1 = i1 - 1;
                        k = n1 - 1;
                        L2 = np2 - 1;

                        while (k >= 0)
                        {
                            // Left run used up: at this point L2 equals ich1+k, so the rest of the
                            // right run goes straight to the front.
                            if (l1 < 0)
                            {
                                for (int m = 0; m <= k; m++)
                                    for (int n = 0; n < 4; n++)
                                        pts[ich1 + m, n] = buf[m, n];
                                break;
                            }
                            if ((pts[ich1 + l1, 0] < buf[k, 0]) ||
                            ((pts[ich1 + l1, 0] == buf[k, 0]) && (pts[ich1 + l1, 1] < buf[k, 1])) ||
                            ((pts[ich1 + l1, 0] == buf[k, 0]) && (pts[ich1 + l1, 1] == buf[k, 1])
                            && (pts[ich1 + l1, 2] < buf[k, 2])))
                            {
                                for (int n = 0; n < 4; n++)
                                    pts[L2, n] = buf[k, n];
                                k--;
                            }
                            else
                            {
                                for (int n = 0; n < 4; n++)
                                    pts[L2, n] = pts[ich1 + l1, n];
                                l1--;
                            }
                            L2--;
                        }
                    }
                }
            }

            // j counts kept rows; each row is compared only with the last kept one, which finds
            // every repeat because equal coordinates are adjacent after sorting.
            j = 1;

            //Remove Duplicates
            for (i = 1; i < np; i++)
                if ((pts[i, 0] != pts[j - 1, 0]) || (pts[i, 1] != pts[j - 1, 1]) || (pts[i, 2] != pts[j - 1, 2]))
                {
                    if (i != j)
                        for (int m = 0; m < 4; m++)
                            pts[j, m] = pts[i, m];
                    j++;
                }

            return j;
        }


        #region IVertexEnumerator Members

        public int Count
        {
            get { return npts; }
        }

        /// <summary>
        /// Current always carries an intensity, never a colour, so only HasA is true.
        /// </summary>
        public bool HasRGB
        {
            get { 
                return false;
            }
        }

        public bool HasA
        {
            get { return true; }
        }

        public bool IsFirst
        {
            get { return ptr==0; }
        }

        public int Segments
        {
            get { return 1; }
        }

        /// <summary>
        /// npts and ptr keep their values, so Count still reports the old number after Free.
        /// </summary>
        public void Free()
        {
            pts = null;
        } 
        /// <summary>
        /// Only segment 0 exists; any s above 0 gives -1.
        /// </summary>
        public int GetCount(int s)
        {
            if (s > 0) return -1;
            return Count;
        }
        #endregion

        #region IEnumerator Members

        public void Reset()
        {
            ptr = -1;
        }

        /// <summary>
        /// Builds a new FPointA on each read; the intensity is shifted left 16 bits, so 20000
        /// becomes 1,310,720,000.
        /// </summary>
        public object Current
        {
            get {
                if (ptr < 0 || ptr >= npts) return null;
                return new FPointA(pts[ptr, 0] * m_scale, pts[ptr, 1] * m_scale, pts[ptr, 2] * m_scale, 
                    pts[ptr, 3] << 16);
            }
        }

        public bool MoveNext()
        {
            ptr++;
            return ptr < npts;
        }

        #endregion
    }
}

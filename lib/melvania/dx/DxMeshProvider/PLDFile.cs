/*
 * Opens a point-library file, checks its tagged header chunks and loads the table of area headers,
 * then presents the points of all areas as one flat vertex sequence. The constructor fills the
 * origin, scale, LOD and bit-layout fields from chunk 0 and HAreas from chunk 1, then builds one
 * PLDArea per area with a back reference to this object. Reset, MoveNext and Current then load one
 * area's points at a time. Reader and stream stay open and shared until Close.
 */
using System;
using System.IO;
using melvania.DxExport;


namespace melvania.dx.DxMeshProvider
{
    public class PLDFile : IVertexEnumerator
    {
        public const int BBOX_SPHERE = 0;
        public const int BBOX_ALIGNEDBOX = 1;
        public const int BBOX_COMMONBOX = 2;
        FileStream fs;
        BinaryReader br;
        public int NAreas;
        public int MaxLOD;
        public int Scale;
        public double ScaleStep;
        public int OutUnit;
        public int format;
        public int x0, y0, z0;
        public int BitSum, BitPrio;
        public int LHArea; // length of area's header length

        // 4 bytes per header (can be changed)
        public uint[] HAreas;

        // otherwise, for PLD2 PointLibrary generatetion
        public PLDArea[] Areas; // can be refto memory block

        bool m_rgb; // RGB data is presented
        /// <summary>
        /// m_num indexes the current point in m_pts, m_narea is the area loaded into it and m_inseg
        /// is its point count; m_npt caches NPoints, with -1 meaning not yet summed.
        /// </summary>
        int m_num, m_narea = -1, m_npt = -1;
        FPointA[] m_pts;
        int m_inseg;

        public PLDFile(string fn)
        {
            fs = new FileStream(fn, FileMode.Open, FileAccess.Read);
            br = new BinaryReader((Stream)fs);

            int TAG = br.ReadInt32();
            // The whole top byte is masked out of the comparison, so only the low 24 bits must
            // match; bits 24..30 of the same word give the format number.
            int _mask = (0xFF << 24); // the top bit is ignored, as in format
            if ((TAG & ~_mask) != 0x444C50)
                throw new Exception("Wrong PLD File tag");
            format = (TAG >> 24) & 0x7F;

            TAG = br.ReadInt32();
            int len = br.ReadInt32();
            if (TAG != 0)
                throw new Exception("PLD File header is missing");
            int len2 = len / 4;
            // Format 3 and later add MaxLOD and ScaleStep, so the header must hold exactly 10 ints
            // instead of 8, after len is divided by 4 with truncation.
            int lhd = (format >= 3) ? 10 : 8;

            if (len2 != lhd)
                throw new Exception("PLD File header is corrupted");

            int[] HD = new int[len2];
            for (int i = 0; i < len2; i++)
            {
                HD[i] = br.ReadInt32();
            }
            OutUnit = HD[0];
            x0 = HD[1];
            y0 = HD[2];
            z0 = HD[3];
            Scale = HD[4];
            NAreas = HD[5];
            m_rgb = HD[6] == 15;
            BitSum = HD[6] + HD[7];
            BitPrio = HD[7];
            if (format >= 3)
            {
                MaxLOD = HD[8];
                // ScaleStep is stored as 16.16 fixed point: a raw value of 131072 gives 2.0, the
                // value older formats use.
                ScaleStep = HD[9]/65536.0;
            }
            else
            {
                MaxLOD = Scale;
                ScaleStep = 2.0; // old PLD values
            }
            if (NAreas < 0 || MaxLOD < 0)
                throw new Exception("PLD File header is corrupted");
            // площадки
            int abbox = (format >= 2) ? 13 : 4; // generic or simple
            // Format 2 with MaxLOD 4 gives 13 + 3 + 8 = 24 uints per area header. The sum is
            // formed in long so that a huge MaxLOD is rejected rather than overflowing.
            long lhArea = abbox + 3 + 2L * MaxLOD;
            if (lhArea > int.MaxValue)
                throw new Exception("PLD File header is corrupted");
            LHArea = (int)lhArea;
            TAG = br.ReadInt32();
            len = br.ReadInt32();
            // The length must equal LHArea * NAreas uints and fit in the rest of the file, which
            // keeps the int product used below in range and bounds the allocation.
            if (TAG != 1 || len < 0 || len % 4 != 0 || (long)LHArea * NAreas != len / 4
                || len > fs.Length - fs.Position)
                throw new Exception("PLD Areas header is missing or corrupted");
            HAreas = new uint[LHArea * NAreas];
            for (int i = 0; i < LHArea * NAreas; i++)
            {
                HAreas[i] = br.ReadUInt32();
            }
            Areas = new PLDArea[NAreas];
            for (int a = 0; a < NAreas; a++)
            {
                Areas[a] = new PLDArea(this, a);
            }
        }

        public PLDArea GetArea(int n)
        {
            return Areas[n];
        }

        public int[] ReadPart(uint up0, uint up1)
        {
            // Offsets are absolute byte positions, and (up1 - up0) / 4 ints are read, e.g. 100 to
            // 116 reads 4, with trailing bytes dropped. The shared stream is left after the last
            // int read.
            if (up1 < up0 || up1 > br.BaseStream.Length)
                throw new EndOfStreamException();
            int len = (int)((up1 - up0) >> 2);
            int[] pdat = new int[len];
            br.BaseStream.Seek(up0, SeekOrigin.Begin);
            for (int i = 0; i < len; i++)
            {
                pdat[i] = br.ReadInt32();
            }
            return pdat;
        }

        // SERVICE FUNCTIONS
        public void Close()
        {
            br.Close();
            fs.Close();
        }

        public int NPoints()
        {
            // The sum of GetNP(0) over every area is cached, and Reset does not clear it.
            if (m_npt != -1)
                return m_npt;
            int num = 0;
            foreach (PLDArea ar in Areas)
                num += ar.GetNP(0);
            m_npt = num;
            return num;
        }

        #region IVertexEnumerator Members

        public int Count
        {
            get { return NPoints(); }
        }

        public int Segments
        {
            get { return 1; }
        }

        public bool IsFirst
        {
            get { return m_num == 0; }
        }

        public virtual bool HasA
        {
            get
            {
                return true; // curves
            }
        }

        public virtual bool HasRGB
        {
            get
            {
                return m_rgb;
            }
        }

        public int GetCount(int s)
        {
            // Any s up to 1, including negative values, returns the full count; a larger s gives
            // -1.
            if (s > 1)
                return -1;
            return NPoints();
        }

        public void Free() { }

        public int Length()
        {
            return NPoints();
        }

        public object Current
        {
            get { return m_pts[m_num]; }
        }

        public void Reset()
        {
            m_num = -1; // beforestart
            m_narea = -1;
            m_pts = null;
            m_inseg = 0;
        }

        public bool MoveNext()
        {
            m_num++;
            // When the current buffer is used up, areas with zero points are skipped: with areas
            // of 3, 0 and 2 points, area 1 is passed over after area 0's points. A fresh instance
            // works without Reset, since m_inseg starts at 0.
            if (m_num >= m_inseg)
            {
                do 
                {
                    if ((++m_narea) >= Areas.Length)
                        return false;
                    m_inseg = Areas[m_narea].GetNP(0);
                } while (m_inseg == 0);
                m_pts = new FPointA[m_inseg];
                Areas[m_narea].ReadPoints(m_pts, 0);
                m_num = 0;
            }
            return true;
        }


        #endregion
    }
}

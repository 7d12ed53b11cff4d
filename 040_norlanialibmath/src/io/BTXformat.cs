/*
 * Opens a BTX point-scan file and reads its points column by column. ReadBTXHelper.OpenFile checks
 * the leading tag and version, then passes the open BinaryReader to ReadBTXv2. The ReadBTXv2
 * constructor reads the 256-byte header and transform matrix, then walks every section header to
 * build a table of file offsets and column ranges. Reads then go through the current section one
 * column at a time, with columns loaded in blocks into an 8 MiB byte buffer. Each column is
 * decoded into a shared int array (six ints per point), which ReadNextSegmentFloat can turn into
 * transformed, unit-scaled BTXPoint values.
 */
using System;
using System.Linq;
using System.IO;
using norlania.lib.math.geom;

namespace norlania.lib.math.io
{
    public class BTXformat
    {
        /// <summary>
        /// The low 24 bits of the first int in the file must equal this value.
        /// </summary>
        public const int btxV  = 5788738;//$585442;
        /// <summary>
        /// Each versioned tag equals btxV plus the version number shifted left by 24. For example,
        /// btxV3 - btxV = 3 &lt;&lt; 24 = 50331648.
        /// </summary>
        public const int btxV2 = 39343170;//$2585442;
        public const int btxV3 = 56120386;//$3585442;
        public const int btxV5 = 89674818; //$5585442;
        public const int btxV6 = 106452034;//$6585442;

    }

    public class ReadBTXHelper
    {
        public const int READBTX_AMP = 0;
        public const int READBTX_RGB = 1;
        public const int LBtxPoint = 6;
        /// <summary>
        /// Open btx file and define correct version
        /// </summary>
        /// <param name="_fileName"></param>
        /// <returns></returns>
        public static IReadBTX OpenFile(string _fileName)
        {
            BinaryReader br = null;
            try
            {
                // On success the reader is owned by the returned ReadBTXv2, and its Close releases
                // it.
                br = new BinaryReader(new FileStream(_fileName, FileMode.Open, FileAccess.Read));
                int vv = br.ReadInt32();
                if ((vv&0xffffff) != BTXformat.btxV)
                    throw new Exception(string.Format("Wrong tag {0:X} in BTX",vv));
                // The top byte of the tag holds the version number. Versions 2, 3, 5 and 6 all use
                // the same reader class.
                int v = vv>>24;
                if (v == 2 || v == 3 || v == 5 || v==6) 
                    return new ReadBTXv2(br, v);
                throw new Exception("Only BTX v2, 3, 5 or 6 are supported");
            }
            catch
            {
                // This also covers exceptions thrown by the ReadBTXv2 constructor while it scans
                // the header, so the file is not left open.
                if (br != null) br.Close();
                throw;
            }
        }
    }

    /// <summary>
    /// Read btx file with v.2 or above. Interface based on hybrid matrix functions
    /// </summary>
    internal class ReadBTXv2 : IReadBTX
    {
        /// <summary>
        /// When true, ReadNextSegment stops at the end of each section, and the caller must move on
        /// with StartNewSection.
        /// </summary>
        public bool UseSections {private get; set; }
        public bool ApplyMatrix { private get; set; }
        public bool ApplyUnits { private get; set; }
        /// <summary>
        /// This many empty columns are placed between sections in the column numbering used by
        /// NColumns, StartNewSection, ReadNextSegment and Seek.
        /// </summary>
        public int GapWidth { private get; set; }
        public int ReadMode {private get;set;}
        private BinaryReader m_br;
        private long m_FileLength;
        int m_version;
        /// <summary>
        /// Sections whose single column is larger than this buffer are rejected in StartReadBTX,
        /// because a whole column must fit in one buffer load.
        /// </summary>
        int m_buflen = 8 * 1024 * 1024;//default buffer size for std-camera
        /// <summary>
        /// Each point is 16 bytes, or 20 bytes in version 6 where a fifth int carries colour.
        /// </summary>
        int m_lpt;//point length in bytes

        int m_ncoils;//total new coils in file
        int m_NAreas;
        /// <summary>
        /// m_cl0 and m_cl1 mark the window of columns [m_cl0, m_cl1) currently held in m_buf.
        /// m_curCoil is the next column to decode within m_curArea.
        /// </summary>
        int m_curArea, m_cl0, m_cl1, m_curCoil;
        SectPtr[] m_sects;
        byte[] m_buf;
        public bool HaveRGB { get; private set; }
        public int NSegments { get { return m_ncoils; } }
        /// <summary>
        /// Sections are counted after empty ones are dropped. For example, 3 sections of 100
        /// columns with GapWidth 8 give 300 + 2*8 = 316.
        /// </summary>
        public int NColumns { get { return m_ncoils + (m_NAreas - 1) * GapWidth; } }
        public int NSections { get { return m_NAreas; } }
        public int MaxHSect { get; private set; }
        public int YMin { get; private set; }
        public int YMax { get; private set; }
        public double DX { get; private set; }
        public double DY { get; private set; }

        public long NPoints { get; private set; }
        public double[,] Matr { get; private set; }
        public int Units { get; private set; }
        /// <summary>
        /// This is reused by every ReadNextSegment call, so the returned array is overwritten by
        /// the next read. m_fpts is shared in the same way.
        /// </summary>
        int[] m_pts;
        BTXPoint[] m_fpts;
        internal ReadBTXv2(BinaryReader _br, int _version)
        {
            UseSections = false;
            ApplyMatrix = true;
            ApplyUnits = true;
            GapWidth = 8;
            ReadMode = ReadBTXHelper.READBTX_AMP;
            m_br = _br;
            m_version = _version;
            if (m_version == 6) m_lpt = 20;
            else m_lpt = 16;
            m_FileLength = m_br.BaseStream.Length;

            m_buf = new byte[m_buflen];
            StartReadBTX();
        }
        private unsafe void StartReadBTX()
        {
            const int hd_len = 16;
            // hd[0] is left unused because OpenFile has already consumed the tag. Reading 63 more
            // ints completes the 256-byte header.
            int N=64;//up to 256(!) bytes in header
            int[] hd = new int[N];

            //read first mini-header
            for (int i = 1; i < N; i++)
                hd[i] = m_br.ReadInt32();

            #region Set up common parameters
            Matr = new double[4, 4];
            m_NAreas = hd[1];
            NPoints = (uint)hd[2];
            Units = hd[3];
            // DX and DY are fixed-point values from the header, scaled by 2880 / 2^31.
            DX = hd[4] / (2147483648.0 / 2880);
            DY = hd[5] / (2147483648.0 / 2880);
            if (Units == 20 || Units == 42) Units = 1000000;//zip-file
#pragma warning disable 252, 253
            HaveRGB = m_version == 3 || m_version == 6;
#pragma warning restore 252, 253
            if (m_version != 2)
            {
                fixed (int* x = hd)
                {
                    // For versions other than 2, ints 16 to 47 of the header are reinterpreted as
                    // 16 doubles and stored row by row into Matr. Version 2 gets the identity
                    // matrix instead.
                    double* mm = (double*)(x + 16);
                    for (int i = 0; i < 16; i++)
                        Matr[i / 4, i % 4] = mm[i];
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                    Matr[i, i] = 1;
            }
            #endregion
            #region Enumerate sections
            m_sects = new SectPtr[m_NAreas];
            int c = 0;
            m_ncoils = 0;
            MaxHSect = 0;
            YMin = int.MaxValue;
            YMax = 0;
            for (int k = 0; k < m_NAreas; k++)
            {
                long offset = m_br.BaseStream.Position;
                // Each section starts with a 16-int header, followed by nc columns of hc points
                // each.
                N = hd_len;
                // This stops early, keeping the sections found so far, if a full section header
                // would not fit before the end of the file.
                if (offset + N * 4 >= m_FileLength) break;
                for (int i = 0; i < N; i++)
                    hd[i] = m_br.ReadInt32();
                int nc = hd[6];
                int hc = hd[7];
                int y = hd[9];
                int res = hd[5];
                // The start row is rounded to the nearest multiple of the section resolution. For
                // example, y = 250 and res = 100 give (250 + 50) / 100 = 3.
                y = (y + res / 2) / res;
                // Sections whose hd[2] is zero get no table entry and add no columns. The seek
                // below still skips their data.
                if (hd[2] != 0)
                {
                    if (nc < 0 || hc < 0 || (long)hc * m_lpt > m_buflen)
                        throw new InvalidDataException(string.Format("Wrong section size {0}x{1} in BTX", nc, hc));
                    m_sects[c].Offset = offset + N * 4;
                    m_sects[c].NCoils = nc;
                    m_sects[c].LCoil = hc;
                    m_sects[c].StartCoil = m_ncoils;
                    m_sects[c].DCoil = y;
                    c++;
                    MaxHSect = Math.Max(MaxHSect, hc);
                    YMin = Math.Min(YMin, y);
                    YMax = Math.Max(YMax, y + hc);
                    m_ncoils += nc;
                }
                // This skips the point data so the stream lands on the next section header,
                // whether or not the section was kept.
                m_br.BaseStream.Seek((long)m_lpt * hc * nc, SeekOrigin.Current);
            }
            // From here on, m_NAreas counts only the kept sections, which the column numbering and
            // Seek rely on.
            m_NAreas = c;
            // reserve points buffer to avoid lo boundary access
            m_pts = new int[MaxHSect * 6];
            m_fpts = new BTXPoint[MaxHSect];
            // Starting at -1 makes the first StartNewSection or ReadNextSegment call advance to
            // section 0.
            m_curArea = -1;
            #endregion
        }

        public bool StartNewSection(out int startcolumn, out int ystart, out int ncolumns, out int height)
        {
            startcolumn = 0; ystart = 0; ncolumns = 0; height = 0;
            // This increments the section index and returns false once all sections have been
            // visited. The buffer is not loaded here; ReadNextSegment loads it because m_curCoil
            // equals m_cl1 (both 0).
            if ((m_curArea = m_curArea + 1) == m_NAreas) return false;
            m_br.BaseStream.Seek(m_sects[m_curArea].Offset, SeekOrigin.Begin);
            m_cl0 = m_cl1 = m_curCoil = 0;
            startcolumn = m_sects[m_curArea].StartCoil + GapWidth * m_curArea + m_curCoil;
            height = m_sects[m_curArea].LCoil;
            ystart = m_sects[m_curArea].DCoil;
            ncolumns = m_sects[m_curArea].NCoils;
            return true;
        }
        /// <summary>
        /// Read next reagion. Gaps are filled automatically! Negative points are rare, but possible
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="ystart"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public unsafe bool ReadNextSegment(out int[] buffer, out int column, out int ystart, out int length)
        {
            buffer = null;
            column = 0; ystart = 0; length = 0;
            //read new section
            if (m_curArea < 0 || m_curCoil == m_sects[m_curArea].NCoils)
            {
                if(UseSections)return false;
                bool res = StartNextSection();
                if (!res) return false;
            }
            else if (m_curCoil == m_cl1) ReadNextBuffer();


            buffer = m_pts;
            column = m_sects[m_curArea].StartCoil + GapWidth * m_curArea + m_curCoil;
            length = m_sects[m_curArea].LCoil;
            ystart = m_sects[m_curArea].DCoil;

            // This is the byte offset of the current column within the buffered window, which
            // starts at column m_cl0.
            int off = (m_curCoil - m_cl0) * length * m_lpt;
            fixed (byte* x = m_buf)
            {
                int* p = (int*)(x + off);
                for (int y = 0; y < length; y++)
                {
                    // Each output point takes six ints: x, y, z, flags, then amplitude or packed
                    // colour. The sixth slot is not written here.
                    int xy = 6 * y;

                    m_pts[xy] = *p;
                    m_pts[xy + 1] = *(p + 1);
                    m_pts[xy + 2] = *(p + 2);
                    int u = *(p + 3);//flags + intensity for v.3
                    // XOR with 3 flips the two lowest flag bits.
                    u ^= 3;
#pragma warning disable 252, 253
                    int b = 0, g = 0, r = 0;
                    if (m_version != 3)
                    {
                        // For versions other than 3, the low 16 bits of the fourth int are the
                        // flags, and the high 16 bits (sign-extended by the shift) become the
                        // amplitude.
                        m_pts[xy + 3] = u & 65535;
                        u >>= 16;
                        if (m_version == 6)
                        {
                            b = (*(p + 4) >> 24) & 255;
                            g = (*(p + 4) >> 16) & 255;
                            r = (*(p + 4) >> 8) & 255;
                        }
                    }
                    else
                    {
                        // In version 3, the fourth int packs colour in its top three bytes and
                        // flags in its low byte.
                        m_pts[xy + 3] = u & 255;
                        b = (u >> 24) & 255;//BBBBBBBBGGGGGGGGRRRRRRRRLLLLLLLL
                        g = (u >> 16) & 255;
                        r = (u >> 8) & 255;
                    }
                    if (ReadMode == ReadBTXHelper.READBTX_AMP)
                    {
                        if (m_version != 3)
                        {
                            // The amplitude is squared and divided by 0.8192. For example, u =
                            // 1024 gives 1048576 / 0.8192 = 1280000.
                            m_pts[xy + 4] = (int)(u * u / 0.8192 + 0.5);
                        }
                        else
                            m_pts[xy + 4] = (b * b * 30 + g * g * 59 + r * r * 11) * 200;//4-byte for .NET alpha color compatibility
                    }
#pragma warning restore 252, 253
                    else
                    {
                        if (m_version != 3 && m_version != 6)
                        {
                            // Without colour, a grey value is made by repeating u >> 7 in three
                            // bytes. For example, u = 25600 gives 200 * 0x10101 = 0xC8C8C8.
                            int bb = u >> 7;
                            m_pts[xy + 4] = bb * 0x10101;
                        }
                        else
                        {
                            double amp0 = m_version == 3 ? (b * b * 30 + g * g * 59 + r * r * 11) * 200.0 : u * (double)u / 0.8192 + 0.5;
                            // The amplitude is scaled to at most 1 and becomes alpha. For example,
                            // amp0 = 655360000 is half of 32768*40000, so alpha = 127.
                            double amp = Math.Min(1, amp0 / (32768 * 40000));
                            int alpha = Math.Min(255, (int)(amp * 255));
                            m_pts[xy + 4] = alpha << 24 | b << 16 | g << 8 | r;
                        }
                    }

                    // Bit 4 (read as Empty3D) is set when the raw x, y and z are all zero.
                    // ReadNextSegmentFloat then leaves such points untransformed.
                    if ((*p | *(p + 1) | *(p + 2)) == 0) m_pts[xy + 3] |= 4;
                    // A raw fourth int of zero has bit 2 set by the XOR above, and this line
                    // clears it again.
                    if (*(p + 3) == 0) m_pts[xy + 3] &= ~2;


                    // This advances by one point: 4 ints, or 5 in version 6.
                    p += m_lpt / 4;
                }
#pragma warning restore 252, 253
            }
            m_curCoil++;
            return true;
        }
        public bool ReadNextSegmentFloat(out BTXPoint[] buffer, out int column, out int ystart, out int length)
        {
            buffer = null;
            int[] pts;
            bool res = ReadNextSegment(out pts, out column, out ystart, out length);
            if (!res) return false;
            buffer = m_fpts;
            for (int y = 0; y < length; y++)
            {
                int xy = y * 6;
                double x = pts[xy];
                double yy = pts[xy + 1];
                double z = pts[xy + 2];
                if ((pts[xy + 3] & 4) == 0)
                {
                    if (ApplyMatrix)
                    {
                        // The point is treated as a row vector [x y z 1] times Matr, so row 3
                        // holds the translation.
                        double x0 = x * Matr[0, 0] + yy * Matr[1, 0] + z * Matr[2, 0] + Matr[3, 0];
                        double y0 = x * Matr[0, 1] + yy * Matr[1, 1] + z * Matr[2, 1] + Matr[3, 1];
                        double z0 = x * Matr[0, 2] + yy * Matr[1, 2] + z * Matr[2, 2] + Matr[3, 2];
                        x = x0; yy = y0; z = z0;
                    }
                    if (ApplyUnits)
                    {
                        // Dividing by Units turns the integer file coordinates into the scale
                        // given by the header's unit value.
                        x /= Units; yy /= Units; z /= Units;
                    }
                }
                buffer[y].X = x;
                buffer[y].Y = yy;
                buffer[y].Z = z;
                buffer[y].Flags = pts[xy + 3];
                buffer[y].Intensity = pts[xy + 4];
            }
            return true;
        }
        /// <summary>
        /// Read next reagion. compatibility version
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public bool ReadNextSegment(out int[] buffer)
        {
            int a, b, c;
            return ReadNextSegment(out buffer, out a, out b, out c);
        }
        public bool ReadNextSegmentFloat(out BTXPoint[] buffer)
        {
            int a, b, c;
            return ReadNextSegmentFloat(out buffer, out a, out b, out c);
        }

        private void ReadNextBuffer()
        {
            int lc = m_sects[m_curArea].LCoil;
            // This loads as many whole columns as fit in m_buf, capped at the columns left in the
            // section. For example, LCoil 1000 at 16 bytes per point is 16000 bytes per column, so
            // 524 columns are loaded.
            int nc = Math.Min(
                m_sects[m_curArea].NCoils - m_cl1,
                m_buflen / (lc * m_lpt));
            m_cl0 = m_cl1; m_cl1 += nc;
            m_br.Read(m_buf, 0, lc * m_lpt * nc);

        }
        private bool StartNextSection()
        {
            if ((m_curArea = m_curArea + 1) == m_NAreas) return false;
            m_br.BaseStream.Seek(m_sects[m_curArea].Offset, SeekOrigin.Begin);
            // Setting m_cl1 to 0 makes ReadNextBuffer start its window at column 0 of the new
            // section.
            m_cl1 = m_curCoil = 0;
            ReadNextBuffer();
            return true;
        }
        /// <summary>
        /// BTX-specific: seek point is going to the zero of the section
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public bool Seek(int column)
        {
            // A binary search finds the last section whose first column (StartCoil plus gap
            // offset) is less than or equal to column. This relies on sections being stored in
            // ascending column order.
            if (column >= NColumns) return false;
            //find respective section up to the column
            int l0 = -1;
            int lh = m_NAreas;
            while (lh - l0 > 1)
            {
                int lc = (l0 + lh) >> 1;
                if (column < m_sects[lc].StartCoil + lc * GapWidth) lh = lc; else l0 = lc;
            }
            if (l0 < 0) return false;
            m_curArea = l0;
            int L = m_sects[l0].LCoil;
            int c0 = column - m_sects[l0].StartCoil - l0 * GapWidth;
            // Columns within a section are stored one after another, so column c0 starts L * c0
            // points after the section data offset.
            long addr = m_sects[l0].Offset + (long)L * c0 * m_lpt;
            m_br.BaseStream.Seek(addr, SeekOrigin.Begin);
            // This makes the buffer window start at c0, so the next ReadNextSegment decodes column
            // c0 first.
            m_cl1 = m_curCoil = c0;
            ReadNextBuffer();
            return true;
        }
        public void Reset() { Seek(0); }

        public void Close()
        {
            if (m_br != null) m_br.Close();
            m_br = null;
        }
    }
    public struct BTXPoint
    {
        public double X, Y, Z;
        public int Flags;
        public int Intensity;
        /// <summary>
        /// Flag bit 2 as it stands after ReadNextSegment's XOR and zero check.
        /// </summary>
        public bool Empty2D { get { return (Flags & 2) != 0; } }
        /// <summary>
        /// ReadNextSegment sets this bit when the raw x, y and z were all zero.
        /// </summary>
        public bool Empty3D { get { return (Flags & 4) != 0; } }
    }
}

/*
 * Reads a mesh from a binary stream and picks the format from its leading int. One format is
 * tagged chunks holding integer vertices, index triangles and optional per-point colours. Another
 * holds float vertices and index polygons separated by negatives, which ConvertIVtoTriangles turns
 * into a rotated, sorted triangle list. The third format is handed to a separate reader. Counts
 * are checked against the rest of the stream before arrays are allocated. NormalItem packs and
 * unpacks normal vectors as 24-bit ints or as colours.
 */
using System;
using System.IO;

using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.DxExport
{
    public class ReadMeshFile
    {
        /// <summary>
        /// Reads the layout whose first int is the vertex count, already read by ReadMesh and
        /// passed in as Word0. Next come the index count, three floats per vertex and then 32-bit
        /// indices. On a failed check it returns false, and ps may already be allocated by then.
        /// </summary>
        static private bool ReadIVMesh(BinaryReader fp, int Word0, out int lp, out MemFPT ps, out int LFcs, out MemIF Fcs)
        {
            lp = Word0;
            ps = null;
            LFcs = 0;
            Fcs = null;
            int fslen = fp.ReadInt32();
            long remaining = fp.BaseStream.Length - fp.BaseStream.Position;
            // The check runs in long arithmetic so that huge or negative counts fail instead of
            // overflowing. For example, 100 vertices and 50 indices need 1400 bytes left in the
            // stream.
            if (lp < 0 || fslen < 0 || 12L * lp + 4L * fslen > remaining) return false;
            ps = new MemFPT(lp);
            MemI fs = new MemI(fslen);

            FPoint pt = new FPoint();
            for (int i = 0; i < lp; i++)
            {
                pt.X = fp.ReadSingle();
                pt.Y = fp.ReadSingle();
                pt.Z = fp.ReadSingle();
                ps[i] = pt;
            }

            for (int i = 0; i < fslen; i++)
            {
                int v = fp.ReadInt32();
                // Indices past the vertex range are rejected. Negative values pass because they
                // separate polygons.
                if (v >= lp) return false;
                fs[i] = v;
            }
            ConvertIVtoTriangles(fslen, fs, out LFcs, out Fcs);

            return true;
        }

        /// <summary>
        /// Input is a list of index strips separated by negatives; each strip of n indices yields
        /// n-2 triangles, so NTr is NF minus three per separator and minus two for an unterminated last strip.
        /// </summary>
        public static void ConvertIVtoTriangles(int NF, MemI F, out int NTr, out MemIF fs)
        {
            // Example: for F = [0,1,2,3,-1,4,5,6], NTr = 8 - 3 - 2 = 3.
            NTr = NF;
            int i; 
            for (i = 0; i < NF; i++) if (F[i] < 0) NTr -= 3;
            if (NF > 0 && F[NF - 1] >= 0) NTr -= 2;
            if (NTr < 0) NTr = 0;

            fs = new MemIF(NTr);

            int j = 0;
            i = 0;
            // Each polygon becomes a fan around its first index. In the example, 0,1,2,3 gives
            // (0,2,1) and (0,3,2), and 4,5,6 gives (4,6,5). Every triangle swaps its second and
            // third index, which reverses the winding.
            while (i + 2 < NF)
            {
                int vi0 = F[i++];
                int vi1 = F[i++];
                int vi2 = F[i++];
                // The inner loop reads the separator as vi2 and stops, so the next outer pass
                // starts just after it. The j < NTr test keeps malformed input, such as adjacent
                // separators, from writing past fs.
                while (vi2 >= 0 && j < NTr)
                {
                    IntFace tr = fs[j];
                    tr.Set(vi0, vi2, vi1);
                    fs[j++] = tr;
                    vi1 = vi2;
                    if (i >= NF) break; 
                    vi2 = F[i++];
                }
            }
            SortFaces(NTr, fs);
        }

        /// <summary>
        /// Rotates each face until v1 holds its largest index; this keeps the cyclic order and so
        /// the winding, e.g. (0,3,2) becomes (3,2,0). It then orders the faces with IntFaceComparer
        /// and copies them back into vi.
        /// </summary>
        private static void SortFaces(int NTr, MemIF vi)
        {
            IntFace[] res = new IntFace[NTr];
            IntFace w = new IntFace();
            for (int i = 0; i < NTr; i++)
            {
                w = vi[i];
                while (w.v1 < w.v2 || w.v1 < w.v3)
                {
                    int t = w.v1;
                    w.v1 = w.v2;
                    w.v2 = w.v3;
                    w.v3 = t;
                }
                res[i] = w;
            }
            Array.Sort(res, new IntFaceComparer());
            for (int i = 0; i < NTr; i++) vi[i] = res[i];
        }

        #region Reading
        public static bool ReadMesh(BinaryReader fp, out MeshPart[] mesh, out int rgb)
        {
            rgb = 0;
            mesh = null;
            bool res = false;
            int q;

            // The leading int is one of three format tags, or in the default case the vertex count
            // of the fan-index layout.
            q = fp.ReadInt32();
            switch (q)
            {
                case 0x248534D:
                    mesh = new MeshPart[1];
                    mesh[0] = new MeshPart();
                    res = ReadTrgMesh(fp, out mesh[0].NV, out mesh[0].V, out mesh[0].VC,
                             out mesh[0].NF, out mesh[0].F, out rgb);
                    break;

                case 0x348534D:
                    mesh = ReadSepMeshDX.Read(fp);
                    res = mesh != null;
                    break;
                // This tag is recognised but not read, so the result is false and mesh stays null.
                case 0x148534D:
                    break;

                default:
                    mesh = new MeshPart[1];
                    mesh[0] = new MeshPart();
                    res = ReadIVMesh(fp, q, out mesh[0].NV, out mesh[0].V, out mesh[0].NF, out mesh[0].F);
                    break;
            }
            return res;
        }

        public static bool ReadTrgMesh(BinaryReader fp, out int LPts, out MemFPT Pts, out MemI PCol,
                                       out int LFcs, out MemIF Fcs, out int _rgb)
        {
            LPts = LFcs = 0; Pts = null; PCol = null; Fcs = null; _rgb = 0;

            // Reads tag and length pairs until the stream ends. The header chunk must come first,
            // because the vertex and face checks need the counts it sets. A stream without a
            // vertex chunk still returns true, with Pts null.
            long FLen = fp.BaseStream.Length;
            while (fp.BaseStream.Position < FLen)
            {
                int Tag = fp.ReadInt32();
                int Len = fp.ReadInt32();
                switch (Tag)
                {
                    // Header
                    case 0:
                        if (Len < 8) return false;
                        // Len is in bytes. The first two ints are counts, an optional third is the
                        // base colour, and any further ints are skipped.
                        int LHed = Len / 4;
                        if (LHed < 2) return false;
                        LPts = fp.ReadInt32();
                        LFcs = fp.ReadInt32();
                        if (LHed >= 3)
                        {
                            _rgb = fp.ReadInt32();
                            for (int i = 3; i < LHed; i++) fp.ReadInt32();
                        }
                        break;

                    // Vertices
                    case 1:
                        // The chunk must hold exactly three 32-bit ints per vertex and must fit in
                        // the rest of the stream. The integer coordinates are stored into float
                        // fields.
                        if (LPts <= 0 || Len != 12L * LPts || Len > FLen - fp.BaseStream.Position) return false;
                        Pts = new MemFPT(LPts);
                        FPoint P = new FPoint();
                        for (int i = 0; i < LPts; i++)
                        {
                            P.X = fp.ReadInt32();
                            P.Y = fp.ReadInt32();
                            P.Z = fp.ReadInt32();
                            Pts[i] = P;
                        }
                        break;
                        
                    // Faces
                    case 2:
                        if (LFcs <= 0 || Len != 12L * LFcs || Len > FLen - fp.BaseStream.Position) return false;
                        Fcs = new MemIF(LFcs);
                        IntFace F = new IntFace();
                        for (int i = 0; i < LFcs; i++)
                        {
                            F.v1 = fp.ReadInt32();
                            F.v2 = fp.ReadInt32();
                            F.v3 = fp.ReadInt32();
                            // Casting to uint turns negative indices into huge values, so one
                            // comparison rejects both negative and too-large indices.
                            if ((uint)F.v1 >= (uint)LPts || (uint)F.v2 >= (uint)LPts || (uint)F.v3 >= (uint)LPts)
                                return false;
                            Fcs[i] = F;
                        }
                        break;

                    // Index colours
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        // Colour chunks use the point count and base colour from the header, so
                        // they must come after it.
                        PCol = ReadColor(fp, LPts, Tag, Len, _rgb);
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// These split a byte into its high and low nibble. Callers multiply a nibble by 17 to
        /// stretch 0..15 to 0..255 (15*17 = 255).
        /// </summary>
        static private int HighBits(int x) { return (x >> 4); }
        static private int LowBits(int x) { return (x & 0xf); }                
       
        static private int MakeRGBColor(int r, int g, int b)
        {
            return (r << 16) + (g << 8) + b;
        }

        /// <summary>
        /// Scales each channel of rgb by x/255. For example, white 0xFFFFFF with x = 136 gives
        /// 0x888888.
        /// </summary>
        static private int MakeMonoColor(int rgb, int x)
        {
            int r = ((rgb >> 16) * x) / 255;
            int g = (((rgb >> 8) & 255) * x) / 255;
            int b = ((rgb & 255) * x) / 255;
            return MakeRGBColor(r, g, b);
        }

        /// <summary>
        /// Decodes one colour per point from a colour chunk. Tag 4 packs two 4-bit grey levels per
        /// byte, low nibble first, and tag 5 stores one 8-bit grey per point. Tag 6 packs two 4-bit
        /// RGB colours into three bytes, and tag 7 stores one 24-bit colour per point with the blue
        /// byte first. Grey levels scale the base colour, which becomes white when it is zero.
        /// </summary>
        public static MemI ReadColor(BinaryReader fp, int LPts, int tag, int len, int _rgb)
        {
            if (_rgb == 0) _rgb = 0xFFFFFF;
            int pts = 1, tb = 1;
            MemI res = null;
            switch (tag)
            {
                case 4: pts = 2; break;
                case 6: pts = 2; tb = 3; break;
                case 7: tb = 3; break;
            }
            if (LPts < 0) return null;
            // rl is the number of bytes the points need, rounded up. For tag 6 with 5 points it is
            // (3*5 + 1) / 2 = 8, so the last single point gets two bytes.
            long rl = ((tb * (long)LPts) + pts - 1) / pts;
            if (len < rl || len > fp.BaseStream.Length - fp.BaseStream.Position) return null;

            res = new MemI(LPts);
            int[] w = new int[3];
            int wptr = 0;

            for (int i = 0; i < LPts; i += pts)
            {
                // Reads a group of tb bytes but never past rl. A trailing odd point of tag 6
                // therefore reads only w[0] and w[1], and the continue below skips its second
                // colour.
                for (int j = 0; j < tb && wptr < rl; wptr++, j++)
                    w[j] = fp.ReadByte();

                switch (tag)
                {
                    case 4:
                        res[i] = MakeMonoColor(_rgb, LowBits(w[0]) * 17);
                        if (i + 1 < LPts) res[i + 1] = MakeMonoColor(_rgb, HighBits(w[0]) * 17);
                        break;

                    case 5:
                        res[i] = MakeMonoColor(_rgb, w[0]);
                        break;

                    case 6:
                        res[i] = MakeRGBColor(LowBits(w[1]) * 17, HighBits(w[0]) * 17, LowBits(w[0]) * 17);
                        if (i + 1 >= LPts) continue;
                        res[i + 1] = MakeRGBColor(HighBits(w[2]) * 17, LowBits(w[2]) * 17, HighBits(w[1]) * 17);
                        break;

                    case 7:
                        res[i] = MakeRGBColor(w[2], w[1], w[0]);
                        break;
                }
            }
            // мусор
            for (; wptr < len; wptr++)
                fp.ReadByte();
            return res;
        }
        #endregion
    }
    /// <summary>
    /// Packs unit vectors into 24-bit ints, one signed byte per axis with x in the lowest byte.
    /// Colours hold each axis offset by 128. Inverse functions are given for both forms.
    /// </summary>
    public struct NormalItem
    {
        // compute normal in [-1,1] with L2 norm
        public static int CvtNormal(double x, double y, double z)
        {
            // Scales the vector to length 127. For example, (-1,0,0) gives X = -127, which is
            // stored as byte 0x81, so the result is 0x81. A zero vector packs to 0.
            double len = MyMath.pyth(x, y, z) / 127;
            if (len == 0) return 0;
            int X = (byte)(sbyte)(x / len);
            int Y = (byte)(sbyte)(y / len);
            int Z = (byte)(sbyte)(z / len);
            int L = (Z << 16) + (Y << 8) + X;
            return L;
        }

        public static System.Drawing.Color Normal2Color(double x, double y, double z)
        {
            double len = MyMath.pyth(x, y, z) / 127;
            if (len == 0) return System.Drawing.Color.FromArgb(128, 128, 128);
            // Components land in 1..255, and a zero vector maps to mid-grey.
            int X = (int)(x / len) + 128;
            int Y = (int)(y / len) + 128;
            int Z = (int)(z / len) + 128;
            return System.Drawing.Color.FromArgb(X, Y, Z);
        }

        public static void GetNormal(int val, out double x, out double y, out double z)
        {
            // Sign-extends each byte back, so 0x81 in the low byte gives x = -1.
            x = (sbyte)(val & 0xFF) / 127.0;
            y = (sbyte)((val >> 8) & 0xFF) / 127.0;
            z = (sbyte)((val >> 16) & 0xFF) / 127.0;
        }

        public static void Normal2Color(System.Drawing.Color val, out double x, out double y, out double z)
        {
            x = (val.R - 128) / 127.0;
            y = (val.G - 128) / 127.0;
            z = (val.B - 128) / 127.0;
        }
    }
}

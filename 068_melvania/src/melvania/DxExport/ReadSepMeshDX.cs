/*
 * Reads a chunked binary mesh: a header with a type, a header size and counts, then chunks of type
 * 1 (texture records) or type 2 (one mesh part each). ReadSepMesh checks the header and serves
 * parts one at a time, storing the texture chunks it passes on the way. ReadSepMeshDX.Read pulls
 * NParts parts into MeshPart objects and expands sparse normals into per-vertex arrays. It looks
 * textures up only after all parts are read, so a texture chunk placed after the part that uses it
 * is still found, provided it comes before the last part.
 */
using System;
using System.IO;
using norlania.lib.math;
using norlania.lib.math.geom;
using System.Collections;

namespace melvania.DxExport
{
    public class ReadSepMeshDX
    {
        /// <summary>
        /// Returns null if the stream ends before NParts parts are found, and throws on a normal
        /// whose vertex index is out of range. Reading always starts at offset 4, because the
        /// constructor seeks there.
        /// </summary>
        public static MeshPart[] Read(BinaryReader fp)
        {
            ReadSepMesh rsm = new ReadSepMesh(fp);
            // Texture numbers for each part, resolved after the loop.
            int[] tx = new int[rsm.NParts];
            MeshPart[] res = new MeshPart[rsm.NParts];
            for (int i = 0; i < rsm.NParts; i++)
            {
                int NN = 0;
                MemI Norm = null;
                res[i] = new MeshPart();
                if (!rsm.GetNextMeshPart(out res[i].NV, out res[i].V, out res[i].NF, out res[i].F,
                     out NN, out Norm, out tx[i])) return null;
                // Every flag starts true and is cleared for each vertex that has a stored normal,
                // so a true ActiveNorm marks a vertex with no normal from the file.
                if (Norm != null)
                {
                    res[i].Norm = new MemFPT(res[i].NV);
                    res[i].ActiveNorm = new BitArray(res[i].NV);
                    for (int m = 0; m < res[i].NV; m++) res[i].ActiveNorm[m] = true;
                    
                    // Norm holds NN pairs of (vertex index, encoded normal); for s=2 the index is
                    // Norm[4] and the code is Norm[5].
                    for (int s = 0; s < NN; s++)
                    {
                        double xs, ys, zs;
                        NormalItem.GetNormal(Norm[s * 2 + 1], out xs, out ys, out zs);
                        int vNN = Norm[s * 2];
                        if (vNN < 0 || vNN >= res[i].NV)
                            throw new Exception("Corrupted Spearated Mesh");
                        FPoint nor = new FPoint(xs, ys, zs);
                        res[i].Norm[vNN] = nor;
                        res[i].ActiveNorm[vNN] = false;
                    }
                }
            }
            // A texture number of 0 or below means no texture; a valid number whose chunk was
            // never read yields null.
            for (int i = 0; i < res.Length; i++)
                res[i].Tex = (tx[i] > 0) ? rsm.GetTexturePart(tx[i]) : null;
            return res;
        }

        
    }

    public class TexturePart
    {
        public int Type;
        public int TextId;
        /// <summary>
        /// The position and UV properties read Data[0] to Data[7], so a chunk with fewer ints
        /// throws when they are used.
        /// </summary>
        public int[] Data;
        /// <summary>
        /// Fixed point with 30 fractional bits, so Data[0] = 1&lt;&lt;29 gives X0 = 0.5; UV values
        /// use 16 fractional bits, so 98304 gives 1.5.
        /// </summary>
        public const double CoordCoeff = 1.073741824e+9; //1<<30
        public const double FloatCoeff = 65536.0;

        public TexturePart(int tp, int fn, int[] dat)
        {
            Type = tp;
            TextId = fn;
            Data = dat;
        }

        public float X0 { get { return (float)(Data[0] / CoordCoeff); } }
        public float X1 { get { return (float)(Data[1] / CoordCoeff); } }
        public float Y0 { get { return (float)(Data[2] / CoordCoeff); } }
        public float Y1 { get { return (float)(Data[3] / CoordCoeff); } }
        public float U0 { get { return (float)(Data[4] / FloatCoeff); } }
        public float U1 { get { return (float)(Data[5] / FloatCoeff); } }
        public float V0 { get { return (float)(Data[6] / FloatCoeff); } }
        public float V1 { get { return (float)(Data[7] / FloatCoeff); } }


        public static TexturePart CreateTexture(int tp, int fn, int[] dat)
        {
            // Only this exact type value produces an SPHTexturePart, which adds nothing to the
            // base class here.
            if (tp == 0x00485053) return new SPHTexturePart(tp, fn, dat);
            return new TexturePart(tp, fn, dat);
        }
    }

    
    public class SPHTexturePart : TexturePart
    {
        public SPHTexturePart(int tp, int fn, int[] dat)
            : base(tp, fn, dat)
        {

        }
    }

    public class ReadSepMesh
    {
        BinaryReader m_br;

        public int NV;
        public int NF;
        public int NParts;
        public int NTextFiles;
        public int NTextParts;

        private TexturePart[] textures;
        long m_br_Length;


        /// <summary>
        /// Checks the leading tag and puts the file name in the error message if it does not match.
        /// </summary>
        public ReadSepMesh(string s)
        {
            FileStream m_fp = new FileStream(s, FileMode.Open);

            m_br = new BinaryReader(m_fp);

            int flag = m_br.ReadInt32();

            if (flag != 55071565) throw new Exception("Wrong tag in mesh " + s);

            Init();
        }

        /// <summary>
        /// Skips the 4-byte tag without checking it; the stream must allow seeking.
        /// </summary>
        public ReadSepMesh(BinaryReader br)
        {
            br.BaseStream.Seek(4, SeekOrigin.Begin);
            m_br = br;
            Init();
        }

        /// <summary>
        /// After the tag the header must have type 0 and size 20, which is the five count ints that
        /// follow.
        /// </summary>
        void Init()
        {
            
            int type = m_br.ReadInt32();
            int sizeof_daiHead = m_br.ReadInt32();

            if (type != 0 || sizeof_daiHead != 20)
                throw new Exception("Corrupted Spearated Mesh");

            NV = m_br.ReadInt32();
            NF = m_br.ReadInt32();
            NParts = m_br.ReadInt32();
            NTextFiles = m_br.ReadInt32();
            NTextParts = m_br.ReadInt32();

            m_br_Length = m_br.BaseStream.Length;
            // Each part or texture chunk needs at least an 8-byte chunk header, so larger counts
            // cannot fit in the file.
            if (NParts < 0 || NTextParts < 0 || NParts > m_br_Length / 8 || NTextParts > m_br_Length / 8)
                throw new Exception("Corrupted Spearated Mesh");

            // Slots are indexed by texture number minus one.
            textures = new TexturePart[NTextParts];
        }


        /// <summary>
        /// Reads chunks in turn, storing texture chunks until it reaches a mesh chunk, and then
        /// returns true with that part. It returns false at the end of the stream or on an unknown
        /// chunk type, with every out value zeroed or null.
        /// </summary>
        public bool GetNextMeshPart(out int NV, out MemFPT V, out int NF, out MemIF F,
                     out int NN, out MemI Norm, out int TP)
        {
            NV = NF = NN = TP = 0;
            V = null; F = null; Norm = null;

            while (true)
            {
                if (m_br.BaseStream.Position == m_br_Length) return false;
                int tm = m_br.ReadInt32();      //type
                int len = m_br.ReadInt32();    //len

                if (tm == 2)
                {
                    // The chunk length is given in bytes and from here on counts ints.
                    len = len / 4;

                    // The five ints read here (one skipped, the header size, NV, NF, TP) are taken
                    // off len. A header size above 3 adds NN and then ints that are skipped; a
                    // size of 6, for example, reads NN and skips two.
                    m_br.ReadInt32();
                    int sizeof_daiHead = m_br.ReadInt32();

                    NV = m_br.ReadInt32();
                    NF = m_br.ReadInt32();
                    TP = m_br.ReadInt32();

                    len = len - 5;

                    NN = 0;

                    if (sizeof_daiHead > 3)
                    {
                        NN = m_br.ReadInt32();
                        sizeof_daiHead--;
                        len--;


                    }

                    while (sizeof_daiHead > 3)
                    {
                        m_br.ReadInt32();
                        sizeof_daiHead--;
                        len--;
                    }

                    // Long arithmetic keeps the check free of overflow: 12 bytes per vertex and
                    // per face, 8 per normal pair.
                    long remaining = m_br_Length - m_br.BaseStream.Position;
                    if (NV < 0 || NF < 0 || NN < 0 || 12L * NV + 12L * NF + 8L * NN > remaining)
                        throw new Exception("Corrupted Spearated Mesh");

                    V = new MemFPT(NV);
                    FPoint pt = new FPoint();
                    for (int i = 0; i < NV; i++)
                    {
                        pt.X = m_br.ReadInt32();
                        pt.Y = m_br.ReadInt32();
                        pt.Z = m_br.ReadInt32();
                        V[i] = pt;
                    }

                    F = new MemIF(NF);
                    IntFace fc = new IntFace();
                    for (int i = 0; i < NF; i++)
                    {

                        fc.v1 = m_br.ReadInt32();
                        fc.v2 = m_br.ReadInt32();
                        fc.v3 = m_br.ReadInt32();
                        F[i] = fc;
                    }

                    // What is left in len counts trailing ints in the chunk, which are skipped so
                    // the next call starts on a chunk header; a negative len causes no seek.
                    len = len - 3 * (NV + NF);

                    if (NN != 0)
                    {
                        Norm = new MemI(2 * NN);

                        for (int i = 0; i < 2 * NN; i++)
                        {
                            Norm[i] = m_br.ReadInt32();
                        }
                    }

                    len = len - 2 * NN;

                    if (len > 0)
                        m_br.BaseStream.Seek(len * 4, System.IO.SeekOrigin.Current);

                    //len must be equal zero !!!

                    return true;
                }
                else if (tm == 1)
                {
                    // Ints after the three fields no, tp and fn; a 44-byte chunk gives 11-3 = 8
                    // data ints.
                    len = len / 4 - 3;
                    if (len < 0 || 4L * (len + 3) > m_br_Length - m_br.BaseStream.Position)
                        throw new Exception("Corrupted Spearated Mesh");
                    int no = m_br.ReadInt32();
                    int tp = m_br.ReadInt32();
                    int fn = m_br.ReadInt32();
                    // Texture numbers start at 1; a later chunk with the same number replaces the
                    // earlier one.
                    if (no < 1 || no > textures.Length)
                        throw new Exception("Corrupted Spearated Mesh");
                    int[] dat = new int[len];
                    for (int i = 0; i < len; i++) dat[i] = m_br.ReadInt32();
                    textures[no - 1] = TexturePart.CreateTexture(tp, fn, dat);
                }
                else break;
            }
            return false;
        }

        public TexturePart GetTexturePart(int N)
        {
            if (N < 1 || N > textures.Length)
                throw new Exception("Corrupted Spearated Mesh");
            return textures[N - 1];
        }

        public void Close()
        {
            m_br.Close();
        }
    }
}

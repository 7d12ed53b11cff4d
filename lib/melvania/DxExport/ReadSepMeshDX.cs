/*
 * Parses a separated-mesh file of tagged records into MeshPart arrays. Part records carry
 * vertices, triangles and optional normals; texture records are stored as they are passed and
 * attached to the parts at the end. ReadSepMesh reads the header and then returns one part per
 * GetNextMeshPart call, and ReadSepMeshDX.Read drives it across all NParts parts. FPoint holds
 * float x, y, z, and FPointA adds one int that is either an amplitude or a flagged packed RGB
 * color.
 */
using System;
using norlania.lib.math;
using norlania.lib.math.geom;
using System.IO;
using melvania.lib.Interfaces;

namespace melvania.DxExport
{
    public class ReadSepMeshDX {
        /// <summary>
        /// Returns null if the stream ends, or an unknown record type appears, before NParts parts
        /// are read.
        /// </summary>
        public static MeshPart[] Read(BinaryReader fp)
        {
            ReadSepMesh rsm = new ReadSepMesh(fp);
            int[] ntext = new int[rsm.NParts];     
            MeshPart[] parts = new MeshPart[rsm.NParts];
            for (int i = 0; i < rsm.NParts; i++)
            {
                parts[i] = new MeshPart();
                int NN=0;
                MemI Norm=null;
                
                if (!rsm.GetNextMeshPart(out parts[i].NV,out parts[i].V,out parts[i].NF,out parts[i].F, out NN, out Norm, out ntext[i])) return null;
                // Norm holds NN pairs of vertex index and packed normal. Vertices that receive a
                // normal get ActiveNorm false; all others stay true.
                if (Norm != null)
                {
                    parts[i].Norm = new MemFPT(parts[i].NV);
                    parts[i].ActiveNorm = new System.Collections.BitArray(parts[i].NV);
                    for (int j = 0; j < parts[i].NV; j++) parts[i].ActiveNorm[j] = true;
                    for (int j = 0; j < NN; j++)
                    {
                        double nx, ny, nz;
                        NormalItem.GetNormal(Norm[j * 2 + 1], out nx, out ny, out nz);
                        int ipt = Norm[j * 2];
                        FPoint pt = new FPoint(nx, ny, nz);
                        parts[i].Norm[ipt] = pt;
                        parts[i].ActiveNorm[ipt] = false;
                    }
                }
            }
            // Texture lookup waits until all parts are read, so a part can name a texture whose
            // record is only met while fetching a later part. A value of 0 means no texture; other
            // values are 1-based.
            for (int i = 0; i < parts.Length; i++)
                parts[i].Tex = (ntext[i] > 0) ?  rsm.GetTexturePart(ntext[i]) : null;
            
            return parts;
        }
    }

    public class TexturePart {
        /// <summary>
        /// Data[0..3] are fixed-point values over 2^30 and Data[4..7] are over 2^16. For example,
        /// Data[0] = 536870912 gives X0 = 0.5, and Data[4] = 32768 gives U0 = 0.5.
        /// </summary>
        public const double CoordCoeff = 1073741824.0;
        public const double FloatCoeff = 65536.0;

        public int Type;
        public int TextId;
        public int[] Data;
        public TexturePart(int tp, int fn, int[] dat) { Type = tp; TextId = fn; Data = dat; }
        public float X0 { get { return (float)(Data[0] / CoordCoeff); } }
        public float X1 { get { return (float)(Data[1] / CoordCoeff); } }
        public float Y0 { get { return (float)(Data[2] / CoordCoeff); } }
        public float Y1 { get { return (float)(Data[3] / CoordCoeff); } }
        public float U0 { get { return (float)(Data[4] / FloatCoeff); } }
        public float U1 { get { return (float)(Data[5] / FloatCoeff); } }
        public float V0 { get { return (float)(Data[6] / FloatCoeff); } }
        public float V1 { get { return (float)(Data[7] / FloatCoeff); } }

        /// <summary>
        /// One type code selects SPHTexturePart, so callers can tell that kind apart by its class;
        /// every other code gets the base class.
        /// </summary>
        public static TexturePart CreateTexture(int tp, int fn, int[] dat) {
            if (tp==0x485053) return new SPHTexturePart(tp,fn,dat);
            return new TexturePart(tp,fn,dat);
        }
        
    }

    public class SPHTexturePart : TexturePart {
        public SPHTexturePart(int tp, int fn, int[] dat) : base(tp, fn, dat) {}
    }


    /// <summary>
    /// Holds the header counts and the texture table, which GetNextMeshPart fills while it scans
    /// records.
    /// </summary>
    public class ReadSepMesh {
        private BinaryReader m_br;
        public int NV;
        public int NF;
        public int NParts;
        public int NTextFiles;
        public int NTextParts;
        TexturePart[] textures;
        private long m_br_Length;

        /// <summary>
        /// Opens the file by path and checks its leading tag before reading the header.
        /// </summary>
        public ReadSepMesh(string s) {
            FileStream fs = new FileStream(s, FileMode.Open);
            m_br = new BinaryReader(fs);
            int tag = m_br.ReadInt32();
            if (tag != 0x348534D) throw new Exception("Wrong tag in mesh " + s);
            Init();
        }

        /// <summary>
        /// Seeks past the 4-byte tag without checking it, then reads the header from there.
        /// </summary>
        public ReadSepMesh(BinaryReader br) {
            br.BaseStream.Seek(4, SeekOrigin.Begin);
            m_br = br;
            Init();
        }

        /// <summary>
        /// The header is a zero word, then a length of 20 covering the five counts that follow: NV,
        /// NF, NParts, NTextFiles and NTextParts.
        /// </summary>
        private void Init() {
            int skip = m_br.ReadInt32();
            int L = m_br.ReadInt32();
            if (skip != 0 || L != 20) throw new Exception("Corrupted Spearated Mesh");
            NV = m_br.ReadInt32();
            NF = m_br.ReadInt32();
            NParts = m_br.ReadInt32();
            NTextFiles = m_br.ReadInt32();
            NTextParts = m_br.ReadInt32();
            textures = new TexturePart[NTextParts];
            // The stream length is read once here and later used to detect the end of the records.
            m_br_Length = m_br.BaseStream.Length;
        }

        /// <summary>
        /// Each record is a type word, a byte length and a body. The method returns at the next
        /// part record, storing any texture records it passes into the texture table. It returns
        /// false at the end of the stream or on any other type.
        /// </summary>
        public bool GetNextMeshPart(out int NV, 
            out MemFPT V, out int NF, out MemIF F, out int NN, out MemI Norm, out int TP) {
            NV = NF = NN = TP = 0;
            V = null;
            F = null;
            Norm = null;
            while (true)
            {
                if (m_br.BaseStream.Position == m_br_Length) return false;
                int tp = m_br.ReadInt32();
                int len = m_br.ReadInt32();
                if (tp == 2)
                {
                    // From here len counts the 4-byte words still unread in the body.
                    len /= 4;
                    int vers = m_br.ReadInt32();
                    int L = m_br.ReadInt32();
                    NV = m_br.ReadInt32();
                    NF = m_br.ReadInt32();
                    TP = m_br.ReadInt32();
                    len -= 5;
                    NN = 0;
                    // L is the number of header words after L itself. Words beyond NV, NF and TP
                    // begin with NN, and any after NN are skipped; for example, L = 5 reads NN and
                    // skips one word.
                    if (L > 3)
                    {
                        NN = m_br.ReadInt32();
                        L--; len--;
                    }
                    for (; L > 3; L--)
                    {
                        m_br.ReadInt32();
                        len--;
                    }
                    V = new MemFPT(NV);
                    // pt is a struct, so each V[i] assignment hands over a copy and later changes
                    // to pt do not reach V[i].
                    FPoint pt = new FPoint();
                    for (int i = 0; i < NV; i++)
                    {
                        pt.X = m_br.ReadInt32();
                        pt.Y = m_br.ReadInt32();
                        pt.Z = m_br.ReadInt32();
                        V[i] = pt;
                    }
                    F = new MemIF(NF);
                    IntFace itm = new IntFace();
                    for (int i = 0; i < NF; i++)
                    {
                        itm.v1 = m_br.ReadInt32();
                        itm.v2 = m_br.ReadInt32();
                        itm.v3 = m_br.ReadInt32();
                        F[i] = itm;
                    }
                    // Subtracts the vertex and face words; whatever remains after the normals is
                    // skipped. Example: L = 4, NV = 2, NF = 1, NN = 0 and a len of 15 words leave
                    // 15 - 6 - 9 = 0.
                    len -= 3 * (NV + NF);
                    if (NN != 0)
                    {
                        Norm = new MemI(2 * NN);
                        for (int i = 0; i < 2 * NN; i++)
                            Norm[i] = m_br.ReadInt32();
                    }
                    len -= 2 * NN;
                    if (len > 0)
                        m_br.BaseStream.Seek(len * 4, SeekOrigin.Current);
                    return true;
                }
                else if (tp==1) {
                    // Body words minus the three leading fields: the 1-based index, the type and
                    // the texture id. For example, a 44-byte body leaves 8 data words.
                    len = len / 4 - 3;
                    int i1 = m_br.ReadInt32();
                    int txtype = m_br.ReadInt32();
                    int skip = m_br.ReadInt32();
                    int[] dat = new int[len];
                    for (int i = 0; i < len; i++) dat[i] = m_br.ReadInt32();
                    textures[i1 - 1] = TexturePart.CreateTexture(txtype, skip, dat);
                }
                else return false;
            }
        }

        /// <summary>
        /// N is 1-based, as stored in part records.
        /// </summary>
        public TexturePart GetTexturePart(int N) {
            return textures[N - 1];
        }

        public void Close() {
            m_br.Close();
        }

    }

    /// <summary>
    /// Plain float triple. Equals compares components exactly, so a point with a NaN component
    /// never matches.
    /// </summary>
    public struct FPoint {
        public float X;
        public float Y;
        public float Z;

        public FPoint(float x,float y,float z) {
            X = x;
            Y = y;
            Z = z;
        }
        public FPoint(double x, double y, double z) {
            X = (float)x;
            Y = (float)y;
            Z = (float)z;
        }
        public void SetV(FPoint pt) {
            X = pt.X;
            Y = pt.Y;
            Z = pt.Z;
        }


        public override bool Equals(object x) {
            return (x is FPoint) && Equals((FPoint)x);
        }

        public bool Equals(FPoint pt) {
            return X==pt.X && Y==pt.Y && Z==pt.Z;
        }

        public override string ToString() {
			return String.Format("<FPt: {0:0.00} {1:0.00} {2:0.00}>",X,Y,Z);
        }

        public override int GetHashCode() {
            return X.GetHashCode()^Y.GetHashCode()^Z.GetHashCode();
        }


        public static readonly FPoint Zero = new FPoint(0,0,0);

        /// <summary>
        /// Builds a point from grid cell (ix, iy): u and v come from the grid axes and depth from
        /// _Z. Without a projection it sets X = -u*z, Y = -v*z, Z = z; otherwise pp maps (u, v, z).
        /// A non-null ct is then applied to the result.
        /// </summary>
        public void FromUVZ(norlania.lib.math.MemI _Z, norlania.lib.math.geom.GridRect gr, int ix, int iy,norlania.lib.math.geom.Matr ct, IProjPoint pp) {
            double u = gr.XGrid.IToD(ix);
            double v = gr.YGrid.IToD(iy);
            double z = _Z[ix,iy];

            if (pp == null) {
                X = (float)( - u*z); Y = (float)( - v*z); Z = (float)( z);
            } else {
                norlania.lib.math.geom.VD3 uvz = new norlania.lib.math.geom.VD3(u,v,z);
                norlania.lib.math.geom.VD3 proj;
                pp.FromProj(ref uvz, out proj);
                X = (float)proj.X; Y = (float)proj.Y; Z = (float)proj.Z;
            }
            if (ct != null) {
                norlania.lib.math.geom.VD3 _pp = new norlania.lib.math.geom.VD3(X,Y,Z);
                norlania.lib.math.geom.VD3 cc = ct.Apply(ref _pp);
                X = (float)cc.X; Y = (float)cc.Y; Z = (float)cc.Z;
            }

        }
    
        /// <summary>
        /// Squared distance; the differences are taken in float before being widened to double.
        /// </summary>
        public double Dist2(ref FPoint fp) {
            float dX = X - fp.X;
            float dY = Y - fp.Y;
            float dZ = Z - fp.Z;
            return dX*dX+dY*dY+dZ*dZ;
        }

        public double Dist2(FPoint fp) {
            float dX = X - fp.X;
            float dY = Y - fp.Y;
            float dZ = Z - fp.Z;
            return dX*dX+dY*dY+dZ*dZ;
        }


        public void NMul(float d) {
            X*=d;
            Y*=d;
            Z*=d;
        }

        /// <summary>
        /// Writes X, Y and Z starting at idx and returns the index just after them.
        /// </summary>
        public int ToArr(float[] fa,int idx) {
            fa[idx++] = X;
            fa[idx++] = Y;
            fa[idx++] = Z;
            return idx;
        }
    }
	
	/// <summary>
	/// m_A holds either an amplitude or, when ColorFlag (the sign bit) is set, a packed 0xRRGGBB
	/// color.
	/// </summary>
	public struct FPointA {
        public const int ColorFlag = unchecked((int)0x80000000);
        public FPoint Point;
        int m_A;

        public FPointA(double x, double y, double z, int a) {
            Point = new FPoint(x, y, z);
            m_A = a;
        }
        public float X {get {return Point.X;} set {Point.X=value;}}
        public float Y {get {return Point.Y;} set {Point.Y=value;}}
        public float Z {get {return Point.Z;} set {Point.Z=value;}}
        public int A { get { 
            // Colored points report luminance on the amplitude scale. Since 1.31072e9 is
            // 20000*65536, white gives 255*1.31072e9/256, just under 20000<<16.
            if (HasRGB) return (int)((0.3 * R + 0.59 * G + 0.11 * B) * 1.31072e9 / 256.0);
            return m_A; 
        } set { 
            // Setting A replaces any stored color together with its flag.
            m_A = value;
        } }
		/// <summary>
		/// Returns the raw word, flag bit included.
		/// </summary>
		public int RGB { get { return m_A; } }
        /// <summary>
        /// Packs R, G and B into the low 24 bits and sets ColorFlag.
        /// </summary>
        public void SetRGB(byte R, byte G, byte B) { m_A = R; m_A <<= 8; m_A |= G; m_A <<= 8; m_A |= B; m_A |= ColorFlag; }
        public bool HasRGB {get {return (m_A & ColorFlag)!=0;}}
        public byte R {get {return (byte)((m_A & 0xFF0000) >> 16);}}
        public byte G {get {return (byte)((m_A & 0x00FF00) >> 8);}}
        public byte B {get {return (byte)((m_A & 0x0000FF));}}
    }
    
}

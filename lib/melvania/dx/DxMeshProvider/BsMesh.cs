/*
 * Wraps a mesh that SplittedMesh splits into pieces and draws them with Managed Direct3D. Geometry
 * comes in through ReadFromXFile, ReadFromStlFile, ReadFromFile, LoadIn or the Create overloads,
 * and each of them replaces m_SM. MakeDxMeshs must then run once to build the device meshes, and
 * m_binited records that it has. Render then culls each piece against the view frustum and draws
 * it in one of two ways: with the world matrix set on the device, or through an effect fed from a
 * texture and an optional normal map that InitResources loads and caches by file name. The bounds,
 * color and picking methods work on the pieces' device vertex buffers, which they lock as
 * MYVERTEX.
 */
using System;
using System.Drawing;
using System.IO;
using melvania.DxExport;
using melvania.dx.DxControl;
using melvania.dx.DxProvider;
using melvania.lib.RSParm;
using norlania.lib.math;
using norlania.lib.math.geom;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Device = Microsoft.DirectX.Direct3D.Device;

namespace melvania.dx.DxMeshProvider;

/// <summary>
/// BsMesh provides an abstraction of direct3d mesh, with as much as possible
/// convenient interface, to read mesh from file (independent of d3d)
/// and then create it internally. It allows to put in a scene and then render
/// this mesh with microsoft Direct3D, regardless d3d native frame work/driver
/// </summary>
public class BsMesh : DXObject
{
    /// <summary>
    /// Used in two ways: as the factor in the Z shift applied by both file readers, and as the
    /// pixel margin around the texture region that Render uploads.
    /// </summary>
    private const int TRICORRECTION = 10;

    /// <summary>
    /// Holds the split mesh. It is null until a read or Create call, and every one of those calls
    /// replaces it with a new instance.
    /// </summary>
    public SplittedMesh m_SM = null;
    /// <summary>
    /// The color handed to SplittedMesh.MakeDxMeshs when the device meshes are built.
    /// </summary>
    private Color color;

    #region Texture and Normals

    /// <summary>
    /// Name of the cached texture image. InitResources compares it with the requested name to
    /// decide whether m_TexImage and m_Texture must be dropped and rebuilt.
    /// </summary>
    private string m_TexFilename = "";
    /// <summary>
    /// Set by MakeDxMeshs once the device meshes exist and cleared by LoadIn. GetBounds and
    /// SetColor(Color) use it to decide whether device vertex buffers can be read.
    /// </summary>
    private bool m_binited = false;
    /// <summary>
    /// Full-size copy of the texture image in system memory, the source for each UpdateSurface
    /// upload.
    /// </summary>
    private Surface m_TexImage = null;
    /// <summary>
    /// Render-target texture on the default pool, clamped to the device's maximum texture size.
    /// Render uploads each part's region into it.
    /// </summary>
    private Texture m_Texture = null;
    private ImageInformation m_TexInfo;

    /// <summary>
    /// Name of the normal map. It is reset to empty when loading fails, and Render then skips the
    /// normal pass.
    /// </summary>
    private string m_NormFilename = "";
    private Surface m_NormImage = null;
    private Texture m_Normals = null;
    private ImageInformation m_NormInfo;

    #endregion

    /// <summary>
    /// The TexturePart whose region was last uploaded within the current Render call. When
    /// consecutive pieces share a part, the surface copy and the effect parameter updates are
    /// skipped.
    /// </summary>
    private TexturePart m_lastRenderedPart = null;


    /// <summary>
    /// Drops only the texture reference. Because m_Texture is now null, the next InitResources call
    /// creates a fresh render target, while the image surface stays cached.
    /// </summary>
    public void CleanUp()
    {
        m_Texture = null;
    }

    /// <summary>
    /// True only after MakeDxMeshs has built the device meshes.
    /// </summary>
    public bool HostSpouseExistsP()
    {
        return m_binited;
    }

    /// <summary>
    /// Gets or replaces the device mesh of piece idx. It needs m_SM to be set and idx to be within
    /// m_SM.Meshes.
    /// </summary>
    public BaseMesh this[int idx]
    {
        get => m_SM.Meshes[idx].Mesh;
        set => m_SM.Meshes[idx].Mesh = value;
    }
    //===========

    private CULLINFO m_Cull = new CULLINFO();

    /// <summary>
    /// Only stores the color. There is no geometry until a read or Create call fills m_SM.
    /// </summary>
    public BsMesh(Color _color)
    {
        m_SM = null;
        color = _color;
    }

    /// <summary>
    /// Picks a CustomVertex type from the vertex stride alone. For example, 32 bytes is position,
    /// normal and texture coordinates (12+12+8), and 28 is position, normal and a 4-byte color. Any
    /// other stride falls back to PositionOnly, and VertexFormat is not consulted.
    /// </summary>
    private System.Type GetVertType(Mesh pMesh)
    {
        VertexFormats vf = pMesh.VertexFormat;
        int Nbytes = pMesh.NumberBytesPerVertex;
        System.Type ty;

        switch (Nbytes)
        {
            case 32: ty = typeof(CustomVertex.PositionNormalTextured); break;
            case 28: ty = typeof(CustomVertex.PositionNormalColored); break;
            case 24: ty = typeof(CustomVertex.PositionNormal); break;
            case 20: ty = typeof(CustomVertex.PositionTextured); break;
            case 16: ty = typeof(CustomVertex.PositionColored); break;
            default: ty = typeof(CustomVertex.PositionOnly); break;
        }

        return ty;
    }

    /// <summary>
    /// Ugly!
    /// </summary>
    private void GetXCoordinates(object ob, out float X, out float Y, out float Z)
    {
        // Tries each vertex type that GetVertType can return. The final block assumes
        // PositionOnly, so any other boxed type makes the cast throw InvalidCastException.
        if (ob is CustomVertex.PositionNormalTextured)
        {
            CustomVertex.PositionNormalTextured v = (CustomVertex.PositionNormalTextured) ob;
            X = v.X; Y = v.Y; Z = v.Z;
            return;
        }

        if (ob is CustomVertex.PositionNormalColored)
        {
            CustomVertex.PositionNormalColored v = (CustomVertex.PositionNormalColored) ob;
            X = v.X; Y = v.Y; Z = v.Z;
            return;
        }

        if (ob is CustomVertex.PositionNormal)
        {
            CustomVertex.PositionNormal v = (CustomVertex.PositionNormal) ob;
            X = v.X; Y = v.Y; Z = v.Z;
            return;
        }

        if (ob is CustomVertex.PositionTextured)
        {
            CustomVertex.PositionTextured v = (CustomVertex.PositionTextured) ob;
            X = v.X; Y = v.Y; Z = v.Z;
            return;
        }

        if (ob is CustomVertex.PositionColored)
        {
            CustomVertex.PositionColored v = (CustomVertex.PositionColored) ob;
            X = v.X; Y = v.Y; Z = v.Z;
            return;
        }

        {
            CustomVertex.PositionOnly v = (CustomVertex.PositionOnly) ob;
            X = v.X; Y = v.Y; Z = v.Z;
        }
    }

    /// <summary>
    /// Loads a .x mesh, copies its positions and triangle indices into the -1-terminated face-list
    /// form, and shifts Z. It then builds m_SM through CreateFromIV. It returns false if loading
    /// fails or yields no mesh.
    /// </summary>
    public bool ReadFromXFile(Device d3dDevice, string fn)
    {
        float ptmax = float.MinValue;
        float zmax = float.MinValue;
        Mesh msh = null;
        {
            // Managed and SystemMemory are used so the vertex and index buffers can be locked and
            // read back on the CPU.
            const Microsoft.DirectX.Direct3D.MeshFlags options =
                Microsoft.DirectX.Direct3D.MeshFlags.Managed |
                Microsoft.DirectX.Direct3D.MeshFlags.SystemMemory;

            // Exceptions are logged and turned into a false result, so callers only see the
            // boolean.
            try { msh = Mesh.FromFile(fn, options, d3dDevice); }
            catch (System.Exception er) { melvania.lib.Gen.LogWin.TraceError(er); return false; }
        }

        if (msh == null)
        {
            return false;
        }

        //-------------- Allocate Points T[]
        int NV = msh.NumberVertices;
        MemFPT pts = new MemFPT(NV);
        FPoint pt = new FPoint();
        //----------------------

        //-------------- Load Points
        if (GetVertType(msh) == typeof(CustomVertex.PositionOnly) && msh.NumberBytesPerVertex != 12)
        {
            // A stride with no match in GetVertType would otherwise be locked as 12-byte
            // PositionOnly elements and misread. Cloning to a position-only format makes the
            // stride agree with the type used for the lock.
            msh = msh.Clone(Microsoft.DirectX.Direct3D.MeshFlags.Managed | Microsoft.DirectX.Direct3D.MeshFlags.SystemMemory, VertexFormats.Position, d3dDevice);
        }
        System.Type ty = GetVertType(msh);
        // The lock returns an array of the chosen vertex struct type, so each element has to be
        // unboxed by GetXCoordinates.
        System.Array iarra = msh.LockVertexBuffer(ty, Microsoft.DirectX.Direct3D.LockFlags.ReadOnly, NV);
        {
            for (int i = 0; i < NV; i++)
            {
                object ob = iarra.GetValue(i);
                float px, py, pz;
                GetXCoordinates(ob, out px, out py, out pz);

                // ptmax tracks the largest absolute X or Y, and zmax the largest Z. Together they
                // set the Z shift applied below.
                ptmax = System.Math.Max(ptmax, System.Math.Abs(px));
                ptmax = System.Math.Max(ptmax, System.Math.Abs(py));
                zmax = System.Math.Max(zmax, pz);


                pt.X = px;
                pt.Y = py;
                pt.Z = pz;
                pts[i] = pt;
            }
        }
        msh.UnlockVertexBuffer();
        //--------------------


        //------------------ Restore Faces
        int NF = msh.NumberFaces;

        // Reads the index buffer as 16-bit indices, three per triangle.
        ushort[] iind = (ushort[]) msh.LockIndexBuffer(typeof (ushort), Microsoft.DirectX.Direct3D.LockFlags.ReadOnly, 3*NF);
        // Each triangle takes four slots: its three indices followed by -1 as a face terminator.
        // For example, face 2 with indices 7, 8, 9 fills fs[8..11] with 7, 8, 9, -1.
        MemI fs = new MemI(NF*4);
        for (int i = 0; i < NF; i++)
        {
            int fim = 3 * i;
            int fid = 4 * i;
            fs[fid] = iind[fim];
            fs[fid + 1] = iind[fim + 1];
            fs[fid + 2] = iind[fim + 2];
            fs[fid + 3] = -1;
        }
        msh.UnlockIndexBuffer();
        //------------------

        float shz = zmax + ptmax * TRICORRECTION;
        int l = pts.Length;

        for (int i = 0; i < l; i++)
        {
            pt = pts[i];
            pt.Z = pt.Z - shz;
            pts[i] = pt;
        }

        int L = fs.Length;
        // L is the length of the terminated list (4 per face), not a face count.
        // ConvertIVtoTriangles walks it by its -1 markers.
        return CreateFromIV(l, pts, L, fs);
    }

    /// <summary>
    /// Reads a binary STL file: an 80-byte header, a 32-bit triangle count, then 50 bytes per
    /// triangle (normal, three vertices, 2-byte attribute). Each triangle gets three vertices of
    /// its own, with no sharing, plus a per-vertex color taken from the attribute word.
    /// </summary>
    public bool ReadFromStlFile(Device d3dDevice, string fn)
    {
        float ptmax = float.MinValue;
        float zmax = float.MinValue;
        int NFTri = 0;
        MemFPT ptbf = null;
        MemI vicBf = null;
        MemIF ivfs = null;

        FPoint pt = new FPoint();
        
        try
        {
            using FileStream fs = File.OpenRead(fn);
            using BinaryReader br = new BinaryReader(fs);

            //------- Skip title --------------
            for (int i = 0; i < 80; i++) br.ReadByte();

            NFTri = br.ReadInt32();
            // A zero or negative count rejects the file before any buffers are allocated. The
            // using declarations still close the stream on this early return.
            if (NFTri < 1)
            {
                return false;
            }

            ptbf = new MemFPT(NFTri * 3);
            vicBf = new MemI(NFTri * 3);
            ivfs = new MemIF(NFTri);

            int ip = 0;
            // The attribute word is treated as 5-5-5 RGB with red in the high bits. Tu scales a
            // 5-bit channel to 8 bits, so 31 becomes 255.
            const ushort Red = (ushort) (0x1F << 10);
            const ushort Gre = (ushort) (0x1F << 5);
            const ushort Blu = (ushort) 0x1F;
            const float Tu = 255.0f/31.0f;
            for (int i = 0; i < NFTri; i++)
            {
                // Exclude normal
                br.ReadSingle(); br.ReadSingle(); br.ReadSingle();

                // Three points
                for (int j = 0; j < 3; j++)
                {
                    pt.X = br.ReadSingle(); pt.Y = br.ReadSingle(); pt.Z = br.ReadSingle();
                    ptbf[ip++] = pt;
                    ptmax = System.Math.Max(ptmax, System.Math.Abs(pt.X));
                    ptmax = System.Math.Max(ptmax, System.Math.Abs(pt.Y));
                    zmax = System.Math.Max(zmax, pt.Z);
                }

                //-------- Face vertexindex -------
                IntFace iv = ivfs[i];
                int ifc = 3 * i;
                // Indices are stored in reverse order from the file, which flips the winding of
                // every triangle.
                iv.Set(ifc + 2, ifc + 1, ifc);
                ivfs[i] = iv;

                // Vertex color
                ushort vic = br.ReadUInt16();
                // Example: vic = 0x7C00 gives R = 31*Tu = 255 and G = B = 0, which is pure red.
                // The cast through int truncates the result.
                byte R = (byte) (int) (((vic & Red) >> 10)*Tu);
                byte G = (byte) (int) (((vic & Gre) >> 5)*Tu);
                byte B = (byte) (int) ((vic & Blu)*Tu);
                Color cbf = Color.FromArgb(R, G, B);

                int argcbf = cbf.ToArgb();

                // All three vertices of the triangle get the same color, so each face is
                // flat-shaded by its attribute.
                vicBf[ifc] = argcbf;
                vicBf[ifc + 1] = argcbf;
                vicBf[ifc + 2] = argcbf;
            }
        }
        catch (System.Exception er)
        {
            melvania.lib.Gen.LogWin.TraceError(er);
            return false;
        }
        
        // Same Z shift as ReadFromXFile: all points move down by zmax + 10*ptmax.
        float shz = zmax + ptmax * TRICORRECTION;
        int NV = ptbf.Length;

        for (int i = 0; i < NV; i++)
        {
            pt = ptbf[i];
            pt.Z = pt.Z - shz;
            ptbf[i] = pt;
        }

        // The overload with a color array is used, so SplittedMesh receives the per-vertex colors.
        bool rc = Create(ptbf, ivfs, vicBf);
        return rc;
    }

    /// <summary>
    /// Builds the device meshes once. Later calls return true without rebuilding until LoadIn
    /// clears m_binited. It returns false when there is no split mesh or the split mesh has no
    /// pieces.
    /// </summary>
    public bool MakeDxMeshs(Device d3dDevice, bool bMulRes)
    {
        if (m_binited) return true;
        if (m_SM == null) return false;
        if (m_SM.Meshes.Length == 0) return false;

        m_SM.MakeDxMeshs(d3dDevice, bMulRes, color);

        m_binited = true;
        return true;
    }

    //------ Model interfaces ------
    public override bool GetBounds(out VD3 min, out VD3 max)
    {
        // The box stays at zero when the method returns false.
        min = new VD3(0, 0, 0);
        max = new VD3(0, 0, 0);

        // Once the device meshes exist, the box is computed from their vertex buffers with an
        // identity world matrix. Before that, it comes from the split mesh itself.
        if (m_binited)
        {
            Matrix wm = Matrix.Identity;

            return BoundBox(ref wm, out min, out max);
        }

        if (m_SM != null)
        {
            m_SM.GetBounds(out min, out max);
            return true;
        }

        return false;
    }

    //============================================
    //===== Mesh Read & Write
    //============================================
    public bool ReadFromFile(string fn, Color _color)
    {
        // m_SM is replaced before reading, so a failed read leaves a fresh SplittedMesh rather
        // than the previous one.
        try
        {
            //------------ Test The extension
            m_SM = new SplittedMesh();

            // A ".mesh" ending, in any letter case, goes to SplittedMesh's mesh-file loader. Every
            // other file is read as the binary stream format.
            if (fn.ToLower().EndsWith(".mesh"))
            {
                bool rc = m_SM.FromMeshFile(fn);
                return rc;
            }

            Stream s = File.OpenRead(fn);
            BinaryReader r = new BinaryReader(s);
            bool rcf = m_SM.ReadFromFile(r);

            r.Close();
            s.Close();

            return rcf;
        }
        catch (System.Exception)
        {
            // Any exception, from opening the file or from parsing it, is reported in a message
            // box and turns into a false result.
            System.Windows.Forms.MessageBox.Show("Failed to load mesh from file: " + fn, "Error");
            return false;
        }
    }

    //===== Mesh Creation
    public bool CreateFromIV(int NV, MemFPT V, int NF, MemI F)
    {
        int NFTri = 0;
        MemIF fs = null;
        // Turns the -1-terminated face list into triangles. NF is the list length, and NFTri
        // receives the triangle count.
        ReadMeshFile.ConvertIVtoTriangles(NF, F, out NFTri, out fs);
        return Create(NV, V, NFTri, fs);
    }

    public bool Create(MemFPT pts, MemIF fs)
    {
        m_SM = new SplittedMesh();
        return m_SM.Create(pts, fs);
    }

    public bool Create(MemFPT pts, MemIF fs, MemI VCol)
    {
        // Without colors this falls back to the two-argument Create.
        if (VCol == null) return Create(pts, fs);
        m_SM = new SplittedMesh();
        bool rc = m_SM.Create(pts.Length, pts, fs.Length, fs, VCol);
        return rc;
    }

    public bool Create(int NV, MemFPT V, int NF, MemIF F)
    {
        m_SM = new SplittedMesh();
        return m_SM.Create(NV, V, NF, F, null);
    }

    public bool Create(int NV, MemFPT V, int NF, MemIF F, MemI VCol)
    {
        m_SM = new SplittedMesh();
        bool rc = m_SM.Create(NV, V, NF, F, VCol);
        return rc;
    }

    /// <summary>
    /// Loads the texture and normal map images and creates the render target textures.
    /// </summary>
    /// <param name="d3dDevice"></param>
    /// <param name="filename"></param>
    /// <param name="normfilename"></param>
    /// <returns></returns>
    public bool InitResources(S3DirectX d3dDevice, string filename, string normfilename)
    {
        // A new file name drops both the cached image and the render target, so both are rebuilt
        // for the new file below.
        if (m_TexFilename != filename)
        {
            m_TexImage = null;
            m_Texture = null;
            m_TexFilename = filename;
        }
        if (m_NormFilename != normfilename)
        {
            m_NormImage = null;
            m_Normals = null;
            m_NormFilename = normfilename;
        }

        //--------------- Texture
        try
        {
            // A missing texture name makes the whole call return false, which Render treats as
            // "draw without the effect".
            if (m_TexFilename != null && m_TexFilename != "") //if Texture is specified
            {
                //LoadTexture       
                m_TexInfo = TextureLoader.ImageInformationFromFile(m_TexFilename);
                // The image information is re-read from the file on every call, even when the
                // texture and image are already cached.
                Device okDevice = d3dDevice.Renderer;
                if (m_Texture == null)
                {
                    // The render target is clamped to the device's maximum texture size, while the
                    // system-memory image keeps the full image size.
                    int wid = System.Math.Min(m_TexInfo.Width, okDevice.DeviceCaps.MaxTextureWidth);
                    int hei = System.Math.Min(m_TexInfo.Height, okDevice.DeviceCaps.MaxTextureHeight);
                    m_Texture = new Texture(okDevice, wid, hei, 1, Usage.RenderTarget, d3dDevice.Renderer.DisplayMode.Format, Pool.Default);
                }

                if (m_TexImage == null)
                {
                    m_TexImage = okDevice.CreateOffscreenPlainSurface(m_TexInfo.Width, m_TexInfo.Height, d3dDevice.Renderer.DisplayMode.Format, Pool.SystemMemory);
                    SurfaceLoader.FromFile(m_TexImage, m_TexFilename, Filter.Point | Filter.Dither, 0);
                }
            }
            else return false;
        }
        catch
        {
            // Clearing the name makes the next call see a different name, drop any partly built
            // objects and try loading again.
            m_TexFilename = "";
            return false;
        }

        //------------------ Normals
        try
        {
            // A normal map is optional. When it fails to load, its name is cleared and the method
            // still returns true.
            if (m_NormFilename != null && m_NormFilename != "")
            {
                //LoadTexture               
                m_NormInfo = TextureLoader.ImageInformationFromFile(m_NormFilename);
                Device okDevice = d3dDevice.Renderer;
                if (m_Normals == null)
                {
                    int wid = System.Math.Min(m_NormInfo.Width, okDevice.DeviceCaps.MaxTextureWidth);
                    int hei = System.Math.Min(m_NormInfo.Height, okDevice.DeviceCaps.MaxTextureHeight);
                    m_Normals = new Texture(okDevice, wid, hei, 1, Usage.RenderTarget, d3dDevice.Renderer.DisplayMode.Format, Pool.Default);
                }

                if (m_NormImage == null)
                {
                    m_NormImage = okDevice.CreateOffscreenPlainSurface(m_NormInfo.Width, m_NormInfo.Height, d3dDevice.Renderer.DisplayMode.Format, Pool.SystemMemory);
                    SurfaceLoader.FromFile(m_NormImage, m_NormFilename, Filter.Point | Filter.Dither, 0);               
                }
            }
        }
        catch (System.Exception)
        {
            m_NormFilename = "";
        }

        return true;
    }

    /// <summary>
    /// Draws every piece that passes frustum culling. For textured pieces, it copies the part's
    /// image region, plus a margin, into the render target's top-left corner and sets the effect
    /// parameters that map the mesh's U and V into that region.
    /// </summary>
    public void Render(S3DirectX d3dDevice, Effect effect, string filename, string normfilename, Matrix WM)
    {
        Device okDevice = d3dDevice.Renderer;

        // The culling planes are rebuilt from the device's current view and projection matrices on
        // each call.
        m_Cull.Update(okDevice.Transform.View, okDevice.Transform.Projection);
        for (int i = 0; i < m_SM.Meshes.Length; i++)
        {
            //==================== Test if Mesh BB is visible =============
            bool rced = false;
            bool boundR = false;
            BoundBoxAA bb = m_SM.Meshes[i].BBox;
            MeshPart single = m_SM.Meshes[i].Part;
            // The box is placed in world space with the same matrix used to draw, so culling
            // matches what is drawn.
            bb.WM = WM;
            
            // A result of 0 from CullObject means the box is outside the frustum, so the piece is
            // skipped.
            if (m_Cull.CullObject(bb.Corners, bb.Planes) == 0) continue;

            // The effect path is taken only when the part has texture info, resources load, and
            // its region has positive width and height. The && order means InitResources runs only
            // for parts that have texture info.
            if (single.Tex != null && InitResources(d3dDevice, filename, normfilename) && single.Tex.X0 < single.Tex.X1 && single.Tex.Y0 < single.Tex.Y1)
            {
                //To Test if we need update effect and surface
                if(m_lastRenderedPart != single.Tex)
                {
                    //--------------- Set Src Rectangle
                    //Direct3D: 1.0 is at the bottom, 0.0 is at the top.

                    Surface surf = m_Texture.GetSurfaceLevel(0);
                    // X0..X1 and Y0..Y1 are fractions of the image, and Y is flipped because image
                    // rows start at the top. For example, on a 1024x1024 image with X0=0.25,
                    // X1=0.5, Y0=0.5, Y1=0.75, the rectangle is x=256, y=256, w=256, h=256.
                    Rectangle srcbound = new Rectangle((int)Math.Floor((double)single.Tex.X0*m_TexInfo.Width),
                                                       (int)Math.Floor((double)(1.0f - single.Tex.Y1)*m_TexInfo.Height),
                                                       (int)Math.Ceiling((double)(single.Tex.X1 - single.Tex.X0)*m_TexInfo.Width),
                                                       (int)Math.Ceiling((double)(single.Tex.Y1 - single.Tex.Y0)*m_TexInfo.Height));

                    SurfaceDescription surfDesc = surf.Description;
                    int destWidth = surfDesc.Width;
                    int destHeight = surf.Description.Height;

                    //Do the dimensions of the target Rectangle fit on the surface?
                    int targetRemainLeft = Math.Max(0, m_TexInfo.Width - (srcbound.X + srcbound.Width + 1));
                    int targetRemainTop = Math.Max(0, m_TexInfo.Height - (srcbound.Y + srcbound.Height + 1));
                    int destRemainLeft = Math.Max(0, destWidth - srcbound.Width);
                    int destRemainTop = Math.Max(0, destHeight - srcbound.Height);

                    int dleft, dtop;
                    // The region grows by up to 10 pixels on the left and top, clamped at 0. In
                    // the example, dleft = dtop = 246, and with a 1024-wide target dright = 256 +
                    // 10 + min(20, 511, 768) = 286.
                    dleft = Math.Max(0, (srcbound.X - TRICORRECTION));
                    dtop = Math.Max(0, (srcbound.Y - TRICORRECTION));
                    int dright = srcbound.Width + (srcbound.X - dleft) + Math.Min(TRICORRECTION*2, Math.Min(targetRemainLeft, destRemainLeft));
                    int dbottom = srcbound.Height + (srcbound.Y - dtop) + Math.Min(TRICORRECTION*2, Math.Min(targetRemainTop, destRemainTop));

                    Rectangle destbound = new Rectangle(srcbound.X, srcbound.Y, srcbound.Width, srcbound.Height);
                    // dright and dbottom are passed as width and height, so this rectangle spans
                    // the padded region starting at (dleft, dtop).
                    Rectangle destboundOffs = new Rectangle(dleft, dtop, dright, dbottom);

                    // Copies the padded region from the system-memory image into the render
                    // target. With no destination point given, it lands at the target's top-left
                    // corner.
                    okDevice.UpdateSurface(m_TexImage, destboundOffs, surf);


                    //-------------- Calculate transform parameters
                    float fm, fsh;

                    // U_MUL scales the part's U range to the fraction of the target its region
                    // fills. For U0=0.25, U1=0.5 and a 256-wide region in a 1024-wide target, this
                    // is 4 / 4 = 1.
                    fm = 1.0f / (single.Tex.U1 - single.Tex.U0) / ((float)destWidth / (float)destbound.Width);
                    fsh = (float)single.Tex.U0;
                    effect.SetValue("U_SHFT", (float)single.Tex.U0);
                    effect.SetValue("U_MUL", fm);
                    // U_SHFT2 is the left margin as a fraction of the target width, 10/1024 in the
                    // example, because the region starts that far into the copied block.
                    float shft2 = (float)(srcbound.X - destboundOffs.X) / (float)destWidth;
                    effect.SetValue("U_SHFT2", shft2);

                    // V_MUL is negative and V_SHFT uses V1, which matches the flipped Y used for
                    // the source rectangle.
                    fm = -1.0f / (single.Tex.V1 - single.Tex.V0) / ((float)destHeight / (float)destbound.Height);
                    fsh = (float)single.Tex.V1;
                    effect.SetValue("V_MUL", fm);
                    effect.SetValue("V_SHFT", (float)single.Tex.V1);
                    float shftt = (float)(srcbound.Y - destboundOffs.Y)/(float) destHeight;
                    effect.SetValue("V_SHFT2", shftt);
                    //---------------------------------------------------

                    //SetNormals
                    effect.SetValue("texSphereMap", m_Texture);
                    if (!string.IsNullOrEmpty(m_NormFilename))
                    {
                        surf = m_Normals.GetSurfaceLevel(0);
                        // The normal map region is copied with the same rectangle, so both
                        // textures share one coordinate transform.
                        okDevice.UpdateSurface(m_NormImage, destboundOffs, surf);
                        effect.SetValue("texNormalMap", m_Normals);
                        boundR= true;
                    }

                    m_lastRenderedPart = single.Tex;
                }

                rced = true;
                // Recomputed here so that a piece repeating the last part, whose upload was
                // skipped, still selects the normal pass.
                boundR = !string.IsNullOrEmpty(m_NormFilename);
            }

            if (rced)
            {
                effect.Begin(0);     
                // Pass 1 is used whenever a normal map is set, also for a repeated part whose
                // upload was skipped.
                effect.BeginPass(boundR ? 1 : 0);
            }
            else
            {
                // Without the effect, the world matrix is set on the device directly.
                d3dDevice.SetupWorldMatrix(WM);
            }

            BaseMesh pmsh = m_SM.Meshes[i].Mesh;
            // Only subset 0 of each piece's mesh is drawn.
            pmsh.DrawSubset(0);

            if (rced) 
            {
                effect.EndPass();   
                effect.End();
            }
        }
        // Resetting this means the next Render call uploads again for its first textured piece,
        // even if that part was the last one drawn here.
        m_lastRenderedPart = null;
    }

    /// <summary>
    /// Like BoundBox, but only transformed vertices inside the box bmin..bmax count. It returns
    /// false when no vertex falls inside, and min and max then stay at float.MaxValue and
    /// float.MinValue.
    /// </summary>
    public bool SubBoundBox(ref Matrix WorldMatrix, out VD3 min, out VD3 max, VD3 bmin, VD3 bmax)
    {
       min = new VD3((float.MaxValue), (float.MaxValue), (float.MaxValue));
       max = new VD3((float.MinValue), (float.MinValue), (float.MinValue));
       bool anyfound = false;
       for (int i = 0; i < m_SM.Meshes.Length; i++)
       {
         BaseMesh okmesh = this[i];
         int nvert = okmesh.NumberVertices;


         // The buffer is read as MYVERTEX, so each piece's vertex layout must match that struct.
         MYVERTEX[] vary = (MYVERTEX[]) okmesh.LockVertexBuffer(typeof(MYVERTEX), Microsoft.DirectX.Direct3D.LockFlags.NoSystemLock, nvert); 
         if(vary == null)
         {
            // Returns straight away, so the box covers only the pieces read before this one.
            System.Windows.Forms.MessageBox.Show("Can't lock vertex buffer in BsMesh.BoundBox");
            return false;
         }
         VD3 p = VD3.Zero;
         for(int j=0; j<nvert; j++)
         {
            Vector3 pt = vary[j].p;
            Vector3 ptg = Vector3.TransformCoordinate( pt, WorldMatrix );
            p.X = ptg.X;
            p.Y = ptg.Y;
            p.Z = ptg.Z;
            
            if(p.InVBox(ref bmin, ref bmax))
            {
               anyfound = true;
               
               if(min.X >= ptg.X) min.X = ptg.X;
               if(min.Y >= ptg.Y) min.Y = ptg.Y;
               if(min.Z >= ptg.Z) min.Z = ptg.Z;
               if(max.X <= ptg.X) max.X = ptg.X;
               if(max.Y <= ptg.Y) max.Y = ptg.Y;
               if(max.Z <= ptg.Z) max.Z = ptg.Z;
            }
         }
         okmesh.UnlockVertexBuffer();
       }

       return anyfound;
    }

    /// <summary>
    /// Transforms every vertex of every piece by WorldMatrix and grows an axis-aligned box around
    /// them. With no pieces it still returns true, leaving min at float.MaxValue and max at
    /// float.MinValue.
    /// </summary>
    public bool BoundBox(ref Matrix WorldMatrix, out VD3 min, out VD3 max)
    {
       min = new VD3((float.MaxValue), (float.MaxValue), (float.MaxValue));
       max = new VD3((float.MinValue), (float.MinValue), (float.MinValue));
       
       for (int i = 0; i < m_SM.Meshes.Length; i++)
       {
           BaseMesh okmesh = this[i];
           int nvert = okmesh.NumberVertices;

           MYVERTEX[] vary = (MYVERTEX[])okmesh.LockVertexBuffer(typeof(MYVERTEX), Microsoft.DirectX.Direct3D.LockFlags.NoSystemLock, nvert);
           if(vary == null)
           {
               System.Windows.Forms.MessageBox.Show("Can't lock vertex buffer in BsMesh.BoundBox");
               return false;
           }

           for(int j=0; j<nvert; j++)
           {
               Vector3 pt = vary[j].p;
               Vector3 ptg = Vector3.TransformCoordinate( pt, WorldMatrix );

               if(min.X >= ptg.X) min.X = ptg.X;
               if(min.Y >= ptg.Y) min.Y = ptg.Y;
               if(min.Z >= ptg.Z) min.Z = ptg.Z;
               if(max.X <= ptg.X) max.X = ptg.X;
               if(max.Y <= ptg.Y) max.Y = ptg.Y;
               if(max.Z <= ptg.Z) max.Z = ptg.Z;
           }
           okmesh.UnlockVertexBuffer();
       }
      
       return true;
    }

    /// <summary>
    /// Returns the box as a two-element array, [0] = min and [1] = max, or null when a vertex
    /// buffer could not be locked.
    /// </summary>
    public VD3[] BoundBox(ref Matrix WorldMatrix)
    {
        VD3 min, max;
        if(BoundBox(ref WorldMatrix, out min, out max))
        {
            VD3[] bb = new VD3[2];
            bb[0] = min;    bb[1] = max;
            return bb;
        }

        return null;
    }

    /// <summary>
    /// Writes one ARGB color into the diffuse field of every vertex. Before MakeDxMeshs has run it
    /// does nothing.
    /// </summary>
    public void SetColor(Color col)
    {
        int argc = col.ToArgb();
        if (!HostSpouseExistsP()) { return; }

        for (int i = 0; i < m_SM.Meshes.Length; i++)
        {
            BaseMesh okmesh = m_SM.Meshes[i].Mesh;
            int nvert = okmesh.NumberVertices;

            MYVERTEX[] vary = (MYVERTEX[])okmesh.LockVertexBuffer(typeof(MYVERTEX), Microsoft.DirectX.Direct3D.LockFlags.NoSystemLock, nvert);

            for (int j = 0; j < nvert; j++)
                vary[j].dc = argc;

            okmesh.UnlockVertexBuffer();
        }
    }

    /// <summary>
    /// colors holds one array per part, indexed by part vertex. Each piece finds its part by moving
    /// ip forward through m_SM.Parts, so pieces are expected in part order.
    /// </summary>
    public void SetColor(MemI[] colors)
    {
        if (colors == null) { return; }

        int ip = 0;
        for (int im = 0; im < m_SM.Meshes.Length; im++)
        {
            if (m_SM.Parts[ip] != m_SM.Meshes[im].Part)
            {
                for (; ip < m_SM.Parts.Length; ip++)
                    if (m_SM.Parts[ip] == m_SM.Meshes[im].Part)
                        break;
            }

            SurfacePart surp = m_SM.Meshes[im];
            BaseMesh okmesh = surp.Mesh;
            int nvert = surp.NVert;

            MYVERTEX[] vary = (MYVERTEX[])okmesh.LockVertexBuffer(typeof(MYVERTEX), Microsoft.DirectX.Direct3D.LockFlags.NoSystemLock, nvert);
            if (vary == null)
            {
                System.Windows.Forms.MessageBox.Show("Can't lock vertex buffer");
                return;
            }

            for (int j = 0; j < nvert; j++)
                vary[j].dc = colors[ip][surp.VertRef[j]] | unchecked((int)0xFF000000);

            okmesh.UnlockVertexBuffer();
        }
    }

    /// <summary>
    /// One color array is shared by all pieces, indexed through each piece's VertRef. Alpha is
    /// forced to opaque as in the per-part overload.
    /// </summary>
    public void SetColor(MemI colors)
    {
        if (colors == null) { return; }

        for (int im = 0; im < m_SM.Meshes.Length; im++)
        {
            SurfacePart surp = m_SM.Meshes[im];
            BaseMesh okmesh = this[im];
            int nvert = surp.NVert;

            MYVERTEX[] vary = (MYVERTEX[])okmesh.LockVertexBuffer(typeof(MYVERTEX), Microsoft.DirectX.Direct3D.LockFlags.NoSystemLock, nvert);
            if (vary == null)
            {
                System.Windows.Forms.MessageBox.Show("Can't lock vertex buffer");
                return;
            }

            for (int j = 0; j < nvert; j++)
                vary[j].dc = colors[surp.VertRef[j]] | unchecked((int)0xFF000000);

            okmesh.UnlockVertexBuffer();
        }
    }

    /// <summary>
    /// Casts a ray from screen point (x, y) and returns the nearest hit across all pieces. It
    /// returns false and a zero vector when no piece is hit.
    /// </summary>
    public override bool PickPoint(S3DirectX d3dDevice, int x, int y, Matrix wm, out Vector3 best_pt)
    {
        float rmin = float.MaxValue;
        Vector3 direc6;
        Vector3 origi6;
        IntersectInformation rv = new IntersectInformation();

        d3dDevice.DirAndOrig(out direc6, out origi6, x, y);
        // The ray is moved into the mesh's local space, because Mesh.Intersect tests untransformed
        // vertices.
        d3dDevice.DirAndOrig2local(ref direc6, ref origi6, wm);

        bool intered = false;
        best_pt = new Vector3();
        for (int i = 0; i < m_SM.Meshes.Length; i++)
        {
            Mesh mesh = (Mesh)m_SM.Meshes[i].Mesh;
            bool rc = mesh.Intersect(origi6, direc6, out rv);
            if (rc && rv.Dist < rmin)
            {
                rmin = rv.Dist;
                // The hit point is rebuilt along the local ray at distance rmin and then mapped
                // back to world space with wm.
                best_pt = Vector3.TransformCoordinate((direc6 * rmin + origi6), wm);
                intered = true;
            }
        }

        return intered;
    }

    public void Save(BinaryWriter bw)
    {
        
    }

    /// <summary>
    /// Clears m_binited, so MakeDxMeshs will build device meshes for the newly read split mesh.
    /// </summary>
    public void LoadIn(BinaryReader br)
    {
        m_binited = false;
        m_SM = new SplittedMesh();
        m_SM.ReadFromFile(br);
    }
}
//~FILE~=============================================================

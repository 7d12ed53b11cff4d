// Stand-in for Managed DirectX 1.1 Direct3D: vertex buffers and meshes keep their data in memory.
// A lock hands out a typed copy of the data (of any vertex type of the right size), and the unlock
// writes it back; drawing does nothing. Mesh.Intersect tests the mesh's own triangles.
using System;
using System.Runtime.InteropServices;
using Microsoft.DirectX;

namespace Microsoft.DirectX.Direct3D
{
    /// <summary>The bytes of a buffer and the typed copy a lock has handed out.</summary>
    internal class Store
    {
        public byte[] Data;
        private Array m_locked;
        private int m_offset;
        private bool m_readOnly;

        public Store(int bytes) { Data = new byte[bytes]; }

        public Array Lock(Type t, int offset, int count, LockFlags flags)
        {
            int size = Marshal.SizeOf(t);
            if (count < 0)
                count = (Data.Length - offset) / size;
            Array a = Array.CreateInstance(t, count);
            GCHandle h = GCHandle.Alloc(a, GCHandleType.Pinned);
            try { Marshal.Copy(Data, offset, h.AddrOfPinnedObject(), count * size); }
            finally { h.Free(); }
            m_locked = a;
            m_offset = offset;
            m_readOnly = (flags & LockFlags.ReadOnly) != 0;
            return a;
        }

        public void Unlock()
        {
            if (m_locked != null && !m_readOnly && m_locked.Length > 0)
            {
                int bytes = m_locked.Length * Marshal.SizeOf(m_locked.GetType().GetElementType());
                GCHandle h = GCHandle.Alloc(m_locked, GCHandleType.Pinned);
                try { Marshal.Copy(h.AddrOfPinnedObject(), Data, m_offset, bytes); }
                finally { h.Free(); }
            }
            m_locked = null;
        }
    }

    public struct VertexBufferDescription
    {
        public int Size;
    }

    public class VertexBuffer : IDisposable
    {
        internal readonly Store m_store;
        private readonly Type m_type;
        private bool m_disposed;

        public VertexBuffer(Type vertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
        {
            m_type = vertexType;
            m_store = new Store(numVerts * Marshal.SizeOf(vertexType));
        }

        internal VertexBuffer(Type vertexType, Store store)
        {
            m_type = vertexType;
            m_store = store;
        }

        public VertexBufferDescription Description
        {
            get { VertexBufferDescription d; d.Size = m_store.Data.Length; return d; }
        }

        public Array Lock(int offsetToLock, LockFlags flags) { return m_store.Lock(m_type, offsetToLock, -1, flags); }

        public Array Lock(int offsetToLock, Type typeVertex, LockFlags flags, params int[] ranks)
        {
            return m_store.Lock(typeVertex, offsetToLock, ranks[0], flags);
        }

        public void Unlock() { m_store.Unlock(); }

        public bool Disposed { get { return m_disposed; } }

        public void Dispose() { m_disposed = true; }
    }

    public struct IntersectInformation
    {
        public int FaceIndex;
        public float U, V;
        /// <summary>The ray parameter of the hit: hit = rayPos + Dist * rayDir.</summary>
        public float Dist;
    }

    /// <summary>A triangle mesh: vertices of one layout and 16-bit indices, three per face.</summary>
    public class BaseMesh : IDisposable
    {
        internal Store m_vertices;
        internal Store m_indices;
        internal int m_numVertices, m_numFaces, m_stride;
        internal VertexFormats m_format;

        internal BaseMesh(int numFaces, int numVertices, VertexFormats format, int stride)
        {
            m_numFaces = numFaces;
            m_numVertices = numVertices;
            m_format = format;
            m_stride = stride;
            m_vertices = new Store(numVertices * stride);
            m_indices = new Store(numFaces * 3 * 2);
        }

        public int NumberVertices { get { return m_numVertices; } }
        public virtual int NumberFaces { get { return m_numFaces; } set { } }
        public VertexFormats VertexFormat { get { return m_format; } }
        public int NumberBytesPerVertex { get { return m_stride; } }
        public VertexBuffer VertexBuffer { get { return new VertexBuffer(typeof(byte), m_vertices); } }

        public Array LockVertexBuffer(Type typeVertex, LockFlags flags, params int[] ranks)
        {
            return m_vertices.Lock(typeVertex, 0, ranks[0], flags);
        }

        public void UnlockVertexBuffer() { m_vertices.Unlock(); }

        public Array LockIndexBuffer(Type typeIndex, LockFlags flags, params int[] ranks)
        {
            return m_indices.Lock(typeIndex, 0, ranks[0], flags);
        }

        public void UnlockIndexBuffer() { m_indices.Unlock(); }

        /// <summary>
        /// Draws nothing in this stub, whereas Direct3D renders the faces of that attribute subset.
        /// </summary>
        public void DrawSubset(int attributeID) { }

        public void Dispose() { }

        /// <summary>The position of vertex i (each layout starts with x, y, z).</summary>
        internal Vector3 Position(int i)
        {
            int o = i * m_stride;
            return new Vector3(BitConverter.ToSingle(m_vertices.Data, o), BitConverter.ToSingle(m_vertices.Data, o + 4),
                BitConverter.ToSingle(m_vertices.Data, o + 8));
        }

        internal int Index(int i) { return BitConverter.ToUInt16(m_indices.Data, i * 2); }
    }

    public class Mesh : BaseMesh
    {
        public Mesh(int numFaces, int numVertices, MeshFlags options, VertexFormats vertexFormat, Device device)
            : base(numFaces, numVertices, vertexFormat, Stride(vertexFormat))
        {
        }

        private static int Stride(VertexFormats f)
        {
            int n = 12;
            if ((f & VertexFormats.Normal) != 0) n += 12;
            if ((f & VertexFormats.Diffuse) != 0) n += 4;
            if ((f & VertexFormats.Texture1) != 0) n += 8;
            return n;
        }

        /// <summary>A copy in another layout; the stand-in keeps each vertex's position and the faces.</summary>
        public Mesh Clone(MeshFlags options, VertexFormats vertexFormat, Device device)
        {
            // Only the first 12 bytes of each vertex (the position) are copied; Direct3D also
            // converts the normals and other elements both layouts share, but here they stay zero.
            Mesh m = new Mesh(m_numFaces, m_numVertices, options, vertexFormat, device);
            for (int i = 0; i < m_numVertices; i++)
                Buffer.BlockCopy(m_vertices.Data, i * m_stride, m.m_vertices.Data, i * m.m_stride, 12);
            Buffer.BlockCopy(m_indices.Data, 0, m.m_indices.Data, 0, m_indices.Data.Length);
            return m;
        }

        /// <summary>The stand-in reads no mesh files.</summary>
        public static Mesh FromFile(string filename, MeshFlags options, Device device)
        {
            // Always throws in this stub, whereas Direct3D loads the mesh from the .x file.
            throw new NotSupportedException("Mesh.FromFile: the Direct3D stand-in reads no .x files: " + filename);
        }

        /// <summary>A box of the given sizes centred on the origin.</summary>
        public static Mesh Box(Device device, float width, float height, float depth)
        {
            // Direct3D's box has 24 vertices with flat face normals; this stub builds 8 shared
            // corners whose normals point out from the centre, e.g. corner 7 at (w/2, h/2, d/2)
            // gets the normalised (w, h, d).
            Mesh m = new Mesh(12, 8, MeshFlags.Managed, VertexFormats.Position | VertexFormats.Normal, device);
            CustomVertex.PositionNormal[] v = (CustomVertex.PositionNormal[])m.LockVertexBuffer(typeof(CustomVertex.PositionNormal), LockFlags.None, 8);
            for (int i = 0; i < 8; i++)
            {
                v[i].X = ((i & 1) == 0 ? -width : width) / 2;
                v[i].Y = ((i & 2) == 0 ? -height : height) / 2;
                v[i].Z = ((i & 4) == 0 ? -depth : depth) / 2;
                Vector3 n = Vector3.Normalize(new Vector3(v[i].X, v[i].Y, v[i].Z));
                v[i].Nx = n.X; v[i].Ny = n.Y; v[i].Nz = n.Z;
            }
            m.UnlockVertexBuffer();
            ushort[] f = { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            ushort[] ix = (ushort[])m.LockIndexBuffer(typeof(ushort), LockFlags.None, 36);
            f.CopyTo(ix, 0);
            m.UnlockIndexBuffer();
            return m;
        }

        /// <summary>A sphere of the given radius about the origin, of slices x stacks quads.</summary>
        public static Mesh Sphere(Device device, float radius, int slices, int stacks)
        {
            int nv = (slices + 1) * (stacks + 1);
            Mesh m = new Mesh(2 * slices * stacks, nv, MeshFlags.Managed, VertexFormats.Position | VertexFormats.Normal, device);
            CustomVertex.PositionNormal[] v = (CustomVertex.PositionNormal[])m.LockVertexBuffer(typeof(CustomVertex.PositionNormal), LockFlags.None, nv);
            for (int j = 0, k = 0; j <= stacks; j++)
                for (int i = 0; i <= slices; i++, k++)
                {
                    double th = Math.PI * j / stacks, ph = 2 * Math.PI * i / slices;
                    v[k].Nx = (float)(Math.Sin(th) * Math.Cos(ph)); v[k].Ny = (float)(Math.Sin(th) * Math.Sin(ph)); v[k].Nz = (float)Math.Cos(th);
                    v[k].X = radius * v[k].Nx; v[k].Y = radius * v[k].Ny; v[k].Z = radius * v[k].Nz;
                }
            m.UnlockVertexBuffer();
            ushort[] ix = (ushort[])m.LockIndexBuffer(typeof(ushort), LockFlags.None, 6 * slices * stacks);
            for (int j = 0, k = 0; j < stacks; j++)
                for (int i = 0; i < slices; i++)
                {
                    int a = j * (slices + 1) + i, b = a + slices + 1;
                    ix[k++] = (ushort)a; ix[k++] = (ushort)b; ix[k++] = (ushort)(a + 1);
                    ix[k++] = (ushort)(a + 1); ix[k++] = (ushort)b; ix[k++] = (ushort)(b + 1);
                }
            m.UnlockIndexBuffer();
            return m;
        }

        /// <summary>The nearest triangle of the mesh that the ray meets in front of rayPos.</summary>
        public bool Intersect(Vector3 rayPos, Vector3 rayDir, out IntersectInformation closestHit)
        {
            closestHit = new IntersectInformation();
            bool hit = false;
            for (int f = 0; f < m_numFaces; f++)
            {
                Vector3 v0 = Position(Index(3 * f)), v1 = Position(Index(3 * f + 1)), v2 = Position(Index(3 * f + 2));
                Vector3 e1 = v1 - v0, e2 = v2 - v0;
                Vector3 p = Vector3.Cross(rayDir, e2);
                float det = Vector3.Dot(e1, p);
                if (det == 0)
                    continue;
                Vector3 t = rayPos - v0;
                float u = Vector3.Dot(t, p) / det;
                if (u < 0 || u > 1)
                    continue;
                Vector3 q = Vector3.Cross(t, e1);
                float w = Vector3.Dot(rayDir, q) / det;
                if (w < 0 || u + w > 1)
                    continue;
                float d = Vector3.Dot(e2, q) / det;
                if (d < 0 || (hit && d >= closestHit.Dist))
                    continue;
                hit = true;
                closestHit.FaceIndex = f; closestHit.U = u; closestHit.V = w; closestHit.Dist = d;
            }
            return hit;
        }
    }

    /// <summary>A mesh drawn at a chosen number of faces (its level of detail).</summary>
    public class ProgressiveMesh : BaseMesh
    {
        private int m_drawFaces;

        public ProgressiveMesh(BaseMesh m) : base(m.m_numFaces, m.m_numVertices, m.m_format, m.m_stride)
        {
            m_vertices = m.m_vertices;
            m_indices = m.m_indices;
            m_drawFaces = m.m_numFaces;
        }

        /// <summary>
        /// Direct3D simplifies the mesh to the requested face count; this stub only stores the
        /// count clamped to 0..m_numFaces and keeps every index, e.g. setting 50 on a 12-face mesh
        /// gives 12.
        /// </summary>
        public override int NumberFaces { get { return m_drawFaces; } set { m_drawFaces = Math.Max(0, Math.Min(value, m_numFaces)); } }
    }
}

/*
 * Turns indexed triangle meshes into Direct3D mesh objects, and reads packed bit streams.
 * SplittedMesh.Create sums per-vertex normals from face cross products and normalizes them, then
 * SplitMesh cuts each part into SurfacePart chunks whose local vertex indices fit in 16 bits. Each
 * SurfacePart copies its faces and vertex references and computes a bounding box. Its MakeDxMesh
 * builds vertices with position, normal and opaque color and creates the device mesh. Create, or a
 * reader that calls it, must run before MakeDxMeshs or GetBounds, because it sets Parts and
 * Meshes.
 */
using System;
using System.Collections;
using melvania.DxExport;
using norlania.lib.math.geom;
using norlania.lib.math;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using Microsoft.DirectX;
using System.IO;
using melvania.dx.DxControl;

namespace melvania.dx.DxMeshProvider
{
    public class SurfacePart
    {
        private const int ALFAVALUE = 255;

        public int NVert;
        int NFace;
        MemUS Faces;
        public MemI VertRef;
        public MeshPart Part;
        public BaseMesh Mesh;
        public BoundBoxAA BBox;

        /// <summary>
        /// The arrays passed in are SplitMesh's scratch buffers, which are reused for the next
        /// chunk, so both are copied here.
        /// </summary>
        public SurfacePart(int _NVert, MemI pVert, int _NFace, MemUS pFace, MeshPart part)
        {
            NFace = _NFace;
            NVert = _NVert;
            Faces = new MemUS(3 * NFace);
            VertRef = new MemI(NVert);
            for( int i=0; i<3*NFace; i++ )
            {
                Faces[i] = pFace[i];
            }
            float minx = float.MaxValue;
            float maxx = float.MinValue;
            float miny = minx, maxy = maxx;
            float minz = minx, maxz = maxx;
            for (int i = 0; i < NVert; i++ )
            {
                VertRef[i] = pVert[i];
                int iv = VertRef[i];
                minx = Math.Min(minx, part.V[iv].X);
                maxx = Math.Max(maxx, part.V[iv].X);
                miny = Math.Min(miny, part.V[iv].Y);
                maxy = Math.Max(maxy, part.V[iv].Y);
                minz = Math.Min(minz, part.V[iv].Z);
                maxz = Math.Max(maxz, part.V[iv].Z);
            }
            // The box is given by its minimum corner and three corners, each moved to the maximum
            // along one axis. With NVert 0 the extremes stay at float.MaxValue and float.MinValue.
            BBox = new BoundBoxAA(new Vector3(minx, miny, minz), new Vector3(maxx, miny, minz),
            new Vector3(minx, maxy, minz), new Vector3(minx, miny, maxz));
            Part = part;
        }

        public void MakeDxMesh(Device d3dDevice, bool bMulRes)
        {
            // The three-argument Color.FromArgb overload makes an opaque color with red component
            // ALFAVALUE and green and blue zero.
            MakeDxMesh(d3dDevice, bMulRes, Color.FromArgb(ALFAVALUE, 0, 0));
        }

        public void MakeDxMesh(Device d3dDevice, bool bMulRes, Color defcolor)
        {
            MemMYVERTEX verts = new MemMYVERTEX(NVert);
            int color = defcolor.ToArgb();
            for (int i = 0; i < NVert; i++)
            {
                int idx = VertRef[i];
                // When the part has a color array, its per-vertex colors replace the default.
                if (Part.VC != null)
                {
                    color = Part.VC[idx];
                }
                makeMyVertex(verts, Part.V, Part.Norm, i, idx, color);
            }
            Mesh = S3DirectX.Create3DMesh(d3dDevice, NVert, verts, NFace * 3, Faces, bMulRes);
        }

        private static void makeMyVertex(MemMYVERTEX verts, MemFPT V, MemFPT N, int iv, int idx, int color )
        {
            MYVERTEX vv = verts[iv];
            vv.p.X = V[idx].X;
            vv.p.Y = V[idx].Y;
            vv.p.Z = V[idx].Z;
            vv.n.X = N[idx].X;
            vv.n.Y = N[idx].Y;
            vv.n.Z = N[idx].Z;

            // The top byte is forced to 0xFF, so every vertex is opaque whatever alpha its source
            // color had.
            vv.dc = color | unchecked((int)0xFF000000);
            verts[iv] = vv;
        }
    }

    public class SplittedMesh
    {
        public SurfacePart[] Meshes;
        public MeshPart[] Parts;

        public void MakeDxMeshs(Microsoft.DirectX.Direct3D.Device d3dDevice, bool bMulRes, Color defcolor)
        {
            for (int i = 0; i < Meshes.Length; i++)
            {
                Meshes[i].MakeDxMesh(d3dDevice, bMulRes, defcolor);
            }
        }

        private static void AddNorm(MemFPT N, MemFPT V, int N1, int N2, int N3)
        {
            AddNorm(N, V, N1, N2, N3, true, true, true);
        }

        private static void AddNorm(MemFPT N, MemFPT V, int N1, int N2, int N3,
            bool chgN1, bool chgN2, bool chgN3)
        {
            // Получим вектор нормали
            float N4 = -(V[N2].Y - V[N1].Y) * (V[N3].Z - V[N1].Z) + (V[N2].Z - V[N1].Z) * (V[N3].Y - V[N1].Y);
            float N5 = -(V[N2].Z - V[N1].Z) * (V[N3].X - V[N1].X) + (V[N2].X - V[N1].X) * (V[N3].Z - V[N1].Z);
            float N6 = -(V[N2].X - V[N1].X) * (V[N3].Y - V[N1].Y) + (V[N2].Y - V[N1].Y) * (V[N3].X - V[N1].X);

            // N4..N6 are the negated cross product of (V2 - V1) and (V3 - V1), left unnormalized
            // so that larger triangles weigh more. For example, V1 = (0,0,0), V2 = (1,0,0) and V3
            // = (0,1,0) give (0, 0, -1). The flags leave individual corners out of the sum.
            if (chgN1)
            {
                FPoint pp = N[N1];
                pp.X += N4;
                pp.Y += N5;
                pp.Z += N6;
                N[N1] = pp;
            }
            if (chgN2)
            {
                FPoint pp = N[N2];
                pp.X += N4;
                pp.Y += N5;
                pp.Z += N6;
                N[N2] = pp;
            }
            if (chgN3)
            {
                FPoint pp = N[N3];
                pp.X += N4;
                pp.Y += N5;
                pp.Z += N6;
                N[N3] = pp;
            }
        }

        static void NormNorm(MemFPT V, int i)
        {
            FPoint fp = V[i];
            // A vertex that got no face contribution has length zero, and the division then gives
            // NaN components.
            float w = (float)Math.Sqrt((double)(fp.X * fp.X + fp.Y * fp.Y + fp.Z * fp.Z));
            fp.X = fp.X / w;
            fp.Y = fp.Y / w;
            fp.Z = fp.Z / w;
            V[i] = fp;
        }

        public bool Create(MemFPT pts, MemIF fs)
        {
            return Create(pts.Length, pts, fs.Length, fs, null);
        }

        public bool Create(MemFPT pts, MemIF fs, MemI Col)
        {
            return Create(pts.Length, pts, fs.Length, fs, Col);
        }

        public bool Create(int NV, MemFPT V, int NF, MemIF F, MemI Col)
        {
            MeshPart[] mp = new MeshPart[1];
            mp[0] = new MeshPart();
            mp[0].NV = NV;
            mp[0].V = V;
            mp[0].NF = NF;
            mp[0].F = F;
            mp[0].VC = Col;
            return Create(mp);
        }

        public bool Create(MeshPart[] parts)
        {
            Parts = parts;
            for (int p = 0; p < parts.Length; p++ )
            {
                // An existing Norm array is kept and added to, not cleared.
                if( parts[p].Norm == null )
                {
                    parts[p].Norm = new MemFPT(parts[p].NV);
                }
                for (int i = 0; i < parts[p].NF; i++)
                {
                    IntFace face = parts[p].F[i];
                    int N1 = face.v1;
                    int N2 = face.v2;
                    int N3 = face.v3;
                    if (parts[p].ActiveNorm != null)
                    {
                        AddNorm(parts[p].Norm, parts[p].V, N1, N2, N3,
                           parts[p].ActiveNorm[N1], parts[p].ActiveNorm[N2], parts[p].ActiveNorm[N3]);
                    }
                    else
                    {
                        AddNorm(parts[p].Norm, parts[p].V, N1, N2, N3);
                    }
                }
                for (int i = 0; i < parts[p].NV; i++)
                {
                    NormNorm(parts[p].Norm, i);
                }
            }
            SplitMesh();
            return true;
        }

        /// <summary>
        /// Scans every vertex of every part, including vertices no face uses. It always returns
        /// true; with no vertices, min holds float.MaxValue on each axis.
        /// </summary>
        public bool GetBounds(out VD3 min, out VD3 max)
        {
            float minx = float.MaxValue;
            float maxx = float.MinValue;
            float miny = minx;
            float maxy = maxx;
            float minz = minx;
            float maxz = maxx;
            for (int p = 0; p < Parts.Length; p++)
            {
                for (int i = 0; i < Parts[p].NV; i++)
                {
                    minx = Math.Min(minx, Parts[p].V[i].X);
                    maxx = Math.Max(maxx, Parts[p].V[i].X);
                    miny = Math.Min(miny, Parts[p].V[i].Y);
                    maxy = Math.Max(maxy, Parts[p].V[i].Y);
                    minz = Math.Min(minz, Parts[p].V[i].Z);
                    maxz = Math.Max(maxz, Parts[p].V[i].Z);
                }
            }
            min = new VD3(minx, miny, minz);
            max = new VD3(maxx, maxy, maxz);
            return true;
        }

        public bool CreateFromIV(int NV, MemFPT V, int NF, MemI F)
        {
            int NT = 0;
            MemIF ms = null;
            ReadMeshFile.ConvertIVtoTriangles(NF, F, out NT, out ms);

            return Create(NV, V, NT, ms, null);
        }

        private void SplitMesh()
        {
            ArrayList lst = new ArrayList();
            int j;
            ushort MAXLST = 65535;
            // np maps each chunk-local vertex index to a part vertex, and ptt holds the chunk's
            // local triangle indices. Both are sized for 64000 entries of each kind and reused for
            // every chunk.
            MemI np = new MemI(64000);
            MemUS ptt = new MemUS(192000);
            for (int p = 0; p < Parts.Length; p++)
            {
                // lsw maps a part vertex to its local index in the current chunk. 65535 marks a
                // vertex not yet in the chunk, so local indices must stay below it.
                MemUS lsw = new MemUS(Parts[p].NV);
                int i = 0;
                while (i < Parts[p].NF)
                {
                    int j0, j1;
                    // занулим массив указателей на вершины
                    for (j = 0; j < Parts[p].NV; j++)
                    {
                        lsw[j] = MAXLST;
                    }
                    // переберем отрезки и будем их добавлять, пока не будет ограничений
                    j0 = 0;
                    int m = 0;
                    int k = i;
                    // Whole triangles are added while fewer than 63997 local vertices exist, so a
                    // triangle bringing three new vertices ends at 63999 at most. If every
                    // triangle has three unshared vertices, a chunk stops after 21333 triangles
                    // holding 63999 vertices.
                    for (; j0 < 63997 && m < 64000 && k < Parts[p].NF; m++, k++)
                    {
                        // переберем треугольники
                        for (j1 = 0; j1 < 3; j1++)
                        {
                            int iv;
                            if (j1 == 0)
                            {
                                iv = Parts[p].F[k].v1;
                            }
                            else if (j1 == 1)
                            {
                                iv = Parts[p].F[k].v2;
                            }
                            else
                            {
                                iv = Parts[p].F[k].v3;
                            }
                            ushort idx = lsw[iv];
                            if (idx == MAXLST)
                            {
                                np[j0] = iv;
                                idx = (ushort)j0;
                                lsw[iv] = idx;
                                j0++;
                            }
                            ptt[3 * m + j1] = idx;
                        }
                    }
                    // k is the first face not taken, so the next chunk resumes there. A part
                    // without faces produces no chunk.
                    i = k;
                    lst.Add(new SurfacePart(j0, np, m, ptt, Parts[p]));
                }
            }
            Meshes = (SurfacePart[])lst.ToArray(typeof(SurfacePart));
        }

        public bool ReadFromFile(BinaryReader fp)
        {
            return _ReadFromFile(fp);
        }

        public bool _ReadFromFile(BinaryReader fp)
        {
            int n = 0;
            MeshPart[] mp = null;
            // Create runs only when ReadMesh reports success.
            return ReadMeshFile.ReadMesh(fp, out mp, out n) && Create(mp);
        }

        public bool FromMeshFile(string fn)
        {
            // Always reports failure without opening the file.
            return false;
        }
    }

    // Инпут сриам
    class InpStr
    {
        unsafe int* buf;
        /// <summary>
        /// sh counts the bits of last already consumed. 32 means none are left, so the first Read
        /// loads a word.
        /// </summary>
        int ptr, sh, len;
        uint last;

        void Restart()
        {
            ptr = 0;
            sh = 32;
            last = 0;
        }

        unsafe public InpStr(int* _buf, int _len)
        {
            len = _len;
            buf = _buf;
            ptr = 0;
            sh = 32;
            last = 0;
        }

        unsafe public int Read(int nb)
        {
            // nb must be at most 32. The early return for 0 is needed because C# masks a uint
            // shift by 32 to 0, which would return word bits instead of 0.
            if (nb == 0) return 0;
            // lb is how many requested bits go past the ones left in last. For example, sh = 28
            // and nb = 8 give lb = 4: the 4 remaining bits become bits 7..4 of the result, the
            // next word's top 4 bits fill bits 3..0, and sh becomes 4.
            int lb = nb + sh - 32;
            int res = 0;
            if (lb > 0)
            {
                // Skipped when last is used up, because a shift by 32 would be masked to 0 and
                // leave the stale word in the result.
                if (sh != 32)
                {
                    res = (int)((last << sh) >> (32 - nb));

                }
                nb = lb;
                last = (uint)buf[ptr++];
                sh = 0;
                // At the end of the buffer ptr steps back, so later reads reuse the last word
                // instead of reading past len.
                if (ptr == len) ptr--;
            }
            lb = sh;
            sh += nb;
            res += (int)((last << lb) >> (32 - nb));
            return res;
        }
    }
}

/*
 * Keeps Direct3D point-list vertex buffers for one PLDArea at several levels of detail, loading or
 * freeing one level per call so a caller can spread the work over frames. Slots run from the most
 * detailed level at index 0 to a last slot that holds every level from MinLOD through the max
 * level in one buffer. LOD is the target level and cLOD the lowest level loaded, so levels cLOD
 * and up are in memory. NeedUpdate compares the two, and UpdateCash or FreeCash then moves cLOD
 * one step toward LOD. Render and PickPoint walk the loaded slots, and CheckPriority sets the
 * priority from a frustum cull.
 */
using System;
using System.Drawing;
using System.Collections;

using melvania.dx.DxControl;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace melvania.dx.DxMeshProvider
{
        public class PLDAreaCash
    {
        /// <summary>
        /// One slot per level from 0 to minlod, with the last slot shared by every coarser level. A
        /// null slot means that level had no points or is not loaded.
        /// </summary>
        private Microsoft.DirectX.Direct3D.VertexBuffer[] m_DxVertexBuf;

        public PLDArea m_Area;
        public string m_Name = "";

        private int m_LOD;
        private BoundBoxAA m_BBox;
        private bool m_ShowBounding;
        private int m_cLOD;
        private EPriority m_Priority = EPriority.EOptimized;
        private int m_maxLOD;
        private Microsoft.DirectX.Direct3D.Material m_bboxmaterial = new Material();
        private Microsoft.DirectX.Direct3D.Mesh m_bboxmesh;
        private Microsoft.DirectX.Matrix m_bboxwm = new Matrix();
        

        /// <summary>
        /// Both levels start at maxlod + 1, one past the coarsest level, meaning nothing is loaded
        /// or wanted yet. The array gets minlod + 1 slots, so minlod is the coarsest level that
        /// gets a slot of its own.
        /// </summary>
        public PLDAreaCash(string name, PLDArea area, int maxlod, int minlod)
        {
            m_Name = name;
            m_Area = area;
            m_LOD = maxlod + 1;
            m_cLOD = maxlod + 1;
            m_DxVertexBuf = new VertexBuffer[minlod + 1];
            m_BBox = new BoundBoxAA(area.BBox);
            m_maxLOD = maxlod;
        }



        public BoundBoxAA BoundBox
        {
            get { return m_BBox; }
        }

        public EPriority Priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        public int LOD
        {
            get { return m_LOD; }
            set { m_LOD = value; }
        }

        public bool ShowBounding
        {
            get { return m_ShowBounding; }
            set { m_ShowBounding = value; }
        }

        public int cLOD
        {
            get { return m_cLOD; }
        }

        /// <summary>
        /// The text has the form name(V) - cLOD : LOD : PtsCount, for example "a(O) - 2 : 1 : 500".
        /// Any priority other than EVIP or EOptimized shows as (H).
        /// </summary>
        public override string ToString()
        {
            string s = "(H)";
            if (m_Priority == EPriority.EVIP)
            {
                s = "(V)";
            }
            else if (m_Priority == EPriority.EOptimized)
            {
                s = "(O)";
            }
            string s1 = String.Format(" - {0} : {1} : {2}", m_cLOD, m_LOD, PtsCount);
            return m_Name + s + s1;
        }

        /// <summary>
        /// Clamps a level to the last slot. For example, with 4 slots (minlod 3), levels 0 to 2 map
        /// to themselves and levels 3 or above map to slot 3.
        /// </summary>
        private int IndexFromLOD(int lod)
        {
            int index = m_DxVertexBuf.Length - 1;
            if (lod < index)
            {
                return lod;
            }
            else
            {
                return index;
            }

        }

        public int MinLOD
        {
            get { return m_DxVertexBuf.Length - 1; }
        }

        /// <summary>
        /// A strong inside result gives EVIP, any other visible result gives EOptimized, and an
        /// outside result gives EHidden and returns false.
        /// </summary>
        public bool CheckPriority(CULLINFO cull)
        {
            CULLRESULT result = cull.CullObject(m_BBox.Corners, m_BBox.Planes);

            if (result != CULLRESULT.CULLOUTSIDE)
            {
                if (result == CULLRESULT.CULLINSIDESTRONG)
                {
                    m_Priority = EPriority.EVIP;
                }
                else
                {
                    m_Priority = EPriority.EOptimized;
                }
                return true;
            }
            m_Priority = EPriority.EHidden;

            return false;
        }

        /// <summary>
        /// Builds a new system-memory buffer for levels lod0 to lod1 and puts it in the slot before
        /// disposing the old one. The dispose runs under a lock on the buffer, the same lock Render
        /// and PickPoint hold, so it waits for a draw or pick that is still using it. Any exception
        /// returns false, and the caller then leaves cLOD unchanged.
        /// </summary>
        private bool ReadPoints(S3DirectX d3dDevice, Color fgcolor, int lod0, int lod1, int mincol, int maxcol)
        {
            try
            {
                int np = m_Area.GetNP(lod0, lod1);
                VertexBuffer old = m_DxVertexBuf[IndexFromLOD(lod0)];

                if (np > 0)
                {
                    VertexBuffer vb = new VertexBuffer(typeof(CustomVertex.PositionColored), np, d3dDevice.Renderer, Usage.Points, VertexFormats.Diffuse | VertexFormats.Position, Pool.SystemMemory);
                    CustomVertex.PositionColored[] pts = (CustomVertex.PositionColored[])vb.Lock(0, LockFlags.Discard);
                    m_Area.ReadPoints(pts, 0, lod0, lod1, fgcolor, mincol, maxcol);

                    vb.Unlock();

                    m_DxVertexBuf[IndexFromLOD(lod0)] = vb;
                }
                else
                {
                    // With no points the slot is cleared, and the old buffer below is still
                    // disposed.
                    m_DxVertexBuf[IndexFromLOD(lod0)] = null;
                }
                if (old != null)
                {
                    lock (old)
                    {
                        old.Dispose();
                    }
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public int PtsCount
        {
            get
            {
                // When cLOD is past the max level, nothing is loaded, so the count is zero.
                if (m_cLOD > m_maxLOD) return 0;
                return m_Area.GetNP(m_cLOD);
            }
        }

        public int GetPtsForLOD(int lod)
        {
            if (lod > m_maxLOD) return 0;
            return m_Area.GetNP(lod);
        }

        /// <summary>
        /// Gets value indicating the way cash should be updated.
        /// </summary>
        /// <returns>
        /// -1 - cash should be added
        /// 0 - cash ok
        /// 1 - cash should be removed
        /// </returns>
        public int NeedUpdate()
        {
            // -1 is the case FreeCash acts on (the target is coarser than what is loaded), and 1
            // is the case UpdateCash acts on.
            if (m_LOD > m_cLOD)
            {
                return -1;
            }
            if (m_LOD < m_cLOD)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Moves cash by one level forward.
        /// Use with care, one should call it frequently to obtain nessesary level.
        /// Do it with care, it works slow !
        /// </summary>
        /// <param name="d3dDevice"></param>
        /// <returns></returns>
        public int UpdateCash(S3DirectX d3dDevice, Color fgcolor, int mincol, int maxcol)
        {
            int index = m_DxVertexBuf.Length - 1;

            // Any cLOD beyond the last slot is pulled back to index + 1, so the next load fills
            // the shared last slot.
            if (m_cLOD > index) { m_cLOD = index + 1; }

            if (m_LOD >= m_cLOD) return 0;

            int res = 0;

            int l0 = m_cLOD - 1;
            // Loading into the last slot reads from that level through m_maxLOD in one buffer.
            // Every finer slot reads just its own level. For example, with 4 slots and max level
            // 6, the first call reads levels 3 to 6 and the next reads level 2 alone.
            int l1 = (l0 == index) ? m_maxLOD : l0;

            if (ReadPoints(d3dDevice, fgcolor, l0, l1, mincol, maxcol))
            {
                m_cLOD -= 1;

                // Returns the number of points just loaded, or 0 if nothing was needed or the read
                // failed.
                res += m_Area.GetNP(l0, l1);
            }

            return res;
        }

        /// <summary>
        /// Breaks the cash one time
        /// </summary>
        /// <returns></returns>
        public int FreeCash()
        {
            if (m_LOD > m_cLOD)
            {
                int index = m_DxVertexBuf.Length - 1;
                int i0 = PtsCount;

                // Finer slots are dropped one at a time. Once cLOD reaches the shared last slot,
                // cLOD jumps straight to LOD and the last slot's buffer stays in place.
                if (m_cLOD < index)
                {
                    if (m_DxVertexBuf[m_cLOD] != null)
                    {
                        VertexBuffer vb = m_DxVertexBuf[m_cLOD];
                        m_DxVertexBuf[m_cLOD] = null;

                        lock (vb)
                        {
                            vb.Dispose();
                        }
                    }
                    m_cLOD += 1;
                }
                else
                {
                    m_cLOD = m_LOD;
                }
                // Returns the change in PtsCount caused by this step.
                return PtsCount - i0;
            }
            return 0;
        }

        public void Reset()
        {
            // Puts both levels back to their starting state and disposes every slot, so the next
            // load begins again from the last slot.
            m_LOD = m_maxLOD + 1;
            m_cLOD = m_maxLOD + 1;

            for (int t = 0; t < m_DxVertexBuf.Length; t++)
            {
                if (m_DxVertexBuf[t] != null)
                {
                    if (!m_DxVertexBuf[t].Disposed)
                    {
                        m_DxVertexBuf[t].Dispose();
                    }
                    m_DxVertexBuf[t] = null;
                }
            }
        }

        public void Render(S3DirectX d3dDevice)
        {
            // Draws each slot from cLOD's slot through the last one, so every loaded level is
            // drawn. The point count comes from the buffer's byte size divided by the vertex
            // stride.
            for (int t = IndexFromLOD(m_cLOD); t < m_DxVertexBuf.Length; t++)
            {
                VertexBuffer vb = m_DxVertexBuf[t];
                if (vb != null)
                {
                    lock (vb)
                    {
                        if (!vb.Disposed)
                        {
                            d3dDevice.Renderer.SetStreamSource(0, vb, 0);
                            d3dDevice.Renderer.VertexFormat = VertexFormats.Diffuse | VertexFormats.Position;
                            VertexBufferDescription d = vb.Description;
                            int cnt = d.Size / CustomVertex.PositionColored.StrideSize;
                            d3dDevice.Renderer.DrawPrimitives(PrimitiveType.PointList, 0, cnt);
                        }
                    }
                }
            }

            if (m_ShowBounding)
            {
                d3dDevice.Renderer.RenderState.Lighting = true;

                // The box mesh and its translation to the box centre are built on the first draw
                // and reused after that.
                if (m_bboxmesh == null)
                {
                    m_bboxmesh = Mesh.Box(d3dDevice.Renderer, m_BBox.Width, m_BBox.Height, m_BBox.Depth);
                    m_bboxwm = Matrix.Translation(m_BBox.C);
                }
                // The box is half transparent, blue for EVIP and red for every other priority.
                Color fg = Color.FromArgb(128, (m_Priority == EPriority.EVIP) ? Color.Blue : Color.Red);
                m_bboxmaterial.Diffuse = fg;
                m_bboxmaterial.Ambient = fg;
                d3dDevice.Renderer.Material = m_bboxmaterial;
                d3dDevice.SetupWorldMatrix(m_bboxwm);

                m_bboxmesh.DrawSubset(0);

                // Lighting and the world matrix are put back so later point drawing is not lit or
                // moved.
                d3dDevice.Renderer.RenderState.Lighting = false;

                d3dDevice.SetupWorldMatrix(Matrix.Identity);
            }
        }

        /// <summary>
        /// Find a point neares to the pick ray
        /// </summary>
        /// <param name="vPickRayOrig">Origin of picking ray</param>
        /// <param name="vPickRayDir">Direction of picking ray</param>
        /// <param name="sin">Sine of half cone angle for picking ray</param>
        /// <param name="best_pt">Best point</param>
        /// <param name="dv">Length of ray to best point</param>
        /// <returns>True if ray reaches the point.</returns>
        internal bool PickPoint(Vector3 vPickRayOrig, Vector3 vPickRayDir, Single sin, ref Vector3 best_pt, ref Single dv)
        {
            bool picked = false;
            int nnn = 0;

            Vector3 nn;
            Single np = 0, nv = 0;

            for (int t = IndexFromLOD(m_cLOD); t < m_DxVertexBuf.Length; t++)
            {
                VertexBuffer vb = m_DxVertexBuf[t];
                if (vb != null)
                {
                    lock (vb)
                    {
                        if (!vb.Disposed)
                        {
                            CustomVertex.PositionColored[] pts = (CustomVertex.PositionColored[])vb.Lock(0, LockFlags.None);
                            foreach (CustomVertex.PositionColored pt in pts)
                            {
                                if (pt.X != 0.0f) nnn++;
                                nn = new Vector3(pt.X, pt.Y, pt.Z) - vPickRayOrig;

                                nv = nn.Length();

                                if (nv > 1e-20f)
                                {
                                    np = Vector3.Cross(vPickRayDir, nn).Length() / nv;

                                    if (np < sin && Vector3.Dot(vPickRayDir, nn) > 0)
                                    {
                                        nv += 2 * np;

                                        if (nv < dv)
                                        {
                                            best_pt = nn;
                                            dv = nv;
                                            picked = true;
                                        }
                                    }
                                }
                            }
                            vb.Unlock();
                        }
                    }
                }
            }

            return picked;
        }

        /// <summary>
        /// Combines the ranges that m_Area.ReadPointsA reports for the shared last slot's levels
        /// and, when LOD is finer than the last slot, for level index - 1 as well. A result left at
        /// Int32.MaxValue and Int32.MinValue means no points gave a range.
        /// </summary>
        internal void GetMinMaxA(out int min, out int max)
        {
            min = Int32.MaxValue;
            max = Int32.MinValue;

            // maximum detalisation
            int index = m_DxVertexBuf.Length - 1;
            int l0, l1;

            ReadPointsA(out l0, out l1, index, m_maxLOD);
            if (l0 < min) min = l0;
            if (l1 > max) max = l1;

            if (m_LOD < index)
            {
                ReadPointsA(out l0, out l1, index - 1, index - 1);
                if (l0 < min) min = l0;
                if (l1 > max) max = l1;
            }
        }

        /// <summary>
        /// If there are no points, or an exception is thrown, min and max stay at their starting
        /// extremes. An empty area still returns true.
        /// </summary>
        private bool ReadPointsA(out int min, out int max, int lod0, int lod1)
        {
            min = Int32.MaxValue;
            max = Int32.MinValue;
            try
            {
                int np = m_Area.GetNP(lod0, lod1);

                if (np > 0)
                {
                    int mni = Int32.MaxValue;
                    int mxi = Int32.MinValue;

                    m_Area.ReadPointsA(out min, out max, 0, lod0, lod1);
                    if (mni < min) min = mni;
                    if (mxi > max) max = mxi;
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
    }

    /// <summary>
    /// Orders caches by the integer value of their Priority for sorting.
    /// </summary>
    internal class PLDAreaCashComparer : System.Collections.IComparer
    {
        #region IComparer Members
        int System.Collections.IComparer.Compare(System.Object a, System.Object b)
        {
            PLDAreaCash cac1 = a as PLDAreaCash;
            PLDAreaCash cac2 = b as PLDAreaCash;
            return Comparer.Default.Compare((int)cac1.Priority, (int)cac2.Priority);
        } 
        #endregion
    }
}

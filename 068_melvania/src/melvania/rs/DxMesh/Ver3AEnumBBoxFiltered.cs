using System;
using melvania.dx;
using melvania.DxExport;
using Microsoft.DirectX;
using System.Collections;

namespace melvania.rs.DxMesh
{
    /// <summary>
    /// Filters data in FPoints according to its visibility in BBox.
    /// InternalFormat is that of the last chunk read by data iterator: If HasA then Current is FPointA otherwise it's FPoint. Use HasA property to check which.
    /// </summary>
    public class Ver3AEnumBBoxFiltered : IVertexEnumerator, IEnumerator
    {
        /// <summary>
        /// Number of items in one chunk of the visibility matrix.
        /// </summary>
        const int msk = 64000;

        /// <summary>
        /// Internal, raw data iterator.
        /// </summary>
        IVertexEnumerator m_ienum;
        public IVertexEnumerator Iterator { get { return m_ienum; } }

        /// <summary>
        /// Visibility matrix for every cordinate in internal iterator.
        /// </summary>
        BitArray[] m_Visible;

        /// <summary>
        /// Number of visible items in every chunk in BitArray.
        /// </summary>
        int[] m_VisibleCnt;

        /// <summary>
        /// Sets visibility of every item to true.
        /// </summary>
        public void Init()
        {
            m_ord = -1;
            //Visible.
            var cnt = this.Count;
            // Chunk count is rounded up. For example, 130000 items give 3 chunks of 64000, 64000
            // and 2000, and 0 items give no chunks at all.
            var len2 = (cnt + msk - 1) / msk;
            m_Visible = new BitArray[len2];
            m_VisibleCnt = new int[len2];
            len2 = 0;
            // Every chunk but the last is full. The last holds the remainder, and a count that is
            // an exact multiple of msk fills it completely.
            for (; cnt > 0; cnt -= msk) if (cnt > msk)
                {
                    m_VisibleCnt[len2] = msk;
                    m_Visible[len2] = new BitArray(msk, true);
                    len2++;
                }
                else
                {
                    m_VisibleCnt[len2] = cnt;
                    m_Visible[len2] = new BitArray(cnt, true);
                }
        }

        /// <summary>
        /// Sets visibility of items according to bounding box.
        /// Modes other than None reset the internal iterator.
        /// Call this method to get filtered items.
        /// </summary>
        /// <param name="bbox"></param>
        /// <param name="wm">World matrix applied to items before testing.</param>
        /// <param name="mode">Selection mode; None makes every item visible, Addition inverts the test.</param>
        public void RefreshVisibility(melvania.dx.DxMeshProvider.MeshBndBox bbox, Matrix wm, EBBoxSelectionMode mode)
        {
            if (bbox == null) return;
            //Clear counters.
            var sg = m_VisibleCnt.Length;
            // Selection modes zero the counters because the loop below rebuilds them by
            // incrementing. None restores full visibility instead.
            var s = 0; while (s < sg)
            {
                if (mode == EBBoxSelectionMode.None)
                {
                    m_VisibleCnt[s] = m_Visible[s].Length;
                    m_Visible[s].SetAll(true);
                }
                else m_VisibleCnt[s] = 0;
                s++;
            }
            if (mode == EBBoxSelectionMode.None) return;
            //Refresh visibility.
            var np = new Vector3();
            // The flag is read once, before iterating, and decides whether Current is cast as
            // FPointA or FPoint.
            var has_a = m_ienum.HasA;
            var _min = new Microsoft.DirectX.Vector3((float)bbox.MinPoint.X, (float)bbox.MinPoint.Y, (float)bbox.MinPoint.Z);
            // The scan consumes the inner iterator, leaving it at its end.
            m_ienum.Reset();
            s = -1;

            var bw = bbox.GetWidth();
            var bd = bbox.GetDepth();
            var bh = bbox.GetHeight();
            while (m_ienum.MoveNext())
            {
                s++;
                FPoint pt = has_a ? ((FPointA)m_ienum.Current).Point : (FPoint)m_ienum.Current;
                
                np = Vector3.TransformCoordinate(new Vector3(pt.X, pt.Y, pt.Z), wm) - _min;
                // The point is measured from the box's minimum corner. Width bounds X, depth
                // bounds Y and height bounds Z, and points on the faces count as inside.
                var is_fv = np.X >= 0.0f && np.X <= bw && np.Y >= 0 && np.Y <= bd && np.Z >= 0 && np.Z <= bh;
                // Maps the running item index to its chunk and bit. For example, s = 130000 gives
                // chunk 2, bit 2000.
                int x; var y = Math.DivRem(s, msk, out x);

                // Addition keeps the points outside the box, and those are the ones counted.
                if (mode == EBBoxSelectionMode.Addition) is_fv = !is_fv;
                m_Visible[y][x] = is_fv;
                if (is_fv) m_VisibleCnt[y]++;
            }
        }

        public int Count { get { return m_ienum.Count; } }
        public int Segments { get { return m_ienum.Segments; } }
        public bool IsFirst { get { return m_ord == 0; } }
        public bool HasA { get { return m_ienum.HasA; } }
        public bool HasRGB { get { return m_ienum.HasRGB; } }
        /// <summary>
        /// s is a chunk index, not a segment of the inner iterator.
        /// </summary>
        public int GetCount(int s) { return m_VisibleCnt[s]; }

        /// <summary>
        /// Tracks actual item index.
        /// </summary>
        int m_ord = -1;
        public object Current { get { return m_ienum.Current; } }

        public Ver3AEnumBBoxFiltered(IVertexEnumerator intern)
        {
            this.m_ienum = intern;
            this.Init();
        }

        public void Free() { m_ienum.Free(); }

        public void Reset()
        {
            // m_ord and the inner iterator must be reset together, or visibility lookups shift.
            m_ord = -1;
            m_ienum.Reset();
        }

        public bool MoveNext()
        {
            int ord;
            while (true)
            {
                m_ord++;
                if (!m_ienum.MoveNext()) return false;

                var seg = Math.DivRem(m_ord, msk, out ord);
                // Hidden items are skipped. m_ord advances with every inner step so that it stays
                // aligned with the visibility bits.
                if (m_Visible[seg][ord]) break;
            }
            return true;
        }
    }
}

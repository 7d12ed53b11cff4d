/*
 * Turns a list of pan ranges, each with a mirror-angle range, into merged mirror-range lists, one
 * per interval between pan boundaries. Angles use a fixed-point unit where 2^28 is a full turn.
 * The constructor gathers the areas whose pan range covers each interval, splits mirror ranges
 * that wrap past a full turn and merges overlaps. GetNextAreas keeps a cursor that moves forward
 * as pan rises and restarts from the first interval when pan goes back.
 */
using System;
using System.Collections.Generic;

namespace norlania.lib.math.scan
{
    class RAreasPtr
    {

        int m_nareas;
        int[] m_pans;
        int[][] m_areas;

        int m_curidx;

        bool m_checkpan;

        /// <summary>
        /// Each row is {pan start, pan end, mirror start, mirror end} in degrees. Without
        /// _checkMirror, one fixed area spanning ±7 turns of pan and the full mirror turn is used,
        /// and pan is not checked.
        /// </summary>
        internal RAreasPtr(double[][] _areas, bool _checkPan, bool _checkMirror)
        {
            if (!_checkMirror)
            {
                m_nareas = 1;
                m_areas = new int[1][];
                int p = 1 <<28;
                m_areas[0] = new int[4] {  -7*p, 7*p, 0, p };
                m_checkpan = false;

                m_curidx = 0;
                m_pans = new int[] { -7 * p, 7 * p };
                return;
            }

            melvania.lib.HWEnv.HWEnv.Log.WriteLine("Areas length = {0}", _areas == null ? "null" : _areas.Length.ToString());

            m_checkpan = _checkPan;
            // With no areas, the default spans ±2520° (7 turns) of pan with mirror 45°..315°.
            if (_areas == null || _areas.Length == 0)
            {
                _areas = new double[1][] ;
                _areas[0] = new double[] { -2520, 2520, 45, 315 };
            }

            for ( int i = 0; i < _areas.Length; i++)
            {
                if (_areas[i].Length != 4)
                    melvania.lib.HWEnv.HWEnv.Log.WriteLine("Error: _areas[{0}].Length=={1}", i,_areas[i].Length);
            }

            int[][] areas = Array.ConvertAll(_areas, x =>
                Array.ConvertAll(x, y => MyMath.IRound(y * 745654.0444444445))); // 2 ^ 28 / 360

            foreach (int[] ar in areas)
            {
                if (ar.Length != 4)
                    melvania.lib.HWEnv.HWEnv.Log.WriteLine("Error: ar.Length=={0}", ar.Length);
                // The length is taken modulo a full turn, with zero meaning a full turn, and the
                // start is reduced into one turn, so the end falls in (start, start + 2^28].
                // Example: 315°→45° becomes start 315° and end 405°, which is split below.
                int l = ((ar[3] - ar[2]) & 0xFFFFFFF);
                if (l == 0) l = 1 << 28;
                ar[2] &= 0xFFFFFFF;
                ar[3] = ar[2] + l;
            }

            int na = areas.Length;
            int[] pp = new int[2*na];
            for (int i = 0; i < na; i++)
            {
                pp[2*i] = areas[i][0];
                pp[2*i+1] = areas[i][1];
            }
            // Sorted distinct boundaries: n boundaries give n - 1 intervals.
            Array.Sort(pp);
            List<int> pans = new List<int>();
            int curpan = pp[0];
            pans.Add(curpan);
            foreach (int p in pp)
            {
                if (p != curpan)
                {
                    pans.Add(curpan = p);
                }
            }

            m_pans = pans.ToArray();
            m_nareas = m_pans.Length - 1;
            m_areas = new int[m_nareas][];

            for (int pn = 0; pn < m_nareas; pn++)
            {
                int pan = m_pans[pn];
                List<int[]> arr = new List<int[]>();
                foreach (int[] ar in areas)
                {
                    // Every area edge is a boundary, so an area that covers an interval's lower
                    // boundary covers the whole interval.
                    if (pan >= ar[0] && pan < ar[1])
                    {
                        if (ar[3] > (1 << 28))
                        {
                            arr.Add(new int[] { ar[0], ar[1], ar[2], (1 << 28) });
                            arr.Add(new int[] { ar[0], ar[1],  0 , ar[3] - (1<<28) });
                        }
                        else
                        {
                            arr.Add(ar);
                        }
                    }
                }
                // An interval no area covers keeps a null entry, which GetNextAreas returns.
                if (arr.Count == 0)
                    continue;

                arr.Sort(
                    delegate(int[] x, int[] y) { return x[2].CompareTo(y[2]); }
                    );
                int l0 = arr[0][2];
                int l1 = arr[0][3];
                List<int> work = new List<int>();
                // After sorting by start, a range that begins at or before the current end extends
                // it, so [0,10], [10,20], [30,40] give 0,20,30,40.
                foreach (int[] e in arr)
                {
                    if (e[2] <= l1)
                        l1 = Math.Max(l1, e[3]);
                    else
                    {
                        work.Add(l0);
                        work.Add(l1);
                        l0 = e[2];
                        l1 = e[3];
                    }
                }
                work.Add(l0);
                work.Add(l1);
                // Appends the first start plus a full turn as the last entry, so 0,20,30,40 ends
                // with 2^28.
                work.Add(work[0] + (1 << 28));
                m_areas[pn] = work.ToArray();
            }

            // With _checkPan false the cursor stays at 0, and GetNextAreas always returns the
            // first interval's list.
            m_curidx = -1;
            if (!m_checkpan)
            {
                m_curidx = 0;
            }
        }

        internal int[] GetNextAreas(int pan)
        {

            if (!m_checkpan)
            {
                return m_areas[0];
            }

            // A pan below the current interval's start sends the cursor back to the first interval
            // before it moves forward again.
            if (m_curidx > 0 && pan < m_pans[m_curidx])
                m_curidx = 0; // sorry
            while (m_curidx < m_nareas && pan >= m_pans[m_curidx + 1])
                m_curidx++;
            // Null before the first boundary (cursor -1) or at or after the last one.
            if (m_curidx < 0 || m_curidx == m_nareas)
                return null;

            return m_areas[m_curidx];
        }

        internal int GetStartPan()
        {
            if (m_nareas > 0) return m_pans[0];
            else return 0;
        }
    }
}

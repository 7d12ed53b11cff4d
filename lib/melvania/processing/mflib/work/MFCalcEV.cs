/*
 * Builds an express view: a grid of point amplitudes over a scan rectangle. SetParams must come
 * first, because it creates the pad and the amplitude bed and builds the boundary tables. During
 * the scan, NextAngle tells the caller which vertical range to cover at the current horizontal
 * position, and Process writes the amplitude of each point that falls inside the rectangle.
 * DoClose fills horizontal zeroes in the grid, and GetRSPad wraps the result together with the
 * scan rectangle.
 */
using System;
using System.Collections.Generic;

using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.CorrLib;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.work
{
    public class MFCalcEV:melvania.processing.mflib.common.MFProcessPoint
    {
        RSPadM m_rsp;
        MemS m_A;
        RayInfoEx m_conf;
        norlania.lib.math.geom.ScanRect m_cs;
        int[] m_RetAngle;
        int m_mainfr;
        int[] m_reflist, m_horlist;
        int m_bottom, m_top;


        public MFCalcEV(RayInfoEx conf)
        {
            m_conf = conf;
            m_RetAngle = new int[4];
        }
        public override void SetNPass(int np)
        {
        }
        public override bool WantSect(C3DSectHeader head) { return true; }

        /// <summary>
        /// Finds the first boundary at or beyond the horizontal position val[1]. Past the last
        /// boundary it returns sign 2. Otherwise it returns that boundary in slot 3 and uses its
        /// flag, meaning the intervals that cover val[1], to choose the vertical range. Example:
        /// boundaries 10/0, 30/1, 50/3, 70/2 with val[1] = 40 select 50, flag 3.
        /// </summary>
        public override int[] NextAngle(int[] val)
        {
            int i;
            for (i = 0; i < m_reflist.Length && val[1] > m_reflist[i]; i += 2)
            { }
            if (i == m_reflist.Length)
            {
                m_RetAngle[0] = 2;
                return m_RetAngle;
            }
            m_RetAngle[3] = m_reflist[i];
            int flg = m_reflist[i + 1];
            if (flg == 0)
            {
                m_RetAngle[0] = 1;
                return m_RetAngle;
            }
            // Sign -1 is returned when the current vertical value already lies in a range the
            // active intervals cover: [bottom, top] for flag bit 1, or the mirrored [-top,
            // -bottom] for bit 2.
            m_RetAngle[0] = -1;
            int cval = Const.ExpandAngleSign(val[0]);
            if ((flg & 1) != 0 && cval >= m_bottom && cval <= m_top)
            {
                m_RetAngle[1] = m_bottom;
                m_RetAngle[2] = m_top;
                return m_RetAngle;
            }
            if ((flg & 2) != 0 &&  cval >= -m_top && cval <= -m_bottom)
            {
                m_RetAngle[1] = -m_top;
                m_RetAngle[2] = -m_bottom;
                return m_RetAngle;
            }
            // start new interval
            m_RetAngle[0] = 0;
            switch (flg)
            {
                case 1:
                    m_RetAngle[1] = m_top;
                    m_RetAngle[2] = m_bottom;
                    return m_RetAngle;
                case 2:
                    m_RetAngle[1] = -m_bottom;
                    m_RetAngle[2] = -m_top;
                    return m_RetAngle;
                case 3:
                    // When both intervals are active, the sweep goes top to -top if |cval| is
                    // beyond the midpoint of bottom and top, and -bottom to bottom otherwise.
                    if (Math.Abs(cval) > (m_top + m_bottom) / 2)
                    {
                        m_RetAngle[1] = m_top;
                        m_RetAngle[2] = -m_top;
                        return m_RetAngle;
                    }
                    m_RetAngle[1] = -m_bottom;
                    m_RetAngle[2] = m_bottom;
                    return m_RetAngle;
            }
            
            return m_RetAngle;
        }
        public override void Process(
            MFPtsLineType type, AmpDistPT[] pt, int ax, int ay, bool qjmp, int[] pts, int hfind, out bool wantIt, CorrectorVD[] crx = null)
        {
            // Points with negative ax are checked against the mirrored vertical range and
            // horizontal bounds 2 and 3, and all other points against bounds 0 and 1.
            wantIt = ax < 0 
                ? AngleMath.AngleInside(ax, -m_top, -m_bottom) && AngleMath.AngleInside(ay, m_horlist[2], m_horlist[3])
                : AngleMath.AngleInside(ax, m_bottom, m_top) && AngleMath.AngleInside(ay, m_horlist[0], m_horlist[1]);
            if (!wantIt)
                return;
            int ix, iy;
            bool  res = m_cs.GetXYUnit(ay, ax, out ix, out iy);
            if (res)
            {
                // For Conv lines the amplitude of frequency m_mainfr is used; every other line
                // type uses entry 0.
                int k = type == MFPtsLineType.Conv ? m_mainfr : 0;
                short val = (short)pt[k].Amp;
                if (val < 0)
                    throw new Exception("Error: Negative amplitude in Express View");
                m_A[ix, iy] = val;
            }
        }
        public override void DoClose()
        {
            MFCreatePartRSP.FillHorZeroes(m_A, m_A.NX, m_A.NY);
        }
        public void SetParams(int finpmain, ScanRect ucs)
        {
            m_mainfr = finpmain;
            m_cs = ucs;
            m_rsp = new RSPadM(m_cs.GridRect);
            m_rsp.AddBedS("A");
            m_A = (MemS)m_rsp.GetBedArray("A");
            m_rsp.AddBedB("Mask");

            // Each interval whose two bounds differ adds its start and end with bit 1 or 2. After
            // sorting, each boundary stores the bits that are active before it, because flg is
            // toggled only after it is written. Example: intervals 10–50 (bit 1) and 30–70 (bit 2)
            // give 10/0, 30/1, 50/3, 70/2.
            int[] arr = ScanRect.GetHorUnits(ucs.ScanRectData);
            m_horlist = arr;
            List<int[]> lst = new List<int[]>();
            if( arr[0]!=arr[1] )
            {
                lst.Add(new int[] { arr[0], 1 });
                lst.Add(new int[] { arr[1], 1 });
            }
            if( arr[2]!=arr[3] )
            {
                lst.Add(new int[] { arr[2], 2 });
                lst.Add(new int[] { arr[3], 2 });
            }
            lst.Sort(delegate(int[] a, int[] b) { return a[0].CompareTo(b[0]); });
            m_reflist = new int[2 * lst.Count];
            int flg = 0, i = 0;
            foreach (int[] interval in lst)
            {
                m_reflist[i++] = interval[0];
                m_reflist[i++] = flg;
                flg ^= interval[1];
            }
            arr = ScanRect.GetVertUnits(ucs.ScanRectData);
            m_bottom = arr[0];
            m_top = arr[1];

        }
        public override void Abort() { }

        /// <summary>
        /// The express view with its scan rectangle; its points come from the deflector.
        /// </summary>
        public RSPadCS GetRSPad()
        {
            return new RSPadCS(m_rsp, m_cs, m_conf.Deflector.GetPointByFS);
        }

    }
}

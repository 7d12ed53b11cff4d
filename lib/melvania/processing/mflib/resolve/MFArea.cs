/*
 * Collects scan points that fall inside a pan/mirror angle window into a fixed-size line indexed
 * by mirror angle, and hands each finished line to an MFProcessCheckedPoint. SetAngles sizes the
 * line buffer and SetProcessor supplies the downstream processor, so both must run before Process.
 * Process rejects points outside the window and maps each accepted point to a slot. It averages
 * repeated hits on one slot and linearly fills short gaps, and on a backward jump it flushes the
 * line and starts a new one. DoClose flushes what is left and ends the downstream processor, while
 * Abort detaches it.
 */
using melvania.processing.mflib.common;
using melvania.CorrLib;
using norlania.lib.math;

namespace melvania.processing.mflib.resolve
{
    public class MFArea : MFProcessPoint  // angular region inside a 3DSect.
    {
        /// <summary>
        /// Reused result of NextAngle: element 0 is a code and elements 1 to 3 carry angle limits;
        /// the same array is returned on every call, so the next call overwrites it.
        /// </summary>
        int[] m_RetAngle;
        int Pan0, Pan1, Mirr0, Mirr1;
        MFProcessCheckedPoint m_Proc;

        MFPtsLine m_line;

        int m_nc;                               // number of channels
        int[] m_curpt;

        /// <summary>
        /// Alias of m_line.Points; each of the m_lpts slots occupies m_lp ints: a flag, x, y, then
        /// an amplitude/distance pair per channel.
        /// </summary>
        int[] m_pts;
        int m_lpts, m_lp, m_ic;
        MFPtsLineType m_pttype = MFPtsLineType.Conv;
        double VRes;

        int pstart, pend;       // first and last points of uni-sequence, needed to activate IntPoint, AvgPoint
        int csame;              // count of points processed, needed to activate AvgPoint
        int NSendPts, NRejPoints;

        public MFArea(RayInfoEx conf, int np)
        {
            m_RetAngle = new int[4];
            m_nc = conf.FreqsForPass(np).Length;
        }

        public override void SetNPass(int np)
        {
            // unused (due to known configuration)
        }

        public void SetAngles(int _Pan0, int _Pan1, int _Mirr0, int _Mirr1, double _VRes)
        {
            Pan0 = _Pan0;
            Pan1 = _Pan1;
            Mirr0 = _Mirr0;
            Mirr1 = _Mirr1;
            VRes = _VRes;

            // The difference is taken as unsigned so a mirror window that wraps past the integer
            // range still gives a positive span, and ten spare slots are added. Example: span 1000
            // at VRes 10 gives 110 slots, and with 2 channels each slot holds 3 + 4 = 7 ints.
            uint dmirr = (uint)(_Mirr1 - _Mirr0);
            m_lpts = (int)(dmirr / VRes) + 10;
            m_ic = 3;
            m_lp = m_ic + 2 * m_nc;
            m_line = new MFPtsLine(m_lpts, m_lp, Mirr0, VRes, m_pttype);
            m_pts = m_line.Points;
            m_curpt = new int[m_lp];
            ClearPts();
        }

        public void SetProcessor(MFProcessCheckedPoint _proc)
        {
            m_Proc = _proc;
        }

        public override bool WantSect(C3DSectHeader head)
        {
            // Headers with no pan range, and an unbounded pan window, keep the previous decision
            // instead of testing intersection.
            if (head.PanStart == 0 && head.PanEnd==0)
                return LastWantSect;
            if (Pan0 == -0x70000000 && Pan1 == 0x70000000)
                return LastWantSect;
            return LastWantSect = AngleMath.Intersects(head.PanStart, head.PanEnd, Pan0, Pan1);
        }

        bool LastWantSect = true;
        public override int[] NextAngle(int[] val)
        {
            // Codes: 2 means past Pan1; 1 means before Pan0, with Pan0 as the target; 0 means the
            // mirror angle is outside the window, with limits given as Mirr1 then Mirr0; -1 means
            // inside.
            if (val[1] > Pan1) m_RetAngle[0] = 2;
            else if (val[1] < Pan0) {
                m_RetAngle[0] = 1;
                m_RetAngle[3] = Pan0;
            } else if (!AngleMath.AngleInsideCircular(val[0], Mirr0, Mirr1)) {
                m_RetAngle[0] = 0;
                m_RetAngle[1] = Mirr1;
                m_RetAngle[2] = Mirr0;
                m_RetAngle[3] = Pan1;
            } else { // packet is inside the processing bounds
                m_RetAngle[0] = -1;
                m_RetAngle[1] = Mirr0;
                m_RetAngle[2] = Mirr1;
                m_RetAngle[3] = Pan1;
            }

            return m_RetAngle;
        }

        public void ClearPts()
        {
            // Zeroes every slot and marks the sequence as empty, so the next Process call starts a
            // fresh sequence.
            for (int i = 0; i < m_lpts * m_lp; i++)
                m_pts[i] = 0;
            pstart = pend = -1;
        }

        public bool IsInside(int ax, int ay)
        {
            return AngleMath.AngleInside(ax, Mirr0, Mirr1) && AngleMath.AngleInside(ay, Pan0, Pan1);
        }

        public override void Process(MFPtsLineType type, AmpDistPT[] pt, int ax, int ay, bool qjmp, int[] pts, int hfind, out bool wantIt, CorrectorVD [] crx=null)
        {
            if (!AngleMath.AngleInside(ax, Mirr0, Mirr1) || !AngleMath.AngleInside(ay, Pan0, Pan1))
            {
                NRejPoints ++;
                wantIt = false;
                return;
            }

            // On the first AmpDist input the layout switches once to a single pair per slot (flag,
            // x, y, amp, dist) and the line is reallocated.
            if (type == MFPtsLineType.AmpDist && m_pttype != MFPtsLineType.AmpDist)
            {
                m_pttype = type;

                m_lp = 5;
                m_nc = 1;

                m_line.Realloc(m_lpts, m_lp, Mirr0, VRes, m_pttype);
            }
            NSendPts++;
            wantIt = true;
            // Slot index from the mirror offset, taken unsigned as in SetAngles. Example: Mirr0
            // 100, ax 150 and VRes 10 give slot 5.
            int ip = MyMath.Round((uint)(ax - Mirr0) / VRes);
            bool first = false;
            if (pstart < 0)
            {
                pstart = ip;
                first = true;
            }
            else if (qjmp)
            {
                // After a jump, a sequence holding a single slot is discarded, and a longer one is
                // flushed only when the new slot runs against its direction. Example: pstart 5 and
                // pend 20 flush for ip 12 but continue for ip 25. In both cases the new point is
                // not joined to the previous one.
                if (pstart == pend)
                {
                    ClearPoint(pstart);
                    pstart = ip;
                }
                else if ((pend - pstart) < 0 ? ((ip - pend) > 0) : ((ip - pend) < 0))
                {
                    Flush();
                    pstart = ip;
                }
                first = true;
            }

            SetArr(pt, ax, ay);
            if (!first)
            {
                // A hit on the same slot is averaged in, and a gap of up to four slots is
                // interpolated from pend. Example: pend 10 and ip 13 fill slots 11 and 12 at one
                // and two thirds; wider gaps stay zero.
                int dip = MyMath.IAbs(ip - pend);
                int step = ip < pend ? -1 : 1;
                if (dip == 0) AvgPoint();
                else if (dip <= 4)
                    for (int i = 1; i < dip; i++)
                        IntPoint(pend + i * step, (double)(i)/dip);
            }

            SetPoint(ip);
            if (m_Proc.IsComplete)
                EndProcess();
        }

        void SetArr(AmpDistPT[] pt, int ax, int ay)
        {
            m_curpt[0] = 3;
            m_curpt[1] = ax;
            m_curpt[2] = ay;
            for (int i = 0; i < m_nc; i++)
            {
                // Amplitude is stored scaled by 65536 and rounded, distance rounded to an integer.
                m_curpt[m_ic + 2 * i] = MyMath.IRound(pt[i].Amp * 65536);
                m_curpt[m_ic + 2 * i + 1] = MyMath.IRound(pt[i].Dist);
            }
        }

        /// <summary>
        ///  low level setting of point in array - internal use only
        /// </summary>
        void SetPoint(int ip)
        {
            for (int i = 0; i < m_lp; i++)
                m_pts[ip * m_lp + i] = m_curpt[i];
            pend = ip;
            csame = 1;
        }

        /// <summary>
        /// internal use only
        /// </summary>
        void ClearPoint(int ip)
        {
            for (int i = 0; i < m_lp; i++)
                m_pts[ip * m_lp + i] = 0;
        }


        /// <summary>
        /// internal use only
        /// </summary>
        void AvgPoint()
        {
            // Running mean of every point hitting slot pend: each component moves by (new -
            // stored) / csame, and the x and y steps have their low four bits cleared. Example:
            // stored x 1000, new 1100 and csame 2 give step 50, masked to 48, so x becomes 1048.
            // The flag becomes 3.
            csame++;
            m_pts[pend * m_lp] = 3;
            for (int i = 1; i < m_lp; i++)
            {         // x,y,a,d
                int dv = (m_curpt[i] - m_pts[pend * m_lp + i]) / csame;
                if (i < 3) dv &= ~0xf;
                m_pts[pend * m_lp + i] += dv;       // avg step rounded to 16
            }
        }

        /// <summary>
        /// internal use only
        /// </summary>
        void IntPoint(int id, double cf)
        {
            // Slot id gets pend's values plus the fraction cf of the difference to the current
            // point, and flag 2 rather than 3.
            for (int i = 1; i < m_lp; i++)
            {         // x,y,a,d
                int dv = (int) ((m_curpt[i] - m_pts[pend * m_lp + i])*cf);
                m_pts[id * m_lp + i] = m_pts[pend * m_lp + i] + dv;       // next point
            }
            m_pts[id * m_lp] = 2;
        }

        void Flush()
        {
            // Nothing is sent once the downstream processor reports completion; otherwise the line
            // is passed on and the buffer cleared for the next sequence.
            if (m_Proc.IsComplete)
                return;

            m_Proc.Process(m_line);
            ClearPts();
        }

        public override void DoClose()
        {
            // Without a processor, whether never set or removed by Abort, closing does nothing.
            if (m_Proc == null)
                return;
            Flush();
            m_Proc.EndProcess();
        }

        public override void Abort()
        {
            if (m_Proc != null)
            {
                // Clearing the reference makes a later DoClose do nothing.
                m_Proc.Abort();
                m_Proc = null;
            }
        }
    }
}

/*
 * Adapts a raw-point delegate to the per-point processing interface and collects calibration
 * markers. MFProcRawPoint takes part only in the pass whose number it was built with, and hands
 * every point to its ProcessRawC3DPoint delegate. MFPrimCalibr gathers up to four markers in each
 * of two sets. Once both sets are full, Calibrate sorts the sets and pairs them by matching the
 * gaps between neighbouring markers.
 */
using System;

using melvania.lib.Gen;
using norlania.lib.math.geom;
using melvania.CorrLib;

using melvania.processing.mflib.common;


namespace melvania.processing.mflib.project
{

    internal class MFProcRawPoint : MFProcessPoint
    {
        /// <summary>
        /// This single array is returned to every caller of NextAngle on every instance: sign -1,
        /// start and stop 0, and Int32.MaxValue as the line pixel. Changing it would affect all
        /// instances.
        /// </summary>
        static int[] m_nextang = new int[] { -1, 0, 0, Int32.MaxValue };
        ProcessRawC3DPoint m_proc;
        int m_npass;
        bool m_goodPass;

        internal MFProcRawPoint(ProcessRawC3DPoint _proc, int _npass)
        {
            m_proc = _proc;
            m_npass = _npass;
        }
        public override void SetNPass(int np)
        {
            // Only the pass equal to the constructor's _npass turns sections on. Until SetNPass is
            // first called, m_goodPass is false, so WantSect refuses every section.
            m_goodPass = np == m_npass;
        }
        public override bool WantSect(C3DSectHeader head)
        {
            return m_goodPass;
        }
        public override int[] NextAngle(int[] val)
        {
            return m_nextang;
        }
        public override void Process(MFPtsLineType type, AmpDistPT[] pt, int ax, int ay, Boolean qjmp, int[] pts, int hfind, out bool wantIt, CorrectorVD[] crx = null)
        {
            // The delegate's boolean result becomes wantIt directly. type and crx are not passed
            // to it.
            wantIt = m_proc(pt, ax, ay, qjmp, pts, hfind);
        }
        public override void Abort() { }
        public override void DoClose() { }
   }
    /// <summary>
    /// One marker: horizontal and vertical position, distance, and its own copy of the per-channel
    /// phases.
    /// </summary>
    internal class _MFMarker
    {
        internal double ax, ay, dist;
        internal double[] Ph;
    }
    /// <summary>
    /// Holds two marker sets, each capped at four entries, with NM0 and NM1 counting the filled
    /// slots.
    /// </summary>
    public class MFPrimCalibr
    {
        int NM0, NM1;
        _MFMarker[] M0, M1;
        RayInfoEx Rays;
        public MFPrimCalibr(melvania.CorrLib.RayInfoEx rays)
        {
            Rays = rays;
            M0 = new _MFMarker[4];
            M1 = new _MFMarker[4];
            NM0 = NM1 = 0;
        }
        /// <summary>
        /// ns == 0 selects set M0 and any other value selects M1. A marker added to a set that
        /// already holds four is dropped without notice. ph is cloned, so later changes to the
        /// caller's array do not reach the stored marker.
        /// </summary>
        public void AddMarker(int ns, double ax, double ay, double d, double[] ph)
        {
            _MFMarker mf = new _MFMarker();
            mf.ax = ax;
            mf.ay = ay;
            mf.dist = d;
            mf.Ph = (double[])ph.Clone();
            if (ns == 0)
            {
                if (NM0 < 4)
                {
                    M0[NM0++] = mf;
                }
            }
            else
            {
                if (NM1 < 4)
                {
                    M1[NM1++] = mf;
                }
            }
        } 
        /// <summary>
        /// Needs exactly four markers in each set; with fewer, it logs both counts and returns
        /// false. The order alignMarkers, then FindAx, then CalcDistDiff matters, because the later
        /// steps index M0 and M1 by the pairing that alignMarkers sets up.
        /// </summary>
        public bool Calibrate(VD3[] ptrn)
        {
            if (NM0 < 4 || NM1 < 4)
            {
                LogWin.Default.Log.WriteLine( "Not enough markers: {0} and {1}",NM0,NM1 );
                return false;
            }
            alignMarkers();
            FindAx();
            CalcDistDiff();

            return true;
        }
        /// <summary>
        /// The channel count comes from the first M0 marker's phase array, and one wavelength is
        /// read from Rays.Corrector for each channel index.
        /// </summary>
        double[] CalcDistDiff()
        {
            double[] ret = new double[4];
            ret[0] = 0;
            int chnum = M0[0].Ph.Length;
            int[] ch = new int[chnum];
            int i;
            for (i = 0; i < chnum; i++)
                ch[i] = i;
            double[] wl = new double[chnum];
            for (int j = 0; j < chnum; j++)
                wl[j] = Rays.Corrector(j).WaveLength;
            return null;
        }

        /// <summary>
        /// Each marker's ax is truncated to int before it is summed. Example with pair sums 100,
        /// 104, 108, 112: ddd = 4 + 8 + 12 = 24, 24 / 4 = 6, result (100 + 6) / 2 = 53.
        /// </summary>
        int FindAx()
        {
            int ax = (int)M0[0].ax + (int)M1[0].ax;
            double ddd = 0;
            for (int i = 1; i < 4; i++)
            {
                int dd = (int)M0[i].ax + (int)M1[i].ax;
                ddd += dd - ax;
            }
            return (ax + (int)(ddd / 4)) / 2;
        }

        /// <summary>
        /// Both sets are sorted by ax, and M1[0] and M1[2] are swapped. The four cyclic shifts of
        /// M1 are then scored by how far M1's neighbour gaps differ from M0's. The shift with the
        /// lowest total wins, and on a tie the earlier shift is kept.
        /// </summary>
        void alignMarkers()
        {
            fsort(M0);
            fsort(M1);
            _MFMarker t = M1[0];
            M1[0] = M1[2];
            M1[2] = t;
            int ibest = 0;
            double tbest = Double.MaxValue;
            for (int j = 0; j < 4; j++)
            {
                double curt = 0;
                for (int i = 0; i < 4; i++)
                {
                    // & 3 wraps index 3 back to 0, so the gap from the last marker to the first
                    // also counts.
                    double d0 = Math.Abs(M0[i].ax - M0[(i + 1) & 3].ax);
                    int index = (j + i) & 3;
                    double d1 = Math.Abs(M1[index].ax - M1[(index + 1) & 3].ax);
                    curt += Math.Abs(d0 - d1);
                }
                if (curt < tbest)
                {
                    tbest = curt;
                    ibest = j;
                }
            }
            // Applies the chosen shift. For example, ibest = 1 gives M1[1], M1[2], M1[3], M1[0].
            _MFMarker[] tmp = new _MFMarker[4];
            for (int i = 0; i < 4; i++)
                tmp[i] = M1[(i + ibest) & 3];
            M1 = tmp;

        }

        /// <summary>
        /// Sorts in place by ascending ax. Two entries swap only when the first is strictly
        /// greater.
        /// </summary>
        void fsort(_MFMarker[] MMM)
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = i + 1; j < 4; j++)
                {
                    if (MMM[i].ax > MMM[j].ax)
                    {
                        _MFMarker t = MMM[i];
                        MMM[i] = MMM[j];
                        MMM[j] = t;
                    }
                }
            }
        }
    }
}

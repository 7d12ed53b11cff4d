/*
 * Holds two analysis helpers: AngStat keeps running sums of angles to give their spread, and
 * MFDisparityMap builds a new grid from a multi-frequency RSP, copying amplitude and deriving an E
 * difference and a phase Laplacian per cell.
 */
using norlania.lib.math;

namespace melvania.processing.mflib.work {
    /// <summary>
    /// Each value after the first is passed through RFraction with the current mean s/np and the
    /// full-circle constant before it is summed.
    /// </summary>
    internal class AngStat { // Class for process angle statistics
        private double s, ss;
        internal int np;

        internal void Add(double x) {
            if (np != 0) {
                double d = s / np;
                x = MyMath.RFraction(x, d, Const.RADIANS_PER_CIRCLE);
            }
            s += x;
            ss += x * x;
            np++;
        }

        /// <summary>
        /// Population variance of the summed values, or 0 when empty: s = 4, ss = 10 and np = 2
        /// give (10 − 8) / 2 = 1.
        /// </summary>
        internal double Disp() {
            if (np != 0) {
                return (ss - s * s / np) / np;
            }
            return 0;
        }
    };
    public class MFDisparityMap {
        public MFDisparityMap (norlania.lib.math.geom.RSPadCS _rsp, melvania.CorrLib.RayInfoEx _rays) {
            m_rsp = _rsp;
            m_rays = _rays;
        }
        /// <summary>
        /// Bed names come from the frequency count: with 3 frequencies it reads A2, E2, E1 and Ph2.
        /// Only cells with nonzero amplitude are written.
        /// </summary>
        public norlania.lib.math.geom.RSPadCS GetDispMap () {
            norlania.lib.math.geom.RSPadCS rsp = m_rsp.CloneHeader ();
            int nf = m_rays.NFreqs ();
            string af = "A" + (nf - 1), ef = "E" + (nf - 1), efm = "E" + (nf - 2), phase = "Ph" + (nf - 1);
            rsp.RSP.AddBedS ("A");
            rsp.RSP.AddBedI ("D");
            rsp.RSP.AddBedF ("Result");
            rsp.RSP.AddBedB ("bUserMask");

            norlania.lib.math.MemS amp = (norlania.lib.math.MemS)m_rsp.RSP.GetBedArray (af);
            norlania.lib.math.MemS ph = (norlania.lib.math.MemS)m_rsp.RSP.GetBedArray (phase);
            norlania.lib.math.MemI e = (norlania.lib.math.MemI)m_rsp.RSP.GetBedArray (ef);
            norlania.lib.math.MemI em = (norlania.lib.math.MemI)m_rsp.RSP.GetBedArray (efm);
            norlania.lib.math.MemF ax = (norlania.lib.math.MemF)m_rsp.RSP.GetBedArray ("AX");
            norlania.lib.math.MemF ay = (norlania.lib.math.MemF)m_rsp.RSP.GetBedArray ("AY");

            norlania.lib.math.MemS a = (norlania.lib.math.MemS)rsp.RSP.GetBedArray ("A");
            norlania.lib.math.MemI d = (norlania.lib.math.MemI)rsp.RSP.GetBedArray ("D");
            norlania.lib.math.MemF result = (norlania.lib.math.MemF)rsp.RSP.GetBedArray ("Result");
            int nx = amp.NX, ny = amp.NY;

            // Combine
            for (int ix = 0; ix < nx; ix++) {
                for (int iy = 0; iy < ny; iy++) {
                    short ampv = amp [ix, iy];
                    if (ampv != 0) {
                        a [ix, iy] = ampv;
                        d [ix, iy] = em [ix, iy] - e [ix, iy];
                        // The Laplacian needs all four neighbours inside the grid with nonzero
                        // amplitude; the int sum is cut to 16 bits, so 40000 becomes −25536.
                        if (ix != 0 && ix != nx - 1 && iy != ny - 1 && iy != 0
                            && amp [ix - 1, iy] != 0 && amp [ix, iy - 1] != 0 && amp [ix, iy + 1] != 0 && amp [ix + 1, iy] != 0) {
                            result [ix, iy] = (float)(short)(ph [ix - 1, iy] + ph [ix, iy - 1] + ph [ix + 1, iy] + ph [ix, iy + 1] - 4 * ph [ix, iy]);
                        }
                    }
                }
            }
            return rsp;
        }

        private norlania.lib.math.geom.RSPadCS m_rsp;
        private melvania.CorrLib.RayInfoEx m_rays;
    }
}

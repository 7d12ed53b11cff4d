using System;
using melvania.processing.mflib.common;
using melvania.CorrLib;
using norlania.lib.math;
using melvania.lib.Interfaces;

namespace melvania.processing.mflib.resolve
{
    /// <summary>
    /// Collects errors from points, passed by MFResolvePass,
    /// and finds the densest area of fractional disparities of each frequency
    /// relative to the last one.
    /// </summary>
    public class MFCollectDisparities : ITBProc
    {
        /// <summary>
        /// Only points whose AY lies outside (-2^25, 2^25) are collected; SetPointInfo checks both
        /// signs.
        /// </summary>
        const int MIN_ANGLE = (1 << 25); // about 90 degree from Right
        /// <summary>
        /// Amplitudes are compared in 16.16 fixed point, so the accepted range is 200 to 19000 in
        /// whole units.
        /// </summary>
        const int MIN_AMP = (1 << 16) * 200;
        const int MAX_AMP = (1 << 16) * 19000;

		private int m_nf;
        private int[] m_wl;
        private bool m_goodpoint;
        private int m_nextfr;
        private int[] m_errs;
        private double[] m_ferrs;
        private FindDensePoint m_fdp;

        /// <summary>
        /// Requires Corrector object to work
        /// </summary>
		public MFCollectDisparities(RayInfoEx _corr)
		{
			m_nf = _corr.NFreqs();
            m_wl = new int[m_nf];
            for(int i = 0; i < m_nf; i++)
                m_wl[i] = _corr.Corrector(i).WaveLength;
            m_errs = new int[m_nf];
            // One fractional disparity per frequency except the last, which serves as the
            // reference.
            m_ferrs = new double[m_nf - 1];
            m_fdp = new FindDensePoint(m_nf - 1); //! m_nf - 1 - hardcode
		}

        /// <summary>
        /// Starts a new point
        /// </summary>
        public void SetPointInfo(int n, int ax, int ay, int dist, int flag)
        {
            // A point is rejected up front once FindDensePoint is full or the angle is too close
            // to the excluded band.
            m_goodpoint = (!m_fdp.IsFull() && (ay > MIN_ANGLE || ay < -MIN_ANGLE));
            m_nextfr = 0;
        }

        public void SetPoint(int n, int _nfr, int am, int ph, int err)
        {
            // Frequencies must arrive in order 0, 1, 2...; a skipped or repeated index spoils the
            // whole point.
            if(_nfr != m_nextfr || am < MIN_AMP || am > MAX_AMP)
                m_goodpoint = false;

            m_errs[_nfr] = err;
            m_nextfr++;
            if (m_nextfr == m_nf && m_goodpoint)
            {
                // The error of the last frequency is subtracted from every other frequency's
                // error.
                int e0 = m_errs[m_nf - 1];
                for (int i = 0; i < m_nf - 1; i++)
                {
                    // Adding 0.5 before taking the fractional part centres zero disparity at 0.5.
                    // For example, a difference of -0.1 wavelength gives r = 0.4, and the stored
                    // value is 0.4, not 0.9.
                    double r = (double)(m_errs[i] - e0)/(double)m_wl[i] + 0.5;
                    m_ferrs[i] = r - Math.Floor(r);
                }
                m_fdp.AddPoint(m_ferrs);
            }
        }

        
        /// <summary>
        /// Returns false if we collected enough disparities
        /// </summary>
        public bool WantLine()
        {
            return true;
        }

        /// <summary>
        /// Returns true of line should be closed
        /// </summary>
        public bool CloseLine()
        {
            return true;
        }

        public void Close(int mnf)
        {
        }

        public void Abort(int mnf)
        {
        }

        
        /// <summary>
        /// Returns disparities for each wavelength
        /// </summary>
        public int[] GetResult()
        {
            int[] res = new int[m_nf];
            double val;
            // If no dense area was found, the result stays all zeros.
            double[] disps = m_fdp.GetBestArea(out val);
            if (disps != null)
            {
                for (int i = 0; i < m_nf - 1; i++)
                {
                    // This undoes the +0.5 shift and scales back to wavelength units. The last
                    // entry stays 0 because it is the reference.
                    res[i] = (int)((disps[i] - 0.5) * m_wl[i]);
                }
            }
            return res;
        }

        public void SetFErr(int i, double err0, double err1)
        {
        }


    }
}

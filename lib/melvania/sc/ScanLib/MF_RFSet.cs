/*
 * Stores a reference frequency and integer divider and channel settings read-only, and derives two
 * frequencies from them: GetHF is refFreq * Ms / R and GetDF is refFreq * (Ms - Mh) / R. Example:
 * refFreq 10, R 2, Ms 100, Mh 98 give 500 and 10.
 */
namespace melvania.sc.ScanLib
{
    internal class MF_RFSet
    {
        // Parameters
        private int _R;
        private int _Ms;
        private int _Mh;
        private int _WP;
        private int _WW;
        private int _ChS;
        private int _ChB;
        private double _refFreq;

        public MF_RFSet(double refFreq, int aR, int aMs, int aMh, int aWP, int aWW, int aChS, int aChB)
        {
            _refFreq = refFreq;
            _R = aR;
            _Ms = aMs;
            _Mh = aMh;
            _WP = aWP;
            _WW = aWW;
            _ChS = aChS;
            _ChB = aChB;
        }

        public int R
        {
            get
            {
                return _R;
            }
        }

        public int Ms
        {
            get
            {
                return _Ms;
            }
        }

        public int Mh
        {
            get
            {
                return _Mh;
            }
        }

        public int WP
        {
            get
            {
                return _WP;
            }
        }

        public int WW
        {
            get
            {
                return _WW;
            }
        }

        public int ChS
        {
            get
            {
                return _ChS;
            }
        }

        public int ChB
        {
            get
            {
                return _ChB;
            }
        }

        public double GetHF()
        {
            return (_refFreq * _Ms / _R);
        }

        /// <summary>
        /// Ms - Mh is taken in int before the floating multiply; R of zero gives an infinite or NaN
        /// result rather than an exception.
        /// </summary>
        public double GetDF()
        {
            return (_refFreq * (_Ms - _Mh) / _R);
        }
    }
}

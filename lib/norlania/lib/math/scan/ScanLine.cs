namespace norlania.lib.math.scan
{
    /// <summary>
    /// Pts holds LPT ints per point, and Offset gives the index of a point's first int.
    /// </summary>
    public class ScanLine  // scan line data, 5 ints per point
    {
        public int StripeId; // [0-3] offset on wheel: 0 - max, 1 - max-1, 2 - max-2, 3 - max-3
        public int NPts;  // number of points
        public const int LPT = 5; // length of point data
        public int[] Pts; // data, NPts*LPT
        public int[] Mask; // field of masking bits
        /// <summary>
        /// For example, Meas = Mirr0 + 2^20 with DMirr = 2^10 gives SC = 2^30 / 2^26 = 16.
        /// </summary>
        public int Mirr0;  // SCallback to SC coefficients: SC = Meas - Mirr0)*DMirr/2^26;
        public int DMirr;

        public int Offset(int _ind)
        {
            return _ind * LPT;
        }

        public ScanLine(int _npt)
        {
            NPts = _npt;
            Pts = new int[LPT * _npt];
            // By default Mask is the pair 0 and NPts.
            Mask = new int[] { 0, _npt };
        }

        public ScanLine(int _npt, int _mirr0, int _dmirr)
        {
            NPts = _npt;
            Mirr0 = _mirr0;
            DMirr = _dmirr;
            Pts = new int[LPT * _npt];
            Mask = new int[] { 0, _npt };
        }

        public void SetMask(int[] _mask)
        {
            // The array is stored by reference, so later changes by the caller show here.
            Mask = _mask;
        }
    }
}

namespace norlania.lib.math.scan
{
    public struct BufSegm
    {

        public long TStart;    // time from start data to the firts of N start of segment in samples
        public int NStart;     // n start (in samples)
        public int NEnd;       // excluded

        public int LastStart;

        public BufSegm UpdateSegm(int _newend)
        {
            // The copy keeps TStart, NStart and the new end, but LastStart is not carried over and
            // starts at zero in the result.
            return new BufSegm() { TStart = TStart, NStart = NStart, NEnd = _newend };
        }

        /// <summary>
        /// Sample count times ww, added to TStart. For example, TStart 1000, NStart 10, NEnd 20 and
        /// ww 4 give 1040.
        /// </summary>
        public long EndTime(int ww) { return TStart + (NEnd - NStart) * ww; }
    }
}

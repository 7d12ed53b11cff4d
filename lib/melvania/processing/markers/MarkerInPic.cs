/*
 * Holds one candidate marker found in an image: its pixel position, two direction indices, a
 * radius, a limit and several quality scores, with only a few exposed read-only.
 */
namespace melvania.processing.markers
{
    public struct MarkerInPic
    {
        internal int ix;
        internal int iy;
        internal int da;
        internal int db;
        internal int rad;
        internal int alim;
        internal double val;
        internal double val1;
        internal double val2;
        internal double val3;
        internal double val4;
        internal double val5;
        internal double cval;
        /// <summary>
        /// Squared pixel distance, computed in integers with no square root.
        /// </summary>
        internal double Dist2(ref MarkerInPic x)
        {
            return (ix - x.ix)*(ix - x.ix) + (iy - x.iy)*(iy - x.iy);
        }
        public int X { get { return ix; } set { ix = value; } }
        public int Y { get { return iy; } set { iy = value; } }
        public int Rad { get { return rad; } }
        public int ALim { get { return alim; } }
        public double Val { get { return val; } }
        /// <summary>
        /// Merges da and db on a 256-step circle into degrees in [0, 180): da=10, db=30 gives
        /// (20+20)&amp;255=40, then 40*90/128=28.125.
        /// </summary>
        public double Orient { get { return ((2*da + ((db - da)&127))&255)*90.0/128; } }
        public override string ToString()
        {
            return string.Format("X: {0} Y: {1} A: {2} B: {3} R: {4} Lim: {5} V: {6:F3} V1: {7:F3} V2: {8:F3} V3: {9:F3} V4: {10:F3} V5: {11:F3}", ix, iy, da, db, rad, alim, val, val1, val2, val3, val4, val5);
        }
    }
}

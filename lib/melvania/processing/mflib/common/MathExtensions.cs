using norlania.lib.math;

namespace melvania.processing.mflib.common
{
    /// <summary>
    /// Rounding and angle folding of MyMath in the form x.IRound(), x.RFraction(c) the marker and
    /// angle readers call them in.
    /// </summary>
    public static class MathExtensions
    {
        public static int IRound(this double x)
        {
            return MyMath.IRound(x);
        }

        /// <summary>
        /// The angle x (2^28 units per turn) moved by whole turns to lie nearest c.
        /// </summary>
        public static double RFraction(this double x, double c)
        {
            return MyMath.RFraction(x, c, Const.UNITS_PER_CIRCLE);
        }
    }
}

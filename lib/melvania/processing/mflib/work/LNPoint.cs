/*
 * Plain data holder for a point's coordinates and related values; ToString shows ax and ay to four
 * decimals.
 */
namespace melvania.processing.mflib.work
{
    public class LNPoint
    {
        public override string ToString()
        {
            return string.Format("X={0:F4}, Y={1:F4}", ax, ay);
        }

        public int idir;

        public double ax, ay;
        public double ax0, ay0, am0;
        public double ax1, ay1, am1;

        public double angle, rrad;
    }
}

/*
 * Holds the statistics of one marker matching run and renders them either as two console lines or
 * as a fixed array of labelled text lines.
 */
using System.IO;


namespace melvania.processing.markers.align
{
    using norlania.lib.math.geom;
    //--------------------------------------------------------------------------------
    public class Constell3DReport
    {
        public int NPairs;
        public double DMin;
        public double DMax;
        public double DAvg;
        public double DSqr;
        public double SDErr3D;
        public double Scale;
        /// <summary>
        /// Unit factor that was applied to the base markers; it is cast to int to look up its short
        /// name, with fallbacks "unknown" and "mcm".
        /// </summary>
        public double Units;

        /// <summary>
        /// Rounds the distance differences to whole numbers and prints the scale as its deviation
        /// from one, so a Scale of 1.0002 appears as 1+(0.0002).
        /// </summary>
        public void Print( TextWriter _tw)
        {
            _tw.WriteLine("{0} pairs found. Units: {1}", NPairs , DistUnits.GetShortName((int)Units, "unknown", "mcm"));
            _tw.WriteLine("Dist diff: min={0:F0}, max={1:F0}, avg={2:F0}, sderr={3:F0}, scale=1+({4:G6})"
                , DMin, DMax, DAvg, DSqr , Scale - 1);
        }
        /// <summary>
        /// Always returns eight lines. Each distance is divided by 1000 and labelled mm. DSqr is
        /// reported as the initial deviation, and SDErr3D, filled in after alignment, as the final
        /// one.
        /// </summary>
        public string[] ToStringArray()
        {
            string[] res = new string[8];
            res[0] = "Markers Alignment statistics:";
            res[1] = "Base Units: " + DistUnits.GetShortName((int)Units, "unknown", "mcm");
            res[2] = "Number of pairs: " + NPairs;
            res[3] = string.Format("Minimal displacement: {0:F3} mm", DMin /1000);
            res[4] = string.Format("Maximal displacement: {0:F3} mm", DMax /1000);
            res[5] = string.Format("Average displacement: {0:F3} mm", DAvg /1000);
            res[6] = string.Format("Initial Standard deviation: {0:F3} mm", DSqr /1000);
            res[7] = string.Format("Final Standard deviation: {0:F3} mm", SDErr3D /1000);
            return res;
        }

    }
}

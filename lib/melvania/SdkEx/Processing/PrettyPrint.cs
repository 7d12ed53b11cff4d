/*
 * Turns a time in seconds and a distance in millimetres into short display strings, choosing the
 * unit by size.
 */
using System;


namespace melvania.SdkEx.Processing
{
    public class PrettyPrint
    {
        public const double cdInch2mm = 25.4;

        public static string TimeSec2String( double sec )
        {
            // returns sec
            if ( sec < 60 ) return string.Format( "{0:F1}", sec ) + "sec";

            // The cast binds before the division. For example, 3725 s gives 62 m and 5 s, then 1 h
            // and 2 m, shown as "1h, 2m".
            int mpart = (int) sec/60;
            sec -= mpart * 60;

            // returns m, s
            if (mpart < 60) return string.Format("{0}m, {1:F0}s", mpart, sec);

            int hpart = mpart/60;
            mpart -= hpart*60;

            // return h, m
            return string.Format("{0}h, {1}m", hpart, mpart);
        }
        public static string Distance_mm2String( double v, string strUnits )
        {
            // Only "inches", in any letter case, selects imperial output.
            return Distance_mm2String(v, strUnits.ToLower() != "inches"); // anything but no inches - metrics
        }

        public static string Distance_mm2String( double v, bool _metric )
        {
            if (!_metric)
            {
                double inches = v / cdInch2mm; // work in inches
                // For example, 330.2 mm is 13 inches, which gives 1 foot and 1 inch, "1'1''".
                if (inches > 12) // more than foot - show in feet'inches format
                {
                    int foot = (int) (inches/12);
                    inches -= foot * 12;
                    if (inches < 1)
                        return foot.ToString() + "'";
                    return string.Format("{0}'{1:f0}''", foot, inches);
                }
                if ( inches > 0.2 ) return inches.ToString( "f2" ) + "''";
                // At 0.2 inches or less the value is shown in thousandths, so 2.54 mm gives "100
                // mils".
                return (inches * 1000).ToString( "f0" ) + " mils";
            }

            return v.ToString( "f2" ) + " mm";
        }
    }
}

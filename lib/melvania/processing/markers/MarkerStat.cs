/*
 * Compares a measured 3D point with its reference point, both seen as rays from the origin, and
 * gathers the differences into running statistics for reports. Each point pair yields a
 * MarkerDiff, which MarkerStat.AddMarkerDiff splits into seven XStat accumulators. Print and
 * ToStringCSV then render every statistic, with relative values scaled to ppm and angles converted
 * from radians to arcminutes.
 */
using System;
using System.Linq;
using norlania.lib.math;
using norlania.lib.math.geom;
using System.IO;

namespace melvania.processing.markers
{
    public struct MarkerDiff
    {
        public Double DPan;
        public Double DMirror;
        public Double DAng;
        public Double D3D;
        public Double Rel3D;
        public Double D1D;
        public Double Rel1D;
        /// <summary>
        /// l1 and l2 are the distances of mrk and mbase from the origin, and dm is the distance
        /// between them. Pan is an azimuth with Y negated, and mh is the elevation above the XY
        /// plane. Example: mrk (1001,0,0) and mbase (1000,0,0) give D3D 1, D1D 1, Rel1D 0.001 and
        /// zero angles.
        /// </summary>
        public MarkerDiff( VD3 mrk, VD3 mbase, Boolean qfront )
        {
            double l1 = Math.Sqrt( mrk.Dist2( new VD3() ) );
            double l2 = Math.Sqrt( mbase.Dist2( new VD3() ) );
            double dm = Math.Sqrt( mrk.Dist2( mbase ) );
            double pan1 = Math.Atan2( -mrk.Y, mrk.X );
            double pan2 = Math.Atan2( -mbase.Y, mbase.X );
            double mh1 = Math.Atan2( mrk.Z, MyMath.pyth( mrk.X, mrk.Y ) );
            double mh2 = Math.Atan2( mbase.Z, MyMath.pyth( mbase.X, mbase.Y ) );
            DPan = pan1 - pan2;
            DMirror = mh1 - mh2;
            // Law of cosines for the angle between the two rays; rounding can put the argument
            // just outside [-1,1], so it is clamped, and a zero length divides by zero.
            DAng = Math.Acos( Math.Max( -1.0, Math.Min( 1.0, ( l1 * l1 + l2 * l2 - dm * dm ) / ( 2 * l1 * l2 ) ) ) );
            // Wraps the pan difference into [-π, π], so azimuths on either side of the ±π seam
            // differ by a small angle: 3.1 - (-3.1) = 6.2 becomes 6.2 - 2π ≈ -0.083.
            DPan -= 2 * Math.PI * Math.Round( DPan / 2 / Math.PI );
            D3D = dm;
            Rel3D = dm / l2;
            D1D = l1 - l2;
            Rel1D = l1 / l2 - 1;
            if( !qfront )
            {
                DMirror = -DMirror;
            }
        }
        public string ToStringSep( String sep1, String sep2 )
        {
            // cf converts radians to arcseconds. Distances print with no decimals and relative
            // values as ppm (Rel3D 0.0000123 prints 12), then sep2 and the three angles with one
            // decimal.
            double cf = 180 * 3600 / Math.PI;
            return String.Format( "{2:F0}{0}{3:F0}{0}{4:F0}{0}{5:F0}{1}{6}{0}{7}{0}{8}", sep1, sep2,
                                    D3D, Rel3D * 1000000, D1D, Rel1D * 1000000,
                                    InvDouble.toString( DAng * cf, "F1" ), InvDouble.toString( DPan * cf, "F1" ), InvDouble.toString( DMirror * cf, "F1" ) );
        }
    }

    /// <summary>
    /// Running minimum, maximum, mean and root-mean-square with no stored samples; a default
    /// instance has NPt 0 and all values 0.
    /// </summary>
    public struct XStat
    {
        public Double Min;
        public Double Max;
        public Double Avg;
        public Double SQAvg;
        Int32 NPt;

        /// <summary>
        /// The first value seeds every statistic. The RMS is updated through the mean of squares:
        /// for 3 then 4, Avg becomes 3.5 and SQAvg sqrt(9 + (16-9)/2) ≈ 3.54.
        /// </summary>
        public void AddPoint( Double v )
        {
            if( NPt == 0 )
            {
                Min = Max = Avg = SQAvg = v;
                NPt++;
                return;
            }
            Min = Math.Min( Min, v );
            Max = Math.Max( Max, v );
            NPt++;
            Avg += ( v - Avg ) / NPt;
            double dd = SQAvg * SQAvg;
            SQAvg = Math.Sqrt( dd + ( v * v - dd ) / NPt );
        }
        internal String ToStringHdr( Double cf, String fmt )
        {
            String s1 = "Avg: {0:" + fmt + "} SQAvg: {1:" + fmt + "} Min: {2:" + fmt + "} Max: {3:" + fmt + "}";
            String s = String.Format( s1, Avg * cf, SQAvg * cf, Min * cf, Max * cf);
            return s.Replace( ",", "." );
        }
        internal String ToStringCSV( Double cf, String fmt )
        {
            String s1 = "{0:" + fmt + "};{1:" + fmt + "};{2:" + fmt + "};{3:" + fmt + "}";
            String s = String.Format( s1, Avg * cf, SQAvg * cf, Min * cf, Max * cf );
            // Commas become periods before semicolons become commas, so a decimal comma is never
            // read as a field separator.
            return s.Replace( ",", "." ).Replace(';',',');
        }
    }

    public class MarkerStat
    {
        public XStat S_DPan;
        public XStat S_DMirror;
        public XStat S_DAng;
        public XStat S_D3D;
        public XStat S_Rel3D;
        public XStat S_D1D;
        public XStat S_Rel1D;

        /// <summary>
        /// The XStat values are mutable structs held in fields, so each AddPoint updates the stored
        /// statistic in place.
        /// </summary>
        public void AddMarkerDiff( ref MarkerDiff md )
        {
            S_DPan.AddPoint( md.DPan );
            S_DMirror.AddPoint( md.DMirror );
            S_DAng.AddPoint( md.DAng );
            S_D3D.AddPoint( md.D3D );
            S_D1D.AddPoint( md.D1D );
            S_Rel3D.AddPoint( md.Rel3D );
            S_Rel1D.AddPoint( md.Rel1D );
        }

        public void Print( TextWriter tw )
        {
            double cf = 180.0 * 60 / Math.PI;
            tw.WriteLine( "3D Error (um): " + S_D3D.ToStringHdr( 1, "F0" ) );
            tw.WriteLine( "Rel 3D Error (ppm): " + S_Rel3D.ToStringHdr( 1000000, "F0" ) );
            tw.WriteLine( "1D Error (um): " + S_D1D.ToStringHdr( 1, "F0" ) );
            tw.WriteLine( "Rel 1D Error (ppm): " + S_Rel1D.ToStringHdr( 1000000, "F0" ) );
            tw.WriteLine( "Angular Error (arcmin): " + S_DAng.ToStringHdr( cf, "F2" ) );
            tw.WriteLine( "Horizontal Error: " + S_DPan.ToStringHdr( cf, "F2" ) );
            tw.WriteLine( "Vertical Error: " + S_DMirror.ToStringHdr( cf, "F2" ) );
        }

        /// <summary>
        /// Gives 28 comma-separated numbers: average, RMS, min and max for each statistic, in
        /// Print's order.
        /// </summary>
        public String ToStringCSV()
        {
            double cf = 180.0 * 60 / Math.PI;
            String ss;
            ss = S_D3D.ToStringCSV( 1, "F0");
            ss += "," + S_Rel3D.ToStringCSV( 1000000, "F0");
            ss += "," + S_D1D.ToStringCSV( 1, "F0");
            ss += "," + S_Rel1D.ToStringCSV( 1000000, "F0");
            ss += "," + S_DAng.ToStringCSV( cf, "F2");
            ss += "," + S_DPan.ToStringCSV( cf, "F2");
            ss += "," + S_DMirror.ToStringCSV( cf, "F2");
            return ss;
        }
    }
}

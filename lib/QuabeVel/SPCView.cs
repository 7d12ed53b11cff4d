/*
 * Formats times and distances as short display strings and builds resolution captions.
 * ParamsCaptionHelper picks a caption template by ShowResolutionMode. It fills the template's {0}
 * with the central distance from the stored ResolutionParameters, formatted through
 * PrettyPrint.Distance_mm2String.
 */
using System;

using norlania.valsato.ispc;

namespace QuabeVel
{
    /// <summary>
    /// Вспомогательный класс для вывода результатов
    /// </summary>
    public class PrettyPrint
    {
        public const double cdInch2mm = 25.4;

        /// <summary>
        /// Under 60 seconds gives one decimal and "sec". Under an hour gives whole minutes and
        /// rounded seconds. From an hour up gives hours and minutes with the seconds dropped, e.g.
        /// 3725 gives min 62, sec 5, then h 1, min 2, so "1h, 2m".
        /// </summary>
        public static string TimeSec2String(double sec)
        {
            if(sec<60)
            {
                return String.Format("{0:F1}",sec)+"sec";
            }
            else
            {
                int min = (int)(sec/60);
                sec = sec - (min*60);
                if(min<60)
                {
                    return String.Format("{0}m, {1:F0}s",min,sec);
                }
                else
                {
                    int h = min / 60;
                    min = min - (h*60);
                    return String.Format("{0}h, {1}m",h,min);
                }
            }
        }
        /// <summary>
        /// _long only changes the metric branch, choosing no decimals instead of two; the imperial
        /// format is chosen by the size in inches.
        /// </summary>
        public static string Distance_mm2String(double v, bool _metric, bool _long)
        {
            if (_metric)
            {
                return v.ToString(_long?"f0":"f2") + " mm";
            }
            else
            {
                double dinch = v / cdInch2mm;
                // e.g. 1000 mm is 39.37 in, so foot is 3 with 3.37 in left over, giving "3'3''"; a
                // remainder under one inch prints the feet alone.
                if (dinch>12)// Больше фута
                {
                    int foot = (int)(dinch / 12);
                    dinch -= foot * 12;
                    if(dinch<1)
                    {
                        return foot.ToString()+"'";
                    }
                    else
                    {
                        return String.Format("{0}'{1:f0}''",foot,dinch);
                    }
                    
                }
                else
                {
                    if (dinch > 0.2)//inch
                    {
                        return dinch.ToString("f2")+"''";
                    }
                    else
                    {
                        // At 0.2 in or less the value is shown in thousandths of an inch, e.g. 2
                        // mm is 0.0787 in, giving "79 mils".
                        return (dinch * 1000).ToString("f0") + " mils";
                    }
                }
            }
        }
    }

    public class ParamsCaptionHelper
    {
        SPCViews.ResolutionParameters m_resParams;
        private double CentralDistance
        {
            // The stored value is divided by 1000 before it reaches Distance_mm2String.
            get { return m_resParams.CentralDistance / 1000.0; }
        }
        private Boolean UseMetrics
        {
            get { return m_resParams.UseMetrics; }
        }
        /// <summary>
        /// Each caption array keeps the PPI template with a {0} slot at index 0 and the per-degree
        /// text at index 1, the order ResCaption reads them in.
        /// </summary>
        string[] VResCaptions = new string[] { "PPI at {0}", "PPD" };
        string[] HResCaptions = new string[] { "LPI at {0}", "LPD" };
        string[] ImageResCaptions = new string[] { "Pixels per inch(PPI) at {0}", "Pixels per degree" };

        public ParamsCaptionHelper()
        {
        }
        public ParamsCaptionHelper(SPCViews.ResolutionParameters _sp)
        {
            m_resParams = _sp;
        }
        public string ResCaption(norlania.valsato.ispc.ShowResolutionMode vmode, string[] captions)
        {
            switch (vmode)
            {
                case norlania.valsato.ispc.ShowResolutionMode.PPI:
                    return String.Format(captions[0], GetCentralDistanceString());
                case norlania.valsato.ispc.ShowResolutionMode.PointPerDegree:
                    return captions[1];
            }
            // Any mode other than PPI or PointPerDegree gets null.
            return null;
        }
        public string VCaption(ShowResolutionMode vmode)
        {
            return ResCaption(vmode, VResCaptions);
        }
        public string HCaption(ShowResolutionMode hmode)
        {
            return ResCaption(hmode, HResCaptions);
        }
        public string ImgResCaption(ShowResolutionMode mode)
        {
            return ResCaption(mode, ImageResCaptions);
        }
        public string GetCentralDistanceString()
        {
            return PrettyPrint.Distance_mm2String(CentralDistance, UseMetrics, true);
        }
    }
}

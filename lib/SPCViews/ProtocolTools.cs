/*
 * Holds a sector chosen in the GUI as horizontal and vertical bounds, turns it into a flat region
 * array through ZPolygon, and rebuilds a selection or a display line from such an array. The
 * remaining classes are plain holders for scan mode, resolution and settings values.
 */
using System.Windows.Forms;

using norlania.valsato.ispc;

using norlania.lib.math;
using norlania.lib.math.scan;
using norlania.valsato;

namespace SPCViews
{
    public class RegionsGUISelection
    {
        public bool m_FullVolume; // Full volume -> true

        public VerticalAngles m_Vertical;
        public decimal m_HFrom;
        public decimal m_HTo;
        public decimal m_VLow;
        public decimal m_VHigh;

        /// <summary>
        /// Fields are mutated: equal horizontal bounds get HFrom raised by one, so HFrom=HTo=10
        /// yields [11,10,...]. The second equality check then cannot fire.
        /// </summary>
        public double[] GetRegions()
        {
            double[] rez = new double[0];

            if (m_HTo == m_HFrom) m_HFrom++;

            // Full volume ignores every other field.
            if (m_FullVolume)
                rez = ZPolygon.FromFullVolume().ToArray();
            else
            {
                if (m_HTo == m_HFrom) m_HTo = m_HFrom + 1;

                switch (m_Vertical)
                {
                    case VerticalAngles.FrontAndBack:
                        // FrontAndBack gives two four-value groups sharing the horizontal range,
                        // with fixed vertical spans 45..180 and -180..-45, so m_VLow and m_VHigh
                        // are not used.
                        rez = new double[] { 0, 0, 45, 180, 0, 0, -180, -45 };
                        rez[0] = (double)m_HFrom;
                        rez[1] = (double)m_HTo;
                        rez[4] = (double)m_HFrom;
                        rez[5] = (double)m_HTo;
                        break;
                    case VerticalAngles.Front:
                        rez = new double[] { (double)m_HFrom, (double)m_HTo, (double)m_VLow, (double)m_VHigh };
                        break;
                    case VerticalAngles.Back:
                        // Back negates and swaps the vertical bounds, e.g. VLow=10, VHigh=40 gives
                        // -40..-10.
                        rez = new double[] { (double)m_HFrom, (double)m_HTo, -(double)m_VHigh, -(double)m_VLow };
                        break;
                }
            }
            return rez;
        }

        /// <summary>
        /// Same layout as GetRegions, but equal bounds set HFrom to HTo+1, which gives the same
        /// values and also mutates the fields.
        /// </summary>
        public double[] CreateRegions()
        {
            double[] rez = new double[0];

            if (m_HTo == m_HFrom) m_HFrom = m_HTo + 1;

            if (m_FullVolume)
                rez = ZPolygon.FromFullVolume().ToArray();
            else
            {

                if (m_HTo == m_HFrom) m_HTo = m_HFrom + 1;

                switch (m_Vertical)
                {
                    case VerticalAngles.FrontAndBack:
                        rez = new double[] { 0, 0, 45, 180, 0, 0, -180, -45 };
                        rez[0] = (double)m_HFrom;
                        rez[1] = (double)m_HTo;
                        rez[4] = (double)m_HFrom;
                        rez[5] = (double)m_HTo;
                        break;
                    case VerticalAngles.Front:
                        rez = new double[] { (double)m_HFrom, (double)m_HTo, (double)m_VLow, (double)m_VHigh };
                        break;
                    case VerticalAngles.Back:
                        rez = new double[] { (double)m_HFrom, (double)m_HTo, -(double)m_VHigh, -(double)m_VLow };
                        break;
                }
            }
            return rez;
        }

        /// <summary>
        /// When neither flag is set, the result is Back.
        /// </summary>
        public static VerticalAngles VerticalFromFrontBack(bool front, bool back)
        {
            if (front && back) return VerticalAngles.FrontAndBack;
            if (front) return VerticalAngles.Front;
            return VerticalAngles.Back;
        }

        /// <summary>
        /// Compares all six selection fields by value.
        /// </summary>
        public bool Equals(RegionsGUISelection _cmpto)
        {
            bool rez = m_FullVolume == _cmpto.m_FullVolume &&
                m_Vertical == _cmpto.m_Vertical &&
                m_HTo == _cmpto.m_HTo &&
                m_HFrom == _cmpto.m_HFrom &&
                m_VLow == _cmpto.m_VLow &&
                m_VHigh == _cmpto.m_VHigh;
            return rez;
        }

        public static RegionsGUISelection GUISelectionFromRegion(double[] _regs)
        {
            RegionsGUISelection rez = new RegionsGUISelection();
            double v_from, v_to;
            // Vertical bounds are copied from the out values before it is known whether a sector
            // can be extracted.
            bool fv = ZPolygon.IsFullVolume(_regs, out v_from, out v_to);
            rez.m_FullVolume = fv;
            rez.m_VLow = (decimal)v_from;
            rez.m_VHigh = (decimal)v_to;
            bool fr, bk;
            double[] hmath = ZPolygon.ToSector(_regs, out fr, out bk); // mustn't return NULL
            if (hmath != null)
            {
                rez.m_Vertical = RegionsGUISelection.VerticalFromFrontBack(fr, bk);
                rez.m_HFrom = (decimal)hmath[0];
                rez.m_HTo = (decimal)hmath[1];
                return rez;
            }
            // A region array that ToSector cannot turn into a sector yields null, so callers must
            // check.
            return null; // should not happen
        }

        /// <summary>
        /// Calls CreateRegions, so equal horizontal bounds on this object are changed as a side
        /// effect. _fv, not the computed full-volume result, decides the "Full volume" text.
        /// </summary>
        internal string GetSectorLine(bool _fv)
        {
            double[] czp = CreateRegions(); // in math
            double v_from, v_to;
            ZPolygon.IsFullVolume(czp, out v_from, out v_to);
            if (_fv)
                return "Full volume";
            bool fr, bk;
            double[] hmath = ZPolygon.ToSector(czp, out fr, out bk); // could be null
            // Vertical values are shifted by -90 for display, e.g. 45..180 shows as -45..90. The
            // last part names the side from the front and back flags.
            if (hmath != null)
                return string.Format("[{0}{2}..{1}{2}] x [{3}{2}..{4}{2}], {5}",
                    hmath[0], hmath[1], (char)0x00BA,
                    hmath[2] - 90, hmath[3] - 90,
                    fr ? (bk ? "Both" : "Front") : "Back");
            return "Irregular";
        }

    }

    public class UserModeParams
    {
        public bool IsPreview; // If not -> obj wrk frame -2

        /// <summary>
        /// Both densities default to 30.
        /// </summary>
        public double HDens = 30;
        public double VDens = 30;
    }

    public class ResolutionParameters
    {
        public ScanModeParams mode;
        public double[] RegionsD;
        public double CentralDistance;

        public bool UseMetrics;
        public ShowResolutionMode HDensityShowStyle;
        public ShowResolutionMode VDensityShowStyle;

        public double hcf, HDensityCoeff;
        public double vcf, VDensCoeff;
    }

    public class SettingsTexts
    {
        public string Sector;
        /// <summary>
        /// Time and Size start as "-1" until set.
        /// </summary>
        public string Time = "-1";
        public string Size = "-1";
    }
}

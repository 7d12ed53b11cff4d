using System;
using norlania.lib.math.geom;
using SysaVio;

namespace BsProcessApi
{
    /// <summary>
    /// Processing parameters of one run of IProcScan.ExecuteTasks: the filters, the areas to
    /// process (degrees, left, right, bottom, top per area) and the processing values.
    /// </summary>
    public class ProcScanParams : ProjectFiltersParameters
    {
        public double[] Areas;
        public bool CorrectIntensityByDist;
        public double CentralDistance;
        public int LFSmooth = 1;
        public double Altitude;
        public double DCorr;
    }

    /// <summary>
    /// What the header of a scan tells: areas (degrees, left, right, bottom, top per area),
    /// resolutions (points per degree), names, time and the temperatures.
    /// </summary>
    public class PScanInfo
    {
        public double[] Areas;
        public string ConfigName;
        public bool HaveAbsPan;
        public double HRes;
        public double VRes;
        public string ZENDENIXName;
        public string ScanName;
        public string ScanTime;
        public string ScannerId;
        public string[,] T;

        /// <summary>Vertical sparse step that gives the vertical the horizontal resolution.</summary>
        public double GetEqVSparse()
        {
            return VRes / HRes;
        }

        /// <summary>Scanned area in square degrees.</summary>
        public double GetPictureArea()
        {
            double res = 0;
            for (int i = 0; i + 3 < Areas.Length; i += 4)
                res += Math.Abs((Areas[i + 1] - Areas[i]) * (Areas[i + 3] - Areas[i + 2]));
            return res;
        }

        /// <summary>Number of points of the scan.</summary>
        public double GetNPts()
        {
            return GetPictureArea() * HRes * VRes;
        }
    }

    /// <summary>
    /// Result of IProcScan.AlignMarkers: the transformation scan to base (12 values), the pairs
    /// found with their errors, the scan markers paired and the base markers left unpaired.
    /// </summary>
    public class AlignResult
    {
        public bool Success;
        public double[] Transform;
        public int NPairs;
        public double MaxDistDiff;
        public double SQDiff;
        public MarkerDiffInfo[] DiffInfo;
        public MarkerAA[] ScanMarkers;
        public MarkerAA[] NewMarkers;
    }
}

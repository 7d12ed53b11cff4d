/*
 * Plain settings holders for a project: ProjectParameters carries version, processing class,
 * resolve algorithm, smoothing and central distance, and owns a filter set it creates in its
 * constructor.
 */
namespace SysaVio
{
    public class ProjectParameters
    {
        public ProjectFiltersParameters Filters;
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public string ProcessingClass { get; set; }
        public bool SaveResolvedPoints { get; set; }
        public ResolveAlgorithm Algorithm { get; set; }
        public double CentralDistance { get; set; }
        public int SmoothLF { get; set; }

        public int SmoothHF { get; set; }
        public ProjectParameters()
        {
            // Filters is created here, so a new instance never starts with it null; the smoothing
            // defaults 1 and 0 equal ProcessScanData's LFSmooth and HFSmooth defaults.
            Filters = new ProjectFiltersParameters();
            SaveResolvedPoints = true;
            Algorithm = ResolveAlgorithm.Heuristic1D;
            SmoothLF = 1;
            SmoothHF = 0;
        }
    }

    public class ProjectFiltersParameters
    {
        public int AMax { get; set; }

        public int AMin { get; set; }

        public int DMax { get; set; }

        public int DMin { get; set; }

        public double GapWidth { get; set; }

        public double MinArea { get; set; }

        public double IncidenceAngle { get; set; }

        public bool UseAMax { get; set; }

        public bool UseAMin { get; set; }

        public bool UseDMax { get; set; }

        public bool UseDMin { get; set; }

        public bool UseGaps { get; set; }

        public bool UseCtrData { get; set; }

        public bool UseInsData { get; set; }

        public bool UseMinArea { get; set; }

        public bool UseIncAngle { get; set; }

        public bool UseContrAmp { get; set; }

        public bool UseUserMask { get; set; }

        /// <summary>
        /// Only UseMinArea and UseUserMask start on, and the other Use flags are false; DMin stays
        /// 0 and DMax is int.MaxValue, while MinArea 20 and IncidenceAngle 5 equal
        /// ProcessScanData's filter defaults.
        /// </summary>
        public ProjectFiltersParameters()
        {
            AMax = 20000;
            AMin = 10;
            DMax = int.MaxValue;
            GapWidth = 1.0;
            MinArea = 20.0;
            IncidenceAngle = 5.0;
            UseMinArea = true;
            UseUserMask = true;
        }
    }
}

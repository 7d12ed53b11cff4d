using System.Linq;

namespace SysaVio
{
    /// <summary>
    /// Parameters of project processing
    /// </summary>
    public class ProjectParameters
    {
        /// <summary>
        /// Major version of the format
        /// </summary>
        public int MajorVersion { get; set; }
        /// <summary>
        /// Minor version of the format
        /// </summary>
        public int MinorVersion { get; set; }
        /// <summary>
        /// Name and version of the software implementing line processing for the project
        /// </summary>
        public string ProcessingClass { get; set; }
        /// <summary>
        /// All parameters of filtering of line data
        /// </summary>
        public ProjectFiltersParameters Filters;
        /// <summary>
        /// Write resulting of decoding points for filtered and matched lines
        /// </summary>
        public bool SaveResolvedPoints { get; set; }
        /// <summary>
        /// Only one step algorithm (Heuristic1D)
        /// </summary>
        public ResolveAlgorithm Algorithm { get; set; }
        /// <summary>
        /// Distance between centers of VC and VC2 (current VC2 absent)
        /// </summary>
        public double CentralDistance { get; set; }
        /// <summary>
        /// Smoothing parameter
        /// </summary>
        public int SmoothLF { get; set; }

        public ProjectParameters()
        {
            // Filters is a public field, not a property, and gets its defaults here so it is never
            // null after construction.
            Filters = new ProjectFiltersParameters();
            SaveResolvedPoints = true;
            Algorithm = ResolveAlgorithm.Heuristic1D;
            // The same default of 1 as LFSmooth in ProcessScanData.
            SmoothLF = 1;
        }
    }

    /// <summary>
    /// Parameters of filtering of line data
    /// </summary>
    public class ProjectFiltersParameters
    {
        /// <summary>
        /// Maximal amplitude for filtering lines
        /// </summary>
        public int AMax { get; set; }
        /// <summary>
        /// Minimal amplitude for filtering lines
        /// </summary>
        public int AMin { get; set; }
        /// <summary>
        /// Maximal decode depth for filtering lines
        /// </summary>
        public int DMax { get; set; }
        /// <summary>
        /// Minimal decode depth for filtering lines
        /// </summary>
        public int DMin { get; set; }
        /// <summary>
        /// Maximal gap width between projections in mm
        /// </summary>
        public double GapWidth { get; set; }
        /// <summary>
        /// Minimal area of projection in mm*mm
        /// </summary>
        public double MinArea { get; set; }
        /// <summary>
        /// Grazing angle or incidence angle
        /// </summary>
        public double IncidenceAngle { get; set; }
        /// <summary>
        /// Flag of using filtering by maximal amplitude
        /// If false AMax is not using
        /// </summary>
        public bool UseAMax { get; set; }
        /// <summary>
        /// Flag of using filtering by minimal amplitude
        /// If false AMin is not using
        /// </summary>
        public bool UseAMin { get; set; }
        /// <summary>
        /// Flag of using filtering by maximal decode depth
        /// If false DMax is not using
        /// </summary>
        public bool UseDMax { get; set; }
        /// <summary>
        /// Flag of using filtering by minimal decode depth
        /// If false DMin is not using
        /// </summary>
        public bool UseDMin { get; set;}
        /// <summary>
        /// Clean from gaps by maximal width in mm
        /// </summary>
        public bool UseGaps { get; set; }
        /// <summary>
        /// Filtering using data of control loop
        /// </summary>
        public bool UseCtrData { get; set; }
        /// <summary>
        /// Filtering using data of inspection loop
        /// </summary>
        public bool UseInsData { get; set; }
        /// <summary>
        /// Filtering by minimal area
        /// </summary>
        public bool UseMinArea { get; set; }
        /// <summary>
        /// Filtering by incidence angle
        /// </summary>
        public bool UseIncAngle { get; set; }
        /// <summary>
        /// "Contrast amplitude this is when amplitude at on event point and amplitude at off event point differ more than specific number, such points must be excluded."
        /// </summary>
        public bool UseContrAmp { get; set; }
        /// <summary>
        /// Using user mask
        /// </summary>
        public bool UseUserMask { get; set; }

        /// <summary>
        /// Only AMax, AMin, DMax, GapWidth, MinArea and IncidenceAngle get values, and only the
        /// MinArea and UserMask filters start enabled. The other Use flags stay false, so their
        /// limits are ignored until turned on.
        /// </summary>
        public ProjectFiltersParameters()
        {
            AMax = 20000;
            AMin = 10;
            // With no upper depth limit set, enabling UseDMax alone filters nothing.
            DMax = int.MaxValue;
            GapWidth = 1;
            MinArea = 20;
            IncidenceAngle = 5;
            UseMinArea = true;
            UseUserMask = true;
        }
    }
}

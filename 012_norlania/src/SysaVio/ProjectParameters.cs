/*
 * Holds project-level processing settings as plain mutable properties, with defaults assigned in
 * constructors. ProjectParameters creates its own ProjectFiltersParameters, so Filters is non-null
 * on any instance built through the constructor. Each filter value there has a matching Use flag,
 * as AMax has UseAMax.
 */
namespace SysaVio
{
    #region Using directives

    using norlania.lib.math;
    using norlania.lib.math.io;
    using norlania.lib.math.scan;
    #endregion

public class ProjectParameters
    {
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public string ProcessingClass { get; set; }
        public bool SaveResolvedPoints { get; set; }
        public ResolveAlgorithm Algorithm { get; set; }
        public double CentralDistance { get; set; }
        public int SmoothLF { get; set; }
        public ProjectFiltersParameters Filters;

        /// <summary>
        /// MajorVersion, MinorVersion, ProcessingClass and CentralDistance keep their type defaults
        /// of 0, null and 0.0.
        /// </summary>
        public ProjectParameters()
        {
            Filters = new ProjectFiltersParameters();
            SaveResolvedPoints = true;
            Algorithm = ResolveAlgorithm.Heuristic1D;
            SmoothLF = 1;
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
        /// Only UseMinArea and UseUserMask start true. The other Use flags start false and DMin
        /// stays 0, so the AMax, AMin and DMax defaults are held but switched off.
        /// </summary>
        public ProjectFiltersParameters()
        {
            AMax = 20000;
            AMin = 10;
            DMax = int.MaxValue;
            GapWidth = 1;
                MinArea = 20;
                IncidenceAngle = 5;
                UseMinArea = true;
                UseUserMask = true;
        }
    }
}

namespace SysaVio
{
    /// <summary>
    /// How the phases of the frequencies are resolved into distances (ProjectParameters.Algorithm,
    /// MFResolve); rNone leaves them unresolved.
    /// </summary>
    public enum ResolveAlgorithm
    {
        rNone,
        Direct,
        Heuristic1D,
        rFull,
    }
}

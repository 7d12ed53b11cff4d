namespace melvania.processing.mflib.common
{
    /// <summary>
    /// Pass that consumes lines of resolved points.
    /// </summary>
    public abstract class MFProcessResolvedPoints : MFProcess
    {
        public abstract void Process(MFResolvedPtsLine pts);
        public abstract void Abort();


    }

}

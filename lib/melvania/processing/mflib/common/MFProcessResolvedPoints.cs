namespace melvania.processing.mflib.common
{
    /// <summary>
    /// Pass that consumes lines of resolved points.
    /// </summary>
    public abstract class MFProcessResolvedPoints : MFProcess
    {
        /// <summary>
        /// Flag bit of a point the device saw (PTFlags.PT_Set).
        /// </summary>
        public const int DEVICE_VISIBLE = (int)PTFlags.PT_Set;
        public abstract void Process(MFResolvedPtsLine pts);
        public abstract void Abort();


    }

}

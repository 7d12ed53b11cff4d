namespace melvania.sc.RalvivikBridge.SLSupport
{
    /// <summary>
    /// Describes decoding rules for writing of TCLite data.
    /// </summary>
    public enum RecordMode
    {
        /// <summary>
        /// Writes data to the stream without any decoding.
        /// </summary>
        Dump,

        /// <summary>
        /// Uses STPoint structure to dump any input CaptuerBuffer data to stream.
        /// </summary>
        Aggregate,

        /// <summary>
        /// Uses STPointC with Color info instead of Aggregate.
        /// </summary>
        AggregateC,

        /// <summary>
        /// Writes raw encoded data to the stream.
        /// Right now it's applicable only for the cases where stream is a file.
        /// </summary>
        StreamToFile,

        /// <summary>
        /// Writes caller defined data format to the stream.
        /// For example it may be STAggregateDataRaw32
        /// </summary>
        DumpWithFormat
    }
}

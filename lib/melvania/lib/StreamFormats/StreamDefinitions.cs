/*
 * Shared definitions for the record stream code: numeric enums that descriptors write to files as
 * Int32, the interfaces that stream, record and chart processors implement, and the buffer-swap
 * callbacks. Stream processors register record processors by source ID through SetProcessor.
 * Extractors write samples through IWordMemRW and pass full buffers to an OnChartBufferComplete
 * callback.
 */
using System.IO;

namespace melvania.lib.StreamFormats
{
    /// <summary>
    /// These enum values are written to files as Int32, so existing numbers must not change.
    /// </summary>
    public enum DeviceType : int
    {
        BA83 = 0,
        UNKNOWN = 1,
    }

    public enum FormatDescriptorVersions : int
    {
        Version1 = 0,
        Version1_1 = 1,
    }

    public enum FramePaddingType : int
    {
        None = 0,
        FrameStartV1 = 1,
        EndOfFrameV2 = 2,
    }

    /// <summary>
    /// In ADCDumpBufferExtractor, BufferSwapper must be set before StreamFormat, because the
    /// StreamFormat setter passes the callback to the new extractor; PointsPerBuffer and
    /// OutputFormat are also filled by that setter.
    /// </summary>
    public interface IChartBufferExtractor
    {
        uint PointsPerBuffer { get; }
        int Channels { get; }
        OnChartBufferComplete BufferSwapper { set; }
        StreamFormatDescriptor StreamFormat { set; }
        StreamFormatDescriptor OutputFormat { get; }
        void SetOutputBuffers(IWordMemRW[] _bufs);
        bool ProcessBuffer(IWordMem _buf, uint _count);
        void PrintStatistics(TextWriter _log);
        void Flush();
    }

    public interface IRecordProcessorBY
    {
        bool ProcessRecord(BYRecord _rec);
        void SetOutputBuffers(IWordMemRW[] _bufs);
        RecordFormatDescriptor RecordFormat { set; }
        void PrintStatistics(TextWriter _log);
        void Flush();
    }

    public interface IStreamProcessor
    {
        bool ProcessBuffer(IWordMem _buf, uint _count);
        void PrintStatistics(TextWriter _log);
        void Reset();
        StreamFormatDescriptor StreamFormat { set; }
    }

    public interface IStructuredStreamProcessorBY : IStreamProcessor
    {
        void SetProcessor(IRecordProcessorBY _proc, int _id);
    }

    public interface IWordMem
    {
        uint Count { get; }
        uint this[uint n] { get; }
        int SizeBytes { get; }
        uint this[int i] { get; }
        int Length { get; }
    }

    public interface IWordMemRW : IWordMem
    {
        /// <summary>
        /// Redeclares the uint indexer with a setter, so extractors can write samples by point
        /// index while readers use the read-only base.
        /// </summary>
        new uint this[uint n] { get; set; }
    }

    /// <summary>
    /// Receives the filled buffers and the number of points written, and returns the buffers to
    /// fill next; the extractor's Flush replaces its buffers with the result.
    /// </summary>
    public delegate IWordMemRW[] OnChartBufferComplete(IWordMemRW[] _buf, uint count);
    public delegate IWordMemRW[] OnRecordBufferComplete(IWordMemRW[] _buf, uint count, uint _id);
    public delegate void ProcessAggregateRecord(AggregateRecord rec);

    /// <summary>
    /// These values match the ID offsets used by the descriptors: 64 for encoder, 128 for
    /// convolution and 160 for combined or C5. CDS_M5 is 160 + 5 and CDS_M7 is 160 + 7.
    /// </summary>
    public enum RecordSourceCode : short
    {
        CDS_V = 64,
        CDS_A = 128,
        CDS_M = 160,
        CDS_M5 = 165,
        CDS_D = 192,
        CDS_M7 = 167,
    }

    public enum RecordSourceCodeVerbose : short
    {
        /// <summary>
        /// Values 64 to 68 fall in the encoder range, where an encoder descriptor's ID is its node
        /// plus 64, so 65 is node 1.
        /// </summary>
        CDS_Mirror = 64,
        CDS_Azimuth = 65,
        CDS_SecondaryMirror = 66,
        CDS_SecondaryAzimuth = 67,
        CDS_InputAzimuth = 68,
        /// <summary>
        /// 165 and 167 are C5 IDs for nodes 5 and 7, so RecordType reads back as 5 and 7.
        /// </summary>
        CDS_RangeC5 = 165,
        CDS_RangeC7 = 167,
        CDS_Tilt = 85,
        CDS_PPS = 77,
        CDS_IMU_MIP = 78,
        CDS_W = 96,
    }

    public enum RecordState : int
    {
        Unitialized = 0,
        HeaderCandidateFound = 1,
        HeaderCandidateVerified = 2,
        RecordComplete = 3,
    }

    public enum RecordV2Counters : int
    {
        TotalRecords = 0,
        TotalRecordsSize = 1,
        TotalDataProcessed = 2,
        InterRecordFillers = 3,
        PreSequenceFillers = 4,
        ZeroQuadCounter = 5,
        NonZeroPadding = 6,
        ErrorPayLoadSign = 7,
        ErrorHeaderLength = 8,
        ErrorSequenceBreaks = 9,
        ErrorZeroTimeMarker = 10,
        /// <summary>
        /// Count of the counters above; any new counter must go before it.
        /// </summary>
        MaxCounters = 11,
    }

    /// <summary>
    /// Written as Int32 in each V2 descriptor header, so existing numbers must stay fixed.
    /// </summary>
    public enum RecordV2Type : int
    {
        Dump = 0,
        DumpTest1 = 1,
        DumpTest2 = 2,
        ConvolutedPhase = 3,
        EncoderData = 4,
        CombinedRecord = 5,
        C5Record = 6,
    }

    /// <summary>
    /// Every V2 record descriptor passes RecordBasedV2 to its base constructor.
    /// </summary>
    public enum StreamType : int
    {
        RawV1 = 0,
        RawV2 = 1,
        RecordBasedV1 = 2,
        RecordBasedV2 = 3,
        RecordBasedV3 = 4,
        Converted = 5,
    }
}

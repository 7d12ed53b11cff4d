/*
 * Round-trips a synthetic record stream. Records are built in memory and flattened to words, then
 * written to a temp file by a write segment run synchronously. The file is replayed through a
 * record analyzer, and the test checks the analyzer's counters and the descriptor read back from
 * the file head.
 */
using System.IO;
using HardwareTests;
using melvania.lib.StreamFormats;
using melvania.sc.ScanStreaming;
using Xunit;

namespace melvania.Tests
{
    public class ScanStreamTests
    {
        /// <summary>
        /// The recorder's writer puts a stream made here into a raw stream file; the replay chain
        /// reads it back and the record analyzer finds every record, whole and in order.
        /// </summary>
        [Fact]
        public void RecordedStreamReplaysWithEveryRecord()
        {
            string fn = Path.GetTempFileName();
            try
            {
                // The lambda ignores its arguments, so every record carries the same ten channel
                // values.
                var recs = SyntheticStream.Scan(100, 1 << 20, 1 << 20, 3, 64, 16, 10, 13,
                    (c, i) => new short[] { 0, 1000, 0, 0, 0, 0, 0, 1000, 0, 4000 });
                int[] words = SyntheticStream.Words(recs);
                new StreamWriteSegment(new SampleChain(SyntheticStream.Descriptor(100, 1 << 20, 1 << 20), words, 4096), fn)
                    .RunSyncForced();

                var replay = new FileStreamChain(fn);
                var analyzer = new StreamRecordsV2Segment(replay);
                // Running the terminator drives the replay and the analyzer through the file
                // before the counters are read.
                new StreamTerminatorSegment(analyzer).RunSyncForced();

                using (var fs = File.OpenRead(fn))
                {
                    var desc = (RecordStreamDescriptorV2)StreamFormatDescriptorV1.FromStreamStatic(fs);
                    // The first argument given to Descriptor, 100, must come back as m_WW of the
                    // descriptor stored under key 167.
                    Assert.Equal(100u, ((C5RecordV2Descriptor)desc.Records[(short)167]).m_WW);
                }
                long[] n = analyzer.m_Extractor.Counters;
                Assert.Equal(recs.Count, n[(int)RecordV2Counters.TotalRecords]);
                // The record size total is compared with the count of words written.
                Assert.Equal(words.Length, n[(int)RecordV2Counters.TotalRecordsSize]);
                Assert.Equal(0, n[(int)RecordV2Counters.ErrorSequenceBreaks]);
            }
            finally { File.Delete(fn); }
        }
    }
}

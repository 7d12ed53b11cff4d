/*
 * Chain segment that adds, after its base components, a V2 record filter feeding a
 * RecordV2Extractor. Its statistics print only the extractor's figures, without calling the base.
 */
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using System.IO;

namespace HardwareTests
{
    public class StreamRecordsV2Segment : ChainSegment
    {
        public RecordV2Extractor m_Extractor;
        public StreamRecordsV2Segment(IFilterChain _head) : base(_head) { m_Extractor = new RecordV2Extractor(); }
        public override void BuildChainComponents()
        {
            base.BuildChainComponents();
            new TestRecordV2Filter(this, m_Extractor);
        }
        public override void PrintStatistics(TextWriter _log)
        {
            m_Extractor.PrintStatistics(_log);
        }
    }
}

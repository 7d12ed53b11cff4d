/*
 * Chain segment that adds, after its base components, a record-analysis filter driven by a V2
 * dump-record analyzer. Statistics printing is left to the base class.
 */
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;

namespace HardwareTests
{
    public class StreamDumpAnalyzerV2OpenSegment : ChainSegment
    {
        public IStreamProcessor m_StreamProcessor;
        public StreamDumpAnalyzerV2OpenSegment(IFilterChain _h) : base(_h) { m_StreamProcessor = new DumpRecordsV2Analyzer(); }
        public override void BuildChainComponents()
        {
            base.BuildChainComponents();
            new TestRecordAnalysisFilter(this, m_StreamProcessor);
        }
    }
}

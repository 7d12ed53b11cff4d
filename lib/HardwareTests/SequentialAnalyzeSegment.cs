/*
 * Chain segment that adds, after its base components, a record-analysis filter driven by a
 * SequentialAnalyzer. Its statistics output is the base statistics followed by that analyzer's.
 */
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using System.IO;

namespace HardwareTests
{
    public class SequentialAnalyzeSegment : ChainSegment
    {
        public SequentialAnalyzer m_tester;

        public SequentialAnalyzeSegment(IFilterChain _head)
            : base(_head)
        {
            m_tester = new SequentialAnalyzer();
        }
        public override void BuildChainComponents()
        {
            base.BuildChainComponents();
            new TestRecordAnalysisFilter(this, m_tester);
        }
        public override void PrintStatistics(TextWriter _log)
        {
            base.PrintStatistics(_log);
            m_tester.PrintStatistics(_log);
        }
    }
}

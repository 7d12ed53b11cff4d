/*
 * Reads a record file through the base file chain and passes the records to a V2 dump-record
 * analyzer filter and then a terminator filter. Statistics print a title, then the chain's own
 * figures, then the analyzer's.
 */
using melvania.lib.Streaming;
using System.IO;
using melvania.lib.StreamFormats;
using melvania.sc.ScanStreaming;

namespace HardwareTests
{
    public class FileStreamDumpRecordsV2AnalyzerChain : FileStreamChain
    {
        public IStreamProcessor m_StreamProcessor;
        public FileStreamDumpRecordsV2AnalyzerChain(string _FileName, ushort _id, uint _Factor) : base(_FileName) {
            m_StreamProcessor = new DumpRecordsV2Analyzer();
        }
        public override void BuildChainComponents()
        {
            // The base opens the file, creates the reader head and reads the format, so it must
            // run before the filters that are added after it.
            base.BuildChainComponents();
            new TestRecordAnalysisFilter(this, m_StreamProcessor);
            new TestTerminatorFilter(this, "Terminator");
        }
        public override void PrintStatistics(TextWriter _log)
        {
            _log.WriteLine("***********FileStreamDumpRecordsV2AnalyzerTester Statistics");
            base.PrintStatistics(_log);
            m_StreamProcessor.PrintStatistics(_log);
        }
    }
}

/*
 * Declares the contract that turns scan record parameters, a scanner run and a stream helper into
 * a processing chain segment.
 */
using melvania.lib.Streaming;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;


namespace melvania.sc.RalvivikBridge
{
    public interface IChainBuilderBase
    {
        ChainSegment BuildScanChain(ScanRecordParams sparm, IScanRun scanner, StreamScanHelper _Helper);
    }


}

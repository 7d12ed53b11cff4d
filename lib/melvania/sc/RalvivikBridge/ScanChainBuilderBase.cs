/*
 * Builds stream processing chains by taking the ADC chain builder from ModuleManager and joining a
 * source chain to a fast-scan or tilt-calculation segment. Any exception is logged, and the method
 * then returns null.
 */
using System;
using melvania.lib.Streaming;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;
using melvania.lib.Gen;

namespace melvania.sc.RalvivikBridge
{
    /// <summary>
    /// Builds processing chains for a scan or a tilt calibration from the ADC chain builder
    /// registered under FBRole.ADC.
    /// </summary>
    public class ScanChainBuilderBase : IChainBuilderBase
    {
        public ScanChainBuilderBase(FBCommunicationModule m)
        {
        }
        #region IChainBuilderBase Members

        public ChainSegment BuildScanChain(ScanRecordParams sparm, IScanRun scanner, StreamScanHelper _Helper)
        {
            ChainSegment seg = null;
            try
            {
                // If the ADC role holds another type, the as-cast yields null and the next call
                // throws; the catch logs it, and null is returned.
                FBADCChainBuilder bu = ModuleManager.Instance.Fblocks[FBRole.ADC] as FBADCChainBuilder;
                ScanChainBase src=null;
                // On hardware, a non-empty target file selects the file-based source; otherwise a
                // live source starting at 0 is used. In emulation only a source file can feed the
                // chain, so without one the method returns null.
                if (!melvania.lib.HWEnv.HWDebugging.EmulationMode)
                {
                    if (!string.IsNullOrEmpty(sparm.sToFile))
                        src = bu.ScanExtractStopChain(sparm.sFromFile, sparm.sToFile, sparm.len, _Helper);
                    else
                        src = bu.ScanExtractStopChain(0, _Helper);
                }
                else
                {
                    if (!string.IsNullOrEmpty(sparm.sFromFile))
                        src = bu.ScanExtractStopChain(sparm.sFromFile, sparm.sToFile, sparm.len, _Helper);
                    else
                        return null;
                }
                seg = bu.FastScanSegment(src, sparm, scanner);
            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
            }
            return seg;
        }

        public ChainSegment BuildCalcTiltChain(CalcTiltData sparm, IScanRun scanner, StreamScanHelper _Helper)
        {
            ChainSegment seg = null;
            try
            {
                FBADCChainBuilder bu = ModuleManager.Instance.Fblocks[FBRole.ADC] as FBADCChainBuilder;
                // Tilt calculation always uses the live source from 0, with no file or emulation
                // branch.
                ScanChainBase src = bu.ScanExtractStopChain(0, _Helper);
                seg = bu.CalcTiltSegment(src, sparm, scanner);
            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
            }
            return seg;
        }

        #endregion

    }

}

/*
 * Builds a chain segment of one CalcTiltFilter fed with the given CalcTiltData, followed by a test
 * terminator filter, and registers the tilt filter as the updater's progress handler.
 */
#region using

using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using melvania.lib.HWEnv;
#endregion

namespace melvania.sc.ScanStreaming
{
	public class CalcTiltChainSegment : ChainSegment
	{
		private CalcTiltData m_Data;
        private IUpdater m_iupd;
		private CalcTiltFilter m_Filter=null;
        public CalcTiltChainSegment(IFilterChain _h, CalcTiltData sparm, IUpdater iupd)
            : base(_h) 
        {
            m_Data = sparm;
            m_iupd = iupd;
        }
        public override void BuildChainComponents()
        {
            base.BuildChainComponents();
            m_Filter = new CalcTiltFilter(this, m_Data);
            m_iupd.SetProgressHandler(m_Filter);
            // add Empty Terminator
            new HardwareTests.TestTerminatorFilter(this, "Terminator");
        }
        /// <summary>
        /// Null until BuildChainComponents has run.
        /// </summary>
        public CalcTiltFilter CalcTiltFilter { get { return m_Filter; } }
	}
}

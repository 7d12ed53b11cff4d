/*
 * Builds a filter chain segment for fast scanning. After the base components it adds a
 * FastScanFilter, which also receives the updater's progress, and then ends the chain with a file
 * save filter when rFile is set or with a test terminator otherwise.
 */
using melvania.lib;
using melvania.lib.Streaming;

namespace melvania.sc.ScanStreaming
{
	public class FastScanChainSegment : ChainSegment
	{
		private ScanRecordParams m_sparm;
		private IUpdater m_iupd;
		private FastScanFilter m_Filter;

		public FastScanChainSegment (IFilterChain _h, ScanRecordParams sparm, IUpdater iupd) : base (_h)
		{
			m_sparm = sparm;
			m_iupd = iupd;
		}

		public override void BuildChainComponents()
		{
			base.BuildChainComponents();
			m_Filter = new FastScanFilter (this, m_sparm);
			m_iupd.SetProgressHandler(m_Filter);
			if (m_sparm.rFile != null)
				new UnformattedSaveFilter (this, m_sparm.rFile);
			else 
				new HardwareTests.TestTerminatorFilter(this, "Terminator");
		}

		public FastScanFilter FastScanFilter { get { return m_Filter; } }

	}
}

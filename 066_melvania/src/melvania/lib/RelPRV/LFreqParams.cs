/*
 * Holds one low-frequency divider; MFConfig passes the first entry's RefDividerB to
 * SetLowFreqParams.
 */
namespace melvania.lib.RelPRV
{
	public class LFreqParams : ILFreqParams
	{
		private int m_RefDividerB;

		#region ILFreqParams Members

		public int RefDividerB
		{
			get
			{
				return m_RefDividerB;
			}
			set
			{
				m_RefDividerB = value;
			}
		}

		#endregion
	}
}

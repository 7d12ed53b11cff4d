/*
 * Settable holder for a low-frequency reference divider; MFConfig reads only the first entry of a
 * pass.
 */
namespace melvania.lib.RelPRV
{
	using melvania.lib.RelPRVClasses;
	using melvania.lib.Interfaces;
	public class LFreqParams : ILFreqParams
	{
		int m_RefDividerB;
		public int RefDividerB
		{
			get { return m_RefDividerB; }
			set { m_RefDividerB = value; }
		}
	}
}

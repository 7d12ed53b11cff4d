/*
 * Settable holder for one converter's settings; MFConfig's fill routines route each entry by ID
 * and send NPeriods, plus ADC0 and ADC1 depending on the routine and the ID.
 */
namespace melvania.lib.RelPRV
{
	using melvania.lib.RelPRVClasses;
	public class ConvParams : IConvParams
	{
		int m_ID;
		int m_ADC0;
		int m_ADC1;
		int m_NPeriods;
		bool m_Active;
		public int ID
		{
			get { return m_ID; }
			set { m_ID = value; }
		}
		public int ADC0
		{
			get { return m_ADC0; }
			set { m_ADC0 = value; }
		}
		public int ADC1
		{
			get { return m_ADC1; }
			set { m_ADC1 = value; }
		}
		public int NPeriods
		{
			get { return m_NPeriods; }
			set { m_NPeriods = value; }
		}
		public bool Active
		{
			get { return m_Active; }
			set { m_Active = value; }
		}
	}
}

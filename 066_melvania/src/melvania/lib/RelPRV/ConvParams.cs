/*
 * Mutable record for one converter entry of a pass; MFConfig routes each entry by ID and passes
 * ADC0, ADC1 and NPeriods through to the frequency-state setters.
 */
namespace melvania.lib.RelPRV
{
	public class ConvParams :IConvParams
	{
		/// <summary>
		/// In MFConfig, ID 0 selects the low-frequency converter setter and other IDs select
		/// high-frequency ones.
		/// </summary>
		private int m_ID;
		private int m_ADC0;
		private int m_ADC1;
		private int m_NPeriods;
		private bool m_Active;

		#region IConvParams Members

		public int ID
		{
			get
			{
				return m_ID;
			}
			set
			{
				m_ID = value;
			}
		}

		public int ADC0
		{
			get
			{
				return m_ADC0;
			}
			set
			{
				m_ADC0 = value;
			}
		}

		public int ADC1
		{
			get
			{
				return m_ADC1;
			}
			set
			{
				m_ADC1 = value;
			}
		}

		public int NPeriods
		{
			get
			{
				return m_NPeriods;
			}
			set
			{
				m_NPeriods = value;
			}
		}

		public bool Active
		{
			get
			{
				return m_Active;
			}
			set
			{
				m_Active = value;
			}
		}

		#endregion
	}
}

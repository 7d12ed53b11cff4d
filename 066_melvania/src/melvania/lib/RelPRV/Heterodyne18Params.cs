/*
 * Mutable settings for one heterodyne entry; MFConfig forwards Id, Multiplier and DivK and maps
 * Osc to an oscillator index.
 */
namespace melvania.lib.RelPRV
{
	public class Heterodyne18Params : IHeterodyne18Params
	{
		private int m_Id;
		private string m_Osc;
		private int m_Multiplier;
		private int m_FSyntDivider;
		private int m_DivK;

		#region IHeterodyne18Params Members

		public int Id
		{
			get
			{
				return m_Id;
			}
			set
			{
				m_Id = value;
			}
		}
	public int FSyntDivider
	{
		get
		{
			return m_FSyntDivider;
		}
		set
		{
			m_FSyntDivider = value;
		}
	}

		/// <summary>
		/// MFConfig compares this case-insensitively: "osc1" and "OSC1" both map to 1, while null
		/// or unknown text maps to 0.
		/// </summary>
		public string Osc
		{
			get
			{
				return m_Osc;
			}
			set
			{
				m_Osc = value;
			}
		}

		public int Multiplier
		{
			get
			{
				return m_Multiplier;
			}
			set
			{
				m_Multiplier = value;
			}
		}

		public int DivK
		{
			get
			{
				return m_DivK;
			}
			set
			{
				m_DivK = value;
			}
		}

		#endregion
	}
}

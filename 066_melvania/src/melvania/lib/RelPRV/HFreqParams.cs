/*
 * Mutable settings for one high-frequency synthesizer entry; its Osc value also yields the role
 * strings that MFConfig uses to place the entry in slot 0 or slot 1.
 */
namespace melvania.lib.RelPRV
{
	public class HFreqParams : IHFreqParams
	{
		private string m_Osc;
		private bool m_Active;
		private int m_MultiplierS;
		private int m_MultiplierH;
		private int m_FSyntDivider;
		private int m_DivK;

		#region IHFreqParams Members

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

		/// <summary>
		/// Only the exact, case-sensitive value "Osc1" yields "Signal1"; null or any other text,
		/// such as "osc1", yields "Signal", which MFConfig places in slot 0.
		/// </summary>
		public string RoleS
		{
			get
			{
				if (m_Osc == "Osc1") return "Signal1"; else return "Signal";
			}
		}

		public string RoleH
		{
			get
			{
				if (m_Osc == "Osc1") return "Heterodyne1"; else return "Heterodyne";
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

		public int MultiplierS
		{
			get
			{
				return m_MultiplierS;
			}
			set
			{
				m_MultiplierS = value;
			}
		}

		public int MultiplierH
		{
			get
			{
				return m_MultiplierH;
			}
			set
			{
				m_MultiplierH = value;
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

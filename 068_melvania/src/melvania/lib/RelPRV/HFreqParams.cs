/*
 * Settable holder for one high-frequency synthesizer entry, plus two role names derived from Osc.
 */
namespace melvania.lib.RelPRV
{
	using melvania.lib.RelPRVClasses;
	using melvania.lib.Interfaces;
	public class HFreqParams : IHFreqParams
	{
		string m_Osc;
		bool m_Active;
		int m_MultiplierS;
		int m_MultiplierH;
		int m_FSyntDivider;
		int m_DivK;

		public int FSyntDivider
		{
			get { return m_FSyntDivider; }
			set { m_FSyntDivider = value; }
		}
		public string Osc
		{
			get { return m_Osc; }
			set { m_Osc = value; }
		}
		/// <summary>
		/// Exact, case-sensitive match: only "Osc1" gives "Signal1", and any other value, null or
		/// "osc1" included, gives "Signal". MFConfig's HH fill routines use this to sort entries
		/// into their two synth slots.
		/// </summary>
		public string RoleS
		{
			get { 
				if (m_Osc == "Osc1")
					return "Signal1";
				else
					return "Signal";
			}
		}
		/// <summary>
		/// Uses the same Osc test as RoleS.
		/// </summary>
		public string RoleH
		{
			get { 
				if (m_Osc == "Osc1")
					return "Heterodyne1";
				else
					return "Heterodyne";
			}
		}
		public bool Active
		{
			get { return m_Active; }
			set { m_Active = value; }
		}
		public int MultiplierS
		{
			get { return m_MultiplierS; }
			set { m_MultiplierS = value; }
		}
		public int MultiplierH
		{
			get { return m_MultiplierH; }
			set { m_MultiplierH = value; }
		}
		public int DivK
		{
			get { return m_DivK; }
			set { m_DivK = value; }
		}
	}
}

/*
 * Settable holder for one heterodyne entry; MFConfig.FillFreqState18 forwards Id, Multiplier and
 * DivK, and maps Osc case-insensitively to a divider index 0–2, with null or unlisted names giving
 * 0.
 */
namespace melvania.lib.RelPRV
{
	using melvania.lib.RelPRVClasses;
	using melvania.lib.Interfaces;
	public class Heterodyne18Params : IHeterodyne18Params
	{
		int m_Id;
		string m_Osc;
		int m_Multiplier;
		int m_FSyntDivider;
		int m_DivK;
		public int Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}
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
		public int Multiplier
		{
			get { return m_Multiplier; }
			set { m_Multiplier = value; }
		}
		public int DivK
		{
			get { return m_DivK; }
			set { m_DivK = value; }
		}
	}
}

/*
 * Settable holder for one pass's bit-generator settings; MFConfig.FillFreqState18 passes all seven
 * values to the frequency-state setter, and FillFreqStateLHH_Ex passes all but RateCoeff.
 */
namespace melvania.lib.RelPRV
{
	using melvania.lib.RelPRVClasses;
	using melvania.lib.Interfaces;
	public class BitGen18Params : IBitGen18Params
	{
		int m_NFreq;
		int m_RateCoeff;
		int m_LSeq;
		/// <summary>
		/// The array properties store and return the caller's array reference, so later edits to
		/// that array show through here.
		/// </summary>
		int[] m_NPeriods;
		double[] m_Coeffs;
		string m_GenType;
		string m_BitSeq;

		public int RateCoeff
		{
			get { return m_RateCoeff; }
			set { m_RateCoeff = value; }
		}
		public int NFreq 
		{
			get { return m_NFreq; }
			set { m_NFreq = value; }
		}
		public int LSeq
		{
			get { return m_LSeq; }
			set { m_LSeq = value; }
		}
		public string GenType
		{
			get { return m_GenType; }
			set { m_GenType = value; }
		}
		public int[] NPeriods
		{
			get { return m_NPeriods; }
			set { m_NPeriods = value; }
		}
		public double[] Coeffs
		{
			get { return m_Coeffs; }
			set { m_Coeffs = value; }
		}
		public string BitSeq
		{
			get { return m_BitSeq; }
			set { m_BitSeq = value; }
		}
	}
}

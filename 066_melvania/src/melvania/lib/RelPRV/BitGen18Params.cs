/*
 * Mutable holder for one pass's bit-generator settings. MFConfig reads it from a pass and hands
 * every field unchanged to SetBitGenParams, or to SetLowFreqBitSeq when the pass has no
 * low-frequency parameters.
 */
namespace melvania.lib.RelPRV
{
	public class BitGen18Params : IBitGen18Params
	{
		private int m_NFreq;
		private int m_RateCoeff;
		private int m_LSeq;
		/// <summary>
		/// Arrays are stored and returned by reference, so a change made through either side is
		/// seen by the other.
		/// </summary>
		private int[] m_NPeriods;
		private double[] m_Coeffs;
		private string m_GenType;
		private string m_BitSeq;
		#region IBitGen18Params Members

		public int RateCoeff
		{
			get
			{
				return m_RateCoeff;
			}
			set
			{
				m_RateCoeff = value;
			}
		}

		public int NFreq
		{
			get
			{
				return m_NFreq;
			}
			set
			{
				m_NFreq = value;
			}
		}
		public int LSeq
		{
			get
			{
				return m_LSeq;
			}
			set
			{
				m_LSeq = value;
			}
		}

		public string GenType
		{
			get
			{
				return m_GenType;
			}
			set
			{
				m_GenType = value;
			}
		}

		public int[] NPeriods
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

		public double[] Coeffs
		{
			get
			{
				return m_Coeffs;
			}
			set
			{
				m_Coeffs = value;
			}
		}

		public string BitSeq
		{
			get
			{
				return m_BitSeq;
			}
			set
			{
				m_BitSeq = value;
			}
		}

		#endregion
	}
}

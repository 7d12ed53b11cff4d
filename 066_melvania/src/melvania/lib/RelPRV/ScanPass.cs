/*
 * Mutable bag of one pass's parameters that MFConfig.GetIPath fills and the FillFreqState routines
 * read; it does no work of its own.
 */
namespace melvania.lib.RelPRV
{
	using PropertyCat = PRV_Defs.PropertyCat;
	using FrequenceType = PRV_Defs.FrequenceType;

	class ScanPass:IPass
	{
		/// <summary>
		/// GetIPath does not set this field, so it stays null on the passes it builds.
		/// </summary>
		private double[] m_Freqs;
		private int m_FSyntDivider;
		private int m_WindowLength;
		/// <summary>
		/// Holds the out value returned by WindowLength alongside the window length it came with.
		/// </summary>
		private int m_WindowLength2;
		private int m_RefDividerA;
		/// <summary>
		/// GetIPath sets this and the ordinary ConvParams only when no Heterodyne18Params exist;
		/// otherwise this field stays null.
		/// </summary>
		private IHFreqParams[] m_HFreqParams;
		private ILFreqParams[] m_LFreqParams;
		private IConvParams[] m_ConvParams;
		/// <summary>
		/// A non-empty array here means the converter list came from ReadMultiConv18Params rather
		/// than ReadMultiConvParams.
		/// </summary>
		private IHeterodyne18Params[] m_Het18Params;
		private IBitGen18Params m_BitGen18Params;

		#region IPass Members

		public double[] Freqs
		{
			get
			{
				return m_Freqs;
			}
			set
			{
				m_Freqs = value;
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

		public int RefDividerA
		{
			get
			{
				return m_RefDividerA;
			}
			set
			{
				m_RefDividerA = value;
			}
		}

		public int WindowLength
		{
			get
			{
				return m_WindowLength;
			}
			set
			{
				m_WindowLength = value;
			}
		}
		public int WindowLength2
		{
			get
			{
				return m_WindowLength2;
			}
			set
			{
				m_WindowLength2 = value;
			}
		}

		public IHFreqParams[] HFreqParams
		{
			get
			{
				return m_HFreqParams;
			}
			set
			{
				m_HFreqParams = value;
			}
		}

		public ILFreqParams[] LFreqParams
		{
			get
			{
				return m_LFreqParams;
			}
			set
			{
				m_LFreqParams = value;
			}
		}

		public IConvParams[] ConvParams
		{
			get
			{
				return m_ConvParams;
			}
			set
			{
				m_ConvParams = value;
			}
		}

		public IHeterodyne18Params[] Heterodyne18Params
		{
			get
			{
				return m_Het18Params;
			}
			set
			{
				m_Het18Params = value;
			}
		}

		public IBitGen18Params BitGen18Params
		{
			get
			{
				return m_BitGen18Params;
			}
			set
			{
				m_BitGen18Params = value;
			}
		}
		#endregion
	}
}

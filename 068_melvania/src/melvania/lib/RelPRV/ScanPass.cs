/*
 * Per-pass parameter bundle that MFConfig.GetIPath fills from content and the FillFreqState
 * routines read; the array properties keep the references they are given. When heterodyne entries
 * are present, HFreqParams stays null and ConvParams holds the 18-style list; otherwise both come
 * from the multi-frequency readers.
 */
using melvania.lib.Interfaces;
namespace melvania.lib.RelPRV
{
	internal class ScanPass : IPass
	{
		double[] m_Freqs;
		int m_FSyntDivider;
		int m_WindowLength;
		int m_WindowLength2;
		int m_RefDividerA;
		IHFreqParams[] m_HFreqParams;
		ILFreqParams[] m_LFreqParams;
		IConvParams[] m_ConvParams;
		IHeterodyne18Params[] m_Het18Params;
		IBitGen18Params m_BitGen18Params;
		public double[] Freqs
		{
			get { return m_Freqs; }
			set { m_Freqs = value; }
		}
		public int FSyntDivider
		{
			get { return m_FSyntDivider; }
			set { m_FSyntDivider = value; }
		}
		public int RefDividerA
		{
			get { return m_RefDividerA; }
			set { m_RefDividerA = value; }
		}
		public int WindowLength
		{
			get { return m_WindowLength; }
			set { m_WindowLength = value; }
		}
		/// <summary>
		/// Holds the second value that the content's WindowLength lookup reports through its out
		/// parameter.
		/// </summary>
		public int WindowLength2 {
			get { return m_WindowLength2; }
			set { m_WindowLength2 = value; }
		}
		public IHFreqParams[] HFreqParams
		{
			get { return m_HFreqParams; }
			set { m_HFreqParams = value; }
		}
		public ILFreqParams[] LFreqParams
		{
			get { return m_LFreqParams; }
			set { m_LFreqParams = value; }
		}
		public IConvParams[] ConvParams
		{
			get { return m_ConvParams; }
			set { m_ConvParams = value; }
		}
		public IHeterodyne18Params[] Heterodyne18Params
		{
			get { return m_Het18Params; }
			set { m_Het18Params = value; }
		}
		public IBitGen18Params BitGen18Params
		{
			get { return m_BitGen18Params; }
			set { m_BitGen18Params = value; }
		}
	}
}

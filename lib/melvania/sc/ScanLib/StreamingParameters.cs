/*
 * Read-only holders for convolution window settings (ID, two ADC numbers, window length, period
 * count) and synthesizer settings (ID, M, R, K, Osc), each value set once by the constructor.
 */
using melvania.sc.ScanStreaming;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// For a low channel the FreqState classes pass the same ADC as both ADC0 and ADC1.
	/// </summary>
	public class ConvParameters : IConvParameters
	{
		int m_id = 0;
		int m_adc0 = 0;
		int m_adc1 = 0;
		int m_wlength = 0;
		int m_nperiods = 0;

		public ConvParameters(int _id, int _wl, int _nper, int _adc0, int _adc1){
			m_id = _id;
			m_wlength = _wl;
			m_nperiods = _nper;
			m_adc0 = _adc0;
			m_adc1 = _adc1;
		}
		public int ID {get{return m_id;} }
		public int ADC0{get{return m_adc0;} }
		public int ADC1{get{return m_adc1;} }
		public int NPeriods{get { return m_nperiods; } }
		public int WindowLength{get { return m_wlength; } }
	}

	public class SyntParameters
	{
		int m_id = 0;
		int m_M = 0;
		int m_R = 1;
		int m_K = 1;
		int m_Osc = 1;

		public SyntParameters(int id, int m, int r, int k, int osc){
			m_id = id;
			m_K = k;
			m_M = m;
			m_R = r;
			m_Osc = osc;
		}
		public int ID {get{return m_id;}}
		public int M{get{return m_M;}}
		public int R{get{return m_R;}}
		public int K{get{return m_K;}}
		public int Osc{get{return m_Osc;}}
	}
}

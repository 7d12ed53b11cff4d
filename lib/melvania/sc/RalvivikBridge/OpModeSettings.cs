/*
 * Immutable pair of per-pass codes: a gain code and an L1_B code.
 */
namespace melvania.sc.RalvivikBridge
{
	public class OpModeSettings : IOpModeSettings
	{
		private int	m_L1_BCode;
		private int	m_GCode;
		
		/// <summary>
		/// The gain code comes first.
		/// </summary>
		public OpModeSettings(int _gcode, int L1_BCode)
		{
			m_L1_BCode = L1_BCode;
			m_GCode = _gcode;
		}
		public int GainCode
		{
			get
			{
				return m_GCode;
			}
		}
		public string GainName
		{
			// Gain code 3 gives "G3".
			get { return "G" + m_GCode.ToString(); }
		}
		public int L1_BCode
		{
			get
			{
				return m_L1_BCode;
			}
		}
	}
}

/*
 * Read-only record of deflection-system settings: one of two constructors fixes the values, and
 * getters expose them.
 */
namespace melvania.lib.RelPRV
{
	using melvania.lib.RelPRVClasses;
	public class DeflectionInfo : IDeflectionInfo
	{
		DEFLECTIONSYSTEM m_sys;
		bool m_PanInv;
		double m_AX;
		double m_AY;

		// angular position of tilt sensors markers
		// as measured by encoders
		int[] m_MarkerAngles;

		// optional data
		bool m_EncHaveSupport;
		int m_SupportStart;
		int m_SupportEnd;
		/// <summary>
		/// Short form: SupportStart and SupportEnd stay 0 and EncHaveSupport stays false, so
		/// readers should test EncHaveSupport before using the range.
		/// </summary>
		public DeflectionInfo (DEFLECTIONSYSTEM _sys, bool _inv, double ax, double ay, int[] MarkerAngles)
		{
			m_MarkerAngles = MarkerAngles;
			m_sys = _sys;
			m_PanInv = _inv;
			m_AX = ax;
			m_AY = ay;
		}
		/// <summary>
		/// Full form: stores the encoder support range and sets EncHaveSupport to true.
		/// </summary>
		public DeflectionInfo (DEFLECTIONSYSTEM _sys, bool _inv,
			double ax, double ay, int SupportStart, int SupportEnd,
			int[] MarkerAngles)
		{
			m_MarkerAngles = MarkerAngles;
			m_sys = _sys;
			m_PanInv = _inv;
			m_AX = ax;
			m_AY = ay;
			m_SupportStart = SupportStart;
			m_SupportEnd = SupportEnd;
			m_EncHaveSupport = true;
		}
		/// <summary>
		/// Returns the array passed to the constructor, not a copy, so its contents can still
		/// change.
		/// </summary>
		public int[] MarkerAngles
		{
			get { return m_MarkerAngles; }
		}
		public DEFLECTIONSYSTEM Type {
			get { return m_sys; }
		}
		public bool PanInverted {
			get { return m_PanInv; }
		}
		public double AX {
			get { return m_AX; }
		}
		public double AY {
			get { return m_AY; }
		}
		// Optional bits
		public int SupportEnd {
			get { return m_SupportEnd; }
		}
		public int SupportStart {
			get { return m_SupportStart; }
		}
		public bool EncHaveSupport {
			get { return m_EncHaveSupport; }
		}
	}
}

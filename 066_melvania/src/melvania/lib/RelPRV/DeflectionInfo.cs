/*
 * Read-only record of deflection system settings, fixed at construction; one constructor omits the
 * support range and the other supplies it and marks it present.
 */
using System;

namespace melvania.lib.RelPRV
{
	using Interfaces;

	public class DeflectionInfo : IDeflectionInfo
	{
		private DEFLECTIONSYSTEM m_sys;
		private bool m_PanInv;
		private double m_AX;
		private double m_AY;
		/// <summary>
		/// True only when built with the support-range constructor; otherwise SupportStart and
		/// SupportEnd stay 0 and carry no range.
		/// </summary>
		private bool m_EncHaveSupport;
		private int m_SupportStart;
		private int m_SupportEnd;
		private int[] m_MarkerAngles;
		public DeflectionInfo(DEFLECTIONSYSTEM _sys, bool _inv, double ax, double ay, int[] MarkerAngles)
		{
			// The array is kept by reference, not copied, so later changes by the caller show
			// through MarkerAngles.
			m_MarkerAngles = MarkerAngles;
			m_sys = _sys;
			m_PanInv = _inv;
			m_AX = ax;
			m_AY = ay;
		}
		public DeflectionInfo(DEFLECTIONSYSTEM _sys, bool _inv, double ax, double ay,
			int SupportStart, int SupportEnd, int[] MarkerAngles)
		{
			m_MarkerAngles=MarkerAngles;
			m_sys = _sys;
			m_PanInv = _inv;
			m_AX = ax;
			m_AY = ay;
			m_SupportStart = SupportStart;
			m_SupportEnd = SupportEnd;
			m_EncHaveSupport = true;
		}
		#region IDeflectionInfo Members
		public int[] MarkerAngles
		{ get { return m_MarkerAngles; } }

		public DEFLECTIONSYSTEM Type
		{ get { return m_sys; } }

		public bool PanInverted
		{ get { return m_PanInv; } }

		public double AX
		{ get { return m_AX; } }

		public double AY
		{ get { return m_AY; } }

		public int SupportEnd
		{ get { return m_SupportEnd; } }

		public int SupportStart
		{ get { return m_SupportStart; } }

		public bool EncHaveSupport
		{ get { return m_EncHaveSupport; } }

		#endregion
	}
}

/*
 * Holds one fixed set of deflection settings: the deflection system type, a pan inversion flag,
 * two values AX and AY, an array of marker angles and an optional support range. The state is set
 * only by the constructors and exposed through read-only properties. The array is kept by
 * reference, so the caller's later changes to its elements show through MarkerAngles.
 */
using System;

using melvania.lib.Interfaces;
using melvania.lib.RelPRVClasses;

namespace melvania.lib.RelPRV
{
  /// <summary>   Defines the implementation of the IDeflectionInfo Interface  </summary>
  /// <qual>     A </qual>
  public class DeflectionInfo : IDeflectionInfo
  {
    #region fields
    private DEFLECTIONSYSTEM m_sys;
    private bool m_PanInv;

    private double m_AX;
    private double m_AY;

    /// <summary>
    /// True only when the seven-argument constructor is used. Otherwise SupportStart and SupportEnd
    /// stay at their default of 0 and carry no meaning.
    /// </summary>
    private bool m_EncHaveSupport;
    private Int32 m_SupportStart;
    private Int32 m_SupportEnd;
    private Int32[] m_MarkerAngles;
    #endregion fields

    /// <summary>
    /// Leaves the support fields at their defaults, so EncHaveSupport reads false.
    /// </summary>
    public DeflectionInfo(DEFLECTIONSYSTEM _sys, bool _inv, double ax, double ay, Int32[] MarkerAngles)
    {
      m_MarkerAngles = MarkerAngles;
      m_sys = _sys;
      m_PanInv = _inv;
      m_AX = ax;
      m_AY = ay;
    }

    /// <summary>
    /// The only path that marks the support range as present.
    /// </summary>
    public DeflectionInfo(DEFLECTIONSYSTEM _sys, bool _inv, double ax, double ay, Int32 SupportStart, Int32 SupportEnd, Int32[] MarkerAngles)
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

    public Int32[] MarkerAngles
    {
      get { return m_MarkerAngles; }
    }

    public DEFLECTIONSYSTEM Type
    {
      get { return m_sys; }
    }
    public bool PanInverted
    {
      get { return m_PanInv; }
    }

    public double AX
    {
      get { return m_AX; }
    }
    public double AY
    {
      get { return m_AY; }
    }

    public Int32 SupportEnd
    {
      get { return m_SupportEnd; }
    }

    public Int32 SupportStart
    {
      get { return m_SupportStart; }
    }

    public bool EncHaveSupport
    {
      get { return m_EncHaveSupport; }
    }

  }

}

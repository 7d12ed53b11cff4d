/*
 * Gets calibration marker positions either from a caller-supplied picker or by automatic matching
 * against the base markers. The manual path hands the picker a pad holding only bed "A" and an
 * empty "Mask" bed. It rejects fewer than four points and converts the rest to units. Only the
 * automatic path fills _bref.
 */
using System;
using melvania.processing.markers.io;
using norlania.lib.math.geom;

namespace melvania.processing.markers.align
{
  public class AskCalibrMarkers
  {
    private RSPadCS m_rsp;
    private MarkerAA[] m_base;
    private string[][] m_sets;
    private Func<RSPadCS, int[,]> m_AskMarkers;

    public AskCalibrMarkers(RSPadCS _rsp, MarkerAA[] _base, string[][] _sets, Func<RSPadCS,int[,]> _askMarkers)
    {
      m_rsp = _rsp;
      m_base = _base;
      m_sets = _sets;

      m_AskMarkers = _askMarkers;
    }

    // if autoCalibr, name of the markers file
    public int[,] GetMarkers(bool _autoCalibr, bool _useDist, bool _dbl, out string[] _bref, string _fnmrk = null)
    {
      _bref = null;
      
      int[,] _mrks = null;

      if (!_autoCalibr)
      {
        RSPadM m1 = new RSPadM(m_rsp.RSP.Grid);

        m1.AddBedA("A", m_rsp.RSP.GetBedArray("A"));
        m1.AddBedB("Mask");

        RSPadCS c1 = new RSPadCS(m1, m_rsp.CS, m_rsp.GetPoint);

        _mrks = m_AskMarkers(c1); //c1 RSPadCS/pic.u,v->VD3

        // Fewer than four picked points gives null, and _bref stays null.
        if (_mrks.GetLength(0) < 4) return null;

        _mrks = ScanRect.ConvertPointsToUnits(m_rsp.CS.ScanRectData, _mrks);
      }
      else //look for the probes
      {
        _mrks = AlignRectMarkers.Find3DMarkersByBase(m_base, m_rsp, _dbl, out _bref, _fnmrk);
      }

      return _mrks;
    }
  }
}

/*
 * Aligns a marker correspondence set and writes it as CSV text. Accepted markers come first, with
 * coordinates in both frames, their errors and a comparison with a conjugate marker, followed by
 * average, RMS, minimum and maximum rows; rejected markers with their own summary and markers not
 * found come after. SaveCsvByVD3 returns the accepted-marker statistics, and GetStat runs the same
 * alignment and returns only those statistics as a scaled 7×4 table.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.processing.markers.align;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.markers.io
{
  /// <summary>
  /// Save markers results in text form
  /// </summary>
  public class MFPrintMarkers
  {
    private readonly IRayDeflector Defl;
    public MFPrintMarkers(IRayDeflector defl)
    {
      Defl = defl;
    }
    /// <summary>
    /// Save accepted markers in CSV file
    /// </summary>
    /// <param name="printAng">Print angles in file if true</param>
    public MarkerStat SaveCsvByVD3(MarkersCorrSet mset, bool printAng, bool Realign, bool LimitNorm, TextWriter Log, string _head, string _line)
    {
      // A null accuracy log skips that section, and TextWriter.Null discards the short summary
      // lines.
      return SaveCsvByVD3(mset, printAng, Realign, LimitNorm, Log, _head, _line, null, TextWriter.Null);
    }
    /// <summary>
    /// Save accepted markers in CSV file
    /// </summary>
    /// <param name="printAng">Print angles in file if true</param>
    public MarkerStat SaveCsvByVD3(MarkersCorrSet mset, bool printAng, bool Realign, bool LimitNorm, TextWriter Log, string _head, string _line, TextWriter _accLog, TextWriter _tw1)
    {
      if (Realign)
      {
        // If alignment fails, nothing is written and null is returned. Otherwise Select3Sigma sets
        // which markers are accepted.
        bool ok = MarkersAlign.DoSmartAlign(mset, true, LimitNorm);
        if (!ok) return null;
      }
      else MarkersAlign.Select3Sigma(mset);
      var TransBase = mset.Trans;
      // The origin mapped through the same inverse transform as the Scan@B columns, printed as SX,
      // SY, SZ.
      var ZSBase = TransBase.ApplyInv1(VD3.Zero);
      Log.WriteLine("{0} markers, lim={1:F0} ppm, SX={2:F0}, SY={3:F0}, SZ={4:F0}", mset.NGoodMarkers(), mset.ddmax * 1000000, ZSBase.X, ZSBase.Y, ZSBase.Z);
      _tw1.WriteLine("    {0} markers used in calibration", mset.NGoodMarkers());
      var acc = new MarkerStat(); var rej = new MarkerStat();
      var RejList = new ArrayList();
      Log.WriteLine("# Angles in arcsec!");
      Log.WriteLine("*** Accepted Markers");
      Log.WriteLine("{0}Name,Base X,Base Y,Base Z,Scan@B X,Scan@B Y,Scan@B Z,Base@S X,Base@S Y,Base@S Z,Scan X,Scan Y,Scan Z{1},NormAngle,AvgAmp,Err 3D,Rel 3D,Err 1D,Rel 1D,Ang Err,Hor Err,Vert Err,Qual,ConjStatus,DConj,RConj,HConj,VConj",
        _head, printAng ? ",Pan,Mirror,Dist" : "");
      // Conjugate-pair statistics: rows are DConj, RConj, HConj, VConj; columns are count, sum,
      // sum of squares, min, max. _procstat later turns the sum and square sum into the average
      // and the RMS.
      var n = new double[4, 5];
      foreach (MarkerCorr m in mset.Markers)
      {
        // Any status below ACCEPTED skips the row and is listed under markers not found; any
        // status above ACCEPTED goes to the rejected list.
        if (m.status < MarkerCorr.STATUS.STATUS_ACCEPTED)
        {
          LogWin.Default.Log.WriteLine("Bad marker {0} status: {1}", m.MBase.Name, m.status);
          continue;
        }
        VD3 v1 = TransBase.ApplyInv1(m.MFound.Point3D);
        double pan = m.MFound.PointSph.Y;
        // The sign of the reduced pan is passed to MarkerDiff as its flag.
        pan = norlania.lib.math.MyMath.RFraction(pan, Const.UNITS_PER_CIRCLE);
        MarkerDiff a = new MarkerDiff(m.MFound.Point3D, m.MGiven.Point3D, pan >= 0);
        string outs = _line + m.MBase.Name;
        outs += String.Format(",{0:F0},{1:F0},{2:F0}", m.MBase.Point3D.X, m.MBase.Point3D.Y, m.MBase.Point3D.Z);
        outs += String.Format(",{0:F0},{1:F0},{2:F0}", v1.X, v1.Y, v1.Z);
        outs += String.Format(",{0:F0},{1:F0},{2:F0}", m.MGiven.Point3D.X, m.MGiven.Point3D.Y, m.MGiven.Point3D.Z);
        outs += String.Format(",{0:F0},{1:F0},{2:F0}", m.MFound.Point3D.X, m.MFound.Point3D.Y, m.MFound.Point3D.Z);
        if (printAng)
          outs += String.Format(",{0:F4},{1:F4},{2:F0}", m.MFound.PointSph.X / 745654.0444444445, pan / 745654.0444444445, m.MFound.PointSph.Z);
        double fam = m.MFound.AvgAmp / 65536;
        double normangle = m.MFound.NormAngle;
        // Radians to degrees.
        normangle = 180 * (normangle / Math.PI);
        outs += String.Format(",{0:F3},{1:F0},{2},{3:F4}", normangle, fam, a.ToStringSep(",", ","), m.MFound.qual);
        if (m.status == MarkerCorr.STATUS.STATUS_ACCEPTED)
        {
          var nn = m.MBase.Name; bool NoConj = true;
          // A conjugate is found by adding or removing a "^^" suffix: "M1" looks for "M1^^", and
          // "M1^^" looks for "M1". Only the unsuffixed side feeds n, so each pair is counted once.
          if (nn.EndsWith("^^")) { NoConj = false; nn = nn.Substring(0, nn.Length - 2); } else nn += "^^";
          Boolean qfound = false;
          foreach (MarkerCorr m1 in mset.Markers)
            if (m1.MBase.Name == nn)
            {
              // A matching name with a status below ACCEPTED ends the search with qfound false, so
              // the row gets ",No". A partner above ACCEPTED prints "Far" and is not counted.
              if (m1.status < MarkerCorr.STATUS.STATUS_ACCEPTED) break;
              qfound = true;
              Boolean qconj = m1.status == MarkerCorr.STATUS.STATUS_ACCEPTED;
              string conjs = qconj ? ",Yes," : ",Far,";
              // Here the flag comes from the sign of the partner's rounded pan, not from a reduced
              // one.
              outs += conjs + _MarkerDiff(m.MFound.Point3D, m1.MFound.Point3D, qconj && NoConj ? n : null, norlania.lib.math.MyMath.IRound(m1.MFound.PointSph.Y) >= 0);
              break;
            }
          if (!qfound) outs += ",No";
          Log.WriteLine(outs);
          acc.AddMarkerDiff(ref a);
        }
        else
        {
          rej.AddMarkerDiff(ref a);
          RejList.Add(outs);
        }
      }
      _procstat(n);
      string sline = "";
      // One comma per comma in _head, plus three when the Pan, Mirror and Dist columns are
      // printed, keeps the summary values under their headers.
      foreach (char cc in _head) if (cc == ',') sline += ",";
      if (printAng) sline += ",,,"; // Pan, Mirror, Dist columns
      // Radians to arc seconds, about 206265.
      const double rr = 360 * 3600 / (Math.PI * 2);
      // "Average" fills the Name column. With an empty _head and no angles, the fifteen commas
      // place {0} under Err 3D, and the ",,," leaves Qual and ConjStatus empty before DConj. The
      // relative errors are multiplied by 1e6 for ppm.
      Log.WriteLine("Average{11},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1},,,{7:F0},{8:F0},{9:F1},{10:F1}",
        acc.S_D3D.Avg, acc.S_Rel3D.Avg * 1e6, acc.S_D1D.Avg, acc.S_Rel1D.Avg * 1e6,
        acc.S_DAng.Avg * rr, acc.S_DPan.Avg * rr, acc.S_DMirror.Avg * rr,
        n[0, 1], n[1, 1], n[2, 1], n[3, 1], sline
        );
      Log.WriteLine("Square mean{11},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1},,,{7:F0},{8:F0},{9:F1},{10:F1}",
        acc.S_D3D.SQAvg, acc.S_Rel3D.SQAvg * 1e6, acc.S_D1D.SQAvg, acc.S_Rel1D.SQAvg * 1e6,
        acc.S_DAng.SQAvg * rr, acc.S_DPan.SQAvg * rr, acc.S_DMirror.SQAvg * rr,
        n[0, 2], n[1, 2], n[2, 2], n[3, 2], sline
        );
      Log.WriteLine("Minimum{11},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1},,,{7:F0},{8:F0},{9:F1},{10:F1}",
        acc.S_D3D.Min, acc.S_Rel3D.Min * 1e6, acc.S_D1D.Min, acc.S_Rel1D.Min * 1e6,
        acc.S_DAng.Min * rr, acc.S_DPan.Min * rr, acc.S_DMirror.Min * rr,
        n[0, 3], n[1, 3], n[2, 3], n[3, 3], sline
        );
      Log.WriteLine("Maximum{11},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1},,,{7:F0},{8:F0},{9:F1},{10:F1}",
        acc.S_D3D.Max, acc.S_Rel3D.Max * 1e6, acc.S_D1D.Max, acc.S_Rel1D.Max * 1e6,
        acc.S_DAng.Max * rr, acc.S_DPan.Max * rr, acc.S_DMirror.Max * rr,
        n[0, 4], n[1, 4], n[2, 4], n[3, 4], sline
        );
      if (_accLog != null)
      {
        _accLog.WriteLine(",Err 3D,Rel 3D,Err 1D,Rel 1D,Ang Err,Hor Err,Vert Err");
        _accLog.WriteLine(",microns,ppm,microns,ppm,Arc Sec,Arc Sec,Arc Sec");
        _accLog.WriteLine("Average,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
          acc.S_D3D.Avg, acc.S_Rel3D.Avg * 1e6, acc.S_D1D.Avg, acc.S_Rel1D.Avg * 1e6,
          acc.S_DAng.Avg * rr, acc.S_DPan.Avg * rr, acc.S_DMirror.Avg * rr);
        _accLog.WriteLine("Square mean,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
          acc.S_D3D.SQAvg, acc.S_Rel3D.SQAvg * 1e6, acc.S_D1D.SQAvg, acc.S_Rel1D.SQAvg * 1e6,
          acc.S_DAng.SQAvg * rr, acc.S_DPan.SQAvg * rr, acc.S_DMirror.SQAvg * rr);
        _accLog.WriteLine("Minimum,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
          acc.S_D3D.Min, acc.S_Rel3D.Min * 1e6, acc.S_D1D.Min, acc.S_Rel1D.Min * 1e6,
          acc.S_DAng.Min * rr, acc.S_DPan.Min * rr, acc.S_DMirror.Min * rr);
        _accLog.WriteLine("Maximum,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
          acc.S_D3D.Max, acc.S_Rel3D.Max * 1e6, acc.S_D1D.Max, acc.S_Rel1D.Max * 1e6,
          acc.S_DAng.Max * rr, acc.S_DPan.Max * rr, acc.S_DMirror.Max * rr);
        _accLog.WriteLine("\r\n\r\n,DConj,RConj,HConj,VConj\r\n,microns,microns,Arc Sec,Arc Sec");
        _accLog.WriteLine("Average,{0:F0},{1:F0},{2:F1},{3:F1}", n[0, 1], n[1, 1], n[2, 1], n[3, 1]);
        _accLog.WriteLine("Square mean,{0:F0},{1:F0},{2:F1},{3:F1}", n[0, 2], n[1, 2], n[2, 2], n[3, 2]);
        _accLog.WriteLine("Minimum,{0:F0},{1:F0},{2:F1},{3:F1}", n[0, 3], n[1, 3], n[2, 3], n[3, 3]);
        _accLog.WriteLine("Maximum,{0:F0},{1:F0},{2:F1},{3:F1}", n[0, 4], n[1, 4], n[2, 4], n[3, 4]);
      }
      // The rejected section, with its own statistics from rej, is written only when at least one
      // row was rejected; it has no conjugate columns.
      if (RejList.Count > 0)
      {
        Log.WriteLine("*** Rejected Markers");
        Log.WriteLine("{0}Name,Base X,Base Y,Base Z,Scan@B X,Scan@B Y,Scan@B Z,Base@S X,Base@S Y,Base@S Z,Scan X,Scan Y,Scan Z{1},NormAngle,AvgAmp,Err 3D,Rel 3D,Err 1D,Rel 1D,Ang Err,Hor Err,Vert Err",
          _head, !printAng ? "" : ",Pan,Mirror,Dist");
        foreach (string s in RejList)
          Log.WriteLine(s);
        Log.WriteLine("Average{7},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
          rej.S_D3D.Avg, rej.S_Rel3D.Avg * 1e6, rej.S_D1D.Avg, rej.S_Rel1D.Avg * 1e6,
          rej.S_DAng.Avg * rr, rej.S_DPan.Avg * rr, rej.S_DMirror.Avg * rr, sline
          );
        Log.WriteLine("Square mean{7},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
          rej.S_D3D.SQAvg, rej.S_Rel3D.SQAvg * 1e6, rej.S_D1D.SQAvg, rej.S_Rel1D.SQAvg * 1e6,
          rej.S_DAng.SQAvg * rr, rej.S_DPan.SQAvg * rr, rej.S_DMirror.SQAvg * rr, sline
          );
        Log.WriteLine("Minimum{7},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
          rej.S_D3D.Min, rej.S_Rel3D.Min * 1e6, rej.S_D1D.Min, rej.S_Rel1D.Min * 1e6,
          rej.S_DAng.Min * rr, rej.S_DPan.Min * rr, rej.S_DMirror.Min * rr, sline
          );
        Log.WriteLine("Maximum{7},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
          rej.S_D3D.Max, rej.S_Rel3D.Max * 1e6, rej.S_D1D.Max, rej.S_Rel1D.Max * 1e6,
          rej.S_DAng.Max * rr, rej.S_DPan.Max * rr, rej.S_DMirror.Max * rr, sline
          );
      }
      Log.WriteLine("*** Markers not found");
      foreach (MarkerCorr m in mset.Markers)
        if (m.status < MarkerCorr.STATUS.STATUS_ACCEPTED)
          Log.WriteLine("{0},{1:G}", m.MBase.Name, m.MFound.qual);
      // The RMS of the 3D error of accepted markers.
      LogWin.Default.LogMaint.WriteLine("SDErr={0:F2} mcm", acc.S_D3D.SQAvg);
      _tw1.WriteLine("    SDErr={0:F2} mcm", acc.S_D3D.SQAvg);
      return acc;
    }
    private void _addstat(double[,] Stat, int id, double val)
    {
      // A zero count marks the first sample, which sets both min and max.
      if (Stat[id, 0] == 0) Stat[id, 4] = Stat[id, 3] = val;
      else
      {
        Stat[id, 3] = Math.Min(Stat[id, 3], val);
        Stat[id, 4] = Math.Max(Stat[id, 4], val);
      }
      Stat[id, 0] += 1f; Stat[id, 1] += val; Stat[id, 2] += val * val;
    }
    private void _procstat(double[,] stat)
    {
      for (int i = 0; i < 4; i++)
      {
        // Rows that got no samples stay all zero.
        if (stat[i, 0] != 0)
        {
          stat[i, 1] /= stat[i, 0]; //norm ave
          stat[i, 2] = Math.Sqrt(stat[i, 2] / stat[i, 0]);
        }
      }
    }
    private string _MarkerDiff(VD3 pt, VD3 pt1, double[,] CjStat, Boolean qfront)
    {
      double Dist = Math.Sqrt(pt.Dist2(pt1));
      double d0 = norlania.lib.math.MyMath.pyth(pt.X, pt.Y, pt.Z), d1 = norlania.lib.math.MyMath.pyth(pt1.X, pt1.Y, pt1.Z);
      // dp is the azimuth difference from atan2(x, -y), and dt is the elevation difference from
      // asin(z/range). dt changes sign when qfront is false.
      double dp = Math.Atan2(pt.X, -pt.Y) - Math.Atan2(pt1.X, -pt1.Y), dt = Math.Asin(pt.Z / d0) - Math.Asin(pt1.Z / d1);
      if (!qfront) dt = -dt;
      // Wraps dp into [-π, π]: a raw 1.9π gives Round(0.95) = 1, so dp becomes -0.1π.
      dp -= 2 * Math.PI * Math.Round(dp / 2 / Math.PI);
      const double dp2 = (double)(360 * 3600) / (Math.PI * 2);
      // Statistics are recorded only when a table is passed; the printed line is the same either
      // way.
      if (CjStat != null)
      {
        _addstat(CjStat, 0, Dist);
        _addstat(CjStat, 1, d0 - d1);
        _addstat(CjStat, 2, dp * dp2);
        _addstat(CjStat, 3, dt * dp2);
      }
      return string.Format("{0:F0},{1:F0},{2:F1},{3:F1}", Dist, d0 - d1, dp * dp2, dt * dp2);
    }
    /// <summary>
    /// Returns null if alignment fails. Otherwise rows are Err 3D, Rel 3D (ppm), Err 1D, Rel 1D
    /// (ppm), and the angle, pan and mirror errors in arc seconds; columns are average, RMS, min
    /// and max. Statuses above ACCEPTED are left out.
    /// </summary>
    public double[,] GetStat(MarkersCorrSet mset, bool bRealign, bool LimitNorm)
    {
      if (bRealign)
      {
        bool ok = MarkersAlign.DoSmartAlign(mset, true, LimitNorm);
        if (!ok) return null;
      }
      else MarkersAlign.Select3Sigma(mset);
      var acc = new MarkerStat();
      foreach (MarkerCorr m in mset.Markers)
      {
        if (m.status < MarkerCorr.STATUS.STATUS_ACCEPTED) continue;
        var a = new MarkerDiff(m.MFound.Point3D, m.MGiven.Point3D, norlania.lib.math.MyMath.RFraction(m.MFound.PointSph.Y, Const.UNITS_PER_CIRCLE) >= 0);
        if (m.status == MarkerCorr.STATUS.STATUS_ACCEPTED)
          acc.AddMarkerDiff(ref a);
      }
      var res = new double[7, 4];
      _SetStatRes(res, 0, acc.S_D3D, 1);
      _SetStatRes(res, 1, acc.S_Rel3D, 1e+6);
      _SetStatRes(res, 2, acc.S_D1D, 1);
      _SetStatRes(res, 3, acc.S_Rel1D, 1e+6);
      const double cf = 360.0 * 3600 / (Math.PI * 2);
      _SetStatRes(res, 4, acc.S_DAng, cf);
      _SetStatRes(res, 5, acc.S_DPan, cf);
      _SetStatRes(res, 6, acc.S_DMirror, cf);
      return res;
    }
    private void _SetStatRes(double[,] res, int ind, XStat xStat, double cf)
    {
      res[ind, 0] = xStat.Avg * cf;
      res[ind, 1] = xStat.SQAvg * cf;
      res[ind, 2] = xStat.Min * cf;
      res[ind, 3] = xStat.Max * cf;
    }
  }
}

/*
 * Finds cross-shaped markers in a scan with CrossMarkerSearch, using the same search settings in
 * each entry point, and matches them to known base markers. Find2DMarkersByBase matches angle
 * pairs in two dimensions. Find3DMarkersByBase builds 3D points through GetAvgPoints and matches
 * them with Constellations3D. FindBestAX instead estimates a shift from marker pairs and checks
 * two candidate bands against row amplitudes in bed "A". Scan markers carry their index as a
 * "$"-prefixed name, and later steps parse it back. Because of that, GetAvgPoints,
 * CombineMarkerArray and Find3DMarkersByBase must agree on that naming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using norlania.lib.math;

using melvania.processing.markers.search;
using melvania.processing.markers.io;

using norlania.lib.math.geom;


namespace melvania.processing.markers.align
{
  /// <summary>
  /// All members are static and the class holds no state, so calls can be made in any order.
  /// </summary>
  public class AlignRectMarkers
  {
    #region Find 2D

    /// <summary>
    /// Returns one row per matched pair with the scan marker's unit coordinates, and fills _bref
    /// with the matching base name at the same row. The search asks for twice the base count, but
    /// never fewer than 100.
    /// </summary>
    public static int[,] Find2DMarkersByBase(MarkerAA[] _base, RSPadCS _rsp, out  string[] _bref)
    {
      CrossMarkerSearch m1 = new CrossMarkerSearch(_rsp.RSP);
      MarkerInPic[] found = m1.FindMarkers(
        Math.Max(_base.Length*2, 100),
        7.0,//sigmaMin          
        false,//Do_Remove_multiple
        128, 9.0,
        2.5, 1.2, 1.9,
        0.85, 0.6, //Ratio for filter, Ratio for SamePlane
        0.35,
        100, false);

      // Rows follow the order of found, so the second pair index below addresses this array
      // directly.
      int[,] _ptsap = ConvertPoints(found, _rsp.CS);
      // Holds two rows per base marker (direct and mirrored), so a pair index maps back to its
      // base marker by halving below.
      int[,] _ptbp = ExtractDoubleSphAngles(_base);

      var _corr = Constellations2D.FindCorrespondence(_ptbp, _ptsap);

      LogWin.Default.LogMaint.WriteLine("Corr2D Result: DX={0:F0}, DY={1:F0}, NPairs={2}, Qual={3:F0}", _corr.DX / 207.1261234567901, _corr.DY / 207.1261234567901, _corr.NPairs, _corr.Qual);

      int bb = _base.Length;
      int nn = _corr.NPairs;

      _bref = new string[nn];
      int[,] _ptap = new int[nn, 2];

      for (int ii = 0; ii < nn; ii++)
      {
        // The first pair index is a row of _ptbp. For example, row 7 is the mirrored row of base
        // marker 3, and 7 / 2 gives 3.
        _bref[ii] = _base[_corr.Pairs[ii, 0] / 2].Name;

        int jj = _corr.Pairs[ii, 1];
        _ptap[ii, 0] = _ptsap[jj, 0];
        _ptap[ii, 1] = _ptsap[jj, 1];
      }

      return _ptap;
    }

    #endregion

    #region Find Best AX

    /// <summary>
    /// Estimates a shift from the detected markers and returns its quality and marker bounds. When
    /// several band rows are equally spread, the first band is kept.
    /// </summary>
    public static FindBestAXResult FindBestAX(RSPadCS _rsp, int _nmarkers)
    {
      CrossMarkerSearch m1 = new CrossMarkerSearch(_rsp.RSP);
      MarkerInPic[] found = m1.FindMarkers(
          Math.Max(_nmarkers, 100),
          7.0,//sigmaMin          
          false,//Do_Remove_multiple
          128, 9.0,
          2.5, 1.2, 1.9,
          0.85, 0.6, //Ratio for filter, Ratio for SamePlane
          0.35,
          100, false);

      int[,] _pts = ConvertPoints(found, _rsp.CS);
      int _nm = found.Length;
      // Two slots for each unordered pair. For example, 5 markers give 10 pairs and 20 slots.
      double[] _sphAngles = new double[_nm * (_nm - 1)];
      int nph = 0;

      int _delta = 4000000;
      int _du = MyMath.IRound(134217728.0);

      for (int ii = 1; ii < _nm; ii++)
        for (int jj = 0; jj < ii; jj++)
        {
          // Only pairs whose first coordinates differ by about _du, within _delta, contribute. The
          // sum of their second coordinates is then used.
          int _delt = Const.ExpandAngleSign(_pts[ii, 0] - _pts[jj, 0] - _du);
          if (MyMath.IAbs(_delt) < _delta)
          {
            _delt = Const.ExpandAngleSign(_pts[ii, 1] + _pts[jj, 1]);

            {
              // Half the sum is the midpoint of the two second coordinates. It is stored both as
              // is and offset by _du, both under the same bit mask.
              _delt /= 2;
              _sphAngles[nph++] = _delt & 268435455;
              _sphAngles[nph++] = (_delt + _du) & 268435455;
            }
          }
        }

      // Sets the averaging width to the smaller of half the marker count and the square root of
      // the stored count. For example, 10 markers and 36 values give min(5, 6) = 5.
      int _avpt = Math.Min(_nm / 2, (int)Math.Sqrt(nph));
      double _dx, _dy;
      AlignMarkersForMaint.GetDShift(_sphAngles, nph, _avpt, out _dx, out _dy);
      // _du is the same half-turn offset used for the mirrored base rows, so the second candidate
      // lies half a turn from the first.
      double _dx2 = _dx + _du;
      
      double _delta2 = 26097891.555555556;

      double _s1, _s2;
      double sd1, sd2;
      double[] st1 = GetHorAvgAmp(_rsp, _dx - _delta2, _dx + _delta2, out _s1, out sd1);
      double[] st2 = GetHorAvgAmp(_rsp, _dx2 - _delta2, _dx2 + _delta2, out _s2, out sd2);
      // The band whose rows vary less wins, and its step and row profile then feed the marker
      // bounds.
      if (sd2 < sd1) { _dx = _dx2; _s1 = _s2; sd1 = sd2; st1 = st2; }

      FindBestAXResult rr = new FindBestAXResult();

      rr.Qual = sd1;
      // The shift is reduced to one circle, rounded and then negated.
      rr.dAX = -MyMath.IRound(MyMath.RFraction(_dx, Const.UNITS_PER_CIRCLE));

      int _mar0, _mar1;
      GetMarkerBounds(st1, out _mar0, out _mar1);

      // Band indices become offsets from the band centre _dx, because the band starts _delta2
      // below it.
      rr.RMarker1 = (int)(_s1 * _mar0 - _delta2);
      rr.RMarker2 = (int)(_s1 * _mar1 - _delta2);

      //convert shifts -> angles, distances

      double _ang = 0.004827976226806641;

      LogWin.Default.LogMaint.WriteLine(@"Width={0:F0} arcsec, Qual={1} un, dAX={2:F0}, Mrk1={3:F0}, Mrk2={4:F0}", 
        _dy * _ang, rr.Qual, rr.dAX * _ang, rr.RMarker1 * _ang, rr.RMarker2 * _ang);

      return rr;
    }

    /// <summary>
    /// Takes the largest non-zero entry as a peak and the midpoint of the non-zero minimum and
    /// maximum as a threshold. It walks outward while entries are zero or above that threshold,
    /// then trims both ends. Zero entries count as inside the run.
    /// </summary>
    static void GetMarkerBounds(double[] stat, out int mar0, out int mar1)
    {
      int nstat = stat.Length;
      double m1 = double.MaxValue, m2 = double.MinValue;
      int i0 = 0;

      for (int ii = 0; ii < nstat; ii++)
        if (stat[ii] != 0)
        {
          m1 = Math.Min(m1, stat[ii]);
          if (stat[ii] > m2) { m2 = stat[ii]; i0 = ii; }
        }

      double _th = 0.5 * (m1 + m2);

      // Each walk stops on the first entry at or below the threshold, or just past the array end,
      // so both bounds first lie outside the run.
      mar0 = mar1 = i0;
      while (mar0 >= 0 && (stat[mar0] == 0 || stat[mar0] > _th)) mar0--;
      while (mar1 < nstat && (stat[mar1] == 0 || stat[mar1] > _th)) mar1++;

      // Trims a third of the span plus one from each side. For example, bounds 2 and 11 give (9 /
      // 3) + 1 = 4, leaving 6 and 7.
      int _del = (mar1 - mar0) / 3 + 1;
      mar0 += _del; mar1 -= _del;
    }

    /// <summary>
    /// Walks scan rows from y0 to y1 and returns each row's mean of bed "A" over the row's x range.
    /// stp is the y range per returned row, and sderr is the root of the mean per-row variance.
    /// </summary>
    static double[] GetHorAvgAmp(RSPadCS _rsp, double y0, double y1, out double stp, out double sderr)
    {
      var CS = _rsp.CS;
      // Both ends are reduced to one circle before being turned into row indices.
      y0 = MyMath.RFraction(y0, Const.UNITS_PER_CIRCLE);
      y1 = MyMath.RFraction(y1, Const.UNITS_PER_CIRCLE);

      int[] rectDat=ScanRect.GetRectPixels(CS.ScanRectData);

      bool bUpper;

      int item = ScanRect.YtoJUnits(CS.ScanRectData, MyMath.IRound(y0), out bUpper);

      bool endUp;
      int endItm = ScanRect.YtoJUnits(CS.ScanRectData, MyMath.IRound(y1), out endUp);

      List<double> dRet = new List<double>();

      MemS _A = (MemS)_rsp.RSP.GetBedArray("A");

      double sderr2 = 0;

      while (true)
      {
        int x0 = rectDat[0], x1 = rectDat[1];
        // Rows in the upper half use x range rectDat[0..1], and rows in the lower half use
        // rectDat[2..3].
        if (!bUpper) { x0 = rectDat[2]; x1 = rectDat[3]; }

        double s1 = 0, s2 = 0;
        for (int ix = x0; ix < x1; ix++)
          s1 += _A[ix, item];

        s1 /= (x1 - x0);

        for (int ix = x0; ix < x1; ix++)
          s2 += MyMath.sqr(_A[ix, item] - s1);

        sderr2 += s2 / (x1 - x0);

        dRet.Add(s1);

        // The walk ends only when both the half flag and the row index match the end position.
        if (bUpper == endUp && item == endItm) break;

        if (bUpper)
        {
          // At rectDat[5] the index steps back to the last upper row and the walk switches to the
          // lower half. That row is then read again with the lower x range, and the following
          // lower rows go downward.
          if (++item >= rectDat[5])
          {
            item--;
            bUpper = false;
          }
        }
        else
          item--;
      }

      stp = (y1 - y0) / dRet.Count;

      sderr = Math.Sqrt(sderr2/dRet.Count);
            
      return dRet.ToArray();
    }

    #endregion

    #region Double Angles and Point conversion

    /// <summary>
    /// Each base marker gives two rows: its scaled spherical angles, and a mirrored copy shifted by
    /// half a turn with the second angle negated.
    /// </summary>
    private static int[,] ExtractDoubleSphAngles(MarkerAA[] _base)
    {
      int lgth = _base.Length;
      int[,] sa = new int[lgth * 2, 2];

      for (int ii = 0; ii < lgth; ii++)
      {
        var p = _base[ii].Point3D;

        double _th, _ph, _rr;
        MyMath.ToSphere(p.X, p.Y, p.Z, out _rr, out _ph, out _th);

        // The first column comes from _ph scaled by UNITS_PER_RADIAN. The second comes from _th as
        // a fraction of a circle plus a quarter turn, in circle units.
        int th = (int)(_ph * Const.UNITS_PER_RADIAN);
        int ph = (int)((_th / Const.RADIANS_PER_CIRCLE + 0.25) * Const.UNITS_PER_CIRCLE);//ph= - 2*pi/4,

        sa[2 * ii, 0] = th;
        sa[2 * ii, 1] = ph;

        // Adding 134217728 shifts the first angle by half a turn.
        sa[2 * ii + 1, 0] = th + 134217728;
        sa[2 * ii + 1, 1] = -ph;
      }

      return sa;
    }

    /// <summary>
    /// Gives the unit coordinates of each marker, in the same order as _mrks.
    /// </summary>
    private static int[,] ConvertPoints(MarkerInPic[] _mrks, ScanRect _CS)
    {
      int l = _mrks.Length;
      int[,] rc = new int[l, 2];

      for (int ii = 0; ii < l; ii++)
      {
        int i1, i2;
        ScanRect.GetUVUnit(_CS.ScanRectData, _mrks[ii].ix, _mrks[ii].iy, out i1, out i2);
        rc[ii, 0] = i1; rc[ii, 1] = i2;
      }

      return rc;
    }

    /// <summary>
    /// Third column is the marker's rad, which GetAvgPoints scales into p1.
    /// </summary>
    private static int[,] ExtractXY(MarkerInPic[] _mrks)
    {
      int l = _mrks.Length;
      int[,] rc = new int[l, 3];

      for (int ii = 0; ii < l; ii++)
      {
        rc[ii, 0] = _mrks[ii].ix;
        rc[ii, 1] = _mrks[ii].iy;
        rc[ii, 2] = _mrks[ii].rad;
      }

      return rc;
    }

    /// <summary>
    /// Builds one MarkerAA per row, named "$1", "$2" and so on in row order. Distance is _dcorr
    /// alone when _useAngle is set. Otherwise AveDist around the pixel is added, and a result of
    /// zero or below gets _WL added. p1 is rad times distance times _scale.
    /// </summary>
    public static MarkerAA[] GetAvgPoints(int[,] _mrks, RSPadCS _rsp, double _dcorr, double _WL, bool _useAngle)
    {
      int nm = _mrks.GetLength(0);
      MemS _A = (MemS)_rsp.RSP.GetBedArray("A");
      MemI _D = (MemI)_rsp.RSP.GetBedArray("D");
      double _scale = _rsp.CS.GridRect.DX / Const.UNITS_PER_RADIAN;

      LogWin.Default.Log.WriteLine("Found Markers:");

      MarkerAA[] rc = new MarkerAA[nm];

      for (int ii = 0; ii < nm; ii++)
      {
        int xx = _mrks[ii, 0];
        int yy = _mrks[ii, 1];

        double _dist = _dcorr;
        if (!_useAngle)
        {
          _dist += AveDist(_A, _D, xx, yy, (int)_WL);
          if (_dist <= 0) _dist += _WL;
        }

        VD3 p = _rsp.GetPoint(xx, yy, _dist);

        rc[ii] = new MarkerAA("$" + (ii + 1), p.X, p.Y, p.Z, MarkerType.Rectangular);
        rc[ii].p1 = _mrks[ii, 2] * _dist * _scale;
        rc[ii].px = xx;
        rc[ii].py = yy;

        int u, v;
        ScanRect.GetUVUnit(_rsp.CS.ScanRectData, xx, yy, out u, out v);
        rc[ii].VPointSph = new VPoint(u, v, _dist);

        LogWin.Default.Log.WriteLine("{0:F0} {1:F0} {2:F0}", p.X, p.Y, p.Z);
      }

      return rc;
    }
    #endregion

    #region plate markers
    /// <summary>
    /// Turns detected markers into 3D points with no distance correction and angle-free distances.
    /// It then keeps only midpoints of markers lying within 10000 of another, and drops markers
    /// with no near neighbour.
    /// </summary>
    public static MarkerAA[] GetMarkerPairs(RSPadCS _rsp, int _nmarkers)
    {
      CrossMarkerSearch m1 = new CrossMarkerSearch(_rsp.RSP);
      MarkerInPic[] found = m1.FindMarkers(
        _nmarkers,
        7.0,//sigmaMin          
        false,//Do_Remove_multiple
        128, 9.0,
        2.5, 1.2, 1.9,
        0.85, 0.6, //Ratio for filter, Ratio for SamePlane
        0.35,
        100, false);

      int[,] _xy = ExtractXY(found);

      MarkerAA[] _mrk = GetAvgPoints(_xy, _rsp, 0, 4294967296.0, false);

      return UnifyMarkers(_mrk, 10000, false);
    }

    /// <summary>
    /// Returns unit coordinates of the matched scan markers, with base names in _bref at the same
    /// rows. Returns null, with _bref null, when no matching produced pairs. When _fnmrk is given,
    /// the matched scan markers are saved under their base names.
    /// </summary>
    public static int[,] Find3DMarkersByBase(MarkerAA[] _mbase,
      RSPadCS _rsp, bool _dbl, out string[] _bref, string _fnmrk = null)
    {
      // Base markers with "P" in their name are preferred; without any, all Rectangular markers are
      // used.
      var _allmrks = _mbase.Where(x => { return x.Name.IndexOf("P") >= 0; });

      MarkerAA[] mbase = null;
      if (_allmrks != null && _allmrks.Count() > 0)
        mbase = _allmrks.ToArray();
      else
        mbase = _mbase.Where(x => { return x.Type == MarkerType.Rectangular; }).ToArray();

      if (HWDebugging.Verbose)
      {
        LogWin.Default.LogMaint.WriteLine("Input base markers:", _mbase);
        foreach (MarkerAA m in _mbase)
          LogWin.Default.LogMaint.WriteLine(m.ToString());
      }

      CrossMarkerSearch m1 = new CrossMarkerSearch(_rsp.RSP);
      MarkerInPic[] found = m1.FindMarkers(
          700,
        7.0,//sigmaMin          
        false,//Do_Remove_multiple
        128, 9.0,
        2.5, 1.2, 1.9,
        0.85, 0.6, //Ratio for filter, Ratio for SamePlane
        0.35,
        100, false);

      LogWin.Default.LogMaint.WriteLine(@"Used {0} base markers", mbase.Count());

      int[,] xy = ExtractXY(found);

      // Angle and position matching are both tried. Position matching wins ties, so with 5 pairs
      // each, the UsePosition result is kept.
      MarkerAA[,] m2 = FindMCorr(mbase, _rsp, xy, true, _dbl);
      MarkerAA[,] m3 = FindMCorr(mbase, _rsp, xy, false, _dbl);

      MarkerAA[,] rr;

      int nm2 = (m2 == null) ? 0 : m2.GetLength(0);
      int nm3 = (m3 == null) ? 0 : m3.GetLength(0);

      if (nm2 > nm3)
          { LogWin.Default.LogMaint.WriteLine("Selected UseAngle, {0} markers", nm2); rr = m2; }
      else
          { LogWin.Default.LogMaint.WriteLine("Selected UsePosition, {0} markers", nm3); rr = m3; }

      _bref = null;
      if (rr == null) return null;
      for(int ii=0; ii<rr.GetLength(0); ii++)
        LogWin.Default.LogMaint.WriteLine("Pair {0} - {1}", rr[ii,0].Name, rr[ii,1].Name);

      int lgp = rr.GetLength(0);
      int[,] _ptap = new int[lgp, 2];
      _bref = new string[lgp];

      for (int ii = 0; ii < lgp; ii++)
      {
        _bref[ii] = rr[ii, 0].Name;

        // Matched scan markers are named "$" plus an index into xy, one-based outside double mode;
        // the digits after the sign give that index.
        int jj = int.Parse(rr[ii, 1].Name.Substring(1)) - (_dbl ? 0 : 1);

        int xx = xy[jj, 0];
        int yy = xy[jj, 1];

        int i1, i2;
        ScanRect.GetUVUnit(_rsp.CS.ScanRectData, xx, yy, out i1, out i2);
        _ptap[ii, 0] = i1; _ptap[ii, 1] = i2;
      }

      if (_fnmrk != null) //save also observed?
      {
        List<MarkerAA> ll=new List<MarkerAA>();

        for (int ii = 0; ii < lgp; ii++)
        {
          // The scan marker object is renamed in place, and its spherical point becomes (u, v, 3D
          // length).
          MarkerAA _mrk = rr[ii, 1]; //the probe

          _mrk.Name = rr[ii, 0].Name;
          VD3 p = new VD3(_ptap[ii, 0], _ptap[ii, 1], _mrk.Point3D.Length());
          _mrk.PointSph = p;

          // When a base name is already in the list, "^^" is appended to the new entry's name.
          if (ll.Where(x => { return x.Name == _mrk.Name; }).Count()> 0)
            _mrk.Name += "^^";

          ll.Add(_mrk);
        }

        MarkerIO.Save(ll, _fnmrk, 0, null);
      }
      return _ptap;
    }

    /// <summary>
    /// In double mode, markers with negative v are matched separately from the rest. Each half goes
    /// through a non-double call, and the two results are merged by CombineMarkerArray.
    /// </summary>
    private static MarkerAA[,] FindMCorr(MarkerAA[] _mbase, RSPadCS _rsp, int[,] xy, bool _useAngle, bool _dbl)
    {
      if (_dbl)
      {
        List<int> ind1, ind2;
        SplitXY(xy, _rsp.CS, out ind1, out ind2);
        MarkerAA[,] m1=FindMCorr(_mbase, _rsp, SubArray(xy, ind1), _useAngle, false);
        MarkerAA[,] m2=FindMCorr(_mbase, _rsp, SubArray(xy, ind2), _useAngle, false);
        return(CombineMarkerArray(m1, ind1, m2, ind2));
      }

      LogWin.Default.Log.WriteLine("Try UseAngle={0}", _useAngle);

      // Angle mode passes 10000000 as the distance correction with tolerance 0.01. Position mode
      // passes no correction and a tolerance of 0.01 × 10000000 = 100000.
      double minDistSq0 = 10000000.0;
      double qTol0 = 0.01;
      if(!_useAngle)
      {
        qTol0 *= minDistSq0;
        minDistSq0 = 0;
      }

      // In angle mode AveDist is skipped, so every point gets distance 10000000.
      MarkerAA[] found = GetAvgPoints(xy, _rsp, minDistSq0, 4294967296.0, _useAngle);

      LogWin.Default.LogMaint.WriteLine("Found: {0} markers", found.Length);

      Constell3DReport _rep;

      MarkerAA[,] mPairs = Constellations3D.FindCorrespondence(_mbase, found, qTol0, _useAngle, false, false, out _rep);

      if(_rep!=null) _rep.Print(LogWin.Default.LogMaint); 
      else
        LogWin.Default.LogMaint.WriteLine("No Correspondence found");

      return mPairs;
    }

    /// <summary>
    /// A half with two pairs or fewer, or none, contributes nothing. Scan names, one-based within a
    /// half, are rewritten to "$" plus the zero-based index in the full list. For example, "$3"
    /// with ind2 = [1, 4, 6] becomes "$6".
    /// </summary>
    private static MarkerAA[,] CombineMarkerArray(MarkerAA[,] m1, List<int> ind1, 
      MarkerAA[,] m2, List<int> ind2)
    {
      int nm1 = (m1 == null) ? 0 : m1.GetLength(0);
      int nm2 = (m2 == null) ? 0 : m2.GetLength(0);

      //two pairs or fewer are dropped
      if (nm1 <= 2) nm1 = 0;
      if (nm2 <= 2) nm2 = 0;

      MarkerAA[,] rs = new MarkerAA[nm1 + nm2, 2];

      for (int ii = 0; ii < nm1; ii++)
      {
        int indo = int.Parse(m1[ii, 1].Name.Substring(1))-1;
        m1[ii, 1].Name = "$" + ind1[indo];
        rs[ii, 0] = m1[ii, 0];
        rs[ii, 1] = m1[ii, 1];
      }

      for (int ii = 0; ii < nm2; ii++)
      {
        int indo = int.Parse(m2[ii, 1].Name.Substring(1))-1;
        m2[ii, 1].Name = "$" + ind2[indo];
        rs[ii+nm1, 0] = m2[ii, 0];
        rs[ii+nm1, 1] = m2[ii, 1];
      }

      return rs;
    }

    /// <summary>
    /// Copies all three columns of the listed rows, in list order.
    /// </summary>
    private static int[,] SubArray(int[,] xy, List<int> ind1)
    {
      int nx = ind1.Count;
      var xo = new int[nx, 3];

      for (int ii = 0; ii < nx; ii++)
      {
        int ind = ind1[ii];
        xo[ii, 0] = xy[ind, 0];
        xo[ii, 1] = xy[ind, 1];
        xo[ii, 2] = xy[ind, 2];
      }

      return xo;
    }

    /// <summary>
    /// Negative v goes to ind2 and all other markers go to ind1. Both lists keep ascending order.
    /// </summary>
    private static void SplitXY(int[,] xy, ScanRect CS, out List<int> ind1, out List<int> ind2)
    {
      ind1 = new List<int>();
      ind2 = new List<int>();

      int ng = xy.GetLength(0);

      for (int ii = 0; ii < ng; ii++)
      {
        int u, v;
        ScanRect.GetUVUnit(CS.ScanRectData, xy[ii, 0], xy[ii, 1], out u, out v);
        if(v<0) ind2.Add(ii); else ind1.Add(ii);
      }
    }

    /// <summary>
    /// Copies the first two entries of each array into a row.
    /// </summary>
    private static int[,] List2Arr(List<int[]> l1)
    {
      int nl = l1.Count;
      int[,] ra = new int[nl, 2];

      for (int ii = 0; ii < nl; ii++)
      {
        ra[ii, 0] = l1[ii][0];
        ra[ii, 1] = l1[ii][1];
      }

      return ra;
    }

    /// <summary>
    /// returns the midpoints of markers lying close to one another
    /// (and, if requested, the markers without a close neighbour)
    /// </summary>
    /// <param name="found">markers found</param>
    /// <param name="lim">maximal separation of a pair</param>
    public static MarkerAA[] UnifyMarkers(MarkerAA[] found, int lim, bool _saveSingle)
    {
      // Each marker is paired with the first other marker closer than lim, comparing squared
      // distances. The midpoint is added only from the lower-index side and takes that marker's
      // name. For example, with markers 0 and 1 close, only ii = 0 adds it.
      int limsq = lim * lim;

      List<MarkerAA> lm = new List<MarkerAA>();

      for (int ii = 0; ii < found.Length; ii++)
      {
        int idm = -1;

        for (int jj = 0; jj < found.Length; jj++)
          if (jj != ii && found[ii].SQDist3D(found[jj]) < limsq)
          {
            idm = jj; break;
          }

        if (_saveSingle && idm < 0) lm.Add(found[ii]);

        if (idm > ii)
        {
          VD3 vv1 = found[ii].Point3D;
          VD3 vv2 = found[idm].Point3D;

          lm.Add(new MarkerAA(found[ii].Name,
            0.5 * (vv1.X + vv2.X), 0.5 * (vv1.Y + vv2.Y), 0.5 * (vv1.Z + vv2.Z),
            MarkerType.Rectangular));
        }
      }

      return lm.ToArray();
    }

    /// <summary>
    /// Looks at a 9×9 window clipped to the array and uses the midpoint of the lowest and highest A
    /// as a threshold. It averages D over pixels at or above that threshold. With wl non-zero, each
    /// value after the first goes through RFraction with the running average and wl. The result is
    /// truncated to int.
    /// </summary>
    public static int AveDist(MemS Am, MemI Dis, int x, int y, int wl)
    {
      int nx = Am.NX;
      int ny = Am.NY;
      int amin = int.MaxValue, amax = int.MinValue;

      for (int ix = x - 4; ix <= x + 4; ix++)
        if (ix >= 0 && ix < nx)
          for (int iy = y - 4; iy <= y + 4; iy++)
            if (iy >= 0 && iy < ny)
            {
              int _a = Am[ix, iy];
              amin = Math.Min(amin, _a);
              amax = Math.Max(amax, _a);
            }

      AveragerDbl avg = new AveragerDbl();
      int _th = (amin + amax) / 2;

      for (int ix = x - 4; ix <= x + 4; ix++)
        if (ix >= 0 && ix < nx)
          for (int iy = y - 4; iy <= y + 4; iy++)
            if (iy >= 0 && iy < ny)
            {
              int _a = Am[ix, iy];
              if (_a >= _th)
              {
                double _d = Dis[ix, iy];
                if (avg.NPts != 0 && wl != 0)
                  _d = MyMath.RFraction(_d, avg.Average, (double)wl);
                avg.Add(_d);
              }
            }

      return (int)avg.Average;
    }

    #endregion
  }
}

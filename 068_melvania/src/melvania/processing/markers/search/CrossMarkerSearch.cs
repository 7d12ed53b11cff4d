/*
 * Searches an integer amplitude grid for cross-shaped targets, skipping zero pixels. Each pixel is
 * scored by how closely the surrounding pattern matches its own point reflection through the
 * centre and its own samples at half radius. FastFindMarkers does this at one radius. FindMarkers
 * repeats it at growing scales and also locates the two edge orientations from an angle histogram
 * built on the m_atan2 table, which InitATan2 refills on each call. Both merge nearby candidates,
 * keeping the lower cval, and return the best by ascending cval. GenMrkLayers copies the source
 * layers into a new pad, draws circles and orientation lines for given markers into a bit layer,
 * and can save that overlay as a PNG through SaveBmp.
 */
using System;
using System.Collections.Generic;

using norlania.lib.math;
using norlania.lib.math.geom;

using melvania.lib.Gen;

namespace melvania.processing.markers.search {
  public class CrossMarkerSearch {
    /// <summary>
    /// Orientation bins per half turn: with 128 each bin is about 1.41 degrees, and m_atan2 values
    /// and the da/db of found markers use these units.
    /// </summary>
    internal const int LMDIR = 128;
    private const int LMDIR_SHIFT = 25;
    private const int DIR_LIMIT = 128;
    /// <summary>
    /// Multiplier on R² for merging candidates, giving 49*9=441 for R=7.
    /// </summary>
    private const double DIST_LIMIT_CF = 9;
    private const double QUAL_LIMIT_1 = 2.5;
    private const double QUAL_LIMIT_2 = 1.2;
    private const int MAX_SCALE = 100;
    private const bool TEST_4 = false;
    private const double QUAL_LIMIT_2_4 = (double)1.5F;
    private const double QUAL_LIMIT_3 = 0.85;
    private const double QUAL_LIMIT_4 = 0.6;
    private const double QUAL_LIMIT_5 = 0.35;

    /// <summary>
    /// Null when built from a bare MemS, in which case GenMrkLayers returns null.
    /// </summary>
    private RSPadM m_RSP;
    private MemS m_Amp;

    private int m_NX;
    private int m_NY;

    /// <summary>
    /// Optional per-pixel score layer that the searches fill only while it is non-null;
    /// GenMrkLayers assigns it and clears it before returning.
    /// </summary>
    private MemF m_R;
    private int m_ir;
    /// <summary>
    /// Orientation bin for each offset within ±m_dtan of a centre, indexed [ax+m_dtan, ay+m_dtan].
    /// </summary>
    private int[,] m_atan2;
    private int m_dtan;

    public CrossMarkerSearch(RSPadM _rsp) {
      m_RSP = _rsp;
      m_NX = _rsp.Grid.NX;
      m_NY = _rsp.Grid.NY;
      // The "A" bed array is used as the amplitude grid; the cast throws if that layer is not a
      // MemS.
      m_Amp = (MemS)_rsp.GetBedArray("A");
    }

    public CrossMarkerSearch(MemS _amp) {
      m_RSP = null;
      m_NX = _amp.NX;
      m_NY = _amp.NY;
      m_Amp = _amp;
    }

    /// <summary>
    /// Default combined-score limit, the same value both searches take for _quallimit_2_4.
    /// </summary>
    public static double qualLimit {
      get { return (QUAL_LIMIT_2_4); }
    }

    public MarkerInPic[] FastFindMarkers(int _maxNMarkers, 
                                          double _R = 7, 
                                          double _distlimit = DIST_LIMIT_CF, 
                                          double _quallimit_1 = QUAL_LIMIT_1, 
                                          double _quallimit_2 = QUAL_LIMIT_2, 
                                          double _quallimit_2_4 = QUAL_LIMIT_2_4, 
                                          double _quallimit_3 = QUAL_LIMIT_3, 
                                          double _quallimit_4 = QUAL_LIMIT_4) {
      double _R2 = _R * _R * _distlimit;
      // ltdtab holds 8·irr offsets approximating a circle of radius R as four quarter arcs rotated
      // by 90 degrees; for R=7, irr=5 and the first arc runs from (-5,5) through (0,7) to (4,6).
      int irr = (int)Math.Round(_R * Math.Sqrt(0.5));
      int[,] ltdtab = new int[8 * irr, 2];
      int d;
      for (d = -irr; d < irr; d++) {
        double ld = Math.Sqrt(_R * _R - d * d);
        int id = (int)Math.Round(ld);
        ltdtab[d + irr, 0] = d; ltdtab[d + irr, 1] = id;
        ltdtab[d + 3 * irr, 0] = id; ltdtab[d + 3 * irr, 1] = -d;
        ltdtab[d + 5 * irr, 0] = -d; ltdtab[d + 5 * irr, 1] = -id;
        ltdtab[d + 7 * irr, 0] = -id; ltdtab[d + 7 * irr, 1] = d;
      }
      List<MarkerInPic> res1 = new List<MarkerInPic>();
      int nres1 = 0;
      m_ir = (int)Math.Round(_R);
      // The disc test ax²+ay² ≤ ir(ir+1) is slightly wider than ir², 56 instead of 49 for ir=7, so
      // pixels at the rounded rim are kept.
      int R2_2 = m_ir * (m_ir + 1);
      _mstat mst = new _mstat();
      for (int ix = m_ir; ix < m_NX - m_ir; ix++) {
        for (int iy = m_ir; iy < m_NY - m_ir; iy++) {
          if (m_Amp[ix, iy] == 0) {
            if (m_R != null) m_R[ix, iy] = 0;
            continue;
          }
          if (ix - m_ir < 0 || ix + m_ir >= m_NX || iy - m_ir < 0 || iy + m_ir >= m_NY) {
            break;
          }
          int vlim = 0;
          mst.Init();
          // First test: each ring sample is compared with its point reflection and with the sample
          // at half radius, which a cross whose arms pass through the centre keeps small. vlim
          // records the brightest ring or half-ring value.
          for (d = 0; d < 8 * irr; d++) {
            int x, y;
            x = ltdtab[d, 0]; y = ltdtab[d, 1];
            int vl = m_Amp[ix + x, iy + y];
            int vs = m_Amp[ix + x / 2, iy + y / 2];
            vlim = Math.Max(vlim, Math.Max(vl, vs));
            mst.Add(vl, m_Amp[ix - x, iy - y], vs);
          }
          // vlim gets 1/8 headroom (800 becomes 900) and caps which disc pixels count, so brighter
          // outliers are left out.
          vlim += vlim / 8;
          double qual1 = mst.Get1();
          if (qual1 > _quallimit_1) // not sharp
            continue;
          mst.Init();
          for (int ax = -m_ir; ax <= m_ir; ax++) {
            for (int ay = -m_ir; ay <= m_ir; ay++) {
              int RR;
              RR = ax * ax + ay * ay;
              if (RR <= R2_2) {
                double fl = m_Amp[ix + ax, iy + ay];
                double fs = m_Amp[ix - ax, iy - ay];
                double fs2 = m_Amp[ix + ax/2, iy + ay/2];
                // When the half-radius pixel exceeds vlim only the symmetry term is added, so its
                // scale difference is not counted.
                if (fl <= vlim && fs <= vlim) if (fs2 <= vlim) mst.Add(fl, fs, fs2); else mst.Add1(fl, fs);
              }
            }
          }
          double qual2 = mst.Get1();
          // Stored strength is 1000/qual2, or 1,000,000 when qual1 is near zero.
          if (m_R != null) m_R[ix, iy] = (float)(qual1 < 0.001 ? 1000000 : 1000 / qual2);
          if (qual2 > _quallimit_2) // not circle
            continue;
          // Disc mean of the accepted pixels splits the disc into bright and dark sets; GetAvg
          // yields 10000 when none were accepted.
          double avg = mst.GetAvg();
          double snr1 = 0, snr2 = 0;
          double s1_1 = 0, s2_1 = 0;
          int n1 = 0, n2 = 0;
          for (int ax = -m_ir; ax <= m_ir; ax++) {
            for (int ay = -m_ir; ay <= m_ir; ay++) {
              if (ax != 0 || ay != 0) {
                int RR = ax * ax + ay * ay;
                if (RR <= R2_2) {
                  double val = m_Amp[ix + ax, iy + ay];
                  if (val <= vlim) {
                    double dv = val - avg;
                    if (dv >= 0) {
                      snr1 += dv; s2_1 += dv * dv; n1++;
                    }
                    else {
                      snr2 += dv; s1_1 += dv * dv; n2++;
                    }
                  }
                }
              }
            }
          }
          // Both sets must be non-empty so the means below are not 0/0.
          if (n1 == 0 || n2 == 0) continue;
          snr1 /= n1;
          // s2_1 ends as the standard deviation of the bright set and s1_1 as that of the dark
          // set; Math.Max keeps a rounding-negative variance at zero.
          s2_1 = Math.Sqrt(Math.Max(0, s2_1 / n1 - snr1 * snr1));
          snr2 /= n2;
          s1_1 = Math.Sqrt(Math.Max(0, s1_1 / n2 - snr2 * snr2));
          // lfon1 is dark mean over bright mean, lower meaning stronger contrast; lfatan is the
          // summed spreads over the gap between the means. Example: lfatan 0.3 and qual2 0.6 give
          // qual4 = 0.3/0.6 + 0.6/1.2 = 1.0, under the default 1.5.
          double lfon1 = (snr2 + avg) / (snr1 + avg);
          double lfatan = (s1_1 + s2_1) / (snr1 - snr2);
          double qual4 = lfatan / _quallimit_4 + qual2 / _quallimit_2;
          if (lfon1 < _quallimit_3 && qual4 < _quallimit_2_4) {
            MarkerInPic mip = new MarkerInPic() {
              ix = ix, iy = iy, da = 0, db = 0, 
              val = qual4, val1 = qual1, val2 = qual2, val3 = lfon1, val4 = lfatan, val5 = 0, 
              cval = qual4,
              rad = m_ir, alim = (int)avg
            };
            bool dobreak = true;
            for (int i1 = 0; i1 < nres1; i1++) {
              // Only the first kept candidate within the merge distance is checked: it is replaced
              // when the new one has a lower cval, and otherwise the new one is dropped.
              if (res1[i1].Dist2(ref mip) < _R2) {
                if (res1[i1].cval > mip.cval) res1[i1] = mip;
                dobreak = false;
                break;
              }
            }
            if (dobreak) {
              res1.Add(mip);
              nres1++;
            }
          }
        }
      }
      // Lower cval is better, so the ascending sort puts the best first before truncation.
      res1.Sort((a, b) => a.cval.CompareTo(b.cval));
      if (nres1 > _maxNMarkers) res1 = res1.GetRange(0, _maxNMarkers);
      return (res1.ToArray());
    }

    public MarkerInPic[] FindMarkers(int _maxNMarkers, 
                                      double _R = 7, 
                                      bool _usecenter = false, 
                                      int _dirlimit = DIR_LIMIT, 
                                      double _distlimit = DIST_LIMIT_CF, 
                                      double _quallimit_1 = QUAL_LIMIT_1,
                                      double _quallimit_2 = QUAL_LIMIT_2, 
                                      double _quallimit_2_4 = QUAL_LIMIT_2_4, 
                                      double _quallimit_3 = QUAL_LIMIT_3, 
                                      double _quallimit_4 = QUAL_LIMIT_4,
                                      double _quallimit_5 = QUAL_LIMIT_5,
                                      int _maxscale = MAX_SCALE,
                                      bool _test_4 = TEST_4) {
      // Minimum gap between the two edge orientations: 128/6 = 21 bins, about 30 degrees.
      int dtab2 = (int)(_dirlimit * 0.16666666666666666);
      double _R2 = _R * _R * _distlimit;

      // The last three minima hold lfon1, lfatan and corgoodness respectively and are logged in
      // that order after qual1 and qual2.
      double qual_min = 100, qual1_min = 100, lfatan_min = 100, snr2_min = 100, cornerquality_min = 100;
      LogWin.Default.Log.WriteLine("Search Markers NX={0}, NY={1}: Start!", m_NX, m_NY);
      int irr = (int)Math.Round(_R * Math.Sqrt(0.5));
      int[,] ltdtab = new int[8 * irr, 2];
      for (int d = -irr; d < irr; d++) {
        double ld = Math.Sqrt(_R * _R - d * d);
        int id = (int)Math.Round(ld);
        ltdtab[d + irr, 0] = d; ltdtab[d + irr, 1] = id;
        ltdtab[d + 3 * irr, 0] = id; ltdtab[d + 3 * irr, 1] = -d;
        ltdtab[d + 5 * irr, 0] = -d; ltdtab[d + 5 * irr, 1] = -id;
        ltdtab[d + 7 * irr, 0] = -id; ltdtab[d + 7 * irr, 1] = d;
      }
      List<MarkerInPic> res1 = new List<MarkerInPic>();
      int nres1 = 0;
      m_ir = (int)Math.Round(_R);
      // tir reaches at most _maxscale·m_ir/4, which stays within m_dtan = m_ir·_maxscale, so every
      // disc offset has a table entry.
      InitATan2(m_ir, _maxscale);
      _mstat mst = new _mstat();
      // arr is indexed by m_atan2 bins up to LMDIR-1, so _dirlimit must be at least LMDIR, and the
      // & masks below need a power of two; the default 128 meets both.
      double[] arr = new double[_dirlimit];
      int R2_2 = m_ir * (m_ir + 1);
      for (int ix = m_ir; ix < m_NX - m_ir; ix++) {
        LogWin.SetProgressAndStatus(ix, m_NX, "Search Markers");
        for (int iy = m_ir; iy < m_NY - m_ir; iy++) {
          if (m_Amp[ix, iy] == 0) {
            if (m_R != null) m_R[ix, iy] = 0;
            continue;
          }
          bool minvl = false;
          // Integer ×3/2 steps give scales 3, 4, 6, 9, 13, 19, 28, 42, 63, 94 for _maxscale 100,
          // each a radius factor of _ir/4. Scales above 6 are tried only after a candidate was
          // accepted at this pixel.
          for (int _ir = 3; _ir <= _maxscale; _ir = _ir * 3 / 2) {
            if (_ir > 6 && !minvl) {
              break;
            }
            // Effective radius, e.g. 10 for m_ir=7 and _ir=6; the scale loop ends once that window
            // would leave the grid.
            int tir = _ir * m_ir / 4;
            if (ix - tir < 0 || ix + tir >= m_NX || iy - tir < 0 || iy + tir >= m_NY) {
              break;
            }
            int vlim = 0;
            mst.Init();
            for (int d = 0; d < 8 * irr; d++) {
              int x, y;
              x = ltdtab[d, 0] * _ir / 4; y = ltdtab[d, 1] * _ir / 4;
              int vl = m_Amp[ix + x, iy + y];
              int vs = m_Amp[ix + x / 2, iy + y / 2];
              vlim = Math.Max(vlim, Math.Max(vl, vs));
              mst.Add(vl, m_Amp[ix - x, iy - y], vs);
            }
            vlim += vlim / 8;
            // Get adds n·mean²/1024 to the numerator, so bright flat patches score worse than
            // under Get1.
            double qual1 = mst.Get();
            qual1_min = Math.Min(qual1, qual1_min);
            if (qual1 > _quallimit_1) // not sharp
              continue;
            mst.Init();
            for (int ax = -m_ir; ax <= m_ir; ax++) {
              for (int ay = -m_ir; ay <= m_ir; ay++) {
                int RR;
                RR = ax * ax + ay * ay;
                if (RR <= R2_2) {
                  // The m_ir disc grid is stretched by _ir/4, keeping the sample count while
                  // covering radius tir.
                  double fl = m_Amp[ix + _ir * ax / 4, iy + _ir * ay / 4];
                  double fs = m_Amp[ix - _ir * ax / 4, iy - _ir * ay / 4];
                  double fs2 = m_Amp[ix + _ir * ax / 8, iy + _ir * ay / 8];
                  if (fl <= vlim && fs <= vlim) if (fs2 <= vlim) mst.Add(fl, fs, fs2); else mst.Add1(fl, fs);
                }
              }
            }
            double qual2 = mst.Get();
            if (m_R != null) m_R[ix, iy] = (float)(qual1 < 0.001 ? 1000000 : 1000 / qual2);
            qual_min = Math.Min(qual2, qual_min);
            if (qual2 > _quallimit_2) // not circle
              continue;
            double avg = mst.GetAvg();
            mst.Init();
            // Orientation histogram: each disc pixel below vlim adds its deviation from the mean
            // to its direction bin, and opposite offsets share a bin.
            for (int i = 0; i < _dirlimit; i++) arr[i] = 0;
            int _rad = tir * (tir + 1);
            for (int ax = -tir; ax <= tir; ax++) {
              for (int ay = -tir; ay <= tir; ay++) {
                if (ax != 0 || ay != 0) {
                  int RR = ax * ax + ay * ay;
                  if (RR <= _rad) {
                    double val = m_Amp[ix + ax, iy + ay];
                    if (val < vlim) {
                      arr[m_atan2[ax + m_dtan, ay + m_dtan]] += val - avg;
                    }
                  }
                }
              }
            }
            // GetBnd returns the bins where the running excess is lowest and highest, the two
            // borders between darker and brighter orientation ranges.
            GetBnd(arr, out int min, out int max);
            int dax = Math.Abs(max - min);
            if (!(dax >= dtab2 && dax <= _dirlimit - dtab2)) continue;
            double snr1 = 0, snr2 = 0;
            double s1_1 = 0, s2_1 = 0;
            int n1 = 0, n2 = 0;
            double rdl = 0;
            for (int ax = -tir; ax <= tir; ax++) {
              for (int ay = -tir; ay <= tir; ay++) {
                if (ax != 0 || ay != 0) {
                  int RR = ax * ax + ay * ay;
                  if (RR <= _rad) {
                    double val = m_Amp[ix + ax, iy + ay];
                    if (val <= vlim) {
                      double dv = val - avg;
                      int dix = m_atan2[ax + m_dtan, ay + m_dtan];
                      // dix2 and dix3 are circular distances from each border shifted by one;
                      // values 0 to 3 cover bins border-1 to border+2, which are skipped. Example:
                      // min=10 skips bins 9 to 12.
                      int dix2 = (dix - min + 1) & _dirlimit - 1;
                      int dix3 = (dix - max + 1) & _dirlimit - 1;
                      if (dix2 < 4 || dix3 < 4) {
                         continue;
                      }
                      // Relational operators bind tighter than ^, so this holds exactly when dix
                      // lies in the circular range (min, max], wrapping when min > max; that
                      // sector is expected bright. Pixels on the wrong side of the mean for their
                      // sector raise rdl, and zero deviation counts as dark.
                      if (min < max ^ (dix > min ^ dix <= max)) if (dv >= 0) {
                          snr1 += dv; s2_1 += dv * dv; n1++;
                          continue;
                        } else rdl++;
                      else
                        if (dv > 0) rdl++;
                      else {
                        snr2 += dv; s1_1 += dv * dv; n2++;
                        continue;
                      }
                    }
                  }
                }
              }
            }
            if (!(n1 > 0 && n2 > 0)) continue;
            snr1 /= n1;
            s2_1 = Math.Sqrt(Math.Max(0, s2_1 / n1 - snr1 * snr1));
            snr2 /= n2;
            s1_1 = Math.Sqrt(Math.Max(0, s1_1 / n2 - snr2 * snr2));
            double lfon1 = (snr2 + avg) / (snr1 + avg);
            double lfatan = (s1_1 + s2_1) / (snr1 - snr2);
            // With _usecenter the factor rises from 0.2 at the grid centre to about 1.2 at the
            // border, favouring central hits; NX=NY=1000, ix=900, iy=500 gives 0.2+800/1000 = 1.0.
            double cornerquality = _usecenter ? 0.2 + Math.Max(Math.Abs(2 * ix - m_NX), Math.Abs(2 * iy - m_NY)) * 1.0 / Math.Max(m_NX, m_NY) : 1;
            // Misfit count normalised by 4·tir^1.5; for tir=7 the divisor is about 74, so 20
            // misfits give 0.27, under the default 0.35.
            double corgoodness = (double)rdl / (4 * tir * Math.Sqrt(tir));
            snr2_min = Math.Min(lfon1, snr2_min);
            cornerquality_min = Math.Min(lfatan, cornerquality_min);
            lfatan_min = Math.Min(corgoodness, lfatan_min);
            double qual4 = lfatan / _quallimit_4 + qual2 / _quallimit_2;
            if (lfon1 < _quallimit_3 && (!_test_4 || lfatan < _quallimit_4) 
                && qual4 < _quallimit_2_4 && corgoodness < _quallimit_5
              ) {
              // Accepts at several scales of one pixel fall within the merge distance, so the list
              // keeps the lowest cval among them.
              minvl = true;
              MarkerInPic mip = new MarkerInPic() {
                ix = ix, iy = iy, 
                da = min, db = max, 
                val = qual4, val1 = qual1, val2 = qual2, val3 = lfon1, val4 = lfatan, val5 = corgoodness,
                cval = qual4 * cornerquality,
                rad = tir,
                alim = (int)avg
              };
              bool dobreak = true;
              for (int i1 = 0; i1 < nres1; i1++) {
                if (res1[i1].Dist2(ref mip) < _R2) {
                  if (res1[i1].cval > mip.cval) res1[i1] = mip;
                  dobreak = false;
                  break;
                }
              }
              if (dobreak) {
                res1.Add(mip);
                nres1++;
              }
            }
          }
        }
      }
      LogWin.Default.Log.WriteLine("Search Markers pres={0}, _maxNMarkers={1}: Ready!", nres1, _maxNMarkers);
      LogWin.Default.Log.WriteLine("Min Limits: {0}, {1}, {2}, {3}, {4}", qual1_min, qual_min, snr2_min, cornerquality_min, lfatan_min);
      res1.Sort((a, b) => a.cval.CompareTo(b.cval));
      if (nres1 > _maxNMarkers) res1 = res1.GetRange(0, _maxNMarkers);
      foreach (MarkerInPic fim in res1) {
        LogWin.Default.Log.WriteLine(fim.ToString());
      }
      LogWin.Default.SetProgress(0);
      LogWin.Default.SetText("Ready");
      return (res1.ToArray());
    }

    /// <summary>
    /// The parameters shadow the field m_ir and the constant MAX_SCALE. The table has
    /// (2·m_ir·MAX_SCALE+1)² entries, about 1.96 million for 7 and 100.
    /// </summary>
    private void InitATan2(int m_ir, int MAX_SCALE) {
      m_dtan = m_ir * MAX_SCALE;
      int ldtan = 2 * m_dtan + 1;
      m_atan2 = new int[ldtan, ldtan];
      for (int ax = -m_dtan; ax <= m_dtan; ax++) {
        for (int ay = -m_dtan; ay <= m_dtan; ay++) {
          // The centre offset keeps bin 0.
          if (ax != 0 || ay != 0) {
            // Angles fold onto a half turn: (1,0) and (-1,0) both give bin 0, and (0,1) and (0,-1)
            // both give 64.
            int di = (int)(Math.Round(Math.Atan2(ay, ax) / Math.PI * LMDIR) % LMDIR);
            if (di < 0) di += LMDIR;
            m_atan2[ax + m_dtan, ay + m_dtan] = di;
          }
        }
      }
    }

    public RSPadM GenMrkLayers(MarkerInPic[] _foundmarkers, string _savebmp) {
      if (m_RSP == null) return null;
      RSPadM res1 = new RSPadM(m_RSP.Grid);
      res1.AddBedB("bUserMask", m_RSP.GetBedBitMask("bUserMask"));
      res1.AddBedA("A", m_RSP.GetBedArray("A"));
      // m_R becomes a new "R" float layer; nothing in this method writes to it, and it is cleared
      // before returning.
      BitMask tmask = res1.AddBedB("bTarget");
      m_R = res1.AddBedF("R");
      foreach (MarkerInPic mk in _foundmarkers) {
        int ix = mk.ix, iy = mk.iy;
        // Bins convert back to radians by π/LMDIR, so bin 64 is 90 degrees.
        double v1 = mk.da * Math.PI / LMDIR;
        double v2 = mk.db * Math.PI / LMDIR;
        int R = 32;
        // A radius-32 circle drawn as points every 0.03 rad (about 210), plus a 65-pixel line
        // through the centre along each edge orientation; VSet drops points outside the grid.
        for (double v = 0.0; v < Math.PI * 2; v += 0.03) VSet(tmask, ix, iy, R, v);
        for (int l = -R; l <= R; l++) { VSet(tmask, ix, iy, l, v1); VSet(tmask, ix, iy, l, v2); }
      }
      if (_savebmp != null) SaveBmp(_savebmp, tmask);
      m_R = null;
      return res1;
    }

    private void SaveBmp(string _savebmp, BitMask mmask) {
      using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(m_NX, m_NY, System.Drawing.Imaging.PixelFormat.Format24bppRgb)) {
        for (int ix = 0; ix < m_NX; ix++) {
          for (int iy = 0; iy < m_NY; iy++) {
            int v = m_Amp[ix, iy];
            // Square-root display scaling: 5000 maps to sqrt(16384)=128, and amplitudes from about
            // 19,844 up saturate at 255.
            v = Math.Min((int)Math.Sqrt(Math.Max(v, 0) * 3.2768), 255);
            System.Drawing.Color cv = System.Drawing.Color.FromArgb(v, v, v);
            if (mmask != null && mmask[ix, iy]) cv = System.Drawing.Color.Red;
            bmp.SetPixel(ix, m_NY - 1 - iy, cv);
          }
        }
        Console.WriteLine("Saving {0}", _savebmp);
        bmp.Save(_savebmp, System.Drawing.Imaging.ImageFormat.Png);
      }
    }

    private void VSet(BitMask mmask, int ix, int iy, int R, double v) {
      int dx = (int)Math.Round(R * Math.Cos(v));
      int dy = (int)Math.Round(R * Math.Sin(v));
      if (InPic(ix + dx, iy + dy))
        mmask.SetBit(ix + dx, iy + dy);
    }

    private bool InPic(int x, int y) {
      return x >= 0 && x < m_NX && y >= 0 && y < m_NY;
    }

    /// <summary>
    /// The mean of the non-zero bins is subtracted, and a running sum is taken over non-zero bins
    /// only. a marks the lowest sum and b the highest, each left at 0 if the sum never drops below
    /// or rises above zero. Example: bins 5,5,-5,-5 have mean 0 and sums 5,10,5,0, so b=1 and a
    /// stays 0.
    /// </summary>
    private static void GetBnd(double[] arr, out int a, out int b) {
      int n = arr.Length;
      int n1 = 0;
      double avg = 0;
      foreach (double dd in arr) {
        double m = (double)dd;
        if (m != 0) {
          n1++;
          avg += m;
        }
      }
      if (n1 != 0) avg /= n1;
      a = b = 0;
      double bestl = 0, bestr = 0;
      double sum = 0;
      for (int i = 0; i < n; i++) {
        double m = (double)(arr[i]);
        if (m != 0) {
          sum += m - avg;
          if (sum < bestl) {
            bestl = sum;
            a = i;
          }
          if (sum > bestr) {
            bestr = sum;
            b = i;
          }
        }
      }
    }

    #region _mstat
    /// <summary>
    /// Accumulates, for one test, values, squares, squared differences to the reflected and
    /// half-radius samples, and a count; Init must run before each test.
    /// </summary>
    private class _mstat {
      private double m_s1;
      private double m_s2;
      private double m_ssym;
      private double m_sscl;
      private int m_np;

      internal void Init() {
        m_s1 = m_s2 = m_ssym = m_sscl = 0;
        m_np = 0;
      }

      internal void Add(double _m, double _ms, double _mc) {
        m_s1 += _m; m_s2 += _m * _m; m_ssym += (_m - _ms) * (_m - _ms); m_sscl += (_m - _mc) * (_m - _mc); m_np++;
      }

      internal void Add1(double _m, double _ms) {
        m_s1 += _m; m_s2 += _m * _m; m_ssym += (_m - _ms) * (_m - _ms); m_np++;
      }

      /// <summary>
      /// Differences over n·variance, with the variance floored at 1e-6; a low score means the
      /// pattern repeats under reflection and halving relative to its own contrast.
      /// </summary>
      internal double Get() {
        double s1sq = m_s1 * m_s1 / m_np;
        double deno = Math.Max(m_s2 - s1sq, 1e-6);
        double res1 = (m_ssym + m_sscl + s1sq / 1024) / deno;
        return (res1);
      }

      internal double Get1() {
        double s1sq = m_s1 * m_s1 / m_np;
        double deno = Math.Max(m_s2 - s1sq, 1e-6);
        double res1 = (m_ssym + m_sscl) / deno;
        return (res1);
      }

      internal double GetAvg() {
        if (m_np == 0) return (10000);
        return (m_s1 / m_np);
      }
    }
    #endregion
  }
}

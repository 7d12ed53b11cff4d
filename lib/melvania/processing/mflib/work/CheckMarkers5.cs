/*
 * Finds spherical markers in collected scan lines, finds contrast edges in point lines, and reads
 * C5/C6 sections whose encoder timestamps are turned into per-point angles. CheckMarkers5 runs
 * SpheresSearch over its lines, then maps each centre back to scan angles with the deflector's two
 * back-calculations. MFC5SectReader must have ReadInfo called before ReadAllPoints, because
 * ReadInfo parses the header into the fields that the unpacking uses and shortens the remaining
 * section length. ReadAllPoints feeds position records into two TAngle resolvers that write angles
 * into the first two slots of each point, while the unpacker fills the rest. ScanParams and its
 * subclasses hold header values as strings and parse them on request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.scan;
using melvania.processing.mflib.common;
using melvania.processing.markers.search;
// ReSharper disable InconsistentNaming
// ReSharper disable BadExpressionBracesLineBreaks

namespace melvania.processing.mflib.work
{
    #region -Command (Check Markers)

    #region CheckMarkers5

    /// <summary>
	/// Легкий анализ маркеров - проверка распределения маркеров по окружностям,
	/// линейности и непрерывности окружностей
    /// Маркеры в скрытых локаторах не учитываются
	/// Окружности, в которых есть разрывы, помечаются
	/// </summary>
	public class CheckMarkers5 {
      IRayDeflector corr;
      MFResolvedPoint[][] arr;
      int NX, NY;
      double HRes, VRes;
      double RMin, RMax;
      double QLim;
      bool UseCenter;

      internal CheckMarkers5(List<MFResolvedPoint[]> a, int _nline, int _npts, IRayDeflector _corr, double _hres, double _vres, MFMarkerInfo _info)
      {
          NX = _nline;
          NY = _npts;
          arr = a.ToArray();
          
          this.corr = _corr;
          double exprad = _info.R;
          // If the expected radius is unknown or not exact, the search range comes from the
          // options; otherwise RMin and RMax both equal that radius, so only that size is
          // searched.
          if (exprad == 0 || !_info.ExactRad)
          {
              RMin = _info.Opt.RMin;
              RMax = _info.Opt.RMax;
          }
          else if (_info.ExactRad)
          {
              RMin = RMax = exprad;
          }
          else
          {
              RMin = exprad*0.7;
              RMax = exprad*1.5;
          }

          UseCenter = _info.Opt.UseCenter;
          QLim = _info.Opt.SphQLim; // Объявление точки ненадежной
          HRes = _hres; // Разрешение в угловых ед/градус
          VRes = _vres;
      }
      /// <summary>
      /// Spheres of the collected lines; each found centre is taken back to scan angles and
      /// range, on the mirror face nearest to the point where it was seen.
      /// </summary>
      internal MarkerAA[] FindBestMarkers()
      {
          SpheresSearch ss = new SpheresSearch { RMin = RMin, RMax = RMax, QLim = QLim, UseCenter = UseCenter };
          // The raster reads the stored lines at the given resolutions and converts samples to
          // points through the deflector's GetPointByFS.
          MarkerAA[] res = ss.Search(new AmpDistRasterByList(arr, HRes, VRes, corr.GetPointByFS), 1);
          foreach (MarkerAA m in res)
              RestoreCenter(m, MyMath.IRound(m.PointSph.X), MyMath.IRound(m.PointSph.Y));
          return res;
      }
      private void RestoreCenter(MarkerAA mrk, int ap0, int am0)
      {
          double q, phi, theta;
          // The 3D centre is converted to range and two angles because BackCalc works on spherical
          // input.
          MyMath.ToSphere(mrk.Point3D.X, mrk.Point3D.Y, mrk.Point3D.Z, out q, out phi, out theta);
          double rp, ap, zp, rm, am, zm;
          // Two solutions are tried, one with the flag set and one without; each reports whether
          // it exists.
          bool ismirror = corr.BackCalc(true, phi, theta, q, out rp, out ap, out zp);
          bool isplain = corr.BackCalc(false, phi, theta, q, out rm, out am, out zm);
          if (ismirror)
              rp = rp.RFraction (ap0);
          if (isplain)
              rm = rm.RFraction(ap0);
          if (ismirror || isplain)
          {
              // Squared distance in rounded units from the observed position; a missing solution
              // gets MaxValue so the other one wins. For example, observed (100,50), first
              // (101,50) gives 1, second (98,53) gives 13, so the first is kept.
              double dmirror = ismirror ? MyMath.sqr(ap0 - rp.IRound()) + MyMath.sqr(am0 - ap.IRound()) : double.MaxValue;
              double dplain = isplain ? MyMath.sqr(ap0 - rm.IRound()) + MyMath.sqr(am0 - am.IRound()) : double.MaxValue;
              // Ties go to the second solution; if neither exists, PointSph keeps the value from
              // the search.
              if (dmirror < dplain)
                  mrk.PointSph = new VD3(rp, ap, zp);
              else
                  mrk.PointSph = new VD3(rm, am, zm);
          }
      }
  }
    #endregion

    #endregion //-Command

    #region Create contrast point mask

    /// <summary>
    /// Найти точки-оси контраста
    /// </summary>
    public class MFFindContrastLine : MFProcessCheckedPoint
    {
        /// <summary>
        /// The band centre line runs through (p0,m0) and (p1,m1); dm is its half-width.
        /// </summary>
        private double m_p0;
        private double m_p1;
        private double m_m0;
        private double m_m1;
        private double m_dm;
        /// <summary>
        /// Flat list of boxed ints, two per accepted line: element 1 first, then element 2.
        /// </summary>
        private System.Collections.ArrayList res;

        public MFFindContrastLine(double p0, double m0, double p1, double m1, double dm)
        {
            m_p0 = p0;
            m_p1 = p1;
            m_m0 = m0;
            m_m1 = m1;
            m_dm = dm;
            res = new System.Collections.ArrayList ();
        }

        public override void Process(MFPtsLine pts)
        {
            double min = Double.MaxValue;
            double max = Double.MinValue;
            int n = pts.NPts;
            int[] p = pts.Points;
            int lpt = pts.LPt;
            int[] good = new int[n];
            int ngood = 0;
            // Each point takes lpt ints: a flag word (bit value 2 marks a usable point), element 1
            // compared with the band, element 2 the band's abscissa, and element 3 the value being
            // thresholded.
            for (int ipt = 0; ipt < n; ipt++)
            {
                if ((p[ipt * lpt ] & 2) != 0)
                {
                    double x = p[ipt * lpt + 2];
                    // Linear interpolation of the band centre: with p0=0, m0=10, p1=100, m1=30 and
                    // x=50, yl=20, so with dm=3 only y from 17 to 23 passes.
                    double yl = m_m0 + (x - m_p0) * (m_m1 - m_m0) / (m_p1 - m_p0);
                    double y = p[ipt * lpt + 1];
                    if (y < yl - m_dm || y > yl + m_dm)
                        continue;
                    min = Math.Min (min, p[ipt * lpt + 3]);
                    max = Math.Max(max, p[ipt * lpt + 3]);
                    good[ngood++] = ipt;
                }
            }
            // Fewer than four points in the band give no result for this line.
            if (ngood < 4)
                return;
            // The threshold is the midpoint of the value range, so it adapts to each line's
            // contrast.
            double mid = (min + max) / 2;
            int nabove = 0;
            int nmedian = 0;
            for (int i = 0; i < ngood; i++)
            {
                if (p[good[i]*lpt + 3] > mid)
                    nabove++;
                // nmedian is the number of above-threshold points among the first ngood/2+1
                // points, which tells whether the high part lies at the start or the end.
                if (i == ngood / 2)
                    nmedian = nabove;
            }
            if (nabove == 0)
                return;
            // Picks the point at the step between high and low. With 8 points [9,9,9,1,1,1,1,1],
            // nabove=3 and nmedian=3, so good[3], the first low point. With [1,1,1,1,1,9,9,9],
            // nmedian=0, so good[5], the first high point.
            int imid = (nmedian > nabove / 2) ? good[nabove] : good[ngood - nabove];
            res.Add(p[imid * lpt + 1]);
            res.Add(p[imid*lpt + 2]);
        }

        public override void Abort()
        { }
        public override void DoClose()
        { }

        public int[,] GetResult()
        {
            // Entries come in pairs, so ret has one row per line that produced a result: column 0
            // is element 1 and column 1 is element 2.
            int n = res.Count / 2;
            int[,] ret = new int[n, 2];
            for (int i = 0; i < n; i++)
            {
                ret[i, 0] = (int)res[2 * i];
                ret[i, 1] = (int)res[2 * i + 1];
            }
            return ret;
        }
    }

    #endregion
}

namespace melvania.processing.mflib.readc3d
{
    #region MFC5SectReader
    /// <summary>
    /// Чтение и сверхразрешение секции-C5 
    /// </summary>
    public class MFC5SectReader:IC3DSectReader
    {
        /// <summary>
        /// Number of angle resolvers. Encoder indexes at or above this are ignored in position
        /// records.
        /// </summary>
        const int MAXNENC = 2;

        MFC3DFile m_src;
        /// <summary>
        /// Bytes left in the section. ReadInfo subtracts the header from it, and ReadAllPoints
        /// reads what remains.
        /// </summary>
        int m_sectlen;
        MFPtsLine m_buf;
        int m_NConv;
        int m_NEnc;
        int m_LenPt;
        int m_WindowLength = 400;
        FUnpackRecord m_unpack;
        int[] m_pts;
        int[] m_NPulses;
        double m_delayAbs;
        /// <summary>
        /// wd2 in ReadAllPoints is m_delayAbs plus this fraction of the window length.
        /// </summary>
        double m_delayCf = 0.5;

        public MFC5SectReader(MFC3DFile src, int sectlen, MFPtsLine buf)
        {
            m_src = src;
            m_sectlen = sectlen;
            m_buf = buf;
            m_pts = null;
        }

        public void SetDelay(double _abs, double _cf)
        {
            m_delayCf = _cf;
            m_delayAbs = _abs;
        }

        /// <summary>
        /// Прочитать и проверить заголовок секции.
        /// Вернуть нормированные углы начала и конца
        /// </summary>
        /// <param name="lastPan">Конец предыдущего захода, обновляется</param>
        public unsafe C3DSectHeader ReadInfo(int dpan, ref int lastPan)
      {
        int tag, len;
        // Прочитать и расшифровать заголовок закодированной секции
        byte[] ss = m_src.ReadSect(8);
        // The first two ints are tag and header length; the tag must be 1 and the length a
        // multiple of 4 from 28 to 256.
        fixed (byte*p = ss)
        {
          tag = ((int*)p)[0];
          len = ((int*)p)[1];
          if (tag != 1 || len%4 != 0 
              || len < 28 || len > 256)
            throw new System.Exception(string.Format(
                                         "Unsupported header format in C5/C6 Stream: tag={0}, len={1}", tag,
                                         len));
        }
        {
          int lenread = 16384;

          ss = m_src.ContReadSect(ref lenread, len);
          // The header and its 8-byte prefix are removed, so m_sectlen then counts only record
          // data.
          m_sectlen -= len+8;
          fixed (byte*b = ss)
          {

            // Header ints: 1 conversion count, 2 encoder count, 3 window length, 4 ndark, then
            // pulses per encoder, 2*NEnc more ints that are skipped, kConst, info length, and the
            // info block.
            int* p = (int*)b;
            m_NConv = p[1];
            m_NEnc = p[2];
            m_WindowLength = p[3];
            int ndark = p[4];
            int kLInfo = 5;
            // Each encoder takes three header ints beside five leading and two trailing ones; with
            // len=40 (10 ints), at most (10-7)/3=1 encoder is allowed.
            if (m_NEnc < 1 || m_NEnc > (len / 4 - kLInfo - 2) / 3)
              throw new System.Exception(string.Format("Wrong encoder count in C5/C6 Stream: tag={0}, len={1}, NEnc={2}",
                tag, len, m_NEnc));
            m_NPulses = new int [m_NEnc];
            for (int i = 0; i < m_NEnc; i++)
              m_NPulses[i] = p[kLInfo++];
            kLInfo += 2*m_NEnc;
            int kConst = p[kLInfo++];
            int lInfo = p[kLInfo++];
            // The info block must end exactly at the header end. With one encoder, kLInfo is 10
            // here, so lInfo must equal len/4-10.
            if (lInfo < 0 || lInfo > len / 4 - kLInfo || (kLInfo + lInfo)*4 != len)
              throw new System.Exception(string.Format("Wrong header length in C5/C6 Stream: tag={0}, len={1}, NEnc={2}, LInf={3}",
                tag, len, m_NEnc, lInfo));
            int[] inf = new int [lInfo];
            for (int i = 0; i < lInfo; i++)
            inf[i] = p[kLInfo++];
            int RM14;
            bool useHR;
            m_unpack = MFUnpackC5Record.GetProcessor(MFUnpackC5Mode.FULL_PHP, kConst, ndark,
              m_WindowLength, m_NEnc, 1, out m_LenPt, out RM14, out useHR);
            int kBegin = 0, kEnd = 0;
            int w, n;
            int lenhead = Math.Min(lenread, ss.Length);
            // Records start with a negative word whose bits 24-30 give the length in ints and bits
            // 16-23 the key; the scan stops at the first 0x41 record.
            for (; kLInfo < lenhead / 4 - 3; )
            {
              w = p[kLInfo];
              if (w < 0)
              {
                if ((w >> 16 & 255) == 0x41)
                {
                  n = p[kLInfo + 1] & 0xFFFFFF;
                  // The 24-bit pulse count becomes an angle with 2^28 units per turn:
                  // (n<<32)/pulses>>4. A quarter turn, n = pulses/4, gives 2^26.
                  kBegin = (int)(((long) n << 32) / m_NPulses[1] >> 4);
                  break;
                }
                // The length is at least 1, so a zero length still advances the scan.
                kLInfo += Math.Max(w >> 24 & 127, 1);
              }
              else
                kLInfo++;
            }
            int llasl = Math.Min(m_sectlen, 16384);
            ss = m_src.ReadEndSect(ref llasl);
            int lenend = Math.Min(llasl, ss.Length);
            fixed (byte* e = ss)
            {
              int* q = (int*)e;
              // At the section end there is no break, so the last 0x41 record found gives kEnd.
              for (int i = 0; i < lenend / 4 - 3; )
              {
                w = q[i];
                if (w < 0)
                {
                  if ((w >> 16 & 255) == 0x41)
                  {
                    n = q[i + 1] & 0xFFFFFF;
                    kEnd = (int)(((long) n << 32) / m_NPulses[1] >> 4);
                  }
                  i += Math.Max(w >> 24 & 127, 1);
                }
                else
                  i++;
              }
            }
            // Begin is shifted by dpan and placed by MoveToSegment against the previous pass end,
            // then end is placed against begin, so consecutive passes stay in one continuous angle
            // range.
            kBegin = AngleMath.MoveToSegment(kBegin + dpan, lastPan - 1491308);
            kEnd = AngleMath.MoveToSegment(kEnd + dpan, kBegin - 1491308);
            // Start and end are ordered, so a pass scanned in reverse still gives PanStart <=
            // PanEnd.
            C3DSectHeader rt = new C3DSectHeader
            {
              PanStart = Math.Min(kBegin, kEnd),
              PanEnd = Math.Max(kBegin, kEnd),
              NEnc = m_NEnc,
              NFreq = m_NConv
            };
            lastPan = rt.PanEnd;
            return rt;
          }
        }
      }

      /// <summary>
      /// Прочитать секцию и распаковать все измерения
      /// </summary>
      public unsafe MFPtsLine ReadAllPoints(AddTilt adt, Action<int, int, double> ontemp = null)
      {
        var chunk = m_sectlen/8; // Количество 64-битовых записей
        // Per point, two angle ints (written by the resolvers) are followed by four ints per
        // conversion, which the unpacker writes.
        int datalen = 2 + 4 * m_NConv;
        m_buf.Realloc(chunk, datalen, 0, 4096.0, MFPtsLineType.Conv);
        m_pts = m_buf.Points;
        // Cleared so points not reached by the resolvers or the unpacker read as zero.
        for (int i = 0; i < datalen * chunk; i++)
          m_pts[i] = 0;

        // Чтение интересующих записей в просвет
        byte[] ss = m_src.ContReadSect(m_sectlen);
        TAngle[] ta = new TAngle[MAXNENC];
        // dimp is 4e-7 and demp 4e-9 turns per time unit: the largest plausible angle change per
        // time unit for encoder 0 and for the other encoder.
        double div = 5e8,
               dimp = 200 / div,
               demp = 2 / div;
        int k;
        for (k = 0; k < MAXNENC; k++)
          ta[k] = new TAngle(m_pts, datalen, m_WindowLength*2, 
            m_NPulses[k % m_NEnc], k % m_NEnc == 0? dimp:demp);
        // With delayAbs=0, window 400 and cf 0.5, wd2 is 200, added to each position timestamp.
        int wd2 = (int)(m_delayAbs + m_WindowLength * m_delayCf);
        int ngood = 0;
        fixed (byte* b = ss)
        fixed (int* pts = m_pts)
        {
          int* p = (int*)b;
          int s = 0;
          int end = Math.Min(m_sectlen, ss.Length)/4;
          int fakedpan = 0;
          int lasttimegood = -1;
          while (s <= end - 3)
          {
            int n = p[s] >> 24 & 127;
            // Non-header words and zero-length headers are skipped one int at a time, so the
            // reader can resync after damage.
            if (p[s] >= 0 || n == 0)
              s++;
            else 
            if (!GoodSect(p + s, end - s))
            {
              s++;
            }
            else
            {
              // z extends over the run of consecutive well-formed records and stops at the first
              // bad one.
              int z = s + n;
              while (z <= end - 3)
              {
                if (!GoodSect(p + z, end - z))
                {
                  break;
                }
                z += p[z] >> 24 & 127;
              }
              bool idle = true;
              for (; s < z; s += n)
              {
                if (idle)
                {
                  // Looks ahead for the next data block (key 0x80 or above); its last word shifted
                  // left by 1 is its timestamp.
                  int tidle = -1, t = s;
                  while (t < z)
                  {
                    int h = p[t];
                    n = h >> 24 & 127;
                    int key = h >> 16 & 255;
                    if (key >= 0x80)
                    {
                      tidle = p[t + n - 1] << 1;
                      break;
                    }
                    t += n;
                  }
                  // A run with no data block carries no points, so it is skipped whole.
                  if (tidle == -1)
                  {
                    s = z;
                    break;
                  }
                  // A timestamp other than the predicted one means a break. Open segments are
                  // closed (encoder 1 at zero speed), and both resolvers restart at the current
                  // point with chunk-ngood slots left.
                  if (tidle != lasttimegood)
                  {
                    for (k = 0; k < MAXNENC; k++)
                    {
                      if (lasttimegood != -1)
                        ta[k].CloseSeg(lasttimegood, k%2 != 0);
                      // Encoder 0 writes slot 1 and encoder 1 writes slot 0 of each point, because
                      // the index is fakedpan + (1-k).
                      ta[k].Reset(fakedpan + (1 - k), tidle, chunk - ngood);
                    }
                    lasttimegood = tidle;
                  }
                  idle = false;
                }
                int h0 = p[s];
                // n is reset to this record's length, so the loop step s += n, also taken after
                // continue, moves to the next record.
                n = h0 >> 24 & 127;
                int key0 = h0 >> 16 & 255;
                if (key0 < 0x80)
                {
                  int cod = key0 & 0xF0;
                  int enc = key0 & 0xF;

                  if ((cod == 0x00 || cod == 0x40) && enc < MAXNENC)
                  {
                    // A 0x00 position record whose 24-bit position is zero is ignored.
                    if (cod == 0x00 && (p[s + 1] & 0xFFFFFF) == 0)
                      continue;
                    int hst = (p[s + 2] + wd2) << 1; // 2 ms - const for 2xHST
                    // Shifting left then right by 8 sign-extends the 24-bit position.
                    int pos = p[s + 1] << 8 >> 8;
                    ta[enc].AddTime(hst, pos);
                    continue;
                  }
                  if (key0 == 0x50)
                  {
                    var angl0 = ta[1].LastAngle();
                    // Tilt callbacks are skipped while encoder 1 has no angle yet, because
                    // LastAngle returns 0 after a reset.
                    if (adt != null && angl0 != 0)
                        adt(angl0, p[s + 2] << 8 >> 8,
                             p[s + 4] << 8 >> 8, m_WindowLength, 0);
                  }
                  else if (key0 == 0x55)
                  {
                    int id = p[s + 1] >> 24;
                    switch(id)
                    {
                        case 1:
                            var angl = ta[1].LastAngle();
                            if (adt != null && angl != 0)
                                adt(angl, p[s + 4] + (1 << 23) << 8 >> 8,
                                    p[s + 6] + (1 << 23) << 8 >> 8, m_WindowLength, p[s+3] & 0x7fff);
                            break;
                        case 8:
                            // The low 16 bits of word 3 in 1/128 units, so 2560 gives 20.0; ngood
                            // is the index of the next point.
                            if (ontemp != null && n >= 5 && CbusCheckSummOk(p + s, n)) // Печка 0 - контрастная
                                ontemp(ngood, 0, ((p[s + 3] & 0xFFFF)/128.0)); 
                            break;
                        case 11:
                            if (ontemp != null && n >= 8 && CbusCheckSummOk(p + s, n))
                                ontemp(ngood, 1, ((p[s + 3] & 0xFFFF)/128.0));
                            break;
                    }
                  }
                }
                else
                {
                  // The unpacker writes points after the two angle slots of the current point and
                  // returns how many it wrote.
                  int ngoodnow = m_unpack(p + s, pts + fakedpan + 2, 0);
                  ngood += ngoodnow;
                  fakedpan += ngoodnow * datalen;
                  // Predicts the next block's timestamp: 3 points with window 400 add 2400. If
                  // that matches, the resolvers continue without a reset.
                  lasttimegood += ngoodnow*(m_WindowLength*2);
                  idle = true;
                }
              }
            }
          }
          // Points still pending after the last block get angles from the last sample at zero
          // speed for encoder 1.
          if (lasttimegood != -1)
            for (int i = 0; i < MAXNENC; i++)
              ta[i].CloseSeg(lasttimegood, i%2 != 0);
        }
        m_buf.NPts = ngood;
        return m_buf;
      }

      unsafe bool CbusCheckSummOk(int* b, int len)
      {
          var bb = (byte*)(b + 1);
          // Covers the bytes of every word except the header word and the last word; the low byte
          // of their sum must be 0xFF, so a sum of 0x1FF passes.
          var ns = (len-2) * 4;
          int ssum = 0;
          for (var i = 0; i < ns; ++i)
              ssum += bb[i];
          return (ssum & 0xFF) == 0xFF;
      }

      /// <summary>
      /// Проверить, что запись имеет допустимую длину, ее данные не содержат заголовков,
      /// а за ней следует заголовок или конец буфера
      /// </summary>
      unsafe bool GoodSect(int* B, int end)
      {
          var B0 = B;
          B = B0 + 1;
          int w = *B0;
          int len = w >> 24 & 127;
          // The record must have a nonzero length that fits in the remaining ints.
          if (len > end || len == 0)
              return false;
          // Every word after the header must be non-negative, because a negative word would be
          // another header.
          while (--len > 0)
          {
              B0 = B;
              B = B0 + 1;
              int b = *B0;
              if (b < 0)
                  return false;
              end--;
          };
        // After the loop, end has dropped by len-1. If len equalled end, end is 1 and the record
        // reaches the buffer end; otherwise the next word must be a header. For example, end=5 and
        // len=3 requires word 3 to be negative.
        return end == 1 || *B < 0;
      }

      public void Close()
      {
        m_pts = null;
      }
    }

    #region Resolver (TAngle)
    class TAngle
    {
      int[] m_pts;
      int m_ind0;
      /// <summary>
      /// Привязка времени моменту, подлежащему восстановлению
      /// </summary>
      int m_time0;
      int m_istep, m_tstep;
      int m_npt, m_npulse;
      int m_tlast, m_lastind;
      double m_alast, m_vlast;
      double m_maxspeed;
      bool m_first;

      internal TAngle(int[] pts, int istep, int tstep, int npulse, double maxspeed)
      {
        this.m_pts = pts;
        m_istep = istep;
        m_tstep = tstep;
        m_npulse = npulse;
        m_maxspeed = maxspeed;
      }
      internal void Reset(int ind0, int time0, int npt)
      {
        m_ind0 = ind0;
        m_time0 = time0;
        m_npt = npt;
        m_tlast = -1;
        m_alast = m_vlast = 0;
        // m_tlast of -1 makes the next AddTime take its sample as a fresh reference; LastAngle
        // returns 0 until then.
        m_lastind = ind0;
      }

      internal void AddTime(int time, int pos)
      {
        // The position is turned into a fraction of a turn in [0,1).
        double a = (double)pos / m_npulse;
        a -= Math.Floor(a);
        if (m_tlast != -1)
        {
          int dt = time - m_tlast;
          double da = a - m_alast;
          // Wrapped to the nearest turn: from 0.99 to 0.01 gives 0.02, not -0.98.
          da -= Math.Round(da);
          // A sample is accepted only if time moves forward and the angle change is within the
          // speed limit plus two pulses.
          bool go = dt > 0 && Math.Abs(da) < m_maxspeed * dt + 2.0 / m_npulse;
          if (!go)
          {
            // After a speed has been measured, a rejected sample is dropped; before that, it
            // replaces the reference point without setting a speed.
            if (!m_first)
              return;
          }
          else
          {
            m_vlast = da / (time - m_tlast);
            m_first = false;
          }
          m_tlast = time;
          m_alast = a;
          if (go)
              CloseSeg(time, false);
        }
        else
        {
          m_tlast = time;
          m_alast = a;
          m_first = true;
        }
      }
      /// <summary>
      /// Закрыть интервал. Если _forseZeroSpeed - принудительно установить скорость нулевой
      /// </summary>
      internal void CloseSeg(int Time, bool _forseZeroSpeed)
      {
        if (m_tlast == -1)
          return;
        double v = _forseZeroSpeed ? 0 : m_vlast;
        // Writes every pending point earlier than Time by extrapolating from the last sample,
        // advancing the point time and index and stopping when no slots are left.
        while (m_time0 - Time < 0 && m_npt > 0)
        {
          double a = m_alast + (m_time0 - m_tlast) * v;
          m_pts[m_lastind] = (a * Const.UNITS_PER_CIRCLE).IRound();
          m_time0 += m_tstep;
          m_lastind += m_istep;
          m_npt--;
        }
      }
      /// <summary>
      /// Угол, соответствующий самому последнему времени
      /// </summary>
      internal int LastAngle()
      {
          // Returns 0 both for a zero angle and when no sample has been taken since Reset.
          return (m_alast * Const.UNITS_PER_CIRCLE).IRound();
      }
    };
    #endregion

    #endregion
}

namespace melvania.processing.mflib.readc3d
{
    #region Info about scan
    public class ScanParams
    {
        public string ConfigName;
        public string ScanTime;
        public string ScannerId;
        public string FOV;
        public string HDens;
        public string VDens;
        public string FreqRatio;
        public string AngleStart;
        public string AngleEnd;
        public string FullScan;
        public string UserPanZero;      // Смещение пользовательского нуля на полке от индекса, которое можно фиксировать один раз - 
                                        // не используется в алгоритмах! Осталось для совместимости.
        public string ZeroPanIndex;     // Индекс пользовательского нуля

        public string ScanAreas;        // "33.9,35.1,50.0,90.0" = yawmin, yawmax, tiltmax, tiltmin

        public string TiltInfo;         // Параметры наклона: числа через запятую
        public string TReceiver;
        public ScanParams()
        { }
        public ScanParams(ScanParams head)
        {
          this.ConfigName = head.ConfigName;
          this.ScanTime = head.ScanTime;
          this.ScannerId = head.ScannerId;
          this.FOV = head.FOV;
          this.HDens = head.HDens;
          this.VDens = head.VDens;
          this.FreqRatio = head.FreqRatio;
          this.AngleStart = head.AngleStart;
          this.AngleEnd = head.AngleEnd;
          this.FullScan = head.FullScan;
          this.UserPanZero = head.UserPanZero;
          this.ZeroPanIndex = head.ZeroPanIndex;
          this.TReceiver = head.TReceiver;
          this.TiltInfo = head.TiltInfo;
          this.ScanAreas = head.ScanAreas;
        }
        public SphericalResolution GetHRes()
        {
           SphericalResolution sres = new SphericalResolution ();
          // A missing density leaves the resolution as SphericalResolution's default.
          if (this.HDens != null)
            sres.PPD = InvDouble.Parse(this.HDens);
          return sres;
        }
        public SphericalResolution GetVRes()
        {
          SphericalResolution sres = new SphericalResolution();
          if (this.VDens != null)
            sres.PPD = InvDouble.Parse(this.VDens);
          return sres;
        }
        public double GetFreqRatio()
        {
          double res = 0;
          if (this.FreqRatio != null)
          {
              res = InvDouble.Parse(this.FreqRatio);
          }
          return res;
        }
        public bool GetIsFullVolume()
        {
          // Only the first character is checked, case-insensitively, so any value starting with
          // "t" counts as full volume.
          return this.FullScan != null && this.FullScan.ToLower()[0] == 't';
        }
        private double getAStartDeg()
        {
            if (this.GetIsFullVolume() || this.AngleStart == null)
                return 0;
            return InvDouble.Parse(this.AngleStart);
        }
        private double getAEndDeg()
        {
            // A full-volume scan runs from 0 to 185 degrees. Otherwise AngleEnd wins over FOV:
            // start 10 with end 100, or with FOV 90, both give 100. Without either, the end equals
            // the start.
            if (this.GetIsFullVolume())
                return 185.0;
            double start = getAStartDeg();
            double len = 0;
            if (this.AngleEnd != null)
                len = InvDouble.Parse(this.AngleEnd) - start;
            else if (this.FOV != null)
                len = InvDouble.Parse(this.FOV);
            return start + len;
        }
        public SphericalAngle GetAStart()
        {
            return SphericalAngle.FromDeg(this.getAStartDeg());
        }
        public SphericalAngle GetAEnd()
        {
            return SphericalAngle.FromDeg(this.getAEndDeg());
        }
        public SphericalAngle GetFOV()
        {
            return this.GetAEnd() - this.GetAStart();
        }

        public bool HaveUPZ()
        {
            return this.UserPanZero != null || ZeroPanIndex != null;
        }
        public SphericalAngle GetUPZ()
        {
            return SphericalAngle.FromDeg(this.UserPanZero != null ? InvDouble.Parse(this.UserPanZero) : 0.0);
        }

        public SphericalAngle GetZPI()
        {
            return SphericalAngle.FromDeg(this.ZeroPanIndex != null? InvDouble.Parse(this.ZeroPanIndex) : 0.0);
        }
        
        public SphericalArea[] GetScanAreas()
        {
            if (this.ScanAreas == null)
            {
                var yawMin = GetAStart();
                var yawMax = GetAEnd();
                // Without an area list, the yaw range is used for two areas, tilt 0 to 179.999 and
                // -180 to 0; a zero-zero yaw range becomes 0 to 180.
                if (yawMax.Deg == 0 && yawMin.Deg == 0)
                    yawMax = SphericalAngle.FromDeg(180.0);
                return new[]
                       {
                         new SphericalArea(yawMin, yawMax, SphericalAngle.FromDeg(0), SphericalAngle.FromDeg(179.999)),
                         new SphericalArea(yawMin, yawMax, SphericalAngle.FromDeg(-180), SphericalAngle.FromDeg(0))
                       };
            }
            var delim = this.ScanAreas.Contains(";") ? ';' : ',';
            var scanAreasStringArray = InvDouble.StringToDoubleList (this.ScanAreas, delim );
            var deltaangle = this.getAStartDeg()-2;
            // Extra values beyond a multiple of four are dropped.
            int count = scanAreasStringArray.Count & -4;
            var res = new SphericalArea[count/4];
            for (int rect = 0; rect < count; rect += 4)
            {
              // Shifts yawMin by whole turns into [start-2, start+358). With start 0, yaw 400 and
              // 30 become 40, and 30 is then raised past 40 to 390, so yawMax always ends up above
              // yawMin.
              double d = Math.Floor((scanAreasStringArray[rect]-deltaangle)/360)*360;
              double yawMin = scanAreasStringArray[rect] - d;
              double yawMax = scanAreasStringArray[rect+1] - d;
              for (;yawMax <= yawMin;yawMax += 360);
              res [rect/4] = SphericalArea.FromDegs
                (yawMin, yawMax, scanAreasStringArray[rect + 2],
                 scanAreasStringArray[rect + 3]);
            }
            return res;
        }
        public double[] GetTiltInfo()
        {
            if (this.TiltInfo == null)
                return null;
            return Array.ConvertAll<string, double>(this.TiltInfo.Split(','), InvDouble.Parse);
        }
        public double GetTReceiver()
        {
            // Defaults to 20.0 when no receiver value is stored.
            if (this.TReceiver == null)
                return 20.0;
            return InvDouble.Parse(this.TReceiver);
        }

    }
    public class C3DHeader:ScanParams
    {
        public string Name;
        public string F0;
        public string F1;
        public string F2;
        public string G;
        public string PrvName;
        public int PrvLength;
        /// <summary>
        /// -1 is the default, set unless a preview offset is assigned.
        /// </summary>
        public long PrvOffset = -1;

        public virtual string GetInfo ()
        {
          StringBuilder sb = new StringBuilder (1000);
          AppendInfo(sb);
          return sb.ToString ();
        }
        protected void AppendInfo(StringBuilder s)
        {
          AppendLine(s, "Name", this.Name);
          AppendLine(s, "Date", this.ScanTime);
          AppendLine(s, "Scanner Id", this.ScannerId);
          AppendLine(s, "ZENDENIX", this.PrvName);
          AppendLine(s, "Config", this.ConfigName);
          AppendLine(s, "HDens", this.HDens);
          AppendLine(s, "VDens", this.VDens);
          AppendLine(s, "FreqRatio", this.FreqRatio);
          AppendLine(s, "FOV", this.FOV);
          AppendLine(s, "AStart", this.AngleStart);
          AppendLine(s, "AEnd", this.AngleEnd);
          AppendLine(s, "IsFullVolume", this.FullScan);
          AppendLine(s, "UserPanZero", UserPanZero);
          AppendLine(s, "ZeroPanIndex", ZeroPanIndex);
          AppendLine(s, "ScanAreas", this.ScanAreas);
          AppendLine(s, "TiltInfo", this.TiltInfo);
          AppendLine(s, "TReceiver", this.TReceiver);
        }
        void AppendLine (StringBuilder s, string name, string val)
        {
          // Null or empty values are left out, so the text lists only fields that are set.
          if (val != null && val != "")
            s.AppendFormat ("{0}={1}\r\n", name, val);
        }
    }


    public class SyviVio : C3DHeader
    {
      int MaxNPass = 10;
      public string[,] T;
      public bool[] PassStarted;                      // Начат ли заход F_i
      public int[,] passinfo;                         // информация о заходе F_i:
                                                      // a0, a1, npts, nsect
                                                      // a0 - угол начала, тики
                                                      // a1 - угол конца, тики

      public long LogOffset = -1;
      public int LogLength;
      /// <summary>
      /// The order of this list gives the column order of T.
      /// </summary>
      public static TSensor[] C3DCommentsTempNames = new TSensor[] 
        { TSensor.Contrast,
          TSensor.Lamp1, TSensor.Lamp2, 
          TSensor.CPU,
          TSensor.Laser,
          TSensor.OpticBlock350, TSensor.OpticBlock650 };
      public List <string> PhotoShots = new List<string> ();
      public SyviVio()
      {
        // Row 0 of T holds start values and row 1 end values, one column per sensor.
        T = new string[2, C3DCommentsTempNames.Length];
        passinfo = new int[MaxNPass, 4];
        PassStarted = new bool [MaxNPass];
      }
      public override string GetInfo()
      {
        StringBuilder sb = new StringBuilder (8000);
        AppendInfo(sb);
        // Only the first three sensor columns are printed, start then end.
        for (int iT = 0; iT < 3; iT++)
          for (int SE = 0; SE < 2; SE++)
            sb.AppendFormat("T[{0},{1}]={2}\r\n", SE == 0 ? "Start" : "End", iT, this.T[SE, iT]);
        double hstep0 = this.GetHRes().UnitsPerPoint;
        double vstep = this.GetVRes().UnitsPerPoint;
        double ratiofreq = this.GetFreqRatio();
        // Pass 0 uses the base horizontal step, and the other passes use it scaled by the
        // frequency ratio when one is given.
        double hstep1 = ratiofreq == 0 ? hstep0 : hstep0 * ratiofreq;
        double npergr = Const.UNITS_PER_CIRCLE / vstep;
        double gr2tik = Const.UNITS_PER_CIRCLE / 360;
        for (int ipass = 0; ipass < MaxNPass; ipass++)
        {
          double stepx = ipass == 0 ? hstep0 : hstep1;
          if (PassStarted[ipass])
          {
            int np = passinfo[ipass, 2];
            int p0 = passinfo[ipass, 0];
            int p1 = passinfo[ipass, 1];
            sb.AppendFormat("For pass F{0}: NPoints={1},NSect={2},a0={3:F3}\r\n",
              ipass, np, passinfo[ipass, 3],
              p0 / gr2tik);
            // Forecast end: np divided by points per turn gives the number of lines; that times
            // the horizontal step is the pan advance in ticks, and dividing by ticks per degree
            // gives degrees.
            sb.AppendFormat("End Angle: Forecast: {0:F3}, Actual: {1:F3}\r\n", (p0 + np / npergr * stepx) / gr2tik,
              p1 / gr2tik);
          }
        }
        return sb.ToString ();
      }
    }
    #endregion


    /// <summary>
    /// Base for processors that handle one file section per call; WorkSect tells whether the
    /// section goes into the output, and lastPan carries the previous pass end across calls.
    /// </summary>
    public abstract class MFProcSection : MFProcess
    {
        /// <summary>
        /// Прочитать секцию и ее параметры
        /// </summary>
        /// <param name="tag">Тэг секции</param>
        /// <param name="len">Длина секции</param>
        /// <param name="src">Поток</param>
        /// <param name="WorkSect">Эта секция должна входить в окончательный файл</param>
        /// <param name="lastPan">Предыдущий заход</param>
        public abstract void ProcessSection(int tag, int len, MFC3DFile src, out bool WorkSect,
                                            ref int lastPan);
        public abstract void Abort();
    }
}

namespace melvania.processing.mflib.common
{
    /// <summary>
    /// Base for processors fed one MFPtsLine per call, as MFFindContrastLine is.
    /// </summary>
    public abstract class MFProcessCheckedPoint : MFProcess
    {
        public abstract void Process(MFPtsLine pts);
        public abstract void Abort();
    }
}

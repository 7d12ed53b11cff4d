/*
 * Sits between the C3D reader and the per-area point processors of one subscene. Conv lines are
 * first checked against the mirror ranges of the reflection markers. A completed pass over a
 * marker yields a per-frequency distance offset, optionally reduced by a temperature or amplitude
 * polynomial, and that offset is added to each later point's distance before the points go to the
 * areas. Section selection, completion and next-angle requests are merged across the areas, with
 * marker ranges forced into the requested angle segment. SetNPass must run before lines arrive,
 * because the frequency map it loads indexes the points.
 */
using System;
using melvania.processing.mflib.common;
using melvania.CorrLib;
using melvania.lib.Interfaces;
using melvania.lib.Gen;
using norlania.lib.math;
using System.Collections.Generic;

namespace melvania.processing.mflib.readc3d
{
    /// <summary>
    /// Processes 3D points: sets marker if met, transmits points to
    /// proper processing
    /// </summary>
    public class MFSingleProcessPoint : MFProcessPoint
    {
        /// <summary>
        /// Per-area states: WantSect and NextAngle skip any area whose state is WRONGPASS or above,
        /// and Process feeds only ACTIVE areas.
        /// </summary>
        const int AREA_ACTIVE = 0;
        const int AREA_WRONGSECTION = 1;
        const int AREA_WRONGPASS = 2;
        const int AREA_COMPLETE = 3;

        private RayInfoEx m_conf;
		private int m_currpass = -1;

        // Frequencies, processed on current pass
        private int[] m_fidx;
        private int m_nfreq;

        // Areas, processing points
        private MFProcessPoint[] m_Areas;
        private int m_nAreas;
        private int[] m_activeAreas;
        /// <summary>
        /// Whether each area wanted the previous line; a false entry makes Process report a jump to
        /// that area.
        /// </summary>
        private bool[] m_lastGood;

        // Reflection Markers, detected on current scan
        private RMarker[,] m_Marker;
        private int[] m_MAngles;
        private int m_nMark;

        /// <summary>
        /// The marker currently used for each frequency (-1 until one is chosen), and the average
        /// amplitude it had when chosen.
        /// </summary>
        private int[] m_ActiveMarker;
        private double[] m_AM_amp;

        private double[] m_AmpCorr;
        private double[] m_DistCorr;

        /// <summary>
        /// Buffer returned by NextAngle; every call overwrites and returns this same array.
        /// </summary>
        private int[] m_RetAngle;

        private bool m_printStat;

        private SphericalRayDeflector ray;

        public static string PtsFileName;
        /// <summary>
        /// Opened at construction only when the static PtsFileName is set at that moment; DoClose
        /// disposes it.
        /// </summary>
        System.IO.StreamWriter ptw = string.IsNullOrEmpty(PtsFileName) ? null : new System.IO.StreamWriter(new System.IO.FileStream(PtsFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite));

        public List<ReflMarkerInfo> RMarkerInfo = new List<ReflMarkerInfo>();

        /// <summary>
        /// Constructor. Creates one MFSingleProcessPoint object per subscene
        /// </summary>
        /// <param name="conf">RayInfo object, describing properties of this subscene</param>
        /// <param name="_printStat">Whether marker statistics are printed on close</param>
        public MFSingleProcessPoint(RayInfoEx conf, bool _printStat)
        {
            m_printStat = _printStat;
            m_conf = conf;
            m_currpass = -1;

            m_nfreq = conf.NFreqs();

            IRayDeflector defl = conf.Deflector;
            ray = defl as SphericalRayDeflector;


            int[] marks = defl.GetMarkerAngles();
            // Without marker angles m_nMark stays 0, so the marker table has no columns and
            // Process skips TestMarkers.
            if(marks != null)
            {
                // Cloned so the scaling does not write into the array the deflector returned.
                marks = (int[])marks.Clone();
                for(int i = 0; i < marks.Length; i++)
                    marks[i] = MyMath.IRound(marks[i] * 207.1261234567901); // 2^28 / (360 * 3600)
                m_MAngles = marks;
                // Angles come in start/end pairs, so an array of 6 entries describes 3 markers.
                m_nMark = m_MAngles.Length/2;
            }

            m_Marker = new RMarker[m_nfreq, m_nMark];

            for(int n = 0; n < m_nfreq; n++)
                for(int i = 0; i < m_nMark; i++)
                    m_Marker[n, i] = new RMarker();

            m_Areas = new MFProcessPoint[0];
            m_nAreas = 0;

            m_ActiveMarker = new int[m_nfreq];
            m_AM_amp = new double[m_nfreq];
            m_AmpCorr = new double[m_nfreq];
            MDistCorr = new double[m_nfreq];

            // Neutral start: no distance offset, a unit amplitude factor and no active marker.
            for(int n = 0; n < m_nfreq; n++)
            {
                m_AM_amp[n] = MDistCorr[n] = 0;
                m_AmpCorr[n] = 1;
                m_ActiveMarker[n] = -1;
            }

            m_RetAngle = new int[4];
        }

        public double[] MDistCorr
        {
            get {return m_DistCorr;}
            set {m_DistCorr = value;}
        }

        public void SetMarkerLog()
        {
            for(int n = 0; n < m_nfreq; n++)
            {
                for(int i = 0; i < m_nMark; i++)
                {
                    m_Marker[n, i].SetSaveLog();
                }
            }
        }


        /// <summary>
        /// Adds one area considered in one scan, to digest this scan's data.
        /// </summary>
        public void AddArea(MFProcessPoint area)
        {
            // Grows by copying into a new array one entry longer; every area, including those
            // added earlier, is reset to ACTIVE with no previous good line.
            MFProcessPoint[] ap = new MFProcessPoint[m_nAreas + 1];
            for (int i = 0; i < m_nAreas; i++)
                ap[i] = m_Areas[i];
            ap[m_nAreas] = area;
            m_Areas = ap;
            m_nAreas ++;

            m_activeAreas = new int[m_nAreas];
            m_lastGood = new bool[m_nAreas];
            for (int i = 0; i < m_nAreas; i++)
            {
                m_activeAreas[i] = AREA_ACTIVE;
                m_lastGood[i] = false;
            }


        }

        public override void SetNPass(int np)
        {
            this.m_currpass = np;
            m_fidx = m_conf.FreqsForPass(np);

            // Areas receive the same pass number so each can load its own per-pass state.
            foreach(MFProcessPoint mpp in m_Areas)
                mpp.SetNPass(np);
        }

        /// <summary>
        /// Test current scan for mirror position to be close to beginning ar ending angles of the Marker
        /// If it is close, computes all characteristics of marker reflectance from the angle and
        /// sets the current marker, if it is bittner one, as active. Also sets amplitude correcion factor
        /// </summary>
        /// <param name="amp">Amplitude for given scan</param>
        /// <param name="mir">Mirror measurement from the scan</param>
        /// <param name="az">Temperature</param>
        /// <returns>If scan can be possibly used, returns true</returns>
        public bool TestMarkers(AmpDistPT[] pt, int mir, int az, CorrectorVD[] crx, bool printStat = false)
        {
            bool needed = false;
            // L limits the loops to frequencies present both in the pass map and in this line's
            // points.
            int L = Math.Min(m_fidx.Length, pt.Length);
            for(int i = 0; i < m_nMark; i++)
            {
                // Inside the marker's circular range, the amplitude and distance of each frequency
                // are accumulated into that marker and the line is reported as needed.
                if (AngleMath.AngleInsideCircular(mir, m_MAngles[2 * i],
                                                       m_MAngles[2 * i + 1]))
                {
                    needed = true;
                    for (int l = 0; l < L; l++)
                    {
                        int k = m_fidx[l];
                        m_Marker[k, i].AddPoint(pt[l].Amp, pt[l].Dist);
                    }
                }
                else
                {
                    // Trying to close Marker
                    bool fullmarka = m_Marker[m_fidx[0], i].CloseCoil();
                    // Outside the range, every frequency's marker is closed, but only the first
                    // frequency's result decides whether the completed passage is evaluated.
                    for (int l = 1; l < L; l++)
                    {
                        m_Marker[m_fidx[l], i].CloseCoil();
                    }

                    if (fullmarka)
                    {
                        for (int j = 0; j < L; j++)
                        {
                            int k = m_fidx[j];
                            double amp = m_Marker[k, i].AmpAvg;
                            double ph = m_Marker[k, i].PhAvg;
                            // A marker is taken when it is already this frequency's active one, or
                            // when its average amplitude beats the active one's and stays below
                            // 20000. The brightest such marker therefore wins, and the active one
                            // is refreshed on every passage.
                            if (i == m_ActiveMarker[k] ||
                                amp > m_AM_amp[k] && amp < 20000)
                            {
                                IRayCorrData rcd = m_conf.Corrector(k);
                                m_ActiveMarker[k] = i;
                                m_AM_amp[k] = amp;

                                double[] mcd = rcd.MarkerData;

                                // Four-slot coefficient arrays padded with zeros, so ComputeCubic
                                // can always read indices 0 to 3; shorter data becomes a
                                // lower-order polynomial.
                                double[] rmTempReceiverCorr = new double[4] { 0, 0, 0, 0 };
                                double[] rmTempLaseCorr = new double[4] { 0, 0, 0, 0 };
                                double[] rmAmpCorr = new double[4] { 0, 0, 0, 0 };
                                double tl_offset = 24.0;
                                double rmTL_off = 0, rmTL_Amp = 0, rmTL_Per = 0;

                                bool qamp = false, qazi = false, qamptl = false;

                                // test if we have last imaging and have temperature correction for receiver
                                if (j == L - 1)
                                {
                                    // Only the last frequency of the pass picks a correction
                                    // model. RMCorrTRC (receiver temperature) takes precedence,
                                    // then RMCorrA (amplitude), then RMCorrTL (laser temperature),
                                    // and a coefficient array that is too short throws.
                                    if (rcd.RMCorrTRC != null)
                                    {
                                        var len1 = rcd.RMCorrTRC.Length;
                                        if (len1 >= 2)
                                        {
                                            qamp = true;
                                            for (int m = 0; m < len1; m++)
                                                rmTempReceiverCorr[m] = rcd.RMCorrTRC[m];
                                        }
                                        else
                                            throw new Exception(string.Format("RMCorrTRC length invalid. Expecting >=2, observing {0}", len1));
                                    }
                                    else if (rcd.RMCorrA != null)
                                    {
                                        var len1 = rcd.RMCorrA.Length;
                                        if (len1 >= 2)
                                        {
                                            qazi = true;
                                            for (int m = 0; m < len1; m++)
                                                rmAmpCorr[m] = rcd.RMCorrA[m];
                                        }
                                        else
                                            throw new Exception(string.Format("RMCorrA length invalid. Expecting >=2, observing {0}", len1));
                                    }
                                    else if (rcd.RMCorrTL != null)
                                    {
                                        int len1 = rcd.RMCorrTL.Length;
                                        qamptl = true;
                                        // RMCorrTL holds the sine amplitude, offset and period
                                        // first and the cubic coefficients after them, so four
                                        // entries give only a constant term.
                                        if (len1 >= 3)
                                        {
                                            rmTL_Amp = rcd.RMCorrTL[0];
                                            rmTL_off = rcd.RMCorrTL[1];
                                            rmTL_Per = rcd.RMCorrTL[2];

                                            for (int m = 0; m < len1 - 3; m++)
                                                rmTempLaseCorr[m] = rcd.RMCorrTL[m + 3];
                                        }
                                        else
                                            throw new Exception(string.Format("RMCorrTL length invalid. Expecting >=3, observing {0}", len1));
                                    }
                                }



                                double wl = rcd.WaveLength;
                                if (mcd != null)
                                {
                                    // The amplitude factor is the reference amplitude divided by
                                    // the measured average.
                                    m_AmpCorr[k] = mcd[3 * i] / amp;
                                    double phe = mcd[3 * i + 1] + rcd.ZPhase;
                                    // cfac converts the reference into the fixed-point phase units
                                    // in which 2^32 spans one wavelength; e.g. a wavelength of
                                    // 2^20 gives a cfac of 4096.
                                    double cfac = (double)(1L << 32) / wl;

                                    phe *= cfac;

                                    // The offset that, added to a measured distance, moves the
                                    // marker's average phase onto its reference.
                                    MDistCorr[k] = phe - ph;

                                    double dataMirTmpCorr = 0, dataRecTmpCorr = 0, dataTlCorr = 0;
                                    if (j == L - 1)
                                    {
                                        RMarker currMa1 = m_Marker[k, i];
                                        if (qazi)
                                        {
                                            dataMirTmpCorr = ComputeCubic(rmAmpCorr, currMa1.AmpAvg);
                                        }else if (qamp)
                                        {
                                            // In this branch crx must hold at least L entries,
                                            // because it is indexed by j; the receiver temperature
                                            // is the input to the cubic.
                                            dataRecTmpCorr = ComputeCubic(rmTempReceiverCorr, crx[j].m_TempReceiver); // hardcode!!!!
                                        } else if (qamptl)
                                        {
                                            double teml = crx[j].m_TempLaser;
                                            // The laser-temperature correction is a cubic in the
                                            // temperature above 24, plus a sine term built from
                                            // the first three RMCorrTL values.
                                            dataTlCorr = ComputeCubic(rmTempLaseCorr, teml - tl_offset) + 
                                                rmTL_Amp * Math.Sin((teml - rmTL_off) * rmTL_Per);// laser head temp offset
                                        }

                                        // The modelled correction is in reference units, so it is
                                        // scaled by cfac before being subtracted; the applied
                                        // offset is also summed on the marker.
                                        MDistCorr[k] -= (dataRecTmpCorr + dataMirTmpCorr + dataTlCorr) * cfac;
                                        m_Marker[k, i].PhCorrSum += MDistCorr[k];
                                    }                                       
                                }
                            }
                        }
                    }
                }
            }
            return needed;
        }


        /// <summary>
        /// Evaluates c0 + c1 x + c2 x^2 + c3 x^3 from a four-entry array; e.g. {1, 2, 0, 0} at x =
        /// 3 gives 7.
        /// </summary>
        private double ComputeCubic(double [] _corrData, double x)
        {
            double retVal = _corrData[3] * x * x * x + _corrData[2] * x * x + 
                _corrData[1] * x + _corrData[0];
            return retVal;
        }


        public override bool WantSect(C3DSectHeader head)
        {
            // Areas in WRONGPASS or COMPLETE keep their state. Every other area becomes ACTIVE or
            // WRONGSECTION by its own answer, and the result is true if any area wants the
            // section.
            bool retval = false;
            for(int i = 0; i < m_nAreas; i++)
            {
                if(m_activeAreas[i] >= AREA_WRONGPASS)
                    continue;
                if(m_Areas[i].WantSect(head))
                {
                    m_activeAreas[i] = AREA_ACTIVE;
                    retval = true;
                    continue;
                }
                m_activeAreas[i] = AREA_WRONGSECTION;
            }
            return retval;
        }

        public override int[] NextAngle(int[] val)
        {
            // Kind 2 means no answer yet; each area result is kind, segment start, segment end and
            // border. The smallest border over all answering areas is kept and the smallest kind
            // wins. Equal kind-0 segments are intersected and equal negative-kind segments are
            // united; for other equal kinds the first segment stays.
            int retkind = 2;
            int bord = Int32.MaxValue;
            int seg0 = 0, seg1 = 0;
            int v0 = val[0];
            for(int i = 0; i < m_nAreas; i++)
            {
                if(m_activeAreas[i] >= AREA_WRONGPASS)
                    continue;
                int[] rets = m_Areas[i].NextAngle(val);
                if(rets == null || rets[0] == 2)
                    continue;
                bord = Math.Min(rets[3], bord);

                if(retkind < rets[0])
                    continue;
                if(retkind > rets[0])
                {
                    retkind = rets[0];
                    seg0 = rets[1];
                    seg1 = rets[2];
                    continue;
                }
                if(retkind == 0)
                {
                    IntersetSeg(ref seg0, ref seg1, v0, rets[1], rets[2]);
                    continue;
                }

                if(retkind < 0)
                {
                    UniteSeg(ref seg0, ref seg1, v0, rets[1], rets[2]);
                    continue;
                }
            }
            // A kind-0 result is cut against the markers. If the current angle lies inside a
            // marker, that whole marker range is returned as kind -1 with no border; otherwise the
            // segment is intersected with the gap from the marker's end to its start, which keeps
            // it out of the marker.
            if(retkind == 0)
            {
                for(int i = 0; i < this.m_nMark; i++)
                {
                    int p0 = m_MAngles[2*i];
                    int p1 = m_MAngles[2*i+1];

                    if(AngleMath.AngleInsideCircular(v0, p0, p1))
                    {
                        seg0 = p0;
                        seg1 = p1;
                        bord = Int32.MaxValue;
                        retkind = -1;
                        break;
                    }
                    IntersetSeg(ref seg0, ref seg1, v0, p1, p0);
                }
            }

            // Null when no area gave a usable answer.
            if (retkind == 2) return null;

            m_RetAngle[0] = retkind;
            m_RetAngle[1] = seg0;
            m_RetAngle[2] = seg1;
            m_RetAngle[3] = bord;

            return m_RetAngle;
        }


        /// <summary>
        /// Shrinks [mir0, mir1] around v0 to its overlap with [p0, p1]. The distances back to the
        /// starts and forward to the ends are taken modulo 2^28 and the smaller of each is kept;
        /// e.g. v0 100, current [50, 300] and new [80, 500] give [80, 300].
        /// </summary>
        private static void IntersetSeg(ref int mir0, ref int mir1, int v0, 
            int p0, int p1)
        {
            int t1 = (v0 - p0) & 0x0FFFFFFF,
                t1b = (p1 - v0) & 0x0FFFFFFF,
                c0 = (v0 - mir0) & 0x0FFFFFFF,
                c1 = (mir1 - v0) & 0x0FFFFFFF;

            mir0 = Const.ExpandAngleSign(v0 - Math.Min(t1, c0));
            mir1 = Const.ExpandAngleSign(v0 + Math.Min(t1b, c1));
        }

        /// <summary>
        /// Widens [mir0, mir1] around v0 to cover [p0, p1] by keeping the larger distances; the
        /// same example gives [50, 500]. If the two sides together reach a full turn, the whole
        /// range from -2^27 to 2^27 - 1 is returned.
        /// </summary>
        private static void UniteSeg(ref int mir0, ref int mir1, int v0, 
            int p0, int p1)
        {
            int t1 = (v0 - p0) & 0x0FFFFFFF,
                t1b = (p1 - v0) & 0x0FFFFFFF,
                c0 = (v0 - mir0) & 0x0FFFFFFF,
                c1 = (mir1 - v0) & 0x0FFFFFFF;

            c0 = Math.Max(c0, t1);
            c1 = Math.Max(c1, t1b);

            if (c0 + c1 >= 0x0FFFFFFF)
            {
                mir0 = -1 << 27;
                mir1 = (1 << 27) - 1;
                return;
            }

            mir0 = Const.ExpandAngleSign(v0 - c0);
            mir1 = Const.ExpandAngleSign(v0 + c1);
        }

        public override void Process(MFPtsLineType type, AmpDistPT[] pt, int ax, int ay,
            bool qjmp, int[] pts, int hfind, out bool wantIt, CorrectorVD[] crx = null)
        {
            wantIt = false;

            // For Conv lines, markers are tested with ax as the mirror angle. Each point's
            // distance then gets its frequency's offset, applied in place to the caller's array
            // and after marker accumulation, so markers see uncorrected distances. pt must not be
            // longer than the pass map.
            if(type == MFPtsLineType.Conv)
            {
                if(m_nMark != 0)
                    wantIt = this.TestMarkers(pt, ax, ay, crx);
                for(int i = 0; i < pt.Length; i++)
                {
                    if(pt[i].Amp < 0)
                        throw new Exception("Negative amplitude in MFProcessPoint");
                    pt[i].Dist += this.MDistCorr[m_fidx[i]];
                }
            }

            for(int i = 0; i < m_nAreas; i++)
            {
                if(m_activeAreas[i] != AREA_ACTIVE)
                {
                    m_lastGood[i] = false;
                    continue;
                }

                // An area that did not want the previous line is told this line jumps, so it does
                // not join the two lines.
                bool lqjmp = qjmp ? true : !m_lastGood[i];

                bool cwantIt;
                m_Areas[i].Process(type, pt, ax, ay, lqjmp, pts, hfind, out cwantIt, crx);
                m_lastGood[i] = cwantIt;
                if(cwantIt)
                    wantIt = true;
                // Completed areas are excluded from later sections, angle requests and lines.
                if(m_Areas[i].IsComplete)
                    m_activeAreas[i] = AREA_COMPLETE;
            }

            // When all areas are complete, this processor ends itself.
            if(MFProcess.IsArrayComplete(m_Areas))
                EndProcess();
        }

        public override void DoClose()
        {
            if(m_Areas != null)
                foreach(MFProcessPoint mpp in m_Areas)
                    mpp.EndProcess();
            
            // Statistics cover only the current pass's frequencies; the wavelength divided by 2^32
            // is the length of one phase unit, matching the scaling in TestMarkers.
            if (m_printStat && m_fidx != null)
                for (int i = 0; i < m_fidx.Length; i++)
                    for (int j = 0; j < m_nMark; j++)
                    {
                        int k = m_fidx[i];
                        IRayCorrData rcd = m_conf.Corrector(k);
                        double[] mcd = rcd.MarkerData;
                        LogWin.Default.Log.WriteLine("Frequency {0} Marker {1}:", k, j);
                        var r = m_Marker[k, j].PrintStatistics(rcd.WaveLength / 4.294967296E9, mcd == null ? 0 : mcd[3 * j], mcd == null ? 0 : mcd[3 * j + 1], rcd.ZPhase);
                        if (r != null)
                        {
                            r.FreqIdx = k;
                            r.MarkerIdx = j;
                            this.RMarkerInfo.Add(r);
                        }
                    }

            if (ptw != null) { ptw.Dispose(); ptw = null; }
        }

        public double[,] GetMarkerInfo()
        {
            if(m_nMark == 0)
                return null;
            // One row per frequency and three columns per marker, filled with the average
            // amplitude and the average phase minus ZPhase. The third column, and the rows of
            // frequencies outside the pass, stay zero. SetNPass must have run first.
            double[,] rv = new double[m_nfreq, m_nMark*3];
            for(int i = 0; i < m_fidx.Length; i++)
                for(int j = 0; j < m_nMark; j++)
                {
                    int k = m_fidx[i];
                    IRayCorrData rcd = m_conf.Corrector(k);
                    m_Marker[k, j].GetAverage(rcd.WaveLength/4.294967296E9,
                        out rv[k, 3*j],
                        out rv[k, 3*j+1]);
                    rv[k, 3*j+1] -= rcd.ZPhase;
                }
            return rv;
        }



        public override void Abort()
        {
            if(m_Areas != null)
            {
                foreach(MFProcessPoint mpp in m_Areas)
                    mpp.Abort();
                // Cleared so that DoClose does not end the aborted areas.
                m_Areas = null;
            }
        }

        /// <summary>
        /// One statistics entry per marker for frequency fr, each tagged with its frequency and
        /// marker index.
        /// </summary>
        public System.Collections.Generic.List<MarkerStatistics> GetMarkerLog(int fr)
        {
            var rv = new System.Collections.Generic.List<MarkerStatistics>();
            IRayCorrData rcd = m_conf.Corrector(fr);
            double wl = rcd.WaveLength / 4.294967296E9;
            double corr = rcd.ZPhase;
            for (int i = 0; i < m_nMark; i++)
            {
                MarkerStatistics ms = m_Marker[fr, i].GetStatistics(wl, corr);
                ms.Freq = fr;
                ms.Mrk = i;
                rv.Add(ms);
            }
            return rv;
        }

    }
}

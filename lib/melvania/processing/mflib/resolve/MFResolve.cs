/*
 * Turns lines of multi-frequency amplitude/phase points into distances and passes each resolved
 * line to every added MFProcessResolvedPoints, optionally dumping per-channel details to an
 * ITBProc. For Conv lines, Process flags points whose last-two-channel amplitude ratio lies
 * outside the dominant histogram window and optionally median-smooths low-frequency phases.
 * FillTrace then tracks competing ambiguity hypotheses along each run of valid points, and
 * ImproveLine keeps the cheapest path. The result is shifted by whole cycles toward the central
 * distance, scaled, given noise and amplitude-corrected. AmpDist lines are copied unchanged.
 */
using System;
using System.Linq;
using System.Diagnostics;
using melvania.lib.Gen;
using norlania.lib.math;
using melvania.CorrLib;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.resolve
{
    public class MFResolve : MFProcessCheckedPoint        // resolving processor
    {
        //
        private const int LACNT = 4097;
        //
        // Noise model:
        // sigma^2 = Noise0 + (Noise1 + Noise2*N)*N,          N = Amplitude^-1,  - noise dependence on amplitude
        //
        private const double SmoothFrLimit = 100; // MHz      - bellow this frequency 'zero' benchmarks are smoothed before processing

        private const bool SaveHist = false;

        // input
        RayInfoEx m_corr;                   // Antenna Configuration Info
        int[] m_wl;                         // Calibration Wave Length
        int m_nf;                           // Num of frequencies in line
        int m_mainfr;                       // Main frequency - frequency for zero offset

        // Resolver - global setup
        MFResolver m_mfr;
        double m_CStep = 0.25;              // step for defect increment, lambdas/freq., (0.25 is RMS-error for 16bit compasion)
        double m_CStepCF = 1.0;             // cf for step for defect increment, (dimensionless, CStep*CStepCF - real weight)

        //              AUXILIARY

        double m_CentralDistance;           // Needed for taking into account central transit and MSR-like phase wraps
        int m_SmoothLF = 1;                 // Smooth radius for Low Frequency algorithm (0 - no smoothing; 1 - 3 pt; 2 - 5 pt; ... )

        // Noise problem
        double[] m_NoiseCorrection;         // array, containing precalculated noise corrections

        // Ambiguity resolver
        double m_MaxResolveDist = 2000e6;   // area for resolving ambiguity  (set from noise correction data in constructor)
        /// <summary>
        /// Maximum number of hypotheses kept per point; it sizes m_W and the second dimension of
        /// m_prev and m_TLine.
        /// </summary>
        int MAXNWAYS = 4;                   // max numbers of ways allowed
        /// <summary>
        /// Phases of the last valid point seen; FillTrace derives per-channel increments from it
        /// into m_dphx, and the dump section in Process overwrites it.
        /// </summary>
        int[] m_phx;                        // fixed spectrum
        int[] m_dphx;                       // difference between adjacent channels phases
        int m_seed = 123456789;             // random number seed
        /// <summary>
        /// Weighted histogram of the packed amplitude ratio; it is never reset in this class, so it
        /// accumulates over every line processed.
        /// </summary>
        double[] m_acnt;                    // histogram for noise statistics
        SysaVio.ResolveAlgorithm m_Algorithm = SysaVio.ResolveAlgorithm.rFull;

        int m_NPT;                          // internal array size by time
        double[] m_W;                       // way weight
        int[,] m_prev;                      // way reference to previous
        double[,] m_TLine;                  // defectcmd for every time and every way (coded in pseudo-phase way - in boundaries [0,1])
        double[] m_T0;                      // defectcmd for selected way

        // Output
        ITBProc m_tbproc;                            // trace base output
        MFProcessResolvedPoints[] m_proc;            // any number of MFProcessResolvedPoints - for output
        MFResolvedPtsLine m_line;

        // auxiliary
        IRayCorrData m_mcrMain;
        CorrectorVD m_cvdMain;

        static int m_pline;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="_corr">used without setting DistAngles</param>
        public MFResolve(RayInfoEx _corr)
        {
            m_corr = _corr;
            m_nf = _corr.NFreqs();

            m_mfr = _corr.GetResolver();

            m_CStep = m_mfr.GetMinErr();

            m_NPT = 0;                          // internal arrays size by time
            m_wl = new int[m_nf];               // Phase Calibration for given mode
            m_phx = new int[m_nf];              // fixed spectrum
            m_dphx = new int[m_nf];
            m_acnt = new double[LACNT];
            m_W = new double[MAXNWAYS];

            m_mainfr = 0;
            // The main channel is the one with the shortest calibration wavelength; with
            // wavelengths 300, 120 and 500 it is channel 1.
            for (int i = 0; i < m_nf; i++)
            {
                m_wl[i] = m_corr.Corrector(i).WaveLength;
                if (m_wl[i] < m_wl[m_mainfr])
                    m_mainfr = i;
            }
            m_mcrMain = m_corr.Corrector(m_mainfr);
            // This operation must be performed when creating MFResolve object because correction must be defined 
            // before line starts. SetDist may be also called before line starts because it is not used during line simulation.
            m_cvdMain = new CorrectorVD(m_mcrMain);


            // Only elements 1 to 5 are read later; elements 1 to 3 are squared below so the noise
            // model sees variance coefficients, while element 4 is also used as a distance limit
            // in CorrectNoise.
            m_corr.GetNoiseCorrecction(out m_MaxResolveDist, out m_NoiseCorrection);
            if (m_NoiseCorrection != null)
            {
                m_NoiseCorrection = (double[])m_NoiseCorrection.Clone();
                for (int i = 1; i <= 3; i++)
                    m_NoiseCorrection[i] *= m_NoiseCorrection[i];
            }

            // Starts with no outputs; AddProcessor appends them.
            m_proc = new MFProcessResolvedPoints[0];
        }

        public void AddProcessor(MFProcessResolvedPoints _proc)
        {
            // Copies into an array one element longer, so processors are called in the order they
            // were added.
            int n = m_proc.Length;
            MFProcessResolvedPoints[] newproc = new MFProcessResolvedPoints[n + 1];
            for (int i = 0; i < n; i++)
                newproc[i] = m_proc[i];
            newproc[n] = _proc;
            m_proc = newproc;
        }

        public void SetTBProc(ITBProc rsproc)
        {
            m_tbproc = rsproc;
        }

        public override void Process(MFPtsLine pts)
        {
            if (IsComplete) return;
            m_pline--;
            int ntpts = pts.NPts;
            // Working arrays only grow: a longer line reallocates them, and a shorter one reuses
            // them through Realloc.
            if (m_line == null || ntpts > m_NPT)
            {
                m_line = new MFResolvedPtsLine(ntpts, pts.X0, pts.DX);
                m_NPT = ntpts;
                m_prev = new int[m_NPT, MAXNWAYS];
                m_TLine = new double[m_NPT, MAXNWAYS];
                m_T0 = new double[m_NPT];
            }
            else
                m_line.Realloc(ntpts, pts.X0, pts.DX);

            int[] gpts = pts.Points;
            int lpt = pts.LPt;

            // Each point is flag, x, y, then an amplitude/phase pair per channel, so toff is the
            // amplitude of the last channel and toff - 2 that of the channel before it.
            int toff = lpt - 2;
            const double LOW_FR = 0.25;

            if (pts.Type == MFPtsLineType.Conv)
            {
                // Ratio keys are offset so that a ratio equal to LOW_FR maps to key 0; only keys 0
                // to LACNT - 1 are counted, weighted by the two amplitudes.
                int fphase = MyMath.FPack15bitX(LOW_FR);
                #region Find distinguished between near points "in" and "out" and save results in 32768-channel

                if (m_nf > 1)
                {
                    for (int i = 0; i < ntpts; i++)
                    {
                        if ((gpts[i * lpt] & 2) != 0)       // double check  .  LPF success
                        {
                            double f0 = gpts[i * lpt + toff];
                            double f1 = gpts[i * lpt + toff - 2];
                            if (f0 != 0 && f1 != 0)
                            {
                                int key = MyMath.FPack15bitX(f0 / f1) - fphase;
                                if (key >= 0 && key < LACNT)
                                    m_acnt[key] += f0 + f1;
                            }
                        }
                    }

                    // sliding window
                    double mmm = 0;
                    // mm equals the sum of the 401 bins ending at k minus the sum of bins 0 to
                    // 400, so the largest mm marks the heaviest 401-bin window. mindex1 stays 0
                    // unless some later window outweighs the first one.
                    int mindex1 = 0;
                    int width9 = 400;
                    double mm = 0;
                    for (int k = width9 + 1; k < LACNT; k++)
                    {
                        mm += m_acnt[k] - m_acnt[k - width9 - 1];
                        if (mm > mmm)
                        {
                            mindex1 = k;
                            mmm = mm;
                        }
                    }

                    if (mindex1 > 0)
                        for (int k = 0; k < ntpts; k++)
                        {
                            if ((gpts[k * lpt] & 2) != 0)       // double check  .  LPF success
                            {
                                // Amplitudes are summed over up to five neighbours (k - 2 to k +
                                // 2, clipped at the ends) using their upper 16 bits. 0x8000 is set
                                // and then cleared when the smoothed ratio falls inside the
                                // heaviest window, so it stays on points outside it or with a zero
                                // sum.
                                int f0 = 0;
                                int f1 = 0;
                                for (int jj = k - 2; jj <= k + 2; jj++)
                                    if (jj >= 0 && jj < ntpts)
                                    {
                                        f0 += gpts[jj * lpt + toff] >> 16;
                                        f1 += gpts[jj * lpt + toff - 2] >> 16;
                                    }
                                gpts[k * lpt] |= 0x8000;

                                if (f0 != 0 && f1 != 0)
                                {
                                    int key = MyMath.FPack15bitX((double)f0 / (double)f1) - fphase;
                                    if (key >= (mindex1 - width9) && key <= mindex1)
                                        gpts[k * lpt] &= ~0x8000;
                                }
                            }
                        }
                }
                #endregion

                #region Smooth Phase Graphs in LowFrequency cahannels
                // Smoothing runs only when m_SmoothLF is above 1, and only on channels below
                // SmoothFrLimit, over each run of consecutive points with bit 2 set and a nonzero
                // phase.
                if (m_SmoothLF > 1)
                {
                    int lavrg = m_SmoothLF;         // 1  (m_SmoothLF) means 3 point smoothing
                    int[] zzz = new int[ntpts];
                    double[] zzmed1 = new double[lavrg];
                    double[] zzmed2 = new double[lavrg];
                    for (int nch = 0; nch < m_nf; nch++)
                    {
                        double f = m_corr.Corrector(nch).Freq;
                        if (f < SmoothFrLimit)
                        {

                            for (int i = 0; i < ntpts; )
                            {
                                if ((gpts[i * lpt] & 2) != 0 && gpts[i * lpt + 4 + 2 * nch] != 0)
                                {
                                    int iend = i;
                                    while (iend != ntpts && ((gpts[iend * lpt] & 2) != 0 && gpts[iend * lpt + 4 + 2 * nch] != 0)) iend++;

                                    if (iend - i > 1)
                                    {
                                        for (int j = i; j < iend; j++)
                                            zzz[j - i] = gpts[j * lpt + 4 + 2 * nch];

                                        for (int j = 0; j < iend - i; j++)
                                        {
                                            // The half-width shrinks near run ends so the window
                                            // stays inside the run. The amplitude-weighted cosine
                                            // and sine of each neighbour's phase offset go into
                                            // max-heaps that keep the sign + 1 smallest of 2 *
                                            // sign + 1 values, so each root is the median.
                                            int sign = Math.Min(lavrg - 1, Math.Min(j, iend - i - 1 - j));
                                            for (int jj = -sign; jj <= sign; jj++)
                                            {
                                                int dph = zzz[j + jj] - zzz[j];
                                                int w = gpts[(i + j + jj) * lpt + 3 + 2 * nch];
                                                AddMed(MyMath.Cos32(dph) * w, zzmed1, sign + 1, -jj);
                                                AddMed(MyMath.Sin32(dph) * w, zzmed2, sign + 1, -jj);
                                            }
                                            // The median cosine and sine give a phase offset,
                                            // scaled so a full turn is 2^32, which is added back
                                            // to the centre phase.
                                            int sm = MyMath.IRound(MyMath.GetPhase(zzmed2[0], zzmed1[0]) * (65536.0 * 65536.0));
                                            gpts[(j + i) * lpt + 4 + 2 * nch] = sm + zzz[j];
                                        }
                                    }
                                    i = iend;
                                }
                                else
                                    i++;
                            }
                        }
                    }
                }
                #endregion

                MFResolvedPoint[] pt = m_line.Points;
                int jfrst = 3;

                // Points are cleared before FillTrace because ImproveLine sets flag 0x4000 on
                // them, which the loop below keeps by OR-ing the input flag in.
                for (int i = 0; i < ntpts; i++)
                    pt[i].Clear();

                bool dumpit = (m_tbproc != null) && m_tbproc.WantLine();

                #region FillTrace
                FillTrace(gpts, ntpts, lpt);        // calculates m_T0 and fill m_line.Trace
                #endregion

                // The fractional result t is moved by whole cycles to within half a cycle of
                // PeakDist. Example: t 0.3 and PeakDist 2.6 give 0.3 + round(2.3) = 2.3 cycles,
                // times LAmb. With no central distance PeakDist is 0.5, and t between 0 and 1
                // stays unchanged.
                double PeakDist = Math.Max(0.5, m_CentralDistance / m_mfr.LAmb);

                for (int jj = 0; jj < ntpts; jj++)
                    if ((gpts[jj * lpt] & 2) != 0)
                    {
                        pt[jj].Flag |= gpts[jj * lpt];
                        pt[jj].AX = gpts[jj * lpt + 1];       // x
                        pt[jj].AY = gpts[jj * lpt + 2];       // y
                        pt[jj].Amp = gpts[jj * lpt + jfrst + 2 * m_mainfr];       // Amp

                        double dist = m_T0[jj];

// Phase Adjustment 
                        dist = (dist + Math.Round(PeakDist - dist)) * m_mfr.LAmb;
// Noise Corrections 
                        dist = CorrectNoise(dist, pt[jj].Amp);
                        // A zero from CorrectNoise means the distance is beyond the resolvable
                        // range, and the point is removed from the output line.
                        if (dist <= 0)
                        {
                            pt[jj].Clear();
                            continue;
                        }


                        if (dumpit)
                        {
                            m_tbproc.SetPointInfo(jj, pt[jj].AX, pt[jj].AY, MyMath.Round(dist), pt[jj].Flag);
                            for (int kk = 0; kk < m_nf; kk++)
                            {
                                int amp = gpts[jj * lpt + jfrst + 2 * kk];
                                int phase = gpts[jj * lpt + jfrst + 2 * kk + 1];
                                m_phx[kk] = phase;
                                // Per-channel residual: the phase as a length on that wavelength,
                                // minus the distance, wrapped to within half a wavelength.
                                // Example: wavelength 1000 and a quarter-turn phase give 250; with
                                // distance 1730 that is -1480, then -480.
                                double fr = ((double)phase * (1.0 / (65536.0 * 65536.0))) * (double)m_wl[kk];
                                fr = fr - dist;
                                double ab = Math.Round(fr / m_wl[kk]);
                                fr = fr - ab * m_wl[kk];
                                m_tbproc.SetPoint(jj, kk, amp, phase, (int)fr);
                            }
                            double phs;
                            double perr;
                            m_mfr.GetSyntPhase(m_phx, out phs, out perr);
                            m_tbproc.SetFErr(jj, phs, perr);
                        }

                        // The amplitude returns from the 65536 scale to a double before the main
                        // channel's amplitude/distance correction.
                        AmpDistPT cadpt = new AmpDistPT(pt[jj].Amp / 65536.0, dist);
                        cadpt = m_cvdMain.CorrectAD(cadpt, CorrectionOperation.CDistAmpl);
                        pt[jj].Dist = MyMath.Round(cadpt.Dist);
                    }
            }
            else        // if (LineType == MFPtsLineType.AmpDist)
            {
                #region AmpDist
                MFResolvedPoint[] pt = m_line.Points;
                for (int i = 0; i < ntpts; i++)
                {
                    if ((gpts[i * lpt] & 2) != 0)
                    {
                        pt[i].Flag |= gpts[i * lpt];
                        pt[i].AX = gpts[i * lpt + 1];       // x
                        pt[i].AY = gpts[i * lpt + 2];       // y
                        pt[i].Amp = gpts[i * lpt + 3];       // Amp
                        pt[i].Dist = gpts[i * lpt + 4];       // Dist
                    }
                }
                #endregion
            }
            #region Iterate processor set
            // The trace output may ask to abort writing; in that case processing is not ended even
            // when every output is complete.
            bool abortwrite = false;
            if (m_tbproc != null)
                abortwrite = m_tbproc.CloseLine();
            foreach (MFProcessResolvedPoints proc in m_proc)
                proc.Process(m_line);
            if (MFProcess.IsArrayComplete(m_proc) && !abortwrite)
                EndProcess();
            #endregion
        }

        // Stage III - Defect Command Calculation
        //
        double CorrectNoise(double dist, int amp)
        {
            // Beyond the resolvable range the point is rejected by returning 0. Distances at or
            // past element 4, or points with zero amplitude, pass through without noise added.
            if (dist > m_MaxResolveDist)
                return 0;
            if (m_NoiseCorrection == null || amp == 0 || dist >= m_NoiseCorrection[4])
                return dist;
            // N is the reciprocal amplitude, since amp is scaled by 65536. sigma is the variance
            // from the noise model. It is tapered by doip, which falls with the square of the
            // distance's remaining fraction of element 4 and is scaled by element 5.
            double N = 65536.0 / amp;
            double sigma = m_NoiseCorrection[1] + (m_NoiseCorrection[2] + m_NoiseCorrection[3] * N) * N;
            double doip = MyMath.sqr(1 - dist / m_NoiseCorrection[4]) * m_NoiseCorrection[5];
            // Linear congruential update that wraps on int overflow in unchecked arithmetic.
            // Dividing by Int32.MinValue maps it into (-1, 1] before the arcsine. The seed
            // persists across calls, so the added noise depends on call order.
            m_seed = m_seed * 1234565 + 1;
            double ncomp = Math.Asin(m_seed / (double)Int32.MinValue) * 1.46;       // Gaussian emulator, 2*(1.5-1)=1
            return dist + ncomp * Math.Sqrt(sigma * doip * (2 + doip));        // more precise formula
        }

        /// <summary>
        /// Max-heap sift-down over the first n entries. k &gt;= 0 inserts a at position k, and
        /// filling positions from the end down to 0 builds the heap. k &lt; 0 replaces the root
        /// only if a is smaller, so A[0] ends as the largest of the n smallest values. Example: n 2
        /// with values 5, 2 and 9 leaves A = {5, 2}, with the median 5 at the root.
        /// </summary>
        void AddMed(int a, int[] A, int n, int k)
        {
            // no check on input!       - internal routine for noise cleaning
            if (k < 0)
            {
                if (a >= A[0])
                    return;
                k = 0;
            }
            while (k < n / 2)
            {
                int j = 2 * k + 1;
                if (j < n - 1 && A[j + 1] > A[j])
                    j++;
                if (a >= A[j])
                    break;
                A[k] = A[j];
                k = j;
            }
            A[k] = a;
        }

        /// <summary>
        /// Same algorithm for doubles; this is the overload the smoothing in Process calls.
        /// </summary>
        void AddMed(double a, double[] A, int n, int k)
        {
            // no check on input!       - internal routine for noise cleaning
            if (k < 0)
            {
                if (a >= A[0])
                    return;
                k = 0;
            }
            while (k < n / 2)
            {
                int j = 2 * k + 1;
                if (j < n - 1 && A[j + 1] > A[j])
                    j++;
                if (a >= A[j])
                    break;
                A[k] = A[j];
                k = j;
            }
            A[k] = a;
        }

        /// <summary>
        /// fill m_line.Trace and m_T0 - way with minimum defiencycmd, for given ray (in 'uni' point processor).
        /// </summary>
        void FillTrace(int[] gpts, int npts, int lpt)
        {
            const int pp = 3;   // amound before freqs
            // nw counts live hypotheses in m_W, m_TLine and m_prev; an invalid point closes the
            // current run by tracing it back with ImproveLine, and the next run starts empty.
            int nw = 0;
            for (int k = 0; k < npts; k++)
            {
                if ((gpts[k * lpt] & 0x2) == 0)
                {
                    if (nw > 0)
                        ImproveLine(k - 1, nw);

                    nw = 0;
                    continue;
                }

                for (int i = 0; i < m_nf; i++)
                {
                    int zzz = gpts[k * lpt + pp + 2 * i + 1];
                    // Phase increments since the previous valid point; they are only used when a
                    // run is already open, since the first point of a run compares against an
                    // older point.
                    m_dphx[i] = zzz - m_phx[i];
                    m_phx[i] = zzz;
                }
                // Main channel amplitude divided by 10 × 65536 for the resolver's first
                // approximation.
                int amp = gpts[k * lpt + pp + 2 * m_mainfr] / (10 * 65536);

                double t0 = m_mfr.GetSyntPhase(m_phx, 0.5, amp);
                m_T0[k] = t0;       // store the first approx.

                if (m_Algorithm != SysaVio.ResolveAlgorithm.rNone)
                {
                    bool d0 = false;
                    double minW = double.MaxValue;
                    int minI = -1;
                    // Each way is extended by the common phase increment and charged the resolver
                    // error of its new value. minW and minI record the cheapest way before this
                    // step, which becomes the parent of any new way.
                    if (nw > 0)
                    {
                        double de = m_mfr.GetDPhase(m_dphx);
                        // tracing
                        // first - continue line
                        for (int i = 0; i < nw; i++)
                        {
                            if (m_W[i] < minW)
                            {
                                minW = m_W[i];
                                minI = i;
                            }
                            double t1 = de + m_TLine[k - 1, i];
                            double de0 = m_mfr.GetErr(m_phx, t1);
                            m_W[i] = m_W[i] + de0;              // one must combine way that give the SAME phase guess with minimum 
                            m_prev[k, i] = i;
                            m_TLine[k, i] = t1;
                            if (TClose(t1, t0))
                                d0 = true;
                        }
                    }
                    if (minI < 0)
                        minW = 0;

                    // When no extended way matches the first approximation modulo whole cycles, a
                    // new way starting at t0 is opened from the best previous way, at an extra
                    // cost of CStep × CStepCF. With all ways in use, it replaces the heaviest one
                    // only if that one costs at least as much.
                    if (d0 == false)
                    {
                        minW += m_mfr.GetErr(m_phx, t0) + m_CStepCF * m_CStep;  // create new trace with acceptable step

                        if (nw == MAXNWAYS)
                        {
                            int ii = 0;
                            for (int i = 1; i < nw; i++)    // find bad line
                                if (m_W[i] > m_W[ii])
                                    ii = i;
                            if (m_W[ii] >= minW)
                            {
                                m_W[ii] = minW;
                                m_TLine[k, ii] = t0;
                                m_prev[k, ii] = minI;
                            }
                        }
                        else
                        {
                            m_W[nw] = minW;
                            m_TLine[k, nw] = t0;
                            m_prev[k, nw] = minI;
                            nw++;
                        }
                    }

                    // maxW holds the lowest weight plus one step. Heavier ways are removed by
                    // moving the last way into their slot and rechecking that slot. Example:
                    // weights 1.0, 1.2 and 1.6 with a step of 0.25 keep the first two.
                    double maxW = m_W[0];
                    for (int j = 1; j < nw; j++)
                        maxW = Math.Min(maxW, m_W[j]);
                    maxW += m_CStepCF * m_CStep;

                    for (int i = 0; i < nw; i++)
                        if (m_W[i] > maxW)
                        {
                            nw--;
                            m_W[i] = m_W[nw];
                            m_TLine[k, i] = m_TLine[k, nw];
                            m_prev[k, i] = m_prev[k, nw];
                            i--;
                        }
                }
            }
            if (nw > 0)
                ImproveLine(npts - 1, nw);
        }


        bool TClose(double a, double b)
        {
            // True when a and b differ by a whole number of cycles within 1e-6, e.g. 1.3 and 0.3.
            return (Math.Abs(a - b - Math.Round(a - b)) < 1e-6);
        }


        void ImproveLine(int c, int nw)
        {
            // take the best way, trace back, and replace T0 if it is required by trace
            if (m_Algorithm == SysaVio.ResolveAlgorithm.rNone)
                return;
            // From the lightest way at point c, the m_prev chain is followed back to the way's
            // start, marked by -1. Its values are written into m_T0, and flag 0x4000 is set where
            // a value differs from the first approximation by more than whole cycles.
            int minI = 0;
            for (int i = 1; i < nw; i++)
                if (m_W[i] < m_W[minI])
                    minI = i;
            while (minI >= 0)
            {
                double t0 = m_TLine[c, minI];
                if (!TClose(t0, m_T0[c]))
                    m_line.Points[c].Flag |= 0x4000;
                m_T0[c] = t0;
                minI = m_prev[c, minI];
                c--;
            }
        }


        public override void DoClose()
        {
            // Ends each output, closes the trace output with the main channel index, and logs the
            // resolver's summary.
            foreach (MFProcessResolvedPoints proc in m_proc)
                proc.EndProcess();

            if (m_tbproc != null)
                m_tbproc.Close(m_mainfr);

            m_mfr.PrintResult(LogWin.Default.Log);
        }

        public void SetParam(
            double _cdist,
            int _lfsmooth,
            SysaVio.ResolveAlgorithm _alg)
        {
            // These are read during Process, so they must be set before lines arrive.
            m_Algorithm = _alg;
            m_CentralDistance = _cdist;
            m_SmoothLF = _lfsmooth;
        }
        
        public override void Abort()
        {
            // Aborts every output and the trace output instead of ending them normally.
            if (m_proc != null)
                foreach (MFProcessResolvedPoints proc in m_proc)
                    proc.Abort();
            if (m_tbproc != null)
                m_tbproc.Abort(m_mainfr);
        }
    }
}

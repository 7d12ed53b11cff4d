/*
 * Calibrates an amplitude-dependent correction for phase-derived distances on a grid of scan
 * points, using a reference plane and the bright/dark stripes found along each row of the grid.
 * Init must run first: it reads the amplitude, phase, mask and ray-coordinate arrays and builds
 * the rotation and plane coefficients. CalibrateByOnePlane then sets the amplitude bounds and the
 * average row height, splits each row into segments, and trims the mask at amplitude jumps. Next
 * it runs several passes in which GetPointByIndexes turns each point into 3D using the current
 * m_AddAmpCorr table. GetAmpCorrByLines measures per-amplitude deviations from straight lines
 * through the segment averages, and CorrectAddAmpCorr folds them back into that same table. Error
 * statistics are recorded before and after these passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using melvania.lib;
using melvania.lib.Gen;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.CorrLib;
using melvania.lib.Interfaces;

namespace melvania.scanProc.calibrationLib
{
    /// <summary>
    /// Holds the grid arrays and correction state for a single calibration of curve m_nf. Init and
    /// CalibrateByOnePlane must be called on the same instance, in that order, because every helper
    /// reads the fields they set.
    /// </summary>
    internal class CalibrateAmpCorrBase
    {
        /// <summary>
        /// The histogram in GetAmpBnd and m_AddAmpCorr both have ALIM + 1 entries, indexed directly
        /// by raw amplitude.
        /// </summary>
        private const int ALIM = 20000;		// предельная амплитуда - нам нужно корректировать диапазон 0 - 20000
        /// <summary>
        /// Width of one amplitude bin after ConvertAmp; with AmpLTbl = 101 the bins 0..100 span
        /// exactly 0..ALIM (100 * 200 = 20000).
        /// </summary>
        private const int AmpCF = 200; // нормирующий фактор перед разбиением амплитуд

        internal const int AmpLTbl = 101; // размерность таблицы AmpAddCorr - все круглое и максимальное
        /// <summary>
        /// Column offset in GoThroughLines rows where the error, amplitude, i and j are stored. It
        /// grows by 4 when the background cross-talk columns are enabled, so those columns occupy
        /// AmpLTbl..AmpLTbl+3.
        /// </summary>
        private int RAmpLTbl = AmpLTbl; // размерность таблицы AmpAddCorr - все круглое и максимальное
        /// <summary>
        /// CorrCurve uses this as the largest number of smoothing passes it spends trying to make
        /// the curve nondecreasing.
        /// </summary>
        private const int m_LIM_ITERS = 3; // количество итераций при расчете статистики коррекции по двум плоскостям

        private melvania.CorrLib.RayInfoEx m_rays;	// Информация о луче
        private IRayDeflector m_defl;	// Информация о луче
        private int m_nf;			// основная кривизна
        private int m_dcorr;		// смещение кривизны
        private int m_wl;			// длина волны
        private int m_NX, m_NY;		// количество точек
        private MemS m_Amp;			// Амлитуда и фаза
        private MemS m_Ph;
        private MemF m_AX, m_AY;	// Z-пересечение луча с главной плоскостью
        private BitMask m_Mask;		// маска рабочих точек

        private double[] m_pln;		// Параметры плоскости
        private double m_avg;		// расстояние центра габарита до глабного фокуса
        private double m_rcy;		// направляющий косинус Y в сферической системе координат
        private double m_rsy;		// направляющий синус Y в сферической системе координат
        private double m_rcz;		// направляющий косинус Z в сферической системе координат
        private double m_rsz;		// направляющий синус Z в сферической системе координат
        private double m_avgheight; // average height of points

        /// <summary>
        /// When non-null, CreatePlaneStatisticsByLines writes points of rows 520..530 through
        /// SavePoint and then closes and clears it.
        /// </summary>
        private StreamWriter m_savepts = null;

        /// <summary>
        /// Grid position of the last point written by SavePoint.
        /// </summary>
        private int m_lastsavedx = -1, m_lastsavedy = -1;

        /// <summary>
        /// Number of unknown columns in a regression row (RAmpLTbl + 4); row arrays get one more
        /// slot for the right-hand side.
        /// </summary>
        private int m_LMatr;

        #region Вспомогательные вычисления

        private bool m_UseVarAmp;   // a flag whether amp is sqrt-transformed

        /// <summary>
        /// Indexed by raw amplitude 0..ALIM and accumulated over all passes. GetPointByIndexes
        /// divides the entry by m_wl and adds it to the phase in waves, so the table is in the same
        /// length units as the wavelength.
        /// </summary>
        private int[] m_AddAmpCorr = null;	// AmpCorr - Arr и результат - после выполнения корректировки
        private int m_amin, m_amax; // границы амлитуд для "нормальных" точек
        /// <summary>
        /// Mean of the per-row background amplitudes returned by FindTwoSegments; GetPaperComp
        /// divides by it.
        /// </summary>
        private double m_background; // background amplitude
        /// <summary>
        /// Polynomial coefficients used by GetPaperComp; null turns paper compensation off.
        /// </summary>
        private double[] m_PaperComp = null; // paper compensation
        private double m_bgcomp; // paper compensation for background
        /// <summary>
        /// Cross-talk coefficients added to the phase in GetPointByIndexes; they change only in
        /// CorrectAddAmpCorr when m_findBackXT is set.
        /// </summary>
        private double m_backXTX, m_backXTY; // f0*cos(ph0)
        private double m_XTX, m_XTY;    // f0*cos(ph0)
        /// <summary>
        /// Sums of amp*cos(phase) and amp*sin(phase) collected by AddOnePoint; CalibrateByOnePlane
        /// normalises them to a unit direction.
        /// </summary>
        private double m_sumAXTX, m_sumAXTY;
        private bool m_findBackXT = false;
        #endregion Вспомогательные вычисления

        /// <summary>
        /// Must run before CalibrateByOnePlane. It stores the ray data and the arrays of the pad,
        /// derives the rotation that Symm applies from the average point _avPt, and rewrites the
        /// plane in the form X = a*Y + b*Z + c in the rotated frame.
        /// </summary>
        internal void Init(RayInfoEx _rays, int _nf, int _dcorr, RSPadCS _tb, double[] _pln, VD3 _avPt)
        {
            // Инициализация переменных
            m_rays = _rays;		// Информация о луче
            m_defl = m_rays.Deflector;
            m_nf = _nf;		// основная кривизна
            m_dcorr = _dcorr;	// смещение кривизны
            // The wavelength converts phase fractions and table values into distances in
            // GetPointByIndexes.
            m_wl = _rays.Corrector(_nf).WaveLength;	//  длина волны

            // Определение относительных координат пересечения с сферой
            m_avg = _avPt.Length();
            // yz is the length of the XY projection of the average point. The code divides by it
            // and by m_avg, so the average point must not lie on the Z axis or at the origin, or
            // these cosines become NaN or infinite.
            double yz = MyMath.pyth(_avPt.X, _avPt.Y);
            m_rcy = _avPt.X / yz;       // направляющий косинус Y в сферической системе координат
            m_rsy = _avPt.Y / yz;       // направляющий синус Y в сферической системе координат
            m_rcz = yz / m_avg;      // направляющий косинус Z в сферической системе координат
            m_rsz = _avPt.Z / m_avg;       // направляющий синус Z в сферической системе координат

            // получение коэффициентов плоскости
            VD3 vd = Symm(new VD3(_pln[0], _pln[1], _pln[2]));

            // With the rotated normal (nx, ny, nz) and offset d = _pln[3], m_pln becomes (-ny/nx,
            // -nz/nx, d/nx). A point of the plane nx*X + ny*Y + nz*Z = d then gives X - m_pln[0]*Y
            // - m_pln[1]*Z = m_pln[2], which is the test CheckPlane and GetPlnDistByIdx rely on.
            // The X component of the normal must be nonzero.
            double dv = vd.X;
            m_pln = new[]
                        {
                            -vd.Y / dv,
                            -vd.Z / dv,
                            _pln[3] / dv
                        };

            // размеры - число точек по X,Y
            RSPadM rsp = _tb.RSP;

            // получение массивов данных - амплитуд, фаз, пересечений с главной плоскостью
            m_Amp = (MemS)rsp.GetBedArray("A" + _nf);
            // Array names are built from the curve index, so curve 2 reads "A2" and "Ph2"; the
            // casts assume those entries are stored as MemS arrays.
            m_Ph = (MemS)rsp.GetBedArray("Ph" + _nf);
            m_Mask = rsp.GetBedBitMask("bMask");
            m_AX = (MemF)rsp.GetBedArray("AX");
            m_AY = (MemF)rsp.GetBedArray("AY");
            m_NX = rsp.NX; m_NY = rsp.NY;
        }

        /// <summary>
        /// Drops a masked point when any masked neighbour strictly inside radius rad differs from
        /// it in amplitude by at least max(amp*relDist, absDist). The checks read the old mask and
        /// write to a copy, so removing one point does not affect the tests for the others. With
        /// (2.5, 0.2, 50): offsets up to (2,1) count (4+1 &lt; 6.25) but (2,2) does not; for amp
        /// 1000 the limit is 200, so a neighbour at 1250 removes the point.
        /// </summary>
        private void AddTransitionsToMask(double rad, double relDist, int absDist)
        {
            BitMask nmask = new BitMask(m_Mask);
            int rad1 = (int)rad;   // Integer part of radius
            double rad2 = rad * rad;    // It is convenient to use the squared value of test radius
            for (int i = 0; i < m_NX; i++)
            {
                for (int j = 0; j < m_NY; j++)
                {
                    if (m_Mask[i, j])
                    {
                        int amp = m_Amp[i, j];
                        double dist = Math.Max(amp * relDist, absDist);
                        bool found = false;
                        // The outer loop stops on the first hit through !found, and the inner loop
                        // stops through break; one neighbour that differs is enough.
                        for (int x = i - rad1; x <= i + rad1 && !found; x++)  // x coordinate of scanned point
                        {
                            if (x < 0 || x >= m_NX)
                                continue;
                            for (int y = j - rad1; y <= j + rad1; y++)	// y coordinate of scanned point
                            {
                                if (y < 0 || y >= m_NY || MyMath.sqr(i - x) + MyMath.sqr(j - y) >= rad2)
                                    continue;
                                if (m_Mask[x, y] && !(Math.Abs(amp - m_Amp[x, y]) < dist))
                                {
                                    nmask[i, j] = false;
                                    found = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // The new mask replaces the old one, so every later step (segment averages,
            // GoThroughLines, the statistics) sees the trimmed mask.
            m_Mask = nmask;
        }

        /// <summary>
        /// Rotates a point by the azimuth and then the elevation of the average point, so that
        /// direction ends up on +X. For pt = _avPt: yz equals the XY length, yz1 = 0, X' = (XY
        /// length² + Z²)/m_avg = m_avg and Z' = 0, giving (m_avg, 0, 0).
        /// </summary>
        private VD3 Symm(VD3 pt)
        {
            double yz = pt.X * m_rcy + pt.Y * m_rsy;
            double yz1 = pt.Y * m_rcy - pt.X * m_rsy;
            return new VD3(yz * m_rcz + pt.Z * m_rsz, yz1, pt.Z * m_rcz - yz * m_rsz);
        }

        #region Amplitude transformations

        /// <summary>
        /// In the sqrt mode it maps amp to sqrt(ALIM*amp). This keeps 0..20000 as the range but
        /// stretches low amplitudes, e.g. 200 becomes 2000. Negative input is clamped to 0 before
        /// the root.
        /// </summary>
        internal static int ConvertAmp(int amp, bool sqr)
        {
            if (sqr)
                amp = (int)Math.Sqrt(Math.Max(ALIM * (double)amp, 0));
            return amp;
        }

        /// <summary>
        /// Inverse of GetIndByAmp: gives the amplitude at the start of bin ind. In linear mode 10
        /// gives 2000; in sqrt mode (10*200)²/20000 = 200, and bin 100 gives 20000 in both modes.
        /// </summary>
        internal static int GetAmpByInd(int ind, bool sqr)
        {
            if (!sqr)
                return ind * AmpCF;
            return (int)(MyMath.sqr(ind * AmpCF) / ALIM);
        }

        /// <summary>
        /// Converts the amplitude, divides by the bin width and rounds. Linear 1150 gives 5.75
        /// before rounding; sqrt-mode 200 gives 2000/200 = 10. Amplitudes above ALIM give bins past
        /// 100, which the callers either range-check or must not pass.
        /// </summary>
        internal static int GetIndByAmp(int amp, bool sqr)
        {
            double d = ConvertAmp(amp, sqr) / (double)AmpCF;

            return MyMath.Round(d);
        }

        #endregion

        /// <summary>
        /// The order is fixed. Bounds and the average height come from the untrimmed mask, and
        /// GetSepLines needs m_avgheight. The mask is trimmed before the first statistics. Each
        /// pass rebuilds the 3D points from the current table and adds a smoothed increment. The
        /// final statistics are recorded, then the result table is filled from m_AddAmpCorr plus
        /// paper compensation and smoothed into a nondecreasing curve.
        /// </summary>
        internal CalibrationAmpStatistics1F CalibrateByOnePlane(string _dirname, bool UseVarAmp, double[] PaperComp)
        {
            GetAmpBnd(out m_amin, out m_amax);	// границы амлитуд для "нормальных" точек
            Console.WriteLine("amin={0}, amax={1}", m_amin, m_amax);

            GetAvgHeight();

            m_PaperComp = PaperComp;

            // A fresh all-zero table, so the first pass builds the geometry with no amplitude
            // correction.
            m_AddAmpCorr = new int[ALIM + 1];

            m_UseVarAmp = UseVarAmp;

            m_findBackXT = false;
            // With the flag false, RAmpLTbl stays equal to AmpLTbl and rows have AmpLTbl + 4
            // unknown columns.
            if (m_findBackXT)
                RAmpLTbl += 4;
            m_LMatr = RAmpLTbl + 4;

            CalibrationAmpStatistics1F res = new CalibrationAmpStatistics1F(m_NX, m_NY, m_wl, m_UseVarAmp);

            // Row separators are stored on the result, and CreatePlaneStatisticsByLines later
            // reads them back from it.
            res.SepLines = GetSepLines(out m_background);
            m_bgcomp = GetPaperComp(m_background);
            Console.WriteLine("Background: {0}", m_background);
            AddTransitionsToMask(2.5, 0.2, 50);

            // Records the errors before any correction (SetOldErr); the second call after the
            // passes records SetNewErr.
            CreatePlaneStatisticsByLines(res, false);

            double[] arr = null;
            int g;
            for (g = 0; g < (m_findBackXT ? 10 : 5); g++)
            {
                #region calcs

                // Each pass measures the remaining per-bin deviation with the current table,
                // smooths only the bins strictly inside the amplitude bounds, and adds the result
                // on top, so the corrections add up over the passes.
                arr = GetAmpCorrByLines(res.SepLines);
                int amin, amax;
                GetALimIdx(out amin, out amax);
                Smooth(arr, amin, amax);
                #endregion

                CorrectAddAmpCorr(arr);
            }

            CreatePlaneStatisticsByLines(res, true);
            if (m_findBackXT)
            {
                double d = MyMath.pyth(m_sumAXTX, m_sumAXTY);
                Console.WriteLine("BackXT: X={0:F6}, Y={1:F6} XT: X={2:F6}, Y={3:F6}, AX={4:F6}, AY={5:F6}",
                    m_backXTX, m_backXTY, m_XTX, m_XTY, m_sumAXTX / d, m_sumAXTY / d);
                res.BackXT = new double[] {m_backXTX, m_backXTY, m_XTX, m_XTY, m_sumAXTX / d, m_sumAXTY / d};
            }

            // Column 0 of the returned table is used as an index into m_AddAmpCorr, so it must lie
            // in 0..ALIM; column 1 is overwritten here.
            double[,] addAmpTable = res.CloseTbl();
            int ibnd = addAmpTable.GetLength(0);
            int i;
            for (i = 0; i < ibnd; i += 1)
                addAmpTable[i, 1] = m_AddAmpCorr[(int)addAmpTable[i, 0]] + (int)GetPaperComp(addAmpTable[i, 0]);
            double[] InCurve = new double[ibnd]; // входной массив
            for (int g1 = 0; g1 < ibnd; g1 += 1)
                InCurve[g1] = addAmpTable[g1, 1];
            double[] OutCurve;
            CorrCurve(InCurve, out OutCurve);
            // k scans back from the last row to the last row whose column 2 is nonzero.
            int k = ibnd - 1;
            while ((int)addAmpTable[k, 2] == 0 && k >= 0)
                k--;
            // Rows before k take the smoothed curve, and row k and every row after it repeat
            // OutCurve[k] as a flat tail. E.g. with column 2 = [3,4,2,0,0], k = 2, rows 0 and 1
            // are smoothed and rows 2..4 all get OutCurve[2].
            for (i = 0; i < k; i += 1)
                addAmpTable[i, 1] = OutCurve[i];
            double should_b = OutCurve[k];
            for (int g1 = k; g1 < ibnd; g1 += 1)
                addAmpTable[g1, 1] = should_b;

            return res;
        }
        // Корректировка кривой
        // getMonotone - монотонность
        // smooth - кол-во итераций
        private void CorrCurve(double[] inCurve, out double[] outCurve, bool getMonotone, int smooth)
        {
            // Works on a copy, so inCurve is left unchanged.
            outCurve = (double[])inCurve.Clone();
            if (!getMonotone && smooth <= 0)
                return;

            #region local functions

            // Nondecreasing test; equal neighbours pass.
            Func<double[], bool> correct = Y =>
                        {
                            int LY = Y.GetLength(0);

                            // монотонность
                            for (int i1 = 0; i1 < LY - 1; i1++)
                                if (Y[i1] > Y[i1 + 1])
                                    return false;
                            return true;
                        };

            // Three-point average done in place from left to right, so each value already uses its
            // smoothed left neighbour. The end points never change. [0,3,0,3] becomes
            // [0,1,1.333,3] in one pass.
            Action<double[]> iSmooth = Y =>
                        {
                            // сглаживание
                            int n = Y.GetLength(0);
                            for (int i1 = 1; i1 < n - 1; i1 += 1)
                                Y[i1] = (Y[i1 - 1] + Y[i1] + Y[i1 + 1]) / 3;
                        };

            #endregion

            int LEN = inCurve.Length;
            bool isOk = false;
            int wasIterations = 0;

            // если задана монотонность, то с обработкой монотонности
            if (getMonotone)
            {
                // The monotonicity passes stop at m_LIM_ITERS even if the curve is still not
                // nondecreasing. They count toward smooth, so CorrCurve(…, true, 3) runs at most 3
                // passes in total.
                isOk = correct(outCurve);
                while (!isOk)
                {
                    iSmooth(outCurve);
                    wasIterations++;
                    isOk = correct(outCurve);
                    if (wasIterations >= m_LIM_ITERS) break;
                }
            }

            // сглаживание до заданного количества итераций
            while (wasIterations < smooth)
                {
                    iSmooth(outCurve);
                    wasIterations++;
                }

            if (wasIterations == 0)
                Array.Copy(inCurve, outCurve, LEN);
        }

        // корректировка кривой
        // с обработкой монотонности
        private void CorrCurve(double[] inCurve, out double[] outCurve)
        {
            CorrCurve(inCurve, out outCurve, true, 3);
        }

        /// <summary>
        /// Sets m_avgheight to the number of masked points divided by the span of first indices
        /// that have any masked point. E.g. masked rows 5..7 holding 10, 20 and 30 points give 60/3
        /// = 20. FindTwoSegments uses it to decide whether a line is long.
        /// </summary>
        private void GetAvgHeight()
        {
            int minx = int.MaxValue, maxx = int.MinValue;
            int cnt = 0;
            for (int i = 0; i < m_NX; ++i)
                for (int j = 0; j < m_NY; ++j)
                {
                    if (!m_Mask[i, j])
                        continue;
                    ++cnt;
                    if (i < minx)
                        minx = i;
                    if (i > maxx)
                        maxx = i;
                }
            m_avgheight = (double)cnt / (maxx - minx + 1);
        }

        /// <summary>
        /// Evaluates PaperComp[1]*c + PaperComp[2]*c² + … by Horner's rule with c =
        /// amp/m_background; PaperComp[0] is never used. For [x, 2, 3] and c = 0.5: k = 3*0.5 =
        /// 1.5, then (1.5+2)*0.5 = 1.75 = 1 + 0.75. It needs m_background, so it is valid only
        /// after GetSepLines.
        /// </summary>
        private double GetPaperComp(double amp)
        {
            if (m_PaperComp == null)
                return 0;
            double k = 0;
            double c = amp / m_background;
            for (int deg = m_PaperComp.Length - 1; deg > 0; deg--)
                k = (k + m_PaperComp[deg]) * c;
            return k;
        }

        /// <summary>
        /// Copies each row of the grid along the second index into arr and msk and lets
        /// FindTwoSegments place its two segments. The six positions are stored per row; rows with
        /// no result get -1 in column 0, which every consumer skips. The seventh value is averaged
        /// into the background over the rows that had a result.
        /// </summary>
        private int[,] GetSepLines(out double background)
        {
            int[,] res = new int[m_NX, 6];
            double[] arr = new double[m_NY];
            BitArray msk = new BitArray(m_NY);

            background = 0;
            int countbg = 0;
            for (int x = 0; x < m_NX; ++x)
            {
                int y;
                for (y = 0; y < m_NY; ++y)
                {
                    arr[y] = m_Amp[x, y];
                    msk[y] = m_Mask[x, y];
                }
                int[] seps = FindTwoSegments(arr, msk, m_avgheight);
                if (seps == null)
                    res[x, 0] = -1;
                else
                {
                    for (y = 0; y < 6; ++y)
                        res[x, y] = seps[y];
                    background += seps[6];
                    ++countbg;
                }
            }

            background /= countbg;
            return res;
        }

        /// <summary>
        /// Five-point filter with weights -1,4,6,4,-1 over 12, applied to bins imin+2 .. imax-2.
        /// The weights sum to 12 and cancel a linear slope, so constants and straight ramps pass
        /// unchanged. The two left values are the ones already smoothed, carried in dta_i_m_2 and
        /// dta_i_m_1. Fewer than five bins leaves the table as it is.
        /// </summary>
        private void Smooth(double[] table, int imin, int imax)
        {
            double dta_i_m_2 = table[imin];
            double dta_i_m_1 = table[imin + 1];
            for (int i = imin + 2; i < imax - 1; i++)
            {
                double dta_i = (-dta_i_m_2 + dta_i_m_1 * 4 +
                                table[i] * 6 + table[i + 1] * 4 - table[i + 2]) / 12;
                dta_i_m_2 = dta_i_m_1;
                table[i] = dta_i_m_1 = dta_i;
            }
        }

        // Аппроксимация участка from..to тремя кубическими сплайнами с подбором точек стыковки
        public static void SmoothSpline(int[] arr, int from, int to)
        {
            int len = arr.Length;
            int firstVal = arr[from];
            int lastVal = arr[to];
            int ncoef = 12;             // 3 участка по 4 коэффициента
            int span = to - from;
            int minSeg = span / 10;     // минимальная длина участка
            double bestErr = double.MaxValue;
            int bestK1 = 0, bestK2 = 0;
            double[] bestCoefs = new double[ncoef];
            double[] line = new double[ncoef + 1];
            SQMatr sq = new SQMatr(ncoef);
            int seg;
            int center1 = (from + to) / 2;
            int center2 = center1;
            int range = span / 2;
            for (int step = span / 8; step >= 1; step >>= 1)
            {
                for (int k1 = center1 - range; k1 <= center1 + range; k1 += step)
                {
                    if (k1 < from + minSeg || k1 > to - 2 * minSeg)
                        continue;
                    for (int k2 = center2 - range; k2 <= center2 + range; k2 += step)
                    {
                        if (k2 < k1 + minSeg || k2 > to - minSeg)
                            continue;

                        sq.Init();
                        seg = 0;
                        for (int k = from; k <= to; k++)
                        {
                            // Coefficients 0..3 belong to the piece before k1, 4..7 to the piece
                            // from k1 and 8..11 to the piece from k2; t runs from 0 to 1 over the
                            // range.
                            if (k == k1)
                                seg = 4;
                            else if (k == k2)
                                seg = 8;
                            double t = (double)(k - from) / span;
                            for (int m = 0; m < ncoef; m++)
                                line[m] = 0;
                            line[seg] = 1;
                            line[seg + 1] = t;
                            line[seg + 2] = t * t;
                            line[seg + 3] = t * t * t;
                            line[ncoef] = arr[k];
                            sq.AddLine(line, 1);
                        }

                        // условия непрерывности значения и производной в точках стыковки
                        for (seg = 0; seg < 8; seg += 4)
                        {
                            for (int m = 0; m <= ncoef; m++)
                                line[m] = 0;
                            // For each joint, one row makes the two pieces equal at t and one
                            // makes their first derivatives equal. The weight span*1e6 makes these
                            // rows almost exact compared with the data rows of weight 1.
                            double t = (double)((seg == 0 ? k1 : k2) - from) / span;
                            line[seg] = 1;
                            line[seg + 1] = t;
                            line[seg + 2] = t * t;
                            line[seg + 3] = t * t * t;
                            line[seg + 4] = -1;
                            line[seg + 5] = -t;
                            line[seg + 6] = -t * t;
                            line[seg + 7] = -t * t * t;
                            sq.AddLine(line, span * 1e6);
                            line[seg] = 0;
                            line[seg + 1] = 1;
                            line[seg + 2] = 2 * t;
                            line[seg + 3] = 3 * t * t;
                            line[seg + 4] = 0;
                            line[seg + 5] = -1;
                            line[seg + 6] = -2 * t;
                            line[seg + 7] = -3 * t * t;
                            sq.AddLine(line, span * 1e6);
                        }
                        // The solved coefficients are read back from line, and the error below is
                        // the sum of squared residuals for this pair of joints.
                        sq.GetBest(line);

                        double err = 0;
                        seg = 0;
                        for (int k = from; k <= to; k++)
                        {
                            if (k == k1)
                                seg = 4;
                            else if (k == k2)
                                seg = 8;
                            double t = (double)(k - from) / span;
                            double d = ((t * line[seg + 3] + line[seg + 2]) * t + line[seg + 1]) * t + line[seg] - arr[k];
                            err += d * d;
                        }
                        if (err < bestErr)
                        {
                            bestErr = err;
                            bestK1 = k1;
                            bestK2 = k2;
                            for (int m = 0; m < ncoef; m++)
                                bestCoefs[m] = line[m];
                        }
                    }
                }
                // The next, finer round is centred on the best joints found so far.
                center1 = bestK1;
                center2 = bestK2;
                range = 2 * step;
            }

            seg = 0;
            for (int k = from; k <= to; k++)
            {
                if (k == bestK1)
                    seg = 4;
                else if (k == bestK2)
                    seg = 8;
                double t = (double)(k - from) / span;
                arr[k] = (int)(((t * bestCoefs[seg + 3] + bestCoefs[seg + 2]) * t + bestCoefs[seg + 1]) * t + bestCoefs[seg]);
            }
            // firstVal and lastVal become old minus new end values, so subtracting them moves each
            // outside part by the same amount as its end, and the curve stays continuous at from
            // and to.
            firstVal -= arr[from];
            lastVal -= arr[to];
            for (int k = 0; k < from; k++)
                arr[k] -= firstVal;
            for (int k = to + 1; k < len; k++)
                arr[k] -= lastVal;
        }

        #region FindTwoSegments methods

        /// <summary>
        /// Locates two stripes in one line, one in each part of the line, by prefix sums over
        /// masked samples only. The line is split at its midpoint for long lines (span over 3/4 of
        /// avgheight, e.g. 37 &gt; 30) and at n-3 otherwise. For each pair of candidate windows it
        /// maximises s1²/l1 + s2²/l2 + s3²/l3, which is the best three-level constant fit. The
        /// result holds the first masked position, the start and end of each window, the last
        /// masked position + 1, and the mean of the rest as background.
        /// </summary>
        internal static int[] FindTwoSegments(double[] arr, BitArray mask, double avgheight)
        {
            int len = arr.Length, n = 0, n1 = -1;
            int i = 0;
            while (i < len && !mask[i])
                ++i;
            int j = len - 1;
            while (j >= 0 && !mask[j])
                --j;
            bool longline = j - i > avgheight * 3 / 4;
            // Lines with fewer than 12 positions from the first to the last masked sample have no
            // segments.
            if (i > j - 12)
                return null;
            double[] sums = new double[j - i + 2];
            int bordind = longline ? (i + j) >> 1 : j;
            for (int k = i; k <= j; ++k)
                if (mask[k])
                {
                    sums[n + 1] = sums[n] + arr[k];
                    ++n;
                    if (n1 < 0 && k >= bordind)
                        n1 = n;
                }
            if (longline == false)
                n1 = n - 3;

            // For each window length these give the start of the lowest-sum (-1) and highest-sum
            // (+1) window in each part, so each stripe may be darker or brighter than the rest.
            int[] il10 = FindBestSubsegment(sums, 0, n1, -1);
            int[] il11 = FindBestSubsegment(sums, 0, n1, +1);
            int[] il20 = FindBestSubsegment(sums, n1, n, -1);
            int[] il21 = FindBestSubsegment(sums, n1, n, +1);
            int[] res = new int[7];
            res[0] = i;
            res[5] = j + 1;
            double mxsum = 0;
            for (int il0 = 1; il0 < n1 - 1; ++il0)
                for (int dd0 = 0; dd0 < 2; ++dd0)
                {
                    int d0 = dd0 == 0 ? il10[il0] : il11[il0];
                    if (d0 < 0)
                        continue;
                    double s1 = sums[il0 + d0] - sums[d0];
                    for (int il1 = 1; il1 < n - n1 - 1; ++il1)
                        for (int dd1 = 0; dd1 < 2; ++dd1)
                        {
                            int d1 = dd1 == 0 ? il20[il1] : il21[il1];
                            if (d1 < 0)
                                continue;
                            double s2 = sums[d1 + il1] - sums[d1];
                            double s3 = sums[n] - s1 - s2;
                            // s3 is everything outside both windows, so the three counts add up to
                            // n.
                            double sum = (s1 * s1) / il0 + (s2 * s2) / il1 + (s3 * s3) / (n - il0 - il1);
                            if (sum > mxsum)
                            {
                                res[1] = d0;
                                res[2] = d0 + il0;
                                res[3] = d1;
                                res[4] = d1 + il1;
                                res[6] = (int)(s3 / (n - il0 - il1)); // background amplitude
                                mxsum = sum;
                            }
                        }
                }
            // res[1..4] hold compressed indices in increasing order. This walk over masked samples
            // turns them into grid positions, and it throws if any of them is never reached.
            n = 0;
            int k1 = 1;
            for (int k = i; k <= j && k1 < 5; ++k)
                if (mask[k])
                {
                    if (n == res[k1])
                        res[k1++] = k;
                    ++n;
                }
            if (k1 < 5)
                throw new Exception("wrong segment selection");
            return res;
        }

        /// <summary>
        /// For each window length i from 1 to to-from-1, finds the start j in [from+2, to-i-2] that
        /// maximises cf times the window sum rsum[j+i]-rsum[j]; ties keep the first. Lengths with
        /// no valid start stay -1. E.g. from = 0, to = 10, i = 3 tries j = 2..5. If no length fits
        /// at all, entry to-from-2 falls back to start from+1.
        /// </summary>
        private static int[] FindBestSubsegment(double[] rsum, int from, int to, double cf)
        {
            int[] il = new int[to - from];
            bool nonzero = false;
            for (int i = 1; i < to - from; ++i)
            {
                double mxs = double.MinValue;
                il[i] = -1;
                for (int j = from + 2; j <= to - i - 2; ++j)
                {
                    double s = (rsum[j + i] - rsum[j])*cf;
                    if (s > mxs)
                    {
                        mxs = s;
                        il[i] = j;
                        nonzero = true;
                    }
                }
            }
            if (!nonzero)
                il[to - from - 2] = from + 1;
            return il;
        }
        #endregion FindTwoSegments methods

        #region MakeCurve methods

        /// <summary>
        /// Bins strictly inside the amplitude bounds; the two edge bins, which are only partly
        /// covered, are left out of the smoothing.
        /// </summary>
        private void GetALimIdx(out int amin, out int amax)
        {
            amin = GetIndByAmp(m_amin, m_UseVarAmp) + 1;
            amax = GetIndByAmp(m_amax, m_UseVarAmp) - 1;
        }

        // Дополнительная коррекция уже проведенной кривой
        private void CorrectAddAmpCorr(double[] arr)
        {
            int i, j;
            int curamp = 0, nextamp;
            double cur = arr[0], next;
            int amin = -1, amax = -1;
            bool hasPoints = false;
            double shift = 0;
            int ss = 0;
            for (i = 1; i < AmpLTbl; i++)
            {
                nextamp = GetAmpByInd(i, m_UseVarAmp);
                next = arr[i];
                if (nextamp >= m_amin && nextamp <= m_amax)
                {
                    if (amin < 0)
                        amin = i;
                    amax = i;
                    ss++;
                    shift += next;
                    if (hasPoints)
                    {
                        for (j = curamp; j < nextamp; j += 1)
                        {
                            double v = (j - curamp) / (double)(nextamp - curamp);
                            // The (int) truncation happens on every addition, so fractions are
                            // dropped in each pass.
                            m_AddAmpCorr[j] += (int)((1 - v) * cur + v * next);
                        }
                    }
                    hasPoints = true;
                }
                cur = next;
                curamp = nextamp;
            }
            shift /= ss;

            int amp = GetAmpByInd(amin, m_UseVarAmp);
            for (i = 0; i < amp; i++)
                m_AddAmpCorr[i] += (int)arr[amin];
            amp = GetAmpByInd(amax, m_UseVarAmp);
            for (i = amp; i < m_AddAmpCorr.Length; i += 1)
                m_AddAmpCorr[i] += (int)arr[amax];

            for (i = 0; i < m_AddAmpCorr.Length; i += 1)
                m_AddAmpCorr[i] -= (int)shift;

            const double cnst = 0.5;
            if (m_findBackXT)
            {
                Console.WriteLine("BackXT correction: {0:F6}, {1:F6}, {2:F6}, {3:F6}", arr[AmpLTbl], arr[AmpLTbl + 1],
                    arr[AmpLTbl + 2], arr[AmpLTbl + 3]);
                // The cross-talk terms are moved by only half of the fitted increment in each
                // pass.
                m_XTX += arr[AmpLTbl] * cnst;
                m_XTY += arr[AmpLTbl + 1] * cnst;
                m_backXTX += arr[AmpLTbl + 2] * cnst;
                m_backXTY += arr[AmpLTbl + 3] * cnst;
            }
        }
        #endregion MakeCurve methods

        #region Lines

        /// <summary>
        /// For each point that passes CheckPlane it yields regressors Y/1e5, Z/1e5, (Y/1e5)², the
        /// cube of their sum or difference (chosen by the sign of X) and 1. The target is the
        /// offset from the plane, followed by i, j and the amplitude. The same array is reused for
        /// every row, so a consumer must copy a row before reading the next.
        /// </summary>
        private IEnumerable<double[]> FindJustPlane()
        {
            double[] line = new double[9];
            for (int i = 0; i < m_NX; ++i)
                for (int j = 0; j < m_NY; ++j)
                {
                    int amp;
                    double vlin;
                    VD3 pt2;
                    if (!CheckPlane(i, j, out amp, out pt2, out vlin))
                        continue;

                    double ph1 = pt2.Y / 100000;
                    double ph2 = pt2.Z / 100000;
                    double ph3 = pt2.X < 0 ? ph1 - ph2 : ph1 + ph2;
                    line[5] = vlin - m_pln[2];
                    line[0] = ph1;
                    line[1] = ph2;
                    line[2] = ph1 * ph1;
                    line[3] = ph3 * ph3 * ph3;
                    line[4] = 1;
                    line[6] = i;
                    line[7] = j;
                    line[8] = amp;
                    yield return line;
                }
        }

        /// <summary>
        /// Yields one row per in-bounds point: the column of its bin holds -vlin/|point|, followed
        /// by four shape terms and the plane offset as the target. It ends with 100 rows
        /// sqnpt*(c[i-1] - c[i]) = 0 that tie neighbouring bins together. E.g. 10000 points give a
        /// weight of 100/101/10 ≈ 0.099. The bin column is cleared after each yield because the row
        /// is reused.
        /// </summary>
        private IEnumerable<double[]> GoThroughPlane()
        {
            int npt = 0;
            double[] line = new double[m_LMatr + 1];
            for (int i = 0; i < m_NX; ++i)
                for (int j = 0; j < m_NY; ++j)
                {
                    int amp;
                    double vlin;
                    VD3 pt2;
                    if (!CheckPlane(i, j, out amp, out pt2, out vlin))
                        continue;

                    line[m_LMatr] = vlin - m_pln[2];

                    double ph1 = pt2.Y / 100000;
                    double ph2 = pt2.Z / 100000;
                    double ph3 = pt2.X < 0 ? ph1 - ph2 : ph1 + ph2;
                    int nc = GetIndByAmp(amp, m_UseVarAmp);
                    if (nc >= 0 && nc < AmpLTbl)
                    {
                        double a = -vlin / pt2.Length();
                        line[nc] = a;
                        line[AmpLTbl] = ph1;
                        line[AmpLTbl + 1] = ph2;
                        line[AmpLTbl + 2] = ph1 * ph1;
                        line[AmpLTbl + 3] = ph3 * ph3 * ph3;
                        yield return line;
                        line[nc] = 0;
                        ++npt;
                    }
                }
            double sqnpt = Math.Sqrt(npt) / (AmpLTbl) / 10;
            line[AmpLTbl] = line[AmpLTbl + 1] = line[AmpLTbl + 2] = line[AmpLTbl + 3] = line[m_LMatr] = 0;
            for (int i = 1; i < AmpLTbl; ++i)
            {
                line[i - 1] = sqnpt;
                line[i] = -sqnpt;
                yield return line;
                line[i - 1] = 0;
            }
        }

        /// <summary>
        /// Rejects unmasked points and points with amplitudes outside [m_amin, m_amax]. For the
        /// others, vlin equals m_pln[2] exactly when the point satisfies the plane relation set up
        /// in Init.
        /// </summary>
        private bool CheckPlane(int i, int j, out int amp, out VD3 pt2, out double vlin)
        {
            amp = 0;
            vlin = 0;
            pt2 = default(VD3);
            if (!m_Mask[i, j])
                return false;
            amp = m_Amp[i, j];
            if (amp < m_amin || amp > m_amax)
                return false;

            pt2 = GetPointByIndexes(i, j);
            vlin = pt2.X - m_pln[0] * pt2.Y - m_pln[1] * pt2.Z;
            return true;
        }

        /// <summary>
        /// For each row with segments, it averages the points of the three segments, leaving out 2
        /// samples next to each separator. Each masked point from the start of one segment to the
        /// end of the next is measured against the straight line joining their averages. The summed
        /// deviations per amplitude bin are turned into means. Empty bins between filled ones are
        /// interpolated; bins outside the filled range copy the nearest mean.
        /// </summary>
        private double[] GetAmpCorrByLines(int[,] sepLines)
        {
            double[] res = new double[RAmpLTbl];
            int[] nums = new int[AmpLTbl];
            int ntotal = 0;

            SQMatr sq = new SQMatr(4);
            double[] lline = new double[7];
            for (int i = 0; i < m_NX; ++i)
            {
                if (sepLines[i, 0] < 0)
                    continue;
                double a0, a1, a2;
                // Each range excludes its upper end; GetAveragePoint returns zero for an empty
                // range, and IsZero then skips that pair.
                VD3 pt0 = GetAveragePoint(i, sepLines[i, 0], sepLines[i, 1] - 2, out a0);
                VD3 pt1 = GetAveragePoint(i, sepLines[i, 2] + 2, sepLines[i, 3] - 2, out a1);
                VD3 pt2 = GetAveragePoint(i, sepLines[i, 4] + 2, sepLines[i, 5], out a2);
                if (pt1.IsZero())
                    continue;
                if (!pt0.IsZero())
                {
                    VD3 vec1 = (pt1 - pt0).Normalize();
                    SQMatr sq1 = new SQMatr(6);
                    for (int j = sepLines[i, 0] + 2; j <= sepLines[i, 3] - 2; ++j)
                    {
                        if (!m_Mask[i, j])
                            continue;
                        AddOnePoint(sepLines[i, 0], i, j, res, nums, lline, ref pt0, ref vec1,
                            m_findBackXT && sepLines[i, 3] - sepLines[i, 0] > 6 ? sq1 : null);
                        ++ntotal;
                    }
                    if (m_findBackXT)
                        if (sq1.PartSolve(4, 6))
                            sq.AddMatr(sq1);
                }
                if (!pt2.IsZero())
                {
                    VD3 vec1 = (pt2 - pt1).Normalize();
                    SQMatr sq1 = new SQMatr(6);
                    for (int j = sepLines[i, 2] + 2; j <= sepLines[i, 5] - 2; ++j)
                    {
                        if (!m_Mask[i, j])
                            continue;
                        AddOnePoint(sepLines[i, 2], i, j, res, nums, lline, ref pt1, ref vec1,
                            m_findBackXT && sepLines[i, 5] - sepLines[i, 2] > 6 ? sq1 : null);
                        ++ntotal;
                    }
                    if (m_findBackXT)
                        if (sq1.PartSolve(4, 6))
                            sq.AddMatr(sq1);
                }
            }

            int k = 1, kend = AmpLTbl - 2;
            bool qAll0 = true;
            foreach (int num in nums)
                if (num != 0)
                {
                    qAll0 = false;
                    break;
                }
            if (qAll0)
            {
                string msg = "GetAmpCorrByLines: no point found";
                LogWin.Default.Log.WriteLine(msg);
                throw new Exception("GetAmpCorrByLines: no point found");
            }
            // k moves up to the first bin that has points along with the bin below it, and kend
            // moves down to the last bin that has points along with the bin above it. E.g. filled
            // bins 3,4,7,9,10 give k = 4 and kend = 9. Bins 0..4 get mean4, bins 5,6 lie on the
            // line to mean7, bin 8 between mean7 and mean9, and bins 9..100 all get mean9.
            while (nums[k - 1] == 0 || nums[k] == 0)
                ++k;
            while (nums[kend + 1] == 0 || nums[kend] == 0)
                --kend;
            double avg1 = res[k] / nums[k];
            for (int i = 0; i <= k; ++i)
                res[i] = avg1;
            for (int i = k + 1; i <= kend; ++i)
                if (nums[i] != 0)
                {
                    double avg2 = res[i] / nums[i];
                    if (i - k > 1)
                    {
                        double d = (avg2 - avg1) / (i - k);
                        for (int j = k + 1; j < i; ++j)
                            res[j] = avg1 + d * (j - k);
                    }
                    res[i] = avg2;
                    k = i;
                    avg1 = avg2;
                }
            while (kend < AmpLTbl)
                res[kend++] = avg1;
            if (m_findBackXT)
            {
                sq.GetBest(lline);
                for (int i = 0; i < 4; ++i)
                    res[AmpLTbl + i] = lline[i];
            }
            return res;
        }

        /// <summary>
        /// Projects the point onto the line through pt0 with unit direction vec1 and records the
        /// difference in distance from the origin, projection minus point, in the bin of its
        /// amplitude. That bin must lie in 0..AmpLTbl-1, so the amplitude must not exceed ALIM.
        /// When sm1 is given it also adds a row for the fit of the cross-talk terms.
        /// </summary>
        private void AddOnePoint(int j0, int i, int j, double[] res, int[] nres, double[] lline, ref VD3 pt0, ref VD3 vec1, SQMatr sm1)
        {
            VD3 pt1 = GetPointByIndexes(i, j);
            double pr = (pt1 - pt0).CMul(vec1);
            VD3 pt2 = pt0 + vec1 * pr;
            double ad = pt2.Length() - pt1.Length();
            int amp = m_Amp[i, j];
            int nc = GetIndByAmp(amp, m_UseVarAmp);
            res[nc] += ad;
            ++nres[nc];
            // A zero amplitude is treated as 1 so that cos/amp and sin/amp stay finite.
            if (amp == 0)
                amp = 1;
            if (sm1 != null)
            {
                int ph = m_Ph[i, j];
                double cos = MyMath.Cos32(ph << 16);
                double sin = MyMath.Sin32(ph << 16);
                lline[0] = cos / amp;
                lline[1] = sin / amp;
                lline[2] = cos * amp;
                lline[3] = sin * amp;
                lline[4] = 1;
                lline[5] = j - j0;
                lline[6] = ad;
                sm1.AddLine(lline, 1);
                m_sumAXTX += cos * amp;
                m_sumAXTY += sin * amp;
            }
        }

        /// <summary>
        /// Phase is stored as a fraction of a wave in units of 1/65536. The base offset m_dcorr and
        /// the table entry divided by the wavelength are added, and so is the cross-talk term. The
        /// whole number of waves is then chosen so the distance falls nearest the reference plane:
        /// wl = 500, z = 0.3, plane 10120 gives round(20.24 - 0.3) = 20, so 20.3*500 = 10150. The
        /// amplitude indexes m_AddAmpCorr directly and must lie in 0..ALIM.
        /// </summary>
        private VD3 GetPointByIndexes(int i, int j)
        {
            int amp = m_Amp[i, j];				// Амплитуда, приведенная в таблицу
            int phase = m_Ph[i, j];				// Фаза
            double z = (phase + m_dcorr) / (double)0x10000 + (double)m_AddAmpCorr[amp] / m_wl;
            // The phase is shifted into the upper 16 bits before Cos32/Sin32, the same scaling
            // used wherever phase feeds these functions in this class.
            double cosPh = MyMath.Cos32(phase << 16);
            double sinPh = MyMath.Sin32(phase << 16);
            if (amp == 0) amp = 1;
            z += ((cosPh * m_XTX + sinPh * m_XTY) / amp + (cosPh * m_backXTX + sinPh * m_backXTY) * amp) / m_wl;
            int x, y;
            double pln = GetPlnDistByIdx(i, j, out x, out y);
            pln = (z + Math.Round(pln / m_wl - z)) * m_wl;
            VD3 v = m_defl.GetPointByFS(x, y, pln);
            return v;
        }

        // Вычисление расстояния до плоскости по нормированным координатам
        private double GetPlnDistByIdx(int i, int j, out int x, out int y)
        {
            // AX and AY are scaled by 0x2000 and cast through uint to give the integer ray
            // coordinates that GetPointByFS takes.
            x = (int)(uint)(m_AX[i, j] * 0x2000);
            y = (int)(uint)(m_AY[i, j] * 0x2000);
            VD3 v = m_defl.GetPointByFS(x, y, m_avg);
            v = Symm(v);
            // Points along the ray are t*v. Putting them into X - a*Y - b*Z = c gives t = c/(vX -
            // a*vY - b*vZ), and k = t - 1. The result m_avg + k*|v| moves from m_avg along the ray
            // by the extra length; e.g. t = 1.2 with |v| = m_avg = 1000 gives 1200.
            double k = m_pln[2] / (v.X - m_pln[0] * v.Y - m_pln[1] * v.Z) - 1;
            return m_avg + k * v.Length();
        }

        /// <summary>
        /// Mean 3D point and mean amplitude of the masked samples in [j1, j2) of row i; both are
        /// zero when no sample is masked.
        /// </summary>
        private VD3 GetAveragePoint(int i, int j1, int j2, out double amp)
        {
            int k = 0;
            amp = 0;
            VD3 res = VD3.Zero;
            for (int j = j1; j < j2; ++j)
                if (m_Mask[i, j])
                {
                    amp += m_Amp[i, j];
                    VD3 v = GetPointByIndexes(i, j);
                    res += v;
                    ++k;
                }
            if (k != 0)
            {
                res /= k;
                amp /= k;
            }
            return res;
        }

        /// <summary>
        /// Fits the five coefficients of the plane model over the FindJustPlane rows, then
        /// enumerates them again and records each point's truncated residual as a new or an old
        /// error. Both passes rebuild the points from the current table.
        /// </summary>
        private void CreatePlaneStatistics(CalibrationAmpStatistics1F res, bool qnew)
        {
            double d;
            double[] plane = SQMatr.SmartLSQ(5, FindJustPlane(), 2, 3, out d, 1e-06);
            Console.WriteLine("Ord2={0:F3}, Ord3={1:F3}", plane[2], plane[3]);

            foreach (double[] lline in FindJustPlane())
            {
                int i = (int)lline[6], j = (int)lline[7];
                double dt = lline[0] * plane[0] + lline[1] * plane[1] + lline[2] * plane[2] + lline[3] * plane[3] + plane[4] - lline[5];
                if (qnew)
                    res.SetNewErr(i, j, (int)lline[8], (int)dt, m_Ph[i, j]);
                else
                    res.SetOldErr(i, j, (int)lline[8], (int)dt);
            }
        }

        /// <summary>
        /// Takes the error, amplitude and grid position of each measured point from columns
        /// RAmpLTbl..RAmpLTbl+3 of the GoThroughLines rows. The closing tie rows carry i = -1 and
        /// are skipped, and errors are truncated to integers.
        /// </summary>
        private void CreatePlaneStatisticsByLines(CalibrationAmpStatistics1F res, bool qnew)
        {
            foreach (double[] lline in GoThroughLines(res.SepLines, false))
            {
                int i = (int)lline[RAmpLTbl + 2];
                if (i < 0)
                    continue;
                int j = (int)lline[RAmpLTbl + 3];
                int dt = (int)lline[RAmpLTbl + 0];
                int amp1 = (int)lline[RAmpLTbl + 1];
                if (qnew)
                {
                    res.SetNewErr(i, j, amp1, dt, m_Ph[i, j]);
                    if (m_savepts != null && i >= 520 && i <= 530)
                        SavePoint(i, j, dt);
                }
                else
                    res.SetOldErr(i, j, amp1, dt);
            }

            if (m_savepts != null)
            {
                m_savepts.Close();
                m_savepts = null;
            }
        }

        /// <summary>
        /// Writes a text line of x, y, amplitude, plane distance, phase and the error plus both the
        /// accumulated table entry and the corrector's own ACorr entry for this amplitude.
        /// </summary>
        private void SavePoint(int x, int y, int derr)
        {
            int amp = m_Amp[x, y];				// Амплитуда, приведенная в таблицу
            int phase = m_Ph[x, y];				// Фаза
            derr += m_AddAmpCorr[amp] + m_rays.Corrector(m_nf).ACorr.ACorr[amp];
            int px, py;
            double pln = GetPlnDistByIdx(x, y, out px, out py);
            m_savepts.WriteLine("{4} {5} {0} {1:F0} {2} {3}", amp, pln, phase, derr, x, y);
            m_lastsavedx = x;
            m_lastsavedy = y;
        }

        // This looks similar to FindJustPlane() but is tricky - this function goes over all regions
        // corresponding to transitions between adjacent hologram lines and
        // - adds a corresponding row to AmpLTbl table between hologram row and
        // - sets the corresponding element in that line to 1

        private IEnumerable<double[]> GoThroughLines(int[,] sepLines, bool _forSQ)
        {
            int npt = 0;
            double[] line = new double[m_LMatr + 1];
            for (int i = 0; i < m_NX; ++i)
                if (sepLines[i, 0] >= 0)
                {
                    double am0, am1, am2;
                    VD3 pt0 = GetAveragePoint(i, sepLines[i, 0], sepLines[i, 1] - 2, out am0);
                    VD3 pt1 = GetAveragePoint(i, sepLines[i, 2] + 2, sepLines[i, 3] - 2, out am1);
                    VD3 pt2 = GetAveragePoint(i, sepLines[i, 4] + 2, sepLines[i, 5], out am2);
                    if (!pt1.IsZero())
                    {
                        if (!pt0.IsZero())
                        {
                            VD3 vec1 = (pt1 - pt0).Normalize();
                            for (int j = sepLines[i, 0] + 2; j <= sepLines[i, 3] - 2; ++j)
                            {
                                if (m_Mask[i, j])
                                {
                                    int qr = AddSErr(line, i, j, pt0, vec1, (am0 + am1) / 2, _forSQ);
                                    // Points that AddSErr rejects produce no row; for the rest the
                                    // indicator column it returns is reset after the yield, so the
                                    // reused row holds only one 1.
                                    if (qr < 0) continue;
                                    yield return line;
                                    line[qr] = 0;
                                    ++npt;
                                }
                            }
                        }
                        if (!pt2.IsZero())
                        {
                            VD3 vec1 = (pt2 - pt1).Normalize();
                            for (int j = sepLines[i, 2] + 2; j <= sepLines[i, 5] - 2; ++j)
                                if (m_Mask[i, j])
                                {
                                    int qr = AddSErr(line, i, j, pt1, vec1, (am1 + am2) / 2, _forSQ);
                                    if (qr < 0) continue;
                                    yield return line;
                                    line[qr] = 0;
                                    ++npt;
                                }
                        }
                    }
                }
            double sqnpt = Math.Sqrt(npt) / AmpLTbl / 10;
            // The tie rows have a target of 0 and are marked with i = -1 in the position column.
            line[RAmpLTbl] = 0; line[RAmpLTbl + 2] = -1;
            if (m_findBackXT)
                line[AmpLTbl] = line[AmpLTbl + 1] = line[AmpLTbl + 2] = line[AmpLTbl + 3] = 0;
            for (int i = 1; i < AmpLTbl; ++i)
            {
                line[i - 1] = sqnpt;
                line[i] = -sqnpt;
                yield return line;
                line[i - 1] = 0;
            }
        }

        /// <summary>
        /// Measures the same projection difference as AddOnePoint. It rejects amplitudes outside
        /// [m_amin, m_amax] and bins outside 0..AmpLTbl-1 by returning -1; otherwise it sets a 1 in
        /// the bin column and returns that column so the caller can clear it.
        /// </summary>
        private int AddSErr(double[] line, int i, int j, VD3 pt0, VD3 vec1, double amid, bool _forSQ)
        {
            VD3 pt1 = GetPointByIndexes(i, j);
            double pr = (pt1 - pt0).CMul(vec1);
            VD3 pt2 = pt0 + vec1 * pr;
            double ad = pt2.Length() - pt1.Length();
            int amp = m_Amp[i, j];
            if (amp < m_amin || amp > m_amax)
                return -1;
            int nc = GetIndByAmp(amp, m_UseVarAmp);
            if (nc < 0 || nc >= AmpLTbl)
                return -1;
            line[nc] = 1;
            line[RAmpLTbl] = ad;
            line[RAmpLTbl + 1] = amp;
            line[RAmpLTbl + 2] = i;
            line[RAmpLTbl + 3] = j;
            if (m_findBackXT)
            {
                int ph = m_Ph[i, j];
                // The cross-talk regressors compare this point's amplitude with amid, the mean
                // amplitude of the two segments, as 1/sqrt(amp) - 1/sqrt(amid) and amp - amid,
                // each times the cosine and sine of the phase.
                double cos = amp == 0 ? 0 : 1 / Math.Sqrt(amp) - 1 / Math.Sqrt(amid);
                double sin = amp - amid;
                line[AmpLTbl + 0] = cos * MyMath.Cos32(ph << 16);
                line[AmpLTbl + 1] = cos * MyMath.Sin32(ph << 16);
                line[AmpLTbl + 2] = sin * MyMath.Cos32(ph << 16);
                line[AmpLTbl + 3] = sin * MyMath.Sin32(ph << 16);
            }
            return nc;
        }
        #endregion Lines

        // внутренняя функция: определяет амплитудные границы "хороших" точек
        private void GetAmpBnd(out int amin, out int amax)
        {
            int[] GrArr = new int[ALIM + 1];
            int TSum = 0;

            int i, j, amp;
            for (i = 0; i < m_NX; ++i)
                for (j = 0; j < m_NY; ++j)
                    if (m_Mask[i, j])
                    {
                        amp = m_Amp[i, j];
                        if (amp < 0 || amp > ALIM)
                            continue;
                        GrArr[amp]++;
                        TSum++;
                    }

            TSum /= 100; // 1 процент

            int isum = amin = 0;
            while (isum < TSum)
            {
                isum += GrArr[amin];
                amin++;
            }

            isum = 0;
            amax = ALIM;
            while (isum < TSum)
            {
                isum += GrArr[amax];
                amax--;
            }
        }
    }
}

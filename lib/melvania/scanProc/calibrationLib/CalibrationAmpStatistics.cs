/*
 * Gathers per-pass statistics of distance deviations against amplitude, turns them into amplitude
 * correction tables and writes them to files; it also searches for the matching of measured
 * markers to known base points. CalibrationAmpStatistics1F takes one sample at a time through
 * SetOldErr and SetNewErr, filling two histograms, a per-pixel error map, the TStat table and
 * phase tables. CloseTbl then turns TStat column 2 from a sum of squares into an RMS value.
 * CalibrationAmpStatistics holds one such object per pass, and SaveAmpDependency reads them with
 * each pass's corrector to write a .cor table, a CSV, a dispersion plot and per-pass images.
 * BestDeflTrans stands apart and picks the marker assignment that best keeps base pairwise
 * distances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using melvania.CorrLib;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.scanProc.calibrationLib
{
    /// <summary>
    /// Holds the statistics of one pass. Rows of TStat are amplitude steps: column 0 is the
    /// amplitude from GetAmpByInd, column 1 is read by the writers as the correction delta, column
    /// 2 is the sum of squared deviations (RMS after CloseTbl) and column 3 is the sample count.
    /// </summary>
    public class CalibrationAmpStatistics1F
    {
        /// <summary>
        /// Number of amplitude columns in each histogram; with AmpMax this gives 24000 / 800 = 30
        /// amplitude units per column.
        /// </summary>
        private const int lhist = 800;
        /// <summary>
        /// Histogram rows are 0..600, and SetErr adds 300 to the bin, so a deviation of zero lands
        /// in the middle row.
        /// </summary>
        private const int hhist = 600;
        /// <summary>
        /// Base width of one histogram row in deviation units; the constructor multiplies it by the
        /// wl coefficient.
        /// </summary>
        private const double hstep = 4e-5;
        private const int AmpMax = 24000;
        /// <summary>
        /// Amplitude bins of the phase table: amplitudes are mapped onto 0..31 over the range
        /// 0..20000.
        /// </summary>
        private const int nampstep = 32;
        /// <summary>
        /// Phase bins: the low 16 bits of the phase are reduced to 0..15.
        /// </summary>
        private const int nphstep = 16;

        /// <summary>
        /// Per-pixel map of the new deviation, stored as a signed root value clamped to -255..255
        /// and drawn by SaveBitmaps.
        /// </summary>
        private norlania.lib.math.MemI m_newErr;
        private norlania.lib.math.MemI m_oldHist;
        private norlania.lib.math.MemI m_newHist;
        private int[,] m_SepLines;
        private double m_sderr;
        private int m_npts;
        /// <summary>
        /// Per amplitude bin and phase bin: summed deviation and sample count, averaged in
        /// GetPhErr.
        /// </summary>
        private double[,] m_pherrsum;
        private int[,] m_phnerr;
        /// <summary>
        /// Per phase bin: summed deviation times the square root of the converted amplitude, with
        /// its count.
        /// </summary>
        private double[] m_phlinsum;
        private int[] m_phnlin;
        private bool m_sqr;
        private double m_cfhist;
        private double m_hstep;

        internal string FrName;
        internal double[] BackXT;
        internal double[,] TStat;

        /// <param name="nx"></param>Length of channels
        /// <param name="ny"></param>Number of channels
        /// <param name="sqr"></param>Whether data has square shape or linear
        /// <param name="wl"></param>Scalling coefficient. Depends on wavelegth
        internal CalibrationAmpStatistics1F(int nx, int ny, double wl, bool sqr)
        {
            // The error map is nx by ny, while both histograms have a fixed size of 800 by 601.
            m_newErr = new norlania.lib.math.MemI(nx, ny);
            m_oldHist = new norlania.lib.math.MemI(lhist, hhist + 1);
            m_newHist = new norlania.lib.math.MemI(lhist, hhist + 1);
            m_sqr = sqr;
            m_hstep = CalibrationAmpStatistics1F.hstep * wl;
            m_cfhist = AmpMax / (double)CalibrationAmpStatistics1F.lhist;
            // Only column 0 is filled here; SetNewErr adds into columns 2 and 3.
            this.TStat = new double[CalibrateAmpCorrBase.AmpLTbl, 4];
            for (int i = 0; i < CalibrateAmpCorrBase.AmpLTbl; i++)
                this.TStat[i, 0] = CalibrateAmpCorrBase.GetAmpByInd(i, sqr);

            m_pherrsum = new double[nampstep, nphstep];
            m_phnerr = new int[nampstep, nphstep];
            m_phlinsum = new double[nphstep];
            m_phnlin = new int[nphstep];
        }

        /// <summary>
        /// Maps a raw amplitude to a histogram column, or -1 when the converted amplitude is
        /// negative or at least 24000. Example: converted 15000 gives 15000 / 30 = column 500.
        /// </summary>
        private int CvtAmp(int amp)
        {
            amp = CalibrateAmpCorrBase.ConvertAmp(amp, m_sqr);
            if (amp < 0 || amp >= CalibrationAmpStatistics1F.AmpMax)
                return -1;

            return (int)(amp / m_cfhist);
        }

        /// <summary>
        /// Inverse of CvtAmp, used for the axis labels: column times 30, and when m_sqr is set the
        /// value is squared over 20000. Example: column 400 gives 12000, or 12000 * 12000 / 20000 =
        /// 7200 with m_sqr.
        /// </summary>
        internal int GetAmp(int px)
        {
            double res = px * m_cfhist;
            if (m_sqr)
                res = res*res/20000.0;
            return (int)res;
        }

        internal void SetOldErr(int x, int y, int amp, int ddis)
        {
            // The old correction only feeds the old histogram; no pixel map and no TStat or phase
            // statistics are updated.
            SetErr(null, m_oldHist, x, y, amp, ddis);
        }

        /// <summary>
        /// Функция установаки ошибок новой корркции.
        /// </summary>
        /// <param name="x">Номер колонки.</param>
        /// <param name="y">Номер строки.</param>
        /// <param name="amp">Амплитуда.</param>
        /// <param name="ddis">Дистанция.</param>
        internal void SetNewErr(int x, int y, int amp, int ddis, int ph)
        {
            // Besides the new histogram and pixel map, the sample is added to TStat, to the
            // overall mean square and to the phase tables.
            SetErr(m_newErr, m_newHist, x, y, amp, ddis);
            // TStat - statistics of corrections based on amplitudes
            int i = CalibrateAmpCorrBase.GetIndByAmp(amp, m_sqr);
            // Indices outside the table are skipped for TStat only; the overall sums below still
            // count the sample.
            if (i >= 0 && i < CalibrateAmpCorrBase.AmpLTbl) 
            {
                this.TStat[i, 2] += MyMath.sqr(ddis);
                this.TStat[i, 3] += 1;
            }
            m_npts++;
            m_sderr += MyMath.sqr(ddis);

            amp = CalibrateAmpCorrBase.ConvertAmp(amp, m_sqr);
            // Example: converted amplitude 10000 gives round(10000 * 32 / 20000) = bin 16;
            // amplitudes near 20000 and above round to 32 and the sample is left out of the phase
            // tables.
            i = MyMath.IRound(amp*(double)CalibrationAmpStatistics1F.nampstep/20000.0);
            if (i >= CalibrationAmpStatistics1F.nampstep)
                return;

            // Scales the low 16 bits to 0..15: phase 0x8000 gives 32768 * 16 >> 16 = 8.
            ph = ((ph&0xffff)*nphstep)>>nphstep;
            m_pherrsum[i, ph] += ddis;
            m_phnerr[i, ph]++;
            m_phlinsum[ph] += ddis*Math.Sqrt(amp);
            m_phnlin[ph]++;
        }

        private void SetErr(MemI _map, MemI _hist, int x, int y, int amp, int ddis)
        {
            // Deviation in histogram rows; the +300 centres it in the 601-row histogram, and rows
            // outside 0..600 are not counted.
            double d = ddis/m_hstep;
            int cdd = (int)d + 300;

            int cAmp = CvtAmp(amp);
            if (cAmp >= 0 && cdd >= 0 && cdd <= hhist)
                ++_hist[cAmp, cdd];
            // Signed square-root compression for the map: d = 255 gives sqrt(255 * 255) = 255 and
            // d = 1 gives about 15, so small deviations stay visible.
            int ndis = (int)(d < 0 ? -Math.Sqrt(-255*d) : Math.Sqrt(255*d));
            if(_map != null)
            {
                ndis = Math.Min(255, Math.Max(-255, ndis));
                _map[x, y] = ndis;
            }
        }
        /// <summary>
        /// Turns each TStat column 2 into the RMS deviation of its row (rows with no samples stay
        /// 0) and the overall sum into an RMS; callers that read column 2 as a spread need this to
        /// have run first.
        /// </summary>
        internal double[,] CloseTbl()
        {
            for (int i = 0; i < CalibrateAmpCorrBase.AmpLTbl; i++)
            {
                if(TStat[i, 3] > 0)
                    this.TStat[i, 2] = Math.Sqrt(TStat[i, 2] / TStat[i, 3]);
            }
            m_sderr = Math.Sqrt(m_sderr/m_npts);
            return this.TStat;
        }

        internal MemI NewErr
        {
            get
            {
                return m_newErr;
            }
        }

        /// <summary>
        /// Returns the old or new histogram together with the row width, which FillBitmaskByHist
        /// uses for its vertical labels.
        /// </summary>
        internal MemI GetHist(bool qnew, out double vstep)
        {
            vstep = m_hstep;
            if (!qnew)
                return m_oldHist;
            return m_newHist;
        }

        /// <summary>
        /// Per map column x, up to six row positions drawn as white marks on the error image; a
        /// negative first entry means no marks for that column.
        /// </summary>
        internal int[,] SepLines
        {
            get { return m_SepLines; }
            set { m_SepLines = value; }
        }


        /// <summary>
        /// Builds a 32-row table: column 0 is the amplitude at the start of the bin (i / 32,
        /// squared when m_sqr, times 20000, so bin 16 gives 10000 or 5000) and columns 1..16 are
        /// the rounded mean deviation per phase bin, 0 where empty. linres gets the truncated
        /// per-phase mean of the amplitude-weighted sums.
        /// </summary>
        internal int[,] GetPhErr(out int[] linres)
        {
            int[,] res = new int[nampstep,nphstep+1];
            for (int i = 0; i < nampstep; i++)
            {
                double x = i/(double)nampstep;
                if (m_sqr)
                    x *= x;
                res[i, 0] = MyMath.Round(x*20000.0);
           
                for (int j = 0; j < nphstep; j++)
                    res[i, j+1] = m_phnerr[i, j] == 0 ? 0 : MyMath.Round(m_pherrsum[i, j] / m_phnerr[i, j]);
            }

            linres = new int[nphstep];
            for (int j = 0; j < nphstep; j++)
                linres[j] = m_phnlin[j] == 0 ? 0 : (int)(m_phlinsum[j] / m_phnlin[j]);

            return res;
        }

        /// <summary>
        /// Получить интервал отфильтрованных данных.
        /// </summary>
        /// <param name="pmin">Минимум амплитуды.</param>
        /// <param name="pmax">Максимум амплитуды.</param>
        internal void GetLimits(out int pmin, out int pmax)
        {
            GetLimits(TStat, out pmin, out pmax);
        }
        /// <summary>
        /// метод определения границ статистики для корректорной таблицы
        /// по амлплитуде.
        /// </summary>
        /// <param name="tstat">Исходная таблица статистики.</param>
        /// <param name="pmin">Граница по минимуму.</param>
        /// <param name="pmax">Граница по максимуму.</param>
        internal static void GetLimits(double[,] tstat, out int pmin, out int pmax)
        {
            // Finds the first and last rows whose sum and count are both nonzero. When every row
            // is empty, pmin ends at L and pmax at -1, so callers test pmin <= pmax.
            int L = tstat.GetLength(0);
            pmin = 0;
            pmax = L - 1;
            while (pmin < L && (tstat[pmin, 2] == 0 || tstat[pmin, 3] == 0))
                pmin++;
            while (pmax >= 0 && (tstat[pmax, 2] == 0 || tstat[pmax, 3] == 0))
                pmax--;
        }
    }

    #region correction statistics public class
    /// <summary>
    /// Collects the per-pass CalibrationAmpStatistics1F objects; FStat has NF slots filled through
    /// SetStat.
    /// </summary>
    public class CalibrationAmpStatistics
    {
        public int NF;
        public bool UseSqrt;
        public string ScanDate;
        public string ConfName;
        public CalibrationAmpStatistics1F[] FStat;
        public List<string> OutFiles;
        

        public CalibrationAmpStatistics(int _NF, bool _UseSqrt)
        {
            this.NF = _NF;
            this.UseSqrt = _UseSqrt;
            this.FStat = new CalibrationAmpStatistics1F[_NF];
        }
        internal void SetStat(int i, CalibrationAmpStatistics1F cres)
        {
            this.FStat[i] = cres;
        }
        /// <summary>
        /// Функция расчет дисперсии для главного процессора в оболочке эксперта.
        /// </summary>
        /// <returns>Массив масимумов аддитивных дисперсий для каждого процессора.</returns>
        public double[] CalculateDisp()
        {
            // Passes with no valid rows keep 0 in the result.
            double[] sigmax = new double[NF];
            for (int ii = 0; ii < NF; ii++)
            {
                double[,] tstat = this.FStat[ii].TStat;
                int pmin;
                int pmax;
                this.FStat[ii].GetLimits(out pmin, out pmax);
                if (pmin <= pmax)
                {
                    // Averages column 2 over the top sixth of the valid range. Example: pmin 10,
                    // pmax 60 gives kmin = max(10, 50) = 50 and the mean of 11 rows.
                    int kmin = Math.Max(pmin, pmax * 5 / 6);
                    double s = 0;
                    for (int jj = kmin; jj <= pmax; jj++)
                        s += tstat[jj, 2];
                    sigmax[ii] = s / (pmax - kmin + 1);
                }
            }
            return sigmax;
        }
        /// <summary>
        /// Функция определения граф дисперсии процессора.
        /// </summary>
        /// <returns>Граф дисперсии.</returns>
        public double[,] GetHFStat()
        {
            // Uses the last pass's table.
            return this.FStat[NF - 1].TStat;
        }
    }
    #endregion

    /// <summary>
    /// Writes every output file for a finished run. The static SaveAmpDep builds an instance, and
    /// the fields are set at the start of the instance SaveAmpDep before any writer runs, so the
    /// writers depend on that order.
    /// </summary>
    public class SaveAmpDependency
    {
        private melvania.CorrLib.RayInfoEx rays;
        private CalibrationAmpStatistics corr;
        private Calibrator calib;
        private string c3dName;
        private string ampFName;
        private int NF;
        private string[] opmodes;
        private string[] frpass;
        private CalibrationAmpStatistics1F[] fstat;

        internal static List<string> SaveAmpDep(RayInfoEx _rays, CalibrationAmpStatistics _corr, Calibrator _calib)
        {
            SaveAmpDependency ch = new SaveAmpDependency(_rays, _corr, _calib);

            return ch.SaveAmpDep();
        }

        private SaveAmpDependency(RayInfoEx _rays, CalibrationAmpStatistics _corr, Calibrator _calib)
        {
            rays = _rays;
            corr = _corr;
            calib = _calib;
        }

        private List<string> SaveAmpDep()
        {
            c3dName = calib.scanName;
            // Output base name: the scan's directory, then "am_" and the scan file name without
            // extension, so dir/scan.c3d becomes dir/am_scan; each writer adds its own suffix.
            ampFName = c3dName.Substring(0, c3dName.LastIndexOf(Path.DirectorySeparatorChar) + 1) + "am_" + Path.GetFileNameWithoutExtension(c3dName);
            NF = rays.NFreqs();
            opmodes = rays.OpModes();
            frpass = rays.FreqPasses();
            fstat = this.corr.FStat;

            List<string> res = new List<string>();

            res.Add(SaveCorFile());
            res.Add(SaveXLS());
            // SaveDispBMP returns null when the plot is not saved, and that null is still added to
            // the list.
            res.Add(SaveDispBMP());

            for (int i = 0; i < NF; i++)
                SaveBitmaps(res, i);

            // The optional _bxt.csv is taken from the last pass only and is written as one
            // comma-separated line.
            double[] bxt = fstat[NF - 1].BackXT;
            if (bxt != null)
            {
                string fn = ampFName + "_bxt.csv";
                StreamWriter fl = new StreamWriter(fn);
                fl.WriteLine(String.Join(",", bxt));
                fl.Close();
                res.Add(fn);
            }
            
            return res;
        }
        private void SaveBitmaps(List<string> res, int i)
        {
            // Save ErrM files
            MemI newErr = fstat[i].NewErr;
            int[,] sepLines = fstat[i].SepLines;
            string fn = null;
            // Error map image: negative values drive the red channel and positive values the green
            // channel, using the clamped -255..255 values from SetErr.
            using (var MyBitmap = new Bitmap(newErr.NX, newErr.NY, PixelFormat.Format24bppRgb))
            {
                for (int x = 0; x < newErr.NX; x++)
                {
                    for (int y = 0; y < newErr.NY; y++)
                    {
                        int v = newErr[x, y];
                        if (v < 0)
                            MyBitmap.SetPixel(x, y, Color.FromArgb(-v, 0, 0));
                        else
                            MyBitmap.SetPixel(x, y, Color.FromArgb(0, v, 0));
                    }
                    // Columns with separator data get six white pixels at the stored rows.
                    if (sepLines != null && sepLines[x, 0] >= 0)
                    {
                        for (int j = 0; j < 6; j++)
                            MyBitmap.SetPixel(x, sepLines[x, j], Color.White);
                    }
                }
                fn = ampFName + "_pl#" + i + ".jpg";
                MyBitmap.Save(fn, ImageFormat.Jpeg);
                res.Add(fn);
            }
            // Save *_old.png and *_new.png
            {
                double vstep;
                var mi = fstat[i].GetHist(false, out vstep);
                // The bitmap is 64 pixels wider than the histogram for the label margin; it is
                // reused for the new histogram because FillBitmaskByHist repaints every pixel of a
                // bitmap this size.
                using (var MyBitmap = new Bitmap(mi.NX + 64, mi.NY, PixelFormat.Format24bppRgb))
                {
                    FillBitmaskByHist(MyBitmap, mi, vstep, 64, fstat[i].GetAmp);
                    fn = ampFName + "_pl#" + i + "_old.png";
                    MyBitmap.Save(fn, ImageFormat.Png);
                    res.Add(fn);
                    mi = fstat[i].GetHist(true, out vstep);
                    FillBitmaskByHist(MyBitmap, mi, vstep, 64, fstat[i].GetAmp);
                    fn = ampFName + "_pl#" + i + "_new.png";
                    MyBitmap.Save(fn, ImageFormat.Png);
                    res.Add(fn);
                }
            }
        }

        private string SaveCorFile()
        {
            // Save COR
            StreamWriter fl;
            // The amplitude column of pass 0 serves for every pass, so all TStat tables are taken
            // to have the same length.
            double[,] tstat = fstat[0].TStat;
            int L = tstat.GetLength(0);
            bool useSqrt = this.corr.UseSqrt;
            string fn = this.ampFName + ".cor";
            fl = new StreamWriter(fn);
            fl.NewLine = "\r\n";
            fl.WriteLine("<PARAMETERS xmlns:corr=\"corr\">");
            fl.WriteLine("  <corr:Corrections>");
            fl.WriteLine("    <corr:C.DistAmplGroup>");
            for (int i = 0; i < NF; i++)
            {
                string ns = "";
                // The frequency pass string's first character is a digit indexing opmodes, and the
                // text from its third character on is the frequency key.
                string frp = frpass[i].Substring(2);
                string opm = opmodes[frpass[i][0] - '0'];
                ACorrStruct acr = rays.Corrector(i).ACorr;
                for (int j = 0; j < L; j++)
                {
                    int x = (int)tstat[j, 0];
                    // The written value is the current corrector's value at this amplitude plus
                    // the delta in TStat column 1; passes without a corrector use 0 as the base.
                    int v = acr == null ? 0 : (int)acr.GetCorr((double)x);
                    int n = (int)fstat[i].TStat[j, 1];
                    if (j > 0)
                        ns += " ";
                    if (!useSqrt)
                        ns += (v + n).ToString();
                    else
                        ns += x.ToString() + " " + (v + n).ToString();
                }
                // Plain form writes only the values plus ACorrStep taken from the amplitude of row
                // 1, so it needs at least two rows; the variable form writes amplitude and value
                // pairs.
                if (!useSqrt)
                    fl.WriteLine("      <corr:C.DistAmpl FreqTypeKey=\"{0}\" OpModeKey=\"{1}\" ACorrStep=\"{2}\">{3}</corr:C.DistAmpl>", frp, opm, (int)tstat[1, 0], ns);
                else
                    fl.WriteLine("      <corr:C.DistAmplVar FreqTypeKey=\"{0}\" OpModeKey=\"{1}\">{2}</corr:C.DistAmplVar>", frp, opm, ns);
            }
            fl.WriteLine("    </corr:C.DistAmplGroup>");
            fl.WriteLine("  </corr:Corrections>");
            fl.WriteLine("</PARAMETERS>");
            fl.Close();
            return fn;
        }

        /// <summary>
        /// Public entry that plots the given curves with a linear vertical scale.
        /// </summary>
        public static bool SaveHFDisp(Dictionary<string, double[,]> curves, string fname)
        {
            return SaveDisp(curves, fname, false);
        }

        private string SaveDispBMP()
        {
            var curves = new Dictionary<string, double[,]>();
            for (int ipass = 0; ipass < NF; ipass++)
            {
                double[,] tstat = fstat[ipass].TStat;
                curves.Add(fstat[ipass].FrName, tstat);
            }
            string fn = ampFName + ".png";
            if(!SaveDisp(curves, fn, true))
                fn = null;
            return fn;
        }

        /// <summary>
        /// Draws each curve's column 2 against amplitude on a 928 by 564 canvas (800 by 500 plot
        /// plus margins) and saves it as PNG; qlog picks a log10 vertical scale.
        /// </summary>
        private static bool SaveDisp(Dictionary<string, double[,]> curves, string fname, bool qlog)
        {
            int lx = 800;
            int ly = 500;
            int lm = 64;
            int nx = 16;
            int ny = 5;
            int radius = 5;
            int lmx = lx + 2 * lm;
            int lmy = ly + lm;
            double kr = 1;

            bool res = false;

            // 1.1. Create frame.
            using (Bitmap bmp = new Bitmap(lmx, lmy, PixelFormat.Format24bppRgb))
            {
                // 1.1.1. Scalling coefficients.
                Graphics gr = Graphics.FromImage(bmp);
                gr.FillRectangle(Brushes.White, 0, 0, lmx, lmy);
                Pen pn = new Pen(Color.Black, 1.0f);
                gr.DrawLine(pn, lm, ly, lm, 1);
                gr.DrawLine(pn, lm, ly, lmx - 1, ly);

                int cx, ix;
                for (cx = 1; cx < nx; cx++)
                {
                    ix = lm + cx * lx / nx;
                    // Horizontal ticks follow a square-root amplitude scale: tick cx is at
                    // amplitude cx * cx * 20000 / 256, so tick 8 is labelled 5000, matching the
                    // sqrt mapping of the data below.
                    int at = cx*cx*20000/(nx*nx);
                    gr.DrawLine(pn, ix, ly - radius, ix, ly + radius);
                    WriteIntDown(at, ix, ly + radius + 2, bmp);
                }

                int cy, iy;
                for (cy = 1; cy < ny; cy++)
                {
                    iy = ly - ly * cy / ny;
                    // Tick labels are 10^(cy - 3) in log mode and cy * 0.1 otherwise.
                    double vl = qlog ? Math.Pow(10, cy - 3) : cy*kr*0.001*ly/ny;
                    gr.DrawLine(pn, lm - radius, iy, lmx - lm - 1, iy);
                    WriteDblLeft(vl, iy, lm - 2 - radius, bmp);
                }
                // 1.1.2. Set data.

                var colors = new[] { Color.Red, Color.Green, Color.Blue, Color.Fuchsia, Color.DarkGray };
                int ipass = 0;
                foreach (var kvp in curves)
                {
                    var tstat = kvp.Value;
                    string frName = kvp.Key;
                    int xl, xh;
                    int L = tstat.GetLength(0);
                    Brush br = new SolidBrush(colors[ipass % 5]);
                    Font font = new Font(FontFamily.GenericSansSerif, 14.0f);
                    // Legend text sits right of the plot, 40 pixels apart per curve; colours
                    // repeat after five curves.
                    int fy = (ipass + 4) * 40;
                    gr.DrawString(kvp.Key, font, br, lmx - lm, fy);
                    // 1.1.2.1. Get display data (trim head and tail).
                    CalibrationAmpStatistics1F.GetLimits(tstat, out xl, out xh);
                    // 1.1.2.2. Get starting point and color.
                    double y1, y2;
                    double p1 = 100000.0;
                    double p2 = 1.0;
                    Pen pi = new Pen(colors[ipass % 5], 1.0f);
                    for (int x = xl; x < xh; x++)
                    {
                        double x1 = tstat[x, 0];
                        double x2 = tstat[x + 1, 0];
                        y1 = tstat[x, 2];
                        y2 = tstat[x + 1, 2];
                        // Segments with an end below 1 or at least 100000 are skipped, which also
                        // keeps Log10 finite in log mode.
                        if (Math.Min(y1, y2) < p2 || Math.Max(y1, y2) >= p1)
                            continue;
                        // Example: amplitude 5000 gives 64 + 800 * sqrt(0.25) = 464 pixels.
                        int ix1 = lm + (int)(lx * Math.Sqrt(x1 / 20000.0));
                        int ix2 = lm + (int)(lx * Math.Sqrt(x2 / 20000.0));
                        // Log mode puts 100 pixels per decade above the axis (value 100 sits 200
                        // pixels up); linear mode uses one pixel per unit.
                        int iy1 = (int) (qlog ? ly*(1.0 - Math.Log10(y1)/ny) : ly - kr*y1);
                        int iy2 = (int) (qlog ? ly*(1.0 - Math.Log10(y2)/ny) : ly - kr*y2);
                        gr.DrawLine(pi, ix1, iy1, ix2, iy2);
                    }
                    ipass++;
                }
                bmp.Save(fname, ImageFormat.Png);
                res = true;
            }
            return res;
        }

        private string SaveXLS()
        {
            double[,] tstat = fstat[0].TStat;
            int L = tstat.GetLength(0);

            string fn = ampFName + ".csv";
            StreamWriter fl = new StreamWriter(fn);
            fl.NewLine = "\r\n";
            fl.WriteLine("Scan: {0}", c3dName);
            fl.WriteLine("Scan Time: {0}", calib.scanTime);
            fl.WriteLine("Old ZENDENIX: {0}", calib.zendenixName);
            fl.WriteLine("ConfKey: {0}", calib.cfgName);
            fl.WriteLine("Application Version: {0}", calib.Version);

            string hdr = "A";
            for (int i = 0; i < NF; i++)
            {
                string frp = frpass[i].Substring(2);
                string opm = opmodes[frpass[i][0] - '0'];
                hdr += string.Format(",{0}/{1}(old),{0}/{1}(corr),{0}/{1}(new),sigma", opm, frp);
            }
            fl.WriteLine(hdr);

            // One row per amplitude step; for each pass four columns: current correction, delta,
            // their sum, and column 2 formatted without decimals.
            for (int j = 0; j < L; j++)
            {
                double ampl = tstat[j, 0];
                string s = ((int) ampl).ToString();

                for (int i = 0; i < NF; i++)
                {
                    double[,] arr = fstat[i].TStat;
                    ACorrStruct acr = rays.Corrector(i).ACorr;
                    int val = acr == null ? 0 : (int)acr.GetCorr(ampl);
                    int delt = (int)arr[j, 1];
                    s += String.Format(",{0},{1},{2},{3:F0}", val, delt, delt + val, arr[j, 2]);
                }
                fl.WriteLine(s);
            }
            fl.Close();
            return fn;
        }

        /// <summary>
        /// Paints a histogram as grey levels after a white left margin, flipped so row 0 is at the
        /// bottom, then draws red axes and labels.
        /// </summary>
        private static void FillBitmaskByHist(Bitmap bmp, MemI bm1, double dv, int lmarg, Func<int, int> stat)
        {
            int lx = bm1.NX;
            int ly = bm1.NY;
            int imy = ly / 2;
            // Starts at 1 so the division below never divides by zero on an all-empty histogram.
            int imx = 1;
            for (int x = 0; x < lx; x++)
            {
                for (int y = 0; y < ly; y++)
                    imx = Math.Max(imx, bm1[x, y]);
            }
            // 1.1. Clean left column.
            for (int i = 0; i < lmarg; i++)
            {
                for (int j = 0; j < ly; j++)
                    bmp.SetPixel(i, j, Color.White);
            }
            // 1.2. Fill rest with histogram.
            for (int x = 0; x < lx; x++)
            {
                for (int y = 0; y < ly; y++)
                {
                    double dd = Math.Sqrt(bm1[x, y] / (double)imx) * 192;
                    // Empty cells are white (255); otherwise 192 minus the scaled root, so the
                    // fullest cell is black and a cell with a quarter of the peak count gets 192 -
                    // 96 = 96.
                    int ddd = dd == 0 ? 255 : 192 - (int)dd;
                    bmp.SetPixel(x + lmarg, ly - 1 - y, Color.FromArgb(ddd, ddd, ddd));
                }
            }
            // 1.3. Draw axis.
            for (int j = 0; j < ly; j++) // vertical
                bmp.SetPixel(lmarg, j, Color.Red);

            // The horizontal axis is at ly / 2, which for 601 rows is row 300, the zero-deviation
            // row set by SetErr's offset.
            for (int i = 0; i < lx; i++) // horizontal
                bmp.SetPixel(i + lmarg, imy, Color.Red);

            // 1.4. Draw dv ticks.
            
            for (int iy = 1; iy < 12; iy++)
            {
                int py = iy*ly/12;
                for (int ii = -5; ii <= 5; ii++)
                    bmp.SetPixel(ii + lmarg, py, Color.Red);
                // Labels count rows from the middle: with 601 rows, tick 1 is at row 50, that is
                // 250 rows, labelled 250 * dv / 1000.
                double dy = dv*(imy - py)/1000;
                WriteDblLeft(dy, py, lmarg - 7, bmp);
            }
            // 1.5. Draw dx ticks.
            for (int ix = 1; ix < 16; ix++)
            {
                int px = ix*lx/16;
                for (int jj = -5; jj <= 5; jj++)
                    bmp.SetPixel(px + lmarg, jj + imy, Color.Red);
                // Amplitude labels come from the passed converter, GetAmp for the histograms.
                int at = stat(px);
                WriteIntDown(at, px + lmarg, imy + 7, bmp);
            }
        }

        /// <summary>
        /// Draws a number right-aligned so its last glyph ends at dx, with up to three decimals so
        /// that at least three digits show before any remain.
        /// </summary>
        private static void WriteDblLeft(double d, int dy, int dx, Bitmap bmp)
        {
            int k = 0;
            double z = Math.Abs(d);
            // Each step multiplies by ten and counts one decimal until the value reaches 100, at
            // most three times.
            if (z < 100.0)
            {
                k++;
                z *= 10;
            }
            if (z < 100.0)
            {
                k++;
                z *= 10;
            }
            if (z < 100.0)
            {
                k++;
                z *= 10;
            }
            int val = (int)z;
            int lv = 0;
            while (true)
            {
                if (k == 0)
                {
                    // The point is drawn once k decimals have been emitted. Example: 0.25 becomes
                    // 250 with k = 3, drawn as 0, 5, 2 then a point, showing ".250"; 12.5 becomes
                    // 125 with k = 1 and shows "12.5".
                    _adddigit(bmp, dx, dy - 3, 10); // point
                    dx -= 3;
                }
                if (val == 0 && k <= 0)
                    break;
                _adddigit(bmp, dx, dy - 3, val % 10);
                dx -= 6;
                val /= 10;
                k--;
                lv++;
            };
            if (d < 0)
                _adddigit(bmp, dx, dy - 3, 11); // minus
        }
        /// <summary>
        /// Draws a non-negative integer centred on dx: the first loop moves dx right 3 pixels per
        /// digit, then digits are drawn right to left 6 pixels apart. Example: 5000 starts at dx +
        /// 12.
        /// </summary>
        private static void WriteIntDown(int d, int dx, int dy, Bitmap bmp)
        {
            int dj = d;
            do
            {
                dx += 3;
                dj /= 10;
            } while (dj != 0);
            do
            {
                _adddigit(bmp, dx, dy, d % 10);
                d /= 10;
                dx -= 6;
            } while (d != 0);
        }
        /// <summary>
        /// Glyph bitmaps: 7 bytes per glyph, one byte per row, in the order given by the comments
        /// inside, so code 10 is the point and 11 the minus.
        /// </summary>
        private static byte[] Digits = new byte[]{
                // 0
                0x0e, 0x11, 0x11, 0x11, 0x11, 0x11, 0x0e,
                // 1
                0x02, 0x06, 0x0a, 0x02, 0x02, 0x02, 0x07,
                // 2
                0x0e, 0x11, 0x01, 0x02, 0x0c, 0x10, 0x1f,
                // 3
                0x0e, 0x11, 0x01, 0x06, 0x01, 0x11, 0x0e,
                // 4
                0x02, 0x06, 0x0a, 0x1f, 0x02, 0x02, 0x07,
                // 5
                0x1f, 0x10, 0x10, 0x1e, 0x01, 0x11, 0x0e,
                // 6
                0x0e, 0x11, 0x10, 0x1e, 0x11, 0x11, 0x0e,
                // 7
                0x1f, 0x01, 0x02, 0x04, 0x04, 0x04, 0x04,
                // 8
                0x0e, 0x11, 0x11, 0x0e, 0x11, 0x11, 0x0e,
                // 9
                0x0e, 0x11, 0x11, 0x0f, 0x01, 0x11, 0x0e,
                // point
                0x00, 0x00, 0x00, 0x00, 0x00, 0x03, 0x03,
                // minus
                0x00, 0x00, 0x00, 0x07, 0x00, 0x00, 0x00,
        };
        /// <summary>
        /// Bit i of each row byte paints the pixel at x - i, so bit 0 is the rightmost column and
        /// the glyph extends 5 pixels left of x and 7 down from y.
        /// </summary>
        private static void _adddigit(Bitmap bmp, int x, int y, int c)
        {
	        for (int j = 0; j < 7; j++)
	        {
		        for (int i = 0; i < 5; i++)
		        {
                    if ((Digits[c * 7 + j]&(1<<i)) != 0)
                        bmp.SetPixel(x - i, y + j, Color.Green);
		        }
		    }
        }
    }

    /// <summary>
    /// Picks the assignment of measured markers (rows of _uvmrk) to base points that best
    /// reproduces the base's pairwise distances, searching depth first and pruning on the error so
    /// far.
    /// </summary>
    internal class BestDeflTrans
    {
        private VD3[] bestcoor;
        private double bestdist;
        private double bestds;
        private int nbest;

        private VD3[] curcoor;
        private VD3[] m_base;
        private double[,] m_uvmrk;
        private melvania.lib.Interfaces.IRayDeflector m_rays;
        private int m_lb;
        private int m_lm;

        /// <summary>
        /// Tries every ordered pair of distinct markers for the first two base points and extends
        /// each recursively; it needs at least two base points. If no full assignment is found,
        /// bestdist stays at its maximum, the error comes out larger than 4000 and the exception is
        /// thrown.
        /// </summary>
        internal void GetDeflTrans(List<VD3> _base, double[,] _uvmrk, melvania.lib.Interfaces.IRayDeflector _rays, out VD3[] coords, out double ds)
        {
            m_base = _base.ToArray();
            m_uvmrk = _uvmrk;
            m_rays = _rays;
            m_lb = _base.Count;
            m_lm = _uvmrk.GetLength(0);
            int[] corr = new int[m_lb];
            curcoor = new VD3[m_lb];
            bestdist = double.MaxValue;

            for (int i = 0; i < m_lm; i++)
            {
                corr[0] = i;
                for (int j = 0; j < m_lm; j++)
                {
                    if (j == i)
                        continue;
                    corr[1] = j;
                    GoFindCorr(corr, 2);
                }
            }
            coords = bestcoor;
            ds = bestds;
            // bestdist sums squared errors over m_lb * (m_lb - 1) / 2 pairs, so this is the root
            // mean square per pair.
            double x = Math.Sqrt(bestdist * 2 / m_lb / (m_lb - 1)); // rms
            string s = string.Format("Marker Correspondence: error={0:F0} mcm, ds={1:F0} mcm", x, ds);
            Console.WriteLine(s);
            melvania.lib.Gen.LogWin.Default.LogEx.WriteLine(s);
            if (x > 4000) // 0.004 м
                throw new Exception("Bad Marker Correspondence");
        }

        /// <summary>
        /// For the first nm markers in corr, fits one offset v added to each marker's column 2,
        /// rebuilds the points and scores the squared pair-distance error against the base.
        /// </summary>
        private void GoFindCorr(int[] corr, int nm)
        {
            double v = 0;
            for (int t = 0; t < nm; t++)
                v -= m_uvmrk[corr[t], 2];
            v /= nm;
            double ds = GetDistSum(m_base, nm);
            double ag = GetAngSum(corr, nm);
            // Initial v: minus the mean of column 2, plus base distance sum over angle sum, which
            // is the range at which the angular spread matches the base spread.
            v += ds / ag;

            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < nm; j++)
                {
                    int k = corr[j];
                    curcoor[j] = m_rays.GetPointByFS((int)m_uvmrk[k, 1], (int)m_uvmrk[k, 0], m_uvmrk[k, 2] + v);
                }
                // Five correction steps that treat the summed pair angle as the rate at which the
                // distance sum changes with v.
                v += (ds - GetDistSum(curcoor, nm)) / ag;
            }

            double dist = 0;
            for (int ii = 1; ii < nm; ii++)
            {
                for (int jj = 0; jj < ii; jj++)
                {
                    double d1 = m_base[ii].Dist(m_base[jj]);
                    double d2 = curcoor[ii].Dist(curcoor[jj]);
                    dist += (d1 - d2)*(d1 - d2);
                }
            }
            // Branches whose partial error already reaches the best full match are dropped.
            if (dist >= bestdist)
                return;
            if (nm == m_lb)
            {
                bestdist = dist;
                bestcoor = (VD3[])curcoor.Clone();
                bestds = v;
                ++nbest;
                return;
            }
            // Extends the assignment with every marker not yet used.
            for (int ii = 0; ii < m_lm; ii++)
            {
                bool bb = false;
                for (int jj = 0; jj < nm; jj++)
                {
                    if (ii == corr[jj])
                        bb = true;
                }
                if (!bb)
                {
                    corr[nm] = ii;
                    GoFindCorr(corr, nm + 1);
                }
            }
        }

        /// <summary>
        /// Sums the great-circle angles between each pair of chosen markers using the haversine
        /// formula, with column 1 as the angle from the pole (hence sin in place of cos); Abs keeps
        /// the root argument non-negative.
        /// </summary>
        private double GetAngSum(int[] corr, int L)
        {
            const double km = Math.PI / 134217728.0; // 2^27 units per half turn
            double res = 0;
            for (int i1 = 1; i1 < L; i1++)
            {
                int i = corr[i1];
                double xi = m_uvmrk[i, 0] * km;
                double yi = m_uvmrk[i, 1] * km;
                for (int j1 = 0; j1 < i1; j1++)
                {
                    int j = corr[j1];
                    double xj = m_uvmrk[j, 0] * km;
                    double yj = m_uvmrk[j, 1] * km;
                    double a = Math.Sin((yj - yi) * 0.5);
                    double b = Math.Sin((xj - xi) * 0.5);
                    double d = 2 * Math.Asin(Math.Sqrt(a * a + Math.Abs(Math.Sin(yi) * Math.Sin(yj) * b * b)));
                    res += d;
                }
            }
            return res;
        }

        /// <summary>
        /// Sums the straight-line distances over all pairs among the first L points.
        /// </summary>
        private double GetDistSum(VD3[] coords, int L)
        {
            double res = 0;
            for (int i = 1; i < L; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    VD3 pnt = coords[j];
                    double d = coords[i].Dist(pnt);
                    res += d;
                }
            }
            return res;
        }
    }
}

/*
 * Resolves the whole-cycle ambiguity of phases measured at several frequencies by combining them
 * into one phase of a common fundamental frequency. The constructor first gets integer multiples
 * of that fundamental from GetSyntFreq. FindMatrix then builds and reduces an integer matrix whose
 * rows combine the channel phases, and SetMinErr must come after it because it reads that matrix.
 * Phases are integers in which 2^32 units make one full cycle. GetSyntPhase rounds each row's
 * combination to whole cycles and uses those integers to correct a weighted sum, and it can also
 * collect residual statistics per bucket. PrintResult reports those statistics together with
 * consistency checks of the matrix.
 */
using System;
using System.IO;
using System.Linq;
using melvania.lib.HWEnv;
using norlania.lib.math;
namespace melvania.CorrLib {
    public class MFResolver : IMFResolver {
        /// <summary>
        /// Number of statistics buckets; statidx values from 0 to LSTAT-1 select a row of m_sumerr.
        /// </summary>
        private const int LSTAT = 100;

        private int    m_NF;		    // the same as in params file
        private int    []m_coeff;		// "reduced" n-coeffs and integer frequencies
        private int    []m_weight;	    // some weight factors for particular frequencies - may be not equal 1
        private int    [,]m_matr;	    // solutions
        private int    m_D;			// determinant of the diophantine equation (the same for coeff or solved matrix)
        private double m_LAmb;			// the fundamental wavelength	
        private double m_MinErr;
        private double m_MinFreq;       // the fundamental frequency (Hz)

        /// <summary>
        /// Per bucket: columns 0..NF-2 sum the squared row residuals, column NF-1 counts calls, and
        /// columns NF..2NF-2 count residuals of 0.4 cycles or more.
        /// </summary>
        private double[,] m_sumerr;
                                                
        public MFResolver(double [] freqs, double fmin, int [] ww) {
            // no frequency must be zero! It is not verified here - is should be done before

            m_NF = freqs.Length;
            m_weight = new int[m_NF];
            for (int i = 0; i < m_NF; i++) {
                // With no weight array every frequency weighs 1; otherwise ww needs at least NF
                // entries.
                m_weight[i] = ww == null ? 1 : ww[i];
            }

            // FindMatrix must run before SetMinErr, which reads m_coeff, m_matr and m_D.
            FindMatrix(freqs, fmin);
            SetMinErr();
            m_sumerr = new double[LSTAT, 2 * m_NF];
        }

        public int NF {
            get {
                return m_NF;
            }
        }

        public double LAmb {
            get {
                return m_LAmb;
            }
        }

        public double MinFreq {
            get {
                return m_MinFreq;
            }
        }


        public double GetSyntPhase(int[] phase, double ctr) {
            double err0, err1;
            return GetSyntPhase(phase, ctr, -1, out err0, out err1);
        }

        public double GetSyntPhase(int[] phase, double ctr, int statidx) {
            double err0, err1;
            return GetSyntPhase(phase, ctr, statidx, out err0, out err1);

        }

        /// <summary>
        /// Returns the fundamental-frequency phase in cycles, shifted by a whole number so that it
        /// lies within half a cycle of ctr. Example with multiples {2,3}, D=13 and matrix row
        /// [3,-2|-5]: for a true phase of 0.7 the channels read 0.4 and 0.1 cycles. The weighted
        /// sum is 1.1, and the row combination 1.2-0.2=1.0 rounds to 1 cycle. Adding -5·1 gives
        /// -3.9, so x=-0.3, and with ctr 0.5 the result is -0.3+1=0.7.
        /// </summary>
        public double GetSyntPhase(int[] phase, double ctr, int statidx, out double err0, out double err1) {

            // An out-of-range bucket turns statistics off instead of indexing past m_sumerr; err0
            // and err1 are filled only while statistics are on.
            if (statidx >= LSTAT) {
                statidx = -1;
            }

            long m_sum = 0;
            err0 = err1 = 0;
            int i;

            for (i = 0; i < m_NF; i++) {
                m_sum += (long)phase[i] * (long)m_coeff[i] * (long)m_weight[i];
            }

            for (int n = 0; n < m_NF - 1; n++) {
                long pp = 0;

                for (i = 0; i < m_NF; i++) {
                    pp += (long)phase[i] * (long)m_matr[n, i];
                }

                // Rounds pp to the nearest multiple of 2^32 (a whole cycle), with an exact half
                // cycle rounding downward; pp-pi is then this row's residual.
                long pi = ((pp + ((1L << 31) - 1)) & ~((1L << 32) - 1));
                // The last column turns each row's whole-cycle count into a correction of the
                // weighted sum.
                m_sum += (long)m_matr[n, m_NF] * (long)pi;
                if (statidx >= 0) {
                    // pd is the residual in cycles, between 0 and 0.5; a value near 0.5 means the
                    // row could have rounded either way.
                    double pd = Math.Abs((pp - pi) / (double)(1L << 32));
                    m_sumerr[statidx, n] += (double)(pd * pd);
                    if (pd >= 0.4) {
                        m_sumerr[statidx, n + m_NF]++;
                    }
                    // The last row's residual goes to err1 and the largest of the others to err0;
                    // with two frequencies there is only one row, so err0 stays 0.
                    if (n < m_NF - 2) {
                        err0 = Math.Max(err0, pd);
                    } else {
                        err1 = pd;
                    }
                }
            }

            if (statidx >= 0) {
                // Counts calls in this bucket; PrintResult divides by this count for its averages.
                m_sumerr[statidx, m_NF - 1]++;
            }

            // Dividing by D and 2^32 gives cycles of the fundamental; Math.Round then sets the
            // whole cycles relative to ctr.
            double x = m_sum / (m_D * (double)(1L << 32));
            return x + Math.Round(ctr - x);
        }

        /// <summary>
        /// Uses centre 0.5 and always records into bucket 0.
        /// </summary>
        public double GetSyntPhase(int[] m_phx, out double err0, out double err1) {
            return GetSyntPhase(m_phx, 0.5, 0, out err0, out err1);
        }

        /// <summary>
        /// Converts phase increments to fundamental cycles with the same weighted sum, but applies
        /// no whole-cycle correction.
        /// </summary>
        public double GetDPhase(int[] dphase) {
            double dpr = 0.0;

            for (int i = 0; i < m_NF; i++) {
                dpr += (double)dphase[i] * (double)m_coeff[i] * m_weight[i];
            }

            return dpr / m_D / (double)(1L << 32);
        }

        /// <summary>
        /// For each channel, takes the gap between the measured phase and what candidate phase sph
        /// predicts, reduces it to the nearest whole cycle, and sums the squares. A consistent set
        /// gives 0, e.g. sph 0.3 with readings 0.6 and 0.9 for multiples 2 and 3.
        /// </summary>
        public double GetErr(int[] phase, double sph) {
            double err = 0.0;

            for (int i = 0; i < m_NF; i++) {
                double cfr = phase[i] / (double)(1L << 32) - sph * m_coeff[i];
                err += MyMath.sqr(cfr - Math.Round(cfr));
            }

            return err;
        }

        public double GetMinErr() {
            return m_MinErr;
        }

        /// <summary>
        /// Stores the smallest, over matrix rows, of the GetErr value that all-zero phases would
        /// give at sph = m_matr[n,NF]/D. With multiples {2,3} and row [3,-2|-5], sph=-5/13 leaves
        /// residuals 0.231 and 0.154, so the sum is about 0.077.
        /// </summary>
        private void SetMinErr() {
            m_MinErr = double.MaxValue;

            for (int n = 0; n < m_NF - 1; n++) {
                double sph = (double)m_matr[n, m_NF] / (double)m_D;
                double err = 0;

                for (int i = 0; i < m_NF; i++) {
                    double d = sph * m_coeff[i];
                    err += MyMath.sqr(d - Math.Round(d));
                }

                if (err < m_MinErr) {
                    m_MinErr = err;
                }
            }
        }

        /// <summary>
        /// Writes each channel's cycle residual, as in GetErr, divided by its multiple, which
        /// expresses it in cycles of the fundamental; disp needs NF entries.
        /// </summary>
        public void Disparity(int[] phase, double sph, double[] disp) {
            for (int i = 0; i < m_NF; i++) {
                double cfr = phase[i] / (double)(1L << 32) - sph * m_coeff[i];
                disp[i] = (cfr - Math.Round(cfr)) / m_coeff[i];
            }
        }

        /// <summary>
        /// Finds integer multiples of a fundamental for freqs and returns that fundamental. rcoeff
        /// receives integers whose dot product with the multiples equals minus the divisor left in
        /// coeff[0,NF]. Example: 10 and 15 MHz with fmin 0 give fmin 5 MHz, multiples {2,3},
        /// divisor 1 and rcoeff {1,-1}, and the method returns sqrt((100+225)/(4+9)) = 5 MHz.
        /// </summary>
        public static double GetSyntFreq(double[] freqs, double fmin, int[] rcoeff, int[] mcoeff) {
            int m_NF = freqs.Length;

            int i, j;

            // When fmin is 0 it becomes the smallest of all the frequencies and of all nonzero
            // pairwise differences.
            if (fmin == 0.0) {
                fmin = freqs[0];
                for (i = 1; i < m_NF; i++) {
                    fmin = Math.Min(freqs[i], fmin);
                    for (j = 0; j < i; j++) {
                        double d = freqs[i] - freqs[j];

                        if (d != 0.0) {
                            fmin = Math.Min(fmin, Math.Abs(d));
                        }
                    }
                }
            }

            for (i = 0; i < m_NF; i++) {
                mcoeff[i] = MyMath.IRound(freqs[i] / fmin);
            }

            // Each row pairs an integer combination (columns 0..NF-1) with that same combination
            // of the multiples (column NF); the whole-row subtraction below keeps this pairing.
            int[,] coeff = new int[m_NF, m_NF + 1];

            for (i = 0; i < m_NF; i++) {
                coeff[i, i] = 1;
                coeff[i, m_NF] = mcoeff[i];
            }

            int m_N = m_NF;

            // Euclid-style reduction: rows are ordered so that smaller nonzero remainders come
            // first. A remainder divisible by an earlier one is zeroed; otherwise the row above is
            // subtracted as many times as fits. Trailing zero rows are dropped until one row is
            // left.
            while (m_N > 1) {
                for (i = 0; i < m_N; i++) {
                    for (j = 0; j < i; j++) {
                        if (coeff[i, m_NF] != 0) {
                            if (coeff[j, m_NF] == 0 || coeff[j, m_NF] > coeff[i, m_NF]) {
                                for (int k = 0; k <= m_NF; k++) {
                                    int temp = coeff[i, k];
                                    coeff[i, k] = coeff[j, k];
                                    coeff[j, k] = temp;
                                }
                            }
                        }
                    }
                }

                for (i = m_N - 1; i > 0; i--) {
                    if (coeff[i, m_NF] == 0) {
                        m_N = i;        // remove rows with zero coeff
                    } else {
                        for (j = 0; j < i; j++) {
                            if (coeff[i, m_NF] % coeff[j, m_NF] == 0) {
                                coeff[i, m_NF] = 0;
                                break;
                            }
                        }

                        if (coeff[i, m_NF] != 0) {
                            int temp = coeff[i, m_NF] / coeff[i - 1, m_NF];

                            for (int k = 0; k <= m_NF; k++) {
                                coeff[i, k] -= coeff[i - 1, k] * temp;
                            }
                        }
                    }
                }
            }

            int det = coeff[0, m_NF];
            double cf0 = 0;
            double cf1 = 0;

            for (i = 0; i < m_NF; i++) {
                // Divides the multiples by the final divisor; {4,6}, for example, ends with
                // divisor 2 and becomes {2,3}.
                mcoeff[i] = mcoeff[i] / det;
                rcoeff[i] = -coeff[0, i];

                cf0 += freqs[i] * freqs[i];
                cf1 += mcoeff[i] * mcoeff[i];
            }

            // sqrt(sum f^2 / sum m^2) equals the fundamental exactly when every frequency is its
            // multiple times that fundamental; otherwise it is a root-mean-square estimate.
            return Math.Sqrt(cf0 / cf1);
        }

        /// <summary>
        /// Fills m_matr and m_D from the multiples. PrintResult later checks that each row's first
        /// NF entries have a zero dot product with m_coeff, and that the row combinations in column
        /// NF add up consistently over D.
        /// </summary>
        private void FindMatrix(double[] freq, double fmin) {
            int[] m_rcoeff = new int[m_NF];

            m_coeff = new int[m_NF];
            m_MinFreq = GetSyntFreq(freq, fmin, m_rcoeff, m_coeff);
            // 2.99792458e+08 is the speed of light in m/s, so this is half the fundamental's
            // wavelength: about 29.98 m at 5 MHz.
            m_LAmb = 2.99792458e+08 / m_MinFreq / 2.0;

            m_matr = new int[m_NF, m_NF + 1];

            double[] vmatr = new double[m_NF];
            m_D = 0;

            for (int n = 0; n < m_NF; n++) {
                // D is the weighted squared length of the multiples, 13 for {2,3} with unit
                // weights.
                m_D += m_coeff[n] * m_coeff[n] * m_weight[n];
            }
            int m_N = 0;

            for (int n = 0; n < m_NF; n++) {
                double w2 = 0;

                for (int i = 0; i < m_NF; i++) {
                    // Row n starts as m_coeff[n]·rcoeff plus unit vector n. For {2,3} with rcoeff
                    // {1,-1}, both rows are [3,-2], with last columns -2 and -3.
                    m_matr[m_N, i] = m_coeff[n] * m_rcoeff[i];

                    if (n == i) {
                        m_matr[m_N, i]++;
                    }

                    w2 += m_matr[m_N, i] * m_matr[m_N, i] / (double)m_weight[i];
                }

                m_matr[m_N, m_NF] = -m_coeff[n] * m_weight[n];

                vmatr[m_N] = w2;

                // good_line stays true only for an all-zero row, which is not kept: m_N does not
                // advance, so the next row overwrites that slot.
                bool good_line = true;

                for (int i = 0; i < m_NF; i++) {
                    if (m_matr[m_N, i] != 0) {
                        good_line = false;
                    }
                }

                if (!good_line) {
                    m_N++;
                }
            }

            bool done = false;

            // Repeats pairwise size reduction until a full pass changes nothing. Row pp, whose
            // weighted norm is not below that of row nn, loses the nearest-integer multiple of nn
            // whenever their weighted dot product exceeds half of nn's norm.
            while (!done) {
                done = true;

                for (int nn = 0; nn < m_N; nn++) {
                    for (int pp = 0; pp < m_N; pp++) {
                        if (nn == pp) {
                            continue;
                        }

                        double a2 = vmatr[nn];
                        double v2 = vmatr[pp];

                        if (v2 < a2) {
                            continue;
                        }

                        double w = 0;

                        for (int i = 0; i < m_NF; i++) {
                            w += (double)(m_matr[nn, i] * m_matr[pp, i]) / (double)m_weight[i];
                        }

                        if (Math.Abs(w) <= a2 / 2.0) {
                            continue;
                        }

                        int j = MyMath.Round((double)w / a2);

                        for (int i = 0; i < m_NF; i++) {
                            m_matr[pp, i] -= j * m_matr[nn, i];
                        }

                        // This opposite update on column NF keeps the sum over rows of
                        // m_matr[j,i]·m_matr[j,NF] unchanged for every column i, and PrintResult's
                        // column checks rely on that sum.
                        m_matr[nn, m_NF] += j * m_matr[pp, m_NF];

                        double a1 = 0;

                        for (int l = 0; l < m_NF; l++) {
                            a1 += (double)(m_matr[pp, l] * m_matr[pp, l]) / (double)m_weight[l];
                        }

                        vmatr[pp] = a1;

                        // A row reduced to zero is replaced by the last active row, and pp steps
                        // back so that row is examined next. In the {2,3} example row 1 becomes
                        // zero, leaving the single row [3,-2|-5].
                        if (a1 == 0.0) {
                            m_N--;

                            for (int i = 0; i <= m_NF; i++) {
                                m_matr[pp, i] = m_matr[m_N, i];
                            }

                            vmatr[pp] = vmatr[m_N];

                            pp--;
                        }

                        done = false;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the setup and the matrix, then three checks. Every row must have a zero dot
        /// product with the multiples. For each column i, m_coeff[i] plus the sum of
        /// m_matr[j,i]·m_matr[j,NF] must be divisible by D. The sum of m_coeff[i] times those
        /// quotients must be 1. For row [3,-2|-5] the columns give -13 and 13, the quotients are -1
        /// and 1, and 2·(-1)+3·1=1.
        /// </summary>
        public void PrintResult(TextWriter tw) {
            tw.WriteLine("NF={0}, LAmb={1:F0}, D={2}", m_NF, m_LAmb, m_D);

            string ss = "Coeffs:";

            for (int i = 0; i < m_NF; i++) {
                ss = ss + " " + m_coeff[i];
            }

            tw.WriteLine(ss);
            tw.WriteLine("Matrix:");

            for (int n = 0; n < m_NF - 1; n++) {
                ss = "";
                for (int i = 0; i <= m_NF; i++) {
                    ss = ss + m_matr[n, i] + " ";
                }
                tw.WriteLine(ss);
            }
            
            bool msgeso = false;

            for (int j = 0; j < m_NF - 1; j++) {
                int s = 0;

                for (int i = 0; i < m_NF; i++) {
                    s += m_coeff[i] * m_matr[j, i];
                }

                if (s != 0) {
                    tw.WriteLine("Error 1 in line {0}: p={1}", j, s);
                    msgeso = true;
                }
            }

            int k = 0;

            for (int i = 0; i < m_NF; i++) {
                int s = 0;

                s += m_coeff[i];

                for (int j = 0; j < m_NF - 1; j++) {
                    s += m_matr[j, i] * m_matr[j, m_NF];
                }

                if (s % m_D != 0) {
                    tw.WriteLine("Error 2 in column {0}: d={1}", i, s);
                    msgeso = true;
                }

                k += m_coeff[i] * (s / m_D);
            }

            if (k != 1) {
                tw.WriteLine("Error 3: SC={0}", k);
                msgeso = true;
            }

            if (!msgeso) {
                tw.WriteLine("Matrix is OK");
            }
            if (m_sumerr != null) {
                bool hdr = false;

                for (int n = 0; n < LSTAT; n++) {
                    // Buckets with no calls are skipped; for each other bucket, the verbose line
                    // shows the RMS residual per row and the fraction of residuals of 0.4 cycles
                    // or more.
                    int cnt = MyMath.IRound(m_sumerr[n, m_NF - 1]);

                    if (cnt != 0) {
                        if (!hdr) {
                            tw.WriteLine("Statistics:");
                            hdr = true;
                        }

                        if (HWDebugging.Verbose) {
                            ss = string.Format("#extInf A: {0} N:{1}", n * 10, cnt);

                            for (int i = 0; i < m_NF - 1; i++) {
                                double err = Math.Sqrt(m_sumerr[n, i] / cnt);

                                ss = ss + string.Format(" {0:F4}", err);
                            }

                            ss = ss + " Ovfl:";

                            for (int i = 0; i < m_NF - 1; i++) {
                                double err = m_sumerr[n, i + m_NF] / cnt;

                                ss = ss + string.Format(" {0:F4}", err);
                            }

                            tw.WriteLine(ss);
                        }
                    }
                }
            }
        }
    }
}

/*
 * Turns a stream of marker amplitude and phase samples into per-coil and whole-run statistics.
 * AddPoint accumulates samples for the current coil. CloseCoil turns them into the coil mean and
 * deviation, pushes the mean into a nine-entry sliding median, and folds the coil into weighted
 * sums over the coil index. GetStatistics fits a weighted straight line over coil number to those
 * sums to get the average and drift, and PrintStatistics logs these and packs them into a
 * ReflMarkerInfo. Per-coil logging happens only after SetSaveLog, because LLog otherwise stays 0.
 */
using System;
using System.Collections.Generic;

using melvania.lib.Gen;
using norlania.lib.math;

namespace melvania.processing.mflib.readc3d
{
    internal class RMarker
    {
        const int LARR = 9;	// maximum number of sliding average points
        int NPoints;	// number of taken points
        double AmpSum;
        double PhSum;	// accumulate amplitude and phase
        public double AmpAvg;
        public double PhAvg;	// average amplitude and phase
        double[] AmpAvgArr;
        double[] PhAvgArr;	// sliding average
        int LArr;	// current number of elements in sliding average
        int NCoil;	// the number of coil
        double RWeight0;
        double RWeight1;
        double RWeight2;
        double RAmpSum;	// statistical weights
        double RAmpCf;
        double RAmpSqr;
        double RPhSum;
        double RPhCf;
        double RPhSqr;
        public double AmpAvgX;	// average amplitude of one coil
        public double PhAvgX;	// average phase of one coil
        public double PhCorrSum;	// actual phase correction
        public double AmpAvgSum;
        public double PhAvgSum;	// average amplitude and phase of all coils
        public double AmpDev;
        public double PhDev;	// instantaneous amplitude and phase deviations
        public double AmpSqrSum;
        public double PhSqrSum;	// accumulate RMS
        public double AmpDevSum;
        public double PhDevSum;	// accumulate deviation
        public double[] AmpArr;
        public double[] PhArr;	// amplitude and phase array
        int LLog;	// allocated array size
        public int PLog;	// number of actual elements in array
        int m_nPhErr = 0;				// number of phase errors
        double lastPh;				// last phase

        internal RMarker()
        {
            NPoints = NCoil = 0;
            RWeight0 = RWeight1 = RWeight2 = 0;
            AmpSum = PhSum = RAmpSum = RAmpSqr = RAmpCf = RPhSum = RPhCf = 0;
            AmpAvgArr = new double[LARR];
            PhAvgArr = new double[LARR];
        }

        /// <summary>
        /// Room for 10000 coils. Coils closed after the arrays are full are still counted in the
        /// statistics, but they are not logged.
        /// </summary>
        internal void SetSaveLog()
        {
            LLog = 10000;
            AmpArr = new double[LLog];
            PhArr = new double[LLog];
        }

        /// <summary>
        /// lastPh is a tracking reference. The first accepted sample of each coil sets it, because
        /// NPoints is 0 again after every CloseCoil. After that it moves 1/8 of the way toward each
        /// new phase, rejected samples included, since the update comes before the check. Example:
        /// lastPh = 1000 and ph = 1800 give delta 800 and a new lastPh of 1100.
        /// </summary>
        internal void AddPoint(double amp, double ph)
        {
            ph = MyMath.RFraction(ph, lastPh, (double)65536U * 65536U);
            double delta_ph = ph - lastPh;
            if( NPoints == 0 )
                lastPh = ph;
            else
            {
                lastPh += delta_ph / 8;
                // A jump above 1E+9 from the reference counts as a phase error, and the sample is
                // left out of every sum.
                if( Math.Abs( delta_ph ) > 1E+9 )
                {
                    m_nPhErr++;
                    return;
                }
            }
            NPoints++;
            AmpSum += amp;
            PhSum += ph;
            AmpSqrSum += amp * amp;
            PhSqrSum += ph * ph;
        }
        /// <summary>
        /// Returns false and changes nothing when the coil has no accepted samples. Otherwise it
        /// returns true and resets the per-coil sums for the next coil.
        /// </summary>
        internal bool CloseCoil()
        {
            if (NPoints == 0)
                return false;
            AmpAvg = AmpSum / NPoints;
            PhAvg = PhSum / NPoints;
            AmpAvgX = AmpAvg;
            PhAvgX = PhAvg;
            // The deviation is sqrt(E[x²] − mean²) over this coil's samples.
            AmpDev = Math.Sqrt(AmpSqrSum / NPoints - AmpAvg * AmpAvg);
            PhDev = Math.Sqrt(PhSqrSum / NPoints - PhAvg * PhAvg);
            // When the window holds LARR = 9 means, the oldest is dropped by shifting every entry
            // one place left.
            if (LArr == LARR)
            {
                for (int i = 1; i < LARR; i++)
                {
                    AmpAvgArr[i - 1] = AmpAvgArr[i];
                    PhAvgArr[i - 1] = PhAvgArr[i];
                }
                LArr--;
            }
            AmpAvgArr[LArr] = AmpAvg;
            PhAvgArr[LArr] = PhAvg;
            LArr++;
            if (PLog < LLog)
            {
                AmpArr[PLog] = AmpAvg;
                // The logged phase is divided by 65536², while the logged amplitude is stored
                // unscaled.
                PhArr[PLog] = PhAvg / (65536.0 * 65536.0);
                PLog++;
            }
            // Weighted least-squares sums with the coil index NCoil as x and the point count as
            // weight: RWeight0 = Σn, RWeight1 = Σn·c, RWeight2 = Σn·c², plus Σ(sum) and Σ(sum·c)
            // for each quantity.
            RAmpSum += AmpSum;
            RAmpCf += AmpSum * NCoil;
            RPhSum += PhSum;
            RPhCf += PhSum * NCoil;
            // PhAvg · PhSum equals n·mean², so RPhSqr / RWeight0 is the weighted mean of the
            // squared coil means. It has to run before PhAvg is replaced by the median below.
            RPhSqr += PhAvg * PhSum;
            RAmpSqr += AmpAvg * AmpSum;
            RWeight0 += NPoints;
            RWeight1 += NPoints * NCoil;
            RWeight2 += NPoints * MyMath.sqr(NCoil);
            // From here on AmpAvg and PhAvg hold the sliding median, while AmpAvgX and PhAvgX keep
            // this coil's plain mean.
            AmpAvg = Median(AmpAvgArr, LArr);
            PhAvg = Median(PhAvgArr, LArr);
            AmpAvgSum += AmpAvg;
            PhAvgSum += PhAvg;
            AmpDevSum += AmpDev;
            PhDevSum += PhDev;
            NCoil++;
            AmpSum = PhSum = 0;
            AmpSqrSum = 0;
            PhSqrSum = 0;
            NPoints = 0;
            return true;
        }

        /// <summary>
        /// Tries each value as the candidate and counts how many entries rank above it. Ties are
        /// broken by index, so equal values get different ranks. It returns the candidate that has
        /// exactly LArr/2 above it, and xmin and xmax skip values already known to lie outside.
        /// Example [5, 1, 3] with k = 1: 5 gives 0 above and 1 gives 2 above, so 3, with 1 above,
        /// is returned. With an even count the lower middle is returned.
        /// </summary>
        double Median(double[] Arr, int LArr)
        {
            long k = LArr / 2;
            double xmin = Double.MinValue;
            double xmax = Double.MaxValue;
            for (int i = 0; i < LArr; i++)
            {
                double xc = Arr[i];
                if (xc < xmin || xc > xmax)
                    continue;
                int cnt = 0;
                for (int j = 0; j < LArr; j++)
                    if (j <= i ? (Arr[j] > xc) : (Arr[j] >= xc))
                        cnt++;
                if (cnt == k)
                    return xc;
                if (cnt < k)
                    xmax = xc;
                else
                    xmin = xc;
            }
            return (xmin + xmax) / 2;
        }
        /// <summary>
        /// Returns null, after logging, when no coil has been closed. A correction is computed only
        /// when a0 is non-zero. Example: cf = 10, zp = 0, p0 = 125 and PhAvg = 93 give fnd = 12.5
        /// and a difference of 12.5 − 9.3 = 3.2. That value goes to MyMath.IRound to give inp, and
        /// phc = inp · 10.
        /// </summary>
        internal ReflMarkerInfo PrintStatistics(double cf, double a0, double p0, double zp)
        {
            if (RWeight0 == 0)
            {
                LogWin.Default.LogEx.WriteLine("No Marker Points");
                return null;
            }
            MarkerStatistics ms = GetStatistics(cf, zp);
            ReflMarkerInfo rmi = new ReflMarkerInfo();

            LogWin.Default.Log.WriteLine("Average: ({0:F1} {1:F0}) ",
                ms.AmpAvg, ms.PhAvg);
            rmi.Average = new KeyValuePair<double,double>(ms.AmpAvg,ms.PhAvg);
            LogWin.Default.Log.WriteLine("Drift: ({0:F1} {1:F0}) ",
                ms.AmpDrift, ms.PhDrift);
            rmi.Drift = new KeyValuePair<double, double>(ms.AmpDrift, ms.PhDrift);
            LogWin.Default.Log.WriteLine("Intercoil Phase Variation: ({0:F2}) ",
                ms.PhVar);
            rmi.IntercoilPhaseVariation = ms.PhVar;
            rmi.Act = new KeyValuePair<double, double>(ms.ActAmp, ms.ActPh);
            LogWin.Default.Log.WriteLine("Actual: ({0:F1} {1:F0}) ",
                ms.ActAmp, ms.ActPh);
            rmi.ActPhCorr = ms.ActCorr;
            LogWin.Default.Log.WriteLine("Actual Phase Correction: ({0:F0}) ",ms.ActCorr);

            rmi.Dev = new KeyValuePair<double, double>(ms.AmpDev, ms.PhDev);
            LogWin.Default.Log.WriteLine( "Deviation: ({0:F3} {1:F2})",ms.AmpDev,ms.PhDev);

            if (a0 != 0)
            {
                LogWin.Default.Log.WriteLine("ZENDENIX: ({0:F1} {1:F0}) ",
                    a0, p0);
                rmi.ZENDENIX = new KeyValuePair<double, double>(a0, p0);
                double fnd = p0 + zp;
                fnd /= cf;
                double inp = MyMath.IRound(fnd - (ms.PhAvg + zp) / cf);
                double phc = inp * cf;
                LogWin.Default.Log.WriteLine( "Correction: acf={0:F4} dph={1:F0}({2:F0})",
                    a0 / ms.AmpAvg, phc, inp );
                rmi.Correction = new KeyValuePair<double, double>(a0 / ms.AmpAvg, phc);
            }
            if( m_nPhErr != 0 )
            {
                // The error share is taken over all samples seen, rejected plus accepted, where
                // the accepted count covers only coils that have been closed.
                double phe = m_nPhErr / ( m_nPhErr + RWeight0 );
                LogWin.Default.LogEx.WriteLine("*** Marker Errors: {0} phase errors ({1:F4}%)", m_nPhErr, phe*100 );
            }
            return rmi;
        }
        /// <summary>
        /// Weighted mean over all closed coils; the phase is scaled by cf.
        /// </summary>
        internal void GetAverage(double cf, out double amp, out double ph)
        {
            amp = RAmpSum / RWeight0;
            ph = RPhSum / RWeight0 * cf;
        }
        /// <summary>
        /// Fits value = a + b·c over coil index c, weighted by point count. RDelta is the
        /// determinant of the normal equations. When it is 0, for example with a single coil, the
        /// fit falls back to the weighted mean and a zero slope.
        /// </summary>
        public MarkerStatistics GetStatistics(double cf, double zp)
        {
            MarkerStatistics ms = new MarkerStatistics();
            if (RWeight0 == 0)
                return ms;
            double RDelta = RWeight0 * RWeight2 - RWeight1 * RWeight1;
            double RAmp0 = RDelta != 0 ? (RAmpSum * RWeight2 - RAmpCf * RWeight1) / RDelta : RAmpSum / RWeight0;
            double RAmpZ = RDelta != 0 ? (RWeight0 * RAmpCf - RWeight1 * RAmpSum) / RDelta : 0;
            double RPh0 = RDelta != 0 ? (RPhSum * RWeight2 - RPhCf * RWeight1) / RDelta : RPhSum / RWeight0;
            double RPhZ = RDelta != 0 ? (RWeight0 * RPhCf - RWeight1 * RPhSum) / RDelta : 0;
            // The slope times (NCoil − 1) gives the drift across the whole run, and half of it
            // moves the intercept to the middle coil. Example: three equal-weight coils at 10, 12
            // and 14 give slope 2, drift 4 and average 12.
            RAmpZ *= NCoil - 1;
            RAmp0 += RAmpZ / 2;
            RPhZ *= NCoil - 1;
            RPh0 += RPhZ / 2;
            // This is the variance of the per-coil means. It is clamped at 0 before the square
            // root, so rounding cannot produce a NaN.
            double RPhVar = RPhSqr / RWeight0 - MyMath.sqr(RPhSum / RWeight0);
            double RAmpVar = RAmpSqr / RWeight0 - MyMath.sqr(RAmpSum / RWeight0);
            ms.AmpAvg = RAmp0;
            ms.PhAvg = RPh0 * cf - zp;
            ms.AmpDrift = RAmpZ;
            ms.PhDrift = RPhZ * cf;
            ms.AmpVar = Math.Sqrt(Math.Max(RAmpVar, 0));
            ms.PhVar = Math.Sqrt(Math.Max(RPhVar, 0)) * cf;
            ms.AmpLog = AmpArr;
            ms.PhLog = PhArr;
            ms.PLog = PLog;
            // These values average the per-coil medians and deviations over NCoil. PhCorrSum is a
            // public field that nothing here adds to.
            ms.ActAmp = AmpAvgSum / NCoil;
            ms.ActPh = PhAvgSum / NCoil * cf;
            ms.ActCorr = PhCorrSum / NCoil * cf;
            ms.AmpDev = AmpDevSum / NCoil;
            ms.PhDev = PhDevSum / NCoil * cf;
            return ms;
        }
    }
    /// <summary>
    /// Result holder filled by GetStatistics. Freq and Mrk are not set there.
    /// </summary>
    public class MarkerStatistics
    {
        public int Freq;
        public int Mrk;		// frequency index and marker number
        public double AmpAvg;
        public double AmpVar;
        public double PhAvg;

        public double AmpDrift;
        public double PhDrift;
        public double PhVar;		// amplitude and phase
        public int PLog;
        public double[] AmpLog;
        public double[] PhLog;	// amplitude and phase array
        public double ActAmp;
        public double ActPh;	// actual average amplitude and phase
        public double ActCorr;
        public double AmpDev;
        public double PhDev;	// instantaneous amplitude and phase deviations
    }
    /// <summary>
    /// Filled by PrintStatistics. WaveLength, FreqIdx and MarkerIdx are left at their defaults, and
    /// ZENDENIX and Correction are set only when a0 is non-zero.
    /// </summary>
    public class ReflMarkerInfo
    {
        public double   WaveLength;

        public int      FreqIdx;
        public int      MarkerIdx;
        public KeyValuePair<double,double> Average;
        public KeyValuePair<double,double> Drift;
        public double   IntercoilPhaseVariation;
        public KeyValuePair<double,double> ZENDENIX;
        public KeyValuePair<double,double> Correction;
        public KeyValuePair<double, double> Act;
        public double ActPhCorr;
        public KeyValuePair<double, double> Dev;
    }
}

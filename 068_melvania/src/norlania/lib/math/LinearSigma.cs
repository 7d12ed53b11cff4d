/*
 * Fits a noise model in which the spread of p[1] grows linearly with p[0], sigma = sigma0 + coeff
 * * p[0]. The fit maximizes a zero-mean Gaussian likelihood with Newton steps. Points with |p[1]|
 * at or above clim times the current sigma are rejected, and the fit is repeated until no more
 * points are dropped.
 */
using System;
using System.Collections.Generic;

namespace norlania.lib.math
{
    public class LinearSigma
    {
        public static void CalcluateSigma(List<double[]> points, double clim, out double sigma0, out double coeff)
        {
            coeff = 0.0;
            sigma0 = GetDispersion(points);
            // A huge limit keeps practically every point for the first fit. Every later pass
            // filters the full list again with the latest parameters. For example, with 100
            // points, a pass keeping 97 followed by another keeping 97 stops the loop.
            int prevSize = Improve(points, 10000000000.0, ref sigma0, ref coeff);
            while (true)
            {
                int newSize = Improve(points, clim, ref sigma0, ref coeff);
                if (newSize >= prevSize) break;
                prevSize = newSize;
            }
        }


        /// <summary>
        /// This is the root mean square of p[1] about zero, not about its mean; an empty list gives
        /// 0.
        /// </summary>
        private static double GetDispersion(List<double[]> points)
        {
            int n = 0;
            double sigma2 = 0.0;
            foreach (double[] p in points)
            {
                n++;
                sigma2 += p[1] * p[1];
            }
            if (n != 0)
                return Math.Sqrt(sigma2 / n);
            return 0.0;
        }

        private static int Improve(List<double[]> points, double clim, ref double sigma0, ref double coeff)
        {
            List<double[]> newPoints = new List<double[]>();
            foreach(double[] p in points)
            {
              double _maxs = clim * (sigma0 + coeff * p[0]);
                if (Math.Abs(p[1]) < _maxs) newPoints.Add(p);
            }
            // With fewer than two surviving points the Newton loop is skipped, but the count is
            // still returned.
            if (newPoints.Count >= 2)
                while (true)
            {
                double[,] dev = GetDev(newPoints, sigma0, coeff);
                double det = dev[0, 0] * dev[1, 1] - dev[1, 0] * dev[0, 1];
                double dsigma = (dev[0, 2] * dev[1, 1] - dev[1, 2] * dev[0, 1]) / det;
                double dcoeff = (dev[0, 0] * dev[1, 2] - dev[1, 0] * dev[0, 2]) / det;
                // A singular or non-finite system gives no usable step; the current parameters are kept.
                if (det == 0.0 || double.IsNaN(dsigma) || double.IsNaN(dcoeff) || double.IsInfinity(dsigma) || double.IsInfinity(dcoeff))
                {
                    break;
                }
                // Clamping keeps sigma0 and coeff from going below zero when they start
                // non-negative.
                dsigma = Math.Max(-sigma0, dsigma);
                dcoeff = Math.Max(-coeff, dcoeff);
                // Stops once the step length falls below 0.001.
                if (dsigma * dsigma + dcoeff * dcoeff < 0.000001)
                {
                    break;
                }
                sigma0 += dsigma;
                coeff += dcoeff;
            }
            return newPoints.Count;
        }

        /// <summary>
        /// Column 2 accumulates the gradient of sum(-ln s - y^2/(2 s^2)) with respect to sigma0 and
        /// coeff, where s = sigma0 + coeff*x. Columns 0 and 1 accumulate the negated Hessian, so
        /// the Cramer's rule solve in Improve yields a Newton ascent step.
        /// </summary>
        private static double[,] GetDev(List<double[]> newPoints, double sigma0, double coeff)
        {
            double[,] dev = new double[2, 3];
            foreach (double[] p in newPoints)
            {
                double sig = sigma0 + coeff * p[0];
                double sig2 = p[1] * p[1] / sig / sig / sig;
                double sig3 = (sig2 * 3.0 - 1.0 / sig) / sig;
                dev[0, 2] -= 1.0 / sig - sig2;
                dev[0, 0] += sig3;
                dev[0, 1] += sig3 * p[0];
                dev[1, 2] -= (1.0 / sig - sig2) * p[0];
                dev[1, 0] += sig3 * p[0];
                dev[1, 1] += sig3 * p[0] * p[0];
            }
            return dev;
        }

    }
}

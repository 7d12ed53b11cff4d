/*
 * Fits a spread model in which the deviation of pr[1] grows linearly with pr[0], sigma = sigma0 +
 * coeff * pr[0], by maximizing a Gaussian log-likelihood with Newton steps. CalcluateSigma starts
 * from the plain RMS of pr[1] and fits once with a huge limit. It then refits, discarding points
 * beyond clim sigmas, until the accepted count stops shrinking. Improve does the filtering and
 * iterating, and GetDev supplies the gradient and the negated Hessian for each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace norlania.lib.math
{
    public class LinearSigma
    {
        
        public static void CalcluateSigma( List<double[]> points, double clim, out double sigma0, out double coeff )
        {
            coeff = 0.0;
            sigma0 = GetDispersion( points );
            int prNew = Improve( points, 1E10, ref sigma0, ref coeff );
            // The loop continues only while the accepted count strictly decreases, and that count
            // cannot go below zero, so the loop ends.
            for ( ; ; )
            {
                int noNew = Improve( points, clim, ref sigma0, ref coeff );
                if ( noNew >= prNew )
                    break;
                prNew = noNew;
            }
        }
    

        private static double GetDispersion( List<double[]> points )
        {
            int cnt = 0;
            double dp = 0;
            foreach(double[] pr in points)
            {
                    cnt++;
                    dp += (pr[1]*pr[1] );
            }
            if( cnt != 0 )
                return Math.Sqrt( dp/cnt);

            return 0;
        }

        private static int Improve(List<double[]> points, double clim, ref double sigma0, ref double coeff )
        {
            List<double[]> newPoints = new List<double[]>();
            foreach( double[] pr in points )
            {
                double lim = clim*( sigma0 + coeff*pr[0] );
                if ( Math.Abs( pr[1] ) < lim )
                    newPoints.Add( pr );
            }
            // With fewer than two accepted points, sigma0 and coeff are left unchanged.
            if ( newPoints.Count >= 2 )
            {
                for ( ; ; )
                {
                    double[,] dev = GetDev( newPoints, sigma0, coeff );
                    double d0 = dev[0, 0] * dev[1, 1] - dev[1, 0] * dev[0, 1];
                    if ( d0 == 0 || double.IsNaN( d0 ) )
                        break;
                    // Cramer's rule solves the 2x2 system dev * step = gradient for the Newton
                    // step.
                    double ds0 = ( dev[0, 2] * dev[1, 1] - dev[1, 2] * dev[0, 1] )/d0;
                    double dco = ( dev[0, 0] * dev[1, 2] - dev[1, 0] * dev[0, 2] ) / d0;
                    // The clamping means that sigma0 and coeff, once non-negative, never drop
                    // below zero.
                    ds0 = Math.Max( -sigma0, ds0 );
                    dco = Math.Max( -coeff, dco );
                    if ( !( ds0 * ds0 + dco * dco >= 1E-6 ) )
                        break;
                    sigma0 += ds0;
                    coeff += dco;
                }
            }
            return newPoints.Count;
         }
    
        private static double[,] GetDev( List<double[]> newPoints, double sigma0, double coeff )
        {
            double[,] res = new double[2, 3];
            foreach ( double[] pr in newPoints )
            {
                double d = sigma0 + coeff * pr[0];
                double v1 = pr[1] * pr[1] / d / d / d;
                // Column 2 collects the log-likelihood derivative -(1/d - y²/d³). v0 = (3y²/d³ -
                // 1/d)/d is the negated second derivative; it is multiplied by pr[0] once or twice
                // to cover coeff.
                double v0 = ( v1*3 -1/d )/d;

                res[0, 2] -= 1 / d - v1;
                res[0, 0] += v0;
                res[0, 1] += v0 * pr[0];
                res[1, 2] -= ( 1 / d - v1 ) * pr[0];
                res[1, 0] += v0 * pr[0];
                res[1, 1] += v0 * pr[0] * pr[0];
            }
            return res;
        }
    }
}

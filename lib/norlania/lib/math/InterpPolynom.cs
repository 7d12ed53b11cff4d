/*
 * Fits polynomials by least squares and evaluates them. InterpPol adds one equation per sample to
 * an SQMatr and reads the solved coefficients back. Interpolate feeds it arbitrary items through
 * selector functions, and Val or Apply evaluates the result.
 */
using System;

using norlania.lib.math.geom;


namespace norlania.lib.math
{
    /// <summary>
    /// Interpolation functions
    /// </summary>
    public class InterpPolynom
    {
        /// <summary>
        /// Find interpolating polynomial at the point X0
        /// using least squares method. Returns null
        /// if matrix cannot be inverted
        /// </summary>
        /// <returns>coefficient rebased at X0</returns>
        public static double[] InterpPol(int _deg, /// degree
          double _X0,/// interpolation argument
          int _npt, /// number of points
          double[,] _coeff /// coefficients
          )
        {
            int d2 = _deg + 1;
            SQMatr sq = new SQMatr(d2);
            var a = new double[d2 + 1];
            int i;
            {
                // compute sums of coefficients
                double x;
                for (i = 0; i < _npt; ++i)
                {
                    // Each row is 1, t, t^2 … t^deg with t = x − X0, and the sample value goes in
                    // a[d2]. The returned coefficients are therefore powers of (x − X0), and every
                    // sample has weight 1.
                    x = _coeff[i, 0] - _X0;
                    a[0] = 1;
                    for (int j = 1; j <= _deg; ++j)
                        a[j] = a[j - 1] * x;
                    a[d2] = _coeff[i, 1];
                    sq.AddLine(a, 1.0);
                }
            }
            // The coefficients are read back from the first deg+1 entries of the same buffer a.
            bool r = sq.GetBest(a);
            if (!r)
                return null;
            var dr = new double[_deg + 1];
            for (int j0 = 0; j0 <= _deg; j0++)
                dr[j0] = a[j0];
            return dr;
        }

        public static double PolynomVal(double[] _coef, double _x)
        {
            double res = 0;
            double xx = 1;
            // _coef[0] is the origin here and _coef[1..] are the ascending coefficients: {2, 1, 3}
            // at x = 4 gives 1 + 3·2 = 7.
            _x -= _coef[0];
            for (int i = 1; i < _coef.Length; i++)
            {
                res += xx * _coef[i];
                xx *= _x;
            }
            return res;
        }
        public static double Val(double[] _c, double _x)
        {
            double res = 0;
            // Horner's scheme with _c[0] as the constant term: {1, 2, 3} at x = 2 gives ((3·2) +
            // 2)·2 + 1 = 17.
            for (int i = _c.Length - 1; i > 0; i--)
            {
                res += _c[i];
                res *= _x;
            }
            res += _c[0];
            return res;
        }

        public static double[] Interpolate<T>(T[] data, Func<T, double> xfunc,Func<T,double> yfunc,int degree)
        {
            int n = data.Length;
            double[,] d2 = new double[n, 2];
            for (int i = 0; i < n; i++)
            {
                var T1 = data[i];
                d2[i, 0] = xfunc(T1);
                d2[i, 1] = yfunc(T1);
            }
            // The origin is 0, so the result can be passed straight to Val or Apply.
            return InterpPol(degree, 0.0, n, d2);
        }
        public static double Apply(double[] p, double x)
        {
            return Val(p, x);
        }
    }
}

using System;

namespace norlania.lib.math
{
  public class InterpPolynom
  {
    /// <summary>
    /// Least-squares fit of a polynomial of degree _deg in powers of (x - _X0). Each row of _coeff
    /// is (x, y). Returns the coefficients from lowest degree up, or null when GetBest fails.
    /// </summary>
    public static double[] InterpPol(int _deg, double _X0, int _npt, double[,] _coeff)
    {
      int i;
      int ncff = _deg + 1;
      var matr = new SQMatr(ncff);
      var rr = new double[ncff + 1];
      for (int k = 0; k < _npt; k++)
      {
        double xi = _coeff[k, 0]; // xi
        double xi0 = xi - _X0;
        // Each row is the powers 1, x0, x0^2 and so on, with the target y in the last slot, all at
        // weight 1.
        rr[0] = 1;
        for (i = 1; i <= _deg; i++)
          rr[i] = rr[i - 1] * xi0;
        rr[ncff] = _coeff[k, 1];
        matr.AddLine(rr, 1);
      }
      if (!matr.GetBest(rr))
      {
        return null;
      }
      var res = new double[_deg + 1];
      for (i = 0; i <= _deg; i++)
        res[i] = rr[i];
      return res;
    }

    /// <summary>Осуществляет оценку значений полинома в точке по формуле Хорнера.
    /// Правилен для полиномов.</summary>
    public static double PolynomVal(double[] _coef, double _x)
    {
      double s = 0;
      double xx = 1;
      // This treats _coef[0] as the centre to shift x by and the rest as coefficients, so the
      // layout differs from the array InterpPol returns.
      _x -= _coef[0];
      for (int i = 1; i < _coef.Length; i++)
      {
        s = s + xx * _coef[i];
        xx = xx * _x;
      }
      return s;
    }

    /// <summary>Осуществляет оценку значений полинома в точке по формуле Хорнера.
    /// Подходит для полиномов почти нулевого уровня</summary>
    /// <perfomance>Использовать из критических промежутков ресурсов не рекомендуется.</perfomance>
    public static double Val(double[] _c, double _x)
    {
      // Horner's scheme from the highest coefficient down: for c = {1, 2, 3} and x = 2 it gives 1
      // + 2*2 + 3*4 = 17.
      double res = 0;
      int i = _c.Length - 1;
      while (i > 0)
      {
        res += _c[i];
        res *= _x;
        i--;
      }
      res += _c[0];
      return res;
    }

    /// <summary>
    /// Интерполирует полином
    /// </summary>
    public static double[] Interpolate<T>(T[] data, Func<T, double> xfunc,
      Func<T, double> yfunc, int degree)
    {
      int n = data.Length;
      var coeff = new double[n, 2];
      for (int i = 0; i < n; i++)
      {
        T d = data[i];
        coeff[i, 0] = xfunc(d);
        coeff[i, 1] = yfunc(d);
      }
      // Fits with the centre at 0, so the result can be passed straight to Apply and Val.
      var coef = InterpPol(degree, 0, n, coeff);

      return coef;
    }

    // расчёт значения полинома степени (coef.Length-1)
    public static double Apply(double[] p, double x)
    {
      return Val(p, x);
    }
  }
}

/*
 * Static numeric helpers: rounding with wrap-around, modular remainders, integer GCD/LCM,
 * table-driven sine and cosine on 32-bit fixed-point angles, a polynomial phase estimate,
 * spherical conversion, unpacking of a 15-bit float format and robust medians. The static
 * constructor fills the sine and cosine tables before any member runs. No member changes its
 * arguments except the list median, which sorts its list.
 */
using System;
using System.Collections.Generic;

namespace norlania.lib.math
{
    public sealed class MyMath
    {
        public const double POW32 = 4294967296.0;
        public const int ARCSEC_PER_CIRCLE = 1296000;

        #region functions
        public static double pyth(double _x, double _y)
        {return Math.Sqrt(_x * _x + _y * _y); }
        public static double pyth(double _x, double _y, double _z)
        { return Math.Sqrt(_x*_x+_y*_y+_z*_z); }
        public static double sqr(double _x)
        {return _x*_x;}
        //-------------------------------------------------
        public static int Round(double _x)
        {return (int)Math.Round(_x);}
        /// <summary>
        /// Rounds through long, so in the default unchecked context results outside the int range
        /// keep only their low 32 bits. Math.Round rounds halves to even, so 2.5 gives 2.
        /// </summary>
        public static int IRound(double _x)
        {return (int)(long)Math.Round(_x);}
        public static uint URound(double _x)
        {return (uint)(long)Math.Round(_x);}
        //-------------------------------------------------
        public static int IAbs(int _v) // return Math.Abs(_v) but without exceptions
        { if (_v == int.MinValue) return int.MaxValue;
            return (_v<0)?-_v:_v;}
        //-------------------------------------------------
        // RFraction(a*b, c)==0
        public static double RFraction(double _a, double _b)
        {return _a-Math.Round(_a/_b)*_b;}
        // RFraction(a*b-c, d)==0
        public static double RFraction(double _a, double _c, double _b)
        {return _a-Math.Round((_a-_c)/_b)*_b; }
        // Fraction(a, b) : min x >= 0: a - bk - x = 0
        public static double Fraction(double _a, double _b)
        { return _a-Math.Floor(_a/_b)*_b;}
        /// <summary>
        /// The result lies in [c, c+b) for positive b; for example, Fraction(10, 180, 360) floors
        /// -170/360 to -1 and returns 370.
        /// </summary>
        public static double Fraction(double _a, double _c, double _b)
        { return _a-Math.Floor((_a-_c)/_b)*_b; }
        //--------------------------------------------------
        public static int GCD(int _a, int _b)
        {   int tmp;
            // Euclid's algorithm; the final Math.Abs makes the result non-negative, so GCD(-4, 6)
            // = 2 and GCD(0, 0) = 0.
            while (_a != 0)
	      {   tmp = _b % _a;
	          _b = _a;
	          _a = tmp;
	      }
            return Math.Abs(_b);
        }
        public static int LCM(int _a, int _b)
        {
            if (_a == 0 || _b == 0) return 0;
            // Dividing before multiplying keeps the intermediate value small: LCM(4, 6) = 4 / 2 *
            // 6 = 12.
            return Math.Abs(_a / GCD(_a, _b) * _b);
        }
        // -----------------------------------------------------
        private static double[] m_TSin;
        private static double[] m_TCos;
        const double CC = 1.52587890625e-5; // 1/(1<<16)

        static MyMath()
        {
            // The tables have 65537 entries so that index + 1 stays valid for the top index 65535.
            // Each value is prescaled by 1/65536, so the interpolation weights, which sum to
            // 65536, need no final division.
            m_TSin = new double[65537];
            m_TCos = new double[65537];
            for (int i = 0; i <= 65536; i++)
            {
                m_TCos[i] = Math.Cos(i * 2 * Math.PI / 65536) * CC;
                m_TSin[i] = Math.Sin(i * 2 * Math.PI / 65536) * CC;
            }
        }
        // v=(65536<<16)<=>(2PI);
        public static double SinFromUnits(int _v)
        { return Sin32(_v << 4); }
        /// <summary>
        /// Shifting by 4 turns angles with 2^28 units per circle into the 2^32 scale of Sin32 and
        /// Cos32; bits above the 28th fall off, so larger angles wrap.
        /// </summary>
        public static double CosFromUnits(int _v)
        { return Cos32(_v << 4); }
        public static double Sin32(int _v)
        {
            // The unsigned shift maps negative angles to the upper half of the table: -2^30 gives
            // index 49152, whose sine is -1, matching -90 degrees.
            int _index = (int)((uint)_v >> 16);
            int _alpha = _v & 0xffff;
            return m_TSin[_index] * (65536 - _alpha) +
                m_TSin[_index + 1] * _alpha;
        }
        public static double Cos32(int _v)
        {
            int _index = (int)((uint)_v >> 16);
            int _alpha = _v & 0xffff;
            return m_TCos[_index] * (65536 - _alpha) +
                   m_TCos[_index + 1] * _alpha;
        }
        //-------------------------------------------------
        // _y/_x -> (-1/4 -> 1/4)
        public static double GetPhase(double _y, double _x)
        {
            // Traced values: (y=1, x=0) gives 0.25 and (y=0, x=-1) gives about -0.5, so the result
            // is the angle of (x, y) as a fraction of a turn. The sign of y chooses a base of
            // -0.25 or +0.25.
            double _r = Math.Sqrt(_y * _y + _x * _x);
            if (_r == 0) return 0;
            double _p = 0;
            double _z = 0;
            if (_y <= 0)
            {
                _p = -0.25;
                _z = -_x / (_y - _r);
            }
            else
            {
                _p = 0.25;
                _z = -_x / (_y + _r);
            }
            double _z2 = _z * _z;
            return _p + _z * (atan_c0 + _z2 * (atan_c1 + _z2 * (
                atan_c2 + _z2 * (atan_c3 + _z2 * atan_c4))));
        }
        //------------------------------------------------------------
        private const double atan_c0 = 0.31826785530501045;
        private const double atan_c1 = -0.10514835945473044;
        private const double atan_c2 = 0.05737740569071773;
        private const double atan_c3 = -0.027133516578795244;
        private const double atan_c4 = 0.006636615022694277;
        // [0 - 2PI) -> [-0.5 , 0.5) in atan2(u,v)
        public static void ToSphere(double _x, double _y, double _z, out double _R, out double _U, out double _V)
        {
            // On the z axis the azimuth is undefined, so U is set to 0 and V to plus or minus
            // pi/2, or to 0 at the origin.
            double _r = _x * _x + _y * _y;
            if (_r == 0)
            {
                _U = 0;
                _R = Math.Abs(_z);
                _V = Math.PI/2*Math.Sign(_z);
                return;
            }
            _R = Math.Sqrt(_r + _z * _z);
            double _ri = Math.Sqrt(_r);
            // Atan2 takes x first, so U is measured from the +y axis toward +x.
            _U = Math.Atan2(_x, _y);
            _V = Math.Atan2(_z, _ri);
        }

        public static double FUnpack15bit(int _v)
        {
            // The low 10 bits hold the mantissa fraction and the higher bits the power of two, so
            // 3584 = (3 << 10) | 512 unpacks to 1.5 * 8 = 12. Zero is special-cased because the
            // formula would give 1.
            if (_v == 0) return 0;
            return (1.0 + (_v & 1023) / 1024.0) * (uint)(1 << (_v >> 10)); //2^...
        }
        public static double FUnpack15bitX(int _v)
        {
            if (_v == 0) return 0;
            return (1.0 + (_v & 1023) / 1024.0) * (uint)(1 << (_v >> 10)) / 65536.0; //2^...
        }
        /// <summary>
        /// The difference is multiplied as a long to avoid int overflow, and the division truncates
        /// toward zero: Interp(0, 10, 1, 3) = 3.
        /// </summary>
        public static int Interp(int _v0, int _v1, int _r, int _step)
        { return _v0 + (int)((long)(_v1 - _v0) * _r / _step);}

        /// <summary>
        /// Computes the population standard deviation, dividing by n rather than n-1; a _nelt of 0
        /// gives NaN for both results.
        /// </summary>
        public static double GetAverageAndSigma(double[] _arr, int _from, int _nelt, out double _sigma)
        {
            double averg = 0;
            for (int i = 0; i < _nelt; i++) averg += _arr[_from+i];
            averg /= _nelt;
            _sigma = 0.0;
            for (int i = 0; i < _nelt; i++) _sigma += sqr(_arr[_from+i] - averg);
            _sigma = Math.Sqrt(_sigma / _nelt);
            return averg;
        }

        /// <summary>
        /// The result lies in [0, y) for positive y, so Mod(-7, 5) = 3.
        /// </summary>
        public static int Mod(int x, int y)
        {x %= y; if (x >= 0) return x;return x + y;}

        /// <summary>
        /// For each component, collects the values of the arrays long enough to have it, sorts
        /// them, and returns the middle of the narrowest window of nav+1 consecutive values, which
        /// drops up to ndrop outliers. Example: 1, 2, 3, 10 with ndrop 1 give nav 2; the window
        /// 1..3 beats 2..10, so the result is 2.
        /// </summary>
        public static double[] GetMedian(List<double[]> mmatrs, int ndrop = 0)
        {
            int nthis = mmatrs[0].Length;
            int nn = mmatrs.Count;
            double[] res = new double[mmatrs[0].Length];
            double[] tmp = new double[nn];
            for (int i = 0; i < nthis; i++)
            {
                int nmmatr = 0;
                foreach (double[] p in mmatrs)
                    if (p.Length > i) tmp[nmmatr++] = p[i];
                Array.Sort(tmp, 0, nmmatr);
                //find mindist in nav
                int nav = Math.Min(nn - ndrop, nmmatr) - 1;
                if (nav <= 0) nav = nmmatr - 1;
                double mind = tmp[nav] - tmp[0];
                int ind = 0;
                for (int j = nav + 1; j < nmmatr; j++)
                {
                    double d = tmp[j] - tmp[j - nav];
                    if (d < mind)
                    {
                        mind = d;
                        ind = j - nav;
                    }
                }
                //calculate median-like value
                if (nav % 2 == 0)
                {
                    res[i] = tmp[ind + nav / 2];
                }
                else
                {
                    res[i] = (tmp[ind + nav / 2] + tmp[ind + nav / 2 + 1]) / 2.0;// ( (x+nav-1)/2 + (x+nav+1)/2 ) /2
                }
            }
            return res;
        }

        public static double GetMedian(List<double> arr)
        {
            // Sorts the caller's list in place.
            arr.Sort();
            int n = arr.Count;
            if (n % 2 == 0) return (arr[n / 2 - 1] + arr[n / 2]) / 2;
            return arr[n / 2];
        }

        #endregion
    }
}

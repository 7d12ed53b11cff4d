/*
 * Numeric helpers: rounding and integer utilities, periodic remainders, GCD and LCM, table-driven
 * sine and cosine on a 32-bit circle, a polynomial phase estimate, spherical coordinates, a 15-bit
 * float packing, and robust median and spread statistics. The static constructor fills the shared
 * sine and cosine tables before their first use, and Sin32, Cos32 and their Units wrappers read
 * those tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace norlania.lib.math
{
    public sealed class MyMath
    {
        public const double POW32 = (double)( 1L<<32 );//4294967296.0; //0x100000000;
        public const int ARCSEC_PER_CIRCLE = 1296000;



        public static double pyth( double _x, double _y )
        {
            return Math.Sqrt( _x*_x+_y*_y );
        }
        public static double pyth( double _x, double _y, double _z )
        {
            return Math.Sqrt( _x * _x + _y * _y + _z*_z );
        }
        public static double sqr( double _x )
        {
            return _x * _x;
        }

        public static int Round( double _x )
        {
            return ( int )Math.Round( _x );
        }
        public static int IRound( double _x )
        { // округление к ближайшему знаковому целому
            return ( int )( long )Math.Round( _x );
        }
        public static uint URound( double _x )
        { // округление к ближайшему беззнаковому целому
            return ( uint )(long)Math.Round( _x );
        }
        public static int IAbs( int _v )
        { //абсолютная величина для знаковых целых (с ограничением на переполнение)
            return _v == int.MinValue ? int.MaxValue : ( _v >= 0 ? _v : -_v );
        }

        /// <summary>
        /// The result is the remainder toward the nearest multiple of _b, within _b/2 of zero:
        /// RFraction(350, 360) = 350 - 1*360 = -10.
        /// </summary>
        public static double RFraction( double _a, double _b )
        {
            return _a - Math.Round( _a / _b )*_b;
        }
        /// <summary>
        /// The result lies within _b/2 of _c, so RFraction(350, 180, 360) keeps 350.
        /// </summary>
        public static double RFraction( double _a, double _c, double _b )
        {
            return _a - Math.Round( ( _a - _c ) / _b ) * _b;
        }
        public static double Fraction( double _a, double _b )
        { // возвращает дробную часть числа _a, делённого на _b
            return _a - Math.Floor( _a / _b ) * _b;
        }
        /// <summary>
        /// For positive _b the result lies in [_c, _c + _b).
        /// </summary>
        public static double Fraction( double _a, double _c, double _b )
        { // возвращает дробную часть числа _a - _c, делённого на _b
            return _a - Math.Floor( ( _a - _c ) / _b ) * _b;
        }

        /// <summary>
        /// Euclid's algorithm. GCD(12, 18) passes through (12, 18), (6, 12) and (0, 6) and returns
        /// 6; GCD(0, 0) returns 0.
        /// </summary>
        public static int GCD( int _a, int _b )
        {
            while ( _a != 0 ) {
                int i = _b % _a;
                _b = _a;
                _a = i;
            }
            return Math.Abs( _b );
        }
        public static int LCM( int _a, int _b )
        {
            // Dividing before multiplying keeps the intermediate value small: LCM(4, 6) = 4 / 2 *
            // 6 = 12.
            return _a == 0 || _b == 0 ? 0 : Math.Abs( _a / GCD( _a, _b ) * _b );
        }

        private const double atan_c0 = 0.31826785530501045;
        private const double atan_c1 = -0.10514835945473044;
        private const double atan_c2 = 0.05737740569071773;
        private const double atan_c3 = -0.027133516578795244;
        private const double atan_c4 = 0.006636615022694277;

        /// <summary>
        /// The tables are prescaled by CC so that the interpolation weights, which sum to 65536,
        /// give an unscaled result.
        /// </summary>
        private const double CC = 1.0 / 65536.0;

        static double[] m_TSin;
        static double[] m_TCos;

        static MyMath()
        {
            // The tables have 65537 entries so that index _i + 1 still exists when _i is 65535.
            m_TSin = new double[65537];
            m_TCos = new double[65537];
            for ( int i = 0; i <= 65536; i++ )
            {
                m_TCos[i] = Math.Cos( i * ( 2 * Math.PI / 65536 ) ) * CC;
                m_TSin[i] = Math.Sin( i * ( 2 * Math.PI / 65536 ) ) * CC;
            }
        }

        public static double SinFromUnits( int _v )
        {
            // The shift maps the 28-bit SphericalAngle circle onto the 32-bit circle; bits above
            // the 28th fall off, which wraps whole turns.
            return Sin32( _v << 4 );
        }
        public static double CosFromUnits( int _v )
        {
            return Cos32( _v << 4 );
        }

        public static double Sin32( int _v )
        {
            // The full 2^32 range is one turn. The top 16 bits select a table entry, and the low
            // 16 bits interpolate linearly toward the next entry. The unsigned shift keeps
            // negative angles in range. For example, 0x40000000 gives index 16384, a quarter turn,
            // and returns 1.
            int _i = (int)( (uint)_v >> 16 );
            int _f = _v & 65535;
            return m_TSin[_i] * ( 65536 - _f ) + m_TSin[_i + 1] * _f; // [-1..1]
        }

        public static double Cos32( int _v )
        {
            int _i = (int)( (uint)_v >> 16 );
            int _f = _v & 65535;
            return m_TCos[_i] * ( 65536 - _f ) + m_TCos[_i + 1] * _f; // [-1..1]
        }

        public static double GetPhase( double _y, double _x )
        {
            double len = Math.Sqrt( _y * _y + _x * _x );
            if ( len == 0 )
                return 0;
            double off, v;
            // The half-angle quotient v stays within [-1, 1], and off selects the upper or lower
            // half plane. GetPhase(1, 0) gives 0.25 and GetPhase(-1, 0) gives -0.25, so the phase
            // is measured in turns.
            if ( _y <= 0 )
            {
                off =  -0.25;
                v = -_x / ( _y - len );
            }
            else
            {
                off = 0.25;
                v = -_x / ( _y + len );
            }
            double v2 = v * v;
            return off + v * ( atan_c0 + v2 * ( atan_c1 + v2 * ( atan_c2 + v2 * ( atan_c3 + v2 * atan_c4 ) ) ) );
        }

        public static void ToSphere( double _x, double _y, double _z, out double _R, out double _U, out double _V )
        {
            double x2y2 = _x * _x + _y * _y;
            // On the z axis _U is set to 0, and _V to plus or minus a right angle, or to 0 at the
            // origin.
            if ( x2y2 == 0 )
            {
                _U = 0;
                _R = Math.Abs( _z );
                _V = ( Math.PI / 2 ) * Math.Sign( _z );
                return;
            }
            _R = Math.Sqrt( x2y2 + _z * _z );
            double rxy = Math.Sqrt( x2y2 );
            // _U is measured from the +y axis toward +x, and _V is the elevation above the
            // xy-plane.
            _U = Math.Atan2( _x, _y );
            _V = Math.Atan2( _z, rxy );
        }

        public static unsafe int FPack15bit( double _v )
        {
            if ( _v < 1 )
                return 0;
            // This reads the upper 32 bits of the little-endian IEEE-754 double: the sign, the 11
            // exponent bits and the top 20 mantissa bits.
            int i = *( ( int* )&_v + 1 );
            // Shifting by 10 keeps the exponent and the top 10 mantissa bits, and subtracting 1023
            // << 10 removes the bias. For example, 3.0 packs to 0x600 (exponent 1, mantissa
            // 0x200), which unpacks to 1.5 * 2 = 3. The cap limits the exponent to 30.
            return Math.Min( ( i >> 10 ) - 1047552, 0x7BFF );
        }
        public static double FUnpack15bit( int _v )
        {
            if ( _v == 0 )
                return 0;
            return ( 1 + ( ( _v & 0x3FF ) / 1024.0 ) ) * ( uint )( 1 << ( _v >> 10 ) );
        }

        public static unsafe int FPack15bitX( double _v ) // packing with additional scale 1:65536
        {
            // Scaling by 65536 first extends the packed range down to 1/65536.
            _v *= 65536;
            if ( _v < 1 )
                return 0;
            int i = *( ( int* )&_v + 1 );
            return Math.Min( ( i >> 10 ) - 1047552, 0x7BFF );
        }
        public static double FUnpack15bitX( int _v ) // unpacking with additional scale 1:65536
        {
            if ( _v == 0 )
                return 0;
            return ( 1 + ( ( _v & 0x3FF ) / 1024.0 ) ) * ( uint )( 1 << ( _v >> 10 ) ) / 65536;
        }

        public static int Interp( int _v0, int _v1, int _r, int _step )
        {
            // The long product avoids overflow on large spans. The division truncates toward zero,
            // so Interp(10, 20, 1, 3) returns 13.
            return _v0 + (int)( ( (long)( _v1 - _v0 ) * _r ) / _step );
        }

        public static double GetAverageAndSigma( double[] _arr, int _from, int _nelt, out double _sigma )
        {
            double av = 0;
            for ( int i = 0; i < _nelt; i++ )
                av += _arr[_from + i];
            av /= _nelt;
            _sigma = 0;
            for ( int i = 0; i < _nelt; i++ )
                _sigma += sqr( _arr[_from + i] - av );
            _sigma = Math.Sqrt( _sigma / _nelt );
            return av;
        }

        public static int Mod( int x, int y )
        {
            // % keeps the sign of x, so negative remainders are shifted up: Mod(-1, 360) = 359.
            x %= y;
            if ( x < 0 )
                return x + y;
            else
                return x;
        }

        /// <summary>
        /// For each index of the first array, the method gathers values from every array long
        /// enough to have that index and sorts them. It then finds the window of m + 1 consecutive
        /// values with the smallest spread and returns the median of that window, so up to ndrop
        /// outliers are ignored. For example, {1, 2, 3, 100} with ndrop 1 gives m = 2, the window
        /// {1, 2, 3} and the result 2.
        /// </summary>
        public static double[] GetMedian( List<double[]> mmatrs, int ndrop = 0 )
        {
            int sz = mmatrs[0].Length;
            int nmatr = mmatrs.Count;
            double[] res = new double[sz];
            double[] vals = new double[nmatr];

            for ( int i = 0; i < sz; i++ )
            {
                int nn = 0;
                foreach ( double[] mat in mmatrs )
                {
                    if ( mat.Length > i )
                        vals[nn++] = mat[i];
                }
                Array.Sort( vals, 0, nn );
                {
                    // m is tied to nn, the number of values at this index, less the drop count. With one
                    // value, m falls back to 0.
                    int m = Math.Min( nn - ndrop, nn ) - 1;
                    if ( m <= 0 ) m = nn - 1;
                    double d = vals[m] - vals[0];
                    int idx = 0;

                    for ( int j = m + 1; j < nn; j++ )
                    {
                        double d2 = vals[j] - vals[j - m];
                        if ( d2 < d )
                        {
                            d = d2;
                            idx = j - m;
                        }
                    }
                    // An even m means an odd window size, which has a single middle value.
                    if ( (m % 2)==0 )
                        res[i] = vals[idx + m / 2];
                    else
                        res[i] = ( vals[idx + m / 2] + vals[idx + m / 2 + 1] ) / 2;
                }
            }
            return res;
        }
        public static double GetMedian( List<double> arr )
        {
            // The caller's list is sorted in place.
            arr.Sort();
            int n = arr.Count;
            if ( ( n % 2 ) != 0 )
                return arr[n / 2];
            else
                return ( arr[n / 2-1] + arr[n / 2] )/2;
        }
    }
}

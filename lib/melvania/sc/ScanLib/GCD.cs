using System;

namespace melvania.sc.ScanLib
{
    public class GCD
    {
        /*
        * Computes greatest common divider for a and b
        */

        public static int Gcd(int a, int b)
        {
            // Negating int.MinValue overflows back to itself, which the next check catches.
            if (a < 0) a = -a;
            if (b < 0) b = -b;
            if (a < 0 || b < 0) throw new Exception("Bad argument in GCD.Gcd()");
            return _Gcd(a, b);
        }

        private static int _Gcd(int a, int b)
        {
            if (b == 0) {
                return a;
            }
            // Euclid's algorithm, e.g. (12, 18) -> (18, 12) -> (12, 6) -> (6, 0) = 6.
            return _Gcd(b, a % b);
        }

        /*
        * Computes least common multiple for a and b
        */
        public static int Lcm(int a, int b)
        {
            if (a == 0 || b == 0) return 0;
            // Divides before multiplying to limit overflow, e.g. 4 and 6: 4/2*6 = 12. A negative
            // argument gives a negative result.
            return (a/Gcd(a, b)*b);
        }
    }
}

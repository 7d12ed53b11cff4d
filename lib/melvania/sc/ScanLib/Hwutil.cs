/*
 * Reverses the low k bits of d and drops higher bits. For example, ReverseBits(6, 3) turns 110
 * into 011, which is 3.
 */
namespace melvania.sc.ScanLib
{
    public class Hwutil
    {
        private Hwutil()
        {
        }
        public static int ReverseBits(int d, int k)
        {
            int res = 0;
            for (int i = 0; i < k; i++)
            {
                int b = (d >> i) & 0x1;
                res = res | (b << (k - 1 - i));
            }
            return res;
        }
    }
}

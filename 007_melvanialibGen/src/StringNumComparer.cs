/*
 * Orders strings so that numeric text sorts by value instead of character by character, for use
 * wherever an IComparer is accepted. Each call checks both strings against an integer pattern,
 * then a decimal pattern, and compares by value only when both strings match the same pattern.
 * Otherwise it compares them as text, optionally ignoring case.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Globalization;

namespace melvania.lib.Gen
{
    /// <sysmary>
    /// Summary description for StringNumComparer.
    /// </sysmary>
    public class StringNumComparer : IComparer
    {
        private bool m_bIgnoreCase;

        public StringNumComparer()
            : this(false)
        {
        }

        public StringNumComparer(bool bIgnoreCase)
        {
            m_bIgnoreCase = bIgnoreCase;
        }

        public static IComparer Create(bool bIgnoreCase)
        {
            return new StringNumComparer(bIgnoreCase);
        }

        private static readonly CultureInfo ms_dci = CultureInfo.InvariantCulture;
        private static readonly Regex ms_rxi = new Regex(@"^[+-]?\d+$");
        /// <summary>
        /// The decimal pattern needs a dot, so "10" against "9.5" matches neither shared branch and
        /// is compared as text.
        /// </summary>
        private static readonly Regex ms_rxd = new Regex(@"^[+-]?\d+\.\d*([eE][+-]\d+)?$");

        public static IComparer Default = new StringNumComparer(false);
        public static IComparer Reverse = ComparerReverser.Create(Default);

        int IComparer.Compare(Object x, Object y)
        {
            string s1 = (string)x;
            string s2 = (string)y;

            // Empty strings sort before all others, and two empty strings are equal.
            if (s1.Length == 0)
            {
                if (s2.Length != 0)
                    return -1;
                return 0;
            }
            if (s2.Length == 0)
                return 1;

            int nCompare;

            if (ms_rxi.IsMatch(s1) && ms_rxi.IsMatch(s2))
            {
                // BigInteger handles digit runs of any length, so "100" sorts after "99", although
                // plain text order puts it first.
                nCompare = System.Numerics.BigInteger.Parse(s1).CompareTo(System.Numerics.BigInteger.Parse(s2));
            }
            else if (ms_rxd.IsMatch(s1) && ms_rxd.IsMatch(s2))
            {
                nCompare = Math.Sign(double.Parse(s1, ms_dci) - double.Parse(s2, ms_dci));
            }
            else
            {
                // This overload uses culture-sensitive comparison with the current culture.
                nCompare = string.Compare(s1, s2, m_bIgnoreCase);
            }

            return nCompare;
        }
    }
}

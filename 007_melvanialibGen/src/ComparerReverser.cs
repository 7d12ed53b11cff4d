/*
 * Inverts the order of a wrapped IComparer by calling it with its two arguments swapped.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace melvania.lib.Gen
{
    public class ComparerReverser : IComparer
    {
        public ComparerReverser(IComparer cmr)
        {
            m_base = cmr;
        }
        int IComparer.Compare(Object x, Object y)
        {
            // A sort that uses this comparer comes out in reverse order.
            return m_base.Compare(y, x);
        }

        public static IComparer Create(IComparer cmr)
        {
            return new ComparerReverser(cmr);
        }

        IComparer m_base;
    }
}

/*
 * Wraps an IComparer and reverses its ordering by calling it with the two arguments swapped, so a
 * sort using the wrapper comes out in descending order.
 */
using System.Collections;

namespace melvania.lib.Gen
{
   public class ComparerReverser : IComparer
   {
      private IComparer m_base;
      public ComparerReverser(IComparer cmr)
      {
	 m_base = cmr;
      }
      int IComparer.Compare(object x, object y)
      {
	 return m_base.Compare(y, x);
      }

      public static IComparer Create(IComparer cmr)
      {
	 return new ComparerReverser(cmr);
      }
   }
}

/*
 * Orders file paths by last write time, newest first, and is meant to be used for sorting.
 */
using System;
using System.Collections;
using System.IO;

namespace melvania.SdkEx.Processing
{
    /// <summary>
    /// Comparer for files by LastWriteTime
    /// </summary>
    public class FileComparer : IComparer
    {
        #region IComparer Members

        /// <summary>
        /// Comparison procedure
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        int IComparer.Compare(object x, object y)
        {
            DateTime t1 = File.GetLastWriteTime((string)x);
            DateTime t2 = File.GetLastWriteTime((string)y);

            long t11 = t1.ToFileTimeUtc();
            long t22 = t2.ToFileTimeUtc();
            long C = t11 - t22;

            // C > 0 means x was written later than y, so x sorts before y. Equal times give 0.
            if (C > 0)
                return -1;
            else if (C < 0)
                return 1;
            else
                return 0;
        }
        #endregion
    }
}

/*
 * Builds new arrays from existing ones without changing them: appending one item, joining two
 * arrays, or dropping the item at one index, each by copying elements in order into a freshly
 * sized array.
 */
namespace melvania.lib.RelPRV
{
    internal class MergeArr<T>
    {
        internal static T[] Add(T[] A, T BB)
        {
            T[] result = new T[A.Length + 1];
            for (int i = 0; i < A.Length; i++)
            {
                result[i] = A[i];
            }
            result[A.Length] = BB;
            return result;
        }

        internal static T[] Merge(T[] A, T[] B)
        {
            // A null array counts as empty, but the other array itself is returned rather than a
            // copy, and two nulls give null.
            if (A == null)
            {
                return B;
            }
            if (B == null)
            {
                return A;
            }
            T[] result = new T[A.Length + B.Length];
            for (int i = 0; i < A.Length; i++)
            {
                result[i] = A[i];
            }
            for (int j = 0; j < B.Length; j++)
            {
                result[j + A.Length] = B[j];
            }
            return result;
        }

        internal static T[] Remove(T[] A, int j)
        {
            // j must be a valid index; otherwise every element is kept and the last write lands
            // past the end of the shorter result.
            T[] result = new T[A.Length - 1];
            int count = 0;
            for (int i = 0; i < A.Length; i++)
            {
                if (i != j)
                {
                    result[count++] = A[i];
                }
            }
            return result;
        }
    }
}

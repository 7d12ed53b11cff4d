/*
 * Builds new arrays from existing ones without changing the inputs: Merge joins two arrays, Add
 * appends one element and Remove drops the element at an index.
 */
namespace melvania.lib.RelPRV
{
    // Объединение двух массивов
    internal class MergeArr<T>
    {
        internal static T[] Merge(T[] A, T[] B)
        {
            // A null input is not copied: the other array itself is returned, so the result can be
            // the same instance as A or B, and is null when both are null.
            if (A == null) return B;
            else if (B == null) return A;
            else
            {
                // For example, A of length 2 and B of length 3 give a length-5 array, with B[0]
                // placed at index 2.
                T[] _t = new T[A.Length + B.Length];
                for (int i = 0; i < A.Length; i++) _t[i] = A[i];
                for (int i = 0; i < B.Length; i++) _t[i + A.Length] = B[i];
                return _t;
            }
        }
        internal static T[] Add(T[] A, T B)
        {
            T[] _t = new T[A.Length + 1];
            for (int i = 0; i < A.Length; i++) _t[i] = A[i];
            _t[A.Length] = B;
            return _t;
        }
        internal static T[] Remove(T[] A, int j)
        {
            T[] _t = new T[A.Length - 1];
            // k advances only for kept elements, so later items shift down one place; removing
            // index 1 from [a, b, c] gives [a, c].
            for (int i = 0, k = 0; i < A.Length; i++)
                if (i == j) continue;
                else _t[k++] = A[i];
            return _t;
        }
    }
}

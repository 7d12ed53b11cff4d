namespace melvania.lib.RelPRV
{
    internal class MergeArr<T>
    {
        /// <summary>
        /// Returns a new array one longer than A with BB last; A itself is left unchanged, so
        /// callers must keep the returned array.
        /// </summary>
        internal static T[] Add(T[] A, T BB)
        {
            T[] localArray = new T[A.Length + 1];
            for (int i = 0; i < A.Length; i++)
            {
                localArray[i] = A[i];
            }
            localArray[A.Length] = BB;
            return localArray;
        }

        /// <summary>
        /// A null side yields the other array itself, not a copy; both null yields null.
        /// </summary>
        internal static T[] Merge(T[] A, T[] B)
        {
            if (A == null)
            {
                return B;
            }
            if (B == null)
            {
                return A;
            }
            T[] localArray = new T[A.Length + B.Length];
            for (int i = 0; i < A.Length; i++)
            {
                localArray[i] = A[i];
            }
            for (int j = 0; j < B.Length; j++)
            {
                localArray[j + A.Length] = B[j];
            }
            return localArray;
        }

        /// <summary>
        /// Drops the element at index j and keeps the order of the rest; j must be a valid index,
        /// and an empty A throws.
        /// </summary>
        internal static T[] Remove(T[] A, int j)
        {
            T[] localArray = new T[A.Length - 1];
            int num = 0;
            for (int i = 0; i < A.Length; i++)
            {
                if (i != j)
                {
                    localArray[num++] = A[i];
                }
            }
            return localArray;
        }
    }
}

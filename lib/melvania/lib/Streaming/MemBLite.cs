using System;

namespace melvania.lib.Streaming
{
    /// <summary>
    /// Byte buffer. A 2-D instance keeps a table of row pointers for [i, j] access.
    /// </summary>
    public class MemBLite : Mem // unsigned char for simple ints
    {
        unsafe byte* m_imem;
        unsafe byte** m_pmem;

        unsafe public MemBLite(int sz)
            : base(sz) // unsigned char for simple ints
        {
            m_imem = (byte*)m_mem;
            m_pmem = null;
            m_nx = sz;
            m_ny = 0;
        }
        unsafe public MemBLite(int sz, bool bPerm)
            : base(sz, bPerm) // unsigned char for simple ints
        {
            m_imem = (byte*)m_mem;
            m_pmem = null;
            m_nx = sz;
            m_ny = 0;
        }
        unsafe public MemBLite(int sz, bool bPerm, int elsz)
            : base(sz, bPerm, elsz) // unsigned char for simple ints
        {
            m_imem = (byte*)m_mem;
            m_pmem = null;
            m_nx = sz;
            m_ny = 0;
        }
        /// <summary>
        /// Sized x*y with y bytes per row. For example, x=3 and y=4 gives 12 bytes, with rows
        /// starting at offsets 0, 4 and 8.
        /// </summary>
        unsafe public MemBLite(int x, int y)
            : base(x * y, false, y) // unsigned char for simple ints
        {
            m_nx = x;
            m_ny = y;
            m_imem = (byte*)m_mem;
            // One native pointer per row, freed by the finalizer. The 1-D constructors leave it
            // null, so the [i, j] indexer works only on 2-D instances.
            m_pmem = (byte**)Alloc(sizeof(IntPtr) * x);

            for (int i = 0; i < x; i++)
            {
                m_pmem[i] = (byte*)_GetPtr(i * m_ny);
            }
        }

        unsafe ~MemBLite()
        {
            if (m_pmem != null)
                Mem.Free(m_pmem);
        }

        unsafe public override System.Object GetValue(int i, int j)
        {
            return this[i, j];
        }
        protected override void Set(System.Object ob, int idx)
        {
            this[idx] = (byte)ob;
        }
        unsafe public override double GetDouble(int i, int j)
        {
            return this[i, j];
        }
        unsafe public override void SetValue(System.Object ob, int i, int j)
        {
            this[i, j] = (byte)ob;
        }

        protected override int GetElementSize()
        {
            return 1; // unsigned char for simple ints
        }

        public override System.Type Tp
        {
            get
            {
                return typeof(byte); // unsigned char for simple ints
            }
        }
        public override int Length
        {
            get
            {
                return m_sz / 1; // unsigned char for simple ints
            }
        }
        unsafe public byte this[int i, int j] // unsigned char for simple ints
        {
            get
            {
                // Neither index is range checked; i selects the row pointer and j the byte within
                // that row.
                return (*(byte**)(m_pmem + i))[j]; // unsigned char for simple ints
            }
            set
            {
                (*(byte**)(m_pmem + i))[j] = value; // unsigned char for simple ints
            }
        }
        unsafe public byte this[int i] // unsigned char for simple ints
        {
            get
            {
                // Flat byte index through _GetPtr; it does not use the row table.
                return *(byte*)(_GetPtr(i)); // unsigned char for simple ints
            }
            set
            {
                *(byte*)(_GetPtr(i)) = value; // unsigned char for simple ints
            }
        }

        unsafe public byte** _GetMBuf()
        {
            return m_pmem;
        }
        protected override bool CanBeSplited()
        {
            return true;
        }
    }
}

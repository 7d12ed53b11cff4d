namespace norlania.lib.math {
    public abstract class MemX<T>: Mem
        where T: struct
    {

        /// <summary>
        /// Storage is split into rows, each allocated separately through Alloc.
        /// </summary>
        private T[][] m_mem;

        public MemX(int _nx, int _ny) : base(_nx, _ny) { }
        public MemX(int _nx) : base(_nx, 1) { }

        protected override void InitMem(int _nr, int _lr)
        {
            m_mem = new T[_nr][];
            for (int i = 0; i < _nr; i++)
                m_mem[i] = (T[]) Alloc(_lr);
        }

        public T this[int x]
        {
            // High bits of x select the row and the low bits the offset; with m_sh 10 and m_mask
            // 1023, x = 2050 reads row 2, offset 2.
            get { return m_mem[x >> m_sh][x & m_mask]; }
            set { m_mem[x >> m_sh][x & m_mask] = value; }
        }
        public T this[int x, int y]
        {
            // Row-major flattening: x = 1, y = 3 with m_ny 4 gives linear index 7.
            get { return this[x * m_ny + y]; }
            set { this[x * m_ny + y] = value; }
        }

        public override object GetValueObj(int _x, int _y)
        {
            return this[_x, _y];
        }
        public override void SetValueObj(int _x, int _y, object _obj)
        {
            // Throws if _obj is not a boxed T.
            this[_x, _y] = (T)_obj;
        }

        public override double GetDouble(int x, int y) { return GetInt(x, y); }
    }

}

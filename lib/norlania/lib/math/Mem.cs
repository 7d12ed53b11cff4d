using System;

namespace norlania.lib.math
{
    /// <summary>
    /// Generic class of flat memory (one- or two-dimensional)
    /// </summary>
    public abstract class Mem
    {
        /// <summary>
        /// Largest chunk in bytes for big buffers, 4 MiB. The element count per chunk is derived
        /// from it and rounded down to a power of two.
        /// </summary>
        private const int MAXLEN = 4 * 1024 * 1024;  // maximal chunk lenth
        /// <summary>
        /// Buffers of this many bytes or more (1 MiB) are counted in MemInfo.
        /// </summary>
        private const int CNTLIM = 1024 * 1024;

        protected int m_nx;                 // x-size
        protected int m_ny;                 // y-size
        protected int m_len;                // total length (NX*NY)
        /// <summary>
        /// Index bits above m_sh select the chunk and bits below it (m_mask) select the slot. With
        /// a single chunk the shift is 31 and the mask is -1, so every non-negative index maps to
        /// chunk 0 at the index itself.
        /// </summary>
        protected int m_sh;                 // shift of chunk
        protected int m_mask;               // mask of chunk

        private MemInfo.MemInfoItem m_itm;

        protected Mem(int _nx, int _ny)
        {
            int elsz = ElSize();
            m_nx = _nx;
            m_ny = _ny;
            // The int product can overflow for very large grids; the byte size below is computed
            // as a long.
            m_len = m_nx * m_ny;

            // compute shift
            long size = (long)m_nx * m_ny * elsz;
            // Buffers under 16 MiB are kept as one contiguous array.
            if (size < (1 << 24))
            {
                m_sh = 31;
                m_mask = -1;
                InitMem(1, m_len);
            }
            else
            {
                // Example with 4-byte elements: chunksz = 1048576. The loop stops at m_sh = 20, so
                // chunks hold 2^20 elements and the mask is 0xFFFFF.
                int chunksz = MAXLEN / elsz;
                m_sh = 0;
                while ((1 << m_sh) <= chunksz / 2)
                {
                    ++m_sh;
                }
                chunksz = 1 << m_sh;
                m_mask = chunksz - 1;
                // Ceiling division by the chunk size. For example m_len = 5,000,000 with m_sh = 20
                // gives 5 chunks, and the last one is only partly used.
                int nchunk = ((m_len - 1) >> m_sh) + 1;
                InitMem(nchunk, chunksz);
            }

            // The tracking item is kept only to adjust the MemInfo totals; its finalizer subtracts
            // the size once this Mem is collected.
            if (size >= CNTLIM)
            {
                m_itm = new MemInfo.MemInfoItem((int)Math.Min(size, int.MaxValue));
            }
        }

        /// <summary>
        /// Init memory chunks.
        /// </summary>
        /// <param name="_nr"></param>
        /// <param name="_lr"></param>
        protected abstract void InitMem(int _nr, int _lr);


        /// <summary>
        /// Must return an array of the element type used by the derived MemX&lt;T&gt;, because
        /// InitMem casts it to T[].
        /// </summary>
        protected abstract object Alloc(int n);
        /// <summary>
        /// Element size in bytes. The base constructor calls it before derived constructors run, so
        /// it must not depend on derived instance fields.
        /// </summary>
        protected abstract int ElSize();

        /// <summary>
        /// Get size in x-direction.
        /// </summary>
        public int NX
        {
            get
            {
                return m_nx;
            }
        }

        /// <summary>
        /// Get size in y-direction.
        /// </summary>
        public int NY
        {
            get
            {
                return m_ny;
            }
        }

        /// <summary>
        /// Get total length;
        /// </summary>
        public int Length
        {
            get
            {
                return m_len;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public virtual double GetDouble(int x, int y)
        {
            // The base returns 0 for every element. Derived types override it to give real values.
            return 0; // not defined element;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public virtual int GetInt(int x, int y)
        {
            return 0; // not defined element;
        }

        /// <summary>
        /// Get element as generic object.
        /// </summary>
        /// <param name="_x"></param>
        /// <param name="_y"></param>
        /// <returns></returns>
        public abstract object GetValueObj(int _x, int _y);

        /// <summary>
        /// Set element as generic object.
        /// </summary>
        /// <param name="_x"></param>
        /// <param name="_y"></param>
        /// <param name="_obj"></param>
        public abstract void SetValueObj(int _x, int _y, object _obj);

    } // EOC Mem;

    /// <summary>
    /// 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class MemX<T> : Mem where T : struct
    {
        T[][] m_mem;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="_nx"></param>
        /// <param name="_ny"></param>
        public MemX(int _nx, int _ny) : base(_nx, _ny) 
        {            
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="_nx"></param>
        public MemX(int _nx) : base (_nx, 1)
        {
        }

        /// <summary>
        /// Called from the base constructor, before any MemX constructor body runs.
        /// </summary>
        protected override void InitMem(int _nr, int _lr)
        {
            m_mem = new T[_nr][];
            for (int i = 0; i < _nr; i++)
            {
                m_mem[i] = (T[])Alloc(_lr);
            }
        }

        /// <summary>
        /// Item access by index.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public T this[int x]
        {
            get
            {
                // Flat index to chunk and slot. A negative index or one at or past the allocated
                // length throws IndexOutOfRangeException; slots past Length in the last chunk are
                // accepted without error.
                return m_mem[x >> m_sh][x & m_mask];
            }
            set
            {
                m_mem[x >> m_sh][x & m_mask] = value;
            }
        }

        /// <summary>
        /// Item access by 2D indexes.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public T this[int x, int y]
        {
            get
            {
                // Storage is x-major: index = x*NY + y. For example, with NY = 10, (3,4) maps to
                // element 34.
                return this[x * m_ny + y];
            }
            set
            {
                this[x * m_ny + y] = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="_x"></param>
        /// <param name="_y"></param>
        /// <returns></returns>
        public override object GetValueObj(int _x, int _y)
        {
            return this[_x, _y];
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="_x"></param>
        /// <param name="_y"></param>
        /// <param name="_obj"></param>
        public override void SetValueObj(int _x, int _y, object _obj)
        {
            // The object must box exactly T. An int boxed into a MemS, for example, throws
            // InvalidCastException.
            this[_x, _y] = (T)_obj;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public override double GetDouble(int x, int y)
        {
            // Goes through GetInt, so the base MemX version drops fractions. MemF overrides this
            // to keep the float value.
            return GetInt(x, y);
        }
    } // EOC MemX;

    /// <summary>
    /// Byte type memory.
    /// </summary>
    public class MemB : MemX<byte>
    {

        /// <summary>
        /// 
        /// </summary>
        /// <param name="_nx"></param>
        /// <param name="_ny"></param>
        public MemB(int _nx, int _ny)
            : base(_nx, _ny)
        {
        }

        /// <summary>
        /// Create as one-dimensional array.
        /// </summary>
        /// <param name="_nx"></param>
        public MemB(int _nx) : base(_nx)
        {
        }

        protected override int ElSize()
        {
            return 1;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public override int GetInt(int x, int y)
        {
            return this[x, y];
        }

        protected override object Alloc(int n)
        {
            return new byte[n];
        }
    } // EOC MemB;

    /// <summary>
    /// Integer type Memory.
    /// </summary>
    public class MemI : MemX<int>
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="_nx"></param>
        /// <param name="_ny"></param>
        public MemI(int _nx, int _ny)
            : base(_nx, _ny)
        {
        }

        /// <summary>
        /// Create as one-dimensional array.
        /// </summary>
        /// <param name="_nx"></param>
        public MemI(int _nx)
            : base(_nx)
        {
        }

        protected override int ElSize()
        {
            return 4;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public override int GetInt(int x, int y)
        {
            return this[x, y];
        }

        protected override object Alloc(int n)
        {
            return new int[n];
        }
    } // EOC MemI;

    /// <summary>
    /// 
    /// </summary>
    public class MemS : MemX<short>
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="_nx"></param>
        /// <param name="_ny"></param>
        public MemS(int _nx, int _ny)
            : base(_nx, _ny)
        {
        }

        /// <summary>
        /// Create as one-dimensional array.
        /// </summary>
        /// <param name="_nx"></param>
        public MemS(int _nx)
            : base(_nx)
        {
        }

        protected override int ElSize()
        {
            return 2;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public override int GetInt(int x, int y)
        {
            return this[x, y];
        }


        protected override object Alloc(int n)
        {
            return new short[n];
        }
    } // EOC MemS;

    /// <summary>
    /// 
    /// </summary>
    public class MemUS : MemX<ushort>
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="_nx"></param>
        /// <param name="_ny"></param>
        public MemUS(int _nx, int _ny)
            : base(_nx, _ny)
        {
        }

        /// <summary>
        /// Create as one-dimensional array.
        /// </summary>
        /// <param name="_nx"></param>
        public MemUS(int _nx)
            : base(_nx)
        {
        }

        protected override int ElSize()
        {
            return 2;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public override int GetInt(int x, int y)
        {
            return this[x, y];
        }

        protected override object Alloc(int n)
        {
            return new ushort[n];
        }
    } // EOC MemUS;

    /// <summary>
    /// MemF uses float type.
    /// </summary>
    public class MemF : MemX<float>
    {        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="_nx"></param>
        /// <param name="_ny"></param>
        public MemF(int _nx, int _ny)
            : base(_nx, _ny)
        {
        }

        /// <summary>
        /// Create as one-dimensional array.
        /// </summary>
        /// <param name="_nx"></param>
        public MemF(int _nx)
            : base(_nx)
        {
        }

        protected override int ElSize()
        {
            return 4;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public override int GetInt(int x, int y)
        {
            // Casting to int truncates toward zero; for example 2.7 gives 2 and -2.7 gives -2.
            return (int)this[x, y];
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public override double GetDouble(int x, int y)
        {
            return this[x, y];
        }

        protected override object Alloc(int n)
        {
            return new float[n];
        }
    } // EOC MemF;

    /// <summary>
    /// Class used to monitor allocation large buffers.
    /// 
    /// This is used just for debugging/memory tracing.
    /// It has no other purpose.
    /// </summary>
    public class MemInfo
    {
        /// <summary>
        /// The finalizer changes these counters on the finalizer thread without locking, so the
        /// values are approximate.
        /// </summary>
        internal static int NObj;
        internal static long TMem;

        internal class MemInfoItem
        {
            private int Size;

            internal MemInfoItem(int sz)
            {
                Size = sz;
                TMem += sz;
                ++NObj;
            }

            ~MemInfoItem()
            {
                TMem -= Size;
                --NObj;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public static string[] Summary()
        {
            // Passing true forces a full collection before measuring, which can run pending
            // finalizers and change NObj and TMem.
            long totalMem = System.GC.GetTotalMemory(true);
            string[] sumr = new string[2];
            sumr[0] = String.Format("Total Memory Allocated: {0:F3}MB", totalMem / Math.Pow(2, 20));
            sumr[1] = String.Format("Large Objects in Mem system: {0}, total size={1:F3}MB", NObj, TMem / Math.Pow(2, 20));
            return sumr;
        }
    } // EOC MemInfo;
}

/*
 * Abstract base for large native buffers of fixed-size elements kept outside the managed heap.
 * Init either takes one contiguous block with a -1 int on each side, or, for sizes above MAXSZ, a
 * table of pointers to fragments of at most 4 MB each. _GetPtr, GetByte and SetByte map an element
 * or byte index to an address through that table. They cache the last address, so ascending access
 * only adds a stride until the fragment ends. Derived classes supply the element size, typed
 * Set/GetValue and a constructor taking one int; Dispose, also run by the finalizer, releases the
 * blocks.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace melvania.lib.Streaming
{
  /// <summary>
  /// Summary description for Mem.
  /// </summary>
  public abstract class Mem
  {
    static double KB = 1024.0;
    static protected int POW2 = 22;
    /// <summary>
    /// 2 &lt;&lt; 21 is 4194304 bytes; fragments never exceed this.
    /// </summary>
    static protected int MAXSZ = 2 << (POW2-1); // 4 megabytes

    protected int m_FragSize;
    protected int m_ElInBlock;
    /// <summary>
    /// True when the fragment size equals MAXSZ, so a byte offset splits into fragment index n
    /// &gt;&gt; POW2 and offset n &amp; (MAXSZ-1) without division.
    /// </summary>
    bool m_bdiv; 
    bool m_seq = true;
    /// <summary>
    /// In contiguous mode this points at the data itself; in fragmented mode it points at the table
    /// of fragment pointers.
    /// </summary>
    protected unsafe void **m_mem;
    protected int m_sz;
    protected bool m_bok; // If m_mem is != 0, m_bok is true
    protected int m_szEl;
    protected int m_nx,m_ny;
    protected bool m_bPerm;
    /// <summary>
    /// i_stop, prev, next_n and prev_n cache the last element address for _GetPtr, and the
    /// b-suffixed fields do the same per byte for GetByte and SetByte; i_stop is the first index
    /// past the cached fragment.
    /// </summary>
    int i_stop;
    unsafe byte* prev;
    int i_stopb;
    unsafe byte* prevb;
    int next_n = -1, prev_n = -1,next_nb=-1,prev_nb=-1;

    /// <summary>
    /// CanBeSplited
    /// </summary>
    /// <returns></returns>
    protected abstract bool CanBeSplited();


    /// <summary>
    /// Set
    /// </summary>
    /// <param name="ob"></param>
    /// <param name="idx"></param>
    protected abstract void Set(object ob, int idx);

    /// <summary>
    /// GetValue
    /// </summary>
    /// <param name="i"></param>
    /// <param name="j"></param>
    /// <returns></returns>
    public abstract object GetValue(int i, int j);

    /// <summary>
    /// SetValue
    /// </summary>
    /// <param name="ob"></param>
    /// <param name="i"></param>
    /// <param name="j"></param>
    public abstract void SetValue(object ob, int i, int j);

    /// <summary>
    /// Tp
    /// </summary>
    public abstract Type Tp{get;}

    /// <summary>
    /// Length
    /// </summary>
    public abstract int  Length{get;}

    /// <summary>
    /// GetElementSize
    /// </summary>
    /// <returns></returns>
    protected abstract int GetElementSize();

    /// <summary>
    /// NX
    /// </summary>
    public int NX { get{ return m_nx;}}

    /// <summary>
    /// NY
    /// </summary>
    public int NY { get{ return m_ny;}}



    /// <summary>
    /// IsSequential
    /// </summary>
    public bool IsSequential{	set	{	m_seq = value;}}

    /// <summary>
    /// Pointer
    /// </summary>
    /// <param name="n"></param>
    /// <returns></returns>
    public unsafe void* _GetPtr(int n)
    {
      // A contiguous buffer needs no table: element n sits n*m_szEl bytes from the start.
      if(m_bPerm)
      {
        return (void *)((byte*)m_mem + n*m_szEl);
      }

      int idx;

      // In random access mode only a repeat of the same index reuses the cached pointer; otherwise
      // the fragment pointer is read from table slot idx and the in-fragment offset is added.
      if(!m_seq) {
        if(prev_n == n) return prev;
        prev_n = n;

        n = n*m_szEl;
        if(m_bdiv) {
          idx = n >> POW2;
          prev = *(byte**)((byte*)m_mem + idx*sizeof(void*)) + (n & (MAXSZ-1));
          return (void *)prev;
        }
    
        idx = n/m_FragSize;
        prev = *(byte**)((byte*)m_mem + idx*sizeof(void*)) + (n%m_FragSize);
        return (void *)prev;
      }


      // The next index inside the same fragment only steps the cached pointer by one element.
      if(next_n == n && n < i_stop) {
        prev = prev + m_szEl;
        prev_n = n;
        next_n++;
        return (void *)prev;
      } 

      // n<prev_n
      if(prev_n == n) return prev;
   
      // n>next_n
      prev_n = next_n = n;

      n = n*m_szEl;
      int bIdx;
      if(m_bdiv) idx = n >> POW2;
	    else
		    idx = n/m_FragSize;

		  // For example, with 4194304-byte fragments and 8-byte elements, n = 600000 gives byte
		  // 4800000, idx 1, bIdx 605696, and i_stop 1048576, which is the first element of the
		  // next fragment.
		  bIdx = n - m_FragSize*idx; // bIdx-byte index
      prev = *(byte**)((byte*)m_mem + idx*sizeof(void*)) + bIdx;
      next_n++;
      i_stop = ((idx+1)*m_FragSize/m_szEl);
      return (void *)prev;
      // We return only the start address of the element
     }

    /// <summary>
    /// Size
    /// </summary>
    public double Size {get{return m_sz/KB;}}

    /// <summary>
    /// GetByte
    /// </summary>
    /// <param name="n"></param>
    /// <returns></returns>
    public unsafe byte GetByte(int n)
    {
      if(m_bPerm)
      {
        return ((byte*)m_mem)[n];
      }

      // Always uses the ascending cache, whatever IsSequential says; m_mem + idx steps by pointer
      // size, so it reads the same table slot as _GetPtr.
      if(next_nb == n && n < i_stopb) {
        prevb++;
        prev_nb = n;
        next_nb++;
        return *prevb;
      } 
 
      // n<prev_n
      if(prev_nb == n) return *prevb;

      // n>next_n
      next_nb = prev_nb = n;

      int idx;
      if(m_bdiv) idx = n >> POW2;
	    else
		    idx = n/m_FragSize;

		  int bIdx = n - m_FragSize*idx; // bIdx-byte index
      prevb = *(byte**)(m_mem + idx) + bIdx;
      // i_stopb becomes the byte index where this fragment ends, n + m_FragSize - bIdx, and
      // next_nb becomes n+1.
      i_stopb = next_nb++ + m_FragSize - bIdx;
      return *prevb;
    }

    /// <summary>
    ///  SetByte
    /// </summary>
    /// <param name="val"></param>
    /// <param name="n"></param>
    public unsafe void SetByte(byte val, int n)
    {
      if(m_bPerm)
      {
        ((byte*)m_mem)[n]= val;
        return;
      }

      // Uses the same cache fields as GetByte, so interleaved reads and writes share one cached
      // position.
      if(next_nb == n && n < i_stopb) {
        prevb++;
        prev_nb = n;
        next_nb++;
        *prevb = val;
      } else if(prev_nb == n) 
      {
        *prevb = val;
      }

      // If n<prev_n or n>next_n
      next_nb = prev_nb = n;

      int idx;
      if(m_bdiv) idx = n >> POW2;
	    else
		    idx = n/m_FragSize;

		  int bIdx = n - m_FragSize*idx; // bIdx-byte index
      prevb = *(byte**)(m_mem + idx) + bIdx;
      i_stopb = next_nb++ + m_FragSize - bIdx;
      *prevb = val;
      return;
    }

    #region Static utility functions

    /// <summary>
    /// FromArray
    /// </summary>
    /// <param name="ar"></param>
    /// <returns></returns>
		public static Mem FromArray(ICollection ar, Type tp)
		{
			// tp must be a Mem subclass with a public constructor taking one int; it receives the
			// collection count, and each item is stored with Set at its enumeration position.
			int len = ar.Count;
			Mem pMem = (Mem)Activator.CreateInstance(tp, new object[]{len});

      int n = 0;
			foreach(object v in ar)
			{
        pMem.Set(v, n++);
			}

			return pMem;
    }

    #endregion


    /// <summary>
    /// GetDouble
    /// </summary>
    /// <param name="i"></param>
    /// <param name="j"></param>
    /// <returns></returns>
    public virtual double GetDouble(int i, int j)
    {
      // Default for element types with no numeric view; derived classes may override it.
      return 0.0;
    }

    /// <summary>
    /// Buffer
    /// </summary>
    /// <returns></returns>
    public unsafe void* _GetBuf(){ return (void*)m_mem;}

    protected Mem(int sz)
		{
			// Sizes up to MAXSZ get a contiguous block; larger ones are fragmented, with the
			// element size as the line size.
			Init(sz,(sz<=MAXSZ));
		}

    void Init(int sz, bool bPerm)
    {
      Init(sz, bPerm, GetElementSize());
    }

    /// <summary>
    /// linesize only affects the fragment size: each full fragment holds a whole number of linesize
    /// units.
    /// </summary>
    unsafe void Init(int sz, bool bPerm, int linesize)
    {
			log.WriteLine("Mem.Init({0},{1},{2}) started", sz, bPerm, linesize);

			m_sz = sz;
			m_szEl = GetElementSize();
			// Pazi, ovaj m_bPerm servira da izbegne visednivovski rad (indirekciju - pomocne one vrednosti)
			// za beskonacne memorije. Nema razloga za takvu indirekciju za konacne memorije, ali se mora proveriti m_bPerm!

			m_bPerm = (bPerm || !(sz > MAXSZ));
			m_bPerm = (bPerm || !(sz+4 > MAXSZ));

			if(m_bPerm) // Not fragmented
			{
				m_FragSize = sz;
				{
					// Eight extra bytes hold a -1 sentinel before and after the data; m_mem then
					// moves past the first one, and CHK and Dispose step back 4 bytes to find it.
					m_mem = (void**)Alloc(m_sz+8);
				}

				byte* p = (byte *)m_mem;
				*(int *)p = -1;
				*(int *)(p+m_sz+4) = -1;
				m_mem = (void**)(p+4);
			}
			else // Fragmented
			{
        // This is the largest multiple of linesize not above MAXSZ; for example, linesize 3 gives
        // 4194303. If linesize exceeds MAXSZ the quotient is 0, and one element per fragment is
        // used.
        m_FragSize = MAXSZ/linesize*linesize;
				if(m_FragSize == 0) m_FragSize = m_szEl;
				int  n      = sz/m_FragSize;
				bool bRes   = ((sz%m_FragSize) != 0);
				// A shorter extra block takes the remainder; for example, sz 10000000 with
				// 4194304-byte fragments gives 2 full blocks plus 1611392 bytes.
				int  nBlsks = n+(bRes?1:0);
				
				m_mem     = (void**)Alloc(sizeof(void*)*nBlsks);

				int  i;
				for(i=0;i<n;i++)
				{
					((int **)m_mem)[i] = (int *)Alloc(m_FragSize);
				}
      			
				if(bRes)
				{
					((int **)m_mem)[n] = (int *)Alloc(sz - m_FragSize*n);
				}

        // Stores the count of full-size fragments, not counting the remainder block.
        m_ElInBlock = n;
			}

      // For a contiguous buffer m_FragSize is sz, so this holds there only when sz is exactly
      // MAXSZ.
      m_bdiv = (MAXSZ == m_FragSize);

			m_bok = true; // it is a flag that it was initialized successfuly
			log.WriteLine("Mem.Init({0},{1},{2}) finished", sz, bPerm, linesize);
    }

    protected Mem(int sz, bool bPerm)
    {
      Init(sz,bPerm);
    }
    protected Mem(int sz, bool bPerm, int linesize)
    {
      Init(sz,bPerm, linesize);
    }

    /// <summary>
    /// Checks for overruns if Mem is not fragmented
    /// </summary>
    public unsafe void CHK()
    {      
      // Sentinels exist only in contiguous buffers.
      byte *p = (byte *)m_mem;
      p=p-4;
      if(*(int *)p != -1) throw new Exception("Mem before corrupted");
      if(*(int *)(p+m_sz+4) != -1) throw new Exception("Mem after corrupted");
    }
    /// <summary>
    /// Free memory
    /// </summary>
    public unsafe void Dispose()
    {
      // A null m_mem marks a buffer that was already released, so a second call, such as the
      // finalizer after an explicit Dispose, does nothing.
      if(m_mem == null) return;
			log.WriteLine("Dispose memory started");

			if(m_bPerm)
			{
        // The sentinels are checked first, so an overwritten guard throws before anything is
        // freed; the real allocation starts 4 bytes earlier.
        CHK();
        m_mem=(void**)((byte*)m_mem-4);
				Free(m_mem);
			}
			else
			{
				// Recomputes the full-fragment and remainder counts as Init did, freeing each
				// fragment before the pointer table.
				int n     = m_sz/m_FragSize;
				bool bRes = ((m_sz%m_FragSize) != 0);
 
				int i;
				for(i=0;i<n;i++)
				{
					Free((void*)(*((int **)m_mem+i)));
				}

				if(bRes)
				{
					Free((void*)(*((int **)m_mem+n)));
				}

				Free(m_mem);
			}

			m_mem = null;
			log.WriteLine("Dispose memory finished");
   	}

		~Mem()
		{
      Dispose();
		}


    /// <summary>
    /// Virtual function - For the moment do nothing
    /// </summary>
    public virtual void Unlock() {}

    /// <summary>
    /// TextWriter into which this class logs all its operations. 
    /// Initial value is TextWriter.Null.
    /// It can be set by a client to non null value to enable tracing of this class.
    /// </summary>
    public static TextWriter log = TextWriter.Null;


    public static void ShowTrace(StackTrace st)
		{
		}

    /// <summary>
    /// Heap handle passed to the allocation wrappers below.
    /// </summary>
    private static IntPtr ph = GetProcessHeap();
    [StructLayout(LayoutKind.Sequential)]
    public class MEMORYSTATUSEX
    {
      public int dwLength;
      public uint dwMemoryLoad;
      public ulong ullTotalPhys;
      public ulong ullAvailPhys;
      public ulong ullTotalPageFile;
      public ulong ullAvailPageFile;
      public ulong ullTotalVirtual;
      public ulong ullAvailVirtual;
      public ulong ullAvailExtendedVirtual;
      public MEMORYSTATUSEX()
      {
        // GlobalMemoryStatusEx requires dwLength to hold the structure size before the call.
        this.dwLength = Marshal.SizeOf(this);
      }
    };
    
    [DllImport("Kernel32.dll")]
    private static extern int GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX rBuffer);

		/// <summary>
		/// Forcing a collection and waiting for finalizers lets unreachable Mem objects release
		/// their native blocks before Alloc retries.
		/// </summary>
		public static void CleanAll()
		{
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
		}

		protected unsafe void *Alloc(int size)
		{
			// Allocation is zeroed; on failure it retries once after CleanAll, then throws
			// OutOfMemoryException naming both the request and the buffer size.
			void *pMem = HeapAlloc(ph, HEAP_ZERO_MEMORY, size);
			if(pMem == null)
			{
				CleanAll();
				pMem = HeapAlloc(ph, HEAP_ZERO_MEMORY, size);
				if(pMem == null)
				{
					string msg = string.Format("HeapAlloc of {0} bytes in Mem obj with size {1} byte failed", size, m_sz); 
					OutOfMemoryException ex = new OutOfMemoryException(msg);
					throw ex;
				}
			}
			
			return pMem;
		}

		/// <summary>
		/// Copies byte by byte between two Mem objects through GetByte/SetByte, whose ascending
		/// caches make consecutive indices cheap, and works across fragment boundaries.
		/// </summary>
		public static void CopyMem(Mem pDst, int dIdx, Mem pSrc, int sIdx, int count)
		{
      for(int i=0; i < count; i++)
      {
        pDst.SetByte(pSrc.GetByte(sIdx++), dIdx++);
      }
		}
    
		protected static unsafe void CopyMem(byte *pDst, byte *pSrc, int count)
		{
			byte* p1 = pSrc, p2 = pDst;

			// Copies four bytes at a time, then count & 3 single bytes; for example, count 11
			// gives two int moves and three byte moves.
			int count_w = count / 4;
			while(count_w != 0)
			{
				*(int *)p2 = *(int *)p1;
				p2+=4;
				p1+=4;
				count_w--;
			}
			count_w = count & 3;
			while(count_w != 0)
			{
				*p2++ = *p1++;
				count_w--;
			}
		}


		protected static unsafe void Copy(void* dst, void* src, int count)
		{
			byte* ps = (byte*)src;
			byte* pd = (byte*)dst;

			// Copies forward when the source lies after the destination and backward from the end
			// when it lies before, so overlapping ranges come out right; equal pointers copy
			// nothing.
			if(ps>pd)
				for(;count!=0;count--)
					*pd++ = *ps++;
			else if(ps<pd)
			{
				ps+=count;
				pd+=count;
				for(;count!=0;count--)
					*--pd = *--ps;
		    }
		}

		protected static unsafe void Free(void* block)
		{
			if(HeapFree(ph, 0, block) == false)
			{
				throw new  InvalidOperationException();
			}
		}

		protected static unsafe void* ReAlloc(void* block, int size)
		{
			void* pMem = HeapReAlloc(ph, HEAP_ZERO_MEMORY, block, size);
			if(pMem == null)
			{
				throw new OutOfMemoryException();
			}
			return pMem;
		}


		#region External functions

		private const int HEAP_ZERO_MEMORY = 0x08;
		
		/// <summary>
		/// The handle is ignored by the wrappers below, which use Marshal.AllocHGlobal, FreeHGlobal
		/// and ReAllocHGlobal.
		/// </summary>
		static IntPtr GetProcessHeap()
		{
			return System.IntPtr.Zero;
		}
		static unsafe void* HeapAlloc(IntPtr hHeap, int flags, int size)
		{
			byte* p;
			// An AllocHGlobal failure is turned into null so that Alloc can retry.
			try { p = (byte*)Marshal.AllocHGlobal(size).ToPointer(); }
			catch(OutOfMemoryException) { return null; }
			if((flags & HEAP_ZERO_MEMORY) != 0)
				for(int i = 0; i < size; i++) p[i] = 0;
			return p;
		}
		static unsafe bool HeapFree(IntPtr hHeap, int flags, void* block)
		{
			Marshal.FreeHGlobal((IntPtr)block);
			return true;
		}
		static unsafe void* HeapReAlloc(IntPtr hHeap, int flags, void* block, int size)
		{
			return Marshal.ReAllocHGlobal((IntPtr)block, (IntPtr)size).ToPointer();
		}

		#endregion

		public static MEMORYSTATUSEX MemStatus()
    {
      MEMORYSTATUSEX ms = new MEMORYSTATUSEX();
      int ret = GlobalMemoryStatusEx( ms );
      // A zero return means the call failed.
      if (ret == 0 )
      {
        throw(new System.ApplicationException("GlobalMemoryStatusEx failed"));
      }
      return ms;
    }

    /// <summary>
    /// status
    /// </summary>
    public static MEMORYSTATUSEX status = new MEMORYSTATUSEX();
  }
}

/*
 * Holds one process-wide unmanaged buffer allocated with Marshal.AllocHGlobal and keeps the
 * process working set sized to fit it. Init records the working-set bounds first. Open allocates
 * len bytes and raises both bounds by len plus ovr, and Close frees the buffer and restores the
 * recorded bounds. Require is the usual entry point: it grows the buffer by closing and reopening
 * it at the new size.
 */
using System;
using System.Runtime.InteropServices;

namespace melvania.lib.HWEnv
{
	
	/// <summary>
	/// Контроль доступа к памяти
	/// </summary>
	public static class Memory
	{
		/// <summary>
		/// An extra 5 MiB (5,242,880 bytes) is added to both working-set bounds on top of the
		/// buffer length.
		/// </summary>
		public const uint ovr= 5 * 1024 * 1024;
		public const uint PAGE_NOACCESS          = 0x01;     
		public const uint PAGE_READONLY          = 0x02;     
		public const uint PAGE_READWRITE         = 0x04;     
		public const uint PAGE_WRITECOPY         = 0x08;     
		public const uint PAGE_EXECUTE           = 0x10;     
		public const uint PAGE_EXECUTE_READ      = 0x20;     
		public const uint PAGE_EXECUTE_READWRITE = 0x40;     
		public const uint PAGE_EXECUTE_WRITECOPY = 0x80;     
		public const uint PAGE_GUARD            = 0x100;     
		public const uint PAGE_NOCACHE          = 0x200;     
		public const uint PAGE_WRITECOMBINE     = 0x400;     
		public const uint MEM_COMMIT           = 0x1000;     
		public const uint MEM_RESERVE          = 0x2000;     
		public const uint MEM_DECOMMIT         = 0x4000;     
		public const uint MEM_RELEASE          = 0x8000;     
		public const uint MEM_FREE            = 0x10000;     
		public const uint MEM_PRIVATE         = 0x20000;     
		public const uint MEM_MAPPED          = 0x40000;     
		public const uint MEM_RESET           = 0x80000;     
		public const uint MEM_TOP_DOWN       = 0x100000;     
		public const uint MEM_WRITE_WATCH    = 0x200000;     

		private static IntPtr m_adr=IntPtr.Zero;
		public static uint len=0;
		private static bool opened=false;
		public static uint wsmin=0;
		public static uint wsmax=0;
		public static bool wsok=false;


		public static IntPtr adr
		{
			set{m_adr=value;}
			get{return m_adr;}
		}
		
		public static int Len
		{
			get{return (int)len;}
		}

		public static IntPtr Mem
		{
			get{return adr;}
		}

		public static void Resize(int nb)
		{
			// Only records the size; the buffer is not touched until Open.
			if (nb < 0)
				throw new ArgumentOutOfRangeException("length", nb, "invalid memory buffer length");
			len=(uint)nb;
		}

		public static IntPtr Alloc(uint n)
		{
			return Marshal.AllocHGlobal((int)n);
		}

		public static void Free(IntPtr a)
		{
			Marshal.FreeHGlobal(a);
		}

		public static bool Opened
		{
			get{return opened;}
		}

		public static void Alloc()
		{
			adr=Alloc(len);
			opened=true;
		}

		public static void Free()
		{
			Free(adr);
			adr=IntPtr.Zero;
			opened=false;
		}

		private static void Lock(){}
		private static void IncWs()
		{
			// Example: a recorded min of 200,000 and len of 1,000,000 give a new min of 6,442,880.
			// Nothing changes unless Init found the bounds readable.
			if(wsok&&!SetWs(wsmin+len+ovr,wsmax+len+ovr)) HWEnv.WriteLine("Can't change working set \r");
		}
		private static void DecWs()
		{
			if(wsok) SetWs(wsmin, wsmax);
		}
		private static void Unlock(){}

		public static void Open()
		{
			Alloc();
			IncWs();
			Lock();
		}
		public static void Close()
		{
			if(opened)
			{
				Unlock();
				Free();
				DecWs();
			}
		}

		/// <summary>
		/// Returns true only when no buffer was open beforehand. It returns false both when the
		/// current buffer already holds _len bytes and when a smaller one was freed and replaced,
		/// so the old contents are not kept.
		/// </summary>
		public static bool Require(int _len)
		{
			bool chkexpd=true;
			// expansion required
			if(opened)
			{
				if(_len<=Len)return false;
				chkexpd=false;
				Close();
			}
			Resize(_len);
			Open();
			return chkexpd;
		}

		public static void Init()
		{
			NoteWs();

		}

		private static void NoteWs()
		{
			wsok=GetWs();
			ShowWs();
			if(!wsok) HWEnv.WriteLine("Can't get working set\r");
		}

		public static void Cleanup()
		{
			// Frees the buffer without touching opened or the working set, unlike Close.
			if(adr!=IntPtr.Zero)
			{
				Marshal.FreeHGlobal(adr);
				adr=IntPtr.Zero;
			}
		}

		private static bool GetWs()
		{
			//WS
			System.Diagnostics.Process p;
			p = System.Diagnostics.Process.GetCurrentProcess();
			wsmin=(uint)(int)p.MinWorkingSet;
			wsmax=(uint)(int)p.MaxWorkingSet;
			// A zero WorkingSet64 is taken as failure, and this result becomes wsok.
			return p.WorkingSet64!=0;
		}

		private static bool SetWs(uint mi,uint ma)
		{
			//WS
			System.Diagnostics.Process p;
			p = System.Diagnostics.Process.GetCurrentProcess();
            // A new minimum above the current maximum is set after the maximum, since the bounds
            // must keep min <= max at each assignment.
            if ((long)mi > p.MaxWorkingSet.ToInt64())
            {
                p.MaxWorkingSet = (IntPtr)ma;
                p.MinWorkingSet = (IntPtr)mi;
            }
            else
            {
                p.MinWorkingSet = (IntPtr)mi;
                p.MaxWorkingSet = (IntPtr)ma;
            }
			return System.Diagnostics.Process.GetCurrentProcess().WorkingSet64!=0;
		}

		public static string ShowWs()
		{
			//WS
			uint min=0, max=0;
			System.Diagnostics.Process p;
			p = System.Diagnostics.Process.GetCurrentProcess();
			min=(uint)(int)p.MinWorkingSet;
			max=(uint)(int)p.MaxWorkingSet;
			string s=String.Format("Working Set: min={0}, max={1}",min,max);
			HWEnv.WriteLine("{0}\r",s);
			return s;
		}
	}
}

using System.Threading;
using System;
using System.IO;

namespace melvania.sc.HWCore
{
	/// <summary>
	/// Shared holder for angle callbacks and length/done progress.
	/// </summary>
	public class AngleInformer
	{
		static protected AngleInformer inst;

		// Multithreaded communication class for the DataFeed rotation and length information
		// (spinning tape with takeups should have its own instance)
		public AngleCallback OnMirrorAngle;
		public AngleCallback OnPanAngle;
		public LengthDoneCallback OnDone;
		long xdone;              // Done/Length accessed with Interlocked. Don't access directly!
		long xlen;

		public long[] tstat = new long[100];
		public int tstati;       // Time stamp index

		public static AngleInformer Instance()
		{
			if (inst == null)
				inst = new AngleInformer();

			return inst;
		}

		public bool NeedMirror { get { return (OnMirrorAngle != null); } }
		public bool NeedPan { get { return (OnPanAngle != null); } }
		public long Length { get { return Interlocked.Read(ref xlen); } }
		public long Done { get { return Interlocked.Read(ref xdone); } }

		/// <summary>
		/// callback for DataFeed implementations to report the frame number and stage timestamp (in microseconds)
		/// </summary>
		/// <param name="ctr">the frame sequence number</param>
		/// <param name="time">the time when the event occurred (device dependant units)</param>
		/// <param name="fMirr">true for the mirror, false for the line scanner</param>
		/// <returns></returns>
		public bool AngleFound(int ctr, int time, bool fMirr)
		{
			if (fMirr)
			{
				if (OnMirrorAngle != null)
				{
					return OnMirrorAngle(ctr, time);
				}
			}
			else
			{
				if (OnPanAngle != null)
				{
					return OnPanAngle(ctr, time);
				}
			}
			// When no callback is registered for the requested kind, the call reports true.
			return true;
		}

		public void SetLength(ulong ulen)
		{
			// A value above long.MaxValue wraps to a negative number.
			long luLen = (long)ulen;

			Interlocked.Exchange(ref xlen, luLen);
		}

		public void SetDone(ulong udone)
		{
			long luDone = (long)udone;

			Interlocked.Exchange(ref xdone, luDone);
		}

		public void LengthDone(ulong udone)
		{
			long luDone = (long)udone;
			Interlocked.Exchange(ref xdone, luDone);
			if (OnDone != null)
				OnDone(luDone, xlen);
		}

		public void MarkTime()
		{
			// After 100 marks, further marks are silently dropped.
			if (tstati < tstat.Length)
				tstat[tstati++] = KernelTime.Counter();
		}

		public void PrintStatistics(TextWriter log)
		{
			log.WriteLine(String.Format("  Time marks ({0}):", tstati));
			for (int i = 0; i < tstati; i++)
			{
				log.WriteLine(String.Format("    [{0}]: {1}", i, tstat[i]));
			}
		}

		
	}

	public class KernelTime
	{

		[System.Runtime.InteropServices.DllImport("Kernel32.dll")]
		public static extern int QueryPerformanceCounter(ref long PerformanceCount);

		[System.Runtime.InteropServices.DllImport("Kernel32.dll")]
		public static extern int QueryPerformanceFrequency(ref long PerformanceCount);

		public static long Counter()
		{
			long counter = 0;
			// The Win32 call returns zero on failure.
			if (0 == QueryPerformanceCounter(ref counter))
				throw new ApplicationException("QueryPerformanceCounter error");
			return counter;
		}

		public static long Frequency()
		{
			long frequency = 0;
			if (0 == QueryPerformanceFrequency(ref frequency))
				throw new ApplicationException("QueryPerformanceFrequency error");
			return frequency;
		}
	}
}

/*
 * Wraps Overlapped.Pack and Overlapped.Free; Count rises by one per Alloc and falls by one per
 * Free.
 */
using System.Threading;

namespace melvania.sc.HWCore
{
	public unsafe class NativeOver
	{
		public static int Count = 0;

		private NativeOver()
		{
		}

		unsafe static public NativeOverlapped* Alloc(Overlapped ovb)
		{
			Count++;
			return ovb.Pack(null, null);
		}

		unsafe static public void Free(NativeOverlapped* ov)
		{
			Count--;
			Overlapped.Free(ov);
		}

	}
}

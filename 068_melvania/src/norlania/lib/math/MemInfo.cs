/*
 * Global tally of large Mem blocks: each MemInfoItem adds its size when built and subtracts it
 * when finalized, so totals fall only after a collection. Summary forces a collection and reports
 * megabytes.
 */
using System;

namespace norlania.lib.math {
	public class MemInfo {
		static internal int	NObj;
		static internal long	TMem;

		internal class MemInfoItem {
			int Size;
			internal MemInfoItem(int sz) {
				Size = sz;
				TMem += sz;
				NObj++;
			}
			~MemInfoItem() {
				TMem -= Size;
				NObj--;
			}
		}
		public static string[] Summary() {
			long tm = GC.GetTotalMemory(true);
			string s0 = string.Format("Total Memory Allocated: {0:F3}MB", tm / Math.Pow(2,20));
			string s1 = string.Format("Large Objects in Mem system: {0}, total size={1:F3}MB", NObj, TMem / Math.Pow(2,20));
			return new string[]{s0, s1};
		}
	}
}

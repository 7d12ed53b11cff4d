/*
 * Splits a count npt into whole blocks of LongLimitSIZE elements and the leftover remainder.
 */
namespace melvania.processing.mflib.work
{
	public class NetLimits
	{
		public const int LongLimitSIZE=0x4000000; // 64M

		public static int GetCount(int npt)
		{
			return npt/LongLimitSIZE;
		}

		public static int GetTail(int npt)
		{
			return npt % LongLimitSIZE;
		}
	}
}

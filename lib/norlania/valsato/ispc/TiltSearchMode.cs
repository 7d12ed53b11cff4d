/*
 * Tilt search choices; Off is -1, so the zero default is NeverSearch, not Off.
 */
namespace norlania.valsato.ispc
{

	public enum TiltSearchMode
	{
		Off = -1,
		NeverSearch = 0,
		SearchOnce = 1,
		SearchEveryScan = 2
	}
}

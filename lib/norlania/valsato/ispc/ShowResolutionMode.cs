/*
 * Three resolution display modes numbered 0 to 2, so a default value is PPI.
 */
namespace norlania.valsato.ispc
{

	public enum ShowResolutionMode
	{
		PPI = 0,
		PointPerDegree = 1,
		PointSep_mm = 2
	}
}

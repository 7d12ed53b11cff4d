/*
 * Declares producing a Bitmap from a minimum and maximum value and two colors.
 */
using System.Drawing;

namespace norlania.lib.math.scan
{
	public interface IImageConverter
	{
		Bitmap Get(int aMin, int aMax, Color cMin, Color cMax);
	}
}

/*
 * Declares converting an array of pixel rectangles into jagged arrays of angle values.
 */
using System.Drawing;

namespace norlania.lib.math.scan
{
	public interface IRegionConverter
	{
		double[][] ToAngle(Rectangle[] pixel);
	}
}

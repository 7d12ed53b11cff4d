/*
 * Lists the marker shapes that MarkerAA.Type can take.
 */
namespace norlania.lib.math.geom
{
	public enum MarkerType
	{
		  Rectangular,
		  Spherical,
		  Circular,
		  RectEdge
	}
}

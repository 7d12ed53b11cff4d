/*
 * Numeric marker kinds; value 2 is unassigned, so Rectangular is 3.
 */
namespace norlania.lib.math.geom
{
    public enum MarkerType
    {
        Nomarker = 0,
        Unknown,
        Rectangular = 3,
        Circular,
        Spherical,
    }
}

/*
 * Delegate that computes a VD3 point from fast and slow scan indices and a distance.
 */
namespace norlania.lib.math.geom
{
    public delegate VD3 FGetPoint( int aFast, int aSlow, double dist );

}

/*
 * Output of FindBestAX: quality, negated shift, and marker bounds as band offsets.
 */
using norlania.lib.math;
using norlania.lib.math.geom;


namespace melvania.processing.markers.align
{
  public class FindBestAXResult
  {
    public double Qual;
    public int dAX;
    public int RMarker1;
    public int RMarker2;
  }
}

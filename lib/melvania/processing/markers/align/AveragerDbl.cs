/*
 * Running sum and count of added values. Reading Average before any Add divides zero by zero and
 * gives NaN.
 */
using norlania.lib.math;
using norlania.lib.math.geom;


namespace melvania.processing.markers.align
{
  public class AveragerDbl
  {
    private double m_sum = 0;
    private int m_npts = 0;

    public void Add(double v) { m_sum += v; m_npts++; }

    public int NPts { get { return m_npts; } }

    public double Average { get { return m_sum / (double)m_npts; } }
  }
}

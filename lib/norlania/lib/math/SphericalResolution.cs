/*
 * Holds a resolution as angle units per sample point, convertible to points per degree and to
 * radians per point; multiplying by a factor scales the units per point.
 */
namespace norlania.lib.math
{
  public struct SphericalResolution
  {
      double m_res; //In units of homogenious angle

      public SphericalResolution( double v )
      {
          m_res = v;
      }

      public static SphericalResolution FromPPD( double _ppd )
      {
          return new SphericalResolution( SphericalAngle.DegreeInUnits / _ppd );
      }

      public double PPD
      {
          get { return SphericalAngle.DegreeInUnits / m_res; }
          // A PPD of 10 gives about 74565 units per point; the setter maps 0 to 0 instead of
          // dividing by it.
          set { m_res = ( value == 0 ? 0 : SphericalAngle.DegreeInUnits / value ); }
      }

      public double UnitsPerPoint
      {
          get { return m_res; }
          set { m_res = value; }
      }

      public double RadiansPerPoint
      {
          get { return m_res / SphericalAngle.Units2Radian; }
          set { m_res = value * SphericalAngle.Units2Radian; }
      }

      public static SphericalResolution operator *( SphericalResolution arg, double cf ) { return new SphericalResolution(arg.m_res*cf); }
  }
}

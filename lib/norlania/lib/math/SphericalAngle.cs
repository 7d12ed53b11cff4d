/*
 * Stores an angle as an int in units where 0x10000000 (2^28) is a full turn, and converts it to
 * and from degrees and radians. The double constructor rounds to the nearest unit. Sums and
 * differences are not reduced to one turn, so they can exceed it.
 */
using System;


namespace norlania.lib.math
{
  public struct SphericalAngle
  {
      int m_val; //In units of homogenious angle

      /// <summary>
      /// There are about 745654 units per degree, so FromDeg(90) stores 0x4000000.
      /// </summary>
      internal const double DegreeInUnits = 0x10000000 / 360.0;
      internal const double Units2Radian = 0x10000000 / ( 2 * Math.PI );

      public SphericalAngle( int v )
      {
          m_val = v;
      }

      public SphericalAngle( double v )
      {
          m_val = MyMath.IRound( v );
      }


      public static SphericalAngle FromDeg( double v )
      {
          return new SphericalAngle( v * DegreeInUnits );
      }

      public static SphericalAngle FromRadians( double v )
      {
          return new SphericalAngle(v*Units2Radian );
      }

      public double Deg
      {
          get { return m_val / DegreeInUnits; }
      }

      public int Units
      {
          get { return m_val; }
      }

      public double Radians
      {
          get { return m_val / Units2Radian; }
      }

      public static SphericalAngle operator +( SphericalAngle arg1, SphericalAngle arg2 ) { return new SphericalAngle() { m_val = arg1.m_val + arg2.m_val }; }
      public static SphericalAngle operator -( SphericalAngle arg1, SphericalAngle arg2 ) { return new SphericalAngle() { m_val = arg1.m_val - arg2.m_val }; }

      public static double DegToRadians( double p )
      {
          return p * Math.PI / 180;
      }

      public static double RadiansToDeg( double p )
      {
          return p * 180 / Math.PI;
      }

      public static int DegToUnits( double p )
      {
          return MyMath.IRound( p * DegreeInUnits );
      }

      public static double UnitsToDeg( int p )
      {
          return p / DegreeInUnits;
      }

      public static double UnitsToDouble01( int _ang )
      {
          // Masking the low 28 bits reduces the angle to one turn: -0x4000000 (-90 degrees)
          // becomes 0xC000000 and returns 0.75.
          return ( uint )( _ang & 0xFFFFFFF ) / ( double )0x10000000;
      }

  }
}

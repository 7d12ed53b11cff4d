/*
 * A rectangle in angle units, running from Left to Right horizontally and from Bottom to Top
 * vertically, whose vertical range lies wholly on one side of zero. Vertical ranges above 180
 * degrees are moved down by a full turn, and the array factories split ranges that cross zero or
 * 180 into one piece per side. Intersection, union, ordering and bounding use plain integer min
 * and max over the units. Being a struct, each copy changes independently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norlania.lib;

namespace norlania.lib.math
{
  public struct SphericalArea : IComparable<SphericalArea>
  {
      public SphericalAngle Left;
      public SphericalAngle Right;
      public SphericalAngle Bottom;
      public SphericalAngle Top;

      public SphericalArea( SphericalAngle left, SphericalAngle right, SphericalAngle bottom, SphericalAngle top )
      {
          // 0x10000 * 0x1000 is 2^28 units, one full turn, so a range such as 190 to 200 degrees
          // becomes -170 to -160.
          if ( top.Deg > 180 )
              { bottom = new SphericalAngle( bottom.Units - 0x10000*0x1000);
                top = new SphericalAngle( top.Units - 0x10000 * 0x1000); }
          // The constructor throws on empty or inverted ranges and on a vertical range spanning
          // zero; a Bottom or Top of exactly 0 is allowed.
          if ( left.Units >= right.Units ||
               bottom.Units >= top.Units ||
               ( bottom.Units < 0 && top.Units > 0 ) )
          	throw new Exception( string.Format( "Wrong area margins: L={0:F3} R={1:F3} B={2:F3} T={3:F3}",
               left.Deg, right.Deg, bottom.Deg, top.Deg ) );
          Left = left;
          Right = right;
          Bottom = bottom;
          Top = top;
      }
      
      public static SphericalArea FromDegs( double left, double right, double bottom, double top )
      {
          if ( top > 180 )
              { bottom-=360; top-=360; }
          
          return new SphericalArea( SphericalAngle.FromDeg( left ), SphericalAngle.FromDeg( right ),
             SphericalAngle.FromDeg( bottom ), SphericalAngle.FromDeg( top ) );
      }

      public static SphericalArea FromUnits( int left, int right, int bottom, int top )
      {
          return new SphericalArea( new SphericalAngle( left ), new SphericalAngle( right ),
             new SphericalAngle( bottom ), new SphericalAngle( top ) );
      }

      public static SphericalArea[] FromAnglesArray( SphericalAngle[] arr, bool split = true )
      {
          List<SphericalArea> lst = new List<SphericalArea>();
          // Angles are read in groups of four (Left, Right, Bottom, Top); a trailing group of
          // fewer than four is ignored.
          for ( int i = 0; i < arr.Length - 3; i += 4 )
          {
              // A Top beyond 180 degrees is moved down a full turn. If Bottom is below 180, the
              // range is split into Bottom..180 and -180..Top-360, so 170..200 becomes 170..180
              // and -180..-160.
              if ( arr[i + 3].Deg > 180 )
              {
                  if ( arr[i + 2].Deg >= 180 )
                  {
                      lst.Add( new SphericalArea( arr[i + 0], arr[i + 1], 
                          new SphericalAngle( arr[i + 2].Units - 0x10000 * 0x1000 ),
                          new SphericalAngle( arr[i + 3].Units - 0x10000 * 0x1000 ) ) );
                  }
                  else
                  {
                      lst.Add( new SphericalArea( arr[i + 0], arr[i + 1], 
                          arr[i + 2], SphericalAngle.FromDeg( 180 ) ) );
                      // With split false, only the first piece of a split range is kept.
                      if ( split )
                      lst.Add( new SphericalArea( arr[i + 0], arr[i + 1], SphericalAngle.FromDeg( -180 ), 
                          new SphericalAngle( arr[i + 3].Units - 0x10000 * 0x1000 ) ) );
                  }

                  continue;
              }
              // A range that crosses zero is split at 0 into a negative piece and a positive
              // piece.
              if ( arr[i + 2].Units >= 0 || arr[i + 3].Units <= 0 )
                  lst.Add( new SphericalArea( arr[i + 0], arr[i + 1], arr[i + 2], arr[i + 3] ) );
              else
              {
                  lst.Add( new SphericalArea( arr[i + 0], arr[i + 1], arr[i + 2], new SphericalAngle( 0 ) ) );
                  if( split )
                  lst.Add( new SphericalArea( arr[i + 0], arr[i + 1], new SphericalAngle( 0 ), arr[i + 3]  ) );
              }
          }
          return lst.ToArray();
      }

      public static SphericalArea[] FromDegArray( double[] ang )
      {
          return FromAnglesArray( Array.ConvertAll<double, SphericalAngle>( ang, SphericalAngle.FromDeg ) );
      }

      public static SphericalArea[] FromDegArray( double[][] ang )
      {
          // Only the first four entries of each inner array are used, and each inner array must
          // hold at least four.
          double[] arr = new double[ang.Length * 4];
          for ( int j = 0; j < ang.Length; j++ )
              for ( int i = 0; i < 4; i++ )
                  arr[4 * j + i] = ang[j][i];
          return SphericalArea.FromDegArray( arr );
      }

      public static double[] ToSingleArray( SphericalArea[] arg )
      {
          int sz = arg.Length;
          double[] res = new double[ sz * 4 ];
          for ( int i = 0; i < sz; i++ )
          {
              res[4 * i + 0] = arg[i].Left.Deg;
              res[4 * i + 1] = arg[i].Right.Deg;
              res[4 * i + 2] = arg[i].Bottom.Deg;
              res[4 * i + 3] = arg[i].Top.Deg;
          }
          return res;
      }

      /// <summary>
      /// This area is replaced by the overlap only when the overlap is non-empty; on false this
      /// area is unchanged.
      /// </summary>
      public bool IntersectWith( SphericalArea arg )
      {
          int nleft = System.Math.Max( this.Left.Units, arg.Left.Units );
          int nright = System.Math.Min( this.Right.Units, arg.Right.Units );
          int nbottom = System.Math.Max( this.Bottom.Units, arg.Bottom.Units );
          int ntop = System.Math.Min( this.Top.Units, arg.Top.Units );
          if ( ( nleft >= nright ) || ( nbottom >= ntop ) )
              return false;
          setAngles( nleft, nright, nbottom, ntop );
          return true;
      }

      /// <summary>
      /// The result is the bounding rectangle of both areas, which can cover space that neither
      /// area covers.
      /// </summary>
      public void UniteWith( SphericalArea arg )
      {
          int nleft = System.Math.Min( this.Left.Units, arg.Left.Units );
          int nright = System.Math.Max( this.Right.Units, arg.Right.Units );
          int nbottom = System.Math.Min( this.Bottom.Units, arg.Bottom.Units );
          int ntop = System.Math.Max( this.Top.Units, arg.Top.Units );
          setAngles( nleft, nright, nbottom, ntop );
      }
      public void DecodeVertical( out bool side, out int bottom, out int top )
      {
          // A negative-side area is mirrored to positive values with side false: -170..-160
          // degrees decodes as 160..170.
          if ( Bottom.Units < 0 )
          {
              side = false;
              bottom = -Top.Units;
              top = -Bottom.Units;
          }
          else
          {
              side = true;
              bottom = Bottom.Units;
              top = Top.Units;
          }
      }

      /// <summary>
      /// FindIntersection reads this static flag, shared by all callers; when it is set, only
      /// horizontal overlap is tested.
      /// </summary>
      public static bool IntersectOnlyHor = false;

      public bool Side
      {
          // An area with Top exactly 0 counts as being on the negative side.
          get { return this.Top.Units > 0; }
      }

      public double Area
      {
          get
          {
              // The product is computed in double so that the two unit spans cannot overflow int.
              double dx = (double)Right.Units - Left.Units;
              double dy = (double)Top.Units - Bottom.Units;
              return dx * dy;
          }
      }

      public bool Empty
      {
          get
          {
              // Only the horizontal span is checked; a default area, with all units 0, counts as
              // empty.
              if ( Left.Units == Right.Units )
                  return true;
              else
                  return false;
          }
      }


      /// <summary>
      /// Returns {vmin, vmax, hmin, hmax, v2min, v2max}. v holds the horizontal extent of
      /// positive-side areas and h that of negative-side areas. v2 holds the vertical extent of all
      /// areas after negative ones are mirrored as in DecodeVertical. A group with no areas reports
      /// 0, 0.
      /// </summary>
      public static int[] BoundBox( SphericalArea[] areas )
      {
          int vmin = int.MaxValue;
          int vmax = int.MinValue;
          int hmin = int.MaxValue;
          int hmax = int.MinValue;

          int v2min = int.MaxValue;
          int v2max = int.MinValue;
          foreach ( SphericalArea ar in areas )
          {
              if (ar.Side) 
              {
              vmin = System.Math.Min( vmin, ar.Left.Units );
              vmax = System.Math.Max( vmax, ar.Right.Units );

              v2min = System.Math.Min( v2min, ar.Bottom.Units );
              v2max = System.Math.Max( v2max, ar.Top.Units );
              }
              else
              {
              hmin = System.Math.Min( hmin, ar.Left.Units );
              hmax = System.Math.Max( hmax, ar.Right.Units );

              v2min = System.Math.Min( v2min, -ar.Top.Units );
              v2max = System.Math.Max( v2max, -ar.Bottom.Units );

              }
          }
          if ( vmin > vmax )
              vmin = vmax = 0;
          if ( hmin > hmax )
              hmin = hmax = 0;
          if ( v2min > v2max )
              v2min = v2max = 0;
          return new int[] { vmin, vmax, hmin, hmax, v2min, v2max };
      }

      public int CompareTo( SphericalArea arg )
      {
          // Areas are ordered by Left, then by Bottom; Right and Top take no part, so different
          // areas can compare equal.
          if ( this.Left.Units < arg.Left.Units )
              return -1;
          if ( this.Left.Units > arg.Left.Units )
              return 1;
          return this.Bottom.Units.CompareTo( arg.Bottom.Units );
      }

      public static SphericalArea[] FindIntersection( SphericalArea[] ang1, SphericalArea[] ang2 )
      {
          List<SphericalArea> ints = new List<SphericalArea>();
          for ( int i = 0; i < ang1.Length; i++ )
          {
              for ( int j = 0; j < ang2.Length; j++ )
              {
                  // ar is a copy, so IntersectWith trims it without changing ang1; each
                  // overlapping pair adds one result.
                  SphericalArea ar = ang1[i];
                  if ( SphericalArea.IntersectOnlyHor )
                  { ar.Bottom = ang2[j].Bottom; ar.Top = ang2[j].Top; }
                  if ( ar.IntersectWith( ang2[j] ) )
                      ints.Add( ar );
              }
          }
          return ints.ToArray();
      }
     
      public int[] Units
      {
          get { return new int[] { Left.Units, Right.Units, Bottom.Units, Top.Units }; }
      }

      private void setAngles( int left, int right, int bottom, int top )
      {
          Left = new SphericalAngle( left );
          Right = new SphericalAngle( right );
          Bottom = new SphericalAngle( bottom );
          Top = new SphericalAngle( top );
      }
  }
}

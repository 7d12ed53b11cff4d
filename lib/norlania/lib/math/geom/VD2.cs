/*
 * A mutable two-component double vector with exact value equality, componentwise bounds helpers
 * and arithmetic that changes the vector in place. MinValue and MaxValue serve as opposite
 * extremes for seeding a bounding box.
 */
using  System;

namespace norlania.lib.math.geom
{
   public struct VD2  {
      public double X; public double Y;
      public VD2 (double  x, double y) { X = x; Y = y; }
      public static readonly VD2 MinValue = new VD2 (double.MinValue, double.MinValue);
      public static readonly VD2 MaxValue = new VD2 (double.MaxValue, double.MaxValue);
      public static readonly VD2 Zero = new VD2 (0, 0);
      public bool Equals (VD2  xyz) {
         // Comparison is exact with no tolerance, so a vector holding NaN is not equal even to
         // itself.
         if (X==xyz.X && Y==xyz.Y) return true;
         return false;
      }
      public override bool Equals (object  x) {
         if (x is VD2 ) return Equals ((VD2 )x);
         return false;
      }
      /// <summary>
      /// Equal vectors hash alike; mirrored vectors such as (1,2) and (2,1) share a hash.
      /// </summary>
      public override int  GetHashCode () { return X.GetHashCode() ^ Y.GetHashCode(); }
      public override String  ToString () { return String.Format ("VD2({0}, {1})", X, Y); }
      /// <summary>
      /// Works per component, so MaxXY of (1,5) and (3,2) is (3,5), which matches neither input.
      /// </summary>
      public static VD2 MaxXY (ref VD2 a, ref VD2 b) { return new VD2 (Math.Max (a.X, b.X), Math.Max (a.Y, b.Y)); }
      public static VD2 MinXY (ref VD2 a, ref VD2 b) { return new VD2 (Math.Min (a.X, b.X), Math.Min (a.Y, b.Y)); }
      /// <summary>
      /// Separate ifs let one point update both min and max, so a box started as minV=MaxValue,
      /// maxV=MinValue is fixed by its first point.
      /// </summary>
      public static void UpdateMinMax (ref VD2 val, ref VD2 minV, ref VD2 maxV) {
        double vx=val.X, vy=val.Y;
        if(vx<minV.X) minV.X=vx;
        if(vx>maxV.X) maxV.X=vx;
        if(vy<minV.Y) minV.Y=vy;
        if(vy>maxV.Y) maxV.Y=vy;
      }
      /// <summary>
      /// These methods change this vector; called on a readonly field such as Zero, they change
      /// only a copy.
      /// </summary>
      public void NAdd (ref VD2 v2) { X += v2.X; Y += v2.Y; }
      public void NDiv (double d) { 
        // A zero divisor leaves the vector unchanged.
        if (d==0) return; 
        X /= d; Y /= d; 
      }
      public void NMul (double d) { X *= d; Y *= d; }
   }
}

/*
 * Three-component double vector used for geometry, with arithmetic, dot and cross products,
 * distances, an angle, lexicographic ordering, box tests, bounding-box accumulation and spherical
 * conversion. It converts implicitly to and from VPoint by passing X, Y and Z across. Normalize
 * goes through the division operator, which returns the zero vector for a zero divisor, so
 * normalizing a zero vector yields zero rather than NaNs. MinValue and MaxValue are starting
 * values for SetMax and SetMin when a box is built up point by point.
 */
using  System;

namespace norlania.lib.math.geom
{
   public struct VD3  {
      public double X; public double Y; public double Z;
      public VD3 (double  x, double y, double z) { X = x; Y = y; Z = z; }
      public static implicit operator VD3 (VPoint x) { return new VD3 (x.X, x.Y, x.Z); }
      public static implicit operator VPoint (VD3 x) { return new VPoint (x.X, x.Y, x.Z); }
      public static readonly VD3 MinValue = new VD3 (double.MinValue, double.MinValue, double.MinValue);
      public static readonly VD3 MaxValue = new VD3 (double.MaxValue, double.MaxValue, double.MaxValue);
      public static readonly VD3 Zero = new VD3 (0, 0, 0);
      public static readonly VD3 OrthX = new VD3 (1, 0, 0);
      public static readonly VD3 OrthY = new VD3 (0, 1, 0);
      public static readonly VD3 OrthZ = new VD3 (0, 0, 1);
      public bool Equals (VD3  xyz) {
         if (X==xyz.X && Y==xyz.Y && Z==xyz.Z) return true;
         return false;
      }
      public static bool operator == (VD3  qa, VD3  qb) {
         if (qa.X==qb.X) if (qa.Y==qb.Y) if (qa.Z==qb.Z) return true;
         return false;
      }
      public static  bool operator != (VD3  qa, VD3  qb) {
         if (qa.X==qb.X) if (qa.Y==qb.Y) if (qa.Z==qb.Z) return false;
         return true;
      }
      public override bool Equals (object  x) {
         if (x is VD3 ) return Equals ((VD3 )x);
         return false;
      }
      public override int  GetHashCode () { return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode(); }
      public override String  ToString () { return String.Format ("VD3({0} {1} {2})", X, Y, Z); }
      public bool IsZero () { if (X==0 && Y==0) return (Z==0); return false; }
      public static VD3 operator + (VD3  va, VD3  vb) {
         /// prob has internal copy np since a=value type
         var a = va; a.X += vb.X; a.Y += vb.Y; a.Z += vb.Z; return a; 
      }
      public static VD3 operator - (VD3  va, VD3  vb) { 
        return new VD3 (va.X-vb.X, va.Y-vb.Y, va.Z-vb.Z); 
      }
      /// <summary>
      /// Returns a copy; a zero-length vector comes back as zero because of the division rule.
      /// </summary>
      public VD3 Normalize () { return this / Length (); }
      /// <summary>
      /// Scales in place; a length of zero or NaN fails the test and leaves the vector unchanged.
      /// </summary>
      public void  Normalized() { 
        double len = Length();
        if (!(len > 0)) return;
        X /= len; Y /= len; Z /= len; 
      }
      public double Dist2 (VD3  fp) { 
        double dx = X-fp.X, dy=Y-fp.Y, dz=Z-fp.Z; 
        return dx*dx+dy*dy+dz*dz; 
      }
   #region /// operators
      public static VD3 operator * (VD3  va, double b) { 
        return new VD3 (va.X*b, va.Y*b, va.Z*b); 
      }
      public static VD3 operator / (VD3  va, double b) { 
        // A zero divisor gives (0,0,0) instead of infinities.
        if (b==0) return new VD3(); return new VD3 (va.X/b, va.Y/b, va.Z/b); 
      }
      /// <summary>
      /// Dot product.
      /// </summary>
      public double CMul (VD3  va) { return X*va.X + Y*va.Y + Z*va.Z; }
      public double Length2 () { return X*X + Y*Y + Z*Z; }
      public double Length () { return Math.Sqrt (X*X + Y*Y + Z*Z); }
      public double Dist (VD3  fp) { return Math.Sqrt (Dist2(fp)); }
      /// <summary>
      /// lp becomes dot/|this|², so a2 - this*lp removes from a2 its component along this; a
      /// zero-length this returns 0.
      /// </summary>
      public double Angle (VD3  a2) {
        double vl, lp = CMul (a2);
        vl = Length2();
        if (vl == 0) return 0;
        lp /= vl;
        double ang = MyMath.pyth (a2.X - X*lp, a2.Y - Y*lp, a2.Z - Z*lp);
        // A zero remainder means the vectors are parallel, giving pi if they point opposite ways,
        // else 0.
        if (ang == 0) return  (lp < 0) ? Math.PI : 0;
        return Math.Atan2 (ang, lp * Math.Sqrt (vl));
      }
      /// <summary>
      /// Lexicographic order on X, then Y, then Z, returning -1, 0 or 1 for sorting.
      /// </summary>
      public static int Compare (VD3  a, VD3  b) {
        if (a.X < b.X) return -1; if (a.X > b.X) return 1;
        if (a.Y < b.Y) return -1; if (a.Y > b.Y) return 1;
        if (a.Z < b.Z) return -1; if (a.Z > b.Z) return 1;
        return 0;
      }
      /// <summary>
      /// Bounds are inclusive on both ends.
      /// </summary>
      public bool InVBox (ref VD3  bmin, ref VD3  bmax) {
        if (X >= bmin.X &&  X <= bmax.X) if (Y >= bmin.Y && Y <= bmax.Y)
         if (Z >= bmin.Z && Z <= bmax.Z) return true;
        return false;
      }
    #endregion
      /// <summary>
      /// Componentwise minimum; starting from MaxValue, the first point is taken whole.
      /// </summary>
      public void SetMin (ref VD3  pt) {
        if (pt.X < X) X = pt.X; if (pt.Y < Y) Y = pt.Y;
        if (pt.Z < Z) Z = pt.Z; return;
      }
      public void SetMax (ref VD3  pt) {
        if (pt.X > X) X = pt.X; if (pt.Y > Y) Y = pt.Y;
        if (pt.Z > Z) Z = pt.Z; return;
      }
      /// <summary>
      /// The result packs phi into X, theta into Y and r into Z.
      /// </summary>
      public VD3 ToSpherical () { double r,theta,phi;  //in [phi in [-pi,pi[, theta in [-pi/2,pi/2]] 
        MyMath.ToSphere (X, Y, Z, out r, out phi, out theta);
        return new VD3(phi, theta, r) ; 
      }
      /// <summary>
      /// Inverse of ToSpherical's packing, e.g. (phi=0, theta=0, r=2) gives (0,2,0), so phi is
      /// measured from the Y axis toward X.
      /// </summary>
      public VD3 FromSpherical () {double t=Z * Math.Cos (Y); // t=r * cos (theta)
        return new VD3 (t*Math.Sin (X), t*Math.Cos (X), Z * Math.Sin (Y));
      }
      /// <summary>
      /// Cross product, e.g. OrthX with OrthY gives OrthZ.
      /// </summary>
      public VD3 VecMul (VD3  rh) {
        return new VD3 (Y*rh.Z - Z*rh.Y, Z*rh.X - X*rh.Z, X*rh.Y - Y*rh.X);
      }
      /// <summary>
      /// Both candidates have zero dot product with this; the second is used when X²+Y² ≤ Z²/64,
      /// where (Y,-X,0) would be near zero.
      /// </summary>
      public VD3 Ort () { VD3  v2;
        if (X*X+Y*Y > Z*Z/64) v2 = new VD3 (Y, -X, 0);
        else v2 = new VD3 (Z, 0, -X);
        return v2.Normalize();
      }
   }
}

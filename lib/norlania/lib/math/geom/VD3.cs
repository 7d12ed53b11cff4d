/*
 * Double-precision 3D vector value type with arithmetic, exact comparisons, bounding-box helpers
 * and spherical conversion. Most methods return new values, but Normalized, SetMin and SetMax
 * change the instance they are called on.
 */
using System;
using System.Runtime.InteropServices;

namespace norlania.lib.math.geom {
	/// <summary>
	/// Sequential layout keeps X, Y and Z contiguous and in that order.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential)]
	public struct VD3 {
		public static readonly VD3 MinValue  = new VD3(Double.MinValue, Double.MinValue, Double.MinValue);
		public static readonly VD3 MaxValue  = new VD3(Double.MaxValue, Double.MaxValue, Double.MaxValue);
		public static readonly VD3 Zero      = new VD3(0, 0, 0);
		public static readonly VD3 OrthX     = new VD3(1, 0, 0);
		public static readonly VD3 OrthY     = new VD3(0, 1, 0);
		public static readonly VD3 OrthZ     = new VD3(0, 0, 1);
		public double X, Y, Z;
		
		public VD3(double x, double y, double z) {
			X = x;
			Y = y;
			Z = z;
		}

		public static implicit operator VD3(VPoint x) {
			return new VD3(x.X, x.Y, x.Z);
		}

		public static implicit operator VPoint(VD3 x) {
			return new VPoint(x.X, x.Y, x.Z);
		}

		/// <summary>
		/// Compares components exactly, so a vector with a NaN component is unequal to itself.
		/// </summary>
		public bool Equals(VD3 xyz) {
			return X == xyz.X && Y == xyz.Y && Z == xyz.Z;
		}

		public static bool operator == (VD3 qa, VD3 qb) {
			return qa.X == qb.X && qa.Y == qb.Y && qa.Z == qb.Z;
		}

		public static bool operator != (VD3 qa, VD3 qb) {
			return qa.X != qb.X || qa.Y != qb.Y || qa.Z != qb.Z;
		}

		public override bool Equals(Object x) {
			return x is VD3 && Equals((VD3)x);
		}

		/// <summary>
		/// Because the hash is an XOR, vectors whose equal components are merely permuted get the
		/// same hash.
		/// </summary>
		public override int GetHashCode() {
			return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
		}
		
		public override string ToString() {
			return string.Format("VD3({0} {1} {2})", X, Y, Z);
		}

		public bool IsZero() {
			return (X == 0 && Y == 0 && Z == 0);
		}

		/// <summary>
		/// va is a copy, so changing it leaves the caller's operand untouched.
		/// </summary>
		public static VD3 operator + (VD3 va, VD3 vb) {
			va.X += vb.X;
			va.Y += vb.Y;
			va.Z += vb.Z;
			return va;
		}

		public static VD3 operator - (VD3 va, VD3 vb) {
			return new VD3(va.X - vb.X, va.Y - vb.Y, va.Z - vb.Z);
		}

		/// <summary>
		/// A zero vector comes back as Zero through the guard in the division operator.
		/// </summary>
		public VD3 Normalize() {
			return this / Length();
		}

		/// <summary>
		/// Normalizes in place; a zero vector stays unchanged.
		/// </summary>
		public void Normalized() {
			double r = Length();
			if (r > 0) {
				X /= r;
				Y /= r;
				Z /= r;
			}
		}

		public double Dist2(VD3 fp) {
			double dx = X - fp.X, dy = Y - fp.Y, dz = Z - fp.Z;
			return dx * dx + dy * dy + dz * dz;
		}
		
		public static VD3 operator * (VD3 va, double b) {
			return new VD3(va.X * b, va.Y * b, va.Z * b);
		}
		
		/// <summary>
		/// Division by zero returns Zero instead of infinities or NaN.
		/// </summary>
		public static VD3 operator / (VD3 va, double b) {
			if (b == 0) {
				return Zero;
			}
			return new VD3(va.X / b, va.Y / b, va.Z / b);
		}
		
		public double CMul(VD3 va) { // Convolute
			return X*va.X + Y*va.Y + Z*va.Z;
		}
		
		public double Length2() {
			return X * X + Y * Y + Z * Z;
		}

		public double Length() {
			return Math.Sqrt(X * X + Y * Y + Z * Z);
		}

		public double Dist(VD3 fp) {
			return Math.Sqrt(Dist2(fp));
		}

		/// <summary>
		/// Removes the part of a2 that lies along this vector. The angle is atan2 of the remaining
		/// perpendicular length against the signed part along this vector, so it lies in [0, pi]. A
		/// zero-length vector gives 0, and a parallel a2 gives 0 or pi depending on its sign.
		/// </summary>
		public double Angle(VD3 a2) { // angle is radians for projection to THIS vector
			double cmul = CMul(a2), l2 = Length2();
			if (l2 == 0) {
				return 0;
			}
			double k = cmul / l2;
			double dist = MyMath.pyth(a2.X - X * k, a2.Y - Y * k, a2.Z - Z * k);
			if (dist == 0) {
				return (cmul < 0) ? Math.PI : 0;
			}
			return Math.Atan2(dist, cmul / Math.Sqrt(l2));
		}

		/// <summary>
		/// Orders by X, then Y, then Z; a NaN component makes that component compare as equal.
		/// </summary>
		public static int Compare(VD3 a, VD3 b) {
			if (a.X < b.X) {
				return -1;
			}
			if (a.X > b.X) {
				return 1;
			}
			if (a.Y < b.Y) {
				return -1;
			}
			if (a.Y > b.Y) {
				return 1;
			}
			if (a.Z < b.Z) {
				return -1;
			}
			if (a.Z > b.Z) {
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// The box is inclusive on all faces.
		/// </summary>
		public bool InVBox(ref VD3 bmin, ref VD3 bmax) {
			return (X >= bmin.X && X <= bmax.X && Y >= bmin.Y && Y <= bmax.Y && Z >= bmin.Z && Z <= bmax.Z);
		}

		public void SetMin(ref VD3 pt) {
			if (pt.X < X) {
				X = pt.X;
			}
			if (pt.Y < Y) {
				Y = pt.Y;
			}
			if (pt.Z < Z) {
				Z = pt.Z;
			}
		}

		public void SetMax(ref VD3 pt) {
			if (pt.X > X) {
				X = pt.X;
			}
			if (pt.Y > Y) {
				Y = pt.Y;
			}
			if (pt.Z > Z) {
				Z = pt.Z;
			}
		}

		/// <summary>
		/// Stores theta in X, phi in Y and rho in Z.
		/// </summary>
		public VD3 ToSpherical() {
			double rho, theta, phi;
			MyMath.ToSphere(X, Y, Z, out rho, out theta, out phi);
			return new VD3(theta, phi, rho);
		}

		/// <summary>
		/// Reads X as azimuth, Y as elevation and Z as radius: (0, 0, 1) gives (0, 1, 0).
		/// </summary>
		public VD3 FromSpherical() {
			double r = Z * Math.Cos(Y);
			return new VD3(r * Math.Sin(X), r * Math.Cos(X), Z * Math.Sin(Y));
		}

		/// <summary>
		/// Cross product of this vector and rh.
		/// </summary>
		public VD3 VecMul(VD3 rh) {
			return new VD3(Y * rh.Z - Z * rh.Y, Z * rh.X - X * rh.Z, X * rh.Y - Y * rh.X);
		}
		
		/// <summary>
		/// Returns a unit vector perpendicular to this one. It uses (Y, -X, 0) unless the XY part
		/// is smaller than an eighth of |Z|; then it uses (Z, 0, -X), which is not near zero. Both
		/// choices have a zero dot product with this vector, and a zero vector yields Zero.
		/// </summary>
		public VD3 Ort() {
			VD3 res;
			if (X * X + Y * Y > Z * Z / 64) {
				res = new VD3(Y, -X, 0);
			} else {
				res = new VD3(Z, 0, -X);
			}
			return res.Normalize();
		}
	} // VD3
} // namespace norlania.lib.math.geom

using System;
using Microsoft.DirectX;
using norlania.lib.math.geom;

namespace melvania.dx.DxControl
{
	/// <summary>
	/// Conversions between the scene's Direct3D vectors and matrices and the project's VD3 and Matr
	/// (both row-vector, translation in the fourth row), and small vector helpers.
	/// </summary>
	public static class DXUtils
	{
		public static Matr Matrix2CTrans(Matrix m)
		{
			return new Matr(new double[,] {
				{ m.M11, m.M12, m.M13, m.M14 }, { m.M21, m.M22, m.M23, m.M24 },
				{ m.M31, m.M32, m.M33, m.M34 }, { m.M41, m.M42, m.M43, m.M44 } });
		}

		public static Matrix CTrans2Matrix(Matr t)
		{
			double[,] a = t.ToDouble();
			Matrix m;
			m.M11 = (float)a[0, 0]; m.M12 = (float)a[0, 1]; m.M13 = (float)a[0, 2]; m.M14 = (float)a[0, 3];
			m.M21 = (float)a[1, 0]; m.M22 = (float)a[1, 1]; m.M23 = (float)a[1, 2]; m.M24 = (float)a[1, 3];
			m.M31 = (float)a[2, 0]; m.M32 = (float)a[2, 1]; m.M33 = (float)a[2, 2]; m.M34 = (float)a[2, 3];
			m.M41 = (float)a[3, 0]; m.M42 = (float)a[3, 1]; m.M43 = (float)a[3, 2]; m.M44 = (float)a[3, 3];
			return m;
		}

		public static VD3 ApplyMatrix(VD3 p, ref Matrix m)
		{
			return D3DVECTOR2RPoint(Vector3.TransformCoordinate(RPoint2D3DVECTOR(p), m));
		}

		public static VD3 D3DVECTOR2RPoint(Vector3 v) { return new VD3(v.X, v.Y, v.Z); }
		public static Vector3 RPoint2D3DVECTOR(VD3 p) { return new Vector3((float)p.X, (float)p.Y, (float)p.Z); }

		public static Vector3 Minus(Vector3 a, Vector3 b) { return a - b; }
		public static void MulE(ref Vector3 v, float k) { v = v * k; }
		public static void PlusE(ref Vector3 a, ref Vector3 b) { a = a + b; }
		public static float Dist(Vector3 a, Vector3 b) { return (a - b).Length(); }

		public static float Perimeter(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2)
		{
			return (v1 - v0).Length() + (v2 - v1).Length() + (v0 - v2).Length();
		}

		/// <summary>
		/// Where the ray orig + t dir meets triangle v0 v1 v2: t in dist, the hit as v0 + u (v1 - v0)
		/// + v (v2 - v0). False when the ray misses it or runs parallel to it.
		/// </summary>
		public static bool IntersectTriangle(ref Vector3 orig, ref Vector3 dir, ref Vector3 v0, ref Vector3 v1, ref Vector3 v2,
			ref float dist, ref float u, ref float v)
		{
			Vector3 e1 = v1 - v0, e2 = v2 - v0;
			Vector3 p = Vector3.Cross(dir, e2);
			float det = Vector3.Dot(e1, p);
			if (Math.Abs(det) < 1e-12f)
				return false;
			Vector3 t = orig - v0;
			u = Vector3.Dot(t, p) / det;
			if (u < 0 || u > 1)
				return false;
			Vector3 q = Vector3.Cross(t, e1);
			v = Vector3.Dot(dir, q) / det;
			if (v < 0 || u + v > 1)
				return false;
			dist = Vector3.Dot(e2, q) / det;
			return true;
		}
	}
}

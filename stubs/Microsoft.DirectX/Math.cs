// Stand-in for the math types of Managed DirectX 1.1 (Microsoft.DirectX.dll), which cannot be had.
// Only the members the project calls. They compute for real with Direct3D's conventions: row
// vectors (v' = v * M), left-handed coordinates, translation in M41..M43, A * B applies A first.
using System;

namespace Microsoft.DirectX
{
    [Serializable]
    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }
    }

    [Serializable]
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Empty { get { return new Vector3(); } }

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
        public static float Length(Vector3 v) { return v.Length(); }

        public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>The unit vector along v; the zero vector stays zero.</summary>
        public static Vector3 Normalize(Vector3 v)
        {
            float l = v.Length();
            return l == 0 ? new Vector3() : new Vector3(v.X / l, v.Y / l, v.Z / l);
        }

        public static Vector3 Scale(Vector3 v, float s) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }

        /// <summary>[x y z 1] * m, divided by the resulting w.</summary>
        public static Vector3 TransformCoordinate(Vector3 v, Matrix m)
        {
            float x = v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41;
            float y = v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42;
            float z = v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43;
            float w = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
            return new Vector3(x / w, y / w, z / w);
        }

        public void TransformCoordinate(Matrix m) { this = TransformCoordinate(this, m); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }
        public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object o) { return o is Vector3 && this == (Vector3)o; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 31 ^ Z.GetHashCode() * 17; }
        public override string ToString() { return string.Format("X: {0} Y: {1} Z: {2}", X, Y, Z); }
    }

    [Serializable]
    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }

    /// <summary>A 4x4 matrix; new Matrix() is the zero matrix.</summary>
    [Serializable]
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { Matrix m = new Matrix(); m.M11 = m.M22 = m.M33 = m.M44 = 1; return m; }
        }

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M41 = x; m.M42 = y; m.M43 = z;
            return m;
        }

        public static Matrix Translation(Vector3 v) { return Translation(v.X, v.Y, v.Z); }

        /// <summary>Makes this matrix the translation by (x, y, z).</summary>
        public void Translate(float x, float y, float z) { this = Translation(x, y, z); }

        public static Matrix RotationX(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            Matrix m = Identity;
            m.M22 = c; m.M23 = s; m.M32 = -s; m.M33 = c;
            return m;
        }

        /// <summary>Rotation by angle (radians, clockwise looking along the axis to the origin) about the axis.</summary>
        public static Matrix RotationAxis(Vector3 axis, float angle)
        {
            Vector3 a = Vector3.Normalize(axis);
            float x = a.X, y = a.Y, z = a.Z;
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle), t = 1 - c;
            Matrix m = Identity;
            m.M11 = t * x * x + c; m.M12 = t * x * y + s * z; m.M13 = t * x * z - s * y;
            m.M21 = t * x * y - s * z; m.M22 = t * y * y + c; m.M23 = t * y * z + s * x;
            m.M31 = t * x * z + s * y; m.M32 = t * y * z - s * x; m.M33 = t * z * z + c;
            return m;
        }

        /// <summary>Right-handed view matrix of an eye at eye looking at at (it looks along -z).</summary>
        public static Matrix LookAtRH(Vector3 eye, Vector3 at, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(eye - at);
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            Matrix m = Identity;
            m.M11 = x.X; m.M12 = y.X; m.M13 = z.X;
            m.M21 = x.Y; m.M22 = y.Y; m.M23 = z.Y;
            m.M31 = x.Z; m.M32 = y.Z; m.M33 = z.Z;
            m.M41 = -Vector3.Dot(x, eye); m.M42 = -Vector3.Dot(y, eye); m.M43 = -Vector3.Dot(z, eye);
            return m;
        }

        /// <summary>Right-handed perspective projection (depth 0 at zn, 1 at zf).</summary>
        public static Matrix PerspectiveFovRH(float fovy, float aspect, float zn, float zf)
        {
            float ys = (float)(1 / Math.Tan(fovy / 2));
            Matrix m = new Matrix();
            m.M11 = ys / aspect; m.M22 = ys;
            m.M33 = zf / (zn - zf); m.M34 = -1;
            m.M43 = zn * zf / (zn - zf);
            return m;
        }

        /// <summary>Right-handed orthogonal projection of a w x h view (depth 0 at zn, 1 at zf).</summary>
        public static Matrix OrthoRH(float w, float h, float zn, float zf)
        {
            Matrix m = Identity;
            m.M11 = 2 / w; m.M22 = 2 / h;
            m.M33 = 1 / (zn - zf); m.M43 = zn / (zn - zf);
            return m;
        }

        public static Matrix Multiply(Matrix a, Matrix b)
        {
            Matrix r;
            r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
            r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
            r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
            r.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
            r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
            r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
            r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
            r.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
            r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
            r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
            r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
            r.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
            r.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
            r.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
            r.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
            r.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
            return r;
        }

        /// <summary>Inverts this matrix (general 4x4); a singular matrix is left as it is.</summary>
        public void Invert()
        {
            double[] a = { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
            double[] inv = new double[16];
            inv[0] = a[5] * a[10] * a[15] - a[5] * a[11] * a[14] - a[9] * a[6] * a[15] + a[9] * a[7] * a[14] + a[13] * a[6] * a[11] - a[13] * a[7] * a[10];
            inv[4] = -a[4] * a[10] * a[15] + a[4] * a[11] * a[14] + a[8] * a[6] * a[15] - a[8] * a[7] * a[14] - a[12] * a[6] * a[11] + a[12] * a[7] * a[10];
            inv[8] = a[4] * a[9] * a[15] - a[4] * a[11] * a[13] - a[8] * a[5] * a[15] + a[8] * a[7] * a[13] + a[12] * a[5] * a[11] - a[12] * a[7] * a[9];
            inv[12] = -a[4] * a[9] * a[14] + a[4] * a[10] * a[13] + a[8] * a[5] * a[14] - a[8] * a[6] * a[13] - a[12] * a[5] * a[10] + a[12] * a[6] * a[9];
            inv[1] = -a[1] * a[10] * a[15] + a[1] * a[11] * a[14] + a[9] * a[2] * a[15] - a[9] * a[3] * a[14] - a[13] * a[2] * a[11] + a[13] * a[3] * a[10];
            inv[5] = a[0] * a[10] * a[15] - a[0] * a[11] * a[14] - a[8] * a[2] * a[15] + a[8] * a[3] * a[14] + a[12] * a[2] * a[11] - a[12] * a[3] * a[10];
            inv[9] = -a[0] * a[9] * a[15] + a[0] * a[11] * a[13] + a[8] * a[1] * a[15] - a[8] * a[3] * a[13] - a[12] * a[1] * a[11] + a[12] * a[3] * a[9];
            inv[13] = a[0] * a[9] * a[14] - a[0] * a[10] * a[13] - a[8] * a[1] * a[14] + a[8] * a[2] * a[13] + a[12] * a[1] * a[10] - a[12] * a[2] * a[9];
            inv[2] = a[1] * a[6] * a[15] - a[1] * a[7] * a[14] - a[5] * a[2] * a[15] + a[5] * a[3] * a[14] + a[13] * a[2] * a[7] - a[13] * a[3] * a[6];
            inv[6] = -a[0] * a[6] * a[15] + a[0] * a[7] * a[14] + a[4] * a[2] * a[15] - a[4] * a[3] * a[14] - a[12] * a[2] * a[7] + a[12] * a[3] * a[6];
            inv[10] = a[0] * a[5] * a[15] - a[0] * a[7] * a[13] - a[4] * a[1] * a[15] + a[4] * a[3] * a[13] + a[12] * a[1] * a[7] - a[12] * a[3] * a[5];
            inv[14] = -a[0] * a[5] * a[14] + a[0] * a[6] * a[13] + a[4] * a[1] * a[14] - a[4] * a[2] * a[13] - a[12] * a[1] * a[6] + a[12] * a[2] * a[5];
            inv[3] = -a[1] * a[6] * a[11] + a[1] * a[7] * a[10] + a[5] * a[2] * a[11] - a[5] * a[3] * a[10] - a[9] * a[2] * a[7] + a[9] * a[3] * a[6];
            inv[7] = a[0] * a[6] * a[11] - a[0] * a[7] * a[10] - a[4] * a[2] * a[11] + a[4] * a[3] * a[10] + a[8] * a[2] * a[7] - a[8] * a[3] * a[6];
            inv[11] = -a[0] * a[5] * a[11] + a[0] * a[7] * a[9] + a[4] * a[1] * a[11] - a[4] * a[3] * a[9] - a[8] * a[1] * a[7] + a[8] * a[3] * a[5];
            inv[15] = a[0] * a[5] * a[10] - a[0] * a[6] * a[9] - a[4] * a[1] * a[10] + a[4] * a[2] * a[9] + a[8] * a[1] * a[6] - a[8] * a[2] * a[5];
            double det = a[0] * inv[0] + a[1] * inv[4] + a[2] * inv[8] + a[3] * inv[12];
            if (det == 0)
                return;
            M11 = (float)(inv[0] / det); M12 = (float)(inv[1] / det); M13 = (float)(inv[2] / det); M14 = (float)(inv[3] / det);
            M21 = (float)(inv[4] / det); M22 = (float)(inv[5] / det); M23 = (float)(inv[6] / det); M24 = (float)(inv[7] / det);
            M31 = (float)(inv[8] / det); M32 = (float)(inv[9] / det); M33 = (float)(inv[10] / det); M34 = (float)(inv[11] / det);
            M41 = (float)(inv[12] / det); M42 = (float)(inv[13] / det); M43 = (float)(inv[14] / det); M44 = (float)(inv[15] / det);
        }

        public static Matrix operator *(Matrix a, Matrix b) { return Multiply(a, b); }

        public static bool operator ==(Matrix a, Matrix b)
        {
            return a.M11 == b.M11 && a.M12 == b.M12 && a.M13 == b.M13 && a.M14 == b.M14
                && a.M21 == b.M21 && a.M22 == b.M22 && a.M23 == b.M23 && a.M24 == b.M24
                && a.M31 == b.M31 && a.M32 == b.M32 && a.M33 == b.M33 && a.M34 == b.M34
                && a.M41 == b.M41 && a.M42 == b.M42 && a.M43 == b.M43 && a.M44 == b.M44;
        }

        public static bool operator !=(Matrix a, Matrix b) { return !(a == b); }
        public override bool Equals(object o) { return o is Matrix && this == (Matrix)o; }
        public override int GetHashCode() { return M11.GetHashCode() ^ M22.GetHashCode() * 31 ^ M41.GetHashCode() * 17; }
    }

    /// <summary>The plane A x + B y + C z + D = 0.</summary>
    [Serializable]
    public struct Plane
    {
        public float A, B, C, D;

        /// <summary>The plane through p1, p2, p3 with normal normalize((p2 - p1) x (p3 - p1)).</summary>
        public static Plane FromPoints(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            Vector3 n = Vector3.Normalize(Vector3.Cross(p2 - p1, p3 - p1));
            Plane p;
            p.A = n.X; p.B = n.Y; p.C = n.Z; p.D = -Vector3.Dot(n, p1);
            return p;
        }

        /// <summary>Where the line through v1 and v2 meets the plane; Vector3.Empty when it is parallel.</summary>
        public static Vector3 IntersectLine(Plane p, Vector3 v1, Vector3 v2)
        {
            Vector3 n = new Vector3(p.A, p.B, p.C);
            Vector3 d = v2 - v1;
            float den = Vector3.Dot(n, d);
            if (den == 0)
                return Vector3.Empty;
            float t = -(Vector3.Dot(n, v1) + p.D) / den;
            return v1 + d * t;
        }
    }
}

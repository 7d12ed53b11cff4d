/*
 * Holds a 3D affine transform as a 4x4 matrix applied to row vectors: a point p maps to p times
 * the upper 3x3 block plus the fourth row as translation. Matrices are built from identity, axes,
 * translations, Z rotations, axis and angle, quaternions, 12-number arrays, comma-separated text
 * or files. They go back out as text, arrays, quaternions or a screw-axis decomposition. The
 * fourth column is copied but ignored by multiplication and every Apply method, and operator *
 * always leaves it as (0,0,0,1). Inverse and ApplyInv transpose the 3x3 block, so they invert the
 * transform only while that block is orthonormal; MakeOrt can re-orthonormalize it.
 */
using System;

namespace norlania.lib.math.geom
{
    public class Matr
    {
        /// <summary>
        /// Entries are named M{row}{column}. Rows 1 to 3 are the images of the X, Y and Z unit
        /// vectors, and row 4 is the translation.
        /// </summary>
        private double m_M11, m_M12, m_M13, m_M14;
        private double m_M21, m_M22, m_M23, m_M24;
        private double m_M31, m_M32, m_M33, m_M34;
        private double m_M41, m_M42, m_M43, m_M44;

        /// <summary>
        /// Writes the same twelve numbers as ToArray12 on one line: the block with nine decimals,
        /// and the translation divided by sc with six, so a translation of 2500 with sc = 1000 is
        /// written as 2.5. The fourth column is not written, so Parse of this line yields (0,0,0,1)
        /// there.
        /// </summary>
        public void Save(System.IO.StreamWriter sw, float sc)
        {
            string s;
            s = InvDouble.toString(m_M11, "F9") + "," +
                InvDouble.toString(m_M12, "F9") + "," +
                InvDouble.toString(m_M13, "F9") + "," +
                InvDouble.toString(m_M21, "F9") + "," +
                InvDouble.toString(m_M22, "F9") + "," +
                InvDouble.toString(m_M23, "F9") + "," +
                InvDouble.toString(m_M31, "F9") + "," +
                InvDouble.toString(m_M32, "F9") + "," +
                InvDouble.toString(m_M33, "F9") + "," +
                InvDouble.toString(m_M41 / sc, "F6") + "," +
                InvDouble.toString(m_M42 / sc, "F6") + "," +
                InvDouble.toString(m_M43 / sc, "F6");
            sw.WriteLine(s);
        }
        /// <summary>
        /// Returns a fresh array indexed row first, which the caller may modify without affecting
        /// this matrix.
        /// </summary>
        public double[,] ToDouble()
        {
            double[,] res = new double[4, 4];
            res[0, 0] = m_M11; res[0, 1] = m_M12; res[0, 2] = m_M13; res[0, 3] = m_M14;
            res[1, 0] = m_M21; res[1, 1] = m_M22; res[1, 2] = m_M23; res[1, 3] = m_M24;
            res[2, 0] = m_M31; res[2, 1] = m_M32; res[2, 2] = m_M33; res[2, 3] = m_M34;
            res[3, 0] = m_M41; res[3, 1] = m_M42; res[3, 2] = m_M43; res[3, 3] = m_M44;
            return res;
        }
        /// <summary>
        /// Uses the same field order as Save, but the translation is unscaled and printed with no
        /// decimals, so Parse of this string gets the translation rounded to whole units.
        /// </summary>
        public override string ToString()
        {
            string s;
            s = InvDouble.toString(m_M11, "F9") + "," + InvDouble.toString(m_M12, "F9") + "," +
                InvDouble.toString(m_M13, "F9") + "," + InvDouble.toString(m_M21, "F9") + "," +
                InvDouble.toString(m_M22, "F9") + "," + InvDouble.toString(m_M23, "F9") + "," +
                InvDouble.toString(m_M31, "F9") + "," + InvDouble.toString(m_M32, "F9") + "," +
                InvDouble.toString(m_M33, "F9") + "," + InvDouble.toString(m_M41, "F0") + "," +
                InvDouble.toString(m_M42, "F0") + "," + InvDouble.toString(m_M43, "F0");
            return s;
        }
        /// <summary>
        /// Index i goes to row i/3, column i%3, so element 10 lands at [3,1]. An array shorter than
        /// 12 throws IndexOutOfRangeException, and extra elements are ignored.
        /// </summary>
        static public Matr FromArray12(double[] _matr)
        {
            if (_matr == null) return null;

            double[,] m = new double[4, 4];
            for (int i = 0; i < 12; ++i)
                m[i / 3, i % 3] = _matr[i];
            // Fourth column becomes (0,0,0,1), since the other entries keep their default 0.
            m[3, 3] = 1;

            return new Matr(m);
        }
        public double[] ToArray12()
        {
            double[,] m = ToDouble();

            double[] res = new double[12];
            for (int i = 0; i < 12; ++i)
                res[i] = m[i / 3, i % 3];
            return res;
        }
        /// <summary>
        /// Every comma-separated piece is converted, not just the first twelve, so an unparsable
        /// thirteenth field also gives null. A null s throws at Split, before the try.
        /// </summary>
        static public Matr Parse(string s)
        {
            string[] values = s.Split(',');
            if (values.Length < 12) return null;

            try
            {
                return FromArray12(Array.ConvertAll(values, InvDouble.Parse));
            }
            catch { return null; }
        }
        public VD3 Displacement
        {
            get { return new VD3(m_M41, m_M42, m_M43); }
        }
        /// <summary>
        /// Third column of the block, which is what ApplyInv gives for the direction (0,0,1) once
        /// translation is ignored; for any ZRotation it is (0,0,1).
        /// </summary>
        public VD3 ZInvDir
        {
            get { return new VD3(m_M13, m_M23, m_M33); }
        }
        /// <summary>
        /// Identity: the diagonal is set to 1, and all other fields keep their default 0.
        /// </summary>
        public Matr()
        {
            m_M11 = m_M22 = m_M33 = m_M44 = 1;
        }
        /// <summary>
        /// Reads numbers across as many lines as needed and stops at the twelfth. If the file holds
        /// fewer, the remaining slots stay 0, so nine values give a block with zero translation.
        /// </summary>
        static public Matr LoadMatr(string fn)
        {
            System.IO.StreamReader f = new System.IO.StreamReader(fn);

            double[] a = new double[12];
            int n = 0;

            while (true)
            {
                string s = f.ReadLine();
                if (s == null) break;

                // Consecutive separators produce empty strings, which the check below skips.
                string[] subs = s.Split(' ', '\t', ',', ':', ';');
                foreach (string ss in subs)
                    if (ss != null && (ss != ""))
                    {
                        a[n++] = InvDouble.Parse(ss);
                        if (n == 12) break;
                    }

                // The inner break only leaves the foreach, so this second check is needed to leave
                // the loop.
                if (n == 12) break;
            }
            f.Close();
            return FromArray12(a);
        }
        /// <summary>
        /// this() first sets identity, and SetFromDouble then overwrites all 16 entries; a null
        /// array keeps identity.
        /// </summary>
        public Matr(double[,] m) : this()
        {
            SetFromDouble(m);
        }
        public Matr(Matr x)
            : this(x.ToDouble())
        {
        }
        /// <summary>
        /// The axes become rows, so Apply sends (1,0,0) to XDir + ctr. This constructor sets every
        /// field itself instead of calling this().
        /// </summary>
        public Matr(VD3 XDir, VD3 YDir, VD3 ZDir, VD3 ctr)
        {
            m_M11 = XDir.X; m_M12 = XDir.Y; m_M13 = XDir.Z; m_M14 = 0;
            m_M21 = YDir.X; m_M22 = YDir.Y; m_M23 = YDir.Z; m_M24 = 0;
            m_M31 = ZDir.X; m_M32 = ZDir.Y; m_M33 = ZDir.Z; m_M34 = 0;
            m_M41 = ctr.X; m_M42 = ctr.Y; m_M43 = ctr.Z; m_M44 = 1;
        }
        /// <summary>
        /// A non-null array must be at least 4x4.
        /// </summary>
        private void SetFromDouble(double[,] m)
        {
            if (m == null)
            {
                SetZero();
                m_M11 = m_M22 = m_M33 = m_M44 = 1;
                return;
            }
            m_M11 = m[0, 0]; m_M12 = m[0, 1]; m_M13 = m[0, 2]; m_M14 = m[0, 3];
            m_M21 = m[1, 0]; m_M22 = m[1, 1]; m_M23 = m[1, 2]; m_M24 = m[1, 3];
            m_M31 = m[2, 0]; m_M32 = m[2, 1]; m_M33 = m[2, 2]; m_M34 = m[2, 3];
            m_M41 = m[3, 0]; m_M42 = m[3, 1]; m_M43 = m[3, 2]; m_M44 = m[3, 3];
        }
        private void SetZero()
        {
            m_M11 = m_M12 = m_M13 = m_M14 = 0;
            m_M21 = m_M22 = m_M23 = m_M24 = 0;
            m_M31 = m_M32 = m_M33 = m_M34 = 0;
            m_M41 = m_M42 = m_M43 = m_M44 = 0;
        }
        static public Matr Identity
        {
            get { return new Matr(); }
        }
        public bool IsIdentity()
        {
            return IsIdentity(ToDouble());
        }
        /// <summary>
        /// Compares exactly, with no tolerance, so a product of rotations that should cancel can
        /// still report false after rounding. A null array counts as identity.
        /// </summary>
        static public bool IsIdentity(double[,] matr)
        {
            if (matr == null) return true;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                    if (matr[i, j] != ((i == j) ? 1 : 0)) return false;
            }
            return true;
        }
        /// <summary>
        /// Negates X only: (2,3,4) becomes (-2,3,4), and DetRot is -1.
        /// </summary>
        static public Matr MirrorZYCoordsPlane
        {
            get
            {
                return new Matr(new VD3(-1, 0, 0), new VD3(0, 1, 0), new VD3(0, 0, 1), VD3.Zero);
            }
        }
        static public Matr Translation(double x, double y, double z)
        {
            Matr m = new Matr();
            m.m_M41 = x; m.m_M42 = y; m.m_M43 = z;
            return m;
        }
        /// <summary>
        /// Composes in row-vector order, with r applied first and m second. For example,
        /// Translation(1,0,0) * ZRotation(π/2) sends the origin to (1,0,0) and then to (0,1,0), so
        /// its translation row is (0,1,0).
        /// </summary>
        static public Matr operator *(Matr r, Matr m)
        {
            Matr res = new Matr();
            res.m_M11 = r.m_M11 * m.m_M11 + r.m_M12 * m.m_M21 + r.m_M13 * m.m_M31;
            res.m_M12 = r.m_M11 * m.m_M12 + r.m_M12 * m.m_M22 + r.m_M13 * m.m_M32;
            res.m_M13 = r.m_M11 * m.m_M13 + r.m_M12 * m.m_M23 + r.m_M13 * m.m_M33;

            res.m_M21 = r.m_M21 * m.m_M11 + r.m_M22 * m.m_M21 + r.m_M23 * m.m_M31;
            res.m_M22 = r.m_M21 * m.m_M12 + r.m_M22 * m.m_M22 + r.m_M23 * m.m_M32;
            res.m_M23 = r.m_M21 * m.m_M13 + r.m_M22 * m.m_M23 + r.m_M23 * m.m_M33;

            res.m_M31 = r.m_M31 * m.m_M11 + r.m_M32 * m.m_M21 + r.m_M33 * m.m_M31;
            res.m_M32 = r.m_M31 * m.m_M12 + r.m_M32 * m.m_M22 + r.m_M33 * m.m_M32;
            res.m_M33 = r.m_M31 * m.m_M13 + r.m_M32 * m.m_M23 + r.m_M33 * m.m_M33;

            // r's translation is carried through m's block, and then m's translation is added.
            res.m_M41 = r.m_M41 * m.m_M11 + r.m_M42 * m.m_M21 + r.m_M43 * m.m_M31 + m.m_M41;
            res.m_M42 = r.m_M41 * m.m_M12 + r.m_M42 * m.m_M22 + r.m_M43 * m.m_M32 + m.m_M42;
            res.m_M43 = r.m_M41 * m.m_M13 + r.m_M42 * m.m_M23 + r.m_M43 * m.m_M33 + m.m_M43;
            return res;
        }
        /// <summary>
        /// Uses the transpose and a translation of minus t times the transpose, which is exact only
        /// for an orthonormal block; Translation(1,2,3).Inverse() is Translation(-1,-2,-3).
        /// </summary>
        public Matr Inverse()
        {
            Matr res = new Matr();
            res.m_M11 = m_M11;
            res.m_M12 = m_M21;
            res.m_M13 = m_M31;
            res.m_M21 = m_M12;
            res.m_M22 = m_M22;
            res.m_M23 = m_M32;
            res.m_M31 = m_M13;
            res.m_M32 = m_M23;
            res.m_M33 = m_M33;
            res.m_M41 = -(m_M41 * m_M11 + m_M42 * m_M12 + m_M43 * m_M13);
            res.m_M42 = -(m_M41 * m_M21 + m_M42 * m_M22 + m_M43 * m_M23);
            res.m_M43 = -(m_M41 * m_M31 + m_M42 * m_M32 + m_M43 * m_M33);
            return res;
        }
        /// <summary>
        /// By-value wrapper, so callers can pass expressions; Apply only reads pt through its ref.
        /// </summary>
        public VD3 Apply1(VD3 pt)
        {
            return Apply(ref pt);
        }
        public VD3 Apply(ref VD3 pt)
        {
            return new VD3(
                pt.X * m_M11 + pt.Y * m_M21 + pt.Z * m_M31 + m_M41,
                pt.X * m_M12 + pt.Y * m_M22 + pt.Z * m_M32 + m_M42,
                pt.X * m_M13 + pt.Y * m_M23 + pt.Z * m_M33 + m_M43
            );
        }
        /// <summary>
        /// Subtracts the translation first, then multiplies by the transposed block. This matches
        /// Inverse().Apply for an orthonormal block without allocating a matrix.
        /// </summary>
        public VD3 ApplyInv(ref VD3 pt)
        {
            double x = pt.X - m_M41, y = pt.Y - m_M42, z = pt.Z - m_M43;
            return new VD3(
                x * m_M11 + y * m_M12 + z * m_M13,
                x * m_M21 + y * m_M22 + z * m_M23,
                x * m_M31 + y * m_M32 + z * m_M33
            );
        }
        public VD3 ApplyInv1(VD3 pt)
        {
            return ApplyInv(ref pt);
        }
        /// <summary>
        /// Leaves out the translation, for directions and offsets; the result equals Apply(v) minus
        /// Apply(zero).
        /// </summary>
        public VD3 ApplyToVector(ref VD3 pt)
        {
            return new VD3(
                pt.X * m_M11 + pt.Y * m_M21 + pt.Z * m_M31,
                pt.X * m_M12 + pt.Y * m_M22 + pt.Z * m_M32,
                pt.X * m_M13 + pt.Y * m_M23 + pt.Z * m_M33
            );
        }
        public VD3 ApplyToVector1(VD3 pt)
        {
            return ApplyToVector(ref pt);
        }
        /// <summary>
        /// Runs Gram-Schmidt over the rows in X, Y, Z order. Row 1 is only normalized, so it keeps
        /// its direction, and later rows are bent to be perpendicular. The translation is
        /// untouched. A zero row, or one parallel to earlier rows, divides by zero or near zero and
        /// yields NaN or huge values.
        /// </summary>
        public void MakeOrt()
        {
            normrow(ref m_M11, ref m_M12, ref m_M13);

            // Row 1 must be unit length first, because subrow removes the correct projection only
            // onto a unit vector.
            subrow(ref m_M21, ref m_M22, ref m_M23, m_M11, m_M12, m_M13);
            normrow(ref m_M21, ref m_M22, ref m_M23);

            subrow(ref m_M31, ref m_M32, ref m_M33, m_M11, m_M12, m_M13);
            // Subtracting one earlier row after the other is valid because rows 1 and 2 are
            // already orthonormal.
            subrow(ref m_M31, ref m_M32, ref m_M33, m_M21, m_M22, m_M23);
            normrow(ref m_M31, ref m_M32, ref m_M33);
        }
        /// <summary>
        /// For example, (3,4,0) becomes (0.6,0.8,0).
        /// </summary>
        private static void normrow(ref double a, ref double b, ref double c)
        {
            double d = Math.Sqrt(a * a + b * b + c * c);
            a /= d; b /= d; c /= d;
        }
        /// <summary>
        /// Removes the component along (va,vb,vc), which is taken as unit length: (1,1,0) against
        /// (1,0,0) becomes (0,1,0).
        /// </summary>
        private static void subrow(ref double a, ref double b, ref double c,
            double va, double vb, double vc)
        {
            double k = a * va + b * vb + c * vc;
            a -= k * va; b -= k * vb; c -= k * vc;
        }
        /// <summary>
        /// k = 2/|q|² absorbs the quaternion's length, so (0,0,0,2) gives identity just as
        /// (0,0,0,1) does; the zero quaternion divides by zero. The entries follow the layout
        /// ToQuaternion reads, so the two round-trip, and the translation stays zero.
        /// </summary>
        static public Matr FromQuaternion(double x, double y, double z, double w)
        {
            Matr res = new Matr();
            double k = 2 / (w * w + x * x + y * y + z * z);

            res.m_M11 = 1 - (y * y + z * z) * k;
            res.m_M21 = (w * z + x * y) * k;
            res.m_M31 = (-w * y + x * z) * k;
            res.m_M12 = (-w * z + x * y) * k;
            res.m_M22 = 1 - (x * x + z * z) * k;
            res.m_M32 = (w * x + y * z) * k;
            res.m_M13 = (w * y + x * z) * k;
            res.m_M23 = (-w * x + y * z) * k;
            res.m_M33 = 1 - (x * x + y * y) * k;
            res.m_M44 = 1;

            return res;
        }
        /// <summary>
        /// Same result as this * Translation(disp): the shift happens after the existing transform.
        /// </summary>
        public void AddDisplacement(VD3 disp)
        {
            m_M41 += disp.X;
            m_M42 += disp.Y;
            m_M43 += disp.Z;
        }
        public void Print(System.IO.TextWriter _tw)
        {
            _tw.WriteLine("{0} {1} {2}", InvDouble.toString(m_M11, "F6"), InvDouble.toString(m_M12, "F6"), InvDouble.toString(m_M13, "F6"));
            _tw.WriteLine("{0} {1} {2}", InvDouble.toString(m_M21, "F6"), InvDouble.toString(m_M22, "F6"), InvDouble.toString(m_M23, "F6"));
            _tw.WriteLine("{0} {1} {2}", InvDouble.toString(m_M31, "F6"), InvDouble.toString(m_M32, "F6"), InvDouble.toString(m_M33, "F6"));
            _tw.WriteLine("{0} {1} {2}", InvDouble.toString(m_M41, "F0"), InvDouble.toString(m_M42, "F0"), InvDouble.toString(m_M43, "F0"));
        }
        /// <summary>
        /// Replaces the translation, whereas AddDisplacement adds to it.
        /// </summary>
        public void SetDisplacement(VD3 ctr)
        {
            m_M41 = ctr.X;
            m_M42 = ctr.Y;
            m_M43 = ctr.Z;
        }
        /// <summary>
        /// Chooses the formula by the trace and the largest diagonal entry, so S, four times the
        /// largest quaternion component, stays away from zero. For identity, tr = 3, S = 4 and qw =
        /// 1. For diag(1,-1,-1), the second branch gives S = 4 and qx = 1. The translation is
        /// ignored, and the block is taken as a rotation.
        /// </summary>
        public void ToQuaternion(out double qx, out double qy, out double qz, out double qw)
        {
            double tr = m_M11 + m_M22 + m_M33;
            if (tr > 0)
            {
                double S = Math.Sqrt(tr + 1) * 2;
                qw = 0.25 * S;
                qx = (m_M32 - m_M23) / S;
                qy = (m_M13 - m_M31) / S;
                qz = (m_M21 - m_M12) / S;
            }
            else if ((m_M11 > m_M22) && (m_M11 > m_M33))
            {
                double S = Math.Sqrt(1 + m_M11 - m_M22 - m_M33) * 2;
                qw = (m_M32 - m_M23) / S;
                qx = 0.25 * S;
                qy = (m_M12 + m_M21) / S;
                qz = (m_M13 + m_M31) / S;
            }
            else if (m_M22 > m_M33)
            {
                double S = Math.Sqrt(1 - m_M11 + m_M22 - m_M33) * 2;
                qw = (m_M13 - m_M31) / S;
                qx = (m_M12 + m_M21) / S;
                qy = 0.25 * S;
                qz = (m_M23 + m_M32) / S;
            }
            else
            {
                double S = Math.Sqrt(1 - m_M11 - m_M22 + m_M33) * 2;
                qw = (m_M21 - m_M12) / S;
                qx = (m_M13 + m_M31) / S;
                qy = (m_M23 + m_M32) / S;
                qz = 0.25 * S;
            }
        }
        /// <summary>
        /// Splits the transform into a screw motion: a rotation by angle about the line through pt
        /// along dir, plus shift along dir.
        /// </summary>
        public void ToRotation(out VD3 dir, out VD3 pt, out double angle, out double shift)
        {
            double qx, qy, qz, qw;
            ToQuaternion(out qx, out qy, out qz, out qw);
            // q and -q are the same rotation. Forcing qw ≥ 0 keeps the half-angle from Atan2 in
            // [0, π/2], so angle falls in [-π, 0].
            if (qw < 0)
            {
                qx = -qx;
                qy = -qy;
                qz = -qz;
                qw = -qw;
            }
            VD3 axis = new VD3(qx, qy, qz);
            double d = axis.Length();

            VD3 disp = new VD3(m_M41, m_M42, m_M43);
            // d is the sine of half the rotation angle, so rotations under about 2e-4 rad are
            // treated as pure translation along the displacement.
            if (d < 1.0e-4)
            {
                dir = disp.Normalize();
                shift = disp.Length();
                angle = 0;
                pt = new VD3();
                return;
            }

            dir = axis.Normalize();
            // Under the row-vector Apply, the matrix turns opposite to its quaternion, hence the
            // minus; ZRotation(0.5) yields dir (0,0,-1) and angle -0.5.
            angle = -Math.Atan2(d, qw) * 2;
            shift = disp.CMul(dir);

            // Removes shift times dir from the displacement; the rest, with its VecMul against
            // dir, places pt on the axis.
            disp -= dir * shift;
            VD3 vec = disp.VecMul(dir);
            // For a unit quaternion, qw/d is the cotangent of half the rotation angle.
            pt = disp * 0.5 + vec * (qw / d * 0.5);
        }
        /// <summary>
        /// Flips the sign when the axis points down, so ZRotation(0.5).GetAzimuth() returns 0.5.
        /// </summary>
        public double GetAzimuth()
        {
            VD3 dir, pt;
            double angle, shift;
            ToRotation(out dir, out pt, out angle, out shift);

            if (dir.Z < 0)
                angle = -angle;
            return angle;
        }

        /// <summary>
        /// Rows are (cos, sin, 0) and (-sin, cos, 0), so Apply sends (1,0,0) to (cos a, sin a, 0);
        /// the result equals Matr(a, (0,0,1), zero).
        /// </summary>
        static public Matr ZRotation(double ang)
        {
            double cosa = Math.Cos(ang);
            double sina = Math.Sin(ang);
            return FromArray12(new double[] { cosa, sina, 0, -sina, cosa, 0, 0, 0, 1, 0, 0, 0 });
        }

        // метод для выполнения разложения матрицы поворота на компоненты:
        // angle - угол поворота, dir - ось, в стандартные поворотные матрицы
        public bool EulerRotDecomposition(out double angle, out VD3 dir, out VD3 disp)
        {
            //получаем коеффициенты матрицы со смещением во внутренние переменные
            double eps = 1e-3;
            disp = new VD3(m_M41, m_M42, m_M43);

            // (trace − 1)/2 is the cosine of the angle. Rounding can push it past ±1, which makes
            // Acos return NaN and the method return false.
            double s_theta = 0.5 * (m_M11 + m_M22 + m_M33 - 1);
            angle = Math.Acos(s_theta);
            // For identity, the angle is 0 and k is infinite, so dir becomes NaN and false is
            // returned; near half turns the sine is tiny and dir is unreliable.
            double k = 0.5 / Math.Sin(angle);
            // For Matr(a, unit dir, disp) with a in (0, π), M23 − M32 is 2·sin a·x, so dx recovers
            // x. A negative a comes back positive with dir flipped.
            double dx = k * (m_M23 - m_M32);
            double dy = k * (m_M31 - m_M13);
            double dz = k * (m_M12 - m_M21);

            dir = new VD3(dx, dy, dz);

            // True when the recovered axis is within 1e-3 of unit length.
            return Math.Abs(1 - dir.Length()) <= eps;
        }

        // конструктор матрицы поворта на угол angle вокруг оси dir со смещением disp
        public Matr(double angle, VD3 dir, VD3 disp)
        {
            //Calculate cos and sin of angle
            double c = Math.Cos(angle);
            // Rodrigues formula laid out for the row-vector Apply; dir must be unit length. With
            // dir (0,0,1), the block equals ZRotation(angle).
            double s = Math.Sin(angle);

            double x = dir.X;
            double y = dir.Y;
            double z = dir.Z;

            m_M11 = c + (1 - c) * x * x;
            m_M12 = (1 - c) * x * y + s * z;
            m_M13 = (1 - c) * x * z - s * y;
            m_M14 = 0;

            m_M21 = (1 - c) * y * x - s * z;
            m_M22 = c + (1 - c) * y * y;
            m_M23 = (1 - c) * y * z + s * x;
            m_M24 = 0;

            m_M31 = (1 - c) * z * x + s * y;
            m_M32 = (1 - c) * z * y - s * x;
            m_M33 = c + (1 - c) * z * z;
            m_M34 = 0;

            // disp is applied after the rotation, as in every other constructor.
            m_M41 = disp.X;
            m_M42 = disp.Y;
            m_M43 = disp.Z;
            m_M44 = 1;
        }

        /// <summary>
        /// Determinant of the 3x3 block: 1 for a proper rotation, -1 for a reflection such as
        /// MirrorZYCoordsPlane.
        /// </summary>
        public double DetRot()
        {
            return m_M11 * m_M22 * m_M33 - m_M11 * m_M23 * m_M32
                - m_M12 * m_M21 * m_M33 + m_M12 * m_M23 * m_M31
                + m_M13 * m_M21 * m_M32 - m_M13 * m_M22 * m_M31;
        }
    }
}

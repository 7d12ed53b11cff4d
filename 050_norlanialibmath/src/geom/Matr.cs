/*
 * Holds a rigid 3D transform as a 4×4 matrix in row-vector form. A point is multiplied on the
 * left, so rows 1–3 (m_M1x..m_M3x) are the images of the x, y and z axes, and row 4 (m_M41..m_M43)
 * is the translation. Transforms are built from axes, translations, Z rotations, axis–angle,
 * quaternions, or 12 numbers in arrays, text or files, in a row-by-row layout with the translation
 * last. They are combined with operator *, where r * m applies r first and then m. Apply, ApplyInv
 * and ApplyToVector map points and directions, and the quaternion and rotation methods take a
 * matrix back apart. Inverse and ApplyInv assume the 3×3 part is orthonormal, and MakeOrt restores
 * that after drift.
 */
using System;
using System.IO;

namespace norlania.lib.math.geom
{
    /// <summary>
    /// Class used to operate with rigid transformations. Consequtive transformations
    /// are represented with single matrix.
    /// </summary>
    public class Matr
    {        
        // the array is the transpose of usual convention; because we need to transform column
        private double m_M11;
        private double m_M12;
        private double m_M13;
        private double m_M14;
        private double m_M21;
        private double m_M22;
        private double m_M23;
        private double m_M24;
        private double m_M31;
        private double m_M32;
        private double m_M33;
        private double m_M34;        
        /// <summary>
        /// Row 4 holds the translation, added after the rotation; m_M14, m_M24 and m_M34 are never
        /// read by operator *, Inverse or the Apply methods, and matrices built element by element
        /// here keep them 0 with m_M44 = 1.
        /// </summary>
        private double m_M41;
        private double m_M42;
        private double m_M43;
        private double m_M44;
        
        /// <summary>
        /// Save to file;
        /// </summary>
        /// <param name="sw"></param>
        /// <param name="sc"></param>
        public void Save(StreamWriter sw, float sc)
        {
            // Writes the same 12-value layout that Parse and FromArray12 read back, on one
            // comma-separated line, with the rotation at nine decimals.
            string s = InvDouble.toString(m_M11, "F9") + "," + InvDouble.toString(m_M12, "F9") + "," + InvDouble.toString(m_M13, "F9") + ",";
            s += InvDouble.toString(m_M21, "F9") + "," + InvDouble.toString(m_M22, "F9") + "," + InvDouble.toString(m_M23, "F9") + ",";
            s += InvDouble.toString(m_M31, "F9") + "," + InvDouble.toString(m_M32, "F9") + "," + InvDouble.toString(m_M33, "F9") + ",";
            // The translation is divided by sc before writing, so reading the line back yields
            // translation / sc: with sc = 1000, 2500 is written as 2.500000; a zero sc makes it
            // infinite or NaN.
            s += InvDouble.toString(m_M41 / sc, "F6") + "," + InvDouble.toString(m_M42 / sc, "F6") + "," + InvDouble.toString(m_M43 / sc, "F6");
            sw.WriteLine(s);
        }

        /// <summary>
        /// Convert to double array;
        /// </summary>
        /// <returns></returns>
        public double[,] ToDouble()
        {
            // Copies all 16 elements in [row, column] order matching the field names, so md[3,
            // 0..2] is the translation; the array is new on each call, so changing it leaves this
            // matrix unchanged.
            double[,] md = new double[4, 4];
            md[0, 0] = m_M11;
            md[0, 1] = m_M12;
            md[0, 2] = m_M13;
            md[0, 3] = m_M14;
            md[1, 0] = m_M21;
            md[1, 1] = m_M22;
            md[1, 2] = m_M23;
            md[1, 3] = m_M24;
            md[2, 0] = m_M31;
            md[2, 1] = m_M32;
            md[2, 2] = m_M33;
            md[2, 3] = m_M34;
            md[3, 0] = m_M41;
            md[3, 1] = m_M42;
            md[3, 2] = m_M43;
            md[3, 3] = m_M44;
            return md;
        }

        /// <summary>
        /// Convert to string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string s = InvDouble.toString(m_M11, "F9") + "," + InvDouble.toString(m_M12, "F9") + "," + InvDouble.toString(m_M13, "F9") + ",";
            s += InvDouble.toString(m_M21, "F9") + "," + InvDouble.toString(m_M22, "F9") + "," + InvDouble.toString(m_M23, "F9") + ",";
            s += InvDouble.toString(m_M31, "F9") + "," + InvDouble.toString(m_M32, "F9") + "," + InvDouble.toString(m_M33, "F9") + ",";
            // The translation is rounded to whole units here, unlike Save, so Parse(ToString())
            // loses fractions: 12.6 comes back as 13.
            s += InvDouble.toString(m_M41, "F0") + "," + InvDouble.toString(m_M42, "F0") + "," + InvDouble.toString(m_M43, "F0");
            return s;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="_matr"></param>
        /// <returns></returns>
        public static Matr FromArray12(double[] _matr)
        {
            if (_matr == null)
            {
                return null;
            }
            double[,] matr = new double[4, 4];

            // Index i fills row i / 3, column i % 3, so 0–2 form the x-axis row and 9–11 the
            // translation; i = 10 lands in [3, 1], the y translation. Column 3 stays 0 except [3,
            // 3] = 1 below, extra input values are ignored and fewer than 12 throw
            // IndexOutOfRangeException.
            for (int i = 0; i < 12; i++)
            {
                matr[i / 3, i % 3] = _matr[i];
            }
            matr[3, 3] = 1;
            return new Matr(matr);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public double [] ToArray12()
        {
            double[,] matr = ToDouble();
            double[] _matr = new double[12];
            for (int i = 0; i < 12; i++)
            {
                // Same index mapping as FromArray12; column 3 (m_M14, m_M24, m_M34, m_M44) is
                // dropped.
                _matr[i] = matr[i / 3, i % 3];
            }            
            return _matr;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static Matr Parse(string s)
        {
            string[] parts = s.Split(new char[] { ',' });
            // Only commas separate values. Fewer than 12 parts give null, while more are accepted,
            // but every part, including extras FromArray12 later ignores, must convert because the
            // whole array is converted first.
            if (parts.Length < 12)
            {
                return null;
            }
            // Any exception from the conversion is caught below and turned into null.
            try
            {
                return Matr.FromArray12(Array.ConvertAll<string, double>(parts, new Converter<String, double>(InvDouble.Parse)));
            }
            catch
            {
                return null;
            }           
        }

        /// <summary>
        /// 
        /// </summary>        
        public VD3 Displacement
        {
            get
            {
                return new VD3(m_M41, m_M42, m_M43);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public VD3 ZInvDir
        {
            get
            {
                // The third column, not the third row: it is what the rotation part of ApplyInv
                // gives for (0,0,1), so for an orthonormal rotation it is world Z expressed in the
                // local frame.
                return new VD3(m_M13, m_M23, m_M33);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public Matr ()
        {
            // All other elements keep their default 0, so a new Matr is the identity; most
            // builders start from this and overwrite selected elements.
            m_M11 = m_M22 = m_M33 = m_M44 = 1;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fn"></param>
        /// <returns></returns>
        public static Matr LoadMatr(string fn)
        {
            StreamReader sr = new StreamReader(fn);
            double [] matr = new double [12];
            int nread = 0;
            do
            {
                string s1 = sr.ReadLine();
                if (s1 == null)
                {
                    // If the file ends before 12 numbers, the rest of matr stays 0 and the
                    // resulting matrix has zero rows instead of an error.
                    break; // no data
                }
                // Numbers may be split by spaces, tabs, commas, colons or semicolons and may span
                // several lines; empty tokens from repeated separators are skipped below.
                string[] parts = s1.Split(new char[] {' ', '\t', ',', ':', ';'});
                foreach (string v in parts)
                {
                    if ((v != null) && (v != ""))
                    {
                        matr[nread++] = InvDouble.Parse (v);
                        if (nread == 12)
                        {
                            // This break leaves only the foreach; the do-while condition then
                            // stops reading, so later tokens on this line and any later lines are
                            // ignored.
                            break;
                        }
                    }
                }
            } while (nread < 12);
            sr.Close();
            return FromArray12(matr);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="m"></param>
        public Matr (double[,] m) : this ()
        {
            // this() first makes the identity, and SetFromDouble then overwrites all 16 elements,
            // or resets to identity for a null array; an array smaller than 4×4 throws.
            SetFromDouble(m);
        }
        

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        public Matr(Matr x) : this (x.ToDouble())
        {
        }

        /// <summary>
        /// MAtrix from row vectors
        /// </summary>
        /// <param name="XDir"></param>
        /// <param name="YDir"></param>
        /// <param name="ZDir"></param>
        /// <param name="ctr"></param>
        public Matr(VD3 XDir, VD3 YDir, VD3 ZDir, VD3 ctr)
        {
            // Each direction becomes a row, so Apply maps local (1,0,0) to XDir + ctr and the
            // local origin to ctr; the vectors are stored as given, not normalized or
            // orthogonalized.
            m_M11 = XDir.X;
            m_M12 = XDir.Y;
            m_M13 = XDir.Z;
            m_M14 = 0;
            m_M21 = YDir.X;
            m_M22 = YDir.Y;
            m_M23 = YDir.Z;
            m_M24 = 0;
            m_M31 = ZDir.X;
            m_M32 = ZDir.Y;
            m_M33 = ZDir.Z;
            m_M34 = 0;
            m_M41 = ctr.X;
            m_M42 = ctr.Y;
            m_M43 = ctr.Z;
            m_M44 = 1;
        }




        /// <summary>
        /// 
        /// </summary>
        /// <param name="m"></param>
        private void SetFromDouble(double[,] m)
        {
            if (m == null)
            {
                // Null gives the identity rather than throwing; SetZero clears every element first
                // so no earlier value survives.
                SetZero();
                m_M11 = m_M22 = m_M33 = m_M44 = 1;
                return;
            }
            m_M11 = m[0, 0];
            m_M12 = m[0, 1];
            m_M13 = m[0, 2];
            m_M14 = m[0, 3];
            m_M21 = m[1, 0];
            m_M22 = m[1, 1];
            m_M23 = m[1, 2];
            m_M24 = m[1, 3];
            m_M31 = m[2, 0];
            m_M32 = m[2, 1];
            m_M33 = m[2, 2];
            m_M34 = m[2, 3];
            m_M41 = m[3, 0];
            m_M42 = m[3, 1];
            m_M43 = m[3, 2];
            m_M44 = m[3, 3];
        }

        /// <summary>
        /// 
        /// </summary>
        private void SetZero()
        {
            m_M11 = m_M12 = m_M13 = m_M14 = 0;
            m_M21 = m_M22 = m_M23 = m_M24 = 0;
            m_M31 = m_M32 = m_M33 = m_M34 = 0;
            m_M41 = m_M42 = m_M43 = m_M44 = 0;
        }


        /// <summary>
        /// 
        /// </summary>
        public static Matr Identity
        {
            get
            {
                // A fresh instance on each call, so a caller can change the result, for example
                // with SetDisplacement, without affecting anyone else.
                return new Matr();
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool IsIdentity()
        {
            return IsIdentity(this.ToDouble());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="matr"></param>
        /// <returns></returns>
        public static bool IsIdentity(double[,] matr)
        {
            if (matr == null)
            {
                // A null array counts as identity.
                return true;
            }
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    // Exact comparison of all 16 elements, column 4 included, so a product that
                    // should be the identity but carries rounding such as 0.9999999999 gives
                    // false.
                    if (matr[i, j] != (i == j ? 1 : 0))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public static Matr Translation(double x, double y, double z)
        {
            Matr res = new Matr();
            res.m_M41 = x;
            res.m_M42 = y;
            res.m_M43 = z;
            return res;
        }

        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="r"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        public static Matr operator * (Matr r, Matr m)
        {                       
            // r * m applies r first and then m: the rotation becomes R_r·R_m and the translation
            // t_r·R_m + t_m. Translation(1,0,0) * ZRotation(π/2) moves the origin to (1,0,0) and
            // then turns it to (0,1,0), which is the resulting translation. Column 4 of both
            // operands is ignored, and the result keeps 0,0,0,1 from new Matr().
            Matr res = new Matr();            
            // first rotational
            res.m_M11 = r.m_M11 * m.m_M11 + r.m_M12 * m.m_M21 + r.m_M13 * m.m_M31;
            res.m_M12 = r.m_M11 * m.m_M12 + r.m_M12 * m.m_M22 + r.m_M13 * m.m_M32;
            res.m_M13 = r.m_M11 * m.m_M13 + r.m_M12 * m.m_M23 + r.m_M13 * m.m_M33;            
            res.m_M21 = r.m_M21 * m.m_M11 + r.m_M22 * m.m_M21 + r.m_M23 * m.m_M31;
            res.m_M22 = r.m_M21 * m.m_M12 + r.m_M22 * m.m_M22 + r.m_M23 * m.m_M32;
            res.m_M23 = r.m_M21 * m.m_M13 + r.m_M22 * m.m_M23 + r.m_M23 * m.m_M33;            
            res.m_M31 = r.m_M31 * m.m_M11 + r.m_M32 * m.m_M21 + r.m_M33 * m.m_M31;
            res.m_M32 = r.m_M31 * m.m_M12 + r.m_M32 * m.m_M22 + r.m_M33 * m.m_M32;
            res.m_M33 = r.m_M31 * m.m_M13 + r.m_M32 * m.m_M23 + r.m_M33 * m.m_M33;

            // translational
            res.m_M41 = r.m_M41 * m.m_M11 + r.m_M42 * m.m_M21 + r.m_M43 * m.m_M31 + m.m_M41;
            res.m_M42 = r.m_M41 * m.m_M12 + r.m_M42 * m.m_M22 + r.m_M43 * m.m_M32 + m.m_M42;
            res.m_M43 = r.m_M41 * m.m_M13 + r.m_M42 * m.m_M23 + r.m_M43 * m.m_M33 + m.m_M43;

            return res;
        }

        /// <summary>
        /// Only inverse rot-trans-matr
        /// </summary>
        /// <returns></returns>
        public Matr Inverse()
        {
            // Transposes the rotation and sets the translation to −t·Rᵀ, which inverts the matrix
            // only when the 3×3 part is orthonormal; scale or shear is not undone.
            // Translation(2,3,4).Inverse() has translation (−2,−3,−4), and for a rigid m, m *
            // m.Inverse() is the identity up to rounding.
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
        /// 
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public VD3 Apply1(VD3 pt)
        {
            // Takes the point by value and forwards it; Apply only reads pt, so the caller's
            // variable is unchanged either way.
            return Apply(ref pt);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public VD3 Apply(ref VD3 pt)
        {
            VD3 rc = new VD3();
            // Row-vector product: each output coordinate is x, y, z times the matching column of
            // the rotation, plus the translation. With ZRotation(π/2), (1,0,0) becomes (0,1,0).
            rc.X = pt.X * m_M11 + pt.Y * m_M21 + pt.Z * m_M31 + m_M41;
            rc.Y = pt.X * m_M12 + pt.Y * m_M22 + pt.Z * m_M32 + m_M42;
            rc.Z = pt.X * m_M13 + pt.Y * m_M23 + pt.Z * m_M33 + m_M43;
            return rc;            
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public VD3 ApplyInv(ref VD3 pt)
        {
            // Undoes Apply by first removing the translation and then dotting with each rotation
            // row, which multiplies by the transpose; like Inverse, it is exact only for an
            // orthonormal rotation.
            double x = pt.X - m_M41;
            double y = pt.Y - m_M42;
            double z = pt.Z - m_M43;
            VD3 rc = new VD3();
            rc.X = x * m_M11 + y * m_M12 + z * m_M13;
            rc.Y = x * m_M21 + y * m_M22 + z * m_M23;
            rc.Z = x * m_M31 + y * m_M32 + z * m_M33;
            return rc;            
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public VD3 ApplyInv1(VD3 pt)
        {
            return ApplyInv(ref pt);
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public VD3 ApplyToVector(ref VD3 pt)
        {
            // Apply without the translation, for directions and offsets: under Translation(5,0,0)
            // every vector stays unchanged.
            VD3 rc = new VD3();
            rc.X = pt.X * m_M11 + pt.Y * m_M21 + pt.Z * m_M31;
            rc.Y = pt.X * m_M12 + pt.Y * m_M22 + pt.Z * m_M32;
            rc.Z = pt.X * m_M13 + pt.Y * m_M23 + pt.Z * m_M33;
            return rc;            
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public VD3 ApplyToVector1(VD3 pt)
        {
            return ApplyToVector(ref pt);
        }
        


        /// <summary>
        /// 
        /// </summary>
        public void MakeOrt()
        {
            // Gram–Schmidt on the three rotation rows in a fixed order. Row 1 keeps its direction
            // and is only rescaled, row 2 loses its row-1 component and row 3 loses both, so the
            // determinant's sign is kept. The translation is untouched, and a zero or dependent
            // row ends in 0/0 and NaN in normrow.
            normrow(ref m_M11, ref m_M12, ref m_M13);
            subrow(ref m_M21, ref m_M22, ref m_M23, m_M11, m_M12, m_M13);
            normrow(ref m_M21, ref m_M22, ref m_M23);
            subrow(ref m_M31, ref m_M32, ref m_M33, m_M11, m_M12, m_M13);
            subrow(ref m_M31, ref m_M32, ref m_M33, m_M21, m_M22, m_M23);
            normrow(ref m_M31, ref m_M32, ref m_M33);
        }

        private static void normrow(ref double a, ref double b, ref double c)
        {
            // A zero vector gives length 0 and NaN in all three components.
            double l = Math.Sqrt(a * a + b * b + c * c);
            a /= l;
            b /= l;
            c /= l;
        }

        private static void subrow(ref double a, ref double b, ref double c, double va, double vb, double vc)
        {
            // Removes the projection onto (va, vb, vc); this is correct only when that vector
            // already has unit length, which MakeOrt ensures by normalizing it first.
            double cv = a * va + b * vb + c * vc;
            a -= cv * va;
            b -= cv * vb;
            c -= cv * vc;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="w"></param>
        /// <returns></returns>
        public static Matr FromQuaternion(double x, double y, double z, double w)
        {
            Matr m = new Matr();

            // m2 = 2 / |q|², so a non-unit quaternion is normalized implicitly: (0,0,0,2) gives m2
            // = 0.5 and the identity, while a zero quaternion divides by zero.
            double m2 = 2 / (w * w + x * x + y * y + z * z);
            m.m_M11 = 1 - (y * y + z * z) * m2;
            // The elements are those of the usual column-vector matrix of q. The row-vector Apply
            // therefore turns points by the conjugate of q, ToQuaternion reads them back in the
            // same layout, and ToRotation's sign flip turns the result into the rotation Apply
            // performs.
            m.m_M21 = (w * z + x * y) * m2;  
            m.m_M31 = (-w * y + x * z) * m2;
            m.m_M12 = (-w * z + x * y) * m2;
            m.m_M22 = 1 - (x * x + z * z) * m2;
            m.m_M32 = (w * x + y * z) * m2;
            m.m_M13 = (w * y + x * z) * m2;
            m.m_M23 = (-w * x + y * z) * m2;
            m.m_M33 = 1 - (x * x + y * y) * m2;
            m.m_M44 = 1;
            return m;
        }

        /// <summary>
        /// Add displacement.
        /// </summary>
        /// <param name="disp"></param>
        public void AddDisplacement(VD3 disp)
        {
            // Adding to the translation row moves the result after the rotation, the same as this
            // * Translation(disp) but in place.
            m_M41 += disp.X;
            m_M42 += disp.Y;
            m_M43 += disp.Z;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="_tw"></param>
        public void Print(TextWriter _tw)
        {
            // Three rotation rows at six decimals, then the translation rounded to whole units,
            // one row per line with space-separated values.
            _tw.WriteLine("{0} {1} {2}", norlania.lib.math.InvDouble.toString(m_M11, "F6")
                , InvDouble.toString(m_M12, "F6"), InvDouble.toString(m_M13, "F6"));
            _tw.WriteLine("{0} {1} {2}", norlania.lib.math.InvDouble.toString(m_M21, "F6")
                , InvDouble.toString(m_M22, "F6"), InvDouble.toString(m_M23, "F6"));
            _tw.WriteLine("{0} {1} {2}", norlania.lib.math.InvDouble.toString(m_M31, "F6")
                , InvDouble.toString(m_M32, "F6"), InvDouble.toString(m_M33, "F6"));
            _tw.WriteLine("{0} {1} {2}", norlania.lib.math.InvDouble.toString(m_M41, "F0")
                , InvDouble.toString(m_M42, "F0"), InvDouble.toString(m_M43, "F0"));
        }




        /// <summary>
        /// 
        /// </summary>
        /// <param name="ctr"></param>
        public void SetDisplacement(VD3 ctr)
        {
            // Replaces the translation only; the rotation rows stay as they are.
            m_M41 = ctr.X;
            m_M42 = ctr.Y;
            m_M43 = ctr.Z;
        }

        /// <summary>
        /// Convert to quaternion.
        /// </summary>
        /// <param name="qx"></param>
        /// <param name="qy"></param>
        /// <param name="qz"></param>
        /// <param name="qw"></param>
        public void ToQuaternion(out double qx, out double qy, out double qz, out double qw)
        {
            // Branches on the trace and then on the largest diagonal element, so s comes from the
            // largest quaternion component (s = 4·|component| for a proper rotation) and never
            // from a tiny square root. The identity has trace 3, s = 4 and gives (0,0,0,1); a 180°
            // turn about x has trace −1 with M11 = 1 largest, so the second branch gives s = 4 and
            // qx = 1.
            double trace = m_M11 + m_M22 + m_M33;
            double s;
            if (trace > 0)
            {
                s = Math.Sqrt(trace + 1.0f) * 2;
                qw = 0.25 * s;
                qx = (m_M32 - m_M23) / s;
                qy = (m_M13 - m_M31) / s;
                qz = (m_M21 - m_M12) / s;
                return;
            }

            if ((m_M11 > m_M22) && (m_M11 > m_M33))
            {
                s = Math.Sqrt(1.0 + m_M11 - m_M22 - m_M33) * 2;
                qw = (m_M32 - m_M23) / s;
                qx = 0.25 * s;
                qy = (m_M12 + m_M21) / s;
                qz = (m_M13 + m_M31) / s;
                return;
            }

            if (m_M22 > m_M33)
            {
                s = Math.Sqrt(1.0 - m_M11 + m_M22 - m_M33) * 2;
                qw = (m_M13 - m_M31) / s;
                qx = (m_M12 + m_M21) / s;
                qy = 0.25 * s;
                qz = (m_M23 + m_M32) / s;
                return;
            }
            s = Math.Sqrt(1.0 - m_M11 - m_M22 + m_M33) * 2;
            qw = (m_M21 - m_M12) / s;
            qx = (m_M13 + m_M31) / s;
            qy = (m_M23 + m_M32) / s;
            qz = 0.25 * s;
        }

        /// <summary>
        /// Convert to rotation axis, point on axis, angle and shift along axis.
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="pt"></param>
        /// <param name="angle"></param>
        /// <param name="shift"></param>
        public void ToRotation(out VD3  dir, out VD3 pt, out double angle, out double shift)
        {
            double x, y, z, w;
            ToQuaternion(out x, out y, out z, out w);
            // q and −q give the same rotation; forcing w ≥ 0 keeps atan2(sn, w) within [0, π/2],
            // so the angle below is always in [−π, 0], with dir chosen to match.
            if (w < 0)
            {
                x = -x;
                y = -y;
                z = -z;
                w = -w;
            }            
            VD3 v = new VD3(x, y, z);
            double sn = v.Length();
            VD3 trv = new VD3(m_M41, m_M42, m_M43);

            // Near-zero rotation is treated as pure translation. Shift here is the translation
            // length.
            if (sn < 1e-4)
            {
                dir = trv.Normalize();
                shift = trv.Length();
                angle = 0;
                pt = new VD3();
                return;
            }            
            dir = v.Normalize();
            // The minus sign makes (dir, angle) describe the rotation Apply performs, since the
            // stored elements belong to the conjugate quaternion: ZRotation(θ) for θ in (0, π)
            // gives dir (0,0,−1) and angle −θ.
            angle = -Math.Atan2(sn, w) * 2;

            // The translation is split with CMul along dir into shift and the remainder trv; w /
            // sn is the cotangent of half the rotation angle, which weights the VecMul of the
            // remainder and dir in pt.
            shift = trv.CMul(dir);
            trv -= dir * shift;
            VD3 xvec = trv.VecMul(dir);
            pt = trv * 0.5 + xvec * (w / sn * 0.5);
        }

        /// <summary>
        /// Compute azimuth.
        /// </summary>
        /// <returns></returns>
        public double GetAzimuth()
        {
            VD3 dir, pt;
            double angle, shift;
            this.ToRotation(out dir, out pt, out angle, out  shift);
            // ToRotation returns angle ≤ 0, so flipping it when the axis points down gives a
            // signed turn about +Z: ZRotation(θ) returns θ for θ in (−π, π). Only the sign of
            // dir.Z is used, so for a tilted axis this is the full rotation angle.
            if (dir.Z < 0)
            {
                angle = -angle;
            }
            return angle;
        }

        /// <summary>
        /// Create z-rotation.
        /// </summary>
        /// <param name="ang"></param>
        /// <returns></returns>
        public static Matr ZRotation(double ang)
        {
            // Fills the 12-value layout with M11 = cos, M12 = sin, M21 = −sin, M22 = cos, M33 = 1
            // and a zero translation; Apply then turns (1,0,0) into (cos ang, sin ang, 0),
            // counterclockwise about +Z.
            double ca = Math.Cos(ang);
            double sa = Math.Sin(ang);
            double[] m = new double[12];
            m[0] = ca;
            m[1] = sa;
            m[3] = -sa;
            m[4] = ca;
            m[8] = 1;
            return Matr.FromArray12(m);            
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool EulerRotDecomposition(out double angle, out VD3 dir, out VD3 disp)
        {
            const double eps = 1e-3;

            disp = new VD3(m_M41, m_M42, m_M43);
            // For a rotation the trace is 1 + 2·cos(angle), so q is cos(angle) and Acos gives
            // angle in [0, π]. If rounding pushes q outside [−1, 1], Acos returns NaN, dir becomes
            // NaN and the check below returns false.
            double q = 0.5 * (m_M11 + m_M22 + m_M33 - 1);
            angle = Math.Acos(q);
            double r = 0.5 / Math.Sin(angle);
            double dx, dy, dz;
            // In the layout of the (angle, dir, disp) constructor, each difference of opposite
            // off-diagonal elements is 2·sin(angle) times an axis component, so ZRotation(θ) gives
            // dir (0,0,1) and angle θ. At angle 0, r is infinite and the components become NaN;
            // near π they depend heavily on rounding.
            dx = r * (m_M23 - m_M32);
            dy = r * (m_M31 - m_M13);
            dz = r * (m_M12 - m_M21);
            dir = new VD3(dx, dy, dz);
            
            // angle, dir and disp are assigned even when false is returned; the 1e-3 tolerance
            // checks only that dir is close to unit length.
            if (!(Math.Abs(1 - dir.Length()) <= eps))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="angle"></param>
        /// <param name="dir"></param>
        /// <param name="disp"></param>
        public Matr (double angle, VD3 dir, VD3 disp)
        {
            // Rodrigues rotation stored in row-vector form, so Apply turns points by +angle about
            // dir (right-hand rule); with dir (0,0,1) it equals ZRotation(angle). dir is used as
            // given and must already be unit length; EulerRotDecomposition recovers angle and dir
            // for angles in (0, π).
            double ct = Math.Cos(angle);
            double st = Math.Sin(angle);
            double nx,ny,nz;
            nx = dir.X;
            ny = dir.Y;
            nz = dir.Z;

            m_M11 = ct + (1 - ct) * nx * nx;
            m_M12 = (1 - ct) * nx * ny + st * nz;
            m_M13 = (1 - ct) * nx * nz - st * ny;
            m_M14 = 0;

            m_M21 = (1 - ct) * ny * nx - st * nz;
            m_M22 = ct + (1 - ct) * ny * ny;
            m_M23 = (1 - ct) * ny * nz + st * nx;
            m_M24 = 0;

            m_M31 = (1 - ct) * nz * nx + st * ny;
            m_M32 = (1 - ct) * nz * ny - st * nx;
            m_M33 = ct + (1 - ct) * nz * nz;
            m_M34 = 0;

            m_M41 = disp.X;
            m_M42 = disp.Y;
            m_M43 = disp.Z;
            m_M44 = 1;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public double DetRot()
        {
            // Determinant of the 3×3 part: 1 for a proper rotation, −1 if it contains a
            // reflection; a value of 1 alone does not show the rows are orthonormal, which Inverse
            // and ApplyInv need.
            return m_M11 * m_M22 * m_M33 -
                m_M11 * m_M23 * m_M32 -
                m_M12 * m_M21 * m_M33 +
                m_M12 * m_M23 * m_M31 +
                m_M13 * m_M21 * m_M32 -
                m_M13 * m_M22 * m_M31;
        }
    } // EO Matr;
} // EO name space

/*
 * Refines an old 3D marker base against tracker data and writes a comparison CSV and two updated
 * marker files. It matches the two marker sets, then fits a rigid correction plus a small
 * spherical distortion of the old coordinates. Process must run first, because every other method
 * reads the static fields it fills. MTrans is applied to tracker points, MCorr pairs matched
 * markers (column 0 old, column 1 tracker) and Corr holds the distortion. Each of 20 iterations
 * solves a linearised least-squares problem, folds the rigid part into MTrans through CorrectTrans
 * and adds the rest to Corr for ApplyCorr.
 */
using System;
using System.Collections.Generic;
using System.IO;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.markers.align
{
    public class ImproveBaseByLTracker
    {
        /// <summary>
        /// There are LMatr fitted parameters: 0..2 angular distortion, 3..4 range offsets, 5..7
        /// translation and 8..10 small rotation; index LMatr of a row holds the right-hand side.
        /// </summary>
        private static int LMatr = 11;
        private static int NSeg = 2;
        /// <summary>
        /// At this range the range correction rests fully on Corr[4].
        /// </summary>
        private static double dstep = 1e7;
        private const double RG = 206264.80624709636;
        private static double[] Corr;

        private static Matr MTrans;
        private static MarkerAA[,] MCorr;
        private static List<MarkerAA> OldBase;
        private static List<MarkerAA> LTBase;

        public static void Process(string _fOldBase, string _fLTData, string _foutname, out double[] _err)
        {
            bool qz;
            OldBase = io.MarkerIO.ReadMarkerFile(_fOldBase, "mrk", 0, out qz);
            LTBase = io.MarkerIO.ReadMarkerFile(_fLTData, "txt", 0, out qz);
            Constell3DReport cr;
            MTrans = Constellations3D.FindBestTrans(LTBase.ToArray(), OldBase.ToArray(), 50000, 0, false, qz,
                                                    out cr, out MCorr);

            // A null transform means no match, so _err is null and no file is written.
            if (MTrans == null)
            {
                Console.WriteLine("Can't align markers");
                _err = null;
                return;
            }
            // After inversion MTrans is applied to tracker points, which are then compared with
            // corrected old points.
            MTrans = MTrans.Inverse();
            int NM = MCorr.GetLength(0);
            Console.WriteLine("{0} markers in free matching detected", NM);

            // Corr starts at zero, so in the first step ApplyCorr leaves the old points unchanged.
            // Only indices 0..4 ever change, so the final print shows zeros for 5..10.
            Corr = new double[LMatr + 1];
            for (int step = 0; step < 20; step++)
            {
                var A = new SQMatr(LMatr);
                // The row buffers are reused for all points of a step, and cells never written
                // stay zero; for example, the phi term never enters the Z row.
                double[] ln_x = new double[LMatr + 1];
                double[] ln_y = new double[LMatr + 1];
                double[] ln_z = new double[LMatr + 1];
                for (int i = 0; i < NM; i++)
                {
                    var p1 = MTrans.Apply1(MCorr[i, 1].Point3D);
                    var p2 = ApplyCorr(MCorr[i, 0].Point3D);

                    double r2 = MyMath.pyth(p1.X, p1.Y);
                    double r = MyMath.pyth(p1.Z,r2);
                    double TT = Math.Atan2(r2, -p1.Z);


                    // These are the translation and rotation columns; the rotation entries are the
                    // components of omega × p1 with omega = (col 8, col 9, col 10) when NSeg = 2.
                    ln_x[3 + NSeg] = -1;
                    ln_x[7 + NSeg] = p1.Z;
                    ln_x[8 + NSeg] = -p1.Y;

                    ln_y[4 + NSeg] = -1;
                    ln_y[6 + NSeg] = -p1.Z;
                    ln_y[8 + NSeg] = p1.X;

                    ln_z[5 + NSeg] = -1;
                    ln_z[6 + NSeg] = p1.Y;
                    ln_z[7 + NSeg] = -p1.X;

                    // The range columns split a unit range change between Corr[3] and Corr[4] by r
                    // / dstep: at r = 2.5e6 the weights are 0.75 and 0.25.
                    double iw = r / dstep;
                    ln_x[3] = (1 - iw) * p1.X / r;
                    ln_x[4] = iw * p1.X / r;

                    ln_y[3] = (1 - iw) * p1.Y / r;
                    ln_y[4] = iw * p1.Y / r;

                    ln_z[3] = (1 - iw) * p1.Z / r;
                    ln_z[4] = iw * p1.Z / r;

                    double sth = Math.Sin(TT);
                    double st2 = Math.Sin(2 * TT);
                    // t1 = X cot(theta) is dX/dtheta for ApplyCorr's spherical form, and a = r
                    // sin(theta) is dZ/dtheta; columns 0..2 are these partials times sin(theta) or
                    // sin(2 theta), evaluated at p1.
                    double t1 = p1.X * Math.Tan(Math.PI / 2 - TT); ;
                    double tn2 = p1.Y * Math.Tan(Math.PI / 2 - TT); ;
                    double a = r * sth;

                    ln_x[0] = t1 * sth;
                    ln_y[0] = tn2 * sth;
                    ln_z[0] = a * sth;

                    ln_x[1] = t1 * st2;
                    ln_y[1] = tn2 * st2;
                    ln_z[1] = a * st2;

                    ln_x[2] = -p1.Y * st2;
                    ln_y[2] = p1.X * st2;


                    // The right-hand side is the gap between the transformed tracker point and the
                    // corrected old point.
                    ln_x[LMatr] = p1.X - p2.X;
                    ln_y[LMatr] = p1.Y - p2.Y;
                    ln_z[LMatr] = p1.Z - p2.Z;

                    A.AddLine(ln_x, 1.0);
                    A.AddLine(ln_y, 1.0);
                    A.AddLine(ln_z, 1.0);

                }
                // Weak rows with weight 0.01 and a zero right-hand side pull the two range offsets
                // toward zero.
                for (int i = 0; i < NSeg; i++)
                {
                    var p = new double[LMatr + 1];
                    p[i + 3] = 1;
                    A.AddLine(p, 0.01);
                }

                // The solved parameters are read back from ln_x.
                A.GetBest(ln_x);
                for (int i = 0; i < LMatr; i++)
                {
                    // The angular parameters (0..2 and 8..10) are scaled by RG for printing.
                    Console.Write("{0:F3} ", i < 3 || i >= NSeg + 6 ? ln_x[i] * RG : ln_x[i]);
                }
                Console.WriteLine();
                // The rigid part enters MTrans now, so the next step linearises around the updated
                // transform; only the distortion parameters accumulate.
                CorrectTrans(ln_x);

                for (int i = 0; i < NSeg + 3; i++)
                    Corr[i] += ln_x[i];
            }
            Console.Write("Result corr:");
            for (int i = 0; i < LMatr; i++)
            {
            	Console.Write(" {0:F3}", i < 3 || i >= NSeg + 6 ? Corr[i] * RG : Corr[i]);
            }
            Console.WriteLine();

            SaveCSV(_foutname + ".csv", out _err);
            UpdateMrk(_fOldBase, _foutname + "_strict.mrk", true);
            UpdateMrk(_fOldBase, _foutname + "_weak.mrk", false);
        }

        /// <summary>
        /// Copies the old marker file line by line, replacing columns 3..5 with rounded new
        /// coordinates and joining fields with tabs. In strict mode a matched marker takes its
        /// transformed tracker position; otherwise it takes the corrected old position of the
        /// marker with the same name.
        /// </summary>
        private static void UpdateMrk(string _old, string _new, bool _qstrict)
        {
            var sr = new StreamReader(_old);
            var sw = new StreamWriter(_new);
            sw.NewLine = "\r\n";
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                var v = line.Split(new char[] { ' ', '\t' });
                // An empty line splits into one field, so v.Length is tested first and line[0] is
                // never read for it.
                if (v.Length < 6 || line[0] == '#' || line[0] == ' ')
                {
                    sw.WriteLine(line);
                    continue;
                }
                VD3 pt;
                bool q_found = false;
                if (_qstrict)
                {
                    int corr_id = FindCorrPt(v[0], 0);
                    if (corr_id >= 0)
                    {
                        pt = MTrans.Apply1(MCorr[corr_id, 1].Point3D);
                        q_found = true;
                    }
                    else
                        pt = new VD3();
                }
                else
                {
                    pt = new VD3();
                }

                // If no old marker has this name, pt keeps the value assigned above.
                if (!q_found)
                {
                    foreach (var marker in OldBase)
                        if (marker.Name == v[0])
                        {
                            pt = ApplyCorr(marker.Point3D);
                            break;
                        }
                }

                string new_line = string.Format("{0}\t{1}\t{2}\t{3:F0}\t{4:F0}\t{5:F0}",
                                                      v[0], v[1], v[2], pt.X, pt.Y, pt.Z);
                for (int i = 6; i < v.Length; i++)
                    new_line += "\t" + v[i];
                sw.WriteLine(new_line);
            }

            // print the new markers
            foreach (var marker in LTBase)
            {
                // Only tracker markers absent from MCorr column 1 are appended, mapped through
                // MTrans and prefixed with $$.
                if (FindCorrPt(marker.Name, 1) < 0)
                {
                    var pt = MTrans.Apply1(marker.Point3D);
                    string new_line = string.Format("$${0}\tRectangular\t-65536\t{1:F0}\t{2:F0}\t{3:F0}\t0\t0\t0\t0\t0\t0\t0",
                                                          marker.Name, pt.X, pt.Y, pt.Z);
                    sw.WriteLine(new_line);
                }
            }

            sr.Close();
            sw.Close();
        }
        /// <summary>
        /// Returns the index of the first MCorr row whose column ind (0 old, 1 tracker) has this
        /// name, or -1.
        /// </summary>
        static int FindCorrPt(string name, int ind)
        {
            for (int i = 0; i < MCorr.GetLength(0); i++)
                if (name == MCorr[i, ind].Name)
                    return i;
            return -1;
        }

        static void SaveCSV(string _fn, out double[] _err)
        {
            // _err[0] and _err[1] are the RMS and maximum tracker-to-new distances, and _err[2]
            // and _err[3] are the RMS and maximum old-to-new distances, over matched markers only.
            _err = new double[4];
            int nn = 0;
            var sw = new StreamWriter(_fn);
            sw.NewLine = "\r\n";
            sw.WriteLine("Name,Old_X,Old_Y,Old_Z,New_X,New_Y,New_Z,LT_X,LT_Y,LT_Z,dist(OLd..New),dist(LT..New)");
            for (int i = 0; i < MCorr.GetLength(0); i++)
            {
                string name = MCorr[i, 0].Name;
                var oldp = MCorr[i, 0].Point3D;
                var newp = ApplyCorr(oldp);
                var ltp = MTrans.Apply1(MCorr[i, 1].Point3D);
                double d1 = oldp.Dist(newp), d2 = ltp.Dist(newp);
                sw.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}",
                    name, oldp.X, oldp.Y, oldp.Z, newp.X, newp.Y, newp.Z, ltp.X, ltp.Y, ltp.Z, d1, d2);

                // calculate statistics
                _err[0] += d2 * d2;
                _err[1] = Math.Max(_err[1], d2);

                _err[2] += d1 * d1;
                _err[3] = Math.Max(_err[3], d1);

                nn++;
            }
            _err[0] = Math.Sqrt(_err[0] / nn);
            _err[2] = Math.Sqrt(_err[2] / nn);

            // print the unmatched markers
            foreach (var marker in OldBase)
            {
                bool found = false;
                for (int i = 0; i < MCorr.GetLength(0); i++)
                    if (marker.Name == MCorr[i, 0].Name)
                    {
                        found = true;
                        break;
                    }
                // Unmatched old markers get their corrected position, with the tracker columns
                // left blank.
                if (!found)
                {
                    var oldp = marker.Point3D;
                    var newp = ApplyCorr(oldp);
                    double d1 = oldp.Dist(newp);
                    sw.WriteLine("{0},{1},{2},{3},{4},{5},{6},,,,{7},",
                        marker.Name, oldp.X, oldp.Y, oldp.Z,
                             newp.X, newp.Y, newp.Z, d1);
                }                
            }
            sw.Close();
        }

        /// <summary>
        /// Builds a 4x4 matrix with the translation in row 3 and the linearised rotation I + skew
        /// in the 3x3 block. Gram-Schmidt then orthonormalises rows 0..2 so the block is a true
        /// rotation before it is composed with MTrans.
        /// </summary>
        static void CorrectTrans(double[] lnx)
        {
            double[,] T = new double[4, 4];
            T[0, 0] = T[1, 1] = T[2, 2] = T[3, 3] = 1;
            T[3, 0] = lnx[NSeg + 3];
            T[3, 1] = lnx[NSeg + 4];
            T[3, 2] = lnx[NSeg + 5];
            T[2, 1] = lnx[NSeg + 6];
            T[0, 2] = lnx[NSeg + 7];
            T[1, 0] = lnx[NSeg + 8];
            T[1, 2] = -T[2, 1];
            T[2, 0] = -T[0, 2];
            T[0, 1] = -T[1, 0];

            for (int i = 0; i < 3; i++)
            {
                double s = MyMath.pyth(T[i, 0], T[i, 1], T[i, 2]);
                T[i, 0] /= s;
                T[i, 1] /= s;
                T[i, 2] /= s;
                for (int j = i + 1; j < 3; j++)
                {
                    s = T[i, 0] * T[j, 0] + T[i, 1] * T[j, 1] + T[i, 2] * T[j, 2];
                    T[j, 0] -= s * T[i, 0];
                    T[j, 1] -= s * T[i, 1];
                    T[j, 2] -= s * T[i, 2];
                }
            }

            MTrans = MTrans * new Matr(T);
        }

        /// <summary>
        /// Converts the point to spherical form, with theta measured from the -Z axis (a point on
        /// -Z has theta 0) and phi as the azimuth. It shifts range, theta and phi by the Corr
        /// terms, then converts back.
        /// </summary>
        static VD3 ApplyCorr(VD3 pt1)
        {
            double r2 = MyMath.pyth(pt1.X, pt1.Y);
            double r = MyMath.pyth(pt1.Z, r2);
            double theta = Math.Atan2(r2, -pt1.Z);
            double phi = Math.Atan2(pt1.Y, pt1.X);

            double iw = r / dstep;
            r = r + (1 - iw) * Corr[3] + iw * Corr[4];

            double sth = Math.Sin(theta);
            double st2 = Math.Sin(2 * theta);

            theta += Corr[0] * sth + Corr[1] * st2; ;
            phi += Corr[2] * st2;


            double a = Math.Sin(theta), b = Math.Cos(theta), c = Math.Cos(phi), d = Math.Sin(phi);
            return new VD3(a * c * r, a * d * r, -b * r);
        }
    }
}

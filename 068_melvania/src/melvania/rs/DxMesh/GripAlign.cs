/*
 * Builds a rigid transform that carries up to three moving points onto their matching fixed
 * points. One point gives only a translation. Two points also turn the first-to-second direction
 * onto its fixed counterpart. Three points also match the plane normal. Each point set yields an
 * orthonormal frame (direction R, normal N, side S), and the result is: shift the moving origin to
 * zero, rotate the moving frame into the fixed frame, then shift to the fixed origin.
 */
using Microsoft.DirectX;

namespace melvania.rs.DxMesh
{
    class GripAlign
    {

        /// <summary>
        /// Gets a vector perpendicular to arg by zeroing its smallest-magnitude component and
        /// swapping the other two, negating one. For example, (1,2,3) gives (0,3,-2), whose dot
        /// product with arg is 0+6-6=0.
        /// </summary>
        static Vector3 GetOrt(ref Vector3 arg, bool qnorm)
        {
            Vector3 result = new Vector3();
            double axabs = System.Math.Abs(arg.X);
            double ayabs = System.Math.Abs(arg.Y);
            double azabs = System.Math.Abs(arg.Z);

            if (axabs < ayabs && axabs < azabs)
            {
                result.X = 0;
                result.Y = arg.Z;
                result.Z = -arg.Y;
            }
            else if (ayabs < azabs)
            {
                result.Y = 0;
                result.X = arg.Z;
                result.Z = -arg.X;
            }
            else
            {
                result.Z = 0;
                result.X = arg.Y;
                result.Y = -arg.X;
            }
            if (qnorm)
            {
                Vector3 res = Vector3.Normalize(result);                
                result = res;
            }
            return result;
        }

        public static Matrix FindTransform(Vector3[] FixPts, Vector3[] MovPts, bool UseBestFit)
        {
            int npoints = System.Math.Min(FixPts.Length, MovPts.Length);

            if (npoints < 1) return Matrix.Identity;

            //Produce translations
            Vector3 tr = melvania.dx.DxControl.DXUtils.Minus(FixPts[0], MovPts[0]);

            Vector3 MovR = new Vector3();
            Vector3 FixR = new Vector3();
            Vector3 MovN = new Vector3();
            Vector3 FixN = new Vector3();

            Matrix S = Matrix.Translation(tr.X, tr.Y, tr.Z);
            float absmr,absfr;
            if (npoints > 1)
            {
                MovR = melvania.dx.DxControl.DXUtils.Minus(MovPts[1], MovPts[0]);
                FixR = melvania.dx.DxControl.DXUtils.Minus(FixPts[1], FixPts[0]);
                absmr = MovR.Length();
                absfr = FixR.Length();
                // A repeated point gives no direction, so the result falls back to translation
                // only.
                if (absmr == 0 || absfr == 0) npoints = 1;
                melvania.dx.DxControl.DXUtils.MulE(ref MovR, 1 / absmr);
                melvania.dx.DxControl.DXUtils.MulE(ref FixR, 1 / absfr);
            }

            Vector3 Delta, Fix;
            float absmn, absfn;
            if (npoints > 2 )
            {
                Delta = melvania.dx.DxControl.DXUtils.Minus(MovPts[2], MovPts[0]);
                Fix = melvania.dx.DxControl.DXUtils.Minus(FixPts[2], FixPts[0]);

                MovN = Vector3.Cross(MovR, Delta);
                FixN = Vector3.Cross(FixR, Fix);
                absmn = MovN.Length();
                absfn = FixN.Length();

                // A collinear third point gives a zero normal, so the code falls back to the
                // two-point case.
                if (absmn == 0 || absfn == 0) npoints = 2;
                melvania.dx.DxControl.DXUtils.MulE(ref MovN, 1 / absmn);
                melvania.dx.DxControl.DXUtils.MulE(ref FixN, 1 / absfn);
            }

            if (npoints == 1)
            {
                return S;
            }

            // Both frames share one normal: the axis that turns MovR into FixR (their cross
            // product), or any perpendicular of MovR when the two are parallel. The rotation is
            // therefore about that axis.
            if (npoints == 2 )
            {
                MovN = Vector3.Cross(MovR, FixR);
                if (MovN.Length() == 0)
                {
                    MovN = GetOrt(ref MovR, true);
                }
                Vector3 q = Vector3.Normalize(MovN);
                FixN = q;
                MovN = FixN;
            }

            Vector3 MovS = Vector3.Cross(MovR, MovN);
            Vector3 FixS = Vector3.Cross(FixR, FixN);

            //Produce rotation

            Matrix Rm_xyz = new Matrix();
            Matrix Rm_rns = new Matrix();

            // For row vectors, Rm_rns has the moving axes as columns and maps them to unit x, y
            // and z. Rm_xyz has the fixed axes as rows and maps unit x, y and z onto them.
            Rm_xyz.M11 = FixR.X;  Rm_xyz.M21 = FixN.X;  Rm_xyz.M31 = FixS.X;  Rm_xyz.M14 = 0;
            Rm_xyz.M12 = FixR.Y;  Rm_xyz.M22 = FixN.Y;  Rm_xyz.M32 = FixS.Y;  Rm_xyz.M24 = 0;
            Rm_xyz.M13 = FixR.Z;  Rm_xyz.M23 = FixN.Z;  Rm_xyz.M33 = FixS.Z;  Rm_xyz.M34 = 0;
            Rm_xyz.M41 = Rm_xyz.M42 = Rm_xyz.M43 = 0;
            Rm_xyz.M44 = 1;

            Rm_rns.M11 = MovR.X;  Rm_rns.M12 = MovN.X;  Rm_rns.M13 = MovS.X;  Rm_rns.M14 = 0;
            Rm_rns.M21 = MovR.Y;  Rm_rns.M22 = MovN.Y;  Rm_rns.M23 = MovS.Y;  Rm_rns.M24 = 0;
            Rm_rns.M31 = MovR.Z;  Rm_rns.M32 = MovN.Z;  Rm_rns.M33 = MovS.Z;  Rm_rns.M34 = 0;
            Rm_rns.M41 = Rm_rns.M42 = Rm_rns.M43 = 0;
            Rm_rns.M44 = 1;

            Matrix X = new Matrix();
            X = Matrix.Multiply(Rm_rns, Rm_xyz);

            // A row vector is shifted by -MovPts[0], rotated, then shifted to FixPts[0]. The first
            // S is used only for the one-point return.
            S = Matrix.Translation(-MovPts[0].X, -MovPts[0].Y, -MovPts[0].Z);

            Rm_rns = Matrix.Multiply(S, X);

            S = Matrix.Translation(FixPts[0].X, FixPts[0].Y, FixPts[0].Z);
            X = Matrix.Multiply(Rm_rns, S);

            return X;
        }

    }
}

/*
 * RotateVector returns Ax·((Ax CMul vec)(1 − cx)) + vec·cx + (Ax VecMul vec)·sx, the Rodrigues
 * form, with cx and sx the cosine and sine of the turn; the point versions subtract Or first and
 * add it back after.
 */
using norlania.lib.math.geom;

namespace melvania.CorrLib
{
    public class VD3Math
    {
        public static VD3 RotateVector(VD3 vec, VD3 Ax, double cx, double sx)
        {
            double a = Ax.CMul(vec);
            VD3 t = Ax.VecMul(vec);
            return Ax * (a * (1.0 - cx)) + vec * cx + t * sx;
        }

        public static VD3 RotatePoint(VD3 pt, VD3 Ax, VD3 Or, double cx, double sx)
        {
            return RotateVector(pt - Or, Ax, cx, sx) + Or;
        }

        public static VD3 ReflectVector(VD3 vec, VD3 Nrm)
        {
            return Nrm * (-2.0 * vec.CMul(Nrm)) + vec;
        }

        public static VD3 ReflectPoint(VD3 pt, VD3 Nrm, VD3 Or)
        {
            return ReflectVector(pt - Or, Nrm) + Or;
        }
    }
}

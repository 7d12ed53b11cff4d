using norlania.lib.math.geom;

namespace melvania.CorrLib {
 public class VD3Math {
 /// <summary>
 /// Rodrigues rotation; Ax must be unit and cx, sx the cosine and sine of one angle, or the result
 /// is scaled.
 /// </summary>
 public static VD3 RotateVector(
	VD3 vec,
	VD3 Ax, double cx, double sx // unit !!!
	) {
	double vl = Ax.CMul(vec);
	VD3 crs = Ax.VecMul(vec);
	return Ax*(vl*(1.0-cx))+vec*cx+crs*sx;
 }
 public static VD3 RotatePoint(
	VD3 pt,
	VD3 Ax, VD3 Or, double cx, double sx // unit !!!
	) { return RotateVector(pt-Or, Ax, cx, sx)+Or; }
 /// <summary>
 /// Mirrors vec across the plane with normal Nrm; (1,1,0) with Nrm (0,1,0) gives (1,-1,0).
 /// </summary>
 public static VD3 ReflectVector(VD3 vec, VD3 Nrm) {
	// assumes that the Nrm is unit !!!
	// the result hopefully looks into the other half space
	return Nrm*(-2.0*vec.CMul(Nrm))+vec;
 }
 /// <summary>
 /// Reflects about the plane through Or by shifting to Or, reflecting, and shifting back.
 /// </summary>
 public static VD3 ReflectPoint(
         VD3 pt, VD3 Nrm, VD3 Or) {
         return ReflectVector(pt-Or, Nrm)+Or;
    }
 }
}

using melvania.lib.Interfaces;

using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.CorrLib {
 /// <summary>
 /// Identity deflector: points and angles pass through unchanged, so the projection plane is the
 /// canonical frame itself.
 /// </summary>
 public class FixedRayDeflector : IRayDeflector, IProjPoint, IFixedRayDeflectorSetter, IRayDeflectorSetter {
	// -------- IRayDeflector members --------
	public void ToProj(ref VD3 pt, out VD3 res) { res = pt; } // pt on Proj
	public void FromProj(ref VD3 prj, out VD3 pt) { pt = prj; }
	public void ToAngRI(int ax, int ay, out int dax, out int day)
		{ dax = day = 0; }
	public void GetCanonAngles(int ax, int ay,
		out int dax, out int day) {
		dax = ax;
		day = ay;
	}
	/// <summary>
	/// The normal is always +Z with zero error, whatever angles are given.
	/// </summary>
	public VD3 GetNorm(double z, double x, double y, // between canon angles
		double dx, double dy, // in canon angles
		out double dq) { // error
		dq = 0;
		return new VD3(0,0,1);
	}
	public VD3 BackCalc1(VD3 pt, int medpan) { return new VD3(); }
	/// <summary>
	/// Never finds a solution: returns false with all outputs zeroed, so callers must check the
	/// result.
	/// </summary>
	public bool BackCalc(// the Refl is calculated opposite way
		bool pass,
		double u, double v, double z, // point to which the ray s aimed
		out double ap, out double am, // angs in canon ref system
		out double _d // distance to the reflector
		) { ap = am = _d = 0; return false; }
	/// <summary>
	/// Only points with negative Z count as valid, which matches GetPointByFS placing points along
	/// -Z.
	/// </summary>
	public bool GoodPoint(ref VD3 pt) { return pt.Z < 0; }
	public void Close() { ; }

	/// <summary>
	/// No marker angles exist, so callers get null rather than an empty array.
	/// </summary>
	public int[] GetMarkerAngles() { return null; }
	public bool IsPanInverted() { return false; }
	public bool IsMirrorInverted() { return false; }
	public double VAspect() { return 1.0; }
	public double HAspect() { return 1.0; }
	/// <summary>
	/// The angles are ignored; d = 5 gives (0, 0, -5).
	/// </summary>
	public VD3 GetPointByFS(int aF, int aS, double d) {
		return new VD3(0, 0, -d);
	} // at the distance <d> from canon Orig in the direction of ang
	public double GetAX() { return 0; }
	public bool HavePanZero() { return false; }
	public double GetAY() { return 0; }
	public IRayDeflector Primary() { return this; }
 }
}

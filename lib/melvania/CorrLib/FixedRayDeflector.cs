/*
 * Implements the deflector interfaces as a fixed beam with no mirror geometry. Projections are
 * identity, angle corrections are zero and canonical angles pass through unchanged. The normal is
 * always +Z with dq of 0. Marker angles are null, both aspects are 1, nothing is inverted, there
 * is no pan zero, and Primary returns this same object.
 */
using melvania.lib.Interfaces;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.CorrLib
{
    public class FixedRayDeflector : IRayDeflector, IProjPoint, IFixedRayDeflectorSetter, IRayDeflectorSetter
    {
        public void ToProj(ref VD3 pt, out VD3 res) { res = pt; }
        public void FromProj(ref VD3 prj, out VD3 pt) { pt = prj; }

        public void ToAngRI(int ax, int ay, out int dax, out int day) { dax = day = 0; }
        public void GetCanonAngles(int ax, int ay, out int dax, out int day) { dax = ax; day = ay; }
        public VD3 GetNorm(double z, double x, double y, double dx, double dy, out double dq) { dq = 0.0; return new VD3(0, 0, 1); }

        public VD3 BackCalc1(VD3 pt, int medpan) { return new VD3(); }
        /// <summary>
        /// Back-calculation never succeeds here: every output is zeroed and false is returned, so
        /// callers must check the result.
        /// </summary>
        public bool BackCalc(bool pass, double u, double v, double z, out double ap, out double am, out double _d) {
            ap = am = _d = 0.0;
            return false;
        }
        /// <summary>
        /// Only points with negative Z count as good; a Z of exactly 0 is rejected.
        /// </summary>
        public bool GoodPoint(ref VD3 pt) { return pt.Z < 0.0; }
        public void Close() { }

        public int[] GetMarkerAngles() { return null; }

        #region IRayDeflector Members

        public bool IsPanInverted() { return false; }
        public bool IsMirrorInverted() { return false; }
        public double VAspect() { return 1; }
        public double HAspect() { return 1; }
        /// <summary>
        /// Ignores both angles: the point always lies at distance d along the negative Z axis.
        /// </summary>
        public VD3 GetPointByFS(int aF, int aS, double d) { return new VD3(0,0,-d); }

        #endregion




        #region IRayDeflector Members

        public double GetAX()
        {
            return 0.0;
        }

        public bool HavePanZero()
        {
            return false;
        }

        public double GetAY()
        {
            return 0.0;
        }

        public IRayDeflector Primary()
        {
            return this;
        }

        #endregion
    }
}

using System.Collections.Generic;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.markers.align
{
    public partial class MarkersCorrSet
    {
        /// <summary>
        /// Index of the marker of _list closest to pt, or -1 when none is nearer than _lim.
        /// </summary>
        static int Find3DPt(VD3 pt, List<MarkerAA> _list, double _lim)
        {
            double r;
            int idx;
            MarkerAA.GetClosest(_list, pt, out r, out idx);
            return r < _lim ? idx : -1;
        }

        /// <summary>
        /// Spherical point (two deflector angles and the pan) of pt for the given pass, as in
        /// InitByBase; an empty vector when the deflector cannot reach pt.
        /// </summary>
        static VD3 GetSpt(VD3 pt, melvania.lib.Interfaces.IRayDeflector _defl, bool pass)
        {
            double beta, ome, phi;
            MyMath.ToSphere(pt.X, pt.Y, pt.Z, out beta, out ome, out phi);
            double y, z, s;
            if (!_defl.BackCalc(pass, ome, phi, beta, out y, out z, out s)) return new VD3();
            return new VD3(y, z, s);
        }
    }
}

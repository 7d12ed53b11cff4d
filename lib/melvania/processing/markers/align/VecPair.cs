/*
 * Holds one weighted pair of a fixed and a moving 3D vector.
 */
using norlania.lib.math.geom;

namespace melvania.processing.markers.align
{
    class VecPair
    {
        internal VD3 fix;
        internal VD3 mov;
        internal double W;
    }
}

/*
 * Integer angle helpers: a plain range test, a wrap-around range test and a half-open overlap
 * test. Angles are moved into the 2^28-wide window that starts at a margin, since masking with
 * 0x0FFFFFFF keeps differences modulo 2^28.
 */
namespace melvania.processing.mflib.common {

public class AngleMath {
    public const int PAN_BACKSTEP = 1491308;

    private AngleMath() { }

    public static bool AngleInside(int a, int x, int y) { // x <= y — circularity is deemed short
        return x == y || (x <= a && a <= y);
    }

    public static bool AngleInsideCircular(int a, int x, int y) { // x <= y — circularity is deemed short
        return x == y || ((a - x & 0x0FFFFFFF) <= (y - x & 0x0FFFFFFF));
    }

    public static bool Intersects(int a1, int b1, int a2, int b2) {
        return (a1 < b2) && (a2 < b1);
    }

    public static int MoveToSegment(int ang, int marg) {
        // Example: marg = 100, ang = 50 gives (50 - 100) & 0x0FFFFFFF = 268435406, so the result
        // is 268435506.
        return marg + (ang - marg & 0x0FFFFFFF);
    }

    public static int Move32bitToSegment(int ang, int dang, int marg) {
        // The low four bits of ang are dropped before dang is added, and the window starts
        // PAN_BACKSTEP below marg.
        return MoveToSegment((ang >> 4) + dang, marg - PAN_BACKSTEP);
    }
}

}

/*
 * A callback shape that takes four double values: bx, by, sx and sy.
 */
namespace melvania.lib.Streaming {
    public delegate void PointDelegate(double bx, double by, double sx, double sy);
}

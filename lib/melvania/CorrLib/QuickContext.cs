/*
 * QuickContext carries a shift and the xtalk and backxtalk PhasePT values. PhasePT is an X/Y pair
 * whose amplitude is its length and whose phase comes from MyMath.GetPhase(Y, X). AmpDistPT pairs
 * an amplitude with a distance.
 */
using System;
using norlania.lib.math.geom;

namespace melvania.CorrLib
{
    public class QuickContext
    {
        public double shift;
        public PhasePT xtalk;
        public PhasePT backxtalk;
    }

    public struct PhasePT
    {
        public double X,Y;
        public PhasePT(double _X, double _Y)
        {
            X = _X; Y = _Y;
        }
        public static PhasePT Zero { get { return new PhasePT(0, 0); } }
        public double Ampl()
        {
            // Euclidean length: (3, 4) gives 5.
            return Math.Sqrt(X * X + Y * Y);
        }
        public double Phase()
        {
            return norlania.lib.math.MyMath.GetPhase(Y, X);
        }

    }

    public struct AmpDistPT
    {
        public double Amp, Dist;
        public AmpDistPT(double _Amp, double _Dist)
        {
            Amp = _Amp;
            Dist = _Dist;
        }
    }
}

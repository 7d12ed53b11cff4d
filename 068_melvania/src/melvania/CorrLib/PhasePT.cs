/*
 * Holds a point as X and Y parts, giving its amplitude as the vector length and its phase through
 * MyMath.
 */
using System;

using norlania.lib.math;

namespace melvania.CorrLib {
 public struct PhasePT {
  public double X;
  public double Y;
  public PhasePT(double _X, double _Y)
  { X = _X; Y = _Y; }
  public static PhasePT Zero { get { return new PhasePT(0,0); } }
  public double Ampl()
  { return Math.Sqrt(X*X+Y*Y); }
  public double Phase()
  { return MyMath.GetPhase(Y, X); }
 }
}

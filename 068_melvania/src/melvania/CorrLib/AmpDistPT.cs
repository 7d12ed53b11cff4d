/*
 * Pairs an amplitude value with a distance value in one plain struct.
 */
namespace melvania.CorrLib {
 public struct AmpDistPT {
  public double Amp, Dist;
  public AmpDistPT(
   double _Amp, double _Dist) { Amp = _Amp; Dist = _Dist; }
 }
}

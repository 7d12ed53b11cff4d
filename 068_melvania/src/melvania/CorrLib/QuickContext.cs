/*
 * Groups a shift value and two PhasePT values, xtalk and backxtalk, as public fields.
 */
namespace melvania.CorrLib {
 public class QuickContext {
  public double shift;
  public PhasePT xtalk;
  public PhasePT backxtalk;
 }
}

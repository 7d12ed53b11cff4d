/*
 * Plain data holder whose public numeric fields default to zero and TCorr to null.
 */
namespace melvania.CorrLib {
  public class RaysTiltData {
    public double	CoeffX = 0;
    public double	CoeffY = 0;
    public double	AngleX = 0;
    public double	AngleY = 0;
    public double	TDel = 0;
    public double[]	TCorr = null;
  }
}

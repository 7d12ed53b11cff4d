/*
 * Accumulates a series of PtInfo samples by summing their fields through Add, then turns the sums
 * into means and standard deviations with Div. Calls must come in that order: Add once per sample,
 * then Div with exactly the number of samples added. Phase is unwrapped against the previous
 * sample through SmoothPhase and NormCircle, so values near a cycle edge are not averaged across
 * the wrap. A shared empty instance stands in wherever a cast to this type fails.
 */
using System;
using norlania.lib.math;

namespace melvania.processing.mflib.work
{
  public class PtInfoStat : PtInfo
  {
    public double AmpDev;
    public double PhDev;
    protected static PtInfoStat nullvalue;
    protected int Count;
    protected double PrevPh;
    private double firstPh;

    public void Add(PtInfo p)
    {
      // Ph collects unwrapped phases, while RmPh sums only fractions of WL and is re-normalized in
      // Div.
      double smoothPh = this.SmoothPhase(p.Ph);
      double fracPh = norlania.lib.math.MyMath.Fraction(p.Ph, (double) PtInfoStat.WL);
      double fracRmPh = norlania.lib.math.MyMath.Fraction(p.RmPh, (double) PtInfoStat.WL);
      if (this.Count == 0)
        this.firstPh = fracPh;
      this.Ph += smoothPh;
      this.Amp += p.Amp;
      this.BxtCorr += p.BxtCorr;
      this.AmpDCorr += p.AmpDCorr;
      // Squares are summed so that Div can derive deviation as the square root of the mean square
      // minus the squared mean.
      this.AmpDev += p.Amp * p.Amp;
      this.PhDev += smoothPh * smoothPh;
      this.RmAmp += p.RmAmp;
      this.RmPh += fracRmPh;
      this.RmAmpDev += p.RmAmpDev;
      this.RmPhDev += p.RmPhDev;
      this.RmCorr += p.RmCorr;
      this.RmCorrA += p.RmCorrA;
      this.RmCorrTRC += p.RmCorrTRC;
      this.RmCorrTL += p.RmCorrTL;
      this.Temp += p.Temp;
      this.Beta += p.Beta;
      this.NBeta += p.NBeta;
      ++this.Count;
    }

    protected double SmoothPhase(double ph)
    {
      if (this.Count == 0)
      {
        this.PrevPh = ph;
        return this.PrevPh;
      }
      // With WL 1, PrevPh 0.9 and ph 0.1: current 0.1, previous -0.1, delta 0.2, so PrevPh becomes
      // 1.1 rather than jumping back.
      double current = this.NormCircle(ph / PtInfoStat.WL);
      double prevCycles = this.PrevPh / PtInfoStat.WL;
      double previous = this.NormCircle(prevCycles);
      double delta = current - previous;
      if (delta < -0.5)
        ++delta;
      else if (delta >= 0.5)
        --delta;
      this.PrevPh += delta * PtInfoStat.WL;
      return this.PrevPh;
    }

    protected double NormPhase(double ph)
    {
      return this.NormCircle(ph / PtInfoStat.WL) * PtInfoStat.WL;
    }

    protected double NormCircle(double p)
    {
      // Maps p into [-0.5, 0.5) cycles; for example, -0.7 gives 0.3 and 0.5 gives -0.5.
      if (p < 0.0)
      {
        p -= Math.Ceiling(p);
        if (p < -0.5)
          ++p;
      }
      else
      {
        p -= Math.Floor(p);
        if (p >= 0.5)
          --p;
      }
      return p;
    }

    public void Div(int n)
    {
      // A mismatched divisor throws, which stops a half-filled accumulator from being averaged.
      if (n != this.Count)
        throw new InvalidOperationException(string.Format("PtInfoStat: divider ({0}) does not match counter ({1})", (object) n, (object) this.Count));
      if (n == 0)
        return;
      this.Ph /= (double) n;
      this.Amp /= (double) n;
      this.BxtCorr /= (double) n;
      this.AmpDCorr /= (double) n;
      // Max guards against small negative results from rounding before the square root.
      this.AmpDev = Math.Sqrt(Math.Max(0.0, this.AmpDev / (double) n - this.Amp * this.Amp));
      this.PhDev = Math.Sqrt(Math.Max(0.0, this.PhDev / (double) n - this.Ph * this.Ph));
      this.RmAmp /= (double) n;
      this.RmPh = this.NormPhase(this.RmPh / (double) n);
      this.RmAmpDev /= (double) n;
      this.RmPhDev /= (double) n;
      this.RmCorr /= (double) n;
      this.RmCorrA /= (double) n;
      this.RmCorrTRC /= (double) n;
      this.RmCorrTL /= (double) n;
      this.Temp /= (double) n;
      // Beta is averaged over NBeta rather than n, and is left as a sum when NBeta is zero or
      // less.
      if (this.NBeta <= 0)
        return;
      this.Beta /= (double) this.NBeta;
    }

    static PtInfoStat()
    {
      PtInfoStat.nullvalue = new PtInfoStat();
    }

    public static PtInfoStat Null
    {
      get
      {
        return PtInfoStat.nullvalue;
      }
    }

    /// <summary>
    /// On failure the same shared Null instance is returned every time.
    /// </summary>
    public static PtInfoStat As(object x)
    {
      PtInfoStat ptInfoStat = x as PtInfoStat;
      if (ptInfoStat == null)
        return PtInfoStat.Null;
      return ptInfoStat;
    }
  }
}

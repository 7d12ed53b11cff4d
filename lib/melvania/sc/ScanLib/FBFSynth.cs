/*
 * Programs a frequency synthesizer by writing a register set derived from the multiplier to its
 * CBUS station. SetMulti asks the subclass for the raw data of the multiplier. SetCbus converts
 * that data with CBUSconv and writes each value to the parameter index taken from ParamNumbers,
 * retrying the whole sequence on failure. An error that remains after the retries is reported
 * through the error handler and turned into a false result.
 */
using System;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;
using melvania.sc.ScanStreaming;
using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{

  /// <summary>
  /// FSynth functional block implementation analog.
  /// Synthesizers are controlled via SPI
  /// </summary>
  public abstract class FBFSynth : CBUSFunctionalBlock
      , IFSynth
  {
    public IOscillator[] m_DOsc;
    protected int m_nR;
    protected FSynthRole m_Role;
    protected int m_nN;
    /// <summary>
    /// Defaults to 1. DividerK and Divider both reject zero or negative values, while m_nR stays 0
    /// until Divider is set.
    /// </summary>
    protected int m_nK = 1;
    public abstract void SetFSynthState(object c);
    public abstract FSynthType GetFSynthType();
    public abstract int[] Data(int N);
    public abstract int[] CBUSconv(int[] D);

    public int DividerK
    {
      get
      {
        return m_nK;
      }
      set
      {
        if (value <= 0)
          throw new System.ApplicationException("Bad divider value: " + value);
        m_nK = value;
      }
    }
    public virtual int Divider
    {
      get
      {
        return m_nR;
      }
      set
      {
        if (value <= 0)
          throw new System.ApplicationException("Bad divider value: " + value);
        m_nR = value;
      }
    }

    public override string GetInfo()
    {
      return string.Format("{0} / {1}", m_nN, m_nR);
    }
    public FBFSynth(CBUSStation st, FSynthRole _rl)
      : base(st)
    {
      m_Role = _rl;
    }
    public virtual bool SetMulti(int multi)
    {
      m_nN = multi;
      int[] D = Data(m_nN);
      // A null array from Data marks an unsupported multiplier; this exception goes straight to
      // the caller instead of being reported, and m_nN keeps the rejected value.
      if (D == null)
        throw new Exception(string.Format("Illegal multiplyer requested for {0}: {1}",
            name(), m_nN));
      try
      {
        SetCbus(name(), D);
      }
      catch (System.Exception e)
      {
        ModuleManager.ErrHandler.NotifyError(
          string.Format("SetFreq {0} error", Station.StationName),
            e, ErrorLevel.Error, ErrorLocation.Hardware, Station.StationAddress);
        return false;
      }
      return true;
    }
    public override string name()
    {
      return Station.StationName + "_FSynth";
    }
    public virtual void SetCbus(string name, int[] c)
    {
      int[] ConvD = CBUSconv(c);
      int[] RegIdx = ParamNumbers;
      int n = ConvD.Length;
      // Any failed write restarts from the first register. The post-decrement allows 8 restarts,
      // so 9 attempts in all, before the last exception is wrapped and thrown. ParamNumbers must
      // have at least as many entries as the converted data.
      int NtrialsLeft = 8;
      while (true)
      {
        try
        {
          for (int i = 0; i < n; i++)
            Station.SetParam(name, RegIdx[i], ConvD[i], 2);
        }
        catch (System.Exception e)
        {
          if (NtrialsLeft-- > 0) continue;
          throw new System.ApplicationException("Set frequency sequence failed", e);
        }
        break;
      }
    }
    /// <summary>
    /// This method MUST be overriden in inherited classes FS1,FS2,PLL
    /// </summary>
    public virtual int[] ParamNumbers
    {
      get
      {
        return null;
      }
    }
  }

}

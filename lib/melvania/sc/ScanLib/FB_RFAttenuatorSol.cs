/*
 * Exposes a bus-driven RF attenuator. FBRFAttenuator writes an attenuation code to its station
 * through the "A" parameter. CbusPrmRFA converts a raw value by keeping its low six bits and
 * passing them, with width 6, to Hwutil.ReverseBits.
 */
using melvania.sc.HWCore;
using melvania.lib.Interfaces;
using melvania.lib.Gen;
using melvania.lib.RelPRV;

namespace melvania.sc.ScanLib
{
  public class CbusPrmRFA : CBUSHParameter
  {
    public int num;
    public int bits;

    public CbusPrmRFA(CBUSParams _id, CBUSFunctionalBlock _fb, int number, int _bits)
      : base(_id, _fb)
    {
      ParameterOffset = number;
      this.bits = _bits;
    }
    /// <summary>
    /// Chains to the main constructor with bits fixed at 4.
    /// </summary>
    public CbusPrmRFA(CBUSParams _id, CBUSFunctionalBlock _fb, int number)
      : this(_id, _fb, number, 4)
    {
    }
    protected override int _ConvertValue()
    {
      // The 0x3f mask drops everything above bit 5, so raw 0x47 and 0x07 convert alike.
      return Hwutil.ReverseBits(_SValue & 0x3f, 6);
    }
  }

  public class FBRFAttenuator : CBUSFunctionalBlock, IRFAttenuator
  {
    #region VarDeclaration

    int m_prmn;
   
    #endregion

    public FBRFAttenuator(CBUSStation st, int prmn) : base(st)
    {
      FBlockSInitialized = true;
      m_prmn = prmn;
    }

    public override string Id
    {
      get { return Station.StationName + "_RFAttenuator"; }
    }

    public override string name()
    {
      return "RFAttenuatorControl" + Station.StationName;
    }

    #region IRFAttenuator Interface

    public void SetAttenuationCode(int code)
    {
      SetHParameter("A", code);
    }
    public int GetAttenuationCode()
    {
      return 0;
    }

    #endregion 
  }
}

/*
 * Builds a read-only view of one named configuration from a RelPrvContent. MFConfig finds the
 * configuration whose key matches and resolves its semicolon-separated operation mode keys to
 * OperationMode objects. It then flattens their frequencies into parallel arrays of pass-qualified
 * keys and values. Per-pass hardware settings are read on demand into ScanPass objects and pushed
 * into setter interfaces that are chosen by runtime type. PushInformation streams the whole
 * configuration into a ray-info setter in a fixed order that ends with Close. ZendenixApplyCor
 * copies or prints reflected properties, using "Specified" companion properties and per-type
 * default tables.
 */
using System;
using System.Linq;
using melvania.lib.Interfaces;
using melvania.lib.RelPRVClasses;


namespace melvania.lib.RelPRV
{
  #region Key processing code
  /// <summary>
  /// Filter keys used when reading per-pass data from the content; a null key fails every pattern
  /// except a null one.
  /// </summary>
  public class ProcessKeys
  {
    public string OpModeKey;
    public string FreqTypeKey;

    public ProcessKeys() { }

    public ProcessKeys(ProcessKeys arg)
    {
      OpModeKey = arg.OpModeKey;
      FreqTypeKey = arg.FreqTypeKey;
    }

    public bool CheckOpModeKey(string ptrn)
    {
      return KeyFits(OpModeKey, ptrn);
    }

    public bool CheckFreqTypeKey(string ptrn)
    {
      return KeyFits(FreqTypeKey, ptrn);
    }

    /// <summary>
    /// A null keyset means no restriction and matches even a null key. Otherwise the key must equal
    /// one ';'-separated entry exactly, case-sensitive and untrimmed. For example, "B" fits "A;B"
    /// but not "A; B", and an empty keyset matches only an empty key.
    /// </summary>
    public static bool KeyFits(string key, string keyset)
    {
      if (keyset == null)
        return true;
      if (key == null)
        return false;
      string[] sa = keyset.Split(';');
      foreach (string q in sa)
        if (q == key)
          return true;
      return false;
    }
  }
  #endregion Key processing code

  [System.Runtime.InteropServices.ComVisible(false)]
  public class RelPrvContentS : RelPrvContent
  {
    public RelPrvContentS(string fname, bool bchk) : base(fname, bchk)
    {
    }
  }


  /// <summary>   Defines the implementation of the IConfiguration Interface using the xPLPR_Info class  </summary>
  public class MFConfig : IPrvConfiguration
  {
    #region fields
    /// <summary>
    /// m_GivenPasses follows the order of the configuration's pass keys; m_passes and m_freqs are
    /// parallel arrays of length m_nfreq.
    /// </summary>
    private RelPrvContent m_prv;
    private ConfigurationType m_cfg;
    private OperationMode[] m_GivenPasses;
    // New Config methods
    private string[] m_passes;
    private double[] m_freqs;
    /// <summary>
    /// Set only to 0 in the constructor; PushInformation reports it as the central distance.
    /// </summary>
    private int m_zdis;
    private int m_nfreq;
    private int m_npass;
    private string ConfKey;
    #endregion fields

    /// <summary>
    /// Only the operation mode key is set; FreqTypeKey stays null until a caller narrows it.
    /// </summary>
    private ProcessKeys MakeKeys(OperationMode pass)
    {
      ProcessKeys pth = new ProcessKeys();
      pth.OpModeKey = pass.Key;
      return pth;
    }
    /// <summary>
    /// Here the frequency entry's own OpModeKey acts as the pattern, so an entry with a null
    /// OpModeKey applies to every pass. Hashtable.Add throws if two admitted entries share a
    /// FreqTypeKey.
    /// </summary>
    private System.Collections.Hashtable Freqs(ProcessKeys res)
    {
      System.Collections.Hashtable hashFreqs = new System.Collections.Hashtable();
      foreach (FrequencyType ft in m_prv.Content.OperationModes.FrequencyGroup.Frequency)
        if (res.CheckOpModeKey(ft.OpModeKey))
          hashFreqs.Add(ft.FreqTypeKey, ft.Value);
      return hashFreqs;
    }

    /// <summary>
    /// Returns null for an out-of-range index. The FillFreqState helpers use the result directly,
    /// so their ipass must be in range.
    /// </summary>
    private IPass GetIPath(int np)
    {
      if (np < 0 || np >= m_npass) return null;
      OperationMode path = m_GivenPasses[np];
      ScanPass pass = new ScanPass();
      ProcessKeys pkeys = MakeKeys(path);
      pass.BitGen18Params = m_prv.ReadBitGen18Params(pkeys);
      pass.LFreqParams = m_prv.ReadMultiFreqLParams(pkeys);
      pass.Heterodyne18Params = m_prv.ReadMultiHeter18Params(pkeys);
      // Without 18-series heterodyne data, the H-frequency and plain conversion parameters are
      // read. Otherwise only the 18-series conversion parameters are read, and HFreqParams stays
      // null.
      if (pass.Heterodyne18Params == null || pass.Heterodyne18Params.Length == 0)
      {
        pass.HFreqParams = m_prv.ReadMultiFreqHParams(pkeys);
        pass.ConvParams = m_prv.ReadMultiConvParams(pkeys);
      }
      else
      {
        pass.ConvParams = m_prv.ReadMultiConv18Params(pkeys);
      }
      pass.FSyntDivider = m_prv.FSyntDivider(pkeys);
      int wlen2;
      // WindowLength returns the primary length and gives the secondary one through the out
      // parameter.
      pass.WindowLength = m_prv.WindowLength(pkeys, out wlen2);
      pass.WindowLength2 = wlen2;
      pass.RefDividerA = m_prv.RefDividerA(pkeys);
      return pass;
    }

    /// <summary>
    /// The inner break stops at the first match within a group, but every group is scanned, so a
    /// match in a later group overwrites an earlier one. cfgKey must match some configuration, or
    /// m_GivenPasses stays null and the loop below fails.
    /// </summary>
    public MFConfig(string cfgKey, RelPrvContent prv)
    {
      ConfKey = cfgKey;
      m_prv = prv;

      foreach (ConfigurationGroupType cfgGrp in prv.Content.Configurations.ConfigurationGroup)
      {
        foreach (ConfigurationType cfg in cfgGrp.Configuration)
        {
          if (cfg.ConfKey == cfgKey)
          {
            m_cfg = cfg;
            string[] passKeys = Keys.Values(cfg.OpModeKey);
            m_npass = passKeys.Length;
            m_GivenPasses = new OperationMode[m_npass];

            // A pass key with no matching operation mode leaves a null slot, which fails when
            // NFreq is summed below.
            for (int i = 0; i < passKeys.Length; i++)
            {
              foreach (OpModeType path in prv.Content.OperationModes.OpModes)
              {
                if (path.OpModeKey == passKeys[i])
                {
                  m_GivenPasses[i] = new OperationMode(prv.Content, path);
                  break;
                }
              }
            }
            break;
          }
        }
      }

      m_zdis = 0;
      m_nfreq = 0;
      foreach (OperationMode aPath in m_GivenPasses)
      {
        m_nfreq += aPath.NFreq;
      }

      // ForProcessingOnly counts only when its Specified flag is set; when it is true, frequency
      // values are not looked up and m_freqs keeps 0.0 entries.
      bool fpo = m_cfg.ForProcessingOnlySpecified ? m_cfg.ForProcessingOnly : false;
      m_passes = new string[m_nfreq];
      m_freqs = new double[m_nfreq];
      int n = 0;
      for (int p = 0; p < m_npass; p++)
      {
        OperationMode path = m_GivenPasses[p];
        ProcessKeys pkeys = MakeKeys(path);
        System.Collections.Hashtable hfq = Freqs(pkeys);      //Freqs
        foreach (string fk in path.Freqs)
        {
          // The index n runs across all passes. Two passes with frequency keys A and B each give
          // m_passes = ["0.A", "0.B", "1.A", "1.B"].
          string opfk = p + "." + fk;
          m_passes[n] = opfk;
          if (fpo == false)
            m_freqs[n] = (Double)hfq[fk];
          n++;
        }
      }
    }

    /// <summary>   Property Wrapper cons the Operation Paths  </summary>
    public IOperationMode[] OperationModes
    {
      // Callers receive the same array instance, not a copy.
      get { return m_GivenPasses; }
    }

    public IPrvContent ScannerInfo
    {
      get { return m_prv; }
    }

    /// <summary>
    /// Keys come from the resolved OperationMode objects, in pass order.
    /// </summary>
    public string[] GetOpModeKeys()
    {
      string[] res = new string[m_GivenPasses.Length];
      int k = 0;
      foreach (OperationMode path in m_GivenPasses)
      {
        res[k++] = path.Key;
      }
      return res;
    }

    /// <summary>   Method that returns the number of passes  </summary>
    public int NPass()
    {
      return m_npass;
    }

    public IDeflectionInfo GetDeflectionInfo()
    {
      return m_prv.GetDeflInfo();
    }

    /// <summary>
    /// Returns a fresh copy, so callers cannot alter m_freqs.
    /// </summary>
    public double[] Freqs()
    {
      double[] q = new double[m_nfreq];
      for (int qq = 0; qq < m_nfreq; qq++)
        q[qq] = m_freqs[qq];
      return q;
    }

    /// <summary>
    /// nPath indexes the pass array directly and is not range-checked.
    /// </summary>
    public int GetCbusValue(int nPath, string cbus_name)
    {
      OperationMode path = m_GivenPasses[nPath];
      return path.GetCbusValue(cbus_name);
    }

    public System.Collections.Hashtable GetCbusParams(int nPath, string cbus_name)
    {
      OperationMode path = m_GivenPasses[nPath];
      return path.GetCbusParams(cbus_name);
    }

    /// <summary>   Property Wrapper counts the number of frequencies  </summary>
    public int NFreq()
    {
      return m_nfreq;
    }

    /// <summary>
    /// Order of calls: the counts first, then the amplitude settings and pass keys. Next comes one
    /// frequency setter per flattened frequency, where qq matches the m_passes index. The
    /// deflection, tilt, delay, camera and conversion data follow, and Close is called last.
    /// </summary>
    public void PushInformation(melvania.lib.Interfaces.IRayInfoExSetter ri)
    {
      ri.SetNFreq(m_npass, m_nfreq);
      m_prv.PushAmpResolveConf(ConfKey, ri);

      int qq = 0;
      ri.SetOpModes(Keys.Values(m_cfg.OpModeKey));

      for (int p = 0; p < m_npass; p++)
      {
        OperationMode path = m_GivenPasses[p];
        var pkeys = MakeKeys(path);
        melvania.lib.Interfaces.IRayCorrSetter fset;

        foreach (string fk in path.Freqs)
        {
          // The same key object is narrowed to one frequency type for each call in turn.
          pkeys.FreqTypeKey = fk;
          fset = ri.MakeFreqSetter(qq, m_passes[qq]);
          m_prv.PushSinglePassRayCorr(pkeys, fset);
          qq++;
        }
      }

      m_prv.PushDeflectionData(ri);
      m_prv.PushTiltSensorData(ri);
      m_prv.PushDelayData(ri);
      m_prv.PushCameraProcessingData(ri);
      {
        int wlen;
        int wlen2;
        // Window lengths are taken from the first pass only, so at least one pass must exist.
        wlen = m_prv.WindowLength(MakeKeys(m_GivenPasses[0]), out wlen2);
        double fcrystal = m_prv.GetFCrystal();
        ri.SetConvParams(wlen, wlen2, fcrystal);
        ri.SetFreqSet(m_cfg.AmbTypeKey);
        ri.SetCentralDistance(m_zdis);
        ri.Close();
      }
    }
    /// <summary>
    /// The first matching interface wins, so a setter that implements IFreqStateSetterHH never
    /// reaches the _Ex or H branches. Any other setter is cast to IFreqStateSetterBR18, and the
    /// cast throws if it does not implement that interface.
    /// </summary>
    public void FillFreqState(melvania.lib.Interfaces.IFreqStateSetter res, int ipass)
    {
      if (res is melvania.lib.Interfaces.IFreqStateSetterHH)
        FillFreqStateLHH((melvania.lib.Interfaces.IFreqStateSetterHH)res, ipass);
      else if (res is melvania.lib.Interfaces.IFreqStateSetterHH_Ex)
        FillFreqStateLHH_Ex((melvania.lib.Interfaces.IFreqStateSetterHH_Ex)res, ipass);
      else if (res is melvania.lib.Interfaces.IFreqStateSetterH)
        FillFreqStateLH((melvania.lib.Interfaces.IFreqStateSetterH)res, ipass);
      else
        FillFreqState18((melvania.lib.Interfaces.IFreqStateSetterBR18)res, ipass);
    }

    /// <summary>
    /// Expects the 18-series data to be present: BitGen18Params, ConvParams and Heterodyne18Params
    /// are used without null checks.
    /// </summary>
    private void FillFreqState18(melvania.lib.Interfaces.IFreqStateSetterBR18 res, int ipass)
    {
      IPass path = GetIPath(ipass);
      res.SetCommonData(m_prv.GetFCrystal(), path.RefDividerA, path.WindowLength);
      var bgp = path.BitGen18Params;
      res.SetBitGenParams(bgp.RateCoeff, bgp.LSeq, bgp.NFreq, bgp.GenType, bgp.NPeriods, bgp.Coeffs, bgp.BitSeq);
      foreach (var cp in path.ConvParams)
      {
        res.SetConvParams(cp.ID, cp.NPeriods);
      }
      foreach (var het in path.Heterodyne18Params)
      {
        int iosc = 0;
        // The oscillator name is compared in lower case, so "OSC2" gives 2, while a null or
        // unknown name gives 0.
        switch (het.Osc != null ? het.Osc.ToLower() : null) {
          case "osc0":
            iosc = 0;
            break;
          case "osc1":
            iosc = 1;
            break;
          case "osc2":
            iosc = 2;
            break;
        }
        res.SetHeterodyneParams(het.Id, het.Multiplier, path.FSyntDivider, het.DivK, iosc);
      }
    }

    /// <summary>
    /// Only the first H and first L parameter sets are used. The conversion entry with ID 0 goes to
    /// the LF setter with ADC1 only; every other ID goes to the HF setter with both ADCs.
    /// </summary>
    private void FillFreqStateLH(melvania.lib.Interfaces.IFreqStateSetterH res, int ipass)
    {
      IPass path = GetIPath(ipass);

      IHFreqParams[] hparams = path.HFreqParams;
      if (hparams != null && hparams.Length > 0)
      {
        IHFreqParams hp = hparams[0];
        res.SetSynthParams(hp.MultiplierS, hp.MultiplierH, path.FSyntDivider);
        res.SetSynthDivider(path.RefDividerA);
      }

      if (path.LFreqParams != null && path.LFreqParams.Length > 0)
      {
        ILFreqParams lp = path.LFreqParams[0];
        res.SetLowFreqParams(lp.RefDividerB, true);
      }
      if (path.ConvParams != null) foreach (IConvParams cp in path.ConvParams)
      {
        if (cp.ID == 0)
        {
          res.SetLFConvParams(cp.ID, path.WindowLength, cp.NPeriods, cp.ADC1);
        }
        else
        {
          res.SetHFConvParams(cp.ID, path.WindowLength, cp.NPeriods, cp.ADC0, cp.ADC1);
        }
      }
    }

    /// <summary>
    /// RoleS is "Signal" unless Osc is exactly "Osc1". An "Osc1" entry therefore lands in hp0 and
    /// every other entry in hp1, with later entries overwriting earlier ones.
    /// </summary>
    private void FillFreqStateLHH(melvania.lib.Interfaces.IFreqStateSetterHH res, int ipass)
    {
      IPass path = GetIPath(ipass);
      IHFreqParams hp1 = null;
      IHFreqParams hp0 = null;
      if (path.HFreqParams != null && path.HFreqParams.Length > 0)
      {
        foreach (IHFreqParams p in path.HFreqParams)
        {
          if (p != null)
          {
            if (p.RoleS == "Signal") hp1 = p; else hp0 = p;
          }
        }
      }

      // Synth slot 0 gets the signal entry with its DivK, and slot 1 gets the other entry with
      // DivK 0. A missing entry is sent as all zeros.
      if (hp1 != null)
      {
        res.SetSynthParams(0, hp1.MultiplierS, hp1.MultiplierH, path.FSyntDivider, hp1.DivK);
      }
      else
      {
        res.SetSynthParams(0, 0, 0, 0, 0);
      }
      if (hp0 != null)
      {
        res.SetSynthParams(1, hp0.MultiplierS, hp0.MultiplierH, path.FSyntDivider, 0);
      }
      else
      {
        res.SetSynthParams(1, 0, 0, 0, 0);
      }
      res.SetSynthDivider(path.RefDividerA);

      if (path.LFreqParams != null && path.LFreqParams.Length > 0)
      {
        ILFreqParams lp = path.LFreqParams[0];
        res.SetLowFreqParams(lp.RefDividerB, true);
      }
      if (path.ConvParams != null) foreach (IConvParams cp in path.ConvParams)
      {
        // Conversion IDs other than 0, 1 and 2 are ignored; IDs 1 and 2 map to HF slots 0 and 1.
        switch (cp.ID)
        {
          case 0:
            res.SetLFConvParams(cp.ID, path.WindowLength, cp.NPeriods, cp.ADC1);
            break;
          case 1:
            res.SetHFConvParams(0, cp.ID, path.WindowLength, cp.NPeriods, cp.ADC0, cp.ADC1);
            break;
          case 2:
            res.SetHFConvParams(1, cp.ID, path.WindowLength, cp.NPeriods, cp.ADC0, cp.ADC1);
            break;
        }
      }
    }
    /// <summary>
    /// Uses the same synth selection as FillFreqStateLHH, but falls back to the bit-sequence
    /// generator when no L parameters exist. Every conversion entry is passed on whatever its ID.
    /// </summary>
    private void FillFreqStateLHH_Ex(melvania.lib.Interfaces.IFreqStateSetterHH_Ex res, int ipass)
    {
      IPass path = GetIPath(ipass);
      IHFreqParams hp1 = null;
      IHFreqParams hp0 = null;
      if (path.HFreqParams != null && path.HFreqParams.Length > 0)
      {
        foreach (IHFreqParams p in path.HFreqParams)
        {
          if (p != null)
          {
            if (p.RoleS == "Signal") hp1 = p; else hp0 = p;
          }
        }
      }

      if (hp1 != null)
      {
        res.SetSynthParams(0, hp1.MultiplierS, hp1.MultiplierH, path.FSyntDivider, hp1.DivK);
      }
      else
      {
        res.SetSynthParams(0, 0, 0, 0, 0);
      }
      if (hp0 != null)
      {
        res.SetSynthParams(1, hp0.MultiplierS, hp0.MultiplierH, path.FSyntDivider, 0);
      }
      else
      {
        res.SetSynthParams(1, 0, 0, 0, 0);
      }
      res.SetSynthDivider(path.RefDividerA);

      if (path.LFreqParams != null && path.LFreqParams.Length > 0)
      {
        ILFreqParams lp = path.LFreqParams[0];
        res.SetLowFreqParams(lp.RefDividerB, true);
      }
      else if (path.BitGen18Params != null)
      {
        var bgp = path.BitGen18Params;
        res.SetLowFreqBitSeq(bgp.LSeq, bgp.NFreq, bgp.GenType, bgp.NPeriods, bgp.Coeffs, bgp.BitSeq);
      }
      if (path.ConvParams != null) foreach (IConvParams cp in path.ConvParams)
      {
        res.SetConvParams(cp.ID, path.WindowLength, cp.NPeriods, cp.ADC0, cp.ADC1);
      }
    }
  }

  /// <summary>
  /// Plain holder for one conversion channel's settings, matched by ID in the FillFreqState
  /// helpers.
  /// </summary>
  public class ConvParams : IConvParams
  {
    #region fields
    private Int32 m_ID;
    private Int32 m_ADC0;
    private Int32 m_ADC1;
    private Int32 m_NPeriods;
    private bool m_Active;
    #endregion fields

    public Int32 ID
    {
      get { return m_ID; }
      set { m_ID = value; }
    }
    public Int32 ADC0
    {
      get { return m_ADC0; }
      set { m_ADC0 = value; }
    }
    public Int32 ADC1
    {
      get { return m_ADC1; }
      set { m_ADC1 = value; }
    }
    public Int32 NPeriods
    {
      get { return m_NPeriods; }
      set { m_NPeriods = value; }
    }
    public bool Active
    {
      get { return m_Active; }
      set { m_Active = value; }
    }
  }

  public class LFreqParams : ILFreqParams
  {
    #region fields
    private Int32 m_RefDividerB;
    #endregion fields

    public Int32 RefDividerB
    {
      get { return m_RefDividerB; }
      set { m_RefDividerB = value; }
    }
  }

  /// <summary>
  /// Plain holder for high-frequency synth settings; the two role properties are derived from Osc.
  /// </summary>
  public class HFreqParams : IHFreqParams
  {
    #region fields
    private String m_Osc;
    private bool m_Active;
    private Int32 m_MultiplierS;
    private Int32 m_MultiplierH;
    private Int32 m_FSyntDivider;
    private Int32 m_DivK;
    #endregion fields

    public Int32 FSyntDivider
    {
      get { return m_FSyntDivider; }
      set { m_FSyntDivider = value; }
    }

    public String Osc
    {
      get { return m_Osc; }
      set { m_Osc = value; }
    }
    public String RoleS
    {
      // The comparison is case-sensitive, so "osc1" or a null Osc still gives "Signal".
      get { return m_Osc == "Osc1" ? "Signal1" : "Signal"; }
    }
    public String RoleH
    {
      get { return m_Osc == "Osc1" ? "Heterodyne1" : "Heterodyne"; }
    }

    public bool Active
    {
      get { return m_Active; }
      set { m_Active = value; }
    }
    public Int32 MultiplierS
    {
      get { return m_MultiplierS; }
      set { m_MultiplierS = value; }
    }
    public Int32 MultiplierH
    {
      get { return m_MultiplierH; }
      set { m_MultiplierH = value; }
    }
    public Int32 DivK
    {
      get { return m_DivK; }
      set { m_DivK = value; }
    }
  }

  public class Heterodyne18Params : IHeterodyne18Params
  {
    #region fields
    private int m_Id;
    private string m_Osc;
    private int m_Multiplier;
    private int m_FSyntDivider;
    private int m_DivK;
    #endregion fields

    public int Id
    {
      get { return m_Id; }
      set { m_Id = value; }
    }
    public int FSyntDivider
    {
      get { return m_FSyntDivider; }
      set { m_FSyntDivider = value; }
    }
    public string Osc
    {
      get { return m_Osc; }
      set { m_Osc = value; }
    }
    public int Multiplier
    {
      get { return m_Multiplier; }
      set { m_Multiplier = value; }
    }
    public int DivK
    {
      get { return m_DivK; }
      set { m_DivK = value; }
    }
  }

  public class BitGen18Params : IBitGen18Params
  {
    #region fields
    private int m_NFreq;
    private int m_RateCoeff;
    private int m_LSeq;
    private Int32[] m_NPeriods;
    private double[] m_Coeffs;
    private string m_GenType;
    private string m_BitSeq;
    #endregion fields

    public int RateCoeff
    {
      get { return m_RateCoeff; }
      set { m_RateCoeff = value; }
    }
    public int NFreq
    {
      get { return m_NFreq; }
      set { m_NFreq = value; }
    }
    public int LSeq
    {
      get { return m_LSeq; }
      set { m_LSeq = value; }
    }

    public string GenType
    {
      get { return m_GenType; }
      set { m_GenType = value; }
    }
    public Int32[] NPeriods
    {
      get { return m_NPeriods; }
      set { m_NPeriods = value; }
    }
    public double[] Coeffs
    {
      get { return m_Coeffs; }
      set { m_Coeffs = value; }
    }
    public string BitSeq
    {
      get { return m_BitSeq; }
      set { m_BitSeq = value; }
    }
  }

  /// <summary>
  /// Filled by GetIPath for one pass. Freqs is never assigned there and stays null, and HFreqParams
  /// stays null when 18-series heterodyne data exists.
  /// </summary>
  internal class ScanPass : IPass
  {
    #region fields
    private Double[] m_Freqs;
    private Int32 m_FSyntDivider;
    private Int32 m_WindowLength;
    private Int32 m_WindowLength2;
    private Int32 m_RefDividerA;

    private IHFreqParams[] m_HFreqParams;
    private ILFreqParams[] m_LFreqParams;
    private IConvParams[] m_ConvParams;
    private IHeterodyne18Params[] m_Het18Params;
    private IBitGen18Params m_BitGen18Params;
    #endregion fields

    // Frequency List
    public Double[] Freqs
    {
      get { return m_Freqs; }
      set { m_Freqs = value; }
    }
    public Int32 FSyntDivider
    {
      get { return m_FSyntDivider; }
      set { m_FSyntDivider = value; }
    }
    public Int32 RefDividerA
    {
      get { return m_RefDividerA; }
      set { m_RefDividerA = value; }
    }
    public Int32 WindowLength
    {
      get { return m_WindowLength; }
      set { m_WindowLength = value; }
    }
    public Int32 WindowLength2
    {
      get { return m_WindowLength2; }
      set { m_WindowLength2 = value; }
    }

    //High Frequency Conditions

    public IHFreqParams[] HFreqParams
    {
      get { return m_HFreqParams; }
      set { m_HFreqParams = value; }
    }

    //Low Frequency Conditions

    public ILFreqParams[] LFreqParams
    {
      get { return m_LFreqParams; }
      set { m_LFreqParams = value; }
    }

    public IConvParams[] ConvParams
    {
      get { return m_ConvParams; }
      set { m_ConvParams = value; }
    }

    public IHeterodyne18Params[] Heterodyne18Params
    {
      get { return m_Het18Params; }
      set { m_Het18Params = value; }
    }

    public IBitGen18Params BitGen18Params
    {
      get { return m_BitGen18Params; }
      set { m_BitGen18Params = value; }
    }

  }

  /// <summary>
  /// Reflection helpers that walk two objects of the same type. A property "X" paired with a bool
  /// "XSpecified" is copied only when flagged. Types that are keys of the spec table are recursed
  /// into, and names in a type's default table are handled as known simple values.
  /// </summary>
  public static class ZendenixApplyCor
  {
    /// <summary>
    /// Contains default attribute values when processing attributes of 
    /// objects whose attributes accord to the single key \'Specified\'.
    /// </summary>
    public static System.Collections.Generic.Dictionary<Type, System.Collections.Generic.Dictionary<string, object>> DspMotorAttrSpec
      = new System.Collections.Generic.Dictionary<Type, System.Collections.Generic.Dictionary<string, object>>
      {
        { typeof(DspMotorMirrorParametersType), new System.Collections.Generic.Dictionary<string, object>
          {
            { "HallMap", 0 },
            { "SecondaryEncoderEnabled", false },
            { "XilDivider", 0 },
            { "PhaseOffset", -1 },
            { "HallSensorPresent", false },
            { "MODULE_DESCR", null }
          }
        },
        { typeof(DspMotorAxisSetupType), new System.Collections.Generic.Dictionary<string, object>
        {
        }
        },
        { typeof(DspMotorAzimuthParametersType), new System.Collections.Generic.Dictionary<string, object>
          {
            { "VelocityFactor", 1.0 },
            { "HallMap", 0 },
            { "SecondaryEncoderEnabled", false },
            { "XilDivider", 0 },
            { "PhaseOffset", -1 },
            { "HallSensorPresent", false },
            { "MODULE_DESCR", null }
          }
        }
      };

    /// <summary>
    /// A non-null result marks the type as one to recurse into, even when its table is empty, as
    /// for DspMotorAxisSetupType.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, object> GetDefaults(Type ty, 
      System.Collections.Generic.Dictionary<Type, System.Collections.Generic.Dictionary<string, object>> spec)
    {
      System.Collections.Generic.Dictionary<string, object> result;
      if (!spec.TryGetValue(ty, out result))
      {
        return null;
      }
      return result;
    }

    /// <summary>
    /// Prints to the console, under the type name, each property that is neither a sentinel,
    /// sentinel-backed, nested nor known; nested types are printed recursively.
    /// </summary>
    public static void ListProperties(object elem,
      System.Collections.Generic.Dictionary<Type, System.Collections.Generic.Dictionary<string, object>> spec)
    {
      if (elem == null)
      {
        return;
      }
      var ty = elem.GetType();
      var defaultSpec = GetDefaults(ty, spec);
      Console.WriteLine("[{0}]", ty.Name);
      var pis = ty.GetProperties();
      // Maps every property name to its info so the "XSpecified" companion of X can be looked up.
      var sentinels = pis.ToDictionary(x => x.Name);
      foreach (var pi in pis)
      {
        var pn = pi.Name;
        // A property named just "Specified" is treated as ordinary, not as a sentinel.
        if (pn.EndsWith("Specified") && pn != "Specified")
        {
          //This is a sentinel, so do nothing
          continue;
        }
        if (sentinels.ContainsKey(pn + "Specified"))
        {
          //This attribute is complex
          continue;
        }
        var pt = pi.PropertyType;
        if (GetDefaults(pt, spec) != null)
        {
          Console.WriteLine("Recurse: {0}", pn);
          ListProperties(pi.GetValue(elem, null), spec);
          continue;
        }
        object ev;
        if (defaultSpec != null && defaultSpec.TryGetValue(pn, out ev))
        {
          //One of our known attributes 
          continue;
        }
        var v = pi.GetValue(elem, null);
        Console.WriteLine("{0}: [{1}] {2}", pi.Name, pt, v == null ? "null" : string.Format("<{0}>", v));
      }
    }

    /// <summary>
    /// Copies the correction object's values into rprelem. rprelem must be of corelem's type, since
    /// the property infos come from corelem's type. Returns null for a null correction, an empty
    /// string when every property was handled, or one line per unhandled property.
    /// </summary>
    public static string ApplyAttr(object rprelem, object corelem,
      System.Collections.Generic.Dictionary<Type, System.Collections.Generic.Dictionary<string, object>> spec)
    {
      var error = new System.Text.StringBuilder();
      if (corelem == null)
      {
        return null;
      }
      var ty = corelem.GetType();
      var defaultSpec = GetDefaults(ty, spec);
      var pis = ty.GetProperties();
      // Maps every property name to its info so the "XSpecified" companion of each property can be
      // found.
      var sentinels = pis.ToDictionary(x => x.Name);
      foreach (var pi in pis)
      {
        var pn = pi.Name;
        if (pn.EndsWith("Specified") && pn != "Specified")
        {
          //This is a sentinel, so do nothing
          continue;
        }
        var v = pi.GetValue(corelem, null);
        var sn = pn + "Specified";
        System.Reflection.PropertyInfo sentinel;
        // When the flag is set, the value and the flag are both copied. When it is not set,
        // rprelem keeps its own value.
        if (sentinels.TryGetValue(sn, out sentinel))
        {
          //This is a complex attribute, and its associated \'Specified\' property is present.
          if ((bool)sentinel.GetValue(corelem, null))
          {
            // The presence of the sentinel indicates that the associated attribute
            // has a predefined value.
            pi.SetValue(rprelem, v, null);
            sentinel.SetValue(rprelem, true, null);
          }
          continue;
        }
        var pt = pi.PropertyType;
        // Recurses into rprelem's existing child object. A null correction child returns null,
        // which StringBuilder.Append ignores.
        if (GetDefaults(pt, spec) != null)
        {
          // recurse attribute
          error.Append(ApplyAttr(pi.GetValue(rprelem, null), v, spec));
          continue;
        }
        object dv;
        if (defaultSpec != null && defaultSpec.TryGetValue(pn, out dv))
        {
          //One of a list of properties that can be assigned 
          if (!Equals(v, dv))
          {
            //Changed, so update
            pi.SetValue(rprelem, v, null);
          }
          continue;
        }

        // An unhandled property is reported and the remaining properties are still processed.
        error.AppendFormat("Don't know how to handle {0}.{1} [{2}] = {3}", ty.Name, pn, pt, v == null ? "null" : string.Format("<{0}>", v));
        error.AppendLine();
      }
      return error.ToString();
    }
  }
}

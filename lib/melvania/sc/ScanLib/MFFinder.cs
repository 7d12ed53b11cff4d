/*
 * Chooses synthesizer divider and multiplier settings so that a sample window holds whole numbers
 * of signal periods. MFFinder keeps a window length WP split as R times RCoeff, a low frequency
 * derived from FSynt through RefDividerB, and up to two high-frequency settings stored by id in
 * HFreqs. Callers set WP first, then SetLF and SetHF, and finally copy the result into a
 * frequency-state setter or dump it as configuration text. Requested frequencies are snapped to
 * the nearest reachable value, while settings that cannot fit whole periods into the window make
 * the setters return false. MFFinderLL does the same for two independent low frequencies sharing
 * one window.
 */
using System;
using System.Collections;
using System.IO;

using norlania.lib.math;
using melvania.lib.Gen;
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
  public class MFFinder
  {
    private double FSynt = 80; // MHz
    private int RCoeff = 2;
    /// <summary>
    /// Window length in samples; SetWP keeps it a multiple of RCoeff.
    /// </summary>
    private int WP;
    /// <summary>
    /// WP / RCoeff, passed on as the R value of each synthesizer setting.
    /// </summary>
    private int R;
    private int RefDividerA = 8;
    /// <summary>
    /// Zero means HFreqSeq derives its frequency step from R instead.
    /// </summary>
    private int FSyntDivider = 0;
    //=======
    private int K0 = 1;
    /// <summary>
    /// Switches the low-frequency list and SetLF from integer dividers of FSynt to whole multiples
    /// of FSynt / WP.
    /// </summary>
    public bool UseBitSequence = false;
    public bool UseLF = true;

    //======= внутренние параметры, вычисляемые при выборе частоты hf
    private int WWL;
    /// <summary>
    /// Zero marks the low frequency as off; the state getters test this rather than UseLF.
    /// </summary>
    private int RefDividerB;
    private int LAdcS;
    public int NPointsL { get { return WWL; } }
    public int WinLength { get { return WP; } }
    //=======
    private Hashtable HFreqs = new Hashtable();
    public bool CheckMultLF = false;
    public MFFinder(double fsynt)
    {
      FSynt = fsynt;
    }
    public MFFinder(double fsynt, int rdiva, int rcoeff)
    {
      FSynt = fsynt;
      RCoeff = rcoeff;
      RefDividerA = rdiva;
    }
    public void SetFSyntDivider(int _FSyntDivider)
    {
      FSyntDivider = _FSyntDivider;
    }
    public void SetK0(int K)
    {
      // GetMainHF and GetDF divide the id 0 frequency by K0, and the LHH outputs multiply its
      // multipliers by it; only 1, 2, 4 and 8 are accepted.
      if (K != 1 && K != 2 && K != 4 && K != 8)
      {
       throw new Exception("MFFinder - illegal K0="+K);
      }
      K0 = K;
    }
    public double[] GetLFreqList(double minfreq, double maxfreq)
    {
      if (!UseBitSequence)
      {
        // Lists FSynt / k for each divider k from floor(FSynt / minfreq) down to 4, skipping
        // RefDividerA; maxfreq is unused here. FSynt 80, minfreq 10 and RefDividerA 8 give 80/7,
        // 80/6, 16, 20. A ratio FSynt / minfreq below 3 makes siz negative and the allocation
        // throws.
        int loDividerMax = (int)(FSynt / minfreq);
        int siz = loDividerMax - 3;
        if (loDividerMax >= RefDividerA)
          siz--;
        double[] res = new double[siz];
        int n = 0;
        for (int k = loDividerMax; k >= 4; k--)
        {
          if (k != RefDividerA)
            res[n++] = FSynt / k;
        }
        return res;
      }
      else
      {
        // Needs SetWP first: values are whole multiples of FSynt / WP inside [minfreq, maxfreq].
        // FSynt 80 and WP 160 give a step of 0.5, so 1 to 3 yields 1, 1.5, 2, 2.5, 3.
        double dFr = FSynt / WP ;
        int k0 = (int)Math.Ceiling(minfreq / dFr);
        int k1 = (int)(maxfreq / dFr);
        double[] res = new double[k1 - k0 + 1];
        for (int k = k0; k <= k1; k++)
        {
          res[k - k0] = dFr * k;
        }

        return res;
      }
    }
    public int[] GetWPList(double lf, int wpmin, int wpmax)
    {
      // Valid lengths are multiples of lcm(round(FSynt / lf), RCoeff). FSynt 80, lf 10 and RCoeff
      // 2 give 8, and the range 20 to 50 yields 24, 32, 40, 48. The method returns null when no
      // multiple fits or when lf exceeds twice FSynt.
      int wwl0 = (int)(FSynt / lf + 0.5);
      if (wwl0 == 0) return null;
      wwl0 = GCD.Lcm(wwl0, RCoeff);
      int wmin = (wpmin - 1) / wwl0 + 1;
      int wmax = wpmax / wwl0;
      if (wmin > wmax) return null;
      int[] res = new int[wmax - wmin + 1];
      for (int wf = wmin; wf <= wmax; wf++)
      {
        res[wf - wmin] = wf * wwl0;
      }
      return res;
    }
    public int GetClosestWP(int wp0, double lf)
    {
      if (UseBitSequence)
      {
        int t = RCoeff;
        // Rounds to the nearest multiple of RCoeff with halves going up: wp0 101 and RCoeff 2 give
        // 102.
        int wp = (wp0 + t / 2) / t * t;
        return wp;
      }
      else
      {
        int wwl0 = (int)(FSynt / lf + 0.5);
        if (wwl0 == 0) return 0;
        wwl0 = GCD.Lcm(wwl0, RCoeff);
        // Same rounding against the step used by GetWPList: wp0 45 with a step of 8 gives 48; 0
        // comes back when lf is too high for a whole divider.
        return ((wp0 + wwl0 / 2) / wwl0 * wwl0);
      }
    }
    public bool SetWP(int wp)
    {
      // Rejects lengths not divisible by RCoeff without changing state; WP 800 with RCoeff 2 sets
      // R to 400.
      if (wp % RCoeff != 0) return false;
      WP = wp;
      R = wp / RCoeff;
      return true;
    }


    public bool SetLF(double freq, int adcs)
    {
      // A zero frequency switches LF off; WWL and LAdcS keep their old values.
      if (freq == 0)
      {
        RefDividerB = 0;
        UseLF = false;
        return true;
      }
      double FrCorr = 0;
      int wwl = 0;
      if (UseBitSequence)
      {
        double dFr = FSynt / WP;
        // Snaps freq to the nearest multiple of FSynt / WP and stores that multiple as the period
        // count WWL.
        WWL = wwl = (int)(freq / dFr + 0.5);
        FrCorr = wwl * dFr;
        RefDividerB = WP; // фиктивно
      }
      else
      {
        // The LF must come from an integer divider of FSynt that also divides WP, so the window
        // holds WWL whole periods. FSynt 80, freq 10 and WP 800 give divider 8 and WWL 100. Both
        // false returns happen before any field is written.
        int wwl_l = (int)(FSynt / freq + 0.5);
        if (wwl_l == 0) return false;
        if (WP % wwl_l != 0) return false;
        FrCorr = FSynt / wwl_l;
        WWL = wwl = WP / wwl_l;
        RefDividerB = wwl_l;
      }
      UseLF = true;
      LAdcS = adcs;
      LogWin.Default.Log.WriteLine("FrCorr={0:F4}, wwl={1}", FrCorr, wwl);
      return true;
    }

    public double[] HFreqSeq(double f0)
    {
      // The step is FSynt / m, with m = R * RefDividerA by default. A set FSyntDivider replaces R
      // unless CheckMultLF is on. With CheckMultLF and LF active, m becomes its gcd with
      // RefDividerB, so every step is a multiple of the LF. Returns {snapped frequency, step}:
      // FSynt 80, R 400 and RefDividerA 8 give step 0.025, and 100.01 snaps to 100.
      int m = R * RefDividerA;
      if (!CheckMultLF && FSyntDivider != 0)
        m = FSyntDivider * RefDividerA;
      if (CheckMultLF && UseLF)
          m = GCD.Gcd(m, RefDividerB);

      double dR2 = FSynt / m;
      int k = (int)(f0 / dR2 + 0.5);
      double FrCorr = dR2 * k;
      double[] res= new double[2]{FrCorr, dR2};
      return res;
    }

    public bool SetHF(int id, double fr, int ww, int adcs, int adcb)
    {

      double FrCorr = 0;
      int k = 0;
      // This check makes m * ww / WP below exact: with WP = R * RCoeff it equals RefDividerA * ww
      // / RCoeff, the gap between the two multipliers.
      if ((RefDividerA * ww) % RCoeff != 0) return false;
      int m = R * RefDividerA;
      double[] res = HFreqSeq(fr);
      FrCorr = res[0];
      double dR2 = res[1];

      // Multiplier of FSynt / m that yields the snapped frequency; m here is always R *
      // RefDividerA, even when HFreqSeq used a coarser step.
      k = (int)((FrCorr / FSynt) * m + 0.5);

      // Worked case: FSynt 80, R 400, RefDividerA 8, RCoeff 2, WP 800, ww 10 and fr 100 give k
      // 4000 and a second multiplier of 3960. GetMainHF then returns 100, and GetDF returns 80 *
      // 40 / 400 / 8 = 1.
      MF_RFSet s = new MF_RFSet(FSynt / RefDividerA, R, k, k - (m * ww) / WP, WP, ww, adcs, adcb);
      if (HFreqs.ContainsKey(id)) HFreqs.Remove(id);
      s.GetDF();
      HFreqs.Add(id, s);
      LogWin.Default.Log.WriteLine("FrCorr={0:F3}, multiplier={1}", FrCorr, k);
      return true;
    }

    public double GetMainHF(int id)
    {
      // Hashtable returns null for a missing id, so an unset id yields 0.
      MF_RFSet s = (MF_RFSet)HFreqs[id];
      if (s == null) return 0;
      double f0 = FSynt * s.Ms / s.R / RefDividerA;
      if (id == 0) f0 = f0 / K0;
      return f0;
    }
    public double GetDF(int id)
    {
      MF_RFSet s = (MF_RFSet)HFreqs[id];
      if (s == null) return 0;
      double f1 = FSynt * (s.Ms - s.Mh) / s.R / RefDividerA;
      if (id == 0) f1 = f1 / K0;
      return  f1;
   }

    public void ResetHF(int id)
    {
      if (HFreqs.ContainsKey(id)) HFreqs.Remove(id);
    }

    /// <summary>
    /// Exports only id 0, as conversion channel 1, and the LF as channel 0 when RefDividerB is
    /// nonzero.
    /// </summary>
    public void GetFreqStateLH(IFreqStateSetterH res)
    {
      // high frequency
      MF_RFSet s = (MF_RFSet)HFreqs[0]; // first picture (x-channel), even lock sample for signal
      if (s != null)
      {
         res.SetHFConvParams(1, s.WP, s.WW, s.ChS, s.ChB);
         res.SetSynthParams(s.Ms, s.Mh, s.R);
         res.SetSynthDivider(RefDividerA);
      }
      // low frequency
      if (RefDividerB != 0)
      {
        res.SetLFConvParams(0, WP, WWL, LAdcS);
        res.SetLowFreqParams(RefDividerB, true);
      }
      else
      {
        res.SetLowFreqParams(0, false);
      }
    }
    public void GetFreqStateLH_Ex(IFStateLH_Ex res, bool useFM, bool useFP)
    {
      MF_RFSet s = (MF_RFSet)HFreqs[0];
      if (RefDividerB != 0)
      {
        res.SetConvParams(0, WP, WWL, LAdcS, LAdcS);
        res.SetLowFreqParams(RefDividerB, true);
      }
      else
      {
        // Channels 2 and 3 use the difference and sum period counts, so they need an LF; WW 10
        // with WWL 100 gives 90 and 110.
        if (useFP || useFM) throw new Exception("LH_Ex: low frequency required for shifted freqs");
        res.SetLowFreqParams(0, false);
      }
      // high frequency
      if (s != null)
      {
        s.GetDF();
        res.SetConvParams(1, s.WP, s.WW, s.ChS, s.ChB);
        if (useFM) res.SetConvParams(2, s.WP, Math.Abs(s.WW - WWL), s.ChS, s.ChB);
        if (useFP) res.SetConvParams(3, s.WP, s.WW + WWL, s.ChS, s.ChB);
        res.SetSynthParams(s.Ms, s.Mh, s.R);
        res.SetSynthDivider(RefDividerA);
        res.GetDF();
      }
      else
      {
        res.SetSynthParams(0, 0, 0);
      }
    }
    public void GetFreqStateLHH(IFStateLHH res)
    {
      // high frequencies
      MF_RFSet s = (MF_RFSet)HFreqs[0];
      if (s != null)
      {
        s.GetDF();
        res.SetHFConvParams(0, 1, s.WP, s.WW, s.ChS, s.ChB);
        // Id 0 goes to synthesizer slot 0 with multipliers scaled by K0, id 1 to slot 1 unscaled;
        // a missing id zeroes its slot.
        res.SetSynthParams(0, s.Ms * K0, s.Mh * K0, s.R, K0);
        res.SetSynthDivider(RefDividerA);
        res.GetDF();
      } else
      {
        res.SetSynthParams(0, 0, 0, 0, 0);
      }
      s = (MF_RFSet)HFreqs[1];
      if (s != null)
      {
        s.GetDF();
        res.SetHFConvParams(1, 2, s.WP, s.WW, s.ChS, s.ChB);
        res.SetSynthParams(1, s.Ms, s.Mh, s.R, 1);
        res.SetSynthDivider(RefDividerA);
        res.GetDF1();
      }
      else
      {
        res.SetSynthParams(1, 0, 0, 0, 0);
      }
      // low frequency
      if (RefDividerB != 0)
      {
        res.SetLFConvParams(0, WP, WWL, LAdcS);
        res.SetLowFreqParams(RefDividerB, true);
      }
      else
      {
        res.SetLowFreqParams(0, false);
      }
    }
    public void GetFreqStateLHH_Ex(IFStateLHH_Ex res, bool useFM, bool useFP)
    {
      // high frequencies
      MF_RFSet s = (MF_RFSet)HFreqs[0];
      MF_RFSet d = (MF_RFSet)HFreqs[1];
      // At most one HF entry is allowed; c is whichever exists and fills conversion channel 1, and
      // the unused synthesizer slot is zeroed.
      if (s != null && d != null) throw new Exception("Can't create LHH_Ex with two high freqs");
      MF_RFSet c = (d == null) ? s : d; // signal conv (null for adc-channels assay)
      // low frequency
      if (RefDividerB != 0)
      {
        res.SetConvParams(0, WP, WWL, LAdcS, LAdcS);
        if (UseBitSequence)
        {
          // In bit-sequence mode the LF is described as one component of WWL periods with weight 1
          // over WP.
          res.SetLowFreqBitSeq(WP, 1, "Sum", new int[] { WWL }, new double[] { 1 }, null);
        }
        else
        {
          res.SetLowFreqParams(RefDividerB, true);
        }
      }
      else
      {
        if (useFP || useFM) throw new Exception("LHH_Ex: low frequency required for shifted freqs");
        res.SetLowFreqParams(0, false);
      }
      // signal
      if (c != null)
      {
        c.GetDF();
        res.SetConvParams(1, c.WP, c.WW, c.ChS, c.ChB);
        if (useFM) res.SetConvParams(2, c.WP, Math.Abs(c.WW - WWL), c.ChS, c.ChB);
        if (useFP) res.SetConvParams(3, c.WP, c.WW + WWL, c.ChS, c.ChB);
        // high frequency
        if (s != null)
        {
          res.SetSynthParams(0, s.Ms * K0, s.Mh * K0, s.R, K0);
          res.SetSynthDivider(RefDividerA);
          res.GetDF();
          res.SetSynthParams(1, 0, 0, 0, 0);
        }
        else
        {
          res.SetSynthParams(1, d.Ms, d.Mh, d.R, 1);
          res.SetSynthDivider(RefDividerA);
          res.GetDF1();
          res.SetSynthParams(0, 0, 0, 0, 0);
        }
      }
      else
      {
        res.SetSynthParams(0, 0, 0, 0, 0);
        res.SetSynthParams(1, 0, 0, 0, 0);
      }
    }

    public void SetState(FreqStateLH dat)
    {
      MF_RFSet mfr = new MF_RFSet(
        dat.MainFrequency / dat.RefDividerA, dat.FSyntR, dat.FSyntS, dat.FSyntH,
        dat.HConv.WindowLength, dat.HConv.NPeriods, dat.HConv.ADC0, dat.HConv.ADC1);
      // Any id 1 entry is dropped. WP comes from the LF conversion when LF is active and from the
      // HF one otherwise, and RCoeff is recomputed last as WP / R.
      HFreqs = new Hashtable();
      HFreqs.Add(0, mfr);
      UseLF = dat.LFActive;
      if (UseLF)
      {
        WP = dat.LConv.WindowLength;
        WWL = dat.LConv.NPeriods;
        LAdcS = dat.LConv.ADC0;
      } else
      {
        WP = mfr.WP;
      }
      R = mfr.R;
      RefDividerA = dat.RefDividerA;
      RefDividerB = dat.RefDividerB;
      RCoeff = WP / R;
    }

    public void DumpZENDENIX(TextWriter wr, string cfname)
    {
      // Writes configuration fragments under section markers; a null writer falls back to the
      // default log and a null name to "_name_".
      if (wr == null) wr = LogWin.Default.Log;
      if (cfname == null) cfname = "_name_";
      string UNDEF = "\"None\"";
      string strFL = UNDEF;
      string strFH0 = UNDEF;
      string strFH1 = UNDEF;
      if (UseLF)
      {
        // Keys are quoted labels, with the LF shown to two decimals and each HF rounded to whole
        // units, so an HF of 100 becomes "F100". UNDEF marks an absent one.
        strFL = String.Format("\"F{0:F2}\"", FSynt / RefDividerB);
      }
      if (HFreqs.ContainsKey(0))
      {
        MF_RFSet s0 = (MF_RFSet)HFreqs[0];
        double f0 = FSynt / RefDividerA * s0.Ms / R;
        strFH0 = String.Format("\"F{0:F0}\"", f0);
      }
      if (HFreqs.ContainsKey(1))
      {
        MF_RFSet s0 = (MF_RFSet)HFreqs[1];
        double f1 = FSynt / RefDividerA * s0.Ms / R;
        strFH1 = String.Format("\"F{0:F0}\"", f1);
      }
      //=====================
      // Configurations
      //=====================
      wr.WriteLine("*** in <Configurations> ***");
      wr.WriteLine("    <Configuration Name=\"{0}\">", cfname);
      wr.WriteLine("    <Configuration1xMF Gains=\"G0;G1;G2;G3;G4;G5;G6;G7;G8;G9\">");
      wr.Write("      <MFPass Name=\"Pass1\" ");
      wr.Write("FL={0} ", strFL);
      wr.Write("FH0={0} ", strFH0);
      wr.Write("FH1={0} ", strFH1);
      wr.WriteLine("/>");
      wr.WriteLine("    </Configuration1xMF>");
      wr.WriteLine("    </Configuration>");
      //=====================
      // Corrections
      //=====================
      wr.WriteLine("*** in <Corrections> ***");
      wr.WriteLine("  <corr:ResolveAmbiguityGroup>");
      double famb = (RefDividerB == 0) ? 0 : FSynt / RefDividerB;
      wr.WriteLine("    <corr:ResolveAmbiguity ConfNameKey=\"{0}\" AmbType=\"***\" WP=\"{1}\" FAmb=\"{2:F5}\" />",
        cfname, WP, famb);
      wr.WriteLine("  </corr:ResolveAmbiguityGroup>");
      // FrequencyGroup
      wr.WriteLine("  <corr:FrequencyGroup>");
      if (strFL != UNDEF)
      {
        wr.WriteLine("    <corr:Frequency FreqKey={0} Value=\"{1:F5}\" />",
        strFL, FSynt / RefDividerB);
      }
      if (strFH0 != UNDEF)
      {
        MF_RFSet s0 = (MF_RFSet)HFreqs[0];
        // HF values here use the finder's R, not the entry's, and are not divided by K0.
        double f0 = FSynt / RefDividerA * s0.Ms / R;
        wr.WriteLine("    <corr:Frequency FreqKey={0} Value=\"{1:F3}\" />",
        strFH0, f0);
      }
      if (strFH1 != UNDEF)
      {
        MF_RFSet s1 = (MF_RFSet)HFreqs[1];
        double f1 = FSynt / RefDividerA * s1.Ms / R;
        wr.WriteLine("    <corr:Frequency FreqKey={0} Value=\"{1:F3}\" />",
        strFH1, f1);
      }
      wr.WriteLine("  </corr:FrequencyGroup>");
      //=====================
      // Hardware HLD values
      //=====================
      wr.WriteLine("*** in <hwc:HardwareSettings> ***");
      // The FSyntDivider attribute carries R.
      wr.WriteLine("    <hwc:CommonParameters WindowLength=\"{0}\" FSyntDivider=\"{1}\"  RefDividerA=\"{2}\"/>",
        WP, R, RefDividerA);
      wr.WriteLine("    <hwc:LFdevice>");
      wr.WriteLine("      <hwc:LFdevice_Parameters FreqKey={0}",
        strFL);
      wr.WriteLine("        RefDividerB=\"{0}\" />", RefDividerB);
      wr.WriteLine("    </hwc:LFdevice>");
      if (strFH0 != UNDEF)
      {
        wr.WriteLine("    <hwc:HFDevice  RoleS=\"Signal\" RoleH=\"Heterodyne\">");
        wr.WriteLine("      <hwc:HFDevice_Parameters FreqKey={0} FreqType=\"FH0\"", strFH0);
        MF_RFSet s0 = (MF_RFSet)HFreqs[0];
        wr.WriteLine("        Active=\"true\"");
        wr.WriteLine("        DivK=\"{0}\"",K0);
        wr.WriteLine("        MultiplierS=\"{0}\"",s0.Ms*K0);
        wr.WriteLine("        MultiplierH=\"{0}\" />",s0.Mh*K0);
        wr.WriteLine("    </hwc:HFDevice>");
      }
      if (strFH1 != UNDEF)
      {
        wr.WriteLine("    <hwc:HFDevice  RoleS=\"Signal1\" RoleH=\"Heterodyne1\">");
        wr.WriteLine("      <hwc:HFDevice_Parameters FreqKey={0} FreqType=\"FH1\"", strFH1);
        MF_RFSet s1 = (MF_RFSet)HFreqs[1];
        wr.WriteLine("        Active=\"true\"");
        wr.WriteLine("        MultiplierS=\"{0}\"", s1.Ms);
        wr.WriteLine("        MultiplierH=\"{0}\" />", s1.Mh);
        wr.WriteLine("    </hwc:HFDevice>");
      }
      if (strFL != UNDEF)
      {
        wr.WriteLine("    <hwc:ConvDevice ID=\"0\">");
        wr.WriteLine("      <hwc:ConvDevice_Parameters FreqKey={0} FreqTypeKey=\"FL\"",
        strFL);
        wr.WriteLine("        Active=\"true\"");
        wr.WriteLine("        NPeriods=\"{0}\"", WWL);
        wr.WriteLine("        ADC0=\"{0}\"", LAdcS);
        wr.WriteLine("        ADC1=\"{0}\" />", LAdcS);
        wr.WriteLine("    </hwc:ConvDevice>");
      }
      if (strFH0 != UNDEF)
      {
        wr.WriteLine("    <hwc:ConvDevice ID=\"1\">");
        wr.WriteLine("      <hwc:ConvDevice_Parameters FreqKey={0} FreqTypeKey=\"FH0\"",
          strFH0);
        MF_RFSet s0 = (MF_RFSet)HFreqs[0];
        wr.WriteLine("        Active=\"true\"");
        wr.WriteLine("        NPeriods=\"{0}\"", s0.WW);
        wr.WriteLine("        ADC0=\"{0}\"", s0.ChS);
        wr.WriteLine("        ADC1=\"{0}\" />", s0.ChB);
        wr.WriteLine("    </hwc:ConvDevice>");
      }
      if (strFH1 != UNDEF)
      {
        wr.WriteLine("    <hwc:ConvDevice ID=\"1\">");
        wr.WriteLine("      <hwc:ConvDevice_Parameters FreqKey={0} FreqTypeKey=\"FH1\"",
          strFH1);
        MF_RFSet s1 = (MF_RFSet)HFreqs[1];
        wr.WriteLine("        Active=\"true\"");
        wr.WriteLine("        NPeriods=\"{0}\"", s1.WW);
        wr.WriteLine("        ADC0=\"{0}\"", s1.ChS);
        wr.WriteLine("        ADC1=\"{0}\" />", s1.ChB);
        wr.WriteLine("    </hwc:ConvDevice>");
      }
    }

    /// <summary>
    /// Each row holds two bounds with the smaller first.
    /// </summary>
    public static double[,] GetFrequenciesRangesBR15()
    {
      return new double[,]
          {{400,999},{200,499},{100,255},{50,127},{650,999}};
    }

    public static double[,] GetFrequenciesRangesBR16()
    {
      return new double[,]
          {{770,880}};
    }
  }

  /// <summary>
  /// Keeps two low frequencies, A and B, each set by an integer divider of m_FCr that must divide
  /// the shared window m_WP.
  /// </summary>
  public class MFFinderLL
  {
    int m_WP;
    int m_RDA;
    int m_RDB;
    int m_ADC_A;
    int m_ADC_B;
    bool m_UseA;
    bool m_UseB;
    readonly double m_FCr;
    public MFFinderLL(double _FCr)
    {
      m_FCr = _FCr;
    }
    /// <summary>
    /// Clears both channels, so SetFreqA and SetFreqB must follow each SetWP.
    /// </summary>
    public void SetWP(int wp)
    {
      m_WP = wp;
      m_UseA = m_UseB = false;
    }

    public double[] GetFreqList(double FMin)
    {
        // Lists m_FCr / r for r from floor(m_FCr / FMin) down to 4: m_FCr 80 and FMin 10 give 10,
        // 80/7, 80/6, 16, 20.
        int rmax = (int)(m_FCr / FMin);
        int n = rmax - 3;
        double[] res = new double[n];
        for (int i = 0; i < n; i++)
        {
           res[i] = m_FCr / (rmax - i);
        }
        return res;
    }

    public int GetClosestWP(int wp, double FrA, double FrB)
    {
       int a = 1;
       int b = 1;
       if (FrA != 0) a = MyMath.Round(m_FCr / FrA);
       if (FrB != 0) b = MyMath.Round(m_FCr / FrB);
       // A zero frequency counts as divider 1. The window is rounded to a multiple of the lcm of
       // both dividers, so m_FCr 80 with FrA 10 and FrB 16 gives 40, and wp 110 becomes 120.
       a = GCD.Lcm(a, b);
       return MyMath.Round(wp / (double)a) * a;
    }


    public bool SetFreqA(double val, int adc)
    {
        int ra = MyMath.Round(m_FCr / val);
        // A divider that does not split the window returns false and leaves channel A unchanged.
        if (m_WP % ra != 0) return false;
        m_UseA = true;
        m_RDA = ra;
        m_ADC_A = adc;
        return true;
    }
    public bool SetFreqB(double val, int adc)
    {
        int rb = MyMath.Round(m_FCr / val);
        if (m_WP % rb != 0) return false;
        m_UseB = true;
        m_RDB = rb;
        m_ADC_B = adc;
        return true;
    }
    public void SetNoFreqA()
    {
        m_UseA = false;
    }
    public void SetNoFreqB()
    {
        m_UseB = false;
    }
    public void GetFreqStateLL(FreqStateLL res)
    {
        // Dividers are passed even for unused channels; periods per window are m_WP / divider,
        // exact because SetFreqA and SetFreqB checked divisibility.
        res.SetLowFreqAParams(m_RDA, m_UseA);
        res.SetLowFreqBParams(m_RDB, m_UseB);
        if (m_UseA) res.SetLFAConvParams(0, m_WP, m_WP / m_RDA, m_ADC_A);
        if(m_UseB) res.SetLFBConvParams(1, m_WP, m_WP / m_RDB, m_ADC_B);
    }
  }
}

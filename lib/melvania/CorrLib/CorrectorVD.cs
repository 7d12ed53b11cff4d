using melvania.lib.Interfaces;
using norlania.lib.math;
using System;

namespace melvania.CorrLib {
  /// <summary>
  ///   Corrector object for operation with Vector Displays.
  ///   Always works presuming that in the source data Phase and Amplitude are independed values.
  ///   So it do not implements necessary converting of IQL correction tables.
  ///   Additionally it can implement <b>inverted</b> rays
  /// </summary>
  public class CorrectorVD : IRayCorr {
    /// <summary>
    /// Sentinel for an unset temperature; any reading at or below it makes the matching temperature
    /// correction a no-op.
    /// </summary>
    public const double VERY_LOW_TEMP = -300;
    private IRayCorrData m_Data;
    private PhasePT m_XTalk;
    /// <summary>
    /// Operations the data can support, fixed at construction; CorrectAD masks every request with
    /// it.
    /// </summary>
    private CorrectionOperation m_hasdata;

    /// <summary>
    ///   Reference to the correction data used by the corrector
    /// </summary>
    public IRayCorrData Data { get { return m_Data; } }

    #region Fields
    /// <summary>
    /// Laser temperature
    /// </summary>
    public double m_TempLaser = VERY_LOW_TEMP;
    /// <summary>
    /// Receiver temperature
    /// </summary>
    public double m_TempReceiver = VERY_LOW_TEMP; 
    private double m_TempBoard = VERY_LOW_TEMP;
    #endregion

    /// <summary>
    ///   Constructs corrector using the specified correction data
    /// </summary>
    /// <param name="_Data">An object, that keeps correction data</param>
    public CorrectorVD(IRayCorrData _Data) {
      m_Data = _Data;
      // Computed once, so later changes inside m_Data are not reflected in the
      // supported-operations mask.
      m_hasdata = HasData();
    }

    #region properties
    /// <summary>
    /// Xtalk offset assumed to be eliminated
    /// </summary>
    public PhasePT XTalk { get { return m_XTalk; } set { m_XTalk = value; } }
    #endregion

    /// <summary>
    ///   Sets temperature for ray adjusting
    /// </summary>
    /// <param name="_tlaser">Laser temperature, C degree</param>
    /// <param name="_treceiver">Receiver temperature, C degree</param>
    /// <param name="_tboard">Board temperature, C degree</param>
    public void SetTemp(double _tlaser, double _treceiver, double _tboard) {
      m_TempBoard = _tboard;
      m_TempLaser = _tlaser;
      m_TempReceiver = _treceiver;
    }
    #region Corrections

    /// <summary>
    ///   Converts Phase+Amplitude to Absolute Distance+Amplitude.
    ///   Inverts ray if Frequency is inverted.
    /// </summary>
    /// <param name="pt">Phase+Amlitude point</param>
    /// <returns>Radial distance+Amplitude point</returns>
    public AmpDistPT Convert(PhasePT pt) {
      double A = pt.Ampl();
      double D = pt.Phase();
      // Negating before wrapping keeps the result in [0, 1) of a wavelength, so an inverted ray
      // still yields a positive distance.
      if(m_Data.InvFreq) D = -D;
      // Keeps only the fractional turn; e.g. phase 2.25 with WaveLength 4000 gives 0.25 * 4000 =
      // 1000.
      D = (D - Math.Floor(D)) * m_Data.WaveLength;
      return new AmpDistPT(A, D);
    }

    /// <summary>
    /// Adjusts distance for laser temperature
    /// </summary>
    /// <param name="pt">Distance+Amplitude point</param>
    /// <returns>Corrected Distance+Amplitude point</returns>
    public AmpDistPT TempCorr(AmpDistPT pt) { return TempCorr(pt, "Laser"); }
    /// <summary>
    ///   Adjusts distance for temperature
    /// </summary>
    /// <param name="pt">Distance+Amplitude point</param>
    /// <param name="nt">Designator of the temperature, to be taken into account (Laser|Receiver|Board)</param>
    /// <returns>Corrected Distance+Amplitude point</returns>
    public AmpDistPT TempCorr(AmpDistPT pt, string nt) {
      // Designators are case-sensitive; an unknown or null name returns the point unchanged.
      switch(nt) {
        case "Laser":
          return TempCorr(pt, m_TempLaser, m_Data.LTempLaser);
        case "Receiver":
          return TempCorr(pt, m_TempReceiver, m_Data.LTempReceiver);
        case "Board":
          return TempCorr(pt, m_TempBoard, m_Data.LTempBoard);
      }
      return pt;
    }

    private AmpDistPT TempCorr(AmpDistPT pt, double t, double[] tbl) {
      // Skips the correction when no polynomial is loaded or the temperature was never set.
      if(tbl == null || t <= VERY_LOW_TEMP) return pt;
      // The first table entry is the reference temperature, not a coefficient; see PolynomVal.
      pt.Dist = pt.Dist + CorrData.PolynomVal(tbl, t);
      return pt;
    }


    /// <summary>
    ///   Adjusts X and Y Phases for Xtalk - measured afterwards.
    /// </summary>
    /// <param name="pt">X+Y Phase point</param>
    /// <returns>Corrected X+Y Phase point</returns>
    public PhasePT XTalkCorr(PhasePT pt) {
      // XTalk is a struct-like value set from outside; until assigned it subtracts nothing.
      return new PhasePT(pt.X - m_XTalk.X, pt.Y - m_XTalk.Y);
    }

    /// <summary>
    /// Adjusts X and Y Phases for Optical Xtalk
    /// </summary>
    /// <param name="pt">X+Y Phase point</param>
    /// <returns>Corrected X+Y Phase point</returns>
    public PhasePT OptXTalkCorr(PhasePT pt) {
      return new PhasePT(pt.X - m_Data.OptXTX, pt.Y - m_Data.OptXTY);
    }

    /// <summary>
    /// Adjusts distance for reflection coefficient of the surface.
    /// </summary>
    /// <param name="pt">Distance+Amplitude point</param>
    /// <returns>Corrected Distance+Amplitude point</returns>
    public AmpDistPT DistAmplCorr(AmpDistPT pt) {
      var corr = m_Data.ACorr;
      if(corr != null)
        pt.Dist += corr.GetCorr(pt.Amp);
      return pt;
    }

    /// <summary>
    /// Adds base shift of the distance measurement.
    /// </summary>
    /// <param name="pt">Radial distance+Amplitude point</param>
    /// <returns>Corrected Radial distance+Amplitude point</returns>
    public AmpDistPT ZPhaseCorr(AmpDistPT pt) {
      pt.Dist += m_Data.ZPhase;
      return pt;
    }


    /// <summary>
    ///   Adjusts the distance according distance non-linearity 
    /// </summary>
    /// <param name="pt">Distance+Amplitude point</param>
    /// <returns></returns>
    public AmpDistPT DistDistCorr(AmpDistPT pt) {
      var corr = m_Data.DCorr;
      // A table with zero step or no entries would divide by zero or index nothing, so it is
      // skipped.
      if(corr == null || corr.CStep == 0 || corr.Tbl == null) return pt;
      pt.Dist = pt.Dist + corr.GetCorr(pt.Dist);
      return pt;
    }

    /// <summary>
    ///   Adjusts the measured amplitude in according the correction template
    /// </summary>
    /// <param name="Z">Distance, wherein the measurement was performed</param>
    /// <param name="A">Intial amplitude</param>
    /// <returns>Expected amplitude in the absence of natural factors</returns>
    public int GetAdjustedAmplitude(int Z, int A) {
      // Reads DACorr on each call, unlike GetAmpCorrector, which captures the current array.
      return AmpCorrector.GetAdjustedAmplitude(Z, A, m_Data.DACorr);
    }

    /// <summary>
    ///   Obtains corrector to correct unitallically measured amplitude
    /// </summary>
    /// <returns>An object, that corrects amplitude measurements due to correction template</returns>
    public IAmpCorrector GetAmpCorrector() {
      return new AmpCorrector(m_Data.DACorr);
    }

    /// <summary>
    /// Makes specified operations to correct primal phase values 
    /// </summary>
    /// <param name="pt">X+Y phase point to correct</param>
    /// <param name="opers">Operations for correcting</param>
    /// <returns>Corrected X+Y phase point</returns>
    public PhasePT Correct(PhasePT pt, CorrectionOperation opers) {
      // XTalk is subtracted before optical crosstalk; both are plain subtractions, so the order
      // does not change the result.
      if((opers & CorrectionOperation.XTalk) != 0)
        pt = XTalkCorr(pt);
      if((opers & CorrectionOperation.OptXTalk) != 0)
        pt = OptXTalkCorr(pt);
      return pt;
    }

    /// <summary>
    /// Makes specified operations of correction for amplitude+distance point
    /// </summary>
    /// <param name="pt">Amplitude+distance point to correct</param>
    /// <param name="opers">Operations for correcting</param>
    /// <returns>Corrected amplitude+distance point</returns>
    public AmpDistPT CorrectAD(AmpDistPT pt, CorrectionOperation opers) {
      //опрделяем, какие из запрошенных корректировок имеют поддержку для соответствующего класса коррекций
      opers &= m_hasdata;
      // Amplitude-dependent correction runs first, then temperature, zero offset and finally
      // non-linearity, which is looked up at the already shifted distance.
      if((opers & CorrectionOperation.CDistAmpl) != 0)
        pt = DistAmplCorr(pt);
      if((opers & CorrectionOperation.LTemp) != 0)
        pt = TempCorr(pt, m_TempLaser, m_Data.LTempLaser);
      if((opers & CorrectionOperation.LTempReceiver) != 0)
        pt = TempCorr(pt, m_TempReceiver, m_Data.LTempReceiver);
      if((opers & CorrectionOperation.LTempBoard) != 0)
        pt = TempCorr(pt, m_TempBoard, m_Data.LTempBoard);
      if((opers & CorrectionOperation.ZPhase) != 0)
        pt = ZPhaseCorr(pt);
      if((opers & CorrectionOperation.CDistDist) != 0)
        pt = DistDistCorr(pt);
      return pt;
    }

    /// <summary>
    /// Obtains quick context for "quick" operations of conversion and recognizing corrections.
    /// Quick operations allow to obtain near results, but in limited corrtecions' subclasses 
    /// Rarely used
    /// </summary>
    /// <param name="opers">Set of correction operations</param>
    /// <returns>Quick Context</returns>
    public QuickContext GetQuickContext(CorrectionOperation opers) {
      var res = new QuickContext();
      var expt = new PhasePT(0, 0);
      // Correcting the origin gives the negated total crosstalk offset, so negating it again
      // stores the offset itself.
      expt = Correct(expt, opers);
      //запомнили сдвиг Xtalk для быстрых коррекций
      res.xtalk = new PhasePT(-expt.X, -expt.Y);
      res.backxtalk = new PhasePT(m_Data.BackXTX, m_Data.BackXTY);
      //тут запомним корректировки расстояния, ради которых мы это все и затеяли
      var pt = new AmpDistPT(10000, 0);
      // Only additive, distance-independent corrections can be folded into a single shift;
      // reflectivity and non-linearity are left out.
      var setting = (CorrectionOperation.ZPhase | CorrectionOperation.LTemp | CorrectionOperation.LTempReceiver | CorrectionOperation.LTempBoard);
      pt = CorrectAD(pt, opers & setting);
      //запомнили сдвиг дистанции для быстрых коррекций
      res.shift = pt.Dist;
      return res;
    }

    /// <summary>
    /// Converts Phase+Amplitude to Corrected Distance+Amplitude
    /// </summary>
    /// <param name="pt">Phase+Amplitude point</param>
    /// <param name="qcont">Quick Context</param>
    /// <param name="baseamp"></param>
    /// <returns>Distance+Amplitude point</returns>
    public AmpDistPT QuickCorrect(PhasePT pt, QuickContext qcont, double baseamp) {
      var xt = new PhasePT(pt.X - qcont.xtalk.X, pt.Y - qcont.xtalk.Y);
      var res = Convert(xt);
      // Back crosstalk uses the raw phase, before crosstalk removal, as a cross product with the
      // stored vector.
      var invxt = -pt.X * qcont.backxtalk.Y + pt.Y * qcont.backxtalk.X;
      res.Dist = res.Dist + (qcont.shift + invxt);
      // Reflectivity correction stays per point because it depends on amplitude; baseamp is not
      // used.
      return DistAmplCorr(res);
    }

    /// <summary>
    /// Corrects phase to distances and amplitudes - Extended version
    /// </summary>
    /// <param name="pt">Phase</param>
    /// <param name="qcont">Quick Context</param>
    /// <param name="baseamp"></param>
    /// <param name="bxtcorr"></param>
    /// <param name="ampdcorr"></param>
    /// <returns></returns>
    public AmpDistPT QuickCorrectEx(PhasePT pt, QuickContext qcont, double baseamp, out double bxtcorr, out double ampdcorr) {
      var xt = new PhasePT(pt.X - qcont.xtalk.X, pt.Y - qcont.xtalk.Y);
      var res = Convert(xt);
      var invxt = -pt.X * qcont.backxtalk.Y + pt.Y * qcont.backxtalk.X;
      bxtcorr = invxt;
      res.Dist = res.Dist + (qcont.shift + invxt);
      var dd = DistAmplCorr(res);
      // Reports how much the reflectivity step moved the distance, for diagnostics by the caller.
      ampdcorr = dd.Dist - res.Dist;
      return dd;
    }

    /// <summary>
    /// Obtains amplitude fromm phases
    /// </summary>
    /// <param name="sx">Phase X</param>
    /// <param name="sy">Phase Y</param>
    /// <param name="qcont">QuickContext</param>
    /// <returns>Amplitude in (calibration) abstract units</returns>
    public double QuickGetAmp(double sx, double sy, QuickContext qcont) {
      // Amplitude is the length of the crosstalk-free phase vector.
      return MyMath.pyth((sx - qcont.xtalk.X), (sy - qcont.xtalk.Y));
    }

    /// <summary>
    ///   Analyzes abilities of the corrector
    /// </summary>
    /// <returns>Set of operations, that are supported by the corrector</returns>
    public CorrectionOperation HasData() {
      var res = (CorrectionOperation)0;
      if(m_Data.ACorr != null) res |= CorrectionOperation.CDistAmpl;
      if(m_Data.LTempLaser != null) res |= CorrectionOperation.LTemp;
      if(m_Data.LTempReceiver != null) res |= CorrectionOperation.LTempReceiver;
      if(m_Data.LTempBoard != null) res |= CorrectionOperation.LTempBoard;
      // A zero offset counts as no data, so ZPhase is never reported for a zero shift.
      if(m_Data.ZPhase != 0) res |= CorrectionOperation.ZPhase;
      if(m_Data.DCorr != null) res |= CorrectionOperation.CDistDist;
      // Always reported as supported although no step here applies it.
      res |= CorrectionOperation.CAirRefraction;
      return res;
    }

    #endregion
  }

  /// <summary>
  ///   Describes structure to adjust measured amplitude for corresponded distance
  /// </summary>
  public class ACorrStruct {
    /// <summary>
    ///   Lookup table ot automatically adjust measured amplitude.
    ///   The table keeps offsets (in amplitude untis) for all possible values of amplitude (0..32768).
    ///   It means, while measurement procedure faces amplitude 1000, it must artificially increase it by AmpOffset[1000].
    /// </summary>
    public int[] ACorr;

    /// <summary>
    /// Constructs structure using two-dimensional table of corresponded amplitudes and step value
    /// </summary>
    /// <param name="_AStep">Step of amplitudes in the table</param>
    /// <param name="_ACorr"></param>
    public ACorrStruct(int _AStep, int[] _ACorr) {
      // Index covers every amplitude 0..32768 inclusive, hence 32769 entries.
      ACorr = new int[32769];
      int lst = _ACorr.Length - 1;
      for(int j = 0; j < lst; j++) {
        // Linear interpolation between neighbouring table entries; e.g. step 100 from 10 to 30
        // gives slope 0.2 per amplitude unit.
        double d = (_ACorr[j + 1] - _ACorr[j]) / (double)_AStep;
        for(int i = 0; i < _AStep; i++)
          ACorr[j * _AStep + i] = _ACorr[j] + (int)(d * i);
      }
      // Amplitudes beyond the last table point repeat the last filled value; this needs lst *
      // _AStep >= 1, which a one-entry table with lst 0 does not meet.
      for(int i = lst * _AStep; i <= 32768; i++)
        ACorr[i] = ACorr[i - 1];
    }
    /// <summary>
    /// Creates an empty structure
    /// </summary>
    public ACorrStruct() {}
    /// <summary>
    ///   Creates structure using images stream. The stream keeps amplitudes values in pair
    /// </summary>
    /// <param name="_ACorr">Table of amplitudes in the form A1, A1a, A2, A2a, An, Ana</param>
    public ACorrStruct(int[] _ACorr) {
      ACorr = new int[32769];
      int pa = 0, cta = 0;
      // Pairs are read as (amplitude, offset); a trailing unpaired value is ignored, and
      // amplitudes must rise.
      for(int i = 0; i < _ACorr.Length - 1; i += 2) {
        int na = _ACorr[i];
        int nac = _ACorr[i + 1];
        // A repeated amplitude just replaces the current offset without filling any range.
        if(na != pa) {
          double d = (nac - cta) / (double)(na - pa);
          for(int j = pa; j < na; j++)
            ACorr[j] = cta + (int)(d * (j - pa));
        }
        cta = nac; pa = na;
      }
      while(pa <= 32768) ACorr[pa++] = cta;
    }
    /// <summary>
    ///   Obtains amplitude correction for specified amplitude according to the structure
    /// </summary>
    /// <param name="Amp">Measured amplitude</param>
    /// <returns>Amount of amplitude, that must be compensated to restore actual reflectivity</returns>
    public double GetCorr(double Amp) {
      // Rounds to the nearest integer amplitude; out-of-range or missing tables give zero
      // correction.
      int ampi = (int)(Amp + 0.5);
      if(ACorr == null || ampi < 0 || ampi > 32768)
        return 0;
      return ACorr[ampi];
    }
  }

  /// <summary>
  /// Describes structure of distance non-linearity correction
  /// </summary>
  public class DistDistCorrStruct {

    /// <summary>
    /// Distance, from which correction table starts
    /// </summary>
    public int CStart;
    /// <summary>
    /// Correction table step
    /// </summary>
    public int CStep;
    /// <summary>
    /// Number of elements in the correction table
    /// </summary>
    public int NPoints;
    /// <summary>
    /// Distance correction table itself
    /// </summary>
    public int[] Tbl;

    /// <summary>
    ///   Constructs distance correction structure with the correction table pointed
    /// </summary>
    /// <param name="_CStart">Distance, from wich correction table starts</param>
    /// <param name="_CStep">Distance between neighbouring table elements</param>
    /// <param name="_Tbl">The table itself</param>
    public DistDistCorrStruct(int _CStart, int _CStep, int[] _Tbl) {
      CStart = _CStart;
      CStep = _CStep;
      Tbl = _Tbl;
      NPoints = Tbl.Length;
    }
    /// <summary>
    /// Constructs empty correction structure
    /// </summary>
    public DistDistCorrStruct() {}

    /// <summary>
    /// Constructs new correction structure as a copy of the other one
    /// </summary>
    /// <param name="ddc">A correction structure to clone</param>
    public DistDistCorrStruct(DistDistCorrStruct ddc)
      : this(ddc.CStart, ddc.CStep, (int[])ddc.Tbl.Clone()) {
    }

    /// <summary>
    /// Calculates correction amount for defined distance
    /// </summary>
    /// <param name="r">Distance for defining correction</param>
    /// <returns>Correction amount</returns>
    public double GetCorr(double r) {
      if(Tbl == null || CStep == 0) return 0;
      // Fractional table position; e.g. CStart 1000, CStep 500, r 1750 gives index 1 with weight
      // 0.5.
      double pos = (r - CStart) / CStep;
      int p = (int)Math.Floor(pos);
      pos -= p;
      // Distances outside the table clamp to the end values rather than extrapolating.
      if(p < 0) return Tbl[0];
      if(p >= (NPoints - 1)) return Tbl[NPoints - 1];
      return pos * Tbl[p + 1] + (1 - pos) * Tbl[p];
    }

    /// <summary>
    /// Adds specified correction structure to the current therough adding of correction tables' elements
    /// </summary>
    /// <param name="ddc">Correction structure to add</param>
    public void AddCorr(DistDistCorrStruct ddc) {
      if(ddc.Tbl == null) return;
      if(Tbl == null) {
        Tbl = (int[])ddc.Tbl.Clone();
        CStart = ddc.CStart;
        CStep = ddc.CStep;
        NPoints = ddc.NPoints;
        return;
      }
      // The result keeps the longer table and the receiver's start and step; the tables are summed
      // by index without checking that grids match.
      if(NPoints < ddc.NPoints) {
        var tbl = (int[])ddc.Tbl.Clone();
        _addarr(tbl, Tbl);
        Tbl = tbl;
        NPoints = ddc.NPoints;
        return;
      }
      _addarr(Tbl, ddc.Tbl);
    }

    private void _addarr(int[] _res, int[] _src) {
      int ln = _res.Length;
      int ln1 = _src.Length;
      for(int i = 0; (i < ln1) && (i < ln); i++)
        _res[i] += _src[i];
      // Where the source is shorter, its last value is added to the remaining entries.
      for(int i = ln1; i < ln; i++)
        _res[i] += _src[ln1 - 1];
    }
  }

  /// <summary>
  ///   The class describes data, that are necessary to adjust the measured values at phase/distance conversions
  /// </summary>
  public class CorrData {

    #region offsets

    #region xtalk

    /// <summary>
    ///   Optical Xtalk along axis X (The same as phase crosstalk)
    /// </summary>
    public double OXTX;

    /// <summary>
    ///   Optical Xtalk along axis Y (The same as phase crosstalk)
    /// </summary>
    public double OXTY;

    private const int MaxNFour = 20;

    #endregion

    #region backxtalk

    /// <summary>
    ///   Amount of "back" Xtalk along axis X,  inverters along Y
    /// </summary>
    public double BackXTX;

    /// <summary>
    ///   Amount of "back" Xtalk along axis Y,  inverters along X
    /// </summary>
    public double BackXTY;

    #endregion

    #region amplifier correction

    /// <summary>
    ///   Array of temperature values and corresponded corrections for the active laser and its amplifier
    /// </summary>
    public double[] LTempLaser;

    /// <summary>
    /// Coefficients of laser temperature dependence polynom
    /// </summary>
    public double[] LTempPol {
      get {
        return LTempLaser;
      }
      set {
        LTempLaser = value;
      }
    }


    /// <summary>
    /// Coefficients of receiver temperature dependence polynom
    /// </summary>
    public double[] LTempReceiver;
    /// <summary>
    /// Coefficients of board temperature dependence polynom
    /// </summary>
    public double[] LTempBoard;

    #endregion

    #region Rays
    public double m_Freq;
    public double[] m_MarkerData;
    public double[] m_RMCorrA;
    public double[] m_RMCorrTRC;
    public double[] m_RMCorrTL;
    public int m_L0;
    public int m_Ph0;
    #endregion

    #endregion

    #region corrections

    #region freqdep_phcorr

    /// <summary>
    ///   Frequency (or wavelength) in MHz
    /// </summary>
    public void SetFreqValue(double F) {
      m_Freq = F;
      // Constant is half the speed of light in m/s, so m_L0 is the half wavelength; e.g. 10 gives
      // 14989622.
      m_L0 = (int)(1.49896229E8 / F);
    }
    #endregion
    #endregion
    #region distcorr
    public double[] m_DACorr;
    #endregion

    /// <summary>
    ///   Max value of possible crosstalk
    /// </summary>
    public double MaxXTValue = 100;

    #region Polynom

    /// <summary>
    ///   Calculates polynom's value
    /// </summary>
    /// <param name="coef">Coefficients of the polinom, that has the form Coef[0] + Coef[1]*x + Coef[2]*x^2...</param>
    /// <param name="x">Polynom's argument</param>
    /// <returns>Polynom's value in the specified point x</returns>
    public static double PolynomVal(double[] coef, double x) {
      double res = 0, xp = 1;
      // coef[0] is the reference argument; the polynomial is in (x - coef[0]) with coefficients
      // from index 1.
      x -= coef[0];
      for(int i = 1; i < coef.Length; i++) {
        res += xp * coef[i];
        xp *= x;
      }

      return res;
    }
    #endregion

    /// <summary>
    /// Clears the offsets, the temperature corrections and the amplitude and marker tables
    /// </summary>
    public void ClearCorrections() {
      OXTX = OXTY = 0;
      BackXTX = BackXTY = 0;
      m_DACorr = null;
      LTempBoard = LTempLaser = LTempReceiver = m_MarkerData = null;
    }
  }

  public class AmpCorrector : IAmpCorrector {
    private double[] m_dacorr;
    public AmpCorrector(double[] dacorr) { m_dacorr = dacorr; }
    /// <summary>
    ///   Adjusts the measured amplitude in according the correction template
    /// </summary>
    /// <param name="Z">Distance, wherein the measurement was performed</param>
    /// <param name="A">Intial amplitude</param>
    /// <returns>Expected amplitude in the absence of natural factors</returns>
    public int GetAdjustedAmplitude(int Z, int A) {
      return GetAdjustedAmplitude(Z, A, m_dacorr);
    }
    internal static int GetAdjustedAmplitude(int Z, int A, double[] da) {
      double res = A;
      double ampcorr = 0; //коррекция
      if(da != null && Z > 0) {
        // Layout of da is pairs (x, y) starting at index 2; below the first x the correction grows
        // linearly from zero.
        if(Z < da[2]) { //мы находимся внутри интервала прямого пропорциональной зависимости
          double zpart = Z / da[2];
          ampcorr = da[3] * zpart;
        } else { //если мы здесь, то в da имеется не менее 2-х точек
          int n = da.Length / 2;
          bool notfnd = false;
          //последнюю границу у нас может быть, может не быть, а предпоследняя гарантированно известна
          double lastx = 0;
          double lasty = 0;
          //ищем полусегмент (xn;yn], в котором находится наш Z
          for(int i = 1; i < n; i++) {
            double xn = da[2 * i];
            double yn = da[2 * i + 1];
            if(Z < xn) {
              // Linear interpolation between the previous and current breakpoints.
              ampcorr = lasty + (yn - lasty) * (Z - lastx) / (xn - lastx);
              notfnd = true;
              break;
            }
            lastx = xn;
            lasty = yn;
          }
          if(!notfnd) {
            //мы не обнаружили полусегмент, где x удовлетворяет условию x < {xn}, поэтому
            //считаем, что ампкорр слабеет как квадратичная кривая yn(xn/x)^2
            double xpart = lastx / Z;
            ampcorr = lasty * MyMath.sqr(xpart);
          }
        }
      }

      // A non-positive correction leaves the amplitude unchanged instead of dividing by it.
      if(ampcorr > 0) res = A / ampcorr;
      // Clamps to int range before the cast; a negative result is not clamped.
      return (int)Math.Min(res, int.MaxValue);
    }
  }
}

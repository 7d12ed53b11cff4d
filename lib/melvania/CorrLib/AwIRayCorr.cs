using melvania.lib.Interfaces;
using norlania.lib.math;

namespace melvania.CorrLib {
  /// <summary>
  /// A set of operation of corrections and recognizing, that can be applied for rays corrections
  /// </summary>
  [System.Flags]
  public enum CorrectionOperation {
    /// <summary>
    ///   Tall of the laser pulse, resulted from the switching process shifts distance value 
    /// </summary>
    XTalk = 0x00000001,
    /// <summary>
    ///   Optical Crosstalk (leaking of the laser light through optical dividers, that separate the emitter and the receiver
    /// </summary>
    OptXTalk = 0x00000002,
    /// <summary>
    /// Value 0x4 is unused.
    /// </summary>
    ZPhase = 0x00000008,
    /// <summary>
    /// LTemp and LTempLaser share one bit, so they are the same operation.
    /// </summary>
    LTemp = 0x00000010,
    LTempLaser = 0x00000010,
    CDistAmpl = 0x00000040,
    CDistDist = 0x00000100,
    LTempReceiver = 0x00000200,
    LTempBoard = 0x00000400,
    /// <summary>
    ///   Correction of the distance measurement due to air refraction
    /// </summary>
    CAirRefraction = 0x00000800
  }

  /// <summary>
  /// Corrector interface to operate with rays
  /// </summary>
  public interface IRayCorr {
    /// <summary>
    /// Corrects specified in pt phase values according to the operations
    /// </summary>
    PhasePT Correct(PhasePT pt, CorrectionOperation opers);
    /// <summary>
    /// Converts phase to amplitude+distance
    /// </summary>
    AmpDistPT Convert(PhasePT pt);
    /// <summary>
    /// Makes specified correction operations for amplitude+distance point
    /// </summary>
    /// <param name="pt">Amplitude+distance point</param>
    /// <param name="opers">Operations for correcting</param>
    /// <returns></returns>
    AmpDistPT CorrectAD(AmpDistPT pt, CorrectionOperation opers);

    /// <summary>
    /// Performs only dist->dist adjust using copy of the corrector
    /// </summary>
    AmpDistPT DistDistCorr(AmpDistPT pt);

    /// <summary>
    /// Xtalk offset assumed to be eliminated
    /// </summary>
    PhasePT XTalk { get; set; }

    /// <summary>
    /// Sets the current temperature values
    /// </summary>
    /// <param name="_tLaser"></param>
    /// <param name="_tReceiver"></param>
    /// <param name="_tBoard"></param>
    void SetTemp(double _tLaser, double _tReceiver, double _tBoard);

    /// <summary>
    /// Correction data, that was used to construct the corrector
    /// </summary>
    IRayCorrData Data { get; }
    
    /// <summary>
    /// Obtains a structure of correction operations, that shows, what correction are realized for the corrector
    /// </summary>
    /// <returns>A structure, that shows, what correction are realized for the corrector</returns>
    CorrectionOperation HasData();
  }

  /// <summary>
  /// Interface to adjust amplitudes (noncorrected manually)
  /// </summary>
  public interface IAmpCorrector {
    /// <summary>
    /// Adjusts requested amplitude according the correction template
    /// </summary>
    /// <param name="Z">Distance, to the target</param>
    /// <param name="A">Requested amplitude</param>
    /// <returns>Adjusted amplitude</returns>
    int GetAdjustedAmplitude(int Z, int A);
  }
}

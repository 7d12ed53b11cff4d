using System;
using melvania.lib.Interfaces;
namespace melvania.CorrLib
{
  /// <summary>
  /// Interface to acccess necessary corrections structure to correct parameters for Rays
  /// </summary>
  public interface IRayCorrData
  {
    /// <summary>
    /// Main frequency's name in HEX. (Frequency in hex mode, if wavelength is undefined)
    /// </summary>
    string FIdx { get; }
    /// <summary>
    /// Array of temperature values and corresponded corrections for the active laser and its amplifier
    /// </summary>
    double[] LTempLaser { get;}
    /// <summary>
    /// Coefficients of lasers temperature dependence polynom
    /// </summary>
    double[] LTempReceiver { get; }
    /// <summary>
    /// Coefficients of boards temperature dependence polynom
    /// </summary>
    double[] LTempBoard { get; }
    /// <summary>
    /// Coefficients of rays generator temperature polynom
    /// </summary>
    double[] LTempRM { get; }
    /// <summary>
    /// Array of temperature values and the corresponded amount of balance amplitude requested
    /// </summary>
    ACorrStruct ACorr { get; }
    /// <summary>
    /// Data to correct distance non-linearity
    /// </summary>
    DistDistCorrStruct DCorr { get; }

    /// <summary>
    /// Coefficients of the amplitude dependence as far as the distance increases
    /// </summary>
    double[] DACorr { get; }
    /// <summary>
    /// Light wavelength
    /// </summary>
    int WaveLength { get; }
    /// <summary>
    /// Laser frequency in MHz
    /// </summary>
    double Freq { get; }
    /// <summary>
    /// Minimal distance to the target. Zphase shifts the value
    /// </summary>
    int ZPhase { get; }
		/// <summary>
		/// Data to match phases corrections according the markers
		/// </summary>
		double[] MarkerData { get; }
		/// <summary>
		/// Data to correct amplitudes according the markers
		/// </summary>
		double[] RMCorrA { get; }
		/// <summary>
		/// Data to correct phases according the markers
		/// </summary>
		double[] RMCorrTRC { get; }
		/// <summary>
		/// Data to correct phases as far as temperature vary
		/// </summary>
		double[] RMCorrTL { get; }
		/// <summary>
		/// Define, whether the frequency was eariler inverted by the correcting program
		/// </summary>
		bool InvFreq { get; }
    /// <summary>
    /// Phase offset to be exclude along axis X by default, if optics shifted the measuring ray
    /// </summary>
    double OptXTX { get; }
    /// <summary>
    /// Phase offset to be exclude along axis Y by default, if optics shifted the measuring ray
    /// </summary>
    double OptXTY { get; }
    /// <summary>
    /// Phase offset to be exclude along axis X by default, caused by crosstalk
    /// </summary>
    double BackXTX { get; }
    /// <summary>
    /// Phase offset to be exclude along axis Y by default, caused by crosstalk
    /// </summary>
    double BackXTY { get; }
    /// <summary>
    /// Max value of possible crosstalk as far as correction data was created
    /// </summary>
    double MaxXTalk { get; }

    /// <summary>
    /// Copies correction data to correction context</summary>
    /// <param name="irs"></param>
    void PushInformation(IRayCorrSetter irs);
    /// <summary>
    /// Drops all corrections to zero
    /// </summary>
    void ClearCorrections();
  }

}

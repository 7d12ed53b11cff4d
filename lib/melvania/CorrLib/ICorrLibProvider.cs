using System.Diagnostics.CodeAnalysis;
using melvania.lib.Gen;
namespace melvania.CorrLib {
  /// <summary>
  /// Interface of Correction Data Provider
  /// </summary>
  public interface ICorrLibProvider {
    /// <summary>
    /// Provide correction library for the specified datafile and the laser frequency referencing
    /// the frequency list index
    /// </summary>
    /// <param name="freqIdx">Frequency list index</param>
    /// <returns>Readonly reference to correction library correponding the specified frequecy</returns>
    IRayCorr GetCorrector(int freqIdx);
    /// <summary>
    ///   Получает корректор по имени конфигурации и значению частоты
    /// </summary>
    /// <param name="xConfig"> имя конфигурации, например, "Sites\Multivue\HW_Config" </param>
    /// <param name="freq"> значение частоты в МГц </param>
    /// <returns>
    ///   корректор или null, если не смогли найти подходящие корректировки
    /// </returns>
    IRayCorr GetCorrector(string xConfig, double freq);
  }
}

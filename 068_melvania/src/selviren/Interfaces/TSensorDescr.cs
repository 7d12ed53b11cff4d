using melvania.sc.ScanLib;

namespace melvania.lib.Interfaces
{
  //scanner sensor info
  public class TSensorDescr
  {
    /// <summary>
    /// Which part the sensor plays.
    /// </summary>
    public TSensor Role { get; set; }    // Sensor role
    /// <summary>
    /// Sensor number used in the textual sensor index configuration.
    /// </summary>
    public int Index { get; set; }       // Textual Sensor Name to be used with RTEnvironment XML configuration files TextualSensorIndexes.xml
  }
}

using System.Xml.Serialization;

namespace melvania.lib.RSParm
{
  /// <summary>
  /// Summary description for PTypeDescrEmb.
  /// </summary>
  public class PTypeDescrEmb : PTypeDescrInt
  {
    /// <summary>
    /// Same parsing, defaults and range rules as int.
    /// </summary>
    public PTypeDescrEmb()
    {
    }
  }
}

using System.Xml.Serialization;

namespace melvania.lib.RSParm
{
  /// <summary>
  /// runtime type emulator
  /// </summary>
  public class XTypeAnyT : XTypeT
  {
    /// <summary>
    /// Maps to PTypeDescrAny, which takes values as they are.
    /// </summary>
    public XTypeAnyT(): base()
    {}
  }//class XTypeAnyT
}//namespace

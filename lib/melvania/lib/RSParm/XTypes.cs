/*
 * Classes that XmlSerializer maps onto the DEFINE element, one object per element. Each Parm
 * becomes an XParmT whose single type element is turned into a class by its element name, and a
 * Vector nests one more type element for its items. Optional numeric and boolean attributes are
 * paired with an XmlIgnore flag ending in Specified. The serializer sets that flag when the
 * attribute is present and checks it before writing, so a consumer must test the flag before
 * trusting a 0 or false. String attributes have no such flag and are null when absent.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace melvania.lib.RSParm
{
  // XML data classes of the parameter descriptors (the DEFINE element of a parameter file, or a
  // *.PDescr.xml resource): PDescr.RegisterFromXml reads an XParmGroupT, and PTypeDescr.FromXTypeT
  // picks the descriptor class by the class of each Parm's type element.
  //
  // <DEFINE>
  //   <Parm name="Speed"><Description>..</Description><Units>mm/s</Units>
  //     <Int minval="0" maxval="100" default="10"/></Parm>
  //   <Parm name="Mode"><IntEnum default="Fast"><EnumValue number="1">Fast</EnumValue></IntEnum></Parm>
  //   <Parm name="Axes"><Vector separator="," maxsize="3"><Double/></Vector></Parm>
  // </DEFINE>

  [XmlRoot("DEFINE", IsNullable = false)]
  public class XParmGroupT
  {
    /// <summary>
    /// Parm children follow one another with no wrapper element; when there is no Parm at all, the
    /// array stays null rather than empty.
    /// </summary>
    [XmlElement("Parm")]
    public XParmT[] Parm;
  }

  public class XParmT
  {
    public string Description;
    public string Render;
    public string Units;
    /// <summary>
    /// The element name decides the class stored in Item: an Int element yields XTypeIntT and an
    /// Emb element yields XTypeEmbT. XTypeEmbT derives from XTypeIntT, and XTypeFilenameT from
    /// XTypeTextT, so an is-test for the base class also matches the subclass; tests for the
    /// subclass must come first.
    /// </summary>
    [XmlElement("Bool", typeof(XTypeBoolT))]
    [XmlElement("Int", typeof(XTypeIntT))]
    [XmlElement("Emb", typeof(XTypeEmbT))]
    [XmlElement("Double", typeof(XTypeDoubleT))]
    [XmlElement("Text", typeof(XTypeTextT))]
    [XmlElement("Filename", typeof(XTypeFilenameT))]
    [XmlElement("Vector", typeof(XTypeVectorT))]
    [XmlElement("TextEnum", typeof(XTypeTextEnumT))]
    [XmlElement("IntEnum", typeof(XTypeIntEnumT))]
    public XTypeT Item;
    [XmlAttribute]
    public string name;
  }

  public class XTypeT
  {
  }

  public class XTypeBoolT : XTypeT
  {
    [XmlAttribute]
    public bool @default;
    [XmlIgnore]
    public bool defaultSpecified;
  }

  public class XTypeIntT : XTypeT
  {
    [XmlAttribute]
    public int @default;
    [XmlIgnore]
    public bool defaultSpecified;
    [XmlAttribute]
    public int minval;
    [XmlIgnore]
    public bool minvalSpecified;
    [XmlAttribute]
    public int maxval;
    [XmlIgnore]
    public bool maxvalSpecified;
  }

  public class XTypeEmbT : XTypeIntT
  {
  }

  public class XTypeDoubleT : XTypeT
  {
    [XmlAttribute]
    public double @default;
    [XmlIgnore]
    public bool defaultSpecified;
    [XmlAttribute]
    public double minval;
    [XmlIgnore]
    public bool minvalSpecified;
    [XmlAttribute]
    public double maxval;
    [XmlIgnore]
    public bool maxvalSpecified;
  }

  public class XTypeTextT : XTypeT
  {
    [XmlAttribute]
    public string @default;
    [XmlAttribute]
    public int minlen;
    [XmlIgnore]
    public bool minlenSpecified;
    [XmlAttribute]
    public int maxlen;
    [XmlIgnore]
    public bool maxlenSpecified;
  }

  public class XTypeFilenameT : XTypeTextT
  {
  }

  public class XTypeVectorT : XTypeT
  {
    /// <summary>
    /// A Vector without a separator attribute keeps the ',' set here, and the DefaultValue below
    /// makes the serializer leave the attribute out when it is still ','. Vector is not among the
    /// item element names, so a vector of vectors cannot be read.
    /// </summary>
    public XTypeVectorT()
    {
      separator = ",";
    }
    /// <remarks>type of the elements</remarks>
    [XmlElement("Bool", typeof(XTypeBoolT))]
    [XmlElement("Int", typeof(XTypeIntT))]
    [XmlElement("Emb", typeof(XTypeEmbT))]
    [XmlElement("Double", typeof(XTypeDoubleT))]
    [XmlElement("Text", typeof(XTypeTextT))]
    [XmlElement("Filename", typeof(XTypeFilenameT))]
    [XmlElement("TextEnum", typeof(XTypeTextEnumT))]
    [XmlElement("IntEnum", typeof(XTypeIntEnumT))]
    public XTypeT Item;
    [XmlAttribute]
    [DefaultValue(",")]
    public string separator;
    [XmlAttribute]
    public int minsize;
    [XmlIgnore]
    public bool minsizeSpecified;
    [XmlAttribute]
    public int maxsize;
    [XmlIgnore]
    public bool maxsizeSpecified;
  }

  public class XTypeTextEnumT : XTypeT
  {
    /// <summary>
    /// Each EnumValue element's text is one label, kept in file order; unlike IntEnum, these labels
    /// carry no number.
    /// </summary>
    [XmlElement("EnumValue")]
    public string[] EnumValue;
    [XmlAttribute]
    public string @default;
  }

  public class XTypeIntEnumT : XTypeT
  {
    [XmlElement("EnumValue")]
    public XTypeIntEnumTEnumValue[] EnumValue;
    /// <remarks>label of the default value</remarks>
    [XmlAttribute]
    public string @default;
  }

  /// <summary>
  /// An EnumValue with number="1" and the text Fast reads as number 1 and Value "Fast".
  /// </summary>
  public class XTypeIntEnumTEnumValue
  {
    [XmlAttribute]
    public int number;
    /// <remarks>label</remarks>
    [XmlText]
    public string Value;
  }
}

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

  /// <remarks/>
  [XmlRoot("DEFINE", IsNullable = false)]
  public class XParmGroupT
  {
    /// <remarks/>
    [XmlElement("Parm")]
    public XParmT[] Parm;
  }

  /// <remarks/>
  public class XParmT
  {
    /// <remarks/>
    public string Description;
    /// <remarks/>
    public string Render;
    /// <remarks/>
    public string Units;
    /// <remarks/>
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
    /// <remarks/>
    [XmlAttribute]
    public string name;
  }

  /// <remarks/>
  public class XTypeT
  {
  }

  /// <remarks/>
  public class XTypeBoolT : XTypeT
  {
    /// <remarks/>
    [XmlAttribute]
    public bool @default;
    /// <remarks/>
    [XmlIgnore]
    public bool defaultSpecified;
  }

  /// <remarks/>
  public class XTypeIntT : XTypeT
  {
    /// <remarks/>
    [XmlAttribute]
    public int @default;
    /// <remarks/>
    [XmlIgnore]
    public bool defaultSpecified;
    /// <remarks/>
    [XmlAttribute]
    public int minval;
    /// <remarks/>
    [XmlIgnore]
    public bool minvalSpecified;
    /// <remarks/>
    [XmlAttribute]
    public int maxval;
    /// <remarks/>
    [XmlIgnore]
    public bool maxvalSpecified;
  }

  /// <remarks/>
  public class XTypeEmbT : XTypeIntT
  {
  }

  /// <remarks/>
  public class XTypeDoubleT : XTypeT
  {
    /// <remarks/>
    [XmlAttribute]
    public double @default;
    /// <remarks/>
    [XmlIgnore]
    public bool defaultSpecified;
    /// <remarks/>
    [XmlAttribute]
    public double minval;
    /// <remarks/>
    [XmlIgnore]
    public bool minvalSpecified;
    /// <remarks/>
    [XmlAttribute]
    public double maxval;
    /// <remarks/>
    [XmlIgnore]
    public bool maxvalSpecified;
  }

  /// <remarks/>
  public class XTypeTextT : XTypeT
  {
    /// <remarks/>
    [XmlAttribute]
    public string @default;
    /// <remarks/>
    [XmlAttribute]
    public int minlen;
    /// <remarks/>
    [XmlIgnore]
    public bool minlenSpecified;
    /// <remarks/>
    [XmlAttribute]
    public int maxlen;
    /// <remarks/>
    [XmlIgnore]
    public bool maxlenSpecified;
  }

  /// <remarks/>
  public class XTypeFilenameT : XTypeTextT
  {
  }

  /// <remarks/>
  public class XTypeVectorT : XTypeT
  {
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
    /// <remarks/>
    [XmlAttribute]
    [DefaultValue(",")]
    public string separator;
    /// <remarks/>
    [XmlAttribute]
    public int minsize;
    /// <remarks/>
    [XmlIgnore]
    public bool minsizeSpecified;
    /// <remarks/>
    [XmlAttribute]
    public int maxsize;
    /// <remarks/>
    [XmlIgnore]
    public bool maxsizeSpecified;
  }

  /// <remarks/>
  public class XTypeTextEnumT : XTypeT
  {
    /// <remarks/>
    [XmlElement("EnumValue")]
    public string[] EnumValue;
    /// <remarks/>
    [XmlAttribute]
    public string @default;
  }

  /// <remarks/>
  public class XTypeIntEnumT : XTypeT
  {
    /// <remarks/>
    [XmlElement("EnumValue")]
    public XTypeIntEnumTEnumValue[] EnumValue;
    /// <remarks>label of the default value</remarks>
    [XmlAttribute]
    public string @default;
  }

  /// <remarks/>
  public class XTypeIntEnumTEnumValue
  {
    /// <remarks/>
    [XmlAttribute]
    public int number;
    /// <remarks>label</remarks>
    [XmlText]
    public string Value;
  }
}

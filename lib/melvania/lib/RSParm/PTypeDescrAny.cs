/*
 * Type descriptor that accepts any value: text is kept with surrounding whitespace trimmed, and
 * every value passes the check.
 */
using System;
using System.Xml.Serialization;

namespace melvania.lib.RSParm
{
  /// <summary>
  /// Summary description for PTypeDescrAny.
  /// </summary>
  public class PTypeDescrAny : PTypeDescr
  {
    public PTypeDescrAny()
    {
    }

    //StringConverter
    public override Type BaseType { get { return typeof(object); }  }
    public override Type XType { get { return typeof(XTypeT); }  }

    public override object ValueFromString(string s)
    {
      return s.Trim();
    }
    public override bool ValueCheck(object v)
    {
      return true;
    }
  }
}

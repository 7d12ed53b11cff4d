/*
 * Boolean type descriptor: text is lowercased and parsed with XML rules, and the default comes
 * from the XTypeBoolT item only when that item marks a default as specified.
 */
using System;
using System.Xml;

namespace melvania.lib.RSParm
{
  /// <summary>
  /// Summary description for PTypeDescrBool.
  /// </summary>
  public class PTypeDescrBool : PTypeDescr
  {
    public PTypeDescrBool()
    {
    }

    //BooleanConverter
    public override Type BaseType { get { return typeof(bool); }  }
    public override Type XType { get { return typeof(XTypeBoolT); }  }

    public override object ValueFromString(string s)
    {
      // XmlConvert accepts only true/false/1/0 after lowercasing, so "TRUE" parses and "yes"
      // throws FormatException.
      return System.Xml.XmlConvert.ToBoolean(s.ToLower());
    }
    public override bool ValueCheck(object v)
    {
      return v is bool;
    }

    private XTypeBoolT myXTD { get { return (XTypeBoolT)XTD; } }

    public override bool HasDefault
    {
      get {
        XTypeBoolT myXTD = this.myXTD;
        return null != myXTD && myXTD.defaultSpecified;
      }
    }
    [System.Diagnostics.DebuggerHidden]
    public bool DefaultValue
    {
      // Reads the schema value without checking HasDefault; Default does that check.
      get { return myXTD.@default; }
    }
    public override object Default
    {
      get {
        return HasDefault ? (object)DefaultValue : base.Default;
      }
    }
  }
}

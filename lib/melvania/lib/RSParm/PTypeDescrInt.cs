/*
 * Integer type descriptor whose optional minimum, maximum and default come from the XTypeIntT item
 * behind XTD. Bounds and default count only when their "Specified" flags are set, and missing
 * bounds widen to the full int range.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

namespace melvania.lib.RSParm
{
  /// <summary>
  /// Summary description for PTypeDescrInt.
  /// </summary>
  public class PTypeDescrInt : PTypeDescr
  {
    public PTypeDescrInt()
    {
    }

    //Int32Converter
    public override Type BaseType { get { return typeof(int); }  }
    public override Type XType { get { return typeof(XTypeIntT); }  }

    public override object ValueFromString(string s)
    {
      // Invariant XML parsing: no hex prefix, group separators or decimals, so "0x10" and "1,000"
      // throw FormatException.
      return System.Xml.XmlConvert.ToInt32(s);
    }
    //Int32
    public override bool ValueCheck(object v)
    {
      int i;
      try {
        // Convert.ToInt32 rounds fractional values to the nearest even integer before the bounds
        // check, e.g. 2.5 gives 2 and 3.5 gives 4; values outside int range throw
        // OverflowException, which is logged and returns false.
        i = System.Convert.ToInt32(v);
      } catch (Exception x) {
        melvania.lib.Gen.LogWin.TraceError(x);
        return false;
      }
      // Inclusive bounds, e.g. min 1 and max 10 accept both 1 and 10.
      if (MinValue > i)
        return false;
      if (i > MaxValue)
        return false;
      return true;
    }


    /// <summary>
    /// Throws InvalidCastException if XTD holds a different XType subclass.
    /// </summary>
    private XTypeIntT myXTD { get { return (XTypeIntT)XTD; } }

    public override bool HasDefault
    {
      get {
        XTypeIntT myXTD = this.myXTD;
        return null != myXTD && myXTD.defaultSpecified;
      }
    }
    public bool HasMin
    {
      get {
        XTypeIntT myXTD = this.myXTD;
        return null != myXTD && myXTD.minvalSpecified;
      }
    }
    public bool HasMax
    {
      get {
        XTypeIntT myXTD = this.myXTD;
        return null != myXTD && myXTD.maxvalSpecified;
      }
    }
    [System.Diagnostics.DebuggerHidden]
    public int DefaultValue
    {
      get { return myXTD.@default; }
    }
    public override object Default
    {
      get {
        return HasDefault ? (object)DefaultValue : base.Default;
      }
    }
    public int MinValue
    {
      get {
        XTypeIntT myXTD = this.myXTD;
        return (null == myXTD || !myXTD.minvalSpecified) ? int.MinValue : myXTD.minval;
      }
    }
    public int MaxValue
    {
      get {
        XTypeIntT myXTD = this.myXTD;
        return (null == myXTD || !myXTD.maxvalSpecified) ? int.MaxValue : myXTD.maxval;
      }
    }
  }
}

/*
 * Double type descriptor whose optional minimum, maximum and default come from the XTypeDoubleT
 * item behind XTD. A bound or default counts only when its "Specified" flag is set; a missing
 * bound widens to the full double range.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

namespace melvania.lib.RSParm
{
  /// <summary>
  /// Summary description for PTypeDescrDouble.
  /// </summary>
  public class PTypeDescrDouble : PTypeDescr
  {
    public PTypeDescrDouble()
    {
    }

    //DoubleConverter
    public override Type BaseType { get { return typeof(double); }  }
    public override Type XType { get { return typeof(XTypeDoubleT); }  }

    public override object ValueFromString(string s)
    {
      // Commas become dots, so "1,5" gives 1.5, but "1,000.5" becomes "1.000.5" and throws
      // FormatException under XmlConvert's invariant rules.
      return System.Xml.XmlConvert.ToDouble(s.Replace(',','.'));
    }
    public override bool ValueCheck(object v)
    {
      double i;
      try {
        // A failed conversion is logged and reported as an invalid value instead of being thrown.
        i = System.Convert.ToDouble(v);
      } catch (Exception x) {
        melvania.lib.Gen.LogWin.TraceError(x);
        return false;
      }
      // Both bounds are inclusive; an unspecified bound is double.MinValue or double.MaxValue, so
      // the check passes on that side.
      if (MinValue > i)
        return false;
      if (i > MaxValue)
        return false;
      return true;
    }


    /// <summary>
    /// A null XTD makes the Has* properties false and the bounds fall back; an XTD of another XType
    /// subclass throws InvalidCastException.
    /// </summary>
    private XTypeDoubleT myXTD { get { return (XTypeDoubleT)XTD; } }

    public override bool HasDefault
    {
      get {
        XTypeDoubleT myXTD = this.myXTD;
        return null != myXTD && myXTD.defaultSpecified;
      }
    }
    public bool HasMin
    {
      get {
        XTypeDoubleT myXTD = this.myXTD;
        return null != myXTD && myXTD.minvalSpecified;
      }
    }
    public bool HasMax
    {
      get {
        XTypeDoubleT myXTD = this.myXTD;
        return null != myXTD && myXTD.maxvalSpecified;
      }
    }
    [System.Diagnostics.DebuggerHidden]
    public double DefaultValue
    {
      get { return myXTD.@default; }
    }
    public override object Default
    {
      get {
        return HasDefault ? (object)DefaultValue : base.Default;
      }
    }
    public double MinValue
    {
      get {
        XTypeDoubleT myXTD = this.myXTD;
        return (null == myXTD || !myXTD.minvalSpecified) ? double.MinValue : myXTD.minval;
      }
    }
    public double MaxValue
    {
      get {
        XTypeDoubleT myXTD = this.myXTD;
        return (null == myXTD || !myXTD.maxvalSpecified) ? double.MaxValue : myXTD.maxval;
      }
    }
  }
}

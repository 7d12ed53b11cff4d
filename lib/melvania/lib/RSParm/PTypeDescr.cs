/*
 * Turns an XML type description into a parameter type descriptor that parses, checks and formats
 * values. A static table links each XML type class to a descriptor class. FromXTypeT looks up the
 * description's runtime type, creates that descriptor with its parameterless constructor and
 * stores the description in it, where subclasses read limits and defaults through XTD.
 * StringFromValue writes doubles in XML form and other values through ToString.
 */
using System;

namespace melvania.lib.RSParm
{
  /// <summary>
  /// Summary description for PTypeDescr.
  /// </summary>
  public abstract class PTypeDescr
  {
    public abstract Type BaseType { get; }
    public abstract Type XType { get; }
    public abstract object ValueFromString(string s);
    public abstract bool ValueCheck(object v);

    public XTypeT XTD { get { return m_xtd; }  }
    private XTypeT m_xtd;

    public PTypeDescr()
    {
    }

    /// <summary>
    /// XML type class to descriptor class; FromXTypeT builds descriptors from this table.
    /// </summary>
    static PTypeDescr()
    {
      ms_ht = new System.Collections.Hashtable();

      // A plain XTypeT maps to the untyped descriptor.
      ms_ht.Add(typeof(XTypeT),         typeof(PTypeDescrAny));
      ms_ht.Add(typeof(XTypeAnyT),      typeof(PTypeDescrAny));
      ms_ht.Add(typeof(XTypeBoolT),     typeof(PTypeDescrBool));
      ms_ht.Add(typeof(XTypeIntT),      typeof(PTypeDescrInt));
      ms_ht.Add(typeof(XTypeEmbT),      typeof(PTypeDescrEmb));
      ms_ht.Add(typeof(XTypeDoubleT),   typeof(PTypeDescrDouble));
      ms_ht.Add(typeof(XTypeTextT),     typeof(PTypeDescrText));
      ms_ht.Add(typeof(XTypeFilenameT), typeof(PTypeDescrFilename));
      ms_ht.Add(typeof(XTypeVectorT),   typeof(PTypeDescrVector));
      ms_ht.Add(typeof(XTypeTextEnumT), typeof(PTypeDescrTextEnum));
      ms_ht.Add(typeof(XTypeIntEnumT), typeof(PTypeDescrIntEnum));
    }
    public static PTypeDescr FromXTypeT( XTypeT xtd )
    {
      // The lookup uses the exact runtime type, so a subclass of a listed XML type is not matched
      // and falls back below.
      Type t = (Type)ms_ht[xtd.GetType()];
      // Unlisted XML types fall back to the untyped descriptor.
      if (null == t)
        t = typeof(PTypeDescrAny);
      // Every call creates a new descriptor, so each descriptor class needs a public parameterless
      // constructor.
      PTypeDescr ptd = (PTypeDescr)System.Activator.CreateInstance( t );
      ptd.m_xtd = xtd;
      return ptd;
    }

    private static System.Collections.Hashtable ms_ht;


    public virtual string StringFromValue( object val )
    {
      if( null == val )
        return "";
      // XmlConvert ignores the current culture, e.g. 1.5 always gives "1.5", never "1,5".
      if( val is double )
        return System.Xml.XmlConvert.ToString((double)val);
      return val.ToString();
    }
    public virtual bool HasDefault
    {
      // Subclasses that have a default override both HasDefault and Default.
      get { return false; }
    }
    public virtual object Default
    {
      get { return null; }
    }
  }//PTypeDescr
}

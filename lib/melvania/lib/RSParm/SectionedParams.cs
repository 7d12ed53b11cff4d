/*
 * Holds named Params sections in a hashtable and writes them as XML. The output has a PARAMETERS
 * root carrying a version attribute, one SECTION per section with a NAME attribute, and PRMELEMENT
 * children whose text is the value. Adding a Params merges it into the section of the same name,
 * creating that section first. Section and parameter names are sorted on output, so the XML does
 * not depend on hashtable order.
 */
using System;
using System.Xml;
using System.Collections;

namespace melvania.lib.RSParm
{
  /// <summary>
  /// Model-driven handler of Parameters
  /// </summary>
  public class SectionedParams : ISParams, System.Collections.IEnumerable
  {
    /// <summary>
    /// Constants for backward compatibility
    /// </summary>
    public const string strPrmName = "NAME";
    /// <summary>
    /// Both constants are "NAME", so sections and parameters use the same attribute name.
    /// </summary>
    public const string strSectionName = "NAME";

    #region Tags
    /// <summary>
    /// Обозначение тэгов - XML
    /// </summary>
    public const string CXmlSectName    = "SECTION";
    public const string CXmlTopName     = "PARAMETERS";

    public const string strDefaultSectName  = "default";
    public const string strPrmTag           = "PRMELEMENT";

    public const string  cstrVersion        = "version";
    #endregion
    
    string  m_version;
    // версия файла
    public string Version
    {
      get { return m_version; }
      // A version that fails the check is dropped silently, and the previous value stays.
      set {
        // проверяем совместимость версий файла
        if(VersionSupport.CheckVersion(value))
          m_version = value;
      }
    }   
    
    public SectionedParams()
    {
    }

    protected Hashtable      sparms = new Hashtable();
    
    public void Add(ISParams spParams)
    {
      // Each enumerated item is cast to Params, so any other IParams implementation throws
      // InvalidCastException.
      foreach(Params pars in spParams) {
        Add((IParams)pars);
      }
    }
    
    public void Add(IParams pars)
    {
      string name = pars.Name;
      // A null section name throws ArgumentNullException from the hashtable lookup.
      if( this[name] == null ) {
        CreateSection(name);
      }
      this[name].Add(pars);
    }
    
    public void Update(ISParams spParams, bool fAll)
    {
      throw new Exception("Not Implemented");
    }

    public static XmlElement ToXml(Params sect, XmlDocument xd)
    {
      XmlElement     xe = xd.CreateElement(SectionedParams.CXmlSectName);
      if (sect.Name != null)
        xe.SetAttribute(SectionedParams.strPrmName, sect.Name);

      ArrayList     names = new ArrayList(sect.AllNames);
      names.Sort();
      foreach( string pname in names ) {
        XmlElement nxe = xd.CreateElement(SectionedParams.strPrmTag);
        nxe.SetAttribute(SectionedParams.strPrmName, pname);
        // Each value is turned into text through Params.ValuetoStr with the parameter name.
        XmlText    xt = xd.CreateTextNode(Params.ValuetoStr(pname, sect[pname]));
        nxe.AppendChild(xt);
        xe.AppendChild(nxe);
      }

      return xe;
    }
    
    #region Output
    
    public string[] AllSections
    {
      get {
        // Returns a copy, so callers can sort it without touching the table.
        string[] sa = new string[sparms.Count];
        sparms.Keys.CopyTo(sa, 0);
        return sa;
      }
    }
    
    public void ToString( System.IO.TextWriter tw )
    {
      tw.WriteLine("#<{0} [{1}]", GetType().Name, sparms.Count);
      string[] sa = this.AllSections;
      System.Array.Sort<string>(sa);
      foreach( string sn in sa) {
        tw.WriteLine(" [{0}]>", sn);
        ((Params)(sparms[sn])).ToString(tw);
      }
      tw.WriteLine(">");
    }
    #endregion

    #region XML manipulations
    public XmlDocument ToXml()
    {
      XmlDocument    xd = new XmlDocument();
      xd.LoadXml(string.Format("<{0}/>", CXmlTopName));
      XmlElement     xe = xd.DocumentElement;
      xe.SetAttribute(cstrVersion, Version);
      ArrayList      names = new ArrayList(sparms.Keys);
      names.Sort();
      foreach( string sect in names ) {
        XmlElement  nxe = ToXml((Params)sparms[sect], xd);
        xe.AppendChild(nxe);
      }
      return xd;
    }
    
    public void Save(String fnm)
    {
      ToXml().Save(fnm);
    }

    // index - по имени секции
    public IParams this[string sectName]
    {
      get
      { 
        // An unknown section returns null instead of throwing.
        return (Params)(sparms[sectName]);
      }
    }
    
    /// <summary>
    /// utility method - значение параметра секции,
    /// конвертация в тип параметра происходит автоматически
    /// </summary>
    public int GetIntParam(string sect, string parm)
    { return ((Params)sparms[sect]).GetInt(parm); }
    
    public bool GetBoolParam(string sect, string parm)
    { return ((Params)sparms[sect]).GetBool(parm); }

    public double GetDoubleParam(string sect, string parm)
    { return ((Params)sparms[sect]).GetDouble(parm); }

    public string GetStringParam(string sect, string parm)
    { return ((Params)sparms[sect]).GetString(parm); }
    #endregion
    
    #region operations
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return sparms.Values.GetEnumerator();
    }
    
    #endregion
    
    public void CreateSection(string strName)
    {
      // An existing section of the same name is replaced by an empty one.
      sparms[strName] = new Params(strName);
    }
  }
}

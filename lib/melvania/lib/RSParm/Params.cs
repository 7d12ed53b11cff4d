using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

using norlania.lib.math;	// for InvDouble;

namespace melvania.lib.RSParm {
//---------------------------------------------------------------------------
/// <summary>Container for run-time parameters</summary>
///
/// <remarks>
/// To get or set a parameter (and convert the value to a given type)
/// use property access, e.g.
///    intPar = (int) pars["myIntParam"];
///    pars ["myStrParam"] = "qq";
/// If the key name contains '/' characters, property value is
/// interpreted as XPATH expression (e.g. group/name) and instead
/// accesses a named sections (e.g. p.Get("WorkRegion/Left", 0.0))
/// The "changed" property reflects object state:
/// every change in the value of the property set this one to "true",
/// and the Save() sets it to "false".
/// Also contains a member table and event (actually, delegate).
///</remarks>

	// Add or change event: call with new value pass

public class Params : IParams, IEnumerable
{
//---------------------------------------------------------------------------
// Internal consts

const string CXmlTopName  = "Params";
const string cstrVersion  = "version";

public const string strPrmName    = "NAME";
public const string strHistory    = "HISTORY";
public const string strHistoryLine = "LI";
public const string strLastUpdate = "LastUpdate";

public const string strSectionName = "NAME";            // section name sttribute
public const string CXmlSectName   = "SECTION";         // section tag
public const string strDefaultSectName = "default";     // default section name

public const string strPrmTag      = "PRMELEMENT";      // parameter tag
public const string CXmlPrmTopName = "PARAMETERS";      // parameters top tag
public const string CPrmURI        = "urn:dorleno.com:prm";

//---------------------------------------------------------------------------
// Variables of the class

protected System.Collections.Hashtable m_ht = new System.Collections.Hashtable();
protected string m_name = null;			    // name of a sets
protected bool   m_changed = false;         // rw-dirty flag
private   string m_version = "1.0.0";       // parameters group (not per prm) version

private HashEventTable   et = new HashEventTable ();  // RSParmEventHandler -> HashEvent

//-------------------------------------------------------------------------
// Constructors and destructors
//-------------------------------------------------------------------------

public Params()
{
}

public Params(string name){m_name = name;}

// construct new "Params" from existing
public Params(Params pars)
{
    m_name = pars.Name;
// shallow copy is intentional - the idea is to change attributes of the
// copy, not to copy its content
    m_ht = new Hashtable ((IDictionary) pars.m_ht);
}

// string conversion of the object (
public override string ToString()
{
    StringBuilder sb = new StringBuilder ("#<");
    sb.Append (GetType().Name);
    if (Name != null) sb.AppendFormat (" {0}", Name);
    sb.AppendFormat (" [{0}]>", Count);
    return sb.ToString();
}

public void ToString (TextWriter tw)
{
    tw.WriteLine ("#<{0} [{1}]", GetType().Name, Count);
    string [] k = new string [m_ht.Count];
    m_ht.Keys.CopyTo (k, 0);
    Array.Sort (k);          // sort them for displaying
    foreach (string s in k) tw.WriteLine ("   {0}={1}", s, m_ht[s].ToString());
    tw.WriteLine (">");
}

//-------------------------------------------------------------------------
// Interface IParams implementation
//-------------------------------------------------------------------------
public IDictionaryEnumerator GetEnumerator()
{
    return m_ht.GetEnumerator();
}

IEnumerator System.Collections.IEnumerable.GetEnumerator()
{
    return GetEnumerator();
}

/// <summary>name of a set</summary>
public string Name {get{return m_name;} set {m_name = value;}}
public int Count {get {return m_ht.Count;}}

/// <summary>get all names of a set</summary>
public string[] AllNames
{get{string[] v = new string[Count]; m_ht.Keys.CopyTo (v, 0); return v;}}

public virtual object this [string name]
{get{return m_ht[name];} set {Set (name, value);}}

public object Get(string name) {return m_ht[name];}

public virtual void CheckValue (string name, object val)
{
    if (val == null) return;                        // nothing to check
    PDescr pd = PDescr.ByName (name);
    if (pd == null) throw new System.ApplicationException ("Setting unknown parameter: " + name);
    if (!pd.ValueCheck (val)) throw new System.ApplicationException ("Out of range parameter:" + name);
}

//--------------------------------------------------------------
public void Set (string name, object val)
{
    // A name with '/' is split as section/name and only the first two parts are used, so "a/b/c"
    // sets b in section a and ignores c. No check or event happens at this level.
    if (name.IndexOf('/') >= 0)
    {
        string [] vn = name.Split ('/');
        ((IVParams) this).GetSection (vn[0]).Set (vn[1], val);
    }
    else
    {
        // The value is validated before storing, so a rejected value leaves the old one untouched.
        // Null skips the check and is stored as is.
        CheckValue (name, val);
        object ovl = m_ht [name];
        m_ht[name] = val;
        // Subscribers and the dirty flag react only to a real change: setting 5 over an equal 5
        // does nothing visible, while any value over a missing key counts as new.
        if (ovl == null || !ovl.Equals (val))
        {
            m_changed = true;
            et.SignalEvent (name, val);       // event -> subscriber
        }
    }
}

//--------------------------------------------------------------
public void Add(string name, object val)
{
    CheckValue (name, val);
    // Hashtable.Add throws on a duplicate name, after CheckValue has passed but before any event
    // or dirty flag, so the set is unchanged on failure.
    m_ht.Add(name,val);
    et.SignalEvent (name, val);               // event -> subscriber
    m_changed = true;
}

//--------------------------------------------------------------
public void Sub (IParams pars)
{
    foreach (string s in pars.AllNames) if (m_ht.ContainsKey (s))
    {
        m_ht.Remove (s);
        m_changed = true;
        et.SignalEvent (s, null);             // event -> subscriber
    }
}

// remove the named parameter
public void Remove(string nm)
{
  if(m_ht.ContainsKey(nm))
  {
     m_ht.Remove(nm);
     m_changed = true;
     et.SignalEvent (nm, null);                 // event -> subscriber
  }
}

/// <summary>Parameters version</summary>
///
/// <remarks>format valid X.Y.Z - digerits, decimal point
/// Check VersionSupport.CheckVersion method for updating version</remarks>
public string Version
{
    get {return m_version;}
    set
    {
        if (VersionSupport.CheckVersion (value)) m_version = value;
    }
}

//--------------------------------------------------------------
public virtual void Add(IParams pParams)
{
    foreach (DictionaryEntry de in pParams)
    {
        string name = (string) de.Key;
        Set (name, de.Value);
    }
}

// this method replaces "proper" (Update vs Add depending on its presence)
// only if the parameters are already present. In addition, it can raise
// exception if new parameters don't exist in the old set
public virtual void Update (IParams pParams, bool fAll)
{
    // Keys are copied first because Set writes into m_ht, which would invalidate a live key
    // enumerator.
    string [] vn = new string [m_ht.Keys.Count];
    m_ht.Keys.CopyTo (vn, 0);
    foreach (string s in vn)
    {
        // A parameter the other set lacks (or holds as null) is skipped, unless fAll demands that
        // every existing name be present. Names only in pParams are never added. Because Set runs
        // per name, an exception part way through leaves the earlier names already updated.
        if (pParams [s] == null)
        {
            if (fAll) {throw new System.Exception ("Parameters cannot be updated");}
        }
        else Set (s, pParams [s]);
    }
}

/// <summary>Check that parameter is present</summary>
public bool Has (string name) {return m_ht.ContainsKey (name);}

/// <summary>
/// Always throws: a missing value reports absence, anything else an InvalidCastException naming
/// both types.
/// </summary>
private void badErr (string name, object v, System.Type t)
{
    if (v == null)     throw new System.Exception ("required parameter absent: " + name);
    else               throw new System.InvalidCastException
                         ("bad '" + name + "' parameter type: " + v.GetType().Name +
                         ", required type: " + t.Name);
}

// note that members to convert object to the given C# native type
// absent, and the object is an expression.

public bool GetBool (string name)
{
// NB! make sure that every name element is not empty!
    if (name.IndexOf ('/') >= 0) return (bool) ((IVParams) this)[name];
    object v = Get(name);
    if (v is bool) return (bool) v;
    // badErr always throws, so the return below only satisfies the compiler.
    badErr (name, v, typeof(bool));
    return false;
}


/// <summary>Get Bool value</summary>
///
/// <param name="name">parameter name, can contain '/'s</param>
/// <param name="dv">default value</param>
/// <returns>actual or default value</returns>
public bool GetBool (string name, bool dv)
{
    // Every failure, including a wrong type or a missing section, falls back to dv; only the
    // one-argument GetBool throws.
    try
    {
        if (name.IndexOf ('/') >= 0)
        {
        // lagacy "XPath"
            string[] tl = name.Split('/');
            IVParams s = ((IVParams) this).GetSection (tl[0]);
            return (s == null) ? dv : ((IParams) s).GetBool (tl[1], dv);
        }
        else
        {
            object v = Get(name);
            if (v == null) return dv;
            if (!(v is bool)) badErr (name, v, typeof(bool));
            return (bool) v;        // BAD_CAST throw
        }
    }
    catch {return dv;}
} // method GetBool (string name, bool dv)

public int GetInt (string name)
{
    if (name.IndexOf ('/') >= 0) return (int) ((IVParams) this)[name];
    object v = Get (name);
    if (v is int) return (int) v;
    badErr (name, v, typeof(int));      // shurely!
    return 0;
}

public int GetInt (string name, int dv)
{
    try
    {
        if (name.IndexOf ('/') >= 0)
        {
            string[] tl = name.Split ('/');
            // A missing section gives a null cast and call on null, which the catch below turns
            // into dv.
            return ((IParams) ((IVParams) this).GetSection (tl[0])).GetInt (tl[1], dv);    // pray for the best..
        }
        else
        {
            object v = Get (name);
            if (v == null) return dv;
            else if (!(v is int)) badErr (name, v, typeof(int));
            return (int) v;
        }
    }
    catch {return dv;}
}

public double GetDouble (string name)
{
    if (name.IndexOf ('/') >= 0) return (double) ((IVParams) this)[name];
    object v = Get (name);
    if (v is double) return (double) v;
    badErr (name, v, typeof(double));
    return 0.0;
}

public double GetDouble (string name, double val)
{
    try
    {
        if (name.IndexOf ('/') >= 0)
        {
            string[] tl = name.Split ('/');
            IVParams s = ((IVParams) this).GetSection (tl[0]);
            return (s == null) ? val : ((IParams) s).GetDouble (tl[1], val);
        }
        else
        {
            object v = Get (name);
            if (v == null) return val;
            if (!(v is double)) badErr (name, v, typeof(double));
            return (double) v;
        }
    }
    catch {return val;}
}

public string GetString (string name)
{
    if (name.IndexOf ('/') >= 0) return (string) ((IVParams) this)[name];
    object v = Get (name);
    if (v is string) return (string) v;
    badErr (name, v, typeof (string));
    return "";
}

public string GetString (string name, string val)
{
    // This overload has no catch: a value of another type throws instead of returning val.
    if (name.IndexOf ('/') >= 0)
    {
// NOTE: returns the default key only if none found
        string[] tl = name.Split ('/');
        IVParams s = ((IVParams) this).GetSection (tl[0]);
        return (s == null) ? val : ((IParams) s).GetString (tl[1], val);
    }
    object v = Get (name);
    if (v == null) return val;
    if (!(v is string)) badErr (name, v, typeof (string));
    return (string) v;
}

/// <summary>Get string representation of the parameter value</summary>
///
/// used to build external interface for cells parameter access
/// by daemons or other cells.
public string GetStringValue (string name)
{
    object v = Get (name);
    PDescr pd = PDescr.ByName (name);
    if (pd != null) return pd.StringFromValue (v);
    // Without a description this falls back to ToString, which throws when the value is absent.
    return v.ToString();
}

public System.Array GetVector (string name)
{
    object v = Get (name);
    if (!(v is System.Array)) badErr(name, v, typeof (System.Array));
    return (System.Array) v;
}

// Add new parameter into collection from Xml stream
public void AddXml (XmlElement xe)
{
    PDescr pd = PDescr.ByName (xe.LocalName);     // get parameter description
    if (pd == null) throw new System.Exception ("parameter description not found: " + xe.LocalName);

    string strValue = xe.InnerText.Trim();
    object oValue;
    // An empty element text takes the described default only when one exists; otherwise the empty
    // string is passed to the parser and may be rejected.
    if (strValue.Length == 0 && pd.HasDefault)
        oValue = pd.Default;		// de-"?fault" value ! or the error would appear!!
    else
    {
        try {oValue = pd.ValueFromString (strValue);}
        catch (Exception e)
        {
            throw new Exception ("bad parameter value string: " + pd.Name + "=" + strValue, e);
        }
    }
    // The check runs before Add, so the value is validated twice; a failure here leaves the set
    // unchanged.
    if (!pd.ValueCheck (oValue))           // check value against validaty constraints
        throw new Exception ("bad parameter value: " + pd.Name + "=" + oValue);
    Add (pd.Name, oValue);
} // method AddXml

internal static string ValuetoStr (string strParamName, object oParamValue)
{
    PDescr oParDscr = PDescr.ByName(strParamName);
    if (oParDscr != null) return oParDscr.StringFromValue (oParamValue);
    return oParamValue.ToString();
}

//--------------------------------------------------------------
// Dump the params to an XML
public virtual void Save (string fnm)
{
    XmlDocument doc = new XmlDocument ();
    XmlElement el = doc.CreateElement (CXmlTopName);

// Add attributes
    if (Version != null) el.SetAttribute (Params.cstrVersion, Version);
    if (Name != null)    el.SetAttribute ("name", Name);

    doc.AppendChild (el);
    ArrayList kl = new ArrayList (m_ht.Keys);
    kl.Sort();
    foreach (string k in kl)   // dump in sorted order
    {
        XmlElement chld_el = doc.CreateElement (k);
        XmlText chld_el_val = doc.CreateTextNode (ValuetoStr (k, this [k]));
        chld_el.AppendChild (chld_el_val);
        el.AppendChild (chld_el);
    }
    doc.Save (fnm);
    // The dirty flag clears only after the file is written; a failed save leaves it set.
    m_changed = false;
} // method Save

// this is a factory method d.
public static Params FromXml (string fnm)
{
    XmlDocument doc = new XmlDocument ();
    doc.XmlResolver = null;
    doc.Load (fnm);
    return FromXml (doc.DocumentElement);
}

// parse the one level xml document, skipping the "unknown"
// elements
public static Params FromXml (XmlElement xe)
{
	Params pret = new Params ();
    // Only an element named Params is accepted. The name attribute is copied only when non-empty,
    // and Version goes through its setter, so a missing or rejected version leaves the default
    // 1.0.0.
    if (xe == null || xe.LocalName != Params.CXmlTopName)
        throw new System.Exception ("malformed parameters XML: top level element must be <Params>");
// get name
    string v = xe.GetAttribute ("name");
    if (v.Length > 0) pret.m_name = v;
    // The version attribute comes back as an empty string when absent, and the setter keeps the
    // current value if CheckVersion rejects it.
    pret.Version = xe.GetAttribute (cstrVersion);
    // Any child element that fails AddXml (unknown description, unparsable or out-of-range value)
    // is silently dropped, so a partly bad file still loads with the remaining parameters.
    foreach (XmlNode xn in xe.ChildNodes) // server side - HAS NO xmlns attribute
        if (xn is XmlElement) try {pret.AddXml ((XmlElement) xn);}
        catch (System.Exception) {
        }
    // Loading goes through Add, which marks the set changed and signals events; the flag is reset
    // here so a freshly read set counts as unsaved-free.
    pret.m_changed = false;
    return pret;
}	// method FromXml (XmlElement xe)

// parse the one level xml document section, skipping the "unknown"
// elements
// this returns object
public static Params SectionFromXml (XmlElement xe)
{
    if (xe == null || xe.LocalName != Params.CXmlSectName)
        throw new System.Exception ("bad section tag");
    Params pret;
    string ps = xe.GetAttribute (Params.strSectionName);
    // A section without a NAME attribute gives an unnamed set rather than the default section
    // name.
    if (ps != null && ps.Length > 0) pret = new Params (ps);
    else                             pret = new Params ();    // default section name absent?

    foreach (XmlNode xn in xe.ChildNodes) if (xn is XmlElement)
        ParamFromXml ((Params) pret, (XmlElement) xn);
    pret.m_changed = false;
    return pret;
} // method SectionFromXml (XmlElement xe)

//-------------------------------------------------------------------------
/// <summary>architecture-dependent element of parameters</summary>
public static void ParamFromXml (Params sect, XmlElement xe)
{
    ParamFromXml (sect, xe, false);
}

//--------------------------------------------------------------
// parse the one params element - with batch value conversion
public static void ParamFromXml (Params sect, XmlElement xe, bool readUnknown)
{
    string an = xe.GetAttribute (strPrmName);         // "NAME"
    // A PRMELEMENT without a NAME attribute is an error, unlike an unknown name, which is skipped
    // quietly.
    if (an == null || an == "") throw new System.ApplicationException ("Bad PRMELEMENT format: " + xe.OuterXml);
    
    PDescr desc = PDescr.ByName (an);
    // Unknown names are ignored unless readUnknown asks to keep them, in which case the trimmed
    // raw text is stored as a string.
    if (desc == null)       // unknown parameter type - copy it
    {
        if (readUnknown)
        {
            string sd = xe.InnerText;
            if (sd != null) sd = sd.Trim();
            // Add runs CheckValue, which throws for a name with no description, so the unknown
            // value is not stored this way.
            sect.Add (an, sd);
        }
        return;
    }
// known parameter
    string strValue = xe.InnerText.Trim();
    object oValue;
    // Same default rule as AddXml: empty text takes the described default when one exists.
    if (strValue.Length == 0 && desc.HasDefault)
    {
        oValue = desc.Default;           // de-"?fault" value ! or the error would appear!!
    }
    else
    {
        try {oValue = desc.ValueFromString (strValue);}
        catch (Exception e)
        {
            throw new Exception ("bad parameter value string: " + desc.Name + "=" + strValue, e);
        }
    }
    if (!desc.ValueCheck (oValue))           // check value against validaty constraints
        throw new Exception ("bad parameter value: " + desc.Name + "=" + oValue);
    sect.Add (an, oValue);
}

//--------------------------------------------------------------
/// <summary>Parameter set specific extensions</summary>
///
/// <remarks>
/// These routines aren't supposed to be part of the parameter
/// set interface: their use is restricted to the initial read of the
/// parameter from XML and to the few methods support parameter set
/// editing
/// </remarks>
public bool AddNew (string name, object val)
{
    // Existing names are left untouched and false is returned, so AddNewParams counts only names
    // that were really added.
    if (Has (name)) return false;
    Add (name, val);
    return true;
}

/// <summary>Add parameters to existing set without parameters already present</summary>
///
/// <param name="par">Parameter to add</param>
/// <returns>number of added parameters</returns>
///
/// <remarks>sets Subscriptions when adding parameters</remarks>
public int AddNewParams (Params par)
{
    int nret = 0;
    foreach (DictionaryEntry de in par)
        if (AddNew ((string) de.Key, de.Value)) nret++;
    return nret;
}

/// <summary>Add comma-separated vector</summary>
///
/// <param name="name">value name</param>
/// <param name="val">comma-separated sequence of double values</param>
///
/// <remarks>
/// COMMA is assumed to be least-significant delimiter
/// </remarks>
public void JSAddDblVec (string name, string val)
{
    string[] vs    = val.Split (',');     // sequence of strings to convert to doubles
    double[] vd    = new double [vs.Length];
    int i = vs.Length;
    // Parses from the last element back to the first; "1.5,2" yields {1.5, 2.0}. Any bad item
    // throws before Add, so nothing is stored.
    while (i-- > 0)
    {
        double d = InvDouble.Parse (vs[i]);
        vd[i] = d;
    }
    Add (name, vd);     // add array of doubles
}        // public void JSAddDblVec (string name, string val)

//--------------------------------------------------------------
// Access to the "changed" flag
public bool Changed {get {return m_changed;}}

// Subscribe for event
public void Subscribe (string pName, RSParmEventHandler hf) {et.Subscribe (pName, hf);}
// UnSubscribe for events
public void UnSubscribe (string pName, RSParmEventHandler hf) {et.UnSubscribe (pName, hf);}
}                    // public class Params
} // namespace melvania.lib.RSParm

/*
 * Stores named parameter values in a hashtable, with typed getters, a changed flag, per-name
 * change events and XML loading and saving. Writes go through Set or Add, which validate each
 * value against its PDescr descriptor in CheckValue, mark the store changed and signal subscribers
 * through the event table. A name containing '/' is split into a section name and a parameter name
 * and routed through a cast to IVParams. FromXml and SectionFromXml build a store from an XML
 * element, parsing each child through its descriptor. Save writes the entries back sorted by name
 * and clears the changed flag.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;

namespace melvania.lib.RSParm {
/// <summary>
/// Параметры
/// </summary>
public class Params : IParams, System.Collections.IEnumerable {

	// common implementation of IParams
	private const string CXmlTopName = "Params";
	private const string cstrVersion = "version";

	public Params(){}
	public Params(string name) { m_name = name; }
	/// <summary>
	/// The new Hashtable gets its own set of entries, but the value objects are shared with the
	/// source; the version, subscribers and changed flag are not copied.
	/// </summary>
	public Params(Params pars) { m_name = pars.Name; m_ht = new Hashtable(pars.m_ht); }

	public const string strPrmName = "NAME";
	public const string strHistory = "HISTORY";
	public const string strHistoryLine = "LI";
	public const string strLastUpdate =  "LastUpdate";
	public const string strSectionName = "NAME";
	public const string CXmlSectName = "SECTION";

	public const string strDefaultSectName = "default";
	public const string strPrmTag = "PRMELEMENT";
	public const string CXmlPrmTopName = "PARAMETERS";
	public const string CPrmURI = "urn:vendor.example:prm";

	/// <summary>
	/// A store named "cfg" holding 3 entries gives "#&lt;Params cfg [3]&gt;", and an unnamed one
	/// gives "#&lt;Params [3]&gt;".
	/// </summary>
	public override string ToString() {
		StringBuilder sb = new StringBuilder("#<");
		sb.Append(GetType().Name);
		if(Name != null)
			sb.AppendFormat(" {0}",Name);
		sb.AppendFormat(" [{0}]>",Count);
		return sb.ToString();
		}

	public void ToString(TextWriter tw) {
		tw.WriteLine("#<{0} [{1}]", GetType().Name,Count);
		// The keys are copied and sorted so that the dump lists entries in a stable order, not in
		// hash order.
		string[] names = new string[m_ht.Count];
		m_ht.Keys.CopyTo(names,0);
		Array.Sort(names);
		foreach(string name in names) {
			tw.WriteLine("   {0}={1}",name,m_ht[name].ToString());
			}
		tw.WriteLine(">");
		}

	/// <summary>
	/// Yields DictionaryEntry pairs in hash order; AddNewParams relies on this to walk another
	/// store.
	/// </summary>
	public System.Collections.IDictionaryEnumerator GetEnumerator() { return m_ht.GetEnumerator(); }
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
		return GetEnumerator(); 
		}

	public string Name {
		get {
			return m_name; 
			}
		set {
			m_name = value;
			}
		}

	protected string   m_name;
	protected bool     m_changed;
	
	/// <summary>
	/// A missing key reads as null, so the getters treat null as an absent parameter.
	/// </summary>
	protected Hashtable m_ht    = new Hashtable();

	public  int Count { get { return m_ht.Count; } }

	public string[] AllNames {
		get {
			string[] names = new string[Count];
			m_ht.Keys.CopyTo(names,0);
			return names;
			}
		}

	public virtual object this[string name] {
		get { return m_ht[name]; }
		set { Set(name,value); }
		}

	public object Get(string name) { return m_ht[name]; }

	/// <summary>
	/// A null value always passes. Any other value needs a known descriptor and must pass its
	/// ValueCheck, or an ApplicationException is raised before anything is stored.
	/// </summary>
	public virtual void CheckValue(string name,object val) {
		if(val == null)
			return;
        PDescr pd = PDescr.ByName(name);
        if (pd == null)
            throw new System.ApplicationException("Setting unknown parameter: " + name);
        if (!pd.ValueCheck(val))
            throw new System.ApplicationException("Out of range parameter:" + name);
	}


	public void Set(string name,object val) {
		string[] names;
		// "sect/speed" goes to parameter "speed" of section "sect"; only the first two segments
		// are used, and this store's changed flag and events are not touched.
		if(name.IndexOf('/') >= 0) {
			names = name.Split(new char[]{'/'});
			((IVParams)(this)).GetSection(names[0]).Set(names[1],val);
			return;
			}
		CheckValue(name,val);
		object oldVal = m_ht[name];
		m_ht[name] = val;
		// An event fires only when the value really changes. Setting the same value twice signals
		// once, and setting null over a value signals with null.
		if(oldVal == null || !oldVal.Equals(val)) {
			m_changed = true;
			et.SignalEvent(name,val);
			}
		}

	public void Add(string name,object val) {
		CheckValue(name,val);
		// Hashtable.Add throws on an existing key, so this overload is only for new names; it
		// marks the store changed and signals in every case.
		m_ht.Add(name,val);
		et.SignalEvent(name,val);
		m_changed = true;
		}

	/// <summary>
	/// Removes every name that the other store has, whatever its value; each removal is signalled
	/// with a null value.
	/// </summary>
	public void Sub(IParams pars) {
		foreach(string tnm in pars.AllNames) {
			if(m_ht.ContainsKey(tnm)) {
				m_ht.Remove(tnm);
				m_changed = true;
				et.SignalEvent(tnm,null);
				}
			}
		}

	public void Remove(string nm) {
		if(m_ht.ContainsKey(nm)) {
			m_ht.Remove(nm);
			m_changed = true;
			et.SignalEvent(nm,null);
			}
		}


public string Version {
	get { return m_version; } 
	set {
		// A version that CheckVersion rejects is ignored, and the previous value stays.
		if(VersionSupport.CheckVersion(value))
			m_version = value;
		}
	}

private string m_version = "1.0.0";

public virtual void
Add(IParams pParams) {
	// Merges through Set, so existing names are overwritten and each value is validated and
	// signalled only when it changes.
	foreach(DictionaryEntry de in pParams) {
		string   nm = (string)de.Key;
        Set(nm, de.Value);
		}
	}

public virtual void
Update(IParams pParams,bool fAll) {  // update present names only
	// The keys are snapshotted because Set writes to the table while the loop runs.
	string[] pnames = new string[m_ht.Keys.Count];
	m_ht.Keys.CopyTo(pnames,0);
	foreach(string pname in pnames) {
		if(pParams[pname] == null) {
			// With fAll set, the first name missing from pParams throws, but names handled before
			// it stay updated.
			if(fAll)
				throw new Exception("Parameters cannot be updated");
			}
		else
			Set(pname,pParams[pname]);
		}
	}

public bool Has(string name) {
	return m_ht.ContainsKey(name);
	}

/// <summary>
/// Always throws: a null value means the parameter is absent, and any other value gets an
/// InvalidCastException naming both types.
/// </summary>
private void badErr(string name,object v,Type t)
{
	if(v == null)
		throw new Exception("required parameter absent: "+name);
	throw new InvalidCastException(
		"bad '"+name+"' parameter type: "+v.GetType().Name+", required type: "+t.Name);
}

public bool
GetBool(string name) {
	if(name.IndexOf('/') >= 0)
		return (bool)((IVParams)(this))[name];
	object val = Get(name);
	// Only a boxed bool is accepted; there is no conversion, so a stored int 1 fails.
	if(!(val is bool))
		badErr(name,val,typeof(bool));
	return (bool)val;
	}
public bool
GetBool(string name,bool dv) {
	// Every failure, including a wrong type or a missing section, is caught and gives dv.
	try {
		if(name.IndexOf('/') >= 0) {
			string[] names = name.Split(new char[]{'/'});
			IVParams tvp = ((IVParams)(this)).GetSection(names[0]);
			return tvp == null ? dv : ((IParams)tvp).GetBool(names[1],dv);
			}
		object val = Get(name);
		if(val == null)
			return dv;
		if(!(val is bool))
			badErr(name,val,typeof(bool));
		return (bool)val;
		}
	catch { return dv; }
	}

public int
GetInt(string name) {
	if(name.IndexOf('/') >= 0)
		return (int)((IVParams)(this))[name];
	object val = Get(name);
	// A stored double 3.0 fails here with InvalidCastException, while GetInt(name, 7) returns 7
	// for it.
	if(!(val is int))
		badErr(name,val,typeof(int));
	return (int)val;
	}
public int
GetInt(string name,int dv) {
	try {
		if(name.IndexOf('/') >= 0) {
			string[] names = name.Split(new char[]{'/'});
			// A missing section raises inside the try and so also gives dv.
			return ((IParams)((IVParams)(this)).GetSection(names[0])).GetInt(names[1],dv);
			}
		object val = Get(name);
		if(val == null)
			return dv;
		if(!(val is int))
			badErr(name,val,typeof(int));
		return (int)val;
		}
	catch { return dv; }
	}

public double
GetDouble(string name) {
	if(name.IndexOf('/') >= 0)
		return (double)((IVParams)(this))[name];
	object val = Get(name);
	if(!(val is double))
		badErr(name,val,typeof(double));
	return (double)val;
	}
public double
GetDouble(string name,double val) {
	try {
		if(name.IndexOf('/') >= 0) {
			string[] names = name.Split(new char[]{'/'});
			IVParams tvp = ((IVParams)(this)).GetSection(names[0]);
			if(tvp != null)
				return ((IParams)tvp).GetDouble(names[1],val);
			else
				return val;
			}
		object oval = Get(name);
		if(oval == null)
			return val;
		if(!(oval is double))
			badErr(name,oval,typeof(double));
		return (double)oval;
		}
	catch { return val; }
	}

public string
GetString(string name) {
	if(name.IndexOf('/') >= 0)
		return (string)((IVParams)(this))[name];
	object val = Get(name);
	if(!(val is string))
		badErr(name,val,typeof(string));
	return (string)val;
	}
public string
GetString(string name,string val) {
	if(name.IndexOf('/') >= 0) {
		string[] names = name.Split(new char[]{'/'});
		IVParams tvp = ((IVParams)(this)).GetSection(names[0]);
		return tvp == null ? val : ((IParams)tvp).GetString(names[1],val);
		}
	object oval = Get(name);
	if(oval == null)
		return val;
	if(!(oval is string))
		badErr(name,oval,typeof(string));
	return (string)oval;
	}

/// <summary>
/// Uses the descriptor's formatting when one exists, and otherwise the value's own ToString.
/// </summary>
public string
GetStringValue(string name) {  // get value in human form
	object val = Get(name);
    PDescr d = PDescr.ByName(name);
    if (d != null)
		return d.StringFromValue(val);
	return val.ToString();
	}

public System.Array GetVector(string name) {
	object val = Get(name);
	// Any array type passes, such as the double[] built by JSAddDblVec.
	if(!(val is System.Array))
		badErr(name,val,typeof(System.Array));
	return (System.Array)val;
	}

// Xml element enumeration

public void AddXml(System.Xml.XmlElement xe) {
   // description
   PDescr pd = PDescr.ByName(xe.LocalName);
   // The element's local name is the parameter name.
   if(pd == null)
	throw new Exception("parameter description not found: "+xe.LocalName);
   string stv = xe.InnerText.Trim();
   object ov;
   // Empty text takes the descriptor default when there is one; otherwise the text is parsed, and
   // a parse error is wrapped with the name and the text.
   if(stv.Length == 0 && pd.HasDefault)
      ov = pd.Default;
   else
      try { ov = pd.ValueFromString(stv); }
      catch(Exception e) { throw new Exception("bad parameter value string: "+
                                     pd.Name+"="+stv,e); }
   if(!pd.ValueCheck(ov))
      throw new Exception("bad parameter value: "+pd.Name+"="+ov);
   // A repeated element name throws here, because Add refuses existing keys.
   Add(pd.Name,ov);
   }



// convert to string formatted as defined in XSD for simple type
internal static string ValuetoStr(string strParamName, object oParamValue) {
   PDescr pd = PDescr.ByName(strParamName); // try to find type info
   if(pd != null)
     return pd.StringFromValue(oParamValue); // can generate custom format strings
   return oParamValue.ToString();
   }

public virtual void
Save(string fnm) {
	// save xml file
	System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
	System.Xml.XmlElement  xtop = xdoc.CreateElement(Params.CXmlTopName);
	// Each entry becomes an element named after the parameter, with its descriptor-formatted value
	// as text, so every name must be a valid XML element name.
	if(Version != null)
		xtop.SetAttribute(cstrVersion,Version);
	if(Name != null)
		xtop.SetAttribute("name",Name);
	xdoc.AppendChild(xtop);
	ArrayList pnames = new ArrayList(m_ht.Keys);
	pnames.Sort();
	foreach(string name in pnames) {
		System.Xml.XmlElement xe = xdoc.CreateElement(name);
	   System.Xml.XmlText    xf = xdoc.CreateTextNode(ValuetoStr(name,this[name]));
		xe.AppendChild(xf);
		xtop.AppendChild(xe);
		}
	xdoc.Save(fnm);
	// Cleared only after the file was written without an exception.
	m_changed = false;
	}

public static Params FromXml(string fnm) {
	System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
	// With no resolver, external resources such as DTDs are not fetched while loading.
	xdoc.XmlResolver = null;
	xdoc.Load(fnm);
	return FromXml(xdoc.DocumentElement);
	}
public static Params FromXml(System.Xml.XmlElement xe) {
	if(xe == null || xe.LocalName != Params.CXmlTopName)
		throw new Exception("malformed parameters XML: top level element must be <Params>");
	Params par = new Params();
	string stmp = xe.GetAttribute("name");
	if(stmp.Length > 0)
		par.m_name = stmp;
    // An absent attribute reads as an empty string, which the Version setter may reject, leaving
    // "1.0.0".
    par.Version = xe.GetAttribute(cstrVersion); // works for absent attribut as well
	foreach(System.Xml.XmlNode xn in xe.ChildNodes) {
		System.Xml.XmlElement xee = xn as System.Xml.XmlElement;
		if(xee == null)
			continue;
        // A failing element is skipped, whether unknown, unparsable, out of range or duplicate, so
        // the rest still loads.
        try { par.AddXml(xee); } catch (System.Exception) { }
   	   }
	// Reset because AddXml marked the new store changed.
	par.m_changed = false;
	return par;
	}

public static Params SectionFromXml(System.Xml.XmlElement xe) {
	if(xe == null || xe.LocalName != Params.CXmlSectName)
		throw new Exception("bad section tag");
	string snam = xe.GetAttribute("NAME");
	Params tp;
	if(snam != null && snam.Length > 0)
	   tp = new Params(snam);
	else
	   tp = new Params();
	// Child names come from each element's NAME attribute and not from its tag, and errors are not
	// caught here, so a bad child aborts the whole section.
	foreach(System.Xml.XmlNode xn in xe.ChildNodes) {
		System.Xml.XmlElement xee = xn as System.Xml.XmlElement;
		if(xee == null)
			continue;
		ParamFromXml(tp,xee);
   	   }
	tp.m_changed = false;
	return tp;
	}

public static void ParamFromXml(Params sect,System.Xml.XmlElement xe) {
	ParamFromXml(sect,xe,false);
	}

public static void ParamFromXml(Params sect,System.Xml.XmlElement xe,
								  bool readUnknown) {
	// parameter name
	string sParName  = xe.GetAttribute("NAME");
	// A missing attribute reads as an empty string, which is rejected along with null.
	if (sParName == null || sParName == "")
		throw new ApplicationException("Bad PRMELEMENT format: " + xe.OuterXml);

	PDescr pd = PDescr.ByName(sParName); // try to find type info
   if(pd == null) {
      // Without readUnknown, a parameter with no descriptor is dropped silently; with it, the
      // trimmed raw text is passed to Add.
      if(readUnknown) {
         string sv = xe.InnerText;
         if(sv != null) sv = sv.Trim();
         sect.Add(sParName,sv);
         }
      return;
      }
   string stv = xe.InnerText.Trim();
   object ov;
   if(stv.Length == 0 && pd.HasDefault)
      ov = pd.Default;
   else
      try { ov = pd.ValueFromString(stv); }
      catch(Exception e) { throw new Exception("bad parameter value string: "+
                                     pd.Name+"="+stv,e); }
   if(!pd.ValueCheck(ov))
      throw new Exception("bad parameter value: "+pd.Name+"="+ov);
   sect.Add(sParName,ov);
   }

public bool
AddNew(string name,object val) {
	// Returns false without touching an existing entry, so the current value wins.
	if(Has(name)) return false;
	Add(name,val);
	return true;
	}

public int
AddNewParams(Params par) {
	int n = 0;
	// If par holds a and b and this store already has a, only b is added and 1 is returned.
	foreach(DictionaryEntry de in par) {
		if(AddNew((string)de.Key,de.Value))
			n++;
		}
	return n;
	}



public void
JSAddDblVec(string name,string val) { // for java interop
	// "1.5,2,3" becomes {1.5, 2, 3}, filled from the last element back to the first; the pieces
	// are not trimmed.
	string[] names = val.Split(new char[]{','});
	double[] dvec  = new double[names.Length];
	int i = names.Length;
	while(i-- > 0) {
		double d = (double)norlania.lib.math.InvDouble.Parse(names[i]);
		dvec[i] = d;
		}
	Add(name,dvec);
	}


/* subscription stuff
*/
HashEventTable et = new HashEventTable();

/// <summary>
/// Set by Set, Add, Sub and Remove when they change the table; cleared by Save and by the XML
/// loaders.
/// </summary>
public bool Changed { get { return m_changed; } }

/// <summary>
/// Handlers are keyed by parameter name and receive the new value, or null when the parameter is
/// removed.
/// </summary>
public void Subscribe(string pName,RSParmEventHandler hf) { et.Subscribe(pName,hf); }
public void UnSubscribe(string pName,RSParmEventHandler hf) { et.UnSubscribe(pName,hf); }

		} // class Params

			} // namespace melvania.lib.RSParm 

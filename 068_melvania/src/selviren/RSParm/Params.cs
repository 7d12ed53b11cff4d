/*
 * Params keeps named parameter values in a hashtable, checks each value against the PDescr
 * description found by its name, and marks itself changed. When a value is added, changed or
 * removed, it signals that parameter's subscribers through its event table. Names containing '/'
 * are split into a section name and a member name and routed through the object cast to IVParams.
 * Each typed getter has a strict form that throws on a missing or mistyped value and a form that
 * returns a caller default instead. Save writes a <Params> root with one child per name, and
 * FromXml reads that shape back.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;
using bs;
using melvania.lib;

namespace melvania.lib.RSParm {
	public class Params: IParams, IEnumerable {
		protected string m_name;
		/// <summary>
		/// Set by Set (only on a real change), Add, Sub and Remove; cleared by Save and by the XML
		/// loaders after they finish adding.
		/// </summary>
		protected bool m_changed;
		/// <summary>
		/// Maps parameter name to value; Set can store null because CheckValue lets null through.
		/// </summary>
		protected Hashtable m_ht = new Hashtable();
		public Params () { }
		public Params (string name) {
			m_name = name;
			}
		/// <summary>
		/// Copies the name and the entries into a new table, so later adds or removes on either
		/// object do not affect the other. The values themselves are shared, and the version,
		/// changed flag and subscriptions are not carried over.
		/// </summary>
		public Params (Params pars) {
			m_name = pars.Name;
			m_ht = new Hashtable(pars.m_ht);
			}

		public override string ToString() {
			StringBuilder sb = new StringBuilder("#<");
			sb.Append(GetType().Name);
			if (Name != null)
				sb.AppendFormat(" {0}", Name);
			sb.AppendFormat(" [{0}]>", Count);
			return sb.ToString();
			}
		/// <summary>
		/// Keys are sorted first so the dump is stable regardless of hashtable order.
		/// </summary>
		public void ToString(TextWriter tw) {
			tw.WriteLine("#<{0} [{1}]", GetType().Name, Count);
			string[] members = new string[m_ht.Count];
			m_ht.Keys.CopyTo(members, 0);
			Array.Sort(members);
            foreach (string member in members)
                tw.WriteLine("   {0}={1}", member, m_ht[member].ToString());
			tw.WriteLine(">");
			}
		public IDictionaryEnumerator GetEnumerator() { return m_ht.GetEnumerator(); }
		System.Collections.IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		public string Name {
			get { return m_name; }
			set { m_name = value; }
			}
		public int Count {
			get { return m_ht.Count; }
			}

/// <summary>
/// The names come back in hashtable order, not sorted.
/// </summary>
public string[] AllNames {
    get {
        string[] res = new string[Count];
        m_ht.Keys.CopyTo(res, 0);
        return res;
        }
    }

		public virtual object this[string name] {
			get { return m_ht[name]; }
			set { Set(name, value); }
		}

		public object Get(string name) {
			return m_ht[name];
			}

	    /// <summary>
	    /// Null skips all checks. An unknown name or a value rejected by the description's
	    /// ValueCheck throws ApplicationException before anything is stored.
	    /// </summary>
	    public virtual void CheckValue(string name, object val) {
		    if (val == null)
			    return;
		    PDescr pd = PDescr.ByName(name);
		    if (pd == null) {
				throw new System.ApplicationException("Setting unknown parameter: " + name);
			    }
		    if (!pd.ValueCheck(val)) {
				throw new System.ApplicationException("Out of range parameter:" + name);
			    }
	    }

		/// <summary>
		/// For "a/b/c" only the first two pieces are used: section "a", member "b". Otherwise the
		/// value is validated, stored, and compared with the old one by Equals, so setting a boxed
		/// 5 over a boxed 5 neither marks a change nor signals. A null old value always counts as a
		/// change.
		/// </summary>
		public void Set(string name, object val) {
			if (name.IndexOf('/') >= 0) {
				string[] sa = name.Split('/');
				(((IVParams)this).GetSection(sa[0])).Set(sa[1], val);
				return;
				}
		    CheckValue(name, val);
		    object oldval = m_ht[name];
		    m_ht[name] = val; // Add/update
		    if (oldval == null || !oldval.Equals(val)) {
				m_changed = true;
				et.SignalEvent(name, val);
			    }
		    }

		/// <summary>
		/// Unlike Set, this throws if the name already exists, because Hashtable.Add rejects
		/// duplicates before the signal. It signals even when the value is equal to nothing before.
		/// </summary>
		public void Add(string name, object val) {
		    CheckValue(name, val);
		    m_ht.Add(name, val);
			et.SignalEvent(name, val);
		    m_changed = true;
		    }

		/// <summary>
		/// Removes every name of pars that exists here and signals each one with a null value;
		/// names absent here are ignored.
		/// </summary>
		public void Sub(IParams pars) {
			foreach (string p in pars.AllNames)
				if (m_ht.ContainsKey(p)) {
					m_ht.Remove(p);
					m_changed = true;
					et.SignalEvent(p, null);
					}
			}
		public void Remove(string nm) {
			if (m_ht.ContainsKey(nm)) {
				m_ht.Remove(nm);
				m_changed = true;
				et.SignalEvent(nm, null);
				}
			}
//-----------Version Support------------
		private string m_version = "1.0.0";
		public string Version {
			get { return m_version;}
			// A version rejected by VersionSupport is dropped silently, keeping the previous
			// value.
			set { if (VersionSupport.CheckVersion(value))
					m_version = value;
				}
			}
//---------------------------------------
		// Add/replace
		public virtual void Add(IParams pParams) {
			// Goes through Set, so each entry is validated and only real changes are signalled.
			foreach (DictionaryEntry de in pParams) {
				string n = (string)de.Key;
				Set(n, de.Value);
				}
			}
		/// <summary>
		/// Visits only names already held here; names only in pParams are ignored. The keys are
		/// copied first because Set writes to m_ht, which would invalidate a live enumerator. When
		/// pParams has no value for a name, fAll throws, leaving earlier names already updated;
		/// otherwise that name is skipped.
		/// </summary>
		public virtual void Update(IParams pParams, bool fAll) {
			string[] aParams = new string[m_ht.Keys.Count];
			m_ht.Keys.CopyTo(aParams, 0);
			foreach (string name in aParams) {
				if (pParams[name] == null) {
					if (fAll) {
						throw (new Exception("Parameters cannot be updated"));
						}
					else
						continue;
					}
				this.Set(name, pParams[name]);
				}
			}

		public bool Has(string name) {
			return m_ht.ContainsKey(name);
		}

/// <summary>
/// A null value means the parameter is absent (plain Exception); any other value had the wrong type
/// (InvalidCastException).
/// </summary>
private void badErr(string name, object v, Type t) {
	if (v == null)
		throw new Exception("required parameter absent: " + name);
	throw new InvalidCastException("bad '" + name + "' parameter type: " + v.GetType().Name + ", required type: " + t.Name);
	}

		/// <summary>
		/// The stored type must match exactly: a boxed int stored under a name makes GetDouble on
		/// it throw InvalidCastException.
		/// </summary>
		public bool GetBool(string name) {
		if (name.IndexOf('/') >= 0)
			return (bool)(((IVParams)this)[name]);
		object o = Get(name);
			if (!(o is bool))
				badErr(name, o, typeof(bool));
			return (bool)o;
			}

		/// <summary>
		/// Any exception, including a type mismatch from badErr, is caught and turned into dv, as
		/// is a missing section.
		/// </summary>
		public bool GetBool(string name, bool dv) {
		try {
			if (name.IndexOf('/') >= 0) {
				string[] sa = name.Split('/');
				return ((IVParams)this).GetSection(sa[0]) == null ? dv : ((IVParams)this).GetSection(sa[0]).GetBool(sa[1], dv);
				}
				object o = Get(name);
				if (o == null)
					return dv;
				if (!(o is bool))
					badErr(name, o, typeof(bool));
				return (bool)o;
				}
			catch {
				return dv;
				}
			}
		
		public int GetInt(string name) {
			if (name.IndexOf('/') >= 0)
				return (int)(((IVParams)this)[name]);
			object o = Get(name);
			if (!(o is int))
				badErr(name, o, typeof(int));
			return (int)o;
			}
		
		/// <summary>
		/// A missing section makes GetSection return null, and the resulting exception is caught,
		/// yielding dv.
		/// </summary>
		public int GetInt(string name, int dv) {
		try {
			if (name.IndexOf('/') >= 0) {
				string[] sa = name.Split('/');
				return ((IVParams)this).GetSection(sa[0]).GetInt(sa[1], dv);
				}
				object o = Get(name);
				if (o == null)
					return dv;
				if (!(o is int))
					badErr(name, o, typeof(int));
				return (int)o;
				}
			catch {
				return dv;
				}
			}
		
		public double GetDouble(string name) {
			if (name.IndexOf('/') >= 0)
				return (double)(((IVParams)this)[name]);
			object o = Get(name);
			if (!(o is double))
				badErr(name, o, typeof(double));
			return (double)o;
			}
		
		public double GetDouble(string name, double val) {
		try {
			if (name.IndexOf('/') >= 0) {
				string[] sa = name.Split('/');
				IVParams s = ((IVParams)this).GetSection(sa[0]);
				if (s != null)
					return s.GetDouble(sa[1], val);
				return val;
				}
				object o = Get(name);
				if (o == null)
					return val;
				if (!(o is double))
					badErr(name, o, typeof(double));
				return (double)o;
				}
			catch {
				return val;
				}
			}
		
		public string GetString(string name) {
			if (name.IndexOf('/') >= 0)
				return (string)(((IVParams)this)[name]);
			object o = Get(name);
			if (!(o is string))
				badErr(name, o, typeof(string));
			return (string)o;
			}
		
		/// <summary>
		/// Unlike the other defaulting getters this has no catch, so a mismatched type still throws
		/// InvalidCastException.
		/// </summary>
		public string GetString(string name, string val) {
			if (name.IndexOf('/') >= 0) {
				string[] sa = name.Split('/');
				return ((IVParams)this).GetSection(sa[0]).GetString(sa[1], val);
				}
			object o = Get(name);
			if (o == null)
				return val;
			if (!(o is string))
				badErr(name, o, typeof(string));
			return (string)o;
			}

		/// <summary>
		/// Uses the description's own formatting when the name is known, else the value's ToString.
		/// </summary>
		public string GetStringValue(string name) {
			object o = this.Get(name);
			PDescr p = PDescr.ByName(name);
			if (p != null)
				return p.StringFromValue(o);
			else
				return o.ToString();
			}
		
		/// <summary>
		/// Accepts any array type; the element type is not checked.
		/// </summary>
		public Array GetVector(string name) {
			object o = Get(name);
			if (!(o is Array))
				badErr(name, o, typeof(Array));
			return (Array)o;
			}
		
		/// <summary>
		/// The element's local name is the parameter name. Empty trimmed text takes the
		/// description's default when it has one; otherwise the text is parsed, with parse errors
		/// rewrapped to name the parameter. Add then throws if the name is already present.
		/// </summary>
		public void AddXml(XmlElement xe) {
			PDescr pd = PDescr.ByName(xe.LocalName);
			if (pd == null)
				throw new Exception("parameter description not found: " + xe.LocalName);
			string s = xe.InnerText.Trim();
			object o;
			if (s.Length == 0 && pd.HasDefault)
				o = pd.Default;
			else {
				try {
					o = pd.ValueFromString(s);
					}
				catch (Exception e) {
					throw new Exception("bad parameter value string: " + pd.Name + "=" + s, e);
					}
				}
			if (!pd.ValueCheck(o))
				throw new Exception("bad parameter value: " + pd.Name + "=" + o);
			this.Add(pd.Name, o);
			}
		
		/// <summary>
		/// Same formatting rule as GetStringValue; Save uses it for every child element.
		/// </summary>
		internal static string ValuetoStr(string strParamName, object oParamValue) {
			PDescr pd = PDescr.ByName(strParamName);
			if (pd != null)
				return pd.StringFromValue(oParamValue);
			else
				return oParamValue.ToString();
			}

		/// <summary>
		/// Children are written in sorted name order, so two saves of equal contents give the same
		/// file. The changed flag is cleared only after xd.Save returns.
		/// </summary>
		public virtual void Save(string fnm) {
			XmlDocument xd = new XmlDocument();
			XmlElement xe = xd.CreateElement(CXmlTopName);
        	if (Version!=null) xe.SetAttribute(cstrVersion, Version);
			if (Name != null)
				xe.SetAttribute("name", Name);
			xd.AppendChild(xe);

        	ArrayList list = (new ArrayList(m_ht.Keys));
	        list.Sort();
	        foreach (string strName in list)
			{
         		XmlElement xeChild = xd.CreateElement(strName);
         		XmlText xt = xd.CreateTextNode(ValuetoStr(strName, this[strName]));
         		xeChild.AppendChild(xt);
         		xe.AppendChild(xeChild);
			}
      		xd.Save(fnm);
			m_changed = false;
			}
		
		const string CXmlTopName = "Params";
		const string cstrVersion = "version";
		public const string strPrmName = "NAME";
		public const string strHistory = "HISTORY";
		public const string strHistoryLine = "LI";
		public const string strLastUpdate = "LastUpdate";
		public const string strSectionName = "NAME";
		public const string CXmlSectName = "SECTION";
		public const string strDefaultSectName = "default";
		public const string strPrmTag = "PRMELEMENT";
		public const string CXmlPrmTopName = "PARAMETERS";
		public const string CPrmURI = "urn:vendor.example:prm";
		
		/// <summary>
		/// With a null XmlResolver, external resources referenced by the file are not fetched while
		/// loading.
		/// </summary>
		public static Params FromXml(string fnm) {
			XmlDocument xd = new XmlDocument();
			xd.XmlResolver = null;
			xd.Load(fnm);
			return FromXml(xd.DocumentElement);
			}

		/// <summary>
		/// A child that AddXml rejects (unknown name, bad text, out-of-range value or duplicate) is
		/// skipped silently. The flag is reset at the end because each Add set it.
		/// </summary>
		public static Params FromXml(XmlElement xe) {
			if (xe == null || xe.LocalName != CXmlTopName)
			throw new Exception("malformed parameters XML: top level element must be <Params>");
			Params p = new Params();
			string s = xe.GetAttribute("name");
			if (s.Length > 0)
				p.m_name = s;
			p.Version = xe.GetAttribute(cstrVersion);
			foreach (XmlNode xn in xe.ChildNodes) {
				XmlElement xec = xn as XmlElement;
				if (xec != null) {
					try {
						p.AddXml(xec);
						}
					catch (Exception) {
						}
					}
				}
			p.m_changed = false;
			return p;
			}
		
		/// <summary>
		/// Children are read by ParamFromXml, whose exceptions propagate here rather than being
		/// skipped as in FromXml.
		/// </summary>
		public static Params SectionFromXml(XmlElement xe) {
			if (xe == null || xe.LocalName != CXmlSectName)
				throw new Exception("bad section tag");
			string s = xe.GetAttribute(strSectionName);
			Params p;
			if (s != null && s.Length > 0)
				p = new Params(s);
			else
				p = new Params();
			foreach (XmlNode xn in xe.ChildNodes) {
				XmlElement xec = xn as XmlElement;
				if (xec != null)
					ParamFromXml(p, xec);
				}
			p.m_changed = false;
			return p;
			}
		public static void ParamFromXml(Params sect, XmlElement xe) {
			ParamFromXml(sect, xe, false);
			}

		/// <summary>
		/// The name comes from the NAME attribute, not the tag. An unknown name is dropped unless
		/// readUnknown is set, in which case its trimmed text is passed to Add as a string.
		/// </summary>
		public static void ParamFromXml(Params sect, XmlElement xe, bool readUnknown) {
			string n = xe.GetAttribute(strPrmName);
			if (n == null || n == "")
				throw new ApplicationException("Bad PRMELEMENT format: " + xe.OuterXml);
			PDescr pd = PDescr.ByName(n);
			if (pd == null) {
				if (readUnknown) {
					string s = xe.InnerText;
					if (s != null)
						s = s.Trim();
					sect.Add(n, s);
					}
				return;
				}
			string s1 = xe.InnerText.Trim();
			object o;
			if (s1.Length == 0 && pd.HasDefault)
				o = pd.Default;
			else {
				try {
					o = pd.ValueFromString(s1);
					}
				catch (Exception e) {
					throw new Exception("bad parameter value string: " + pd.Name + "=" + s1, e);
					}
				}
			if (!pd.ValueCheck(o))
				throw new Exception("bad parameter value: " + pd.Name + "=" + o);
			sect.Add(n, o);
			}
		
		/// <summary>
		/// Leaves an existing value untouched and reports false instead of throwing as Add would.
		/// </summary>
		public bool AddNew(string name, object val) {
			if (Has(name)) return false;
			Add(name, val);
			return true;
			}
		
		/// <summary>
		/// Returns how many entries of par were new here; e.g. with par holding x and y and x
		/// already present, only y is added and 1 is returned.
		/// </summary>
		public int AddNewParams(Params par) {
			int res = 0;
			foreach (DictionaryEntry de in par) {
				if (AddNew((string)de.Key, de.Value))
					++res;
				}
			return res;
			}

		/// <summary>
		/// The text is split on commas and each piece parsed by InvDouble.Parse, filling the array
		/// from the end; "1.5,2" gives a two-element array. Add throws if the name exists.
		/// </summary>
		public void JSAddDblVec(string name, string val) {
			string[] sa = val.Split(',');
			double[] arr = new double[sa.Length];
      for (int i = sa.Length; i-- > 0; )
		    arr[i] = norlania.lib.math.InvDouble.Parse(sa[i]);
			this.Add(name, arr);
			}

		public bool Changed {
			get { return m_changed; }
			}
		#region Events subscription
		/// <summary>
		/// One table per instance; Set, Add, Sub and Remove signal through it by parameter name.
		/// </summary>
		HashEventTable et = new HashEventTable();
		public void Subscribe(string pName, RSParmEventHandler hf) {
			et.Subscribe(pName, hf);
			}
		public void UnSubscribe(string pName, RSParmEventHandler hf) {
			et.UnSubscribe(pName, hf);
			}
		#endregion
		}
	}

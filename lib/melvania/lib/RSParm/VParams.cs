/*
 * Holds named parameter values in a tree of subsections and named references, and converts that
 * tree to and from XML. Load reads a file's text and hands it as UTF-8 bytes to LoadFromByteArray.
 * That method keeps the comments found before and after the root element, and FromXml then walks
 * the children: DEFINE elements register parameter descriptions, parameter elements are parsed and
 * checked through PDescr, REF elements fill m_refs, and section elements merge into existing or
 * new subsections. SaveToBytes runs the reverse: Unchanged clears change flags, then ToXml records
 * checksums and writes sorted parameters, references and subsections. References are resolved
 * through the shared root (m_root), and the comparison helpers prune or match whole trees.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.IO;

using Expression = System.String;
using melvania.lib.HWEnv ;

namespace melvania.lib.RSParm
{
	/// <summary>
	/// parameters of more complex structure
	/// </summary>
	public class VParams: Params, IVParams, IVersionParams, ICloneable
	{
		public const string CXmlRoleType = "role";

		public const string cstrIdentity = "IDENTITY";
		/// <summary>
		/// DEFINE children are passed whole to PDescr.RegisterFromXml rather than stored as
		/// parameters.
		/// </summary>
		public const string cstrDefine   = "DEFINE";
		/// <summary>
		/// REF children become RefSection entries in m_refs, keyed by the reference name.
		/// </summary>
		public const string cstrREF      = "REF";
		public const string cstrTO       = "TO";

		/// <summary>
		/// Separates path components in ParsePath, GetSection, Add(path) and NAdd(path), e.g.
		/// "a/b/gain".
		/// </summary>
		public const string cPathDelim = "/" ;
		public const string cstrDescr = "USEDESCR";
		/// <summary>
		/// Joins a section name to its index in subsection keys: name "chan" with INDEX "2" gives
		/// key "chan#2".
		/// </summary>
		public const string cIndexDelim = "#";
		public const string cstrIndex = "INDEX" ;
		/// <summary>
		/// Parsed case-insensitively from the role attribute. Required makes VParamFromXml reject
		/// unknown parameters, only Optional sections honour suppressEmpty in ToXml, and
		/// MatchInstance reports missing Required subsections and references.
		/// </summary>
		public enum SectionRole { Fixed, Optional, Required, Implied, Default };
		/// <summary>
		/// Carries format id, guid, id, description and the stored checksums; it is read by FromXML
		/// and written by ToXml on the section element.
		/// </summary>
		protected PrmIdentity m_identity;
		/// <summary>
		/// Created lazily by the SubSections getter, so code that must not allocate checks
		/// HasSubsections first.
		/// </summary>
		internal SubSections m_SectParams = null;
		/// <summary>
		/// Top of the tree; every reference path is resolved from here, and NewInstance passes it
		/// on to each subsection it creates.
		/// </summary>
		protected VParams m_root = null;
		protected Hashtable m_refs = new System.Collections.Hashtable();
		protected string m_index = null;
		/// <summary>
		/// Comments that sat before the root element; SaveToBytes writes them back in the same
		/// position, as it does for the post-root comments below.
		/// </summary>
		private string[] m_preComments;
		private string[] m_postComments;
		protected SectionRole _role = SectionRole.Optional;
		public const string cstrParamFileId = "ParameterFileIdentification";

		public VParams() {}
		public VParams(VParams root) { m_root = root ; }
		/// <summary>
		/// Factory used for every subsection created by FromXml, Add(path) and NewInstance(key).
		/// Derived types override it to produce their own subtype, and the new section shares this
		/// section's root.
		/// </summary>
		public virtual VParams NewInstance() {
			return new VParams(m_root);
		}

		public VParams(string name, Guid guid, string _id)
		{
			m_name = name;
			m_identity.m_FormatID = VersionSupport.Version;
			m_identity.m_guid = guid;
			m_identity.m_id = _id;
		}

		/// <summary>
		/// The guid is kept only when the new id is non-null and equal to the source id; otherwise
		/// a fresh guid is made. Parameter and reference tables are copied as new hashtables that
		/// share their values, and subsections are copied through SubSections.Clone.
		/// </summary>
		public VParams(VParams pars, string _id) // clone for new IDENTITY guid
		{
			m_identity.m_FormatID = pars.m_identity.m_FormatID;
			m_identity.m_id = _id;
			if (_id != null && _id.Equals(pars.m_identity.m_id)) {
				m_identity.m_guid = pars.m_identity.m_guid;
			} else {
				m_identity.m_guid = System.Guid.NewGuid();
			}
			m_ht = new Hashtable(pars.m_ht);
			m_name = pars.Name;
			m_index = pars.Index;
			if (pars.HasSubsections)
				m_SectParams = (SubSections) pars.m_SectParams.Clone();
			m_refs = new Hashtable(pars.m_refs);
			m_root = pars.m_root;
		}
		/// <summary>
		/// Passes the current ID, so a clone keeps the guid whenever ID is non-null.
		/// </summary>
		public virtual object Clone() { return new VParams(this, ID); }
		/// <summary>
		/// A VParams source keeps its format id, index, guid and id, while any other IParams gets
		/// the root's FormatID and a new guid, which requires root to be non-null. Add then copies
		/// the values, plus the subsections and references when the source has them.
		/// </summary>
		public VParams(VParams root, IParams prs)
		{
			m_root = root;
			if (prs is VParams) {
				// keep id if vparam
				VParams vp = prs as VParams;
				m_identity.m_FormatID = vp.FormatID;
				m_index = vp.Index;
				m_identity.m_guid = vp.Guid;
				m_identity.m_id = vp.ID;
			} else {
				m_identity.m_FormatID = root.FormatID;
				m_identity.m_guid = System.Guid.NewGuid();
			}
			Add(prs);
		}
		public string FormatID { get { return m_identity.m_FormatID; } }
		public Guid Guid { get { return m_identity.m_guid; } }
		public string ID { get { return m_identity.m_id; } }
		public string Description { get { return m_identity.m_Description; } }
		public IVParams Root { get { return m_root; } }
		public string Index { 
			get { return m_index; }
			set { m_index = value; }
		}
		/// <summary>
		/// Subsections are looked up by this key: name "chan" with index "2" gives "chan#2", and a
		/// null index gives just the name.
		/// </summary>
		public string Key { get {
				return m_index != null? m_name + "#" + m_index : m_name; 
			} 
		}

		/// <summary>
		/// Splits at the last "/": "a/b/gain" gives section path "a/b" and pname "gain". GetSection
		/// may resolve path parts through references. If the section is missing, a new Params built
		/// from pname is added under that path through Add(path, ...), which creates the missing
		/// sections, and the lookup is repeated, so reading a path can grow the tree.
		/// </summary>
		public IVParams ParsePath(string name, out string pname) {
			int k = name.LastIndexOf(cPathDelim);
			IVParams vp;
			string sectName = "";
			if (k >= 0) {
				sectName = name.Substring(0, k);
				pname = name.Substring(k + 1);
				vp = GetSection(sectName);
			} else {
				pname = name;
				vp = this;
			}
			if (vp == null) {
				Params sv = new Params(pname);
				if (!string.IsNullOrEmpty(sectName)) {
					HWEnv.HWEnv.WriteLine("***IVParam section added {0}", sectName);
					Add(sectName, sv);
					vp = GetSection(sectName);
				} else {
					Add(sv);
					vp = this;
				}
				HWEnv.HWEnv.WriteLine("***IVParam param added {0}", pname);
			
			}
			return vp;
		}

		public override object this[string name] {
			// Names that contain "/" go through ParsePath, which can create sections, and recurse
			// into that section's indexer; plain names read m_ht directly without checking the
			// descriptions.
			get { if (name.IndexOf(cPathDelim) >= 0) {
					string pname;
					IVParams vp = ParsePath(name, out pname);
					if (vp == null)
						throw new ApplicationException("No subsection found: " + name);
					return vp[pname];
				} else {
					return m_ht[name];
				}
			}
			// Every write goes through ParsePath, so plain names resolve to this section and path
			// names to the named subsection, which is created if missing.
			set {
				string pname;
				IVParams vp = ParsePath(name, out pname);
				if (vp == null)
					throw new ApplicationException("Section not found in path: " + name);
				vp.Set(pname, value);
			}
			
		}

		/// <summary>
		/// Folds each subsection's recursive checksum into ch in sorted key order, so the result
		/// does not depend on hashtable order. The recursion runs through CheckRSum, which combines
		/// each subsection's own checksum with its descendants'.
		/// </summary>
		public CheckSum GetRCheckSum(CheckSum ch) {
			if (m_SectParams == null)
				return ch;
			List<string> names = new List<string>(SubSections.AllSections);
			names.Sort();
			foreach (string nm in names) {
				int v = ((VParams)SubSections[nm]).CheckRSum();
				ch.Inc(v);
			}
			return ch;
		}
		/// <summary>
		/// Starts from the identity's checksum, then adds the name and string form of each
		/// parameter in sorted name order. Null values and empty strings are skipped, so they leave
		/// the sum unchanged.
		/// </summary>
		public CheckSum GetCheckSum() {
			CheckSum ch;
			ch = m_identity.GetCheckSum();
			List<string> names = new List<string>(AllNames);
			names.Sort();
			foreach (string nm in names ){
				if (this[nm] == null) 
					continue ;
				if ((this[nm] as string) == string.Empty)
					continue ;
				ch.Inc(nm);
				ch.Inc(Params.ValuetoStr(nm, this[nm]));
			}
			return ch;
		}
		public int CheckSum() { return GetCheckSum().Value; }
		public int CheckRSum() { 
			CheckSum c = GetRCheckSum(GetCheckSum() );
			return  c.Value; 
		}
		/// <summary>
		/// Compares the checksum stored in the identity, as read from XML or set by ToXml, with one
		/// recomputed from the current values.
		/// </summary>
		public bool CheckVersion() {
			return m_identity.CheckSum == this.CheckSum();
		}
		public bool CheckRVersion() {
			return m_identity.CheckRSum == this.CheckRSum();
		}
		public bool HasSubsections { get { 
			return m_SectParams != null && m_SectParams.Count > 0; }  }
		/// <summary>
		/// Reading this property always yields a collection, creating an empty one on first use.
		/// </summary>
		public ISubSections SubSections { get {
				if (m_SectParams == null) {
					m_SectParams = new SubSections(m_root);
				}	
				return m_SectParams; } }

		// load file, translate xml into internal format
		// return: contents of file in string
		public string Load(string filename)
		{
			return Load(filename, false);
		}

		/// <summary>
		/// Walks the document's top-level nodes: comments before the first element go to preC,
		/// later ones go to postC, and other node types such as the XML declaration are ignored.
		/// The document must have at least one child.
		/// </summary>
		public static void GetComments(XmlDocument xd, out string[] preC, out string[] postC ) {
			ArrayList preCs = new ArrayList();
			ArrayList postCs = new ArrayList();
			bool pre = true;
			XmlNode xn = xd.FirstChild;
			do {
				if (xn.NodeType == XmlNodeType.Element) {
					pre = false;
				} else if (xn.NodeType == XmlNodeType.Comment) {
					if (pre) {
						preCs.Add(xn.InnerText);
					} else {
						postCs.Add(xn.InnerText);
					}
				}
				xn = xn.NextSibling;
			} while (xn != null);
			preC = (string[])preCs.ToArray (typeof (string));
			postC = (string[])postCs.ToArray (typeof (string));
		}

		/// <summary>
		/// Returns the text that was read, or null when the file does not exist. A missing or empty
		/// file parses nothing and leaves the current state as it was. readUnknown is passed
		/// through to FromXml.
		/// </summary>
		public virtual string Load(string filename, bool readUnknown)
		{
			XmlDocument doc = new XmlDocument();
			string strXmlText = null;
			byte[] fileAsByteArray = null;
			
			if (File.Exists(filename))
			{
				TextReader treader = new StreamReader(filename) ;
				strXmlText = treader.ReadToEnd() ;
				treader.Close(); 
			}
			
			if (!string.IsNullOrEmpty(strXmlText))
			{				
				// preprocessing UTF-16 to UTF-8:
				fileAsByteArray = Encoding.UTF8.GetBytes(strXmlText);
				
				LoadFromByteArray(fileAsByteArray, readUnknown);
			}

			return strXmlText;
		}
		
		public virtual void LoadFromByteArray(Byte[] byteArray, bool readUnknown)
		{
			MemoryStream memStream = new MemoryStream(byteArray);
			StreamReader stReader = new StreamReader(memStream);
			XmlDocument doc = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while loading.
			doc.XmlResolver = null;
			doc.Load(stReader);
			stReader.Close();
			// Comments are captured before FromXml so that SaveToBytes can restore them around the
			// root element.
			GetComments(doc, out m_preComments, out m_postComments); 
			FromXml(doc.DocumentElement, readUnknown);
		}

		public void FromXml(XmlElement xe) { FromXml(xe, false); }
		/// <summary>
		/// NAME and INDEX overwrite the current values only when they are non-empty, so loading
		/// into an existing section keeps its name. A role value that fails to parse is logged, and
		/// the previous role is kept.
		/// </summary>
		public virtual void FromXml(XmlElement xe, bool readUnknown) {
			if (xe == null) 
				throw new ApplicationException("malformed parameters XML");
			string name = xe.GetAttribute("NAME");
			if (name != null && name.Length > 0)
				m_name = name;
			string ind = xe.GetAttribute(cstrIndex);
			if (ind != null && ind.Length > 0)
				m_index = ind;
			m_identity.FromXML(xe);
			name = xe.GetAttribute(CXmlRoleType);
			if (name != null && name != "") {
				try {
					_role = (SectionRole) System.Enum.Parse(typeof(SectionRole), name, true);
				} catch (Exception ) {
					melvania.lib.Gen.LogWin.Default.Log.WriteLine("Unexpected role {0}", name);
				}
			}			
			foreach (XmlNode nd in xe.ChildNodes) {
				XmlElement x = nd as XmlElement;
				if (x == null)
					continue;
				if (x.LocalName == cstrDescr) {
					continue;					
				}
				if (x.LocalName.Equals(cstrDefine)) {
					// The element is written out to text and read back through an XmlTextReader
					// because RegisterFromXml takes a reader, not a node.
					StringBuilder sb = new StringBuilder(16400);
					StringWriter w = new StringWriter(sb);
					System.Xml.XmlWriter xw = new System.Xml.XmlTextWriter(w);
					x.WriteTo(xw); // copy the element
					xw.Close();
					w.Close();
					StringReader sr = new StringReader(sb.ToString());
					XmlTextReader pw = new XmlTextReader (sr);
					PDescr.RegisterFromXml(pw);
					pw.Close();
					sr.Close();
				} else if (x.LocalName.Equals(strPrmTag)) {
					VParamFromXml(x, readUnknown);
				} else if (x.LocalName.Equals(cstrREF)) {
					RefSection rv = new RefSection();
					rv.FromXml(x);
					// A REF whose name is already present replaces the earlier one.
					m_refs[rv.Name] = rv;
				} else if (x.LocalName.Equals(CXmlSectName)) {
					// The subsection key is NAME, or NAME#INDEX when an index is given. An
					// existing section with that key is loaded into and merged, otherwise a new
					// instance is filled and added.
					string secName = x.GetAttribute("NAME");
					string ssind = x.GetAttribute(cstrIndex);
					if (ssind != null && ssind.Length > 0) {
						secName = secName + cIndexDelim + ssind;
					}
					if (SubSections[secName] != null) {
						VParams prm = (VParams)SubSections[secName];
						prm.FromXml(x, readUnknown);
					} else { // new subsection
						VParams prm2 = this.NewInstance();
						prm2.FromXml(x, readUnknown);
						SubSections.NAdd(prm2);
					}
				}
			}
		}

		/// <summary>
		/// Always builds a RootVParams and reads unknown parameters. isRoot only reports whether
		/// the document element is the top-level parameters tag. XML syntax errors and
		/// ApplicationExceptions from FromXml come back through error with a null result.
		/// </summary>
		public static VParams FromXmlString(string str, out string error, out bool isRoot) {
			error = null;
			isRoot = true;
			XmlDocument xd = new XmlDocument();
			xd.XmlResolver = null;
			try {
				xd.LoadXml(str);
			} catch (XmlException x) {
				error = x.Message;
				return null;
			}
			VParams ivp;
			try {
				if (xd.DocumentElement.LocalName.Equals(CXmlPrmTopName)) {
					isRoot = true;
				} else {
					isRoot = false;
				}
				ivp = new RootVParams();
				ivp.FromXml(xd.DocumentElement, true);
				return ivp;
			} catch (ApplicationException e) {
				error = e.Message;
				return null;
			}
		}
		
		/// <summary>
		/// Nothing is written when SaveToBytes returns null. SaveToBytes has already cleared the
		/// change flags, so a failed write sets m_changed again to keep the data marked as unsaved.
		/// </summary>
		public override void Save(string fnm) {
			byte[] data = SaveToBytes();
			if (data == null)
				return;
			try {
				FileStream f = new FileStream(fnm, 
				                              FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
				f.Write(data, 0, data.Length);
				f.Close();
			} catch (Exception x) {
				HWEnv.HWEnv.WriteLine(" *****Exception during saving PRM file {0} {1}", fnm, x); 
				m_changed = true;
			}
		}
		
		/// <summary>
		/// The order matters. Comments that came before the root must be appended before ToXml adds
		/// the root element. Unchanged invalidates the identity of changed data before ToXml writes
		/// fresh checksums. The post-root comments follow last. Any failure while writing returns
		/// null.
		/// </summary>
		public byte[] SaveToBytes() {
			XmlDocument xd = new XmlDocument();
			if (m_preComments != null) {
				for (int i = 0; i < m_preComments.Length; i++) {
					XmlComment c = xd.CreateComment(m_preComments[i]);
					xd.AppendChild(c);
				}
			}
			Unchanged();
			ToXml(xd, true);
			if (m_postComments != null) {
				for (int i = 0; i < m_postComments.Length; i++) {
					XmlComment c = xd.CreateComment(m_postComments[i]);
					xd.AppendChild(c);
				}
			}
			try {
				XmlWriterSettings xwset = new XmlWriterSettings();
				xwset.CloseOutput = true;
				xwset.Indent = true;
				var ms = new MemoryStream();
				var xw = System.Xml.XmlWriter.Create(ms, xwset);
				xd.Save(xw);
				xw.Close();
				byte[] ret = ms.ToArray();
				return ret;
			} catch (Exception x) {
				HWEnv.HWEnv.WriteLine(" *****Exception during converting PRM file to bytes {0}", x); 
				return null;
			}
		}
		/// <summary>
		/// Clears m_changed here and in every subsection recursively. A section's flag is read
		/// before its own Unchanged call, and the identity is invalidated when this section or any
		/// direct subsection had changed; deeper sections invalidate their own identities.
		/// </summary>
		internal virtual void Unchanged() {
			bool changeEncountered = m_changed;
			m_changed = false;
			foreach (VParams vp in this.SubSections) {
				changeEncountered = vp.Changed || changeEncountered;
				vp.Unchanged();
			}
			if (changeEncountered)
				m_identity.Invalidate();
		}

		/// <summary>
		/// Drops every parameter with no registered PDescr, then repeats the process in each
		/// subsection.
		/// </summary>
		public virtual void RemoveUndefined() {
			foreach (string p in AllNames) {
				if (PDescr.ByName(p) == null) {
					this.m_ht.Remove(p);
				}
			}
			foreach (VParams sm in this.SubSections) {
				sm.RemoveUndefined();
			}
		}

		public virtual XmlElement ToXml(XmlDocument xd) { return ToXml(xd, false); }

		/// <summary>
		/// With root true the top-level element is created and appended to the document; otherwise
		/// the section element is returned unattached for the caller to append. cs is read before
		/// GetRCheckSum because that call adds the subsection sums into the same ch object, so rcs
		/// covers this section plus its whole subtree.
		/// </summary>
		public virtual XmlElement ToXml(XmlDocument xd, bool root) {
			XmlElement xe;
			if (root) {
				xe = xd.CreateElement(CXmlPrmTopName);
				xd.AppendChild(xe);
			} else {
				xe = xd.CreateElement(CXmlSectName);
			}
			CheckSum ch = GetCheckSum();
			int cs = ch.Value;
			int rcs = GetRCheckSum(ch).Value;
			m_identity.SetCheckSum(cs, rcs);
			xe.SetAttribute("NAME", m_name);
			if (m_index != null) {
				xe.SetAttribute(cstrIndex, m_index);
			}
			m_identity.ToXml(xe);
			List<string> names = new List<string>(AllNames);
			names.Sort();
			int count = 0;
			foreach (string nm in names) {
				// A parameter is written unless the section is Optional, suppressEmpty is set and
				// the value is null. For example, a null "gain" in an Optional section is left out
				// while suppressEmpty is true.
				if (_role != VParams.SectionRole.Optional || ! suppressEmpty || this[nm] != null) {
					XmlElement xp = xd.CreateElement(strPrmTag);
					xp.SetAttribute("NAME", nm);
					XmlText val = xd.CreateTextNode(Params.ValuetoStr(nm, this[nm]));
					xp.AppendChild(val);
					xe.AppendChild(xp);
					count++;
				}
			}
			// References follow the parameters in hashtable order; subsections follow them in
			// sorted key order.
			foreach (RefSection r in m_refs.Values) {
				xe.AppendChild(r.ToXml(xd));
				count ++;
			}
			if (HasSubsections) {
				List<string> al = new List<string>(SubSections.AllSections);
				al.Sort();
				foreach (string an in al) {
					XmlElement xp = ((VParams)m_SectParams[an]).ToXml(xd);
					if (xp != null) {
						xe.AppendChild(xp);
						count ++;
					}
				}
			}
			return xe;
		}

		public string ToXmlString() { return this.ToXmlString(true); }
		 public string ToXmlString(bool isRoot) {
		 	XmlDocument xd = new XmlDocument();
			XmlElement xe = ToXml(xd, isRoot);
			if (xe == null)
				return "";
			return ToXmlString(xd, xe);
		 }
		 /// <summary>
		 /// Indents with one tab per level. A null element gives an empty string.
		 /// </summary>
		 public static string ToXmlString(XmlDocument doc, XmlElement xe) {
		 	if (xe == null)
		 		return "" ;
			doc.AppendChild(xe);
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			xmlWriter.Formatting = Formatting.Indented;
			xmlWriter.Indentation = 1;
			xmlWriter.IndentChar = '\t';
			doc.WriteTo(xmlWriter);
			xmlWriter.Close();
			return stringWriter.GetStringBuilder().ToString();
			
		}

		/// <summary>
		/// Each entry is copied through Set. For IVParams sources, subsections are added, and
		/// references with a name already present are removed first because AddReference uses
		/// Hashtable.Add, which throws on duplicates. Both exits undo the trace indent.
		/// </summary>
		public override void Add(IParams pParams) {
			Trace.Indent();
				foreach (DictionaryEntry de in pParams) {
					string skey = (string)de.Key;
					this.Set(skey, de.Value);
				}
			IVParams ppv = pParams as IVParams;
			
			if (ppv == null) {
				Trace.Unindent();
				return ;
			}
			if (ppv.HasSubsections) {
				foreach (IParams ip in ppv.SubSections) {
					this.SubSections.Add(ip);
				}
			}
			IRefSection[] refs = ppv.RefSections;
			for (int i = 0; i < refs.Length; i++) {
				if (m_refs.ContainsKey(refs[i].Name)) {
					m_refs.Remove(refs[i].Name);
				}
				this.AddReference(refs[i].Name, refs[i].Path);
			}
			Trace.Unindent();
		}
		/// <summary>
		/// Walks the existing subsections along the path, then creates each missing component
		/// through NewInstance(key), so "#" indexes are honoured. For "a/b/c" where only "a"
		/// exists, "b" and "c" are created under it and prm is merged into "c".
		/// </summary>
		public void Add(string path, IParams prm) {
			VParams intoSect = this;
			string[] parts = path.Split(cPathDelim.ToCharArray());
			int i = 0;
			while (i < parts.Length) {
				IVParams svp = intoSect.SubSections[parts[i]];
				if (svp == null) 
					break;
				i ++;
				intoSect = (VParams)svp;
			}
			if (i == parts.Length && intoSect != this) {
				intoSect.Add(prm);
				return;
			} 
			while (i < parts.Length) {
				VParams vp = NewInstance(parts[i]); 
				intoSect.SubSections.NAdd(vp);
				intoSect = vp;
				i ++;
			}
			intoSect.Add(prm);
		}
		// not overwriting identity
		// not overwriting sections
		public void NAdd(IVParams prm) {
			foreach (string s in prm.AllNames) {
				if (this[s] == null) {
					this.Set(s, prm[s]);
				}
			}
			foreach (IVParams svp in prm.SubSections) {
				NAdd(svp.Name, svp);
			}
		}
		/// <summary>
		/// All components but the last are walked or created. The last names prm itself: "a/chan#2"
		/// with prm named "chan" ensures "a" exists, sets prm.Index to "2" and adds prm under "a".
		/// It throws if that key is already taken or if the part before "#" differs from prm.Name.
		/// </summary>
		public void NAdd(string path, IVParams prm) {
			VParams intoSect = this;
			string[] parts = path.Split(cPathDelim.ToCharArray());
			int i = 0;
			IVParams svp;
			while (i < parts.Length - 1) {
				svp = intoSect.SubSections[parts[i]];
				if (svp == null) 
					break;
				i ++;
				intoSect = (VParams)svp;
			}
			while (i < parts.Length - 1) {
				VParams vp = NewInstance(parts[i]); 
				intoSect.SubSections.NAdd(vp);
				intoSect = vp;
				i ++;
			}
			if (i != parts.Length - 1)
				Debugger.Break();
			if (intoSect.SubSections[parts[i]] != null)
				throw new Exception("Section already exists: " + parts[i]);
			int k = parts[i].IndexOf(cIndexDelim[0]); // remove index part of the name
			string pname =  k >= 0? parts[i].Substring(0, k) : parts[i];
			if (! pname.Equals(prm.Name)) 
				throw new Exception("Section Naming conflict");
			if (k >= 0) {
				prm.Index = parts[i].Substring(k + 1);
			}
			intoSect.SubSections.NAdd(prm);
			}
		/// <summary>
		/// "chan#2" gives Name "chan" and Index "2"; any text after a second "#" is ignored.
		/// </summary>
		public VParams NewInstance(string key) {
			VParams vp = NewInstance();
			if (key.IndexOf(cIndexDelim[0]) >= 0) {
				string[] spl = key.Split(cIndexDelim[0]);
				vp.Name = spl[0];
				vp.Index = spl[1];
			} else {
				vp.Name = key;
			}
			return vp;
		}
		
		/// <summary>
		/// The first lookup passes noerr, so a missing path gives null rather than an error; path
		/// parts may also resolve through references. Only the last component becomes the new
		/// section's key, and NAdd creates any missing parents.
		/// </summary>
		public IVParams GetOrAddSection(string _name) {
			IVParams prm = GetSection(_name, true);
			if (prm != null)
				return prm;
			NAdd(_name, NewInstance(_name.Substring(_name.LastIndexOf(cPathDelim) + 1)));
			return GetSection(_name, false);
		}
		// for subsections: connect the parent
		internal void SetRoot(VParams root) {
			m_root = root;
			if (m_SectParams != null) {
				m_SectParams.SetRoot(root);
			}
			if (HasSubsections) {
				foreach (VParams spp in m_SectParams) {
					spp.SetRoot(root);
				}
			}
		}
		public IVParams GetSection(string path) {
			return GetSection(path, true);
		}
		/// <summary>
		/// Each component is tried first as a subsection key, then as a reference name resolved
		/// from the root, so references act as aliases inside paths. An empty or null path returns
		/// this, and with noerr set the first unresolved component returns null.
		/// </summary>
		public IVParams GetSection(string path, bool noerr)	{
			if (path == "" || path == null)
				return this;

			string[] parts = path.Split(cPathDelim.ToCharArray());
			IVParams vc = this;

			foreach (string prt in parts) {
				IVParams vctry = null;
				if (vc.HasSubsections) {
					vctry = vc.SubSections[prt];
				}
				if (vctry == null) {
					vc = ((VParams)vc).ResolveRef(prt); 
					if (vc == null && noerr)
						return null;
				} else {
					vc = vctry;
				}
			}
			return vc;
		}

		/// <summary>
		/// The order follows the hashtable and is not sorted.
		/// </summary>
		public string[] RefNames {
			get {
				string[] ret = new string[m_refs.Count];
				m_refs.Keys.CopyTo(ret, 0);
				return ret;
			}
		}

		public IRefSection[] RefSections  {
			get {
				ICollection refs = m_refs.Values ;
				RefSection[] ret = new RefSection[refs.Count];
				refs.CopyTo(ret, 0);
				return ret; }
		}

		public IRefSection RefSection(string name) {
			return (IRefSection)m_refs[name];
		}
		public void AddReference(string name, string _refpath) {
			RefSection rv = new RefSection(name, _refpath);
			m_refs.Add(name, rv);
		}
		/// <summary>
		/// Returns null when this section has no reference of that name or has no root; otherwise
		/// the root resolves the reference's path from the top.
		/// </summary>
		public IVParams ResolveRef(string name) {
			RefSection rv = (RefSection) m_refs[name];
			if (rv == null) {
				return null;
			}
			if (m_root == null) {
				return null;
			}
			return m_root.ResolveRef(rv);
		}
		public void DeleteReference(string name) {
			m_refs.Remove(name); 
		}
		 /// <value>
		 /// role of this section in the XML parameters
		 /// </value>
		public SectionRole Role { get { return _role; } set { _role = value; }}

		/// <summary>
		/// A name that is already present throws. Unknown names throw in a Required section;
		/// otherwise they are stored as trimmed raw text only when readUnknown is set, and skipped
		/// when it is not. For known names, empty text takes the default if there is one. Parse
		/// failures and failed ValueCheck are logged and stored as null, so the name stays present.
		/// </summary>
		protected void VParamFromXml(XmlElement xe, bool readUnknown) {

			string name = xe.GetAttribute("NAME");
			if (Has(name)) {
				throw new ApplicationException("Repeated parameter: " + name);
			}
			PDescr pd = PDescr.ByName(name);
			if (pd == null) {	// unknown param
				if (_role == SectionRole.Required)
					throw new ApplicationException("Cannot skip required parameter");
				if (readUnknown) {
					PDescr.RegisterUnknown(name); // description anyway
					string svalue = xe.InnerText;
					if (svalue != null)
						svalue = svalue.Trim();
					base.Add(name, svalue);
				}
				return;
			}

			string strm = xe.InnerText.Trim() ;
			object value = null;
			if (strm.Length == 0) {
				if (pd.HasDefault) {
					value = pd.Default;
				} 
			} else {
				try {
					value = pd.ValueFromString(strm);
				} catch (Exception x) {
					melvania.lib.Gen.LogWin.Default.Log.WriteLine("(!!!)Bad parameter {0} value string: {1} \n{2}", name, strm, x.Message);
					value = null;
				}
			}

			if (! pd.ValueCheck(value)) {
				melvania.lib.Gen.LogWin.Default.Log.WriteLine("(!!!)Bad parameter {0} value: {1}", name, value);
				value = null;
			}
			base.Add(name, value);
		}

		/// <summary>
		/// x must be non-null. Arrays that are not Equal are compared element by element: two
		/// separate int arrays {1,2} differ by reference but match here because their lengths and
		/// elements agree.
		/// </summary>
		public static bool EqualP(object x, object y) {
			if (x.Equals(y))
				return true;
			if (x is Array) {
				if (!( y is Array) )
					return false;
				Array x1 = (Array)x, y1 = (Array)y;
				if (x1.Length != y1.Length) 
					return false;
				IEnumerator xe = x1.GetEnumerator(),
				ye = y1.GetEnumerator();
				while (xe.MoveNext()) {
					ye.MoveNext();
 					if (! xe.Current.Equals(ye.Current))
 						return false;
 				}
 				return true;
 			}
			return false;
		}

		/// <summary>
		/// Every parameter in new_prm that equals prm's value, by reference or by EqualP, is
		/// removed from new_prm, so new_prm keeps only the differences and the return value counts
		/// them. Example: new {a=1,b=2} against old {a=1,b=3} leaves {b=2} and returns 1.
		/// </summary>
		public static int Unsame(IParams prm, IParams new_prm) {
			int nonSame = 0;
			foreach (string n in new_prm.AllNames) {
				if (new_prm[n] == prm[n] || 
				    (new_prm[n] != null && EqualP(new_prm[n], prm[n]))) {
					new_prm.Remove(n);
				} else {
					nonSame ++;
				}
			} 
			return nonSame;
		}

		/// <summary>
		/// Prunes new_prm recursively in the same way. References with the same path are deleted,
		/// subsections with no differences are removed, and each subsection missing from prm counts
		/// as one difference. When prm has no subsections at all, every subsection of new_prm
		/// counts as one.
		/// </summary>
		public static int UnsameR(IVParams prm, IVParams new_prm) {
			// first for the parameters of this
			int unsame = Unsame(prm, new_prm);
			// references
			foreach (IRefSection ref1 in new_prm.RefSections) {
				IRefSection ref2 = prm.RefSection(ref1.Name); 
				if (ref2 != null && ref2.Path == ref1.Path) {
					new_prm.DeleteReference(ref1.Name);
				} else {
					unsame ++;
				}
			}
			if (! new_prm.HasSubsections)
				return unsame;
			if (! prm.HasSubsections)
				return unsame + new_prm.SubSections.Count;
			// subsections:
			foreach (string sname in new_prm.SubSections.AllSections) {
				IVParams prm_sec = prm.SubSections[sname];
				if (prm_sec != null) {
					IVParams new_prm_sec = new_prm.SubSections[sname];
					int unsame_s = UnsameR(prm_sec, new_prm_sec);
					if (unsame_s == 0) {
						new_prm.SubSections.Remove(sname);
					} else {
						unsame += UnsameR(prm_sec, new_prm_sec);
					}
				} else {
					unsame ++;
				}
			}
			return unsame;
		}

		/// <summary>
		/// "a/chan" looks in section "a" for the indexed subsections named "chan". A path with no
		/// "/" searches this section. Returns null when there are no subsections. ParsePath may
		/// create sections along the way.
		/// </summary>
		public EnumByIndex[] GetAllIndexes(string path) {
			string pname = path;
			IVParams vp = this;
			if (path.IndexOf(cPathDelim) >= 0) {
				vp = ParsePath(path, out pname);
				if (vp == null)
					throw new ApplicationException("No subsection found: " + path);
			}
			if (! vp.HasSubsections)
				return null;
			return vp.SubSections.GetAllIndexes(pname);
		}

		/// <summary>
		/// This resolves from m_root's tree, so a section with no root cannot resolve anything.
		/// </summary>
		public IVParams ResolveRef(RefSection _ref) {
			if (_ref.Path == null)
				return null;
			return m_root.GetSection(_ref.Path);
		}

		/// <summary>
		/// ht is the visited set keyed by reference path. A path seen once is not followed again,
		/// which stops the walk on cyclic references. References are followed transitively, and
		/// every subsection is scanned too.
		/// </summary>
		public void CollectReferences(VParams prm, Hashtable ht) {
			foreach (RefSection r in prm.RefSections) {
				if (r.Path != null && !ht.ContainsKey(r.Path)) {
					ht[r.Path] = true;
					IVParams refSect = ResolveRef(r);
					if (refSect != null) {
						CollectReferences ((VParams)refSect, ht);
					}
				}
			} 
			if (!prm.HasSubsections)
				return;
			foreach (IVParams subsect in prm.SubSections) {
				CollectReferences((VParams)subsect, ht);
			}
		}
		/// <summary>
		/// Returns each distinct path reachable from prm, sorted.
		/// </summary>
		public string[] ReferencedFrom(VParams prm) {
			Hashtable ht = new Hashtable();
			CollectReferences(prm, ht);
			ArrayList sa = new ArrayList(ht.Keys);
			sa.Sort();
			string[] ret = new string[sa.Count];
			sa.CopyTo(ret, 0); 
			return ret;
		}
		
		/// <summary>
		/// Finds prs's path from its root, then scans the whole tree from m_root for references
		/// whose path starts with it. Each hit records the containing section's path and the
		/// reference name.
		/// </summary>
		public melvania.lib.Gen.NameInfo[] RefersTo(VParams prs) {
			ArrayList crefs = new ArrayList();
			string targetPath = PathTo(prs);
			CollectRefs(targetPath, string.Empty, m_root, crefs);
			return (melvania.lib.Gen.NameInfo[]) crefs.ToArray(typeof(melvania.lib.Gen.NameInfo));
		}

		public static string PathTo(IVParams tgt) {
			return FindIt(tgt.Root, tgt) ;
		}
		/// <summary>
		/// Depth-first search by object identity. It returns "" when pred is tgt, tgt.Key for a
		/// direct child, "x/…/key" for deeper matches and null when tgt is not found. Example: tgt
		/// "c" under "a/b" gives "a/b/c".
		/// </summary>
		public static string FindIt(IVParams pred, IVParams tgt) {
			if (pred == tgt) 
				return string.Empty;
			if (pred.SubSections[tgt.Key] == tgt)
				return tgt.Key;
			foreach (IVParams sub in pred.SubSections) {
				string path =  FindIt(sub, tgt);
				if (path != null)
					return sub.Key + "/" + path;
			}
			return null;
		}
		/// <summary>
		/// prefix is the key path of _find_in from the scan's starting section, extended with each
		/// subsection's key as the scan descends.
		/// </summary>
		public static void CollectRefs(string targetPrefix, string prefix, VParams _find_in, ArrayList crefs) {
			foreach (RefSection rfs in _find_in.RefSections) {
				if (rfs.Path != null && rfs.Path.StartsWith(targetPrefix)) {
					crefs.Add(new melvania.lib.Gen.NameInfo(prefix, rfs.Name));
				}
			}
			string path;
			if (_find_in.HasSubsections) 
				foreach (VParams vp in _find_in.SubSections) {
					path = prefix.Length > 0? prefix + cPathDelim + vp.Key : vp.Key;
					CollectRefs(targetPrefix, path, vp, crefs);
			} 
			
		}
		/// <summary>
		/// Without rec, returns the direct keys as SubSections gives them. With rec, returns every
		/// descendant path, sorted: "a" containing "b" gives "a" and "a/b".
		/// </summary>
		public string[] GetPathList(bool rec) {
			if (!HasSubsections)
				return new string[0];
			ArrayList sa = new ArrayList();
			if (!rec) {
				return SubSections.AllSections;
			}
			foreach (string nm in SubSections.AllSections) {
				sa.Add(nm);
				string[] inner = SubSections[nm].GetPathList(true);
				foreach (string nmi in inner) {
					sa.Add(nm + cPathDelim + nmi);
				}
			}
			sa.Sort();
			return (string[]) sa.ToArray(typeof(string));
		}
		/// <summary>
		/// Only parameters that are non-null here are compared, so a null here means any value is
		/// accepted. Each mismatch adds the pair "path1&gt;name", "path2&gt;name".
		/// </summary>
		public bool MatchParams(IParams prm, ArrayList mismatch, string path1, string path2) {
			bool retv = true;
			foreach (string n in prm.AllNames) {
				if (this[n] == null) 
					continue;
				// must have...
				if (! EqualP(this[n], prm[n])) {
					mismatch.Add(new string[]{path1 + ">" + n, path2 + ">" + n});
					retv = false;			  		
				}
			} 
			return retv;
		}
		/// <summary>
		/// References missing here are optional and skipped. A different path is recorded with a
		/// trailing "&amp;" after the reference name.
		/// </summary>
		public bool MatchRefs(IVParams prm, ArrayList mismatch, string path1, string path2) {
			bool retv = true;
			foreach (IRefSection rs1 in prm.RefSections) {
				IRefSection rs2 = RefSection(rs1.Name);
				if (rs2 == null)	// optional
					continue;
				// must match
				if (! rs2.Path.Equals(rs1.Path)) {
					mismatch.Add(new string[]{path1 + cPathDelim + rs2.Name + "&", path2 + cPathDelim + rs2.Name + "&"});
					retv = false;
				}
			}
			return retv;
		}
		/// <summary>
		/// A null or empty first part yields p2 alone, so top-level paths get no leading "/".
		/// </summary>
		static string pathConcat(string p1, string p2) {
			if (p1 == "" || p1 == null)
				return p2;
			return p1 + cPathDelim + p2;
		}
		// this - template with Required and Optional sections
		// prm - instance, possibly reference
		public bool MatchRParams(IVParams prm, ArrayList mismatch, string path1, string path2) {
			bool retv = MatchParams(prm, mismatch, path1, path2);
			retv &= MatchRefs(prm, mismatch, path1, path2);
			if (!HasSubsections || !prm.HasSubsections)
				return retv;
			foreach (string nm in SubSections.AllSections) {
				string nPath1 = pathConcat(path1, nm);
				string nPath2 = pathConcat(path2, nm);
				IVParams innerpar = prm.SubSections[nm];
				if (innerpar != null) {
					retv &= SubSections[nm].MatchRParams(innerpar, mismatch, nPath1, nPath2);
				}
			}
			return retv;
		}
		// this: template with Required and Optional sections
		// inst: instance
		// return: TRUE if instance passes the template
		public bool MatchInstance(VParams inst, ArrayList al, string path) {
			bool retv = true;
			foreach (RefSection r in RefSections) {
				if (r.Role == SectionRole.Required && inst.RefSection(r.Name) == null) {
					al.Add(pathConcat(path, r.Name));
					retv = false;
				}
			}
			if (!HasSubsections)
				return retv;
			foreach (VParams inn in m_SectParams) {
				VParams insinst = (VParams)inst.SubSections[inn.Key];
				if (insinst == null) {
					if (inn.Role == SectionRole.Required) {
						al.Add(pathConcat(path, inn.Key));
						retv = false;
					}
				} else {
					retv = retv && inn.MatchInstance(insinst, al, pathConcat(path, inn.Key));
				}
			}
			return retv;
		}
		/// <summary>
		/// Static switch shared by every instance; it decides whether ToXml leaves out null
		/// parameters of Optional sections.
		/// </summary>
		public static bool suppressEmpty = true ;
		/// <summary>
		/// Takes the HID attribute and the element's text as the comment.
		/// </summary>
		public static HistoryLine HistoryLineFromXml(XmlElement liElt) {
			HistoryLine hl = new HistoryLine();	
			hl.hid = liElt.GetAttribute("HID");
			hl.comment = liElt.InnerText;
			return hl;
		}
		/// <summary>
		/// Scans the direct children only. A REF child's path is resolved through GetSection, so it
		/// can pass through references. When several REF or history-line children exist, the last
		/// one of each kind wins.
		/// </summary>
		public void LastUpdateFromXml(XmlElement xe, out HistoryLine lastUpdateLine, out VParams lastUpdateSection) {
			lastUpdateLine = null;
			lastUpdateSection = null; 
			foreach (XmlNode xn in xe.ChildNodes) {
				if (xn.LocalName.Equals(cstrREF)) {
					RefSection rv = new RefSection();
					rv.FromXml((XmlElement)xn);
					lastUpdateSection = (VParams)this.GetSection(rv.Path);
				}
				if (xn.LocalName.Equals(strHistoryLine)) {
					lastUpdateLine = VParams.HistoryLineFromXml((XmlElement)xn);
				}
			}	
		}
	}
}

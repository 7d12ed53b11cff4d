/*
 * Holds a tree of named parameter sections that is read from and written to XML. Each section
 * keeps its own values, its subsections, and named references to other sections, given as paths
 * from a shared root. Load, LoadFromByteArray and FromXml fill the tree and keep the comments
 * found outside the root element; SaveToBytes, Save and ToXml write it back with sorted parameters
 * and freshly computed checksums stored in the identity. Paths use '/' between sections and '#'
 * between a section name and its index, and GetSection resolves each piece as a subsection or else
 * as a reference through m_root. Comparison helpers strip, match or check sections against another
 * tree or a template.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using melvania.lib.Gen;
using System.Xml;
using System.Text;
using melvania.lib.HWEnv;

namespace melvania.lib.RSParm {
  public class VParams : Params, IVParams {
    /// <summary>
    /// role subparameters have in different cases
    /// identity and runflagsS are fixed, they must be there and not be changed
    /// required section must exist at least once in containing section, editing is
    /// recommended.
    /// Optional section could be deleted by users, editing is recommened
    /// Implied section is created automatically by application but its editing is
    /// recommended, implied sections cannot be directly added by the user
    /// Defults are instantiated with default reasonable values in the GUI, user may edit
    /// and save them or delete them.
    /// </summary>
    public enum SectionRole { Fixed, Optional, Required, Implied, Default};

    protected PrmIdentity m_identity;
    /// <summary>
    /// Role starts as Optional, which lets ToXml drop null values while suppressEmpty is set;
    /// FromXml may replace it from the role attribute.
    /// </summary>
    protected SectionRole _role = SectionRole.Optional;
    public const string   CXmlRoleType = "role";
    
    /// <summary>
    /// Created lazily by the SubSections getter, so code that must not allocate the container
    /// checks HasSubsections or tests the field for null first.
    /// </summary>
    internal SubSections m_SectParams;
    public const string cstrIdentity = "IDENTITY";
    public const string cstrDefine = "DEFINE";
    public const string cstrREF = "REF";
    public const string cstrTO = "TO";
    public const string cPathDelim = "/";
    public const string cstrDescr="USEDESCR";
    public const string cIndexDelim = "#";
    public const string cstrIndex = "INDEX";
    /// <summary>
    /// Top of the tree; reference paths are resolved from here, and it is handed on to sections
    /// created through NewInstance.
    /// </summary>
    protected VParams m_root;
    /// <summary>
    /// Hashtable of references, name of reference is the key, RefSection
    /// contains path to actual section and optionally parameters to be
    /// merged into this section at init time
    /// </summary>
    protected Hashtable m_refs = new Hashtable();
    /// <summary>
    /// Optional index that separates siblings sharing one name; Key joins it to the name as
    /// name#index.
    /// </summary>
    protected string m_index;
    public const string cstrParamFileId = "ParameterFileIdentification";
    /// <summary>
    /// Comments found before and after the root element on load, written back around it by
    /// SaveToBytes.
    /// </summary>
    private string[] m_preComments;
    private string[] m_postComments;

    public VParams() {
		}

    /// <summary>
    /// Sections built with this constructor resolve references against root.
    /// </summary>
    public VParams(VParams root) { m_root = root; }

    /// <summary>
    /// Subclasses override this so that sections created while reading XML or adding paths keep the
    /// subclass type and share the same root.
    /// </summary>
    public virtual VParams NewInstance() { return new VParams(m_root); }

		/// <summary>
		/// New tree identity whose format is the current VersionSupport.Version.
		/// </summary>
		public VParams(string name, Guid guid, string _id) {
      m_name = name;
      m_identity.m_FormatID = VersionSupport.Version;
      m_identity.m_guid = guid;
      m_identity.m_id = _id;
    }

    /// <summary>
    /// Copy constructor. The guid is kept only when _id equals the source ID; otherwise a new guid
    /// marks the copy as a distinct tree. The value and reference tables are copied as new tables
    /// holding the same values, subsections are cloned, and the root is shared.
    /// </summary>
    public VParams(VParams pars, string _id)  {
      m_identity.m_FormatID = pars.m_identity.m_FormatID;
      m_identity.m_id = _id;
      if (_id != null && _id.Equals(pars.m_identity.m_id))
        m_identity.m_guid = pars.m_identity.m_guid;
      else
        m_identity.m_guid = Guid.NewGuid();
      m_ht = new Hashtable(pars.m_ht);
      m_name = pars.Name;
      m_index = pars.Index;
      if (pars.HasSubsections)
        m_SectParams = (SubSections) pars.m_SectParams.Clone();
      m_refs = new Hashtable(pars.m_refs);
      m_root = pars.m_root;
    }

    /// <summary>
    /// Passes the same ID, so the clone keeps the source guid.
    /// </summary>
    public virtual object Clone() { return new VParams(this, ID); }
          
    /// <summary>
    /// Wraps prs under root. A VParams source lends its format, index, guid and ID, while any other
    /// IParams gets the root's format and a new guid. Add then copies values, subsections and
    /// references.
    /// </summary>
    public VParams(VParams root, IParams prs)  {
      m_root = root;
      if (prs is VParams) {
        VParams vp = prs as VParams;
        m_identity.m_FormatID = vp.FormatID;
        m_index = vp.Index;
        m_identity.m_guid = vp.Guid;
        m_identity.m_id = vp.ID;
      } else {
        m_identity.m_FormatID = root.FormatID;
        m_identity.m_guid = Guid.NewGuid();
      }
      Add(prs);
    }

    public string FormatID {
      get { return m_identity.m_FormatID; }
    }

    public Guid Guid {
      get { return m_identity.m_guid; }
    }

    public string ID {
      get { return m_identity.m_id; }
    }

    /// <summary>
    /// descriptive string for this parameter tree, typically corresponds to TestDescriptor.descr
    /// </summary>
    public string Description {
      get { return m_identity.m_Description; }
    }

    public IVParams Root {
      get { return m_root; }
    }

    public string Index {
      get { return m_index; }
      set { m_index = value; }
    }

    /// <summary>
    /// Lookup key of this section among its siblings: name Chan with index 2 gives Chan#2, and with
    /// no index just Chan.
    /// </summary>
    public string Key {
      get { 
        if (m_index != null)
          return m_name + cIndexDelim + m_index;
        return m_name;
      }
    }

    /// <summary>
    /// This function retrieves the section and parameter name corresponding to a path,
    /// adding the section and parameter when the section is missing
    /// </summary>
    public IVParams ParsePath(string name, out string pname) {
      // Splits at the last '/', so A/B/p gives section path A/B and parameter p, while a name
      // without '/' is a parameter of this section.
      int iEnd = name.LastIndexOf(cPathDelim);
      string path = "";
      IVParams sect;
      if (iEnd >= 0) {
        path = name.Substring(0, iEnd);
        pname = name.Substring(iEnd + 1);
        sect = GetSection(path);
      } else {
        pname = name;
        sect = this;
      }

      // A missing section is built by Add(path, prm) with a Params constructed from pname, so a
      // lookup by path can grow the tree; the section is then looked up again.
      if (sect == null) {
        Params prm = new Params(pname);
        if (!string.IsNullOrEmpty(path)) {
          HWEnv.HWEnv.WriteLine("***IVParam section added {0}", path);
          Add(path, prm);
          sect = GetSection(path);
        } else {
          Add(prm);
          sect = this;
        }
        HWEnv.HWEnv.WriteLine("***IVParam param added {0}", pname);
      }

      return sect;
    }

    public override object this[string name] {
      get {
        // Only names containing '/' go through ParsePath; a plain name reads this section's table
        // directly.
        if (name.IndexOf(cPathDelim) >= 0) {
          string pname = null;
          IVParams sect = ParsePath(name, out pname);
          if (sect == null)
            throw new ApplicationException("No subsection found: " + name);

          return sect[pname];
        }
        return m_ht[name];
      }
      // Every write goes through ParsePath, so assigning A/B/p creates sections A and B when they
      // are missing.
      set {
        string pname;
        IVParams sect = ParsePath(name, out pname);
        if (sect == null)
          throw new ApplicationException("Section not found in path: " + name);

        sect.Set(pname, value);
      }
    }

    /// <summary>
    /// Adds each subsection's recursive checksum in sorted name order, so the result does not
    /// depend on table order; a section without subsections returns ch unchanged.
    /// </summary>
    public CheckSum GetRCheckSum(CheckSum ch) {
      if (m_SectParams == null) return ch;
      ArrayList k = new ArrayList(SubSections.AllSections);
      k.Sort();
      foreach (string subn in k) {
        int subcs = SubSections[subn].CheckRSum();
        ch.Inc(subcs);
      }
      return ch;
    }

    /// <summary>
    /// Seeded from the identity, then fed each sorted name with its value text. Null and
    /// empty-string values are skipped, so an empty value leaves the checksum as if the name were
    /// absent.
    /// </summary>
    public CheckSum GetCheckSum() {
      CheckSum ch = m_identity.GetCheckSum();
      ArrayList k = new ArrayList(this.AllNames);
      k.Sort();
      foreach (string Name in k) { 
        object val = this[Name];

        if (val != null && !(val is string && (val as string) == string.Empty)) {
          ch.Inc(Name);
          ch.Inc(Params.ValuetoStr(Name, this[Name]));
        }
      }
      return ch;
    }

    public int CheckSum() { return GetCheckSum().Value; }

    public int CheckRSum() {
      CheckSum ch = GetRCheckSum(GetCheckSum());
      return ch.Value;
    }

    /// <summary>
    /// Compares the checksum stored in the identity, which ToXml sets, with one recomputed now;
    /// CheckRVersion does the same including subsections.
    /// </summary>
    public bool CheckVersion() {
      return m_identity.CheckSum == CheckSum();
    }

    public bool CheckRVersion() {
      return m_identity.CheckRSum == CheckRSum();
    }

    public bool HasSubsections {
      get {
        if (m_SectParams != null)
          return m_SectParams.Count > 0;
        return false;
      }
    }

    /// <summary>
    /// Creating the container on first read lets callers add to it without a null check; m_root is
    /// passed along.
    /// </summary>
    public ISubSections SubSections {
      get {
        if (m_SectParams == null)
          m_SectParams = new SubSections(m_root);
        return m_SectParams;
      }
    }

    public string Load(string filename) { return Load(filename, false); }

    /// <summary>
    /// Comments before the first element go to preC and every later comment to postC; other node
    /// kinds are ignored.
    /// </summary>
    static public void GetComments(XmlDocument xd, out string[] preC, out string[] postC) {
      ArrayList precL = new ArrayList();
      ArrayList postL = new ArrayList();
      bool pre = true;
      XmlNode x = xd.FirstChild;
      do {
        if (x.NodeType == XmlNodeType.Element)
          pre = false;
        else if (x.NodeType == XmlNodeType.Comment) { 
          if (pre)
            precL.Add(x.InnerText);
          else
            postL.Add(x.InnerText);
        }
        x = x.NextSibling;
      } while(x != null);

      preC = (string[]) precL.ToArray(typeof(string));
      postC = (string[]) postL.ToArray(typeof(string));
    }

    /// <summary>
    /// Returns the file text. It returns null when the file does not exist, and then nothing is
    /// loaded; an empty file also loads nothing.
    /// </summary>
    public virtual string Load(string filename, bool readUnknown) {
      //Read XML file into XML code and construct the Parameters
      XmlDocument xd = new XmlDocument();
      string docStr = null;
      byte[] byteArray = null;
      if (File.Exists(filename)) {
        TextReader qrdr = new StreamReader(filename);
        docStr = qrdr.ReadToEnd();
        qrdr.Close();
      }
      if (!string.IsNullOrEmpty(docStr)) { 
        // The text is turned back into UTF-8 bytes so files and byte arrays share one loading
        // path.
        byteArray = Encoding.UTF8.GetBytes(docStr);
        LoadFromByteArray(byteArray, readUnknown);
      }
      return docStr;
    }

    public virtual void LoadFromByteArray(byte[] byteArray, bool readUnknown) {
      MemoryStream ms = new MemoryStream(byteArray);
      StreamReader srd = new StreamReader(ms);
      XmlDocument xd = new XmlDocument();
      // With no resolver, external DTDs and entities are not fetched while parsing.
      xd.XmlResolver = null;
      xd.Load(srd);
      srd.Close();
      // Comments are captured before FromXml so that SaveToBytes can restore them.
      GetComments(xd, out m_preComments, out m_postComments);
      FromXml(xd.DocumentElement, readUnknown);
    }

    public void FromXml(XmlElement xe) { FromXml(xe, false); }

    /// <summary>
    /// Merges an element into this section. Attributes replace name, index and role only when
    /// non-empty, and children are handled by tag, so calling this again on an existing section
    /// adds to what is already there.
    /// </summary>
    public virtual void FromXml(XmlElement xe, bool readUnknown) {
      if (xe == null)
        throw new ApplicationException("malformed parameters XML");
      
      string sstr = xe.GetAttribute("NAME");
      if (sstr != null && sstr.Length > 0)
        m_name = sstr;

      sstr = xe.GetAttribute(cstrIndex);
      if (sstr != null && sstr.Length > 0)
        m_index = sstr;
      
      m_identity.FromXML(xe);
      sstr = xe.GetAttribute(CXmlRoleType);
      if (sstr != null && sstr != "") {
        try { 
          // Parsed case-insensitively; an unknown role is logged and the previous role stays.
          _role = (SectionRole) System.Enum.Parse(typeof(SectionRole), sstr, true);
        } catch (Exception) {
          LogWin.Default.Log.WriteLine("Unexpected role {0}", sstr);
        }
      }

      foreach(XmlNode xc in xe.ChildNodes) {    // iterate on parameters
        XmlElement p = xc as XmlElement;
        if (p == null || p.LocalName == cstrDescr)
          continue;
        // A DEFINE element is written out to text and read back through an XmlTextReader because
        // PDescr.RegisterFromXml takes a reader.
        if (p.LocalName.Equals(cstrDefine)) {
          StringBuilder sb = new StringBuilder(16400);
          StringWriter	sw = new StringWriter(sb);
          XmlWriter xw = new XmlTextWriter(sw);
          p.WriteTo(xw);
          xw.Close();
          sw.Close();
          StringReader sr = new StringReader(sb.ToString());
          XmlTextReader xr = new XmlTextReader(sr);
          PDescr.RegisterFromXml(xr);
          xr.Close();
          sr.Close();
        } else if (p.LocalName.Equals(strPrmTag)) {
          VParamFromXml(p, readUnknown);
        } else if (p.LocalName.Equals(cstrREF)) {
          RefSection refn = new RefSection();
          refn.FromXml(p);
          // Hashtable.Add throws when two REF elements share a name.
          m_refs.Add(refn.Name, refn);
        } else if (p.LocalName.Equals(CXmlSectName)) {
		      string subname = p.GetAttribute("NAME");
          string indexa = p.GetAttribute(cstrIndex);
          // Builds the same name#index key that Key returns, so the lookup finds an already loaded
          // section with that index.
          if (indexa != null && indexa.Length > 0)
            subname += "#" + indexa;

          // A section repeated in the XML is merged into the existing one instead of being added
          // twice.
          if (SubSections[subname] != null) {
            VParams vpms = (VParams) SubSections[subname];
            vpms.FromXml(p, readUnknown);
            continue;
          }
          VParams pms = this.NewInstance();
          pms.FromXml(p, readUnknown);
          SubSections.NAdd(pms);
		    }
      }
    }

    /// <summary>
    /// Returns null with error set on XML syntax errors or on an ApplicationException from FromXml.
    /// isRoot reports whether the document element was the top-level tag, but the result is a
    /// RootVParams in both cases.
    /// </summary>
    public static VParams FromXmlString(string str, out string error, out bool isRoot) {
      error = null;
      isRoot = true;
      XmlDocument docm = new XmlDocument();
      docm.XmlResolver = null;
      try {
        docm.LoadXml(str);
      } catch (XmlException xme) {
        error = xme.Message;
        return null;
      }

      try {
        if (docm.DocumentElement.LocalName.Equals(CXmlPrmTopName))
          isRoot = true;
        else
          isRoot = false;
        VParams rp = new RootVParams();
        rp.FromXml(docm.DocumentElement, true); 
        return rp;
      } catch (ApplicationException ae) {
        error = ae.Message;
        return null;
      }
    }

    public static bool suppressEmpty = true;
    /// <summary>
    /// Save serializes the parameter structure and saves it into the file
    /// </summary>
    /// <param name="fnm">file name for the saved parameters</param>
    public override void Save(string fnm) {
      // SaveToBytes has already cleared the changed flags at this point.
      byte[] bytes = SaveToBytes();
      if (bytes == null)
        return;

      try {
        System.IO.FileStream fs = new System.IO.FileStream(fnm, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
        fs.Write(bytes, 0, bytes.Length);
        fs.Close();
      } catch ( Exception e ) { 
        HWEnv.HWEnv.WriteLine(" *****Exception during saving PRM file {0} {1}", fnm, e);
        // A failed write marks this section changed again so that the unsaved state is not lost.
        m_changed = true;
      }
    }

    /// <summary>
    /// Document order is pre comments, then the root element, then post comments, matching how
    /// GetComments split them on load.
    /// </summary>
    public byte[] SaveToBytes() {
      XmlDocument xd = new XmlDocument();

      if (m_preComments != null) {
        for (int i = 0; i < m_preComments.Length; i++) { 
          XmlComment xc = xd.CreateComment(m_preComments[i]);
          xd.AppendChild(xc);
        }
      }
      // Flags are reset before ToXml, which recomputes the checksums and stores them in the
      // identity.
      Unchanged();
      ToXml(xd, true);
      if (m_postComments != null) {
        for (int i = 0; i < m_postComments.Length; i++) { 
          XmlComment xc = xd.CreateComment(m_postComments[i]);
          xd.AppendChild(xc);
        }
      }
      try {
        XmlWriterSettings wrsettings = new XmlWriterSettings();
        wrsettings.CloseOutput = true;
        wrsettings.Indent = true;

        MemoryStream ms = new MemoryStream();
        XmlWriter xwrd = XmlWriter.Create(ms, wrsettings);
        xd.Save(xwrd);
        xwrd.Close();
        byte[] res = ms.ToArray();
        return res;
      } catch (Exception e) {
        HWEnv.HWEnv.WriteLine(" *****Exception during converting PRM file to bytes {0}", e);
        return null;
      }
    }

    // this call means that parameter state has been saved, so seach Unchanged flag and reset it
    internal virtual void Unchanged() {
      // Clears the changed flag here and, recursively, in every subsection. The identity is
      // invalidated only when this section's own flag was set and each subsection also reported
      // Changed before its reset.
      bool chch = m_changed;
      m_changed = false;

      foreach (VParams vp in SubSections) {
        chch = vp.Changed && chch;
        vp.Unchanged();
      }

      if (chch)
        m_identity.Invalidate();
    }

    /// <summary>
    /// Drops every value whose name has no PDescr definition, here and in all subsections; this
    /// includes unknown names kept by readUnknown.
    /// </summary>
    public virtual void RemoveUndefined() {
      foreach (string name in AllNames)
        if (PDescr.ByName(name) == null) { 
          m_ht.Remove(name);
        }

      foreach (VParams vp in SubSections)
        vp.RemoveUndefined();
      return;
    }

    public virtual XmlElement ToXml(XmlDocument xd) { return ToXml(xd, false); }

    /// <summary>
    /// With root true, the element becomes the document's top tag and is appended to xd; otherwise
    /// a section element is returned for the caller to attach.
    /// </summary>
    public virtual XmlElement ToXml(XmlDocument xd, bool root) {
      XmlElement we;
      if (root) {
        we = xd.CreateElement(CXmlPrmTopName);
        xd.AppendChild(we);
      } else
        we = xd.CreateElement(CXmlSectName);

      // Both checksums are computed from the current content and stored in the identity before the
      // identity is written, so the output carries checksums of exactly what it holds.
      CheckSum ch1 = GetCheckSum();
      
      int v1 = ch1.Value;
      int v2 = GetRCheckSum(ch1).Value;
      m_identity.SetCheckSum(v1, v2);
      we.SetAttribute("NAME", m_name);
      if (m_index != null)
        we.SetAttribute(cstrIndex, m_index);
      m_identity.ToXml(we);

      // sort params alphabetically
      ArrayList keys = new ArrayList(AllNames);
      keys.Sort();
      int cnt = 0;
      foreach (string key in keys) {
        // A value is written when the role is not Optional, when suppressEmpty is off, or when the
        // value is non-null. With the default settings, an Optional section therefore drops a
        // parameter whose value is null.
        if (_role != SectionRole.Optional || !suppressEmpty || this[key] != null) {
          XmlElement xmp = xd.CreateElement(strPrmTag);
          xmp.SetAttribute("NAME", key);
          XmlText txt = xd.CreateTextNode(Params.ValuetoStr(key, this[key]));
          xmp.AppendChild(txt);
          we.AppendChild(xmp);
          cnt += 1;
        }
      }

      // References follow the parameters in Hashtable order, not sorted.
      foreach (RefSection refnm in m_refs.Values) {
        we.AppendChild(refnm.ToXml(xd));
        cnt += 1;
      }

      if (HasSubsections) {
        ArrayList sbKeys = new ArrayList(SubSections.AllSections);
        sbKeys.Sort();
          // Subsections are written in sorted key order, each as a nested section element.
          foreach (string skey in sbKeys) {
            XmlElement subV = ((VParams) m_SectParams[skey]).ToXml(xd);
            if (subV != null) {
              we.AppendChild(subV);
              cnt += 1;
            }
          }
      }
      return we;
    }
    
    public string ToXmlString() {
      return ToXmlString(true);
    }


    /// <summary>
    /// isRoot chooses between the top-level tag and a section tag.
    /// </summary>
    public string ToXmlString(bool isRoot) {
        XmlDocument xd = new XmlDocument();
        XmlElement xReg = ToXml(xd, isRoot);
        if (xReg == null)
          return "";
        return ToXmlString(xd, xReg);
      }

    /// <summary>
    /// Appends xe as the document element and writes it indented with one tab per level; a null
    /// element gives an empty string.
    /// </summary>
    static public string ToXmlString(XmlDocument doc, XmlElement xe) {
      if ( xe == null )
        return "";

      doc.AppendChild(xe);
      StringWriter	sw = new StringWriter();
      XmlTextWriter	xtw = new XmlTextWriter(sw);
      xtw.Formatting = Formatting.Indented;
      xtw.Indentation = 1;
      xtw.IndentChar = '\t';
      doc.WriteTo(xtw);
      xtw.Close();
      return sw.GetStringBuilder().ToString();
    }

    /// <summary>
    /// Copies every entry through Set. For an IVParams source it also adds the subsections and
    /// replaces references of the same name, because AddReference would throw on a duplicate key.
    /// Trace indentation is undone on both exits.
    /// </summary>
    public override void Add(IParams pParams) {
      Trace.Indent();
      string key;
      foreach (DictionaryEntry de in pParams) {
        key = (string) de.Key;
        Set(key, de.Value);
      }
      IVParams p = pParams as IVParams;
      if (p == null) {
        Trace.Unindent();
        return;
      }

      // add subsections
      if (p.HasSubsections) {
        foreach (IParams ss in p.SubSections)
          this.SubSections.Add(ss);
      }
      // add references
      foreach (IRefSection refn in p.RefSections) {
        if (m_refs.ContainsKey(refn.Name))
          m_refs.Remove(refn.Name); 
        AddReference(refn.Name, refn.Path);
      }
      Trace.Unindent();
    }

    /// <summary>
    /// Walks the longest existing prefix of path, then creates each missing piece with
    /// NewInstance(key), so a piece such as Chan#2 gets both name and index. Example: for A/B/C
    /// with only A present, B is created under A and C under B, and prm is merged into C.
    /// </summary>
    public void Add(string path, IParams prm) {
      VParams cp = this;
      string[] path_pc = path.Split(cPathDelim.ToCharArray());
      int pci = 0;
      while (pci < path_pc.Length) {
        IVParams sb = cp.SubSections[path_pc[pci]];
        if (sb == null)
          break;
        pci++;
        cp = (VParams) sb;
      }
      // When every piece already resolves below this section, prm is merged into the
      // deepest section found.
      if (pci == path_pc.Length && cp != this) {
        cp.Add(prm);
        return;
      }

      // now pci is index past longest existing match for path, add missing
      // sections
      while (pci < path_pc.Length) {
        // this section is missing
        VParams vps = NewInstance(path_pc[pci]);
        cp.SubSections.NAdd(vps);
        cp = vps;
        pci++;
      }

      // finally add the actual prm to the last one
      cp.Add(prm);
    }

    /// <summary>
    /// Fills in only the values this section lacks (null here), then adds each of prm's subsections
    /// by its name through NAdd(string, IVParams).
    /// </summary>
    public void NAdd(IVParams prm) {
      // transfer timestamped subset of params in prm to this
      foreach (string pn in prm.AllNames) {
        if (this[pn] == null)
          Set(pn, prm[pn]);
      }
      foreach (IVParams pps in prm.SubSections) 
        NAdd(pps.Name, pps);
    }

    /// <summary>
    /// transfer timestamped subsset of subsections of sect to this.subsections under section named by path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="prm"></param>
    public void NAdd(string path, IVParams prm) {
      // Creates every missing section except the last piece, which must not exist yet and names
      // prm itself. Example: A/Chan#2 with prm named Chan adds prm under A with Index set to 2; a
      // prm with any other name throws.
      VParams cp = this;
      string[] path_pc = path.Split(cPathDelim.ToCharArray());
      int pci = 0;
      while (pci < path_pc.Length) {
        IVParams sb = cp.SubSections[path_pc[pci]];
        if (sb == null)
          break;
        pci++;
        cp = (VParams) sb;
      }
      // find cp matching shortest missing part of the path
      while (pci < path_pc.Length - 1) { 
        // this section is missing
        VParams vps = NewInstance(path_pc[pci]);
        cp.SubSections.NAdd(vps);
        cp = vps;
        pci++;
      }
      if (pci != path_pc.Length - 1)
        Debugger.Break();
      // The last piece must be new; existing sections are not merged here.
      if (cp.SubSections[path_pc[pci]] != null)
        throw new Exception("Section already exists: " + path_pc[pci]);

      int idx = path_pc[pci].IndexOf(cIndexDelim[0]);
      string name = idx >= 0 ? path_pc[pci].Substring(0, idx) : path_pc[pci];
      
      if (!name.Equals(prm.Name))
        throw new Exception("Section Naming conflict"); 

      if (idx >= 0)
        prm.Index = path_pc[pci].Substring(idx + 1);
      cp.SubSections.NAdd(prm);
    }

    /// <summary>
    /// Splits key at '#', so Chan#2 gives name Chan and index 2; only the first two pieces are
    /// used.
    /// </summary>
    public VParams NewInstance(string key) {
      VParams prmk = NewInstance();
      if (key.IndexOf('#') >= 0) { 
        string[] args = key.Split('#');
        prmk.Name = args[0];
        prmk.Index = args[1];
      } else
        prmk.Name = key;

      return prmk;
    }

    /// <summary>
    /// Looks the path up without raising an error. When it is missing, the last piece is named from
    /// the text after the final '/' and added with NAdd, which also creates missing parents.
    /// </summary>
    public IVParams GetOrAddSection(string _name) {
      IVParams vpr = GetSection(_name, true);
      if (vpr != null)
        return vpr;
      
      NAdd(_name, NewInstance(_name.Substring(_name.LastIndexOf(cPathDelim) + 1)));
      return GetSection(_name, false);
    }
    
    /// <summary>
    /// Sets the root on this section, on its container and on every subsection recursively, so
    /// reference resolution uses the new root after a tree is moved.
    /// </summary>
    internal void SetRoot(VParams root) {
      m_root = root;
      if (m_SectParams != null)
        m_SectParams.SetRoot(root);
      if (HasSubsections) {
        foreach (VParams vp in m_SectParams)
          vp.SetRoot(root);
      }
    }
    
    public IVParams GetSection(string path) { return GetSection(path, true); }
    /// <summary>
    /// GetSection returns a subsection of the parameter hierarchy defined by the '/' separated path
    /// </summary>
    /// <param name="path">the location of desired subsection</param>
		public IVParams GetSection(string path, bool noerr) {
			// An empty or null path means this section. Each piece is tried first as a subsection,
			// then as a reference of the current section resolved from the root. Example: A/R/B,
			// where A holds reference R to X/Y, continues in X/Y and returns its subsection B.
			if (path == "" || path == null)
				return this;
      
			string[] keys = path.Split(cPathDelim.ToCharArray());
      IVParams sb = this;
			foreach (string key in keys) {
        IVParams subsection = null;
        if (sb.HasSubsections)
          subsection = sb.SubSections[key];
        if (subsection != null)
          sb = subsection;
        else {
          sb = ((VParams) sb).ResolveRef(key);
          if (sb == null) {
            // With noerr set, a missing piece returns null.
            if (noerr)
              return null;
          }
        }
      }
      return sb;
    }

    /// <summary>
    /// Snapshot of reference names in Hashtable order.
    /// </summary>
    public string[] RefNames { get {
        string[] names = new string[m_refs.Count];
        m_refs.Keys.CopyTo(names, 0);
        return names;
      }
    }

    /// <summary>
    /// The values are copied into a new array, so callers such as UnsameR can delete references
    /// while looping over the result.
    /// </summary>
    public IRefSection[] RefSections {
      get {
        ICollection rs = m_refs.Values;
        RefSection[] refs = new RefSection[rs.Count];
        rs.CopyTo(refs, 0);
        return refs;
      }
    }

    public IRefSection RefSection(string name) {
      return (IRefSection)m_refs[name];
    }
    
    /// <summary>
    /// creates a reference to a parameter section defined in a path
    /// </summary>
    /// <param name="name">name of the reference</param>
    /// <param name="_refpath">path to the referenced parameter section</param>
    public void AddReference(string name, string _refpath) {
      // Hashtable.Add throws if name is already a reference here.
      RefSection refsct = new RefSection(name, _refpath);
      m_refs.Add(name, refsct);
    }

    /// <summary>
    /// ResolveRef finds the section referenced <param>name</param>, could return null.
    /// </summary>
    /// <param name="name">reference name</param>
    public IVParams ResolveRef(string name) {
      // Null when no reference has this name or the section has no root.
      RefSection r = (RefSection) m_refs[name];
      if (r == null)
        return null;
      if (m_root == null)
        return null;
      return m_root.ResolveRef(r);
    }

    public void DeleteReference(string name) {
      m_refs.Remove(name);
    }

    public SectionRole Role { get { return _role; } set {_role = value; } }

		// parameter
    protected void VParamFromXml(XmlElement xe, bool readUnknown) {
      // Reads one parameter element, and a name already present throws. An unknown name throws in
      // a Required section; otherwise it is registered and stored as trimmed text when readUnknown
      // is set, and dropped when it is not.
      string name = xe.GetAttribute("NAME");
      
      if (Has(name))
        throw new ApplicationException("Repeated parameter: " + name);

      PDescr pd = PDescr.ByName(name);
      if (pd == null) {
        if (_role == SectionRole.Required)
          throw new ApplicationException("Cannot skip required parameter");
        if (readUnknown) {
          string sval;
          PDescr.RegisterUnknown(name);
          sval = xe.InnerText;
          if (sval != null)
            sval = sval.Trim();
          base.Add(name, sval);
        }
        return;
      }
      string valuestr = xe.InnerText.Trim();
      object val = null;
      // An empty value takes the definition's default when there is one and stays null otherwise.
      if (valuestr.Length == 0) {
        if (pd.HasDefault)
          val = pd.Default;
      } else {
        try {
          val = pd.ValueFromString(valuestr);
        } catch ( Exception e ) { 
          // Parse and range failures are logged and leave the value null, so loading continues.
          LogWin.Default.Log.WriteLine("(!!!)Bad parameter {0} value string: {1} \n{2}", name, valuestr, e.Message);
          val = null;
        }
      }
      if (!pd.ValueCheck(val)) {
        LogWin.Default.Log.WriteLine("(!!!)Bad parameter {0} value: {1}", name, val);
        val = null;
      }
      base.Add(name,  val);
    }

    /// <summary>
    /// Two objects count as equal when Equals says so, or when both are arrays of the same length
    /// whose elements are pairwise Equals; for example, two separate int arrays {1, 2} compare
    /// equal.
    /// </summary>
    public static bool EqualP(object x, object y) {
      if (x.Equals(y))
        return true;
      
      if (x is Array) {
        if (!(y is Array))
          return false;
        Array xa = (Array) x;
        Array ya = (Array) y;
        if (xa.Length != ya.Length)
          return false;
        IEnumerator xe = xa.GetEnumerator();
        IEnumerator ye = ya.GetEnumerator();
        while (xe.MoveNext()) {
          ye.MoveNext();
          if (!xe.Current.Equals(ye.Current))
            return false;
        }
        return true;
      }
      return false;
    }

    
    /// <summary>
    /// Unsame removes parameters which are same as in prm parameter
    /// </summary>
    /// <param name="prm">set of reference values</param>
    /// <param name="new_prm">target parameter set</param>
    /// <returns> count of different parameters in new_prm</returns>
    static public int Unsame(IParams prm, IParams new_prm) {
      // Removes from new_prm each value equal to prm's (same reference, both null, or EqualP) and
      // returns how many remain.
      int cnt = 0;
      foreach (string key in new_prm.AllNames) {
        if (new_prm[key] == prm[key] || (new_prm[key] != null && EqualP(new_prm[key], prm[key])))
          new_prm.Remove(key);
        else
          cnt++;
      }
      return cnt;
    }

    /// <summary>
    /// UnsameR removes all parameters which match those in prm parameter
    /// </summary>
    /// <param name="prm">set of reference values</param>
    /// <param name="new_prm">target parameter set</param>
    /// <returns>count of different parameters in new_prm</returns>
    static public int UnsameR(IVParams prm, IVParams new_prm) {
      // References with the same name and path in prm are deleted; any other reference counts as
      // one difference.
      int cnt = Unsame(prm, new_prm);
      // remove references for which corresponding reference in prm is same
      foreach (IRefSection rs in new_prm.RefSections) {
        IRefSection srf = prm.RefSection(rs.Name);
        if (srf != null && srf.Path == rs.Path)
          new_prm.DeleteReference(rs.Name);
        else
          cnt++;
      }

      if (!new_prm.HasSubsections)
        return cnt;

      // When prm has no subsections, each subsection of new_prm counts once.
      if (!prm.HasSubsections)
        return cnt + new_prm.SubSections.Count;

      foreach (string subName in new_prm.SubSections.AllSections) {
        IVParams prm_subsect = prm.SubSections[subName];
        // A subsection missing in prm counts once and is kept whole.
        if (prm_subsect == null) {
          cnt++;
          continue;
        }
        IVParams new_subsect = new_prm.SubSections[subName];
        int d = UnsameR(prm_subsect, new_subsect);
        // A subsection with no differences left is removed from new_prm.
        if (d == 0)
          new_prm.SubSections.Remove(subName);
        else
          cnt += UnsameR(prm_subsect, new_subsect);
      }
      return cnt;
    }

    /// <summary>
    /// A path such as A/Chan looks in section A for sections named Chan, and ParsePath may create A
    /// when it is missing. Null means that section has no subsections.
    /// </summary>
    public EnumByIndex[] GetAllIndexes(string path) {
      string sectname = path;
      IVParams sect = this;
      if (path.IndexOf(cPathDelim) >= 0) { 
        sect = ParsePath(path, out sectname);
        if (sect == null)
          throw new ApplicationException("No subsection found: " + path);
      }

      if (!sect.HasSubsections)
        return null;

      return sect.SubSections.GetAllIndexes(sectname);
    }

    /// <summary>
    /// Returns a section referenced by _ref.Path
    /// </summary>
    public IVParams ResolveRef(RefSection _ref) {
      // Reference paths are relative to the root, not to the section holding the reference.
      if (_ref.Path == null)
        return null;
      return m_root.GetSection(_ref.Path);
    }

    /// <summary>
    /// Adds each reference path reachable from prm to ht, following referenced sections and all
    /// subsections. A path already in ht is not followed again, which stops reference cycles.
    /// </summary>
    public void CollectReferences(VParams prm, Hashtable ht) {
      foreach (RefSection rf in prm.RefSections) {
        if (rf.Path != null && !ht.ContainsKey(rf.Path)) {
          ht[rf.Path] = true;
          IVParams vprr = ResolveRef(rf);
          if (vprr != null)
            CollectReferences((VParams) vprr, ht);
        }
      }
      if (!prm.HasSubsections)
        return;

      foreach (IVParams ss in prm.SubSections)
        CollectReferences((VParams) ss, ht);
      return;
    }

    /// <summary>
    /// Sorted, distinct reference paths reachable from prm.
    /// </summary>
    public string[] ReferencedFrom(VParams prm) {
      Hashtable ht = new Hashtable();
      CollectReferences(prm, ht);
      ArrayList retAr = new ArrayList(ht.Keys);
      retAr.Sort();
      string[] retVal = new string[retAr.Count];
      retAr.CopyTo(retVal, 0);
      return retVal;
    }

    /// <summary>
    /// Reference search; returns an array of NameInfo structures, which contain reference name
    /// in 1st field under pr node in the 2nd field
    /// </summary>
    public NameInfo[] RefersTo(VParams prs) {
      // Finds references anywhere under the root whose path begins with the path of prs, so
      // references to sections below prs match too. Each hit records the holding section's path
      // and the reference name.
      ArrayList crefs = new ArrayList();
      string t_prefix = PathTo(prs);
      CollectRefs(t_prefix, string.Empty, m_root, crefs);
      return  (NameInfo[]) crefs.ToArray(typeof(NameInfo));
    }

    /// <summary>
    /// PathTo returns recursively scanned section name path leading to tgt
    /// </summary>
    public static string PathTo(IVParams tgt) { return FindIt(tgt.Root, tgt); }
    /// <summary>
    /// PathTo helper function, returns path from pred to tgt
    /// </summary>
    public static string FindIt(IVParams pred, IVParams tgt) {
      // Depth-first search by Key. For example, a root holding A, which holds Chan#2, gives
      // A/Chan#2; the root itself gives an empty string, and null means tgt is not below pred.
      if (pred == tgt) 
        return string.Empty;
      if (pred.SubSections[tgt.Key] == tgt)
        return tgt.Key;
      foreach (IVParams sct in pred.SubSections) { 
        string pt = FindIt(sct, tgt);
        if (pt != null)
          return sct.Key + cPathDelim + pt;
      }
      return null;
    }

    public static void CollectRefs(string targetPrefix, string prefix, VParams _find_in, ArrayList crefs) {
      foreach (IRefSection rf in _find_in.RefSections) { 
        if (rf.Path != null && rf.Path.StartsWith(targetPrefix))
          crefs.Add(new NameInfo(prefix, rf.Name));
      }
      if (_find_in.HasSubsections) {
        foreach (VParams pp in _find_in.SubSections) {
          // Root-level references get an empty prefix; deeper ones get Key paths joined by '/'.
          string lpx = prefix.Length > 0 ? prefix + cPathDelim + pp.Key : pp.Key;
          CollectRefs(targetPrefix, lpx, pp, crefs);
        }
      }
    }

    /// <summary>
    /// Returns an empty array when there are no subsections. Without rec it returns the direct
    /// names in container order; with rec it returns every path sorted, for example A and A/B when
    /// A holds B.
    /// </summary>
    public string[] GetPathList(bool rec) {
      if (!HasSubsections)
        return new string[0];

      ArrayList retL = new ArrayList();
      if (!rec)
        return SubSections.AllSections;

      foreach (string sectnm in SubSections.AllSections) {
        retL.Add(sectnm);
        string[] subsections = this.SubSections[sectnm].GetPathList(true);
        foreach (string sbsect in subsections)
          retL.Add(sectnm + cPathDelim + sbsect);
      }
      retL.Sort();
      return (string[]) retL.ToArray(typeof(string));
    }
    
    /// <summary>
    /// Reports a name only when this section has a non-null value that differs from prm's; each
    /// mismatch adds the pair path1&gt;name and path2&gt;name.
    /// </summary>
    public bool MatchParams(IParams prm, ArrayList mismatch, string path1, string path2) {
      bool match = true;
      foreach (string pname in prm.AllNames) {
        if (this[pname] != null && !EqualP(this[pname], prm[pname])) {
          mismatch.Add(new string[] {path1 + ">" + pname , path2 + ">" + pname});
          match = false;
        }
      }
      return match;
    }

    /// <summary>
    /// Only references present on both sides with different paths are reported, written as
    /// path/name&amp;.
    /// </summary>
    public bool MatchRefs(IVParams prm, ArrayList mismatch, string path1, string path2) {
      bool match = true; 
      foreach (IRefSection rs in prm.RefSections) {
        IRefSection srf = RefSection(rs.Name);
        if (srf != null && !srf.Path.Equals(rs.Path)) {
          mismatch.Add(new string[] {path1 + "/" + srf.Name + "&", path2 + "/" + srf.Name + "&"});
          match = false;
        }
      }
      return match;
    }

    /// <summary>
    /// Joins with '/', returning p2 alone when p1 is empty or null.
    /// </summary>
    static  string pathConcat(string p1, string p2) {
      if (p1 == "" || p1 == null)
        return p2;
      return p1 + "/" + p2;
    }
    /// <summary>
    /// Uses &amp;= so every mismatch is collected, and descends only into subsections found in both
    /// trees.
    /// </summary>
    public bool MatchRParams(IVParams prm, ArrayList mismatch, string path1, string path2) {
      bool match = MatchParams(prm, mismatch, path1, path2);
      match &= MatchRefs(prm, mismatch, path1, path2);
      
      if (!HasSubsections || !prm.HasSubsections)
        return match;
      
      foreach (string subName in SubSections.AllSections) {
        string subPath1 = pathConcat(path1, subName);
        string subPath2 = pathConcat(path2, subName);
        IVParams rprm_subsect = prm.SubSections[subName];
        if (rprm_subsect != null)
          match &= SubSections[subName].MatchRParams(rprm_subsect, mismatch, subPath1, subPath2);
      }
      return match;
    }

    /// <summary>
    /// This section acts as a template: a Required reference or subsection missing from inst adds
    /// its path to al. Because &amp;&amp; short-circuits, once match is false, later subsections
    /// that are present are not checked further.
    /// </summary>
    public bool MatchInstance(VParams inst, ArrayList al, string path) {
      bool match = true;
      // check references
      foreach (RefSection rs in RefSections) {
        if (rs.Role == SectionRole.Required && inst.RefSection(rs.Name) == null) { 
          al.Add(pathConcat(path, rs.Name));
          match = false;
        }
      }
      
      if (!HasSubsections)
        return match;

      foreach (VParams subsecttmpl in m_SectParams) {
        VParams subsect = (VParams) inst.SubSections[subsecttmpl.Key];
        if (subsect == null) {
          if (subsecttmpl.Role == SectionRole.Required) {
            al.Add(pathConcat(path, subsecttmpl.Key));
            match = false;
          }
        } else
          match = match && subsecttmpl.MatchInstance(subsect, al, pathConcat(path, subsecttmpl.Key));
      }
      return match;
    }


    /// <summary>
    /// hid comes from the HID attribute and comment from the element text.
    /// </summary>
    static public HistoryLine HistoryLineFromXml(XmlElement liElt) {
      HistoryLine hline = new HistoryLine();
      hline.hid = liElt.GetAttribute("HID");
      hline.comment = liElt.InnerText;
      return hline;
    }

    /// <summary>
    /// Scans the children of xe: a REF element's path is resolved to a section and a history line
    /// element is read. A later element of either kind replaces an earlier one.
    /// </summary>
    public void LastUpdateFromXml(XmlElement xe, out HistoryLine lastUpdateLine, out VParams lastUpdateSection) {
      lastUpdateLine = null;
      lastUpdateSection = null;
      foreach(XmlNode xc in xe.ChildNodes) {    // iterate on parameters
        if (xc.LocalName.Equals(VParams.cstrREF)) {
          RefSection refn = new RefSection();
          refn.FromXml((XmlElement) xc);
		      lastUpdateSection = (VParams) GetSection(refn.Path);
			  }
        if (xc.LocalName.Equals(strHistoryLine))
          lastUpdateLine = HistoryLineFromXml((XmlElement) xc);
      }
    }

  }
}

using System;
using System.Text;
using System.Collections;
using System.Diagnostics;
using melvania.lib.HWEnv;
using System.Xml;
using System.IO;
using melvania.lib.Gen;
namespace melvania.lib.RSParm
{
  /// <summary>
  /// Hierarchical Named Parameter set
  /// </summary>
  public class VParams: Params, IVParams
  {
   public enum SectionRole {Fixed,Optional,Required,Implied,Default};
   public const string CXmlRoleType = "role";

   // identity parameters
    protected PrmIdentity m_identity; // all form id to computed CheckSums (time is in distributed stuff)

   public const string cstrIdentity = "IDENTITY";
   public const string cstrDefine = "DEFINE";
   public const string cstrREF = "REF";
   public const string cstrTO = "TO";
   public const string cPathDelim = "/";
   public const string cstrDescr = "USEDESCR";
   public const string cIndexDelim = "#";
   public const string cstrIndex = "INDEX";
   public const string cstrParamFileId= "ParameterFileIdentification";

    /* INDEX IDENTIFICATION
     * 
     *    every section may have unique index associated with it, zero indicates root, inh VParams has 0 for m_index;
     *    in file there is an attribute INDEX that specifies this, name (attribute NAME) is referenced by other sections, INDEX is nothing but 
     *    additional identification that help us to know which section to update in the repository during 'commit'. This index is used to find the 
     *    previous instance of the section with that index, because instances may be renamed - the index stays the same and helps to track the
     *    identity of a section. For simplicity Index is a string, string comparison is used to update the section, otherwise index is used to find the
     *    instance to replace.
     *    
     *    To maintain that identity during rename we need to track the last name we used, so if there is attribute INDEX the section
     *    is written with Lastname attribute when name was differnt during the last 'commit'.
     *    
     *    those who do not read/write nested sections with VParams that are nested needinot to know anything about Index but because
     *    Index is cumulative concacenation of parent's Name and the Index it cannot be just a string and thus assocoaited with the 
     *    section by repository (PVersionSet).
     */

    internal SubSections m_SectParams;

    protected VParams m_root; // reference to top fo the hierarchy


    protected string m_index; // other index, zero indicates not indexed in the file

    protected Hashtable m_refs = new Hashtable();

    protected SectionRole _role = SectionRole.Optional;

    public static bool suppressEmpty = true;

    /// <summary>
    /// Default: creates tree root
    /// </summary>
    public VParams()
    {
    }

    /// <summary>
    /// instance is being created as a part of the tree/
    /// Hmm; that's what m_root must be for!!!
    /// </summary>
    /// <param name="root"></param>
    public VParams(VParams root)
    {
     m_root= root;
    }
    /// <summary>
    /// will 
    /// </summary>
    /// <param name="root"></param>
    public virtual VParams NewInstance()
    {
     return new VParams( m_root);
    }

    /// <summary>
    /// creates a section (iddentity to be filled on save)
    /// </summary>
    /// <param name="name"></param>
    /// <param name="guid"></param>
     public VParams(string name, Guid guid, string _id){
     m_name= name;
     m_identity.m_FormatID= VersionSupport.Version;
     m_identity.m_guid = guid;
     m_identity.m_id= _id;
    }

    /// <summary>
    /// creates a new identity of the Root object of instance creation;
    /// Default is used by Repositpry.newName to produce instances
    /// </summary>
    /// <param name="pars"></param>
    /// <param name="_id"></param>
    public VParams( VParams pars, string _id)
   {
    //guid preserved while 
    m_identity.m_FormatID= pars.m_identity.m_FormatID;
    m_identity.m_id= _id;
    // The guid is kept only when the copy has the same id as its source. Any other id, including
    // null, gets a new guid.
    if( _id != null && _id.Equals(pars.m_identity.m_id))
     m_identity.m_guid= pars.m_identity.m_guid;
    else
     m_identity.m_guid= Guid.NewGuid();


    // The hashtables and subsections are copied, so changes to the copy's own collections do not
    // touch pars. The values stored in them are shared.
    m_ht= new Hashtable( pars.m_ht);
    m_name= pars.Name; // we have to keep track of the name to save history of changes to the file
    m_index = pars.Index;
    if( pars.HasSubsections)
     m_SectParams=(SubSections) pars.m_SectParams.Clone();
    m_refs= new Hashtable(pars.m_refs); // just copy
    m_root= pars.m_root;
   }

    /// <summary>
    /// Probably must be Protected:::
    /// </summary>
    /// <returns></returns>
    public virtual Object Clone()
    {
     return new VParams(this, ID);
    }
    /// <summary>
    /// Constructor called by FromXml
    /// </summary>
    /// <param name="pars"></param>
    /// <param name="_id"></param>
    public VParams( VParams root, IParams prs)
    {
     // m_root must be set before Add, because Add may create subsections through NewInstance and
     // they take this root.
     m_root= root;
     if( prs is VParams)
     {
         VParams pars = prs as VParams;
      // copy guid, and id
      m_identity.m_FormatID= pars.FormatID;
      m_index= pars.Index;
      m_identity.m_guid = pars.Guid;
      m_identity.m_id= pars.ID;
     }else
     {
      // A plain IParams has no identity, so the format is taken from the root. A non-VParams prs
      // therefore needs a non-null root.
      m_identity.m_FormatID= root.FormatID;
      m_identity.m_guid= Guid.NewGuid();
     }
     Add( prs); // adds everything. If identity is empty we will need to compute checksums
    }
    /// <summary>
    /// 
    /// </summary>
    public string FormatID{get{ return m_identity.m_FormatID;}}

    /// <summary>
    /// Guid of the last stable version
    /// </summary>
    public Guid Guid{get{return m_identity.m_guid;}}
    /// <summary>
    /// identity of the last stable versions
    /// </summary>
    public string ID{ get{ return m_identity.m_id;}}

    /// <summary>
    /// 
    /// </summary>
    public string Description { get { return m_identity.m_Description; } }

    public IVParams Root{get{ return m_root;}}
    /// <summary>
    /// This property is serialized with REF when REF is created, Index attribute with name of the reference
    /// </summary>
    public string Index{get{return m_index;} set{m_index= value;}}

    /// <summary>
    /// Key is a string that identifies this IParams from its parents; Name by defualt, Verions
    /// appends index: Name#Index if specifyied
    /// </summary>
    public string Key{ get{ if( m_index!= null) return m_name+cIndexDelim+m_index; return m_name;}}

    /// <summary>
    /// returns a section no matter how indexes and references are involved
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public IVParams ParsePath(string name, out string pname)
    {
     // Extract from the path:::
     int li= name.LastIndexOf(cPathDelim);
     // pre stays empty when the name has no '/', so a missing section is then created on this node
     // itself, not under a path.
     string pre = "", post;
     IVParams prms;
     if( li>=0)
     {
      pre= name.Substring(0,li);
      post= name.Substring(li+1);
      prms= GetSection(pre);
     }else
     {
      post= name;
      prms= this;
     }

     // prms can be null only when the section path was not found. The section and a Params named
     // after the parameter are then created, so a set through a path never fails because of a
     // missing section.
     if( prms==null) 
     {
      Params cur = new Params(post);
      if( !string.IsNullOrEmpty(pre)) 
      { 
       // we will create the section given path before param
       HWEnv.HWEnv.WriteLine("***IVParam section added {0}",pre);
       Add(pre, cur);
       prms= GetSection(pre);
      }else 
      {
       Add(cur);
       prms= this;
      }
      HWEnv.HWEnv.WriteLine("***IVParam param added {0}",post);
     }
     pname = post;
     return prms;
    }

    /* in a nested structure parameter access always goes from the very top*/
    /// <summary>
    /// Note, that redefinable parameters shpuld not be accessed through this indexer
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public override object this[string name]
    {
     get{ 
      // A plain name with no '/' is looked up only in this section's own table. It never goes
      // through sections or references.
      if( name.IndexOf(cPathDelim)>=0)
      {
       string pname;
       IVParams prms = ParsePath(name, out pname);
       if( prms==null)
        throw new ApplicationException("No subsection found: "+name); 
       return prms[pname];
      }
      return m_ht[name];
     }
     set{ 
      string pname;
      // Unlike get, this runs ParsePath even for plain names, so prms is this node in that case.
      IVParams prms = ParsePath(name, out pname);
            if (prms == null)
                throw new ApplicationException("Section not found in path: " + name);
      prms.Set(pname, value);
     }
    }

    /// <summary>
    /// Used only for partial save; updates hash code that partially travels with the object
    /// </summary>
    /// <param name="ch"></param>
    /// <returns></returns>
    public CheckSum GetRCheckSum(CheckSum ch)
    {
     // Exclude fixed sections 
     if( m_SectParams == null) return ch;
     // sort names to have constant order
     ArrayList all = new ArrayList(SubSections.AllSections);
     // The section names are sorted for the same reason: the order of the sum must not depend on
     // the hashtable.
     all.Sort();
     foreach(string prmn in all)
     {
      int rcs = SubSections[ prmn].CheckRSum();
      ch.Inc( rcs);
     }
     return ch;
    }
    /// <summary>
    /// Luciene Index format hash 
    /// </summary>
    /// <param name="val"></param>
    /// <returns></returns>
    public CheckSum GetCheckSum()
    {
     CheckSum ch = m_identity.GetCheckSum();
     // Exclude sections from checksum
     ArrayList all =new ArrayList(AllNames);
     all.Sort();
     foreach(string name in all)
     {
      Object val=this[name];
      // Non-null only to be per Metadata; metadata must define the seq tag, Even if the value
      // is empty
      if( val!= null && val as string != string.Empty)
      {
       ch.Inc(name);
       ch.Inc( ValuetoStr(name, this[name]));
      }
     }
     return ch;
    }

    public int CheckSum(){ return GetCheckSum().Value;}

    public int CheckRSum()
    {
     // The recursive sum starts from this node's own checksum and then adds each subsection's full
     // recursive sum in name order.
     CheckSum ch = GetRCheckSum(GetCheckSum());
     return ch.Value;
    }
    /// <summary>
    /// Compare value with the freshly computed one; a message should arrive when beter need to be done
    /// in callback/thread mode; no program execution in call interface
    /// </summary>
    /// <returns></returns>
    public bool CheckVersion()
    {
     return m_identity.CheckSum == CheckSum();
    }
    /// <summary>
    /// Compare value with the freshly computed one; a message should arrive when beter need to be done
    /// in callback/thread mode;  no program execution in call interface
    /// </summary>
    /// <returns></returns>
    public bool CheckRVersion()
    {
     return m_identity.CheckRSum == CheckRSum();
    }


    public bool HasSubsections{ get{ return m_SectParams!=null && m_SectParams.Count>0;}}
    /// <summary>
    /// 
    /// </summary>
    public ISubSections SubSections
    {
     get{
      // The collection is created lazily, so reading SubSections always gives a non-null
      // collection. HasSubsections avoids that allocation.
      if( m_SectParams==null) m_SectParams= new SubSections(m_root);
      return m_SectParams;
     }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="filename"></param>
    /// <returns>full text of the config file as loaded</returns>
    public string Load(string filename)
    { return Load(filename, false);}

    public static void GetComments(XmlDocument xd, out string[] preC, out string[] postC)
    {
        ArrayList preL = new ArrayList(), postL = new ArrayList();
        bool first = true;
        // FirstChild is assumed to be non-null, which holds for a document that loaded. Comments
        // before the first element go to preC and all later ones go to postC, so SaveToBytes can
        // put them back on either side of the root.
        XmlNode curNode = xd.FirstChild;
        do
        {
            if (curNode.NodeType == XmlNodeType.Element)
            {
                first = false;
            }
            else if (curNode.NodeType == XmlNodeType.Comment)
            {
                if (first) 
                    preL.Add(curNode.InnerText); 
                else 
                    postL.Add(curNode.InnerText);
            }
            curNode = curNode.NextSibling;
        } while (curNode != null);
        preC = (string[])preL.ToArray(typeof(string));
        postC = (string[])postL.ToArray(typeof(string));
    }
    /// <summary>
    /// load parameters from config XML file
    /// </summary>
    /// <param name="filename"></param>
    /// <returns>full text of the config file as loaded</returns>
    public virtual string Load(string filename, bool readUnknown)
    {
    XmlDocument doc = new XmlDocument();

    string fulltext = null;
    byte[] ut8 = null;
    if (File.Exists(filename))
    {
        TextReader rd = new StreamReader(filename);
        fulltext = rd.ReadToEnd();
        rd.Close();
    }
    // A missing file or an empty file leaves the parameters untouched and returns null or ""
    // without parsing.
    if( !string.IsNullOrEmpty(fulltext))
    {
     ut8= Encoding.UTF8.GetBytes(fulltext);
     LoadFromByteArray(ut8, readUnknown);
    }
    return fulltext;
    }

    public virtual void LoadFromByteArray(byte[] byteArray, bool readUnknown)
    {
    MemoryStream ms = new MemoryStream(byteArray);
    StreamReader rd = new StreamReader(ms);
    XmlDocument xd = new XmlDocument();
    // With no resolver, external DTDs and entities are not fetched while the file is loaded.
    xd.XmlResolver = null;
    xd.Load(rd);
    rd.Close();

    GetComments(xd, out this.m_preComments, out this.m_postComments);
    FromXml(xd.DocumentElement, readUnknown);
    }

    /// <summary>
    /// create params subtree according to the xml element as specified in the
    /// configuration file
    /// </summary>
    /// <param name="xe"></param>
    public void FromXml(System.Xml.XmlElement xe)
    {
     FromXml(xe, false);
    }

    /// <summary>
    /// This was first saved from langauge object and we are not thinking that is
    /// may be switched between languages.
    ///         BaseType(string), BaseVatType(string), ValType(?)
    /// repository is to be offshot------------------------------------------------------
    /// </summary>
    /// <param name="xe"></param>
    public virtual void FromXml(System.Xml.XmlElement xe, bool readUnknown)
    {
        if (xe == null) throw new System.ApplicationException("malformed parameters XML");

        string snm = xe.GetAttribute("NAME");
        if( snm!= null && snm.Length>0)
         m_name= snm;

        string idx = xe.GetAttribute(cstrIndex);
        if( idx!= null && idx.Length>0)
         m_index= idx;
        
        m_identity.FromXML(xe);

        snm = xe.GetAttribute(CXmlRoleType);
        if (snm != null && snm != "")
        {
            // The role name is matched without regard to case. An unknown role is logged and the
            // previous role is kept.
            try { this._role = (SectionRole)Enum.Parse(typeof(SectionRole), snm, true); }
            catch (Exception)
            {
                melvania.lib.Gen.LogWin.Default.Log.WriteLine("Unexpected role {0}", snm);
            }

        }

        foreach (XmlNode cld in xe.ChildNodes)
        {
            XmlElement cxe = cld as XmlElement;
            if (cxe == null)
                continue;
            if (cxe.LocalName == cstrDescr) // discard
                continue;

            // A DEFINE element is written out as text and read back so that PDescr can register it
            // from its own reader. The element adds no parameter to this section.
            if (cxe.LocalName.Equals(cstrDefine))
            {
                // collect in defines internally defString,
                // repeated declaration are ok as long as they are identical
                // to previous (untersting for now)
                StringBuilder sb = new StringBuilder(16400);
                StringWriter wrt = new StringWriter(sb);
                XmlWriter xw = new XmlTextWriter(wrt);
                cxe.WriteTo(xw);
                xw.Close();
                wrt.Close();

                StringReader srt = new StringReader(sb.ToString());
                XmlTextReader xrt = new XmlTextReader(srt);
                PDescr.RegisterFromXml(xrt);
                xrt.Close();
                srt.Close();
                continue;
            }

            if (cxe.LocalName.Equals(strPrmTag))
            {
                VParamFromXml(cxe, readUnknown);
                continue;
            }

            if (cxe.LocalName.Equals(cstrREF))
            {
                // create ref section
                RefSection refs = new RefSection();
                refs.FromXml(cxe);
                // A REF whose name is already present replaces the earlier one.
                m_refs[refs.Name] = refs;
                continue;
            }
            if (cxe.LocalName.Equals(CXmlSectName))
            {
                string nnm = cxe.GetAttribute("NAME");
                string idxi = cxe.GetAttribute(cstrIndex);
                // Indexed sections are keyed as "NAME#INDEX", the same form as Key, so loading
                // into an existing tree merges by index.
                if (idxi != null && idxi.Length > 0)
                    nnm += cIndexDelim + idxi;
                // A section already present is refilled in place rather than replaced, so
                // parameters that are not in the XML keep their values.
                if (this.SubSections[nnm] != null)
                {
                    VParams vpm = (VParams)this.SubSections[nnm];
                    vpm.FromXml(cxe, readUnknown);
                    continue;
                }
                VParams vpn = NewInstance();
                vpn.FromXml(cxe, readUnknown);
                this.SubSections.NAdd(vpn);
            }

        }
    }

        /// <summary>
        /// Checks whether str contains valid XML representation of "param" type
        /// "The string with the XML (XMLized PRM) to take apart and initialize HWSHConfig with it. "
        /// </summary>
        /// <param name="str"></param>
        /// <returns>Could be null; could throw ApplicationExceptions</returns>
        public static VParams FromXmlString(string str, out string error, out bool isRoot)
        {
            error = null;
            isRoot = true;
            XmlDocument dc = new XmlDocument();
            dc.XmlResolver = null;
            try
            {
                dc.LoadXml(str);
            }
            catch (XmlException e)
            {
                error = e.Message;
                return null;
            }

            try
            {
                // isRoot only records the element name. The result is always a RootVParams filled
                // with readUnknown=true.
                if (dc.DocumentElement.LocalName.Equals(VParams.CXmlPrmTopName))
                    isRoot = true;
                else 
                    isRoot = false;
                // We always return root, to create deftree compaitble with these commands
                // use parse param to not create a top
                VParams prms = new RootVParams();
                prms.FromXml(dc.DocumentElement, true); // save call
                return prms;
            }
            catch (ApplicationException e)
            {
                error = e.Message;
            }
            return null;
        }


        public override void Save(string fnm)
        {
            byte[] prmdoc = SaveToBytes();
            if (prmdoc == null)
                return;
            try {
                // FileMode.Create truncates any existing file. When SaveToBytes fails, nothing is
                // written and the old file stays as it was.
                FileStream fs = new FileStream(fnm, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                fs.Write(prmdoc, 0, prmdoc.Length);
                fs.Close();
            }catch( System.Exception e)
            {
                HWEnv.HWEnv.WriteLine(" *****Exception during saving PRM file {0} {1}", fnm, e);
            }
        }

        string[] m_preComments;
        string[] m_postComments;

    public byte[] SaveToBytes()
    {
     XmlDocument xd = new XmlDocument();

            if (this.m_preComments != null)
            {
                for (int i = 0; i < m_preComments.Length; i++)
                {
                    XmlComment cmt = xd.CreateComment(m_preComments[i]);
                    xd.AppendChild(cmt);
                }
            }
            // The change flags are cleared before ToXml. ToXml then recomputes and stores the
            // checksums in the identity.
            this.Unchanged();
     ToXml(xd, true);
            if (this.m_postComments != null)
            {
                for (int i = 0; i < m_postComments.Length; i++)
                {
                    XmlComment cmt = xd.CreateComment(m_postComments[i]);
                    xd.AppendChild(cmt);
                }
            }
     try {
      XmlWriterSettings sets = new XmlWriterSettings(); sets.CloseOutput= true; sets.Indent= true;
      XmlWriterSettings ws= sets;
      MemoryStream ms = new MemoryStream();
      XmlWriter xw = XmlWriter.Create(ms, ws);
      xd.Save(xw);
      xw.Close();
      byte[] prmdoc = ms.ToArray();
      return prmdoc;
     }catch( System.Exception e)
     {
      HWEnv.HWEnv.WriteLine(" *****Exception during converting PRM file to bytes {0}", e);
      return null;
     }
    }
   /// <summary>
   /// Parameter change is recorded in Identity, context change is recorded in VParams instance (made Dirty) 
   /// </summary>
    internal virtual void Unchanged()
    {
     // isUnch stays true only if this node and every subsection were marked changed. Only then is
     // the identity invalidated.
     bool isUnch= m_changed;
     m_changed= false;
     foreach( VParams pr in this.SubSections)
     {
       isUnch= pr.Changed && isUnch;
       pr.Unchanged();
     }
     // need to invalidate the identity, but unchnged may just mean that it was validated
     // in prepare to invalidate
     if( isUnch) m_identity.Invalidate();
    }

    /// <summary>
    /// Recursive method to make sure that all of the params that are in the loaded file are defined
    /// (but they could be untranslated without a definition)
    /// method removes undefined params, not loaded. It knows nothing about repository.
    /// </summary>
    public virtual void RemoveUndefined()
    {
     ICollection all = AllNames;
     foreach(string nm in all)
     {
      PDescr pd= PDescr.ByName(nm);
      if( pd== null)
       m_ht.Remove(nm);
     }
     foreach(VParams ss in SubSections)
      ss.RemoveUndefined();
    }

    /*
     * <PRM TAG="BoardNum" NAME="BoardNum">-1</PRM>
     */

    /// <summary>
    /// generate an xml elememt that can be saved to create a config file.
    /// </summary>
    /// <param name="xd"></param>
    /// <returns></returns>
    public virtual System.Xml.XmlElement ToXml(System.Xml.XmlDocument xd)
    {
     return ToXml(xd, false);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="root"></param>
    /// <returns></returns>
    public virtual System.Xml.XmlElement ToXml(System.Xml.XmlDocument xd, bool root)
    {
     System.Xml.XmlElement prms;
     if( root)
     {
      prms= xd.CreateElement(CXmlPrmTopName);
      xd.AppendChild(prms);
     }else
      prms= xd.CreateElement(CXmlSectName);

     CheckSum chS = GetCheckSum();
     int ichS = chS.Value;
     // GetRCheckSum adds to chS itself, so the local value must be read before it.
     int ichSr = GetRCheckSum(chS).Value;
     m_identity.SetCheckSum(ichS, ichSr);

     prms.SetAttribute("NAME", m_name);
     if( m_index!= null) prms.SetAttribute(cstrIndex, m_index);
        m_identity.ToXml(prms);

     ArrayList all = new ArrayList(AllNames);
     all.Sort();

     int cnt=0;
     foreach(string prmn in all)
     {
            // Null parameters are written only when the section is not Optional or when
            // suppressEmpty is off.
            if (_role != SectionRole.Optional || !suppressEmpty || this[prmn] != null)
            {
                XmlElement prm = xd.CreateElement(strPrmTag);
                prm.SetAttribute("NAME", prmn);
                XmlText cv = xd.CreateTextNode(ValuetoStr(prmn, this[prmn]));
                prm.AppendChild(cv);
                prms.AppendChild(prm);
                cnt++;
            }
     }
     foreach( RefSection rfs in m_refs.Values)
     {
      prms.AppendChild( rfs.ToXml(xd));
      cnt++;
     }
     if( HasSubsections)
     {
      ArrayList all2 =new ArrayList(SubSections.AllSections);
      all2.Sort();
      foreach(string insn in all2)
      {
       System.Xml.XmlElement ss=((VParams)m_SectParams[insn]).ToXml(xd);
       if( ss != null)
       {
        prms.AppendChild( ss);
        cnt++;
       }
      }
     }
    return prms;
    }
    /// <summary>
    /// 
    /// </summary>
    /// <param name="isRoot"></param>
    /// <returns></returns>
    public string ToXmlString()
    { return this.ToXmlString(true);}

    /// <summary>
    /// 
    /// </summary>
    /// <param name="isRoot"></param>
    /// <returns></returns>
    public string ToXmlString(bool isRoot)
    {
        XmlDocument doc = new XmlDocument();
        XmlElement prms = this.ToXml(doc, isRoot);
        if( prms== null)
         return "";
        return ToXmlString(doc, prms);
    }
    /// <summary>
    /// 
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="xe"></param>
    /// <returns></returns>
    public static string ToXmlString(XmlDocument doc, XmlElement xe)
    {
        if( xe == null)
         return "";
        // The element is added as the document element. This fails if doc already has one, as it
        // does after ToXml(doc, true).
        doc.AppendChild(xe);
        System.IO.StringWriter sw = new System.IO.StringWriter();
        XmlTextWriter textWriter = new XmlTextWriter(sw);
        textWriter.Formatting = System.Xml.Formatting.Indented;
        textWriter.Indentation = 1;
        textWriter.IndentChar = '\t';

        doc.WriteTo(textWriter);
        textWriter.Close();

        return sw.GetStringBuilder().ToString();
    }
    /// <summary>
    /// May destroy the container!!!!!!!!!!!!
    /// </summary>
    /// <param name="pParams"></param>
    public override void Add(IParams pParams)
    {
     Trace.Indent();
     foreach(DictionaryEntry de in pParams)
     { 
      string pn= (string)de.Key;
      Set(pn, de.Value);
     }
     IVParams vPars = pParams as IVParams;
     if( vPars == null){ Trace.Unindent(); return;}
     if( vPars.HasSubsections)
     {
      foreach(IParams sub in vPars.SubSections)
       SubSections.Add(sub);
     }
     // add irefs
     IRefSection [] rfs = vPars.RefSections;
     for(int i=0; i<rfs.Length; i++)
     {
      // A reference from pParams replaces any local reference with the same name instead of making
      // AddReference throw.
      if( m_refs.ContainsKey(rfs[i].Name))
       m_refs.Remove(rfs[i].Name);
      AddReference(rfs[i].Name, rfs[i].Path);
     }
   Trace.Unindent();
    }

    public void Add(string path, IParams prm)
    {
     /**
      * Go forrward as long as possible without a selection need
      */
     VParams vpi = this;

     string [] sections = path.Split(cPathDelim.ToCharArray());
     int i=0;
     IVParams vpr;
     while( i< sections.Length)
     {
      vpr = vpi.SubSections[sections[i]];
      if( vpr == null)
       break;
      i++;
      vpi=(VParams)vpr;
     }

     // This branch is taken only when every segment already exists below this node. In that
     // case prm is added to the deepest existing section.
     if( i== sections.Length && vpi != this)
     {
      vpi.Add(prm);
      return;
     }

     VParams nwvpm;
     // Any missing segments are created here, each one through NewInstance(key), so a "Name#Index"
     // segment gets its Index set.
     while( i< sections.Length)
     { 
      nwvpm= NewInstance( sections[i]);
       vpi.SubSections.NAdd( nwvpm);
      vpi= nwvpm;
      i++;
     }
     vpi.Add(prm);
    }

        /// <summary>
        /// Copy without overwritting
        /// </summary>
        /// <param name="prm"></param>
        public void NAdd(IVParams prm)
        {
         // Add primitive parameters not yet present here. Do not change existing
         foreach (string nm in prm.AllNames)
          if (this[nm] == null) Set(nm, prm[nm]);
        
         foreach (IVParams subsect in prm.SubSections)
          NAdd(subsect.Name, subsect); // Copying truly reference
        }

        public void NAdd(string path, IVParams prm)
        {
            /**
             * Go forrward as long as possible without a selection need
             */
            VParams vpi = this;

            string[] sections = path.Split(cPathDelim.ToCharArray());
            int i = 0;
            IVParams vpr;
            while (i < sections.Length - 1)
            {
                vpr = vpi.SubSections[sections[i]];
                if (vpr == null)
                    break;
                i++;
                vpi = (VParams)vpr;
            }

            // The intermediate sections are created here. The last segment is not created, because
            // prm itself becomes that section.
            while (i < sections.Length - 1)
            { // need to create an extra section
                VParams newVpm = NewInstance(sections[i]);
                vpi.SubSections.NAdd(newVpm);
                vpi = newVpm;
                i++;
            }
            if (i != sections.Length-1) Debugger.Break();
            // name of the path must match the name of
            // the object to prevent duplicated naming involved
            if (vpi.SubSections[sections[i]] != null)
                throw new Exception("Section already exists: " + sections[i]);
            
            // The part of the segment before '#' must equal prm.Name. For example, the segment
            // "Board#2" requires Name "Board", and then Index is set to "2".
            int id = sections[i].IndexOf('#');
            string sid = (id >= 0) ? sections[i].Substring(0, id) : sections[i];
            if (!sid.Equals(prm.Name))
                throw new Exception("Section Naming conflict");
            if( id>=0) prm.Index = sections[i].Substring(id+1);
            // in case it is named differently with an INDEX attribute we need
            // to merge
            vpi.SubSections.NAdd(prm);

        }

        /// <summary>
        /// create a section with role if such is defined, now with cached identity to make optional
        /// thereby creating faster code
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public VParams NewInstance( string key)
        {
         VParams vpr = NewInstance();
         // Only the first '#' matters here. For example, "Board#2" gives Name "Board" and Index
         // "2". Any text after a second '#' is dropped.
         if( key.IndexOf(cIndexDelim[0])>=0)
         {
            string [] nm = key.Split(new char [] {cIndexDelim[0]});
            vpr.Name= nm[0];
            vpr.Index= nm[1];
         }else
          vpr.Name = key;
     
         return vpr;
        }
        /// <summary>
        /// Only working if the object is includible in the configuration tree
        /// </summary>
        /// <param name="_name"></param>
        /// <returns></returns>
        public IVParams GetOrAddSection(string _name)
        {
         // The lookup is done with noerr=true, so a missing path returns null here instead of
         // throwing.
         IVParams vpr = GetSection(_name, true);
         if( vpr != null) return vpr;
     
         NAdd( _name, NewInstance(_name.Substring(_name.LastIndexOf(cPathDelim) + 1)));

         return GetSection(_name, false);
        }



        internal void SetRoot(VParams root)
        {
            m_root = root;
            if (m_SectParams != null)
                m_SectParams.SetRoot(root);
            if (HasSubsections)
                foreach (VParams prm in m_SectParams)
                    prm.SetRoot(root);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
    public IVParams GetSection(string path){ return GetSection( path, true);}
    /// <summary>
    /// 
    /// </summary>
    /// <param name="path"></param>
    /// <param name="noerr"></param>
    /// <returns></returns>
        public IVParams GetSection(string path, bool noerr)
        {
            // An empty or null path means this section itself.
            if (path == "" || path == null)
            {
                return this;
            }
            string[] sects = path.Split(cPathDelim.ToCharArray());
            IVParams vpr = (IVParams)this;

            foreach (string pnm in sects)
            {
                IVParams sect = null;
                if( vpr.HasSubsections)
                 sect= vpr.SubSections[pnm];
                if (sect != null)
                {
                    vpr = sect;
                }else
                {
                    // When no subsection has this name, the segment is tried as a reference name
                    // of the current section and is resolved through the root. This lets paths go
                    // through REF entries.
                    vpr = ((VParams)vpr).ResolveRef(pnm);
                    if (vpr == null)
                     if( noerr) return null;
                }
            }
            return vpr;
        }

    /// <summary>
    /// Reference management; 
    /// </summary>
    public string [] RefNames
    {
     get{string []ret = new string[m_refs.Count];
      m_refs.Keys.CopyTo(ret, 0);
      return ret;
     }
    }
    /// <summary>
    /// 
    ///  Only collection of irefs returned, still we may have to treat name redefinitions propperly
    /// </summary>
    public IRefSection[] RefSections
    { get{ return (IRefSection [])new ArrayList(m_refs.Values).ToArray(typeof(IRefSection));}}

    /// <summary>
    /// 
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public IRefSection RefSection(string name)
    { return (IRefSection)m_refs[name];}

    /// <summary>
    /// 
    /// </summary>
    /// <param name="name"></param>
    /// <param name="_refpath"></param>
    public void AddReference(string name, string _refpath)
    {
     RefSection rfs = new RefSection(name, _refpath);
     m_refs.Add(name, rfs);
    }

    /// <summary>
    /// Resolves a reference of this section by its name through the root
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public IVParams ResolveRef(string name)
    {
     RefSection rfs = (RefSection)m_refs[name];
     if( rfs == null) return null;
     if( m_root == null) return null;
     return m_root.ResolveRef(rfs);
    }

    public void DeleteReference(string name)
    { m_refs.Remove(name); }


    public SectionRole Role
    {
     get { return _role;}
     set { _role = value ;}
    }
    /// <summary>
    /// Parameter management
    /// </summary>
    /// <param name="xe"></param>
    protected void VParamFromXml(System.Xml.XmlElement xe, bool readUnknown)
    {
     // Check if the parameter is already set, so ther is no duplications
     string xenm = xe.GetAttribute("NAME");
     // A parameter repeated within one section is rejected. This also fires if the name was set
     // before FromXml was called.
     if( Has(xenm)) 
      throw new ApplicationException("Repeated parameter: "+xenm);
     // even is parameter is accepted, verification will be performed when command is executed
     // these are mostly run-time, and command protection mechanism


     PDescr pd = PDescr.ByName( xenm);
    if( pd == null)
    {
        // An unknown parameter in a Required section stops the load. Elsewhere it is dropped,
        // unless readUnknown keeps it as a trimmed string.
        if (_role == SectionRole.Required)
            throw new ApplicationException("Cannot skip required parameter");
     // create a declaration
        if (readUnknown)
        {
            PDescr.RegisterUnknown(xenm);

            String cav = (String)xe.InnerText;
            if (cav != null) cav = cav.Trim();
            base.Add(xenm, cav);
        }
        return;
    }
    // in case of numerical types it will have to wait until repository clarifies the type
        string ce = xe.InnerText.Trim();
        // try to parse the type according to the type enum
        //  if value resolvation fails at parameter sinthesys, the core will accept the default
        // use the value as is if not in repository
        object cav2 = null;
        // An empty element takes the descriptor's default when there is one, and null otherwise.
        if (ce.Length == 0)
        {
            if (pd.HasDefault)
                cav2 = pd.Default;
        }else
         try{
            cav2 = pd.ValueFromString(ce);
         }catch(Exception e)
         {
            melvania.lib.Gen.LogWin.Default.Log.WriteLine("(!!!)Bad parameter {0} value string: {1} \n{2}", xenm, ce, e.Message);
          cav2 = null;
         }
        // sub-type processing; type string must be defined in the XML
        if (!pd.ValueCheck(cav2))
        {
            melvania.lib.Gen.LogWin.Default.Log.WriteLine("(!!!)Bad parameter {0} value: {1}", xenm, cav2);
         cav2 = null;
        }
        base.Add(xenm, cav2);
    }

    public static bool EqualP(Object x, Object y)
    {
     // x must not be null, or this line throws. Arrays pass only when they have the same length
     // and each element is equal by Equals in enumeration order. For example, {1,2} and {1,2} are
     // equal, but {1,2} and {2,1} are not.
     if( x.Equals(y)) return true;
     if (x is Array)
     {
         if (!(y is Array)) return false;
         Array xa = (Array)x;
         Array ya = (Array)y;
         if (xa.Length != ya.Length) return false;
         IEnumerator ix = xa.GetEnumerator();
         IEnumerator iy = ya.GetEnumerator();
         // go through the lsit, and remove identical params, leave them in the other
         // to see what else is different
         while (ix.MoveNext())
         {
             // The lengths were already checked, so iy runs exactly as far as ix.
             iy.MoveNext();
             if (!ix.Current.Equals(iy.Current)) return false;
         }
         return true;
     }
     return false;
    }


    /// <summary>
    /// Intended usage: unsaved changes to the params that new_prm is derived from
    /// calculates number of differences 
    /// </summary>
    /// <param name="new_prm">must be derived from the root prm hierarchy</param>
    /// <param name="prm"></param>
    /// <returns></returns>
    static public int Unsame(IParams prm, IParams new_prm)
    {
        int diffs = 0;
        // go through all the params in new_prm, if the value is equal, remove it

        foreach( string nm in new_prm.AllNames)
        {
         // Two values count as the same if both are null, or if the new value is non-null and
         // matches by EqualP. Matching names are removed from new_prm, so only the differing
         // parameters remain in it afterwards.
         if( new_prm[nm]==prm[nm] || new_prm[nm]!= null && EqualP(new_prm[nm], prm[nm]))
             new_prm.Remove(nm);
         else
             diffs++;
        }
        return diffs;
    }

    /// <summary>
    /// Intended usage: unsaved changes to the params that new_prm is derived from
    /// calculates number of differences in the hierarchy (primitive parameteres, 
    /// or references that point to a different place)
    /// </summary>
    /// <param name="new_prm">must be derived from the root prm hierarchy</param>
    /// <param name="prm"></param>
    /// <returns></returns>
    static public int UnsameR(IVParams prm, IVParams new_prm)
    {
     // remove identical params, count what left
     int diffs= Unsame(prm, new_prm);
     // References should be counted only if they point to new names.
     foreach(IRefSection rfs in new_prm.RefSections)
     {
      // get the reference by name from orig, if it is the same, don't count it
      IRefSection other = prm.RefSection( rfs.Name);
      if( other != null && other.Path == rfs.Path)
       new_prm.DeleteReference(rfs.Name);
      else
       diffs++;
     }
     if( !new_prm.HasSubsections) return diffs;
     // When the original has no subsections, every subsection in new_prm counts as one difference,
     // and nothing inside them is compared.
     if( !prm.HasSubsections) return diffs+new_prm.SubSections.Count;
     // recursively call this method and count
     foreach(string nm in new_prm.SubSections.AllSections)
     {
      IVParams prm_sub = prm.SubSections[nm];
      if( prm_sub != null)
      {
       // now if there are no charges resulting from the call on the IVParams new_prm.SubSections[nm]
       // the changes do not need to be saved, if the changes cound done it must have been saved !!!!
       IVParams new_prm_sub = new_prm.SubSections[nm];
       // This call also strips the matching entries from new_prm_sub. When the count is not zero,
       // the same call runs again on the already-stripped subsection, so the count is taken twice.
       int moreDiffs = UnsameR(prm_sub, new_prm_sub);
       // When no differences are found, the whole subsection is dropped from new_prm, so new_prm
       // ends up holding only the subtrees that changed.
       if( moreDiffs==0)
        new_prm.SubSections.Remove(nm);
       else
        diffs+= UnsameR(prm_sub, new_prm_sub);
      }else
       diffs++;
     }
     return diffs;
    }

    public EnumByIndex [] GetAllIndexes(string path)
    {
     string pname= path;
     IVParams prms= this;
     if( path.IndexOf(cPathDelim)>=0)
     {
      prms = ParsePath( path, out pname);
      if( prms==null)
       throw new ApplicationException("No subsection found: "+path);
     }
     if( !prms.HasSubsections)
      return null;
     return prms.SubSections.GetAllIndexes(pname);
    }
    /// <summary>
    /// Probably a RootPrm operation
    /// </summary>
    /// <param name="_ref"></param>
    /// <returns></returns>
    public IVParams ResolveRef(RefSection _ref)
    {
        if (_ref.Path == null)
        {
            return null; 
        }
        // Reference paths are always resolved from m_root, never relative to the section that
        // holds the reference.
        return m_root.GetSection(_ref.Path);
    }
 

   public void CollectReferences(VParams prm, Hashtable ht)
   {
    // just reference references
    foreach( RefSection irf in prm.RefSections)
    {
        if (irf.Path == null) continue;
        // Each path is visited only once, which also stops endless recursion on cyclic references.
        if( !ht.ContainsKey(irf.Path))
        {
         ht[irf.Path]=true;
         IVParams resolved= ResolveRef(irf);
         if( resolved != null)
          CollectReferences( (VParams)resolved, ht);
        }
    }
    if( !prm.HasSubsections) return;
    foreach( IVParams ivp in prm.SubSections)
     CollectReferences( (VParams)ivp, ht);
   }

   public string [] ReferencedFrom(VParams prm)
   {
    Hashtable paths = new Hashtable();
    CollectReferences(prm, paths);
    ArrayList keys = new ArrayList(paths.Keys);
    keys.Sort();
    string [] ret= new string[keys.Count];
    keys.CopyTo(ret, 0);
    return ret;
   }




   public NameInfo [] RefersTo(VParams prs)
   {
    ArrayList al= new ArrayList();
    // path to the section we are visiting. If a better algoritm is found, this may be
    // indirection-based, now we will be doing some legble (visible) string concatenations
    string pfx2 = PathTo(prs);
    // now start with the root of this hierarchy and go down to find where does it reference
    // pathes with this prefix
    CollectRefs(pfx2, string.Empty, this.m_root, al);
    return (NameInfo[])al.ToArray(typeof(NameInfo));
   }
   /// <summary>
   /// Lets go top-down to find how to reach targeted PRM
   /// </summary>
   /// <param name="sec1"></param>
   /// <param name="sec2"></param>
   /// <returns></returns>
   public static string PathTo(IVParams tgt)
   {
    return FindIt(tgt.Root, tgt);
   }
   /// <summary>
   /// 
   /// </summary>
   /// <param name="pred"></param>
   /// <param name="tgt"></param>
   /// <returns></returns>
   public static string FindIt(IVParams pred, IVParams tgt)
   {
    // This returns "" for the target itself, and null when the target is not below pred. The keys
    // are joined with '/'. For example, "A#1/B" means section A with index 1, then section B.
    if( pred == tgt) return string.Empty;
    if( pred.SubSections[tgt.Key] == tgt)
     return tgt.Key;
    // go recursively
     foreach( IVParams prm in pred.SubSections)
     {
      string pth =FindIt(prm, tgt);
      if( pth!= null)
       return prm.Key+ cPathDelim+pth;
     }
    return null;
   }

   /// <summary>
   /// 
   /// </summary>
   /// <param name="targetPrefix"></param>
   /// <param name="prefix"></param>
   /// <param name="_find_in"></param>
   /// <param name="crefs"></param>
   public static void CollectRefs(string targetPrefix, string prefix, VParams _find_in, ArrayList crefs)
   {
    foreach(IRefSection rs in _find_in.RefSections)
     if( rs.Path!= null && rs.Path.StartsWith(targetPrefix))
     {
      crefs.Add( new NameInfo(prefix, rs.Name));
     }
    if( _find_in.HasSubsections)
     foreach( VParams vp0 in _find_in.SubSections)
     {
      // get proper path
      string pfx2= prefix.Length>0 ? prefix+cPathDelim+vp0.Key : vp0.Key;
      CollectRefs(targetPrefix, pfx2, vp0, crefs);
     }
   }

        public string [] GetPathList(bool rec)
        {

            if(!HasSubsections)
                return new string [0];
            ArrayList lst = new ArrayList();

            // The non-recursive list comes back unsorted and is the collection's own array. Only
            // the recursive list is sorted.
            if(!rec)
                return SubSections.AllSections;
            foreach(string nm in SubSections.AllSections)
            {
                lst.Add(nm);
                foreach( string nmi in this.SubSections[nm].GetPathList(true))
                {
                    lst.Add( nm+cPathDelim+nmi);
                }
            }
            lst.Sort();
            return (string[])lst.ToArray(typeof(string));
        }
        /// <summary>
        /// if optimization doesn't work, all optimized perhaps
        /// path is path percoreded to this, mismatch is path pair
        /// returns true if exact match
        /// </summary>
        /// <param name="isect"></param>
        /// <param name="mismatch"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool MatchParams( IParams prm, ArrayList mismatch, string path1, string path2)
        {
            bool ret = true;
            // if our value not null and different from p2t - we record this name as a mismatch
            foreach(string nm in prm.AllNames)
            {
                // Parameters that are null here are never reported, even when prm has a value for
                // them.
                if( this[nm]!= null && !EqualP(this[nm], prm[nm]))
                {
                    mismatch.Add( new string [] {path1+">"+nm, path2+">"+nm});
                    ret = false;
                }
            }
            return ret;
        }
        /// <summary>
        /// add unmatched references to mismatch and returns true if all of those are the same
        /// </summary>
        /// <param name="isect2"></param>
        /// <param name="mismatch"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool MatchRefs( IVParams prm, ArrayList mismatch, string path1, string path2)
        {
            bool ret = true;
            // only matching paths to local reference sections are recorded as a mismatch
            foreach( IRefSection ref2 in prm.RefSections)
            { // Name and RefPath, local path will be different, so must not be trapped into HashTable matching
                IRefSection ref1 = RefSection(ref2.Name);
                // ref1.Path must not be null here, or this throws.
                if( ref1!= null && !ref1.Path.Equals(ref2.Path))
                {
                    mismatch.Add( new string [] {path1+"/"+ref1.Name+"&", path2+"/"+ref1.Name+"&"});
                    ret = false;
                }
            }
            return ret;
        }
        private static string pathConcat(string p1, string p2)
        {
            if( p1 =="" || p1 == null)
                return p2;
            return p1+"/"+p2;
        }
    public bool MatchRParams( IVParams prm, ArrayList mismatch, string path1, string path2)
    {
        bool ret= MatchParams( prm, mismatch, path1, path2) ;
        ret &= MatchRefs( prm, mismatch, path1, path2);
        // Subsections are compared only by name and only when both sides have some. Sections on
        // just one side are not reported.
        if( !this.HasSubsections|| !prm.HasSubsections) return ret;

       foreach(string nm in this.SubSections.AllSections)
        {
       // The path must consit of indexed nemes
            string npath1 = pathConcat(path1, nm);
            string npath2 = pathConcat(path2, nm);
            IVParams ot = prm.SubSections[nm];
            if( ot != null)
                ret &= this.SubSections[nm].MatchRParams(ot, mismatch, npath1, npath2);
        }
        return ret;
    }
    /// <summary>
    /// Can create temporary instances
    /// </summary>
    /// <param name="inst"></param>
    /// <param name="al"></param>
    /// <param name="path"></param>
    /// <returns></returns>
        public bool MatchInstance( VParams inst, ArrayList al, string path)
        {
            bool ret = true;
            // any for a section can be Required (as it has been defined in the metadata)
            // porperties of IFaces are not important the names of the faces are important for a given
            // object to be able to implement, these are only referenced. Properties can be 
            // created on creation of a new instance(late reference creation).
            // section will be simply referenced to from the path if all the roles
            // are satisfied

            // check references
            foreach( RefSection rfd in RefSections)
            {
                // Only references and sections marked Required on this side are checked. Missing
                // ones are added to al as paths.
                if( rfd.Role==SectionRole.Required && inst.RefSection(rfd.Name)== null)
                {
                    al.Add( pathConcat(path, rfd.Name));
                    ret = false;
                }
            }

            if( !HasSubsections) return ret;
            // check with our sisters
            foreach( VParams s in m_SectParams)
            {
                VParams inseci = (VParams)inst.SubSections[s.Key];
                if( inseci == null )
                {
                    if( s.Role==SectionRole.Required)
                    {
                        al.Add( pathConcat(path, s.Key));
                        ret= false;
                    }
                }else
                    ret= ret && s.MatchInstance(inseci, al, pathConcat(path, s.Key));
            }
            return ret;
        }
        // HistoryLine

        public static HistoryLine HistoryLineFromXml(XmlElement liElt)
        {
            HistoryLine l = new HistoryLine();
            l.hid = liElt.GetAttribute("HID");
            l.comment = liElt.InnerText;
            return l;
        }

        public void LastUpdateFromXml(XmlElement xe, 
            out HistoryLine lastUpdateLine, 
            out VParams lastUpdateSection)
        {
            lastUpdateLine = null;
            lastUpdateSection = null;
            foreach( XmlNode nd in xe.ChildNodes )
            {
                if (nd.LocalName.Equals(cstrREF))
                {
                    // Extract the path to section and ID of the line
                    RefSection rfs = new RefSection();
                    rfs.FromXml(nd as XmlElement);
                    // will throw an exception when path is invalid
                    lastUpdateSection= this.GetSection(rfs.Path) as VParams;
                    // sth may be wrong (corruption, etc)
                    continue;
                }
                if (nd.LocalName.Equals(VParams.strHistoryLine))
                {
                    // It hs to be preceeded with the a title of the section we 
                    XmlElement elt = nd as XmlElement;
                    lastUpdateLine = VParams.HistoryLineFromXml(elt);
                    continue;
                }
            }
       }

    }

}

/*
 * Verifies an XML parameter file and reports problems through a vfyerror event instead of
 * throwing. Subclasses fill m_topnodest in inittables and run their checks in verify.
 * VerifyZENDENIX reads the ZENDENIXClass attribute and picks the subclass that fits it. The
 * protected helpers read and type-check attributes, count list lengths, build key tables and
 * follow slash-separated element paths, and each one raises events on m_verrors. attrvalue stores
 * the node being read in m_err_node, and the double, int and key helpers later use that node as
 * the location of their error reports.
 */
using System;
using System.Collections;
using System.Xml;
using bs.Plugins;
using melvania.lib;

namespace zendenix.verify
{

    /// <summary>
    /// class to allow the flexibility to do full tests then communication tests, 
    /// then deflection tests
    /// </summary>
    public abstract class rprverifyBase
    {
        /// <summary>
        /// Set by htcheck to the key it last checked, or to the first key it failed to find.
        /// chk_keylist reads it right after calling its delegate, so the message it raises
        /// describes the latest htcheck call.
        /// </summary>
        string m_err_loc;
        // delegate for the keylist tests
        protected delegate bool keycheck(string s);
        // the parameter file
        protected XmlDocument m_doc;
        /// <summary>
        /// Location attached to error events. attrvalue first sets it to the node and then to the
        /// attribute, which is null when the attribute is missing.
        /// </summary>
        protected XmlNode m_err_node;
        // error reporting event handler
        protected vfyerror m_verrors;
        protected double m_fcrystal;
        // hashtable of top level nodes indexed by name
        protected Hashtable m_topnodest;

        /// <summary>
        /// method is hook to allow implementation of required method for current testphase
        /// </summary>
        protected abstract void inittables();

        /// <summary>
        /// method is hook to allow implementation of required verify method for current testphase
        /// </summary>
        public abstract void verify();

        /// <summary>
        /// constructor with error handling
        /// </summary>
        /// <param name="xd">prepared xml document</param>
        /// <param name="veh">verify event handler for communicating results</param>
        public rprverifyBase(XmlDocument xd, vfyerror.VfyEventHandler veh)
        {
            // This constructor creates the event source and subscribes the caller's handler, so
            // every helper that raises an event works only on instances built this way.
            m_doc = xd;
            m_verrors = new vfyerror();
            m_verrors.VfyEvent += new vfyerror.VfyEventHandler(veh);
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="xd">prepared xml document</param>
        public rprverifyBase(XmlDocument xd)
        {
            // m_verrors stays unset here, so this instance should only run code that raises no
            // events, such as ExtractCommonTopNodes in VerifyZENDENIX.
            m_doc = xd;
        }

        /// <summary>
        /// Selects and runs the verifier that matches the file's class. The two fatal cases build
        /// their own vfyerror, because the indexing instance below has no handler attached.
        /// </summary>
        public static void VerifyZENDENIX(XmlDocument xd, vfyerror.VfyEventHandler vfyhandler)
        {
            // CompleteScanner is the fallback when the ZENDENIXClass attribute is absent.
            ZENDENIXClassTypes rprc = ZENDENIXClassTypes.CompleteScanner;       // default

            // This handler-less instance is used only to index the top nodes.
            // ExtractCommonTopNodes throws when there is no PARAMETERS element, and that exception
            // reaches the caller of this method.
            rprverifyCommunication rw = new rprverifyCommunication(xd);
            rw.ExtractCommonTopNodes();
            XmlNode nodepin = (XmlNode)rw.m_topnodest["ParameterFileIdentification"];
            if (nodepin == null)
            {
                vfyerror verr = new vfyerror();
                verr.VfyEvent += new vfyerror.VfyEventHandler(vfyhandler);
                verr.RaiseVfyEvent(null, eventcode.FATAL, "ParameterFileIdeentification Tag is not present");
                return;
            }
            XmlNode nodeprc = nodepin.Attributes["ZENDENIXClass"];
            if (nodeprc == null)
            {                          // can't read it, will be caught by full verification anyway

                rprc = ZENDENIXClassTypes.CompleteScanner;
            }
            else
            {
                // Enum.Parse throws on a value that is not an ZENDENIXClassTypes name; that exception
                // is reported through the handler.
                try
                {
                    // Enum.Parse matches names case-sensitively and also accepts numeric strings.
                    // A number outside the named values matches no case in the switch below, so no
                    // verifier runs for it.
                    rprc = (ZENDENIXClassTypes)Enum.Parse(typeof(ZENDENIXClassTypes), nodeprc.Value);
                }
                catch (Exception)
                {
                    vfyerror verr = new vfyerror();
                    verr.VfyEvent += new vfyerror.VfyEventHandler(vfyhandler);
                    verr.RaiseVfyEvent(nodeprc, eventcode.FATAL, "ZENDENIXClass value is not valid: " + nodeprc.Value);
                    return;
                }
            }
            // RangeUnit is verified with the same full rprverify as CompleteScanner.
            switch (rprc)
            {
                case ZENDENIXClassTypes.CompleteScanner:
                    {
                        rprverifyBase rv = new rprverify(xd, vfyhandler);
                        rv.verify();
                    }
                    break;
                case ZENDENIXClassTypes.CommunicationOnly:
                    {
                        rprverifyCommunication rc = new rprverifyCommunication(xd, vfyhandler);
                        rc.verify();
                    }
                    break;
                case ZENDENIXClassTypes.DeflectionOnly:
                    {
                        rprverifyDeflection rd = new rprverifyDeflection(xd, vfyhandler);
                        rd.verify();
                    }
                    break;
                case ZENDENIXClassTypes.RangeUnit:
                    {
                        rprverifyBase rr = new rprverify(xd, vfyhandler);
                        rr.verify();
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns null in three cases: the node is null (an error is raised), the node has no
        /// attribute collection (as for a text node), or the attribute is missing. In the last case
        /// m_err_node ends up null.
        /// </summary>
        protected string attrvalue(XmlNode xn, string name)
        {
            m_err_node = xn;
            if (xn == null)
            {
                m_verrors.RaiseVfyEvent(eventcode.ERROR, "XmlNode is null. Cannot get attribute: " + name);
                return null;
            }
            if (xn.Attributes == null)
            {
                return null;
            }
            XmlAttribute xa = xn.Attributes[name];
            m_err_node = xa;
            return (xa == null) ? null : xa.Value;
        }

        /// <summary>
        /// bool.Parse ignores case and surrounding whitespace. A missing attribute gives bool.Parse
        /// a null, which throws and is reported as SEVERE with false and error set.
        /// </summary>
        protected bool boolattrvalue(XmlNode xn, string name, out bool error)
        {
            error = false;
            try
            {
                return bool.Parse(attrvalue(xn, name));
            }
            catch (Exception e)
            {
                error = true;
                m_verrors.RaiseVfyEvent(xn, eventcode.SEVERE, name + ": " + e.Message);
            }
            return false;
        }
        /// <summary>
        /// With min and max both 0 the length check is skipped, so this overload only checks that
        /// every entry parses.
        /// </summary>
        protected int chk_doublelist(XmlNode xn)
        {
            return chk_doublelist(xn, 0, 0);
        }
        // returns length of the list
        protected int chk_doublelist(XmlNode xn, int min, int max)
        {
            // Bounds given in reverse are swapped, so (5, 3) checks for a length from 3 to 5.
            int t;
            if (min > max)
            {
                t = min;
                min = max;
                max = t;
            }
            int len = 0;
            if (xn != null)
            {
                try
                {
                    // Items may be separated by spaces or commas. The count is still returned when
                    // the length check fails.
                    len = norlania.lib.math.InvDouble.StringToDoubleList(xn.Value, new char[] { ' ', ',' }).Count;
                    if (min > 0)
                    {
                        if (len < min || len > max)
                        {
                            // Equal bounds mean an exact length. For min = max = 3 and the value
                            // "1 2", the message is "Array length=2, expected=3".
                            if (min == max)
                            {
                                m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Array length=" + len.ToString() + ", expected=" + min.ToString());
                            }
                            else
                            {
                                m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Array length=" + len.ToString() + ", expected from " + min.ToString() + " to " + max.ToString());
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    melvania.lib.Gen.LogWin.TraceError(e);
                    m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Invalid double value in list: " + xn.Value);
                }
            }
            return len;
        }
        /// <summary>
        /// Same as chk_doublelist, except that the entries must parse as integers.
        /// </summary>
        int chk_intlist(XmlNode xn)
        {
            return chk_intlist(xn, 0, 0);
        }
        // returns length of the list
        protected int chk_intlist(XmlNode xn, int min, int max)
        {
            int t;
            if (min > max)
            {
                t = min;
                min = max;
                max = t;
            }
            int len = 0;
            if (xn != null)
            {
                try
                {
                    len = norlania.lib.math.InvDouble.StringToIntList(xn.Value, new char[] { ' ', ',' }).Count;
                    if (min > 0)
                    {
                        if (len < min || len > max)
                        {
                            if (min == max)
                            {
                                m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Array length=" + len.ToString() + ", expected=" + min.ToString());
                            }
                            else
                            {
                                m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Array length=" + len.ToString() + ", expected from " + min.ToString() + " to " + max.ToString());
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    melvania.lib.Gen.LogWin.TraceError(e);
                    m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Invalid integer value in list: " + xn.Value);
                }
            }
            return len;
        }
        /// <summary>
        /// Walks xn and all of its descendants. Whenever a node carries attribute s, its value is
        /// passed to f. After a failure the error is reported and that node's children are skipped,
        /// but the caller goes on with its remaining siblings.
        /// </summary>
        protected void chk_keylist(string s, XmlNode xn, rprverifyBase.keycheck f)
        {
            if (xn != null)
            {
                XmlAttributeCollection xatl = xn.Attributes;
                if (xatl != null)
                {
                    XmlAttribute xat = xatl[s];
                    if (xat != null)
                    {
                        if (!f(xat.Value))
                        {
                            // An empty m_err_loc comes from htcheck finding an empty part. For
                            // example, "a;;b" splits into a "" part that no key matches.
                            if (m_err_loc == "")
                            {
                                m_verrors.RaiseVfyEvent(xat, eventcode.ERROR, s + " has invalid empty substring");
                                return;
                            }
                            else
                            {
                                m_verrors.RaiseVfyEvent(xat, eventcode.ERROR, s + " not defined: " + m_err_loc);
                                return;
                            }
                        }
                    }
                }
                XmlNode n = xn.FirstChild;
                while (n != null)
                {
                    chk_keylist(s, n, f);
                    n = n.NextSibling;
                }
            }
        }

        /// <summary>
        /// Returns true when d breaks the rule named by ntype; for example, POSITIVE with 0 gives
        /// true. ANY and unknown values never count as an error.
        /// </summary>
        private bool chk_numtype(double d, numtype ntype)
        {
            switch (ntype)
            {
                case numtype.NEGATIVE:
                    return d >= 0;
                case numtype.NONNEGATIVE:
                    return d < 0;
                case numtype.NONPOSIIVE:
                    return d > 0;
                case numtype.NONZERO:
                    return d == 0;
                case numtype.POSITIVE:
                    return d <= 0;
                case numtype.ANY:
                default:
                    break;
            }
            return false;
        }
        /// <summary>
        /// Returns true when i is out of range, with both bounds inclusive. For example, 10 in
        /// [0,9] raises "s: 10 not in range [0,9]".
        /// </summary>
        protected bool chk_range(int i, int lo, int hi, XmlNode xn, string s)
        {
            bool error = (i < lo || i > hi);
            if (error)
            {
                m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, s + ": " + i.ToString() + " not in range [" + lo.ToString() + "," + hi.ToString() + "]");
            }
            return error;
        }
        protected bool chk_range(double i, double lo, double hi, XmlNode xn, string s)
        {
            bool error = (i < lo || i > hi);
            if (error)
            {
                m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, s + ": " + i.ToString() + " not in range [" + lo.ToString() + "," + hi.ToString() + "]");
            }
            return error;
        }
        /// <summary>
        /// check if frequencies match
        /// </summary>
        /// <param name="a">first value to compare</param>
        /// <param name="b">second value to compare</param>
        /// <returns>true if difference is more than what we want</returns>
        protected bool cmp_freq(double a, double b)
        {
            // Uses the relative difference. For a = 100 and b = 100.002 the result is 0.002 /
            // 200.002 ≈ 1.0e-5, which is at least 5e-6, so true. For a = b = 0 the division gives
            // NaN and the result is false.
            return Math.Abs(a - b) / (a + b) >= 5e-06;
        }
        protected double doubleattrvalue(XmlNode xn, string name, out bool error, bool optional = false)
        {
            return doubleattrvalue(xn, name, out error, numtype.ANY, optional);
        }
        /// <summary>
        /// A missing or empty attribute returns 0 without error when optional is set. Otherwise it
        /// sets error and raises "name is not ntype". A value of the wrong sign is still returned,
        /// with error set. A parse failure is reported as SEVERE and returns NaN.
        /// </summary>
        protected double doubleattrvalue(XmlNode xn, string name, out bool error, numtype ntype, bool optional=false)
        {
            double d = 0;
            error = false;
            try
            {
                string s1 = attrvalue(xn, name);
                if (string.IsNullOrEmpty(s1))
                {
                    if (optional) 
                    {
                        return 0;
                    }
                    error = true;
                }
                else
                {
                    d = norlania.lib.math.InvDouble.Parse(s1);
                    error = chk_numtype(d, ntype);
                }
                if (error)
                {
                    // m_err_node was set by attrvalue, so for a missing attribute the event
                    // carries a null location.
                    m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, name + " is not " + ntype.ToString());
                }
                return d;
            }
            catch (Exception e)
            {
                error = true;
                m_verrors.RaiseVfyEvent(m_err_node, eventcode.SEVERE, name + ": " + e.Message);
            }
            return double.NaN;
        }

        /// <summary>
        /// Finds the element at a slash separated path below the node
        /// </summary>
        public static XmlNode findpath(XmlNode xn, string s, bool bfail = true)
        {
            // A null path means the node itself. A leading slash produces an empty first segment,
            // which matches no element name.
            if (s == null)
            {
                return xn;
            }
            string[] pp = s.Split(new char[] { '/' });
            return findpath(xn, pp, bfail);
        }

        /// <summary>
        /// Each step follows only the first child element with the matching name, so a match under
        /// a later sibling of the same name is never found. With fail set, a null start node or a
        /// missing step throws; otherwise the method returns null.
        /// </summary>
        public static XmlNode findpath(XmlNode xn, string[] p, bool fail)
        {
            if (xn == null)
            {
                if (fail)
                {
                    throw new Exception(string.Format("Empty node for path search {0}", String.Join(",", p)));
                }
                else
                {
                    return null;
                }
            }
            XmlNode np = xn;
            for (int i = 0; i <= p.Length - 1; i++)
            {
                XmlNode xne = null;
                for (xn = xn.FirstChild; xn != null; xn = xn.NextSibling)
                {
                    if (xn.NodeType == XmlNodeType.Element)
                    {
                        if (xn.Name == p[i])
                        {
                            xne = xn;
                            break;
                        }
                    }
                }
                if (xne == null)
                {

                    // Builds the message from the start node's ancestors and from the segments up
                    // to the failing one. Starting at PARAMETERS with "X/Y" and failing at Y gives
                    // "Path not found: #document/PARAMETERS/./X/Y".
                    string s1 = "";
                    while (np != null)
                    {
                        s1 = np.Name + "/" + s1;
                        np = np.ParentNode;
                    }
                    string s2 = "";
                    while (i >= 0)
                    {
                        s2 = "/" + p[i--] + s2;
                    }
                    if (fail)
                    {
                        throw new Exception("Path not found: " + s1 + "." + s2);
                    }
                    else
                    {
                        return null;
                    }

                }
                xn = xne;
            }
            return xn;
        }
        // this adds a node to a searsch hashtable indexed by name and value of key attribute
        protected void hashadd(XmlNode xn, string name, string attrname, Hashtable ht)
        {
            hashadd(xn, name, attrname, ht, true);
        }
        // this adds a node to a searsch hashtable indexed by one or more names and value of key attribute
        // we can use this to add multiple nodes to the hash table to point at this 
        protected void hashadd(XmlNode xn, string name, string attrname, Hashtable ht, bool no_dup)
        {
            if (xn.NodeType == XmlNodeType.Element)
            {
                if (xn.Name == name)
                {
                    string[] sa = splitkey(attrvalue(xn, attrname));
                    int length = sa.Length;
                    // An empty array means the key attribute is missing, since splitkey returns no
                    // entries for null.
                    if (length <= 0)
                        m_verrors.RaiseVfyEvent(xn, eventcode.SEVERE, "Key attribute not found: " + attrname);
                    for (int i = 0; i < length; i++)
                    {
                        if (ht.Contains(sa[i]))
                        {
                            if (no_dup)
                            {
                                m_verrors.RaiseVfyEvent((XmlNode)xn.Attributes[attrname], eventcode.ERROR, "Duplicate key: " + sa[i]);
                            }
                        }
                        else
                        {
                            ht.Add(sa[i], xn);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// With ';' present, every part must be a key, and the first part not found is stored in
        /// m_err_loc. Parts are not trimmed, so "a; b" looks up " b". A single key is always stored
        /// in m_err_loc.
        /// </summary>
        protected bool htcheck(string s, Hashtable h)
        {
            if (s.Contains(";"))
            {
                string[] l = s.Split(new char[] { ';' });
                for (int i = 0; i < l.Length; i++)
                {
                    if (!h.Contains(l[i]))
                    {
                        m_err_loc = l[i];
                        return false;
                    }
                }
                return true;
            }
            else
            {
                m_err_loc = s;
                return h.Contains(s);
            }
        }
        protected int intattrvalue(XmlNode xn, string name, out bool error)
        {
            return intattrvalue(xn, name, out error, numtype.ANY);
        }
        /// <summary>
        /// A missing or non-numeric value makes int.Parse throw, which is reported as SEVERE and
        /// returns int.MinValue. A value that breaks ntype is returned with error set.
        /// </summary>
        protected int intattrvalue(XmlNode xn, string name, out bool error, numtype ntype)
        {
            error = false;
            try
            {
                int i1 = int.Parse(attrvalue(xn, name));
                error = chk_numtype(i1, ntype);
                if (error)
                {
                    m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, name + ": invalid value " + i1.ToString());
                }
                return i1;
            }
            catch (Exception e)
            {
                error = true;
                m_verrors.RaiseVfyEvent(xn, eventcode.SEVERE, name + ": " + e.Message);
            }
            return int.MinValue;
        }
        /// <summary>
        /// Unlike findpath, this collects every matching child at every step, level by level. It
        /// fails only when a step finds no match under any node of the current level.
        /// </summary>
        public static ArrayList nodesfrompath(XmlNode xn, string s, bool fail)
        {
            if (s == null)
            {
                return new ArrayList() { xn };
            }
            string[] pp = s.Split(new char[] { '/' });
            return nodesfrompath(xn, pp, fail);

        }
        public static ArrayList nodesfrompath(XmlNode xn, string[] p, bool fail)
        {
            ArrayList l = new ArrayList();
            l.Add(xn);
            for (int i = 0; i <= p.Length - 1; i++)
            {
                ArrayList la = new ArrayList();
                for (int j = 0; j < l.Count; j++)
                {
                    xn = (XmlNode)l[j];
                    for (xn = xn.FirstChild; xn != null; xn = xn.NextSibling)
                    {
                        if (xn.NodeType == XmlNodeType.Element)
                        {
                            if (xn.Name == p[i])
                            {
                                la.Add(xn);
                            }
                        }
                    }
                }
                if (la.Count <= 0)
                {
                    // The message is built from the first node of the current level, even when
                    // that level holds several nodes.
                    XmlNode xn1 = (XmlNode)l[0];
                    string s1 = "";
                    while (xn1 != null)
                    {
                        s1 = xn1.Name + "/" + s1;
                        xn1 = xn1.ParentNode;
                    }
                    string s2 = "";
                    while (i >= 0)
                    {
                        s2 = "/" + p[i--] + s2;
                    }
                    if (fail)
                    {
                        throw new Exception("Path not found: " + s1 + "." + s2);
                    }
                    else
                    {
                        return null;
                    }
                }
                l = la;
            }
            return l;
        }
        /// <summary>
        /// Trims each part, reports empty and repeated parts, and keeps a trimmed copy of each
        /// first occurrence. Empty and repeated parts stay in the returned array untrimmed, so
        /// callers see them too.
        /// </summary>
        protected string[] splitkey(string s)
        {
            Hashtable h = new Hashtable();
            if (s == null)
            {
                return new string[0];
            }
            string[] sl = s.Split(new char[] { ';' });
            for (int i = 0; i < sl.Length; i++)
            {
                string t = sl[i].Trim();
                if (t == "")
                {
                    m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, "Empty key: " + s);
                }
                else
                {
                    if (h.Contains(t))
                    {
                        m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, "Duplicate key " + t + " in " + s);
                    }
                    else
                    {
                        h.Add(t, null);
                        sl[i] = t;
                    }
                }
            }
            return sl;
        }
        /// <summary>
        /// Works like findpath but never throws: it returns null when the path is missing or the
        /// start node is null.
        /// </summary>
        public static XmlNode testpath(XmlNode xn, string s)
        {
            if (s == null)
            {
                return xn;
            }
            string[] pp = s.Split(new char[] { '/' });
            return findpath(xn, pp, false);
        }
    }
}

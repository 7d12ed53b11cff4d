/*
 * Provides the shared machinery for checking an XML parameter document. A static entry point reads
 * the ZENDENIXClass attribute of the ParameterFileIdentification element and runs the matching
 * verifier, whose verify call first fills the lookup tables and then checks. Subclasses supply
 * inittables and verify. The protected helpers read typed attribute values, check list lengths,
 * ranges and signs, and build key tables from ';'-separated attributes. Problems found in values
 * are raised as events on m_verrors rather than thrown, while the path helpers throw or return
 * null depending on their fail flag.
 */
using melvania.lib.Gen;
using melvania.lib.RelPRV;
using norlania.lib.math;
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace zendenix.verify
{
	public abstract class rprverifyBase
	{
		/// <summary>
		/// Predicate over an attribute value, passed to chk_keylist; it returns false when the
		/// value is not acceptable, as htcheck does when a key is missing from its table.
		/// </summary>
		protected delegate bool keycheck(string s);

		/// <summary>
		/// Last key piece htcheck looked up; chk_keylist uses it to name the undefined key in its
		/// message.
		/// </summary>
		private string m_err_loc;

		protected XmlDocument m_doc;

		/// <summary>
		/// Node that error reports point at: attrvalue sets it to the element, then to the
		/// looked-up attribute, which is null when the attribute is missing.
		/// </summary>
		protected XmlNode m_err_node;

		protected vfyerror m_verrors;

		/// <summary>
		/// Maps top-level element names to their nodes; filled by ExtractCommonTopNodes before the
		/// checks read it.
		/// </summary>
		protected Hashtable m_topnodest;

		protected double m_fcrystal;

		abstract protected void inittables();
		abstract public void verify();
		public rprverifyBase(XmlDocument xd, vfyerror.VfyEventHandler veh)
		{
			m_doc = xd;
			m_verrors = new vfyerror();
			m_verrors.VfyEvent += new vfyerror.VfyEventHandler(veh.Invoke);
		}

		/// <summary>
		/// Sets no error sink; VerifyZENDENIX uses an instance made this way only to read the top
		/// nodes.
		/// </summary>
		public rprverifyBase(XmlDocument xd)
		{
			m_doc = xd;
		}

		/// <summary>
		/// Reads document XD and finds what is the type of verification
		/// is by reading ZENDENIXClass attribute in ParameterFileIdentification
		/// FTAG element
		/// </summary>
		public static void VerifyZENDENIX(XmlDocument xd, vfyerror.VfyEventHandler vfyhandler)
		{
			// A missing ZENDENIXClass attribute means CompleteScanner. An unknown name is reported
			// through the handler.
			ZENDENIXClassTypes rprclass = ZENDENIXClassTypes.CompleteScanner;
			// A handler-less instance is enough here because ExtractCommonTopNodes only reads the
			// document and raises no events.
			rprverifyCommunication rc= new rprverifyCommunication(xd);
			rc.ExtractCommonTopNodes();
			XmlNode pf = (XmlNode)rc.m_topnodest["ParameterFileIdentification"];
			vfyerror vfy;
			// With no error sink on this path, a one-off vfyerror is wired to the caller's handler
			// for the fatal report.
			if ( pf == null )
			{
				vfy = new vfyerror();
				vfy.VfyEvent += new vfyerror.VfyEventHandler(vfyhandler.Invoke);
				vfy.RaiseVfyEvent(null, eventcode.FATAL, "ParameterFileIdeentification Tag is not present");
				return;
			}
			XmlNode rprclass_node = pf.Attributes["ZENDENIXClass"];
			if (rprclass_node == null)
				rprclass = ZENDENIXClassTypes.CompleteScanner;
			else
			{
				try
				{
					// Enum.Parse matches member names case-sensitively and also accepts a numeric
					// string; any failure is caught and reported as fatal.
					rprclass = (ZENDENIXClassTypes)Enum.Parse(typeof(ZENDENIXClassTypes), rprclass_node.Value);
				}
				catch (Exception)
				{
					vfy = new vfyerror();
					vfy.VfyEvent += new vfyerror.VfyEventHandler(vfyhandler.Invoke);
					vfy.RaiseVfyEvent(rprclass_node, eventcode.FATAL, "ZENDENIXClass value is not valid: " + rprclass_node.Value);
					return;
				}
			}
			switch (rprclass)
			{
			case ZENDENIXClassTypes.CommunicationOnly:
				new rprverifyCommunication(xd, vfyhandler).verify();
				break;
			case ZENDENIXClassTypes.DeflectionOnly:
				new rprverifyDeflection(xd, vfyhandler).verify();
				break;
			case ZENDENIXClassTypes.RangeUnit:
				new rprverify(xd, vfyhandler).verify();
				break;
			// RangeUnit and CompleteScanner run the same verifier.
			case ZENDENIXClassTypes.CompleteScanner:
				new rprverify(xd, vfyhandler).verify();
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Returns the value of the attribute name from the element xn
		/// </summary>
		/// <param name="xn">Element node</param>
		/// <param name="name">Attribute name</param>
		/// <returns>Attribute value as string or NULL if not found</returns>
		protected string attrvalue(XmlNode xn, string name)
		{
			m_err_node = xn;
			if (xn == null)
			{
				m_verrors.RaiseVfyEvent(eventcode.ERROR, "XmlNode is null. Cannot get attribute: " + name);
				return null;
			}
			if (xn.Attributes != null)
			{
				XmlAttribute xatt = xn.Attributes[name];
				m_err_node = xatt;
				if (xatt != null)
					return xatt.Value;
			}
			return null;
		}

		/// <summary>
		/// Returns boolean representation of an attribute
		/// sets error variable if parsing has failed
		/// </summary>
		/// <param name="xn">element node</param>
		/// <param name="name">attribute name</param>
		/// <param name="error">returns true if parsing failed somehow</param>
		protected bool boolattrvalue(XmlNode xn, string name, out bool error)
		{
			error = false;
			try
			{
				// A missing attribute gives null, which makes bool.Parse throw; that and any text
				// other than true or false (case-insensitive, surrounding whitespace allowed) land
				// in the catch as a SEVERE report.
				return bool.Parse(attrvalue(xn, name));
			}
			catch (Exception ex)
			{
				error = true;
				m_verrors.RaiseVfyEvent(xn, eventcode.SEVERE, name + ": " + ex.Message);
			}
			return false;
		}

		/// <summary>
		/// Bounds 0,0 turn the length check off, so this only counts and validates the values.
		/// </summary>
		protected int chk_doublelist(XmlNode xn)
		{
			return chk_doublelist(xn , 0 , 0);
		}

		/// <summary>
		/// Counts the space- or comma-separated values in the node's text and, when min is above
		/// zero, checks that the count lies in [min, max]; swapped bounds are put in order first.
		/// Example: (xn, 3, 3) with text "1 2" gives count 2 and the report "Array length=2,
		/// expected=3". Returns 0 for a null node and also when parsing fails, since cnt is set
		/// only after a successful parse.
		/// </summary>
		protected int chk_doublelist(XmlNode xn , int min , int max)
		{
			int cnt;
			if(min > max)
			{
				cnt = min;
				min = max;
				max = cnt;
			}
			cnt = 0;
			if ( xn == null )
				return cnt;
			string s = xn.Value;
			try
			{
				char[] seps = { ' ' , ',' };
				cnt = InvDouble.StringToDoubleList(s , seps).Count;
				if( min > 0 )
				{
					if( cnt < min || cnt > max )
					{
						if( min == max )
							m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Array length=" + cnt.ToString()+ ", expected=" + min.ToString());
						else
							m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Array length=" + cnt.ToString()+ ", expected from " + min.ToString() + " to " + max.ToString());
					}
				}
			}
			catch(Exception E)
			{
				LogWin.TraceError(E);
				m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Invalid double value in list: " + xn.Value);
			}
			return cnt;
		}

		private int chk_intlist(XmlNode xn)
		{
			return chk_intlist(xn, 0, 0);
		}
		/// <summary>
		/// Same rules as chk_doublelist, with the values parsed as integers.
		/// </summary>
		protected int chk_intlist(XmlNode xn , int min , int max)
		{
			int cnt;
			if(min > max)
			{
				cnt = min;
				min = max;
				max = cnt;
			}
			cnt = 0;
			if ( xn == null )
				return cnt;
			string s = xn.Value;
			try
			{
				char[] seps = { ' ' , ',' };
				cnt = InvDouble.StringToIntList(s , seps).Count;
				if( min > 0 )
				{
					if( cnt < min || cnt > max )
					{
						if( min == max )
							m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Array length=" + cnt.ToString()+ ", expected=" + min.ToString());
						else
							m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Array length=" + cnt.ToString()+ ", expected from " + min.ToString() + " to " + max.ToString());
					}
				}
			}
			catch(Exception E)
			{
				LogWin.TraceError(E);
				m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Invalid integer value in list: " + xn.Value);
			}
			return cnt;
		}

		/// <summary>
		/// This function checks if a given attribute value represents a valid
		/// key to hash table. It checks the validity for empty or when there are
		/// multiple keys
		/// </summary>
		protected void chk_keylist(string s, XmlNode xn, keycheck f)
		{
			// Walks xn and all its descendants depth-first, applying f to attribute s wherever
			// present; nodes without attributes, such as text, are passed over.
			if( xn == null )
				return;
			XmlAttributeCollection at = xn.Attributes;
			if (at != null && at[s] != null)
			{
				if (f(at[s].Value) == false)
				{
					// m_err_loc is empty when the failing piece itself was empty, as between two
					// adjacent ';'.
					if (m_err_loc == "")
						m_verrors.RaiseVfyEvent(at[s], eventcode.ERROR, s + " has invalid empty substring");
					else
						m_verrors.RaiseVfyEvent(at[s], eventcode.ERROR, s + " not defined: " + m_err_loc);
					// After a failure this node's children are not visited, so one bad subtree
					// gives one report.
					return;
				}
			}
			for( xn = xn.FirstChild ; xn != null ; xn = xn.NextSibling )
				chk_keylist(s , xn , f);
		}

		/// <summary>
		/// Returns true when d breaks the sign rule of ntype, so it answers whether this is an
		/// error; NEGATIVE fails on d &gt;= 0, POSITIVE on d &lt;= 0, and ANY or any other value
		/// never fails.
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
			default:
				return false;
			}
		}

		/// <summary>
		/// Returns true when i is outside the inclusive range [lo, hi] and reports it; for example,
		/// i=5, lo=0, hi=4 gives true.
		/// </summary>
		protected bool chk_range(int i, int lo, int hi, XmlNode xn, string s)
		{
			bool err = (i < lo || i > hi);
			if (err)
				m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, s + ": " + i.ToString() + " not in range [" + lo.ToString() + "," + hi.ToString() + "]");
			return err;
		}

		protected bool chk_range(double i, double lo, double hi, XmlNode xn, string s)
		{
			bool err = (i < lo || i > hi);
			if (err)
				m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, s + ": " + i.ToString() + " not in range [" + lo.ToString() + "," + hi.ToString() + "]");
			return err;
		}

		/// <summary>
		/// Returns true when the two frequencies differ by at least 5e-6 of their sum. Example: 100
		/// and 100.01 give 0.01/200.01 ≈ 5e-5, so true; 100 and 100.0005 give about 2.5e-6, so
		/// false.
		/// </summary>
		protected bool cmp_freq(double f1, double f2)
		{
			return ((Math.Abs(f1 - f2) / (f1 + f2)) >= 0.000005);
		}

		protected double doubleattrvalue(XmlNode xn, string name, out bool error, bool optional = false)
		{
			return doubleattrvalue(xn, name, out error, numtype.ANY, optional);
		}
		/// <summary>
		/// Reads and sign-checks a double attribute. A missing or empty value returns 0.0 silently
		/// when optional, otherwise 0.0 with error set and an ERROR report; a parse failure returns
		/// NaN with a SEVERE report. Reports point at m_err_node, which attrvalue has just set.
		/// </summary>
		protected double doubleattrvalue(XmlNode xn, string name, out bool error, numtype ntype, bool optional = false)
		{
			double val = 0.0;
			error = false;
			try
			{
				string s = attrvalue(xn, name);
				if (string.IsNullOrEmpty(s)) // attribute value is not found
				{
					if (optional)
						return 0.0;
					else
						error = true;
				}
				else
				{
					val = InvDouble.Parse(s);
					// A true result from chk_numtype means the sign rule is broken, so it is used
					// directly as the error flag.
					error = chk_numtype(val, ntype);
				}
				if (error == true)
					m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, name + " is not " + ntype.ToString());

				return val;
			}
			catch (Exception ex)
			{
				error = true;
				m_verrors.RaiseVfyEvent(m_err_node, eventcode.SEVERE, name + ": " + ex.Message);
			}
			return Double.NaN;
		}

		/// <summary>
		/// Returns first node in path starting at xn that end with 
		/// the array of path strings p. It finds a child of each node
		/// in the path and the next node should be child of the found node
		/// 1. node  must start with element type node
		/// 2. only first child nodes are checked for elements
		/// </summary>
		public static XmlNode findpath(XmlNode xn, string s, bool bfail = true)
		{
			// The path string is split on '/', so "A/B" looks for child A, then for A's child B.
			if (s != null)
				return findpath(xn, s.Split('/'),bfail);
			return xn;
		}
		/// <summary>
		/// At each step only the first element child with the wanted name is followed; later
		/// siblings of the same name are never tried. On a miss, fail chooses between throwing,
		/// with a message giving the start node's ancestry and the segments searched so far, and
		/// returning null.
		/// </summary>
		public static XmlNode findpath(XmlNode xn , string[] p, bool fail)
		{
			int dx, dp;
			XmlNode nextnode;
			if(xn == null )
			{
				if(fail)
					throw new Exception(string.Format("Empty node for path search {0}" , string.Join("," , p)));
				else
					return null;
			}
			XmlNode xnode = xn;
			for( dp = 0 ; dp <= p.Length - 1 ; ++dp )
			{
				nextnode = null;
				for( xn = xn.FirstChild ; xn != null ; xn = xn.NextSibling )
				{
					if (xn.NodeType == XmlNodeType.Element && xn.Name == p[dp])
					{
						nextnode = xn;
						break;
					}
				}
				if( nextnode == null )
				{
					// Builds the start node's path from its ancestors, for example
					// "#document/PARAMETERS/" for the PARAMETERS element.
					string path = "";
					while(xnode != null )
					{
						path = xnode.Name + "/" + path;
						xnode = xnode.ParentNode;
					}
					string instr = "";
					dx = dp;
					while( dx >= 0 )
						instr = "/" + p[dx--] + instr;
					if(fail)
						throw new Exception("Path not found: " + path + "." + instr);
					else
						return null;
				}
				xn = nextnode;
			}
			return xn;
		}

		protected void hashadd(XmlNode xn , string name , string attrname , Hashtable ht)
		{
			hashadd(xn, name, attrname, ht, true);
		}
		/// <summary>
		/// Acts only when xn is an element called name: each ';'-separated key in attribute
		/// attrname maps to xn. With no_dup an existing key is reported; either way the first node
		/// stored for a key is kept.
		/// </summary>
		protected void hashadd(XmlNode xn , string name , string attrname , Hashtable ht, bool no_dup)
		{
			string[] keys;
			if( xn.NodeType == XmlNodeType.Element && xn.Name == name )
			{
				keys = splitkey(attrvalue(xn , attrname));
				int len;
				len = keys.Length;
				// splitkey returns an empty array only when the attribute is missing.
				if (len <= 0)
					m_verrors.RaiseVfyEvent(xn , eventcode.SEVERE , "Key attribute not found: " + attrname);
				for (int dx = 0; dx < len; ++dx)
				{
					if (ht.Contains(keys[dx]))
					{
						// log duplicate
						if (no_dup == true)
							m_verrors.RaiseVfyEvent(xn.Attributes[attrname], eventcode.ERROR, "Duplicate key: " + keys[dx]);
					}
					else
						ht.Add(keys[dx], xn);
				}
			}
		}

		protected bool htcheck(string s, Hashtable h)
		{
			// For a ';' list every piece must be a key, and the first missing piece goes to
			// m_err_loc so chk_keylist can name it. Example: "a;b" with only a in h sets m_err_loc
			// to "b" and returns false. Pieces are not trimmed here.
			if (s.Contains(";"))
			{
				string[] arr = s.Split(new char[] { ';' });
				int len = arr.Length;
				for (int i = 0; i < len; ++i)
				{
					if (h.Contains(arr[i]) == false)
					{
						m_err_loc = arr[i];
						return false;
					}
				}
				return true;
			}
			m_err_loc = s;
			return h.Contains(s);
		}

		protected int intattrvalue(XmlNode xn, string name, out bool error)
		{
			return intattrvalue(xn, name, out error, numtype.ANY);
		}

		/// <summary>
		/// A missing attribute makes int.Parse throw on null. Parse failures return int.MinValue
		/// with a SEVERE report at xn, while a sign failure returns the parsed value and reports at
		/// the attribute through m_err_node.
		/// </summary>
		protected int intattrvalue(XmlNode xn, string name, out bool error, numtype ntype)
		{
			error = false;
			try
			{
				int val = int.Parse(attrvalue(xn, name));
				error = chk_numtype(val, ntype);
				if (error == true)
					m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, name + ": invalid value " + val.ToString());
				return val;
			}
			catch (Exception ex)
			{
				error = true;
				m_verrors.RaiseVfyEvent(xn, eventcode.SEVERE, name + ": " + ex.Message);
			}
			return int.MinValue;
		}

		public static ArrayList nodesfrompath(XmlNode xn, string s, bool fail)
		{
			ArrayList alnodes;
			if (s != null)
				return nodesfrompath(xn, s.Split('/'), fail);
			else
			{
				alnodes = new ArrayList();
				alnodes.Add(xn);
				return alnodes; // return argument if search path is null
			}
		}
		/// <summary>
		/// Unlike findpath, follows every matching element at each level: the children of all nodes
		/// found so far are collected, so the result holds all nodes at the final depth. A level
		/// with no match throws or returns null according to fail, with the message built from the
		/// first node of the previous level.
		/// </summary>
		public static ArrayList nodesfrompath(XmlNode xn, string[] p, bool fail)
		{
			int dk, dx, dp;
			XmlNode cur;
			ArrayList alcurlist;
			ArrayList alnextlist = new ArrayList();
			alnextlist.Add(xn);
			for (dp = 0; dp <= p.Length - 1; ++dp)
			{
				alcurlist = new ArrayList();
				for (dx = 0; dx < alnextlist.Count; ++dx)
				{
					xn = (XmlNode)alnextlist[dx];
					for (xn = xn.FirstChild; xn != null; xn = xn.NextSibling)
					{
						if (xn.NodeType == XmlNodeType.Element && xn.Name == p[dp])
							alcurlist.Add(xn);
					}
				}
				if( alcurlist.Count <= 0 )
				{
					cur = (XmlNode)alnextlist[0];
					string path = "";
					while (cur != null)
					{
						path = cur.Name + "/" + path;
						cur = cur.ParentNode;
					}
					string instr = "";
					dk = dp;
					while (dk >= 0)
						instr = "/" + p[dk--] + instr;
					if (fail)
						throw new Exception("Path not found: " + path + "." + instr);
					else
						return null;
				}
				alnextlist = alcurlist;
			}
			return alnextlist;
		}

		/// <summary>
		/// Splits on ';' and trims each accepted piece in place; empty and repeated pieces are
		/// reported at m_err_node but stay in the returned array untrimmed.
		/// </summary>
		protected string[] splitkey(string s)
		{
			Hashtable h = new Hashtable();
			string[] arr;
			if (s == null)
				return new string[0];
			arr = s.Split(new char[] { ';' });
			for (int i = 0; i < arr.Length; ++i)
			{
				string t = arr[i].Trim();
				if (t == "")
					m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, "Empty key: " + s);
				else if (h.Contains(t))
					m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, "Duplicate key " + t + " in " + s);
				else
				{
					h.Add(t, null);
					arr[i] = t;
				}
			}
			return arr;
		}

		/// <summary>
		/// Returns first node in path starting at xn that end with 
		/// the array of path strings p. It finds a child of each node
		/// in the path and the next node should be child of the found node
		/// 1. node  must start with element type node
		/// 2. only first child nodes are checked for elements
		/// </summary>
		public static XmlNode testpath(XmlNode xn, string s)
		{
			// Non-throwing form of findpath: returns null when any step is missing.
			if (s != null)
				return findpath(xn, s.Split('/'), false);
			return xn;
		}
	}
}

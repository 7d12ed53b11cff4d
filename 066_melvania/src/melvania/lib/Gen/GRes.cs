/*
 * Locates embedded manifest resources by the end of their names and opens them as streams, keeping
 * one cached instance per assembly. Inst looks up that cache and otherwise constructs an instance,
 * whose constructor reads the resource names once and registers itself. The static ResourceStream
 * overloads just route through Inst.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Collections;



namespace melvania.lib.Gen
{
	/// <summary>
	/// Manages embedded resources usage
	/// </summary>
	public class GRes
	{
		protected static readonly Assembly ms_a = typeof(GRes).Module.Assembly;
		/// <summary>
		/// Must stay above Default, because static initializers run in text order and Default's
		/// constructor registers itself in this table.
		/// </summary>
		protected static Hashtable ms_ht=new Hashtable();

		public static readonly GRes Default 	= new GRes( ms_a );

		protected readonly Assembly  m_a;
		public Assembly  Assembly
		{
			get{ return  m_a; }
		}
		protected readonly string    [] m_names;
		public string    [] Names
		{
			get{ return  m_names; }
		}

		private void registerQ()
		{
			// The first instance for an assembly wins and a later one is not stored, so Inst keeps
			// returning that first instance.
			if( ms_ht.ContainsKey(Assembly))
				return;
			ms_ht.Add(Assembly, this);
		}
		public static GRes Inst(Type t)
		{
			if(null == t)
				return Default;
			return Inst(t.Assembly);
		}
		public static GRes Inst(Assembly a)
		{
			if(null == a)
				return Default;
			GRes res=(GRes) ms_ht[a];
			if(res == null)
				res=new GRes(a);
			return res;
		}
		protected GRes() : this(ms_a)
		{}
		protected GRes(Assembly a)
		{
			if(null == a)
			{
				a = typeof(GRes).Module.Assembly ;
			}
			m_a        = a;
			m_names = a.GetManifestResourceNames();
			registerQ();
		}
		public Stream ResourceStream(string resShortName)
		{
			if(resShortName==null) return null;
			int len=resShortName.Length;
			// Names are scanned in manifest order and the first suffix match wins, so "x.png"
			// would also match "box.png".
			foreach(string s in m_names)
			{
//match the end of the resource name, ignoring case
				if(s.Length>=len&&
					string.Compare(s,s.Length-len,resShortName,0,len,true)==0)
				{
					Stream rr=null;
					try
					{
						 rr= m_a.GetManifestResourceStream(s);
					}
					catch(Exception ex)
					{
						LogWin.TraceError(ex);
						// A failure is passed to LogWin.TraceError and the method then falls
						// through to return null.
						break;
					}
					return rr;
				}
			}
			return null;
		}
		public static Stream ResourceStream(Assembly ra, string resName)
		{
			Gen.GRes gr=Gen.GRes.Inst(ra);
			return gr.ResourceStream(resName);
		}
		public static Stream ResourceStream(Type ta, string resName)
		{
			Gen.GRes gr=Gen.GRes.Inst(ta);
			return gr.ResourceStream(resName);
		}
	}
}

/*
 * Collection of child parameter sections keyed by name, or by name#index when a section has an
 * index. A second table counts sections per bare name, so lookups and removals by bare name work
 * while that name is unique and throw when it is shared. Added sections are given this
 * collection's root, either directly or on a clone, so every member belongs to one tree. Add
 * groups loose parameters into sections created by the root, while NAdd stores a section that is
 * already built.
 */
using System;
using System.Collections;


using melvania.lib.Gen;

namespace melvania.lib.RSParm
{
	public class SubSections : ISubSections
	{
		/// <summary>
		/// Maps each key (name or name#index) to its section; m_sectCount below maps a bare name to
		/// the number of sections that carry it.
		/// </summary>
		private Hashtable m_sections = new Hashtable();
		private Hashtable m_sectCount = new Hashtable();
		private VParams m_root;
		public SubSections(VParams root)
		{
			m_root = root;
		}
		internal void SetRoot(VParams root) {
			m_root = root;
		}
		public SubSections() { }

		public string[] AllSections { get
		{
			string[] AllKeys = new string[m_sections.Count];
			m_sections.Keys.CopyTo(AllKeys, 0);
			return AllKeys;
		} }
		public void CopyTo(System.Array al, int idx)
		{
			m_sections.Values.CopyTo(al, idx);
		}

		public IVParams GetKey(string key)
		{
			return (IVParams)m_sections[key];
		}
		public int CountIndexes(string name)
		{
			if (m_sectCount.Contains(name))
			{
				return (int)m_sectCount[name];
			}
			else return 0;
		}
		/// <summary>
		/// A name with '#' after its first character is looked up as a full key. A bare name
		/// returns null when unknown and throws when several sections share it. Otherwise the bare
		/// key is tried first, then a scan finds a section whose Name matches, which reaches a lone
		/// indexed section.
		/// </summary>
		public IVParams this[string name]
		{
			get
			{
				if (name.IndexOf("#")>0)
				{
					return (IVParams)m_sections[name];
				}
				
				if (!m_sectCount.Contains(name))
				{
					return null;
				}
				else
				{
					if ((int)m_sectCount[name]==1) {
						if (m_sections.Contains(name)) return (IVParams)m_sections[name];
						foreach (IVParams s in m_sections.Values)
							if (name.Equals(s.Name)) return s;
						return null;
					} else throw new ApplicationException("Umbigous section identity: " + name);
				}
			}
		}

		public IVParams this[string name, string index]
		{
			get
			{
				return (IVParams)m_sections[GetKey(name, index)];
			}
		}

		public int Count { get { return m_sections.Count; } }

		#region ICollection Members

		public IEnumerator GetEnumerator()
		{
			return m_sections.Values.GetEnumerator();
		}

		public bool IsSynchronized
		{
			get { return m_sections.IsSynchronized; }
		}

		public Object SyncRoot
		{
			get { return m_sections.SyncRoot; }
		}

		#endregion

		#region ISubSections Members

		/// <summary>
		/// Example: ("Axis", "2") gives "Axis#2", while a null or empty index gives just "Axis".
		/// </summary>
		public static string GetKey(string name, string index)
		{
			if (index == null || index == "") return name;
			return name + "#" + index;
		}

		/// <summary>
		/// A parameter that is not a VParams goes into the section under its key, and the root's
		/// NewInstance creates that section if it is missing. A new VParams is cloned and re-rooted
		/// before it is stored. Unnamed parameters throw.
		/// </summary>
		public void Add( IParams pars)
		{
			string name = pars.Name;
			
			string kkk;
			
			if (pars is IVParams) {
				
				kkk = GetKey(name, ((IVParams)pars).Index);
			}
			else
			{
				kkk = name;
			}
			if (name == null)
				throw new ApplicationException("Unnamed Subsection cannot be added");
			if (GetKey(kkk) == null)
			{
				VParams pp = pars as VParams;
				if (pp == null)
				{
					VParams sect = m_root.NewInstance(kkk);
					sect.Add(pars);
					NAdd(sect);
				}
				else
				{
					pp = (VParams)pp.Clone();
					pp.SetRoot(m_root);
					NAdd(pp);
				}
			}
			else
			{
				((IParams)GetKey(kkk)).Add(pars);
			}
		}
		
		/// <summary>
		/// Counts the bare name before storing, and the key must be new because Hashtable.Add
		/// throws ArgumentException on a duplicate. A section with another root is re-rooted, which
		/// works only for VParams instances.
		/// </summary>
		public void NAdd(IVParams pars)
		{
			string name = pars.Name;
			if (name == null)
				throw new ApplicationException("Unnamed Subsection cannot be added");
			string kkk = GetKey(name, pars.Index);
			if (m_sectCount[name]==null)
			{
				m_sectCount[name]=1;
			}
			else
			{
				m_sectCount[name]=(int)m_sectCount[name]+1;
			}
			if (pars.Root == null || !pars.Root.Equals(m_root))
			{
				VParams x = pars as VParams;
				if (x == null)
					throw new ApplicationException("Invalid root for " + pars.Name);
				x.SetRoot(m_root);
			}
			m_sections.Add(kkk, pars);
		}
		public void NAdd(string name, string index)
		{
			VParams sect = m_root.NewInstance();
			sect.Name = name;
			sect.Index = index;
			NAdd(sect);
		}

		/// <summary>
		/// Matches sections by bare name in the other collection, so a name shared by several
		/// sections there throws. With fAll set, a missing counterpart also throws; otherwise it is
		/// skipped.
		/// </summary>
		public virtual void Update(ISubSections sections, bool fAll)
		{
			foreach (IParams p in m_sections.Values)
			{
				IParams ip = sections[p.Name];
				if (ip != null) {
					p.Update(sections[p.Name], fAll);
				} else if (fAll) {
					throw new Exception("Parameters cannot be updated");
				}
			}
		}
		/// <summary>
		/// Example: "Axis#2" removes that key and lowers the count for "Axis", dropping the entry
		/// at zero. A bare name is removed only when its count is 1, throws when shared and is
		/// ignored when unknown.
		/// </summary>
		public void Remove(string sectName)
		{
			string[] ss = sectName.Split('#');
			if (ss.Length==1)
			{
				if (!m_sectCount.Contains(sectName))
				{
					return;
				}
				else
				{
					int kk = (int)m_sectCount[sectName];
					if (kk==1)
					{
						m_sections.Remove(sectName);
						m_sectCount.Remove(sectName);
					} else throw new ApplicationException("Umbigous section identity: " + sectName);
				}
			} else
			{
				if (m_sections.Contains(sectName))
				{
					int kk = (int)m_sectCount[ss[0]];
					m_sections.Remove(sectName);
					kk--;
					if (kk==0) m_sectCount.Remove(ss[0]);
					else m_sectCount[ss[0]] = kk;
				}
			}
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Clones each section, copies its Role explicitly and re-adds it with NAdd, which rebuilds
		/// the name counts for the copy.
		/// </summary>
		public Object Clone()
		{
			SubSections n = new SubSections(m_root);
			foreach (VParams sect in m_sections.Values)
			{
				VParams xp = (VParams)sect.Clone();
				xp.Role = sect.Role;
				n.NAdd(xp);
			}
			return n;
		}

		public EnumByIndex[] GetAllIndexes(string name)
		{
			ArrayList al = new ArrayList();
			foreach (IVParams ivp in m_sections.Values)
			{
				if (ivp.Name.Equals(name))
				{
					al.Add(new EnumIx(ivp.Index,ivp));
				}
			}
			return (EnumByIndex[])al.ToArray(typeof(EnumByIndex));
		}
		protected class EnumIx : EnumByIndex
		{
			string nm;
			object ob;
			public EnumIx(string _nm, object _ob)
			{
				nm = _nm;
				ob = _ob;
			}
			public string PIndex { get { return nm; } }

			public object Value { get { return ob; } }
		}
		#endregion

	}
}

/*
 * Keeps the child sections of a VParams in a Hashtable keyed by name, or by "name#index" when a
 * section has an index. A second table counts how many sections share each plain name. Lookup by
 * plain name succeeds only when exactly one section carries that name, so NAdd and Remove must
 * keep the two tables in step. Sections are re-rooted to the owning root as they are added, and
 * enumeration, CopyTo and Count work over the section objects rather than the keys.
 */
using System;
using System.Collections;

namespace melvania.lib.RSParm
{
	/// <summary>
	/// collection of named parameter sections
	/// </summary>
	public class SubSections: ISubSections, ICloneable
	{
		public SubSections(VParams root)
		{
			m_root = root;
		}
		internal void SetRoot(VParams root)
		{
			m_root = root;
		}
		VParams m_root;
		Hashtable m_sections = new Hashtable();
		Hashtable m_sectCount = new Hashtable();
		public SubSections()
		{
		}
		public string[] AllSections
		{
			get
			{
				// Returns the hashtable keys, so indexed sections appear as "name#index", in no
				// defined order.
				string[] rv = new string[m_sections.Count];
				m_sections.Keys.CopyTo(rv, 0);
				return rv;
			}
		}
		public void CopyTo(Array al, int idx)
		{
			m_sections.Values.CopyTo(al, idx);
		}
		public IVParams GetKey(string key)
		{
			return (IVParams) m_sections[key];
		}
		/// <summary>
		/// A name that was never added gives 0 rather than throwing.
		/// </summary>
		public int CountIndexes(string name)
		{
			if(!m_sectCount.Contains(name))
				return 0;
			return (int) m_sectCount[name];
		}
		public IVParams this[string name]
		{
			get
			{
				// A '#' after the first character marks a full key, which is looked up directly.
				// Otherwise, with Ch#1 and Ch#2 present, the count for Ch is 2 and the lookup
				// throws. With only Ch#1 the count is 1, the key "Ch" misses, and the scan over
				// values finds the section by Name.
				if(name.IndexOf("#") > 0)
					return (IVParams) m_sections[name];
				if(!m_sectCount.Contains(name))
					return null;
				if((int) m_sectCount[name] == 1)
				{
					if(m_sections.Contains(name))
						return (IVParams) m_sections[name];
					foreach(IVParams s in m_sections.Values)
						if(name.Equals(s.Name))
							return s;
					return null;
				}
				throw new ApplicationException("Umbigous section identity: " + name);
			}
		}
		public IVParams this[string name, string index]
		{
			get
			{
				return (IVParams) m_sections[GetKey(name, index)];
			}
		}
		public int Count 
		{
			get
			{
				return m_sections.Count;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return m_sections.Values.GetEnumerator();
		}

		public bool IsSynchronized
		{
			get
			{
				return m_sections.IsSynchronized;
			}
		}
		public object SyncRoot
		{
			get
			{
				return m_sections.SyncRoot;
			}
		}
		/// <summary>
		/// A null or empty index gives the plain name; GetKey("Ch","2") gives "Ch#2".
		/// </summary>
		public static string GetKey(string name, string index)
		{
			if(index == null || index == "")
				return name;
			return name + "#" + index;
		}
		// add an independent section. It will be copied under this object's root
		public void Add(IParams pars)
		{
			// When a section already sits under the key, pars is merged into it. Otherwise a
			// non-VParams is copied into a new instance from the root, and a VParams is cloned and
			// re-rooted, so pars itself is never stored.
			string name = pars.Name;
			string key;
			if(pars is IVParams)
			{
				key = GetKey(name, ((IVParams) pars).Index);
			}
			else
				key = name;
			if(name == null)
				throw new ApplicationException("Unnamed Subsection cannot be added");
			IVParams v = GetKey(key);
			if(v == null)
			{
				VParams c = pars as VParams;
				if(c == null) // not a VParams
				{
					VParams s = m_root.NewInstance(key);
					s.Add(pars);
					NAdd(s);
				}
				else
				{
					c = (VParams) c.Clone();
					c.SetRoot(m_root);
					NAdd((IVParams) c);
				}
			}
			else
				((IParams) GetKey(key)).Add(pars);
		}
		public void NAdd(IVParams pars)
		{
			string name = pars.Name;
			if(name == null)
				throw new ApplicationException("Unnamed Subsection cannot be added");
			// not checked, so can contain reduntant information
			string key = GetKey(name, pars.Index);
			// Counts sections per plain name; the name indexer and Remove rely on these counts.
			if(m_sectCount[name] == null)
				m_sectCount[name] = 1;
			else
				m_sectCount[name] = (int) m_sectCount[name] + 1;
			// A section from another tree is moved to this root. Only a VParams can be re-rooted,
			// so any other IVParams with a foreign root is rejected.
			if(pars.Root == null || !pars.Root.Equals(m_root))
			{
				VParams pv = pars as VParams;
				if(pv == null)
					throw new ApplicationException("Invalid root for " + pars.Name);
				pv.SetRoot(m_root);
			}
			// Hashtable.Add throws ArgumentException if the key is already present.
			m_sections.Add(key, pars);
		}
		public void NAdd (string name, string index)
		{
			// Creates an empty section through the root's NewInstance and registers it by name and
			// index like any other.
			VParams pv = m_root.NewInstance();
			pv.Name = name;
			pv.Index = index;
			NAdd(pv);
		}
		/// <summary>
		/// Walks only this collection's sections, matching each by name and index in the other
		/// collection. With fAll set, a section missing there throws; sections found only in the
		/// other collection are ignored.
		/// </summary>
		public virtual void Update(ISubSections sections, bool fAll)
		{
			foreach(IVParams p in m_sections.Values)
			{
				// Matches by name and index.
				IVParams p1 = sections[p.Name, p.Index];
				if(p1 != null)
					p.Update(p1, fAll);
				else if(fAll)
					throw new Exception("Parameters cannot be updated");
			}
		}
		public void Remove(string sectName)
		{
			// A plain name is removed only when it is the single section with that name, and
			// unknown names are ignored. An indexed key lowers the name count and drops the count
			// entry when it reaches zero.
			string [] names = sectName.Split('#');
			if(names.Length == 1)	// simple name
			{
				if(!m_sectCount.Contains(sectName))
					return;
				if((int) m_sectCount[sectName] == 1)
				{
					if(!m_sections.Contains(sectName))
						return;
					m_sections.Remove(sectName);
					m_sectCount.Remove(sectName);
				}
				else
					throw new ApplicationException("Umbigous section identity: " + sectName);
			}
			else	// with index
			{
				if(!m_sections.Contains(sectName))
					return;
				int n = (int) m_sectCount[names[0]];
				m_sections.Remove(sectName);
				n--;
				if(n == 0)
					m_sectCount.Remove(names[0]);
				else
					m_sectCount[names[0]] = n;
			}
		}
		public object Clone()
		{
			// Deep copy: each section is cloned, its Role copied explicitly, and added through
			// NAdd, which re-roots it if the clone's root differs.
			SubSections s = new SubSections(m_root);
			foreach(VParams p in m_sections.Values)
			{
				VParams v = (VParams) p.Clone();
				v.Role = p.Role;
				s.NAdd(v);
			}
			return s;
		}
		/// <summary>
		/// Pairs a section's index with the section itself for GetAllIndexes.
		/// </summary>
		protected class EnumIx: EnumByIndex
		{
			string nm;
			object ob;
			public EnumIx(string _nm, object _ob)
			{
				nm = _nm;
				ob = _ob;
			}
			#region ByIndex Members

			public string PIndex
			{
				get
				{
					return nm;
				}
			}

			public object Value
			{
				get
				{
					return ob;
				}
			}

			#endregion
		}

		public EnumByIndex[] GetAllIndexes(string name)
		{
			ArrayList ar = new ArrayList();
			// Collects every section whose Name equals name, in hashtable order, which is not
			// defined.
			foreach(IVParams v in m_sections.Values)
				if(v.Name.Equals(name))
					ar.Add(new EnumIx(v.Index, v));
			return (EnumByIndex[]) ar.ToArray(typeof(EnumByIndex));
		}
	}

	public interface EnumByIndex
	{
		string PIndex { get; }
		object Value { get; }
	}
}

/*
 * Keyed store of named subsections: each is filed under its name, or under "name#index" when it
 * has an index, while m_sectCount tracks how many sections share each bare name. Lookup or removal
 * by a bare name works only when exactly one section carries it, and throws when several do. Add
 * either merges into an existing section or clones or wraps the input and passes it to NAdd, which
 * updates the count and rebinds the section to this collection's root.
 */
using System;
using System.Collections;

namespace melvania.lib.RSParm
{
	/// <summary>
	/// strongly typed collection of named parameter subsections
	/// </summary>
	public class SubSections: ISubSections
	{
	
		VParams				m_root;
		Hashtable			m_sections = new Hashtable();
		/// <summary>
		/// Keyed by bare name; an entry is removed when its count reaches zero.
		/// </summary>
		Hashtable			m_sectCount = new Hashtable();	//number of such sections (sect#n+)

		public SubSections(VParams root)
		{
			m_root = root;
		}

		internal void SetRoot(VParams root)
		{
			m_root = root;
		}
		
		public SubSections() {}

		//work with Subsection names
		public string[]	AllSections
		{
			get
			{
				string[] a = new string[m_sections.Count];
				m_sections.Keys.CopyTo(a, 0);
				return a;
			}
		}

		public void CopyTo (Array al, int idx)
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
				return (int)m_sectCount[name];
			else
				return 0;
		}

		public IVParams this [string name]
		{
			get
			{
				// A '#' after the first character marks a full key, which is looked up directly.
				if (name.IndexOf("#") > 0)
					return (IVParams)m_sections[name];

				if (!m_sectCount.Contains(name))
					return null;
				// With a count of one the bare name itself is used as the key, so only a section
				// stored without an index is found here.
				if ((int)m_sectCount[name] == 1)
					return (IVParams)m_sections[name];
				else throw new ApplicationException("Umbigous section identity: " + name);
			}
		}

		public IVParams this [string name, string index]
		{
			get
			{
				return (IVParams)m_sections[GetKey(name, index)];
			}
		}

		public int Count {get{return m_sections.Count;}}

		public IEnumerator GetEnumerator()
		{
			return m_sections.Values.GetEnumerator();
		}

		public bool IsSynchronized {get{return m_sections.IsSynchronized;}}
		public object SyncRoot {get{return m_sections.SyncRoot;}}

		/// <summary>
		/// For example, "sect" with index "2" gives "sect#2", and a null or empty index gives
		/// "sect".
		/// </summary>
		public static string GetKey (string name, string index)
		{
			if (index == null || index == "")
				return name;
			return name + "#" + index;
		}

		public void Add(IParams pars)	//add new section or updates existing
		{
			string name = pars.Name;
			string key;

			if (pars is IVParams)
				key = GetKey(name, ((IVParams)pars).Index);
			else key = name;

			if (name == null)
				throw new ApplicationException ("Unnamed Subsection cannot be added");
			
			// An existing section with this key takes in the new data through its own Add.
			if (GetKey(key) == null)		//if new one
			{
				if (pars is VParams == false)
				{
					// Input that is not a VParams is wrapped in a fresh instance from the root,
					// named by the key, so the stored section shares the root.
					VParams v = m_root.NewInstance(key);
					v.Add(pars);
					NAdd(v);
				}
				else
				{
					VParams v = (VParams)((VParams)pars).Clone();
					v.SetRoot(m_root);
					NAdd(v);
				}
			}
			else
				((IParams)GetKey(key)).Add(pars);
		}

		public void NAdd(IVParams pars)		//add new section (should be unique, indexed)
		{
			string nm = pars.Name;
			if (nm == null)
				throw new ApplicationException ("Unnamed Subsection cannot be added");

			string key = GetKey(nm, pars.Index); 

			// Counts by bare name, so "sect#1" and "sect#2" both add to the count for "sect".
			if (m_sectCount[nm] == null)
				m_sectCount[nm] = 1;
			else
				m_sectCount[nm] = (int)m_sectCount[nm]+1;

			// Only a VParams can be rebound to this root; other implementations with a different
			// root are rejected.
			if (pars.Root == null || !pars.Root.Equals(m_root))
			{
				if (pars is VParams == false)
					throw new ApplicationException ("Invalid root for " + pars.Name);
				((VParams)pars).SetRoot(m_root);
			}

			// Hashtable.Add throws ArgumentException if the key is already present.
			m_sections.Add(key, pars);
		}

		public void NAdd (string name, string index)
		{
			VParams v = m_root.NewInstance();
			v.Name = name;
			v.Index = index;
			NAdd(v);
		}

		public virtual void Update(ISubSections sections, bool fAll)
		{
			foreach(IParams s1 in m_sections.Values)
			{
				// Matching uses the full key, so indexed sections are looked up directly.
				string key = (s1 is IVParams) ? GetKey(s1.Name, ((IVParams)s1).Index) : s1.Name;
				IParams s2 = sections[key];
				if (s2 != null)
					s1.Update(s2, fAll);	
				else if (fAll)
					throw new Exception ("Parameters cannot be updated");
			}
		}

		//delete section
		public void Remove(string sectName)
		{
			string[] str = sectName.Split('#');

			if (str.Length == 1)
			{
				// A bare name that is absent is ignored, and one present more than once throws.
				if (!m_sectCount.Contains(sectName))
					return;
				if ((int)m_sectCount[sectName] == 1)
				{
					m_sections.Remove(sectName);
					m_sectCount.Remove(sectName);
				}
				else throw new ApplicationException ("Umbigous section identity: " + sectName);
				return;
			}
			
			if (m_sections.Contains(sectName))		//if exists
			{
				// Example: with two "sect" sections, removing "sect#1" drops the count to 1, and
				// removing "sect#2" after it deletes the count entry.
				int count = (int)m_sectCount[str[0]];
				m_sections.Remove(sectName);		//shrink
				count --;
				if (count == 0)
					m_sectCount.Remove(str[0]); 
				else
					m_sectCount[str[0]] = count;
			}
		}

		//structural methods
		public object Clone()
		{
			SubSections obj = new SubSections(m_root);

			foreach(VParams s in m_sections.Values)
			{
				VParams p = (VParams)s.Clone();
				// Role is copied explicitly after cloning, and NAdd then rebinds the copy to this
				// collection's root.
				p.Role = s.Role;
				obj.NAdd(p);
			}
			return obj;
		}

		public EnumByIndex[] GetAllIndexes(string name)
		{
			ArrayList a = new ArrayList();
			// Linear scan over all sections in hashtable order, matching on the bare name.
			foreach(IVParams p in m_sections.Values)
				if (p.Name.Equals(name))
					a.Add(new EnumIx(p.Index, p));
			return (EnumByIndex[])a.ToArray(typeof(EnumByIndex));
		}

		protected class EnumIx : EnumByIndex
		{
			string nm;
			object ob;
			public EnumIx(string _nm, object _ob)
			{
				nm = _nm; ob = _ob;
			}
			public string PIndex {get{return nm;}}
			public object Value {get{return ob;}}
		}
	}
}

/*
 * Keeps an in-memory table of mesh records keyed by string, each with a display name, a visibility
 * flag and a MeshStatus, and answers IMLVInfoProvider queries from it. The User* methods change
 * the stored record and return the new value. Lookups by key go through getMI, which yields null
 * for an unknown key, so the per-key members then throw. Subclasses can override any member or
 * IsVisible on the record.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace melvania.lib.GUIInterfaces {

	public class MLVInfoProvider : IMLVInfoProvider {
		public class MI {
			string m_key;
			string m_name;
			protected bool m_bVis;
			MeshStatus m_sta;

			/// <summary>
			/// A record built from a key alone starts hidden, with Unknown status and a null Name.
			/// </summary>
			public MI(string key)
				: this(key, false, MeshStatus.Unknown) {
			}

			public MI(string key, bool bVis, MeshStatus sta) {
				m_key = key;
				m_bVis = bVis;
				m_sta = sta;
			}

			public string Key { get { return m_key; } }
			public string Name { get { return m_name; } set { m_name = value; } }
			public virtual bool IsVisible {
				get { return m_bVis; }
				set { m_bVis = value; }
			}
			public MeshStatus Status { get { return m_sta; } set { m_sta = value; } }
		}

		protected Hashtable m_ht;

		protected void addMI(MI mi) {
			// Hashtable.Add throws when the key is already present, so keys stay unique.
			m_ht.Add(mi.Key, mi);
		}

		protected MI getMI(string key) {
			return m_ht[key] as MI;
		}

		public MLVInfoProvider() {
			m_ht = new Hashtable();
		}

		public virtual string[] DataColumns { get { return null; } }

		/// <summary>
		/// Returns a sorted copy of the keys, so the caller's order does not depend on hash order.
		/// </summary>
		public virtual string[] MeshKeys {
			get {
				int n = m_ht.Count;
				ArrayList al = new ArrayList(m_ht.Keys);
				al.Sort();
				string[] ss = new string[n];
				n = 0;
				foreach(string s in al)
					ss[n++] = s;
				return ss;
			}
		}

		public virtual MeshStatus GetStatus(string key) {
			return getMI(key).Status;
		}
		public virtual bool IsVisible(string key) {
			return getMI(key).IsVisible;
		}
		public virtual string GetToolTip(string key) {
			return getMI(key).Name;
		}

		public virtual MenuItem[] OnContextMenu(params string[] keys) {
			return null;
		}
		/// <summary>
		/// Returns the current name first, then the first four "key.NNN" names that differ from it.
		/// For key "m" and name "m.001", the result is m.001, m.000, m.002, m.003, m.004.
		/// </summary>
		public virtual string[] OnSceneSubstitute(string key) {
			MI mi = getMI(key);
			string name = mi.Name;
			string[] ss = new string[5];
			ss[0] = name;
			for(int i = 0, j = 1; j < ss.Length; ++i) {
				string s = key + "." + i.ToString("000");
				if(s == name)
					continue;
				ss[j++] = s;
			}

			return ss;
		}

		public virtual bool UserChangeVisible(string key) {
			MI mi = getMI(key);
			return mi.IsVisible = !mi.IsVisible;
		}

		public virtual bool UserSetVisible(string key, bool newVis) {
			MI mi = getMI(key);
			return mi.IsVisible = newVis;
		}

		/// <summary>
		/// Cycles Fixed to Movable to Excluded and back to Fixed. Unknown moves to Excluded.
		/// </summary>
		public virtual MeshStatus UserChangeStatus(string key) {
			MI mi = getMI(key);
			MeshStatus sta = MeshStatus.Unknown;
			switch(mi.Status) {
				case MeshStatus.Fixed:
					sta = MeshStatus.Movable;
					break;
				case MeshStatus.Movable:
					sta = MeshStatus.Excluded;
					break;
				case MeshStatus.Excluded:
					sta = MeshStatus.Fixed;
					break;
				case MeshStatus.Unknown:
					sta = MeshStatus.Excluded;
					break;
			}
			return mi.Status = sta;
		}

		public virtual MeshStatus UserSetStatus(string key, MeshStatus newSta) {
			MI mi = getMI(key);
			MeshStatus oldSta = mi.Status;
			// Unknown is not accepted as a target, so the old status stays and is returned.
			if(newSta == MeshStatus.Unknown)
				return oldSta;
			return mi.Status = newSta;
		}

		public virtual bool UserMeshRemove(string key) {
			m_ht.Remove(key);
			return true;
		}
		public virtual string UserMeshAdd() {
			// Probes from the current count upward for the first free "mesh-NN". With mesh-00,
			// mesh-01 and mesh-03 stored, it tries mesh-03 and then takes mesh-04.
			int i = m_ht.Count;
			string key;
			for(; ; ++i) {
				key = "mesh-" + i.ToString("00");
				if(!m_ht.ContainsKey(key))
					break;
			}
			// A new mesh starts hidden and Fixed, named after its key with suffix ".000".
			MI mi = new MI(key, false, MeshStatus.Fixed);
			mi.Name = key + ".000";
			addMI(mi);
			return key;
		}

		public virtual bool UserSceneChange(string key, string newName) {
			// Only names that start with the mesh key are accepted. Others leave the record
			// unchanged and return false.
			if(newName.StartsWith(key)) {
				getMI(key).Name = newName;
				return true;
			}
			return false;
		}
	}
}

/*
 * Keeps markers in a table keyed by name and keeps a list of registered viewers in step with it:
 * each add, remove or reported change goes to every viewer, and a newly registered viewer is first
 * sent every marker already held. Load methods read markers through MarkerIO and replace any
 * marker already held under the same name, so viewers see a removal followed by an addition. Save
 * methods hand a flat list of all markers back to MarkerIO. A shared instance is exposed as
 * Default.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using norlania.lib.math.geom;
using melvania.processing.markers.io;

namespace melvania.processing.markers
{
	/// <summary>
	/// Manages a collection of Markers that are shared by a number of views.
	/// </summary>
	public class Markers
	{
		/// <summary>
		/// Registered IMarkerViewer objects, notified in registration order.
		/// </summary>
		private ArrayList m_mvs;
		/// <summary>
		/// Marker name to Marker; names are unique, so AddMarker refuses a second marker under a
		/// name already held.
		/// </summary>
		private Hashtable m_htm;
        public void UpdateViews()
        {
            // Every held marker is sent again as an addition to every viewer, including markers
            // the viewers already hold.
            foreach(Marker m in m_htm.Values)
            {
                foreach (IMarkerViewer mv in m_mvs)
                {
                    mv.OnMarkerAdded(m);
                }
            }
        }
        public Markers()
		{
			m_htm=new Hashtable();
			m_mvs=new ArrayList();
		}
		public int Count {get{return m_htm.Count;}}
		public ICollection Values{get {return m_htm.Values;}}
		public void Clear()
		{
            // Keys are copied first because removing from the Hashtable while enumerating its Keys
            // would invalidate the enumerator; going through RemoveMarker gives each viewer an
            // OnMarkerRemoved call for every marker.
            List<string> todel = new List<string>();
            foreach (string m in m_htm.Keys) todel.Add(m);
            foreach (string m in todel) RemoveMarker(m);
		}
		

        public bool ContainsKey(string n)
        {
            return m_htm.ContainsKey(n);
        }
        public void SaveXml(string fn)
        {
            MarkerIO.SaveFileXml(fn, ToList());
        }
        public void Save(string fn, string[] head, bool qxyz)
        {
            MarkerIO.SaveFile(fn, ToList(), head, qxyz);
        }
        public void SaveTopo(string fn)
        {
            MarkerIO.SaveTopo(fn, ToList(), 1, true, "\t");
        }
        public void LoadFromList(List<MarkerAA> mm)
        {
            if (mm == null) return;

            foreach (MarkerAA m in mm)
            {
                // A marker already held under this name is removed first, so the loaded one
                // replaces it; if the list itself repeats a name, the later entry wins.
                if (m_htm.ContainsKey(m.Name)) RemoveMarker(m.Name);
                Marker mark = new Marker(m);
                AddMarker(mark);
            }
        }
        public void LoadFromArray(MarkerAA[] mm)
        {
           if (mm == null) return;
            foreach (MarkerAA m in mm)
            {
                if (m_htm.ContainsKey(m.Name)) RemoveMarker(m.Name);
                Marker mark = new Marker(m);
                AddMarker(mark);
            }
        }
        public List<MarkerAA> ToList()
        {
            List<MarkerAA> ret = new List<MarkerAA>();
            // Order follows Hashtable enumeration, which is unspecified.
            foreach (Marker marker in m_htm.Values) ret.Add(marker);
            return ret;
        }
        public void LoadXml(string fn)
        {
            LoadFromList(MarkerIO.ReadFileXml(fn));
        }
        public void Load(string fn)
        {
            LoadFromList(MarkerIO.ReadFile(fn));
        }
        public void Load(string fn,int scale,out bool setUnits)
        {
            LoadFromList(MarkerIO.ReadFile(fn,scale,out setUnits));
        }
		public ArrayList Viewers{get {return m_mvs;}}
		
		public void AddViewer(IMarkerViewer iv)
		{
			m_mvs.Add(iv);
			// Existing markers are replayed so the new viewer starts with the same contents as the
			// table.
			foreach(Marker m in m_htm.Values)
			{
				iv.OnMarkerAdded(m);
			}
		}
		
		public void RemoveViewer(IMarkerViewer iv)
		{
			m_mvs.Remove(iv);
		}
		
		public bool AddMarker(Marker m)
		{
			// On a duplicate name nothing is stored and no viewer is notified.
			if (m_htm.ContainsKey(m.Name))return false;
			m_htm.Add(m.Name,m);
			foreach(IMarkerViewer iv in m_mvs)
			{
				iv.OnMarkerAdded(m);
			}
            
			return true;
		}

		public bool RemoveMarker(string name)
		{
			if (!m_htm.ContainsKey(name))return false;
			Marker m=(Marker)m_htm[name];
			m_htm.Remove(name);
			foreach(IMarkerViewer iv in m_mvs)
			{
				iv.OnMarkerRemoved(m);
			}
            return true;
		}
		
		public Marker this[string name]
		{
			// An unknown name yields null rather than throwing.
			get{return (m_htm.ContainsKey(name)?((Marker)m_htm[name]):null);}
		}
		
		public bool MarkerChanged(Marker m)
		{
			// Only the name is checked, not that m is the stored instance; an unknown name returns
			// false with no notification.
			if (!m_htm.ContainsKey(m.Name))return false;
			foreach(IMarkerViewer iv in m_mvs)
				iv.OnMarkerChanged(m);
            return true;
		}
        /// <summary>
        /// Scale and rotations of all markers
        /// </summary>
        public void Convert(double scale,double[,]matr,bool dir)
        {
            // Each marker is changed in place; this method itself sends no viewer notification.
            foreach (Marker m in m_htm.Values)
            {
                m.Convert(scale, matr, dir);
            }
        }
        public string[] Names
        {
            get
            {
                // Order matches Hashtable enumeration, as in ToList.
                int n = m_htm.Count;
                int i=0;
                string []ret = new string[n];
                foreach (string s in m_htm.Keys) ret[i++] = s;
                return ret;
            }
        }
		
		// --- static
		
		public static Markers Default=new Markers();
	};
}

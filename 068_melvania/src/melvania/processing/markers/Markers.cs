/*
 * Keeps markers in a table keyed by name and tells each registered viewer when a marker is added,
 * removed or changed. Additions and removals go through AddMarker and RemoveMarker, so viewers
 * hear of each one. Loading from a list, an array or a file first removes any marker with the same
 * name and then adds the new one. Saving hands MarkerIO a snapshot list of the stored markers.
 * Marker extends MarkerAA with a 2D position, kept both as integers and as doubles, two drawing
 * matrices and a Sync flag. The position and matrix setters clear that flag.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using norlania.lib.math.geom;
using melvania.processing.markers.io;

namespace melvania.processing.markers
{
	public class Markers
	{
        /// <summary>
        /// Calls OnMarkerAdded for every stored marker on every registered viewer. OnMarkerRemoved
        /// is not sent first, so a viewer that already shows a marker is told about it again.
        /// </summary>
        public void UpdateViews()
        {
            IEnumerator _i_en = m_htm.Values.GetEnumerator();
            while (_i_en.MoveNext())
            {
                Marker _m = (Marker)_i_en.Current;
                foreach (IMarkerViewer _iv in m_mvs)
                    _iv.OnMarkerAdded(_m);
            }
        }
		public Markers()
		{
			m_htm = new Hashtable();
            m_mvs = new ArrayList();
		}

		/// <summary>
		/// Maps Marker.Name to its Marker. Names are unique because AddMarker refuses a name that
		/// is already stored.
		/// </summary>
		Hashtable m_htm;
        /// <summary>
        /// Registered IMarkerViewer objects, notified in the order they were added.
        /// </summary>
        ArrayList m_mvs;

		public int Count
		{
			get
			{
				return m_htm.Count;
			}
		}

		/// <summary>
		/// This is the hashtable's live value collection, not a copy. Adding or removing markers
		/// while a caller enumerates it makes the enumeration throw.
		/// </summary>
		public ICollection Values
		{
			get
			{
				return m_htm.Values;
			}
		}

		public void Clear()
		{
            // The keys are copied first because RemoveMarker changes the hashtable, and removing
            // entries while enumerating Keys would throw. Each removal still sends OnMarkerRemoved
            // to the viewers.
            var keys = new List<string>();
			foreach (string _key in m_htm.Keys)
                keys.Add(_key);
            foreach (string _key in keys)
                RemoveMarker(_key);
		}

        public bool ContainsKey(string n)
        {
            return m_htm.ContainsKey(n);
        }

		public void SaveXml(string fn)
		{
			MarkerIO.SaveFileXml(fn,ToList());
		}

        public void Save(string fn, string[] head, bool qxyz)
        {
            MarkerIO.SaveFile(fn, ToList(), head, qxyz);
        }

        public void SaveTopo(string fn)
        {
            MarkerIO.SaveTopo(fn, ToList(), 1.0, true, "\t");
        }

        /// <summary>
        /// A null list is ignored. A marker with the same name is removed first, because AddMarker
        /// refuses duplicates, so viewers see Removed and then Added. If one name appears twice in
        /// the list, the later entry wins. Each entry is wrapped in a new Marker through the copy
        /// constructor, so its Sync flag starts false.
        /// </summary>
        public void LoadFromList(List<MarkerAA> mm)
        {
            if (mm == null)
                return;
            foreach (MarkerAA ma in mm)
            {
                if (m_htm.ContainsKey(ma.Name))
                    RemoveMarker(ma.Name);
                Marker m = new Marker(ma);
                AddMarker(m);
            }
        }

        /// <summary>
        /// Same replace-by-name behaviour as LoadFromList, but for an array.
        /// </summary>
        public void LoadFromArray(MarkerAA[] mm)
        {
            if (mm == null)
                return;
            foreach (MarkerAA ma in mm)
            {
                if (m_htm.ContainsKey(ma.Name))
                    RemoveMarker(ma.Name);
                Marker m = new Marker(ma);
                AddMarker(m);
            }
        }

        /// <summary>
        /// The stored Marker objects are added as they are, not copied, since Marker is a MarkerAA.
        /// Their order follows hashtable enumeration.
        /// </summary>
        public List<MarkerAA> ToList()
        {
            List<MarkerAA> mm = new List<MarkerAA>();
            foreach (Marker m in m_htm.Values)
                mm.Add(m);
            return mm;
        }

        public void LoadXml(string fn)
		{
            LoadFromList(MarkerIO.ReadFileXml(fn));
		}

		public void Load(string fn)
		{
            LoadFromList(MarkerIO.ReadFile(fn));
		}

        public void Load(string fn, int scale, out bool setUnits)
        {
            LoadFromList(MarkerIO.ReadFile(fn, scale, out setUnits));
        }
		/// <summary>
		/// Returns the internal list itself. A viewer added straight to it does not get the initial
		/// OnMarkerAdded replay that AddViewer sends.
		/// </summary>
		public ArrayList Viewers
		{
			get
			{
				return m_mvs;
			}
		}

		/// <summary>
		/// A new viewer is sent every existing marker at once, so it starts in step with the
		/// collection. There is no duplicate check, so a viewer registered twice is notified twice.
		/// </summary>
		public void AddViewer(IMarkerViewer iv)
		{
			m_mvs.Add(iv);
			foreach (Marker m in m_htm.Values)
				iv.OnMarkerAdded(m);
		}

		public void RemoveViewer(IMarkerViewer iv)
		{
			m_mvs.Remove(iv);
		}

		/// <summary>
		/// When the name is already present, returns false, keeps the stored marker and notifies
		/// nobody.
		/// </summary>
		public bool AddMarker(Marker m)
		{
			if (m_htm.ContainsKey(m.Name))
				return false;
			m_htm.Add(m.Name,m);
			foreach (IMarkerViewer iv in m_mvs)
				iv.OnMarkerAdded(m);
			return true;
		}

		public bool RemoveMarker(string name)
		{
			if (!m_htm.ContainsKey(name))
				return false;
			// The marker is fetched before removal so that viewers receive the object that left
			// the table.
			Marker m = (Marker) m_htm[name];
			m_htm.Remove(name);
			foreach (IMarkerViewer mv in m_mvs)
				mv.OnMarkerRemoved(m);
			return true;
		}

		/// <summary>
		/// Returns null for an unknown name.
		/// </summary>
		public Marker this[string name]
		{
			get
			{
				if (!m_htm.ContainsKey(name))
					return null;
				return (Marker) m_htm[name];
			}
		}

		/// <summary>
		/// Only the name is checked, not whether m is the stored instance. Marker's setters do not
		/// notify anyone, so callers must call this after changing a marker for viewers to update.
		/// </summary>
		public bool MarkerChanged(Marker m)
		{
			if (!m_htm.ContainsKey(m.Name))
				return false;
			foreach (IMarkerViewer mv in m_mvs)
				mv.OnMarkerChanged(m);
			return true;
		}

		/// <summary>
		/// Transforms each marker in place. No viewer notification is sent.
		/// </summary>
		public void Convert(double scale, double[,] matr, bool dir)
		{
			foreach (Marker m in m_htm.Values)
				m.Convert(scale,matr,dir);
		}

        /// <summary>
        /// A new array of the current keys on each call, in hashtable order.
        /// </summary>
        public string[] Names
        {
            get
            {
                int cnt = m_htm.Count;
                int i = 0;
                string[] Names = new string[cnt];
                foreach (string _key in m_htm.Keys)
                    Names[i++] = _key;
                return Names;
            }
        }

        /// <summary>
        /// A shared instance, created when the type is first used.
        /// </summary>
        public static Markers Default = new Markers();
	}

    public class Marker : MarkerAA
    {
        /// <summary>
        /// The integer and double forms of the 2D position are kept consistent by the Pt2D and
        /// FPoint setters.
        /// </summary>
        System.Drawing.Point m_pt2D;

        double[,] mdrawUV;

        /// <summary>
        /// Stored as an ARGB integer in the base IColor field.
        /// </summary>
        public System.Drawing.Color Color
        {
            get
            {
                return System.Drawing.Color.FromArgb(IColor);
            }
            set
            {
                IColor = value.ToArgb();
            }
        }

        double[,] mdraw2D;

        VD2 fPoint;

        /// <summary>
        /// Set true by the name-only constructor and the constructors that take a 2D and a 3D
        /// point. The position and matrix setters clear it, and afterwards only the Sync setter can
        /// raise it again.
        /// </summary>
        bool m_Sync;

        public Marker(MarkerAA aa)
            : base()
        {
            // The base is built empty and then filled by CopyTo. The 2D position and the matrices
            // keep their default values.
            aa.CopyTo(this);
            m_Sync = false;
        }

        public Marker(string name)
            : base(name, 0.0, 0.0, 0.0, MarkerType.Unknown)
        {
            m_Sync = true;
        }
        public Marker(string name, System.Drawing.Point pt)
            : base(name, 0.0, 0.0, 0.0, MarkerType.Unknown)
        {
            this.Pt2D = pt;
            m_Sync = false;
        }

        public Marker(string name, VD2 pt)
            : base(name, 0.0, 0.0, 0.0, MarkerType.Unknown)
        {
            FPoint = pt;
            m_Sync = false;
        }

        public Marker(string name, VD3 pt)
            : base(name, pt.X, pt.Y, pt.Z, MarkerType.Unknown)
        {
            m_Sync = false;
        }

        public Marker(string name, System.Drawing.Point pt, VD3 pt3D)
            : base(name, pt3D.X, pt3D.Y, pt3D.Z, MarkerType.Unknown)
        {
            Pt2D = pt;
            // This must come after the Pt2D assignment, because that setter clears the flag.
            m_Sync = true;
        }

        public Marker(string name, VD2 pt, VD3 pt3D)
            : base(name, pt3D.X, pt3D.Y, pt3D.Z, MarkerType.Unknown)
        {
            FPoint = pt;
            // This must come after the FPoint assignment, because that setter clears the flag.
            m_Sync = true;
        }

        public bool Sync
        {
            get
            {
                return m_Sync;
            }
            set
            {
                m_Sync = value;
            }
        }

        public VD3 Pt3D
        {
            get
            {
                return Point3D;
            }
            set
            {
                Point3D = value;
                m_Sync = false;
            }
        }

        public System.Drawing.Point Pt2D
        {
            get
            {
                return m_pt2D;
            }
            set
            {
                m_pt2D = value;
                // The integer point is widened to doubles exactly, so FPoint always matches Pt2D
                // after this setter.
                fPoint = new VD2(value.X, value.Y);
                m_Sync = false;
            }
        }

        public VD2 FPoint
        {
            get
            {
                return fPoint;
            }
            set
            {
                fPoint = value;
                // The cast truncates toward zero: 2.7 becomes 2 and -2.7 becomes -2.
                m_pt2D = new System.Drawing.Point((int)(value.X), (int)(value.Y));
                m_Sync = false;
            }
        }

        public double[,] MDrawUV
        {
            get
            {
                return mdrawUV;
            }
            set
            {
                mdrawUV = value;
                // MDraw2D is dropped whenever the UV matrix changes, so it has to be set again
                // afterwards.
                mdraw2D = null;
                m_Sync = false;
            }
        }

        /// <summary>
        /// A null argument is ignored and the current matrix stays. Otherwise the values are copied
        /// into a double matrix of the same size and stored through MDrawUV, which also resets
        /// MDraw2D.
        /// </summary>
        public void SetDrawUV(int[,] mdraw)
        {
            if (mdraw != null)
            {
                double[,] _mdraw = new double[mdraw.GetLength(0), mdraw.GetLength(1)];
                for (int i1 = 0; i1 < mdraw.GetLength(0); i1++)
                    for (int i2 = 0; i2 < mdraw.GetLength(1); i2++)
                        _mdraw[i1, i2] = mdraw[i1, i2];
                MDrawUV = _mdraw;
            }
        }

        public double[,] MDraw2D
        {
            get
            {
                return mdraw2D;
            }
            set
            {
                mdraw2D = value;
                m_Sync = false;
            }
        }
    }
}

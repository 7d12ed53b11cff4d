/*
 * Markers tab that lists the markers of Markers.Default once RegisterViewer has added it as their
 * viewer. The viewer callbacks add, remove or refresh rows matched by name, always on the UI
 * thread. Set Areas hands the shared markers and a half size to m_mai_call, and SyncUp and
 * SyncDown keep that half size in the preferences.
 */
using System;
using System.Windows.Forms;
using melvania.lib.RSParm;
using melvania.processing.markers;

namespace RalvivikExpressLite
{
	/// <summary>
	/// The Markers tab: the markers of the scan (Markers.Default) with their type, status and
	/// quality, picking markers on the 2D view, and scanning areas around the markers.
	/// </summary>
	public class MainMarkersControl : UserControl, IMarkerViewer
	{
		private TabControl m_views;
		private ListView m_list;
		private CheckBox m_cbPick;
		private NumericUpDown m_udArea;
		public GroupBox MarkersArea;
		/// <summary>
		/// Called by Set Areas with Markers.Default and the half size in degrees; when it is null
		/// the button does nothing.
		/// </summary>
		public MarkersAreaInfo m_mai_call;

		public MainMarkersControl(TabControl views)
		{
			m_views = views;
			m_cbPick = new CheckBox() { Text = "Pick Markers on 2D View", Dock = DockStyle.Top, Height = 24 };
			// Checking brings the first view tab forward, when there is one; unchecking leaves the
			// tab as it is.
			m_cbPick.CheckedChanged += delegate { if (m_cbPick.Checked && m_views.TabCount > 0) m_views.SelectedIndex = 0; };
			m_list = new ListView() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
			foreach (string c in new string[] { "Name", "Prefix", "Type", "Status", "Quality" })
				m_list.Columns.Add(c, 60);
			MarkersArea = new GroupBox() { Text = "Scan Areas around Markers", Dock = DockStyle.Bottom, Height = 55 };
			MarkersArea.Controls.Add(new Label() { Text = "Half Size, deg", Left = 8, Top = 23, Width = 90 });
			m_udArea = new NumericUpDown() { Left = 100, Top = 20, Width = 50, Minimum = 1, Maximum = 45, Value = 2 };
			Button btArea = new Button() { Text = "Set Areas", Left = 160, Top = 18, Width = 90 };
			btArea.Click += delegate { if (m_mai_call != null) m_mai_call(Markers.Default, (int)m_udArea.Value); };
			MarkersArea.Controls.AddRange(new Control[] { m_udArea, btArea });
			Controls.Add(m_list);
			Controls.Add(m_cbPick);
			Controls.Add(MarkersArea);
		}

		public void RegisterViewer()
		{
			Markers.Default.AddViewer(this);
		}

		public void NewScan()
		{
			Markers.Default.Clear();
			m_list.Items.Clear();
		}

		public bool PickChecked() { return m_cbPick.Checked; }
		public void UnPickCheck() { m_cbPick.Checked = false; }

		public void SyncUp(IVParams processPrefs)
		{
			// A missing value gives 2. A stored value outside 1..45 makes the NumericUpDown setter
			// throw.
			m_udArea.Value = processPrefs.GetSection("Markers").GetInt("MarkersAreaSize", 2);
		}

		public void SyncDown(IVParams processPrefs)
		{
			processPrefs.GetSection("Markers").Set("MarkersAreaSize", (int)m_udArea.Value);
		}

		#region IMarkerViewer
		private MarkerListViewItem Find(string name)
		{
			foreach (MarkerListViewItem it in m_list.Items)
				if (it.FullName == name)
					return it;
			return null;
		}

		public bool OnMarkerAdded(Marker m)
		{
			// Callbacks can arrive on other threads; Invoke runs the same method on the UI thread
			// and waits for its result.
			if (InvokeRequired)
				return (bool)Invoke(new Func<Marker, bool>(OnMarkerAdded), m);
			// A marker whose name is already listed is not added again, and the call returns
			// false.
			if (Find(m.Name) != null)
				return false;
			m_list.Items.Add(new MarkerListViewItem(m));
			return true;
		}

		public bool OnMarkerRemoved(Marker m)
		{
			if (InvokeRequired)
				return (bool)Invoke(new Func<Marker, bool>(OnMarkerRemoved), m);
			MarkerListViewItem it = Find(m.Name);
			if (it == null)
				return false;
			m_list.Items.Remove(it);
			return true;
		}

		public bool OnMarkerChanged(Marker m)
		{
			if (InvokeRequired)
				return (bool)Invoke(new Func<Marker, bool>(OnMarkerChanged), m);
			// Returns false for a name with no row; otherwise the row refreshes itself from the
			// marker.
			MarkerListViewItem it = Find(m.Name);
			if (it == null)
				return false;
			it.SyncUp(m);
			return true;
		}
		#endregion
	}
}

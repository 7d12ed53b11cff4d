/*
 * Shows one row per mesh key in a details-view list, with columns for name, sequence number,
 * visibility, status and any number of named data columns. An info provider passed to Init
 * supplies the starting columns, keys, visibility and status. Double clicks and context-menu
 * commands ask the provider to make each change and then write the value it returns back into the
 * row. Two hashtables map row text to row and column text to header, so every lookup goes by name.
 * Column widths are saved to and loaded from a parameter section through the sync interface.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using melvania.lib.Vutku;
using melvania.lib.Winc;
using melvania.lib.RSParm;
using melvania.rs.Scene;
using melvania.lib.GUIInterfaces;
using melvania.dx.DxControl;

namespace melvania.rs.DxMesh
{
    public class MeshLV : System.Windows.Forms.UserControl, IMLVControl, ISyncParamsEx
    {
        // { --- persistent params
        private static string m_pfx = "LV_";
        /// <summary>
        /// Evaluates to "LV_ColumnsWidth"; each column's width is stored in this section under
        /// "LV_" plus the column text.
        /// </summary>
        private static string m_sect = m_pfx + "ColumnsWidth";
        // --- }

        private const int LVM_FIRST                 = 0x1000;
        /// <summary>
        /// Win32 list-view message numbers: LVM_FIRST+59 reads the display order of the columns,
        /// and LVM_FIRST+95 with LVCF_ORDER reads one column's display position.
        /// </summary>
        private const int LVM_GETCOLUMNORDERARRAY   = LVM_FIRST+59;
        private const int LVM_GETCOLUMN             = LVM_FIRST+95;
        private const int LVCF_ORDER                = 0x0020;

        /// <summary>
        /// Row whose subitems sit at fixed positions: 0 is the mesh key, 1 the sequence number, 2
        /// visibility and 3 status. Data columns start at index 4, matching the order in which
        /// _initLV adds the standard headers.
        /// </summary>
        private class MLVItem : ListViewItem
        {
            /// <summary>
            /// Maps a status to the one-letter cell text, so Excluded gives "X", Fixed "F" and
            /// Movable "M". Any other value shows "?".
            /// </summary>
            private static string _staString(MeshStatus sta)
            {
                switch (sta) {
                case MeshStatus.Excluded:   return "X";
                case MeshStatus.Fixed:      return "F";
                case MeshStatus.Movable:    return "M";
                default:
                    break;
                }
                return "?";
            }

            internal MLVItem(string txt, int num, bool bVis, MeshStatus sta) : base(txt)
            {
                // Turned off so that the back colour set on the visibility cell is drawn, and not
                // replaced by the row's style.
                UseItemStyleForSubItems = false;
                // 1
                SubItems.Add(num.ToString("00"));
                // 2
                SubItems.Add("");
                MLVSetVis(bVis);
                // 3
                SubItems.Add("");
                MLVSetSta(sta);
            }

            internal void _MLVSetVis(bool newVis)
            {
                // A visible mesh shows "V" on light green and a hidden one shows "-" on light
                // gray.
                ListViewSubItem x = SubItems[2];
                x.Text = newVis? "V": "-";
                x.BackColor = newVis? Color.LightGreen: Color.LightGray;
            }
            internal void MLVSetVis(bool newVis)
            {
                _MLVSetVis(newVis);
            }
            internal void MLVSetSta(MeshStatus newSta)
            {
                SubItems[3].Text = _staString(newSta);
            }

            internal void MLVSetData(int idx, object data)
            {
                while (idx >= SubItems.Count) SubItems.Add("");
                SubItems[idx].Text = data==null? "": data.ToString();
            }

            internal void MLVClearData()
            {
                int cnt = SubItems.Count;
                // Data is cleared from subitem 4 on. Subitems 0-3 hold name, number, visibility
                // and status, so the first data column is at index 4.
                for (int i=4; i<cnt; i++) SubItems[i].Text = "";
            }
        }

        /// <summary>
        /// Mirrors the Win32 LVCOLUMN layout passed by reference to SendMessage, so the field order
        /// and types must match the native structure. Only mask and iOrder are used here.
        /// </summary>
        private struct LV_COLUMN
        {
            public uint mask;
            public int fmt, cx;
            public string pszText;
            public int cchTextMax;
            public int iSubItem;
            public int iImage;
            public int iOrder;
        }

        delegate void VFN();

        /// <summary>
        /// Wraps a parameterless command as a menu click handler. The command runs between
        /// BeginUpdate and EndUpdate, so the list redraws once after a batch of row changes, and
        /// the finally block ends the update even if the command throws.
        /// </summary>
        private class EH
        {
            private EH(ListView v, VFN fn) { m_lv = v; m_cmd = fn; }

            private ListView m_lv;
            private VFN m_cmd;
            private void DoCmd(Object sender, EventArgs ea)
            {
                if (m_cmd == null) return;
                m_lv.BeginUpdate();
                try { m_cmd(); } finally { m_lv.EndUpdate(); }
            }

            internal static EventHandler New(ListView v, VFN fn)
            {
                EH eh = new EH(v, fn);
                return new EventHandler(eh.DoCmd);
            }
        }

        /// <summary>
        /// Holds the keys that were targeted when the context menu opened. Each command asks the
        /// provider to apply the change to each key and then pushes the provider's returned state
        /// into the matching row through the control interface.
        /// </summary>
        private class CXMCmd
        {
            private IMLVControl m_ic;
            private IMLVInfoProvider m_ip;
            private string[] m_names;

            internal CXMCmd(IMLVControl ic, string[] names)
            {
                m_ic = ic;
                m_ip = ic.InfoProvider;
                m_names = names;
            }

            internal void toggleVis()
            {
                foreach (string key in m_names) {
                    m_ic.SetMeshVisible(key, m_ip.UserChangeVisible(key));
                }
            }
            internal void setVis()
            {
                foreach (string key in m_names) {
                    m_ic.SetMeshVisible(key, m_ip.UserSetVisible(key, true));
                }
            }
            internal void unsetVis()
            {
                foreach (string key in m_names) {
                    m_ic.SetMeshVisible(key, m_ip.UserSetVisible(key, false));
                }
            }
            internal void fixedSta()
            {
                foreach (string key in m_names) {
                    m_ic.SetMeshStatus(key,
                            m_ip.UserSetStatus(key, MeshStatus.Fixed));
                }
            }
            internal void movableSta()
            {
                foreach (string key in m_names) {
                    m_ic.SetMeshStatus(key,
                            m_ip.UserSetStatus(key, MeshStatus.Movable));
                }
            }
            internal void excludedSta()
            {
                foreach (string key in m_names) {
                    m_ic.SetMeshStatus(key,
                            m_ip.UserSetStatus(key, MeshStatus.Excluded));
                }
            }

            internal void addMesh()
            {
                // The provider returns the new key, or null when nothing was added. The row then
                // takes its visibility and status from the provider and is selected.
                String key = m_ip.UserMeshAdd();
                if (key == null) return;
                m_ic.AddMesh(key, m_ip.IsVisible(key), m_ip.GetStatus(key));
                m_ic.SelectMesh(key);
            }
            internal void removeMesh()
            {
                foreach (string key in m_names) {
                    // A row is removed only when the provider reports that it removed the mesh.
                    if (m_ip.UserMeshRemove(key)) {
                        m_ic.RemoveMesh(key);
                    }
                }
            }
            internal void clearData()
            {
                foreach (string key in m_names) m_ic.ClearMeshData(key);
            }
        }

        [DllImport("user32.dll")]
        private static extern int GetScrollPos(IntPtr hWnd, int nBar);
        [DllImport("user32.dll")]
        private static extern bool
            SendMessage(IntPtr hWnd, int msg, int wParam, ref LV_COLUMN lParam);
        [DllImport("user32.dll")]
        private static extern bool
            SendMessage(IntPtr hWnd, int msg, int wParam, int[] lParam);

        /// <summary>
        /// Attaches the capture helper to the list view's native handle. The double-click handler
        /// reads its horizontal scroll-bar handle, so this must run before that handler.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            m_win = new WCaptureLoss();
            m_win.AssignHandle(m_listView.Handle);
        }

        /// <summary>
        /// Gates status changes from Shift+double click, from a double click on the status column,
        /// and from the status menu items.
        /// </summary>
        private bool m_canChangeStatus = true;
        private ColumnHeader m_chName;
        private ColumnHeader m_chNum;
        private ColumnHeader m_chStatus;
        private ColumnHeader m_chVis;
        private ComboBox m_cmbName = null;
        private IMLVInfoProvider m_ip;
        /// <summary>
        /// Maps row key text to MLVItem. It must stay in step with m_listView.Items, since every
        /// lookup by key goes through it.
        /// </summary>
        private Hashtable m_mht;
        /// <summary>
        /// Maps column text to ColumnHeader, including the four standard columns. Column names must
        /// therefore be unique.
        /// </summary>
        private Hashtable m_cht;
        /// <summary>
        /// Next sequence number to give a new row. It is reset only by Init, so removed numbers are
        /// not reused.
        /// </summary>
        private int m_mxnum;

        #region IMLVControl Members
        IMLVInfoProvider IMLVControl.InfoProvider
        {
            get { return m_ip; }
        }
        Object IMLVControl.HostObject
        {
            get { return this; }
        }
        ListView IMLVControl.ListView
        {
            get { return m_listView; }
        }

        /// <summary>
        /// Rebuilds columns and rows from the provider inside one BeginUpdate/EndUpdate pair, so
        /// the list repaints once.
        /// </summary>
        void IMLVControl.Init(IMLVInfoProvider mip)
        {
            m_listView.BeginUpdate();
            try {
                _initLV(mip);
            } finally {
                m_listView.EndUpdate();
            }
        }

        bool IMLVControl.CanChangeStatus {
            get { return m_canChangeStatus; }
            set { m_canChangeStatus = value; }
        }

        void IMLVControl.AddColumn(string name)
        {
            // A name that is already present, including a standard name such as "Name", is
            // ignored. Without this check the hashtable Add would throw.
            if (findColumn(name) != null) return;
            ColumnHeader ch = new ColumnHeader();
            ch.Text = name;
            ch.TextAlign = HorizontalAlignment.Right;
            // Starting width grows with the name length; for example, "Energy" gives 6*12 = 72
            // pixels.
            ch.Width = name.Length*12;
            addColumn(ch);
        }
        void IMLVControl.RemoveColumn(string name)
        {
            ColumnHeader ch = findColumn(name);
            if (ch == null) return;
            // Indices 0 to 3 hold name, number, visibility and status, which rows always expect at
            // those positions.
            if (ch.Index < 4) return; // can not remove standard columns
            m_listView.Columns.Remove(ch);
            m_cht.Remove(name);
        }

        /// <summary>
        /// Names are listed in column index order, not in the order shown after the user drags
        /// columns.
        /// </summary>
        string[] IMLVControl.ColumnNames
        {
            get {
                    int cnt = m_listView.Columns.Count;
                    string[] names = new string[cnt];
                    for (int i = 0; i < cnt; i++) {
                        names[i] = m_listView.Columns[i].Text;
                    }
                    return names;
            }
        }
        int IMLVControl.GetColumnWidth(string name)
        {
            ColumnHeader ch = findColumn(name);
            // -11 marks an unknown column name, so callers must check for it before using the
            // value as a width.
            if (ch == null) return -11;
            return ch.Width;
        }
        int IMLVControl.SetColumnWidth(string name, int newWid)
        {
            ColumnHeader ch = findColumn(name);
            // Returns the previous width, or -11 when the name is unknown, in which case nothing
            // changes.
            if (ch == null) return -11;
            int oldWid = ch.Width;
            ch.Width = newWid;
            return oldWid;
        }

        void IMLVControl.AddMesh(string key, bool bVis, MeshStatus sta)
        {
            // Duplicate keys are ignored, so the first registration keeps its number and state.
            if (findItem(key) != null) return;
            MLVItem vi = new MLVItem(key, m_mxnum++, bVis, sta);
            addItem(vi);
        }
        void IMLVControl.RemoveMesh(string key)
        {
            MLVItem vi = findItem(key);
            if (vi == null) return;
            m_listView.Items.Remove(vi);
            m_mht.Remove(key);
        }
        void IMLVControl.SelectMesh(string key)
        {
            ListViewItem vi = findItem(key);
            if (vi == null) return;
            // Clears the selection first, so the row ends up as the only selected one, scrolled
            // into view.
            m_listView.SelectedItems.Clear();
            vi.EnsureVisible();
            vi.Selected = true;
        }
        /// <summary>
        /// Keys follow the current display order, which reflects any column sort applied by a
        /// header click.
        /// </summary>
        string[] IMLVControl.OrderedKeys()
        {
            int cnt = m_listView.Items.Count;
            string[] keys = new string[cnt];
            for (int i=0; i<cnt; i++) keys[i] = m_listView.Items[i].Text;
            return keys;
        }

        /// <summary>
        /// Like the other key-based setters, an unknown key is silently ignored.
        /// </summary>
        void IMLVControl.SetMeshVisible(string key, bool newVis)
        {
            MLVItem vi = findItem(key);
            if (vi == null) return;
            vi.MLVSetVis(newVis);
        }
        void IMLVControl.SetMeshStatus(string key, MeshStatus newSta)
        {
            MLVItem vi = findItem(key);
            if (vi == null) return;
            vi.MLVSetSta(newSta);
        }
        void IMLVControl.SetMeshData(string meshKey, string colName, object data)
        {
            MLVItem  vi = findItem(meshKey);
            if (vi == null) return;
            ColumnHeader ch = findColumn(colName);
            if (ch == null) return;
            // The header's index is the subitem position, so a data value lands under its column
            // whatever the display order is.
            int idx = ch.Index;
            vi.MLVSetData(idx, data);
        }

        void IMLVControl.ClearMeshData(string meshKey)
        {
            MLVItem vi = findItem(meshKey);
            if (vi == null) return;
            vi.MLVClearData();
        }
        void IMLVControl.ClearAllData()
        {
            foreach (MLVItem vi in m_listView.Items) vi.MLVClearData();
        }
        #endregion

        #region ISyncParamsEx Members
        /// <summary>
        /// Writes the width of every column in the table, the standard ones included, as "LV_" plus
        /// the column text.
        /// </summary>
        void ISyncParamsEx.SyncDown(IVParams pars)
        {
            foreach (DictionaryEntry de in m_cht) {
                string nam = (string)de.Key;
                ColumnHeader ch = (ColumnHeader)de.Value;
                pars.GetSection(m_sect).Set(m_pfx+nam, ch.Width);
            }
        }

        void ISyncParamsEx.SyncUp(IVParams pars)
        {
            IParams cp = pars.GetSection(m_sect);
            // With no saved section, the current widths are kept. Only columns that have a saved
            // entry are resized.
            if (cp == null) return;
            foreach (DictionaryEntry de in m_cht) {
                string nam = (string)de.Key;
                string key = m_pfx+nam;
                if (cp.Has(key)) {
                    int wid = cp.GetInt(key);
                    ((IMLVControl)this).SetColumnWidth(nam, wid);
                }
            }
        }
        #endregion

        /// <summary>
        /// Calls to this method are compiled only when WITH_CHECK_BOXES is defined.
        /// </summary>
        [System.Diagnostics.Conditional("WITH_CHECK_BOXES")]
        private void chkbInit()
        {
            m_listView.CheckBoxes = true;
            m_listView.ItemCheck += new ItemCheckEventHandler(listView_ItemCheck);
        }

        public MeshLV()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // The standard headers are created here, but they are added to the list only by
            // _initLV, so the list has no columns until Init runs.
            m_chName = new ColumnHeader();
            m_chName.Text = "Name";
            m_chName.Width = 100;
            m_chNum = new ColumnHeader();
            m_chNum.Text = "##";
            m_chNum.TextAlign = HorizontalAlignment.Right;
            m_chNum.Width = 20;
            m_chStatus = new ColumnHeader();
            m_chStatus.Text = "Status";
            m_chStatus.TextAlign = HorizontalAlignment.Center;
            m_chStatus.Width = 22;
            m_chVis = new ColumnHeader();
            m_chVis.Text = "Visible";
            m_chVis.TextAlign = HorizontalAlignment.Center;
            m_chVis.Width = 22;

            // A zero-sized, hidden drop-down list placed inside the list view. Its handlers send
            // the chosen scene to the provider for the row stored in its Tag, and close it on
            // focus loss, Enter or Escape.
            m_cmbName = new ComboBox();
            m_cmbName.Size = new Size(0, 0);
            m_cmbName.Location = new Point(0, 0);
            m_cmbName.DropDownStyle = ComboBoxStyle.DropDownList;
            m_listView.Controls.Add(m_cmbName);
            m_cmbName.Hide();
            m_cmbName.SelectedIndexChanged +=
                new EventHandler(cmbName_SelectedIndexChanged);
            m_cmbName.LostFocus += new EventHandler(cmbName_LostFocus);
            m_cmbName.KeyPress += new KeyPressEventHandler(cmbName_KeyPress);

            m_listView.Activation = ItemActivation.TwoClick;
            m_listView.AllowColumnReorder = true;
            m_listView.AutoArrange = false;
            m_listView.ContextMenu = m_contextMenu;
            m_listView.FullRowSelect = true;
            m_listView.GridLines = true;
            m_listView.HideSelection = false;
            // No sorter until the first header click, so rows keep their insertion order.
            m_listView.ListViewItemSorter = null;
            m_listView.Scrollable = true;
            m_listView.View = View.Details;
            m_listView.ColumnClick +=
                new ColumnClickEventHandler(listView_ColumnClick);
            m_listView.DoubleClick += new EventHandler(listView_DoubleClick);

            m_toolTip.SetToolTip(m_listView, "");
            m_listView.MouseMove += new MouseEventHandler(listView_MouseMove);

            m_mht = new Hashtable();
            m_cht = new Hashtable();
        }

        private void listView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (sender!=m_listView) return;

            // The first click installs a comparer for that column. Clicking the same column again
            // reverses the order, and clicking a different column switches to it in ascending
            // order.
            LVIComparer lvic = m_listView.ListViewItemSorter as LVIComparer;
            if (lvic == null) {
                lvic = new LVIComparer();
                lvic.Column = e.Column;
                // Sorting is set to None before the custom comparer is assigned, so the built-in
                // text sort does not apply.
                m_listView.Sorting = SortOrder.None;
                m_listView.ListViewItemSorter = lvic;
            } else if (e.Column == lvic.Column) {
                lvic.ReverseOrder();
            } else {
                lvic.Column = e.Column;
                lvic.Descending = false;
            }
            m_listView.Sort();
        }

        private void addItem(MLVItem vi)
        {
            // Hashtable.Add throws on a duplicate key, so callers must check with findItem first,
            // as AddMesh does.
            m_mht.Add(vi.Text, vi);
            m_listView.Items.Add(vi);
        }
        private MLVItem findItem(String name)
        {
            return m_mht[name] as MLVItem;
        }
        private MLVItem findItem(int idx)
        {
            if (idx >= m_listView.Items.Count) return null;
            return m_listView.Items[idx] as MLVItem;
        }

        private void addColumn(ColumnHeader ch)
        {
            m_cht.Add(ch.Text, ch);
            m_listView.Columns.Add(ch);
        }
        private ColumnHeader findColumn(String name)
        {
            return m_cht[name] as ColumnHeader;
        }
        private ColumnHeader findColumn(int idx)
        {
            if (idx >= m_listView.Columns.Count) return null;
            return m_listView.Columns[idx];
        }

        private void _initLV(IMLVInfoProvider mip)
        {
            ListView lv = m_listView;
            // Clear removes both items and columns, so the key and column tables and the numbering
            // are reset with it.
            lv.Clear();
            m_mht.Clear();
            m_cht.Clear();
            m_mxnum = 0;

            addColumn(m_chName);
            addColumn(m_chNum);
            addColumn(m_chVis);
            addColumn(m_chStatus);

            m_ip = mip;
            // With no provider, only the four standard columns remain and no rows are added.
            if (m_ip==null) return;
            IMLVControl ic = (IMLVControl)this;

            // Data columns are added before the rows, so each row's data cells line up with
            // existing headers.
            string[] cols = m_ip.DataColumns;
            if (cols != null) foreach (string name in cols) ic.AddColumn(name);

            string[] meshes = m_ip.MeshKeys;
            if (meshes != null) {
                foreach (string key in meshes) {
                    ic.AddMesh(key, m_ip.IsVisible(key), m_ip.GetStatus(key));
                }
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
                // Drops the provider reference, so handlers that check m_ip for null do nothing
                // after disposal.
                m_ip = null;
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            m_listView = new ListView();
            m_contextMenu = new System.Windows.Forms.ContextMenu();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // m_listView
            // 
            this.m_listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_listView.Name = "m_listView";
            this.m_listView.Size = new System.Drawing.Size(263, 439);
            this.m_listView.TabIndex = 2;
            // 
            // m_contextMenu
            // 
            this.m_contextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);
            // 
            // m_toolTip
            // 
            this.m_toolTip.AutoPopDelay = 9000;
            this.m_toolTip.InitialDelay = 1000;
            this.m_toolTip.ReshowDelay = 500;
            this.m_toolTip.ShowAlways = true;
            // 
            // MeshLV
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.m_listView});
            this.DockPadding.Bottom = 1;
            this.DockPadding.Right = 1;
            this.Name = "MeshLV";
            this.Size = new System.Drawing.Size(264, 440);
            this.ResumeLayout(false);
        }

        #endregion

        private void listView_ItemCheck(object sender, ItemCheckEventArgs ea)
        {
        }

        /// <summary>
        /// A double click on the visibility or number column toggles visibility, and one on the
        /// status column cycles status. Holding Shift makes a status change in any column except
        /// Name. The provider decides each new value, and the name column itself does nothing.
        /// </summary>
        private void listView_DoubleClick(object sender, EventArgs ea)
        {
            if (sender!=m_listView || m_ip == null) return;
            Keys mkeys = ModifierKeys;
            bool bSta = (0 != (Keys.Shift & mkeys));
            if (bSta && !m_canChangeStatus) return;

            ListView lv = m_listView;
            Point loc = lv.PointToClient(MousePosition);
            MLVItem vi = lv.GetItemAt(loc.X, loc.Y) as MLVItem;
            // Only a row that is already selected reacts, so the first click of a double click
            // must have selected it.
            if (vi == null || !vi.Selected) return;
            string key = vi.Text;

            // The mouse point is in client coordinates, so the horizontal scroll position is added
            // to map it onto column widths. For example, a click at X 50 with the list scrolled by
            // 120 is tested at 170.
            if (m_win.HorHwnd != IntPtr.Zero) {
                int pos = GetScrollPos(m_win.HorHwnd, 0);
                loc.X += pos;
            }

            ColumnHeader hit = pointXToColumn(vi, loc.X);
            if (m_chStatus == hit) {
                bSta = true;
                if (!m_canChangeStatus) return;
            }else if (m_chName == hit) {
                return;
            }

            lv.BeginUpdate();
            try {
                // The selection is cleared and then set again on this row, leaving the edited row
                // as the only selection.
                lv.SelectedItems.Clear();
                if (bSta) {
                    MeshStatus newSta = m_ip.UserChangeStatus(key);
                    vi.MLVSetSta(newSta);
                } else {
                    bool bNewVis = m_ip.UserChangeVisible(key);
                    vi.MLVSetVis(bNewVis);
                }
                vi.Selected = true;
            } finally {
                lv.EndUpdate();
            }
        }

        private void cmbName_SelectedIndexChanged(object sender, EventArgs ea)
        {
            // The row the drop-down was opened for is kept in Tag; a null Tag means it was closed
            // and nothing is sent.
            MLVItem vi = m_cmbName.Tag as MLVItem; // remeber clicked item
            if (vi == null) return;
            int idx = m_cmbName.SelectedIndex;
            if (idx < 0) return;
            string sce = m_cmbName.Items[idx] as String;
            m_ip.UserSceneChange(vi.Text, sce);
        }

        private void cmbClear()
        {
            m_cmbName.Hide();
            m_cmbName.Tag = null;
            m_cmbName.Items.Clear();
        }
        private void cmbName_LostFocus(object sender, EventArgs ea)
        {
            cmbClear();
        }
        private void cmbName_KeyPress(object sender, KeyPressEventArgs ea)
        {
            // Enter ('\r') or Escape (0x1B) closes the drop-down and empties its list.
            if ('\r' == ea.KeyChar || '\x001B' == ea.KeyChar) {
                cmbClear();
            }
        }

        private void listView_MouseMove(object sender, MouseEventArgs ea)
        {
            ListView lv = m_listView;
            // X is fixed at 0, so the row is found from the pointer's height alone, wherever the
            // pointer is along the row.
            MLVItem vi = lv.GetItemAt(0, ea.Y) as MLVItem;
            // get rid of unnecesary Window moves 
            ToolTip tip = m_toolTip;
            if (vi==null) {
                tip.SetToolTip(lv, "");
                return;
            }
            string txt = null; // try long name
            if (m_ip != null) txt = m_ip.GetToolTip(vi.Text);
            if (txt == null) txt = vi.Text; // otherwise use the name
            // The tooltip is reset only when its text changes, so it does not move and reappear on
            // every mouse move within the same row.
            if (txt.Equals(tip.GetToolTip(lv))) return;
            tip.SetToolTip(lv, txt);
        }

        /// <summary>
        /// Rebuilds the menu on every popup for the rows it targets. The standard commands appear
        /// only when at least one row is targeted, and the status commands are disabled while
        /// status changes are off. The provider's own items come after a separator, even when no
        /// row is targeted.
        /// </summary>
        private void contextMenu_Popup(object sender, EventArgs ea)
        {
            if (sender != m_contextMenu) return;
            IMLVInfoProvider ip = m_ip;
            if (ip == null) return;

            ListView lv = m_listView;
            ArrayList ll = new ArrayList();
            ListViewItem focus = lv.FocusedItem;
            // A focused row that is not selected, such as one right-clicked outside the selection,
            // becomes the only target and is selected. Otherwise all selected rows are targeted.
            if (focus == null || focus.Selected) {
                ll.AddRange(lv.SelectedItems);
            } else {
                ll.Add(focus);
                focus.EnsureVisible();
                focus.Selected = true;
            }

            int cnt = ll.Count;
            string[] names = new string[cnt];
            for (int i=0; i < cnt; i++) {
                names[i] = ((ListViewItem)ll[i]).Text;
            }
            ll = null;

            IMLVControl ic = this;
            CXMCmd cmd = new CXMCmd(ic, names);

            ContextMenu cm = (ContextMenu)sender;
            cm.MenuItems.Clear();

            MenuItem mi;

            if (cnt > 0) {
                mi = new MenuItem("Toggle Visible",EH.New(lv,cmd.toggleVis));
                cm.MenuItems.Add(mi);

                mi = new MenuItem("Set Visible",EH.New(lv,cmd.setVis));
                cm.MenuItems.Add(mi);

                mi = new MenuItem("Unset Visible",EH.New(lv,cmd.unsetVis));
                cm.MenuItems.Add(mi);

                bool bStaOk = ic.CanChangeStatus;

                mi = new MenuItem("-");
                cm.MenuItems.Add(mi);

                mi = new MenuItem("Make Fixed",EH.New(lv,cmd.fixedSta));
                mi.Enabled = bStaOk;
                cm.MenuItems.Add(mi);

                mi = new MenuItem("Make Movable",EH.New(lv,cmd.movableSta));
                mi.Enabled = bStaOk;
                cm.MenuItems.Add(mi);

                mi = new MenuItem("Make Excluded",EH.New(lv,cmd.excludedSta));
                mi.Enabled = bStaOk;
                cm.MenuItems.Add(mi);

                mi = new MenuItem("-");
                cm.MenuItems.Add(mi);

                mi = new MenuItem("Clear data",EH.New(lv,cmd.clearData));
                cm.MenuItems.Add(mi);
            }

            MenuItem[] mis = ip.OnContextMenu(names);
            if (mis == null || mis.Length == 0) return;

            mi = new MenuItem("-");
            cm.MenuItems.Add(mi);

            foreach (MenuItem cmi in mis) cm.MenuItems.Add(cmi);
        }

        /// <summary>
        /// Returns the column's display position reported by the native list view, or -1 when the
        /// name is unknown or the message fails.
        /// </summary>
        private int columnOrder(string name)
        {
            ColumnHeader ch = findColumn(name);
            if (ch == null) return -1;
            LV_COLUMN lvc = new LV_COLUMN();
            lvc.mask = LVCF_ORDER;
            if (!SendMessage(m_listView.Handle, LVM_GETCOLUMN, ch.Index, ref lvc)) return -1;
            return lvc.iOrder;
        }
        /// <summary>
        /// Sums the widths of the columns to the left in display order, starting from the first
        /// row's left edge, so at least one row must exist. When the order array cannot be read, it
        /// returns the right edge of the client area plus the scroll offset.
        /// </summary>
        private int columnLeft(ColumnHeader ch)
        {
            ListView lv = m_listView;
            int[] ia = columnsOrderArray();
            if (ia == null) return AutoScrollPosition.X + lv.ClientRectangle.Size.Width;
            ListView.ColumnHeaderCollection lvc = lv.Columns;
            int cnt = lvc.Count;
            Rectangle rct = lv.Items[0].Bounds;
            int curX = rct.Left;
            for (int i=0; i < cnt; i++) {
                ColumnHeader cch = lvc[ia[i]];
                if (ch == cch) return curX;
                curX += cch.Width;
            }
            return curX;
        }
        /// <summary>
        /// Asks the native list view for the column indices in display order; returns null if the
        /// message fails.
        /// </summary>
        private int[] columnsOrderArray()
        {
            int cnt = m_listView.Columns.Count;
            int[] ia = new int[cnt];
            if (!SendMessage(m_listView.Handle, LVM_GETCOLUMNORDERARRAY, cnt, ia)) return null;
            return ia;
        }

        /// <summary>
        /// Walks the columns in display order, subtracting each width from X until the remaining X
        /// fits in a column. For example, with widths 100, 20, 22, 22 and X 130: 130 minus 100
        /// leaves 30, and 30 minus 20 leaves 10, which fits the third shown column. A point exactly
        /// on a border counts as the left column, and a point past the last column gives null.
        /// </summary>
        private ColumnHeader pointXToColumn(MLVItem vi, int ptX)
        {
            ListView lv = m_listView;
            int[] ia = columnsOrderArray();
            if (ia == null) return null;
            ListView.ColumnHeaderCollection lvc = lv.Columns;
            int cCnt = lvc.Count;

            Rectangle rct = vi.Bounds;

            int curX = ptX;
            ColumnHeader hit = null;
            for (int i=0; i<cCnt; i++) {
                ColumnHeader ch = lvc[ia[i]];
                int cW = ch.Width;
                if (cW >= curX) { hit = ch; break; }
                curX -= cW;
            }
            return hit;
        }

        private System.ComponentModel.IContainer components;
        private ListView m_listView;
        private ContextMenu m_contextMenu;
        private ToolTip m_toolTip;
        /// <summary>
        /// Created in OnLoad from the list view's handle; the double-click handler reads its
        /// horizontal scroll-bar handle from here.
        /// </summary>
        private WCaptureLoss m_win;
    }
}

/*
 * A WinForms marker panel that keeps grip objects in a DirectX scene in step with the marker store
 * `m_Markers` held by the base page, and that also enumerates those markers as vertices. Markers
 * come in through the `AddMarker` overloads, mouse picking, the add button or the base-class
 * events; each one adds a `MarkerGrip` to the control's `DXObjects`, flags the scene as changed
 * and stores the `Marker`. Grips are found again by rebuilding a name table from `DXObjects` on
 * every lookup, keyed by `MeshName`. Picked grips can be chained into polylines held by a `gLines`
 * object, which is added to the scene when first needed. The DXF export walks the enumerator
 * members (`Reset`, then `MoveNext` and `Current`) to write one label and one point per marker,
 * then writes the polylines.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using melvania.lib.Interfaces;
using melvania.lib.Winc;
using melvania.dx.DxControl;
using norlania.lib.math.geom;
using melvania.processing.markers;
using melvania.lib.MarkerControls;
using norlania.lib.math;
using melvania.lib.Gen;
using melvania.lib.RSParm;
using melvania.DxExport;

namespace melvania.dx.DxControl {
    /// <summary>
    /// Class for handling markers (for internal use)
    /// </summary>
    public class ucMarkers3d : ucMarkersPage, IVertexEnumerator, IEnumerator {  
        /// <summary>
        /// Exposes the DirectX control passed to the constructor.
        /// </summary>
        public DXControl DX {
            get {
                return m_dxctrl;
            }
        }

        /// <summary>
        /// Holds the polylines built from picked grips; `CheckgLines` replaces this instance when
        /// no `gLines` object is in the scene.
        /// </summary>
        public gLines g_line = new gLines();

        private Button m_btnView2Marker;
        private Button m_btnCamera2Marker;

        /// <summary>
        /// The `MouseDown` handler attached in `PickClicked`, kept so that `PickClicked` and `Pick`
        /// can detach it again.
        /// </summary>
        private MouseEventHandler m_evh;
        private DXControl m_dxctrl;
        private Button m_btnDxf;
        private Button m_btnMerge;
        /// <summary>
        /// Name prefixes for new markers: selecting an item sets the marker name to the item text
        /// plus "$". The list is disabled while picking is on.
        /// </summary>
        public ListBox m_Clouds;
        private CheckBox m_checkBoxLine;
      
        /// <summary>
        /// Called with the selected `m_Clouds` item text when Merge is clicked; nothing happens
        /// when no handler is attached.
        /// </summary>
        public GeneralStringHandler MergeHandler;

        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="ctrl">control, which markers are shown</param>
        public ucMarkers3d(DXControl ctrl) :
            base() {
            InitializeComponent();
            // `m_dxctrl` is still null while `InitializeComponent` runs, which is why several
            // methods below check it for null.
            m_dxctrl = ctrl;
        }

        #region Component Designer generated code

        /// <summary> 
        /// Initialize the control
        /// </summary>
        private void InitializeComponent() {
            this.m_btnView2Marker = new System.Windows.Forms.Button();
            this.m_btnCamera2Marker = new System.Windows.Forms.Button();
            this.m_btnDxf = new System.Windows.Forms.Button();
            this.m_btnMerge = new System.Windows.Forms.Button();
            this.m_Clouds = new System.Windows.Forms.ListBox();
            this.m_checkBoxLine = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_trackBarSize)).BeginInit();
            this.SuspendLayout();
            // 
            // checkBoxAdd
            // 
            this.checkBoxAdd.Location = new System.Drawing.Point(160, 30);
            this.checkBoxAdd.Size = new System.Drawing.Size(65, 20);
            // 
            // checkBoxPick
            // 
            this.checkBoxPick.Location = new System.Drawing.Point(8, 30);
            this.checkBoxPick.Size = new System.Drawing.Size(64, 20);
            // 
            // checkBox_line
            // 
            this.checkBox_line.CheckedChanged += new System.EventHandler(this.checkBox_line_CheckedChanged);
            // 
            // m_btnView2Marker
            // 
            this.m_btnView2Marker.Location = new System.Drawing.Point(160, 194);
            this.m_btnView2Marker.Name = "m_btnView2Marker";
            this.m_btnView2Marker.Size = new System.Drawing.Size(64, 50);
            this.m_btnView2Marker.TabIndex = 28;
            this.m_btnView2Marker.Text = "View to marker";
            this.m_btnView2Marker.Click += new System.EventHandler(this.m_btnView2Marker_Click);
            // 
            // m_btnCamera2Marker
            // 
            this.m_btnCamera2Marker.Location = new System.Drawing.Point(8, 194);
            this.m_btnCamera2Marker.Name = "m_btnCamera2Marker";
            this.m_btnCamera2Marker.Size = new System.Drawing.Size(64, 50);
            this.m_btnCamera2Marker.TabIndex = 27;
            this.m_btnCamera2Marker.Text = "Camera to marker";
            this.m_btnCamera2Marker.Click += new System.EventHandler(this.m_btnCamera2Marker_Click);
            // 
            // m_btnDxf
            // 
            this.m_btnDxf.Location = new System.Drawing.Point(17, 585);
            this.m_btnDxf.Name = "m_btnDxf";
            this.m_btnDxf.Size = new System.Drawing.Size(96, 23);
            this.m_btnDxf.TabIndex = 29;
            this.m_btnDxf.Text = "Export to DXF...";
            this.m_btnDxf.UseVisualStyleBackColor = true;
            this.m_btnDxf.Click += new System.EventHandler(this.m_btnDxf_Click);
            // 
            // m_btnMerge
            // 
            this.m_btnMerge.Location = new System.Drawing.Point(126, 585);
            this.m_btnMerge.Name = "m_btnMerge";
            this.m_btnMerge.Size = new System.Drawing.Size(96, 23);
            this.m_btnMerge.TabIndex = 30;
            this.m_btnMerge.Text = "Merge";
            this.m_btnMerge.UseVisualStyleBackColor = true;
            this.m_btnMerge.Click += new System.EventHandler(this.m_btnMerge_Click);
            // 
            // m_Clouds
            // 
            this.m_Clouds.FormattingEnabled = true;
            this.m_Clouds.Location = new System.Drawing.Point(8, 619);
            this.m_Clouds.Name = "m_Clouds";
            this.m_Clouds.Size = new System.Drawing.Size(216, 147);
            this.m_Clouds.TabIndex = 31;
            this.m_Clouds.SelectedIndexChanged += new System.EventHandler(this.m_Clouds_SelectedIndexChanged);
            // 
            // m_checkBoxLine
            // 
            this.m_checkBoxLine.Appearance = System.Windows.Forms.Appearance.Button;
            this.m_checkBoxLine.Location = new System.Drawing.Point(78, 29);
            this.m_checkBoxLine.Name = "m_checkBoxLine";
            this.m_checkBoxLine.Size = new System.Drawing.Size(76, 21);
            this.m_checkBoxLine.TabIndex = 32;
            this.m_checkBoxLine.Text = "Line";
            this.m_checkBoxLine.UseVisualStyleBackColor = true;
            this.m_checkBoxLine.CheckedChanged += new System.EventHandler(this.m_checkBoxLine_CheckedChanged);
            // 
            // ucMarkers3d
            // 
            this.Controls.Add(this.m_checkBoxLine);
            this.Controls.Add(this.m_Clouds);
            this.Controls.Add(this.m_btnMerge);
            this.Controls.Add(this.m_btnDxf);
            this.Controls.Add(this.m_btnView2Marker);
            this.Controls.Add(this.m_btnCamera2Marker);
            this.Name = "ucMarkers3d";
            this.Size = new System.Drawing.Size(243, 800);
            this.Controls.SetChildIndex(this.m_ucColor, 0);
            this.Controls.SetChildIndex(this.btnMoveRight, 0);
            this.Controls.SetChildIndex(this.btnMoveLeft, 0);
            this.Controls.SetChildIndex(this.btnMoveDown, 0);
            this.Controls.SetChildIndex(this.btnMoveUp, 0);
            this.Controls.SetChildIndex(this.btnLoad, 0);
            this.Controls.SetChildIndex(this.btnRemove, 0);
            this.Controls.SetChildIndex(this.btnSave, 0);
            this.Controls.SetChildIndex(this.checklistMarkers, 0);
            this.Controls.SetChildIndex(this.checkBoxAdd, 0);
            this.Controls.SetChildIndex(this.checkBoxMove, 0);
            this.Controls.SetChildIndex(this.button_markercolor, 0);
            this.Controls.SetChildIndex(this.checkBoxPick, 0);
            this.Controls.SetChildIndex(this.m_btnPointsInfo, 0);
            this.Controls.SetChildIndex(this.m_trackBarSize, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.textCurrentMarker, 0);
            this.Controls.SetChildIndex(this.textBox1, 0);
            this.Controls.SetChildIndex(this.checkBox_name, 0);
            this.Controls.SetChildIndex(this.checkBox_line, 0);
            this.Controls.SetChildIndex(this.button_linecolor, 0);
            this.Controls.SetChildIndex(this.m_btnCamera2Marker, 0);
            this.Controls.SetChildIndex(this.m_btnView2Marker, 0);
            this.Controls.SetChildIndex(this.m_btnDxf, 0);
            this.Controls.SetChildIndex(this.m_btnMerge, 0);
            this.Controls.SetChildIndex(this.m_Clouds, 0);
            this.Controls.SetChildIndex(this.m_checkBoxLine, 0);
            ((System.ComponentModel.ISupportInitialize)(this.m_trackBarSize)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion  

        /// <summary>
        /// Gets marker by name
        /// </summary>
        /// <param name="name">the marker name</param>
        /// <returns>marker</returns>
        private EGrip GetMarker(string name) {
            // The table is rebuilt from the scene on every call. A name with no grip gives null,
            // because the `Hashtable` indexer returns null for a missing key.
            return (EGrip)AllMarkers()[name];
        }

        /// <summary>
        /// Gets selected marker
        /// </summary>
        private EGrip SelectedMarker {
            get {
                // Needs a selected list item; `SelectedItem` being null makes this throw.
                return (GetMarker(checklistMarkers.SelectedItem.ToString()));
            }
        }

        /// <summary>
        /// Gets grip size
        /// </summary>
        /// <returns>size</returns>
        public override float GripSize {
            get {
                int i = m_trackBarSize.Value;
                // Size grows faster than linearly with the track bar value: i=0 gives 0^0=1, i=1
                // gives 1, i=2 gives 2^(ln3/2)≈1.46, and i=10 gives 10^(ln11/2)≈15.8.
                return (float)Math.Pow((double)i, Math.Log((double)(i + 1)) * 0.5);
            }
        }

        /// <summary>
        /// To be called when scene is regenerated for any mode
        /// </summary>
        public void OnStateChanged() {
            // The list is cleared only when the control is in `Undef` mode; in other modes its
            // items are kept.
            if (m_dxctrl != null && m_dxctrl.Mode == EMode.Undef) {
                checklistMarkers.Items.Clear();
            }
        }

        /// <summary>
        /// Check whethet the name is already used
        /// </summary>
        /// <param name="sName">name</param>
        /// <returns>faslse if the name is unique</returns>
        private bool HasSameName(string sName, Hashtable h) {
            return (h.ContainsKey(sName));
        }

        /// <summary>
        /// Get checked markers
        /// </summary>
        /// <returns></returns>
        private Hashtable CheckedMarkers() {
            Hashtable all = AllMarkers();
            Hashtable cm = new Hashtable();
            foreach (string s in checklistMarkers.CheckedItems) {
                cm.Add(s, all[s]);
            }
            return cm;
        }

        /// <summary>
        /// Get all markers
        /// </summary>
        /// <returns></returns>
        private Hashtable AllMarkers() {
            Hashtable list = new Hashtable();
            // Only `EGrip` objects are collected. `Hashtable.Add` throws if two grips share a
            // `MeshName`, so the duplicate check in `AddMarker` keeps this lookup working.
            foreach (IDXObject o in m_dxctrl.DXObjects) {
                if (o is EGrip) {
                    EGrip g = o as EGrip;
                    string s = g.MeshName;
                    list.Add(s, g);
                }
            }
            return list;
        }

        /// <summary>
        /// Add new marker
        /// </summary>
        public void AddMarker(Marker _m) {
            // Returns when the scene is empty, because spherical mode reads the radius from the
            // first scene object.
            if (m_dxctrl.DXObjects.Count == 0) {
                return;
            }
            // The incoming marker must be a `MarkerAA`, otherwise the cast throws
            // `InvalidCastException`; a copy is stored, not the caller's instance.
            Marker m = new Marker((MarkerAA)_m);
            // In spherical mode the grip radius is the `PickRad` of `DXObjects[0]`; in every other
            // mode it is 0.
            float r = (m_dxctrl.Mode == EMode.ModeSpherical) ? ((IDXObject)m_dxctrl.DXObjects[0]).PickRad : 0;
            AddMarker(m,
                System.Drawing.Color.Red,
                r
            );
        }

        /// <summary>
        /// Add new marker
        /// </summary>
        public void AddMarker(VD3 pt, string name, float rad, MarkerType tp) {
            // Public entry point that always uses red.
            AddMarker(pt, name, System.Drawing.Color.Red, rad, tp);
        }

        /// <summary>
        /// Add new marker
        /// </summary>
        private void AddMarker(VD3 pt, string name, System.Drawing.Color col, float rad, MarkerType tp) {
            Marker m = new Marker(name, new VD3(pt.X, pt.Y, pt.Z));
            m.Type = tp;
            AddMarker(m, col, rad);
        }

        /// <summary>
        /// Add marker
        /// </summary>
        /// <param name="_ma">marker</param>
        private void AddMarker(Marker _ma, System.Drawing.Color col, float rad) {
            if (m_dxctrl != null) {
                // A duplicate name is ignored silently, so neither a grip nor a stored marker is
                // added.
                if (HasSameName(_ma.Name, AllMarkers())) {
                    return;
                }

                // The grip takes the track bar's current `GripSize`; `SizeScrolled` resizes it
                // later.
                m_dxctrl.DXObjects.Add(new MarkerGrip(
                    GripSize,
                    _ma.Point3D,
                    col,
                    _ma.Name,
                    rad
                ));

                m_dxctrl.SetSceneChanged();

                // Store
                m_Markers.AddMarker(_ma);
            }
        }

        /// <summary>
        /// Processes the event of picking
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="ea">Event arguments</param>
        private void Pick(object sender, MouseEventArgs ea) {
            // Only the left button picks; other buttons leave picking on.
            if (ea.Button != MouseButtons.Left) {
                return;
            }

            bool pfound = false;

            Vector3 pick;
            Vector3 orig;

            // Only the ray origin `orig` is used below, as the reference for measuring hit
            // distances.
            m_dxctrl.Scene.DirAndOrig(out pick, out orig, ea.X, ea.Y);

            float minDist = float.MaxValue;
            Vector3 p1, p2;
            p1 = p2 = new Vector3();
            
            // Every scene object is hit-tested and the hit nearest the ray origin is kept. For
            // example, hits at distances 5 and 3 keep the point at 3.
            foreach (IDXObject dxctrl in m_dxctrl.DXObjects) {
                if (dxctrl.PickPoint(m_dxctrl.Scene, ea.X, ea.Y, Matrix.Identity, out p1)) {

                    float d1 = (p1 - orig).Length();

                    if (d1 < minDist) {
                        p2 = p1;
                        minDist = d1;
                    }
                    pfound = true;
                }
            }

            if (pfound) {
                // The marker name is whatever the name box holds at the moment of the click.
                Marker m1 = new Marker(textCurrentMarker.Text, new VD3(p2.X, p2.Y, p2.Z));
                m1.Type = MType;

                m_Markers.AddMarker(m1);
                if (m_checkBoxLine.Checked) {
                    
                    CheckgLines();
                    // The grip is looked up by the same name; if no grip has that name,
                    // `GetMarker` returns null and null is appended to the line.
                    EGrip m = GetMarker(textCurrentMarker.Text);
                    g_line.AddPoint(m);
                }
                string s = NextNumber(textCurrentMarker.Text);
                // A null next name ends picking: the mouse handler is detached and the Pick box is
                // cleared.
                if (s == null) {
                    m_dxctrl.MouseDown -= m_evh;
                    checkBoxPick.Checked = false;
                } else {
                    textCurrentMarker.Text = s;
                }
            } else {
                MessageBox.Show(ParentForm, "Point Not Found");                
            }
        }

        /// <summary>
        /// Event handler to be called then new marker is added
        /// </summary>
        /// <param name="m">the marker</param>
        /// <returns>whether the event was processed</returns>
        public override bool OnMarkerAdded(Marker m) {
            // The base class decides whether the marker is accepted; only then is a grip added.
            if (!base.OnMarkerAdded(m)) {
                return false;
            }
            AddMarker(m);
            return true;
        }

        /// <summary>
        /// Event handler to be called then marker is changed
        /// </summary>
        /// <param name="m">the marker</param>
        /// <returns>whether the event was processed</returns>
        public override bool OnMarkerChanged(Marker m) {
            // Any exception is swallowed and still yields true; false is returned only when the
            // base rejects the marker or no marker of that name exists.
            try {
                if (!base.OnMarkerChanged(m)) {
                    return false;
                }

                if (!HasMarker(m.Name)) {
                    return false;
                }

                EGrip grip = GetMarker(m.Name);
                // Only the grip's position follows the marker; color and size are left as they
                // are.
                grip.Point = m.Pt3D;
                m_dxctrl.SetSceneChanged();
            } catch {
            }
            return true;
        }


        /// <summary>
        /// Event handler to be called then marker is removed
        /// </summary>
        /// <param name="m">the marker</param>
        /// <returns>whether the event was processed</returns>
        public override bool OnMarkerRemoved(Marker m) {
            if (!base.OnMarkerRemoved(m)) {
                return false;
            }

            // The marker is removed from the store first, then its grip from the scene.
            // `CheckAlive` is then given the control so the polylines can react to the removed
            // grip.
            m_Markers.RemoveMarker(m.Name);
            m_dxctrl.DXObjects.Remove(GetMarker(m.Name));
            g_line.CheckAlive(m_dxctrl);
            m_dxctrl.SetSceneChanged();
            return true;
        }

        /// <summary>
        /// Moving
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        public override void _moveMarker(int dx, int dy) {
            float k1, k2;
            Vector3 v;
            S3DirectX scene = m_dxctrl.Scene;
            Camera camera = scene.Camera;
            // Converts mouse pixels to world units. Orthogonal: `OrtParam`/width per pixel,
            // independent of depth. Perspective: `Angle`/height per pixel times the
            // camera-to-marker distance, so farther markers move further per pixel. Example: Angle
            // 0.8, height 400, distance 50 gives 0.002×50=0.1 units per pixel, so dx=10 shifts the
            // marker 1 unit.
            if (scene.ProjectionType == ProjectionType.Orthogonal) {
                k1 = camera.OrtParam / scene.width;
                k2 = 1f;
            } else {
                k1 = camera.Angle / scene.height;
                VD3 p = SelectedMarker.Point;
                k2 = (new Vector3((float)p.X, (float)p.Y, (float)p.Z) - camera.CameraPosition).Length();
            }

            if (dx != 0 || dy != 0) {
                Camera.GetShift(out v, camera, dx * k1 * k2, dy * k1 * k2, 0f);
                // Each `SelectedMarker` access rebuilds the grip table. The shifted grip point is
                // then copied into the stored marker, and `MarkerChanged` notifies listeners.
                SelectedMarker.Point += new VD3((double)v.X, (double)v.Y, (double)v.Z);
                Marker m = m_Markers[SelectedMarker.MeshName];
                m.Pt3D = SelectedMarker.Point;
                m_Markers.MarkerChanged(m);
                
                m_dxctrl.SetSceneChanged();
                m_dxctrl.SetSceneChanged();
            }
        }

        /// <summary>
        /// Event handler to be called when adding marker is enabled/disabled
        /// </summary>
        public override void AddClicked() {
            // Places a zero-radius marker at the camera's look-at point and then unchecks the box,
            // so each check adds exactly one marker.
            if (m_dxctrl != null && checkBoxAdd.Checked) {
                Vector3 v = m_dxctrl.Scene.Camera.PointToLookAt;
                VD3 p = new VD3(v.X, v.Y, v.Z);
                AddMarker(
                    p,
                    textCurrentMarker.Text,
                    0,
                    MType
                );
                checkBoxAdd.Checked = false;
            }
        }

        /// <summary>
        /// Event handler to be called when picking
        /// </summary>
        public override void PickClicked() {
            // Checking attaches a new `Pick` handler to `MouseDown` and disables the cloud list,
            // which would otherwise reset the name prefix in the middle of picking. Unchecking
            // detaches the stored handler.
            if (checkBoxPick.Checked) {
                m_evh = new MouseEventHandler(Pick);
                m_dxctrl.MouseDown += m_evh;
                m_Clouds.Enabled = false;
            } else {
                m_dxctrl.MouseDown -= m_evh;
                m_Clouds.Enabled = true;
            }
        }

        /// <summary>
        /// Event handler to be called when scrolling the size
        /// </summary>
        public override void SizeScrolled() {
            // Every grip in the scene gets the new size, not only the selected one.
            Hashtable h = AllMarkers();
            foreach (EGrip g in h.Values) {
                g.Radius = GripSize;
            }
            m_dxctrl.SetSceneChanged();
        }

        /// <summary>
        /// Event handler to be called when enabling/disabling names
        /// </summary>
        public override void ShowNameChanged() {
            // `shownames` is set through the `Grip` type, so the setting is shared by every grip,
            // not only by this panel's grips.
            Grip.shownames = checkBox_name.Checked;
            m_dxctrl.SetSceneChanged();
        }

        /// <summary>
        /// Event handler to be called when enabling/disabling lines
        /// </summary>
        public override void LineChanged() {
            // Toggles only the `g_line` instance currently held by this panel.
            g_line.visible = checkBox_line.Checked;
            m_dxctrl.SetSceneChanged();
        }

        /// <summary>
        /// Event handler to be called when changing marker's color
        /// </summary>
        public override void MarkerColorChanged() {
            // The new color is applied to both the selected grip and its stored marker, so a later
            // save keeps it.
            if (checklistMarkers.SelectedItem == null) {
                return;
            }
            EGrip g = SelectedMarker;
            g.DXColor = m_ucColor.Color;
            Marker m = m_Markers[checklistMarkers.SelectedItem.ToString()];
            m.Color = m_ucColor.Color;
            m_dxctrl.SetSceneChanged();
        }

        /// <summary>
        /// Event handler to be called when changing line's color
        /// </summary>
        public override void LineColorChanged() {
            // All polylines in `g_line` share one color.
            g_line.DXColor = m_ucColor.Color;
            m_dxctrl.SetSceneChanged();
        }

        /// <summary>
        /// Event handler to be called when entering idle state
        /// </summary>
        public override void OnIdle(Object obj, System.EventArgs args) {
            base.OnIdle(obj, args);
        }

        // Markers methods

        /// <summary>
        /// Event handler to be called when camera to marker
        /// </summary>
        private void m_btnCamera2Marker_Click(object sender, System.EventArgs e) {
            if (checklistMarkers.SelectedItem == null) {
                return;
            }
            EGrip g = SelectedMarker;
            VD3 v = g.Point;
            Vector3 v1 = new Vector3((float)v.X, (float)v.Y, (float)v.Z);
            // Moves the camera itself onto the marker; the View button instead moves only the
            // look-at point.
            m_dxctrl.Scene.Camera.CameraPosition = v1;
            m_dxctrl.SetSceneChanged();
        }

        /// <summary>
        /// Event handler to be called when view to marker
        /// </summary>
        private void m_btnView2Marker_Click(object sender, System.EventArgs e) {
            if (checklistMarkers.SelectedItem == null) {
                return;
            }
            EGrip g = SelectedMarker;
            VD3 v = g.Point;
            Vector3 v1 = new Vector3((float)v.X, (float)v.Y, (float)v.Z);
            m_dxctrl.Scene.Camera.PointToLookAt = v1;
            m_dxctrl.SetSceneChanged();

        }

        /// <summary>
        /// Counts stored markers, not scene grips; the enumerator below walks the same store.
        /// </summary>
        public int Count {
            get { return m_Markers.Count; }
        }

        /// <summary>
        /// Only one segment exists: `GetCount` answers -1 for any segment above 1.
        /// </summary>
        public int Segments {
            get {
                return 1;
            }
        }

        public bool IsFirst {
            get {
                return m_num == 0;
            }
        }

        /// <summary>
        /// Virtual and false here, so derived classes can override them.
        /// </summary>
        public virtual bool HasA {
            get { return false; }
        }
        public virtual bool HasRGB {
            get { return false; }
        }

        public int GetCount(int s) {
            if (s > 1) {
                return -1;
            }
            return m_Markers.Count;
        }

        public void Free() { }

        /// <summary>
        /// Enumerator cursor. It starts at 0 as a field default; `Reset` sets it to -1, so
        /// `MoveNext` must run before `Current` or `CurrentName` is read.
        /// </summary>
        int m_num;

        public int Length() {
            return m_Markers.Count;
        }

        public object Current {
            get {
                // Looks the marker up through `Names[m_num]`, so the order of `Names` sets the
                // order of enumeration. Each read returns a new `FPoint`.
                VD3 v = m_Markers[m_Markers.Names[m_num]].Pt3D;
                return new FPoint(v.X, v.Y, v.Z);
            }
        }

        public string CurrentName {
            get {
                return m_Markers.Names[m_num];
            }
        }

        public void Reset() {
            m_num = -1;
        }

        public bool MoveNext() {
            m_num++;
            // Once the cursor reaches `Count`, it stays past the end until `Reset` is called.
            if (m_num >= m_Markers.Count) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes one DXF TEXT entity as group-code/value pairs: 0 for the entity type, 5 for the
        /// handle, 8 for the layer, 10/20/30 for the insertion point, 40 for the height and 1 for
        /// the text.
        /// </summary>
        private void WriteDxfText(TextWriter tw, int num, FPoint fpt, string name) {

            tw.WriteLine("0\nTEXT");
            tw.WriteLine("5");
            tw.WriteLine(num.ToString());
            tw.WriteLine("8"); 
            tw.WriteLine("NAMES"); //layer name
            tw.WriteLine("10"); //(start) point, x
            // Invariant culture keeps '.' as the decimal separator whatever the user's locale is.
            tw.WriteLine(fpt.X.ToString(CultureInfo.InvariantCulture));
            tw.WriteLine("20");
            tw.WriteLine(fpt.Y.ToString(CultureInfo.InvariantCulture));  
            tw.WriteLine("30");
            tw.WriteLine(fpt.Z.ToString(CultureInfo.InvariantCulture));
            tw.WriteLine("40");
            tw.WriteLine(0.2.ToString(CultureInfo.InvariantCulture)); //heigth
            tw.WriteLine("1"); //text
            tw.WriteLine((string)name);
        }

        private void m_btnDxf_Click(object sender, EventArgs e) {
            string filename = Shell.ChooseFileForSave("Choose file", "Dxf files(*.dxf)|*.dxf", null);
            // A null file name means the save dialog was cancelled, so nothing is written.
            if (filename != null) {
                //first select scale
                UnitsDlg dlg = new UnitsDlg("Export scale");
                dlg.ShowDialog();

                Cursor saveCursor = Cursor;
                try {
                    Cursor = Cursors.WaitCursor;

                    //here we transform coordinates to user units
                    float scale = UNITSHelper.GetUnitValue((UNITS)dlg.use_units, 1);

                    StreamWriter sw = new System.IO.StreamWriter(filename, false);
                    // Group 999 is a DXF comment naming the executable; the entities then go into
                    // a single ENTITIES section.
                    sw.Write("999\n");
                    sw.Write("Created by " + Path.GetFileNameWithoutExtension(Application.ExecutablePath) + "\n");
                    sw.Write("0\nSECTION\n");
                    sw.Write("2\nENTITIES\n");
                    // `Current` in this class returns an `FPoint`, so the else branch below wraps
                    // each point in an `FPointA` with 0 as its fourth value.
                    IVertexEnumerator ioe = (IVertexEnumerator)this;
                    ioe.Reset();
                    int num = 0;
                    while (ioe.MoveNext()) {
                        object obj = ioe.Current;
                        FPointA fp;
                        if (obj is FPointA) {
                            fp = (FPointA)obj;
                            fp.X /= scale;
                            fp.Y /= scale;
                            fp.Z /= scale;
                        } else {
                            FPoint fpt = (FPoint)obj;
                            fp = new FPointA(fpt.X / scale, fpt.Y / scale, fpt.Z / scale, 0);
                        }

                        // `num` is pre-incremented, so text handles start at 1. `CurrentName`
                        // reads the same cursor as `Current`, so each label matches its point.
                        WriteDxfText(sw, ++num, fp.Point, CurrentName);
                        PtbExporter.pointVertex(sw, ref fp.Point);
                    }

                    foreach (ArrayList lll in g_line.Lines) {                        
                        // Polylines with fewer than two grips are skipped. Vertices come straight
                        // from the grips and are scaled like the points.
                        if (lll.Count > 1) {
                            PtbExporter.plineStart(sw);
                            foreach (EGrip gg in lll) {
                                FPoint fp = new FPoint(gg.Point.X/scale, gg.Point.Y/scale, gg.Point.Z/scale);
                                PtbExporter.plineVertex(sw, ref fp);
                            }
                            PtbExporter.plineEnd(sw);
                        }
                    }

                    // Closes the section and ends the file. Any exception is logged, and the
                    // finally block restores the cursor.
                    sw.Write("0\nENDSEC\n");
                    sw.Write("0\nEOF\n");
                    sw.Close();
                } catch (Exception ee) {
                    LogWin.TraceError(ee);
                } finally {
                    Cursor = saveCursor;
                }
            }
        }

        private void m_btnMerge_Click(object sender, EventArgs e) {
            // Merging needs a base item chosen in the cloud list.
            if (m_Clouds.SelectedIndex < 0) {
                MessageBox.Show("Base object must be selected in listbox");
                return;
            }
            if (MergeHandler != null) {
                MergeHandler(m_Clouds.SelectedItem.ToString());
            }
        }

        private void m_Clouds_SelectedIndexChanged(object sender, EventArgs e) {
            if (m_Clouds.SelectedItem == null) {
                return;
            }
            // For example, selecting "scan1" sets the name box to "scan1$".
            textCurrentMarker.Text = m_Clouds.SelectedItem.ToString() + "$";
        }

        protected override void btnSave_Click(object sender, EventArgs e) {
            // The file is reworked only when the save returned a path ending in "mrk".
            string f = MarkersIO.Save(m_Markers, 1, null);
            if (f == null || !f.EndsWith("mrk")) {
                return;
            }


            string nm;
            // The prefix comes from the selected cloud, or from the first cloud when none is
            // selected; with no clouds the file is left as saved.
            if (m_Clouds.SelectedItem != null) {
                nm = m_Clouds.SelectedItem.ToString() + "$";
            } else if (m_Clouds.Items.Count > 0) {
                nm = m_Clouds.Items[0].ToString() + "$";
            } else {
                return;
            }

            // The whole file is read and closed before the `StreamWriter` below reopens it and
            // truncates it.
            StreamReader sr = new StreamReader(f);
            ArrayList lines = new ArrayList();
            while (true) {
                String l = sr.ReadLine();
                if (l == null) {
                    break;
                } else {
                    lines.Add(l);
                }
            }
            sr.Close();
            int p = -1;


            for (int i = 0; i < lines.Count; ++i) {
                string l = (string)lines[i];
                if (l.StartsWith(nm)) {
                    p = i;
                    break;
                }
            }

            // Nothing changes when no line starts with the prefix or when that line is already
            // first.
            if (p == 0 || p == -1) {
                return;
            }

            // Moves the first matching line to the top and keeps the others in order; for example,
            // lines [a,b,c] with the match at c become [c,a,b].
            StreamWriter sw = new StreamWriter(f);
            sw.WriteLine((string)lines[p]);
            for (int i = 0; i < lines.Count; ++i) {
                if (i == p) {
                    continue;
                }
                string l = (string)lines[i];
                sw.WriteLine(l);
            }
            sw.Close();
        }

        private void checkBox_line_CheckedChanged(object sender, EventArgs e) {

        }

        private string NewMarkerName() {
            string s = textCurrentMarker.Text;
            // Increments the number after the last '$': "scan1$4" gives "scan1$5". Null is
            // returned when there is no '$', when the part after it is not an integer (so "scan1$"
            // fails `int.Parse` and is logged), or when the new name is already stored.
            int p = s.LastIndexOf('$');
            if (p < 0) {
                return null;
            }
            string var = s.Substring(p + 1, s.Length - p - 1);
            int n = 0;
            try {
                n = int.Parse(var);
            } catch (Exception ee) {
                LogWin.TraceError(ee);
                return null;
            }

            string d = s.Substring(0, p + 1) + (++n).ToString();
            if (m_Markers.ContainsKey(d)) {
                return null;
            }
            return d;
        }

        private void CheckgLines() {
            // If any `gLines` object is already in the scene, `g_line` is left as it is. Otherwise
            // a new one is created, given the visibility of the line check box and added to the
            // scene.
            foreach (object o in m_dxctrl.DXObjects) {
                if (o is gLines) {
                    return;
                }
            }
            g_line = new gLines();
            g_line.visible = checkBox_line.Checked;
            m_dxctrl.DXObjects.Add(g_line);
        }

        private void m_checkBoxLine_CheckedChanged(object sender, EventArgs e) {
            // Checking Line starts a new polyline, and later picks append to it while the box
            // stays checked. Unchecking only stops the appending.
            if (m_checkBoxLine.Checked) {
                CheckgLines();
                g_line.NewLine();
            }
        }
    }
}

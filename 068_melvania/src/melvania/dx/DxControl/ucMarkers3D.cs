/*
 * Keeps 3D marker grips in a DirectX scene in step with the marker collection m_Markers, and
 * offers picking, camera moves, DXF export and cloud-aware saving for those markers. Markers
 * accepted through OnMarkerAdded or the AddMarker overloads become MarkerGrip objects in the
 * control's DXObjects list. Grips are found again by MeshName through AllMarkers, which rebuilds a
 * name table on every call. Picking hooks the control's MouseDown, casts a ray and keeps the
 * nearest hit; with the Line toggle on, each picked grip is also appended to a gLines polyline
 * object kept in the scene. The class enumerates its markers as vertices, and the DXF export walks
 * them with Reset, MoveNext and Current before writing the polylines.
 */
using System;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using melvania;
using melvania.processing;
using melvania.processing.markers;
using melvania.lib.MarkerControls;
using melvania.lib.Interfaces;
using melvania.DxExport;
using melvania.lib.Gen;
using melvania.lib.Winc;
using norlania.IO;
using norlania.lib.math.geom;

namespace melvania.dx.DxControl
{
    /// <summary>
    /// Summary description for ucMarkers3d.
    /// </summary>

    public class ucMarkers3d : ucMarkersPage, IVertexEnumerator, IEnumerator
    {
        #region constructor
        /// <summary>
        /// Stores the scene control; most methods dereference m_dxctrl without a null check, so
        /// they only work once a real control has been passed here.
        /// </summary>
        public ucMarkers3d(DXControl ctrl)
        {
            //
            // Required for Windows.Forms Class Composition Designer support
            //
            InitializeComponent();
            m_dxctrl = ctrl;
        }
        #endregion
        #region designer section
        private System.Windows.Forms.Button m_btnView2Marker;
        private System.Windows.Forms.Button m_btnCamera2Marker;
        /// <summary>
        /// Handler attached to the control's MouseDown while picking; the same instance is kept so
        /// PickClicked and Pick can detach it again.
        /// </summary>
        MouseEventHandler m_evh;
        DXControl m_dxctrl;
        private System.Windows.Forms.Button m_btnDxf;
        private System.Windows.Forms.Button m_btnMerge;
        /// <summary>
        /// The selected entry names the base object for Merge and supplies the marker name prefix
        /// (entry text plus "$").
        /// </summary>
        public System.Windows.Forms.ListBox m_Clouds;
        private System.Windows.Forms.CheckBox m_checkBoxLine;
        /// <summary>
        /// Called with the selected cloud name when Merge is clicked; when it is null the click
        /// does nothing.
        /// </summary>
        public GeneralStringHandler MergeHandler;

        public DXControl DX
        {
            get { return m_dxctrl; }
        }
        /// <summary>
        /// Current polyline collection; CheckgLines may replace it with a new instance that it also
        /// adds to the scene.
        /// </summary>
        public gLines g_line = new gLines();

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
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
        #region properties

        /// <summary>
        /// Rebuilds the whole name table and looks the name up, so the result is null when no grip
        /// has that name.
        /// </summary>
        EGrip GetMarker(string name)
        {
            return AllMarkers()[name] as EGrip;
        }
        /// <summary>
        /// Throws when nothing is selected in checklistMarkers; the click handlers test
        /// SelectedItem first, but _moveMarker does not.
        /// </summary>
        EGrip SelectedMarker
        {
            get
            {
                return GetMarker(checklistMarkers.SelectedItem.ToString());
            }
        }
        /// <summary>
        /// Grows faster than linearly with the track bar: value v gives v^(ln(v+1)/2). For example,
        /// 1 gives 1, 4 gives about 3.05, and 0 gives 1 because 0^0 is 1.
        /// </summary>
        public override float GripSize
        {
            get 
            {
                int val = m_trackBarSize.Value;
                return (float) Math.Pow((double)val, Math.Log((double)(val + 1)) * 0.5);
            }
        }
        #endregion
        #region member functions

        /// <summary>
        /// Clears the marker list only when the control has dropped back to the Undef mode; a null
        /// control leaves the list untouched.
        /// </summary>
        public void OnStateChanged()
        {
            if (m_dxctrl != null && m_dxctrl.Mode == EMode.Undef)
                checklistMarkers.Items.Clear();
        }

        bool HasSameName(string sName, Hashtable h)
        {
            return (h.ContainsKey(sName));
        }
        /// <summary>
        /// Maps each checked name to its grip, or to null when no grip carries that name.
        /// </summary>
        Hashtable CheckedMarkers()
        {
            Hashtable HT = AllMarkers();
            Hashtable HT1 = new Hashtable();
            foreach( string name in checklistMarkers.CheckedItems )
                HT1.Add(name, HT[name]);
            return HT1;
        }

        /// <summary>
        /// Built fresh from the scene on each call; Hashtable.Add throws if two EGrip objects share
        /// a MeshName, which the duplicate check in AddMarker prevents for grips added here.
        /// </summary>
        Hashtable AllMarkers()
        {
            Hashtable HTmarker = new Hashtable();
            foreach (IDXObject O in m_dxctrl.DXObjects)
            {
                if( O is EGrip )
                {
                    EGrip M = O as EGrip;
                    string name = M.MeshName;
                    HTmarker.Add(name, M);
                }
            }
            return HTmarker;
        }
        /// <summary>
        /// Does nothing while the scene is empty; in spherical mode the grip takes the pick radius
        /// of the first scene object, otherwise 0.
        /// </summary>
        public void AddMarker(Marker _m)
        {
            if (m_dxctrl.DXObjects.Count == 0)
                return;
            Marker m = new Marker(_m);
            float rad = (m_dxctrl.Mode == EMode.ModeSpherical) ? ((IDXObject)m_dxctrl.DXObjects[0]).PickRad : 0.0f;
            AddMarker(m, Color.Red, rad);
        }
        /// <summary>
        /// Public entry that places a red grip.
        /// </summary>
        public void AddMarker(VD3 pt, string name, float rad, MarkerType tp)
        {
            AddMarker( pt, name, Color.Red, rad, tp);
        }
        private void AddMarker( VD3 pt, string name, Color col, float rad, MarkerType tp)
        {
            Marker m = new Marker(name, new VD3(pt.X, pt.Y, pt.Z));
            m.Type = tp;
            this.AddMarker(m, col, rad);
        }
        /// <summary>
        /// A name that already has a grip is skipped. The grip is added to the scene and the scene
        /// is flagged before the marker is recorded in m_Markers.
        /// </summary>
        private void AddMarker(Marker _ma, Color col, float rad)
        {
            if (m_dxctrl != null)
            {
                if (HasSameName(_ma.Name, AllMarkers()))
                    return;
                	
                Grip M = new MarkerGrip(GripSize, _ma.Point3D, col, _ma.Name, rad);
                m_dxctrl.DXObjects.Add(M);
                m_dxctrl.SetSceneChanged();
                m_Markers.AddMarker(_ma);
            }
        }
        /// <summary>
        /// Only left clicks count. Every scene object is ray-tested, and the hit nearest the ray
        /// origin wins; for example, hits at distances 3 and 5 give the point at 3.
        /// </summary>
        void Pick(object sender, MouseEventArgs ea)
        {
            if (ea.Button != MouseButtons.Left)
                return;
            bool bpick = false;
            float d0 = float.MaxValue;
            Vector3 v3Dir;
            Vector3 v3Orig;
            m_dxctrl.Scene.DirAndOrig(out v3Dir, out v3Orig, ea.X, ea.Y);
            Vector3 v3Pnt = new Vector3();
            // v3Fnd stays the zero vector unless some object reports a hit, and it is only read
            // when bpick is true.
            Vector3 v3Fnd = v3Pnt = new Vector3();
            foreach (IDXObject Item in m_dxctrl.DXObjects)
                if (Item.PickPoint(m_dxctrl.Scene, ea.X, ea.Y, Matrix.Identity, out v3Pnt))
                {
                    Vector3 difv = v3Pnt - v3Orig;
                    float d = difv.Length();
                    if (d < d0)
                    {
                        v3Fnd = v3Pnt;
                        float rad = Item.PickRad;
                        d0 = d;
                    }
                    bpick = true;
                }
            if (bpick)
            {
                // The new marker takes the current name box text. With Line on, CheckgLines first
                // makes sure a gLines object is in the scene, then the grip of that name is
                // appended to the current polyline.
                Marker m = new Marker(textCurrentMarker.Text, new VD3(v3Fnd.X, v3Fnd.Y, v3Fnd.Z));
                m.Type = this.MType;
                m_Markers.AddMarker(m);
                if (m_checkBoxLine.Checked == true)
                {
                    CheckgLines();
                    EGrip gm = GetMarker(textCurrentMarker.Text);
                    g_line.AddPoint(gm);
                }

                // When no next name can be made, picking ends: the mouse handler is detached and
                // the Pick box is unchecked.
                string nextname = NextNumber(textCurrentMarker.Text);
                if (nextname == null)
                {
                    m_dxctrl.MouseDown -= m_evh;
                    checkBoxPick.Checked = false;
                    return;
                }
                else
                    textCurrentMarker.Text = nextname;
            }
            else
                MessageBox.Show(this.ParentForm, "Point Not Found");
        }
        /// <summary>
        /// The base class decides whether to accept the marker; only an accepted marker gets a
        /// grip.
        /// </summary>
        public override bool OnMarkerAdded(Marker m)
        {
            if (!base.OnMarkerAdded(m))
                return false;
            AddMarker(m);
            return true;
        }
        /// <summary>
        /// Moves the matching grip to the marker's new point. It returns false when the base
        /// rejects the change or the name is unknown; any exception is swallowed and true is
        /// returned.
        /// </summary>
        public override bool OnMarkerChanged(Marker m)
        {
            try
            {
                if (!base.OnMarkerChanged(m))
                    return false;
                if (!HasMarker(m.Name))
                    return false;

                EGrip M = GetMarker(m.Name);
                M.Point = m.Pt3D;
                m_dxctrl.SetSceneChanged();
            }
            catch { }
            return true;
        }
        /// <summary>
        /// The marker record and its grip are removed before g_line.CheckAlive runs against the
        /// scene, so the removed grip is already gone from DXObjects when the lines are checked.
        /// </summary>
        public override bool OnMarkerRemoved(Marker m)
        {
            if (!base.OnMarkerRemoved(m))
                return false;
            m_Markers.RemoveMarker(m.Name);
            m_dxctrl.DXObjects.Remove(GetMarker(m.Name));
            g_line.CheckAlive(m_dxctrl);
            m_dxctrl.SetSceneChanged();
            return true;
        }
        /// <summary>
        /// Converts a pixel offset into a world shift. In perspective, mul is the camera angle per
        /// pixel of height, scaled by the marker's distance from the camera; for example, Angle
        /// 0.8, height 400 and distance 50 turn dx = 10 into a shift of 10 × 0.002 × 50 = 1.0.
        /// Orthographic views use OrtParam per pixel of width with a distance of 1. A marker must
        /// be selected.
        /// </summary>
        public override void _moveMarker(int dx, int dy)
        {
            S3DirectX DX = m_dxctrl.Scene;
            Camera C = DX.Camera;

            float mul;
            float dist;
            if (DX.ProjectionType == ProjectionType.perspective)
            {
                mul = C.Angle / DX.height;
                VD3 d3 = SelectedMarker.Point;
                dist = ((new Vector3((float)d3.X, (float)d3.Y, (float)d3.Z)) - C.CameraPosition).Length();
            }
            else
            {
                mul = C.OrtParam / DX.width;
                dist = 1;
            }
            // A zero offset leaves the grip, the marker and the scene alone.
            if (dx != 0 || dy != 0)
            {
                Vector3 v3;
                Camera.GetShift(out v3, C, dx * mul * dist, dy * mul * dist, 0);
                SelectedMarker.Point +=new VD3(v3.X, v3.Y, v3.Z);
                
                // Copies the grip's new point back into the marker record and raises
                // MarkerChanged, so both stay at the same position.
                Marker m = this.m_Markers[SelectedMarker.MeshName];
                m.Pt3D = SelectedMarker.Point;
                m_Markers.MarkerChanged(m);

                m_dxctrl.SetSceneChanged();
                m_dxctrl.SetSceneChanged();
            }

        }
        /// <summary>
        /// Places one marker at the camera's look-at point with radius 0, then unchecks Add so each
        /// click adds only one marker.
        /// </summary>
        public override void AddClicked()
        {
            if (m_dxctrl != null && checkBoxAdd.Checked)
            {
                Vector3 cam = m_dxctrl.Scene.Camera.PointToLookAt;
                VD3 cam3d = new VD3(cam.X, cam.Y, cam.Z);
                AddMarker(cam3d, textCurrentMarker.Text , 0, this.MType);
                checkBoxAdd.Checked = false;
            }
        }
        /// <summary>
        /// A fresh handler is attached each time picking starts, and the stored one is detached
        /// when it stops. The cloud list is disabled meanwhile, so its selection cannot rewrite the
        /// current marker name during picking.
        /// </summary>
        public override void PickClicked()
        {
            if (checkBoxPick.Checked)
            {
                this.m_evh = new MouseEventHandler(this.Pick);
                this.m_dxctrl.MouseDown += this.m_evh;
                m_Clouds.Enabled = false;
            }
            else
            {
                this.m_dxctrl.MouseDown -= this.m_evh;
                m_Clouds.Enabled = true;
            }
        }
        /// <summary>
        /// Applies the current GripSize to every grip in the scene, not only to the checked ones.
        /// </summary>
        public override void SizeScrolled()
        {
            Hashtable HT = AllMarkers();
            foreach( EGrip M in HT.Values )
                M.Radius = GripSize;
            m_dxctrl.SetSceneChanged();
        }
        /// <summary>
        /// shownames is static on Grip, so the setting affects every grip at once.
        /// </summary>
        public override void ShowNameChanged()
        {
            Grip.shownames = checkBox_name.Checked;
            m_dxctrl.SetSceneChanged();
        }
        public override void LineChanged()
        {
            g_line.visible = checkBox_line.Checked;
            m_dxctrl.SetSceneChanged();
        }
        /// <summary>
        /// Needs a selection; the chosen color goes to both the grip and the marker record.
        /// </summary>
        public override void MarkerColorChanged()
        {
            if (checklistMarkers.SelectedItem == null)
                return;
            EGrip M = SelectedMarker;
            M.DXColor = m_ucColor.Color;

            Marker m = m_Markers[checklistMarkers.SelectedItem.ToString()];
            m.Color = m_ucColor.Color;

            m_dxctrl.SetSceneChanged();
        }
        /// <summary>
        /// The color applies to the whole g_line, across all of its polylines.
        /// </summary>
        public override void LineColorChanged()
        {
            g_line.DXColor = m_ucColor.Color;

            m_dxctrl.SetSceneChanged();
        }
        #endregion
        #region actions

        public override void OnIdle(object obj, EventArgs args)
        {
            base.OnIdle(obj, args);
        }
        /// <summary>
        /// Moves the camera itself onto the selected marker.
        /// </summary>
        private void m_btnCamera2Marker_Click(object sender, System.EventArgs e)
        {
            if (checklistMarkers.SelectedItem == null)
                return;
            EGrip M = SelectedMarker;
            VD3 d3 = M.Point;
            Vector3 v3 = new Vector3((float)d3.X, (float)d3.Y, (float)d3.Z);
            m_dxctrl.Scene.Camera.CameraPosition = v3;
            m_dxctrl.SetSceneChanged();
        }
        /// <summary>
        /// Keeps the camera in place and aims it at the selected marker.
        /// </summary>
        private void m_btnView2Marker_Click(object sender, System.EventArgs e)
        {
            if (checklistMarkers.SelectedItem == null)
                return;
            EGrip M = SelectedMarker;
            VD3 d3 = M.Point;
            Vector3 v3 = new Vector3((float)d3.X, (float)d3.Y, (float)d3.Z);
            m_dxctrl.Scene.Camera.PointToLookAt = v3;
            m_dxctrl.SetSceneChanged();
        }
        #endregion
        #region IVertexEnumerator Members
        /// <summary>
        /// Enumerator cursor: Reset sets it to -1, and Current and CurrentName are valid only after
        /// MoveNext returns true. It starts at 0, so IsFirst is true before any Reset.
        /// </summary>
        private int m_num;

        public int Count
        {
            get { return m_Markers.Count; }
        }
        /// <summary>
        /// All markers form one segment.
        /// </summary>
        public int Segments
        {
            get { return 1; }
        }
        public bool IsFirst
        {
            get { return m_num == 0; }
        }
        public virtual bool HasA { get { return false; } }
        public virtual bool HasRGB { get { return false; } }

        /// <summary>
        /// Any s of 1 or less returns the marker count; a larger s returns -1.
        /// </summary>
        public int GetCount(int s)
        {
            if (s > 1)
                return -1;
            return m_Markers.Count;
        }
        /// <summary>
        /// No resources are held, so there is nothing to release.
        /// </summary>
        public void Free()
        {
        }
        public int Length()
        {
            return m_Markers.Count;
        }

        /// <summary>
        /// Reads the marker at the cursor position in m_Markers.Names and returns it as an FPoint.
        /// </summary>
        public object Current
        {
            get
            {
                VD3 pt = m_Markers[m_Markers.Names[m_num]].Pt3D;
                return new FPoint(pt.X, pt.Y, pt.Z);
            }
        }
        public string CurrentName
        {
            get
            {
                return m_Markers.Names[m_num];
            }
        }
        public void Reset()
        {
            m_num = -1;
        }
        public bool MoveNext()
        {
            m_num++;
            if (m_num >= m_Markers.Count)
                return false;

            return true;
        }
        /// <summary>
        /// Writes a DXF TEXT entity using its group codes: 0 is the entity type, 5 the handle, 8
        /// the layer (NAMES), 10, 20 and 30 the insertion X, Y and Z, 40 the text height (0.2), and
        /// 1 the text itself.
        /// </summary>
        void WriteDxfText(TextWriter tw
            , int num
            , FPoint fpt
            , string name)
        {
            tw.WriteLine("0\nTEXT");
            tw.WriteLine("5");
            tw.WriteLine(num.ToString());
            tw.WriteLine("8");
            tw.WriteLine("NAMES");
            tw.WriteLine("10");
            // The numbers are written with the invariant culture's format.
            tw.WriteLine(fpt.X.ToString(CultureInfo.InvariantCulture));
            tw.WriteLine("20");
            tw.WriteLine(fpt.Y.ToString(CultureInfo.InvariantCulture));
            tw.WriteLine("30");
            tw.WriteLine(fpt.Z.ToString(CultureInfo.InvariantCulture));
            tw.WriteLine("40");
            tw.WriteLine((0.2).ToString(CultureInfo.InvariantCulture));
            tw.WriteLine("1");
            tw.WriteLine(name);
        }

        /// <summary>
        /// Returns quietly when no file is chosen. Otherwise it writes an ENTITIES section: a text
        /// label and a point for each marker, then a polyline for each line in g_line. Exceptions
        /// are logged, and the cursor is restored afterwards.
        /// </summary>
        private void m_btnDxf_Click(object sender, EventArgs e)
        {
            string name = Shell.ChooseFileForSave("Choose file", "Dxf files(*.dxf)|*.dxf", null);
            if (name != null)
            {
                UnitsDlg Dlg = new UnitsDlg("Export scale");
                Dlg.ShowDialog();
                Cursor cur = this.Cursor;
                try
                {
                    this.Cursor = Cursors.WaitCursor;
                    // Each exported coordinate is divided by this value; for example, a divisor of
                    // 1000 turns 2500 into 2.5.
                    float unitdiv = UNITSHelper.GetUnitValue((UNITS)Dlg.use_units, 1);
                    StreamWriter tw = new StreamWriter(name, false);
                    tw.Write("999\nCreated by " +
                         Path.GetFileNameWithoutExtension(Application.ExecutablePath) +
                         "\n");
                    tw.Write("0\nSECTION\n");
                    tw.Write("2\nENTITIES\n");

                    IVertexEnumerator VertEnum = this;

                    VertEnum.Reset();
                    int num = 0;
                    while (VertEnum.MoveNext())
                    {
                        object o = VertEnum.Current;

                        FPointA fpt;

                        // FPointA values are scaled in place; a plain FPoint is copied into a new
                        // FPointA with the constant last argument.
                        if (o is FPointA)
                        {
                            fpt = (FPointA)o;
                            fpt.X /= unitdiv;
                            fpt.Y /= unitdiv;
                            fpt.Z /= unitdiv;
                        }
                        else
                        {
                            FPoint p = (FPoint)o;
                            fpt = new FPointA(p.X / unitdiv, p.Y / unitdiv, p.Z / unitdiv, 655360000);
                        }

                        // Handles count up from 1. The label is written before the point and uses
                        // the name at the same cursor position.
                        WriteDxfText(tw, ++num, fpt.Point, CurrentName);
                        PtbExporter.pointVertex(tw, ref fpt.Point);
                    }

                    //  lines

                    foreach (ArrayList LN in g_line.Lines)
                    {
                        // Lines with fewer than two grips are skipped, since a polyline needs at
                        // least two vertices.
                        if (LN.Count > 1)
                        {
                            PtbExporter.plineStart(tw);
                            foreach (EGrip m in LN)
                            {
                                FPoint fpt = new FPoint(m.Point.X / unitdiv,
                                                        m.Point.Y / unitdiv,
                                                        m.Point.Z / unitdiv);
                                PtbExporter.plineVertex(tw, ref fpt);
                            }
                            PtbExporter.plineEnd(tw);
                        }
                    }

                    //    end
                    tw.Write("0\nENDSEC\n");
                    tw.Write("0\nEOF\n");

                    VertEnum.Free();
                    tw.Close();

                }
                catch(Exception exc)
                {
                    LogWin.TraceError(exc);
                }
                this.Cursor = cur;
            }
        }
        /// <summary>
        /// Requires a selected cloud before handing its name to MergeHandler.
        /// </summary>
        private void m_btnMerge_Click(object sender, EventArgs e)
        {
            if (m_Clouds.SelectedIndex < 0)
            {
                MessageBox.Show("Base object must be selected in listbox");
                return;
            }
            if(MergeHandler!=null)
                MergeHandler(m_Clouds.SelectedItem.ToString());
        }

        /// <summary>
        /// Sets the name prefix to "cloud$", so new markers are numbered after the '$'.
        /// </summary>
        private void m_Clouds_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_Clouds.SelectedItem == null)
                return;
            this.textCurrentMarker.Text = m_Clouds.SelectedItem.ToString() + "$";
        }

        /// <summary>
        /// Saves the markers and then works only on a file whose path ends in "mrk". It finds the
        /// first line starting with the selected cloud's name (or the first cloud's, if none is
        /// selected) plus "$" and rewrites the file with that line moved to the top. For example,
        /// [A, B, c$1, C] becomes [c$1, A, B, C]. With no clouds, no match, or a match already
        /// first, the saved file stays as it is.
        /// </summary>
        protected override void btnSave_Click(object sender, System.EventArgs e)
        {
            string file = MarkersIO.Save(m_Markers, 1.0, null);
            if (file == null || !file.EndsWith("mrk"))
                return;
            string cloudName = "";
            if (m_Clouds.SelectedItem != null)
               cloudName = m_Clouds.SelectedItem.ToString()+ "$";
            else
                if (m_Clouds.Items.Count > 0)
                    cloudName = m_Clouds.Items[0].ToString()+ "$";
                else
                    return;
            // find index
            StreamReader sr = new StreamReader(file);
            ArrayList all_lines = new ArrayList();
            string line;
            while ((line = sr.ReadLine()) != null)
                all_lines.Add(line);
            sr.Close();
            int ind=-1;
            for (int index = 0; index < all_lines.Count; index++)
            {
                string item = (string)all_lines[index];
                if (item.StartsWith(cloudName))
                {
                    ind = index;
                    break;
                }
            }
            if (ind == 0 || ind == -1)
                return;
            StreamWriter sw = new StreamWriter(file);
            // if index =0, this is not cloud, but entire project
            sw.WriteLine((string)all_lines[ind]);
            for (int index = 0; index < all_lines.Count; index++)
                if (index != ind)
                {
                    string item = (string)all_lines[index];
                    sw.WriteLine(item);
                }
            sw.Close();
        }

        private void checkBox_line_CheckedChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Increments the number after the last '$', so "c$7" gives "c$8". It returns null when
        /// there is no '$', when the suffix is empty or not an int (the error is logged), or when
        /// the new name already exists.
        /// </summary>
        string NewMarkerName()
        {
            string name = this.textCurrentMarker.Text;
            int ind = name.LastIndexOf('$');
            if (ind < 0)
                return null;

            string str = name.Substring(ind + 1, name.Length - ind - 1);

            int val = 0;
            try
            {
                val = int.Parse(str);
            }
            catch (Exception e)
            {
        LogWin.TraceError(e);
                return null;
            }
            string header = name.Substring(0,ind + 1);
            int next = val + 1;
            string newname = header + next.ToString();
            if (m_Markers.ContainsKey(newname))
                return null;
            return newname;
        }
        /// <summary>
        /// Leaves g_line alone when any gLines object is already in the scene; otherwise a new one,
        /// visible per checkBox_line, is created and added.
        /// </summary>
        void CheckgLines()
        {
            foreach (IDXObject O in m_dxctrl.DXObjects)
                if (O is gLines)
                    return;
            g_line = new gLines();
            g_line.visible = checkBox_line.Checked;
            m_dxctrl.DXObjects.Add(g_line);
        }

        /// <summary>
        /// Turning Line on starts a new polyline, so later picks go into a fresh line; turning it
        /// off does nothing here.
        /// </summary>
        private void m_checkBoxLine_CheckedChanged(object sender, EventArgs e)
        {
            if (m_checkBoxLine.Checked == true)
            {
                CheckgLines();
                g_line.NewLine();
            }
        }

        #endregion
    }
}

/*
 * Displays a point cloud read from a PLD file by splitting it into area caches whose detail level
 * is chosen from the camera and two point budgets. Render recomputes area priorities, sort order
 * and levels only when the camera moved or a change was flagged, then signals a background loader
 * thread, which frees or fills each area's cache and asks the host control to redraw. The loader
 * and GetMinMaxA take a one-slot semaphore around their passes over the cache array, while a stop
 * event and a wake event steer the thread. The Host setter starts the thread, OnDelete stops it
 * and resets the areas, and OnReset starts a new one; setting MaxA runs that whole cycle and
 * rebuilds the caches.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DX = Microsoft.DirectX;
using D3D = Microsoft.DirectX.Direct3D;

using System.Reflection;

using melvania.DxExport;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Gen;
using melvania.dx.DxControl;
using melvania.dx.DxProvider;
using System.Threading;

namespace melvania.dx.DxMeshProvider {
    /// <summary>
    /// PLD point cloud file viewer
    /// </summary>
    public class PointCloudPLD : PLDFile, IPointCloud, IDXObject {
        #region IPointCloud Members
        public const int MinPoints = 300000;

        /// <summary>
        /// Always reports a point list; assigned values are ignored.
        /// </summary>
        public virtual DX.Direct3D.PrimitiveType Mode {
            get { return DX.Direct3D.PrimitiveType.PointList; }
            set { }
        }
        /// <summary>
        /// Each read opens a new PLDFile over the same file name, so every caller gets its own
        /// enumerator; assigned values are ignored.
        /// </summary>
        public virtual IVertexEnumerator VertexEnum {
            get {
                return new PLDFile(m_Filename);
            }
            set { }
        }

        //--------------
        private int m_minA = 0;
        private int m_maxA = 0x7FFF0000;
        /// <summary>
        /// One cache per area, created in Init. Render reorders this array by priority, so an index
        /// does not stay tied to one area.
        /// </summary>
        public PLDAreaCash[] m_Cash;

        /// <summary>
        /// Read by the loader thread in each UpdateCash call; setting it alone does not reload
        /// areas already cached, so set MinA before MaxA when changing both.
        /// </summary>
        public virtual int MinA {
            get { return m_minA; }
            set { m_minA = value; }
        }
        public virtual int MaxA {
            get { return m_maxA; }
            // Stops and joins the loader, discards caches and effect, builds fresh caches and sync
            // objects, then starts a new loader that reloads every area with the new upper limit.
            // m_dxctrl must already be set, since its scene is flagged below. The settings page is
            // added back only when OnDelete removed it.
            set {
                OnDelete();
                Init();
                // Assigned after Init and before Start so the new thread's first pass already uses
                // the new limit.
                m_maxA = value;
                m_CashLoadThread.Start();
                if(m_Settings == null && this.m_dxctrl.DockingManager != null) {
                    melvania.lib.Winc.ToolsWindow dock = this.m_dxctrl.DockingManager;
                    m_Settings = new DXCLODPage(this, m_dxctrl);
                    m_Settings.Name = m_Settings.Text = string.Format("LOD({0})", m_Filename);
                    dock.AddToolWindow(m_Settings);
                }
                m_dxctrl.Scene.SceneChanged = true;
            }
        }
        /// <summary>
        /// Combines the ranges of all areas that are not hidden. With no visible areas min stays
        /// Int32.MaxValue and max Int32.MinValue; if an area throws, the values gathered so far are
        /// kept and the error is only logged.
        /// </summary>
        public virtual void GetMinMaxA(out int min, out int max) {
            min = Int32.MaxValue;
            max = Int32.MinValue;
            try {
                // Holds the semaphore so the loader cannot run UpdateCash or FreeCash on an area
                // during the scan.
                m_Semaphore.WaitOne();
                for (int i = 0; i < m_Cash.Length; i++) {
                    if (m_Cash[i].Priority != EPriority.EHidden) {
                        int b = Int32.MaxValue;
                        int e = Int32.MinValue;
                        m_Cash[i].GetMinMaxA(out b, out e);
                        if (b < min) min = b;
                        if (e > max) max = e;
                    }
                }
            } catch (Exception x) {
                LogWin.TraceError(x);
            } finally {
                m_Semaphore.Release(1);
            }
        }
        /// <summary>
        /// Passed to each UpdateCash call by the loader, so a change only reaches areas loaded
        /// afterward.
        /// </summary>
        private Color m_fgColor = Color.FromArgb(255, 200, 200, 130);
        public Color DXColor {
            get { return m_fgColor; }
            set { m_fgColor = value; }
        }
        /// <summary>
        /// Alias of DXColor.
        /// </summary>
        public Color MaterialColor {
            get { return DXColor; }
            set { DXColor = value; }
        }
        #endregion
        #region IDXObject Members

        private melvania.dx.DxControl.DXControl m_dxctrl = null;
        private DXCLODPage m_Settings;
        public melvania.dx.DxControl.DXControl Host {
            set {
                // Only a different control triggers start-up; setting the same control again does
                // nothing.
                if(m_dxctrl != value) {
                    m_dxctrl = value;
                    if(m_dxctrl != null) {
                        // A Thread can be started only once, so it is started here only while it
                        // is still unstarted.
                        if((m_CashLoadThread.ThreadState & ThreadState.Unstarted) != 0) m_CashLoadThread.Start();
                        if(this.m_dxctrl.DockingManager != null) {
                            melvania.lib.Winc.ToolsWindow dock = this.m_dxctrl.DockingManager;
                            m_Settings = new DXCLODPage(this, m_dxctrl);
                            m_Settings.Name = m_Settings.Text = string.Format("LOD({0})", m_Filename);
                            dock.AddToolWindow(m_Settings);
                        }
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// инициализация
        /// </summary>
        private void Init() {
            // Replaces every sync object and the cache array, so it must run only while no loader
            // thread is using them; MaxA calls it after OnDelete has joined the thread.
            m_CashLoadThread = null;
            m_CashLoadActivate = new AutoResetEvent(false);
            m_CashThreadsStop = new ManualResetEvent(false);
            m_Semaphore = new Semaphore(1, 1);
            m_Cash = new PLDAreaCash[NAreas];
            int i = 0;
            for(; i < NAreas; i++) {
                // Each cache is named by its 1-based area number and starts with both level
                // arguments at MaxLOD.
                m_Cash[i] = new PLDAreaCash((i + 1).ToString(), Areas[i], MaxLOD, MaxLOD);
            }
            ThreadStart ts = new ThreadStart(ProcessCashLoad);
            // Created but not started; the Host setter or MaxA starts it once a control is
            // attached, since the loader reads m_dxctrl.Scene.
            m_CashLoadThread = new Thread(ts);
        }

        private PLDAreaCashComparer m_Comparer = new PLDAreaCashComparer();
        /// <summary>
        /// Init uses Areas, NAreas and MaxLOD, which this class does not declare, after the base
        /// constructor has run.
        /// </summary>
        public PointCloudPLD(string fn) : base(fn) {
            m_Filename = fn;
            Init();
        }
        #region Camera Position
        string m_Filename = "";
        private DX.Vector3 m_pointToLookAt = new DX.Vector3();
        private DX.Vector3 m_cameraPosition = new DX.Vector3();
        private DX.Vector3 m_upVector = new DX.Vector3();
        private float m_Angle;
        private bool m_bPositionChanged;
        /// <summary>
        /// Returns true when the forced flag was set or any of look-at point, position, up vector
        /// or view angle differs from the stored copy; it stores the new values and clears the
        /// flag, so a second call with an unmoved camera returns false.
        /// </summary>
        private bool CameraPositionChanged(melvania.dx.DxControl.S3DirectX d3dDevice) {
            bool hasChanged = m_bPositionChanged;
            if(!m_pointToLookAt.Equals(d3dDevice.Camera.PointToLookAt)) {
                m_pointToLookAt = d3dDevice.Camera.PointToLookAt;
                hasChanged = true;
            }

            if(!m_cameraPosition.Equals(d3dDevice.Camera.CameraPosition)) {
                m_cameraPosition = d3dDevice.Camera.CameraPosition;
                hasChanged = true;
            }

            if(!m_upVector.Equals(d3dDevice.Camera.UpVector)) {
                m_upVector = d3dDevice.Camera.UpVector;
                hasChanged = true;
            }

            if(d3dDevice.Camera.Angle != m_Angle) {
                m_Angle = d3dDevice.Camera.Angle;
                hasChanged = true;
            }

            // reset flag
            m_bPositionChanged = false;

            return hasChanged;
        }
        #endregion
        #region Properties
        //--------------
        private int m_MaxStaticPoints = 5000000;
        public int MaxStaticPoints {
            get { return m_MaxStaticPoints; }
            // A new budget sets the forced flag so the next Render recomputes levels even with a
            // still camera.
            set {
                if(m_MaxStaticPoints != value) {
                    m_MaxStaticPoints = value;
                    SetPositionChanged();
                    if(m_dxctrl != null) {
                        m_dxctrl.SetSceneChanged();
                    }
                }
            }
        }
        //--------------
        private int m_MaxDynamicPoints = 2000000;
        public int MaxDynamicPoints {
            get { return m_MaxDynamicPoints; }
            set {
                if(m_MaxDynamicPoints != value) {
                    m_MaxDynamicPoints = value;
                    SetPositionChanged();
                    if(m_dxctrl != null) {
                        m_dxctrl.SetSceneChanged();
                    }
                }
            }
        }
        /// <summary>
        /// Counts the areas before the first optimized one; returns the array length when none is
        /// optimized.
        /// </summary>
        private int GetVIPCount() {
            for(int a = 0; a < m_Cash.Length; a++) {
                if(m_Cash[a].Priority == EPriority.EOptimized) {
                    return a;
                }
            }
            return m_Cash.Length;
        }
        /// <summary>
        /// Finds the first optimized area and counts the unbroken run of optimized areas from it.
        /// </summary>
        private int GetOptimizedCount() {
            int astart = 0;
            for(astart = 0; astart < m_Cash.Length; astart++) {
                if(m_Cash[astart].Priority == EPriority.EOptimized) {
                    break;
                }
            }
            int aend = 0;
            for(int a = astart; a < m_Cash.Length; a++) {
                if(m_Cash[a].Priority != EPriority.EOptimized) {
                    break;
                }
                aend++;
            }
            return aend;
        }
        /// <summary>
        /// Uses the static budget when the first area is optimized, otherwise the dynamic budget.
        /// </summary>
        private int GetOptimizedPtsCount() {
            int pts = MaxDynamicPoints;
            if(m_Cash[0].Priority == EPriority.EOptimized) {
                pts = MaxStaticPoints;
            }
            return pts;
        }
        /// <summary>
        /// VIP areas get the whole static budget, or static minus dynamic when any area is
        /// optimized; with the defaults that is 5,000,000 − 2,000,000 = 3,000,000.
        /// </summary>
        private int GetVIPPtsCount() {
            int pts = MaxStaticPoints;
            for(int a = 0; a < m_Cash.Length; a++) {
                if(m_Cash[a].Priority == EPriority.EOptimized) {
                    pts = (MaxStaticPoints - MaxDynamicPoints);
                    break;
                }
            }
            return pts;
        }
        private int GetOptimizedLOD() {
            int pts = GetOptimizedPtsCount();
            int j = 0;
            for(; j < m_Cash.Length; j++) {
                if(m_Cash[j].Priority == EPriority.EOptimized) {
                    break;
                }
            }
            return GetLODWithPoints(pts, EPriority.EOptimized, j);
        }
        /// <summary>
        /// Picks one level below the level that fits the VIP budget, never below 0.
        /// </summary>
        private int GetVIPLOD() {
            int pts = GetVIPPtsCount();
            return Math.Max(0, GetLODWithPoints(pts, EPriority.EVIP, 0) - 1);
        }

        /// <summary>
        /// Scans levels from MaxLOD down, summing counts over the run of areas with the given
        /// priority from start, and stops at the first level whose sum exceeds maxpts; the result
        /// is one above it. With MaxLOD 3, sums 100, 400, 1600, 6400 for levels 3 to 0 and maxpts
        /// 1000, level 1 overflows and 2 is returned. If no level overflows the result is 0; if
        /// MaxLOD overflows it is MaxLOD + 1.
        /// </summary>
        private int GetLODWithPoints(int maxpts, EPriority priority, int start) {
            int i = MaxLOD;
            for(; i >= 0; i--) {
                int pts = 0;
                for(int a = start; a < m_Cash.Length; a++) {
                    if(m_Cash[a].Priority != priority) break;
                    pts += m_Cash[a].GetPtsForLOD(i);
                }
                if(pts > maxpts) {
                    break;
                }
            }
            return i + 1;
        }
        private void SetPositionChanged() {
            m_bPositionChanged = true;
        }
        /// <summary>
        /// Culling volume rebuilt from the view and projection matrices on each camera change;
        /// CheckPriority reads it to set an area's priority.
        /// </summary>
        private CULLINFO m_Cull = new CULLINFO();

        /// <summary>
        /// Wakes the loader after Render has set new levels. Being auto-reset, a Set made while the
        /// loader is busy stays signalled until its next wait, so the request is not lost.
        /// </summary>
        AutoResetEvent m_CashLoadActivate = new AutoResetEvent(false);
        /// <summary>
        /// Manual-reset, so it stays set for every later check until OnReset clears it.
        /// </summary>
        ManualResetEvent m_CashThreadsStop = new ManualResetEvent(false);
        /// <summary>
        /// One slot, so it acts as a lock; unlike a Monitor, a Semaphore has no owning thread.
        /// </summary>
        Semaphore m_Semaphore = new Semaphore(1, 1);// (Monitor.Enter-Exit фигня какая то)
        #endregion
        #region Rendering
        public void Render(melvania.dx.DxControl.S3DirectX d3dDevice) {
            // All level work below runs only when the camera moved or a change was flagged;
            // otherwise the current levels are drawn as they are.
            if(CameraPositionChanged(d3dDevice)) {
                D3D.Device device = d3dDevice.Renderer;
                m_Cull.Update(device.Transform.View, device.Transform.Projection);
                for(int i = 0; i < m_Cash.Length; i++) {
                    // The area equal to Areas[0], which GetBounds also uses as the cloud's
                    // bounding cube, is always optimized; every other area gets its priority from
                    // the culling volume.
                    if(m_Cash[i].m_Area == this.Areas[0]) {
                        m_Cash[i].Priority = EPriority.EOptimized;
                    } else {
                        m_Cash[i].CheckPriority(m_Cull);
                    }
                }
                // Сортировка
                Array.Sort(m_Cash, 0, m_Cash.Length, m_Comparer);

                // определение точек скрытых зон
                for(int i = 0; i < m_Cash.Length; i++) {
                    // The loops below read VIP areas as a run from index 0 and optimized areas as
                    // one contiguous run, relying on the comparer's order.
                    if(m_Cash[i].Priority == EPriority.EHidden) {
                        // Hidden areas get MaxLOD + 1, one past the highest level index.
                        m_Cash[i].LOD = MaxLOD + 1;
                    }
                }

                // определение VIP зон
                int lodvip = GetVIPLOD();
                for(int i = 0; i < m_Cash.Length; i++) {
                    if(m_Cash[i].Priority != EPriority.EVIP) break;
                    m_Cash[i].LOD = lodvip;
                }
                // Sums the VIP areas' points at the level just chosen for them.
                int vippts = 0;
                for(int i = 0; i < m_Cash.Length; i++) {
                    if(m_Cash[i].Priority != EPriority.EVIP) break;
                    vippts += m_Cash[i].GetPtsForLOD(lodvip);
                }

                // Static budget left after the VIP points; it limits the optimized areas' total in
                // the loops below.
                int maxvippts = MaxStaticPoints - vippts;
                // Dynamic budget left after the VIP points, never negative.
                int maxoptpts = Math.Max(m_MaxDynamicPoints - vippts, 0);

                //opt
                int oaind = 0;
                for(; oaind < m_Cash.Length; oaind++) {
                    if(m_Cash[oaind].Priority == EPriority.EOptimized) {
                        break;
                    }
                }
                // Starts one past oaind, already known to be optimized, so [oaind, oaind2) covers
                // the optimized run; with none, both equal the length and lodlim is empty.
                int oaind2 = Math.Min(oaind + 1, m_Cash.Length);
                for(; oaind2 < m_Cash.Length; oaind2++) {
                    if(m_Cash[oaind2].Priority != EPriority.EOptimized) {
                        break;
                    }
                }
                int[] lodlim = new int[oaind2 - oaind];
                int minlod= Int32.MaxValue;
                int maxlod= Int32.MinValue;

                for(int i = 0; i < lodlim.Length; i++) {
                    float dist = (m_Cash[i + oaind].BoundBox.C - d3dDevice.Camera.CameraPosition).Length();
                    // Distance level: truncated log, base ScaleStep, of the distance in OutUnit
                    // units. With ScaleStep 2 and OutUnit 1, an area centre 100 away gives
                    // log2(100) ≈ 6.64, so 6.
                    lodlim[i] = (int)Math.Log(dist / this.OutUnit, ScaleStep);
                    minlod = Math.Min(minlod, lodlim[i]);
                    maxlod = Math.Max(maxlod, lodlim[i]);
                }
                for(int i = 0; i < lodlim.Length; i++) {
                    // The Areas[0] area takes the largest distance level in the run.
                    if(m_Cash[i + oaind].m_Area == Areas[0]) {
                        lodlim[i] = maxlod;
                        break;
                    }
                }

                // Finds the lowest level whose summed points, over areas whose MinLOD allows it,
                // stay within maxoptpts; scanning stops at the first overflow, and maxlod stays
                // MaxLOD if MaxLOD itself overflows.
                maxlod = MaxLOD;
                int pts = 0;
                for(int lod = MaxLOD; lod >= 0; lod--) {
                    pts = 0;
                    for(int i = 0; i < lodlim.Length; i++) {
                        if(lod <= m_Cash[i + oaind].MinLOD) {
                            pts += m_Cash[i + oaind].GetPtsForLOD(lod);
                        }
                    }
                    if(pts > maxoptpts) {
                        break;
                    }
                    maxlod = lod;
                }
                for(int i = 0; i < lodlim.Length; i++) {
                    // Shifts levels so the nearest area is at 0, then caps each by maxlod and its
                    // own MinLOD. With distance levels 6, 8, 9, maxlod 2 and large MinLODs, the
                    // shifted 0, 2, 3 become 0, 2, 2.
                    lodlim[i] = Math.Min(Math.Min(maxlod, m_Cash[i + oaind].MinLOD), lodlim[i] - minlod);
                }
                // Coarsens while the total exceeds maxvippts: each round raises every area still
                // below both maxlod and its MinLOD by one, for at most maxlod + 1 rounds.
                for(int j = 0; j <= maxlod; j++) {
                    pts = 0;
                    for(int i = 0; i < lodlim.Length; i++) {
                        pts += m_Cash[i + oaind].GetPtsForLOD(lodlim[i]);
                    }
                    if(pts <= maxvippts) {
                        break;
                    }
                    for(int i = 0; i < lodlim.Length; i++) {
                        if(lodlim[i] < maxlod && lodlim[i] < m_Cash[i + oaind].MinLOD) {
                            lodlim[i]++;
                        }
                    }
                }
                // Refines from the top: areas at maxlod are tried one level lower together, and
                // the step is kept only if the total stays strictly below maxvippts; the first
                // step that does not fit ends the loop.
                while(maxlod > 0) {
                    pts = 0;
                    for(int i = 0; i < lodlim.Length; i++) {
                        pts += m_Cash[i + oaind].GetPtsForLOD(lodlim[i] == maxlod ? maxlod - 1 : lodlim[i]);
                    }
                    if(pts < maxvippts) {
                        for(int i = 0; i < lodlim.Length; i++) {
                            if(lodlim[i] == maxlod) lodlim[i]--;
                        }
                        maxlod--;
                        
                        continue;
                    }
                    break;
                }
                // Levels are written only to the optimized run; VIP and hidden areas keep the
                // values set above.
                for(int i = 0; i < lodlim.Length; i++) {
                    m_Cash[i + oaind].LOD = lodlim[i];
                }
                // применяем новый lod
                m_CashLoadActivate.Set();
            }
            // создаем шейдер
            if(m_EffectsSupported) {
                // The effect is created once; a load failure or a device below vertex shader 1.1
                // clears m_EffectsSupported, so later frames draw without it and never retry.
                if(m_Effect == null && d3dDevice.UseShaders) {
                    if(d3dDevice.Renderer.DeviceCaps.VertexShaderVersion >= new Version(1, 1)) {
                        Type m_ObjectType = typeof(DxProvider.PointCloud);
                        Assembly m_Assy = m_ObjectType.Module.Assembly;
                        try {
                            // The resource name is scoped to the namespace of
                            // DxProvider.PointCloud, not of this class.
                            m_Effect = D3D.Effect.FromStream(d3dDevice.Renderer, m_Assy.GetManifestResourceStream(m_ObjectType, "FX.cloud.fx"), null, D3D.ShaderFlags.None, null);
                        } catch (Exception x) {
                            LogWin.TraceError(x);
                            m_Effect = null;
                        }
                        m_EffectsSupported = m_Effect != null;
                    } else {
                        m_EffectsSupported = false;
                    }
                }
            }
            // рисуем
            if(m_Effect != null && d3dDevice.UseShaders) {
                m_Effect.SetValue("matViewProjection", d3dDevice.Renderer.Transform.World * d3dDevice.Renderer.Transform.View * d3dDevice.Renderer.Transform.Projection);
                m_Effect.SetValue("CONTRAST", m_Contrast);
                // Below contrast 1 the shader brightness is m_Brightness − 0.5·m_Contrast,
                // otherwise 0.5 + m_Contrast·(m_Brightness − 1). Contrast 1 with brightness 0.5
                // gives 0; contrast 0.5 with brightness 1 gives 0.75.
                var brg = (m_Contrast < 1) ? (m_Brightness - m_Contrast * 0.5f) : (0.5f + m_Contrast * (m_Brightness - 1));
                m_Effect.SetValue("BRIGHTNESS", brg);
                // Each pass of technique 0 draws all visible areas again.
                int passCount = m_Effect.Begin(0);
                for(int pass = 0; pass < passCount; pass++) {
                    m_Effect.BeginPass(pass);
                    DoRender(d3dDevice);
                    m_Effect.EndPass();
                }
                m_Effect.End();
            } else {
                DoRender(d3dDevice);
            }
        }//Render()
        /// <summary>
        /// Draws each area that is not hidden, using the levels from Render and the points cached
        /// by the loader.
        /// </summary>
        private void DoRender(S3DirectX d3dDevice) {
            for(int i = 0; i < m_Cash.Length; i++) {
                if(m_Cash[i].Priority != EPriority.EHidden) {
                    m_Cash[i].Render(d3dDevice);
                }
            }
        }
        #endregion
        #region Handling Events
        /// <summary>
        /// Returns a cube of half-side R around the centre of Areas[0], always with true; centre x
        /// 10 and R 5 give x from 5 to 15.
        /// </summary>
        public bool GetBounds(out VD3 min, out VD3 max) {
            int x = this.Areas[0].X;
            int y = this.Areas[0].Y;
            int z = this.Areas[0].Z;
            int r = this.Areas[0].R;
            min = new VD3((double)(x - r), (double)(y - r), (double)(z - r));
            max = new VD3((double)(x + r), (double)(y + r), (double)(z + r));
            return true;
        }
        public bool PickPoint(melvania.dx.DxControl.S3DirectX s3dDevice, int x, int y, DX.Matrix wm, out DX.Vector3 best_pt) {
            bool rr = false;
            float Rad;
            float bestdist = float.MaxValue;
            best_pt = new DX.Vector3();
            // начало и направление луча
            DX.Vector3 v0, dir0;
            // Rays through the picked pixel and its right neighbour set the pick tolerance.
            s3dDevice.DirAndOrig(out v0, out dir0, x, y);
            DX.Vector3 v1, dir1;
            s3dDevice.DirAndOrig(out v1, out dir1, x + 1, y);
            int i;
            // Tolerance is the length of the cross product of the two ray origins, or the gap
            // between the two directions if that is near zero, floored at 0.0001 and then doubled.
            DX.Vector3 cross = DX.Vector3.Cross(v0, v1);
            Rad = cross.Length();
            if(Rad < 0.000001f) {
                Rad = (dir0 - dir1).Length();
            }
            if(Rad < 0.000001f)
                Rad = 0.0001f;
            Rad *= 2;
            // Moves the ray into the cloud's local space with wm before testing areas.
            s3dDevice.DirAndOrig2local(ref v0, ref dir0, wm);
            for(i = 0; i < m_Cash.Length; i++) {
                if(m_Cash[i].Priority != EPriority.EHidden) {
                    // PickPoint stands before the OR so every visible area is tested and can lower
                    // bestdist; with rr first, the first hit would skip the rest.
                    rr = m_Cash[i].PickPoint(dir0, v0, Rad, ref best_pt, ref bestdist) || rr;
                }
            }
            if(rr) {
                // The best local hit is offset by dir0 and brought back to world space with wm.
                best_pt = DX.Vector3.TransformCoordinate(best_pt + dir0, wm);
            }
            return rr;
        }
        /// <summary>
        /// Always 0.
        /// </summary>
        public float PickRad {
            get { return 0; }
        }

        //--------------
        private void ProcessCashLoad() {
            bool changed = false;
            // Running sum of all deltas over the thread's life; once it reaches m_MaxStaticPoints
            // no more areas are filled, while frees still run.
            int loaded = 0;
            while(true) {
                m_Semaphore.WaitOne();
                changed = false;
                // Each pass holds the semaphore and walks areas from the last index to the first,
                // freeing or filling each cache as NeedUpdate asks.
                for(int i = NAreas - 1; i >= 0; i--) {
                    PLDAreaCash point = m_Cash[i];
                    int need = point.NeedUpdate();
                    int delta = 0;
                    if(need < 0) {
                        delta = point.FreeCash();
                    } else if(need > 0 && loaded < m_MaxStaticPoints) {
                        delta = point.UpdateCash(m_dxctrl.Scene, m_fgColor, m_minA, m_maxA);
                    }
                    if(delta != 0) {
                        loaded += delta;
                        changed = true;
                    }
                    // Checked after every area, so OnDelete waits at most for one area's load; the
                    // semaphore is released before leaving.
                    if(m_CashThreadsStop.WaitOne(0, false)) {
                        m_Semaphore.Release(1);
                        return;
                    }
                }//for(int i
                m_Semaphore.Release(1);
                // A pass that changed anything asks for a redraw and runs again at once; a pass
                // with no change sleeps until Render or OnDelete signals.
                if(changed) {
                    m_dxctrl.ForceUpdate();
                } else {
                    m_CashLoadActivate.WaitOne();
                }
            }//while
        }
        /// <summary>
        /// Handles no input; always returns false.
        /// </summary>
        public bool OnAction(S3DirectX scene, EAction action, ETarget target, IKeysProvider keys, EMode mode, Point pt, Size delta) {
            return false;
        }
        /// <summary>
        /// The stop event is set before waking the thread so that a thread woken from its wait sees
        /// the request. Join waits until the thread has ended, at most the load of one area.
        /// </summary>
        public void OnDelete() {
            m_CashThreadsStop.Set();
            m_CashLoadActivate.Set();
            if(m_CashLoadThread != null) {
                m_CashLoadThread.Join();
                m_CashLoadThread = null;
            }
            if(m_dxctrl != null && this.m_dxctrl.DockingManager != null) {
                if(m_Settings != null) {
                    if(m_dxctrl.DockingManager.ToolWindows.Contains(m_Settings)) {
                        m_dxctrl.DockingManager.ToolWindows.Remove(m_Settings);
                        m_Settings = null;
                    }
                }
            }
            if(m_Effect != null) {
                m_Effect.Dispose();
                m_Effect = null;
            }
            // Areas are reset once the thread has ended.
            for(int i = 0; i < NAreas; i++) {
                m_Cash[i].Reset();
            }
        }
        /// <summary>
        /// Clears the stop event before starting a new loader, otherwise the new thread would exit
        /// after its first area. It also flags a change so the next Render recomputes levels.
        /// </summary>
        public void OnReset() {
            m_CashThreadsStop.Reset();
            // A new thread is made only after OnDelete has cleared the old one.
            if(m_CashLoadThread == null) {
                ThreadStart ts = new ThreadStart(ProcessCashLoad);
                m_CashLoadThread = new Thread(ts);
                m_CashLoadThread.Start();
            }
            SetPositionChanged();
            if(m_dxctrl != null && this.m_dxctrl.DockingManager != null) {
                if(m_Settings == null) {
                    melvania.lib.Winc.ToolsWindow dock = this.m_dxctrl.DockingManager;
                    m_Settings = new DXCLODPage(this, m_dxctrl);
                    m_Settings.Name = m_Settings.Text = string.Format("LOD({0})", m_Filename);
                    dock.AddToolWindow(m_Settings);
                }
            }
        }
        #endregion

        /// <summary>
        /// Always false.
        /// </summary>
        public bool NeedLightning {
            get { return false; }
        }

        D3D.Effect m_Effect = null;
        bool m_EffectsSupported = true;
        Thread m_CashLoadThread;
        float m_Contrast = 1.0f;
        /// <summary>
        /// Starts at 0 until Brightness is set.
        /// </summary>
        float m_Brightness;

        /// <summary>
        /// Write-only; Render reads the value for the shader on each frame.
        /// </summary>
        public float Contrast {
            set { m_Contrast = value; }
        }

        public float Brightness {
            set { m_Brightness = value; }
        }
    }

    struct foo {
        /// <summary>
        /// The Int32 argument is stored in a float field, so values above 2^24 may round:
        /// 16,777,217 becomes 16,777,216.
        /// </summary>
        public foo(Int32 i) {
            this.m_x = i;
        }
        public float m_x;
        public float X { get { return m_x; } }
    }
}

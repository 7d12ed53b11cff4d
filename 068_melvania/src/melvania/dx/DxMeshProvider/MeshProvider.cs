/*
 * Manages a keyed set of mesh entries held by the base provider, and applies scene-wide operations
 * to them: visibility and status changes, rigid moves of movable entries, resolution switching,
 * rendering, and screen-space picking and vertex painting. Almost every method walks MeshKeys,
 * fetches each entry through GetMMI and works on its Instance; for mesh entries that instance is a
 * BsMesh holding one sub-mesh per surface part. Changes that alter the drawn scene call
 * SetSceneChanged on the owning control. Painting methods write a packed color into each hit
 * vertex's dc field and report hits through VertRef to the caller's handler. Render compiles the
 * embedded effect once and keeps it until OnDelete clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using norlania.lib.math;
using norlania.lib.math.geom;

using melvania.lib.Interfaces;
using melvania.text;
using melvania.lib.GUIInterfaces;
using melvania.dx.DxControl;
using melvania.dx.DxProvider;

namespace melvania.dx.DxMeshProvider {
  public class MeshProvider: MLVInfoProvider, IDXObject, IPoints {
    /// <summary>
    /// Squared screen-space distance limit for painting: 0.25 means a vertex must project within
    /// 0.5 units of the mouse point or the line.
    /// </summary>
    private const float D2Threshold = 0.25F;

    private IDXControl m_mvc;
    /// <summary>
    /// True while sub-meshes are in progressive form. It stops SetMultiRes and SetOneRes from
    /// converting twice, and Render passes it to CreateHostSpouse.
    /// </summary>
    private bool m_multires;
    
    /// <summary>
    /// Null until the first Render call, and null again after OnDelete, so the next Render reloads
    /// it.
    /// </summary>
    private Effect m_Effect;

    /// <summary>
    /// Both start at -1. The setters store the value and then push it down to every child
    /// IDXObject.
    /// </summary>
    private int m_minA = -1;
    private int m_maxA = -1;

    public MeshProvider(IDXControl mc) {
      m_mvc = mc;
    }

    ~MeshProvider() {
      m_ht = null;
    }

    public virtual int MinA {
      get { return m_minA; }
      // Entries whose record is not a DXObjectVisitorI, or whose instance is not an IDXObject, are
      // skipped without error.
      set {
        m_minA = value;
        foreach(string key in MeshKeys) {
          DXObjectVisitorI v = GetMMI(key) as DXObjectVisitorI;
          IDXObject o = v != null ? v.Instance as IDXObject : null;
          if(o != null) o.MinA = m_minA;
        }
      }
    }
    public virtual int MaxA {
      get { return m_maxA; }
      set {
        m_maxA = value;
        foreach(string key in MeshKeys) {
          DXObjectVisitorI v = GetMMI(key) as DXObjectVisitorI;
          IDXObject o = v != null ? v.Instance as IDXObject : null;
          if(o != null) o.MaxA = m_maxA;
        }
      }
    }
    /// <summary>
    /// Takes the union of the children's ranges. For example, (0,10) and (5,20) give (0,20). With
    /// no IDXObject child, min stays int.MaxValue and max stays int.MinValue, so min &gt; max
    /// signals that nothing reported a range.
    /// </summary>
    public virtual void GetMinMaxA(out int min, out int max) {
      min = int.MaxValue;
      max = int.MinValue;
      foreach(string key in MeshKeys) {
        DXObjectVisitorI v = GetMMI(key) as DXObjectVisitorI;
        IDXObject o = v != null ? v.Instance as IDXObject : null;
        if(o == null) continue;
        int omin = -1, omax = -1;
        o.GetMinMaxA(out omin, out omax);
        if(omin < min) min = omin;
        if(omax > max) max = omax;
      }
    }
    public override string[] DataColumns {
      get { return new string[] { "Alpha" }; }
    }

    /// <summary>
    /// Returns the first entry whose status complements st. A Fixed status pairs with a Movable
    /// entry, and a Movable or Excluded status pairs with a Fixed entry. Any other st, or no match,
    /// yields null.
    /// </summary>
    MI GetPartner(MeshStatus st) {
      foreach(string key in MeshKeys) {
        MI m = GetMMI(key);
        if((st == MeshStatus.Fixed && m.Status == MeshStatus.Movable) ||
          (st==MeshStatus.Excluded && m.Status==MeshStatus.Fixed) ||
          (st == MeshStatus.Movable && m.Status == MeshStatus.Fixed) ) return m;
      }
      return null;
    }
    public override bool UserChangeVisible(string key) {
      m_mvc.SetSceneChanged();
      return base.UserChangeVisible(key);
    }
    public override bool UserSetVisible(string key, bool newVis) {
      m_mvc.SetSceneChanged();
      return base.UserSetVisible(key, newVis);
    }
    /// <summary>
    /// m_mvc must be a Control, or the cast throws. The change is first flagged on the scene. The
    /// top-level IMeshViewControl, if one is present, then learns through SwapMoveHandler whether
    /// the key became Movable. Without such a control only the base change happens.
    /// </summary>
    public override MeshStatus UserChangeStatus(string key) {
      m_mvc.SetSceneChanged();
      IMeshViewControl c = ((Control)m_mvc).TopLevelControl as IMeshViewControl; 
      if(c == null) return base.UserChangeStatus(key);
      MeshViewControl.PagesCollection pc = c.Pages;
      MeshStatus ms = base.UserChangeStatus(key);
      if(c.SwapMoveHandler != null) c.SwapMoveHandler(c, key, ms==MeshStatus.Movable );
      return ms;
    }
    /// <summary>
    /// Same sequence as UserChangeStatus. The handler receives the status the base actually set,
    /// which can differ from newSta.
    /// </summary>
    public override MeshStatus UserSetStatus(string key, MeshStatus newSta) {
      m_mvc.SetSceneChanged();
      IMeshViewControl c = ((Control)m_mvc).TopLevelControl as IMeshViewControl; 
      if(c == null) return base.UserSetStatus(key, newSta);
      MeshViewControl.PagesCollection pc = c.Pages;
      MeshStatus tmpstat = newSta;
      MeshStatus ms = base.UserSetStatus(key, newSta);
      if(c.SwapMoveHandler != null) c.SwapMoveHandler(c, key, ms==MeshStatus.Movable );
      return ms;
    }

    public IEnumerator GetEnumerator() {
      return (IEnumerator) new MeshEnumerator(this);
    }

    /// <summary>
    /// Flattens entries and sub-meshes into one sequence. The outer index m walks a snapshot of the
    /// keys taken at construction. The inner index sm walks the sub-meshes of that entry's BsMesh.
    /// Name and Num expose the current position so callers can write a replacement sub-mesh back.
    /// </summary>
    private class MeshEnumerator: IEnumerator {
      private MeshProvider m_prv;
      private BaseMesh m_ce;
      private int m = -1;
      private ArrayList m_keys;
      private int sm = -1;

      public MeshEnumerator(MeshProvider prv) {
        m_prv = prv;
        m_keys = new ArrayList(m_prv.MeshKeys);
        Reset();
      }
      /// <summary>
      /// Trace: after Reset, m=-1 and sm=-1. The first call sets m=0 and sm=0. An entry with two
      /// sub-meshes yields (0,0) and (0,1). Then sm reaches 2, so m becomes 1, sm returns to -1 and
      /// the call recurses into the next entry. Entries with a null record or instance are skipped
      /// by recursion. Every instance that is reached must be a BsMesh, or the cast throws.
      /// </summary>
      public bool MoveNext() {
        if (m_prv == null || m_prv.Count == 0) return false;
        if (m >= m_prv.Count) return false;
        if (m == -1) m = 0;
        MMI mi = m_prv.GetMMI((string)m_keys[m]) as MMI;
        if (mi == null || mi.Instance == null) {
          m++;
          return MoveNext();
        }
        BsMesh bm = (BsMesh)mi.Instance;
        sm++;
        if (sm>=bm.m_SM.Meshes.Length) {
          m++;
          sm = -1;
          return MoveNext();
        }
        m_ce = bm[sm];
        return true;
      }
      public void Reset() {
        m = -1;
        sm = -1;
      }
      public virtual object Current {
        get { return m_ce; }
      }
      public int Num {
        get { return sm; }
      }
      public string Name {
        // Valid only after MoveNext has returned true.
        get { return (string)m_keys[m]; }
      }
    }
    public int Count {
      get {
        return m_ht.Count;
      }
    }
    public MI_WMColored GetMMI(string key) { return (MI_WMColored)getMI(key); }
    public void AddMMI(MI_WMColored m) { addMI(m); }

    public bool IsMovable(string key) {
      return GetStatus(key) == MeshStatus.Movable;
    }

    bool ContainsKey(string new_name) {
      foreach(string key in MeshKeys) if(key == new_name) return true;
      return false;
    }
    /// <summary>
    /// Appends an increasing suffix until the name is free. If "body" and "body_0" are taken, the
    /// result is "body_1". A free name is returned unchanged.
    /// </summary>
    public string UniqKey(string name) {
      int i = -1;
      string new_n = name;
      while(ContainsKey(new_n)) { i++; new_n = name + "_" + i.ToString(); }
      return new_n;
    }

    /// <summary>
    /// Removes entries one by one through UserMeshRemove, so each instance is cleared and each
    /// successful removal flags the scene.
    /// </summary>
    public void ClearMeshs() {
      foreach(string key in MeshKeys) UserMeshRemove(key);
    }
    public void ClearMeshsInstances() {
      // Only instances are released here. The keys and their entries stay registered.
      foreach(string key in MeshKeys) GetMMI(key).OnClearInstance();
    }

    /// <summary>
    /// The instance is cleared before removal is attempted, even if the base then refuses to remove
    /// the key. The scene is flagged only on success.
    /// </summary>
    public override bool UserMeshRemove(string key) {
      GetMMI(key).OnClearInstance();
      if(base.UserMeshRemove(key)) {
        m_mvc.SetSceneChanged();
        return true;
      }
      return false;
    }
    public void OnReset() {
      foreach(string key in MeshKeys)  {
        MI_WMColored mi = GetMMI(key);
        mi.OnReset();
      }
    }
    public void OnDelete() {
      // Dropping the effect makes the next Render load and compile it again.
      m_Effect = null;
      foreach(string key in MeshKeys) GetMMI(key).OnDelete();
    }

    public int NumInstances() {
      int n = 0;
      foreach(string key in MeshKeys) if(GetMMI(key).IsAlive) n++;
      return n;
    }
    public bool GlobalMinMax(ref VD3 min, ref VD3 max, bool inbox) { return false; }
    /// <summary>
    /// Converts the entry's world matrix to a Matr. An unknown key yields null.
    /// </summary>
    public Matr GetMeshTrans(string name) {
      MI_WMColored m = GetMMI(name);
      if(m == null) return null;
      return DXUtils.Matrix2CTrans(m.WM);
    }
    public bool SetMeshTrans(string name, Matr ct) {
      MI_WMColored m = GetMMI(name);
      if(m == null) return false;
      m.Trans = ct;
      m_mvc.SetSceneChanged();
      return true;
    }

    /// <summary>
    /// Only movable entries are shifted. undo is passed through unchanged; OnAction sets it at the
    /// start of a drag or a modifier change.
    /// </summary>
    public void MkShift(ref Vector3 shft, bool undo) {
      foreach(string key in MeshKeys) {
        MI_WMColored m = GetMMI(key);
        if(m.IsMovable) m.MkShift(ref shft, undo);
      }
    }
    public void MkRotate(ref Vector3 vec, float ang, bool undo) {
      foreach(string key in MeshKeys) {
        MI_WMColored m = GetMMI(key);
        if(m.IsMovable) m.MkRotate(ref vec, ang, undo);
      }
    }
    /// <summary>
    /// Scales the current face count of each progressive sub-mesh, truncating toward zero: 1000
    /// faces at 0.5 gives 500. The factor compounds over repeated calls because it starts from the
    /// current count. Sub-meshes that are not ProgressiveMesh are ignored.
    /// </summary>
    public void ApplyProgressiveFactor(double fac) {
      IEnumerator i = GetEnumerator();
      while(i.MoveNext()) {
        ProgressiveMesh pm = i.Current as ProgressiveMesh;
        if(pm != null) {
          int nf = pm.NumberFaces;
          pm.NumberFaces = (int)(nf*fac);
          m_mvc.SetSceneChanged();
        }
      }
    }
    /// <summary>
    /// Replaces each sub-mesh that is a Mesh with the result of Mesh2Progressive. It is written
    /// back in place through the enumerator's Name and Num. A null conversion result leaves the
    /// original in place.
    /// </summary>
    public void SetMultiRes() {
      if(m_multires) return;
      m_multires = true;
      MeshEnumerator i = (MeshEnumerator) GetEnumerator();
      while(i.MoveNext()) {
        Mesh m = i.Current as Mesh;
        if(m != null) {
          BaseMesh bm = S3DirectX.Mesh2Progressive(m);
          if(bm!=null) {
            MMI mmi = GetMMI(i.Name) as MMI;
            BsMesh bsm = (BsMesh)mmi.Instance;
            bsm[i.Num] = bm;
            m_mvc.SetSceneChanged();
          }
        }
      }
    }
    /// <summary>
    /// Mirrors SetMultiRes: it converts through Progressive2Mesh on the scene's device and writes
    /// each non-null result back at the same position.
    /// </summary>
    public void SetOneRes() {
      if(!m_multires) return;
      m_multires = false;
      MeshEnumerator i = (MeshEnumerator) GetEnumerator();
      while(i.MoveNext()) {
        Mesh m = i.Current as Mesh;
        if(m != null) {
          Mesh bm = S3DirectX.Progressive2Mesh(m_mvc.Scene.Renderer, m);
          if(bm!=null) {
            MMI mmi = GetMMI(i.Name) as MMI;
            BsMesh bsm = (BsMesh)mmi.Instance;
            bsm[i.Num] = bm;
            m_mvc.SetSceneChanged();
          }
        }
      }
    }

    public Color DXColor {
      get { return Color.Black; }
      set {
        // Broadcasts the color to every entry and then flags the scene once.
        foreach(string key in MeshKeys) GetMMI(key).DxColor = value;
        m_mvc.SetSceneChanged();
      }
    }
    public Color MaterialColor {
      get { return Color.Black; }
      set {
        foreach(string key in MeshKeys) GetMMI(key).MaterialColor = value;
        m_mvc.SetSceneChanged();
      }
    }

    private BsMesh ReadFromXFile(string fn, Color col) {
      BsMesh bsm = new BsMesh(col);
      if(bsm.ReadFromXFile(m_mvc.Scene.Renderer, fn)) return bsm;
      return null;
    }
    private BsMesh ReadFromStlFile(string fn, Color col) {
      BsMesh bsm = new BsMesh(col);
      if(bsm.ReadFromStlFile(m_mvc.Scene.Renderer, fn)) return bsm;
      return null;
    }

    /// <summary>
    /// Dispatches on the lower-cased extension, so "Part.STL" takes the STL path. Unknown
    /// extensions go to the generic ReadFromFile. A reader that returns false yields null silently.
    /// An exception shows a message box and also yields null.
    /// </summary>
    public BsMesh initMeshData(string fn, Color fg) {
      string ext = Path.GetExtension(fn).ToLower();
      
      BsMesh bsm;
      try {
        if(ext == ".x") bsm = ReadFromXFile(fn, fg);
        else if(ext == ".stl") bsm = ReadFromStlFile(fn, fg);
        else {
          bsm = new BsMesh(fg);
          if(!bsm.ReadFromFile(fn, fg)) return null;
        }
      }catch(Exception ) {
        MessageBox.Show("Failed to load mesh from file: "+fn, "Error");
        return null;
      }
      return bsm;
    }

    /// <summary>
    /// Casts a ray through the screen point: v1 is the direction and v2 the origin. Every triangle
    /// of every visible, live entry is tested in world space. BestDist resets for each entry, so
    /// each hit entry reports its own nearest triangle. The handler is called only for entries that
    /// were hit.
    /// </summary>
    public bool FillMesh(int x, int y, AREA a, FillAreaHandler OnFillMesh) {
      if(OnFillMesh == null) return false;
      int iClosestFace = 0;
      Vector3 v1, v2;
      m_mvc.Scene.DirAndOrig(out v1, out v2, x, y);

      foreach(string key in MeshKeys) {
        float BestDist = Single.MaxValue;
        MMI mmi = GetMMI(key) as MMI;
        if(mmi == null || !mmi.ISCrMesh.IsAlive || !mmi.IsVisible) continue;
        BsMesh bsm = (BsMesh)mmi.Instance;
        if(bsm == null) continue;
        Matrix wm = mmi.WM;

        for(int i = 0; i < bsm.m_SM.Meshes.Length; i++) {
          SurfacePart sp = bsm.m_SM.Meshes[i];
          BaseMesh mesh = bsm[i];
          // Read-only locks, released after the face loop. The index buffer is read as 16-bit
          // indices.
          MYVERTEX[] mvs = (MYVERTEX[]) mesh.LockVertexBuffer(typeof(MYVERTEX), LockFlags.ReadOnly, mesh.NumberVertices);
          int nFaces = mesh.NumberFaces;
          ushort[] iIndices = (ushort[]) mesh.LockIndexBuffer(typeof(ushort), LockFlags.ReadOnly, nFaces * 3);

          for ( int iFace = 0; iFace < (int)nFaces; iFace++ ) {
            int i0 = iIndices[3 * iFace + 0];
            int i1 = iIndices[3 * iFace + 1];
            int i2 = iIndices[3 * iFace + 2];
            Vector3 p0 = mvs[i0].p;
            Vector3 p1 = mvs[i1].p;
            Vector3 p2 = mvs[i2].p;
            Vector3 V0 = p0;
            Vector3 V1 = p1;
            Vector3 V2 = p2;

            V0 = Vector3.TransformCoordinate(p0, wm);
            V1 = Vector3.TransformCoordinate(p1, wm);
            V2 = Vector3.TransformCoordinate(p2, wm);
            float dist=0, fBary1=0, fBary2=0;
            if ( DXUtils.IntersectTriangle( ref v2, ref v1, ref V0, ref V1, ref V2, ref dist, ref fBary1, ref fBary2 ) ) {
              if((dist < BestDist)) {
                BestDist = dist;
                float fBary3 = 1.0f - fBary1 - fBary2;
                // Picks the corner with the largest barycentric weight; fBary1 weights i1 and
                // fBary2 weights i2. With fBary1=0.2 and fBary2=0.3, fBary3 is 0.5, so i0 wins.
                // The winning corner maps through VertRef to the reported index.
                if(fBary3>=fBary1 && fBary3>=fBary2) iClosestFace = sp.VertRef[i0];
                else if(fBary3<=fBary1 && fBary1>=fBary2) iClosestFace = sp.VertRef[i1];
                else iClosestFace = sp.VertRef[i2];
              }
            }
          }
          mesh.UnlockIndexBuffer();
          mesh.UnlockVertexBuffer();
        }
        if(BestDist != Single.MaxValue)  OnFillMesh(key, iClosestFace, a);
      }    
      return true;
    }

    /// <summary>
    /// Packed ARGB value that the painting methods store into vertex dc. Any area other than
    /// SET_FREE or SET_UNCERTAIN gets the gray.
    /// </summary>
    private int area_color(AREA a) {
      switch(a) {
        case AREA.SET_FREE: return Color.FromArgb(192, 0, 0).ToArgb();
        case AREA.SET_UNCERTAIN: return Color.FromArgb(0, 0, 192).ToArgb();
        default: return Color.FromArgb(192, 192, 192).ToArgb();
      }
    }

    /// <summary>
    /// Projects every vertex of visible entries to the screen and recolors those inside the region.
    /// The lock is not read-only because dc is written. Unlike DrawPoint and DrawLine, the handler
    /// runs once per entry, with hits from all its sub-meshes combined.
    /// </summary>
    public bool MarkMesh(Region r, AREA a, MarkAreaHandler OnMarkArea) {
      int nMeshes = Count;
      
      int dcol=area_color(a);
      foreach(string key in MeshKeys) {
        MMI mmi = GetMMI(key) as MMI;
        if(mmi == null || !mmi.IsVisible) continue;
        BsMesh bsm = mmi.Instance as BsMesh;
        if(bsm == null) continue;
        Matrix wm = mmi.WM;
        ArrayList al=new ArrayList();
        for(int i = 0; i < bsm.m_SM.Meshes.Length; i++) {
          SurfacePart sp = bsm.m_SM.Meshes[i];
          BaseMesh mesh = bsm[i];
          int NumberVertices = mesh.NumberVertices;
          MYVERTEX[] mvs = (MYVERTEX[])mesh.LockVertexBuffer(typeof(MYVERTEX), LockFlags.NoSystemLock, NumberVertices);
          for(int k = 0; k < NumberVertices; k++) {
            Vector3 p = mvs[k].p;
            Vector3 v = m_mvc.Scene.ProjectPoint(p, wm);
            if ( r.IsVisible(v.X, v.Y) ) {
              if(OnMarkArea!=null) al.Add(sp.VertRef[k]);
              mvs[k].dc = dcol;
            }
          }
          mesh.UnlockVertexBuffer();
        }
        if(OnMarkArea!=null) OnMarkArea(key, al, a);
      }
      return true;
    }

    /// <summary>
    /// Marks vertices whose projection lies within the threshold of pt. For example, a vertex
    /// projected to (100.3,100.2) against (100,100) has d2 = 0.09 + 0.04 = 0.13, which is a hit.
    /// With filltri, every vertex of a triangle touching a marked vertex is also painted, which
    /// grows the selection by one ring. The handler runs once per sub-mesh.
    /// </summary>
    public bool DrawPoint(Point pt, AREA a, bool filltri, MarkAreaHandler OnMarkArea) {
      Vector3 v1, v2;
      m_mvc.Scene.DirAndOrig(out v1, out v2, pt.X, pt.Y);
      int dcol=area_color(a);
      foreach(string key in MeshKeys) {
        MMI mmi = GetMMI(key) as MMI;
        if(mmi == null) continue;
        if(!mmi.IsVisible) continue;
        if(!mmi.ISCrMesh.IsAlive) continue;
        BsMesh bsm = mmi.Instance as BsMesh;
        if(bsm == null) continue;
        Matrix wm = mmi.WM;
        for(int i = 0; i < bsm.m_SM.Meshes.Length; i++) {
          SurfacePart sp = bsm.m_SM.Meshes[i];
          BaseMesh mesh = bsm[i];
          int NumberVertices = mesh.NumberVertices;
          MYVERTEX[] mvs = (MYVERTEX[])mesh.LockVertexBuffer(typeof(MYVERTEX), LockFlags.NoSystemLock, NumberVertices);
          BitArray bpts = new BitArray(NumberVertices);
          BitArray bfs = new BitArray(NumberVertices);
          ArrayList al=new ArrayList();
          for(int k = 0; k < NumberVertices; k++) {
            Vector3 p = mvs[k].p;
            Vector3 v = m_mvc.Scene.ProjectPoint(p, wm);
            if(PointDist2(pt, v) < D2Threshold) bpts[k] = true;
          }
          if(filltri) {
            int nFaces = mesh.NumberFaces;
            ushort[] iIndices = (ushort[]) mesh.LockIndexBuffer(typeof(ushort), LockFlags.ReadOnly, nFaces * 3);
            for ( int iFace = 0; iFace < (int)nFaces; iFace++ ) {
              if(bpts[iIndices[3 * iFace + 0]] || bpts[iIndices[3 * iFace + 1]] || 
                bpts[iIndices[3 * iFace + 2]]) {
                bfs[iIndices[3 * iFace + 0]] = true;
                bfs[iIndices[3 * iFace + 1]] = true;
                bfs[iIndices[3 * iFace + 2]] = true;
              }
            }
            mesh.UnlockIndexBuffer();
          }
          for(int k = 0; k < bpts.Length; k++) if(bpts[k] || bfs[k]) {
            if(OnMarkArea!=null) al.Add(sp.VertRef[k]);
            mvs[k].dc = dcol; 
          }
          mesh.UnlockVertexBuffer();

          if(OnMarkArea != null) OnMarkArea(key, al, a);
        }
      }
      return true;
    }

    /// <summary>
    /// Uses only X and Y; the projected depth is ignored.
    /// </summary>
    private float PointDist2(Point pt1, Vector3 pt2) {
      return (pt1.X - pt2.X)*(pt1.X - pt2.X) + (pt1.Y - pt2.Y)*(pt1.Y - pt2.Y);
    }

    private float PointFDist2(PointF pt1, Vector3 pt2) {
      return (pt1.X - pt2.X)*(pt1.X - pt2.X) + (pt1.Y - pt2.Y)*(pt1.Y - pt2.Y);
    }

    /// <summary>
    /// An empty array returns false, and a single point delegates to DrawPoint. Otherwise it
    /// precomputes dx, dy and the squared length for each segment, three slots per segment. Each
    /// projected vertex is then tested against the segments until one is within the threshold.
    /// </summary>
    public bool DrawLine(Point[] pts, AREA a, bool filltri, MarkAreaHandler OnMarkArea) {
      if(pts.Length <= 0) return false;
      if(pts.Length == 1) return DrawPoint(pts[0], a, filltri, OnMarkArea);

      MemI vls = new MemI((pts.Length-1)*3); //dx, dy, d2
      int i;
      for(i = 1; i < pts.Length; i++) {
        vls[(i-1)*3] = pts[i].X-pts[i-1].X;
        vls[(i-1)*3+1] = pts[i].Y-pts[i-1].Y;
        vls[(i-1)*3+2] = vls[(i-1)*3]*vls[(i-1)*3] + vls[(i-1)*3+1]*vls[(i-1)*3+1];
      }

      int dcol=area_color(a);
      foreach(string key in MeshKeys) {
        MMI mmi = GetMMI(key) as MMI;
        if(mmi == null) continue;
        if(!mmi.IsVisible) continue;
        if(!mmi.ISCrMesh.IsAlive) continue;
        BsMesh bsm = mmi.Instance as BsMesh;
        if(bsm == null) continue;
        Matrix wm = mmi.WM;
        for(i = 0; i < bsm.m_SM.Meshes.Length; i++) {
          SurfacePart sp = bsm.m_SM.Meshes[i];
          BaseMesh mesh = bsm[i];
          int NumberVertices = mesh.NumberVertices;
          MYVERTEX[] mvs = (MYVERTEX[])mesh.LockVertexBuffer(typeof(MYVERTEX), LockFlags.NoSystemLock, NumberVertices);
          BitArray bpts = new BitArray(NumberVertices);
          BitArray bfs = new BitArray(NumberVertices);
          ArrayList al=new ArrayList();

          for(int k = 0; k < NumberVertices; k++) {
            Vector3 p = mvs[k].p;
            Vector3 v = m_mvc.Scene.ProjectPoint(p, wm);
            for(int j = 0; j < pts.Length-1; j++) {
              PointF pf = new PointF(v.X - pts[j].X, v.Y - pts[j].Y);
              // k0 is the dot product of the segment with the vector from its start to the vertex.
              // k0 <= 0 means the start point is nearest. A zero-length segment always lands here,
              // which avoids dividing by zero below.
              float k0 = vls[j*3]*pf.X + vls[j*3+1]*pf.Y;
              if(k0 <= 0) {
                if(PointDist2(pts[j], v) < D2Threshold) {bpts[k] = true; break;}
                else continue;
              }
              // k0 at or beyond the squared length means the end point is nearest.
              if(k0 >= vls[j*3+2]) {
                if(PointDist2(pts[j+1], v) < D2Threshold) {bpts[k] = true; break;}
                else continue;
              }
              // Foot of the perpendicular. For segment (0,0)-(10,0) and vertex (4,0.3): k0=40, the
              // squared length is 100, k1=0.4, the foot is (4,0), and d2=0.09, so it is a hit.
              float k1 = k0 / vls[j*3+2];
              PointF pf1 = new PointF(pts[j].X + vls[j*3]*k1, pts[j].Y + vls[j*3+1]*k1);

              if(PointFDist2(pf1, v) < D2Threshold) { bpts[k] = true; break; }
            }
          }

          if(filltri)
          {
            int nFaces = mesh.NumberFaces;
            ushort[] iIndices = (ushort[]) mesh.LockIndexBuffer(typeof(ushort), LockFlags.ReadOnly, nFaces * 3);
            for ( int iFace = 0; iFace < (int)nFaces; iFace++ )
            {
              if(bpts[iIndices[3 * iFace + 0]] || bpts[iIndices[3 * iFace + 1]] || 
                bpts[iIndices[3 * iFace + 2]]) {
                bfs[iIndices[3 * iFace + 0]] = true;
                bfs[iIndices[3 * iFace + 1]] = true;
                bfs[iIndices[3 * iFace + 2]] = true;
              }
            }
            mesh.UnlockIndexBuffer();
          }
          for(int k = 0; k < bpts.Length; k++) if(bpts[k] || bfs[k]) 
          {
            if(OnMarkArea!=null) al.Add(sp.VertRef[k]);
            mvs[k].dc = dcol; 
          }
          mesh.UnlockVertexBuffer();

          if(OnMarkArea != null) OnMarkArea(key, al, a);
        }
      }

      return true;
    }

    /// <summary>
    /// Asks each live, visible child IDXObject for its own pick and keeps the one nearest the ray
    /// origin v2. Hits within 1e-20 of the origin are ignored. When nothing is found, best_pt is
    /// the zero vector and the result is false.
    /// </summary>
    public bool PickPoint(S3DirectX d3dDevice, int x, int y, 
                          Matrix wm, out Vector3 best_pt) {
      bool res_found = false;
      float best_dist = float.MaxValue;
      best_pt = new Vector3();

      Vector3 v1, v2;
      d3dDevice.DirAndOrig(out v1, out v2, x, y);
      foreach(string s in MeshKeys) {
        MI_WMColored m = GetMMI(s);
        if(m == null || !m.IsAlive) continue;
        if(!m.IsVisible) continue;

        IDXObject d = m.Instance as IDXObject;
        Vector3 v;
        if ( d == null || !d.PickPoint(d3dDevice, x, y, m.WM, out v) ) continue;
        Vector3 vx = v - v2;
        float dist = vx.Length();
        if (dist > 1e-20F && dist < best_dist) {
          best_pt = v;
          best_dist = dist;
          res_found = true;
        }
      }
      return res_found;
    }
    public float PickRad { get { return 0.0F; } }

    /// <summary>
    /// Intersects the ray with every triangle and keeps the hit with the smallest positive depth td
    /// along the ray direction; hits behind the origin are dropped. best_pt is returned in the
    /// mesh's local coordinates, while depth is measured on the transformed point. The ref outputs
    /// stay untouched when nothing is hit.
    /// </summary>
    public bool GetPickPoint(int x, int y, bool nearvert, 
                  ref Vector3 best_pt, ref string best_im, ref float best_r) {
      bool res_found = false;
      float best_dist = 1e+38F;

      Vector3 v1, v2;
      m_mvc.Scene.DirAndOrig(out v1, out v2, x, y);
      foreach(string key in MeshKeys) {
        MMI mmi = GetMMI(key) as MMI;
        if(mmi == null) continue;
        if(!mmi.IsVisible) continue;
        if(!mmi.ISCrMesh.IsAlive) continue;
        BsMesh bsm = (BsMesh)mmi.Instance;
        if(bsm == null) continue;
        Matrix wm = mmi.WM;
        for(int i = 0; i < bsm.m_SM.Meshes.Length; i++) {
          BaseMesh mesh = bsm.m_SM.Meshes[i].Mesh;
          MYVERTEX[] mvs = (MYVERTEX[]) mesh.LockVertexBuffer(typeof(MYVERTEX), LockFlags.ReadOnly, mesh.NumberVertices);
          int nFaces = mesh.NumberFaces;
          ushort[] iIndices = (ushort[]) mesh.LockIndexBuffer(typeof(ushort), LockFlags.ReadOnly, nFaces * 3);

          for ( int iFace = 0; iFace < (int)nFaces; iFace++ ) {
            int i0 = iIndices[3 * iFace + 0];
            int i1 = iIndices[3 * iFace + 1];
            int i2 = iIndices[3 * iFace + 2];
            Vector3 p0 = mvs[i0].p;
            Vector3 p1 = mvs[i1].p;
            Vector3 p2 = mvs[i2].p;
            Vector3 V0 = Vector3.TransformCoordinate(p0, wm);
            Vector3 V1 = Vector3.TransformCoordinate(p1, wm);
            Vector3 V2 = Vector3.TransformCoordinate(p2, wm);
            float dist=0, fBary1=0, fBary2=0;
            if ( DXUtils.IntersectTriangle( ref v2, ref v1, ref V0, ref V1, ref V2, ref dist, ref fBary1, ref fBary2 ) ) {
              // Snaps the barycentrics to the heaviest corner, so cpt becomes exactly p0, p1 or
              // p2.
              if(nearvert) {
                float fBary3 = 1.0F - fBary1 - fBary2;
                if(fBary3>=fBary1 && fBary3>=fBary2) fBary1 = fBary2 = 0.0F;
                else if(fBary3<=fBary1 && fBary1>=fBary2) { fBary1 = 1.0F; fBary2 = 0.0F; }
                else { fBary1 = 0.0F; fBary2 = 1.0F; }
              }

              Vector3 cpt = p0;
              Vector3 dp1 = DXUtils.Minus(p1, p0);
              Vector3 dp2 = DXUtils.Minus(p2, p0);
              DXUtils.MulE(ref dp1, fBary1);
              DXUtils.MulE(ref dp2, fBary2);
              DXUtils.PlusE(ref cpt, ref dp1);
              DXUtils.PlusE(ref cpt, ref dp2);
              Vector3 tpt = Vector3.TransformCoordinate(cpt, wm);

              // One sixth of the local triangle's perimeter: an equilateral triangle of side 3
              // gives 9/6 = 1.5.
              float r = DXUtils.Perimeter(ref p0, ref p1, ref p2) / 6;
              dp1 = DXUtils.Minus(tpt, v2);
              float td = Vector3.Dot(dp1, v1);
              if(td>0 && td < best_dist) {
                best_r = r;
                best_pt = cpt;
                best_dist = td;
                best_im = key;
                res_found = true;
              }
            }
          }
          mesh.UnlockVertexBuffer();
          mesh.UnlockIndexBuffer();
        }
      }
      return res_found;
    }

    /// <summary>
    /// Sets the camera's W to the largest extent of the visible bounds: a 2×5×3 box gives 5.
    /// </summary>
    private void SetupCameraDepth(Camera cam) {
      VD3 min, max;
      GetBounds(out min, out max);
      double dx = max.X - min.X;
      double dy = max.Y - min.Y;
      cam.W = (float)Math.Max(max.Z-min.Z, Math.Max(dx, dy));
    }

    /// <summary>
    /// Union of the bounds of visible entries. Returns false when none contributed, leaving min at
    /// float.MaxValue and max at float.MinValue.
    /// </summary>
    public bool GetBounds(out VD3 min, out VD3 max) {
      bool res = false;
      min = new VD3(float.MaxValue, float.MaxValue, float.MaxValue);
      max = new VD3(float.MinValue, float.MinValue, float.MinValue);
      foreach(string key in MeshKeys) {
        MI_WMColored m = GetMMI(key);
        VD3 LocalMinV, LocalMaxV;

        if(m.IsVisible && m.GetBounds(out LocalMinV, out LocalMaxV)) {
          if(min.X > LocalMinV.X)  min.X = LocalMinV.X;
          if(max.X < LocalMaxV.X)  max.X = LocalMaxV.X;
          if(min.Y > LocalMinV.Y)  min.Y = LocalMinV.Y;
          if(max.Y < LocalMaxV.Y)  max.Y = LocalMaxV.Y;
          if(min.Z > LocalMinV.Z)  min.Z = LocalMinV.Z;
          if(max.Z < LocalMaxV.Z)  max.Z = LocalMaxV.Z;
          res = true;
        }
      }
      return res;
    }
    public void Render(S3DirectX d3dDevice) {
      Device device = d3dDevice.Renderer;

      // Compiles the embedded effect once per device lifetime of this provider and sets the PI
      // constant a single time.
      if(m_Effect == null) {
        Assembly cur_asm = this.GetType().Module.Assembly;
        Stream sr = cur_asm.GetManifestResourceStream("melvania.dx.DxMeshProvider.FX.mesh.fx");
        m_Effect = Effect.FromStream(device, sr, null, ShaderFlags.None, null);
        m_Effect.SetValue("PI", (float)Math.PI);
      }
      m_Effect.SetValue("matViewProjection", device.Transform.View* device.Transform.Projection);

      Light dl = null;
      // Only the first enabled light is used, with its ambient, diffuse and specular values scaled
      // by 1/255. With no enabled light, LIGHTPROP stays (1,0,0,0).
      foreach(Light l in d3dDevice.Lights) if(l.Enable) { dl = l; break; }
      Vector4 lightparam = new Vector4(1, 0, 0, 0);
      if (dl != null) {
        lightparam.X = dl.Ambient/255.0F;
        lightparam.Y = dl.Diffuse/255.0F;
        lightparam.Z = dl.Specular/255.0F;
      }
      m_Effect.SetValue("LIGHTPROP", lightparam);

      // Overwritten for each visible mesh entry, so the last one decides. It is true when
      // HostSpouseExistsP reported false before CreateHostSpouse ran; the camera depth is then
      // refit after the loop.
      bool bSetupCameraDepth = false;
      foreach(string key in MeshKeys) {
        MI_WMColored m = GetMMI(key);
        if(!m.IsVisible) continue;
        MMI mm = m as MMI;
        if(mm != null) {
          BsMesh bsm = (BsMesh)mm.ISCrMesh.GetObject();
          bSetupCameraDepth = !bsm.HostSpouseExistsP();
          // Mesh entries go through the effect and draw only when CreateHostSpouse succeeds.
          if(mm.CreateHostSpouse(d3dDevice, m_multires)) {
            d3dDevice.SetupObjectMaterial(mm.MaterialColor);
            m_Effect.SetValue("matWorld", mm.WM);
            m_Effect.SetValue("matWorldView", mm.WM* device.Transform.View);
            ((BsMesh)mm.Instance).Render(d3dDevice, m_Effect, mm.TexFilename, mm.NormMapFilename, mm.WM);
          }
        }
        else {
          // Other objects use the fixed pipeline with their own lighting flag. Lighting is then
          // restored to this provider's NeedLightning so later entries start from it.
          IDXObject p = m.Instance as IDXObject;
          if(p != null) {
            d3dDevice.SetupWorldMatrix(m.WM);
            p.Contrast = d3dDevice.Contrast;
            p.Brightness = d3dDevice.Brightness;
            d3dDevice.Renderer.RenderState.Lighting = p.NeedLightning;
            d3dDevice.SetupObjectMaterial(p.MaterialColor);
            p.Render(d3dDevice);
            d3dDevice.Renderer.RenderState.Lighting = this.NeedLightning;
          }
        }
        // Resets the world matrix so one entry's transform cannot leak into the next.
        d3dDevice.SetupWorldMatrix(Matrix.Identity);
      }
      if(bSetupCameraDepth) SetupCameraDepth(d3dDevice.Camera);
    }
    /// <summary>
    /// Key state of the previous action. A change marks the start of a new drag, which OnAction
    /// passes as the undo flag to the first shift.
    /// </summary>
    IKeysProvider m_lastMouseKeys;
    /// <summary>
    /// Handles only mesh targets. It returns true to consume the action even when no visible
    /// movable entry exists. Zoom breaks out of the switch and ends with false. The z-move distance
    /// is exponential in dy: dy=200 gives d=r0, dy=0 gives 0, and dy=-200 gives -r0/2.
    /// </summary>
    public bool OnAction(S3DirectX scene, EAction action, ETarget target, IKeysProvider keys, EMode mode, Point pt, Size delta) {
      if(target == ETarget.TargetMesh) {
        bool has_moves = false;
        foreach(string key in MeshKeys) {
          MI_WMColored m = GetMMI(key);
          if(m.IsMovable && m.IsVisible) { has_moves = true; break; }
        }
        if(!has_moves) return true;

        Camera cam = scene.Camera;
        int dx = delta.Width; 
        int dy = delta.Height;
        int sx = scene.width;
        int sy = scene.height;
        float fac = 3.0F / sy;
        // case of key mods start or break
        bool bStartKeyMods = m_lastMouseKeys==null || !keys.Eq(m_lastMouseKeys);
        m_lastMouseKeys = keys;

        float r0 = cam.Distance;
        float d = r0*(float)(Math.Pow(2.0, dy/200.0)-1);
        switch(action) {
          case EAction.ActionZoom: break;
          case EAction.ActionZMove: {
            Vector3 shft;
            Camera.GetShift(out shft, cam, 0, 0, -d);
            MkShift(ref shft, bStartKeyMods);
            return true;
          }
          case EAction.ActionPan: {
            // Orthographic panning scales by OrtParam per screen width. Perspective panning scales
            // by view angle per screen height times camera distance.
            if(scene.ProjectionType == EPr.PrOrt) fac = cam.OrtParam / sx;
            else fac = cam.Angle / sy * r0;
            Vector3 shft;
            Camera.GetShift(out shft, cam, -dx*fac, dy*fac, 0);
            MkShift(ref shft, bStartKeyMods);
            return true;
          }
          default: {
            // ActionRotate
            Vector3 v;
            float new_ang;
            // Axes disabled on the scene are zeroed in the rotation vector. Outside spherical
            // mode, the rotation sits between a shift by the look-at point and the opposite shift.
            // Only that first shift carries the start-of-drag flag.
            Camera.GetRotate(out v, out new_ang, cam, (pt.X-sx/2)*fac, (pt.Y-sy/2)*fac, -dx*fac, dy*fac, Camera.RotateMode.XYZ_rotate, mode);
            if(!scene.UseXAxis) v.X = 0;
            if(!scene.UseYAxis) v.Y = 0;
            if(!scene.UseZAxis) v.Z = 0;
            Vector3 shft = cam.PointToLookAt;
            if(mode!=EMode.ModeSpherical) MkShift(ref shft, bStartKeyMods);
            MkRotate(ref v,-new_ang, false);
            shft = -shft;
            if(mode!=EMode.ModeSpherical) MkShift(ref shft, false); 
            return true;
          }
        }
      }

      return false;
    }
    /// <summary>
    /// Render restores the device's lighting state to this value after each non-mesh object.
    /// </summary>
    public bool NeedLightning { get { return true; } }
    public float Contrast { set {} }
    public float Brightness { set {} }

    /// <summary>
    /// Collects VertexEnum from each entry whose instance is a PointCloud; all other entries are
    /// skipped.
    /// </summary>
    public ArrayList PointEnums {
      get {
        ArrayList pts = new ArrayList();
        foreach(string key in MeshKeys) {
          MI_WMColored m = GetMMI(key);
          PointCloud p = m.Instance as PointCloud;
          if(p != null) pts.Add(p.VertexEnum);
        }
        return pts;
      }
    }
  }
}

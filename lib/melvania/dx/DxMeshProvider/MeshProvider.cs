/*
 * Keeps a keyed set of mesh items and makes them act as one scene object: each operation walks
 * MeshKeys, fetches each item with GetMMI and forwards the work to it or to its BsMesh sub-meshes.
 * Colour, alpha range, reset and delete calls are pushed to the items, while picking, filling and
 * painting cast a screen ray or project vertices through the scene of the owning control. After
 * any visible change the control is told through SetSceneChanged. Shared state is the control
 * m_mvc, the shader effect m_Effect (loaded by the first Render and dropped by OnDelete), the
 * m_multires flag that records whether sub-meshes are progressive, and the last mouse keys, which
 * group moves into undo steps.
 */
using System;
using System.Collections;
using Direct3D = Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using melvania.lib;
using melvania.dx.DxControl;
using melvania.dx.DxProvider;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.GUIInterfaces;


namespace melvania.dx.DxMeshProvider
{

/// <summary>
/// Summary description for MeshProvider.
/// </summary>
public class MeshProvider : MLVInfoProvider, IDXObject, IPoints
{
	#region IDXObject Members
	/// <summary>
	/// The setter stores the value and copies it to every item whose visitor wraps an IDXObject
	/// instance. Other items are left alone. The getter returns only the stored value, which is -1
	/// until it is first set.
	/// </summary>
	public virtual int MinA
	{
		get
		{
			return m_minA;
		}
		set
		{
			m_minA = value;

			foreach (String key in MeshKeys)
			{
				MI_WMColored m = GetMMI(key);
				if (m is DXObjectVisitorI && ((DXObjectVisitorI)m).Instance is IDXObject)
				{
					IDXObject dxobj = ((DXObjectVisitorI)m).Instance as IDXObject;
					dxobj.MinA = m_minA;
				}
			}
		}
	}

    /// <summary>
    /// Works the same way as MinA, for the upper bound.
    /// </summary>
    public virtual int MaxA
	{
		get
		{
			return m_maxA;
		}
		set
		{
			m_maxA = value;

			foreach (String key in MeshKeys)
			{
				MI_WMColored m = GetMMI(key);
				if (m is DXObjectVisitorI && ((DXObjectVisitorI)m).Instance is IDXObject)
				{
					IDXObject dxobj = ((DXObjectVisitorI)m).Instance as IDXObject;
					dxobj.MaxA = m_maxA;
				}
			}
		}
	}

    /// <summary>
    /// Folds the range of each nested IDXObject into one range. For example, (3,10) and (0,7) give
    /// (0,10). With no such item the start values come back, so min is Int32.MaxValue and max is
    /// Int32.MinValue, with min above max.
    /// </summary>
    public virtual void GetMinMaxA(out int min, out int max)
	{
		min = Int32.MaxValue;
		max = Int32.MinValue;

		foreach (String key in MeshKeys)
		{
			MI_WMColored m = GetMMI(key);
			if (m is DXObjectVisitorI && ((DXObjectVisitorI)m).Instance is IDXObject)
			{
				IDXObject dxobj = ((DXObjectVisitorI)m).Instance as IDXObject;
				int mi = -1;
				int ma = -1;
				dxobj.GetMinMaxA(out mi, out ma);
				if (mi < min)
				{
					min = mi;
				}
				if (ma > max)
				{
					max = ma;
				}
			}
		}
	}
	#endregion

	#region IDXControlCswn Members

	/// <summary>
	/// Forwards to every item. GetMMI must return an item for each key, or the call throws.
	/// </summary>
	public void OnReset()
	{
		foreach (String key in MeshKeys)
		{
			MI_WMColored m = GetMMI(key);
			m.OnReset();
		}
	}

	/// <summary>
	/// Clearing m_Effect makes the next Render load the shader from the resource again.
	/// </summary>
	public void OnDelete()
	{
		m_Effect = null;
		foreach (String key in MeshKeys)
		{
			MI_WMColored m = GetMMI(key);
			m.OnDelete();
		}
	}

	/// <summary>
	/// The provider reports a single data column, "Alpha".
	/// </summary>
	public override String[] DataColumns
	{
		get
		{
			return new String[] { "Alpha" };
		}
	}


	/// <summary>
	/// -1 marks a bound that was never set.
	/// </summary>
	private int m_minA = -1;
	private int m_maxA = -1;

	/// <summary>
	/// A squared screen distance used by PointDist2 and PointFDist2. A vertex is selected only when
	/// its projection lies within 0.5 pixel (the square root of 0.25) of the point or line.
	/// </summary>
	const float D2Threshold = 0.25f;

	/// <summary>
	/// Supplies the scene for rays and projection and receives SetSceneChanged. The status methods
	/// cast it to a Windows Forms Control, so it must be one.
	/// </summary>
	private IDXControl m_mvc;

	public MeshProvider(IDXControl mc)
	{
		m_mvc = mc;
	}

	~MeshProvider()
	{
		m_ht = null;
	}

	/// <summary>
	/// Returns the first item, in MeshKeys order, whose status pairs with st: Fixed with Movable,
	/// Movable with Fixed, Excluded with Fixed. Returns null if none does.
	/// </summary>
	private MI GetPartner(MeshStatus st)
	{
        foreach (String key in MeshKeys)
        {
            MI m = GetMMI(key);
            if (st == MeshStatus.Fixed && m.Status == MeshStatus.Movable ||
                st == MeshStatus.Movable && m.Status == MeshStatus.Fixed ||
                st == MeshStatus.Excluded && m.Status == MeshStatus.Fixed
                )
            {
                return m;
            }
        }
        return null;
    }

	/// <summary>
	/// The scene is marked changed before the base call, so this happens even when the base reports
	/// no change.
	/// </summary>
	public override bool UserChangeVisible(String key)
	{
		m_mvc.SetSceneChanged();

        return base.UserChangeVisible(key);
	}

    public override bool UserSetVisible(String key, bool newVis)
	{
		m_mvc.SetSceneChanged();

		return base.UserSetVisible(key, newVis);
	}

	/// <summary>
	/// Without a top-level IMeshViewControl the change goes only to the base. Otherwise
	/// SwapMoveHandler is told whether the status returned by the base call is Movable.
	/// </summary>
	public override MeshStatus UserChangeStatus(String key)
	{
		m_mvc.SetSceneChanged();

		IMeshViewControl vc = ((System.Windows.Forms.Control)m_mvc).TopLevelControl as IMeshViewControl;
		if (vc == null)
		{
			return base.UserChangeStatus(key);
		}

		DXPAGES pages = vc.Pages;

		MeshStatus oldStatus = base.UserChangeStatus(key);

		if (vc.SwapMoveHandler != null)
		{
			vc.SwapMoveHandler(vc, key, oldStatus == MeshStatus.Movable);
		}

		return oldStatus;
	}

    /// <summary>
    /// Follows the same path as UserChangeStatus, but with an explicit target status.
    /// </summary>
    public override MeshStatus UserSetStatus(String key, MeshStatus newSta)
	{
		m_mvc.SetSceneChanged();

        IMeshViewControl vc = ((System.Windows.Forms.Control)m_mvc).TopLevelControl as IMeshViewControl;
        if (vc == null)
        {
            return base.UserSetStatus(key, newSta);
        }

        DXPAGES pages = vc.Pages;

        MeshStatus oldStatus = newSta;

        oldStatus = base.UserSetStatus(key, newSta);

        if (vc.SwapMoveHandler != null)
        {
            vc.SwapMoveHandler(vc, key, oldStatus == MeshStatus.Movable);
        }

        return oldStatus;
	}
	#endregion

	/// <summary>
	/// The enumerator yields BaseMesh sub-meshes, not items; see MeshEnumerator.
	/// </summary>
	public IEnumerator GetEnumerator()
	{
		return new MeshEnumerator(this);
	}

	/// <summary>
	/// Counts entries in m_ht, that is items, not sub-meshes.
	/// </summary>
	public int Count
	{
		get
		{
			return m_ht.Count;
		}
	}

	public MI_WMColored GetMMI(String key)
	{
		return (MI_WMColored)getMI(key);
	}

	public void AddMMI(MI_WMColored m)
	{
		addMI(m);
	}

	public bool IsMovable(String key)
	{
        return GetStatus(key) == MeshStatus.Movable;
	}

	/// <summary>
	/// A linear scan of MeshKeys using string equality.
	/// </summary>
	private bool ContainsKey(String new_name)
	{
		foreach (String key in MeshKeys)
		{
			if (key == new_name)
			{
				return true;
			}
		}
        return false;
    }

	/// <summary>
	/// Returns name if it is free, otherwise the first free name_0, name_1 and so on. With "part"
	/// and "part_0" taken, "part_1" is returned.
	/// </summary>
	public String UniqKey(String name)
	{
		int i = -1;
		String new_name = name;
		while (ContainsKey(new_name))
		{
			i++;
			new_name = name + "_" + i.ToString();
		}

		return new_name;
	}

    /// <summary>
    /// Each removal goes through UserMeshRemove, so every instance is cleared and the scene is
    /// notified.
    /// </summary>
    public void ClearMeshs()
	{
		foreach (String key in MeshKeys)
		{
			UserMeshRemove(key);
		}
	}

	public void ClearMeshsInstances()
	{
		foreach (String key in MeshKeys)
		{
            MI_WMColored cmesh = GetMMI(key);
            cmesh.OnClearInstance();
        }
	}

	/// <summary>
	/// The instance is cleared before the base removal and stays cleared even if the base refuses.
	/// The scene is marked changed only when the removal succeeds.
	/// </summary>
	public override bool UserMeshRemove(String key)
	{
		MI_WMColored cmesh = GetMMI(key);
		cmesh.OnClearInstance();

		if (base.UserMeshRemove(key))
		{
			m_mvc.SetSceneChanged();
            
            return true;
		}

		return false;
    }

    /// <summary>
    /// Counts the items whose IsAlive is true.
    /// </summary>
    public int NumInstances()
	{
        int i = 0;
        foreach (String key in MeshKeys)
        {
            if (GetMMI(key).IsAlive)
            {
                i++;
            }
        }

        return i;
    }

    public bool GlobalMinMax(ref VD3 min, ref VD3 max, bool inbox)
	{
		bool Ok = false;
		return Ok;
    }

    /// <summary>
    /// Converts the item's world matrix WM into a Matr. Returns null for an unknown name.
    /// </summary>
    public Matr GetMeshTrans(String name)
	{
		MI_WMColored m = GetMMI(name);
		if (m == null)
		{
			return null;
		}

		return DXUtils.Matrix2CTrans(m.WM);
	}

	/// <summary>
	/// Assigns the transform through Trans. Returns false, with no scene change, for an unknown
	/// name.
	/// </summary>
	public bool SetMeshTrans(String name, Matr ct)
	{
		MI_WMColored m = GetMMI(name);

		if (m == null)
		{
			return false;
		}

		m.Trans = ct;

		m_mvc.SetSceneChanged();
		
		return true;
    }

    /// <summary>
    /// Only movable items receive the shift, all with the same vector and undo flag.
    /// </summary>
    public void MkShift(ref Vector3 shft, bool undo)
	{
		foreach (String key in MeshKeys)
		{
            MI_WMColored m = GetMMI(key);
            if (m.IsMovable)
            {
                m.MkShift(ref shft, undo);   
            }
        }
    }

	public void MkRotate(ref Vector3 vec, float ang, bool undo)
	{
		foreach (String key in MeshKeys)
		{
            MI_WMColored m = GetMMI(key);
            if (m.IsMovable)
            {
                m.MkRotate(ref vec, ang, undo);   
            }
        }
    }

	/// <summary>
	/// Only sub-meshes that are ProgressiveMesh, which exist after SetMultiRes, are changed. The
	/// face count is truncated from the current count, so calls compound: 1000 faces with 0.5 gives
	/// 500, and a second call gives 250.
	/// </summary>
	public void ApplyProgressiveFactor(double fac)
	{
		IEnumerator it = GetEnumerator();
		while (it.MoveNext()) 
		{
			Direct3D.ProgressiveMesh pm = it.Current as Direct3D.ProgressiveMesh;
			if (pm != null)
			{
				int nf = pm.NumberFaces;

				pm.NumberFaces = (int)(nf*fac);

				m_mvc.SetSceneChanged();
			}
		}
    }

    /// <summary>
    /// Records whether sub-meshes were converted to progressive form. It makes a repeated
    /// SetMultiRes or SetOneRes do nothing, and Render passes it to CreateHostSpouse.
    /// </summary>
    bool m_multires = false;

    /// <summary>
    /// Replaces each plain Mesh sub-mesh in its slot, found through the enumerator's Name and Num.
    /// A conversion that returns null leaves the slot unchanged.
    /// </summary>
    public void SetMultiRes()
	{
		if (m_multires == false)
		{
			m_multires = true;
			MeshEnumerator it = (MeshEnumerator)GetEnumerator();
			while (it.MoveNext()) 
			{
				Mesh mesh = it.Current as Mesh;
				if (mesh != null)
				{
					BaseMesh pmesh = S3DirectX.Mesh2Progressive(mesh);
					if (pmesh != null)
					{
						MMI mmi = GetMMI(it.Name) as MMI;
						BsMesh m = (BsMesh)mmi.Instance;
						m[it.Num] = pmesh;
	
						m_mvc.SetSceneChanged();
					}
				}
			}
		}
    }

    /// <summary>
    /// Converts progressive sub-meshes back to plain meshes with the scene's renderer device, slot
    /// by slot.
    /// </summary>
    public void SetOneRes()
	{
		if (m_multires == true)
		{
			m_multires = false;
			MeshEnumerator it = (MeshEnumerator)GetEnumerator();
			while (it.MoveNext()) 
			{
				Direct3D.ProgressiveMesh mesh = it.Current as Direct3D.ProgressiveMesh;
				if (mesh != null)
				{
					Mesh res = S3DirectX.Progressive2Mesh(((DxBase)m_mvc.Scene).Renderer, mesh);
					if (res != null)
					{
						BsMesh m = (BsMesh)GetMMI(it.Name).Instance;
						m[it.Num] = res;

						m_mvc.SetSceneChanged();
					}
				}

			}
		}
    }

    #region IDXObject Members

    /// <summary>
    /// The getter always reports black. The setter pushes the colour to every item.
    /// </summary>
    public System.Drawing.Color DXColor
	{
		get
		{
			return Color.Black;
		}
		set
		{
			foreach (String key in MeshKeys)
			{
				GetMMI(key).DxColor = value;
			}

            m_mvc.SetSceneChanged();
		}
	}

	public System.Drawing.Color MaterialColor
	{
		get
		{
			return Color.Black;
		}
		set
		{
			foreach (String key in MeshKeys)
			{
				GetMMI(key).MaterialColor = value;
			}

            m_mvc.SetSceneChanged();
		}
	}
	#endregion

	#region Initialization

	/// <summary>
	/// Returns null when the reader reports failure.
	/// </summary>
	private BsMesh ReadFromXFile(string fn, Color col)
	{
		BsMesh result = new BsMesh(col);
		if (result.ReadFromXFile(((DxBase)m_mvc.Scene).Renderer, fn))
		{
			return result;
		}
		return null;
    }

    private BsMesh ReadFromStlFile(string fn, Color col)
	{
		BsMesh result = new BsMesh(col);
		if (result.ReadFromStlFile(((DxBase)m_mvc.Scene).Renderer, fn))
		{
			return result;
		}
        return null;
    }

    /// <summary>
    /// Picks the loader from the lower-cased extension, so ".X" and ".STL" also match. Any other
    /// extension goes through ReadFromFile. A reader failure returns null. An exception shows a
    /// message box and also returns null.
    /// </summary>
    public BsMesh initMeshData(string fn, Color fg)
	{
		BsMesh result;
        
		String ext = System.IO.Path.GetExtension(fn).ToLower();

		try
		{
			if (ext == ".x")
			{
				result = ReadFromXFile(fn, fg);
			}
            else
            if (ext == ".stl")
            {
                result = ReadFromStlFile(fn, fg);
            }
            else
            {
                result = new BsMesh(fg);
                if (!result.ReadFromFile(fn, fg))
                {
					return null;
                }
            }
		}
		catch (Exception)
		{
			System.Windows.Forms.MessageBox.Show("Failed to load mesh from file: " + fn, "Error");
			return null;
		}

		return result;
	}
	#endregion

	/// <summary>
	/// Casts the ray through pixel (x,y) and tests every triangle of each visible, alive MMI in
	/// world space. The hit corner is mapped through VertRef to a source vertex, and OnFillMesh is
	/// called once for each item that was hit. Returns false only when no handler is given.
	/// </summary>
	public bool FillMesh(int x, int y, AREA a, FillAreaHandler OnFillMesh)
	{
		if (OnFillMesh == null)
		{
			return false;
		}

		int vi = 0;
		Vector3 dir;
		Vector3 org;

		m_mvc.Scene.DirAndOrig(out dir, out org, x, y);

		foreach (String key in MeshKeys)
		{
			// Reset for each key, so each item reports its own nearest hit rather than the nearest
			// over all items.
			float best_dst = float.MaxValue;

			MMI m = GetMMI(key) as MMI;
			if (m == null || !m.ISCrMesh.IsAlive || !m.IsVisible)
			{
				continue;
			}

			BsMesh mesh = (BsMesh)m.Instance;
			if (mesh == null)
			{
				continue;
			}

			Matrix ltw = m.WM;

			for (int i = 0; i < mesh.m_SM.Meshes.Length; i++)
			{
				SurfacePart sp = mesh.m_SM.Meshes[i];
				BaseMesh bm = mesh[i];

                // Both buffers are locked read-only for the triangle loop and unlocked after it.
                MYVERTEX[] verts = (MYVERTEX[])bm.LockVertexBuffer(typeof(MYVERTEX), LockFlags.ReadOnly, bm.NumberVertices);

				int nIndex = bm.NumberFaces;
				ushort[] indices = (ushort[])bm.LockIndexBuffer(typeof(ushort), LockFlags.ReadOnly, nIndex * 3);

				// Each face takes three consecutive ushort indices.
				for (int j = 0; j < nIndex; j++)
				{
					Vector3 v0 = verts[indices[3 * j + 0]].p;
					Vector3 v1 = verts[indices[3 * j + 1]].p;
					Vector3 v2 = verts[indices[3 * j + 2]].p;

					Vector3 lv0 = v0;
					Vector3 lv1 = v1;
					Vector3 lv2 = v2;

					lv0 = Vector3.TransformCoordinate(v0, ltw);
					lv1 = Vector3.TransformCoordinate(v1, ltw);
					lv2 = Vector3.TransformCoordinate(v2, ltw);

					float u = 0, v = 0, dst = 0;
					if (DXUtils.IntersectTriangle(ref org, ref dir, ref lv0, ref lv1, ref lv2, ref dst, ref u, ref v))
					{
						if (dst < best_dst)
						{
							best_dst = dst;

							// u weights v1 and v weights v2, so w weights v0, and the corner with
							// the largest weight wins. For u=0.2 and v=0.7, w is 0.1, both tests
							// fail, and v2 is chosen.
							float w = 1.0f - u - v;

							if (w >= u && w >= v)
							{
								vi = sp.VertRef[indices[3 * j + 0]];
							}
							else if (w <= u && u >= v)
							{
								vi = sp.VertRef[indices[3 * j + 1]];
							}
							else
							{
								vi = sp.VertRef[indices[3 * j + 2]];
							}
						}
					}
				}

				bm.UnlockIndexBuffer();
                bm.UnlockVertexBuffer();
            }

			if (best_dst != float.MaxValue)
			{
				OnFillMesh(key, vi, a);
			}
        }

		return true;
    }

	/// <summary>
	/// Returns packed ARGB: red for SET_FREE, blue for SET_UNCERTAIN, grey for any other area.
	/// </summary>
	private int area_color(AREA a)
	{
		switch (a)
		{
			case AREA.SET_FREE:
			return Color.FromArgb(192, 0, 0).ToArgb();

			case AREA.SET_UNCERTAIN:
			return Color.FromArgb(0, 0, 192).ToArgb();

			default:
			return Color.FromArgb(192, 192, 192).ToArgb();
		}
	}

	/// <summary>
	/// Projects every vertex of each visible BsMesh item and paints those inside r by writing dc
	/// into the locked buffer. Source ids are collected across all sub-meshes, and OnMarkArea gets
	/// one call per item, possibly with an empty list. Unlike DrawPoint, this method does not check
	/// ISCrMesh.IsAlive.
	/// </summary>
	public bool MarkMesh(Region r, AREA a, MarkAreaHandler OnMarkArea)
	{
        int nm = Count;

		int ac = area_color(a);

		foreach (String key in MeshKeys)
		{
			MMI m = GetMMI(key) as MMI;
			if (m == null || !m.IsVisible)
			{
				continue;
			}

			BsMesh mesh = m.Instance as BsMesh;
			if (mesh == null)
			{
				continue;
			}

			Matrix ltw = m.WM;

			ArrayList ints = new ArrayList();

			for (int i = 0; i < mesh.m_SM.Meshes.Length; i++)
			{
				SurfacePart sp = mesh.m_SM.Meshes[i];
				BaseMesh bm = mesh[i];

				int nIndex = bm.NumberVertices;
                // Locked with NoSystemLock rather than ReadOnly because dc is written back.
                MYVERTEX[] verts = (MYVERTEX[])bm.LockVertexBuffer(typeof(MYVERTEX), LockFlags.NoSystemLock, nIndex);
				for (int j = 0; j < nIndex; j++)
				{
					Vector3 v0 = verts[j].p;

					Vector3 v = m_mvc.Scene.ProjectPoint(v0, ltw);

					bool vis = r.IsVisible(v.X, v.Y);
					if(vis)
					{
						if (OnMarkArea != null)
						{
							ints.Add(sp.VertRef[j]);
						}

						verts[j].dc = ac;
					}
				}

                bm.UnlockVertexBuffer();
            }

			if (OnMarkArea != null)
			{
				OnMarkArea(key, ints, a);
			}
        }

        return true;
    }

	/// <summary>
	/// Selects vertices that project within D2Threshold of pt. With filltri, every vertex of a
	/// triangle that touches a selected vertex is added as well. OnMarkArea is called once per
	/// sub-mesh, not once per item.
	/// </summary>
	public bool DrawPoint(Point pt, AREA a, bool filltri, MarkAreaHandler OnMarkArea)
	{
		Vector3 dir, org;
		m_mvc.Scene.DirAndOrig(out dir, out org, pt.X, pt.Y);

		int ac = area_color(a);

		foreach (String key in MeshKeys)
		{
			MMI m = GetMMI(key) as MMI;

			if (m == null || !m.IsVisible || !m.ISCrMesh.IsAlive)
			{
				continue;
			}

			BsMesh mesh = m.Instance as BsMesh;
			if (mesh == null)
			{
				continue;
			}

			Matrix ltw = m.WM;

			for (int i = 0; i < mesh.m_SM.Meshes.Length; i++)
			{
				SurfacePart sp = mesh.m_SM.Meshes[i];
				BaseMesh bm = mesh[i];

				int nIndex = bm.NumberVertices;
                MYVERTEX[] verts = (MYVERTEX[])bm.LockVertexBuffer(typeof(MYVERTEX), LockFlags.NoSystemLock, nIndex);

				// Expansion writes into vv1 and reads only vv. Otherwise newly added vertices
				// could spread the selection further, by an amount that depends on face order.
				BitArray vv = new BitArray(nIndex);
				BitArray vv1 = new BitArray(nIndex);

				ArrayList ints = new ArrayList();

				for (int j = 0; j < nIndex; j++)
				{
					Vector3 v0 = verts[j].p;

					Vector3 v = m_mvc.Scene.ProjectPoint(v0, ltw);

					if (PointDist2(pt, v) < D2Threshold)
					{
						vv[j] = true;
					}
				}

				if (filltri)
				{
					int nIndices = bm.NumberFaces;
					ushort[] indices = (ushort[])bm.LockIndexBuffer(typeof(ushort), LockFlags.ReadOnly, nIndices*3);

					for (int j = 0; j < nIndices; j++)
					{
						if (vv[indices[3 * j + 0]] || vv[indices[3 * j + 1]] || vv[indices[3 * j + 2]])
						{
							vv1[indices[3 * j + 0]] = true;
							vv1[indices[3 * j + 1]] = true;
							vv1[indices[3 * j + 2]] = true;
						}
					}

					bm.UnlockIndexBuffer();
				}

				for (int j = 0; j < vv.Length; j++)
				{
					if (vv[j] ||vv1[j])
					{
						if (OnMarkArea != null)
						{
							ints.Add(sp.VertRef[j]);
						}

						verts[j].dc = ac;
					}
				}

				bm.UnlockVertexBuffer();

				if (OnMarkArea != null)
				{
					OnMarkArea(key, ints, a);
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Squared distance in screen X and Y only; the projected Z is ignored.
	/// </summary>
	private float PointDist2(Point pt1, Vector3 pt2)
	{
		return (pt1.X-pt2.X)*(pt1.X-pt2.X)+(pt1.Y-pt2.Y)*(pt1.Y-pt2.Y);
	}

	private float PointFDist2(PointF pt1, Vector3 pt2)
	{
		return (pt1.X-pt2.X)*(pt1.X-pt2.X)+(pt1.Y-pt2.Y)*(pt1.Y-pt2.Y);
	}

	/// <summary>
	/// An empty polyline returns false, and a single point falls back to DrawPoint. dets stores dx,
	/// dy and the squared length of each segment with a stride of 3. For the points (0,0) and (4,0)
	/// it holds 4, 0 and 16.
	/// </summary>
	public bool DrawLine(Point[] pts, AREA a, bool filltri, MarkAreaHandler OnMarkArea)
	{
		if (pts.Length == 0)
		{
			return false;
		}

		if (pts.Length == 1)
		{
			return DrawPoint(pts[0], a, filltri, OnMarkArea);
		}

		MemI dets = new MemI((pts.Length-1)*3);
		for (int i = 1; i < pts.Length; i++)
		{
			dets[(i-1)*3]   = pts[i].X-pts[i-1].X;
			dets[(i-1)*3+1] = pts[i].Y-pts[i-1].Y;
			dets[(i-1)*3+2] = dets[(i-1)*3]*dets[(i-1)*3]+dets[(i-1)*3+1]*dets[(i-1)*3+1];
		}

		int ac = area_color(a);

		foreach (String key in MeshKeys)
		{
			MMI m = GetMMI(key) as MMI;

			if (m == null || !m.IsVisible || !m.ISCrMesh.IsAlive)
			{
				continue;
			}

			BsMesh mesh = m.Instance as BsMesh;
			if (mesh == null)
			{
				continue;
			}

			Matrix ltw = m.WM;

			for (int i = 0; i < mesh.m_SM.Meshes.Length; i++)
			{
				SurfacePart sp = mesh.m_SM.Meshes[i];
				BaseMesh bm = mesh[i];

				int nIndex = bm.NumberVertices;
                MYVERTEX[] verts = (MYVERTEX[])bm.LockVertexBuffer(typeof(MYVERTEX), LockFlags.NoSystemLock, nIndex);

				BitArray vv = new BitArray(nIndex);
				BitArray vv1 = new BitArray(nIndex);

				ArrayList ints = new ArrayList();

				for (int j = 0; j < nIndex; j++)
				{
					Vector3 v0 = verts[j].p;

					Vector3 v = m_mvc.Scene.ProjectPoint(v0, ltw);

					// mul is the dot product of the segment with the offset from its start. If it
					// is 0 or less, the start is nearest; if it is at least the squared length,
					// the end is nearest; otherwise the nearest point is the foot at fraction
					// mul/len². A zero-length segment gives mul 0, so the division is never
					// reached. The vertex counts once any segment is within the threshold.
					for (int k = 0; k < pts.Length-1; k++)
					{
						PointF p1 = new PointF(v.X-pts[k].X, v.Y-pts[k].Y);

						float mul = dets[k*3+0]*p1.X+dets[k*3+1]*p1.Y;

						if (mul <= 0)
						{
							if (PointDist2(pts[k], v) < D2Threshold)
							{
								vv[j] = true;
								break;
							}
						}
						else
						if (mul >= dets[k*3+2])
						{
							if (PointDist2(pts[k+1], v) < D2Threshold)
							{
								vv[j] = true;
								break;
							}
						}
						else
						{
							// For example, segment (4,0) and v=(1,0.3) give mul 4 and a fraction
							// of 0.25. The foot is (1,0), the squared distance is 0.09, and the
							// vertex is selected.
							float mul1 = mul/dets[k*3+2];
							PointF p2 = new PointF(pts[k].X+dets[k*3+0]*mul1, pts[k].Y+dets[k*3+1]*mul1);
							if (PointFDist2(p2, v) < D2Threshold)
							{
								vv[j] = true;
								break;
							}
						}
					}
				}

				if (filltri)
				{
					int nIndices = bm.NumberFaces;
					ushort[] indices = (ushort[])bm.LockIndexBuffer(typeof(ushort), LockFlags.ReadOnly, nIndices*3);

					for (int j = 0; j < nIndices; j++)
					{
						if (vv[indices[3 * j + 0]] || vv[indices[3 * j + 1]] || vv[indices[3 * j + 2]])
						{
							vv1[indices[3 * j + 0]] = true;
							vv1[indices[3 * j + 1]] = true;
							vv1[indices[3 * j + 2]] = true;
						}
					}

					bm.UnlockIndexBuffer();
				}

				for (int j = 0; j < vv.Length; j++)
				{
					if (vv[j] ||vv1[j])
					{
						if (OnMarkArea != null)
						{
							ints.Add(sp.VertRef[j]);
						}

						verts[j].dc = ac;
					}
				}

				bm.UnlockVertexBuffer();

				if (OnMarkArea != null)
				{
					OnMarkArea(key, ints, a);
				}
			}
		}
		
		return true;
	}


	#region IDXObject Members

	/// <summary>
	/// Asks each alive, visible item's IDXObject for a pick using the item's WM. It keeps the hit
	/// nearest the ray origin by Euclidean length and ignores hits within 1e-20 of the origin. With
	/// no hit it returns false and a zero vector.
	/// </summary>
	public bool PickPoint(S3DirectX d3dDevice, int x, int y, Matrix wm, out Vector3 best_pt)
	{
		float dst;
		Vector3 v;

		bool result = false;
        float best_dist = float.MaxValue;
		best_pt = new Vector3();

		Vector3 dir;
		Vector3 org;
		d3dDevice.DirAndOrig(out dir, out org, x, y);

		foreach (String key in MeshKeys)
		{
			MI_WMColored m = GetMMI(key);

			if (m == null || !m.IsAlive || !m.IsVisible)
			{
				continue;
			}

			IDXObject dxo = m.Instance as IDXObject;
			if (dxo == null)
			{
				continue;
			}

			if (dxo.PickPoint(d3dDevice, x, y, m.WM, out v))
			{
				dst = (v-org).Length();
				if (dst > 1e-20f && dst < best_dist)
				{
					best_pt = v;
					best_dist = dst;
					result = true;
				}
			}
		}

		return result;
	}

	public float PickRad
	{
		get
		{
			return 0;
		}
	}

	#endregion

	/// <summary>
	/// Finds the nearest ray hit over all triangles of visible, alive MMI items. Depth is the dot
	/// product of the world-space offset with dir, so hits behind the origin are dropped. best_pt
	/// receives res_p in the item's local coordinates, and best_im gets the item's key. When
	/// nothing is hit, the ref arguments are left as they were.
	/// </summary>
	public bool GetPickPoint(int x, int y, bool nearvert, ref Vector3 best_pt, ref String best_im, ref float best_r)
	{
		Vector3 dir;
		Vector3 org;

		bool result = false;
		float best_dist = 1e38f;

		m_mvc.Scene.DirAndOrig(out dir, out org, x, y);

		foreach (String key in MeshKeys)
		{
			MMI m = GetMMI(key) as MMI;

			if (m == null || !m.IsVisible || !m.ISCrMesh.IsAlive)
			{
				continue;
			}

			BsMesh mesh = (BsMesh)m.Instance;
			if (mesh == null)
			{
				continue;
			}

			Matrix ltw = m.WM;
		
			for (int i = 0; i < mesh.m_SM.Meshes.Length; i++)
			{
                BaseMesh bm = mesh.m_SM.Meshes[i].Mesh;

                MYVERTEX[] verts = (MYVERTEX[])bm.LockVertexBuffer(typeof(MYVERTEX), LockFlags.ReadOnly, bm.NumberVertices);

                int nIndex = bm.NumberFaces;
                ushort[] indices = (ushort[])bm.LockIndexBuffer(typeof(ushort), LockFlags.ReadOnly, nIndex * 3);

				for (int j = 0; j < nIndex; j++)
				{
					Vector3 v0, v1, v2;

					v0 = verts[indices[3 * j + 0]].p;
					v1 = verts[indices[3 * j + 1]].p;
					v2 = verts[indices[3 * j + 2]].p;

					Vector3 lv0, lv1, lv2;
					lv0 = v0;
					lv1 = v1;
					lv2 = v2;

					lv0 = Vector3.TransformCoordinate(v0, ltw);
					lv1 = Vector3.TransformCoordinate(v1, ltw);
					lv2 = Vector3.TransformCoordinate(v2, ltw);

					float u, v, dst;
					u = v = dst = 0;
					if (DXUtils.IntersectTriangle(ref org, ref dir, ref lv0, ref lv1, ref lv2, ref dst, ref u, ref v))
					{
						// Snaps the barycentric pair to the dominant corner, by the same rule as
						// FillMesh, so the result is a vertex.
						if (nearvert)
						{
							float w = 1.0f-u-v;
							if (w >= u && w >= v)
							{
								u = v = 0;
							}		
							else
							if (w <= u && u >= v)
							{
								u = 1;
								v = 0;
							}
							else
							{
								u = 0;
								v = 1;
							}
						}

						Vector3 res_p = v0;
						Vector3 se1 = v1-v0;
						Vector3 se2 = v2-v0;
						DXUtils.MulE(ref se1, u);
						DXUtils.MulE(ref se2, v);
						DXUtils.PlusE(ref res_p, ref se1);
						DXUtils.PlusE(ref res_p, ref se2);
						Vector3 res_p_trans = Vector3.TransformCoordinate(res_p, ltw);
						// The radius is a sixth of the local triangle's perimeter. Sides of 3, 4
						// and 5 give 12/6 = 2.
						float res_r = DXUtils.Perimeter(ref v0, ref v1, ref v2)/6;

						Vector3 diff = res_p_trans - org;
						float dist = Vector3.Dot(diff, dir);

						if (dist > 0 && dist < best_dist)
						{
							best_r = res_r;
							best_pt = res_p;
							best_dist = dist;
							best_im = key;
							result = true;
						}
					}
				}

                bm.UnlockVertexBuffer();
                bm.UnlockIndexBuffer();
            }
		}

		return result;
	}

	Effect m_Effect = null;

	/// <summary>
	/// Sets W to the largest extent of the visible bounds. A box of 10 by 4 by 2 gives W = 10.
	/// </summary>
	private void SetupCameraDepth(Camera cam)
	{
		VD3 min;
		VD3 max;

		GetBounds(out min, out max);

		double dx = max.X-min.X;
		double dy = max.Y-min.Y;

        cam.W = (float)Math.Max(max.Z-min.Z, Math.Max(dx, dy));
	}

    /// <summary>
    /// Returns the union of the visible items' boxes. Ok is false when no item gives bounds, and
    /// min and max then stay at plus and minus float.MaxValue.
    /// </summary>
    public bool GetBounds(out VD3 min, out VD3 max)
	{
		bool Ok = false;
		min = new VD3(float.MaxValue, float.MaxValue, float.MaxValue);
		max = new VD3(-float.MaxValue, -float.MaxValue, -float.MaxValue);

		foreach (String key in MeshKeys)
		{
			MI_WMColored m = GetMMI(key);
			VD3 min1;
			VD3 max1;

			if (m.IsVisible && m.GetBounds(out min1, out max1))
			{
				if (min.X > min1.X) 
				{
					min.X = min1.X;
				}

				if (max.X < max1.X) 
				{
					max.X = max1.X;
				}

				if (min.Y > min1.Y) 
				{
					min.Y = min1.Y;
				}

				if (max.Y < max1.Y) 
				{
					max.Y = max1.Y;
				}

				if (min.Z > min1.Z) 
				{
					min.Z = min1.Z;
				}

				if (max.Z < max1.Z) 
				{
					max.Z = max1.Z;
				}

				Ok = true;
			}
		}

		return Ok;
	}

	public void Render(S3DirectX d3dDevice)
	{
        bool bFirst = false;

		Direct3D.Device dev = d3dDevice.Renderer;

		// Loaded once from the embedded resource and reused until OnDelete clears it.
		if (m_Effect == null)
		{
			System.Reflection.Assembly assem = this.GetType().Module.Assembly;
			System.IO.Stream sr = assem.GetManifestResourceStream("melvania.dx.DxMeshProvider.FX.mesh.fx");

			m_Effect = Effect.FromStream(dev, sr, null, ShaderFlags.None, null);
			m_Effect.SetValue("PI", (float)Math.PI);
		}

		m_Effect.SetValue("matViewProjection", dev.Transform.View * dev.Transform.Projection);

		melvania.dx.DxControl.Light l1 = null;
		foreach (melvania.dx.DxControl.Light l2 in d3dDevice.Lights)
		{
			if (l2.Enable)
			{
				l1 = l2;
				break;
			}
		}

        // Without an enabled light the shader gets (1,0,0,0). Otherwise the first enabled light's
        // ambient, diffuse and specular are scaled from 0..255 to 0..1, so 128 becomes about
        // 0.502.
        Vector4 vLightProp = new Vector4(1, 0, 0, 0);
		if (l1 != null)
		{
			vLightProp.X = l1.Ambient/255f;
			vLightProp.Y = l1.Diffuse/255f;
			vLightProp.Z = l1.Specular/255f;
		}

		m_Effect.SetValue("LIGHTPROP", vLightProp);

		foreach (String key in MeshKeys)
		{
			MI_WMColored m = GetMMI(key);

			if (!m.IsVisible)
			{
				continue;
			}

			MMI m1 = m as MMI;
			if (m1 != null)
			{
                BsMesh mesh = (BsMesh)m1.ISCrMesh.GetObject();
                // Read before CreateHostSpouse and overwritten for each MMI. After the loop it
                // reflects only the last MMI rendered: it is true when that mesh had no host
                // spouse before this frame, which triggers the camera depth setup.
                bFirst = !mesh.HostSpouseExistsP();
                
                if (m1.CreateHostSpouse(d3dDevice, m_multires))
				{
                    d3dDevice.SetupObjectMaterial(m1.MaterialColor);

                    m_Effect.SetValue("matWorld", m1.WM);
                    m_Effect.SetValue("matWorldView", m1.WM * dev.Transform.View);

					((BsMesh)m1.Instance).Render(d3dDevice, m_Effect, m1.TexFilename, m1.NormMapFilename, m1.WM);
				}
			}
			else
			{
				// An item that is not an MMI draws through the fixed pipeline. Lighting is set per
				// object and then restored to this provider's NeedLightning.
				IDXObject dxobj = m.Instance as IDXObject;
				if (dxobj != null)
				{
					d3dDevice.SetupWorldMatrix(m.WM);

					dxobj.Contrast = d3dDevice.Contrast;
					dxobj.Brightness = d3dDevice.Brightness;

					d3dDevice.Renderer.RenderState.Lighting = dxobj.NeedLightning;
                    d3dDevice.SetupObjectMaterial(dxobj.MaterialColor);

					dxobj.Render(d3dDevice);

                    d3dDevice.Renderer.RenderState.Lighting = NeedLightning;
                }
			}

			// The world matrix is reset after each item so the next item does not inherit this
			// one's transform.
			d3dDevice.SetupWorldMatrix(Matrix.Identity);
		}

        if (bFirst)
        {
            SetupCameraDepth(d3dDevice.Camera);
        }
    }

    /// <summary>
    /// Holds the keys of the previous action. A change of keys starts a new undo step.
    /// </summary>
    IKeysProvider m_lastMouseKeys = null;

    /// <summary>
    /// Acts only on ETarget.TargetMesh, and returns true without moving anything when no movable
    /// item is visible. Zoom returns false. ZMove shifts by cd·(2^(y/200)−1): y=200 gives cd, and
    /// y=−200 gives −cd/2. Pan shifts by a per-pixel speed. Every other action rotates with the
    /// arcball, with axis components turned off by the scene flags.
    /// </summary>
    public bool OnAction(S3DirectX scene, EAction action, ETarget target, IKeysProvider keys, EMode mode, Point pt, Size delta)
	{
        if (target == ETarget.TargetMesh)
        {
            bool bMobilFound = false;
            foreach (String key in MeshKeys)
            {
                MI_WMColored m = GetMMI(key);
                if (m.IsMovable) 
                {
                    if (m.IsVisible)
                    {
                        bMobilFound = true;
                        break;
                    }
                }
            }

			if (!bMobilFound)
			{
				return true;
			}

			Camera camera = scene.Camera;
			int x = delta.Width;
			int y = delta.Height;

			int width = scene.width;
			int height = scene.height;

			// The rotation speed per pixel; a height of 600 gives 0.005.
			float speed_t1 = 3f/height;

			// Compared before m_lastMouseKeys is updated, so the first action after a key change
			// carries undo.
			bool undo = m_lastMouseKeys == null || !keys.Eq(m_lastMouseKeys);

			m_lastMouseKeys = keys;

			float cd = camera.Distance;

            float shft = cd * (float)(Math.Pow(2, y/200d)-1);

			if (action == EAction.ActionZoom)
			{
				return false;
			}

			if (action == EAction.ActionZMove)
			{
				Vector3 res;
				Camera.GetShift(out res, camera, 0, 0, -shft);
					
                MkShift(ref res, undo);

				return true;
			}

			if (action == EAction.ActionPan)
			{
				if (scene.ProjectionType != ProjectionType.Perspective)
				{
					// Orthographic panning scales by OrtParam per width. Perspective panning
					// scales by Angle per height times the camera distance.
					speed_t1 = camera.OrtParam/width;
				}
				else
				{
					speed_t1 = (camera.Angle/height)*cd;
				}

				Vector3 res;
				Camera.GetShift(out res, camera, -x*speed_t1, y*speed_t1, 0);
				MkShift(ref res, undo);

				return true;
			}
			else
			{
				float angle;
				Vector3 vec;

				Camera.GetRotate(out vec, out angle, camera, (pt.X-width/2)*speed_t1, (pt.Y-height/2)*speed_t1, -x*speed_t1, y*speed_t1, Camera.RotateMode.Arcball, mode);			
				if (!scene.UseXAxis)
				{
					vec.X = 0;
				}

				if (!scene.UseYAxis)
				{
					vec.Y = 0;
				}

				if (!scene.UseZAxis)
				{
					vec.Z = 0;
				}

				// The rotation pivots about the look-at point. The meshes are shifted by it,
				// rotated, then shifted back. Only the first step carries the undo flag, so the
				// three steps form one move. In spherical mode the shifts are skipped, the
				// rotation is about the origin and carries the flag itself.
				Vector3 shift = camera.PointToLookAt;

				if (mode != EMode.ModeSpherical)
				{
					MkShift(ref shift, undo);
				}

				MkRotate(ref vec, -angle, undo && mode == EMode.ModeSpherical);

				shift = -shift;

				if (mode != EMode.ModeSpherical)
				{
					MkShift(ref shift, false);

				}

				return true;
            }
		}

		return false;
	}


    /// <summary>
    /// Always true. Render uses it to restore lighting after each IDXObject item.
    /// </summary>
    public bool NeedLightning
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// The value is accepted and discarded, as is Brightness below.
	/// </summary>
	public float Contrast
	{
		set
		{
		}
	}

	public float Brightness
	{
		set
		{
		}
	}

    /// <summary>
    /// Walks a copy of the keys taken at construction. For each BsMesh item it yields the
    /// sub-meshes in order. m_m is the item index and m_sm the sub-mesh index, both -1 after Reset.
    /// Items that are not MMI, or that have no instance, are skipped by recursion.
    /// </summary>
    private class MeshEnumerator : IEnumerator
    {
        MeshProvider m_prv;

        Direct3D.BaseMesh m_ce;
        int m_m;
        ArrayList m_keys;
        int m_sm;

        public MeshEnumerator(MeshProvider prv)
        {
            m_prv = prv;

            m_keys = new ArrayList(m_prv.MeshKeys);

            Reset();
        }

        public bool MoveNext()
        {
            if (m_prv == null || m_prv.Count == 0)
            {
                return false;
            }

            if (m_m >= m_prv.Count)
            {
                return false;
            }

            if (m_m == -1)
            {
                m_m = 0;
            }

            MMI m = m_prv.GetMMI((String)m_keys[m_m]) as MMI;
            if (m == null || m.Instance == null)
            {
                m_m++;
                return MoveNext();
            }

            BsMesh mesh = (BsMesh)m.Instance;

            // Item A with two sub-meshes and item B with one yield (A,0), (A,1) and (B,0), and
            // then false.
            m_sm++;
            if (m_sm >= mesh.m_SM.Meshes.Length)
            {
                m_m++;
                m_sm = -1;

                return MoveNext();
            }

            m_ce = mesh[m_sm];

            return true;
        }

        public void Reset()
        {
            m_m = -1;
            m_sm = -1;
        }

        public virtual Object Current
        {
            get
            {
                return m_ce;
            }
        }

        /// <summary>
        /// Num and Name identify the current slot and are valid only after MoveNext has returned
        /// true.
        /// </summary>
        public int Num
        {
            get
            {
                return m_sm;
            }
        }

        public String Name
        {
            get
            {
                return (String)m_keys[m_m];
            }
        }
    }

    /// <summary>
    /// Collects the VertexEnum of each item whose instance is a PointCloud, in key order.
    /// </summary>
    public ArrayList PointEnums
    {
        get
        {
            ArrayList res = new ArrayList();
            foreach (String key in MeshKeys)
            {
                MI_WMColored m = this.GetMMI(key);
                melvania.dx.DxProvider.PointCloud cl = m.Instance as melvania.dx.DxProvider.PointCloud;
                if (cl != null)
                {
                    res.Add(cl.VertexEnum);
                }
            }
            return res;
        }
    }
}
}

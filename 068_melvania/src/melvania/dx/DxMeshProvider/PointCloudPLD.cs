/*
 * Draws a point cloud from a PLD file through per-area caches whose levels of detail follow the
 * camera under a static and a dynamic point budget. Render runs the level assignment after the
 * camera, a budget or a reset has changed: it culls and sorts areas, puts leading VIP areas on one
 * common level, spreads the other visible areas over levels by distance, and wakes the loader. The
 * loader thread, ProcessCashLoad, moves each cache at most one level per pass while holding
 * m_Semaphore, which GetMinMaxA also takes. OnDelete stops that thread and empties the caches, and
 * OnReset starts a new one; MaxA runs both around Init to reload with a new limit.
 */
using System;
using System.Drawing ;
using norlania.lib.math.geom ;


using Microsoft.DirectX ;
using Microsoft.DirectX.Direct3D ;

using melvania.dx.DxProvider;
using melvania.dx.DxControl;
using melvania.lib.Winc ;

using DXM = Microsoft.DirectX ;

namespace melvania.dx.DxMeshProvider
{
	public class PointCloudPLD : PLDFile, melvania.dx.DxProvider.IPointCloud, melvania.dx.DxControl.IDXObject
	{
		public		const int	MinPoints		= 300000 ;	// minimum
		/// <summary>
		/// m_minA and m_maxA are passed to each cache's point read as its mincol and maxcol.
		/// </summary>
		private		int		m_minA ;
		private		int		m_maxA		= 0x7FFF0000;
		private		Color		m_fgColor		= Color.FromArgb(255, 200, 200, 130) ;
		PLDAreaCashComparer	m_Comparer	= new PLDAreaCashComparer() ;
		private		string						m_Filename		= "" ;
		/// <summary>
		/// One cache per area. Render sorts this array, so indexes may stop matching Areas; m_Area
		/// links each entry back.
		/// </summary>
		public	PLDAreaCash[]	m_Cash ;
		private	DXControl			m_dxctrl ;
		private	DXCLODPage			m_Settings ;

		private Vector3				m_pointToLookAt = new Vector3();
		private Vector3				m_cameraPosition = new Vector3();
		private Vector3				m_upVector = new Vector3();
		private float				m_Angle ;
		/// <summary>
		/// Forces the next Render to reassign levels even when the camera has not moved.
		/// </summary>
		private	bool					m_bPositionChanged ;

		/// <summary>
		/// Static is the cap on all loaded points; dynamic is the cap used for the Optimized group
		/// in Render.
		/// </summary>
		private	int					m_MaxStaticPoints	= 5000000 ;
		private	int					m_MaxDynamicPoints	= 2000000 ;

		private	Effect				m_Effect ;
		/// <summary>
		/// Cleared when effect loading fails or the device lacks vertex shader 1.1, so loading is
		/// not tried again.
		/// </summary>
		bool								m_EffectsSupported = true ;
		CULLINFO				m_Cull = new CULLINFO() ;

		/// <summary>
		/// Render sets this to wake the loader; m_CashThreadsStop asks it to exit, and the one-slot
		/// semaphore is held by a loader pass and by GetMinMaxA.
		/// </summary>
		System.Threading.AutoResetEvent	m_CashLoadActivate = new System.Threading.AutoResetEvent(false)  ;
		System.Threading.Thread				m_CashLoadThread ;
		System.Threading.ManualResetEvent	m_CashThreadsStop = new System.Threading.ManualResetEvent(false) ;
		System.Threading.Semaphore			m_Semaphore = new System.Threading.Semaphore( 1, 1 ) ;

		public virtual PrimitiveType Mode
		{
			get{return PrimitiveType.PointList;}
			set{}
		}
		public virtual melvania.DxExport.IVertexEnumerator VertexEnum
		{
			get {return new PLDFile(m_Filename) ;}
			set{}
		}
		public virtual int MinA
		{
			get { return m_minA ;}
			set { m_minA = value ;} 
		}
		public virtual int MaxA
		{
			get { return m_maxA ;}
			set 
			{
				// OnDelete joins the loader and frees the buffers, Init builds new caches and an
				// unstarted thread, and OnReset clears the stop flag and re-adds the settings
				// page. m_maxA is set before Start so the new thread reads with it.
				OnDelete() ;

				Init() ;
				OnReset() ;
				m_maxA = value ;

				m_CashLoadThread.Start();

				m_dxctrl.Scene.SceneChanged = true ;
			}
		}
		/// <summary>
		/// Holds the semaphore so no loader pass runs meanwhile and merges the ranges of non-hidden
		/// caches; an error is logged and leaves the range built so far.
		/// </summary>
		public virtual void GetMinMaxA(out int min, out int max) 
		{
			min = int.MaxValue ;
			max = int.MinValue ;

			try
			{
				m_Semaphore.WaitOne() ;

				for(int i = 0 ; i < m_Cash.Length ; ++i)
				{
					if ( m_Cash[i].Priority != EPriority.EHidden )
					{
						int m0 = int.MaxValue ;
						int m1 = int.MinValue ;

						m_Cash[i].GetMinMaxA(out m0, out m1) ;

						if ( m0 < min ) min = m0 ;
						if ( m1 > max ) max = m1 ;
					}
				}
			}
			catch( Exception err )
			{
				melvania.lib.Gen.LogWin.TraceError(err) ;
			}
			finally
			{
				m_Semaphore.Release(1) ;
			}
		}
		public System.Drawing.Color DXColor
		{
			get{return m_fgColor;}
			set{m_fgColor = value;}
		}
		public System.Drawing.Color MaterialColor
		{
			get{return DXColor;}
			set{DXColor = value;}
		}
		public DXControl Host 
		{
			set
			{
				// Acts only on a change of control: the loader starts if still unstarted, and a
				// LOD settings page named after the file is docked when a docking manager exists.
				if ( (object)m_dxctrl != (object)value )
				{
					m_dxctrl = value ;
					if ( m_dxctrl != null )
					{
						if ( (m_CashLoadThread.ThreadState & System.Threading.ThreadState.Unstarted) != 0 ) m_CashLoadThread.Start();

						if ( m_dxctrl.DockingManager != null )
						{
							ToolsWindow wc = m_dxctrl.DockingManager ;
							m_Settings = new DXCLODPage(this, m_dxctrl) ;
							m_Settings.Name = m_Settings.Text = string.Format("LOD({0})", m_Filename) ;
							wc.AddToolWindow(m_Settings) ;
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces the sync objects and caches outright. Each cache gets MaxLOD + 1 slots because
		/// maxlod and minlod are both MaxLOD. The thread is left unstarted for Host or MaxA to
		/// start.
		/// </summary>
		private void Init()
		{
			m_CashLoadThread = null ;
			m_CashLoadActivate = new System.Threading.AutoResetEvent(false)  ;
			m_CashThreadsStop = new System.Threading.ManualResetEvent(false) ;
			m_Semaphore = new System.Threading.Semaphore( 1, 1 ) ;
			m_Cash			= new PLDAreaCash[NAreas] ;
			int i ;
			for( i = 0 ; i < NAreas ; ++i )	m_Cash[i] = new PLDAreaCash((i + 1).ToString(), Areas[i], MaxLOD, MaxLOD) ;

			System.Threading.ThreadStart cashLoadStart = new System.Threading.ThreadStart( ProcessCashLoad ) ;
			m_CashLoadThread = new System.Threading.Thread( cashLoadStart ) ;
		}

		public		PointCloudPLD(string fn) : base(fn)
		{
			m_Filename		= fn ;
			Init() ;
		}

		/// <summary>
		/// All four camera values are compared and stored on every call, so the next call compares
		/// against the current camera; the forced flag is used up here.
		/// </summary>
		bool CameraPositionChanged(S3DirectX d3dDevice)
		{
			bool res = m_bPositionChanged ;

			if( !m_pointToLookAt.Equals(d3dDevice.Camera.PointToLookAt) )
			{
				m_pointToLookAt = d3dDevice.Camera.PointToLookAt;
				res = true ;
			}

			if( !m_cameraPosition.Equals(d3dDevice.Camera.CameraPosition) )
			{
				m_cameraPosition = d3dDevice.Camera.CameraPosition;
				res = true ;
			}
			if( !m_upVector.Equals(d3dDevice.Camera.UpVector) )
			{
				m_upVector = d3dDevice.Camera.UpVector;
				res = true ;
			}
			if ( d3dDevice.Camera.Angle != m_Angle )
			{
				m_Angle = d3dDevice.Camera.Angle ;
				res = true ;
			}
			m_bPositionChanged = false ;
			return res ;
		}

		public int MaxStaticPoints
		{
			get { return m_MaxStaticPoints ;}
			set 
			{ 
				// A new budget marks the view changed so Render redistributes levels, and asks the
				// control to redraw.
				if ( m_MaxStaticPoints != value )
				{
					m_MaxStaticPoints = value ;
					SetPositionChanged();
					if ( m_dxctrl != null )m_dxctrl.SetSceneChanged() ;
				}
			}
		}
		public int MaxDynamicPoints
		{
			get { return m_MaxDynamicPoints ;}
			set 
			{ 
				if ( m_MaxDynamicPoints != value )
				{
					m_MaxDynamicPoints = value ;
					SetPositionChanged();
					if ( m_dxctrl != null )m_dxctrl.SetSceneChanged() ;
				}
			}
		}

		/// <summary>
		/// Index of the first Optimized cache, or the length when none; after sorting, the count of
		/// entries ahead of that group.
		/// </summary>
		private int GetVIPCount()
		{
			for(int i = 0 ; i < m_Cash.Length ; ++i)
			{
				if ( m_Cash[i].Priority == EPriority.EOptimized ) return i ;
			}
			return m_Cash.Length ;
		}
		private int GetOptimizedCount()
		{
			for(int i = 0 ; i < m_Cash.Length ; ++i)
			{
				if ( m_Cash[i].Priority == EPriority.EOptimized ) break ;
			}

			int n = 0 ;
			for(int i = 0 ; i < m_Cash.Length ; ++i, ++n)
			{
				if ( m_Cash[i].Priority != EPriority.EOptimized ) break ;
			}
			return n ;
		}
		/// <summary>
		/// Whole static budget when the first sorted cache is Optimized, otherwise the dynamic
		/// budget.
		/// </summary>
		private int GetOptimizedPtsCount()
		{
			int maxptr = MaxDynamicPoints ;

			if ( m_Cash[0].Priority == EPriority.EOptimized ) maxptr = MaxStaticPoints ; 
			
			return maxptr ;
		}

		/// <summary>
		/// Static budget when no cache is Optimized; otherwise static minus dynamic, 5,000,000 -
		/// 2,000,000 = 3,000,000 with the defaults.
		/// </summary>
		private int GetVIPPtsCount()
		{
			int n = MaxStaticPoints ;

			for(int i = 0 ; i < m_Cash.Length ; ++i)
			{
				if ( m_Cash[i].Priority == EPriority.EOptimized )
				{
					n = MaxStaticPoints - MaxDynamicPoints ;
					break ;
				}
			}
			return n ;
		}

		private int GetOptimizedLOD()
		{
			int maxt = GetOptimizedPtsCount(), ncash0 = 0 ;

			for( ; ncash0 < m_Cash.Length ; ++ncash0)
			{
				if ( m_Cash[ncash0].Priority == EPriority.EOptimized ) break ;
			}

			return GetLODWithPoints(maxt, EPriority.EOptimized, ncash0) ;
		}
		/// <summary>
		/// One level below what GetLODWithPoints allows, never below 0.
		/// </summary>
		private int GetVIPLOD()
		{
			int maxt = GetVIPPtsCount() ;

			return System.Math.Max(0, GetLODWithPoints(maxt, EPriority.EVIP, 0) - 1) ;
		}

		/// <summary>
		/// Goes from MaxLOD down, summing GetPtsForLOD over the run from start that has the given
		/// priority, and stops at the first level whose sum exceeds maxpts. The result is one above
		/// that level: with MaxLOD 3, sums 100, 400, 1600 at levels 3, 2, 1 and maxpts 1000, it
		/// returns 2. It returns 0 if nothing exceeds and MaxLOD + 1 if MaxLOD already does.
		/// </summary>
		private int GetLODWithPoints(int maxpts, EPriority priority, int start)
		{
			int lod = MaxLOD ;

			for( ; lod >= 0 ; --lod )
			{
				int npts = 0 ;
				for(int i = start ; i < m_Cash.Length ; ++i)
				{
					if ( m_Cash[i].Priority != priority ) break ;
					npts+= m_Cash[i].GetPtsForLOD(lod) ;
				
				}
				if ( npts > maxpts ) break ;
			}
			return lod + 1 ;
		}

		private void SetPositionChanged() { m_bPositionChanged = true ; }


		public void Render(S3DirectX d3dDevice)
		{
			if ( CameraPositionChanged(d3dDevice) )
			{
				Microsoft.DirectX.Direct3D.Device dx = d3dDevice.Renderer ;

				m_Cull.Update(dx.Transform.View, dx.Transform.Projection) ; 

				int i ;
				for(i = 0 ; i < m_Cash.Length ; ++i)
				{
					// Areas[0] is never culled and is always Optimized.
					if ( (object)m_Cash[i].m_Area == (object)Areas[0] )m_Cash[i].Priority = EPriority.EOptimized ; 
					else m_Cash[i].CheckPriority(m_Cull) ;
				}

				// The loops below read only a leading run of VIP entries and one contiguous run of
				// Optimized entries, which the sort provides.
				System.Array.Sort(m_Cash, 0, m_Cash.Length, m_Comparer) ;

				for(i = 0 ; i < m_Cash.Length ; ++i)
					if ( m_Cash[i].Priority == EPriority.EHidden ) m_Cash[i].LOD = MaxLOD + 1 ;
				int maxlod = GetVIPLOD() ;
				for(i = 0 ; i < m_Cash.Length ; ++i)
				{
					if ( m_Cash[i].Priority != EPriority.EVIP ) break ;
					m_Cash[i].LOD = maxlod ;
				}
				int npvip = 0 ;
				for(i = 0 ; i < m_Cash.Length ; ++i)
				{
					if ( m_Cash[i].Priority != EPriority.EVIP ) break ;
					npvip += m_Cash[i].GetPtsForLOD(maxlod) ;
				}

				// With the defaults and 1,200,000 VIP points, maxpts is 3,800,000 and maxdyn
				// 800,000; maxdyn never goes below 0.
				int maxpts = m_MaxStaticPoints - npvip ;
				int maxdyn = System.Math.Max(m_MaxDynamicPoints - npvip, 0) ;

				int iopt = 0 ;
				for( ; iopt < m_Cash.Length ; ++iopt )
				{
					if ( m_Cash[iopt].Priority == EPriority.EOptimized ) break ;
				}
				// The Optimized run is [iopt, iopte); when there is none, both equal Length and
				// lods is empty, so the steps below change nothing.
				int iopte = System.Math.Min(iopt + 1, m_Cash.Length) ;
				
				for( ; iopte < m_Cash.Length ; ++iopte )
				{
					if ( m_Cash[iopte].Priority != EPriority.EOptimized ) break ;
				}

				int[] lods = new int[iopte - iopt] ;
				int rmin = int.MaxValue ;
				int rmax = int.MinValue ;

				for(i = 0 ; i < lods.Length ; ++i)
				{
					Vector3 b = m_Cash[i +iopt].BoundBox.C - d3dDevice.Camera.CameraPosition ;
					float l = b.Length() ;
					// Distance level is the truncated log, base ScaleStep, of camera-to-centre
					// distance over OutUnit; with ScaleStep 2 and a distance of 8 * OutUnit it is
					// 3.
					lods[i] = (int)(System.Math.Log(l/OutUnit, ScaleStep)) ;
					rmin = System.Math.Min(rmin, lods[i]) ;
					rmax = System.Math.Max(rmax, lods[i]);
				}
				// Areas[0] takes the group's largest distance level.
				for(i = 0 ; i < lods.Length ; ++i) if ( (object)m_Cash[i + iopt].m_Area == (object)Areas[0] )
				{
					lods[i] = rmax ;
					break ;
				}

				// rmax becomes the lowest level whose total fits maxdyn, counting only caches
				// whose MinLOD reaches that level; it stays MaxLOD if none fits.
				rmax = MaxLOD ;
				int npts_opt = 0 ;
				for( int lod0 = MaxLOD ; lod0 >= 0 ; --lod0 )
				{
					npts_opt = 0 ;
					for(i = 0 ; i < lods.Length ; ++i)
					{
						if ( lod0 <= m_Cash[i + iopt].MinLOD ) npts_opt += m_Cash[i + iopt].GetPtsForLOD(lod0) ;
					}
					if( npts_opt > maxdyn ) break ;
					rmax = lod0 ;
				}
				// Shifts levels so the nearest area gets 0, then caps each at rmax and its own
				// MinLOD: distance levels 2, 3, 5 with rmax 2 become 0, 1, 2.
				for(i = 0 ; i < lods.Length ; ++i) lods[i] = System.Math.Min(System.Math.Min(rmax, m_Cash[i + iopt].MinLOD), lods[i] - rmin) ;
				
				// Each round, until the group fits maxpts, raises by one every entry below both
				// rmax and its MinLOD, for at most rmax + 1 rounds.
				for(int lod0 = 0 ; lod0 <= rmax ; ++lod0)
				{
					npts_opt = 0 ;
					for(i = 0 ; i < lods.Length ; ++i) npts_opt += m_Cash[i + iopt].GetPtsForLOD(lods[i]) ;

					if ( npts_opt <= maxpts ) break ;
					
					for(i = 0 ; i < lods.Length ; ++i) if ( lods[i] < rmax && lods[i] < m_Cash[i + iopt].MinLOD ) ++lods[i] ;
				}

				// Then moves entries sitting at rmax one level down, lowering rmax each time,
				// while the total with that move stays below maxpts.
				while(rmax > 0)
				{
					npts_opt = 0 ;
					for(i = 0 ; i < lods.Length ; ++i) npts_opt += m_Cash[i + iopt].GetPtsForLOD((lods[i] == rmax) ? rmax-1 : lods[i]) ;
					if (npts_opt >= maxpts ) break ;
					for(i = 0 ; i < lods.Length ; ++i) if ( lods[i] == rmax ) --lods[i] ;
					--rmax ;
				}


				for(i = 0 ; i < lods.Length ; ++i) m_Cash[i + iopt].LOD = lods[i] ;

				m_CashLoadActivate.Set() ;
			}

			// Loads the effect from the embedded FX.cloud.fx resource once, only with shaders
			// enabled and vertex shader 1.1 or higher.
			if ( m_EffectsSupported && m_Effect == null && d3dDevice.UseShaders )
			{
				if ( d3dDevice.Renderer.DeviceCaps.VertexShaderVersion >= new System.Version(1, 1) )
				{
					Type type = typeof(PointCloud) ;
					System.Reflection.Assembly ass = type.Module.Assembly ;
					m_Effect = Effect.FromStream(d3dDevice.Renderer, ass.GetManifestResourceStream(type, "FX.cloud.fx"), null, ShaderFlags.None, null);
					m_EffectsSupported = m_Effect != null ;
				}
				else m_EffectsSupported = false ;
			}
			if ( m_Effect != null && d3dDevice.UseShaders )
			{
				m_Effect.SetValue("matViewProjection", d3dDevice.Renderer.Transform.World * d3dDevice.Renderer.Transform.View * d3dDevice.Renderer.Transform.Projection);
				m_Effect.SetValue("CONTRAST", m_Contrast) ;
				// The two branches agree at contrast 1 (brightness - 0.5); contrast 0.5 with
				// brightness 0.5 gives 0.25, and contrast 2 with brightness 1 gives 0.5.
				float bn = (m_Contrast < 1.0f) ? m_Brightness - m_Contrast*0.5f : 0.5f + m_Contrast*(m_Brightness-1) ; 
				m_Effect.SetValue("BRIGHTNESS", bn) ;

				// Every effect pass draws all visible caches.
				int cPasses = m_Effect.Begin(0);

				for (int i = 0; i < cPasses; i++)
				{
					m_Effect.BeginPass(i);
					DoRender(d3dDevice) ;
					m_Effect.EndPass();
				}

				m_Effect.End();
			}
			else DoRender(d3dDevice) ;
		}

		private void DoRender(S3DirectX d3dDevice)
		{
			for(int i = 0 ; i < m_Cash.Length ; ++i)
				if ( m_Cash[i].Priority != EPriority.EHidden ) m_Cash[i].Render(d3dDevice) ;
		}
		/// <summary>
		/// A cube around Areas[0]'s centre with half-size R; it always returns true.
		/// </summary>
		public bool GetBounds(out norlania.lib.math.geom.VD3 min, out norlania.lib.math.geom.VD3 max)
		{
			int x = Areas[0].X ;
			int y = Areas[0].Y ;
			int z = Areas[0].Z ;
			int	r = Areas[0].R ;
			min = new norlania.lib.math.geom.VD3( x - r, y - r, z - r) ;
			max = new norlania.lib.math.geom.VD3( x + r, y + r, z + r) ;

			return true ;
		}

		public bool PickPoint(S3DirectX s3dDevice, int x, int y, Microsoft.DirectX.Matrix wm, out Microsoft.DirectX.Vector3 best_pt)
		{
			bool res = false ;
			float dv = float.MaxValue ;
			best_pt	= new Microsoft.DirectX.Vector3() ;

			DXM.Vector3 vPickRayDir, vPickRayOrig ;
			s3dDevice.DirAndOrig(out vPickRayDir, out vPickRayOrig, x, y) ;

			DXM.Vector3 vd1, vo1 ;
			s3dDevice.DirAndOrig(out vd1, out vo1, x+1, y) ;
			// The tolerance is the angle between rays one pixel apart. For parallel rays it is the
			// origin spacing, with a floor of 1e-4, then doubled.
			DXM.Vector3 vv = DXM.Vector3.Cross(vPickRayDir, vd1) ;
			float sin = vv.Length() ;
			if ( sin < 1.0e-6 ) sin = (vPickRayOrig - vo1).Length() ;
			if ( sin < 1.0e-6 ) sin = 1.0e-4f ;
			sin *= 2 ;

			s3dDevice.DirAndOrig2local(ref vPickRayDir, ref vPickRayOrig, wm) ;

			for(int i = 0 ; i < m_Cash.Length ; ++i)
				if ( m_Cash[i].Priority != EPriority.EHidden ) res = m_Cash[i].PickPoint(vPickRayOrig, vPickRayDir, sin, ref best_pt, ref dv)?true:res ;

			// Caches return the hit relative to the ray origin, so the origin is added back before
			// transforming by wm.
			if ( res ) best_pt = DXM.Vector3.TransformCoordinate(best_pt+vPickRayOrig, wm) ;

			return res ;
		}

		/// <summary>
		/// Always 0.
		/// </summary>
		public float PickRad { get { return 0 ; }}

		/// <summary>
		/// The semaphore is held for a whole pass. A stop request releases it before returning.
		/// The loading of new points stops once UpData reaches
		/// the static budget.
		/// </summary>
		private void ProcessCashLoad()
		{
			bool	update = false ;
			int	UpData = 0 ;

			while(true)
			{
				m_Semaphore.WaitOne() ;

				update = false ;
				// Walks the sorted array from its end.
				for(int cn = NAreas - 1 ; cn >= 0 ; --cn)
				{
					PLDAreaCash c = m_Cash[cn] ;

					int	n = c.NeedUpdate() ;
					int dx = 0 ;
					if ( n < 0 )		dx = c.FreeCash() ;
					else if ( n > 0 )	if ( UpData < m_MaxStaticPoints ) dx = c.UpdateCash(m_dxctrl.Scene, m_fgColor, m_minA, m_maxA) ;

					if ( dx != 0 )
					{
						UpData += dx ;
						update = true ;
					}

					// WaitOne(0) polls the stop event without blocking.
					if ( m_CashThreadsStop.WaitOne(0, false) ) { m_Semaphore.Release(1) ; return ; }
				}

				m_Semaphore.Release(1) ;
				// A pass with changes redraws and starts the next pass at once; only a pass with
				// no change waits on the activation event from Render or OnDelete.
				if ( update ) m_dxctrl.ForceUpdate() ;
				else m_CashLoadActivate.WaitOne() ;
			}
		}


		/// <summary>
		/// No action is handled; it always returns false.
		/// </summary>
		public bool OnAction(S3DirectX scene, EAction action, ETarget target, IKeysProvider keys, EMode mode, Point pt, Size delta)
		{
			return false ;
		}

		/// <summary>
		/// The stop event is set before activate, so a waiting loader wakes and then exits. Join
		/// waits until it has ended, at most the load of one area.
		/// </summary>
		public void OnDelete() 
		{
			m_CashThreadsStop.Set() ;
			m_CashLoadActivate.Set() ;
			if ( m_CashLoadThread != null )
			{
				m_CashLoadThread.Join() ;
				m_CashLoadThread = null ;
			}

			// Removes the settings page if docked, disposes the effect so Render loads it again,
			// and empties every cache.
			if ( m_dxctrl != null && m_dxctrl.DockingManager != null )
			{
				if ( m_Settings != null && m_dxctrl.DockingManager.ToolWindows.Contains(m_Settings) )
				{
					m_dxctrl.DockingManager.ToolWindows.Remove(m_Settings) ;
					m_Settings = null ;
				}
			}
			if ( m_Effect != null )
			{
				m_Effect.Dispose() ;
				m_Effect = null ;
			}
			for(int i = 0 ; i < NAreas ; ++i ) m_Cash[i].Reset() ;
		} 

		public void OnReset() 
		{
			// Clears the stop request; a new loader is created and started only if OnDelete
			// dropped the old one. The view is then marked changed and the settings page re-added
			// when missing.
			m_CashThreadsStop.Reset() ;
			if ( m_CashLoadThread == null )
			{
				System.Threading.ThreadStart cashLoadStart = new System.Threading.ThreadStart( ProcessCashLoad ) ;
				m_CashLoadThread = new System.Threading.Thread( cashLoadStart ) ;

				m_CashLoadThread.Start();
			}
			SetPositionChanged() ;
			if ( m_dxctrl != null && m_dxctrl.DockingManager != null )
			{
				if ( m_Settings == null )
				{
					ToolsWindow wc = m_dxctrl.DockingManager ;
					m_Settings = new DXCLODPage(this, m_dxctrl) ;
					m_Settings.Name = m_Settings.Text = string.Format("LOD({0})", m_Filename) ;
					wc.AddToolWindow(m_Settings) ;
				}
			}
		}		
		public bool NeedLightning { get { return false ;} }

		/// <summary>
		/// Used by Render for the effect's CONTRAST and BRIGHTNESS values.
		/// </summary>
		float m_Contrast = 1 ;
		float m_Brightness ;
		public float Contrast{ set { m_Contrast = value ; } }
		public float Brightness{ set { m_Brightness = value ; } }
	} // class PointCloud

	/// <summary>
	/// Holds one float, set from an int in the constructor and read through X.
	/// </summary>
	struct foo
	{
		public float m_x ;
		public foo(int i) { m_x = i ; }
		public float X { get { return m_x ; } }
	}

}

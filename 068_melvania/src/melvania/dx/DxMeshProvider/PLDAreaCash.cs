/*
 * Keeps Direct3D point buffers for one PLDArea, one slot per level of detail, and moves them
 * toward a wanted level one slot at a time. m_LOD is the wanted level and m_cLOD the level
 * currently held; both start at maxlod + 1, which means nothing is loaded and higher numbers are
 * coarser. A loader calls NeedUpdate and then UpdateCash or FreeCash to read or drop one slot.
 * Render and PickPoint walk every slot from m_cLOD to the last. Render, PickPoint, ReadPoints and
 * FreeCash lock a buffer object before using or disposing it. CheckPriority classifies the area
 * against the view frustum, and PLDAreaCashComparer orders caches by that priority.
 */
using System;
using System.Collections;
using System.Drawing;
using melvania.dx.DxControl;
using norlania.lib.math.geom ;

using Microsoft.DirectX.Direct3D ;

using DXM = Microsoft.DirectX ;

namespace melvania.dx.DxMeshProvider
{
	public class PLDAreaCash
	{
		/// <summary>
		/// A null slot holds no points; the last slot, once filled, holds every level from its
		/// index through m_maxLOD in one buffer.
		/// </summary>
		private VertexBuffer[]		m_DxVertexBuf ;
		private EPriority			m_Priority = EPriority.EOptimized ;
		public string				m_Name = "" ;
		public  	PLDArea			m_Area ;
		/// <summary>
		/// Wanted level, set from outside; m_maxLOD + 1 asks for nothing to be loaded.
		/// </summary>
		private int				m_LOD ;
		private BoundBoxAA			m_BBox ;

		public BoundBoxAA BoundBox { get { return m_BBox ;}}

		private bool				m_ShowBounding ;
		/// <summary>
		/// Level actually held: slots from IndexFromLOD(m_cLOD) to the end may be filled, finer
		/// ones are empty.
		/// </summary>
		private int				m_cLOD ;
		private int				m_maxLOD ;
		private Microsoft.DirectX.Direct3D.Mesh m_bboxmesh ;
		private Material			m_bboxmaterial = new Microsoft.DirectX.Direct3D.Material() ;
		private	DXM.Matrix			m_bboxwm = new Microsoft.DirectX.Matrix() ;

		public EPriority Priority
		{
			get { return m_Priority ; }
			set { m_Priority = value ; }
		}
		public int LOD
		{
			get { return m_LOD ;}
			set { m_LOD = value ; }
		}
		public bool ShowBounding
		{
			get { return m_ShowBounding ;}
			set { m_ShowBounding = value ; }
		}
		public int cLOD { get { return m_cLOD ; }}

		public override string ToString()
		{
			string sPr = "(H)" ;
			// V for VIP, O for Optimized, H for every other priority.
			if ( m_Priority == EPriority.EVIP )	sPr = "(V)" ;
			else if ( m_Priority == EPriority.EOptimized )sPr = "(O)" ;
			string sLod = string.Format(" - {0} : {1} : {2}", m_cLOD, m_LOD, PtsCount) ;

			return m_Name + sPr + sLod ;
		}
		/// <summary>
		/// Clamps a level to the last slot, so the empty marker maxlod + 1 maps to the coarsest
		/// slot; with 4 slots, lod 6 gives 3 and lod 2 gives 2.
		/// </summary>
		private int IndexFromLOD(int lod)
		{
			int	cmax = m_DxVertexBuf.Length - 1 ;
			if ( lod < cmax ) return lod ;
			return cmax ;
		}

		/// <summary>
		/// Index of the coarsest slot, the highest level this cache keeps as its own buffer.
		/// </summary>
		public int MinLOD {	get { return m_DxVertexBuf.Length - 1 ;} }

		/// <summary>
		/// Allocates minlod + 1 slots and marks the cache empty, so the first UpdateCash loads the
		/// coarsest slot; the bounding box is copied from the area.
		/// </summary>
		public PLDAreaCash(string name, PLDArea area, int maxlod, int minlod)
		{
			m_Name			= name ;
			m_Area			= area ;
			m_LOD			= maxlod + 1 ;
			m_cLOD			= maxlod + 1 ;
			m_DxVertexBuf	= new VertexBuffer[minlod + 1] ;
			m_BBox			= new BoundBoxAA(area.BBox) ;
			m_maxLOD		= maxlod ;
		}

		public bool CheckPriority(CULLINFO cull)
		{
			// CULLINSIDESTRONG gives VIP, any other result except CULLOUTSIDE gives Optimized,
			// outside gives Hidden; the return is false only when hidden.
			CULLRESULT r = cull.CullObject(m_BBox.Corners, m_BBox.Planes) ;
			if ( r != CULLRESULT.CULLOUTSIDE )
			{
				if ( r == CULLRESULT.CULLINSIDESTRONG ) m_Priority = EPriority.EVIP ;
				else m_Priority = EPriority.EOptimized ;
				return true ;
			}
			m_Priority = EPriority.EHidden ;
			return false ;
		}
		/// <summary>
		/// Builds a new system-memory buffer of np points for levels lod0..lod1 and has the area
		/// fill it. It stores the buffer in lod0's slot before disposing the old one, so readers
		/// meet either buffer; np 0 leaves the slot null. Any exception returns false.
		/// </summary>
		private bool ReadPoints(S3DirectX d3dDevice, Color fgcolor, int lod0, int lod1, int mincol, int maxcol)
		{
			try
			{
				int np = m_Area.GetNP(lod0, lod1) ;
				VertexBuffer old = m_DxVertexBuf[IndexFromLOD(lod0)] ;

				if ( np > 0 )
				{
					VertexBuffer vb = new VertexBuffer(typeof(CustomVertex.PositionColored), np, d3dDevice.Renderer, Usage.Points, CustomVertex.PositionColored.Format, Pool.SystemMemory);

					// Discard lock over the whole buffer returns the vertex array the area writes
					// into.
					CustomVertex.PositionColored[] vbd = (CustomVertex.PositionColored[])	vb.Lock(0, LockFlags.Discard);

					m_Area.ReadPoints(vbd, 0, lod0, lod1, fgcolor, mincol, maxcol) ;

					vb.Unlock() ;

					m_DxVertexBuf[IndexFromLOD(lod0)] = vb ;
				}
				else
					m_DxVertexBuf[IndexFromLOD(lod0)] = null ;

				if ( old != null )
				{
					// Taken so the old buffer is not disposed while Render or PickPoint holds it.
					lock(old)
					{
						if ( !old.Disposed ) old.Dispose() ;
					}
				}
			}
			catch(Exception)
			{
				return false ;
			}
			return true ;
		}

		/// <summary>
		/// 0 while nothing is loaded (m_cLOD above m_maxLOD), otherwise the area's count for the
		/// held level.
		/// </summary>
		public int PtsCount
		{
			get 
			{
				if ( m_cLOD > m_maxLOD ) return 0 ;
				return m_Area.GetNP(m_cLOD) ;
			}
		}

		public int GetPtsForLOD(int lod)
		{
			if ( lod > m_maxLOD ) return 0 ;
			return m_Area.GetNP(lod) ;
		}

		/// <summary>
		/// -1: wanted is coarser than held, so FreeCash applies; 1: wanted is finer, so UpdateCash
		/// applies; 0: nothing to do.
		/// </summary>
		public int NeedUpdate()
		{
			if ( m_LOD > m_cLOD ) return -1 ;
			if ( m_LOD < m_cLOD ) return 1 ;
			return 0 ;
		}
		public int UpdateCash(S3DirectX d3dDevice, Color fgcolor, int mincol, int maxcol)
		{
			int	cmax = m_DxVertexBuf.Length - 1 ;
			// Clamping lets a cache start one past its last slot even when m_maxLOD is larger than
			// that slot.
			if ( m_cLOD > cmax ) m_cLOD = cmax + 1 ;
			if ( m_LOD >= m_cLOD ) return 0 ;

			int np = 0 ;
			int lod0 = m_cLOD - 1 ;
			// One call loads only the next finer slot: with m_cLOD 4 and cmax 3, lod0 is 3 and,
			// being the last slot, spans up to m_maxLOD.
			int lod1 = (lod0 == cmax) ? m_maxLOD : lod0 ;

			// m_cLOD moves only after a successful read, so a failed slot is tried again next
			// pass; the return is the points loaded, 0 on failure.
			if ( ReadPoints(d3dDevice, fgcolor, lod0, lod1, mincol, maxcol) )
			{
				--m_cLOD ;
				np += m_Area.GetNP(lod0, lod1) ;
			}

			return np ;
		}
		/// <summary>
		/// Disposes the buffer at m_cLOD and steps one level coarser. At or past the last slot it
		/// jumps straight to m_LOD and keeps the coarsest buffer. Returns PtsCount after minus
		/// before.
		/// </summary>
		public int FreeCash()
		{
			if ( m_LOD > m_cLOD )
			{
				int	cmax = m_DxVertexBuf.Length - 1 ;
				
				int np = PtsCount ;

				if ( m_cLOD < cmax )
				{
					if ( m_DxVertexBuf[m_cLOD] != null )
					{
						VertexBuffer v = m_DxVertexBuf[m_cLOD] ;
						m_DxVertexBuf[m_cLOD] = null ;
						lock(v)
						{
							v.Dispose() ;
						}
					}
					++m_cLOD ;
				}
				else m_cLOD = m_LOD ;

				return PtsCount - np ;
			}

			return 0 ;
		}

		/// <summary>
		/// Back to the constructor's empty state, disposing every buffer without the buffer locks;
		/// OnDelete calls it after joining the loader thread.
		/// </summary>
		public void Reset()
		{
			m_LOD  = m_maxLOD + 1 ;
			m_cLOD = m_maxLOD + 1 ;
			for(int i = 0 ; i < m_DxVertexBuf.Length ; ++i)
			{
				if ( m_DxVertexBuf[i] != null )
				{
					if ( !m_DxVertexBuf[i].Disposed ) m_DxVertexBuf[i].Dispose() ;
					m_DxVertexBuf[i] = null ;
				}
			}
		}
		public void Render(S3DirectX d3dDevice)
		{
			// Draws the held slot and every coarser one, each as its own point list.
			int i = IndexFromLOD(m_cLOD) ;
			for( ; i < m_DxVertexBuf.Length ; ++i )
			{
				VertexBuffer v = m_DxVertexBuf[i] ;
				if ( v != null )
				{
					lock(v)
					{
						if ( !v.Disposed )
						{
							d3dDevice.Renderer.SetStreamSource(0, v, 0);
							d3dDevice.Renderer.VertexFormat = CustomVertex.PositionColored.Format;

							VertexBufferDescription desc = v.Description ;
							// Vertex count is the buffer's byte size divided by the vertex stride.
							int cnts = desc.Size/CustomVertex.PositionColored.StrideSize ;

							d3dDevice.Renderer.DrawPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.PointList, 0, cnts);
						}
					}
				}
			}

			if ( m_ShowBounding )
			{
				d3dDevice.Renderer.RenderState.Lighting = true ;
				// Box mesh and its translation to the box centre are built once on first use;
				// lighting is on only for the box, and the world matrix goes back to identity
				// afterwards.
				if ( m_bboxmesh == null )
				{
					m_bboxmesh = Microsoft.DirectX.Direct3D.Mesh.Box(d3dDevice.Renderer, m_BBox.Width, m_BBox.Height, m_BBox.Depth) ;
					m_bboxwm = Microsoft.DirectX.Matrix.Translation(m_BBox.C) ;
				}
				Color c = Color.FromArgb(128, (m_Priority == EPriority.EVIP) ? Color.Blue : Color.Red) ;
				m_bboxmaterial.Diffuse = c ;
				m_bboxmaterial.Ambient = c ;
				d3dDevice.Renderer.Material = m_bboxmaterial ;
				d3dDevice.SetupWorldMatrix(m_bboxwm);
				m_bboxmesh.DrawSubset(0);
				d3dDevice.Renderer.RenderState.Lighting = false ;
				d3dDevice.SetupWorldMatrix(DXM.Matrix.Identity) ;
			}
		}

		/// <summary>
		/// b is a point relative to the ray origin, and sin0 = |dir × b| / |b| is the sine of its
		/// angle off the ray when dir is unit length. A point inside the sin cone and in front of
		/// the origin scores |b| + 2*sin0. A score below dv replaces best_pt, still relative to the
		/// origin, and dv, so the best carries across caches.
		/// </summary>
		internal bool PickPoint(DXM.Vector3 vPickRayOrig, DXM.Vector3 vPickRayDir, float sin, ref DXM.Vector3 best_pt, ref float dv)
		{
			bool res = false ;
			int n = 0 ;

			for(int i = IndexFromLOD(m_cLOD) ; i < m_DxVertexBuf.Length ; ++i )
			{
				VertexBuffer v = m_DxVertexBuf[i] ;
				if ( v != null )
				{
					lock(v)
					{
						if ( !v.Disposed )
						{
							// A lock with no flags maps the vertices for reading; Unlock follows
							// the scan.
							CustomVertex.PositionColored[] data = (CustomVertex.PositionColored[])v.Lock(0, 0);

							foreach(CustomVertex.PositionColored c in data)
							{
								if ( c.X != 0 ) ++n ;
								DXM.Vector3 b = new DXM.Vector3(c.X, c.Y, c.Z) - vPickRayOrig ;
								float l = b.Length() ;
								if ( l > 1e-20f )
								{
									DXM.Vector3 dd = DXM.Vector3.Cross(vPickRayDir, b) ;
									float sin0 = dd.Length()/l ;
									if ( sin0 < sin && DXM.Vector3.Dot(vPickRayDir, b) > 0)
									{
										l += 2*sin0 ;
										if ( l < dv )
										{
											best_pt	= b ;
											dv		= l ;
											res		= true ;
										}
									}
								}
							}

							v.Unlock() ;
						}
					}
				}
			}
			return res ;
		}

		/// <summary>
		/// Combines the range of the coarsest slot's levels (cmax to m_maxLOD) with level cmax - 1
		/// when the wanted level is below cmax; finer levels are not read. If both have no points,
		/// min stays int.MaxValue and max int.MinValue.
		/// </summary>
		internal void GetMinMaxA(out int min, out int max)
		{
			min = int.MaxValue ;
			max = int.MinValue ;

			int cmax = m_DxVertexBuf.Length - 1 ;

			int m0 = int.MaxValue ;
			int m1 = int.MinValue ;

			ReadPointsA(out m0, out m1, cmax, m_maxLOD) ;

			if ( m0 < min ) min = m0 ;
			if ( m1 > max ) max = m1 ;

			if( m_LOD < cmax )
			{
				m0 = int.MaxValue ;
				m1 = int.MinValue ;

				int cm1 = cmax - 1 ;

				ReadPointsA(out m0, out m1, cm1, cm1) ;

				if ( m0 < min ) min = m0 ;
				if ( m1 > max ) max = m1 ;
			}
		}

		/// <summary>
		/// min and max start at the int extremes and stay there when the levels hold no points; any
		/// exception returns false.
		/// </summary>
		private bool ReadPointsA(out int min, out int max, int lod0, int lod1)
		{
			min = int.MaxValue ;
			max = int.MinValue ;

			try
			{
				int np = m_Area.GetNP(lod0, lod1) ;

				if ( np > 0 )
				{
					int m0 = int.MaxValue ;
					int m1 = int.MinValue ;

					m_Area.ReadPointsA(out min, out max, 0, lod0, lod1) ;

					if ( m0 < min ) min = m0 ;
					if ( m1 > max ) max = m1 ;
				}
			}
			catch(Exception)
			{
				return false ;
			}
			return true ;
		}

	} //class PLDAreaCash


	/// <summary>
	/// Orders caches by the numeric value of Priority, so Array.Sort puts equal priorities next to
	/// each other; both arguments must be PLDAreaCash.
	/// </summary>
	class PLDAreaCashComparer : IComparer
	{
		int IComparer.Compare( Object a, Object b )
		{
			PLDAreaCash pa = a as PLDAreaCash ;
			PLDAreaCash pb = b as PLDAreaCash ;
			return System.Collections.Comparer.Default.Compare((int)pa.Priority, (int)pb.Priority) ;
		}
	}

}

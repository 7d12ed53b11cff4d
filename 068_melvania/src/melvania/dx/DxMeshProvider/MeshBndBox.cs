/*
 * Keeps an axis-aligned box, given by a minimum corner plus width (X), depth (Y) and height (Z),
 * and draws it as a Direct3D box mesh with seven sphere grips: one at the minimum corner and one
 * at each face centre. The mesh and grips are built lazily. Init, every setter and MkShift dispose
 * the mesh through ResetMeshBox, and the next visible Render rebuilds both through DoCreateBndBox.
 * OnAction turns a mouse pan into a world shift, IsPicked picks the face grip under the cursor,
 * and MkShift moves that face. PositionMatrix places the box and grips in the world and changes
 * only through ApplyMatrixPos.
 */
using System;
using norlania.lib.math.geom;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using melvania.dx.DxControl;

namespace melvania.dx.DxMeshProvider {
	public class MeshBndBox : DXObject {
		/// <summary>
		/// Each Max value is this corner plus the matching extent. For example, X 2 with width 4
		/// gives MidX 4 and MaxX 6.
		/// </summary>
		private VD3 m_ptmin;
		private float m_width;
		private float m_depth;
		private float m_height;
		private System.Drawing.Color m_color;
		private bool m_visible;
		private Microsoft.DirectX.Matrix PositionMatrix;
		private Microsoft.DirectX.Direct3D.Material m_mtrl = new Microsoft.DirectX.Direct3D.Material();
		/// <summary>
		/// A null mesh means the box is stale, and Render will rebuild it together with its grips.
		/// </summary>
		private Microsoft.DirectX.Direct3D.Mesh m_mebox;

		/// <summary>
		/// Disposing and nulling the mesh is the only invalidation step, because Render rebuilds
		/// whenever it finds the mesh null.
		/// </summary>
		private void ResetMeshBox()
		{
			if (m_mebox != null) {
				m_mebox.Dispose();
				m_mebox = null;
			}
		}

		public Microsoft.DirectX.Matrix WM {
			get{
				return PositionMatrix;
			}
		}

		private GripType m_ngrp = GripType.GripNone;
		private Grip m_gmin;
		private Grip m_gtop;
		private Grip m_gbottom;
		private Grip m_gleft;
		private Grip m_gright;
		private Grip m_gfront;
		private Grip m_gback;
		/// <summary>
		/// The order must match the grip array in IsPicked, since index i maps that array's grip to
		/// its GripType.
		/// </summary>
		GripType[] gta = new GripType[]{ GripType.GripTop, GripType.GripBottom, GripType.GripLeft, GripType.GripRight, GripType.GripFront, GripType.GripBack };
		public Grip Grip0 {
			get{ return m_gmin; }
		}

		public double MinX {
			get{ return m_ptmin.X; }
		}
		public double MidX {
			get{ return m_ptmin.X + m_width / 2; }
		}
		public double MaxX {
			get{ return m_ptmin.X +  m_width; }
		}
		public double MinY {
			get{ return m_ptmin.Y;  }
		}
		public double MidY {
			get{ return m_ptmin.Y + m_depth/2; } 
		}
		public double MaxY {
			get{ return m_ptmin.Y + m_depth; }
		}
		public double MinZ {
			get{ return m_ptmin.Z; }
		}
		public double MidZ {
			get{ return m_ptmin.Z + m_height/2; }
		}
		public double MaxZ {
			get{ return m_ptmin.Z + m_height; }
		}
		public VD3 MinPoint {
			get{ return m_ptmin; }
		}
		public VD3 MaxPoint {
			get{ return new VD3( MaxX, MaxY, MaxZ ); }
		}
		public VD3 LeftPoint {
			get{ return new VD3( MinX, MidY, MidZ ); }
		}
		public VD3 RightPoint {
			get{ return new VD3( MaxX, MidY, MidZ ); }
		}
		public VD3 BackPoint {
			get{ return new VD3( MidX, MinY, MidZ ); }
		}
		public VD3 FrontPoint {
			get{ return new VD3( MidX, MaxY, MidZ ); }
		}
		public VD3 BottomPoint {
			get{ return new VD3( MidX, MidY, MinZ ); }
		}
		public VD3 TopPoint {
			get{ return new VD3( MidX, MidY, MaxZ ); }
		}

		public override System.Drawing.Color DXColor {
			set{ MaterialColor = value; }
			get{ return MaterialColor; }
		}

		public override System.Drawing.Color MaterialColor {
			get{ return m_color; }
			// Diffuse and ambient both take the same colour, and Render hands this material to the
			// device.
			set{ m_mtrl.Diffuse = m_mtrl.Ambient = m_color = value; }
		}

		public MeshBndBox()
		{
		}

		public GripType GripType {
			get{ return m_ngrp; }
			set{ m_ngrp = value; }
		}

		/// <summary>
		/// Extents are ptmax minus ptmin on each axis. For example, min (0,0,0) and max (2,4,6)
		/// give width 2, depth 4 and height 6. The placement is reset to identity.
		/// </summary>
		public void Init( VD3 ptmin, VD3 ptmax, System.Drawing.Color c )
		{
			PositionMatrix = DXUtils.CTrans2Matrix( Matr.Identity );
			m_ptmin = ptmin;
			m_width = (float)(ptmax.X - ptmin.X);
			m_depth = (float)(ptmax.Y - ptmin.Y);
			m_height = (float)(ptmax.Z - ptmin.Z);
			DXColor = c;

			ResetMeshBox();
		}

		private bool DoCreateBndBox( Microsoft.DirectX.Direct3D.Device d3dDevice )
		{
			// Mesh.Box is centred on the origin, which is why Render translates it to the box's
			// mid point.
			m_mebox = Microsoft.DirectX.Direct3D.Mesh.Box( d3dDevice, m_width, m_depth, m_height );
			if (m_mebox == null)
				return( false );
			// The grip radius scales with box size. Extents 10, 20 and 30 give 60/60 = 1.
			float fRadius = (m_width + m_depth + m_height)/60;
			// The grips from the previous build are deleted before a fresh set is created at the
			// current face centres.
			foreach( Grip old in new Grip[]{ m_gmin, m_gtop, m_gbottom, m_gleft, m_gright, m_gfront, m_gback })
				if( old != null)
					old.OnDelete();

			// IsInZero reads m_gmin, so m_gmin must be assigned before it is coloured. The grip is
			// red when its transformed position is exactly the origin and blue otherwise.
			m_gmin	  = new Grip( fRadius, new VD3( MinX, MinY, MinZ ), Color.Empty, "" );
			m_gmin.DXColor = (this.IsInZero()) ? Color.FromArgb(128, 255, 0, 0 ) : Color.FromArgb(128, 0, 0, 255 );
			Color gripColor = Color.FromArgb(128, 0, 255, 0 );
			 m_gtop	  = new Grip( fRadius, TopPoint, gripColor, "" );
			 m_gbottom  = new Grip( fRadius, BottomPoint, gripColor, "" );
			 m_gleft	  = new Grip( fRadius, LeftPoint, gripColor, "" );
			 m_gright   = new Grip( fRadius, RightPoint, gripColor, "" );
			 m_gfront   = new Grip( fRadius, FrontPoint, gripColor, "" );
			 m_gback	  = new Grip( fRadius, BackPoint, gripColor, "" );

			return ( true );
		}

		public void SetWidth(float width) { m_width = width; ResetMeshBox(); }
		public float GetWidth() {return m_width;}
		public void SetDepth(float depth) { m_depth = depth; ResetMeshBox(); }
		public float GetDepth() {return m_depth;}
		public void SetHeight(float height) { m_height = height; ResetMeshBox(); }
		public float GetHeight() {return m_height;}
		public void SetX(float v) { m_ptmin.X = v; ResetMeshBox(); }
		public float GetX() {return (float)m_ptmin.X;}
		public void SetY(float v) { m_ptmin.Y = v; ResetMeshBox(); }
		public float GetY() {return (float)m_ptmin.Y;}
		public void SetZ(float v) { m_ptmin.Z = v; ResetMeshBox(); }
		public float GetZ() {return (float)m_ptmin.Z;}


		public override void Render( S3DirectX d3dDevice )
		{
			if( !m_visible)
				return;

			d3dDevice.Renderer.Material = m_mtrl;
			// When the mesh cannot be built, neither the box nor its grips are drawn.
			if( m_mebox != null || DoCreateBndBox(d3dDevice.Renderer) ) {
				Microsoft.DirectX.Matrix mx = PositionMatrix;
				// The mesh is translated to the box centre before PositionMatrix is applied. The
				// world matrix then goes back to plain PositionMatrix, because grip points are
				// already in box coordinates.
				mx = Microsoft.DirectX.Matrix.Translation((float)MidX,(float)MidY, (float)MidZ) * PositionMatrix;
				d3dDevice.SetupWorldMatrix(mx);
				m_mebox.DrawSubset(0);
				d3dDevice.SetupWorldMatrix(PositionMatrix);
				m_gmin.Render( d3dDevice );
				m_gtop.Render( d3dDevice );
				m_gbottom.Render( d3dDevice );
				m_gleft.Render( d3dDevice );
				m_gright.Render( d3dDevice );
				m_gfront.Render( d3dDevice );
				m_gback.Render( d3dDevice );
			}
			// Restoring identity keeps this box's placement out of later draws.
			d3dDevice.SetupWorldMatrix( Microsoft.DirectX.Matrix.Identity );
		}

		public override bool OnAction(S3DirectX scene, EAction action, ETarget target, IKeysProvider keys, EMode mode, System.Drawing.Point pt, System.Drawing.Size delta)
		{
			// A grip pan is reported as handled even when the delta is empty.
			if(Visible && target == ETarget.TargetGrip && action == EAction.ActionPan)
			{
				Vector3 ShiftVector = new Vector3(0,0,0);
				Camera camera = scene.Camera;
				float factor = 0, times = 0;
				// The factor gives world units per pixel. In parallel projection, OrtParam 10 over
				// a width of 500 gives 0.02, so a 50-pixel drag moves 1. Perspective uses the view
				// angle per pixel times the camera distance.
				if ( scene.ProjectionType == EProjectionType.Parallel) {
					factor = camera.OrtParam / scene.width;
					times = 1;
				} else {
					factor = camera.Angle / scene.height;
					times = camera.Distance;
				}
				if(!delta.IsEmpty)
				{
					// Screen Y is negated because it grows downward.
					Camera.GetShift(out ShiftVector,camera,delta.Width*factor*times,-delta.Height*factor*times,0);
					// The grip is picked again on each pan step. When the cursor is off every face
					// grip, MkShift receives GripNone and changes nothing.
					m_ngrp = IsPicked( scene, pt.X, pt.Y );
					MkShift(ref ShiftVector, m_ngrp);
				}
				return true;
			}

			return false;
		}

		public bool Visible
		{
			set{m_visible = value;}
			get{return m_visible;}
		}
		/// <summary>
		/// Each face grip centre goes through PositionMatrix and is tested against the cursor ray
		/// with radius Factor times Radius. Hits are ranked by their projection onto the ray
		/// direction. The corner grip is never picked, and the grips exist only after Render has
		/// built them.
		/// </summary>
		public GripType IsPicked( S3DirectX s3, int x, int y )
		{
			Vector3 Coordinate;
			GripType ret = GripType.GripNone;
			float mindistance = System.Single.MaxValue;
			Vector3 rayDir, rayOrig;
			s3.DirAndOrig(out rayDir,out rayOrig, x, y);
			Microsoft.DirectX.Matrix mx = PositionMatrix;
			Grip[] g = new Grip[]{ m_gtop, m_gbottom, m_gleft, m_gright, m_gfront, m_gback };
			for( int i = 0; i < gta.Length; i++) {
				Grip grip = g[i];
				Coordinate = Vector3.TransformCoordinate( grip.PVec, mx);
				bool hr = Geometry.SphereBoundProbe(Coordinate, grip.Factor*grip.Radius, rayOrig, rayDir);
				if( hr == true) {
					float distance = Vector3.Dot(Coordinate, rayDir);
					if( distance < mindistance ) {
						mindistance = distance;
						ret = gta[i];
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Only the shift component along the grip's face normal is kept. Top, Right and Front grow
		/// the extent. Bottom, Left and Back move the minimum corner and shrink the extent by the
		/// same amount, so the opposite face stays put.
		/// </summary>
		public void MkShift(ref Vector3 Shift, GripType ngrp)
		{
			bool IsOffSetNeg = false;
			switch(ngrp)
			{
				case GripType.GripTop:{

						Shift.X = 0;
						Shift.Y = 0;
					}break;
				case GripType.GripBottom:{

						Shift.X = 0;
						Shift.Y = 0;
						IsOffSetNeg = true;
					}break;
				case GripType.GripLeft:{

						Shift.Z = 0;
						Shift.Y = 0;
						IsOffSetNeg = true;
					}break;
				case GripType.GripRight:{
						Shift.Z = 0;
						Shift.Y = 0;
					}break;
				case GripType.GripFront:{
						Shift.Z = 0;
						Shift.X = 0;
					}break;
				case GripType.GripBack:{
						Shift.Z = 0;
						Shift.X = 0;
						IsOffSetNeg = true;
					}break;
				default:
				{
					return;
				}
			}
			if(IsOffSetNeg)
			{
				// A shift that would carry the minimum corner to or past the maximum on any axis
				// is ignored. For example, X 0 with width 4 and a shift of 4 is rejected.
				if((m_ptmin.X + Shift.X) >= MaxX ||(m_ptmin.Y + Shift.Y) >= MaxY || (m_ptmin.Z + Shift.Z) >= MaxZ)
					return;
				m_ptmin.X += Shift.X;
				m_width-=Shift.X;
				m_ptmin.Y += Shift.Y;
				m_depth-=Shift.Y;
				m_ptmin.Z += Shift.Z;
				m_height-=Shift.Z;
			}
			else
			{
				float nwidth = m_width+Shift.X;
				float ndepth = m_depth+Shift.Y;
				float nheight = m_height+Shift.Z;
				// Width must stay positive, while height and depth may reach zero. For example,
				// width 3 with a shift of -3 is rejected.
				if( nwidth <= 0 || nheight < 0 || ndepth < 0)
					return;
				m_width = nwidth;
				m_height = nheight;
				m_depth = ndepth;
			}
			ResetMeshBox();
		}

		public void ApplyMatrixPos(ref Microsoft.DirectX.Matrix mat)
		{
			// The new matrix is multiplied on the right, so it acts after the existing placement.
			// The corner grip is then recoloured for its new position.
			PositionMatrix *= mat;
			if( m_gmin != null)
				m_gmin.DXColor = (this.IsInZero()) ? System.Drawing.Color.FromArgb(128, 255, 0, 0 ) : System.Drawing.Color.FromArgb(128, 0, 0, 255 );
		}

		private bool IsInZero() {
			// This is an exact equality test on the transformed minimum corner.
			return DXUtils.ApplyMatrix( m_gmin.Point, ref PositionMatrix ) == VD3.Zero;
		}

		/// <summary>
		/// Releases the mesh and every grip that has been created.
		/// </summary>
		public override void OnDelete()
		{
			ResetMeshBox();
			Grip[] ga = new Grip[]{ m_gmin, m_gtop, m_gbottom, m_gleft, m_gright, m_gfront, m_gback };
			foreach( Grip grip in ga)
				if( grip != null) 
					grip.OnDelete();
		}

		public override bool NeedLightning
		{
			get{ return true;}
		}
	}
}

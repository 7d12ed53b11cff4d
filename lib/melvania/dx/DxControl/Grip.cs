/*
 * Draws point markers in a Direct3D scene. The base grip renders a lit sphere mesh moved to a 3D
 * point; the mesh is built lazily on first render and dropped whenever radius, point or factor
 * changes, so the next render rebuilds it. EGrip recomputes the sphere radius every frame from
 * camera distance or orthographic scale, so the grip keeps a roughly fixed on-screen size. When
 * the static name flag is set, an EGrip also gets a shortened name label. MarkerGrip builds no
 * mesh and instead draws a "+" glyph at the projected point, optionally followed by the name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using S3 = melvania.dx.DxControl;
using norlania.lib.math.geom;
namespace melvania.dx.DxControl
{
	/// <summary> Class for rendering simple grip. </summary>
	public class Grip : DXObject
	{
		protected Mesh m_gr;

		VD3 m_pt;
		protected float m_r;
		protected string m_mesh;
		/// <summary>
		/// Keeps the text after the last '$', or the whole name if nothing follows it, trimmed to
		/// its last 10 characters; for example "a$abcdefghijkl" gives "cdefghijkl".
		/// </summary>
		protected string NameToPrint() 
		{
			string s = m_mesh.Substring(m_mesh.LastIndexOf('$')+1);
				if( s.Length == 0 )
					s = m_mesh;
			if(s.Length <= 10 )
				return s;
			return s.Substring(s.Length - 10);
		}
		/// <summary>
		/// Disposing and clearing the mesh makes the next Render rebuild it through DoCreateGrip
		/// using the current radius and factor.
		/// </summary>
		protected  void ResetMeshGrip() { if( m_gr != null) {m_gr.Dispose(); m_gr = null;} }
		public Mesh Mesh {get{return m_gr;}}
		public string MeshName { get {return m_mesh;} set{m_mesh=value;} }

		public static bool shownames;

		public override Color DXColor
		{ get {return MaterialColor;} set{ MaterialColor = value; } }

		public override Color MaterialColor
		{
			get { return m_mtrl.Diffuse; }
			// Ambient and diffuse are set together, while the getter reports only diffuse.
			set { m_mtrl.Ambient = m_mtrl.Diffuse = value; }
		}
		protected Material m_mtrl = new Material();
		protected static System.Drawing.Font sf = new System.Drawing.Font("Arial", 12);
		/// <summary>
		/// i_r is the requested size and m_r the radius used for the mesh; EGrip overwrites m_r
		/// with a view-dependent value.
		/// </summary>
		protected float i_r = 1;
		protected int m_fac = 1;
		public Grip( float r, VD3 pt, Color c, string nmesh )
		{	DXColor = c;
			m_r = i_r = r;
			m_pt = pt;
			m_mesh = nmesh;
		}
		public virtual bool DoCreateGrip( Device d3dDevice )
		{
			// The sphere radius is m_r scaled by Factor, with 8 slices and 8 stacks.
			m_gr = Microsoft.DirectX.Direct3D.Mesh.Sphere( d3dDevice, (float)m_r*m_fac, 8, 8);
			if( m_gr == null )
			{	System.Windows.Forms.MessageBox.Show("Can't create sphere");
				return false;
			}
			return true;
		}
		public override void Render( S3.S3DirectX s3Device )
		{	Render( s3Device, Matrix.Identity );
		}
		/// <summary>
		/// The translation to PVec is applied before wm, and wm is restored afterwards so objects
		/// drawn later keep the parent world matrix.
		/// </summary>
		protected void Render(S3.S3DirectX s3Device, Matrix wm ) 
		{	if( IsNull() )
				return;
			Device d3dDevice = s3Device.Renderer;
			d3dDevice.Material = m_mtrl;
			if( m_gr == null )
			{
				if( !DoCreateGrip( d3dDevice ) )
					return;
			}
			Matrix m = Matrix.Translation(PVec.X, PVec.Y, PVec.Z) * wm;
			s3Device.SetupWorldMatrix( m );
			m_gr.DrawSubset(0);
			s3Device.SetupWorldMatrix( wm );
			if(shownames && this is EGrip )
			{	Viewport vp = d3dDevice.Viewport;
				Vector3 pt = s3Device.ProjectPoint(PVec, wm);
				// The label is drawn only when the projected depth lies inside the viewport depth
				// range, offset i_r/1.414 pixels right and down.
				if(pt.Z>=vp.MinZ && pt.Z<=vp.MaxZ)
				{	Microsoft.DirectX.Direct3D.Font f = new Microsoft.DirectX.Direct3D.Font(d3dDevice, sf);
					string s = NameToPrint();
					f.DrawText( null, s,
									new System.Drawing.Rectangle((int)(pt.X+i_r/1.414), (int)(pt.Y+i_r/1.414), 100, 50),
									0, DXColor );
					f.Dispose();
				}
			}
		}
		public VD3 Point
		{	get{return m_pt;}
			set{m_pt = value; ResetMeshGrip();}
		}
		public int Factor
		{	get{return m_fac;}
			set{m_fac = value; ResetMeshGrip();}
		}
		public virtual Vector3 PVec
		{	get
			{
				return new Vector3( (float)m_pt.X, (float)m_pt.Y, (float)m_pt.Z );
			}
		}
		public float Size
		{	get{return i_r;}
			set
			{	if( i_r != value )
				{	m_r = i_r = value; ResetMeshGrip();}
			}
		}
		public float Radius
		{	get{return m_r;}
			set
			{	if( m_r != value)
				{	i_r = m_r = value; ResetMeshGrip();}
			}
		}
		/// <summary>
		/// A grip whose two radii are both zero is skipped by the base Render.
		/// </summary>
		public bool IsNull()
		{	return m_r == 0 && i_r == 0;
		}
		public override void OnDelete()
		{	ResetMeshGrip();
		}
		public override bool NeedLightning
		{ get { return true; } }
	}
	/// <summary>Class for rendering EGrip. </summary>
	public class EGrip : Grip
	{	protected float m_rad;
		public EGrip( float r, VD3 pt, Color c, string nmesh ) : base(r,pt,c,nmesh)
		{	m_rad = 0;
		}
		public EGrip( float r, VD3 pt, Color c, string nmesh, float rad) : base(r,pt,c,nmesh)
		{	m_rad = rad;
		}
		public override void Render( S3.S3DirectX s3Device )
		{	float a, d, e, r;
			// In perspective, a is the view angle per pixel of height, so e is the world length
			// one pixel spans at distance d and r the length i_r pixels span; in orthographic, e
			// is the world width per pixel.
			if(s3Device.ProjectionType==S3.ProjectionType.Perspective)
			{
				a = s3Device.Camera.Angle/s3Device.height;
				d = (PVec - s3Device.Camera.CameraPosition).Length();
				e = d*(float)Math.Sin(a);
				r = d*(float)Math.Sin(a*i_r);
			}
			else
			{	e = s3Device.Camera.OrtParam/s3Device.width;
				r = e*i_r;
			}
			if( r < 0 ) r = -r;
			// Rebuilding only when the radius drifts by more than half a pixel (|m_r-r|*2 > e)
			// keeps the mesh from being recreated every frame.
			if( m_gr == null || Math.Abs(m_r-r)*2 > e )
			{	m_r = r;
				ResetMeshGrip();
			}
			base.Render( s3Device );
		}
	}
	/// <summary> Class for Marker rendering. </summary>
	public class MarkerGrip : EGrip
	{
		public Matrix	 WM = Matrix.Identity;
		protected static System.Drawing.Font Mf = new System.Drawing.Font(FontFamily.GenericSansSerif, 10 , GraphicsUnit.Pixel );

		private int m_fs=10;
		public MarkerGrip( float r, VD3 pt, Color c, string nmesh ) : base(r,pt,c,nmesh)
		{	m_fs = (int)(float)r;
			// Mf is static, so each new MarkerGrip replaces the font shared by all instances with
			// one sized to its own r.
			Mf = new System.Drawing.Font(FontFamily.GenericSansSerif, (float)m_fs, GraphicsUnit.Pixel );
		}
		public MarkerGrip( float r, VD3 pt, Color c, string nmesh, float rad) : base(r,pt,c,nmesh)
		{	m_fs = (int)(float)r;
			Mf = new System.Drawing.Font(FontFamily.GenericSansSerif, (float)m_fs, GraphicsUnit.Pixel );
		}
		public override void Render( S3.S3DirectX s3Device )
		{
			float a, d, e, r;
			if(s3Device.ProjectionType==S3.ProjectionType.Perspective)
			{
				a = s3Device.Camera.Angle/s3Device.height;
				d = (PVec - s3Device.Camera.CameraPosition).Length();
				e = d*(float)Math.Sin(a);
				r = d*(float)Math.Sin(a*i_r);
			}
			else
			{	e = s3Device.Camera.OrtParam/s3Device.width;
				r = e*i_r;
			}
			Matrix wm = WM;
			Device d3dDevice = s3Device.Renderer;
			d3dDevice.Material = m_mtrl;

			// DoCreateGrip returns true here, so the glyph is drawn even though m_gr stays null.
			if( m_gr != null || DoCreateGrip( d3dDevice ) )
			{
				Viewport vp = d3dDevice.Viewport;
				Vector3 pt = s3Device.ProjectPoint(PVec, wm);
				if(pt.Z>=vp.MinZ && pt.Z<=vp.MaxZ)
				{	Microsoft.DirectX.Direct3D.Font f = new Microsoft.DirectX.Direct3D.Font(d3dDevice, Mf);
					float h = Mf.GetHeight();
					int ih = (int)((h+0.5)*1);
					// The "+" is centered in a box m_fs wide and one font height tall around the
					// projected point.
					f.DrawText( null, "+",
						new System.Drawing.Rectangle((int) (pt.X-m_fs/2), (int)(pt.Y-ih/2), m_fs+1, ih+1),
						DrawTextFormat.VerticalCenter|DrawTextFormat.Center,
						DXColor );
					f.Dispose();
				}
				if(shownames)
				{	
					Viewport vp1 = d3dDevice.Viewport;
					Vector3 pt1 = s3Device.ProjectPoint(PVec, wm);
					if(pt1.Z>=vp1.MinZ && pt1.Z<=vp1.MaxZ)
					{	Microsoft.DirectX.Direct3D.Font f1 = new Microsoft.DirectX.Direct3D.Font(d3dDevice, sf);
						string s = NameToPrint();
						f1.DrawText( null, s,
							new System.Drawing.Rectangle((int)(pt1.X+i_r/14.14), (int)(pt1.Y+i_r/14.14), 100, 50),
							0, DXColor );
						f1.Dispose();
					}
				}
			}			
		}
		public override bool DoCreateGrip(Device d3dDevice)
		{
			return true;
		}

	}

}

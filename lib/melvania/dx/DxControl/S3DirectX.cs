using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using melvania.lib.RSParm;
using norlania.lib.math;

namespace melvania.dx.DxControl
{
	/// <summary>
	/// The scene of a 3D view: the Direct3D device drawing into the view (RenderTarget, an
	/// IDXControl whose DXObjects it renders), the cameras and lights, the view and projection
	/// matrices (right-handed, as the culling of the views expects), and the mouse navigation. Screen points map to pick rays and back through the
	/// inverse of View * Projection.
	/// </summary>
	/// <summary>What every scene has: its Direct3D device.</summary>
	public class DxBase
	{
		public Device Renderer;
	}

	public class S3DirectX : DxBase
	{
		public Control RenderTarget;
		public Control ourRenderTarget;
		public int width = 1, height = 1;

		public ArrayList Cameras = new ArrayList();
		public ArrayList Lights = new ArrayList();
		private Camera m_camera;

		public ProjectionType ProjectionType = ProjectionType.Perspective;
		public FillMode RenderFillMode = FillMode.SOLID;
		public BFCullMode BackFaceCullMode = BFCullMode.CCW;
		public EPointScaleMode ScaleMode = EPointScaleMode.Pixels;
		public bool UseXAxis = true, UseYAxis = true, UseZAxis = true;
		public float Contrast = 1, Brightness = 0;
		public bool UseShaders = true;
		public bool SceneChanged = true;

		public float znear = 1000f, zfar = 1e9f, zfar_ratio = 1e5f;
		public bool dynamic_znear = true;

		public float KeyboardShiftStep = 100000f, KeyboardRotateStep = 1f, KeyboardZoomStep = 1.5f;
		public int KeyboardShiftRate = 4, KeyboardZoomRate = 1;

		private Point m_mouse;

		public S3DirectX()
		{
			m_camera = new Camera();
			Cameras.Add(m_camera);
			Lights.Add(new CameraLight(m_camera));
		}

		public Camera Camera
		{
			get { return m_camera; }
			set { m_camera = value; SceneChanged = true; }
		}

		public bool IsReady { get { return Renderer != null; } }

		#region device
		public bool CreateGraphicsSample(DxPreferences windowed, DxPreferences fullscreen)
		{
			ourRenderTarget = RenderTarget;
			Renderer = new Device(RenderTarget);
			ProcessResize();
			return true;
		}

		public void Cleanup3DEnvironment(DxPreferences windowed, DxPreferences fullscreen)
		{
			if (Renderer != null)
				Renderer.Dispose();
			Renderer = null;
		}

		/// <summary>The stand-in device is the only one: there is nothing to choose.</summary>
		public void ProcessSelectNewDevice() { }

		public void ClearDisplay() { }

		public void ProcessResize()
		{
			if (RenderTarget != null)
			{
				width = Math.Max(1, RenderTarget.ClientSize.Width);
				height = Math.Max(1, RenderTarget.ClientSize.Height);
			}
			if (Renderer != null)
			{
				Viewport vp = Renderer.Viewport;
				vp.Width = width;
				vp.Height = height;
				Renderer.Viewport = vp;
			}
			SceneChanged = true;
		}

		public void ProcessMove() { SceneChanged = true; }
		public void ProcessGotFocus() { SceneChanged = true; }

		/// <summary>Keys are read by the view's toolbar and key handlers; nothing is polled here.</summary>
		public void ProcessKeyboardEvt() { }
		#endregion

		#region matrices
		public void BuildMatrices(Device d)
		{
			Camera c = Camera;
			d.Transform.View = Matrix.LookAtRH(c.CameraPosition, c.PointToLookAt, c.UpVector);
			float aspect = (float)width / height;
			float zn = znear, zf = zfar;
			if (dynamic_znear && c.W > 0)
			{
				// once the camera knows the scene's depth W: the far plane just behind it, the near one by the ratio
				zf = (c.CameraPosition - c.Center).Length() + c.W;
				zn = Math.Max(zf / zfar_ratio, 1e-6f);
			}
			if (ProjectionType == ProjectionType.Perspective)
				d.Transform.Projection = Matrix.PerspectiveFovRH(c.Angle, aspect, zn, zf);
			else
				d.Transform.Projection = Matrix.OrthoRH(c.OrtParam, c.OrtParam / aspect, -zf, zf);
		}

		public void SetupWorldMatrix(Matrix m)
		{
			if (Renderer != null)
				Renderer.Transform.World = m;
		}

		public void SetupObjectMaterial(Color c)
		{
			Material m = new Material();
			m.Diffuse = m.Ambient = c;
			if (Renderer != null)
				Renderer.Material = m;
		}

		private Matrix ViewProj
		{
			get
			{
				if (Renderer == null)
					return Matrix.Identity;
				BuildMatrices(Renderer);
				return Renderer.Transform.View * Renderer.Transform.Projection;
			}
		}

		/// <summary>The pick ray of pixel (x, y): its start on the near plane and its unit direction.</summary>
		public void DirAndOrig(out Vector3 dir, out Vector3 orig, int x, int y)
		{
			Matrix inv = ViewProj;
			inv.Invert();
			float nx = 2f * x / width - 1, ny = 1 - 2f * y / height;
			orig = Vector3.TransformCoordinate(new Vector3(nx, ny, 0), inv);
			Vector3 far = Vector3.TransformCoordinate(new Vector3(nx, ny, 1), inv);
			dir = Vector3.Normalize(far - orig);
		}

		/// <summary>The pick ray in the space of an object placed by the world matrix wm.</summary>
		public void DirAndOrig2local(ref Vector3 dir, ref Vector3 orig, Matrix wm)
		{
			Matrix inv = wm;
			inv.Invert();
			Vector3 p = Vector3.TransformCoordinate(orig + dir, inv);
			orig = Vector3.TransformCoordinate(orig, inv);
			dir = Vector3.Normalize(p - orig);
		}

		/// <summary>The pixel (x, y) of point p of an object placed by wm, and its depth (z, 0..1).</summary>
		public Vector3 ProjectPoint(Vector3 p, Matrix wm)
		{
			Vector3 c = Vector3.TransformCoordinate(p, wm * ViewProj);
			return new Vector3((c.X + 1) * width / 2, (1 - c.Y) * height / 2, c.Z);
		}
		#endregion

		#region drawing and navigation
		private ArrayList Objects
		{
			get { IDXControl c = RenderTarget as IDXControl; return c == null ? new ArrayList() : c.DXObjects; }
		}

		public void FullRender()
		{
			if (Renderer == null)
				return;
			Camera.Cover(Objects);
			BuildMatrices(Renderer);
			foreach (IDXObject o in Objects)
			{
				SetupWorldMatrix(Matrix.Identity);
				o.Render(this);
			}
		}

		public void ProcessMouseMove(MouseEventArgs e, ITargetProvider target)
		{
			ProcessMouseMove(e, new KeyboardState(), target);
		}

		/// <summary>
		/// A drag: the left button turns the camera (about Center when examining, about the eye
		/// otherwise), the right one zooms, the middle one moves it; with a target set, the objects
		/// take the drag first.
		/// </summary>
		public void ProcessMouseMove(MouseEventArgs e, IKeysProvider keys, ITargetProvider target)
		{
			Size d = new Size(e.X - m_mouse.X, e.Y - m_mouse.Y);
			m_mouse = e.Location;
			if (e.Button == MouseButtons.None || d.IsEmpty)
				return;
			IDXControl ctl = RenderTarget as IDXControl;
			EMode mode = ctl == null ? EMode.ModeExamine : ctl.Mode;
			EAction action = e.Button == MouseButtons.Right ? EAction.ActionZoom
				: e.Button == MouseButtons.Middle ? EAction.ActionXMove : EAction.ActionXRotate;
			if (target != null && target.ThisTarget != ETarget.TargetNone)
				foreach (IDXObject o in Objects)
					if (o.OnAction(this, action, target.ThisTarget, keys, mode, e.Location, d))
					{
						SceneChanged = true;
						return;
					}
			Camera c = Camera;
			switch (action)
			{
				case EAction.ActionZoom:
					c.ZoomO((float)Math.Pow(1.01, -d.Height));
					break;
				case EAction.ActionXMove:
					Vector3 v;
					float k = (ProjectionType == ProjectionType.Perspective ? c.Distance * c.Angle / height : c.OrtParam / width);
					Camera.GetShift(out v, c, -d.Width * k, -d.Height * k, 0);
					c.Shift(v);
					break;
				default:
					Vector3 axis;
					float angle;
					float f = c.Angle / height;
					Camera.GetRotate(out axis, out angle, c, 0, 0, (UseYAxis ? d.Width : 0) * f, (UseXAxis ? d.Height : 0) * f, Camera.RotateMode.XYZ_rotate, mode);
					c.Rotate(mode == EMode.ModeExamine ? c.Center : c.CameraPosition, axis, angle);
					break;
			}
			SceneChanged = true;
		}
		#endregion

		#region meshes
		/// <summary>
		/// A mesh of nVert vertices (position, normal, colour: MYVERTEX) and nIdx / 3 triangles;
		/// a multiresolution (progressive) one when multiRes is set.
		/// </summary>
		public static BaseMesh Create3DMesh(Device d, int nVert, MemMYVERTEX verts, int nIdx, MemUS faces, bool multiRes)
		{
			Mesh m = new Mesh(nIdx / 3, nVert, MeshFlags.Managed, MYVERTEX.Format, d);
			MYVERTEX[] v = (MYVERTEX[])m.LockVertexBuffer(typeof(MYVERTEX), LockFlags.None, nVert);
			for (int i = 0; i < nVert; i++)
				v[i] = verts[i];
			m.UnlockVertexBuffer();
			ushort[] ix = (ushort[])m.LockIndexBuffer(typeof(ushort), LockFlags.None, nIdx);
			for (int i = 0; i < nIdx; i++)
				ix[i] = faces[i];
			m.UnlockIndexBuffer();
			return multiRes ? Mesh2Progressive(m) : m;
		}

		public static BaseMesh Mesh2Progressive(BaseMesh m)
		{
			return new ProgressiveMesh(m);
		}

		/// <summary>A plain mesh of all the faces of m.</summary>
		public static Mesh Progressive2Mesh(Device d, BaseMesh m)
		{
			int nv = m.NumberVertices, nf = m.NumberFaces;
			ProgressiveMesh pm = m as ProgressiveMesh;
			if (pm != null)
			{
				nf = pm.NumberFaces;
				pm.NumberFaces = int.MaxValue;
				int all = pm.NumberFaces;
				pm.NumberFaces = nf;
				nf = all;
			}
			Mesh r = new Mesh(nf, nv, MeshFlags.Managed, m.VertexFormat, d);
			Array v = m.LockVertexBuffer(typeof(MYVERTEX), LockFlags.ReadOnly, nv);
			m.UnlockVertexBuffer();
			v.CopyTo(r.LockVertexBuffer(typeof(MYVERTEX), LockFlags.None, nv), 0);
			r.UnlockVertexBuffer();
			Array ix = m.LockIndexBuffer(typeof(ushort), LockFlags.ReadOnly, nf * 3);
			m.UnlockIndexBuffer();
			ix.CopyTo(r.LockIndexBuffer(typeof(ushort), LockFlags.None, nf * 3), 0);
			r.UnlockIndexBuffer();
			return r;
		}
		#endregion

		#region settings
		public void SyncUp(IVParams pars)
		{
			ProjectionType = (ProjectionType)pars.GetInt("ProjectionType", (int)ProjectionType);
			RenderFillMode = (FillMode)pars.GetInt("RenderFillMode", (int)RenderFillMode);
			znear = (float)pars.GetDouble("znear", znear);
			zfar = (float)pars.GetDouble("zfar", zfar);
			SceneChanged = true;
		}

		public void SyncDown(IVParams pars)
		{
			pars.Set("ProjectionType", (int)ProjectionType);
			pars.Set("RenderFillMode", (int)RenderFillMode);
			pars.Set("znear", (double)znear);
			pars.Set("zfar", (double)zfar);
		}
		#endregion
	}
}

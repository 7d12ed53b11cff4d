/*
 * Models a box from a minimum corner plus width (X), depth (Y) and height (Z), and draws it as a
 * Direct3D mesh with seven grips: one at the minimum corner and one at each face centre. Init, the
 * setters and MkShift only change the numbers and drop the mesh, and the next Render of a visible
 * box rebuilds the mesh and all grips from the current values. A pan on a grip in OnAction turns
 * the screen drag into a world shift, IsPicked finds the face grip under the pointer, and MkShift
 * resizes the box along that face's axis. PositionMatrix is shared by drawing, picking and the
 * colouring of the corner grip.
 */
using System;
using System.Drawing;
using norlania.lib.math.geom;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using melvania.dx.DxControl;

namespace melvania.dx.DxMeshProvider
{
	public class MeshBndBox : DXObject
	{
		/// <summary>
		/// The minimum corner; each Max is this corner plus the matching extent, so moving it
		/// without changing an extent moves the whole box.
		/// </summary>
		VD3 m_ptmin;
		float m_width, m_depth, m_height;

		Color m_color;
		Material m_mtrl = new Material();
		bool m_visible;

		public Matrix WM
		{
			get {	return PositionMatrix;	}
		}
		public override Color DXColor 
		{ 
			get { return MaterialColor; }
			set { MaterialColor = value; }
		}
		public override Color MaterialColor
		{
			get 
			{ 
				return m_color;	
			}
			set 
			{ 
				// Ambient and diffuse both take the colour because NeedLightning is true, so the
				// box is lit and shows this colour under light.
				m_mtrl.Ambient = m_mtrl.Diffuse 
					= m_color = value;	
			}
		}
		/// <summary>
		/// This is an extra transform applied after the box's own placement, and ApplyMatrixPos
		/// multiplies further matrices into it.
		/// </summary>
		Matrix PositionMatrix;

		Mesh m_mebox = null;
		Grip m_gmin, m_gtop, m_gbottom, m_gleft, m_gright, m_gfront, m_gback;

		public Grip Grip0 { get {return m_gmin; } }

		public double MinX{ get { return m_ptmin.X; } }
		public double MidX{ get { return m_ptmin.X + m_width/2f; } }
		public double MaxX{ get { return m_ptmin.X + m_width; } }

		public double MinY{ get { return m_ptmin.Y; } }
		public double MidY{ get { return m_ptmin.Y + m_depth/2f; } }
		public double MaxY{ get { return m_ptmin.Y + m_depth; } }

		public double MinZ{ get { return m_ptmin.Z; } }
		public double MidZ{ get { return m_ptmin.Z + m_height/2f; } }
		public double MaxZ{ get { return m_ptmin.Z + m_height; } }

		public VD3 MinPoint { get{ return m_ptmin; } }

		public VD3 MaxPoint { get{ return new VD3(MaxX, MaxY, MaxZ); } }
		public VD3 LeftPoint { get{ return new VD3(MinX, MidY, MidZ); } }
		public VD3 RightPoint { get{ return new VD3(MaxX, MidY, MidZ); } }

		public VD3 BackPoint { get{ return new VD3(MidX, MinY, MidZ); } }
		public VD3 FrontPoint { get{ return new VD3(MidX, MaxY, MidZ); } }

		public VD3 BottomPoint { get{ return new VD3(MidX, MidY, MinZ); } }
		public VD3 TopPoint { get{ return new VD3(MidX, MidY, MaxZ); } }

		void ResetMeshBox()
		{
			if (m_mebox != null)
			{
				m_mebox.Dispose();
				m_mebox = null;
			}
		}
		GripType m_ngrp = GripType.none;
		public GripType GripType { get { return m_ngrp; } set { m_ngrp = value; } }


		/// <summary>
		/// The order here matches the grips array in IsPicked, so index i gives the type of the
		/// i-th face grip.
		/// </summary>
		GripType[] gta = new GripType[]
			{
				GripType.top, GripType.bottom, 
				GripType.left, GripType.right,
				GripType.front, GripType.back
			};

		public MeshBndBox()
		{}
		public void Init(VD3 ptmin, VD3 ptmax, Color c)
		{
			// Init resets any earlier transform to identity, and each extent is ptmax minus ptmin
			// on that axis.
			PositionMatrix = DXUtils.CTrans2Matrix(Matr.Identity);
			m_ptmin = ptmin;
			m_width = (float)(ptmax.X-ptmin.X);
			m_depth = (float)(ptmax.Y-ptmin.Y);
			m_height= (float)(ptmax.Z-ptmin.Z);
			DXColor = c;
			ResetMeshBox();
		}
		bool DoCreateBndBox(Device d3dDevice)
		{
			// Mesh.Box is centred on the origin, which is why Render first translates it to the
			// box centre.
			m_mebox = Mesh.Box(d3dDevice, m_width, m_depth, m_height);
			if (m_mebox == null)	return false;

			// The grip radius grows with the box, for example extents 10, 20 and 30 give a radius
			// of 1.
			float rrrr = (m_width + m_depth + m_height)/60;
			foreach (DxControl.Grip old in new DxControl.Grip[] { m_gmin, m_gtop, m_gbottom, m_gleft, m_gright, m_gfront, m_gback })
				if (old != null) old.OnDelete();

			m_gmin = new Grip(rrrr, new VD3(MinX, MinY, MinZ), Color.Empty, "");
			// m_gmin must be assigned first because IsInZero reads its point, and the grip is red
			// when the transformed corner is exactly the origin and blue otherwise.
			m_gmin.DXColor = (IsInZero() ? Color.FromArgb(128, 255, 0, 0)
				: Color.FromArgb(128, 0, 0, 255));
			Color cgrip = Color.FromArgb(128, 0, 255, 0);
			m_gtop = new Grip(rrrr, TopPoint, cgrip, "");
			m_gbottom = new Grip(rrrr, BottomPoint, cgrip, "");
			m_gleft = new Grip(rrrr, LeftPoint, cgrip, "");
			m_gright= new Grip(rrrr, RightPoint, cgrip, "");
			m_gfront= new Grip(rrrr, FrontPoint, cgrip, "");
			m_gback = new Grip(rrrr, BackPoint, cgrip, "");

			return true;
		}
		public void SetWidth(float width)
		{
			m_width = width;
			ResetMeshBox();
		}
		public float GetWidth() {	return m_width;	}
		public void SetDepth(float depth)
		{
			m_depth = depth;
			ResetMeshBox();
		}
		public float GetDepth() { return m_depth;	}
		public void SetHeight(float height)
		{
			m_height = height;
			ResetMeshBox();
		}
		public float GetHeight() { return m_height; }
		public void SetX(float v)
		{
			m_ptmin.X = v;
			ResetMeshBox();
		}
		public float GetX() { return (float)m_ptmin.X; }
		public void SetY(float v)
		{
			m_ptmin.Y = v;
			ResetMeshBox();
		}
		public float GetY() { return (float)m_ptmin.Y;	}
		public void SetZ(float v)
		{
			m_ptmin.Z = v;
			ResetMeshBox();
		}
		public float GetZ() { return (float)m_ptmin.Z; }

		public override void Render(DxControl.S3DirectX d3dDevice)
		{
			// An invisible box returns before the mesh and grips are created.
			if (!m_visible) return;

			d3dDevice.Renderer.Material = m_mtrl;
			// The mesh is only rebuilt after ResetMeshBox has cleared it, and if creation fails
			// nothing is drawn but the world matrix is still reset below.
			if (m_mebox != null || DoCreateBndBox(d3dDevice.Renderer))
			{
				Matrix mA = PositionMatrix;
				// The box is moved to its centre first and then through PositionMatrix.
				mA = Matrix.Translation((float)MidX, (float)MidY, (float)MidZ) * mA;
				d3dDevice.SetupWorldMatrix(mA);
				m_mebox.DrawSubset(0);

				// Grips already sit at absolute box points, so they only need PositionMatrix.
				d3dDevice.SetupWorldMatrix(PositionMatrix);
				m_gmin.Render(d3dDevice);
				m_gtop.Render(d3dDevice);
				m_gbottom.Render(d3dDevice);
				m_gleft.Render(d3dDevice);
				m_gright.Render(d3dDevice);
				m_gfront.Render(d3dDevice);
				m_gback.Render(d3dDevice);
			}

			// Resetting to identity keeps this object's transform from leaking into later draws.
			d3dDevice.SetupWorldMatrix(Matrix.Identity);
		}
		public override bool OnAction(DxControl.S3DirectX scene, 
			DxControl.EAction action, DxControl.ETarget target,
			DxControl.IKeysProvider keys, DxControl.EMode mode, 
			Point pt, Size delta)
		{
			if (Visible && target == DxControl.ETarget.TargetGrip
					&& action == DxControl.EAction.ActionPan)
			{
				DxControl.Camera cam = scene.Camera;
				float xx, zz;
				Vector3 v3shift = new Vector3();

				// This gives world units per pixel, for example an OrtParam of 100 over a width of
				// 500 gives 0.2, so a 10 pixel drag moves 2 units.
				if (scene.ProjectionType != DxControl.ProjectionType.Perspective)
				{
					xx = cam.OrtParam/scene.width;
					zz = 1;
				}
				else
				{
					xx = cam.Angle/scene.height;
					zz = cam.Distance;
				}

				if (!delta.IsEmpty)
				{
					DxControl.Camera.GetShift(out v3shift, cam,
						delta.Width *xx*zz, -delta.Height*xx*zz, 0);
	
					// The grip is picked again at each pan step, and if no face grip is hit the
					// result is none and MkShift changes nothing.
					m_ngrp = IsPicked(scene, pt.X, pt.Y);
					MkShift(ref v3shift, m_ngrp);
				}
				return true;
			}
			return false;
		}
		public bool Visible { get {return m_visible; } set { m_visible = value; } }

		/// <summary>
		/// Only the six face grips are tested, each as a sphere of Factor times Radius around its
		/// transformed centre, and the one with the smallest depth wins.
		/// </summary>
		public DxControl.GripType IsPicked(DxControl.S3DirectX s3, 
			int x, int y)
		{
			Vector3 vorigin, vray, V;

			DxControl.GripType ret = DxControl.GripType.none;

			Single dist = Single.MaxValue, d;
			s3.DirAndOrig(out vorigin, out vray, x, y);

			Matrix mA = PositionMatrix;

			DxControl.Grip[] grips = new DxControl.Grip[]
				{
					m_gtop, m_gbottom, 
					m_gleft, m_gright,
					m_gfront, m_gback
				};

			DxControl.Grip grip;
			for (int i =0; i < gta.Length; i++)
			{
				grip = grips[i];
				V = Vector3.TransformCoordinate(grip.PVec, mA);
				if (Geometry.SphereBoundProbe(V, grip.Factor*grip.Radius,
						vray, vorigin))
				{
					// vorigin holds the ray direction (DirAndOrig gives it first), so this is the
					// grip's depth along the ray.
					d = Vector3.Dot(V, vorigin);
					if (d < dist)
					{
						dist = d;
						ret = gta[i];
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// Each face keeps only the shift along its own axis: Z for top and bottom, X for left and
		/// right, Y for front and back. Bottom, left and back are minimum faces and set bH.
		/// </summary>
		public void MkShift(ref Vector3 Shift, DxControl.GripType ngrp)
		{
			bool bH = false;

			switch(ngrp)
			{
				case DxControl.GripType.top:
					Shift.X = 0;
					Shift.Y = 0;
					break;

				case DxControl.GripType.bottom:
					Shift.X = 0;
					Shift.Y = 0;
					bH = true;
					break;

				case DxControl.GripType.left:
					Shift.Z = 0;
					Shift.Y = 0;
					bH = true;
					break;

				case DxControl.GripType.right:
					Shift.Z = 0;
					Shift.Y = 0;
					break;
				case DxControl.GripType.front:
					Shift.Z = 0;
					Shift.X = 0;
					break;
				case DxControl.GripType.back:
					Shift.Z = 0;
					Shift.X = 0;
					bH = true;
					break;
				default:
					return;
			}

			if (bH)
			{
				// A minimum face may not reach or pass the opposite face, for example MinX 0 with
				// width 10 accepts a left shift of 3, giving MinX 3 and width 7, but rejects a
				// shift of 12.
				if (m_ptmin.X+Shift.X >= (MaxX) 
					|| m_ptmin.Y+Shift.Y >= (MaxY)
					|| m_ptmin.Z+Shift.Z >= (MaxZ) ) return;

				// The corner moves and the extent shrinks by the same amount, so the opposite face
				// stays in place.
				m_ptmin.X += Shift.X;
				m_width   -= Shift.X;
				m_ptmin.Y += Shift.Y;
				m_depth   -= Shift.Y;
				m_ptmin.Z += Shift.Z;
				m_height  -= Shift.Z;
			}
			else
			{
				// A maximum face only changes extents, for example width 10 with a shift of -4
				// gives 6, and width must stay positive while depth and height may reach zero.
				float w = m_width + Shift.X;
				float d = m_depth + Shift.Y;
				float h = m_height + Shift.Z;

				if (w <= 0 || h < 0 || d < 0)	return;

				m_width = w;
				m_height = h;
				m_depth = d;
			}
			// The next Render rebuilds the mesh and moves all grips to the new face centres.
			ResetMeshBox();
		}
		public void ApplyMatrixPos(ref Matrix mat)
		{
			// m_gmin is created only in DoCreateBndBox, so before the first Render of a visible
			// box only the matrix changes.
			PositionMatrix *= mat;
			if (m_gmin != null)
				m_gmin.DXColor = (IsInZero() ? Color.FromArgb(128, 255, 0, 0)
					: Color.FromArgb(128, 0, 0, 255));
		}
		bool IsInZero()
		{
			// The comparison is exact equality with VD3.Zero and needs m_gmin to exist.
			return DXUtils.ApplyMatrix(m_gmin.Point, ref PositionMatrix) == VD3.Zero;
		}
		public override void OnDelete()
		{
			// The mesh is disposed and each existing grip, including the corner grip, is deleted.
			ResetMeshBox();
			DxControl.Grip[] grips = new DxControl.Grip[]
				{
					m_gmin,
					m_gtop, m_gbottom,
					m_gleft, m_gright,
					m_gfront, m_gback
				};
			foreach (DxControl.Grip grip in grips)
				if (grip != null) grip.OnDelete();
		}

		public override bool NeedLightning
		{
			get { return true; }
		}
	}
}

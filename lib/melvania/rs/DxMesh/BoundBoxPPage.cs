/*
 * Keeps one bounding box around the meshes of a mesh view and lets the user create or hide it,
 * grow or shrink it to the meshes, aim the camera at one of its faces, or shift the whole scene so
 * the box's first grip lands on a fixed point. The constructor docks a BoundBoxControl and routes
 * its handlers to private methods. Each handler returns at once until the MeshView setter has
 * supplied a view. Box extents come from the provider's GlobalMinMax, and handler changes end with
 * SetSceneChanged so the view redraws. GripAlign turns up to three point pairs into the rotation
 * and translation used for the shift.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using melvania.dx.DxMeshProvider;
using melvania.dx.DxControl;
using melvania.lib;
using melvania.lib.Gen;
using melvania.lib.GUIInterfaces;
using norlania.lib.math.geom;
using Microsoft.DirectX;

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Summary description for BoundBoxPPage.
	/// </summary>
	public class BoundBoxPPage : System.Windows.Forms.UserControl, melvania.dx.DxMeshProvider.IMeshViewPropertyPage
	{
		private System.ComponentModel.Container components = null;
		private BoundBoxControl m_BoundBoxControl;

		/// <summary>
		/// The same MeshBndBox instance serves for the page's whole life; the handlers only
		/// re-initialize it or toggle Visible, so a caller holding it sees later changes.
		/// </summary>
		public MeshBndBox BoundBox
		{
			get
			{
				return(m_bb);
			}
		}
		private MeshBndBox m_bb = new MeshBndBox();

		public BoundBoxPPage()
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();

			m_BoundBoxControl = new BoundBoxControl();
			m_BoundBoxControl.Dock = DockStyle.Fill;
			this.Controls.AddRange(new Control[]{m_BoundBoxControl});

			m_BoundBoxControl.ShrinkHandler = new melvania.lib.Interfaces.GeneralHandler(m_shrinkBTN_Click);
			m_BoundBoxControl.ExpandHandler = new melvania.lib.Interfaces.GeneralHandler(m_expBTN_Click);
			m_BoundBoxControl.CrDelHandler= new melvania.lib.Interfaces.GeneralHandler(m_crdelBTN_Click);
			m_BoundBoxControl.SetViewHandler = new SetViewHandler(SetViewHandler);
			m_BoundBoxControl.Set0Handler = new melvania.lib.Interfaces.GeneralHandler(Set0Handler);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		void m_shrinkBTN_Click()
		{
			if(m_MeshView==null) return;
			if(m_bb.Visible)
				ShrinkVBox();
		}

		/// <summary>
		/// Grows a visible box to take in the meshes; with no visible box it fits a new one
		/// instead, red at alpha 128 (half transparent).
		/// </summary>
		void m_expBTN_Click()
		{
			if(m_MeshView==null) return;
			if(m_bb.Visible)
				ExpandVBox();
			else CreateNewVBox(Color.FromArgb(128, 255, 0, 0));
		}
		/// <summary>
		/// Acts as a toggle: a visible box is only hidden, while a hidden one is re-fitted to the
		/// meshes rather than shown again with its old corners.
		/// </summary>
		void m_crdelBTN_Click()
		{
			if(m_MeshView==null) return;
			if(m_bb.Visible)
			{
				m_bb.Visible = false;
				m_MeshView.SetSceneChanged();
			}
			else CreateNewVBox(Color.FromArgb(128, 255, 0, 0));
		}

		void SetUpVector(float x, float y, float z)
		{
			this.m_MeshView.Scene.Camera.UpVector = new Vector3(x,y,z);
		}

		/// <summary>
		/// Looks at one face point (FrontPoint, TopPoint and so on), taken into world space through
		/// WM, and places the camera along a world axis at a distance equal to the sum of the other
		/// two extents. For example, with width 2, depth 3 and height 4, front looks from 2+4=6
		/// units along +Y with Z up, and top from 2+3=5 units along +Z with Y up.
		/// </summary>
		void SetViewHandler(melvania.dx.DxControl.GripType tp)
		{
			if(m_MeshView==null) return;
			MeshBndBox b = this.m_bb;
			if(!b.Visible) return;
			float dx = b.GetWidth(), dy = b.GetDepth(), dz = b.GetHeight();
			VD3 vptr = VD3.Zero, vcam = VD3.Zero;
			Matrix wm = b.WM;
			switch(tp)
			{
				case melvania.dx.DxControl.GripType.front:
					vcam = vptr = 	DXUtils.ApplyMatrix(b.FrontPoint, ref wm);
					vcam.Y = vptr.Y+(dx+dz);
					this.SetUpVector(0,0,1);
					break;
				case melvania.dx.DxControl.GripType.back:
					vcam = vptr = 	DXUtils.ApplyMatrix(b.BackPoint, ref wm);
					vcam.Y = vptr.Y-(dx+dz);
					this.SetUpVector(0,0,1);
					break;
				case melvania.dx.DxControl.GripType.right:
					vcam = vptr = 	DXUtils.ApplyMatrix(b.RightPoint, ref wm);
					vcam.X = vptr.X-(dy+dz);
					this.SetUpVector(0,1,0);
					break;
				case melvania.dx.DxControl.GripType.left:
					vcam = vptr = 	DXUtils.ApplyMatrix(b.LeftPoint, ref wm);
					vcam.X = vptr.X+(dy+dz);
					this.SetUpVector(0,1,0);
					break;
				case melvania.dx.DxControl.GripType.top:
					vcam = vptr = 	DXUtils.ApplyMatrix(b.TopPoint, ref wm);
					vcam.Z = vptr.Z+(dx+dy);
					this.SetUpVector(0,1,0);
					break;
				case melvania.dx.DxControl.GripType.bottom:
					vcam = vptr = 	DXUtils.ApplyMatrix(b.BottomPoint, ref wm);
					vcam.Z = vptr.Z-(dx+dy);
					this.SetUpVector(0,1,0);
					break;
			}
			// Both camera values are written after the switch, so a grip type matching no case
			// sets both to VD3.Zero.
			PointToLookAt = vptr;
			CameraPosition = vcam;
			m_MeshView.SetSceneChanged();
		}

		/// <summary>
		/// Carries the box's Grip0, in world space via WM, onto the origin mapped through W0. With
		/// a single point pair FindTransform returns just that offset: a grip at (2,3,4) and a
		/// fixed point at the origin give a shift of (-2,-3,-4). Every mesh, the box and the camera
		/// all get the same matrix, so the picture on screen stays put while the coordinates
		/// change.
		/// </summary>
		void Set0Handler()
		{
			if(m_MeshView==null) return;
			MeshBndBox b = this.m_bb;
			if(!b.Visible) return;
			Grip g = b.Grip0;
			Vector3[] pfix = new Vector3[1];
			Vector3[] pmov = new Vector3[1];
			Matrix W0 = DXUtils.CTrans2Matrix(Matr.Identity);
			Matrix wm = b.WM;
			Vector3 v = new Vector3(0,0,0);
			pfix[0] = Vector3.TransformCoordinate(v, W0);
			v = new Vector3((float)g.Point.X, (float)g.Point.Y, (float)g.Point.Z);
			pmov[0] = Vector3.TransformCoordinate(v, wm);
			Matrix m = GripAlign.FindTransform(pfix, pmov, false);
			foreach(string mk in m_MeshView.MeshProvider.MeshKeys)
			{
				m_MeshView.MeshProvider.GetMMI(mk).ApplyMatrix(ref m, false);
			}
			b.ApplyMatrixPos(ref m);
			PointToLookAt = DXUtils.ApplyMatrix(PointToLookAt, ref m);
			CameraPosition = DXUtils.ApplyMatrix(CameraPosition, ref m);
			m_MeshView.SetSceneChanged();
		}

		/// <summary>
		/// Converts between VD3 and the camera's vector type through DXUtils; these accessors
		/// dereference m_MeshView, so callers check it first, as SetViewHandler and Set0Handler do.
		/// </summary>
		VD3 PointToLookAt
		{
			get
			{
				melvania.dx.DxControl.IDXCamera c = this.m_MeshView.Scene.Camera;
				return DXUtils.D3DVECTOR2RPoint(c.PointToLookAt);
			}
			set
			{
				melvania.dx.DxControl.IDXCamera c = m_MeshView.Scene.Camera;
				c.PointToLookAt = DXUtils.RPoint2D3DVECTOR(value);
			}
		}
		VD3 CameraPosition
		{
			get
			{
				melvania.dx.DxControl.IDXCamera c = m_MeshView.Scene.Camera;
				return DXUtils.D3DVECTOR2RPoint(c.CameraPosition);
			}
			set
			{
				melvania.dx.DxControl.IDXCamera c = m_MeshView.Scene.Camera;
				c.CameraPosition = DXUtils.RPoint2D3DVECTOR(value);
			}
		}

		/// <summary>
		/// Fits the box to the extents GlobalMinMax reports (flag false) and shows it; when the
		/// call returns false the box is left as it was. MeshView must be set before calling.
		/// </summary>
		public bool CreateNewVBox(Color c)
		{
			VD3 extMin = VD3.Zero, extMax = VD3.Zero;
			if(m_MeshView.MeshProvider.GlobalMinMax(ref extMin, ref extMax, false))
			{
				m_bb.Init(extMin, extMax, c);
				m_bb.Visible = true;
				m_MeshView.SetSceneChanged();
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Corners and colour are read before Init so the rebuilt box keeps its colour; the corners
		/// are then merged with the mesh extents through SetMin and SetMax. Returns false, changing
		/// nothing, if the box is hidden or the provider reports no extents.
		/// </summary>
		public bool ExpandVBox()
		{
			if(m_bb.Visible)
			{
				VD3 minp = m_bb.MinPoint;
				VD3 maxp = m_bb.MaxPoint;
				Color c = m_bb.DXColor;
				VD3 extMin = VD3.Zero, extMax = VD3.Zero;
				if(m_MeshView.MeshProvider.GlobalMinMax(ref extMin, ref extMax, false))
				{
					minp.SetMin(ref extMin);
					maxp.SetMax(ref extMax);
					m_bb.Init(minp, maxp, c);
					m_MeshView.SetSceneChanged();
					return true;
				}
			}
			return false;
		}

		public bool ShrinkVBox()
		{
			if(m_bb.Visible)
			{
				VD3 minp = m_bb.MinPoint;
				VD3 maxp = m_bb.MaxPoint;
				Color c = m_bb.DXColor;
				// The seeds cross over: innerMax holds MinPoint and goes into the argument slot
				// that takes extMin in ExpandVBox, innerMin holds MaxPoint and takes the extMax
				// slot, and the flag is true where ExpandVBox passes false.
				VD3 innerMin = m_bb.MaxPoint;
				VD3 innerMax = m_bb.MinPoint;
				if(m_MeshView.MeshProvider.GlobalMinMax(ref innerMax, ref innerMin, true))
				{
					// The pairing is the reverse of ExpandVBox: the min corner is combined with
					// the first result through SetMax and the max corner with the second through
					// SetMin.
					minp.SetMax(ref innerMax);
					maxp.SetMin(ref innerMin);
					m_bb.Init(minp, maxp, c);
					m_MeshView.SetSceneChanged();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A corner equal to VD3.Zero counts as not given, and the box is then fitted to the
		/// meshes; with both corners given the box is shown without a SetSceneChanged call.
		/// </summary>
		public bool CreateBoundBoxMesh(VD3 ptmin, VD3 ptmax, Color c)
		{
			if(ptmin==VD3.Zero || ptmax==VD3.Zero)
			{
				return(CreateNewVBox(c));
			}
			else
			{
				m_bb.Init(ptmin, ptmax, c);
				m_bb.Visible = true;
			}
			return(true);
		}

		private void InitializeComponent()
		{
			// 
			// BoundBoxPPage
			// 
			this.Name = "BoundBoxPPage";
			this.Size = new System.Drawing.Size(204, 364);
		}
		#region Implementation of IMeshViewPropertyPage

		IMeshViewControl m_MeshView;
		public IMeshViewControl MeshView
		{
			set
			{
				m_MeshView = value;
			}
		}
		private Control m_Ctrl;

		public System.Windows.Forms.Control HostedControl
		{
			set
			{
				m_Ctrl = value;
			}
		}

		/// <summary>
		/// Only a save sync touches the view: the box is taken out of DXObjects and added back,
		/// whether or not it is visible. A load sync does nothing.
		/// </summary>
		public void SyncPage(bool save_to_mesh)
		{
			if(save_to_mesh)
				if(m_MeshView!=null)
				{
					m_MeshView.DXObjects.Remove(m_bb);
					m_MeshView.DXObjects.Add(m_bb);
				}
		}

		/// <summary>
		/// Refreshes the size readout on every idle pass once a view is set, using the box's
		/// current extents even while it is hidden.
		/// </summary>
		public void OnIdle()
		{
			if(m_MeshView!=null)
			{
				MeshBndBox bb = m_bb;
				if(bb!=null)
					m_BoundBoxControl.SetSizeText(bb.GetWidth(), bb.GetDepth(), bb.GetHeight());
			}
		}

		/// <summary>
		/// Always returns true; MasksPPage returns false only when it has handed an event to a
		/// tool.
		/// </summary>
		public bool OnMouseEvt(System.Windows.Forms.MouseEventArgs e)
		{
			return true;
		}

		public void OnMouseWheelEvt(System.Windows.Forms.MouseEventArgs e)
		{
		}
		#endregion
	}

	class GripAlign
	{
		/// <summary>
		/// Builds a vector perpendicular to arg by zeroing the component of smallest magnitude and
		/// swapping the other two with one sign flipped. For (1,2,3), x is smallest, giving
		/// (0,3,-2), whose dot product with arg is 0+6-6=0. Ties fall through the strict
		/// comparisons to the later branches.
		/// </summary>
		static Vector3 GetOrt(ref Vector3 arg, bool qnorm)
		{
			Vector3 ret = new Vector3();
			double x = Math.Abs(arg.X), y = Math.Abs(arg.Y), z = Math.Abs(arg.Z);
			if(x<y && x<z)
			{
				ret.X = 0;
				ret.Y = arg.Z;
				ret.Z = -arg.Y;
			}
			else
				if(y<z)
			{
				ret.Y = 0;
				ret.X = arg.Z;
				ret.Z = -arg.X;
			}
			else
			{
				ret.Z = 0;
				ret.X = arg.Y;
				ret.Y = -arg.X;
			}
			if(qnorm) 
			{
				Vector3 t = Vector3.Normalize(ret);
				ret = t;
			}
			return ret;
		}

		/// <summary>
		/// Returns a DirectX row-vector matrix that maps MovPts[0] onto FixPts[0] and, when more
		/// pairs are usable, also turns the moving directions onto the fixed ones. Only the first
		/// three pairs of the shorter array count; an empty array gives Identity.
		/// </summary>
		public static Matrix FindTransform(Vector3[] FixPts, Vector3[] MovPts, bool UseBestFit)
		{
			int NumOfPts = Math.Min(FixPts.Length, MovPts.Length);
			if(NumOfPts<1) return Matrix.Identity;
			Matrix translation;
			Vector3 origin = DXUtils.Minus(FixPts[0], MovPts[0]);
			Vector3 mpm1m0 = new Vector3(), mfm1m0 = new Vector3(), mpm1m0_o = new Vector3(), mfm1m0_o = new Vector3();
			translation = Matrix.Translation(origin.X, origin.Y, origin.Z);
			// A second pair gives unit directions from point 0 to point 1; if either pair's points
			// coincide, the result falls back to the plain translation.
			if(NumOfPts>1)
			{
				mpm1m0 = DXUtils.Minus(MovPts[1], MovPts[0]);
				mfm1m0 = DXUtils.Minus(FixPts[1], FixPts[0]);
				float d1 = mpm1m0.Length();
				float d2 = mfm1m0.Length();
				if(d1==0 || d2==0) NumOfPts=1;
				DXUtils.MulE(ref mpm1m0, 1/d1);
				DXUtils.MulE(ref mfm1m0, 1/d2);
			}
			Vector3 mpm2m0, mfm2m0;
			// A third pair gives the unit normals of the planes through the three points;
			// collinear points fall back to the two-pair case.
			if(NumOfPts>2)
			{
				mpm2m0 = DXUtils.Minus(MovPts[2], MovPts[0]);
				mfm2m0 = DXUtils.Minus(FixPts[2], FixPts[0]);
				mpm1m0_o = Vector3.Cross(mpm1m0, mpm2m0);
				mfm1m0_o = Vector3.Cross(mfm1m0, mfm2m0);
				float d1 = mpm1m0_o.Length();
				float d2 = mfm1m0_o.Length();
				if(d1==0 || d2==0) NumOfPts=2;
				DXUtils.MulE(ref mpm1m0_o, 1/d1);
				DXUtils.MulE(ref mfm1m0_o, 1/d2);
			}
			if(NumOfPts==1)
			{
				return translation;
			}
			// With two pairs both frames share one second axis, normal to both directions, so the
			// rotation turns the moving direction onto the fixed one about that axis. Parallel
			// directions make the cross product zero, and GetOrt then supplies a perpendicular
			// axis.
			if(NumOfPts==2)
			{
				mpm1m0_o = Vector3.Cross(mpm1m0, mfm1m0);
				if(mpm1m0_o.Length()==0) 
					mpm1m0_o = GetOrt(ref mpm1m0, true);
				mfm1m0_o = Vector3.Normalize(mpm1m0_o);
				mpm1m0_o = mfm1m0_o;
			}
			// Each frame's third axis completes a right-handed orthonormal triple, because its two
			// factors are unit length and perpendicular.
			Vector3 v1 = Vector3.Cross(mpm1m0, mpm1m0_o),
				v2 = Vector3.Cross(mfm1m0, mfm1m0_o);
			Matrix saf = new Matrix();
			Matrix sbf = new Matrix();
			// saf holds the fixed frame's axes as rows and sbf the moving frame's as columns. For
			// a row vector, multiplying by sbf gives its coordinates in the moving frame and then
			// by saf rebuilds it from the fixed axes, so the product is a pure rotation.
			saf.M11 = mfm1m0.X;
			saf.M21 = mfm1m0_o.X;
			saf.M31 = v2.X;
			saf.M14 = 0;
			saf.M12 = mfm1m0.Y;
			saf.M22 = mfm1m0_o.Y;
			saf.M32 = v2.Y;
			saf.M24 = 0;
			saf.M13 = mfm1m0.Z;
			saf.M23 = mfm1m0_o.Z;
			saf.M33 = v2.Z;
			saf.M34 = 0;
			saf.M41 = saf.M42 = saf.M43 = 0;
			saf.M44 = 1;
			sbf.M11 = mpm1m0.X;
			sbf.M12 = mpm1m0_o.X;
			sbf.M13 = v1.X;
			sbf.M14 = 0;
			sbf.M21 = mpm1m0.Y;
			sbf.M22 = mpm1m0_o.Y;
			sbf.M23 = v1.Y;
			sbf.M24 = 0;
			sbf.M31 = mpm1m0.Z;
			sbf.M32 = mpm1m0_o.Z;
			sbf.M33 = v1.Z;
			sbf.M34 = 0;
			sbf.M41 = sbf.M42 = sbf.M43 = 0;
			sbf.M44 = 1;
			Matrix mscale = new Matrix();
			mscale = Matrix.Multiply(sbf, saf);
			// The order is shift by -MovPts[0], rotate, then shift by FixPts[0], which puts
			// MovPts[0] exactly on FixPts[0].
			translation = Matrix.Translation(-MovPts[0].X, -MovPts[0].Y, -MovPts[0].Z);
			sbf = Matrix.Multiply(translation, mscale);
			translation = Matrix.Translation(FixPts[0].X, FixPts[0].Y, FixPts[0].Z);
			mscale = Matrix.Multiply(sbf, translation);
			return mscale;
		}
	}
}

// BoundBoxPPage.cs - BoundBox info page
//
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using melvania.dx.DxMeshProvider;
using melvania.lib.Interfaces;
using norlania.lib.math.geom;
using melvania.dx.DxControl;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Holds a single MeshBndBox and wires the buttons of the docked BoundBoxControl to box
	/// creation, growing, shrinking, hiding, camera placement and re-origin of all meshes,
	/// notifying the view after each change.
	/// </summary>
	public class BoundBoxPPage : System.Windows.Forms.UserControl, IMeshViewPropertyPage
	{
		private System.ComponentModel.Container components = null;

		//************************
		private BoundBoxControl m_BoundBoxControl;
		/// <summary>
		/// Set through MeshView; the button handlers check it for null, but the public box methods
		/// read it directly, so it must be set before they are called.
		/// </summary>
		IMeshViewControl			m_MeshView;
		Control						m_Ctrl;
		/// <summary>
		/// Created once and never replaced; Init rewrites it in place, and its Visible flag decides
		/// whether the shrink, view and origin handlers act at all.
		/// </summary>
		MeshBndBox					m_bb = new MeshBndBox();
		public MeshBndBox			BoundBox	{	get { return m_bb; } }

		public BoundBoxPPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			//Controls
			m_BoundBoxControl = new BoundBoxControl();
			// Docking to Fill makes the box control take the whole page area.
			m_BoundBoxControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {m_BoundBoxControl});
			//
			m_BoundBoxControl.ShrinkHandler = new GeneralHandler(m_shrinkBTN_Click);
			//
			m_BoundBoxControl.ExpandHandler = new GeneralHandler(m_expBTN_Click);
			m_BoundBoxControl.CrDelHandler =  new GeneralHandler(m_crdelBTN_Click);
			m_BoundBoxControl.SetViewHandler = new SetViewHandler(this.SetViewHandler);
			m_BoundBoxControl.Set0Handler = new GeneralHandler(this.Set0Handler);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void m_shrinkBTN_Click()
		{
			if (this.m_MeshView != null)
			{
				// Shrinking needs an existing visible box; a hidden box is left as it is.
				if (!m_bb.Visible) return;
				this.ShrinkVBox();
			}
		}
		//
		private void m_expBTN_Click()
		{
			if (this.m_MeshView != null)
			{
				// A visible box is grown; with no visible box the button creates one around all
				// meshes in half-transparent red (alpha 128).
				if (m_bb.Visible)
					this.ExpandVBox();
				else
					this.CreateNewVBox(Color.FromArgb(128,255,  0,0));
			}
		}
		//
		private void m_crdelBTN_Click()
		{
			if (this.m_MeshView != null)
			{
				// The button toggles: a visible box is hidden, a hidden one is rebuilt from the
				// current meshes.
				if (m_bb.Visible)
				{
					m_bb.Visible = false;
					this.m_MeshView.SetSceneChanged();
				}
				else
					this.CreateNewVBox(Color.FromArgb(128,255,  0,0));
			}
		}
		private void	SetUpVector(float x,float y,float z){this.m_MeshView.Scene.Camera.UpVector = new Vector3(x,y,z);}
		/// <summary>
		/// Aims the camera at a point of the box taken from bb.WM and pulls the camera back along
		/// one world axis by the sum of two box sizes; for example, GripTop with width 2 and height
		/// 3 sets the camera 5 units above the transformed FrontPoint on Y.
		/// </summary>
		private void	SetViewHandler(GripType tp)
		{
			if (this.m_MeshView != null)
			{
				MeshBndBox	bb= m_bb;
				if (!bb.Visible) return;
				float wd,dp,ht;
				wd = bb.GetWidth();
				dp = bb.GetDepth();
				ht = bb.GetHeight();
				// If tp matches no case, both points stay at zero and the camera is sent to the
				// origin.
				VD3		pnt = VD3.Zero,pCamera = VD3.Zero;
				Matrix	wm = bb.WM;
				switch(tp)
				{
				case GripType.GripTop:
					pCamera = pnt =  melvania.dx.DxControl.DXUtils.ApplyMatrix(bb.FrontPoint,ref wm);
					pCamera.Y = pnt.Y + (wd+ht);
					// The camera is moved along Y here, so Z is used as the up vector; the other
					// views move along X or Z and use Y.
					SetUpVector(0.0f,0.0f,+1.0f);
					break;
				case GripType.GripBottom:
					pCamera = pnt =  melvania.dx.DxControl.DXUtils.ApplyMatrix(bb.BackPoint,ref wm);
					pCamera.Y = pnt.Y - (wd+ht);
					SetUpVector(0.0f,0.0f,+1.0f);
					break;
				case GripType.GripLeft:
					pCamera = pnt =  melvania.dx.DxControl.DXUtils.ApplyMatrix(bb.RightPoint,ref wm);
					pCamera.X = pnt.X - (dp+ht);
					SetUpVector(0.0f,1.0f,0.0f);
					break;
				case GripType.GripRight:
					pCamera = pnt =  melvania.dx.DxControl.DXUtils.ApplyMatrix(bb.LeftPoint,ref wm);
					pCamera.X = pnt.X + (dp+ht);
					SetUpVector(0.0f,1.0f,0.0f);
					break;
				case GripType.GripFront:
					pCamera = pnt =  melvania.dx.DxControl.DXUtils.ApplyMatrix(bb.TopPoint,ref wm);
					pCamera.Z = pnt.Z + (wd+dp);
					SetUpVector(0.0f,1.0f,0.0f);
					break;
				case GripType.GripBack:
					pCamera = pnt =  melvania.dx.DxControl.DXUtils.ApplyMatrix(bb.BottomPoint,ref wm);
					pCamera.Z = pnt.Z - (wd+dp);
					SetUpVector(0.0f,1.0f,0.0f);
					break;
				}
				this.PointToLookAt = pnt;
				//
				this.CameraPosition = pCamera;
				
				this.m_MeshView.SetSceneChanged();
			}
		}
		
		/// <summary>
		/// Builds one transform from a single point pair, the origin and the world position of
		/// Grip0, and applies it to every mesh of the provider, to the box position and to both
		/// camera points, so the view keeps its relation to the moved geometry.
		/// </summary>
		private void	Set0Handler()
		{
			if (this.m_MeshView != null)
			{
				MeshBndBox	bb= m_bb;
				if (!bb.Visible) return;
				Grip g = bb.Grip0;
				Vector3[] vLeft = new Vector3[1];
				Vector3[] vRight = new Vector3[1];
		
				Matrix			mId = melvania.dx.DxControl.DXUtils.CTrans2Matrix(Matr.Identity);
				Matrix			wm = bb.WM;
				Vector3			v3;

				v3 = new Vector3(0.0f,0.0f,0.0f);
				// Transforming by the identity matrix leaves the origin unchanged.
				vLeft[0] = Vector3.TransformCoordinate(v3,mId);

				v3 = new Vector3((float)g.Point.X,(float)g.Point.Y,(float)g.Point.Z);
				vRight[0] = Vector3.TransformCoordinate(v3,wm);
		
				Matrix	mdl = GripAlign.FindTransform(vLeft,vRight,false);

				//
				IMeshProvider	mp = this.m_MeshView.MeshProvider;
				// Every mesh key gets the same matrix, so all meshes move together.
				foreach(string s in mp.MeshKeys)
				{
					MMI	mmi = mp.GetMMI(s);
					mmi.ApplyMatrix(ref mdl,false);
				}
				//
				bb.ApplyMatrixPos(ref mdl);
				// The camera points are read, transformed and written back through the properties
				// below.
				this.PointToLookAt = melvania.dx.DxControl.DXUtils.ApplyMatrix(PointToLookAt,ref mdl);
				this.CameraPosition = melvania.dx.DxControl.DXUtils.ApplyMatrix(CameraPosition,ref mdl);
				
				this.m_MeshView.SetSceneChanged();
			}
		}
		/// <summary>
		/// Converts between the camera's Vector3 and VD3 through DXUtils; needs m_MeshView to be
		/// set.
		/// </summary>
		private VD3	PointToLookAt
		{
			get 
			{
				return melvania.dx.DxControl.DXUtils.D3DVECTOR2RPoint(this.m_MeshView.Scene.Camera.PointToLookAt);
			}
			set
			{
				this.m_MeshView.Scene.Camera.PointToLookAt = melvania.dx.DxControl.DXUtils.RPoint2D3DVECTOR(value);
			}
		}
		private VD3	CameraPosition
		{
			get 
			{ 
				return melvania.dx.DxControl.DXUtils.D3DVECTOR2RPoint(this.m_MeshView.Scene.Camera.CameraPosition);
			}
			set
			{
				this.m_MeshView.Scene.Camera.CameraPosition = melvania.dx.DxControl.DXUtils.RPoint2D3DVECTOR(value);
			}
		}

		//
		public bool CreateNewVBox(Color c)
		{
			VD3 pntMin = VD3.Zero;
			VD3 pntMax = VD3.Zero;
			// The false flag asks for the extents of all meshes; when GlobalMinMax returns false,
			// the box is left untouched and false is returned.
			if (m_MeshView.MeshProvider.GlobalMinMax(ref pntMin, ref pntMax,false))
			{
				m_bb.Init(pntMin,pntMax,c);
				m_bb.Visible = true;
				this.m_MeshView.SetSceneChanged();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Combines the old corners with the current mesh extents through SetMin and SetMax and
		/// reinitializes the box with its old color; a hidden box is not changed.
		/// </summary>
		public bool ExpandVBox()
		{	
			if (m_bb.Visible)
			{
				VD3 oldMinPoint = m_bb.MinPoint;
				VD3 oldMaxPoint = m_bb.MaxPoint;
				Color oldColor = m_bb.DXColor;

				VD3 pntMin = VD3.Zero;
				VD3 pntMax = VD3.Zero;
				if (m_MeshView.MeshProvider.GlobalMinMax(ref pntMin, ref pntMax,false))
				{
					oldMinPoint.SetMin(ref pntMin);
					oldMaxPoint.SetMax(ref pntMax);

					m_bb.Init(oldMinPoint,oldMaxPoint,oldColor);
					this.m_MeshView.SetSceneChanged();
					return true;
				}
			}
			return false;
		}

		public bool ShrinkVBox()
		{	
			if (m_bb.Visible)
			{
				VD3 oldMinPoint = m_bb.MinPoint;
				VD3 oldMaxPoint = m_bb.MaxPoint;
				Color oldColor = m_bb.DXColor;

				VD3 pntMax = m_bb.MaxPoint ;
				VD3 pntMin = m_bb.MinPoint ;
				// The current box corners go in as starting values with the flag set to true, and
				// the box is rebuilt from the corners GlobalMinMax hands back.
				if ( m_MeshView.MeshProvider.GlobalMinMax(ref pntMin, ref pntMax,true))
				{
					oldMinPoint.SetMax(ref pntMin);
					oldMaxPoint.SetMin(ref pntMax);

					m_bb.Init(pntMin, pntMax, oldColor);
					this.m_MeshView.SetSceneChanged();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A corner equal to VD3.Zero makes it fall back to the mesh extents; otherwise the given
		/// corners are used as they are, and unlike CreateNewVBox no scene change is signalled.
		/// </summary>
		public bool CreateBoundBoxMesh(VD3 ptmin, VD3 ptmax,Color c)
		{

			if (ptmin == VD3.Zero || ptmax == VD3.Zero)
				return CreateNewVBox(c);
		
			m_bb.Init(ptmin,ptmax,c);
			m_bb.Visible = true;
			return true;
		}

		private void InitializeComponent()
		{
			// 
			// BoundBoxPPage
			// 
			this.Name = "BoundBoxPPage";
			this.Size = new System.Drawing.Size(204, 364);
		}
		#endregion

		/// <summary>
		/// Keep the Ref to parent view control
		/// </summary>
		public IMeshViewControl MeshView { set { m_MeshView = value; } }

		/// <summary>
		/// Link to the PropertyView.m_ctrl
		/// </summary>
		public Control HostedControl { set { m_Ctrl = value; }	}

		/// <summary>
		/// Feel the page from the Mesh
		/// </summary>
		public void SyncPage(bool save_to_mesh) {
			// Removing before adding keeps repeated syncs from listing the box twice in DXObjects;
			// with save_to_mesh false nothing happens.
			if (save_to_mesh && m_MeshView != null)
			{
				m_MeshView.DXObjects.Remove(m_bb);
				m_MeshView.DXObjects.Add(m_bb);
			}
		}

		public void OnIdle() {
			if (m_MeshView != null)
			{
				MeshBndBox	bb = m_bb;
				// Refreshes the size text on each idle call, whether or not the box is visible.
				if (bb != null) m_BoundBoxControl.SetSizeText(bb.GetWidth(),bb.GetDepth(),bb.GetHeight());
			}
		}
		
		/// <summary>
		/// Mouse Events inside of the parent MeshView control
		/// </summary>
		public bool OnMouseEvt(MouseEventArgs e) { return true; }
		public void OnMouseWheelEvt(MouseEventArgs e) { }

	}
}

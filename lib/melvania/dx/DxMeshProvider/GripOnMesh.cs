/*
 * Draws a grip attached to a named mesh, positioning it with that mesh's world matrix, but only
 * when the mesh exists and is visible.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using melvania.dx.DxControl;

namespace melvania.dx.DxMeshProvider {
	public class GripOnMesh : melvania.dx.DxControl.Grip {
		private IMeshViewControl m_ctrl;
		public IMeshViewControl MeshViewControl {
			set {m_ctrl=value; }
		}

		public GripOnMesh(float r, norlania.lib.math.geom.VD3 pt, System.Drawing.Color c,string nmesh)
			: base(r, pt, c,nmesh){
		}

		public override void Render(S3DirectX d3dDevice) {
			// Nothing is drawn until MeshViewControl has been set.
			if (!IsNull()&m_ctrl!=null && m_ctrl.MeshProvider!=null) {
				MI_WMColored w=m_ctrl.MeshProvider.GetMMI(MeshName);
				if (w!=null && w.IsVisible) {
					base.Render(d3dDevice,w.WM);
					// Resets the world matrix so later draws do not pick up this mesh's transform.
					d3dDevice.SetupWorldMatrix(Matrix.Identity);
				}
			}
		}
	}
}

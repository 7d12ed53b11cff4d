/*
 * Draws a grip that sits on a named mesh, using that mesh's world transform. It draws nothing
 * unless the mesh view control, its mesh provider and a visible mesh entry are all present.
 */
using norlania.lib.math.geom;
using System.Drawing;
using Microsoft.DirectX;
using Mtrx=System.Collections.Hashtable;

namespace melvania.dx.DxMeshProvider
{
	public class GripOnMesh: melvania.dx.DxControl.Grip
	{
		IMeshViewControl m_ctrl;
		public IMeshViewControl MeshViewControl
		{
			set{m_ctrl=value;}
		}
		public GripOnMesh(float r, VD3 pt, Color c, string nmesh):
			base(r,pt,c,nmesh)
		{
		}
		public override void Render( melvania.dx.DxControl.S3DirectX d3dDevice )
		{
			if( !this.IsNull() &
				m_ctrl != null &&
				m_ctrl.MeshProvider != null )
			{
				MI_WMColored mi = m_ctrl.MeshProvider.GetMMI( this.MeshName );
				if( mi != null && mi.IsVisible )
				{
					Render( d3dDevice, mi.WM );
					// Restores the identity transform so that later draws are not left in the
					// mesh's space.
					d3dDevice.SetupWorldMatrix( Matrix.Identity );
				}
			}
		}
	}
}

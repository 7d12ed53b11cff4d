/*
 * Draws one colored line segment between two world points with the device's current view and
 * projection, only when it is visible and the endpoints differ; its properties can only be set.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
namespace melvania.dx.DxControl
{
	public class gLine : DXObject
	{
		private Color glc = Color.Red;
		public Vector3 p_0{set{p0 = value;}}
		public Vector3 p_1{set{p1 = value;}}
		public bool visible{set{showline = value;}}
		private Vector3 p0;
		private Vector3 p1;
		private bool	showline;

		public gLine()
		{
		}
		public override Color DXColor
		{set{glc = value;}}
		public override void Render( S3DirectX d3dDevice )
		{	
			if ( showline && (p0!=p1))
			{
				Device d3 = d3dDevice.Renderer;
				Line line = new Line(d3);
				line.Begin();
				// View times projection is used with no world matrix, so p0 and p1 are taken as
				// world coordinates.
				line.DrawTransform(new Vector3[2] {p0, p1}, d3.Transform.View*d3.Transform.Projection,glc );
				line.End();	
				line.Dispose();
			}
		}
		

	}
}

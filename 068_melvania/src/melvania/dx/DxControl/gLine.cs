/*
 * Draws a screen-space line between two world points with the Direct3D Line helper, using the
 * device's current view times projection transform. It draws only when made visible and the
 * endpoints differ; the Line object is created and disposed on each Render.
 */
namespace melvania.dx.DxControl 
  {
  using System.Drawing;
  using Microsoft.DirectX;
  using Microsoft.DirectX.Direct3D;

  public class gLine : DXObject
    {
    Vector3 p0, p1;
    bool showline;
    public Vector3 p_0 { set { p0 = value; } }
    public Vector3 p_1 { set { p1 = value; } }
    public bool visible { set { showline = value; } }
    Color glc = Color.Red;
    public override Color DXColor { set { glc = value; } }
    public override void Render(S3DirectX d3dDevice)
      {
      if(showline && p0 != p1)
        {
        Microsoft.DirectX.Direct3D.Device Device = d3dDevice.Renderer;
        Line line = new Line(Device);
        line.Begin();
        line.DrawTransform(new[] { p0, p1 }, Device.Transform.View * Device.Transform.Projection, glc);
        line.End();
        line.Dispose();
        }
      }
    }
  }

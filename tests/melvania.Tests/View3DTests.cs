// Issue 8: the 3D view (DXControl, its scene S3DirectX) picks the point of a cloud that it shows
// at a pixel, also for a cloud placed by a world matrix.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using melvania.dx.DxControl;
using melvania.dx.DxProvider;
using melvania.DxExport;
using Microsoft.DirectX;
using Xunit;

namespace melvania.Tests
{
    [Collection("Windows Forms")]
    public class View3DTests
    {
        [Fact]
        public void APointOfTheCloudIsPickedAtThePixelWhereItIsShown()
        {
            var form = new Form { Size = new Size(640, 480) };
            var dx = new DXControl(false) { Dock = DockStyle.Fill };
            form.Controls.Add(dx);
            try
            {
                form.Show();
                Application.DoEvents();
                Assert.True(dx.ForceInit());
                // a point file of a 5 x 5 grid
                string fn = Path.Combine(Path.GetTempPath(), "grid-" + Guid.NewGuid().ToString("N") + ".xyz");
                using (var sw = new StreamWriter(fn))
                    for (int x = -2; x <= 2; x++)
                        for (int y = -2; y <= 2; y++)
                            sw.WriteLine("{0} {1} {2}", x * 1000, y * 1000, 5000 + 100 * x);
                var pts = new Ver3Enum(fn, 1, 0);
                File.Delete(fn);
                Assert.Equal(25, pts.Count);
                var cloud = new PointCloud { VertexEnum = pts };
                dx.DXObjects.Add(cloud);
                S3DirectX scene = dx.Scene;
                scene.Camera.Park(dx.DXObjects, ECameraPosition.PositionNear, false);

                Matrix moved = Matrix.RotationAxis(new Vector3(0, 1, 0), 0.2f) * Matrix.Translation(300, -200, 1000);
                foreach (Matrix wm in new[] { Matrix.Identity, moved })
                    foreach (Vector3 p in new[] { new Vector3(1000, -2000, 5100), new Vector3(-2000, 2000, 4800) })
                    {
                        Vector3 px = scene.ProjectPoint(p, wm);
                        Assert.InRange(px.X, 0, scene.width);
                        Assert.InRange(px.Y, 0, scene.height);
                        Vector3 hit;
                        Assert.True(cloud.PickPoint(scene, (int)Math.Round(px.X), (int)Math.Round(px.Y), wm, out hit));
                        Assert.True((hit - Vector3.TransformCoordinate(p, wm)).Length() < 1e-2 * p.Length(), hit.ToString());
                    }
            }
            finally { form.Close(); }
        }
    }
}

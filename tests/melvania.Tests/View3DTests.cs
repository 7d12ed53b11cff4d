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

        [Fact]
        public void RalvivikEditLoadsAPointFileIntoATabAndARectangleMakesASubsetTab()
        {
            // settings as the program starts them, without the units dialog
            melvania.lib.RSParm.PDescr.RegisterFromResource(typeof(melvania.rs.DxMesh.DxEditMain).Assembly, "PrefDescr.xml");
            var prefs = new melvania.lib.RSParm.RootVParams();
            prefs.SubSections.NAdd("DxEdit", null);
            prefs.SubSections.NAdd("DxControl", null);
            prefs.GetSection("DxControl").SubSections.NAdd("3DTabWindow", null);
            prefs.GetSection("DxControl/3DTabWindow").Set("WindowWidth", 270);
            prefs.GetSection("DxEdit").Set("Use_units_conversion", false);
            melvania.lib.Winc.Preferences.Prefs = prefs;

            string fn = Path.Combine(Path.GetTempPath(), "grid-" + Guid.NewGuid().ToString("N") + ".xyz");
            using (var sw = new StreamWriter(fn))
                for (int x = -3; x <= 3; x++)
                    for (int y = -3; y <= 3; y++)
                        sw.WriteLine("{0} {1} {2}", x * 1000, y * 1000, 5000);
            var main = new melvania.rs.DxMesh.DxEditMain { Size = new Size(900, 700) };
            try
            {
                main.Show();
                Application.DoEvents();
                main.addfiles(new[] { fn });
                Application.DoEvents();
                Assert.Single(main.MdiChildren);
                var tab = (melvania.rs.DxMesh.DxEditControl)main.MdiChildren[0].Controls[0];
                DXControl dx = tab.GetDxControl();
                S3DirectX scene = dx.Scene;

                // the rectangle round the projections of the points with x >= 1000, y >= 0
                Rectangle r = Rectangle.Empty;
                int inside = 0;
                foreach (var p in new[] { new Vector3(1000, 0, 5000), new Vector3(3000, 3000, 5000) })
                {
                    Vector3 px = scene.ProjectPoint(p, Matrix.Identity);
                    Rectangle one = new Rectangle((int)px.X - 3, (int)px.Y - 3, 6, 6);
                    r = r.IsEmpty ? one : Rectangle.Union(r, one);
                }
                for (int x = -3; x <= 3; x++)
                    for (int y = -3; y <= 3; y++)
                    {
                        Vector3 px = scene.ProjectPoint(new Vector3(x * 1000, y * 1000, 5000), Matrix.Identity);
                        if (r.Contains((int)px.X, (int)px.Y)) inside++;
                    }
                Assert.Equal(12, inside);
                typeof(melvania.rs.DxMesh.DxEditMain).GetMethod("Subset", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(main, new object[] { tab, r });
                Application.DoEvents();
                Assert.Equal(2, main.MdiChildren.Length);
                var sub = (melvania.rs.DxMesh.DxEditControl)main.MdiChildren[1].Controls[0];
                int n = 0;
                foreach (object o in sub.GetDxControl().DXObjects)
                    if (o is melvania.dx.DxMeshProvider.MeshProvider)
                        foreach (IVertexEnumerator en in ((melvania.dx.DxMeshProvider.MeshProvider)o).PointEnums)
                        {
                            en.Reset();
                            while (en.MoveNext()) n++;
                        }
                Assert.Equal(inside, n);

                // "Save All Points" of the subset tab, as the menu hands the chosen file to the exporter
                string xyz = Path.ChangeExtension(fn, ".pts");
                Assert.True(PtbExporter.Export(sub, xyz));
                string[] lines = File.ReadAllLines(xyz);
                File.Delete(xyz);
                Assert.Equal(inside, Array.FindAll(lines, l => l.Trim().Split(' ').Length >= 3).Length);
            }
            finally { main.Dispose(); File.Delete(fn); }
        }

        [Fact]
        public void TheBoundingBoxClipExportsJustThePointsInsideIt()
        {
            string fn = Path.Combine(Path.GetTempPath(), "grid-" + Guid.NewGuid().ToString("N") + ".xyz");
            string pts = Path.ChangeExtension(fn, ".pts");
            try
            {
                using (var sw = new StreamWriter(fn))
                    for (int x = -3; x <= 3; x++)
                        for (int y = -3; y <= 3; y++)
                            sw.WriteLine("{0} {1} {2}", x * 1000, y * 1000, 5000);
                var box = new melvania.dx.DxMeshProvider.MeshBndBox();
                box.Init(new norlania.lib.math.geom.VD3(-1500, -1500, 4000), new norlania.lib.math.geom.VD3(1500, 2500, 6000), Color.Red);
                var clip = new melvania.rs.DxMesh.Ver3AEnumBBoxFiltered(new Ver3Enum(fn, 1, 0));

                clip.RefreshVisibility(box, Matrix.Identity, melvania.rs.DxMesh.EBBoxSelectionMode.Intersection);
                Assert.True(PtbExporter.Export(clip, pts));
                string[] lines = Array.FindAll(File.ReadAllLines(pts), l => l.Trim().Split(' ').Length >= 3);
                Assert.Equal(12, lines.Length);   // x in -1000..1000, y in -1000..2000

                // the cloud's world matrix places it before the box test: lifted by 2000 it is above the box
                clip.RefreshVisibility(box, Matrix.Translation(0, 0, 2000), melvania.rs.DxMesh.EBBoxSelectionMode.Intersection);
                int n = 0;
                clip.Reset();
                while (clip.MoveNext()) n++;
                Assert.Equal(0, n);
            }
            finally { File.Delete(fn); File.Delete(pts); }
        }

        [Fact]
        public void RalvivikViewOpensAPointFileAndShowsItWithItsSettingsPages()
        {
            melvania.lib.RSParm.PDescr.RegisterFromResource(typeof(melvania.rs.DxMesh.DxView).Assembly, "PrefDescr.xml");
            var prefs = new melvania.lib.RSParm.RootVParams();
            prefs.SubSections.NAdd("DxView", null);
            prefs.SubSections.NAdd("DxControl", null);
            melvania.lib.Winc.Preferences.Prefs = prefs;
            string fn = Path.Combine(Path.GetTempPath(), "grid-" + Guid.NewGuid().ToString("N") + ".xyz");
            using (var sw = new StreamWriter(fn))
                for (int x = -3; x <= 3; x++)
                    sw.WriteLine("{0} {1} {2}", x * 1000, 0, 5000);
            var view = new melvania.rs.DxMesh.DxView { Size = new Size(900, 700) };
            // the units dialog the view asks first is answered with its default
            var answer = new Timer { Interval = 200 };
            answer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f is UnitsDlg) { f.DialogResult = DialogResult.OK; f.Close(); break; }
            };
            try
            {
                view.Show();
                Application.DoEvents();
                answer.Start();
                view.addfiles(new[] { fn });
                answer.Stop();
                Application.DoEvents();
                DXControl dx = null;
                foreach (Control c in AllControls(view))
                    if (c is DXControl) dx = (DXControl)c;
                Assert.NotNull(dx);
                Assert.NotEmpty(dx.DXObjects);
                foreach (string page in new[] { "Settings", "Navigation", "Picture" })
                    Assert.NotNull(dx.DockingManager.GetToolWindow(page));
            }
            finally { answer.Dispose(); view.Dispose(); File.Delete(fn); }
        }

        static System.Collections.Generic.IEnumerable<Control> AllControls(Control c)
        {
            foreach (Control k in c.Controls)
            {
                yield return k;
                foreach (Control g in AllControls(k))
                    yield return g;
            }
        }

        static Matrix FindTransform(Vector3[] fix, Vector3[] mov)
        {
            // RalvivikEdit's pick and bounding-box pages align a moved copy onto the fixed one with it
            var m = typeof(melvania.rs.DxMesh.BoundBoxPPage).Assembly.GetType("melvania.rs.DxMesh.GripAlign").GetMethod("FindTransform");
            return (Matrix)m.Invoke(null, new object[] { fix, mov, false });
        }

        [Fact]
        public void AlignmentOfPointPairsFindsTheTransformThatMovedTheCopy()
        {
            Matrix moved = Matrix.RotationAxis(new Vector3(1, 2, 3), 0.7f) * Matrix.Translation(1500, -800, 300);
            Vector3[] mov = { new Vector3(100, 200, 300), new Vector3(2100, 250, 320), new Vector3(150, 1800, 900) };
            Vector3[] fix = Array.ConvertAll(mov, p => Vector3.TransformCoordinate(p, moved));

            Matrix m = FindTransform(fix, mov);
            float[] a = { m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24, m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44 };
            float[] b = { moved.M11, moved.M12, moved.M13, moved.M14, moved.M21, moved.M22, moved.M23, moved.M24, moved.M31, moved.M32, moved.M33, moved.M34, moved.M41, moved.M42, moved.M43, moved.M44 };
            for (int i = 0; i < 16; i++)
                Assert.True(Math.Abs(a[i] - b[i]) < (i >= 12 ? 0.5f : 1e-4f), "M" + (i / 4 + 1) + (i % 4 + 1) + ": " + a[i] + " != " + b[i]);

            // two pairs: the first point and the direction to the second are matched
            m = FindTransform(new[] { fix[0], fix[1] }, new[] { mov[0], mov[1] });
            Assert.True((Vector3.TransformCoordinate(mov[0], m) - fix[0]).Length() < 0.5f);
            Assert.True((Vector3.TransformCoordinate(mov[1], m) - fix[1]).Length() < 0.5f);
            // one pair: the shift between them
            m = FindTransform(new[] { fix[2] }, new[] { mov[2] });
            Assert.True((Vector3.TransformCoordinate(mov[2], m) - fix[2]).Length() < 1e-3f);
        }
    }

    /// <summary>
    /// The Windows Forms tests run on their own, after the others: the forms share the process's
    /// one display connection with every thread, and RalvivikEdit and RalvivikView make themselves
    /// the process's progress window (LogWin.Default, whose SetProgress pumps messages), which the
    /// processing code of the other tests reports to from their own threads.
    /// </summary>
    [CollectionDefinition("Windows Forms", DisableParallelization = true)]
    public class WindowsFormsCollection { }
}

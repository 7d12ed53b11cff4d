// The 3D view (DXControl, its scene S3DirectX) picks the point of a cloud that it shows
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
    /// <summary>
    /// Puts the class in the collection declared as WindowsFormsCollection below, whose
    /// DisableParallelization keeps these tests from running beside the tests of any other
    /// collection; each test here drives real forms and the process-wide Preferences.Prefs and
    /// LogWin.Default.
    /// </summary>
    [Collection("Windows Forms")]
    public class View3DTests
    {
        /// <summary>
        /// The grid's z grows with x (5000 + 100x, so 4800 to 5200), which puts its points at
        /// different depths. The two probe points are grid points: (1000, -2000, 5100) at x = 1 and
        /// (-2000, 2000, 4800) at x = -2. Each is projected and picked once with the identity world
        /// matrix and once with a rotated and shifted one, so picking has to undo the same world
        /// matrix that placed the cloud on screen.
        /// </summary>
        [Fact]
        public void APointOfTheCloudIsPickedAtThePixelWhereItIsShown()
        {
            // DockStyle.Fill makes the 3D control take the whole client area of the 640 x 480
            // form, which is the area that scene.width and scene.height are checked against.
            var form = new Form { Size = new Size(640, 480) };
            var dx = new DXControl(false) { Dock = DockStyle.Fill };
            form.Controls.Add(dx);
            try
            {
                // The form is shown and its messages pumped so the control exists with its size
                // before ForceInit; the test stops at once if ForceInit reports false.
                form.Show();
                Application.DoEvents();
                Assert.True(dx.ForceInit());
                // a point file of a 5 x 5 grid
                string fn = Path.Combine(Path.GetTempPath(), "grid-" + Guid.NewGuid().ToString("N") + ".xyz");
                // Each line holds "x y z" separated by spaces; 5 x values by 5 y values give the
                // 25 points counted below.
                using (var sw = new StreamWriter(fn))
                    for (int x = -2; x <= 2; x++)
                        for (int y = -2; y <= 2; y++)
                            sw.WriteLine("{0} {1} {2}", x * 1000, y * 1000, 5000 + 100 * x);
                // The temp file is deleted right after the enumerator is made, and the count and
                // the picks below still expect all 25 points from it.
                var pts = new Ver3Enum(fn, 1, 0);
                File.Delete(fn);
                Assert.Equal(25, pts.Count);
                var cloud = new PointCloud { VertexEnum = pts };
                dx.DXObjects.Add(cloud);
                S3DirectX scene = dx.Scene;
                // Parking the camera near the cloud's objects puts the grid in view; otherwise the
                // projected pixels need not fall inside the control, which the InRange checks
                // guard.
                scene.Camera.Park(dx.DXObjects, ECameraPosition.PositionNear, false);

                // Managed DirectX multiplies row vectors, so R * T first rotates by 0.2 rad about
                // y and then shifts by (300, -200, 1000).
                Matrix moved = Matrix.RotationAxis(new Vector3(0, 1, 0), 0.2f) * Matrix.Translation(300, -200, 1000);
                foreach (Matrix wm in new[] { Matrix.Identity, moved })
                    foreach (Vector3 p in new[] { new Vector3(1000, -2000, 5100), new Vector3(-2000, 2000, 4800) })
                    {
                        // ProjectPoint takes the point in cloud coordinates together with the
                        // world matrix and gives its pixel X and Y in the scene's viewport.
                        Vector3 px = scene.ProjectPoint(p, wm);
                        Assert.InRange(px.X, 0, scene.width);
                        Assert.InRange(px.Y, 0, scene.height);
                        Vector3 hit;
                        // The pixel is rounded to the nearest integer, as a mouse position would
                        // be, and picked with the same world matrix; hit comes back in world
                        // coordinates, which is why it is compared with the transformed p.
                        Assert.True(cloud.PickPoint(scene, (int)Math.Round(px.X), (int)Math.Round(px.Y), wm, out hit));
                        // The tolerance is 1% of the point's distance from the origin: for (1000,
                        // -2000, 5100) that is about 0.01 x 5569 = 55.7, far below the grid
                        // spacing of 1000, so picking a neighbouring point fails; the message
                        // shows the hit.
                        Assert.True((hit - Vector3.TransformCoordinate(p, wm)).Length() < 1e-2 * p.Length(), hit.ToString());
                    }
            }
            finally { form.Close(); }
        }

        // The editor and the viewer hand the log's progress to themselves when they open; the log
        // is given back at once, since tests running beside these log from other threads.
        static void Open(Form f)
        {
            // The current log window is kept here and put back right after Show, before any
            // message is pumped.
            melvania.lib.Gen.ILogWin log = melvania.lib.Gen.LogWin.Default;
            f.Show();
            melvania.lib.Gen.LogWin.Default = log;
            Application.DoEvents();
        }

        /// <summary>
        /// Each call replaces the process-wide Preferences.Prefs with a fresh RootVParams, so a
        /// setting that one test changes, such as the small-cloud test turning Use_units_conversion
        /// on, does not reach the next test that calls this.
        /// </summary>
        static void EditPrefs()
        {
            // settings as the program starts them, without the units dialog
            melvania.lib.RSParm.PDescr.RegisterFromResource(typeof(melvania.rs.DxMesh.DxEditMain).Assembly, "PrefDescr.xml");
            var prefs = new melvania.lib.RSParm.RootVParams();
            prefs.SubSections.NAdd("DxEdit", null);
            prefs.SubSections.NAdd("DxControl", null);
            // The 3DTabWindow section is created under DxControl first, because the next line
            // reaches it by the path "DxControl/3DTabWindow".
            prefs.GetSection("DxControl").SubSections.NAdd("3DTabWindow", null);
            prefs.GetSection("DxControl/3DTabWindow").Set("WindowWidth", 270);
            prefs.GetSection("DxEdit").Set("Use_units_conversion", false);
            melvania.lib.Winc.Preferences.Prefs = prefs;
        }

        /// <summary>
        /// A flat 7 x 7 grid at z = 5000 is loaded into one tab. A rectangle drawn round part of
        /// its picture is handed to the editor's Subset, and the new tab and its export must hold
        /// just the points inside that rectangle.
        /// </summary>
        [Fact]
        public void RalvivikEditLoadsAPointFileIntoATabAndARectangleMakesASubsetTab()
        {
            EditPrefs();
            string fn = Path.Combine(Path.GetTempPath(), "grid-" + Guid.NewGuid().ToString("N") + ".xyz");
            using (var sw = new StreamWriter(fn))
                for (int x = -3; x <= 3; x++)
                    for (int y = -3; y <= 3; y++)
                        sw.WriteLine("{0} {1} {2}", x * 1000, y * 1000, 5000);
            var main = new melvania.rs.DxMesh.DxEditMain { Size = new Size(900, 700) };
            try
            {
                Open(main);
                main.addfiles(new[] { fn });
                Application.DoEvents();
                // One file is given, so there must be exactly one MDI child.
                Assert.Single(main.MdiChildren);
                // The DxEditControl is the first control of the MDI child; the cast throws if it
                // is not.
                var tab = (melvania.rs.DxMesh.DxEditControl)main.MdiChildren[0].Controls[0];
                DXControl dx = tab.GetDxControl();
                S3DirectX scene = dx.Scene;

                // the rectangle round the projections of the points with x >= 1000, y >= 0
                Rectangle r = Rectangle.Empty;
                int inside = 0;
                foreach (var p in new[] { new Vector3(1000, 0, 5000), new Vector3(3000, 3000, 5000) })
                {
                    Vector3 px = scene.ProjectPoint(p, Matrix.Identity);
                    // A 6 x 6 pixel square round the truncated pixel, leaving 3 pixels of slack on
                    // each side.
                    Rectangle one = new Rectangle((int)px.X - 3, (int)px.Y - 3, 6, 6);
                    // The first square is taken as it is, because Rectangle.Union with
                    // Rectangle.Empty would stretch the result to the pixel (0, 0).
                    r = r.IsEmpty ? one : Rectangle.Union(r, one);
                }
                for (int x = -3; x <= 3; x++)
                    for (int y = -3; y <= 3; y++)
                    {
                        Vector3 px = scene.ProjectPoint(new Vector3(x * 1000, y * 1000, 5000), Matrix.Identity);
                        // The points are counted with the same projection and truncation as the
                        // corners, so each corner point lands in its own square.
                        if (r.Contains((int)px.X, (int)px.Y)) inside++;
                    }
                // The points inside are x = 1000, 2000, 3000 and y = 0, 1000, 2000, 3000, so 3 x 4
                // = 12, as long as neighbouring grid points lie more than 3 pixels away on screen.
                Assert.Equal(12, inside);
                // Subset is private to DxEditMain, so it is found by reflection and called with
                // the tab and the rectangle, as a rectangle drawn in the tab would call it.
                typeof(melvania.rs.DxMesh.DxEditMain).GetMethod("Subset", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(main, new object[] { tab, r });
                Application.DoEvents();
                // The subset opens as a second MDI child, after the tab it was cut from.
                Assert.Equal(2, main.MdiChildren.Length);
                var sub = (melvania.rs.DxMesh.DxEditControl)main.MdiChildren[1].Controls[0];
                // Every point of every point enumerator of every MeshProvider in the subset's view
                // is counted; the total must equal the 12 found inside the rectangle.
                int n = 0;
                foreach (object o in sub.GetDxControl().DXObjects)
                    if (o is melvania.dx.DxMeshProvider.MeshProvider)
                        foreach (IVertexEnumerator en in ((melvania.dx.DxMeshProvider.MeshProvider)o).PointEnums)
                        {
                            // Reset puts the enumerator before its first point, wherever an
                            // earlier pass left it.
                            en.Reset();
                            while (en.MoveNext()) n++;
                        }
                Assert.Equal(inside, n);

                // "Save All Points" of the subset tab, as the menu hands the chosen file to the exporter
                string xyz = Path.ChangeExtension(fn, ".pts");
                // Export writes the tab's points to the path and reports success as a bool.
                Assert.True(PtbExporter.Export(sub, xyz));
                string[] lines = File.ReadAllLines(xyz);
                File.Delete(xyz);
                // Only lines of three or more space-separated fields count as points, so a header
                // line such as a point count is left out.
                Assert.Equal(inside, Array.FindAll(lines, l => l.Trim().Split(' ').Length >= 3).Length);
            }
            finally { main.Dispose(); File.Delete(fn); }
        }

        /// <summary>
        /// A tab with nothing loaded has no MeshProvider. Switching multiresolution mode on and
        /// turning the wheel over the tab must leave it null, and any exception in the wheel
        /// handler fails the test through Invoke.
        /// </summary>
        [Fact]
        public void TheWheelOverANewTabInMultiresolutionModeLeavesItAsItIs()
        {
            EditPrefs();
            var main = new melvania.rs.DxMesh.DxEditMain { Size = new Size(900, 700) };
            try
            {
                Open(main);
                // File > New Tab: nothing loaded in it yet
                Press(typeof(melvania.rs.DxMesh.DxEditMain).GetField("menu_newtab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(main));
                Application.DoEvents();
                var tab = (melvania.rs.DxMesh.DxEditControl)main.MdiChildren[0].Controls[0];
                // The provider is null before the wheel turns, so the check after it shows that
                // the wheel created nothing.
                Assert.Null(tab.MeshProvider);
                // "Multiresolution mode" is checked, then the wheel turns over the tab
                Press(typeof(melvania.rs.DxMesh.DxEditControl).GetField("ToolStripMenuItem8", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tab));
                // OnMouseWheel is protected. The arguments are no button, no clicks, pixel (100,
                // 100) and a delta of 120, which is one notch up.
                typeof(melvania.rs.DxMesh.DxEditControl).GetMethod("OnMouseWheel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(tab, new object[] { new MouseEventArgs(MouseButtons.None, 0, 100, 100, 120) });
                Assert.Null(tab.MeshProvider);
            }
            finally { main.Dispose(); }
        }

        /// <summary>
        /// The first grid lies at z = 5 and the second at z = -35. Each file starts with its point
        /// count, 24 = 6 x values by 4 y values, followed by lines "x y z 0".
        /// </summary>
        [Fact]
        public void ARectangleOverASmallCloudMakesASubsetOfThePointsInsideIt()
        {
            // a 6 x 4 grid a few units wide, opened with the units dialog answered with its default,
            // and the same grid moved by 0.5 in x and y, 40 behind it, to be added afterwards
            EditPrefs();
            // This is set after EditPrefs, on its fresh preferences, so opening the file asks the
            // units dialog that WithUnitsDialogAnswered closes.
            melvania.lib.Winc.Preferences.Prefs.GetSection("DxEdit").Set("Use_units_conversion", true);
            string fn = Path.Combine(Path.GetTempPath(), "small-" + Guid.NewGuid().ToString("N") + ".pts"), back = Path.ChangeExtension(fn, ".back.pts");
            using (StreamWriter sw = new StreamWriter(fn), sb = new StreamWriter(back))
            {
                sw.WriteLine(24);
                sb.WriteLine(24);
                for (int x = 0; x <= 5; x++)
                    for (int y = 0; y <= 3; y++)
                    {
                        sw.WriteLine("{0} {1} 5 0", x, y);
                        // "{0}.5" writes the half as text, so x = 3 gives "3.5" whatever decimal
                        // sign the culture uses.
                        sb.WriteLine("{0}.5 {1}.5 -35 0", x, y);
                    }
            }
            var main = new melvania.rs.DxMesh.DxEditMain { Size = new Size(900, 700) };
            try
            {
                Open(main);
                // The units dialog keeps addfiles waiting until it closes; the timer started
                // inside WithUnitsDialogAnswered is what closes it.
                WithUnitsDialogAnswered(() => main.addfiles(new[] { fn }));
                var tab = (melvania.rs.DxMesh.DxEditControl)main.MdiChildren[0].Controls[0];
                S3DirectX scene = tab.GetDxControl().Scene;
                // the rectangle round the projections of the 6 points with x >= 3, y >= 2
                Vector3 a = scene.ProjectPoint(new Vector3(3, 2, 5), Matrix.Identity), b = scene.ProjectPoint(new Vector3(5, 3, 5), Matrix.Identity);
                // Taking the min and max of both corners makes the rectangle right whichever way
                // the projection orders them on screen, with 3 pixels of slack round each.
                Rectangle r = Rectangle.FromLTRB((int)Math.Min(a.X, b.X) - 3, (int)Math.Min(a.Y, b.Y) - 3, (int)Math.Max(a.X, b.X) + 3, (int)Math.Max(a.Y, b.Y) + 3);
                // The private Subset method is looked up once here and called again for the second
                // rectangle.
                var subset = typeof(melvania.rs.DxMesh.DxEditMain).GetMethod("Subset", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                subset.Invoke(main, new object[] { tab, r });
                // The subset is the second MDI child.
                var sub = (melvania.rs.DxMesh.DxEditControl)main.MdiChildren[1].Controls[0];
                string pts = Path.ChangeExtension(fn, ".sub.pts");
                Assert.True(PtbExporter.Export(sub, pts));
                // Only point lines are kept, as in the point-file test.
                string[] lines = Array.FindAll(File.ReadAllLines(pts), l => l.Trim().Split(' ').Length >= 3);
                File.Delete(pts);
                // 6 = the x values 3, 4, 5 times the y values 2, 3.
                Assert.Equal(6, lines.Length);
                // Each line must start with the unchanged x and y and with z = 5, all written with
                // decimals, so answering the units dialog with its default kept the values as the
                // file gave them.
                Assert.All(lines, l => Assert.Matches("^[345]\\.0+ [23]\\.0+ 5\\.0+ ", l));   // x >= 3, y >= 2

                // the grid's tab in front again (the subset's opened over it), the grid behind added
                // as File > Add Point Cloud does it: the view stays, and a rectangle over all of it
                // takes the points of both grids
                main.MdiChildren[0].Activate();
                // Pumping messages lets the activation of the first tab take effect before the
                // camera is read.
                Application.DoEvents();
                // Vector3 equality is exact, so any move of the camera while the second file is
                // added fails the next check.
                Vector3 eye = scene.Camera.CameraPosition;
                // false is passed as the second argument of the tab's addfiles, the way File > Add
                // Point Cloud adds to the open tab.
                WithUnitsDialogAnswered(() => tab.addfiles(new[] { back }, false));
                Assert.Equal(eye, scene.Camera.CameraPosition);
                // The rectangle covers the whole 3D control, from (0, 0) to its size; the subset
                // it makes is the third MDI child.
                subset.Invoke(main, new object[] { tab, new Rectangle(Point.Empty, tab.GetDxControl().Size) });
                Assert.True(PtbExporter.Export((melvania.rs.DxMesh.DxEditControl)main.MdiChildren[2].Controls[0], pts));
                lines = Array.FindAll(File.ReadAllLines(pts), l => l.Trim().Split(' ').Length >= 3);
                File.Delete(pts);
                // 48 = the 24 points of the front grid plus the 24 of the grid 40 behind it.
                Assert.Equal(48, lines.Length);
            }
            finally { main.Dispose(); File.Delete(fn); File.Delete(back); }
        }

        /// <summary>Opens files with the units dialog the views ask first answered with its default.</summary>
        static void WithUnitsDialogAnswered(Action open)
        {
            // A Windows Forms timer ticks on the UI thread. While the dialog is modal, its own
            // message loop pumps those ticks, so the handler runs while open() is still waiting
            // for the dialog. Every 200 ms it looks for a UnitsDlg, and it keeps ticking to no
            // effect if none appears, until the using block disposes it.
            using (var answer = new Timer { Interval = 200 })
            {
                answer.Tick += delegate
                {
                    // The loop breaks right after Close, because closing a form changes
                    // Application.OpenForms while it is being enumerated.
                    foreach (Form f in Application.OpenForms)
                        if (f is UnitsDlg) { f.DialogResult = DialogResult.OK; f.Close(); break; }
                };
                answer.Start();
                open();
            }
            // Once the timer is gone, the messages left by the load are pumped before the caller
            // looks at the windows.
            Application.DoEvents();
        }

        /// <summary>
        /// The box runs from (-1500, -1500, 4000) to (1500, 2500, 6000). Of the 7 x 7 grid at z =
        /// 5000, the points with x = -1000, 0, 1000 and y = -1000 to 2000 fall inside: 3 x 4 = 12.
        /// </summary>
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
                // The filtered enumerator reads the grid file itself, which stays on disk until
                // the finally block.
                var clip = new melvania.rs.DxMesh.Ver3AEnumBBoxFiltered(new Ver3Enum(fn, 1, 0));

                // RefreshVisibility tests each point against the box after applying the world
                // matrix; the identity matrix leaves the grid where the file put it.
                clip.RefreshVisibility(box, Matrix.Identity, melvania.rs.DxMesh.EBBoxSelectionMode.Intersection);
                Assert.True(PtbExporter.Export(clip, pts));
                string[] lines = Array.FindAll(File.ReadAllLines(pts), l => l.Trim().Split(' ').Length >= 3);
                Assert.Equal(12, lines.Length);   // x in -1000..1000, y in -1000..2000

                // the cloud's world matrix places it before the box test: lifted by 2000 it is above the box
                clip.RefreshVisibility(box, Matrix.Translation(0, 0, 2000), melvania.rs.DxMesh.EBBoxSelectionMode.Intersection);
                int n = 0;
                // Reset comes before counting, because the export above has already enumerated the
                // points.
                clip.Reset();
                while (clip.MoveNext()) n++;
                // Lifted by 2000, every point is at z = 7000, above the box top of 6000, so no
                // point is left.
                Assert.Equal(0, n);
            }
            finally { File.Delete(fn); File.Delete(pts); }
        }

        /// <summary>
        /// RalvivikView takes its preferences from the resource of the DxView assembly and from the
        /// DxView and DxControl sections; a line of 7 points is opened through the units dialog.
        /// </summary>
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
            try
            {
                Open(view);
                WithUnitsDialogAnswered(() => view.addfiles(new[] { fn }));
                DXControl dx = null;
                // The 3D control sits somewhere among the view's nested controls, so all of them
                // are walked; if there are several, the last one found is kept.
                foreach (Control c in AllControls(view))
                    if (c is DXControl) dx = (DXControl)c;
                Assert.NotNull(dx);
                Assert.NotEmpty(dx.DXObjects);
                // Each settings page is looked up by its tool window title in the control's
                // docking manager.
                foreach (string page in new[] { "Settings", "Navigation", "Picture" })
                    Assert.NotNull(dx.DockingManager.GetToolWindow(page));
            }
            finally { view.Dispose(); File.Delete(fn); }
        }

        // a mesh file in the indexed-polygon layout RalvivikEdit reads: a square 2 m wide at z = 5 m
        static string QuadMesh()
        {
            // BinaryWriter writes little-endian. The file holds the ints 4 and 5, which equal the
            // number of vertices and of index ints that follow, then four vertices of three floats
            // each, then the indices 0, 1, 2, 3 and -1. Vertex 2 is (1000, 1000, 5000), the corner
            // that the pick and target tests aim at and the save test reads back.
            string fn = Path.Combine(Path.GetTempPath(), "quad-" + Guid.NewGuid().ToString("N") + ".msh");
            using (var bw = new BinaryWriter(File.Create(fn)))
            {
                bw.Write(4); bw.Write(5);
                foreach (float[] p in new[] { new[] { -1000f, -1000f }, new[] { 1000f, -1000f }, new[] { 1000f, 1000f }, new[] { -1000f, 1000f } })
                { bw.Write(p[0]); bw.Write(p[1]); bw.Write(5000f); }
                foreach (int i in new[] { 0, 1, 2, 3, -1 }) bw.Write(i);
            }
            return fn;
        }

        // the mouse comes to the pixel, then presses the left button there
        static void Click(Control c, Vector3 px)
        {
            // The mouse first moves with no button and zero clicks, then the left button is
            // pressed with one click at the same rounded pixel; no button-up is sent. The methods
            // are looked up on Control and invoked on c, so an override in c's class is the one
            // that runs.
            foreach (MouseButtons b in new[] { MouseButtons.None, MouseButtons.Left })
                typeof(Control).GetMethod(b == MouseButtons.None ? "OnMouseMove" : "OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(c, new object[] { new MouseEventArgs(b, b == MouseButtons.None ? 0 : 1, (int)Math.Round(px.X), (int)Math.Round(px.Y), 0) });
        }

        // a button, check box or menu item is clicked
        static void Press(object c)
        {
            // OnClick is looked up on the object's own type, so the same helper works for buttons,
            // check boxes and menu items, each calling its own protected OnClick with empty event
            // args.
            c.GetType().GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
        }

        // the 3D view window with its settings, not yet shown
        static melvania.rs.DxMesh.DxForm DxFormWithSettings()
        {
            // Prefs is replaced before the DxForm is constructed. The DxForm section gets
            // SplitPosition, WindowWidth, WindowTop and WindowLeft at 900 and WindowHeight at 700,
            // and an empty LV_ColumnsWidth section is added.
            melvania.lib.RSParm.PDescr.RegisterFromResource(typeof(melvania.rs.DxMesh.DxForm).Assembly, "PrefDescr.xml");
            var prefs = new melvania.lib.RSParm.RootVParams();
            prefs.SubSections.NAdd("DxForm", null);
            prefs.SubSections.NAdd("LV_ColumnsWidth", null);
            foreach (string k in new[] { "SplitPosition", "WindowWidth", "WindowHeight", "WindowTop", "WindowLeft" })
                prefs.GetSection("DxForm").Set(k, k == "WindowHeight" ? 700 : 900);
            melvania.lib.Winc.Preferences.Prefs = prefs;
            return new melvania.rs.DxMesh.DxForm();
        }

        // the window is shown with the mesh file fn, the camera parked near it
        static DXControl ShowMesh(melvania.rs.DxMesh.DxForm form, string fn)
        {
            // The form is shown and pumped first. The mesh goes in as Fixed, in yellow, with the
            // identity matrix, and the scene is forced up and rendered once before the camera is
            // parked on it; ForceInit's result is not checked here.
            form.Show();
            Application.DoEvents();
            form.SetMeshInfo(new melvania.dx.DxMeshProvider.MMI(form.CreateMeshHandler, fn, melvania.lib.GUIInterfaces.MeshStatus.Fixed, true,
                norlania.lib.math.geom.Matr.Identity, Color.Yellow));
            DXControl dx = form.m_dxCtrl;
            dx.ForceInit();
            dx.Scene.FullRender();
            dx.Scene.Camera.Park(dx.DXObjects, ECameraPosition.PositionNear, false);
            return dx;
        }

        /// <summary>
        /// The test reads the StringInfoDlg text through a timer. Because report is checked right
        /// after Click returns, the report dialog has to be shown and closed while the click is
        /// handled.
        /// </summary>
        [Fact]
        public void ThePickPageReportsTheCoordinatesOfThePickedPoint()
        {
            string fn = QuadMesh();
            var form = DxFormWithSettings();
            string report = null;
            var answer = new Timer { Interval = 200 };
            answer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f is StringInfoDlg) { report = ((StringInfoDlg)f).Info; f.Close(); break; }
            };
            try
            {
                DXControl dx = ShowMesh(form, fn);
                // PickMode is set on the form directly rather than through the toolbar.
                form.PickMode = true;   // the toolbar's pick button
                answer.Start();
                // a click near the corner (1000, 1000, 5000) picks it: the report gives (-X, Y, Z) in metres
                Click(dx, dx.Scene.ProjectPoint(new Vector3(990, 980, 5000), Matrix.Identity));
                // The click is 10 and 20 away from the corner (1000, 1000, 5000), and the report
                // must give that corner, not the clicked spot.
                Assert.StartsWith("Point(-1.000,1.000,5.000)", report);
            }
            finally { answer.Dispose(); form.Dispose(); File.Delete(fn); }
        }

        /// <summary>
        /// CreateBoundBoxMesh gets the corners (1, 1, 1) and (2, 3, 4), which differ by 1 in x, 2
        /// in y and 3 in z.
        /// </summary>
        [Fact]
        public void TheBoundBoxPageShowsTheBoxDepthAndHeight()
        {
            string fn = QuadMesh();
            var form = DxFormWithSettings();
            try
            {
                ShowMesh(form, fn);
                // a box 1 wide (x), 2 deep (y) and 3 high (z)
                Assert.True(form.CreateBoundBoxMesh(new norlania.lib.math.geom.VD3(1, 1, 1), new norlania.lib.math.geom.VD3(2, 3, 4), Color.Red));
                // Each label's text is put in front of the string built so far, so the result
                // lists the labels in reverse of the order AllControls yields them; the expected
                // value means they are walked as Height, Depth, Width.
                string sizes = "";
                foreach (Control c in AllControls(form))
                    if (c is melvania.rs.DxMesh.BoundBoxPPage)
                    {
                        ((melvania.rs.DxMesh.BoundBoxPPage)c).OnIdle();
                        foreach (Control l in AllControls(c))
                            if (l is Label) sizes = l.Text + ";" + sizes;
                    }
                Assert.Equal("Width 1;Depth 2;Height 3;", sizes);
            }
            finally { form.Dispose(); File.Delete(fn); }
        }

        /// <summary>
        /// The first quad is the fixed mesh in yellow and the second a movable one in red.
        /// menuItem7 opens a colour dialog that the timer accepts, and only the movable mesh must
        /// take the colour it offers.
        /// </summary>
        [Fact]
        public void TheSecondMeshColourRecoloursTheMovableMeshAndNotTheFixedOne()
        {
            string first = QuadMesh(), second = QuadMesh();
            var form = DxFormWithSettings();
            // the colour dialog is closed by its OK button, with the colour it offers
            var answer = new Timer { Interval = 200 };
            answer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f.GetType().Name == "DialogForm")
                    {
                        // The timer stops before clicking OK, so a later tick cannot press a
                        // button in another dialog.
                        answer.Stop();
                        foreach (Control c in AllControls(f))
                            if (c is Button && c.Text == "OK") ((Button)c).PerformClick();
                        break;
                    }
            };
            try
            {
                ShowMesh(form, first);
                form.SetMeshInfo(new melvania.dx.DxMeshProvider.MMI(form.CreateMeshHandler, second, melvania.lib.GUIInterfaces.MeshStatus.Movable, true,
                    norlania.lib.math.geom.Matr.Identity, Color.Red));
                answer.Start();
                ((MenuItem)typeof(melvania.rs.DxMesh.DxForm).GetField("menuItem7", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form)).PerformClick();
                // Colours are compared by ToArgb because Color equality also compares whether a
                // colour is named, so Color.Yellow would not equal FromArgb of the same values.
                Assert.Equal(Color.FromArgb(100, 200, 200).ToArgb(), form.GetMeshInfo(second).DxColor.ToArgb());
                Assert.Equal(Color.Yellow.ToArgb(), form.GetMeshInfo(first).DxColor.ToArgb());
            }
            finally { answer.Dispose(); form.Dispose(); File.Delete(first); File.Delete(second); }
        }

        /// <summary>
        /// Both files hold the same 7 x 5 grid with z = 5000 + 150x, the second one moved by a
        /// rotation of 0.3 rad about z and a shift of (700, -400, 200). The same three grid points
        /// are picked as markers in each tab, and merging must find that movement.
        /// </summary>
        [Fact]
        public void TwoTabsMergeOnTheirMarkersAndTheFoundTransformIsSaved()
        {
            EditPrefs();
            Matrix moved = Matrix.RotationAxis(new Vector3(0, 0, 1), 0.3f) * Matrix.Translation(700, -400, 200);
            string a = Path.Combine(Path.GetTempPath(), "a-" + Guid.NewGuid().ToString("N") + ".xyz");
            string b = Path.ChangeExtension(a, ".b.xyz");
            using (var wa = new StreamWriter(a))
            using (var wb = new StreamWriter(b))
                for (int x = -3; x <= 3; x++)
                    for (int y = -2; y <= 2; y++)
                    {
                        var p = new Vector3(x * 1000, y * 1000, 5000 + 150 * x);
                        Vector3 q = Vector3.TransformCoordinate(p, moved);
                        wa.WriteLine("{0} {1} {2}", p.X, p.Y, p.Z);
                        wb.WriteLine("{0} {1} {2}", q.X, q.Y, q.Z);
                    }
            var main = new melvania.rs.DxMesh.DxEditMain { Size = new Size(900, 700) };
            // message boxes ("Done", or "Point Not Found" when a pick misses) are answered
            var done = new Timer { Interval = 200 };
            // Message boxes are found by their type name and closed, at most one per tick.
            done.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f.GetType().Name == "MessageBoxForm") { f.Close(); break; }
            };
            try
            {
                done.Start();
                Open(main);
                main.addfiles(new[] { a, b });
                // Tiling the tabs side by side gives each 3D control its own area on screen for
                // the clicks.
                main.LayoutMdi(MdiLayout.TileVertical);
                Application.DoEvents();
                var pages = new ucMarkers3d[2];
                for (int t = 0; t < 2; t++)
                {
                    // the Markers page of each tab: the tab's cloud chosen, three points picked as its markers
                    DXControl dx = ((melvania.rs.DxMesh.DxEditControl)main.MdiChildren[t].Controls[0]).GetDxControl();
                    // Each tab's camera is parked on its own cloud, so the picked points project
                    // inside that tab's view.
                    dx.Scene.Camera.Park(dx.DXObjects, ECameraPosition.PositionNear, false);
                    pages[t] = (ucMarkers3d)dx.DockingManager.GetToolWindow("Markers");
                    // The page's cloud list takes its first entry, and checkBoxPick turns picking
                    // on before the clicks.
                    pages[t].m_Clouds.SelectedIndex = 0;
                    Press(pages[t].Controls["checkBoxPick"]);
                    // The three points are grid points: x = -3 gives z = 5000 - 450 = 4550, x = 3
                    // gives 5450 and x = 0 gives 5000. In the second tab they are moved by the
                    // same matrix as that file's points.
                    foreach (var p in new[] { new Vector3(-3000, -2000, 4550), new Vector3(3000, -2000, 5450), new Vector3(0, 2000, 5000) })
                        Click(dx, dx.Scene.ProjectPoint(t == 0 ? p : Vector3.TransformCoordinate(p, moved), Matrix.Identity));
                }
                // The first page counts the 3 markers of each tab, 6 in all, so both pages hold
                // one shared marker list.
                Assert.Equal(6, pages[0].Markers.Count);
                // Merge onto the moved copy: the first tab's cloud takes the transform, saved beside it
                Press(pages[1].Controls["m_btnMerge"]);
                // Both the world matrix of the first tab's cloud, keyed by its file path, and the
                // numbers saved to a + ".tra" must equal moved.
                foreach (float[] m in new[] { WM(main, 0, a), ReadTra(a + ".tra") })
                {
                    float[] e = { moved.M11, moved.M12, moved.M13, moved.M14, moved.M21, moved.M22, moved.M23, moved.M24,
                        moved.M31, moved.M32, moved.M33, moved.M34, moved.M41, moved.M42, moved.M43, moved.M44 };
                    // Entries 0 to 11 hold the rotation part and must match to 1e-4; entries 12 to
                    // 15 are M41 to M44, the row holding the shift, and are allowed 0.5. The
                    // message names the entry, for example "M42" for i = 13.
                    for (int i = 0; i < 16; i++)
                        Assert.True(Math.Abs(m[i] - e[i]) < (i >= 12 ? 0.5f : 1e-4f), "M" + (i / 4 + 1) + (i % 4 + 1) + ": " + m[i] + " != " + e[i]);
                }
            }
            finally
            {
                done.Dispose(); main.Dispose();
                // Markers.Default is replaced by a new, empty list so that the six markers do not
                // reach later tests.
                melvania.processing.markers.Markers.Default = new melvania.processing.markers.Markers();   // the tabs' shared markers
                foreach (string f in new[] { a, b, a + ".tra", b + ".tra" }) File.Delete(f);
            }
        }

        /// <summary>
        /// A line of grid points is loaded and the Markers page's camera and view buttons are
        /// pressed with no marker picked; the camera position and the point the camera looks at
        /// must stay exactly as they were.
        /// </summary>
        [Fact]
        public void CameraAndViewToMarkerWithNoMarkerSelectedLeaveTheView()
        {
            EditPrefs();
            string fn = Path.Combine(Path.GetTempPath(), "grid-" + Guid.NewGuid().ToString("N") + ".xyz");
            using (var sw = new StreamWriter(fn))
                for (int x = -3; x <= 3; x++)
                    sw.WriteLine("{0} {1} {2}", x * 1000, 0, 5000);
            var main = new melvania.rs.DxMesh.DxEditMain { Size = new Size(900, 700) };
            try
            {
                Open(main);
                main.addfiles(new[] { fn });
                Application.DoEvents();
                DXControl dx = ((melvania.rs.DxMesh.DxEditControl)main.MdiChildren[0].Controls[0]).GetDxControl();
                var page = (ucMarkers3d)dx.DockingManager.GetToolWindow("Markers");
                Vector3 eye = dx.Scene.Camera.CameraPosition, look = dx.Scene.Camera.PointToLookAt;
                Press(page.Controls["m_btnCamera2Marker"]);
                Press(page.Controls["m_btnView2Marker"]);
                Assert.Equal(eye, dx.Scene.Camera.CameraPosition);
                Assert.Equal(look, dx.Scene.Camera.PointToLookAt);
            }
            finally { main.Dispose(); File.Delete(fn); }
        }

        /// <summary>
        /// The saved file is read back with ReadMeshFile and must hold the quad's 4 vertices and 2
        /// faces, with vertex 2 still at x = 1000 and z = 5000.
        /// </summary>
        [Fact]
        public void RalvivikEditSavesTheMeshOfATabAsANativeMeshFile()
        {
            EditPrefs();
            string fn = QuadMesh();
            string saved = Path.ChangeExtension(fn, ".saved.msh");
            var main = new melvania.rs.DxMesh.DxEditMain { Size = new Size(900, 700) };
            // the save dialog is given the file name and its Save button pressed
            var answer = new Timer { Interval = 200 };
            answer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f.GetType().Name == "DialogForm")
                    {
                        answer.Stop();
                        // Only the dialog's direct children of exactly type ComboBox are
                        // collected, not subclasses; the second of them takes the file name.
                        var boxes = new System.Collections.Generic.List<Control>();
                        foreach (Control c in f.Controls)
                            if (c.GetType() == typeof(ComboBox)) boxes.Add(c);
                        boxes[1].Text = saved;
                        foreach (Control c in f.Controls)
                            if (c is Button && c.Text == "Save") ((Button)c).PerformClick();
                        break;
                    }
            };
            try
            {
                Open(main);
                main.addfiles(new[] { fn });
                Application.DoEvents();
                answer.Start();
                // m_miSave is private; pressing it opens the save dialog that the timer fills in.
                Press(typeof(melvania.rs.DxMesh.DxEditMain).GetField("m_miSave", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(main));
                MeshPart[] parts;
                int rgb;
                using (var br = new BinaryReader(File.OpenRead(saved)))
                    Assert.True(ReadMeshFile.ReadMesh(br, out parts, out rgb));
                Assert.Equal(4, parts[0].NV);
                // The quad, written as one polygon of four indices, comes back as two faces.
                Assert.Equal(2, parts[0].NF);
                Assert.Equal(1000f, parts[0].V[2].X);
                Assert.Equal(5000f, parts[0].V[2].Z);
            }
            finally
            {
                // the mesh is closed first: the editor's idle handler would look for its file
                ((melvania.rs.DxMesh.DxEditControl)main.MdiChildren[0].Controls[0]).MeshProvider.ClearMeshs();
                answer.Dispose(); main.Dispose(); File.Delete(fn); File.Delete(saved);
            }
        }

        /// <summary>
        /// Multiresolution mode is switched on, the wheel takes one step down and the mode is
        /// switched off again; afterwards the mesh's first part must be a Direct3D Mesh again with
        /// both faces.
        /// </summary>
        [Fact]
        public void LeavingMultiresolutionModeGivesBackTheWholeMesh()
        {
            EditPrefs();
            string fn = QuadMesh();
            var main = new melvania.rs.DxMesh.DxEditMain { Size = new Size(900, 700) };
            try
            {
                Open(main);
                main.addfiles(new[] { fn });
                Application.DoEvents();
                var tab = (melvania.rs.DxMesh.DxEditControl)main.MdiChildren[0].Controls[0];
                // The editor's mesh object for the file is found by the file path that was given
                // to addfiles.
                var mesh = (melvania.dx.DxMeshProvider.BsMesh)tab.MeshProvider.GetMMI(fn).Instance;
                // Options > Multiresolution mode on, a wheel step down halves the faces, the mode off again
                tab.ToolStripMenuItem8_Click(null, EventArgs.Empty);
                // Here OnMouseWheel is looked up on Control and invoked on the tab; the delta of
                // -120 is one notch down.
                typeof(Control).GetMethod("OnMouseWheel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(tab, new object[] { new MouseEventArgs(MouseButtons.None, 0, 100, 100, -120) });
                Assert.Equal(1, mesh[0].NumberFaces);
                tab.ToolStripMenuItem8_Click(null, EventArgs.Empty);
                // IsType checks the exact type, so a subclass of Mesh would fail.
                Assert.IsType<Microsoft.DirectX.Direct3D.Mesh>(mesh[0]);
                Assert.Equal(2, mesh[0].NumberFaces);
            }
            finally
            {
                ((melvania.rs.DxMesh.DxEditControl)main.MdiChildren[0].Controls[0]).MeshProvider.ClearMeshs();
                main.Dispose(); File.Delete(fn);
            }
        }

        /// <summary>
        /// The matrix is flattened row by row, M11 to M44, the same order in which the merge test
        /// compares it and the .tra file is read.
        /// </summary>
        static float[] WM(melvania.rs.DxMesh.DxEditMain main, int tab, string key)
        {
            Matrix m = ((melvania.rs.DxMesh.DxEditControl)main.MdiChildren[tab].Controls[0]).MeshProvider.GetMMI(key).WM;
            return new[] { m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24, m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44 };
        }

        static float[] ReadTra(string fn)
        {
            // The file's text is trimmed and split on single spaces, and each value is parsed with
            // the invariant culture so that a '.' decimal point reads the same on any machine. Two
            // spaces in a row would give an empty value, which float.Parse rejects.
            return Array.ConvertAll(File.ReadAllText(fn).Trim().Split(' '), v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The walk is depth first: each control is yielded before its children, and its children
        /// before its next sibling.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> AllControls(Control c)
        {
            foreach (Control k in c.Controls)
            {
                yield return k;
                foreach (Control g in AllControls(k))
                    yield return g;
            }
        }

        /// <summary>
        /// GripAlign is looked up by name in the assembly of BoundBoxPPage. FindTransform is public
        /// and static, so it is invoked with a null target and false as its third argument; the
        /// tests expect it to return the matrix that carries the mov points onto the fix points.
        /// </summary>
        static Matrix FindTransform(Vector3[] fix, Vector3[] mov)
        {
            // RalvivikEdit's pick and bounding-box pages align a moved copy onto the fixed one with it
            var m = typeof(melvania.rs.DxMesh.BoundBoxPPage).Assembly.GetType("melvania.rs.DxMesh.GripAlign").GetMethod("FindTransform");
            return (Matrix)m.Invoke(null, new object[] { fix, mov, false });
        }

        /// <summary>
        /// fix is mov moved by a rotation of 0.7 rad about (1, 2, 3) and a shift of (1500, -800,
        /// 300). Three pairs must give back the whole matrix to the same tolerances as the merge
        /// test, and two pairs or one pair must still carry their points onto their partners.
        /// </summary>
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
            // Two pairs alone leave the turn about the line through them undetermined, so only the
            // two points themselves are checked.
            Assert.True((Vector3.TransformCoordinate(mov[0], m) - fix[0]).Length() < 0.5f);
            Assert.True((Vector3.TransformCoordinate(mov[1], m) - fix[1]).Length() < 0.5f);
            // one pair: the shift between them
            m = FindTransform(new[] { fix[2] }, new[] { mov[2] });
            // With one pair only a shift can be found, and it must match to 1e-3.
            Assert.True((Vector3.TransformCoordinate(mov[2], m) - fix[2]).Length() < 1e-3f);
        }

        /// <summary>
        /// Two lines of 5 points are made, the second 10000 further along x. Once the cloud is
        /// given the second enumerator, its bounds must run from 8000 to 12000 in x, not those of
        /// the first line.
        /// </summary>
        [Fact]
        public void ACloudGivenNewPointsReportsTheBoundsOfTheNewPoints()
        {
            var clouds = new Ver3Enum[2];
            for (int k = 0; k < 2; k++)
            {
                string fn = Path.Combine(Path.GetTempPath(), "grid-" + Guid.NewGuid().ToString("N") + ".xyz");
                using (var sw = new StreamWriter(fn))
                    for (int x = -2; x <= 2; x++)
                        sw.WriteLine("{0} {1} {2}", x * 1000 + k * 10000, 0, 5000);
                clouds[k] = new Ver3Enum(fn, 1, 0);
                File.Delete(fn);
            }
            var cloud = new PointCloud { VertexEnum = clouds[0] };
            norlania.lib.math.geom.VD3 min, max;
            Assert.True(cloud.GetBounds(out min, out max));
            // The third argument is the number of decimal places compared.
            Assert.Equal(-2000, min.X, 3);

            cloud.VertexEnum = clouds[1];
            Assert.True(cloud.GetBounds(out min, out max));
            Assert.Equal(8000, min.X, 3);
            Assert.Equal(12000, max.X, 3);
        }

        /// <summary>
        /// The view is aimed at the same corner twice, the second time while it already looks
        /// there; the up vector must come out as a number and of unit length.
        /// </summary>
        [Fact]
        public void AimingTheViewAgainAtThePointItLooksAtKeepsItsUpVector()
        {
            string fn = QuadMesh();
            var form = DxFormWithSettings();
            try
            {
                DXControl dx = ShowMesh(form, fn);
                // m_target is a private toolbar button; its click is raised through the protected
                // OnButtonClick of the toolbar that holds it.
                var target = (ToolBarButton)typeof(melvania.rs.DxMesh.DxForm).GetField("m_target", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
                // the toolbar's target button, then a click near the corner (1000, 1000, 5000) aims
                // the view at it; the second time the view already looks at that corner
                for (int i = 0; i < 2; i++)
                {
                    typeof(ToolBar).GetMethod("OnButtonClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(target.Parent, new object[] { new ToolBarButtonClickEventArgs(target) });
                    Click(dx, dx.Scene.ProjectPoint(new Vector3(990, 980, 5000), Matrix.Identity));
                    // After each aim the target button must no longer be pushed.
                    Assert.False(target.Pushed);
                }
                Vector3 up = dx.Scene.Camera.UpVector;
                // A sum is NaN if any of its parts is, so one check covers X, Y and Z.
                Assert.False(float.IsNaN(up.X + up.Y + up.Z), up.ToString());
                // The length must equal 1 to 3 decimal places.
                Assert.Equal(1, up.Length(), 3);
            }
            finally { form.Dispose(); File.Delete(fn); }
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

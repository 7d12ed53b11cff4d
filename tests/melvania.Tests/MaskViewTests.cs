// The mask editor (FMaskView, uc2DView, MaskView) on a scan picture.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using melvania.lib.Gen;
using melvania.lib.Layers;
using melvania.lib.MaskView;
using norlania.lib.math;
using norlania.lib.math.geom;
using Xunit;

namespace melvania.Tests
{
    /// <summary>A scan picture as the editor takes it: an amplitude layer "A" and the mask "User Mask".</summary>
    class ScanPicture : IMaskViewContent
    {
        /// <summary>
        /// One composite holds both the amplitude layer and the editable mask.
        /// </summary>
        readonly RGBComposite m_rgb;
        public ScanPicture(int nx, int ny)
        {
            // The value x*y + 1 is 1 along the left and bottom edges and rises to 1132 at (39, 29)
            // in a 40 × 30 picture.
            var amp = new MemS(nx, ny);
            for (int x = 0; x < nx; x++)
                for (int y = 0; y < ny; y++)
                    amp[x, y] = (short)(x * y + 1);
            m_rgb = new RGBComposite(nx, ny);
            m_rgb.AddILayer(new LayerA(amp, "A"), new Val2ColorConst(Color.Black, Color.Gray), 1);
            m_rgb.AddILayer(new LayerBoolEditable("User Mask", nx, ny), new Val2ColorConst(Color.Red), 0);
        }
        public IRGB BackGround { get { return m_rgb; } }
        /// <summary>
        /// The active mask is looked up by name on every call, so it follows ActiveMaskName to that
        /// layer's own BitMask.
        /// </summary>
        public BitMask ActiveMask { get { return GetILayer(ActiveMaskName).BitMask; } }
        public string ActiveMaskName { get; set; } = "User Mask";
        public double uvScale { get; set; }
        public Color ActiveMaskColor { get; set; } = Color.Red;
        public string ActiveBackGround { get; set; } = "A";
        public string SecondBackGround { get; set; }
        public string[] Masks { get { return m_rgb.Masks; } }
        public string[] BackGrounds { get { return m_rgb.BackGrounds; } }
        public bool UseNegative { get; set; }
        /// <summary>
        /// The move info is the named layer's value at the bitmap point, as text.
        /// </summary>
        public string OnMoveInfo(object obj, Point bmpPt, string vnam) { return GetValue(bmpPt.X, bmpPt.Y, vnam).ToString(); }
        public void SetColor(string name, IVal2Color ivc) { m_rgb.SetColorConvertor(name, ivc); }
        public IVal2Color GetColor(string name) { return m_rgb.GetColorConvertor(name); }
        /// <summary>
        /// Visibility changes are ignored and every layer reports itself visible.
        /// </summary>
        public void SetVisible(string name, bool vis) { }
        public bool GetVisible(string name) { return true; }
        public ILayer GetILayer(string name) { return m_rgb.GetILayer(name); }
        public void SetMask(BitMask msk, string name) { ((LayerBoolEditable)GetILayer(name)).SetMask(msk); }
        public double GetValue(int x, int y, string layer) { return GetILayer(layer).Array.GetDouble(x, y); }
        public void AddILayer(ILayer il, IVal2Color ivc) { m_rgb.AddILayer(il, ivc, 1); }
        /// <summary>
        /// These projection members throw NotSupportedException, and the tests below use only 2D
        /// mask editing.
        /// </summary>
        public double[] MinMax(string name) { throw new NotSupportedException(); }
        /// <summary>
        /// Pixel and picture coordinates are the same, so GetIX(GetX(x)) gives back x.
        /// </summary>
        public double GetX(int x) { return x; }
        public double GetY(int y) { return y; }
        public int GetIX(double x) { return (int)x; }
        public int GetIY(double y) { return (int)y; }
        public bool ToProj(ref VD3 pt, out VD3 res) { throw new NotSupportedException(); }
        public bool FromProj(ref VD3 prj, out VD3 pt) { throw new NotSupportedException(); }
        public bool GetPoint(int ix, int iy, double d, out VD3 pt) { throw new NotSupportedException(); }
        public bool GetPointSph(int ix, int iy, double d, out VD3 pt) { throw new NotSupportedException(); }
        public bool From3DTo2dF(ref VD3 pt3d, out VD2 pt2d) { throw new NotSupportedException(); }
        public bool FromSphTo2dF(ref VD3 pt3d, out VD2 pt2d) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// xUnit does not run tests in parallel within one collection, so the forms here never run at
    /// the same time.
    /// </summary>
    [Collection("Windows Forms")]
    public class MaskViewTests
    {
        /// <summary>
        /// Each event is a single click with no wheel delta.
        /// </summary>
        static MouseEventArgs At(Point p, MouseButtons b = MouseButtons.Left) { return new MouseEventArgs(b, 1, p.X, p.Y, 0); }

        /// <summary>A drag with the view's tool through the given screen points.</summary>
        static void Drag(MaskView v, Tool t, MouseButtons b, params Point[] pts)
        {
            // The tool is made active and then fed the events directly, without real mouse
            // messages. DoEvents then lets pending messages, such as repaints, run.
            v.SetActiveTool(t);
            t.OnDragStart(v, At(pts[0], b));
            for (int i = 1; i < pts.Length; i++)
                t.OnMouseMove(v, At(pts[i], b));
            t.OnDragStop(v);
            Application.DoEvents();
        }

        /// <summary>Mask pixel at picture point (x, y); mask row 0 is the picture's bottom row.</summary>
        static bool At(BitMask m, int x, int y) { return m[x, m.NY - 1 - y]; }

        [Fact]
        public void ToolsChangeTheMaskAsDrawnAndTheMaskSavesAndLoads()
        {
            var pic = new ScanPicture(40, 30);
            var pars = new MaskViewParams();
            pars.Backgrounds.BgLayer = "A";
            pars.Backgrounds.Background = new[] { new MaskViewParamsBackgroundsBackground {
                BedName = "A", MaxValue = 1000, Step = 1, MinColor = Color.Black.ToArgb(), MaxColor = Color.White.ToArgb() } };
            pars.Masks.Mask = new[] { new MaskViewParamsMasksMask { BedName = "User Mask", Color = Color.Red.ToArgb() } };
            pars.Masks.ActiveMaskLayer = "User Mask";
            var f = new FMaskView(pars);
            try
            {
                f.SetContent(pic);
                f.Show();
                Application.DoEvents();
                MaskView v = f.View;
                // At zoom 1 with no scroll, screen points equal picture pixels, so the drag points
                // below are pixel positions.
                v.Zoom = 1;
                v.AutoScrollPosition = Point.Empty;
                BitMask m = v.Edt;
                // The editor edits the content's own mask object, so tool results can be read
                // through m.
                Assert.Same(pic.ActiveMask, m);
                Assert.Equal(new Size(40, 30), v.BmpSize);

                // The box from (2, 2) to (6, 5) sets x 2..5 and y 2..4; the end point itself stays
                // clear.
                Drag(v, v.GetTool("box"), MouseButtons.Left, new Point(2, 2), new Point(6, 5));
                Assert.True(At(m, 2, 2) && At(m, 5, 4));
                Assert.False(At(m, 6, 4) || At(m, 5, 5) || At(m, 1, 2));

                // The lasso square 10..16 by 2..8 sets x 10..15 and y 2..7, leaving its far edge
                // clear.
                Drag(v, v.GetTool("lasso"), MouseButtons.Left, new Point(10, 2), new Point(16, 2), new Point(16, 8), new Point(10, 8));
                Assert.True(At(m, 10, 2) && At(m, 15, 7));
                Assert.False(At(m, 16, 8) || At(m, 9, 5));

                // right-click fill clears the set area under the point: the box, not the lasso's square
                Drag(v, v.GetTool("fill"), MouseButtons.Right, new Point(3, 3));
                Assert.False(At(m, 2, 2) || At(m, 5, 4));
                Assert.True(At(m, 12, 5));
                // left-click fill sets the clear area around the square
                Drag(v, v.GetTool("fill"), MouseButtons.Left, new Point(30, 20));
                // After this fill every asserted pixel is set, the corners included.
                Assert.True(At(m, 0, 0) && At(m, 39, 29) && At(m, 12, 5));
                // a right-button lasso clears what it encloses
                Drag(v, v.GetTool("lasso"), MouseButtons.Right, new Point(10, 2), new Point(16, 2), new Point(16, 8), new Point(10, 8));
                Assert.False(At(m, 10, 2) || At(m, 15, 7));
                // Pixels on the far edge and outside the square stay set from the fill.
                Assert.True(At(m, 16, 8) && At(m, 9, 5));

                Point grip = Point.Empty;
                ((GripTool)v.GetTool("scanner to point")).Action = (s, e) => grip = (Point)s;
                Drag(v, v.GetTool("scanner to point"), MouseButtons.Left, new Point(7, 9));
                Assert.Equal(new Point(7, 9), grip);

                var corners = new CornerTool2(3, 1);
                int found = 0;
                corners.OnCornerFound = (view, ct) => found++;
                corners.OnCornerClear = (view, ct, i) => found--;
                v.AddTool("corners", corners);
                Drag(v, corners, MouseButtons.Left, new Point(4, 4));
                Drag(v, corners, MouseButtons.Left, new Point(20, 4));
                // The right click at (21, 5) is one pixel from (20, 4) in each direction and
                // removes that corner. The count drops back to 1, and only (4, 4) remains.
                Drag(v, corners, MouseButtons.Right, new Point(21, 5));
                Assert.Equal(1, found);
                Assert.Equal(new object[] { new Point(4, 4) }, corners.m_pts.ToArray());

                // The stream is rewound before Load, then every pixel is compared.
                var ms = new MemoryStream();
                m.Save(new BinaryWriter(ms));
                ms.Position = 0;
                BitMask back = BitMask.Load(new BinaryReader(ms));
                for (int x = 0; x < 40; x++)
                    for (int y = 0; y < 30; y++)
                        Assert.Equal(m[x, y], back[x, y]);
            }
            finally { f.Close(); }
        }

        /// <summary>
        /// These settings match the first test's: background "A" up to 1000, and "User Mask" active
        /// in red.
        /// </summary>
        static MaskViewParams EditorParams()
        {
            var pars = new MaskViewParams();
            pars.Backgrounds.BgLayer = "A";
            pars.Backgrounds.Background = new[] { new MaskViewParamsBackgroundsBackground {
                BedName = "A", MaxValue = 1000, Step = 1, MinColor = Color.Black.ToArgb(), MaxColor = Color.White.ToArgb() } };
            pars.Masks.Mask = new[] { new MaskViewParamsMasksMask { BedName = "User Mask", Color = Color.Red.ToArgb() } };
            pars.Masks.ActiveMaskLayer = "User Mask";
            return pars;
        }

        [Fact]
        public void OpeningAndClosingTheEditorKeepsTheSavedActiveMask()
        {
            var pars = EditorParams();
            var f = new FMaskView(pars);
            f.SetContent(new ScanPicture(40, 30));
            f.Show();
            Application.DoEvents();
            f.Close();
            // Closing the form must leave the active mask name in the settings unchanged.
            Assert.Equal("User Mask", pars.Masks.ActiveMaskLayer);
        }

        [Fact]
        public void TheEditorOpensFromSettingsWithTheToolbarOff()
        {
            var pars = EditorParams();
            // With the toolbar off, the editor must still bind the content's own mask.
            pars.ShowToolbar = false;
            var pic = new ScanPicture(40, 30);
            var f = new FMaskView(pars);
            try
            {
                f.SetContent(pic);
                f.Show();
                Application.DoEvents();
                Assert.Same(pic.ActiveMask, f.View.Edt);
            }
            finally { f.Close(); }
        }
    }
}

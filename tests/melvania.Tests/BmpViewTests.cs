// BmpView shows a scan bitmap with zoom in/out, zoom window and brightness.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BmpView;
using Xunit;

namespace melvania.Tests
{
    /// <summary>
    /// xUnit runs test classes that share this collection name one after another, so these form
    /// tests never run in parallel with the others in it.
    /// </summary>
    [Collection("Windows Forms")]
    public class BmpViewTests
    {
        [Fact]
        public void ShowsTheIntensityMapZoomsAndChangesBrightness()
        {
            var form = new Form { Size = new Size(640, 480) };
            var tsc = new ToolStripContainer { Dock = DockStyle.Fill };
            form.Controls.Add(tsc);
            // The view puts its tool bar into the container's top panel, which is where the
            // buttons are looked up below.
            var view = new ucBmpView(tsc.TopToolStripPanel, 16) { Dock = DockStyle.Fill };
            tsc.ContentPanel.Controls.Add(view);
            try
            {
                form.Show();
                // Lets the shown form handle its pending messages before the view gets content.
                Application.DoEvents();
                // Each column x holds 50 * x, so column 20 has 1000, column 60 has 3000, and
                // column 79 has 3950.
                var map = new short[80, 60];
                for (int x = 0; x < 80; x++)
                    for (int y = 0; y < 60; y++)
                        map[x, y] = (short)(50 * x);
                view.SetContent(map);
                Application.DoEvents();
                MainBmpViewControl main = view.MainView;
                Assert.Equal(new Size(80, 60), main.BmpSize);
                // intensity grows with x; the map's row 0 is the bitmap's bottom row
                Color dim = main.Background.GetPixel(20, 59);
                // Compares column 60 (3000) with column 20 (1000) on opposite bitmap rows, so only
                // the x gradient decides the result.
                Assert.True(main.Background.GetPixel(60, 0).R > dim.R);

                ToolStrip bar = tsc.TopToolStripPanel.Controls.OfType<ToolStrip>().First();
                // Finds a button by its tool tip; First throws if no item has that text.
                Func<string, ToolStripItem> btn = tip => bar.Items.Cast<ToolStripItem>().First(i => i.ToolTipText == tip);
                btn("Brightness +").PerformClick();
                Assert.True(main.Background.GetPixel(20, 59).R > dim.R);
                btn("Brightness -").PerformClick();
                // One step up and one down must restore the exact colour, not just a close one.
                Assert.Equal(dim, main.Background.GetPixel(20, 59));

                Assert.Equal(1.0, main.Zoom);
                btn("Zoom In").PerformClick();
                // The expected zooms fit 1.5 per step: 1 to 1.5 on zooming in, then back to 1 and
                // on to 2/3.
                Assert.Equal(1.5, main.Zoom);
                btn("Zoom Out").PerformClick();
                btn("Zoom Out").PerformClick();
                // Checked to 6 decimals because 2/3 is not exact in a double.
                Assert.Equal(2.0 / 3, main.Zoom, 6);

                btn("zoom window").PerformClick();
                var tool = (BoxTool)main.GetActiveTool();
                // Drives the box tool with made-up mouse events, a left drag from (10,10) to
                // (30,20).
                tool.OnDragStart(main, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                tool.OnMouseMove(main, new MouseEventArgs(MouseButtons.Left, 1, 30, 20, 0));
                tool.OnDragStop(main);
                Rectangle r = tool.Rect;
                Assert.Equal(30, r.Width);
                // the box fills the view; the zoom panel then takes the nearest zoom step
                double fit = Math.Min((double)main.Parent.Width / r.Width, (double)main.Parent.Height / r.Height);
                // Half steps of log2: for a fit of 4, 2 * 2 + 5 gives zoom index 9, then turned
                // back into a zoom factor.
                Assert.Equal(BmpViewControl.ZoomToDouble((int)Math.Round(Math.Log(fit, 2) * 2 + 5)), main.Zoom, 6);
            }
            finally { form.Close(); }
        }

        [Fact]
        public void AScanLineHandedOverOnTheWindowsOwnThreadShowsInThePicture()
        {
            // as the client's 2D tab: the picture made empty, then a line arrives on the UI thread
            InView(view =>
            {
                view._CreateBmp(80, 60);
                // Fills only column 40 with intensity 2000 across all 60 rows, so column 39 stays
                // empty.
                view.SetScanLine(40, Enumerable.Repeat((short)2000, 60).ToArray());
                view.PRefresh();
                Bitmap bmp = view.MainView.Background;
                Assert.NotEqual(bmp.GetPixel(39, 30), bmp.GetPixel(40, 30));
            });
        }

        [Fact]
        public void PointsWithoutIntensityShowCyan()
        {
            InView(view =>
            {
                var map = new short[80, 60];
                // -1 marks a point with no intensity.
                map[10, 20] = -1;
                view.SetContent(map);
                // Rows are flipped: map row 20 of 60 lands on bitmap row 60 - 1 - 20 = 39.
                Color c = view.MainView.Background.GetPixel(10, 39);
                // ToArgb compares only the colour values and ignores how each Color was made.
                Assert.Equal(Color.FromArgb(0, 255, 255).ToArgb(), c.ToArgb());
            });
        }

        [Fact]
        public void AnEmptyPictureIsReportedAndTheNextPictureShows()
        {
            InView(view =>
            {
                view._CreateBmp(80, 60);
                // ThrowsAny also accepts exceptions derived from ArgumentException.
                Assert.ThrowsAny<ArgumentException>(() => view._CreateBmp(0, 60));
                var map = new short[40, 30];
                map[10, 20] = -1;
                view.SetContent(map);
                Assert.Equal(new Size(40, 30), view.MainView.BmpSize);
                // In the 30-row map, row 20 lands on bitmap row 30 - 1 - 20 = 9.
                Assert.Equal(Color.FromArgb(0, 255, 255).ToArgb(), view.MainView.Background.GetPixel(10, 9).ToArgb());
            });
        }

        // the view on its tool strip container in a shown form, as the programs place it
        static void InView(Action<ucBmpView> body)
        {
            var form = new Form { Size = new Size(640, 480) };
            var tsc = new ToolStripContainer { Dock = DockStyle.Fill };
            form.Controls.Add(tsc);
            var view = new ucBmpView(tsc.TopToolStripPanel, 16) { Dock = DockStyle.Fill };
            tsc.ContentPanel.Controls.Add(view);
            try
            {
                form.Show();
                // Unlike the first test, the body runs without a DoEvents call after Show.
                body(view);
            }
            finally { form.Close(); }
        }
    }
}

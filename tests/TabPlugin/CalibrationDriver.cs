// The Calibration tab on the scans of a folder, each loaded through the program's command queue
// and the tab's button pressed (the markers base and the panel's switches come from the
// preferences): room/room.c3d Calibrate Deflection, zph/room.c3d Calibrate Zero Phase, top/top.c3d
// the primary calibration with AutoCalibration off (its wizard: AX and Finish done, the other steps
// skipped, the operator pointing at the two brightest spots of the picture), board/board.c3d
// processed, then Calibrate Amplitude with the target's middle marked as its plane. Questions
// whether to register a new parameter file are answered No, the message that one was registered
// OK. Each scan reports its folder, then the steps and titles of the dialogs answered.
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using melvania.lib.MaskView;
using RalvivikExpressLite;

namespace TabPlugin
{
    class CalibrationDriver : Driver
    {
        public CalibrationDriver(Form main, string folder, string report) : base(main, report)
        {
            Calibrate(Path.Combine(folder, "room", "room.c3d"), "Calibrate Deflection");
            Calibrate(Path.Combine(folder, "zph", "room.c3d"), "Calibrate Zero Phase");
            Calibrate(Path.Combine(folder, "top", "top.c3d"), "AX, Reflection Marker, Pan Direction");
            Calibrate(Path.Combine(folder, "board", "board.c3d"), "Calibrate Amplitude");
            Step(() =>
            {
                Report("done");
                return Later(() => m_main.Close());
            });
        }

        /// <summary>
        /// Loads the scan (and processes it for the amplitude calibration), presses the button once
        /// the tab has the scan, answers the dialogs until none is left.
        /// </summary>
        void Calibrate(string scan, string button)
        {
            bool process = button == "Calibrate Amplitude";
            Step(() =>
            {
                SscanMain.PutCommand(new CmdArg(SELCMD.LOADSCAN, scan));
                if (process)
                    SscanMain.PutCommand(new CmdArg(SELCMD.PROCESS));
                return true;
            });
            Step(() =>
            {
                TabPage tab = Controls(m_main).OfType<TabPage>().First(p => p.Text == "Calibration");
                Control calibration = tab.Controls[0];
                string path = (string)calibration.GetType().GetField("m_ScanPath", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(calibration);
                Button b = Controls(tab).OfType<Button>().First(x => x.Text == button);
                if (path != Path.GetDirectoryName(scan) + Path.DirectorySeparatorChar || !b.Enabled)
                    return false;
                ((TabControl)tab.Parent).SelectedTab = tab;
                Controls(tab).OfType<CheckBox>().First(c => c.Text == "AutoCalibration").Checked = button != "AX, Reflection Marker, Pan Direction";
                Report(Path.GetFileName(Path.GetDirectoryName(scan)));
                return Later(() => b.PerformClick());
            });
            bool answered = false;
            Step(() =>
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x != m_main && x.Modal);
                if (f == null)
                    return answered;
                Label step = Controls(f).OfType<Label>().FirstOrDefault(l => l.Text.StartsWith("Step "));
                if (f.Text == "Point at the markers")
                    PointAtBrightSpots((FMaskView)f);
                if (f.Text == "Mark the planes")
                    MarkTheMiddle((FMaskView)f);
                if (Answer(step == null ? (f.Text == "Register ZENDENIX?" ? "No" : "OK") : step.Text == "Step 1" || step.Text == "Step 4" ? "Ok" : "Skip"))
                    Report(step == null ? m_dialog : step.Text);
                answered = step == null && !(f is FMaskView);
                return false;
            });
        }

        /// <summary>
        /// The operator's clicks on the picture: the centres of the two largest clusters of pixels
        /// of at least half the brightest amplitude.
        /// </summary>
        static void PointAtBrightSpots(FMaskView f)
        {
            int nx = f.View.BmpSize.Width, ny = f.View.BmpSize.Height;
            double max = 0;
            for (int x = 0; x < nx; x++)
                for (int y = 0; y < ny; y++)
                    max = System.Math.Max(max, f.Content.GetValue(x, y, "A"));
            var cl = new System.Collections.Generic.List<double[]>();   // sum x, sum y, count
            for (int x = 0; x < nx; x++)
                for (int y = 0; y < ny; y++)
                {
                    if (f.Content.GetValue(x, y, "A") < max / 2) continue;
                    var c = cl.Find(k => System.Math.Abs(k[0] / k[2] - x) < 100 && System.Math.Abs(k[1] / k[2] - y) < 100);
                    if (c == null) cl.Add(c = new double[3]);
                    c[0] += x; c[1] += y; c[2]++;
                }
            // the picture's rows from the top
            foreach (double[] c in cl.OrderByDescending(k => k[2]).Take(2))
                ((GripTool)f.View.GetTool("scanner to point")).Action(new System.Drawing.Point((int)System.Math.Round(c[0] / c[2]), ny - 1 - (int)System.Math.Round(c[1] / c[2])), null);
        }

        /// <summary>
        /// The operator's plane on the picture of the amplitude target: the middle half of its width
        /// and 40 % of its height, inside the target's crosses.
        /// </summary>
        static void MarkTheMiddle(FMaskView f)
        {
            var m = f.Content.ActiveMask;
            for (int x = m.NX / 4; x < m.NX * 3 / 4; x++)
                for (int y = m.NY * 3 / 10; y < m.NY * 7 / 10; y++)
                    m[x, y] = true;
        }
    }
}

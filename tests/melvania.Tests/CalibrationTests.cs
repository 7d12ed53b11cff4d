// Calibration (034) on a synthetic calibration room: spheres and checkerboard probes at known
// places around a scanner whose mirror index is off by a known angle.
using System;
using System.IO;
using System.Linq;
using melvania.CorrLib;
using melvania.lib.Gen;
using melvania.lib.RelPRV;
using melvania.processing.mflib.helper;
using melvania.scanProc.calibrationLib;
using Xunit;

namespace melvania.Tests
{
    public class CalibrationTests
    {
        /// <summary>Mirror index error of the scanner the room scan is made with (arc seconds).</summary>
        const double MirrErr = 300;

        static CalibrationParams Params(string mrk)
        {
            // as the calibration panel sets them, without the linear and pan encoder terms
            return new CalibrationParams
            {
                MarkerFileName = mrk, AutoCalibration = true, FourierCalibr = true,
                CalibrateLinear = false, CalibratePanEncoder = false, MarkerQualLimit = 0.60,
            };
        }

        /// <summary>
        /// The automatic calibration as its program hosts it, logging to the folder's log; the
        /// program version line is left out, as the test runner's domain has no entry assembly.
        /// </summary>
        class FolderCalibration : CalibrateInFolder
        {
            public FolderCalibration(string dir, string zen, CalibrationParams par, string drifts) : base(dir, zen, par, drifts) { }

            protected override void OpenLogWin()
            {
                m_svLogWin = LogWin.Default;
                var w = new StreamWriter(Path.Combine(m_dir, "CLog.log"));
                LogWin.Default = new LogWin(w, w);
            }
        }

        [Fact]
        public void DeflectionCalibrationInFolderFindsTheMirrorIndexError()
        {
            string dir = Path.Combine(Path.GetTempPath(), "calib-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string c3d = Path.Combine(dir, "room.c3d"), zen = Path.Combine(dir, "TS4711_007.zendenix");
                string mrk = Path.Combine(dir, "room_base.mrk"), drifts = Path.Combine(dir, "Drifts");
                SyntheticScan.WriteRoom(c3d, MirrErr);
                SyntheticScan.WriteRoomBase(mrk);
                File.Copy(SyntheticScan.ZendenixPath, zen);

                var cf = new FolderCalibration(dir, zen, Params(mrk), drifts) { CalibReportPattern = null };
                cf.CalibrateMain(c3d, true, false, true);
                cf.SaveRecordLine(cf.GetNewZENDENIXName(), cf.Err3D, -1);
                string corrected, report = "";
                cf.Close(out corrected, ref report);
                string reportFile = CalibrateInFolder.SaveReport(report, dir);

                // The corrected parameter file takes the mirror index error and records the step.
                var prv = new RelPrvContent(corrected, false);
                var defl = (SphericalRayDeflector)MFHelper.ReadConfig(prv, SyntheticScan.Configuration).Deflector;
                Assert.InRange(defl.GetAX(), MirrErr - 3, MirrErr + 3);
                Assert.Contains(prv.Content.History.Item, i => i.OperationEpisodeID == "Calibrate_Deflection");
                // The markers are where the base puts them: the zero phase hardly moves.
                int phz = prv.Content.Corrections.CPhaseInfoGroup.First(p => p.FreqTypeKey == "FH0" && p.OpModeKey == "HQ").PhZ;
                Assert.InRange(phz, 120 - 200, 120 + 200);

                // The report, the unit history and the statistics beside the scan.
                string text = File.ReadAllText(reportFile);
                Assert.Contains("Deflection Calibration: " + c3d, text);
                Assert.Contains("Err3D=", text);
                CalibrationHistory hist = CalibHist.ReadHistory(Path.Combine(drifts, "TS-4711.xml"));
                Assert.Equal("TS4711_007", hist.Record.Single().src);
                Assert.True(cf.Err3D < 50, $"Err3D {cf.Err3D:F0} µm");
                Assert.True(File.Exists(Path.Combine(dir, "defl_room.csv")));
            }
            finally { Directory.Delete(dir, true); }
        }

        /// <summary>
        /// A unit history that cannot be read (here one cut off while it was written) is left as
        /// it is when a calibration adds its record line, and the report says so.
        /// </summary>
        [Fact]
        public void RecordLineLeavesAnUnreadableUnitHistoryAsItIs()
        {
            string dir = Path.Combine(Path.GetTempPath(), "calib-" + Guid.NewGuid().ToString("N"));
            string drifts = Path.Combine(dir, "Drifts"), hist = Path.Combine(drifts, "TS-4711.xml");
            Directory.CreateDirectory(drifts);
            try
            {
                string zen = Path.Combine(dir, "TS4711_007.zendenix");
                File.Copy(SyntheticScan.ZendenixPath, zen);
                const string cut = "<?xml version=\"1.0\"?>\n<CalibrationHistory id=\"TS-4711\" lastrprnumber=\"7\">\n  <Record";
                File.WriteAllText(hist, cut);

                var cf = new FolderCalibration(dir, zen, Params(null), drifts);
                string corrected, report = "";
                try { cf.SaveRecordLine(cf.GetNewZENDENIXName(), 20, -1); }
                finally { cf.Close(out corrected, ref report); }

                Assert.Contains("Can't save XML!", report);
                Assert.Equal(cut, File.ReadAllText(hist));
            }
            finally { Directory.Delete(dir, true); }
        }

        /// <summary>
        /// The operator of the primary calibration: points at the images of the top marker, the
        /// two largest clusters of bright pixels of the view.
        /// </summary>
        static int[,] PointAtTopMarker(norlania.lib.math.geom.RSPadCS view)
        {
            var A = (norlania.lib.math.MemS)view.RSP.GetBedArray("A");
            int max = 0;
            for (int x = 0; x < A.NX; x++)
                for (int y = 0; y < A.NY; y++)
                    max = Math.Max(max, (int)A[x, y]);
            var cl = new System.Collections.Generic.List<double[]>();   // sum x, sum y, count
            for (int x = 0; x < A.NX; x++)
                for (int y = 0; y < A.NY; y++)
                {
                    if (A[x, y] < max / 2) continue;
                    var c = cl.Find(k => Math.Abs(k[0] / k[2] - x) < 100 && Math.Abs(k[1] / k[2] - y) < 100);
                    if (c == null) cl.Add(c = new double[3]);
                    c[0] += x; c[1] += y; c[2]++;
                }
            cl.Sort((p, q) => q[2].CompareTo(p[2]));
            var r = new int[Math.Min(2, cl.Count), 2];
            for (int i = 0; i < r.GetLength(0); i++)
            {
                r[i, 0] = (int)Math.Round(cl[i][0] / cl[i][2]);
                r[i, 1] = (int)Math.Round(cl[i][1] / cl[i][2]);
            }
            return r;
        }

        [Fact]
        public void PrimaryCalibrationOnTheCalibrationPanelSetsTheMirrorIndex()
        {
            string dir = Path.Combine(Path.GetTempPath(), "calib-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "proj"));
            try
            {
                string c3d = Path.Combine(dir, "top.c3d"), zen = Path.Combine(dir, "TS4711_007.zendenix");
                SyntheticScan.WriteTop(c3d, 1800);
                File.Copy(SyntheticScan.ZendenixPath, zen);
                // as the panel does: the scan's project, a calibrator on its scene, the wizard
                var h = new MFHelper();
                h.Init(c3d, zen, Path.Combine(dir, "proj"));
                h.InitScene();
                var calibr = new Calibrator(h.Scene, new CalibrationParams { AutoCalibration = false })
                {
                    AskMarkers = PointAtTopMarker, Operator = "Tester", Workplace = "Bench",
                };
                string corrected = Path.Combine(dir, "TS4711_008.zendenix");
                var steps = new System.Collections.Generic.List<string>();
                calibr.PrimaryCalibration(lines =>
                {
                    steps.Add(lines[1]);
                    return lines[0] == "Step 1" || lines[0] == "Step 4" ? CalibrationWizardResult.PROCESS : CalibrationWizardResult.SKIP;
                }, corrected);
                calibr.Close();
                h.Close();

                Assert.Equal(new[] { "Correct AX", "Select Reflective Markers", "Select PanInverted", "All Done" }, steps);
                var prv = new RelPrvContent(corrected, false);
                var defl = (SphericalRayDeflector)MFHelper.ReadConfig(prv, SyntheticScan.Configuration).Deflector;
                Assert.InRange(defl.GetAX(), 1800 - 30, 1800 + 30);
                Assert.Contains(prv.Content.History.Item, i => i.OperationEpisodeID == "Calibrate_AX" && i.OperatorID == "Tester" && i.WorkPlace == "Bench");
                Assert.True(File.Exists(Path.Combine(dir, "ax_top.cor")));
            }
            finally { Directory.Delete(dir, true); }
        }

        /// <summary>
        /// Step 2 of the primary calibration: the operator sets markers on the view (here on the
        /// two images of the top marker), and the corrected parameter file takes them.
        /// </summary>
        [Fact]
        public void PrimaryCalibrationSetsTheReflectiveMarkersTheOperatorChose()
        {
            string dir = Path.Combine(Path.GetTempPath(), "calib-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "proj"));
            try
            {
                string c3d = Path.Combine(dir, "top.c3d"), zen = Path.Combine(dir, "TS4711_007.zendenix");
                SyntheticScan.WriteTop(c3d, 0);
                File.Copy(SyntheticScan.ZendenixPath, zen);
                var h = new MFHelper();
                h.Init(c3d, zen, Path.Combine(dir, "proj"));
                h.InitScene();
                var expected = new System.Collections.Generic.List<double>();
                var calibr = new Calibrator(h.Scene, new CalibrationParams { AutoCalibration = false })
                {
                    AskMarkers = view =>
                    {
                        int[,] p = PointAtTopMarker(view);
                        for (int i = 0; i < 2; i++)
                        {
                            double u, v;
                            norlania.lib.math.geom.ScanRect.GetUVDeg(view.CS.ScanRectData, p[i, 0], p[i, 1], out u, out v);
                            expected.Add(v * 3600);
                        }
                        return p;
                    },
                };
                string corrected = Path.Combine(dir, "TS4711_008.zendenix");
                calibr.PrimaryCalibration(lines => lines[0] == "Step 2" || lines[0] == "Step 4" ? CalibrationWizardResult.PROCESS : CalibrationWizardResult.SKIP, corrected);
                calibr.Close();
                h.Close();

                // The mirror angles of the points set go into the corrected parameter file as the
                // marker angles (arc seconds).
                expected.Sort();
                var defl = (SphericalRayDeflector)MFHelper.ReadConfig(new RelPrvContent(corrected, false), SyntheticScan.Configuration).Deflector;
                int[] angles = defl.GetMarkerAngles();
                Assert.NotNull(angles);
                Assert.Equal(2, angles.Length);
                for (int i = 0; i < 2; i++)
                    Assert.InRange(angles[i], expected[i] - 2, expected[i] + 2);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void AmplitudeCalibrationInFolderFindsTheAmplitudeDependentRangeError()
        {
            string dir = Path.Combine(Path.GetTempPath(), "calib-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string c3d = Path.Combine(dir, "board.c3d"), zen = Path.Combine(dir, "TS4711_007.zendenix");
                string mrk = Path.Combine(dir, "board.mrk"), drifts = Path.Combine(dir, "Drifts");
                // the scanner measures 2 mm too long at amplitude 0, falling by 2 mm every 7000
                SyntheticScan.WriteBoard(c3d, amp => 2000 * (1 - amp / 7000));
                SyntheticScan.WriteBoardMarkers(mrk);
                File.Copy(SyntheticScan.ZendenixPath, zen);

                var cf = new FolderCalibration(dir, zen, new CalibrationParams { AmpMarkerFileName = mrk }, drifts);
                var pics = new System.Collections.Generic.List<string>();
                cf.CalibrateAmpCorr(c3d, pics);
                string corrected, report = "";
                cf.Close(out corrected, ref report);

                // The corrected parameter file takes the amplitude correction of the fine frequency:
                // it rises by 2000 µm from amplitude 3000 to 10000, and the step is in its history.
                var prv = new RelPrvContent(corrected, false);
                RayInfoEx rays = MFHelper.ReadConfig(prv, SyntheticScan.Configuration);
                ACorrStruct ac = rays.Corrector(rays.GetFreqNumber("0.FH0")).ACorr;
                Assert.InRange(ac.GetCorr(10000) - ac.GetCorr(3000), 1900, 2100);
                Assert.Contains(prv.Content.History.Item, i => i.OperationEpisodeID == "AmpDependency");
                // The correction file, the table and the pictures beside the scan, the report.
                Assert.Contains(Path.Combine(dir, "am_board.cor"), pics);
                Assert.True(pics.All(File.Exists));
                Assert.Contains("Deviation after AmpCorr:", report);
                Assert.True(File.Exists(Path.Combine(drifts, "AmpCalibErrors.csv")));
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void DistanceTableOfTargetsWithinHalfAMetreIsFilled()
        {
            // range errors (µm) of targets between 5.0 m and 5.3 m, as the deflection calibration
            // gathers them when it calibrates the distance-distance table
            var pts = new double[7, 2];
            for (int i = 0; i < 7; i++)
            {
                pts[i, 0] = 5000000 + 50000 * i;
                pts[i, 1] = 100;
            }
            int[] tbl = HelpDistDist.FillDDTbl(pts, 7, 0, 51000);
            Assert.Equal(5300000 / 51000 + 1, tbl.Length);
            Assert.InRange(tbl[tbl.Length - 1], 90, 110);
        }
    }
}

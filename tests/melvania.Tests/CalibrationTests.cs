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
    }
}

// The program ProcessScans (052 nsProcessScans): its command interpreter
// ProcScanHelper on BsProcessApi.ProcScanInt, started with arguments and with typed commands, and
// its post-align stage, on synthetic scans of a wall with checkerboard markers (SyntheticScan).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using melvania.processing.markers.io;
using norlania.lib.math.geom;
using Xunit;

namespace melvania.Tests
{
    public class ProcessScansTests : IDisposable
    {
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "ps-" + Guid.NewGuid().ToString("N"));
        public ProcessScansTests() { Directory.CreateDirectory(m_dir); }
        public void Dispose() { Directory.Delete(m_dir, true); }
        string F(string name) { return Path.Combine(m_dir, name); }

        /// <summary>The part of the wall around the markers.</summary>
        const string Areas = "-areas:76:104:76:104";
        const double WallX = SyntheticScan.WallX;

        /// <summary>A survey of the markers elsewhere: the wall turned 30 degrees and moved.</summary>
        internal static readonly Matr T = new Matr(Math.PI / 6, new VD3(0, 0, 1), new VD3(1e6, 2e6, 3e5));

        string Scan()
        {
            SyntheticScan.Write(F("chk.c3d"), true);
            return F("chk.c3d");
        }

        /// <summary>The marker centres placed on the wall, in the scanner's frame (µm).</summary>
        internal static IEnumerable<VD3> Placed()
        {
            return SyntheticScan.Markers.Select(m => new VD3(WallX, m[0], m[1]));
        }

        /// <summary>Writes the base: the placed markers as the survey T sees them.</summary>
        internal static void WriteBase(string file)
        {
            MarkerIO.Save(Placed().Select((p, i) => { VD3 q = T.Apply(ref p); return new MarkerAA("B" + i, q.X, q.Y, q.Z, MarkerType.Rectangular); }).ToList(), file, 1, null);
        }

        /// <summary>The markers of the file lie (3 cm) on the placed centres brought by where.</summary>
        internal static void MarkersAt(string file, Func<VD3, VD3> where)
        {
            List<MarkerAA> found = MarkerIO.ReadFile(file);
            Assert.Equal(SyntheticScan.Markers.Length, found.Count);
            foreach (VD3 p in Placed())
                Assert.Contains(found, f => f.Point3D.Dist(where(p)) < 30000);
        }

        /// <summary>The points (in m) lie on the wall brought by the survey T.</summary>
        internal static void OnSurveyedWall(List<VD3> pts)
        {
            Matr ti = T.Inverse();
            Assert.True(pts.Count > 1000, pts.Count + " points");
            foreach (VD3 p in pts)
            {
                VD3 q = p * 1e6;
                Assert.True(Math.Abs(ti.Apply(ref q).X - WallX) < 5000, "point off the surveyed wall " + p);
            }
        }

        static List<VD3> ReadXyz(string file)
        {
            return File.ReadAllLines(file).Select(l => l.Split(' ').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray())
                .Select(v => new VD3(v[0], v[1], v[2])).ToList();
        }

        /// <summary>Runs nsProcessScans.exe (beside the tests) under this runtime with the typed input; its output.</summary>
        static string Run(string input, params string[] args) => Programs.Run("nsProcessScans", input, args);

        [Fact]
        public void ArgumentsQueueTheTasksAndWriteEachOutput()
        {
            string c3d = Scan();
            string outp = Run(null, "-scan:" + c3d, Areas, "-filters:amin:100:dmax:100", "-cloud:" + F("out.ptx") + "::ptx:m",
                "-markers:" + F("out.mrk") + "::m", "-image:" + F("out.bmp") + "::5");
            Assert.Contains("READY", outp);
            List<VD3> pts = ProcessC3DTests.ReadPtx(F("out.ptx"));
            Assert.True(pts.Count > 1000, pts.Count + " points");
            Assert.All(pts, p => Assert.True(Math.Abs(p.X - WallX * 1e-6) < 0.002, "point off the wall " + p));
            MarkersAt(F("out.mrk"), p => p);
            // 28 x 28 degrees at 5 points per degree
            using (var bmp = new Bitmap(F("out.bmp")))
                Assert.InRange(bmp.Width, 135, 145);

            // a cloud made through a temporary BTX keeps it, unless -deletetempfiles is given
            Run(null, "-scan:" + c3d, Areas, "-cloud:" + F("t.xyz") + "::xyz:m");
            Assert.True(File.Exists(F("t_$$.btx")));
            Run(null, "-scan:" + c3d, Areas, "-cloud:" + F("t.xyz") + "::xyz:m", "-deletetempfiles");
            Assert.False(File.Exists(F("t_$$.btx")));
            Assert.True(ReadXyz(F("t.xyz")).Count > 1000);

            Assert.Contains("markers file::units", Run(null, "-?"));
        }

        [Fact]
        public void TypedCommandsDoWhatTheUsageSays()
        {
            Scan();
            WriteBase(F("base.mrk"));
            // 1 m along x
            File.WriteAllText(F("shift.tra"), "1 0 0\n0 1 0\n0 0 1\n1000000 0 0\n");
            File.WriteAllText(F("script.txt"), "filters amin:100:dmax:100\ncoords Y\ntransform shift.tra\nbrightness 0.5:A\n");
            string outp = Run("cd " + m_dir + "\nscan chk.c3d\nareas 76:104:76:104\nfoo 1\n@script.txt\nmrkmode 5:R:0.5\n" +
                "markers m1.mrk::m\nimage i.png::5\ncloud c.xyz::xyz:m\nhelp\nexecute\n" +
                "base base.mrk::um\nmarkers m2.mrk::m\nexecute\ncloud c.foo::foo:m\nexecute\nexit\ncloud late.xyz::xyz:m\nexecute\n");
            Assert.Contains("Unknown command: foo", outp);
            Assert.Contains("Commands:", outp);

            // Y up (x, z, -y), then moved 1 m along x
            MarkersAt(F("m1.mrk"), p => new VD3(p.X + 1e6, p.Z, -p.Y));
            List<VD3> pts = ReadXyz(F("c.xyz"));
            Assert.True(pts.Count > 1000, pts.Count + " points");
            Assert.All(pts, p => Assert.True(Math.Abs(p.X - WallX * 1e-6 - 1) < 0.002, "point off the moved wall " + p));
            using (var bmp = new Bitmap(F("i.png")))
                Assert.InRange(bmp.Width, 135, 145);
            // the second run keeps the settings and aligns to the base
            MarkersAt(F("m2.mrk"), p => T.Apply(ref p));
            // a cloud in a format no exporter writes fails
            Assert.Contains("Failed: Cloud not exported: ", outp);
            // nothing after exit
            Assert.False(File.Exists(F("late.xyz")));
            // the end of the input ends the shell as well
            Assert.Contains("Cmd:", Run("help\n"));
        }

        /// <summary>A work folder that cannot be made (its parent is a file) fails rather than being retried under ever longer names.</summary>
        [Fact]
        public void AWorkFolderThatCannotBeMadeFails()
        {
            File.WriteAllText(F("scan"), "");
            var make = System.Threading.Tasks.Task.Run(() => new BsProcessApi.ProcScanInt().SafeCreateDirectory(Path.Combine(F("scan"), "work")));
            Assert.True(System.Threading.Tasks.Task.WaitAny(new[] { make }, 60000) == 0, "still retrying");
            Assert.IsAssignableFrom<IOException>(make.Exception.InnerException);
        }

        [Fact]
        public void BaseFlagsAreReadWithoutTheExpandFlag()
        {
            WriteBase(F("base.mrk"));
            // "base file::units:S" (only spherical markers) and ":O" (fixed origin), as a task passes
            // them on to ProcessScans when the base is not expanded
            var d = new norlania.lib.math.scan.ProcessScanData();
            Assert.True(d.ApplyString("-base:" + F("base.mrk") + "::m:S:O"));
            Assert.False(d.BaseMrkData.ExpandBase);
            Assert.True(d.BaseMrkData.UseOnlySph);
            Assert.True(d.BaseMrkData.FixedOrigin);
        }

        [Fact]
        public void PostAlignBringsAProcessedCloudOntoTheBase()
        {
            string c3d = Scan();
            Run(null, "-scan:" + c3d, Areas, "-cloud:" + F("chk_ex.btx") + "::btx:um", "-markers:" + F("chk_ex.mrk") + "::mrk:um");
            WriteBase(F("base.mrk"));
            string src = "-srccloud:" + F("chk_ex.btx"), srcm = "-srcmarkers:" + F("chk_ex.mrk");

            // aligned by its markers to the base
            Run(null, src, srcm, "-base:" + F("base.mrk"), "-cloud:" + F("al.xyz") + "::xyz:m", "-markers:" + F("al.mrk") + "::m");
            OnSurveyedWall(ReadXyz(F("al.xyz")));
            MarkersAt(F("al.mrk"), p => T.Apply(ref p));

            // by a transformation file, as MarkersAlign2 writes one beside the markers
            File.WriteAllText(F("chk_ex.tra"), string.Join(" ", T.ToArray12().Select(v => v.ToString("R", CultureInfo.InvariantCulture))));
            Run(null, src, srcm, "-transform:" + F("chk_ex.tra"), "-cloud:" + F("tr.ptx") + "::ptx:m");
            OnSurveyedWall(ProcessC3DTests.ReadPtx(F("tr.ptx")));
            // the processed cloud stays for the next export
            Assert.True(File.Exists(F("chk_ex.btx")));
        }
    }
}

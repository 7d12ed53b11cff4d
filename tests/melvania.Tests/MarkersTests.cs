// Marker files, MarkersAlign2, marker search in scan pictures, constellation matching.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using melvania.processing.markers.align;
using melvania.processing.markers.io;
using melvania.processing.markers.search;
using norlania.lib.math;
using norlania.lib.math.geom;
using Xunit;

namespace melvania.Tests
{
    public class MarkersTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own directory, because xUnit creates a new instance of the
        /// class for every test. The GUID in "N" format adds 32 hex digits without dashes, so runs
        /// never share marker, .tra or log files.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "mrk-" + Guid.NewGuid().ToString("N"));
        public MarkersTests() { Directory.CreateDirectory(m_dir); }
        /// <summary>
        /// The delete is recursive, so it also removes the .tra files, lists and logs that the
        /// program runs leave behind.
        /// </summary>
        public void Dispose() { Directory.Delete(m_dir, true); }
        string F(string name) { return Path.Combine(m_dir, name); }

        // base markers of a room, micrometres
        static readonly double[,] Room = {
            {1e6, 2e6, 5e5}, {12e6, 1.5e6, 2.5e6}, {15e6, 9e6, 8e5}, {3e6, 14e6, 3.1e6}, {-6e6, 7e6, 1.2e6},
            {-9e6, -4e6, 2.2e6}, {2.5e6, -11e6, 6e5}, {8e6, -7.5e6, 2.9e6}, {-2e6, 4e6, 4e6}, {6.5e6, 6e6, 1.7e6} };
        /// <summary>
        /// TA and TB are the two scanner placements used throughout. Their last three entries in
        /// ToArray12 are shifts in micrometres, like Room. TB's second vector, (0.0995037, 0,
        /// 0.9950372), has length close to 1.
        /// </summary>
        static readonly Matr TA = new Matr(0.5, new VD3(0, 0, 1), new VD3(2e6, -1e6, 3e5));
        static readonly Matr TB = new Matr(-1.2, new VD3(0.0995037, 0, 0.9950372), new VD3(-3e6, 4e6, -2e5));

        /// <summary>The room markers idx as seen by a scanner that t brings onto the room.</summary>
        static List<MarkerAA> Seen(Matr t, string pfx, params int[] idx)
        {
            // t brings scanner coordinates onto the room, so the room points go through its
            // inverse to give what that scanner measures. The room index stays in the name: "A3"
            // and "B3" come from the same room marker.
            Matr ti = t.Inverse();
            return idx.Select(i => { var p = new VD3(Room[i, 0], Room[i, 1], Room[i, 2]);
                var q = ti.Apply(ref p); return new MarkerAA(pfx + i, q.X, q.Y, q.Z, MarkerType.Rectangular); }).ToList();
        }

        /// <summary>
        /// The first nine entries of ToArray12 are held to 1e-6 and the last three, the shift, to
        /// shiftTol. Most tests pass 10, which is 10 micrometres against shifts of millions.
        /// </summary>
        static void AssertSameMatr(Matr want, Matr got, double shiftTol)
        {
            double[] w = want.ToArray12(), g = got.ToArray12();
            for (int i = 0; i < 12; i++)
                Assert.True(Math.Abs(w[i] - g[i]) < (i < 9 ? 1e-6 : shiftTol), $"element {i}: want {w[i]}, got {g[i]}");
        }

        /// <summary>
        /// The program runs by name through Programs.Run, and its output text is returned so tests
        /// can look for messages such as "No Files with Markers" or "Exception".
        /// </summary>
        static string RunMarkersAlign2(params string[] args) => Programs.Run("nsMarkersAlign2", null, args);

        [Fact]
        public void MarkerIO_WritesAndReadsBackTextXmlAndBinary()
        {
            // The markers are of three types. Only the first has a normal, and the first two carry
            // a p1 value and an extra number, so every field is round-tripped at least once.
            var l = new List<MarkerAA> {
                new MarkerAA("M1", 1500000, -2500000, 300000, MarkerType.Rectangular, 0x112233) { Norm = new VD3(0, 0.6, 0.8), p1 = 40000 },
                new MarkerAA("S2", 7000000, 125000, -4000000, MarkerType.Spherical, 7) { p1 = 72500 },
                new MarkerAA("C3", -3000000, 9000000, 1000000, MarkerType.Circular) };
            // Positions must match to 1e-3 micrometres in every format. With full set, the name,
            // type, p1 and normal must also survive; the plain xyz check passes false and compares
            // positions only.
            Action<List<MarkerAA>, bool> check = (r, full) => {
                Assert.Equal(3, r.Count);
                for (int i = 0; i < 3; i++)
                {
                    Assert.True(r[i].Point3D.Dist(l[i].Point3D) < 1e-3, r[i].ToString());
                    if (!full) continue;
                    Assert.Equal(l[i].Name, r[i].Name);
                    Assert.Equal(l[i].Type, r[i].Type);
                    Assert.Equal(l[i].p1, r[i].p1);
                    Assert.True(r[i].Norm.Dist(l[i].Norm) < 1e-6);
                }
            };
            bool units;
            // text marker file in metres: "#units 1000000" is written and applied on read
            MarkerIO.Save(l, F("m.mrk"), 1000000, null);
            Assert.StartsWith("#units 1000000", File.ReadAllText(F("m.mrk")));
            // The caller's units argument is 1 here, yet the points come back in micrometres
            // because the "#units" header is applied, and the out flag reports it.
            check(MarkerIO.ReadMarkerFile(F("m.mrk"), null, 1, out units), true);
            Assert.True(units);
            // plain xyz in millimetres: the caller's units convert it back
            MarkerIO.Save(l, F("m.xyz"), 1000, null);
            // The xyz file has no header, so the 1000 passed here turns the millimetre values back
            // into micrometres.
            check(MarkerIO.ReadFile(F("m.xyz"), 1000, out units), false);
            Assert.True(MarkerIO.SaveFileXml(F("m.xml"), l));
            check(MarkerIO.ReadFileXml(F("m.xml")), true);
            // Writing and reading use separate streams, so the file is closed and complete before
            // it is read back.
            using (var fs = new FileStream(F("m.bin"), FileMode.Create)) MarkerIO.SaveFileBin(fs, l, null);
            using (var fs = new FileStream(F("m.bin"), FileMode.Open)) check(MarkerIO.ReadFileBin(fs), true);
        }

        [Fact]
        public void MarkersAlign2_WritesTraPerFileNewBaseAndLog()
        {
            // The base holds all ten room markers in room coordinates, written in metres. File a
            // sees room markers 0..7 and b sees 2..9. They share 2..7, and between them they cover
            // all ten.
            MarkerIO.Save(Seen(new Matr(), "B", 0, 1, 2, 3, 4, 5, 6, 7, 8, 9), F("base.mrk"), 1000000, null);
            MarkerIO.SaveFile(F("a.mrk"), Seen(TA, "A", 0, 1, 2, 3, 4, 5, 6, 7), null, false);
            MarkerIO.SaveFile(F("b.mrk"), Seen(TB, "B", 2, 3, 4, 5, 6, 7, 8, 9), null, false);
            // The base path carries the "::m" suffix that the metre bases in these tests use.
            RunMarkersAlign2("-base:" + F("base.mrk") + "::m", "-output:" + F("newbase.mrk"), F("a.mrk"), F("b.mrk"));
            // Each input gets a .tra beside it. Aligning onto a room-frame base must give back the
            // pose the file was generated with.
            AssertSameMatr(TA, Matr.LoadMatr(F("a.tra")), 10);
            AssertSameMatr(TB, Matr.LoadMatr(F("b.tra")), 10);
            var nb = MarkerIO.ReadFile(F("newbase.mrk"));
            // Here the new base lists the markers in room index order: entry i is compared with
            // Room[i].
            Assert.Equal(10, nb.Count);
            for (int i = 0; i < 10; i++)
                Assert.True(nb[i].Point3D.Dist(new VD3(Room[i, 0], Room[i, 1], Room[i, 2])) < 10);
            // The run also leaves "$$align.log" in the directory of the marker files.
            Assert.True(File.Exists(F("$$align.log")));
        }

        [Fact]
        public void MarkersAlign2_NoBaseListFileSmallSetsAndNoOutput()
        {
            // a holds eight markers and b seven (2..8). That makes a the fullest file and so the
            // base when no -base is given.
            MarkerIO.SaveFile(F("a.mrk"), Seen(TA, "A", 0, 1, 2, 3, 4, 5, 6, 7), null, false);
            MarkerIO.SaveFile(F("b.mrk"), Seen(TB, "B", 2, 3, 4, 5, 6, 7, 8), null, false);
            File.WriteAllLines(F("list.txt"), new[] { "a.mrk", "b.mrk" });
            // without -base the fullest file (a) is the base: b.tra brings b onto a
            RunMarkersAlign2("-output:" + F("nb.mrk"), "@" + F("list.txt"));
            AssertSameMatr(new Matr(), Matr.LoadMatr(F("a.tra")), 10);
            // Without a room base, b is expressed in a's frame: TB combined with the inverse of
            // TA, a matrix found in neither input.
            AssertSameMatr(TB * TA.Inverse(), Matr.LoadMatr(F("b.tra")), 10);
            // no -output: the .tra files are still written, nothing fails
            File.Delete(F("b.tra"));
            // "?.mrk" matches only one-character names, here a.mrk and b.mrk, so list.txt and
            // nb.mrk are not taken as inputs.
            string outp = RunMarkersAlign2(Path.Combine(m_dir, "?.mrk"));
            Assert.DoesNotContain("Exception", outp);
            Assert.True(File.Exists(F("b.tra")));
            // Two markers are too few to match, and the program reports that in its output rather
            // than throwing.
            MarkerIO.SaveFile(F("two.mrk"), Seen(TA, "T", 0, 1), null, false);
            Assert.Contains("No Files with Markers", RunMarkersAlign2("-output:" + F("x.mrk"), F("two.mrk")));
        }

        [Fact]
        public void MarkersAlignHelper_RunWithoutOutputSucceeds()
        {
            MarkerIO.SaveFile(F("a.mrk"), Seen(TA, "A", 0, 1, 2, 3, 4, 5, 6, 7), null, false);
            MarkerIO.SaveFile(F("b.mrk"), Seen(TB, "B", 2, 3, 4, 5, 6, 7, 8), null, false);
            // no -output: the .tra files are written and the run reports success
            Assert.True(MarkersAlignHelper.Run(new[] { F("a.mrk"), F("b.mrk") }));
            AssertSameMatr(TB * TA.Inverse(), Matr.LoadMatr(F("b.tra")), 10);
        }

        [Fact]
        public void MarkersAlign2_BaseInMetresWithoutUnitsLine()
        {
            // the units found by the first matching pass stand when the second ('^') pass has no markers
            MarkerIO.SaveFile(F("base.mrk"), Seen(new Matr(), "R", 0, 1, 2, 3, 4, 5, 6, 7, 8, 9).ConvertAll(m => m * 1e-6), null, false);
            MarkerIO.SaveFile(F("a.mrk"), Seen(TA, "A", 0, 1, 2, 3, 4, 5, 6, 7), null, false);
            MarkerIO.SaveFile(F("b.mrk"), Seen(TB, "B", 2, 3, 4, 5, 6, 7, 8, 9), null, false);
            // c sees the odd room markers from pose TA * TB, which differs from both a and b. It
            // is checked separately from a.
            MarkerIO.SaveFile(F("c.mrk"), Seen(TA * TB, "C", 1, 3, 5, 7, 9), null, false);
            RunMarkersAlign2("-base:" + F("base.mrk") + "::m", "-output:" + F("newbase.mrk"), F("a.mrk"), F("b.mrk"), F("c.mrk"));
            AssertSameMatr(TA, Matr.LoadMatr(F("a.tra")), 10);
            AssertSameMatr(TA * TB, Matr.LoadMatr(F("c.tra")), 10);
        }

        [Fact]
        public void MarkersAlign2_DropsEmptyMarkerFile()
        {
            MarkerIO.SaveFile(F("base.mrk"), Seen(new Matr(), "R", 0, 1, 2, 3, 4, 5, 6, 7, 8, 9), null, false);
            MarkerIO.SaveFile(F("a.mrk"), Seen(TA, "A", 0, 1, 2, 3, 4, 5, 6, 7), null, false);
            MarkerIO.SaveFile(F("b.mrk"), Seen(TB, "B", 2, 3, 4, 5, 6, 7, 8, 9), null, false);
            // An empty marker file sits between a and b in the argument list. The run still aligns
            // b, and no e.tra is written for it.
            File.WriteAllText(F("e.mrk"), "");
            // No "::m" here: this base was saved in micrometres by SaveFile.
            RunMarkersAlign2("-base:" + F("base.mrk"), "-output:" + F("newbase.mrk"), F("a.mrk"), F("e.mrk"), F("b.mrk"));
            AssertSameMatr(TB, Matr.LoadMatr(F("b.tra")), 10);
            Assert.False(File.Exists(F("e.tra")));
        }

        [Fact]
        public void MarkersAlign2_BaseBringsAPreAlignedFileAndTheNewBaseOntoIt()
        {
            // a.tra from an earlier run without a base leaves a where it is; b has no .tra yet
            MarkerIO.Save(Seen(new Matr(), "R", 0, 1, 2, 3, 4, 5, 6, 7, 8, 9), F("base.mrk"), 1000000, null);
            MarkerIO.SaveFile(F("a.mrk"), Seen(TA, "A", 0, 1, 2, 3, 4, 5, 6, 7), null, false);
            MarkerIO.SaveFile(F("b.mrk"), Seen(TB, "B", 2, 3, 4, 5, 6, 7, 8, 9), null, false);
            // An identity a.tra is written first. The run replaces it with TA, since the base now
            // moves a into the room frame.
            using (var w = new StreamWriter(F("a.tra"))) new Matr().Save(w, 1.0f);
            RunMarkersAlign2("-base:" + F("base.mrk") + "::m", "-output:" + F("newbase.mrk"), F("a.mrk"), F("b.mrk"));
            AssertSameMatr(TA, Matr.LoadMatr(F("a.tra")), 10);
            AssertSameMatr(TB, Matr.LoadMatr(F("b.tra")), 10);
            var nb = MarkerIO.ReadFile(F("newbase.mrk"));
            Assert.Equal(10, nb.Count);
            for (int i = 0; i < 10; i++)
                Assert.Contains(nb, m => m.Point3D.Dist(new VD3(Room[i, 0], Room[i, 1], Room[i, 2])) < 10);
        }

        [Fact]
        public void Constellations_NoMatchGivesNoTransform()
        {
            Constell3DReport rep;
            MarkerAA[,] corr;
            // The two sides come from disjoint room markers (0, 1 against 2, 3), so no transform
            // is returned and the correspondence table is null too.
            Assert.Null(Constellations3D.FindBestTrans(Seen(new Matr(), "B", 0, 1), Seen(TA, "D", 2, 3), 50000, 0, true, true, out rep, out corr));
            Assert.Null(corr);
        }

        [Fact]
        public void CrossSearch_FindsDrawnMarkerCentres()
        {
            // Marker centres are given as x, y pixel positions. The 21×21 patches drawn around
            // them do not overlap and stay inside the 720×360 picture.
            int[,] C = { { 100, 80 }, { 300, 200 }, { 520, 150 }, { 650, 300 } };
            var bmp = new Bitmap(720, 360);
            var rnd = new Random(1);
            for (int y = 0; y < 360; y++)
                for (int x = 0; x < 720; x++) { int v = 110 + rnd.Next(20); bmp.SetPixel(x, y, Color.FromArgb(v, v, v)); }
            // checkerboard quadrants, point-symmetric about the centre pixel
            for (int k = 0; k < 4; k++)
                for (int y = -10; y <= 10; y++)
                    for (int x = -10; x <= 10; x++)
                    { int s = Math.Sign(x * y), v = s > 0 ? 230 : s < 0 ? 40 : 135; bmp.SetPixel(C[k, 0] + x, C[k, 1] + y, Color.FromArgb(v, v, v)); }
            var found = SearchMarkersInImage.FindMarkers(new ImgScene(bmp), 10, 7.0);
            Assert.Equal(4, found.Length);
            for (int k = 0; k < 4; k++)   // grid rows run bottom-up
                Assert.Contains(found, m => Math.Abs(m.X - C[k, 0]) <= 1 && Math.Abs(359 - m.Y - C[k, 1]) <= 1);
        }

        [Fact]
        public void CircularSearch_FindsDrawnDiscs()
        {
            int nx = 720, ny = 360;
            // du is the angle per column, so the 720 columns span one full circle.
            double du = Const.UNITS_PER_CIRCLE / nx;
            // The rows start at -90 degrees and step by the same du. 360 rows of half a degree
            // cover 180 degrees.
            var gr = new GridRect(0, du, nx, -90 * Const.UNITS_PER_DEGREE, du, ny);
            var rsp = new RSPadM(gr);
            MemS A = rsp.AddBedS("A");
            MemI D = rsp.AddBedI("D");
            int[,] C = { { 100, 80, 10 }, { 300, 200, 14 }, { 650, 300, 18 } };
            var rnd = new Random(3);
            for (int x = 0; x < nx; x++)
                for (int y = 0; y < ny; y++) { A[x, y] = (short)(1000 + rnd.Next(1500)); D[x, y] = 10000000; }
            for (int k = 0; k < 3; k++)
                for (int x = -C[k, 2]; x <= C[k, 2]; x++)
                    for (int y = -C[k, 2]; y <= C[k, 2]; y++)
                        if (x * x + y * y <= C[k, 2] * C[k, 2]) A[C[k, 0] + x, C[k, 1] + y] = 12000;
            FGetPoint gp = (a, b, d) => new VD3(b / 42722829.72352698, a / 42722829.72352698, d).FromSpherical();
            var found = new CircularMarkerSearch(new RSPadCS(rsp, ScanRect.FromGridRect(gr, Const.UNITS_PER_CIRCLE), gp)).FindMarkers();
            Assert.Equal(3, found.Length);
            for (int k = 0; k < 3; k++)   // radius in micrometres at 10 m
                Assert.Contains(found, m => m.px == C[k, 0] && m.py == C[k, 1] && Math.Abs(m.p1 - C[k, 2] * 1e7 * 2 * Math.PI / nx) < 1);
        }

        /// <summary>Scan raster (0.1 degree steps) of one sphere in front of a wall 8 m away.</summary>
        class SphereRaster : IAmpDistRaster
        {
            readonly VD3 C; readonly double R;
            public SphereRaster(VD3 c, double r) { C = c; R = r; }
            public int NX { get { return 400; } }
            public int NY { get { return 200; } }
            public double HStep { get { return Const.UNITS_PER_CIRCLE / 3600; } }
            public double VStep { get { return Const.UNITS_PER_CIRCLE / 3600; } }
            public bool RawPoints { get { return false; } }
            public bool qset(int x, int y) { return true; }
            public int Pan(int x, int y) { return (int)(x * HStep); }
            /// <summary>
            /// Mirr starts at 80 degrees and adds a tenth of a degree per row, so rows cover
            /// 80..100 degrees.
            /// </summary>
            public int Mirr(int x, int y) { return (int)(80 * Const.UNITS_PER_DEGREE + y * VStep); }
            public int Amp(int x, int y) { return 10000; }
            VD3 Dir(int x, int y)
            {
                double p = Pan(x, y) / 42722829.72352698, t = Mirr(x, y) / 42722829.72352698;
                // t is taken from the Z axis: cos(t) is the height, so t = 90 degrees is
                // horizontal.
                return new VD3(Math.Sin(t) * Math.Cos(p), Math.Sin(t) * Math.Sin(p), Math.Cos(t));
            }
            public int Dist(int x, int y)
            {
                VD3 u = Dir(x, y);
                // This is the ray–sphere test for a unit direction u: b = u·C and disc = b² −
                // (|C|² − R²). A negative disc means a miss, and the wall at 8,000,000 is
                // returned. Otherwise the near hit b − √disc is used.
                double b = u.CMul(C), disc = b * b - (C.Length2() - R * R);
                return disc < 0 ? 8000000 : (int)(b - Math.Sqrt(disc));
            }
            /// <summary>
            /// Point scales the unit direction by the measured distance, so it lies on the sphere
            /// or the wall.
            /// </summary>
            public VD3 Point(int x, int y) { return Dir(x, y) * Dist(x, y); }
            public bool GetInfo(int x, int y, out int pan, out int mirr, out int amp, out int dist)
            { pan = Pan(x, y); mirr = Mirr(x, y); amp = Amp(x, y); dist = Dist(x, y); return true; }
        }

        [Fact]
        public void SpheresSearch_FindsSphereCentreAndRadius()
        {
            double p = 20 * Math.PI / 180;
            // The centre is 5 m away at 20 degrees pan and height 0, which is t = 90 degrees. Both
            // fall inside the raster's range.
            var c = new VD3(Math.Cos(p), Math.Sin(p), 0) * 5000000;
            var found = new SpheresSearch().Search(new SphereRaster(c, 75000), 5);
            Assert.Single(found);
            Assert.Equal(MarkerType.Spherical, found[0].Type);
            // The centre and the radius must both come within R/16, about 4688 micrometres, for a
            // 75 mm sphere.
            Assert.True(found[0].Point3D.Dist(c) < 75000 / 16.0, found[0].ToString());
            Assert.True(Math.Abs(found[0].p1 - 75000) < 75000 / 16.0);
        }

        [Fact]
        public void Constellations_FindKnownRotationAndShift()
        {
            var rnd = new Random(5);
            // 3D: a shuffled subset seen from a moved scanner
            var B = Enumerable.Range(0, 12).Select(i => new MarkerAA("B" + i, rnd.Next(-20000000, 20000000),
                rnd.Next(-20000000, 20000000), rnd.Next(-2000000, 6000000), MarkerType.Rectangular)).ToList();
            Matr ti = TB.Inverse();
            // The first two are dropped and the order reversed. The new names D0..D9 share nothing
            // with B, so only geometry can pair the ten.
            var Dset = B.Skip(2).Reverse().Select((m, k) => { var q = m.Point3D; q = ti.Apply(ref q);
                return new MarkerAA("D" + k, q.X, q.Y, q.Z, MarkerType.Rectangular); }).ToList();
            Constell3DReport rep;
            MarkerAA[,] corr;
            AssertSameMatr(TB, Constellations3D.FindBestTrans(B, Dset, 50000, 0, true, true, out rep, out corr), 10);
            // All ten seen markers must be paired.
            Assert.Equal(10, rep.NPairs);
            // 2D: angles shifted by a pan/tilt offset, shuffled, with a little noise
            int n = 15, dx = 12345678, dy = -2345678;
            int[,] b2 = new int[n, 2], m2 = new int[n, 2];
            // There are fifteen pan/tilt pairs, spread within ±2e9 and ±1e9 angle units.
            for (int i = 0; i < n; i++) { b2[i, 0] = rnd.Next(-2000000000, 2000000000); b2[i, 1] = rnd.Next(-1000000000, 1000000000); }
            for (int i = 0; i < n; i++)
            { int j = (i * 7) % n; m2[j, 0] = b2[i, 0] + dx + rnd.Next(-300, 300); m2[j, 1] = b2[i, 1] + dy + rnd.Next(-300, 300); }
            var r2 = Constellations2D.FindCorrespondence(b2, m2);
            Assert.False(r2.QInv);
            // The shift must come back within the ±300 noise.
            Assert.True(Math.Abs(r2.DX - dx) < 300 && Math.Abs(r2.DY - dy) < 300, $"{r2.DX} {r2.DY}");
            // spherical: rays of a camera turned about Z, matched to scan markers
            var M = Enumerable.Range(0, 14).Select(i => { double az = rnd.NextDouble() * 2 * Math.PI, el = (rnd.NextDouble() - 0.5) * 0.8, d = 4e6 + rnd.NextDouble() * 8e6;
                return new MarkerAA("M" + i, d * Math.Cos(el) * Math.Cos(az), d * Math.Cos(el) * Math.Sin(az), d * Math.Sin(el), MarkerType.Rectangular); }).ToList();
            Matr rz = Matr.ZRotation(0.9);
            Matr rzi = rz.Inverse();
            // (k*5) % 14 is again a permutation. Each ray is a marker turned back by rz and made
            // unit length, then x and y get noise within ±1e-4 without a second normalising.
            var rays = Enumerable.Range(0, 14).Select(k => { var q = M[(k * 5) % 14].Point3D; q = rzi.Apply(ref q); q = q * (1 / q.Length());
                return new VD3(q.X + (rnd.NextDouble() - 0.5) * 2e-4, q.Y + (rnd.NextDouble() - 0.5) * 2e-4, q.Z); }).ToArray();
            int lcorr;
            // The rays start at the origin passed here, and 0.01 and 0.01 are given as the two
            // further limits.
            Matr rt = AlignMarkersToRays.Align(rays, M, new VD3(), 0.01, 0.01, out lcorr);
            // At least 12 of the 14 rays must be paired.
            Assert.True(lcorr >= 12, lcorr.ToString());
            double[] w = rzi.ToArray12(), g = rt.ToArray12();
            // Only the nine rotation entries are compared, to 1e-3, against the inverse of rz.
            for (int i = 0; i < 9; i++) Assert.True(Math.Abs(w[i] - g[i]) < 1e-3, $"element {i}: want {w[i]}, got {g[i]}");
        }

        [Fact]
        public void Constellations2D_FindsTheShiftOfMarkersStraightAhead()
        {
            // ten base points; the four found are those at X near 0, shifted
            int dx = 12345678, dy = -2345678;
            // Base points 0..3 lie within ±300000 of X = 0 and the other six far away. m holds
            // exactly those four, shifted.
            int[,] b = { { -200000, 210000000 }, { 0, -330000000 }, { 100000, 380000000 }, { 300000, 520000000 },
                { 300000000, 250000000 }, { -450000000, 400000000 }, { 700000000, -300000000 }, { 1000000000, 600000000 },
                { -1300000000, 100000000 }, { 1700000000, -700000000 } };
            int[,] m = new int[4, 2];
            for (int i = 0; i < 4; i++) { m[i, 0] = b[i, 0] + dx; m[i, 1] = b[i, 1] + dy; }
            var r = Constellations2D.FindCorrespondence(b, m);
            Assert.Equal(4, r.NPairs);
            Assert.True(Math.Abs(r.DX - dx) < 10 && Math.Abs(r.DY - dy) < 10, $"{r.DX} {r.DY}");
        }

        [Fact]
        public void LinesDensePoint_FindsWhereLinesMeet()
        {
            // eight lines through (1,2,3), first exactly, then each moved by under 5 mm
            var c = new VD3(1, 2, 3);
            // The first pass puts the lines exactly through c. The second moves each by a random
            // offset within ±0.005 per axis.
            foreach (double off in new[] { 0, 0.01 })
            {
                // The generator is reseeded inside the loop, so both passes draw the same
                // directions and positions and differ only in the offset scale.
                var rnd = new Random(4);
                var lines = new List<Tuple<VD6, double>>();
                for (int i = 0; i < 8; i++)
                {
                    var d = new VD3(rnd.NextDouble() - 0.5, rnd.NextDouble() - 0.5, rnd.NextDouble() - 0.5);
                    d = d * (1 / d.Length());
                    var o = new VD3(rnd.NextDouble() - 0.5, rnd.NextDouble() - 0.5, rnd.NextDouble() - 0.5) * off;
                    // The line is stored as a point and a unit direction. The point slides −5..5
                    // along the direction, and each line is paired with 1.0.
                    lines.Add(Tuple.Create(new VD6(c + o + d * (rnd.NextDouble() * 10 - 5), d), 1.0));
                }
                var p = LinesDensePoint.GetLinesIntersection(lines, 0.001);
                // The meeting point must lie within 0.02 of c in both passes.
                Assert.True(p.Dist(c) < 0.02, off + ": " + p);
            }
        }

        [Fact]
        public void AlignForMaint_WrapsRangesBelowANegativeShift()
        {
            // markers 4..8 m away, distances read modulo 10 m with a shift of -3 m: two wrap to 0.5 and 1 m
            var defl = melvania.processing.mflib.helper.MFHelper.ReadConfig(SyntheticScan.ZendenixPath, SyntheticScan.Configuration).Deflector;
            double du = Const.UNITS_PER_CIRCLE / 720;
            var gr = new GridRect(0, du, 720, 0, du, 360);
            var rsp = new RSPadM(gr);
            MemS A = rsp.AddBedS("A");
            MemI D = rsp.AddBedI("D");
            var rs = new RSPadCS(rsp, ScanRect.FromGridRect(gr, Const.UNITS_PER_CIRCLE));
            // These are five marker pixels with their true ranges in micrometres.
            int[,] px = { { 150, 150 }, { 170, 190 }, { 190, 160 }, { 210, 200 }, { 160, 220 } };
            double[] r = { 4e6, 5e6, 6e6, 7.5e6, 8e6 };
            int[,] mrks = new int[5, 2];
            var bas = new MarkerAA[5];
            for (int i = 0; i < 5; i++)
            {
                // Each pixel is turned into the u, v angles the aligner gets as found marker
                // positions.
                ScanRect.GetUVUnit(rs.CS.ScanRectData, px[i, 0], px[i, 1], out mrks[i, 0], out mrks[i, 1]);
                for (int x = -4; x <= 4; x++)
                    for (int y = -4; y <= 4; y++) { A[px[i, 0] + x, px[i, 1] + y] = 1000; D[px[i, 0] + x, px[i, 1] + y] = (int)((r[i] + 3e6) % 1e7); }
                // The base point is built at the true range from the same v, u angles, passed in
                // that order, and moved by TA. The expected transform is therefore TA.
                var q = defl.GetPointByFS(mrks[i, 1], mrks[i, 0], r[i]);
                q = TA.Apply(ref q);
                bas[i] = new MarkerAA("P" + i, q.X, q.Y, q.Z, MarkerType.Rectangular);
            }
            Matr m;
            double err;
            // 10000000 is the 10 m modulus, and null means no marker sets are given. The returned
            // shift must be −3 m within 20 micrometres, and the matrix shift within 100.
            int shift = AlignMarkersForMaint.AlignToMarkers(rs, mrks, bas.Select(b => b.Name).ToArray(), 10000000, defl, bas, null, out m, out err);
            Assert.InRange(shift, -3000000 - 20, -3000000 + 20);
            AssertSameMatr(TA, m, 100);
        }

        [Fact]
        public void AlignForMaint_NoSetOfTheFoundCountGivesNoTransform()
        {
            // three markers found, the base's only set names two: the callers take a null transform as failure
            var defl = melvania.processing.mflib.helper.MFHelper.ReadConfig(SyntheticScan.ZendenixPath, SyntheticScan.Configuration).Deflector;
            var gr = new GridRect(0, Const.UNITS_PER_CIRCLE / 720, 720, 0, Const.UNITS_PER_CIRCLE / 720, 360);
            var rsp = new RSPadM(gr);
            rsp.AddBedS("A");
            rsp.AddBedI("D");
            var rs = new RSPadCS(rsp, ScanRect.FromGridRect(gr, Const.UNITS_PER_CIRCLE));
            int[,] mrks = new int[3, 2];
            // Three marker positions are placed on an empty raster.
            for (int i = 0; i < 3; i++) ScanRect.GetUVUnit(rs.CS.ScanRectData, 150 + 20 * i, 160 + 10 * i, out mrks[i, 0], out mrks[i, 1]);
            var bas = Seen(Matr.Identity, "P", 0, 1, 2).ToArray();
            Matr m;
            double err;
            // The only set names P0 and P1, two markers against three found, and no transform is
            // returned.
            AlignMarkersForMaint.AlignToMarkers(rs, mrks, null, 0, defl, bas, new[] { new[] { "P0", "P1" } }, out m, out err);
            Assert.Null(m);
        }
    }
}

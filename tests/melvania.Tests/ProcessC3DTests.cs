// The C3D converter ProcessC3DMain: C3d2Ptx.ProcessC3DMain -> SphericalProcHelper ->
// MFHelper.BuildPack -> SaveCloudPrm (SavePTX, PtbExporter, RunExtraPrograms), SavePicturePrm,
// SearchMarkersPrm, MakeMesh (MeshConverter), on synthetic scans of a wall 4 m in front of the
// scanner (SyntheticScan). Outputs are read back and checked against the wall.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using melvania.c3d2ptx;
using melvania.DxExport;
using melvania.processing.camera;
using melvania.processing.markers.io;
using melvania.processing.mflib.helper;
using melvania.processing.mflib.work;
using norlania.lib.math.geom;
using Xunit;

namespace melvania.Tests
{
    public class ProcessC3DTests : IDisposable
    {
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "c3d-" + Guid.NewGuid().ToString("N"));
        public ProcessC3DTests() { Directory.CreateDirectory(m_dir); }
        public void Dispose() { Directory.Delete(m_dir, true); }
        string F(string name) { return Path.Combine(m_dir, name); }

        /// <summary>Number of points of a synthetic scan.</summary>
        const int NPts = 5400;
        /// <summary>Wall distance in m; the air refraction brings it about 1 mm closer.</summary>
        const double X = SyntheticScan.WallX * 1e-6, Tol = 0.002;

        string Scan(string name = "wall.c3d", bool checker = false, params string[] comments)
        {
            SyntheticScan.Write(F(name), checker, comments);
            return F(name);
        }

        static void Run(params string[] args) { C3d2Ptx.ProcessC3DMain(args); }

        static double[] Num(string line)
        {
            return line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>Points of an output file through the project's readers (Ver3AEnum, Ver3Enum).</summary>
        internal static List<VD3> Read(string file, PtsExportFormat fmt = PtsExportFormat.UNKNOWN)
        {
            IVertexEnumerator e = Ver3AEnum.CreateInstance(file, fmt == PtsExportFormat.UNKNOWN ? PtbExporter.FormatFromFileName(file) : fmt, 1.0, 0);
            var res = new List<VD3>();
            e.Reset();
            while (e.MoveNext())
            {
                if (e.Current is FPointA a)
                    res.Add(new VD3(a.X, a.Y, a.Z));
                else
                {
                    FPoint f = (FPoint)e.Current;
                    res.Add(new VD3(f.X, f.Y, f.Z));
                }
            }
            return res;
        }

        /// <summary>Points of a PTX with the matrix of its header applied, and their colours.</summary>
        internal static List<VD3> ReadPtx(string file, List<Color> colours = null)
        {
            string[] l = File.ReadAllLines(file);
            var res = new List<VD3>();
            for (int i = 0; i < l.Length;)
            {
                int n = int.Parse(l[i]) * int.Parse(l[i + 1]);
                double[,] d = new double[4, 4];
                for (int r = 0; r < 4; r++)
                {
                    double[] v = Num(l[i + 6 + r]);
                    for (int c = 0; c < 4; c++) d[r, c] = v[c];
                }
                Matr m = new Matr(d);
                for (int k = 0; k < n; k++)
                {
                    double[] v = Num(l[i + 10 + k]);
                    if (v[0] == 0 && v[1] == 0 && v[2] == 0) continue;
                    res.Add(m.Apply1(new VD3(v[0], v[1], v[2])));
                    colours?.Add(v.Length == 7 ? Color.FromArgb((int)v[4], (int)v[5], (int)v[6]) : Color.Empty);
                }
                i += 10 + n;
            }
            return res;
        }

        /// <summary>All points lie on the wall (x = 4 m; unit: output units per metre).</summary>
        static void OnWall(List<VD3> pts, double unit, int n, string what)
        {
            Assert.True(pts.Count == n, $"{what}: {pts.Count} points, want {n}");
            foreach (VD3 p in pts)
                Assert.True(Math.Abs(p.X / unit - X) < Tol, $"{what}: point {p} off the wall");
        }

        static List<VD3> ReadTzs(string file)
        {
            return BTX2TZSTests.ReadTzs(file, out bool meters).SelectMany(col => col)
                .Where(p => p.x != 0 || p.y != 0 || p.z != 0).Select(p => new VD3(p.x, p.y, p.z)).ToList();
        }

        [Fact]
        public void EveryPointFormatHoldsThePointsOfTheWall()
        {
            string c3d = Scan();
            foreach (string fmt in new[] { "ptx", "pts", "xyz", "btx", "btxv2", "ptb", "pld", "tzs", "e57" })
                Run("-c3d:" + c3d, "-rprc3d", "-export:" + fmt, "-out:" + F("w_" + fmt));
            // las and btxv6 have no -export keyword; the format comes from the output name, and the
            // .btxv6 name chooses the v6 writer
            Run("-c3d:" + c3d, "-rprc3d", "-out:" + F("w_las.las"));
            Run("-c3d:" + c3d, "-rprc3d", "-out:" + F("w_btxv6.btxv6"));

            OnWall(ReadPtx(F("w_ptx.ptx")), 1, NPts, "ptx");
            OnWall(Read(F("w_pts.pts")), 1, NPts, "pts");
            OnWall(Read(F("w_xyz.xyz")), 1, NPts, "xyz");
            // btx, ptb and pld keep the µm of the scan
            OnWall(Read(F("w_btx.btx")), 1e6, NPts, "btx");
            OnWall(Read(F("w_btxv2.btx")), 1e6, NPts, "btxv2");
            Assert.Equal(6, SaveBTXv2.GetFormatBTX(F("w_btxv6.btxv6")));
            OnWall(Read(F("w_btxv6.btxv6"), PtsExportFormat.BTX), 1e6, NPts, "btxv6");
            OnWall(Read(F("w_ptb.ptb")), 1e6, NPts, "ptb");
            OnWall(Read(F("w_pld.pld")), 1e6, NPts, "pld");
            OnWall(ReadTzs(F("w_tzs.tzs")), 1, NPts, "tzs");
            // the e57/las stand-in writes the points of the BTX it is given as text, in its µm
            OnWall(File.ReadAllLines(F("w_e57.e57")).Select(l => { var v = Num(l); return new VD3(v[0], v[1], v[2]); }).ToList(), 1e6, NPts, "e57");
            OnWall(File.ReadAllLines(F("w_las.las")).Select(l => { var v = Num(l); return new VD3(v[0], v[1], v[2]); }).ToList(), 1e6, NPts, "las");
            // no temporary file is left beside the outputs
            Assert.Empty(Directory.GetFiles(m_dir).Where(f => f.Contains("_ex.")));
        }

        [Fact]
        public void OptionsChangeTheOutputAsTheirCodeSays()
        {
            string c3d = Scan();
            Func<string, string[], List<VD3>> xyz = (name, opts) =>
            {
                Run(new[] { "-c3d:" + c3d, "-export:xyz", "-out:" + F(name + ".xyz") }.Concat(opts).ToArray());
                return Read(F(name + ".xyz"));
            };
            // default: the parameter file in the scan, metres, Y up (y is the scanner's z, z its -y)
            List<VD3> rpr = xyz("rpr", new[] { "-rprc3d" });
            OnWall(rpr, 1, NPts, "rprc3d");
            Assert.InRange(rpr.Max(p => Math.Abs(p.Y)), 2.3, 2.6);
            Assert.InRange(rpr.Max(p => Math.Abs(p.Z)), 1.3, 1.6);
            // the same parameter file given by name
            xyz("zen", new[] { "-zendenix:" + SyntheticScan.ZendenixPath });
            Assert.Equal(File.ReadAllText(F("rpr.xyz")), File.ReadAllText(F("zen.xyz")));
            // Z up: the scanner's own axes
            List<VD3> zup = xyz("zup", new[] { "-rprc3d", "-ZUp" });
            OnWall(zup, 1, NPts, "ZUp");
            Assert.InRange(zup.Max(p => Math.Abs(p.Y)), 1.3, 1.6);
            Assert.InRange(zup.Max(p => Math.Abs(p.Z)), 2.3, 2.6);
            // millimetres
            OnWall(xyz("mm", new[] { "-rprc3d", "-units:mm" }), 1e3, NPts, "mm");
            // an extra matrix (µm of the scan) moving the cloud 1 m along x
            File.WriteAllText(F("t.tra"), "1,0,0,0,1,0,0,0,1,1000000,0,0\n");
            foreach (VD3 p in xyz("tra", new[] { "-rprc3d", "-trans:" + F("t.tra") }))
                Assert.True(Math.Abs(p.X - X - 1) < Tol, "moved point " + p);
            // filters: only points up to 4.5 m away; only points brighter than the wall (the markers)
            List<VD3> near = xyz("dmax", new[] { "-rprc3d", "-filtpars:dmax:4.5" });
            Assert.InRange(near.Count, 1000, NPts - 500);
            Assert.All(near, p => Assert.True(p.Length() < 4.5, "far point " + p));
            var pp = new SysaVio.ProjectParameters();
            pp.Filters.UseAMin = true;
            pp.Filters.AMin = 10000;
            MFFiltersParametersHelper.SaveToFile(pp, F("filters.xml"));
            List<VD3> bright = xyz("amin", new[] { "-rprc3d", "-filters:" + F("filters.xml") });
            Assert.InRange(bright.Count, 50, 200);
            Assert.All(bright, p => Assert.True(NearMarker(-p.Z * 1e6, p.Y * 1e6), "dim point " + p));
            // pan 80..100 only, given as a sector or as an area
            List<VD3> sector = xyz("sector", new[] { "-rprc3d", "-sector:80:100:45:315" });
            Assert.InRange(sector.Count, NPts / 2 - 200, NPts / 2 + 200);
            Assert.All(sector, p => Assert.True(Math.Abs(p.Z) < X * Math.Tan(10.5 * Math.PI / 180), "point out of the sector " + p));
            xyz("areas", new[] { "-rprc3d", "-areas:80:100:45:315" });
            Assert.Equal(File.ReadAllText(F("sector.xyz")), File.ReadAllText(F("areas.xyz")));
        }

        [Fact]
        public void AnAmplitudeTableOfTheParameterFileMovesThePoints()
        {
            // a C5 scan of the amplitude target, processed with its parameter file and with that
            // file holding a table of +5000 µm at every amplitude: every point 5 mm farther
            SyntheticScan.WriteBoard(F("board.c3d"), amp => 0);
            File.WriteAllText(F("table.zendenix"), File.ReadAllText(SyntheticScan.ZendenixPath).Replace("<corr:Corrections>",
                "<corr:Corrections><corr:C.DistAmplGroup><corr:C.DistAmpl FreqTypeKey=\"FH0\" OpModeKey=\"HQ;MQ\" ACorrStep=\"1000\">5000 5000</corr:C.DistAmpl></corr:C.DistAmplGroup>"));
            Run("-c3d:" + F("board.c3d"), "-zendenix:" + SyntheticScan.ZendenixPath, "-out:" + F("plain.ptx"));
            Run("-c3d:" + F("board.c3d"), "-zendenix:" + F("table.zendenix"), "-out:" + F("table.ptx"));
            List<VD3> plain = ReadPtx(F("plain.ptx")), table = ReadPtx(F("table.ptx"));
            Assert.Equal(plain.Count, table.Count);
            for (int i = 0; i < plain.Count; i++)
                Assert.InRange(table[i].Length() - plain[i].Length(), 0.0049, 0.0051);
        }

        [Fact]
        public void MeshFormatsHoldAMeshOfTheWall()
        {
            string c3d = Scan();
            foreach (string fmt in new[] { "obj", "stl", "ply", "msh", "dxfm" })
                Run("-c3d:" + c3d, "-rprc3d", "-export:" + fmt, "-ppd:2", "-out:" + F("m." + fmt));
            // a grid of 2 points per degree over the scanned 40 x 60 degrees, two triangles a cell
            Action<List<VD3>, int, double, string> wall = (v, nf, unit, what) =>
            {
                Assert.InRange(v.Count, 80 * 110, 82 * 122);
                Assert.InRange(nf, 2 * 79 * 109, 2 * 81 * 121);
                Assert.All(v, p => Assert.True(Math.Abs(p.X / unit - X) < 0.005, $"{what}: vertex {p} off the wall"));
            };
            string[] obj = File.ReadAllLines(F("m.obj"));
            wall(obj.Where(l => l.StartsWith("v ")).Select(l => { var x = Num(l.Substring(2)); return new VD3(x[0], x[1], x[2]); }).ToList(),
                obj.Count(l => l.StartsWith("f ")), 1, "obj");
            using (var br = new BinaryReader(File.OpenRead(F("m.stl"))))
            {
                br.ReadBytes(80);
                int n = br.ReadInt32();
                var v = new List<VD3>();
                for (int i = 0; i < n; i++)
                {
                    br.ReadBytes(12);
                    for (int k = 0; k < 3; k++) v.Add(new VD3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));
                    br.ReadUInt16();
                }
                Assert.Equal(br.BaseStream.Length, br.BaseStream.Position);
                Assert.All(v, p => Assert.True(Math.Abs(p.X - X) < 0.005, "stl: vertex off the wall " + p));
                Assert.InRange(n, 2 * 79 * 109, 2 * 81 * 121);
            }
            using (var br = new BinaryReader(File.OpenRead(F("m.ply"))))
            {
                var head = new List<string>();
                for (string l = ""; l != "end_header";)
                {
                    l = "";
                    for (char c; (c = (char)br.ReadByte()) != '\n';) l += c;
                    head.Add(l);
                }
                int nv = int.Parse(head.First(h => h.StartsWith("element vertex ")).Substring(15));
                var v = new List<VD3>();
                for (int i = 0; i < nv; i++)
                {
                    v.Add(new VD3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));
                    br.ReadBytes(15); // normal, colour
                }
                wall(v, int.Parse(head.First(h => h.StartsWith("element face ")).Substring(13)), 1, "ply");
            }
            using (var br = new BinaryReader(File.OpenRead(F("m.msh"))))
            {
                MeshPart[] parts;
                int rgb;
                Assert.True(ReadMeshFile.ReadMesh(br, out parts, out rgb));
                var v = parts.SelectMany(m => Enumerable.Range(0, m.NV).Select(i => new VD3(m.V[i].X, m.V[i].Y, m.V[i].Z))).ToList();
                wall(v, parts.Sum(m => m.NF), 1e6, "msh"); // µm
            }
            // DXF faces: corners 10/20/30 .. 13/23/33, the wall at y = 4 m in DXF's axes
            string[] dxf = File.ReadAllLines(F("m.dxfm"));
            var ys = new List<double>();
            string entity = null;
            for (int i = 0; i + 1 < dxf.Length; i += 2)
            {
                string code = dxf[i].Trim();
                if (code == "0") entity = dxf[i + 1].Trim();
                else if (entity == "3DFACE" && code.Length == 2 && code[0] == '2')
                    ys.Add(double.Parse(dxf[i + 1], CultureInfo.InvariantCulture));
            }
            Assert.Equal(4 * dxf.Count(l => l.Trim() == "3DFACE"), ys.Count);
            Assert.All(ys, y => Assert.True(Math.Abs(y - X) < 0.005, "dxf: corner off the wall " + y));
        }

        [Fact]
        public void PictureMarkersAndAlignmentToABase()
        {
            // checkerboard markers; the processing is kept to the part of the wall around them
            string c3d = Scan("chk.c3d", true);
            const string Sector = "-sector:76:104:76:104", Front = "-front";
            Run("-c3d:" + c3d, "-rprc3d", "-export:none", "-saveimage:png", "-ppd:5", "-findmarkers:mrk", Sector, Front);

            // the picture: 28 x 28 degrees at 5 points per degree, the wall grey, the markers' bright quarters white
            using (var bmp = new Bitmap(F("chk.png")))
            {
                Assert.InRange(bmp.Width, 135, 145);
                Assert.InRange(bmp.Height, 135, 145);
                int white = 0, grey = 0;
                for (int x = 0; x < bmp.Width; x++)
                    for (int y = 0; y < bmp.Height; y++)
                    {
                        int v = bmp.GetPixel(x, y).G;
                        if (v > 240) white++; else if (v > 20) grey++;
                    }
                Assert.True(white > 100 && grey > 10000, $"{white} white, {grey} grey pixels");
            }

            // the markers found, in the Y-up frame of the output, lie on the centres placed (3 cm)
            List<MarkerAA> found = MarkerIO.ReadFile(F("chk.mrk"));
            Assert.Equal(SyntheticScan.Markers.Length, found.Count);
            foreach (double[] m in SyntheticScan.Markers)
                Assert.Contains(found, f => f.Point3D.Dist(new VD3(SyntheticScan.WallX, m[1], -m[0])) < 30000);

            // a base: the marker centres as a survey elsewhere sees them (turned 30 degrees, moved)
            var T = new Matr(Math.PI / 6, new VD3(0, 0, 1), new VD3(1e6, 2e6, 3e5));
            var base0 = SyntheticScan.Markers.Select((m, i) => new MarkerAA("B" + i, SyntheticScan.WallX, m[0], m[1], MarkerType.Rectangular)).ToList();
            MarkerIO.Save(base0.Select(b => { var p = b.Point3D; var q = T.Apply(ref p); return new MarkerAA(b.Name, q.X, q.Y, q.Z, MarkerType.Rectangular); }).ToList(), F("base.mrk"), 1, null);
            File.Delete(F("chk.mrk"));
            Run("-c3d:" + c3d, "-rprc3d", "-export:xyz", "-out:" + F("a.xyz"), "-findmarkers:mrk", "-autoalign:" + F("base.mrk"), "-baseunits:um", Sector, Front);
            // the cloud comes out in the frame of the base: brought back, it lies on the wall
            Matr Ti = T.Inverse();
            List<VD3> pts = Read(F("a.xyz"));
            Assert.True(pts.Count > 1000, pts.Count + " points");
            foreach (VD3 p in pts)
            {
                VD3 q = p * 1e6;
                Assert.True(Math.Abs(Ti.Apply(ref q).X - SyntheticScan.WallX) < 5000, "aligned point off the wall " + p);
            }
            // and so do the markers saved
            found = MarkerIO.ReadFile(F("a.mrk"));
            foreach (MarkerAA b in base0)
            {
                VD3 p = b.Point3D;
                Assert.Contains(found, f => f.Point3D.Dist(T.Apply(ref p)) < 30000);
            }
        }

        /// <summary>Runs the program ProcessC3DMain.exe (beside the tests) under this runtime; its output.</summary>
        static string RunProgram(params string[] args) => Programs.Run("ProcessC3DMain", null, args);

        [Fact]
        public void ProgramTakesAFolderOfScansPrintsItsUsageAndReportsAMissingScan()
        {
            Directory.CreateDirectory(F("scans"));
            Scan(Path.Combine("scans", "a.c3d"));
            Scan(Path.Combine("scans", "b.c3d"));
            RunProgram("-c3d:" + F("scans"), "-rprc3d", "-export:xyz");
            foreach (string s in new[] { "a", "b" })
                OnWall(Read(F(Path.Combine("scans", s + ".xyz"))), 1, NPts, s);

            Assert.Contains("Usage:", RunProgram());
            string missing = RunProgram("-c3d:" + F("none.c3d"), "-rprc3d");
            Assert.Contains("none.c3d", missing);
            Assert.DoesNotContain("Exception", missing);
        }

        [Fact]
        public void PointsTakeTheColoursOfThePhotos()
        {
            // one fisheye camera 10 cm above the scanner looking along +X at pan 0 (as in CameraTests);
            // the scan took one photo there, drawn red on its left half (+Y) and green on its right (-Y)
            string photos = F("wall_img");
            Directory.CreateDirectory(photos);
            using (var b = new Bitmap(640, 480))
            {
                using (var g = Graphics.FromImage(b))
                {
                    g.FillRectangle(Brushes.Red, 0, 0, 320, 480);
                    g.FillRectangle(Brushes.Lime, 320, 0, 320, 480);
                }
                b.Save(Path.Combine(photos, "p0.jpg"), ImageFormat.Jpeg);
            }
            File.WriteAllText(F("onscanner.xml"), "<?xml version=\"1.0\"?>\n<CameraSetData type=\"onscanner\">\n" +
                "  <camera id=\"cam1\" position=\"0,-1,0,0,0,1,-1,0,0,0,0,100000\" parameters=\"0 0 1 0 1 0 0 0\" />\n</CameraSetData>\n");
            string c3d = Scan("wall.c3d", false, "ShotTime=1700000000:0:p0.jpg:cam1");

            Run("-c3d:" + c3d, "-rprc3d", "-ZUp", "-export:ptx", "-out:" + F("c.ptx"), "-photos:" + photos, "-onscannerparams:" + F("onscanner.xml"));
            var colours = new List<Color>();
            List<VD3> pts = ReadPtx(F("c.ptx"), colours);
            OnWall(pts, 1, NPts, "ptx");
            int red = 0, green = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                // a column of points either side of the middle is left out (the seam of the photo)
                if (Math.Abs(pts[i].Y) < 0.1) continue;
                Color want = pts[i].Y > 0 ? Color.Red : Color.Lime, got = colours[i];
                Assert.True(Math.Abs(want.R - got.R) < 60 && Math.Abs(want.G - got.G) < 60 && got.B < 60, $"point {pts[i]}: want {want}, got {got}");
                if (want == Color.Red) red++; else green++;
            }
            Assert.True(red > 2400 && green > 2400, $"{red} red, {green} green points");

            // a fisheye camera is placed by the markers of the scan (here the .mrk beside it) seen
            // in its photos; these show none, so the camera is dropped and the cloud saved uncoloured
            MarkerIO.Save(SyntheticScan.Markers.Select((m, i) => new MarkerAA("M" + i, SyntheticScan.WallX, m[0], m[1], MarkerType.Rectangular)).ToList(), F("wall.mrk"), 1, null);
            var old = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { Run("-c3d:" + c3d, "-rprc3d", "-ZUp", "-export:ptx", "-out:" + F("f.ptx"), "-photos:" + photos, "-fisheyeparams:" + F("onscanner.xml")); }
            finally { Console.SetOut(old); }
            Assert.Contains("SavePoints Status: True", log.ToString());
            colours.Clear();
            OnWall(ReadPtx(F("f.ptx"), colours), 1, NPts, "uncoloured ptx");
            Assert.All(colours, c => Assert.Equal(Color.Empty, c));
        }

        /// <summary>Markers on the wall by which the photos place their cameras (µm): the scan's three and two more.</summary>
        static readonly double[][] PhotoMarkers = SyntheticScan.Markers.Concat(new[] { new double[] { -300000, -400000 }, new double[] { 900000, -200000 } }).ToArray();

        /// <summary>
        /// Draws the photo of the wall a camera at pos takes (lens "0 0 1 0 4 0 0 0", 400 x 300): +Y red,
        /// -Y green, the markers as checkerboards, each pixel the mean of 4 x 4 rays as a lens blurs
        /// it. A .mrk beside the scan gives the markers in the scan.
        /// </summary>
        void DrawPhoto(string jpg, Matr pos, string scan)
        {
            double[] lens = { 0, 0, 1, 0, 4, 0, 0, 0 };
            VD3 o = pos.Displacement;
            using (var b = new Bitmap(400, 300))
            {
                for (int ix = 0; ix < 400; ix++)
                    for (int iy = 0; iy < 300; iy++)
                    {
                        int r = 0, g = 0, bl = 0;
                        for (int k = 0; k < 16; k++)
                        {
                            VD3 d = SingleCamera.ApplyCamera((ix - 200.375 + k % 4 / 4.0) / 200, (149.375 - iy - k / 4 / 4.0) / 200, lens, 1);
                            d = pos.ApplyToVector(ref d);
                            double t = (SyntheticScan.WallX - o.X) / d.X, y = o.Y + d.Y * t, z = o.Z + d.Z * t;
                            Color c = y > 0 ? Color.Red : Color.Lime;
                            foreach (double[] m in PhotoMarkers)
                                if (Math.Abs(y - m[0]) < SyntheticScan.MarkerHalf && Math.Abs(z - m[1]) < SyntheticScan.MarkerHalf)
                                    c = (y - m[0]) * (z - m[1]) > 0 ? Color.White : Color.Black;
                            r += c.R; g += c.G; bl += c.B;
                        }
                        b.SetPixel(ix, iy, Color.FromArgb(r / 16, g / 16, bl / 16));
                    }
                b.Save(jpg, ImageFormat.Jpeg);
            }
            MarkerIO.Save(PhotoMarkers.Select((m, i) => new MarkerAA("M" + i, SyntheticScan.WallX, m[0], m[1], MarkerType.Rectangular)).ToList(), Path.ChangeExtension(scan, "mrk"), 1, null);
        }

        /// <summary>
        /// The points of the PTX the photo coloured: red ones on the scanner's +Y (left of them), green
        /// ones on its -Y, most of those it sees.
        /// </summary>
        static void ColouredAsThePhoto(string ptx, Func<VD3, double> left)
        {
            var colours = new List<Color>();
            List<VD3> pts = ReadPtx(ptx, colours);
            OnWall(pts, 1, NPts, "ptx");
            int red = 0, green = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                Color c = colours[i];
                bool r = c.R > 180 && c.G < 80, g = c.G > 180 && c.R < 80;
                if (Math.Abs(left(pts[i])) > 0.1)
                    Assert.True(r ? left(pts[i]) > 0 : !g || left(pts[i]) < 0, $"point {pts[i]}: {c}");
                if (r) red++;
                if (g) green++;
            }
            // the photo sees about 3600 of the points (the middle 42 degrees of the 60 the scan covers
            // upwards); a free camera, made at the scanner's centre, judges hidden points with no depth allowance and drops some more
            Assert.True(red > 1000 && green > 1000, $"{red} red, {green} green points");
        }

        /// <summary>The photo's camera 10 cm above the scanner looking along +X (as in the test above).</summary>
        static readonly Matr AlongX = Matr.FromArray12(new double[] { 0, -1, 0, 0, 0, 1, -1, 0, 0, 0, 0, 100000 });

        [Fact]
        public void FreeCamerasArePlacedByTheMarkersInTheirPhotos()
        {
            // "free": each photo of the folder is a camera of its own, placed only by the markers it shows
            string c3d = Scan(), photos = F("free");
            Directory.CreateDirectory(photos);
            DrawPhoto(Path.Combine(photos, "a.jpg"), AlongX, c3d);
            File.WriteAllText(F("free.xml"), "<?xml version=\"1.0\"?>\n<CameraSetData type=\"free\" parameters=\"0 0 1 0 4 0 0 0\" />\n");
            Run("-c3d:" + c3d, "-rprc3d", "-ZUp", "-export:ptx", "-out:" + F("c.ptx"), "-photos:" + photos, "-fisheyeparams:" + F("free.xml"));
            ColouredAsThePhoto(F("c.ptx"), p => p.Y);
        }

        [Fact]
        public void IStarCameraSetIsPlacedByTheMarkersInItsPhotos()
        {
            // the set's camera as its xml has it; the photo was taken with the set turned 8 degrees
            string c3d = Scan(), photos = F("istar");
            Directory.CreateDirectory(photos);
            DrawPhoto(Path.Combine(photos, "cam1.jpg"), AlongX * Matr.ZRotation(8 * Math.PI / 180), c3d);
            File.WriteAllText(F("istar.xml"), "<?xml version=\"1.0\"?>\n<CameraSetData type=\"istar\">\n" +
                "  <camera id=\"cam1\" position=\"0 -1 0 0 0 1 -1 0 0 0 0 100000\" parameters=\"0 0 1 0 4 0 0 0\" />\n</CameraSetData>\n");
            // in the default Y-up frame (the scanner's y is -z there): the markers of the .mrk are
            // in the scan's own frame, as are the points the camera colours
            Run("-c3d:" + c3d, "-rprc3d", "-export:ptx", "-out:" + F("c.ptx"), "-photos:" + photos, "-istarparams:" + F("istar.xml"));
            ColouredAsThePhoto(F("c.ptx"), p => -p.Z);
        }

        /// <summary>Within one scan step of a marker (µm on the wall).</summary>
        static bool NearMarker(double y, double z)
        {
            double slack = SyntheticScan.WallX * Math.PI / 180 / SyntheticScan.Density;
            return SyntheticScan.Markers.Any(m => Math.Abs(y - m[0]) <= SyntheticScan.MarkerHalf + slack && Math.Abs(z - m[1]) <= SyntheticScan.MarkerHalf + slack);
        }

        [Fact]
        public void OnGridTakesItsFormatFromTheOutputName()
        {
            // -ongrid without -export: the ptx format comes from the -out name
            Run("-c3d:" + Scan(), "-rprc3d", "-ongrid", "-out:" + F("grid.ptx"));
            // the grid drops a few points of the scan
            List<VD3> grid = ReadPtx(F("grid.ptx"));
            Assert.InRange(grid.Count, NPts - 100, NPts);
            OnWall(grid, 1, grid.Count, "ongrid");
        }
    }
}

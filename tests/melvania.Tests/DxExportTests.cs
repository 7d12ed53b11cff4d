// DxExport and pts2pld: point exports from a PTB (as c3d2ptx's ProcessParams runs
// them) and mesh conversion from an msh.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using melvania.DxExport;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;
using Xunit;

namespace melvania.Tests
{
    /// <summary>
    /// Each test works in a folder of its own under the temp path: the constructor creates it and
    /// Dispose deletes it with everything in it. xUnit builds a new instance for every test, so no
    /// file one test writes is seen by another.
    /// </summary>
    public class DxExportTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form (32 hex digits, no dashes) gives every instance a distinct folder
        /// name.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "dxexp-" + Guid.NewGuid().ToString("N"));
        public DxExportTests() { Directory.CreateDirectory(m_dir); }
        public void Dispose() { Directory.Delete(m_dir, true); }
        string F(string name) { return Path.Combine(m_dir, name); }

        /// <summary>
        /// Splits on spaces and drops empty fields, so runs of spaces do no harm. Each field is
        /// parsed with the invariant culture, so "." is the decimal point whatever the machine's
        /// locale. For example, "1.5  2 3" gives {1.5, 2, 3}.
        /// </summary>
        static double[] Num(string line)
        {
            return line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// The comparison ignores order and does not pair points up. The counts must be equal, and
        /// then each wanted point needs some read point closer than tol.
        /// </summary>
        static void AssertSamePoints(IList<VD3> want, IList<VD3> got, double tol)
        {
            Assert.Equal(want.Count, got.Count);
            foreach (var w in want)
                Assert.True(got.Any(g => g.Dist(w) < tol), "missing point " + w);
        }

        [Fact]
        public void PtbExporter_WritesXyzPtsAndPldOfThePointsOfAPtb()
        {
            // a patch of wall 5 m in front of the scanner: 40 x 40 points 2 mm apart, µm, amplitude
            // 10000 (pts2pld makes an area only of a 10 cm cell holding 1000 points)
            var wall = new List<VD3>();
            // 40 × 40 gives 1600 points. With 2000 µm steps the patch spans 0 to 78000 µm in X and
            // Z, at Y = 5e6 µm (5 m).
            for (int i = 0; i < 40; i++)
                for (int j = 0; j < 40; j++)
                    wall.Add(new VD3(i * 2000, 5e6, j * 2000));
            string ptb = F("scan_ex.ptb");
            var save = new PTBFileSave(ptb, 100, false);
            // Every point gets amplitude 10000, and Close finishes the file before the enumerators
            // below open it.
            foreach (var p in wall) save.AddPoint(p.X, p.Y, p.Z, 10000);
            save.Close();

            // A factory rather than one enumerator, so each of the three exports starts from a
            // freshly created reader. The input format is taken from the .ptb file name.
            Func<IVertexEnumerator> open = () => Ver3AEnum.CreateInstance(ptb, PtbExporter.FormatFromFileName(ptb), 1.0, 0);
            // An identity transform, so the exports can differ from the input only by the scale
            // given to each call.
            double[,] ident = Matr.Identity.ToDouble();
            // The expected xyz/pts values: a scale of 1e-6 turns µm into metres, e.g. (2000, 5e6,
            // 0) becomes (0.002, 5, 0).
            var inMetres = wall.Select(p => p * 1e-6).ToList();

            // The same call writes xyz, pts and pld, so the output layout follows the extension of
            // the target name.
            Assert.True(PtbExporter.Export(open(), F("wall.xyz"), ident, 1e-6));
            // Tolerance 1e-6 m is 1 µm, the size of one input unit.
            AssertSamePoints(inMetres, File.ReadAllLines(F("wall.xyz")).Select(l => { var v = Num(l); return new VD3(v[0], v[1], v[2]); }).ToList(), 1e-6);

            Assert.True(PtbExporter.Export(open(), F("wall.pts"), ident, 1e-6));
            string[] pts = File.ReadAllLines(F("wall.pts"));
            // A pts file starts with a line holding the point count, here 1600.
            Assert.Equal(wall.Count, int.Parse(pts[0]));
            // Each data line must hold exactly four numbers: three coordinates and one further
            // value.
            AssertSamePoints(inMetres, pts.Skip(1).Select(l => { var v = Num(l); Assert.Equal(4, v.Length); return new VD3(v[0], v[1], v[2]); }).ToList(), 1e-6);

            // pld keeps µm and stores coordinates in steps of 100 µm
            Assert.True(PtbExporter.Export(open(), F("wall.pld"), ident, 1.0));
            // Read back with scale 1.0, so the coordinates stay in µm and are compared with the
            // original wall list.
            IVertexEnumerator pld = Ver3AEnum.CreateInstance(F("wall.pld"), PtsExportFormat.PLD, 1.0);
            var back = new List<VD3>();
            // Reset comes before the first MoveNext, the same sequence ReadPoints uses.
            pld.Reset();
            while (pld.MoveNext())
            {
                FPointA a = (FPointA)pld.Current;
                back.Add(new VD3(a.X, a.Y, a.Z));
            }
            // A tolerance of 101 µm allows one 100 µm storage step plus a margin.
            AssertSamePoints(wall, back, 101);
        }

        [Fact]
        public void MeshConverter_WritesStlObjAndPlyOfTheTrianglesOfAnMsh()
        {
            // a square of wall 5 m away split into two triangles, and a third one above it; µm
            var v = new[] { new VD3(0, 5e6, 0), new VD3(1e6, 5e6, 0), new VD3(1e6, 5e6, 1e6), new VD3(0, 5e6, 1e6), new VD3(5e5, 4e6, 2e6) };
            // Triangles 0-1-2 and 0-2-3 cover the square. Triangle 3-2-4 shares edge 3-2 with the
            // second and reaches the fifth corner, which is higher up (z 2e6) and nearer (y 4e6).
            var tri = new[] { new[] { 0, 1, 2 }, new[] { 0, 2, 3 }, new[] { 3, 2, 4 } };
            var V = new MemFPT(v.Length);
            for (int i = 0; i < v.Length; i++) V[i] = new FPoint(v[i].X, v[i].Y, v[i].Z);
            var Fc = new MemIF(tri.Length);
            // An IntFace gets its three corner indices through Set before being stored.
            for (int i = 0; i < tri.Length; i++) { var f = new IntFace(); f.Set(tri[i][0], tri[i][1], tri[i][2]); Fc[i] = f; }
            string msh = F("wall.msh");
            var ms = new SepMeshSaver(msh);
            // The whole mesh goes in as a single part, and Close completes the msh before
            // MeshConverter reads it.
            ms.AddMeshPart(v.Length, V, tri.Length, Fc, 0, 0, null);
            ms.Close();

            // each triangle as the sorted text of its corners in mm, to compare without order
            Func<IEnumerable<VD3>, string> key = c => string.Join(";", c.Select(p => string.Format(CultureInfo.InvariantCulture, "{0:F3},{1:F3},{2:F3}", p.X, p.Y, p.Z)).OrderBy(s => s));
            // Expected triangles, with corners divided by 1000 (µm to mm): e.g. (1e6, 5e6, 0)
            // becomes "1000.000,5000.000,0.000". The sorted key hides winding and start corner,
            // and sorting the list hides triangle order.
            var want = tri.Select(f => key(f.Select(i => v[i] * 1e-3))).OrderBy(s => s).ToList();

            // Given 1000.0, the output is checked against the µm input divided by 1000.
            Assert.True(MeshConverter.Save(msh, F("wall.stl"), MeshType.STL, 1000.0, false, null));
            using (var br = new BinaryReader(File.OpenRead(F("wall.stl"))))
            {
                // Binary STL layout: an 80-byte header, a 32-bit triangle count, then per triangle
                // 12 floats (normal, three corners) and a 2-byte attribute field.
                br.ReadBytes(80);
                int n = br.ReadInt32();
                var got = new List<string>();
                for (int i = 0; i < n; i++)
                {
                    // r[0..2] is the facet normal and is not checked; the corners are r[3..11].
                    var r = Enumerable.Range(0, 12).Select(k => (double)br.ReadSingle()).ToArray();
                    br.ReadUInt16();
                    got.Add(key(new[] { new VD3(r[3], r[4], r[5]), new VD3(r[6], r[7], r[8]), new VD3(r[9], r[10], r[11]) }));
                }
                // The reader must end exactly at the end of the file, so the stored count matches
                // the records that follow it.
                Assert.Equal(br.BaseStream.Length, br.BaseStream.Position);
                Assert.Equal(want, got.OrderBy(s => s).ToList());
            }

            Assert.True(MeshConverter.Save(msh, F("wall.obj"), MeshType.OBJ, 1000.0, false, null));
            var lines = File.ReadAllLines(F("wall.obj"));
            var ov = lines.Where(l => l.StartsWith("v ")).Select(l => { var x = Num(l.Substring(2)); return new VD3(x[0], x[1], x[2]); }).ToList();
            // OBJ face indices start at 1, hence the -1 when looking up the "v" lines in the order
            // they appear.
            var of = lines.Where(l => l.StartsWith("f ")).Select(l => Num(l.Substring(2)).Select(x => ov[(int)x - 1])).ToList();
            Assert.Equal(want, of.Select(key).OrderBy(s => s).ToList());

            Assert.True(MeshConverter.Save(msh, F("wall.ply"), MeshType.PLY, 1000.0, false, null));
            using (var br = new BinaryReader(File.OpenRead(F("wall.ply"))))
            {
                var head = new List<string>();
                // The condition tests the line read on the previous pass. The loop therefore runs
                // until "end_header" itself has been added, and the binary body starts right after
                // its newline.
                for (string l = ""; l != "end_header";)
                {
                    l = "";
                    for (char c; (c = (char)br.ReadByte()) != '\n';) l += c;
                    head.Add(l);
                }
                Assert.Contains("element vertex 5", head);
                Assert.Contains("element face 3", head);
                var pv = new List<VD3>();
                // Each vertex record is 27 bytes: three floats (12) and the 15 bytes the inline
                // comment names.
                for (int i = 0; i < 5; i++)
                {
                    pv.Add(new VD3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));
                    br.ReadBytes(15); // normal, colour
                }
                var pf = new List<string>();
                for (int i = 0; i < 3; i++)
                {
                    // Each face starts with a one-byte corner count that must be 3, followed by
                    // three 32-bit indices into the vertices read above.
                    Assert.Equal(3, br.ReadByte());
                    pf.Add(key(new[] { pv[br.ReadInt32()], pv[br.ReadInt32()], pv[br.ReadInt32()] }));
                }
                Assert.Equal(br.BaseStream.Length, br.BaseStream.Position);
                Assert.Equal(want, pf.OrderBy(s => s).ToList());
            }
        }

        [Fact]
        public void PtbExporter_WritesThePldOfTwoPointsFarApart()
        {
            // two points metres apart (µm, on the 100 µm steps of the pld): every octree level of
            // their area takes at least a word, more than the 8 words a point starts with
            var two = new List<VD3> { new VD3(2710900, -958300, -3340000), new VD3(4850400, -3909900, -1933100) };
            string ptb = F("two.ptb");
            var save = new PTBFileSave(ptb, 100, false);
            foreach (var p in two) save.AddPoint(p.X, p.Y, p.Z, 10000);
            save.Close();

            // Scale 1.0 keeps µm, so the pld coordinates can be compared directly with the input.
            Assert.True(PtbExporter.Export(Ver3AEnum.CreateInstance(ptb, PtsExportFormat.PTB, 1.0, 0), F("two.pld"), Matr.Identity.ToDouble(), 1.0));
            var back = ReadPoints(Ver3AEnum.CreateInstance(F("two.pld"), PtsExportFormat.PLD, 1.0)).Select(a => new VD3(a.X, a.Y, a.Z)).ToList();
            // Both points lie on 100 µm multiples (2710900 = 27109 × 100), so they must come back
            // within 1 µm.
            AssertSamePoints(two, back, 1);
        }

        [Fact]
        public void PtbExporter_WritesNoFileForBtxAndPiffNamesAndStartsAGpdWithItsTag()
        {
            string ptb = F("one.ptb");
            var save = new PTBFileSave(ptb, 100, false);
            save.AddPoint(0, 5e6, 0, 10000);
            save.Close();
            // For each of these names Export must return false and leave no file behind.
            foreach (string name in new[] { "one.btx", "one.btxv2", "one.piff" })
            {
                Assert.False(PtbExporter.Export(Ver3AEnum.CreateInstance(ptb, PtsExportFormat.PTB, 1.0, 0), F(name), Matr.Identity.ToDouble(), 1.0));
                Assert.False(File.Exists(F(name)), name);
            }
            Assert.True(PtbExporter.Export(Ver3AEnum.CreateInstance(ptb, PtsExportFormat.PTB, 1.0, 0), F("one.gpd"), Matr.Identity.ToDouble(), 1e-6));
            // The first four bytes of the gpd are the ASCII tag "GPD" plus a zero byte.
            Assert.Equal("GPD\0", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(F("one.gpd")), 0, 4));
        }

        [Fact]
        public void Ver3AEnum_ReadsABrightCode70PtbPointAsABrightIntensity()
        {
            // a code-70 PTB (distance, two angles, 16-bit amplitude): two points 5 m ahead, the
            // second one brighter than 46340
            string ptb = F("bright.ptb");
            using (var bw = new BinaryWriter(File.Create(ptb)))
            {
                // The header goes out as 32-bit words in this order, with the code 70 in the top
                // byte of the first word.
                foreach (int h in new[] { (70 << 24) | 0x425450, 0, 8, 2, 1, 1, 0 }) bw.Write(h);
                foreach (ushort a in new ushort[] { 30000, 60000 })
                {
                    // Each point record is 14 bytes: a 32-bit distance of 5000000, six zero bytes
                    // for the two angles, then the 16-bit amplitude.
                    bw.Write(5000000);
                    bw.Write(new byte[6]);
                    bw.Write(a);
                }
            }
            var got = ReadPoints(Ver3AEnum.CreateInstance(ptb, PtsExportFormat.PTB, 1.0));
            Assert.Equal(2, got.Count);
            Assert.False(got[1].HasRGB);
            // Only the order is checked: 60000 lies above the 46340 named in the comment and 30000
            // below it, so the brighter point must read higher.
            Assert.True(got[1].A > got[0].A, "bright point read as " + got[1].A);
        }

        [Fact]
        public void ReadMeshFile_ReadsAllTrianglesOfALastPolygonWithoutTerminator()
        {
            // an indexed mesh: four corners of a square and one quad 0,1,2,3 that ends with the
            // list, not with a negative index
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            // Two counts of 4 head the stream, followed by four corners of three floats each and
            // then the index list.
            bw.Write(4);
            bw.Write(4);
            foreach (var p in new[] { new[] { 0f, 0f, 0f }, new[] { 1f, 0f, 0f }, new[] { 1f, 1f, 0f }, new[] { 0f, 1f, 0f } })
                foreach (float c in p) bw.Write(c);
            // The index list ends at the end of the stream with no negative terminator.
            foreach (int i in new[] { 0, 1, 2, 3 }) bw.Write(i);
            // Rewound so ReadMesh reads the stream from the start.
            ms.Position = 0;
            MeshPart[] parts;
            int rgb;
            Assert.True(ReadMeshFile.ReadMesh(new BinaryReader(ms), out parts, out rgb));
            Assert.Equal(2, parts[0].NF);
            var tris = Enumerable.Range(0, parts[0].NF)
                .Select(k => { var f = parts[0].F[k]; return string.Join(",", new[] { f.v1, f.v2, f.v3 }.OrderBy(x => x)); })
                .OrderBy(x => x).ToList();
            // After sorting indices within each triangle and the triangles among themselves, the
            // quad must split into 0,1,2 and 0,2,3.
            Assert.Equal(new[] { "0,1,2", "0,2,3" }, tris);
        }

        /// <summary>
        /// Drains an enumerator from its reset position into a list. The cast throws if an element
        /// is not an FPointA.
        /// </summary>
        static List<FPointA> ReadPoints(IVertexEnumerator e)
        {
            var got = new List<FPointA>();
            e.Reset();
            while (e.MoveNext()) got.Add((FPointA)e.Current);
            return got;
        }
    }
}

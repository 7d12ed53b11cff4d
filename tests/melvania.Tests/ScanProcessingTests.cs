// Scan processing as the converter joins it: MFHelper.Init reads the header and the parameter file
// embedded in the scan, BuildPack runs the cloud, point and picture tasks in one pass over the scan
// (MFC3DFile -> MFSinglePass -> MFSingleProcessPoint -> MFArea -> MFResolve -> MFFiltering ->
// MF_BTXPartV2/SaveBTXv2, MFSavePoints, MFCreatePartRSP). The outputs are read back and checked
// against the synthetic wall the scan was made of.
using System;
using System.Collections.Generic;
using System.IO;
using melvania.processing.mflib.common;
using melvania.processing.mflib.helper;
using melvania.processing.mflib.project;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;
using Xunit;

namespace melvania.Tests
{
    public class ScanProcessingTests : IClassFixture<ScanProcessingTests.Run>
    {
        public class Run : IDisposable
        {
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "scanproc-" + Guid.NewGuid().ToString("N"));
            public readonly MFSavePointCloudPack Btx, Ptb;
            public readonly MFBuildPicturePack Pic;
            /// <summary>Air refraction the processing divides the distances by.</summary>
            public readonly double Refr;

            public Run()
            {
                Directory.CreateDirectory(Dir);
                string c3d = Path.Combine(Dir, "wall.c3d");
                SyntheticScan.Write(c3d);
                var h = new MFHelper();
                h.Init(c3d, null, Dir);
                Refr = h.GetDefaultRefraction(0.0);
                h.SetRefraction(Refr);
                Btx = new MFSavePointCloudPack { Name = Path.Combine(Dir, "wall_ex.btx"), Fmt = "btx" };
                Ptb = new MFSavePointCloudPack { Name = Path.Combine(Dir, "wall_ex.ptb"), Fmt = "ptb" };
                Pic = new MFBuildPicturePack { PPD = SyntheticScan.Density, SaveDistance = true };
                h.BuildPack(new List<IMFParamsPack> { Btx, Ptb, Pic });
                h.Close();
            }

            public void Dispose() { Directory.Delete(Dir, true); }
        }

        readonly Run run;
        public ScanProcessingTests(Run r) { run = r; }

        // A point (µm) of the processed scan lies on the wall; bright ones lie on a marker (one
        // grid step of slack at the marker edges).
        void AssertOnWall(double x, double y, double z, bool bright, double tol)
        {
            Assert.InRange(x * run.Refr, SyntheticScan.WallX - tol, SyntheticScan.WallX + tol);
            if (bright)
                Assert.True(NearMarker(y * run.Refr, z * run.Refr), $"bright point ({y:F0}, {z:F0}) off the markers");
        }

        static bool NearMarker(double y, double z)
        {
            double slack = SyntheticScan.WallX * Math.PI / 180 / SyntheticScan.Density;
            foreach (double[] m in SyntheticScan.Markers)
                if (Math.Abs(y - m[0]) <= SyntheticScan.MarkerHalf + slack && Math.Abs(z - m[1]) <= SyntheticScan.MarkerHalf + slack)
                    return true;
            return false;
        }

        [Fact]
        public void CloudSavedAsBtxLiesOnTheWall()
        {
            Assert.True(run.Btx.Ready);
            IReadBTX r = ReadBTXHelper.OpenFile(run.Btx.Name);
            int n = 0, bright = 0;
            try
            {
                BTXPoint[] buf;
                int col, y0, len;
                while (r.ReadNextSegmentFloat(out buf, out col, out y0, out len))
                    for (int i = 0; i < len; i++)
                    {
                        if (buf[i].Empty3D) continue;
                        // Intensity is the squared stored amplitude: markers saturate, the wall does not.
                        bool b = buf[i].Intensity > 1e9;
                        AssertOnWall(buf[i].X, buf[i].Y, buf[i].Z, b, 100);
                        n++;
                        if (b) bright++;
                    }
            }
            finally { r.Close(); }
            Assert.True(n > 5000, $"{n} points");
            Assert.True(bright > 60, $"{bright} marker points");
        }

        [Fact]
        public void PointsSavedAsPtbLieOnTheWall()
        {
            Assert.True(run.Ptb.Ready);
            // PTB: 28-byte header (tag, 0, 8, point count, unit in µm, 1, data size), then 12 bytes
            // per point: x, y, z as 24-bit integers of the unit and a 16-bit intensity.
            byte[] b = File.ReadAllBytes(run.Ptb.Name);
            int n = BitConverter.ToInt32(b, 12), unit = BitConverter.ToInt32(b, 16);
            Assert.Equal(28 + 12 * n, b.Length);
            Assert.True(n > 5000, $"{n} points");
            for (int i = 0; i < n; i++)
            {
                int o = 28 + 12 * i;
                int x = b[o] | b[o + 1] << 8 | (sbyte)b[o + 2] << 16;
                int y = b[o + 3] | b[o + 4] << 8 | (sbyte)b[o + 5] << 16;
                int z = b[o + 6] | b[o + 7] << 8 | (sbyte)b[o + 8] << 16;
                int a = BitConverter.ToUInt16(b, o + 9);
                AssertOnWall((double)x * unit, (double)y * unit, (double)z * unit, a == 32767, unit);
            }
        }

        [Fact]
        public void AmplitudePictureShowsTheWallAndItsMarkers()
        {
            RSPadCS pic = run.Pic.Result;
            Assert.NotNull(pic);
            var A = (MemS)pic.RSP.GetBedArray("A");
            var D = (MemI)pic.RSP.GetBedArray("D");
            int wall = 0, bright = 0;
            for (int x = 0; x < A.NX; x++)
                for (int y = 0; y < A.NY; y++)
                {
                    if (A[x, y] == 0) continue;
                    bool b = A[x, y] > (SyntheticScan.WallAmp + SyntheticScan.MarkerAmp) / 2;
                    VD3 p = pic.GetPoint(x, y, D[x, y]);
                    AssertOnWall(p.X, p.Y, p.Z, b, 2000);
                    if (b) bright++; else wall++;
                }
            Assert.True(wall > 4000, $"{wall} wall pixels");
            Assert.True(bright > 60, $"{bright} marker pixels");
        }

        // A subscene made without filter parameters filters with the default ones, as the
        // calibration's amplitude pictures do.
        [Fact]
        public void PictureWithoutFilterParametersIsThePictureWithTheDefaultOnes()
        {
            var h = new MFHelper();
            h.Init(Path.Combine(run.Dir, "wall.c3d"), null, run.Dir);
            try
            {
                MFScene scene = h.InitDefaultScene();
                var def = (MemS)new MFSubscene(scene, new MFFiltersExt()).ComputeAmpPicture(SyntheticScan.Density, 40000000, true).RSP.GetBedArray("A");
                var none = (MemS)new MFSubscene(scene, null).ComputeAmpPicture(SyntheticScan.Density, 40000000, true).RSP.GetBedArray("A");
                Assert.Equal(def.NX * def.NY, none.NX * none.NY);
                for (int x = 0; x < def.NX; x++)
                    for (int y = 0; y < def.NY; y++)
                        Assert.Equal(def[x, y], none[x, y]);
            }
            finally { h.Close(); }
        }

        // The scan's parameter file as the processing reads it (MFHelper.ReadConfig): the ray of
        // the mirror and the resolver that joins the phases of the frequencies into a distance.

        [Fact]
        public void TheRayAtTheEndOfAMirrorTurnJoinsTheRayAtItsStart()
        {
            var defl = (melvania.CorrLib.SphericalRayDeflector)MFHelper.ReadConfig(SyntheticScan.ZendenixPath, SyntheticScan.Configuration).Deflector;
            // half a table step before the full turn (2^28 units), between the last step and the turn's start
            VD3 last, first, mid;
            defl.GetRawPoint(0x0FFFF000, 0x1000000, SyntheticScan.WallX, out last);
            defl.GetRawPoint(0, 0x1000000, SyntheticScan.WallX, out first);
            defl.GetRawPoint(0x0FFFF800, 0x1000000, SyntheticScan.WallX, out mid);
            Assert.True((mid - (last + first) * 0.5).Length() < 1, mid + " between " + last + " and " + first);
        }

        [Fact]
        public void PhasesOfWeightedFrequenciesResolveToTheirDistance()
        {
            // the wall's two frequencies (1.215 and 77.76 MHz, 1 and 64 cycles per unambiguous
            // range), the second weighted 4 times as the parameter file's resolve entry says
            string xml = File.ReadAllText(SyntheticScan.ZendenixPath).Replace("</OpModes>",
                "</OpModes>\n    <ResolveAmbiguityGroup>\n      <ResolveAmbiguityConf ConfKey=\"Standard\" Weight=\"1 4\" />\n    </ResolveAmbiguityGroup>");
            melvania.CorrLib.RayInfoEx rays = MFHelper.ReadConfig(melvania.lib.RelPRV.RelPrvContent.FromString(xml), SyntheticScan.Configuration);
            melvania.CorrLib.MFResolver res = rays.GetResolver();
            foreach (double s in new[] { 0.1, 0.37, 0.8 })
            {
                int[] ph = new int[rays.NFreqs()];
                for (int i = 0; i < ph.Length; i++)
                {
                    double cyc = s * Math.Round(rays.Freq(i) / rays.MinFreq());
                    ph[i] = unchecked((int)(long)Math.Round((cyc - Math.Floor(cyc)) * 4294967296.0));
                }
                Assert.Equal(s, res.GetSyntPhase(ph, 0.5), 6);
            }
        }

        // Two meshes in a row on one project that keeps no resolved-points file (the project
        // setting SaveResolvedPoints off): the second is resolved from the scan again and is as
        // full as the first.
        [Fact]
        public void SecondMeshOfAProjectHasThePointsOfTheFirst()
        {
            string dir = Path.Combine(Path.GetTempPath(), "scanmesh-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string c3d = Path.Combine(dir, "wall.c3d");
                SyntheticScan.Write(c3d);
                var h = new MFHelper();
                h.Init(c3d, null, dir);
                h.Parm.SaveResolvedPoints = false;
                h.SetRefraction(h.GetDefaultRefraction(0.0));
                var res = SphericalResolution.FromPPD(SyntheticScan.Density);
                string m1 = Path.Combine(dir, "a.msh"), m2 = Path.Combine(dir, "b.msh");
                h.BuildMesh(m1, res, 1000000);
                h.BuildMesh(m2, res, 1000000);
                h.Close();
                // Header chunk: tag, 0, 8, vertex count, face count.
                int n1 = BitConverter.ToInt32(File.ReadAllBytes(m1), 12);
                Assert.True(n1 > 1000, $"{n1} vertices");
                Assert.True(File.Exists(m2), "second mesh not written");
                Assert.Equal(n1, BitConverter.ToInt32(File.ReadAllBytes(m2), 12));
            }
            finally { Directory.Delete(dir, true); }
        }

        // The cloud of a part of the scan (pan 80-100°, mirror 70-90°) holds the same points
        // whether the project built the scene of the whole scan before or not.
        [Fact]
        public void CloudOfAnAreaIsTheSameAfterTheWholeSceneWasBuilt()
        {
            string dir = Path.Combine(Path.GetTempPath(), "scanarea-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string c3d = Path.Combine(dir, "wall.c3d");
                SyntheticScan.Write(c3d);
                SphericalAngle[] area = Array.ConvertAll(new double[] { 80, 100, 70, 90 }, SphericalAngle.FromDeg);
                var n = new int[2];
                for (int k = 0; k < 2; k++)
                {
                    var h = new MFHelper();
                    h.Init(c3d, null, dir);
                    h.SetRefraction(h.GetDefaultRefraction(0.0));
                    if (k == 1)
                        h.InitDefaultScene();
                    var ptb = new MFSavePointCloudPack { Name = Path.Combine(dir, k + ".ptb"), Fmt = "ptb" };
                    h.BuildPack(new List<IMFParamsPack> { ptb }, area);
                    h.Close();
                    n[k] = BitConverter.ToInt32(File.ReadAllBytes(ptb.Name), 12);
                }
                Assert.True(n[0] > 500, $"{n[0]} points");
                Assert.Equal(n[0], n[1]);
            }
            finally { Directory.Delete(dir, true); }
        }

        // An area of a picture of both scan halves (10 front columns, a gap of 2, 10 back columns
        // from 180°) that ends on the first back column keeps that column as a second box.
        [Fact]
        public void AnAreaEndingOnTheFirstBackColumnKeepsThatColumn()
        {
            var sr = new ScanRect();
            ScanRect.SetIntParams(sr.ScanRectData, 22, 10, 10, 10, 12, 360, 360, 0, 180, 0, 1);
            double[][] deg = ScanRect.RegionsToDegrees(sr.ScanRectData, new[] { new[] { 5, 12, 0, 9 } }, false);
            Assert.Equal(2, deg.Length);
            Assert.Equal(new double[] { 180, 180, -9, 0 }, deg[1]);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.processing.mflib.common;
using melvania.processing.mflib.helper;
using melvania.sc.Deflection;
using melvania.sc.RalvivikBridge;
using melvania.sc.ScanDeflection;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;
using norlania.lib.math.scan;
using Xunit;

namespace melvania.Tests
{
    /// <summary>
    /// A spherical scan in the code's emulation mode on zendenix/scan.zendenix (the DSP scanner of
    /// hardware.zendenix with its phase and deflection corrections), the head stream replayed
    /// from a file the recorder wrote (SDK.StreamFromFile, SDK.EmulationC3DFile).
    /// </summary>
    [Collection("Scanner hardware")]
    public class SphericalScanTests
    {
        /// <summary>
        /// Point count and the least and greatest distance from the origin (µm) of a PTB cloud.
        /// </summary>
        static int Ranges(string fn, out double rmin, out double rmax)
        {
            byte[] b = File.ReadAllBytes(fn);
            int n = BitConverter.ToInt32(b, 12), unit = BitConverter.ToInt32(b, 16);
            rmin = double.MaxValue;
            rmax = 0;
            for (int i = 0; i < n; i++)
            {
                int o = 28 + 12 * i;
                double x = b[o] | b[o + 1] << 8 | (sbyte)b[o + 2] << 16;
                double y = b[o + 3] | b[o + 4] << 8 | (sbyte)b[o + 5] << 16;
                double z = b[o + 6] | b[o + 7] << 8 | (sbyte)b[o + 8] << 16;
                double r = Math.Sqrt(x * x + y * y + z * z) * unit;
                rmin = Math.Min(rmin, r);
                rmax = Math.Max(rmax, r);
            }
            return n;
        }

        /// <summary>
        /// The scan runs to its end on the replayed stream, the on-the-fly processing draws the
        /// preview and saves the cloud meanwhile, and the converter reads the written scan back to
        /// the same points: every point of the stream carries the same phases, so all lie at one
        /// distance.
        /// </summary>
        [Fact]
        public void SphericalScanReplaysTheRecordedStreamIntoAScanTheConverterReads()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sphscan-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string stream = Path.Combine(dir, "head.dat"), c3d = Path.Combine(dir, "scan.c3d"), cloud = Path.Combine(dir, "rt.ptb");
            HWDebugging.EmulationMode = true;
            HWDebugging.CameraDelay = 0;
            string prv = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zendenix", "scan.zendenix");
            Assert.True(ScannerEnv.SetPrvContent(File.ReadAllBytes(prv)));
            ScannerLibBase.InitScannerLib();
            ScannerLibBase.InitErrorHandler = new ErrorHandler();
            Assert.True(new ScannerLibBase().InitParameters(new DeflectionModuleManagerBuilder()));
            Assert.True(ScannerLibBase.DeviceInit());
            try
            {
                var spd = new SphericalScanData(ScannerEnv.OpModes.GetConfigParams("Standard"))
                {
                    Configuration = "Standard",
                    ScanFileName = c3d,
                    UseRTImageResolution = true,
                    RTImageResolution = 4,
                };
                spd.HDens = 2;
                spd.VDens = 2;
                spd.Areas.Init(new[] { new double[] { 10, 20, 45, 135 } });

                // The head stream of the scan: one mirror turn per pan step over the azimuth
                // segment (the area and its margin), with the scanner's encoder counts.
                IEncoderData enc = ScannerEnv.OpModes.GetEncoderData();
                var recs = SyntheticStream.Scan(1024, enc.EncMirror, enc.EncPan, (int)Math.Round(10.5 * spd.HDens),
                    (int)Math.Round(360 * spd.VDens), 16, 10, 20.5,
                    (c, i) => new short[] { 0, 2000, 2000, 0, 0, 0, 2000, 2000, 0, 4000 });
                new StreamWriteSegment(new SampleChain(SyntheticStream.Descriptor(1024, enc.EncMirror, enc.EncPan),
                    SyntheticStream.Words(recs), 0x10000), stream).RunSyncForced();
                HWDebugging.StreamFromFile = true;
                HWDebugging.EmulationC3DFile = stream;

                var ppf = new ProcessOnTheFly(spd, cloud, 1000);
                ISphericalScannerRun run = ScanSphericalStarter.GetScanStarter(spd, ScanWriterN.OpenDiskC3DFile(c3d));
                // the scan's start angle and sector span the area's azimuth range
                Assert.Equal(new[] { 10.0, 20.0 }, new[] { run.ScanInfo.StartAngle, run.ScanInfo.StartAngle + run.ScanInfo.Sector });
                run.ProcBuf = ppf.GetProc();
                run.SavePrecomputedStream = true;
                Assert.True(run.Run(spd));
                ppf.Close();

                // Preview: 4 pixels per degree over the 10 x 90 degree area, lit where the scan has points.
                Bitmap bmp = ppf.GetRuntimeBMP();
                Assert.Equal(new Size(40, 360), bmp.Size);
                int lit = 0;
                for (int x = 0; x < bmp.Width; x++)
                    for (int y = 0; y < bmp.Height; y++)
                        if (bmp.GetPixel(x, y).R > 0) lit++;
                Assert.True(lit > 40 * 360 * 9 / 10, $"{lit} lit pixels");

                double r0, r1;
                Assert.True(Ranges(cloud, out r0, out r1) > 500);
                Assert.True(r1 - r0 < 1000, $"on-the-fly cloud at {r0:F0}..{r1:F0} µm");

                var h = new MFHelper();
                h.Init(c3d, null, dir);
                double refr = h.GetDefaultRefraction(0.0);
                h.SetRefraction(refr);
                var ptb = new MFSavePointCloudPack { Name = Path.Combine(dir, "scan.ptb"), Fmt = "ptb" };
                h.BuildPack(new List<IMFParamsPack> { ptb });
                h.Close();
                Assert.True(ptb.Ready);
                double c0, c1;
                Assert.True(Ranges(ptb.Name, out c0, out c1) > 5000);
                Assert.InRange(c0 * refr, r0 - 1000, r1 + 1000);
                Assert.InRange(c1 * refr, r0 - 1000, r1 + 1000);
            }
            finally
            {
                HWDebugging.StreamFromFile = false;
                HWDebugging.EmulationC3DFile = "";
                ScannerLibBase.DeviceClose();
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The OEM scan starter on the replayed stream: a scan that runs to its end is not
        /// reported to its listeners as stopped.
        /// </summary>
        [Fact]
        public void OEMScanThatRunsToItsEndIsNotReportedStopped()
        {
            string dir = Path.Combine(Path.GetTempPath(), "oemscan-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            HWDebugging.EmulationC3DFile = SyntheticStream.WriteHeadStream(Path.Combine(dir, "head.dat"));
            HWDebugging.StreamFromFile = true;
            Assert.True(new ScannerLibBase().InitParameters(new DeflectionModuleManagerBuilder()));
            Assert.True(ScannerLibBase.DeviceInit());
            try
            {
                var spd = new SphericalScanData(ScannerEnv.OpModes.GetConfigParams("Standard"))
                    { Configuration = "Standard", ScanFileName = Path.Combine(dir, "scan.c3d") };
                spd.HDens = 2;
                spd.VDens = 2;
                var run = ScanOEMStarter.GetOEMScanStarter(spd, ScanWriterN.OpenDiskC3DFile(spd.ScanFileName));
                var phases = new List<ScanPhaseEvent>();
                run.ScanSectionCompleted += e => phases.Add(e.phaseEvt);
                Assert.True(run.Run(spd));
                Assert.Equal(new[] { ScanPhaseEvent.StartScan, ScanPhaseEvent.EndScan }, phases.ToArray());
            }
            finally
            {
                HWDebugging.StreamFromFile = false;
                HWDebugging.EmulationC3DFile = "";
                ScannerLibBase.DeviceClose();
                Directory.Delete(dir, true);
            }
        }
    }
}

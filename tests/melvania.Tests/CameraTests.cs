// processing.camera: colour from photos through a camera model made from a camera xml.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using melvania.lib.Streaming;
using melvania.processing.camera;
using norlania.lib.math.geom;
using Xunit;

namespace melvania.Tests
{
    public class CameraTests : IDisposable
    {
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "camera-" + Guid.NewGuid().ToString("N"));
        public CameraTests() { Directory.CreateDirectory(m_dir); }
        public void Dispose() { Directory.Delete(m_dir, true); }
        string F(string name) { return Path.Combine(m_dir, name); }

        static void Photo(string path, Color left, Color right)
        {
            using (var b = new Bitmap(64, 48))
            {
                using (var g = Graphics.FromImage(b))
                {
                    g.FillRectangle(new SolidBrush(left), 0, 0, 32, 48);
                    g.FillRectangle(new SolidBrush(right), 32, 0, 32, 48);
                }
                b.Save(path, ImageFormat.Jpeg);
            }
        }

        static void AssertNear(Color want, Color got)
        {
            Assert.True(Math.Abs(want.R - got.R) < 40 && Math.Abs(want.G - got.G) < 40 && Math.Abs(want.B - got.B) < 40, $"want {want}, got {got}");
        }

        [Fact]
        public void CameraProcessing_OnScannerCameraColoursPointsFromThePhotosOfTheScan()
        {
            // one fisheye camera on the scanner (plain stereographic lens), looking along +X at pan 0;
            // the scan took a photo at pan 0 and one at pan 180, each drawn with a left and a right half
            string photos = F("scan_img");
            Directory.CreateDirectory(photos);
            Photo(Path.Combine(photos, "p0.jpg"), Color.Red, Color.Lime);
            Photo(Path.Combine(photos, "p180.jpg"), Color.Blue, Color.Yellow);
            string scan = F("scan.c3d");
            var rf = new RecFile(scan);
            rf.AddComment("ShotTime=1700000000:0:p0.jpg:cam1");
            rf.AddComment("ShotTime=1700000030:180:p180.jpg:cam1");
            rf.Close();
            string xml = F("onscanner.xml");
            File.WriteAllText(xml, "<?xml version=\"1.0\"?>\n<CameraSetData type=\"onscanner\">\n" +
                "  <camera id=\"cam1\" position=\"0,-1,0,0,0,1,-1,0,0,0,0,0\" parameters=\"0 0 1 0 1 0 0 0\" />\n</CameraSetData>\n");

            ICamera cam = CameraProcessing.CreateCamera(photos, xml, scan);
            Assert.IsType<OnScannerCamera>(cam);
            bool ok;
            // +X, to the left (+Y) and to the right (-Y) of the first photo's view
            AssertNear(Color.Red, cam.GetColor(new VD3(5e6, 1e6, 0), out ok)); Assert.True(ok);
            AssertNear(Color.Lime, cam.GetColor(new VD3(5e6, -1e6, 2e5), out ok)); Assert.True(ok);
            // -X: the second photo, its left is -Y
            AssertNear(Color.Blue, cam.GetColor(new VD3(-5e6, -1e6, 0), out ok)); Assert.True(ok);
            AssertNear(Color.Yellow, cam.GetColor(new VD3(-5e6, 1e6, -2e5), out ok)); Assert.True(ok);
            cam.Dispose();
        }

        [Fact]
        public void CameraProcessing_ImportPhotosMovesTheBurstPhotoOfEachShotBesideItsScan()
        {
            // Import Photos of ProcessC3DForm: scan a took three shots, scan b two; the camera took
            // each shot as a burst of two photos a second apart, and the later photo is the one used
            const long T = 1700000000;
            string photos = F("photos");
            Directory.CreateDirectory(photos);
            string[] scans = { F("a.c3d"), F("b.c3d") };
            long[][] shots = { new[] { T, T + 30, T + 60 }, new[] { T + 100, T + 130 } };
            for (int s = 0; s < 2; s++)
            {
                var rf = new RecFile(scans[s]);
                foreach (long t in shots[s])
                {
                    rf.AddComment($"ShotTime={t}:0:p{t - T}b.jpg:cam1");
                    for (int k = 0; k < 2; k++)
                    {
                        string jpg = Path.Combine(photos, $"p{t - T}{(char)('a' + k)}.jpg");
                        Photo(jpg, Color.Red, Color.Lime);
                        File.SetLastWriteTimeUtc(jpg, DateTimeOffset.FromUnixTimeSeconds(t + k).UtcDateTime);
                    }
                }
                rf.Close();
            }
            int n;
            Assert.True(OnScannerCamera.SortPhotosByScans(photos, scans, out n));
            Assert.Equal(5, n);
            Assert.Equal(new[] { "p0b.jpg", "p30b.jpg", "p60b.jpg" }, Array.ConvertAll(Directory.GetFiles(F("a_img")), Path.GetFileName).OrderBy(x => x));
            Assert.Equal(new[] { "p100b.jpg", "p130b.jpg" }, Array.ConvertAll(Directory.GetFiles(F("b_img")), Path.GetFileName).OrderBy(x => x));
        }

        [Fact]
        public void CameraProcessing_OnScannerCameraWithNoCameraIdInItsXmlCanBeCopied()
        {
            // a placed on-scanner camera is copied to save its new position; a camera of the xml
            // without an id (one camera takes every photo) leaves its fisheye camera unnamed
            string photos = F("scan_img");
            Directory.CreateDirectory(photos);
            Photo(Path.Combine(photos, "p0.jpg"), Color.Red, Color.Lime);
            string scan = F("scan.c3d");
            var rf = new RecFile(scan);
            rf.AddComment("ShotTime=1700000000:0:p0.jpg");
            rf.Close();
            string xml = F("onscanner.xml");
            File.WriteAllText(xml, "<?xml version=\"1.0\"?>\n<CameraSetData type=\"onscanner\">\n" +
                "  <camera position=\"0,-1,0,0,0,1,-1,0,0,0,0,0\" parameters=\"0 0 1 0 1 0 0 0\" />\n</CameraSetData>\n");

            var cam = (OnScannerCamera)CameraProcessing.CreateCamera(photos, xml, scan);
            OnScannerCamera copy = cam.Copy();
            Assert.Null(copy.Cameras[0].name);
            Assert.Equal(cam.Cameras[0].Cameras.Length, copy.Cameras[0].Cameras.Length);
            copy.Dispose();
            cam.Dispose();
        }
    }
}

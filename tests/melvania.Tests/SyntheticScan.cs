// Test helper: writes a small synthetic .c3d scan with the project's own writers. The container and
// the header comments come from RecFile in the order ScanWriterN.SaveParameters writes them
// (ScanTime, PrvName, Configuration, ScannerId, the scan parameters, then "PrvFile=" with the
// parameter file embedded as plain XML, as MFHelper.GetZendenixFromFile reads it). The payload is
// one amplitude/distance section (tag 1304, R_PrecomputedWork) per pan column, laid out as
// FastScanFilter.SaveCoil writes it and MFAmpDistSectRead reads it: 48 header bytes (magic,
// clock, start time, first and last mirror angle, mirror step, time step, coil number, number of
// points), then {pan, mirror, amplitude 16.16, distance µm} per point.
//
// The scene: a flat wall, the plane x = WallX (µm), in front of a scanner with the geometry of
// zendenix/wall.zendenix; rectangular bright markers on it. Distances are computed with the
// deflector the scan's own parameter file gives, so the processed points lie on the wall.
using System;
using System.IO;
using System.Runtime.InteropServices;
using melvania.CorrLib;
using melvania.lib.Streaming;
using melvania.processing.mflib.helper;
using melvania.lib.RelPRV;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.Tests
{
    public static class SyntheticScan
    {
        /// <summary>Parameter file of the synthetic scanner (copied beside the tests).</summary>
        public static string ZendenixPath =>
            Path.Combine(Path.GetDirectoryName(typeof(SyntheticScan).Assembly.Location), "zendenix", "wall.zendenix");

        public const string Configuration = "Standard";
        public const string ScannerId = "4711";

        /// <summary>The wall: plane x = WallX, in µm.</summary>
        public const double WallX = 4000000;
        /// <summary>Amplitude of the wall and of the markers (before the 16.16 scaling).</summary>
        public const double WallAmp = 3000, MarkerAmp = 30000, DarkAmp = 300;
        /// <summary>Markers on the wall: centre (y, z) and half size, in µm.</summary>
        public static readonly double[][] Markers =
        {
            new double[] { -800000, 500000 },
            new double[] { 600000, 700000 },
            new double[] { 200000, -900000 },
        };
        public const double MarkerHalf = 150000;

        /// <summary>Scanned pan range and mirror range (degrees), density (points per degree): one column per
        /// mirror turn, of which the part in the mirror range is written, a quarter step into each grid step.</summary>
        public const double PanStart = 70, PanEnd = 110, MirrStart = 60, MirrEnd = 120, Density = 1.5;

        const long MAGIC = 0x4D454F4850525553;

        /// <summary>
        /// Writes the scan to path; returns the number of points written.
        /// </summary>
        public static int Write(string path) => Write(path, false);

        /// <summary>
        /// As Write(path); with checker the markers are checkerboards (bright where (y - yc)(z - zc)
        /// &gt; 0, dark elsewhere), the targets the cross search looks for; comments go into the
        /// header after the scan parameters (e.g. "ShotTime=...").
        /// </summary>
        public static int Write(string path, bool checker, params string[] comments)
        {
            string xml = File.ReadAllText(ZendenixPath);
            RayInfoEx conf = MFHelper.ReadConfig(RelPrvContent.FromString(xml), Configuration);
            var defl = (SphericalRayDeflector)conf.Deflector;

            var rf = new RecFile(path);
            rf.AddComment("ScanTime=" + new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc));
            rf.AddComment("PrvName=" + Path.GetFileName(ZendenixPath));
            rf.AddComment("Configuration=" + Configuration);
            rf.AddComment("ScannerId=" + ScannerId);
            rf.AddComment("HDens=" + Inv(Density));
            rf.AddComment("VDens=" + Inv(Density));
            rf.AddComment("LeftAngle=" + Inv(PanStart));
            rf.AddComment("RightAngle=" + Inv(PanEnd));
            foreach (string c in comments)
                rf.AddComment(c);
            rf.AddComment("PrvFile=", System.Text.Encoding.UTF8.GetBytes(xml));

            double step = Const.UNITS_PER_DEGREE / Density;
            int ncol = (int)Math.Round((PanEnd - PanStart) * Density);
            int nrow = (int)Math.Round((MirrEnd - MirrStart) * Density);
            int m0 = (int)Math.Round(MirrStart * Const.UNITS_PER_DEGREE);
            int total = 0;
            for (int c = 0; c < ncol; c++)
            {
                int[] w = new int[12 + 4 * nrow];
                int n = 0;
                for (int r = 0; r < nrow; r++)
                {
                    int mirr = Const.ExpandAngleSign(m0 + (int)Math.Round((r + 0.25) * step));
                    // The pan turns on by one column step per mirror turn.
                    int pan = (int)Math.Round(PanStart * Const.UNITS_PER_DEGREE + (c + mirr / Const.UNITS_PER_CIRCLE) * step);
                    VD3 st, dir;
                    defl.GetRawRay(mirr, pan, out st, out dir);
                    if (dir.X <= 1e-6)
                        continue;
                    double t = (WallX - st.X) / dir.X;
                    VD3 p = st + dir * t;
                    double a = !OnMarker(p.Y, p.Z) ? WallAmp : !checker || Bright(p.Y, p.Z) ? MarkerAmp : DarkAmp;
                    int k = 12 + 4 * n++;
                    w[k] = pan;
                    w[k + 1] = mirr;
                    w[k + 2] = (int)Math.Round(a * 65536);
                    w[k + 3] = (int)Math.Round(t);
                }
                w[6] = w[13];
                w[7] = w[12 + 4 * (n - 1) + 1];
                w[8] = (int)Math.Round(step);
                w[9] = 1000;
                w[10] = c;
                w[11] = n;
                byte[] b = new byte[48 + 16 * n];
                Buffer.BlockCopy(w, 0, b, 0, b.Length);
                BitConverter.GetBytes(MAGIC).CopyTo(b, 0);
                BitConverter.GetBytes((long)c * n * 1000).CopyTo(b, 16);
                GCHandle h = GCHandle.Alloc(b, GCHandleType.Pinned);
                try { rf.Add(RecType.R_PrecomputedWork, h.AddrOfPinnedObject(), b.Length); }
                finally { h.Free(); }
                total += n;
            }
            rf.Close();
            return total;
        }

        /// <summary>True where the wall point (y, z) lies on a marker.</summary>
        public static bool OnMarker(double y, double z)
        {
            foreach (double[] m in Markers)
                if (Math.Abs(y - m[0]) <= MarkerHalf && Math.Abs(z - m[1]) <= MarkerHalf)
                    return true;
            return false;
        }

        /// <summary>True where the wall point (y, z) lies on a bright quarter of a checkerboard marker.</summary>
        public static bool Bright(double y, double z)
        {
            foreach (double[] m in Markers)
                if (Math.Abs(y - m[0]) <= MarkerHalf && Math.Abs(z - m[1]) <= MarkerHalf)
                    return (y - m[0]) * (z - m[1]) > 0;
            return false;
        }

        static string Inv(double v) => v.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

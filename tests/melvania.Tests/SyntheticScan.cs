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
//
// For the calibration: a room with spheres and checkerboard probes seen by both mirror faces
// (WriteRoom), its top with a marker near the zenith (WriteTop), and an amplitude target board
// written as C5 stream sections (tag 1204) with phases per frequency (WriteBoard).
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
            var defl = Deflector(xml);
            var extra = new System.Collections.Generic.List<string> { "LeftAngle=" + Inv(PanStart), "RightAngle=" + Inv(PanEnd) };
            extra.AddRange(comments);
            var rf = Begin(path, xml, Density, extra.ToArray());
            int total = WriteSections(rf, defl, PanStart, (int)Math.Round((PanEnd - PanStart) * Density), Density,
                new[] { MirrStart, MirrEnd }, 0, 1, (st, dir) =>
                {
                    if (dir.X <= 1e-6)
                        return null;
                    double t = (WallX - st.X) / dir.X;
                    VD3 p = st + dir * t;
                    return new[] { !OnMarker(p.Y, p.Z) ? WallAmp : !checker || Bright(p.Y, p.Z) ? MarkerAmp : DarkAmp, t };
                });
            rf.Close();
            return total;
        }

        static SphericalRayDeflector Deflector(string xml)
        {
            RayInfoEx conf = MFHelper.ReadConfig(RelPrvContent.FromString(xml), Configuration);
            return (SphericalRayDeflector)conf.Deflector;
        }

        /// <summary>
        /// Header comments, all before the data: scan time, parameter file name, configuration,
        /// scanner, density, the given extra ones, then the parameter file itself.
        /// </summary>
        static RecFile Begin(string path, string xml, double density, string[] extra)
        {
            var rf = new RecFile(path);
            rf.AddComment("ScanTime=" + new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc));
            rf.AddComment("PrvName=" + Path.GetFileName(ZendenixPath));
            rf.AddComment("Configuration=" + Configuration);
            rf.AddComment("ScannerId=" + ScannerId);
            rf.AddComment("HDens=" + Inv(density));
            rf.AddComment("VDens=" + Inv(density));
            foreach (string c in extra)
                rf.AddComment(c);
            rf.AddComment("PrvFile=", System.Text.Encoding.UTF8.GetBytes(xml));
            return rf;
        }

        /// <summary>
        /// One section per pan column from panStart on, one column per mirror turn: the points of
        /// the mirror bands (pairs of start and end angles, degrees), a quarter step into each
        /// grid step. hit(start, direction) gives {amplitude, distance µm} of the ray or null.
        /// The rays are taken at the recorded mirror angle plus mirrErr (angle units): a scanner
        /// whose mirror index is off by that much. Distances are written as the light runs them in
        /// air of refraction index refr. Returns the number of points written.
        /// </summary>
        static int WriteSections(RecFile rf, SphericalRayDeflector defl, double panStart, int ncol, double density,
            double[] bands, int mirrErr, double refr, Func<VD3, VD3, double[]> hit)
        {
            double step = Const.UNITS_PER_DEGREE / density;
            int total = 0;
            for (int c = 0; c < ncol; c++)
            {
                var w = new System.Collections.Generic.List<int>(new int[12]);
                int n = 0;
                for (int bd = 0; bd < bands.Length; bd += 2)
                {
                    int nrow = (int)Math.Round((bands[bd + 1] - bands[bd]) * density);
                    int m0 = (int)Math.Round(bands[bd] * Const.UNITS_PER_DEGREE);
                    for (int r = 0; r < nrow; r++)
                    {
                        int mirr = Const.ExpandAngleSign(m0 + (int)Math.Round((r + 0.25) * step));
                        // The pan turns on by one column step per mirror turn.
                        int pan = (int)Math.Round(panStart * Const.UNITS_PER_DEGREE + (c + mirr / Const.UNITS_PER_CIRCLE) * step);
                        VD3 st, dir;
                        defl.GetRawRay(mirr + mirrErr, pan, out st, out dir);
                        double[] h = hit(st, dir);
                        if (h == null)
                            continue;
                        w.AddRange(new[] { pan, mirr, (int)Math.Round(h[0] * 65536), (int)Math.Round(h[1] * refr) });
                        n++;
                    }
                }
                w[6] = w[13];
                w[7] = w[12 + 4 * (n - 1) + 1];
                w[8] = (int)Math.Round(step);
                w[9] = 1000;
                w[10] = c;
                w[11] = n;
                byte[] b = new byte[48 + 16 * n];
                Buffer.BlockCopy(w.ToArray(), 0, b, 0, b.Length);
                BitConverter.GetBytes(MAGIC).CopyTo(b, 0);
                BitConverter.GetBytes((long)c * n * 1000).CopyTo(b, 16);
                GCHandle h2 = GCHandle.Alloc(b, GCHandleType.Pinned);
                try { rf.Add(RecType.R_PrecomputedWork, h2.AddrOfPinnedObject(), b.Length); }
                finally { h2.Free(); }
                total += n;
            }
            return total;
        }

        /// <summary>
        /// C5 stream sections (tag 1204, R_WorkMFC5), one per pan column, as MFC5SectReader reads
        /// them: the header {1, 64, 0, NConv, NEnc 2, window WW, frequency mask, mirror and pan
        /// pulses per turn, 4 x int.MinValue, record type 5, 3 words}, then the stream: encoder
        /// records {header 0x40 mirror / 0x41 pan, count, time} and point records {header 0xA5,
        /// 31-bit words of channel values, time of the first point}. Points follow each other a
        /// window apart; every channel value goes in absolute form (flag bit 1, 16-bit companded
        /// code), sine halves first; frequency k of the pass is on channel k+1 (mask 1|4, no
        /// high-frequency channel). The phase of frequency k is the distance the light runs, less
        /// its zero phase, in its wavelength; rangeErr(amplitude) is added to that distance.
        /// </summary>
        static int WriteC5Sections(RecFile rf, RayInfoEx conf, double panStart, int ncol, double density,
            double[] bands, double refr, Func<double, double> rangeErr, Func<VD3, VD3, double[]> hit)
        {
            var defl = (SphericalRayDeflector)conf.Deflector;
            const int WW = 4096, NP = 1 << 23, PerRec = 16;
            const int wd2 = WW / 2;   // the reader's delay when the parameter file sets none: half a window
            int[] fr = conf.FreqsForPass(0);
            double step = Const.UNITS_PER_DEGREE / density;
            int total = 0;
            for (int c = 0; c < ncol; c++)
            {
                var w = new System.Collections.Generic.List<int> { 1, 64, 0, fr.Length, 2, WW, 5, NP, NP,
                    int.MinValue, int.MinValue, int.MinValue, int.MinValue, 5, 3, 0, 0, 0 };
                int time = 1000;
                for (int bd = 0; bd < bands.Length; bd += 2)
                {
                    int nrow = (int)Math.Round((bands[bd + 1] - bands[bd]) * density);
                    double m0 = bands[bd] * Const.UNITS_PER_DEGREE;
                    Func<double, double> pan = m => panStart * Const.UNITS_PER_DEGREE + (c + m / Const.UNITS_PER_CIRCLE) * step;
                    var bits = new C5Bits();
                    int first = time;
                    for (int r = 0; r <= nrow; r++, time += WW)
                    {
                        double m = m0 + (r + 0.25) * step;
                        if (r % PerRec == 0 || r == nrow)
                        {
                            bits.Flush(w, first);
                            first = time;
                            Encoder(w, 0x40, m, time - wd2);
                            Encoder(w, 0x41, pan(m), time - wd2);
                        }
                        if (r == nrow)
                            break;
                        VD3 st, dir;
                        defl.GetRawRay(Const.ExpandAngleSign((int)Math.Round(m)), (int)Math.Round(pan(m)), out st, out dir);
                        double[] h = hit(st, dir);
                        double a = h == null ? 0 : h[0], d = h == null ? 0 : h[1] * refr + rangeErr(a);
                        var ch = new int[8];
                        for (int k = 0; k < fr.Length; k++)
                        {
                            IRayCorrData cd = conf.Corrector(fr[k]);
                            double ph = 2 * Math.PI * (d - cd.ZPhase) / cd.WaveLength;
                            ch[k + 1] = C5Code(a * 65536 * Math.Sin(ph));
                            ch[k + 5] = C5Code(a * 65536 * Math.Cos(ph));
                        }
                        foreach (int v in ch)
                            bits.Add(1 | (v & 0xFFFF) << 1, 17);
                        bits.Points++;
                        if (h != null) total++;
                    }
                    // the mirror turns on to the next band
                    time += 64 * WW;
                }
                byte[] b = new byte[4 * w.Count];
                Buffer.BlockCopy(w.ToArray(), 0, b, 0, b.Length);
                GCHandle h2 = GCHandle.Alloc(b, GCHandleType.Pinned);
                try { rf.Add(RecType.R_WorkMFC5, h2.AddrOfPinnedObject(), b.Length); }
                finally { h2.Free(); }
            }
            return total;
        }

        /// <summary>Encoder record: the angle (2^28 units) as a count of NP pulses per turn.</summary>
        static void Encoder(System.Collections.Generic.List<int> w, int key, double angle, int time)
        {
            double a = angle / Const.UNITS_PER_CIRCLE;
            a -= Math.Floor(a);
            w.AddRange(new[] { unchecked((int)0x80000000) | 3 << 24 | key << 16, (int)Math.Round(a * (1 << 23)) & 0x7FFFFF, time });
        }

        /// <summary>The 16-bit code whose decompanded value (MFUnpackC5Record, shift 14 for C5) is nearest v.</summary>
        static int C5Code(double v)
        {
            if (Cvt == null)
            {
                Cvt = new long[0x8000];
                for (int i = 0; i < 0x2000; i++) Cvt[i] = (long)i << 14;
                for (int i = 0x2000; i < 0x3000; i++) Cvt[i] = Cvt[i - 0x1000] * 2 + 1;
                for (int i = 0x3000; i < 0x8000; i++) Cvt[i] = Cvt[i - 0x1000] << 1;
            }
            // negative values: code 0xFFFF - c stands for ~Cvt[c] = -Cvt[c] - 1
            double u = v >= 0 ? v : -v - 1;
            int lo = Array.BinarySearch(Cvt, (long)Math.Round(u));
            if (lo < 0)
            {
                lo = ~lo;
                if (lo == Cvt.Length || (lo > 0 && u - Cvt[lo - 1] < Cvt[lo] - u)) lo--;
            }
            return v >= 0 ? lo : 0xFFFF - lo;
        }
        static long[] Cvt;

        /// <summary>Bit stream of a point record: 31 bits a word, lowest first.</summary>
        class C5Bits
        {
            readonly System.Collections.Generic.List<int> words = new System.Collections.Generic.List<int>();
            long acc;
            int nacc;
            public int Points;

            public void Add(int v, int n)
            {
                acc |= (long)(v & ((1 << n) - 1)) << nacc;
                nacc += n;
                while (nacc >= 31)
                {
                    words.Add((int)(acc & 0x7FFFFFFF));
                    acc >>= 31;
                    nacc -= 31;
                }
            }

            /// <summary>Writes the record of the points added (time: that of the first) and starts anew.</summary>
            public void Flush(System.Collections.Generic.List<int> w, int time)
            {
                if (Points == 0)
                    return;
                if (nacc > 0)
                    words.Add((int)acc);
                w.Add(unchecked((int)0x80000000) | (words.Count + 2) << 24 | 0xA5 << 16);
                w.AddRange(words);
                w.Add(time);
                words.Clear();
                acc = 0;
                nacc = 0;
                Points = 0;
            }
        }

        // The calibration room: both mirror faces over RoomPan degrees of pan see the front and
        // the back of the scanner, in a band of ±RoomBand degrees about the horizon. Spheres and
        // checkerboard probes stand around it at known places in front of the walls of a box room.

        public const double RoomDensity = 3, RoomBand = 12, RoomPan = 130, RoomHalf = 6000000, SphereRadius = 200000, ProbeHalf = 300000;
        public const double SphereAmp = 12000, ProbeBright = 25000, ProbeDark = 800;

        /// <summary>Sphere centres and probe centres (µm) of the room, by azimuth (degrees from +Y
        /// towards +X), elevation (degrees) and range (µm).</summary>
        public static readonly VD3[] RoomSpheres = Place(new double[,] {
            { 30, 7, 4.2e6 }, { 60, -7, 5.0e6 }, { 90, 6, 4.5e6 }, { 120, -6, 5.3e6 }, { 210, 7, 4.0e6 }, { 240, -7, 4.8e6 },
            { 270, 6, 5.1e6 }, { 300, -6, 4.3e6 }, { 15, 9, 4.6e6 }, { 75, -9, 4.4e6 }, { 195, -9, 5.2e6 }, { 255, 9, 4.7e6 } });
        public static readonly VD3[] RoomProbes = Place(new double[,] {
            { 15, -2, 5.0e6 }, { 45, 2, 4.8e6 }, { 75, -2, 5.2e6 }, { 105, 2, 4.7e6 },
            { 195, -2, 5.1e6 }, { 225, 2, 4.9e6 }, { 255, -2, 4.6e6 }, { 285, 2, 5.0e6 } });

        static VD3[] Place(double[,] a)
        {
            var r = new VD3[a.GetLength(0)];
            for (int i = 0; i < r.Length; i++)
            {
                double az = a[i, 0] * Math.PI / 180, el = a[i, 1] * Math.PI / 180;
                r[i] = new VD3(Math.Cos(el) * Math.Sin(az), Math.Cos(el) * Math.Cos(az), Math.Sin(el)) * a[i, 2];
            }
            return r;
        }

        /// <summary>
        /// Writes the scan of the calibration room made by a scanner whose mirror index is off by
        /// mirrErr arc seconds; returns the number of points written.
        /// </summary>
        public static int WriteRoom(string path, double mirrErr)
        {
            string xml = File.ReadAllText(ZendenixPath);
            var rf = Begin(path, xml, RoomDensity, new[] { "LeftAngle=0", "RightAngle=" + Inv(RoomPan),
                "ScanAreas=0," + Inv(RoomPan) + "," + Inv(90 - RoomBand) + "," + Inv(90 + RoomBand) + ",0,"
                    + Inv(RoomPan) + "," + Inv(-90 - RoomBand) + "," + Inv(-90 + RoomBand) });
            int total = WriteSections(rf, Deflector(xml), 0, (int)Math.Round(RoomPan * RoomDensity), RoomDensity,
                new[] { -90 - RoomBand, -90 + RoomBand, 90 - RoomBand, 90 + RoomBand },
                (int)Math.Round(mirrErr * Const.UNITS_PER_ARCSEC), new melvania.processing.mflib.common.MFFiltersExt().AirRefr, RoomHit);
            rf.Close();
            return total;
        }

        /// <summary>Nearest hit of the ray in the room: {amplitude, distance} or null.</summary>
        static double[] RoomHit(VD3 st, VD3 dir)
        {
            double best = double.MaxValue, amp = 0;
            // walls of the box
            double[] d = { dir.X, dir.Y, dir.Z };
            double[] o = { st.X, st.Y, st.Z };
            for (int k = 0; k < 3; k++)
                if (Math.Abs(d[k]) > 1e-9)
                {
                    double t = ((d[k] > 0 ? RoomHalf : -RoomHalf) - o[k]) / d[k];
                    if (t > 0 && t < best) { best = t; amp = WallAmp; }
                }
            foreach (VD3 c in RoomSpheres)
            {
                VD3 oc = st - c;
                double b = oc.CMul(dir), q = b * b - (oc.CMul(oc) - SphereRadius * SphereRadius);
                if (q < 0) continue;
                double t = -b - Math.Sqrt(q);
                if (t > 0 && t < best) { best = t; amp = SphereAmp; }
            }
            foreach (VD3 c in RoomProbes)
            {
                // a square facing the scanner, its sides horizontal and vertical
                VD3 n = c * (1 / c.Length());
                VD3 u = new VD3(n.Y, -n.X, 0);
                u = u * (1 / u.Length());
                VD3 v = new VD3(n.Y * u.Z - n.Z * u.Y, n.Z * u.X - n.X * u.Z, n.X * u.Y - n.Y * u.X);
                double dn = dir.CMul(n);
                if (Math.Abs(dn) < 1e-9) continue;
                double t = (c - st).CMul(n) / dn;
                if (t <= 0 || t >= best) continue;
                VD3 p = st + dir * t - c;
                double pu = p.CMul(u), pv = p.CMul(v);
                if (Math.Abs(pu) > ProbeHalf || Math.Abs(pv) > ProbeHalf) continue;
                best = t;
                amp = pu * pv > 0 ? ProbeBright : ProbeDark;
            }
            return best == double.MaxValue ? null : new[] { amp, best };
        }

        /// <summary>Bright disk on the ceiling near the zenith (µm): seen by both mirror faces of the
        /// top scan, half a pan turn apart.</summary>
        public static readonly VD3 TopMarker = Place(new double[,] { { 10, 75, 3.5e6 } })[0];
        public const double TopMarkerRadius = 150000;

        /// <summary>
        /// Writes the top of the room, 30 degrees about the zenith on both mirror faces over 200
        /// degrees of pan, made by a scanner whose mirror index is off by mirrErr arc seconds.
        /// </summary>
        public static int WriteTop(string path, double mirrErr)
        {
            string xml = File.ReadAllText(ZendenixPath);
            const double density = 2, pan = 200;
            var rf = Begin(path, xml, density, new[] { "LeftAngle=0", "RightAngle=" + Inv(pan),
                "ScanAreas=0," + Inv(pan) + ",150,180,0," + Inv(pan) + ",-180,-150" });
            int total = WriteSections(rf, Deflector(xml), 0, (int)Math.Round(pan * density), density,
                new double[] { -180, -150, 150, 180 }, (int)Math.Round(mirrErr * Const.UNITS_PER_ARCSEC),
                new melvania.processing.mflib.common.MFFiltersExt().AirRefr, (st, dir) =>
                {
                    double[] h = RoomHit(st, dir);
                    VD3 n = TopMarker * (1 / TopMarker.Length());
                    double t = (TopMarker - st).CMul(n) / dir.CMul(n);
                    if (t > 0 && (st + dir * t - TopMarker).Length() < TopMarkerRadius && (h == null || t < h[1]))
                        return new[] { ProbeBright, t };
                    return h;
                });
            rf.Close();
            return total;
        }

        /// <summary>
        /// The marker base of the room as a marker file: probes P1.. (rectangular) for the first
        /// alignment, spheres S1.. (spherical, radius in p1); only the spheres are calibrated on.
        /// </summary>
        public static void WriteRoomBase(string path)
        {
            var m = new System.Collections.Generic.List<MarkerAA>();
            for (int i = 0; i < RoomProbes.Length; i++)
                m.Add(new MarkerAA("P" + (i + 1), RoomProbes[i].X, RoomProbes[i].Y, RoomProbes[i].Z, MarkerType.Rectangular));
            for (int i = 0; i < RoomSpheres.Length; i++)
            {
                var s = new MarkerAA("S" + (i + 1), RoomSpheres[i].X, RoomSpheres[i].Y, RoomSpheres[i].Z, MarkerType.Spherical);
                s.p1 = SphereRadius;
                m.Add(s);
            }
            melvania.processing.markers.io.MarkerIO.SaveFile(path, m, new[] { "#SphericalOnly" }, false);
        }

        // The amplitude target: a board BoardDist in front of the scanner (along +X), facing it,
        // before the walls of the room. Its background has amplitude WallAmp; two horizontal
        // stripes run across it whose amplitude rises from StripeLow at the left edge to
        // StripeHigh at the right; four checkerboard crosses mark its corners. The scanner adds
        // an amplitude-dependent error to the distances it measures.

        public const double BoardDist = 3000000, StripeLow = 600, StripeHigh = 14000, CrossHalf = 30000;
        /// <summary>Cross centres (u, v on the board, µm: u to the left of the scanner's view, v up).</summary>
        public static readonly double[][] BoardCrosses =
        {
            new double[] { -135000, -90000 }, new double[] { 135000, -90000 }, new double[] { 135000, 90000 }, new double[] { -135000, 90000 },
        };
        /// <summary>Corners of the calibrated area (u, v, µm) and the stripes (v from, to).</summary>
        public static readonly double[][] BoardArea =
        {
            new double[] { -105000, -70000 }, new double[] { 105000, -70000 }, new double[] { 105000, 70000 }, new double[] { -105000, 70000 },
        };
        static readonly double[][] Stripes = { new double[] { -50000, -20000 }, new double[] { 20000, 50000 } };

        /// <summary>Board point (u, v) in the scanner's frame.</summary>
        public static VD3 OnBoard(double u, double v) { return new VD3(BoardDist, u, v); }

        static double[] BoardHit(VD3 st, VD3 dir)
        {
            double[] h = RoomHit(st, dir);
            if (dir.X <= 1e-6) return h;
            double t = (BoardDist - st.X) / dir.X;
            VD3 p = st + dir * t;
            double u = p.Y, v = p.Z;
            if (Math.Abs(u) > 170000 || Math.Abs(v) > 125000 || (h != null && h[1] < t)) return h;
            // the crosses' edges are blurred over the footprint of the beam
            foreach (double[] c in BoardCrosses)
                if (Math.Abs(u - c[0]) <= CrossHalf && Math.Abs(v - c[1]) <= CrossHalf)
                    return new[] { (ProbeBright + ProbeDark + (ProbeBright - ProbeDark) * Math.Tanh((u - c[0]) / 1500) * Math.Tanh((v - c[1]) / 1500)) / 2, t };
            foreach (double[] sv in Stripes)
                if (v >= sv[0] && v <= sv[1] && Math.Abs(u) <= 120000)
                    return new[] { StripeLow + (StripeHigh - StripeLow) * (u + 120000) / 240000, t };
            return new[] { WallAmp, t };
        }

        /// <summary>
        /// Writes the C5 scan of the amplitude target (7 x 6 degrees at 60 points per degree)
        /// made by a scanner that measures distances too long by rangeErr(amplitude) µm.
        /// </summary>
        public static int WriteBoard(string path, Func<double, double> rangeErr)
        {
            string xml = File.ReadAllText(ZendenixPath);
            const double density = 60;
            var rf = Begin(path, xml, density, new[] { "LeftAngle=86.5", "RightAngle=93.5", "ScanAreas=86.5,93.5,87,93" });
            int total = WriteC5Sections(rf, MFHelper.ReadConfig(RelPrvContent.FromString(xml), Configuration), 86.5,
                (int)Math.Round(7 * density), density, new double[] { 87, 93 },
                new melvania.processing.mflib.common.MFFiltersExt().AirRefr, rangeErr, BoardHit);
            rf.Close();
            return total;
        }

        /// <summary>
        /// The amplitude markers of the target: the crosses (C1..) and the corners of the
        /// calibrated area (P1.., in order round it).
        /// </summary>
        public static void WriteBoardMarkers(string path)
        {
            var m = new System.Collections.Generic.List<MarkerAA>();
            for (int i = 0; i < BoardCrosses.Length; i++)
            {
                VD3 p = OnBoard(BoardCrosses[i][0], BoardCrosses[i][1]);
                m.Add(new MarkerAA("C" + (i + 1), p.X, p.Y, p.Z, MarkerType.Rectangular));
            }
            for (int i = 0; i < BoardArea.Length; i++)
            {
                VD3 p = OnBoard(BoardArea[i][0], BoardArea[i][1]);
                m.Add(new MarkerAA("P" + (i + 1), p.X, p.Y, p.Z, MarkerType.Rectangular));
            }
            melvania.processing.markers.io.MarkerIO.SaveFile(path, m, new string[0], false);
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

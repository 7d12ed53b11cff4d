/*
 * Tests the scanner server by starting TorsaraHost.exe as a child process and talking to it over
 * WCF channels built like the client's. Start writes the exe's config (emulation mode, scanner id,
 * optional replayed stream) and picks a free loopback port. It then launches the server and polls
 * ScanService until GetState answers. Server output is collected in m_out, so that failing asserts
 * can show it. Registered must run before Start for scanner 4721, so that the server finds its
 * parameter file. Dispose kills the server and deletes the temp folder. Several tests use no
 * server at all: the 2D view, the calculator, the tilt control and SPCModel outside emulation.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using ICaldeLio;
using melvania.c3d2ptx;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.lib.StreamFormats;
using melvania.sc.Deflection;
using melvania.sc.RalvivikBridge;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;
using norlania.lib.math;
using norlania.lib.math.io;
using norlania.lib.math.scan;
using norlania.valsato.ispc;
using Xunit;

namespace melvania.Tests
{
    /// <summary>
    /// The scanner's server (TorsaraHost) started as a program on a free local port, in the
    /// hardware layer's emulation, the scanner's head stream replayed from a file; called through
    /// the client's own proxies (ClientHelper) as RalvivikClient calls it.
    /// </summary>
    [Collection("Scanner hardware")]
    public class RemoteScannerTests : IDisposable
    {
        /// <summary>
        /// A per-instance folder holding the replayed stream, copied parameter files and scan
        /// output; Dispose deletes it.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "remote-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Receives the server's stdout and stderr. It is locked because the data events arrive on
        /// other threads.
        /// </summary>
        readonly StringBuilder m_out = new StringBuilder();
        Process m_server;

        // as RalvivikClient's Main: the client's windows made on the test's thread install no
        // context there, on which the service calls' continuations would wait
        public RemoteScannerTests() { System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false; }

        /// <summary>
        /// Writes the server's settings (emulation, scanner id, replayed stream) and starts it on a
        /// free port; the client helper connects to it at 127.0.0.1 by its switches.
        /// </summary>
        ISPCModel Start(int id, string stream = null)
        {
            Directory.CreateDirectory(m_dir);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TorsaraHost.exe");
            // The config is written as "TorsaraHost.exe.config", the file .NET reads as that exe's
            // application config. The stream settings are only added when a stream path is given.
            File.WriteAllText(exe + ".config", "<configuration><appSettings>"
                + "<add key=\"SDK.EmulationMode\" value=\"true\" />"
                + "<add key=\"SDK.EmulationScannerID\" value=\"" + id + "\" />"
                + "<add key=\"Camera.Delay\" value=\"0\" />"
                + (stream == null ? "" : "<add key=\"SDK.StreamFromFile\" value=\"true\" /><add key=\"SDK.EmulationC3DFile\" value=\"" + stream + "\" />")
                + "</appSettings></configuration>");
            // Port 0 lets the OS choose a free port. The listener is stopped right away, which
            // frees the port for the server, and the server is given the port as an index relative
            // to ClientHelper.BasePort.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int index = ((IPEndPoint)l.LocalEndpoint).Port - ClientHelper.BasePort;
            l.Stop();
            // Started through the same executable that runs the tests, with the quoted exe path
            // and PortIndex=index as arguments.
            var psi = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + exe + "\" PortIndex=" + index)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            m_server = Process.Start(psi);
            // The handlers are attached before BeginOutputReadLine/BeginErrorReadLine, so that no
            // early line is missed.
            m_server.OutputDataReceived += (s, e) => { lock (m_out) m_out.AppendLine(e.Data); };
            m_server.ErrorDataReceived += (s, e) => { lock (m_out) m_out.AppendLine(e.Data); };
            m_server.BeginOutputReadLine();
            m_server.BeginErrorReadLine();

            m_url = "http://127.0.0.1:" + (ClientHelper.BasePort + index);
            m_suffix = index.ToString();
            // Up to 60 tries, 500 ms apart, about 30 s in all. A CommunicationException means the
            // server is not listening yet. A server that has exited fails the test at once,
            // showing its output.
            for (int i = 0; i < 60; i++)
            {
                try
                {
                    ISPCModel model = Proxy<ISPCModel>("/ScanService", ClientBinding());
                    model.GetState();
                    return model;
                }
                catch (CommunicationException)
                {
                }
                Assert.False(m_server.HasExited, Output);
                Thread.Sleep(500);
            }
            throw new TimeoutException("server did not answer: " + Output);
        }

        string m_url, m_suffix;

        /// <summary>
        /// A channel to one of the server's services, as ClientHelper builds it for the client.
        /// </summary>
        T Proxy<T>(string service, Binding binding)
        {
            // Creates a new factory and channel on each call; the address depends on Start having
            // set m_url and m_suffix.
            return new ChannelFactory<T>(binding, new EndpointAddress(m_url + service + m_suffix)).CreateChannel();
        }

        /// <summary>
        /// The binding of the client helper's model proxy (ClientHelper.CreateBinaryBinding).
        /// </summary>
        static Binding ClientBinding()
        {
            // CreateBinaryBinding is non-public and static, so it is reached through reflection.
            // If the method is renamed, GetMethod returns null and the Invoke throws.
            return (Binding)typeof(ClientHelper).GetMethod("CreateBinaryBinding", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
        }

        string Output { get { lock (m_out) return m_out.ToString(); } }

        /// <summary>
        /// Polls GetState every 100 ms, seconds*10 times (60 s gives 600 polls). It returns false
        /// rather than throwing, so the caller can put the state and output in its assert message.
        /// </summary>
        static bool WaitFor(ISPCModel model, Func<SPCState, bool> cond, int seconds = 60)
        {
            for (int i = 0; i < seconds * 10; i++)
            {
                if (cond(model.GetState()))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// The emulated scanner's parameter file in the scanner registry the server reads.
        /// </summary>
        static void Registered(string zendenix)
        {
            // The registry is opened in the default desktop environment, which the test expects
            // the server to read too.
            var env = new melvania.lib.Gen.EnvironmentDescriptionTorsaraDesktop();
            var reg = new melvania.sc.registry.DeviceRegistryManager(TextWriter.Null, env);
            reg.AddScanner(new melvania.sc.registry.ScannerType { id = "4721", name = "NORLANIA-SC", type = "Torsara",
                ScannerBaseConfig = new melvania.sc.registry.RsFileType { file = zendenix } }, TextWriter.Null);
            // The parameter file is copied from the test output's zendenix folder into the
            // registry folder, replacing any copy already there; Save then writes the entry.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zendenix", zendenix), Path.Combine(env.RegistryFolderPath, zendenix), true);
            reg.Save();
        }

        public void Dispose()
        {
            // Restores the default the constructor switched off.
            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = true;
            // Kills the server only if it is still running, then waits up to 10 s for it to exit.
            if (m_server != null && !m_server.HasExited)
            {
                m_server.Kill();
                m_server.WaitForExit(10000);
            }
            if (Directory.Exists(m_dir))
                Directory.Delete(m_dir, true);
        }

        [Fact]
        public void ServerAnswersTheInterfaceVersionTheClientRequires()
        {
            ISPCModel model = Start(5010);
            var version = Proxy<ITorsaraVersionReporter>("/TorsaraVersion", new BasicHttpBinding());
            Assert.Equal(TorsaraInterfaceVersionStatic.InterfaceVersion, version.InterfaceVersion());
            Assert.True(model.GetState().HasFlag(SPCState.Connected), Output);
        }

        [Fact]
        public void UpdatedParameterFileInitializesTheEmulatedScanner()
        {
            // emulated.zendenix, the emulated scanner 5010, handed over as the client's Options
            // "Update" does for a server on this machine: sent by the model wrapper, then
            // registered under the name the server gave it.
            ISPCModel model = Start(5010);
            string fn = Path.Combine(m_dir, "emulated.zendenix");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zendenix", "emulated.zendenix"), fn);
            // The wrapper sends the file to the server. TransferedFileName gives the name the
            // server stored it under, and that name is what gets registered.
            var wrapper = new SPCViews.ModelWrapper(new SPCViews.SPCFormManager(), new norlania.lib.log.FormLogs(), model, false);
            Assert.True(wrapper.Transfer(fn), Output);
            Assert.True(model.RegisterZendenixFile(wrapper.TransferedFileName()), Output);
            Assert.True(WaitFor(model, s => s.HasFlag(SPCState.HardwareInitialized)), model.GetState() + Output);
            Assert.DoesNotContain("Error in Parameter file", Output);
            // The local registry should now map id 5010 to a file with the same content as the one
            // sent.
            string registered = melvania.sc.registry.getrpr.GetScannerParamsFile("5010", TextWriter.Null);
            Assert.Equal(File.ReadAllText(fn), File.ReadAllText(registered));
        }

        [Fact]
        public void ThePreviewPictureShowsInThe2DTabAndAnAreaIsSelectedOnIt()
        {
            // The client's 2D tab (Init2D) given a picture of a full-volume preview's size
            var form = new System.Windows.Forms.Form { ClientSize = new Size(955, 587) };
            var tsc = new System.Windows.Forms.ToolStripContainer { Dock = System.Windows.Forms.DockStyle.Fill };
            form.Controls.Add(tsc);
            var view = new BmpView.ucBmpView(tsc.TopToolStripPanel, 32) { Dock = System.Windows.Forms.DockStyle.Fill };
            tsc.ContentPanel.Controls.Add(view);
            try
            {
                form.Show();
                // A picture of 1488x540; 540 matches the length of the scan line set next.
                view._CreateBmp(1488, 540);
                // Fills column 700 with 540 values of 2000. The assert then expects column 700 to
                // differ from column 699 at row 100.
                view.SetScanLineInUI(700, Enumerable.Repeat((short)2000, 540).ToArray());
                view.PRefresh();
                BmpView.MainBmpViewControl main = view.MainView;
                Assert.NotEqual(main.Background.GetPixel(699, 100), main.Background.GetPixel(700, 100));
                // Mono paints from a clip that starts left of and above the client area
                using (Graphics g = main.CreateGraphics())
                    main.Draw(g, new Rectangle(-5, -5, 941, 588));

                // With the regions tool, two points give opposite corners: (690,20) and (720,300)
                // make a rectangle 30 wide and 280 high.
                main.SetActiveTool("regions");
                var regions = (BmpView.RegionsTool)main.GetActiveTool();
                regions.AddPoint(main, new Point(690, 20));
                regions.AddPoint(main, new Point(720, 300));
                Assert.Equal(new Rectangle(690, 20, 30, 280), (Rectangle)main.Pts[0]);
            }
            finally { form.Close(); }
        }

        [Fact]
        public void CalculatorServiceAnswersTheClientsEstimation()
        {
            Registered("scan.zendenix");
            ISPCModel model = Start(4721);
            Assert.True(WaitFor(model, s => s.HasFlag(SPCState.HardwareInitialized)), model.GetState() + Output);
            // The calculator service has to be created on the server before its endpoint is
            // called.
            model.CreateCalculator();
            IScannerCalculator calc = Proxy<IScannerCalculator>("/CalculatorService", new BasicHttpBinding());
            var regs = new double[] { 10, 20, 45, 135 };
            ScanModeParams mode = calc.SetConfiguration(new ScanModeParams { HDens = 2, VDens = 2, ScanRegions = regs }, model.GetScannerDefaultConfig());
            // The regions are set again on the mode SetConfiguration returned, so the estimate
            // covers the same four values the expected count is computed from.
            mode.ScanRegions = regs;
            double time, size;
            long n;
            calc.GetScanEstimations(ref mode, out time, out n, out size);
            Assert.True(n > 0 && time > 0 && size > 0);
            // The server's point count must match the static count computed locally from the same
            // regions and mode.
            Assert.Equal(SphericalScanData.NPointsStatic(new SphericalAreas(ZPolygon.FromArray(regs).ToDoubleArray()), mode), n);
        }

        string WriteStream()
        {
            Directory.CreateDirectory(m_dir);
            // Writes a synthetic head stream into m_dir; Start passes its path to the server as
            // the file to replay.
            return SyntheticStream.WriteHeadStream(Path.Combine(m_dir, "head.dat"));
        }

        [Fact]
        public void PreviewAndScanBringThePictureBackAndStopEndsADelayedScan()
        {
            Registered("scan.zendenix");
            ISPCModel model = Start(4721, WriteStream());
            Assert.True(WaitFor(model, s => s.HasFlag(SPCState.HardwareInitialized)), model.GetState() + Output);
            var mode = new ScanModeParams { HDens = 2, VDens = 2, ScanRegions = new double[] { 10, 20, 45, 135 },
                ConfigurationName = model.GetScannerDefaultConfig(), IsPreview = true };

            Assert.True(model.Scan(mode), Output);
            Assert.True(WaitFor(model, s => s.HasFlag(SPCState.Scanned) && !s.HasFlag(SPCState.Scanning)), model.GetState() + Output);
            int nx, ny, f, b;
            Assert.True(model.GetImageSize(out nx, out ny, out f, out b));
            Assert.Equal(40, nx);
            int nlines;
            bool closed;
            model.GetImageCurrentNLines(out nlines, out closed);
            Assert.True(closed && nlines > 0, nlines + " lines");
            double[] xs;
            byte[][] lines;
            // Each line is compressed amplitude data. Points with an amplitude above 0 count as
            // lit, and more than half of the nlines*ny points must be lit.
            model.GetNCompressedRawScanLines(0, nlines, out xs, out lines);
            int lit = 0;
            foreach (byte[] l in lines)
                foreach (short a in CompressAmpBuf.Uncompress(l))
                    if (a > 0) lit++;
            Assert.True(lit > nlines * ny / 2, lit + " lit points");

            // Scan Selected Areas: the lit columns of the picture selected, converted as the
            // client converts its selection; they are the pan range the head stream covers
            var sel = new Rectangle((int)xs.Min(), 0, (int)xs.Max() + 2 - (int)xs.Min(), ny);
            mode.ScanRegions = model.ConvertPixelsToRegions(new[] { new SPCRectangle(sel) }, model.GetParams().ConverterString);
            // The pixel selection converted back to angles is expected to lie near the first two
            // region values 10 and 20.
            Assert.InRange(mode.ScanRegions[0], 9, 10.5);
            Assert.InRange(mode.ScanRegions[1], 20, 21);
            mode.IsPreview = false;
            model.SetTiltMode((int)TiltSearchMode.SearchOnce);     // the client's Options default
            // The scan directory is m_dir, so the .c3d file is written there and is the only one
            // found afterwards.
            model.SetScanDirectory(m_dir);
            model.NewScan();
            Assert.True(model.Scan(mode), Output);
            Assert.True(WaitFor(model, s => s.HasFlag(SPCState.Scanned) && !s.HasFlag(SPCState.Scanning)), model.GetState() + Output);
            // Server messages that report zero points would mean the selected area produced
            // nothing.
            Assert.DoesNotContain("NPts=0,", Output);
            Assert.DoesNotContain("Output points: 0", Output);
            // the scan converts to the stream's scene: the selected area's points, all at one range
            C3d2Ptx.ProcessC3DMain(new[] { "-c3d:" + Directory.GetFiles(m_dir, "*.c3d").Single(), "-rprc3d", "-out:" + Path.Combine(m_dir, "scan.ptx") });
            // Skips the first 10 lines of the PTX output and drops "0 0 0 0" rows. For each
            // remaining row it computes sqrt(x²+y²+z²) from the first three values, parsed with
            // the invariant culture.
            double[] r = File.ReadLines(Path.Combine(m_dir, "scan.ptx")).Skip(10).Where(l => l != "0 0 0 0")
                .Select(l => Math.Sqrt(l.Split(' ').Take(3).Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).Sum(v => v * v))).ToArray();
            Assert.True(r.Length > 3000 && r.Max() - r.Min() < 0.001, r.Length + " points");

            TorsaraParams prm = model.GetParams();
            // A 30-second scan delay keeps the next scan waiting, so that Stop arrives before it
            // starts scanning.
            prm.SecondaryOptions.ScanDelay = 30;
            prm.SecondaryOptions.ScanDelayOn = true;
            long ts;
            model.SetParams(prm, "test", out ts);
            model.NewScan();
            Assert.True(model.Scan(mode), Output);
            // Gives the delayed scan 1.5 s to begin before it is stopped.
            Thread.Sleep(1500);
            model.Stop();
            Assert.True(WaitFor(model, s => !s.HasFlag(SPCState.Scanning), 20), model.GetState() + Output);
            // A stopped scan must end without the Scanned flag, and the server log must say so.
            Assert.False(model.GetState().HasFlag(SPCState.Scanned));
            Assert.Contains("Scan Stopped", Output);

            // The log tab: the server's log from its start, through the client's model proxy; a
            // longer log than the binary reader's default string quota reads the same way
            long pos, t1, t2, t3, t4;
            string log, fn, sid;
            int progress, delay;
            BatteryInfo bi;
            bool um;
            // Asking from position 0 returns the log from the server's start.
            model.GetStateDetails(0, out pos, out log, out progress, out t1, out t2, out t3, out t4, out fn, "", out sid, out bi, out delay, out um);
            Assert.Contains("Scan Stopped", log);
            // The binding's reader quota is int.MaxValue, so long log strings are not cut off by
            // the default quota.
            Assert.Equal(int.MaxValue, ClientBinding().CreateBindingElements().Find<BinaryMessageEncodingBindingElement>().ReaderQuotas.MaxStringContentLength);
        }

        [Fact]
        public void AScannerWhoseIdCanNoLongerBeReadIsLookedForAgain()
        {
            // the server's model outside emulation: the hardware layer reports the head connected,
            // then its id cannot be read (unplugged; no USB device here)
            bool emulation = HWDebugging.EmulationMode;
            // EmulationMode is static, so it is restored in finally for the other tests.
            HWDebugging.EmulationMode = false;
            try
            {
                var model = new norlania.valsato.model.SPCModel();
                // Calls the non-public connection handler through reflection, with the connected
                // flag set to true and no sender.
                typeof(norlania.valsato.model.TorsaraModelBase).GetMethod("sc_OnInstrumentConnected", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(model, new object[] { null, new CymeLia.EVInstrumentConnectedArgs(true) });
                // The head counts as connected, yet initialization, the Connected flag and a new
                // connection attempt must all fail.
                Assert.False(model.InitHardware());
                Assert.False(model.GetState().HasFlag(SPCState.Connected));
                Assert.False(model.TryToConnectScanner(0));
            }
            finally { HWDebugging.EmulationMode = emulation; }
        }

        [Fact]
        public void CalculatorBringsAVerticalDensityAboveItsLimitAndTheHorizontalOneIntoTheLimits()
        {
            // as the client asks the calculator to correct a density pair typed beyond the limits
            IScannerCalculator calc = new CaldeLio.CalculatorSpherical();
            var mode = new ScanModeParams { ConfigData = new ConfigModeParams { PointsRate = 1 } };
            // Starts from the highest vertical density allowed and the lowest horizontal density
            // that goes with it.
            mode.VDens = calc.MaxVertDens(mode);
            double hmin = calc.MinHorDens(ref mode, mode.VDens);
            mode.VDens *= 2;
            mode.HDens = 0.75 * hmin;   // above the horizontal limit of the doubled vertical density only
            double h, v;
            // CorrectDensity should report a correction, and the corrected mode must then pass
            // CheckDensityLimits; the error code and values go into the message.
            Assert.True(calc.CorrectDensity(ref mode, false, mode.HDens, mode.VDens, out h, out v));
            int code;
            Assert.True(calc.CheckDensityLimits(mode, out code), "error " + code + ", " + h + " x " + v);
        }

        [Fact]
        public void TheTiltControlSelectsTheModeItIsGivenAndNextScanAsksOnce()
        {
            using (var tilt = new QuabeVel.ucTilt())
            {
                int reported = -1;
                // SetValue's second argument is the mode. Mode 1 is the one the test expects to be
                // reported and to make CheckNextScan answer true exactly once.
                tilt.NotifyUpdateMode = m => reported = m;
                tilt.SetValue(1.5, 2);
                tilt.SetValue(1.5, 1);   // Next Scan
                Assert.Equal(1, reported);
                Assert.True(tilt.CheckNextScan());
                Assert.False(tilt.CheckNextScan());
            }
        }
    }
}

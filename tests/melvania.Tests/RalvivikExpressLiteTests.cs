// The scanner program RalvivikExpressLite (067 SscanMain on 036/037), run as the
// program (beside the tests, under this runtime and display) on synthetic scans (SyntheticScan),
// with its settings in a folder of the test.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using melvania.c3d2ptx;
using melvania.lib.RelPRV;
using melvania.lib.RSParm;
using melvania.processing.mflib.helper;
using melvania.sc.registry;
using melvania.SdkEx.Processing;
using Xunit;

namespace melvania.Tests
{
    [Collection("RalvivikExpressLite")]
    public class RalvivikExpressLiteTests : IDisposable
    {
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "rel-" + Guid.NewGuid().ToString("N"));
        public RalvivikExpressLiteTests() { Directory.CreateDirectory(Path.Combine(m_dir, "cfg")); }
        public void Dispose() { Directory.Delete(m_dir, true); }
        readonly System.Collections.Generic.Dictionary<string, string> m_env = new System.Collections.Generic.Dictionary<string, string>();
        static string Exe { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RalvivikExpressLite.exe"); } }
        string F(string name) { return Path.Combine(m_dir, name); }

        /// <summary>
        /// Runs the program in the test's folder, its settings folder there too; false when it is still
        /// running after the time given (it is then ended).
        /// </summary>
        bool RunProgram(int seconds, params string[] args)
        {
            return RunProgramUntil(seconds, null, args);
        }

        /// <summary>
        /// As RunProgram; with a condition, the program is ended as soon as it holds (true then).
        /// </summary>
        bool RunProgramUntil(int seconds, Func<bool> done, params string[] args)
        {

            var psi = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
                "\"" + Exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = m_dir };
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = F("cfg");
            psi.EnvironmentVariables["TABPLUGIN_REPORT"] = F("plugin.txt");
            foreach (var kv in m_env)
                psi.EnvironmentVariables[kv.Key] = kv.Value;
            using (var p = Process.Start(psi))
            {
                p.OutputDataReceived += delegate { };
                p.ErrorDataReceived += delegate { };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                bool ok = false;
                for (int ms = 0; ms < seconds * 1000 && !ok; ms += 250)
                    ok = p.WaitForExit(250) || (done != null && done());
                if (!p.HasExited)
                {
                    p.Kill();
                    p.WaitForExit();
                }
                return ok;
            }
        }

        /// <summary>
        /// The program's default processing preferences with the given changes, as a file for
        /// /pref: (the scanner parameters taken from the scan, the cloud exported after processing).
        /// </summary>
        string Prefs(params object[] changes)
        {
            SingleScan.InitSDK();
            RootVParams p = (RootVParams)SingleScan.PrefDflt;
            p["Processing/ZendenixFromC3d"] = true;
            p["Filters/PF_ForceExport"] = true;
            for (int i = 0; i < changes.Length; i += 2)
                p[(string)changes[i]] = changes[i + 1];
            p.Save(F("prefs.xml"));
            return F("prefs.xml");
        }

        [Fact]
        public void LoadProcessAndExportWriteThePointsOfTheConverter()
        {
            SyntheticScan.Write(F("wall.c3d"));
            Assert.True(RunProgram(120, "/pref:" + Prefs(), F("wall.c3d")));

            C3d2Ptx.ProcessC3DMain(new[] { "-c3d:" + F("wall.c3d"), "-rprc3d", "-ZUp", "-out:" + F("converter.ptx") });
            Assert.Equal(File.ReadAllText(F("converter.ptx")), File.ReadAllText(F("wall.ptx")));
        }
    
        [Fact]
        public void AFolderOfScansIsProcessedWithTheImportedFiltersAndTheProgramCloses()
        {
            Directory.CreateDirectory(F("scans"));
            SyntheticScan.Write(F("scans/a.c3d"));
            SyntheticScan.Write(F("scans/b.c3d"));
            SysaVio.ProjectParameters filters = SingleScan.ProcDflt;
            filters.Filters.DMax = 4500000;   // µm: the far part of the wall is filtered out
            filters.Filters.UseDMax = true;
            MFFiltersParametersHelper.SaveToFile(filters, F("filters.xml"));

            Assert.True(RunProgram(180, "/pref:" + Prefs(), "/filt:" + F("filters.xml"), F("scans") + "/*.c3d"));

            C3d2Ptx.ProcessC3DMain(new[] { "-c3d:" + F("scans/a.c3d"), "-rprc3d", "-ZUp", "-filters:" + F("filters.xml"), "-out:" + F("converter.ptx") });
            string expected = File.ReadAllText(F("converter.ptx"));
            C3d2Ptx.ProcessC3DMain(new[] { "-c3d:" + F("scans/a.c3d"), "-rprc3d", "-ZUp", "-out:" + F("unfiltered.ptx") });
            Assert.NotEqual(File.ReadAllText(F("unfiltered.ptx")), expected);
            Assert.Equal(expected, File.ReadAllText(F("scans/a.ptx")));
            Assert.Equal(expected, File.ReadAllText(F("scans/b.ptx")));
        }

        [Fact]
        public void AParameterFileArgumentIsRegistered()
        {
            // scanner.zendenix under its own scanner id, so the registry test's entry is untouched
            File.WriteAllText(F("s4731.zendenix"), File.ReadAllText(Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory, "zendenix", "scanner.zendenix")).Replace("4711", "4731"));
            string found = null;
            try
            {
                // the program then shows "Scaner 4731 registered" and ends on its OK
                Assert.True(RunProgramUntil(60, () => (found = getrpr.GetScannerParamsFile("4731", TextWriter.Null)) != null,
                    F("s4731.zendenix")));
                Assert.Equal(File.ReadAllText(F("s4731.zendenix")), File.ReadAllText(found));
            }
            finally
            {
                var reg = new DeviceRegistryManager(TextWriter.Null, DeviceRegistryManager.EnvDescription);
                for (int i = reg.Scanners.Count - 1; i >= 0; i--)
                    if (reg.Scanners[i].id == "4731") reg.Scanners.RemoveAt(i);
                reg.Save();
                if (found != null) File.Delete(found);
            }
        }
    
        /// <summary>
        /// Runs with tests/TabPlugin in the program's Plugin folder.
        /// </summary>
        void WithPlugin(Action run)
        {
            string plugins = Path.Combine(Path.GetDirectoryName(Exe), "Plugin");
            Directory.CreateDirectory(plugins);
            File.Copy(Path.Combine(Path.GetDirectoryName(Exe), "TabPlugin.dll"), Path.Combine(plugins, "TabPlugin.dll"), true);
            try
            {
                run();
            }
            finally
            {
                Directory.Delete(plugins, true);
            }
        }

        [Fact]
        public void APluginInThePluginFolderGetsItsTab()
        {
            // the plug-in writes its tab's caption and the tab control's captions when shown
            WithPlugin(() => Assert.True(RunProgramUntil(60, () => File.Exists(F("plugin.txt")), "/ProcessOnly")));
            string[] report = File.ReadAllText(F("plugin.txt")).Split('\n');
            Assert.Equal("Test Plug-in", report[0]);
            Assert.Equal(new[] { "Scan", "Filtering", "Processing Modes", "Export Filters", "Test Plug-in" },
                report[1].Split('|').Take(5));
        }

        /// <summary>
        /// zendenix/scan.zendenix with the mirror's corrections (C.Mirror: no offsets, the pan
        /// limits of an uncorrected scanner) that the program reads for the pan direction, and
        /// its check sum made again.
        /// </summary>
        string ParameterFileWithMirror()
        {
            var xd = new XmlDocument();
            xd.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zendenix", "scan.zendenix"));
            var ns = new XmlNamespaceManager(xd.NameTable);
            ns.AddNamespace("corr", "corr");
            XmlElement mirror = xd.CreateElement("corr", "C.Mirror", "corr");
            foreach (string a in new[] { "AXR", "RayDirX", "RayDirY", "MirrorAngle", "MirrorAxisAngle" })
                mirror.SetAttribute(a, "0");
            mirror.SetAttribute("MarkerAngles", "-910 910");
            xd.SelectSingleNode("//corr:SphericalDeflectionSystem", ns).AppendChild(mirror);
            var sum = new melvania.lib.RelPRV.CheckSum();
            RelPrvContent.ComputeCheckSum(xd.DocumentElement, sum);
            xd.DocumentElement.SetAttribute("CheckSum", sum.Value.ToString());
            // without a byte order mark, as the scanner's files come (the scan file embeds the
            // file's bytes, and its reader counts the text without the mark)
            using (var w = XmlWriter.Create(F("scan.zendenix"), new XmlWriterSettings { Encoding = new System.Text.UTF8Encoding(false), Indent = true }))
                xd.Save(w);
            return F("scan.zendenix");
        }

        [Fact]
        public void OnTestScannerParametersPreviewAndScanRunAndWriteTheScanAndStopEndsAScan()
        {
            // the program in emulation, the scanner's head stream replayed from a file
            string stream = SyntheticStream.WriteHeadStream(F("head.dat"));
            string config = Exe + ".config", built = File.ReadAllText(config);
            var settings = new XmlDocument();
            settings.LoadXml(built);
            foreach (var kv in new[] { new[] { "SDK.StreamFromFile", "true" }, new[] { "SDK.EmulationC3DFile", stream }, new[] { "Camera.Delay", "0" } })
                ((XmlElement)settings.SelectSingleNode("//appSettings/add[@key='" + kv[0] + "']")).SetAttribute("value", kv[1]);
            settings.Save(config);
            // the plug-in drives the session (tests/TabPlugin/ScanDriver.cs) and reports its steps
            m_env["TABPLUGIN_SCAN"] = ParameterFileWithMirror();
            try
            {
                WithPlugin(() => Assert.True(RunProgramUntil(300, () => File.Exists(F("plugin.txt"))
                    && File.ReadAllText(F("plugin.txt")).Contains("done"))));
            }
            finally
            {
                File.WriteAllText(config, built);
            }
            string[] report = File.ReadAllLines(F("plugin.txt"));
            Assert.Equal("scanner on", report[0]);
            Assert.NotEqual("preview no view", report[1]);
            Assert.Equal("scan", report[2]);
            // a full volume scan of minutes
            Assert.InRange(int.Parse(report[3].Split(' ')[2]), 0, 30);

            // the sector scan and the stopped one; the converter reads the first into points
            string[] scans = Directory.GetFiles(F("cfg"), "*.c3d", SearchOption.AllDirectories).OrderBy(f => f).ToArray();
            Assert.Equal(2, scans.Length);
            C3d2Ptx.ProcessC3DMain(new[] { "-c3d:" + scans[0], "-rprc3d", "-out:" + F("scan.ptx") });
            Assert.True(File.ReadLines(F("scan.ptx")).Skip(10).Count(l => l != "0 0 0 0") > 1000);
        }
    
        [Fact]
        public void SettingsAreExportedImportedResetAndKeptInUserProfiles()
        {
            // the program starts with a preference and a filter changed from their defaults
            string prefs = Prefs();
            SysaVio.ProjectParameters filters = SingleScan.ProcDflt;
            filters.Filters.DMax = 4000;
            filters.Filters.UseDMax = true;
            MFFiltersParametersHelper.SaveToFile(filters, F("filters-in.xml"));
            // the plug-in goes through the File menu (tests/TabPlugin/SettingsDriver.cs)
            Directory.CreateDirectory(F("out"));
            m_env["TABPLUGIN_SETTINGS"] = F("out");
            WithPlugin(() => Assert.True(RunProgram(120, "/pref:" + prefs, "/filt:" + F("filters-in.xml"), "/ProcessOnly")));
            Assert.Equal(new[] { "Export Filters... filters.xml", "Export Preferences... prefs.xml",
                "Export Preferences... prefs-reset.xml", "Import Preferences... prefs.xml",
                "Export Preferences... prefs-imported.xml", "profile loaded in the dialog", "profile loaded", "done" }, File.ReadAllLines(F("plugin.txt")));

            Func<string, object> forceExport = fn =>
            {
                var p = new RootVParams();
                ((VParams)p).Load(fn);
                return p["Filters/PF_ForceExport"];
            };
            Assert.Equal(true, forceExport(F("out/prefs.xml")));
            Assert.Equal(false, forceExport(F("out/prefs-reset.xml")));
            Assert.Equal(true, forceExport(F("out/prefs-imported.xml")));
            SysaVio.ProjectParameters exported = MFFiltersParametersHelper.ReadFromFile(F("out/filters.xml"));
            Assert.True(exported.Filters.UseDMax);
            Assert.Equal(4000, exported.Filters.DMax);

            // the profile: its two files in the settings folder, its name in the list kept at the end
            string cfg = Directory.GetDirectories(F("cfg"), "Cfg", SearchOption.AllDirectories).Single();
            Assert.Equal(File.ReadAllText(F("out/filters.xml")), File.ReadAllText(Path.Combine(cfg, "site_filters")));
            Assert.Equal(true, forceExport(Path.Combine(cfg, "site_prefs")));
            Assert.Equal(new object[] { "site" }, RalvivikExpressLite.UserCfg.DeSerializeXml(Path.Combine(cfg, "UserCfgs.xml")).Configurations.ToArray());
        }

        [Fact]
        public void TheCalibrationTabsButtonsCalibrateLoadedScans()
        {
            // scans of a scanner whose mirror index is off (a room by 300", its top by 1800") and
            // of an amplitude target it measures 2 mm too long at amplitude 0, falling by 2 mm
            // every 7000; the markers base of the room; the scanner's parameter file registered
            foreach (string d in new[] { "room", "zph", "top", "board" })
                Directory.CreateDirectory(F(d));
            SyntheticScan.WriteRoom(F("room/room.c3d"), 300);
            File.Copy(F("room/room.c3d"), F("zph/room.c3d"));
            SyntheticScan.WriteTop(F("top/top.c3d"), 1800);
            SyntheticScan.WriteBoard(F("board/board.c3d"), amp => 2000 * (1 - amp / 7000));
            SyntheticScan.WriteRoomBase(F("room_base.mrk"));
            string folder = getrpr.SetScannerParamsFiles(SyntheticScan.ZendenixPath, TextWriter.Null, true);
            try
            {
                // the plug-in loads each scan and presses its button (tests/TabPlugin/CalibrationDriver.cs);
                // the scans are processed on their front face over the target's elevations
                m_env["TABPLUGIN_CALIBRATION"] = m_dir;
                WithPlugin(() => Assert.True(RunProgram(300, "/pref:" + Prefs("Processing/ZendenixFromC3d", false,
                    "Calibration/CalibrMarkersFileName", F("room_base.mrk"), "Calibration/CalibrPanEncoder", false,
                    "Calibration/CalibrDistDist", false, "Processing/TrimType", "Front", "Processing/LowFrontAngle", -3.0,
                    "Processing/HighFrontAngle", 3.0), "/ProcessOnly")));
                Assert.Equal(new[] { "room", "Register ZENDENIX?", "zph", "Register ZENDENIX?", "top", "Step 1",
                    "Point at the markers", "Step 2", "Step 3", "Step 4", "", "board", "Mark the planes", "", "done" }, File.ReadAllLines(F("plugin.txt")));
                // a scan of the scanner loads, processes and exports with the registered file
                SyntheticScan.Write(F("wall.c3d"));
                Assert.True(RunProgram(120, "/pref:" + Prefs("Processing/ZendenixFromC3d", false), F("wall.c3d")));
                Assert.True(File.Exists(F("wall.ptx")));
            }
            finally
            {
                var reg = new DeviceRegistryManager(TextWriter.Null, DeviceRegistryManager.EnvDescription);
                for (int i = reg.Scanners.Count - 1; i >= 0; i--)
                    if (reg.Scanners[i].id == SyntheticScan.ScannerId) reg.Scanners.RemoveAt(i);
                reg.Save();
                File.Delete(Path.Combine(folder, "wall.zendenix"));
                File.Delete(Path.Combine(folder, "wall1.zendenix"));
                File.Delete(Path.Combine(folder, "wall2.zendenix"));
            }
            // the corrected parameter files beside the scans, named after the registered one, with
            // the corrections found and the steps in their histories, each passing its check sum
            Func<string, RelPrvContent> prv = d => new RelPrvContent(F(d + (d == "board" ? "/wall2.zendenix" : "/wall1.zendenix")), false);
            Func<string, double> ax = d => ((melvania.CorrLib.SphericalRayDeflector)MFHelper.ReadConfig(prv(d), SyntheticScan.Configuration).Deflector).GetAX();
            Func<string, string, bool> step = (d, op) => prv(d).Content.History.Item.Any(i => i.OperationEpisodeID == op && i.OperatorID == "Operator")
                && prv(d).CheckControlSum();
            Assert.InRange(ax("room"), 300 - 3, 300 + 3);
            Assert.True(step("room", "Calibrate_Deflection"));
            // the zero phase alone: the mirror index stays
            Assert.Equal(0, ax("zph"));
            Assert.True(step("zph", "calibrate_ZPhase"));
            Assert.InRange(ax("top"), 1800 - 30, 1800 + 30);
            Assert.True(step("top", "Calibrate_AX"));
            // the amplitude correction of the fine frequency rises by 2 mm from amplitude 3000 to 10000
            var rays = MFHelper.ReadConfig(prv("board"), SyntheticScan.Configuration);
            var ac = rays.Corrector(rays.GetFreqNumber("0.FH0")).ACorr;
            Assert.InRange(ac.GetCorr(10000) - ac.GetCorr(3000), 1900, 2100);
            Assert.True(step("board", "Calibrate_AmpDist"));
        }

        [Fact]
        public void AFolderPatternAlsoProcessesTheScansOfItsSubfolders()
        {
            Directory.CreateDirectory(F("scans/sub"));
            SyntheticScan.Write(F("scans/a.c3d"));
            SyntheticScan.Write(F("scans/sub/b.c3d"));

            Assert.True(RunProgram(180, "/pref:" + Prefs(), F("scans") + "/*.c3d"));

            Assert.True(File.Exists(F("scans/a.ptx")));
            Assert.True(File.Exists(F("scans/sub/b.ptx")));
        }
    }
}

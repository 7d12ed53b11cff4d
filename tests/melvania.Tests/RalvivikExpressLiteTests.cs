// Issue 11 jobs of the scanner program RalvivikExpressLite (067 SscanMain on 036/037), run as the
// program (beside the tests, under this runtime and display) on synthetic scans (SyntheticScan),
// with its settings in a folder of the test.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using melvania.c3d2ptx;
using melvania.lib.RSParm;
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
        string F(string name) { return Path.Combine(m_dir, name); }

        /// <summary>
        /// Runs the program with its settings folder in the test's folder; false when it is still
        /// running after the time given (it is then ended).
        /// </summary>
        bool RunProgram(int seconds, params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RalvivikExpressLite.exe");
            var psi = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
                "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = F("cfg");
            using (var p = Process.Start(psi))
            {
                p.OutputDataReceived += delegate { };
                p.ErrorDataReceived += delegate { };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                if (p.WaitForExit(seconds * 1000))
                    return true;
                p.Kill();
                p.WaitForExit();
                return false;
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
    }
}

// The program ProcessC3DForm (062) and its model (017 ProcessC3DFormModel): the
// window starts and makes its settings folder; the model, driven as the form drives it, lists the
// scans of a folder and runs ProcessScans.exe and MarkersAlign2.exe (beside the library, by those
// names) on them, registers a parameter file, and writes and reads its settings file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using melvania.c3d2ptx;
using melvania.lib.Gen;
using melvania.ProcessC3DModel;
using melvania.sc.registry;
using Xunit;

namespace melvania.Tests
{
    [Collection("scanner registry")]
    public class ProcessC3DFormTests : IDisposable
    {
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "pcf-" + Guid.NewGuid().ToString("N"));
        public ProcessC3DFormTests() { Directory.CreateDirectory(m_dir); }
        public void Dispose() { Directory.Delete(m_dir, true); }
        string F(string name) { return Path.Combine(m_dir, name); }

        [Fact]
        public void WindowStartsAndMakesItsSettingsFolder()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProcessC3DForm.exe");
            var psi = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + exe + "\"")
                { UseShellExecute = false, WorkingDirectory = m_dir };
            psi.EnvironmentVariables["HOME"] = m_dir;
            psi.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            string settings = Path.Combine(m_dir, ".config", "Torsara", "ProcessC3DShell");
            using (var p = Process.Start(psi))
            {
                try
                {
                    for (int i = 0; i < 60 && !Directory.Exists(settings); i++)
                        Thread.Sleep(1000);
                    Assert.True(Directory.Exists(settings), "no settings folder " + settings);
                    Thread.Sleep(3000);
                    // the window runs; a failed start would have written the error to its log here
                    Assert.False(p.HasExited, "the program ended");
                    Assert.Empty(Directory.GetFiles(m_dir, "*processc3d*.log"));
                }
                finally
                {
                    if (!p.HasExited)
                        p.Kill();
                }
            }
        }

        [Fact]
        public void ModelRunsTheToolsOnTheScansOfAFolder()
        {
            ScannerHelper.sEnvironment = new EnvironmentDescriptionTorsaraDesktop();
            string scans = F("scans");
            Directory.CreateDirectory(scans);
            SyntheticScan.Write(Path.Combine(scans, "a.c3d"), true);
            SyntheticScan.Write(Path.Combine(scans, "b.c3d"), true);
            string S(string name) => Path.Combine(scans, name);

            var m = new ProcessC3DFormModel(F("FormPrefs.xml"));
            var queue = new List<string>();
            m.m_callback = q => { lock (queue) { queue.Clear(); queue.AddRange(q); } };
            string asked = null;
            m.AskZENDENIX = id => { asked = id; return null; };
            Action wait = () =>
            {
                for (int i = 0; i < 300 && m.ProcessSomething(); i++)
                    Thread.Sleep(1000);
                Assert.False(m.ProcessSomething(), "the queue did not end");
            };
            // Update ZENDENIX: the scans' parameter file goes into the registry, where the model finds it
            File.Copy(SyntheticScan.ZendenixPath, F("wall.zendenix"));
            string folder = m.RegisterZENDENIX(F("wall.zendenix"));
            try
            {
                m.SetFolder(scans);
                Assert.Equal(new[] { "a", "b" }, m.Scans.Select(s => Path.GetFileName(s.FName)));
                string id;
                Assert.Equal(Path.Combine(folder, "wall.zendenix"), m.FindZENDENIX(m.Scans[0].GetC3D(), out id));

                // the settings the form sets: the part of the wall around the markers, a cloud, an image, markers
                m.ZENDENIXFromScan = false;
                m.HideWindow = true;
                m.UseSector = true;
                m.ScanSide = 1;
                m.SectorLeft = m.SectorBottom = 76;
                m.SectorRight = m.SectorTop = 104;
                m.CloudFormat = "xyz";
                m.SaveImage = true;
                m.ImgFormat = "png";
                m.Res2D = 5;

                // Process: the selected scan only
                m.ProcessFiles(new List<ScanData> { m.Scans[0] }, ProcessC3DFormModel.PROCESS_SINGLE);
                wait();
                Assert.Null(asked);
                Assert.True(m.IsProcessed(m.Scans[0]));
                Assert.False(m.IsProcessed(m.Scans[1]));
                ProcessScansTests.MarkersAt(S("a.mrk"), p => p);

                // Post-Align onto a base: pre-align both scans, MarkersAlign2, then the aligned export
                ProcessScansTests.WriteBase(F("base.mrk"));
                m.UseTargetsBase = true;
                m.TargetsBase = F("base.mrk");
                m.BaseUnits = "um";
                m.ProcessFiles(m.Scans, ProcessC3DFormModel.PROCESS_POSTALIGN);
                wait();
                lock (queue)
                {
                    Assert.Contains("Ready: Align", queue);
                    Assert.DoesNotContain(queue, q => q.StartsWith("Failed: "));
                }
                foreach (string s in new[] { "a_ex.btx", "a_ex.mrk", "a_ex.tra", "b_ex.tra", "$$newbase.mrk", "$$ProcessC3D.cmd" })
                    Assert.True(File.Exists(S(s)), s);
                foreach (string s in new[] { "a", "b" })
                {
                    ProcessScansTests.OnSurveyedWall(ProcessC3DTests.Read(S(s + ".xyz")));
                    ProcessScansTests.MarkersAt(S(s + ".mrk"), p => ProcessScansTests.T.Apply(ref p));
                }

                // Csv Statistic: CsvStat.exe is not there, the task fails and the queue says so
                m.ProcessFiles(new List<ScanData> { m.Scans[0] }, ProcessC3DFormModel.PROCESS_SINGLE_STAT);
                wait();
                lock (queue)
                    Assert.Equal("Failed: CsvStat", queue.First(q => q.StartsWith("Ready: ") || q.StartsWith("Failed: ")));

                // Export/Import Settings
                m.ExportSettings(F("settings.xml"));
                m.CloudFormat = "ptx";
                m.ImportSettings(F("settings.xml"));
                Assert.Equal("xyz", m.CloudFormat);
                Assert.Equal(F("base.mrk"), m.TargetsBase);
            }
            finally
            {
                m.Close();
                var reg = new DeviceRegistryManager(TextWriter.Null, DeviceRegistryManager.EnvDescription);
                for (int i = reg.Scanners.Count - 1; i >= 0; i--)
                    if (reg.Scanners[i].id == SyntheticScan.ScannerId) reg.Scanners.RemoveAt(i);
                reg.Save();
                File.Delete(Path.Combine(folder, "wall.zendenix"));
            }
        }
    }
}

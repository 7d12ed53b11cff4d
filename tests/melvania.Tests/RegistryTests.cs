using System;
using System.IO;
using melvania.sc.registry;
using melvania.lib.Gen;
using norlania.valsato.registry;
using Xunit;

namespace melvania.Tests
{
    /// <summary>
    /// Local scanner registry: register a parameter file, find it again by scanner id. getrpr keeps
    /// the registry where the program keeps it (on Linux under /home/scanner/TorsaraData); the test
    /// takes its entry and file out again afterwards.
    /// </summary>
    [Collection("scanner registry")]
    public class RegistryTests
    {
        [Fact]
        public void RegisterAndFindByScannerId()
        {
            string zendenix = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zendenix", "scanner.zendenix");
            var log = new StringWriter();

            string folder = getrpr.SetScannerParamsFiles(zendenix, log, true);
            try
            {
                string found = getrpr.GetScannerParamsFile("4711", log);
                Assert.Equal(Path.Combine(folder, "scanner.zendenix"), found);
                Assert.Equal(File.ReadAllText(zendenix), File.ReadAllText(found));
                Assert.Null(getrpr.GetScannerParamsFile("4712", log));
            }
            finally
            {
                var reg = new DeviceRegistryManager(TextWriter.Null, DeviceRegistryManager.EnvDescription);
                for (int i = reg.Scanners.Count - 1; i >= 0; i--)
                    if (reg.Scanners[i].id == "4711") reg.Scanners.RemoveAt(i);
                reg.Save();
                File.Delete(Path.Combine(folder, "scanner.zendenix"));
            }
        }

        // The scanner server's registry (047): the parameter file the client sends is registered
        // in the program's own registry folder and found again by scanner id, with its file name.
        [Fact]
        public void ServerRegistersTheParameterFileAndFindsItByScannerId()
        {
            string zendenix = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zendenix", "scanner.zendenix");
            string dir = Path.Combine(Path.GetTempPath(), "spcreg-" + Guid.NewGuid().ToString("N"));
            var env = new EnvironmentDescriptionTorsaraDesktop { ApplicationDirectory = dir, Embedded = true };
            ParamsHelper.SEnvironment = env;
            var reg = new SPCZendenixProviderRegistry { logX = new StringWriter() };
            try
            {
                Assert.True(reg.SetZENDENIX("4711", zendenix));
                string shortName;
                string found = reg.GetZENDENIX("4711", out shortName);
                Assert.Equal(Path.Combine(env.RegistryFolderPath, "scanner.zendenix"), found);
                Assert.Equal("scanner.zendenix", shortName);
                Assert.Equal(File.ReadAllText(zendenix), File.ReadAllText(found));
                Assert.Null(reg.GetZENDENIX("4712", out shortName));
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}

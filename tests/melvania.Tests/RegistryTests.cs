using System;
using System.IO;
using melvania.sc.registry;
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
    }
}

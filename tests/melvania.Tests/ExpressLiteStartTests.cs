using System;
using System.IO;
using melvania.lib.RSParm;
using melvania.SdkEx.Processing;
using Xunit;

namespace melvania.Tests
{
    /// <summary>
    /// The scanner program's processing preferences (037 PrefDflt with its descriptors) as it sets
    /// them at work and reads them at its next start: a Maint menu item's check (SscanMain.MaintSet,
    /// the console's ShowConsole) and the export file name it saves on closing, empty before any
    /// export (SaveFileName "FILENAME/SAVEAS").
    /// </summary>
    public class ExpressLiteStartTests
    {
        [Fact]
        public void MaintMenuChecksAndAnEmptyExportNameAreSavedAndReadBack()
        {
            SingleScan.InitSDK();
            RootVParams p = (RootVParams)SingleScan.PrefDflt;
            p.GetSection("Maint").Set("ShowConsole", false);
            p.SubSections.NAdd("FILENAME", null);
            p.GetSection("FILENAME").SubSections.NAdd("SAVEAS", null);
            p.GetSection("FILENAME/SAVEAS")["C3DFileName"] = "";
            string fn = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                p.Save(fn);
                var q = new RootVParams();
                q.Load(fn);
                Assert.False(q.GetSection("Maint").GetBool("ShowConsole", true));
                Assert.Equal("", q.GetSection("FILENAME/SAVEAS").GetString("C3DFileName"));
            }
            finally { File.Delete(fn); }
        }
    }
}

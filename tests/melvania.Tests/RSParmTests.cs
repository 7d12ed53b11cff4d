/*
 * Tests the settings library by loading an XML parameter file whose DEFINE block gives each name a
 * type, range, default, enum labels or vector size, then reading values by slash paths such as
 * "Scan/RsSpeed" or "Axis#2/RsSpeed". The tests check that loading and assignment refuse values
 * outside a descriptor's range, that saving and reloading keep values, that sections are added
 * under a path, that signed settings track their version, and that vectors with their own
 * separator round-trip. xUnit makes a new class instance for each test, so each test writes its
 * own copy of the file into its own temporary folder, which Dispose deletes.
 */
using System;
using System.IO;
using melvania.lib.RSParm;
using Xunit;

namespace melvania.Tests
{
    // Program settings: a parameter file with its typed descriptors (DEFINE),
    // read, changed, saved and read back through RootVParams/SVParams. The descriptor registry
    // (PDescr) is process-wide, so every name here starts with "Rs".
    public class RSParmTests : IDisposable
    {
        /// <summary>
        /// The Axis section has INDEX 2, so it is reached as "Axis#2". Its RsSpeed of 400 lies
        /// above RsSpeed's maxval of 100, and its RsAxes holds 2, above RsAxes' element maxval of
        /// 1. RsGain is written with a comma, and RsAuto is left empty on purpose.
        /// </summary>
        const string Settings = @"<?xml version=""1.0"" encoding=""utf-8""?>
<!-- scanner settings -->
<PARAMETERS NAME=""ScanSettings"">
  <DEFINE>
    <Parm name=""RsSpeed""><Units>Hz</Units><Int minval=""1"" maxval=""100"" default=""10""/></Parm>
    <Parm name=""RsGain""><Double minval=""0.5"" maxval=""2.5""/></Parm>
    <Parm name=""RsAuto""><Bool default=""true""/></Parm>
    <Parm name=""RsLabel""><Text maxlen=""8""/></Parm>
    <Parm name=""RsMode""><IntEnum default=""Fast""><EnumValue number=""1"">Fast</EnumValue><EnumValue number=""2"">Fine</EnumValue></IntEnum></Parm>
    <Parm name=""RsAxes""><Vector maxsize=""3""><Double minval=""-1"" maxval=""1""/></Vector></Parm>
  </DEFINE>
  <PRMELEMENT NAME=""RsLabel"">head</PRMELEMENT>
  <SECTION NAME=""Scan"">
    <PRMELEMENT NAME=""RsSpeed"">40</PRMELEMENT>
    <PRMELEMENT NAME=""RsGain"">1,5</PRMELEMENT>
    <PRMELEMENT NAME=""RsAuto""></PRMELEMENT>
    <PRMELEMENT NAME=""RsMode"">Fine</PRMELEMENT>
    <PRMELEMENT NAME=""RsAxes"">0.5,-0.25,1</PRMELEMENT>
  </SECTION>
  <SECTION NAME=""Axis"" INDEX=""2"">
    <PRMELEMENT NAME=""RsSpeed"">400</PRMELEMENT>
    <PRMELEMENT NAME=""RsAxes"">0.5,2</PRMELEMENT>
  </SECTION>
</PARAMETERS>";

        /// <summary>
        /// A fresh GUID in the folder name keeps tests that run at the same time from sharing
        /// files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "rsparm-" + Guid.NewGuid().ToString("N"));

        public RSParmTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "settings.prm"), Settings);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Each call builds a new RootVParams from the untouched file, so changes made in one test
        /// never reach another.
        /// </summary>
        RootVParams LoadSettings()
        {
            var p = new RootVParams();
            p.Load(Path.Combine(dir, "settings.prm"));
            return p;
        }

        [Fact]
        public void SettingsSaveAndReadBackRefusingOutOfRange()
        {
            RootVParams p = LoadSettings();
            Assert.Equal(40, p["Scan/RsSpeed"]);
            Assert.Equal(1.5, p["Scan/RsGain"]);           // comma read as decimal point
            Assert.Equal(true, p["Scan/RsAuto"]);          // empty value takes the default
            Assert.Equal(2, p["Scan/RsMode"]);             // enum label read as its number
            Assert.Null(p["Axis#2/RsSpeed"]);              // 400 is out of 1..100: dropped on load

            // 55 lies within 1..100, so it is stored, while the 101 on the next line is refused
            // with an ApplicationException.
            p["Scan/RsSpeed"] = 55;
            var ex = Assert.Throws<ApplicationException>(() => p["Scan/RsSpeed"] = 101);
            Assert.Contains("Out of range", ex.Message);
            Assert.Equal(55, p["Scan/RsSpeed"]);           // the refused value left the old one

            // Reloading from the saved file checks that the set value, the root-level RsLabel and
            // the section index of Axis#2 all survive the round trip, and that FilePath now names
            // the saved file.
            string saved = Path.Combine(dir, "saved.prm");
            p.Save(saved);
            var q = new RootVParams();
            q.Load(saved);
            Assert.Equal(saved, q.FilePath);
            Assert.Equal(55, q.GetSection("Scan").GetInt("RsSpeed"));
            Assert.Equal(1.5, q.GetSection("Scan").GetDouble("RsGain"));
            Assert.Equal(2, q["Scan/RsMode"]);
            Assert.Equal(new[] { 0.5, -0.25, 1.0 }, (double[])q["Scan/RsAxes"]);
            Assert.Equal("head", q.GetString("RsLabel"));
            Assert.Equal("2", q.GetSection("Axis#2").Index);
        }

        /// <summary>
        /// GetOrAddSection and Add both create the missing last part of a path as a new child of
        /// the existing section.
        /// </summary>
        [Fact]
        public void SectionsAreAddedUnderAPath()
        {
            RootVParams p = LoadSettings();
            // "Scan" exists, "Preview" below it does not yet: it is made there, under its own name
            IVParams preview = p.GetOrAddSection("Scan/Preview");
            Assert.Equal("Preview", preview.Name);
            preview["RsSpeed"] = 20;
            Assert.Equal(20, p["Scan/Preview/RsSpeed"]);

            // values added under such a path go into its last section, not into "Scan"
            var fine = new VParams();
            fine.Set("RsSpeed", 30);
            p.Add("Scan/Fine", fine);
            Assert.Equal(30, p["Scan/Fine/RsSpeed"]);
            Assert.Equal(40, p["Scan/RsSpeed"]);
        }

        [Fact]
        public void TypedDescriptorsCheckTheirRanges()
        {
            // The loaded object is not used here. Loading only reads the DEFINE block, so that
            // PDescr.ByName can find the Rs names.
            LoadSettings();
            // ok asks a descriptor whether it accepts a value, without storing that value
            // anywhere.
            Func<string, object, bool> ok = (n, v) => PDescr.ByName(n).ValueCheck(v);
            Assert.True(ok("RsSpeed", 1) && ok("RsSpeed", 100));     // bounds are inclusive
            Assert.False(ok("RsSpeed", 0) || ok("RsSpeed", 101));
            Assert.True(ok("RsGain", 0.5) && ok("RsGain", 2.5));
            Assert.False(ok("RsGain", 0.49) || ok("RsGain", 2.51));
            Assert.True(ok("RsLabel", "12345678"));
            Assert.False(ok("RsLabel", "123456789"));
            // An enum accepts either its number or its label. An unknown label fails the check,
            // and it throws when ValueFromString converts it.
            Assert.True(ok("RsMode", 1) && ok("RsMode", "Fine"));
            Assert.False(ok("RsMode", 3) || ok("RsMode", "Slow"));
            Assert.Throws<ArgumentOutOfRangeException>(() => PDescr.ByName("RsMode").ValueFromString("Slow"));
            Assert.Equal("Fine", PDescr.ByName("RsMode").StringFromValue(2));
            Assert.False(ok("RsAxes", new[] { 0.0, 0.0, 0.0, 0.0 }));  // more than maxsize
            Assert.False(ok("RsAxes", new[] { 0.5, 2.0 }));             // element out of range
        }

        [Fact]
        public void SignedSettingsKeepTheirVersionUntilChanged()
        {
            var s = new SVParams();
            s.Load(Path.Combine(dir, "settings.prm"));
            // Signing with the comment "calibrated" gives one history entry, which is read back
            // after saving and reloading.
            new Signature().Sync(s, "calibrated", true);
            string saved = Path.Combine(dir, "signed.prm");
            s.Save(saved);

            var r = new SVParams();
            r.Load(saved);
            Assert.False(string.IsNullOrEmpty(r.ID));
            Assert.Equal(s.Guid, r.Guid);
            Assert.True(r.CheckRVersion());
            Assert.Equal("calibrated", Assert.Single(r.History).comment);

            // The change lands in the Scan section, not in the root, so only the recursive version
            // check sees it.
            r["Scan/RsSpeed"] = 41;
            Assert.True(r.CheckVersion());                 // the root's own values are unchanged
            Assert.False(r.CheckRVersion());               // a section below it changed
        }

        [Fact]
        public void AVectorWithItsOwnSeparatorSavesAndReadsBack()
        {
            // The vector is declared with ";" as its separator, so "3;5;8" parses into three ints.
            // The reload checks that the separator is kept when the file is saved.
            string fn = Path.Combine(dir, "marks.prm");
            File.WriteAllText(fn, @"<?xml version=""1.0"" encoding=""utf-8""?>
<PARAMETERS NAME=""Marks"">
  <DEFINE>
    <Parm name=""RsMarkIds""><Vector separator="";""><Int/></Vector></Parm>
  </DEFINE>
  <PRMELEMENT NAME=""RsMarkIds"">3;5;8</PRMELEMENT>
</PARAMETERS>");
            var p = new RootVParams();
            p.Load(fn);
            Assert.Equal(new[] { 3, 5, 8 }, (int[])p["RsMarkIds"]);
            string saved = Path.Combine(dir, "marks-saved.prm");
            p.Save(saved);
            var q = new RootVParams();
            q.Load(saved);
            Assert.Equal(new[] { 3, 5, 8 }, (int[])q["RsMarkIds"]);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using melvania.lib.Gen;
using melvania.lib.RelPRV;
using melvania.lib.RelPRVClasses;
using zendenix.verify;
using Xunit;

namespace melvania.Tests
{
    /// <summary>
    /// Scanner parameter files (.zendenix): load and save, merge of a correction file, verification.
    /// Input: zendenix/scanner.zendenix (scanner 4711, modes HQ and MQ, two phase corrections,
    /// with its CheckSum) and zendenix/correction.cor (one phase correction for HQ/FH0).
    /// </summary>
    public class ZendenixTests : IDisposable
    {
        static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zendenix");
        static string Scanner { get { return Path.Combine(Data, "scanner.zendenix"); } }

        readonly string m_tmp = Path.Combine(Path.GetTempPath(), "melvania.Tests." + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_tmp)) Directory.Delete(m_tmp, true);
        }

        string TempFile(string name)
        {
            Directory.CreateDirectory(m_tmp);
            return Path.Combine(m_tmp, name);
        }

        static int PhZ(PARAMETERS p, string mode, string freq)
        {
            return p.Corrections.CPhaseInfoGroup.Single(c => c.OpModeKey == mode && c.FreqTypeKey == freq).PhZ;
        }

        static List<VfyEventArgs> Verify(XmlDocument xd)
        {
            var events = new List<VfyEventArgs>();
            rprverifyBase.VerifyZENDENIX(xd, (s, e) => events.Add(e));
            return events;
        }

        [Fact]
        public void LoadChangeSaveLoad()
        {
            // The loader validates against the embedded schemas (bChk defaults to true).
            var prv = new RelPrvContent(Scanner);
            Assert.Equal("4711", prv.ScannerIdentification().ScannerId);
            Assert.True(prv.SetZPZ("MQ", "FH0", 7));

            string saved = TempFile("saved.zendenix");
            Assert.True(prv.SavePRV(saved));

            var again = new RelPrvContent(saved);
            Assert.Equal(7, PhZ(again.Content, "HQ;MQ", "FH0"));

            // Everything else the file holds comes back as it was.
            var expected = new XmlDocument();
            expected.Load(Scanner);
            ((XmlAttribute)expected.SelectSingleNode("//*[local-name()='C.PhaseInfo'][@FreqTypeKey='FH0']/@PhZ")).Value = "7";
            var actual = new XmlDocument();
            actual.Load(saved);
            Assert.Equal(expected.DocumentElement.OuterXml, actual.DocumentElement.OuterXml);
        }

        [Fact]
        public void PackedFileLoadsLikePlainOne()
        {
            // Parameter files may be stored Crunch-packed (as the scanner writes them into scans).
            string packed = TempFile("packed.zendenix");
            Assert.True(Crunch.Save(packed, File.ReadAllText(Scanner), true));
            Assert.False(File.ReadAllText(packed).StartsWith("<?xml"));

            var prv = new RelPrvContent(packed);
            Assert.Equal(120, PhZ(prv.Content, "HQ;MQ", "FH0"));
        }

        [Fact]
        public void ReverseStringNumComparerSortsNumbersDownward()
        {
            // Crunch.cs's comparer orders number strings by value; its Reverse orders them the other way.
            var ids = new[] { "2", "10", "9" };
            Array.Sort(ids, StringNumComparer.Default);
            Assert.Equal(new[] { "2", "9", "10" }, ids);
            Array.Sort(ids, StringNumComparer.Reverse);
            Assert.Equal(new[] { "10", "9", "2" }, ids);
        }

        [Fact]
        public void LoaderRejectsFileThatIsNoParameterFile()
        {
            // A correction file has another root element, which the schemas refuse.
            Assert.Throws<Exception>(() => new RelPrvContent(Path.Combine(Data, "correction.cor")));
        }

        [Fact]
        public void MergeCorrectionFile()
        {
            PARAMETERS z = ZENDENIXMerge.LoadFromFile(Scanner, true);
            ZENDENIX_CORRECTIONS cor;
            using (var r = File.OpenRead(Path.Combine(Data, "correction.cor")))
                cor = (ZENDENIX_CORRECTIONS)new XmlSerializer(typeof(ZENDENIX_CORRECTIONS)).Deserialize(r);

            ZENDENIXMerge.Merge(z, cor, "op7");

            // The HQ/FH0 value comes from the correction; MQ keeps its own; FL is untouched.
            Assert.Equal(140, PhZ(z, "HQ", "FH0"));
            Assert.Equal(120, PhZ(z, "MQ", "FH0"));
            Assert.Equal(new[] { 35, 35 }, z.Corrections.CPhaseInfoGroup.Where(c => c.FreqTypeKey == "FL").Select(c => c.PhZ));
            // The correction's operation is put in front of the history, stamped with the operator.
            Assert.Equal(new[] { "PhaseTuning", "Calibration" }, z.History.Item.Select(i => i.OperationEpisodeID));
            Assert.Equal("op7", z.History.Item[0].IncludingOperatorID);
            Assert.Equal(4, z.History.ZENDENIXSeqNumber);
        }

        [Fact]
        public void VerifyConsistentAndWrongValue()
        {
            var xd = new XmlDocument();
            xd.Load(Scanner);
            Assert.Empty(Verify(xd));

            // A value changed without its file being signed again.
            var phz = (XmlAttribute)xd.SelectSingleNode("//*[local-name()='C.PhaseInfo']/@PhZ");
            phz.Value = "121";
            var events = Verify(xd);
            Assert.Contains(events, e => e.level == (int)eventcode.ERROR && e.message == "CheckSum Error");
        }

        [Fact]
        public void VerifyReportsHFMultipliersThatDoNotMatchTheWindowPeriods()
        {
            // The emulated scanner's file: NP / WL = 32 / 1024 = (256 - 252) / (8 * 16 * 1).
            var xd = new XmlDocument();
            xd.Load(Path.Combine(Data, "emulated.zendenix"));
            const string msg = "NP / WL != (SMult - HMult) / (RDA * FDiv * K) for:";
            Assert.DoesNotContain(Verify(xd), e => e.message.StartsWith(msg));

            // 8 / 128 is twice 32 / 1024, though both ratios are below one.
            ((XmlElement)xd.SelectSingleNode("//*[local-name()='HFDevice_Parameters']")).SetAttribute("MultiplierH", "248");
            Assert.Contains(Verify(xd), e => e.level == (int)eventcode.ERROR && e.message.StartsWith(msg));
        }

        [Fact]
        public void VerifyReportsUnknownDeflectionSystem()
        {
            var xd = new XmlDocument();
            xd.Load(Scanner);
            var ds = (XmlAttribute)xd.SelectSingleNode("//*[local-name()='ScannerIdentification']/@DeflectionSystem");
            ds.Value = "Cartesian";
            var events = Verify(xd);
            Assert.Contains(events, e => e.level == (int)eventcode.MINOR_ERROR && e.message == "Deflection system type not defined");
        }

        [Fact]
        public void VerifyReportsUnknownParameterFileClass()
        {
            var xd = new XmlDocument();
            xd.Load(Scanner);
            ((XmlElement)xd.SelectSingleNode("//*[local-name()='ParameterFileIdentification']")).SetAttribute("ZENDENIXClass", "ScannerOnly");
            var events = Verify(xd);
            Assert.Contains(events, e => e.level == (int)eventcode.FATAL && e.message.Contains("ZENDENIXClass"));
        }
    }
}

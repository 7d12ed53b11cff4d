/*
 * The tests cover three logging paths. NORLANIALog filters messages by type into a file whose name
 * carries a numeric prefix. LogWin writes the same log writer through LogEx, so LogEx lines go to
 * both the log and the console. EncryptedStream writes an 8-byte seed and then ciphertext as long
 * as the text. Reopening an existing encrypted file continues the key stream, so appended bytes
 * match a single uninterrupted write.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using melvania.lib.Gen;
using norlania.lib.log;
using Xunit;

namespace melvania.Tests
{
    public class LogTests
    {
        static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void LogToFileWritesTheChosenTypesToADatedFileInTheGivenFolder()
        {
            string dir = NewDir();
            try
            {
                // With ALLERRORS, the Error line is written and the Info line is not, so the file
                // holds exactly one entry.
                NORLANIALog.LogToFile(LogMessageType.ALLERRORS, Path.Combine(dir, "scan.log"), true);
                IBSILog log = NORLANIALog.GetLogger("LogTests");
                log.Error("disk full");
                log.Info("not an error");

                string fn = Directory.GetFiles(dir).Single();
                // The given name scan.log gets a prefix of six, four and two digits, each group
                // followed by an underscore.
                Assert.Matches(@"^\d{6}_\d{4}_\d{2}_scan\.log$", Path.GetFileName(fn));
                string text = File.ReadAllText(fn, Encoding.GetEncoding(1251));
                Assert.Matches(@"^---\d\d-\d\d-\d{4} [\d:.]+---\$\tERROR\tLogTests\tdisk full\r?\n$", text);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void LogWinWritesThroughLogExIntoTheEncryptedLogWhereItIsPut()
        {
            // As nsMarkersAlign2 opens its log: $$align.log beside the input, LogEx to the log and the console.
            string dir = NewDir();
            try
            {
                string fnlog = Path.Combine(dir, "$$align.log");
                var wlog = new StreamWriter(new EncryptedStream(fnlog, false));
                var console = new StringWriter();
                var lw = new LogWin(wlog, new LogEx(wlog, console));
                lw.Log.WriteLine("hello align");
                // Log writes only to the file, while LogEx writes to the file and the console, so
                // the console receives "both" alone.
                lw.LogEx.WriteLine("both");
                wlog.Close();

                string written = "hello align" + Environment.NewLine + "both" + Environment.NewLine;
                Assert.Equal("both" + Environment.NewLine, console.ToString());
                byte[] file = File.ReadAllBytes(fnlog);
                // The 8 extra bytes are the seed, and the encrypted text is the same length as the
                // plain text, so no plain word shows in the file.
                Assert.Equal(8 + written.Length, file.Length);
                Assert.DoesNotContain("hello", Encoding.ASCII.GetString(file));
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void ReopenedEncryptedLogGoesOnWithItsKeyStream()
        {
            string dir = NewDir();
            try
            {
                string whole = Path.Combine(dir, "whole.log"), parts = Path.Combine(dir, "parts.log");
                var es = new EncryptedStream(whole, true);
                es.Write(new byte[] { 65, 66, 67, 68 }, 0, 4);
                es.Close();
                // the same seed and first two bytes, then two more written after reopening
                File.WriteAllBytes(parts, File.ReadAllBytes(whole).Take(10).ToArray());
                // The file holds the seed and the encrypted "AB", so writing "CD" after reopening
                // must continue the key stream at byte 2 to match.
                es = new EncryptedStream(parts, false);
                es.Write(new byte[] { 67, 68 }, 0, 2);
                es.Close();

                // A byte-for-byte match means the reopened stream picked up both the seed and its
                // place in the key stream.
                Assert.Equal(File.ReadAllBytes(whole), File.ReadAllBytes(parts));
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}

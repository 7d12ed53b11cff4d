using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using melvania.jsc.JSTools;
using melvania.jsc.WinConsole;
using melvania.lib.Gen;
using Xunit;

namespace melvania.Tests
{
    /// <summary>
    /// Script console (006 ucConsole): a line typed into the input box is evaluated by the script
    /// evaluator when Return is pressed (Execute); the line and its result go to the output box and
    /// to the console's log, a dated file in the program's Log folder written through the media log
    /// (045 m_Log on FixedMedia), which GetLogData reads back.
    /// </summary>
    [Collection("Windows Forms")]
    public class ConsoleTests
    {
        class Console : ucConsole
        {
            public void Enter(string line)
            {
                TxtIn.Text = line;
                Execute();
            }
        }

        [Fact]
        public void TypedLinesEvaluateAndGoToTheOutputAndTheLog()
        {
            string dir = Path.Combine(Path.GetTempPath(), "console-" + Guid.NewGuid().ToString("N"));
            var c = new Console();
            try
            {
                c.CreateControl();
                c.LogOpen(new EnvironmentDescriptionTorsaraDesktop { ApplicationDirectory = dir }, false);
                int errc;
                c.evaluator = JSEvaluator.FromCmd(new[] { "-d-" }, out errc, TextWriter.Null);

                c.Enter("var n = 6");
                c.Enter("n * 7");
                c.Enter("n * (");

                Assert.Contains("n * 7\n42\n", c.TxtOut.Text);
                Assert.Contains("Eval: ", c.TxtOut.Text);
                Assert.EndsWith("Line: n * (\n", c.TxtOut.Text);
                Assert.Equal("n * (", c.TxtIn.Text);          // the failed line stays for editing
                Assert.Equal(2, c.History.Count);
                Assert.Equal("n * 7", c.History.Prev());

                long pos;
                string log = c.GetLogWrapper().GetLogData(0, out pos);
                Assert.Equal(Path.Combine(dir, "Log"), Path.GetDirectoryName(c.LogFileName));
                Assert.Contains("n * 7\r\n42\r\n", log);
                Assert.Contains("Line: n * (", log);
            }
            finally
            {
                c.LogClose();
                c.Dispose();
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ALogWriteThatFailsReopensTheLogAsItWasOpened()
        {
            // The write after the log's writer was closed under the console fails once: the log is
            // opened again and the text written, into an encrypted file still encrypted (by either
            // console), into the program's media log through it.
            string dir = Path.Combine(Path.GetTempPath(), "console-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var c = new ucConsole();
            var light = new QuabeVel.ucConsoleLight(null, null);
            try
            {
                Action<ILogWinEx, Func<TextWriter>, string> encrypted = (log, fileLog, fn) =>
                {
                    log.LogOpen(fn, true);
                    log.OutText("first\r\n", System.Drawing.Color.Black, false);
                    fileLog().Close();
                    log.OutText("second\r\n", System.Drawing.Color.Black, false);
                    log.LogClose();
                    byte[] file = File.ReadAllBytes(fn);
                    Assert.Equal(8 + "first\r\nsecond\r\n".Length, file.Length);
                    Assert.DoesNotContain("second", System.Text.Encoding.ASCII.GetString(file));
                };
                encrypted(c, () => c.FileLog, Path.Combine(dir, "console.log"));
                encrypted(light, () => light.FileLog, Path.Combine(dir, "light.log"));

                c.LogOpen(new EnvironmentDescriptionTorsaraDesktop { ApplicationDirectory = dir }, false);
                c.OutText("third\r\n", System.Drawing.Color.Black, false);
                c.FileLog.Close();
                c.OutText("fourth\r\n", System.Drawing.Color.Black, false);
                long pos;
                Assert.EndsWith("third\r\nfourth\r\n", c.GetLogWrapper().GetLogData(0, out pos));
            }
            finally
            {
                c.LogClose();
                c.Dispose();
                light.Dispose();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AConsoleWindowShowsItsProgressBesideTheProgramsStatusStripConsole()
        {
            // The scanner program's log console reports on the main window's status strip
            // (SscanMain.InitLog); a console window opened afterwards has a status bar of its own.
            var strip = new ucConsole(new ToolStripStatusLabel(), new ToolStripProgressBar());
            var f = new ConsoleForm();
            try
            {
                f.Show();
                IProgress1 p = f;
                p.ProgressMax = 50;
                p.SetProgress(20);
                p.SetText("Saving");
                for (int i = 0; i < 60 && p.Progress != 20; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                Assert.Equal(50, p.ProgressMax);
                Assert.Equal(20, p.Progress);
            }
            finally
            {
                f.Dispose();
                strip.Dispose();
            }
        }

        [Fact]
        public void TextWrittenBeforeTheConsoleHasItsWindowShowsWithTheTextAfter()
        {
            var c = new ucConsole();
            try
            {
                c.OutText("first\n", System.Drawing.Color.Black, true);
                c.CreateControl();
                c.OutText("second\n", System.Drawing.Color.Black, true);
                for (int i = 0; i < 20 && c.OutQueueCount > 0; i++)
                    Application.DoEvents();
                Assert.EndsWith("first\nsecond\n", c.TxtOut.Text);
            }
            finally
            {
                c.Dispose();
            }
        }
    }
}

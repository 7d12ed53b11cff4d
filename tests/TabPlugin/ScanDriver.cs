// Drives a scan session in RalvivikExpressLite as its operator would, step by step on the window's
// thread: Test Scanner Parameters with the given parameter file (the program's handler past its
// file dialog), then through the program's command queue New Scan + Preview, New Scan + a sector
// scan of 10 to 20 degrees, New Scan and a full volume scan (its option and the Scan button)
// stopped with the Stop button. Dialogs
// the steps open are answered (the preview's view: Cancel; the battery warning: No). Each step
// adds a line to the report file; "done" ends it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RalvivikExpressLite;

namespace TabPlugin
{
    class ScanDriver
    {
        readonly Form m_main;
        readonly string m_zendenix, m_report;
        readonly Timer m_timer = new Timer { Interval = 250 };
        readonly Stopwatch m_clock = new Stopwatch();
        int m_step;
        bool m_busySeen;
        string m_dialog;

        public ScanDriver(Form main, string zendenix, string report)
        {
            m_main = main;
            m_zendenix = zendenix;
            m_report = report;
        }

        public void Start()
        {
            m_timer.Tick += delegate { Tick(); };
            m_timer.Start();
        }

        void Report(string line)
        {
            File.AppendAllText(m_report, line + "\n");
        }

        ToolStripItem Button(string text)
        {
            return Controls(m_main).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>())
                .First(i => i.Text == text);
        }

        static IEnumerable<Control> Controls(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control d in Controls(child))
                    yield return d;
            }
        }

        /// <summary>
        /// Answers a dialog open over the main window with the button of that text, if it has one.
        /// </summary>
        bool Answer(string button)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (f == m_main || !f.Modal)
                    continue;
                Button b = Controls(f).OfType<Button>().FirstOrDefault(x => x.Text == button);
                if (b != null)
                {
                    m_dialog = f.Text;
                    b.PerformClick();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True once a process the step started has run (Stop enabled) and ended (Stop disabled).
        /// </summary>
        bool Finished()
        {
            if (Button("Stop").Enabled)
                m_busySeen = true;
            return m_busySeen && !Button("Stop").Enabled && Button("New Scan").Enabled;
        }

        /// <summary>
        /// Runs an action after this tick, so the dialogs it opens are answered by the next ones.
        /// </summary>
        void Later(Action action)
        {
            m_main.BeginInvoke(new MethodInvoker(action));
        }

        void Next(params CmdArg[] commands)
        {
            foreach (CmdArg c in commands)
                SscanMain.PutCommand(c);
            m_busySeen = false;
            m_dialog = null;
            m_clock.Restart();
            m_step++;
        }

        void Tick()
        {
            m_timer.Stop();
            try
            {
                switch (m_step)
                {
                    case 0:
                        // File > Test Scanner Parameters..., the file chosen
                        Later(() => m_main.GetType().GetMethod("CreateEmulationModeScanner", BindingFlags.Instance | BindingFlags.NonPublic)
                            .Invoke(m_main, new object[] { m_zendenix }));
                        m_step++;
                        break;
                    case 1:
                        if (Button("Preview").Enabled)
                        {
                            Report("scanner on");
                            Next(new CmdArg(SELCMD.NEWSCAN), new CmdArg(SELCMD.PREVIEW));
                        }
                        break;
                    case 2:
                        Answer("Cancel");
                        if (Finished())
                        {
                            Report("preview " + (m_dialog ?? "no view"));
                            Next(new CmdArg(SELCMD.NEWSCAN), new CmdArg(SELCMD.SCAN, true, 10, 20));
                        }
                        break;
                    case 3:
                        if (Finished())
                        {
                            Report("scan");
                            Next(new CmdArg(SELCMD.NEWSCAN));
                        }
                        break;
                    case 4:
                        if (Button("Scan").Enabled)
                        {
                            // Full Volume, then the Scan button
                            Controls(m_main).OfType<RadioButton>().First(r => r.Text == "Full Volume").Checked = true;
                            Later(() => Button("Scan").PerformClick());
                            m_clock.Restart();
                            m_step++;
                        }
                        break;
                    case 5:
                        Answer("No");
                        if (Button("Stop").Enabled && m_clock.ElapsedMilliseconds > 5000)
                        {
                            Later(() => Button("Stop").PerformClick());
                            m_clock.Restart();
                            m_step++;
                        }
                        break;
                    case 6:
                        if (!Button("Stop").Enabled && Button("New Scan").Enabled)
                        {
                            Report("stopped after " + m_clock.ElapsedMilliseconds / 1000 + " s");
                            Report("done");
                            return;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Report("error " + e);
                return;
            }
            m_timer.Start();
        }
    }
}

// Steps an operator takes in RalvivikExpressLite, run one after the other on the window's thread
// by a timer: a step is called on every tick until it returns true. Dialogs are answered on the
// ticks between (a step's clicks are posted, so the dialog they open does not stop the timer).
// Each step may add a line to the report file; "done" (or "error ...") ends it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TabPlugin
{
    abstract class Driver
    {
        protected readonly Form m_main;
        readonly string m_report;
        readonly Timer m_timer = new Timer { Interval = 250 };
        protected readonly Stopwatch m_clock = new Stopwatch();
        readonly List<Func<bool>> m_steps = new List<Func<bool>>();
        int m_step;
        /// <summary>The title of the last dialog answered.</summary>
        protected string m_dialog;

        protected Driver(Form main, string report)
        {
            m_main = main;
            m_report = report;
        }

        protected void Step(Func<bool> step)
        {
            m_steps.Add(step);
        }

        public void Start()
        {
            m_timer.Tick += delegate { Tick(); };
            m_clock.Start();
            m_timer.Start();
        }

        protected void Report(string line)
        {
            File.AppendAllText(m_report, line + "\n");
        }

        protected static IEnumerable<Control> Controls(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control d in Controls(child))
                    yield return d;
            }
        }

        static IEnumerable<ToolStripItem> Items(IEnumerable<ToolStripItem> items)
        {
            foreach (ToolStripItem i in items)
            {
                yield return i;
                var drop = i as ToolStripDropDownItem;
                if (drop != null)
                    foreach (ToolStripItem d in Items(drop.DropDownItems.Cast<ToolStripItem>()))
                        yield return d;
            }
        }

        /// <summary>A tool bar button or menu item of the main window by its text.</summary>
        protected ToolStripItem Item(string text)
        {
            return Items(Controls(m_main).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()))
                .First(i => i.Text == text);
        }

        /// <summary>Runs an action after this tick (true, for steps).</summary>
        protected bool Later(Action action)
        {
            m_main.BeginInvoke(new MethodInvoker(action));
            return true;
        }

        /// <summary>Clicks a tool bar button or menu item after this tick.</summary>
        protected void Click(string item)
        {
            Later(() => Item(item).PerformClick());
        }

        /// <summary>
        /// Answers a dialog open over the main window with the button of that text, if it has one;
        /// with a file name, types it into the dialog's name box first.
        /// </summary>
        protected bool Answer(string button, string fileName = null)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (f == m_main || !f.Modal)
                    continue;
                Button b = Controls(f).OfType<Button>().FirstOrDefault(x => x.Text == button);
                if (b == null)
                    continue;
                if (fileName != null)
                    Controls(f).OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = fileName;
                m_dialog = f.Text;
                Later(() => b.PerformClick());
                return true;
            }
            return false;
        }

        /// <summary>True when no dialog is open over the main window.</summary>
        protected bool NoDialog()
        {
            return !Application.OpenForms.Cast<Form>().Any(f => f != m_main && f.Modal);
        }

        void Tick()
        {
            m_timer.Stop();
            try
            {
                if (m_step == m_steps.Count)
                    return;
                if (m_steps[m_step]())
                {
                    m_step++;
                    m_clock.Restart();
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

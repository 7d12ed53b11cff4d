// A scan session on the emulated scanner: Test Scanner Parameters with the given parameter file
// (the program's handler past its file dialog), then through the program's command queue New
// Scan + Preview (its view answered with Cancel) and New Scan + a sector scan of 10 to 20 degrees,
// then New Scan and a full volume scan (its option and the Scan button; the battery warning
// answered No) stopped with the Stop button.
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RalvivikExpressLite;

namespace TabPlugin
{
    class ScanDriver : Driver
    {
        bool m_busySeen;

        public ScanDriver(Form main, string zendenix, string report) : base(main, report)
        {
            Step(() =>
            {
                Later(() => m_main.GetType().GetMethod("CreateEmulationModeScanner", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(m_main, new object[] { zendenix }));
                return true;
            });
            Step(() =>
            {
                if (!Item("Preview").Enabled)
                    return false;
                Report("scanner on");
                Commands(new CmdArg(SELCMD.NEWSCAN), new CmdArg(SELCMD.PREVIEW));
                return true;
            });
            Step(() =>
            {
                Answer("Cancel");
                if (!Finished())
                    return false;
                Report("preview " + (m_dialog ?? "no view"));
                Commands(new CmdArg(SELCMD.NEWSCAN), new CmdArg(SELCMD.SCAN, true, 10, 20));
                return true;
            });
            Step(() =>
            {
                if (!Finished())
                    return false;
                Report("scan");
                Commands(new CmdArg(SELCMD.NEWSCAN));
                return true;
            });
            Step(() =>
            {
                if (!Item("Scan").Enabled)
                    return false;
                Controls(m_main).OfType<RadioButton>().First(r => r.Text == "Full Volume").Checked = true;
                Click("Scan");
                return true;
            });
            Step(() =>
            {
                Answer("No");
                if (!Item("Stop").Enabled || m_clock.ElapsedMilliseconds < 5000)
                    return false;
                Click("Stop");
                return true;
            });
            Step(() =>
            {
                if (Item("Stop").Enabled || !Item("New Scan").Enabled)
                    return false;
                Report("stopped after " + m_clock.ElapsedMilliseconds / 1000 + " s");
                Report("done");
                return true;
            });
        }

        void Commands(params CmdArg[] commands)
        {
            foreach (CmdArg c in commands)
                SscanMain.PutCommand(c);
            m_busySeen = false;
            m_dialog = null;
        }

        /// <summary>
        /// True once a process the step started has run (Stop enabled) and ended (Stop disabled).
        /// </summary>
        bool Finished()
        {
            if (Item("Stop").Enabled)
                m_busySeen = true;
            return m_busySeen && !Item("Stop").Enabled && Item("New Scan").Enabled;
        }
    }
}

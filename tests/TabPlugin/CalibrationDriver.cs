// The Calibration tab on a scan: Load Scan through the program's command queue, the tab shown,
// then its Calibrate Deflection button (the markers base and the panel's switches come from the
// preferences); the question whether to register the new parameter file answered No.
using System.Linq;
using System.Windows.Forms;
using RalvivikExpressLite;

namespace TabPlugin
{
    class CalibrationDriver : Driver
    {
        public CalibrationDriver(Form main, string scan, string report) : base(main, report)
        {
            Step(() => { SscanMain.PutCommand(new CmdArg(SELCMD.LOADSCAN, scan)); return true; });
            Step(() =>
            {
                TabPage tab = Controls(m_main).OfType<TabPage>().First(p => p.Text == "Calibration");
                Button calibrate = Controls(tab).OfType<Button>().First(b => b.Text == "Calibrate Deflection");
                if (!calibrate.Enabled)
                    return false;
                ((TabControl)tab.Parent).SelectedTab = tab;
                Report("scan loaded");
                return Later(() => calibrate.PerformClick());
            });
            Step(() => Answer("No"));
            Step(() =>
            {
                if (!NoDialog())
                    return false;
                Report(m_dialog);
                Report("done");
                return Later(() => m_main.Close());
            });
        }
    }
}

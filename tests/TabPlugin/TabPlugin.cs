// A plug-in as RalvivikExpressLite's PluginManager loads it (Plugin\TabPlugin.dll holding class
// TabPlugin.TabPlugin). When the main window is shown it writes the caption of the tab page its
// control is on and that page's tab control's page captions to the file named by
// TABPLUGIN_REPORT; with TABPLUGIN_SCAN (a parameter file) set it runs ScanDriver instead, with
// TABPLUGIN_SETTINGS (a folder) SettingsDriver, with TABPLUGIN_CALIBRATION (a scan) CalibrationDriver.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using melvania.lib.GUIInterfaces;

namespace TabPlugin
{
    public class TabPlugin : IPlugin
    {
        public string Name { get { return "TabPlugin"; } }
        public string Caption { get { return "Test Plug-in"; } }
        public TextWriter Log { get; set; }
        public Form MainForm { get; set; }

        public UserControl CreateControl()
        {
            var control = new UserControl();
            MainForm.Shown += delegate
            {
                var page = control.Parent as TabPage;
                var tabs = page == null ? null : page.Parent as TabControl;
                string report = page == null ? "no tab page" : page.Text + "\n" +
                    (tabs == null ? "no tab control" : string.Join("|", tabs.TabPages.Cast<TabPage>().Select(p => p.Text)));
                string fn = Environment.GetEnvironmentVariable("TABPLUGIN_REPORT");
                string zendenix = Environment.GetEnvironmentVariable("TABPLUGIN_SCAN");
                string settings = Environment.GetEnvironmentVariable("TABPLUGIN_SETTINGS");
                string calibration = Environment.GetEnvironmentVariable("TABPLUGIN_CALIBRATION");
                if (zendenix != null)
                    new ScanDriver(MainForm, zendenix, fn).Start();
                else if (settings != null)
                    new SettingsDriver(MainForm, settings, fn).Start();
                else if (calibration != null)
                    new CalibrationDriver(MainForm, calibration, fn).Start();
                else if (fn != null)
                    File.WriteAllText(fn, report);
            };
            return control;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using MaintClient;
using MaintServer;
using norlania.lib.system;
using Xunit;

namespace melvania.Tests
{
    /// <summary>
    /// Maintenance client (058) against the stand-in maintenance server on this machine, at the
    /// address of the client's settings (MaintServer.IP/Port, this project's app.config). The
    /// program is started as run.sh starts it (its Main, in an application domain of its own), then
    /// Log File Transfer runs as its menu runs it: the internal PC's log folder is listed and each
    /// file is fetched in chunks on a worker thread, with the hash the server sends at the end
    /// checked (MainForm.GetFiles).
    /// </summary>
    public class MaintClientTests
    {
        [Fact]
        public void LogFileTransferFetchesTheServersLogFiles()
        {
            string root = Path.Combine(Path.GetTempPath(), "maint-" + Guid.NewGuid().ToString("N"));
            string local = Path.Combine(root, "local");
            string logs = Path.Combine(root, "home", "bs", "Log");
            ServiceHost host = MaintService.Open(AppConfig.GetInt("MaintServer.Port", 0), root);
            AppDomain client = null;
            try
            {
                var big = new byte[150000];                    // three chunks of the server
                new Random(5).NextBytes(big);
                File.WriteAllBytes(Path.Combine(logs, "scan.xlog"), big);
                File.WriteAllText(Path.Combine(logs, "scan.log"), "scan started\nscan done\n");
                Directory.CreateDirectory(local);

                client = AppDomain.CreateDomain("MaintClient", null, AppDomain.CurrentDomain.SetupInformation);
                client.SetData("root", root);
                Thread ui = Start(client);
                client.DoCallBack(TransferLogs);
                ui.Join(30000);

                Assert.True((bool)client.GetData("status"));
                Assert.Equal(new[] { "scan.log", "scan.xlog" },
                             Directory.GetFiles(local).Select(Path.GetFileName).Where(f => f.StartsWith("scan")).OrderBy(f => f));
                Assert.Equal(big, File.ReadAllBytes(Path.Combine(local, "scan.xlog")));
                Assert.Equal("scan started\nscan done\n", File.ReadAllText(Path.Combine(local, "scan.log")));
                Assert.Contains("Sending /home/bs/Log/scan.xlog", (string)client.GetData("serverlog"));
                Assert.False((bool)client.GetData("missing"));     // a file the internal PC lacks
            }
            finally
            {
                if (client != null)
                {
                    client.DoCallBack(RemoveUser);
                    AppDomain.Unload(client);
                }
                host.Close();
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Update Software with a package in a folder whose name holds a space: the whole path is
        /// sent, with the choice to update the maintenance service too; the worker resets the
        /// progress bar only through the window's thread.
        /// </summary>
        [Fact]
        public void SoftwareUpdateSendsAPackageWhosePathHoldsASpace()
        {
            string root = Path.Combine(Path.GetTempPath(), "maint-" + Guid.NewGuid().ToString("N"));
            ServiceHost host = MaintService.Open(AppConfig.GetInt("MaintServer.Port", 0), root);
            AppDomain client = AppDomain.CreateDomain("MaintClient", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                Directory.CreateDirectory(Path.Combine(root, "soft dir"));
                File.WriteAllText(Path.Combine(root, "soft dir", "soft.tgz"), "package");
                client.SetData("root", root);
                Thread ui = Start(client);
                client.DoCallBack(UpdateSoftware);
                ui.Join(30000);

                Assert.True((bool)client.GetData("status"));
                Assert.Contains("Software /home/bs/tmp/soft.tgz installed (maintenance service too: True)",
                                File.ReadAllText(Path.Combine(root, "home", "bs", "Log", "MaintServer.log")));
            }
            finally
            {
                client.DoCallBack(RemoveUser);
                AppDomain.Unload(client);
                host.Close();
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Started before the server, the client fails to reach it, drops the WiFi link (the
        /// "Reconnect on No Server Connection" default) and, once the link is up again and the
        /// server has started, connects by itself.
        /// </summary>
        [Fact]
        public void ConnectsByItselfToAServerStartedAfterAFailedTry()
        {
            string root = Path.Combine(Path.GetTempPath(), "maint-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("WLAN_STANDIN_NETWORKS", "maint-standin");
            var client = AppDomain.CreateDomain("MaintClient", null, AppDomain.CurrentDomain.SetupInformation);
            ServiceHost host = null;
            try
            {
                client.SetData("ssids", "<SECTION NAME=\"maint-standin\"><PRMELEMENT NAME=\"AUTOCONNECT\">True</PRMELEMENT><PRMELEMENT NAME=\"EXACT\">True</PRMELEMENT></SECTION>");
                Thread ui = Start(client);
                client.DoCallBack(JoinAndFail);
                host = MaintService.Open(AppConfig.GetInt("MaintServer.Port", 0), root);
                client.DoCallBack(WaitForTheService);
                ui.Join(30000);

                Assert.Equal(CONNECTION_STATE.ON, (CONNECTION_STATE)client.GetData("on"));
                Assert.Contains("Disconnect: WiFi state changed from CONNECTED to UNDEFINED", (string)client.GetData("log"));
            }
            finally
            {
                client.DoCallBack(RemoveUser);
                AppDomain.Unload(client);
                if (host != null)
                    host.Close();
                Environment.SetEnvironmentVariable("WLAN_STANDIN_NETWORKS", null);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        // The program started as run.sh starts it (its Main, in the domain of a user of its own).
        static Thread Start(AppDomain client)
        {
            client.DoCallBack(SetUser);
            var ui = new Thread(() => client.ExecuteAssembly(typeof(MainForm).Assembly.Location));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            return ui;
        }

        // In the client's domain: take the WiFi password it asks for, wait for its failed try.
        static void JoinAndFail()
        {
            var wait = System.Diagnostics.Stopwatch.StartNew();
            Form pass;
            while ((pass = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "AP maint-standin")) == null && wait.Elapsed < TimeSpan.FromSeconds(30))
                Thread.Sleep(100);
            pass.Invoke(new MethodInvoker(() => pass.DialogResult = DialogResult.OK));
            while (!ClientLog().Contains("Reconnecting") && wait.Elapsed < TimeSpan.FromSeconds(60))
                Thread.Sleep(200);
        }

        // In the client's domain: wait for it to reach the service, close it.
        static void WaitForTheService()
        {
            var form = (MainForm)Application.OpenForms[0];
            var wait = System.Diagnostics.Stopwatch.StartNew();
            while ((form.m_on != CONNECTION_STATE.ON || form.m_incmd) && wait.Elapsed < TimeSpan.FromSeconds(40))
                Thread.Sleep(200);
            Thread.Sleep(1000);                                 // the operation's last status lines
            AppDomain.CurrentDomain.SetData("on", form.m_on);
            AppDomain.CurrentDomain.SetData("log", ClientLog());
            form.Invoke(new MethodInvoker(form.Close));
        }

        static string ClientLog()
        {
            string file = Directory.GetFiles(melvania.lib.Winc.Preferences.ApplicationDirectory, "*_info.log").Single();
            using (var r = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return r.ReadToEnd();
        }

        // A user of their own, who has closed the SSID dialog's "open on start" option (and chosen the
        // SSIDs of "ssids", if given).
        static void SetUser()
        {
            AppDomain.CurrentDomain.SetData("company", Environment.GetEnvironmentVariable("CompanyName"));
            Environment.SetEnvironmentVariable("CompanyName", "maint-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(Path.Combine(melvania.lib.Winc.Preferences.ApplicationDirectory, "ProcessingPrefs.xml"),
                "<PARAMETERS NAME=\"MaintClient\"><SECTION NAME=\"WiFiSettings\"><PRMELEMENT NAME=\"OAD\">False</PRMELEMENT>" +
                AppDomain.CurrentDomain.GetData("ssids") + "</SECTION></PARAMETERS>");
        }

        static void RemoveUser()
        {
            Directory.Delete(melvania.lib.Winc.Preferences.CompanyDirectory, true);
            Environment.SetEnvironmentVariable("CompanyName", (string)AppDomain.CurrentDomain.GetData("company"));
        }

        // In the client's domain: wait for its window, fetch the logs, close it.
        static void TransferLogs()
        {
            var wait = System.Diagnostics.Stopwatch.StartNew();
            while (Application.OpenForms.Count == 0 && wait.Elapsed < TimeSpan.FromSeconds(30))
                Thread.Sleep(100);
            var form = (MainForm)Application.OpenForms[0];
            string root = (string)AppDomain.CurrentDomain.GetData("root");
            var files = form.m_cl.GetFileList("/home/bs/Log").Split(',').ToList();
            AppDomain.CurrentDomain.SetData("status", form.GetFiles(Path.Combine(root, "local"), files));
            AppDomain.CurrentDomain.SetData("serverlog", form.m_cl.GetLog());
            AppDomain.CurrentDomain.SetData("missing", form.GetFiles(Path.Combine(root, "local"), new List<string> { "/home/bs/Log/gone.log" }));
            form.Invoke(new MethodInvoker(form.Close));
        }

        // In the client's domain: Update Software as its menu gives it (package path, then whether
        // the maintenance service is updated too), run as its worker runs it (after a transfer that
        // left the progress bar full, cross-thread calls checked); close it.
        static void UpdateSoftware()
        {
            var wait = System.Diagnostics.Stopwatch.StartNew();
            while (Application.OpenForms.Count == 0 && wait.Elapsed < TimeSpan.FromSeconds(30))
                Thread.Sleep(100);
            var form = (MainForm)Application.OpenForms[0];
            Control.CheckForIllegalCrossThreadCalls = true;
            form.SetStep(100);                                   // as a log transfer leaves it
            form.m_arg = Path.Combine((string)AppDomain.CurrentDomain.GetData("root"), "soft dir", "soft.tgz") + " True";
            form.m_cmd = MaintLib.OPER.NewSoft;
            typeof(MainForm).GetMethod("doService", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
            AppDomain.CurrentDomain.SetData("status", form.m_status);
            form.Invoke(new MethodInvoker(form.Close));
        }
    }
}

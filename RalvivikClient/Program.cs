using System;
using System.Windows.Forms;
using melvania.lib.Gen;
using norlania.lib.log;
using norlania.valsato.ispc;
using norlania.valsato.registry;
using SPCViews;

namespace RalvivikClient
{
    static class Program
    {
        /// <summary>
        /// Switches: /URL=http://host (the server, else TorsaraServer.URL), /PortIndex=n.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Mono: a service call made on the window's thread could wait forever for the continuation
            // of its web request, posted back to that same thread; the calls need no such context.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            int portIndex;
            ClientHelper.InitializeClientHelper(ref args, Console.Out, out portIndex);
            ParamsHelper.SEnvironment = new EnvironmentDescriptionTorsaraDesktop();
            ParamsHelper.Init();    // the preferences' types, for the server's preferences it reads
            var logs = new FormLogs { logInf = Console.Out, logErr = Console.Error };
            var form = new SPCFormManager { _mFormLogs = logs, IsRemote = !ClientHelper.IsLocalHost() };
            SPCFormManager.Inst = form;
            // The model is reached through the client helper's proxies, never in this process: the
            // calculator comes from the server's calculator service.
            form.ModelWrapper = new ModelWrapper(form, logs, null, false);
            form.Initialize();
            Application.Run(form);
        }
    }
}

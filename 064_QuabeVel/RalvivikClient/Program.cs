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
            int portIndex;
            ClientHelper.InitializeClientHelper(ref args, Console.Out, out portIndex);
            ParamsHelper.SEnvironment = new EnvironmentDescriptionTorsaraDesktop();
            var logs = new FormLogs { logInf = Console.Out };
            var form = new SPCFormManager { _mFormLogs = logs, IsRemote = !ClientHelper.IsLocalHost() };
            SPCFormManager.Inst = form;
            form.ModelWrapper = new ModelWrapper(form, logs, null, !form.IsRemote);
            form.Initialize();
            Application.Run(form);
        }
    }
}

/*
 * Sets the desktop environment, initializes the server helper from the arguments with fixed media,
 * then creates and initializes a model before the main thread waits.
 */
using System.Threading;
using melvania.lib.Gen;
using norlania.valsato.media;
using norlania.valsato.model;
using norlania.valsato.registry;

namespace TorsaraHost
{
    static class Program
    {
        /// <summary>
        /// Arguments: ScannerId=n, PortIndex=n (TorsaraServerHelper.ParseArguments).
        /// </summary>
        static void Main(string[] args)
        {
            ParamsHelper.SEnvironment = new EnvironmentDescriptionTorsaraDesktop();
            TorsaraServerHelper.InitServerHelper(args, new FixedMedia(ParamsHelper.SEnvironment), true);
            SPCModel model = TorsaraServerHelper.CreateModel(false);
            TorsaraServerHelper.InitializeModel(model);
            // The main thread only polls here, twice a second, until ExitFlag ends Main.
            while (!TorsaraServerHelper.ExitFlag)
                Thread.Sleep(500);
        }
    }
}

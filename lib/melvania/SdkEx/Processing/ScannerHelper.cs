/*
 * Registers scanner configuration files in a device registry, loads and saves user scan
 * preferences, and creates the ScannerSpherical instance. The shared EnvironmentDescription must
 * be set through SetSEnvironment before GetScannerParamsFile or SetScannerParamsFiles, because
 * both build a DeviceRegistryManager from it. SetScannerParamsFiles loads a configuration, adds it
 * to the registry, copies its files into the registry folder and saves, reporting each failure
 * through MsgErr with its own number and returning null. Preferences start from defaults embedded
 * as a resource, with ScanPref.PRM in the application directory added on top; SavePreferences
 * writes that same file. CreateScanner refuses a second scanner id and checks USB readiness before
 * returning an instance.
 */
using System;
using melvania.lib.RSParm;
using System.Windows.Forms;
using System.IO;
using melvania.lib.Gen;
using melvania.sc.InitModules;
using norlania.lib.system;
using melvania.sc.registry;
using norlania.lib.math.scan;
using melvania.sc.RalvivikBridge;
using melvania.sc.HWCore;
using melvania.lib.HWEnv;

namespace melvania.SdkEx.Processing
{
    public static class ScannerHelper
    {
        /// <summary>
        /// Preferences file name, resolved against Params3D.ApplicationDirectory by
        /// ScanPrefFilename.
        /// </summary>
        const string fn_ScanPref = "ScanPref.PRM";

        /// <summary>
        /// Environment shared by every registry operation here; it stays null until SetSEnvironment
        /// is called, and SetScannerParamsFiles dereferences it inside its try block, so a missing
        /// environment ends as a logged "Registration failed" and a null result.
        /// </summary>
        static EnvironmentDescription sEnvironment = null;

        public static void SetSEnvironment(EnvironmentDescription _s)
        {
            sEnvironment = _s;
        }

        public static EnvironmentDescription SEnvironment
        {
            get { return sEnvironment; }
        }

        /// <summary>
        /// Looks the id up in a freshly built registry manager and joins the registry folder with
        /// the entry's base config file name; returns null when the indexer yields no entry.
        /// </summary>
        public static string GetScannerParamsFile(string strScannerId, TextWriter wr)
        {
            DeviceRegistryManager regManager = new DeviceRegistryManager(wr, SEnvironment);
            ScannerRegEntry scanner = regManager.Scanners[strScannerId];

            if (scanner != null)
            {
                // The folder is read from the static DeviceRegistryManager.EnvDescription, not
                // from SEnvironment directly.
                string regDir = DeviceRegistryManager.EnvDescription.RegistryFolderPath;
                return Path.Combine(regDir, scanner.ScannerBaseConfigFile);
            }
            else
                return null;
        }

        /// <summary>
        /// Wraps the given parameters in a new root and writes ScanPref.PRM, the same file
        /// LoadPrefs reads back over the defaults.
        /// </summary>
        public static void SavePreferences(IVParams dPars)
        {
            VParams PPref = new RootVParams();

            PPref.Add(dPars);
            PPref.Save(ScanPrefFilename);
        }

        private static string ScanPrefFilename
        {
            get
            {
                return Path.Combine(Params3D.ApplicationDirectory, fn_ScanPref);
            }
        }

        /// <summary>
        /// Returns the id of the first scanner in the file on success, otherwise null after a
        /// numbered error: 3 when the file cannot be loaded, 4 when it lists no scanners, 5 when
        /// its files cannot be moved, 6 for any exception.
        /// </summary>
        public static string SetScannerParamsFiles(string strScanerConfigFile, TextWriter wr, bool bChkErr)
        {
            DeviceConfig deviceConfig = new DeviceConfig();

            if (!deviceConfig.LoadRegistry(strScanerConfigFile, bChkErr, wr))
            {
                MsgErr.Err(3, wr, "Failed to load configuration file: " + strScanerConfigFile + ", " + deviceConfig.ErrorMessage);
                return null;
            }

            try
            {
                // Make sure application directories are properly initialized.
                SEnvironment.InitApplicationDirectory();

                DeviceRegistryManager regManager = new DeviceRegistryManager(wr, SEnvironment);

                regManager.Add(deviceConfig, 1, wr);
                if (deviceConfig.Devices.Scanners == null ||
                    deviceConfig.Devices.Scanners.Length == 0)
                {
                    MsgErr.Err(4, wr, "No scanners in configuration file: " + strScanerConfigFile);
                    return null;
                }

                if (!deviceConfig.MoveFiles(DeviceRegistryManager.EnvDescription.RegistryFolderPath, wr, false))
                {
                    MsgErr.Err(5, wr, string.Format("Cannot get some configuration file(s) for scanner: {0},\nRegistration failed", deviceConfig.Devices.Scanners[0].id));
                    return null;
                }

                // Save runs last, only after the configuration's files were moved into the
                // registry folder.
                regManager.Save();
            }
            catch (Exception exc)
            {
                melvania.lib.Gen.LogWin.TraceErrorEx(exc);
                // The exception path reports through Env.log rather than the caller's wr.
                MsgErr.Err(6, Env.log, "Registration failed: " + exc.Message);
                return null;
            }

            return deviceConfig.Devices.Scanners[0].id;
        }

        /// <summary>
        /// Starts from defaults read out of the resource stored alongside ScannerSpherical, then
        /// adds the saved user file on top if it exists; a user file that fails to load is logged
        /// to xlog and the defaults alone are returned.
        /// </summary>
        public static VParams LoadPrefs(TextWriter xlog)
        {
            RootVParams PrefsDefaults = new RootVParams();
            Stream stmPref = GRes.Inst(typeof(ScannerSpherical)).ResourceStream("SELPreferencesDefaults.prm");
            System.Xml.XmlDocument xdocPref = new System.Xml.XmlDocument();

            xdocPref.Load(stmPref);
            stmPref.Close();

            RootVParams PPref = new RootVParams();
            PPref.FromXml(xdocPref.DocumentElement);

            // A missing preferences file is not an error; the defaults are used as they are.
            if (File.Exists(ScanPrefFilename))
                try
                {
                    RootVParams Pref = new RootVParams();
                    Pref.Load(ScanPrefFilename);
                    PPref.Add(Pref);
                }
                catch (Exception exc)
                {
                    LogWin.TraceErrorEx(exc);
                    xlog.WriteLine("Failed to load preferences:\n\t{0}", exc.Message);
                }

            // The result is a fresh root to which the combined defaults and user settings are
            // added.
            PrefsDefaults.Add(PPref);

            return PrefsDefaults;
        }

        /// <summary>
        /// Takes one of two paths depending on whether ScannerEnv.PrvContent is set; every failure
        /// returns null instead of throwing.
        /// </summary>
        public static ScannerSpherical CreateScanner(bool bauto)
        {
            ScannerSpherical scanner = null;
            if (ScannerEnv.PrvContent != null)
            {
                string currScannerId = ScannerEnv.PrvContent.ScannerIdentification().ScannerId;
                // Once a scanner id has been found, a different current id is refused with error
                // 7.
                if (ScannerSpherical.FoundScannerID != null &&
                    currScannerId != ScannerSpherical.FoundScannerID)
                {
                    MsgErr.Err(7, ScannerEnv.Log, string.Format("Cannot work with scanner {0} while scanner {1} is on", currScannerId, ScannerSpherical.FoundScannerID));
                    return null;
                }

                try
                {

                    // Opens the USB device when an instance exists but has no open handle yet.
                    USBDevice usb = USBDevice.Instance;
                    if (usb != null && usb.USB == null)
                        usb.Open();

                    // On this path the constructor always gets true, whatever bauto is.
                    scanner = new ScannerSpherical(true);

                    // Not connected returns the new scanner at once; connected and powered,
                    // outside emulation mode but not ready returns null; any other connected case
                    // falls through to the final return.
                    if (usb != null && usb.USB != null && usb.USB.Connected)
                    {
                        if (ScannerSpherical.Powered && !melvania.lib.HWEnv.HWDebugging.EmulationMode && !usb.Ready)
                            return null;
                    }
                    else
                        return scanner;
                }
                catch (Exception exc)
                {
                    melvania.lib.Gen.LogWin.TraceError(exc);
                    return null;
                }
            }
            else
            {
                try
                {
                    // Without PrvContent the caller's bauto decides construction, and a failure is
                    // written with its stack trace to the default log.
                    scanner = new ScannerSpherical(bauto);
                }
                catch (Exception exc)
                {
                    melvania.lib.Gen.LogWin.Default.Log.WriteLine("Exception: {0}\n{1}", exc.Message, exc.StackTrace);
                    return null;
                }
            }

            return scanner;
        }
    }
}

/*
 * Loads embedded firmware code resources by name, searching this assembly first and then an
 * optional XilExtra DLL in the same directory as the executing assembly. ReadCodeResource builds
 * the resource name for each assembly, reads it in one piece through GetResourceFromAssembly, and
 * uses LoadXilExtraAssembly for the second source. On the first call it also logs every manifest
 * resource of both assemblies, guarded by a static flag.
 */
using System;

using System.Reflection;
using System.Reflection.Emit;
using System.IO;


namespace melvania.sc.HWCore
{
    public class CommunicationModuleHelper
    {
        public const UInt16 CBUSTimeSlice = 300;


        public static OnIsoStart OnIsoStartCall;
        public static OnIsoStart OnIsoStopCall;


        private static bool ResourcesListed = false; // only list once

        /// <summary>
        /// Looks first in this assembly under "melvania.sc.HWCore.bit.", then in
        /// melvania.sc.XilExtra.dll beside it under "melvania.sc.XilExtra.bit."; returns null if
        /// neither has the resource.
        /// </summary>
        public static byte[] ReadCodeResource(String nm)
        {
            String fullpath = "melvania.sc.HWCore.bit." + nm;
            Assembly vers = typeof(ICommunicationModule).Assembly;
            String xilpath = GetXilExtraPath();

            // Listing runs once per process; the flag is set only after both assemblies have been
            // listed.
            if (!ResourcesListed)
            {
                melvania.lib.HWEnv.HWEnv.WriteLine("===Listing Available Xilinx Resources===");
                ListResources(vers);
                Assembly ax = LoadXilExtraAssembly(xilpath);
                if (ax != null)
                    ListResources(ax);
                ResourcesListed = true;
            }

            byte[] bytes;
            if (GetResourceFromAssembly(vers, fullpath, out bytes))
                return bytes;

            // Try melvania.sc.XilExtra
            String dllpath = GetXilExtraPath();
            // A missing XilExtra DLL just skips the second lookup, so the call falls through to
            // the diagnostic and a null result.
            if (File.Exists(dllpath))
            {
                vers = LoadXilExtraAssembly(xilpath);
                String fullpath_extra = "melvania.sc.XilExtra.bit." + nm;
                if (vers != null && GetResourceFromAssembly(vers, fullpath_extra, out bytes))
                    return bytes;
            }


            melvania.lib.HWEnv.HWDebugging.DiagnosticMessage(String.Format("****Failed to load firmware code resource {0} ", nm));

            return null;
        }


        private static void ListResources(Assembly _a)
        {
            String[] reslist = _a.GetManifestResourceNames();
            foreach (String s in reslist)
            {
                AssemblyName nm = _a.GetName();
                melvania.lib.HWEnv.HWEnv.WriteLine("Assembly {0} ver:{1} {2}", nm.Name, nm.Version, s);
            }
        }

        /// <summary>
        /// Returns true only if the stream exists and a single Read returns its full length;
        /// otherwise bytes is an empty array, not null.
        /// </summary>
        private static bool GetResourceFromAssembly(Assembly _a, String _fullpath, out byte[] bytes)
        {
            Stream stream = _a.GetManifestResourceStream(_fullpath);
            melvania.lib.HWEnv.HWEnv.WriteLine("Reading Firmware Code Resource {0} ", _fullpath);
            byte[] b = null;
            if (stream != null)
            {
                b = new byte[stream.Length];
                if (stream.Read(b, 0, b.Length) == b.Length)
                {
                    bytes = b;
                    return true;
        }
            }

            bytes = new byte[0];
            return false;
    }

        /// <summary>
        /// Returns null when the file is missing or cannot be loaded as an assembly, instead of
        /// letting those three load exceptions escape.
        /// </summary>
        public static Assembly LoadXilExtraAssembly(String dllPath)
        {
            try
            {
                if (File.Exists(dllPath))
                {
                    return Assembly.LoadFile(dllPath);
                }
            }
            catch (FileLoadException)
            {
            }
            catch (BadImageFormatException)
            {
            }
            catch (FileNotFoundException)
            {
            }
            return null;
        }


        private static String GetXilExtraPath()
        {
            return Path.Combine(AssemblyDirectory(), "melvania.sc.XilExtra.dll");
        }


        /// <summary>
        /// CodeBase is a URI, so its path part is unescaped (e.g. %20 becomes a space) before the
        /// directory is taken.
        /// </summary>
        public static string AssemblyDirectory()
        {
        string codeBase = Assembly.GetExecutingAssembly().CodeBase;
        UriBuilder uri = new UriBuilder(codeBase);
        string path = Uri.UnescapeDataString(uri.Path);
        return Path.GetDirectoryName(path);
    }
}
}

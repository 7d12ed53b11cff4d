/*
 * Launches executables that sit beside the running program, either without waiting or waiting for
 * them to exit, and runs other commands while capturing their exit code and, optionally, their
 * output. StartApplication and RunApplicationAndWait share BuildProcessStartInfo, which resolves a
 * bare file name first against the program path from the command line and then against the
 * executing assembly's location, with GetName logging each probe when a writer is supplied.
 * StartCommand skips this lookup and hands cmd to Process.Start directly, using the entry
 * assembly's folder as the working directory.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace norlania.lib.system
{
    public class RunApplication
    {
        /// <summary>
        /// Start a proces running, do not wait for it to complete
        /// </summary>
        /// <param name="fn"></param>
        /// <param name="args"></param>
        public static Process StartApplication(string fn, string args,  TextWriter _log=null, bool hideWindow=false)
        {
            // Returns the started Process so the caller can monitor or stop it; this method does
            // not wait for it.
            ProcessStartInfo info = BuildProcessStartInfo(fn, args,_log,hideWindow);
            if (info == null)
            {
                return null;
            }
            return Process.Start(info);
        }
        private static ProcessStartInfo BuildProcessStartInfo(string fn, string args,  TextWriter _log=null, bool hideWindow=false)
        {
            // Element 0 of the command line is the launched program's path; when fn is not beside
            // it, the folder of the assembly holding this code is tried next.
            string fullPath = Environment.GetCommandLineArgs()[0];
            string fullPath2 = "";
            string name = GetName(fullPath, fn, _log);
            if (name == null)
            {
                fullPath2 = Assembly.GetExecutingAssembly()
                                 .Location;
                name=GetName(fullPath2, fn, _log);
            }
            // When fn is found in neither folder, this throws with both probed paths and
            // directories in the message instead of returning null.
            if (name == null)
            {
                throw new Exception(String.Format("Failed to get name loc1 {0} path1 {1} loc2: {2} path2 {3}fn {4}", fullPath, fullPath2, 
                    Path.GetDirectoryName(fullPath), Path.GetDirectoryName(fullPath2),fn));
            }

            
            ProcessStartInfo info = new ProcessStartInfo();
            if (hideWindow)
            {
                info.CreateNoWindow = true;
                info.WindowStyle = ProcessWindowStyle.Hidden;

            }

            info.FileName = name;
            info.Arguments = args;
            // With UseShellExecute false, FileName is run directly as an executable, which is also
            // required for the output redirection that RunApplicationAndWait adds.
            info.UseShellExecute = false;
            return info;
        }

        /// <summary>
        /// Start a process and do not return until it completes.
        /// </summary>
        /// <param name="fn"></param>
        /// <param name="args"></param>
        public static bool RunApplicationAndWait(String fn, string args, TextWriter outstream=null)
        {

            // No log writer is passed here, so file lookups made through this method are not
            // traced.
            ProcessStartInfo info = BuildProcessStartInfo(fn,args,null);
            if (info == null)
            {
                return false;
            }
            if (outstream != null)
            {
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
            }
            Process p = Process.Start(info);
            if (outstream != null)
            {
                // All output is read before WaitForExit, so the child is never left blocked on a
                // full output pipe while this thread waits for it to exit.
                outstream.WriteLine(p.StandardOutput.ReadToEnd());
            }
            p.WaitForExit();
            // True only means the process started and exited; its exit code is not checked.
            return true;
        }

        private static string GetName(String path, String fname, TextWriter _log=null)
        {
            String full;
            // Only the directory part of path is used, so "C:\app\host.exe" with fname "tool.exe"
            // probes "C:\app\tool.exe".
            String d = Path.GetDirectoryName(path);
            if (_log != null)
            {
                if (!Directory.Exists(d))
                {
                    _log.WriteLine("*****GetName location does not exist: {0}",d);
                }
                else
                {
                    _log.WriteLine("GetName location exists: {0}", d);
                }
            }
            // When fname is already absolute, Path.Combine returns it unchanged, so an absolute
            // path is accepted as long as that file exists.
            full = Path.Combine(d, fname);

            if (File.Exists(full))
            {
                if (_log != null)
                {
                    _log.WriteLine("GetName exists: {0}", full);
                }
                return full;
            }
            
            if (_log != null)
            {
                _log.WriteLine("*****GetName does not exist: {0}", full);
            }
            return null;
        }

        public static int StartCommand(string cmd, string arguments, ref string output)
        {
            try
            {
                String path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                ProcessStartInfo psi = new ProcessStartInfo(cmd);
                // A null output turns capture off; any non-null value, even an empty string, turns
                // it on and is overwritten with the full standard output.
                psi.RedirectStandardOutput = output != null;
                psi.Arguments = arguments;
                psi.WorkingDirectory = path;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.UseShellExecute = false;
                Process p = Process.Start(psi);
                if (psi.RedirectStandardOutput)
                {
                    output = p.StandardOutput.ReadToEnd();
                }
                p.WaitForExit();
                // Any exception, such as cmd not being found, is swallowed and reported as 1, the
                // same value a child that itself exits with 1 would give.
                return p.ExitCode;
            }
            catch (Exception)
            {
            }
            return 1;
        }
    }
}

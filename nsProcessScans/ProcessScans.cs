/*
 * Runs scan-processing commands either interactively or from the command line. With no arguments,
 * each console line goes to ProcLine until "exit" or end of input. With arguments, each argument
 * except the flags is handed to a ProcScanHelper, and then the tasks run once. Exceptions are
 * appended to a log file, in the folder of the first scan or marker file argument or else in the
 * environment's company directory. The static dir is shared by Main and LogException, and lockobj
 * serializes writes from the top-level catch and the unhandled-exception handler.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;

using norlania.lib.log;
using norlania.lib.math.geom;
using BsProcessApi;
using SysaVio;
using melvania.c3d2ptx;

namespace nsProcessScans
{
    class ProcessScans
    {
        static void Main(string[] args)
        {
            // The handler is registered before the try, so exceptions that escape it, such as
            // those on other threads, still reach the log.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            try
            {
                // The error log falls back to the environment's company folder in both modes.
                ScannerHelper.sEnvironment = new melvania.lib.Gen.EnvironmentDescriptionTorsaraDesktop();
                if (args.Length == 0)
                {
                    var server = new ProcScanHelper();
                    Console.WriteLine("Enter \"?\" or \"help\" for list of commands");
                    for (; ; )
                    {
                        Console.Write("Cmd: ");
                        var line = Console.ReadLine();
                        // ReadLine returns null at end of input, for example when stdin is
                        // redirected from a file. That ends the session just as "exit" does.
                        if (line == null || !ProcLine(server, line))
                            break;
                    }
                    // This is reached only when the loop ends normally; an exception skips Close
                    // and goes straight to the catch.
                    server.Close();
                }
                else
                {
                    // Any '?' in the first argument, such as "/?" or "-?", prints help and does no
                    // processing.
                    if (args[0].Contains('?'))
                    {
                        Usage();
                        return;
                    }
                    // The match is exact and case-sensitive, so "-Test" is passed on as an
                    // ordinary command.
                    if (args[0] == "-test")
                    {
                        ProcessScansTest.Test1();
                        ProcessScansTest.Test2();
                        return;
                    }

                    // Setting dir before any processing makes later failures log beside the input
                    // files. If no "-scan:" or "-srcmarkers:" argument is found, it stays null and
                    // LogException uses the company directory.
                    dir = FindScanDir(args);
                  

                    ProcScanHelper server = new ProcScanHelper();
                    bool wait = false;
                    bool bDeleteTempFiles = false;
                    // Arguments go to ProcessLine in command-line order, including the ones
                    // FindScanDir read. The two flags are matched case-insensitively and may
                    // appear anywhere.
                    foreach (string line in args)
                    {
                        if (line.ToLower() == "-wait")
                            wait = true;
                        else if (line.ToLower() == "-deletetempfiles")
                            bDeleteTempFiles = true;
                        else
                            server.ProcessLine(line);
                    }
                    server.ExecuteTasks();
                    // Temp files are deleted only after ExecuteTasks and before Close.
                    if (bDeleteTempFiles)
                        server.DeleteTempFiles();
                    server.Close();
                    // The pause comes after Close, so all output is finished before the window
                    // waits for ENTER.
                    if (wait)
                    {
                        Console.WriteLine("Press ENTER to exit");
                        Console.ReadLine();
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so Main returns normally.
                LogException("Exception at top level", e);
            }
        }
        public static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            LogException("Unhandled exception caught : ", e);
        }
        private static void LogException(string msg, Exception e)
        {
            // Both handlers can run at once, so the lock keeps their entries from interleaving in
            // the shared file.
            lock (lockobj)
            {
                // Once the fallback is chosen it is stored in dir and reused for later entries.
                if (dir == null)
                    dir = ScannerHelper.sEnvironment.CompanyDirectory;
                var logfile = Path.Combine(dir, "$$ProcessScan.elog");
                TextWriter errorfile = null;
                try
                {
                    // Opening in append mode keeps earlier entries. If this file cannot be opened,
                    // for example while another process holds it, a second name is tried. If that
                    // also fails, the exception leaves LogException.
                    errorfile = new PrefixedWriter(new StreamWriter(logfile, true));
                }
                catch
                {
                    logfile = Path.Combine(dir, "$$ProcessScan1.elog");
                    errorfile = new PrefixedWriter(new StreamWriter(logfile, true));
                }
                // Each entry is the caller's text and the exception message, then the stack trace,
                // then an empty line.
                errorfile.WriteLine(msg + " " + e.Message);
                errorfile.Write(e.StackTrace);
                errorfile.WriteLine("");
                errorfile.Close();
            }
        }
        /// <summary>
        /// Returns the directory of the first "-scan:" or "-srcmarkers:" argument in order, or null
        /// if there is none. For example, "-srcmarkers:d:\m\b.mrk" gives "d:\m".
        /// </summary>
        static string FindScanDir(string[] args)
        {
            foreach (string arg in args)
            {
                // For "-scan:d:\s\a.c3d::x.zendenix" the part after "::" is dropped, giving directory
                // "d:\s".
                if (arg.StartsWith("-scan:"))
                {
                    // Six is the length of "-scan:".
                    string scanfile = arg.Substring(6);
                    int ind = scanfile.IndexOf("::");
                    if (ind >= 0)
                        scanfile = scanfile.Substring(0, ind);
                    return Path.GetDirectoryName(scanfile);
                }
                if (arg.StartsWith("-srcmarkers:"))
                {
                    // Twelve is the length of "-srcmarkers:".
                    string markerfile = arg.Substring(12);
                    return Path.GetDirectoryName(markerfile);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false only for "exit". Every other line, including an empty one, keeps the
        /// interactive loop running.
        /// </summary>
        static bool ProcLine(ProcScanHelper srv, string line)
        {
            if (line == null || line == "")
                return true;
            // "@file" runs each line of that file through ProcLine recursively and echoes it with
            // ">@ ", so one command file can call another. An "exit" inside a file does not end
            // the session, because the recursive result is ignored.
            if (line[0] == '@')
            {
                line = line.Substring(1);
                if (line[0] == '\"')
                    line = line.Substring(1, line.Length - 2);
                var sr = new StreamReader(line);
                for (; ; )
                {
                    line = sr.ReadLine();
                    if (line == null)
                        break;
                    Console.WriteLine(">@ " + line);
                    ProcLine(srv, line);
                }
                return true;
            }
            // Only the keyword match uses the lowercase copy. The original line goes to cd and
            // ProcessLine, so file names keep their case.
            var lline = line.ToLower();
            if (lline.StartsWith("cd "))
            {
                // This changes the process's current directory, so relative file names in later
                // commands resolve against the new folder.
                Directory.SetCurrentDirectory(line.Substring(3));
                return true;
            }
            switch (lline)
            {
                case "exit":
                    return false;
                case "?":
                case "help":
                    Usage();
                    break;
                default:
                    srv.ProcessLine(line);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Help text printed by Usage. Editing it does not change how commands are parsed.
        /// </summary>
        static readonly string s_usage = @"Commands:
exit                                 - exit
cd folder                            - change directory
@file                                - execute commands from file

scan c3dfile.c3d                     - select scan and get zendenix from it
scan c3dfile.c3d::file.zendenix           - select scan and work with specified zendenix
areas L1:R1:B1:T1:L2:R2:B2:T2:...    - select areas for processing (default is
                                       full scan). Angles in degrees.
base basefile.mrk::units[:E]         - select file for scene registration. 
                                       if :E specified then expand_base
mrkmode MaxNMarkers[:R:Qual][:S:Qual:RMin:RMax][:C:Threshhold] - set maximal number of markers to search
                                     and search type (rectangular, spherical, circular), 
                                     limits of radius are in millimeters,Threshhold - 1-2000. 
camera xml_file::photo_folder::[I][D][:contrast:saturation] - set camera parameters. 
                                       The type comes from xml_file. I to 
                                       impove positions, D to save difference.
filters <filter value>               - set values of filters. Example:
                  amin:100:amax:10000:dmin:0.5:dmax:100:alim:5:asize:200:gap:5
coords [Y][P][T]                     - set coordinates for export clouds.
transform transform_file             - set extra transformation matrix
brightness saturation_percent[:A]  - set intensity output parameters.
                     adj_by_dist is T or F, saturation_percent is -1 or from 0 
                     to 1 (-1 means don't scale, 0 => brighest point=100%,
                     1 => darkest point = 100%
lfsmooth N                           - set LFSmooth parameters. Recommended 
                                       values are 1,3 or 5.
altitude N                           - set altitude over sea level (in meters)
cdist N                              - set central distance (int meters)
dcorr N                              - set correction for distance (in mm)
cloud file::format:units[:density][:max_number_of_points][:[E][G]]
                                     - set command to export files. Density 
                    from 0 to 1. E is for equal resolution, G is for on grid
                    example: cloud output.ptx::ptx:m:0.25:E 
image file::ppd[:maxnpoints][:S]     - set command to save image. 
                                       :S for spherical coordinates
markers file::units                  - set command to save markers
execute                              - perform all commands
";

        static void Usage()
        {
            Console.WriteLine(s_usage);
        }

        /// <summary>
        /// Written by Main from FindScanDir and lazily by LogException.
        /// </summary>
        static string dir = null; // directory for logging messages
        /// <summary>
        /// Lock shared by both exception-logging paths.
        /// </summary>
        static readonly object lockobj = new Object();
    }
}

/*
 * Runs a command synchronously with standard output redirected and the entry assembly's folder as
 * working directory, returning the exit code and passing the captured text back through output.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace linux
{
    public class LinuxCmdHelper
    {
        public static int StartCommand(string cmd, string arguments, ref string output)
        {
            try
            {
                string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

                ProcessStartInfo p = new ProcessStartInfo(cmd);
                p.RedirectStandardOutput = true;
                p.Arguments = arguments;

                p.WorkingDirectory = path;
                p.WindowStyle = ProcessWindowStyle.Hidden;
                p.UseShellExecute = false;

                Process x = Process.Start(p);
                System.IO.StreamReader outputText = x.StandardOutput;

                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe.
                output = outputText.ReadToEnd();
                x.WaitForExit();

                return x.ExitCode;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error :{ex.Message}");
                // Failures such as a missing executable also give 1, and output keeps its old
                // value.
                return 1;
            }
        }
    }
}

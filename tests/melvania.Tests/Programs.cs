using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace melvania.Tests
{
    static class Programs
    {
        /// <summary>
        /// Runs the program NAME.exe (beside the tests) under this runtime with the arguments and the
        /// typed input (none when null); its output. It must end, with exit code 0.
        /// </summary>
        public static string Run(string name, string input, params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".exe");
            var psi = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
                "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                p.StandardInput.Write(input ?? "");
                p.StandardInput.Close();
                string outp = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                Assert.True(p.WaitForExit(120000), outp);
                Assert.True(p.ExitCode == 0, outp);
                return outp;
            }
        }
    }
}

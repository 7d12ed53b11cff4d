using System;
using System.Diagnostics;
using System.IO;

namespace melvania.processing.mflib.work
{
	/// <summary>
	/// Conversions of a BTX into formats that separate programs write: BTX2TZS (tzs), btx2e57 (e57)
	/// and btx2las (las, laz), found beside the running program and given the BTX and the output
	/// file; their output goes to log. True when the program ends without error.
	/// </summary>
	public static class RunExtraPrograms
	{
		public static bool ConvertToTZS(string btxname, string outname, TextWriter log)
		{
			return Run("BTX2TZS.exe", btxname, outname, log);
		}

		public static bool ConvertToE57(string btxname, string outname, TextWriter log)
		{
			return Run("btx2e57.exe", btxname, outname, log);
		}

		public static bool ConvertToLAS(string btxname, string outname, TextWriter log)
		{
			return Run("btx2las.exe", btxname, outname, log);
		}

		static bool Run(string exe, string btxname, string outname, TextWriter log)
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe);
			log.WriteLine("{0} {1} {2}", exe, btxname, outname);
			ProcessStartInfo psi = new ProcessStartInfo(path, "\"" + btxname + "\" \"" + outname + "\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			};
			using (Process p = Process.Start(psi))
			{
				log.Write(p.StandardOutput.ReadToEnd());
				p.WaitForExit();
				return p.ExitCode == 0;
			}
		}
	}
}

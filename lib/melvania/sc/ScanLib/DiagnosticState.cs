/*
 * Holds a process-wide verbosity level, starting at the maximum setting.
 */
using melvania.lib.HWEnv;

namespace melvania.sc.ScanLib
{
	public class DiagnosticState
	{
		
		public static Verbosity VerbosityLevel = Verbosity.VerbosityMax;
		
		public DiagnosticState()
		{
		}
	}
}

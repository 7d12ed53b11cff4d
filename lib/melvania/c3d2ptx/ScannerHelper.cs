using melvania.lib.Gen;

namespace melvania.c3d2ptx
{
	/// <summary>
	/// The environment of the running program (company and application folders, version), set by
	/// the program at its start.
	/// </summary>
	public static class ScannerHelper
	{
		public static EnvironmentDescription sEnvironment;
	}
}

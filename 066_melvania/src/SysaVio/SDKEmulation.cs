using norlania.lib.system;

namespace SysaVio
{
	/// <summary>
	/// Simulation of SDK parameters
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public static class SDKEmulation
	{
		/// <summary>
		/// Flag. When enabled the emulation of the scan instead of measurement in the instrument is done
		/// </summary>
		public static bool EmulationMode = AppConfig.GetBool("SDK.EmulationMode", false);
		/// <summary>
		/// Set the predefined scaner serial number (e.g. a serial number "5010" ==> "s-5010")
		/// </summary>
		public static int EmulationScannerID = AppConfig.GetInt("SDK.EmulationScannerID", 5010);
		/// <summary>
		/// C3D file path for a test scan sample
		/// </summary>
		public static string EmulationC3DFile = AppConfig.GetString("SDK.EmulationC3DFile", @"C:\SDKTest\scan.c3d");
	}
}

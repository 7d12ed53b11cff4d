/*
 * Value type that bundles a scanner's id, config names, default config and capability flags.
 */
namespace norlania.valsato.ispc
{
	public struct ScannerConstants
	{
		public int scannerID;
		public string[] ScannerConfigs;
		public string DefaultScannerConfig;
		public bool ParkingPositionSpecified;
		public bool CameraSupported;
	}
}

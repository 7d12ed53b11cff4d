/*
 * Declares power-off and power-on handler delegates, each taking a ScannerSpherical and returning
 * nothing.
 */
namespace melvania.SdkEx.Processing
{
	public delegate  void OnPowerOffEvent(ScannerSpherical s);
	public delegate  void OnPowerOnEvent(ScannerSpherical s);
}

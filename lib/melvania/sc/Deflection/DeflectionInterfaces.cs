/*
 * Declares the deflection interfaces: access to an axis's hall emulation registers, a one-axis
 * scan that is also a motor axis and takes a scan sector, and a spherical scan that drives a pan
 * (azimuth) axis.
 */
using melvania.lib.Interfaces;
using melvania.sc.HWCore;

namespace melvania.sc.Deflection
{
	public interface IAxisHallEmulation
	{
		uint HEOFFSET { get; set; }
		ushort SSEL { get; set; }
		ushort ISTEP { get; set; }
		RegisterHESTEP.HallPhase HALL { get; set; }
		SingleBit HEFORCE { get; set; }
	}

	public interface IDeflectionScan1Axis : IDeflectionScan, IMotorAxis
	{
		void SetScanSector(double _sector);
	}

	public interface IDeflectionSpherical : IDeflectionScan
	{
		IAzimuthAxis PanAxis { get; }
		bool MovePanTo(double ang);
		double AzimuthPositioningAccuracy { get; set; }
		void StartAzimuthSector(ISphericalInfoProvider scaninfo, double relAngle);
		void UpdatePanZeroIndex();
	}
}

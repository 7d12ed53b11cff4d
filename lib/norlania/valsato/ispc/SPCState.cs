/*
 * Flags enum of scanner, media, camera and power conditions, each on its own bit, so a single
 * value can carry several conditions at once.
 */
using System;

namespace norlania.valsato.ispc
{

	[Flags]
	public enum SPCState
	{
		/// <summary>
		/// Zero has no bit set, so HasFlag(NoScannerConnected) is true for every value; test this
		/// member with equality instead.
		/// </summary>
		NoScannerConnected			= 0,
		Connected					= 1,
		HardwareError				= 2,
		HardwareFatal				= 4,
		HardwareInitialized			= 8,
		Scanning					= 16,
		Scanned						= 32,
		Processing					= 64,
		Processed					= 128,
		Previewing					= 256,
		Previewed					= 512,
		Parking						= 1024,
		ThreadActive				= 2048,
		NoMediaError				= 4096,
		Aborting					= 8192,
		Selected					= 16384,

		/// <summary>
		/// Bit 32768 is left unassigned between Selected and this member.
		/// </summary>
		NoZENDENIXFileError				= 65536,
		PowerDownInProgress			= 131072,
		HardwareInitInProgress		= 262144,
		NoConnection				= 524288,
		CameraActive				= 1048576,
		CameraOn					= 2097152,
		TakingImage					= 4194304,
		NotSufficientSpace			= 8388608,
		MediaIsWriteProtected		= 16777216,
		CameraOff					= 33554432,
		ConnectionDelay				= 67108864,
        CameraFailed                = 134217728,
        CameraBlank                 = 268435456,
        BatteryLow                  = 536870912,
	}
}

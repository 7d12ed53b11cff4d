using System;
using melvania.SdkEx.GUI;

namespace melvania.SdkEx.Processing
{
	/// <summary>
	/// for current status getting
	/// </summary>
	[Flags]
		[System.ComponentModel.Browsable(true)]
		public enum ST
	{
		/// <summary>
		/// Bit values, so states combine with OR; Undef means none set.
		/// </summary>
		Undef = 0,
		NN=1,
		Ready2Scan = 2,
		NotReady2Scan = 4,
		Ready2Process = 8,
		Processed = 16,

		ScannerSpherical = 64,
		PreViewed = 128,

		/// <summary>
		/// States of the scanner program (one each): the kind of scanner, and what is loaded or
		/// running.
		/// </summary>
		Idle = 0x100,
		Has30fps = 0x200,
		NOTSCANNING = 0x400,
		virgin = 0x800,
		hwReady = 0x1000,
		file = 0x2000,
		LastScan = 0x4000,
		SCANNED = 0x8000,
		PROC_ELTIMINATE_NOISE = 0x10000,
		PROC_PREVIEW = 0x20000,
		P3D_MONOCHROME = 0x40000,
		PROC_CANCELABLE = 0x80000,
		LoadInProcess = 0x100000,
		ScanPointsLoaded = 0x200000,
		MeshLoaded = 0x400000,
		MeshWithTextureLoaded = 0x800000,

		/// <summary>
		/// Masks of the controls: ready for a new scan (nothing loaded), not busy, busy, a scan
		/// picture to export, its data, and data or a scan just made.
		/// </summary>
		ProcessingEnabled = NOTSCANNING | virgin | hwReady,
		Scanning = ProcessingEnabled | file | LastScan | SCANNED | PROC_ELTIMINATE_NOISE | PROC_PREVIEW | P3D_MONOCHROME,
		ProcessingStarted = PROC_CANCELABLE,
		Image = file | P3D_MONOCHROME,
		Data = Image,
		DataAndLast = Data | LastScan
	};
}

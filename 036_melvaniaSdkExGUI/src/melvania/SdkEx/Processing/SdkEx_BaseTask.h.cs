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
		PreViewed = 128
	};
}

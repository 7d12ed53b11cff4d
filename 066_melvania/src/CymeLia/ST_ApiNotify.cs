using System;

namespace CymeLia
{
	/// <summary>
	/// Passing of information about the instrument connection to the PC
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class EVInstrumentConnectedArgs : EventArgs
	{
		/// <summary>
		/// True - success, FALSE - device disconnected
		/// </summary>
		public bool bConnected;
		/// <summary>
		/// Argument Constructor
		/// </summary>
		/// <param name="_bConnected">connection status</param>
		public EVInstrumentConnectedArgs(bool _bConnected) {	bConnected = _bConnected; }
	}

	/// <summary>
	/// Notification message: instrument measurement sequence started
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class EVScanStartedArgs : EventArgs
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public EVScanStartedArgs() { }
	}

	/// <summary>
	/// Notification message: hardware initialization is completed
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class EVHWInitedArgs : EventArgs
	{
		/// <summary>
		/// True - success, FALSE - instrument error
		/// </summary>
		public bool bOk;
		/// <summary>
		/// Set the initialization status
		/// </summary>
		/// <param name="_bOk">status</param>
		public EVHWInitedArgs(bool _bOk) { bOk = _bOk; }
	}
	/// <summary>
	/// Notification message: hardware initialization
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class EVHWInitArgs : EventArgs
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public EVHWInitArgs() { }
	}

	/// <summary>
	/// Notification message: measurement of data is completed
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class EVScanFinishedArgs : EventArgs
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public EVScanFinishedArgs() { }
	}

	/// <summary>
	/// Notification message: The measuring process failed
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class EVScanInterruptedArgs : EventArgs
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public EVScanInterruptedArgs() { }
	}

	/// <summary>
	/// Notification message: measurement progress
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class EVScanProgressArgs : EventArgs
	{
		/// <summary>
		/// progress counter
		/// </summary>
		public int Done;
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="_d">progress counter</param>
		public EVScanProgressArgs(int _d) { Done = _d; }
	}

	/// <summary>
	/// Notification message: Zero-><see cref="CaldeLio.SysaVio.SetAdvancedHwCallBack">Set ... hardware callback</see>.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class EVZeroMarkFoundArgs : EventArgs
	{
		/// <summary>
		/// Data index where the mark was detected
		/// </summary>
		public double Idx;
		/// <summary>
		/// End scan after the mark if true
		/// </summary>
		public bool Cancelled;
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="_d">data index</param>
		/// <param name="_cancel">True - end measurement</param>
		public EVZeroMarkFoundArgs(double _d, bool _cancel) { Idx = _d; Cancelled = _cancel; }
	}

	/// <summary>
	/// Notification message: the pan position changed
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class EVPanMovedArgs : EventArgs
	{
		/// <summary>
		/// Azimuth value in the current data index
		/// </summary>
		public double Pos;
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="_d">azimuth</param>
		public EVPanMovedArgs(double _d) { Pos = _d; }
	}
}

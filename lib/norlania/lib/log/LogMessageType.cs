namespace norlania.lib.log {

    using System;

	public delegate void			LogWriteLine(string str);

	/// <summary>
	/// This is a bit mask, so several message types can be combined in one filter.
	/// </summary>
	[Flags]
	public enum LogMessageType {
		FATAL	= 1,
		ERROR	= 2,
		WARN	= 4,
		INFO	= 8,
		TRACE	= 16,
		DEBUG	= 32,
		/// <summary>
		/// ALL is 63, the sum 1+2+4+8+16+32 of every type. A new type needs a new power of two, and
		/// ALL must grow with it.
		/// </summary>
		ALL		= 63,
		/// <summary>
		/// ALLERRORS is 7, which is FATAL | ERROR | WARN. WARN is included.
		/// </summary>
		ALLERRORS=7,
	}
}

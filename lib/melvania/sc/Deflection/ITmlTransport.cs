namespace melvania.sc.Deflection
{

	/// <summary>
	/// Description of interfaces
	/// for abstraction of serial ports
    /// ITmlController -> ITmlTransport
	/// </summary>

	public interface ITmlTransport
	{
		// write with retries
		void Write(byte x);
		// read, false if it fails

        bool Read();
		// object data undefined 
		// if Read fails
		byte Data { get; }
		// controlling port

        bool Open();
		/// <summary>
		/// Close and Clear go with Open; Clear discards pending received data.
		/// </summary>
		void Close();
		void Clear();
		string Id { get; }

        /// <summary>
        /// DebugMode is set from configuration when the transport is created.
        /// </summary>
        int DebugMode { get; set; }
        bool DetailedLog { get; set; }
	}
}

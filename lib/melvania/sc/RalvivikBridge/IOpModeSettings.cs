namespace melvania.sc.RalvivikBridge
{
    /// <summary>
    /// Presents a gain control settings
    /// </summary>
    public interface IOpModeSettings
    {
        /// <summary>
        /// Gain code
        /// </summary>
        int GainCode { get; }

        /// <summary>
        /// Readable name shown for the gain code.
        /// </summary>
        string GainName { get; }
        /// <summary>
        /// Code of zero level approximate
        /// </summary>
        int L1_BCode { get; }

    }
}

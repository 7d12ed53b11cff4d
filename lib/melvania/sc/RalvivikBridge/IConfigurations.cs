using melvania.sc.ScanLib;

namespace melvania.sc.RalvivikBridge
{
    /// <summary>
    /// Manages a pack of scan configurations, given in scanner configurarion XML file
    /// </summary>
    public interface IConfigurations
    {
        /// <summary>
        /// Names of configurations that can be chosen by frequency.
        /// </summary>
        string[] GetFreqConfigurationNames();
        string[] GetAllConfigurationNames();
        /// <summary>
        /// Sub-configurations belonging to the named configuration.
        /// </summary>
        string[] GetSubConfigurationNames(string name);
        IScanConfiguration GetConfiguration(string name);
        string GetDefaultConfigurationName();

}

    /// <summary>
    /// Presents a scan configurarion
    /// </summary>
    public interface IScanConfiguration
    {
        /// <summary>
        /// One state per pass of the scan.
        /// </summary>
        IFState[] GetPasses();
        /// <summary>
        /// Gain settings available for this configuration.
        /// </summary>
        IOpModeSettings[] OpModeSettings();
        string GetName();
        bool Custom { get; set; }
    }
}

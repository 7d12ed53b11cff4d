namespace melvania.SdkEx.Processing
{
    public enum ScanAreasMode
    {
        FullScan, // full scan area
        Sector, // sector
        Preview, // preview
    }
	public enum ConfigStatus
	{
		/// <summary>
		/// Configuration files are matched by scanner serial number.
		/// </summary>
		FoundSingle, //--- found only one configuration file for this serial number
		FoundMultiple, //--- found multiple configuration files, precision was selected by the program
		NotFound, //--- configuration files for current serial number are not found
	};
	/// <summary>
	/// Vidicon image density styles : row density , column density, or density
	/// </summary>
	public enum ViImgDensityStyle
	{
		RH = 0,	// Horizontal rows density
		RV = 1,	// Vertical colums  density
		Density = 2 // Density
	}
}

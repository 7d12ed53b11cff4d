namespace norlania.valsato.ispc
{
	/// <summary>
	/// Stores or looks up the ZENDENIX path per scanner id. GetZENDENIX additionally returns a short form
	/// through _short.
	/// </summary>
	public interface ISPCZendenixProvider
	{
		bool SetZENDENIX( string strScannerId, string strZendenixPath );
		string GetZENDENIX( string strScannerId, out string _short );
	}
}

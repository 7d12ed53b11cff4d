/*
 * Reads the file version string from the running executable's version resource.
 */
namespace melvania.lib.Winc
{
	public class Ver
	{
		public static string VersionEx()
		{
			string fullFilename = System.Windows.Forms.Application.ExecutablePath;
			System.Diagnostics.FileVersionInfo myFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(fullFilename);
			return(myFileVersionInfo.FileVersion);
		}
	}
}

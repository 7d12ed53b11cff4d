using System.Drawing;
using System.Windows.Forms;

using melvania.lib.Gen;
using melvania.lib.RSParm;
using melvania.lib.RelPRV;

namespace melvania.SdkEx.Processing
{
    /// <summary>
    /// One scan's processing, from setup and computation through saving results and freeing memory.
    /// </summary>
    public interface ISingleScan 
	{
		//-----------------------------------------------------------
		/// <summary>
		/// The name of the scan file, if it was created
		/// </summary>
		string ScanFileName {get;}

		//-----------------------------------------------------------
		/// <summary>
		/// Save all
		/// </summary>
		/// <param name="bDel">Delete all created files</param>
		void Clean(bool bDel);

		//-----------------------------------------------------------
		/// <summary>
		/// Project directory
		/// </summary>
		string ProjectDirectory {get;}

		//-----------------------------------------------------------
		/// <summary>
		/// Set up this scan (not really, just initialize scan parameters)
		/// </summary>
		/// <param name="ScanParams"></param>
		/// <param name="cfg">Configuration file path</param>
		/// <returns></returns>
		bool SetConfiguration(IPrvContentS ScanParams, string cfg);

		/// <summary>
		/// Whether the scan has already been processed.
		/// </summary>
		bool Processed {get;}
		void ResetPrefParams( IVParams newpars );
		IDeflectionInfo DeflectionParams {get;}
		Bitmap Background {get;}
		Bitmap Amp_picture {get;}

		///<summary>
		///	Scan to distance map and save it into the fits file
		///</summary>
		///<param name="fname"> File name</param>
		void SaveDistanceMap( string fname);

		//-----------------------------------------------------------
		/// <summary>
		/// Calculate 3-D points for compted 2-d points and all parameters are known
		/// </summary>
		/// <exception cref="ScanError">on exception</exception>
		/// <returns>true - successfull, false - with warning only</returns>
		bool SavePoints(string fname, string fmt, int mode, double scale);

		

		//-----------------------------------------------------------
		/// <summary>
		/// Define or set if needed the contents of the 'TVISORG.TXT' file
		/// </summary>
		/// <returns>false -  when xception and scan must be aborted</returns>
		bool AskOrSetAngles(bool AskAngles);

		//-----------------------------------------------------------
		/// <summary>
		/// Setting photographic parameters
		/// </summary>
		/// <param name="_mode"></param>
		/// <param name="_config"></param>
		/// <param name="_recalib"></param>
		/// <param name="_savenonpainted"></param>
		/// <param name="_contrast"></param>
		/// <param name="_saturation"></param>
		void SetPhotos(string _mode, string _config, 
			bool _recalib, bool _savenonpainted,
			double _contrast, double _saturation);

		//-----------------------------------------------------------
		/// <summary>
		/// Save position of camera (3 angles and 3 coord.) in the file
		/// </summary>
		/// <param name="fn">File name with full path</param>
		void SaveCameraPosition(string fn);
		
		//-----------------------------------------------------------
		/// <summary>
		/// Star's process
		/// </summary>
		/// <param name="log">Log window</param>
		/// <param name="g2d"></param>
		/// <param name="g3d"></param>
		/// <exception cref="ScanError">to abort the scan if errore</exception>
		/// <returns></returns>
		bool Compute(ILogWin log, bool g2d, bool g3d);

		//-----------------------------------------------------------
		void SetExtMatr(string ftr);

		//-----------------------------------------------------------
		/// <summary>
		/// Update the image paramteres because PreferenceParameters has changed
		/// </summary>
		/// <returns></returns>
		void UpdateParameters(IVParams PrePars);

	
		//-----------------------------------------------------------
		/// <summary>
		/// Free a lot of memory
		/// </summary>
		/// <param name="c2">'Preview' control image</param>
		/// <param name="c3">'Resulting image'</param>
		void ClearMemory(Control c2, Control c3);

		//-----------------------------------------------------------
		/// <summary>
		/// Free memory
		/// </summary>
		void FreeMem();

		//-----------------------------------------------------------
		/// <summary>
		/// How many points in the scan
		/// </summary>
		/// <returns></returns>
		ulong NumberOfPointsInScan();

		//-----------------------------------------------------------
		/// <summary>
		/// How many points we changed or filltered
		/// 0 if nothing has changed
		/// </summary>
		/// <returns></returns>
		int NumberOfFilteredPoints();

		bool UpdateImage();


		/// <summary>
		/// Return a ref to amplitude hist
		/// </summary>
		/// <returns></returns>
		int[] AHist();
		
		/// <summary>
		/// 	save / update the scan's picture
		/// </summary>		
		bool ShowImage(bool update);
		
		/// <summary>
		/// Resolution of the scan.
		/// </summary>
		double Resolution{get;}


		object GetPrimaryProject { get;}


		/// <summary>
		///  Return handle to the single scan parameters
		/// </summary>
		/// <returns>SysaVio.ProjectParameters</returns>
		SysaVio.ProjectParameters GetProcParams();
		/// <summary>
		/// Clears the objects this scan holds.
		/// </summary>
		void ClearObjects();
		/// <summary>
		/// Stops work in progress on this scan.
		/// </summary>
		void Abort();
	};
}

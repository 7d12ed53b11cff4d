using melvania.lib.Interfaces;
using System.Collections.Generic;

namespace melvania.sc.HWCameras
{
	// Summary:
	//     Describes camera set for scanner
	//
	public interface ICameraSet
	{
		// Summary:
		//     Check if cameras are (potentially) on and  connected to the system
		bool CheckCameraOn();
		//
		// Summary:
		//     Disconnect cameras (i.e. "git rid" of CAM_Dev)
		void Disconnect();
		//
		// Summary:
		//     Computes focusing indexes and returns most significant (best) image filenames
		// Returns:
		//     filenames of best images
		List<string> FinishSeries(out List<string> _files);
		//
		// Summary:
		//     Return detected camera names as List<string>
		List<string> GetCameraNames();
		//
		// Summary:
		//     Returns camera status object
		CameraStatus GetCameraStatus();
		//
		// Summary:
		//     Makes scanshot from all configured cameras into one file
		bool MakeScanShot(double _angle);
		//
		bool MakeScanShot(int ind, string fn);
		//
		// Summary:
		//     Sets capturing parameters
		//
		// Parameters:
		//   _twait
		//     Wait time between scans (in milliseconds)
		//
		//   _connectEveryScan
		//     If true, cameras will be disconnected and connected before capture
		//
		//   _adjustEveryScan
		//     if true, focus and brightness adjustment will be performed before capture
		void SetParams(double _twait, bool _connectEveryScan, bool _adjustEveryScan, int _optBrightness);
		//
		// Summary:
		//     Flag, for breaking the autofocus loop
		void SetStopRequest();
		//
		// Summary:
		//     Update camera status and store in internal object
		CameraStatus UpdateCameraStatus();
		//
		// Summary:
		//     Call cameras from HW pane
		//
		// Parameters:
		//   ind
		//     camera index (0 or 1)
		void CameraOn(int ind);
		//
		// Parameters:
		//   ind
		//     camera index (0 or 1)
		void CameraOff(int ind);
		//
		// Summary:
		//     Prepares camera for making scanshots
		//
		// Parameters:
		//   _folder
		//     folder to store scanshots
		void PrepareCameraForScan(string _folder);
	}
}

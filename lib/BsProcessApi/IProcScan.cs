/*
 * Declares the contract for working with a single scan. A caller names the scan and its log, reads
 * its status and info, and sets up export and picture tasks. ExecuteTasks then runs those tasks
 * with a ProcScanParams. Other members query pictures, points, directions and markers, align
 * marker sets, and convert point clouds, meshes and camera data.
 */
using System;
using norlania.lib.log;
using norlania.lib.math;
using norlania.lib.system;
using norlania.lib.math.geom;
using norlania.lib.math.scan;
using melvania.processing.camera;
using melvania.processing.mflib.common;
using melvania.lib;
using melvania.lib.Interfaces;

namespace BsProcessApi {
    /// <summary>
    /// GetStatus reports the scan's stage as one of these values.
    /// </summary>
    public enum ProcScanState { NONE, SCANSET, PROCESSING, PROCESSED }
	/// <summary>
	/// Both ExecuteTasks members in this namespace return this outcome.
	/// </summary>
	public enum ProcStatus { NONE, WAIT, WORK, READY, FAILED}

	public interface IProcScan {
		void SetScanName(String fname);
		void SetLogName(String fname, String ext);
		void SetScanName(String fname, String rprname);

		ProcScanState GetStatus();
		ProcScanParams CreateParameters();
		PScanInfo GetScanInfo();
		
		/// <summary>
		/// The results come back through the two out parameters. Their types match the hsparse and
		/// vsparse arguments of SetBTXExport, so they can be passed straight on.
		/// </summary>
		void FindBestDensity(double density, bool eqres, out int hsparse, out double vsparse);
		void SetBTXExport(String outname, int hsparse, double vsparse, bool ongrid, double brightness);
		int  SetPictureExport(double ppd, bool spherical, bool savedist);
		/// <summary>
		/// CreateParameters returns a ProcScanParams of the type this method takes.
		/// </summary>
		ProcStatus ExecuteTasks(ProcScanParams param);

		VPoint GetTiltDirection();
		double[] GetTransformMatrix(int Orientation, double[] ExtMatr);

		int[]	   SavePictureAndGetContext(int PictureId, String fname, double brightness);
		/// <summary>
		/// longJump defaults to true when omitted.
		/// </summary>
		FiveArrays GetPictureFiveArrays(int PictureId, bool longJump = true);
		MarkerAA[] GetMarkers(int PictureId, int MaxNMrk, MFMarkersOptions Opt);
		VPoint     GetPoint(int PictureId, int X, int Y);
		/// <summary>
		/// The pan and mirror angles come back through out parameters. GetDirectionFromPixel gives
		/// the same pair starting from a picture pixel.
		/// </summary>
		void	   GetDirection(VPoint pt, bool side, out double pan, out double mirror);
		VD3		   BackCalc(VD3 pt, out bool side);
		void GetDirectionFromPixel(int PictureId, int X, int Y, out double pan, out double mirror);

		void ClearTasks();
		/// <summary>
		/// useSph and fixedOrigin both default to false, so callers may pass only the limits.
		/// </summary>
		AlignResult AlignMarkers(MarkerAA[] BaseMarkers, MarkerAA[] ScanMarkers, bool SetUnits, double DLim, double ALim, bool useSph = false, bool fixedOrigin = false);
		/// <summary>
		/// limdist defaults to 10000 when omitted.
		/// </summary>
		MarkerAA[]  GetNearestMrks(MarkerAA[] BaseMarkers, MarkerAA[] ScanMarkers, Matr M, int limdist = 10000);

		void ChangeBTXInPlace(String Name, Boolean SaveFmtV2, Int32 Scale, Double[] Transform, FGetColor Cam = null);
		/// <summary>
		/// definedUnits is returned through an out parameter alongside the markers.
		/// </summary>
		MarkerAA[] ReadMarkers(String fname, int units, out bool definedUnits);
		void SaveMarkers(String fname, int units, MarkerAA[] mrks, MarkerAA[] extmrks, double[] trans);
		void SaveImageWithMarkers(MarkerAA[] _mrks, int PictureId, String fname, double ampscale, bool _fullname = false);
		void SaveImageWithMarkers(MarkerAA[] _mrks, String oldname, string newname);

 		VPoint ApplyTransform(Double[] trans, VPoint point, Boolean direct);
		void Close();

		// Camera 
		PhotoInfoFromScan[] GetPhotoInfo(string _scanname = null);
		PhotoAnglePair[] FindBestPhotoPairs(String folder, PhotoInfoFromScan[] info);
		ICamera CreateCamera(String xmlfile, String folder, String scanname);
		ICamera ImproveCameraPosition(ICamera cam, String btxname, String QCfolder, bool doImprovePosition = true);
		bool FindCameraPosition(ICamera cam, MarkerAA[] mbase);
		/// <summary>
		/// SaveInvisible defaults to true.
		/// </summary>
		void ConvertBTX(String OutName, String OutFormat, String InputName, double Scale, double[] Transform, FGetColor Camera, Boolean SaveInvisible = true);
		void CreateMesh(String OutName, String OutFormat, double Scale, double[] Transform, SphericalAngle[] Angles, FGetColor ccol, double Decimation);
		/// <summary>
		/// In this overload Decimation defaults to 100, while the file-name overload requires it.
		/// </summary>
		void CreateMesh(IMeshSave MeshSave, ProcScanParams param, SphericalAngle[] Angles, double Decimation = 100);
	}
}

/*
 * Interfaces that connect the transform to its outputs. RTProcessScan calls SetScanParams and
 * GetDesiredDensity once. Then, for each coil, it calls StartCoil, AddLine once per segment and
 * EndCoil, and finally Close. ISrvPreviewV2 exposes the picture's size, current columns and lines
 * for reading.
 */
namespace melvania.scanProc.ScanRTProcess
{ 
	public interface IPointPicture
	{
		bool IsResolutionDefined { get; }
		double Resolution { get; }
		void GetMaxSize(out int wx, out int wy);
		void SetSize(int wx, int wy, int wx1, int NX, int x0, int y0, int x1, bool qf, bool qb);
		/// <summary>
		/// Receives the front and back column indices of the new coil.
		/// </summary>
		void NewCoil(int idxF, int idxB);
		void AddVLine(int[] amp, int idx, int npt, int sx, int sy, int dy, int npass);
		void AddRawLine(double xpix, short[] line);
		void Close();
		string ID { get; }
	}

	public interface ISrvPreviewV2
	{
		bool GetSize(out int NX, out int NY, out int idxF, out int idxB);
		bool GetScanLine(int ptr, short[] arr);
        bool GetCurrentIdxs(out int idxF, out int idxB);
		norlania.lib.math.MemS GetArray();
		string GetScanRect();
        void GetImageCurrentNLines(out int nlines, out bool closed);
        bool GetRawScanLine(int idx, short[] buf, out double xpix);
	}


	public interface IProcCloudPoint
	{
		// Called by transform module
		void SetScanParams(double _hdens, double _vdens, double[][] _areas);
		void GetDesiredDensity(out int _hsparse, out double _vdens);
		void StartCoil(int _ncoil, int _pan);
		/// <summary>
		/// arr holds four ints per step (amplitude, x, y, z), starting at bin startidx.
		/// </summary>
		void AddLine(int startidx, int[] arr, int npts);
		void EndCoil();
		void Close();
	}



	public interface IProcCoilPoint
	{
		// Called by transform module
		void SetScanParams(double _hdens, double _vdens, double[][] _areas);
		/// <summary>
		/// Called once per point; a new _ncoil value starts a new coil.
		/// </summary>
		void ProcessPoint(int _ncoil, int _pan, int _mirr, int _amp, int _dist, long _time);
		void Close();
	}

	public interface IProcPicPoints
	{
		void SetScanParams(double _hdens, double _vdens, double[][] _areas);
		void GetDesiredDensity(out int _hsparse, out double _vdens);
		void StartCoil(int _ncoil, int _pan);
		/// <summary>
		/// arr holds one fixed-point amplitude per mirror step; _npass is the current pass.
		/// </summary>
		void AddLine(int startidx, int[] arr, int npts, int _npass);
		void EndCoil();
		void Close();
	}

}

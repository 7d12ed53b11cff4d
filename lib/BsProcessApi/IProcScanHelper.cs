/*
 * Declares a record of the differences between a base marker and a scan marker, plus a helper
 * contract. Unlike IProcScan, the helper receives its work through two setters and runs it with a
 * parameterless ExecuteTasks.
 */
using System;
using norlania.lib.log;
using norlania.lib.math;
using norlania.lib.system;
using norlania.lib.math.geom;
using norlania.lib.math.scan;


namespace BsProcessApi {
	/// <summary>
	/// Pairs a base marker index with a scan marker index and holds both points and their error
	/// figures.
	/// </summary>
	public struct MarkerDiffInfo {
		public int BaseIdx;
		public int  ScanIdx;
		public VPoint MarkerInBase;
		public VPoint MarkerInScanInBCS;
		public VPoint MarkerInBaseInSCS;
		public VPoint MarkerInScan;
		public double MarkerInScanAvgAmp;
		public double MarkerInScanPan;
		public double MarkerInScanMirror;
		public double Err3D;
		public double ErrDist;
		public double HorErr;
		public double VertErr;
	}

	
	public interface IProcScanHelper  {
		void ClearTasks();
		void Close();
		void DeleteTempFiles();

		ProcStatus ExecuteTasks();

		String GetMainName();

		/// <summary>
		/// Write-only: it has no getter.
		/// </summary>
		Boolean LogToFile { set; }

		void SetExportCloudData (ExportCloudAndMarkers _et);
		void SetProcessScanData(ProcessScanData _sd);

		/// <summary>
		/// longJump defaults to true as in IProcScan, but no picture id is taken.
		/// </summary>
		FiveArrays GetPictureFiveArrays( bool longJump=true );
	}
}

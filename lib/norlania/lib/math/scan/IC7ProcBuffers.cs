using System;

using melvania.lib.Interfaces;

namespace norlania.lib.math.scan {
	/// <summary>
	/// Process record from indivisual buffers.
	/// </summary>
	public interface IC7ProcBuffers {
		/// <summary>
		/// Consumer that receives the decoded points, angles and other records.
		/// </summary>
		IC7ProcRecords Proc { get; }

		/// <summary>
		/// Callback that gets each saved raw record as a pointer and a byte length.
		/// </summary>
		void SetSave(Action<IntPtr, int> _save);
		void SetStreamInfo(int _ctype, int _ww, int _npan, int _nmirr);

		/// <summary>
		/// Prepare all variables are neccessary for processing angles information.
		/// </summary>
		/// <param name="_ax">Mirror axe offset in angular seconds</param>
		/// <param name="_hdens">Horizontal density in 1/degree</param>
		/// <param name="_vdens">Vertical density in 1/degree</param>
		/// <param name="_areas">Angle ranges in the form [start0, stop0], [start1, stop1]... in radians</param>
		/// <param name="_marker">Restricted range to avoid bad points in angular seconds</param>
		/// <param name="_pancheckoptions">Options to check panoramic and mirror angles</param>
		void SetAngleInfo(double _ax, double _hdens, double _vdens, double[][] _areas, int[] _marker, PanCheckOptions _pancheckoptions);
		
		void SetDelay(double _wdel, double _cfdel);

		void SetScanStatistics(ScanStatusData _stat);
		void SetNewPanAngle(double pan);

		/// <summary>
		/// Starts a new tag section; returns false when the section can be skipped.
		/// </summary>
		bool SetTag(int tag, bool force);
		/// <summary>
		/// Feeds a block of raw records; len is in bytes.
		/// </summary>
		bool ProcBuffer(long pos, IntPtr buf, int len);
		int GetCurPan();
		void Close();
		void Abort();
		void EndSegment();
	}
}

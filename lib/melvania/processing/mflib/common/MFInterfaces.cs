/*
 * Shared contracts for the scan pipeline: a marker interface for per-pass tasks, best-fit modes, a
 * small point record, and callback interfaces and delegates through which section readers, mesh
 * and BTX builders, and point resolvers hand results on.
 */
using System;
using melvania.lib.Gen;
using melvania.processing.mflib.common;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.common
{
	/// <summary>
	/// A task for one pass over the scan (MFHelper.BuildPack); the subscene picks the chain by its type.
	/// </summary>
	public interface IMFParamsPack
	{
	}
}

namespace melvania.processing.mflib.work
{
	public enum MFBestFitMode
	{
		PLANE,
		SPHERE,
		FUNC2D,
		RALVIVIK2D,
		TWO_PLANES,
		AMP_CALIBR
	}

	struct LPt
	{
		internal int idx;
		internal double adx;
		internal double Amp;
		internal double Dist;
	}

	public interface IMFMakeBTX
	{
		void SetProc( IResultContainer proc );
		void RegisterParent();
		void AddArea( int xstart, int xend, int astart, int aend );
		void Close();
		void AddLines( BTXLine[] arr, int idx0, int idx1 );
		void Abort();
	}
}

namespace melvania.processing.mflib.readc3d
{
	public delegate void AddTilt( int  pan, int tx, int ty, int wl, int temp   );

	public interface IC3DSectReader
	{
		C3DSectHeader ReadInfo( int dpan, ref int lastPan );
		void SetDelay( double _abs, double _cf );
		MFPtsLine ReadAllPoints( AddTilt adt, Action<int, int, double> ontemp=null );
		void Close();
	}

	public delegate void MFSetXTalkStat( int nf, double[] stat );
	public delegate void MFSetTiltResult( double[] res, int wl );
}

namespace melvania.processing.mflib.resolve
{
	/// <summary>
	/// Receives resolved points one column at a time, as MFBuildTBProc shows: SetPointInfo,
	/// SetPoint and SetFErr fill row n of the current column, CloseLine ends the column and reports
	/// whether more are wanted, and Close or Abort ends the run.
	/// </summary>
	public interface ITBProc
	{
		void SetPointInfo( int n, int ax, int ay, int dist, int flag );
		void SetPoint( int n, int _nfr, int am, int ph, int err );
		void SetFErr( int i, double err0, double err1 );
		bool WantLine();
		bool CloseLine();
		void Close( int mnf );
		void Abort( int mnf );
	}
}

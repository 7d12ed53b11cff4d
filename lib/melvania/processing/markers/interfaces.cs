/*
 * Declares contracts for marker add, remove and change notifications, a check on a Domain, point
 * accumulation yielding a sphere as C, R and disp, and per-cell raster reads, plus an enum of
 * Domain ordering choices.
 */
using norlania.lib.math.geom;



namespace melvania.processing.markers
{
	public interface IMarkerViewer
	{
		bool OnMarkerAdded ( Marker m );
		bool OnMarkerRemoved ( Marker m );
		bool OnMarkerChanged ( Marker m );
	}
}

namespace melvania.processing.markers.search
{
	public interface IDomainFilter
	{
		bool Check ( Domain domain );
	}
	interface I_findSphere
	{
		void AddPoint ( VD3 pt );
		bool GetSphere ( out VD3 C, out double R, out double disp );
		int NPoints { get; }
	}
	public interface IAmpDistRaster
	{
		int NX { get; }
		int NY { get; }
		double HStep { get; }
		double VStep { get; }
		bool qset ( int x, int y );
		int Mirr ( int x, int y );
		int Pan ( int x, int y );
		int Amp ( int x, int y );
		int Dist ( int x, int y );
		VD3 Point ( int x, int y );
		bool GetInfo ( int x, int y, out int pan, out int mirr, out int amp, out int dist );
		bool RawPoints { get; }
	}
	public enum DomainOrder : int
	{
		None,
		Size,
		Area,
		YX,
		XY
	}
}

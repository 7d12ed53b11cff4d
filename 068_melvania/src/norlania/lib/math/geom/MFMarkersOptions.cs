/*
 * Carries marker-search settings in scaled form, either from fixed defaults or converted from
 * LibMarkersOptions. NeedSearch is true when any of the three search flags is on.
 */
using norlania.lib.math;

namespace norlania.lib.math.geom {
	public class MFMarkersOptions {
		public int		SSize;
		public double	RMin;
		public double	RMax;
		public double	RectQLim;
		public double	SphQLim;
		public double	CircQLim;
		public bool		SearchSph;
		public bool		SearchRect;
		public bool		SearchCirc;
		public int		Threshold;
		public bool		UseCenter;
		public int		MarkersMaxDist;
		public int		MarkersMinDist;

		public MFMarkersOptions() {
			// Default SSize and radii are already in the scaled units that the converting
			// constructor produces.
			SSize = 12000000;
			RMax = 250000;
			RMin = 15000;
			RectQLim = 1;
			SphQLim = 0.05;
			CircQLim = 0.05;
			SearchRect = true;
			SearchSph = false;
			SearchCirc = false;
			UseCenter = true;
			Threshold = 1000;
			MarkersMaxDist = int.MaxValue;
			MarkersMinDist = 0;
		}
		/// <summary>
		/// Radii are scaled by 1000 and SSize by the angle factor, then truncated to int. UseCenter
		/// is not set here, so it stays false, unlike in the parameterless constructor.
		/// </summary>
		public MFMarkersOptions(LibMarkersOptions dat) {
			SSize	 = (int)(dat.SSize*745654.04444444444444);
			RMax	 = dat.RMax * 1000;
			RMin	 = dat.RMin * 1000;
			RectQLim = dat.RectQLim;
			SphQLim	 = dat.SphQLim;
			CircQLim = dat.CircQLim;
			SearchSph= dat.SearchSph;
			SearchRect = dat.SearchRect;
			SearchCirc = dat.SearchCircle;
			Threshold = dat.Threshold;
			MarkersMaxDist = dat.MarkersMaxDist;
			MarkersMinDist = dat.MarkersMinDist;
		}

		public bool NeedSearch {get {return SearchSph || SearchRect || SearchCirc;}}
	}
}
